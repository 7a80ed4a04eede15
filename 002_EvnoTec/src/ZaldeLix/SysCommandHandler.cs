/*
 * Forwards title-bar system commands to the ribbon engine as integer window-state codes: minimize,
 * maximize or restore, close, move, and three resize directions. When
 * RibbonUpdataEngine.Instance() returns null the command is dropped.
 */
namespace EvnoTec.ZaldeLix;using System;
using EvnoTec.Windows;
using EvnoTec.ZaldeLix.Windows.Data;

public class SysCommandHandler : ISysCommandHandler
{
	/// <summary>
	/// Codes are the enum ordinals, from 0 for EnumRibbonMsg_SysMin up to 9, so
	/// EnumRibbonMsg_SysWindowMove sends 6. Reordering the members changes what the engine
	/// receives.
	/// </summary>
	public enum EnumRibbonMsg
	{
		EnumRibbonMsg_SysMin,
		EnumRibbonMsg_SysMax,
		EnumRibbonMsg_SysClose,
		EnumRibbonMsg_MdiSysMin,
		EnumRibbonMsg_MdiSysMax,
		EnumRibbonMsg_MdiSysClose,
		EnumRibbonMsg_SysWindowMove,
		EnumRibbonMsg_SysWindowVStretch,
		EnumRibbonMsg_SysWindowVLStretch,
		EnumRibbonMsg_SysWindowVRStretch
	}

	public override void OnMinimize()
	{
		RibbonUpdataEngine.Instance()?.SetWindowState(Convert.ToInt32(EnumRibbonMsg.EnumRibbonMsg_SysMin));
	}

	/// <summary>
	/// The same code is sent whether the window is maximized or restored.
	/// </summary>
	public override void OnMaximizeRestore()
	{
		RibbonUpdataEngine.Instance()?.SetWindowState(Convert.ToInt32(EnumRibbonMsg.EnumRibbonMsg_SysMax));
	}

	public override void OnClose()
	{
		RibbonUpdataEngine.Instance()?.SetWindowState(Convert.ToInt32(EnumRibbonMsg.EnumRibbonMsg_SysClose));
	}

	public override void OnMove()
	{
		RibbonUpdataEngine.Instance()?.SetWindowState(Convert.ToInt32(EnumRibbonMsg.EnumRibbonMsg_SysWindowMove));
	}

	public override void OnSizeNS()
	{
		RibbonUpdataEngine.Instance()?.SetWindowState(Convert.ToInt32(EnumRibbonMsg.EnumRibbonMsg_SysWindowVStretch));
	}

	public override void OnSizeNWSE()
	{
		RibbonUpdataEngine.Instance()?.SetWindowState(Convert.ToInt32(EnumRibbonMsg.EnumRibbonMsg_SysWindowVLStretch));
	}

	public override void OnSizeNESW()
	{
		RibbonUpdataEngine.Instance()?.SetWindowState(Convert.ToInt32(EnumRibbonMsg.EnumRibbonMsg_SysWindowVRStretch));
	}
}

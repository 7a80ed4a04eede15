/*
 * Sets up and updates the application title bar through the sources held by ComponentManager.
 * InitApplicationTitleBar installs the system-command handler, the application icon and title, the
 * window button icons and the menu bar state. It creates the title bar if needed, then subscribes
 * to its size changes and to the CLICKAPPBTN and MENUBAR system variables. Those handlers and the
 * public setters keep button enablement, maximized state and application-button placement in step,
 * and sizes passed in from outside are converted from device pixels to WPF units.
 */
namespace EvnoTec.ZaldeLix.Windows;using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvnoTec.Private.Windows;
using EvnoTec.Windows;
using EvnoTec.Windows.ToolBars;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Internal.Windows;
using EvnoTec.ZaldeLix.Ribbon;
using EvnoTec.ZaldeLix.Windows.Data;

public class ApplicationTitleBarService
{
	/// <summary>
	/// Cached by OnMenubarChanged and read by UpdateApplicationButtonShowInRibbon.
	/// </summary>
	private static bool IsMenubarVisible { get; set; }

	public static void InitApplicationTitleBar()
	{
		ApplicationTitleBarSource applicationTitleBarSource = ComponentManager.ApplicationTitleBarSource;
		// Nothing is set up, and no handlers are subscribed, unless both the title bar source and
		// the themed image source exist.
		if (applicationTitleBarSource != null && ObservableThemedImageSource.Instance != null)
		{
			applicationTitleBarSource.SysCommandHandler = new SysCommandHandler();
			ApplicationMenuButtonSource applicationMenuButtonSource = applicationTitleBarSource.ApplicationMenuButtonSource;
			if (applicationMenuButtonSource != null)
			{
				// A custom icon from the ribbon engine wins; the themed logo is used when there is
				// no icon or no engine.
				ImageSource imageSource = RibbonUpdataEngine.Instance()?.getCustomIconFromFile();
				if (imageSource == null)
				{
					imageSource = ObservableThemedImageSource.Instance.Images["ZWRC_32_APPMENULOGO"];
				}
				applicationMenuButtonSource.AppImage = imageSource;
				applicationMenuButtonSource.Title = "ZALDELIX";
			}
			SysCommandButtonsSource sysCommandButtonsSource = applicationTitleBarSource.SysCommandButtonsSource;
			if (sysCommandButtonsSource != null)
			{
				// Window state 0 counts as maximized. With no engine the lifted comparison is
				// false, so the buttons show the not-maximized state.
				sysCommandButtonsSource.IsMaximized = RibbonUpdataEngine.Instance()?.GetWindowState() == 0;
				sysCommandButtonsSource.MinimizeIcon = ObservableThemedImageSource.Instance.Images["ZWRC_16_MinSize"];
				sysCommandButtonsSource.MaximizeIcon = ObservableThemedImageSource.Instance.Images["ZWRC_16_MaxSize"];
				sysCommandButtonsSource.RestoreIcon = ObservableThemedImageSource.Instance.Images["ZWRC_16_RESTORE"];
				sysCommandButtonsSource.CloseIcon = ObservableThemedImageSource.Instance.Images["ZWRC_16_CloseWindowh"];
			}
			// Applies the current MENUBAR value once at start, before any change notification
			// arrives.
			OnMenubarChanged(null, null);
			if (ComponentManager.ApplicationTitleBar == null)
			{
				// The title bar is created only when ComponentManager holds none, and is then read
				// back from ComponentManager.
				ApplicationTitleBar.CreateApplicationTitleBar();
			}
			ApplicationTitleBar applicationTitleBar = ComponentManager.ApplicationTitleBar;
			if (applicationTitleBar != null)
			{
				((FrameworkElement)applicationTitleBar).SizeChanged += ApplicationTitleBar_SizeChanged;
			}
			EvnoTec.ZaldeLix.Internal.Windows.QuickAccessToolbarService.LoadQuickAccessToolbar();
			EvnoTec.ZaldeLix.ApplicationServices.Application.UIBindings.SystemVariables["CLICKAPPBTN"].PropertyChanged += OnCLICKAPPBTNChanged;
			EvnoTec.ZaldeLix.ApplicationServices.Application.UIBindings.SystemVariables["MENUBAR"].PropertyChanged += OnMenubarChanged;
		}
	}

	private static void ApplicationTitleBar_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		RibbonUpdataEngine ribbonUpdataEngine = RibbonUpdataEngine.Instance();
		// Only width changes matter. The placeholder width is truncated to int, so 212.8 becomes
		// 212.
		if (ribbonUpdataEngine != null && e.WidthChanged)
		{
			Rect menuPlaceHolderRect = GetMenuPlaceHolderRect();
			ribbonUpdataEngine.SetMenubarWidth((int)menuPlaceHolderRect.Width);
		}
	}

	public static void SetApplicationTitle(string title)
	{
		ApplicationMenuButtonSource applicationMenuButtonSource = ComponentManager.ApplicationTitleBarSource?.ApplicationMenuButtonSource;
		if (applicationMenuButtonSource != null)
		{
			applicationMenuButtonSource.Title = title;
		}
	}

	/// <summary>
	/// Reassigns the four window button icons from the themed image source after a theme change.
	/// </summary>
	public static void ColorThemeChanged(int colorTheme)
	{
		SysCommandButtonsSource sysCommandButtonsSource = ComponentManager.ApplicationTitleBarSource?.SysCommandButtonsSource;
		ObservableThemedImageSource instance = ObservableThemedImageSource.Instance;
		if (sysCommandButtonsSource != null && instance != null)
		{
			sysCommandButtonsSource.MinimizeIcon = instance.Images["ZWRC_16_MinSize"];
			sysCommandButtonsSource.MaximizeIcon = instance.Images["ZWRC_16_MaxSize"];
			sysCommandButtonsSource.RestoreIcon = instance.Images["ZWRC_16_RESTORE"];
			sysCommandButtonsSource.CloseIcon = instance.Images["ZWRC_16_CloseWindowh"];
		}
	}

	private static void OnCLICKAPPBTNChanged(object sender, PropertyChangedEventArgs e)
	{
		// Always passes true, but EnableApplicationButton still disables the button unless
		// CLICKAPPBTN is 1.
		EnableApplicationButton(enable: true);
	}

	private static void OnMenubarChanged(object sender, PropertyChangedEventArgs e)
	{
		bool isMenubarVisible = false;
		// Only the value 1 shows the menu bar; any other value hides it.
		if (1 == (short)RibbonUtil.GetSysVar("MENUBAR"))
		{
			isMenubarVisible = true;
		}
		IsMenubarVisible = isMenubarVisible;
		UpdateApplicationButtonShowInRibbon();
		QuickAccessToolBarSource quickAccessToolBar = ComponentManager.QuickAccessToolBar;
		if (quickAccessToolBar != null)
		{
			quickAccessToolBar.IsMenuBarVisible = isMenubarVisible;
		}
	}

	/// <summary>
	/// Uses the same state-0 rule as initialization.
	/// </summary>
	public static void UpdateMaximizedState()
	{
		SysCommandButtonsSource sysCommandButtonsSource = ComponentManager.ApplicationTitleBarSource?.SysCommandButtonsSource;
		if (sysCommandButtonsSource != null)
		{
			sysCommandButtonsSource.IsMaximized = RibbonUpdataEngine.Instance()?.GetWindowState() == 0;
		}
	}

	public static void UpdateApplicationButtonShowInRibbon()
	{
		ApplicationTitleBarSource applicationTitleBarSource = ComponentManager.ApplicationTitleBarSource;
		RibbonPaletteSet ribbonPaletteSet = RibbonServices.RibbonPaletteSet;
		if (applicationTitleBarSource != null && null != ribbonPaletteSet)
		{
			applicationTitleBarSource.IsRibbonShowInTop = ribbonPaletteSet.IsRibbonShowInTop;
			// The application button sits in the ribbon only when the menu bar is hidden and the
			// ribbon is shown on top.
			if (IsMenubarVisible || !applicationTitleBarSource.IsRibbonShowInTop)
			{
				applicationTitleBarSource.IsApplicationButtonShowInRibbon = false;
				return;
			}
			applicationTitleBarSource.IsApplicationButtonShowInRibbon = true;
		}
	}

	public static void EnableApplicationButton(bool enable)
	{
		ApplicationMenuButtonSource applicationMenuButtonSource = ComponentManager.ApplicationTitleBarSource?.ApplicationMenuButtonSource;
		if (applicationMenuButtonSource != null)
		{
			// When CLICKAPPBTN is anything other than 1, the button is disabled regardless of
			// enable.
			if (1 == (short)RibbonUtil.GetSysVar("CLICKAPPBTN"))
			{
				applicationMenuButtonSource.IsEnabled = enable;
				return;
			}
			applicationMenuButtonSource.IsEnabled = false;
		}
	}

	/// <summary>
	/// Minimize and maximize are toggled together; close has its own setter.
	/// </summary>
	public static void EnableSysMinMaxButton(bool enable)
	{
		SysCommandButtonsSource sysCommandButtonsSource = ComponentManager.ApplicationTitleBarSource?.SysCommandButtonsSource;
		if (sysCommandButtonsSource != null)
		{
			sysCommandButtonsSource.IsMinimizeEnabled = enable;
			sysCommandButtonsSource.IsMaximizeEnabled = enable;
		}
	}

	public static void EnableSysCloseButton(bool enable)
	{
		SysCommandButtonsSource sysCommandButtonsSource = ComponentManager.ApplicationTitleBarSource?.SysCommandButtonsSource;
		if (sysCommandButtonsSource != null)
		{
			sysCommandButtonsSource.IsCloseEnabled = enable;
		}
	}

	public static void EnableQuickAccessToolbar(bool enable)
	{
		ApplicationTitleBarSource applicationTitleBarSource = ComponentManager.ApplicationTitleBarSource;
		if (applicationTitleBarSource != null)
		{
			applicationTitleBarSource.IsQuickAccessToolBarEnabled = enable;
		}
	}

	public static Control GetApplicationTitleBarControl()
	{
		return ComponentManager.ApplicationTitleBar;
	}

	/// <summary>
	/// Width and height arrive in device pixels and are divided by the device transform scale, so
	/// 1920 at 150% scaling (M11 = 1.5) gives 1280. A non-positive size becomes 0, and a
	/// non-positive scale counts as 1.
	/// </summary>
	public static void SetTitleBarWidth(int width, int height)
	{
		ApplicationTitleBar applicationTitleBar = ComponentManager.ApplicationTitleBar;
		if (applicationTitleBar == null)
		{
			return;
		}
		Matrix transform = PresentationSource.FromVisual((Visual)applicationTitleBar).CompositionTarget.TransformToDevice;
		double titleWidth = 0.0;
		double titleHeight = 0.0;
		if (width > 0)
		{
			titleWidth = (double)width / ((transform.M11 > 0.0) ? transform.M11 : 1.0);
		}
		if (height > 0)
		{
			titleHeight = (double)height / ((transform.M22 > 0.0) ? transform.M22 : 1.0);
		}
		if (titleWidth != ((FrameworkElement)applicationTitleBar).Width)
		{
			((FrameworkElement)applicationTitleBar).Width = titleWidth;
			applicationTitleBar.GetMenuPlaceHolderRect();
		}
		if (titleHeight != ((FrameworkElement)applicationTitleBar).Height)
		{
			((FrameworkElement)applicationTitleBar).Height = titleHeight;
		}
	}

	/// <summary>
	/// Returns an all-zero rectangle when no title bar exists.
	/// </summary>
	public static Rect GetMenuPlaceHolderRect()
	{
		ApplicationTitleBar applicationTitleBar = ComponentManager.ApplicationTitleBar;
		if (applicationTitleBar != null)
		{
			return applicationTitleBar.GetMenuPlaceHolderRect();
		}
		return new Rect(0.0, 0.0, 0.0, 0.0);
	}
}

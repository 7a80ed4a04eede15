/*
 * Plain data holders: CuiTreeNodeInfo pairs a source index and node with a destination node and
 * the node after it, and CuiTreeNodeList keeps one reference per customization root section plus
 * images keyed by string, with every reference starting null.
 */
using System.Collections.Generic;
using ZcUd;
using System.Drawing;

namespace WelroVex.ManifestHandlers
{
	public class CuiTreeNodeInfo
	{
		/// <summary>
		/// -1 marks that no source index has been assigned yet.
		/// </summary>
		public int srcIndex = -1;
		public ICuiTreeNode srcNode = null;
		public ICuiTreeNode destNode = null;
		public ICuiTreeNode destNextNode = null;
	}

	public class CuiTreeNodeList
	{
		public CustSection cui_Header = null;

		public RibbonRoot cui_RibbonRoot = null;

		public ToolbarRoot cui_ToolbarRoot = null;

		public AcceleratorRoot cui_AcceleratorRoot = null;

		public QuickAccessToolbarRoot cui_QuickAccessToolbarRoot = null;

		public PopMenuRoot cui_PopMenuRoot = null;

		public ImageMenuRoot cui_ImageMenuRoot = null;

		public WorkspaceRoot cui_WorkspaceRoot = null;

		public MenuGroup cui_MenuGroup = null;

		public ToolboxRoot cui_ToolboxRoot = null;

		public Dictionary<string, Image> cui_MenuGroup_image = new Dictionary<string, Image>();
	}
}

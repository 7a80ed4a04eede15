/*
 * Shows a migration dialog that lets the user pick an earlier installed product and choose which
 * kinds of settings files to bring over from it, then starts the migration. The selection lives in
 * two places: the shared context's MigrationConfig flags and the checkbox states, and
 * RefreshMigrateSelection copies between them in either direction. Each checkbox carries its
 * FileType bits in its Tag, so click handling, enabling and config building all work from the same
 * flags. Enabling depends on the product selected in the combo box, so the product list must be
 * filled before the checkboxes are enabled or defaulted. OK builds the final config from the
 * checkboxes and opens the import/export dialog for the migration.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shell;

using ZwBase;
using WelroVex.Domian;

namespace WelroVex
{
	public partial class frmMigrate : Window, IMigratorGUI
	{
		/// <summary>
		/// Always reports Migrate; values assigned to the setter are ignored.
		/// </summary>
		public AppOperation Purpose
		{
			get { return AppOperation.Migrate; }
			set {}
		}

		/// <summary>
		/// Order matters here: the context is stored before InitializeUIState, whose steps throw
		/// without it, and the Tags are set before InitializeUIState, because EnableCheckboxes
		/// unboxes each Tag to FileType.
		/// </summary>
		public frmMigrate(ZaldeLixMigrateContext ctx)
		{
			this.InitializeComponent();
			LoadDialogResources();
			m_migCtx        = ctx;
			InitCheckButtonEventHandler();
			InitializeUIState();
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}

		/// <summary>
		/// Shared migration state; its MigrationConfig flags are the source of truth that the
		/// checkboxes are synced to and from.
		/// </summary>
		private ZaldeLixMigrateContext m_migCtx = null;
		/// <summary>
		/// Cleared only while RefreshMigrateSelection calls RefreshOkBtn, so chbSelectAll_Click
		/// returns early during that refresh.
		/// </summary>
		private bool                m_bUserCheckSelAll = true;
		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove throws InvalidOperationException unless the left button is down, hence the
			// check.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				this.DragMove();
			}
		}
		private void LoadDialogResources()
		{
			this.Icon               = MigResourceUtil.GetWpfIco("MigrateIco");
			this.imgTitle.Source    = MigResourceUtil.GetWpfIco("MigrateIco");
			this.labTitle.Text      = MigResourceUtil.GetString("MDLGWindowName");
			this.labInstalledProducts.Text = MigResourceUtil.GetString("MDLGMigrateFrom");
			// The prompt format takes two arguments; for a plugin the text is rebuilt below from
			// the config product and the plugin's display name, replacing this one.
			labMigratePrompt.Text   = string.Format(MigResourceUtil.GetString("MDLGMigratePrompt"), ZwMigratorApp.GetMigApp().CurrentProduct, ZwMigratorApp.GetMigApp().ProductFullDisplayName);
			if (ZwMigratorApp.GetMigApp().IsPlugin)
			{
				labMigratePrompt.Text = string.Format(MigResourceUtil.GetString("MDLGMigratePrompt"), ZwMigratorApp.GetMigApp().ConfigProduct, PluginHelper.GetMigPlugin().CurrentDisplayName);
			}
			this.expander.Header    = MigResourceUtil.GetString("MDLGMigratedAdvancedOptions");
			this.labMigrateLaterPrompt.Text = MigResourceUtil.GetString("MDLGMigrateLaterPrompt");
			this.imgToolTip.Source  = MigResourceUtil.GetWpfIco("MigratetooltipIco");
			// cui files
			this.chbUserProfiles.ToolTip     = MigResourceUtil.GetString("MDLGUserProfiles");
			this.chbToolpalette.ToolTip      = MigResourceUtil.GetString("MDLGToolpalette");
			this.chbFontAndShape.ToolTip     = MigResourceUtil.GetString("MDLGFontAndShapes");
			this.chbLinetype.ToolTip         = MigResourceUtil.GetString("MDLGLinetype");
			this.chbPatternType.ToolTip      = MigResourceUtil.GetString("MDLGHatchPatterns");
			this.chbMLineStyle.ToolTip       = MigResourceUtil.GetString("MDLGMlinestyle");
			this.chbScaleDef.ToolTip         = MigResourceUtil.GetString("MDLGIniTypeSet");
			this.chbCmdAlias.ToolTip         = MigResourceUtil.GetString("MDLGCommandAlias");
			this.chbDWGTemplate.ToolTip     = MigResourceUtil.GetString("MDLGDWGTemplate");
			this.chbFontReplaceMapping.ToolTip = MigResourceUtil.GetString("MDLGFontReplaceMapping");
			this.chbPlotConfig.ToolTip      = MigResourceUtil.GetString("MDLGPlotSetting");
			this.chbPrintStyle.ToolTip       = MigResourceUtil.GetString("MDLGPrintStyle");
			this.chbPlotstamp.ToolTip        = MigResourceUtil.GetString("MDLGPlotStamp");
			this.chbSelectAll.ToolTip        = MigResourceUtil.GetString("MDLGSelAll");
			this.chbCUIX.ToolTip            = MigResourceUtil.GetString("MDLGCUIX");
			this.chbCustomDic.ToolTip        = MigResourceUtil.GetString("MDLGCustomDictionary");
			//ok and cancel clicked
			this.btnOk.Content      = MigResourceUtil.GetString("MigrateOKButton");
			this.btnCancel.Content  = MigResourceUtil.GetString("MigrateCancelButton");
			this.titleTextBlock.Text = MigResourceUtil.GetString("MDLGTitle");
		}
		/// <summary>
		/// Recomputes OK and Select All from the checkbox states alone, without reading the
		/// context.
		/// </summary>
		private void RefreshOkBtn()
		{
			// OK is enabled if any option is checked, but CUIX, tool palette and font/shape count
			// only together: checking CUIX alone leaves OK disabled unless another option is on.
			this.btnOk.IsEnabled = (
				(chbUserProfiles.IsChecked.Value
				|| (chbCUIX.IsChecked.Value && chbToolpalette.IsChecked.Value && chbFontAndShape.IsChecked.Value)
				|| chbLinetype.IsChecked.Value || chbPatternType.IsChecked.Value || chbMLineStyle.IsChecked.Value
				|| chbScaleDef.IsChecked.Value || chbCmdAlias.IsChecked.Value
				|| chbDWGTemplate.IsChecked.Value || chbFontReplaceMapping.IsChecked.Value
				|| chbPlotConfig.IsChecked.Value || chbPrintStyle.IsChecked.Value || this.chbPlotstamp.IsChecked.Value || chbCustomDic.IsChecked.Value));
			// Select All is shown checked only when every option, those three included, is
			// checked.
			this.chbSelectAll.IsChecked = (chbUserProfiles.IsChecked.Value
				&& (chbCUIX.IsChecked.Value && chbToolpalette.IsChecked.Value && chbFontAndShape.IsChecked.Value)
				&& chbLinetype.IsChecked.Value && chbPatternType.IsChecked.Value && chbMLineStyle.IsChecked.Value
				&& chbScaleDef.IsChecked.Value && chbCmdAlias.IsChecked.Value
				&& chbDWGTemplate.IsChecked.Value && chbFontReplaceMapping.IsChecked.Value
				&& chbPlotConfig.IsChecked.Value && chbPrintStyle.IsChecked.Value && this.chbPlotstamp.IsChecked.Value) && chbCustomDic.IsChecked.Value;
		}
		
		/// <summary>
		/// Wires every option checkbox to the same click handler and gives each the flags it stands
		/// for.
		/// </summary>
		protected void InitCheckButtonEventHandler()
		{
			chbUserProfiles.Tag         = FileType.UserProfiles;
			this.chbToolpalette.Tag     = FileType.ToolPalette;
			this.chbFontAndShape.Tag    = FileType.FontAndShape;
			this.chbLinetype.Tag        = FileType.Linetype;
			this.chbPatternType.Tag     = FileType.PatternType;
			this.chbMLineStyle.Tag      = FileType.MlineStyle;
			this.chbScaleDef.Tag        = FileType.IniTypeSet;
			this.chbCmdAlias.Tag        = FileType.CmdAlias;
			this.chbDWGTemplate.Tag    = FileType.DWGTemplate;
			this.chbFontReplaceMapping.Tag = FileType.FontReplaceMapping;
			// One box covers two flags, so checking it sets both PlotConfig and Pmp and unchecking
			// clears both.
			this.chbPlotConfig.Tag      = FileType.PlotConfig | FileType.Pmp;
			this.chbPrintStyle.Tag      = FileType.PrintStyle;
			this.chbPlotstamp.Tag       = FileType.PlotStamp;
			this.chbCUIX.Tag        = FileType.CUIX;
			this.chbCustomDic.Tag    = FileType.CustomDictionary;
			chbUserProfiles.Click       += new RoutedEventHandler(MigConfigChanged);
			this.chbToolpalette.Click   += new RoutedEventHandler(MigConfigChanged);
			this.chbFontAndShape.Click  += new RoutedEventHandler(MigConfigChanged);
			this.chbLinetype.Click      += new RoutedEventHandler(MigConfigChanged);
			this.chbPatternType.Click   += new RoutedEventHandler(MigConfigChanged);
			this.chbMLineStyle.Click    += new RoutedEventHandler(MigConfigChanged);
			this.chbScaleDef.Click      += new RoutedEventHandler(MigConfigChanged);
			this.chbCmdAlias.Click      += new RoutedEventHandler(MigConfigChanged);
			this.chbDWGTemplate.Click   += new RoutedEventHandler(MigConfigChanged);
			this.chbFontReplaceMapping.Click += new RoutedEventHandler(MigConfigChanged);
			this.chbPlotConfig.Click    += new RoutedEventHandler(MigConfigChanged);
			this.chbPrintStyle.Click    += new RoutedEventHandler(MigConfigChanged);
			this.chbPlotstamp.Click     += new RoutedEventHandler(MigConfigChanged);
			this.chbCUIX.Click      += new RoutedEventHandler(MigConfigChanged);
			this.chbCustomDic.Click += new RoutedEventHandler(MigConfigChanged);
		}
		/// <summary>
		/// Applies one click to the context flags, then pushes the whole context back to the
		/// controls and refreshes OK and Select All.
		/// </summary>
		protected void MigConfigChanged(object sender, EventArgs e)
		{
			if (sender == null)
				return;
			CheckBox chb = sender as CheckBox;
			if (chb == null || chb.Tag == null)
				return;
			// Unboxing requires the Tag to hold a FileType, which InitCheckButtonEventHandler
			// guarantees for the boxes it wires.
			FileType flag = (FileType)chb.Tag;
			if (chb.IsChecked == true)
			{
				m_migCtx.MigrationConfig |= flag;        
			}
			else
			{
				// Clears the box's bits with a mask made by complementing them: unchecking the
				// plot box ANDs with ~(PlotConfig|Pmp), and every other flag stays as it was.
				int revFlag = ~(int)flag;
				m_migCtx.MigrationConfig &=  (FileType)revFlag;
			}
			// The push back can check more than was clicked: a set CUIX or tool palette flag
			// forces User Profiles on.
			RefreshMigrateSelection(true);
			RefreshOkBtn();
		}

		/// <summary>
		/// Fills the combo box with products that can be migrated from, ends the process or throws
		/// when none qualify, and selects the last entry.
		/// </summary>
		protected void RefreshInstalledProducts()
		{
			if (m_migCtx == null) throw new ZwBase.LogicalException(this.GetType().FullName, 
				"Initialize", "missing migrate context");
			ZaldeLixMigrateContext.BasicProductInfo[] products = m_migCtx.InstalledProcucts;
			if (products == null)            throw new ZwBase.LogicalException(this.GetType().FullName,
				"Initialize", "no product was installed");
			this.cbInstalledProducts.UpdateLayout();
			this.cbInstalledProducts.Items.Clear();
			bool flagInconsistent = false;//current migrate from product is 64-bit whereas with earlier versions of zwcad,zwcad for maybe 32-bit or 64-bit
			foreach (ZaldeLixMigrateContext.BasicProductInfo prod in products)
			{
				if(ZwMigratorApp.GetMigApp().IsPlugin)
				{
					// A product is kept only if it is non-null, matches the current language and
					// edition, and has a strictly older version key than the running plugin; an
					// equal key is skipped.
					if (prod == null || prod.appLan != m_migCtx.CurrentLanguage
						|| !(prod.appVer.key() < PluginHelper.GetMigPlugin().CurrentVersion.key()) 
                        || !prod.edition.Equals(PluginHelper.GetMigPlugin().CurBasicPluginProductInfo.edition))
					   continue;
				}
				else
				{
					// The same filter as above, measured against the running product instead of
					// the plugin.
					if (prod == null || prod.appLan != m_migCtx.CurrentLanguage
						|| !(prod.appVer.key() < m_migCtx.CurrentVersion.key()) || !prod.edition.Equals(m_migCtx.CurBasicProductInfo.edition))
						continue;
				}
				// Platform is checked last, so the inconsistency flag is raised only for products
				// that already passed the language, version and edition filter.
				if (!(prod.platform == this.m_migCtx.CurBasicProductInfo.platform))
				{
					flagInconsistent = true;
				    continue; //施工图和工具版 ，不同的压缩方式，所以搬迁时必须限制，对平台进行过滤
				}
				this.cbInstalledProducts.Items.Add(new InstalledProductObject(prod.appVer, prod.appLan, prod.displayName));
			}
			// Nothing qualified: a platform mismatch gets a message and exits the process;
			// otherwise the outcome depends on what started the migrator.
			if (this.cbInstalledProducts.Items.Count <= 0)
			{
			    if (flagInconsistent) //不找这样的产品
			    {
			        MessageBoxUtility.MsgBox(MigResourceUtil.GetString("VersionTypeInconsistent"),
			                               MigResourceUtil.GetString("ZWMigrator"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			        Environment.Exit(0);
			    }
				// Only a start from something other than kZwcad throws NoEarlierVersionFound to
				// the caller; a kZwcad start exits silently.
				if(WhoStartup.kZwcad != ZwMigratorApp.GetMigApp().StartupFrom)
					throw new NoEarlierVersionFound();
				else
				{
					Environment.Exit(0);
				}
			}

			// Picks the last added entry, which follows the order of the context's product array.
			this.cbInstalledProducts.SelectedIndex = this.cbInstalledProducts.Items.Count - 1;
		}
		/// <summary>
		/// True copies context flags to the checkboxes; false rebuilds the context flags from the
		/// checkboxes.
		/// </summary>
		protected void RefreshMigrateSelection(bool bCtxToCtrl)
		{
			if (m_migCtx == null) throw new ZwBase.LogicalException(this.GetType().FullName, 
				"Initialize", "missing migrate context");
			//无论选项是否可用 只要migrationConfig位为1则将选项勾选
			if (bCtxToCtrl == true)
			{
				// Boxes are checked from the flags whether or not they are enabled, so a disabled
				// box can end up checked.
				this.chbUserProfiles.IsChecked  = (m_migCtx.MigrationConfig.HasFlag(FileType.UserProfiles));
				this.chbFontAndShape.IsChecked = (m_migCtx.MigrationConfig.HasFlag(FileType.FontAndShape));
				this.chbLinetype.IsChecked      = m_migCtx.MigrationConfig.HasFlag(FileType.Linetype);
				this.chbPatternType.IsChecked   = (m_migCtx.MigrationConfig.HasFlag(FileType.PatternType));
				this.chbMLineStyle.IsChecked    = (m_migCtx.MigrationConfig.HasFlag(FileType.MlineStyle));
				this.chbScaleDef.IsChecked      = (m_migCtx.MigrationConfig.HasFlag(FileType.IniTypeSet));
				this.chbCmdAlias.IsChecked      = (m_migCtx.MigrationConfig.HasFlag(FileType.CmdAlias));
				this.chbDWGTemplate.IsChecked   = (m_migCtx.MigrationConfig.HasFlag(FileType.DWGTemplate));
				this.chbFontReplaceMapping.IsChecked = (m_migCtx.MigrationConfig.HasFlag(FileType.FontReplaceMapping));
				// Only PlotConfig is tested here, although checking the box sets PlotConfig and
				// Pmp.
				this.chbPlotConfig.IsChecked   = (m_migCtx.MigrationConfig.HasFlag(FileType.PlotConfig));
				this.chbPrintStyle.IsChecked    = (m_migCtx.MigrationConfig.HasFlag(FileType.PrintStyle));
				this.chbPlotstamp.IsChecked     = (m_migCtx.MigrationConfig.HasFlag(FileType.PlotStamp));
				this.chbCustomDic.IsChecked      = (m_migCtx.MigrationConfig.HasFlag(FileType.CustomDictionary));
				// 是否勾选cui文件和对应的工具选项板绑定问题在此相关类
				this.chbCUIX.IsChecked      = (m_migCtx.MigrationConfig.HasFlag(FileType.CUIX));
				this.chbToolpalette.IsChecked   = (m_migCtx.MigrationConfig.HasFlag(FileType.ToolPalette));
				// Enforces the rule that CUIX or tool palette selection implies User Profiles, in
				// the controls only; the context flags are left unchanged.
				if (this.chbCUIX.IsChecked == true || this.chbToolpalette.IsChecked == true)
				{
					this.chbUserProfiles.IsChecked = true;
				}
				// Suppresses chbSelectAll_Click while Select All is recomputed, then restores it.
				m_bUserCheckSelAll = false;
				this.RefreshOkBtn();
				m_bUserCheckSelAll = true;
			}
			else
			{
				// The existing config is replaced rather than merged, so a flag with no checked
				// box is dropped.
				FileType res = FileType.Unkown;
				if (this.chbUserProfiles.IsChecked == true)
					res |= FileType.UserProfiles;
				if (this.chbToolpalette.IsChecked == true)
					res |= FileType.ToolPalette;
				if (this.chbFontAndShape.IsChecked == true)
					res |= FileType.FontAndShape;
				if (this.chbLinetype.IsChecked == true)
					res |= FileType.Linetype;
				if (this.chbPatternType.IsChecked == true)
					res |= FileType.PatternType;
				if (this.chbMLineStyle.IsChecked == true)
					res |= FileType.MlineStyle;
				if (this.chbScaleDef.IsChecked == true)
					res |= FileType.IniTypeSet;
				if (this.chbCmdAlias.IsChecked == true)
					res |= FileType.CmdAlias;
				if (this.chbDWGTemplate.IsChecked == true)
					res |= FileType.DWGTemplate;
				if (this.chbFontReplaceMapping.IsChecked == true)
					res |= FileType.FontReplaceMapping;
				if (this.chbPlotConfig.IsChecked == true)
					res |= (FileType.PlotConfig | FileType.Pmp);
				if (this.chbPrintStyle.IsChecked == true)
					res |= FileType.PrintStyle;
				if (this.chbPlotstamp.IsChecked == true)
					res |= FileType.PlotStamp;
				if (this.chbCUIX.IsChecked == true)
					res |= FileType.CUIX;
				if (this.chbCustomDic.IsChecked == true)
					res |= FileType.CustomDictionary;
				m_migCtx.MigrationConfig = res;
			}
		}

		/// <summary>
		/// Returns the file types the context reports as available for the selected product's
		/// version and language, or Unkown when nothing usable is selected.
		/// </summary>
		protected FileType GetMigratableTypes()
		{
			var item = this.cbInstalledProducts.SelectedItem;
			if (item == null)
				return FileType.Unkown;
			InstalledProductObject infItem = item == null ? null : item as InstalledProductObject;
			if (infItem == null)
				return FileType.Unkown;
			ZaldeLixVer        v = infItem.Version;
			AppLanguage     l = infItem.Language;
			return  m_migCtx.GetMigratableTypes(v, l);
		}
		/// <summary>
		/// Enables each box only when the available types contain all of its Tag bits, then
		/// unchecks disabled boxes; only the controls change, not the context.
		/// </summary>
		protected void EnableCheckboxes()
		{
			FileType typesToMigrate = GetMigratableTypes();
			
			this.chbUserProfiles.IsEnabled = typesToMigrate.HasFlag((FileType)this.chbUserProfiles.Tag);
			this.chbToolpalette.IsEnabled  = typesToMigrate.HasFlag((FileType)this.chbToolpalette.Tag);
			this.chbFontAndShape.IsEnabled = typesToMigrate.HasFlag((FileType)this.chbFontAndShape.Tag);
			this.chbLinetype.IsEnabled     = typesToMigrate.HasFlag((FileType)this.chbLinetype.Tag);
			this.chbPatternType.IsEnabled  = typesToMigrate.HasFlag((FileType)this.chbPatternType.Tag);
			this.chbMLineStyle.IsEnabled   = typesToMigrate.HasFlag((FileType)this.chbMLineStyle.Tag);
			this.chbScaleDef.IsEnabled     = typesToMigrate.HasFlag((FileType)this.chbScaleDef.Tag);
			this.chbCmdAlias.IsEnabled     = typesToMigrate.HasFlag((FileType)this.chbCmdAlias.Tag);
			this.chbDWGTemplate.IsEnabled  = typesToMigrate.HasFlag((FileType)this.chbDWGTemplate.Tag);
			this.chbFontReplaceMapping.IsEnabled = typesToMigrate.HasFlag((FileType)this.chbFontReplaceMapping.Tag);
			// HasFlag needs every bit, so the plot box is enabled only when both PlotConfig and
			// Pmp are available.
			this.chbPlotConfig.IsEnabled   = typesToMigrate.HasFlag((FileType)this.chbPlotConfig.Tag);
			this.chbPrintStyle.IsEnabled   = typesToMigrate.HasFlag((FileType)this.chbPrintStyle.Tag);
			this.chbPlotstamp.IsEnabled    = typesToMigrate.HasFlag((FileType)this.chbPlotstamp.Tag);
			this.chbCUIX.IsEnabled         = typesToMigrate.HasFlag((FileType)this.chbCUIX.Tag);
			this.chbCustomDic.IsEnabled    = typesToMigrate.HasFlag((FileType)this.chbCustomDic.Tag);
			// Unchecking disabled boxes keeps the controls to available types when they are next
			// copied into the context.
			this.chbUserProfiles.IsChecked  = (this.chbUserProfiles.IsEnabled ? this.chbUserProfiles.IsChecked : false);    
			this.chbToolpalette.IsChecked   = (this.chbToolpalette.IsEnabled  ? this.chbToolpalette.IsChecked  : false);  
			this.chbFontAndShape.IsChecked  = (this.chbFontAndShape.IsEnabled ? this.chbFontAndShape.IsChecked  : false); 
			this.chbLinetype.IsChecked      = (this.chbLinetype.IsEnabled     ? this.chbLinetype.IsChecked     : false);    
			this.chbPatternType.IsChecked   = (this.chbPatternType.IsEnabled  ? this.chbPatternType.IsChecked  : false); 
			this.chbMLineStyle.IsChecked    = (this.chbMLineStyle.IsEnabled   ? this.chbMLineStyle.IsChecked   : false);  
			this.chbScaleDef.IsChecked      = (this.chbScaleDef.IsEnabled     ? this.chbScaleDef.IsChecked     : false);    
			this.chbCmdAlias.IsChecked      = (this.chbCmdAlias.IsEnabled     ? this.chbCmdAlias.IsChecked     : false);    
			this.chbDWGTemplate.IsChecked  = (this.chbDWGTemplate.IsEnabled  ? this.chbDWGTemplate.IsChecked  : false); 
			this.chbFontReplaceMapping.IsChecked = (this.chbFontReplaceMapping.IsEnabled ? this.chbFontReplaceMapping.IsChecked : false);
			this.chbPlotConfig.IsChecked   = (this.chbPlotConfig.IsEnabled   ? this.chbPlotConfig.IsChecked   : false); 
			this.chbPrintStyle.IsChecked   = (this.chbPrintStyle.IsEnabled   ? this.chbPrintStyle.IsChecked   : false); 
			this.chbPlotstamp.IsChecked    = (this.chbPlotstamp.IsEnabled    ? this.chbPlotstamp.IsChecked    : false); 
			this.chbCUIX.IsChecked         = (this.chbCUIX.IsEnabled         ? this.chbCUIX.IsChecked         : false);     
			this.chbCustomDic.IsChecked    = (this.chbCustomDic.IsEnabled    ? this.chbCustomDic.IsChecked    : false);     
		}
		/// <summary>
		/// The products go first because enabling and defaulting both read the selected combo item;
		/// the final push leaves the controls matching the context after defaults are applied.
		/// </summary>
		protected void InitializeUIState()
		{
			RefreshInstalledProducts();
			this.EnableCheckboxes();
			InitializeDefaultMigrateItem();
			this.RefreshMigrateSelection(true);
		}
		/// <summary>
		/// Lets the context set default flags for the selected version, shows them, then unchecks
		/// boxes that are unavailable for that version.
		/// </summary>
		protected void InitializeDefaultMigrateItem()
		{
			InstalledProductObject fi = this.cbInstalledProducts.SelectedItem as InstalledProductObject;
			if (fi == null)
				return;
			m_migCtx.DefaultMigrateItem(fi.Version);
			RefreshMigrateSelection(true);
			this.EnableCheckboxes();
		}
		/// <summary>
		/// Records the source version, builds the final config from the checkboxes and runs the
		/// migration in a modal dialog; it does nothing if no product is selected.
		/// </summary>
		protected void Migrate()
		{
			if (m_migCtx == null) throw new ZwBase.LogicalException(this.GetType().FullName, 
				"Migrate", "missing migrate context");
			object item = this.cbInstalledProducts.SelectedItem;
			if(item == null)
				return;
			InstalledProductObject infoItem = item as InstalledProductObject;
			if (infoItem == null) throw new ZwBase.LogicalException(this.GetType().FullName, 
				"Migrate", "internal error!");
			ZwMigratorApp.GetMigApp().FromVersion = infoItem.Version;
			if(ZwMigratorApp.GetMigApp().IsPlugin)
			{
				// For a plugin, the selected item's version is mapped to a platform version and
				// replaces the one set above; the plugin keeps the unmapped version as its own
				// source.
				ZwMigratorApp.GetMigApp().FromVersion = PluginHelper.GetMigPlugin().PluginVerToPlatVer(infoItem.Version);
				//对应的平台未找到，则提示：
				if (ZwMigratorApp.GetMigApp().FromVersion.value() == ZaldeLixVer.Unkown.value())
				{
					
					throw new ZwBase.LogicalException(this.GetType().FullName,
						"Migrate", "Corresponding platform version has not been found");
				}
				PluginHelper.GetMigPlugin().FromVersion = infoItem.Version;
			}
			// The checkboxes are copied into the context before the dialog opens, so the migration
			// uses the state on screen.
			RefreshMigrateSelection(false);
			frmIEDialog f   = new frmIEDialog();
			f.Purpose       = AppOperation.Migrate;
			// Blocks until the migration dialog closes, so this window's DialogResult is set only
			// afterwards.
			f.ShowDialog();
		}
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// CUIX and tool palette are not in this test, so with only those checked the dialog
			// closes with false and nothing migrates.
			if (this.chbUserProfiles.IsChecked.Value == false
				&& this.chbFontAndShape.IsChecked.Value == false
				&& this.chbLinetype.IsChecked.Value == false
				&& this.chbPatternType.IsChecked.Value == false
				&& this.chbMLineStyle.IsChecked.Value == false
				&& this.chbScaleDef.IsChecked.Value == false
				&& this.chbCmdAlias.IsChecked.Value == false
				&& this.chbDWGTemplate.IsChecked.Value == false
				&& this.chbFontReplaceMapping.IsChecked.Value == false
				&& this.chbPlotConfig.IsChecked.Value == false
				&& this.chbPrintStyle.IsChecked.Value == false
				&& this.chbPlotstamp.IsChecked.Value == false
				&& this.chbCustomDic.IsChecked.Value == false)
			{
				this.DialogResult = false;
			}
			else
			{ 
				// If Migrate throws, DialogResult is never set and the exception leaves this
				// handler.
				Migrate();
				this.DialogResult = true;
			}
		}
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}
		/// <summary>
		/// Select All sets every flag the selected product supports; clearing it restores the
		/// Default set rather than an empty one.
		/// </summary>
		private void chbSelectAll_Click(object sender, RoutedEventArgs e)
		{
			if (m_bUserCheckSelAll == false)
				return;
			if (this.chbSelectAll.IsChecked == true)
			{
				m_migCtx.MigrationConfig = FileType.All;
				// Masks All with the available types, so Select All never sets a flag for a file
				// type the selected product lacks.
				m_migCtx.MigrationConfig &= GetMigratableTypes();
			}
			else
			{
				m_migCtx.MigrationConfig = FileType.Default;
			}
			RefreshMigrateSelection(true);
			RefreshOkBtn();
		}
		/// <summary>
		/// Order matters: disable boxes for the new product, write the pruned checkbox state into
		/// the context, then push it back to reapply the User Profiles rule.
		/// </summary>
		private void cbInstalledProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			EnableCheckboxes();
			RefreshMigrateSelection(false);
			RefreshMigrateSelection(true);
		}

		/// <summary>
		/// The header text follows the expander's state, switching between the fold and unfold
		/// resource strings.
		/// </summary>
		private void expander_Expanded(object sender, RoutedEventArgs e)
		{
			this.expander.Header = MigResourceUtil.GetString("MDLGFoldMigratedAdvancedOptions"); 
		}

		private void expander_Collapsed(object sender, RoutedEventArgs e)
		{
			this.expander.Header = MigResourceUtil.GetString("MDLGMigratedAdvancedOptions");
		}
	}
}

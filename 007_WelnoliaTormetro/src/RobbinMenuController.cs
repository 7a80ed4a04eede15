/*
 * Builds one ribbon tab holding a "batch plot" panel and an "about" panel of large command
 * buttons, and keeps that tab attached to the host application's ribbon. Init must run first,
 * because it fills MainMenuTab. Create then either waits for the ribbon, by listening for item
 * initialization and workspace changes, or adds the tab when the ribbon lacks it. Both handlers
 * call Create again. Each button is a YCTCommandButton that acts as its own ICommand: a click
 * sends its command script to the active document. Its images come from the theme manager's
 * appearance, keyed by ButtonId.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views;
using EvnoTec.Windows;
using EvnoTec.ZaldeLix.ApplicationServices;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// CAD Ribbon菜单控制类
    /// </summary>
    class RobbinMenuController : MenuControllerBase
    {
        private const int MAX_MENU_ADD_COUNT = 10;

        /// <summary>
        /// Raised each time Create actually adds the tab to the ribbon, and used only in the log
        /// message there.
        /// </summary>
        private int menuAddCount = 0;

        /// <summary>
        /// 主菜单容器
        /// </summary>
        public RibbonTab MainMenuTab { get; private set; }

        /// <summary>
        /// 初始化
        /// </summary>
        internal void Init()
        {
            // Any exception is logged and uploaded rather than rethrown. MainMenuTab then keeps
            // its earlier value, which is null on a first call.
            try
            {
                // The tab's title, UID and Id all come from the same resource text. Id is formed
                // by the base class's CreateId with false.
                var mainBar = CreateNewRibbonTab(Views.Properties.Resources.main_menu_name);

                var mainMenuPanel = CreateNewRibbonPanel(Views.Properties.Resources.batch_plot);

                // For each button, the id selects its images from the theme appearance. The
                // resource text becomes its text, and the script from GetCommandExecScript is what
                // a click sends.
                var btn_insert_frame = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_InsertFrame,
                    Views.Properties.Resources.insert_frame,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_InsertFrame));
                // Buttons appear in the panel in the order they are added here.
                mainMenuPanel.Source.Items.Add(btn_insert_frame);

                var btn_znst = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_SmartInsertFrame,
                    Views.Properties.Resources.smart_insert_frame,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_SmartInsertFrame),
                    Views.Properties.Resources.smart_insert_frame_description);
                mainMenuPanel.Source.Items.Add(btn_znst);

                var btn_ryst = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_ArbitraryInsertFrame,
                    Views.Properties.Resources.arbitrary_insert_frame,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_ArbitraryInsertFrame),
                    Views.Properties.Resources.arbitrary_insert_frame_description);
                mainMenuPanel.Source.Items.Add(btn_ryst);

                var btn_set_frame_name = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_SetFrameName,
                    Views.Properties.Resources.set_frame_name,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_SetFrameName),
                    Views.Properties.Resources.set_frame_name_description);
                mainMenuPanel.Source.Items.Add(btn_set_frame_name);

                var btn_split_frame = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_Split,
                    Views.Properties.Resources.split,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_Split));
                mainMenuPanel.Source.Items.Add(btn_split_frame);

                var btn_batch_print = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_BatchPrint,
                    Views.Properties.Resources.batch_print,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_BatchPrint));
                mainMenuPanel.Source.Items.Add(btn_batch_print);

                var btn_select_print = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_SelectPrint,
                    Views.Properties.Resources.select_print,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_SelectPrint));
                mainMenuPanel.Source.Items.Add(btn_select_print);

                var btn_dwj_batch_print = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_MutilFileBatchPrint,
                    Views.Properties.Resources.mutil_file_batch_print,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_MutilFileBatchPrint));
                mainMenuPanel.Source.Items.Add(btn_dwj_batch_print);

                var btn_print_setting = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuButton_PrintSetting,
                    Views.Properties.Resources.print_setting,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_PrintSetting));
                mainMenuPanel.Source.Items.Add(btn_print_setting);

                // The panel is attached to the tab only after all its buttons are in place.
                mainBar.Panels.Add(mainMenuPanel);

                var aboutMenuPanel = CreateNewRibbonPanel(Views.Properties.Resources.about);

                var btn_usage_guide = CreateNewLargeRibbonCommandButton(
                    YCTCommandButtonId.MenuBttton_Shiyongjiaocheng,
                    Views.Properties.Resources.shiyongjiaochneg,
                    CommandNames.GetCommandExecScript(CommandNames.CMD_Shiyongjiaocheng));
                aboutMenuPanel.Source.Items.Add(btn_usage_guide);

                var btn_qqq = CreateNewLargeRibbonCommandButton(
                   YCTCommandButtonId.MenuBttton_JiaruQQqun,
                   Views.Properties.Resources.jiaruqqqun,
                   CommandNames.GetCommandExecScript(CommandNames.CMD_QQQun));
                aboutMenuPanel.Source.Items.Add(btn_qqq);

                var btn_share = CreateNewLargeRibbonCommandButton(
                   YCTCommandButtonId.MenuBttton_Share,
                   Views.Properties.Resources.share,
                   CommandNames.GetCommandExecScript(CommandNames.CMD_Share),
                   Views.Properties.Resources.share_description);
                aboutMenuPanel.Source.Items.Add(btn_share);

                mainBar.Panels.Add(aboutMenuPanel);

                // Assigned only after both panels are built, so a failure partway through never
                // publishes a half-filled tab.
                MainMenuTab = mainBar;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("Robbin菜单初始化失败", ex);
                new ExceptionAnalyticsItem(ex, "Robbin菜单初始化", true).UploadAsync();
            }
        }

        /// <summary>
        /// 创建菜单
        /// Ribbon未就绪时等待其初始化，否则在缺少主菜单页时添加
        /// </summary>
        internal void Create()
        {
            // Create is called from outside and from the two event handlers below, so it must
            // tolerate running many times.
            var redStarRibbon = ComponentManager.Ribbon;
            if (redStarRibbon == null)
            {
                // Removing each handler before adding it leaves exactly one subscription per
                // handler, however often Create runs on this instance.
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
                ComponentManager.ItemInitialized += ComponentManager_ItemInitialized;
                Application.SystemVariableChanged -= Application_SystemVariableChanged;
                Application.SystemVariableChanged += Application_SystemVariableChanged;
            }
            else
            {
                // The ribbon's PropertyChanged can only be subscribed once the ribbon exists, so
                // this happens only in this branch.
                redStarRibbon.PropertyChanged -= ComponentManager_PropertyChanged;
                redStarRibbon.PropertyChanged += ComponentManager_PropertyChanged;
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
                ComponentManager.ItemInitialized += ComponentManager_ItemInitialized;
                Application.SystemVariableChanged -= Application_SystemVariableChanged;
                Application.SystemVariableChanged += Application_SystemVariableChanged;

                // Guards against duplicate tabs when Create re-runs. Suppose the first call adds
                // the tab and the count becomes 1. A later call adds it again, with the count
                // becoming 2, only if the ribbon no longer contains it.
                if (!redStarRibbon.Tabs.Contains(MainMenuTab))
                {
                    menuAddCount++;
                    Logger.Default.InfoFormat("第{0}次加载菜单", menuAddCount);
                    redStarRibbon.Tabs.Add(MainMenuTab);
                }

            }
        }

        /// <summary>
        /// Handles workspace switches while the ribbon is missing or after it has dropped the tab.
        /// </summary>
        private void Application_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            if (e.Name == "WSCURRENT")
            {
                // Convert.ToString turns a null variable value into an empty string, so the
                // comparison below never throws.
                var str = Convert.ToString(Application.GetSystemVariable("WSCURRENT"));

                // The workspace name is compared literally. Any other workspace leaves the menu
                // untouched.
                if (str == "二维草图与注释")
                {
                    // Create adds this handler back right away, so the net effect is still one
                    // subscription.
                    Application.SystemVariableChanged -= Application_SystemVariableChanged;
                    Create();
                }
            }
        }

        private void ComponentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the ribbon resets the theme to Light, whatever theme was set
            // before.
            YCTThemeManager.Instance.CurrentTheme = YCTTheme.Light;
        }

        /// <summary>
        /// Create re-attaches this handler, so every later item initialization runs Create again.
        /// The Contains check keeps those runs from adding a second tab.
        /// </summary>
        private void ComponentManager_ItemInitialized(Object sender, EvnoTec.Windows.RibbonItemEventArgs e)
        {
            ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
            Create();
        }

        private RibbonTab CreateNewRibbonTab(string name)
        {
            // Title and UID are both the display text, so two tabs built from the same resource
            // text would share a UID.
            return new RibbonTab()
            {
                Title = name,
                Id = CreateId(name, false),
                UID = name
            };
        }

        private RibbonPanel CreateNewRibbonPanel(string title)
        {
            // Buttons are added to Source.Items and not to the panel, so callers reach the item
            // list through Source.
            var source = new RibbonPanelSource();
            source.Title = title;
            source.Id = CreateId(title, false);
            source.UID = title;
            return new RibbonPanel() { Source = source };
        }

        private RibbonButton CreateNewRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            // A YCTCommandButton is returned so the button handles its own click. Text and
            // Description are both set from name, and the Id comes from CreateId with true.
            return new YCTCommandButton(id, command)
            {
                Id = CreateId(name, true),
                UID = name,
                Text = name,
                Description = name,
            };
        }

        private RibbonButton CreateNewLargeRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            // Adds large, vertical, text-plus-image styling on top of the shared button setup.
            var btn = CreateNewRibbonCommandButton(id, name, command, description);

            btn.ShowText = true;
            btn.ShowImage = true;
            btn.Size = RibbonItemSize.Large;
            btn.Orientation = System.Windows.Controls.Orientation.Vertical;
            return btn;
        }

        private RibbonButton CreateNewStandardRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            // Standard size, image only, laid out horizontally. The rest of the setup is shared
            // with the large variant.
            var btn = CreateNewRibbonCommandButton(id, name, command, description);

            btn.ShowText = false;
            btn.ShowImage = true;
            btn.Size = RibbonItemSize.Standard;
            btn.Orientation = System.Windows.Controls.Orientation.Horizontal;
            return btn;
        }

        private RibbonRowPanel CreateNewRibbonRowPanel()
        {
            // Row panels created here are top-justified.
            return new RibbonRowPanel() { IsTopJustified = true };
        }
    }

    /// <summary>
    /// A ribbon button that is its own command handler and a themed item. It carries the command
    /// script and an id that keys its appearance.
    /// </summary>
    internal class YCTCommandButton : RibbonButton, IYCTCommandButton, IYCTThemeItem, ICommand
    {
        public YCTCommandButton(YCTCommandButtonId buttonId, string command)
        {
            ButtonId = buttonId;
            // Setting the handler to the button itself routes clicks to Execute below.
            CommandHandler = this;
            Command = command;
        }

        /// <summary>
        /// Images are applied before base initialization runs. The button registers with the theme
        /// manager only after base initialization.
        /// </summary>
        protected override void OnInitialized(object sender, EventArgs e)
        {
            ((IYCTThemeItem)this).ApplyTheme();
            base.OnInitialized(sender, e);
            ((IYCTThemeItem)this).AddToThemeManager();
        }

        public string Command { get; set; }

        public YCTCommandButtonId ButtonId { get; private set; }

        void IYCTThemeItem.AddToThemeManager()
        {
            YCTThemeManager.Instance.AddItem(this);
        }

        void IYCTThemeItem.RemoveFromThemeManager()
        {
            YCTThemeManager.Instance.RemoveItem(this);
        }


        void IYCTThemeItem.ApplyTheme()
        {
            try
            {
                YCTMenuButtonAppearance appearance = null;

                // When the appearance has no entry for this ButtonId, the current images are left
                // as they are.
                if (YCTThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(this.ButtonId, out appearance))
                {
                    // Each image is built at the size stored with it in the appearance, one for
                    // large display and one for standard display.
                    LargeImage = appearance.LargeImage.CreateBitmapSource(appearance.LargeImageSize);
                    Image = appearance.StandardImage.CreateBitmapSource(appearance.StandardImageSize);
                }
            }
            catch (Exception ex)
            {
                // Theme errors are logged and uploaded but never propagate, so a bad image cannot
                // stop initialization.
                Logger.Default.Error("ApplyTheme Error", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }
        }


        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always returns true, so the button stays enabled whether or not a document is open.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A null, empty or whitespace command makes the click do nothing.
            if (string.IsNullOrWhiteSpace(Command)) return;

            try
            {
                // Two ESC characters go before the script to cancel any command in progress. With
                // no active document, this line throws and control passes to the catch.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("\x1B\x1B" + Command, true, false, false);
            }
            catch (Exception ex)
            {
                // The logged message and the editor message use the Name property, not Text. If
                // there is no active document, the editor message is skipped.
                Logger.Default.Error("菜单执行失败：" + Name, ex);
                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("易出图菜单执行失败：" + Name);
            }
        }

        /// <summary>
        /// Explicit interface implementation that reads and writes the base RibbonButton's
        /// CommandParameter without changing it.
        /// </summary>
        object IYCTCommandButton.CommandParameter
        {
            get
            {
                return base.CommandParameter;
            }
            set
            {
                base.CommandParameter = value;
            }
        }
    }
}

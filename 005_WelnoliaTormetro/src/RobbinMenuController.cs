/*
 * Builds a custom ribbon tab with two panels of large command buttons and attaches it to the host
 * ribbon once that ribbon is ready. Init must run first to fill MainMenuTab. Create then checks
 * each readiness stage in turn: the palette set exists, its ribbon control is loaded, and that
 * control is initialized. When a stage is not yet reached, it subscribes to the matching event and
 * returns, and each handler unsubscribes itself and calls Create again. Buttons are
 * YCTCommandButton instances that take their images from YCTThemeManager when initialized and
 * register with it until uninitialized. The login variant shows the signed-in user's nickname and
 * avatar when they are available.
 */
using System;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.Runtime;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// Builds the tab once and attaches it to the host ribbon, waiting through the ribbon's
    /// start-up events if needed.
    /// </summary>
    class RobbinMenuController : MenuControllerBase
    {
        private const int MAX_MENU_ADD_COUNT = 10;
        /// <summary>
        /// Set only by Init; Create adds whatever this holds, so Init has to run before Create.
        /// </summary>
        public RibbonTab MainMenuTab { get; private set; }
        private int menuAddCount = 0;

        internal void Init()
        {
            // The tab's Id comes from CreateId on its title, and its UID is the title itself, so
            // the resource string also serves as the tab's identity.
            var mainMenuTab = CreateNewRibbonTab(Resources.main_menu_name);

            var batchPlot = CreateNewRibbonPanel(Resources.batch_plot);
            // All nine batch buttons share this single row, each as a large button with the text
            // below the image.
            var row = new RibbonRow();
            // Each macro is the string CommandNames.GetCommandExecScript builds from a command
            // name. This button passes no description, so its tooltip falls back to its label.
            var batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.CRTF, Resources.insert_frame, CommandNames.GetCommandExecScript("YCT_CRTF"));
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.ZNST, Resources.smart_insert_frame, CommandNames.GetCommandExecScript("YCT_ZNST"), Resources.smart_insert_frame_description);
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.RYST, Resources.arbitrary_insert_frame, CommandNames.GetCommandExecScript("YCT_RYST"), Resources.arbitrary_insert_frame_description);
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.SZTMTH, Resources.set_frame_name, CommandNames.GetCommandExecScript("YCT_SZTMTH"), Resources.set_frame_name_description);
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.Split, Resources.split, CommandNames.GetCommandExecScript("YCT_TZCF"), Resources.split_description);
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.BatchPrint, Resources.batch_print, CommandNames.GetCommandExecScript("YCT_PLDY"), Resources.batch_print_description);
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.SelectPrint, Resources.select_print, CommandNames.GetCommandExecScript("YCT_XZDY"), Resources.select_print_description);
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.MultFilePrint, Resources.mutil_file_batch_print, CommandNames.GetCommandExecScript("YCT_DWJDY"), Resources.mutil_file_batch_print_description);
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.PrintSetting, Resources.print_setting, CommandNames.GetCommandExecScript("YCT_DYSZ"), Resources.print_setting_description);
            row.Items.Add(batchMenuItem);
            // The row has to be added to the panel source, and the panel to the tab, before it
            // shows. The order of Panels.Add calls sets the order of the panels in the tab.
            batchPlot.Source.Rows.Add(row);
            mainMenuTab.Panels.Add(batchPlot);

            // None of the three buttons in this panel passes a description, so each tooltip equals
            // its label.
            var others = CreateNewRibbonPanel(Resources.about);
            row = new RibbonRow();
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.ReadMe, Resources.shiyongjiaochneg, CommandNames.GetCommandExecScript("YCT_SYJC"));
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.JoinQQGroup, Resources.jiaruqqqun, CommandNames.GetCommandExecScript("YCT_JRQQQ"));
            row.Items.Add(batchMenuItem);
            batchMenuItem = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.ShareToFriends, Resources.share, CommandNames.GetCommandExecScript("YCT_FXYCT"));
            row.Items.Add(batchMenuItem);
            others.Source.Rows.Add(row);
            mainMenuTab.Panels.Add(others);

            // Assigned only after both panels are filled, so MainMenuTab is either null or a
            // complete tab.
            MainMenuTab = mainMenuTab;
        }


        /// <summary>
        /// Can be called any number of times. Each call either schedules a retry on the next ribbon
        /// event or adds the tab.
        /// </summary>
        internal void Create()
        {
            // No palette set yet, so wait for RibbonPaletteSetCreated. Removing the handler before
            // adding it keeps repeated calls from stacking subscriptions, which would run Create
            // once per duplicate.
            if (RibbonServices.RibbonPaletteSet == null)
            {
                RibbonServices.RibbonPaletteSetCreated -= RibbonServices_RibbonPaletteSetCreated;
                RibbonServices.RibbonPaletteSetCreated += RibbonServices_RibbonPaletteSetCreated;
                return;
            }

            // The palette set exists but has no ribbon control, so retry when the set raises
            // Loaded.
            if (RibbonServices.RibbonPaletteSet.RibbonControl == null)
            {
                RibbonServices.RibbonPaletteSet.Loaded -= RibbonPaletteSet_Loaded;
                RibbonServices.RibbonPaletteSet.Loaded += RibbonPaletteSet_Loaded;
                return;
            }
            // Tabs are added only after the control reports itself initialized. Until then, retry
            // from its Initialized event.
            if (!RibbonServices.RibbonPaletteSet.RibbonControl.IsInitialized)
            {
                RibbonServices.RibbonPaletteSet.RibbonControl.Initialized -= RibbonControl_Initialized;
                RibbonServices.RibbonPaletteSet.RibbonControl.Initialized += RibbonControl_Initialized;
                return;
            }


            // The Contains check keeps a late or repeated call from adding the same tab a second
            // time.
            if (!RibbonServices.RibbonPaletteSet.RibbonControl.Tabs.Contains(MainMenuTab))
            {
                RibbonServices.RibbonPaletteSet.RibbonControl.Tabs.Add(MainMenuTab);
            }
        }

        /// <summary>
        /// Each handler detaches itself first, so it fires once. It then re-enters Create, which
        /// may subscribe to the next stage instead of adding the tab.
        /// </summary>
        private void RibbonControl_Initialized(object sender, EventArgs e)
        {
            RibbonServices.RibbonPaletteSet.RibbonControl.Initialized -= RibbonControl_Initialized;
            Create();
        }

        void RibbonServices_RibbonPaletteSetCreated(object sender, EventArgs e)
        {
            RibbonServices.RibbonPaletteSetCreated -= RibbonServices_RibbonPaletteSetCreated;
            Create();
        }
        void RibbonPaletteSet_Loaded(object sender, EventArgs e)
        {
            RibbonServices.RibbonPaletteSet.Loaded -= RibbonPaletteSet_Loaded;
            Create();
        }

        #region private methods for create menu panels
        /// <summary>
        /// Prefers a non-empty description over the name. The command is not part of the result.
        /// For example, ("Split", "", macro) gives "Split".
        /// </summary>
        private object CreateCommandButtonToolTip(string name, string description, string command)
        {
            if (!string.IsNullOrEmpty(description))
                return description;
            return name;
        }

        private RibbonTab CreateNewRibbonTab(string name)
        {
            return new RibbonTab()
            {
                Title = name,
                Id = CreateId(name, false),
                UID = name
            };
        }

        /// <summary>
        /// The panel can switch orientation, and it stacks its items vertically when floated.
        /// </summary>
        private RibbonPanel CreateNewRibbonPanel(string title)
        {
            var source = new RibbonPanelSource();
            source.Title = title;
            source.Id = CreateId(title, false);
            source.UID = title;

            return new RibbonPanel()
            {
                Source = source,
                CanToggleOrientation = true,
                FloatingOrientation = Orientation.Vertical
            };
        }

        /// <summary>
        /// Id, UID, Text and MenuMacroId all derive from the display name, so a label "Print" gives
        /// MenuMacroId "YCT_MenuMacroId_Print". Two buttons with the same label would share these
        /// values.
        /// </summary>
        private RibbonCommandButton CreateNewRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            return new YCTCommandButton(id)
            {
                Id = CreateId(name, true),
                UID = name,
                Macro = command,
                MenuMacroId = string.Format("YCT_MenuMacroId_{0}", name),
                Text = name,
                ToolTip = CreateCommandButtonToolTip(name, description, command)
            };
        }

        /// <summary>
        /// Same fields as a command button, but the YCTLoginButton type swaps in the login-aware
        /// ApplyTheme.
        /// </summary>
        private RibbonCommandButton CreateNewRibbonLoginButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            return new YCTLoginButton(id)
            {
                Id = CreateId(name, true),
                UID = name,
                Macro = command,
                MenuMacroId = string.Format("YCT_MenuMacroId_{0}", name),
                Text = name,
                ToolTip = CreateCommandButtonToolTip(name, description, command)
            };
        }

        /// <summary>
        /// Large style: text and image both shown, with the text stacked under the image.
        /// </summary>
        private RibbonCommandButton CreateNewLargeRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            var button = CreateNewRibbonCommandButton(id, name, command, description);
            button.ShowText = true;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Large;
            button.Orientation = Orientation.Vertical;

            return button;
        }

        private RibbonCommandButton CreateNewLargeRibbonLoginButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            var button = CreateNewRibbonLoginButton(id, name, command, description);
            button.ShowText = true;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Large;
            button.Orientation = Orientation.Vertical;

            return button;
        }


        /// <summary>
        /// Standard style: image only, in a horizontal layout, so the label appears only in the
        /// tooltip.
        /// </summary>
        private RibbonCommandButton CreateNewStandardRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            var button = CreateNewRibbonCommandButton(id, name, command, description);
            button.ShowText = false;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Standard;
            button.Orientation = Orientation.Horizontal;

            return button;
        }

        private RibbonRowPanel CreateNewRibbonRowPanel()
        {
            return new RibbonRowPanel();
        }
        #endregion
    }

    /// <summary>
    /// A ribbon button tied to a YCTCommandButtonId. The id is the key for looking up its themed
    /// images.
    /// </summary>
    class YCTCommandButton : RibbonCommandButton, IYCTCommandButton, IYCTThemeItem
    {
        public YCTCommandButton(YCTCommandButtonId buttonId)
        {
            this.ButtonId = buttonId;
        }

        /// <summary>
        /// Images are set before base initialization runs. The button joins the theme manager only
        /// after that.
        /// </summary>
        protected override void OnInitialized(object sender, EventArgs e)
        {
            ApplyTheme();

            base.OnInitialized(sender, e);

            AddToThemeManager();
        }

        /// <summary>
        /// Leaves the theme manager after base uninitialization, which undoes the registration made
        /// in OnInitialized.
        /// </summary>
        protected override void OnUninitialized(object sender, EventArgs e)
        {
            base.OnUninitialized(sender, e);

            RemoveFromThemeManager();
        }

        public object CommandParameter
        {
            get;
            set;
        }

        /// <summary>
        /// An alias for Macro, so setting either one changes what the button runs.
        /// </summary>
        public string Command
        {
            get { return this.Macro; }
            set { this.Macro = value; }
        }

        public YCTCommandButtonId ButtonId { get; private set; }

        public virtual void AddToThemeManager()
        {
            YCTThemeManager.Instance.AddItem(this);
        }

        public virtual void RemoveFromThemeManager()
        {
            YCTThemeManager.Instance.RemoveItem(this);
        }

        /// <summary>
        /// Looks up the appearance by ButtonId. With no matching entry the current images stay as
        /// they are. Any exception is logged and sent through ExceptionAnalyticsItem.UploadAsync
        /// rather than rethrown, so a theme failure does not stop initialization.
        /// </summary>
        public virtual void ApplyTheme()
        {
            try
            {
                YCTMenuButtonAppearance folderItemAppearance = null;
                if (YCTThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(this.ButtonId, out folderItemAppearance))
                {
                    this.LargeImage = folderItemAppearance.LargeImage.CreateBitmapSource(folderItemAppearance.LargeImageSize);
                    this.Image = folderItemAppearance.StandardImage.CreateBitmapSource(folderItemAppearance.StandardImageSize);
                }
            }
            catch (Exception exception)
            {
                Logger.Default.Error("ApplyTheme Error", exception);
                new ExceptionAnalyticsItem(exception, "", false).UploadAsync();
            }
        }
    }

    class YCTLoginButton : YCTCommandButton
    {
        public YCTLoginButton(YCTCommandButtonId buttonId) : base(buttonId)
        {
        }

        /// <summary>
        /// Same lookup as the base class. When the user is logged in and an avatar file exists, the
        /// avatar replaces the themed images.
        /// </summary>
        public override void ApplyTheme()
        {
            try
            {
                YCTMenuButtonAppearance folderItemAppearance = null;
                if (YCTThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(this.ButtonId, out folderItemAppearance))
                {
                    if (Welnolia.Tormetro.Core.Login.LoginHelper.Instance.IsLogin)
                    {
                        try
                        {
                            // Uses the nickname, or a fixed default label when the nickname is
                            // null. Text is left unchanged when the user is logged out.
                            this.Text = string.Format("{0}", Welnolia.Tormetro.Core.Login.LoginHelper.Instance.LoginVo.nickname ?? "在线用户");
                            // Only a non-empty path to an existing file is used. Otherwise control
                            // falls through to the theme images.
                            if (!string.IsNullOrEmpty(Welnolia.Tormetro.Core.Login.LoginHelper.Instance.HeadImgFileName) && System.IO.File.Exists(Welnolia.Tormetro.Core.Login.LoginHelper.Instance.HeadImgFileName))
                            {
                                System.Drawing.Bitmap bmp = null;
                                // The file is read fully into memory first, so the bitmap decodes
                                // from a MemoryStream and not from the file itself.
                                bmp = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(Welnolia.Tormetro.Core.Login.LoginHelper.Instance.HeadImgFileName)));
                                // One bitmap is scaled to two sizes, the large and the standard
                                // appearance sizes.
                                this.LargeImage = bmp.CreateBitmapSource(folderItemAppearance.LargeImageSize);
                                this.Image = bmp.CreateBitmapSource(folderItemAppearance.StandardImageSize);
                                // Returning here skips the default theme images below.
                                return;
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Reached when the user is logged out, when there is no avatar file, or when
                    // the avatar step threw and was silently caught. In that last case Text may
                    // already show the nickname while the images fall back to the theme defaults.
                    this.LargeImage = folderItemAppearance.LargeImage.CreateBitmapSource(folderItemAppearance.LargeImageSize);
                    this.Image = folderItemAppearance.StandardImage.CreateBitmapSource(folderItemAppearance.StandardImageSize);
                }
            }
            catch (Exception exception)
            {
                Logger.Default.Error("ApplyTheme Error", exception);
                new ExceptionAnalyticsItem(exception, "", false).UploadAsync();
            }
        }
    }
}

/*
 * Builds a custom AutoCAD ribbon tab, keeps it on the ribbon, and follows the host's colour theme.
 * Init builds the tab and its panels of large command buttons once. Create then attaches the tab
 * to the ribbon, or waits for the ribbon to be initialised if it does not exist yet.
 * YCTCommandButton and YCTLoginButton register with YCTThemeManager when they initialise and take
 * their images from the appearance stored for their ButtonId. The login variant shows the user's
 * nickname and avatar instead when a session exists.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Internal.Windows;
using Autodesk.Windows;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// Ribbon菜单类
    /// </summary>
    internal class RobbinMenuController : MenuControllerBase
    {
        const int MAX_MENU_ADD_COUNT = 10;

        /// <summary>
        /// Counts how many times Create has actually added the tab to the ribbon, so the log shows
        /// each re-add as 1, 2, 3 and so on.
        /// </summary>
        int menuAddCount = 0;
        /// <summary>
        /// Stays null until Init finishes without throwing, because it is assigned only as the last
        /// step of Init. Create relies on it for its Contains and Add calls, so Init must run
        /// first.
        /// </summary>
        public RibbonTab MainMenuTab { get; private set; }

        /// <summary>
        /// Builds the tab in memory only; nothing appears until Create adds MainMenuTab to the
        /// ribbon. Buttons appear in the order they are added to each panel's Source.Items.
        /// </summary>
        internal void Init()
        {
            try
            {
                RibbonTab mainTab = CreateNewRibbonTab(Resources.main_menu_name);
                RibbonPanel panel_zypl = CreateNewRibbonPanel(Resources.batch_plot);

                RibbonButton rb_czt = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_insert_frame, Resources.insert_frame, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_INSERT_FRAME_ERJI));
                panel_zypl.Source.Items.Add(rb_czt);
                RibbonButton rb_zncz = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_smart_insert_frame, Resources.smart_insert_frame, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_SMART_INSERT_FRAME_ERJI), Resources.smart_insert_frame_description);
                panel_zypl.Source.Items.Add(rb_zncz);

                RibbonButton rb_zyct = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_arbitrary_insert_frame, Resources.arbitrary_insert_frame, CommandNames.GetCommandExecScript(CommandNames.YCT_SPECIAL_INSERT_FRAME_ERJI), Resources.arbitrary_insert_frame_description);
                panel_zypl.Source.Items.Add(rb_zyct);

                RibbonButton rb_szzm = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_set_frame_name, Resources.set_frame_name, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_SET_FRAME_NAME_ERJI), Resources.set_frame_name_description);
                panel_zypl.Source.Items.Add(rb_szzm);

                RibbonButton rb_fgct = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_split_frame, Resources.split, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_SPLIT_FRAME_ERJI));
                panel_zypl.Source.Items.Add(rb_fgct);

                RibbonButton rb_zyszdy = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_batch_print, Resources.batch_print, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_BATCH_PRINT_ERJI));
                panel_zypl.Source.Items.Add(rb_zyszdy);

                RibbonButton rb_xzzstz = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_select_print, Resources.select_print, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_SELECT_PRINT_ERJI));
                panel_zypl.Source.Items.Add(rb_xzzstz);

                RibbonButton rb_xzdwjdy = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_mutil_file_batch_print, Resources.mutil_file_batch_print, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_MUTIL_FILE_BATCH_PRINT_ERJI));
                panel_zypl.Source.Items.Add(rb_xzdwjdy);

                RibbonButton rb_yctszdy = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_print_setting, Resources.print_setting, CommandNames.GetCommandExecScript(CommandNames.BATCH_PLOT_PRINT_SETTING_ERJI));
                panel_zypl.Source.Items.Add(rb_yctszdy);


                // A panel is added to the tab only after all of its buttons are in its Source, and
                // the tab is published only after both panels are added.
                mainTab.Panels.Add(panel_zypl);

                RibbonPanel panel_sybz = CreateNewRibbonPanel(Resources.about);
                RibbonButton rb_sybz = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_about, Resources.shiyongjiaochneg, CommandNames.GetCommandExecScript(CommandNames.YCT_ABOUT));
                panel_sybz.Source.Items.Add(rb_sybz);

                RibbonButton rb_jrgfqq = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_join_qq, Resources.jiaruqqqun, CommandNames.GetCommandExecScript(CommandNames.YCT_JOIN_QQ));
                panel_sybz.Source.Items.Add(rb_jrgfqq);

                RibbonButton rb_fxyct = CreateNewLargeRibbonCommandButton(YCTCommandButtonId.batch_plot_yct_share, Resources.share, CommandNames.GetCommandExecScript(CommandNames.YCT_SHARE), Resources.share_description);
                panel_sybz.Source.Items.Add(rb_fxyct);

                mainTab.Panels.Add(panel_sybz);

                MainMenuTab = mainTab;
            }
            catch (Exception ex)
            {
                // Any failure while building is logged and reported, not thrown, so the host keeps
                // running without the tab.
                Logger.Default.Error("Robbin菜单初始化失败", ex);
                new ExceptionAnalyticsItem(ex, "Robbin菜单初始化", true).UploadAsync();
            }
        }

        /// <summary>
        /// Safe to call many times because each handler is removed before it is added, so it is
        /// never subscribed twice. The tab is added only when the ribbon exists and does not
        /// already hold this exact MainMenuTab instance.
        /// </summary>
        internal void Create()
        {
            //如果主题发生变化
            ComponentManager.PropertyChanged -= ComponentManager_PropertyChanged;
            ComponentManager.PropertyChanged += ComponentManager_PropertyChanged;

            // With no ribbon yet, the tab cannot be added now. ItemInitialized calls Create again
            // later, when a ribbon is available.
            if (ComponentManager.Ribbon == null)
            {
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;// 确保只绑定一次
                ComponentManager.ItemInitialized += ComponentManager_ItemInitialized;// 当Ribbon被赋值时可以激发该事件
            }
            else
            {
                // The subscription is kept even when the ribbon already exists. A later
                // ItemInitialized then runs Create again, which re-adds the tab if it is no longer
                // in Ribbon.Tabs.
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;// 确保只绑定一次
                ComponentManager.ItemInitialized += ComponentManager_ItemInitialized;// 当Ribbon被赋值时可以激发该事件
                if (!ComponentManager.Ribbon.Tabs.Contains(MainMenuTab))
                {
                    menuAddCount++;
                    Logger.Default.InfoFormat("第{0}次加载菜单", menuAddCount);
                    ComponentManager.Ribbon.Tabs.Add(MainMenuTab);
                }
            }
        }

        /// <summary>
        /// 主题颜色发生变化事件
        /// </summary>
        private void ComponentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Other ComponentManager property changes are ignored; only the theme property is
                // mapped onto YCTThemeManager.
                if (e.PropertyName == ComponentManager.CurrentThemePropertyName)
                {
                    if (ComponentManager.CurrentTheme == Themes.Dark)
                    {
                        YCTThemeManager.Instance.CurrentTheme = YCTTheme.Dark;
                    }
                    else if (ComponentManager.CurrentTheme == Themes.Light)
                    {
                        YCTThemeManager.Instance.CurrentTheme = YCTTheme.Light;
                    }
                    else
                    {
                        // Any host theme other than Light, including Dark, is mapped to the dark
                        // theme.
                        YCTThemeManager.Instance.CurrentTheme = YCTTheme.Dark;
                    }
                }
            }
            catch (Exception ee)
            {
                Logger.Default.Error("ComponentManager_PropertyChanged " + ee.Message, ee);
            }
        }

        /// <summary>
        /// 当Ribbon被赋值时可以激发该事件
        /// </summary>
        private void ComponentManager_ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            try
            {
                // The handler unsubscribes before calling Create, and Create subscribes it again.
                // This keeps exactly one subscription at a time, even when the event fires
                // repeatedly.
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
                Create();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("ComponentManager_ItemInitialized " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The tooltip shows the button name as its title and the description as its body. It also
        /// carries the command string. An empty description gives a tooltip with an empty body.
        /// </summary>
        private object CreateCommandButtonToolTip(string name, string description, string command)
        {
            RibbonToolTip t = new RibbonToolTip();
            t.Command = command;
            t.Title = name;
            t.Content = description;
            return t;
        }

        /// <summary>
        /// The visible title and the UID are both the resource string passed in. The Id comes from
        /// CreateId with its second argument false.
        /// </summary>
        private RibbonTab CreateNewRibbonTab(string name)
        {
            RibbonTab tab = new RibbonTab();
            tab.Title = name;
            tab.Id = CreateId(name, false);
            tab.UID = name;
            return tab;
        }

        /// <summary>
        /// Builds the panel around a RibbonPanelSource; buttons are added to Source.Items by the
        /// caller. The panel can switch orientation and floats vertically.
        /// </summary>
        private RibbonPanel CreateNewRibbonPanel(string title)
        {
            RibbonPanelSource panelSrc = new RibbonPanelSource();
            panelSrc.Title = title;
            panelSrc.Id = CreateId(title, false);
            panelSrc.UID = title;
            RibbonPanel panel = new RibbonPanel();
            panel.Source = panelSrc;
            panel.CanToggleOrientation = true;
            panel.FloatingOrientation = Orientation.Vertical;
            return panel;
        }

        /// <summary>
        /// Builds a theme-aware button whose Macro is the command script. For example, a name of
        /// "Split" gives MenuMacroId "YCT_MenuMacroId_Split". The name also becomes the button's
        /// text and UID, and goes into CreateId with true.
        /// </summary>
        private RibbonCommandButton CreateNewRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            YCTCommandButton rb = new YCTCommandButton(id);
            rb.Id = CreateId(name, true);
            rb.UID = name;
            rb.Macro = command;
            rb.MenuMacroId = string.Format("YCT_MenuMacroId_{0}", name);
            rb.Text = name;
            rb.ToolTip = CreateCommandButtonToolTip(name, description, command);

            // The button is assigned as its own CommandHandler.
            rb.CommandHandler = rb;
            return rb;
        }

        /// <summary>
        /// Same as CreateNewRibbonCommandButton, except that it builds a YCTLoginButton, whose
        /// ApplyTheme can show the logged-in user's name and avatar.
        /// </summary>
        private RibbonCommandButton CreateNewRibbonLoginButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            YCTLoginButton rb = new YCTLoginButton(id);
            rb.Id = CreateId(name, true);
            rb.UID = name;
            rb.Macro = command;
            rb.MenuMacroId = string.Format("YCT_MenuMacroId_{0}", name);
            rb.Text = name;
            rb.ToolTip = CreateCommandButtonToolTip(name, description, command);
            rb.CommandHandler = rb;
            return rb;
        }

        /// <summary>
        /// Large layout: text and image both shown, image above text because the orientation is
        /// vertical. Every button in Init is built this way.
        /// </summary>
        private RibbonCommandButton CreateNewLargeRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            RibbonCommandButton rb = CreateNewRibbonCommandButton(id, name, command, description);
            rb.ShowText = true;
            rb.ShowImage = true;
            rb.Size = RibbonItemSize.Large;
            rb.Orientation = Orientation.Vertical;
            return rb;
        }

        private RibbonCommandButton CreateNewLargeRibbonLoginButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            RibbonCommandButton rb = CreateNewRibbonLoginButton(id, name, command, description);
            rb.ShowText = true;
            rb.ShowImage = true;
            rb.Size = RibbonItemSize.Large;
            rb.Orientation = Orientation.Vertical;
            return rb;
        }

        /// <summary>
        /// Standard layout: image only, small size, horizontal orientation.
        /// </summary>
        private RibbonCommandButton CreateNewStandardRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            RibbonCommandButton rb = CreateNewRibbonCommandButton(id, name, command, description);
            rb.ShowText = false;
            rb.ShowImage = true;
            rb.Size = RibbonItemSize.Standard;
            rb.Orientation = Orientation.Horizontal;
            return rb;
        }


        /// <summary>
        /// Returns a row panel whose items align to the top.
        /// </summary>
        private RibbonRowPanel CreateNewRibbonRowPanel()
        {
            return new RibbonRowPanel() { IsTopJustified = true };
        }
    }

    /// <summary>
    /// A ribbon command button identified by a YCTCommandButtonId. It uses that id to find its
    /// images in the current appearance, and it joins the theme manager while it is initialised.
    /// </summary>
    internal class YCTCommandButton : RibbonCommandButton, IYCTCommandButton, IYCTThemeItem
    {
        /// <summary>
        /// Alias for Macro, exposed through IYCTCommandButton; reading or writing either one
        /// changes the same value.
        /// </summary>
        public string Command
        {
            get
            {
                return this.Macro;
            }
            set
            {
                this.Macro = value;
            }
        }

        public YCTCommandButtonId ButtonId { get; private set; }

        public YCTCommandButton(YCTCommandButtonId buttonId)
        {
            this.ButtonId = buttonId;
        }

        /// <summary>
        /// The theme is applied before base initialisation, so images are set when the button first
        /// appears. The button is then registered with the theme manager.
        /// </summary>
        protected override void OnInitialized(object sender, EventArgs e)
        {
            this.ApplyTheme();
            base.OnInitialized(sender, e);
            this.AddToThemeManager();
        }

        /// <summary>
        /// The button leaves the theme manager when it is uninitialised, so the manager no longer
        /// holds buttons that have left the ribbon.
        /// </summary>
        protected override void OnUninitialized(object sender, EventArgs e)
        {
            base.OnUninitialized(sender, e);
            this.RemoveFromThemeManager();
        }

        public virtual void AddToThemeManager()
        {
            YCTThemeManager.Instance.AddItem(this);
        }

        public virtual void RemoveFromThemeManager()
        {
            YCTThemeManager.Instance.RemoveItem(this);
        }

        /// <summary>
        /// If the current appearance has no entry for ButtonId, the existing images stay as they
        /// are. The large and standard images are each made at the size stored in the appearance.
        /// </summary>
        public virtual void ApplyTheme()
        {
            try
            {
                YCTMenuButtonAppearance aviationMenuButtonAppearance = null;
                if (YCTThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(this.ButtonId, out aviationMenuButtonAppearance))
                {
                    this.LargeImage = aviationMenuButtonAppearance.LargeImage.CreateBitmapSource(aviationMenuButtonAppearance.LargeImageSize);
                    this.Image = aviationMenuButtonAppearance.StandardImage.CreateBitmapSource(aviationMenuButtonAppearance.StandardImageSize);
                }
            }
            catch (Exception ee)
            {
                // A failure is logged and reported but not thrown, so a bad image does not stop
                // the button from initialising.
                Logger.Default.Error("ApplyTheme Error", ee);
                new ExceptionAnalyticsItem(ee).UploadAsync();
            }
        }

        /// <summary>
        /// The explicit interface property forwards to the base CommandParameter, so both reads and
        /// writes go to the same value.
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

    /// <summary>
    /// 登录按钮  显示登录信息
    /// </summary>
    internal class YCTLoginButton : YCTCommandButton
    {
        public YCTLoginButton(YCTCommandButtonId buttonId) : base(buttonId)
        {


        }

        /// <summary>
        /// Works like the base ApplyTheme, but uses the login state. When a user is logged in and
        /// the avatar file exists, the avatar replaces the themed images; otherwise the appearance
        /// images are used.
        /// </summary>
        public override void ApplyTheme()
        {
            try
            {
                YCTMenuButtonAppearance aviationMenuButtonAppearance = null;

                if (YCTThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(this.ButtonId, out aviationMenuButtonAppearance))
                {
                    // The text is changed only when a user is logged in; otherwise the text is
                    // left as it was.
                    if (Core.Login.LoginHelper.Instance.IsLogin)
                    {
                        try
                        {
                            // A null nickname shows the fallback label; an empty nickname is kept
                            // and gives empty text.
                            Text = string.Format("{0}", Core.Login.LoginHelper.Instance.LoginVo.nickname == null ? "在线用户" : Core.Login.LoginHelper.Instance.LoginVo.nickname);

                            // The avatar is used only when the path is non-empty and the file
                            // exists; otherwise control falls through to the themed images.
                            if (!string.IsNullOrEmpty(Core.Login.LoginHelper.Instance.HeadImgFileName))
                            {
                                if (System.IO.File.Exists(Core.Login.LoginHelper.Instance.HeadImgFileName))
                                {
                                    System.Drawing.Bitmap bitmap = null;
                                    {
                                        // The bytes are read in full before the bitmap is decoded,
                                        // so the bitmap is not tied to the file itself, which is
                                        // not held open.
                                        bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(Core.Login.LoginHelper.Instance.HeadImgFileName)));
                                    }

                                    this.LargeImage = bitmap.CreateBitmapSource(aviationMenuButtonAppearance.LargeImageSize);
                                    this.Image = bitmap.CreateBitmapSource(aviationMenuButtonAppearance.StandardImageSize);
                                    // Returns early so the themed images below do not overwrite
                                    // the avatar.
                                    return;

                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // Reached when no user is logged in, the avatar is missing, or avatar loading
                    // failed. If a nickname was set just before, it stays on the button.
                    this.LargeImage = aviationMenuButtonAppearance.LargeImage.CreateBitmapSource(aviationMenuButtonAppearance.LargeImageSize);
                    this.Image = aviationMenuButtonAppearance.StandardImage.CreateBitmapSource(aviationMenuButtonAppearance.StandardImageSize);



                }
            }
            catch (Exception ee)
            {
                Logger.Default.Error("ApplyTheme Error", ee);
                new ExceptionAnalyticsItem(ee).UploadAsync();
            }
        }
    }
}

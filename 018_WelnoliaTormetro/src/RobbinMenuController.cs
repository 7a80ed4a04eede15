/*
 * Builds a ribbon tab with two panels of large command buttons and attaches it to the host ribbon
 * once that ribbon exists. Init builds the tab in memory and must run before Create, which returns
 * early while the tab is null. Create hooks the palette-set-created, workspace-loaded and
 * item-initialized events, so whichever fires once the ribbon is ready calls Create again and adds
 * the tab if no tab with its Id is there yet. Each button is its own ICommand: a click sends its
 * macro to the active document. It also takes its images from the theme manager when initialized
 * and stays registered for theme changes until uninitialized.
 */
using Welnolia.Tormetro.Core.Common;
using Gssoft.Gscad.Ribbon;
using Gssoft.Windows;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using System.Windows.Input;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 主菜单 YCT 菜单构成：RibbonTab，ribbonPanel，RibbonButton
    /// </summary>
    internal class RobbinMenuController : MenuControllerBase
    {
        /// <summary>
        /// Palette set whose WorkspaceLoaded event is currently hooked; Create compares it with
        /// RibbonServices.RibbonPaletteSet so the handler moves when the host hands out a different
        /// palette set.
        /// </summary>
        private RibbonPaletteSet _paletteSet;
        /// <summary>
        /// 当前主菜单Ribbon
        /// </summary>
        public RibbonTab MainMenuTab { get; private set; }

        /// <summary>
        /// 初始化 主菜单
        /// </summary>
        internal void Init()
        {
            // This Id is what Create later compares against the ribbon's tabs, so the tab is added
            // at most once.
            var mainTab = new RibbonTab
            {
                Title = Resources.main_menu_name,
                Id = CreateId(Resources.main_menu_name, false),
            };

            #region 批量出图

            // Each panel collects its buttons in Source.Items, which sets their display order, and
            // is then added to the tab after its last button.
            var tp = CreateNewRibbonPanel(Resources.batch_plot);
            var button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_插入图框,
                Resources.insert_frame,
                CommandNames.GetCommandExecScript("YCT_CRTF"));
            tp.Source.Items.Add(button);

            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_智能插入图框,
                Resources.smart_insert_frame,
                CommandNames.GetCommandExecScript("YCT_ZNST"),
                Resources.smart_insert_frame_description);
            tp.Source.Items.Add(button);

            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_任意框插入,
                Resources.arbitrary_insert_frame,
                CommandNames.GetCommandExecScript("YCT_RYST"),
                Resources.arbitrary_insert_frame_description);
            tp.Source.Items.Add(button);

            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_设置图框名,
                Resources.set_frame_name,
                CommandNames.GetCommandExecScript("YCT_SZTMTH"),
                Resources.set_frame_name_description);
            tp.Source.Items.Add(button);


            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_图纸裁分,
                Resources.split,
                CommandNames.GetCommandExecScript("YCT_TZCF"));
            tp.Source.Items.Add(button);

            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_批量打印,
                Resources.batch_print,
                CommandNames.GetCommandExecScript("YCT_PLDY"));
            tp.Source.Items.Add(button);

            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_选择打印,
                Resources.select_print,
                CommandNames.GetCommandExecScript("YCT_XZDY")
                );
            tp.Source.Items.Add(button);
            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_多文件打印,
                Resources.mutil_file_batch_print,
                CommandNames.GetCommandExecScript("YCT_DWJDY")
                );
            tp.Source.Items.Add(button);

            // The description is passed explicitly as an empty string, which is also the
            // parameter's default.
            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.批量出图_打印设置,
                Resources.print_setting,
                CommandNames.GetCommandExecScript("YCT_DYSZ"),
                "");
            tp.Source.Items.Add(button);
            mainTab.Panels.Add(tp);

            #endregion


            #region 关于

            tp = CreateNewRibbonPanel(Resources.about);
            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.关于_使用教程,
                Resources.shiyongjiaochneg,
                CommandNames.GetCommandExecScript("YCT_SYJC"));
            tp.Source.Items.Add(button);

            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.关于_加入QQ群,
                Resources.jiaruqqqun,
                CommandNames.GetCommandExecScript("YCT_JRQQQ"));
            tp.Source.Items.Add(button);

            button = CreateNewLargeRibbonCommandButton(
                YCTCommandButtonId.关于_关于我们,
                Resources.share,
                CommandNames.GetCommandExecScript("YCT_FXYCT"),
                Resources.share_description);
            tp.Source.Items.Add(button);
            mainTab.Panels.Add(tp);

            #endregion

            // Assigned only after both panels are complete, so Create never attaches a half-built
            // tab.
            MainMenuTab = mainTab;
        }

        /// <summary>
        /// If an event raised while Create is running calls back into Create, this flag makes that
        /// nested call return at once; the finally block clears it even when an exception is
        /// caught.
        /// </summary>
        private bool _creating = false;
        internal void Create()
        {
            if (_creating || MainMenuTab == null)
            {
                return;
            }
            _creating = true;
            try
            {
                // Removing before adding keeps a single subscription however many times Create
                // runs.
                RibbonServices.RibbonPaletteSetCreated -= RibbonPaletteSetCreated;
                RibbonServices.RibbonPaletteSetCreated += RibbonPaletteSetCreated;

                // When the host's palette set changes, the WorkspaceLoaded handler is detached
                // from the old set and attached to the new one; a null new set leaves nothing
                // hooked.
                if (_paletteSet != RibbonServices.RibbonPaletteSet)
                {
                    if (_paletteSet != null)
                    {
                        _paletteSet.WorkspaceLoaded -= WorkspaceLoaded;
                    }
                    _paletteSet = RibbonServices.RibbonPaletteSet;// 界面创建时调用这个事件
                    if (_paletteSet != null)
                    {
                        _paletteSet.WorkspaceLoaded += WorkspaceLoaded;
                    }
                }

                // ItemInitialized is always detached first and re-attached only while the ribbon
                // control is still null, so it stays hooked only while waiting for the ribbon.
                ComponentManager.ItemInitialized -= ItemInitialized;
                var ribbon = _paletteSet?.RibbonControl;

                if (ribbon == null)
                {
                    ComponentManager.ItemInitialized += ItemInitialized;
                    return;
                }

                // Workspace reloads and repeated events call Create many times; the Id check stops
                // them from adding duplicate tabs.
                if (!ribbon.Tabs.Any(tab => tab.Id == MainMenuTab.Id))
                {
                    ribbon.Tabs.Add(MainMenuTab);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, because Create runs inside host event
                // handlers.
                Welnolia.Tormetro.Core.Common.Logger.Default.Error($"Ribbon菜单创建失败", ex);
            }
            finally
            { _creating = false; }
        }

        /// <summary>
        /// Each of the three handlers ignores its arguments and just retries Create.
        /// </summary>
        private void RibbonPaletteSetCreated(object sender, EventArgs e)
        {
            Create();
        }
        private void WorkspaceLoaded(object sender, EventArgs e)
        {
            Create();
        }

        private void ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            Create();
        }

        private RibbonPanel CreateNewRibbonPanel(string title)
        {
            return new RibbonPanel
            {
                Source = new RibbonPanelSource
                {
                    Title = title,
                    Id = CreateId(title, false),
                },
            };
        }

        /// <summary>
        /// The button gets an Id from CreateId with the second argument true, where panels and the
        /// tab pass false. MenuMacroId is built from the display name, and the tooltip repeats the
        /// same macro string.
        /// </summary>
        private RibbonCommandButton CreateNewLargeRibbonCommandButton(YCTCommandButtonId id, string name, string command, string description = "")
        {
            var b = new YCTCommandButton(id)
            {
                Id = CreateId(name, true),
                Macro = command,
                MenuMacroId = $"YCT_MenuMacroId_{name}",
                Text = name,
                ToolTip = new RibbonToolTip
                {
                    Command = command,
                    Title = name,
                    Content = description
                },
                ShowText = true,// 显示名称
                ShowImage = true,
                Size = RibbonItemSize.Large,
                Orientation = System.Windows.Controls.Orientation.Vertical,
            };
            // The button handles its own command, so a click runs the ICommand members of
            // YCTCommandButton below.
            b.CommandHandler = b;
            return b;
        }
    }

    /// <summary>
    /// 易出图 Ribbon 菜单命令按钮
    /// </summary>
    internal class YCTCommandButton : RibbonCommandButton, IYCTCommandButton, IYCTThemeItem, ICommand
    {
        public YCTCommandButton(YCTCommandButtonId buttonId)
        {
            this.ButtonId = buttonId;
        }
        /// <summary>
        /// Images are applied before base initialization finishes; registration with the theme
        /// manager comes after, so later theme changes reach this button.
        /// </summary>
        protected override void OnInitialized(object sender, EventArgs e)
        {
            this.ApplyTheme();
            base.OnInitialized(sender, e);
            this.AddToThemeManager();
        }

        /// <summary>
        /// Unregistering here keeps the theme manager from holding buttons that have left the
        /// ribbon.
        /// </summary>
        protected override void OnUninitialized(object sender, EventArgs e)
        {
            base.OnUninitialized(sender, e);
            this.RemoveFromThemeManager();
        }

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute whenever it
        /// suggests a requery, for example after input, so the enabled state follows the active
        /// document.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// The button is enabled only while a document is active and its macro is not blank.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return Gssoft.Gscad.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null
                && !string.IsNullOrWhiteSpace(Command);
        }

        void ICommand.Execute(object parameter)
        {
            var document = Gssoft.Gscad.ApplicationServices.Core.Application
                    .DocumentManager
                    .MdiActiveDocument;
            // The same checks are repeated because Execute can be called without a preceding
            // CanExecute.
            if (document == null || string.IsNullOrWhiteSpace(this.Command))
            {
                return;
            }
            try
            {
                // The macro is sent prefixed with two escape characters; for a macro "M" the
                // string is "\x1b\x1bM". The remaining arguments are activate true,
                // wrapUpInactiveDoc false, echoCommand false.
                document.SendStringToExecute($"\x1b\x1b{this.Command}", true, false, false);
            }
            catch (Exception ex)
            {
                Logger.Default.Error($"Ribbon菜单执行失败：{this.Command}", ex);
                // The user sees the button's display text on the command line, while the log gets
                // the macro and the exception.
                document.Editor.WriteMessage($"\n易出图菜单执行失败：{this.Text}");
            }
        }

        /// <summary>
        /// Command is only another name for Macro, so CanExecute, Execute and the tooltip all use
        /// the macro string built in CreateNewLargeRibbonCommandButton.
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

        public virtual void AddToThemeManager()
        {
            YCTThemeManager.Instance.AddItem(this);
        }

        public virtual void RemoveFromThemeManager()
        {
            YCTThemeManager.Instance.RemoveItem(this);
        }

        /// <summary>
        /// A button whose ButtonId has no entry in MenuButtonAppearances keeps its current images.
        /// Errors are logged and sent to analytics instead of thrown, so a bad image does not stop
        /// ribbon initialization.
        /// </summary>
        public virtual void ApplyTheme()
        {
            try
            {
                if (YCTThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(ButtonId, out var btnAppearance))
                {
                    this.LargeImage = btnAppearance.LargeImage.CreateBitmapSource(btnAppearance.LargeImageSize);
                    this.Image = btnAppearance.StandardImage.CreateBitmapSource(btnAppearance.StandardImageSize);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("ApplyTheme Error", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }
        }

        /// <summary>
        /// The interface property is implemented explicitly and passes straight through to the base
        /// button's CommandParameter.
        /// </summary>
        object IYCTCommandButton.CommandParameter
        {
            get
            {
                return this.CommandParameter;
            }
            set
            {
                this.CommandParameter = value;
            }
        }
    }
}

/*
 * Implements the title strip above the ribbon. It holds an application menu button, a quick-access
 * toolbar tray, a title text block, minimize/maximize/close buttons and three stretch rectangles.
 * Mouse presses and button clicks become EnumRibbonMsg codes passed to
 * RibbonUpdataEngine.SetWindowState, and GetWindowState is read back to choose cursors and the
 * IsMainFrmMaximize flag. The caption is built from a main caption and a child path; on resize or
 * toolbar changes, MeasureTitleText, UpdateTitleText and ShrinkTitleText measure candidate strings
 * with FormattedText and keep the longest one that fits beside the toolbar. Named parts are looked
 * up in the constructor and some again in Element_Loaded, so InitializeComponent must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EvnoTec.Private.Windows.ToolBars;
using EvnoTec.ZaldeLix.Internal.Windows;
using EvnoTec.ZaldeLix.Windows.Data;
using EvnoTec.Windows;
using AppMenu = EvnoTec.Windows.ApplicationMenu;

using ZwApplication = EvnoTec.ZaldeLix.ApplicationServices.Application;
using AcadApp = EvnoTec.ZaldeLix.ApplicationServices.Core.Application;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.Windows.ToolBars;
using System.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public partial class CyvovelAppHeadControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Commands passed to RibbonUpdataEngine.SetWindowState through Convert.ToInt32, so the
        /// receiver sees only these numbers and the explicit values must stay as they are.
        /// </summary>
        public enum EnumRibbonMsg
        {
            EnumRibbonMsg_SysMin = 0,
            EnumRibbonMsg_SysMax = 1,
            EnumRibbonMsg_SysClose = 2,
            EnumRibbonMsg_MdiSysMin = 3,
            EnumRibbonMsg_MdiSysMax = 4,
            EnumRibbonMsg_MdiSysClose = 5,
            EnumRibbonMsg_SysWindowMove = 6,
            EnumRibbonMsg_SysWindowVStretch = 7,
            EnumRibbonMsg_SysWindowVLStretch = 8,
            EnumRibbonMsg_SysWindowVRStretch = 9,
        }

        /// <summary>
        /// Value type of ImageSize. Its registered default is Small, and Element_Loaded sets Small
        /// again when MaxButton loads; changing it invalidates measure.
        /// </summary>
        public enum EnumImageSize
        {
            Collapsed=0,
            Small = 1,
            Large = 2,
        }

        /// <summary>
        /// Ordered title-shrinking states. MeasureTitleText compares with &lt;= CanShrinkChild, so
        /// the numeric order matters: states 0 and 1 allow shrinking, while UnableShrink stops it
        /// until SetChildTitle resets the state to CanShrinkAll.
        /// </summary>
        public enum ShrinkTitleState
        {
            CanShrinkAll = 0,
            CanShrinkChild = 1,
            UnableShrink = 2,
        }

        /// <summary>
        /// These three are static, so they hold the buttons from whichever instance last ran the
        /// constructor or Element_Loaded. Element_Click identifies the clicked button by comparing
        /// the sender with these references, and UpdateTitleText and MeasureTitleText read
        /// MaxButton's width from here.
        /// </summary>
        public static System.Windows.Controls.Button m_pMaxButton = null;
        public static System.Windows.Controls.Button m_pMinButton = null;
        public static System.Windows.Controls.Button m_pCloseButton = null;
        /// <summary>
        /// Gap in pixels kept beside the title text. ShrinkTitleText uses half of it as an extra
        /// fit tolerance; integer division gives 5.
        /// </summary>
        private static readonly int m_MarginOfTextblock = 10;

        /// <summary>
        /// Time of the first left click of a possible double click; MinValue means no first click
        /// is pending.
        /// </summary>
        private System.DateTime mLastClickTime = System.DateTime.MinValue;
        private FrameworkElement m_HeadTopControl = null;
        private Rectangle m_VStretchControl = null;
        private Rectangle m_VLStretchControl = null;
        private Rectangle m_VRStretchControl = null;

        private ApplicationMenuButton m_pAppMenuButton = null;
        private ToolBarTrayControl m_pToolBarTrayControl = null;
        private TextBlock m_pTitleTextBlock = null;
        /// <summary>
        /// Application menu button position in device-independent units, stored by
        /// setAppMenuButtonLocation. AppMenuOpenEvent uses its X, and its Y only when the button is
        /// missing.
        /// </summary>
        private Point m_AppMenuButtonLocation = new Point();
        /// <summary>
        /// Main caption. It is the prefix of every candidate title and the fallback Title whenever
        /// no longer form fits.
        /// </summary>
        private string m_sMainCapture = "";
        /// <summary>
        /// Child document text, treated as a backslash-separated path. It is split and scanned by
        /// the shrinking code; an empty value means only the main caption is shown.
        /// </summary>
        private string m_sChildTitle = "";
        /// <summary>
        /// Full caption, either the main caption alone or "main - [child]". It is empty until
        /// SetCaptionHead or SetChildTitle fills it, and OnSizeChanged does nothing while it is
        /// empty.
        /// </summary>
        private string m_sAppCapture = "";
        /// <summary>
        /// Current shrink state; see ShrinkTitleState for how MeasureTitleText reads it.
        /// </summary>
        private ShrinkTitleState m_enumShrinkState = ShrinkTitleState.CanShrinkAll;

        public static readonly DependencyProperty MaxRestoreButtonImageSourceProperty;
        public static readonly DependencyProperty MinButtonImageSourceProperty;
        public static readonly DependencyProperty CloseButtonImageSourceProperty;
        public static readonly DependencyProperty AppMenuButtonImageSourceProperty;
        public static readonly DependencyProperty ImageSizeProperty;
        public static readonly DependencyProperty TitleTemplateProperty;
        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty TitleForgColorProperty;
        public static readonly DependencyProperty TitleBkgColorProperty;
        public static readonly DependencyProperty IsHostedInRibbonWindowProperty;
        /// <summary>
        /// Key that allows writing the read-only IsHostedInRibbonWindow property; only the private
        /// setter uses it.
        /// </summary>
        private static readonly DependencyPropertyKey IsHostedInRibbonWindowPropertyKey;
        /// <summary>
        /// Registered as an ordinary property with a null default. Writes go through the private
        /// setter, from FrameDoubleClick and setWidth.
        /// </summary>
        public static readonly DependencyProperty IsMainFrmMaximizeProperty;

        public string titleStr;

        public void SetIsApplicationButtonVisible(bool bVisible)
        {
            ComponentManager.IsApplicationButtonVisible = true;
        }

        public System.Windows.Media.ImageSource MaxRestoreButtonImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(MaxRestoreButtonImageSourceProperty); }
            set { SetValue(MaxRestoreButtonImageSourceProperty, value); }
        }

        public System.Windows.Media.ImageSource MinButtonImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(MinButtonImageSourceProperty); }
            set { SetValue(MinButtonImageSourceProperty, value); }
        }

        public System.Windows.Media.ImageSource CloseButtonImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(CloseButtonImageSourceProperty); }
            set { SetValue(CloseButtonImageSourceProperty, value); }
        }

        public System.Windows.Media.ImageSource AppMenuButtonImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(AppMenuButtonImageSourceProperty); }
            set { SetValue(AppMenuButtonImageSourceProperty, value); }
        }

        public CyvovelAppHeadControl.EnumImageSize ImageSize
        {
            get { return (CyvovelAppHeadControl.EnumImageSize)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }

        public DataTemplate TitleTemplate
        {
            get { return (DataTemplate)GetValue(TitleTemplateProperty); }
            set { SetValue(TitleTemplateProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public System.Windows.Media.Color TitleForgColor
        {
            get { return (System.Windows.Media.Color)GetValue(TitleForgColorProperty); }
            set { SetValue(TitleForgColorProperty, value); }
        }

        public System.Windows.Media.Color TitleBkgColor
        {
            get { return (System.Windows.Media.Color)GetValue(TitleBkgColorProperty); }
            set { SetValue(TitleBkgColorProperty, value); }
        }

        public bool IsHostedInRibbonWindow
        {
            get { return (bool)GetValue(IsHostedInRibbonWindowProperty); }
            private set { SetValue(IsHostedInRibbonWindowPropertyKey, value); }
        }

        /// <summary>
        /// Null means the maximized state has not yet been observed; setWidth and FrameDoubleClick
        /// later set it to true or false.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public bool? IsMainFrmMaximize
        {
            get { return (bool?)GetValue(IsMainFrmMaximizeProperty); }
            private set { SetValue(IsMainFrmMaximizeProperty, value); }
        }

        /// <summary>
        /// FromRgb keeps only red, green and blue, so any alpha in the input is dropped and the
        /// stored color is always opaque.
        /// </summary>
        public void setTitleForgColor(System.Drawing.Color color)
        {
            this.TitleForgColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
        }

        public void setTitleBkgColor(System.Drawing.Color color)
        {
            this.TitleBkgColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
        }

        /// <summary>
        /// Registers the dependency properties. The image and color properties invalidate measure,
        /// arrange and render on change, ImageSize invalidates only measure, and Title,
        /// TitleTemplate and IsMainFrmMaximize use plain metadata with null defaults.
        /// </summary>
        static CyvovelAppHeadControl()
        {

            CyvovelAppHeadControl.MaxRestoreButtonImageSourceProperty = System.Windows.DependencyProperty.Register("MaxRestoreButtonImageSource",
            typeof(System.Windows.Media.ImageSource), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata((System.Windows.Media.ImageSource)null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
            CyvovelAppHeadControl.MinButtonImageSourceProperty = System.Windows.DependencyProperty.Register("MinButtonImageSource",
            typeof(System.Windows.Media.ImageSource), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata((System.Windows.Media.ImageSource)null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
            CyvovelAppHeadControl.CloseButtonImageSourceProperty = System.Windows.DependencyProperty.Register("CloseButtonImageSource",
            typeof(System.Windows.Media.ImageSource), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata((System.Windows.Media.ImageSource)null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
            CyvovelAppHeadControl.AppMenuButtonImageSourceProperty = System.Windows.DependencyProperty.Register("AppMenuButtonImageSource",
            typeof(System.Windows.Media.ImageSource), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata((System.Windows.Media.ImageSource)null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
            CyvovelAppHeadControl.ImageSizeProperty = System.Windows.DependencyProperty.Register("ImageSize", typeof(CyvovelAppHeadControl.EnumImageSize),
            typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata(CyvovelAppHeadControl.EnumImageSize.Small, FrameworkPropertyMetadataOptions.AffectsMeasure));
            CyvovelAppHeadControl.TitleTemplateProperty = System.Windows.DependencyProperty.Register("TitleTemplate",
            typeof(DataTemplate), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata(null));
            CyvovelAppHeadControl.TitleProperty = System.Windows.DependencyProperty.Register("Title",
            typeof(string), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata(null));
            CyvovelAppHeadControl.TitleForgColorProperty = System.Windows.DependencyProperty.Register("TitleForgColor",
            typeof(System.Windows.Media.Color), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata(System.Windows.Media.Color.FromRgb(255, 255, 255), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
            CyvovelAppHeadControl.TitleBkgColorProperty = System.Windows.DependencyProperty.Register("TitleBkgColor",
            typeof(System.Windows.Media.Color), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata(System.Windows.Media.Color.FromRgb(255, 255, 255), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
            // RegisterReadOnly returns a key; the public property identifier is taken from the
            // key's DependencyProperty, so outside code can read the value but not set it.
            CyvovelAppHeadControl.IsHostedInRibbonWindowPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("IsHostedInRibbonWindow",
            typeof(bool), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata(false));
            CyvovelAppHeadControl.IsHostedInRibbonWindowProperty = CyvovelAppHeadControl.IsHostedInRibbonWindowPropertyKey.DependencyProperty;

            CyvovelAppHeadControl.IsMainFrmMaximizeProperty = System.Windows.DependencyProperty.Register(
                "IsMainFrmMaximize", typeof(bool?), typeof(CyvovelAppHeadControl), new FrameworkPropertyMetadata(null));

        }

        /// <summary>
        /// Re-fits the toolbar and title after a resize. MeasureTitleText returns the width left
        /// for the quick-access toolbar, which sizes the toolbar and caps the tray's MaxWidth. The
        /// title is then rebuilt only when the header grew and the toolbar shows every item without
        /// overflow.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(m_sAppCapture))
            {
                double titleWidth = MeasureTitleText(e.NewSize.Width);
                if (m_pToolBarTrayControl != null && titleWidth > 0)
                {
                    System.Windows.Size toolBarSize = m_pToolBarTrayControl.GetToolBarControlSize(new System.Windows.Size(titleWidth, e.NewSize.Height), 0);
                    // The 16 extra pixels leave room beyond the toolbar's measured width inside
                    // the tray.
                    m_pToolBarTrayControl.MaxWidth = toolBarSize.Width + 16;
                    // Only widening counts as having more space, because a narrower header has
                    // already been handled by MeasureTitleText shrinking the title.
                    bool hasEnoughSpace = e.NewSize.Width > e.PreviousSize.Width ? true : false;
                    ToolBarControl toolbar = FindVisualChild<ToolBarControl>(m_pToolBarTrayControl);
                    if (hasEnoughSpace && toolbar != null && !toolbar.HasOverflowItems)
                    {
                        UpdateTitleText(e.NewSize.Width - toolBarSize.Width);
                    }
                }
            }
        }
        /// <summary>
        /// Detects a double click by hand. Two left clicks closer together than the system
        /// double-click time send the SysMax command; the first click only records its time.
        /// </summary>
        private void FrameDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                // Example: with a double-click time of 500 ms, a second click 300 ms after the
                // first triggers the command. A third click is then measured against MinValue, is
                // far too late, and starts a new pair.
                if ((DateTime.Now - mLastClickTime).TotalMilliseconds < System.Windows.Forms.SystemInformation.DoubleClickTime)
                {
                    // 双击事件的处理代码块 
                    RibbonUpdataEngine.Instance().SetWindowState(System.Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysMax));
                    // Any non-zero window state after the command is treated as maximized here.
                    this.IsMainFrmMaximize = RibbonUpdataEngine.Instance().GetWindowState() != 0;
                    // Clearing the time stops a third quick click from pairing with the second.
                    mLastClickTime = System.DateTime.MinValue;
                }
                else // 第一次点击或点击事件已超时，记录点击的时间 
                {
                    mLastClickTime = System.DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested before its own children are
        /// searched, so the first match in that order is returned, or null when no descendant has
        /// type T.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int childCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                    return result;
               T descendent = FindVisualChild<T>(child);
                if (descendent != null)
                    return descendent;
            }
            return null;
        }

        /// <summary>
        /// Chooses the title for the given width. It tries, in order, the full caption, a form with
        /// the middle folders replaced by "...", "main - file name", and finally the main caption
        /// alone. Each successful CanTitleFullyDisplayed call also sets Title.
        /// </summary>
        private void UpdateTitleText(double totalWidth)
        {
            double usedWidth = 0;
            if (m_pAppMenuButton != null)
                usedWidth += m_pAppMenuButton.ActualWidth;
            if (m_pMaxButton != null)
                usedWidth += m_pMaxButton.ActualWidth * 3;

            // The budget is the total width minus the app button, minus three times MaxButton's
            // width, minus the 10-pixel margin. Example: 800 - 40 - 3×30 - 10 = 660.
            usedWidth = totalWidth - usedWidth - m_MarginOfTextblock;
            if (m_pTitleTextBlock != null && m_sChildTitle != null)
            {
                // Example: the child path "C:\dir\sub\file.ext" splits into four parts, giving
                // "Main - file.ext" and the shrunk form "Main - [C:\...\file.ext]".
                string[] strFileArray = m_sChildTitle.Split('\\');
                string fileName = string.Format("{0} - {1}", m_sMainCapture,strFileArray[strFileArray.Length - 1]);

                string shrinkTitle = "";
                // A child path with no backslash has no shrunk form, so that candidate is skipped.
                if (strFileArray.Length > 1)
                {
                    shrinkTitle = string.Format("{0} - [{1}\\...\\{2}]", m_sMainCapture, strFileArray[0], strFileArray[strFileArray.Length - 1]);
                }
                if (CanTitleFullyDisplayed(usedWidth, m_sAppCapture))
                {
                    m_enumShrinkState = ShrinkTitleState.CanShrinkAll;
                }
                else if (!string.IsNullOrEmpty(shrinkTitle)&& CanTitleFullyDisplayed(usedWidth, shrinkTitle))
                {
                    m_enumShrinkState = ShrinkTitleState.CanShrinkChild;
                }
                else if (CanTitleFullyDisplayed(usedWidth, fileName))
                {
                    m_enumShrinkState = ShrinkTitleState.CanShrinkChild;
                }
                else
                {
                    // Nothing fits, so only the main caption is shown; the shrink state is left
                    // unchanged here.
                    this.Title = m_sMainCapture;
                }
            }
        }

        /// <summary>
        /// Measures the string in the title text block's font at its DPI. Only when it fits within
        /// the width does it set Title, so a true result also means the title has already been
        /// applied. It returns false when there is no title text block.
        /// </summary>
        private bool CanTitleFullyDisplayed(double usedWidth, string titleStr)
        {
            if (m_pTitleTextBlock == null)
                return false;

            var fmt = new System.Windows.Media.FormattedText(titleStr,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(m_pTitleTextBlock.FontFamily, m_pTitleTextBlock.FontStyle, m_pTitleTextBlock.FontWeight, m_pTitleTextBlock.FontStretch),
                m_pTitleTextBlock.FontSize, System.Windows.Media.Brushes.Black, VisualTreeHelper.GetDpi(m_pTitleTextBlock).PixelsPerDip);
            if (fmt != null && fmt.Width <= usedWidth)
            {
                this.Title = titleStr;
                return true ;
            }
            return false;
        }
        /// <summary>
        /// Shortens the caption in two phases until it fits usedWidth. On success it returns true,
        /// leaves the chosen text in shrinkTitle, and subtracts its width from usedWidth so the
        /// caller receives the leftover space. On false, shrinkTitle holds the last attempt, which
        /// the caller discards.
        /// </summary>
        private bool ShrinkTitleText(ref string shrinkTitle, ref double usedWidth, string fileName)
        {
            if (m_pTitleTextBlock != null)
            { 
                var fmt = new System.Windows.Media.FormattedText(shrinkTitle,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(m_pTitleTextBlock.FontFamily, m_pTitleTextBlock.FontStyle, m_pTitleTextBlock.FontWeight, m_pTitleTextBlock.FontStretch),
                    m_pTitleTextBlock.FontSize, System.Windows.Media.Brushes.Black, VisualTreeHelper.GetDpi(m_pTitleTextBlock).PixelsPerDip);

                int iNameIdx=m_sChildTitle.LastIndexOf('\\');
                // Phase one walks leftward from the last backslash and keeps a shorter prefix of
                // the path before "...\file". The loop stops when the text plus 5 pixels fits, or
                // when the index reaches 0.
                while (fmt.Width + m_MarginOfTextblock / 2 > usedWidth && iNameIdx > 0)
                {
                    iNameIdx -= 1;
                    // Backslash and colon positions are skipped, so a prefix never ends on a
                    // separator. Example for "C:\dir\file.ext": the tries are "C:\di", "C:\d" and
                    // "C:\", then positions 2 and 1 are skipped, and the last try uses an empty
                    // prefix, "[...\file.ext]".
                    if (m_sChildTitle[iNameIdx] != '\\' && m_sChildTitle[iNameIdx] != ':')
                    {
                        shrinkTitle = string.Format("{0} - [{1}...\\{2}]",m_sMainCapture, m_sChildTitle.Substring(0, iNameIdx), fileName);
                        fmt = new System.Windows.Media.FormattedText(shrinkTitle,
                            System.Globalization.CultureInfo.CurrentCulture,
                            System.Windows.FlowDirection.LeftToRight,
                            new Typeface(m_pTitleTextBlock.FontFamily, m_pTitleTextBlock.FontStyle, m_pTitleTextBlock.FontWeight, m_pTitleTextBlock.FontStretch),
                            m_pTitleTextBlock.FontSize, System.Windows.Media.Brushes.Black, VisualTreeHelper.GetDpi(m_pTitleTextBlock).PixelsPerDip);
                    }
                }

                // The final test has no 5-pixel tolerance, so text that fits only within that
                // tolerance falls through to phase two.
                if (fmt.Width <= usedWidth)
                {
                    usedWidth = usedWidth - fmt.Width;
                    return true;
                }
                else
                {
                    // Phase two drops the folders entirely and shows "main - file name", trimming
                    // characters from the end of the file name.
                    shrinkTitle = string.Format("{0} - {1}",m_sMainCapture, fileName);
                    fmt  = new System.Windows.Media.FormattedText(shrinkTitle,
                            System.Globalization.CultureInfo.CurrentCulture,
                            System.Windows.FlowDirection.LeftToRight,
                            new Typeface(m_pTitleTextBlock.FontFamily, m_pTitleTextBlock.FontStyle, m_pTitleTextBlock.FontWeight, m_pTitleTextBlock.FontStretch),
                            m_pTitleTextBlock.FontSize, System.Windows.Media.Brushes.Black, VisualTreeHelper.GetDpi(m_pTitleTextBlock).PixelsPerDip);

                    // The length starts at Length - 1 and is decremented before the first try, so
                    // the first shortened try drops two characters. Example: "file.ext" tries
                    // "file.e...", then "file....", down to "f...".
                    int iFileNameLen = fileName.Length - 1;
                    while (fmt.Width + m_MarginOfTextblock / 2 > usedWidth && iFileNameLen > 1)
                    {
                        iFileNameLen -= 1;
                        shrinkTitle = string.Format("{0} - {1}...",m_sMainCapture, fileName.Substring(0, iFileNameLen));
                        fmt = new System.Windows.Media.FormattedText(shrinkTitle,
                            System.Globalization.CultureInfo.CurrentCulture,
                            System.Windows.FlowDirection.LeftToRight,
                            new Typeface(m_pTitleTextBlock.FontFamily, m_pTitleTextBlock.FontStyle, m_pTitleTextBlock.FontWeight, m_pTitleTextBlock.FontStretch),
                            m_pTitleTextBlock.FontSize, System.Windows.Media.Brushes.Black, VisualTreeHelper.GetDpi(m_pTitleTextBlock).PixelsPerDip);
                    }

                    if (fmt.Width <= usedWidth)
                    {
                        usedWidth = usedWidth - fmt.Width;
                        return true;
                    }
                }

            }
            // Returned when no form fits, or when there is no title text block to measure with.
            return false;
        }
        /// <summary>
        /// Returns the width available to the quick-access toolbar for a header of the given width,
        /// and may change Title and the shrink state as it goes. Widths taken by the app button and
        /// three times MaxButton are reserved first.
        /// </summary>
        private double MeasureTitleText(double appHeaderWidth)
        {
            double titleWidth = 0;
            double usedWidth = 0;
            if (m_pAppMenuButton != null)
                usedWidth += m_pAppMenuButton.ActualWidth;
            if (m_pMaxButton != null)
                usedWidth += m_pMaxButton.ActualWidth * 3;

            // With no child title, everything except the reserved buttons goes to the toolbar.
            if (string.IsNullOrEmpty(m_sChildTitle))
            {
                return appHeaderWidth - usedWidth;
            }
            string[] strFileArray = m_sChildTitle.Split('\\');
            // When only the main caption is shown, its actual rendered width plus the margin is
            // reserved and the rest goes to the toolbar.
            if (m_pTitleTextBlock != null && string.Equals(Title, m_sMainCapture))
            {
                usedWidth += m_pTitleTextBlock.ActualWidth + m_MarginOfTextblock;
                titleWidth = appHeaderWidth - usedWidth;
            }
            else
            {
                // Otherwise the toolbar keeps its current width as a base, and the title competes
                // for what is left after it.
                if (m_pToolBarTrayControl != null)
                {
                    usedWidth += m_pToolBarTrayControl.ActualWidth;
                    titleWidth = m_pToolBarTrayControl.ActualWidth;
                }

                if (m_pTitleTextBlock == null)
                    return titleWidth;

                var sampleFmt = new System.Windows.Media.FormattedText(m_sMainCapture,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(m_pTitleTextBlock.FontFamily, m_pTitleTextBlock.FontStyle, m_pTitleTextBlock.FontWeight, m_pTitleTextBlock.FontStretch),
                    m_pTitleTextBlock.FontSize, System.Windows.Media.Brushes.Black, VisualTreeHelper.GetDpi(m_pTitleTextBlock).PixelsPerDip);
               
                // If the main caption alone does not fit in the remaining width less 10, shrinking
                // stops. The toolbar is then offered the space left after the buttons, the caption
                // and the margin.
                if (appHeaderWidth - usedWidth- 10< sampleFmt.Width &&
                    m_pTitleTextBlock != null && m_pToolBarTrayControl != null)
                {
                    this.Title = m_sMainCapture;
                    m_enumShrinkState = ShrinkTitleState.UnableShrink;
                    // usedWidth already includes the toolbar's width, so adding it back cancels
                    // out: the result is header - buttons - caption width - margin.
                    return appHeaderWidth+ m_pToolBarTrayControl.ActualWidth - usedWidth - sampleFmt.Width - m_MarginOfTextblock;
                }
                // This width is the budget for the title text itself, passed by reference so
                // ShrinkTitleText can return the unused part.
                usedWidth = appHeaderWidth - usedWidth- m_MarginOfTextblock;
                string shrinkTitle = m_sAppCapture;

                // Shrinking is attempted only in states 0 or 1. On success, the leftover budget is
                // added to the toolbar's base width; on failure, the state becomes UnableShrink
                // until SetChildTitle resets it.
                if (m_enumShrinkState <= ShrinkTitleState.CanShrinkChild &&
                    ShrinkTitleText(ref shrinkTitle, ref usedWidth,strFileArray[strFileArray.Length - 1]))
                {
                    this.Title = shrinkTitle;
                    titleWidth = titleWidth + usedWidth;
                }
                else
                {
                    this.Title = m_sMainCapture;
                    m_enumShrinkState = ShrinkTitleState.UnableShrink;
                }
            }
            return titleWidth;
        }

        /// <summary>
        /// When the document manager reports at most one document, the child title is cleared and
        /// the header falls back to the main caption.
        /// </summary>
        private void AppHeader_DocumentDestroyed(object sender, DocumentDestroyedEventArgs e)
        {
            if (AcadApp.DocumentManager.Count <= 1)
            {
                m_sChildTitle = "";
                m_sAppCapture = m_sMainCapture;
                this.Title = m_sMainCapture;
            }
        }

        /// <summary>
        /// Updates the main caption and rebuilds the full caption. Null, empty or unchanged values
        /// are ignored. The title is re-fitted only when the toolbar tray exists, using the header
        /// width minus the tray's width.
        /// </summary>
        public void SetCaptionHead(string sHead)
        {
            if (!string.IsNullOrEmpty(sHead) && m_sMainCapture != sHead)
            {
                m_sMainCapture = sHead;
                // Example: main "Main" with child "C:\a\b.ext" gives "Main - [C:\a\b.ext]"; a
                // blank child gives just "Main".
                m_sAppCapture = string.IsNullOrWhiteSpace(this.m_sChildTitle) ? m_sMainCapture : m_sMainCapture + " - [" + this.m_sChildTitle + "]";
                if (m_pToolBarTrayControl != null)
                {
                    UpdateTitleText(this.ActualWidth - m_pToolBarTrayControl.ActualWidth);
                }
            }
        }

        /// <summary>
        /// Sets the child path. A blank or whitespace value resets Title and the full caption to
        /// the main caption. Any other value builds "main - [child]", which is then fitted by
        /// UpdateTitleText.
        /// </summary>
        public void SetChildTitle(string sTitle)
        {
            if (sTitle.Trim().Length == 0)
            {
                this.Title = m_sMainCapture;
                this.m_sAppCapture = m_sMainCapture;
                this.m_sChildTitle = sTitle;
            }
            else
            {
                this.m_sAppCapture = m_sMainCapture + " - [" + sTitle + "]";
                this.m_sChildTitle = sTitle;
            }
            // A new child title resets the state so that every shortening form may be tried again.
            this.m_enumShrinkState = ShrinkTitleState.CanShrinkAll;
            if (m_pToolBarTrayControl != null)
            {
                UpdateTitleText(this.ActualWidth - m_pToolBarTrayControl.ActualWidth);
            }
        }
        /// <summary>
        /// InitializeComponent must run before the FindName lookups below. The control then
        /// subscribes to its own resize and mouse events, the application menu opening event, the
        /// named stretch rectangles, two system variables, document destruction, and component
        /// manager and key tip changes.
        /// </summary>
        public CyvovelAppHeadControl()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
            AppMenu appMenu = EvnoTec.Windows.ComponentManager.ApplicationMenu;
            if (appMenu != null)
            {
                appMenu.Opening += new EventHandler<EventArgs>(AppMenuOpenEvent);
            }
            this.MouseLeftButtonDown += new MouseButtonEventHandler(Ribbon_MoveLeftButtonDown);
            // Each stretch rectangle is looked up by name and hooked only if it exists, so a
            // template without one still works.
            m_VStretchControl = this.FindName("VStretchControl") as Rectangle;
            if (m_VStretchControl != null)
                m_VStretchControl.MouseLeftButtonDown += new MouseButtonEventHandler(Ribbon_VStretchLeftButtonDown);
            m_VLStretchControl = this.FindName("VLStretchControl") as Rectangle;
            if (m_VLStretchControl != null)
                m_VLStretchControl.MouseLeftButtonDown += new MouseButtonEventHandler(Ribbon_VLStretchLeftButtonDown);
            m_VRStretchControl = this.FindName("VRStretchControl") as Rectangle;
            if (m_VRStretchControl != null)
                m_VRStretchControl.MouseLeftButtonDown += new MouseButtonEventHandler(Ribbon_VRStretchLeftButtonDown);
            m_HeadTopControl = this.FindName("HeadTopControl") as FrameworkElement;

            m_enumShrinkState = ShrinkTitleState.CanShrinkAll;
            m_pAppMenuButton = this.FindName("AppMenuButton") as ApplicationMenuButton;
            m_pMaxButton = this.FindName("MaxButton") as Button;
            m_pTitleTextBlock = this.FindName("AppTitleText") as TextBlock;
            m_pToolBarTrayControl = this.FindName("QuickToolBarTray") as ToolBarTrayControl;
            // The tray shows the shared quick-access toolbar source from ComponentManager settings
            // when one is present.
            if (m_pToolBarTrayControl!= null)
            {
                var qaSource = EvnoTec.Windows.ComponentManager.Settings.QuickAccessToolBarTray;
                if (qaSource != null)
                    m_pToolBarTrayControl.Source = qaSource;
            }
            // Changes to CLICKAPPBTN re-evaluate whether the app button is enabled; changes to
            // MENUBAR update the toolbar source's menu bar flag.
            ZwApplication.UIBindings.SystemVariables["CLICKAPPBTN"].PropertyChanged += new PropertyChangedEventHandler(OnCLICKAPPBTNChanged);
            ZwApplication.UIBindings.SystemVariables["MENUBAR"].PropertyChanged += new PropertyChangedEventHandler(OnMenubarChanged);
            QuickAccessToolbarService.LoadQuickAccessToolbar();
            AcadApp.DocumentManager.DocumentDestroyed += new DocumentDestroyedEventHandler(AppHeader_DocumentDestroyed);
            EvnoTec.Windows.ComponentManager.PropertyChanged += new System.EventHandler<PropertyChangedEventArgs>(ComponentManager_PropertyChanged);
            EvnoTec.Windows.ComponentManager.Settings.KeyTipManager.PropertyChanged += new PropertyChangedEventHandler(KeyTipManager_PropertyChanged);
            // Runs after m_pAppMenuButton is looked up, because enableApplicationBtn does nothing
            // while that field is null.
            SetIsApplicationButtonVisible(true);
            enableApplicationBtn(true);
        }

        /// <summary>
        /// Opens or closes the application button key tip popup when AreKeyTipsActive changes. This
        /// happens only at key tip level None, only while the app button is visible, and only when
        /// the button has a key tip string and a popup exists.
        /// </summary>
        private void KeyTipManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AreKeyTipsActive" &&
                EvnoTec.Windows.ComponentManager.Settings.KeyTipManager.KeyTipLevel == KeyTipLevel.None &&
                m_pAppMenuButton.Visibility == Visibility.Visible)
            {
                bool isKeyTipActive = EvnoTec.Windows.ComponentManager.Settings.KeyTipManager.AreKeyTipsActive;
                string userString = (string)m_pAppMenuButton.GetValue(KeyTipService.KeyTipProperty);
                Popup keytipPopup = EvnoTec.Windows.ComponentManager.Settings.ApplicationButtonKeyTipPopup;

                if (!string.IsNullOrEmpty(userString) && keytipPopup != null)
                {
                    if (isKeyTipActive)
                    {
                        // With Bottom placement and these offsets, the popup's corner sits at the
                        // button's horizontal center, half its height above the bottom edge.
                        keytipPopup.PlacementTarget = m_pAppMenuButton;
                        keytipPopup.HorizontalOffset = m_pAppMenuButton.ActualWidth / 2;
                        keytipPopup.VerticalOffset = -m_pAppMenuButton.ActualHeight/2;
                        keytipPopup.Placement = PlacementMode.Bottom;
                        keytipPopup.IsOpen = true;

                    }
                    else
                        keytipPopup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Keeps the app button's visibility in step with
        /// ComponentManager.IsApplicationButtonVisible; other property names are ignored.
        /// </summary>
        private void ComponentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsApplicationButtonVisible"&&m_pAppMenuButton!=null)
            {
                m_pAppMenuButton.Visibility = EvnoTec.Windows.ComponentManager.IsApplicationButtonVisible ?
                                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Re-fits the toolbar and title when quick-access items change. Reset actions are ignored.
        /// The tray's MaxWidth becomes the measured width, and the title is rebuilt only after a
        /// removal that leaves no overflow items.
        /// </summary>
        private void QATItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            { return; }
            double titleWidth = MeasureTitleText(this.ActualWidth);
            if (m_pToolBarTrayControl != null && titleWidth > 0)
            {
                System.Windows.Size toolBarSize = m_pToolBarTrayControl.GetToolBarControlSize(new System.Windows.Size(titleWidth, this.ActualHeight), 0);
                m_pToolBarTrayControl.MaxWidth = titleWidth;
                ToolBarControl toolbar = FindVisualChild<ToolBarControl>(m_pToolBarTrayControl);
                if (e.Action == NotifyCollectionChangedAction.Remove && toolbar != null && !toolbar.HasOverflowItems)
                {
                    UpdateTitleText(this.ActualWidth - toolBarSize.Width);
                }
                
            }
        }

        /// <summary>
        /// Positions the application menu before it opens. X comes from the stored location, while
        /// Y, width and height come from the button itself. A zero-sized rectangle at the stored
        /// point is used when there is no button.
        /// </summary>
        private void AppMenuOpenEvent(object sender, System.EventArgs e)
        {
            AppMenu appMenu = EvnoTec.Windows.ComponentManager.ApplicationMenu;
            Rect placementRect = new Rect(m_AppMenuButtonLocation.X, m_AppMenuButtonLocation.Y, 0, 0);

            if (m_pAppMenuButton != null)
            {
                System.Windows.Media.Matrix Matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                double xScale = Matrix.M11;
                double yScale = Matrix.M22;
                System.Windows.Point appMenuButtonLocation = m_pAppMenuButton.PointToScreen(new System.Windows.Point(0, 0));
                // PointToScreen returns device pixels, so Y is divided by the vertical DPI scale.
                // Example: at 150% scaling, M22 is 1.5 and a screen Y of 60 becomes 40. A
                // non-positive scale is treated as 1.
                appMenuButtonLocation.Y /= (yScale > 0 ? yScale : 1);
                placementRect.Y = appMenuButtonLocation.Y ;
                placementRect.Height = m_pAppMenuButton.ActualHeight;
                placementRect.Width = m_pAppMenuButton.ActualWidth;
            }
            if (appMenu != null)
            {
                appMenu.PlacementRectangle = placementRect;

            }
        }

        /// <summary>
        /// Any left press on the header that reaches this handler asks the engine to start a window
        /// move.
        /// </summary>
        private void Ribbon_MoveLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RibbonUpdataEngine.Instance().SetWindowState(Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysWindowMove));
        }

        /// <summary>
        /// The stretch request is not sent while GetWindowState returns 0, which matches the arrow
        /// cursor shown for that state.
        /// </summary>
        private void Ribbon_VStretchLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (0 == RibbonUpdataEngine.Instance()?.GetWindowState())
                return;
            RibbonUpdataEngine.Instance().SetWindowState(Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysWindowVStretch));
        }

        private void Ribbon_VLStretchLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (0 == RibbonUpdataEngine.Instance()?.GetWindowState())
                return;
            RibbonUpdataEngine.Instance().SetWindowState(Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysWindowVLStretch));
        }

        private void Ribbon_VRStretchLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (0 == RibbonUpdataEngine.Instance()?.GetWindowState())
                return;
            RibbonUpdataEngine.Instance().SetWindowState(Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysWindowVRStretch));
        }

        /// <summary>
        /// Uses a custom icon when the engine provides one as an ImageSource. Otherwise it binds
        /// the property to the themed image collection, so the icon follows theme changes.
        /// </summary>
        private void GetAppMenuButtonImage()
        {
            ImageSource imageSource = RibbonUpdataEngine.Instance().getCustomIconFromFile() as ImageSource;
            if (imageSource!= null)
            {
                this.AppMenuButtonImageSource = imageSource;
            }
            else
            {
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Images[ZWRC_32_APPMENULOGO]");
                binding.Source = ObservableThemedImageSource.Instance;
                this.SetBinding(AppMenuButtonImageSourceProperty, binding);
            }
            
        }

        /// <summary>
        /// Records parts as they load. Button names are compared case-insensitively with the
        /// invariant culture. The tray's first ToolBarControl is hooked for item changes, and the
        /// app menu button gets its image.
        /// </summary>
        public void Element_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                if (string.Compare((sender as Button).Name, "MaxButton", true, CultureInfo.InvariantCulture) == 0)
                {
                    ImageSize = EnumImageSize.Small;
                    CyvovelAppHeadControl.m_pMaxButton = sender as Button;
                    int state= RibbonUpdataEngine.Instance().GetWindowState();
                    if (state != 2)
                        return;
                }
                else if (string.Compare((sender as Button).Name, "MinButton", true, CultureInfo.InvariantCulture) == 0)
                {
                    CyvovelAppHeadControl.m_pMinButton = sender as Button;
                    return;
                }
                else if (string.Compare((sender as Button).Name, "CloseButton", true, CultureInfo.InvariantCulture) == 0)
                {
                    CyvovelAppHeadControl.m_pCloseButton = sender as Button;
                    return;
                }
            }
            else if (sender is ToolBarTrayControl)
            {
                ToolBarTrayControl toolBarTrayControl = sender as ToolBarTrayControl;
                if (toolBarTrayControl != null)
                {
                    ToolBarControl toolbarControl = FindVisualChild<ToolBarControl>(toolBarTrayControl);
                    if (toolbarControl != null)
                    {
                        // The handler is attached to the item collection of the first
                        // ToolBarControl found depth-first, so item changes in other toolbars are
                        // not observed.
                        toolbarControl.Source.Items.CollectionChanged += new NotifyCollectionChangedEventHandler(QATItems_CollectionChanged);
                        return;
                    }
                }
            }
            else if (sender is ApplicationMenuButton)
            {
                m_pAppMenuButton = sender as ApplicationMenuButton;
                GetAppMenuButtonImage();
            }
        }

        /// <summary>
        /// Dispatches caption button clicks by reference equality with the static button fields.
        /// Each click sends the matching SysMax, SysMin or SysClose code; any other sender does
        /// nothing.
        /// </summary>
        public void Element_Click(object sender, RoutedEventArgs e)
        {
            if (sender == CyvovelAppHeadControl.m_pMaxButton)
            {
                int state = RibbonUpdataEngine.Instance().GetWindowState();
                // The max/restore image is cleared before the state command is sent.
                this.MaxRestoreButtonImageSource = (System.Windows.Media.ImageSource)null;
                RibbonUpdataEngine.Instance().SetWindowState(Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysMax));
            }
            else if (sender == CyvovelAppHeadControl.m_pMinButton)
            {
                RibbonUpdataEngine.Instance().SetWindowState(Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysMin));
            }
            else if (sender == CyvovelAppHeadControl.m_pCloseButton)
                RibbonUpdataEngine.Instance().SetWindowState(Convert.ToInt32(CyvovelAppHeadControl.EnumRibbonMsg.EnumRibbonMsg_SysClose));
        }

        /// <summary>
        /// Takes the width in device pixels and converts it to device-independent units. It then
        /// syncs IsMainFrmMaximize from the engine state: 0 sets false and 2 sets true, while other
        /// values leave it unchanged.
        /// </summary>
        public void setWidth(int width,int height)
        {
            System.Windows.Media.Matrix Matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            double xScale = Matrix.M11;
            // Example: 1920 device pixels at a horizontal scale of 1.5 give a width of 1280.
            this.Width = width / xScale;
            int state= RibbonUpdataEngine.Instance().GetWindowState();
            if (state ==0)
            {
                if (this.IsMainFrmMaximize.GetValueOrDefault())
                {
                    this.IsMainFrmMaximize = false;
                }
            }
            else if (2== state)
            {
                if (!this.IsMainFrmMaximize.GetValueOrDefault())
                {
                    this.IsMainFrmMaximize = true;
                }
            }
        }

        /// <summary>
        /// Converts a device-pixel point to device-independent units and stores it for
        /// AppMenuOpenEvent, then invalidates the top header element so it redraws. A non-positive
        /// scale is treated as 1.
        /// </summary>
        public void setAppMenuButtonLocation(double x, double y)
        {
            System.Windows.Media.Matrix Matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            double xScale = Matrix.M11;
            double yScale = Matrix.M22;
            m_AppMenuButtonLocation.X = x / (xScale > 0 ? xScale : 1);
            m_AppMenuButtonLocation.Y = y / (yScale > 0 ? yScale : 1);
            if (m_HeadTopControl != null)
                m_HeadTopControl.InvalidateVisual();
        }

        /// <summary>
        /// The requested state applies only when system variable CLICKAPPBTN equals 1; for any
        /// other value the button is disabled regardless of the argument. It does nothing before
        /// the button is found.
        /// </summary>
        public void enableApplicationBtn(bool enable)
        {
            if (m_pAppMenuButton != null)
            {
                if ((short)RibbonUtil.GetSysVar("CLICKAPPBTN") == 1)
                {
                    m_pAppMenuButton.IsEnabled = enable;
                }
                else
                {
                    m_pAppMenuButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Enables or disables only the minimize and maximize buttons; the close button has its own
        /// method below.
        /// </summary>
        public void enableMinMaxCloseBtn(bool enable)
        {
            if (m_pMaxButton != null)
            {
                m_pMaxButton.IsEnabled = enable;
            }
            if (m_pMinButton != null)
            {
                m_pMinButton.IsEnabled = enable;
            }
        }

        public void enableAppSysCloseBtn(bool enable)
        {
            if (m_pCloseButton != null)
            {
                m_pCloseButton.IsEnabled = enable;
            }
        }

        public void enableQuicktoolbar(bool enable)
        {
            if (m_pToolBarTrayControl != null)
                m_pToolBarTrayControl.IsEnabled = enable;
        }

        /// <summary>
        /// Re-runs the CLICKAPPBTN check with enable set to true whenever that system variable
        /// changes.
        /// </summary>
        private void OnCLICKAPPBTNChanged(object sender, PropertyChangedEventArgs e)
        {
            enableApplicationBtn(true);
        }

        /// <summary>
        /// Copies MENUBAR into the quick-access toolbar source: a value of 1 shows the menu bar and
        /// any other value hides it. Nothing happens when the tray source is not a
        /// QuickAccessToolBarTraySource with an inner source.
        /// </summary>
        private void OnMenubarChanged(object sender, PropertyChangedEventArgs e)
        {
            bool isShowMenubar = false;
            if (Convert.ToInt16(ZwApplication.UIBindings.SystemVariables["MENUBAR"].Value) == 1)
            {
                isShowMenubar = true;
            }

            QuickAccessToolBarTraySource QaSource = m_pToolBarTrayControl.Source as QuickAccessToolBarTraySource;
            if (QaSource != null && QaSource.Source != null)
            {
                QaSource.Source.IsMenuBarVisible=isShowMenubar;
            }
        }

        /// <summary>
        /// Shows the diagonal resize cursor only when GetWindowState is not 0, matching the state
        /// in which the stretch handler sends its request.
        /// </summary>
        private void VLStretchControlMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(VLStretchControl == null)
                return;
            if (0 == RibbonUpdataEngine.Instance()?.GetWindowState())
                VLStretchControl.Cursor = System.Windows.Input.Cursors.Arrow;
            else
                VLStretchControl.Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }

        /// <summary>
        /// Each leave handler restores the arrow cursor that the matching enter handler may have
        /// changed.
        /// </summary>
        private void VLStretchControlMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (VLStretchControl == null)
                return;
            VLStretchControl.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void VStretchControlMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(VStretchControl == null)
                return;
            if (0 == RibbonUpdataEngine.Instance()?.GetWindowState())
                VStretchControl.Cursor = System.Windows.Input.Cursors.Arrow;
            else
                VStretchControl.Cursor = System.Windows.Input.Cursors.SizeNS;
        }

        private void VStretchControlMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (VStretchControl == null)
                return;
            VStretchControl.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void VRStretchControlMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(VRStretchControl == null)
                return;
            if (0 == RibbonUpdataEngine.Instance()?.GetWindowState())
                VRStretchControl.Cursor = System.Windows.Input.Cursors.Arrow;
            else
                VRStretchControl.Cursor = System.Windows.Input.Cursors.SizeNESW;
        }

        private void VRStretchControlMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(VRStretchControl==null)
                return;
            VRStretchControl.Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}

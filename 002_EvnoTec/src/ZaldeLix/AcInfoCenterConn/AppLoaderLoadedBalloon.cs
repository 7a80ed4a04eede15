using System;
using System.Windows;
using System.Windows.Controls;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>
    /// App Loader Loaded Balloon: shown when A360 Desktop Content Library is loaded successfully
    /// </summary>
    public class AppLoaderLoadedBalloon : StackPanel
    {
        #region Class Attribute
        /// <summary>
        /// Registered on the balloon with an empty default, so an unset message shows as blank, not
        /// null.
        /// </summary>
        public static readonly DependencyProperty TextMessageProperty =
            DependencyProperty.Register("TextMessage", typeof (string), typeof (AppLoaderLoadedBalloon),
                new PropertyMetadata(string.Empty));
        #endregion

        #region Class Properties
        /// <summary>
        /// Get and set text message shown on balloon
        /// </summary>
        public string TextMessage
        {
            // Cast is safe only while the property keeps its registered string type.
            get { return (string) this.GetValue(TextMessageProperty); }
            set { this.SetValue(TextMessageProperty, value); }
        }
        #endregion

        #region Public functions
        /// <summary>
        /// initialize custom balloon
        /// </summary>
        public void InitializeComponent()
        {}
        #endregion
    }
}

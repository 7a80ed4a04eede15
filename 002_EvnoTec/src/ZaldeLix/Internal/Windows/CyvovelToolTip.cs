/*
 * Declares a WPF control base and a context-help tooltip control derived from it, whose data is
 * held in dependency properties so that XAML can bind or style each value. Each CLR property is a
 * thin wrapper that reads and writes through GetValue and SetValue, and no code here reacts when a
 * value changes. Any display of the content or lookup of help therefore has to come from templates
 * or from callers.
 */
using System;



namespace EvnoTec.ZaldeLix.Internal.Windows
{
    using System.Windows;
    using System.Windows.Controls;


    public class CyvovelToolTip : Control
    {
        public void InitializeComponent()
        {
        }
    }

    public class ContextHelpToolTip : CyvovelToolTip
    {
        /// <summary>
        /// Registered without metadata, so BasicContent defaults to null and can hold any object,
        /// not only text.
        /// </summary>
        public static readonly DependencyProperty BasicContentProperty = DependencyProperty.Register(
            "BasicContent", typeof(object), typeof(ContextHelpToolTip));

        public static readonly DependencyProperty HelpSourceProperty = DependencyProperty.Register(
            "HelpSource", typeof(Uri), typeof(ContextHelpToolTip));

        public static readonly DependencyProperty HelpIdProperty = DependencyProperty.Register(
            "HelpId", typeof(string), typeof(ContextHelpToolTip));

        public static readonly DependencyProperty HelpPrefixProperty = DependencyProperty.Register(
            "HelpPrefix", typeof(string), typeof(ContextHelpToolTip));

        /// <summary>
        /// Neither bool property is given PropertyMetadata, so each reads as false until it is set.
        /// </summary>
        public static readonly DependencyProperty ShowHelpProperty = DependencyProperty.Register(
            "ShowHelp", typeof(bool), typeof(ContextHelpToolTip));

        public static readonly DependencyProperty ShowF1HelpStringProperty = DependencyProperty.Register(
            "ShowF1HelpString", typeof(bool), typeof(ContextHelpToolTip));

        public object BasicContent
        {
            get { return GetValue(BasicContentProperty); }
            set { SetValue(BasicContentProperty, value); }
        }

        public string HelpPrefix
        {
            // An unset value is null and the cast passes it through. SetValue rejects values that
            // are not of the registered string type, so the cast cannot fail.
            get { return (string)GetValue(HelpPrefixProperty); }
            set { SetValue(HelpPrefixProperty, value); }
        }

        public string HelpId
        {
            get { return (string)GetValue(HelpIdProperty); }
            set { SetValue(HelpIdProperty, value); }
        }

        public Uri HelpSource
        {
            get { return (Uri)GetValue(HelpSourceProperty); }
            set { SetValue(HelpSourceProperty, value); }
        }

        public bool ShowHelp
        {
            // The unboxing cast never sees null, because a bool property registered without a
            // default reports false.
            get { return (bool)GetValue(ShowHelpProperty); }
            set { SetValue(ShowHelpProperty, value); }
        }

        public bool ShowF1HelpString
        {
            get { return (bool)GetValue(ShowF1HelpStringProperty); }
            set { SetValue(ShowF1HelpStringProperty, value); }
        }
    }
}

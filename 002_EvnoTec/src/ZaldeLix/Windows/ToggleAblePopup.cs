/*
 * Defines a Popup that moves keyboard focus to a chosen element when it opens and closes itself on
 * Escape. It marks as handled the left click that closes it, so that click goes no further through
 * routing. Right-button presses and releases are always marked handled while they tunnel through
 * the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvnoTec.ZaldeLix.Windows
{
    public class ToggleAblePopup : Popup
    {
        /// <summary>
        /// Optional element that receives keyboard focus on open; null leaves focus where it is.
        /// </summary>
        public static readonly DependencyProperty KeyboardFocusableElementProperty =
            DependencyProperty.Register("KeyboardFocusableElement", typeof(UIElement), typeof(ToggleAblePopup), new PropertyMetadata(null));

        public UIElement KeyboardFocusableElement
        {
            get => (UIElement)GetValue(KeyboardFocusableElementProperty);
            set => SetValue(KeyboardFocusableElementProperty, value);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            UIElement focusElement = KeyboardFocusableElement;
            if (focusElement != null)
            {
                Keyboard.Focus(focusElement);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape)
            {
                IsOpen = false;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Comparing IsOpen before and after the base call catches a left click whose base
            // handling closed the popup.
            bool wasOpen = IsOpen;
            base.OnPreviewMouseLeftButtonDown(e);
            if (wasOpen && !IsOpen)
            {
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}

/*
 * Context menu item that carries an identifier and takes part in theming. The explicit interface
 * methods add it to or remove it from the shared theme manager, and ApplyTheme replaces its icon
 * with the one the current appearance lists under that identifier.
 */
using Autodesk.AutoCAD.Windows;
using System;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views;

namespace Welnolia.Tormetro.MainMenu
{
    internal class YCTMenuItem : MenuItem,IYCTThemeItem
    {
        public YCTContextMenuItemId ItemId { get; private set; }

        public YCTMenuItem(YCTContextMenuItemId itemId, string text) : base(text)
        {
            this.ItemId = itemId;
        }

        void IYCTThemeItem.AddToThemeManager() => YCTThemeManager.Instance.AddItem(this);

        void IYCTThemeItem.RemoveFromThemeManager() => YCTThemeManager.Instance.RemoveItem(this);

        void IYCTThemeItem.ApplyTheme()
        {
            try
            {
                // An identifier with no entry leaves the current icon unchanged; errors are logged
                // and reported instead of escaping to the theme manager.
                if (YCTThemeManager.Instance.Appearance.ContextMenuItemAppearances.TryGetValue(this.ItemId, out YCTContextMenuItemAppearance appearance))
                {
                    this.Icon = appearance.Icon;
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("ApplyTheme Error", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }
    }
}

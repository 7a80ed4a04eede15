/*
 * A context menu item that carries a YCTContextMenuItemId and takes part in theming. Its explicit
 * IYCTThemeItem members register it with the YCTThemeManager singleton or remove it, and
 * ApplyTheme looks up its icon by that id.
 */
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views;
using System;
using EvnoTec.ZaldeLix.Windows;

namespace Welnolia.Tormetro.MainMenu
{
    internal class YCTMenuItem : MenuItem, IYCTThemeItem
    {
        public YCTContextMenuItemId ItemId { get; private set; }

        public YCTMenuItem(YCTContextMenuItemId itemId, string text) : base(text)
        {
            ItemId = itemId;
        }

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
                // An id with no appearance entry leaves the current icon unchanged; errors are
                // logged and uploaded, not thrown.
                if (YCTThemeManager.Instance.Appearance.ContextMenuItemAppearances.TryGetValue(ItemId, out var appearance))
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

/*
 * A menu item tagged with a context-menu ID joins or leaves the shared theme manager on request,
 * and on each theme application copies its icon from the appearance entry keyed by that ID. Errors
 * are logged and uploaded, not thrown.
 */
using System.Drawing;
using EvnoTec.ZaldeLix.Windows;
using Welnolia.Tormetro.Views;
using System;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.MainMenu
{
    class YCTMenuItem : MenuItem, IYCTThemeItem
    {
        /// <summary>
        /// Lookup key into the theme's context-menu appearances; it is fixed after construction.
        /// </summary>
        public YCTContextMenuItemId ItemId { get; private set; }

        public YCTMenuItem(YCTContextMenuItemId itemId, string text) :base(text)
        {
            this.ItemId = itemId;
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
                // An ID with no appearance entry leaves the current icon as it is.
                if (YCTThemeManager.Instance.Appearance.ContextMenuItemAppearances.TryGetValue(this.ItemId, out var appearanceItem))
                {

                    this.Icon = appearanceItem.Icon;


                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("ApplyTheme Error", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex,"", false).UploadAsync();
            }
         
        }
    }
}

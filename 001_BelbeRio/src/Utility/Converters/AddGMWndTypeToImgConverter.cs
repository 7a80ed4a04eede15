/*
 * Maps a FavoriteTreeNodeType to a WPF ImageSource for binding. The root, folder and other node
 * types each pick a resource icon, which is saved to an in-memory byte array and turned into an
 * ImageSource by ImageSourceConverter; converting back is not supported.
 */
using System;
using System.Drawing;
using System.Windows.Data;
using BelbeRio.Model;
using BelbeRio.Properties;
using zwMedia = System.Windows.Media;

namespace BelbeRio.Utility.Converters
{
    public class AddGMWndTypeToImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a FavoriteTreeNodeType, so null or any other type throws here.
            FavoriteTreeNodeType fvType = (FavoriteTreeNodeType)value;
            Icon icon;
            if (fvType == FavoriteTreeNodeType.Root)
            {
                icon = BelbeRioRes.ZWRC_MAPFAVORITES_LIGHT;
            }
            else if (fvType == FavoriteTreeNodeType.Folder)
            {
                icon = BelbeRioRes.ZWRC_OPEN_LIGHT;
            }
            else
            {
                icon = BelbeRioRes.GeoMap_MCPanel_Layer_Light;
            }
            byte[] bit;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                icon.Save(ms);
                // MemoryStream.ToArray still returns the written bytes after Close, so reading
                // them after closing is valid.
                ms.Close();
                bit = ms.ToArray();
            }
            zwMedia.ImageSourceConverter isc = new zwMedia.ImageSourceConverter();
            return (zwMedia.ImageSource)isc.ConvertFrom(bit);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}

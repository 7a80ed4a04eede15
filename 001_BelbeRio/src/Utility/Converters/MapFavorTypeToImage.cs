/*
 * Maps a favorites tree node type to an icon image, choosing the light variant when the COLORTHEME
 * system variable is 1. Root and Folder each get their own icon, and every other node type gets
 * the layer icon. The chosen System.Drawing.Icon is saved into a memory stream, and the bytes are
 * turned into a WPF ImageSource.
 */
namespace BelbeRio.Utility.Converters
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Data;
    using System.Windows.Media;
    using BelbeRio.Model;
    using BelbeRio.Properties;
    using EvnoTec.ZaldeLix.ApplicationServices.Core;
    using EvnoTec.ZaldeLix.Runtime;

    public class MapFavorTypeToImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing to short succeeds only if the system variable comes back as a boxed short;
            // any other boxed type throws InvalidCastException.
            short colorTheme = (short)Application.GetSystemVariable("COLORTHEME");
            // The bound value must be a FavoriteTreeNodeType; other types throw here.
            FavoriteTreeNodeType type = (FavoriteTreeNodeType)value;
            System.Drawing.Icon icon = null;
            if (type == FavoriteTreeNodeType.Root)
            {
                if (colorTheme == 1)
                {
                    icon = BelbeRioRes.ZWRC_MAPFAVORITES_LIGHT;
                }
                else
                {
                    icon = BelbeRioRes.ZWRC_MAPFAVORITES;
                }
            }
            else if (type == FavoriteTreeNodeType.Folder)
            {
                if (colorTheme == 1)
                {
                    icon = BelbeRioRes.ZWRC_OPEN_LIGHT;
                }
                else
                {
                    icon = BelbeRioRes.ZWRC_OPEN;
                }
            }
            else
            {
                // Any node type other than Root or Folder falls through to the layer icon.
                if (colorTheme == 1)
                {
                    icon = BelbeRioRes.GeoMap_MCPanel_Layer_Light;
                }
                else
                {
                    icon = BelbeRioRes.GeoMap_MCPanel_Layer;
                }
            }
            byte[] b;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                icon.Save(stream);
                // MemoryStream.ToArray still returns the written bytes after Close, so closing
                // first does not lose the icon data.
                stream.Close();
                b = stream.ToArray();
            }
            // A new converter and a new ImageSource are built on every call, decoded from the icon
            // bytes.
            ImageSourceConverter converter = new ImageSourceConverter();
            return (ImageSource)converter.ConvertFrom(b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

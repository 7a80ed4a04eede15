/*
 * Offers the same image surface as the cached gallery but draws a fresh image on every GetImage
 * call. Nothing is stored, and no document or item events are hooked. BackgroundColor follows the
 * COLORTHEME system variable through ColorThemeConverter when that variable exists. Width and
 * height default to 48 and are read at each call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public abstract class GalleryNonCacheableImage : DependencyObject, IImageCache
    {
        public IList<ICustomTypeDescriptor> ItemsSource
        {
            get => (IList<ICustomTypeDescriptor>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        private int mImageWidth = 48;
        /// <summary>
        /// Plain fields, so a new size takes effect on the next GetImage with nothing to clear.
        /// </summary>
        public int ImageWidth
        {
            get { return mImageWidth; }
            set { mImageWidth = value; }
        }

        private int mImageHeight = 48;
        public int ImageHeight
        {
            get { return mImageHeight; }
            set { mImageHeight = value; }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource",
            typeof(IList<ICustomTypeDescriptor>),
            typeof(GalleryNonCacheableImage),
            null
            );
        /// <summary>
        /// No change callback is needed, because no drawn image outlives its call.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor",
            typeof(Color),
            typeof(GalleryNonCacheableImage),
            null
            );

        public GalleryNonCacheableImage()
        {
            SystemVariable colorTheme = EvnoTec.ZaldeLix.ApplicationServices.Application.UIBindings.SystemVariables["COLORTHEME"];
            if (colorTheme != null)
            {
                Binding binding = new Binding
                {
                    Source = colorTheme,
                    Path = new PropertyPath("Value"),
                    Converter = new ColorThemeConverter()
                };
                BindingOperations.SetBinding(this, BackgroundColorProperty, binding);
            }
        }

        public ImageSource GetImage(ObjectId id)
        {
            // Every call reaches the subclass's CreateImage, so callers that repeat ids pay for
            // each drawing.
            return CreateImage(id, mImageWidth, mImageHeight, BackgroundColor);
        }
        protected abstract ImageSource CreateImage(ObjectId id, int width, int height, Color backgroundColor);
    }
}

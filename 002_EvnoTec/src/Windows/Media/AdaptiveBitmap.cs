/*
 * Provides a WPF BitmapSource whose pixels come from an icon looked up by name in a dark or light
 * icon resource library. Setting UriSource or StrIndex runs OnUriSourceChanged, which reads an
 * optional "light_" prefix and a size segment from the name. It then checks a weak-reference
 * cache, tries several name variants in the library and, failing those, falls back to a fixed
 * default icon. The result is stored in PicSource, and every metric and pixel-copy override
 * forwards to it, so the bitmap shows whatever name was assigned last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using EvnoTec.ZaldeLix.Windows.Data;

using System.IO.Packaging;
using System.Resources;

using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace EvnoTec.Windows.Media
{
    public sealed class AdaptiveBitmap : BitmapSource, IUriContext
    {
        /// <summary>
        /// Maps 0 to the dark library and 1 to the light library; any other value returns null.
        /// </summary>
        public static IResource getIconDll(int colorScheme)
        {
            IResource retResource = null;

            if (colorScheme == 0)
            {
                retResource = ZwResourceCenter.Instance.CreateResourceLibrary("RibbonIconDark.dll", false, "");
            }
            else if (1 == colorScheme)
            {
                retResource = ZwResourceCenter.Instance.CreateResourceLibrary("RibbonIconLight.dll", false, "");
            }

            return retResource;
        }

        #region Properties

        /// <summary>
        /// Fallback icon at the requested size from the chosen theme library, used when no name
        /// variant resolves.
        /// </summary>
        private static BitmapSource DefaultImage(int colortheme,Size size)
        {
            return (BitmapSource)getIconDll(colortheme).getResourceIcon("ZWRC_TB_SMILEY", size);
        }

        public Uri BaseUri { get; set; }

		/// <summary>
		/// This and the other metric overrides read from PicSource. Before any name is set, that is
		/// the empty BitmapImage from its initializer.
		/// </summary>
		public override double DpiX
		{
			get
			{
				return PicSource.DpiX;
			}
		}

        public override double DpiY
        {
            get
            {
                return PicSource.DpiY;
            }
        }

        public override PixelFormat Format
        {
            get
            {
                return PicSource.Format;
            }
        }

        public override BitmapPalette Palette
        {
            get
            {
                return PicSource.Palette;
            }
        }

        public override int PixelHeight
        {
            get
            {
                return PicSource.PixelHeight;
            }
        }

		public override int PixelWidth
		{
			get
			{
				return PicSource.PixelWidth;
			}
		}

		/// <summary>
		/// Setting this runs OnUriSourceChanged through the property metadata, so the image reloads
		/// at once.
		/// </summary>
		public Uri UriSource
		{
			get
			{
				return (Uri)GetValue(UriSourceProperty);
			}
			set
			{
				SetValue(UriSourceProperty, value);
			}
		}

		public string StrIndex
		{
			get
			{
				return (string)GetValue(StrIndexSourceProperty);
			}
			set
			{
				SetValue(StrIndexSourceProperty, value);
			}
		}

		public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Initialized to an empty BitmapImage so that the forwarding members have a target before
        /// the first load.
        /// </summary>
        internal BitmapSource PicSource
        {
            get;
            set;
        } = new BitmapImage();

        #endregion

        #region Ctor 

        public AdaptiveBitmap()
            : base()
        {
            
        }

        /// <summary>
        /// Assigning StrIndex fires the change callback, so the icon is resolved inside the
        /// constructor.
        /// </summary>
        public AdaptiveBitmap(string strSource)
        {
            StrIndex = strSource;
        }

        /// <summary>
        /// Freezable calls this to create new instances such as clones; it returns an
        /// AdaptiveBitmap with no name set.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new AdaptiveBitmap();
        }

        #endregion

        #region methods

        /// <summary>
        /// Each CopyPixels overload copies from PicSource, so the pixels match the icon loaded
        /// last.
        /// </summary>
        public override void CopyPixels(Array pixels, int stride, int offset)
        {
            PicSource.CopyPixels(pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            PicSource.CopyPixels(sourceRect, pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
            PicSource.CopyPixels(sourceRect, buffer, bufferSize, stride);
        }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register(
            "UriSource",
            typeof(Uri),
            typeof(AdaptiveBitmap),
            new FrameworkPropertyMetadata(
                (d, e) => ((AdaptiveBitmap)d).OnUriSourceChanged(e)
            )
        );

		#region static helper methods

		/// <summary>
		/// 分离固定格式的字符串
		/// </summary>
		/// <param name="s">要拆分的字符串</param>
		/// <param name="number">第二个分隔符之前的数字</param>
		/// <param name="trimmed">第一个分割符之前的字串与第二个分割符至末尾合并的字符串</param>
		/// <returns>是否成功拆分字符串</returns>
		private static bool TryStripFirstNumber(string s, out int number, out string trimmed)
		{
			// Defaults for every failure path: number 0 and trimmed equal to the input. Example:
			// "ZWRC_32_OPEN" has underscores at 4 and 7, so the number is "32" and trimmed is
			// "ZWRC" + "_OPEN" = "ZWRC_OPEN".
			number = 0;
			trimmed = s;

			if (string.IsNullOrEmpty(s))
			{
				return false;
			}

			int indexUnderscore = s.IndexOf('_');
			// An underscore in the last position leaves no room for a number.
			if (indexUnderscore < 0 || indexUnderscore == s.Length - 1)
			{
				return false;
			}
			int indexUnderscore2 = s.IndexOf('_', indexUnderscore + 1);
			if (indexUnderscore2 < 0)
			{
				return false;
			}
			int numberLength = indexUnderscore2 - (indexUnderscore + 1);
			// Adjacent underscores, as in "A__B", give an empty number, which counts as failure.
			if (numberLength <= 0)
			{
				return false;
			}
			string numberText = s.Substring(indexUnderscore + 1, numberLength);
			if (!int.TryParse(numberText, out number))
			{
				number = 0;
				return false;
			}
			// The second underscore is kept, so a single separator remains where the number was.
			trimmed = s.Substring(0, indexUnderscore) + s.Substring(indexUnderscore2);
			return true;
        }

        #endregion  
		/// <summary>
		/// Holds weak references so that cached icons can still be garbage collected. The key is
		/// the full assigned name, prefix included, so dark and light variants are cached
		/// separately.
		/// </summary>
		private static class Cache
		{
            internal static Dictionary<string, WeakReference<BitmapSource>> Piccache { get; private set; } = new Dictionary<string, WeakReference<BitmapSource>>();

            public static void Add(string uri, BitmapSource bitmap)
			{
				Piccache[uri] = new WeakReference<BitmapSource>(bitmap);
			}

			public static BitmapSource Get(string uri)
			{
				WeakReference<BitmapSource> reference = Piccache.TryGetValueOrDefault(uri);
				if (reference != null && reference.TryGetTarget(out BitmapSource value))
				{
					return value;
				}
				else
				{
					// A missing key or a collected target both end here; the entry is dropped, and
					// the caller reloads.
					Piccache.Remove(uri);
					return null;
				}
			}
		}

		/// <summary>
		/// Shared by both UriSource and StrIndex; a Uri value is read through its original string.
		/// </summary>
		private void OnUriSourceChanged(DependencyPropertyChangedEventArgs e)
		{
			string uri = e.NewValue is Uri uriValue ? uriValue.OriginalString : (string)e.NewValue;
			BitmapSource source = Cache.Get(uri);
			if (source == null)
			{
				int colorTheme = 0; string s = uri;
				// A "light_" prefix selects the light library, and the first six characters (its
				// length) are removed. Example: "light_ZWRC_32_OPEN" gives theme 1 and the name
				// "ZWRC_32_OPEN".
				if (s.Contains("light_") && s.Length > 6)
				{
					colorTheme = 1;
					s = s.Substring(6);
				}
				// A name without a size part keeps the default of 16.
				int size = 16; string sizelessName = string.Empty;
				// On failure TryStripFirstNumber writes 0 into size, so this line restores 16.
				if (!TryStripFirstNumber(s, out size, out sizelessName)) size = 16;
				IResource icon = getIconDll(colorTheme);
				if (icon != null)
				{
					// First attempt: the full name, with its size segment, at size×size pixels.
					source = (BitmapSource)icon.getResourceIcon(s, new Size(size, size));
					if (source == null)
					{
						// Lookup order for "ZWRIBBON_32_OPEN" at 32: first "ZWRIBBON_32_OPEN",
						// then "ZWRC_32_OPEN", then the sizeless "ZWRC_OPEN".
						bool ribbonName = s.Contains("ZWRIBBON_");
						if (ribbonName)
						{
							s = s.Replace("ZWRIBBON_", "ZWRC_");
							source = (BitmapSource)icon.getResourceIcon(s, new Size(size, size));
						}
						if (source == null)
						{
							if (ribbonName)
							{
								sizelessName = sizelessName.Replace("ZWRIBBON_", "ZWRC_");
							}
							// With no size segment, sizelessName is the name as it was before the
							// ZWRIBBON_ replacement, so this repeats the earlier lookup (after
							// replacing ZWRIBBON_ if present).
							source = (BitmapSource)icon.getResourceIcon(sizelessName, new Size(size, size));
						}
					}
					// A null result is stored too, but Get finds no target for it and removes the
					// entry, so the lookup runs again next time.
					Cache.Add(uri, source);
				}
				if (source == null)
				{
					// The default icon is not cached and is fetched again on each miss.
					source = DefaultImage(colorTheme, new Size(size, size));
				}
			}
			this.PicSource = source;
		}

		#endregion

        public Stream StreamSource
		{
			get
			{
				return (Stream)GetValue(StreamSourceProperty);
			}
			set
			{
				SetValue(StreamSourceProperty, value);
			}
		}

		#region Dependency properties
		
		/// <summary>
		/// Whichever of StrIndex and UriSource is set last decides PicSource.
		/// </summary>
		public static readonly DependencyProperty StrIndexSourceProperty = DependencyProperty.Register(
            "StrIndex",
            typeof(string),
            typeof(AdaptiveBitmap),
            new FrameworkPropertyMetadata(
                (d, e) => ((AdaptiveBitmap)d).OnUriSourceChanged(e)
            )
        );

        public static readonly DependencyProperty StreamSourceProperty = DependencyProperty.Register(
            "StreamSource",
            typeof(Stream),
            typeof(AdaptiveBitmap)
        );
        #endregion
    }
}

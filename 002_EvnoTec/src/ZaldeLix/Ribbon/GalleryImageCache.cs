/*
 * Keeps gallery preview images cached per database and object id, and rebuilds stale ones once the
 * application goes idle. GetImage returns a cached image or has the subclass draw one and stores
 * it. Its first call also hooks document destruction, which drops that database's images, and the
 * ItemsSource change event. Changed items mark their ids dirty and schedule one idle pass, which
 * redraws the cached images in a batch and invalidates each matching item's Preview. A change to
 * BackgroundColor, which follows COLORTHEME, empties every cache.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using RibbonGalleryImageCache = System.Collections.Generic.Dictionary<EvnoTec.ZaldeLix.DatabaseServices.ObjectId, System.Windows.Media.ImageSource>;
using System.Windows.Media;
using System.ComponentModel;
using EvnoTec.ZaldeLix.Windows.Data;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;


namespace EvnoTec.ZaldeLix.Ribbon
{
    public abstract class GalleryImageCache : DependencyObject, IImageCache
    {
        /// <summary>
        /// OnItemsChanged subscribes to Idle only while this set is empty, and OnIdle empties it in
        /// its finally block.
        /// </summary>
        internal HashSet<ObjectId> DirtyObjects { get; set; } = new HashSet<ObjectId>();
        /// <summary>
        /// Two levels, database then object id, so closing a document removes all of its images in
        /// one step.
        /// </summary>
        internal Dictionary<Database, RibbonGalleryImageCache> CachedImages { get; set; } = new Dictionary<Database, RibbonGalleryImageCache>();

        /// <summary>
        /// Set by the first GetImage call so its subscriptions happen once; until then
        /// OnItemsChanged ignores changes.
        /// </summary>
        internal bool IsInUse { get; set; }

        /// <summary>
        /// True while OnIdle invalidates previews, so the notifications that causes are not
        /// recorded as new dirty ids.
        /// </summary>
        internal bool IsUpdating { get; set; }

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
        /// Plain fields, not dependency properties: changing a size clears nothing, so only images
        /// drawn afterwards get the new size.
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
            nameof(ItemsSource),
            typeof(IList<ICustomTypeDescriptor>),
            typeof(GalleryImageCache),
            null
            );
        /// <summary>
        /// The callback empties all caches so every image is redrawn with the new background on its
        /// next request.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            nameof(BackgroundColor),
            typeof(Color),
            typeof(GalleryImageCache),
            new FrameworkPropertyMetadata(OnBackgroundColorChanged)
            );

        public GalleryImageCache()
        {
            // The binding is set only when the variable exists; otherwise BackgroundColor keeps
            // its default until assigned.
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

        private static void OnBackgroundColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GalleryImageCache cache)
                cache.OnBackgroundColorChanged();
        }

        protected virtual void OnBackgroundColorChanged() => CachedImages.Clear();

        private void OnIdle(object sender, EventArgs e)
        {
            // Unsubscribes first so the handler runs once per scheduled pass; a later item change
            // subscribes again.
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.Idle -= OnIdle;

            try
            {
                {
                    Document doc = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    // Without an active document nothing is refreshed. With one, only ids from its
                    // database stay: dirty ids from databases A and B, with B active, leave just
                    // B's ids.
                    if (doc == null)
                        DirtyObjects.Clear();
                    else
                        DirtyObjects.RemoveWhere(id => id.Database != doc.Database);
                    if (DirtyObjects.Count == 0)
                        return;
                }
                // Redraws before invalidating, so a GetImage call made after invalidation returns
                // the new image.
                RefreshDirtyImages(DirtyObjects);

                {
                    IsUpdating = true;
                    // Each element is cast to IDataItem and each dirty one to IInvalidateProperty,
                    // so items must implement both.
                    foreach (IDataItem item in ItemsSource)
                    {
                        if (DirtyObjects.Contains(item.ObjectId))
                        {
                            IInvalidateProperty invalidate = item as IInvalidateProperty;
                            invalidate.InvalidateProperty("Preview");
                        }
                    }
                }
            }
            finally
            {
                // Runs even if the redraw or invalidation throws, so neither the flag nor the
                // dirty ids stay set.
                IsUpdating = false;
                DirtyObjects.Clear();
            }
        }

        private void RefreshDirtyImages(ICollection<ObjectId> dirtyIds)
        {
            if (dirtyIds.Count == 0)
                return;

            var refreshedImages = new Dictionary<ObjectId, ImageSource>();
            CreateImage(refreshedImages, dirtyIds, ImageWidth, ImageHeight, BackgroundColor);
            foreach (KeyValuePair<ObjectId, ImageSource> img in refreshedImages)
            {
                Database db = img.Key.Database;
                // Only entries already cached are replaced; an image for an id never requested is
                // drawn and then discarded.
                if (CachedImages.ContainsKey(db))
                {
                    RibbonGalleryImageCache images = CachedImages[db];
                    if (images.ContainsKey(img.Key))
                    {
                        images[img.Key] = img.Value;
                    }
                }
            }
        }

        private ImageSource Append(ObjectId id)
        {
            Database db = id.Database;
            // Creates the database's inner dictionary on its first use.
            if (!CachedImages.TryGetValue(db, out RibbonGalleryImageCache images))
            {
                images = new RibbonGalleryImageCache();
                CachedImages.Add(db, images);
            }
            if (!images.TryGetValue(id, out ImageSource img))
            {
                img = CreateImage(id, ImageWidth, ImageHeight, BackgroundColor);
                images.Add(id, img);
            }
            return img;
        }

        private ImageSource GetImageFromBuffer(ObjectId id)
        {
            if (CachedImages.TryGetValue(id.Database, out RibbonGalleryImageCache images))
            {
                if (images.TryGetValue(id, out ImageSource img))
                {
                    return img;
                }
            }
            return null;
        }

        public ImageSource GetImage(ObjectId id)
        {
            if (!IsInUse)
            {
                IsInUse = true;
                EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += new DocumentCollectionEventHandler(OnDocumentToBeDestroyed);
                (ItemsSource as INotifyCollectionItemsChanged).ItemsChanged += new NotifyCollectionItemsChangedEventHandler(OnItemsChanged);
            }
            return GetImageFromBuffer(id) ?? Append(id);
        }

        private void OnDocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            CachedImages.Remove(e.Document.Database);
        }

        private void OnItemsChanged(object sender, NotifyCollectionItemsChangedEventArgs e)
        {
            // Changes are ignored before the first GetImage, during OnIdle's invalidation, and
            // when no items are given.
            if (!IsInUse || IsUpdating || e.Items == null)
                return;

            {
                // A burst of changes before idle subscribes one handler; three changes to two ids
                // leave two dirty ids.
                if (DirtyObjects.Count == 0)
                    EvnoTec.ZaldeLix.ApplicationServices.Core.Application.Idle += new EventHandler(OnIdle);
            }

            foreach (IDataItem item in e.Items)
                DirtyObjects.Add(item.ObjectId);
        }

        protected abstract ImageSource CreateImage(ObjectId id, int width, int height, Color backgroundColor);
        /// <summary>
        /// Batch overload used by the idle pass, which reads every entry this puts into dict.
        /// </summary>
        protected abstract void CreateImage(Dictionary<ObjectId, ImageSource> dict, ICollection<ObjectId> ids, int width, int height, Color backgroundColor);
    }
}

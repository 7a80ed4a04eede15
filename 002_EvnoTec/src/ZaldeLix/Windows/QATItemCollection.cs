/*
 * Keeps a ribbon item collection that never stores a RibbonCloneItem itself. On insert or replace,
 * each clone item is swapped for a fresh clone of its Source. RibbonCloneItem.Create makes that
 * clone and stamps it with the clone item's own Id when one is set. Other ribbon items pass
 * through unchanged. Ordering is a plain stored value.
 */
using EvnoTec.Windows;

namespace EvnoTec.ZaldeLix.Windows
{
    public class QATItemCollection : RibbonItemCollection
    {
        public int Ordering { get; set; }

        protected override void InsertItem(int index, RibbonItem item)
        {
            RibbonCloneItem cloneItem = item as RibbonCloneItem;
            if (cloneItem != null)
            {
                // If Source is null, Create returns null and null is stored in its place.
                item = cloneItem.Create();
            }
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, RibbonItem item)
        {
            RibbonCloneItem cloneItem = item as RibbonCloneItem;
            if (cloneItem != null)
            {
                item = cloneItem.Create();
            }
            base.SetItem(index, item);
        }
    }

    public class RibbonCloneItem : RibbonItem
    {
        public RibbonItem Source { get; set; }

        /// <summary>
        /// Carries Source across only when the source is also a RibbonCloneItem; the base class
        /// copies the rest.
        /// </summary>
        public override void CopyFrom(RibbonItem source)
        {
            RibbonCloneItem cloneItem = source as RibbonCloneItem;
            if (cloneItem != null)
            {
                Source = cloneItem.Source;
            }
            base.CopyFrom(source);
        }

        public RibbonItem Create()
        {
            RibbonItem item = Source?.Clone();
            // An empty or null Id leaves the clone with the Id it got from Source.
            if (item != null && !string.IsNullOrEmpty(base.Id))
            {
                item.Id = base.Id;
            }
            return item;
        }
    }
}

/*
 * Lays out items in fixed ItemWidth by ItemHeight cells that wrap into rows, and creates
 * containers only for the rows in view. A scroll request goes to PanelScrollImp, which clamps the
 * offset, refreshes the ScrollViewer and invalidates measure. MeasureOverride then computes the
 * extent, clamps the vertical offset and derives the index range to realize. It recycles or
 * removes containers outside that range, generates and orders those inside it, and records each
 * cell rectangle in ChildItemLayouts. ArrangeOverride places children from those rectangles only.
 * The owner ItemsControl and the recycling generator are picked up on a deferred dispatcher call;
 * until then, measure returns a zero size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media;

namespace EvnoTec.ZaldeLix.Windows
{
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Optional predicate checked on every measure; a child it rejects is removed from the
        /// generator instead of recycled, even if it lies in the visible range.
        /// </summary>
        public IsChildValidHandler IsChildValid;

        #region Class Helpers

        /// <summary>
        /// Result of GetExtentInfo; a default instance with all zeros is used when no owner control
        /// is known yet.
        /// </summary>
        internal class PanelExtentInfo
        {
            internal int ItemsPerLine { get; set; }
            internal int TotalLines { get; set; }
            internal double ExtentHeight { get; set; }
            internal double MaxVerticalOffset { get; set; }
        }

        /// <summary>
        /// Index range to realize, plus where the first realized item sits relative to the
        /// viewport's top-left.
        /// </summary>
        internal class ItemRealizeInfo
        {
            internal int FirstVisibleItemIndex { get; set; }
            internal double FirstVisibleLineTop { get; set; }
            internal double FirstVisibleItemLeft { get; set; }
            internal int LastVisibleItemIndex { get; set; }
        }

        /// <summary>
        /// Holds all scroll state for the panel, which forwards every IScrollInfo member here.
        /// Offsets, extent and viewport are in the same layout units as ItemWidth and ItemHeight.
        /// </summary>
        internal class PanelScrollImp : IScrollInfo
        {
            #region Constructors

            internal PanelScrollImp(VirtualizingWrapPanel panel)
            {
                Panel = panel;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Set only in UpdateScrollInfo, where its width equals the viewport width, so the
            /// horizontal scroll range is always zero.
            /// </summary>
            internal Size ExtentSize { get; set;}
            internal Size ViewportSize { get; set; }
            internal Point ScrollOffset { get; set;}
            internal VirtualizingWrapPanel Panel { get; set;}

            #endregion

            #region IScrollInfo

            public bool CanVerticallyScroll { get; set; }
            public bool CanHorizontallyScroll { get; set; }
            public double ExtentWidth { get { return ExtentSize.Width; } }
            public double ExtentHeight { get { return ExtentSize.Height; } }
            public double ViewportWidth { get { return ViewportSize.Width; }}
            public double ViewportHeight { get { return ViewportSize.Height; }}
            public double HorizontalOffset { get { return ScrollOffset.X; }}
            public double VerticalOffset { get { return ScrollOffset.Y; }}
            public ScrollViewer ScrollOwner { get; set;}

            /// <summary>
            /// Line steps move 16 units, page steps move one viewport height vertically, and wheel
            /// steps move 16 times the system wheel line count (3 lines gives 48).
            /// </summary>
            public void LineUp()
            {
                SetVerticalOffset(VerticalOffset - 16);
            }

            public void LineDown()
            {
                SetVerticalOffset(VerticalOffset + 16);
            }

            public void LineLeft()
            {
                SetHorizontalOffset(HorizontalOffset + 16);
            }

            public void LineRight()
            {
                SetHorizontalOffset(HorizontalOffset - 16);
            }

            public void PageUp()
            {
                SetVerticalOffset(VerticalOffset - ViewportHeight);
            }

            public void PageDown()
            {
                SetVerticalOffset(VerticalOffset + ViewportHeight);
            }

            public void PageLeft()
            {
                SetHorizontalOffset(HorizontalOffset + Panel.ItemWidth);
            }

            public void PageRight()
            {
                SetHorizontalOffset(HorizontalOffset - Panel.ItemWidth);
            }

            public void MouseWheelUp()
            {
                SetVerticalOffset(VerticalOffset - 16 * SystemParameters.WheelScrollLines);
            }

            public void MouseWheelDown()
            {
                SetVerticalOffset(VerticalOffset + 16 * SystemParameters.WheelScrollLines);
            }

            public void MouseWheelLeft()
            {
                SetHorizontalOffset(HorizontalOffset - 16 * SystemParameters.WheelScrollLines);
            }

            public void MouseWheelRight()
            {
                SetHorizontalOffset(HorizontalOffset + 16 * SystemParameters.WheelScrollLines);
            }

            /// <summary>
            /// Calls made while MeasureOverride runs are dropped, not deferred. Since extent width
            /// equals viewport width, the clamp range here is 0 to 0 and the offset always ends at
            /// 0.
            /// </summary>
            public void SetHorizontalOffset(double dOffset)
            {
                if (!Panel.IsInMeasure)
                {
                    dOffset = GetMidValue(dOffset, 0, ExtentWidth-ViewportWidth);
                    ScrollOffset = new Point(dOffset, ScrollOffset.Y);
                    InvalidateScrollInfo();
                    Panel.InvalidateMeasure();
                }
            }

            /// <summary>
            /// Clamped to 0 through ExtentHeight minus ViewportHeight; with extent 1000 and
            /// viewport 300, a request for 750 becomes 700. ScrollOwner is then notified, and
            /// measure re-runs to realize the new range.
            /// </summary>
            public void SetVerticalOffset(double dOffset)
            {
                if (!Panel.IsInMeasure)
                {
                    dOffset = GetMidValue(dOffset, 0, ExtentHeight- ViewportHeight);
                    ScrollOffset = new Point(ScrollOffset.X, dOffset);
                    InvalidateScrollInfo();
                     Panel.InvalidateMeasure();
                }
            }

            #endregion

            /// <summary>
            /// Returns Rect.Empty for an empty rectangle, a null visual, the panel itself or a
            /// visual outside the panel. Otherwise the rectangle is mapped into content coordinates
            /// by adding the current offsets. An offset is then picked per axis, and the part of
            /// the rectangle within the new view is returned in viewport coordinates.
            /// </summary>
            public Rect MakeVisible(Visual vis, Rect rec)
            {
                if (rec.IsEmpty || vis == null || vis == Panel || !Panel.IsAncestorOf(vis))
                {
                    return Rect.Empty;
                }

                rec = vis.TransformToAncestor(Panel).TransformBounds(rec);
                Rect viewRect = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);
                rec.X += viewRect.X;
                rec.Y += viewRect.Y;

                viewRect.X = CalculateNewScrollOffset(viewRect.Left, viewRect.Right, rec.Left, rec.Right);
                viewRect.Y = CalculateNewScrollOffset(viewRect.Top, viewRect.Bottom, rec.Top, rec.Bottom);

                // These go through the clamping setters, so the applied offsets can differ from
                // viewRect, and both calls are dropped during measure.
                SetHorizontalOffset(viewRect.X);
                SetVerticalOffset(viewRect.Y);

                rec.Intersect(viewRect);
                rec.X -= viewRect.X;
                rec.Y -= viewRect.Y;

                return rec;
            }

            #region Helper methods

            /// <summary>
            /// Clamps value into [min, max], applying max last, so max wins if max &lt; min; with
            /// range 0 to 700, -5 gives 0 and 800 gives 700.
            /// </summary>
            internal double GetMidValue(double value, double min, double max)
            {
                double val = Math.Max(value, min);
                return Math.Min(val, max);
            }

            /// <summary>
            /// Worked for a view from 100 to 400. A child at 50–150 is above it, so the result is
            /// 50, its top. A child at 350–450 is below, so the result is 450 − 300 = 150, aligning
            /// its bottom. A child at 120–380 fits, so the result stays 100. A child at 200–700 is
            /// below and taller than the view, so the result is 200, its top. A child at 50–500
            /// covers the view on both sides, so the result stays 100.
            /// </summary>
            private static double CalculateNewScrollOffset(double topView, double bottomView, double topChild, double bottomChild)
            {
                bool topBeyond = topChild < topView && bottomChild < bottomView;
                bool bottomBeyond = bottomChild > bottomView && topChild > topView;
                bool biggerThanViewport = (bottomChild - topChild) > (bottomView - topView);

                if (!topBeyond && !bottomBeyond)
                {
                    return topView;
                }

                // On two bools, & gives the same result as &&.
                if ((topBeyond && !biggerThanViewport) || (bottomBeyond & biggerThanViewport))
                {
                    return topChild;
                }

                return (bottomChild - (bottomView - topView));
            }

            /// <summary>
            /// Called at the end of each measure, after the child layout pass.
            /// </summary>
            internal void UpdateScrollInfo(Size availableSize, PanelExtentInfo extentInfo)
            {
                ViewportSize = availableSize;
                ExtentSize = new Size(availableSize.Width, extentInfo.ExtentHeight);
                InvalidateScrollInfo();
            }

            /// <summary>
            /// The line count uses Panel.ItemHeight rather than the itemHeight argument. Width 500
            /// and ItemWidth 120 give 4 per line. 10 items give 3 lines. ItemHeight 80 gives 240,
            /// which is raised to the viewport height of 300, so MaxVerticalOffset is 0. At least
            /// one item per line is assumed even when the viewport is narrower than one item.
            /// </summary>
            internal PanelExtentInfo GetExtentInfo(Size viewPortSize, double itemHeight)
            {
                if (Panel.ItemsOwnerControl == null)
                {
                    return new PanelExtentInfo();
                }

                int nCountPerLine = Math.Max((int)Math.Floor(viewPortSize.Width / Panel.ItemWidth), 1);
                int nTotalLines = (int)Math.Ceiling((double)Panel.ItemsOwnerControl.Items.Count / nCountPerLine);
                double dExtentHeith = Math.Max(nTotalLines * Panel.ItemHeight, viewPortSize.Height);
                PanelExtentInfo extentInfo = new PanelExtentInfo()
                {
                    ItemsPerLine = nCountPerLine,
                    TotalLines = nTotalLines,
                    ExtentHeight = dExtentHeith,
                    MaxVerticalOffset = (dExtentHeith - viewPortSize.Height)
                };
                return extentInfo;
            }

            internal void InvalidateScrollInfo()
            {
                ScrollOwner?.InvalidateScrollInfo();
            }

            internal VirtualizingWrapPanel.ItemRealizeInfo GetLayoutInfo(Size availableSize, double itemHeight, PanelExtentInfo extentInfo)
            {
                if (Panel.ItemsOwnerControl == null)
                {
                    return new ItemRealizeInfo();
                }

                int nFirstLine = (int)Math.Floor(VerticalOffset / itemHeight);
                // Starting one item early realizes the last item of the line above; on the first
                // line this clamps to 0.
                int nFirstShowItemIndex = Math.Max(extentInfo.ItemsPerLine * nFirstLine - 1, 0);
                double dItemLeft = nFirstShowItemIndex % extentInfo.ItemsPerLine * Panel.ItemWidth - HorizontalOffset;
                double dLineTop = nFirstShowItemIndex / extentInfo.ItemsPerLine * itemHeight - VerticalOffset;
                double dFirstLineTop = nFirstLine == 0 ? dLineTop : dLineTop + Panel.ItemHeight;
                int nAddlLineCount = (int)Math.Ceiling((availableSize.Height - dFirstLineTop) / itemHeight);
                // Two items beyond the computed lines are added, capped at the last item index;
                // with no items the result is −1 and the loop in measure runs zero times.
                int nLastShowItemIndex = Math.Min(nFirstShowItemIndex + nAddlLineCount * extentInfo.ItemsPerLine + 2, Panel.ItemsOwnerControl.Items.Count - 1);
                ItemRealizeInfo realizeInfo = new ItemRealizeInfo()
                {
                    FirstVisibleItemIndex = nFirstShowItemIndex,
                    FirstVisibleItemLeft = dItemLeft,
                    FirstVisibleLineTop = dLineTop,
                    LastVisibleItemIndex = nLastShowItemIndex
                };
                return realizeInfo;
            }
            #endregion
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Width of every cell and the divisor for items per line; a change re-measures the panel.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(VirtualizingWrapPanel), new PropertyMetadata(1.0, new PropertyChangedCallback(invalidatePanel)));

        public double ItemWidth
        {
            get => (double)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        /// <summary>
        /// Height of every cell and of every line; a change re-measures the panel.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(double), typeof(VirtualizingWrapPanel), new PropertyMetadata(1.0, new PropertyChangedCallback(invalidatePanel)));

        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(VirtualizingWrapPanel), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Attached item index per child. The recycle pass resets it to −1, and the generate pass
        /// sets it again, so −1 afterward marks a child that was not laid out in this measure.
        /// </summary>
        private static readonly DependencyProperty VisualItemIndexProperty =
            DependencyProperty.RegisterAttached("VisualItemIndex", typeof(int), typeof(VirtualizingWrapPanel), new PropertyMetadata(-1));

        private int getVisualIndex(UIElement child)
        {
            return (int)child.GetValue(VisualItemIndexProperty);
        }

        private void setVisualIndex(UIElement child, int index)
        {
            child.SetValue(VisualItemIndexProperty, index);
        }

        #endregion
        #region IScrollInfo
        /// <summary>
        /// All IScrollInfo members below forward to PanelScroll unchanged.
        /// </summary>
        public bool CanVerticallyScroll { get => PanelScroll.CanVerticallyScroll; set => PanelScroll.CanVerticallyScroll=value;}

        public bool CanHorizontallyScroll { get => PanelScroll.CanHorizontallyScroll; set => PanelScroll.CanHorizontallyScroll=value;}

        public double ExtentWidth => PanelScroll.ExtentWidth;

        public double ExtentHeight => PanelScroll.ExtentHeight;

        public double ViewportWidth => PanelScroll.ViewportWidth;

        public double ViewportHeight => PanelScroll.ViewportHeight;

        public double HorizontalOffset => PanelScroll.HorizontalOffset;

        public double VerticalOffset => PanelScroll.VerticalOffset;

        public ScrollViewer ScrollOwner { get => PanelScroll.ScrollOwner; set => PanelScroll.ScrollOwner=value;}

        public void LineUp()
        {
            PanelScroll.LineUp();
        }

        public void LineDown()
        {
            PanelScroll.LineDown();
        }

        public void LineLeft()
        {
            PanelScroll.LineLeft();
        }

        public void LineRight()
        {
            PanelScroll.LineRight();
        }

        public void PageUp()
        {
            PanelScroll.PageUp();
        }

        public void PageDown()
        {
            PanelScroll.PageDown();
        }

        public void PageLeft()
        {
            PanelScroll.PageLeft();
        }

        public void PageRight()
        {
            PanelScroll.PageRight();
        }

        public void MouseWheelUp()
        {
            PanelScroll.MouseWheelUp();
        }

        public void MouseWheelDown()
        {
            PanelScroll.MouseWheelDown();
        }

        public void MouseWheelLeft()
        {
            PanelScroll.MouseWheelLeft();
        }

        public void MouseWheelRight()
        {
            PanelScroll.MouseWheelRight();
        }

        public void SetHorizontalOffset(double offset)
        {
            PanelScroll.SetHorizontalOffset(offset);
        }

        public void SetVerticalOffset(double offset)
        {
            PanelScroll.SetVerticalOffset(offset);
        }

        /// <summary>
        /// Raised with false for each child recycled or removed, and with true for every container
        /// placed in the realized range. A child that stays visible therefore gets true again on
        /// each measure.
        /// </summary>
        public event ChildItemVisiblityChangedEvent ChildVisibilityChanged;

        /// <summary>
        /// Raised once per measure, after the final sweep removes children that were not laid out.
        /// </summary>
        public event ChildItemVisibilityUpdateCompletedEvent ChildVisibilityUpdateCompleted;

        #endregion
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return PanelScroll.MakeVisible(visual, rectangle);
        }

        internal PanelScrollImp PanelScroll { get; set; }
        /// <summary>
        /// Filled during measure and read by ArrangeOverride, which expects an entry for every
        /// child that survives the sweep.
        /// </summary>
        internal Dictionary<UIElement, Rect> ChildItemLayouts { get; private set; } = new Dictionary<UIElement, Rect>();
        /// <summary>
        /// Null until the deferred constructor callback runs; measure uses it without a null check,
        /// so it must be a recycling generator by then.
        /// </summary>
        internal IRecyclingItemContainerGenerator ItemsRecycleGenerator { get; set; }
        internal ItemsControl ItemsOwnerControl { get; set; }
        /// <summary>
        /// True from the realize-range calculation until scroll info is updated; offset setters
        /// ignore calls while it is set.
        /// </summary>
        internal bool IsInMeasure { get; set; }


        /// <summary>
        /// The owner lookup is queued on the dispatcher, so it runs after the panel is attached as
        /// an items host. In design mode it never runs, so the panel measures to zero.
        /// </summary>
        public VirtualizingWrapPanel()
        {
            PanelScroll = new PanelScrollImp(this);
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        ItemsOwnerControl = ItemsControl.GetItemsOwner(this);
                        ItemsRecycleGenerator = ItemContainerGenerator as IRecyclingItemContainerGenerator;
                        InvalidateMeasure();
                    }));
            }
        }

        /// <summary>
        /// Re-measures so that the extent and realized range follow changes to the item collection.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {

            base.OnItemsChanged(sender, args);
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (ItemsOwnerControl == null)
            {
                return new Size(0.0,0.0);
            }

            PanelExtentInfo panelExtentInfo = PanelScroll.GetExtentInfo(availableSize, ItemHeight);
            Point scrollPoint = PanelScroll.ScrollOffset;
            // Keeps the offset within the new extent; if items shrink so MaxVerticalOffset falls
            // from 700 to 200, an offset of 700 becomes 200 before the range is computed.
            scrollPoint.Y = PanelScroll.GetMidValue(PanelScroll.ScrollOffset.Y, 0, panelExtentInfo.MaxVerticalOffset);
            PanelScroll.ScrollOffset = scrollPoint;

            ItemRealizeInfo itemRealizeInfo = PanelScroll.GetLayoutInfo(availableSize, ItemHeight, panelExtentInfo);
            IsInMeasure = true;
            ChildItemLayouts.Clear();

            //recycle items
            foreach (UIElement child in Children)
            {
                // Index recorded for this child in the previous measure.
                int nVisualIndex = getVisualIndex(child);
                if (IsChildValid != null && !IsChildValid(child))
                {
                    GeneratorPosition position = ItemsRecycleGenerator.GeneratorPositionFromIndex(nVisualIndex);
                    if (position.Index >= 0)
                    {
                        ChildVisibilityChanged?.Invoke(this, new ChildItemVisiblityChangedEventArgs(false, child));

                        // Offset 0 means the position maps to a realized container, and only those
                        // are removed or recycled.
                        if (position.Offset == 0)
                            ItemsRecycleGenerator.Remove(position, 1);
                    }
                }
                else if (nVisualIndex < itemRealizeInfo.FirstVisibleItemIndex || nVisualIndex > itemRealizeInfo.LastVisibleItemIndex)
                {
                    GeneratorPosition position = ItemsRecycleGenerator.GeneratorPositionFromIndex(nVisualIndex);
                    if (position.Index >= 0)
                    {
                        ChildVisibilityChanged?.Invoke(this, new ChildItemVisiblityChangedEventArgs(false, child));

                        if (position.Offset == 0)
                            ItemsRecycleGenerator.Recycle(position, 1);
                    }
                }
                // Each child is reset so that only children handed out again below get a real
                // index.
                setVisualIndex(child, -1);
            }

            double dItemLeft = itemRealizeInfo.FirstVisibleItemLeft;
            double dItemTop = itemRealizeInfo.FirstVisibleLineTop;

            //generate new items
            using (ItemsRecycleGenerator.StartAt(ItemsRecycleGenerator.GeneratorPositionFromIndex(itemRealizeInfo.FirstVisibleItemIndex), GeneratorDirection.Forward, true))
            {
                for (int i = itemRealizeInfo.FirstVisibleItemIndex, nInsertIndex = 0; i <= itemRealizeInfo.LastVisibleItemIndex; i++, nInsertIndex++)
                {
                    bool isNewComponent;

                    UIElement child = ItemsRecycleGenerator.GenerateNext(out isNewComponent) as UIElement;
                    setVisualIndex(child, i);
                    // New containers are inserted at nInsertIndex. Existing ones are moved there
                    // if out of place, or appended past the end. Children thus follow item order.
                    if (isNewComponent)
                    {
                        InsertInternalChild(nInsertIndex, child);
                    }
                    else if (nInsertIndex < Children.Count)
                    {
                        if (Children[nInsertIndex] != child)
                        {
                            int nMoveToIndex = Children.IndexOf(child);
                            if (nMoveToIndex >= 0)
                            {
                                RemoveInternalChildRange(nMoveToIndex, 1);
                            }
                            InsertInternalChild(nInsertIndex, child);
                        }
                    }
                    else
                    {
                        AddInternalChild(child);
                    }
                    // Runs for every container in the range on each pass, including reused ones.
                    ItemsRecycleGenerator.PrepareItemContainer(child);
                    ChildVisibilityChanged?.Invoke(this, new ChildItemVisiblityChangedEventArgs(true, child));
                    // Each child is measured at exactly one cell, whatever content it holds.
                    child.Measure(new Size(ItemWidth, ItemHeight));

                    ChildItemLayouts.Add(child, new Rect(dItemLeft, dItemTop, ItemWidth, ItemHeight));
                    // Wraps when the next cell would not fit. At width 500 and ItemWidth 120,
                    // lefts go 0, 120, 240, 360, and then 360 + 240 > 500 starts a new row. That
                    // gives 4 per row, matching GetExtentInfo.
                    if (dItemLeft + ItemWidth * 2 > availableSize.Width)
                    {
                        dItemTop += ItemHeight;
                        dItemLeft = 0;
                    }
                    else
                    {
                        dItemLeft += ItemWidth;
                    }

                }
            }

            //remove items not to be laid out
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (getVisualIndex(Children[i]) == -1)
                {
                    RemoveInternalChildRange(i, 1);
                }
            }

            ChildVisibilityUpdateCompleted?.Invoke(this, EventArgs.Empty);

            PanelScroll.UpdateScrollInfo(availableSize, panelExtentInfo);
            IsInMeasure = false;

            // When unbounded in either direction Size.Empty is returned; otherwise the panel
            // claims all available space, whatever its content.
            if (availableSize.Width == double.PositiveInfinity || availableSize.Height == double.PositiveInfinity)
                return Size.Empty;
            else
                return availableSize;
        }

        /// <summary>
        /// Rectangles are already in viewport coordinates because the scroll offsets were
        /// subtracted in measure.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                child.Arrange(ChildItemLayouts[child]);
            }
            return finalSize;
        }

        /// <summary>
        /// Shared change callback for ItemWidth and ItemHeight.
        /// </summary>
        private static void invalidatePanel(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VirtualizingWrapPanel)?.InvalidateMeasure();
        }

    }

    /// <summary>
    /// BecomeVisible is true when a child is placed in the realized range and false when it is
    /// recycled or removed. The public constructor leaves false and null.
    /// </summary>
    public class ChildItemVisiblityChangedEventArgs : EventArgs
    {
        public bool BecomeVisible { get; set; }
        public UIElement Child { get; set; }

        public ChildItemVisiblityChangedEventArgs()
        {
        }

        internal ChildItemVisiblityChangedEventArgs(bool bBecomeVisible, UIElement child)
        {
            BecomeVisible = bBecomeVisible;
            Child = child;
        }
    }
}

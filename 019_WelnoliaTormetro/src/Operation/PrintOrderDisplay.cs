/*
 * Draws each frame's index as a transient red MText label at the frame's center, in the graphics
 * view of the one document it was built for. Update stores a copy of the frames and the visibility
 * flag, then either clears the labels or redraws them at once. Host events (document activation,
 * layout switch, view-related system variables, command end) only queue a redraw for the next
 * Application.Idle, and _pending and _refreshing keep at most one queued and stop re-entry.
 * Refresh clears the old labels first and rebuilds them only for frames whose Space matches the
 * current model or layout space. A failed add or erase is kept in _cleanupFailure; after that
 * nothing is drawn and hiding through Update throws.
 */
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using GrxColor = GrxCAD.Colors.Color;
using GrxGraphicsView = GrxCAD.GraphicsSystem.View;
using GrxGraphicsModel = GrxCAD.GraphicsSystem.Model;
using GrxRenderType = GrxCAD.GraphicsSystem.RenderType;

namespace Welnolia.Tormetro.Operation
{
    internal sealed class PrintOrderDisplay : IPrintOrderDisplay, IDisposable
    {
        /// <summary>
        /// Document whose events are filtered and whose graphics view receives the labels.
        /// </summary>
        private readonly Document _document;
        private readonly LayoutManager _layoutManager;
        /// <summary>
        /// Labels currently added to _view; Clear removes each one only after its Erase succeeds,
        /// so after a failure the list still holds the labels that may be on screen.
        /// </summary>
        private readonly List<MText> _labels = new List<MText>();
        /// <summary>
        /// Copy taken by Update and read by Refresh; replaced with an empty list on Dispose.
        /// </summary>
        private IList<FrameBlock> _frames = new List<FrameBlock>();
        private bool _visible;
        private bool _disposed;
        /// <summary>
        /// True while OnIdle is subscribed to Application.Idle, so repeated events subscribe it
        /// only once.
        /// </summary>
        private bool _pending;
        /// <summary>
        /// Set during Refresh so events it causes itself, such as through UpdateScreen, don't queue
        /// another refresh.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// First error from adding or erasing a label; once set it is never cleared here, and
        /// Refresh, RequestRefresh and Clear(false) all refuse to work.
        /// </summary>
        private Exception _cleanupFailure;
        /// <summary>
        /// View and model are created by each Refresh and disposed by Clear once all labels are
        /// erased.
        /// </summary>
        private GrxGraphicsView _view;
        private GrxGraphicsModel _model;

        public PrintOrderDisplay(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            _document = document;
            // The instance is kept so that Dispose unsubscribes from the same LayoutManager it
            // subscribed to.
            _layoutManager = LayoutManager.Current;

            // Each subscription here is removed again in Dispose.
            _layoutManager.LayoutSwitched += OnLayoutSwitched;
            Application.DocumentManager.DocumentActivated += OnDocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated += OnDocumentLeaving;
            Application.DocumentManager.DocumentToBeDestroyed += OnDocumentDestroyed;
            Application.SystemVariableChanged += OnSystemVariableChanged;
            _document.CommandEnded += OnCommandEnded;
            _document.CommandCancelled += OnCommandEnded;
            _document.CommandFailed += OnCommandEnded;
        }

        public void Update(IList<FrameBlock> frames, bool visible)
        {
            // Hiding throws after a cleanup failure, because the labels may still be on screen; a
            // request to show is ignored.
            if (_cleanupFailure != null)
            {
                if (!visible)
                {
                    throw CleanupError();
                }
                return;
            }

            if (_disposed) return;
            // new List<T> copies the sequence, so later changes to the caller's list do not reach
            // the display; a null list throws ArgumentNullException here.
            _frames = new List<FrameBlock>(frames);
            _visible = visible;
            if (!visible)
            {
                // Hiding drops any queued idle refresh before erasing the labels.
                CancelPending();
                Clear(false);
                return;
            }
            Refresh();
        }

        private void OnDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document == _document)
            {
                RequestRefresh();
            }
        }

        private void OnDocumentLeaving(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != _document)
            {
                return;
            }

            // Labels are erased when this document is deactivated; errors are only logged, because
            // throwing from a host event handler has no caller to catch them.
            CancelPending();
            try
            {
                Clear(false);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("切换文档时清除临时打印序号失败", ex);
            }
        }

        private void OnDocumentDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != _document)
            {
                return;
            }

            try
            {
                Dispose();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("关闭文档时清除临时打印序号失败", ex);
            }
        }
        private void OnSystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            // CTAB, CVPORT and TILEMODE change which space or viewport is current, and VIEWTWIST
            // and VIEWDIR change the view orientation, so the labels are rebuilt after any of
            // them.
            if (e.Name == "CTAB" || e.Name == "CVPORT" || e.Name == "TILEMODE" ||
                e.Name == "VIEWTWIST" || e.Name == "VIEWDIR")
            {
                RequestRefresh();
            }
        }

        private void OnCommandEnded(object sender, CommandEventArgs e)
        {
            RequestRefresh();
        }

        private void OnLayoutSwitched(object sender, LayoutEventArgs e)
        {
            RequestRefresh();
        }

        private void RequestRefresh()
        {
            // Several events before the next idle give a single refresh, and nothing is queued
            // while hidden, disposed or already refreshing.
            if (_disposed || _cleanupFailure != null || !_visible || _pending || _refreshing)
            {
                return;
            }

            _pending = true;
            Application.Idle += OnIdle;
        }

        private void OnIdle(object sender, EventArgs e)
        {
            // Unsubscribes first so the handler runs once per request and later events can queue
            // again.
            CancelPending();
            Refresh();
        }

        private void CancelPending()
        {
            if (!_pending)
            {
                return;
            }

            Application.Idle -= OnIdle;
            _pending = false;
        }

        private void Refresh()
        {
            if (_disposed || _cleanupFailure != null || _refreshing)
            {
                return;
            }

            _refreshing = true;
            try
            {
                // Old labels are always erased first so none survive a layout or view change; if
                // Clear throws, the catch below only logs it, since the failure is already
                // recorded.
                Clear(false);
                // Labels are drawn only while this document is the active one.
                if (!_visible || Application.DocumentManager.MdiActiveDocument != _document)
                {
                    return;
                }
            using (_document.LockDocument())
            {
                int viewport = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
                // In a layout (TileMode false), labels are drawn only when viewport 1, the
                // paper-space view, is current, not from inside a model-space viewport.
                if (!_document.Database.TileMode && viewport != 1)
                {
                    return;
                }
                // Compared case-insensitively with each frame's Space; for example, a frame in
                // layout "Layout1" shows only while that layout is current.
                string visibleSpace = _document.Database.TileMode
                    ? "Model"
                    : LayoutManager.Current.CurrentLayout;

                _view = _document.GraphicsManager.GetGsView(viewport, true);
                // A separate transient model with DirectTopmost rendering holds the labels apart
                // from the drawing's own graphics.
                _model = _document.GraphicsManager.CreateAutoCADModel();
                _model.RenderType = GrxRenderType.DirectTopmost;

                foreach (FrameBlock frame in _frames)
                {
                    if (!string.Equals(frame.Space, visibleSpace, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    FrameGeometry geometry = frame.Geometry;
                    Point3D center = geometry.PointAt(0.5, 0.5);
                    MText label = new MText();
                    bool added = false;
                    try
                    {
                        label.SetDatabaseDefaults(_document.Database);
                        // MText inline code sets the font to Arial, bold on, italic off, followed
                        // by the index written with invariant digits.
                        label.Contents = "\\fArial|b1|i0;" + frame.Index.ToString(CultureInfo.InvariantCulture);
                        // Width 0 disables wrapping, so ActualWidth below measures the whole
                        // number on one line.
                        label.Width = 0;
                        // Example: a 100 × 60 frame gives a height of 30; if the text measures 100
                        // wide against a maximum of 80, the height becomes 30 × 0.8 = 24.
                        label.TextHeight = Math.Min(geometry.Width, geometry.Height) * 0.5;
                        double maximumTextWidth = geometry.Width * 0.8;
                        double currentTextWidth = label.ActualWidth;
                        if (currentTextWidth > maximumTextWidth)
                        {
                            label.TextHeight *= maximumTextWidth / currentTextWidth;
                        }
                        Point3D origin = geometry.Origin;
                        Point3D alongWidth = geometry.PointAt(1.0, 0.0);
                        Point3D alongHeight = geometry.PointAt(0.0, 1.0);
                        // The frame's own axes come from PointAt(1,0) and PointAt(0,1) minus the
                        // origin, so rotated or tilted frames get text lying in their plane along
                        // their width.
                        Vector3d widthAxis = new Vector3d(alongWidth.X - origin.X,
                            alongWidth.Y - origin.Y, alongWidth.Z - origin.Z);
                        Vector3d heightAxis = new Vector3d(alongHeight.X - origin.X,
                            alongHeight.Y - origin.Y, alongHeight.Z - origin.Z);
                        label.Normal = widthAxis.CrossProduct(heightAxis).GetNormal();
                        label.Direction = widthAxis.GetNormal();
                        label.Attachment = AttachmentPoint.MiddleCenter;
                        label.Location = new Point3d(center.X, center.Y, center.Z);
                        label.Color = GrxColor.FromRgb(229, 57, 53);
                        label.BackgroundFill = false;
                        // The label joins _labels before _view.Add so that Clear still tries to
                        // erase it if Add fails; added then keeps the finally block from disposing
                        // it.
                        _labels.Add(label);
                        added = true;
                        try
                        {
                            // A refused or throwing Add is recorded as a cleanup failure, which
                            // stops all later drawing.
                            if (!_view.Add(label, _model))
                            {
                                throw new InvalidOperationException("CAD拒绝显示临时打印序号。");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw RememberCleanupFailure(ex);
                        }
                    }
                    finally
                    {
                        // Only a label that never reached _labels, for example because a property
                        // setter threw, is disposed here.
                        if (!added) label.Dispose();
                    }
                }

                _view.Update();
                _document.Editor.UpdateScreen();
            }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("显示临时打印序号失败", ex);
                // Partially drawn labels are erased after an error, unless a cleanup failure is
                // recorded, in which case Clear(false) would only throw again.
                if (_cleanupFailure == null)
                {
                    try { Clear(false); }
                    catch (Exception cleanup) { Logger.Default.Error("清除临时打印序号失败", cleanup); }
                }
            }
            finally
            {
                _refreshing = false;
            }
        }

        private InvalidOperationException CleanupError()
        {
            // The recorded failure is passed as the inner exception.
            return new InvalidOperationException(
                "未能确认临时打印序号已清除，已停止打印、预览或拆图。请关闭当前窗口后重试。", _cleanupFailure);
        }

        private InvalidOperationException RememberCleanupFailure(Exception error)
        {
            // Only the first failure is kept; each call still hides the display, drops the idle
            // request and returns a fresh exception for the caller to throw.
            if (_cleanupFailure == null)
            {
                _cleanupFailure = error;
            }
            _visible = false;
            CancelPending();
            return CleanupError();
        }

        private void Clear(bool retryOnClose)
        {
            // retryOnClose lets Dispose try erasing even after a recorded failure.
            if (_cleanupFailure != null && !retryOnClose)
            {
                throw CleanupError();
            }
            try
            {
                // Walks backwards so RemoveAt does not shift the labels not yet visited; a label
                // with no view, or one Erase refuses, stops the loop with an error.
                for (int i = _labels.Count - 1; i >= 0; --i)
                {
                    MText label = _labels[i];
                    if (_view == null || !_view.Erase(label))
                    {
                        throw new InvalidOperationException("CAD拒绝清除临时打印序号。");
                    }
                    _labels.RemoveAt(i);
                    label.Dispose();
                }

                // View and model are disposed only after every label has been erased.
                if (_view != null)
                {
                    _view.Dispose();
                    _view = null;
                }
                if (_model != null)
                {
                    _model.Dispose();
                    _model = null;
                }
            }
            catch (Exception ex)
            {
                // Any error, including the ones thrown above, is recorded and turned into
                // CleanupError.
                throw RememberCleanupFailure(ex);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Hidden and unqueued first so no idle refresh can redraw while clearing.
            _visible = false;
            CancelPending();
            // Label cleanup must finish before the temporary data is released.
            Clear(true);
            // _disposed is set only after Clear succeeds; if Clear throws, Dispose ends with the
            // handlers still subscribed and a later call tries the cleanup again.
            _disposed = true;
            _layoutManager.LayoutSwitched -= OnLayoutSwitched;
            Application.DocumentManager.DocumentActivated -= OnDocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated -= OnDocumentLeaving;
            Application.DocumentManager.DocumentToBeDestroyed -= OnDocumentDestroyed;
            Application.SystemVariableChanged -= OnSystemVariableChanged;
            _document.CommandEnded -= OnCommandEnded;
            _document.CommandCancelled -= OnCommandEnded;
            _document.CommandFailed -= OnCommandEnded;
            _frames = new List<FrameBlock>();
        }
    }
}

/*
 * Shows each frame's Index as a transient MText label at the centre of the frame, drawn in a fixed
 * RGB colour into a graphics-system view of the given document's current viewport rather than
 * added to the drawing database. Update stores the frames and the wanted visibility. Document,
 * layout, system-variable and command events queue a Refresh on the next Windows Forms idle, and
 * Refresh clears the old labels before drawing new ones. A failure to add or erase a label is
 * latched in _cleanupFailure: refreshes stop, and a later request to hide throws so the caller
 * halts. Dispose, or destruction of the document, retries cleanup and detaches every handler.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using AcFrame = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro.Operation
{
    sealed class PrintOrderDisplay : IPrintOrderDisplay, IDisposable
    {
        readonly Document _document;
        readonly List<MText> _labels = new List<MText>();
        /// <summary>
        /// Visibility last requested through Update; RememberCleanupFailure and Dispose force it
        /// off so no further refresh is queued.
        /// </summary>
        bool _visible;
        bool _disposed;
        /// <summary>
        /// True while OnIdle is attached to Application.Idle, so several events in a row attach the
        /// handler only once.
        /// </summary>
        bool _pending;
        /// <summary>
        /// Guards Refresh against re-entry while it is clearing and redrawing.
        /// </summary>
        bool _refreshing;
        /// <summary>
        /// First error from adding or erasing a label. Once set, Refresh and RequestRefresh do
        /// nothing, and Clear throws unless it is retrying on close.
        /// </summary>
        Exception _cleanupFailure;
        /// <summary>
        /// Graphics view and model that hold the labels; both are created in Refresh and released
        /// by Clear.
        /// </summary>
        View _view;
        Model _model;
        System.Collections.Generic.IList<FrameBlock> _frames = new System.Collections.Generic.List<FrameBlock>();

        /// <summary>
        /// Subscribes to application-wide and document events; Dispose removes every one of these
        /// handlers.
        /// </summary>
        public PrintOrderDisplay(Document document)
        {
            if (document == null) throw new ArgumentNullException("document");
            _document = document;
            AcFrame.DocumentManager.DocumentActivated += OnDocumentActivated;
            AcFrame.DocumentManager.DocumentToBeDeactivated += OnDocumentLeaving;
            AcFrame.DocumentManager.DocumentToBeDestroyed += OnDocumentDestroyed;
            AcFrame.SystemVariableChanged += OnSystemVariableChanged;
            AcFrame.SystemVariableChanging += OnSystemVariableChanging;
            _document.CommandEnded += OnCommandEnded;
            _document.CommandCancelled += OnCommandEnded;
            _document.CommandFailed += OnCommandEnded;
        }

        public void Update(System.Collections.Generic.IList<FrameBlock> frames, bool visible)
        {
            // After a cleanup failure, a request to hide throws so the caller stops, while a
            // request to show is ignored.
            if (_cleanupFailure != null)
            {
                if (!visible) throw CleanupError();
                return;
            }
            if (_disposed) return;
            // Copies the list so later changes by the caller do not alter what Refresh draws.
            _frames = new System.Collections.Generic.List<FrameBlock>(frames);
            _visible = visible;
            // Hiding happens at once and drops any queued refresh, while showing goes straight to
            // Refresh.
            if (!visible)
            {
                CancelPending();
                Clear(submit: true);
                return;
            }
            Refresh();
        }

        void OnDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document == _document) RequestRefresh();
        }

        /// <summary>
        /// Labels are removed without a repaint before the document loses focus; errors are logged
        /// rather than thrown out of the event.
        /// </summary>
        void OnDocumentLeaving(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != _document) return;
            CancelPending();
            try
            {
                Clear(submit: false, retryOnClose: false);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("切换文档时清除临时打印序号失败", ex);
            }
        }

        /// <summary>
        /// The document is closing, so the display disposes itself without a repaint, and Dispose
        /// retries cleanup even after an earlier failure.
        /// </summary>
        void OnDocumentDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != _document) return;
            try
            {
                Dispose(submit: false);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("关闭文档时清除临时打印序号失败", ex);
            }
        }

        /// <summary>
        /// These variables change the current layout, viewport or view orientation, so the labels
        /// are rebuilt for the new view.
        /// </summary>
        void OnSystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            if (e.Name == "CTAB" || e.Name == "CVPORT" || e.Name == "TILEMODE" ||
                e.Name == "VIEWTWIST" || e.Name == "VIEWDIR")
            {
                RequestRefresh();
            }
        }

        /// <summary>
        /// Runs before a layout switch, while the view holding the labels still belongs to the
        /// active document, and returns early when nothing is shown.
        /// </summary>
        void OnSystemVariableChanging(object sender, SystemVariableChangingEventArgs e)
        {
            if (_disposed || e.Name != "CTAB" || AcFrame.DocumentManager.MdiActiveDocument != _document ||
                _view == null && _labels.Count == 0) return;
            CancelPending();
            try
            {
                Clear(submit: false, retryOnClose: false);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("切换布局前清除临时打印序号失败", ex);
            }
        }

        void OnCommandEnded(object sender, CommandEventArgs e)
        {
            RequestRefresh();
        }

        /// <summary>
        /// Defers the redraw to the next Windows Forms idle, so a burst of commands and variable
        /// changes causes a single Refresh.
        /// </summary>
        void RequestRefresh()
        {
            if (_disposed || _cleanupFailure != null || !_visible || _pending || _refreshing) return;
            _pending = true;
            System.Windows.Forms.Application.Idle += OnIdle;
        }

        /// <summary>
        /// Detaches itself first, so each queued refresh runs once.
        /// </summary>
        void OnIdle(object sender, EventArgs e)
        {
            CancelPending();
            Refresh();
        }

        void CancelPending()
        {
            if (!_pending) return;
            System.Windows.Forms.Application.Idle -= OnIdle;
            _pending = false;
        }

        /// <summary>
        /// Rebuilds every label from _frames. Old labels are cleared first, and new ones are drawn
        /// only when visibility is requested, this document is active and TileMode is on.
        /// </summary>
        void Refresh()
        {
            if (_disposed || _cleanupFailure != null || _refreshing) return;
            _refreshing = true;
            try
            {
                Clear(submit: true);
                if (!_visible || AcFrame.DocumentManager.MdiActiveDocument != _document) return;
                if (!_document.Database.TileMode) return;
                using (_document.LockDocument())
                {
                    var viewport = Convert.ToInt32(AcFrame.GetSystemVariable("CVPORT"));
                    if (!_document.Database.TileMode && viewport != 1) return;
                    var space = _document.Database.TileMode
                        ? "Model"
                        : LayoutManager.Current.CurrentLayout;
                    // A fresh view and model are created for each refresh; Clear has already
                    // disposed the previous pair.
                    _view = _document.GraphicsManager.GetGsView(viewport, true);
                    _model = new Model(RenderType.Direct);
                    foreach (var frame in _frames)
                    {
                        // Frames whose Space differs from the current space, compared without
                        // regard to case, get no label.
                        if (!string.Equals(frame.Space, space, StringComparison.OrdinalIgnoreCase)) continue;
                        var geometry = frame.Geometry;
                        var center = geometry.PointAt(0.5, 0.5);
                        var label = new MText();
                        // Stays false until the label is in _labels. The finally disposes labels
                        // that never got that far, while Clear disposes the listed ones.
                        var labelOwnedByView = false;
                        try
                        {
                            label.SetDatabaseDefaults(_document.Database);
                            label.Contents = "\\fArial|b1|i0;" + frame.Index.ToString(CultureInfo.InvariantCulture);
                            label.Width = 0;
                            // Height is half the shorter frame side, then scaled down to keep the
                            // text within 80% of the frame width. Example: a 420 by 297 frame
                            // gives height 148.5 and a limit of 336; an actual width of 400 scales
                            // the height by 0.84 to 124.74.
                            label.TextHeight = Math.Min(geometry.Width, geometry.Height) * 0.5;
                            var maxWidth = geometry.Width * 0.8;
                            var actualWidth = label.ActualWidth;
                            if (actualWidth > maxWidth) label.TextHeight *= maxWidth / actualWidth;
                            var origin = geometry.Origin;
                            var xPoint = geometry.PointAt(1, 0);
                            var yPoint = geometry.PointAt(0, 1);
                            var xAxis = new Vector3d(xPoint.X - origin.X, xPoint.Y - origin.Y, xPoint.Z - origin.Z);
                            var yAxis = new Vector3d(yPoint.X - origin.X, yPoint.Y - origin.Y, yPoint.Z - origin.Z);
                            // The normal is the cross product of the frame's two edge vectors, and
                            // the direction follows its X edge, so the label lies in the frame's
                            // plane and turns with a rotated frame.
                            label.Normal = xAxis.CrossProduct(yAxis).GetNormal();
                            label.Direction = xAxis.GetNormal();
                            label.Attachment = AttachmentPoint.MiddleCenter;
                            label.Location = new Point3d(center.X, center.Y, center.Z);
                            label.Color = Color.FromRgb(229, 57, 53);
                            label.BackgroundFill = false;
                            // The label joins _labels before the view receives it, so a failed Add
                            // still leaves it for Clear to erase and dispose.
                            _labels.Add(label);
                            labelOwnedByView = true;
                            try
                            {
                                if (!_view.Add(label, _model))
                                    throw new InvalidOperationException("CAD拒绝显示临时打印序号。");
                            }
                            catch (Exception viewError)
                            {
                                // A refused or failed Add latches a cleanup failure, which also
                                // stops further refreshes.
                                throw RememberCleanupFailure(viewError);
                            }
                        }
                        finally
                        {
                            if (!labelOwnedByView) label.Dispose();
                        }
                    }
                    // Repaints once, after all labels are added.
                    _view.Update();
                    _document.Editor.UpdateScreen();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("显示临时打印序号失败", ex);
                // A latched failure is only logged. Otherwise Clear removes any partly drawn
                // labels, and if that fails, Clear latches the failure itself.
                if (_cleanupFailure == null)
                {
                    try
                    {
                        Clear(submit: true);
                    }
                    catch (Exception cleanupError)
                    {
                        Logger.Default.Error("清除临时打印序号失败", cleanupError);
                    }
                }
            }
            finally
            {
                _refreshing = false;
            }
        }

        InvalidOperationException CleanupError()
        {
            return new InvalidOperationException(
                "未能确认临时打印序号已清除，已停止打印、预览或拆图。请关闭当前窗口后重试。",
                _cleanupFailure);
        }

        /// <summary>
        /// Keeps only the first error and stops showing and queuing refreshes; the caller throws
        /// the returned exception.
        /// </summary>
        InvalidOperationException RememberCleanupFailure(Exception error)
        {
            if (_cleanupFailure == null) _cleanupFailure = error;
            _visible = false;
            CancelPending();
            return CleanupError();
        }

        /// <summary>
        /// Erases the labels, optionally repaints, then releases the view and model. submit asks
        /// for the repaint, and retryOnClose lets Dispose try again after a latched failure.
        /// </summary>
        void Clear(bool submit, bool retryOnClose = false)
        {
            if (_cleanupFailure != null && !retryOnClose)
            {
                throw CleanupError();
            }
            // Repaints only when something was shown, so clearing an empty display leaves the
            // screen alone.
            var hadContent = _labels.Count > 0 || _cleanupFailure != null || _view != null;
            try
            {
                // Walks backwards so RemoveAt leaves earlier indices unchanged. A label leaves the
                // list only after Erase succeeds, so a failing one stays for a later retry.
                for (var i = _labels.Count - 1; i >= 0; i--)
                {
                    var label = _labels[i];
                    // A label with no view to erase it from counts as a failure.
                    if (_view == null || !_view.Erase(label))
                        throw new InvalidOperationException("CAD拒绝清除临时打印序号。");
                    _labels.RemoveAt(i);
                    label.Dispose();
                }
                // The repaint is skipped when this document is not the active one.
                if (submit && hadContent && AcFrame.DocumentManager.MdiActiveDocument == _document)
                {
                    if (_view != null) _view.Update();
                    _document.Editor.UpdateScreen();
                }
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
            catch (Exception error)
            {
                // Any error during cleanup is latched, so later Update calls that hide will throw.
                throw RememberCleanupFailure(error);
            }
        }

        public void Dispose()
        {
            Dispose(submit: true);
        }

        /// <summary>
        /// Shared by the public Dispose, which repaints, and by document destruction, which does
        /// not.
        /// </summary>
        void Dispose(bool submit)
        {
            if (_disposed) return;
            // Visibility goes off first so no refresh is queued during cleanup.
            _visible = false;
            CancelPending();
            Clear(submit, retryOnClose: true);
            // Set only after Clear returns; if Clear throws, the handlers stay attached and
            // Dispose can run again.
            _disposed = true;
            AcFrame.DocumentManager.DocumentActivated -= OnDocumentActivated;
            AcFrame.DocumentManager.DocumentToBeDeactivated -= OnDocumentLeaving;
            AcFrame.DocumentManager.DocumentToBeDestroyed -= OnDocumentDestroyed;
            AcFrame.SystemVariableChanged -= OnSystemVariableChanged;
            AcFrame.SystemVariableChanging -= OnSystemVariableChanging;
            _document.CommandEnded -= OnCommandEnded;
            _document.CommandCancelled -= OnCommandEnded;
            _document.CommandFailed -= OnCommandEnded;
            // Drops the references to the frames.
            _frames = new List<FrameBlock>();
        }
    }
}

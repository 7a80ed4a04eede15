/*
 * Draws each frame's print index as a temporary red MText label at the frame's center in the
 * current GCAD GUI view, using a graphics model rather than database entities. Update keeps a copy
 * of the frames and the requested visibility, then clears or redraws at once. Document, layout,
 * command and system-variable events only queue one deferred redraw through
 * GcadHelper.BeginInvoke, coalesced by _pending. Every redraw first erases and disposes the
 * previous labels, view and model, then rebuilds them. A failure to add or erase a label is
 * latched in _cleanupFailure: it stops all drawing and makes hide requests throw, and only Dispose
 * retries the cleanup.
 */
using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using GrxCAD.ApplicationServices;
using GrxCAD.Colors;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.GraphicsInterface;
using GrxCAD.GraphicsSystem;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// GCAD临时打印序号显示。它直接调图形系统，不创建DWG实体；序号只与
    /// CAD传入的序号一致，本类不做排序、过滤或任何业务判断。
    /// </summary>
    internal sealed class PrintOrderDisplay : IPrintOrderDisplay, IDisposable
    {
        /// <summary>
        /// The only document this instance draws in and reacts to; events for other documents are
        /// ignored.
        /// </summary>
        private readonly Document _document;
        /// <summary>
        /// Captured once so Dispose detaches from the same LayoutManager instance it subscribed to.
        /// </summary>
        private readonly LayoutManager _layoutManager;
        /// <summary>
        /// Labels already handed to _view; each must be erased from the view before it is disposed,
        /// and stays in this list until that erase succeeds.
        /// </summary>
        private readonly List<MText> _labels = new List<MText>();
        /// <summary>
        /// Private copy of the last frames given to Update, replayed on every refresh and emptied
        /// by Dispose.
        /// </summary>
        private IList<FrameBlock> _frames = new List<FrameBlock>();
        /// <summary>
        /// Last requested visibility; RememberCleanupFailure and Dispose force it to false so no
        /// later event redraws.
        /// </summary>
        private bool _visible;
        private bool _disposed;
        /// <summary>
        /// True while a deferred refresh is queued; clearing it turns the queued callback into a
        /// no-op.
        /// </summary>
        private bool _pending;
        /// <summary>
        /// Set for the duration of Refresh so refresh requests and nested refreshes during it are
        /// dropped.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// First error seen while adding or erasing labels; nothing here resets it, so it blocks
        /// drawing for the rest of this instance's life.
        /// </summary>
        private Exception _cleanupFailure;
        /// <summary>
        /// View and model are created by each refresh and released by Clear; both are null when
        /// nothing is drawn.
        /// </summary>
        private View _view;
        private Model _model;

        /// <summary>
        /// Subscribes to application, layout and document events; Dispose removes exactly these
        /// handlers, so the two lists must stay in step.
        /// </summary>
        public PrintOrderDisplay(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            _document = document;
            _layoutManager = LayoutManager.Current;
            _layoutManager.LayoutSwitched += OnLayoutSwitched;
            Application.DocumentManager.DocumentActivated += OnDocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated += OnDocumentLeaving;
            Application.DocumentManager.DocumentToBeDestroyed += OnDocumentDestroyed;
            Application.SystemVariableChanged += OnSystemVariableChanged;
            // Ended, cancelled and failed commands all lead to the same deferred refresh.
            _document.CommandEnded += OnCommandEnded;
            _document.CommandCancelled += OnCommandEnded;
            _document.CommandFailed += OnCommandEnded;
        }

        public void Update(IList<FrameBlock> frames, bool visible)
        {
            // After a latched failure, show requests are ignored and hide requests throw the
            // combined error.
            if (_cleanupFailure != null)
            {
                // 让用户关闭窗口；关闭路径会再次清理并重新报告失败。
                if (!visible)
                {
                    throw CleanupError();
                }
                return;
            }
            if (_disposed)
            {
                return;
            }
            // 无论窗口当前是否显示，都以内部数据和Visible为唯一请求更新；
            // 合法的隐藏/完成请求永远不能在窗口不可见时被吞掉。
            _frames = new List<FrameBlock>(frames);
            _visible = visible;
            // A hide cancels any queued refresh first, so that refresh cannot redraw after the
            // labels are cleared; a Clear failure propagates to the caller.
            if (!visible)
            {
                CancelPending();
                Clear(false);
                return;
            }
            // Redraws synchronously; Refresh logs its own errors instead of throwing them.
            Refresh();
        }

        private void OnDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document == _document)
            {
                RequestRefresh();
            }
        }

        /// <summary>
        /// Clears labels before the document is deactivated; errors are logged, and because Clear
        /// has latched them, Dispose later retries the erase.
        /// </summary>
        private void OnDocumentLeaving(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != _document)
            {
                return;
            }
            CancelPending();
            try
            {
                // 文档失活时CAD可能拒绝删除；清理放在关闭阶段重试。
                Clear(false);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("切换文档时清除临时打印序号失败", ex);
            }
        }

        /// <summary>
        /// Destroying the document disposes this instance; errors from the retried cleanup are
        /// logged instead of propagating into the event.
        /// </summary>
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
            // These variables change the current layout, viewport, model/layout mode or view
            // orientation, any of which can change the target view.
            if (e.Name == "CTAB" || e.Name == "CVPORT" || e.Name == "TILEMODE" || e.Name == "VIEWTWIST" || e.Name == "VIEWDIR")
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

        /// <summary>
        /// Queues at most one refresh at a time; requests while hidden, refreshing, disposed or
        /// after a latched failure are dropped.
        /// </summary>
        private void RequestRefresh()
        {
            if (_disposed || _cleanupFailure != null || !_visible || _pending || _refreshing)
            {
                return;
            }
            _pending = true;
            GcadHelper.BeginInvoke(() =>
            {
                // CancelPending or Dispose may run between queuing and execution, so the callback
                // rechecks before refreshing.
                if (!_pending || _disposed)
                {
                    return;
                }
                _pending = false;
                Refresh();
            });
        }

        /// <summary>
        /// Only resets the flag; a callback already queued still runs but returns at its _pending
        /// check.
        /// </summary>
        private void CancelPending()
        {
            if (!_pending)
            {
                return;
            }
            _pending = false;
        }

        /// <summary>
        /// Rebuilds all labels from _frames and logs failures instead of throwing them.
        /// </summary>
        private void Refresh()
        {
            if (_disposed || _cleanupFailure != null || _refreshing)
            {
                return;
            }
            _refreshing = true;
            try
            {
                // Old labels are always removed first, so a refresh that stops early leaves
                // nothing drawn.
                Clear(false);
                // Labels are drawn only while this document is the active one.
                if (!_visible || Application.DocumentManager.MdiActiveDocument != _document)
                {
                    return;
                }
                using (_document.LockDocument())
                {
                    int viewport = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
                    // In a layout, CVPORT 1 is the paper-space viewport, so nothing is drawn while
                    // a floating model-space viewport is active.
                    if (!_document.Database.TileMode && viewport != 1)
                    {
                        return;
                    }
                    // Frames are matched to the current space by name, ignoring case: "Model" in
                    // model space, otherwise the current layout name.
                    string currentSpace = _document.Database.TileMode ? "Model" : LayoutManager.Current.CurrentLayout;
                    _view = GetGuiView(viewport);
                    _model = _document.GraphicsManager.CreateAutoCADModel();
                    // DirectTopmost draws the labels above the drawing content.
                    _model.RenderType = RenderType.DirectTopmost;
                    foreach (FrameBlock frame in _frames)
                    {
                        if (!string.Equals(frame.Space, currentSpace, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        FrameGeometry g = frame.Geometry;
                        Point3D center = g.PointAt(0.5, 0.5);
                        MText label = new MText();
                        bool handedToView = false;
                        try
                        {
                            label.SetDatabaseDefaults(_document.Database);
                            // The \f format code selects bold, non-italic Arial; the index is
                            // formatted with the invariant culture.
                            label.Contents = "\\fArial|b1|i0;" + frame.Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            // Width 0 disables wrapping, so ActualWidth below is the single-line
                            // width at the chosen height.
                            label.Width = 0;
                            // Height is half the frame's shorter side, then shrunk so the text
                            // fits in 80% of the frame width. For a 420 x 297 frame the height is
                            // 148.5 and the limit is 336; a natural width of 400 scales the height
                            // by 336/400 to 124.74.
                            label.TextHeight = Math.Min(g.Width, g.Height) * 0.5;
                            double maxWidth = g.Width * 0.8;
                            double naturalWidth = label.ActualWidth;
                            if (naturalWidth > maxWidth)
                            {
                                label.TextHeight *= maxWidth / naturalWidth;
                            }
                            Point3D origin = g.Origin;
                            Point3D p1 = g.PointAt(1.0, 0.0);
                            Point3D p2 = g.PointAt(0.0, 1.0);
                            // Axes come from the frame geometry so the label lies in the frame's
                            // plane and reads along its x direction, following any rotation.
                            Vector3d xAxis = new Vector3d(p1.X - origin.X, p1.Y - origin.Y, p1.Z - origin.Z);
                            Vector3d yAxis = new Vector3d(p2.X - origin.X, p2.Y - origin.Y, p2.Z - origin.Z);
                            label.Normal = xAxis.CrossProduct(yAxis).GetNormal();
                            label.Direction = xAxis.GetNormal();
                            label.Attachment = AttachmentPoint.MiddleCenter;
                            label.Location = new Point3d(center.X, center.Y, center.Z);
                            label.Color = Color.FromRgb(229, 57, 53);
                            label.BackgroundFill = false;
                            // The label is recorded before the view takes it, so Clear still tries
                            // to erase it if Add fails; the finally disposes only labels that
                            // never reached the list.
                            _labels.Add(label);
                            handedToView = true;
                            try
                            {
                                // A rejected or failed Add is latched as a cleanup failure, which
                                // aborts the rest of this refresh.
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
                            if (!handedToView)
                            {
                                label.Dispose();
                            }
                        }
                    }
                    // Pushes the new labels to the view and repaints the editor.
                    _view.Update();
                    _document.Editor.UpdateScreen();
                }
            }
            catch (Exception ex)
            {
                // Partly drawn labels are cleared unless a failure is already latched; a failing
                // clear is latched by Clear itself and only logged here.
                Logger.Default.Error("显示临时打印序号失败", ex);
                if (_cleanupFailure == null)
                {
                    try
                    {
                        Clear(false);
                    }
                    catch (Exception clearEx)
                    {
                        Logger.Default.Error("清除临时打印序号失败", clearEx);
                    }
                }
            }
            finally
            {
                // Reset in finally so an error cannot leave refreshes blocked.
                _refreshing = false;
            }
        }

        /// <summary>
        /// Finds the GUI view that shows the current space and viewport; the caller owns the
        /// returned view and must dispose it.
        /// </summary>
        private View GetGuiView(int viewport)
        {
            // The current viewport's id pointer identifies the view: the viewport table record in
            // model space, the viewport object in a layout.
            long spaceId = (_document.Database.TileMode ? _document.Database.CurrentViewportTableRecordId : _document.Editor.CurrentViewportObjectId).OldIdPtr.ToInt64();
            View found = null;
            try
            {
                using (Device device = _document.GraphicsManager.GetGUIDevice())
                {
                    for (int index = 0; index < device.NumViews; ++index)
                    {
                        View view = device.ViewAt(index);
                        try
                        {
                            ClientViewInfo info = view.ClientViewInfo;
                            // A view matches on that id and, when it reports a viewport number,
                            // also on CVPORT; a zero id never matches.
                            if (spaceId != 0 && info.viewportObjectId == spaceId && (info.viewportId == 0 || info.viewportId == viewport))
                            {
                                // More than one matching view is treated as an error rather than
                                // picking one.
                                if (found != null)
                                {
                                    throw new InvalidOperationException("CAD返回了多个当前视口，无法显示临时打印序号。");
                                }
                                found = view;
                                // Nulling the local keeps the finally from disposing the view
                                // being kept; every other view is disposed.
                                view = null;
                            }
                        }
                        finally
                        {
                            if (view != null)
                            {
                                view.Dispose();
                            }
                        }
                    }
                }
                if (found == null)
                {
                    throw new InvalidOperationException("CAD未返回当前视口，无法显示临时打印序号。");
                }
                return found;
            }
            catch
            {
                // On any error the kept view is disposed before rethrowing; Refresh logs these
                // errors but they are not latched.
                if (found != null)
                {
                    found.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Builds a new exception each time, carrying the first latched error as its inner
        /// exception.
        /// </summary>
        private InvalidOperationException CleanupError()
        {
            return new InvalidOperationException("未能确认临时打印序号已清除，已停止打印、预览或拆图。请关闭当前窗口后重试。", _cleanupFailure);
        }

        /// <summary>
        /// Keeps only the first error, stops further drawing and queued refreshes, and returns the
        /// exception for the caller to throw.
        /// </summary>
        private InvalidOperationException RememberCleanupFailure(Exception error)
        {
            if (_cleanupFailure == null)
            {
                _cleanupFailure = error;
            }
            _visible = false;
            CancelPending();
            return CleanupError();
        }

        /// <summary>
        /// retryOnClose is true only from Dispose, which lets it retry erasing after a latched
        /// failure; every other caller throws at once.
        /// </summary>
        private void Clear(bool retryOnClose)
        {
            if (_cleanupFailure != null && !retryOnClose)
            {
                throw CleanupError();
            }
            try
            {
                // 从后往前删，先删CAD视图实例；句柄最后释放。
                for (int index = _labels.Count - 1; index >= 0; --index)
                {
                    MText label = _labels[index];
                    // A label with no view to erase it from counts as a failed erase. A label
                    // leaves the list only after its erase succeeds, so a retry resumes with the
                    // labels still shown.
                    if (_view == null || !_view.Erase(label))
                    {
                        throw new InvalidOperationException("CAD拒绝清除临时打印序号。");
                    }
                    _labels.RemoveAt(index);
                    label.Dispose();
                }
                // The view and model are released only after every label is erased.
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
                // Any error here is latched, so later clears and hides fail until Dispose retries.
                throw RememberCleanupFailure(error);
            }
        }

        /// <summary>
        /// A second call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // Visibility and queued work are turned off before the retried clear so no refresh can
            // redraw meanwhile.
            _visible = false;
            CancelPending();
            // If this retry throws, Dispose exits before marking itself disposed or detaching
            // handlers, so a later Dispose call tries again.
            Clear(true);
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

/*
 * Shows each frame's print index as a red MText label in one document's current viewport. The
 * labels are drawn as transient graphics, so they never enter the drawing database. Update stores
 * a copy of the frames and the visibility flag, then either rebuilds the labels or clears them.
 * Layout, document, system-variable and command events ask for a refresh, and that refresh is
 * deferred to the next application Idle event. Refresh always erases the old labels before adding
 * new ones, and only for frames whose space matches the current one. If a transient cannot be
 * added or erased, the failure is recorded in _cleanupFailure. From then on the display stays
 * hidden, further refreshes are skipped, and requests to hide throw. Dispose makes one last
 * attempt to erase and then drops every event subscription.
 */
using System;
using System.Collections.Generic;
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.Colors;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using Gssoft.Gscad.GraphicsInterface;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using App = Gssoft.Gscad.ApplicationServices.Core.Application;
using DocumentCollectionEventArgs = Gssoft.Gscad.ApplicationServices.DocumentCollectionEventArgs;
using DocumentCollectionEventHandler = Gssoft.Gscad.ApplicationServices.DocumentCollectionEventHandler;
using SystemVariableChangedEventArgs = Gssoft.Gscad.ApplicationServices.SystemVariableChangedEventArgs;
using SystemVariableChangedEventHandler = Gssoft.Gscad.ApplicationServices.SystemVariableChangedEventHandler;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 将打印序号作为只显示在当前CAD进程中的临时图元展示
    /// 刷新、拆图和关闭图纸都不会保存，也不会进入CAD撤销历史
    /// </summary>
    internal sealed class PrintOrderDisplay : IPrintOrderDisplay, IDisposable
    {
        /// <summary>
        /// The only document this instance draws into; events about any other document are ignored.
        /// </summary>
        private readonly Document _document;
        /// <summary>
        /// Kept so that Dispose unsubscribes from the same layout manager it subscribed to.
        /// </summary>
        private readonly LayoutManager _layoutManager;
        /// <summary>
        /// Labels currently registered as transients; Clear erases and disposes them.
        /// </summary>
        private readonly List<MText> _labels = new List<MText>();
        /// <summary>
        /// A private copy taken in Update, so later changes to the caller's list do not affect
        /// refreshes.
        /// </summary>
        private IList<FrameBlock> _frames = new List<FrameBlock>();
        /// <summary>
        /// Viewport set used for both adding and erasing. Refresh replaces it only after Clear has
        /// erased the old labels with the previous set.
        /// </summary>
        private IntegerCollection _viewports = new IntegerCollection();
        private bool _visible;
        private bool _disposed;
        /// <summary>
        /// True while OnIdle is subscribed to App.Idle, which stops a second subscription.
        /// </summary>
        private bool _pending;
        /// <summary>
        /// Set during Refresh so that nested refresh requests and calls are ignored.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// The first add or erase failure; nothing in this class resets it.
        /// </summary>
        private Exception _cleanupFailure;

        /// <summary>
        /// Rejects a null document, then subscribes to the application, layout and command events
        /// that Dispose later removes.
        /// </summary>
        public PrintOrderDisplay(Document document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            _document = document;
            _layoutManager = LayoutManager.Current;
            _layoutManager.LayoutSwitched += OnLayoutSwitched;
            App.DocumentManager.DocumentActivated +=
                OnDocumentActivated;
            App.DocumentManager.DocumentToBeDeactivated +=
                OnDocumentLeaving;
            App.DocumentManager.DocumentToBeDestroyed +=
                OnDocumentDestroyed;
            App.SystemVariableChanged +=
                OnSystemVariableChanged;
            _document.CommandEnded += OnCommandEnded;
            _document.CommandCancelled += OnCommandEnded;
            _document.CommandFailed += OnCommandEnded;
        }

        public void Update(IList<FrameBlock> frames, bool visible)
        {
            // The failure check comes before the disposed check. A hide request still throws after
            // a failure, while a show request returns quietly.
            if (_cleanupFailure != null) {
                if (!visible)
                    throw CleanupError();
                return;
            }
            if (_disposed)
                return;
            // Copying a null list throws ArgumentNullException before any state changes.
            _frames = new List<FrameBlock>(frames);
            _visible = visible;
            if (!visible) {
                // The pending idle refresh is dropped first so it cannot redraw the labels after
                // they are cleared.
                CancelPending();
                Clear();
                return;
            }
            Refresh();
        }

        private void OnDocumentActivated(object sender,
            DocumentCollectionEventArgs e)
        {
            // Refresh draws only for the MDI-active document, so becoming active is a reason to
            // redraw.
            if (e.Document == _document)
                RequestRefresh();
        }

        private void OnDocumentLeaving(object sender,
            DocumentCollectionEventArgs e)
        {
            if (e.Document != _document)
                return;
            // Errors are logged here instead of leaving the event handler.
            CancelPending();
            try {
                Clear();
            } catch (Exception error) {
                Core.Common.Logger.Default.Error("切换文档时清除临时打印序号失败", error);
            }
        }

        private void OnDocumentDestroyed(object sender,
            DocumentCollectionEventArgs e)
        {
            if (e.Document != _document)
                return;
            // 图纸已经关闭时不能再通过CAD临时图元容器清除
            // 释放冻结和事件订阅
            try {
                // Dispose calls Clear(true), which tries to erase even after an earlier failure.
                Dispose();
            } catch (Exception error) {
                Core.Common.Logger.Default.Error("关闭文档时清除临时打印序号失败", error);
            }
        }

        private void OnSystemVariableChanged(object sender,
            SystemVariableChangedEventArgs e)
        {
            // These variables change the current layout, the viewport, tile mode or the view
            // orientation, so the set of matching frames or the viewport can differ.
            if (e.Name == "CTAB" || e.Name == "CVPORT"
                || e.Name == "TILEMODE" || e.Name == "VIEWTWIST"
                || e.Name == "VIEWDIR")
                RequestRefresh();
        }

        private void OnCommandEnded(object sender, Gssoft.Gscad.ApplicationServices.CommandEventArgs e)
        {
            // The ended, cancelled and failed command events all share this handler.
            RequestRefresh();
        }

        private void OnLayoutSwitched(object sender,
            LayoutEventArgs e)
        {
            RequestRefresh();
        }

        private void RequestRefresh()
        {
            // Nothing is scheduled while hidden, disposed, failed, already pending or in the
            // middle of a refresh. This collapses bursts of events into a single refresh.
            if (_disposed || _cleanupFailure != null || !_visible
                || _pending || _refreshing) {
                return;
            }
            _pending = true;
            App.Idle += OnIdle;
        }

        private void OnIdle(object sender, EventArgs e)
        {
            // Unsubscribing first makes each request run Refresh exactly once.
            CancelPending();
            Refresh();
        }

        private void CancelPending()
        {
            if (!_pending)
                return;
            App.Idle -= OnIdle;
            _pending = false;
        }

        private void Refresh()
        {
            if (_disposed || _cleanupFailure != null || _refreshing)
                return;
            _refreshing = true;
            try {
                // 构建新序号前先清除全部旧定位，防止部分更新留下残影
                Clear();
                // The old labels are already cleared at this point, so a hidden or inactive
                // document ends up with none.
                if (!_visible || App.DocumentManager.MdiActiveDocument != _document)
                    return;

                using (_document.LockDocument()) {
                    int viewport = Convert.ToInt32(
                        App.GetSystemVariable("CVPORT"));
                    // In paper space, CVPORT 1 is the paper-space viewport. When a model-space
                    // viewport on a layout is active, no labels are drawn.
                    if (!_document.Database.TileMode && viewport != 1)
                        return;
                    // Gives "Model" or the current layout name, which is compared
                    // case-insensitively with frame.Space.
                    string space = _document.Database.TileMode
                        ? "Model"
                        : LayoutManager.Current.CurrentLayout;
                    _viewports = new IntegerCollection(new[] { viewport });
                    foreach (FrameBlock frame in _frames) {
                        if (!string.Equals(frame.Space, space,
                            StringComparison.OrdinalIgnoreCase)) {
                            continue;
                        }
                        FrameGeometry geometry = frame.Geometry;
                        // Parameters (0.5, 0.5) give the anchor. The points at (1, 0) and (0, 1)
                        // are used further down as the ends of the frame's x and y edges from
                        // Origin.
                        Point3D labelCenter = geometry.PointAt(0.5, 0.5);
                        var label = new MText();
                        bool added = false;
                        try {
                            label.SetDatabaseDefaults(_document.Database);
                            // The MText format code selects bold, non-italic Arial. The index is
                            // formatted with the invariant culture so the digits do not depend on
                            // locale.
                            label.Contents =
                                "\\fArial|b1|i0;" + frame.Index.ToString(
                                    System.Globalization.CultureInfo.InvariantCulture);
                            // 继承图框当前朝向，但脱离图框层级和事务
                            label.Width = 0;
                            // The height starts at half the shorter side and is scaled down to fit
                            // 80% of the width. For a 420 x 297 frame the height is 148.5 and
                            // maxWidth is 336. A measured width of 400 scales the height by 0.84,
                            // giving 124.74.
                            label.TextHeight = Math.Min(geometry.Width,
                                geometry.Height) * 0.5;
                            double maxWidth = geometry.Width * 0.8;
                            double measured = label.ActualWidth;
                            if (measured > maxWidth)
                                label.TextHeight *= maxWidth / measured;
                            Point3D origin = geometry.Origin;
                            Point3D xAxisPoint = geometry.PointAt(1, 0);
                            Point3D yAxisPoint = geometry.PointAt(0, 1);
                            var xAxis = new Vector3d(
                                xAxisPoint.X - origin.X,
                                xAxisPoint.Y - origin.Y,
                                xAxisPoint.Z - origin.Z);
                            var yAxis = new Vector3d(
                                yAxisPoint.X - origin.X,
                                yAxisPoint.Y - origin.Y,
                                yAxisPoint.Z - origin.Z);
                            // The normal comes from the cross product of the frame's edges and the
                            // direction from its x edge, so the text follows a rotated frame.
                            label.Normal = xAxis.CrossProduct(
                                yAxis).GetNormal();
                            label.Direction = xAxis.GetNormal();
                            // 简体图框打印时使用中心点缩放，使用和中心点相同定位
                            label.Attachment =
                                AttachmentPoint.MiddleCenter;
                            label.Location = new Point3d(labelCenter.X,
                                labelCenter.Y, labelCenter.Z);
                            // 红色翻板的亮色，保持高辨识度又不出现在打印输出
                            label.Color = Color.FromRgb(229, 57, 53);
                            label.BackgroundFill = false;
                            // Once the label is in _labels, Clear owns its disposal. Before that
                            // point, the finally block disposes it.
                            _labels.Add(label);
                            added = true;
                            try {
                                // A refusal or an exception here is recorded as a cleanup failure,
                                // which hides the display. The outer catch then skips Clear.
                                if (!TransientManager.CurrentTransientManager.AddTransient(
                                    label,
                                    TransientDrawingMode.DirectTopmost, 128,
                                    _viewports))
                                    throw new InvalidOperationException("CAD拒绝显示临时打印序号。");
                            } catch (Exception error) {
                                throw RememberCleanupFailure(error);
                            }
                        } finally {
                            if (!added)
                                label.Dispose();
                        }
                    }
                    _document.Editor.UpdateScreen();
                }
            } catch (Exception error) {
                Core.Common.Logger.Default.Error("显示临时打印序号失败", error);
                if (_cleanupFailure == null) {
                    try {
                        Clear();
                    } catch (Exception cleanupError) {
                        Core.Common.Logger.Default.Error(
                            "清除临时打印序号失败", cleanupError);
                    }
                }
            } finally {
                _refreshing = false;
            }
        }

        /// <summary>
        /// Wraps the recorded failure as the inner exception.
        /// </summary>
        private InvalidOperationException CleanupError()
        {
            return new InvalidOperationException(
                "未能确认临时打印序号已清除，已停止打印、预览或拆图。请关闭当前窗口后重试。",
                _cleanupFailure);
        }

        /// <summary>
        /// Keeps only the first failure and turns off visibility so that no further refreshes are
        /// scheduled.
        /// </summary>
        private InvalidOperationException RememberCleanupFailure(Exception error)
        {
            if (_cleanupFailure == null)
                _cleanupFailure = error;
            _visible = false;
            CancelPending();
            return CleanupError();
        }

        /// <summary>
        /// Erases from the end and removes each label only after its erase succeeds. After a
        /// failure, _labels holds exactly the labels still unerased. Only Dispose passes
        /// retryOnClose to try again.
        /// </summary>
        private void Clear(bool retryOnClose = false)
        {
            if (_cleanupFailure != null && !retryOnClose)
                throw CleanupError();
            try {
                for (int i = _labels.Count - 1; i >= 0; i--) {
                    var label = _labels[i];
                    if (!TransientManager.CurrentTransientManager.EraseTransient(
                        label, _viewports)) {
                        throw new InvalidOperationException("CAD拒绝清除临时打印序号。");
                    }
                    _labels.RemoveAt(i);
                    label.Dispose();
                }
            } catch (Exception error) {
                throw RememberCleanupFailure(error);
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _visible = false;
            CancelPending();
            Clear(true);
            // Set only after Clear(true) has run, so the final erase attempt happens first.
            _disposed = true;
            _layoutManager.LayoutSwitched -= OnLayoutSwitched;
            App.DocumentManager.DocumentActivated -=
                OnDocumentActivated;
            App.DocumentManager.DocumentToBeDeactivated -=
                OnDocumentLeaving;
            App.DocumentManager.DocumentToBeDestroyed -=
                OnDocumentDestroyed;
            App.SystemVariableChanged -=
                OnSystemVariableChanged;
            _document.CommandEnded -= OnCommandEnded;
            _document.CommandCancelled -= OnCommandEnded;
            _document.CommandFailed -= OnCommandEnded;
            // Drops the frame list so no frames remain held after disposal.
            _frames = new List<FrameBlock>();
        }
    }
}

/*
 * Draws each frame's index number as a red MText transient centred on that frame, but only in the
 * active document and the current model space or layout. Update stores a copy of the frames and
 * the visibility flag. Document, system-variable and command events queue a single deferred
 * Refresh through BeginInvoke. Refresh erases the old labels with Clear and then rebuilds them. If
 * adding or erasing a transient fails, the first error is stored in _cleanupFailure. After that,
 * refreshing stops, a hide request through Update throws, and only Dispose attempts another Clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Operation;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.GraphicsInterface;

namespace Welnolia.Tormetro.Operation
{
    internal sealed class PrintOrderDisplay : IPrintOrderDisplay, IDisposable
    {
        private readonly Document _document;
        /// <summary>
        /// Labels currently handed to the transient manager. A label is removed from this list only
        /// after EraseTransient has accepted it.
        /// </summary>
        private readonly List<MText> _labels = new List<MText>();
        /// <summary>
        /// Replaced with a new copy on each Update rather than mutated, so later changes to the
        /// caller's list have no effect.
        /// </summary>
        private IList<FrameBlock> _frames = new List<FrameBlock>();
        private bool _visible;
        private bool _disposed;
        /// <summary>
        /// True while a deferred refresh is queued. CancelPending resets it so that the queued
        /// callback does nothing.
        /// </summary>
        private bool _pending;
        /// <summary>
        /// Re-entrancy guard. It stops a refresh request or a nested Refresh from starting while
        /// labels are being rebuilt.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// First exception from adding or erasing a transient. No shown code clears it, so it
        /// permanently disables refreshing for this instance.
        /// </summary>
        private Exception _cleanupFailure;
        /// <summary>
        /// Taken from CurrentTransientManager when the first label is added and reused to erase. It
        /// is disposed and set to null after each Clear that succeeds.
        /// </summary>
        private TransientManager _transientManager;
        /// <summary>
        /// Viewport numbers that the labels were added to. Clear passes the same collection to
        /// EraseTransient.
        /// </summary>
        private IntegerCollection _viewports = new IntegerCollection();

        public PrintOrderDisplay(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            _document = document;
            // Each handler subscribed here is unsubscribed in Dispose(bool). Cancelled and failed
            // commands share the ended-command handler.
            Application.DocumentManager.DocumentActivated += OnDocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated += OnDocumentLeaving;
            Application.DocumentManager.DocumentToBeDestroyed += OnDocumentDestroyed;
            Application.SystemVariableChanged += OnSystemVariableChanged;
            _document.CommandEnded += OnCommandEnded;
            _document.CommandCancelled += OnCommandEnded;
            _document.CommandFailed += OnCommandEnded;
        }

        /// <summary>
        /// Shows or hides the labels for the given frames. A null frames list throws from the List
        /// constructor.
        /// </summary>
        public void Update(IList<FrameBlock> frames, bool visible)
        {
            if (_cleanupFailure != null)
            {
                // After a cleanup failure, a hide request throws because the labels may still be
                // on screen, while a show request is silently ignored.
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

            _frames = new List<FrameBlock>(frames);
            _visible = visible;
            // Any queued refresh is cancelled before clearing so that it cannot redraw the labels
            // just removed.
            if (!visible)
            {
                CancelPending();
                Clear(false, true);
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
            // Only events for this display's own document are handled.
            if (e.Document != _document)
            {
                return;
            }

            // Labels are erased without a screen update when the document loses focus. They come
            // back through the refresh queued when the document is activated again.
            CancelPending();
            try
            {
                Clear(false, false);
            }
            catch (Exception error)
            {
                // The error is logged instead of propagated. Clear has already recorded it through
                // RememberCleanupFailure.
                Logger.Default.Error("切换文档时清除临时打印序号失败", error);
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
                // Dispose(false) skips the screen update for a document that is being destroyed.
                Dispose(false);
            }
            catch (Exception error)
            {
                Logger.Default.Error("关闭文档时清除临时打印序号失败", error);
            }
        }

        private void OnSystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            // Any of these system variables changing can switch the current layout, viewport or
            // view, so the labels are redrawn.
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

        /// <summary>
        /// Coalesces requests so that at most one deferred refresh is queued at a time.
        /// </summary>
        private void RequestRefresh()
        {
            if (_disposed || _cleanupFailure != null || !_visible || _pending || _refreshing)
            {
                return;
            }

            _pending = true;
            CyvovelHelper.BeginInvoke(delegate
            {
                // Rechecked inside the callback because CancelPending or Dispose may have run
                // between queuing and execution.
                if (!_pending || _disposed)
                {
                    return;
                }

                _pending = false;
                Refresh();
            });
        }

        private void CancelPending()
        {
            _pending = false;
        }

        /// <summary>
        /// Rebuilds all labels from scratch. Errors are logged here, not thrown to the caller.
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
                Clear(false, true);
                // Labels are only drawn while the display is visible and its document is the
                // active one.
                if (!_visible || Application.DocumentManager.MdiActiveDocument != _document)
                {
                    return;
                }

                using (_document.LockDocument())
                {
                    int viewportNumber = Convert.ToInt32(Application.GetSystemVariable("CVPORT"), CultureInfo.InvariantCulture);
                    // On a layout, nothing is drawn unless CVPORT is 1.
                    if (!_document.Database.TileMode && viewportNumber != 1)
                    {
                        return;
                    }

                    // Frames are matched case-insensitively against "Model" or the current layout
                    // name.
                    string spaceName = _document.Database.TileMode ? "Model" : LayoutManager.Current.CurrentLayout;
                    // Labels go only to the current viewport, and the same collection is later
                    // used to erase them.
                    _viewports = new IntegerCollection(new[] { viewportNumber });
                    foreach (FrameBlock frame in _frames)
                    {
                        if (!string.Equals(frame.Space, spaceName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        FrameGeometry geometry = frame.Geometry;
                        Point3D center = geometry.PointAt(0.5, 0.5);
                        MText label = new MText();
                        bool registered = false;
                        try
                        {
                            label.SetDatabaseDefaults(_document.Database);
                            label.Contents = "\\fArial|b1|i0;" +
                                             frame.Index.ToString(CultureInfo.InvariantCulture);
                            label.Width = 0.0;
                            // Text starts at half the frame's shorter side and shrinks to fit 80%
                            // of its width. For example, a 200 by 100 frame gives height 50 and
                            // 160 available; a measured width of 200 scales the height by 0.8 to
                            // 40.
                            label.TextHeight = Math.Min(geometry.Width, geometry.Height) * 0.5;
                            double availableWidth = geometry.Width * 0.8;
                            // Width was set to 0, so ActualWidth is the natural, unwrapped width
                            // of the number.
                            double measuredWidth = label.ActualWidth;
                            if (measuredWidth > availableWidth)
                            {
                                label.TextHeight *= availableWidth / measuredWidth;
                            }
                            Point3D origin = geometry.Origin;
                            Point3D width = geometry.PointAt(1.0, 0.0);
                            Point3D height = geometry.PointAt(0.0, 1.0);
                            Vector3d direction = new Vector3d(
                                width.X - origin.X,
                                width.Y - origin.Y,
                                width.Z - origin.Z);
                            Vector3d heightVector = new Vector3d(
                                height.X - origin.X,
                                height.Y - origin.Y,
                                height.Z - origin.Z);
                            // Direction follows the frame's first edge, and the normal is the
                            // cross product of both edge vectors, so the text lies in the frame's
                            // plane and follows its rotation.
                            label.Normal = direction.CrossProduct(heightVector).GetNormal();
                            label.Direction = direction.GetNormal();
                            label.Attachment = AttachmentPoint.MiddleCenter;
                            // Middle-centre attachment at the frame's parametric midpoint (0.5,
                            // 0.5) centres the number in the frame.
                            label.Location = new Point3d(center.X, center.Y, center.Z);
                            label.Color = Color.FromRgb(229, 57, 53);
                            label.BackgroundFill = false;

                            if (_transientManager == null)
                            {
                                _transientManager = TransientManager.CurrentTransientManager;
                            }

                            if (_transientManager == null || _transientManager.IsDisposed)
                            {
                                throw new InvalidOperationException("无法取得临时打印序号的显示管理器。");
                            }

                            // The label joins _labels before AddTransient so that Clear will still
                            // try to erase it if adding fails. Setting registered stops the
                            // finally block from disposing it.
                            _labels.Add(label);
                            registered = true;
                            try
                            {
                                // The label is drawn topmost, and only in the viewport numbers
                                // stored in _viewports.
                                if (!_transientManager.AddTransient(
                                    label,
                                    TransientDrawingMode.DirectTopmost,
                                    128,
                                    _viewports))
                                {
                                    throw new InvalidOperationException(
                                        "CAD拒绝显示临时打印序号。");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed add leaves the transient's state unknown, so it is
                                // recorded as a cleanup failure that blocks further display.
                                throw RememberCleanupFailure(ex);
                            }
                        }
                        finally
                        {
                            // Only labels that never reached _labels are disposed here. Listed
                            // labels are disposed by Clear after they are erased.
                            if (!registered)
                            {
                                label.Dispose();
                            }
                        }
                    }

                    // One screen update after all labels are added, not one per label.
                    _document.Editor.UpdateScreen();
                }
            }
            catch (Exception error)
            {
                Logger.Default.Error("显示临时打印序号失败", error);
                // After an ordinary error, the labels added so far are cleared. This is skipped
                // once a cleanup failure exists, because Clear would only throw.
                if (_cleanupFailure == null)
                {
                    try
                    {
                        Clear(false, true);
                    }
                    catch (Exception cleanupError)
                    {
                        Logger.Default.Error("清除临时打印序号失败", cleanupError);
                    }
                }
            }
            finally
            {
                // Reset in finally so that a thrown error cannot block later refreshes.
                _refreshing = false;
            }
        }

        private InvalidOperationException CleanupError()
        {
            // A new exception is built on each call, with the stored failure as its inner
            // exception.
            return new InvalidOperationException(
                "未能确认临时打印序号已清除，已停止打印、预览或拆图。请关闭当前窗口后重试。",
                _cleanupFailure);
        }

        /// <summary>
        /// Keeps only the first failure. It also hides the display and cancels any queued refresh
        /// so that nothing redraws.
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
        /// retryOnClose lets Dispose attempt erasing despite an earlier failure. submit controls
        /// whether the active document's screen is updated.
        /// </summary>
        private void Clear(bool retryOnClose, bool submit)
        {
            if (_cleanupFailure != null && !retryOnClose)
            {
                throw CleanupError();
            }

            // The screen is updated only if there were labels to remove or an earlier failure left
            // some on screen.
            bool releasedTransientManager = _labels.Count != 0 || _cleanupFailure != null;
            try
            {
                // EraseTransient is sufficient for these plugin-owned labels and,
                // unlike Clear, cannot erase transients owned by another integration.
                for (int i = _labels.Count - 1; i >= 0; i--)
                {
                    MText label = _labels[i];
                    if (_transientManager == null || _transientManager.IsDisposed)
                    {
                        throw new InvalidOperationException(
                            "无法确认临时打印序号的原显示管理器。");
                    }
                    if (!_transientManager.EraseTransient(label, _viewports))
                    {
                        throw new InvalidOperationException(
                            "CAD拒绝清除临时打印序号。");
                    }
                    // Walking backwards keeps RemoveAt from shifting labels not yet processed.
                    // Labels whose erase fails stay listed for a later attempt.
                    _labels.RemoveAt(i);
                    label.Dispose();
                }

                if (submit && releasedTransientManager &&
                    Application.DocumentManager.MdiActiveDocument == _document)
                {
                    _document.Editor.UpdateScreen();
                }

                if (_transientManager != null)
                {
                    _transientManager.Dispose();
                    _transientManager = null;
                }
            }
            catch (Exception error)
            {
                // Any error, including one from UpdateScreen or disposing the manager, is recorded
                // as a cleanup failure before it is rethrown.
                throw RememberCleanupFailure(error);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// If Clear throws, this method stops before it sets _disposed, unsubscribes or resets
        /// _frames.
        /// </summary>
        private void Dispose(bool submit)
        {
            if (_disposed)
            {
                return;
            }

            _visible = false;
            CancelPending();
            Clear(true, submit);
            _disposed = true;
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

/*
 * Shows each frame's print index as a red transient MText label at the centre of its frame, but
 * only for frames in the current space and only in the current viewport of the owning document
 * while it is active. Update stores a copy of the frames and then either clears the labels or
 * redraws them at once. Activating the document, changing CTAB, CVPORT, TILEMODE, VIEWTWIST or
 * VIEWDIR, and any command ending, being cancelled or failing queue one redraw for the next
 * Application.Idle. Every redraw erases the old labels before drawing new ones. If AutoCAD refuses
 * to add or erase a label, the first error is kept: drawing stops, hiding through Update throws,
 * and only Dispose tries the clearing again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Welnolia.Tormetro.Core.Common;
using Interfaces = Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation {
    internal sealed class PrintOrderDisplay : Interfaces.IPrintOrderDisplay, IDisposable {
        private readonly Document _document;
        /// <summary>
        /// Labels currently added as transients. They are owned here and disposed only after
        /// AutoCAD has erased them.
        /// </summary>
        private readonly List<MText> _labels = new List<MText>();
        /// <summary>
        /// Private copy of the frames from the last Update call, so later changes to the caller's
        /// list do not move the labels.
        /// </summary>
        private IList<Core.Entity.FrameBlock> _frames = new List<Core.Entity.FrameBlock>();
        /// <summary>
        /// Viewport numbers the labels were added to. Clear erases them with this same collection,
        /// so it is replaced only after the old labels are gone.
        /// </summary>
        private IntegerCollection _viewports = new IntegerCollection();
        private bool _visible;
        private bool _disposed;
        /// <summary>
        /// True while OnIdle is subscribed to Application.Idle. It keeps the subscription to at
        /// most one.
        /// </summary>
        private bool _pending;
        /// <summary>
        /// Set while Refresh runs, so nested refreshes and refresh requests made during a redraw
        /// are ignored.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// First add or erase failure. Nothing in this class resets it, so once it is set the
        /// instance never draws again.
        /// </summary>
        private Exception _cleanupFailure;

        /// <summary>
        /// Hooks application-wide and document events. Dispose must be called to remove these
        /// handlers again.
        /// </summary>
        public PrintOrderDisplay(Document document) {
            if (document == null) throw new ArgumentNullException("document");
            _document = document;
            Application.DocumentManager.DocumentActivated += OnDocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated += OnDocumentLeaving;
            Application.DocumentManager.DocumentToBeDestroyed += OnDocumentDestroyed;
            Application.SystemVariableChanged += OnSystemVariableChanged;
            _document.CommandEnded += OnCommandEnded;
            _document.CommandCancelled += OnCommandEnded;
            _document.CommandFailed += OnCommandEnded;
        }

        /// <summary>
        /// After a recorded failure, a hide request throws CleanupError so the caller stops its
        /// work, and a show request is ignored.
        /// </summary>
        public void Update(IList<Core.Entity.FrameBlock> frames, bool visible) {
            if (_cleanupFailure != null) {
                if (!visible) throw CleanupError();
                return;
            }
            if (_disposed) return;
            _frames = new List<Core.Entity.FrameBlock>(frames);
            _visible = visible;
            if (!visible) {
                CancelPending();
                Clear(retryOnClose: false, submit: true);
            } else {
                Refresh();
            }
        }

        private void OnDocumentActivated(object sender, DocumentCollectionEventArgs e) {
            if (e.Document == _document) RequestRefresh();
        }

        /// <summary>
        /// Erases the labels without a screen update before another document takes over. A failure
        /// is only logged, and a later activation asks for a redraw.
        /// </summary>
        private void OnDocumentLeaving(object sender, DocumentCollectionEventArgs e) {
            if (e.Document != _document) return;
            CancelPending();
            try {
                Clear(retryOnClose: false, submit: false);
            } catch (Exception error) {
                Logger.Default.Error("切换文档时清除临时打印序号失败", error);
            }
        }

        /// <summary>
        /// Passes retryOnClose=true through Dispose, so the labels are erased even after an earlier
        /// failure.
        /// </summary>
        private void OnDocumentDestroyed(object sender, DocumentCollectionEventArgs e) {
            if (e.Document != _document) return;
            try {
                Dispose(submit: false);
            } catch (Exception error) {
                Logger.Default.Error("关闭文档时清除临时打印序号失败", error);
            }
        }

        private void OnSystemVariableChanged(object sender, SystemVariableChangedEventArgs e) {
            if (e.Name == "CTAB" || e.Name == "CVPORT" || e.Name == "TILEMODE" || e.Name == "VIEWTWIST" || e.Name == "VIEWDIR") {
                RequestRefresh();
            }
        }

        private void OnCommandEnded(object sender, CommandEventArgs e) {
            RequestRefresh();
        }

        /// <summary>
        /// Runs the redraw later on Idle instead of inside the event. Nothing is queued if the
        /// labels are hidden, a redraw is already queued, a redraw is running, or the instance has
        /// failed or been disposed.
        /// </summary>
        private void RequestRefresh() {
            if (_disposed || _cleanupFailure != null || !_visible || _pending || _refreshing) return;
            _pending = true;
            Application.Idle += OnIdle;
        }

        private void OnIdle(object sender, EventArgs e) {
            // Unsubscribes before redrawing, so each request produces exactly one redraw.
            CancelPending();
            Refresh();
        }

        private void CancelPending() {
            if (!_pending) return;
            Application.Idle -= OnIdle;
            _pending = false;
        }

        private void Refresh() {
            if (_disposed || _cleanupFailure != null || _refreshing) return;
            _refreshing = true;
            try {
                Clear(retryOnClose: false, submit: true);
                // Transients go through CurrentTransientManager, so labels are drawn only while
                // this document is the active one.
                if (!_visible || Application.DocumentManager.MdiActiveDocument != _document) return;
                using (_document.LockDocument()) {
                    var viewportId = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
                    // In paper space, labels are drawn only when CVPORT is 1, the paper-space
                    // viewport itself, and not inside a model-space viewport.
                    if (!_document.Database.TileMode && viewportId != 1) return;
                    var space = _document.Database.TileMode ? "Model" : LayoutManager.Current.CurrentLayout;
                    _viewports = new IntegerCollection(new[] { viewportId });
                    foreach (var frame in _frames) {
                        if (!string.Equals(frame.Space, space, StringComparison.OrdinalIgnoreCase)) continue;
                        var geometry = frame.Geometry;
                        // PointAt(0.5, 0.5) is the centre of the frame and becomes the label's
                        // MiddleCenter point.
                        var point = geometry.PointAt(0.5, 0.5);
                        var label = new MText();
                        var owned = false;
                        try {
                            label.SetDatabaseDefaults(_document.Database);
                            label.Contents = @"\fArial|b1|i0;" + frame.Index.ToString(CultureInfo.InvariantCulture);
                            label.Width = 0;
                            // Height is half of the shorter side: a 420×297 frame gives 148.5. If
                            // the text is wider than 80% of the width (336), the height is scaled
                            // down; an actual width of 400 gives a factor of 0.84.
                            label.TextHeight = Math.Min(geometry.Width, geometry.Height) * 0.5;
                            var maximumWidth = geometry.Width * 0.8;
                            var actualWidth = label.ActualWidth;
                            if (actualWidth > maximumWidth) label.TextHeight *= maximumWidth / actualWidth;
                            var origin = geometry.Origin;
                            var nextX = geometry.PointAt(1, 0);
                            var nextY = geometry.PointAt(0, 1);
                            // The edge vectors from the origin set the text plane and the text
                            // direction, so the label follows the frame's rotation.
                            var dx = new Vector3d(nextX.X - origin.X, nextX.Y - origin.Y, nextX.Z - origin.Z);
                            var dy = new Vector3d(nextY.X - origin.X, nextY.Y - origin.Y, nextY.Z - origin.Z);
                            label.Normal = dx.CrossProduct(dy).GetNormal();
                            label.Direction = dx.GetNormal();
                            label.Attachment = AttachmentPoint.MiddleCenter;
                            label.Location = new Point3d(point.X, point.Y, point.Z);
                            label.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(229, 57, 53);
                            label.BackgroundFill = false;
                            // The label is stored before AddTransient, so a later Clear can still
                            // erase and dispose it if adding fails. Setting owned stops the
                            // finally block from disposing it as well.
                            _labels.Add(label);
                            owned = true;
                            try {
                                if (!TransientManager.CurrentTransientManager.AddTransient(label,
                                        TransientDrawingMode.DirectTopmost, 128, _viewports)) {
                                    throw new InvalidOperationException("CAD拒绝显示临时打印序号。");
                                }
                            } catch (Exception error) {
                                // A refused add is recorded like a failed clear, which blocks all
                                // further drawing.
                                throw RememberCleanupFailure(error);
                            }
                        } finally {
                            if (!owned) label.Dispose();
                        }
                    }
                    _document.Editor.UpdateScreen();
                }
            } catch (Exception error) {
                // Logs the error. If no failure has been recorded yet, it removes any labels
                // already drawn in this pass.
                Logger.Default.Error("显示临时打印序号失败", error);
                if (_cleanupFailure == null) {
                    try {
                        Clear(retryOnClose: false, submit: true);
                    } catch (Exception cleanupError) {
                        Logger.Default.Error("清除临时打印序号失败", cleanupError);
                    }
                }
            } finally {
                _refreshing = false;
            }
        }

        private InvalidOperationException CleanupError() {
            return new InvalidOperationException(
                "未能确认临时打印序号已清除，已停止打印、预览或拆图。请关闭当前窗口后重试。", _cleanupFailure);
        }

        /// <summary>
        /// Keeps only the first error, hides the labels and drops any queued redraw before building
        /// the exception.
        /// </summary>
        private InvalidOperationException RememberCleanupFailure(Exception error) {
            if (_cleanupFailure == null) _cleanupFailure = error;
            _visible = false;
            CancelPending();
            return CleanupError();
        }

        /// <summary>
        /// Erases the newest label first and removes each one from the list only after AutoCAD
        /// accepts the erase, so labels that were not erased stay for a retry. retryOnClose lets
        /// Dispose try after a failure, and submit controls the screen update.
        /// </summary>
        private void Clear(bool retryOnClose, bool submit) {
            if (_cleanupFailure != null && !retryOnClose) throw CleanupError();
            // A recorded failure counts as a display, so the screen is still refreshed after a
            // retry even if the list is empty.
            var hadDisplay = _labels.Count != 0 || _cleanupFailure != null;
            try {
                for (var i = _labels.Count - 1; i >= 0; i--) {
                    var label = _labels[i];
                    if (!TransientManager.CurrentTransientManager.EraseTransient(label, _viewports)) {
                        throw new InvalidOperationException("CAD拒绝清除临时打印序号。");
                    }
                    _labels.RemoveAt(i);
                    label.Dispose();
                }
                if (submit && hadDisplay && Application.DocumentManager.MdiActiveDocument == _document) {
                    _document.Editor.UpdateScreen();
                }
            } catch (Exception error) {
                throw RememberCleanupFailure(error);
            }
        }

        public void Dispose() {
            Dispose(submit: true);
        }

        /// <summary>
        /// Clear runs before _disposed is set. If Clear throws, the handlers stay hooked and a
        /// later Dispose tries again.
        /// </summary>
        private void Dispose(bool submit) {
            if (_disposed) return;
            _visible = false;
            CancelPending();
            Clear(retryOnClose: true, submit: submit);
            _disposed = true;
            Application.DocumentManager.DocumentActivated -= OnDocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated -= OnDocumentLeaving;
            Application.DocumentManager.DocumentToBeDestroyed -= OnDocumentDestroyed;
            Application.SystemVariableChanged -= OnSystemVariableChanged;
            _document.CommandEnded -= OnCommandEnded;
            _document.CommandCancelled -= OnCommandEnded;
            _document.CommandFailed -= OnCommandEnded;
            _frames = new List<Core.Entity.FrameBlock>();
        }
    }
}

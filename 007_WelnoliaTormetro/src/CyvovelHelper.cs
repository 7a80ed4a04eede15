/*
 * Bridges plugin code to the host drawing application. It writes prefixed messages to the active
 * document's command line and to the log, reads and writes printer file paths on a preferences
 * object, and runs commands either queued or blocking until they end. A hidden control created by
 * CreateUiInvoker is the shared state that lets worker threads marshal work to the UI thread.
 * Until that control exists, NeedInvoke is false and every call runs on the caller's thread.
 * SendCommand pairs a CommandSender with the document's CommandEnded event to turn an asynchronous
 * command into a blocking call.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views.Properties;
using CyvovelApp = EvnoTec.ZaldeLix.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    internal static partial class CyvovelHelper
    {
        private static void WriteMessage(string message, params object[] args)
        {
            // When called off the UI thread, the same method is re-entered on it through Invoke,
            // so the editor is only touched from the thread that owns the control.
            if (NeedInvoke)
            {
                Invoke(delegate { WriteMessage(message, args); });
                return;
            }

            // Each link of the chain is checked because there may be no document open; in that
            // case nothing is shown, and the branches below log which link was missing.
            if (CyvovelApp.DocumentManager != null &&
                      CyvovelApp.DocumentManager.MdiActiveDocument != null &&
                      CyvovelApp.DocumentManager.MdiActiveDocument.Editor != null)
            {
                // The resource prefix, a full-width colon and the message are joined first, and
                // then the editor formats the whole string with args, so braces in the prefix
                // would also count as placeholders. Example: message "Saved {0}" with args "a"
                // prints the prefix, the colon, "Saved a", a space and a line break.
                CyvovelApp.DocumentManager.MdiActiveDocument.Editor
                    .WriteMessage(string.Format("{0}：{1} \r\n", Resources.main_menu_name, message), args);
            }
            else
            {
                if (CyvovelApp.DocumentManager == null)
                {
                    Logger.Default.DebugFormat("DocumentManager is null");
                }
                else if (CyvovelApp.DocumentManager.MdiActiveDocument == null)
                {
                    Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument is null");
                }
                else if (CyvovelApp.DocumentManager.MdiActiveDocument.Editor == null)
                {
                    Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument.Editor is null");
                }
                else
                {
                    // Reached only if all three links became non-null between the first check and
                    // this one.
                    Logger.Default.DebugFormat("见鬼了");
                }
            }
        }

        public static void WriteDebugMessage(string message, params object[] args)
        {
            // The message goes through the logger's formatting and again through the editor's, so
            // the same args must fit both.
            Logger.Default.DebugFormat(message, args);
            WriteMessage(message, args);
        }

        public static void WriteInfoMessage(string message, params object[] args)
        {
            Logger.Default.InfoFormat(message, args);
            WriteMessage(message, args);
        }

        public static string GetPrinterConfigPath(dynamic acadPreferences)
        {
            // Resolved at run time through dynamic binding, so an object without a Files member
            // holding this property raises a binder exception here rather than at compile time.
            return acadPreferences.Files.PrinterConfigPath;
        }

        public static string GetPrinterDescPath(dynamic acadPreferences)
        {
            return acadPreferences.Files.PrinterDescPath;
        }

        public static string GetPrinterStyleSheetPath(dynamic acadPreferences)
        {
            return acadPreferences.Files.PrinterStyleSheetPath;
        }

        public static void SetPrinterConfigPath(dynamic acadPreferences, string value)
        {
            acadPreferences.Files.PrinterConfigPath = value;
        }

        public static void SetPrinterDescPath(dynamic acadPreferences, string value)
        {
            acadPreferences.Files.PrinterDescPath = value;
        }

        public static void SetPrinterStyleSheetPath(dynamic acadPreferences, string value)
        {
            acadPreferences.Files.PrinterStyleSheetPath = value;
        }

        public static void ExcuteCommand(string command)
        {
            if (NeedInvoke)
            {
                Invoke(delegate { ExcuteCommand(command); });
                return;
            }

            // This check runs on the UI thread. When the call was marshalled, the exception is
            // caught and logged inside Invoke's wrapper instead of reaching the original caller.
            if (CyvovelApp.DocumentManager == null ||
                CyvovelApp.DocumentManager.MdiActiveDocument == null)
                throw new InvalidOperationException("未打开任何文档");

            // Queues the text with one trailing space appended and returns without waiting for the
            // command to run, unlike SendCommand.
            CyvovelApp.DocumentManager.MdiActiveDocument.SendStringToExecute(
                string.Format("{0} ", command), true, false, true);
        }

        public static void SendCommand(string command)
        {
            // Blocks until CommandEnded reports a matching name; the using block then closes the
            // wait handle, so each sender serves a single command.
            using (var sender = new CommandSender(command))
            {
                sender.ExecCommand();
            }
        }

        #region ui执行

        /// <summary>
        /// Null until CreateUiInvoker runs; the thread that created it is the one Invoke and
        /// BeginInvoke marshal to.
        /// </summary>
        private static Control InvokeControl { get; set; }

        public static bool NeedInvoke
        {
            get
            {
                if (InvokeControl == null)
                {
                    return false;
                }

                // InvokeRequired is true when the caller's thread is not the one that created the
                // control's handle.
                return InvokeControl.InvokeRequired;
            }
        }

        /// <summary>
        /// 委托到UI线程执行
        /// </summary>
        /// <param name="callback"></param>
        public static void Invoke(Action callback)
        {
            if (!NeedInvoke)
            {
                callback();
                return;
            }

            // Synchronous: the caller waits for the callback. Exceptions inside it are logged and
            // uploaded, not rethrown, so the caller cannot see a failure.
            InvokeControl.Invoke((Action)(() =>
            {
                try
                {
                    callback();
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("委托到UI线程执行方法发生异常", ex);
                    new ExceptionAnalyticsItem(ex).UploadAsync();
                }
            }));
        }

        public static void BeginInvoke(Action callback)
        {
            try
            {
                // Asynchronous: this returns at once. If CreateUiInvoker has not run,
                // InvokeControl is null and the throw lands in the outer catch, which only logs
                // it, so the callback never runs.
                InvokeControl.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("委托到UI线程执行方法发生异常1", ex);
                        new ExceptionAnalyticsItem(ex).UploadAsync();
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Default.Error("委托到UI线程执行方法发生异常2", ex);
            }
        }

        public static void CreateUiInvoker()
        {
            // Must run on the UI thread: CreateControl creates the handle on the calling thread,
            // and that thread becomes the marshalling target.
            InvokeControl = new Control();
            InvokeControl.CreateControl();
        }
        #endregion

        #region nested

        /// <summary>
        /// Reads the same three paths as the dynamic helpers above, but through property
        /// descriptors, with Files wrapped once at construction.
        /// </summary>
        public class AcadPreferencesWarp : ObjectWarp
        {
            public ObjectWarp Files { get; private set; }

            public string PrinterConfigPath
            {
                get { return Files.GetValue<string>("PrinterConfigPath"); }
                set { Files.SetValue("PrinterConfigPath", value); }
            }

            public string PrinterDescPath
            {
                get { return Files.GetValue<string>("PrinterDescPath"); }
                set { Files.SetValue("PrinterDescPath", value); }
            }

            public string PrinterStyleSheetPath
            {
                get { return Files.GetValue<string>("PrinterStyleSheetPath"); }
                set { Files.SetValue("PrinterStyleSheetPath", value); }
            }

            public AcadPreferencesWarp(object warp)
                : base(warp)
            {
                // The Files property value is fetched by name once here; the path properties above
                // go through this wrapper on every get and set.
                Files = new ObjectWarp(this.GetValue<object>("Files"));
            }
        }

        public class ObjectWarp
        {
            public object Warp { get; private set; }

            /// <summary>
            /// Taken once in the constructor, so members of Warp are looked up by name in this
            /// cached set.
            /// </summary>
            private PropertyDescriptorCollection _properties;

            public ObjectWarp(object warp)
            {
                Warp = warp;
                _properties = TypeDescriptor.GetProperties(Warp);
            }

            public TValue GetValue<TValue>(string propertyName)
            {
                // The collection's name lookup is case-sensitive and yields null for an unknown
                // name, so a misspelled property throws NullReferenceException here; a value of
                // another type throws InvalidCastException.
                return (TValue)_properties[propertyName].GetValue(Warp);
            }

            public void SetValue<TValue>(string propertyName, TValue value)
            {
                _properties[propertyName].SetValue(Warp, value);
            }
        }

        private partial class CommandSender : IDisposable
        {
            /// <summary>
            /// Manual reset: once a matching end event sets it, it stays signaled, which is another
            /// reason a sender is used only once.
            /// </summary>
            System.Threading.EventWaitHandle _waitHandle;
            /// <summary>
            /// Null is replaced by an empty string so the matcher can call Trim and ToUpper on it
            /// without a null check.
            /// </summary>
            string _currentCommand = string.Empty;

            public CommandSender(string command)
            {
                _currentCommand = command ?? string.Empty;
                _waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
            }

            #region IDisposable 成员

            public void Dispose()
            {
                if (_waitHandle != null)
                    _waitHandle.Close();
            }

            #endregion

            /// <summary>
            /// Sends the command through the host's COM application and blocks until the
            /// document reports that command ended.
            /// </summary>
            public void ExecCommand()
            {
                var document = CyvovelApp.DocumentManager.MdiActiveDocument;
                EvnoTec.ZaldeLix.ApplicationServices.CommandEventHandler ended = (sender, e) => AcadApplication_EndCommand(e.GlobalCommandName);
                // Subscribed before sending so that a command which ends quickly still signals the
                // handle.
                document.CommandEnded += ended;
                try
                {
                    ((ZWCAD.CyvovelApplication)CyvovelApp.CyvovelApplication).ActiveDocument.SendCommand(_currentCommand + "\n");
                    // No timeout: if no CommandEnded event matches, this call waits indefinitely.
                    _waitHandle.WaitOne();
                }
                finally
                {
                    // Detached in finally so the document holds no handler after the wait or after
                    // a failed send.
                    document.CommandEnded -= ended;
                }
            }

            private void AcadApplication_EndCommand(string commandName)
            {
                Logger.Default.Info("CyvovelApplication_EndCommand:" + commandName);

                // Events without a name are ignored and leave the wait in place.
                if (commandName == null)
                    return;

                try
                {
                    // Matches when the trimmed names are equal ignoring case, or when the
                    // upper-cased command text starts with the event name followed by a newline,
                    // carriage return, tab or space. Example: command "-PLOT Y Model" with event
                    // "-plot" gives "-PLOT Y MODEL", which starts with "-PLOT ", so the handle is
                    // set; event "LINE" does not match.
                    if (string.Equals(commandName.Trim(), _currentCommand.Trim(), StringComparison.OrdinalIgnoreCase)
                        || _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\n")
                        || _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\r")
                        || _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\t")
                        || _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + " "))
                    {
                        _waitHandle.Set();
                    }
                }
                catch (Exception ex)
                {
                    // Matching errors are only logged, so the waiting thread keeps waiting.
                    Logger.Default.Error("CyvovelApplication_EndCommand error:" + _currentCommand, ex);
                }
            }
        }
        #endregion
    }
}

/*
 * Connects the plug-in to the AutoCAD host. It writes prefixed messages to the active document's
 * command line and to the log, reads and writes the host's printer directory settings, queues
 * command strings on the active document, and runs work on a UI thread. The output and command
 * methods first check NeedInvoke and re-enter themselves through Invoke when called off the
 * invoker's thread, so CreateUiInvoker must run on the UI thread before any call can be marshaled.
 * The printer path accessors try late-bound preferences first, then the typed interop interface,
 * then the native environment calls, whose module is chosen by the host's major version.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Exception = System.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Welnolia.Tormetro
{
    internal static partial class ACadHelper
    {
        /// <summary>
        /// Each native entry point is declared twice, once against acad.exe and once against
        /// accore.dll; GetEnv and SetEnv pick a pair using Ver.
        /// </summary>
        [DllImport("acad.exe", CharSet = CharSet.Unicode, EntryPoint = "acedGetEnv", CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedGetEnv12(string var, StringBuilder val);
        [DllImport("accore.dll", CharSet = CharSet.Unicode, EntryPoint = "acedGetEnv", CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedGetEnv13(string var, StringBuilder val);

        [DllImport("acad.exe", CharSet = CharSet.Unicode, EntryPoint = "acedSetEnv", CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedSetEnv12(string var, string val);
        [DllImport("accore.dll", CharSet = CharSet.Unicode, EntryPoint = "acedSetEnv", CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedSetEnv13(string var, string val);

        /// <summary>
        /// Read once when the class is initialized; a major version of 18 or lower routes native
        /// calls to acad.exe, and anything later routes them to accore.dll.
        /// </summary>
        private static int Ver = Application.Version.Major;

        /// <summary>
        /// Reflection-based wrapper over a preferences object that exposes the three printer
        /// directory properties of its Files child through a second ObjectWarp.
        /// </summary>
        public class AcadPreferencesWarp : ObjectWarp
        {
            public ObjectWarp Files { get; private set; }
            public string PrinterConfigPath
            {
                get
                {
                    return Files.GetValue<string>("PrinterConfigPath");
                }
                set
                {
                    Files.SetValue("PrinterConfigPath", value);
                }
            }
            public string PrinterDescPath
            {
                get
                {
                    return Files.GetValue<string>("PrinterDescPath");
                }
                set
                {
                    Files.SetValue("PrinterDescPath", value);
                }
            }
            public string PrinterStyleSheetPath
            {
                get
                {
                    return Files.GetValue<string>("PrinterStyleSheetPath");
                }
                set
                {
                    Files.SetValue("PrinterStyleSheetPath", value);
                }
            }
            /// <summary>
            /// The Files wrapper is built eagerly, so the wrapped object must expose a Files
            /// property at construction time or the lookup fails here.
            /// </summary>
            public AcadPreferencesWarp(object warp) : base(warp)
            {
                Files = new ObjectWarp(GetValue<object>("Files"));
            }
        }
        /// <summary>
        /// Gives get and set access by name to any object's properties through TypeDescriptor.
        /// </summary>
        public class ObjectWarp
        {
            public object Warp { get; private set; }
            private PropertyDescriptorCollection _properties;
            public ObjectWarp(object warp)
            {
                Warp = warp;
                // Descriptors are captured once here, and GetValue and SetValue only index this
                // cached collection; it yields null for an unknown name, so a misspelled property
                // surfaces as a NullReferenceException.
                _properties = TypeDescriptor.GetProperties(Warp);
            }

            public TValue GetValue<TValue>(string propertyName)
            {
                // The result is cast straight to TValue, so a property of another type throws
                // InvalidCastException.
                return (TValue)_properties[propertyName].GetValue(Warp);
            }
            public void SetValue<TValue>(string propertyName, TValue value)
            {
                _properties[propertyName].SetValue(Warp, value);
            }
        }
        /// <summary>
        /// Shared sink for WriteDebugMessage and WriteInfoMessage; when called off the invoker
        /// thread it re-enters itself through Invoke, so the editor is only touched on that thread.
        /// </summary>
        private static void WriteMessage(string message, params object[] args)
        {
            if (NeedInvoke)
            {
                Invoke(() => { WriteMessage(message, args); });
            }
            else
            {
                // When any link in the document, active document and editor chain is missing,
                // nothing is shown, and the branches below log which link was null.
                if (Application.DocumentManager != null && Application.DocumentManager.MdiActiveDocument != null &&
                    Application.DocumentManager.MdiActiveDocument.Editor != null)
                {
                    // Args are formatted by Editor.WriteMessage, so braces in message act as
                    // placeholders; the text gets the menu name resource and a full-width colon in
                    // front and a line break at the end.
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        Views.Properties.Resources.main_menu_name + "：" + message + " \r\n", args);
                }
                else if (Application.DocumentManager == null)
                {
                    Core.Common.Logger.Default.DebugFormat("DocumentManager is null");
                }
                else if (Application.DocumentManager.MdiActiveDocument == null)
                {
                    Core.Common.Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument is null");
                }
                else if (Application.DocumentManager.MdiActiveDocument.Editor == null)
                {
                    Core.Common.Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument.Editor is null");
                }
                else
                {
                    Core.Common.Logger.Default.DebugFormat("见鬼了");
                }
            }
        }

        /// <summary>
        /// Logs at debug level, then echoes to the command line using the same format and args.
        /// </summary>
        public static void WriteDebugMessage(string message, params object[] args)
        {
            Core.Common.Logger.Default.DebugFormat(message, args);
            WriteMessage(message, args);
        }
        public static void WriteInfoMessage(string message, params object[] args)
        {
            Core.Common.Logger.Default.InfoFormat(message, args);
            WriteMessage(message, args);
        }

        /// <summary>
        /// Fills a fixed-capacity buffer through the version-selected native call; the native
        /// status code is ignored, and the result is whatever text the call left in the buffer.
        /// </summary>
        public static string GetEnv(string var)
        {
            var res = new StringBuilder(16536);
            if (Ver <= 18)
            {
                acedGetEnv12(var, res);
            }
            else
            {
                acedGetEnv13(var, res);
            }
            return res.ToString();
        }
        /// <summary>
        /// Uses the same version switch as GetEnv; the native status is not passed back to the
        /// caller.
        /// </summary>
        public static void SetEnv(string var, string val)
        {
            if (Ver <= 18)
            {
                acedSetEnv12(var, val);
            }
            else
            {
                acedSetEnv13(var, val);
            }
        }
        /// <summary>
        /// Tries three routes in order: dynamic late-bound access, a cast to the typed interop
        /// preferences, then the PrinterConfigDir environment value. Any exception moves on to the
        /// next route, and only a failure in the last one reaches the caller.
        /// </summary>
        public static string GetPrinterConfigPath(dynamic acadPreferences)
        {
            try
            {
                return acadPreferences.Files.PrinterConfigPath;
            }
            catch
            {
                try
                {
                    return ((Autodesk.AutoCAD.Interop.AcadPreferences)acadPreferences).Files.PrinterConfigPath;
                }
                catch
                {
                    return GetEnv("PrinterConfigDir");
                }
            }
        }
        /// <summary>
        /// Same three-step fallback as GetPrinterConfigPath, ending at PrinterDescDir.
        /// </summary>
        public static string GetPrinterDescPath(dynamic acadPreferences)
        {
            try
            {
                return acadPreferences.Files.PrinterDescPath;
            }
            catch
            {
                try
                {
                    return ((Autodesk.AutoCAD.Interop.AcadPreferences)acadPreferences).Files.PrinterDescPath;
                }
                catch
                {
                    return GetEnv("PrinterDescDir");
                }
            }
        }

        /// <summary>
        /// Same three-step fallback, ending at PrinterStyleSheetDir.
        /// </summary>
        public static string GetPrinterStyleSheetPath(dynamic acadPreferences)
        {
            try
            {
                return acadPreferences.Files.PrinterStyleSheetPath;
            }
            catch
            {
                try
                {
                    return ((Autodesk.AutoCAD.Interop.AcadPreferences)acadPreferences).Files.PrinterStyleSheetPath;
                }
                catch
                {
                    return GetEnv("PrinterStyleSheetDir");
                }
            }
        }

        /// <summary>
        /// Writes through the same three routes as the getters. The first route that does not throw
        /// wins, so the value may end up in the environment setting rather than in the preferences
        /// object.
        /// </summary>
        public static void SetPrinterConfigPath(dynamic acadPreferences, string value)
        {
            try
            {
                acadPreferences.Files.PrinterConfigPath = value;
            }
            catch
            {
                try
                {
                    ((Autodesk.AutoCAD.Interop.AcadPreferences)acadPreferences).Files.PrinterConfigPath = value;
                }
                catch
                {
                    SetEnv("PrinterConfigDir", value);
                }
            }
        }
        /// <summary>
        /// Same write fallback, ending at PrinterDescDir.
        /// </summary>
        public static void SetPrinterDescPath(dynamic acadPreferences, string value)
        {
            try
            {
                acadPreferences.Files.PrinterDescPath = value;
            }
            catch
            {
                try
                {
                    ((Autodesk.AutoCAD.Interop.AcadPreferences)acadPreferences).Files.PrinterDescPath = value;
                }
                catch
                {
                    SetEnv("PrinterDescDir", value);
                }
            }
        }

        /// <summary>
        /// Same write fallback, ending at PrinterStyleSheetDir.
        /// </summary>
        public static void SetPrinterStyleSheetPath(dynamic acadPreferences, string value)
        {
            try
            {
                acadPreferences.Files.PrinterStyleSheetPath = value;
            }
            catch
            {
                try
                {
                    ((Autodesk.AutoCAD.Interop.AcadPreferences)acadPreferences).Files.PrinterStyleSheetPath = value;
                }
                catch
                {
                    SetEnv("PrinterStyleSheetDir", value);
                }
            }
        }

        /// <summary>
        /// Queues the command on the active document instead of running it inline, so this method
        /// returns before the command has run.
        /// </summary>
        public static void ExcuteCommand(string command)
        {
            if (NeedInvoke)
            {
                Invoke(() => { ExcuteCommand(command); });
            }
            else
            {
                if (Application.DocumentManager == null ||
                    Application.DocumentManager.MdiActiveDocument == null)
                {
                    // When reached through Invoke from another thread, this exception is logged
                    // and uploaded by Invoke's wrapper and does not reach the original caller.
                    throw new InvalidOperationException("未打开任何文档");
                }
                // The trailing space submits the command like Enter; the flags activate the
                // document, leave inactive documents alone and echo the command.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute(command + " ", true, false, true);
            }
        }
        /// <summary>
        /// The using block closes the sender's wait handle once ExecCommand returns or throws.
        /// </summary>
        public static void SendCommand(string command)
        {
            using (CommandSender cs = new CommandSender(command))
            {
                cs.ExecCommand();
            }
        }

        /// <summary>
        /// 等待命令执行类
        /// </summary>
        private partial class CommandSender : IDisposable
        {
            /// <summary>
            /// Manual-reset and created unsignaled, so once set it stays signaled for every waiter
            /// until it is closed.
            /// </summary>
            private EventWaitHandle _waitHandle;
            private string _currentCommand = string.Empty;

            public CommandSender(string command)
            {
                // Null is stored as empty so the Trim calls in the end-command handler cannot
                // throw.
                _currentCommand = command ?? string.Empty;
                _waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            }

            public void Dispose()
            {
                if (_waitHandle != null)
                {
                    _waitHandle.Close();
                }
            }

            /// <summary>
            /// Signals the wait handle when the ended command is the one that was sent. That means
            /// either an exact case-insensitive match after trimming, or sent text that starts with
            /// the command name followed by a newline, carriage return, tab or space. For example,
            /// sent text "plot\nyes" matches an ended command named PLOT.
            /// </summary>
            private void AcadApplication_EndCommand(string commandName)
            {
                Core.Common.Logger.Default.Info("AcadApplication_EndCommand:" + commandName);
                if (commandName == null)
                {
                    // A null name is ignored and leaves the handle unset.
                    return;
                }
                try
                {
                    if (string.Equals(commandName.Trim(),
                            _currentCommand.Trim(),
                            StringComparison.OrdinalIgnoreCase) ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\n") ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\r") ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\t") ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + " "))
                    {
                        _waitHandle.Set();
                    }
                }
                catch (System.Exception e)
                {
                    // Failures, including Set on a handle that is already closed, are logged and
                    // not rethrown.
                    Core.Common.Logger.Default.Error("AcadApplication_EndCommand error:" + _currentCommand, e);
                }
            }
        }

        /// <summary>
        /// Set only by CreateUiInvoker; until then NeedInvoke is false, and Invoke and the
        /// self-dispatching helpers run work on the calling thread.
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
                return InvokeControl.InvokeRequired;
            }
        }
        /// <summary>
        /// Runs callback synchronously on the invoker thread. When marshaling, the call blocks
        /// until the callback finishes, and its exceptions are logged and uploaded instead of
        /// reaching the caller. When already on that thread, or when there is no invoker, the
        /// callback runs unwrapped and its exceptions propagate.
        /// </summary>
        public static void Invoke(Action callback)
        {
            void CallbackWarping()
            {
                try
                {
                    callback.Invoke();
                }
                catch (Exception e)
                {
                    Core.Common.Logger.Default.Error("委托到UI线程执行方法发生异常", e);
                    new ExceptionAnalyticsItem(e).UploadAsync();
                }
            }

            if (NeedInvoke)
            {
                InvokeControl.Invoke(new Action(CallbackWarping));
            }
            else
            {
                callback.Invoke();
            }
        }
        /// <summary>
        /// Posts callback to the invoker thread and returns without waiting, even when already on
        /// that thread. Exceptions from the callback are logged and uploaded there, while failures
        /// to post are only logged.
        /// </summary>
        public static void BeginInvoke(Action callback)
        {
            void CallbackWarping()
            {
                try
                {
                    callback.Invoke();
                }
                catch (Exception e)
                {
                    Core.Common.Logger.Default.Error("委托到UI线程执行方法发生异常1", e);
                    new ExceptionAnalyticsItem(e).UploadAsync();
                }
            }
            try
            {
                InvokeControl.BeginInvoke(new Action(CallbackWarping));
            }
            catch (System.Exception ex2)
            {
                Core.Common.Logger.Default.Error("委托到UI线程执行方法发生异常2", ex2);
            }
        }
        /// <summary>
        /// Must run on the UI thread, because the control belongs to the thread that creates it and
        /// InvokeRequired later compares against that thread; calling it again replaces the earlier
        /// control.
        /// </summary>
        public static void CreateUiInvoker()
        {
            InvokeControl = new Control();
            InvokeControl.CreateControl();
        }
    }
}

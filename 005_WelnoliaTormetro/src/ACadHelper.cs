/*
 * Gives the plugin a set of AutoCAD helpers: editor messages that are also logged, reading and
 * writing AutoCAD environment settings through native acedGetEnv/acedSetEnv, getting and setting
 * the three printer folders in the preferences, and sending commands to the active document. Work
 * that touches the editor or the document is first moved to the UI thread through a hidden
 * WinForms control, so CreateUiInvoker must run on that thread before NeedInvoke can ever report
 * true. The printer path methods try three routes in turn: property lookup through TypeDescriptor,
 * then the interop AcadPreferences type, then the environment variable for the same setting.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.DotNetPart.Delegates;
using Welnolia.Tormetro.Views.Properties;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    internal static partial class ACadHelper
    {
        /// <summary>
        /// Each native entry point is declared twice, once in acad.exe and once in accore.dll; the
        /// runtime loads the library only on the first call, so only the pair that Ver selects is
        /// ever bound.
        /// </summary>
        [DllImport("acad.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "acedGetEnv")]
        private static extern int acedGetEnv12(string var, StringBuilder val);

        [DllImport("accore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "acedGetEnv")]
        private static extern int acedGetEnv13(string var, StringBuilder val);

        [DllImport("acad.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "acedSetEnv")]
        private static extern int acedSetEnv12(string var, string val);

        [DllImport("accore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "acedSetEnv")]
        private static extern int acedSetEnv13(string var, string val);

        /// <summary>
        /// Major version of the running AutoCAD, read once when the class is initialised; 18 and
        /// below use the acad.exe imports, and anything higher uses accore.dll.
        /// </summary>
        private static int Ver = Application.Version.Major;

        private static void WriteMessage(string message, params object[] args)
        {
            // When called from a worker thread, the method re-enters itself on the UI thread and
            // returns, so the editor is only touched on that thread.
            if (NeedInvoke)
            {
                Invoke(() => { WriteMessage(message, args); });
                return;
            }
            if (Application.DocumentManager != null && Application.DocumentManager.MdiActiveDocument != null &&
                Application.DocumentManager.MdiActiveDocument.Editor != null)
            {
                // The message and args go to the editor as a format string, prefixed with the menu
                // name and a full-width colon and ended with a space and CRLF, so ("saved {0}", 3)
                // prints the prefix followed by "saved 3".
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"{Resources.main_menu_name}：{message} \r\n", args);
            }
            else
            {
                // With no editor to write to, the message is dropped and only the first null link
                // in the chain is logged.
                if (Application.DocumentManager == null)
                {
                    Logger.Default.DebugFormat("DocumentManager is null");
                    return;
                }
                if (Application.DocumentManager.MdiActiveDocument == null)
                {
                    Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument is null");
                    return;
                }
                if (Application.DocumentManager.MdiActiveDocument.Editor == null)
                {
                    Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument.Editor is null");
                    return;
                }
                Logger.Default.DebugFormat("见鬼了");
            }
        }

        /// <summary>
        /// Logs at debug level and then also shows the text on the command line; WriteInfoMessage
        /// does the same at info level.
        /// </summary>
        public static void WriteDebugMessage(string message, params object[] args)
        {
            Logger.Default.DebugFormat(message, args);

            WriteMessage(message, args);
        }

        public static void WriteInfoMessage(string message, params object[] args)
        {
            Logger.Default.InfoFormat(message, args);
            WriteMessage(message, args);
        }

        public static string GetEnv(string var)
        {
            // Buffer of 16536 characters that the native call fills; the return code is not
            // checked, so the result is whatever text the buffer holds afterwards.
            var sb = new StringBuilder(16536);

            if (Ver <= 18)
            {
                acedGetEnv12(var, sb);
            }
            else
            {
                acedGetEnv13(var, sb);
            }
            return sb.ToString();
        }

        public static void SetEnv(string var, string val)
        {
            // Same version split as GetEnv; the native result is ignored, so a failed write raises
            // nothing.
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
        /// Reaches the preferences object by property name through TypeDescriptor rather than
        /// through the interop type, and exposes the three printer folders from its Files
        /// sub-object.
        /// </summary>
        public class AcadPreferencesWarp : ObjectWarp
        {
            #region Properties

            public ObjectWarp Files { get; private set; }

            /// <summary>
            /// Gets or sets value of the PrinterConfigDir setting.
            /// </summary>
            public string PrinterConfigPath
            {
                get { return Files.GetValue<string>("PrinterConfigPath"); }
                set { Files.SetValue<string>("PrinterConfigPath", value); }
            }

            /// <summary>
            /// Gets or sets value of the PrinterDescriptionDir setting.
            /// </summary>
            public string PrinterDescPath
            {
                get { return Files.GetValue<string>("PrinterDescPath"); }
                set { Files.SetValue<string>("PrinterDescPath", value); }
            }

            /// <summary>
            /// Gets or sets value of the PrinterStyleSheetDir setting.
            /// </summary>
            public string PrinterStyleSheetPath
            {
                get { return Files.GetValue<string>("PrinterStyleSheetPath"); }
                set { Files.SetValue<string>("PrinterStyleSheetPath", value); }
            }

            #endregion
            #region Constructor


            public AcadPreferencesWarp(object warp) : base(warp)
            {
                // Throws if the wrapped object has no property named Files; the printer path
                // methods catch that and fall back to their next route.
                Files = new ObjectWarp(GetValue<object>("Files"));
            }

            #endregion

        }
        /// <summary>
        /// Returns the printer configuration folder from the first of three routes that does not
        /// throw: the descriptor wrapper, a cast to the interop AcadPreferences, then the
        /// PrinterConfigDir environment variable. The description and style sheet getters and all
        /// three setters follow the same order with their own names.
        /// </summary>
        public static string GetPrinterConfigPath(object acadPreferences)
        {
            try
            {
                var wapper = new AcadPreferencesWarp(acadPreferences);
                return wapper.PrinterConfigPath;
            }
            catch
            {
                try
                {
                    var preferences = (AcadPreferences)acadPreferences;
                    return preferences.Files.PrinterConfigPath;
                }
                catch
                {
                    // Last resort reads the same setting directly from the AutoCAD environment, so
                    // an object that neither preference route can read still yields the
                    // environment value.
                    return GetEnv("PrinterConfigDir");
                }
            }
        }

        /// <summary>
        /// Reads and writes properties of any object by name, using the property descriptors
        /// captured when it is constructed.
        /// </summary>
        public class ObjectWarp
        {
            #region Fields

            private readonly System.ComponentModel.PropertyDescriptorCollection _properties;

            #endregion

            #region Properties

            public object Warp { get; private set; }

            #endregion

            #region Constructor

            public ObjectWarp(object warp)
            {
                Warp = warp;
                _properties = System.ComponentModel.TypeDescriptor.GetProperties(Warp);
            }

            #endregion

            #region Methods

            public TValue GetValue<TValue>(string propertyName)
            {
                // The descriptor collection returns null for an unknown name, so a missing
                // property raises NullReferenceException and a value of another type raises
                // InvalidCastException; callers rely on these exceptions to switch routes.
                return (TValue)_properties[propertyName].GetValue(Warp);
            }

            public void SetValue<TValue>(string propertyName, TValue value)
            {
                // A missing property name throws NullReferenceException here, the same way as in
                // GetValue.
                _properties[propertyName].SetValue(Warp, value);
            }

            #endregion
        }
        public static string GetPrinterDescPath(object acadPreferences)
        {
            try
            {
                var wapper = new AcadPreferencesWarp(acadPreferences);
                return wapper.PrinterDescPath;
            }
            catch
            {
                try
                {
                    var preferences = (AcadPreferences)acadPreferences;
                    return preferences.Files.PrinterDescPath;
                }
                catch
                {
                    return GetEnv("PrinterDescDir");
                }
            }
        }

        public static string GetPrinterStyleSheetPath(object acadPreferences)
        {
            try
            {
                var wapper = new AcadPreferencesWarp(acadPreferences);
                return wapper.PrinterStyleSheetPath;
            }
            catch
            {
                try
                {
                    var preferences = (AcadPreferences)acadPreferences;
                    return preferences.Files.PrinterStyleSheetPath;
                }
                catch
                {
                    return GetEnv("PrinterStyleSheetDir");
                }
            }
        }

        /// <summary>
        /// Setter counterpart of GetPrinterConfigPath: only the first route that does not throw
        /// performs the write, and the environment variable is written only when both preference
        /// routes fail.
        /// </summary>
        public static void SetPrinterConfigPath(object acadPreferences, string value)
        {
            try
            {
                var wapper = new AcadPreferencesWarp(acadPreferences);
                wapper.PrinterConfigPath = value;
            }
            catch
            {
                try
                {
                    var preferences = (AcadPreferences)acadPreferences;
                    preferences.Files.PrinterConfigPath = value;
                }
                catch
                {
                    SetEnv("PrinterConfigDir", value);
                }
            }

        }

        public static void SetPrinterDescPath(object acadPreferences, string value)
        {
            try
            {
                var wapper = new AcadPreferencesWarp(acadPreferences);
                wapper.PrinterDescPath = value;
            }
            catch
            {
                try
                {
                    var preferences = (AcadPreferences)acadPreferences;
                    preferences.Files.PrinterDescPath = value;
                }
                catch
                {
                    SetEnv("PrinterDescDir", value);
                }
            }

        }

        public static void SetPrinterStyleSheetPath(object acadPreferences, string value)
        {
            try
            {
                var wapper = new AcadPreferencesWarp(acadPreferences);
                wapper.PrinterStyleSheetPath = value;
            }
            catch
            {
                try
                {
                    var preferences = (AcadPreferences)acadPreferences;
                    preferences.Files.PrinterStyleSheetPath = value;
                }
                catch
                {
                    SetEnv("PrinterStyleSheetDir", value);
                }
            }

        }

        /// <summary>
        /// Moves to the UI thread and then queues the command on the active document; it returns
        /// before the command runs, because SendStringToExecute only queues the text.
        /// </summary>
        public static void ExcuteCommand(string command)
        {
            if (NeedInvoke)
            {
                Invoke(() =>
                {
                    ExcuteCommand(command);
                });
                return;
            }

            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager == null ||
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument == null)
            {
                // Without an active document there is nowhere to send the command, so this throws
                // rather than dropping it.
                throw new InvalidOperationException("未打开任何文档");
            }


            // The trailing space acts as Enter on the command line; the flags activate the
            // document, do not wrap up an inactive one, and echo the command.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.SendStringToExecute(
                $"{command} ", true, false, true);
        }

        /// <summary>
        /// Sends the command through a CommandSender and disposes it afterwards, which closes its
        /// wait handle.
        /// </summary>
        public static void SendCommand(string command)
        {
            using (var sender = new CommandSender(command) { })
            {
                sender.ExecCommand();
            }
        }

        private partial class CommandSender : IDisposable
        {
            #region Fields

            /// <summary>
            /// Manual-reset handle, created unsignalled, that the end-command handler sets when the
            /// sent command finishes; once set it stays set.
            /// </summary>
            private System.Threading.EventWaitHandle _waitHandle;
            private string _currentCommand = string.Empty;

            #endregion

            #region Constructors

            public CommandSender(string command)
            {
                // A null command becomes empty so the Trim calls in the end-command handler never
                // run on null.
                _currentCommand = command == null ? string.Empty : command;
                _waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
            }

            #endregion

            #region Protected/Public Overrides

            public void Dispose()
            {
                // Guard keeps Dispose from throwing when the handle is null.
                if (_waitHandle != null)
                {
                    _waitHandle.Close();
                }
            }

            #endregion

            #region Methodss

            /// <summary>
            /// Handles the end of an AutoCAD command and signals the wait handle when that command
            /// is the one this sender sent.
            /// </summary>
            private void AcadApplication_EndCommand(string commandName)
            {
                Logger.Default.Info("AcadApplication_EndCommand:" + commandName);
                if (commandName == null)
                {
                    return;
                }

                try
                {
                    // Matches when the trimmed names are equal ignoring case, or when the sent
                    // text starts with the ended command's name followed by a newline, carriage
                    // return, tab or space. For example, a sent "PLOT\nY" and an ended "plot" give
                    // "PLOT\nY" starting with "PLOT\n", so the handle is set; an ended "PL" does
                    // not match, because "PLOT" does not follow "PL" with a separator.
                    if (string.Equals(commandName.Trim(), _currentCommand.Trim(), StringComparison.OrdinalIgnoreCase) ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\n") ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\r") ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + "\t") ||
                        _currentCommand.Trim().ToUpper().StartsWith(commandName.Trim().ToUpper() + " "))
                    {
                        _waitHandle.Set();
                    }
                }
                catch (Exception ex)
                {
                    // Errors while matching are only logged, and the handle stays unset.
                    Logger.Default.Error("AcadApplication_EndCommand error:" + _currentCommand, ex);
                }
            }

            #endregion
        }
        /// <summary>
        /// Hidden control created on the AutoCAD UI thread; its InvokeRequired tells whether the
        /// current thread is a different one, and its Invoke and BeginInvoke run delegates on that
        /// thread.
        /// </summary>
        private static Control InvokeControl { get; set; }
        /// <summary>
        /// 是否需要切换到AutoCAD UI线程
        /// </summary>
        public static bool NeedInvoke => InvokeControl != null && InvokeControl.InvokeRequired;

        /// <summary>
        /// AutoCAD UI线程执行方法
        /// <example>
        /// <code>
        /// ACadHelper.Invoke(()=>{
        ///    //要执行的方法
        /// });
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="callback">回调方法</param>
        public static void Invoke(DotNetPart.Delegates.Action callback)
        {
            // When there is no control, or the caller is already on the UI thread, the callback
            // runs directly and its exceptions reach the caller.
            if (!NeedInvoke)
            {
                callback();
                return;
            }
            // Wraps the callback so that an exception on the UI thread is logged and reported
            // through analytics instead of surfacing in AutoCAD; Invoke then returns normally.
            void InvokeCallback()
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

            }
            // Invoke blocks the calling thread until the callback has finished on the UI thread.
            InvokeControl.Invoke(
            (DotNetPart.Delegates.Action) InvokeCallback);
        }

        /// <summary>
        /// 异步在AutoCAD UI线程上执行方法
        /// <example>
        ///ACadHelper.BeginInvoke(() =>
        ///{
        ///    //要执行的方法
        ///});
        /// </example>
        /// </summary>
        public static void BeginInvoke(DotNetPart.Delegates.Action callback)
        {
            // Same wrapper as in Invoke, used for the queued callback.
            void BeginInvokeCallback()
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
            }

            // BeginInvoke queues the callback and returns at once, even when already on the UI
            // thread; if the control has not been created, the failure is logged here and the
            // callback never runs.
            try
            {
                InvokeControl.BeginInvoke(
                    (DotNetPart.Delegates.Action) BeginInvokeCallback);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("委托到UI线程执行方法发生异常2", ex);
            }
        }

        /// <summary>
        /// AutoCAD UI线程创建一个Control控件用于在UI线程执行方法
        /// </summary>
        public static void CreateUiInvoker()
        {
            // CreateControl forces the window handle to be made on the current thread, which fixes
            // the thread that InvokeRequired compares against; calling this again replaces the
            // control.
            InvokeControl = new Control();
            InvokeControl.CreateControl();
        }
    }
}

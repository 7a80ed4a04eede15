/*
 * Helpers that walk an exception's InnerException chain. One asks the Windows FormatMessage API
 * for Simplified Chinese system text for the first Win32 error code it finds, and
 * GetOperationErrorMessage turns that text into a user-facing line. The rest read HResult by
 * reflection, find the innermost exception or the first one of a given type, or pick out
 * IOException entries by error code.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Welnolia.Tormetro.Core.Common
{
    internal static class ExceptionHelper
    {
        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW", CharSet = CharSet.Unicode)]
        private static extern uint FormatMessage(uint flags, IntPtr source, uint messageId, uint languageId, StringBuilder buffer,
                                                 int size, IntPtr arguments);

        /// <summary>
        /// Returns text for the first exception, outer first, that yields one, or null when none
        /// does.
        /// </summary>
        internal static string GetSystemChineseMessage(Exception exception)
        {
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                Win32Exception win32Exception = ex as Win32Exception;
                int hresult = ex.GetHResult();
                // A Win32Exception gives its code directly; otherwise an HResult whose upper 16
                // bits are 0x8007 carries a Win32 code in its low 16 bits, e.g. 0x80070005 gives
                // 5.
                if (win32Exception != null || (hresult & -65536) == -2147024896)
                {
                    int errorCode = (win32Exception != null) ? win32Exception.NativeErrorCode : (hresult & 0xFFFF);
                    if (errorCode > 0)
                    {
                        StringBuilder buffer = new StringBuilder(2048);
                        uint length;
                        try
                        {
                            // 4608 is FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS
                            // and 2052 is the zh-CN language id; a return of 0 means no text, and
                            // the loop moves on to the inner exception.
                            length = ExceptionHelper.FormatMessage(4608U, IntPtr.Zero, (uint)errorCode, 2052U, buffer,
                                                                   buffer.Capacity, IntPtr.Zero);
                        }
                        catch (Exception nativeMissing) when (nativeMissing is DllNotFoundException || nativeMissing is EntryPointNotFoundException)
                        {
                            // No kernel32 (Mono on Linux): the runtime's own text for the code.
                            return new Win32Exception(errorCode).Message;
                        }
                        if (length != 0U)
                        {
                            return buffer.ToString().Trim();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gives operation, a full-width colon and the system text; with no system text, it gives
        /// operation plus a fixed note asking the user to check the log or contact technical
        /// support.
        /// </summary>
        internal static string GetOperationErrorMessage(Exception exception, string operation)
        {
            string systemChineseMessage = ExceptionHelper.GetSystemChineseMessage(exception);
            if (!string.IsNullOrEmpty(systemChineseMessage))
            {
                return operation + "：" + systemChineseMessage;
            }
            return operation + "，请查看日志或联系技术支持。";
        }

        /// <summary>
        /// Tries the public HResult property, then a non-public one, so it works where the getter
        /// is not public; returns 0 if neither is found.
        /// </summary>
        public static int GetHResult(this Exception exception)
        {
            PropertyInfo property = typeof(Exception).GetProperty("HResult");
            if (property == null)
            {
                property = typeof(Exception).GetProperty("HResult", BindingFlags.Instance | BindingFlags.NonPublic);
            }
            if (property != null)
            {
                return (int)property.GetValue(exception, null);
            }
            return 0;
        }

        /// <summary>
        /// Recursive: returns the first exception whose type is exactly IOException (subclasses
        /// never match) and whose HResult low 16 bits are 39 or 112, else null.
        /// </summary>
        public static Exception GetDiskFullException(Exception ex)
        {
            if (ex == null)
            {
                return null;
            }
            if (typeof(IOException) == ex.GetType() && ((ex.GetHResult() & (int)ushort.MaxValue) == 39 ||
                                                        (ex.GetHResult() & (int)ushort.MaxValue) == 112))
            {
                return ex;
            }
            return ExceptionHelper.GetDiskFullException(ex.InnerException);
        }

        /// <summary>
        /// Returns the innermost message, or the exception's own message when it has no inner one.
        /// </summary>
        public static string GetInternalMessage(Exception exception)
        {
            if (exception.InnerException == null)
            {
                return exception.Message;
            }
            Exception innerException = exception.InnerException;
            while (innerException.InnerException != null)
            {
                innerException = innerException.InnerException;
            }
            return innerException.Message;
        }

        public static Exception FindMostInnerException(Exception agg)
        {
            Exception innerException = agg;
            while (innerException.InnerException != null)
            {
                innerException = innerException.InnerException;
            }
            return innerException;
        }

        /// <summary>
        /// Returns the first exception in the chain, itself included, that is a TException; null
        /// when none is.
        /// </summary>
        public static TException GetInterException<TException>(this Exception exception) where TException : Exception
        {
            Exception current;
            for (current = exception; current != null; current = current.InnerException)
            {
                if (current is TException)
                {
                    break;
                }
            }
            return current as TException;
        }
    }
}

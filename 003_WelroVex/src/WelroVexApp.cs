using System;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using ZwBase;
using ZwWinBase;

namespace WelroVex
{
    /// <summary>
    /// Application runtime exception when using WelroVex
    /// </summary>
    public class ApplicationRuntimeError : ZwException
    {
        /// <summary>
        /// Wraps the message as an error-level fault with empty source and method fields.
        /// </summary>
        public ApplicationRuntimeError(string error)
            : base("", "", error, FaultLevel.Error)
        {
        }
    }

    /// <summary>
    /// Exception indicating that there is no ealier version that have been installed recently
    /// </summary>
    public class NoEarlierVersionFound : ZwException
    {
        /// <summary>
        /// The message is read from the "NoEarlierVersionFound" resource, so it follows the current
        /// UI language.
        /// </summary>
        public NoEarlierVersionFound()
            : base("", "", MigResourceUtil.GetString("NoEarlierVersionFound"), FaultLevel.Error)
        {
        }
    }

}

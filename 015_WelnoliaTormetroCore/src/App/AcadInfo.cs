/*
 * Holds facts about the host CAD session that start-up code fills in and other code reads through
 * AppHelper.AcadInfo. Text properties start as empty strings rather than null, so they can be
 * formatted without checks. The OS version and bitness are sampled when the object is created.
 */
using System;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Install;

namespace Welnolia.Tormetro.Core.App
{
    /// <summary>
    ///     宿主CAD的信息，由插件启动时填写
    /// </summary>
    internal class AcadInfo
    {
        public CadCompany Company { get; set; }

        public string AcadVersion { get; set; } = string.Empty;

        public string RVersion { get; set; } = string.Empty;

        public string ProductName { get; set; } = string.Empty;

        public string Lang { get; set; } = string.Empty;

        public string SystemVersion { get; set; } = Environment.OSVersion.ToString();

        /// <summary>
        ///     "x64" 或 "x86"
        /// </summary>
        public string AcadBit { get; set; } = IntPtr.Size == 8 ? "x64" : "x86";

        public string CadSetupPath { get; set; } = string.Empty;

        /// <summary>
        /// The printer folders are delegates evaluated at each call, so they can follow changes in
        /// the host rather than a value captured once.
        /// </summary>
        public Func<string> PrinterConfigDir { get; set; }

        public Func<string> PrinterDescDir { get; set; }

        public Func<string> PrinterStyleSheetDir { get; set; }

        public Action RefreshPlotterConfig { get; set; }

        public Screen[] Screens { get; set; }
    }
}

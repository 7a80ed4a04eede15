/*
 * Process-wide static settings for the plugin: host information, product and version strings,
 * host-version flags and a threading switch, all set by start-up code and readable anywhere.
 * GetFullVersion combines AppVersion with AcadInfo fields, and AutoUpdate runs its callback on a
 * background thread.
 */
using System;
using System.Threading;

namespace Welnolia.Tormetro.Core.App
{
    /// <summary>
    ///     插件运行信息
    /// </summary>
    internal static class AppHelper
    {
        private static AcadInfo _acadInfo = new AcadInfo();

        public static AcadInfo AcadInfo
        {
            get { return _acadInfo; }
            // Assigning null substitutes an empty AcadInfo, so AcadInfo is never null and
            // GetFullVersion can read its fields without checks.
            set { _acadInfo = value ?? new AcadInfo(); }
        }

        public static Version AppVersion { get; set; } = typeof(AppHelper).Assembly.GetName().Version;

        public static string ProductName { get; set; } = "易出图";

        public static string PlugFileName { get; set; }

        public static string Mac { get; set; }

        public static string ComputerName { get; set; } = Environment.MachineName;

        public static bool IsZW2022Up { get; set; }

        public static bool IsZW2026Up { get; set; }

        public static bool IsGStart2022Up { get; set; }

        public static bool IsGStart2023Up { get; set; }

        /// <summary>
        ///     界面线程内直接执行委托，不走 Invoke
        /// </summary>
        public static bool UseDirectSameThreadInvoke { get; set; }

        /// <summary>
        ///     HTTP 请求的 User-Agent
        /// </summary>
        public static string GetFullVersion()
        {
            return string.Format("Tormetro/{0} ({1} {2}; {3}; {4})", AppVersion, AcadInfo.ProductName,
                AcadInfo.AcadVersion, AcadInfo.AcadBit, AcadInfo.SystemVersion);
        }

        /// <summary>
        ///     自动升级。没有升级服务(不在本仓库)：在后台线程中立即完成并回调 completed
        /// </summary>
        public static void AutoUpdate(Action completed)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    Common.Logger.Default.Info("未配置升级服务，跳过自动升级");
                }
                finally
                {
                    // The finally makes completed run even if logging throws; it runs on the
                    // worker thread, so a callback that updates controls has to marshal to the UI
                    // thread itself.
                    if (completed != null) completed();
                }
            });
            // As a background thread it does not keep the process alive when the host exits.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}

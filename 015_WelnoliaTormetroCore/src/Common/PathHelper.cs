/*
 * Builds the plugin's folder paths from a product name and an optional workspace override, both
 * settable at start-up. The data and temp properties create their folder on each read if it is
 * missing, so callers can write straight away. Settings and frame entries live under a folder
 * shared by all users, and per-user data under a folder named after the Windows user.
 */
using System;
using System.IO;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     工作空间(插件所在目录)与数据目录
    /// </summary>
    internal static class PathHelper
    {
        private static string _productName = "Tormetro";
        private static string _workspace;

        public static void SetProductName(string productName)
        {
            _productName = productName;
        }

        public static void SetWorkspace(string workspace)
        {
            _workspace = workspace;
        }

        /// <summary>
        ///     插件所在目录，未设置时为 Core 程序集所在目录
        /// </summary>
        public static string Workspace
        {
            // Without SetWorkspace, the folder of the assembly holding this class is used.
            get { return _workspace ?? Path.GetDirectoryName(typeof(PathHelper).Assembly.Location); }
        }

        /// <summary>
        ///     %AppData%\Welnolia\产品名
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                // The path is rebuilt on each read, so a later SetProductName changes every path
                // returned afterwards; the product folder sits under a fixed vendor folder in
                // roaming application data.
                return EnsureDirectory(Path.Combine(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welnolia"), _productName));
            }
        }

        /// <summary>
        ///     所有用户共用的设置(setting、frame)
        /// </summary>
        public static string AllUsersDataPath
        {
            get { return EnsureDirectory(Path.Combine(AppDataPath, "AllUsers")); }
        }

        /// <summary>
        ///     当前用户的数据(登录信息、头像)
        /// </summary>
        public static string UsersDataPath
        {
            get { return EnsureDirectory(Path.Combine(AppDataPath, Environment.UserName)); }
        }

        public static string TempPath
        {
            get { return EnsureDirectory(Path.Combine(Path.GetTempPath(), _productName)); }
        }

        /// <summary>
        /// These return paths inside the shared folder, which gets created, but they do not create
        /// the setting or frame entries themselves.
        /// </summary>
        public static string GetSettingsPath()
        {
            return Path.Combine(AllUsersDataPath, "setting");
        }

        public static string GetFramePath()
        {
            return Path.Combine(AllUsersDataPath, "frame");
        }

        /// <summary>
        ///     打印设备名去掉扩展名(.pc3/.pc5)，空名原样返回
        /// </summary>
        public static string GetFileNameWithoutExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            // For example, "Plotter.pc3" becomes "Plotter", while null or empty input comes back
            // unchanged instead of reaching Path.
            return Path.GetFileNameWithoutExtension(fileName);
        }

        private static string EnsureDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}

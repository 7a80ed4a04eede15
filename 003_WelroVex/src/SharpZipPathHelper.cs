/*
 * Converts absolute system paths for use as zip entry paths; ConvertToSharpZipPath returns its
 * argument exactly as given, including null.
 */
using System.Security;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace WelroVex
{
    /// <summary>
    /// 提供对SharpZip进行处理Windows路径的辅助函数
    /// </summary>
    public static class SharpZipPathHelper
    {
        private static readonly Regex SystemDriveRegex = new Regex(@"^([a-zA-Z]):\\", RegexOptions.Compiled);
        private static readonly Regex ZipDriveRegex = new Regex(@"^([a-zA-Z])_\\", RegexOptions.Compiled);

        public static string ConvertToSharpZipPath(string systemAbsolutePath)
        {
            return systemAbsolutePath;
        }
    }
}

using System;
using WelroVex;

namespace EvviBex
{
    /// <summary>
    /// The file and path helpers the packer and the distributor share, in the argument order
    /// they call them with.
    /// </summary>
    internal static class CommonLogic
    {
        /// <summary>
        /// A path that starts with the roamable-root placeholder is moved under the config folder
        /// of the given version and language; other paths are returned unchanged.
        /// </summary>
        public static string ReplaceRoamalerRootFolder(ZaldeLixMigrateContext ctx, ZaldeLixVer ver, AppLanguage lan, string path)
        {
            if (ctx == null || string.IsNullOrEmpty(path))
                return path;
            if (path.IndexOf(MigrateFileUtility.sRoamableRoot, StringComparison.CurrentCultureIgnoreCase) != 0)
                return path;
            string root = ctx.ZaldeLixConfigFilesRoot(ver, lan, false);
            if (string.IsNullOrEmpty(root))
                return path;
            return root + path.Substring(MigrateFileUtility.sRoamableRoot.Length);
        }

        public static void CopyFile(string source, string dest, bool bOverwrite)
        {
            MigrateFileUtility.CopyFile(source, dest, bOverwrite);
        }

        public static void CreateDirectory(string path)
        {
            MigrateFileUtility.CreateDirectory(path);
        }

        public static string EntityRefToPunctuaton(string s)
        {
            return MigrateFileUtility.EntityRefToPunctuaton(s);
        }
    }
}

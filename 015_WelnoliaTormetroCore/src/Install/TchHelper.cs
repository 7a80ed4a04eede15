/*
 * Locates TArch install directories and their COM registration scripts. Install paths come from
 * both the machine-wide and current-user registry hives through GstarInstallManager and are
 * de-duplicated, with machine entries first. The two GetTchRegFileName overloads differ only in
 * the directory they search; both end in FindRegFile. Importing a script is handed to
 * GstarInstallManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Welnolia.Tormetro.Core.Install
{
    /// <summary>
    ///     天正(TArch)：安装目录、COM注册脚本
    /// </summary>
    internal static class TchHelper
    {
        /// <summary>
        ///     本机与当前用户注册表中登记的天正安装目录
        /// </summary>
        public static string[] GetTArchSetupPath()
        {
            var result = new List<string>();
            foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (var path in GstarInstallManager.GetTArchSetupPath(root))
                {
                    // Contains uses exact string equality, so paths differing only in case or a
                    // trailing separator are kept as separate entries.
                    if (!result.Contains(path)) result.Add(path);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        ///     天正内核目录(LOADER 所在的 sysXX 目录)中的注册脚本
        /// </summary>
        public static string GetTchRegFileName(int rVerMajor, string tchPath)
        {
            return FindRegFile(tchPath, rVerMajor);
        }

        /// <summary>
        ///     天正安装目录下对应 CAD 大版本与位数的 sysXX[x64] 目录中的注册脚本
        /// </summary>
        public static string GetTchRegFileName(int rVerMajor, string setupPath, AcadBit bit)
        {
            if (string.IsNullOrEmpty(setupPath)) return null;
            // For example rVerMajor 24 with x64 gives setupPath\sys24x64; with 32-bit it gives
            // setupPath\sys24.
            string sysPath = Path.Combine(setupPath, "sys" + rVerMajor + (bit == AcadBit.x64 ? "x64" : string.Empty));
            return FindRegFile(sysPath, rVerMajor);
        }

        private static string FindRegFile(string directory, int rVerMajor)
        {
            // Returns null for an empty or absent directory instead of letting GetFiles throw.
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return null;
            string[] files = Directory.GetFiles(directory, "*.reg");
            foreach (var file in files)
            {
                // Prefers the first .reg file whose name contains the version digits; otherwise
                // the first .reg of any name, or null when there is none.
                if (Path.GetFileNameWithoutExtension(file).IndexOf(rVerMajor.ToString(), StringComparison.Ordinal) >= 0)
                    return file;
            }
            return files.Length > 0 ? files[0] : null;
        }

        /// <summary>
        ///     以 regedit /s 导入注册脚本
        /// </summary>
        public static bool RegistTchCom(string regFile)
        {
            return GstarInstallManager.RegistTchCom(regFile);
        }
    }
}

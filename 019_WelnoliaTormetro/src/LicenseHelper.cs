/*
 * Checks at startup that the installed executables and libraries match a manifest, then gates
 * later operations on the result. The workspace overload decrypts license.dat with the embedded
 * public key into a License and runs License.Check on every .exe and .dll under the install
 * folder, except Microsoft.* and System.* names. It hands the same check to ProxyManager for
 * executables validated later, and only then clears isOnCheck and sets checkPass. The
 * parameterless CheckCopyright reads those two flags and throws until that initialization has
 * succeeded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Text;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Proxy;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 许可辅助类
    /// </summary>
    internal static class LicenseHelper
    {

        /// <summary>
        /// License安全信任文件
        /// </summary>
        const string CNS_COPYRIGHT_DATA_FILE = "license.dat";

        /// <summary>
        /// License文件加密公钥
        /// </summary>
        const string CNS_COPYRIGHT_DATA_PUBLICKEY = "MIIBIDANBgkqhkiG9w0BAQEFAAOCAQ0AMIIBCAKCAQEAi63IcF8TVwQ529vx29gU6y5GY2sQXtac6Ij5rVe/x3UOeDuC5SToLVc0w3qikuu/WJc6JwiCaXDgXpjaZfY6fRWO5TqoTLDev0Gpy9qssuhHX+veyVi99f3TntIHrO3ORUCNorGhVp9YkTz8jxbSSSrEC6iLdpHBFg6OaicGklqG3QhSghRYY2NiirPnazVgMzXcXoAhMhesMsto0ivK+NQfOiDBIplvTK++9cjTRpGwk3jnnUf7Kb/T8DxkQ1QDNlaxri+aZ0KJauB43cN2GTFh645zOtJkGXITmUvqYx9Ouzkgw1WWup1ejXKyHLNj1Y+UYZReAD6Z631+gimVvQIBAw==";

        /// <summary>
        /// 校验状态
        /// </summary>
        private static bool checkPass { get; set; } = false;
        /// <summary>
        /// 正在校验中
        /// </summary>
        private static bool isOnCheck { get; set; } = true;

        /// <summary>
        /// 校验操作许可
        /// </summary>
        internal static void CheckCopyright()
        {
            // isOnCheck starts true and is cleared only at the end of a successful workspace
            // check, so calls made before then get the initializing message.
            if (isOnCheck)
            {
                throw new License.CopyrightException("正在初始化，请稍后重试");
            }
            if (!checkPass)
            {
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.download-site.example)下载最新版安装包重新安装");
            }
        }

        /// <summary>
        /// 初始化许可
        /// </summary>
        /// <param name="workspace">安装主目录</param>
        internal static void CheckCopyright(string workspace)
        {

            try
            {
                // license.dat is read as UTF-8 text from the install root and decrypted with the
                // key above; the resulting JSON deserializes into a License whose Files map holds
                // the expected entries.
                string json = RsaBase64Helper.DecryptByPublicKey(File.ReadAllText(Path.Combine(workspace, CNS_COPYRIGHT_DATA_FILE), Encoding.UTF8), CNS_COPYRIGHT_DATA_PUBLICKEY);
                License license = json.DeserializeObject<License>();

                // 校验套件文件
                List<string> mdbs = new List<string>();
                // Both patterns search all subfolders, so every executable and library in the
                // install tree is checked, not just those in the root.
                mdbs.AddRange(Directory.GetFiles(workspace, "*.exe", SearchOption.AllDirectories));
                mdbs.AddRange(Directory.GetFiles(workspace, "*.dll", SearchOption.AllDirectories));
                foreach (string ff in mdbs)
                {
                    string shortName = Path.GetFileName(ff);
                    // Libraries named Microsoft.* or System.* are skipped on the file name alone,
                    // wherever they sit in the tree.
                    if (!shortName.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase)
                        && !shortName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
                    {
                        license.Check(workspace, ff);
                    }
                }

                // 设置代理exe校验
                ProxyManager.Instance.ValidateExecutable = (fileName) => { license.Check(workspace, fileName); };

                // 验证通过
                isOnCheck = false;
                // Reached only when every file has passed and the proxy hook is set, because any
                // Check failure throws before this point; the two flags together unblock the
                // parameterless CheckCopyright.
                checkPass = true;
            }
            catch (License.CopyrightException cex)
            {
                Logger.Default?.Error(cex.Message);
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.download-site.example)下载最新版安装包重新安装");
            }
            catch (Exception ex)
            {
                Logger.Default?.Error("程序损坏", ex);
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.download-site.example)下载最新版安装包重新安装");
            }
        }


        /// <summary>
        /// 许可信息
        /// </summary>
        internal class License
        {
            /// <summary>
            /// 文件许可信息集合
            /// </summary>
            public Dictionary<string, FileLicense> Files { get; set; }


            /// <summary>
            /// 校验
            /// </summary>
            /// <param name="workspace">安装主目录</param>
            /// <param name="fileName">安装文件完整名</param>
            internal void Check(string workspace, string fileName)
            {
                // Manifest keys are upper-case paths relative to the workspace, starting with a
                // backslash, e.g. "\WELNOLIA.TORMETRO.PROXY.EXE".
                string proxyExe = @"\Welnolia.Tormetro.Proxy.exe".ToUpper();
                string manager = @"\Welnolia.Tormetro.Manager.exe".ToUpper();
                string proxyExe40 = @"\Welnolia.Tormetro.Proxy40.exe".ToUpper();
                string manager40 = @"\Welnolia.Tormetro.Manager40.exe".ToUpper();
                // Proxy and manager executables pass if they match either of their two manifest
                // entries, so a Proxy40.exe is accepted when its MD5 matches the Proxy entry. An
                // entry fails on a missing key, a different MD5 (compared ignoring case), or when
                // more than two years have passed between its timestamp and the current UTC time.
                if (fileName.EndsWith("Welnolia.Tormetro.Proxy.exe", StringComparison.OrdinalIgnoreCase)
                    || fileName.EndsWith("Welnolia.Tormetro.Proxy40.exe", StringComparison.OrdinalIgnoreCase))
                {
                    FileLicense file = BuildFileLicense(workspace, fileName);
                    if (!Files.TryGetValue(proxyExe, out FileLicense license) || !license.MD5.Equals(file.MD5, StringComparison.OrdinalIgnoreCase) || license.Timestamp.AddYears(2) < file.Timestamp)
                    {
                        if (!Files.TryGetValue(proxyExe40, out FileLicense license40) || !license40.MD5.Equals(file.MD5, StringComparison.OrdinalIgnoreCase) || license40.Timestamp.AddYears(2) < file.Timestamp)
                        {
                            throw new CopyrightException($"file {file.FileName} is error!");
                        }
                    }
                }
                else if (fileName.EndsWith("Welnolia.Tormetro.Manager.exe", StringComparison.OrdinalIgnoreCase)
                    || fileName.EndsWith("Welnolia.Tormetro.Manager40.exe", StringComparison.OrdinalIgnoreCase))
                {
                    FileLicense file = BuildFileLicense(workspace, fileName);
                    if (!Files.TryGetValue(manager, out FileLicense license) || !license.MD5.Equals(file.MD5, StringComparison.OrdinalIgnoreCase) || license.Timestamp.AddYears(2) < file.Timestamp)
                    {
                        if (!Files.TryGetValue(manager40, out FileLicense license40) || !license40.MD5.Equals(file.MD5, StringComparison.OrdinalIgnoreCase) || license40.Timestamp.AddYears(2) < file.Timestamp)
                        {
                            throw new CopyrightException($"file {file.FileName} is error!");
                        }
                    }
                }
                else
                {
                    FileLicense file = BuildFileLicense(workspace, fileName);
                    // Other files are looked up by their upper-case, workspace-relative key; a
                    // file with no manifest entry passes unchecked, and only a listed file can
                    // fail.
                    if (Files.TryGetValue(file.FileName, out FileLicense license))
                    {
                        if (!license.MD5.Equals(file.MD5, StringComparison.OrdinalIgnoreCase) || license.Timestamp.AddYears(2) < file.Timestamp)
                        {
                            throw new CopyrightException($"file {file.FileName} is error!");
                        }
                    }
                }
            }


            /// <summary>
            /// 通过文件名构造文件许可对象
            /// </summary>
            /// <param name="workspace">安装主目录</param>
            /// <param name="fileName">安装文件完整名</param>
            internal static FileLicense BuildFileLicense(string workspace, string fileName)
            {
                // FileName strips the workspace prefix after upper-casing, so workspace D:\Inst
                // and file D:\Inst\bin\Tool.dll give \BIN\TOOL.DLL; the key starts with a
                // backslash only when workspace has no trailing separator. Timestamp is the
                // current UTC time that Check compares with the manifest's timestamp.
                return new FileLicense()
                {
                    FileName = fileName.ToUpper().Substring(workspace.Length),
                    MD5 = fileName.GetFileMD5(),
                    Timestamp = DateTime.UtcNow
                };
            }


            /// <summary>
            /// 文件许可信息
            /// </summary>
            internal class FileLicense
            {
                /// <summary>
                /// 文件名称
                /// </summary>
                public string FileName { get; set; }

                /// <summary>
                /// 文件数据的MD5（文件数据的MD5验证不会变更就说明文件是专业的出图安装包内文件）
                /// </summary>
                public string MD5 { get; set; }

                /// <summary>
                /// 时间戳
                /// </summary>
                public DateTime Timestamp { get; set; } = DateTime.MinValue;
            }


            /// <summary>
            /// 文件校验异常
            /// </summary>
            internal class CopyrightException : Exception
            {
                /// <summary>
                /// Thrown by Check on a mismatch and caught by CheckCopyright, which logs the
                /// message and rethrows with a generic one.
                /// </summary>
                public CopyrightException(string message) : base(message) { }
            }
        }

    }
}

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Proxy;

namespace Welnolia.Tormetro
{
    internal static class LicenseHelper
    {
        private const string CNS_COPYRIGHT_DATA_FILE = "license.dat"; 
        private const string CNS_COPYRIGHT_DATA_PUBLICKEY = "MIIBIDANBgkqhkiG9w0BAQEFAAOCAQ0AMIIBCAKCAQEAi63IcF8TVwQ529vx29gU6y5GY2sQXtac6Ij5rVe/x3UOeDuC5SToLVc0w3qikuu/WJc6JwiCaXDgXpjaZfY6fRWO5TqoTLDev0Gpy9qssuhHX+veyVi99f3TntIHrO3ORUCNorGhVp9YkTz8jxbSSSrEC6iLdpHBFg6OaicGklqG3QhSghRYY2NiirPnazVgMzXcXoAhMhesMsto0ivK+NQfOiDBIplvTK++9cjTRpGwk3jnnUf7Kb/T8DxkQ1QDNlaxri+aZ0KJauB43cN2GTFh645zOtJkGXITmUvqYx9Ouzkgw1WWup1ejXKyHLNj1Y+UYZReAD6Z631+gimVvQIBAw==";

        /// <summary>
        /// Both flags start in the "initialization in progress" state, and only a successful
        /// workspace check changes them. After a failed check, the parameterless check keeps
        /// reporting that initialization is in progress.
        /// </summary>
        private static bool checkPass { get; set; } = false;
        private static bool isOnCheck { get; set; } = true;

        /// <summary>
        /// Gate for callers: throws until the workspace check has succeeded, and returns normally
        /// after it has.
        /// </summary>
        internal static void CheckCopyright()
        {
            if (isOnCheck)
            {
                throw new License.CopyrightException("正在初始化，请稍后重试");
            }
            if (!checkPass)
            {
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.plotsuite.example)下载最新版安装包重新安装");
            }
        }

        internal static void CheckCopyright(string workspace)
        {
            License license;
            try
            {
                // The decrypted license text is JSON. A missing file, bad ciphertext or malformed
                // JSON all end in the generic catch below.
                string json = RsaBase64Helper.DecryptByPublicKey(File.ReadAllText(Path.Combine(workspace, CNS_COPYRIGHT_DATA_FILE), Encoding.UTF8), CNS_COPYRIGHT_DATA_PUBLICKEY);
                 license = json.DeserializeObject<License>();
                List<string> filePaths = new List<string>();//添加易出图文件许可检查
                // Searches subdirectories too, so nested binaries are checked as well.
                filePaths.AddRange(Directory.GetFiles(workspace, "*.exe", SearchOption.AllDirectories));
                filePaths.AddRange(Directory.GetFiles(workspace, "*.dll", SearchOption.AllDirectories));
                foreach (string fileName in filePaths)
                {
                    if(!fileName.StartsWith("Microsoft.",StringComparison.OrdinalIgnoreCase)&&
                       !fileName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
                    {
                        license.Check(workspace, fileName);
                    }
                }

                //许可检查完成后，设置子进程命令的许可检查方法
                ProxyManager.Instance.ValidateExecutable = (fileName) =>
                {
                    // Runs for each executable the proxy validates later, using the license and
                    // workspace captured here.
                    license.Check(workspace, fileName);
                };

                // The flags change only after every file has passed, so a check that fails partway
                // never opens the parameterless gate.
                isOnCheck = false;
                checkPass = true;
                return;
            }
            catch(License.CopyrightException ex)
            {
                // Logging is skipped when no default logger exists.
                if(Logger.Default != null)
                {
                    Logger.Default.Error(ex.Message);
                }
                // The specific message stays in the log; callers only see the fixed reinstall
                // message.
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.plotsuite.example)下载最新版安装包重新安装");
            }
            catch (Exception ex)
            {
                if (Logger.Default != null)
                {
                    Logger.Default.Error("程序损坏",ex);
                }
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.plotsuite.example)下载最新版安装包重新安装");
            }
        }

        internal class License
        {
            public Dictionary<string, FileLicense> Files { get; set; }

            /// <summary>
            /// Proxy and Manager executables may match either of two license entries. A match needs
            /// the same MD5 and a stored timestamp no more than two years before the current time.
            /// Any other file is checked only when the license lists it, and an unlisted file
            /// passes.
            /// </summary>
            internal void Check(string workspace, string fileName)
            {
                if(fileName.EndsWith("Welnolia.Tormetro.Proxy.exe", StringComparison.OrdinalIgnoreCase)||
                   fileName.EndsWith("Welnolia.Tormetro.Proxy40.exe", StringComparison.OrdinalIgnoreCase))
                {
                    var fileLicense = BuildFileLicense(workspace, fileName);
                    // Keys are uppercase with a leading backslash, matching the FileName shape
                    // that BuildFileLicense produces.
                    string proxyKey = @"\Welnolia.Tormetro.Proxy.exe".ToUpper();
                    string proxy40Key = @"\Welnolia.Tormetro.Proxy40.exe".ToUpper();
                    // An entry accepts the file only when both the MD5 match and the two-year
                    // window hold.
                    if(Files.TryGetValue(proxyKey,out FileLicense version6to8License) &&
                       version6to8License.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) &&
                       version6to8License.Timestamp.AddYears(2) >= fileLicense.Timestamp) return;
                    if( Files.TryGetValue(proxy40Key,out FileLicense version40License) &&
                        version40License.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) &&
                        version40License.Timestamp.AddYears(2) >= fileLicense.Timestamp) return;
                    throw new CopyrightException($"file {fileLicense.FileName} is error!");
                }
                else if (fileName.EndsWith("Welnolia.Tormetro.Manager.exe", StringComparison.OrdinalIgnoreCase)||
                    fileName.EndsWith("Welnolia.Tormetro.Manager40.exe", StringComparison.OrdinalIgnoreCase))
                {
                    var fileLicense = BuildFileLicense(workspace, fileName);
                    string managerKey = @"\Welnolia.Tormetro.Manager.exe".ToUpper();
                    string manager40Key = @"\Welnolia.Tormetro.Manager40.exe".ToUpper();
                    if (Files.TryGetValue(managerKey, out FileLicense version6to8License) &&
                       version6to8License.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) &&
                       version6to8License.Timestamp.AddYears(2) >= fileLicense.Timestamp) return;
                    if (Files.TryGetValue(manager40Key, out FileLicense version40License) &&
                        version40License.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) &&
                        version40License.Timestamp.AddYears(2) >= fileLicense.Timestamp) return;
                    throw new CopyrightException($"file {fileLicense.FileName} is error!");
                }
                else
                {
                    var fileLicense = BuildFileLicense(workspace, fileName);
                    // The lookup uses the relative uppercase name; files missing from the
                    // dictionary are not rejected.
                    if (Files.TryGetValue(fileLicense.FileName, out FileLicense otherFileLicense))
                    {
                        if (!otherFileLicense.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) ||
                           otherFileLicense.Timestamp.AddYears(2) < fileLicense.Timestamp)
                        {
                            throw new CopyrightException($"file {fileLicense.FileName} is error!");
                        }
                    }
                }
            }
            /// <summary>
            /// FileName is the uppercased path with the workspace prefix cut off, so workspace D:\w
            /// and file D:\w\lib\a.dll give \LIB\A.DLL. The prefix is cut by length only, so
            /// fileName must start with workspace. Timestamp is the current UTC time, which Check
            /// compares with the stored timestamp.
            /// </summary>
            internal static FileLicense BuildFileLicense(string workspace, string fileName)
            {
                return new FileLicense
                {
                    FileName = fileName.ToUpper().Substring(workspace.Length),
                    MD5 = UtilityHelper.GetFileMD5(fileName),
                    Timestamp = DateTime.UtcNow
                };
            }

            internal class FileLicense
            {
                public string FileName { get; set; }
                public string MD5 { get; set; }
                /// <summary>
                /// Defaults to DateTime.MinValue when the license JSON omits it. MinValue plus two
                /// years is earlier than the current time, so such an entry fails the window.
                /// </summary>
                public DateTime Timestamp { get; set; } = DateTime.MinValue;
            }

            internal class CopyrightException : Exception
            {
                public CopyrightException(string message) : base(message)
                {
                }
            }
        }
    }
}

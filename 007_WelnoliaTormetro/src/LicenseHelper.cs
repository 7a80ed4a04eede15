/*
 * Checks at startup that the installed binaries match a signed manifest, then gates commands on
 * the result. CheckCopyright(workspace) decrypts license.dat with the embedded public key into a
 * table of expected file hashes. It verifies every .exe and .dll under the workspace, except
 * Microsoft.* and System.*, against that table, and installs the same check as the proxy manager's
 * executable validator. The parameterless CheckCopyright then throws while that check has not
 * finished or after it has failed. The state lives in two static flags that have no locking.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Text;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Core.Proxy;

namespace Welnolia.Tormetro
{
    static class LicenseHelper
    {
        private const string CNS_COPYRIGHT_DATA_FILE = "license.dat";


        /// <summary>
        /// Set only after every file has passed.
        /// </summary>
        static bool checkPass { get; set; } = false;

        /// <summary>
        /// Starts true, so any call to the parameterless overload before the workspace check ends
        /// reports that initialization is in progress.
        /// </summary>
        static bool isOnCheck { get; set; } = true;

        private const string CNS_COPYRIGHT_DATA_PUBLICKEY = "MIIBIDANBgkqhkiG9w0BAQEFAAOCAQ0AMIIBCAKCAQEAi63IcF8TVwQ529vx29gU6y5GY2sQXtac6Ij5rVe/x3UOeDuC5SToLVc0w3qikuu/WJc6JwiCaXDgXpjaZfY6fRWO5TqoTLDev0Gpy9qssuhHX+veyVi99f3TntIHrO3ORUCNorGhVp9YkTz8jxbSSSrEC6iLdpHBFg6OaicGklqG3QhSghRYY2NiirPnazVgMzXcXoAhMhesMsto0ivK+NQfOiDBIplvTK++9cjTRpGwk3jnnUf7Kb/T8DxkQ1QDNlaxri+aZ0KJauB43cN2GTFh645zOtJkGXITmUvqYx9Ouzkgw1WWup1ejXKyHLNj1Y+UYZReAD6Z631+gimVvQIBAw==";


        internal static void CheckCopyright()
        {
            // Reports that the check is still running as opposed to having failed; isOnCheck is
            // cleared once the workspace check ends, whether it passed or not.
            if (isOnCheck)
            {
                throw new License.CopyrightException("正在初始化，请稍后重试");
            }

            if (!checkPass)
            {
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.cadframes.example)下载最新版安装包重新安装");
            }
        }

        internal static void CheckCopyright(string workspace)
        {
            License license;
            try
            {
                // A missing file, a failed decryption or bad JSON all land in the general catch
                // below.
                string licenseText = RsaBase64Helper.DecryptByPublicKey(File.ReadAllText(Path.Combine(workspace, CNS_COPYRIGHT_DATA_FILE), Encoding.UTF8), CNS_COPYRIGHT_DATA_PUBLICKEY);
                license = Core.Common.Extension.DeserializeObject<License>(licenseText);

                List<string> executables = new List<string>();
                // Searching subfolders returns full paths that begin with workspace, and
                // BuildFileLicense depends on that prefix when it strips it.
                executables.AddRange(Directory.GetFiles(workspace, "*.exe", SearchOption.AllDirectories));
                executables.AddRange(Directory.GetFiles(workspace, "*.dll", SearchOption.AllDirectories));
                foreach (var filePath in executables)
                {
                    string shortName = Path.GetFileName(filePath);
                    if (shortName.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase) || shortName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The first mismatch throws, so the remaining files are not checked.
                    license.Check(workspace, filePath);
                }

                // The lambda captures this license table and workspace, so executables validated
                // later use the same expectations and throw on a mismatch.
                ProxyManager.Instance.ValidateExecutable = (string fileName) =>
                {
                    license.Check(workspace, fileName);

                };


                // Both flags change only after the loop and the validator assignment have
                // succeeded.
                isOnCheck = false;
                checkPass = true;
            }
            catch (License.CopyrightException ex)
            {
                // isOnCheck is cleared while checkPass stays false, so from now on the
                // parameterless overload reports a damaged install.
                isOnCheck = false;
                if (Logger.Default != null)
                {
                    Logger.Default.Error(ex.Message);
                }

                // The specific message is only logged; callers always receive the same generic
                // message.
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.cadframes.example)下载最新版安装包重新安装");
            }
            catch (Exception ex)
            {
                isOnCheck = false;
                if (Logger.Default != null)
                {
                    Logger.Default.Error("程序损坏", ex);
                }

                // Every other failure, such as I/O, decryption or JSON errors, is treated exactly
                // like a mismatch.
                throw new License.CopyrightException("程序损坏，请从易出图官网(www.cadframes.example)下载最新版安装包重新安装");
            }

        }




        internal class License
        {
            /// <summary>
            /// Keys are upper-case paths relative to the workspace, the form BuildFileLicense
            /// produces.
            /// </summary>
            public Dictionary<string, FileLicense> Files { get; set; }

            internal void Check(string workspace, string fileName)
            {
                // The proxy and manager executables each come in two builds, and a file passes if
                // it matches either entry. Unlike other files, these fail when no entry exists.
                if (fileName.EndsWith("Welnolia.Tormetro.Proxy.exe", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith("Welnolia.Tormetro.Proxy40.exe", StringComparison.OrdinalIgnoreCase))
                {
                    {
                        var fileLicense = BuildFileLicense(workspace, fileName);
                        const string proxy32DllPath = "\\Welnolia.Tormetro.Proxy.exe";
                        const string proxy40DllPath = "\\Welnolia.Tormetro.Proxy40.exe";
                        FileLicense license1;
                        FileLicense license2;
                        // An entry fails when it is missing, when its MD5 differs (compared
                        // ignoring case), or when its timestamp is more than two years before the
                        // current UTC time. The file is rejected only if both entries fail.
                        if (!Files.TryGetValue(proxy32DllPath.ToUpper(), out license1) || !license1.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) || license1.Timestamp.AddYears(2) < fileLicense.Timestamp)
                        {
                            if (!Files.TryGetValue(proxy40DllPath.ToUpper(), out license2) || !license2.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) || license2.Timestamp.AddYears(2) < fileLicense.Timestamp)
                            {
                                throw new CopyrightException(string.Format("file {0} is error!", fileLicense.FileName));
                            }
                        }
                    }
                }
                else if (fileName.EndsWith("Welnolia.Tormetro.Manager.exe", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith("Welnolia.Tormetro.Manager40.exe", StringComparison.OrdinalIgnoreCase))
                {
                    {
                        var fileLicense = BuildFileLicense(workspace, fileName);
                        const string proxy32DllPath = "\\Welnolia.Tormetro.Manager.exe";
                        const string proxy40DllPath = "\\Welnolia.Tormetro.Manager40.exe";
                        FileLicense license1;
                        FileLicense license2;
                        if (!Files.TryGetValue(proxy32DllPath.ToUpper(), out license1) || !license1.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) || license1.Timestamp.AddYears(2) < fileLicense.Timestamp)
                        {
                            if (!Files.TryGetValue(proxy40DllPath.ToUpper(), out license2) || !license2.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) || license2.Timestamp.AddYears(2) < fileLicense.Timestamp)
                            {
                                throw new CopyrightException(string.Format("file {0} is error!", fileLicense.FileName));
                            }
                        }
                    }
                }
                else
                {
                    var fileLicense = BuildFileLicense(workspace, fileName);

                    FileLicense license;
                    // Files that have no entry in the table are accepted without any check.
                    if (Files.TryGetValue(fileLicense.FileName, out license))
                    {
                        if (!license.MD5.Equals(fileLicense.MD5, StringComparison.OrdinalIgnoreCase) || license.Timestamp.AddYears(2) < fileLicense.Timestamp)
                        {
                            throw new CopyrightException(string.Format("file {0} is error!", fileLicense.FileName));
                        }
                    }
                }
            }

            /// <summary>
            /// Strips workspace.Length characters from the upper-cased full path. For example, a
            /// workspace "C:\App" and a file "C:\App\bin\a.dll" give "\BIN\A.DLL"; a workspace
            /// ending in a separator would give keys without the leading backslash.
            /// </summary>
            internal static FileLicense BuildFileLicense(string workspace, string fileName)
            {
                return new FileLicense()
                {
                    FileName = fileName.ToUpper().Substring(workspace.Length),
                    MD5 = UtilityHelper.GetFileMD5(fileName),
                    Timestamp = DateTime.UtcNow,
                };
            }

            internal class FileLicense
            {
                public string FileName { get; set; }

                public string MD5 { get; set; }

                /// <summary>
                /// Timestamp defaults to MinValue, so a manifest entry with no timestamp is more
                /// than two years old and fails the age test.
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

/*
 * Registers the plug-in DLLs found beside the executable with the installed CAD products, and
 * removes them again, by writing loader entries under each matching version's Applications
 * registry keys. The machine hive is used only when running as administrator; the current-user
 * hive is always used. Each plug-in's target major/minor version and bitness are parsed from its
 * file name, then mapped to year-named subkeys from 2020 to 2030, optionally filtered by a
 * caller-supplied version list. Installing also appends the startup folder and four domain
 * patterns to the semicolon-separated trusted settings of every profile, and uninstalling strips
 * them out. Further helpers find installed products from uninstall keys, read back an existing
 * registration, copy plotter files into the application-data folder, and append failure messages
 * to a size-capped log file.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Install
{
    /// <summary>
    /// ZW平台的插件安装管理工具
    /// </summary>
    class ZwInstallManager
    {
        /// <summary>
        /// 插件名称
        /// </summary>
        public const string CNS_PluginName = "Welnolia.Tormetro.Zw";

        /// <summary>
        /// 插件文件的搜索模式
        /// </summary>
        public const string CNS_PluginDllSerchPattern = "Welnolia.Tormetro.Zw.*x*.dll";

        /// <summary>
        /// 安装所有插件
        /// </summary>
        public static bool InstallAll()
        {
            // The result is true when at least one plug-in was registered anywhere. Each Install
            // call receives installAll as true, which suppresses its own trusted-path update, so
            // that update happens once below instead of once per file.
            bool bHave = false;
            foreach (string file in GetPlugins())
            {
                // The |= keeps the loop going after a failed plug-in, so one bad file does not
                // stop the rest. The empty version list lets each plug-in's own file-name version
                // choose its target years.
                bHave |= Install(file, string.Empty, true);
            }

            // This runs even when no plug-in was installed, so every profile found gets the
            // startup folder and domains as trusted entries whatever the result.
            AddConfig(Application.StartupPath);

            return bHave;
        }

        /// <summary>
        /// 卸载所有插件
        /// </summary>
        public static bool UninstallAll()
        {
            // Uninstall returns true as soon as a file name parses to a supported version, whether
            // or not a registration existed, so the result is true when any plug-in file is
            // recognised.
            bool bHave = false;
            foreach (string file in GetPlugins())
            {
                bHave |= Uninstall(file, string.Empty);
            }

            // The trusted folder and domain patterns are removed from every profile only after all
            // registrations have been handled.
            RemoveConfig(Application.StartupPath);

            return bHave;
        }

        /// <summary>
        /// 安装插件
        /// </summary>
        /// <param name="pluginFileName">插件主体路径</param>
        /// <param name="rVersion">cad版本号清单，以分号隔开</param>
        public static bool Install(string pluginFileName, string rVersion, bool installAll = false)
        {
            // The full path is stored as the LOADER value, so it must point at an existing file.
            // Uninstall has no such check, so registrations of deleted files can still be removed.
            if (string.IsNullOrEmpty(pluginFileName) || !File.Exists(pluginFileName))
            {
                WriteLog("安装失败，找不到出图插件：{0}", pluginFileName);
                return false;
            }

            string fileName = Path.GetFileName(pluginFileName);
            fileName.Substring(CNS_PluginName.Length + 1, fileName.Length - CNS_PluginName.Length - 5);

            // These initial values are overwritten by GetVersionFromFileName before any of them is
            // tested.
            AcadBit plugInBit = AcadBit.x64;
            int rVerMajor = 0, rVerMinor = 0;
            // Example: "Welnolia.Tormetro.Zw.22x64.dll" gives x64, major 22 and minor -1. A
            // version tag that does not end in x86 or x64 stops the install here.
            if (!GetVersionFromFileName(pluginFileName, out plugInBit, out rVerMajor, out rVerMinor))
            {
                WriteLog("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            // IntPtr.Size is 4 in a 32-bit process, so a 32-bit run refuses x64 plug-ins before
            // touching the registry.
            if (plugInBit == AcadBit.x64 && IntPtr.Size == 4)
            {
                WriteLog("不支持的插件类型：{0}，当前操作系统只支持x86版本的插件", pluginFileName);
                return false;
            }

            // Turns the file-name version and the optional list into year subkey names. With major
            // 22, minor -1 and an empty list the result is ["2022"]; an unhandled major such as 19
            // gives an empty array and ends the install here.
            string[] rVers = GetRVersion(rVerMajor, rVerMinor, rVersion);
            if (rVers.Length < 1)
            {
                WriteLog("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }

            // Below this branch each CAD product has its own subkey, with year, language and
            // Applications levels underneath that GetApplocationKey walks.
            string softWareKey = @"SOFTWARE\EVNOTEC";
            // A 64-bit process sees the 64-bit registry view by default, so entries for an x86
            // plug-in are written under Wow6432Node explicitly. A 32-bit process is redirected
            // there by Windows on its own.
            if (IntPtr.Size == 8 && plugInBit == AcadBit.x86)
            {
                //32位程序 访问 64位系统
                softWareKey = @"SOFTWARE\Wow6432Node\EVNOTEC";
            }

            bool bHave = false;
            foreach (string ver in rVers)
            {
                List<RegistryKey> rks = new List<RegistryKey>();
                // Writing the machine hive needs elevation, so it is tried only for
                // administrators. The current-user hive is always searched, and both hives can
                // receive the same registration.
                if (UtilityHelper.IsAdmin())
                {
                    rks.AddRange(GetApplocationKey(Registry.LocalMachine, softWareKey, ver));
                }

                rks.AddRange(GetApplocationKey(Registry.CurrentUser, softWareKey, ver));

                // Each key is an open, writable Applications key from GetApplocationKey. After a
                // successful write this loop flushes and closes it.
                foreach (RegistryKey rk in rks)
                {
                    try
                    {
                        // The test looks for either child key directly under this Applications
                        // key. If both are missing, nothing is written for that language.
                        if (rk.OpenSubKey("ZwLisp", false) == null
                            && rk.OpenSubKey("dotNetRefManager", false) == null)
                        {
                            //没安装CAD，或是CAD程序的架构不同，或是当前权限不足
                            continue;
                        }

                        // Opening before creating reuses an existing registration, so a reinstall
                        // overwrites LOADER with the new path rather than failing or adding a
                        // second entry.
                        RegistryKey apprk = rk.OpenSubKey(CNS_PluginName, true);
                        if (apprk == null)
                        {
                            apprk = rk.CreateSubKey(CNS_PluginName);
                        }

                        // GetPluginInstallInfo reads these three values back and counts an entry
                        // only when LOADER and LOADCTRLS exist, so all three are written together.
                        apprk.SetValue("LOADER", pluginFileName, RegistryValueKind.String);
                        apprk.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                        apprk.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                        // The values are flushed before the handles close. bHave is set only after
                        // every write on this key has succeeded.
                        apprk.Flush();
                        apprk.Close();

                        rk.Flush();
                        rk.Close();
                        bHave = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure on one key is logged and the loop moves on to the next key, so
                        // the plug-in can end up registered for only some versions or hives.
                        WriteLog("安装插件失败：{0}，{1}", pluginFileName, ex.Message);
                    }
                }
            }

            // A single-plug-in install updates the trusted path itself. InstallAll passes true and
            // does the update once after its loop.
            if (!installAll)
            {
                AddConfig(Application.StartupPath);
            }

            // Returns true only when at least one matching CAD key received the registration.
            return bHave;
        }

        /// <summary>
        /// 卸载插件
        /// </summary>
        /// <param name="pluginFileName">插件主体路径</param>
        /// <param name="rVersion">cad版本号清单，以分号隔开</param>
        public static bool Uninstall(string pluginFileName, string rVersion)
        {
            string fileName = Path.GetFileName(pluginFileName);
            fileName.Substring(CNS_PluginName.Length + 1, fileName.Length - CNS_PluginName.Length - 5);

            // The version parsing matches Install, so a name that Install accepted maps to the
            // same year keys here. There is no bitness check, so a 32-bit process can still remove
            // x64 entries that it can reach.
            AcadBit plugInBit = AcadBit.x64;
            int rVerMajor = 0, rVerMinor = 0;
            if (!GetVersionFromFileName(pluginFileName, out plugInBit, out rVerMajor, out rVerMinor))
            {
                WriteLog("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            // An empty rVersion lets the file-name version choose the year keys, exactly as
            // InstallAll does for each file.
            string[] rVers = GetRVersion(rVerMajor, rVerMinor, rVersion);
            if (rVers.Length < 1)
            {
                WriteLog("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }

            string softWareKey = @"SOFTWARE\EVNOTEC";
            if (IntPtr.Size == 8 && plugInBit == AcadBit.x86)
            {
                //32位程序 访问 64位系统
                softWareKey = @"SOFTWARE\Wow6432Node\EVNOTEC";
            }

            // The same HKLM-then-HKCU key set as Install is visited. GetApplocationKey opens keys
            // for writing and creates a missing Applications key even during uninstall.
            foreach (string ver in rVers)
            {
                List<RegistryKey> rks = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                {
                    rks.AddRange(GetApplocationKey(Registry.LocalMachine, softWareKey, ver));
                }

                rks.AddRange(GetApplocationKey(Registry.CurrentUser, softWareKey, ver));

                foreach (RegistryKey rk in rks)
                {
                    try
                    {
                        // DeleteSubKeyTree removes the registration with all its values and
                        // children. The existence check avoids the exception DeleteSubKeyTree
                        // throws when the key is missing.
                        if (rk.OpenSubKey(CNS_PluginName) != null)
                        {
                            rk.DeleteSubKeyTree(CNS_PluginName);
                        }
                        rk.Flush();
                        rk.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Reaching this point means the name parsed and mapped to at least one year. Whether
            // anything was actually deleted is not reported.
            return true;
        }

        /// <summary>
        /// 获取天正CAD的安装路径
        /// </summary>
        /// <param name="registryKey">注册表的根节点</param>
        /// <returns>天正CAD的安装路径</returns>
        private static string[] GetTArchSetupPath(Microsoft.Win32.RegistryKey registryKey)
        {
            // Gathers the Location value of every version subkey under the first branch. The
            // second branch is read only when the first yields no path, so results from the two
            // are never combined.
            List<string> installPaths = new List<string>();

            try
            {
                // A missing branch opens as null and is skipped. Any registry exception ends the
                // search, and the paths gathered up to that point are returned.
                RegistryKey tArchKey = registryKey.OpenSubKey(@"SOFTWARE\Tangent\TArch");
                if (tArchKey != null)
                {
                    foreach (string adskVer in tArchKey.GetSubKeyNames())
                    {
                        RegistryKey tArchVerKey = tArchKey.OpenSubKey(adskVer, true);
                        if (tArchVerKey != null)
                        {
                            // Absent or empty Location values are dropped, so the result holds
                            // only non-empty strings. It can be an empty array but is never null.
                            string installPath = tArchVerKey.GetValue("Location", string.Empty)?.ToString();
                            if (!string.IsNullOrEmpty(installPath))
                            {
                                installPaths.Add(installPath);
                            }
                        }
                    }
                }

                if (installPaths.Count < 1)
                {
                    tArchKey = registryKey.OpenSubKey(@"SOFTWARE\Tangent\TPlugIn");
                    if (tArchKey != null)
                    {
                        foreach (string adskVer in tArchKey.GetSubKeyNames())
                        {
                            RegistryKey tArchVerKey = tArchKey.OpenSubKey(adskVer, true);
                            if (tArchVerKey != null)
                            {
                                string installPath = tArchVerKey.GetValue("Location", string.Empty)?.ToString();
                                if (!string.IsNullOrEmpty(installPath))
                                {
                                    installPaths.Add(installPath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return installPaths.ToArray();
        }

        /// <summary>
        /// 从插件名称解析出支持的软件版本信息
        /// </summary>
        /// <param name="pluginFileName">插件全路径信息</param>
        /// <param name="bit">位版本类型</param>
        /// <param name="rVerMajor">主版本号</param>
        /// <param name="rVerMinor">子版本号</param>
        public static bool GetVersionFromFileName(string pluginFileName, out AcadBit bit, out int rVerMajor, out int rVerMinor)
        {
            // These are the values left on early failure. Minor stays -1 whenever the tag has no
            // dotted minor part, and GetRVersion accepts -1 for every year it handles.
            bit = AcadBit.x64;
            rVerMajor = -1;
            rVerMinor = -1;
            string fileName = Path.GetFileName(pluginFileName);
            // The file name is expected as CNS_PluginName, a dot, a version tag and ".dll"; the 5
            // removed characters are that leading dot plus ".dll". Example:
            // "Welnolia.Tormetro.Zw.22x64.dll" yields "22x64". A name shorter than the prefix plus
            // 5 characters makes Substring throw, and nothing here catches it.
            string rvStr = fileName.Substring(CNS_PluginName.Length + 1, fileName.Length - CNS_PluginName.Length - 5);
            // The suffix check ignores case, so "22X64" counts as x64. Any other ending is
            // rejected before numbers are parsed.
            if (rvStr.ToLower().EndsWith("x86"))
            {
                bit = AcadBit.x86;
            }
            else if (rvStr.ToLower().EndsWith("x64"))
            {
                bit = AcadBit.x64;
            }
            else
            {
                return false;
            }

            // The three-character bitness suffix is cut off and the rest is split on dots,
            // dropping empty parts. "21.1x86" gives ["21","1"], so major 21 and minor 1; "22x64"
            // gives ["22"]. Three or more parts, or a non-numeric part, return false. A failed
            // TryParse sets its output to 0, not -1.
            string[] ss = rvStr.Substring(0, rvStr.Length - 3).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (ss.Length == 1)
            {
                if (int.TryParse(ss[0], out rVerMajor))
                {
                    return true;
                }
            }
            else if (ss.Length == 2)
            {
                if (int.TryParse(ss[0], out rVerMajor)
                    && int.TryParse(ss[1], out rVerMinor))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取软件所有安装插件
        /// </summary>
        private static IEnumerable<string> GetPlugins()
        {
            // The search pattern needs the plug-in prefix, a dot, text containing an 'x', and
            // .dll. Names whose tags then fail parsing still match here; Install or Uninstall
            // rejects them later.
            List<string> files = new List<string>(Directory.GetFiles(Application.StartupPath, CNS_PluginDllSerchPattern));
            // Files are sorted ascending by major*1000+minor. "21.1x86" gives 21001 and "22x64"
            // gives 22000, so 21.1 comes first. Names that fail to parse get 214748 as major, a
            // key of 214,748,000, which puts them last.
            files.Sort((p1, p2) =>
            {
                int rVerMajor1 = -1, rVerMinor1 = -1;
                AcadBit bit1 = AcadBit.x64;
                if (!GetVersionFromFileName(p1, out bit1, out rVerMajor1, out rVerMinor1))
                {
                    rVerMajor1 = 214748;
                    rVerMinor1 = 0;
                }

                int rVerMajor2 = -1, rVerMinor2 = -1;
                AcadBit bit2 = AcadBit.x64;
                if (!GetVersionFromFileName(p2, out bit2, out rVerMajor2, out rVerMinor2))
                {
                    rVerMajor2 = 214748;
                    rVerMinor2 = 0;
                }

                // A minor of -1 from a tag without a dot becomes 0, so "22x64" and "22.0x86" tie
                // at 22000. List.Sort is not stable, so the relative order of tied files is not
                // fixed.
                rVerMajor1 = rVerMajor1 < 0 ? 0 : rVerMajor1;
                rVerMinor1 = rVerMinor1 < 0 ? 0 : rVerMinor1;
                rVerMajor2 = rVerMajor2 < 0 ? 0 : rVerMajor2;
                rVerMinor2 = rVerMinor2 < 0 ? 0 : rVerMinor2;
                // The sign of the difference between the two keys gives the order. For versions in
                // the usual two-digit range the keys stay far below the int limit.
                return rVerMajor1 * 1000 + rVerMinor1 - rVerMajor2 * 1000 - rVerMinor2;
            });

            return files;
        }

        /// <summary>
        /// Returns a writable Applications key for every language under every product that has a
        /// subkey named ver, for example
        /// &lt;cadKey&gt;\&lt;product&gt;\2022\&lt;language&gt;\Applications. A missing
        /// Applications key is created. The caller receives open keys and must flush and close
        /// them.
        /// </summary>
        private static RegistryKey[] GetApplocationKey(RegistryKey rootKey, string cadKey, string ver)
        {
            List<RegistryKey> rks = new List<RegistryKey>();
            try
            {
                // The branch is opened for writing. If that fails with an exception, the catch
                // below returns whatever has been collected, which is nothing at this point, and
                // the caller sees no targets.
                RegistryKey allCADkey = rootKey.OpenSubKey(string.Format(@"{0}", cadKey), true);
                if (allCADkey == null)
                {
                    return rks.ToArray();
                }
                foreach (var version in allCADkey.GetSubKeyNames())
                {
                    // Products without the requested year are skipped. ver is a year name produced
                    // by GetRVersion.
                    RegistryKey K2 = allCADkey.OpenSubKey(
                               string.Format(@"{0}\{1}", version, ver), true);
                    if (K2 != null)
                    {
                        foreach (var language in K2.GetSubKeyNames())
                        {
                            RegistryKey rk = K2.OpenSubKey(
                                    string.Format(@"{0}\Applications", language), true);
                            // A language without an Applications key gets one created. As a result
                            // both install and uninstall leave an Applications key behind.
                            if (rk == null)
                            {
                                rk = K2.OpenSubKey(language, true).CreateSubKey(
                                    "Applications", RegistryKeyPermissionCheck.ReadWriteSubTree);
                            }

                            rks.Add(rk);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Keys collected before an exception are still returned. An empty array means the
            // branch is missing or no product has the requested year.
            return rks.ToArray();
        }

        /// <summary>
        /// 获取支持的cad安装版本
        /// </summary>
        /// <param name="rVerMajor">插件声明支持的cad主版本</param>
        /// <param name="rVerMinor">插件声明支持的cad子版本</param>
        /// <param name="rVersion">插件支持的cad版本清单</param>
        /// <returns>具体支持的版本清单</returns>
        private static string[] GetRVersion(int rVerMajor, int rVerMinor, string rVersion)
        {
            // The optional list is upper-cased and split on both ASCII and full-width semicolons,
            // keeping empty entries. Tokens must match exactly, so " 22" with a leading space does
            // not match "22".
            List<string> vers = new List<string>();
            if (!string.IsNullOrEmpty(rVersion))
            {
                vers.AddRange(rVersion?.ToUpper().Split(new char[] { ';', '；' }));
            }

            List<string> rVers = new List<string>();
            // Each handled major maps to one year name. Without a list, minor -1 always yields the
            // year, minor 0 yields it for every major, minor 1 only for 20 and 21, and any other
            // minor yields nothing. With a list, the year needs a matching token and, apart from
            // the cases noted below, minor -1 or 0.
            switch (rVerMajor)
            {
                case 20:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2020");
                                }
                                else if (rVerMinor == 1)
                                {
                                    rVers.Add("2020");
                                }
                            }
                            else
                            {
                                rVers.Add("2020");
                            }
                        }
                        else
                        {
                            // For 20, the list token selects the minor: "20.0" matches minor 0 and
                            // "20" matches minor 1, and both also match -1. For example, list "20"
                            // with a file tagged "20.1x64" gives ["2020"].
                            if (vers.Contains("20.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2020");
                                }
                            }

                            if (vers.Contains("20"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 1)
                                {
                                    rVers.Add("2020");
                                }
                            }
                        }
                    }
                    break;
                case 21:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2021");
                                }
                                else if (rVerMinor == 1)
                                {
                                    rVers.Add("2021");
                                }
                            }
                            else
                            {
                                rVers.Add("2021");
                            }
                        }
                        else
                        {
                            // For 21 only the "21.0" token is recognised. A bare "21" in the list
                            // selects nothing.
                            if (vers.Contains("21.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2021");
                                }
                            }
                        }
                    }
                    break;
                case 22:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2022");
                                }
                            }
                            else
                            {
                                rVers.Add("2022");
                            }
                        }
                        else
                        {
                            // From 22 upward, both "22" and "22.0" are accepted, and only minor -1
                            // or 0 qualifies. A file tagged "22.1x64" therefore maps to no year,
                            // with or without a list.
                            if (vers.Contains("22") || vers.Contains("22.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2022");
                                }
                            }
                        }
                    }
                    break;
                case 23:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2023");
                                }
                            }
                            else
                            {
                                rVers.Add("2023");
                            }
                        }
                        else
                        {
                            if (vers.Contains("23") || vers.Contains("23.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2023");
                                }
                            }
                        }
                    }
                    break;
                case 24:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2024");
                                }
                            }
                            else
                            {
                                rVers.Add("2024");
                            }
                        }
                        else
                        {
                            if (vers.Contains("24") || vers.Contains("24.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2024");
                                }
                            }
                        }
                    }
                    break;
                case 25:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2025");
                                }
                            }
                            else
                            {
                                rVers.Add("2025");
                            }
                        }
                        else
                        {
                            if (vers.Contains("25") || vers.Contains("25.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2025");
                                }
                            }
                        }
                    }
                    break;

                case 26:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2026");
                                }
                            }
                            else
                            {
                                rVers.Add("2026");
                            }
                        }
                        else
                        {
                            if (vers.Contains("26") || vers.Contains("26.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2026");
                                }
                            }
                        }
                    }
                    break;

                case 27:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2027");
                                }
                            }
                            else
                            {
                                rVers.Add("2027");
                            }
                        }
                        else
                        {
                            if (vers.Contains("27") || vers.Contains("27.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2027");
                                }
                            }
                        }
                    }
                    break;

                case 28:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2028");
                                }
                            }
                            else
                            {
                                rVers.Add("2028");
                            }
                        }
                        else
                        {
                            if (vers.Contains("28") || vers.Contains("28.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2028");
                                }
                            }
                        }
                    }
                    break;

                case 29:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2029");
                                }
                            }
                            else
                            {
                                rVers.Add("2029");
                            }
                        }
                        else
                        {
                            if (vers.Contains("29") || vers.Contains("29.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2029");
                                }
                            }
                        }
                    }
                    break;
                case 30:
                    {
                        if (vers.Count < 1)
                        {
                            if (rVerMinor != -1)
                            {
                                if (rVerMinor == 0)
                                {
                                    rVers.Add("2030");
                                }
                            }
                            else
                            {
                                rVers.Add("2030");
                            }
                        }
                        else
                        {
                            if (vers.Contains("30") || vers.Contains("30.0"))
                            {
                                if (rVerMinor == -1 || rVerMinor == 0)
                                {
                                    rVers.Add("2030");
                                }
                            }
                        }
                    }
                    break;
                // A major outside 20 to 30 gives an empty array, which Install and Uninstall
                // report as an unsupported target version.
                default:
                    {
                        //暂时不支持
                    }
                    break;
            }

            return rVers.ToArray();
        }

        /// <summary>
        /// 获取ZWCAD各个版本的配置节点
        /// </summary>
        /// <param name="rootKey">注册表根项</param>
        /// <param name="keyName">配置节点的名称</param>
        /// <returns>节点合集</returns>
        private static RegistryKey[] GetAllVersionProfilesKey(RegistryKey rootKey, string keyName)
        {
            // Walks four levels below the software branch (product, year, language, then each
            // profile under Profiles) and returns a writable keyName subkey for every profile,
            // creating any that is missing. Calling it therefore adds empty config keys even when
            // nothing is later written to them.
            List<RegistryKey> rks = new List<RegistryKey>();
            try
            {
                string softKey = @"Software\EVNOTEC";
                RegistryKey allCADkey = rootKey.OpenSubKey(string.Format(@"{0}", softKey), true);
                if (allCADkey == null)
                {
                    return rks.ToArray();
                }

                foreach (var version in allCADkey.GetSubKeyNames())
                {
                    // Levels above Profiles are opened read-only. Only Profiles and its children
                    // are opened for writing, because values are set there later.
                    RegistryKey datKey = allCADkey.OpenSubKey(version);
                    if (datKey == null)
                    {
                        return rks.ToArray();
                    }
                    foreach (var vername in datKey.GetSubKeyNames())
                    {
                        RegistryKey vernameKey = datKey.OpenSubKey(vername);
                        foreach (string profileName in vernameKey.GetSubKeyNames())
                        {
                            RegistryKey profileKey = vernameKey.OpenSubKey(
                                    string.Format(@"{0}\Profiles", profileName), true);
                            if (profileKey != null)
                            {
                                foreach (string prfname in profileKey.GetSubKeyNames())
                                {
                                    string confKeyName = string.Format(@"{0}\{1}", prfname, keyName);
                                    RegistryKey rk = profileKey.OpenSubKey(confKeyName, true);
                                    if (rk == null)
                                    {
                                        rk = profileKey.CreateSubKey(confKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                                    }

                                    rks.Add(rk);
                                }

                                // The Profiles handle can be closed here because the child keys
                                // opened from it are separate handles that stay usable. The caller
                                // closes those returned keys.
                                profileKey.Flush();
                                profileKey.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Keys gathered before an exception are still returned, so callers can end up updating
            // only some of the profiles.
            return rks.ToArray();
        }

        /// <summary>
        /// 添加信任路径配置
        /// </summary>
        public static void AddConfig(string path, bool append = false)
        {
            // Updates the Variables key of every profile found in HKCU, and in HKLM when elevated.
            // AddTrustedPaths catches every exception, so this call does not throw.
            AddTrustedPaths(path);
        }

        /// <summary>
        /// 删除信任路径配置
        /// </summary>
        public static void RemoveConfig(string path)
        {
            // Reverses AddConfig by removing the same folder and the four domain patterns from
            // every profile that can be reached.
            RemoveTrustedPaths(path);
        }

        /// <summary>
        /// 添加驱动路径配置
        /// </summary>
        private static void AddPrinterConfigDir(string path)
        {
            // Adds path to both printer search lists in each profile's General key. Existing
            // entries are kept, and an entry already present in any letter case is not added
            // again.
            try
            {
                //驱动目录
                string driverDirKey = "PrinterDescDir";

                //设置目录
                string settingDirKey = "PrinterConfigDir";

                List<RegistryKey> rks = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                {
                    rks.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "General"));
                }

                rks.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "General"));

                // Each key gets its own try, so one failing profile does not stop the others. This
                // loop owns the returned keys, and each is flushed and closed here.
                foreach (RegistryKey rk in rks)
                {
                    try
                    {
                        AppendRegStringValue(rk, driverDirKey, path);
                        AppendRegStringValue(rk, settingDirKey, path);
                        rk.Flush();
                        rk.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 删除驱动路径配置
        /// </summary>
        private static void RemovePrinterConfigDir(string path)
        {
            // Reverses AddPrinterConfigDir. Every case-insensitive occurrence of path is dropped
            // from both lists, and the remaining entries keep their order and letter case.
            try
            {
                //驱动目录
                string driverDirKey = "PrinterDescDir";

                //设置目录
                string settingDirKey = "PrinterConfigDir";

                List<RegistryKey> rks = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                {
                    rks.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "General"));
                }

                rks.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "General"));

                foreach (RegistryKey rk in rks)
                {
                    try
                    {
                        RemoveRegStringValue(rk, driverDirKey, path);
                        RemoveRegStringValue(rk, settingDirKey, path);
                        rk.Flush();
                        rk.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 添加信任路径和信任域名
        /// </summary>
        private static void AddTrustedPaths(string path)
        {
            try
            {
                //信任路径配置节点名称
                string TArchkeyName = "TRUSTEDPATHS";
                // TRUSTEDPATHS receives the folder and TRUSTEDDOMAINS receives four wildcard
                // domain patterns. Both are semicolon-separated lists that AppendRegStringValue
                // extends without creating duplicates.
                string domainValueName = "TRUSTEDDOMAINS";

                List<RegistryKey> rks = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                {
                    rks.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "Variables"));
                }

                rks.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "Variables"));

                // HKLM keys come first when elevated, then HKCU keys. A profile present in both
                // hives gets the entries in each.
                foreach (RegistryKey rk in rks)
                {
                    //添加路径
                    try
                    {
                        AppendRegStringValue(rk, TArchkeyName, path);
                        // Each append re-reads the current value, so the four calls build the
                        // domain list one entry at a time, and a second install adds nothing.
                        AppendRegStringValue(rk, domainValueName, "*.vendor-one.example");
                        AppendRegStringValue(rk, domainValueName, "*.vendor-two.example");
                        AppendRegStringValue(rk, domainValueName, "*.vendor-three.example");
                        AppendRegStringValue(rk, domainValueName, "*.vendor-four.example");
                        rk.Flush();
                        rk.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 删除信任路径和信任域名
        /// </summary>
        private static void RemoveTrustedPaths(string path)
        {
            //信任路径配置节点名称
            string TArchkeyName = "TRUSTEDPATHS";
            string domainValueName = "TRUSTEDDOMAINS";

            List<RegistryKey> rks = new List<RegistryKey>();
            if (UtilityHelper.IsAdmin())
            {
                rks.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "Variables"));
            }

            rks.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "Variables"));

            // The order of the domain removals does not matter, because each call re-reads the
            // value and removes only its own entry.
            foreach (RegistryKey rk in rks)
            {
                //移除路径
                try
                {
                    RemoveRegStringValue(rk, TArchkeyName, path);
                    RemoveRegStringValue(rk, domainValueName, "*.vendor-one.example");
                    RemoveRegStringValue(rk, domainValueName, "*.vendor-three.example");
                    RemoveRegStringValue(rk, domainValueName, "*.vendor-two.example");
                    RemoveRegStringValue(rk, domainValueName, "*.vendor-four.example");
                    rk.Flush();
                    rk.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 添加路径的值
        /// </summary>
        private static void AppendRegStringValue(RegistryKey key, string valueName, string value)
        {
            // A missing value reads as null and is treated as an empty list. The comparison list
            // is upper-cased, so the membership test ignores letter case.
            string currPath = key.GetValue(valueName)?.ToString();
            List<string> paths = new List<string>((currPath == null ? string.Empty : currPath.ToUpper()).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            // Example: with current "C:\A;" and value "c:\a" the entry is already present and
            // nothing is written; with current "C:\A;" and value "D:\B" the stored result is
            // "C:\A;D:\B".
            if (!paths.Contains(value.ToUpper()))
            {
                if (string.IsNullOrEmpty(currPath))
                {
                    // An empty or missing value is replaced by value alone, with no leading
                    // separator.
                    key.SetValue(valueName, value);
                }
                else
                {
                    // Whitespace is trimmed first, then leading and trailing semicolons, so no
                    // empty entry appears where the two parts join. Existing entries keep their
                    // letter case, and the new value is stored exactly as given.
                    key.SetValue(valueName, string.Format("{0};{1}", currPath.Trim().Trim(new char[] { ';' }), value));
                }
            }
        }

        /// <summary>
        /// 移除路径的值
        /// </summary>
        private static void RemoveRegStringValue(RegistryKey key, string valueName, string value)
        {
            // A missing value means there is nothing to remove, and nothing is written. An
            // existing value is always rewritten, even when no entry matched.
            object currPaths = key.GetValue(valueName);
            if (currPaths != null)
            {
                string currPath = currPaths.ToString().Trim(new char[] { ';' });
                string upperCurrPath = currPath?.ToUpper();

                // Both lists are split from the same text at the same semicolons, so an index
                // found in upperPaths removes the matching original entry in paths.
                List<string> paths = new List<string>(currPath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                List<string> upperPaths = new List<string>(upperCurrPath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                string setPath = value.ToUpper();
                int index = upperPaths.IndexOf(setPath);
                // The loop removes every case-insensitive match, not only the first. For example,
                // removing "C:\A" from "C:\A;c:\a;D:\X" leaves "D:\X".
                while (index >= 0)
                {
                    paths.RemoveAt(index);
                    upperPaths.RemoveAt(index);
                    index = upperPaths.IndexOf(setPath);
                }

                StringBuilder sb = new StringBuilder();
                foreach (string p in paths)
                {
                    sb.AppendFormat("{0};", p);
                }

                // Drops the semicolon added after the last entry. When every entry has been
                // removed, the value is rewritten as an empty string rather than deleted.
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }

                key.SetValue(valueName, sb.ToString());
            }
        }

        /// <summary>
        /// 复制驱动到CAD安装目录，方便以后其他安装包的使用
        /// </summary>
        public static void CopyPrinterConfig()
        {
            try
            {
                // Files in each of these folders, under the startup directory's Zw folder, are
                // copied to the same-named folder under the application-data Zw folder.
                var printerConfigDirs = new string[] { "Plotters", "Plotters22" };
                foreach (string printerConfigDir in printerConfigDirs)
                {
                    string configDir = Path.Combine(Path.Combine(PathHelper.AppDataPath, "Zw"), printerConfigDir);
                    string srcDir = Path.Combine(Path.Combine(Application.StartupPath, "Zw"), printerConfigDir);
                    if (!Directory.Exists(srcDir))
                    {
                        return;
                    }

                    // The destination is created on demand, and CreateDirectory also creates any
                    // missing parent folders.
                    if (!Directory.Exists(configDir))
                    {
                        Directory.CreateDirectory(configDir);
                    }

                    foreach (string srcFile in Directory.GetFiles(srcDir))
                    {
                        try
                        {
                            string destFile = Path.Combine(configDir, Path.GetFileName(srcFile));
                            // Existing destination files are never overwritten, so changes made
                            // there survive reinstalls. A failed copy is skipped and the next file
                            // is tried.
                            if (!File.Exists(destFile))
                            {
                                File.Copy(srcFile, destFile);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取插件的安装信息
        /// </summary>
        /// <param name="info">本机安装的中望CAD信息</param>
        /// <returns>插件的安装信息</returns>
        public static PluginInstallInfo GetPluginInstallInfo(AcadInstallInfo info)
        {
            // The product subkey name comes from the ini file in the install folder, or a default.
            // info is expected from GetAcadInstallInfos, which only returns entries with non-null
            // DisplayName and InstallLocation, both used here.
            string productName = GetProductName(info.InstallLocation);
            string subKey = @"SOFTWARE\EVNOTEC\" + productName;
            // This uses the same view choice as Install: a 64-bit process looks under Wow6432Node
            // for an x86 CAD, so the lookup finds the keys that Install wrote.
            if (IntPtr.Size == 8 && info.AcadBit == AcadBit.x86)
            {
                //32位程序 访问 64位系统
                subKey = @"SOFTWARE\Wow6432Node\EVNOTEC\" + productName;
            }

            // The year is the first of 2020 and 2022 to 2030 found in the display name, checked in
            // that order. A name that contains 2021, or no listed year at all, falls back to 2021.
            string rVersion = "2021";
            if (info.DisplayName.Contains("2020"))
            {
                rVersion = "2020";
            }
            else if (info.DisplayName.Contains("2022"))
            {
                rVersion = "2022";
            }
            else if (info.DisplayName.Contains("2023"))
            {
                rVersion = "2023";
            }
            else if (info.DisplayName.Contains("2024"))
            {
                rVersion = "2024";
            }
            else if (info.DisplayName.Contains("2025"))
            {
                rVersion = "2025";
            }
            else if (info.DisplayName.Contains("2026"))
            {
                rVersion = "2026";
            }
            else if (info.DisplayName.Contains("2027"))
            {
                rVersion = "2027";
            }
            else if (info.DisplayName.Contains("2028"))
            {
                rVersion = "2028";
            }
            else if (info.DisplayName.Contains("2029"))
            {
                rVersion = "2029";
            }
            else if (info.DisplayName.Contains("2030"))
            {
                rVersion = "2030";
            }

            // The resulting path has the form <branch>\<product>\<year>. Its children are language
            // keys, each holding an Applications key.
            subKey = string.Format(@"{0}\{1}", subKey, rVersion);

            // The machine-wide key is searched first, then the current-user key.
            foreach (var rootKey in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                // The key is opened read-only, so this lookup never creates keys, unlike
                // GetApplocationKey.
                var globalApp = rootKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadSubTree);
                if (globalApp == null)
                {
                    continue;
                }

                foreach (string allUser in globalApp.GetSubKeyNames())
                {
                    RegistryKey appKey = globalApp.OpenSubKey(
                            string.Format(@"{0}\Applications\{1}", allUser, CNS_PluginName));
                    if (appKey != null)
                    {
                        PluginInstallInfo plugin = new PluginInstallInfo();
                        plugin.DESCRIPTION = appKey.GetValue("DESCRIPTION")?.ToString();
                        plugin.LOADCTRLS = appKey.GetValue("LOADCTRLS")?.ToString();
                        plugin.LOADER = appKey.GetValue("LOADER")?.ToString();
                        plugin.MANAGED = appKey.GetValue("MANAGED")?.ToString();
                        // The version comes from the loader file's version resource, so a
                        // registration whose DLL no longer exists yields null here.
                        plugin.Version = GetPluginVersion(plugin.LOADER);

                        // Only a complete entry is returned: LOADCTRLS and LOADER must be present
                        // and the loader file must be readable. Otherwise the search moves to the
                        // next language and then the next hive, and null means nothing usable was
                        // found.
                        if (plugin.LOADCTRLS != null &&
                            plugin.LOADER != null && plugin.Version != null)
                        {
                            return plugin;
                        }
                    }
                }
            }

            return null;
        }

        private static string GetProductName(string path)
        {
            try
            {
                // Any failure, such as a null install path, falls back to the default product
                // name. The same default is passed to ReadIni for when the setting is absent.
                string xmlPath = Path.Combine(path, "ZWCAD.ini");
                if (File.Exists(xmlPath))
                {
                    return UtilityHelper.ReadIni("Product", "ProductName", "ZWCAD", xmlPath);
                }
            }
            catch
            {
            }

            return "ZWCAD";
        }

        /// <summary>
        /// 获取Cad安装信息
        /// </summary>
        /// <param name="uninstallKey">卸载注册表项</param>
        /// <param name="bit">软件位版本类型</param>
        public static AcadInstallInfo[] GetAcadInstallInfos(RegistryKey uninstallKey, AcadBit bit)
        {
            // uninstallKey is an open uninstall key for one registry view. bit is stamped on every
            // entry, so GetPluginInstallInfo can later pick the matching view.
            List<AcadInstallInfo> infos = new List<AcadInstallInfo>();
            try
            {
                foreach (string skKeyStr in uninstallKey.GetSubKeyNames())
                {
                    if (!string.IsNullOrEmpty(skKeyStr))
                    {
                        // Some installers name the uninstall key after the product, so the key
                        // name alone identifies it. Language-pack entries are excluded by both a
                        // localized check and an English word check.
                        if (skKeyStr.StartsWith("ZWCAD", StringComparison.OrdinalIgnoreCase)
                            || skKeyStr.StartsWith("中望CAD", StringComparison.OrdinalIgnoreCase))  //2014
                        {
                            if (!skKeyStr.Contains("语言包") && skKeyStr.ToLower().Contains("language")==false)
                            {
                                RegistryKey zwRootKey = uninstallKey.OpenSubKey(skKeyStr);
                                AcadInstallInfo info = new AcadInstallInfo();
                                info.AcadBit = bit;
                                info.DisplayIcon = zwRootKey.GetValue("DisplayIcon")?.ToString();
                                info.DisplayName = zwRootKey.GetValue("DisplayName")?.ToString();
                                info.DisplayVersion = zwRootKey.GetValue("DisplayVersion")?.ToString();
                                info.InstallDate = zwRootKey.GetValue("InstallDate")?.ToString();
                                info.InstallLocation = zwRootKey.GetValue("InstallLocation")?.ToString();
                                info.Publisher = zwRootKey.GetValue("Publisher")?.ToString();
                                info.CadCompany = CadCompany.ZWCAD;
                                // Entries missing DisplayName, InstallLocation or Publisher are
                                // dropped, which lets later code use DisplayName and
                                // InstallLocation without null checks.
                                if (info.DisplayName != null && info.InstallLocation != null
                                    && info.Publisher != null)
                                {
                                    infos.Add(info);
                                }

                                // continue skips the DisplayName check below for keys already
                                // matched by name, so a key is recorded at most once. A
                                // language-pack key with a product name falls through and is
                                // tested again by its DisplayName.
                                continue;
                            }
                        }

                        //2012 及以下
                        var subHKey = uninstallKey.OpenSubKey(skKeyStr);
                        // Other keys have names that do not reveal the product, so their
                        // DisplayName value is tested with the same prefixes and language-pack
                        // exclusions instead.
                        string subDisplayName = subHKey.GetValue("DisplayName")?.ToString();
                        if (subDisplayName != null)
                        {
                            if (subDisplayName.StartsWith("ZWCAD", StringComparison.OrdinalIgnoreCase)
                                   || subDisplayName.StartsWith("中望CAD", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!subDisplayName.Contains("语言包") && subDisplayName.ToLower().Contains("language") == false)
                                {
                                    AcadInstallInfo info = new AcadInstallInfo();
                                    info.AcadBit = bit;
                                    info.DisplayIcon = subHKey.GetValue("DisplayIcon")?.ToString();
                                    info.DisplayName = subHKey.GetValue("DisplayName")?.ToString();
                                    info.DisplayVersion = subHKey.GetValue("DisplayVersion")?.ToString();
                                    info.InstallDate = subHKey.GetValue("InstallDate")?.ToString();
                                    info.InstallLocation = subHKey.GetValue("InstallLocation")?.ToString();
                                    info.Publisher = subHKey.GetValue("Publisher")?.ToString();
                                    info.CadCompany = CadCompany.ZWCAD;
                                    if (info.DisplayName != null && info.InstallLocation != null
                                        && info.Publisher != null)
                                    {
                                        infos.Add(info);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // The whole scan shares one try block, so an exception on any key ends it, and only
            // entries found before that are returned.
            return infos.ToArray();
        }

        /// <summary>
        /// 获取插件的版本号
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>插件的版本号</returns>
        public static string GetPluginVersion(string fileName)
        {
            // Returns null for an empty path or a missing file. Otherwise it returns the
            // ProductVersion string from the file's version resource, which is null when that
            // field is absent.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            return System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName).ProductVersion;
        }

        /// <summary>
        /// 查看是否是支持的版本
        /// </summary>
        public static bool IsSupport(string versionStr, string setupPath)
        {
            try
            {
                // A version counts as supported when its text contains any year from 2020 to 2030
                // and the install folder holds the executable; "2021 SP1" passes the first test by
                // substring match. A null argument throws inside the try and yields false.
                return (
                    versionStr.Contains("2030") ||
                    versionStr.Contains("2029") ||
                    versionStr.Contains("2028") ||
                    versionStr.Contains("2027") ||
                    versionStr.Contains("2026") ||
                    versionStr.Contains("2025") ||
                    versionStr.Contains("2024") ||
                    versionStr.Contains("2023") ||
                    versionStr.Contains("2022") ||
                    versionStr.Contains("2021") ||
                    versionStr.Contains("2020")
                    ) && File.Exists(Path.Combine(setupPath, "ZWCAD.exe"));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="log">日志内容</param>
        public static void WriteLog(string log, params object[] args)
        {
            // The log lives in a logs folder under the application-data path. AppendAllText
            // creates the file but not that folder, and every failure here is swallowed, so
            // logging never interrupts the caller.
            string loggerFile = Path.Combine(Path.Combine(PathHelper.AppDataPath, "logs"), "Welnolia.Tormetro.Manager.log");
            try
            {
                //限制文件大小
                FileInfo fileInfo = new FileInfo(loggerFile);
                // 10 MB is 10,485,760 bytes. A file at or above that size is renamed with a
                // timestamp suffix, and the next append starts a new file.
                if (fileInfo.Exists &&
                    fileInfo.Length >= 1024 * 1024 * 10)//最大允许10M
                {
                    //移动文件
                    fileInfo.MoveTo(string.Format("{0}.{1}", loggerFile,
                            DateTime.Now.ToString("yyyyMMddHHmmss.fff")));
                }

                // Formatting runs twice. The inner call wraps the template as
                // "[<timestamp>]template\r\n" without reading its braces, then the outer call
                // fills the template's placeholders from args; for example, "x {0}" with "a"
                // becomes "[<timestamp>]x a". A template with unmatched braces makes the outer
                // call throw, and that line is lost.
                File.AppendAllText(loggerFile,
                    string.Format(string.Format("[{0}]{1}\r\n",
                    DateTime.Now.ToString("yyyyMMddHHmmss.fff"), log),
                    args));
            }
            catch
            {
            }
        }

    }
}

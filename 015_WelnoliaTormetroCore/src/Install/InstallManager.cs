/*
 * Registers the plugin DLLs in the application's startup folder with AutoCAD, and removes them
 * again, by writing a loader entry under each matching release's ACAD-* Applications registry key.
 * These keys are written under HKCU, and also under HKLM when UtilityHelper.IsAdmin() is true.
 * GetVersionFromFileName reads the target release and bitness from each file name, and GetRVersion
 * expands them into release key names such as "R24.1". AddConfig then edits the profile keys found
 * under Software\Autodesk\AutoCAD: it appends the startup path to the trusted paths, strips the
 * startup-folder printer folders and adds the AppData Plotters folder. RemoveConfig reverses those
 * edits. Install can also run a TCH registration script, and the static regTchFileNameList stops a
 * script from running twice within one InstallAll pass.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Install
{
    /// <summary>
    /// 安装管理器
    /// </summary>
    class InstallManager
    {
        /// <summary>
        /// Name of the subkey written under each Applications key. Every file name that
        /// GetVersionFromFileName parses must also begin with this prefix.
        /// </summary>
        public const string CNS_PluginName = "Welnolia.Tormetro";

        /// <summary>
        /// Search pattern for Directory.GetFiles. It matches names such as
        /// "Welnolia.Tormetro.24.1x64.dll". A matching file whose tail does not parse is still
        /// returned; GetPlugins sorts it last and Install rejects it.
        /// </summary>
        public const string CNS_PluginDllSerchPattern = CNS_PluginName + ".*x*.dll";

        #region [静态变量]

        /// <summary>
        /// Names of the TCH registration scripts already run. Only InstallAll clears the list, so
        /// repeated direct calls to Install in one process also skip scripts run by earlier calls.
        /// </summary>
        private static List<string> regTchFileNameList = new List<string>();

        #endregion

        /// <summary>
        /// 安装所有运行目录下的插件
        /// </summary>
        /// <returns>成功返回True，失败返回False</returns>
        public static bool InstallAll(bool regTch = true)
        {
            // Clearing here lets each InstallAll pass run every TCH script again, but at most once
            // per pass, however many plugins lead to the same script.
            regTchFileNameList.Clear();
            // Starts false, so with no plugin files in the startup folder the method returns
            // false.
            bool re = false;
            IEnumerable<string> plugins = GetPlugins();
            foreach (var item in plugins)
            {
                // The result is true when any single plugin installs, and a failing file does not
                // stop the loop. Passing installAll as true keeps Install from calling AddConfig
                // for each plugin; it runs once below instead.
                re |= Install(item, string.Empty, true, regTch);
            }
            // Runs even when every Install call failed, so the profile edits happen whenever
            // InstallAll is called.
            AddConfig(Application.StartupPath);
            return re;
        }

        /// <summary>
        /// 卸载所有运行目录下的插件
        /// </summary>
        /// <returns>成功返回True，失败返回False</returns>
        public static bool UninstallAll()
        {
            // Starts false, so an empty startup folder gives false.
            bool re = false;
            IEnumerable<string> plugins = GetPlugins();
            foreach (var item in plugins)
            {
                // Uninstall reports true as soon as the name parses and yields at least one
                // release. The combined result therefore says that some file name was usable, not
                // that a registry key was deleted.
                re |= Uninstall(item, string.Empty);
            }

            // Undoes the trusted-path and printer-folder edits. It also strips the AppData printer
            // folders that AddConfig added.
            RemoveConfig(Application.StartupPath);
            return re;
        }

        /// <summary>
        /// 安装插件
        /// </summary>
        /// <param name="pluginFileName">插件本地路径</param>
        /// <param name="rVersion">指定安装的AutoCAD版本</param>
        /// <param name="regTch">指定是否注册TCH组件</param>
        /// <returns>成功返回True，失败返回False</returns>
        public static bool Install(string pluginFileName, string rVersion, bool installAll = false, bool regTch = true)
        {
            // Checks the path before any parsing or registry access, so a null, empty or missing
            // path only logs and returns false.
            if (string.IsNullOrEmpty(pluginFileName) || !File.Exists(pluginFileName))
            {
                WriteLog("安装失败，找不到打印插件：{0}", pluginFileName);
                return false;
            }

            string pluginFName = Path.GetFileName(pluginFileName);
            // The name must have the form "Welnolia.Tormetro.<version><bit>.dll". The part after
            // the dot that follows the prefix, minus the four-character ".dll", is the tail. For
            // example, "Welnolia.Tormetro.24.1x64.dll" gives the tail "24.1x64". A file name
            // shorter than the prefix plus five characters makes Substring throw.
            string tail = pluginFName.Substring(CNS_PluginName.Length + 1, pluginFName.Length - CNS_PluginName.Length - 1 - 4);
            // Only a starting value; GetVersionFromFileName always overwrites it through the out
            // parameter.
            AcadBit bit = AcadBit.x64;
            int rVerMajor, rVerMinor;
            // Fails when the tail has no x86/x64 suffix or when its numbers do not parse. For
            // example, a tail of "24.1" has no bitness and is rejected here.
            if (!GetVersionFromFileName(pluginFileName, out bit, out rVerMajor, out rVerMinor))
            {
                WriteLog("不支持的插件类型：{0}", pluginFileName);
                return false;
            }
            // IntPtr.Size is 4 in a 32-bit process. Such a process refuses x64 plugins; x86
            // plugins pass in a process of either width.
            if (bit == AcadBit.x64 && IntPtr.Size == 4)
            {
                WriteLog("不支持的插件类型：{0}，当前操作系统只支持x86版本的插件", pluginFileName);
                return false;
            }

            // An empty rVersion means every release that the file name allows. Otherwise rVersion
            // is a ';' separated filter, and an empty result means none of its entries fits the
            // file name.
            string[] rVersions = GetRVersion(rVerMajor, rVerMinor, rVersion);
            if (rVersions.Length < 1)
            {
                WriteLog("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }

            string cadKey = @"SOFTWARE\Autodesk\AutoCAD";
            // A 64-bit process installing an x86 plugin writes under Wow6432Node, the branch the
            // 32-bit registry view maps to. GetPluginInstallInfo and Uninstall pick the same
            // branch, so all three agree on where the entry lives.
            if (IntPtr.Size == 8 && bit == AcadBit.x86)
            {
                cadKey = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD";
            }
            // Becomes true once a TCH script has run, or was found already run in this pass. After
            // that, the remaining Applications keys skip the TCH block.
            bool tchRegisted = false;
            // Set after the first successful write, and it becomes the return value. A later
            // exception in the TCH block cannot reset it.
            bool installed = false;
            foreach (var r in rVersions)
            {
                // Built again for each release, so a release with no installed product key adds
                // nothing and is skipped silently.
                List<RegistryKey> applocKeys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                    applocKeys.AddRange(GetApplocationKey(Registry.LocalMachine, cadKey, r));
                applocKeys.AddRange(GetApplocationKey(Registry.CurrentUser, cadKey, r));
                foreach (var rKey in applocKeys)
                {
                    try
                    {
                        // Reuses an existing plugin key with write access, or creates one, so a
                        // repeated install overwrites the three values in place.
                        RegistryKey subKey = rKey.OpenSubKey(CNS_PluginName, true);
                        if (subKey == null)
                        {
                            subKey = rKey.CreateSubKey(CNS_PluginName);
                        }
                        // LOADER stores the full path as passed in, so the DLL must stay at that
                        // location after installation.
                        subKey.SetValue("LOADER", pluginFileName, RegistryValueKind.String);
                        subKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                        subKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                        subKey.Flush();
                        subKey.Close();
                        installed = true;
                        #region [注册TCH]
                        // The plugin entry is already written by now. A failure in this block is
                        // swallowed by the catch below and does not undo the entry.
                        if (regTch && !tchRegisted)
                        {
                            // Looks for a tch_kernal entry under the same Applications key. Its
                            // LOADER value locates the folder to search for a registration script.
                            subKey = rKey.OpenSubKey("tch_kernal", true);
                            if (subKey != null)
                            {
                                string regFileName = null;
                                string tchLoader = subKey.GetValue("LOADER", string.Empty)?.ToString();
                                subKey.Close();
                                if (!string.IsNullOrEmpty(tchLoader) && File.Exists(tchLoader))
                                {
                                    string tchPath = Path.GetDirectoryName(tchLoader);
                                    // Searches the folder that holds the tch_kernal loader for the
                                    // script matching this plugin's major release. An empty result
                                    // is logged at the else branch.
                                    regFileName = TchHelper.GetTchRegFileName(rVerMajor, tchPath);
                                    if (!string.IsNullOrEmpty(regFileName))
                                    {
                                        // A script already run in this pass counts as registered
                                        // without running it again.
                                        if (regTchFileNameList.Contains(regFileName))
                                            tchRegisted = true;
                                        else
                                        {
                                            // On failure tchRegisted stays false, so the next
                                            // Applications key, or the fallback below, can try
                                            // another script.
                                            tchRegisted = TchHelper.RegistTchCom(regFileName);
                                            if (tchRegisted)
                                            {
                                                WriteLog("注册天正组件:{0}", regFileName);
                                                regTchFileNameList.Add(regFileName);
                                            }
                                            else
                                                WriteLog("天正组件注册脚本{0}执行失败", regFileName);
                                        }
                                    }
                                    else
                                        WriteLog("在路径{0}下找不到COM组件注册脚本", tchPath);
                                }
                            }
                        }
                        #endregion
                        // Flushes and closes the Applications key here, because each key returned
                        // by GetApplocationKey is open with write access.
                        rKey.Flush();
                        rKey.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Fallback used only when a plugin entry was written and no tch_kernal script
            // succeeded. It searches the setup folders reported by TchHelper.GetTArchSetupPath
            // instead.
            if (installed && regTch && !tchRegisted)
            {
                string[] tarchPaths = TchHelper.GetTArchSetupPath();
                foreach (var item in tarchPaths)
                {
                    try
                    {
                        // Unlike the call above, this overload also receives the plugin bitness.
                        // The loop does not stop once a script succeeds, so each folder's script
                        // not yet in regTchFileNameList is run.
                        string regFileName = TchHelper.GetTchRegFileName(rVerMajor, item, bit);
                        if (!string.IsNullOrEmpty(regFileName))
                        {
                            if (regTchFileNameList.Contains(regFileName))
                                tchRegisted = true;
                            else
                            {
                                tchRegisted = TchHelper.RegistTchCom(regFileName);
                                if (tchRegisted)
                                {
                                    WriteLog("注册天正组件:{0}", regFileName);
                                    regTchFileNameList.Add(regFileName);
                                }
                                else
                                    WriteLog("天正组件注册脚本{0}执行失败", regFileName);
                            }
                        }
                        else
                            WriteLog("在路径{0}下找不到COM组件注册脚本", item);
                    }
                    catch (Exception) { }
                }
            }

            // A standalone install applies the profile configuration itself. InstallAll passes
            // true here and calls AddConfig once after all plugins.
            if (!installAll)
                AddConfig(Application.StartupPath);
            // This returns true only if at least one Applications key was written.
            return installed;
        }

        /// <summary>
        /// 卸载本地插件
        /// </summary>
        /// <param name="pluginFileName">插件本地路径</param>
        /// <param name="rVersion">指定卸载的AutoCAD版本</param>
        /// <returns>成功返回True，失败返回False</returns>
        public static bool Uninstall(string pluginFileName, string rVersion)
        {
            // No existence check is made here: only the name is parsed, so a plugin already
            // deleted from disk can still be unregistered. A name shorter than the prefix plus
            // five characters throws from Substring.
            string pluginFName = Path.GetFileName(pluginFileName);
            string tail = pluginFName.Substring(CNS_PluginName.Length + 1, pluginFName.Length - CNS_PluginName.Length - 1 - 4);
            AcadBit bit = AcadBit.x64;
            int rVerMajor, rVerMinor;
            // Uses the same parsing as Install, so only names that Install could accept are
            // unregistered.
            if (!GetVersionFromFileName(pluginFileName, out bit, out rVerMajor, out rVerMinor))
            {
                WriteLog("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            // Uses the same filter semantics as Install. For example, rVersion "24.1" with a
            // major-only file name for release 24 removes the entry from R24.1 only.
            string[] rVersions = GetRVersion(rVerMajor, rVerMinor, rVersion);
            if (rVersions.Length < 1)
            {
                WriteLog("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }


            // Chooses the same registry branch as Install, so the keys that Install wrote are the
            // ones searched here.
            string cadKey = @"SOFTWARE\Autodesk\AutoCAD";
            if (IntPtr.Size == 8 && bit == AcadBit.x86)
            {
                cadKey = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD";
            }

            foreach (var r in rVersions)
            {
                // Covers HKLM only for an administrator, as Install does. A non-admin uninstall
                // leaves HKLM entries in place.
                List<RegistryKey> applocKeys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                    applocKeys.AddRange(GetApplocationKey(Registry.LocalMachine, cadKey, r));
                applocKeys.AddRange(GetApplocationKey(Registry.CurrentUser, cadKey, r));
                foreach (var rKey in applocKeys)
                {
                    try
                    {
                        // Deletes the plugin key together with all its values and subkeys. Keys
                        // without the plugin entry are only flushed and closed.
                        if (rKey.OpenSubKey(CNS_PluginName) != null)
                            rKey.DeleteSubKeyTree(CNS_PluginName);
                        rKey.Flush();
                        rKey.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Reached whenever parsing succeeded, even when no entry existed or every deletion
            // threw.
            return true;
        }

        /// <summary>
        /// Outputs start at x64, -1 and -1, and a minor of -1 means the name gave no minor. The
        /// result is false for an unknown suffix, for non-numeric parts, and for more than two
        /// dot-separated parts, such as "24.1.2x64".
        /// </summary>
        public static bool GetVersionFromFileName(string pluginFileName, out AcadBit bit, out int rVerMajor, out int rVerMinor)
        {
            bit = AcadBit.x64;
            rVerMajor = -1;
            rVerMinor = -1;
            string pluginFName = Path.GetFileName(pluginFileName);
            // This parses the same tail as Install. For example, "Welnolia.Tormetro.24x86.dll"
            // gives "24x86": the bit is x86, the major is 24 and the minor stays -1.
            string tail = pluginFName.Substring(CNS_PluginName.Length + 1, pluginFName.Length - CNS_PluginName.Length - 1 - 4);
            // Compares the suffix in lower case, so "X64" and "x64" are treated alike.
            if (tail.ToLower().EndsWith("x86"))
                bit = AcadBit.x86;
            else if (tail.ToLower().EndsWith("x64"))
                bit = AcadBit.x64;
            else
                return false;
            // Drops the three-character bitness suffix, leaving only the version text, e.g. "24.1"
            // or "24".
            tail = tail.Substring(0, tail.Length - 3);
            // RemoveEmptyEntries lets a doubled or trailing dot pass: "24..1" still splits into
            // "24" and "1".
            string[] rs = tail.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (rs.Length == 1)
            {
                // When TryParse fails it leaves 0 in the out value, not -1. Callers must therefore
                // use the return value, not the numbers, to detect failure.
                if (int.TryParse(rs[0], out rVerMajor))
                    return true;
            }
            else if (rs.Length == 2)
            {
                // Both parts must parse. "24.ax64" fails even though its major alone would be
                // valid.
                if (int.TryParse(rs[0], out rVerMajor) && int.TryParse(rs[1], out rVerMinor))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 获取运行目录下插件本地目录
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> GetPlugins()
        {
            // Lists only the top level of the startup folder; subfolders are not searched.
            List<string> pluginFileNames
                = new List<string>(Directory.GetFiles(Application.StartupPath, CNS_PluginDllSerchPattern));
            // Sorts plugins by release, oldest first, so they are installed in ascending version
            // order.
            pluginFileNames.Sort(new Comparison<string>(delegate (string p1, string p2)
            {
                AcadBit b1;
                int v1Major;
                int v1Minor;
                if (!GetVersionFromFileName(p1, out b1, out v1Major, out v1Minor))
                {
                    // A name that does not parse gets major 214748, giving key 214748000. This
                    // still fits in an int and sorts after any real release.
                    v1Major = 214748;
                    v1Minor = 0;
                }

                AcadBit b2;
                int v2Major;
                int v2Minor;
                if (!GetVersionFromFileName(p2, out b2, out v2Major, out v2Minor))
                {
                    v2Major = 214748;
                    v2Minor = 0;
                }
                // Clamps a missing minor (-1) to 0. For example, "24x64" gets key 24000 and
                // "24.1x86" gets 24001, so the major-only file comes first.
                v1Major = v1Major < 0 ? 0 : v1Major;
                v1Minor = v1Minor < 0 ? 0 : v1Minor;
                v2Major = v2Major < 0 ? 0 : v2Major;
                v2Minor = v2Minor < 0 ? 0 : v2Minor;
                int v1 = v1Major * 1000 + v1Minor;
                int v2 = v2Major * 1000 + v2Minor;
                // Subtracting cannot overflow because both keys lie between 0 and 214748000.
                // List.Sort is not stable, so files with equal keys, such as the x86 and x64
                // builds of one release, keep no fixed order.
                return v1 - v2;
            }));
            return pluginFileNames;
        }

        /// <summary>
        /// 获取指定版本的AutoCAD插件挂载点
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="cadKey"></param>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static RegistryKey[] GetApplocationKey(RegistryKey rootKey, string cadKey, string ver)
        {
            // Returns writable Applications keys, one for each ACAD-* product under cadKey\ver
            // that has one. The caller must close each key. The array is empty when the release
            // key is missing.
            List<RegistryKey> applocKeys = new List<RegistryKey>();

            try
            {
                // The release key itself is opened read-only; only the Applications subkeys below
                // it need write access.
                RegistryKey verKey = rootKey.OpenSubKey($@"{cadKey}\{ver}");

                if (verKey == null)
                {
                    return applocKeys.ToArray();
                }
                string[] productKeyNames = verKey.GetSubKeyNames();
                foreach (var productKey in productKeyNames)
                {
                    // Only product keys whose names begin with "ACAD-" (any case) are searched, so
                    // other product keys under the release are ignored.
                    if (!string.IsNullOrEmpty(productKey) && productKey.StartsWith(@"ACAD-", StringComparison.OrdinalIgnoreCase))
                    {
                        // Opening for write can throw, for example without access rights. The
                        // catch then returns the keys gathered so far, which can be an empty
                        // array.
                        RegistryKey subKey = verKey.OpenSubKey($@"{productKey}\Applications", true);
                        if (subKey == null)
                            continue;
                        applocKeys.Add(subKey);
                    }
                }
            }
            catch (Exception)
            {
            }
            return applocKeys.ToArray();
        }

        /// <summary>
        /// Maps a parsed major/minor and an optional filter to registry release names. The result
        /// is empty when the minor is unknown for that major, or when the filter excludes every
        /// candidate.
        /// </summary>
        private static string[] GetRVersion(int rVerMajor, int rVerMinor, string rVersion)
        {
            List<string> rvs = new List<string>();
            // The filter splits on both the ASCII ';' and the full-width '；'. Entries are matched
            // exactly after upper-casing, so they must look like "24.1": no leading R and no
            // spaces.
            if (!string.IsNullOrEmpty(rVersion))
            {
                rvs.AddRange(rVersion?.ToUpper().Split(new char[] { ';', '；' }));
            }
            List<string> rVers = new List<string>();
            switch (rVerMajor)
            {
                // Each listed major follows one pattern. With no filter, a minor of -1 yields
                // every known minor and a known minor yields itself. With a filter, a release is
                // kept only if it is in the filter and agrees with the minor.
                case 17:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R17.0");
                                break;
                            case 1:
                                rVers.Add("R17.1");
                                break;
                            case 2:
                                rVers.Add("R17.2");
                                break;
                            // A major-only file name, e.g. "17x86", targets R17.0, R17.1 and R17.2
                            // together.
                            case -1:
                                rVers.Add("R17.0");
                                rVers.Add("R17.1");
                                rVers.Add("R17.2");
                                break;
                            // An unknown minor, such as 17.5, yields no release, so Install logs
                            // and returns false.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Example: filter "17.1;17.2" with minor -1 gives R17.1 and R17.2. With
                        // minor 0 the same filter gives nothing, because 17.0 is not in the
                        // filter.
                        if (rvs.Contains("17.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R17.0");
                        }
                        if (rvs.Contains("17.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                                rVers.Add("R17.1");
                        }
                        if (rvs.Contains("17.2"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 2)
                                rVers.Add("R17.2");
                        }
                    }
                    break;
                // Release 18 accepts minors 0 to 2, in the same way as release 17.
                case 18:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R18.0");
                                break;
                            case 1:
                                rVers.Add("R18.1");
                                break;
                            case 2:
                                rVers.Add("R18.2");
                                break;
                            case -1:
                                rVers.Add("R18.0");
                                rVers.Add("R18.1");
                                rVers.Add("R18.2");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("18.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R18.0");
                        }
                        if (rvs.Contains("18.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                                rVers.Add("R18.1");
                        }
                        if (rvs.Contains("18.2"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 2)
                                rVers.Add("R18.2");
                        }
                    }
                    break;
                // Release 19 knows only minors 0 and 1, so a file for 19.2 maps to no release.
                case 19:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R19.0");
                                break;
                            case 1:
                                rVers.Add("R19.1");
                                break;
                            case -1:
                                rVers.Add("R19.0");
                                rVers.Add("R19.1");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("19.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R19.0");
                        }
                        if (rvs.Contains("19.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                                rVers.Add("R19.1");
                        }
                    }
                    break;
                // Release 20 likewise accepts only minors 0 and 1.
                case 20:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R20.0");
                                break;
                            case 1:
                                rVers.Add("R20.1");
                                break;
                            case -1:
                                rVers.Add("R20.0");
                                rVers.Add("R20.1");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("20.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R20.0");
                        }
                        if (rvs.Contains("20.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                                rVers.Add("R20.1");
                        }
                    }
                    break;
                // Release 21 has a single minor, so -1 and 0 give the same one release.
                case 21:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R21.0");
                                break;
                            case -1:
                                rVers.Add("R21.0");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("21.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R21.0");
                        }
                    }
                    break;
                // Release 22 also has a single minor, 0.
                case 22:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R22.0");
                                break;
                            case -1:
                                rVers.Add("R22.0");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("22.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R22.0");
                        }
                    }
                    break;
                // Release 23 accepts minors 0 to 2.
                case 23:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R23.0");
                                break;
                            case 1:
                                rVers.Add("R23.1");
                                break;
                            case 2:
                                rVers.Add("R23.2");
                                break;
                            case -1:
                                rVers.Add("R23.0");
                                rVers.Add("R23.1");
                                rVers.Add("R23.2");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("23.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R23.0");
                        }
                        if (rvs.Contains("23.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                                rVers.Add("R23.1");
                        }
                        if (rvs.Contains("23.2"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 2)
                                rVers.Add("R23.2");
                        }
                    }
                    break;
                // Release 24 accepts minors 0 to 4; a major-only name yields five release keys.
                case 24:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R24.0");
                                break;
                            case 1:
                                rVers.Add("R24.1");
                                break;
                            case 2:
                                rVers.Add("R24.2");
                                break;
                            case 3:
                                rVers.Add("R24.3");
                                break;
                            case 4:
                                rVers.Add("R24.4");
                                break;
                            case -1:
                                rVers.Add("R24.0");
                                rVers.Add("R24.1");
                                rVers.Add("R24.2");
                                rVers.Add("R24.3");
                                rVers.Add("R24.4");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("24.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R24.0");
                        }
                        if (rvs.Contains("24.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                                rVers.Add("R24.1");
                        }
                        if (rvs.Contains("24.2"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 2)
                                rVers.Add("R24.2");
                        }
                        if (rvs.Contains("24.3"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 3)
                                rVers.Add("R24.3");
                        }
                        if (rvs.Contains("24.4"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 4)
                                rVers.Add("R24.4");
                        }
                    }
                    break;
                // Release 25 accepts minors 0 and 1.
                case 25:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R25.0");
                                break;
                            case 1:
                                rVers.Add("R25.1");
                                break;
                            case -1:
                                rVers.Add("R25.0");
                                rVers.Add("R25.1");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("25.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R25.0");
                        }
                        if (rvs.Contains("25.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                                rVers.Add("R25.1");
                        }
                    }
                    break;
                // Release 26 accepts only minor 0.
                case 26:
                    if (rvs.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                rVers.Add("R26.0");
                                break;
                            case -1:
                                rVers.Add("R26.0");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (rvs.Contains("26.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                                rVers.Add("R26.0");
                        }
                    }
                    break;
                default:
                    // Any major not listed above lands here, including majors below 17. With no
                    // filter, a minor of -1 gives .0 to .3: major 27 gives R27.0, R27.1, R27.2 and
                    // R27.3. A specific minor is taken as given.
                    if (rvs.Count < 1)
                    {
                        if (rVerMinor == -1)
                            rVers.AddRange(new string[] { $"R{rVerMajor}.0", $"R{rVerMajor}.1", $"R{rVerMajor}.2", $"R{rVerMajor}.3" });
                        else
                            rVers.Add($"R{rVerMajor}.{rVerMinor}");
                    }
                    else
                    {
                        // With a filter and a minor of -1, .0 to .4 are checked, one more minor
                        // than the unfiltered case above produces.
                        if (rVerMinor == -1)
                        {
                            if (rvs.Contains($"{rVerMajor}.0"))
                                rVers.Add($"R{rVerMajor}.0");
                            if (rvs.Contains($"{rVerMajor}.1"))
                                rVers.Add($"R{rVerMajor}.1");
                            if (rvs.Contains($"{rVerMajor}.2"))
                                rVers.Add($"R{rVerMajor}.2");
                            if (rvs.Contains($"{rVerMajor}.3"))
                                rVers.Add($"R{rVerMajor}.3");
                            if (rvs.Contains($"{rVerMajor}.4"))
                                rVers.Add($"R{rVerMajor}.4");
                        }
                        else
                        {
                            if (rvs.Contains($"{rVerMajor}.{rVerMinor}"))
                                rVers.Add($"R{rVerMajor}.{rVerMinor}");
                        }
                    }
                    break;
            }
            // The order follows the order of the cases above, which is also the order in which
            // Install writes the entries.
            return rVers.ToArray();
        }

        /// <summary>
        /// 获取指定版本的AutoCAD配置挂载点
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private static RegistryKey[] GetAllVersionProfilesKey(RegistryKey rootKey, string keyName)
        {
            // Walks every release key and every product key below Software\Autodesk\AutoCAD, not
            // just ACAD-* ones. It returns a writable Profiles\<profile>\<keyName> key for each
            // profile and creates that key when it is missing. Even a removal call can therefore
            // add empty keys. The caller closes each returned key.
            List<RegistryKey> appProfilesKeys = new List<RegistryKey>();

            try
            {
                string cadKey = @"Software\Autodesk\AutoCAD";
                // A missing AutoCAD key in this root returns an empty array, and the caller's loop
                // does nothing.
                RegistryKey cadinfokey = rootKey.OpenSubKey(cadKey);
                if (cadinfokey == null)
                {
                    return appProfilesKeys.ToArray();
                }
                string[] cadVerNames = cadinfokey.GetSubKeyNames();
                foreach (var cadVerKeyName in cadVerNames)
                {
                    // An exception anywhere in the walk ends it, and the catch returns the keys
                    // collected up to that point.
                    RegistryKey cadVerKey = cadinfokey.OpenSubKey(cadVerKeyName);
                    string[] productKeyNames = cadVerKey.GetSubKeyNames();
                    foreach (var productKeyName in productKeyNames)
                    {
                        // Product keys without a Profiles subkey are skipped.
                        RegistryKey subKey = cadVerKey.OpenSubKey($@"{productKeyName}\Profiles", true);
                        if (subKey != null)
                        {
                            string[] profileNames = subKey.GetSubKeyNames();
                            foreach (var pn in profileNames)
                            {
                                string profileAndKeyName = $@"{pn}\{keyName}";
                                //Try get `New Profile` or `<<Unnamed Profile>>` or other user profile name.
                                RegistryKey profileKey = subKey.OpenSubKey(profileAndKeyName, true);
                                if (profileKey == null)
                                {
                                    profileKey = subKey.CreateSubKey(profileAndKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                                }
                                appProfilesKeys.Add(profileKey);
                            }
                            // Closing the Profiles key does not close the profile keys already
                            // added to the list; those remain open for the caller.
                            subKey.Flush();
                            subKey.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return appProfilesKeys.ToArray();
        }

        /// <summary>
        /// 在配置中添加打印文件位置
        /// </summary>
        /// <param name="path">打印配置路径</param>
        public static void AddConfig(string path, bool append = false)
        {
            // Adds the trusted paths first; the printer folder changes follow and do not depend on
            // it.
            AddTrustedPaths(path);
            // The startup-folder plotter folders are stripped from every profile even on install.
            // Printer paths then point only at the AppData folders, which CopyPrinterConfig fills
            // from the startup folder.
            RemovePrinterConfigDir(Path.Combine(path, "Plotters"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters17.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters17.1"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters18.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters19.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters20.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters21.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters22.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters23.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters24.0"));
            // AddPrinterConfigDir appends a release suffix to this path. For an R24.2 profile,
            // "<AppData>\Plotters" becomes "<AppData>\Plotters24.0", matching a folder name that
            // CopyPrinterConfig uses.
            AddPrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters"));
        }

        /// <summary>
        /// 在配置中移除打印文件位置
        /// </summary>
        /// <param name="path">打印配置路径</param>
        public static void RemoveConfig(string path)
        {
            // Removes the trusted path and the same domain entries that AddTrustedPaths adds.
            RemoveTrustedPaths(path);
            // Each call walks every profile again. The folder names here must match those
            // AddConfig and CopyPrinterConfig use, or stale entries remain.
            RemovePrinterConfigDir(Path.Combine(path, "Plotters"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters17.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters17.1"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters18.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters19.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters20.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters21.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters22.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters23.0"));
            RemovePrinterConfigDir(Path.Combine(path, "Plotters24.0"));
            // Removes the bare AppData path. AddPrinterConfigDir writes it for profiles of
            // releases it does not map to a suffix.
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters"));
            // Removes each suffixed AppData path that AddPrinterConfigDir can write for the
            // releases it maps.
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters17.0"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters17.1"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters18.0"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters19.0"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters20.0"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters21.0"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters22.0"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters23.0"));
            RemovePrinterConfigDir(Path.Combine(PathHelper.AppDataPath, "Plotters24.0"));
        }

        /// <summary>
        /// 在配置中添加打印文件位置
        /// </summary>
        /// <param name="path">打印配置路径</param>
        private static void AddPrinterConfigDir(string path)
        {
            try
            {
                string keyName = @"PrinterDescDir";
                string valName = @"PrinterConfigDir";

                // Collects the General key of every profile found. HKLM profiles are included only
                // for an administrator.
                List<RegistryKey> xuKeys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                    xuKeys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "General"));
                xuKeys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "General"));
                foreach (var xusubKey in xuKeys)
                {
                    try
                    {
                        // The suffix stays empty for releases not matched below, so those profiles
                        // get the bare path.
                        string key = "";
                        // Name is the key's full registry path, so this matches the release
                        // segment. For example, "...\AutoCAD\R17.0\ACAD-...\Profiles\...\General"
                        // contains "\R17.0\".
                        if (xusubKey.Name.Contains(@"\R17.0\"))
                        {
                            key = "17.0";
                            // Removes the bare path before adding the suffixed one, so a profile
                            // of a mapped release never keeps both.
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R17.1\"))
                        {
                            key = "17.1";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R18.0\") || xusubKey.Name.Contains(@"\R18.1\") || xusubKey.Name.Contains(@"\R18.2\"))
                        {
                            key = "18.0";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R19.0\") || xusubKey.Name.Contains(@"\R19.1\") || xusubKey.Name.Contains(@"\R19.2\"))
                        {
                            key = "19.0";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R20.0\") || xusubKey.Name.Contains(@"\R20.1\") || xusubKey.Name.Contains(@"\R20.2\"))
                        {
                            key = "20.0";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R21.0\") || xusubKey.Name.Contains(@"\R21.1\") || xusubKey.Name.Contains(@"\R21.2\"))
                        {
                            key = "21.0";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R22.0\") || xusubKey.Name.Contains(@"\R22.1\") || xusubKey.Name.Contains(@"\R22.2\"))
                        {
                            key = "22.0";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R23.0\") || xusubKey.Name.Contains(@"\R23.1\") || xusubKey.Name.Contains(@"\R23.2\") || xusubKey.Name.Contains(@"\R23.3\"))
                        {
                            key = "23.0";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else if (xusubKey.Name.Contains(@"\R24.0\") || xusubKey.Name.Contains(@"\R24.1\") || xusubKey.Name.Contains(@"\R24.2\") || xusubKey.Name.Contains(@"\R24.3\") || xusubKey.Name.Contains(@"\R24.4\"))
                        {
                            key = "24.0";
                            RemoveRegStringValue(xusubKey, keyName, path);
                            RemoveRegStringValue(xusubKey, valName, path);
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }
                        else
                        {
                            // Unmapped releases, such as R17.2 or R25.0, get the bare path with
                            // nothing removed first.
                            AppendRegStringValue(xusubKey, keyName, $"{path}{key}");
                            AppendRegStringValue(xusubKey, valName, $"{path}{key}");
                        }

                        // Each General key is flushed and closed after its edits. An exception
                        // skips only that profile.
                        xusubKey.Flush();
                        xusubKey.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 在配置中移除打印文件位置
        /// </summary>
        /// <param name="path">打印配置路径</param>
        private static void RemovePrinterConfigDir(string path)
        {
            try
            {
                string keyName = @"PrinterDescDir";
                string valName = @"PrinterConfigDir";

                // The profile walk also creates General keys where they are missing, even though
                // this method only removes values.
                List<RegistryKey> xuKeys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                    xuKeys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "General"));
                xuKeys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "General"));
                foreach (var xusubKey in xuKeys)
                {
                    try
                    {
                        // RemoveRegStringValue leaves a missing value untouched, so profiles
                        // without these values are not given empty ones.
                        RemoveRegStringValue(xusubKey, keyName, path);
                        RemoveRegStringValue(xusubKey, valName, path);
                        xusubKey.Flush();
                        xusubKey.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 在配置中添加信任路径和信任域
        /// </summary>
        /// <param name="path">信任路径</param>
        private static void AddTrustedPaths(string path)
        {
            try
            {
                // Both values are ';' separated lists in each profile's Variables key, and both
                // are edited in every profile found.
                string keyName = @"TRUSTEDPATHS";
                string valName = @"TRUSTEDDOMAINS";

                List<RegistryKey> xuKeys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                    xuKeys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "Variables"));
                xuKeys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "Variables"));
                foreach (var xusubKey in xuKeys)
                {
                    try
                    {
                        // Adds the startup path once: an existing entry that differs only in case
                        // is not added again.
                        AppendRegStringValue(xusubKey, keyName, path);

                        // Each domain pattern is checked for duplicates on its own.
                        // RemoveTrustedPaths removes these same four strings, so the two lists
                        // must be changed together.
                        AppendRegStringValue(xusubKey, valName, "*.alpha-plot.example");
                        AppendRegStringValue(xusubKey, valName, "*.beta-plot.example");
                        AppendRegStringValue(xusubKey, valName, "*.gamma-plot.example");
                        AppendRegStringValue(xusubKey, valName, "*.delta-plot.example");
                        xusubKey.Flush();
                        xusubKey.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 在配置中移除信任路径和信任域
        /// </summary>
        /// <param name="path">信任路径</param>
        private static void RemoveTrustedPaths(string path)
        {
            string keyName = @"TRUSTEDPATHS";
            string valName = @"TRUSTEDDOMAINS";

            // Unlike AddTrustedPaths there is no outer try, but each profile key is still handled
            // inside its own try below.
            List<RegistryKey> xuKeys = new List<RegistryKey>();
            if (UtilityHelper.IsAdmin())
                xuKeys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "Variables"));
            xuKeys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "Variables"));
            foreach (var xusubKey in xuKeys)
            {
                try
                {
                    // Removing rewrites the list in upper case, as RemoveRegStringValue describes.
                    RemoveRegStringValue(xusubKey, keyName, path);

                    RemoveRegStringValue(xusubKey, valName, "*.alpha-plot.example");
                    RemoveRegStringValue(xusubKey, valName, "*.beta-plot.example");
                    RemoveRegStringValue(xusubKey, valName, "*.gamma-plot.example");
                    RemoveRegStringValue(xusubKey, valName, "*.delta-plot.example");
                    xusubKey.Flush();
                    xusubKey.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 追加注册表字符串值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        private static void AppendRegStringValue(RegistryKey key, string valueName, string value)
        {
            // A missing value is treated as an empty list.
            string rvalue = key.GetValue(valueName)?.ToString();
            // Entries are compared in upper case: with "C:\A;D:\B;", appending "c:\a" writes
            // nothing.
            List<string> v = new List<string>((rvalue == null ? "" : rvalue.ToUpper()).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            if (!v.Contains(value.ToUpper()))
            {
                // A missing or empty value receives the new entry alone.
                if (string.IsNullOrEmpty(rvalue))
                    key.SetValue(valueName, value);
                else
                    key.SetValue(valueName, $"{rvalue.Trim().Trim(';')};{value}");
            }
        }

        /// <summary>
        /// 移除注册表字符串值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        private static void RemoveRegStringValue(RegistryKey key, string valueName, string value)
        {
            object rValueObj = key.GetValue(valueName);
            // A missing value returns without writing, so no empty value is created.
            if (rValueObj == null) return;

            string rValueStr = rValueObj.ToString();
            string rValueStrUp = rValueStr.ToUpper();
            string valueUp = value.ToUpper();

            // The kept list is also built from the upper-cased text, so the value written back is
            // all upper case even when nothing matched. For example, "C:\App;d:\x" minus "c:\app"
            // becomes "D:\X".
            List<string> lrv = new List<string>(rValueStr.ToUpper().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            List<string> lrvUp = new List<string>(rValueStrUp.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            int i;
            i = lrvUp.IndexOf(valueUp);
            // Removes every occurrence, not just the first. Both lists lose the same index, so
            // they stay aligned.
            while (i >= 0)
            {
                lrv.RemoveAt(i);
                lrvUp.RemoveAt(i);
                i = lrvUp.IndexOf(valueUp);
            }
            StringBuilder sb = new StringBuilder();
            foreach (var item in lrv)
            {
                sb.AppendFormat("{0};", item);
            }
            // Drops the trailing ';' left by the loop. When every entry is removed, an empty
            // string is written rather than the value being deleted.
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            key.SetValue(valueName, sb.ToString());
        }

        /// <summary>
        /// 拷贝打印配置
        /// </summary>
        public static void CopyPrinterConfig()
        {
            try
            {
                // The same folder names that AddConfig and RemoveConfig use, so each copied folder
                // matches a configured printer path.
                string[] subDirs = new string[]
                {
                "Plotters",
                "Plotters17.0",
                "Plotters17.1",
                "Plotters18.0",
                "Plotters19.0",
                "Plotters20.0",
                "Plotters21.0",
                "Plotters22.0",
                "Plotters23.0",
                "Plotters24.0",
                };
                foreach (var subDir in subDirs)
                {
                    string appDataDir = Path.Combine(PathHelper.AppDataPath, subDir);
                    string srcDir = Path.Combine(Application.StartupPath, subDir);
                    // A missing source folder is skipped, so only folders shipped in the startup
                    // directory are copied.
                    if (!Directory.Exists(srcDir))
                        continue;
                    // Creates the AppData target only when its source exists.
                    if (!Directory.Exists(appDataDir))
                        Directory.CreateDirectory(appDataDir);
                    // Copies top-level files only; subfolders are not copied.
                    string[] fileNames = Directory.GetFiles(srcDir);
                    foreach (var fileName in fileNames)
                    {
                        try
                        {
                            string pcpFile = Path.Combine(appDataDir, Path.GetFileName(fileName));
                            // An existing file is never overwritten, so copies already in AppData
                            // survive a reinstall. A file that fails to copy is skipped without
                            // affecting the others.
                            if (!File.Exists(pcpFile))
                            {
                                File.Copy(fileName, pcpFile);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch { }
        }

        public static PluginInstallInfo GetPluginInstallInfo(AcadInstallInfo info)
        {
            Version ver = new Version(info.DisplayVersion);
            string rVersion = $"R{ver.Major}.{ver.Minor}";
            string cadKey = @"SOFTWARE\Autodesk\AutoCAD";
            // Uses the same Wow6432Node rule as Install, with the bitness taken from the install
            // info.
            if (IntPtr.Size == 8 && info.AcadBit == AcadBit.x86)
            {
                cadKey = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD";
            }
            cadKey = $@"{cadKey}\{rVersion}";
            // HKLM is searched first, then HKCU.
            foreach (var rootKey in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                // Read-only access is enough here, since this method only reads the entry that
                // Install wrote.
                RegistryKey verKey = rootKey.OpenSubKey(cadKey, RegistryKeyPermissionCheck.ReadSubTree);
                if (verKey == null)
                {
                    continue;
                }
                string[] productKeyNames = verKey.GetSubKeyNames();
                foreach (var productKey in productKeyNames)
                {
                    if (!string.IsNullOrEmpty(productKey) && productKey.StartsWith(@"ACAD-", StringComparison.OrdinalIgnoreCase))
                    {
                        // Product keys without the plugin entry are skipped.
                        RegistryKey subKey = verKey.OpenSubKey($@"{productKey}\Applications\{CNS_PluginName}");
                        if (subKey == null)
                            continue;
                        PluginInstallInfo plugin = new PluginInstallInfo();
                        plugin.DESCRIPTION = subKey.GetValue("DESCRIPTION")?.ToString();
                        plugin.LOADCTRLS = subKey.GetValue("LOADCTRLS")?.ToString();
                        plugin.LOADER = subKey.GetValue("LOADER")?.ToString();
                        plugin.MANAGED = subKey.GetValue("MANAGED")?.ToString();
                        // GetPluginVersion returns null when LOADER is empty or the file is gone,
                        // so an entry whose DLL was deleted is skipped below.
                        plugin.Version = GetPluginVersion(plugin.LOADER);
                        // DESCRIPTION and MANAGED may be null; only LOADCTRLS, LOADER and the file
                        // version are required.
                        if (plugin.LOADCTRLS == null
                            || plugin.LOADER == null
                            || plugin.Version == null)
                            continue;
                        // The first qualifying product key wins, and HKLM is searched before HKCU.
                        return plugin;
                    }
                }
            }
            // Null means no usable entry was found in either root.
            return null;
        }

        /// <summary>
        /// Scans the subkeys of a caller-supplied key for AutoCAD products. The bitness is copied
        /// into each result from the argument rather than read from the registry.
        /// </summary>
        public static AcadInstallInfo[] GetAcadInstallInfos(RegistryKey uninstallKey, AcadBit bit)
        {
            List<AcadInstallInfo> infos = new List<AcadInstallInfo>();
            try
            {
                string[] subKeys = uninstallKey.GetSubKeyNames();
                foreach (var subkeyname in subKeys)
                {
                    // A subkey named "AutoCAD..." is accepted without further checks. Any other
                    // subkey must have Publisher "Autodesk" or "Autodesk, Inc." and a DisplayName
                    // that starts with "AutoCAD 2" or "Autodesk AutoCAD 2".
                    if (string.IsNullOrEmpty(subkeyname) || !subkeyname.StartsWith("AutoCAD", StringComparison.OrdinalIgnoreCase))
                    {
                        RegistryKey xsubKey1 = uninstallKey.OpenSubKey(subkeyname);
                        string publisher1 = xsubKey1.GetValue("Publisher")?.ToString();
                        if (string.IsNullOrEmpty(publisher1) || (!publisher1.Equals("Autodesk", StringComparison.OrdinalIgnoreCase) && !publisher1.Equals("Autodesk, Inc.", StringComparison.OrdinalIgnoreCase)))
                            continue;
                        string displayName1 = xsubKey1.GetValue("DisplayName")?.ToString();
                        if (displayName1 == null || (!displayName1.StartsWith("AutoCAD 2", StringComparison.OrdinalIgnoreCase) && !displayName1.StartsWith("Autodesk AutoCAD 2", StringComparison.OrdinalIgnoreCase)))
                            continue;
                    }

                    // Opens the subkey again for reading, whichever branch admitted it.
                    RegistryKey subKey = uninstallKey.OpenSubKey(subkeyname);
                    AcadInstallInfo info = new AcadInstallInfo();
                    info.AcadBit = bit;
                    info.DisplayIcon = subKey.GetValue("DisplayIcon")?.ToString();
                    info.DisplayName = subKey.GetValue("DisplayName")?.ToString();
                    info.DisplayVersion = subKey.GetValue("DisplayVersion")?.ToString();
                    info.InstallDate = subKey.GetValue("InstallDate")?.ToString();
                    info.InstallLocation = subKey.GetValue("InstallLocation")?.ToString();
                    info.Publisher = subKey.GetValue("Publisher")?.ToString();
                    info.CadCompany = CadCompany.AutoCad;
                    // Skips entries lacking any of these five values; InstallDate alone may be
                    // missing.
                    if (info.DisplayIcon == null
                        || info.DisplayName == null
                        || info.DisplayVersion == null
                        || info.InstallLocation == null
                        || info.Publisher == null)
                        continue;
                    infos.Add(info);
                }
            }
            catch
            {
            }
            return infos.ToArray();
        }

        public static string GetPluginVersion(string fileName)
        {
            // Returns null for an empty or missing path, which GetPluginInstallInfo uses to skip
            // the entry.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;
            // Reads the product version from the file's version resource, not the assembly
            // version.
            FileVersionInfo fileVer = FileVersionInfo.GetVersionInfo(fileName);
            return fileVer.ProductVersion;
        }

        public static bool IsSupport(string versionStr)
        {
            try
            {
                // Requires at least two parts: "17.0" gives true, "16.2" gives false, and "17" or
                // null throw and give false through the catch.
                Version ver = new Version(versionStr);
                if (ver.Major < 17)
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region [Log]
        public static void WriteLog(string log, params object[] args)
        {
            // Writes to logs\Welnolia.Tormetro.Manager.log under PathHelper.AppDataPath.
            // File.AppendAllText does not create the logs folder, so nothing is written until that
            // folder exists.
            string logFilePath = Path.Combine(Path.Combine(PathHelper.AppDataPath, "logs"), "Welnolia.Tormetro.Manager.log");
            try
            {
                FileInfo logFile = new FileInfo(logFilePath);
                // At 10 MiB (10,485,760 bytes) the file is renamed with a millisecond timestamp
                // suffix, and the next append starts a new file.
                if (logFile.Exists && logFile.Length >= 10 * 1024 * 1024)
                {
                    logFile.MoveTo($"{logFilePath}.{DateTime.Now.ToString("yyyyMMddHHmmss.fff")}");
                }
                // The timestamp and message are joined first, and args are applied afterwards, so
                // braces in log act as placeholders. Any exception from formatting or writing
                // drops the entry silently.
                File.AppendAllText(logFilePath, string.Format(string.Format("[{0}]{1}\r\n", DateTime.Now.ToString("yyyyMMddHHmmss.fff"), log), args));
            }
            catch { }
        }
        #endregion
    }
}

/*
 * Registers and unregisters a managed plugin DLL with installed versions of a host CAD application
 * through the Windows registry, and adds or removes matching entries in the host's per-profile
 * settings. Each plugin file name carries a target major/minor version and bitness.
 * GetVersionFromFileName parses it, GetRVersion maps the result to release key names, and
 * GetApplocationKey finds or creates the matching Applications keys in the machine hive (when
 * elevated) and the user hive. Install writes the loader entry there and Uninstall deletes it,
 * while InstallAll and UninstallAll run them over the DLLs beside the executable and then update
 * trusted paths once. The other public methods read back install state, and most failures are
 * swallowed or passed to WriteLog, which appends to a size-rotated log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Install
{
    /// <summary>
    /// All members are static and the only fields are constants, so each call reads and writes the
    /// registry afresh and callers never need an instance.
    /// </summary>
    class GstarInstallManager
    {
        /// <summary>
        /// Name of the subkey written under each Applications key, and also the fixed prefix of
        /// every plugin file name. The parsing in Install, Uninstall and GetVersionFromFileName
        /// cuts exactly this many characters, plus one separator, off the front of the file name.
        /// </summary>
        public const string CNS_PluginName = "Welnolia.Tormetro.Gstar";
        /// <summary>
        /// Wildcard for Directory.GetFiles: the prefix, a dot, anything containing an x, then .dll.
        /// It matches names such as Welnolia.Tormetro.Gstar.24.x64.dll or
        /// Welnolia.Tormetro.Gstar.16.1x86.dll. Files that match the wildcard but not the naming
        /// scheme are still returned, and GetVersionFromFileName rejects them later.
        /// </summary>
        public const string CNS_PluginDllSerchPattern = CNS_PluginName + ".*x*.dll";
        /// <summary>
        /// Installs every plugin DLL found next to the executable, in the ascending version order
        /// produced by GetPlugins. Passing installAll as true suppresses the per-file AddConfig, so
        /// the trusted-path update runs once after the loop. When two files map to the same release
        /// key, the one processed later overwrites LOADER.
        /// </summary>
        public static bool InstallAll()
        {
            bool rslt = false;
            foreach (string item in GetPlugins())
            {
                // The result is true if at least one plugin file registered.
                rslt |= Install(item, string.Empty, true);
            }
            // Runs even when no plugin registered, so the startup folder is added to the trusted
            // paths whatever the loop returned.
            AddConfig(Application.StartupPath);
            return rslt;
        }

        /// <summary>
        /// Mirror of InstallAll: unregisters each plugin found beside the executable, then removes
        /// the startup folder from the trusted paths once. Uninstall returns true whenever a file
        /// name maps to at least one release, so this result reports that some name parsed, not
        /// that any key was actually deleted.
        /// </summary>
        public static bool UninstallAll()
        {
            bool rslt = false;
            foreach (string item in GetPlugins())
            {
                rslt |= Uninstall(item, string.Empty);
            }
            // Called even if every Uninstall returned false, so the trusted-path entries are
            // removed regardless.
            RemoveConfig(Application.StartupPath);
            return rslt;
        }

        /// <summary>
        /// Registers one plugin DLL for the releases its file name targets, optionally narrowed by
        /// rVersion, a list separated by ASCII or full-width semicolons such as 26;27. The user
        /// hive always gets a subkey holding the DLL path, and the machine hive gets one too when
        /// the process is elevated. Returns true if at least one key was written. Returns false for
        /// a missing file, a name that does not parse, an x64 plugin in a 32-bit process, or no
        /// matching release.
        /// </summary>
        public static bool Install(string pluginFileName, string rVersion, bool installAll = false)
        {
            // 检查文件是否存在
            if (string.IsNullOrEmpty(pluginFileName) || !File.Exists(pluginFileName))
            {
                // Logged rather than thrown; callers only see false.
                WriteLog("安装失败，找不到易出图插件：{0}", pluginFileName);
                return false;
            }

            // 获取插件文件名
            string fName = Path.GetFileName(pluginFileName);
            // 获取文件名中后缀前的字符串
            string fileMidStr = fName.Substring(CNS_PluginName.Length + 1, fName.Length - CNS_PluginName.Length - 5);
            AcadBit bit = AcadBit.x64;
            int rVerMajor, rVerMinor;
            //获取Cad信息
            if (!GetVersionFromFileName(pluginFileName, out bit, out rVerMajor, out rVerMinor))
            {
                WriteLog("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            // IntPtr.Size of 4 means the current process is 32-bit, so a plugin whose name ends in
            // x64 is refused here before any registry work.
            if (bit == AcadBit.x64 && IntPtr.Size == 4)
            {
                WriteLog("不支持的插件类型：{0}，当前操作系统只支持x86版本的插件", pluginFileName);
                return false;
            }

            // Example: Welnolia.Tormetro.Gstar.26.x64.dll with an empty rVersion parses to major
            // 26, minor -1, and yields R26 and B26. An empty array means there is nothing to
            // register.
            string[] rVersions = GetRVersion(rVerMajor, rVerMinor, rVersion);

            // 没取到支持的主程序版本
            if (rVersions.Length < 1)
            {
                WriteLog("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }

            // Root under which each product's release keys live. The product level below it is
            // enumerated inside GetApplocationKey, so every product found under this root receives
            // the entry.
            string baseKey = @"SOFTWARE\Gstarsoft";
            // A 64-bit process registering an x86 plugin writes to the Wow6432Node view, where
            // 32-bit programs see their keys on 64-bit Windows. Every other combination uses the
            // plain path.
            if (IntPtr.Size == 8 && bit == AcadBit.x86)	//x64的操作系统编译x86的软件
            {
                baseKey = @"SOFTWARE\Wow6432Node\Gstarsoft";
            }

            // Set as soon as any single key is fully written, so partial success across hives or
            // releases still reports true.
            bool installSuccessed = false;

            // 注册插件
            foreach (string item in rVersions)
            {
                // Built fresh for each release name, so the handles opened for one release are
                // closed within that pass.
                List<RegistryKey> keys = new List<RegistryKey>();
                // The machine hive is tried only when UtilityHelper.IsAdmin returns true. The user
                // hive is always included, so a non-elevated install still registers for the
                // current user.
                if (UtilityHelper.IsAdmin())
                {
                    keys.AddRange(GetApplocationKey(Registry.LocalMachine, baseKey, item));
                }
                keys.AddRange(GetApplocationKey(Registry.CurrentUser, baseKey, item));

                // Each key is handled in its own try block: a failure on one key, such as denied
                // access, is swallowed and the loop moves on to the next.
                foreach (var key in keys)
                {
                    try
                    {
                        // Opened writable and created if absent, so repeating the install just
                        // overwrites the three values instead of failing on an existing key.
                        RegistryKey regKey = key.OpenSubKey(CNS_PluginName, true);
                        if (regKey == null)
                        {
                            regKey = key.CreateSubKey(CNS_PluginName);
                        }
                        // LOADER holds pluginFileName exactly as passed; from InstallAll that is
                        // the full path returned by Directory.GetFiles. MANAGED and LOADCTRLS are
                        // written as DWORDs with fixed values.
                        regKey.SetValue("LOADER", pluginFileName, RegistryValueKind.String);
                        regKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                        regKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                        // Flushing before Close makes the written values reach storage at once
                        // instead of waiting on the registry's deferred write.
                        regKey.Flush();
                        regKey.Close();
                        installSuccessed = true;
                        // The parent Applications key came from GetApplocationKey and is closed
                        // here because nothing uses it after this pass.
                        key.Flush();
                        key.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // InstallAll passes true and calls AddConfig itself after its loop. A single install
            // adds the startup folder to the trusted paths right away.
            if (!installAll)
                AddConfig(Application.StartupPath);

            return installSuccessed;
        }

        /// <summary>
        /// Removes the plugin subkey from every Applications key of the targeted releases. Only the
        /// file name is parsed and no File.Exists check is made, so a plugin can be unregistered
        /// after its DLL is gone. Returns false only when the name does not parse or maps to no
        /// release; otherwise it returns true, whether or not any key existed or could be deleted.
        /// Unlike Install, it never touches the trusted paths.
        /// </summary>
        public static bool Uninstall(string pluginFileName, string rVersion)
        {
            // 获取插件文件名
            string fName = Path.GetFileName(pluginFileName);
            // 获取文件名中后缀前的字符串
            string fileMidStr = fName.Substring(CNS_PluginName.Length + 1, fName.Length - CNS_PluginName.Length - 5);
            AcadBit bit = AcadBit.x64;
            int rVerMajor, rVerMinor;
            //获取Cad信息
            if (!GetVersionFromFileName(pluginFileName, out bit, out rVerMajor, out rVerMinor))
            {
                WriteLog("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            // Resolves the same release list that Install would use for this file name and
            // rVersion, so uninstalling with the same arguments targets the same keys.
            string[] rVersions = GetRVersion(rVerMajor, rVerMinor, rVersion);

            // 没取到支持的主程序版本
            if (rVersions.Length < 1)
            {
                WriteLog("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }

            string baseKey = @"SOFTWARE\Gstarsoft";
            // Same view rule as Install: an x86 plugin handled by a 64-bit process is looked up
            // under Wow6432Node.
            if (IntPtr.Size == 8 && bit == AcadBit.x86)	//x64的操作系统编译x86的软件
            {
                baseKey = @"SOFTWARE\Wow6432Node\Gstarsoft";
            }

            foreach (string item in rVersions)
            {
                List<RegistryKey> keys = new List<RegistryKey>();
                // Same hive rule as Install. Without elevation only the current user's entries are
                // removed, and machine-wide entries stay.
                if (UtilityHelper.IsAdmin())
                {
                    keys.AddRange(GetApplocationKey(Registry.LocalMachine, baseKey, item));
                }
                keys.AddRange(GetApplocationKey(Registry.CurrentUser, baseKey, item));

                foreach (var key in keys)
                {
                    try
                    {
                        // The single-argument DeleteSubKeyTree throws when the subkey is missing,
                        // so existence is checked first. Any other failure is swallowed for that
                        // key alone.
                        if (key.OpenSubKey(CNS_PluginName) != null)
                            key.DeleteSubKeyTree(CNS_PluginName);
                        key.Flush();
                        key.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Reached once version resolution succeeds, regardless of how many keys were found or
            // deleted.
            return true;
        }

        /// <summary>
        /// 获取天正打印机配置目录
        /// </summary>
        /// <param name="registryKey"></param>
        internal static string[] GetTArchSetupPath(RegistryKey registryKey)
        {
            // Collects the Location value of each version child under the first vendor path in the
            // given hive. Missing or empty values are skipped.
            List<string> ret = new List<string>();
            try
            {
                RegistryKey key = registryKey.OpenSubKey(@"SOFTWARE\Tangent\TArch");
                if (key != null)
                {
                    string[] pChilds = key.GetSubKeyNames();
                    foreach (var item in pChilds)
                    {
                        RegistryKey key1 = key.OpenSubKey(item, true);
                        if (key1 != null)
                        {
                            // The string.Empty default turns a missing Location into an empty
                            // string, which the next check drops.
                            string val = key1.GetValue("Location", string.Empty)?.ToString();
                            if (!string.IsNullOrEmpty(val))
                            {
                                ret.Add(val);
                            }
                        }
                    }
                }
                // The second vendor path is read only when the first produced no location, so one
                // call never mixes results from both paths.
                if (ret.Count < 1)
                {
                    // 取不到天正建筑的安装目录
                    key = registryKey.OpenSubKey(@"SOFTWARE\Tangent\TPlugIn");
                    if (key != null)
                    {
                        string[] pChilds = key.GetSubKeyNames();
                        foreach (var item in pChilds)
                        {
                            RegistryKey key1 = key.OpenSubKey(item, true);
                            if (key1 != null)
                            {
                                string val = key1.GetValue("Location", string.Empty)?.ToString();
                                if (!string.IsNullOrEmpty(val))
                                {
                                    ret.Add(val);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception ends the scan early, but the locations gathered before it are still
            // returned.
            return ret.ToArray();
        }

        /// <summary>
        /// 从文件名中获取cad信息
        /// </summary>
        /// <param name="pluginFileName">插件文件名</param>
        /// <param name="bit">cad位数</param>
        /// <param name="rVerMajor">cad大版本</param>
        /// <param name="rVerMinor">cad小版本</param>
        /// <returns>成功与否</returns>
        public static bool GetVersionFromFileName(string pluginFileName, out AcadBit bit, out int rVerMajor, out int rVerMinor)
        {
            // These are the values left on failure. A minor of -1 also means the name gave no
            // minor version, and GetRVersion treats that as matching any minor of the major.
            bit = AcadBit.x64;
            rVerMajor = -1;
            rVerMinor = -1;

            // 获取插件文件名
            string fName = Path.GetFileName(pluginFileName);
            // 获取文件名中后缀前的字符串
            string fileMidStr = fName.Substring(CNS_PluginName.Length + 1, fName.Length - CNS_PluginName.Length - 5);

            // Worked example: Welnolia.Tormetro.Gstar.24.x64.dll has the 23-character prefix, its
            // dot and the four-character .dll removed, leaving 24.x64. That text ends in x64, so
            // bit is x64. The suffix test ignores case.
            if (fileMidStr.ToLower().EndsWith("x86"))
            {
                bit = AcadBit.x86;
            }
            else if (fileMidStr.ToLower().EndsWith("x64"))
            {
                bit = AcadBit.x64;
            }
            else
            {
                // Any other ending rejects the file. Callers treat false as an unsupported plugin
                // type.
                return false;
            }

            // Drops the three bitness characters and splits on dots, discarding empty parts. For
            // example, 24.x64 becomes 24. and then the single part 24, while 16.1x86 becomes 16.1
            // and then the parts 16 and 1.
            string[] vers = fileMidStr.Substring(0, fileMidStr.Length - 3).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // One number sets only the major version and leaves the minor at -1. Two numbers set
            // both. Three or more parts, or any part that is not an integer, give false.
            if (vers.Length == 1)
            {
                if (int.TryParse(vers[0], out rVerMajor))
                {
                    return true;
                }
            }
            else if (vers.Length == 2)
            {
                if (int.TryParse(vers[0], out rVerMajor) && int.TryParse(vers[1], out rVerMinor))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists the plugin DLLs in the executable's folder, sorted by ascending major*1000+minor,
        /// so InstallAll and UninstallAll handle older targets first. Bitness does not affect the
        /// order, and List.Sort is not stable, so files with equal versions can come in either
        /// order.
        /// </summary>
        private static IEnumerable<string> GetPlugins()
        {
            // Application.StartupPath is absolute, so GetFiles yields full paths, and those become
            // the LOADER values written by Install.
            List<string> ret = new List<string>(Directory.GetFiles(Application.StartupPath, CNS_PluginDllSerchPattern));

            ret.Sort(new Comparison<string>((string p1, string p2) =>
            {
                AcadBit bit1, bit2;
                int maj1, maj2, min1, min2;
                if (!GetVersionFromFileName(p1, out bit1, out maj1, out min1))
                {
                    // A name that does not parse gets a very large major value, so it sorts after
                    // every parsed name.
                    maj1 = 214748; min1 = 0;
                }

                if (!GetVersionFromFileName(p2, out bit2, out maj2, out min2))
                {
                    maj2 = 214748; min2 = 0;
                }

                // A missing minor of -1 is clamped to 0, so 24 and 24.0 compare equal. Negative
                // majors are clamped the same way.
                maj1 = maj1 < 0 ? 0 : maj1;
                min1 = min1 < 0 ? 0 : min1;
                maj2 = maj2 < 0 ? 0 : maj2;
                min2 = min2 < 0 ? 0 : min2;

                // Example: 16.1 against 24 gives 16001 - 24000 = -7999, so 16.1 is placed first.
                return maj1 * 1000 + min1 - maj2 * 1000 - min2;
            }));
            return ret;
        }

        /// <summary>
        /// Collects writable Applications keys for one release under every product beneath cadKey
        /// in rootKey. For each product child P it opens P\ver, and for each child S of that key it
        /// opens S\Applications, creating it when absent; Uninstall can therefore also create empty
        /// Applications keys. An error stops the scan and returns what was gathered so far. Install
        /// and Uninstall close each returned key.
        /// </summary>
        private static RegistryKey[] GetApplocationKey(RegistryKey rootKey, string cadKey, string ver)
        {
            List<RegistryKey> rslt = new List<RegistryKey>();
            try
            {
                RegistryKey baseKey = rootKey.OpenSubKey(string.Format(@"{0}", cadKey), true);
                if (baseKey == null) return rslt.ToArray();
                string[] gCads = baseKey.GetSubKeyNames();
                foreach (string gCad in gCads)
                {
                    // ver is a release name from GetRVersion, such as R24 or B26, so this opens a
                    // path like product\R24 and skips products that lack that release.
                    RegistryKey key = baseKey.OpenSubKey(string.Format(@"{0}\{1}", gCad, ver), true);
                    if (key != null)
                    {
                        string[] subKeys = key.GetSubKeyNames();
                        foreach (var subKey in subKeys)
                        {
                            RegistryKey appKey = key.OpenSubKey(string.Format(@"{0}\Applications", subKey), true);
                            // The new key is created with ReadWriteSubTree, so Install can write
                            // the plugin subkey through it immediately.
                            if (appKey == null)
                                appKey = key.OpenSubKey(subKey, true).CreateSubKey(@"Applications", RegistryKeyPermissionCheck.ReadWriteSubTree);
                            rslt.Add(appKey);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return rslt.ToArray();
        }

        /// <summary>
        /// Maps a parsed file version to release key names, optionally filtered by rVersion. With
        /// rVersion empty, a minor of -1 takes every release of that major, and a minor of 0 or 1
        /// picks a single one. With rVersion set, each listed token adds its release only if the
        /// file's minor allows it. Majors outside 16 to 30 give an empty array. Examples: (17, -1,
        /// empty) gives R17.0 and R17.1; (26, 0, 26) gives R26 and B26; (17, 0, 17.1) gives
        /// nothing.
        /// </summary>
        private static string[] GetRVersion(int rVerMajor, int rVerMinor, string rVersion)
        {
            // 输入的版本
            List<string> optinionVers = new List<string>();
            if (!string.IsNullOrEmpty(rVersion))
            {
                // Tokens are uppercased and split on both the ASCII and the full-width semicolon.
                // Empty tokens are kept but never equal any of the version strings tested below.
                optinionVers.AddRange(rVersion?.ToUpper().Split(new char[] { ';', '；' }));
            }

            List<string> lCadVers = new List<string>();
            switch (rVerMajor)
            {
                // Majors 16 and 17 carry point releases in their key names. The token 16.0 needs a
                // minor of -1 or 0, while 16.1 and a bare 16 need a minor of -1 or 1.
                case 16:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R16.0");
                                break;
                            case 1:
                                lCadVers.Add("R16.1");
                                break;
                            case -1:
                                lCadVers.Add("R16.0");
                                lCadVers.Add("R16.1");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("16.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R16.0");
                            }
                        }
                        if (optinionVers.Contains("16.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                            {
                                lCadVers.Add("R16.1");
                            }
                        }
                        if (optinionVers.Contains("16"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                            {
                                lCadVers.Add("R16");
                            }
                        }
                    }
                    break;
                case 17:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R17.0");
                                break;
                            case 1:
                                lCadVers.Add("R17.1");
                                break;
                            case -1:
                                lCadVers.Add("R17.0");
                                lCadVers.Add("R17.1");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("17.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R17.0");
                            }
                        }
                        if (optinionVers.Contains("17.1"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                            {
                                lCadVers.Add("R17.1");
                            }
                        }
                        if (optinionVers.Contains("17"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                            {
                                lCadVers.Add("R17");
                            }
                        }
                    }
                    break;
                // For majors 18 to 20 the key name has no point suffix, so a minor of 0 or 1 both
                // map to the one name, for example R18.
                case 18:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                            case 1:
                                lCadVers.Add("R18");
                                break;
                            case -1:
                                lCadVers.Add("R18");
                                lCadVers.Add("R18");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("18.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R18");
                            }
                        }

                        if (optinionVers.Contains("18"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                            {
                                lCadVers.Add("R18");
                            }
                        }
                    }
                    break;
                case 19:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                            case 1:
                                lCadVers.Add("R19");
                                break;
                            case -1:
                                lCadVers.Add("R19");
                                lCadVers.Add("R19");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("19.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R19");
                            }
                        }

                        if (optinionVers.Contains("19"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                            {
                                lCadVers.Add("R19");
                            }
                        }
                    }
                    break;
                case 20:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                            case 1:
                                lCadVers.Add("R20");
                                break;
                            case -1:
                                lCadVers.Add("R20");
                                lCadVers.Add("R20");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("20.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R20");
                            }
                        }

                        if (optinionVers.Contains("20"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 1)
                            {
                                lCadVers.Add("R20");
                            }
                        }
                    }
                    break;
                // For 21 with rVersion set, only the token 21.0 selects R21; a bare 21 matches
                // nothing.
                case 21:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                            case 1:
                                lCadVers.Add("R21");
                                break;
                            case -1:
                                lCadVers.Add("R21");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("21.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R21");
                            }
                        }
                    }
                    break;
                // For majors 22 to 25 only a minor of -1 or 0 is accepted, and rVersion must name
                // the bare major, such as 24.
                case 22:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R22");
                                break;
                            case -1:
                                lCadVers.Add("R22");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("22"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R22");
                            }
                        }
                    }
                    break;
                case 23:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R23");
                                break;
                            case -1:
                                lCadVers.Add("R23");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("23"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R23");
                            }
                        }
                    }
                    break;
                case 24:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R24");
                                break;
                            case -1:
                                lCadVers.Add("R24");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("24"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R24");
                            }
                        }
                    }
                    break;
                case 25:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R25");
                                break;
                            case -1:
                                lCadVers.Add("R25");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("25"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R25");
                            }
                        }
                    }
                    break;
                // For majors 26 to 30 each release registers under two names, Rnn and Bnn, and
                // either the bare major or its .0 form in rVersion selects both.
                case 26:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R26");
                                lCadVers.Add("B26");
                                break;
                            case -1:
                                lCadVers.Add("R26");
                                lCadVers.Add("B26");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("26"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R26");
                                lCadVers.Add("B26");
                            }
                        }
                        if (optinionVers.Contains("26.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R26");
                                lCadVers.Add("B26");
                            }
                        }
                    }
                    break;
                case 27:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R27");
                                lCadVers.Add("B27");
                                break;
                            case -1:
                                lCadVers.Add("R27");
                                lCadVers.Add("B27");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("27"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R27");
                                lCadVers.Add("B27");
                            }
                        }
                        if (optinionVers.Contains("27.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R27");
                                lCadVers.Add("B27");
                            }
                        }
                    }
                    break;
                case 28:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R28");
                                lCadVers.Add("B28");
                                break;
                            case -1:
                                lCadVers.Add("R28");
                                lCadVers.Add("B28");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("28"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R28");
                                lCadVers.Add("B28");
                            }
                        }
                        if (optinionVers.Contains("28.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R28");
                                lCadVers.Add("B28");
                            }
                        }
                    }
                    break;
                case 29:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R29");
                                lCadVers.Add("B29");
                                break;
                            case -1:
                                lCadVers.Add("R29");
                                lCadVers.Add("B29");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("29"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R29");
                                lCadVers.Add("B29");
                            }
                        }
                        if (optinionVers.Contains("29.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R29");
                                lCadVers.Add("B29");
                            }
                        }
                    }
                    break;
                case 30:
                    if (optinionVers.Count < 1)
                    {
                        switch (rVerMinor)
                        {
                            case 0:
                                lCadVers.Add("R30");
                                lCadVers.Add("B30");
                                break;
                            case -1:
                                lCadVers.Add("R30");
                                lCadVers.Add("B30");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (optinionVers.Contains("30"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R30");
                                lCadVers.Add("B30");
                            }
                        }
                        if (optinionVers.Contains("30.0"))
                        {
                            if (rVerMinor == -1 || rVerMinor == 0)
                            {
                                lCadVers.Add("R30");
                                lCadVers.Add("B30");
                            }
                        }
                    }
                    break;
                // Any other major yields an empty array, which Install and Uninstall log and
                // report as false.
                default:
                    break;
            }

            return lCadVers.ToArray();
        }

        /// <summary>
        /// Gathers one writable child key named keyName for every profile of every release of every
        /// product under the vendor root in rootKey. The path walked is
        /// product\A\B\Profiles\profile\keyName, and the last level is created when absent. Unlike
        /// Install, it never adds Wow6432Node itself. An error ends the scan and returns the keys
        /// gathered so far, and callers close each one.
        /// </summary>
        private static RegistryKey[] GetAllVersionProfilesKey(RegistryKey rootKey, string keyName)
        {
            List<RegistryKey> rslt = new List<RegistryKey>();
            try
            {
                string baseKey = @"Software\Gstarsoft";
                // 主注册表
                RegistryKey baseRKey = rootKey.OpenSubKey(string.Format(@"{0}", baseKey), true);
                if (baseRKey == null) return rslt.ToArray();

                // 宗商
                string[] gCads = baseRKey.GetSubKeyNames();
                foreach (string gCad in gCads)
                {
                    // 公司的子注册表
                    var gCadKey = baseRKey.OpenSubKey(gCad);
                    // If a product key cannot be opened, the whole scan stops here and returns the
                    // keys collected so far instead of moving on to the next product.
                    if (gCadKey == null)
                    {
                        return rslt.ToArray();
                    }

                    string[] allCadVersionKeys = gCadKey.GetSubKeyNames();
                    foreach (string aCadVersionKey in allCadVersionKeys)
                    {
                        RegistryKey acvKey = gCadKey.OpenSubKey(aCadVersionKey);
                        {
                            string[] allVers = acvKey.GetSubKeyNames();

                            foreach (string item in allVers)
                            {
                                RegistryKey key = acvKey.OpenSubKey(string.Format(@"{0}\Profiles", item), true);
                                if (key != null)
                                {
                                    {
                                        string[] subKeys = key.GetSubKeyNames();

                                        foreach (var subKey in subKeys)
                                        {
                                            string fnn = string.Format(@"{0}\{1}", subKey, keyName);
                                            RegistryKey appKey = key.OpenSubKey(fnn, true);
                                            if (appKey == null)
                                                appKey = key.CreateSubKey(fnn,
                                                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                                            rslt.Add(appKey);
                                        }
                                    }
                                    // Closing the Profiles key leaves the child keys already added
                                    // to rslt usable, since each is a separate handle that stays
                                    // open for the caller.
                                    key.Flush();
                                    key.Close();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return rslt.ToArray();
        }

        /// <summary>
        /// Adds path to the trusted-path list of every profile the process can reach, along with a
        /// fixed set of trusted domain patterns, through AddTrustedPaths.
        /// </summary>
        public static void AddConfig(string path, bool append = false)
        {
            // 设置可信任目录
            AddTrustedPaths(path);
        }

        /// <summary>
        /// Reverses AddConfig for path, also removing the fixed domain patterns from every
        /// reachable profile.
        /// </summary>
        public static void RemoveConfig(string path)
        {
            // 设置可信任目录
            RemoveTrustedPaths(path);
        }

        /// <summary>
        /// Appends path to the printer description and printer configuration directory values of
        /// each profile's General key. This covers the user hive and, when elevated, the machine
        /// hive. Existing entries are kept, and AppendRegStringValue skips path if it is already
        /// present in any letter case.
        /// </summary>
        private static void AddPrinterConfigDir(string path)
        {
            try
            {
                string cs = "PrinterDescDir";

                string cs2 = "PrinterConfigDir";

                List<RegistryKey> keys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                {
                    keys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "General"));
                }
                keys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "General"));

                // Each key is updated in its own try, so one failing key does not stop the others.
                // The outer catch covers failures while the keys are being collected.
                foreach (var key in keys)
                {
                    try
                    {
                        AppendRegStringValue(key, cs, path);
                        AppendRegStringValue(key, cs2, path);
                        key.Flush();
                        key.Close();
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
        /// Removes every case-insensitive occurrence of path from the same two values. The other
        /// directories in each list keep their order.
        /// </summary>
        private static void RemovePrinterConfigDir(string path)
        {
            try
            {
                string cs = "PrinterDescDir";

                string cs2 = "PrinterConfigDir";
                List<RegistryKey> keys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                {
                    keys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "General"));
                }
                keys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "General"));
                foreach (var key in keys)
                {
                    try
                    {
                        RemoveRegStringValue(key, cs, path);
                        RemoveRegStringValue(key, cs2, path);
                        key.Flush();
                        key.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds path to TRUSTEDPATHS and four wildcard domain patterns to TRUSTEDDOMAINS in each
        /// profile's Variables key. Repeated calls leave the lists unchanged, because
        /// AppendRegStringValue skips entries already present regardless of case.
        /// </summary>
        private static void AddTrustedPaths(string path)
        {
            try
            {
                string cs = "TRUSTEDPATHS";
                string cs2 = "TRUSTEDDOMAINS";

                List<RegistryKey> keys = new List<RegistryKey>();
                if (UtilityHelper.IsAdmin())
                {
                    keys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "Variables"));
                }
                keys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "Variables"));
                foreach (var key in keys)
                {
                    try
                    {
                        AppendRegStringValue(key, cs, path);
                        AppendRegStringValue(key, cs2, @"*.host-one.example");
                        AppendRegStringValue(key, cs2, @"*.host-two.example");
                        AppendRegStringValue(key, cs2, @"*.host-three.example");
                        AppendRegStringValue(key, cs2, @"*.host-four.example");
                        key.Flush();
                        key.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch{ }
        }

        /// <summary>
        /// No outer try here. GetAllVersionProfilesKey catches its own errors, and each key's
        /// update still runs in its own try.
        /// </summary>
        private static void RemoveTrustedPaths(string path)
        {
            string cs = "TRUSTEDPATHS";
            string cs2 = "TRUSTEDDOMAINS";
            List<RegistryKey> keys = new List<RegistryKey>();
            if (UtilityHelper.IsAdmin())
            {
                keys.AddRange(GetAllVersionProfilesKey(Registry.LocalMachine, "Variables"));
            }
            keys.AddRange(GetAllVersionProfilesKey(Registry.CurrentUser, "Variables"));
            foreach (var key in keys)
            {
                try
                {
                    RemoveRegStringValue(key, cs, path);
                    RemoveRegStringValue(key, cs2, @"*.host-one.example");
                    RemoveRegStringValue(key, cs2, @"*.host-two.example");
                    RemoveRegStringValue(key, cs2, @"*.host-three.example");
                    RemoveRegStringValue(key, cs2, @"*.host-four.example");
                    key.Flush();
                    key.Close();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Adds value to a semicolon-separated registry string unless an equal entry, ignoring
        /// case, is already there. The new entry keeps its own casing and is appended after the old
        /// text, with whitespace and semicolons trimmed from both ends of the old text. Example:
        /// existing C:\A; plus d:\b stores C:\A;d:\b, while adding c:\a changes nothing. A missing
        /// or empty value is replaced by value alone.
        /// </summary>
        private static void AppendRegStringValue(RegistryKey key, string valueName, string value)
        {
            // A non-string value such as a DWORD is turned into its text form, and a missing value
            // becomes null.
            object v = key.GetValue(valueName)?.ToString();
            // Only the comparison list is uppercased; v keeps the stored casing for the rewrite
            // below.
            List<string> rslt = new List<string>((v == null ? string.Empty : v.ToString().ToUpper()).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            if (!rslt.Contains(value.ToUpper()))
            {
                // v is already a string or null here, so the as cast only tests for missing or
                // empty text.
                if (string.IsNullOrEmpty(v as string))
                {
                    key.SetValue(valueName, value);
                }
                else
                {
                    key.SetValue(valueName, string.Format(@"{0};{1}", v.ToString().Trim().Trim(';'), value));
                }
            }
        }

        /// <summary>
        /// Removes every entry equal to value, ignoring case, from a semicolon-separated registry
        /// string and writes the rest back joined by single semicolons. Two lists are split from
        /// the original text and its uppercase copy, and they hold the same entries at the same
        /// positions. Matches are found in the uppercase list while the kept entries retain their
        /// casing. Example: C:\A;c:\b;;C:\B minus C:\b gives C:\A.
        /// </summary>
        private static void RemoveRegStringValue(RegistryKey key, string valueName, string value)
        {
            object v = key.GetValue(valueName);
            // A missing value stays missing instead of being created empty.
            if (v == null) return;
            string r = v.ToString();

            string rStr = r.ToUpper(), vStr = value.ToUpper();
            List<string> rslt = new List<string>(r.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            List<string> rslt2 = new List<string>(rStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            // Indexes are removed from both lists together so they stay aligned for the next
            // IndexOf.
            int index = rslt2.IndexOf(vStr);
            while (index >= 0)
            {
                rslt.RemoveAt(index);
                rslt2.RemoveAt(index);
                index = rslt2.IndexOf(vStr);
            }
            StringBuilder sb = new StringBuilder();
            foreach (var item in rslt)
            {
                sb.AppendFormat(@"{0};", item);
            }
            // Drops the trailing separator. If nothing remains, the value is written as an empty
            // string rather than deleted, and a value with no match is still rewritten without its
            // empty entries.
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            key.SetValue(valueName, sb.ToString());
        }
        /// <summary>
        /// Imports a .reg file silently by starting regedit with /s and the quoted path. Returns
        /// true as soon as the process starts, without waiting for regedit to finish or checking
        /// its exit code. If starting fails, the error is logged and sent as an analytics item, and
        /// false is returned.
        /// </summary>
        public static bool RegistTchCom(string regFile)
        {
            try
            {
                Process.Start("regedit", string.Format(" /s {0}", "\"" + regFile + "\""));
                return true;
            }
            catch(Exception e)
            {
                // The format has one placeholder, so the log line shows the file name; the
                // exception details go to the analytics upload.
                WriteLog("天正组件注册脚本{0}执行失败", regFile, e);
                new ExceptionAnalyticsItem(e, "天正组件注册", false).UploadAsync();
            }
            return false;
        }

        /// <summary>
        /// Copies the bundled plotter files from two folders under a fixed subfolder of the
        /// executable's directory into same-named folders under the application data path. Target
        /// folders are created as needed. Files already present at the target are never
        /// overwritten, so edits made there survive repeated calls. A failure on one file skips
        /// only that file.
        /// </summary>
        public static void CopyPrinterConfig()
        {
            try
            {
                string[] dirs = { "Plotters", "Plotters22" };
                foreach (string dr in dirs)
                {
                    string destDir = Path.Combine(Path.Combine(PathHelper.AppDataPath, "Gstar"), dr);
                    string srcDir = Path.Combine(Path.Combine(Application.StartupPath, "Gstar"), dr);

                    // A missing source folder is skipped without creating the target folder.
                    if (Directory.Exists(srcDir))
                    {
                        if (!Directory.Exists(destDir))
                        {
                            Directory.CreateDirectory(destDir);
                        }

                        string[] readfiles = Directory.GetFiles(srcDir);
                        foreach (string readfile in readfiles)
                        {

                            try
                            {
                                string newfile = Path.Combine(destDir, Path.GetFileName(readfile));

                                // Existing targets are left untouched, so the first copy of each
                                // file is the one that stays.
                                if (!File.Exists(newfile))
                                {
                                    File.Copy(readfile, newfile);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds this plugin's registration for one host install and returns its values, or null
        /// when no complete entry exists. The product name comes from the install's load.rul, and
        /// the release key comes from a year found in DisplayName. Each child's Applications\plugin
        /// key is checked, and the first entry with LOADCTRLS, LOADER and a readable file version
        /// for LOADER wins.
        /// </summary>
        public static PluginInstallInfo GetPluginInstallInfo(AcadInstallInfo info)
        {
            string productName = GetProductName(info.InstallLocation);
            // Only this one product's keys are searched, unlike Install, which covers every
            // product under the root.
            string baseKey = @"SOFTWARE\Gstarsoft\" + productName;
            // Same view rule as Install, but decided by the host's recorded bitness instead of a
            // plugin file name.
            if (IntPtr.Size == 8 && info.AcadBit == AcadBit.x86)	//x64的操作系统编译x86的软件
            {
                baseKey = @"SOFTWARE\Wow6432Node\Gstarsoft\" + productName;
            }

            // 获取Cad参数子注册表key
            string rV = "R21";
            // Years are tested in this order and the first substring found decides. A name
            // containing none of them, or containing 2021, keeps the default R21. 2017 and 2016
            // map to their .0 point releases, as GetRVersion names them for a minor of 0.
            if (info.DisplayName.Contains("2020"))
                rV = "R20";
            else if (info.DisplayName.Contains("2019"))
                rV = "R19";
            else if (info.DisplayName.Contains("2022"))
                rV = "R22";
            else if (info.DisplayName.Contains("2023"))
                rV = "R23";
            else if (info.DisplayName.Contains("2024"))
                rV = "R24";
            else if (info.DisplayName.Contains("2025"))
                rV = "R25";
            else if (info.DisplayName.Contains("2026"))
                rV = "R26";
            else if (info.DisplayName.Contains("2027"))
                rV = "R27";
            else if (info.DisplayName.Contains("2028"))
                rV = "R28";
            else if (info.DisplayName.Contains("2029"))
                rV = "R29";
            else if (info.DisplayName.Contains("2030"))
                rV = "R30";
            else if (info.DisplayName.Contains("2018"))
                rV = "R18";
            else if (info.DisplayName.Contains("2017"))
                rV = "R17.0";
            else if (info.DisplayName.Contains("2016"))
                rV = "R16.0";
            baseKey = string.Format(@"{0}\{1}", baseKey, rV);

            // LocalMachine is searched first, so a machine-wide registration is returned ahead of
            // a per-user one for the same host.
            foreach (var root in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                var key = root.OpenSubKey(baseKey, RegistryKeyPermissionCheck.ReadSubTree);
                // A release key missing in one hive moves the search on to the next hive.
                if (key == null) continue;
                string[] pChilds = key.GetSubKeyNames();
                foreach (var item in pChilds)
                {
                    var k = key.OpenSubKey(string.Format(@"{0}\Applications\{1}", item, CNS_PluginName));
                    if (k != null)
                    {
                        PluginInstallInfo ret = new PluginInstallInfo();
                        ret.DESCRIPTION = k.GetValue("DESCRIPTION")?.ToString();
                        ret.LOADCTRLS = k.GetValue("LOADCTRLS")?.ToString();
                        ret.LOADER = k.GetValue("LOADER")?.ToString();
                        ret.MANAGED = k.GetValue("MANAGED")?.ToString();
                        ret.Version = GetPluginVersion(ret.LOADER);
                        // An entry whose DLL no longer exists gets a null Version from
                        // GetPluginVersion and is skipped, so the search continues with later
                        // children and the user hive.
                        if (ret.LOADCTRLS != null && ret.LOADER != null && ret.Version != null)
                            return ret;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads load.rul in the install folder as plain text and takes the characters between the
        /// opening quote of the first Reg Platform attribute and the next backslash. Example:
        /// &lt;Reg Platform="ProductX\R24" gives ProductX. Falls back to a fixed default name when
        /// the file, the attribute or the backslash is missing, when the name would be empty, or
        /// when reading fails.
        /// </summary>
        private static string GetProductName(string path)
        {
            try
            {
                string fullName = Path.Combine(path, "load.rul");
                if (File.Exists(fullName))
                {
                    string xmlContenxt = File.ReadAllText(fullName);
                    int pos = xmlContenxt.IndexOf("<Reg Platform=\"");
                    if (pos >= 0)
                    {
                        // 15 is the length of `<Reg Platform="`, so productStart points just after the
                        // opening quote. The product name runs up to the next backslash.
                        int productStart = pos + 15;
                        int productEnd = xmlContenxt.IndexOf("\\", productStart);
                        // At least one character must lie between the quote and the backslash;
                        // otherwise control falls through to the default.
                        if (productEnd > productStart)
                        {
                            return xmlContenxt.Substring(productStart, productEnd - productStart);
                        }
                    }
                }
            }
            catch
            {
            }
            return "GstarCAD";
        }

        /// <summary>
        /// Lists host installs found among the subkeys of uninstallKey. A subkey is taken when its
        /// name, or failing that its DisplayName, starts with either of two product prefixes,
        /// compared ignoring case. Bitness comes from each entry's Platform value. Any exception
        /// ends the scan and returns the installs found so far.
        /// </summary>
        public static AcadInstallInfo[] GetAcadInstallInfos(RegistryKey uninstallKey, AcadBit bit)
        {
            List<AcadInstallInfo> ret = new List<AcadInstallInfo>();
            try
            {
                string[] pChilds = uninstallKey.GetSubKeyNames();
                foreach (var item in pChilds)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (item.StartsWith("浩辰CAD", StringComparison.OrdinalIgnoreCase) || item.StartsWith("GstarCAD", StringComparison.OrdinalIgnoreCase))
                        {
                            var k = uninstallKey.OpenSubKey(item);
                            var info = new AcadInstallInfo();
                            try
                            {
                                // Enum.Parse throws on null or on text that is not an AcadBit
                                // name, and the catch turns either case into x64.
                                info.AcadBit = (AcadBit)Enum.Parse(typeof(AcadBit), k.GetValue("Platform")?.ToString());
                            }
                            catch
                            {
                                info.AcadBit = AcadBit.x64;
                            }
                            info.DisplayIcon = k.GetValue("DisplayIcon")?.ToString();
                            info.DisplayName = k.GetValue("DisplayName")?.ToString();
                            info.DisplayVersion = k.GetValue("DisplayVersion")?.ToString();
                            info.InstallDate = k.GetValue("InstallDate")?.ToString();
                            info.InstallLocation = k.GetValue("InstallLocation")?.ToString();
                            info.Publisher = k.GetValue("Publisher")?.ToString();
                            info.CadCompany = CadCompany.浩辰CAD;
                            // An entry is kept only when all three of these values are present;
                            // the other fields may still be null.
                            if (info.DisplayName != null && info.InstallLocation != null && info.Publisher != null)
                                ret.Add(info);
                        }
                        else
                        {
                            // Subkeys whose names lack the prefix are still accepted when their
                            // DisplayName has it, and they are filled in the same way.
                            var k = uninstallKey.OpenSubKey(item);
                            var dName = k.GetValue("DisplayName")?.ToString();
                            if (dName != null)
                            {
                                if (dName.StartsWith("浩辰CAD", StringComparison.OrdinalIgnoreCase) || dName.StartsWith("GstarCAD", StringComparison.OrdinalIgnoreCase))
                                {
                                    var info = new AcadInstallInfo();
                                    try
                                    {
                                        info.AcadBit = (AcadBit)Enum.Parse(typeof(AcadBit), k.GetValue("Platform")?.ToString());
                                    }
                                    catch
                                    {
                                        info.AcadBit = AcadBit.x64;
                                    }
                                    info.DisplayIcon = k.GetValue("DisplayIcon")?.ToString();
                                    info.DisplayName = k.GetValue("DisplayName")?.ToString();
                                    info.DisplayVersion = k.GetValue("DisplayVersion")?.ToString();
                                    info.InstallDate = k.GetValue("InstallDate")?.ToString();
                                    info.InstallLocation = k.GetValue("InstallLocation")?.ToString();
                                    info.Publisher = k.GetValue("Publisher")?.ToString();
                                    info.CadCompany = CadCompany.浩辰CAD;
                                    if (info.DisplayName != null && info.InstallLocation != null && info.Publisher != null)
                                        ret.Add(info);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns the ProductVersion from the file's version resource, or null when the name is
        /// empty or the file does not exist. GetPluginInstallInfo relies on that null to skip
        /// registrations whose DLL is gone.
        /// </summary>
        public static string GetPluginVersion(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return null;
            return FileVersionInfo.GetVersionInfo(fileName).ProductVersion;
        }

        /// <summary>
        /// True when versionStr contains a year from 2016 to 2030 and the host executable exists
        /// either directly in setupPath or in a fixed subfolder of it. A null argument throws
        /// inside the try, and the catch returns false.
        /// </summary>
        public static bool IsSupport(string versionStr, string setupPath)
        {
            try
            {
                return (versionStr.Contains("2030")
                    || versionStr.Contains("2029")
                    || versionStr.Contains("2028")
                    || versionStr.Contains("2027")
                    || versionStr.Contains("2026")
                    || versionStr.Contains("2025")
                    || versionStr.Contains("2024")
                    || versionStr.Contains("2023")
                    || versionStr.Contains("2022")
                    || versionStr.Contains("2021")
                    || versionStr.Contains("2020")
                    || versionStr.Contains("2019")
                    || versionStr.Contains("2018")
                    || versionStr.Contains("2017")
                    || versionStr.Contains("2016"))
                    && (File.Exists(Path.Combine(setupPath, "gcad.exe")) || File.Exists(Path.Combine(setupPath, @"GstarCAD\gcad.exe")));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Appends one timestamped line to the manager log under the application data path. Once
        /// the file has reached 10 MB, it is renamed with a timestamp suffix so that a new file
        /// starts. The message is used as a format string, so placeholders such as {0} are filled
        /// from args and the message must not contain unmatched braces. Format and IO errors are
        /// swallowed, and the line is then not written.
        /// </summary>
        public static void WriteLog(string log, params object[] args)
        {
            string logFileName = Path.Combine(Path.Combine(PathHelper.AppDataPath, "logs"), @"Welnolia.Tormetro.Manager.log");
            try
            {
                FileInfo f = new FileInfo(logFileName);
                // 10 * 1024 * 1024 = 10485760 bytes. The rename happens before the append, so the
                // line that triggers rotation goes into the new file.
                if (f.Exists && f.Length >= 10 * 1024 * 1024)
                {
                    f.MoveTo(string.Format("{0}.{1}", logFileName, DateTime.Now.ToString("yyyyMMddHHmmss.fff")));
                }
                // Example: WriteLog("failed: {0}", "a.dll") writes [yyyyMMddHHmmss.fff]failed:
                // a.dll followed by CRLF, with the current time in that pattern.
                File.AppendAllText(logFileName, string.Format(string.Format("[{0}]{1}\r\n", DateTime.Now.ToString("yyyyMMddHHmmss.fff"), log), args));
            }
            catch
            {
            }
        }
    }
}

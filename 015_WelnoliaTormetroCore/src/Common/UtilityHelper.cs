/*
 * Static helpers shared across the program: an admin check, a retry loop with growing pauses and
 * the file helpers built on it, a managed INI reader and writer, MD5 hex digests, PE bitness, Unix
 * milliseconds, device identifiers, tolerant double comparisons, attribute-name matching and
 * WinForms thread dispatch. The INI methods share one path. ReadIniLines loads every line in an
 * encoding chosen from the BOM, FindSection marks the section's line range, and ParseKey splits
 * key lines. WriteIniLines then writes the whole list back in the same encoding. Admin and device
 * lookups log failures at debug level and return false, null or empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     常用工具：INI读写(托管实现)、MD5、重试、浮点比较、设备信息、链接
    /// </summary>
    internal static class UtilityHelper
    {
        #region 权限与重试

        public static bool IsAdmin()
        {
            try
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // IsInRole checks the token the process runs with, so under UAC an administrator
                // account that is not elevated gets false.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception ex)
            {
                Logger.Default.Debug("IsAdmin", ex);
                return false;
            }
        }

        /// <summary>
        ///     执行操作，失败时间隔重试，共 retries 次；最后一次仍失败时 rethrow 则抛出，否则记录日志
        /// </summary>
        public static void TryAction(Action action, int retries, bool rethrow = false)
        {
            // Attempt i runs once, and after a failure the pause is 100·i ms. With retries = 3 the
            // sequence is: try, sleep 100 ms, try, sleep 200 ms, try, then give up. With retries
            // of 0 or 1 the first failure is already final.
            for (int i = 1; ; i++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    if (i >= retries)
                    {
                        if (rethrow)
                        {
                            // A bare throw keeps the original stack trace of the last failure.
                            throw;
                        }
                        Logger.Default.Error(string.Format("重试{0}次后仍失败", retries), ex);
                        return;
                    }
                    Logger.Default.Debug(string.Format("第{0}次执行失败，稍后重试", i), ex);
                    Thread.Sleep(100 * i);
                }
            }
        }

        public static void CopyFile(string source, string target, bool overwrite, int retries)
        {
            // Copy always rethrows after the final attempt, so callers see why it failed.
            TryAction(() => File.Copy(source, target, overwrite), retries, true);
        }

        public static void DeleteFile(string path, bool rethrow, int retries)
        {
            TryAction(() =>
            {
                // A missing file is not an error, so deleting an absent path succeeds on the first
                // try.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }, retries, rethrow);
        }

        /// <summary>
        ///     文件存在且无法独占打开时视为被占用
        /// </summary>
        public static bool IsOccupied(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                // Opening read/write with FileShare.None fails while any other handle is open, and
                // that failure is the "occupied" signal. The stream is closed again immediately.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Denied access, such as on a read-only file, is also reported as occupied.
                return true;
            }
        }

        #endregion

        #region INI

        /// <summary>
        ///     读取INI值，节与键不区分大小写；不存在时返回 defaultValue
        /// </summary>
        public static string ReadIni(string section, string key, string defaultValue, string path)
        {
            if (!File.Exists(path))
            {
                return defaultValue;
            }
            List<string> lines = ReadIniLines(path);
            int start, end;
            if (!FindSection(lines, section, out start, out end))
            {
                return defaultValue;
            }
            // Only lines between the header and the next header are searched. The first matching
            // key wins, and an empty value is returned as empty, not as defaultValue.
            for (int i = start + 1; i < end; i++)
            {
                string name, value;
                if (ParseKey(lines[i], out name, out value) && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
            return defaultValue;
        }

        /// <summary>
        ///     写入INI值；文件、节或键不存在时创建，其它内容保持不变
        /// </summary>
        public static void WriteIni(string section, string key, string value, string path)
        {
            // A missing file starts as an empty list, so the section is appended and the file is
            // created when the lines are written.
            List<string> lines = File.Exists(path) ? ReadIniLines(path) : new List<string>();
            int start, end;
            string line = key + "=" + value;
            if (!FindSection(lines, section, out start, out end))
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            else
            {
                bool found = false;
                int last = start;
                for (int i = start + 1; i < end; i++)
                {
                    string name, old;
                    if (ParseKey(lines[i], out name, out old) && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the first matching key is replaced; later duplicates stay as they
                        // are.
                        lines[i] = line;
                        found = true;
                        break;
                    }
                    // last tracks the final non-blank line of the section, so a new key lands
                    // after existing content rather than after blank lines that separate it from
                    // the next header.
                    if (lines[i].Trim().Length > 0)
                    {
                        last = i;
                    }
                }
                if (!found)
                {
                    // Example: for ["[A]","x=1","","[B]"], writing y=2 in A gives last = 1, so the
                    // result is ["[A]","x=1","y=2","","[B]"]. A section with only a header gets
                    // the key right under it.
                    lines.Insert(last + 1, line);
                }
            }
            WriteIniLines(path, lines);
        }

        /// <summary>
        ///     删除整个节
        /// </summary>
        public static void DeleteIniSection(string section, string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            List<string> lines = ReadIniLines(path);
            int start, end;
            if (FindSection(lines, section, out start, out end))
            {
                // end − start covers the header and every line up to the next header, including
                // comments and blanks. If a section name appears twice, only the first copy is
                // removed.
                lines.RemoveRange(start, end - start);
                WriteIniLines(path, lines);
            }
        }

        private static List<string> ReadIniLines(string path)
        {
            return new List<string>(File.ReadAllLines(path, IniEncoding(path)));
        }

        private static void WriteIniLines(string path, List<string> lines)
        {
            // An existing file keeps its detected encoding, and a new file is written as UTF-8
            // without BOM.
            Encoding encoding = File.Exists(path) ? IniEncoding(path) : new UTF8Encoding(false);
            File.WriteAllLines(path, lines.ToArray(), encoding);
        }

        /// <summary>
        ///     带BOM的文件按BOM读写，其它按UTF-8(无BOM)
        /// </summary>
        private static Encoding IniEncoding(string path)
        {
            byte[] head = new byte[3];
            int count;
            using (var stream = File.OpenRead(path))
            {
                // Short files may return fewer than three bytes, and count guards each test, so an
                // empty file falls through to UTF-8 without BOM.
                count = stream.Read(head, 0, 3);
            }
            if (count >= 2 && head[0] == 0xFF && head[1] == 0xFE) return Encoding.Unicode;
            if (count >= 2 && head[0] == 0xFE && head[1] == 0xFF) return Encoding.BigEndianUnicode;
            if (count >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF) return new UTF8Encoding(true);
            return new UTF8Encoding(false);
        }

        /// <summary>
        ///     找到节的起始行，end 为下一节的起始行(或行数)
        /// </summary>
        private static bool FindSection(List<string> lines, string section, out int start, out int end)
        {
            // end starts at Count, so the last section runs to the end of the file.
            start = -1;
            end = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string trimmed = lines[i].Trim();
                if (!trimmed.StartsWith("[") || !trimmed.EndsWith("]"))
                {
                    continue;
                }
                // The first header after the match closes the section; headers before the match
                // are skipped.
                if (start >= 0)
                {
                    end = i;
                    return true;
                }
                // The bracket contents are trimmed and compared ignoring case, so "[ Print ]"
                // matches "print".
                if (string.Equals(trimmed.Substring(1, trimmed.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    start = i;
                }
            }
            return start >= 0;
        }

        private static bool ParseKey(string line, out string name, out string value)
        {
            name = value = null;
            string trimmed = line.TrimStart();
            if (trimmed.StartsWith(";") || trimmed.StartsWith("#"))
            {
                return false;
            }
            // The index is taken on the untrimmed line, so a line starting with "=" is rejected.
            // Leading spaces before "=" pass, though, and give an empty name after trimming.
            int index = line.IndexOf('=');
            if (index <= 0)
            {
                return false;
            }
            name = line.Substring(0, index).Trim();
            // Only the first "=" splits, so "a=b=c" gives name "a" and value "b=c".
            value = line.Substring(index + 1).Trim();
            return true;
        }

        #endregion

        #region MD5、PE、时间戳

        public static string GetMD5FromString(string text)
        {
            using (var md5 = MD5.Create())
            {
                // A null text is hashed as the empty string.
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        public static string GetFileMD5(string fileName)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        private static string ToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // Lowercase pairs, so an MD5 digest becomes 32 hex characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        ///     按PE可选头的 Magic 判断 32/64 位
        /// </summary>
        public static Bit GetPEBit(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                // Offset 0x3C holds the offset of the "PE\0\0" signature, which is 0x00004550 when
                // read little-endian.
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                int peOffset = reader.ReadInt32();
                reader.BaseStream.Seek(peOffset, SeekOrigin.Begin);
                if (reader.ReadUInt32() != 0x00004550)
                {
                    throw new BadImageFormatException("不是PE文件", fileName);
                }
                // Skipping the 20-byte COFF header reaches the optional header's Magic. 0x20B is
                // PE32+, and any other value is reported as 32-bit.
                reader.BaseStream.Seek(20, SeekOrigin.Current);
                ushort magic = reader.ReadUInt16();
                return magic == 0x20B ? Bit.Bit64 : Bit.Bit32;
            }
        }

        /// <summary>
        ///     Unix 时间戳(毫秒)
        /// </summary>
        public static long GetTimeStamp()
        {
            // The cast drops fractional milliseconds.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        #endregion

        #region 设备信息

        public static string GetComUuid()
        {
            return QueryWmi("SELECT UUID FROM Win32_ComputerSystemProduct", "UUID");
        }

        public static string GetDiskSerialNumber()
        {
            return QueryWmi("SELECT SerialNumber FROM Win32_PhysicalMedia", "SerialNumber");
        }

        public static string GetDiskVolumeSerialNumber()
        {
            // Only drive C: is queried.
            return QueryWmi("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID='C:'", "VolumeSerialNumber");
        }

        /// <summary>
        ///     Windows 的 MachineGuid；没有注册表项的系统读 /etc/machine-id
        /// </summary>
        public static string GetWindowsMachineGuid()
        {
            try
            {
                // The 64-bit registry view is opened explicitly so a 32-bit process is not
                // redirected away from the real key.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var value = key?.GetValue("MachineGuid") as string;
                    if (!string.IsNullOrEmpty(value)) return value;
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Debug("GetWindowsMachineGuid", ex);
            }
            try
            {
                if (File.Exists("/etc/machine-id")) return File.ReadAllText("/etc/machine-id").Trim();
            }
            catch (Exception ex)
            {
                Logger.Default.Debug("GetWindowsMachineGuid", ex);
            }
            return null;
        }

        private static string QueryWmi(string query, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    // Returns the first non-blank value across all results, trimmed. No match, or
                    // any WMI error, gives null.
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        var value = item[property] as string;
                        if (!string.IsNullOrEmpty(value) && value.Trim().Length > 0)
                        {
                            return value.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Debug("WMI " + query, ex);
            }
            return null;
        }

        /// <summary>
        ///     第一块启用的非回环网卡的MAC
        /// </summary>
        public static string GetMacByNetworkInterface()
        {
            try
            {
                // "First" follows the order GetAllNetworkInterfaces returns, and interfaces with
                // an empty address are skipped.
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    var bytes = nic.GetPhysicalAddress().GetAddressBytes();
                    if (bytes.Length == 0) continue;
                    // Formatted as uppercase pairs joined by "-", for example 00-1A-2B-3C-4D-5E.
                    return string.Join("-", bytes.Select(b => b.ToString("X2")).ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Debug("GetMacByNetworkInterface", ex);
            }
            return string.Empty;
        }

        #endregion

        #region 比较

        public static bool DoubleEqual(this double a, double b, double tolerance)
        {
            // The tolerance is inclusive: 1.0 and 1.04 with tolerance 0.05 compare equal.
            return Math.Abs(a - b) <= tolerance;
        }

        public static bool DoubleLargerEqual(this double a, double b, double tolerance)
        {
            // a passes when at most tolerance below b: 9.95 counts as ≥ 10 with tolerance 0.1.
            return a >= b - tolerance;
        }

        public static bool DoubleLessEqual(this double a, double b, double tolerance)
        {
            return a <= b + tolerance;
        }

        /// <summary>
        ///     属性名比较：不区分大小写和首尾空白，设置中可用 | 分隔多个名称
        /// </summary>
        public static bool EqualsAttName(string attNames, string tag)
        {
            if (string.IsNullOrEmpty(attNames) || tag == null)
            {
                return false;
            }
            // Each "|"-separated part is trimmed, so "Number | No" matches the tag " no ". A
            // trailing "|" leaves an empty part that matches only a blank tag.
            foreach (var name in attNames.Split('|'))
            {
                if (string.Equals(name.Trim(), tag.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region 界面

        public static void VisitLink(string url)
        {
            try
            {
                // Failures opening the link are logged and not thrown.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("打开链接失败：" + url, ex);
            }
        }

        /// <summary>
        ///     控件未释放时投递到界面线程执行
        /// </summary>
        public static void SafeBeginInvoke(this Control control, Action action)
        {
            // BeginInvoke needs a window handle, so a control whose handle isn't created yet
            // silently drops the action.
            if (control == null || control.IsDisposed || !control.IsHandleCreated)
            {
                return;
            }
            try
            {
                // The control can be disposed between the check and this call; that case is
                // ignored.
                control.BeginInvoke(action);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException ex)
            {
                Logger.Default.Debug("SafeBeginInvoke", ex);
            }
        }

        /// <summary>
        ///     控件未释放时在界面线程同步执行
        /// </summary>
        public static void SafeInvoke(this Control control, Action action)
        {
            if (control == null || control.IsDisposed)
            {
                return;
            }
            // On the UI thread the action runs directly, without the handle check, and its
            // exceptions reach the caller.
            if (!control.InvokeRequired)
            {
                action();
                return;
            }
            try
            {
                // Invoke blocks until the UI thread has run the action and rethrows its
                // exceptions. An ObjectDisposedException, whether from disposal or from the action
                // itself, is swallowed.
                control.Invoke(action);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion
    }
}

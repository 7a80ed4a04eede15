// Stand-in for the host's ZwWinBase library: a small working replacement with only the members
// that ZwMigrator and EvviBex call: the registry through Microsoft.Win32 (Mono keeps it in files),
// folder placeholders, INI files, path and file helpers, and the product library's version.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using ZwBase;

namespace ZwWinBase
{
    public static class SystemRegistry
    {
        private static readonly Dictionary<string, RegistryKey> sHives = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase)
        {
            { "HKEY_CURRENT_USER", Registry.CurrentUser }, { "HKCU", Registry.CurrentUser },
            { "HKEY_LOCAL_MACHINE", Registry.LocalMachine }, { "HKLM", Registry.LocalMachine },
            { "HKEY_CLASSES_ROOT", Registry.ClassesRoot }, { "HKEY_USERS", Registry.Users },
        };

        /// <summary>Opens "HIVE\sub\key". The key is opened for writing whenever the caller may
        /// write through it; it is created when asked; null when it does not exist.</summary>
        public static RegistryKey OpenRegistry(string path, bool isOpenWrite, bool createIfNotExist = false)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string trimmed = path.Trim('\\');
            int cut = trimmed.IndexOf('\\');
            string hiveName = cut < 0 ? trimmed : trimmed.Substring(0, cut);
            RegistryKey hive;
            if (!sHives.TryGetValue(hiveName, out hive)) return null;
            string sub = cut < 0 ? string.Empty : trimmed.Substring(cut + 1);
            return OpenRegistry(hive, sub, isOpenWrite, createIfNotExist);
        }

        public static RegistryKey OpenRegistry(RegistryKey parent, string subKey, bool isOpenWrite, bool createIfNotExist)
        {
            if (parent == null) return null;
            if (string.IsNullOrEmpty(subKey)) return parent;
            RegistryKey key = parent.OpenSubKey(subKey, true);
            if (key == null && createIfNotExist)
                key = parent.CreateSubKey(subKey);
            return key;
        }

        public static RegistryKey GetProductRegistry(string path, bool isOpenWrite, bool createIfNotExist)
        {
            return OpenRegistry(path, isOpenWrite, createIfNotExist);
        }

        public static void SetValue(RegistryKey key, string name, object value, RegistryValueKind kind)
        {
            key.SetValue(name ?? string.Empty, value, kind);
            key.Flush();
        }

        /// <summary>Copies the sub-key "from" with all its values and sub-keys to a new sub-key
        /// "to" of the same parent.</summary>
        public static bool CopyAndRenameKey(RegistryKey parent, string from, string to)
        {
            if (parent == null || string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to)) return false;
            using (RegistryKey src = parent.OpenSubKey(from))
            {
                if (src == null) return false;
                using (RegistryKey dst = parent.CreateSubKey(to))
                    CopyKey(src, dst);
            }
            return true;
        }

        private static void CopyKey(RegistryKey src, RegistryKey dst)
        {
            foreach (string name in src.GetValueNames())
                dst.SetValue(name, src.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), src.GetValueKind(name));
            foreach (string sub in src.GetSubKeyNames())
                using (RegistryKey s = src.OpenSubKey(sub))
                using (RegistryKey d = dst.CreateSubKey(sub))
                    CopyKey(s, d);
        }
    }

    /// <summary>Expands the folder placeholders %installfolder%, %tempfolder%,
    /// %roamablerootfolder%, %localrootfolder% and %userprofilefolder% (any case).</summary>
    public class ZwEnvironmentVarHandle
    {
        private readonly Dictionary<string, string> m_folders;

        public ZwEnvironmentVarHandle(Dictionary<string, string> folders)
        {
            m_folders = folders ?? new Dictionary<string, string>();
        }

        public string Replace(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            foreach (var kv in m_folders)
            {
                if (kv.Value == null) continue;
                text = Regex.Replace(text, Regex.Escape("%" + kv.Key + "%"), kv.Value.Replace("$", "$$"), RegexOptions.IgnoreCase);
            }
            return text;
        }
    }

    /// <summary>Calls into the product's own native library. Here the library is only looked at
    /// as a file: its version resource gives the product version.</summary>
    public static class DllFunList
    {
        private static string sLoaded;

        public static void SetCurrentProcessExplicitAppUserModelID(string appId)
        {
            // Only a Windows shell uses this id (taskbar grouping); nothing to do elsewhere.
        }

        public static IntPtr LoadLibrary(string path)
        {
            if (!File.Exists(path)) return IntPtr.Zero;
            sLoaded = path;
            return new IntPtr(1);
        }

        public static bool FreeLibrary(IntPtr module)
        {
            sLoaded = null;
            return module != IntPtr.Zero;
        }

        /// <summary>The product version of the loaded library (its ProductVersion resource).</summary>
        public static string GetCyvovelVersionString()
        {
            if (sLoaded == null) return string.Empty;
            return FileVersionInfo.GetVersionInfo(sLoaded).ProductVersion ?? string.Empty;
        }
    }

    public class IniFileReader
    {
        private readonly Dictionary<string, Dictionary<string, string>> m_sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFileReader(string path)
        {
            Dictionary<string, string> cur = null;
            foreach (string raw in System.IO.File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!m_sections.TryGetValue(name, out cur))
                        m_sections[name] = cur = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (cur == null || eq <= 0) continue;
                cur[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The value, or null when the section or key is missing.</summary>
        public string ReadValue(string section, string key)
        {
            Dictionary<string, string> sec;
            string value;
            if (section == null || key == null || !m_sections.TryGetValue(section, out sec) || !sec.TryGetValue(key, out value))
                return null;
            return value;
        }
    }
}

namespace ZwWinBase.FileSystem
{
    public class FileSystemException : ZwException
    {
        public FileSystemException(string method, string desc) : base("ZwWinBase.FileSystem", method, desc, FaultLevel.Error) { }
    }

    public static class Path
    {
        /// <summary>Throws when the path is empty or holds characters a path may not hold.</summary>
        public static void ValidatePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new FileSystemException("ValidatePath", "empty path");
            if (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
                throw new FileSystemException("ValidatePath", string.Format("invalid path \"{0}\"", path));
        }

        /// <summary>As ValidatePath, and the path must name a file (not end in a separator).</summary>
        public static void ValidateFilePath(string path)
        {
            ValidatePath(path);
            if (path.EndsWith("\\") || path.EndsWith("/"))
                throw new FileSystemException("ValidateFilePath", string.Format("\"{0}\" is not a file path", path));
        }

        public static bool IsRelativePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return true;
            return !(System.IO.Path.IsPathRooted(path) || (path.Length > 1 && path[1] == ':') || path.StartsWith("\\"));
        }

        public static string GetAbsolutePath(string path)
        {
            return System.IO.Path.GetFullPath(path);
        }

        /// <summary>The folder part of a file path.</summary>
        public static string GetFilePath(string filePath)
        {
            return System.IO.Path.GetDirectoryName(filePath);
        }

        public static void CreateDirectory(string path)
        {
            try
            {
                ValidatePath(path);
                Directory.CreateDirectory(path);
            }
            catch (FileSystemException) { throw; }
            catch (Exception ex)
            {
                throw new FileSystemException("CreateDirectory", ex.Message);
            }
        }

        public static void DeleteADirectory(string path)
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
        }
    }

    public static class File
    {
        public static void Copy(string source, string dest, bool overwrite)
        {
            try
            {
                string dir = System.IO.Path.GetDirectoryName(dest);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                System.IO.File.Copy(source, dest, overwrite);
            }
            catch (Exception ex)
            {
                throw new FileSystemException("Copy", ex.Message);
            }
        }

        public static Stream CreateFile(string path)
        {
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            return new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
        }
    }
}

/*
 * Migrates configuration files from one product version to another. It rewrites paths that start
 * under the old version's config, local-config or install roots so they start under the new
 * version's roots, then copies or merges the files. SimpleDirectPathCopyFileAndWriteRegistry is
 * the main path: it expands %roamablerootfolder%, maps the path to the target version, picks a
 * copy or merge routine by file type, then writes the new path to the registry and logs the step.
 * The merge routines handle three formats: command-group text files, semicolon-keyed font mapping
 * files, and tool-palette XML whose entries are matched by ItemID. Copy and directory failures are
 * rethrown as the program's own exception types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Xml;
using System.Text;
using System.Windows;
using ZwXML;
using ZwBase;
using ZwWinBase;

namespace WelroVex
{
	using ZwRibbonBase;

	/// <summary>
	/// Stateless helpers, apart from the Tuples cache. Every path comparison here ignores case
	/// under the current culture.
	/// </summary>
	public static class MigrateFileUtility
	{
        /// <summary>
        /// 如果有<%roamablerootfolder%>，进行路径替换
        /// </summary>
        public static string ReplaceRoamalerRootFolder(ZaldeLixMigrateContext ctx, string path, ZaldeLixVer ver)
        {
            // A null or empty path comes back as it was.
            if (String.IsNullOrEmpty(path))
                return path;

            string srcRootFolder = MigrateFileUtility.sRoamableRoot;
            // The token must be at index 0, so a token in the middle of the path is left alone.
            // Example: "%roamablerootfolder%\Support\a.fmp" becomes the config root for ver
            // followed by "\Support\a.fmp". No separator is added, so the remainder keeps its own
            // leading backslash.
            if (path.IndexOf(srcRootFolder, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                string destRootFolder = ctx.ZaldeLixConfigFilesRoot(ver, ctx.CurrentLanguage, false);
                // With no config root for this version and language, the token stays in the path
                // rather than being removed with nothing put in its place.
                if (String.IsNullOrEmpty(destRootFolder))
                    return path;
                path = path.Remove(0, srcRootFolder.Length);
                path = destRootFolder + path;
            }
            return path;
        }

        /// <summary>
        /// 获取迁移文件路径
        /// </summary>
        public static string GetMigrateFileFullPath(ZaldeLixMigrateContext ctx, string path, ZaldeLixVer ver)
        {
            // Only the roamable-root token is expanded here; the result is still a path of the
            // source version until it goes through GetCorrespondingFilePathOfCurrentVer.
            return ReplaceRoamalerRootFolder(ctx, path, ver);
        }

		public static string GetCorrespondingFilePathOfCurrentVer(ZaldeLixMigrateContext ctx, string path, ZaldeLixVer fromVer, ZaldeLixVer toVer)
		{
			// Returns null, not the input, when there is no context or path;
			// SimpleDirectPathCopyFileAndWriteRegistry treats that as "nothing to migrate".
			if (ctx == null || string.IsNullOrEmpty(path))
				return null;

			string fromPathConfigRoot = ctx.ZaldeLixConfigFilesRoot(fromVer, ctx.CurrentLanguage, false);
			string curPathConfigRoot = ctx.ZaldeLixConfigFilesRoot(toVer, ctx.CurrentLanguage, false);

			string fromPathRoamableRoot = ctx.ZaldeLixLocalConfigFilesRoot(fromVer, ctx.CurrentLanguage, false);
			string curPathRoamableRoot = ctx.ZaldeLixLocalConfigFilesRoot(toVer, ctx.CurrentLanguage, false);

			string fromPathInstall = ctx.ZaldeLixProductInstallPath(fromVer, ctx.CurrentLanguage, false);
			string curPathInstall = ctx.ZaldeLixProductInstallPath(toVer, ctx.CurrentLanguage, false);

			// The roots are tried in a fixed order (config root, then local config root, then
			// install root) and the first prefix match wins. The path must be strictly longer than
			// the root, so the root folder itself is returned unchanged. Example: with from root
			// "C:\P\2020\" and target root "C:\P\2021\", "C:\P\2020\x\a.pat" becomes "C:\P\2021" +
			// Constan.s_strPathSpliter + "x\a.pat".
			if (path.Length > fromPathConfigRoot.Length && path.IndexOf(fromPathConfigRoot, 0, StringComparison.CurrentCultureIgnoreCase) == 0)
				return curPathConfigRoot.Trim('\\') + Constan.s_strPathSpliter + path.Substring(fromPathConfigRoot.Length).Trim('\\');
			else if (path.Length > fromPathRoamableRoot.Length && path.IndexOf(fromPathRoamableRoot, 0, StringComparison.CurrentCultureIgnoreCase) == 0)
				return curPathRoamableRoot.Trim('\\') + Constan.s_strPathSpliter + path.Substring(fromPathRoamableRoot.Length).Trim('\\');
			else if (path.Length > fromPathInstall.Length && path.IndexOf(fromPathInstall, 0, StringComparison.CurrentCultureIgnoreCase) == 0)
				return curPathInstall.Trim('\\') + Constan.s_strPathSpliter + path.Substring(fromPathInstall.Length).Trim('\\');
			else
				return path;
		}

		/// <summary>
		/// Cache of the three (source root, target root) pairs. Once filled it is returned for
		/// every later call, whatever versions are passed then.
		/// </summary>
		public static List<Tuple<string, string>> Tuples = null;

		/// <summary>
		/// 根据版本和语言的变化，返回对应的数据OriginPath,DestinyPath
		/// </summary>
		public static List<Tuple<string, string>> GetCorrespondingFilePathOfCurrentVerTuple(ZaldeLixMigrateContext ctx, ZaldeLixVer fromVer, ZaldeLixVer toVer)
		{
			// A missing context gives a fresh empty list, which leaves the cache unfilled.
			if (ctx == null)
				return new List<Tuple<string, string>>();
			// After the first successful build, fromVer and toVer are ignored.
			if (Tuples != null)
				return MigrateFileUtility.Tuples;

			string fromPathConfigRoot = ctx.ZaldeLixConfigFilesRoot(fromVer, ctx.CurrentLanguage, false);
			string curPathConfigRoot = ctx.ZaldeLixConfigFilesRoot(toVer, ctx.CurrentLanguage, false);

			string fromPathRoamableRoot = ctx.ZaldeLixLocalConfigFilesRoot(fromVer, ctx.CurrentLanguage, false);
			string curPathRoamableRoot = ctx.ZaldeLixLocalConfigFilesRoot(toVer, ctx.CurrentLanguage, false);

			string fromPathInstall = ctx.ZaldeLixProductInstallPath(fromVer, ctx.CurrentLanguage, false);
			string curPathInstall = ctx.ZaldeLixProductInstallPath(toVer, ctx.CurrentLanguage, false);

			// The pairs are stored in the same priority order as the three-way check in the path
			// overload above: config, local config, install.
			Tuples = new List<Tuple<string, string>>();
			Tuples.Add(new Tuple<string, string>(fromPathConfigRoot, curPathConfigRoot));
			Tuples.Add(new Tuple<string, string>(fromPathRoamableRoot, curPathRoamableRoot));
			Tuples.Add(new Tuple<string, string>(fromPathInstall, curPathInstall));
			return MigrateFileUtility.Tuples;
		}

		/// <summary>
		/// 根据版本和语言的变化，返回对应的数据
		/// </summary>
		public static string GetCorrespondingFilePathOfCurrentVer(string path, List<Tuple<string, string>> tuples)
		{
			// Both a null tuple list and a blank path return the path unchanged, so callers can
			// pass the result on without a null check.
			if (tuples == null || string.IsNullOrWhiteSpace(path))
				return path;
			try
			{

				for (int index = 0; index < tuples.Count; index++)
				{
					Tuple<string, string> tuple = tuples[index];
					if (tuple == null)
						continue;
					// Pairs with a blank side are skipped; otherwise an empty source root would
					// match every path.
					if (string.IsNullOrWhiteSpace(tuple.Item1) || string.IsNullOrWhiteSpace(tuple.Item2))
						continue;

					// Same prefix rule as the context overload: the first matching pair wins, and
					// a path equal to a root is not rewritten.
					if (path.Length > tuple.Item1.Length && path.IndexOf(tuple.Item1, 0, StringComparison.CurrentCultureIgnoreCase) == 0)
						return tuple.Item2.Trim('\\') + Constan.s_strPathSpliter + path.Substring(tuple.Item1.Length).Trim('\\');
				}

			}
			catch (System.Exception ex)
			{
				// Errors are reported through the running application's context, when it has one,
				// and the original path is returned below.
				ZwMigratorApp migApp = ZwMigratorApp.GetMigApp();
				if (migApp.MigrateContext != null)
				{
					ExceptionHandlerUtility.HandleSysException(migApp.MigrateContext, ex);
				}
			}
			return path;
		}

		/// <summary>
		/// 替换通过选项配置对话框为VLISP指定路径
		/// </summary>
		static string ReplaceUserPath(Dictionary<string, string> repDic, string str, out bool isReplace)
		{
			// isReplace is reported true if at least one key matched anywhere, across all keys.
			isReplace = false;
			if (string.IsNullOrEmpty(str) || repDic == null)
				return str;

			foreach (KeyValuePair<string, string> kv in repDic)
			{
				if (string.IsNullOrEmpty(kv.Key))
					continue;
				int keyLen = kv.Key.Length;
				int index = 0;
				int start = 0;
				// Keys are applied in the dictionary's enumeration order, so a later key also sees
				// text produced by an earlier value. The search restarts just after the inserted
				// value, so a value that contains its own key is not replaced again.
				while ((index = str.IndexOf(kv.Key, start, StringComparison.CurrentCultureIgnoreCase)) >= 0)
				{
					str = str.Remove(index, keyLen);
					str = str.Insert(index, kv.Value);
					// Example: key "%A%", value "C:\X", str "%a%\f" → "C:\X\f"; the next search
					// starts at index 4.
					start = index + kv.Value.Length;
					isReplace = true;
				}
			}
			return str;
		}

		public static string ReplaceUserPath(ZaldeLixMigrateContext ctx, string str)
		{
			if (ctx == null)
				return str;

			bool bReplace = false;
			// ReplaceRecord has priority. If any of its keys matched, UserReplaceRecord is not
			// applied at all, even to parts ReplaceRecord left untouched.
			string strOut = ReplaceUserPath(ctx.ReplaceRecord, str, out bReplace);
			if (bReplace)
				return strOut;

			strOut = ReplaceUserPath(ctx.UserReplaceRecord, str, out bReplace);
			if (bReplace)
				return strOut;

			// Neither table matched, so the input is returned as it was.
			return str;
		}

		/// <summary>
		/// 简单备份迁移(直接拷贝)
		/// 写入注册表，路径值为拷贝后的路径值
		/// </summary>
		public static void SimpleDirectPathCopyFileAndWriteRegistry(ZaldeLixMigrateContext ctx, ZaldeLixVer fromVer, ZaldeLixVer curVer, Element elm, FileType ft, bool bOverWrite, string regEntry)
		{
			// A missing element, an empty value or a file type not enabled in MigrationConfig ends
			// the call without copying, writing the registry or logging.
			if (ctx == null || elm == null || string.IsNullOrEmpty(regEntry))
				return;
			if (string.IsNullOrEmpty(elm.Value))
				return;
			if (!ctx.MigrationConfig.HasFlag(ft))
				return;

			// Step 1 expands the roamable-root token using the source version's roots; step 2
			// moves the expanded path to the target version's roots.
			string migFilePath = GetMigrateFileFullPath(ctx, elm.Value, fromVer);
			if (string.IsNullOrEmpty(migFilePath))
				return;

			string strOutPath = GetCorrespondingFilePathOfCurrentVer(ctx, migFilePath, fromVer, curVer);
			if (string.IsNullOrEmpty(strOutPath))
				return;

			string log = "";
			try
			{
				// Font replacement mapping files are merged key by key into an existing target.
				// Plot stamp files and every other type are plainly copied. The two copy branches
				// differ only in the label used in the log text.
				if (ft == FileType.FontReplaceMapping)
				{
					log = string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGFontReplaceMapping"),
						ZwMigratorApp.GetMigApp().Operation.ToString(), elm.Value, strOutPath);
					SimpleCombineMigrateFMP(ctx, migFilePath, strOutPath, bOverWrite);
				}
				else if (ft == FileType.PlotStamp)
				{
                    log = string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGPlotStamp"),
                        ZwMigratorApp.GetMigApp().Operation.ToString(), elm.Value, strOutPath);
                    SimpleFileCopyMigrate(migFilePath, strOutPath, bOverWrite);
				}
				else
				{
					log = string.Format("{0},{1},srcFile:{2},destFile:{3}", ft.ToString(),
						ZwMigratorApp.GetMigApp().Operation.ToString(), elm.Value, strOutPath);
					SimpleFileCopyMigrate(migFilePath, strOutPath, bOverWrite);
				}
				// The element now carries the target path, so the registry entry written next
				// points at the migrated file rather than the source.
				elm.Value = strOutPath;
				MigrateRegistryUtility.WriteRegistry(ctx, elm, regEntry, false, true);
			}
			catch (System.Exception ex)
			{
				ExceptionHandlerUtility.HandleSysException(ctx, ex);
			}

			//源文件和目标文件路径相同且是注册表中一个无效的路径(配置对话框中修改过)：系统自动会合并路径，将源文件设置为无效文件
			try
			{
				// When source and target resolve to the same path, nothing was copied (CopyFile
				// returns early on equal paths), so no operation is logged.
				if (!string.IsNullOrWhiteSpace(migFilePath) && !string.IsNullOrWhiteSpace(strOutPath) && migFilePath.Equals(strOutPath, StringComparison.CurrentCultureIgnoreCase))
				{
					return;
				}
				ctx.LogMedia.RecordOperation(log, "Operation");
			}
			catch (System.Exception ex)
			{
				ExceptionHandlerUtility.HandleSysException(ctx, ex);
			}
		}

		/// <summary>
		/// 单文件拷贝迁移
		/// </summary>
		public static void SimpleFileCopyMigrate(string fileFrom, string fileTo, bool bOverWrite)
		{
			// A missing source file is not an error; nothing is copied.
			if (!File.Exists(fileFrom))
				return;
			string dir = Path.GetDirectoryName(fileTo);
			if (string.IsNullOrEmpty(dir))
				return;
			// Existing-target handling, directory creation and exception mapping all happen in
			// CopyFile.
			CopyFile(fileFrom, fileTo, bOverWrite);
		}

		public static string[] SearchFileByExtName(string searchPath, string searchExt, SearchOption so)
		{
			// Returns null, not an empty array, when the folder is missing, so callers must check
			// for null before enumerating. searchExt is a file pattern such as "*.ztc".
			if (Directory.Exists(searchPath))
				return Directory.GetFiles(searchPath, searchExt, so);
			else
				return null;
		}

		public static void CreateDirectory(string path)
		{
			try
			{
				// Any validation failure becomes IligelDirectoryNameException before the file
				// system is touched.
				ZwWinBase.FileSystem.Path.ValidatePath(path);
			}
			catch (System.Exception)
			{
				throw new Distributor.IligelDirectoryNameException(path);
			}

			try
			{
				// Creating a folder that already exists is skipped.
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
			}
			catch (System.UnauthorizedAccessException)
			{
				throw new Distributor.UnauthorizedAccessDirectoryException(path);
			}
			catch (System.IO.PathTooLongException)
			{
				throw new Distributor.IligelDirectoryNameException(path);
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				// A missing parent is reported as a removed storage device, naming the first three
				// characters of the path, e.g. "E:\" for "E:\cfg\x".
				throw new Distributor.StorageDeviceHasBeenRemovedException(path.Substring(0, 3));
			}
			catch (System.NotSupportedException)
			{
				throw new Distributor.IligelDirectoryNameException(path);
			}
			catch (System.IO.IOException)
			{
				// PathTooLongException and DirectoryNotFoundException derive from IOException and
				// are caught above; this handler takes the remaining IO errors.
				throw new Distributor.AccessReadonlyDirectoryException(path);
			}
		}

		public static void CopyFile(string source, string dest, bool bOverwrite)
		{
			try
			{
				// Empty names, identical source and target, and a target with no directory part
				// all return without copying or throwing.
				if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest))
					return;
				if (source.Equals(dest, StringComparison.CurrentCultureIgnoreCase))
					return;
				string dir = Path.GetDirectoryName(dest);
				if (string.IsNullOrEmpty(dir))
					return;

				// An existing target is replaced only when bOverwrite is true; otherwise
				// FileNotOverwirteException is thrown. A missing target folder is created first,
				// so File.Copy can write into it.
				if (File.Exists(dest))
				{
					if (!bOverwrite)
						throw new Distributor.FileNotOverwirteException(dest);
				}
				else if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				File.Copy(source, dest, bOverwrite);
			}
			catch (System.UnauthorizedAccessException)
			{
				// File names are XML-escaped with PunctuatonToEntityRef before being put into the
				// program's exceptions.
				dest = PunctuatonToEntityRef(dest);
				throw new Distributor.UnauthorizedAccessDirectoryException(dest);
			}
			catch (System.ArgumentNullException)
			{
				throw new InvalidArgException("", "", "source file name or target file name is null");
			}
			catch (System.IO.PathTooLongException)
			{
				source = PunctuatonToEntityRef(source);
				throw new Distributor.InvalidFileNameException(source);
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				dest = PunctuatonToEntityRef(dest);
				throw new Distributor.DirectoryAccessFailException(Path.GetDirectoryName(dest));
			}
			catch (System.IO.FileNotFoundException)
			{
				source = PunctuatonToEntityRef(source);
				throw new FileNotExistsException("", "", source);
			}
			catch (System.IO.IOException ioe)
			{
				// Other IO errors are rethrown as they are. NotSupportedException and
				// ArgumentException are wrapped as fatal below.
				throw ioe;
			}
			catch (System.NotSupportedException nse)
			{
				throw new SystemExceptionCarrier("", "", FaultLevel.kFatal, nse);
			}
			catch (System.ArgumentException arge)
			{
				throw new SystemExceptionCarrier("", "", FaultLevel.kFatal, arge);
			}
		}

		/// <summary>
		/// XML实体字转换成符号（如&amp;amp; &amp;quot; -> '&amp;' '"'）
		/// </summary>
		public static string EntityRefToPunctuaton(string s)
		{
			if (string.IsNullOrEmpty(s))
				return s;
			string result = s;
			result = result.Replace("&quot;", "\"");
			result = result.Replace("&apos;", "\'");
			result = result.Replace("&gt;", ">");
			result = result.Replace("&lt;", "<");
			// "&amp;" is decoded last, so "&amp;lt;" becomes "&lt;" and not "<". The encoder below
			// does '&' first for the same reason.
			result = result.Replace("&amp;", "&");
			return result;
		}

		/// <summary>
		/// 替换符号为XML实体字符(如&amp;替换为&amp;amp;)
		/// </summary>
		public static string PunctuatonToEntityRef(string s)
		{
			if (string.IsNullOrEmpty(s))
				return s;
			string result = s;
			result = result.Replace("&", "&amp;");
			result = result.Replace("<", "&lt;");
			result = result.Replace(">", "&gt;");
			result = result.Replace("\'", "&apos;");
			result = result.Replace("\"", "&quot;");
			return result;
		}
		/// <summary>
		/// Returns the part of the uppercased version text before the first "_" followed by four
		/// digits. Example: "pro_2021_x" → "PRO_2021_X" → "PRO". Text that is blank, starts with
		/// "_" or has no "_" gives an empty string.
		/// </summary>
		public static string AcquireEditionFromVer(ZaldeLixVer ver)
		{
			string strVer = ver.value().ToUpper();
			if (String.IsNullOrWhiteSpace(strVer) || strVer.StartsWith("_") == true || strVer.IndexOf("_") == -1)
			{
				return String.Empty;
			}
			System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(strVer, @"_\d{4}");
			if (match.Success)
			{
				return strVer.Substring(0, strVer.IndexOf(match.Value));
			}
			return "";
		}
		/// <summary>
		/// Takes the first run of four digits in the version text and tests whether it is strictly
		/// greater than verNum. "X_2020" gives false and "X_2021" gives true with the default of
		/// 2020. Text with no four digits gives false. Only the first four digits of a longer run
		/// are read.
		/// </summary>
		public static bool IsZwCadVerGtYear(ZaldeLixVer ver, int verNum =2020)
		{
			string strVer = ver.value().ToUpper();
			if (!String.IsNullOrWhiteSpace(strVer))
			{
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(strVer, @"\d{4}");
				if (match.Success)
				{
					int intVer;
					if (int.TryParse(match.Value, out intVer))
					{
						if (intVer > verNum)
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 返回在srcFloder基础上增加addFolder中文件夹的集合
		/// </summary>
		public static string AppendFolder(string srcFloder, string addFolder)
		{
			// A null source list returns addFolder exactly as passed, without trimming
			// backslashes.
			if (srcFloder == null)
				return addFolder;

			// Both lists are semicolon-separated. Entries are compared with trailing and leading
			// backslashes trimmed and case ignored. Example: src "C:\a;" plus add "c:\A\;D:\b\"
			// gives "C:\a;D:\b"; the first entry already exists, and the new one is appended
			// without its backslash.
			string result = srcFloder.Trim(';');
			string[] aSrcFolder = result.Split(';');
			string[] aAddFolder = addFolder.Split(';');
			for (int i = 0; i < aAddFolder.Length; i++)
			{
				string addfolder = aAddFolder[i];
				addfolder = addfolder.Trim('\\');
				bool bIsExist = false;
				for (int n = 0; n < aSrcFolder.Length; n++)
				{
					if (aSrcFolder[n].Trim('\\').Equals(addfolder, StringComparison.CurrentCultureIgnoreCase))
					{
						bIsExist = true;
						break;
					}
				}
				if (!bIsExist)
				{
					result += ";";
					result += addfolder;
				}
			}
			return result;
		}

		/// <summary>
		/// 生成迁移路径替换字典表
		/// </summary>
		public static Dictionary<string, string> GetZwEnvironmentVariablesFolders(ZaldeLixMigrateContext ctx, ZaldeLixVer ver, AppLanguage lan)
        {
            // Keys are the bare token names; sRoamableRoot is the "roamablerootfolder" key wrapped
            // in percent signs. The two folders read from the environment may be null when the
            // variable is unset.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string stdInstallPath = ctx.ZaldeLixProductInstallPath(ver, lan, false);
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            string stdConfigPath = ctx.ZaldeLixConfigFilesRoot(ver, lan, false);
            string localConfigPath = ctx.ZaldeLixLocalConfigFilesRoot(ver, lan, false);
            string userFolder = Environment.GetEnvironmentVariable("UserProfile");
            dic["installfolder"] = stdInstallPath;
            dic["tempfolder"] = tempPath;
            dic["roamablerootfolder"] = stdConfigPath;
            dic["localrootfolder"] = localConfigPath;
            dic["userprofilefolder"] = userFolder;
            return dic;
        }

        /// <summary>
        /// 从注册表中根据模块键获取绝对路径
        /// <param name="ctx">全局迁移信息</param>
        /// <param name="curKey">要读取的注册表键</param>
        /// <param name="moudle">模块名</param>
        /// <returns>注册表中模块对应的绝对路径</returns>
        /// </summary>
        public static string GetAbsolutePathFromRegister(ZaldeLixMigrateContext ctx, string curKey, string moudle)
        {
            try
            {
                // Returns null when the key or the string value named moudle is missing.
                RegistryKey register = SystemRegistry.OpenRegistry(curKey, false, false);
                if (register == null)
                    return null;
                string ab = register.GetValue(moudle, RegistryValueKind.String) as string;
                if (ab == null)
                    return null;
                register.Close();
                // Tokens in the stored value are expanded with the folders of the current version
                // and language, not the source version.
                ZwEnvironmentVarHandle handle = new ZwEnvironmentVarHandle(GetZwEnvironmentVariablesFolders(ctx, ctx.CurrentVersion, ctx.CurrentLanguage));
                return handle.Replace(ab);
            }
            catch (System.Exception ex)
            {
                // Any failure is reported to the context and turns into a null result.
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
                return null;
            }
        }

        /// <summary>
        /// One command group: a header line (one containing '*') and the lines that follow it up to
        /// the next header. As a struct, a default instance has a null CmdParameter, so initial()
        /// must run before parameters are added.
        /// </summary>
        public struct Cmd
        {
            public string CmdNameLine;
            public List<string> CmdParameter;

            public void initial()
            {
                CmdNameLine = "";
                CmdParameter = new List<string>();
            }
        }

        /// <summary>
        /// Lines containing ';' and empty lines are dropped. Lines read before the first header are
        /// kept as parameters of the first group.
        /// </summary>
        public static List<Cmd> CreateCmdGroup(string[] str)
        {
            List<Cmd> list = new List<Cmd>();
            Cmd cmd;
            cmd = new Cmd();
            cmd.initial();

            int readPDMD_BEGIN = 0;
            foreach (string line in str)
            {
                if (line.Contains(';') || line.Equals(""))
                    continue;
                if (line.Contains('*'))
                {
                    if (readPDMD_BEGIN == 0)
                    {
                        cmd.CmdNameLine = line;
                        readPDMD_BEGIN++;
                    }
                    else
                    {
                        // The list stores a copy of the struct. initial() then assigns a new
                        // parameter list to the local variable, so the copy already stored keeps
                        // its own parameters.
                        list.Add(cmd);
                        cmd.initial();
                        readPDMD_BEGIN++;
                        cmd.CmdNameLine = line;
                    }
                }
                else
                    cmd.CmdParameter.Add(line);
            }

            // The last group is kept only if it has both a header and at least one parameter.
            // Groups closed earlier by a following header are kept even with no parameters.
            if (cmd.CmdNameLine != "" && cmd.CmdParameter.Count != 0)
                list.Add(cmd);

            return list;
        }

        //去除空白字符
        public static string StrRemoveSpace(string str)
        {
            // Removes every whitespace character, so header and parameter comparisons ignore
            // spacing; "* A B" and "*AB" compare equal.
            string result = System.Text.RegularExpressions.Regex.Replace(str, @"\s", "");
            return result;
        }

        /// <summary>
        /// Token expected at the start of a stored path; ReplaceRoamalerRootFolder replaces it with
        /// the version's config root.
        /// </summary>
        public static readonly string sRoamableRoot = "%roamablerootfolder%";
        /// <summary>
        /// 合并拷贝迁移
        /// </summary>
        public static void SimpleCombineMigrate(ZaldeLixMigrateContext ctx, string oldPath, string destPath, bool bOverWrite)
        {
            if (string.IsNullOrEmpty(oldPath))
                return;
            if (!File.Exists(oldPath))
                return;
            // With no target file, the source is copied whole and nothing is merged.
            if (!File.Exists(destPath))
            {
                SimpleFileCopyMigrate(oldPath, destPath, true);
            }
            else
            {
                // Both files are read and written with Encoding.Default, the system ANSI code
                // page, so the merged file keeps that encoding.
                string[] oldLine = File.ReadAllLines(oldPath, Encoding.Default);
                string[] destLine = File.ReadAllLines(destPath, Encoding.Default);

                List<Cmd> oldCmd = CreateCmdGroup(oldLine);
                List<Cmd> destCmd = CreateCmdGroup(destLine);

                List<Cmd> newCmd = new List<Cmd>();

                for (int i = 0; i < oldCmd.Count; i++)
                {
                    //判断是否已经存在该命令
                    bool exists = false;
                    // An old group counts as already present when a target group has the same
                    // header and the same parameters in the same order, all compared without
                    // whitespace.
                    string str = StrRemoveSpace(oldCmd[i].CmdNameLine);
                    for (int j = 0; j < destCmd.Count; j++)
                    {
                        if (StrRemoveSpace(destCmd[j].CmdNameLine).Equals(str))
                        {
                            if (destCmd[j].CmdParameter.Count == oldCmd[i].CmdParameter.Count)
                            {
                                int sameNum = 0;
                                for (int a = 0; a < oldCmd[i].CmdParameter.Count; a++)
                                {
                                    if (StrRemoveSpace(oldCmd[i].CmdParameter[a]) == StrRemoveSpace(destCmd[j].CmdParameter[a]))
                                        sameNum++;
                                    if (sameNum == oldCmd[i].CmdParameter.Count)
                                        exists = true;
                                }
                            }
                            if (exists)
                            {
                                break;
                            }
                        }
                    }
                    if (!exists)
                    {
                        newCmd.Add(oldCmd[i]);
                    }
                }

                // Only groups missing from the target are appended. The target's own lines stay in
                // place and in order.
                if (newCmd.Count != 0)
                {
                    //首先去重
                    for (int i = 0; i < newCmd.Count; i++)
                    {
                        bool duplicate = false;
                        for (int j = i + 1; j < newCmd.Count; j++)
                        {
                            // If a later group has the same header, this earlier one is removed,
                            // so the last group with each header is kept. Example: headers A, B,
                            // A' (same as A) leave B, A'.
                            if (StrRemoveSpace(newCmd[i].CmdNameLine) == StrRemoveSpace(newCmd[j].CmdNameLine))
                            {
                                duplicate = true;
                                break;
                            }
                        }
                        if (duplicate)
                        {
                            newCmd.RemoveAt(i);
                            i--;
                        }
                    }

                    //将合并的命令写入目标文件并保存
                    List<string> strList = new List<string>();
                    for (int i = 0; i < newCmd.Count; i++)
                    {
                        strList.Add(newCmd[i].CmdNameLine);
                        for (int j = 0; j < newCmd[i].CmdParameter.Count; j++)
                            strList.Add(newCmd[i].CmdParameter[j]);
                    }
                    string[] strResault = new string[strList.Count];
                    strList.CopyTo(strResault);
                    // The result is the unchanged target lines followed by the new groups, each
                    // written as its header line and then its parameters.
                    string[] mergeDoc = destLine.Concat(strResault).ToArray<string>();
                    File.WriteAllLines(destPath, mergeDoc, Encoding.Default);
                }
            }
        }

        /// <summary>
        /// 字体映射文件有比较特殊的迁移逻辑
        /// <para>仅以;分割逗号前的键值作为比较，值不一样时取新值</para>
        /// </summary>
        public static void SimpleCombineMigrateFMP(ZaldeLixMigrateContext ctx, string oldPath, string destPath, bool bOverWrite)
        {
            if (string.IsNullOrEmpty(oldPath)) return;

            // As in SimpleCombineMigrate, a missing target is filled by a plain copy.
            if (!File.Exists(destPath))
            {
                SimpleFileCopyMigrate(oldPath, destPath, true);
                return;
            }

            bool bNeedWrite = false;
            string[] oldLine = File.ReadAllLines(oldPath, Encoding.Default);
            string[] destLine = File.ReadAllLines(destPath, Encoding.Default);

            List<Tuple<String, String>> lstNeedAdd = new List<Tuple<string, string>>();
            for (int ft = 0; ft < oldLine.Length; ft++)
            {
                string current = oldLine[ft];
                // Only lines with a non-blank key and a non-blank second field after splitting on
                // ';' take part. Key and value compare case-sensitively, and fields after the
                // second are ignored.
                if (string.IsNullOrWhiteSpace(current) || !current.Contains(';'))
                    continue;
                List<string> strSrc = current.Split(';').ToList();
                if (strSrc == null || strSrc.Count < 2 || string.IsNullOrWhiteSpace(strSrc[0]) || string.IsNullOrWhiteSpace(strSrc[1]))
                    continue;

                //遍历目标文件集合，相同的仅以第一个值为标准替换对应值
                bool isExistAndEqual = false;
                for (int ds = 0; ds < destLine.Length; ds++)
                {
                    string dTemp = destLine[ds];
                    if (string.IsNullOrWhiteSpace(dTemp) || !dTemp.Contains(';'))
                        continue;

                    List<string> strDest = dTemp.Split(';').ToList();
                    if (strDest == null || strDest.Count < 2 || string.IsNullOrWhiteSpace(strDest[0]) || string.IsNullOrWhiteSpace(strDest[1]))
                        continue;

                    // Every target line with the same key is checked, not just the first. Example:
                    // old "A;x.shx" and target "A;y.shx" → that target line becomes "A;x.shx". A
                    // target line with the same key and value is left as it is.
                    if (string.Equals(strDest[0], strSrc[0]))
                    {
                        if (!string.Equals(strDest[1], strSrc[1]))
                        {
                            destLine[ds] = current;

                            bNeedWrite = true;
                        }
                        isExistAndEqual = true;
                    }
                }

                //对那些在目标文件中不存在的映射，临时保存，最后写入目标文件
                if (!isExistAndEqual)
                {
                    // Keys missing from the target are queued once. If the old file repeats a key,
                    // only the first line with that key is appended.
                    if (lstNeedAdd.Find(p => string.Equals(strSrc[0], p.Item1)) == null)
                    {
                        lstNeedAdd.Add(new Tuple<string, string>(strSrc[0], current));
                    }
                }
            }
            // The file is rewritten only if some line was replaced or added, so an unchanged
            // target keeps its timestamp.
            bNeedWrite = (bNeedWrite == true) || lstNeedAdd.Count > 0;

            //将映射写入目标文件并保存
            if (bNeedWrite)
            {
                string[] mergeDoc = destLine;
                if (lstNeedAdd.Count > 0)
                {
                    string[] strResault = lstNeedAdd.Select(p => p.Item2).ToArray();
                    mergeDoc = destLine.Concat(strResault).ToArray();
                }
                File.WriteAllLines(destPath, mergeDoc, Encoding.Default);
            }
        }

		/// <summary>
		/// 简单备份迁移
		/// 如果迁移目标文件存在，则重名先删除(VC的迁移调用处有判断目标文件路径是否存在的)
		/// </summary>
		public static bool SimpleFileBackup(ZaldeLixMigrateContext ctx, string fromPath, string[] fileExt, SearchOption so, string toPath, bool bOverWrite)
		{
			if (ctx == null || String.IsNullOrEmpty(fromPath) || fileExt == null)
				return false;
			// Without a target folder, the backup goes next to the source as "<fromPath>_Backup".
			if (String.IsNullOrEmpty(toPath))
				toPath = fromPath + "_Backup";

			try
			{
				//bOverWrite备份，默认备份文件夹是不存在,所以全部直接覆盖
				if (!Directory.Exists(fromPath))
				{
					ZwMigratorApp migApp = ZwMigratorApp.GetMigApp();
					// When started from kZwcad, a missing source folder counts as success and
					// nothing is backed up. Otherwise the exception is reported in the catch
					// below, and the loop then finds no files because SearchFileByExtName returns
					// null.
					if (migApp.StartupFrom == WhoStartup.kZwcad)
					{
						//这个文件夹有可能不存在，不影响迁移
						return true;
					}
					throw new Exception(string.Format("\"{0}\" was not found!", fromPath));
				}
				// An existing backup folder is deleted with all its contents, so the backup holds
				// only files from this run.
				if (Directory.Exists(toPath))
					Directory.Delete(toPath, true);
			}

			catch (System.Exception ex)
			{
				ExceptionHandlerUtility.HandleSysException(ctx, ex);
			}

			for (int i = 0; i < fileExt.Length; i++)
			{
				string strExt = fileExt[i];
				if (String.IsNullOrEmpty(strExt))
					continue;

				//如果路径不存在，也要能继续执行接下来的事情
				string[] aSearchFiles = SearchFileByExtName(fromPath, strExt, so);

				if (null == aSearchFiles)
					continue;

				foreach (string file in aSearchFiles)
				{
					if (String.IsNullOrEmpty(file))
						continue;
					//生成的新目标文件名
					string destFile = file.Substring(fromPath.Length);
					destFile = toPath + destFile;

					//拷贝(Directory.CreateDirectory为目录已存在不会提示或失败)
					try
					{
						SimpleFileCopyMigrate(file, destFile, bOverWrite);
					}
					catch (System.Exception ex)
					{
						// A failed copy is reported and the remaining files are still copied. The
						// method returns false only for missing arguments.
						ExceptionHandlerUtility.HandleSysException(ctx, ex);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 合并工具选项板
		/// </summary>
		public static void ToolPaletteFileCombineMigrate(ZaldeLixMigrateContext ctx, string oldPath, string destPath, bool bOverWrite, string initPlguinToolpalettePath = "")
		{
			if (string.IsNullOrEmpty(oldPath))
				return;

			//如果不存在，则直接复制
			if (!File.Exists(destPath))
			{
				SimpleFileCopyMigrate(oldPath, destPath, true);
				//记录操作日志
				ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
					MigResourceUtil.GetString("MDLGToolpalette"),
					ZwMigratorApp.GetMigApp().Operation.ToString(),
					oldPath, destPath), "Operation");
			}
			else
			{
				//从旧版本中搜索对应的工具选项板文件
				string sBaseDir = ctx.ZaldeLixProductUserDataCacheSupportPath(ctx.CurrentVersion, ctx.CurrentLanguage, true) + @"ToolPalette";
				if (!string.IsNullOrEmpty(initPlguinToolpalettePath))
				{
					sBaseDir = initPlguinToolpalettePath;
				}
				string findmatchedPath = string.Empty;
				if (Directory.Exists(sBaseDir))
				{
					string[] paths = SearchFileByExtName(sBaseDir, "*.ztc", SearchOption.AllDirectories);
					FileInfo fi = new FileInfo(destPath);
					foreach (string path in paths)
					{
						// The match is a case-insensitive substring test on the whole path, and
						// the first hit in search order is used.
						if (path.IndexOf(fi.Name, StringComparison.CurrentCultureIgnoreCase) != -1)
						{
							findmatchedPath = path;
							break;
						}
					}
					if (findmatchedPath != string.Empty)
					{
						SimpleFileCopyMigrate(findmatchedPath, destPath, bOverWrite);
					}
				}

				//加载两个文件，比较节点唯一值。destxml追加oldxml中目标文件不存在的数据节点
				XmlDocument oldXml = new XmlDocument();
				XmlDocument destXml = new XmlDocument();
				oldXml.Load(oldPath);
				destXml.Load(destPath);
				bool isNeedSave = false;
				string strDestPath = Path.GetDirectoryName(destPath);
				string strDestFileName = destPath.Substring(strDestPath.Length + 1);
				// The catalog file ZwTpCatalog.ztc holds Palette entries under Palettes; every
				// other .ztc holds Tool entries under Tools.
				if (string.Equals(strDestFileName, "ZwTpCatalog.ztc", StringComparison.CurrentCultureIgnoreCase))
					isNeedSave = BeginCompareMainNodes(oldXml, destXml, "Palettes", "Palette");
				else
					isNeedSave = BeginCompareMainNodes(oldXml, destXml, "Tools", "Tool");
				//如果有变化写入目标文件并保存
				if (isNeedSave)
				{
					// The target is saved and logged only when the entries were rebuilt.
					destXml.Save(destPath);
					ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
					MigResourceUtil.GetString("MDLGToolpalette"),
					ZwMigratorApp.GetMigApp().Operation.ToString(),
					oldPath, destPath), "Operation");
				}
			}
		}

		public static bool BeginCompareMainNodes(XmlDocument oldXml, XmlDocument destXml, string parentNode, string childNode)
		{
			// GetElementsByTagName returns live lists. They are copied into List<XmlNode> below so
			// the target nodes are still held after CombineNode clears their parent.
			XmlNodeList oldNodeList = oldXml.GetElementsByTagName(childNode);
			XmlNodeList destNodeList = destXml.GetElementsByTagName(childNode);
			if (oldNodeList != null && destNodeList != null)
			{
				//目标文件为子节点的父节点
				XmlNode destRoot = destXml.SelectSingleNode("//" + parentNode);
				if (destRoot == null)
					return false;

				List<XmlNode> nlold = new List<XmlNode>();
				foreach (XmlNode node in oldNodeList)
					nlold.Add(node);

				List<XmlNode> nldest = new List<XmlNode>();
				foreach (XmlNode node in destNodeList)
					nldest.Add(node);

				List<XmlNode> destNewTool = new List<XmlNode>();
				// Target entries whose ItemID does not appear among the old entries are collected
				// as target-only.
				CompareElement(nlold, nldest, destNewTool);

				//两个列表的集合就是最终需要保存的配置
				List<XmlNode> allNodeList = nlold.Concat(destNewTool).ToList();
				return CombineNode(destRoot, allNodeList, destXml);
			}

			return false;
		}

		public static void CompareElement(List<XmlNode> oldNodeList, List<XmlNode> destNodeList, List<XmlNode> destNewTool)
		{
			// The cast to XmlElement assumes the list holds element nodes, which is true of what
			// GetElementsByTagName returns.
			foreach (XmlElement node in destNodeList)
			{
				int index = NodeMatch(node, oldNodeList);
				if (index == -1)
				{
					destNewTool.Add(node);
				}
			}
		}
		/// <summary>
		/// 返回在列表中index，如果返回-1则该元素不存在
		/// </summary>
		public static int NodeMatch(XmlElement node, List<XmlNode> nodeList)
		{
			// Identity is the first attribute of a first child named ItemID. A node without one
			// returns -1, so CompareElement treats it as target-only and keeps it.
			if (!string.Equals(node.FirstChild.Name, "ItemID", StringComparison.CurrentCultureIgnoreCase))
				return -1;
			for (int index = 0; index < nodeList.Count; index++)
			{
				// Candidates whose first child is not ItemID are skipped, and the first match by
				// attribute value (case ignored) wins.
				if (string.Equals(nodeList[index].FirstChild.Name, "ItemID", StringComparison.CurrentCultureIgnoreCase))
					if (string.Equals(nodeList[index].FirstChild.Attributes[0].Value, node.FirstChild.Attributes[0].Value, StringComparison.CurrentCultureIgnoreCase))
						return index;
			}
			return -1;
		}

		public static bool CombineNode(XmlNode root, List<XmlNode> childNodeList, XmlDocument destXml)
		{
			// Nothing changes when the parent is empty or there are no entries to write, and false
			// is returned.
			if (root == null || !root.HasChildNodes)
				return false;

			if (childNodeList == null || childNodeList.Count == 0)
				return false;

			// Clears the parent before the merged list is appended. On an element, RemoveAll also
			// drops the parent's own attributes.
			root.RemoveAll();

			foreach (XmlNode node in childNodeList)
			{
				// A deep import is needed because old entries belong to the other document. Target
				// entries are imported as copies too. True is returned whenever the parent is
				// rebuilt, even if the content ends up the same.
				XmlNode importNode = destXml.ImportNode(node, true);
				root.AppendChild(importNode);
			}
			return true;
		}



	}
}

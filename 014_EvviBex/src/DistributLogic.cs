/*
 * Restores a packed application configuration on this machine from a package already unpacked into
 * distributor.TempPath. GetDirectoryInfo validates the package's directory-info XML and stores the
 * packer's folders, user name, install path and FromVersion on the distributor. BuildReplacePair
 * then turns those values into the shared map from original paths to current paths. The
 * distribution methods find each source under TempPath, rewrite its packed path into a destination
 * with the replace helpers, and copy or merge it by file type; DeleteTemporaryFiles then removes
 * TempPath. All state lives on the distributor, and failures either become package exceptions or
 * go to its exception handlers.
 */
using Microsoft;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

using ZwXMLWin;

using ZwXML;
using ZwBase;
using ZwWinBase;
using WelroVex;
using Distributor = WelroVex.Distributor;
using ManifestHandlers = WelroVex.ManifestHandlers;

namespace EvviBex
{
    internal static class DistributLogic
    {
        /// <summary>
        /// Attribute on each child of a DistributeFiles element. It holds the folder the files had
        /// on the packing machine, or the full file path when bIsFileName is set. Children without
        /// it are logged and skipped.
        /// </summary>
        public static readonly string sSubValueAttName = "ParentValue";
        /// <summary>
        /// Fills distributor.ReplaceRecord with pairs from original paths to current paths, but
        /// only while it is still null, so repeated calls keep the first map. It reads the
        /// Original* fields that GetDirectoryInfo sets, so that method has to run first. If two
        /// original folders are equal and both differ from this machine, Dictionary.Add throws
        /// ArgumentException on the duplicate key.
        /// </summary>
        public static void BuildReplacePair(Distributor.ZwAppConfigZipFileDistributorBase distributor)
        {
            if (null == distributor)
            {
                return;
            }
            if (null == distributor.ReplaceRecord)
            {
                distributor.ReplaceRecord = new Dictionary<string, string>();
                // SpecialFolder.ApplicationData
                // Roaming
                string sCurApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.None);
                // Each current folder is normalised to backslashes with no trailing backslash
                // before the case-insensitive comparison; the original side is used exactly as
                // read from the package.
                sCurApplicationData = sCurApplicationData.Replace('/', '\\');
                sCurApplicationData = sCurApplicationData.TrimEnd('\\');
                // Example: a package whose Roaming was 'D:\Users\OldUser\AppData\Roaming',
                // restored where it is 'C:\Users\NewUser\AppData\Roaming', adds that pair. The
                // same folder differing only in letter case adds nothing.
                if (false == sCurApplicationData.Equals(distributor.OriginalRoaming, StringComparison.CurrentCultureIgnoreCase))
                {
                    // 不同用户登录
                    distributor.ReplaceRecord.Add(distributor.OriginalRoaming, sCurApplicationData);
                }

                // SpecialFolder.LocalApplicationData
                // Local
                string sCurLocalApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.None);
                sCurLocalApplicationData = sCurLocalApplicationData.Replace('/', '\\');
                sCurLocalApplicationData = sCurLocalApplicationData.TrimEnd('\\');
                if (false == sCurLocalApplicationData.Equals(distributor.OriginalLocal, StringComparison.CurrentCultureIgnoreCase))
                {
                    distributor.ReplaceRecord.Add(distributor.OriginalLocal, sCurLocalApplicationData);
                }

                // tmp
                string sCurTemp = System.IO.Path.GetTempPath();
                // GetTempPath normally ends with a separator; trimming it lets the value compare
                // equal to an original stored without one.
                sCurTemp = sCurTemp.Replace('/', '\\');
                sCurTemp = sCurTemp.TrimEnd('\\');
                if (false == sCurTemp.Equals(distributor.OriginalTemp, StringComparison.CurrentCultureIgnoreCase))
                {
                    // 不同用户登录
                    distributor.ReplaceRecord.Add(distributor.OriginalTemp, sCurTemp);
                }

                // Desktop
                string sCurDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.None);
                sCurDesktop = sCurDesktop.Replace('/', '\\');
                sCurDesktop = sCurDesktop.TrimEnd('\\');
                if (false == sCurDesktop.Equals(distributor.OriginalDesktop, StringComparison.CurrentCultureIgnoreCase))
                {
                    // 不同用户登录
                    distributor.ReplaceRecord.Add(distributor.OriginalDesktop, sCurDesktop);
                }

                // MyDocuments
                string sCurMyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.None);
                // SpecialFolder.Personal is the same folder as SpecialFolder.MyDocuments.
                sCurMyDocuments = sCurMyDocuments.Replace('/', '\\');
                sCurMyDocuments = sCurMyDocuments.TrimEnd('\\');
                if (false == sCurMyDocuments.Equals(distributor.OriginalMyDocuments, StringComparison.CurrentCultureIgnoreCase))
                {
                    // 不同用户登录
                    distributor.ReplaceRecord.Add(distributor.OriginalMyDocuments, sCurMyDocuments);
                }

                // UserReplaceRecord is recreated on each build. It stays empty when no folder pair
                // was added above or when the packer's user name is blank.
                distributor.MigrateContext.UserReplaceRecord = new Dictionary<string, string>();

                if (false == string.IsNullOrWhiteSpace(distributor.OriginalUserName))
                {
                    // "\\Users\XXX"
                    foreach (KeyValuePair<string, string> kvp in distributor.ReplaceRecord)
                    {
                        if (false == string.IsNullOrWhiteSpace(kvp.Key))
                        {
                            // Only the first pair with a non-empty key is used, and only folder
                            // pairs exist at this point. Their drive roots give one
                            // '<root>\Users\<name>' mapping. Example: key
                            // 'D:\Users\OldUser\AppData\Roaming' with value
                            // 'C:\Users\NewUser\AppData\Roaming', under current user NewUser,
                            // yields 'D:\Users\OldUser' -> 'C:\Users\NewUser'.
                            string sOriDriveRoot = System.IO.Path.GetPathRoot(kvp.Key);
                            // 只会查找一次
                            string sOriUsers = System.IO.Path.Combine(sOriDriveRoot, "Users", distributor.OriginalUserName);
                            string sCurrUsers = System.IO.Path.Combine(System.IO.Path.GetPathRoot(kvp.Value), "Users", Environment.UserName);

                            distributor.MigrateContext.UserReplaceRecord.Add(sOriUsers, sCurrUsers);

                            break;
                        }
                    }
                }

                // zwcad.exe
                string sPath = distributor.MigrateContext.ZaldeLixProductInstallPath(distributor.Version, distributor.Language, false);
                if ((string.IsNullOrEmpty(sPath)) ||
                    false == System.IO.Directory.Exists(sPath) ||
                    false == System.IO.File.Exists(sPath + "\\zwcad.exe"))
                {
                    ZaldeLixMigrateContext.BasicProductInfo info = distributor.MigrateContext.GetProductInfo(distributor.Version, distributor.Language);
                    if (null == info)
                    {
                        throw new MissingApplicationInstallPathException(("ZWCAD"));
                    }
                    throw new MissingApplicationInstallPathException((info.displayName));
                }

                // Same normalisation as the folders above, so an install path that differs only in
                // case or in a trailing backslash is not recorded.
                sPath = sPath.Replace('/', '\\');
                sPath = sPath.TrimEnd('\\');
                if (false == sPath.Equals(distributor.OriginalInstallPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    distributor.ReplaceRecord.Add(distributor.OriginalInstallPath, sPath);
                }

                // The token key is added unconditionally. Text holding '%RoamableRootFolder%' is
                // then rewritten to the current config files root by the helpers that take
                // ReplaceRecord.
                distributor.ReplaceRecord.Add("%RoamableRootFolder%", distributor.MigrateContext.ZaldeLixConfigFilesRoot(distributor.Version, distributor.Language, false));

                // The context receives the same dictionary object, so later additions through
                // either reference are seen by both.
                distributor.MigrateContext.ReplaceRecord = distributor.ReplaceRecord;
            }
        }

        /// <summary>
        /// Loads the package's directory-info XML from the decompress folder. It checks that the
        /// package is a version 0.1 same-version package for this product's language and edition,
        /// and not newer than the installed version. It then stores FromVersion and the packer's
        /// folders, user name and install path on the distributor. It returns null only for a null
        /// distributor; every other failure throws.
        /// </summary>
        public static ZwXML.Document GetDirectoryInfo(
            Distributor.ZwAppConfigZipFileDistributorBase distributor
            )
        {
            if (null == distributor)
            {
                return null;
            }


            ZwXML.Document doc = new ZwXML.Document(new ZwXMLWin.ValidatorFactory());
            // The file path is TempPath and the entry name joined by plain concatenation, so any
            // separator must already be in one of them. The using block disposes the deserializer
            // once the document is read.
            using (ZwXMLWin.XMLFileDeserializer derializer
                    = new ZwXMLWin.XMLFileDeserializer(distributor.TempPath + MigrateConstant.sDirectoryInfoXMLEntry))
            {
                doc.Deserialize(derializer);
            }

            // An empty document, or a root without attributes, is reported as unrecognized data.
            ZwXML.Element root = doc.Root;
            if ((null == root) ||
                null == root.Attributs)
            {
                throw new Distributor.InvalidInputPackException("unrecognized data");
            }
            // Each attribute is checked with ContainsKey before it is indexed, so a missing key is
            // reported as a package error.
            if (false == root.Attributs.ContainsKey(MigrateConstant.sDirInfoVerName))
            {
                throw new Distributor.DirectoryInfoVersionException();
            }
            string strVersion = root.Attributs[MigrateConstant.sDirInfoVerName];
            // Only the exact string '0.1' is accepted; for example, '0.10' or '1.0' throw
            // DirectoryInfoVersionException.
            if ((string.IsNullOrEmpty(strVersion)) ||
                (false == strVersion.Equals("0.1")))
            {
                throw new Distributor.DirectoryInfoVersionException();
            }
            if (false == root.Attributs.ContainsKey(MigrateConstant.sMigrateBetweenName))
            {
                throw new Distributor.InvalidInputPackException(string.Format(MigResourceUtil.GetString("InvaildPack"), (distributor.MigrateContext.CurrentDisplayName)));
            }
       
            string sForSameAppBetween = root.Attributs[MigrateConstant.sMigrateBetweenName];
            // Only a package marked exactly 'SameVersion' (case-sensitive) is accepted.
            if (string.IsNullOrEmpty(sForSameAppBetween) ||
                false == sForSameAppBetween.Equals("SameVersion"))
            {
                throw new Distributor.InvalidInputPackException(string.Format(MigResourceUtil.GetString("InvaildPack"), (distributor.MigrateContext.CurrentDisplayName)));
            }

            // The product version and the language attributes must both be present and non-empty;
            // otherwise the package is reported as an unrecognized product version.
            if (false == root.Attributs.ContainsKey(MigrateConstant.sAppVerName))
            {
                throw new Distributor.InvalidInputPackException(string.Format("unrecognized product version"));
            }
            if (false == root.Attributs.ContainsKey(MigrateConstant.sAppLangName))
            {
                throw new Distributor.InvalidInputPackException(string.Format("unrecognized product version"));
            }


            string sVersion = root.Attributs[MigrateConstant.sAppVerName];
            string sLanguage = root.Attributs[MigrateConstant.sAppLangName];
            if ((string.IsNullOrEmpty(sVersion)) ||
                (string.IsNullOrEmpty(sLanguage)))
            {
                throw new Distributor.InvalidInputPackException(string.Format("unrecognized product version"));
            }

            // ProductVerMgr turns the version string into a numeric key. If the lookup yields
            // null, Convert.ToInt32 returns 0, which the next check rejects.
            ZaldeLixVer ver = new ZaldeLixVer(Convert.ToInt32(ProductVerMgr.Instance().GetObject(sVersion)), sVersion);
            AppLanguage language = AppLanguage.unknow;
            if ((ver.key() == 0) ||
                false == Enum.TryParse<AppLanguage>(sLanguage, out language))
            {
                throw new Distributor.InvalidInputPackException(string.Format("unrecognized product version"));
            }

            // The language must match exactly, and both versions must map to the same edition.
            // Different versions of one edition pass here and are ordered by the key checks below.
            if ((false == language.Equals(distributor.Language)) ||
                (MigrateFileUtility.AcquireEditionFromVer(ver) != MigrateFileUtility.AcquireEditionFromVer(distributor.Version)))
            {
                throw new Distributor.InvalidInputPackException(string.Format(MigResourceUtil.GetString("InvaildPack"), (distributor.MigrateContext.CurrentDisplayName)));
            }

            // FromVersion is stored before the unknown-version check, so it is already set on the
            // distributor even when that check throws.
            distributor.FromVersion = ver;

            if ((ver.key() == ZaldeLixVer.Unkown.key()) ||
                (distributor.Version.key() == ZaldeLixVer.Unkown.key()))
            {
                throw new Distributor.InvalidInputPackException(string.Format(MigResourceUtil.GetString("InvaildPack"), (distributor.MigrateContext.CurrentDisplayName)));
            }
            // A package with a higher version key than the installed product is refused; equal or
            // lower keys are allowed. Example: a package key of 5 against an installed key of 4
            // throws with the InvaildHighVersionPack text.
            if (ver.key() > distributor.Version.key())
            {
                throw new Distributor.InvalidInputPackException(string.Format(MigResourceUtil.GetString("InvaildHighVersionPack"), (distributor.MigrateContext.CurrentDisplayName)));
            }

            if (false == root.Attributs.ContainsKey(MigrateConstant.sPackerRoamingName))
            {
                throw new Distributor.InvalidInputPackException("missing roaming path");
            }

            // Each packer field below follows the same pattern: a missing attribute or an empty
            // value throws InvalidInputPackException naming the field. Whitespace-only values
            // pass, because IsNullOrEmpty is used.
            distributor.OriginalRoaming = root.Attributs[MigrateConstant.sPackerRoamingName];
            if (string.IsNullOrEmpty(distributor.OriginalRoaming))
            {
                throw new Distributor.InvalidInputPackException("missing roaming path");
            }
            if (false == root.Attributs.ContainsKey(MigrateConstant.sPackerLocalName))
            {
                throw new Distributor.InvalidInputPackException("missing local path");
            }

            distributor.OriginalLocal = root.Attributs[MigrateConstant.sPackerLocalName];
            if (string.IsNullOrEmpty(distributor.OriginalLocal))
            {
                throw new Distributor.InvalidInputPackException("missing local path");
            }
            if (false == root.Attributs.ContainsKey(MigrateConstant.sPackerTempName))
            {
                throw new Distributor.InvalidInputPackException("missing temp path");
            }

            distributor.OriginalTemp = root.Attributs[MigrateConstant.sPackerTempName];
            if (string.IsNullOrEmpty(distributor.OriginalTemp))
            {
                throw new Distributor.InvalidInputPackException("missing temp path");
            }
            if (false == root.Attributs.ContainsKey(MigrateConstant.sPackerDesktopName))
            {
                throw new Distributor.InvalidInputPackException("missing desktop path");
            }

            distributor.OriginalDesktop = root.Attributs[MigrateConstant.sPackerDesktopName];
            if (string.IsNullOrEmpty(distributor.OriginalDesktop))
            {
                throw new Distributor.InvalidInputPackException("missing desktop path");
            }
            if (false == root.Attributs.ContainsKey(MigrateConstant.sPackerMyDocuments))
            {
                throw new Distributor.InvalidInputPackException("missing my documents path");
            }

            distributor.OriginalMyDocuments = root.Attributs[MigrateConstant.sPackerMyDocuments];
            if (string.IsNullOrEmpty(distributor.OriginalMyDocuments))
            {
                throw new Distributor.InvalidInputPackException("missing my documents path");
            }

            if (false == root.Attributs.ContainsKey(MigrateConstant.sPackerUserName))
            {
                throw new Distributor.InvalidInputPackException("missing user name");
            }
            distributor.OriginalUserName = root.Attributs[MigrateConstant.sPackerUserName];
            if (string.IsNullOrEmpty(distributor.OriginalUserName))
            {
                throw new Distributor.InvalidInputPackException("missing user name");
            }

            if (false == root.Attributs.ContainsKey(MigrateConstant.sPackerZaldeLixInstallPath))
            {
                throw new Distributor.InvalidInputPackException("missing install path");
            }
            distributor.OriginalInstallPath = root.Attributs[MigrateConstant.sPackerZaldeLixInstallPath];
            if (string.IsNullOrEmpty(distributor.OriginalInstallPath))
            {
                throw new Distributor.InvalidInputPackException("missing install path");
            }


            // The validated document goes back to the caller to walk, and the distributor now
            // holds every value BuildReplacePair reads.
            return doc;
        }

        /// <summary>
        /// Rewrites every case-insensitive occurrence of each key in str with its value, anywhere
        /// in the string, not only at the start. Each pair is applied to the output of the earlier
        /// pairs, so text inserted by one value can be matched by a later key. A null or empty str,
        /// or a null map, returns str unchanged.
        /// </summary>
        public static string ReplaceUserPath(
            Dictionary<string, string> repDic,
            string str
            )
        {
            if ((string.IsNullOrEmpty(str))
                || repDic == null)
            {
                return str;
            }

            foreach (KeyValuePair<string, string> rep in repDic)
            {
                int iLen = rep.Key.Length;

                // 在iIndex处开始等长度的替换
                int __index = 0;
                // The search resumes after the inserted value, so a value that contains its own
                // key is not rewritten again. Example: key 'C:\Old', value 'C:\Old\New', str
                // 'c:\old\a' gives a match at 0 and the result 'C:\Old\New\a'. The next search
                // starts at index 10 and finds nothing.
                while (0 <= (__index = str.IndexOf(rep.Key, __index, StringComparison.CurrentCultureIgnoreCase)))
                {
                    str = str.Remove(__index, iLen);
                    str = str.Insert(__index, rep.Value);
                    __index += rep.Value.Length;
                }

            }

            return str;
        }

        /// <summary>
        /// Turns a package entry name into a relative path: it drops the first colon only, turns
        /// forward slashes into backslashes and trims backslashes at both ends. Example:
        /// 'C:/Users/X/a.lin' becomes 'C\Users\X\a.lin'. A null or empty entry throws
        /// InvalidInputPackException.
        /// </summary>
        public static string ConvertEntry(string entry)
        {
            if (String.IsNullOrEmpty(entry))
            {
                throw new Distributor.InvalidInputPackException("null entry name");
            }
            int iPosOfColon = entry.IndexOf(':');
            if (iPosOfColon >= 0)
            {
                entry = entry.Remove(iPosOfColon, 1);
            }

            entry = entry.Replace('/', '\\');

            return entry.Trim('\\');
        }

        /// <summary>
        /// Places one packed file, described by elm, on this machine. The source is found under
        /// TempPath from the element's entry name. The destination is that same entry name passed
        /// through ReplaceUserPath and then mapped to the current version's path. A null
        /// distributor returns silently; a null element or a missing source file throws.
        /// </summary>
        public static void DecompressDirectBin(
            Distributor.ZwAppConfigZipFileDistributorBase distributor,
            ZwXML.Element elm,
            bool bOverwrite,
            string fileTypeStr = ""
            )
        {
            if (null == distributor)
            {
                return;
            }
            if ((null == elm)
                || null == elm.Attributs)
            {
                throw new Distributor.InvalidInputPackException("missing menu file directory information");
            }
            string strEntryWithoutPath = distributor.GetEntryNameFromDirInfo(elm);
            // EntityRefToPunctuaton is applied to the located source before the existence check,
            // so the check and the later copy or merge use the same path.
            string strEntityRef = MigrateFileUtility.EntityRefToPunctuaton(GetSourceFileLocation(distributor, strEntryWithoutPath));
            if (false == System.IO.File.Exists(strEntityRef))
            {
                throw new ZwBase.FileNotExistsException(typeof(DistributLogic).FullName, "DecompressDirectBin", strEntityRef);
            }

            // 替换路径
            string strAfterReplaced = ReplaceUserPath(distributor.ReplaceRecord, strEntryWithoutPath);
            strAfterReplaced = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(distributor.MigrateContext, strAfterReplaced, distributor.FromVersion, distributor.Version);
            // An existing destination is an error unless bOverwrite is set. A new destination gets
            // its folder created first, and a failure there is passed to HandleZwException.
            if (System.IO.File.Exists(strAfterReplaced))
            {
                if (false == bOverwrite)
                {
                    throw new Distributor.FileNotOverwirteException(strAfterReplaced);
                }
            }
            else
            {
                try
                {
                    ZwWinBase.FileSystem.Path.CreateDirectory(System.IO.Path.GetDirectoryName(strAfterReplaced));
                }
                catch (ZwWinBase.FileSystem.FileSystemException exce)
                {
                    distributor.HandleZwException(exce);
                }
            }

            // A non-blank fileTypeStr selects a merge handler instead of a copy; only a blank one
            // reaches the plain copy in the last branch. A string that parses to a type with no
            // branch here copies nothing. When fileTypeStr parses as a FileType other than
            // CmdAlias, FileExtensionType is not tried.
            if (false == String.IsNullOrWhiteSpace(fileTypeStr))
            {
                FileType d1ype;
                // IsDefined after TryParse rejects numeric strings such as '99', which TryParse
                // accepts but which name no member.
                if (Enum.TryParse(fileTypeStr, out d1ype) && Enum.IsDefined(typeof(FileType), d1ype))
                {
                    if (d1ype.Equals(FileType.CmdAlias))
                    {
                        distributor.ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("ImportingFiles"), MigResourceUtil.GetString("MDLGCommandAlias")));
                        WelroVex.AdditionalFilesMigraterBase handler = new WelroVex.ZWCADAdditionalFilesMigrater(distributor.FromVersion, distributor.MigrateContext);
                        // Command aliases are merged into the destination by
                        // MigrateToNewCommandAliasFile rather than copied over it. The method then
                        // returns without writing the copy log entry.
                        handler.MigrateToNewCommandAliasFile(distributor.MigrateContext, strEntityRef, strAfterReplaced, true, true);
                        return;
                    }

                }
                else
                {
                    WelroVex.FileExtensionType d2ype;
                    if (Enum.TryParse(fileTypeStr, out d2ype) && Enum.IsDefined(typeof(FileExtensionType), d2ype))
                    {
                        if (d2ype.Equals(FileExtensionType.StyleZus))
                        {
                            // CUS
                            distributor.ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("ImportingFiles"), MigResourceUtil.GetString("MDLGCustomItem")));
                            WelroVex.AdditionalFilesMigraterBase handler = new WelroVex.ZWCADAdditionalFilesMigrater(distributor.FromVersion, distributor.MigrateContext);
                            handler.MigrateToNewStyleZusFiles(distributor.MigrateContext, strEntityRef, strAfterReplaced, true);
                            return;
                        }
                        else if (d2ype.Equals(FileExtensionType.XrefDisplay))
                        {
                            // RBX
                            WelroVex.AdditionalFilesMigraterBase handler = new WelroVex.ZWCADAdditionalFilesMigrater(distributor.FromVersion, distributor.MigrateContext);
                            handler.MigrateToNewXrefDisplayFiles(distributor.MigrateContext, strEntityRef, strAfterReplaced, true);
                            return;
                        }
                    }
                }
            }
            else
            {
                // The plain copy honours bOverwrite and is logged with the app's current operation
                // name, the source and the destination.
                ZwWinBase.FileSystem.File.Copy(strEntityRef, strAfterReplaced, bOverwrite);

                distributor.MigrateContext.LogMedia.RecordOperation(string.Format("{0},srcFile:{1},destFile:{2}", ZwMigratorApp.GetMigApp().Operation, strEntityRef, strAfterReplaced), "Operation");

            }
        }

        /// <summary>
        /// Wraps DecompressDirectBin so that any exception it raises, including its package and
        /// overwrite exceptions, is handed to HandleSysException instead of leaving this method
        /// directly.
        /// </summary>
        public static void ConfigSingleDirectBinFiles(
            Distributor.ZwAppConfigZipFileDistributorBase distributor,
            ZwXML.Element elm,
            bool bOverwrite,
            string fileTypeStr = ""
            )
        {
            try
            {
                DecompressDirectBin(distributor, elm, bOverwrite, fileTypeStr);
            }
            catch (Exception exce)
            {
                distributor.HandleSysException(exce);
            }

        }

        /// <summary>
        /// Handles an element whose children each describe one file. When it has children and its
        /// migrate method is Cover, each child goes through ConfigSingleDirectBinFiles with the
        /// default empty file type, so every child takes the plain copy path. No children means
        /// nothing is done; any other method throws UnsupportedMigMethodException.
        /// </summary>
        public static void ConfigMuiltyDirectBinFiles(
            Distributor.ZwAppConfigZipFileDistributorBase distributor,
            ZwXML.Element elm,
            bool bOverwrite
            )
        {
            if (null == distributor)
            {
                return;
            }
            if ((null == elm)
                || null == elm.Attributs)
            {
                throw new InvalidArgException(typeof(DistributLogic).FullName, "ConfigMuiltyDirectBinFiles", "Element has not attributes");
            }

            Dictionary<string, ZwXML.Element> subElmDic = elm.SubElements;
            if ((subElmDic != null) && (subElmDic.Count() > 0))
            {
                // 计算迁移方式
                MigrateMethod migMethod = distributor.GetMigMethodFromDirInfo(elm);
                // 开始执行
                if (migMethod == MigrateMethod.Cover)
                {
                    foreach (KeyValuePair<string, ZwXML.Element> pair in subElmDic)
                    {
                        ConfigSingleDirectBinFiles(distributor, pair.Value, bOverwrite);
                    }
                }
                else
                {
                    throw new Distributor.UnsupportedMigMethodException("unable to distribute the file");
                }
            }
        }

        /// <summary>
        /// For the Cover method only, copies the packed profile storage file over the file named by
        /// the ProfileStorage value under the product's user-config registry entry plus '\Config'.
        /// Any other method throws UnsupportedMigMethodException.
        /// </summary>
        public static void ConfigSettingProfileStorageDir(
            Distributor.ZwAppConfigZipFileDistributorBase distributor,
            ZwXML.Element elm
            )
        {
            if (null == distributor)
            {
                return;
            }

            if ((null == elm)
                || null == elm.Attributs)
            {
                throw new ZwBase.InvalidArgException(typeof(DistributLogic).FullName, "ConfigSettingProfileStorageDir", "null profile storage directory information");
            }
            // 计算迁移方式
            MigrateMethod migMethod = distributor.GetMigMethodFromDirInfo(elm);
            // 开始执行
            if (migMethod == MigrateMethod.Cover)
            {
                string sRegSubKey = distributor.MigrateContext.ZaldeLixProductSettingUserConfigRegistryEntry(distributor.Version, distributor.Language) + "\\Config";

                RegistryKey registry = null;
                try
                {
                    // An empty entry name makes the method return quietly, before the registry is
                    // opened.
                    string strProfileStorage = distributor.GetEntryNameFromDirInfo(elm);
                    if (string.IsNullOrEmpty(strProfileStorage))
                    {
                        return;
                    }
                    registry = ZwWinBase.SystemRegistry.OpenRegistry(sRegSubKey, true, false);
                    string newEntry = distributor.MigrateContext.SupportPath(distributor.Version, distributor.Language) + "\\Profiles\\UserConfig.xml";
                    // If the first open fails, a second OpenRegistry call with the two flags
                    // swapped is tried. When that succeeds, ProfileStorage is written as the
                    // default support path plus '\Profiles\UserConfig.xml', which is also the copy
                    // target.
                    if (registry == null)
                    {
                        registry = ZwWinBase.SystemRegistry.OpenRegistry(sRegSubKey, false, true);
                        if (registry == null)
                        {
                            distributor.MigrateContext.LogMedia.RecordWarning(string.Format("unable to access registry key: \"{0}\"", sRegSubKey));
                            return;
                        }
                        registry.SetValue("ProfileStorage", newEntry, RegistryValueKind.String);
                    }
                    else
                    {
                        // 方式1：注册表文件UserConfig.xml可能不是默认路径下的Config目录下的，调用MigrateFileUtility.GetAbsolutePathFromRegister()获取注册表UserConfig.xml值得到文件绝对路径，把strDestPath替换为真正存放文件的绝对路径
                        newEntry = MigrateFileUtility.GetAbsolutePathFromRegister(distributor.ZwMigrateContext, sRegSubKey, "ProfileStorage");
                        // A null result and an empty result are logged with different warnings,
                        // and both skip the copy.
                        if (null == newEntry)
                        {
                            distributor.MigrateContext.LogMedia.RecordWarning(string.Format("unable to access registry key: \"{0}\"", sRegSubKey + "\\" + "ProfileStorage"));
                            return;
                        }
                        if (string.IsNullOrEmpty(newEntry))
                        {
                            distributor.MigrateContext.LogMedia.RecordWarning("profile storage was not specified");
                            return;
                        }
                    }
                    if (string.IsNullOrEmpty(newEntry))
                    {
                        distributor.MigrateContext.LogMedia.RecordWarning("unable to distribute profile storage");
                        return;
                    }
                    // The source is TempPath plus the converted entry name, joined without an
                    // added separator, and the copy always overwrites the destination.
                    string strEntityRef = distributor.TempPath + ConvertEntry(strProfileStorage);
                    string strDestPath = newEntry;
                    ZwWinBase.FileSystem.File.Copy(strEntityRef, strDestPath, true);
                }
                catch (Exception exce)
                {
                    // Registry, copy and other failures inside the try go to HandleSysException.
                    // The unsupported-method exception below is outside the try and reaches the
                    // caller.
                    distributor.HandleSysException(exce);
                }

            }
            else
            {
                throw new Distributor.UnsupportedMigMethodException("unable to distribute profile storage file");
            }
        }

        /// <summary>
        /// Deletes the whole decompress folder. Every source path built by GetSourceFileLocation,
        /// ConvertEntry and GetDirectoryInfo points into it, so this call belongs after all
        /// distribution steps. A null distributor does nothing.
        /// </summary>
        public static void DeleteTemporaryFiles(
                Distributor.ZwAppConfigZipFileDistributorBase distributor
            )
        {
            if (null == distributor)
            {
                return;
            }
            ZwWinBase.FileSystem.Path.DeleteADirectory(distributor.TempPath);
        }

        /// <summary>
        /// Rewrites only a leading match. The first pair whose backslash-trimmed key starts the
        /// backslash-trimmed path has that prefix replaced by its value, and the result is returned
        /// at once. Pairs with an empty key or value are skipped. If no pair matches, the path is
        /// returned with its outer backslashes trimmed, provided at least one pair was checked.
        /// </summary>
        public static string ReplacePath(
            Dictionary<string, string> replaceDic,
            string path
            )
        {
            if (null == replaceDic)
            {
                return path;
            }
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            foreach (KeyValuePair<string, string> pair in replaceDic)
            {
                if ((false == string.IsNullOrEmpty(pair.Key))
                    && (false == string.IsNullOrEmpty(pair.Value)))
                {
                    int iBeginIndex = 0;
                    // 驱动符可能得大小写可能不一致
                    path = path.Trim('\\');
                    string sVal = pair.Key.Trim('\\');
                    if (0 == (iBeginIndex = path.IndexOf(sVal, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        if (pair.Key.LastIndexOf("\\") == pair.Key.Length - 1)
                        {
                            path = path.Remove(0, pair.Key.Length - 1);
                        }
                        else
                        {
                            path = path.Remove(0, pair.Key.Length);  
                        }  
                        return pair.Value + path;
                    }
                }


            }
            return path;
        }

        /// <summary>
        /// 利用新的path替换原File名的path
        /// </summary>
        public static string ReplacePath(
            string originalPath,
            string originalFileName,
            string replacePath
            )
        {
            // Keeps the part of originalFileName below originalPath and puts it under replacePath,
            // so subfolders survive. Example: originalPath 'C:\Old\Support\', file
            // 'C:\Old\Support\Sub\a.pc5' and replacePath 'D:\New\' give 'D:\New\Sub\a.pc5'. A file
            // outside originalPath keeps only its name, and any empty argument returns replacePath
            // unchanged.
            if (string.IsNullOrEmpty(originalPath) ||
                string.IsNullOrEmpty(originalFileName) ||
                string.IsNullOrEmpty(replacePath))
            {
                return replacePath;
            }

            originalPath = originalPath.Trim('\\');
            if (0 == originalFileName.IndexOf(originalPath, StringComparison.CurrentCultureIgnoreCase))
            {
                string sFileName = originalFileName.Remove(0, originalPath.Length);
                return replacePath.Trim('\\') + sFileName;
            }
            return ReplacePath(originalFileName, replacePath);
        }

        /// <summary>
        /// Puts the file name of strToReplace under the folder replace; for example, 'C:\a\b.txt'
        /// with 'D:\x\' gives 'D:\x\b.txt'. An empty argument returns strToReplace. A path ending
        /// in a separator has no file name, so the method returns null.
        /// </summary>
        public static string ReplacePath(
            string strToReplace,
            string replace
            )
        {
            if (string.IsNullOrEmpty(replace))
            {
                return strToReplace;
            }
            if (string.IsNullOrEmpty(strToReplace))
            {
                return strToReplace;
            }

            string strFileName = System.IO.Path.GetFileName(strToReplace);
            if (string.IsNullOrEmpty(strFileName))
            {
                return null;
            }
            return replace.Trim('\\') + "\\" + strFileName;
        }

        /// <summary>
        /// Maps a packed entry, possibly an absolute path such as 'C:\Users\X\a.lin', to its file
        /// under TempPath. Three layouts are tried in order. First, a drive folder with an
        /// underscore ('&lt;Temp&gt;\C_\Users\X\a.lin'), if that folder exists. Second, the path
        /// without its drive ('&lt;Temp&gt;\Users\X\a.lin'), if that file exists. Third, the drive
        /// letter as a plain folder ('&lt;Temp&gt;\C\Users\X\a.lin'), returned without an existence
        /// check.
        /// </summary>
        public static string GetSourceFileLocation(
            Distributor.ZwAppConfigZipFileDistributorBase distributor,
            string entry
            )
        {
            if ((null == distributor)
                || string.IsNullOrEmpty(entry))
            {
                return entry;
            }
            if (string.IsNullOrEmpty(distributor.TempPath))
            {
                throw new LogicalException(typeof(DistributLogic).FullName, "GetSourceFileLocation", "lost of decompress temp path");
            }

            // Entries without ':\' skip the probes and become TempPath plus the trimmed entry. A
            // null distributor or an empty entry is returned unchanged; an empty TempPath throws
            // LogicalException.
            int iCharColon = entry.IndexOf(":\\");
            if (iCharColon != -1)
            {
                // This probe appends the drive letter to TempPath without a separator, unlike the
                // returned path, which trims TempPath and then inserts one.
                if (System.IO.Directory.Exists(distributor.TempPath + entry.Substring(0, iCharColon) + "_"))
                {
                    entry = entry.Replace(":\\", "_\\");
                    return distributor.TempPath.Trim('\\') + "\\" + entry;
                }
                else
                {
                    string strEntityRef = MigrateFileUtility.EntityRefToPunctuaton(distributor.TempPath.Trim('\\') + entry.Substring(iCharColon + 1));
                    if (System.IO.File.Exists(strEntityRef))
                    {
                        return strEntityRef;
                    }
                }
            }
            // “D:\XXXAAA” or “C:\XXXBBB”
            entry = entry.Replace(":\\", "\\");
            return distributor.TempPath.Trim('\\') + "\\" + entry.Trim('\\');
        }

        /// <summary>
        /// Distributes a group of packed files. Each child of elm names an original folder in its
        /// ParentValue attribute and lists packed file paths as its own children. For each child,
        /// the folder is mapped to this machine and created, or redirected to relocation. Each file
        /// is then copied or merged according to ft, unless fileHandler is given and takes over
        /// that child. Finally, elm's children are replaced by a Value holding the ';'-joined
        /// destinations.
        /// </summary>
        public static void DistributeFiles(
            Distributor.ZwAppConfigZipFileDistributorBase distributor,
            ZwXML.Element elm,
            string fileDesc,
            bool bIsFileName,
            bool bOverwriteWhenDistribute,
            string relocation,
            HandlePackedFileDelegate fileHandler, string prMsg, FileType ft
            )
        {
            if ((null == elm)
                || null == distributor)
            {
                return;
            }
            // 获取单一文件名
            if (String.IsNullOrEmpty(fileDesc))
            {
                // Without a description, the element's name is used in log text; with neither,
                // nothing is done. elm.SubElements is enumerated below without a null check, so it
                // must be set.
                fileDesc = elm.Name;
            }
            if (String.IsNullOrEmpty(fileDesc))
            {
                return;
            }

            Dictionary<string, ZwXML.Element> subElmDic = elm.SubElements;

            StringBuilder fileDisctributedLoc = new StringBuilder();
            Dictionary<string, string> distributedPaths = new Dictionary<string, string>();
            foreach (KeyValuePair<string, ZwXML.Element> mnuPair in subElmDic)
            {
                ZwXML.Element curMenuCfgElm = mnuPair.Value;
                if ((null == curMenuCfgElm)
                    || null == curMenuCfgElm.Attributs
                    || false == curMenuCfgElm.Attributs.ContainsKey(sSubValueAttName))
                {
                    distributor.MigrateContext.LogMedia.RecordError(string.Format("{0} was not found", fileDesc));
                    continue;
                }
                // 原来存放位置
                // 兼容之前产品存疑的制作工具制作的数据包
                // 把其中的Element当作string处理
                string sFilingSysLocation = ZwXMLWin.Rules.EntityRefToPunctuaton(curMenuCfgElm.Attributs[sSubValueAttName]);
                if (false == string.IsNullOrEmpty(sFilingSysLocation))
                {
                    // \\xxxx
                    string sCurLocation = sFilingSysLocation;
                    // A location that starts with a backslash is flagged before the root-folder
                    // token is replaced. Folder creation is still tried on the mapped path, but
                    // the flagged location is then used exactly as packed, without redirection.
                    bool bPresentDir = sCurLocation.StartsWith("\\");
                    sCurLocation = CommonLogic.ReplaceRoamalerRootFolder(distributor.MigrateContext, distributor.Version, distributor.Language, sFilingSysLocation);

                    string fileName = string.Empty;
                    // With bIsFileName, the location is a full file path, split here into folder
                    // and file name. The file name is joined back onto the folder finally used.
                    if (bIsFileName)
                    {
                        string strLoc = sCurLocation;
                        sCurLocation = System.IO.Path.GetDirectoryName(strLoc);
                        fileName = System.IO.Path.GetFileName(strLoc);
                    }
                    // 文件原始存放路径
                    if (string.IsNullOrEmpty(sCurLocation))
                    {
                        // Only custom dictionaries fall back to a default folder: the module
                        // default location for elm's name, with its root-folder token replaced for
                        // the app's current version. An empty default skips the child without
                        // logging.
                        if (ft == FileType.CustomDictionary)
                        {
                            // Get the element list from distribute.xml
                            string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                            sDefaultPath = MigrateFileUtility.ReplaceRoamalerRootFolder(distributor.MigrateContext, sDefaultPath, ZwMigratorApp.GetMigApp().CurrentVersion);
                            if (false == string.IsNullOrEmpty(sDefaultPath))
                            {
                                sCurLocation = sDefaultPath;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            distributor.MigrateContext.LogMedia.RecordError(string.Format("{0} was not specified", fileDesc));
                            continue;
                        }
                    }

                    // 存放路径
                    sCurLocation = ReplacePath(distributor.ReplaceRecord, sCurLocation);
                    // 去除最后的\
                    sCurLocation = sCurLocation.Trim('\\');

                    // 为不同版本软件，替换对应的路径名
                    sCurLocation = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(distributor.MigrateContext, sCurLocation, distributor.FromVersion, distributor.Version);

                    // 创建目录
                    // 存在则替换，不存在则使用索引目录
                    string sFinalImportLocation = sCurLocation;
                    // The loop tries the mapped folder first. If creation fails and relocation is
                    // set, it tries relocation once; after a second failure the target already
                    // equals relocation, so the loop ends with bCouldNotCreateDir. Example:
                    // 'D:\Support' fails, the target becomes 'c:\fallback', that also fails, and
                    // the child is skipped.
                    bool bRedirected = false;
                    bool bCouldNotCreateDir = false;
                    while (true)
                    {

                        bool bErr = false;
                        try
                        {
                            CommonLogic.CreateDirectory(sFinalImportLocation);
                        }
                        catch (ZwBase.ZwException exce)
                        {
                            bErr = true;
                            distributor.HandleZwException(exce);
                        }
                        catch (Exception)
                        {
                            bErr = true;
                            distributor.MigrateContext.LogMedia.RecordWarning(string.Format("unable to create path: \n\"{0}\"", sFinalImportLocation));
                        }

                        // 绝对路径
                        if (bPresentDir)
                        {
                            // 不存在的绝对路径 则直接放置
                            sFinalImportLocation = sFilingSysLocation;
                            // This exit ignores bErr, so a failed creation is never redirected for
                            // flagged locations.
                            break;
                        }

                        if (false == bErr)
                        {
                            // 创建成功
                            break;
                        }
                        if (string.IsNullOrEmpty(relocation))
                        {
                            distributor.MigrateContext.LogMedia.RecordError(string.Format("unable to distribute path: \n\"{0}\"", sFinalImportLocation));
                            bCouldNotCreateDir = true;
                            break;
                        }
                        // relocation is trimmed and lower-cased in the parameter itself, so later
                        // children reuse that form; the comparison below ignores case anyway.
                        relocation = relocation.Trim('\\');

                        relocation = relocation.ToLower(System.Globalization.CultureInfo.CurrentUICulture);

                        if (sFinalImportLocation.Equals(relocation, StringComparison.CurrentCultureIgnoreCase))
                        {
                            distributor.MigrateContext.LogMedia.RecordError(string.Format("unable to distribute path: \n\"{0}\"", sFinalImportLocation));
                            bCouldNotCreateDir = true;
                            break;
                        }
                        bRedirected = true;
                        sFinalImportLocation = relocation;
                        // 重定向
                    }

                    // A successful redirect is logged as an event naming both the folder that
                    // could not be created and the folder used instead.
                    if (bRedirected && false == bCouldNotCreateDir)
                    {
                        // 记录日志
                        distributor.MigrateContext.LogMedia.RecordEvent(string.Format("unable to create directory: \n\"{0}\"\n {1} have been put at: \n\"{2}\"", sCurLocation, fileDesc, sFinalImportLocation));
                    }

                    if (bCouldNotCreateDir)
                    {
                        continue;
                    }

                    // 替换内容
                    string sDistributedPath = bIsFileName ? sFinalImportLocation + "\\" + fileName : sFinalImportLocation;
                    // distributedPaths serves as a set, so each destination appears once in the
                    // joined list even when several children share it.
                    if (false == distributedPaths.ContainsKey(sDistributedPath))
                    {
                        fileDisctributedLoc.Append(sDistributedPath);
                        fileDisctributedLoc.Append(';');
                        distributedPaths.Add(sDistributedPath, null);
                    }

                    // 替换
                    if (null != fileHandler)
                    {
                        // A supplied handler receives the child, the file-name flag, the packed
                        // location and the final folder, and does its own work. The built-in copy
                        // loop below does not run for that child.
                        fileHandler.Invoke(curMenuCfgElm, bIsFileName, sFilingSysLocation, sFinalImportLocation);
                    }
                    else if (null != curMenuCfgElm.SubElements)
                    {
                        foreach (KeyValuePair<string, ZwXML.Element> pair in curMenuCfgElm.SubElements)
                        {
                            ZwXML.Element curFileElm = pair.Value;
                            if ((null == curFileElm)
                                || string.IsNullOrEmpty(curFileElm.Value))
                            {
                                continue;
                            }

                            // With bIsFileName, the destination is the final folder plus the
                            // packed file's name. Otherwise the file's path below the packed
                            // location is kept under the final folder, through the three-argument
                            // ReplacePath.
                            string strFinalResult = bIsFileName ? ReplacePath(curFileElm.Value, sFinalImportLocation) : ReplacePath(sFilingSysLocation, curFileElm.Value, sFinalImportLocation);
                            if (bPresentDir)
                            {
                                // ReplacePath trims leading backslashes from the folder, so for
                                // flagged locations two backslashes are put back in front of the
                                // result.
                                strFinalResult = "\\\\" + strFinalResult;
                            }

                            // 拷贝文件
                            string strMsg = "";
                            // The source lookup runs outside the try, so its exceptions, such as
                            // the LogicalException for an empty TempPath, are not handed to
                            // HandleSysException here.
                            string strSrcFile = GetSourceFileLocation(distributor, curFileElm.Value);
                            try
                            {
                                string strMsg_temp = prMsg;
                                if (string.IsNullOrWhiteSpace(strMsg_temp))
                                {
                                    strMsg_temp = fileDesc;
                                }
                                // The log message is prepared before copying, with prMsg as its
                                // label when not blank. The custom dictionary and CUIX branches
                                // rebuild the message after changing the destination or the
                                // source.
                                strMsg = string.Format("{0},{1},SrcFile:{2},DestFile:{3}", strMsg_temp, ZwMigratorApp.GetMigApp().Operation, strSrcFile, strFinalResult);

                                ZaldeLixMigrateContext context = distributor.MigrateContext;
                                if (ft == FileType.ToolPalette)
                                {
                                    ToolPaletteFileHandler(strSrcFile, strFinalResult, context);
                                }
                                else if (ft == FileType.PlotConfig)
                                {
                                    CommonLogic.CopyFile(strSrcFile, strFinalResult, bOverwriteWhenDistribute);

                                    // Plot configuration files are copied first, then upgraded in
                                    // place at the destination by ConvertPc5File.
                                    ManifestHandlers.PlotConfigUpgradeHandler.ConvertPc5File(context, strFinalResult);
                                }
                                else if (ft == FileType.FontReplaceMapping)
                                {
                                    MigrateFileUtility.SimpleCombineMigrateFMP(context, strSrcFile, strFinalResult, bOverwriteWhenDistribute);
                                }
                                else if (ft == FileType.CustomDictionary)
                                {
                                    // Custom dictionary files other than '.cus' get their
                                    // destination mapped to the current version's path; '.cus'
                                    // files keep the computed destination.
                                    if (System.IO.Path.GetExtension(strSrcFile).ToLower() != ".cus")
                                    {
                                        strFinalResult = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(distributor.MigrateContext, strFinalResult, distributor.FromVersion, distributor.Version);
                                        strMsg = string.Format("{0},{1},SrcFile:{2},DestFile:{3}", strMsg_temp, ZwMigratorApp.GetMigApp().Operation, strSrcFile, strFinalResult);
                                    }
                                    CommonLogic.CopyFile(strSrcFile, strFinalResult, bOverwriteWhenDistribute);
                                }
                                else if (ft == FileType.Other || ft == FileType.PrintStyle)
                                {
                                    CommonLogic.CopyFile(strSrcFile, strFinalResult, bOverwriteWhenDistribute);
                                }
                                else if (ft == FileType.CUIX)
                                {
                                    // cuix转换后，存放到临时目录，方便后续文件的对比
                                    string file = System.IO.Path.GetFileName(strFinalResult);
                                    string temp_path = System.IO.Path.GetTempPath() + context.CurrentVersion.value() + "_" + context.CurrentLanguage.ToString() + "\\Support\\";
                                    string tempDestFile = temp_path + file;
                                    string userDefinedFile = strSrcFile;
                                    if (!System.IO.File.Exists(userDefinedFile))
                                    {
                                        // A missing source skips this file entirely, including its
                                        // log entry.
                                        continue;
                                    }

                                    WelroVex.ManifestHandlers.ZWCADProfilesMigrateHandlers hander = new WelroVex.ManifestHandlers.ZWCADProfilesMigrateHandlers(distributor.FromVersion, context);

                                    hander.CUIXPathHandler(context, userDefinedFile, tempDestFile, "ZWCAD.CUIX");

                                    CommonLogic.CopyFile(tempDestFile, strFinalResult, bOverwriteWhenDistribute);
                                    strMsg = string.Format("{0},{1},SrcFile:{2},DestFile:{3}", strMsg_temp, ZwMigratorApp.GetMigApp().Operation, tempDestFile, strFinalResult);
                                }
                                else
                                {
                                    CommonLogic.CopyFile(strSrcFile, strFinalResult, bOverwriteWhenDistribute);
                                }
                            }
                            catch (Exception exce)
                            {
                                distributor.HandleSysException(exce);
                            }
                            // No log entry is written when the source and destination are the same
                            // path. After a failed copy, the operation is still logged, because
                            // the exception was already handled above.
                            if (false == string.IsNullOrWhiteSpace(strSrcFile) && false == string.IsNullOrWhiteSpace(strFinalResult)
                                && strSrcFile.Equals(strFinalResult, StringComparison.CurrentCultureIgnoreCase))
                            {
                                continue;
                            }
                            // 记录完成路径
                            try
                            {
                                distributor.MigrateContext.LogMedia.RecordOperation(strMsg, "Operation");
                            }
                            catch (Exception exce)
                            {
                                distributor.HandleSysException(exce);
                            }
                        }
                    }
                }
            }



            // Only children that reached a usable folder contribute. With none, elm loses its
            // children but keeps its old Value. Otherwise the list replaces the children as
            // elm.Value; for example, two folders give 'C:\X;D:\Y' once the trailing ';' is
            // trimmed.
            string sDistributedPaths = fileDisctributedLoc.ToString();
            if (String.IsNullOrEmpty(sDistributedPaths))
            {
                elm.RemoveAllSubElement();
                return;
            }
            sDistributedPaths = sDistributedPaths.Trim(';');
            elm.RemoveAllSubElement();
            elm.Value = sDistributedPaths;
        }

        /// <summary>
        /// Places one tool palette file. When the destination folder is the product's default
        /// Support\ToolPalette folder, the file is merged into what is already there by
        /// ToolPaletteFileCombineMigrate. Anywhere else it is copied with overwrite, but only if
        /// the source exists. Errors from these steps go to the context's exception handler.
        /// </summary>
        private static void ToolPaletteFileHandler(string file, string destFile, WelroVex.ZaldeLixMigrateContext ctx)
        {
            try
            {
                bool isDefaultPath = false;

                var sPath = ctx.ZaldeLixConfigFilesRoot(ctx.CurrentVersion, ctx.CurrentLanguage) + "\\Support\\";
                {
                    // Example: with config root 'C:\Cfg', the destination
                    // 'c:\cfg\support\toolpalette\a.ztc' matches and is merged, while
                    // 'C:\Cfg\Support\Other\a.ztc' is copied.
                    if (System.IO.Path.GetDirectoryName(destFile).Trim('\\').Equals(sPath + "ToolPalette", StringComparison.CurrentCultureIgnoreCase))
                    {
                        isDefaultPath = true;
                    }
                }
                if (isDefaultPath)
                {
                    
                    WelroVex.MigrateFileUtility.ToolPaletteFileCombineMigrate(
                        ctx, file, destFile, true);
                }
                else
                {
                    if (System.IO.File.Exists(file))
                    {
                        WelroVex.MigrateFileUtility.CopyFile(file, destFile, true);
                    }
                }
            }
            catch (Exception ex)
            {
                WelroVex.ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
            // After placement, an existing '.ztc' destination is converted by
            // ConvertZtcFileTo2021Version when IsZwCadVerGtYear reports true for the current
            // version and 2020. This step is outside the try, so its exceptions reach the caller,
            // where DistributeFiles hands them to HandleSysException.
            if (MigrateFileUtility.IsZwCadVerGtYear(ctx.CurrentVersion, 2020) && System.IO.File.Exists(destFile) && System.IO.Path.GetExtension(destFile).ToLower().Equals(".ztc"))
                ManifestHandlers.ToolPaletteProfilesUpgradeHandler.ConvertZtcFileTo2021Version(destFile);
        }

        /// <summary>
        /// Lower-case extensions with leading dots. A match against Path.GetExtension output needs
        /// lowering or a case-insensitive comparison, since that method keeps the file's own case.
        /// </summary>
        public static readonly string[] sMnuExts = { ".mnu", ".mns", ".dll", ".mnl" };
    }
}

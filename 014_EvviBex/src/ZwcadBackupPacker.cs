/*
 * Builds a reset backup package. Each Build*Dir step that returns a file map calls the base packer
 * and merges the result into the static handledFiles. EndPacking then adds as loose files every
 * remaining file under the configuration, local configuration, fonts and color folders, before the
 * base packer's EndPacking runs. A file is skipped when handledFiles holds its lowercased full
 * path. Each added file is compressed with its full path as entry name and listed in one
 * LooseFiles element tagged with the Cover method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using WelroVex;

using ZwWinBase.FileSystem;

namespace EvviBex
{
    class ZwcadBackupPacker : ZwCadPacker
    {
        public ZwcadBackupPacker(String zipFile, ZaldeLixMigrateContext ctx, ProgressService prService): base(zipFile, ctx, prService)
        {
        }

        public override ZaldeLixVer Version
        {
            get { return ZwMigratorApp.GetMigApp().CurrentVersion; }

        }
        /// <summary>
        /// Merging keeps the first value for a key already present, so files from earlier steps are
        /// not overwritten; the returned map is the base's own, unchanged.
        /// </summary>
        protected override Dictionary<String, String> BuildProfileRegistryDir()
        {
            Dictionary<String, String> packedfiles = base.BuildProfileRegistryDir();
            MergeDictionary(handledFiles, packedfiles);
            return packedfiles;
        }

        protected override Dictionary<String, String> BuildCmdAliasDir()
        {
            Dictionary<String, String> packedfiles = base.BuildCmdAliasDir();
            MergeDictionary(handledFiles, packedfiles);
            return packedfiles;
        }
        protected override Dictionary<String, String> BuildSmartMouseDir()
        {
            Dictionary<String, String> packedfiles = base.BuildSmartMouseDir();
            MergeDictionary(handledFiles, packedfiles);
            return packedfiles;
        }
        protected override Dictionary<String, String> BuildOemDir()
        {
            Dictionary<String, String> packedfiles = base.BuildOemDir();
            MergeDictionary(handledFiles, packedfiles);
            return packedfiles;
        }
        protected override Dictionary<String, String> BuildStyleZusDir()
        {
            Dictionary<String, String> packedfiles = base.BuildStyleZusDir();
            MergeDictionary(handledFiles, packedfiles);
            return packedfiles;
        }
        /// <summary>
        /// Registry packing returns no map, so nothing is merged from it.
        /// </summary>
        protected override void BuildRegistryDir()
        {
            base.BuildRegistryDir();
        }

        protected override Dictionary<String, String> BuildXrefDisplayDir()
        {
            Dictionary<String, String> packedfiles = base.BuildXrefDisplayDir();
            MergeDictionary(handledFiles, packedfiles);
            return packedfiles;
        }

        protected override void EndPacking()
        {
            // The loose files are compressed and described before base.EndPacking runs.
            BackupFilePacking(handledFiles);

            base.EndPacking();
        }
        private void BackupFilePacking(Dictionary<string, string> handledFiles)
        {
            String ConfigPath = MigrateContext.ZaldeLixConfigFilesRoot(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage, false);//%appdata%
            String LocalConfigPath = MigrateContext.ZaldeLixLocalConfigFilesRoot(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage, false);//%localappdata%

            String ProductInstallPath = MigrateContext.ZaldeLixProductInstallPath(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage, true);//产品目录下
            // If the install path is empty, both paths stay empty and GetPathAllFiles skips them.
            // Otherwise the names are appended directly, so an install path like D:\App\ gives
            // D:\App\fonts and D:\App\Support\color.
            String strFontsPath = string.Empty;
            String colorPath = string.Empty;
            if (!String.IsNullOrEmpty(ProductInstallPath))
            {
                strFontsPath = ProductInstallPath + "fonts";//ZwCAD/fonts
                colorPath =  ProductInstallPath + "Support\\color";//ZwCAD/support/color
            }


            List<string> searchPath = new List<string>();
            searchPath.Add(ConfigPath);
            searchPath.Add(LocalConfigPath);
            searchPath.Add(strFontsPath);
            searchPath.Add(colorPath);
            

            List<String> pathFiles = new List<string>();
            try
            {
                // fileList is static and GetPathAllFiles only appends to it, so it is cleared
                // first; an exception during the search is reported and ends this step with no
                // loose-file element written.
                fileList.Clear();
                pathFiles = GetPathAllFiles(searchPath, sIgnoreFileExts);
                if (pathFiles == null) return;
            }
            catch (Exception ex)
            {
                HandleSysException(ex);
                return;
            }

            List<String> handled = new List<string>();
            for (int i = 0; i < pathFiles.Count; i++)
            {
                String file = pathFiles[i];
                if (file == null) continue;
                ZwWinBase.FileSystem.Path.ValidateFilePath(file);
                // The lookup uses the lowercased path, so a file counts as already packed only
                // when handledFiles holds it under that form; for example, C:\A\B.xml matches the
                // key c:\a\b.xml.
                if (false == handledFiles.ContainsKey(file.ToLower()))
                {
                    var normalizedFile = file;
                    try
                    {
                        // The full file path serves as both source and zip entry name, and the
                        // same string later becomes the loose file's EntryName.
                        DirectBinaryZipCompresser comp = new DirectBinaryFileZipCompresser(this.ZipStream, normalizedFile) { FileName = normalizedFile };
                        comp.EntryName = normalizedFile;
                        comp.Compress();
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to compress is reported and left out of handled, so no
                        // loose-file node is written for it.
                        this.HandleSysException(ex);
                        continue;
                    }
                    handled.Add(normalizedFile);
                }
            }
            BulidLooseFileXML(handled);
        }
        /// <summary>
        /// Walks each existing folder depth first, adding a folder's own files before recursing
        /// into its subfolders, and returns the shared static fileList; empty or missing folders
        /// are skipped.
        /// </summary>
        protected List<String> GetPathAllFiles(List<string> searchPath, string[] ignoreFileExts)
        {
            foreach (String spath in searchPath)
            {
                if (String.IsNullOrEmpty(spath) || !Directory.Exists(spath))
                {
                    continue;
                }
                DirectoryInfo dirInfo = new DirectoryInfo(spath);
                FileInfo[] fInfos = dirInfo.GetFiles();
                DirectoryInfo[] dInfos = dirInfo.GetDirectories();
                foreach (FileInfo fileInfo in fInfos)
                {
                    bool bFig = false;
                    // The test is a substring match on the whole name, so besides log.tmp a name
                    // like data.cfg.bak is also excluded.
                    foreach(string ext in ignoreFileExts)
                    {
                        if (fileInfo.Name.Contains(ext))
                        {
                            bFig = true;
                            break;
                        }
                    }
                    if (!bFig)
                        fileList.Add(fileInfo.FullName);
                }
                foreach (DirectoryInfo dirinfo in dInfos)
                {
                    List<string> sPath = new List<string>();
                    sPath.Add(dirinfo.FullName);
                    // The recursive call's return value is ignored because it appends to the same
                    // static fileList, which is never cleared here; the caller clears it before a
                    // new search.
                    GetPathAllFiles(sPath, ignoreFileExts);
                }
            }
            return fileList;
        }
        /// <summary>
        /// Always adds one LooseFiles element under the directory root, even for an empty list,
        /// carrying the Cover method and the LooseFiles data type, with one child per file.
        /// </summary>
        protected void BulidLooseFileXML(List<String> handledFiles)
        {
            // 添加杂散文件对应的Element节点
            var elmAttrs = new Dictionary<String, String>();
            elmAttrs.Add(MigrateConstant.sMigrateMethodName, MigrateMethod.Cover.ToString());
            elmAttrs.Add(MigrateConstant.sSourceDataTypeName, FileType.LooseFiles.ToString());
            var looseFileElm = DirectoryInfo.AddElement(MigrateConstant.sLooseFilesTag, DirectoryInfo.GenerateReasonableId(), null, elmAttrs, null, DirectoryInfo.Root);

            foreach (String normalizedFile in handledFiles)
            {
                var looseFileAttrs = new Dictionary<String, String>();
                // The path is passed through PunctuatonToEntityRef before being stored as the
                // entry name attribute.
                looseFileAttrs.Add(MigrateConstant.sEntryName, MigrateFileUtility.PunctuatonToEntityRef(normalizedFile));
                DirectoryInfo.AddElement(MigrateConstant.sLooseFileTag, DirectoryInfo.GenerateReasonableId(), null, looseFileAttrs, null, looseFileElm);
            }
        }
        /// <summary>
        /// Adds only keys missing from first, so on duplicates the existing value wins: first {a:1}
        /// and second {a:2, b:3} give {a:1, b:3}. A null second returns first unchanged, and a null
        /// first is replaced by a new dictionary that only the return value carries.
        /// </summary>
        protected Dictionary<String, String> MergeDictionary(Dictionary<string, string> first, Dictionary<string, string> second)
        {
            if (first == null) first = new Dictionary<string, string>();
            if (second == null) return first;
            foreach (string key in second.Keys)
            {
                if (!first.ContainsKey(key)) first.Add(key, second[key]);
            }
            return first;
        }
        /// <summary>
        /// Static, so every ZwcadBackupPacker instance shares it, and nothing in this class clears
        /// it.
        /// </summary>
        protected static Dictionary<String, String> handledFiles = new Dictionary<String, String>();
        protected static List<String> fileList = new List<String>();
        /// <summary>
        /// Substrings matched anywhere in a file name by GetPathAllFiles, not only as the ending.
        /// </summary>
        protected static readonly String[] sIgnoreFileExts = { ".tmp", ".err", ".cache", ".cfg", ".dhlp", ".mnr"};
    }
}

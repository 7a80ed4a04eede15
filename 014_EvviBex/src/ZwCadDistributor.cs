/*
 * Restores a configuration package. The zip is extracted to a temporary folder and its directory
 * description is read into m_dirInfo. Each Config* override then handles one directory element,
 * usually by checking the element and its migrate method and passing it to DistributLogic.
 * Registry and profile data are parsed from extracted XML and replayed through a
 * MigrateManifastReader, and EndConfig removes the extracted files. Progress goes to
 * ProcedureInfoCallback at fixed percentages, and each report is skipped when no callback is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using ZwWinBase.FileSystem;
using ZwXML;
using ZwXMLWin;

using WelroVex.Distributor;
using WelroVex;
using WelroVex.Domian;
using WelroVex.ManifestHandlers;

using ZwBase;

using Path = System.IO.Path;
using File = System.IO.File;

namespace EvviBex
{
    class ZwCadDistributor : ZwAppConfigZipFileDistributorBase
    {
        /// <summary>
        /// The base receives the context first, then the zip file path, the temporary path and the
        /// progress service; nothing else is set up here.
        /// </summary>
        public ZwCadDistributor(String zipFile, string tmpPath, ZaldeLixMigrateContext ctx, ProgressService prService) : base(ctx, zipFile, tmpPath, prService) { }

        /// <summary>
        /// Takes the running application's current version, not anything read from the package,
        /// while FromVersion is a plain settable property with no logic.
        /// </summary>
        public override ZaldeLixVer Version
        {
            get { return ZwMigratorApp.GetMigApp().CurrentVersion; }
        }

        public override ZaldeLixVer FromVersion { get; set; }

        /// <summary>
        /// Runs extraction, then the directory read, then BuildReplacePair, in that order,
        /// reporting 2, 8 and 15 percent before each step.
        /// </summary>
        protected override void BeginConfig()
        {
            if (ProcedureInfoCallback != null) ProcedureInfoCallback(MigResourceUtil.GetString("ExtractingPackage"), 2, false);

            // 解压缩到临时文件夹
            Decompress();

            // 提取目录信息
            if (ProcedureInfoCallback != null) ProcedureInfoCallback(MigResourceUtil.GetString("ReadingDirInfo"), 8, false);
            m_dirInfo = GetDirectoryInfo();

            // 分析路径
            if (ProcedureInfoCallback != null) ProcedureInfoCallback(MigResourceUtil.GetString("AnalysingUserPathes"), 15, false);
            DistributLogic.BuildReplacePair(this);
        }

        protected override ZwXML.Document GetDirectoryInfo()
        {
            return DistributLogic.GetDirectoryInfo(this);
        }

        /// <summary>
        /// Reads the profile snapshot XML named by the first sub-element of elm and registers the
        /// profile names for restore. It then replays the whole document through a
        /// MigrateManifastReader whose handler is a DistributManifestHandler. A missing element,
        /// sub-element or entry name raises InvalidInputPackException with the same message.
        /// </summary>
        protected override void ConfigProfileRegistryDir(Element elm)
        {
            if (ProcedureInfoCallback != null) ProcedureInfoCallback(MigResourceUtil.GetString("ProcessingProfiles"), 18, false);

            if (elm == null || elm.SubElements == null || elm.SubElements.Count <= 0) throw new InvalidInputPackException("no profile registry data in this package");
            // Only the first sub-element is used; any further ones are ignored.
            Element entryElm = elm.SubElements.ElementAt(0).Value;
            if (entryElm == null) throw new InvalidInputPackException("no profile registry data in this package");

            String path = GetEntryNameFromDirInfo(entryElm);
            if (String.IsNullOrEmpty(path)) throw new InvalidInputPackException("no profile registry data in this package");

            var doc = new Document(new SystemRegistryValidatorFactory());
            // The entry name is converted by DistributLogic.ConvertEntry and appended to TempPath,
            // so the file is read from the extracted package; the deserializer is disposed as soon
            // as the document is filled.
            using (XMLFileDeserializer deserializer = new XMLFileDeserializer(TempPath + DistributLogic.ConvertEntry(path)))
            {
                doc.Deserialize(deserializer);
            }

            List<String> profileNames = new List<string>();
            // Each direct child of the Profiles element contributes its Name, and children with an
            // empty or null name are skipped; children named A, empty and B give the list [A, B].
            var profileElm = doc.GetElementByName("Profiles", true, SystemRegisterDeserializer.s_strRootCls);
            foreach (KeyValuePair<String, Element> pf in profileElm.SubElements)
            {
                var prfElm = pf.Value;
                String name = prfElm.Name;
                if (!String.IsNullOrEmpty(name)) profileNames.Add(name);
            }
            // 预先登记所要恢复的配置文件，目的是在安装完配置文件后，登记文件列表，以便恢复时只恢复这些配置文件
            if (profileNames.Count > 0)
            {
                // The backup name defaults to the first profile name. It is replaced by the value
                // of the element with id "3" only when that element exists and has an empty name.
                string bakFile = profileNames[0];
                Element elmSnapfile = doc.GetElementById("3");
                if (elmSnapfile != null && string.IsNullOrEmpty(elmSnapfile.Name))
                {
                    bakFile = elmSnapfile.Value;
                }
                MigrateRegistryUtility.ProfilesPreMigration(MigrateContext, profileNames, bakFile);
            }

            // The handler's sub-handlers are initialized before the reader is created, and the
            // pre-migration registration above runs before Serialize replays the document.
            var handler = new DistributManifestHandler(this, ProgressSvc) as IMigrateManifestHandler;
            handler.InitializeHandlers();

            MigrateManifastReader reader = new MigrateManifastReader(MigrateContext, handler);
            doc.Serialize(reader);
        }

        protected override void ConfigCmdAliasDir(Element elm)
        {
            // Returns silently, without checking elm, when command aliases are not selected in the
            // migration config.
            if (!this.MigrateContext.MigrationConfig.HasFlag(FileType.CmdAlias)) return;

            // 配置文件合法性检查
            if (elm == null || elm.Attributs == null) throw new InvalidArgException(GetType().FullName, "ConfigCmdAliasDir", "null menu directory information");
            MigrateMethod mmth = GetMigMethodFromDirInfo(elm);
            // Cover and DirectXML both go through the single-file path with the same true flag;
            // any other method throws.
            if (mmth == MigrateMethod.Cover || mmth == MigrateMethod.DirectXML) DistributLogic.ConfigSingleDirectBinFiles(this, elm, true, FileType.CmdAlias.ToString());
            else throw new UnsupportedMigMethodException("unable to distribute command alias file");
        }

        /// <summary>
        /// Unlike command aliases, this runs whatever MigrationConfig holds; the same applies to
        /// the StyleZus and XrefDisplay methods below.
        /// </summary>
        protected override void ConfigSmartMouseDir(Element elm)
        {
            // 配置文件合法性检查
            if (elm == null || elm.Attributs == null) throw new InvalidArgException(GetType().FullName, "ConfigSmartMouseDir", "null menu directory information");
            MigrateMethod mmth = GetMigMethodFromDirInfo(elm);
            if (mmth == MigrateMethod.Cover || mmth == MigrateMethod.DirectXML) DistributLogic.ConfigSingleDirectBinFiles(this, elm, true, FileExtensionType.SmartMouse.ToString());
            else throw new UnsupportedMigMethodException("unable to distribute smartMouse file");
        }

        protected override void ConfigStyleZusDir(Element elm)
        {
            // 配置文件合法性检查
            if (elm == null || elm.Attributs == null) throw new InvalidArgException(GetType().FullName, "ConfigStyleZusDir", "null menu directory information");
            MigrateMethod mmth = GetMigMethodFromDirInfo(elm);
            if (mmth == MigrateMethod.Cover || mmth == MigrateMethod.DirectXML) DistributLogic.ConfigSingleDirectBinFiles(this, elm, true, FileExtensionType.StyleZus.ToString());
            else throw new UnsupportedMigMethodException("unable to distribute styleZus file");
        }
        
        /// <summary>
        /// Only records where the extracted OEM file lies. An empty entry name throws, but a name
        /// whose file is absent from the extracted folder leaves OEMHelper.ImportPath unchanged
        /// without error.
        /// </summary>
        protected override void ConfigOemDataDir(Element elm)
        {
            // 配置文件合法性检查
            if (elm == null || elm.Attributs == null) throw new InvalidArgException(GetType().FullName, "ConfigOemDataDir", "null menu directory information");
            String refPath = GetEntryNameFromDirInfo(elm);
            if (String.IsNullOrEmpty(refPath)) throw new InvalidInputPackException("no oem data in this package");
            String path = TempPath + DistributLogic.ConvertEntry(refPath);
            if (File.Exists(path))
            {
                OEMHelper.ImportPath = path;
            }
        }

        /// <summary>
        /// Works like ConfigProfileRegistryDir, but on elm itself rather than its first child, and
        /// selects the element named by Name. It replays the document through a
        /// ZWCADMigrateHandlersBase aimed at path, and registers no profile pre-migration.
        /// </summary>
        protected override void ConfigRegistryDir(Element elm, String Name, String path)
        {
            if (ProcedureInfoCallback != null) ProcedureInfoCallback(MigResourceUtil.GetString("ProcessingProfiles"), 18, false);

            if (elm == null) throw new InvalidInputPackException("no profile registry data in this package");
            Element entryElm = elm;
            if (entryElm == null) throw new InvalidInputPackException("no profile registry data in this package");

            String pathCof = GetEntryNameFromDirInfo(entryElm);
            if (String.IsNullOrEmpty(pathCof)) throw new InvalidInputPackException("no profile registry data in this package");

            var doc = new Document(new SystemRegistryValidatorFactory());
            using (XMLFileDeserializer deserializer = new XMLFileDeserializer(TempPath + DistributLogic.ConvertEntry(pathCof)))
            {
                doc.Deserialize(deserializer);
            }

            List<String> profileNames = new List<string>();
            var profileElm = doc.GetElementByName(Name, true, SystemRegisterDeserializer.s_strRootCls);
            // A missing Name element, or one with no children, leaves the name list empty rather
            // than throwing.
            if(profileElm != null && profileElm.SubElements.Count>0)
            {
                foreach (KeyValuePair<String, Element> pf in profileElm.SubElements)
                {
                    var prfElm = pf.Value;
                    String name = prfElm.Name;
                    if (!String.IsNullOrEmpty(name)) profileNames.Add(name);
                }
            }
            
            // The handler is built with ZaldeLixVer.Unkown and the destination path passed in by the
            // caller.
            var handler = new ZWCADMigrateHandlersBase(ZaldeLixVer.Unkown, MigrateContext, ProgressSvc,path) ;
            MigrateManifastReader reader = new MigrateManifastReader(MigrateContext, handler);
            doc.Serialize(reader);
        }

        protected override void ConfigXrefDisplayDir(Element elm)
        {
            // 配置文件合法性检查
            if (elm == null || elm.Attributs == null) throw new InvalidArgException(GetType().FullName, "ConfigXrefDisplayDir", "null menu directory information");
            MigrateMethod mmth = GetMigMethodFromDirInfo(elm);
            if (mmth == MigrateMethod.Cover || mmth == MigrateMethod.DirectXML) DistributLogic.ConfigSingleDirectBinFiles(this, elm, true, FileExtensionType.XrefDisplay.ToString());
            else throw new UnsupportedMigMethodException("unable to distribute XrefDisplay file");
        }

        /// <summary>
        /// Reports 95 percent with an empty message, then walks every sub-element; a null elm or a
        /// null sub-element map ends quietly.
        /// </summary>
        protected override void ConfigAdditionalDir(Element elm)
        {
            if (ProcedureInfoCallback != null) ProcedureInfoCallback("", 95, false);

            // 配置文件合法性检查
            if (elm == null) return;
            Dictionary<String, Element> elmSubset = elm.SubElements;
            if (elmSubset == null) return;

            foreach (KeyValuePair<String, Element> kvp in elmSubset)
            {
                Element subElm = kvp.Value;
                if (subElm != null)
                {
                    // Each sub-element has its own try, so an exception from one goes to
                    // HandleSysException and the loop moves on to the next.
                    try
                    {
                        var fileType = GetFileTypeFromDirInfo(subElm);
                        if (!MigrateContext.MigrationConfig.HasFlag(fileType)) continue;

                        // Of the file types enabled in the config, only ProfileStorage does any
                        // work; the others are passed over.
                        if (fileType == FileType.ProfileStorage) DistributLogic.ConfigSettingProfileStorageDir(this, subElm);
                    }
                    catch (Exception e)
                    {
                        HandleSysException(e);
                    }

                }
            }
        }

        /// <summary>
        /// Handles loose files like those listed by ZwcadBackupPacker.BulidLooseFileXML under the
        /// Cover method and LooseFiles type; it is skipped when loose files are not selected.
        /// </summary>
        protected override void ConfigLooseFilesDistribute(Element elm)
        {
            if (!this.MigrateContext.MigrationConfig.HasFlag(FileType.LooseFiles)) return;

            // 配置文件合法性检查
            if (elm == null || elm.Attributs == null) throw new InvalidArgException(GetType().FullName, "ConfigCmdAliasDir", "null menu directory information");
            MigrateMethod mmth = GetMigMethodFromDirInfo(elm);
            // Only Cover is accepted here, unlike the single-file directories that also take
            // DirectXML, and the multi-file path is used.
            if (mmth == MigrateMethod.Cover) DistributLogic.ConfigMuiltyDirectBinFiles(this, elm, true);
            else throw new UnsupportedMigMethodException("unable to distribute command alias file");
        }

        protected override void EndConfig()
        {
            // 删除临时文件夹
            if (ProcedureInfoCallback != null) ProcedureInfoCallback(MigResourceUtil.GetString("DeletingTemFiles"), 98, false);
            DistributLogic.DeleteTemporaryFiles(this);
        }
    }
}

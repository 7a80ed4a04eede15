/*
 * Packs a CAD product's user configuration into a migration zip archive and records each packed
 * piece in a directory tree (DirectoryInfo) that is itself written into the archive. ZwCadPacker
 * overrides the packing steps of ZwAppConfigZipFilePackerBase. BeginPacking builds the directory
 * root first, and each Build*Dir step then writes XML documents or copies source files into
 * ZipStream. Each step adds a matching item under the directory root that holds the migrate
 * method, the source type and the entry name. The file-based steps return a map whose keys are
 * lowercased entry names and whose values are empty. EndPacking serializes the finished directory
 * tree into its own entry before the base class finishes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using WelroVex.Packers;
using ZwXML;
using ZwWinBase;
using System.IO.Compression;
using System.Globalization;
using ZwBase;
using WelroVex;
using WelroVex.Domian;

namespace EvviBex
{
    /// <summary>
    /// 事件处理delegate
    /// </summary>
    /// <param name="valElm">packed manifest node</param>
    /// <param name="bIsFileName">
    /// true if the value is a file name else is a dir
    /// only in effect if event type is post pack consumer file
    /// </param>
    /// <param name="originalDir">
    /// full file path if during post pack consumer file (event type is post pack consumer file or post pack file)
    /// </param>
    /// <param name="finalDir">
    /// default final dir
    /// relative entry if during pack file (event type is post pack consumer file or post pack file)
    /// </param>
    public delegate void HandlePackedFileDelegate(Element valElm, bool bIsFileName,
        String originalDir, String finalDir);
    /// <summary>
    /// Packer for one product version. The archive path and the progress service go to the base
    /// class, and all archive and directory state (ZipStream, DirectoryInfo, MigrateContext) is
    /// inherited from it.
    /// </summary>
    internal class ZwCadPacker : ZwAppConfigZipFilePackerBase
    {
        #region public
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="zipFile">要创建的压缩文件全路径名</param>
        /// <param name="ctx">迁移服务提供的context</param>
        /// <param name="prService">进度窗服务</param>
        public ZwCadPacker(String zipFile, ZaldeLixMigrateContext ctx, ProgressService prService)
            : base(ctx, zipFile, prService)
        {

        }
        #endregion;

        #region Override properties
        /// <summary>
        /// The version is read from the running migrator application on every access, so every path
        /// lookup that passes Version uses the application's current version rather than one fixed
        /// when the packer was built.
        /// </summary>
        public override ZaldeLixVer Version
        {
            get
            {
                return ZwMigratorApp.GetMigApp().CurrentVersion;
            }
        }

        #endregion;

        #region Override methods
        /// <summary>
        /// The base setup runs first, and only then is the directory root built, because every
        /// later Build*Dir step attaches its items to DirectoryInfo.Root.
        /// </summary>
        protected override void BeginPacking()
        {
            base.BeginPacking();
            // The later steps call AddElement with DirectoryInfo.Root as parent, so this call must
            // come before any of them.
            PackLogic.BuildDirectoryRoot(this);
        }
        /// <summary>
        /// Profile registry 
        /// </summary>
        protected override Dictionary<String, String> BuildProfileRegistryDir()
        {
            Document profileDoc = MigrateContext.Profiles.Profile;
            // The handler is kept under its concrete type as well, because HandledFiles is read
            // from it after serialization.
            ZwcadPackManifestHandler eventHandler = new ZwcadPackManifestHandler(this, ProgressSvc);

            //pack nodes with associated file
            IMigrateManifestHandler manifestHandler = eventHandler;
            // The handlers are initialized before the reader is created and used. Serializing
            // through the reader is what fills HandledFiles.
            manifestHandler.InitializeHandlers();
            MigrateManifastReader profManifestReader = new MigrateManifastReader(MigrateContext, manifestHandler);
            // This first pass walks the profile through the manifest reader, which lets the
            // handler pack the files that profile nodes refer to. Nothing is written as profile
            // XML in this pass.
            profileDoc.Serialize(profManifestReader);
            // The map of files packed in the first pass becomes this method's return value.
            Dictionary<String, String> filesInArch = eventHandler.HandledFiles;

            //Pack registry //not using manifestHandler
            ZipXMLStreamSerializer profRegPacker = new ZipXMLStreamSerializer(ZipStream,
                        MigrateConstant.sProfileEntry, Encoding.Unicode);
            // This second pass writes the whole profile document as Unicode XML into the
            // sProfileEntry archive entry.
            profileDoc.Serialize(profRegPacker);

            // A registry record for the profile is created after it has been packed. This is the
            // same call used for the settings and eTransmit documents.
            ZwMigratorApp.GetMigApp().Factory.CreateRegRecord(profileDoc, MigrateContext);

            //record entry info and put entry info into dir
            //add profile dir record node
            Dictionary<String, String> profDirectAttri = new Dictionary<String, String>();
            profDirectAttri.Add(MigrateConstant.sMigrateMethodName, MigrateMethod.Registry.ToString());
            profDirectAttri.Add(MigrateConstant.sSourceDataTypeName, FileType.ProfileRegistry.ToString());

            // The group node carries only the method and the source type, not an entry name, and
            // it becomes the parent of the item added below.
            Element profileNode = DirectoryInfo.AddElement(MigrateConstant.sDirItemTag,
                DirectoryInfo.GenerateReasonableId(), MigrateConstant.sProfileName, profDirectAttri,
                null, DirectoryInfo.Root);

            //add item
            String upRegLoc = MigrateContext.ZaldeLixProductProfileRegistryEntry(Version, Language);
            // The item holds both where the registry data came from (the product profile registry
            // path for this version and language) and the archive entry it was written to.
            Dictionary<String, String> itemDirectAttri = new Dictionary<String, String>();
            itemDirectAttri.Add(MigrateConstant.sSourceDataLocationName, upRegLoc);
            itemDirectAttri.Add(MigrateConstant.sEntryName, MigrateConstant.sProfileEntry);
            DirectoryInfo.AddElement(MigrateConstant.sProfileItemTag,
                DirectoryInfo.GenerateReasonableId(), MigrateConstant.sProfileItemName, itemDirectAttri, null, profileNode);

            return filesInArch;
        }

        /// <summary>
        /// Copies the xref display file into the archive and records it as a Cover item. It returns
        /// an empty map if the file is missing or the step fails before the path is known.
        /// </summary>
        protected override Dictionary<String, String> BuildXrefDisplayDir()
        {
            //entry=>packed to relative
            Dictionary<String, String> packedEntrysWithFiles
                = new Dictionary<String, String>();
            ZipArchive zipStream = ZipStream;
            String entryFile = null;
            String finalPath = null;
            // Every step, from the path lookup to the compression, is inside the try block, so an
            // exception from any of them goes to HandleSysException.
            try
            {
                //获取XrefDisplayOpt注册表的内容
                var profVal = MigrateContext.XrefDisplayName(Version, Language);
                //先判断是否存在,如果不存在就跳过
                if (!File.Exists(profVal))
                {
                    ((IExceptionMedia)(MigrateContext.LogMedia)).RecordError(String.Format("the file {0} is not exist", profVal));
                    // A missing file is logged as an error and skipped. A new empty map is
                    // returned, and no directory item is added.
                    return new Dictionary<String, String>();
                }
                //记录更新源文件
                MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}", "XrefDisplay", ZwMigratorApp.GetMigApp().Operation.ToString(), profVal), "Operation");
                entryFile = profVal;
                finalPath = entryFile;
                PackLogic.CompressFileDirectly(zipStream, finalPath, entryFile, 0);
            }
            catch (Exception e_)
            {
                HandleSysException(e_);
            }

            // finalPath stays null when an exception is thrown before it is assigned. In that case
            // nothing is recorded, and the empty map is returned.
            if (finalPath == null)
                return packedEntrysWithFiles;

            // Keys are lowercased with the current UI culture, and the values are left empty. Only
            // the key (the packed entry) carries information.
            packedEntrysWithFiles.Add(finalPath.ToLower(CultureInfo.CurrentUICulture), String.Empty);

            Dictionary<String, String> xrefDirectAttri =
                new Dictionary<String, String>();

            xrefDirectAttri.Add(MigrateConstant.sMigrateMethodName, MigrateMethod.Cover.ToString());
            xrefDirectAttri.Add(MigrateConstant.sSourceDataTypeName, FileExtensionType.XrefDisplay.ToString());

            xrefDirectAttri.Add(MigrateConstant.sEntryName, finalPath);
            // The item is named after the source file without its extension. For example,
            // C:\cfg\x.xml gives the name "x".
            this.DirectoryInfo.AddElement(MigrateConstant.sDirItemTag,
                this.DirectoryInfo.GenerateReasonableId(), Path.GetFileNameWithoutExtension(entryFile),
                xrefDirectAttri, null, this.DirectoryInfo.Root);
            return packedEntrysWithFiles;
        }

        /// <summary>
        /// 创建smartmount文件夹
        /// </summary>
        protected override Dictionary<String, String> BuildSmartMouseDir()
        {
            //entry=>packed to relative
            //实例化一个字典类型
            Dictionary<String, String> packedEntrysWithFiles
                = new Dictionary<String, String>();
            ZipArchive zipStream = ZipStream;
            String entryFile = null;
            String finalPath = null;
            try
            {
                //获取用户设定的注册表内容
                var profVal = MigrateContext.SmartMouseFileName(Version, Language);
                //先判断文件是否存在
                if (!File.Exists(profVal))
                {
                    ((IExceptionMedia)(MigrateContext.LogMedia)).RecordError(String.Format("the file {0} is not exist", profVal));
                    // A missing file only logs an error. Packing continues with the other steps.
                    return new Dictionary<String, String>();
                }
                //记录更新源文件
                MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}", "SmartMouse", ZwMigratorApp.GetMigApp().Operation.ToString(), profVal), "Operation");
                entryFile = profVal;
                finalPath = entryFile;
                //进行压缩copy操作
                PackLogic.CompressFileDirectly(zipStream, finalPath, entryFile, 0);
            }
            catch (Exception e_)
            {
                HandleSysException(e_);
            }

            if (finalPath == null)
                return packedEntrysWithFiles;

            // The returned key is the lowercased full source path, with an empty value.
            packedEntrysWithFiles.Add(finalPath.ToLower(CultureInfo.CurrentUICulture), String.Empty);

            Dictionary<String, String> smmDirectAttri =
               new Dictionary<String, String>();

            smmDirectAttri.Add(MigrateConstant.sMigrateMethodName, MigrateMethod.Cover.ToString());
            smmDirectAttri.Add(MigrateConstant.sSourceDataTypeName, FileExtensionType.SmartMouse.ToString());

            smmDirectAttri.Add(MigrateConstant.sEntryName, finalPath);
            this.DirectoryInfo.AddElement(MigrateConstant.sDirItemTag,
                this.DirectoryInfo.GenerateReasonableId(), Path.GetFileNameWithoutExtension(entryFile),
                smmDirectAttri, null, this.DirectoryInfo.Root);
            return packedEntrysWithFiles;
        }

        /// <summary>
        /// 创建OEM文件夹
        /// </summary>
        protected override Dictionary<String, String> BuildOemDir()
        {
            //entry=>packed to relative
            Dictionary<String, String> packedEntrysWithFiles
                = new Dictionary<String, String>();
            ZipArchive zipStream = ZipStream;
            String entryFile = null;
            String finalPath = null;
            // The enum name serves both as the entry folder and as the source data type, so the
            // two must stay equal.
            string finaEntry = FileExtensionType.OEMData.ToString();
            try
            {
                OemResut oemResut = OEMHelper.GetOemResut();
                // Three cases are skipped without logging anything: no OEM result, a blank
                // ZipFile, or a file that does not exist. In each of these finalPath stays null
                // and an empty map is returned.
                if (oemResut != null && !string.IsNullOrWhiteSpace(oemResut.ZipFile) && File.Exists(oemResut.ZipFile))
                {
                    entryFile = oemResut.ZipFile;
                    // The OEM file keeps only its file name. For example, a ZipFile of
                    // D:\oem\brand.zip becomes the entry OEMData\brand.zip and the returned key
                    // oemdata\brand.zip.
                    finalPath = finaEntry + "\\" + Path.GetFileName(entryFile);
                    PackLogic.CompressFileDirectly(zipStream, finalPath, entryFile, 0);
                }
            }
            catch (Exception e_)
            {
                HandleSysException(e_);
            }
            // Unlike the other file steps, this one checks for a blank finalPath rather than null,
            // and adds the item inside the if block instead of returning early.
            if (!string.IsNullOrWhiteSpace(finalPath))
            {
                packedEntrysWithFiles.Add((finalPath).ToLower(CultureInfo.CurrentUICulture), String.Empty);

                Dictionary<String, String> smmDirectAttri =
                      new Dictionary<String, String>();

                smmDirectAttri.Add(MigrateConstant.sMigrateMethodName, MigrateMethod.Cover.ToString());
                // The source type here is the plain string "OEMData" instead of a
                // FileExtensionType value passed through ToString. Both give the same text.
                smmDirectAttri.Add(MigrateConstant.sSourceDataTypeName, finaEntry);
                smmDirectAttri.Add(MigrateConstant.sEntryName, finalPath);
                this.DirectoryInfo.AddElement(MigrateConstant.sDirItemTag,
                    this.DirectoryInfo.GenerateReasonableId(), Path.GetFileNameWithoutExtension(entryFile),
                    smmDirectAttri, null, this.DirectoryInfo.Root);
            }
            return packedEntrysWithFiles;
        }

        /// <summary>
        /// 创建Style_LTS.ZUS
        /// </summary>
        protected override Dictionary<String, String> BuildStyleZusDir()
        {
            //entry=>packed to relative
            //实例化一个字典类型
            Dictionary<String, String> packedEntrysWithFiles
                = new Dictionary<String, String>();
            ZipArchive zipStream = ZipStream;
            String entryFile = null;
            String finalPath = null;
            try
            {
                //获取Style.ZUS文件名
                var profVal = MigrateContext.ZusFileName(Version, Language);
                //先判断是否存在
                if (!File.Exists(profVal))
                {
                    ((IExceptionMedia)(MigrateContext.LogMedia)).RecordError(String.Format("the file {0} is not exist", profVal));
                    // The missing-file case returns from inside the try block, so no directory
                    // item is written for it.
                    return new Dictionary<String, String>();
                }
                //记录更新源文件
                MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}", "StyleZus", ZwMigratorApp.GetMigApp().Operation.ToString(), profVal), "Operation");
                entryFile = profVal;
                finalPath = entryFile;
                PackLogic.CompressFileDirectly(zipStream, finalPath, entryFile, 0);
            }
            catch (Exception e_)
            {
                HandleSysException(e_);
            }

            if (finalPath == null)
                return packedEntrysWithFiles;

            // The lowercased full path becomes the only key of the returned map.
            packedEntrysWithFiles.Add(finalPath.ToLower(CultureInfo.CurrentUICulture), String.Empty);

            Dictionary<String, String> zusDirectAttri =
                   new Dictionary<String, String>();

            zusDirectAttri.Add(MigrateConstant.sMigrateMethodName, MigrateMethod.Cover.ToString());
            zusDirectAttri.Add(MigrateConstant.sSourceDataTypeName, FileExtensionType.StyleZus.ToString());

            zusDirectAttri.Add(MigrateConstant.sEntryName, finalPath);
            this.DirectoryInfo.AddElement(MigrateConstant.sDirItemTag,
                this.DirectoryInfo.GenerateReasonableId(), Path.GetFileNameWithoutExtension(entryFile),
                zusDirectAttri, null, this.DirectoryInfo.Root);
            return packedEntrysWithFiles;
        }

        /// <summary>
        /// registry 
        /// </summary>
        protected override void BuildRegistryDir()
        {
            //add setting reg
            Document settingDoc = MigrateContext.Profiles.Settings;
            if (settingDoc != null)
            {
                // The registry path is looked up only when the document exists. It is stored as
                // the item's source location.
                String valsetProfPath = MigrateContext.ZaldeLixProductSettingRegistryEntry(Version, Language);
                BuildRegistryDir(settingDoc, FileExtensionType.SettingsRegistry,
                    MigrateConstant.sSettingEntry, valsetProfPath);
            }
            else
            {
                ((IExceptionMedia)(MigrateContext.LogMedia)).RecordError(String.Format("{0} in the registry is null", "Settings"));
            }

            //add eTransmit
            settingDoc = MigrateContext.Profiles.Etransmit;
            // The same local variable is reused for the eTransmit document, so this branch checks
            // the newly assigned value.
            if (settingDoc != null)
            {
                String etransmitRegPath = MigrateContext.ZaldeLixProductETransmitRegistryEntry(Version, Language);
                BuildRegistryDir(settingDoc, FileExtensionType.ETransmitRegistry,
                    MigrateConstant.sETansmitEntry, etransmitRegPath);
            }
            else
            {
                ((IExceptionMedia)(MigrateContext.LogMedia)).RecordError(String.Format("{0} in the registry is null", "ETransmit"));
            }
        }
        /// <summary>
        /// 写备份文件
        /// </summary>
        /// <param name="entry">entryName</param>
        /// <param name="profPath">注册表地址</param>
        private void BuildRegistryDir(Document profileDoc, FileExtensionType fileType,
            String entry, String profPath)
        {
            // A null document returns without logging anything. The public caller has already
            // logged that case.
            if (profileDoc == null)
            {
                return;
            }
            MigrateMethod migMethod;
            // Both handled cases fall through to one block. An unlisted fileType matches no case,
            // so nothing is written and no item is added.
            switch (fileType)
            {
                case FileExtensionType.SettingsRegistry://setting
                case FileExtensionType.ETransmitRegistry://etransmit
                    migMethod = MigrateMethod.Registry;
                    //record setting
                    ZipXMLStreamSerializer settingSerializer = new ZipXMLStreamSerializer(ZipStream,
                        entry, Encoding.Unicode);
                    // The document is written into the archive before the registry record is
                    // created and before the directory item is added.
                    profileDoc.Serialize(settingSerializer);

                    ZwMigratorApp.GetMigApp().Factory.CreateRegRecord(profileDoc, MigrateContext);

                    Dictionary<String, String> regItemDirectAttri = new Dictionary<String, String>();

                    regItemDirectAttri.Add(MigrateConstant.sMigrateMethodName, migMethod.ToString());
                    regItemDirectAttri.Add(MigrateConstant.sSourceDataTypeName, fileType.ToString());
                    regItemDirectAttri.Add(MigrateConstant.sSourceDataLocationName, profPath);
                    regItemDirectAttri.Add(MigrateConstant.sEntryName, entry);

                    // The item is named by the enum text of fileType, for example
                    // "SettingsRegistry". It links the entry name back to the registry path it
                    // came from.
                    DirectoryInfo.AddElement(MigrateConstant.sDirItemTag,
                        DirectoryInfo.GenerateReasonableId(), fileType.ToString(), regItemDirectAttri,
                        null, DirectoryInfo.Root);
                    break;
            }
        }
        /// <summary>
        /// 导入命令别名
        /// </summary>
        protected override Dictionary<String, String> BuildCmdAliasDir()
        {
            //entry=>packed to relative
            Dictionary<String, String> packedEntrysWithFiles
                = new Dictionary<String, String>();
            ZipArchive zipStream = ZipStream;
            String entryFile = null;
            String finalPath = null;
            try
            {
                //根据当前CAD的版本和产品语言定义路径
                var profVal = MigrateContext.CommandAliasFileName(Version, Language);

                //先判断是否存在,如果不存在就跳过
                if (!File.Exists(profVal))
                {
                    ((IExceptionMedia)(MigrateContext.LogMedia)).RecordError(String.Format("the file {0} is not exist", profVal));
                    // A missing alias file is logged and skipped with a new empty map, so the
                    // caller gets no keys for it.
                    return new Dictionary<String, String>();
                }

                //---记录更新源文件
                MigrateContext.LogMedia.RecordOperation(
                    String.Format("{0},{1},File:{2}",
                    MigResourceUtil.GetString("MDLGCommandAlias"),
                    ZwMigratorApp.GetMigApp().Operation.ToString(), profVal), "Operation");
                // The log text for this step uses the localized MDLGCommandAlias resource string
                // instead of a fixed label.
                entryFile = profVal;
                finalPath = entryFile;
                PackLogic.CompressFileDirectly(zipStream, finalPath, entryFile, 0);
            }
            catch (Exception e_)
            {
                HandleSysException(e_);
            }

            if (finalPath == null)
                return packedEntrysWithFiles;

            // The returned key is the lowercased entry name, which is the full source path, with
            // an empty value.
            packedEntrysWithFiles.Add(finalPath.ToLower(CultureInfo.CurrentUICulture), String.Empty);

            Dictionary<String, String> filesToBackupAttri =
                new Dictionary<String, String>();

            filesToBackupAttri.Add(MigrateConstant.sMigrateMethodName, MigrateMethod.Cover.ToString());
            filesToBackupAttri.Add(MigrateConstant.sSourceDataTypeName, FileType.CmdAlias.ToString());

            filesToBackupAttri.Add(MigrateConstant.sEntryName, finalPath);
            this.DirectoryInfo.AddElement(MigrateConstant.sDirItemTag,
                this.DirectoryInfo.GenerateReasonableId(), Path.GetFileNameWithoutExtension(entryFile),
                filesToBackupAttri, null, this.DirectoryInfo.Root);
            return packedEntrysWithFiles;
        }

        /// <summary>
        /// Writes the directory tree as it currently stands into the sDirectoryInfoXMLEntry entry,
        /// as Unicode XML.
        /// </summary>
        protected override void BuildDirectoryInfoDir()
        {
            ZipXMLStreamSerializer dirInfoSerializer = new ZipXMLStreamSerializer(ZipStream,
                 MigrateConstant.sDirectoryInfoXMLEntry, Encoding.Unicode);
            DirectoryInfo.Serialize(dirInfoSerializer);
        }

        /// <summary>
        /// No additional content is packed for this product.
        /// </summary>
        protected override void BuildAdditionalDir()
            { }

        /// <summary>
        /// Writes the directory tree into the sDirectoryInfoXMLEntry entry as Unicode XML, using
        /// the same entry name as BuildDirectoryInfoDir, so it captures every item added by the
        /// earlier steps.
        /// </summary>
        protected override void EndPacking()
        {
            //Pack directory info file
            ZipXMLStreamSerializer dirInfoSerializer = new ZipXMLStreamSerializer(ZipStream,
                 MigrateConstant.sDirectoryInfoXMLEntry, Encoding.Unicode);
            this.DirectoryInfo.Serialize(dirInfoSerializer);

            // The directory entry is written before the base class finishes, while ZipStream is
            // still in use by this packer.
            base.EndPacking();
        }
        #endregion;
    }
}

namespace WelroVex
{
    using System;
    using System.IO;
    using ZwBase;
    using ZwWinBase;

    #region share type definition :: delegate, enum

    #region Share Delegates

    /// <summary>
    /// 判断是否继续执行操作，反馈迁移进度。
    /// </summary>
    /// <param name="msg">进度文字信息</param>
    /// <param name="precentage">进度百分比</param>
    /// <param name="bInterrupted">已中断</param>
    /// <returns></returns>
    public delegate bool DelegateCancelProcedure(string msg, int precentage, bool bInterrupted);

    public delegate void DelegateMigrateDone(string msg, MigResult mResult);

    #endregion

    #region Share Enumerate

    /// <summary>
    /// Application语言
    /// </summary>
    public enum AppLanguage
    {
        en_US = 0x0409,
        zh_CN = 0x0804,
        zh_TW = 0x0404,
        cs_CZ = 0x0405,
        de_DE = 0x0407,
        es_ES = 0x0C0A,
        fr_FR = 0x040C,
        hu_HU = 0x040E,
        it_IT = 0x0410,
        ja_JP = 0x0411,
        ko_KR = 0x0412,
        pl_PL = 0x0415,
        pt_PT = 0x0416,
        ru_RU = 0x0419,
        tr_TR = 0x041F,
        /// <summary>
        /// This is a sentinel value; RegistryNameOfAppLan throws for it.
        /// </summary>
        unknow = 0x0420
    }

    /// <summary>
    /// 操作目的
    /// </summary>
    public enum AppOperation
    {
        /// <summary>
        /// 配置输出
        /// </summary>
        Export = 0,

        /// <summary>
        /// 配置输入
        /// </summary>
        Import = 1,

        /// <summary>
        /// 配置输入输出
        /// </summary>
        Migrate = 2,

        /// <summary>
        /// 静默输出
        /// </summary>
        SilentExport = 3,

        /// <summary>
        /// 静默输入
        /// </summary>
        SilentImport = 4,

        /// <summary>
        /// 静默输入输出
        /// </summary>
        SilentMigrate = 5,

        /// <summary>
        /// 比较用户设置
        /// </summary>
        Compare = 6,

        /// <summary>
        /// 重置！
        /// </summary>
        Reset = 7,

        Invalid
    }

    /// <summary>
    /// 数据类型
    /// </summary>
    [Flags]
    public enum FileType : int
    {
        Unkown = 0x0,

        /// <summary>
        /// 注册表profile
        /// </summary>
        ProfileRegistry = 0x00001,

        /// <summary>
        /// Profiles
        /// </summary>
        UserProfiles = 0x00002,

        /// <summary>
        /// 命令别名
        /// </summary>
        CmdAlias = 0x00004,

        /// <summary>
        /// 工具选项配置
        /// </summary>
        ToolPalette = 0x00008,

        /// <summary>
        /// 属性栏
        /// </summary>
        PropertiesBar = 0x00010,

        /// <summary>
        /// linetype
        /// </summary>
        Linetype = 0x00020,

        /// <summary>
        /// patern-type
        /// </summary>
        PatternType = 0x00040,

        /// <summary>
        /// plot config
        /// </summary>
        PlotConfig = 0x00080,

        /// <summary>
        /// Plot model parameter
        /// </summary>
        Pmp = 0x00100,

        /// <summary>
        /// plot-style
        /// </summary>
        PrintStyle = 0x00200,

        /// <summary>
        /// font and shape
        /// </summary>
        FontAndShape = 0x00400,

        /// <summary>
        /// system var
        /// </summary>
        SystemVar = 0x00800,

        /// <summary>
        /// plot stamp
        /// </summary>
        PlotStamp = 0x01000,

        /// <summary>
        /// font replace mapping
        /// </summary>
        FontReplaceMapping = 0x02000,

        /// <summary>
        /// mline style
        /// </summary>
        MlineStyle = 0x04000,

        /// <summary>
        /// unit
        /// </summary>
        Unit = 0x08000,

        /// <summary>
        /// lisp
        /// </summary>
        Lisp = 0x010000,

        /// <summary>
        /// star up suite
        /// </summary>
        StarupSuite = 0x020000,

        DirectoryInfo = 0x040000,

        DWGTemplate = 0x080000,

        ProfileStorage = 0x100000,

        /// <summary>
        /// 新增Profile列表
        /// </summary>
        RegisteredTools = 0x200000,

        /// <summary>
        ///配置文件
        /// </summary>
        IniTypeSet = 0x400000,

        /// <summary>
        /// 自定义字典
        /// </summary>
        CustomDictionary = 0x800000,

        /// <summary>
        /// 自定义菜单界面文件
        /// </summary>
        CUIX = 0x1000000,

        /// <summary>
        /// 其他
        /// </summary>
        Other = 0x2000000,

        /// <summary>
        /// System Color.ini的别名
        /// </summary>
        SystemColor = 0x4000000,

        /// <summary>
        /// ZW5的多余散文件
        /// </summary>
        LooseFiles = 0x8000000,

        /// <summary>
        /// Default is a bit mask made of a subset of the flags above.
        /// </summary>
        Default = 238389265,
        /// <summary>
        /// All is 0x0FFFFFFF, meaning every bit up to and including LooseFiles is set.
        /// </summary>
        All = 268435455
    }

    /// <summary>
    /// These names are tried before FileType for the same attribute, so a name shared by both enums
    /// would be handled only as an extension type.
    /// </summary>
    [Flags]
    public enum FileExtensionType: int
    {
        Unkown = 0,

        /// <summary>
        /// 极展 hrd极展
        /// </summary>
        OEMData = 0x0001,

        /// <summary>
        /// 注册表声明设置
        /// <Directory No="3" Name="注册表设置" DataType="SettingsRegistry" EntryName="HKEY_CURRENT_USER\Software\EVNOTEC\ZWCAD\25.0\CHS\Jig" MigrateMethod="Registry"/>
        /// </summary>
        SettingsRegistry = 0x0002,

        ETransmitRegistry = 0x0004,

        /// <summary>
        /// <Directory No="2" Name="smart mouse" DataType="SmartMouse" MigrateMethod="DirectXML" />
        /// </summary>
        SmartMouse = 0x0008,

        /// <summary>
        /// <Directory No="3" Name="ZUS" DataType="StyleZus" MigrateMethod="Cover" />
        /// </summary>
        StyleZus = 0x0010,

        /// <summary>
        /// Directory No="4" Name="Xref Display" DataType="XrefDisplay" MigrateMethod="Cover"/>
        /// </summary>
        XrefDisplay = 0x0020,
    };

    /// <summary>
    /// 迁移语言结果
    /// </summary>
    public enum MigResult
    {
        Succeed = 0,
        Error,
        Cancel,
        Busy,
        NotSupport,

        /// <summary>
        /// Unkown is the starting value in ThreadParam before any run finishes.
        /// </summary>
        Unkown,
    }

    /// <summary>
    /// 迁移方法
    /// </summary>
    public enum MigrateMethod
    {
        /// <summary>
        /// 直接文件覆盖
        /// </summary>
        Cover,

        /// <summary>
        /// 修改XML
        /// </summary>
        DirectXML,

        /// <summary>
        /// 注册表
        /// </summary>
        Registry,

        /// <summary>
        /// 需要使用格式化语句操作
        /// </summary>
        Formatter,

        /// <summary>
        /// 丢弃
        /// </summary>
        Discard,
    }

    /// <summary>
    /// zw如何区分hw和zw。
    /// </summary>
    public enum Edition
    {
        /// <summary>
        /// source file not indicated
        /// </summary>
        Unknow,

        ZWCAD,
        ZWCADM,
        ZWARCH,
    }

    /// <summary>
    /// 迁移状态，
    /// </summary>
    public enum MigrateState
    {
        /// <summary>
        /// 已经迁移
        /// </summary>
        kMigrated,

        /// <summary>
        /// 需要迁移
        /// </summary>
        kNeedMigrated,

        /// <summary>
        /// 不需要迁移
        /// </summary>
        kNoNeedMigrated
    }

    #endregion
    #endregion

    #region share class definition :: manifast, option, exceptions

    #endregion

    #region share intefaces:: Packer, Distributor, Factory, Settings, MigrateManager, Policy, Reader, Registry, Additional File Manager

    #region Additional File Interface
    public interface IAdditionalFilesMigrater
    {
        ZaldeLixVer FromVersion { get; }
        ZaldeLixVer ToVersion { get; }
        AppLanguage CurrentLanguage { get; }

        void Migrate();
    }
    #endregion

    #region 迁移器->报告者
    public interface IZwMigrateReporter : IExceptionMedia
    {
        void Flush(string logFileName);
        void ResetRecord();
        void RecordOperation(string message, string name = "Operation");
        void RecordRegOperation(string message);
        void RecordFailOperation(string message);

        bool IsOEM { set; get; }
    }

    #endregion

    #region 启动NTF.exe （NTFPolicy）全部数据的选用原则
    /// <summary>
    /// LCC check 检查app是否启动时调用，不符合要求不允许启动迁移
    /// </summary>
    public interface ILCCPolicy
    {
        eLCCResult Adjudge();
    }
    #endregion

    #region 主体
    public interface IMigratorManager
    {
        ZaldeLixVer CurrentVersion { get; }

        /// <summary>
        /// 将结点属性值存储起来
        /// </summary>
        ZaldeLixVer SourceVersion { get; set; }

        /// <summary>
        /// 一些信息 源版本号和源语言
        /// </summary>
        ZaldeLixMigrateContext MigrateContext { get; set; }

        /// <summary>
        /// 确定(from, to)是否是合法的迁移方向, 主程序和配置迁移可执行程序都可以调用
        /// </summary>
        /// <param name="from">待迁移的版本</param>
        /// <param name="to">迁移到当前安装的版本</param>
        bool CanMigrate(ZaldeLixVer from, ZaldeLixVer to);

        /// <summary>
        /// 同步迁移
        /// </summary>
        /// <returns>迁移状态</returns>
        MigResult Migrate();

        void AsyncMigrate(DelegateCancelProcedure procedureCallback,
            DelegateMigrateDone finishedCallback);

        /// <summary>
        /// 取消迁移过程
        /// </summary>
        void AbortMigration();

        /// <summary>
        /// 获得迁移的结果，主要用于迁移器本身的错误处理,主线程，阻塞线程，有时限地结束线程
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        MigResult GetMigrateResult(TimeSpan timeOut);
    }


    #endregion

    #region GUI

    /// <summary>
    /// 允许GUI来修改命令执行目的
    /// </summary>
    interface IMigratorGUI
    {
        AppOperation Purpose { get; set; }
    }

    #endregion

    #endregion

    #region 基本三接口 Distriubutor/Packer/Factory
    public interface IZwAppConfigPacker
    {
        ZaldeLixVer Version { get; }
        AppLanguage Language { get; }

        /// <summary>
        /// 描述包的清单, 包含了文件结构信息
        /// </summary>
        ZwXML.Document DirectoryInfo { get; }

        Stream MediaStream { get; set; }

        /// <summary>
        /// 判断是否继续执行操作，反馈打包进度。
        /// </summary>
        DelegateCancelProcedure ProcedureInfoCallback { get; set; }
        /// <summary>
        /// 打包结束
        /// </summary>
        DelegateMigrateDone ProcedureFinishedCallback { get; set; }

        bool UseMultithread { get; set; }

        int CompressLevel { get; set; }

        /// <summary>
        /// 执行输出
        /// </summary>
        /// <returns>操作结果</returns>
        MigResult Packup();
    }
    /// <summary>
    /// 还原接口
    /// </summary>
    public interface IZwAppConfigDistributor
    {
        /// <summary>
        /// 用于获知配置包的产品/版本信息. 0x00XXYYzz.
        /// XX : 分离版本，用于区分同一产品下发布过的两个版本.
        /// YY : 主版本， 如 10.0., 10
        /// zz : 产品代号 ， 如绘图 201 , 机械 202 , 建筑 203,家装204
        /// </summary>
        ZaldeLixVer Version { get; }

        /// <summary>
        /// 用于获的配置包的语言信息
        /// </summary>
        AppLanguage Language { get; }

        /// <summary>
        /// 判断是否继续执行操作，反馈进度。
        /// </summary>
        DelegateCancelProcedure ProcedureInfoCallback { get; set; }

        /// <summary>
        /// 迁移成功或失败,要停止
        /// </summary>
        DelegateMigrateDone ProcedureFinishedCallback { get; set; }

        /// <summary>
        /// When this is true, Distribute returns before the work is done, and the result comes
        /// through ProcedureFinishedCallback.
        /// </summary>
        bool UseMultithread { get; set; }

        /// <summary>
        /// 还原方式
        /// </summary>
        /// <returns>范围定义</returns>
        MigResult Distribute();
    }

    public interface IMigratorFactory
    {
        IZwAppConfigPacker CreatePacker(string destination, ZaldeLixMigrateContext ctx, int comprQuality, ProgressService prService);
        IZwAppConfigDistributor CreateDistributor(string sourcePack, ZaldeLixMigrateContext ctx, ProgressService prService);
        void CreateRegRecord(ZwXML.Document profileDoc, ZaldeLixMigrateContext ctx);
    }
    #endregion

    #region 清单

    /// <summary>
    /// 清单处理接口
    /// </summary>
    public interface IMigrateManifestHandler
    {
        /// <summary>
        /// 初始化本次业务的handlers
        /// </summary>
        void InitializeHandlers();

        /// <summary>
        /// 添加起始节点时的回调函数，保证添加顺序
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="handler"></param>
        void AddElmBeginHandler(ZwXML.XMLPath xpath, MigrateManifastReader.ManifastItemHandler handler);

        void AddElmLineHandler(ZwXML.XMLPath xpath, MigrateManifastReader.ManifastItemHandler handler);

        /// <summary>
        /// 返回起始节点的方法
        /// </summary>
        /// <param name="xpath"></param>
        /// <returns></returns>
        MigrateManifastReader.ManifastItemHandler BeginElementHandler(ZwXML.XMLPath xPath);

        MigrateManifastReader.ManifastItemHandler ElementLineHandler(ZwXML.XMLPath xPath);

        ///<summary>
        ///特定节点
        /// </summary>
        MigrateManifastReader.ManifastItemHandler DefaultBeginElementHandler { get; }

        /// <summary>
        /// 普通节点
        /// </summary>
        MigrateManifastReader.ManifastItemHandler DefaultElementLineHandler { get; }

        /// <summary>
        /// 本次处理的迁移目标版本
        /// </summary>
        ZaldeLixVer CurrentVersion { get; }

        ZaldeLixVer FromVersion { get; }

        /// <summary>
        ///  迁移时候的信息反馈
        /// </summary>
        DelegateCancelProcedure ProcedureInfoCallback { get; set; }

        DelegateMigrateDone ProcedureFinishedCallback { get; set; }

    }

    #endregion
}

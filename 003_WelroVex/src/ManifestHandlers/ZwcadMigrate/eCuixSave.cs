/*
 * Lists the outcomes of a save, with kComplete as zero and each failure reason numbered after it.
 */
using ZwXML;

namespace WelroVex.ManifestHandlers.ZwcadMigrate
{
    public enum eCuixSave
    {
        kComplete = 0,
        kFileAlreadyExist,//文件已经存在。
        kAccessDenied,//因为文件路径没有权限
        kInvalidPath,//文件路径不正确
        kNoDatabase,//缺少对应的数据库
        kUnkownError,
    }
}

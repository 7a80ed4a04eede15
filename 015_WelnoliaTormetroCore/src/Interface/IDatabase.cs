using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Interface
{
    /// <summary>
    /// Frame extraction, text selection, space switching and plot-device listing go through this
    /// one interface, so each CAD platform supplies its own implementation.
    /// </summary>
    internal interface IDatabase
    {
        /// <summary>
        /// 创建图框划线器
        /// </summary>
        /// <returns></returns>
        IJigger GetJigger();

        /// <summary>
        /// 创建图框编号显示器
        /// </summary>
        /// <returns></returns>
        IPrintOrderDisplay CreatePrintOrderDisplay();

        /// <summary>
        /// 选择框内文字
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="localFrame"></param>
        /// <param name="attName"></param>
        /// <param name="layerName"></param>
        /// <param name="localTextBounds"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        IEnumerable<TextData> SelectFrameTexts(Geometry.FrameGeometry geometry,Geometry.Rectangle localFrame, string attName, string layerName, Geometry.Rectangle localTextBounds,WenziShibieFangshi mode);

        /// <summary>
        /// 屏幕坐标转世界坐标
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        Geometry.Point3D ScreenToWCS(System.Drawing.Point pt);

        /// <summary>
        /// 选择可视范围内的文字
        /// </summary>
        /// <param name="frameBound"></param>
        /// <param name="attName"></param>
        /// <param name="layerName"></param>
        /// <param name="textBound"></param>
        /// <returns></returns>
        IEnumerable<TextData> SelectTextsInView(Geometry.Rectangle frameBound, string attName, string layerName, Geometry.Rectangle textBound);

        /// <summary>
        /// 选择可视范围内的文字（根据文字范围）
        /// </summary>
        /// <param name="textBound"></param>
        /// <returns></returns>
        IEnumerable<TextData> SelectTextsInViewByTextBound(Geometry.Rectangle textBound);

        /// <summary>
        /// 选择可视范围内的文字（根据属性名）
        /// </summary>
        /// <param name="frameBound"></param>
        /// <param name="attName"></param>
        /// <returns></returns>
        IEnumerable<TextData> SelectTextsInViewByAttName(Geometry.Rectangle frameBound, string attName);

        /// <summary>
        /// 选择可视范围内的文字（根据图层名）
        /// </summary>
        /// <param name="frameBound"></param>
        /// <param name="layerName"></param>
        /// <returns></returns>
        IEnumerable<TextData> SelectTextsInViewByLayerName(Geometry.Rectangle frameBound, string layerName);

        /// <summary>
        /// 样式列表
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetStyleSheets();

        /// <summary>
        /// gets the available devices list filted by setting "ConnectedPlotters": aoolean indicator
        /// that filter all available devices by the status of "connected" or not.
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetYctAvaiableDevices();

        /// <summary>
        /// 设备列表
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetPlotDevices();

        /// <summary>
        /// 根据设置，返回一吱队的打印机列表
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetYctPlotDevices();
            
        /// <summary>
        /// 根据设置，返回一吱队的打印机列表从指定打印机列表
        /// </summary>
        /// <param name="allDevices"></param>
        /// <returns></returns>
        IEnumerable<string> GetYctPlotDevices(IEnumerable<string> allDevices);

        /// <summary>
        /// 运行命令
        /// </summary>
        /// <param name="command"></param>
        void RunCommand(string command);

        /// <summary>
        /// 清理图框
        /// </summary>
        /// <returns></returns>
        int CleanFrame();

        /// <summary>
        /// 提取图
        /// </summary>
        /// <returns></returns>
        IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress);

        /// <summary>
        /// 提取图
        /// </summary>
        /// <returns></returns>
        IEnumerable<FrameBlock> ExtractFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress);

        /// <summary>
        /// 提取图
        /// </summary>
        /// <returns></returns>
        IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, Dictionary<string, List<long>> idDic, AsyncContext context, FrameReadProgress frameReadProgress);

        /// <summary>
        /// 创建用户交互界面
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        IUserInteraction CreateUserInteraction(System.Windows.Forms.Control control);

        /// <summary>
        /// 显示对象
        /// </summary>
        /// <param name="id"></param>
        void FocusOnObject(long id);

        /// <summary>
        /// Extended data is stored per frame object, keyed by dataKey, and read back as a string.
        /// </summary>
        string GetFrameExData(long frameObjID, string dataKey);

        /// <summary>
        /// The value is written as a string, so callers convert numbers themselves.
        /// </summary>
        void SetFrameExData(long frameObjID, string dataKey, string dataVal);

        void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting);

        string[] GetLayers();

        string[] GetAttTags();

        /// <summary>
        /// Two levels of standard scales are exposed as integer scale factors.
        /// </summary>
        IEnumerable<int> GetStandardScaleLevel1();

        IEnumerable<int> GetStandardScaleLevel2();

        /// <summary>
        /// Takes both the previous and the new object id, so a single call moves the highlight from
        /// one to the other.
        /// </summary>
        void SwitchHighlight(long oldObjectId, long newObjectId);

        void SetFrameName(long objectId);

        Geometry.Rectangle GetCurrentViewBounds();

        /// <summary>
        /// Returns the native handle of the CAD main window, so dialogs can be parented to it.
        /// </summary>
        IntPtr GetApplicationMainWindowHandle();

        bool IsPaperSpace();

        bool IsInModel();

        bool IsInLayout();

        /// <summary>
        /// A layout may be active either on its paper or inside a viewport; these two queries
        /// separate those cases.
        /// </summary>
        bool IsInLayoutPaper();

        bool IsInLayoutViewport();

        string GetCurrentSpaceName();

        /// <summary>
        /// Space names returned here are the form taken by the extraction overload that accepts a
        /// list of space names.
        /// </summary>
        List<string> GetAllSpaceNames();

        /// <summary>
        /// 获取当前"图样及布局"的打印空间
        /// </summary>
        /// <returns></returns>
        List<string> GetPrintRangeSpaceNames();

        /// <summary>
        /// 根据指定名称的空间，并缩放至全自
        /// </summary>
        /// <param name="spaceName"></param>
        void SwitchToSpaceAndZoomAll(string spaceName);

        /// <summary>
        /// The optional request lets a batch run pass its own open state; when it is null the call
        /// is a plain single-file open.
        /// </summary>
        bool OpenDwgForPrint(string fullFileName,BatchDrawingOpen request=null);

        /// <summary>
        /// Batch printing can use this to confirm that the active drawing is still the one it
        /// opened before plotting.
        /// </summary>
        bool IsCurrentPrintDocument(BatchDrawingOpen request);

        /// <summary>
        /// Passing the same request that was given to OpenDwgForPrint ties the close to that batch
        /// open.
        /// </summary>
        void CloseActiveDwgFile(BatchDrawingOpen request = null);
    }
}

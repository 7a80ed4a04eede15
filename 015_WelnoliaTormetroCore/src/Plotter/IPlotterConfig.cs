using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Plotter
{
    /// <summary>
    /// Reads and rewrites the CAD plotter configuration so custom frame sizes exist as paper sizes.
    /// </summary>
    internal interface IPlotterConfig
    {
        /// <summary>
        /// Returns the folder holding the CAD plotter configuration files.
        /// </summary>
        string CadPlotterPath();

        /// <summary>
        /// 储存自定义图框信息
        /// </summary>
        void SaveCustomFrame(FrameCollection frames, Padding padding);

        /// <summary>
        /// 恢复最新的Plotters文件的自定义图框
        /// </summary>
        /// <param name="plotterConfig"></param>
        /// <returns></returns>
        bool ResetPlotterConfig(string plotterConfig);

        /// <summary>
        /// 恢复最新的Plotters文件的自定义图框
        /// </summary>
        /// <param name="plottersConfigSourcePlottersPath"></param>
        /// <param name="plottersSourcePath"></param>
        /// <param name="plotterConfig"></param>
        /// <returns></returns>
        bool ResetPlotterConfig(string plottersConfigSourcePlottersPath,string plottersSourcePath, string plotterConfig);
    }
}

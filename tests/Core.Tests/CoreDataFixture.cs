using System;
using System.IO;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Plotter;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    ///     Starts Core as the plug-in does (ZW plotter configs, product name, workspace) with a data
    ///     folder, a workspace holding one PDF device source and a CAD plotter folder of the tests'
    ///     own, all removed when the tests end.
    /// </summary>
    public sealed class CoreDataFixture : IDisposable
    {
        private readonly string _name = "Tormetro.CoreTests." + Guid.NewGuid().ToString("N");
        private readonly string _workspace;

        public CoreDataFixture()
        {
            _workspace = Path.Combine(Path.GetTempPath(), _name);
            string sources = Path.Combine(_workspace, "Zw", "Plotters");
            Directory.CreateDirectory(sources);
            File.WriteAllLines(Path.Combine(sources, "YCT_PDF.pc5"), new[] { "[Standard]", "DeviceName=PDF" });
            File.WriteAllLines(Path.Combine(sources, "YCT_PDF.pmp"), new[] { "[Meta]", "userdef_num=0" });

            PlotterConfigPath.SetOtherCad(PlotterConfigPath.CNS_ZW);
            PathHelper.SetProductName(_name);
            PathHelper.SetWorkspace(_workspace);
            AppHelper.AcadInfo = new AcadInfo { ProductName = _name, Lang = "zh-CN", AcadVersion = "24.0", RVersion = "24.0" };
            Directory.CreateDirectory(new ZwPlotterConfig().CadPlotterPath());
            YCTSettings.KillInstance();
        }

        public void Dispose()
        {
            foreach (var path in new[] { PathHelper.AppDataPath, _workspace, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVNOTEC", _name) })
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    [CollectionDefinition("CoreData")]
    public sealed class CoreDataCollection : ICollectionFixture<CoreDataFixture>
    {
    }
}

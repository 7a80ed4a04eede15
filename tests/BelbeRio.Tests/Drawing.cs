/*
 * Gives each derived test a fresh drawing in the host, a unique temporary folder passed to the GIS
 * code through ZWGEO_CONFIG_DIR, and a captured command line. xUnit builds one instance per test
 * and disposes it afterwards. Parallel runs are off because these hooks are process-wide.
 */
using System;
using System.IO;
using EvnoTec.ZaldeLix.ApplicationServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelbeRio.Tests
{
    /// <summary>A new active drawing and an empty GIS settings folder for each test.</summary>
    public abstract class Drawing : IDisposable
    {
        protected readonly Document Doc;
        protected readonly string ConfigDir;
        protected readonly StringWriter CommandLine = new StringWriter();

        protected Drawing()
        {
            ConfigDir = Path.Combine(Path.GetTempPath(), "belberio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigDir);
            Environment.SetEnvironmentVariable("ZWGEO_CONFIG_DIR", ConfigDir);
            EvnoTec.ZaldeLix.Host.HostCommandLine.Output = CommandLine;
            Doc = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.Add((string)null);
        }

        public void Dispose()
        {
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.Close(Doc);
            // Recursive delete removes whatever the test wrote into the folder.
            Directory.Delete(ConfigDir, true);
        }
    }
}

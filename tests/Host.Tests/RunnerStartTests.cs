/*
 * Starts the host runner as a child process, feeds it commands on standard input and checks its
 * console output. The first run saves a drawing to a unique temp file. The second run loads the
 * plug-in, opens that drawing and runs one command, so the two calls must happen in this order.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Host.Tests
{
    /// <summary>The host's start of a plug-in through the runner: load, Initialize, open a drawing, run commands.</summary>
    public class RunnerStartTests
    {
        private static string Run(string arguments, string input)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string runner = Path.Combine(folder, "HostRunner.exe");
            // Under the Mono runtime the runner is started through the mono launcher, with the
            // runner's quoted path placed before the arguments.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : runner, (mono ? "\"" + runner + "\" " : "") + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = folder,
            };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing standard input ends the command stream. Output is read fully before
                // waiting, so a full output pipe cannot stall the child process.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                // A runner still alive after 60 seconds, or one that exits with a non-zero code,
                // fails the test.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void GisPlugInStartsAndRunsACommandsMethodOnTheSavedDrawing()
        {
            string drawing = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid().ToString("N") + ".dwg");
            try
            {
                Run("BelbeRio.dll", "SAVEAS " + drawing + "\n");
                // The drawing path and the command name follow the plug-in file as further
                // arguments.
                string output = Run("BelbeRio.dll \"" + drawing + "\" MapCSRWindow", "");

                Assert.Contains("Loading BelbeRio.dll", output);
                Assert.Contains("Command: MapCSRWindow", output);
                // Besides the load and command echoes, the output must hold the command's own
                // message and a False result.
                Assert.Contains("Geo remove cs not found", output);
                Assert.Contains("False", output);
            }
            finally
            {
                // The temp drawing is removed even when an assertion fails.
                File.Delete(drawing);
            }
        }
    }
}

using System.Diagnostics;
using Welnolia.Tormetro;
using Xunit;

namespace Plugin.Tests
{
    [Collection("Plugin")]
    public class CommandTests : Drawing
    {
        [Fact]
        public void BatchPrintCommandStopsAtTheLicenceCheck()
        {
            // The start checks the licence on a thread of its own: until that check ends, a command is told to retry.
            var clock = Stopwatch.StartNew();
            do
            {
                CommandLine.GetStringBuilder().Clear();
                new BatchPlotCommands().RunBatchPrintDialog();
            } while (CommandLine.ToString().Contains("请稍后重试") && clock.ElapsedMilliseconds < 5000);

            // No licence file: the check fails, and every command is told the install is damaged; no plot form opens.
            Assert.Contains("程序损坏", CommandLine.ToString());
            Assert.Empty(System.Windows.Forms.Application.OpenForms);
        }
    }
}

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
            new BatchPlotCommands().RunBatchPrintDialog();

            // No licence file: the copyright check never passes, so no plot form opens.
            Assert.Contains("请稍后重试", CommandLine.ToString());
            Assert.Empty(System.Windows.Forms.Application.OpenForms);
        }
    }
}

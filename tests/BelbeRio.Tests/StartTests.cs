/*
 * Checks that starting and stopping the plug-in leaves its resource culture set to the host's
 * VERLAN language name.
 */
using Xunit;

namespace BelbeRio.Tests
{
    public class StartTests : Drawing
    {
        [Fact]
        public void InitializeFollowsTheHostLanguage()
        {
            var app = new PlugInApplication();

            app.Initialize();
            app.Terminate();

            string language = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.GetSystemVariable("VERLAN").ToString();
            Assert.Equal(language, Properties.BelbeRioRes.Culture.Name);
        }
    }
}

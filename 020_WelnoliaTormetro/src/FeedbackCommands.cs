/*
 * Registers the YCT_SYJC command, which passes a fixed web link to UtilityHelper.VisitLink. The
 * menu entry built with the YCT_SYJC macro runs this command.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views;

namespace Welnolia.Tormetro
{
    internal class FeedbackCommands : CommandsBase
    {
        private const string FEED_BACK_URL = "https://ai.plotsuite.example/";

        [CommandMethod("YCT_SYJC")]
        public virtual void Feedback()
        {
            UtilityHelper.VisitLink(FEED_BACK_URL);
        }
    }
}

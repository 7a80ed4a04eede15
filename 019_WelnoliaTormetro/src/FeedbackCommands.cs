/*
 * Registers one CAD command that opens a fixed feedback web address through a shared helper.
 */
using GrxCAD.Runtime;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro
{
    class FeedbackCommands : CommandsBase
    {
        private const string FEED_BACK_URL = "https://ai.cadplugin.example/";

        [CommandMethod("YCT_SYJC")]
        public virtual void Feedback()
        {
            UtilityHelper.VisitLink(FEED_BACK_URL);
        }
    }
}

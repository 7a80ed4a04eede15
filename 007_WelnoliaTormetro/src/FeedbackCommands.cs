/*
 * Adds the YCT_SYJC command, which passes the fixed FEED_BACK_URL constant to
 * UtilityHelper.VisitLink.
 */
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.Windows;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views.Window;


namespace Welnolia.Tormetro
{
    /// <summary>
    /// 试用交流命令
    /// </summary>
    class FeedbackCommands : CommandsBase
    {
        const string FEED_BACK_URL = "https://feedback.example/";

        /// <summary>
        /// （名称）试用交流
        /// </summary>
        [CommandMethod("YCT_SYJC")]
        public virtual void Feedback()
        {
            // The method is virtual, so a subclass can replace how the feedback address is opened.
            UtilityHelper.VisitLink(FEED_BACK_URL);
        }
    }
}

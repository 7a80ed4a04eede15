/*
 * Describes a single activity through fixed return values: a 300 timeout, the "BlockList"
 * conversation id and a fixed activity id. Error results sent to it are ignored, and a settable
 * ResultHost is kept for block-list results.
 */
using System.Diagnostics;
using EvnoTec.ZaldeLix;
using EvnoTec.ZaldeLix.Internal;

namespace EvnoTec.ZaldeLix.Windows.BlockStream
{
    public class Activity_GetAllBlocksNameList : Activity
    {
        public ExternalBlockListResultHost ResultHost { get; set; }

        public override void onErrorResultReceived(string resultJsonStr)
        {
        }
        
        /// <summary>
        /// Fixed value; its unit and how it is enforced depend on the Activity base.
        /// </summary>
        public override int timeout()
        {
            return 300;
        }

        public override string conversationId()
        {
            return "BlockList";
        }
        public override string activityId()
        {
            return "ZaldeLix.ExtractBlockNameList+prod";
        }
    }
}

// Stand-in: the analytics service is outside this repository; the heartbeat only logs that it
// started and sends nothing.
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Analytics
{
    internal sealed class AnalyticsHeartbeat
    {
        public static readonly AnalyticsHeartbeat Instance = new AnalyticsHeartbeat();

        private AnalyticsHeartbeat()
        {
        }

        public bool Started { get; private set; }

        public void Start()
        {
            if (Started) return;
            Started = true;
            Logger.Default.Debug("统计心跳(未发送)已启动");
        }
    }
}

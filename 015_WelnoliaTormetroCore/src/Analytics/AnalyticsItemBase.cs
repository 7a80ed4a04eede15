// Stand-in: the analytics upload service is outside this repository. Items are written to the
// debug log and sent nowhere.
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Analytics
{
    /// <summary>
    ///     统计项；UploadAsync 只写调试日志，不发送
    /// </summary>
    internal abstract class AnalyticsItemBase
    {
        protected abstract string Describe();

        public void UploadAsync()
        {
            Logger.Default.DebugFormat("统计(未发送)：{0}", Describe());
        }
    }
}

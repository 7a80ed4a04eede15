// Stand-in: see AnalyticsItemBase; nothing is sent.
namespace Welnolia.Tormetro.Core.Analytics
{
    /// <summary>
    /// A screen-view record; its debug log line is the screen name after the "界面 " prefix, so a
    /// null name leaves only the prefix.
    /// </summary>
    internal class ScreenAnalyticsItem : AnalyticsItemBase
    {
        public ScreenAnalyticsItem(string screenName)
        {
            ScreenName = screenName;
        }

        public string ScreenName { get; private set; }

        protected override string Describe()
        {
            return "界面 " + ScreenName;
        }
    }
}

// Stand-in: see AnalyticsItemBase; nothing is sent.
namespace Welnolia.Tormetro.Core.Analytics
{
    /// <summary>
    /// An event record whose upload only writes category, action, label and count to the debug log
    /// through the base class's Describe hook.
    /// </summary>
    internal class EventAnalyticsItem : AnalyticsItemBase
    {
        public EventAnalyticsItem(string category, string action, string label = null, int count = 0)
        {
            Category = category;
            Action = action;
            Label = label;
            Count = count;
        }

        public string Category { get; private set; }

        public string Action { get; private set; }

        public string Label { get; private set; }

        public int Count { get; private set; }

        protected override string Describe()
        {
            // A null label formats as empty text, so category "a" and action "b" alone log as "事件
            // a/b//0".
            return string.Format("事件 {0}/{1}/{2}/{3}", Category, Action, Label, Count);
        }
    }
}

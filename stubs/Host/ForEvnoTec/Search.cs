// Stand-in for the host's search data (EvnoTec.Internal.Windows): the keywords of one ribbon search
// and how an item matched them. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.Windows;
using EvnoTec.ZaldeLix.Customization;

namespace EvnoTec.Internal.Windows
{
    public class FindResultData
    {
        public FindResultData(string findText, List<KeywordRecord> keys)
        {
            FindText = findText;
            Keys = keys ?? new List<KeywordRecord>();
        }

        public string FindText { get; }
        public List<KeywordRecord> Keys { get; }
        public KindofMatchType MatchType { get; set; }
        public RelativeMatchType RMatchType { get; set; }

        /// <summary>A copy with fresh keyword records, so found flags start over.</summary>
        public FindResultData Clone()
        {
            return new FindResultData(FindText, Keys.Select(k => new KeywordRecord(k.Keyword)).ToList());
        }

        public class KeywordRecord
        {
            public KeywordRecord(string keyword)
            {
                Keyword = keyword;
            }

            public string Keyword { get; }
            public bool IsFound { get; set; }
        }

        public enum KindofMatchType
        {
            NoMatch,
            BestMatch,
            NorMatch,
            RelMatch
        }

        [Flags]
        public enum RelativeMatchType
        {
            None = 0,
            InCommand = 1,
            InTag = 2,
            InTooltip = 4
        }
    }

    public static class ToolTipUtil
    {
        /// <summary>The tooltip data of the macro an item runs, if its tag is one.</summary>
        public static CommandToolTipData GetToolTipData(RibbonCommandItem item)
        {
            return (item?.Tag as RibbonMenuMacro)?.ToolTipData;
        }

        /// <summary>The key the host's tooltip templates look tooltip data up by: the data itself here.</summary>
        public static object CreateUriKey(CommandToolTipData data)
        {
            return data;
        }
    }

    /// <summary>Where a command was started from.</summary>
    public enum RibbonItemHost
    {
        Ribbon,
        ApplicationMenu,
        QuickAccessToolBar
    }

    public enum HighlightMode
    {
        None,
        Highlight
    }
}

/*
 * Checks how search text becomes keyword records and how a title is graded against them. A title
 * equal to the keywords apart from case and line breaks is a best match. A title holding every
 * keyword among other words is a normal match. A title missing any keyword is no match.
 */
using System.Linq;
using EvnoTec.Internal.Windows;
using EvnoTec.ZaldeLix.Internal.Windows;
using Xunit;

namespace EvnoTec.Tests
{
    public class FindTests
    {
        [Fact]
        public void SearchTextSplitsIntoKeywordsAndTitlesMatchBestOrByAllKeywords()
        {
            var data = FindUtil.ConvertFindStringToRecords("  layer  off ");
            // Leading, trailing and repeated spaces produce no empty keywords.
            Assert.Equal(new[] { "layer", "off" }, data.Keys.Select(k => k.Keyword));

            var best = FindUtil.ConvertFindStringToRecords("Layer Off");
            FindUtil.FindTextFromTitle("LAYER\nOFF", best);
            Assert.Equal(FindResultData.KindofMatchType.BestMatch, best.MatchType);

            // Each check works on a Clone, because FindTextFromTitle stores its verdict in the
            // record it is given.
            var all = data.Clone();
            FindUtil.FindTextFromTitle("Turn layer off", all);
            Assert.Equal(FindResultData.KindofMatchType.NorMatch, all.MatchType);

            var some = data.Clone();
            FindUtil.FindTextFromTitle("Layer properties", some);
            Assert.Equal(FindResultData.KindofMatchType.NoMatch, some.MatchType);
        }

        [Fact]
        public void KeywordMatchesAWholeWordAfterAHitInsideAWord()
        {
            // The first hit, inside Relayer, is not a whole word, so the search must go on to the
            // standalone "layer" after it.
            Assert.True(FindUtil.FindKeywordExists("Relayer layer", "layer"));
        }
    }
}

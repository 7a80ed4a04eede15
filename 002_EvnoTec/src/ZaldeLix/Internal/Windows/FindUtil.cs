/*
 * Runs a keyword search over ribbon items and menu macros. ConvertFindStringToRecords splits the
 * search string on whitespace into keyword records. Each keyword is matched case-insensitively as
 * a wildcard pattern in which ? stands for one character and * for any run, and a keyword without
 * a leading wildcard must begin a word. FindRibbonItem walks the item tree recursively and works
 * on a Clone of the shared FindResultData for each candidate. It marks which keywords occur in the
 * item's text, command, description, tag and tooltip, then grades the item as a best, normal or
 * relative match. Matches become SearchResult entries added to the caller's lists, and the walk
 * stops once the ISearchResults callback reports cancellation.
 */
namespace EvnoTec.ZaldeLix.Internal.Windows;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Media;

using EvnoTec.Internal.Windows;
using EvnoTec.Windows;
using EvnoTec.ZaldeLix.Customization;
using EvnoTec.ZaldeLix.Ribbon;
using EvnoTec.ZaldeLix.Windows.Data;

internal class FindUtil
{

    /// <summary>
    /// Removes records whose keyword is made only of ? and * characters. For example, "*?" trims to
    /// "" and is dropped, while "a*" is kept. The list is changed in place, and a null list is
    /// ignored.
    /// </summary>
    internal static void RemoveAllInvalidFindKeys(List<FindResultData.KeywordRecord> findRData)
    {
        if (findRData == null)
        {
            return;
        }
        for (int i = 0; i < findRData.Count; i++)
        {
            var key = findRData[i].Keyword;
            key = key?.Trim('?', '*');
            if (key.Length == 0)
            {
                findRData.RemoveAt(i);
                // Steps back so that the element shifted into slot i is checked as well.
                i--;
            }
        }
    }

    /// <summary>
    /// Splits the text on runs of whitespace into one record per word, and keeps the full text for
    /// whole-string comparison. For "  ab cd", the leading spaces only advance startIndex. "ab" is
    /// added when the space at index 4 is reached, and "cd" is added after the loop. A string of
    /// whitespace only gives an empty record list.
    /// </summary>
    public static FindResultData ConvertFindStringToRecords(string findText)
    {
        List<FindResultData.KeywordRecord> list = new List<FindResultData.KeywordRecord>();
        int startIndex = 0;
        int wordLength = 0;
        while (startIndex + wordLength < findText.Length)
        {
            if (char.IsWhiteSpace(findText[startIndex + wordLength]))
            {
                if (wordLength != 0)
                {
                    list.Add(new FindResultData.KeywordRecord(findText.Substring(startIndex, wordLength)));
                    // startIndex now points at the whitespace character, which the next iteration
                    // skips through the else branch.
                    startIndex += wordLength;
                    wordLength = 0;
                }
                else
                {
                    startIndex++;
                }
            }
            else
            {
                wordLength++;
            }
        }
        // The last word has no whitespace after it to trigger the add inside the loop.
        if (wordLength != 0)
        {
            list.Add(new FindResultData.KeywordRecord(findText.Substring(startIndex, wordLength)));
        }
        FindResultData findResultData = new FindResultData(findText, list);
        return findResultData;
    }

    /// <summary>
    /// Joins a segment onto a base path with " &gt; ". A null text becomes empty, and an empty base
    /// returns the text alone. So ("Home", "Line") gives "Home &gt; Line", and (null, "Line") gives
    /// "Line".
    /// </summary>
    public static string FormatSearchResultPath(string basePath, string text)
    {
        text = (!string.IsNullOrEmpty(text)) ? text : "";
        if (string.IsNullOrEmpty(basePath))
        {
            return text;
        }
        return basePath + " > " + text;
    }

    /// <summary>
    /// Turns a wildcard keyword into a regex: ? becomes . and * becomes .*, and literal runs go
    /// through Regex.Escape. A trailing * is forced, so the last character is always a wildcard and
    /// no literal tail is left unprocessed. For example, "li?e" becomes "li?e*" and then "li.e.*".
    /// The pattern is anchored at neither end.
    /// </summary>
    public static string TranslateToRegularExpression(string text)
    {

        // then translate custom string to regular expression.
        int startIndex = 0;
        string ret = "";

        // add a '*' in the find text's tail.
        if (!text.EndsWith("*"))
        {
            text += "*";
        }

        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '?' || text[i] == '*')
            {
                string matchFragment = text.Substring(startIndex, i - startIndex);
                ret += Regex.Escape(matchFragment);
                ret = text[i] == '?' ? ret + "." : ret + ".*";
                // The next literal run starts after the wildcard, so two wildcards in a row add an
                // empty escaped fragment between them.
                startIndex = i + 1;
            }
        }
        return ret;
    }

    /// <summary>
    /// Tests one keyword against a text, ignoring case. Leading ? and * characters are split off as
    /// a prefix and enforced through the match position instead of the regex. A keyword with no
    /// prefix must start at index 0 or right after a character that is not a letter or digit. A *
    /// in the prefix lifts that rule. n leading ? characters require n characters before the match,
    /// and those must begin at such a boundary. In "Copy Line", "line" matches at index 5 after a
    /// space, while "ine" only matches after 'L' and fails.
    /// </summary>
    public static bool FindKeywordExists(string text, string findText)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(findText))
        {
            return false;
        }

        string restPart = findText.TrimStart('?', '*');
        // pixPart is the run of leading wildcards that TrimStart removed; for example, "??ab"
        // gives restPart "ab" and pixPart "??".
        string pixPart = findText.Substring(0, findText.Length - restPart.Length);
        if (pixPart == null)
        {
            return false;
        }

        string expression = TranslateToRegularExpression(restPart);
        bool matchAnyLength = pixPart.Contains("*");
        int minLength = 0;

        // If no Wildcard in prefix, minimum match length is prefix length.
        if (!matchAnyLength)
        {
            pixPart = pixPart.Trim('*');
            // With no * in the prefix, only ? characters remain, so minLength is the number of
            // leading ? characters.
            minLength = pixPart.Length;
        }

        // The pattern is not anchored, so later candidates are tried from each next start position
        // until one satisfies the prefix rule.
        Regex regex = new Regex(expression, RegexOptions.IgnoreCase);
        Match m = regex.Match(text);

        // Search until match index condition be satisfied.
        while (m.Success && ((m.Index < minLength) ||

            // When have no wildcard prefix, there has some condition need be satisfied

            (!matchAnyLength && (m.Index != minLength) && char.IsLetterOrDigit(text, m.Index - minLength - 1))))
        {
            // Tries again from the next start position. The boundary check above runs only when
            // m.Index is greater than minLength, so m.Index - minLength - 1 is never negative. For
            // "?ine" on "Copy Line", minLength is 1: the match at 6 is checked against the space
            // at index 4 and accepted.
            m = m.Index < text.Length ? regex.Match(text, m.Index + 1) : Match.Empty;
        }
        return m.Success;
    }

    /// <summary>
    /// Sets IsFound on every keyword that occurs in the text and returns whether at least one did.
    /// Every keyword is tested, with no stop at the first hit, and flags that are already set are
    /// never cleared. Repeated calls therefore collect hits across several texts of the same item.
    /// </summary>
    public static bool ContainAnyKeywordInText(string text, List<FindResultData.KeywordRecord> records)
    {
        if (string.IsNullOrEmpty(text) || records == null)
        {
            return false;
        }
        bool found = false;
        foreach (var keyword in records)
        {
            if (keyword != null && FindKeywordExists(text, keyword.Keyword))
            {
                keyword.IsFound = true;
                found = true;
            }
        }
        return found;
    }

    /// <summary>
    /// True when no non-null record is still unfound. An empty list therefore counts as fully
    /// found, but a null list does not.
    /// </summary>
    public static bool AllKeywordFound(List<FindResultData.KeywordRecord> records)
    {
        if (records == null)
        {
            return false;
        }
        foreach (var keyword in records)
        {
            if (keyword != null && !keyword.IsFound)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Grades a command item and writes the result into findRData. The grade is BestMatch when the
    /// item text or CLI command equals the whole search string, ignoring case. It is NorMatch when
    /// every keyword occurs in the text or CLI command. Otherwise it is RelMatch when those
    /// sources, plus the description, command, tag and tooltip, cover all keywords together. When
    /// none of these applies, MatchType is left unchanged. IsFound flags are changed along the way.
    /// </summary>
    public static void FindTextFromItem(RibbonItem item, FindResultData findRData)
    {
        if (item == null || findRData == null)
        {
            return;
        }

        string text = RemoveEscape(item.Text);
        string commandString = ExtractCLICommand(item as RibbonCommandItem);

        // If the command's macro_string == user_input_string or text == user_input_string
        // The match type is best match.
        if (string.Compare(text, findRData.FindText, true, CultureInfo.InvariantCulture) == 0
            || string.Compare(commandString, findRData.FindText, true, CultureInfo.InvariantCulture) == 0)
        {
            findRData.MatchType = FindResultData.KindofMatchType.BestMatch;
            return;
        }

        // If all keyword found in command's text or macro_string.
        // The match type is nor match.
        if ((ContainAnyKeywordInText(text, findRData.Keys))
            | ContainAnyKeywordInText(commandString, findRData.Keys))
        {
            // The non-short-circuit | above lets the CLI command mark keywords even when the text
            // already matched. A keyword found in each source therefore completes the set.
            if (AllKeywordFound(findRData.Keys))
            {
                findRData.MatchType = FindResultData.KindofMatchType.NorMatch;
                return;
            }
        }

        // Other situation use the relative search.
        ContainAnyKeywordInText(item.Description, findRData.Keys);

        // Command item need search more, the relative search include macroString and tooltip.
        FindResultData.RelativeMatchType relMatchType = FindResultData.RelativeMatchType.None;
        // Flags from the steps above stay set, so a keyword in the text plus another found only in
        // the tooltip still make a relative match. Each source flag below records only where a
        // keyword occurred in this pass.
        if (ContainAnyKeywordInCommand(item as RibbonCommandItem, findRData.Keys))
        {
            relMatchType |= FindResultData.RelativeMatchType.InCommand;
        }
        if (ContainAnyKeywordInTag(item as RibbonCommandItem, findRData.Keys))
        {
            relMatchType |= FindResultData.RelativeMatchType.InTag;
        }
        if (ContainAnyKeywordInTooltip(item, findRData.Keys))
        {
            relMatchType |= FindResultData.RelativeMatchType.InTooltip;
        }

        if (AllKeywordFound(findRData.Keys))
        {
            findRData.MatchType = FindResultData.KindofMatchType.RelMatch;
            // Application menu items keep the relative match but report no source flags.
            findRData.RMatchType = item is ApplicationMenuItem ? 0 : relMatchType;
        }
    }

    /// <summary>
    /// Grades a title only: BestMatch when it equals the whole search string, NorMatch when it
    /// contains every keyword. Relative matches are never produced here, and findRData is changed
    /// in place.
    /// </summary>
    public static void FindTextFromTitle(string itemTitle, FindResultData findRData)
    {
        if (findRData == null)
        {
            return;
        }

        itemTitle = RemoveEscape(itemTitle);

        // If the command's text == user_input_string
        // The match type is best match.
        if (string.Compare(itemTitle, findRData.FindText, true, CultureInfo.InvariantCulture) == 0)
        {
            findRData.MatchType = FindResultData.KindofMatchType.BestMatch;
        }
        else
        {
            // If all keyword found in item's name.
            // The match type is nor match.
            if (ContainAnyKeywordInText(itemTitle, findRData.Keys))
            {
                if (AllKeywordFound(findRData.Keys))
                {
                    findRData.MatchType = FindResultData.KindofMatchType.NorMatch;
                }
            }
        }
    }


    /// <summary>
    /// Macros can only become relative matches. The name and CLI command mark keywords without
    /// setting a source flag, while the user tag and tooltip data also set InTag and InTooltip.
    /// </summary>
    public static void SearchTextFromMacro(RibbonMenuMacro menumacro, FindResultData findRData)
    {
        if (menumacro == null || findRData == null)
        {
            return;
        }
        FindResultData.RelativeMatchType relMatchType = FindResultData.RelativeMatchType.None;

        // Command item need search more, the relative search include Title,CLI and tooltip.
        ContainAnyKeywordInText(menumacro.Name, findRData.Keys);
        ContainAnyKeywordInText(menumacro.CLICommand, findRData.Keys);
        if (menumacro.UserTag != null)
        {
            if (ContainAnyKeywordInText(menumacro.UserTag, findRData.Keys))
            {
                relMatchType |= FindResultData.RelativeMatchType.InTag;
            }
        }
        if (menumacro.ToolTipData != null)
        {
            if (ContainAnyKeywordInToolTipData(menumacro.ToolTipData, findRData.Keys))
            {
                relMatchType |= FindResultData.RelativeMatchType.InTooltip;
            }
        }

        if (AllKeywordFound(findRData.Keys))
        {
            findRData.MatchType = FindResultData.KindofMatchType.RelMatch;
            findRData.RMatchType = relMatchType;
        }
    }

    /// <summary>
    /// Do search in toolTipData. If found return true else false.
    /// </summary>
    /// <param name="data">The tool Tip data.</param>
    /// <param name="findRData">The find text records.</param>
    public static bool ContainAnyKeywordInToolTipData(CommandToolTipData data, List<FindResultData.KeywordRecord> findRData)
    {
        if (data == null)
        {
            return false;
        }

        // Returning on a title hit means that, in that case, keywords found only in BasicContent
        // stay unmarked.
        if (ContainAnyKeywordInText(data.Title, findRData))
        {
            return true;
        }
        return ContainAnyKeywordInText(data.BasicContent, findRData);
    }

    /// <summary>
    /// Searches the command parameter text first. For buttons only, it then searches the Command of
    /// a macro held in Tag, or else the RibbonToolTip command. Each step returns early, so a later
    /// source is scanned only when the earlier one found nothing.
    /// </summary>
    private static bool ContainAnyKeywordInCommand(RibbonCommandItem commandItem, List<FindResultData.KeywordRecord> findRData)
    {
        if (commandItem == null)
        {
            return false;
        }
        if (ContainAnyKeywordInText(commandItem.CommandParameter as string, findRData))
        {
            return true;
        }
        var button = commandItem as RibbonCommandButton;
        if (button == null)
        {
            return false;
        }
        // Menumacro has the macro string.
        if (button.Tag is RibbonMenuMacro tagmacro)
        {
            return ContainAnyKeywordInText(tagmacro.Command, findRData);
        }

        // Find in internal tooltip.
        if (commandItem.ToolTip is not RibbonToolTip tooltip)
        {
            return false;
        }
        return ContainAnyKeywordInText(tooltip.Command, findRData);
    }

    /// <summary>
    /// Uses the macro's UserTag when Tag holds a macro, and otherwise the tooltip's CustomContent
    /// when that is a string.
    /// </summary>
    private static bool ContainAnyKeywordInTag(RibbonCommandItem item, List<FindResultData.KeywordRecord> findRData)
    {
        if (item == null)
        {
            return false;
        }
        if (item.Tag is RibbonMenuMacro tagmacro)
        {
            return ContainAnyKeywordInText(tagmacro.UserTag, findRData);
        }

        // Find in internal tooltip.
        if (item.ToolTip is not RibbonToolTip tooltip)
        {
            return false;
        }
        return ContainAnyKeywordInText(tooltip.CustomContent as string, findRData);
    }

    /// <summary>
    /// A plain string tooltip is the only source searched in that case. Otherwise, tooltip data
    /// from ToolTipUtil is tried for command items that have a Tag, and then the RibbonToolTip
    /// title and content. A title hit skips the content because || short-circuits. The caller has
    /// already rejected a null item.
    /// </summary>
    private static bool ContainAnyKeywordInTooltip(RibbonItem item, List<FindResultData.KeywordRecord> findRData)
    {
        if (item.ToolTip == null)
        {
            return false;
        }

        // Find is in easy tooltip(Text only).
        if (item.ToolTip is string easyTip)
        {
            return ContainAnyKeywordInText(easyTip, findRData);
        }

        // Find in extra tooltip.
        else if (item.Tag != null && item is RibbonCommandItem tagItem)
        {
            if (ContainAnyKeywordInToolTipData(ToolTipUtil.GetToolTipData(tagItem),
                    findRData))
            {
                return true;
            }
        }
        // Find in internal tooltip.
        if (item.ToolTip is not RibbonToolTip tooltip)
        {
            return false;
        }
        // check tooltip's title
        return ContainAnyKeywordInText(tooltip.Title, findRData) || ContainAnyKeywordInText(tooltip.Content as string, findRData);
    }

    /// <summary>
    /// Recursive entry point that dispatches on the item's type. It descends into containers and
    /// passes leaves to FindCommandItem or FindNamedItem, which add to the result lists. The type
    /// tests run in order, so an item that passes an earlier test never reaches a later branch, and
    /// items of any other type are skipped. Cancellation is checked on entry here and before each
    /// sibling in FindItems.
    /// </summary>
    public static void FindRibbonItem(RibbonItem item, FindResultData findRData, ISearchResults fback,
        List<SearchResult> bestMatches, List<SearchResult> norMatches, List<SearchResult> relMatches,
        string itemPath, string groupName)
    {
        if (fback == null || fback.IsSearchCanceled || item == null)
        {
            return;
        }

        if (item is RibbonListButton)
        {
            RibbonListButton listButton = item as RibbonListButton;
            if (listButton == null)
            {
                return;
            }
            // Children of a list button get a path segment taken from the TextStrs string table,
            // not from the button's own name.
            string overflowText = ObservableThemedImageSource.Instance.TextStrs["ID_RB5708"];
            string newItemPath = FormatSearchResultPath(itemPath, overflowText);
            FindItems(listButton.Items, findRData, fback,
                bestMatches, norMatches, relMatches, newItemPath, groupName);

        }
        else if (item is EvnoTec.Windows.RibbonMenuItem)
        {

            EvnoTec.Windows.RibbonMenuItem menuItem = item as EvnoTec.Windows.RibbonMenuItem;
            ApplicationMenuItem appMenuItem = menuItem as ApplicationMenuItem;
            // The menu item is matched itself unless it is an ApplicationMenuItem that has
            // children and is not split. Its children are searched in either case.
            if (appMenuItem == null || !appMenuItem.HasItems || appMenuItem.IsSplit)
            {
                FindCommandItem(menuItem, findRData, bestMatches, norMatches, relMatches, itemPath, groupName);
            }

            // This sub menu items, PathName use the Name, if name is empty, use the text.
            string subMenuName = !string.IsNullOrEmpty(menuItem.Name) ? menuItem.Name : menuItem.Text;
            string newItemPath = FormatSearchResultPath(itemPath, subMenuName);
            FindItems(menuItem.Items,
                    findRData, fback, bestMatches, norMatches, relMatches, newItemPath, groupName);

        }
        else if (item is RibbonFoldPanel)
        {
            // Panels add no path segment, so their children report the enclosing path.
            FindItems(((RibbonFoldPanel)item).Items,
                    findRData, fback, bestMatches, norMatches, relMatches, itemPath, groupName);

        }
        else if (item is RibbonRowPanel)
        {
            FindItems(((RibbonRowPanel)item).Items,
                findRData, fback, bestMatches, norMatches, relMatches, itemPath, groupName);

        }
        else if (item is RibbonCommandItem)
        {
            FindCommandItem((RibbonCommandItem)item, findRData, bestMatches, norMatches, relMatches, itemPath, groupName);
        }
        else if (item is RibbonSpinner || item is RibbonCombo || item is RibbonGallery || item is RibbonSlider)
        {
            // These controls are matched by their text only and give best or normal matches, never
            // relative ones.
            FindNamedItem(item.Text, findRData, bestMatches, norMatches, itemPath, groupName, item.Image, item);
        }
    }

    private static void FindItems(RibbonItemCollection items, FindResultData findRData, ISearchResults fback,
        List<SearchResult> bestMatches, List<SearchResult> norMatches, List<SearchResult> relMatches,
        string itemPath, string groupName)
    {
        if (items == null || fback == null)
        {
            return;
        }
        foreach (var item in items)
        {
            if (fback.IsSearchCanceled)
            {
                // Skips the remaining siblings; nested calls also return on entry once the flag is
                // set.
                break;
            }
            FindRibbonItem(item, findRData, fback, bestMatches, norMatches, relMatches, itemPath, groupName);
        }
    }

    private static void FindCommandItem(RibbonCommandItem commandItem, FindResultData findRData,
        List<SearchResult> bestMatches, List<SearchResult> norMatches, List<SearchResult> relMatches,
        string itemPath, string groupName)
    {
        if (findRData == null)
        {
            return;
        }

        // FindTextFromItem writes MatchType and RMatchType to the object returned by Clone, not to
        // the shared findRData.
        FindResultData clonedRData = findRData.Clone();
        FindTextFromItem(commandItem, clonedRData);

        if (clonedRData == null || clonedRData.MatchType == FindResultData.KindofMatchType.NoMatch)
        {
            return;
        }

        SearchResult result = CreateSearchResult(commandItem, itemPath, clonedRData.RMatchType);
        if (result == null || bestMatches == null || relMatches == null || norMatches == null)
        {
            return;
        }

        // Best and relative matches get a GroupName from TextStrs and have the ribbon group added
        // in front of their path. For example, group "Home" and path "Draw > Line" give "Home >
        // Draw > Line". Normal matches keep the ribbon group as GroupName and leave the path as
        // built.
        switch (clonedRData.MatchType)
        {
            case FindResultData.KindofMatchType.BestMatch:
                {
                    result.GroupName = ObservableThemedImageSource.Instance.TextStrs["ID_RB5701"];
                    result.Path = FormatSearchResultPath(groupName, result.Path);
                    bestMatches.Add(result);
                    break;
                }
            case FindResultData.KindofMatchType.RelMatch:
                {
                    result.GroupName = ObservableThemedImageSource.Instance.TextStrs["ID_RB5703"];
                    result.Path = FormatSearchResultPath(groupName, result.Path);
                    relMatches.Add(result);
                    break;
                }
            case FindResultData.KindofMatchType.NorMatch:
                {
                    result.GroupName = groupName;
                    norMatches.Add(result);
                    break;
                }
        }
    }

    /// <summary>
    /// Macros only ever land in relMatches, under the same TextStrs group name that relative
    /// command matches use.
    /// </summary>
    public static void FindMacro(RibbonMenuMacro menumacro, FindResultData findRData,
        ISearchResults fback, List<SearchResult> relMatches)
    {
        if (fback == null || fback.IsSearchCanceled || findRData == null)
        {
            return;
        }

        FindResultData clonedRData = findRData.Clone();
        SearchTextFromMacro(menumacro, clonedRData);
        if (clonedRData == null || clonedRData.MatchType == FindResultData.KindofMatchType.NoMatch)
        {
            return;
        }

        SearchResult result = CreateSearchResultForMacro(menumacro, clonedRData.RMatchType);
        if (result == null)
        {
            return;
        }
        result.GroupName = ObservableThemedImageSource.Instance.TextStrs["ID_RB5703"];
        relMatches.Add(result);
    }

    public static void FindNamedItem(string itemTitle, FindResultData findRData,
        List<SearchResult> bestMatches, List<SearchResult> norMatches, string itemPath,
        string groupName, ImageSource image, object tag)
    {
        if (findRData == null)
        {
            return;
        }

        FindResultData clonedRData = findRData.Clone();
        FindTextFromTitle(itemTitle, clonedRData);

        if (clonedRData == null || clonedRData.MatchType == FindResultData.KindofMatchType.NoMatch)
        {
            return;
        }

        // A tag that is a RibbonPanel gives an enabled, formatted panel result; any other tag
        // gives a disabled named result.
        SearchResult result = (tag is RibbonPanel)
            ? CreateSearchResultForPanel(itemTitle, itemPath, clonedRData.MatchType, tag)
            : CreateNamedSearchResult(itemTitle, itemPath, image, tag);

        if (result == null)
        {
            return;
        }

        // FindTextFromTitle never sets RelMatch, so two cases are enough here.
        switch (clonedRData.MatchType)
        {
            case FindResultData.KindofMatchType.BestMatch:
                {
                    result.GroupName = ObservableThemedImageSource.Instance.TextStrs["ID_RB5701"];
                    result.Path = FormatSearchResultPath(groupName, result.Path);
                    bestMatches.Add(result);
                    break;
                }
            case FindResultData.KindofMatchType.NorMatch:
                {
                    result.GroupName = groupName;
                    norMatches.Add(result);
                    break;
                }
        }
    }

    /// <summary>
    /// Fills a result from the command item through CopyFrom. Its path ends in the item's Name, or
    /// in its Text when Name is empty. Line breaks in the text and path become spaces.
    /// </summary>
    private static SearchResult CreateSearchResult(RibbonCommandItem commandItem, string itemPath,
        FindResultData.RelativeMatchType relativeMatchType)
    {
        SearchResult result = new SearchResult();
        result.CopyFrom(commandItem);
        result.Text = RemoveEscape(result.Text);
        result.Path = FormatSearchResultPath(itemPath, !string.IsNullOrEmpty(result.Name) ? result.Name : result.Text);
        result.Path = RemoveEscape(result.Path);
        result.Tag = commandItem;
        result.IsVisible = true;
        result.RelativeMatchType = relativeMatchType;
        return result;
    }

    /// <summary>
    /// Results for non-command controls are created disabled; the panel and macro variants enable
    /// them afterwards.
    /// </summary>
    private static SearchResult CreateNamedSearchResult(string itemTitle, string itemPath, ImageSource image, object tag)
    {
        SearchResult result = new SearchResult();
        result.Text = itemTitle;
        result.Text = RemoveEscape(result.Text);
        result.Tag = tag;
        result.Image = image;
        result.IsVisible = true;
        result.IsEnabled = false;
        result.Path = FormatSearchResultPath(itemPath, result.Text);
        result.Path = RemoveEscape(result.Path);
        return result;
    }

    private static SearchResult CreateSearchResultForPanel(string itemTitle, string itemPath,
        FindResultData.KindofMatchType matchType, object tag)
    {
        SearchResult result = CreateNamedSearchResult(itemTitle, itemPath, null, tag);
        if (result == null)
        {
            return null;
        }
        result.IsEnabled = true;
        result.CommandParameter = tag;
        if (matchType == FindResultData.KindofMatchType.NorMatch)
        {
            // The TextStrs strings are used as composite formats with the title as the argument,
            // and a normal panel match also loses its path.
            result.Text = string.Format(ObservableThemedImageSource.Instance.TextStrs["ID_RB5707"], result.Text);
            result.Path = "";
        }
        else
        {
            result.Text = string.Format(ObservableThemedImageSource.Instance.TextStrs["ID_RB4968"], result.Text);
        }
        return result;
    }

    private static SearchResult CreateSearchResultForMacro(RibbonMenuMacro menumacro,
        FindResultData.RelativeMatchType matchType)
    {
        if (menumacro == null)
        {
            return null;
        }
        SearchResult result = CreateNamedSearchResult(menumacro.Name, "", null, null);
        if (result == null)
        {
            return null;
        }

        result.Tag = new MacroResultItem(menumacro);

        // The path shows the CLI command after a TextStrs prefix, not a ribbon location.
        result.Path = ObservableThemedImageSource.Instance.TextStrs["ID_RB5706"] + menumacro.CLICommand;
        result.IsEnabled = true;
        result.RelativeMatchType = matchType;
        if (menumacro.ToolTipData != null)
        {
            result.ToolTip = ToolTipUtil.CreateUriKey(menumacro.ToolTipData);
            if (!string.IsNullOrEmpty(menumacro.ToolTipData.HelpSource))
            {
                // RelativeOrAbsolute accepts both kinds of reference, and a malformed string makes
                // the Uri constructor throw UriFormatException.
                result.HelpSource = new Uri(menumacro.ToolTipData.HelpSource, UriKind.RelativeOrAbsolute);
            }
            if (!string.IsNullOrEmpty(menumacro.ToolTipData.HelpTopic))
            {
                result.HelpTopic = menumacro.ToolTipData.HelpTopic;
            }
        }
        return result;
    }

    /// <summary>
    /// Replaces each carriage return and line feed with one space, so length is kept:
    /// "Line\r\nTool" becomes "Line  Tool". Null passes through unchanged.
    /// </summary>
    internal static string RemoveEscape(string str)
    {
        if (str != null)
        {
            if (str.Contains("\r"))
            {
                str = str.Replace('\r', ' ');
            }
            if (str.Contains("\n"))
            {
                str = str.Replace('\n', ' ');
            }
        }
        return str;
    }

    /// <summary>
    /// Uses the CLI command from a macro's tooltip data when Tag holds a macro with a non-empty
    /// one, and otherwise the RibbonToolTip command. Every other path returns string.Empty, so the
    /// result is never null.
    /// </summary>
    internal static string ExtractCLICommand(RibbonCommandItem commandItem)
    {
        if (commandItem == null)
        {
            return string.Empty;
        }

        if (commandItem.Tag is RibbonMenuMacro tagmacro)
        {
            if (tagmacro.ToolTipData != null && !string.IsNullOrEmpty(tagmacro.ToolTipData.CLICommand))
            {
                return tagmacro.ToolTipData.CLICommand;
            }
        }

        if (commandItem.ToolTip == null)
        {
            return string.Empty;
        }
        var ttip = commandItem.ToolTip as RibbonToolTip;
        if (ttip != null && !string.IsNullOrEmpty(ttip.Command))
        {
            return ttip.Command;
        }
        return string.Empty;
    }
}

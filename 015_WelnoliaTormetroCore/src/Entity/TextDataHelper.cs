/*
 * Joins scattered text fragments into one string in reading order. ConvertToOneString rotates each
 * fragment back by its own Rotation, drops repeats, and hands the rest to LineTexts. LineTexts
 * groups fragments into lines by vertical overlap, reads lines top to bottom and fragments left to
 * right, and caps the length. When YCTSettings.Instance.Tianzhengyuanquanzi is on, the text then
 * goes through two replacement passes driven by static tables built once in the static
 * constructor: ^C…^C codes first, then %%, ^U, ^L and ^X codes. The tables are only read after
 * construction, so calls share no changing state.
 */
using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Properties;
using System.Collections.Concurrent;
using System.Linq;

namespace Welnolia.Tormetro.Core.Entity
{
    internal class TextDataHelper
    {
        /// <summary>
        /// Keys of the ^C table in SortedDictionary order (default, culture-aware string
        /// comparison); ReplaceTianzhengyuanquanzi applies replacements in this order.
        /// </summary>
        private static readonly string[] TIANZHENGYUANQUANZI_DIC_KEYS = null;

        /// <summary>
        /// Maps each ^C…^C code to its replacement string; filled only in the static constructor.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> TIANZHENGYUANQUANZI_DIC
            = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Keys of the special-symbol table, in sorted order except that the bare "^L" and "^U"
        /// come last, so replacements run in a fixed sequence.
        /// </summary>
        private static readonly string[] TIANZHENGTESHUZIFU_DIC_KEYS = null;

        /// <summary>
        /// Maps each %%, ^U, ^L and ^X code to its replacement; an empty value deletes the code.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> TIANZHENGTESHUZIFU_DIC
            = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The resource strings are split on '-' and indexed directly, so shuzi_quan needs at least
        /// 51 pieces, shuzi_daxie_quan 10 and zimu_quan 52. With fewer pieces this throws, and the
        /// whole type becomes unusable through a TypeInitializationException.
        /// </summary>
        static TextDataHelper()
        {
            var shuzi_circle = Resources.shuzi_quan.Split('-');
            var shuzi_dq_circle = Resources.shuzi_daxie_quan.Split('-');
            var zimu_circle = Resources.zimu_quan.Split('-');
            var pairs = new SortedDictionary<string, string>();
            pairs["^C0^C"] = shuzi_circle[0];
            pairs["^C1^C"] = shuzi_circle[1];
            pairs["^C2^C"] = shuzi_circle[2];
            pairs["^C3^C"] = shuzi_circle[3];
            pairs["^C4^C"] = shuzi_circle[4];
            pairs["^C5^C"] = shuzi_circle[5];
            pairs["^C6^C"] = shuzi_circle[6];
            pairs["^C7^C"] = shuzi_circle[7];
            pairs["^C8^C"] = shuzi_circle[8];
            pairs["^C9^C"] = shuzi_circle[9];
            pairs["^C10^C"] = shuzi_circle[10];
            pairs["^C11^C"] = shuzi_circle[11];
            pairs["^C12^C"] = shuzi_circle[12];
            pairs["^C13^C"] = shuzi_circle[13];
            pairs["^C14^C"] = shuzi_circle[14];
            pairs["^C15^C"] = shuzi_circle[15];
            pairs["^C16^C"] = shuzi_circle[16];
            pairs["^C17^C"] = shuzi_circle[17];
            pairs["^C18^C"] = shuzi_circle[18];
            pairs["^C19^C"] = shuzi_circle[19];
            pairs["^C20^C"] = shuzi_circle[20];
            pairs["^C21^C"] = shuzi_circle[21];
            pairs["^C22^C"] = shuzi_circle[22];
            pairs["^C23^C"] = shuzi_circle[23];
            pairs["^C24^C"] = shuzi_circle[24];
            pairs["^C25^C"] = shuzi_circle[25];
            pairs["^C26^C"] = shuzi_circle[26];
            pairs["^C27^C"] = shuzi_circle[27];
            pairs["^C28^C"] = shuzi_circle[28];
            pairs["^C29^C"] = shuzi_circle[29];
            pairs["^C30^C"] = shuzi_circle[30];
            pairs["^C31^C"] = shuzi_circle[31];
            pairs["^C32^C"] = shuzi_circle[32];
            pairs["^C33^C"] = shuzi_circle[33];
            pairs["^C34^C"] = shuzi_circle[34];
            pairs["^C35^C"] = shuzi_circle[35];
            pairs["^C36^C"] = shuzi_circle[36];
            pairs["^C37^C"] = shuzi_circle[37];
            pairs["^C38^C"] = shuzi_circle[38];
            pairs["^C39^C"] = shuzi_circle[39];
            pairs["^C40^C"] = shuzi_circle[40];
            pairs["^C41^C"] = shuzi_circle[41];
            pairs["^C42^C"] = shuzi_circle[42];
            pairs["^C43^C"] = shuzi_circle[43];
            pairs["^C44^C"] = shuzi_circle[44];
            pairs["^C45^C"] = shuzi_circle[45];
            pairs["^C46^C"] = shuzi_circle[46];
            pairs["^C47^C"] = shuzi_circle[47];
            pairs["^C48^C"] = shuzi_circle[48];
            pairs["^C49^C"] = shuzi_circle[49];
            pairs["^C50^C"] = shuzi_circle[50];
            // These keys wrap resource strings between ^C markers and map, in order, to the pieces
            // of shuzi_daxie_quan.
            pairs["^C" + Resources.yi + "^C"] = shuzi_dq_circle[0];
            pairs["^C" + Resources.er + "^C"] = shuzi_dq_circle[1];
            pairs["^C" + Resources.san + "^C"] = shuzi_dq_circle[2];
            pairs["^C" + Resources.si + "^C"] = shuzi_dq_circle[3];
            pairs["^C" + Resources.wu + "^C"] = shuzi_dq_circle[4];
            pairs["^C" + Resources.liu + "^C"] = shuzi_dq_circle[5];
            pairs["^C" + Resources.qi + "^C"] = shuzi_dq_circle[6];
            pairs["^C" + Resources.ba + "^C"] = shuzi_dq_circle[7];
            pairs["^C" + Resources.jiu + "^C"] = shuzi_dq_circle[8];
            pairs["^C" + Resources.shi + "^C"] = shuzi_dq_circle[9];
            // Upper and lower case letters are separate keys: A to Z take pieces 0 to 25, and a to
            // z take pieces 26 to 51.
            pairs["^CA^C"] = zimu_circle[0];
            pairs["^CB^C"] = zimu_circle[1];
            pairs["^CC^C"] = zimu_circle[2];
            pairs["^CD^C"] = zimu_circle[3];
            pairs["^CE^C"] = zimu_circle[4];
            pairs["^CF^C"] = zimu_circle[5];
            pairs["^CG^C"] = zimu_circle[6];
            pairs["^CH^C"] = zimu_circle[7];
            pairs["^CI^C"] = zimu_circle[8];
            pairs["^CJ^C"] = zimu_circle[9];
            pairs["^CK^C"] = zimu_circle[10];
            pairs["^CL^C"] = zimu_circle[11];
            pairs["^CM^C"] = zimu_circle[12];
            pairs["^CN^C"] = zimu_circle[13];
            pairs["^CO^C"] = zimu_circle[14];
            pairs["^CP^C"] = zimu_circle[15];
            pairs["^CQ^C"] = zimu_circle[16];
            pairs["^CR^C"] = zimu_circle[17];
            pairs["^CS^C"] = zimu_circle[18];
            pairs["^CT^C"] = zimu_circle[19];
            pairs["^CU^C"] = zimu_circle[20];
            pairs["^CV^C"] = zimu_circle[21];
            pairs["^CW^C"] = zimu_circle[22];
            pairs["^CX^C"] = zimu_circle[23];
            pairs["^CY^C"] = zimu_circle[24];
            pairs["^CZ^C"] = zimu_circle[25];
            pairs["^Ca^C"] = zimu_circle[26];
            pairs["^Cb^C"] = zimu_circle[27];
            pairs["^Cc^C"] = zimu_circle[28];
            pairs["^Cd^C"] = zimu_circle[29];
            pairs["^Ce^C"] = zimu_circle[30];
            pairs["^Cf^C"] = zimu_circle[31];
            pairs["^Cg^C"] = zimu_circle[32];
            pairs["^Ch^C"] = zimu_circle[33];
            pairs["^Ci^C"] = zimu_circle[34];
            pairs["^Cj^C"] = zimu_circle[35];
            pairs["^Ck^C"] = zimu_circle[36];
            pairs["^Cl^C"] = zimu_circle[37];
            pairs["^Cm^C"] = zimu_circle[38];
            pairs["^Cn^C"] = zimu_circle[39];
            pairs["^Co^C"] = zimu_circle[40];
            pairs["^Cp^C"] = zimu_circle[41];
            pairs["^Cq^C"] = zimu_circle[42];
            pairs["^Cr^C"] = zimu_circle[43];
            pairs["^Cs^C"] = zimu_circle[44];
            pairs["^Ct^C"] = zimu_circle[45];
            pairs["^Cu^C"] = zimu_circle[46];
            pairs["^Cv^C"] = zimu_circle[47];
            pairs["^Cw^C"] = zimu_circle[48];
            pairs["^Cx^C"] = zimu_circle[49];
            pairs["^Cy^C"] = zimu_circle[50];
            pairs["^Cz^C"] = zimu_circle[51];
            foreach (var item in pairs)
            {
                TIANZHENGYUANQUANZI_DIC[item.Key] = item.Value;
            }
            // The key array fixes the replacement sequence; the dictionary supplies the values.
            TIANZHENGYUANQUANZI_DIC_KEYS = pairs.Keys.ToArray();
            // The same SortedDictionary is cleared and reused to build the second table.
            pairs.Clear();
            // Codes mapped to an empty string are stripped from the text rather than translated.
            pairs["^X"] = "";
            pairs["%%%"] = "%";
            pairs["%%c"] = "Φ";
            pairs["%%d"] = "°";
            pairs["%%o"] = "";
            pairs["%%p"] = "±";
            pairs["%%u"] = "";
            pairs["%%C"] = "Φ";
            pairs["%%D"] = "°";
            pairs["%%O"] = "";
            pairs["%%P"] = "±";
            pairs["%%U"] = "";
            pairs["%%124"] = "│";
            pairs["%%127"] = "°";
            pairs["%%128"] = "€";
            pairs["%%129"] = "φ";
            pairs["%%130"] = "Φ";
            pairs["%%136"] = "m²";
            pairs["%%137"] = "m³";
            pairs["^U0^U"] = "⁰";
            pairs["^U1^U"] = "¹";
            pairs["^U2^U"] = "²";
            pairs["^U3^U"] = "³";
            pairs["^U4^U"] = "⁴";
            pairs["^U5^U"] = "⁵";
            pairs["^U6^U"] = "⁶";
            pairs["^U7^U"] = "⁷";
            pairs["^U8^U"] = "⁸";
            pairs["^U9^U"] = "⁹";
            pairs["^U+^U"] = "⁺";
            pairs["^U-^U"] = "⁻";
            pairs["^U=^U"] = "⁼";
            pairs["^U(^U"] = "⁽";
            pairs["^U)^U"] = "⁾";
            pairs["^Un^U"] = "ⁿ";
            pairs["^L0^L"] = "₀";
            pairs["^L1^L"] = "₁";
            pairs["^L2^L"] = "₂";
            pairs["^L3^L"] = "₃";
            pairs["^L4^L"] = "₄";
            pairs["^L5^L"] = "₅";
            pairs["^L6^L"] = "₆";
            pairs["^L7^L"] = "₇";
            pairs["^L8^L"] = "₈";
            pairs["^L9^L"] = "₉";
            pairs["^L+^L"] = "₊";
            pairs["^L-^L"] = "₋";
            pairs["^L=^L"] = "₌";
            pairs["^L(^L"] = "₍";
            pairs["^L)^L"] = "₎";
            pairs["^La^L"] = "ₐ";
            pairs["^Le^L"] = "ₑ";
            pairs["^Lo^L"] = "ₒ";
            pairs["^Lx^L"] = "ₓ";
            pairs["^Lh^L"] = "ₕ";
            pairs["^Lk^L"] = "ₖ";
            pairs["^Ll^L"] = "ₗ";
            pairs["^Lm^L"] = "ₘ";
            pairs["^Ln^L"] = "ₙ";
            pairs["^Lp^L"] = "ₚ";
            pairs["^Ls^L"] = "ₛ";
            pairs["^Lt^L"] = "ₜ";
            pairs["%%162"] = "￠";
            pairs["%%163"] = "￡";
            pairs["%%165"] = "￥";
            pairs["%%167"] = "§";
            pairs["%%176"] = "°";
            pairs["%%177"] = "±";
            pairs["%%181"] = "μ";
            pairs["%%188"] = "1/4";
            pairs["%%189"] = "1/2";
            pairs["%%915"] = "Γ";
            pairs["%%916"] = "Δ";
            pairs["%%923"] = "Λ";
            pairs["%%926"] = "Ξ";
            pairs["%%928"] = "Π";
            pairs["%%931"] = "∑";
            pairs["%%933"] = "Υ";
            pairs["%%934"] = "Φ";
            pairs["%%936"] = "Ψ";
            pairs["%%937"] = "Ω";
            pairs["%%945"] = "α";
            pairs["%%946"] = "β";
            pairs["%%947"] = "γ";
            pairs["%%948"] = "δ";
            pairs["%%949"] = "ε";
            pairs["%%950"] = "ζ";
            pairs["%%951"] = "η";
            pairs["%%952"] = "θ";
            pairs["%%953"] = "ι";
            pairs["%%954"] = "κ";
            pairs["%%955"] = "λ";
            pairs["%%956"] = "μ";
            pairs["%%957"] = "ν";
            pairs["%%958"] = "ξ";
            pairs["%%959"] = "ο";
            pairs["%%960"] = "π";
            pairs["%%961"] = "ρ";
            pairs["%%963"] = "σ";
            pairs["%%964"] = "τ";
            pairs["%%965"] = "υ";
            pairs["%%966"] = "φ";
            pairs["%%967"] = "χ";
            pairs["%%968"] = "ψ";
            pairs["%%969"] = "ω";
            pairs["%%163"] = "△";
            pairs["%%164"] = "▽";
            pairs["%%171"] = "《";
            pairs["%%187"] = "》";
            // The bare "^L" and "^U" entries act as catch-alls for any marker left after the
            // paired codes, so they are moved to the end of the key array. Because other keys run
            // in sorted order, a shorter key such as "%%1" style prefixes can fire before a longer
            // code that starts with it.
            pairs["%%94"] = "^";
            // The bare markers: ^L is removed and ^U becomes a plain caret.
            pairs["^L"] = "";
            pairs["^U"] = "^";
            foreach (var item in pairs)
            {
                TIANZHENGTESHUZIFU_DIC[item.Key] = item.Value;
            }
            // Worked order: "^U2^U" is replaced by "²" before bare "^U" runs; had "^U" run first,
            // it would turn the code into "^2^".
            var teshuKeys = new List<string>(pairs.Keys);
            teshuKeys.Remove("^L");
            teshuKeys.Remove("^U");
            teshuKeys.Add("^L");
            teshuKeys.Add("^U");
            TIANZHENGTESHUZIFU_DIC_KEYS = teshuKeys.ToArray();
        }

        public static string ConvertToOneString(IEnumerable<TextData> texts, Rotation rotation)
        {
            if (texts == null || texts.Count() < 1)
            {
                return string.Empty;
            }
            var rotatedback = RotateBack(texts, rotation);
            var tips = new List<TextData>();
            foreach (var td in rotatedback)
            {
                // Skips fragments with null Text, which LineTexts relies on, and any fragment
                // matching one already kept: same text, X and Y within 1 unit, and width and
                // height both present and within 1. A fragment missing width or height never
                // matches, so it is kept.
                if (td.Text == null ||
                    tips.FindIndex(p =>
                        p.Text == td.Text &&
                        Math.Abs(p.Position.X - td.Position.X) < 1 &&
                        Math.Abs(p.Position.Y - td.Position.Y) < 1 &&
                        p.Width != null && p.Height != null && td.Width != null && td.Height != null &&
                        Math.Abs(p.Width.Value - td.Width.Value) < 1 &&
                        Math.Abs(p.Height.Value - td.Height.Value) < 1) >= 0)
                {
                    continue;
                }
                else
                {
                    tips.Add(td);
                }
            }
            return LineTexts(tips);
        }

        /// <summary>
        /// Groups fragments into lines keyed by the top Y of each line's first fragment, with the
        /// fragments of a line keyed by X; fragments sharing an exact X stay together in one list.
        /// texts must hold no null Text.
        /// </summary>
        private static string LineTexts(IEnumerable<TextData> texts)
        {
            if (texts.Count() < 1)
            {
                return string.Empty;
            }
            // Sorting by top edge (Y plus height, with 0 when height is missing) in descending
            // order means each new fragment is tested against the line opened most recently.
            var sortedTexts = texts.OrderByDescending(t => t.Position.Y + (t.Height != null ? t.Height.Value : 0))
                                   .ToArray();
            var lines = new SortedList<double, SortedList<double, List<TextData>>>();
            // tolerance is the current line's vertical extent, measured down from its top y; it
            // starts at the first fragment's height.
            var tolerance = sortedTexts[0].Height != null ? sortedTexts[0].Height.Value : 0;
            var y = sortedTexts[0].Position.Y + tolerance;
            lines.Add(y, new SortedList<double, List<TextData>>());
            lines[y].Add(sortedTexts[0].Position.X, new List<TextData>() { sortedTexts[0] });
            for (int i = 1; i < sortedTexts.Length; i++)
            {
                var td_h = sortedTexts[i].Height != null ? sortedTexts[i].Height.Value : 0;
                var ymax1 = sortedTexts[i].Position.Y + td_h; //upper edge的Y; up最大的Y
                // A fragment whose top exactly equals an existing line key joins that line,
                // whichever line is current.
                if (lines.ContainsKey(ymax1))
                {
                    if (!lines[ymax1].ContainsKey(sortedTexts[i].Position.X))
                    {
                        lines[ymax1].Add(sortedTexts[i].Position.X, new List<TextData>() { sortedTexts[i] });
                    }
                    else
                    {
                        lines[ymax1][sortedTexts[i].Position.X].Add(sortedTexts[i]);
                    }
                    // ymax1 minus Position.Y is the fragment's own height, so tolerance grows to
                    // it when that is larger.
                    var newtolerance = ymax1 - sortedTexts[i].Position.Y;
                    tolerance = tolerance < newtolerance ? newtolerance : tolerance;
                    continue;
                }
                // Overlap test against the current line, which spans [y - tolerance, y], with a
                // margin of 1/20 of tolerance. The fragment joins if the line top lowered by the
                // margin falls inside its span, if the line bottom raised by the margin does, or
                // if the fragment lies wholly inside the line. Example: y = 100 and tolerance = 10
                // give a margin of 0.5. [92, 95] lies inside and joins, [86, 91] contains 90.5 and
                // joins, and [85.4, 90.4] meets no condition and opens a new line.
                var tolr = tolerance / 20;
                var largey = y - tolr; //如果最上边文字越界20分之一，也认为在这行
                var minyg = y - tolerance + tolr; //如果最下边文字越界20分之一，也认为在这行
                if ((largey <= ymax1 && largey >= ymax1 - td_h) ||
                    (minyg <= ymax1 && minyg >= ymax1 - td_h) ||
                    (y >= ymax1 && y - tolerance <= ymax1 - td_h))
                {
                    if (!lines[y].ContainsKey(sortedTexts[i].Position.X))
                    {
                        lines[y].Add(sortedTexts[i].Position.X, new List<TextData>() { sortedTexts[i] });
                    }
                    else
                    {
                        lines[y][sortedTexts[i].Position.X].Add(sortedTexts[i]);
                    }
                    // Extends the line's span down to this fragment's bottom when the fragment
                    // reaches lower.
                    var newtolerance = y - sortedTexts[i].Position.Y;
                    tolerance = tolerance < newtolerance ? newtolerance : tolerance;
                    continue;
                }
                // No overlap, so the fragment starts a new line with its own top and height; the
                // key cannot collide, because an equal key was handled above.
                y = ymax1;
                tolerance = sortedTexts[i].Height != null ? sortedTexts[i].Height.Value : 0;
                lines.Add(y, new SortedList<double, List<TextData>>());
                lines[y].Add(sortedTexts[i].Position.X, new List<TextData>() { sortedTexts[i] });
            }
            // Character budget: the fragment that crosses 1024 characters is still appended whole,
            // then the loops stop and Substring trims the text to 1024.
            var loop = 1024;
            var ret = string.Empty;
            // SortedList keeps keys ascending, so Reverse yields lines top to bottom; within a
            // line X ascends, giving left to right.
            foreach (var sameline in lines.Reverse())
            {
                foreach (var sametext in sameline.Value)
                {
                    foreach (var text in sametext.Value)
                    {
                        ret += text.Text;
                        loop -= text.Text.Length;
                        if (loop < 0)
                        {
                            break;
                        }
                    }
                    if (loop < 0)
                    {
                        break;
                    }
                }
                if (loop < 0)
                {
                    break;
                }
            }
            var str = ret.Length > 1024 ? ret.Substring(0, 1024) : ret;
            // Both passes run only when this setting is on; otherwise the codes stay in the text
            // as typed.
            if (YCTSettings.Instance.Tianzhengyuanquanzi)
            {
                str = ReplaceTianzhengyuanquanzi(str);
                str = ReplaceTianzhengteshufuhao(str);
            }
            // The 100-character cap applies after replacement, so codes shortened to single
            // symbols, e.g. "%%d" to "°", leave room for more text.
            str = str.Trim();
            return str.Length > 100 ? str.Substring(0, 100) : str;
        }

        /// <summary>
        /// Returns the input untouched when it is null, shorter than 3 characters, or holds none of
        /// %%, ^X, ^U, ^L. Otherwise it applies every key in TIANZHENGTESHUZIFU_DIC_KEYS order,
        /// e.g. "%%c20" becomes "Φ20".
        /// </summary>
        private static string ReplaceTianzhengteshufuhao(string ret)
        {
            if (ret == null || ret.Length < 3 ||
                (!ret.Contains("%%") && !ret.Contains("^X") && !ret.Contains("^U") && !ret.Contains("^L")))
            {
                return ret;
            }
            var len = ret.Length;
            for (int i = 0; i < TIANZHENGTESHUZIFU_DIC_KEYS.Length; i++)
            {
                ret = ret.Replace(TIANZHENGTESHUZIFU_DIC_KEYS[i], TIANZHENGTESHUZIFU_DIC[TIANZHENGTESHUZIFU_DIC_KEYS[i]]);
                // A change in length is the cheap signal that something was replaced; only then is
                // the text rescanned, and the loop stops once no marker remains. A marker with no
                // matching code keeps the loop running through all keys.
                if (ret.Length != len)
                {
                    len = ret.Length;
                    if (!ret.Contains("%%") && !ret.Contains("^X") && !ret.Contains("^U") && !ret.Contains("^L"))
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the input untouched when it is null, lacks "^C", or is shorter than 5
        /// characters, the length of the shortest code "^C0^C".
        /// </summary>
        private static string ReplaceTianzhengyuanquanzi(string ret)
        {
            if (ret == null || ret.Length < 5 || !ret.Contains("^C"))
            {
                return ret;
            }
            var len = ret.Length;
            var first = ret.IndexOf("^C");
            var last = ret.LastIndexOf("^C");
            // A lone marker cannot form a code, so it is simply deleted, e.g. "A^C1" becomes "A1".
            if (first == last)
            {
                return ret.Replace("^C", "");
            }
            for (int i = 0; i < TIANZHENGYUANQUANZI_DIC_KEYS.Length; i++)
            {
                ret = ret.Replace(TIANZHENGYUANQUANZI_DIC_KEYS[i], TIANZHENGYUANQUANZI_DIC[TIANZHENGYUANQUANZI_DIC_KEYS[i]]);
                // After each replacement that changes the length: stop when no marker remains, or
                // delete a single leftover marker and stop.
                if (ret.Length != len)
                {
                    len = ret.Length;
                    first = ret.IndexOf("^C");
                    if (first < 0)
                    {
                        break;
                    }
                    last = ret.LastIndexOf("^C");
                    if (first == last)
                    {
                        ret = ret.Replace("^C", "");
                        break;
                    }
                }
            }
            // Markers left from codes not in the table become brackets, alternating opening and
            // closing, so "^C99^C" becomes "(99)". The search restarts at first because the marker
            // there was replaced by one character.
            first = ret.IndexOf("^C");
            int count = 0;
            string[] brackets = { "(", ")" };
            while (first >= 0)
            {
                ret = ret.Remove(first, 2);
                ret = ret.Insert(first, brackets[count % 2]);
                first = ret.IndexOf("^C", first);
                count++;
            }
            return ret;
        }

        private static double GetLineTolerance(List<TextData> texts)
        {
            if (texts.Count() == 0)
            {
                return 20;
            }
            var target = texts.FirstOrDefault(t => t.Height != null);
            if (target == null)
            {
                return 20;
            }
            return target.Height.Value / 3;
        }

        /// <summary>
        /// Returns new TextData copies whose Position, Width and Height are expressed as if the
        /// text were upright, chosen by each fragment's own Rotation. The inputs are not changed,
        /// and Rotation is copied as is.
        /// </summary>
        private static IEnumerable<TextData> RotateBack(IEnumerable<TextData> texts, Rotation rotation)
        {
            var ret = new List<TextData>();
            foreach (var text in texts)
            {
                Point3D p = null;
                double? h = text.Height;
                double? w = text.Width;
                switch (text.Rotation)
                {
                    case Rotation.Rotation0:
                        p = text.Position;
                        h = text.Height;
                        w = text.Width;
                        break;
                    // Rotates the point 90° clockwise about the origin, e.g. (3, 5) becomes (5,
                    // -3), and swaps width and height.
                    case Rotation.Rotation90:
                        p = new Point3D(text.Position.Y, -text.Position.X, text.Position.Z);
                        h = text.Width;
                        w = text.Height;
                        break;
                    // Half turn: both coordinates are negated, and size stays as is.
                    case Rotation.Rotation180:
                        p = new Point3D(-text.Position.X, -text.Position.Y, text.Position.Z);
                        h = text.Height;
                        w = text.Width;
                        break;
                    // Rotates the point 90° counterclockwise, e.g. (3, 5) becomes (-5, 3), and
                    // swaps width and height.
                    case Rotation.Rotation270:
                        p = new Point3D(-text.Position.Y, text.Position.X, text.Position.Z);
                        h = text.Width;
                        w = text.Height;
                        break;
                }
                var textnew = new TextData
                {
                    Text = text.Text,
                    Position = p,
                    Rotation = text.Rotation,
                    Height = h,
                    Width = w
                };
                ret.Add(textnew);
            }
            return ret;
        }
    }
}

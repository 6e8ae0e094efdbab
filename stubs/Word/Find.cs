// Stands in for Microsoft Word's object model: Find and Replacement on a range, with Word's
// literal text, ^-codes (^p ^l ^m ^t ^s ^w ^? ^# ^$ ^nnn) and wildcard patterns translated to .NET
// regular expressions.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace WordStub
{
    public class Replacement
    {
        public string Text { get; set; } = "";
        /// <summary>
        /// Does nothing in this stub, whereas Word's Replacement.ClearFormatting removes any
        /// formatting set as part of the replacement.
        /// </summary>
        public void ClearFormatting() { }
    }

    public class Find
    {
        readonly Range r;
        /// <summary>
        /// ClearFormatting is an empty action here, so calling it changes nothing, whereas Word's
        /// Find.ClearFormatting removes the formatting criteria from the search.
        /// </summary>
        internal Find(Range r) { this.r = r; ClearFormatting = () => { }; }

        public string Text { get; set; } = "";
        public Replacement Replacement { get; } = new Replacement();
        public object Forward { get; set; } = true;
        public object Wrap { get; set; } = 0;
        public object MatchCase { get; set; } = false;
        public object MatchWholeWord { get; set; } = false;
        public object MatchWildcards { get; set; } = false;
        public object MatchSoundsLike { get; set; } = false;
        public object MatchAllWordForms { get; set; } = false;
        public object Format { get; set; } = false;
        public bool Found { get; private set; }
        /// <summary>A delegate, so that both find.ClearFormatting() and a late-bound read of the
        /// member work as they do on Word's Find.</summary>
        public Action ClearFormatting { get; private set; }

        /// <summary>
        /// MatchSoundsLike, MatchAllWordForms, Format, MatchKashida, MatchDiacritics,
        /// MatchAlefHamza and MatchControl are accepted but ignored by this stub, whereas Word
        /// applies them to the search; the properties of the same names can be set but are never
        /// read here.
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null,
            object MatchWildcards = null, object MatchSoundsLike = null, object MatchAllWordForms = null,
            object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null,
            object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            if (V.Given(FindText)) Text = Convert.ToString(FindText);
            if (V.Given(MatchCase)) this.MatchCase = MatchCase;
            if (V.Given(MatchWholeWord)) this.MatchWholeWord = MatchWholeWord;
            if (V.Given(MatchWildcards)) this.MatchWildcards = MatchWildcards;
            if (V.Given(Forward)) this.Forward = Forward;
            if (V.Given(Wrap)) this.Wrap = Wrap;
            if (V.Given(ReplaceWith)) Replacement.Text = Convert.ToString(ReplaceWith);
            int mode = V.Given(Replace) ? V.I(Replace) : 0; // wdReplaceNone 0, One 1, All 2
            bool wild = V.On(this.MatchWildcards);
            Regex rx = Build(Text ?? "", wild, V.On(this.MatchCase), V.On(this.MatchWholeWord));
            var S = r.S;
            string text = S.T.ToString();
            int from = r.s, to = r.e;
            bool collapsed = from == to;
            if (collapsed) { if (V.On(this.Forward)) to = S.Length; else from = 0; }

            if (mode == 2)
            {
                var ms = new System.Collections.Generic.List<Match>();
                for (Match m = rx.Match(text, from, to - from); m.Success; m = m.NextMatch())
                    if (m.Length > 0) ms.Add(m);
                if (ms.Count == 0 && collapsed && V.I(this.Wrap) == 1)
                    for (Match m = rx.Match(text, 0, r.s); m.Success; m = m.NextMatch()) if (m.Length > 0) ms.Add(m);
                for (int i = ms.Count - 1; i >= 0; i--)
                    S.Replace(ms[i].Index, ms[i].Index + ms[i].Length, Expand(ms[i], Replacement.Text ?? "", wild));
                return Found = ms.Count > 0;
            }

            Match hit = Pick(rx, text, from, to);
            if (hit == null && V.I(this.Wrap) == 1)
                hit = V.On(this.Forward) ? Pick(rx, text, 0, S.Length) : Pick(rx, text, 0, S.Length);
            Found = hit != null;
            if (!Found) return false;
            r.s = hit.Index; r.e = hit.Index + hit.Length;
            if (mode == 1)
            {
                string rep = Expand(hit, Replacement.Text ?? "", wild);
                int at = S.Replace(r.s, r.e, rep);
                r.s = at; r.e = at + rep.Replace("\r\n", "\r").Length;
            }
            return true;
        }

        Match Pick(Regex rx, string text, int from, int to)
        {
            Match last = null;
            for (Match m = rx.Match(text, from, Math.Max(0, to - from)); m.Success; m = m.NextMatch())
            {
                if (m.Length == 0) continue;
                if (V.On(Forward)) return m;
                last = m;
            }
            return last;
        }

        internal static Regex Build(string pat, bool wild, bool matchCase, bool wholeWord)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < pat.Length; i++)
            {
                char c = pat[i];
                if (c == '^' && i + 1 < pat.Length) { i = Caret(pat, i, sb, true); continue; }
                if (!wild) { sb.Append(Regex.Escape(c.ToString())); continue; }
                switch (c)
                {
                    case '\\': if (i + 1 < pat.Length) sb.Append(Regex.Escape(pat[++i].ToString())); break;
                    case '?': sb.Append('.'); break;
                    case '*': sb.Append(".*?"); break;
                    case '@': sb.Append('+'); break;
                    case '<': sb.Append(@"\b(?=\w)"); break;
                    case '>': sb.Append(@"(?<=\w)\b"); break;
                    case '(': case ')': sb.Append(c); break;
                    case '{':
                        int close = pat.IndexOf('}', i);
                        sb.Append(pat.Substring(i, close - i + 1).Replace(';', ','));
                        i = close; break;
                    case '[':
                        sb.Append('[');
                        int j = i + 1;
                        if (j < pat.Length && pat[j] == '!') { sb.Append('^'); j++; }
                        for (; j < pat.Length && pat[j] != ']'; j++)
                        {
                            char d = pat[j];
                            if (d == '\\' && j + 1 < pat.Length) { sb.Append('\\').Append(pat[++j]); }
                            else if (d == '^' && j + 1 < pat.Length && pat[j + 1] != ']') { var tmp = new StringBuilder(); j = Caret(pat, j, tmp, true); sb.Append(tmp.ToString().Trim('[', ']')); }
                            else if (d == '[' || d == '^') sb.Append('\\').Append(d);
                            else sb.Append(d);
                        }
                        sb.Append(']'); i = j; break;
                    default: sb.Append(Regex.Escape(c.ToString())); break;
                }
            }
            string body = sb.ToString();
            if (wholeWord && !wild) body = @"(?<!\w)" + body + @"(?!\w)";
            var opt = RegexOptions.CultureInvariant;
            if (!matchCase && !wild) opt |= RegexOptions.IgnoreCase;
            return new Regex(body, opt);
        }

        /// <summary>Word's ^-codes; in a pattern when pattern is true, else in a replacement.</summary>
        static int Caret(string p, int i, StringBuilder sb, bool pattern)
        {
            char k = p[i + 1];
            if (char.IsDigit(k))
            {
                int j = i + 1; while (j < p.Length && j < i + 4 && char.IsDigit(p[j])) j++;
                char ch = (char)int.Parse(p.Substring(i + 1, j - i - 1));
                sb.Append(pattern ? Regex.Escape(ch.ToString()) : ch.ToString());
                return j - 1;
            }
            string lit = null, rx = null;
            switch (k)
            {
                case 'p': lit = "\r"; break;
                case 'l': case 'n': lit = "\v"; break;
                case 'm': lit = "\f"; break;
                case 't': lit = "\t"; break;
                case 's': lit = "\u00a0"; break;
                case '^': lit = "^"; break;
                case '~': lit = "\u001e"; break;
                case '-': lit = "\u001f"; break;
                case '?': rx = "."; break;
                case '#': rx = @"\d"; break;
                case '$': rx = @"\p{L}"; break;
                case 'w': rx = @"[ \t\u00a0]+"; break;
                default: lit = "^" + k; break;
            }
            sb.Append(pattern ? (rx ?? Regex.Escape(lit)) : (lit ?? ""));
            return i + 1;
        }

        static string Expand(Match m, string rep, bool wild)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < rep.Length; i++)
            {
                char c = rep[i];
                if (c == '^' && i + 1 < rep.Length)
                {
                    if (rep[i + 1] == '&') { sb.Append(m.Value); i++; }
                    else i = Caret(rep, i, sb, false);
                }
                else if (wild && c == '\\' && i + 1 < rep.Length)
                {
                    char d = rep[++i];
                    if (char.IsDigit(d)) sb.Append(m.Groups[d - '0'].Value); else sb.Append(d);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

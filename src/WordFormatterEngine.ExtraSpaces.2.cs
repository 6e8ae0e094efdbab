/*
 * Tidies spacing and quotation marks in Word's active document through late-bound COM calls.
 * RemoveExtraSpaces first runs each entry of a fixed pattern list over the whole document through
 * ReplaceTextInRange. It then walks the paragraphs to close an unpaired straight quote with a
 * curly closing mark and to turn tabs inside curly-quoted spans into spaces. All of this runs as
 * one ExecuteWithUndo step. ReplaceRangeTextSafely is a separate helper that rewrites a span,
 * given by offset and length, inside one paragraph.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static int RemoveExtraSpaces(object wordAppObj)
        {
            dynamic doc = GetActiveDocument((dynamic)wordAppObj);
            // Without an active document nothing is touched and zero is returned.
            if (doc == null) return 0;
            
            int changes = 0;
            ExecuteWithUndo(wordAppObj, "Xóa khoảng cách thừa", () =>
            {
                // 1. Basic fixes applied to whole document
                string[] patterns = new string[]
                {
                    "  ",       
                    "　",       
                    " .",      
                    " ,",      
                    " :",      
                    " !",      
                    " ?",      
                    "(%s)",    
                    "(%s",     
                    "%s)",     
                    "(/",      
                    "/)",      
                    "(\"%s",   
                    "%s\")",   
                    "“ ",      
                    " ”",      
                    "“%s",     
                    "%s”"      
                };
                
                // Patterns apply in list order, so each one sees the text the earlier ones left,
                // and changes adds whatever count each call returns.
                foreach (string pat in patterns)
                {
                    changes += ReplaceTextInRange(doc, doc.Content, pat);
                }
                
                // 2. Quote balancing and tab inside quotes
                dynamic content = doc.Content;
                // Count is read once. Every edit below swaps text for text of equal length, so
                // paragraph indexes and offsets taken from paraText stay valid.
                int paraCount = content.Paragraphs.Count;
                
                for (int i = 1; i <= paraCount; i++)
                {
                    // A COM error in one paragraph skips only that paragraph and the loop goes on.
                    try
                    {
                        dynamic para = content.Paragraphs[i].Range;
                        string paraText = para.Text ?? "";
                        
                        // Skip pictures and shapes
                        if (para.InlineShapes.Count > 0 || para.ShapeRange.Count > 0) continue;
                        
                        // Double quotes
                        int dqCount = paraText.Count(c => c == '"');
                        // Only an odd count in a paragraph longer than 10 characters leads to a
                        // change; shorter paragraphs are left as they are.
                        if (dqCount % 2 != 0)
                        {
                            if (paraText.Length > 10)
                            {
                                // Only the last straight quote is converted, so a paragraph with
                                // three has its third one turned into a closing mark and keeps the
                                // first two.
                                int lastQuote = paraText.LastIndexOf('"');
                                if (lastQuote == paraText.Length - 1) 
                                {
                                    doc.Range(para.Start + lastQuote, para.End - 1).Text = "”";
                                    changes++;
                                }
                                else 
                                {
                                    doc.Range(para.Start + lastQuote, para.Start + lastQuote + 1).Text = "”";
                                    changes++;
                                }
                            }
                        }
                        
                        // Single quotes
                        int sqCount = paraText.Count(c => c == '\'');
                        if (sqCount % 2 != 0)
                        {
                            if (paraText.Length > 10)
                            {
                                // The single-quote rule mirrors the double-quote one but always
                                // swaps just the one character at the last apostrophe.
                                doc.Range(para.Start + paraText.LastIndexOf('\''), para.Start + paraText.LastIndexOf('\'') + 1).Text = "’";
                                changes++;
                            }
                        }
                        
                        // Converting internal tabs to spaces within double quotes
                        if (dqCount > 0)
                        {
                            // The pattern matches curly-quoted spans, such as those left by the
                            // quote edits above or by the pattern pass.
                            var matches = Regex.Matches(paraText, "“[^”]*”");
                            // Matches are taken last to first. Each replacement is as long as its
                            // match, so the paraText offsets still point at the right characters.
                            for (int idx = matches.Count - 1; idx >= 0; idx--)
                            {
                                Match m = matches[idx];
                                if (m.Value.Contains("\t"))
                                {
                                    long relStart = m.Index;
                                    long relEnd = m.Index + m.Length;
                                    string updatedInner = m.Value.Replace("\t", " ");
                                    doc.Range(para.Start + relStart, para.Start + relEnd).Text = updatedInner;
                                    changes++;
                                }
                            }
                        }
                    }
                    catch { continue; }
                }
            });
            
            return changes;
        }

        /// <summary>
        /// Returns true once a replacement was written and false otherwise.
        /// </summary>
        private static bool ReplaceRangeTextSafely(dynamic doc, dynamic para, int offset, int length, string replacement)
        {
            try
            {
                dynamic rngP = para.Range;
                string paraText = (string)rngP.Text ?? "";
                int pStart = (int)rngP.Start;
                int pEnd = (int)rngP.End;
                
                // If the range length matches the text length, replace by offset directly
                if (pEnd - pStart == paraText.Length)
                {
                    dynamic seg = doc.Range(pStart + offset, pStart + offset + length);
                    seg.Text = replacement;
                    return true;
                }
                
                // Trim trailing line endings to compare valid content
                string cleanText = paraText.TrimEnd('\r', '\n', '\a');
                // Otherwise the substring at the offset, measured in the trimmed text, is searched
                // as literal case-sensitive text in the paragraph minus its last character.
                // Replace 1 changes only the first match found, which can come before the offset
                // if the same text appears earlier.
                if (offset >= 0 && offset + length <= cleanText.Length)
                {
                    string originalSequence = cleanText.Substring(offset, length);
                    dynamic seg = doc.Range(pStart, pEnd - 1);
                    
                    // Apply non-regex replacement
                    dynamic find = seg.Find;
                    find.ClearFormatting();
                    find.Replacement.ClearFormatting();
                    find.Text = originalSequence;
                    find.Replacement.Text = replacement;
                    find.MatchCase = true;
                    find.Forward = true;
                    find.Wrap = 0;
                    return (bool)find.Execute(Replace: 1);
                }
            }
            catch { }
            // Reached on any exception or when the offset falls outside the trimmed text.
            return false;
        }
    }
}

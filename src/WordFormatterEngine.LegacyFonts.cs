/*
 * Converts text set in legacy Vietnamese fonts to Unicode in a Word document reached through
 * late-bound COM calls, and sets Times New Roman on what it converts. Each paragraph's font name
 * goes to VietnameseEncodingConverter to detect an encoding; a detected paragraph is converted
 * whole through ReplaceRangeTextSafely. A paragraph with an empty font name is checked word by
 * word instead. The result counts converted paragraphs plus converted words.
 */
using System;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Formatting engine.
    /// </summary>
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Returns 0 for a null document; no other input is checked.
        /// </summary>
        public static int convertLegacyFontsToTimesNewRoman(dynamic doc)
        {
            if (doc == null) return 0;
            int convertedCount = 0;
            // The count is read once before any edit, and paragraphs are indexed from 1, as Word
            // collections are.
            int paragraphCount = (int)doc.Paragraphs.Count;
            for (int i = 1; i <= paragraphCount; i++)
            {
                dynamic para = doc.Paragraphs[i];
                dynamic paraRange = para.Range;
                string fontName = "";
                // A failed read leaves the name empty, which sends the paragraph to the
                // word-by-word branch below.
                try { fontName = (string)paraRange.Font.Name ?? ""; } catch { }

                LegacyEncodingType encoding = VietnameseEncodingConverter.DetectEncodingFromFont(fontName);

                if (encoding != LegacyEncodingType.None)
                {
                    // This paragraph uses a legacy font - convert
                    string rawText = (string)paraRange.Text ?? "";
                    // Trailing paragraph, line and cell-end marks are cut so only visible text is
                    // replaced; for "abc\r" the replaced span is offset 0, length 3, and the mark
                    // stays.
                    string trimmedText = rawText.TrimEnd('\r', '\n', '\a');

                    if (!string.IsNullOrEmpty(trimmedText))
                    {
                        string convertedText = VietnameseEncodingConverter.ConvertToUnicode(trimmedText, encoding);
                        ReplaceRangeTextSafely(doc, para, 0, trimmedText.Length, convertedText);
                    }

                    // Reset font name on the whole paragraph
                    para.Range.Font.Name = "Times New Roman";
                    convertedCount++;
                }
                else if (string.IsNullOrEmpty(fontName))
                {
                    // Font name empty - check word by word
                    try
                    {
                        // The words are taken once, before any edit, and walked from the last: a
                        // converted mark joins two words and shrinks the live list, which skipped
                        // a word when the list was walked forward by index.
                        var words = new System.Collections.Generic.List<object>();
                        foreach (object w in paraRange.Words) words.Add(w);
                        for (int wi = words.Count - 1; wi >= 0; wi--)
                        {
                            dynamic word = words[wi];
                            // An exception on any word reaches the outer catch and ends this
                            // paragraph's loop, leaving its earlier words unchecked.
                            string wordFont = (string)word.Font.Name ?? "";
                            LegacyEncodingType wordEncoding = VietnameseEncodingConverter.DetectEncodingFromFont(wordFont);

                            if (wordEncoding != LegacyEncodingType.None)
                            {
                                string wordText = (string)word.Text ?? "";
                                string trimmedWord = wordText.TrimEnd('\r', '\n', '\a');
                                if (!string.IsNullOrEmpty(trimmedWord))
                                {
                                    string convertedWord = VietnameseEncodingConverter.ConvertToUnicode(trimmedWord, wordEncoding);
                                    // When conversion changes nothing, the text is not rewritten
                                    // and only the font is reset.
                                    if (!string.Equals(trimmedWord, convertedWord, StringComparison.Ordinal))
                                    {
                                        // The range starts at the word and covers only the trimmed
                                        // length, so a trailing mark is kept.
                                        dynamic wordRange = doc.Range((int)word.Start,
                                            (int)word.Start + trimmedWord.Length);
                                        wordRange.Text = convertedWord;
                                        wordRange.Font.Name = "Times New Roman";
                                    }
                                    else
                                    {
                                        // Text already Unicode, just fix font name
                                        word.Font.Name = "Times New Roman";
                                    }
                                    // Counted whether the text or only the font changed.
                                    convertedCount++;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            return convertedCount;
        }
    }
}

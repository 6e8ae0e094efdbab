/*
 * Walks every paragraph of a Word document through the dynamic COM object model and rewrites text
 * set in legacy Vietnamese fonts as Unicode, then sets that text to Times New Roman. A paragraph
 * whose single font maps to a legacy encoding is converted whole. A paragraph whose font name is
 * empty or unreadable is scanned word by word instead. Font detection and character mapping come
 * from VietnameseEncodingConverter, and whole-paragraph replacement goes through
 * ReplaceRangeTextSafely.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void ConvertVniToUnicode(dynamic doc)
        {
            int convertedCount = 0;

            Action convertDocument = () =>
            {
                // The count is read once before the loop, and Word collections are 1-based, so the
                // loop runs from 1 to the count inclusive.
                int paragraphCount = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= paragraphCount; i++)
                {
                    dynamic paragraph = doc.Paragraphs[i];
                    dynamic range = paragraph.Range;

                    string fontName = "";
                    // If reading the font name throws, fontName stays empty and the paragraph
                    // falls through to the word-by-word branch.
                    try
                    {
                        fontName = (string)range.Font.Name ?? "";
                    }
                    catch
                    {
                    }

                    LegacyEncodingType encoding = VietnameseEncodingConverter.DetectEncodingFromFont(fontName);
                    if (encoding != LegacyEncodingType.None)
                    {
                        // The whole paragraph uses one legacy font
                        string text = (string)range.Text ?? "";
                        // The paragraph mark, line breaks and the cell-end marker are trimmed so
                        // that only visible text is replaced and the mark is kept. For example,
                        // "abc\r" yields a replacement of length 3 starting at offset 0.
                        string trimmed = text.TrimEnd('\r', '\n', '\a');
                        if (!string.IsNullOrEmpty(trimmed))
                        {
                            string converted = VietnameseEncodingConverter.ConvertToUnicode(trimmed, encoding);
                            ReplaceRangeTextSafely(doc, paragraph, 0, trimmed.Length, converted);
                        }
                        // The font is changed even when the trimmed text was empty.
                        paragraph.Range.Font.Name = "Times New Roman";
                        convertedCount++;
                    }
                    else if (string.IsNullOrEmpty(fontName))
                    {
                        // Mixed fonts: convert word by word
                        try
                        {
                            // Any exception inside this loop silently skips the rest of the words
                            // in this paragraph.
                            int wordCount = (int)range.Words.Count;
                            for (int w = 1; w <= wordCount; w++)
                            {
                                dynamic word = range.Words[w];
                                string wordFont = (string)word.Font.Name ?? "";
                                LegacyEncodingType wordEncoding = VietnameseEncodingConverter.DetectEncodingFromFont(wordFont);
                                if (wordEncoding != LegacyEncodingType.None)
                                {
                                    string wordText = (string)word.Text ?? "";
                                    string trimmedWord = wordText.TrimEnd('\r', '\n', '\a');
                                    if (!string.IsNullOrEmpty(trimmedWord))
                                    {
                                        string convertedWord = VietnameseEncodingConverter.ConvertToUnicode(trimmedWord, wordEncoding);
                                        // The text is only rewritten when the conversion actually
                                        // changed it; otherwise only the font is switched.
                                        if (!string.Equals(trimmedWord, convertedWord, StringComparison.Ordinal))
                                        {
                                            // The target range excludes trimmed marks. A word
                                            // starting at 120 with text "abc\r" gives range 120 to
                                            // 123.
                                            dynamic target = doc.Range((int)word.Start, (int)word.Start + trimmedWord.Length);
                                            target.Text = convertedWord;
                                            target.Font.Name = "Times New Roman";
                                        }
                                        else
                                        {
                                            word.Font.Name = "Times New Roman";
                                        }
                                        convertedCount++;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            };

            convertDocument();
        }
    }
}

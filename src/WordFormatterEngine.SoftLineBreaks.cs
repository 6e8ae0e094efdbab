using System;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Dialogsız, güvenli (proofreading) core formatlama motoru; dinamik Word COM kullanımı.
    /// </summary>
    public static partial class WordFormatterEngine
    {
        // -------------------------
        // Paragraf boşluk temizliği
        // Sondan başa tüm paragrafları dolaşır:
        // - Art arda gelen boş paragrafları siler (tablo dışındakiler)
        // - Baştaki (tablo dışında) ve sondaki boşluk/tab karakterlerini siler
        // - Çift boşlukları, noktalama öncesi ve parantez içi boşlukları siler
        // -------------------------
        public static int FixHardToSoftLineBreaks(dynamic doc)
        {
            int changes = 0;
            int count = (int)doc.Paragraphs.Count;

            bool nextParaWasEmpty = false;

            // Walking backwards keeps indexes of unvisited paragraphs valid when one above a
            // deleted paragraph is processed next.
            for (int i = count; i >= 1; i--)
            {
                try
                {
                    dynamic para = doc.Paragraphs[i];
                    dynamic rng = para.Range;

                    bool inTable = false;
                    try
                    {
                        inTable = (bool)rng.Information[wdWithInTable];
                    }
                    catch
                    {
                        // Information bazı durumlarda hata verebiliyor; tablo dışı kabul edilir.
                    }

                    string txt = (string)(rng.Text ?? "");
                    string core = txt.TrimEnd('\r', '\n', '\a'); // \r = paragraf sonu, \a = hücre/ satır sonu

                    // Boş paragraf
                    if (string.IsNullOrWhiteSpace(core))
                    {
                        if (!inTable)
                        {
                            // Bir önceki işlenen (alttaki) paragraf da boşsa bu paragrafı tamamen sil
                            if (nextParaWasEmpty && i < (int)doc.Paragraphs.Count)
                            {
                                rng.Delete();
                                changes++;
                                continue;
                            }

                            // Sadece boşluklardan oluşuyorsa boşlukları sil, paragraf işaretini bırak
                            int emptyStart = (int)rng.Start;
                            int emptyEnd = (int)rng.End;
                            // Only the blanks are deleted and the paragraph mark stays, so the
                            // first empty paragraph of a run survives as the single separator.
                            if (emptyEnd - emptyStart == txt.Length && core.Length > 0)
                            {
                                doc.Range(emptyStart, emptyStart + core.Length).Delete();
                                changes++;
                            }

                            nextParaWasEmpty = true;
                        }

                        continue;
                    }

                    nextParaWasEmpty = false;

                    int start = (int)rng.Start;
                    int end = (int)rng.End;

                    // Start/End match the text length only when no field codes or hidden content
                    // sit in the range; only then do string indexes map one-to-one onto document
                    // positions.
                    if (end - start == txt.Length)
                    {
                        // Metin ile aralık birebir örtüşüyor: silinecek pozisyonları topla
                        var positions = new System.Collections.Generic.List<int>();
                        int len = core.Length;

                        // Baştaki boşluklar (tablo hücrelerinde dokunma)
                        int first = 0;
                        // Leading blanks in table cells are kept, since they may be used for
                        // alignment inside a cell.
                        if (!inTable)
                        {
                            for (; first < len && (core[first] == ' ' || core[first] == '\t' || core[first] == '\u00A0'); first++)
                                positions.Add(first);
                        }

                        // Sondaki boşluklar
                        int last = len - 1;
                        for (; last >= first && (core[last] == ' ' || core[last] == '\t' || core[last] == '\u00A0'); last--)
                            positions.Add(last);

                        // İç boşluklar
                        for (int k = first; k <= last; k++)
                        {
                            char ch = core[k];
                            if (ch != ' ' && ch != '\u00A0')
                                continue;

                            // '\0' marks "no neighbour" past the trimmed span, so a blank at the
                            // edge is never compared with a trailing or leading blank that is
                            // already being removed.
                            char next = k + 1 <= last ? core[k + 1] : '\0';
                            char prev = k - 1 >= first ? core[k - 1] : '\0';

                            if (next == ' ' || next == '\u00A0')
                            {
                                // Çift boşluk
                                positions.Add(k);
                            }
                            else if (next == ',' || next == ';' || next == ':' || next == '?' || next == '!' || next == ')' || next == ']')
                            {
                                // Noktalama / kapanış parantezi öncesi boşluk
                                positions.Add(k);
                            }
                            else if (next == '.' && (k + 2 > last || (!char.IsDigit(core[k + 2]) && core[k + 2] != '.')))
                            {
                                // Nokta öncesi boşluk (".5" veya "..." hariç)
                                positions.Add(k);
                            }
                            else if (prev == '(' || prev == '[')
                            {
                                // Açılış parantezi sonrası boşluk
                                positions.Add(k);
                            }
                        }

                        if (positions.Count > 0)
                        {
                            // Sondan başa siliyoruz ki pozisyonlar kaymasın
                            positions.Sort();

                            for (int p = positions.Count - 1; p >= 0; p--)
                            {
                                // Leading and trailing runs can overlap only when the whole text
                                // is blanks, which is caught earlier, but a duplicate position is
                                // skipped so each character is deleted once.
                                if (p < positions.Count - 1 && positions[p] == positions[p + 1])
                                    continue;

                                int charPos = start + positions[p];
                                doc.Range(charPos, charPos + 1).Delete();
                            }

                            // This counts every collected position, duplicates included, so the
                            // total can exceed the characters actually removed.
                            changes += positions.Count;
                        }
                    }
                    else
                    {
                        // Aralık metinle örtüşmüyor (alan kodu vb.): sadece çift boşlukları wildcard ile tek boşluğa indir
                        dynamic scope = doc.Range(start, Math.Max(start, end - 1));
                        dynamic find = scope.Find;
                        find.ClearFormatting();
                        find.Replacement.ClearFormatting();
                        find.MatchWildcards = true;
                        find.Text = "[ ]{2,}";
                        find.Replacement.Text = " ";
                        find.Forward = true;
                        find.Wrap = 0; // wdFindStop

                        // Replace-all reports only whether anything matched, so one is added
                        // however many runs were collapsed.
                        if ((bool)find.Execute(Replace: 2)) // wdReplaceAll
                            changes++;
                    }
                }
                catch
                {
                    // tek paragraf hatasında diğerlerini durdurma
                }
            }

            return changes;
        }
    }
}

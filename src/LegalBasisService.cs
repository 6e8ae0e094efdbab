/*
 * Keeps a library of Vietnamese legal-basis citation groups and rules for outdated citations,
 * finds outdated citations in the active Word document, and edits that document. LoadLibrary reads
 * the saved JSON library and falls back to CreateDefaultLibrary. ScanActiveDocument collects the
 * 1-based index and text of each paragraph and passes them to ScanOutdatedCitations, which turns
 * each regex match into a finding. ReplaceOutdatedCitation then uses the finding's paragraph index
 * and matched text to edit that paragraph. Because the index is positional, replacements should
 * follow a scan before paragraphs are added or removed. Word is driven through late-bound dynamic
 * calls, and the two editing methods run inside WordFormatterEngine.RunWithUndo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Web.Script.Serialization;
namespace WordPRIRENIA0AddIn {
    /// <summary>
    /// All members are static and stateless apart from the JSON file on disk, so every call reads
    /// or rebuilds what it needs.
    /// </summary>
    public static class LegalBasisService {
        // word constant alignment
        private const int wdAlignParagraphJustify = 3;
        // word constant collapse end
        private const int wdCollapseEnd = 0;
        /// <summary>
        /// Builds a new object on every call: five citation groups and nine outdated-citation
        /// rules. Callers may change the result freely, and LoadLibrary and ScanOutdatedCitations
        /// use it as their fallback.
        /// </summary>
        public static LegalLibraryData CreateDefaultLibrary() {
            LegalLibraryData data = new LegalLibraryData();
            var gpmb = new LegalBasisGroup();
            gpmb.Id = "GPMB_2024";
            gpmb.GroupName = "Bồi thường, hỗ trợ & tái định cư (Luật ĐĐ 2024 + NĐ 88/2024)";
            gpmb.Category = "Đất đai / GPMB";
            gpmb.Lines = new List<string> {
                "Căn cứ Luật Đất đai ngày 18 tháng 01 năm 2024; Luật sửa đổi, bổ sung một số điều của Luật Đất đai số 31/2024/QH15, Luật Nhà ở số 27/2023/QH15, Luật Kinh doanh bất động sản số 29/2023/QH15 và Luật Các tổ chức tín dụng số 32/2024/QH15 ngày 29 tháng 6 năm 2024;",
                "Căn cứ Nghị định số 88/2024/NĐ-CP ngày 15 tháng 7 năm 2024 của Chính phủ quy định về bồi thường, hỗ trợ, tái định cư khi Nhà nước thu hồi đất;",
                "Căn cứ Nghị định số 102/2024/NĐ-CP ngày 30 tháng 7 năm 2024 của Chính phủ quy định chi tiết thi hành một số điều của Luật Đất đai;"
            };
            data.Groups.Add(gpmb);
            var gia = new LegalBasisGroup();
            gia.Id = "GIADAT_2024";
            gia.GroupName = "Định giá đất cụ thể (Luật ĐĐ 2024 + NĐ 71/2024)";
            gia.Category = "Đất đai / GPMB";
            gia.Lines = new List<string> {
                "Căn cứ Luật Đất đai ngày 18 tháng 01 năm 2024;",
                "Căn cứ Nghị định số 71/2024/NĐ-CP ngày 27 tháng 6 năm 2024 của Chính phủ quy định về giá đất;"
            };
            data.Groups.Add(gia);
            var dt = new LegalBasisGroup();
            dt.Id = "DAUTHAU_2024";
            dt.GroupName = "Đấu thầu & lựa chọn nhà thầu (Luật 22/2023 + NĐ 24/2024)";
            dt.Category = "Đấu thầu / Đầu tư";
            dt.Lines = new List<string> {
                "Căn cứ Luật Đấu thầu ngày 23 tháng 6 năm 2023;",
                "Căn cứ Nghị định số 24/2024/NĐ-CP ngày 27 tháng 02 năm 2024 của Chính phủ quy định chi tiết một số điều và biện pháp thi hành Luật Đấu thầu về lựa chọn nhà thầu;"
            };
            data.Groups.Add(dt);
            var dtc = new LegalBasisGroup();
            dtc.Id = "DAUTUCONG_2024";
            dtc.GroupName = "Đầu tư công (Luật Đầu tư công 58/2024/QH15)";
            dtc.Category = "Đấu thầu / Đầu tư";
            dtc.Lines = new List<string> {
                "Căn cứ Luật Đầu tư công ngày 29 tháng 11 năm 2024;",
                "Căn cứ Luật Ngân sách nhà nước ngày 25 tháng 6 năm 2015;"
            };
            data.Groups.Add(dtc);
            var hc = new LegalBasisGroup();
            hc.Id = "HANHCHINH_PRIRENIA0";
            hc.GroupName = "Công tác văn thư & quản lý hành chính (NĐ 30/2020)";
            hc.Category = "Hành chính / Văn thư";
            hc.Lines = new List<string> {
                "Căn cứ Nghị định số 30/2020/NĐ-CP ngày 05 tháng 3 năm 2020 của Chính phủ về công tác văn thư;"
            };
            data.Groups.Add(hc);
            // Matches "Luật Đất đai", optionally followed by "số 45/2013/QH13", then optionally by
            // "năm" or "ngày …" with no ; , . or line break, ending in 2013. The bare number
            // 45/2013/QH13 also matches. "Luật Đất đai ngày 29 tháng 11 năm 2013" matches in full.
            // The replacement "Luật Đất đai ngày 18 tháng 01 năm 2024" never reaches a 2013, so a
            // rescan does not flag it again.
            data.Rules.Add(new OutdatedLegalRule {
                Id = "LUAT_DD_2013",
                RegexPattern = @"(?:Luật\s+Đất\s+đai(?:\s+số\s+45/2013/QH13(?:(?:\s+năm|\s+ngày[^;,\.\r\n]*)?\s*2013)?|(?:\s+năm|\s+ngày[^;,\.\r\n]*)?\s*2013)|45/2013/QH13)",
                OutdatedTitle = "Luật Đất đai năm 2013 (45/2013/QH13)",
                ReplacedByTitle = "Luật Đất đai số 31/2024/QH15 ngày 18/01/2024 (và Luật số 43/2024/QH15)",
                ExactReplaceTo = "Luật Đất đai ngày 18 tháng 01 năm 2024",
                Note = "Đã hết hiệu lực từ ngày 01/8/2024."
            });
            data.Rules.Add(new OutdatedLegalRule {
                Id = "ND_47_2014",
                RegexPattern = @"Nghị\s+định\s+(?:số\s+)?47/2014/NĐ-CP",
                OutdatedTitle = "Nghị định số 47/2014/NĐ-CP",
                ReplacedByTitle = "Nghị định số 88/2024/NĐ-CP ngày 15/7/2024",
                ExactReplaceTo = "Nghị định số 88/2024/NĐ-CP",
                Note = "Quy định về bồi thường, hỗ trợ, tái định cư cũ đã được thay thế."
            });
            data.Rules.Add(new OutdatedLegalRule {
                Id = "ND_43_2014",
                RegexPattern = @"Nghị\s+định\s+(?:số\s+)?43/2014/NĐ-CP",
                OutdatedTitle = "Nghị định số 43/2014/NĐ-CP",
                ReplacedByTitle = "Nghị định số 102/2024/NĐ-CP ngày 30/7/2024",
                ExactReplaceTo = "Nghị định số 102/2024/NĐ-CP",
                Note = "Quy định chi tiết thi hành Luật Đất đai cũ đã được thay thế."
            });
            data.Rules.Add(new OutdatedLegalRule {
                Id = "ND_44_2014",
                RegexPattern = @"Nghị\s+định\s+(?:số\s+)?44/2014/NĐ-CP",
                OutdatedTitle = "Nghị định số 44/2014/NĐ-CP",
                ReplacedByTitle = "Nghị định số 71/2024/NĐ-CP ngày 27/6/2024",
                ExactReplaceTo = "Nghị định số 71/2024/NĐ-CP",
                Note = "Quy định về giá đất cũ đã được thay thế."
            });
            data.Rules.Add(new OutdatedLegalRule {
                Id = "TT_37_2014_BTNMT",
                RegexPattern = @"Thông\s+tư\s+(?:số\s+)?37/2014/TT-BTNMT",
                OutdatedTitle = "Thông tư số 37/2014/TT-BTNMT",
                ReplacedByTitle = "Nghị định số 88/2024/NĐ-CP & quy định mới hướng dẫn Luật Đất đai 2024",
                ExactReplaceTo = "Nghị định số 88/2024/NĐ-CP",
                Note = "Thông tư hướng dẫn bồi thường, hỗ trợ, tái định cư cũ đã hết hiệu lực."
            });
            data.Rules.Add(new OutdatedLegalRule {
                Id = "TT_01_2011_BNV",
                RegexPattern = @"Thông\s+tư\s+(?:số\s+)?01/2011/TT-BNV",
                OutdatedTitle = "Thông tư số 01/2011/TT-BNV",
                ReplacedByTitle = "Nghị định số 30/2020/NĐ-CP ngày 05/3/2020",
                ExactReplaceTo = "Nghị định số 30/2020/NĐ-CP",
                Note = "Quy định cũ về thể thức và kỹ thuật trình bày văn bản đã bị thay thế."
            });
            // Unlike the land-law rule, the date part here must be exactly "ngày d tháng d năm".
            // "Luật Đấu thầu ngày 26 tháng 11 năm 2013" matches, but "Luật Đấu thầu ngày 23 tháng
            // 6 năm 2023" does not, because no 2013 follows.
            data.Rules.Add(new OutdatedLegalRule {
                Id = "LUAT_DT_2013",
                RegexPattern = @"(?:Luật\s+Đấu\s+thầu(?:\s+số\s+43/2013/QH13(?:(?:\s+năm|\s+ngày\s+\d{1,2}\s+tháng\s+\d{1,2}\s+năm)?\s*2013)?|(?:\s+năm|\s+ngày\s+\d{1,2}\s+tháng\s+\d{1,2}\s+năm)?\s*2013)|43/2013/QH13)",
                OutdatedTitle = "Luật Đấu thầu năm 2013 (43/2013/QH13)",
                ReplacedByTitle = "Luật Đấu thầu số 22/2023/QH15 ngày 23/6/2023",
                ExactReplaceTo = "Luật Đấu thầu số 22/2023/QH15",
                Note = "Đã hết hiệu lực từ ngày 01/01/2024."
            });
            data.Rules.Add(new OutdatedLegalRule {
                Id = "ND_63_2014",
                RegexPattern = @"Nghị\s+định\s+(?:số\s+)?63/2014/NĐ-CP",
                OutdatedTitle = "Nghị định số 63/2014/NĐ-CP",
                ReplacedByTitle = "Nghị định số 24/2024/NĐ-CP ngày 27/02/2024",
                ExactReplaceTo = "Nghị định số 24/2024/NĐ-CP",
                Note = "Quy định chi tiết Luật Đấu thầu cũ đã được thay thế."
            });
            data.Rules.Add(new OutdatedLegalRule {
                Id = "LUAT_DTC_2019",
                RegexPattern = @"(?:Luật\s+Đầu\s+tư\s+công(?:\s+số\s+39/2019/QH14(?:(?:\s+năm|\s+ngày\s+\d{1,2}\s+tháng\s+\d{1,2}\s+năm)?\s*2019)?|(?:\s+năm|\s+ngày\s+\d{1,2}\s+tháng\s+\d{1,2}\s+năm)?\s*2019)|39/2019/QH14)",
                OutdatedTitle = "Luật Đầu tư công năm 2019 (39/2019/QH14)",
                ReplacedByTitle = "Luật Đầu tư công số 58/2024/QH15",
                ExactReplaceTo = "Luật Đầu tư công số 58/2024/QH15",
                Note = "Đã được thay thế bởi Luật Đầu tư công 2024 (hiệu lực từ 01/01/2025)."
            });

            return data;
        }

        /// <summary>
        /// Creates the add-in folder under the roaming application data folder as a side effect, so
        /// SaveLibrary can write without checking first.
        /// </summary>
        public static string GetLibraryPath() {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn");
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            return Path.Combine(folder, "legal_basis_library.json");
        }

        /// <summary>
        /// A missing file, unreadable or malformed JSON, or a null result all return the defaults.
        /// Groups and Rules are back-filled separately when null or empty. A saved file that holds
        /// only custom groups still gets the built-in rules, and an empty rule list cannot be kept:
        /// it reloads as the nine defaults.
        /// </summary>
        public static LegalLibraryData LoadLibrary() {
            string path = GetLibraryPath();
            LegalLibraryData fallback = CreateDefaultLibrary();
            if (!File.Exists(path)) return fallback;

            try {
                string json = File.ReadAllText(path, Encoding.UTF8);
                // The limit is 4 * 1024 * 1024 = 4,194,304 characters. A longer file makes the
                // serializer throw, and the catch returns the defaults.
                var ser = new JavaScriptSerializer { MaxJsonLength = 4 * 1024 * 1024 };
                LegalLibraryData data = ser.Deserialize<LegalLibraryData>(json);
                if (data == null) return fallback;
                if (data.Groups == null || data.Groups.Count == 0) data.Groups = fallback.Groups;
                if (data.Rules == null || data.Rules.Count == 0) data.Rules = fallback.Rules;
                return data;
            } catch {
                return fallback;
            }
        }

        /// <summary>
        /// A null argument is ignored, and any write or serialize error is swallowed, so the caller
        /// gets no sign that saving failed. UTF8Encoding(false) writes without a byte-order mark,
        /// which LoadLibrary's UTF-8 read accepts.
        /// </summary>
        public static void SaveLibrary(LegalLibraryData data) {
            if (data == null) return;
            try {
                var ser = new JavaScriptSerializer { MaxJsonLength = 4 * 1024 * 1024 };
                string json = ser.Serialize(data);
                File.WriteAllText(GetLibraryPath(), json, new UTF8Encoding(false));
            } catch { }
        }

        // ============================================
        // QUÉT / PHÁT HIỆN CĂN CỨ LỖI THỜI
        // ============================================

        public static List<OutdatedCitationFinding> ScanOutdatedCitations(IList<KeyValuePair<int, string>> paragraphs, IList<OutdatedLegalRule> rules) {
            // Findings are ordered by paragraph, then by rule, then by position. Each match of
            // each rule adds one finding, so two rules matching the same words give two findings.
            // The paragraph key is copied unchanged, which lets ReplaceOutdatedCitation find the
            // paragraph again.
            var findings = new List<OutdatedCitationFinding>();
            if (paragraphs == null || paragraphs.Count == 0) return findings;

            // A null or empty rule list falls back to the built-in rules, so passing an empty list
            // does not turn scanning off.
            IList<OutdatedLegalRule> safeRules = (rules != null && rules.Count > 0) ? rules : CreateDefaultLibrary().Rules;
            var compiledRules = new List<KeyValuePair<OutdatedLegalRule, Regex>>();
            foreach (var r in safeRules) {
                // Rules with blank patterns or patterns that fail to compile are dropped silently.
                // Every other rule is compiled once per call rather than once per paragraph.
                if (r == null || string.IsNullOrWhiteSpace(r.RegexPattern)) continue;
                try { compiledRules.Add(new KeyValuePair<OutdatedLegalRule, Regex>(r, new Regex(r.RegexPattern, RegexOptions.IgnoreCase))); } catch { }
            }

            foreach (var p in paragraphs) {
                int idx = p.Key;
                // Only the matched string is kept, not its offset, because the replacement step
                // searches for that string again inside the paragraph.
                string text = (p.Value ?? "").Trim();
                if (text.Length == 0) continue;
                foreach (var kvp in compiledRules) {
                    OutdatedLegalRule rule = kvp.Key;
                    foreach (Match m in kvp.Value.Matches(text)) {
                        // Zero-length matches are skipped, so a pattern that can match nothing
                        // adds no empty findings.
                        if (!m.Success || m.Length == 0) continue;
                        // SuggestedReplacement prefers ExactReplaceTo over ReplacedByTitle. For
                        // ND_47_2014 it is "Nghị định số 88/2024/NĐ-CP", while ReplacedByTitle
                        // also carries the date. An empty suggestion makes ReplaceOutdatedCitation
                        // refuse the finding.
                        findings.Add(new OutdatedCitationFinding {
                            ParagraphIndex = idx,
                            MatchedText = m.Value,
                            OutdatedTitle = rule.OutdatedTitle ?? m.Value,
                            ReplacedByTitle = rule.ReplacedByTitle ?? "",
                            SuggestedReplacement = string.IsNullOrEmpty(rule.ExactReplaceTo) ? (rule.ReplacedByTitle ?? "") : rule.ExactReplaceTo,
                            Note = rule.Note ?? ""
                        });
                    }
                }
            }
            return findings;
        }

        /// <summary>
        /// A null application or no open document gives an empty list. The library is reloaded from
        /// disk on each call, so rules saved with SaveLibrary apply to the next scan.
        /// </summary>
        public static List<OutdatedCitationFinding> ScanActiveDocument(object wordAppObj) {
            var paragraphs = new List<KeyValuePair<int, string>>();
            if (wordAppObj == null) return new List<OutdatedCitationFinding>();
            try {
                dynamic app = wordAppObj;
                if ((int)app.Documents.Count == 0) return new List<OutdatedCitationFinding>();
                dynamic doc = app.ActiveDocument;
                int count = (int)doc.Paragraphs.Count;
                // Word paragraphs are 1-based, and i is stored as the key. Blank paragraphs are
                // skipped but still counted, so the keys can have gaps. A paragraph that throws is
                // skipped, and if the outer block fails, the paragraphs collected so far are still
                // scanned.
                for (int i = 1; i <= count; i++) {
                    try {
                        string t = (string)(doc.Paragraphs[i].Range.Text ?? "");
                        // Range.Text ends with the paragraph mark '\r', and table cells also end
                        // with '\a'. Trimming both keeps these marks out of the matched text.
                        string clean = t.TrimEnd('\r', '\n', '\a', '\f').Trim();
                        if (clean.Length > 0) paragraphs.Add(new KeyValuePair<int, string>(i, clean));
                    } catch { }
                }
            } catch { }

            LegalLibraryData lib = LoadLibrary();
            return ScanOutdatedCitations(paragraphs, lib.Rules);
        }

        // ============================================
        // PHÉP CHÈN AN TOÀN VÀ GỌN GÀNG (NĐ 30/2020 FORMAT)
        // ============================================

        public static void InsertLegalBasisBlock(object wordAppObj, LegalBasisGroup group, AddInConfig config) {
            // Does nothing without an application, a group or at least one line. A null config is
            // replaced by AddInConfig.Load so the formatting values below are always set.
            if (wordAppObj == null || group == null || group.Lines == null || group.Lines.Count == 0) return;
            if (config == null) config = AddInConfig.Load();

            // Exceptions inside the delegate are swallowed, so a failed insert leaves no error for
            // the caller.
            WordFormatterEngine.RunWithUndo(wordAppObj, "Chèn khối Căn cứ pháp lý chuẩn NĐ 30", delegate {
                try {
                    dynamic app = wordAppObj;
                    if ((int)app.Documents.Count == 0) return;
                    dynamic doc = app.ActiveDocument;
                    dynamic sel = app.Selection;

                    dynamic range = sel.Range;
                    range.Collapse(wdCollapseEnd);

                    StringBuilder sb = new StringBuilder();
                    // Blank or whitespace-only lines are dropped, and the rest are joined with
                    // '\r', Word's paragraph mark. Lines {"A;", "  ", "B;"} become "A;\rB;\r": two
                    // paragraphs. The final '\r' makes the text that follows start a new
                    // paragraph.
                    for (int i = 0; i < group.Lines.Count; i++) {
                        string line = (group.Lines[i] ?? "").Trim();
                        if (line.Length == 0) continue;
                        if (sb.Length > 0) sb.Append('\r');
                        sb.Append(line);
                    }
                    if (sb.Length == 0) return;
                    sb.Append('\r');

                    // Start is read before assigning Text because the collapsed range grows to
                    // cover the inserted text. Start and the new End then rebuild exactly the
                    // inserted block for formatting.
                    int start = (int)range.Start;
                    range.Text = sb.ToString();

                    dynamic newRange = doc.Range(start, (int)range.End);
                    newRange.Font.Name = "Times New Roman";
                    newRange.Font.Size = config.BodyFontSizePt;
                    newRange.Font.Color = 0; // black
                    // Word uses 0 for false and -1 for true, so the block is plain, non-bold and
                    // italic.
                    newRange.Font.Bold = 0;
                    newRange.Font.Italic = -1; // Italic cho căn cứ
                    newRange.ParagraphFormat.Alignment = wdAlignParagraphJustify;
                    newRange.ParagraphFormat.FirstLineIndent = WordFormatterEngine.CmToPoints(config.FirstLineIndentCm);
                    newRange.ParagraphFormat.SpaceBefore = 0.0f;
                    newRange.ParagraphFormat.SpaceAfter = config.SpaceAfterPt;
                    // Rule 5 is Word's "multiple" spacing, where LineSpacing is given in points
                    // and 12 points is one line. A multiple of 1.5 gives 18 points.
                    newRange.ParagraphFormat.LineSpacingRule = 5; // multiple
                    newRange.ParagraphFormat.LineSpacing = config.LineSpacingMultiple * 12f;

                    // The caret is left just after the block, so a second insert lands below the
                    // first.
                    newRange.Collapse(wdCollapseEnd);
                    newRange.Select();
                } catch { }
            });
        }

        public static bool ReplaceOutdatedCitation(object wordAppObj, OutdatedCitationFinding finding) {
            // ok is set inside the delegate and read after RunWithUndo returns. False means bad
            // input, no document, an index out of range, nothing found, or an exception.
            if (wordAppObj == null || finding == null || string.IsNullOrEmpty(finding.MatchedText) || string.IsNullOrEmpty(finding.SuggestedReplacement)) return false;
            bool ok = false;
            WordFormatterEngine.RunWithUndo(wordAppObj, "Cập nhật căn cứ pháp lý mới", delegate {
                try {
                    dynamic app = wordAppObj;
                    if ((int)app.Documents.Count == 0) return;
                    dynamic doc = app.ActiveDocument;
                    
                    int pIdx = finding.ParagraphIndex;
                    // The index is checked against the current paragraph count only. If paragraphs
                    // were added or removed since the scan, it points to a different paragraph and
                    // the search usually finds nothing.
                    if (pIdx <= 0 || pIdx > (int)doc.Paragraphs.Count) return;
                    
                    dynamic paraRange = doc.Paragraphs[pIdx].Range;
                    // Leaves out the paragraph's final mark. For a paragraph spanning 100..130 the
                    // search covers 100..129. Max keeps the end from falling before the start.
                    dynamic findRange = doc.Range((int)paraRange.Start, System.Math.Max((int)paraRange.End - 1, (int)paraRange.Start));
                    
                    dynamic findObj = findRange.Find;
                    findObj.ClearFormatting();
                    findObj.Replacement.ClearFormatting();
                    findObj.Text = finding.MatchedText;
                    findObj.Replacement.Text = finding.SuggestedReplacement;
                    // Case-insensitive to mirror the IgnoreCase scan. Wrap 0 stops at the range
                    // end so the search never leaves the paragraph.
                    findObj.MatchCase = false;
                    findObj.Forward = true;
                    findObj.Wrap = 0;
                    // Replace 1 replaces only the first occurrence. When a citation appears twice
                    // in a paragraph, each of its two findings replaces the next remaining copy,
                    // and Execute returns true only when one was found.
                    ok = (bool)findObj.Execute(Replace: 1);
                } catch { }
            });
            return ok;
        }
    }
}

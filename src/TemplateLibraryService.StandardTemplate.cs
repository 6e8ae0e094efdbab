using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private static readonly Regex RomanHeadingRegex = new Regex(@"^[IVX]+\.\s");

        // The parts of a lesson plan (CV 5512), under the headings SmartRestructureEngine recognises.
        private static readonly string[] LessonPlan5512Parts =
        {
            "Tên bài dạy: ...; Môn học: ...; Lớp: ...; Thời gian thực hiện: ... tiết",
            "I. MỤC TIÊU",
            "1. Về kiến thức: ...",
            "2. Về năng lực: ...",
            "3. Về phẩm chất: ...",
            "II. THIẾT BỊ DẠY HỌC VÀ HỌC LIỆU",
            "Giáo viên: ...; Học sinh: ...",
            "III. TIẾN TRÌNH DẠY HỌC",
            "Hoạt động 1: Mở đầu (Khởi động)",
            "a) Mục tiêu: ...; b) Nội dung: ...; c) Sản phẩm: ...; d) Tổ chức thực hiện: ...",
            "Hoạt động 2: Hình thành kiến thức mới",
            "a) Mục tiêu: ...; b) Nội dung: ...; c) Sản phẩm: ...; d) Tổ chức thực hiện: ...",
            "Hoạt động 3: Luyện tập",
            "a) Mục tiêu: ...; b) Nội dung: ...; c) Sản phẩm: ...; d) Tổ chức thực hiện: ...",
            "Hoạt động 4: Vận dụng",
            "a) Mục tiêu: ...; b) Nội dung: ...; c) Sản phẩm: ...; d) Tổ chức thực hiện: ..."
        };

        /// <summary>
        /// Writes a catalogue entry as a whole document in one undo step: personal petitions get
        /// their centred motto layout; every other entry gets the header table of its standard
        /// (with its own number line), type title, summary, body and the signer block; a lesson
        /// plan (CV 5512) gets its parts as the body, an empty number line and no signer block.
        /// With openAsNewDocument, or when nothing is open, a new blank document is added first.
        /// </summary>
        public static void CreateDocumentFromStandardTemplate(object wordAppObj, StandardTemplateEntry entry, AddInConfig config, bool openAsNewDocument)
        {
            if (entry == null) throw new ArgumentNullException("entry");
            dynamic app = wordAppObj;
            if (app == null) throw new InvalidOperationException("Không kết nối được tới Microsoft Word.");
            if (config == null) config = AddInConfig.Load();

            dynamic doc = (openAsNewDocument || (int)app.Documents.Count == 0) ? app.Documents.Add() : app.ActiveDocument;
            AgencyProfile profile = config.GetActiveProfile();
            StandardSpec spec = DocumentStandards.GetSpec(entry.Standard);
            CultureInfo vi = CultureInfo.GetCultureInfo("vi-VN");

            WordFormatterEngine.RunWithUndo(wordAppObj, "Tạo văn bản từ mẫu: " + entry.Title, () =>
            {
                WordFormatterEngine.FormatPageAndMargins(wordAppObj, config);
                if (entry.IsPersonalPetition)
                {
                    BuildPersonalPetitionDocument(doc, entry, config, profile, vi);
                    return;
                }

                WordFormatterEngine.InsertHeaderTableAt(doc, 0, profile, entry.IsLessonPlan5512 ? "" : BuildNumberLineForEntry(entry, profile.AgencyShortCode, spec), spec);
                float size = config.BodyFontSizePt;
                float indent = WordFormatterEngine.CmToPoints(config.FirstLineIndentCm);
                if (entry.IsCongVan)
                {
                    // A công văn has no type title; its "V/v" summary sits left under the header.
                    AppendPara(doc, string.IsNullOrWhiteSpace(entry.SummaryPlaceholder) ? "V/v ..." : entry.SummaryPlaceholder, 12.5f, false, false, wdAlignParagraphLeft, 0f, 6f, 6f);
                }
                else
                {
                    AppendPara(doc, entry.DocTypeUpper, size, true, false, wdAlignParagraphCenter, 0f, 6f, 2f);
                    if (!string.IsNullOrWhiteSpace(entry.SummaryPlaceholder))
                        AppendPara(doc, entry.SummaryPlaceholder, size, true, false, wdAlignParagraphCenter, 0f, 2f, 8f);
                }

                string[] body = entry.IsLessonPlan5512 ? LessonPlan5512Parts : entry.BodyParagraphs;
                if (body != null)
                {
                    foreach (string b in body)
                    {
                        if (string.IsNullOrWhiteSpace(b)) continue;
                        if (RomanHeadingRegex.IsMatch(b))
                            AppendPara(doc, b, size, true, false, wdAlignParagraphJustify, indent, 6f, config.SpaceAfterPt);
                        // "Kính gửi" and all-capital lines (the authority, "QUYẾT ĐỊNH:") are centred.
                        else if (b.StartsWith("Kính gửi", StringComparison.OrdinalIgnoreCase))
                            AppendPara(doc, b, size, false, false, wdAlignParagraphCenter, 0f, 6f, 8f);
                        else if (b == b.ToUpper(vi))
                            AppendPara(doc, b, size, true, false, wdAlignParagraphCenter, 0f, 6f, 6f);
                        else
                            AppendPara(doc, b, size, false, false, wdAlignParagraphJustify, indent, 0f, config.SpaceAfterPt);
                    }
                }

                if (!entry.IsLessonPlan5512)
                    WordFormatterEngine.AppendSignerTable(doc, profile, size, vi);
            });
        }
    }
}

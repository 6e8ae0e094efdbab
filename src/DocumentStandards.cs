/*
 * Holds a fixed table of seven document standards, each a StandardSpec giving the top-right
 * heading lines, the number-line style, the default page margins and the body font size for one
 * DocumentStandardType. The table is built once in a static dictionary and is only read
 * afterwards. IsSupported tests membership, GetSpec looks a spec up with a fallback, and
 * GetAllSpecs copies the values into a new list. The returned specs are the shared table
 * instances, so changing a property on one changes it for every later caller.
 */
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// A plain settings object with public setters; DocumentStandards hands out its table entries
    /// directly rather than copies.
    /// </summary>
    public class StandardSpec
    {
        public DocumentStandardType StandardType { get; set; }
        public string ShortBadge { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// In the table, the two entries that use dash numbering leave TopRightLine2 empty and turn
        /// the underline off, while the other five give both lines and an underline.
        /// </summary>
        public string TopRightLine1 { get; set; }
        public string TopRightLine2 { get; set; }
        public bool HasTopRightUnderline { get; set; }

        /// <summary>
        /// Read by DocumentTemplates.FormatNumberLine: true selects the "Số ...-TYPE/CODE" form and
        /// false the "Số: .../TYPE-CODE" form.
        /// </summary>
        public bool UsesDashInNumber { get; set; }

        /// <summary>
        /// Margins are in millimetres and the font size in points; most entries use 20/20/30/15 mm
        /// and 14 pt, and only CV5512_GiaoAn differs, with a 25 mm left margin and 13 pt body text.
        /// </summary>
        public float DefaultMarginTopMm { get; set; }
        public float DefaultMarginBottomMm { get; set; }
        public float DefaultMarginLeftMm { get; set; }
        public float DefaultMarginRightMm { get; set; }
        public float DefaultBodyFontSizePt { get; set; }
    }

    public static class DocumentStandards
    {
        /// <summary>
        /// Each key equals its spec's StandardType. An enum value with no entry here counts as
        /// unsupported, and GetSpec falls back for it. The dictionary is filled once when the class
        /// is first used, and no shown code changes it afterwards.
        /// </summary>
        private static readonly Dictionary<DocumentStandardType, StandardSpec> Specs
            = new Dictionary<DocumentStandardType, StandardSpec>
        {
            { DocumentStandardType.PRIRENIA0_HanhChinh, new StandardSpec
            {
                StandardType = DocumentStandardType.PRIRENIA0_HanhChinh,
                ShortBadge = "NĐ 30",
                DisplayName = "Hành chính (NĐ 30/2020/NĐ-CP)",
                TopRightLine1 = "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
                TopRightLine2 = "Độc lập - Tự do - Hạnh phúc",
                HasTopRightUnderline = true,
                UsesDashInNumber = false,
                DefaultMarginTopMm = 20f,
                DefaultMarginBottomMm = 20f,
                DefaultMarginLeftMm = 30f,
                DefaultMarginRightMm = 15f,
                DefaultBodyFontSizePt = 14f
            } },
            { DocumentStandardType.HD05_Dang, new StandardSpec
            {
                StandardType = DocumentStandardType.HD05_Dang,
                ShortBadge = "HD 05",
                DisplayName = "VB Đảng (HD 05-HD/VPTW)",
                TopRightLine1 = "ĐẢNG CỘNG SẢN VIỆT NAM",
                TopRightLine2 = "",
                HasTopRightUnderline = false,
                UsesDashInNumber = true,
                DefaultMarginTopMm = 20f,
                DefaultMarginBottomMm = 20f,
                DefaultMarginLeftMm = 30f,
                DefaultMarginRightMm = 15f,
                DefaultBodyFontSizePt = 14f
            } },
            { DocumentStandardType.TT68_QuanDoi, new StandardSpec
            {
                StandardType = DocumentStandardType.TT68_QuanDoi,
                ShortBadge = "TT 68",
                DisplayName = "Bộ Quốc phòng (TT 68/2023/TT-BQP)",
                TopRightLine1 = "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
                TopRightLine2 = "Độc lập - Tự do - Hạnh phúc",
                HasTopRightUnderline = true,
                UsesDashInNumber = false,
                DefaultMarginTopMm = 20f,
                DefaultMarginBottomMm = 20f,
                DefaultMarginLeftMm = 30f,
                DefaultMarginRightMm = 15f,
                DefaultBodyFontSizePt = 14f
            } },
            { DocumentStandardType.HD29_Doan, new StandardSpec
            {
                StandardType = DocumentStandardType.HD29_Doan,
                ShortBadge = "HD 29",
                DisplayName = "VB Đoàn (HD 29-HD/TWĐTN)",
                TopRightLine1 = "ĐOÀN TNCS HỒ CHÍ MINH",
                TopRightLine2 = "",
                HasTopRightUnderline = false,
                UsesDashInNumber = true,
                DefaultMarginTopMm = 20f,
                DefaultMarginBottomMm = 20f,
                DefaultMarginLeftMm = 30f,
                DefaultMarginRightMm = 15f,
                DefaultBodyFontSizePt = 14f
            } },
            { DocumentStandardType.CV5512_GiaoAn, new StandardSpec
            {
                StandardType = DocumentStandardType.CV5512_GiaoAn,
                ShortBadge = "CV 5512",
                DisplayName = "Giáo án (CV 5512/BGDĐT)",
                TopRightLine1 = "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
                TopRightLine2 = "Độc lập - Tự do - Hạnh phúc",
                HasTopRightUnderline = true,
                UsesDashInNumber = false,
                DefaultMarginTopMm = 20f,
                DefaultMarginBottomMm = 20f,
                DefaultMarginLeftMm = 25f,
                DefaultMarginRightMm = 15f,
                DefaultBodyFontSizePt = 13f
            } },
            { DocumentStandardType.TT26_CAND, new StandardSpec
            {
                StandardType = DocumentStandardType.TT26_CAND,
                ShortBadge = "CAND",
                DisplayName = "Công an nhân dân (TT 26/2019/TT-BCA)",
                TopRightLine1 = "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
                TopRightLine2 = "Độc lập - Tự do - Hạnh phúc",
                HasTopRightUnderline = true,
                UsesDashInNumber = false,
                DefaultMarginTopMm = 20f,
                DefaultMarginBottomMm = 20f,
                DefaultMarginLeftMm = 30f,
                DefaultMarginRightMm = 15f,
                DefaultBodyFontSizePt = 14f
            } },
            { DocumentStandardType.QD933_CongDoan, new StandardSpec
            {
                StandardType = DocumentStandardType.QD933_CongDoan,
                ShortBadge = "QĐ 933",
                DisplayName = "Công đoàn (QĐ 933/QĐ-TLĐ)",
                TopRightLine1 = "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
                TopRightLine2 = "Độc lập - Tự do - Hạnh phúc",
                HasTopRightUnderline = true,
                UsesDashInNumber = false,
                DefaultMarginTopMm = 20f,
                DefaultMarginBottomMm = 20f,
                DefaultMarginLeftMm = 30f,
                DefaultMarginRightMm = 15f,
                DefaultBodyFontSizePt = 14f
            } }
        };

        public static bool IsSupported(DocumentStandardType type)
        {
            // True only for the seven types listed in Specs; GetSpec still returns a spec when
            // this is false.
            return Specs.ContainsKey(type);
        }

        public static StandardSpec GetSpec(DocumentStandardType type)
        {
            StandardSpec s;
            if (Specs.TryGetValue(type, out s))
                return s;
            // Any type not present in Specs falls back to the PRIRENIA0 administrative spec, so callers
            // always get a non-null spec; use IsSupported to tell a real match from this fallback.
            return Specs[DocumentStandardType.PRIRENIA0_HanhChinh];
        }

        public static IList<StandardSpec> GetAllSpecs()
        {
            // Adding or removing items in the returned list leaves Specs unchanged, but the
            // StandardSpec objects inside are the same shared instances.
            return new List<StandardSpec>(Specs.Values);
        }
    }
}

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// The document standard the add-in formats to. PRIRENIA0_HanhChinh (Nghị định 30) is the
    /// default; the rest are the sector guides the ribbon offers.
    /// </summary>
    public enum DocumentStandardType
    {
        PRIRENIA0_HanhChinh = 0,
        HD05_Dang,
        TT68_QuanDoi,
        HD29_Doan,
        CV5512_GiaoAn,
        TT26_CAND,
        QD933_CongDoan,
        QD2025_4784
    }

    /// <summary>Document kinds, in the order of the review pane's template combo.</summary>
    public enum TemplateKind
    {
        CongVan = 0,
        QuyetDinh,
        ToTrinh,
        BaoCao,
        ThongBao,
        KeHoach,
        BienBan,
        GiayMoi,
        GiaoAn5512
    }

    /// <summary>Header block style, in the order of the settings combo.</summary>
    public enum ToneStyle
    {
        Classic = 0,
        Modern = 1,
        Traditional = Classic
    }

    /// <summary>Urgency and secrecy marks and copy marks (Nghị định 30).</summary>
    public enum StampKind
    {
        HoaToc,
        ThuongKhan,
        Khan,
        Mat,
        ToiMat,
        TuyetMat,
        LuuHanhNoiBo,
        XemXongTraLai,
        SaoY,
        SaoLuc,
        TrichSao
    }

    public enum IssueCategory
    {
        PageAndMargin,
        FontAndParagraph,
        PageNumbering,
        HeaderAndStructure,
        SpellingAndPunctuation,
        CapitalizationPRIRENIA0
    }

    public enum IssueSeverity
    {
        Error,
        Warning,
        Info
    }

    /// <summary>AI review modes, in the order of the AI tab's combo.</summary>
    public enum AiReviewMode
    {
        ComprehensiveProofread,
        FormalizeStyle,
        ConciseRewrite,
        ConsistencyCheck
    }

    /// <summary>AI providers, in the order of the settings combo.</summary>
    public enum AiProvider
    {
        GoogleGemini = 0,
        OpenAiCompatible = 1
    }

    /// <summary>Vietnamese text encodings that predate Unicode fonts.</summary>
    public enum LegacyEncodingType
    {
        None,
        Tcvn3,
        /// <summary>TCVN3 capitals-only fonts (".VnTimeH"): the small-letter codes show capitals.</summary>
        Tcvn3Upper,
        Vni
    }
}

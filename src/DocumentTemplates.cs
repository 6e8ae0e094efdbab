/*
 * Builds number-line text and opens bundled template files for new documents. It keeps a
 * case-insensitive table of document-type abbreviations and gives each TemplateKind a display name
 * and abbreviation; FormatNumberLine joins these with an agency code and a StandardSpec's dash
 * flag. A fixed list maps template ids to embedded resources. OpenAttachedTemplate looks an id up
 * and calls ExtractTemplateFile, which copies the resource bytes to a per-user folder when the
 * disk copy is missing or differs. It then hands a spreadsheet to the shell or asks Word, through
 * late binding, to create a document from the file. Temporary copies are the fallback when the
 * extracted file cannot be written or used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Id is the key for FindAttachedTemplate, ResourceName is passed unchanged to
    /// GetManifestResourceStream, FileName becomes the file name on disk, and IsSpreadsheet chooses
    /// the shell path over Word in OpenAttachedTemplate.
    /// </summary>
    public class AttachedTemplateInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public string ResourceName { get; set; }
        public bool IsSpreadsheet { get; set; }
    }

    public static class DocumentTemplates
    {
        /// <summary>
        /// Bảng tra chữ viết tắt tên loại văn bản (Phụ lục III).
        /// </summary>
        public static readonly Dictionary<string, string> AppendixIIIAbbreviations
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "NGHỊ QUYẾT", "NQ" },
            { "QUYẾT ĐỊNH", "QĐ" },
            { "CHỈ THỊ", "CT" },
            { "QUY CHẾ", "QC" },
            { "QUY ĐỊNH", "QyĐ" },
            { "THÔNG CÁO", "TC" },
            { "THÔNG BÁO", "TB" },
            { "HƯỚNG DẪN", "HD" },
            { "CHƯƠNG TRÌNH", "CTr" },
            { "KẾ HOẠCH", "KH" },
            { "PHƯƠNG ÁN", "PA" },
            { "ĐỀ ÁN", "ĐA" },
            { "DỰ ÁN", "DA" },
            { "BÁO CÁO", "BC" },
            { "BIÊN BẢN", "BB" },
            { "TỜ TRÌNH", "TTr" },
            { "HỢP ĐỒNG", "HĐ" },
            { "CÔNG ĐIỆN", "CĐ" },
            { "BẢN GHI NHỚ", "BGN" },
            { "BẢN THỎA THUẬN", "BTT" },
            { "GIẤY ỦY QUYỀN", "GUQ" },
            { "GIẤY MỜI", "GM" },
            { "GIẤY GIỚI THIỆU", "GGT" },
            { "GIẤY NGHỈ PHÉP", "GNP" },
            { "PHIẾU GỬI", "PG" },
            { "PHIẾU CHUYỂN", "PC" },
            { "PHIẾU BÁO", "PB" },
        };

        /// <summary>
        /// Any kind without its own case gets the generic label "Văn bản".
        /// </summary>
        public static string GetTemplateDisplayName(TemplateKind kind)
        {
            switch (kind)
            {
                case TemplateKind.CongVan:   return "Công văn";
                case TemplateKind.QuyetDinh: return "Quyết định";
                case TemplateKind.ToTrinh:   return "Tờ trình";
                case TemplateKind.BaoCao:    return "Báo cáo";
                case TemplateKind.ThongBao:      return "Thông báo";
                case TemplateKind.KeHoach:       return "Kế hoạch";
                case TemplateKind.BienBan:       return "Biên bản";
                case TemplateKind.GiayMoi:       return "Giấy mời";
                case TemplateKind.GiaoAn5512:    return "Giáo án 5512";
                default:                     return "Văn bản";
            }
        }

        /// <summary>
        /// An empty string means the kind has no abbreviation, as for CongVan, GiaoAn5512 and any
        /// unlisted kind, and FormatNumberLine handles that case separately. These values are
        /// written out here rather than looked up in AppendixIIIAbbreviations, so changing one
        /// table does not change the other.
        /// </summary>
        public static string GetExpectedAbbreviation(TemplateKind kind)
        {
            switch (kind)
            {
                case TemplateKind.CongVan:   return "";
                case TemplateKind.QuyetDinh: return "QĐ";
                case TemplateKind.ToTrinh:   return "TTr";
                case TemplateKind.BaoCao:    return "BC";
                case TemplateKind.ThongBao:      return "TB";
                case TemplateKind.KeHoach:       return "KH";
                case TemplateKind.BienBan:       return "BB";
                case TemplateKind.GiayMoi:       return "GM";
                case TemplateKind.GiaoAn5512:    return "";
                default:                     return "";
            }
        }

        /// <summary>
        /// A null spec is treated as a non-dash standard. For example, QuyetDinh with " ubnd " and
        /// no spec gives "Số: .../QĐ-UBND".
        /// </summary>
        public static string FormatNumberLine(TemplateKind kind, string agencyShortCode, StandardSpec spec = null)
        {
            // A null, empty or whitespace-only code becomes the placeholder CQBH; any other code
            // is trimmed and upper-cased with invariant rules.
            string sc = string.IsNullOrWhiteSpace(agencyShortCode)
                ? "CQBH"
                : agencyShortCode.Trim().ToUpperInvariant();

            string abbr = GetExpectedAbbreviation(kind);
            if (spec != null && spec.UsesDashInNumber)
            {
                // The dash form always carries a type, using CV when the kind has none, and it has
                // no colon after Số. CongVan with a null code gives "Số ...-CV/CQBH".
                string type = string.IsNullOrEmpty(abbr) ? "CV" : abbr;
                return "Số ...-" + type + "/" + sc;
            }
            else
            {
                if (string.IsNullOrEmpty(abbr))
                {
                    // Without an abbreviation, the agency code comes first and a placeholder
                    // follows: CongVan with "ubnd" gives "Số: .../UBND-...".
                    return "Số: .../" + sc + "-...";
                }
                return "Số: .../" + abbr + "-" + sc;
            }
        }

        // ---------------- Curated attached templates metadata & helpers ----------------

        private static readonly List<AttachedTemplateInfo> AttachedTemplatesList = new List<AttachedTemplateInfo>
        {
            new AttachedTemplateInfo { Id = "CVTTPTQD",
                DisplayName = "Mẫu Công văn của TTPTQĐ",
                FileName = "Mau CV cua TTPTQD.doc",
                ResourceName = "Tpl_CVTTPTQD" },
            new AttachedTemplateInfo { Id = "CVChiNhanh",
                DisplayName = "Mẫu Công văn của Chi nhánh",
                FileName = "Mau CV cua Chi nhanh.doc",
                ResourceName = "Tpl_CVChiNhanh" },
            new AttachedTemplateInfo { Id = "ToTrinhTTPTQD",
                DisplayName = "Mẫu Tờ trình của TTPTQĐ",
                FileName = "Mau To trinh cua TTPTQD.docx",
                ResourceName = "Tpl_ToTrinhTTPTQD" },
            new AttachedTemplateInfo { Id = "ToTrinhChiNhanh",
                DisplayName = "Mẫu Tờ trình của Chi nhánh",
                FileName = "Mau To trinh cua Chi nhanh.doc",
                ResourceName = "Tpl_ToTrinhChiNhanh" },
            new AttachedTemplateInfo { Id = "BaoCaoTTPTQD",
                DisplayName = "Mẫu Báo cáo của TTPTQĐ",
                FileName = "Mau Bao cao cua TTPTQĐ.docx",
                ResourceName = "Tpl_BaoCaoTTPTQD" },
            new AttachedTemplateInfo { Id = "BCChiNhanh",
                DisplayName = "Mẫu Báo cáo của Chi nhánh",
                FileName = "Mau BC cua Chi nhanh.docx",
                ResourceName = "Tpl_BCChiNhanh" },
            new AttachedTemplateInfo { Id = "BCChiNhanhBTHTTDC",
                DisplayName = "Mẫu BC Chi nhánh về BT.HT.TĐC",
                FileName = "Mau BC cua Chi nhanh ve tinh hinh BT.HT.TDC.docx",
                ResourceName = "Tpl_BCChiNhanhBTHTTDC" },
            new AttachedTemplateInfo { Id = "BBTTPTQDCoSo",
                DisplayName = "Mẫu BB của TTPTQĐ (có cho số BB)",
                FileName = "Mau BB cua TTPTQĐ - có cho số BB cua TTPTQĐ TPCT.docx",
                ResourceName = "Tpl_BBTTPTQDCoSo" },
            new AttachedTemplateInfo { Id = "BBTTPTQDKhongSo",
                DisplayName = "Mẫu BB của TTPTQĐ (không cho số BB)",
                FileName = "Mau BB cua TTPTQĐ - khong cho số BB.docx",
                ResourceName = "Tpl_BBTTPTQDKhongSo" },
            new AttachedTemplateInfo { Id = "BBHopChiNhanhCoSo",
                DisplayName = "Mẫu BB họp Chi nhánh (có cho số)",
                FileName = "Mau BB hop cua Chi nhanh - co cho so BB hop.docx",
                ResourceName = "Tpl_BBHopChiNhanhCoSo" },
            new AttachedTemplateInfo { Id = "BBHopLDTTPTQD",
                DisplayName = "Mẫu BB họp LĐ TTPTQĐ & đơn vị",
                FileName = "Mau BB hop cua LD TTPTQD va đơn vi ca nhan truc thuoc.docx",
                ResourceName = "Tpl_BBHopLDTTPTQD" },
            new AttachedTemplateInfo { Id = "PhieuYKienChiDao",
                DisplayName = "Mẫu Phiếu ý kiến chỉ đạo xử lý VB",
                FileName = "Mau Phieu y kien chi dao xu ly van ban.doc",
                ResourceName = "Tpl_PhieuYKienChiDao" },
            new AttachedTemplateInfo { Id = "DSBanGiao",
                DisplayName = "Mẫu DS bàn giao VB - hồ sơ - tài liệu (.xlsx)",
                FileName = "Mau DS ban giao VB - ho so - tai lieu.xlsx",
                ResourceName = "Tpl_DSBanGiao",
                IsSpreadsheet = true }
        };

        public static IList<AttachedTemplateInfo> GetAttachedTemplates()
        {
            // Returns a read-only wrapper over the list itself, so callers cannot add or remove
            // entries, but the shared AttachedTemplateInfo objects can still be changed.
            return AttachedTemplatesList.AsReadOnly();
        }

        public static AttachedTemplateInfo FindAttachedTemplate(string id)
        {
            // A null or empty id returns null at once; otherwise the first entry whose Id matches,
            // ignoring case, is returned, or null if none does.
            if (string.IsNullOrEmpty(id)) return null;
            foreach (var t in AttachedTemplatesList)
            {
                if (string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase))
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Writes the attached template file from embedded resources to AppData.
        /// Skips rewriting if the file on disk matches the embedded bytes.
        /// </summary>
        public static string ExtractTemplateFile(AttachedTemplateInfo info)
        {
            if (info == null) throw new ArgumentNullException("info");

            // Every template is extracted under its FileName into
            // LocalApplicationData\WordPRIRENIA0AddIn\Templates, and the folder is created on
            // first use.
            string appDataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "WordPRIRENIA0AddIn", "Templates");

            if (!Directory.Exists(appDataDir))
            {
                Directory.CreateDirectory(appDataDir);
            }

            string filePath = Path.Combine(appDataDir, info.FileName);
            Assembly assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream(info.ResourceName))
            {
                // A null stream means no embedded resource has this ResourceName, and it is
                // reported as a missing file named by FileName.
                if (stream == null)
                {
                    throw new FileNotFoundException("Không tìm thấy tệp mẫu đính kèm: " + info.FileName);
                }

                // The buffer is sized from stream.Length. The loop repeats Read because one call
                // may return fewer bytes than asked, and a zero return ends it early, leaving the
                // rest of the buffer zero-filled.
                byte[] resourceBytes = new byte[stream.Length];
                int bytesRead = 0;
                while (bytesRead < resourceBytes.Length)
                {
                    int read = stream.Read(resourceBytes, bytesRead, resourceBytes.Length - bytesRead);
                    if (read <= 0) break;
                    bytesRead += read;
                }

                // The disk copy is rewritten only when it is missing, has a different length or
                // differs in any byte, so an unchanged file is not rewritten on each call.
                bool needWrite = !File.Exists(filePath);
                if (!needWrite)
                {
                    // Check size and compare content
                    try
                    {
                        // Any failure while reading the existing file sets needWrite, so the write
                        // below is tried instead of the method failing here.
                        byte[] diskBytes = File.ReadAllBytes(filePath);
                        if (diskBytes.Length != resourceBytes.Length) needWrite = true;
                        else
                        {
                            for (int i = 0; i < resourceBytes.Length; i++)
                            {
                                if (diskBytes[i] != resourceBytes[i])
                                {
                                    needWrite = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch { needWrite = true; }
                }

                if (needWrite)
                {
                    try
                    {
                        File.WriteAllBytes(filePath, resourceBytes);
                    }
                    catch
                    {
                        // File lock from Word: fallback to a copy in the temp folder
                        string tempPath = Path.Combine(Path.GetTempPath(), "WordPRIRENIA0_" + info.FileName);
                        // The temp copy is overwritten each time, and its path is returned instead
                        // of the AppData path, so callers must use the returned path. If this
                        // write also fails, the exception reaches the caller.
                        File.WriteAllBytes(tempPath, resourceBytes);
                        return tempPath;
                    }
                }
            }
            // Reached when the disk copy was already current or was rewritten successfully.
            return filePath;
        }

        /// <summary>
        /// Opens the attached template file.
        /// If Word document, creates a new document from it with Documents.Add(FilePath).
        /// If spreadsheet, opens timestamped temp copy using Process.Start.
        /// </summary>
        public static void OpenAttachedTemplate(object wordAppObj, string templateId)
        {
            // An unknown, null or empty id becomes an InvalidOperationException here rather than a
            // null reference later.
            AttachedTemplateInfo info = FindAttachedTemplate(templateId);
            if (info == null)
            {
                throw new InvalidOperationException("Không tìm thấy mẫu văn bản được chọn.");
            }

            // Extraction runs for both kinds, so a missing resource or a failed write surfaces
            // before anything is opened.
            string filePath = ExtractTemplateFile(info);

            if (info.IsSpreadsheet)
            {
                // Open spreadsheet in Excel via temp timestamped copy
                string tempDir = Path.Combine(Path.GetTempPath(), "WordPRIRENIA0_OpenedTemplates");
                if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
                // The copy's name is FileName prefixed with the local time to the second, so the
                // extracted file itself is never opened. Two opens within the same second produce
                // the same name, and the second copy overwrites the first.
                string tempFile = Path.Combine(tempDir, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + info.FileName);
                File.Copy(filePath, tempFile, true);
                // With UseShellExecute, Windows opens the file with the program associated with
                // its extension; wordAppObj is ignored on this path.
                Process.Start(new ProcessStartInfo(tempFile) { UseShellExecute = true });
            }
            else
            {
                // Late binding through dynamic needs no Word interop types at compile time, so a
                // wrong object only fails when a member is called on it.
                dynamic wordApp = wordAppObj;
                if (wordApp == null)
                {
                    throw new InvalidOperationException("Không kết nối được tới Microsoft Word.");
                }

                // Create a document from the template; on failure open a timestamped temp copy
                try
                {
                    // Documents.Add creates a new document based on the file and leaves the
                    // extracted file itself unchanged.
                    wordApp.Documents.Add(filePath);
                }
                catch
                {
                    string tempDir = Path.Combine(Path.GetTempPath(), "WordPRIRENIA0_OpenedTemplates");
                    if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
                    string tempFile = Path.Combine(tempDir, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + info.FileName);
                    File.Copy(filePath, tempFile, true);
                    // Unlike Add, Open opens the timestamped copy itself, so edits and saves go to
                    // that temp file; any exception from Open reaches the caller.
                    wordApp.Documents.Open(tempFile);
                }
            }
        }
    }
}

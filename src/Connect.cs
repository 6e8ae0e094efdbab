/*
 * Connects a COM add-in to Word. The host's lifecycle calls store the application object and a
 * loaded configuration, supply the ribbon markup and icons, and keep the custom task pane factory.
 * Every ribbon button lands in OnRibbonAction, which reloads the configuration, applies a license
 * gate and a no-document gate, then dispatches by control Id to formatting engines, services and
 * modal forms. After an action changes the document or settings, RefreshVisiblePane rebinds the
 * visible task pane for the active window and any open fallback review form. Task panes are kept
 * one per Word window handle, and ToggleOrShowReviewPane falls back to a modeless ReviewForm when
 * no pane can be used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using Extensibility;
using Microsoft.Office.Core;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Exposed to COM with a fixed class id and ProgId so the host can create it. IDTExtensibility2
    /// supplies the connect and disconnect lifecycle, IRibbonExtensibility the ribbon markup, and
    /// ICustomTaskPaneConsumer the task pane factory, and all of them share the fields below.
    /// </summary>
    [ComVisible(true)]
    [Guid("E8B94A21-7C3D-4F18-9A5E-302020200030")]
    [ProgId("WordPRIRENIA0AddIn.Connect")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Word Application object received in OnConnection and used late-bound through dynamic
        /// everywhere. It is set to null on disconnect, which makes OnRibbonAction return early.
        /// </summary>
        private object _wordApp;
        /// <summary>
        /// Ribbon UI object handed over when the ribbon loads.
        /// </summary>
        private object _ribbon;
        /// <summary>
        /// Null until the host calls CTPFactoryAvailable. While it is null, ToggleOrShowReviewPane
        /// goes straight to the floating ReviewForm.
        /// </summary>
        private ICTPFactory _ctpFactory;
        /// <summary>
        /// Settings passed to every engine call. They are reloaded at the start of each ribbon
        /// action, and SetActiveStandard changes and saves them.
        /// </summary>
        private AddInConfig _config;
        /// <summary>
        /// Floating window used in place of a task pane. It is created lazily, reused while not
        /// disposed, and closed on disconnect.
        /// </summary>
        private ReviewForm _fallbackReviewForm;
        /// <summary>
        /// Holds one custom task pane per Word window, keyed by the window's Hwnd, with key 0 used
        /// when the handle can't be read. An entry is dropped when its pane throws on access, and
        /// the whole map is cleared on disconnect.
        /// </summary>
        private readonly Dictionary<int, object> _taskPanesByWindow = new Dictionary<int, object>();

        public Connect()
        {
        }

        /// <summary>
        /// Runs when the add-in loads. It keeps the host application object and loads settings so
        /// the ribbon callbacks have both.
        /// </summary>
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            _wordApp = Application;
            _config = AddInConfig.Load();
        }
        /// <summary>
        /// Tears down the task panes first, then the fallback form. Each pane delete has its own
        /// catch so one failed pane does not stop the rest. The outer catch lets the factory and
        /// application references be released afterwards in every case.
        /// </summary>
        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            try
            {
                foreach (var pane in _taskPanesByWindow.Values)
                {
                    try { ((dynamic)pane).Delete(); } catch { }
                }
                _taskPanesByWindow.Clear();

                // The IsDisposed check skips a form the user has already closed, because closing a
                // modeless form disposes it.
                if (_fallbackReviewForm != null && !_fallbackReviewForm.IsDisposed)
                {
                    _fallbackReviewForm.Close();
                    _fallbackReviewForm.Dispose();
                }
            }
            catch { }
            _ctpFactory = null;
            _wordApp = null;
        }



        public void OnAddInsUpdate(ref Array custom) { }

        /// <summary>
        /// Runs once the host has finished starting. Any exception from starting the update check
        /// is swallowed so it cannot break the host's startup.
        /// </summary>
        public void OnStartupComplete(ref Array custom)
        {
            try { AutoUpdateService.CheckInBackgroundIfDue((dynamic)_wordApp); } catch { }
        }

        public void OnBeginShutdown(ref Array custom) { }

        /// <summary>
        /// Returns the same ribbon markup whatever RibbonID the host asks for.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            return RibbonXml.GetXml();
        }


        /// <summary>
        /// The host hands over the factory used to create custom task panes. It is stored for
        /// ToggleOrShowReviewPane.
        /// </summary>
        public void CTPFactoryAvailable(ICTPFactory CTPFactoryInst)
        {
            _ctpFactory = CTPFactoryInst;
        }

        public void OnRibbonLoad(object ribbonUI)
        {
            _ribbon = ribbonUI;
        }

        // ============================================================
        // Ribbon icon callback
        // ============================================================
        public object GetRibbonImage(object control)
        {
            // Image callback for ribbon controls. The control's Id picks a bitmap from
            // RibbonIconFactory, which is converted to a picture object the ribbon can display. It
            // returns null when the Id has no bitmap or any step throws, which leaves the control
            // without a custom image.
            try
            {
                string id = (string)((dynamic)control).Id;
                Bitmap bitmap = RibbonIconFactory.GetIconBitmap(id);
                if (bitmap != null)
                {
                    return RibbonIconConverter.ToPictureDisp(bitmap);
                }
            }
            catch { }
            return null;
        }


        /// <summary>
        /// Maps ten ribbon button Ids to embedded resource names. The ordinal comparer means an Id
        /// must match exactly, including case; btnCheckUpdate maps to a resource named differently
        /// from its Id.
        /// </summary>
        private static readonly Dictionary<string, string> IconResourceMap = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "btnSmartRestructure", "Icon_SmartRestructure" },
            { "btnNumberToWords", "Icon_NumberToWords" },
            { "btnCrossCheck", "Icon_CrossCheck" },
            { "btnFormatTables", "Icon_FormatTables" },
            { "btnLegalBasis", "Icon_LegalBasis" },
            { "btnCompareDrafts", "Icon_CompareDrafts" },
            { "btnReleasePackage", "Icon_ReleasePackage" },
            { "btnInsertToc", "Icon_InsertToc" },
            { "btnBatchFolder", "Icon_BatchFolder" },
            { "btnCheckUpdate", "Icon_AutoUpdate" }
        };

        /// <summary>
        /// Reads an image from the assembly's manifest resources and redraws it onto a transparent
        /// size-by-size 32-bit ARGB bitmap with bicubic resampling. A source of any dimensions is
        /// therefore stretched to a square without keeping its aspect ratio. A missing resource
        /// (null stream) or any decoding error falls through to the hand-drawn icon instead of
        /// returning null.
        /// </summary>
        private static Bitmap LoadEmbeddedIcon(string resourceName, int size)
        {
            try
            {
                System.Reflection.Assembly assembly = typeof(Connect).Assembly;
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        using (Image img = Image.FromStream(stream))
                        {
                            // The scaled copy outlives the disposed source image and stream, and
                            // it is returned to the caller, who then owns it.
                            Bitmap scaled = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            using (Graphics g = Graphics.FromImage(scaled))
                            {
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                g.Clear(Color.Transparent);
                                g.DrawImage(img, 0, 0, size, size);
                            }
                            return scaled;
                        }
                    }
                }
            }
            catch { }
            return CreateDeleteBlankPageIcon();
        }

        /// <summary>
        /// Draws a 32x32 fallback icon from fixed coordinates. It shows a light page whose
        /// top-right corner is cut from (20,3) to (25,8), two short red text lines, and a thick
        /// round-capped red X. The X spans 16 to 27 horizontally and 17 to 28 vertically, so it
        /// overlaps the page's lower-right edge.
        /// </summary>
        private static Bitmap CreateDeleteBlankPageIcon()
        {
            Bitmap bmp = new Bitmap(32, 32);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);

                Point[] pagePoints = new Point[]
                {
                    new Point(5, 3), new Point(20, 3), new Point(25, 8),
                    new Point(25, 27), new Point(5, 27)
                };
                using (SolidBrush pageBrush = new SolidBrush(Color.FromArgb(248, 250, 252)))
                {
                    g.FillPolygon(pageBrush, pagePoints);
                }
                using (Pen borderPen = new Pen(Color.FromArgb(30, 41, 59), 1.8f))
                {
                    g.DrawPolygon(borderPen, pagePoints);
                    // These two lines draw the fold's inner edges, straight down from the start of
                    // the cut and then across, forming the turned-down corner.
                    g.DrawLine(borderPen, 20, 3, 20, 8);
                    g.DrawLine(borderPen, 20, 8, 25, 8);
                }

                using (Pen linePen = new Pen(Color.FromArgb(220, 38, 38), 1.8f))
                {
                    g.DrawLine(linePen, 9, 10, 12, 10);
                    g.DrawLine(linePen, 9, 14, 14, 14);
                }

                using (Pen xPen = new Pen(Color.FromArgb(220, 38, 38), 2.8f))
                {
                    xPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    xPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    g.DrawLine(xPen, 16, 17, 27, 28);
                    g.DrawLine(xPen, 27, 17, 16, 28);
                }
            }
            return bmp;
        }
        /// <summary>
        /// Single callback for every ribbon button, and its order matters. It reloads the
        /// configuration, runs the license gate, then the no-document gate, then handles the
        /// template prefix, and only then switches on the exact Id. Any exception from an engine,
        /// service or form is caught at the end and shown as an error dialog instead of reaching
        /// Word.
        /// </summary>
        public void OnRibbonAction(object control)
        {
            try
            {
                // There is nothing to act on once disconnect has cleared the application, or when
                // no control is passed.
                if (_wordApp == null || control == null)
                {
                    return;
                }

                // Each action works with a freshly loaded configuration instead of the instance
                // from connect time. SetActiveStandard and the forms below then change this new
                // instance.
                _config = AddInConfig.Load();

                string id = ((dynamic)control).Id;

                // Chặn thao tác đang chạy nếu vi phạm bất kỳ ràng buộc phần mềm nào
                string checkMsg;
                // The license gate exempts the settings, about, license and update buttons, so
                // those stay reachable without a valid license. On failure the user may open
                // LicenseForm. The license is checked once more after that, and the action
                // continues only if the second check passes, whether or not the dialog was opened.
                if (id != "btnSettings" && id != "btnAbout" && id != "btnLicense" && id != "btnCheckUpdate" && !LicenseService.EnsureOnlineLicenseValid(out checkMsg))
                {
                    DialogResult res = MessageBox.Show((string.IsNullOrEmpty(checkMsg) ? "Phần mềm Chuẩn hóa VB chưa được kích hoạt bản quyền trên máy tính này." : checkMsg) + "\n\nBạn có muốn mở cửa sổ Quản lý Bản quyền để kiểm tra hoặc kích hoạt lại không?",
                        "Quản lý Bản quyền", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (res == DialogResult.Yes)
                    {
                        using (LicenseForm lf = new LicenseForm())
                        {
                            lf.ShowDialog();
                        }
                    }
                    // Dừng chạy tiếp menu Chuẩn hóa nếu vẫn chưa hợp lệ
                    if (!LicenseService.EnsureOnlineLicenseValid(out checkMsg)) return;
                }

                // Chặn thao tác nếu chưa có tài liệu
                if ((int)((dynamic)_wordApp).Documents.Count == 0)
                {
                    // With no document open, only buttons that don't need one are allowed:
                    // settings, about, license, update, batch folder, draft comparison, both
                    // template libraries, any Id starting with btnStd, and any btnTpl_ template.
                    // Every other Id shows a notice and stops. Because this runs after the license
                    // gate, an unlicensed user sees the license prompt first.
                    if (id != "btnSettings" && id != "btnAbout" && id != "btnLicense" && id != "btnCheckUpdate" && id != "btnBatchFolder" && id != "btnCompareDrafts" && id != "btnOpenStdLibrary" && id != "btnOpenMyLibrary" && !id.StartsWith("btnStd", StringComparison.Ordinal) && !id.StartsWith("btnTpl_", StringComparison.Ordinal))
                    {
                        MessageBox.Show(
                            "Vui lòng mở hoặc tạo một tài liệu Word trước khi thực hiện thao tác.",
                            "Chuẩn hóa VB", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                // Template buttons are handled by prefix before the switch, and the rest of the Id
                // is the kind code: an Id of btnTpl_X passes X to DocumentTemplates. An Id that
                // matches no case below falls through the switch and does nothing.
                if (id.StartsWith("btnTpl_", StringComparison.Ordinal))
                {
                    string kindCode = id.Substring("btnTpl_".Length);
                    DocumentTemplates.OpenAttachedTemplate(_wordApp, kindCode);
                    RefreshVisiblePane();
                    return;
                }

                switch (id)
                {
                    // ---- Workflow ----
                    case "btnSmartRestructure":
                        {
                            // Runs the combined restructure-and-format pass, then shows the
                            // summary text built by the returned report.
                            var report = SmartRestructureEngine.RestructureAndFormatAll(_wordApp, _config);
                            RefreshVisiblePane();
                            MessageBox.Show(
                                report.BuildUserSummaryMessage(),
                                "Hoàn tất Chuẩn hóa 1-Click – Chuẩn hóa VB",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                            break;
                        }

                    // ---- Quy chuẩn văn bản ----
                    case "btnStdPRIRENIA0":
                        // Each standard button maps to one DocumentStandardType. SetActiveStandard
                        // then overwrites the margins and body font size with that standard's
                        // defaults.
                        SetActiveStandard(DocumentStandardType.PRIRENIA0_HanhChinh);
                        break;
                    case "btnStdHD05":
                        SetActiveStandard(DocumentStandardType.HD05_Dang);
                        break;
                    case "btnStdTT68":
                        SetActiveStandard(DocumentStandardType.TT68_QuanDoi);
                        break;
                    case "btnStdHD29":
                        SetActiveStandard(DocumentStandardType.HD29_Doan);
                        break;
                    case "btnStdCV5512":
                        SetActiveStandard(DocumentStandardType.CV5512_GiaoAn);
                        break;
                    case "btnStdCAND":
                        SetActiveStandard(DocumentStandardType.TT26_CAND);
                        break;
                    case "btnStdQD933":
                        SetActiveStandard(DocumentStandardType.QD933_CongDoan);
                        break;

                        // ---- AI ----
                    case "btnReviewPanel":
                        // The review panel button toggles: it selects tab 0, and a click while the
                        // pane is visible hides it. The AI review button below always shows the
                        // pane on tab 2 and never hides it.
                        ToggleOrShowReviewPane(0, true);
                        break;
                    case "btnAiReview":
                        ToggleOrShowReviewPane(2, false);
                        break;
                    case "btnDiffPreview":
                        ShowDiffPreview();
                        break;

                    // ---- Format ----
                    case "btnFixAll":
                        // Each engine call that edits the document is followed by
                        // RefreshVisiblePane so the open review UI is rebound before the
                        // confirmation appears.
                        WordFormatterEngine.FormatAll(_wordApp, _config);
                        RefreshVisiblePane();
                        MessageBox.Show(
                            "Đã chuẩn hóa toàn bộ thể thức và chính tả theo Nghị định 30/2020/NĐ-CP.",
                            "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case "btnAddComments":
                        {
                            // Audits first, then turns the report's findings into Word comments
                            // and shows the count returned as the number added. The pane is not
                            // refreshed in this case.
                            var report = WordFormatterEngine.AuditDocument(_wordApp, _config);
                            int c = WordFormatterEngine.AddAuditCommentsToWord(_wordApp, report.Findings);
                            MessageBox.Show($"Đã gắn {c} ghi chú (Comments) tại các vị trí lỗi.",
                                "Comments", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                    case "btnClearComments":
                        // Clears comments and highlights together, undoing the results of both
                        // btnAddComments and btnHighlightErrors.
                        WordFormatterEngine.ClearAllComments(_wordApp);
                        WordFormatterEngine.ClearHighlightsInWord(_wordApp);
                        RefreshVisiblePane();
                        break;
                    case "btnPageMargin":
                        WordFormatterEngine.FormatPageAndMargins(_wordApp, _config);
                        RefreshVisiblePane();
                        MessageBox.Show("Đã chuẩn hóa khổ giấy A4 và định lề chuẩn Nghị định 30/2020/NĐ-CP.",
                            "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case "btnFontPara":
                        WordFormatterEngine.FormatFontsAndParagraphs(_wordApp, _config);
                        RefreshVisiblePane();
                        MessageBox.Show("Đã chuẩn hóa phông chữ Times New Roman, cỡ chữ, Nơi nhận & giãn đoạn chuẩn NĐ 30.",
                            "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case "btnPageNumber":
                        WordFormatterEngine.ApplyStandardPageNumbering(_wordApp, _config);
                        RefreshVisiblePane();
                        MessageBox.Show("Đã đánh số trang ở giữa lề trên (Header) và ẩn ở trang đầu tiên.",
                            "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case "btnLandscapeTable":
                        // The boolean result selects the message, and false means no table was
                        // found to rotate.
                        if (WordFormatterEngine.ConvertSelectedTableToLandscape(_wordApp, _config))
                        {
                            RefreshVisiblePane();
                            MessageBox.Show("Đã tách Section và xoay trang ngang A4 cho bảng biểu theo Phụ lục I NĐ 30.",
                                "Trang ngang", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show("Không tìm thấy bảng nội dung nào (hãy đặt con trỏ vào bảng cần xoay ngang).",
                                "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        break;
                    case "btnAppendix":
                        WordFormatterEngine.InsertAppendixSection(_wordApp, _config, "Phụ lục I");
                        RefreshVisiblePane();
                        break;

                    // ---- Văn mẫu ----
                    case "btnOpenStdLibrary":
                        // The third argument selects which library the form opens: 0 here, 1 for
                        // btnOpenMyLibrary below. The pane is refreshed only when the form closes
                        // with OK.
                        using (var libForm = new TemplateLibraryForm(_wordApp, _config, 0))
                        {
                            if (libForm.ShowDialog() == DialogResult.OK) RefreshVisiblePane();
                        }
                        break;
                    case "btnOpenMyLibrary":
                        using (var libForm = new TemplateLibraryForm(_wordApp, _config, 1))
                        {
                            if (libForm.ShowDialog() == DialogResult.OK) RefreshVisiblePane();
                        }
                        break;

                    case "btnStampHoaToc":
                        // Every stamp button inserts one StampKind through the same service call,
                        // with no refresh or message afterwards.
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.HoaToc, _config);
                        break;
                    case "btnStampThuongKhan":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.ThuongKhan, _config);
                        break;
                    case "btnStampKhan":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.Khan, _config);
                        break;
                    case "btnStampMat":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.Mat, _config);
                        break;
                    case "btnStampToiMat":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.ToiMat, _config);
                        break;
                    case "btnStampTuyetMat":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.TuyetMat, _config);
                        break;
                    case "btnStampNoiBo":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.LuuHanhNoiBo, _config);
                        break;
                    case "btnStampTraLai":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.XemXongTraLai, _config);
                        break;
                    case "btnStampSaoY":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.SaoY, _config);
                        break;

                    case "btnStampSaoLuc":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.SaoLuc, _config);
                        break;
                    case "btnStampTrichSao":
                        TemplateLibraryService.InsertStampOrCopyMark(_wordApp, StampKind.TrichSao, _config);
                        break;

                    case "btnConvertLegacy":
                        // Case labels without braces share the switch's scope, so these locals
                        // need names distinct from other unbraced cases. Braced cases such as
                        // btnAddComments can reuse names like report and c.
                        int convertedCount = WordFormatterEngine.ConvertLegacyFonts(_wordApp);
                        RefreshVisiblePane();
                        MessageBox.Show($"Đã chuyển mã TCVN3/VNI sang Unicode Times New Roman trên {convertedCount} đoạn/cụm từ.",
                            "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;

                    case "btnDeleteBlankPages":
                        int deletedPages = WordFormatterEngine.DeleteBlankPages(_wordApp);
                        RefreshVisiblePane();
                        // A zero count still gets its own message, since the engine may have
                        // tidied trailing breaks or empty lines without removing a page.
                        MessageBox.Show(deletedPages > 0
                                ? $"Đã xóa {deletedPages} trang trắng dư thừa."
                                : "Đã dọn dẹp ngắt trang/dòng trống cuối tài liệu (không có trang trắng nào).",
                            "Xóa trang trắng", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;

                    case "btnCopyFormat":
                        using (var cf = new CopyFormatForm(_wordApp))
                        {
                            if (cf.ShowDialog() == DialogResult.OK) RefreshVisiblePane();
                        }
                        break;

                    case "btnRemoveExtraSpaces":
                        int removedSpaces = WordFormatterEngine.RemoveExtraSpaces(_wordApp);
                        RefreshVisiblePane();
                        MessageBox.Show($"Đã xử lý {removedSpaces} vị trí khoảng cách thừa.",
                            "Xóa khoảng cách thừa", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;

                    case "btnNumberToWords":
                        string w, m;
                        // On success the result is already in the document and only the pane is
                        // refreshed. On failure the out message m explains why and is shown.
                        if (WordFormatterEngine.InsertMoneyInWordsForSelection(_wordApp, out w, out m))
                        {
                            RefreshVisiblePane();
                        }
                        else
                        {
                            MessageBox.Show(m, "Đọc số thành tiền", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        break;

                    case "btnQuocHieu":
                        WordFormatterEngine.InsertStandardHeaderBlock(_wordApp, _config);
                        RefreshVisiblePane();
                        break;

                    case "btnHighlightErrors":
                        {
                            // Runs the same audit as btnAddComments, but highlights the findings
                            // instead of commenting them, and reports the count returned.
                            var report = WordFormatterEngine.AuditDocument(_wordApp, _config);
                            int c = WordFormatterEngine.HighlightFindingsInWord(_wordApp, report.Findings);
                            MessageBox.Show($"Đã tô màu vàng {c} vị trí lỗi trong tài liệu.",
                                "Tô màu lỗi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }

                    case "btnClearHighlight":
                        WordFormatterEngine.ClearHighlightsInWord(_wordApp);
                        break;

                    case "btnCrossCheck":
                        {
                            // For the modal tool forms here and below, the pane is refreshed after
                            // they close, whatever the dialog result.
                            using(var crossForm = new CrossCheckForm(_wordApp))
                            {
                                crossForm.ShowDialog();
                            }
                            RefreshVisiblePane();
                            break;
                        }

                    case "btnFormatTables":
                        {
                            int tableCount = WordFormatterEngine.FormatAdministrativeTables(_wordApp, _config);
                            RefreshVisiblePane();
                            MessageBox.Show(tableCount > 0
                                ? $"Đã chuẩn hóa {tableCount} bảng biểu nội dung theo quy chuẩn hành chính NĐ 30 (khớp A4, viền 0.5pt, lặp tiêu đề, chống cắt dòng & căn cột thông minh)."
                                : "Không tìm thấy bảng nội dung nào cần chuẩn hóa trong tài liệu.",
                                "Chuẩn hóa Bảng biểu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }

                    case "btnLegalBasis":
                        {
                            using(var legalForm = new LegalBasisForm(_wordApp, _config))
                            {
                                legalForm.ShowDialog();
                            }
                            RefreshVisiblePane();
                            break;
                        }

                    case "btnCompareDrafts":
                        {
                            using(var cmpForm = new DraftCompareForm(_wordApp))
                            {
                                cmpForm.ShowDialog();
                            }
                            RefreshVisiblePane();
                            break;
                        }

                    case "btnReleasePackage":
                        {
                            using(var pkgForm = new ReleasePackageForm(_wordApp))
                            {
                                pkgForm.ShowDialog();
                            }
                            RefreshVisiblePane();
                            break;
                        }

                    case "btnInsertToc":
                        {
                            int tocPages;
                            string tocMsg;
                            // On success the message gets an extra line about updating page
                            // numbers and undoing. On failure tocMsg is shown alone.
                            if (TableOfContentsService.BuildOrUpdateTableOfContents(_wordApp, _config, out tocPages, out tocMsg))
                            {
                                RefreshVisiblePane();
                                MessageBox.Show(tocMsg + "\n(Bấm F9 để cập nhật lại số trang khi biên tập thêm, hoặc Ctrl+Z để hoàn tác)", "Mục lục tự động (1-Click)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                            {
                                MessageBox.Show(tocMsg, "Mục lục tự động", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            break;
                        }

                    case "btnBatchFolder":
                        {
                            using(var batchForm = new BatchFolderForm(_wordApp, _config))
                            {
                                batchForm.ShowDialog();
                            }
                            RefreshVisiblePane();
                            break;
                        }

                    case "btnCheckUpdate":
                        // Opens the update dialog directly with null as its second argument. This
                        // button is exempt from both gates above.
                        using (var updateForm = new UpdateNotificationForm(_wordApp, null))
                        {
                            updateForm.ShowDialog();
                        }
                        break;

                    case "btnSettings":
                        // Opens SettingsForm on tab 0 and refreshes only on OK. btnAbout reuses
                        // the same form on tab 3.
                        using (var settingsForm = new SettingsForm(_config, 0))
                        {
                            if (settingsForm.ShowDialog() == DialogResult.OK)
                            {
                                RefreshVisiblePane();
                            }
                        }
                        break;

                    case "btnLicense":
                        using (var licForm = new LicenseForm())
                        {
                            licForm.ShowDialog();
                        }
                        break;

                    case "btnAbout":
                        using (var aboutForm = new SettingsForm(_config, 3))
                        {
                            aboutForm.ShowDialog();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches failures from every branch, including late-bound COM calls, and shows
                // the exception message in an error dialog.
                MessageBox.Show("Có lỗi xảy ra khi xử lý tài liệu:\n" + ex.Message,
                    "Lỗi Chuẩn hóa VB", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Thiết lập quy chuẩn văn bản đang dùng và áp lề/cỡ chữ mặc định của quy chuẩn đó.
        /// </summary>
        private void SetActiveStandard(DocumentStandardType std)
        {
            // Overwrites the current margins and body font size with the chosen standard's
            // defaults before saving, so values set earlier by hand are replaced on every switch,
            // even when the same standard is chosen again.
            _config.ActiveStandard = std;
            StandardSpec spec = DocumentStandards.GetSpec(std);
            _config.MarginTopMm = spec.DefaultMarginTopMm;
            _config.MarginBottomMm = spec.DefaultMarginBottomMm;
            _config.MarginLeftMm = spec.DefaultMarginLeftMm;
            _config.MarginRightMm = spec.DefaultMarginRightMm;
            _config.BodyFontSizePt = spec.DefaultBodyFontSizePt;
            _config.Save();
            RefreshVisiblePane();
            MessageBox.Show("Đã chuyển sang quy chuẩn: " + spec.DisplayName,
                "Quy chuẩn văn bản", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Inserts a full template of the given kind into the document, then refreshes the pane.
        /// </summary>
        private void InsertTemplateAndRefresh(TemplateKind kind)
        {
            WordFormatterEngine.InsertFullTemplate(_wordApp, kind, _config);
            RefreshVisiblePane();
        }

        /// <summary>
        /// Builds the spelling, punctuation and capitalisation changes as a preview list, and an
        /// empty list ends with a notice. Only when the preview is confirmed with OK is the same
        /// list passed to ApplyDiffPreviewItems, whose returned count is reported.
        /// </summary>
        private void ShowDiffPreview()
        {
            var items = WordFormatterEngine.BuildSpellingDiffPreview(_wordApp, _config);
            if (items.Count == 0)
            {
                MessageBox.Show("Không phát hiện lỗi chính tả, dấu câu hoặc viết hoa cần sửa tự động.",
                    "Kết quả", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var preview = new DiffPreviewForm(items))
            {
                if (preview.ShowDialog() == DialogResult.OK)
                {
                    int count = WordFormatterEngine.ApplyDiffPreviewItems(_wordApp, items);
                    RefreshVisiblePane();
                    MessageBox.Show($"Đã áp dụng sửa chính tả/viết hoa trên {count} đoạn văn bản.",
                        "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Shows the review UI for the active window. It prefers a custom task pane and falls back
        /// to the floating ReviewForm when the factory is missing or any step of the pane path
        /// throws. With allowToggleHide true a visible pane is hidden; otherwise the pane is
        /// rebound to the current application and settings, switched to tabIndex and shown.
        /// </summary>
        private void ToggleOrShowReviewPane(int tabIndex, bool allowToggleHide)
        {
            if (_ctpFactory != null)
            {
                try
                {
                    object activeWin = ((dynamic)_wordApp).ActiveWindow;
                    int hwnd = 0;
                    // If Hwnd can't be read the key stays 0, so every window without a readable
                    // handle maps to the same pane entry.
                    try { hwnd = (int)((dynamic)activeWin).Hwnd; } catch { }

                    object taskPaneObj = null;
                    // A stored pane whose window has gone away throws when touched. The catch
                    // drops that entry, and control falls through to create a new pane for this
                    // window.
                    if (_taskPanesByWindow.TryGetValue(hwnd, out taskPaneObj))
                    {
                        try
                        {
                            bool visible = (bool)((dynamic)taskPaneObj).Visible;
                            if (allowToggleHide && visible)
                            {
                                ((dynamic)taskPaneObj).Visible = false;
                            }
                            else
                            {
                                var host = ((dynamic)taskPaneObj).ContentControl as TaskPaneHost;
                                if (host != null) { host.BindContext(_wordApp, _config); host.InnerControl.SelectTab(tabIndex); }
                                ((dynamic)taskPaneObj).Visible = true;
                            }
                            return;
                        }
                        catch
                        {
                            _taskPanesByWindow.Remove(hwnd);
                        }
                    }

                    // Creates the pane hosting the control registered under this ProgId, titled
                    // for the add-in and attached to the active window. The pane is then docked
                    // and given a fixed width.
                    taskPaneObj = ((dynamic)_ctpFactory).CreateCTP("WordPRIRENIA0AddIn.TaskPaneHost", "Chuẩn hóa VB", activeWin);
                    ((dynamic)taskPaneObj).DockPosition = 2;
                    ((dynamic)taskPaneObj).Width = 435;

                    // ContentControl is cast with as, so a host of another type is skipped. The
                    // pane still appears, just without context binding or tab selection.
                    var hostObj = ((dynamic)taskPaneObj).ContentControl as TaskPaneHost;
                    if (hostObj != null) { hostObj.BindContext(_wordApp, _config); hostObj.InnerControl.SelectTab(tabIndex); }

                    ((dynamic)taskPaneObj).Visible = true;
                    // The pane is stored only after it has been made visible. A failure partway
                    // through creation therefore leaves no entry, and the fallback form is used
                    // instead.
                    _taskPanesByWindow[hwnd] = taskPaneObj;
                    return;
                }
                catch { }
            }

            // On the fallback path an open form is reinitialised, switched to tabIndex and brought
            // forward rather than duplicated. A new form is created only when none exists or the
            // previous one was disposed. allowToggleHide has no effect here.
            if (_fallbackReviewForm != null && !_fallbackReviewForm.IsDisposed)
            {
                _fallbackReviewForm.ControlPanel.InitializeContext(_wordApp, _config);
                _fallbackReviewForm.ControlPanel.SelectTab(tabIndex);
                _fallbackReviewForm.BringToFront();
                _fallbackReviewForm.Focus();
                return;
            }

            // The constructor receives the application and settings, so only the tab is set before
            // the modeless Show.
            _fallbackReviewForm = new ReviewForm(_wordApp, _config);
            _fallbackReviewForm.ControlPanel.SelectTab(tabIndex);
            _fallbackReviewForm.Show();
        }

        /// <summary>
        /// Re-syncs the open review UI after an action. The active window's pane is rebound only if
        /// it exists and is visible, and then the fallback form, if open, is reinitialised. The two
        /// try blocks are separate so a failure reading Word's windows still lets the fallback form
        /// update.
        /// </summary>
        private void RefreshVisiblePane()
        {
            try
            {
                // With no documents open there is no active window to look up, so the pane step is
                // skipped.
                bool hasDocs = _wordApp != null && (int)((dynamic)_wordApp).Documents.Count > 0;
                if (hasDocs)
                {
                    int hwnd = 0;
                    try
                    {
                        object win = ((dynamic)_wordApp).ActiveWindow;
                        hwnd = (int)((dynamic)win).Hwnd;
                    }
                    catch { }

                    object taskPaneObj;
                    if (_taskPanesByWindow.TryGetValue(hwnd, out taskPaneObj))
                    {
                        // Hidden panes are left alone, and they are rebound when
                        // ToggleOrShowReviewPane shows them again.
                        if ((bool)((dynamic)taskPaneObj).Visible)
                        {
                            var host = ((dynamic)taskPaneObj).ContentControl as TaskPaneHost;
                            if (host != null) { host.BindContext(_wordApp, _config); }
                        }
                    }
                }
            }
            catch { }
            try
            {
                if (_fallbackReviewForm != null && !_fallbackReviewForm.IsDisposed)
                {
                    _fallbackReviewForm.ControlPanel.InitializeContext(_wordApp, _config);
                }
            }
            catch { }
        }
    }
}

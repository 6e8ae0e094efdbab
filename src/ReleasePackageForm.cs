/*
 * Collects the user's release choices and hands them to ReleasePackageService in two steps:
 * SanitizeActiveDocument with the five cleanup flags, then ExportReleaseFiles with the folder,
 * base name and format flags. The constructor builds the controls first and only then fills the
 * name and folder fields from the active document. The Word application is kept untyped and
 * reached through late binding. A run that throws shows an error box and leaves the form open for
 * another try; a successful run shows the cleanup counts and the written paths before closing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Front end of ReleasePackageService: cleans hidden data from the active document, then
    /// exports .docx/.pdf under the archive name of Phụ lục IV into the chosen folder.
    /// Closes with DialogResult.OK after the files were written.
    /// </summary>
    public class ReleasePackageForm : Form
    {
        /// <summary>
        /// Word's Application object, held untyped; this file reads it only through dynamic calls
        /// or passes it on to ReleasePackageService.
        /// </summary>
        private readonly object _wordApp;

        /// <summary>
        /// Cleanup options whose Checked values are passed positionally to SanitizeActiveDocument,
        /// so the argument order in RunPackage must keep matching these meanings.
        /// </summary>
        private CheckBox _chkComments;
        private CheckBox _chkRevisions;
        private CheckBox _chkHighlights;
        private CheckBox _chkMetadata;
        private CheckBox _chkMergeBreaks;
        /// <summary>
        /// Base name for the exported files; RunPackage passes it untrimmed, unlike the folder
        /// text.
        /// </summary>
        private TextBox _txtBaseName;
        private TextBox _txtFolder;
        /// <summary>
        /// Format choices; RunPackage refuses to start when both are unchecked.
        /// </summary>
        private CheckBox _chkDocx;
        private CheckBox _chkPdf;

        public ReleasePackageForm(object wordApp)
        {
            _wordApp = wordApp;
            InitializeUi();
            // Both fields are filled here, after InitializeUi, because the text boxes exist only
            // once it has run.
            _txtBaseName.Text = ReleasePackageService.SuggestArchiveBaseNameFromActiveDoc(_wordApp);
            _txtFolder.Text = GetDefaultOutputFolder();
        }

        private void InitializeUi()
        {
            Text = "Đóng gói Phát hành – Dọn dữ liệu ẩn & Xuất .docx/.pdf";
            Size = new Size(720, 470);
            MinimumSize = new Size(660, 450);
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9.2f);
            BackColor = Color.FromArgb(248, 250, 252);

            // The four cleanups of hidden data start checked, while merging broken lines starts
            // unchecked.
            var grpClean = new GroupBox { Text = "1. Dọn sạch dữ liệu ẩn trước khi phát hành", Dock = DockStyle.Top, Height = 160, BackColor = Color.White };
            _chkComments = new CheckBox { Text = "Xóa toàn bộ ghi chú (Comments)", Location = new Point(16, 26), AutoSize = true, Checked = true };
            _chkRevisions = new CheckBox { Text = "Chấp nhận mọi sửa đổi (Track Changes) và tắt theo dõi", Location = new Point(16, 52), AutoSize = true, Checked = true };
            _chkHighlights = new CheckBox { Text = "Xóa tô sáng (Highlight)", Location = new Point(16, 78), AutoSize = true, Checked = true };
            _chkMetadata = new CheckBox { Text = "Xóa thông tin ẩn: Tác giả, Công ty, Người quản lý, Từ khóa...", Location = new Point(16, 104), AutoSize = true, Checked = true };
            _chkMergeBreaks = new CheckBox { Text = "Nối các dòng bị ngắt giữa câu (văn bản chép từ PDF)", Location = new Point(16, 130), AutoSize = true };
            grpClean.Controls.AddRange(new Control[] { _chkComments, _chkRevisions, _chkHighlights, _chkMetadata, _chkMergeBreaks });

            // Containers with right-anchored children start at the client width, so docking does not push them off.
            var grpExport = new GroupBox { Text = "2. Tên tệp lưu trữ (Phụ lục IV) & thư mục xuất", Dock = DockStyle.Fill, Width = ClientSize.Width, BackColor = Color.White };
            grpExport.Controls.Add(new Label { Text = "Tên tệp:", Location = new Point(16, 30), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold) });
            _txtBaseName = new TextBox { Location = new Point(120, 27), Width = 440, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var btnSuggest = new Button { Text = "Gợi ý lại", Location = new Point(570, 25), Size = new Size(100, 27), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            // Asks the service again and overwrites whatever the user has typed.
            btnSuggest.Click += (s, e) => _txtBaseName.Text = ReleasePackageService.SuggestArchiveBaseNameFromActiveDoc(_wordApp);

            grpExport.Controls.Add(new Label { Text = "Thư mục xuất:", Location = new Point(16, 66), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold) });
            _txtFolder = new TextBox { Location = new Point(120, 63), Width = 440, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var btnFolder = new Button { Text = "Chọn...", Location = new Point(570, 61), Size = new Size(100, 27), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btnFolder.Click += (s, e) =>
            {
                using (var dlg = new FolderBrowserDialog())
                {
                    // Browsing starts at the current folder text; cancelling the dialog leaves the
                    // field unchanged.
                    dlg.SelectedPath = _txtFolder.Text;
                    if (dlg.ShowDialog(this) == DialogResult.OK) _txtFolder.Text = dlg.SelectedPath;
                }
            };
            _chkDocx = new CheckBox { Text = "Xuất bản Word (.docx)", Location = new Point(120, 100), AutoSize = true, Checked = true };
            _chkPdf = new CheckBox { Text = "Xuất bản PDF/A (.pdf) để ký số", Location = new Point(320, 100), AutoSize = true, Checked = true };
            grpExport.Controls.AddRange(new Control[] { _txtBaseName, btnSuggest, _txtFolder, btnFolder, _chkDocx, _chkPdf });

            var pnlButtons = new Panel { Dock = DockStyle.Bottom, Width = ClientSize.Width, Height = 50 };
            var btnRun = new Button { Text = "Dọn sạch & Xuất bản", Size = new Size(200, 32), Location = new Point(380, 9), Anchor = AnchorStyles.Top | AnchorStyles.Right, BackColor = Color.FromArgb(29, 78, 216), ForeColor = Color.White };
            btnRun.Click += (s, e) => RunPackage();
            // Its DialogResult closes the form as Cancel without any handler, and CancelButton
            // lets Esc do the same.
            var btnClose = new Button { Text = "Đóng", Size = new Size(100, 32), Location = new Point(590, 9), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            pnlButtons.Controls.AddRange(new Control[] { btnRun, btnClose });
            CancelButton = btnClose;

            // Add order matters for docking: WinForms lays out docked controls from the last added
            // to the first, so grpClean takes the top and pnlButtons the bottom before grpExport,
            // added first, fills the space left between them.
            Controls.Add(grpExport);
            Controls.Add(pnlButtons);
            Controls.Add(grpClean);
        }

        /// <summary>
        /// The folder of the active document when it was saved before, otherwise My Documents.
        /// </summary>
        private string GetDefaultOutputFolder()
        {
            try
            {
                // An unsaved document reports an empty Path, and with no document open this access
                // throws; both cases end in My Documents.
                dynamic app = _wordApp;
                string path = (string)app.ActiveDocument.Path;
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) return path;
            }
            catch { }
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        private void RunPackage()
        {
            // Both checks run before any cleanup, so an invalid choice never changes the document.
            if (!_chkDocx.Checked && !_chkPdf.Checked)
            {
                MessageBox.Show(this, "Vui lòng chọn ít nhất một định dạng xuất (.docx hoặc .pdf).", "Đóng gói phát hành", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The export refuses an empty folder, so it is asked for before anything is cleaned.
            if (string.IsNullOrWhiteSpace(_txtFolder.Text))
            {
                MessageBox.Show(this, "Vui lòng chọn thư mục lưu tệp phát hành.", "Đóng gói phát hành", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                // Cleanup edits the active document in place before export; if the export then
                // throws, the catch reports it, but the cleaned state remains and the form stays
                // open.
                SanitizeReport rep = ReleasePackageService.SanitizeActiveDocument(_wordApp,
                    _chkComments.Checked, _chkRevisions.Checked, _chkHighlights.Checked, _chkMetadata.Checked, _chkMergeBreaks.Checked);
                string docxPath, pdfPath;
                // BuildReportMessage prints a path line only for an out value that is not null.
                ReleasePackageService.ExportReleaseFiles(_wordApp, _txtFolder.Text.Trim(), _txtBaseName.Text,
                    _chkDocx.Checked, _chkPdf.Checked, out docxPath, out pdfPath);
                MessageBox.Show(this, BuildReportMessage(rep, docxPath, pdfPath), "Đóng gói phát hành", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Setting DialogResult before Close lets the caller of ShowDialog see OK.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Không thể đóng gói phát hành:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Counts are printed even when zero, while highlight removal is a flag shown only when
        /// true. For example, 3 comments removed and no highlights give the line "• Ghi chú đã xóa:
        /// 3" and no highlight line.
        /// </summary>
        private static string BuildReportMessage(SanitizeReport rep, string docxPath, string pdfPath)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Đã dọn sạch dữ liệu ẩn và xuất bản văn bản!");
            sb.AppendLine();
            sb.AppendFormat("• Ghi chú đã xóa: {0}\n", rep.CommentsRemoved);
            sb.AppendFormat("• Sửa đổi đã chấp nhận: {0}\n", rep.RevisionsAccepted);
            sb.AppendFormat("• Thông tin ẩn đã xóa: {0}\n", rep.PropertiesCleared);
            sb.AppendFormat("• Đoạn ngắt dòng đã nối: {0}\n", rep.LineBreaksMerged);
            if (rep.HighlightsCleared) sb.AppendLine("• Đã xóa tô sáng");
            sb.AppendLine();
            if (docxPath != null) sb.AppendLine("Word: " + docxPath);
            if (pdfPath != null) sb.AppendLine("PDF: " + pdfPath);
            return sb.ToString();
        }
    }
}

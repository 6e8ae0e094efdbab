using System;
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Front end of FormatCloneService: reads a format profile from another open document, a file
    /// or the active document, keeps it across sessions and applies it to the active document.
    /// Closes with DialogResult.OK only after the profile was applied.
    /// </summary>
    public class CopyFormatForm : Form
    {
        private readonly object _wordApp;
        private DocumentFormatProfile _profile;

        private RadioButton _radOpenDoc;
        private RadioButton _radFile;
        private RadioButton _radActive;
        private ComboBox _cboOpenDocs;
        private TextBox _txtFile;
        private TextBox _txtPreview;

        private CheckBox _chkPageSetup;
        private CheckBox _chkBody;
        private CheckBox _chkHeadings;
        private CheckBox _chkPageNumbers;
        private CheckBox _chkTables;
        private CheckBox _chkClearHighlight;
        private Button _btnApply;

        public CopyFormatForm(object wordApp)
        {
            _wordApp = wordApp;
            InitializeUi();
            // The profile saved last time is offered straight away, so a sample read in an
            // earlier session can be applied without reading it again.
            _profile = FormatCloneService.LoadSavedProfile();
            RefreshPreview();
        }

        private void InitializeUi()
        {
            Text = "Copy toàn bộ định dạng từ văn bản mẫu – Chuẩn hóa VB";
            Size = new Size(760, 600);
            MinimumSize = new Size(700, 560);
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9.2f);
            BackColor = Color.FromArgb(248, 250, 252);

            // Containers with right-anchored children start at the client width, so docking does not push them off.
            var grpSource = new GroupBox { Text = "1. Chọn văn bản mẫu", Dock = DockStyle.Top, Width = ClientSize.Width, Height = 150, BackColor = Color.White };
            _radOpenDoc = new RadioButton { Text = "Văn bản đang mở khác:", Location = new Point(16, 26), AutoSize = true, Checked = true };
            _cboOpenDocs = new ComboBox { Location = new Point(200, 24), Width = 520, DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            foreach (string name in FormatCloneService.ListOtherOpenDocumentNames(_wordApp)) _cboOpenDocs.Items.Add(name);
            if (_cboOpenDocs.Items.Count > 0) _cboOpenDocs.SelectedIndex = 0;
            else { _radOpenDoc.Enabled = _radOpenDoc.Checked = false; _cboOpenDocs.Enabled = false; }

            _radFile = new RadioButton { Text = "Tệp mẫu trên máy:", Location = new Point(16, 58), AutoSize = true, Checked = _cboOpenDocs.Items.Count == 0 };
            _txtFile = new TextBox { Location = new Point(200, 56), Width = 410, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var btnBrowse = new Button { Text = "Chọn tệp...", Location = new Point(620, 54), Size = new Size(100, 27), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btnBrowse.Click += (s, e) =>
            {
                using (var ofd = new OpenFileDialog { Title = "Chọn văn bản mẫu", Filter = "Văn bản Word (*.docx;*.doc)|*.docx;*.doc|Tất cả tệp (*.*)|*.*" })
                {
                    // Choosing a file also selects the file source, so the next read uses it
                    // without another click.
                    if (ofd.ShowDialog(this) == DialogResult.OK) { _txtFile.Text = ofd.FileName; _radFile.Checked = true; }
                }
            };
            _radActive = new RadioButton { Text = "Văn bản hiện tại (lưu làm mẫu để áp dụng cho văn bản khác)", Location = new Point(16, 90), AutoSize = true };

            var btnRead = new Button { Text = "Đọc định dạng mẫu", Location = new Point(16, 116), Size = new Size(170, 28), BackColor = Color.FromArgb(224, 242, 254) };
            btnRead.Click += (s, e) => ReadProfileFromSource();
            var btnReload = new Button { Text = "Nạp mẫu đã lưu", Location = new Point(196, 116), Size = new Size(150, 28) };
            btnReload.Click += (s, e) =>
            {
                // Replaces any sample read in this session with the stored one.
                _profile = FormatCloneService.LoadSavedProfile();
                RefreshPreview();
            };
            grpSource.Controls.AddRange(new Control[] { _radOpenDoc, _cboOpenDocs, _radFile, _txtFile, btnBrowse, _radActive, btnRead, btnReload });

            var grpPreview = new GroupBox { Text = "2. Định dạng của văn bản mẫu", Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(10) };
            _txtPreview = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.White };
            grpPreview.Controls.Add(_txtPreview);

            var grpOptions = new GroupBox { Text = "3. Phạm vi áp dụng", Dock = DockStyle.Bottom, Height = 110, BackColor = Color.White };
            _chkPageSetup = new CheckBox { Text = "Khổ giấy & lề trang", Location = new Point(16, 26), AutoSize = true, Checked = true };
            _chkBody = new CheckBox { Text = "Phông chữ & đoạn văn nội dung", Location = new Point(16, 52), AutoSize = true, Checked = true };
            _chkHeadings = new CheckBox { Text = "Tên loại, trích yếu, Chương/Mục/Điều, căn cứ", Location = new Point(16, 78), AutoSize = true, Checked = true };
            _chkPageNumbers = new CheckBox { Text = "Đánh số trang", Location = new Point(380, 26), AutoSize = true, Checked = true };
            _chkTables = new CheckBox { Text = "Bảng biểu", Location = new Point(380, 52), AutoSize = true, Checked = true };
            _chkClearHighlight = new CheckBox { Text = "Xóa tô sáng & nền màu", Location = new Point(380, 78), AutoSize = true, Checked = true };
            grpOptions.Controls.AddRange(new Control[] { _chkPageSetup, _chkBody, _chkHeadings, _chkPageNumbers, _chkTables, _chkClearHighlight });

            var pnlButtons = new Panel { Dock = DockStyle.Bottom, Width = ClientSize.Width, Height = 48 };
            _btnApply = new Button { Text = "Áp dụng vào văn bản hiện tại", Size = new Size(230, 32), Location = new Point(380, 8), Anchor = AnchorStyles.Top | AnchorStyles.Right, BackColor = Color.FromArgb(3, 105, 161), ForeColor = Color.White };
            _btnApply.Click += (s, e) => ApplyProfile();
            // The Cancel result closes the dialog without a handler. Through CancelButton, Escape
            // does the same.
            var btnClose = new Button { Text = "Đóng", Size = new Size(100, 32), Location = new Point(620, 8), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            pnlButtons.Controls.AddRange(new Control[] { _btnApply, btnClose });
            CancelButton = btnClose;

            // Fill is added first so the docked top and bottom panels take their space before it.
            Controls.Add(grpPreview);
            Controls.Add(grpOptions);
            Controls.Add(pnlButtons);
            Controls.Add(grpSource);
        }

        private void RefreshPreview()
        {
            _txtPreview.Text = _profile != null
                ? _profile.BuildPreviewSummary()
                : "Chưa có văn bản mẫu. Chọn nguồn mẫu rồi bấm \"Đọc định dạng mẫu\".";
            // Apply stays disabled until a profile exists. ApplyProfile checks for null as well.
            _btnApply.Enabled = _profile != null;
        }

        private void ReadProfileFromSource()
        {
            try
            {
                // The checked radio button picks the source. When neither the open-document nor
                // the file option is checked, the active document is read.
                if (_radOpenDoc.Checked)
                    _profile = FormatCloneService.ExtractProfileFromOpenDocumentByName(_wordApp, _cboOpenDocs.SelectedItem as string);
                else if (_radFile.Checked)
                    _profile = FormatCloneService.ExtractProfileFromFile(_wordApp, _txtFile.Text.Trim());
                else
                    _profile = FormatCloneService.ExtractProfileFromActiveDocument(_wordApp);
                // Reached only when extraction succeeded. A throwing read skips both the save and
                // the assignment, so _profile keeps the sample it had before. A successful read is
                // stored at once, which lets "Nạp mẫu đã lưu" and later sessions offer it.
                FormatCloneService.SaveProfile(_profile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Không đọc được định dạng mẫu:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs after success and after failure alike, so the preview and the Apply button
            // always follow the current _profile.
            RefreshPreview();
        }

        private FormatCloneOptions BuildOptions()
        {
            // Each checkbox maps to one option. All of them start checked, so by default every
            // part of the format is copied.
            return new FormatCloneOptions
            {
                ClonePageSetup = _chkPageSetup.Checked,
                CloneBodyFontAndParagraph = _chkBody.Checked,
                CloneHeadingStyles = _chkHeadings.Checked,
                ClonePageNumbering = _chkPageNumbers.Checked,
                CloneTables = _chkTables.Checked,
                ClearHighlightAndShading = _chkClearHighlight.Checked
            };
        }

        private void ApplyProfile()
        {
            if (_profile == null) return;
            try
            {
                FormatCloneResult result = FormatCloneService.ApplyProfileToActiveDocument(_wordApp, _profile, BuildOptions());
                MessageBox.Show(this, result.BuildSummaryMessage(_profile.SourceName), "Copy định dạng", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Reached only after the apply call returned. On an exception the form stays open
                // with its result unchanged, so the caller sees OK only after a completed apply.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Không thể áp dụng định dạng:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}

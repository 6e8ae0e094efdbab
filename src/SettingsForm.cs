/*
 * Provides a modal settings dialog with four tabs: document formatting limits, agency profiles, AI
 * connection and an information page. The constructor copies the configuration's profiles into a
 * working list, builds the controls, then loads values into them, and that order matters because
 * loading writes into controls that must already exist. Profile edits go to the cloned working
 * objects as the user types, and the shared config object only changes when Save or Export calls
 * SaveControlsToConfig, which copies every control back and persists. Import is the one path that
 * changes the config first and then reloads the whole dialog from it.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public class SettingsForm : Form
    {
        /// <summary>
        /// Configuration being edited; never null, because the constructor substitutes a fresh
        /// default instance when given null.
        /// </summary>
        private readonly AddInConfig _config;
        /// <summary>
        /// Requested starting tab; applied only when it is a valid index, so out-of-range values
        /// leave the first tab selected.
        /// </summary>
        private readonly int _initialTab;

        // Tab 1: Thể thức NĐ 30
        private TabControl _tabs;
        private NumericUpDown _numTop, _numBottom, _numLeft, _numRight;
        private NumericUpDown _numFontSize, _numPageNumSize, _numLineSpacing, _numSpaceAfter, _numIndent;
        private ComboBox _cmbToneStyle;

        // Tab 2: Hồ sơ Cơ quan
        private ListBox _lstProfiles;
        /// <summary>
        /// Clones of the config's profiles, kept index-aligned with the list box items so that add
        /// and delete can use the same index in both.
        /// </summary>
        private List<AgencyProfile> _workingProfiles;
        /// <summary>
        /// Profile whose fields the detail text boxes currently show; every TextChanged writes
        /// straight back into this object.
        /// </summary>
        private AgencyProfile _editingProfile;
        private TextBox _txtProfName, _txtParentAgency, _txtIssuingAgency, _txtShortCode, _txtPlaceName, _txtSignerTitle, _txtSignerName;
        /// <summary>
        /// Set while the detail boxes are being filled from a profile, so their TextChanged
        /// handlers do not write half-loaded values back.
        /// </summary>
        private bool _updatingProfileUi = false;

        // Tab 3: Cấu hình AI
        private ComboBox _cmbAiProvider;
        private TextBox _txtAiEndpoint, _txtAiModel, _txtAiKey;

        public SettingsForm(AddInConfig config, int initialTab = 0)
        {
            _config = config ?? new AddInConfig();
            _initialTab = initialTab;
            _workingProfiles = new List<AgencyProfile>();
            // Clones are edited instead of the config's own profiles, so closing without saving
            // leaves the stored profiles unchanged; with no stored profiles, the active profile's
            // clone ensures the list starts with one entry.
            if (_config.Profiles != null && _config.Profiles.Count > 0)
                foreach (var p in _config.Profiles) _workingProfiles.Add(p.Clone());
            else
                _workingProfiles.Add(_config.GetActiveProfile().Clone());
            // Controls must exist before LoadValues fills them.
            InitializeUi();
            LoadValues();
        }

        private void InitializeUi()
        {
            Text = "Cấu hình Chuẩn hóa VB – Nghị định 30/2020/NĐ-CP (v4.1)";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(590, 470);
            Font = new Font("Segoe UI", 9.5f);
            BackColor = Color.White;

            _tabs = new TabControl { Location = new Point(12, 12), Size = new Size(566, 400) };
            _tabs.TabPages.Add(BuildFormatTab());
            _tabs.TabPages.Add(BuildProfilesTab());
            _tabs.TabPages.Add(BuildAiTab());
            _tabs.TabPages.Add(BuildAboutTab());
            // An index outside 0 to 3 is ignored rather than allowed to throw.
            if (_initialTab >= 0 && _initialTab < _tabs.TabPages.Count)
                _tabs.SelectedIndex = _initialTab;
            Controls.Add(_tabs);

            // Footer Actions
            var btnReset = new Button { Text = "Mặc định NĐ 30", Location = new Point(12, 422), Size = new Size(124, 32) };
            // Resets only the formatting tab, by reading a freshly constructed default config;
            // profiles and AI fields keep their current values, and nothing is persisted until
            // Save.
            btnReset.Click += (s, e) => CopyFormatToControls(new AddInConfig());
            Controls.Add(btnReset);

            var btnExport = new Button { Text = "Xuất gói (.json)", Location = new Point(142, 422), Size = new Size(112, 32) };
            btnExport.Click += OnExportBundle;
            Controls.Add(btnExport);

            var btnImport = new Button { Text = "Nhập gói...", Location = new Point(260, 422), Size = new Size(92, 32) };
            btnImport.Click += OnImportBundle;
            Controls.Add(btnImport);

            var btnSave = new Button { Text = "Lưu cấu hình", Location = new Point(376, 422), Size = new Size(104, 32), BackColor = Color.FromArgb(29, 78, 216), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnSave.Click += OnSaveClick;
            Controls.Add(btnSave);

            // The DialogResult on this button closes the form without calling
            // SaveControlsToConfig, so unsaved edits are dropped.
            var btnCancel = new Button { Text = "Đóng", Location = new Point(488, 422), Size = new Size(90, 32), DialogResult = DialogResult.Cancel };
            Controls.Add(btnCancel);

            // Enter triggers the save path and Escape triggers close.
            AcceptButton = btnSave;
            CancelButton = btnCancel;
        }

        private TabPage BuildFormatTab()
        {
            var page = new TabPage("Thể thức NĐ 30"); page.BackColor = Color.White;

            var lbl = new Label { Text = "Giới hạn trong khung chuẩn Phụ lục I – Nghị định 30/2020/NĐ-CP", Location = new Point(12, 10), Size = new Size(530, 22), ForeColor = Color.FromArgb(30, 64, 175), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            page.Controls.Add(lbl);

            var grpMargin = new GroupBox { Text = "Định lề trang A4 (mm)", Location = new Point(12, 38), Size = new Size(534, 102) };
            // Each NumericUpDown's Minimum and Maximum enforce the allowed range, so the user
            // cannot type a value outside it; for example, the top margin accepts 20 to 25 mm in
            // 0.5 mm steps.
            _numTop = AddNumeric(grpMargin, "Lề trên (20-25):", 16, 26, 20m, 25m, 0.5m, 1);
            _numBottom = AddNumeric(grpMargin, "Lề dưới (20-25):", 272, 26, 20m, 25m, 0.5m, 1);
            _numLeft = AddNumeric(grpMargin, "Lề trái (30-35):", 16, 62, 30m, 35m, 0.5m, 1);
            _numRight = AddNumeric(grpMargin, "Lề phải (15-20):", 272, 62, 15m, 20m, 0.5m, 1);
            page.Controls.Add(grpMargin);

            var grpFont = new GroupBox { Text = "Phông chữ Times New Roman & Đoạn văn", Location = new Point(12, 150), Size = new Size(534, 146) };
            _numFontSize = AddNumeric(grpFont, "Cỡ chữ nội dung (13-14pt):", 16, 28, 13m, 14m, 0.5m, 1);
            _numPageNumSize = AddNumeric(grpFont, "Cỡ chữ số trang (13-14pt):", 272, 28, 13m, 14m, 0.5m, 1);
            // Two decimal places with a 0.05 step let the spinner move 1.00, 1.05, and so on up to
            // 1.50.
            _numLineSpacing = AddNumeric(grpFont, "Giãn dòng (1.0-1.5):", 16, 64, 1.0m, 1.5m, 0.05m, 2);
            _numSpaceAfter = AddNumeric(grpFont, "Giãn đoạn dưới (6-12pt):", 272, 64, 6m, 12m, 1m, 0);
            _numIndent = AddNumeric(grpFont, "Thụt đầu dòng (1.0-1.27cm):", 16, 100, 1.0m, 1.27m, 0.05m, 2);

            grpFont.Controls.Add(new Label { Text = "Kiểu dấu thanh:", Location = new Point(272, 103), AutoSize = true });
            // Item order matters: SaveControlsToConfig maps index 1 to Modern and any other index
            // to Classic, and CopyFormatToControls casts the enum straight to an index.
            _cmbToneStyle = new ComboBox { Location = new Point(382, 99), Width = 136, DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbToneStyle.Items.Add("Cổ điển (hòa, úy)");
            _cmbToneStyle.Items.Add("Kiểu mới (hoà, uý)");
            grpFont.Controls.Add(_cmbToneStyle);
            page.Controls.Add(grpFont);

            return page;
        }

        private TabPage BuildProfilesTab()
        {
            var page = new TabPage("Hồ sơ Cơ quan"); page.BackColor = Color.White;

            var lblList = new Label { Text = "Danh sách hồ sơ:", Location = new Point(12, 12), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
            page.Controls.Add(lblList);

            // Selecting an entry fills the detail boxes through OnProfileSelectedInList.
            _lstProfiles = new ListBox { Location = new Point(12, 34), Size = new Size(168, 274) };
            _lstProfiles.SelectedIndexChanged += OnProfileSelectedInList;
            page.Controls.Add(_lstProfiles);

            var btnAdd = new Button { Text = "+ Thêm", Location = new Point(12, 316), Size = new Size(80, 28) };
            btnAdd.Click += OnAddProfile;
            var btnDel = new Button { Text = "Xóa", Location = new Point(100, 316), Size = new Size(80, 28) };
            btnDel.Click += OnDeleteProfile;
            page.Controls.Add(btnAdd);
            page.Controls.Add(btnDel);

            var grpDetail = new GroupBox { Text = "Chi tiết hồ sơ đang chọn", Location = new Point(192, 12), Size = new Size(354, 342) };
            _txtProfName = AddText(grpDetail, "Tên hồ sơ:", 14, 28, 205);
            _txtParentAgency = AddText(grpDetail, "CQ chủ quản:", 14, 68, 205);
            _txtIssuingAgency = AddText(grpDetail, "CQ ban hành:", 14, 108, 205);
            _txtShortCode = AddText(grpDetail, "Viết tắt (Số CV):", 14, 148, 120);
            _txtPlaceName = AddText(grpDetail, "Địa danh:", 14, 188, 165);
            _txtSignerTitle = AddText(grpDetail, "Chức danh ký:", 14, 228, 205);
            _txtSignerName = AddText(grpDetail, "Họ tên ký:", 14, 268, 205);

            // One shared handler means any single keystroke copies all seven fields back into the
            // edited profile, not just the changed one.
            EventHandler syncProfile = (s, e) => SyncProfileFieldsToObject();
            _txtProfName.TextChanged += syncProfile;
            _txtParentAgency.TextChanged += syncProfile;
            _txtIssuingAgency.TextChanged += syncProfile;
            _txtShortCode.TextChanged += syncProfile;
            _txtPlaceName.TextChanged += syncProfile;
            _txtSignerTitle.TextChanged += syncProfile;
            _txtSignerName.TextChanged += syncProfile;

            page.Controls.Add(grpDetail);
            return page;
        }

        private TabPage BuildAiTab()
        {
            var page = new TabPage("Cấu hình AI"); page.BackColor = Color.White;

            page.Controls.Add(new Label { Text = "Tùy chọn kết nối AI để soạn thảo & soát lỗi ngữ cảnh (API Key được mã hóa DPAPI cục bộ):", Location = new Point(14, 14), Size = new Size(528, 36), ForeColor = Color.FromArgb(30, 64, 175) });

            page.Controls.Add(new Label { Text = "Nhà cung cấp:", Location = new Point(14, 64), AutoSize = true });
            // Index 0 is mapped to GoogleGemini and index 1 to OpenAiCompatible in both the save
            // and test paths, and LoadValues casts the provider enum to this index.
            _cmbAiProvider = new ComboBox { Location = new Point(140, 60), Width = 280, DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbAiProvider.Items.Add("Google Gemini / Vertex AI (AIza... hoặc AQ....)");
            _cmbAiProvider.Items.Add("OpenAI / Ollama / OpenAI-Compatible");
            _cmbAiProvider.SelectedIndexChanged += (s, e) => {
                // Fills a default model only when switching to index 0 with an empty model box, so
                // a model the user typed is kept.
                if (_cmbAiProvider.SelectedIndex == 0 && string.IsNullOrWhiteSpace(_txtAiModel.Text))
                    _txtAiModel.Text = "gemini-3.5-flash-lite";
            };
            page.Controls.Add(_cmbAiProvider);

            _txtAiEndpoint = AddText(page, "Endpoint URL:", 14, 104, 390);
            _txtAiModel = AddText(page, "Tên Model:", 14, 144, 240);
            _txtAiKey = AddText(page, "API Key:", 14, 184, 390);
            // Masks the key on screen only; the text is still read in full by save and test.
            _txtAiKey.UseSystemPasswordChar = true;

            var hint = new Label
            {
                Text = "• Hỗ trợ cả khóa Google AI Studio (AIza...) và chuẩn mới (AQ.Ab8RN6...). Model khuyên dùng: gemini-3.5-flash-lite.\n• Có thể để trống Endpoint URL (plugin tự chọn endpoint phù hợp và tự chuyển model dự phòng nếu cần).\n• Với Ollama nội bộ: chọn OpenAI-Compatible, Endpoint: http://localhost:11434/v1/chat/completions.",
                Location = new Point(14, 224),
                Size = new Size(526, 66),
                ForeColor = Color.FromArgb(71, 85, 105)
            };
            page.Controls.Add(hint);

            var btnGemini = new Button { Text = "Mẫu Gemini (Tự động)", Location = new Point(14, 300), Size = new Size(146, 30) };
            // The Gemini preset clears the endpoint, leaving endpoint selection to the AI service
            // as the hint describes.
            btnGemini.Click += (s, e) => { _cmbAiProvider.SelectedIndex = 0; _txtAiEndpoint.Text = ""; _txtAiModel.Text = "gemini-3.5-flash-lite"; };
            var btnGemStudio = new Button { Text = "Mẫu AI Studio", Location = new Point(166, 300), Size = new Size(116, 30) };
            btnGemStudio.Click += (s, e) => { _cmbAiProvider.SelectedIndex = 0; _txtAiEndpoint.Text = "https://generativelanguage.googleapis.com/v1beta/models/{model}:generateContent"; _txtAiModel.Text = "gemini-3.5-flash-lite"; };
            var btnOllama = new Button { Text = "Mẫu Ollama Local", Location = new Point(288, 300), Size = new Size(128, 30) };
            btnOllama.Click += (s, e) => { _cmbAiProvider.SelectedIndex = 1; _txtAiEndpoint.Text = "http://localhost:11434/v1/chat/completions"; _txtAiModel.Text = "qwen2.5:7b"; };

            // Tests the values currently in the fields, without saving them first.
            var btnTest = new Button { Text = "Kiểm tra kết nối", Location = new Point(422, 300), Size = new Size(118, 30), BackColor = Color.FromArgb(224, 242, 254), ForeColor = Color.FromArgb(3, 105, 161), FlatStyle = FlatStyle.Flat };
            btnTest.Click += OnTestAiClick;

            page.Controls.Add(btnGemini);
            page.Controls.Add(btnGemStudio);
            page.Controls.Add(btnOllama);
            page.Controls.Add(btnTest);
            return page;
        }

        private TabPage BuildAboutTab()
        {
            var page = new TabPage("Tác giả & Thông tin"); page.BackColor = Color.White;
            var pnl = new Panel { Location = new Point(16, 16), Size = new Size(524, 330), BackColor = Color.FromArgb(248, 250, 252), BorderStyle = BorderStyle.FixedSingle };
            
            pnl.Controls.Add(new Label { Text = "Chuẩn hóa VB – Thể thức & Chính tả NĐ 30/2020", Location = new Point(20, 20), AutoSize = true, Font = new Font("Segoe UI", 11f, FontStyle.Bold), ForeColor = Color.FromArgb(30, 64, 175) });
            pnl.Controls.Add(new Label { Text = "Phiên bản: 4.1.0.0\n\nTác giả: Trần Thị Minh\nSố điện thoại: 0900000000\nEmail: tacgia@mail.example\n\nCác tính năng tích hợp:\n• Phụ lục I, II, III – Nghị định 30/2020/NĐ-CP & Giáo án CV 5512/BGDĐT\n• Kiểm tra logic Chương / Điều / Khoản / Điểm & xoay trang ngang bảng rộng\n• Xóa trang trắng, xóa khoảng cách thừa, đọc số tiền thành chữ tiếng Việt\n• Chuyển mã font TCVN3 / VNI sang Unicode & Thư viện biểu mẫu đính kèm\n• Trợ lý AI hỗ trợ soạn thảo & rà soát văn bản (Gemini / OpenAI / Ollama)", Location = new Point(20, 56), Size = new Size(484, 250), Font = new Font("Segoe UI", 9.5f), ForeColor = Color.FromArgb(15, 23, 42) });
            page.Controls.Add(pnl);
            return page;
        }

        /// <summary>
        /// Places a label and spinner pair: the label sits 3 px lower to line up with the control's
        /// text, and the spinner is offset 170 px right of the label's x.
        /// </summary>
        private static NumericUpDown AddNumeric(Control parent, string label, int x, int y, decimal min, decimal max, decimal inc, int decimals)
        {
            parent.Controls.Add(new Label { Text = label, Location = new Point(x, y + 3), AutoSize = true });
            // Value is left at its default here; callers must set it later through
            // CopyFormatToControls, which clamps it into Minimum..Maximum.
            var num = new NumericUpDown { Location = new Point(x + 170, y), Width = 68, Minimum = min, Maximum = max, Increment = inc, DecimalPlaces = decimals };
            parent.Controls.Add(num);
            return num;
        }

        /// <summary>
        /// Same layout idea as AddNumeric, with the text box 126 px to the right of its label.
        /// </summary>
        private static TextBox AddText(Control parent, string label, int x, int y, int width)
        {
            parent.Controls.Add(new Label { Text = label, Location = new Point(x, y + 3), AutoSize = true });
            var txt = new TextBox { Location = new Point(x + 126, y), Width = width };
            parent.Controls.Add(txt);
            return txt;
        }

        /// <summary>
        /// Rebuilds every tab from _config and _workingProfiles; it is used at construction and
        /// again after an import.
        /// </summary>
        private void LoadValues()
        {
            CopyFormatToControls(_config);
            _lstProfiles.Items.Clear();
            // Falls back to the first profile when no name matches; if several match, the last one
            // wins because the loop keeps overwriting.
            int activeIdx = 0;
            for (int i = 0; i < _workingProfiles.Count; i++)
            {
                _lstProfiles.Items.Add(_workingProfiles[i]);
                // Matching ignores case, so a stored active name of "abc" selects a profile named
                // "ABC".
                if (string.Equals(_workingProfiles[i].ProfileName, _config.ActiveProfileName, StringComparison.OrdinalIgnoreCase))
                    activeIdx = i;
            }
            // Setting SelectedIndex raises OnProfileSelectedInList, which fills the detail boxes
            // and sets _editingProfile.
            if (_lstProfiles.Items.Count > 0) _lstProfiles.SelectedIndex = activeIdx;

            _cmbAiProvider.SelectedIndex = (int)_config.AiProviderType;
            _txtAiEndpoint.Text = _config.AiEndpointUrl ?? "";
            // A null model name is shown as the default Gemini model, while a null endpoint or key
            // is shown as empty.
            _txtAiModel.Text = _config.AiModelName ?? "gemini-3.5-flash-lite";
            _txtAiKey.Text = _config.AiApiKey ?? "";
        }

        /// <summary>
        /// Clamping before assignment is needed because setting NumericUpDown.Value outside
        /// Minimum..Maximum throws; for example, a stored top margin of 30 mm is shown as 25 mm and
        /// is saved as 25 if the user saves.
        /// </summary>
        private void CopyFormatToControls(AddInConfig cfg)
        {
            _numTop.Value = (decimal)AddInConfig.Clamp(cfg.MarginTopMm, 20f, 25f);
            _numBottom.Value = (decimal)AddInConfig.Clamp(cfg.MarginBottomMm, 20f, 25f);
            _numLeft.Value = (decimal)AddInConfig.Clamp(cfg.MarginLeftMm, 30f, 35f);
            _numRight.Value = (decimal)AddInConfig.Clamp(cfg.MarginRightMm, 15f, 20f);
            _numFontSize.Value = (decimal)AddInConfig.Clamp(cfg.BodyFontSizePt, 13f, 14f);
            _numPageNumSize.Value = (decimal)AddInConfig.Clamp(cfg.PageNumberFontSizePt, 13f, 14f);
            _numLineSpacing.Value = (decimal)AddInConfig.Clamp(cfg.LineSpacingMultiple, 1.0f, 1.5f);
            _numSpaceAfter.Value = (decimal)AddInConfig.Clamp(cfg.SpaceAfterPt, 6f, 12f);
            _numIndent.Value = (decimal)AddInConfig.Clamp(cfg.FirstLineIndentCm, 1.0f, 1.27f);
            // The cast relies on the enum's numeric values matching the combo item order.
            _cmbToneStyle.SelectedIndex = (int)cfg.PreferredToneStyle;
        }

        private void OnProfileSelectedInList(object sender, EventArgs e)
        {
            // A null or non-profile selection leaves the boxes as they are and clears
            // _editingProfile, so later typing is not written anywhere.
            _editingProfile = _lstProfiles.SelectedItem as AgencyProfile;
            if (_editingProfile == null) return;

            // Without this flag, setting the name box first would fire SyncProfileFieldsToObject
            // and copy the previous profile's other six fields into the newly selected profile.
            _updatingProfileUi = true;
            _txtProfName.Text = _editingProfile.ProfileName ?? "";
            _txtParentAgency.Text = _editingProfile.ParentAgency ?? "";
            _txtIssuingAgency.Text = _editingProfile.IssuingAgency ?? "";
            _txtShortCode.Text = _editingProfile.AgencyShortCode ?? "";
            _txtPlaceName.Text = _editingProfile.PlaceName ?? "";
            _txtSignerTitle.Text = _editingProfile.SignerTitle ?? "";
            _txtSignerName.Text = _editingProfile.SignerName ?? "";
            _updatingProfileUi = false;
        }

        /// <summary>
        /// Writes all seven trimmed box values into the edited profile, then refreshes its list
        /// entry so the list shows the current text.
        /// </summary>
        private void SyncProfileFieldsToObject()
        {
            if (_updatingProfileUi || _editingProfile == null) return;

            _editingProfile.ProfileName = _txtProfName.Text.Trim();
            _editingProfile.ParentAgency = _txtParentAgency.Text.Trim();
            _editingProfile.IssuingAgency = _txtIssuingAgency.Text.Trim();
            _editingProfile.AgencyShortCode = _txtShortCode.Text.Trim();
            _editingProfile.PlaceName = _txtPlaceName.Text.Trim();
            _editingProfile.SignerTitle = _txtSignerTitle.Text.Trim();
            _editingProfile.SignerName = _txtSignerName.Text.Trim();

            int idx = _lstProfiles.SelectedIndex;
            if (idx >= 0)
            {
                // Reassigning the item forces the list box to redraw its text, and the handler is
                // detached so the reselection does not reload the boxes while the user is typing.
                _lstProfiles.SelectedIndexChanged -= OnProfileSelectedInList;
                _lstProfiles.Items[idx] = _editingProfile;
                _lstProfiles.SelectedIndex = idx;
                _lstProfiles.SelectedIndexChanged += OnProfileSelectedInList;
            }
        }

        /// <summary>
        /// Adds the profile to both the working list and the list box so their indices stay
        /// aligned, then selects it so its fields open for editing.
        /// </summary>
        private void OnAddProfile(object sender, EventArgs e)
        {
            // The default name uses the count plus one; with two profiles, the new one is named
            // with 3.
            var newProfile = new AgencyProfile { ProfileName = "Hồ sơ " + (_workingProfiles.Count + 1) };
            _workingProfiles.Add(newProfile);
            _lstProfiles.Items.Add(newProfile);
            _lstProfiles.SelectedIndex = _lstProfiles.Items.Count - 1;
        }

        private void OnDeleteProfile(object sender, EventArgs e)
        {
            // At least one profile must remain, so a save always has a profile available.
            if (_workingProfiles.Count <= 1)
            {
                MessageBox.Show(this, "Cần giữ lại ít nhất 1 hồ sơ cơ quan.", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            int idx = _lstProfiles.SelectedIndex;
            if (idx < 0) return;
            // Removes the same index from both collections to keep them aligned.
            _workingProfiles.RemoveAt(idx);
            _lstProfiles.Items.RemoveAt(idx);
            // Selects the previous entry, or the first one when the first was removed; deleting
            // index 2 selects 1, and deleting index 0 selects the new index 0.
            _lstProfiles.SelectedIndex = Math.Max(0, idx - 1);
        }

        private void OnExportBundle(object sender, EventArgs e)
        {
            // Copies every control into _config and persists it before writing, so the exported
            // bundle reflects unsaved edits and those edits are also saved as a side effect.
            SaveControlsToConfig();
            using (var sfd = new SaveFileDialog { Filter = "PRIRENIA0 Config Bundle (*.json)|*.json", FileName = "CauHinhDonVi_PRIRENIA0.json" })
            {
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    _config.ExportSharedBundle(sfd.FileName);
                    MessageBox.Show(this, "Đã xuất gói cấu hình dùng chung (không bao gồm API Key) ra:\n" + sfd.FileName, "Xuất gói cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void OnImportBundle(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog { Filter = "PRIRENIA0 Config Bundle (*.json)|*.json" })
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        // The config object itself is changed by the import, before and regardless
                        // of Save; the working list is then rebuilt from clones of its profiles.
                        _config.ImportSharedBundle(ofd.FileName);
                        _workingProfiles.Clear();
                        foreach (var p in _config.Profiles) _workingProfiles.Add(p.Clone());
                        // Reloading reselects the active profile and refreshes every control from
                        // the imported values.
                        LoadValues();
                        MessageBox.Show(this, "Đã nhập và áp dụng gói cấu hình đơn vị thành công!", "Nhập gói cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "Không thể đọc gói cấu hình:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every control back into _config and persists it; this is shared by Save and
        /// Export.
        /// </summary>
        private void SaveControlsToConfig()
        {
            _config.MarginTopMm = (float)_numTop.Value;
            _config.MarginBottomMm = (float)_numBottom.Value;
            _config.MarginLeftMm = (float)_numLeft.Value;
            _config.MarginRightMm = (float)_numRight.Value;
            _config.BodyFontSizePt = (float)_numFontSize.Value;
            _config.PageNumberFontSizePt = (float)_numPageNumSize.Value;
            _config.LineSpacingMultiple = (float)_numLineSpacing.Value;
            _config.SpaceAfterPt = (float)_numSpaceAfter.Value;
            _config.FirstLineIndentCm = (float)_numIndent.Value;
            // Index 1 means Modern; index 0 or no selection falls back to Classic.
            _config.PreferredToneStyle = (_cmbToneStyle.SelectedIndex == 1) ? ToneStyle.Modern : ToneStyle.Classic;

            // Passes the working list object itself, not a copy, so the config now holds the
            // profiles edited in this dialog.
            _config.Profiles = _workingProfiles;
            var active = _lstProfiles.SelectedItem as AgencyProfile;
            // The profile selected in the list becomes the active one; with nothing selected,
            // ApplyProfile is skipped.
            if (active != null) _config.ApplyProfile(active);

            // Index 1 means OpenAiCompatible; any other index, including none, means GoogleGemini.
            _config.AiProviderType = (_cmbAiProvider.SelectedIndex == 1) ? AiProvider.OpenAiCompatible : AiProvider.GoogleGemini;
            _config.AiEndpointUrl = _txtAiEndpoint.Text.Trim();
            _config.AiModelName = _txtAiModel.Text.Trim();
            _config.AiApiKey = _txtAiKey.Text.Trim();

            _config.Save();
        }

        /// <summary>
        /// Builds a throwaway config holding only the four AI fields, so testing never changes or
        /// saves _config.
        /// </summary>
        private void OnTestAiClick(object sender, EventArgs e)
        {
            var testCfg = new AddInConfig {
                AiProviderType = (_cmbAiProvider.SelectedIndex == 1) ? AiProvider.OpenAiCompatible : AiProvider.GoogleGemini,
                AiEndpointUrl = _txtAiEndpoint.Text.Trim(),
                AiModelName = _txtAiModel.Text.Trim(),
                AiApiKey = _txtAiKey.Text.Trim()
            };
            try {
                // The call blocks the UI thread while it runs; the wait cursor is reset in both
                // the success and failure branches.
                Cursor = Cursors.WaitCursor;
                string result = AiReviewerService.TestAiConnection(testCfg);
                Cursor = Cursors.Default;
                MessageBox.Show(this, result, "Kiểm tra kết nối AI", MessageBoxButtons.OK, MessageBoxIcon.Information);
            } catch (Exception ex) {
                Cursor = Cursors.Default;
                MessageBox.Show(this, "Kết nối AI thất bại:\n" + ex.Message, "Lỗi kết nối AI", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Persists first, then returns OK so the caller can tell a save apart from Close or
        /// Escape.
        /// </summary>
        private void OnSaveClick(object sender, EventArgs e)
        {
            SaveControlsToConfig();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

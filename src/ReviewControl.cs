/*
 * Builds a Windows Forms panel that audits the active Word document, lets the user fix findings,
 * runs formatting and template tools, and walks through AI suggestions. All document work goes
 * through _wordApp, an untyped Word application object handed in by InitializeContext. Most
 * actions end by calling RefreshAudit, which reruns WordFormatterEngine.AuditDocument and rebuilds
 * the findings list from the new report. The three tabs share _config, which the profile and
 * standard pickers change and save. AI review and drafting run on a thread-pool thread and come
 * back to the UI thread through BeginInvoke. The AI wizard keeps a suggestion list and a current
 * index that navigation, apply and dismiss hold within bounds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Hosts a fixed top panel, a three-tab area and a footer. Many handlers return at once while
    /// _wordApp is null, so the control can be built and shown before a Word object is supplied.
    /// </summary>
    public class ReviewControl : UserControl
    {
        /// <summary>
        /// Kept as object and reached only through engine calls or a dynamic cast. It is null until
        /// InitializeContext runs, and most click handlers check for that first.
        /// </summary>
        private object _wordApp;
        /// <summary>
        /// Shared by every tab and read by the background AI work. Profile and standard changes
        /// write into it and call Save, so it outlives any single action.
        /// </summary>
        private AddInConfig _config;
        /// <summary>
        /// Result of the last audit. It stays null until RefreshAudit runs with a Word object, and
        /// it feeds the findings list, the comment button and the HTML export.
        /// </summary>
        private AuditReport _report;

        /// <summary>
        /// Its items are AgencyProfile objects rather than strings, so the text shown for each
        /// entry comes from the profile object itself.
        /// </summary>
        private ComboBox _cmbProfiles;
        /// <summary>
        /// Its item indexes line up with DocumentStandards.GetAllSpecs(), which is how the
        /// selection is mapped back to a standard type.
        /// </summary>
        private ComboBox _cmbStandard;
        private Label _lblSummary;

        private TabControl _tabs;

        // Audit Tab Controls
        private ComboBox _cmbFilter;
        /// <summary>
        /// Each row's Tag holds the TextFinding it was built from, so selecting or fixing a row
        /// needs no lookup.
        /// </summary>
        private ListView _lvFindings;
        private Button _btnFixSelected;

        // AI Tab Controls
        private ComboBox _cmbAiMode;
        private Label _lblAiStatus;

        // AI Step-by-Step Wizard & Progress
        private Button _btnAiPrev;
        private Button _btnAiNext;
        private Label _lblAiNav;
        private RichTextBox _rtbAiCard;

        private Button _btnAiAnalyzeSel;
        private Button _btnAiAnalyzeAll;
        private Button _btnAiApplySelected;
        private Button _btnAiDismissSelected;
        private Button _btnAiApplyAll;
        private Button _btnAiAddComments;
        private Button _btnAiHighlight;

        private ComboBox _cmbDraftType;
        private TextBox _txtDraftBrief;
        private Button _btnAiDraft;

        /// <summary>
        /// Replaced as a whole by an AI review or by apply-all, and shrunk one item at a time by
        /// apply or dismiss. It is never left null by the shown code paths.
        /// </summary>
        private List<AiSuggestion> _aiSuggestions = new List<AiSuggestion>();
        /// <summary>
        /// -1 means no card is shown. Otherwise it always indexes _aiSuggestions, because
        /// SelectAiSuggestionAt clamps it and the removal paths reselect afterwards.
        /// </summary>
        private int _currentAiIndex = -1;

        public ReviewControl()
        {
            // Builds every control up front, so ReloadProfilesDropdown and RefreshAudit can touch
            // the combos and list later without null checks.
            InitializeUi();
        }

        /// <summary>
        /// Must run before the panel can audit. The config is set first because
        /// ReloadProfilesDropdown reads profiles and the active standard from it, and only then is
        /// the first audit run.
        /// </summary>
        public void InitializeContext(object wordApp, AddInConfig config)
        {
            _wordApp = wordApp;
            // A null config falls back to loading the stored settings, so later code can assume
            // _config is present.
            _config = config ?? AddInConfig.Load();
            ReloadProfilesDropdown();
            RefreshAudit();
        }

        /// <summary>
        /// Tab indexes follow the order InitializeUi adds the pages: audit, templates, then AI. An
        /// out-of-range index is ignored rather than throwing.
        /// </summary>
        public void SelectTab(int tabIndex)
        {
            if (_tabs != null && tabIndex >= 0 && tabIndex < _tabs.TabPages.Count)
            {
                _tabs.SelectedIndex = tabIndex;
            }
        }

        #region Build UI
        private void InitializeUi()
        {
            this.Dock = DockStyle.Fill;
            this.Font = new Font("Segoe UI", 9.0f);
            this.BackColor = Color.FromArgb(248, 250, 252);

            // --- TOP PANEL ---
            Panel topPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 124,
                BackColor = Color.White,
                Padding = new Padding(10, 8, 10, 6)
            };

            Label lblTitle = new Label
            {
                Text = "Chuẩn hóa VB (Nghị định 30/2020 • 1-Click)",
                Location = new Point(10, 8),
                AutoSize = true,
                Font = new Font("Segoe UI", 9.8f, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 23, 42)
            };
            topPanel.Controls.Add(lblTitle);

            topPanel.Controls.Add(new Label { Text = "Hồ sơ:", Location = new Point(10, 36), AutoSize = true });
            _cmbProfiles = new ComboBox
            {
                Location = new Point(78, 33),
                Width = 154,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // This handler is detached and reattached by ReloadProfilesDropdown, so refilling the
            // list does not count as a user choice.
            _cmbProfiles.SelectedIndexChanged += OnProfileChanged;
            topPanel.Controls.Add(_cmbProfiles);

            Button btnRescan = new Button
            {
                Text = "Quét lại",
                Location = new Point(238, 32),
                Size = new Size(74, 25)
            };
            btnRescan.Click += (s, e) => { RefreshAudit(); };
            topPanel.Controls.Add(btnRescan);

            Button btnSettings = new Button
            {
                Text = "Cài đặt",
                Location = new Point(318, 32),
                Size = new Size(74, 25)
            };
            btnSettings.Click += (s, e) => { OpenSettings(); };
            topPanel.Controls.Add(btnSettings);

            topPanel.Controls.Add(new Label { Text = "Quy chuẩn:", Location = new Point(10, 64), AutoSize = true });
            _cmbStandard = new ComboBox
            {
                Location = new Point(78, 61),
                Width = 314,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // Items are added in GetAllSpecs order. OnStandardChanged and ReloadProfilesDropdown
            // both rely on that same order to translate between combo index and standard type.
            foreach (StandardSpec spec in DocumentStandards.GetAllSpecs())
            {
                _cmbStandard.Items.Add(spec.DisplayName);
            }
            // Nothing is selected yet. The first selection is made in ReloadProfilesDropdown while
            // this handler is detached.
            _cmbStandard.SelectedIndexChanged += OnStandardChanged;
            topPanel.Controls.Add(_cmbStandard);

            _lblSummary = new Label
            {
                Text = "Sẵn sàng kiểm tra tài liệu.",
                Location = new Point(10, 94),
                Size = new Size(400, 22),
                ForeColor = Color.FromArgb(30, 64, 175),
                Font = new Font("Segoe UI", 8.8f, FontStyle.Bold)
            };
            topPanel.Controls.Add(_lblSummary);

            // Docked controls are laid out from the back of the z-order to the front. The top
            // panel and footer are therefore placed before the tab control, which comes to the
            // front below.
            this.Controls.Add(topPanel);

            // --- TABS ---
            _tabs = new TabControl { Dock = DockStyle.Fill };
            _tabs.TabPages.Add(BuildAuditTab());
            _tabs.TabPages.Add(BuildTemplatesTab());
            _tabs.TabPages.Add(BuildAiTab());
            this.Controls.Add(_tabs);
            // Bringing the Fill-docked tab control to the front makes it docked last, so it takes
            // only the space left between the top panel and the footer.
            _tabs.BringToFront();

            // --- BOTTOM STATUS STRIP ---
            Label lblFooter = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 22,
                BackColor = Color.FromArgb(241, 245, 249),
                ForeColor = Color.FromArgb(71, 85, 105),
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 7.8f),
                Text = "Tác giả: Trần Minh Khoa • SĐT: 0900000000 • Email: tac.gia@author.example"
            };
            this.Controls.Add(lblFooter);
        }

        private TabPage BuildAuditTab()
        {
            TabPage tp = new TabPage("Kiểm tra & Duyệt");
            tp.BackColor = Color.FromArgb(248, 250, 252);

            // Top toolbar inside tab
            Panel filterPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 36,
                Padding = new Padding(8, 6, 8, 4)
            };
            filterPanel.Controls.Add(new Label { Text = "Lọc:", Location = new Point(8, 10), AutoSize = true });
            _cmbFilter = new ComboBox
            {
                Location = new Point(40, 7),
                Width = 220,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // The item order is meaningful. PopulateFindingsList treats index 1 as layout and
            // structure categories only and index 2 as everything else, so reordering these
            // strings changes the filtering.
            _cmbFilter.Items.AddRange(new object[] { "Tất cả lỗi & gợi ý", "Thể thức, Cấu trúc & Phụ lục III", "Chính tả, Âm tiết & Viết hoa NĐ 30" });
            _cmbFilter.SelectedIndex = 0;
            // Changing the filter only reruns the list from the cached _report. It does not audit
            // the document again.
            _cmbFilter.SelectedIndexChanged += (s, e) => { PopulateFindingsList(); };
            filterPanel.Controls.Add(_cmbFilter);

            Button btnExportHtml = new Button
            {
                Text = "Xuất HTML",
                Location = new Point(268, 6),
                Size = new Size(88, 25)
            };
            btnExportHtml.Click += OnExportHtmlClick;
            filterPanel.Controls.Add(btnExportHtml);

            tp.Controls.Add(filterPanel);

            // List View
            _lvFindings = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            _lvFindings.Columns.Add("Nhóm", 105);
            _lvFindings.Columns.Add("Đoạn", 48);
            _lvFindings.Columns.Add("Hiện tại", 105);
            _lvFindings.Columns.Add("Đề xuất", 105);
            _lvFindings.Columns.Add("Chi tiết", 240);
            _lvFindings.SelectedIndexChanged += OnFindingSelected;
            // Double-clicking a row does the same as the "fix selected" button.
            _lvFindings.DoubleClick += (s, e) => { FixSelectedFinding(); };
            tp.Controls.Add(_lvFindings);
            // Brought to the front so the Fill-docked list is laid out after the filter bar and
            // action panel and sits between them.
            _lvFindings.BringToFront();

            // Actions
            FlowLayoutPanel actPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 76,
                BackColor = Color.White,
                Padding = new Padding(5),
                WrapContents = true
            };

            _btnFixSelected = MakeBtn("Sửa mục chọn", 104, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            _btnFixSelected.Click += (s, e) => { FixSelectedFinding(); };

            Button btnFormatAll = MakeBtn("Chuẩn hóa Thể thức", 128, Color.FromArgb(224, 242, 254), Color.FromArgb(3, 105, 161));
            // Runs three passes in a fixed order: page size and margins, then fonts and
            // paragraphs, then page numbering. It then reaudits so the list shows what remains.
            btnFormatAll.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                WordFormatterEngine.FormatPageAndMargins(_wordApp, _config);
                WordFormatterEngine.FormatFontsAndParagraphs(_wordApp, _config);
                WordFormatterEngine.ApplyStandardPageNumbering(_wordApp, _config);
                RefreshAudit();
            };

            Button btnDiff = MakeBtn("Diff Chính tả", 102, Color.FromArgb(220, 252, 231), Color.FromArgb(21, 128, 61));
            btnDiff.Click += OnDiffPreviewClick;

            Button btnSmartRestructure = MakeBtn("Chuẩn hóa 1-Click", 134, Color.FromArgb(29, 78, 216), Color.White);
            btnSmartRestructure.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                // The engine returns a summary object whose message text is shown only after the
                // audit has been refreshed, so the list behind the dialog is already current.
                RestructureSummary summary = SmartRestructureEngine.RestructureAndFormatAll(_wordApp, _config);
                RefreshAudit();
                MessageBox.Show(this, summary.BuildUserSummaryMessage(), "Hoàn tất Chuẩn hóa 1-Click – Chuẩn hóa VB", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            Button btnAddComments = MakeBtn("Gắn Comments lỗi", 124, Color.FromArgb(254, 249, 195), Color.FromArgb(133, 77, 14));
            btnAddComments.Click += (s, e) =>
            {
                // Comments are placed from the findings of the last audit, not a fresh one, and
                // the button does nothing until at least one audit exists.
                if (_wordApp == null || _report == null) return;
                int c = WordFormatterEngine.AddAuditCommentsToWord(_wordApp, _report.Findings);
                MessageBox.Show(this, string.Format("Đã gắn {0} ghi chú (Comments) tại các vị trí lỗi trong tài liệu.", c), "Comments", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            Button btnClearComments = MakeBtn("Xóa Comments", 110, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            btnClearComments.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                // Removing comments also removes highlights before the reaudit, so both kinds of
                // markup are cleared together.
                WordFormatterEngine.ClearAllComments(_wordApp);
                WordFormatterEngine.ClearHighlightsInWord(_wordApp);
                RefreshAudit();
            };

            Button btnHighlightFindings = MakeBtn("Tô màu lỗi", 88, Color.FromArgb(254, 249, 195), Color.FromArgb(133, 77, 14));
            btnHighlightFindings.Click += (s, e) =>
            {
                if (_wordApp == null || _report == null) return;
                int cnt = WordFormatterEngine.HighlightFindingsInWord(_wordApp, _report.Findings);
                MessageBox.Show(this, string.Format("Đã tô màu vàng {0} vị trí cần lưu ý.", cnt), "Tô màu lỗi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            Button btnClearHighlights = MakeBtn("Xóa tô màu", 88, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            btnClearHighlights.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                WordFormatterEngine.ClearHighlightsInWord(_wordApp);
            };

            btnHighlightFindings.Visible = false;
            btnClearHighlights.Visible = false;

            // Only these six buttons go into the wrapping action panel, in this left-to-right
            // order.
            actPanel.Controls.AddRange(new Control[] { _btnFixSelected, btnFormatAll, btnDiff, btnSmartRestructure, btnAddComments, btnClearComments });
            tp.Controls.Add(actPanel);

            return tp;
        }

        private TabPage BuildTemplatesTab()
        {
            TabPage tp = new TabPage("Thư viện mẫu & Công cụ");
            tp.BackColor = Color.FromArgb(248, 250, 252);
            tp.AutoScroll = true;

            Label lblIns = new Label
            {
                Text = "Thư viện mẫu đính kèm (chọn để mở đúng file mẫu):",
                Location = new Point(12, 10),
                Size = new Size(390, 20),
                Font = new Font("Segoe UI", 9.0f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 64, 175)
            };
            tp.Controls.Add(lblIns);

            // Dynamic Attached Templates Buttons
            ToolTip toolTip = new ToolTip();
            // One button is created per attached template. The panel height below is sized from
            // this count.
            IList<AttachedTemplateInfo> attached = DocumentTemplates.GetAttachedTemplates();

            // Buttons are 188 px wide in a 395 px panel, so two fit per row and the row count is
            // the count divided by two, rounded up. For example, 5 templates give (5+1)/2 = 3 rows
            // and a height of 3*36+6 = 114 px; 0 templates give a 6 px strip.
            int rows = (attached.Count + 1) / 2;
            int panelHeight = rows * 36 + 6;
            FlowLayoutPanel tplPanel = new FlowLayoutPanel
            {
                Location = new Point(10, 32),
                Size = new Size(395, panelHeight),
                WrapContents = true
            };

            foreach (AttachedTemplateInfo t in attached)
            {
                // Each click handler captures its own template, so every button opens the template
                // it was built for.
                AttachedTemplateInfo localTpl = t;
                Button btnTpl = MakeBtn(localTpl.DisplayName, 188, Color.White, Color.FromArgb(15, 23, 42));
                btnTpl.Height = 32;
                btnTpl.Font = new Font("Segoe UI", 8.2f);
                btnTpl.TextAlign = ContentAlignment.MiddleLeft;

                toolTip.SetToolTip(btnTpl, "Mở tệp mẫu: " + localTpl.FileName);
                btnTpl.Click += (s, e) =>
                {
                    // Any exception from opening the template is reported in an error box instead
                    // of escaping the click handler. A successful open is followed by a reaudit.
                    try
                    {
                        DocumentTemplates.OpenAttachedTemplate(_wordApp, localTpl.Id);
                        RefreshAudit();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "Không thể mở tệp mẫu:\n" + ex.Message, "Lỗi mở mẫu", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };
                tplPanel.Controls.Add(btnTpl);
            }
            tp.Controls.Add(tplPanel);

            // Insert Header & Signature block
            int y = 32 + panelHeight + 8;
            Button btnInsHeader = MakeBtn("Chèn Tiêu đề / Quốc hiệu", 188, Color.FromArgb(224, 242, 254), Color.FromArgb(3, 105, 161));
            btnInsHeader.Location = new Point(12, y);
            btnInsHeader.Height = 32;
            btnInsHeader.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                WordFormatterEngine.InsertStandardHeaderBlock(_wordApp, _config);
                RefreshAudit();
            };
            tp.Controls.Add(btnInsHeader);

            Button btnInsAppendix = MakeBtn("Chèn trang Phụ lục mới", 186, Color.FromArgb(224, 242, 254), Color.FromArgb(3, 105, 161));
            btnInsAppendix.Location = new Point(206, y);
            btnInsAppendix.Height = 32;
            btnInsAppendix.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                WordFormatterEngine.InsertAppendixSection(_wordApp, _config, "Phụ lục I");
                RefreshAudit();
            };
            tp.Controls.Add(btnInsAppendix);

            y += 38;
            Button btnLs = MakeBtn("Xoay trang ngang (Landscape) cho Bảng biểu đang chọn", 380, Color.FromArgb(254, 243, 199), Color.FromArgb(146, 64, 14));
            btnLs.Location = new Point(12, y);
            btnLs.Height = 32;
            btnLs.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                // The engine returns false when no table is found at the cursor. Only a true
                // result reaudits and reports success.
                if (WordFormatterEngine.ConvertSelectedTableToLandscape(_wordApp, _config))
                {
                    RefreshAudit();
                    MessageBox.Show(this, "Đã tách Section và xoay trang ngang A4 cho bảng biểu theo Phụ lục I NĐ 30.", "Trang ngang", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this, "Không tìm thấy bảng nội dung nào (hãy đặt con trỏ vào trong bảng cần xoay ngang).", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            tp.Controls.Add(btnLs);

            y += 38;
            Button btnUnicode = MakeBtn("Chuyển mã TCVN3 / VNI → Unicode Times New Roman", 380, Color.FromArgb(220, 252, 231), Color.FromArgb(21, 128, 61));
            btnUnicode.Location = new Point(12, y);
            btnUnicode.Height = 32;
            btnUnicode.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                int count = WordFormatterEngine.ConvertLegacyFonts(_wordApp);
                RefreshAudit();
                MessageBox.Show(this, string.Format("Đã chuyển mã và chuẩn hóa font trên {0} đoạn/cụm văn bản.", count), "Chuyển mã hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            tp.Controls.Add(btnUnicode);

            y += 38;
            Button btnDeleteBlankPages = MakeBtn("Xóa trang trắng", 188, Color.FromArgb(254, 226, 226), Color.FromArgb(185, 28, 28));
            btnDeleteBlankPages.Location = new Point(12, y);
            btnDeleteBlankPages.Height = 32;
            btnDeleteBlankPages.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                int count = WordFormatterEngine.DeleteBlankPages(_wordApp);
                RefreshAudit();
                // A count of 0 gets a different message, so the user still learns that trailing
                // space was tidied even though no page was removed.
                MessageBox.Show(this, count > 0 ? string.Format("Đã xóa {0} trang trắng dư thừa.", count) : "Đã dọn dẹp khoảng trống cuối trang (không phát hiện trang trắng nào).", "Xóa trang trắng", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            tp.Controls.Add(btnDeleteBlankPages);

            Button btnRemoveExtraSpaces = MakeBtn("Xóa khoảng cách thừa", 186, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            btnRemoveExtraSpaces.Location = new Point(206, y);
            btnRemoveExtraSpaces.Height = 32;
            btnRemoveExtraSpaces.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                int count = WordFormatterEngine.RemoveExtraSpaces(_wordApp);
                RefreshAudit();
                MessageBox.Show(this, string.Format("Đã xử lý {0} vị trí khoảng cách thừa.", count), "Xóa khoảng cách thừa", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            tp.Controls.Add(btnRemoveExtraSpaces);

            y += 38;
            // ĐỌC SỐ THÀNH TIỀN BUTTON
            Button btnMoneyWords = MakeBtn("Đọc số thành tiền (bôi đen số tiền → chữ in nghiêng)", 380, Color.FromArgb(29, 78, 216), Color.White);
            btnMoneyWords.Location = new Point(12, y);
            btnMoneyWords.Height = 34;
            btnMoneyWords.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                string origNum, verbatim;
                // On success the document is simply reaudited. On failure the text returned in
                // verbatim is shown to the user as the explanation.
                bool ok = WordFormatterEngine.InsertMoneyInWordsForSelection(_wordApp, out origNum, out verbatim);
                if (ok)
                {
                    RefreshAudit();
                }
                else
                {
                    MessageBox.Show(this, verbatim, "Đọc số thành tiền", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            tp.Controls.Add(btnMoneyWords);

            y += 40;
            // COPY CLONE FORMAT BUTTON
            Button btnCloneFormat = MakeBtn("Copy toàn bộ định dạng từ văn bản mẫu...", 380, Color.FromArgb(224, 242, 254), Color.FromArgb(3, 105, 161));
            btnCloneFormat.Location = new Point(12, y);
            btnCloneFormat.Height = 32;
            btnCloneFormat.Click += (s, e) =>
            {
                if (_wordApp == null) return;
                // The copy-format dialog works directly on the Word object, and the audit is
                // refreshed only when it closes with OK.
                using (CopyFormatForm form = new CopyFormatForm(_wordApp))
                {
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        RefreshAudit();
                    }
                }
            };
            tp.Controls.Add(btnCloneFormat);

            y += 38;
            // LIBRARY OF STANDARD TEMPLATES BUTTON (IN TAB)
            Button btnLibTab = MakeBtn("Kho Biểu Mẫu Chuẩn (8 Nhóm) & Của Tôi...", 380, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            btnLibTab.Location = new Point(12, y);
            btnLibTab.Height = 32;
            btnLibTab.Click += (s, e) =>
            {
                // Opens the template library with a third argument of 0. As with the copy dialog,
                // only an OK result triggers a reaudit.
                using (TemplateLibraryForm form = new TemplateLibraryForm(_wordApp, _config, 0))
                {
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        RefreshAudit();
                    }
                }
            };
            tp.Controls.Add(btnLibTab);

            return tp;
        }

        private TabPage BuildAiTab()
        {
            TabPage tp = new TabPage("Trợ lý AI");
            tp.BackColor = Color.FromArgb(248, 250, 252);

            // Top controls: Creation Wizard & Review Mode Controls
            GroupBox gbDraft = new GroupBox
            {
                Text = "Soạn thảo văn bản hành chính tự động",
                Dock = DockStyle.Top,
                Height = 128,
                BackColor = Color.White,
                Padding = new Padding(8)
            };
            gbDraft.Controls.Add(new Label { Text = "Loại:", Location = new Point(10, 24), AutoSize = true });
            _cmbDraftType = new ComboBox { Location = new Point(48, 21), Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
            // Enum.GetValues returns the values sorted by number. OnAiDraftClick casts
            // SelectedIndex straight back to TemplateKind, and that mapping holds only while the
            // enum values run 0, 1, 2 … in this order.
            foreach (TemplateKind kind in Enum.GetValues(typeof(TemplateKind)))
            {
                _cmbDraftType.Items.Add(DocumentTemplates.GetTemplateDisplayName(kind));
            }
            // Selecting index 0 here means the cast in OnAiDraftClick never sees -1.
            _cmbDraftType.SelectedIndex = 0;
            gbDraft.Controls.Add(_cmbDraftType);

            _btnAiDraft = MakeBtn("AI hỗ trợ soạn thảo", 190, Color.FromArgb(29, 78, 216), Color.White);
            _btnAiDraft.Location = new Point(196, 19);
            _btnAiDraft.Height = 26;
            _btnAiDraft.Click += OnAiDraftClick;
            gbDraft.Controls.Add(_btnAiDraft);

            _txtDraftBrief = new TextBox
            {
                Location = new Point(10, 52),
                Size = new Size(382, 64),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Text = "Ví dụ: Tờ trình đề xuất kinh phí nâng cấp hệ thống mạng nội bộ quý I/2027..."
            };
            gbDraft.Controls.Add(_txtDraftBrief);

            tp.Controls.Add(gbDraft);

            Panel topCtrl = new Panel
            {
                Dock = DockStyle.Top,
                Height = 90,
                BackColor = Color.FromArgb(248, 250, 252),
                Padding = new Padding(6)
            };
            topCtrl.Controls.Add(new Label { Text = "Chế độ:", Location = new Point(8, 10), AutoSize = true });
            _cmbAiMode = new ComboBox
            {
                Location = new Point(58, 6),
                Width = 286,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // RunAiReview casts SelectedIndex to AiReviewMode, so these four entries must stay in
            // the same order as that enum.
            _cmbAiMode.Items.AddRange(new object[] {
                "Rà soát toàn diện",
                "Chỉnh văn phong hành chính trang trọng",
                "Rút gọn câu văn súc tích, rõ ý",
                "Đối chiếu tính nhất quán toàn văn bản"
            });
            _cmbAiMode.SelectedIndex = 0;
            topCtrl.Controls.Add(_cmbAiMode);

            Button btnSettingsAi = MakeBtn("Key AI", 54, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            btnSettingsAi.Location = new Point(350, 5);
            btnSettingsAi.Height = 25;
            // Opens the shared settings dialog with its initial tab index set to 2.
            btnSettingsAi.Click += (s, e) => { OpenSettings(2); };
            topCtrl.Controls.Add(btnSettingsAi);

            _btnAiAnalyzeSel = MakeBtn("Rà soát đoạn chọn", 188, Color.FromArgb(29, 78, 216), Color.White);
            _btnAiAnalyzeSel.Location = new Point(6, 36);
            // The selection button asks the engine for the selection first. The whole-document
            // button below passes false and always sends the body.
            _btnAiAnalyzeSel.Click += (s, e) => { RunAiReview(preferSelection: true); };

            _btnAiAnalyzeAll = MakeBtn("Rà soát toàn văn bản", 204, Color.FromArgb(224, 242, 254), Color.FromArgb(3, 105, 161));
            _btnAiAnalyzeAll.Location = new Point(200, 36);
            _btnAiAnalyzeAll.Click += (s, e) => { RunAiReview(preferSelection: false); };

            _lblAiStatus = new Label
            {
                Text = "",
                Location = new Point(8, 68),
                Size = new Size(396, 18),
                ForeColor = Color.FromArgb(71, 85, 105)
            };

            topCtrl.Controls.AddRange(new Control[] { _btnAiAnalyzeSel, _btnAiAnalyzeAll, _lblAiStatus });
            tp.Controls.Add(topCtrl);
            // Brought in front of the draft group so it is docked after it and appears below that
            // group at the top of the tab.
            topCtrl.BringToFront();

            // --- AI Interactive Wizard & Card Panel ---
            Panel wizardPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Padding = new Padding(6)
            };

            // Navigation Panel
            Panel navPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 28,
                BackColor = Color.White,
                Padding = new Padding(0, 0, 0, 2)
            };

            _btnAiPrev = MakeBtn("◀ Trước", 72, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            _btnAiPrev.Height = 24;
            _btnAiPrev.Dock = DockStyle.Left;
            _btnAiPrev.Enabled = false;
            // Navigation passes index ±1 and relies on SelectAiSuggestionAt to clamp. The buttons
            // are also disabled at either end by UpdateAiSelectionButtons.
            _btnAiPrev.Click += (s, e) => { SelectAiSuggestionAt(_currentAiIndex - 1); };

            _btnAiNext = MakeBtn("Tiếp ▶", 72, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            _btnAiNext.Height = 24;
            _btnAiNext.Dock = DockStyle.Right;
            _btnAiNext.Enabled = false;
            _btnAiNext.Click += (s, e) => { SelectAiSuggestionAt(_currentAiIndex + 1); };

            _lblAiNav = new Label
            {
                Text = "Chưa có đề xuất",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(51, 65, 85)
            };

            // The label is added first and stays frontmost. The Right and Left buttons are docked
            // before it, and the label fills the gap between them.
            navPanel.Controls.Add(_lblAiNav);
            navPanel.Controls.Add(_btnAiPrev);
            navPanel.Controls.Add(_btnAiNext);
            wizardPanel.Controls.Add(navPanel);

            // Card Viewer
            _rtbAiCard = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.FromArgb(250, 250, 252),
                Font = new Font("Segoe UI", 9.2f),
                ScrollBars = RichTextBoxScrollBars.Vertical
            };
            wizardPanel.Controls.Add(_rtbAiCard);
            // Brought to the front so the Fill-docked card is laid out after the nav bar and
            // action row and takes the space between them.
            _rtbAiCard.BringToFront();

            // Card Action Buttons
            FlowLayoutPanel cardActionsPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 68,
                BackColor = Color.White,
                Padding = new Padding(0, 4, 0, 0),
                WrapContents = true
            };

            // The card buttons start disabled. UpdateAiSelectionButtons enables them once a
            // suggestion list exists.
            _btnAiApplySelected = MakeBtn("✓ Chấp nhận", 104, Color.FromArgb(22, 163, 74), Color.White);
            _btnAiApplySelected.Enabled = false;
            _btnAiApplySelected.Click += (s, e) => { ApplySelectedAiSuggestion(); };

            _btnAiDismissSelected = MakeBtn("✕ Bỏ qua", 84, Color.FromArgb(241, 245, 249), Color.FromArgb(15, 23, 42));
            _btnAiDismissSelected.Enabled = false;
            _btnAiDismissSelected.Click += (s, e) => { DismissSelectedAiSuggestion(); };

            _btnAiApplyAll = MakeBtn("✓ Chấp nhận tất cả", 134, Color.FromArgb(29, 78, 216), Color.White);
            _btnAiApplyAll.Enabled = false;
            _btnAiApplyAll.Click += OnApplyAllAiClick;

            _btnAiAddComments = MakeBtn("Gắn Comment AI", 122, Color.FromArgb(254, 249, 195), Color.FromArgb(133, 77, 14));
            _btnAiAddComments.Enabled = false;
            _btnAiAddComments.Click += (s, e) =>
            {
                if (_wordApp == null || _aiSuggestions == null) return;
                // Comments are built from every suggestion still in the list, not only the one
                // shown on the card.
                int count = WordFormatterEngine.AddAiCommentsToWord(_wordApp, _aiSuggestions);
                MessageBox.Show(this, string.Format("Đã gắn {0} ghi chú đề xuất của Trợ lý AI vào lề phải Word.", count), "Comment AI", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            _btnAiHighlight = MakeBtn("Tô màu vị trí", 104, Color.FromArgb(254, 243, 199), Color.FromArgb(146, 64, 14));
            _btnAiHighlight.Enabled = false;
            _btnAiHighlight.Click += (s, e) =>
            {
                if (_wordApp == null || _aiSuggestions == null) return;
                int count = WordFormatterEngine.HighlightAiSuggestionsInWord(_wordApp, _aiSuggestions);
                MessageBox.Show(this, string.Format("Đã tô màu {0} vị trí AI đề xuất điều chỉnh.", count), "Tô màu AI", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            _btnAiHighlight.Visible = false;

            cardActionsPanel.Controls.AddRange(new Control[] {
                _btnAiApplySelected, _btnAiDismissSelected, _btnAiApplyAll,
                _btnAiAddComments
            });
            wizardPanel.Controls.Add(cardActionsPanel);

            tp.Controls.Add(wizardPanel);
            wizardPanel.BringToFront();

            // Shows the placeholder hint before any review has run.
            RenderSuggestionCard(null);
            return tp;
        }

        /// <summary>
        /// Shared button factory with a fixed 29 px height and 2 px margin. Many callers override
        /// the height afterwards.
        /// </summary>
        private static Button MakeBtn(string text, int w, Color bg, Color fg)
        {
            return new Button
            {
                Text = text,
                Size = new Size(w, 29),
                BackColor = bg,
                ForeColor = fg,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Margin = new Padding(2)
            };
        }
        #endregion

        #region Profiles & State
        /// <summary>
        /// Repopulates the profile list and syncs the standard combo to _config. Both change
        /// handlers are detached while selections are set, because otherwise OnProfileChanged would
        /// reapply and save the profile, and OnStandardChanged would overwrite margins and font
        /// size with the standard's defaults.
        /// </summary>
        public void ReloadProfilesDropdown()
        {
            if (_config == null) _config = AddInConfig.Load();
            _cmbProfiles.SelectedIndexChanged -= OnProfileChanged;
            _cmbProfiles.Items.Clear();
            int idx = 0;
            if (_config.Profiles != null)
            {
                for (int i = 0; i < _config.Profiles.Count; i++)
                {
                    _cmbProfiles.Items.Add(_config.Profiles[i]);
                    // The match ignores case, and the last match wins. For example, with profiles
                    // "A" and "b" and the active name "B", index 1 is selected. When nothing
                    // matches, the first profile is selected.
                    if (string.Equals(_config.Profiles[i].ProfileName, _config.ActiveProfileName, StringComparison.OrdinalIgnoreCase))
                        idx = i;
                }
            }
            // With no profiles the combo is left without a selection, so OnProfileChanged has
            // nothing to apply.
            if (_cmbProfiles.Items.Count > 0) _cmbProfiles.SelectedIndex = idx;
            _cmbProfiles.SelectedIndexChanged += OnProfileChanged;

            // Sync Standard combobox
            if (_cmbStandard != null)
            {
                _cmbStandard.SelectedIndexChanged -= OnStandardChanged;
                IList<StandardSpec> all = DocumentStandards.GetAllSpecs();
                int sIdx = 0;
                for (int i = 0; i < all.Count; i++)
                {
                    // Picks the first spec whose type equals the active standard. If none matches,
                    // it falls back to index 0.
                    if (all[i].StandardType == _config.ActiveStandard)
                    {
                        sIdx = i;
                        break;
                    }
                }
                // Guards against the combo holding fewer items than GetAllSpecs returns now.
                if (sIdx >= 0 && sIdx < _cmbStandard.Items.Count)
                {
                    _cmbStandard.SelectedIndex = sIdx;
                }
                _cmbStandard.SelectedIndexChanged += OnStandardChanged;
            }
        }

        /// <summary>
        /// Maps the chosen index back through GetAllSpecs and sets it as the active standard. It
        /// then replaces all four margins and the body font size with that standard's defaults,
        /// discarding any custom values, saves, and reaudits against the new rules.
        /// </summary>
        private void OnStandardChanged(object sender, EventArgs e)
        {
            if (_config == null || _cmbStandard.SelectedIndex < 0) return;
            IList<StandardSpec> all = DocumentStandards.GetAllSpecs();
            // An index past the end of the current spec list is ignored rather than throwing.
            if (_cmbStandard.SelectedIndex >= all.Count) return;

            DocumentStandardType type = all[_cmbStandard.SelectedIndex].StandardType;
            _config.ActiveStandard = type;

            // Apply spec defaults to config
            StandardSpec spec = DocumentStandards.GetSpec(type);
            _config.MarginTopMm = spec.DefaultMarginTopMm;
            _config.MarginBottomMm = spec.DefaultMarginBottomMm;
            _config.MarginLeftMm = spec.DefaultMarginLeftMm;
            _config.MarginRightMm = spec.DefaultMarginRightMm;
            _config.BodyFontSizePt = spec.DefaultBodyFontSizePt;

            _config.Save();
            RefreshAudit();
        }

        /// <summary>
        /// Applies the chosen profile to the config and saves it. Unlike a standard change, this
        /// handler does not rerun the audit.
        /// </summary>
        private void OnProfileChanged(object sender, EventArgs e)
        {
            AgencyProfile selected = _cmbProfiles.SelectedItem as AgencyProfile;
            if (selected != null && _config != null)
            {
                _config.ApplyProfile(selected);
                _config.Save();
            }
        }

        /// <summary>
        /// Does nothing without a Word object. Otherwise it replaces _report, shows its summary
        /// line and rebuilds the list through the current filter.
        /// </summary>
        public void RefreshAudit()
        {
            if (_wordApp == null) return;
            _report = WordFormatterEngine.AuditDocument(_wordApp, _config);
            _lblSummary.Text = _report.SummaryText;
            PopulateFindingsList();
        }

        private void PopulateFindingsList()
        {
            // BeginUpdate and EndUpdate keep the list from redrawing once per added row.
            _lvFindings.BeginUpdate();
            _lvFindings.Items.Clear();

            if (_report != null)
            {
                int filterIdx = _cmbFilter.SelectedIndex;
                foreach (TextFinding f in _report.Findings)
                {
                    // Only these four categories count as layout issues. Spelling, capitalization
                    // and any other category fall under filter index 2.
                    bool isFormatIssue = f.Category == IssueCategory.PageAndMargin ||
                                        f.Category == IssueCategory.FontAndParagraph ||
                                        f.Category == IssueCategory.PageNumbering ||
                                        f.Category == IssueCategory.HeaderAndStructure;

                    if (filterIdx == 1 && !isFormatIssue) continue;
                    if (filterIdx == 2 && isFormatIssue) continue;

                    ListViewItem lvi = new ListViewItem(CategoryLabel(f.Category));
                    // A paragraph index of 0 or below marks a document-wide finding and is shown
                    // as a general entry instead of a number.
                    lvi.SubItems.Add(f.ParagraphIndex > 0 ? f.ParagraphIndex.ToString() : "Chung");
                    lvi.SubItems.Add(f.OriginalText ?? "");
                    // When there is no suggested text, the column shows one placeholder for
                    // auto-fixable findings and another for those that need a manual check.
                    lvi.SubItems.Add(f.SuggestedText ?? (f.CanAutoFix ? "(Tự động)" : "(Kiểm tra)"));
                    lvi.SubItems.Add(f.Description ?? "");
                    lvi.Tag = f;

                    // Errors are drawn red, warnings amber, and every other severity blue.
                    if (f.Severity == IssueSeverity.Error) lvi.ForeColor = Color.FromArgb(185, 28, 28);
                    else if (f.Severity == IssueSeverity.Warning) lvi.ForeColor = Color.FromArgb(180, 83, 9);
                    else lvi.ForeColor = Color.FromArgb(30, 64, 175);

                    _lvFindings.Items.Add(lvi);
                }
            }
            _lvFindings.EndUpdate();
            // Clearing the items also clears the selection, so after a rebuild the fix button is
            // always disabled until a row is chosen.
            _btnFixSelected.Enabled = (_lvFindings.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Also fires when the selection is cleared, which keeps the fix button state in step. With
        /// MultiSelect off, item 0 is the only selected row, and it is shown in Word.
        /// </summary>
        private void OnFindingSelected(object sender, EventArgs e)
        {
            _btnFixSelected.Enabled = (_lvFindings.SelectedItems.Count > 0);
            if (_lvFindings.SelectedItems.Count > 0 && _wordApp != null)
            {
                TextFinding f = _lvFindings.SelectedItems[0].Tag as TextFinding;
                if (f != null)
                {
                    WordFormatterEngine.SelectFindingInWord(_wordApp, f);
                }
            }
        }

        /// <summary>
        /// Findings that cannot be fixed automatically only show a notice. For the rest, the audit
        /// is rerun only when the engine reports that the fix succeeded.
        /// </summary>
        private void FixSelectedFinding()
        {
            if (_lvFindings.SelectedItems.Count == 0 || _wordApp == null) return;
            TextFinding f = _lvFindings.SelectedItems[0].Tag as TextFinding;
            if (f == null) return;

            if (!f.CanAutoFix)
            {
                MessageBox.Show(this, "Mục này mang tính cảnh báo cấu trúc/ngữ cảnh. Vui lòng xem trực tiếp trong tài liệu Word.", "Lưu ý", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (WordFormatterEngine.FixSingleFinding(_wordApp, f, _config))
            {
                RefreshAudit();
            }
        }

        private void OnDiffPreviewClick(object sender, EventArgs e)
        {
            if (_wordApp == null) return;
            // The preview list is built first. An empty list ends the action with a notice instead
            // of opening the dialog.
            List<DiffPreviewItem> items = WordFormatterEngine.BuildSpellingDiffPreview(_wordApp, _config);
            if (items.Count == 0)
            {
                MessageBox.Show(this, "Không tìm thấy lỗi chính tả, dấu câu hoặc viết hoa cần sửa tự động.", "Kết quả", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (DiffPreviewForm dlg = new DiffPreviewForm(items))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The same list instance given to the dialog is passed to
                    // ApplyDiffPreviewItems after OK. The returned count is the number of
                    // paragraphs reported as changed.
                    int count = WordFormatterEngine.ApplyDiffPreviewItems(_wordApp, items);
                    RefreshAudit();
                    MessageBox.Show(this, string.Format("Đã áp dụng sửa chính tả/viết hoa trên {0} đoạn văn bản.", count), "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void OnExportHtmlClick(object sender, EventArgs e)
        {
            // Tries to create a report when none exists yet. Without a Word object RefreshAudit
            // returns early and the report stays as it was.
            if (_report == null) RefreshAudit();
            using (SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "HTML Report (*.html)|*.html",
                FileName = "BaoCao-TheThuc-PRIRENIA0.html"
            })
            {
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    // The fallback label is used when no document is open or when reading from
                    // Word fails.
                    string docPath = "Tài liệu Word";
                    try
                    {
                        dynamic app = _wordApp;
                        // Checks the document count before reading ActiveDocument, because that
                        // property fails when no document is open. Any other failure is swallowed,
                        // so the export still goes ahead with the fallback name.
                        if (app != null && (int)app.Documents.Count > 0)
                        {
                            docPath = (string)app.ActiveDocument.Name;
                        }
                    }
                    catch { }

                    WordFormatterEngine.ExportAuditReportHtml(_report, docPath, sfd.FileName);
                    MessageBox.Show(this, "Đã xuất báo cáo kiểm tra ra tệp:\n" + sfd.FileName, "Xuất báo cáo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// The dialog receives the shared config. On OK the profile and standard combos are
        /// resynced and the audit is rerun. On cancel nothing here is refreshed.
        /// </summary>
        public void OpenSettings(int initialTab = 0)
        {
            using (SettingsForm dlg = new SettingsForm(_config, initialTab))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    ReloadProfilesDropdown();
                    RefreshAudit();
                }
            }
        }
        #endregion

        #region AI Operations
        /// <summary>
        /// Checks the brief, disables the AI launch buttons and starts the draft on a worker
        /// thread. The Word insertion and all label updates happen on the UI thread once the draft
        /// returns.
        /// </summary>
        private void OnAiDraftClick(object sender, EventArgs e)
        {
            if (_wordApp == null) return;
            string brief = (_txtDraftBrief.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(brief))
            {
                MessageBox.Show(this, "Vui lòng nhập tóm tắt nội dung văn bản cần AI soạn thảo.", "Thiếu nội dung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Relies on the draft-type combo listing TemplateKind values in enum order, starting
            // at 0.
            TemplateKind kind = (TemplateKind)_cmbDraftType.SelectedIndex;
            // Captured into locals on the UI thread, so the worker and its callbacks use the
            // config and profile in effect at the click.
            AddInConfig cfgSnapshot = _config;
            AgencyProfile profile = cfgSnapshot.GetActiveProfile();

            SetAiButtonsEnabled(false);
            _lblAiStatus.ForeColor = Color.FromArgb(30, 64, 175);
            _lblAiStatus.Text = "AI đang soạn thảo văn bản " + DocumentTemplates.GetTemplateDisplayName(kind) + " chuẩn NĐ 30...";

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // The drafting call runs on the thread-pool thread. Any exception it raises
                    // lands in the outer catch below.
                    AiDraftResult result = AiReviewerService.DraftAdministrativeDocument(kind, brief, profile, cfgSnapshot);

                    this.BeginInvoke(new Action(() =>
                    {
                        // The buttons are re-enabled before the insertion, so a failure while
                        // writing into Word still leaves them usable.
                        SetAiButtonsEnabled(true);
                        try
                        {
                            // The summary, the recipient or basis, and the body paragraphs from
                            // the draft are written into the chosen template's layout.
                            WordFormatterEngine.InsertFullTemplateWithContent(_wordApp, kind, cfgSnapshot,
                                result.Summary, result.RecipientOrBasis, result.BodyParagraphs);

                            _lblAiStatus.ForeColor = Color.FromArgb(21, 128, 61);
                            _lblAiStatus.Text = "Đã soạn thảo và đổ nội dung vào khung chuẩn NĐ 30!";
                            RefreshAudit();
                        }
                        catch (Exception insEx)
                        {
                            _lblAiStatus.ForeColor = Color.FromArgb(185, 28, 28);
                            _lblAiStatus.Text = "Lỗi AI: " + insEx.Message;
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // BeginInvoke throws InvalidOperationException when the control has no window
                    // handle, for example after it is closed. That case is swallowed so the worker
                    // thread does not fail.
                    try
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            _lblAiStatus.ForeColor = Color.FromArgb(185, 28, 28);
                            _lblAiStatus.Text = "Lỗi AI: " + ex.Message;
                            SetAiButtonsEnabled(true);
                        }));
                    }
                    catch (InvalidOperationException) { }
                }
            });
        }

        /// <summary>
        /// Chooses the text to send, confirms with the user when no selection exists, and then runs
        /// the review on a worker thread. The returned suggestions replace the current list on the
        /// UI thread.
        /// </summary>
        private void RunAiReview(bool preferSelection)
        {
            if (_wordApp == null) return;
            bool hasSelection;
            // Relies on the mode combo matching AiReviewMode order.
            AiReviewMode mode = (AiReviewMode)_cmbAiMode.SelectedIndex;
            // Returns the selection when there is one, otherwise the whole body, and reports which
            // case applied. The whole-document button and a consistency check always take the body.
            string text = WordFormatterEngine.GetSelectedOrBodyText(_wordApp, out hasSelection,
                preferSelection && mode != AiReviewMode.ConsistencyCheck);

            // This prompt appears only for the selection button outside consistency mode when
            // nothing is selected. For example, in mode 0 with no selection, hasSelection is false
            // and the user is asked. Answering Yes continues with the body text already read.
            if (preferSelection && !hasSelection && mode != AiReviewMode.ConsistencyCheck)
            {
                DialogResult dr = MessageBox.Show(this,
                    "Bạn chưa bôi đen đoạn văn nào. Bạn có muốn AI rà soát toàn bộ văn bản không?",
                    "Trợ lý AI", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr != DialogResult.Yes) return;
            }

            // Empty or whitespace-only text stops here, before the buttons are disabled, so
            // nothing needs to be re-enabled.
            if (string.IsNullOrWhiteSpace(text))
            {
                MessageBox.Show(this, "Tài liệu chưa có nội dung.", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            SetAiButtonsEnabled(false);
            _lblAiStatus.Text = "AI đang phân tích văn bản...";
            _lblAiStatus.ForeColor = Color.FromArgb(30, 64, 175);

            AddInConfig cfgSnapshot = _config;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // The progress callback runs on the worker and posts label updates to the UI
                    // thread. With total 5 and curr 2 the label reads part 2/5; with a single part
                    // a generic message is shown.
                    List<AiSuggestion> results = AiReviewerService.ReviewDocument(text, mode, cfgSnapshot, (curr, total) =>
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            _lblAiStatus.Text = total > 1
                                ? string.Format("AI đang rà soát phần {0}/{1} của văn bản...", curr, total)
                                : "AI đang rà soát và tạo thẻ đề xuất điều chỉnh...";
                        }));
                    });

                    this.BeginInvoke(new Action(() =>
                    {
                        // A null result is treated as no suggestions. PopulateAiList then shows
                        // the first card or the placeholder.
                        _aiSuggestions = results ?? new List<AiSuggestion>();
                        PopulateAiList();
                        _lblAiStatus.ForeColor = Color.FromArgb(21, 128, 61);
                        _lblAiStatus.Text = _aiSuggestions.Count == 0
                            ? "Tuyệt vời! AI không phát hiện lỗi hay đề xuất điều chỉnh nào."
                            : string.Format("AI tìm thấy {0} đề xuất điều chỉnh.", _aiSuggestions.Count);
                        SetAiButtonsEnabled(true);
                    }));
                }
                catch (Exception ex)
                {
                    try
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            _lblAiStatus.ForeColor = Color.FromArgb(185, 28, 28);
                            _lblAiStatus.Text = "Lỗi AI: " + ex.Message;
                            SetAiButtonsEnabled(true);
                        }));
                    }
                    catch (InvalidOperationException) { }
                }
            });
        }

        /// <summary>
        /// Toggles only the three buttons that start AI work, so a second request cannot start
        /// while one is running. The card buttons are managed separately by
        /// UpdateAiSelectionButtons.
        /// </summary>
        private void SetAiButtonsEnabled(bool enabled)
        {
            _btnAiAnalyzeSel.Enabled = enabled;
            _btnAiAnalyzeAll.Enabled = enabled;
            _btnAiDraft.Enabled = enabled;
        }

        /// <summary>
        /// Shows the first suggestion when there is one. Otherwise it resets the index to -1, shows
        /// the placeholder and disables the card buttons.
        /// </summary>
        private void PopulateAiList()
        {
            if (_aiSuggestions != null && _aiSuggestions.Count > 0)
            {
                SelectAiSuggestionAt(0);
            }
            else
            {
                _currentAiIndex = -1;
                RenderSuggestionCard(null);
                UpdateAiSelectionButtons();
            }
        }

        /// <summary>
        /// Clamps the index into range, makes it current, redraws the card and buttons, and selects
        /// the original text in Word. With 3 suggestions, index 5 becomes 2 and -1 becomes 0. An
        /// empty list resets to the placeholder.
        /// </summary>
        private void SelectAiSuggestionAt(int index)
        {
            if (_aiSuggestions == null || _aiSuggestions.Count == 0)
            {
                _currentAiIndex = -1;
                RenderSuggestionCard(null);
                UpdateAiSelectionButtons();
                return;
            }

            if (index < 0) index = 0;
            if (index >= _aiSuggestions.Count) index = _aiSuggestions.Count - 1;

            _currentAiIndex = index;
            AiSuggestion s = _aiSuggestions[_currentAiIndex];
            RenderSuggestionCard(s);
            UpdateAiSelectionButtons();

            // Suggestions without original text, which are general remarks, are shown but nothing
            // is selected in the document.
            if (s != null && !string.IsNullOrWhiteSpace(s.Original) && _wordApp != null)
            {
                WordFormatterEngine.SelectSnippetInWord(_wordApp, s.Original);
            }
        }

        /// <summary>
        /// Derives every card button state from the list and current index. At index 0 of 3 the
        /// label reads 1 / 3, Previous is disabled and Next is enabled.
        /// </summary>
        private void UpdateAiSelectionButtons()
        {
            bool hasSuggestions = _aiSuggestions != null && _aiSuggestions.Count > 0;
            bool hasSel = hasSuggestions && _currentAiIndex >= 0 && _currentAiIndex < _aiSuggestions.Count;

            _btnAiApplySelected.Enabled = hasSel;
            _btnAiDismissSelected.Enabled = hasSel;
            // Apply-all and comments need only a non-empty list. Accepting or dismissing one item
            // also needs a valid current index.
            _btnAiApplyAll.Enabled = hasSuggestions;
            _btnAiAddComments.Enabled = hasSuggestions;
            _btnAiHighlight.Enabled = hasSuggestions;

            _btnAiPrev.Enabled = hasSel && _currentAiIndex > 0;
            _btnAiNext.Enabled = hasSel && _currentAiIndex < _aiSuggestions.Count - 1;

            if (hasSel)
            {
                _lblAiNav.Text = string.Format("Đề xuất {0} / {1}", _currentAiIndex + 1, _aiSuggestions.Count);
            }
            else
            {
                _lblAiNav.Text = "Chưa có đề xuất";
            }
        }

        /// <summary>
        /// Draws the card in order: the category in brackets, the reason, the original text struck
        /// through in red, an arrow, and the suggestion in bold green. When there is more than one
        /// suggestion, a list follows with the current one marked. _currentAiIndex must be set
        /// before this runs, or the wrong line is marked.
        /// </summary>
        private void RenderSuggestionCard(AiSuggestion s)
        {
            // The text is cleared before each draw. Each font and color set below applies only to
            // the text appended next.
            _rtbAiCard.Clear();
            if (s == null)
            {
                _rtbAiCard.SelectionColor = Color.FromArgb(100, 116, 139);
                _rtbAiCard.AppendText("Bấm \"Rà soát đoạn chọn\" hoặc \"Rà soát toàn văn bản\" để nhận đề xuất chỉnh sửa từ Trợ lý AI.");
                return;
            }

            _rtbAiCard.SelectionFont = new Font("Segoe UI", 9.0f, FontStyle.Bold);
            _rtbAiCard.SelectionColor = Color.FromArgb(30, 64, 175);
            // A missing category falls back to a generic label so the bracket is never empty.
            _rtbAiCard.AppendText("[" + (s.Category ?? "Đề xuất") + "] ");

            _rtbAiCard.SelectionFont = new Font("Segoe UI", 9.0f, FontStyle.Regular);
            _rtbAiCard.SelectionColor = Color.FromArgb(51, 65, 85);
            _rtbAiCard.AppendText((s.Reason ?? "") + "\n\n");

            if (!string.IsNullOrEmpty(s.Original))
            {
                _rtbAiCard.SelectionFont = new Font("Segoe UI", 9.5f, FontStyle.Strikeout);
                _rtbAiCard.SelectionColor = Color.FromArgb(185, 28, 28);
                _rtbAiCard.AppendText(s.Original);
            }
            if (!string.IsNullOrEmpty(s.Suggested))
            {
                _rtbAiCard.SelectionFont = new Font("Segoe UI", 9.5f, FontStyle.Bold);
                _rtbAiCard.SelectionColor = Color.FromArgb(71, 85, 105);
                _rtbAiCard.AppendText("  →  ");

                _rtbAiCard.SelectionFont = new Font("Segoe UI", 9.5f, FontStyle.Bold);
                _rtbAiCard.SelectionColor = Color.FromArgb(21, 128, 61);
                _rtbAiCard.AppendText(s.Suggested);
            }

            // The list is shown only when there is more than one suggestion, since a single card
            // already shows everything.
            if (_aiSuggestions != null && _aiSuggestions.Count > 1)
            {
                _rtbAiCard.SelectionFont = new Font("Segoe UI", 8.2f, FontStyle.Regular);
                _rtbAiCard.SelectionColor = Color.FromArgb(148, 163, 184);
                _rtbAiCard.AppendText("\n\n────────────────────────────────────────\nDanh sách đề xuất:\n");

                for (int i = 0; i < _aiSuggestions.Count; i++)
                {
                    AiSuggestion sug = _aiSuggestions[i];
                    bool isSelected = (i == _currentAiIndex);
                    _rtbAiCard.SelectionFont = new Font("Segoe UI", 8.2f, isSelected ? FontStyle.Bold : FontStyle.Regular);
                    _rtbAiCard.SelectionColor = isSelected ? Color.FromArgb(29, 78, 216) : Color.FromArgb(71, 85, 105);

                    // Line breaks are flattened to spaces so each suggestion takes one line in the
                    // list.
                    string origShort = (sug.Original ?? "").Replace("\r", " ").Replace("\n", " ");
                    string suggShort = (sug.Suggested ?? "").Replace("\r", " ").Replace("\n", " ");
                    _rtbAiCard.AppendText(string.Format("{0} {1}. {2} → {3}\n", isSelected ? "▶" : "•", i + 1, origShort, suggShort));
                }
            }
        }

        /// <summary>
        /// Writes the current suggestion into Word and removes it from the list. The card then
        /// moves to the item that took its place, or to the new last item.
        /// </summary>
        private void ApplySelectedAiSuggestion()
        {
            if (_aiSuggestions == null || _currentAiIndex < 0 || _currentAiIndex >= _aiSuggestions.Count || _wordApp == null) return;
            int currIdx = _currentAiIndex;
            AiSuggestion s = _aiSuggestions[currIdx];
            if (s == null) return;

            // A suggestion without both original and suggested text is a general remark. It is
            // shown as a notice and stays in the list.
            if (string.IsNullOrEmpty(s.Original) || string.IsNullOrEmpty(s.Suggested))
            {
                MessageBox.Show(this, "Mục này là cảnh báo tổng quan: " + s.Reason, "Gợi ý AI", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // On failure the engine reports false, the suggestion is kept, and the user is told
            // that the exact original phrase was not found.
            bool ok = WordFormatterEngine.ReplaceTextInDocument(_wordApp, s.Original, s.Suggested);
            if (ok)
            {
                _aiSuggestions.RemoveAt(currIdx);
                if (_aiSuggestions.Count > 0)
                {
                    // The same position now holds the next suggestion. For example, with 4 items,
                    // applying index 3 leaves 3 items and selects min(3, 2) = 2.
                    SelectAiSuggestionAt(Math.Min(currIdx, _aiSuggestions.Count - 1));
                }
                else
                {
                    PopulateAiList();
                }
                // The audit is rerun because the replacement may have changed spelling or layout
                // findings.
                RefreshAudit();
            }
            else
            {
                MessageBox.Show(this, "Không tìm thấy cụm từ gốc khớp chính xác trong tài liệu.", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Removes the current suggestion from the list only. The document is not touched and no
        /// reaudit is needed.
        /// </summary>
        private void DismissSelectedAiSuggestion()
        {
            if (_aiSuggestions == null || _currentAiIndex < 0 || _currentAiIndex >= _aiSuggestions.Count) return;
            int currIdx = _currentAiIndex;
            _aiSuggestions.RemoveAt(currIdx);

            if (_aiSuggestions.Count > 0)
            {
                SelectAiSuggestionAt(Math.Min(currIdx, _aiSuggestions.Count - 1));
            }
            else
            {
                PopulateAiList();
            }
        }

        /// <summary>
        /// Tries every suggestion in list order and keeps the ones not applied, whether they are
        /// general remarks or their original text was not found, as the new list. For example, with
        /// 5 suggestions, one lacking a replacement and one not found, 3 are applied and 2 remain.
        /// </summary>
        private void OnApplyAllAiClick(object sender, EventArgs e)
        {
            if (_wordApp == null || _aiSuggestions == null) return;
            int applied = 0;
            List<AiSuggestion> failed = new List<AiSuggestion>();
            foreach (AiSuggestion s in _aiSuggestions)
            {
                if (!string.IsNullOrEmpty(s.Original) && !string.IsNullOrEmpty(s.Suggested))
                {
                    // Each replacement runs on the document as already changed by the earlier ones
                    // in this loop.
                    if (WordFormatterEngine.ReplaceTextInDocument(_wordApp, s.Original, s.Suggested))
                    {
                        applied++;
                    }
                    else
                    {
                        failed.Add(s);
                    }
                }
                else
                {
                    failed.Add(s);
                }
            }
            // The list is replaced rather than edited inside the foreach, which would throw, and
            // PopulateAiList then shows the first remaining item.
            _aiSuggestions = failed;
            PopulateAiList();
            MessageBox.Show(this, string.Format("Đã chấp nhận và áp dụng {0} đề xuất AI vào văn bản.", applied), "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
            RefreshAudit();
        }
        #endregion

        /// <summary>
        /// Short labels for the findings list's first column. Any category not listed here gets the
        /// generic fallback label.
        /// </summary>
        private static string CategoryLabel(IssueCategory cat)
        {
            switch (cat)
            {
                case IssueCategory.PageAndMargin: return "Khổ giấy & Lề";
                case IssueCategory.FontAndParagraph: return "Phông & Đoạn";
                case IssueCategory.PageNumbering: return "Đánh số trang";
                case IssueCategory.HeaderAndStructure: return "Cấu trúc/PL III";
                case IssueCategory.SpellingAndPunctuation: return "Chính tả & Âm";
                case IssueCategory.CapitalizationPRIRENIA0: return "Viết hoa NĐ30";
                default: return "Khác";
            }
        }
    }
}

/*
 * A Windows Forms dialog with two tabs: one edits a library of legal-basis groups and inserts the
 * selected group into Word, the other lists outdated legal citations found in the active document
 * and replaces them. The constructor loads the library through LegalBasisService, builds the
 * controls, fills the group list and runs a first scan, in that order. Each add, save and delete
 * writes the whole library back through LegalBasisService at once. Group positions in the ListBox
 * match positions in _library.Groups, so a list index is used directly as a Groups index. Row
 * selection reaches Word through dynamic late binding on _wordApp, while scanning, inserting and
 * replacing are left to the service.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Kho Căn cứ Pháp lý Động & Phát hiện Văn bản Hết hiệu lực.
    /// </summary>
    public class LegalBasisForm : Form
    {
        /// <summary>
        /// Held as a plain object and passed unchanged to every service call; it may be null, which
        /// OnSelectOutdatedRow checks before touching Word.
        /// </summary>
        private readonly object _wordApp;
        private readonly AddInConfig _config;

        /// <summary>
        /// Its Groups order must match the ListBox items one to one, since ReloadGroupsList adds
        /// them in list order and handlers index Groups with the ListBox's SelectedIndex.
        /// </summary>
        private LegalLibraryData _library;

        // Bảng chọn Thư viện
        private ListBox _lstGroups;
        private TextBox _txtGroupName;
        private TextBox _txtGroupCat;
        private TextBox _txtGroupLines;

        // Bảng cảnh báo
        private ListView _lvOutdated;
        private Label _lblScanStatus;
        private Button _btnReplaceOutdated;
        /// <summary>
        /// Replaced as a whole on each scan; every finding is also the Tag of its ListView row, and
        /// the replace-all handler walks this list rather than the rows.
        /// </summary>
        private List<OutdatedCitationFinding> _findings = new List<OutdatedCitationFinding>();

        public LegalBasisForm(object wordApp, AddInConfig config)
        {
            _wordApp = wordApp;
            // A null config from the caller falls back to a freshly loaded one.
            _config = config ?? AddInConfig.Load();
            _library = LegalBasisService.LoadLibrary();

            // The controls must exist before the next two calls write into them.
            InitializeUi();
            // Selects the first group when there is one, which fills the edit fields through
            // OnGroupSelected.
            ReloadGroupsList(0);
            // Scanning here means the warning tab is already filled when the dialog opens.
            RunOutdatedScan();
        }

        private void InitializeUi()
        {
            Text = "Kho Căn cứ Pháp lý 1-Click & Cảnh báo Văn bản Hết hiệu lực";
            Size = new Size(920, 560);
            MinimumSize = new Size(800, 480);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9.2f);
            BackColor = Color.FromArgb(248, 250, 252);

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            // Added before the pages, so they take the form's size instead of the default one.
            Controls.Add(tabs);
            tabs.TabPages.Add(BuildClauseLibraryTab());
            tabs.TabPages.Add(BuildOutdatedCheckTab());

            // Panel Nút đáy
            Panel footer = new Panel { Dock = DockStyle.Bottom, Height = 46, BackColor = Color.White, Padding = new Padding(12, 7, 12, 7) };
            // Docked before the right-anchored close button is placed, so it keeps its place.
            Controls.Add(footer);
            Label lblHint = new Label { Text = "Mẹo: Căn cứ pháp lý được chèn tự động định dạng Times New Roman, chữ in nghiêng, thụt dòng chuẩn Phụ lục I NĐ 30.", Location = new Point(14, 13), AutoSize = true, ForeColor = Color.FromArgb(71, 85, 105) };
            footer.Controls.Add(lblHint);
            // Anchored right, so it keeps its distance from the footer's right edge as the form is
            // resized.
            Button btnClose = new Button { Text = "Đóng", Size = new Size(92, 30), Location = new Point(800, 8), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btnClose.Click += (s, e) => Close();
            footer.Controls.Add(btnClose);
            // Docking is laid out from the back of the z-order forward, so bringing the tabs to
            // the front makes them fill only the space the bottom footer leaves.
            tabs.BringToFront();
        }

        private TabPage BuildClauseLibraryTab()
        {
            TabPage page = new TabPage("Kho Căn cứ Pháp lý mẫu (1-Click)");
            page.BackColor = Color.FromArgb(248, 250, 252);
            page.Padding = new Padding(10);
            // Its size inside the tabs, set before the split is docked in so the split is not squeezed.
            page.Size = new Size(905, 461);

            SplitContainer split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                // Sized first, so the splitter distance is not cut to the default 150 width.
                Size = new Size(885, 441),
                SplitterDistance = 320,
                FixedPanel = FixedPanel.Panel1
            };

            // ListBox Các bộ mẫu
            Label lblGroups = new Label { Text = "Danh mục bộ Căn cứ:", Dock = DockStyle.Top, Height = 24, Font = new Font("Segoe UI", 9.2f, FontStyle.Bold) };
            // IntegralHeight off lets the list fill its docked height exactly instead of snapping
            // to whole rows.
            _lstGroups = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            _lstGroups.SelectedIndexChanged += OnGroupSelected;

            FlowLayoutPanel groupBar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 38, FlowDirection = FlowDirection.LeftToRight, Padding = new Padding(0, 4, 0, 0) };
            Button btnAdd = new Button { Text = "+ Thêm bộ mới", Size = new Size(125, 30) };
            btnAdd.Click += OnAddGroupClick;
            Button btnDel = new Button { Text = "Xóa bộ chọn", Size = new Size(115, 30) };
            btnDel.Click += OnDeleteGroupClick;
            groupBar.Controls.Add(btnAdd);
            groupBar.Controls.Add(btnDel);

            split.Panel1.Controls.Add(_lstGroups);
            split.Panel1.Controls.Add(lblGroups);
            split.Panel1.Controls.Add(groupBar);
            // Brought to the front so it is docked after the top label and bottom button bar and
            // fills the height between them.
            _lstGroups.BringToFront();

            // Form chỉnh sửa
            Panel editPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8, 0, 0, 0) };
            // Docked before its anchored fields are placed, so they keep their places.
            split.Panel2.Controls.Add(editPanel);
            editPanel.Controls.Add(new Label { Text = "Tên bộ căn cứ:", Location = new Point(8, 4), AutoSize = true });
            // Stretches with the panel's width, while the category label and box are anchored
            // right and move with the right edge.
            _txtGroupName = new TextBox { Location = new Point(8, 24), Width = 360, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            editPanel.Controls.Add(_txtGroupName);
            editPanel.Controls.Add(new Label { Text = "Nhóm lĩnh vực:", Location = new Point(380, 4), AutoSize = true, Anchor = AnchorStyles.Top | AnchorStyles.Right });
            _txtGroupCat = new TextBox { Location = new Point(380, 24), Width = 175, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            editPanel.Controls.Add(_txtGroupCat);

            editPanel.Controls.Add(new Label { Text = "Các dòng căn cứ (mỗi dòng là 1 đoạn 'Căn cứ ...;'):", Location = new Point(8, 56), AutoSize = true });
            // Each text line becomes one entry of the group's Lines when saved, and
            // OnGroupSelected shows one entry per line.
            _txtGroupLines = new TextBox
            {
                Location = new Point(8, 78),
                Size = new Size(547, 305),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Font = new Font("Times New Roman", 11.5f, FontStyle.Italic),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            editPanel.Controls.Add(_txtGroupLines);

            Panel actionBar = new Panel { Dock = DockStyle.Bottom, Height = 42 };
            Button btnSave = new Button { Text = "Lưu chỉnh sửa vào Kho", Location = new Point(8, 6), Size = new Size(165, 32) };
            btnSave.Click += OnSaveGroupClick;
            actionBar.Controls.Add(btnSave);

            Button btnInsert = new Button
            {
                Text = "Chèn vào vị trí con trỏ Word",
                Location = new Point(183, 6),
                Size = new Size(220, 32),
                BackColor = Color.FromArgb(37, 99, 235),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.2f, FontStyle.Bold)
            };
            btnInsert.FlatAppearance.BorderSize = 0;
            btnInsert.Click += OnInsertBlockClick;
            actionBar.Controls.Add(btnInsert);

            editPanel.Controls.Add(actionBar);
            page.Controls.Add(split);

            return page;
        }

        private TabPage BuildOutdatedCheckTab()
        {
            TabPage page = new TabPage("Cảnh báo Văn bản Hết hiệu lực");
            page.BackColor = Color.FromArgb(248, 250, 252);
            page.Padding = new Padding(10);

            Panel topBar = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Color.White, Padding = new Padding(10, 8, 10, 6) };
            _lblScanStatus = new Label
            {
                Text = "Đang kiểm tra các viện dẫn pháp lý trong văn bản...",
                Location = new Point(10, 10),
                AutoSize = true,
                Font = new Font("Segoe UI", 9.2f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 64, 175)
            };
            topBar.Controls.Add(_lblScanStatus);
            page.Controls.Add(topBar);

            _lvOutdated = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            _lvOutdated.Columns.Add("Đoạn", 58);
            _lvOutdated.Columns.Add("Cụm từ phát hiện", 180);
            _lvOutdated.Columns.Add("Văn bản hết hiệu lực", 190);
            _lvOutdated.Columns.Add("Văn bản thay thế hiện hành", 230);
            _lvOutdated.Columns.Add("Ghi chú", 210);
            _lvOutdated.SelectedIndexChanged += OnSelectOutdatedRow;
            _lvOutdated.DoubleClick += OnReplaceOutdatedClick;
            page.Controls.Add(_lvOutdated);
            // Brought to the front so it is docked after the top and bottom bars and takes the
            // remaining area.
            _lvOutdated.BringToFront();

            Panel bottomBar = new Panel { Dock = DockStyle.Bottom, Height = 44, BackColor = Color.White };
            Button btnRescan = new Button { Text = "Quét lại văn bản", Location = new Point(10, 7), Size = new Size(135, 30) };
            btnRescan.Click += (s, e) => RunOutdatedScan();
            bottomBar.Controls.Add(btnRescan);

            _btnReplaceOutdated = new Button
            {
                Text = "Thay bằng văn bản mới",
                Location = new Point(155, 7),
                Size = new Size(185, 30),
                Enabled = false,
                BackColor = Color.FromArgb(217, 119, 6),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            _btnReplaceOutdated.FlatAppearance.BorderSize = 0;
            _btnReplaceOutdated.Click += OnReplaceOutdatedClick;
            bottomBar.Controls.Add(_btnReplaceOutdated);

            Button btnReplaceAll = new Button { Text = "Thay thế tất cả", Location = new Point(350, 7), Size = new Size(135, 30) };
            // Tries every finding from the last scan and counts the successes; for example with 3
            // findings of which 2 are replaced, the list is rescanned and the message reports 2.
            // When none succeed, nothing is rescanned and no message appears.
            btnReplaceAll.Click += (s, e) =>
            {
                int count = 0;
                foreach (OutdatedCitationFinding f in _findings)
                {
                    if (LegalBasisService.ReplaceOutdatedCitation(_wordApp, f))
                        count++;
                }

                if (count > 0)
                {
                    RunOutdatedScan();
                    MessageBox.Show(string.Format("Đã cập nhật {0} viện dẫn pháp lý sang văn bản hiện hành.", count), "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            bottomBar.Controls.Add(btnReplaceAll);
            page.Controls.Add(bottomBar);

            return page;
        }

        /// <summary>
        /// Rebuilds the items from _library.Groups and clamps the requested index into range: 5
        /// with three groups selects 2, and -1 selects 0. Setting SelectedIndex fills the edit
        /// fields through OnGroupSelected.
        /// </summary>
        private void ReloadGroupsList(int selectIndex)
        {
            _lstGroups.Items.Clear();
            foreach (LegalBasisGroup g in _library.Groups)
            {
                _lstGroups.Items.Add(g);
            }

            if (_lstGroups.Items.Count > 0)
            {
                int idx = Math.Max(0, Math.Min(selectIndex, _lstGroups.Items.Count - 1));
                _lstGroups.SelectedIndex = idx;
            }
            else
            {
                // With no groups there is no selection event to refresh the fields, so they are
                // cleared here.
                _txtGroupName.Text = "";
                _txtGroupCat.Text = "";
                _txtGroupLines.Text = "";
            }
        }

        private void OnGroupSelected(object sender, EventArgs e)
        {
            LegalBasisGroup g = _lstGroups.SelectedItem as LegalBasisGroup;
            // A null item, for example while the list is being cleared, leaves the fields as they
            // are.
            if (g == null)
                return;

            _txtGroupName.Text = g.GroupName ?? "";
            _txtGroupCat.Text = g.Category ?? "";
            // Lines are joined one per text line, the same form SaveCurrentGroupFromFields splits
            // back apart.
            _txtGroupLines.Text = g.Lines != null ? string.Join(Environment.NewLine, g.Lines.ToArray()) : "";
        }

        /// <summary>
        /// Copies the edit fields into the group at the selected index, writes the library and
        /// reloads the list on the same index so a changed name shows in the ListBox. With nothing
        /// selected it returns without saving.
        /// </summary>
        private void SaveCurrentGroupFromFields()
        {
            int idx = _lstGroups.SelectedIndex;
            if (idx < 0 || idx >= _library.Groups.Count)
                return;

            LegalBasisGroup g = _library.Groups[idx];
            g.GroupName = (_txtGroupName.Text ?? "").Trim();
            g.Category = (_txtGroupCat.Text ?? "").Trim();
            // A fresh list replaces the old one, so lines deleted from the text box are removed
            // from the group.
            g.Lines = new List<string>();

            string raw = _txtGroupLines.Text ?? "";
            // Splitting on all three newline forms and then trimming turns "Căn cứ A;\r\n\r\n  Căn
            // cứ B; " into two lines; whitespace-only pieces survive RemoveEmptyEntries but fail
            // the length check below.
            string[] parts = raw.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in parts)
            {
                string line = p.Trim();
                if (line.Length > 0)
                    g.Lines.Add(line);
            }

            LegalBasisService.SaveLibrary(_library);
            ReloadGroupsList(idx);
        }

        private void OnSaveGroupClick(object sender, EventArgs e)
        {
            SaveCurrentGroupFromFields();
            MessageBox.Show("Đã lưu bộ Căn cứ pháp lý vào kho cá nhân.", "Kho Căn cứ Pháp lý", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void OnAddGroupClick(object sender, EventArgs e)
        {
            // The Id is built from the current tick count behind a fixed prefix; the single
            // placeholder line gives the new group something to insert and edit.
            LegalBasisGroup g = new LegalBasisGroup
            {
                Id = "CUSTOM_" + DateTime.Now.Ticks,
                GroupName = "Bộ căn cứ mới",
                Category = "Tùy chỉnh",
                Lines = new List<string> { "Căn cứ ...;" }
            };
            _library.Groups.Add(g);
            LegalBasisService.SaveLibrary(_library);
            // The new group is last in the list, so this selects it and loads it into the fields.
            ReloadGroupsList(_library.Groups.Count - 1);
            _txtGroupName.Focus();
            // Selecting the placeholder name lets the user type over it at once.
            _txtGroupName.SelectAll();
        }

        /// <summary>
        /// Deletes the selected group after a Yes answer and moves the selection to the previous
        /// group: deleting index 3 selects 2, deleting index 0 selects the new first group, and
        /// deleting the only group empties the list and clears the fields.
        /// </summary>
        private void OnDeleteGroupClick(object sender, EventArgs e)
        {
            int idx = _lstGroups.SelectedIndex;
            if (idx < 0 || idx >= _library.Groups.Count)
                return;

            DialogResult confirm = MessageBox.Show("Bạn có chắc muốn xóa bộ Căn cứ đang chọn khỏi kho?", "Xác nhận xóa", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes)
                return;

            _library.Groups.RemoveAt(idx);
            LegalBasisService.SaveLibrary(_library);
            ReloadGroupsList(Math.Max(0, idx - 1));
        }

        private void OnInsertBlockClick(object sender, EventArgs e)
        {
            // Unsaved edits are stored first, so the block inserted is the text now in the fields
            // rather than the last saved version.
            SaveCurrentGroupFromFields();
            // After the reload inside the save, the selected item is the group that was just
            // written.
            LegalBasisGroup g = _lstGroups.SelectedItem as LegalBasisGroup;
            if (g == null || g.Lines == null || g.Lines.Count == 0)
            {
                MessageBox.Show("Bộ căn cứ đang trống. Vui lòng nhập ít nhất 1 dòng căn cứ.", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            LegalBasisService.InsertLegalBasisBlock(_wordApp, g, _config);
            // The dialog closes only after an insert; an empty group keeps it open with a message.
            Close();
        }

        /// <summary>
        /// BeginUpdate and EndUpdate hold off repainting while all rows are added.
        /// </summary>
        private void RunOutdatedScan()
        {
            _lvOutdated.BeginUpdate();
            _lvOutdated.Items.Clear();

            _findings = LegalBasisService.ScanActiveDocument(_wordApp);
            foreach (OutdatedCitationFinding f in _findings)
            {
                // Columns follow the header order: paragraph number, matched text, outdated title,
                // replacement title and note, with nulls shown as empty text.
                ListViewItem item = new ListViewItem(f.ParagraphIndex.ToString());
                item.SubItems.Add(f.MatchedText ?? "");
                item.SubItems.Add(f.OutdatedTitle ?? "");
                item.SubItems.Add(f.ReplacedByTitle ?? "");
                item.SubItems.Add(f.Note ?? "");
                // The Tag ties each row back to its finding for the select and replace handlers.
                item.Tag = f;
                item.ForeColor = Color.FromArgb(185, 28, 28);
                _lvOutdated.Items.Add(item);
            }

            _lvOutdated.EndUpdate();
            // The cleared list has no selection, so the single-row replace stays off until a row
            // is chosen.
            _btnReplaceOutdated.Enabled = false;

            // No findings turns the status green; otherwise it turns red and shows the count.
            if (_findings.Count == 0)
            {
                _lblScanStatus.Text = "Không phát hiện viện dẫn Luật / Nghị định / Thông tư hết hiệu lực trong danh mục kiểm tra.";
                _lblScanStatus.ForeColor = Color.FromArgb(21, 128, 61);
            }
            else
            {
                _lblScanStatus.Text = string.Format("Cảnh báo: Phát hiện {0} vị trí viện dẫn văn bản pháp luật cũ đã hết hiệu lực!", _findings.Count);
                _lblScanStatus.ForeColor = Color.FromArgb(185, 28, 28);
            }
        }

        /// <summary>
        /// Turns the replace button on only when the selected row carries a finding, then tries to
        /// show that citation in Word by selecting the matched text.
        /// </summary>
        private void OnSelectOutdatedRow(object sender, EventArgs e)
        {
            if (_lvOutdated.SelectedItems.Count == 0)
            {
                _btnReplaceOutdated.Enabled = false;
                return;
            }
            OutdatedCitationFinding f = _lvOutdated.SelectedItems[0].Tag as OutdatedCitationFinding;
            _btnReplaceOutdated.Enabled = (f != null);

            if (f != null && _wordApp != null)
            {
                try
                {
                    dynamic app = _wordApp;
                    int docCount = app.Documents.Count;
                    // Checking the document count first avoids asking for ActiveDocument when no
                    // document is open.
                    if (docCount > 0)
                    {
                        dynamic doc = app.ActiveDocument;
                        // ParagraphIndex is used as Word's 1-based paragraph number; values
                        // outside 1 to the paragraph count skip the jump.
                        if (f.ParagraphIndex > 0 && f.ParagraphIndex <= doc.Paragraphs.Count)
                        {
                            dynamic para = doc.Paragraphs[f.ParagraphIndex];
                            // The range stops one character short of the paragraph end to leave
                            // out the paragraph mark; Math.Max keeps the end from falling below
                            // the start.
                            dynamic range = doc.Range(para.Range.Start, Math.Max(para.Range.Start, para.Range.End - 1));
                            dynamic found = range.Find;
                            found.ClearFormatting();
                            // The search stays inside this paragraph range and is not carried past
                            // its end.
                            found.Text = f.MatchedText;
                            found.Forward = true;
                            found.Wrap = 0; // wdFindStop

                            // A successful Find moves the range onto the match, so only the
                            // matched text is selected; otherwise the whole paragraph is selected
                            // instead.
                            if (found.Execute())
                            {
                                range.Select();
                                app.ActiveWindow.ScrollIntoView(range, true);
                            }
                            else
                            {
                                para.Range.Select();
                                app.ActiveWindow.ScrollIntoView(para.Range, true);
                            }
                        }
                    }
                }
                catch
                {
                    // Bỏ qua cuộn con trỏ nếu không có văn bản Word hoạt động.
                }
            }
        }

        /// <summary>
        /// Shared by the button and a double-click on a row; it replaces only the selected finding
        /// and rescans after a success, so the rows reflect the changed document, while a failure
        /// leaves the list as it was.
        /// </summary>
        private void OnReplaceOutdatedClick(object sender, EventArgs e)
        {
            if (_lvOutdated.SelectedItems.Count == 0)
                return;

            OutdatedCitationFinding f = _lvOutdated.SelectedItems[0].Tag as OutdatedCitationFinding;
            if (f == null)
                return;

            if (LegalBasisService.ReplaceOutdatedCitation(_wordApp, f))
            {
                RunOutdatedScan();
            }
        }
    }
}

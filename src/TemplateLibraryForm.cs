/*
 * A dialog with two tabs for starting a document from a template. The first tab lists the standard
 * groups from TemplateLibraryService. Picking a group fills the template list, and picking a
 * template enables creation, which the service carries out against the Word application object.
 * The second tab lists personal templates, opens them, adds files, and removes those not built in,
 * reloading the list after each change. A successful create or open closes the dialog with
 * DialogResult.OK; a failure shows a message and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public class TemplateLibraryForm : Form
    {
        /// <summary>
        /// The Word application object is kept as given and handed to the service when creating or
        /// opening documents.
        /// </summary>
        private readonly object _wordApp;
        /// <summary>
        /// When the caller passes null, the settings come from AddInConfig.Load instead.
        /// </summary>
        private readonly AddInConfig _config;
        private readonly int _initialTab; // 0 = Standard Library, 1 = My Templates

        // Controls: Standard Tab
        private TabControl? _tabs;
        /// <summary>
        /// The control fields stay null until InitializeUi builds the tabs. Later code dereferences
        /// them with ! on that basis.
        /// </summary>
        private ListBox? _lstGroups;
        private ListView? _lvStdTemplates;
        private Label? _lblStdDesc;
        private CheckBox? _chkNewDocument;
        private Button? _btnCreateStd;

        // Controls: My Templates Tab
        private ListView? _lvMyTemplates;
        private Button? _btnOpenMy;
        private Button? _btnAddMy;
        private Button? _btnRemoveMy;

        /// <summary>
        /// InitializeUi must run before the load methods because they use the control fields
        /// directly. LoadStandardGroups selects the first group, whose event fills the template
        /// list and selects its first row. The create button therefore starts enabled when that
        /// group has templates.
        /// </summary>
        public TemplateLibraryForm(object wordApp, AddInConfig config, int initialTab = 0)
        {
            this._wordApp = wordApp;
            this._config = config ?? AddInConfig.Load();
            this._initialTab = initialTab;
            InitializeUi();
            LoadStandardGroups();
            LoadMyTemplates();
        }

        private void InitializeUi()
        {
            Text = "Kho Biểu Mẫu Chuẩn (8 Nhóm) & Kho Biểu Mẫu Của Tôi – Chuẩn hóa VB";
            Size = new Size(860, 560);
            MinimumSize = new Size(760, 480);
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9.2f);
            BackColor = Color.FromArgb(248, 250, 252);

            // Header banner
            var pnlHeader = new Panel { Dock = DockStyle.Top, Height = 58, BackColor = Color.FromArgb(29, 78, 216) };
            pnlHeader.Controls.Add(new Label
            {
                Text = "KHO BIỂU MẪU CHUẨN QUỐC GIA (8 NHÓM) & KHO BIỂU MẪU CỦA TÔI",
                Location = new Point(16, 8),
                AutoSize = true,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 11.2f, FontStyle.Bold)
            });
            pnlHeader.Controls.Add(new Label
            {
                Text = "Tự động điền sẵn Quốc hiệu, Tên cơ quan & Người ký theo Hồ sơ đang chọn • Lưu trữ mẫu cá nhân dùng lại nhanh chóng",
                Location = new Point(16, 33),
                AutoSize = true,
                ForeColor = Color.FromArgb(219, 234, 254),
                Font = new Font("Segoe UI", 8.6f)
            });
            Controls.Add(pnlHeader);

            _tabs = new TabControl { Dock = DockStyle.Fill };

            _tabs.TabPages.Add(BuildStandardGroupsTab());
            // The pages are added in the order that _initialTab values 0 and 1 refer to. An
            // out-of-range value leaves the first tab selected.
            _tabs.TabPages.Add(BuildMyTemplatesTab());

            // Select initial tab
            if (_initialTab >= 0 && _initialTab < _tabs.TabPages.Count)
                _tabs.SelectedIndex = _initialTab;

            Controls.Add(_tabs);
            // Bringing the Fill-docked tabs to the front makes them dock after the Top-docked
            // header, so they take only the space below it.
            _tabs.BringToFront();
        }

        // ------------------------------------------------------------------------
        // TAB 1: Standard Library (8 Groups)
        // ------------------------------------------------------------------------
        private TabPage BuildStandardGroupsTab()
        {
            // The tab caption shows the total template count the service reports when the tab is
            // built.
            var page = new TabPage($"Kho Biểu Mẫu Chuẩn ({TemplateLibraryService.GetTotalStandardTemplateCount()} mẫu • 8 Nhóm)")
            {
                BackColor = Color.White,
                Padding = new Padding(10)
            };

            // Panel1 is fixed, so resizing the form widens only the template-list side.
            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                FixedPanel = FixedPanel.Panel1
            };
            // Set once the split has its size; on the 150-pixel new split it would be cut short.
            Load += (s, e) => split.SplitterDistance = 285;

            // Left: 8 Groups
            var lblGroups = new Label
            {
                Text = "8 Nhóm Biểu Mẫu Chuẩn:",
                Dock = DockStyle.Top,
                Height = 24,
                Font = new Font("Segoe UI", 9.2f, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 23, 42)
            };
            _lstGroups = new ListBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 9.2f),
                ItemHeight = 26,
                DrawMode = DrawMode.OwnerDrawFixed,
                BorderStyle = BorderStyle.FixedSingle
            };
            // The rows are owner-drawn: DrawBackground paints the selection highlight, and the
            // text turns white on selected rows. The e.Index < 0 guard covers draw calls that have
            // no item.
            _lstGroups.DrawItem += (s, e) =>
            {
                if (e.Index < 0) return;
                e.DrawBackground();
                bool selected = (e.State & DrawItemState.Selected) != 0;
                using (var textBrush = new SolidBrush(selected ? Color.White : Color.FromArgb(15, 23, 42)))
                {
                    e.Graphics.DrawString(_lstGroups.Items[e.Index].ToString(), e.Font, textBrush, e.Bounds.X + 6, e.Bounds.Y + 4);
                }
            };
            // Each change of group rebuilds the template list on the right.
            _lstGroups.SelectedIndexChanged += (s, e) => PopulateSelectedGroupTemplates();

            split.Panel1.Controls.Add(_lstGroups);
            // Adding the Top-docked label after the Fill-docked list puts it lower in the z-order.
            // The label is therefore docked first, and the list fills the rest of the panel.
            split.Panel1.Controls.Add(lblGroups);

            // Right: Templates in selected group
            _lvStdTemplates = new ListView
            {
                Dock = DockStyle.Fill,
                View = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            _lvStdTemplates.Columns.Add("Tên biểu mẫu chuẩn", 250);
            _lvStdTemplates.Columns.Add("Quy chuẩn", 110);
            _lvStdTemplates.Columns.Add("Mô tả ngắn", 180);
            // Deselecting disables the create button but leaves the last description text in
            // place.
            _lvStdTemplates.SelectedIndexChanged += (s, e) =>
            {
                var item = GetSelectedStandardEntry();
                _btnCreateStd!.Enabled = item != null;
                if (item != null)
                    _lblStdDesc!.Text = $"{item.Title}: {item.Description}";
            };
            // Double-clicking a row does the same as the create button.
            _lvStdTemplates.DoubleClick += (s, e) => CreateSelectedStandardTemplate();

            var pnlRightBottom = new Panel { Dock = DockStyle.Bottom, Height = 82, BackColor = Color.FromArgb(248, 250, 252), Padding = new Padding(8) };
            _lblStdDesc = new Label
            {
                Text = "Chọn một biểu mẫu ở danh sách trên để tạo văn bản chuẩn thể thức.",
                Location = new Point(8, 6),
                Size = new Size(510, 22),
                ForeColor = Color.FromArgb(51, 65, 85),
                Font = new Font("Segoe UI", 8.8f, FontStyle.Italic)
            };
            pnlRightBottom.Controls.Add(_lblStdDesc);

            // Its Checked state is passed to the service as the new-document choice when creating.
            _chkNewDocument = new CheckBox
            {
                Text = "Mở thành tài liệu Word mới",
                Location = new Point(8, 40),
                AutoSize = true,
                Checked = true
            };
            pnlRightBottom.Controls.Add(_chkNewDocument);

            _btnCreateStd = new Button
            {
                Text = "Tạo văn bản từ mẫu này (1-Click)",
                Location = new Point(260, 34),
                Size = new Size(255, 36),
                BackColor = Color.FromArgb(29, 78, 216),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.3f, FontStyle.Bold),
                Enabled = false
            };
            _btnCreateStd.FlatAppearance.BorderSize = 0;
            _btnCreateStd.Click += (s, e) => CreateSelectedStandardTemplate();
            pnlRightBottom.Controls.Add(_btnCreateStd);

            split.Panel2.Controls.Add(_lvStdTemplates);
            split.Panel2.Controls.Add(pnlRightBottom);
            // The same docking rule as for the tabs applies: the list fills the space above the
            // bottom panel.
            _lvStdTemplates.BringToFront();
            page.Controls.Add(split);

            return page;
        }

        // ------------------------------------------------------------------------
        // TAB 2: My Templates (13+ Built-in & Custom Additions)
        // ------------------------------------------------------------------------
        private TabPage BuildMyTemplatesTab()
        {
            var page = new TabPage("Kho Biểu Mẫu Của Tôi (13+ Mẫu cá nhân)")
            {
                BackColor = Color.White,
                Padding = new Padding(10)
            };

            _lvMyTemplates = new ListView
            {
                Dock = DockStyle.Fill,
                View = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            _lvMyTemplates.Columns.Add("Tên biểu mẫu của tôi", 320);
            _lvMyTemplates.Columns.Add("Tên tệp gốc", 270);
            _lvMyTemplates.Columns.Add("Phân loại", 160);
            _lvMyTemplates.SelectedIndexChanged += (s, e) =>
            {
                var item = GetSelectedMyTemplate();
                _btnOpenMy!.Enabled = item != null;
                // Removing is offered only for entries the user added. Built-in entries can be
                // opened but not removed.
                _btnRemoveMy!.Enabled = item != null && !item.IsBuiltIn;
            };
            _lvMyTemplates.DoubleClick += (s, e) => OpenSelectedMyTemplate();

            var pnlMyBottom = new Panel { Dock = DockStyle.Bottom, Height = 54, BackColor = Color.FromArgb(248, 250, 252) };
            _btnOpenMy = new Button
            {
                Text = "Mở mẫu ngay (Tạo bản mới)",
                Location = new Point(8, 9),
                Size = new Size(210, 36),
                BackColor = Color.FromArgb(29, 78, 216),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.2f, FontStyle.Bold),
                Enabled = false
            };
            _btnOpenMy.FlatAppearance.BorderSize = 0;
            _btnOpenMy.Click += (s, e) => OpenSelectedMyTemplate();

            _btnAddMy = new Button
            {
                Text = "+ Thêm tệp mẫu của tôi (.docx/.doc/.xlsx)",
                Location = new Point(228, 9),
                Size = new Size(280, 36),
                BackColor = Color.FromArgb(220, 252, 231),
                ForeColor = Color.FromArgb(21, 128, 61),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold)
            };
            _btnAddMy.FlatAppearance.BorderColor = Color.FromArgb(134, 239, 172);
            _btnAddMy.Click += OnAddCustomTemplateClick;

            _btnRemoveMy = new Button
            {
                Text = "Xóa mẫu tự thêm",
                Location = new Point(518, 9),
                Size = new Size(140, 36),
                BackColor = Color.FromArgb(254, 226, 226),
                ForeColor = Color.FromArgb(185, 28, 28),
                FlatStyle = FlatStyle.Flat,
                Enabled = false
            };
            _btnRemoveMy.FlatAppearance.BorderColor = Color.FromArgb(252, 165, 165);
            _btnRemoveMy.Click += OnRemoveCustomTemplateClick;

            pnlMyBottom.Controls.AddRange(new Control[] { _btnOpenMy, _btnAddMy, _btnRemoveMy });
            page.Controls.Add(_lvMyTemplates);
            page.Controls.Add(pnlMyBottom);
            _lvMyTemplates.BringToFront();

            return page;
        }

        private void LoadStandardGroups()
        {
            // Only titles are stored, so PopulateSelectedGroupTemplates maps the selected index
            // back to a group by position. This depends on GetStandardGroups returning the groups
            // in the same order on every call.
            _lstGroups!.Items.Clear();
            var groups = TemplateLibraryService.GetStandardGroups();
            foreach (var g in groups)
            {
                _lstGroups.Items.Add(g.Title);
            }
            // Setting SelectedIndex raises SelectedIndexChanged, which fills the template list for
            // the first group.
            if (_lstGroups.Items.Count > 0)
                _lstGroups.SelectedIndex = 0;
        }

        private void PopulateSelectedGroupTemplates()
        {
            // The list and the create button are reset first, so a stale selection from the
            // previous group cannot be used.
            _lvStdTemplates!.Items.Clear();
            _btnCreateStd!.Enabled = false;

            int sel = _lstGroups!.SelectedIndex;
            var groups = TemplateLibraryService.GetStandardGroups();
            // If no group is selected, or the index is beyond the groups, the list stays empty and
            // the button stays off.
            if (sel < 0 || sel >= groups.Count) return;

            var group = groups[sel];
            _lblStdDesc!.Text = group.Description;

            foreach (var entry in group.Templates)
            {
                var spec = DocumentStandards.GetSpec(entry.Standard);
                var item = new ListViewItem(entry.Title);
                // Personal petitions show a fixed label in this column instead of the spec's
                // badge.
                item.SubItems.Add(entry.IsPersonalPetition ? "Cá nhân" : spec.ShortBadge);
                item.SubItems.Add(entry.Description ?? "");
                // Tag keeps the entry, so the selection can be read back without matching on text.
                item.Tag = entry;
                _lvStdTemplates.Items.Add(item);
            }

            // Selecting the first row fires the list's SelectedIndexChanged. That handler enables
            // the create button and replaces the group description with the entry's own
            // description.
            if (_lvStdTemplates.Items.Count > 0)
                _lvStdTemplates.Items[0].Selected = true;
        }

        private StandardTemplateEntry? GetSelectedStandardEntry()
        {
            if (_lvStdTemplates!.SelectedItems.Count == 0) return null;
            // The as-cast yields null if the Tag is not a StandardTemplateEntry, and callers treat
            // that as no selection.
            return _lvStdTemplates.SelectedItems[0].Tag as StandardTemplateEntry;
        }

        private void CreateSelectedStandardTemplate()
        {
            var entry = GetSelectedStandardEntry();
            if (entry == null) return;

            try
            {
                // Any exception from the service is shown to the user, and the dialog stays open
                // so they can try again.
                TemplateLibraryService.CreateDocumentFromStandardTemplate(_wordApp, entry, _config, _chkNewDocument!.Checked);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Không thể tạo mẫu:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void LoadMyTemplates()
        {
            // Clearing the list drops the selection, so both buttons are disabled until a row is
            // chosen again.
            _lvMyTemplates!.Items.Clear();
            _btnOpenMy!.Enabled = false;
            _btnRemoveMy!.Enabled = false;

            var entries = TemplateLibraryService.GetAllMyTemplates();
            foreach (var e in entries)
            {
                var item = new ListViewItem(e.DisplayName);
                item.SubItems.Add(e.FileName);
                // The third column shows whether the entry is built in or was added by the user.
                item.SubItems.Add(e.IsBuiltIn ? "13 Mẫu cơ quan (Sẵn có)" : "Mẫu tự thêm");
                item.Tag = e;
                _lvMyTemplates.Items.Add(item);
            }
        }

        private MyTemplateItem? GetSelectedMyTemplate()
        {
            if (_lvMyTemplates!.SelectedItems.Count == 0) return null;
            return _lvMyTemplates.SelectedItems[0].Tag as MyTemplateItem;
        }

        private void OpenSelectedMyTemplate()
        {
            var item = GetSelectedMyTemplate();
            if (item == null) return;

            try
            {
                // As with standard templates, success closes the dialog with OK, and an exception
                // keeps it open with an error message.
                TemplateLibraryService.OpenMyTemplate(_wordApp, item);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Không thể mở biểu mẫu:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnAddCustomTemplateClick(object? sender, EventArgs e)
        {
            // The using declaration disposes the file picker when the handler returns.
            using var ofd = new OpenFileDialog
            {
                Title = "Chọn tệp mẫu Word hoặc Excel của bạn",
                Filter = "Biểu mẫu Office (*.docx;*.doc;*.xlsx;*.xls)|*.docx;*.doc;*.xlsx;*.xls|Tất cả tệp (*.*)|*.*"
            };

            // Cancelling the picker does nothing.
            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // The list is reloaded after a successful add so the new entry appears. The
                    // reload also clears the selection.
                    var added = TemplateLibraryService.AddCustomMyTemplate(ofd.FileName, null);
                    LoadMyTemplates();
                    MessageBox.Show(this, $"Đã lưu \"{added.DisplayName}\" vào Kho Biểu Mẫu Của Tôi!",
                        "Thành công", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Không thể thêm mẫu:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void OnRemoveCustomTemplateClick(object? sender, EventArgs e)
        {
            var item = GetSelectedMyTemplate();
            // Built-in entries are refused here as well as by the button state.
            if (item == null || item.IsBuiltIn) return;

            // Removal is by Id. The list is reloaded only when the service reports that it removed
            // something; otherwise nothing is shown.
            bool removed = TemplateLibraryService.RemoveCustomMyTemplate(item.Id);
            if (removed)
                LoadMyTemplates();
        }
    }
}

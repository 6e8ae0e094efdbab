using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Dialog Review/Diff Preview hiển thị cho kiểm tra chính tả & viết hoa tự động.
    /// Cho phép người dùng xem trước từng lỗi và quyết định áp dụng (Apply) hoặc bỏ qua (Ignore).
    /// </summary>
    public class DiffPreviewForm : Form
    {
        private readonly List<DiffPreviewItem> _items;
        private ListView _listView;
        private TextBox _txtOriginal;
        private TextBox _txtProposed;

        public DiffPreviewForm(List<DiffPreviewItem> items)
        {
            _items = items ?? new List<DiffPreviewItem>();
            InitializeUi();
            PopulateItems();
        }

        private void InitializeUi()
        {
            Text = "Xem trước thay đổi Chính tả & Viết hoa (Diff Preview)";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(860, 560);
            MinimumSize = new Size(720, 460);
            Font = new Font("Segoe UI", 9.5f);
            BackColor = Color.White;

            var lblHead = new Label
            {
                Text = "Chọn các đoạn bạn muốn áp dụng sửa tự động (màu xanh là nội dung sau khi sửa):",
                Dock = DockStyle.Top,
                Height = 32,
                Padding = new Padding(12, 8, 12, 0),
                ForeColor = Color.FromArgb(30, 64, 175),
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold)
            };
            Controls.Add(lblHead);

            _listView = new ListView
            {
                Dock = DockStyle.Top,
                Height = 230,
                View = View.Details,
                CheckBoxes = true,
                FullRowSelect = true,
                GridLines = true
            };
            _listView.Columns.Add("Áp dụng", 70);
            _listView.Columns.Add("Đoạn", 60);
            _listView.Columns.Add("Quy tắc", 160);
            _listView.Columns.Add("Nội dung gốc", 260);
            _listView.Columns.Add("Nội dung đề xuất", 270);
            _listView.SelectedIndexChanged += OnSelectChanged;
            _listView.ItemChecked += (s, e) =>
            {
                if (e.Item.Tag is DiffPreviewItem di) di.Selected = e.Item.Checked;
            };
            Controls.Add(_listView);
            _listView.BringToFront();

            var splitPanel = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical
            };

            var grpOrig = new GroupBox { Text = "Trước khi sửa", Dock = DockStyle.Fill, Padding = new Padding(6) };
            _txtOriginal = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, BackColor = Color.FromArgb(254, 242, 242), Font = new Font("Times New Roman", 11f) };
            grpOrig.Controls.Add(_txtOriginal);
            splitPanel.Panel1.Controls.Add(grpOrig);

            var grpProp = new GroupBox { Text = "Sau khi sửa chuẩn NĐ 30", Dock = DockStyle.Fill, Padding = new Padding(6) };
            _txtProposed = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, BackColor = Color.FromArgb(240, 253, 244), Font = new Font("Times New Roman", 11f) };
            grpProp.Controls.Add(_txtProposed);
            splitPanel.Panel2.Controls.Add(grpProp);

            Controls.Add(splitPanel);
            splitPanel.BringToFront();
            // Set once the split is docked and wide; set earlier it is cut to the default 150.
            splitPanel.SplitterDistance = 420;

            var btnPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 54,
                BackColor = Color.FromArgb(248, 250, 252)
            };
            // Docked before its right-anchored buttons are placed, so they keep their place.
            Controls.Add(btnPanel);

            // Nút Chọn tất cả
            var btnSelectAll = new Button { Text = "Chọn tất cả", Location = new Point(12, 11), Size = new Size(100, 32) };
            btnSelectAll.Click += (s, e) => SetAllChecked(true);
            btnPanel.Controls.Add(btnSelectAll);

            // Nút Bỏ chọn tất cả
            var btnSelectNone = new Button { Text = "Bỏ chọn hết", Location = new Point(120, 11), Size = new Size(100, 32) };
            btnSelectNone.Click += (s, e) => SetAllChecked(false);
            btnPanel.Controls.Add(btnSelectNone);

            // Nút Áp dụng (OK) màu xanh đặc trưng
            var btnOk = new Button
            {
                Text = "Áp dụng các mục đã chọn",
                Location = new Point(550, 11),
                Size = new Size(190, 32),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                BackColor = Color.FromArgb(29, 78, 216),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                DialogResult = DialogResult.OK
            };
            btnPanel.Controls.Add(btnOk);

            // Nút Hủy
            var btnCancel = new Button
            {
                Text = "Hủy",
                Location = new Point(748, 11),
                Size = new Size(88, 32),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                DialogResult = DialogResult.Cancel
            };
            btnPanel.Controls.Add(btnCancel);

            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void PopulateItems()
        {
            _listView.Items.Clear();
            foreach (var it in _items)
            {
                var li = new ListViewItem("");
                li.Checked = it.Selected;
                li.SubItems.Add(it.ParagraphIndex.ToString());
                li.SubItems.Add(it.ReasonSummary ?? "");
                li.SubItems.Add(it.OriginalText ?? "");
                li.SubItems.Add(it.ProposedText ?? "");
                li.Tag = it;
                _listView.Items.Add(li);
            }
            if (_listView.Items.Count > 0)
                _listView.Items[0].Selected = true;
        }

        private void OnSelectChanged(object sender, EventArgs e)
        {
            if (_listView.SelectedItems.Count == 0) return;
            if (_listView.SelectedItems[0].Tag is DiffPreviewItem di)
            {
                _txtOriginal.Text = di.OriginalText ?? "";
                _txtProposed.Text = di.ProposedText ?? "";
            }
        }

        private void SetAllChecked(bool check)
        {
            foreach (ListViewItem li in _listView.Items)
            {
                li.Checked = check;
                if (li.Tag is DiffPreviewItem di) di.Selected = check;
            }
        }
    }
}

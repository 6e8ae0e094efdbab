/*
 * A Windows Forms dialog that shows the problems CrossCheckValidator finds in a Word document,
 * lets the user jump to each one in Word, and applies the validator's automatic fixes. The
 * constructor builds the controls and then runs a first scan. RunScan replaces the shared _issues
 * list and rebuilds the list view, with each row's Tag holding its issue object. Selecting a row
 * asks the validator to select that spot in Word. A fix, whether for one row or for all, goes
 * through FixMoneyWordsIssue and then rescans so the rows match the document again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public class CrossCheckForm : Form
    {
        /// <summary>
        /// The Word application handle is kept as a plain object and passed unchanged to every
        /// CrossCheckValidator call.
        /// </summary>
        private readonly object _wordApp;
        private ListView _lvIssues;
        private Label _lblSummary;
        private Button _btnFixSelected;
        /// <summary>
        /// Holds the latest scan result; RunScan replaces the whole list, and the Fix All handler
        /// walks this list.
        /// </summary>
        private System.Collections.Generic.List<CrossCheckIssue> _issues = new System.Collections.Generic.List<CrossCheckIssue>();

        public CrossCheckForm(object wordApp)
        {
            _wordApp = wordApp;
            // InitializeUi must run first, because RunScan writes to _lvIssues, _btnFixSelected
            // and _lblSummary.
            InitializeUi();
            RunScan();
        }

        private void InitializeUi()
        {
            Text = "Kiểm tra chéo Số tiền – Bảng tính – Tham chiếu nội bộ";
            Size = new Size(880, 520);
            MinimumSize = new Size(760, 420);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9.2f);
            BackColor = Color.FromArgb(248, 250, 252);

            // Header
            var headerPanel = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.White, Padding = new Padding(14, 10, 14, 8) };
            var lblTitle = new Label { Text = "Đối chiếu Số tiền ↔ Chữ đọc, Tổng cộng bảng biểu & Viện dẫn Điều / Phụ lục", Location = new Point(14, 8), AutoSize = true, Font = new Font("Segoe UI", 10.2f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) };
            headerPanel.Controls.Add(lblTitle);
            _lblSummary = new Label { Text = "Đang quét tài liệu...", Location = new Point(14, 34), AutoSize = true, ForeColor = Color.FromArgb(30, 64, 175), Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
            headerPanel.Controls.Add(_lblSummary);
            Controls.Add(headerPanel);

            // Issues List
            _lvIssues = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            _lvIssues.Columns.Add("Nhóm kiểm tra", 145);
            _lvIssues.Columns.Add("Vị trí", 135);
            _lvIssues.Columns.Add("Đang ghi", 155);
            _lvIssues.Columns.Add("Giá trị chuẩn", 165);
            _lvIssues.Columns.Add("Chi tiết phát hiện", 240);
            _lvIssues.SelectedIndexChanged += OnSelectIssue;
            // A double-click takes the same path as the fix button, so rows that cannot be fixed
            // automatically are ignored.
            _lvIssues.DoubleClick += (s, e) => FixSelected();
            Controls.Add(_lvIssues);
            // The fill-docked list is brought to the front so it is docked last and takes only the
            // space left between the header and footer panels, instead of lying under them.
            _lvIssues.BringToFront();

            // Bottom actions
            var footerPanel = new Panel { Dock = DockStyle.Bottom, Height = 52, BackColor = Color.White, Padding = new Padding(12, 9, 12, 9) };
            // Docked before the right-anchored close button is placed, so it keeps its place.
            Controls.Add(footerPanel);
            
            Button btnRefresh = new Button { Text = "Quét lại tài liệu", Location = new Point(14, 10), Size = new Size(130, 32) };
            btnRefresh.Click += (s, e) => RunScan();
            footerPanel.Controls.Add(btnRefresh);

            // Starts disabled; OnSelectIssue turns it on only for a selected issue with
            // CanAutoFix, and every RunScan turns it off again.
            _btnFixSelected = new Button { Text = "Tự động sửa mục chọn", Location = new Point(154, 10), Size = new Size(165, 32), Enabled = false, BackColor = Color.FromArgb(37, 99, 235), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            _btnFixSelected.FlatAppearance.BorderSize = 0;
            _btnFixSelected.Click += (s, e) => FixSelected();
            footerPanel.Controls.Add(_btnFixSelected);

            Button btnFixAll = new Button { Text = "Sửa tất cả lỗi số/tổng", Location = new Point(329, 10), Size = new Size(160, 32) };
            btnFixAll.Click += (s, e) =>
            {
                // Every auto-fixable issue from the current scan is tried in turn, and the count
                // includes only fixes that report success.
                int fixedCount = 0;
                foreach (var iss in _issues)
                {
                    if (iss.CanAutoFix && CrossCheckValidator.FixMoneyWordsIssue(_wordApp, iss))
                        fixedCount++;
                }
                if (fixedCount > 0)
                {
                    // The list is rescanned once, after all attempts, and only when at least one
                    // fix succeeded.
                    RunScan();
                    MessageBox.Show(string.Format("Đã tự động cập nhật {0} vị trí lệch chữ đọc số tiền / tổng cộng bảng.", fixedCount), "Hoàn tất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Không có mục nào hỗ trợ tự động sửa hoặc đã khớp hoàn toàn.", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            footerPanel.Controls.Add(btnFixAll);

            // The x position of 756 suits the starting width, and the right anchor keeps the
            // button the same distance from the right edge when the form is resized.
            Button btnClose = new Button { Text = "Đóng", Size = new Size(96, 32), Location = new Point(756, 10), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btnClose.Click += (s, e) => Close();
            footerPanel.Controls.Add(btnClose);
        }

        private void RunScan()
        {
            // Repainting is held off while the rows are rebuilt, then resumed by EndUpdate.
            _lvIssues.BeginUpdate();
            _lvIssues.Items.Clear();
            // Reads the live document, so the results include any fixes just applied.
            _issues = CrossCheckValidator.InspectWordDocument(_wordApp);

            foreach (var issue in _issues)
            {
                // Null fields become empty cells, and the cells are added in the same order as the
                // columns created in InitializeUi.
                var item = new ListViewItem(issue.Category ?? "");
                item.SubItems.Add(issue.LocationLabel ?? "");
                item.SubItems.Add(issue.OriginalText ?? "");
                item.SubItems.Add(string.IsNullOrEmpty(issue.SuggestedText) ? "(Kiểm tra thủ công)" : issue.SuggestedText);
                item.SubItems.Add(issue.Description ?? "");
                // The row carries its issue object, so the selection and fix handlers get it back
                // without an index lookup.
                item.Tag = issue;

                // Only Error is shown in red; every other severity is shown in amber.
                if (issue.Severity == IssueSeverity.Error)
                {
                    item.ForeColor = Color.FromArgb(185, 28, 28); // red
                }
                else
                {
                    item.ForeColor = Color.FromArgb(180, 83, 9); // amber
                }
                _lvIssues.Items.Add(item);
            }

            _lvIssues.EndUpdate();
            // The rows were just rebuilt and none is selected, so the fix button is reset.
            _btnFixSelected.Enabled = false;

            if (_issues.Count == 0)
            {
                _lblSummary.Text = "Tuyệt vời! Không phát hiện lệch số tiền, tổng bảng hay thiếu Điều/Phụ lục.";
                _lblSummary.ForeColor = Color.FromArgb(21, 128, 61);
            }
            else
            {
                _lblSummary.Text = string.Format("Phát hiện {0} điểm cần rà soát (bấm chọn dòng để nhảy tới vị trí trong Word).", _issues.Count);
                _lblSummary.ForeColor = Color.FromArgb(185, 28, 28);
            }
        }

        private void OnSelectIssue(object sender, EventArgs e)
        {
            // This event also fires when the selection is cleared; with MultiSelect off, at most
            // one row can be selected.
            if (_lvIssues.SelectedItems.Count == 0)
            {
                _btnFixSelected.Enabled = false;
                return;
            }
            var issue = _lvIssues.SelectedItems[0].Tag as CrossCheckIssue;
            _btnFixSelected.Enabled = issue != null && issue.CanAutoFix;

            if (issue != null)
            {
                // Moves the Word selection to the issue even when the issue cannot be fixed
                // automatically, so the user can fix it by hand.
                CrossCheckValidator.SelectIssueInWord(_wordApp, issue);
            }
        }

        private void FixSelected()
        {
            if (_lvIssues.SelectedItems.Count == 0) return;
            var issue = _lvIssues.SelectedItems[0].Tag as CrossCheckIssue;
            if (issue == null || !issue.CanAutoFix) return;

            // Rescans only after a successful fix; on failure the rows are left as they are.
            if (CrossCheckValidator.FixMoneyWordsIssue(_wordApp, issue))
            {
                RunScan();
            }
        }
    }
}

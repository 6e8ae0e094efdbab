/*
 * Provides a Word add-in dialog that compares two drafts. The user picks an older draft file and,
 * as the newer draft, either the document active in Word or a second file. DraftCompareService
 * extracts paragraphs from both, compares them, and returns rows that the form shows in a
 * colour-coded list. The same rows are later passed back to the service for export to a Word
 * table. The rows live in one shared field: each compare replaces it and export reads it, so
 * export only has something to send once a compare has produced at least one row.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Holds the untyped Word application object and the last comparison result between the compare
    /// and export clicks.
    /// </summary>
    public class DraftCompareForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Kept as plain object and passed to DraftCompareService unchanged; the form itself reads
        /// it only through dynamic in OnExportWordClick to get the active document's name.
        /// </summary>
        private readonly object _wordApp;
        private System.Windows.Forms.TextBox _txtOldPath;
        private System.Windows.Forms.TextBox _txtNewPath;
        private System.Windows.Forms.CheckBox _chkNewUseActive;
        private System.Windows.Forms.ListView _lvDiffs;
        private System.Windows.Forms.Label _lblStatus;
        private System.Windows.Forms.Button _btnExportWord;

        /// <summary>
        /// Starts empty so export has nothing to send before the first compare; if extraction
        /// throws, it keeps the rows of the previous compare.
        /// </summary>
        private System.Collections.Generic.List<DraftDiffRow> _diffs = new System.Collections.Generic.List<DraftDiffRow>();

        public DraftCompareForm(object wordApp)
        {
            _wordApp = wordApp;
            InitializeUi();
        }

        private void InitializeUi()
        {
            this.Text = "So sánh 2 Bản Dự thảo & Xuất Bảng Giải trình Chỉnh sửa";
            this.Size = new System.Drawing.Size(940, 560);
            this.MinimumSize = new System.Drawing.Size(820, 460);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Font = new System.Drawing.Font("Segoe UI", 9.2f);
            this.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);

            System.Windows.Forms.Panel panelTop = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 132,
                BackColor = System.Drawing.Color.White,
                Padding = new System.Windows.Forms.Padding(14, 10, 14, 8)
            };
            // Docked before its right-anchored fields and buttons are placed, so they stay put.
            this.Controls.Add(panelTop);

            System.Windows.Forms.Label lblOld = new System.Windows.Forms.Label
            {
                Text = "1. Chọn tệp Dự thảo cũ (bản trước):",
                Location = new System.Drawing.Point(14, 12),
                AutoSize = true,
                Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold)
            };
            panelTop.Controls.Add(lblOld);

            // Read-only, so a path reaches it only through PickWordFile's dialog, and the compare
            // step still checks that the file exists.
            _txtOldPath = new System.Windows.Forms.TextBox
            {
                Location = new System.Drawing.Point(245, 9),
                Width = 530,
                ReadOnly = true,
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right
            };
            panelTop.Controls.Add(_txtOldPath);

            System.Windows.Forms.Button btnBrowseOld = new System.Windows.Forms.Button
            {
                Text = "Chọn tệp...",
                Location = new System.Drawing.Point(785, 7),
                Size = new System.Drawing.Size(115, 27),
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right
            };
            btnBrowseOld.Click += (s, e) => PickWordFile(_txtOldPath);
            panelTop.Controls.Add(btnBrowseOld);

            _chkNewUseActive = new System.Windows.Forms.CheckBox
            {
                Text = "2. Dùng tài liệu đang mở trên Word làm Dự thảo mới",
                Location = new System.Drawing.Point(14, 44),
                AutoSize = true,
                Checked = true,
                Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold)
            };
            panelTop.Controls.Add(_chkNewUseActive);

            // Starts disabled because the checkbox starts checked; the CheckedChanged handler
            // below is what enables it.
            _txtNewPath = new System.Windows.Forms.TextBox
            {
                Location = new System.Drawing.Point(365, 42),
                Width = 410,
                ReadOnly = true,
                Enabled = false,
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right
            };
            panelTop.Controls.Add(_txtNewPath);

            System.Windows.Forms.Button btnBrowseNew = new System.Windows.Forms.Button
            {
                Text = "Chọn tệp mới...",
                Location = new System.Drawing.Point(785, 40),
                Size = new System.Drawing.Size(115, 27),
                Enabled = false,
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right
            };
            btnBrowseNew.Click += (s, e) => PickWordFile(_txtNewPath);
            panelTop.Controls.Add(btnBrowseNew);

            // Unchecking enables the custom path field and its browse button; re-checking disables
            // them but keeps any chosen path, which compare and export then ignore while the box
            // is checked.
            _chkNewUseActive.CheckedChanged += (s, e) =>
            {
                bool customOn = !_chkNewUseActive.Checked;
                _txtNewPath.Enabled = customOn;
                btnBrowseNew.Enabled = customOn;
            };

            System.Windows.Forms.Button btnCompare = new System.Windows.Forms.Button
            {
                Text = "Đối chiếu 2 Dự thảo",
                Location = new System.Drawing.Point(14, 82),
                Size = new System.Drawing.Size(180, 34),
                BackColor = System.Drawing.Color.FromArgb(37, 99, 235),
                ForeColor = System.Drawing.Color.White,
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                Font = new System.Drawing.Font("Segoe UI", 9.2f, System.Drawing.FontStyle.Bold)
            };
            btnCompare.FlatAppearance.BorderSize = 0;
            btnCompare.Click += OnCompareClick;
            panelTop.Controls.Add(btnCompare);

            _lblStatus = new System.Windows.Forms.Label
            {
                Text = "Hãy chọn tệp Dự thảo cũ rồi bấm 'Đối chiếu 2 Dự thảo'.",
                Location = new System.Drawing.Point(208, 90),
                AutoSize = true,
                ForeColor = System.Drawing.Color.FromArgb(71, 85, 105)
            };
            panelTop.Controls.Add(_lblStatus);

            // Fill-docked list that shows one row per difference; each item's Tag keeps the
            // DraftDiffRow behind it.
            _lvDiffs = new System.Windows.Forms.ListView
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                View = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                GridLines = true
            };
            _lvDiffs.Columns.Add("STT", 48);
            _lvDiffs.Columns.Add("Điều / Mục", 140);
            _lvDiffs.Columns.Add("Loại thay đổi", 95);
            _lvDiffs.Columns.Add("Nội dung Dự thảo cũ", 290);
            _lvDiffs.Columns.Add("Nội dung Dự thảo mới", 290);
            this.Controls.Add(_lvDiffs);
            // Moves the list to the front of the z-order so it is docked last and fills only the
            // space the top panel leaves; the bottom panel added next goes behind it and is
            // therefore docked before it too.
            _lvDiffs.BringToFront();

            System.Windows.Forms.Panel panelBottom = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Bottom,
                Height = 52,
                BackColor = System.Drawing.Color.White,
                Padding = new System.Windows.Forms.Padding(14, 9, 14, 9)
            };
            // Same for the bottom panel and its right-anchored close button.
            this.Controls.Add(panelBottom);

            // Stays disabled until a compare returns at least one row, so export is never offered
            // with an empty result.
            _btnExportWord = new System.Windows.Forms.Button
            {
                Text = "Xuất Bảng Giải trình Chỉnh sửa ra Word (A4 Ngang)",
                Location = new System.Drawing.Point(14, 10),
                Size = new System.Drawing.Size(340, 32),
                Enabled = false,
                BackColor = System.Drawing.Color.FromArgb(21, 128, 61),
                ForeColor = System.Drawing.Color.White,
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                Font = new System.Drawing.Font("Segoe UI", 9.2f, System.Drawing.FontStyle.Bold)
            };
            _btnExportWord.FlatAppearance.BorderSize = 0;
            _btnExportWord.Click += OnExportWordClick;
            panelBottom.Controls.Add(_btnExportWord);

            // Placed for the initial 940-pixel width; the right anchor keeps it at the right edge
            // when the form is resized.
            System.Windows.Forms.Button btnClose = new System.Windows.Forms.Button
            {
                Text = "Đóng",
                Size = new System.Drawing.Size(96, 32),
                Location = new System.Drawing.Point(810, 10),
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right
            };
            btnClose.Click += (s, e) => this.Close();
            panelBottom.Controls.Add(btnClose);
        }

        /// <summary>
        /// Writes the chosen path into the given box; cancelling the dialog leaves the box's
        /// previous text untouched.
        /// </summary>
        private void PickWordFile(System.Windows.Forms.TextBox targetBox)
        {
            using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
            {
                ofd.Title = "Chọn tệp văn bản Word";
                // Word files are the default filter, but the second entry lets any file through,
                // so the extraction step must cope with other formats.
                ofd.Filter = "Tài liệu Word (*.docx;*.doc)|*.docx;*.doc|Tất cả tệp (*.*)|*.*";
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    targetBox.Text = ofd.FileName;
                }
            }
        }

        /// <summary>
        /// Validates the inputs, runs extraction and comparison, then rebuilds the list, the export
        /// button and the status line from the new rows.
        /// </summary>
        private void OnCompareClick(object sender, System.EventArgs e)
        {
            // Checked first, so a missing old draft is reported even when the new-draft input is
            // also invalid.
            if (string.IsNullOrWhiteSpace(_txtOldPath.Text) || !System.IO.File.Exists(_txtOldPath.Text))
            {
                System.Windows.Forms.MessageBox.Show("Vui lòng chọn tệp Dự thảo cũ hợp lệ để đối chiếu.", "Thiếu tệp dự thảo cũ", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            // The new-draft path matters only when the checkbox is off; with it on, the active
            // Word document is used and no file check applies.
            if (!_chkNewUseActive.Checked && (string.IsNullOrWhiteSpace(_txtNewPath.Text) || !System.IO.File.Exists(_txtNewPath.Text)))
            {
                System.Windows.Forms.MessageBox.Show("Vui lòng chọn tệp Dự thảo mới hoặc tích chọn dùng tài liệu đang mở.", "Thiếu tệp dự thảo mới", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            // The finally block restores the cursor whether the compare succeeds or throws.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // The old draft is always read from disk, and the new draft from disk or from
                // Word's active document depending on the checkbox at click time.
                var paragraphsOld = DraftCompareService.ExtractParagraphsFromFile(_wordApp, _txtOldPath.Text);
                var paragraphsNew = _chkNewUseActive.Checked 
                                    ? DraftCompareService.ExtractParagraphsFromActiveDocument(_wordApp) 
                                    : DraftCompareService.ExtractParagraphsFromFile(_wordApp, _txtNewPath.Text);

                // Replaces the shared rows wholesale, so export always sends the result of the
                // latest successful compare.
                _diffs = DraftCompareService.CompareParagraphs(paragraphsOld, paragraphsNew);

                // Suspends redrawing while the list is cleared and refilled, and EndUpdate
                // repaints once.
                _lvDiffs.BeginUpdate();
                _lvDiffs.Items.Clear();
                foreach (var row in _diffs)
                {
                    // The first column shows the row's own Index rather than the list position,
                    // and null text fields display as empty cells.
                    var item = new System.Windows.Forms.ListViewItem(row.Index.ToString());
                    item.SubItems.Add(row.SectionContext ?? "");
                    item.SubItems.Add(row.ChangeType ?? "");
                    item.SubItems.Add(row.OldText ?? "");
                    item.SubItems.Add(row.NewText ?? "");
                    item.Tag = row;

                    // Colour is chosen by exact match on the change-type string: green for the
                    // first label, red for the second, and blue for every other value, including
                    // null.
                    if (row.ChangeType == "Bổ sung")
                        item.ForeColor = System.Drawing.Color.FromArgb(21, 128, 61); 
                    else if (row.ChangeType == "Lược bỏ")
                        item.ForeColor = System.Drawing.Color.FromArgb(185, 28, 28); 
                    else
                        item.ForeColor = System.Drawing.Color.FromArgb(30, 64, 175); 

                    _lvDiffs.Items.Add(item);
                }
                _lvDiffs.EndUpdate();

                // A result with zero rows keeps export disabled and shows the "identical" status;
                // otherwise the status reports the row count, e.g. 7 rows gives a message
                // containing 7.
                _btnExportWord.Enabled = _diffs.Count > 0;
                _lblStatus.Text = _diffs.Count == 0
                    ? "Hai bản dự thảo giống hệt nhau về mặt nội dung đoạn văn."
                    : string.Format("Phát hiện {0} nội dung sửa đổi / bổ sung / lược bỏ.", _diffs.Count);
            }
            catch (System.Exception ex)
            {
                // Any failure in extraction or comparison only shows a message; if it happens
                // before the list is cleared, the previous rows and list stay as they were.
                System.Windows.Forms.MessageBox.Show("Lỗi khi đọc và đối chiếu tệp Word:\n" + ex.Message, "Lỗi đối chiếu", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private void OnExportWordClick(object sender, System.EventArgs e)
        {
            // Guards against a direct call when no rows exist, even though the button is normally
            // disabled in that case.
            if (_diffs == null || _diffs.Count == 0) return;

            string oldName = System.IO.Path.GetFileName(_txtOldPath.Text);
            // Fallback label used when the active document's name cannot be read.
            string newName = _chkNewUseActive.Checked ? "Dự thảo đang mở" : System.IO.Path.GetFileName(_txtNewPath.Text);

            try
            {
                // Replaces the fallback with the real name of Word's active document;
                // Documents.Count is checked first so ActiveDocument is not read when no document
                // is open, and any COM or binding error is swallowed, keeping the fallback.
                if (_chkNewUseActive.Checked && _wordApp != null)
                {
                    dynamic wApp = _wordApp;
                    if ((int)wApp.Documents.Count > 0)
                    {
                        dynamic activeDoc = wApp.ActiveDocument;
                        newName = (string)activeDoc.Name;
                    }
                }
            }
            catch { }

            // The form closes only after export returns, so any exception the export lets escape
            // leaves the dialog open with its rows intact.
            DraftCompareService.ExportExplanationTableToWord(_wordApp, _diffs, oldName, newName);
            this.Close();
        }
    }
    /// <summary>
    /// Plain data holder with four integer counters and one flag, defaulting to 0 and false; it has
    /// no logic of its own.
    /// </summary>
    public class SanitizeReport
    {
        public int CommentsRemoved { get; set; }
        public int RevisionsAccepted { get; set; }
        public int PropertiesCleared { get; set; }
        public int LineBreaksMerged { get; set; }
        public bool HighlightsCleared { get; set; }
    }
}

/*
 * A Windows Forms dialog lets the user pick a source folder of Word documents and an output
 * folder, choose processing steps, and run those steps on each discovered file in turn. Editing
 * either folder box or toggling the subfolder checkbox re-runs
 * BatchFolderProcessor.DiscoverWordFiles and refills the list view with one row per path. The
 * start button copies the checkboxes into a BatchFolderOptions and calls
 * BatchFolderProcessor.ProcessSingleFile for each path on the UI thread. Application.DoEvents
 * keeps the stop button responsive by letting it set a flag that is checked between files. List
 * rows and _discoveredFiles share indexes, and _isRunning keeps the list frozen during a run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public class BatchFolderForm : Form
    {
        /// <summary>
        /// Held as a plain object and only passed through to
        /// BatchFolderProcessor.ProcessSingleFile; the form itself never calls into it.
        /// </summary>
        private readonly object _wordApp;
        /// <summary>
        /// Supplies the active standard shown in the format checkbox label and is handed to every
        /// per-file call.
        /// </summary>
        private readonly AddInConfig _config;

        private TextBox _txtInputFolder;
        private TextBox _txtOutputFolder;
        private CheckBox _chkSubfolders;

        private CheckBox _chkFormatStd;
        private RadioButton _radSafeStd;
        private RadioButton _radFullRestructure;
        private CheckBox _chkFormatTables;
        private CheckBox _chkDeleteBlankPages;
        private CheckBox _chkSanitize;
        private CheckBox _chkRenamePRIRENIA0;
        private CheckBox _chkExportDocx;
        private CheckBox _chkExportPdf;

        private ProgressBar _progressBar;
        private Label _lblProgress;
        private ListView _lvFiles;
        private Button _btnStart;
        private Button _btnCancel;
        private Button _btnOpenOut;

        /// <summary>
        /// True only inside OnStartBatchClick's loop. It makes RefreshFilePreview, a second start
        /// click and the close button do nothing, so the rows keep matching _discoveredFiles while
        /// files are processed.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Set by the stop button and read at the top of each loop pass. The file already being
        /// processed is finished first, and the flag is cleared again when the next run starts.
        /// </summary>
        private bool _cancelRequested;
        /// <summary>
        /// Paths from the last discovery, in list-view order. Row i of _lvFiles describes element
        /// i, and the run loop relies on that match.
        /// </summary>
        private List<string> _discoveredFiles = new List<string>();

        public BatchFolderForm(object wordApp, AddInConfig config)
        {
            _wordApp = wordApp;
            // A null config falls back to a freshly loaded one, so _config is never null after
            // construction.
            _config = config ?? AddInConfig.Load();
            InitializeUi();
        }

        private void InitializeUi()
        {
            Text = "Xử lý Hàng loạt Cả Thư mục – Chuẩn hóa Thể thức & Xuất PDF Ký số";
            Size = new Size(920, 620);
            MinimumSize = new Size(840, 560);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9.2f);
            BackColor = Color.FromArgb(248, 250, 252);

            var grpFolders = new GroupBox
            {
                Text = "1. Chọn thư mục chứa văn bản Word (.docx, .doc) & thư mục lưu kết quả",
                Dock = DockStyle.Top,
                // Starts at the client width, so docking does not push the right-anchored
                // children off the group.
                Width = ClientSize.Width,
                Height = 112,
                BackColor = Color.White,
                Padding = new Padding(12)
            };

            grpFolders.Controls.Add(new Label
            {
                Text = "Thư mục nguồn:",
                Location = new Point(16, 28),
                AutoSize = true,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold)
            });
            _txtInputFolder = new TextBox
            {
                Location = new Point(140, 25),
                Width = 490,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            // Every keystroke in the source box triggers a full rediscovery, so typing a long path
            // rescans the disk once per character.
            _txtInputFolder.TextChanged += (s, e) => RefreshFilePreview();
            grpFolders.Controls.Add(_txtInputFolder);

            var btnInput = new Button
            {
                Text = "Chọn nguồn...",
                Location = new Point(638, 23),
                Size = new Size(105, 27),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            btnInput.Click += OnPickInputFolder;
            grpFolders.Controls.Add(btnInput);

            _chkSubfolders = new CheckBox
            {
                Text = "Cả thư mục con",
                Location = new Point(752, 27),
                // Anchored Right, AutoSize keeps the right edge and grows leftwards; starting
                // 140 wide puts that edge near the group's, clear of the source button.
                Width = 140,
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _chkSubfolders.CheckedChanged += (s, e) => RefreshFilePreview();
            grpFolders.Controls.Add(_chkSubfolders);

            grpFolders.Controls.Add(new Label
            {
                Text = "Thư mục xuất:",
                Location = new Point(16, 66),
                AutoSize = true,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold)
            });
            _txtOutputFolder = new TextBox
            {
                Location = new Point(140, 63),
                Width = 490,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            // The output folder is also passed to discovery, so changing it can change which files
            // are listed.
            _txtOutputFolder.TextChanged += (s, e) => RefreshFilePreview();
            grpFolders.Controls.Add(_txtOutputFolder);

            var btnOutput = new Button
            {
                Text = "Chọn đích...",
                Location = new Point(638, 61),
                Size = new Size(105, 27),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // The picker opens at whatever the output box currently holds, and it writes back only
            // when the user confirms with OK.
            btnOutput.Click += (s, e) =>
            {
                using (var dlg = new FolderBrowserDialog())
                {
                    dlg.SelectedPath = _txtOutputFolder.Text;
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        _txtOutputFolder.Text = dlg.SelectedPath;
                    }
                }
            };
            grpFolders.Controls.Add(btnOutput);

            var grpOptions = new GroupBox
            {
                Text = "2. Quy trình tự động áp dụng cho từng tệp trong thư mục",
                Dock = DockStyle.Top,
                Height = 148,
                BackColor = Color.White
            };

            // The badge is read from the active standard once, when the form is built. A later
            // change to the standard does not update this label.
            _chkFormatStd = new CheckBox
            {
                Text = "Chuẩn hóa thể thức (" + DocumentStandards.GetSpec(_config.ActiveStandard).ShortBadge + ")",
                Location = new Point(18, 26),
                AutoSize = true,
                Checked = true,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold)
            };
            grpOptions.Controls.Add(_chkFormatStd);

            _radSafeStd = new RadioButton
            {
                Text = "Chế độ an toàn (Lề A4, Font, Số trang, Đổi mã TCVN3/VNI, Xóa khoảng trắng thừa)",
                Location = new Point(38, 50),
                AutoSize = true,
                Checked = true
            };
            _radFullRestructure = new RadioButton
            {
                Text = "Tái cấu trúc 1-Click toàn diện (Dựng lại cả bảng Quốc hiệu / Nơi nhận + sửa chính tả)",
                Location = new Point(38, 74),
                AutoSize = true
            };
            // The two mode radios follow the checkbox's enabled state. Because they stay checked
            // while disabled, the options still record the chosen mode even when formatting is
            // off.
            _chkFormatStd.CheckedChanged += (s, e) =>
            {
                _radSafeStd.Enabled = _chkFormatStd.Checked;
                _radFullRestructure.Enabled = _chkFormatStd.Checked;
            };
            grpOptions.Controls.Add(_radSafeStd);
            grpOptions.Controls.Add(_radFullRestructure);

            _chkFormatTables = new CheckBox
            {
                Text = "Chuẩn hóa bảng biểu nội dung (0.5pt, lặp tiêu đề)",
                Location = new Point(555, 26),
                AutoSize = true,
                Checked = true
            };
            _chkDeleteBlankPages = new CheckBox
            {
                Text = "Xóa trang trắng dư thừa cuối tệp",
                Location = new Point(555, 50),
                AutoSize = true,
                Checked = true
            };
            _chkSanitize = new CheckBox
            {
                Text = "Dọn sạch Comments, Track Changes & Metadata ẩn",
                Location = new Point(555, 74),
                AutoSize = true,
                Checked = true
            };
            grpOptions.Controls.Add(_chkFormatTables);
            grpOptions.Controls.Add(_chkDeleteBlankPages);
            grpOptions.Controls.Add(_chkSanitize);

            _chkRenamePRIRENIA0 = new CheckBox
            {
                Text = "Tự đặt lại tên tệp lưu trữ theo chuẩn Phụ lục IV NĐ 30",
                Location = new Point(18, 108),
                AutoSize = true,
                Checked = false
            };
            _chkExportDocx = new CheckBox
            {
                Text = "Xuất Word (.docx)",
                Location = new Point(445, 108),
                AutoSize = true,
                Checked = true,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold)
            };
            _chkExportPdf = new CheckBox
            {
                Text = "Xuất PDF/A ký số (.pdf)",
                Location = new Point(605, 108),
                AutoSize = true,
                Checked = true,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(185, 28, 28)
            };
            grpOptions.Controls.Add(_chkRenamePRIRENIA0);
            grpOptions.Controls.Add(_chkExportDocx);
            grpOptions.Controls.Add(_chkExportPdf);

            // Columns are addressed by position later: SubItems[2] holds the status text and
            // SubItems[3] holds the output summary or error message.
            _lvFiles = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true
            };
            _lvFiles.Columns.Add("STT", 48);
            _lvFiles.Columns.Add("Tệp văn bản gốc", 310);
            _lvFiles.Columns.Add("Trạng thái", 150);
            _lvFiles.Columns.Add("Tệp kết quả đã xuất", 350);

            var footerPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Width = ClientSize.Width,
                Height = 82,
                BackColor = Color.White,
                Padding = new Padding(14, 8, 14, 8)
            };

            _progressBar = new ProgressBar
            {
                Location = new Point(14, 8),
                Size = new Size(872, 18),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            footerPanel.Controls.Add(_progressBar);

            _lblProgress = new Label
            {
                Text = "Hãy chọn thư mục nguồn để xem danh sách tệp cần xử lý.",
                Location = new Point(14, 34),
                Size = new Size(410, 34),
                ForeColor = Color.FromArgb(30, 64, 175)
            };
            footerPanel.Controls.Add(_lblProgress);

            _btnStart = new Button
            {
                Text = "Bắt đầu xử lý hàng loạt",
                Location = new Point(430, 34),
                Size = new Size(185, 36),
                BackColor = Color.FromArgb(37, 99, 235),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.2f, FontStyle.Bold),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnStart.FlatAppearance.BorderSize = 0;
            _btnStart.Click += OnStartBatchClick;
            footerPanel.Controls.Add(_btnStart);

            _btnCancel = new Button
            {
                Text = "Dừng",
                Location = new Point(623, 34),
                Size = new Size(80, 36),
                Enabled = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // Stopping is cooperative. Only the flag is set, and the button is disabled so it
            // cannot be clicked twice while the current file finishes.
            _btnCancel.Click += (s, e) =>
            {
                _cancelRequested = true;
                _btnCancel.Enabled = false;
            };
            footerPanel.Controls.Add(_btnCancel);

            _btnOpenOut = new Button
            {
                Text = "Mở thư mục xuất",
                Location = new Point(711, 34),
                Size = new Size(125, 36),
                Enabled = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // Any failure to launch Explorer is swallowed, and a missing folder is silently
            // ignored.
            _btnOpenOut.Click += (s, e) =>
            {
                if (Directory.Exists(_txtOutputFolder.Text))
                {
                    try
                    {
                        System.Diagnostics.Process.Start("explorer.exe", _txtOutputFolder.Text);
                    }
                    catch
                    {
                    }
                }
            };
            footerPanel.Controls.Add(_btnOpenOut);

            var btnClose = new Button
            {
                Text = "Đóng",
                Location = new Point(842, 34),
                Size = new Size(56, 36),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // While a batch runs, this button does nothing. That prevents disposing the form
            // during the DoEvents-driven loop.
            btnClose.Click += (s, e) =>
            {
                if (!_isRunning) Close();
            };
            footerPanel.Controls.Add(btnClose);

            // WinForms docks controls from the back of the z-order forward. Adding the fill list
            // first and then bringing it to the front means it is laid out last. It gets only the
            // space left after the footer, then the folder group at the top and the options group
            // below it.
            Controls.Add(_lvFiles);
            Controls.Add(grpOptions);
            Controls.Add(grpFolders);
            Controls.Add(footerPanel);
            _lvFiles.BringToFront();
        }

        /// <summary>
        /// Choosing a source sets the source box, which fires a rediscovery. If the output box is
        /// empty, it is defaulted to a subfolder of the source, for example C:\Docs becomes
        /// C:\Docs\KetQua_ChuanHoa, and that fires a second rediscovery.
        /// </summary>
        private void OnPickInputFolder(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Chọn thư mục chứa các tệp Word (.docx, .doc) cần xử lý hàng loạt";
                dlg.SelectedPath = _txtInputFolder.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    _txtInputFolder.Text = dlg.SelectedPath;
                    if (string.IsNullOrWhiteSpace(_txtOutputFolder.Text))
                    {
                        _txtOutputFolder.Text = Path.Combine(dlg.SelectedPath, "KetQua_ChuanHoa");
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the file list from the current folder boxes and the subfolder checkbox. It is
        /// skipped during a run so rows and paths cannot drift apart.
        /// </summary>
        private void RefreshFilePreview()
        {
            if (_isRunning) return;

            _discoveredFiles = BatchFolderProcessor.DiscoverWordFiles(
                _txtInputFolder.Text,
                _chkSubfolders.Checked,
                _txtOutputFolder.Text);

            _lvFiles.BeginUpdate();
            _lvFiles.Items.Clear();

            for (int i = 0; i < _discoveredFiles.Count; i++)
            {
                string fullPath = _discoveredFiles[i];
                string relative = fullPath;
                // Shows paths relative to the source folder when they start with it, ignoring
                // case. For example, source C:\Docs and file C:\Docs\sub\a.docx display as
                // sub\a.docx. TrimStart removes the separator whether or not the source text ends
                // with one. Paths outside the source show in full.
                if (!string.IsNullOrWhiteSpace(_txtInputFolder.Text) &&
                    fullPath.StartsWith(_txtInputFolder.Text, StringComparison.OrdinalIgnoreCase))
                {
                    relative = fullPath.Substring(_txtInputFolder.Text.Length).TrimStart('\\', '/');
                }

                var item = new ListViewItem((i + 1).ToString());
                item.SubItems.Add(relative);
                item.SubItems.Add("Chờ xử lý");
                item.SubItems.Add("");
                // The full path is kept in Tag while the visible column may be shortened.
                item.Tag = fullPath;
                _lvFiles.Items.Add(item);
            }

            _lvFiles.EndUpdate();
            // Counts come from the refreshed list, so this message always matches the number of
            // rows shown.
            _lblProgress.Text = _discoveredFiles.Count > 0
                ? string.Format("Tìm thấy {0} tệp văn bản hợp lệ sẵn sàng xử lý.", _discoveredFiles.Count)
                : "Chưa tìm thấy tệp .docx / .doc nào trong thư mục nguồn.";
        }

        /// <summary>
        /// Runs every discovered file through ProcessSingleFile using one set of options. It
        /// updates the matching row, the progress bar and the label after each file, then reports
        /// totals.
        /// </summary>
        private void OnStartBatchClick(object sender, EventArgs e)
        {
            if (_isRunning) return;

            // The checks run in a fixed order: files found, then output folder given, then at
            // least one export format. Only the first failing check is reported. The file list is
            // the one from the last refresh, not a fresh scan.
            if (_discoveredFiles.Count == 0)
            {
                MessageBox.Show(this, "Vui lòng chọn thư mục nguồn có chứa ít nhất 1 tệp Word (.docx hoặc .doc).", "Chưa có tệp", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(_txtOutputFolder.Text))
            {
                MessageBox.Show(this, "Vui lòng nhập hoặc chọn thư mục lưu kết quả.", "Thiếu thư mục xuất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!_chkExportDocx.Checked && !_chkExportPdf.Checked)
            {
                MessageBox.Show(this, "Vui lòng tích chọn ít nhất 1 định dạng xuất (.docx hoặc .pdf).", "Thiếu định dạng xuất", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Folder paths are trimmed here, but discovery used the untrimmed box text. The
            // checkbox states are captured once, so toggling them during the run has no effect on
            // files still to come.
            var options = new BatchFolderOptions
            {
                InputFolder = _txtInputFolder.Text.Trim(),
                OutputFolder = _txtOutputFolder.Text.Trim(),
                IncludeSubfolders = _chkSubfolders.Checked,
                FormatStandard = _chkFormatStd.Checked,
                RunFullSmartRestructure = _radFullRestructure.Checked,
                FormatTables = _chkFormatTables.Checked,
                DeleteBlankPages = _chkDeleteBlankPages.Checked,
                SanitizeHiddenData = _chkSanitize.Checked,
                RenameStandardPRIRENIA0 = _chkRenamePRIRENIA0.Checked,
                ExportDocx = _chkExportDocx.Checked,
                ExportPdf = _chkExportPdf.Checked
            };

            _isRunning = true;
            _cancelRequested = false;
            _btnStart.Enabled = false;
            _btnCancel.Enabled = true;
            _btnOpenOut.Enabled = false;
            _progressBar.Minimum = 0;
            // The maximum equals the file count, so the value after each file (i + 1) reaches the
            // maximum exactly when the last file completes.
            _progressBar.Maximum = _discoveredFiles.Count;
            _progressBar.Value = 0;

            int successCount = 0;
            int errorCount = 0;
            // One case-insensitive set is created per run and passed to every ProcessSingleFile
            // call, so anything it records carries over from one file to the next within the run
            // but not between runs.
            var usedOutNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                for (int i = 0; i < _discoveredFiles.Count; i++)
                {
                    // Pumping messages here lets a pending stop click run before the flag is
                    // checked, so cancelling takes effect before the next file starts.
                    System.Windows.Forms.Application.DoEvents();
                    if (_cancelRequested) break;

                    string sourcePath = _discoveredFiles[i];
                    // Indexing the list by i works only because RefreshFilePreview is blocked
                    // while _isRunning is true.
                    var listItem = _lvFiles.Items[i];
                    listItem.SubItems[2].Text = "Đang xử lý...";
                    listItem.EnsureVisible();
                    _lblProgress.Text = string.Format("Đang xử lý ({0}/{1}): {2}", i + 1, _discoveredFiles.Count, Path.GetFileName(sourcePath));
                    // A second pump repaints the "processing" status and label before the blocking
                    // per-file call.
                    System.Windows.Forms.Application.DoEvents();

                    string outputSummary;
                    string resultMessage;
                    // On success, outputSummary fills the result column. On failure, resultMessage
                    // goes there instead, and the row is coloured red rather than green.
                    bool success = BatchFolderProcessor.ProcessSingleFile(
                        _wordApp,
                        sourcePath,
                        options,
                        _config,
                        usedOutNames,
                        out outputSummary,
                        out resultMessage);

                    if (success)
                    {
                        successCount++;
                        listItem.SubItems[2].Text = "Hoàn tất";
                        listItem.SubItems[3].Text = outputSummary;
                        listItem.ForeColor = Color.FromArgb(21, 128, 61);
                    }
                    else
                    {
                        errorCount++;
                        listItem.SubItems[2].Text = "Lỗi";
                        listItem.SubItems[3].Text = resultMessage;
                        listItem.ForeColor = Color.FromArgb(185, 28, 28);
                    }

                    // If the run is stopped, the bar stays at the number of files handled so far.
                    _progressBar.Value = i + 1;
                }
            }
            finally
            {
                // These restores run even if a per-file call throws. In that case the summary and
                // message box below are skipped, because the exception propagates after this
                // block.
                _isRunning = false;
                _btnStart.Enabled = true;
                _btnCancel.Enabled = false;
                // The open-folder button is enabled only if the output folder exists once the run
                // ends.
                _btnOpenOut.Enabled = Directory.Exists(options.OutputFolder);
            }

            // The wording depends only on the stop flag. Stopping after 3 files with one error
            // reads "2 thành công, 1 lỗi". A full run of 10 files with 2 errors reads "8/10 … (2
            // lỗi)". A stop clicked during the last file still gives the stopped wording.
            string finalMsg = _cancelRequested
                ? string.Format("Đã dừng theo yêu cầu: {0} thành công, {1} lỗi.", successCount, errorCount)
                : string.Format("Hoàn tất xử lý hàng loạt: {0}/{1} tệp thành công{2}.", successCount, _discoveredFiles.Count, errorCount > 0 ? string.Format(" ({0} lỗi)", errorCount) : "");

            _lblProgress.Text = finalMsg;

            // This prompt appears after every completed or stopped run. Explorer opens only on Yes
            // and only if the folder exists, and launch failures are swallowed.
            DialogResult openFolderResp = MessageBox.Show(
                this,
                finalMsg + "\n\nThư mục kết quả:\n" + options.OutputFolder + "\n\nBạn có muốn mở ngay thư mục kết quả không?",
                "Xử lý hàng loạt hoàn tất",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Information);

            if (openFolderResp == DialogResult.Yes && Directory.Exists(options.OutputFolder))
            {
                try
                {
                    System.Diagnostics.Process.Start("explorer.exe", options.OutputFolder);
                }
                catch
                {
                }
            }
        }
    }
}

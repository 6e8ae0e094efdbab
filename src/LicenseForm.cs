/*
 * Builds a fixed-size license dialog and routes every license action through LicenseService. The
 * constructor builds all controls first. RefreshLicenseStatus then fills the status card, the HWID
 * label and the Deactivate button from LicenseService.GetCurrentStatus, and it runs again after
 * each action that can change the license: a buy dialog that returns OK, any activation attempt,
 * or a confirmed deactivation. Three tab panels share one position, and SwitchTab shows exactly
 * one of them while moving an underline under the matching tab button. The two activation buttons
 * start disabled and are enabled by their text boxes' TextChanged handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public class LicenseForm : Form
    {
        private Panel _outerFrame;
        private Label _lblStatusTitle;
        private Label _lblStatusDesc;
        private Label _lblBuyHint;
        private Label _lblHwidValue;
        private Button _btnCopyHwid;

        private Button _tabOnline;
        private Button _tabOffline;
        private Button _tabTransfer;
        private Panel _tabUnderline;
        /// <summary>
        /// SwitchTab sets this to the index of the visible panel; the initial 0 matches the
        /// SwitchTab(0) call at the end of InitializeUi.
        /// </summary>
        private int _activeTabIndex = 0; // 0: Online, 1: Offline, 2: Transfer

        /// <summary>
        /// All three panels are created with the same location and size (14, 266, 580x150), so only
        /// their Visible flags decide which one the user sees.
        /// </summary>
        private Panel _pnlOnline;
        private Panel _pnlOffline;
        private Panel _pnlTransfer;

        private TextBox _txtOnlineKey;
        private Button _btnActivateOnline;

        private TextBox _txtOfflineKey;
        private Button _btnActivateOffline;

        private Label _lblTransferInfo;
        private Button _btnDeactivate;

        public LicenseForm()
        {
            // This must run before RefreshLicenseStatus, which writes to labels and _btnDeactivate
            // that only exist once InitializeUi has created them.
            InitializeUi();
            RefreshLicenseStatus();
        }

        private void InitializeUi()
        {
            Text = "QUẢN LÝ BẢN QUYỀN - CHUẨN HÓA VB 4.1";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // The outer frame spans y 48 to 492 inside this 560-high client area, which leaves
            // room for the Close button at y 506 below it.
            ClientSize = new Size(640, 560);
            Font = new Font("Segoe UI", 9.5f);
            BackColor = Color.White;

            var lblWindowTitle = new Label
            {
                Text = "Bản quyền Chuẩn hóa VB",
                Location = new Point(22, 14),
                AutoSize = true,
                Font = new Font("Segoe UI", 13.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 23, 42)
            };
            Controls.Add(lblWindowTitle);

            var lblVersionBadge = new Label
            {
                Text = "v4.1",
                Location = new Point(575, 20),
                Size = new Size(44, 22),
                TextAlign = ContentAlignment.MiddleRight,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(37, 99, 235)
            };
            Controls.Add(lblVersionBadge);

            // Khung viền chấm bao quanh toàn bộ nội dung
            _outerFrame = new Panel
            {
                Location = new Point(16, 48),
                Size = new Size(608, 444),
                BackColor = Color.White,
                Padding = new Padding(14)
            };
            // Draws a one-pixel dotted border. Subtracting 1 from width and height keeps the right
            // and bottom strokes inside the panel: a 608x444 panel gets a rectangle from (0,0) to
            // (607,443). The pen is created and disposed on every paint.
            _outerFrame.Paint += (s, e) =>
            {
                using (var dotPen = new Pen(Color.FromArgb(148, 163, 184), 1f))
                {
                    dotPen.DashStyle = DashStyle.Dot;
                    e.Graphics.DrawRectangle(dotPen, 0, 0, _outerFrame.Width - 1, _outerFrame.Height - 1);
                }
            };
            Controls.Add(_outerFrame);

            // Hộp trạng thái (Viền liền)
            Panel statusCard = CreateBorderedCard(14, 14, 580, 68);
            // The text and color set here are only placeholders; RefreshLicenseStatus overwrites
            // both depending on activation and revocation state.
            _lblStatusTitle = new Label
            {
                Location = new Point(14, 10),
                Size = new Size(550, 24),
                Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(217, 119, 6)
            };
            _lblStatusDesc = new Label
            {
                Location = new Point(14, 36),
                Size = new Size(550, 22),
                Font = new Font("Segoe UI", 9f),
                ForeColor = Color.FromArgb(71, 85, 105)
            };
            statusCard.Controls.Add(_lblStatusTitle);
            statusCard.Controls.Add(_lblStatusDesc);
            _outerFrame.Controls.Add(statusCard);

            // Hộp mua hàng
            Panel buyCard = CreateBorderedCard(14, 92, 580, 56);
            // RefreshLicenseStatus replaces this hint with a different sentence while the license
            // is active and restores it otherwise.
            _lblBuyHint = new Label
            {
                Text = "Chưa có mã bản quyền?",
                Location = new Point(14, 17),
                Size = new Size(340, 22),
                Font = new Font("Segoe UI", 9.5f),
                ForeColor = Color.FromArgb(30, 41, 59)
            };
            Button btnBuy = new Button
            {
                Text = "Mua ngay (VietQR)",
                Location = new Point(406, 10),
                Size = new Size(160, 36),
                BackColor = Color.FromArgb(29, 78, 216),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btnBuy.FlatAppearance.BorderSize = 0;
            btnBuy.Click += OnBuyClick;
            buyCard.Controls.Add(_lblBuyHint);
            buyCard.Controls.Add(btnBuy);
            _outerFrame.Controls.Add(buyCard);

            // HWID
            Label lblHwidCaption = new Label
            {
                Text = "Mã máy tính (HWID)",
                Location = new Point(16, 162),
                AutoSize = true,
                Font = new Font("Segoe UI", 8.5f),
                ForeColor = Color.FromArgb(100, 116, 139)
            };
            _outerFrame.Controls.Add(lblHwidCaption);
            // This first value comes directly from GetHardwareId, but RefreshLicenseStatus
            // replaces it right after construction with status.HardwareId, which is also the text
            // the Copy button copies.
            _lblHwidValue = new Label
            {
                Text = LicenseService.GetHardwareId(),
                Location = new Point(16, 182),
                Size = new Size(460, 22),
                Font = new Font("Consolas", 10.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(15, 23, 42)
            };
            _outerFrame.Controls.Add(_lblHwidValue);

            _btnCopyHwid = new Button
            {
                Text = "Sao chép",
                Location = new Point(504, 166),
                Size = new Size(88, 34),
                BackColor = Color.White,
                ForeColor = Color.FromArgb(30, 41, 59),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            _btnCopyHwid.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            _btnCopyHwid.Click += OnCopyHwidClick;
            _outerFrame.Controls.Add(_btnCopyHwid);

            // Tab Strip (Viền liền)
            Panel tabStrip = new Panel
            {
                Location = new Point(14, 216),
                Size = new Size(580, 36),
                BackColor = Color.White
            };
            // Draws only a bottom rule at Height - 1 (y 35 for the 36-high strip), which serves as
            // the baseline the active-tab underline sits on.
            tabStrip.Paint += (s, e) =>
            {
                using (var borderPen = new Pen(Color.FromArgb(226, 232, 240), 1f))
                {
                    e.Graphics.DrawLine(borderPen, 0, tabStrip.Height - 1, tabStrip.Width, tabStrip.Height - 1);
                }
            };

            // The tabs are placed left to right with 2-pixel gaps: online covers x 0 to 146,
            // offline covers 148 to 326 and transfer covers 328 to 424. The last argument is the
            // index that each button's click handler passes to SwitchTab.
            _tabOnline = CreateTabButton("Kích Hoạt Online", 0, 146, 0);
            _tabOffline = CreateTabButton("Kích Hoạt Ngoại Tuyến", 148, 178, 1);
            _tabTransfer = CreateTabButton("Đổi máy", 328, 96, 2);

            // The underline starts at y 33, right under the 33-high tab buttons, and its 3-pixel
            // height fills the strip to its 36-pixel bottom. The initial width of 146 matches the
            // online tab; SwitchTab resets both position and width.
            _tabUnderline = new Panel
            {
                Height = 3,
                BackColor = Color.FromArgb(37, 99, 235),
                Location = new Point(0, 33),
                Width = 146
            };

            tabStrip.Controls.Add(_tabOnline);
            tabStrip.Controls.Add(_tabOffline);
            tabStrip.Controls.Add(_tabTransfer);
            tabStrip.Controls.Add(_tabUnderline);
            // Raises the underline to the front of the strip's z-order so that it draws above any
            // sibling it overlaps.
            _tabUnderline.BringToFront();
            _outerFrame.Controls.Add(tabStrip);

            // Panel Container cho Tab (Viền liền)
            _pnlOnline = CreateBorderedCard(14, 266, 580, 150);
            BuildOnlineTab(_pnlOnline);
            _outerFrame.Controls.Add(_pnlOnline);

            _pnlOffline = CreateBorderedCard(14, 266, 580, 150);
            BuildOfflineTab(_pnlOffline);
            _outerFrame.Controls.Add(_pnlOffline);

            _pnlTransfer = CreateBorderedCard(14, 266, 580, 150);
            BuildTransferTab(_pnlTransfer);
            _outerFrame.Controls.Add(_pnlTransfer);

            // This must come after all three panels and tab buttons exist, because SwitchTab reads
            // and writes every one of them.
            SwitchTab(0); // Chọn Tab 1 mặc định

            // Nút Đóng ngoài viền góc phải dưới cùng
            Button btnClose = new Button
            {
                Text = "Đóng",
                Location = new Point(536, 506),
                Size = new Size(88, 36),
                BackColor = Color.White,
                ForeColor = Color.FromArgb(15, 23, 42),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                DialogResult = DialogResult.OK
            };
            // The button carries DialogResult.OK and is also the CancelButton, so pressing Escape
            // clicks it too. Either way the form closes with DialogResult.OK.
            btnClose.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            btnClose.Click += (s, e) => Close();
            Controls.Add(btnClose);
            CancelButton = btnClose;
        }

        /// <summary>
        /// Returns a white panel with no parent, so the caller must add it to a container. Its
        /// Paint handler reads p.Width and p.Height at paint time, so the solid one-pixel border
        /// follows any later resize.
        /// </summary>
        private Panel CreateBorderedCard(int x, int y, int w, int h)
        {
            var p = new Panel
            {
                Location = new Point(x, y),
                Size = new Size(w, h),
                BackColor = Color.White
            };
            p.Paint += (s, e) =>
            {
                using (var borderPen = new Pen(Color.FromArgb(203, 213, 225), 1f))
                {
                    e.Graphics.DrawRectangle(borderPen, 0, 0, p.Width - 1, p.Height - 1);
                }
            };
            return p;
        }

        /// <summary>
        /// Each button captures its own tabIndex in the click lambda. Hover only lightens the
        /// background, because the flat border is turned off.
        /// </summary>
        private Button CreateTabButton(string text, int x, int w, int tabIndex)
        {
            Button btn = new Button
            {
                Text = text,
                Location = new Point(x, 0),
                Size = new Size(w, 33),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                ForeColor = Color.FromArgb(71, 85, 105),
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btn.FlatAppearance.BorderSize = 0;
            btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(248, 250, 252);
            btn.Click += (s, e) => SwitchTab(tabIndex);
            return btn;
        }

        /// <summary>
        /// For 0, 1 or 2, exactly one panel becomes visible and one tab gets the accent color. Any
        /// other value hides all panels and grays all tabs, and because the nested conditional
        /// falls through to its last branch, the underline moves under the transfer tab.
        /// </summary>
        private void SwitchTab(int tabIndex)
        {
            _activeTabIndex = tabIndex;
            _pnlOnline.Visible = (tabIndex == 0);
            _pnlOffline.Visible = (tabIndex == 1);
            _pnlTransfer.Visible = (tabIndex == 2);

            _tabOnline.ForeColor = (tabIndex == 0) ? Color.FromArgb(37, 99, 235) : Color.FromArgb(71, 85, 105);
            _tabOffline.ForeColor = (tabIndex == 1) ? Color.FromArgb(37, 99, 235) : Color.FromArgb(71, 85, 105);
            _tabTransfer.ForeColor = (tabIndex == 2) ? Color.FromArgb(37, 99, 235) : Color.FromArgb(71, 85, 105);

            var activeBtn = (tabIndex == 0) ? _tabOnline : (tabIndex == 1) ? _tabOffline : _tabTransfer;
            // The underline copies the active button's left edge and width; for the offline tab
            // that gives x 148 and width 178.
            _tabUnderline.Location = new Point(activeBtn.Left, 33);
            _tabUnderline.Width = activeBtn.Width;
        }

        private void BuildOnlineTab(Panel container)
        {
            Label lbl = new Label
            {
                Text = "Nhập Mã Bản Quyền (License Key):",
                Location = new Point(14, 14),
                AutoSize = true,
                Font = new Font("Segoe UI", 9.2f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 41, 59)
            };
            container.Controls.Add(lbl);

            _txtOnlineKey = new TextBox
            {
                Location = new Point(14, 42),
                Size = new Size(550, 28),
                Font = new Font("Consolas", 10.5f)
            };
            // The lambda refers to _btnActivateOnline, which is only assigned below. That works
            // because the handler first runs on a text change after construction has finished.
            _txtOnlineKey.TextChanged += (s, e) => UpdateActivateButtonStyle(_btnActivateOnline, _txtOnlineKey.Text);
            container.Controls.Add(_txtOnlineKey);

            _btnActivateOnline = new Button
            {
                Text = "Kích Hoạt Trực Tuyến",
                Location = new Point(14, 88),
                Size = new Size(192, 38),
                BackColor = Color.FromArgb(148, 163, 184),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Enabled = false
            };
            _btnActivateOnline.FlatAppearance.BorderSize = 0;
            // true asks LicenseService to check the key online; the offline tab passes false for
            // the same call.
            _btnActivateOnline.Click += (s, e) => ActivateFromInput(_txtOnlineKey.Text, true);
            container.Controls.Add(_btnActivateOnline);
        }

        private void BuildOfflineTab(Panel container)
        {
            Label lbl = new Label
            {
                Text = "Nhập Mã Bản Quyền Ngoại Tuyến (hoặc nạp tệp .lic từ Keygen):",
                Location = new Point(14, 14),
                AutoSize = true,
                Font = new Font("Segoe UI", 9.2f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 41, 59)
            };
            container.Controls.Add(lbl);

            // The box is narrower than the online one (442 instead of 550), so the browse button
            // fits at x 464 on the same row.
            _txtOfflineKey = new TextBox
            {
                Location = new Point(14, 42),
                Size = new Size(442, 28),
                Font = new Font("Consolas", 10.5f)
            };
            // This uses the same late-binding pattern as the online box: _btnActivateOffline is
            // assigned after this handler is attached.
            _txtOfflineKey.TextChanged += (s, e) => UpdateActivateButtonStyle(_btnActivateOffline, _txtOfflineKey.Text);
            container.Controls.Add(_txtOfflineKey);

            Button btnBrowse = new Button
            {
                Text = "Mở tệp .lic...",
                Location = new Point(464, 40),
                Size = new Size(100, 30),
                BackColor = Color.FromArgb(241, 245, 249),
                ForeColor = Color.FromArgb(15, 23, 42),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowse.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            btnBrowse.Click += OnBrowseLicenseFileClick;
            container.Controls.Add(btnBrowse);

            _btnActivateOffline = new Button
            {
                Text = "Kích Hoạt Ngoại Tuyến",
                Location = new Point(14, 88),
                Size = new Size(192, 38),
                BackColor = Color.FromArgb(148, 163, 184),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Enabled = false
            };
            _btnActivateOffline.FlatAppearance.BorderSize = 0;
            // The key is read from the text box at click time, so a key loaded from a file can be
            // edited before activation.
            _btnActivateOffline.Click += (s, e) => ActivateFromInput(_txtOfflineKey.Text, false);
            container.Controls.Add(_btnActivateOffline);
        }

        private void BuildTransferTab(Panel container)
        {
            _lblTransferInfo = new Label
            {
                Text = "Nếu bạn chuyển sang máy tính khác, hãy hủy kích hoạt bản quyền trên máy này trước khi tạo mã kích hoạt mới cho máy mới.",
                Location = new Point(14, 16),
                Size = new Size(550, 48),
                Font = new Font("Segoe UI", 9.2f),
                ForeColor = Color.FromArgb(51, 65, 85)
            };
            container.Controls.Add(_lblTransferInfo);

            _btnDeactivate = new Button
            {
                Text = "Hủy kích hoạt máy này (Đổi máy)",
                Location = new Point(14, 84),
                Size = new Size(238, 38),
                BackColor = Color.FromArgb(220, 38, 38),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnDeactivate.FlatAppearance.BorderSize = 0;
            // RefreshLicenseStatus enables this button only while a license is active and grays it
            // out otherwise.
            _btnDeactivate.Click += OnDeactivateClick;
            container.Controls.Add(_btnDeactivate);
        }

        /// <summary>
        /// Blank or whitespace-only text, such as three spaces, keeps the button disabled with the
        /// gray color. Any text with a visible character enables it with the accent color. The text
        /// itself is later passed to activation untrimmed.
        /// </summary>
        private static void UpdateActivateButtonStyle(Button btn, string input)
        {
            bool enabled = !string.IsNullOrWhiteSpace(input);
            btn.Enabled = enabled;
            btn.BackColor = enabled ? Color.FromArgb(37, 99, 235) : Color.FromArgb(148, 163, 184);
        }

        /// <summary>
        /// Reads the status once and updates four areas from it: the HWID label, the title, the
        /// description and hint, and the Deactivate button. The activated branch appends the key in
        /// parentheses to the message; for example, a message M and key K show as "M (K)".
        /// </summary>
        private void RefreshLicenseStatus()
        {
            LicenseStatusInfo status = LicenseService.GetCurrentStatus();
            _lblHwidValue.Text = status.HardwareId;

            if (status.IsActivated)
            {
                _lblStatusTitle.Text = "ĐÃ KÍCH HOẠT BẢN QUYỀN";
                _lblStatusTitle.ForeColor = Color.FromArgb(21, 128, 61);
                _lblStatusDesc.Text = status.Message + " (" + status.LicenseKey + ")";
                _lblBuyHint.Text = "Bản quyền đã được kích hoạt trên máy tính này.";
                _btnDeactivate.Enabled = true;
                _btnDeactivate.BackColor = Color.FromArgb(220, 38, 38);
            }
            else
            {
                // This is only checked when the license is not activated: a non-empty revoked
                // notice selects the revoked title in the warning color, and null or empty selects
                // the not-activated title.
                bool revoked = !string.IsNullOrEmpty(LicenseService.GetRevokedNotice());
                _lblStatusTitle.Text = revoked ? "BẢN QUYỀN ĐÃ BỊ THU HỒI" : "CHƯA KÍCH HOẠT BẢN QUYỀN";
                _lblStatusTitle.ForeColor = revoked ? Color.FromArgb(220, 38, 38) : Color.FromArgb(217, 119, 6);
                _lblStatusDesc.Text = status.Message;
                _lblBuyHint.Text = "Chưa có mã bản quyền?";

                _btnDeactivate.Enabled = false;
                _btnDeactivate.BackColor = Color.FromArgb(148, 163, 184);
            }
        }

        /// <summary>
        /// Copies the displayed HWID and shows a confirmation caption for 1500 ms. If the clipboard
        /// call throws, the empty catch leaves the caption unchanged and shows no message.
        /// </summary>
        private void OnCopyHwidClick(object sender, EventArgs e)
        {
            try
            {
                Clipboard.SetText(_lblHwidValue.Text);
                _btnCopyHwid.Text = "Đã chép";
                // This is a Windows Forms timer, so Tick runs on the UI thread and may touch the
                // button. It stops and disposes itself on its first tick. Each click creates its
                // own timer, so rapid clicks each restore the caption once.
                var t = new System.Windows.Forms.Timer { Interval = 1500 };
                t.Tick += (s, ev) =>
                {
                    _btnCopyHwid.Text = "Sao chép";
                    t.Stop();
                    t.Dispose();
                };
                t.Start();
            }
            catch
            {
            }
        }

        private void OnBuyClick(object sender, EventArgs e)
        {
            // Opens the payment dialog modally, owned by this form, and disposes it afterwards.
            // Status is reloaded only when that dialog returns OK.
            using (var paymentForm = new VietQrPaymentForm())
            {
                if (paymentForm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshLicenseStatus();
                }
            }
        }

        private void OnBrowseLicenseFileClick(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "License File (*.lic;*.txt)|*.lic;*.txt|All Files (*.*)|*.*";
                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        // The whole file is read as UTF-8 and split on both CR and LF with empty
                        // entries removed, so CRLF endings produce no blank lines. Lines are
                        // scanned in order and the first match wins.
                        string content = System.IO.File.ReadAllText(ofd.FileName, System.Text.Encoding.UTF8);
                        string[] lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string l in lines)
                        {
                            string trimmed = l.Trim();
                            // A prefix matched without regard to case, such as "key=  ABC-1 ",
                            // yields "ABC-1": four characters are cut off and the rest is trimmed.
                            // Within a line this test comes before the literal-prefix test below.
                            if (trimmed.StartsWith("KEY=", StringComparison.OrdinalIgnoreCase))
                            {
                                _txtOfflineKey.Text = trimmed.Substring(4).Trim();
                                return;
                            }
                            // A line that starts with this literal prefix, in any case, is taken
                            // whole as the key after trimming.
                            if (trimmed.StartsWith("CHVB-", StringComparison.OrdinalIgnoreCase))
                            {
                                _txtOfflineKey.Text = trimmed;
                                return;
                            }
                        }
                        // Nếu không có dòng khóa nhận dạng được, dùng toàn bộ nội dung tệp
                        _txtOfflineKey.Text = content.Trim();
                    }
                    catch (Exception ex)
                    {
                        // A read failure, such as a missing file or denied access, shows the
                        // exception message and leaves the offline text box unchanged.
                        MessageBox.Show(this, "Không thể đọc tệp bản quyền:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Activation runs synchronously on the UI thread, so the form is unresponsive until
        /// LicenseService returns, with a wait cursor shown in the meantime. Both branches refresh
        /// the status before showing their message box, so the card behind the dialog already
        /// reflects the result. Success shows info.Message and failure shows the out message.
        /// </summary>
        private void ActivateFromInput(string rawKey, bool checkOnline)
        {
            this.Cursor = Cursors.WaitCursor;
            LicenseStatusInfo info;
            string message;
            bool ok = LicenseService.ActivateWithKey(rawKey, checkOnline, out info, out message);
            this.Cursor = Cursors.Default;

            if (ok)
            {
                RefreshLicenseStatus();
                MessageBox.Show(this, "Kích hoạt bản quyền thành công!\n\n" + info.Message, "Kích hoạt thành công", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                RefreshLicenseStatus();
                MessageBox.Show(this, "Kích hoạt thất bại:\n" + message, "Thông báo bản quyền", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Deactivation only happens after the user answers Yes; any other answer returns before
        /// LicenseService is called.
        /// </summary>
        private void OnDeactivateClick(object sender, EventArgs e)
        {
            DialogResult confirm = MessageBox.Show(
                this,
                "Bạn có chắc chắn muốn hủy kích hoạt bản quyền trên máy tính này để chuyển sang máy khác?",
                "Xác nhận đổi máy", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (confirm != DialogResult.Yes) return;

            // The status is refreshed right after deactivation, which also disables this button
            // again through the not-activated branch.
            string transferCode = LicenseService.DeactivateAndGetTransferCode();
            RefreshLicenseStatus();

            // Clipboard failures are ignored, and the code is shown in the message box below
            // regardless.
            try { Clipboard.SetText(transferCode); } catch { }

            MessageBox.Show(
                this,
                "Đã hủy kích hoạt trên máy tính này.\n\n" +
                "Mã xác nhận chuyển máy (đã sao chép):\n" + transferCode,
                "Đổi máy thành công", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

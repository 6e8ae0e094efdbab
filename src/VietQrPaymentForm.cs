/*
 * Runs a dialog where the user picks a license plan, sees bank transfer details and a payment QR
 * image, and gets a key activated once the server reports the order as paid. Choosing a plan, or
 * showing the form, first binds a locally built fallback order with the embedded QR image. It then
 * asks LicenseService on a thread-pool thread for a server order and its QR image, and hands the
 * result back to the UI thread through BeginInvokeSafe. A request counter drops replies that a
 * newer plan choice has replaced. Once a server order exists, a four-second timer and a manual
 * button both run PollOrderOnce, which activates the returned key and closes the dialog with
 * DialogResult.OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public class VietQrPaymentForm : Form
    {
        private RadioButton _radLifetime;
        private RadioButton _radOneYear;
        private RadioButton _radSixMonths;
        private TextBox _txtCustomerNote;
        private Button _btnCreateOrder;
        private PictureBox _picQr;
        private Label _lblQrHint;
        /// <summary>
        /// Loaded once from a manifest resource and shown whenever no downloaded QR is available;
        /// it is disposed only when the form closes.
        /// </summary>
        private Image _embeddedBidvQr;
        /// <summary>
        /// The downloaded QR currently owned by the form; BindOrderToUi disposes it when a
        /// different image replaces it, and the closing handler disposes whatever remains.
        /// </summary>
        private Image _dynamicQrImage;

        private Label _lblBankVal;
        private Label _lblAccNoVal;
        private Label _lblAccNameVal;
        private Label _lblAmountVal;
        private Label _lblMemoVal;
        private Label _lblPollStatus;
        private Button _btnCheckNow;

        /// <summary>
        /// The order whose code is displayed, copied and polled; it holds either the local fallback
        /// or the order returned by the server.
        /// </summary>
        private VietQrOrderInfo _currentOrder;
        private System.Windows.Forms.Timer _pollTimer;
        /// <summary>
        /// A 0/1 flag set with CompareExchange, so at most one status request is in flight at a
        /// time.
        /// </summary>
        private int _pollBusy;
        /// <summary>
        /// Incremented for every order request; a background reply compares the value it captured
        /// with this field and discards itself if the two differ.
        /// </summary>
        private int _orderRequestSeq;
        /// <summary>
        /// Set once a paid order with a key is found, which stops later polls; it is reset if
        /// activating that key fails.
        /// </summary>
        private bool _activatedSuccess;
        /// <summary>
        /// True only while _currentOrder came from the server; while it is false, a manual check
        /// first tries to create a server order.
        /// </summary>
        private bool _serverOrderSynced;

        public VietQrPaymentForm()
        {
            _embeddedBidvQr = LoadEmbeddedBidvQr();
            InitializeUi();
            // Stops the timer before disposing anything, and detaches the image from the
            // PictureBox so the control no longer refers to a disposed image.
            this.FormClosing += delegate
            {
                StopPolling();
                if (_picQr != null) _picQr.Image = null;
                if (_dynamicQrImage != null)
                {
                    try { _dynamicQrImage.Dispose(); } catch { }
                    _dynamicQrImage = null;
                }
                if (_embeddedBidvQr != null)
                {
                    try { _embeddedBidvQr.Dispose(); } catch { }
                    _embeddedBidvQr = null;
                }
            };
            // Starting the first request on Shown means the window handle already exists;
            // BeginInvokeSafe silently drops results that arrive before the handle is created.
            this.Shown += delegate
            {
                SelectPlanAndCreateOrder("PLAN_LIFETIME");
            };
        }

        /// <summary>
        /// Copies the decoded image into a new Bitmap, so the resource stream can be disposed while
        /// the image stays usable. Returns null if the resource is missing or cannot be read.
        /// </summary>
        private static Image LoadEmbeddedBidvQr()
        {
            try
            {
                var asm = typeof(VietQrPaymentForm).Assembly;
                using (Stream stream = asm.GetManifestResourceStream("Img_BidvQr"))
                {
                    if (stream != null)
                    {
                        using (var img = Image.FromStream(stream))
                        {
                            return new Bitmap(img);
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        private void InitializeUi()
        {
            this.Text = "Mua & Kích hoạt Bản quyền qua VietQR – Giá ưu đãi";
            this.Size = new Size(800, 610);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Font = new Font("Segoe UI", 9.2f);
            this.BackColor = Color.FromArgb(248, 250, 252);

            // Header Plan Selection
            var pnlPlans = new GroupBox { Text = "1. Chọn gói bản quyền cho máy tính này (HWID: " + LicenseService.GetHardwareId() + ")", Location = new Point(16, 12), Size = new Size(752, 112), BackColor = Color.White };
            _radLifetime = new RadioButton { Text = "⭐ Vĩnh Viễn (Trọn đời): 349.000đ", Location = new Point(16, 26), AutoSize = true, Checked = true, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(29, 78, 216) };
            _radOneYear = new RadioButton { Text = "Gói 1 Năm (365 ngày): 169.000đ", Location = new Point(292, 26), AutoSize = true, Font = new Font("Segoe UI", 9.2f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) };
            _radSixMonths = new RadioButton { Text = "Gói 6 Tháng (180 ngày): 99.000đ", Location = new Point(536, 26), AutoSize = true, Font = new Font("Segoe UI", 9.2f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            // CheckedChanged fires both on the radio that loses its check and on the one that
            // gains it; the Checked guard makes each switch start exactly one request.
            _radLifetime.CheckedChanged += delegate { if (_radLifetime.Checked) SelectPlanAndCreateOrder("PLAN_LIFETIME"); };
            _radOneYear.CheckedChanged += delegate { if (_radOneYear.Checked) SelectPlanAndCreateOrder("PLAN_1Y"); };
            _radSixMonths.CheckedChanged += delegate { if (_radSixMonths.Checked) SelectPlanAndCreateOrder("PLAN_6M"); };
            pnlPlans.Controls.Add(_radLifetime);
            pnlPlans.Controls.Add(_radOneYear);
            pnlPlans.Controls.Add(_radSixMonths);

            pnlPlans.Controls.Add(new Label { Text = "SĐT / Zalo nhận hỗ trợ (tùy chọn):", Location = new Point(16, 68), AutoSize = true });
            _txtCustomerNote = new TextBox { Location = new Point(225, 65), Width = 355 };
            pnlPlans.Controls.Add(_txtCustomerNote);
            _btnCreateOrder = new Button { Text = "Làm mới mã đơn", Location = new Point(594, 62), Size = new Size(140, 30), BackColor = Color.FromArgb(241, 245, 249), FlatStyle = FlatStyle.Flat };
            _btnCreateOrder.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            // Creates a fresh order for whichever plan is currently selected.
            _btnCreateOrder.Click += delegate { SelectPlanAndCreateOrder(GetCurrentPlanCode()); };
            pnlPlans.Controls.Add(_btnCreateOrder);
            this.Controls.Add(pnlPlans);

            // Left Pan: QR Code (Default is embedded BIDV QR)
            var pnlQrLeft = new Panel { Location = new Point(16, 134), Size = new Size(316, 386), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            _picQr = new PictureBox { Location = new Point(10, 8), Size = new Size(294, 344), SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.White, Image = _embeddedBidvQr };
            pnlQrLeft.Controls.Add(_picQr);

            _lblQrHint = new Label { Text = "Quét mã VietQR bằng mọi App Ngân hàng", Location = new Point(8, 356), Size = new Size(298, 24), TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.FromArgb(21, 128, 61), Font = new Font("Segoe UI", 8.8f, FontStyle.Bold) };
            pnlQrLeft.Controls.Add(_lblQrHint);
            this.Controls.Add(pnlQrLeft);

            // Right Pan
            var pnlInfo = new Panel { Location = new Point(344, 134), Size = new Size(424, 386), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            pnlInfo.Controls.Add(new Label { Text = "2. Thông tin chuyển khoản nhận bản quyền", Location = new Point(16, 12), AutoSize = true, Font = new Font("Segoe UI", 10.2f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) });

            // AddInfoRow advances y by 34 for each row, so the five rows start at 46, 80, 114, 148
            // and 182.
            int y = 46;
            _lblBankVal = AddInfoRow(pnlInfo, "Ngân hàng:", ref y, false, null);
            _lblAccNoVal = AddInfoRow(pnlInfo, "Số tài khoản:", ref y, true, delegate { CopyText(_lblAccNoVal.Text); });
            _lblAccNameVal = AddInfoRow(pnlInfo, "Chủ tài khoản:", ref y, false, null);
            // Copies the raw number in invariant format, for example 349000 rather than the
            // displayed text, and only when the amount is positive.
            _lblAmountVal = AddInfoRow(pnlInfo, "Số tiền:", ref y, true, delegate 
            { 
                if (_currentOrder != null && _currentOrder.AmountVnd > 0)
                {
                    CopyText(_currentOrder.AmountVnd.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            });
            _lblAmountVal.ForeColor = Color.FromArgb(21, 128, 61);
            _lblAmountVal.Font = new Font("Segoe UI", 11.0f, FontStyle.Bold);

            _lblMemoVal = AddInfoRow(pnlInfo, "Nội dung CK:", ref y, true, delegate { CopyText(_lblMemoVal.Text); });
            _lblMemoVal.ForeColor = Color.FromArgb(220, 38, 38);
            _lblMemoVal.Font = new Font("Consolas", 11.5f, FontStyle.Bold);

            var lblSupport = new Label { Text = "✔ Đầy đủ 100% tính năng • Cập nhật miễn phí • Tặng hỗ trợ đổi máy\n✔ Nhập đúng Số tiền & Nội dung CK (hoặc bấm nút Chép bên cạnh) để kích hoạt nhanh.", Location = new Point(16, 226), Size = new Size(392, 46), ForeColor = Color.FromArgb(51, 65, 85), Font = new Font("Segoe UI", 8.6f) };
            pnlInfo.Controls.Add(lblSupport);

            _lblPollStatus = new Label { Text = "Sẵn sàng quét mã QR BIDV.", Location = new Point(16, 280), Size = new Size(392, 36), ForeColor = Color.FromArgb(29, 78, 216), Font = new Font("Segoe UI", 8.8f, FontStyle.Bold) };
            pnlInfo.Controls.Add(_lblPollStatus);

            _btnCheckNow = new Button { Text = "Tôi đã chuyển khoản – Kiểm tra ngay", Location = new Point(16, 326), Size = new Size(265, 38), BackColor = Color.FromArgb(22, 163, 74), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 9.2f, FontStyle.Bold) };
            _btnCheckNow.FlatAppearance.BorderSize = 0;
            _btnCheckNow.Click += delegate { PollOrderOnce(true); };
            pnlInfo.Controls.Add(_btnCheckNow);

            var btnCopyHwid = new Button { Text = "Chép HWID", Location = new Point(290, 326), Size = new Size(116, 38), BackColor = Color.FromArgb(241, 245, 249), FlatStyle = FlatStyle.Flat };
            btnCopyHwid.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            btnCopyHwid.Click += delegate 
            { 
                CopyText(LicenseService.GetHardwareId());
                MessageBox.Show(this, "Đã sao chép Mã máy tính (HWID):\n" + LicenseService.GetHardwareId() + "\n\nBạn có thể gửi ảnh biên lai kèm HWID qua Zalo: 0900000000 (Phạm Hoàng Nam) để được hỗ trợ ngay lập tức!", "Đã sao chép HWID", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            pnlInfo.Controls.Add(btnCopyHwid);
            this.Controls.Add(pnlInfo);

            var lblContact = new Label { Text = "Hỗ trợ kích hoạt & tư vấn trực tiếp: Phạm Hoàng Nam • SĐT / Zalo: 0900000000 • Email: hotro@mail.example", Location = new Point(16, 534), AutoSize = true, ForeColor = Color.FromArgb(71, 85, 105), Font = new Font("Segoe UI", 8.8f) };
            this.Controls.Add(lblContact);

            var btnClose = new Button { Text = "Đóng", Location = new Point(672, 528), Size = new Size(96, 34) };
            btnClose.Click += delegate { this.Close(); };
            this.Controls.Add(btnClose);

            // A WinForms timer raises Tick on the UI thread. It is started only after a server
            // order has been obtained.
            _pollTimer = new System.Windows.Forms.Timer();
            _pollTimer.Interval = 4000;
            _pollTimer.Tick += delegate { PollOrderOnce(false); };
        }

        /// <summary>
        /// Falls back to the lifetime plan when neither of the other two radios is checked.
        /// </summary>
        private string GetCurrentPlanCode()
        {
            if (_radSixMonths.Checked) return "PLAN_6M";
            if (_radOneYear.Checked) return "PLAN_1Y";
            return "PLAN_LIFETIME";
        }

        /// <summary>
        /// Adds a caption label, a value label and an optional copy button at height y, then moves
        /// y down for the next row. The value label is narrower when a button sits beside it. The
        /// value label is returned so that callers can fill it in later.
        /// </summary>
        private Label AddInfoRow(Panel parent, string labelText, ref int y, bool withCopyBtn, Action onCopy)
        {
            var lbl = new Label { Text = labelText, Location = new Point(16, y + 3), Size = new Size(105, 22), ForeColor = Color.FromArgb(100, 116, 139) };
            parent.Controls.Add(lbl);

            var val = new Label { Text = "...", Location = new Point(124, y + 3), Size = new Size(withCopyBtn ? 206 : 280, 22), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) };
            parent.Controls.Add(val);

            // A button is added only when both the flag and a callback are supplied.
            if (withCopyBtn && onCopy != null)
            {
                var btn = new Button { Text = "Chép", Location = new Point(338, y), Size = new Size(68, 26), BackColor = Color.FromArgb(241, 245, 249), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                btn.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
                btn.Click += delegate { onCopy(); };
                parent.Controls.Add(btn);
            }

            y += 34;
            return val;
        }

        /// <summary>
        /// Ignores blank text and the "..." placeholder that AddInfoRow puts in unbound rows.
        /// Clipboard errors are swallowed, so a failed copy does nothing.
        /// </summary>
        private static void CopyText(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text == "...") return;
            try { Clipboard.SetText(text.Trim()); } catch { }
        }

        private void StopPolling()
        {
            if (_pollTimer != null) _pollTimer.Stop();
        }

        /// <summary>
        /// Fills the detail labels from the order, using fixed fallback text for a blank bank,
        /// account number or account name. The amount is formatted with vi-VN grouping, so 169000
        /// becomes "169.000 VNĐ".
        /// </summary>
        private void BindOrderToUi(VietQrOrderInfo ord, Image customQr)
        {
            var vnd = System.Globalization.CultureInfo.GetCultureInfo("vi-VN");
            // Shows the fixed branch text when the bank id and account match the built-in account,
            // or when the bank id is blank; otherwise it shows the raw BankId.
            string bankDisplay = string.Equals(ord.BankId, "BIDV", StringComparison.OrdinalIgnoreCase) && ord.AccountNo == "1234567890"
                ? "BIDV - CN Hậu Giang"
                : (string.IsNullOrWhiteSpace(ord.BankId) ? "BIDV - CN Hậu Giang" : ord.BankId);

            _lblBankVal.Text = bankDisplay;
            _lblAccNoVal.Text = string.IsNullOrWhiteSpace(ord.AccountNo) ? "1234567890" : ord.AccountNo;
            _lblAccNameVal.Text = string.IsNullOrWhiteSpace(ord.AccountName) ? "PHAM HOANG NAM" : ord.AccountName;
            _lblAmountVal.Text = ord.AmountVnd.ToString("#,0", vnd) + " VNĐ";
            _lblMemoVal.Text = ord.OrderCode ?? "";

            // A new, non-embedded image replaces the previous downloaded one. The old image is
            // detached from the PictureBox before it is disposed, and passing the same instance
            // again does not dispose it.
            if (customQr != null && !object.ReferenceEquals(customQr, _embeddedBidvQr))
            {
                if (_dynamicQrImage != null && !object.ReferenceEquals(_dynamicQrImage, customQr))
                {
                    if (object.ReferenceEquals(_picQr.Image, _dynamicQrImage)) _picQr.Image = null;
                    try { _dynamicQrImage.Dispose(); } catch { } 
                }
                _dynamicQrImage = customQr;
                _picQr.Image = _dynamicQrImage;
            }
            else
            {
                // Here the previous downloaded image stays referenced; it is disposed later,
                // either when it is replaced or when the form closes.
                if (_embeddedBidvQr != null) _picQr.Image = _embeddedBidvQr;
            }
        }

        /// <summary>
        /// Stops polling and shows a local fallback order at once, so transfer details are always
        /// visible. It then fetches the server order and its QR image on a pool thread.
        /// </summary>
        private void SelectPlanAndCreateOrder(string planCode)
        {
            StopPolling();
            _serverOrderSynced = false;
            // Captured here so the reply can tell whether a later request has replaced this one.
            int mySeq = Interlocked.Increment(ref _orderRequestSeq);
            string note = (_txtCustomerNote.Text ?? "").Trim();

            VietQrOrderInfo localFallback = LicenseService.BuildLocalFallbackOrder(planCode, note);
            _currentOrder = localFallback;
            BindOrderToUi(_currentOrder, _embeddedBidvQr);

            // Stays disabled until the reply for the newest request re-enables it.
            _btnCreateOrder.Enabled = false;
            _lblPollStatus.ForeColor = Color.FromArgb(29, 78, 216);
            _lblPollStatus.Text = "Quét mã QR BIDV bên trái • Đang đồng bộ mã đơn với máy chủ...";

            ThreadPool.QueueUserWorkItem(delegate
            {
                VietQrOrderInfo ord;
                string err;
                bool synced = LicenseService.CreateVietQrOrder(planCode, note, out ord, out err);
                // The QR URL comes from the server order when there is one, otherwise from the
                // fallback order.
                VietQrOrderInfo logicOrder = (synced && ord != null) ? ord : localFallback;

                Image dynamicQr = null;
                if (logicOrder != null && !string.IsNullOrWhiteSpace(logicOrder.QrImageUrl))
                {
                    // Downloaded on the worker thread; a null result means the embedded image is
                    // shown instead.
                    dynamicQr = DownloadImageSafe(logicOrder.QrImageUrl);
                }

                BeginInvokeSafe(delegate
                {
                    // Drops a replaced reply and disposes its image, since nothing else owns it.
                    // Example: 1Y is picked (seq 2), then 6M (seq 3); when the seq 2 reply
                    // arrives, _orderRequestSeq is already 3, so it returns.
                    if (mySeq != _orderRequestSeq || this.IsDisposed)
                    {
                        if (dynamicQr != null) { try { dynamicQr.Dispose(); } catch { } }
                        return;
                    }
                    _btnCreateOrder.Enabled = true;

                    // Only a server order starts the timer.
                    if (synced && ord != null)
                    {
                        _serverOrderSynced = true;
                        _currentOrder = ord;
                        BindOrderToUi(ord, dynamicQr ?? _embeddedBidvQr);
                        _lblPollStatus.ForeColor = Color.FromArgb(21, 128, 61);
                        _lblPollStatus.Text = "● Đang tự động chờ xác nhận thanh toán (kiểm tra mỗi 4 giây)...";
                        _pollTimer.Start();
                    }
                    else
                    {
                        _serverOrderSynced = false;
                        // The fallback order stays current and the timer stays off, so status
                        // checks happen only through the manual button.
                        BindOrderToUi(localFallback, dynamicQr ?? _embeddedBidvQr);
                        _lblPollStatus.ForeColor = Color.FromArgb(21, 128, 61);
                        _lblPollStatus.Text = "Quét mã QR BIDV bên trái • Chuyển khoản xong gửi mã đơn / Zalo 0900000000 để nhận Key ngay.";
                    }
                });
            });
        }

        private void PollOrderOnce(bool manualTrigger)
        {
            // Does nothing after a successful activation, or when there is no order code to check.
            if (_activatedSuccess || _currentOrder == null || string.IsNullOrWhiteSpace(_currentOrder.OrderCode)) return;

            if (!_serverOrderSynced)
            {
                if (manualTrigger)
                {
                    string note = (_txtCustomerNote.Text ?? "").Trim();
                    VietQrOrderInfo ord;
                    string err;
                    // If a server order still cannot be created, the dialog shows the local order
                    // code and HWID and returns without checking status.
                    if (!LicenseService.CreateVietQrOrder(GetCurrentPlanCode(), note, out ord, out err))
                    {
                        MessageBox.Show(this, "Đã ghi nhận mã chuyển khoản của bạn: " + _currentOrder.OrderCode + "\nMã máy tính (HWID): " + LicenseService.GetHardwareId() + "\n\nVui lòng gửi biên lai hoặc nhắn mã đơn qua Zalo 0900000000 (Phạm Hoàng Nam) để nhận mã kích hoạt ngay lập tức!", "Thông tin xác nhận thanh toán", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // Bumping the counter makes any create-order reply still in flight discard
                    // itself, so it cannot overwrite the server order obtained here.
                    Interlocked.Increment(ref _orderRequestSeq);
                    _btnCreateOrder.Enabled = true;
                    _serverOrderSynced = true;
                    _currentOrder = ord;
                    // No QR download happens on this path, so the embedded image is shown.
                    BindOrderToUi(_currentOrder, _embeddedBidvQr);
                    _pollTimer.Start();
                }
            }

            // While a slow check is running, further ticks or clicks return here without starting
            // another request.
            if (Interlocked.CompareExchange(ref _pollBusy, 1, 0) != 0) return;

            // Captured so that a later change to _currentOrder does not alter the code this
            // request checks.
            string codeToCheck = _currentOrder.OrderCode;
            if (manualTrigger)
            {
                _lblPollStatus.ForeColor = Color.FromArgb(29, 78, 216);
                _lblPollStatus.Text = "Đang kiểm tra giao dịch cho đơn " + codeToCheck + "...";
            }

            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    VietQrOrderInfo latest;
                    string err;
                    bool ok = LicenseService.CheckVietQrOrderStatus(codeToCheck, out latest, out err);
                    BeginInvokeSafe(delegate
                    {
                        // Re-checked on the UI thread because the form may have closed, or
                        // activation may have succeeded, while the request was in flight.
                        if (_activatedSuccess || this.IsDisposed) return;

                        // Success needs all of these: a successful call, a status of PAID in any
                        // letter case, and a non-blank license key.
                        if (ok && latest != null && string.Equals(latest.Status, "PAID", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(latest.LicenseKey))
                        {
                            _activatedSuccess = true;
                            StopPolling();

                            LicenseStatusInfo status;
                            string actErr;
                            if (LicenseService.ActivateWithKey(latest.LicenseKey, true, out status, out actErr))
                            {
                                _lblPollStatus.ForeColor = Color.FromArgb(21, 128, 61);
                                _lblPollStatus.Text = "✔ Đã thanh toán & kích hoạt tự động thành công!";
                                MessageBox.Show(this, "Thanh toán VietQR thành công!\n\nMã bản quyền đã được cấp và tự động kích hoạt:\n" + status.LicenseKey + "\n\n" + status.Message, "Kích hoạt Tự động Thành công", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                this.DialogResult = DialogResult.OK;
                                this.Close();
                            }
                            else
                            {
                                // Resetting the flag lets a later manual check retry activation;
                                // the timer stays stopped.
                                _activatedSuccess = false;
                                _lblPollStatus.ForeColor = Color.FromArgb(185, 28, 28);
                                _lblPollStatus.Text = "Đã nhận Key (" + latest.LicenseKey + ") nhưng lỗi lưu: " + actErr;
                            }
                        }
                        else if (manualTrigger)
                        {
                            _lblPollStatus.ForeColor = Color.FromArgb(180, 83, 9);
                            _lblPollStatus.Text = "Chưa ghi nhận giao dịch khớp mã " + codeToCheck + " (hệ thống vẫn đang tự động chờ...).";
                        }
                    });
                }
                finally
                {
                    // Clears the busy flag even if the status call throws. It is released as soon
                    // as the request returns, while the UI update runs separately.
                    Interlocked.Exchange(ref _pollBusy, 0);
                }
            });
        }

        /// <summary>
        /// Skips the action when the form is disposed or has no handle yet, and swallows
        /// BeginInvoke errors; in those cases the action never runs.
        /// </summary>
        private void BeginInvokeSafe(Action action)
        {
            if (this.IsDisposed || !this.IsHandleCreated) return;
            try { this.BeginInvoke(action); } catch { }
        }

        /// <summary>
        /// Uses 10-second connect and read timeouts. Any failure, including a response that is not
        /// an image, returns null.
        /// </summary>
        private static Image DownloadImageSafe(string url)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.Timeout = 10000;
                req.ReadWriteTimeout = 10000;
                req.UserAgent = "ChuanHoaVanBan-VietQR/4.1";

                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var stream = resp.GetResponseStream())
                using (var ms = new MemoryStream())
                {
                    byte[] buf = new byte[8192];
                    int n;
                    while ((n = stream.Read(buf, 0, buf.Length)) > 0) ms.Write(buf, 0, n);
                    ms.Position = 0;
                    using (var img = Image.FromStream(ms)) return new Bitmap(img);
                }
            }
            catch { return null; }
        }
    }
}

// Stand-in for the licence and payment web app that LicenseService (and AutoUpdateService) ask:
// GET base?action=… answering JSON, here on 127.0.0.1 only. The licence actions (activate, verify)
// always refuse. The payment actions make the order from the request (plan, hwid) and keep it; its
// status stays unpaid unless a test marks it paid with MarkPaid, which no HTTP route reaches.
// action=qr draws the order's transfer details as a PNG, standing in for the QR image.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace LicenseServerStub
{
    public class LicenseServer : IDisposable
    {
        private static readonly Dictionary<string, long> Prices = new Dictionary<string, long> { { "PLAN_LIFETIME", 349000 }, { "PLAN_1Y", 169000 }, { "PLAN_6M", 99000 } };
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Dictionary<string, object>> _orders = new Dictionary<string, Dictionary<string, object>>();
        private int _requests;

        public string BaseUrl { get; private set; }
        public int RequestCount { get { return _requests; } }

        /// <summary>Listens on 127.0.0.1:port (0: a free port).</summary>
        public LicenseServer(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The test's own call: the buyer paid, and the seller issued this key.</summary>
        public void MarkPaid(string orderCode, string licenseKey)
        {
            lock (_orders)
            {
                _orders[orderCode]["status"] = "PAID";
                _orders[orderCode]["licenseKey"] = licenseKey;
            }
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch { }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                Interlocked.Increment(ref _requests);
                try
                {
                    NameValueCollection q = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
                    byte[] body = q["action"] == "qr" ? DrawOrder(q["code"]) : null;
                    ctx.Response.ContentType = body != null ? "image/png" : "application/json; charset=utf-8";
                    if (body == null) body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(Answer(q)));
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch { }
            }
        }

        private Dictionary<string, object> Answer(NameValueCollection q)
        {
            string action = q["action"] ?? "", key = q["key"] ?? "", hwid = q["hwid"] ?? "";
            if (action == "activate" || action == "verify")
                return Refuse(key.Length == 0 ? "Máy " + hwid + " chưa được cấp bản quyền." : "Mã bản quyền " + key + " không hợp lệ cho máy " + hwid + ".");

            lock (_orders)
            {
                if (action == "create_order")
                {
                    long amount;
                    if (!Prices.TryGetValue(q["plan"] ?? "", out amount)) return Refuse("Gói bản quyền không tồn tại: " + q["plan"]);
                    string code = "CHVB" + (hwid.Replace("-", "") + "000000").Substring(0, 6) + (_orders.Count + 1).ToString("D4");
                    _orders[code] = new Dictionary<string, object>
                    {
                        { "ok", true }, { "orderCode", code }, { "amountVnd", amount }, { "plan", q["plan"] }, { "note", q["note"] ?? "" },
                        { "bankId", "BIDV" }, { "accountNo", "1234567890" }, { "accountName", "PHAM HOANG NAM" },
                        { "qrImageUrl", BaseUrl + "?action=qr&code=" + code }, { "status", "PENDING" }, { "licenseKey", "" }
                    };
                    return _orders[code];
                }
                if (action == "order_status")
                {
                    Dictionary<string, object> order;
                    return _orders.TryGetValue(q["code"] ?? "", out order) ? order : Refuse("Không có đơn hàng " + q["code"] + ".");
                }
            }
            return Refuse("Máy chủ không hỗ trợ thao tác '" + action + "'.");
        }

        private static Dictionary<string, object> Refuse(string message)
        {
            return new Dictionary<string, object> { { "ok", false }, { "message", message } };
        }

        private byte[] DrawOrder(string code)
        {
            Dictionary<string, object> o;
            lock (_orders) { if (code == null || !_orders.TryGetValue(code, out o)) return null; }
            using (Bitmap bmp = new Bitmap(300, 300))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font f = new Font(FontFamily.GenericSansSerif, 11f))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                string text = "VietQR\n" + o["bankId"] + " " + o["accountNo"] + "\n" + o["accountName"] + "\n" + o["amountVnd"] + " VND\n" + o["orderCode"];
                g.DrawString(text, f, Brushes.Black, new RectangleF(16, 16, 268, 268));
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public static void Main(string[] args)
        {
            using (LicenseServer server = new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("WORDPRIRENIA0_LICENSE_API=" + server.BaseUrl);
                Console.WriteLine("Ctrl+C để dừng.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

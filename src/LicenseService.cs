using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Licence and VietQR purchase client. The licence server (a web app asked with ?action=…,
    /// answering JSON) alone decides whether a key is valid; this machine keeps only the last
    /// activation the server accepted, as JSON under %APPDATA%\WordPRIRENIA0AddIn\.
    /// </summary>
    public static class LicenseService
    {
        private const string PlaceholderApiBase = "https://script.google.com/macros/s/YOUR_SCRIPT_DEPLOYMENT_ID/exec";

        /// <summary>The server's base URL: the WORDPRIRENIA0_LICENSE_API environment variable, else the placeholder.</summary>
        public static string ApiBase
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("WORDPRIRENIA0_LICENSE_API");
                // The environment variable is read and trimmed on every access, so a change takes
                // effect without a restart.
                return string.IsNullOrWhiteSpace(env) ? PlaceholderApiBase : env.Trim();
            }
        }

        /// <summary>False while the URL (null: ApiBase) is still the placeholder; then nothing is asked.</summary>
        public static bool HasOnlineServer(string url)
        {
            string u = url ?? ApiBase;
            // The server counts as missing while the URL contains the marker text. The match
            // ignores case and can occur anywhere in the URL.
            return !string.IsNullOrWhiteSpace(u) && u.IndexOf("YOUR_SCRIPT_DEPLOYMENT_ID", StringComparison.OrdinalIgnoreCase) < 0;
        }

        public static string GetHardwareId()
        {
            // The ID changes whenever the machine name, user name, OS platform or processor count
            // changes, and a stored activation then stops matching. It is built from the first 16
            // of the 64 hex characters, as XXXX-XXXX-XXXX-XXXX.
            string hex = Sha256Hex(Environment.MachineName + "|" + Environment.UserName + "|" + Environment.OSVersion.Platform + "|" + Environment.ProcessorCount);
            return hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4);
        }

        public static LicenseStatusInfo GetCurrentStatus()
        {
            Dictionary<string, object> rec = LoadRecord();
            string hwid = GetHardwareId();
            string key = Get(rec, "LicenseKey");
            // The activation holds only on the machine it was saved on, so a license.json copied
            // from elsewhere reads as not activated.
            bool active = key.Length > 0 && Get(rec, "HardwareId") == hwid;
            string revoked = Get(rec, "RevokedNotice");
            return new LicenseStatusInfo
            {
                IsActivated = active,
                HardwareId = hwid,
                LicenseKey = active ? key : "",
                Message = active ? Get(rec, "Message") : (revoked.Length > 0 ? revoked : "Phần mềm chưa được kích hoạt bản quyền trên máy tính này.")
            };
        }

        public static string GetRevokedNotice()
        {
            return Get(LoadRecord(), "RevokedNotice");
        }

        /// <summary>The key counts only when the licence server accepts it for this machine.</summary>
        public static bool ActivateWithKey(string key, bool checkOnline, out LicenseStatusInfo info, out string message)
        {
            key = (key ?? "").Trim();
            if (key.Length == 0)
            {
                message = "Vui lòng nhập mã bản quyền.";
                info = GetCurrentStatus();
                return false;
            }
            Dictionary<string, object> res;
            bool answered;
            // checkOnline only picks the mode string sent to the server. The request is made
            // either way, so even "offline" activation fails without a server.
            bool ok = AskLicense("activate", key, checkOnline ? "online" : "offline", out res, out message, out answered);
            if (ok)
            {
                string serverKey = Get(res, "licenseKey");
                // The whole record is replaced, which drops any earlier RevokedNotice. A key
                // returned by the server is preferred over the typed one.
                SaveRecord(new Dictionary<string, object>
                {
                    { "LicenseKey", serverKey.Length > 0 ? serverKey : key },
                    { "HardwareId", GetHardwareId() },
                    { "ActivatedUtc", DateTime.UtcNow.ToString("O") },
                    { "Message", message }
                });
            }
            info = GetCurrentStatus();
            return ok;
        }

        /// <summary>Asks the server about this machine's licence; a stored key it refuses is dropped and the refusal kept as the revoked notice.</summary>
        public static bool EnsureOnlineLicenseValid(out string message)
        {
            Dictionary<string, object> rec = LoadRecord();
            string key = Get(rec, "LicenseKey");
            Dictionary<string, object> res;
            bool answered;
            bool ok = AskLicense("verify", key, "online", out res, out message, out answered);
            // The key is cleared only on an actual refusal from the server. A missing server, a
            // timeout or a network error leaves answered false, and the stored key is kept.
            if (!ok && answered && key.Length > 0)
            {
                rec["LicenseKey"] = "";
                rec["RevokedNotice"] = message;
                SaveRecord(rec);
            }
            return ok;
        }

        /// <summary>Clears the local activation; the code (from key and machine) proves the release to the seller.</summary>
        public static string DeactivateAndGetTransferCode()
        {
            // The key is read before the record is deleted. A failed delete is ignored and the
            // code is still returned.
            string hex = Sha256Hex("XFER|" + Get(LoadRecord(), "LicenseKey") + "|" + GetHardwareId());
            try { File.Delete(RecordPath()); } catch { }
            return "XFER-" + hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4);
        }

        /// <summary>The order shown before (or without) the server's reply; its QR image comes with the server's order.</summary>
        public static VietQrOrderInfo BuildLocalFallbackOrder(string plan, string note)
        {
            return new VietQrOrderInfo
            {
                OrderCode = "CHVB" + GetHardwareId().Replace("-", "").Substring(0, 6) + DateTime.Now.ToString("HHmmss"),
                AmountVnd = plan == "PLAN_6M" ? 99000 : plan == "PLAN_1Y" ? 169000 : 349000,
                BankId = "BIDV",
                AccountNo = "1234567890",
                AccountName = "PHAM HOANG NAM",
                QrImageUrl = "",
                Status = "LOCAL",
                LicenseKey = ""
            };
        }

        public static bool CreateVietQrOrder(string plan, string note, out VietQrOrderInfo order, out string err)
        {
            return AskOrder(out order, out err, "create_order", "plan", plan, "note", note, "hwid", GetHardwareId());
        }

        public static bool CheckVietQrOrderStatus(string code, out VietQrOrderInfo order, out string err)
        {
            return AskOrder(out order, out err, "order_status", "code", code);
        }

        private static bool AskLicense(string action, string key, string mode, out Dictionary<string, object> res, out string message, out bool answered)
        {
            res = null;
            answered = false;
            if (!HasOnlineServer(null))
            {
                message = "Chưa có máy chủ bản quyền để xác minh, nên bản quyền chưa được công nhận trên máy tính này.";
                return false;
            }
            try
            {
                res = Ask(action, "key", key, "hwid", GetHardwareId(), "mode", mode);
                answered = true;
                // A JSON boolean true becomes "True" through Convert.ToString. A string value
                // "true" would not match.
                bool ok = Get(res, "ok") == "True";
                message = Get(res, "message");
                if (message.Length == 0) message = ok ? "Bản quyền hợp lệ." : "Máy chủ bản quyền từ chối yêu cầu.";
                return ok;
            }
            catch (Exception ex)
            {
                message = "Không kết nối được máy chủ bản quyền: " + ex.Message;
                return false;
            }
        }

        private static bool AskOrder(out VietQrOrderInfo order, out string err, string action, params string[] args)
        {
            order = null;
            err = "";
            if (!HasOnlineServer(null))
            {
                err = "Chưa có máy chủ thanh toán để đồng bộ đơn hàng.";
                return false;
            }
            try
            {
                Dictionary<string, object> res = Ask(action, args);
                if (Get(res, "ok") != "True")
                {
                    err = Get(res, "message");
                    return false;
                }
                long amount;
                // An unparsable amount is left at 0.
                long.TryParse(Get(res, "amountVnd"), out amount);
                order = new VietQrOrderInfo
                {
                    OrderCode = Get(res, "orderCode"),
                    AmountVnd = amount,
                    BankId = Get(res, "bankId"),
                    AccountNo = Get(res, "accountNo"),
                    AccountName = Get(res, "accountName"),
                    QrImageUrl = Get(res, "qrImageUrl"),
                    Status = Get(res, "status"),
                    LicenseKey = Get(res, "licenseKey")
                };
                return true;
            }
            catch (Exception ex)
            {
                err = "Không kết nối được máy chủ thanh toán: " + ex.Message;
                return false;
            }
        }

        /// <summary>GET base?action=…&amp;name=value… and the JSON object it answers.</summary>
        private static Dictionary<string, object> Ask(string action, params string[] args)
        {
            string baseUrl = ApiBase;
            // A base URL that already carries a query string gets '&' rather than a second '?'.
            StringBuilder url = new StringBuilder(baseUrl).Append(baseUrl.Contains("?") ? "&" : "?").Append("action=").Append(action);
            // Arguments come as name/value pairs, and an unpaired trailing name is dropped. Only
            // the values are escaped; null values are sent empty.
            for (int i = 0; i + 1 < args.Length; i += 2) url.Append('&').Append(args[i]).Append('=').Append(Uri.EscapeDataString(args[i + 1] ?? ""));

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url.ToString());
            req.Method = "GET";
            // The 8-second limits apply to the response wait and to reading the body.
            req.Timeout = 8000;
            req.ReadWriteTimeout = 8000;
            req.UserAgent = "ChuanHoaVanBan-License/" + AutoUpdateService.GetCurrentVersion();
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                // A reply that is valid JSON but not an object gives an empty dictionary. Every
                // Get then returns "", which reads as not ok.
                return new JavaScriptSerializer().DeserializeObject(r.ReadToEnd()) as Dictionary<string, object> ?? new Dictionary<string, object>();
            }
        }

        private static string RecordPath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn");
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            return Path.Combine(folder, "license.json");
        }

        private static Dictionary<string, object> LoadRecord()
        {
            try
            {
                string path = RecordPath();
                if (File.Exists(path))
                {
                    Dictionary<string, object> d = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as Dictionary<string, object>;
                    if (d != null) return d;
                }
            }
            catch { }
            return new Dictionary<string, object>();
        }

        private static void SaveRecord(Dictionary<string, object> rec)
        {
            try { File.WriteAllText(RecordPath(), new JavaScriptSerializer().Serialize(rec), new UTF8Encoding(false)); } catch { }
        }

        private static string Get(Dictionary<string, object> d, string key)
        {
            object o;
            // Numbers are formatted with the invariant culture. Missing keys and null values read
            // as "".
            return d != null && d.TryGetValue(key, out o) && o != null ? Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture) : "";
        }

        private static string Sha256Hex(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder sb = new StringBuilder();
                // "X2" gives uppercase hex, 64 characters for SHA-256.
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text))) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}

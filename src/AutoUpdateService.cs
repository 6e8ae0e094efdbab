/*
 * Checks for, downloads and installs newer builds of the Word add-in, and provides the dialog that
 * lets the user start that. CheckForUpdateSync asks the license server first and falls back to a
 * static JSON manifest. Both answers go through ParseManifestJson, which uses CompareVersions to
 * decide whether an update exists. CheckInBackgroundIfDue runs that check on a pool thread only
 * when the stored last-check time is 12 hours old or more, honours a skipped version, and opens
 * UpdateNotificationForm on its own STA thread. The form calls DownloadAndStageUpdate to verify,
 * stage and try an immediate install, then LaunchDeferredUpdater for an install that waits until
 * Word has exited. Check state lives in update_check.ini under roaming app data, while staged
 * files live under local app data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Auto-update client for Chuẩn hóa VB (1-click download + install with Word auto-relaunch).
    /// </summary>
    public static class AutoUpdateService
    {
        /// <summary>
        /// Manifest location used when the environment variable override is unset; the setup URL
        /// below is the download used when a manifest has no downloadUrl.
        /// </summary>
        public const string DefaultGithubManifestUrl = "https://raw.githubusercontent.com/example-user/my-project/main/Plugin%20cho%20word/version.json";
        public const string DefaultGithubSetupUrl = "https://raw.githubusercontent.com/example-user/my-project/main/Plugin%20cho%20word/release/WordPRIRENIA0Setup.exe";

        /// <summary>
        /// Base endpoint of the license server, reused here for the check_update action.
        /// </summary>
        private static string LicenseApiBase { get { return LicenseService.ApiBase; } }

        /// <summary>
        /// Set to 1 while a background check owns the pool work item and back to 0 when it ends;
        /// changed only through Interlocked, so concurrent callers cannot both start a check.
        /// </summary>
        private static int _bgCheckRunning = 0;

        static AutoUpdateService()
        {
            try
            {
                // The bitwise OR adds TLS 1.2 to the enabled protocols without removing those
                // already set, before any request is made; a failure here is ignored.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch { }
        }

        public static string GetCurrentVersion()
        {
            try
            {
                Version v = typeof(AutoUpdateService).Assembly.GetName().Version;
                if (v != null) return v.ToString();
            }
            catch { }
            return "4.1.0.0";
        }

        public static int CompareVersions(string v1, string v2)
        {
            int[] p1 = ParseVersionParts(v1);
            int[] p2 = ParseVersionParts(v2);
            for (int i = 0; i < 4; i++)
            {
                if (p1[i] != p2[i]) return p1[i].CompareTo(p2[i]);
            }
            return 0;
        }

        private static int[] ParseVersionParts(string raw)
        {
            int[] parts = new int[4] { 0, 0, 0, 0 };
            if (string.IsNullOrWhiteSpace(raw)) return parts;

            string t = raw.Trim();
            // A leading "v" or "V" is stripped, so "v4.2" and "4.2" compare equal.
            if (t.StartsWith("v", StringComparison.OrdinalIgnoreCase)) t = t.Substring(1).Trim();

            // Anything from the first dash on is dropped, so "4.2.0-beta" compares equal to
            // "4.2.0".
            int dash = t.IndexOf('-');
            if (dash >= 0) t = t.Substring(0, dash);

            string[] split = t.Split('.');
            // Components after the fourth are ignored: "1.2.3.4.5" gives [1,2,3,4], and "1.x.3"
            // gives [1,0,3,0].
            for (int i = 0; i < Math.Min(4, split.Length); i++)
            {
                int val;
                if (int.TryParse(split[i].Trim(), out val) && val >= 0) parts[i] = val;
            }
            return parts;
        }

        /// <summary>
        /// Turns a Google Drive share or open link into its direct-download form, using the
        /// captured file id. Any other URL is returned trimmed, and blank input returns an empty
        /// string.
        /// </summary>
        public static string NormalizeDownloadUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return "";
            string t = url.Trim();

            Match mFile = Regex.Match(t, @"drive\.google\.com/file/d/([A-Za-z0-9_\-]+)", RegexOptions.IgnoreCase);
            if (mFile.Success)
            {
                return "https://drive.google.com/uc?export=download&id=" + mFile.Groups[1].Value;
            }

            Match mOpen = Regex.Match(t, @"drive\.google\.com/open\?id=([A-Za-z0-9_\-]+)", RegexOptions.IgnoreCase);
            if (mOpen.Success)
            {
                return "https://drive.google.com/uc?export=download&id=" + mOpen.Groups[1].Value;
            }

            return t;
        }

        /// <summary>
        /// Never returns null. Every early exit or exception leaves LatestVersion equal to the
        /// current version and IsUpdateAvailable false, so callers can always read the result.
        /// </summary>
        public static UpdateManifestInfo ParseManifestJson(string json, string currentVersion)
        {
            string current = string.IsNullOrWhiteSpace(currentVersion) ? GetCurrentVersion() : currentVersion.Trim();
            UpdateManifestInfo info = new UpdateManifestInfo
            {
                CurrentVersion = current,
                LatestVersion = current,
                IsUpdateAvailable = false
            };

            // A body that starts with "<" is treated as an HTML page rather than JSON and yields
            // no update.
            if (string.IsNullOrWhiteSpace(json) || json.TrimStart().StartsWith("<")) return info;

            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                Dictionary<string, object> root = serializer.DeserializeObject(json) as Dictionary<string, object>;
                if (root == null) return info;

                // A server reply with "ok" set to false carries no usable update data.
                if (root.ContainsKey("ok") && !Convert.ToBoolean(root["ok"])) return info;

                string latest = GetStr(root, "latestVersion");
                // Either a "latestVersion" or a "version" key is accepted as the offered version.
                if (string.IsNullOrWhiteSpace(latest)) latest = GetStr(root, "version");
                if (string.IsNullOrWhiteSpace(latest)) return info;

                string download = GetStr(root, "downloadUrl");
                if (string.IsNullOrWhiteSpace(download)) download = DefaultGithubSetupUrl;

                info.LatestVersion = latest.Trim();
                info.DownloadUrl = NormalizeDownloadUrl(download);
                // Stored as uppercase hex. It is empty when the key is absent, and
                // DownloadAndStageUpdate then skips the hash check.
                info.Sha256 = GetStr(root, "sha256").Trim().ToUpperInvariant();
                info.ReleaseNotes = GetStr(root, "releaseNotes");
                // Convert.ToBoolean accepts a JSON bool or a "true"/"false" string; any other
                // value throws into the catch below, leaving IsUpdateAvailable false even though
                // the earlier fields are already filled.
                info.Mandatory = root.ContainsKey("mandatory") && Convert.ToBoolean(root["mandatory"]);

                info.IsUpdateAvailable = CompareVersions(info.LatestVersion, current) > 0
                    && !string.IsNullOrWhiteSpace(info.DownloadUrl);
            }
            catch { }

            return info;
        }

        /// <summary>
        /// Returns "" for a missing or null value, so callers can Trim and test the result without
        /// null checks.
        /// </summary>
        private static string GetStr(Dictionary<string, object> d, string key)
        {
            object o;
            if (!d.TryGetValue(key, out o) || o == null) return "";
            return Convert.ToString(o);
        }

        /// <summary>
        /// Does not throw: errors from either source are swallowed, and the result falls back to
        /// "no update".
        /// </summary>
        public static UpdateManifestInfo CheckForUpdateSync(string currentVersionOverride = null)
        {
            string current = string.IsNullOrWhiteSpace(currentVersionOverride) ? GetCurrentVersion() : currentVersionOverride.Trim();

            if (LicenseService.HasOnlineServer(null))
            {
                try
                {
                    // Picks "&" when the base URL already has a query string and "?" otherwise, so
                    // the appended parameters stay well-formed.
                    string clac = LicenseApiBase.Contains("?") ? "&" : "?";
                    string actionUrl = LicenseApiBase + clac + "action=check_update&current=" + Uri.EscapeDataString(current);
                    string res = HttpGetString(actionUrl, 6500);
                    UpdateManifestInfo info = ParseManifestJson(res, current);
                    // The server answer is kept only when it offers an update or at least mentions
                    // latestVersion; any other reply falls through to the static manifest. Only an
                    // accepted answer updates the check timestamp.
                    if (!string.IsNullOrWhiteSpace(info.LatestVersion) &&
                        (info.IsUpdateAvailable || res.IndexOf("latestVersion", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        SaveCheckTimestamp(null);
                        return info;
                    }
                }
                catch { }
            }

            try
            {
                // The environment variable, when set, replaces the default manifest URL. The
                // timestamp is saved even when the manifest offers no update, so a reachable
                // manifest counts as a completed check.
                string raw = HttpGetString(Environment.GetEnvironmentVariable("WORDPRIRENIA0_UPDATE_MANIFEST_URL") ?? DefaultGithubManifestUrl, 6500);
                UpdateManifestInfo info = ParseManifestJson(raw, current);
                SaveCheckTimestamp(null);
                return info;
            }
            catch { }

            // Reached only when the manifest request or parsing throws; no timestamp is saved, so
            // the next background call retries.
            return new UpdateManifestInfo { CurrentVersion = current, LatestVersion = current, IsUpdateAvailable = false };
        }

        public static void CheckInBackgroundIfDue(object wordAppObj)
        {
            // Runs on every call, even when a check is already in progress or not due.
            CleanupOldUpdateFiles();
            // Atomically switches the flag from 0 to 1; a non-zero return means another call
            // already holds it, so this one does nothing.
            if (Interlocked.CompareExchange(ref _bgCheckRunning, 1, 0) != 0) return;

            ThreadPool.QueueUserWorkItem(delegate(object _)
            {
                try
                {
                    try
                    {
                        DateTime lastCheck;
                        string skipped;
                        LoadUpdateState(out lastCheck, out skipped);
                        // Throttle: when the last check was less than 12 hours ago, nothing is
                        // fetched. A missing ini file gives DateTime.MinValue, so the first call
                        // is always due.
                        if ((DateTime.UtcNow - lastCheck).TotalHours < 12.0) return;

                        UpdateManifestInfo info = CheckForUpdateSync();
                        if (!info.IsUpdateAvailable) return;
                        // A non-mandatory update that is not newer than the skipped version is not
                        // shown. Example: skipped "4.2.0" with latest "4.2.0" compares 0 and
                        // returns; latest "4.3.0" is shown.
                        if (!info.Mandatory && !string.IsNullOrEmpty(skipped) && CompareVersions(info.LatestVersion, skipped) <= 0) return;

                        // The dialog gets a dedicated thread set to STA, as WinForms requires,
                        // while pool threads are MTA; ShowDialog runs its own message loop there.
                        Thread ui = new Thread(delegate()
                        {
                            try
                            {
                                using (UpdateNotificationForm f = new UpdateNotificationForm(wordAppObj, info))
                                {
                                    f.TopMost = true;
                                    f.ShowDialog();
                                }
                            }
                            catch { }
                        });
                        ui.SetApartmentState(ApartmentState.STA);
                        // As a background thread, an open dialog does not keep the process alive
                        // on shutdown.
                        ui.IsBackground = true;
                        ui.Start();
                    }
                    catch { }
                }
                finally
                {
                    // Runs as soon as the work item finishes, which is right after ui.Start, so
                    // the flag is cleared while the dialog may still be open.
                    Interlocked.Exchange(ref _bgCheckRunning, 0);
                }
            });
        }

        /// <summary>
        /// Removes the DLL renamed aside during an earlier hot swap. Delete failures are ignored,
        /// so a file that cannot be removed now is retried at the next call.
        /// </summary>
        public static void CleanupOldUpdateFiles()
        {
            try
            {
                string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WordPRIRENIA0AddIn");
                string oldDll = Path.Combine(baseDir, "WordPRIRENIA0AddIn.dll.old");
                if (File.Exists(oldDll))
                {
                    try { File.Delete(oldDll); } catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns false with errorMsg when the download or any check fails. It returns true once
        /// the setup program is staged, even if the immediate install fails. hotSwappedImmediate
        /// tells the caller whether that immediate install produced a new live DLL.
        /// </summary>
        public static bool DownloadAndStageUpdate(UpdateManifestInfo info, out string stagedSetupPath, out bool hotSwappedImmediate, out string errorMsg)
        {
            stagedSetupPath = "";
            hotSwappedImmediate = false;
            errorMsg = "";

            if (info == null || string.IsNullOrWhiteSpace(info.DownloadUrl))
            {
                errorMsg = "Không có đường dẫn tải bản cập nhật.";
                return false;
            }

            try
            {
                string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WordPRIRENIA0AddIn");
                string updDir = Path.Combine(baseDir, "update");
                if (!Directory.Exists(updDir)) Directory.CreateDirectory(updDir);

                // The whole body is buffered in memory, with a 45-second timeout.
                byte[] data = HttpGetBytes(info.DownloadUrl, 45000);
                // Anything under 10,240 bytes is rejected as incomplete.
                if (data == null || data.Length < 10240)
                {
                    errorMsg = "Tệp tải về không hợp lệ hoặc bị gián đoạn kết nối.";
                    return false;
                }

                // The hash is checked only when the manifest supplied one; the digest is written
                // as uppercase hex with "X2" and compared ignoring case.
                if (!string.IsNullOrWhiteSpace(info.Sha256))
                {
                    using (SHA256 sha = SHA256.Create())
                    {
                        byte[] hash = sha.ComputeHash(data);
                        StringBuilder sb = new StringBuilder();
                        foreach (byte b in hash) sb.Append(b.ToString("X2"));
                        if (!string.Equals(sb.ToString(), info.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            errorMsg = "Mã kiểm tra toàn vẹn SHA-256 của bản cập nhật không khớp.";
                            return false;
                        }
                    }
                }

                // The file type is taken from its first bytes: "MZ" marks a Windows executable and
                // "PK" marks a ZIP archive.
                bool isExe = data.Length > 2 && data[0] == 0x4D && data[1] == 0x5A;
                bool isZip = data.Length > 4 && data[0] == 0x50 && data[1] == 0x4B;

                if (!isExe && !isZip)
                {
                    errorMsg = "Tệp tải về không phải bộ cài thực thi (.exe / .zip). Vui lòng kiểm tra lại link phát hành.";
                    return false;
                }

                // Both branches end with the setup program at this fixed path, overwriting any
                // earlier staged copy.
                string finalSetupExe = Path.Combine(updDir, "WordPRIRENIA0Setup_Update.exe");

                if (isExe)
                {
                    File.WriteAllBytes(finalSetupExe, data);
                }
                else
                {
                    string zipPath = Path.Combine(updDir, "update_pkg.zip");
                    string extractDir = Path.Combine(updDir, "extracted");
                    // Earlier extraction output is cleared so files from an older package cannot
                    // be picked up by the search below.
                    if (Directory.Exists(extractDir)) Directory.Delete(extractDir, true);
                    File.WriteAllBytes(zipPath, data);

                    // Unpacks through PowerShell Expand-Archive. Single quotes in the paths are
                    // doubled because the paths are placed inside PowerShell single-quoted
                    // literals.
                    ProcessStartInfo pSi = new ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = string.Format("-NoProfile -WindowStyle Hidden -ExecutionPolicy Bypass -Command \"Expand-Archive -LiteralPath '{0}' -DestinationPath '{1}' -Force\"",
                            zipPath.Replace("'", "''"), extractDir.Replace("'", "''")),
                        CreateNoWindow = true,
                        UseShellExecute = false
                    };
                    // Waits at most 20 seconds; success is judged by the file checks below, not by
                    // the exit code.
                    using (Process p = Process.Start(pSi)) { p.WaitForExit(20000); }

                    string extractedSetup = Path.Combine(extractDir, "WordPRIRENIA0Setup.exe");
                    if (!File.Exists(extractedSetup))
                    {
                        // When the expected name is absent, the first file matching *Setup*.exe
                        // anywhere under the extracted tree is used.
                        string[] found = Directory.Exists(extractDir) ? Directory.GetFiles(extractDir, "*Setup*.exe", SearchOption.AllDirectories) : new string[0];
                        if (found.Length > 0) extractedSetup = found[0];
                    }
                    if (!File.Exists(extractedSetup))
                    {
                        errorMsg = "Không tìm thấy tệp WordPRIRENIA0Setup.exe bên trong gói ZIP cập nhật.";
                        return false;
                    }
                    File.Copy(extractedSetup, finalSetupExe, true);
                }

                stagedSetupPath = finalSetupExe;

                // The live DLL is renamed to .old before the installer runs. An immediate swap
                // counts as done only when the installer exits within 15 seconds with code 0 and
                // the live DLL exists again.
                string liveDllPath = Path.Combine(baseDir, "WordPRIRENIA0AddIn.dll");
                string oldDllPath = Path.Combine(baseDir, "WordPRIRENIA0AddIn.dll.old");
                try
                {
                    if (File.Exists(oldDllPath)) File.Delete(oldDllPath);
                    if (File.Exists(liveDllPath))
                    {
                        File.Move(liveDllPath, oldDllPath);
                    }

                    ProcessStartInfo installSi = new ProcessStartInfo
                    {
                        FileName = finalSetupExe,
                        Arguments = "/install",
                        CreateNoWindow = true,
                        UseShellExecute = false
                    };
                    using (Process installProc = Process.Start(installSi))
                    {
                        if (installProc.WaitForExit(15000) && installProc.ExitCode == 0 && File.Exists(liveDllPath))
                        {
                            hotSwappedImmediate = true;
                        }
                    }
                }
                catch
                {
                    hotSwappedImmediate = false;
                }

                // When no immediate swap happened and the installer left no live DLL, the renamed
                // copy is moved back so the add-in file is present again.
                if (!hotSwappedImmediate)
                {
                    try
                    {
                        if (!File.Exists(liveDllPath) && File.Exists(oldDllPath)) File.Move(oldDllPath, liveDllPath);
                    }
                    catch { }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMsg = "Lỗi khi tải và chuẩn bị bản cập nhật: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes apply-update.cmd beside the staged setup program and starts it hidden; it returns
        /// without action when the setup path is blank or the file is missing. The script checks
        /// for WINWORD.EXE up to 30 times, about one second apart. It installs as soon as Word is
        /// gone, or after the last check regardless.
        /// </summary>
        public static void LaunchDeferredUpdater(string stagedSetupExePath, bool reopenWordAfterUpdate)
        {
            if (string.IsNullOrWhiteSpace(stagedSetupExePath) || !File.Exists(stagedSetupExePath)) return;

            string dir = Path.GetDirectoryName(stagedSetupExePath);
            string cmdPath = Path.Combine(dir, "apply-update.cmd");

            StringBuilder c = new StringBuilder();
            c.AppendLine("@echo off");
            c.AppendLine("setlocal");
            // The loop variable is written %%i because the script runs as a batch file.
            c.AppendLine("for /L %%i in (1,1,30) do (");
            c.AppendLine("  tasklist /FI \"IMAGENAME eq WINWORD.EXE\" 2>NUL | find /I \"WINWORD.EXE\" >NUL");
            // find sets errorlevel 1 when no Word process is listed, which jumps straight to the
            // install.
            c.AppendLine("  if errorlevel 1 goto DO_INSTALL");
            // Two pings to the loopback address serve as a pause of about one second between
            // checks.
            c.AppendLine("  ping 127.0.0.1 -n 2 >NUL");
            c.AppendLine(")");
            c.AppendLine(":DO_INSTALL");
            c.AppendLine("\"" + stagedSetupExePath + "\" /install");
            if (reopenWordAfterUpdate)
            {
                c.AppendLine("start \"\" winword.exe");
            }
            c.AppendLine("endlocal");

            // The staged setup path is embedded in the script text, which is written with
            // Encoding.Default.
            File.WriteAllText(cmdPath, c.ToString(), Encoding.Default);

            ProcessStartInfo si = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/c \"" + cmdPath + "\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false
            };
            Process.Start(si);
        }

        /// <summary>
        /// Rewrites the whole ini with the current UTC time. A null skipVersion keeps the
        /// previously stored skipped version; a non-null one replaces it.
        /// </summary>
        public static void SaveCheckTimestamp(string skipVersion)
        {
            try
            {
                DateTime old;
                string oldSkip;
                LoadUpdateState(out old, out oldSkip);

                string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn");
                if (!Directory.Exists(baseDir)) Directory.CreateDirectory(baseDir);
                string iniFile = Path.Combine(baseDir, "update_check.ini");
                // The "O" round-trip format lets LoadUpdateState parse the exact UTC instant back
                // with RoundtripKind.
                string content = "LastCheckUtc=" + DateTime.UtcNow.ToString("O") + "\r\nSkippedVersion=" + (skipVersion ?? oldSkip ?? "") + "\r\n";
                File.WriteAllText(iniFile, content, Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue and "" when the file is missing or unreadable, which makes
        /// a check due at once. Lines without a known key are ignored.
        /// </summary>
        private static void LoadUpdateState(out DateTime lastCheckUtc, out string skippedVersion)
        {
            lastCheckUtc = DateTime.MinValue;
            skippedVersion = "";
            try
            {
                string iniFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn", "update_check.ini");
                if (!File.Exists(iniFile)) return;
                foreach (string line in File.ReadAllLines(iniFile, Encoding.UTF8))
                {
                    string t = line.Trim();
                    if (t.StartsWith("LastCheckUtc=", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime d;
                        if (DateTime.TryParse(t.Substring("LastCheckUtc=".Length), null, System.Globalization.DateTimeStyles.RoundtripKind, out d)) lastCheckUtc = d.ToUniversalTime();
                    }
                    else if (t.StartsWith("SkippedVersion=", StringComparison.OrdinalIgnoreCase))
                    {
                        skippedVersion = t.Substring("SkippedVersion=".Length).Trim();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Uses the same timeout for connecting and for reading, follows redirects, and lets
        /// exceptions, including WebException for error statuses, propagate to callers.
        /// </summary>
        private static string HttpGetString(string url, int timeoutMs)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Timeout = timeoutMs;
            req.ReadWriteTimeout = timeoutMs;
            req.AllowAutoRedirect = true;
            req.UserAgent = "ChuanHoaVanBan-Updater/" + GetCurrentVersion();
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (Stream s = resp.GetResponseStream())
            using (StreamReader r = new StreamReader(s, Encoding.UTF8))
            {
                return r.ReadToEnd();
            }
        }

        /// <summary>
        /// Same request setup as HttpGetString, but copies the raw body through a 16 KB buffer into
        /// a byte array.
        /// </summary>
        private static byte[] HttpGetBytes(string url, int timeoutMs)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Timeout = timeoutMs;
            req.ReadWriteTimeout = timeoutMs;
            req.AllowAutoRedirect = true;
            req.UserAgent = "ChuanHoaVanBan-Updater/" + GetCurrentVersion();
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (Stream s = resp.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new byte[16384];
                int read;
                while ((read = s.Read(buffer, 0, buffer.Length)) > 0) ms.Write(buffer, 0, read);
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Shows the check result and drives the one-click update. It receives manifest data from the
    /// background check, or it runs its own synchronous check when none is passed.
    /// </summary>
    public class UpdateNotificationForm : Form
    {
        private readonly object _wordApp;
        /// <summary>
        /// Holds the manifest the buttons act on; RunCheck replaces it when the form was opened
        /// without one.
        /// </summary>
        private UpdateManifestInfo _info;

        private Label _lblHeadline;
        private Label _lblVersions;
        private TextBox _txtNotes;
        private Label _lblStatus;
        private ProgressBar _progressBar;
        private Button _btnUpdateNow;
        private Button _btnSkipVer;
        private Button _btnClose;

        /// <summary>
        /// With a null preloadedInfo, the network check runs inside the constructor and blocks the
        /// creating thread before the form is shown.
        /// </summary>
        public UpdateNotificationForm(object wordApp, UpdateManifestInfo preloadedInfo = null)
        {
            _wordApp = wordApp;
            _info = preloadedInfo;
            InitializeUi();

            if (_info == null)
            {
                RunCheck();
            }
            else
            {
                BindManifest(_info);
            }
        }

        /// <summary>
        /// Builds a fixed layout at absolute positions in a non-resizable dialog. The update button
        /// starts disabled and the skip button hidden until BindManifest decides otherwise.
        /// </summary>
        private void InitializeUi()
        {
            this.Text = "Cập nhật Phần mềm – Chuẩn hóa VB";
            this.Size = new Size(560, 400);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Font = new Font("Segoe UI", 9.2f);
            this.BackColor = Color.FromArgb(248, 250, 252);

            Panel header = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.FromArgb(29, 78, 216), Padding = new Padding(16, 10, 16, 10) };
            _lblHeadline = new Label { Text = "Kiểm tra phiên bản mới", Location = new Point(16, 10), AutoSize = true, ForeColor = Color.White, Font = new Font("Segoe UI", 11.5f, FontStyle.Bold) };
            header.Controls.Add(_lblHeadline);

            _lblVersions = new Label { Text = "Phiên bản đang dùng: v" + AutoUpdateService.GetCurrentVersion(), Location = new Point(16, 38), AutoSize = true, ForeColor = Color.FromArgb(219, 234, 254), Font = new Font("Segoe UI", 9f) };
            header.Controls.Add(_lblVersions);
            this.Controls.Add(header);

            Label lblNotesTitle = new Label { Text = "Nội dung cập nhật / Ghi chú phiên bản:", Location = new Point(16, 80), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
            this.Controls.Add(lblNotesTitle);

            _txtNotes = new TextBox
            {
                Location = new Point(16, 104),
                Size = new Size(512, 165),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                BackColor = Color.White
            };
            this.Controls.Add(_txtNotes);

            _progressBar = new ProgressBar { Location = new Point(16, 278), Size = new Size(512, 16), Style = ProgressBarStyle.Continuous, Visible = false };
            this.Controls.Add(_progressBar);

            _lblStatus = new Label { Text = "", Location = new Point(16, 298), Size = new Size(512, 20), ForeColor = Color.FromArgb(30, 64, 175) };
            this.Controls.Add(_lblStatus);

            _btnUpdateNow = new Button { Text = "Cập nhật tự động (1-Click)", Location = new Point(16, 322), Size = new Size(210, 34), BackColor = Color.FromArgb(22, 163, 74), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 9.2f, FontStyle.Bold), Enabled = false };
            _btnUpdateNow.FlatAppearance.BorderSize = 0;
            _btnUpdateNow.Click += OnUpdateNowClick;
            this.Controls.Add(_btnUpdateNow);

            _btnSkipVer = new Button { Text = "Bỏ qua bản này", Location = new Point(236, 322), Size = new Size(130, 34), Visible = false };
            // Stores the offered version as skipped, which also resets the check timestamp, so
            // background checks hide it until a newer version appears.
            _btnSkipVer.Click += delegate { if (_info != null && !string.IsNullOrEmpty(_info.LatestVersion)) AutoUpdateService.SaveCheckTimestamp(_info.LatestVersion); Close(); };
            this.Controls.Add(_btnSkipVer);

            _btnClose = new Button { Text = "Đóng", Location = new Point(432, 322), Size = new Size(96, 34) };
            _btnClose.Click += delegate { Close(); };
            this.Controls.Add(_btnClose);
        }

        /// <summary>
        /// Runs on the UI thread; DoEvents lets the status text paint before the network calls
        /// block the form. The cursor is restored in finally.
        /// </summary>
        private void RunCheck()
        {
            this.Cursor = Cursors.WaitCursor;
            _lblStatus.Text = "Đang kết nối máy chủ kiểm tra phiên bản mới...";
            Application.DoEvents();

            try
            {
                _info = AutoUpdateService.CheckForUpdateSync();
                BindManifest(_info);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Chooses between the up-to-date layout and the update-available layout. The skip button
        /// is hidden for mandatory updates.
        /// </summary>
        private void BindManifest(UpdateManifestInfo info)
        {
            if (info == null || !info.IsUpdateAvailable)
            {
                _lblHeadline.Text = "Bạn đang sử dụng phiên bản mới nhất!";
                _lblVersions.Text = "Phiên bản hiện tại: v" + AutoUpdateService.GetCurrentVersion();
                _txtNotes.Text = string.IsNullOrWhiteSpace(info != null ? info.ReleaseNotes : null) ? "Phần mềm Chuẩn hóa VB trên máy bạn đã ở phiên bản mới nhất. Không cần cập nhật thêm." : info.ReleaseNotes;
                _btnUpdateNow.Enabled = false;
                _btnSkipVer.Visible = false;
                _lblStatus.Text = "Đã kiểm tra lúc " + DateTime.Now.ToString("HH:mm dd/MM/yyyy") + ".";
                return;
            }

            _lblHeadline.Text = "Đã có phiên bản mới v" + info.LatestVersion + "!";
            _lblVersions.Text = string.Format("Đang dùng: v{0}  →  Bản mới: v{1}", info.CurrentVersion, info.LatestVersion);
            // "\n" is widened to "\r\n" because a multiline TextBox breaks lines only on CRLF.
            _txtNotes.Text = string.IsNullOrWhiteSpace(info.ReleaseNotes) ? "Bản cập nhật mới bổ sung tính năng và tối ưu độ ổn định cho Microsoft Word." : info.ReleaseNotes.Replace("\n", "\r\n");
            _btnUpdateNow.Enabled = true;
            _btnSkipVer.Visible = !info.Mandatory;
            _lblStatus.Text = "Bấm 'Cập nhật tự động (1-Click)' để tải và nâng cấp ngay.";
        }

        /// <summary>
        /// Downloads on the UI thread. DoEvents first lets the disabled buttons and marquee bar
        /// paint before the blocking call.
        /// </summary>
        private void OnUpdateNowClick(object sender, EventArgs e)
        {
            if (_info == null || !_info.IsUpdateAvailable) return;

            _btnUpdateNow.Enabled = false;
            _btnSkipVer.Enabled = false;
            _progressBar.Visible = true;
            _progressBar.Style = ProgressBarStyle.Marquee;
            _lblStatus.Text = "Đang tải gói cập nhật v" + _info.LatestVersion + ", vui lòng chờ giây lát...";
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();

            string stagedPath;
            bool hotSwap;
            string err;
            bool ok = AutoUpdateService.DownloadAndStageUpdate(_info, out stagedPath, out hotSwap, out err);

            this.Cursor = Cursors.Default;
            _progressBar.Style = ProgressBarStyle.Continuous;
            // After the marquee stops, the bar shows full on success and empty on failure.
            _progressBar.Value = ok ? 100 : 0;

            if (!ok)
            {
                // On failure both buttons are enabled again so the user can retry or skip.
                _btnUpdateNow.Enabled = true;
                _btnSkipVer.Enabled = true;
                _lblStatus.ForeColor = Color.FromArgb(185, 28, 28);
                _lblStatus.Text = err;
                MessageBox.Show(this, err, "Cập nhật thất bại", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _lblStatus.ForeColor = Color.FromArgb(21, 128, 61);
            _lblStatus.Text = "Đã tải xong bản cập nhật v" + _info.LatestVersion + "!";

            DialogResult ask = MessageBox.Show(this,
                "Đã tải thành công bản cập nhật v" + _info.LatestVersion + "!\n\n" +
                "• Bấm YES để đóng Microsoft Word, hoàn tất cập nhật và tự mở lại Word ngay.\n" +
                "• Bấm NO để tiếp tục làm việc (bản cập nhật sẽ tự áp dụng ở lần mở Word kế tiếp).",
                "Hoàn tất cập nhật 1-Click", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

            // Yes: starts the deferred script with a Word relaunch, closes the dialog, then asks
            // Word to quit through a late-bound COM call, so the script's wait loop sees Word gone
            // and installs. This path runs the installer again even after a successful immediate
            // swap.
            if (ask == DialogResult.Yes)
            {
                AutoUpdateService.LaunchDeferredUpdater(stagedPath, true);
                Close();
                try
                {
                    if (_wordApp != null) ((dynamic)_wordApp).Quit();
                }
                catch { }
            }
            else
            {
                // No: a deferred install is scheduled only when the immediate swap did not produce
                // a new DLL. Its script waits for Word to exit, up to its 30-check limit.
                if (!hotSwap)
                {
                    AutoUpdateService.LaunchDeferredUpdater(stagedPath, false);
                }
                Close();
            }
        }
    }
}

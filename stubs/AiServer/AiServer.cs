// Stand-in for the AI servers AiReviewerService calls: Google Gemini's generateContent and an
// OpenAI-compatible chat completions endpoint (both request and reply shapes, on any path). No AI
// model can be had here, so the answers are worked out by plain rules from the prompt it is sent:
// a review proofreads the text after the prompt's "VĂN BẢN CẦN RÀ SOÁT:"/"TOÀN VĂN BẢN:" line
// (double spaces, a space before punctuation, a small letter after a full stop, a short list of
// common misspellings); a draft request yields a draft built from the request's own words.
// Run: AiServer.exe [port]  (default 5077), then point AiEndpointUrl at
// http://localhost:5077/v1/chat/completions or http://localhost:5077/v1beta/models/{model}:generateContent
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace AiStub
{
    /// <summary>
    /// Answers every request whatever its HTTP method, path or headers, and checks no API key or
    /// bearer token, unlike Gemini and OpenAI, which refuse unauthenticated calls. From a request
    /// it reads only the first part of the first content (Gemini shape) or the last message (chat
    /// shape), so system instructions, earlier turns and generation settings that the real models
    /// would use are ignored.
    /// </summary>
    public class AiServer
    {
        private readonly HttpListener _listener = new HttpListener();
        public string BaseUrl { get; private set; }

        public static void Main(string[] args)
        {
            var server = new AiServer(args.Length > 0 ? int.Parse(args[0]) : 5077);
            Console.WriteLine("AiServer đang chạy tại " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Port 0 takes a free port.</summary>
        public AiServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://localhost:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() { _listener.Close(); }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                int status = 200;
                string reply;
                try { reply = Answer(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()); }
                catch (Exception ex) { status = 400; reply = "{\"error\":{\"message\":\"" + ex.Message.Replace("\"", "'") + "\"}}"; }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>Reads the prompt from either request shape and wraps the answer in the same shape.</summary>
        private string Answer(string body)
        {
            var jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var req = (Dictionary<string, object>)jss.DeserializeObject(body);
            bool gemini = req.ContainsKey("contents");
            string prompt = gemini
                ? (string)At(At(req, "contents", 0), "parts", 0)["text"]
                : (string)At(req, "messages", -1)["content"];
            string text = jss.Serialize(Respond(prompt));
            if (gemini)
                return jss.Serialize(new { candidates = new[] { new { content = new { role = "model", parts = new[] { new { text } } }, finishReason = "STOP" } } });
            // The reply has no id, creation time or usage counts, which OpenAI's replies carry,
            // and the model name is copied from the request.
            return jss.Serialize(new { @object = "chat.completion", model = req.ContainsKey("model") ? req["model"] : "", choices = new[] { new { index = 0, message = new { role = "assistant", content = text }, finish_reason = "stop" } } });
        }

        private static Dictionary<string, object> At(Dictionary<string, object> d, string key, int i)
        {
            var a = (object[])d[key];
            return (Dictionary<string, object>)a[i < 0 ? a.Length + i : i];
        }

        private object Respond(string prompt)
        {
            string brief = LineAfter(prompt, "Yêu cầu nội dung tóm tắt của người dùng: ");
            if (brief != null)
                return Draft(LineAfter(prompt, "Loại văn bản cần soạn: "), LineAfter(prompt, "Cơ quan ban hành: "), brief);
            foreach (string mark in new[] { "VĂN BẢN CẦN RÀ SOÁT:\n", "TOÀN VĂN BẢN:\n" })
            {
                int i = prompt.IndexOf(mark, StringComparison.Ordinal);
                if (i >= 0) return ReviewChunk(prompt.Substring(i + mark.Length));
            }
            return new object[0];
        }

        private static string LineAfter(string prompt, string label)
        {
            int i = prompt.IndexOf(label, StringComparison.Ordinal);
            if (i < 0) return null;
            int end = prompt.IndexOf('\n', i);
            return (end < 0 ? prompt.Substring(i + label.Length) : prompt.Substring(i + label.Length, end - i - label.Length)).Trim();
        }

        private static readonly Dictionary<string, string> Misspellings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "sử lý", "xử lý" }, { "sát nhập", "sáp nhập" }, { "xát nhập", "sáp nhập" }, { "chuẩn đoán", "chẩn đoán" },
            { "đề suất", "đề xuất" }, { "năng xuất", "năng suất" }, { "sơ xuất", "sơ suất" }, { "cọ sát", "cọ xát" },
            { "chia xẻ", "chia sẻ" }, { "sáng lạn", "xán lạn" }, { "thăm quan", "tham quan" }, { "tựu chung", "tựu trung" },
            { "giành cho", "dành cho" }, { "suất sắc", "xuất sắc" }, { "bàng quang với", "bàng quan với" }
        };

        /// <summary>Rule-based proofreading; every "original" is text found in the chunk.</summary>
        public virtual List<Dictionary<string, object>> ReviewChunk(string chunk)
        {
            var found = new List<KeyValuePair<int, Dictionary<string, object>>>();
            Action<Match, string, string, string> add = (m, suggested, reason, category) => found.Add(new KeyValuePair<int, Dictionary<string, object>>(m.Index,
                new Dictionary<string, object> { { "original", m.Value }, { "suggested", suggested }, { "reason", reason }, { "category", category } }));

            foreach (Match m in Regex.Matches(chunk, @"(?<!\S)(\S+) {2,}(\S+)"))
                add(m, m.Groups[1].Value + " " + m.Groups[2].Value, "Thừa dấu cách giữa hai từ.", "Chính tả");
            foreach (Match m in Regex.Matches(chunk, @"(?<!\S)(\S+) +([,.;:!?])"))
                add(m, m.Groups[1].Value + m.Groups[2].Value, "Không đặt dấu cách trước dấu câu.", "Ngữ pháp");
            foreach (Match m in Regex.Matches(chunk, @"(?<!\S)(\S*\p{L}[.!?]) +(\p{Ll})(\S*)"))
                add(m, m.Groups[1].Value + " " + m.Groups[2].Value.ToUpper() + m.Groups[3].Value, "Chữ đầu câu phải viết hoa.", "Viết hoa");
            foreach (var pair in Misspellings)
                foreach (Match m in Regex.Matches(chunk, @"(?<!\p{L})" + Regex.Escape(pair.Key) + @"(?!\p{L})", RegexOptions.IgnoreCase))
                {
                    string right = char.IsUpper(m.Value[0]) ? char.ToUpper(pair.Value[0]) + pair.Value.Substring(1) : pair.Value;
                    add(m, right, "Viết sai chính tả, dùng đúng là \"" + pair.Value + "\".", "Chính tả");
                }
            return found.OrderBy(f => f.Key).Select(f => f.Value).ToList();
        }

        /// <summary>A draft from the request's own sentences: the first gives the summary, each one a paragraph.</summary>
        private static object Draft(string typeName, string agency, string brief)
        {
            var sentences = brief.Split(new[] { '.', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            string first = sentences.Count > 0 ? sentences[0] : brief;
            string summary = (typeName == "Công văn" ? "V/v " : "Về việc ") + char.ToLower(first[0]) + first.Substring(1);
            Match to = Regex.Match(brief, @"(?:gửi|cho)\s+([^,.;\n]+)", RegexOptions.IgnoreCase);
            string recipientOrBasis = typeName == "Quyết định"
                ? "Căn cứ chức năng, nhiệm vụ, quyền hạn của " + agency + ";"
                : "Kính gửi: " + (to.Success ? char.ToUpper(to.Groups[1].Value[0]) + to.Groups[1].Value.Substring(1).Trim() : "Các cơ quan, đơn vị có liên quan") + ".";
            var paragraphs = sentences.Select(s => char.ToUpper(s[0]) + s.Substring(1) + ".").ToList();
            paragraphs.Add(agency + " đề nghị các cơ quan, đơn vị liên quan phối hợp thực hiện./.");
            return new Dictionary<string, object> { { "summary", summary }, { "recipientOrBasis", recipientOrBasis }, { "bodyParagraphs", paragraphs } };
        }
    }
}

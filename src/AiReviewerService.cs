/*
 * Sends Vietnamese administrative text to an AI chat endpoint (Google Gemini or an
 * OpenAI-compatible server) and turns the model's JSON replies into edit suggestions or a drafted
 * document. Each public entry point first validates the input and config, then builds a prompt.
 * ExecutePrompt routes the prompt to the provider method, which posts it through PostJson and
 * pulls the reply text out of the first candidate or choice. The parsers then turn that text into
 * AiSuggestion or AiDraftResult objects. Review mode splits long text into chunks, sends one
 * request per chunk, and merges the filtered, de-duplicated results. The only shared state is the
 * process-wide TLS setting made in the static constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Dịch vụ kết nối AI (Google Gemini / OpenAI Compatible) phân tích văn bản hành chính Việt Nam.
    /// Chunking tài liệu dài, consistency check, auto-draft từ khung mẫu.
    /// </summary>
    public static class AiReviewerService
    {
        /// <summary>
        /// Runs once, before any member of the class is first used. It ORs TLS 1.2 into the
        /// process-wide ServicePointManager protocol set, so HttpWebRequest HTTPS calls can
        /// negotiate it alongside protocols already enabled; an exception here is swallowed so the
        /// class stays usable.
        /// </summary>
        static AiReviewerService()
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }
            catch { /* ignore */ }
        }

        // ================== MODE-BASED REVIEW ==================

        /// <summary>
        /// Rà soát toàn văn bản với chế độ xác định (chunking + consistency check).
        /// </summary>
        public static List<AiSuggestion> ReviewDocument(string text, AiReviewMode mode, AddInConfig config, Action<int, int> onProgress)
        {
            // Throws before any network call on blank text, a null config, or a missing key,
            // except on a local OpenAI-compatible endpoint.
            ValidateAiConfig(text, config);

            // Consistency mode makes a single request, so progress is reported as 1 of 1. The text
            // is capped at 18000 characters: for a 25000-character document, only the first 18000
            // are checked.
            if (mode == AiReviewMode.ConsistencyCheck)
            {
                if (onProgress != null) onProgress(1, 1);
                string cleanText = text.Length > 18000 ? text.Substring(0, 18000) : text;
                return CheckDocumentConsistency(cleanText, config);
            }

            // Each chunk costs one request. For example, 10000 characters of short lines packed at
            // 4500 per chunk gives three requests, run one after another.
            var chunks = SplitTextIntoChunks(text, 4500);
            var merged = new List<AiSuggestion>();
            // Shared across all chunks, so an identical suggestion returned for text in several
            // chunks is kept only once, from the first chunk that produced it.
            var seen = new HashSet<string>(StringComparer.Ordinal);

            for (int i = 0; i < chunks.Count; i++)
            {
                // Reported before each request with a 1-based index, so the callback sees (1, n)
                // before the first call returns.
                if (onProgress != null) onProgress(i + 1, chunks.Count);

                string chunk = chunks[i];
                string prompt = BuildReviewPrompt(chunk, mode);
                string raw = ExecutePrompt(prompt, config);
                var batch = ParseSuggestionsFromModelOutput(raw);

                foreach (var sug in batch)
                {
                    // Drops suggestions with no original text, including consistency items the
                    // parser allows. It also drops those whose original does not occur in this
                    // chunk (ignoring case), so every kept suggestion can be located in the
                    // document.
                    if (string.IsNullOrWhiteSpace(sug.Original)) continue;
                    if (chunk.IndexOf(sug.Original, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    // Original and suggested together form the key, so two different fixes for the
                    // same phrase are both kept.
                    var fingerprint = sug.Original + "=>" + sug.Suggested;
                    if (seen.Add(fingerprint))
                        merged.Add(sug);
                }
            }

            return merged;
        }

        /// <summary>
        /// Giữ API cũ, gọi chế độ ComprehensiveProofread.
        /// </summary>
        public static List<AiSuggestion> AnalyzeAdministrativeText(string text, AddInConfig config)
        {
            // Uses comprehensive proofreading without a progress callback.
            return ReviewDocument(text, AiReviewMode.ComprehensiveProofread, config, null);
        }

        // ================== CHIẾN LƯỢC CHIA CHUNK ==================

        public static List<string> SplitTextIntoChunks(string text, int maxChunkChars)
        {
            // Packs whole lines into chunks, joined by newlines, until the next line would push
            // past the limit; then the chunk is trimmed and emitted. A line longer than the limit
            // is cut into fixed-size slices, each its own untrimmed chunk. Blank or null text
            // gives an empty list.
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(text)) return result;
            // Limits below 500 are raised to 500, so a request for 100-character chunks still
            // yields chunks of up to 500.
            if (maxChunkChars < 500) maxChunkChars = 500;

            // "\r\n" is listed first so a Windows line break counts as one separator rather than
            // producing an extra empty line.
            string[] lines = text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            var sb = new StringBuilder();

            foreach (string rawLine in lines)
            {
                string line = rawLine ?? "";
                // The +2 allows for the newline AppendLine will add. With 4400 characters buffered
                // and a 99-character line, 4400 + 99 + 2 = 4501 exceeds 4500, so the buffer is
                // emitted first.
                if (sb.Length > 0 && sb.Length + line.Length + 2 > maxChunkChars)
                {
                    result.Add(sb.ToString().Trim());
                    sb.Clear();
                }

                // The pending buffer is flushed first so chunk order follows the text. A
                // 10000-character line at a 4500 limit becomes slices of 4500, 4500 and 1000.
                if (line.Length > maxChunkChars)
                {
                    if (sb.Length > 0)
                    {
                        result.Add(sb.ToString().Trim());
                        sb.Clear();
                    }
                    for (int i = 0; i < line.Length; i += maxChunkChars)
                    {
                        int len = Math.Min(maxChunkChars, line.Length - i);
                        result.Add(line.Substring(i, len));
                    }
                    continue;
                }

                // The newline is added only between lines, so a chunk never starts with a line
                // break.
                if (sb.Length > 0) sb.AppendLine();
                sb.Append(line);
            }

            // A trailing buffer of only whitespace or blank lines is discarded.
            if (sb.Length > 0 && !string.IsNullOrWhiteSpace(sb.ToString()))
                result.Add(sb.ToString().Trim());

            return result;
        }

        // ================== XÂY DỰNG PROMPT (Comprehensive Proofread theo mẫu GDocs) ==================

        private static string BuildReviewPrompt(string chunk, AiReviewMode mode)
        {
            // The default branch covers ComprehensiveProofread and any other mode value, so
            // unknown modes get full proofreading.
            string modeInstructions;
            switch (mode)
            {
                case AiReviewMode.FormalizeStyle:
                    modeInstructions = "Mục tiêu: Nâng cấp văn phong sang ngôn ngữ hành chính – công vụ Việt Nam chuẩn mực, trang trọng theo Nghị định 30/2020/NĐ-CP.\n" +
                                       "- Thay thế từ ngữ khẩu ngữ, thân mật, mơ hồ bằng thuật ngữ hành chính chuẩn xác.\n" +
                                       "- Giữ nguyên số liệu, tên riêng, ngày tháng và ý nghĩa pháp lý.";
                    break;

                case AiReviewMode.ConciseRewrite:
                    modeInstructions = "Mục tiêu: Rà soát và đề xuất rút gọn các câu dài dòng, lặp ý, thừa từ để câu văn súc tích, rõ ràng, dễ hiểu hơn mà vẫn giữ đủ ý và trang trọng.";
                    break;

                default: // ComprehensiveProofread
                    modeInstructions = "Mục tiêu: Đóng vai công cụ rà soát thông minh (như Google Docs Proofread & Suggesting) cho văn bản hành chính Việt Nam theo Nghị định 30/2020/NĐ-CP.\n" +
                                       "Hãy kiểm tra toàn diện và đề xuất chỉnh sửa cho các lỗi sau:\n" +
                                       "1) Chính tả & dùng từ sai ngữ cảnh (ví dụ: dành/giành, sát/xát, bàng quan/bàng quang, sử lý/xử lý, tri thức/trí thức, ch/tr, s/x, l/n, hỏi/ngã...).\n" +
                                       "2) Ngữ pháp & diễn đạt (thiếu chủ/vị ngữ, dấu câu chưa hợp lý, câu tối nghĩa, lặp từ).\n" +
                                       "3) Văn phong công vụ (từ khẩu ngữ chưa trang trọng, cách xưng hô/đề nghị chuẩn văn bản nhà nước).\n" +
                                       "4) Quy tắc viết hoa theo Phụ lục II NĐ 30/2020 mà bộ kiểm tra tự động dễ sót.";
                    break;
            }

            // The shared rules require the exact-copy 'original' field that ReviewDocument's
            // IndexOf check relies on. The JSON keys requested here are the same ones
            // ParseSuggestionsFromModelOutput reads.
            return modeInstructions + "\n" +
                   "\n" +
                   "QUY TẮC BẮT BUỘC:\n" +
                   "- Trường 'original' PHẢI chép chính xác từng ký tự một cụm từ/câu có thật trong văn bản gốc (để phần mềm tô chọn và thay thế chính xác).\n" +
                   "- Chỉ đề xuất khi thực sự có lỗi hoặc cải thiện rõ rệt; không sửa lại những chỗ đã đúng.\n" +
                   "- Trả về DUY NHẤT một mảng JSON hợp lệ (không thêm giải thích ngoài JSON):\n" +
                   "[{\"original\":\"...\",\"suggested\":\"...\",\"reason\":\"giải thích ngắn gọn dễ hiểu\",\"category\":\"Chính tả|Ngữ pháp|Văn phong|Viết hoa\"}]\n" +
                   "- Nếu đoạn văn đã chuẩn, trả về [].\n" +
                   "\n" +
                   "VĂN BẢN CẦN RÀ SOÁT:\n" + chunk;
        }

        // ================== KIỂM TRA NHẤT QUÁN THỂ THỨC & NỘI DUNG ==================

        /// <summary>
        /// Kiểm tra sự khớp nhau giữa Số, Trích yếu, Nơi nhận, Chức danh người ký với nội dung văn bản.
        /// </summary>
        public static List<AiSuggestion> CheckDocumentConsistency(string fullText, AddInConfig config)
        {
            // Sends the whole text in one request, with no length cap when called directly.
            // Results are not matched against the text, so items with an empty original but
            // category "Nhất quán" survive here.
            ValidateAiConfig(fullText, config);

            string prompt = "Bạn là Chánh văn phòng kiểm tra tính nhất quán thể thức & nội dung văn bản hành chính theo Nghị định 30/2020/NĐ-CP.\n" +
                            "Hãy đối chiếu toàn văn bản và kiểm tra:\n" +
                            "1) Số/ký hiệu, Tên loại văn bản và Trích yếu có khớp nhau không?\n" +
                            "2) Kính gửi, Nơi nhận và các đơn vị/cá nhân được giao nhiệm vụ trong nội dung có đồng bộ không?\n" +
                            "3) Chức danh người ký (TM., KT., TL., Thủ trưởng) có phù hợp với nội dung thẩm quyền không?\n" +
                            "4) Mâu thuẫn về ngày tháng, số liệu hoặc điều khoản tham chiếu chéo.\n" +
                            "Trả về DUY NHẤT một mảng JSON hợp lệ (nếu không có mâu thuẫn trả về []):\n" +
                            "[{\"original\":\"cụm chữ gốc cần sửa nếu có\",\"suggested\":\"đề xuất sửa\",\"reason\":\"mô tả mâu thuẫn\",\"category\":\"Nhất quán\"}]\n" +
                            "\n" +
                            "TOÀN VĂN BẢN:\n" + fullText;

            string raw = ExecutePrompt(prompt, config);
            return ParseSuggestionsFromModelOutput(raw);
        }

        // ================== SOẠN THẢO TỪ FORM MẪU (Auto-draft) ==================

        /// <summary>
        /// Tự động soạn thảo nội dung văn bản dựa trên khung mẫu và yêu cầu ngắn gọn của người dùng.
        /// </summary>
        public static AiDraftResult DraftAdministrativeDocument(TemplateKind kind, string briefRequest, AgencyProfile profile, AddInConfig config)
        {
            // The brief request is the text that must be non-blank. A null profile falls back to
            // generic agency and signer wording.
            ValidateAiConfig(briefRequest, config);

            string typeName = DocumentTemplates.GetTemplateDisplayName(kind);
            string agency = profile != null ? profile.IssuingAgency : "Cơ quan ban hành";
            string signerTitle = profile != null ? profile.SignerTitle : "Thủ trưởng cơ quan";

            // The requested object keys (summary, recipientOrBasis, bodyParagraphs) match those
            // read by ParseDraftFromModelOutput.
            string prompt = "Bạn là chuyên viên văn thư soạn thảo văn bản hành chính Việt Nam chuẩn Nghị định 30/2020/NĐ-CP.\n" +
                            $"Loại văn bản cần soạn: {typeName}\n" +
                            $"Cơ quan ban hành: {agency}\n" +
                            $"Chức danh ký: {signerTitle}\n" +
                            $"Yêu cầu nội dung tóm tắt của người dùng: {briefRequest}\n\n" +
                            "Hãy soạn thảo phần nội dung chuẩn mực, trang trọng, đúng văn phong công vụ và trả về DUY NHẤT một JSON object hợp lệ với cấu trúc:\n" +
                            "{\n  \"summary\": \"Trích yếu ngắn gọn (nếu là Công văn bắt đầu bằng 'V/v ...', loại khác bắt đầu bằng 'Về việc ...')\",\n  \"recipientOrBasis\": \"Dòng 'Kính gửi: ...' (nếu Công văn/Tờ trình) hoặc các 'Căn cứ ...;' (nếu Quyết định)\",\n  \"bodyParagraphs\": [\"Đoạn 1...\", \"Đoạn 2...\", \"Đoạn 3...\"]\n}\n" +
                            "Lưu ý: Chỉ trả về JSON object, không thêm markdown hay giải thích ngoài JSON.";

            string raw = ExecutePrompt(prompt, config);
            return ParseDraftFromModelOutput(raw);
        }

        // ================== VALIDATION CHUNG ==================
        private static void ValidateAiConfig(string text, AddInConfig config)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new InvalidOperationException("Không có nội dung đầu vào để AI xử lý.");

            if (config == null)
                throw new InvalidOperationException("Thiếu cấu hình AI.");

            // An OpenAI-compatible endpoint whose URL contains "localhost" anywhere, in any case,
            // counts as local and needs no key. Gemini always needs one.
            bool isLocalEndpoint = config.AiProviderType == AiProvider.OpenAiCompatible &&
                                  !string.IsNullOrWhiteSpace(config.AiEndpointUrl) &&
                                  config.AiEndpointUrl.IndexOf("localhost", StringComparison.OrdinalIgnoreCase) >= 0;

            if (string.IsNullOrWhiteSpace(config.AiApiKey) && !isLocalEndpoint)
                throw new InvalidOperationException("Chưa cấu hình API Key. Vui lòng mở Cài đặt → Cấu hình AI để nhập khóa API.");
        }

        // ================== THỰC THI LỆNH ĐƯỢC CHỌN ==================
        private static string ExecutePrompt(string prompt, AddInConfig config)
        {
            // Any provider value other than GoogleGemini, including unknown ones, goes to the
            // OpenAI-compatible path.
            switch (config.AiProviderType)
            {
                case AiProvider.GoogleGemini:
                    return CallGemini(prompt, config);
                case AiProvider.OpenAiCompatible:
                default:
                    return CallOpenAiCompatible(prompt, config);
            }
        }

        public static string ResolveGeminiEndpointUrl(string model, string customEndpointUrl, bool useVertexExpress)
        {
            // A custom URL wins, with each "{model}" placeholder replaced by the model name.
            // Otherwise the flag picks the Vertex AI Express host or the Google AI Studio host; a
            // blank model uses the default model name.
            string safeModel = string.IsNullOrWhiteSpace(model) ? "gemini-3.5-flash-lite" : model.Trim();
            if (!string.IsNullOrWhiteSpace(customEndpointUrl))
                return customEndpointUrl.Trim().Replace("{model}", safeModel);

            if (useVertexExpress)
                return $"https://aiplatform.googleapis.com/v1/publishers/google/models/{safeModel}:generateContent";
            return $"https://generativelanguage.googleapis.com/v1beta/models/{safeModel}:generateContent";
        }

        public static bool IsAqFormatKey(string apiKey)
        {
            // True for keys beginning "AQ." in any case, ignoring surrounding whitespace.
            // CallGemini uses it to decide whether to retry through Vertex AI Express.
            return !string.IsNullOrWhiteSpace(apiKey) &&
                   apiKey.Trim().StartsWith("AQ.", StringComparison.OrdinalIgnoreCase);
        }

        public static string TestAiConnection(AddInConfig config)
        {
            // "test" satisfies the text check, so only the config is validated. Any non-blank
            // reply counts as success; the reply is not parsed.
            ValidateAiConfig("test", config);
            var prompt = "Chỉ trả về đúng JSON: [{\"original\":\"a\",\"suggested\":\"b\",\"reason\":\"OK\",\"category\":\"Ngữ cảnh\"}]";
            var raw = ExecutePrompt(prompt, config);
            if (string.IsNullOrWhiteSpace(raw)) throw new InvalidOperationException("Máy chủ AI không phản hồi nội dung.");
            return "Kết nối AI thành công!";
        }

        private static string CallGemini(string prompt, AddInConfig config)
        {
            // The first attempt always goes to the custom URL if one is set, otherwise to the AI
            // Studio host, with the trimmed key.
            var model = string.IsNullOrWhiteSpace(config.AiModelName) ? "gemini-3.5-flash-lite" : config.AiModelName.Trim();
            var key = (config.AiApiKey ?? "").Trim();
            var hasCustomEndpoint = !string.IsNullOrWhiteSpace(config.AiEndpointUrl);
            bool aqKey = IsAqFormatKey(key);

            // response_mime_type asks Gemini to reply with JSON text, and the low temperature
            // keeps answers close to the prompt's format.
            var payload = new
            {
                contents = new[] { new { parts = new[] { new { text = prompt } } } },
                generationConfig = new { temperature = 0.25, response_mime_type = "application/json" }
            };

            var endpoint = ResolveGeminiEndpointUrl(model, config.AiEndpointUrl, false);
            string resp;
            try
            {
                resp = PostGoogleJson(endpoint, payload, key);
            }
            catch (InvalidOperationException ex)
            {
                // Detected from the message PostJson builds, which holds the WebException text
                // plus the response body. A "(404)" in the status text or "NOT_FOUND" in the body
                // both match.
                bool is404ModelNotFound = ex.Message.IndexOf("(404)", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                          ex.Message.IndexOf("NOT_FOUND", StringComparison.OrdinalIgnoreCase) >= 0;

                // Retries once with the default model when the configured one is not found. If the
                // default model itself is missing, or the retry fails, the exception propagates.
                if (is404ModelNotFound && !string.Equals(model, "gemini-3.5-flash-lite", StringComparison.OrdinalIgnoreCase))
                {
                    var fallbackEndpoint = ResolveGeminiEndpointUrl("gemini-3.5-flash-lite", config.AiEndpointUrl, false);
                    resp = PostGoogleJson(fallbackEndpoint, payload, key);
                }
                else if (!hasCustomEndpoint && aqKey && !is404ModelNotFound)
                {
                    try
                    {
                        var vertexEndpoint = ResolveGeminiEndpointUrl(model, null, true);
                        resp = PostGoogleJson(vertexEndpoint, payload, key);
                    }
                    catch (InvalidOperationException ex2)
                    {
                        throw new InvalidOperationException($"Đã thử cả Google AI Studio và Vertex AI Express nhưng đều không kết nối được.\n1) Google AI Studio: {ex.Message}\n2) Vertex AI Express: {ex2.Message}");
                    }
                }
                else
                {
                    // A bare throw rethrows the original exception with its stack intact.
                    throw;
                }
            }

            // Walks candidates[0].content.parts[0].text, accepting arrays as either ArrayList or
            // object[]. Any missing step returns "[]", which the suggestion parser treats as no
            // suggestions and the draft parser as an empty draft. Only the first part's text is
            // used.
            var jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var dict = jss.Deserialize<Dictionary<string, object>>(resp);
            if (dict == null || !dict.ContainsKey("candidates")) return "[]";

            var cand = dict["candidates"] as ArrayList;
            var candArr = dict["candidates"] as object[];
            object first = cand != null && cand.Count > 0 ? cand[0] : (candArr != null && candArr.Length > 0 ? candArr[0] : null);
            var candDict = first as Dictionary<string, object>;
            if (candDict == null || !candDict.ContainsKey("content")) return "[]";

            var content = candDict["content"] as Dictionary<string, object>;
            if (content == null || !content.ContainsKey("parts")) return "[]";

            var parts = content["parts"] as ArrayList;
            var partsArr = content["parts"] as object[];
            object firstPart = parts != null && parts.Count > 0 ? parts[0] : (partsArr != null && partsArr.Length > 0 ? partsArr[0] : null);
            var partDict = firstPart as Dictionary<string, object>;
            if (partDict == null || !partDict.ContainsKey("text")) return "[]";

            return partDict["text"] as string ?? "[]";
        }

        private static string PostGoogleJson(string url, object payloadObj, string apiKey)
        {
            // When the URL already carries a key= query parameter, no key header is sent.
            // Otherwise the key goes in the x-goog-api-key header, which PostJson omits if the key
            // is empty.
            if (url.IndexOf("key=", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return PostJson(url, payloadObj);
            }
            else
            {
                return PostJson(url, payloadObj, null, apiKey);
            }
        }

        private static string CallOpenAiCompatible(string prompt, AddInConfig config)
        {
            // Falls back to the public OpenAI chat endpoint and a default model. The Bearer header
            // is added only for a non-blank key, which lets local servers run without one.
            var url = string.IsNullOrWhiteSpace(config.AiEndpointUrl) ? "https://api.openai.com/v1/chat/completions" : config.AiEndpointUrl.Trim();
            var model = string.IsNullOrWhiteSpace(config.AiModelName) ? "gpt-4o-mini" : config.AiModelName.Trim();

            // Anonymous-type property names become the JSON field names (model, temperature,
            // messages, role, content) that the chat API expects.
            var payload = new
            {
                model,
                temperature = 0.25,
                messages = new[] {
                    new { role = "system", content = "Trả lời duy nhất bằng JSON hợp lệ." },
                    new { role = "user",   content = prompt }
                }
            };

            var authHeader = !string.IsNullOrWhiteSpace(config.AiApiKey) ? "Bearer " + config.AiApiKey.Trim() : null;
            var resp = PostJson(url, payload, authHeader);

            var jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var dict = jss.Deserialize<Dictionary<string, object>>(resp);
            if (dict == null || !dict.ContainsKey("choices")) return "[]";

            // Reads choices[0].message.content with the same ArrayList/object[] handling and "[]"
            // fallbacks as the Gemini path.
            var choices = dict["choices"] as ArrayList;
            var chArr = dict["choices"] as object[];
            object first = choices != null && choices.Count > 0 ? choices[0] : (chArr != null && chArr.Length > 0 ? chArr[0] : null);
            var choice = first as Dictionary<string, object>;
            if (choice == null || !choice.ContainsKey("message")) return "[]";

            var message = choice["message"] as Dictionary<string, object>;
            if (message == null || !message.ContainsKey("content")) return "[]";

            return message["content"] as string ?? "[]";
        }

        private static string PostJson(string url, object payloadObj, string authorizationHeader = null, string googApiKeyHeader = null)
        {
            // ContentLength is set from the UTF-8 byte count, not the character count, because
            // Vietnamese diacritics take several bytes each. Connect and read timeouts are 45
            // seconds each.
            var jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var json = jss.Serialize(payloadObj);
            var bytes = Encoding.UTF8.GetBytes(json);

            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/json; charset=utf-8";
            req.Timeout = 45000;
            req.ReadWriteTimeout = 45000;
            req.ContentLength = bytes.Length;

            if (!string.IsNullOrEmpty(authorizationHeader)) req.Headers["Authorization"] = authorizationHeader;
            if (!string.IsNullOrEmpty(googApiKeyHeader)) req.Headers["x-goog-api-key"] = googApiKeyHeader;

            // The body must be fully written and the stream closed before GetResponse sends the
            // request.
            using (var reqStream = req.GetRequestStream()) { reqStream.Write(bytes, 0, bytes.Length); }

            try
            {
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Error statuses surface as WebException. The error body is read and appended so
                // callers such as CallGemini can search it for "(404)" or "NOT_FOUND". Everything
                // is rethrown as InvalidOperationException.
                string errBody = "";
                if (ex.Response != null)
                    using (var sr = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8)) errBody = sr.ReadToEnd();
                throw new InvalidOperationException("Lỗi kết nối AI API: " + ex.Message + (string.IsNullOrEmpty(errBody) ? "" : "\n" + errBody));
            }
        }

        public static List<AiSuggestion> ParseSuggestionsFromModelOutput(string rawText)
        {
            var result = new List<AiSuggestion>();
            if (string.IsNullOrWhiteSpace(rawText)) return result;

            string cleaned = rawText.Trim();
            // Models may wrap the JSON in prose or code fences; only the text from the first '['
            // to the last ']' is parsed. Output with no such pair, or that does not parse, yields an
            // empty list.
            int startIdx = cleaned.IndexOf('[');
            int endIdx = cleaned.LastIndexOf(']');
            if (startIdx < 0 || endIdx <= startIdx) return result;

            cleaned = cleaned.Substring(startIdx, endIdx - startIdx + 1);
            var jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            object[] items;
            try { items = jss.Deserialize<object[]>(cleaned); }
            catch (ArgumentException) { return result; }
            catch (InvalidOperationException) { return result; }
            if (items == null) return result;

            // Keeps an item only if it has a reason. It also needs a non-blank original, unless
            // its category is "Nhất quán". Items whose original equals suggested exactly are
            // dropped. For example, {"original":"sử lý","suggested":"xử lý","reason":"r"} is kept
            // with the default category.
            foreach (var item in items)
            {
                // Array elements that are not JSON objects, such as bare strings or numbers, are
                // skipped.
                var dict = item as Dictionary<string, object>;
                if (dict == null) continue;

                var original = GetString(dict, "original");
                var suggested = GetString(dict, "suggested");
                var reason = GetString(dict, "reason");
                var category = GetString(dict, "category");

                if (string.IsNullOrWhiteSpace(reason)) continue;
                if (string.IsNullOrWhiteSpace(original) && !string.Equals(category, "Nhất quán", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.IsNullOrWhiteSpace(original) && string.Equals(original, suggested, StringComparison.Ordinal)) continue;

                result.Add(new AiSuggestion
                {
                    Original = original,
                    Suggested = suggested,
                    Reason = reason,
                    Category = string.IsNullOrEmpty(category) ? "Ngữ cảnh" : category
                });
            }
            return result;
        }

        /// <summary>
        /// Parse kết quả drafting thành AiDraftResult.
        /// </summary>
        public static AiDraftResult ParseDraftFromModelOutput(string rawText)
        {
            // Works like the suggestion parser, but takes the text from the first '{' to the last
            // '}'. Blank input, or input with no braces, gives an empty AiDraftResult.
            var result = new AiDraftResult();
            if (string.IsNullOrWhiteSpace(rawText)) return result;

            string cleaned = rawText.Trim();
            int startIdx = cleaned.IndexOf('{');
            int endIdx = cleaned.LastIndexOf('}');
            if (startIdx < 0 || endIdx <= startIdx) return result;

            cleaned = cleaned.Substring(startIdx, endIdx - startIdx + 1);
            var jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var dict = jss.Deserialize<Dictionary<string, object>>(cleaned);
            if (dict == null) return result;

            result.Summary = GetString(dict, "summary");
            result.RecipientOrBasis = GetString(dict, "recipientOrBasis");

            object paras;
            // The string check is needed because a string is itself enumerable (as characters).
            // Each string element is trimmed; blank and non-string elements are dropped.
            if (dict.TryGetValue("bodyParagraphs", out paras) && paras is IEnumerable && !(paras is string))
            {
                foreach (var p in (IEnumerable)paras)
                {
                    var s = p as string;
                    if (!string.IsNullOrWhiteSpace(s)) result.BodyParagraphs.Add(s.Trim());
                }
            }
            return result;
        }

        private static string GetString(Dictionary<string, object> d, string key)
        {
            object v;
            // A missing key, a null, or a non-string value such as a number gives "", so callers
            // never receive null.
            return d.TryGetValue(key, out v) ? (v as string ?? "") : "";
        }
    }
}

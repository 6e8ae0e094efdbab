/*
 * Runs AiReviewerService and AutoUpdateService end to end against local AiServer and UpdateServer
 * instances, each started inside a test and stopped in a finally block so that a failed assertion
 * still shuts it down. Review and draft results are passed to WordFormatterEngine on a
 * WordStub.Application document to check that highlighting, comments, replacement and template
 * filling reach the text. SettingsForm and UpdateNotificationForm are driven through their private
 * fields and methods by reflection. Chunk splitting, reply parsing and version comparison are
 * tested directly. The update manifest URL reaches the form through an environment variable that
 * is cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AiStub;
using UpdateStub;
using WordPRIRENIA0AddIn;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    /// <summary>
    /// Sharing the "AppData" collection with AddInConfigTests keeps the settings written by
    /// SettingsForm_Save_IsReadBackByLoad from racing with the save and load there.
    /// </summary>
    [Collection("AppData")]
    public class AiAndUpdateTests
    {
        /// <summary>
        /// The config carries no API key; ModelReplies_BothShapesAndLooseJsonAreParsed shows that
        /// this is accepted for this server's endpoint but refused for a bare IP address.
        /// </summary>
        private static AddInConfig LocalAi(AiServer server)
        {
            return new AddInConfig { AiProviderType = AiProvider.OpenAiCompatible, AiEndpointUrl = server.BaseUrl + "v1/chat/completions", AiModelName = "qwen2.5:7b" };
        }

        [Fact]
        public void Review_ThroughStandIn_PointsAtWordsOfTheText_AndApplyingOneChangesTheDocument()
        {
            dynamic app = new WordStub.Application();
            dynamic doc = app.Documents.Add();
            doc.Content.Text = "Ủy ban nhân dân tỉnh yêu cầu các sở sử lý dứt điểm hồ sơ tồn đọng. báo cáo gửi về Sở Nội vụ .";
            var server = new AiServer();
            try
            {
                bool isSelection;
                // Each suggestion's Original is later checked as a substring of exactly the text
                // returned here.
                string text = WordFormatterEngine.GetSelectedOrBodyText(app, out isSelection);
                List<AiSuggestion> list = AiReviewerService.ReviewDocument(text, AiReviewMode.ComprehensiveProofread, LocalAi(server), null);
                Assert.All(list, s => Assert.Contains(s.Original, text));
                // The expected Originals carry neighbouring characters, such as "đọng. báo" for a
                // capital after a full stop and "vụ ." for dropping the space before one, rather
                // than only the changed word.
                Assert.Contains(list, s => s.Original == "đọng. báo" && s.Suggested == "đọng. Báo");
                Assert.Contains(list, s => s.Original == "vụ ." && s.Suggested == "vụ.");
                // Highlighting marks each suggestion's words and comments on them.
                Assert.Equal(list.Count, WordFormatterEngine.HighlightAiSuggestionsInWord(app, list));
                // Single fails if highlighting made no comment anchored on "sử lý" or made more
                // than one.
                dynamic comment = ((System.Collections.IEnumerable)doc.Comments).Cast<dynamic>().Single(c => (string)c.Scope.Text == "sử lý");
                Assert.Equal(7, (int)comment.Scope.HighlightColorIndex);
                Assert.Contains("xử lý", (string)comment.Range.Text);
                AiSuggestion fix = list.Single(s => s.Original == "sử lý");
                // The true return value and the changed sentence in Content.Text together show
                // that the replacement landed in the document.
                Assert.True(WordFormatterEngine.ReplaceTextInDocument(app, fix.Original, fix.Suggested));
                Assert.Contains("các sở xử lý dứt điểm", (string)doc.Content.Text);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void Draft_ThroughStandIn_FillsANewDocument()
        {
            var server = new AiServer();
            try
            {
                AddInConfig cfg = LocalAi(server);
                cfg.Profiles.Add(new AgencyProfile { ProfileName = "Sở", IssuingAgency = "SỞ NỘI VỤ", AgencyShortCode = "SNV", SignerTitle = "GIÁM ĐỐC" });
                AiDraftResult draft = AiReviewerService.DraftAdministrativeDocument(TemplateKind.CongVan,
                    "Đôn đốc nộp báo cáo cải cách hành chính quý III gửi các phòng chuyên môn. Hạn nộp trước ngày 15/9", cfg.GetActiveProfile(), cfg);
                // The expected values show the request's first sentence becoming a "V/v" subject
                // with a lower-case first letter, and the recipients phrase becoming a "Kính gửi:"
                // line ending in a full stop.
                Assert.Equal("V/v đôn đốc nộp báo cáo cải cách hành chính quý III gửi các phòng chuyên môn", draft.Summary);
                Assert.Equal("Kính gửi: Các phòng chuyên môn.", draft.RecipientOrBasis);

                dynamic app = new WordStub.Application();
                dynamic doc = app.Documents.Add();
                WordFormatterEngine.InsertFullTemplateWithContent(app, TemplateKind.CongVan, cfg, draft.Summary, draft.RecipientOrBasis, draft.BodyParagraphs);
                string filled = doc.Content.Text;
                Assert.Contains(draft.Summary, filled);
                Assert.Contains("Kính gửi: Các phòng chuyên môn.", filled);
                // The request ended without a full stop, so this checks that the drafted body
                // paragraph gained one before being written into the template.
                Assert.Contains("Hạn nộp trước ngày 15/9.", filled);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void SettingsForm_Save_IsReadBackByLoad()
        {
            using (var form = new SettingsForm(new AddInConfig(), 3))
            {
                // GetField gives null for a renamed field, so any rename of these private controls
                // makes this test fail with a NullReferenceException rather than an assertion.
                Func<string, object> field = n => typeof(SettingsForm).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                ((NumericUpDown)field("_numLeft")).Value = 32.5m;
                ((NumericUpDown)field("_numIndent")).Value = 1.0m;
                ((ComboBox)field("_cmbToneStyle")).SelectedIndex = 1;
                ((TextBox)field("_txtIssuingAgency")).Text = "UBND XÃ AN BÌNH";
                ((ComboBox)field("_cmbAiProvider")).SelectedIndex = 1;
                ((TextBox)field("_txtAiEndpoint")).Text = "http://localhost:11434/v1/chat/completions";
                ((TextBox)field("_txtAiKey")).Text = "khoa-thu";
                // OnSaveClick is called directly with a null sender, so the handler must not
                // depend on the sender.
                typeof(SettingsForm).GetMethod("OnSaveClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            AddInConfig back = AddInConfig.Load();
            // The assertions pin the mapping: 32.5m comes back as 32.5f, tone index 1 is
            // ToneStyle.Modern and provider index 1 is OpenAiCompatible.
            Assert.Equal(32.5f, back.MarginLeftMm);
            Assert.Equal(1.0f, back.FirstLineIndentCm);
            Assert.Equal(ToneStyle.Modern, back.PreferredToneStyle);
            Assert.Equal("UBND XÃ AN BÌNH", back.GetActiveProfile().IssuingAgency);
            Assert.Equal(AiProvider.OpenAiCompatible, back.AiProviderType);
            Assert.Equal("http://localhost:11434/v1/chat/completions", back.AiEndpointUrl);
            Assert.Equal("khoa-thu", back.AiApiKey);
        }

        [Fact]
        public void SplitTextIntoChunks_GroupsLinesAndCutsLongOnes()
        {
            // Input made only of whitespace gives no chunks at all, not one empty chunk.
            Assert.Empty(AiReviewerService.SplitTextIntoChunks("  \n ", 4500));
            string line = new string('a', 300);
            // Trace: two 300-character lines joined with Environment.NewLine fit under 700, but
            // adding the third would pass 700, so the third line starts a second chunk.
            List<string> chunks = AiReviewerService.SplitTextIntoChunks(line + "\n" + line + "\n" + line, 700);
            Assert.Equal(2, chunks.Count);
            Assert.Equal(line + Environment.NewLine + line, chunks[0]);
            // A 1200-character line is cut into pieces of 500, 500 and 200 even though the limit
            // passed is 10, so an over-long line is cut at 500 here and not at the limit.
            Assert.Equal(new[] { 500, 500, 200 }, AiReviewerService.SplitTextIntoChunks(new string('b', 1200), 10).Select(c => c.Length));
        }

        [Fact]
        public void ModelReplies_BothShapesAndLooseJsonAreParsed()
        {
            var server = new AiServer();
            try
            {
                // The endpoint keeps the {model} placeholder, and the single suggestion shows that
                // a reply in Gemini's shape is parsed like an OpenAI-style one.
                var gemini = new AddInConfig { AiProviderType = AiProvider.GoogleGemini, AiApiKey = "khoa-thu", AiEndpointUrl = server.BaseUrl + "v1beta/models/{model}:generateContent" };
                Assert.Equal("xử lý", AiReviewerService.ReviewDocument("Đề nghị sử lý ngay.", AiReviewMode.FormalizeStyle, gemini, null).Single().Suggested);
                // A key may be left out only for an endpoint named "localhost".
                var ip = new AddInConfig { AiProviderType = AiProvider.OpenAiCompatible, AiEndpointUrl = "http://127.0.0.1:1/v1/chat/completions" };
                Assert.Throws<InvalidOperationException>(() => AiReviewerService.TestAiConnection(ip));
                Assert.Equal("Kết nối AI thành công!", AiReviewerService.TestAiConnection(LocalAi(server)));
            }
            finally { server.Stop(); }

            // Of the four entries, those kept are "a" and the empty one that has a reason; "c"
            // without a reason and "e", whose suggestion equals its original, are dropped, and a
            // missing category becomes "Ngữ cảnh".
            List<AiSuggestion> parsed = AiReviewerService.ParseSuggestionsFromModelOutput("```json\n[" +
                "{\"original\":\"a\",\"suggested\":\"b\",\"reason\":\"r\"}," +
                "{\"original\":\"c\",\"suggested\":\"d\"}," +
                "{\"original\":\"e\",\"suggested\":\"e\",\"reason\":\"r\"}," +
                "{\"original\":\"\",\"suggested\":\"\",\"reason\":\"Số hiệu lệch\",\"category\":\"Nhất quán\"}]\n```");
            Assert.Equal(new[] { "a", "" }, parsed.Select(s => s.Original));
            Assert.Equal("Ngữ cảnh", parsed[0].Category);
            Assert.Empty(AiReviewerService.ParseSuggestionsFromModelOutput("Không có lỗi."));
            // A stray bracket after the array makes the whole reply yield nothing rather than the
            // single "a" entry.
            Assert.Empty(AiReviewerService.ParseSuggestionsFromModelOutput("[{\"original\":\"a\"}] Xem thêm [1]"));
            // The JSON object is found inside surrounding prose, and the blank body paragraph is
            // dropped.
            AiDraftResult draft = AiReviewerService.ParseDraftFromModelOutput("Đây là bản nháp: {\"summary\":\"V/v x\",\"bodyParagraphs\":[\"Một\",\" \",\"Hai\"]} xong");
            Assert.Equal("V/v x", draft.Summary);
            Assert.Equal(new[] { "Một", "Hai" }, draft.BodyParagraphs);
        }

        /// <summary>The stand-in plus two answers a model may give: the same text in other case, and text not in the chunk.</summary>
        private class LooseAiServer : AiServer
        {
            /// <summary>
            /// The first extra entry matches the chunk text "Đề nghị" only when case is ignored;
            /// the second matches nothing in the chunk.
            /// </summary>
            public override List<Dictionary<string, object>> ReviewChunk(string chunk)
            {
                var list = base.ReviewChunk(chunk);
                list.Add(new Dictionary<string, object> { { "original", "ĐỀ NGHỊ" }, { "suggested", "Kính đề nghị" }, { "reason", "Văn phong" } });
                list.Add(new Dictionary<string, object> { { "original", "không có trong đoạn" }, { "suggested", "x" }, { "reason", "bịa" } });
                return list;
            }
        }

        [Fact]
        public void Review_DropsTextNotInChunkAndMergesRepeatsAcrossChunks()
        {
            // Two copies of this part give two chunks, as the progress list shows, and each chunk
            // holds the same sentence, so "sử lý" comes back from both.
            string part = new string('x', 4400) + "\n" + "Đề nghị sử lý hồ sơ.";
            var server = new LooseAiServer();
            try
            {
                var progress = new List<int>();
                List<AiSuggestion> list = AiReviewerService.ReviewDocument(part + "\n" + part, AiReviewMode.ComprehensiveProofread, LocalAi(server), (i, n) => progress.Add(n));
                Assert.Equal(new[] { 2, 2 }, progress);
                // "sử lý" appears once although both chunks returned it, "ĐỀ NGHỊ" is kept despite
                // its case, and the invented phrase is dropped.
                Assert.Equal(new[] { "sử lý", "ĐỀ NGHỊ" }, list.Select(s => s.Original));
            }
            finally { server.Stop(); }
        }
    
        /// <summary>
        /// The form reads the manifest URL from the environment variable and runs the check in its
        /// constructor; whether the update button ends up enabled is the result. The variable is
        /// cleared in finally so that later tests don't see this server.
        /// </summary>
        private static bool UpdateOffered(string serverVersion, string package)
        {
            var server = new UpdateServer(serverVersion, package);
            Environment.SetEnvironmentVariable("WORDPRIRENIA0_UPDATE_MANIFEST_URL", server.ManifestUrl);
            try
            {
                // btnCheckUpdate: the form runs the check when it is built without a manifest.
                using (var form = new UpdateNotificationForm(null))
                    return ((Button)typeof(UpdateNotificationForm).GetField("_btnUpdateNow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Enabled;
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORDPRIRENIA0_UPDATE_MANIFEST_URL", null);
                server.Stop();
            }
        }

        [Fact]
        public void UpdateCheck_OffersANewerVersionButNotAnEqualOne()
        {
            string package = Path.GetTempFileName();
            // The 20000 identical characters give a download that is not an installer.
            File.WriteAllText(package, new string('u', 20000));
            Version current = Version.Parse(AutoUpdateService.GetCurrentVersion());
            // A version one minor step above the current one is offered, while the same version is
            // not.
            Assert.True(UpdateOffered(new Version(current.Major, current.Minor + 1, 0).ToString(), package));
            Assert.False(UpdateOffered(current.ToString(), package));

            // The package is fetched from the stand-in and its SHA-256 checked; a package that is no installer stops there.
            var server = new UpdateServer("99.0", package);
            try
            {
                // Passing null as the current version still gives a manifest whose package can be
                // downloaded and staged.
                UpdateManifestInfo info = AutoUpdateService.ParseManifestJson(new System.Net.WebClient().DownloadString(server.ManifestUrl), null);
                string staged, err;
                bool hot;
                // The download and the SHA-256 check pass, and staging then refuses the file with
                // an error saying it is not an installer.
                Assert.False(AutoUpdateService.DownloadAndStageUpdate(info, out staged, out hot, out err));
                Assert.Contains("không phải bộ cài", err);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void Versions_CompareByNumberAndManifestsAreRead()
        {
            Assert.True(AutoUpdateService.CompareVersions("v4.10.0", "4.9.9") > 0);
            Assert.Equal(0, AutoUpdateService.CompareVersions("4.1.0-beta", "4.1"));
            Assert.True(AutoUpdateService.CompareVersions("4.1.0.1", "4.1") > 0);

            // An "ok" of false blocks the update even when the listed version is newer, and a
            // reply that isn't JSON gives no update.
            Assert.False(AutoUpdateService.ParseManifestJson("{\"ok\":false,\"latestVersion\":\"9.0\"}", "4.1").IsUpdateAvailable);
            Assert.False(AutoUpdateService.ParseManifestJson("<html>404</html>", "4.1").IsUpdateAvailable);
            // A bare "version" key is accepted, and a manifest without downloadUrl falls back to
            // DefaultGithubSetupUrl.
            UpdateManifestInfo plain = AutoUpdateService.ParseManifestJson("{\"version\":\"9.0\"}", "4.1");
            Assert.True(plain.IsUpdateAvailable);
            Assert.Equal(AutoUpdateService.DefaultGithubSetupUrl, plain.DownloadUrl);
            // A Google Drive file view link is rewritten into the direct-download form, keeping
            // the same file id.
            Assert.Equal("https://drive.google.com/uc?export=download&id=AB_c-1",
                AutoUpdateService.ParseManifestJson("{\"latestVersion\":\"9.0\",\"downloadUrl\":\"https://drive.google.com/file/d/AB_c-1/view\"}", "4.1").DownloadUrl);
        }
    }
}

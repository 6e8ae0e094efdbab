using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// The add-in's settings, kept as JSON under %APPDATA%\WordPRIRENIA0AddIn\. Defaults follow
    /// Nghị định 30/2020/NĐ-CP. The AI key is stored encrypted with DPAPI for the current user.
    /// </summary>
    public class AddInConfig
    {
        public float MarginTopMm { get; set; }
        public float MarginBottomMm { get; set; }
        public float MarginLeftMm { get; set; }
        public float MarginRightMm { get; set; }
        public float BodyFontSizePt { get; set; }
        public float PageNumberFontSizePt { get; set; }
        public float LineSpacingMultiple { get; set; }
        public float SpaceBeforePt { get; set; }
        public float SpaceAfterPt { get; set; }
        public float FirstLineIndentCm { get; set; }
        public DocumentStandardType ActiveStandard { get; set; }
        public ToneStyle PreferredToneStyle { get; set; }
        public List<AgencyProfile> Profiles { get; set; }
        public string ActiveProfileName { get; set; }
        public AiProvider AiProviderType { get; set; }
        public string AiEndpointUrl { get; set; }
        public string AiModelName { get; set; }

        // The key lives only in memory; the file holds ProtectedAiApiKey.
        [ScriptIgnore]
        public string AiApiKey { get; set; }
        public string ProtectedAiApiKey { get; set; }

        /// <summary>
        /// JavaScriptSerializer builds through this constructor, so any property missing from the
        /// file keeps these defaults.
        /// </summary>
        public AddInConfig()
        {
            MarginTopMm = 20f;
            MarginBottomMm = 20f;
            MarginLeftMm = 30f;
            MarginRightMm = 15f;
            BodyFontSizePt = 14f;
            PageNumberFontSizePt = 13f;
            LineSpacingMultiple = 1.0f;
            SpaceBeforePt = 6f;
            SpaceAfterPt = 6f;
            FirstLineIndentCm = 1.27f;
            ActiveStandard = DocumentStandardType.PRIRENIA0_HanhChinh;
            PreferredToneStyle = ToneStyle.Classic;
            Profiles = new List<AgencyProfile>();
            AiProviderType = AiProvider.GoogleGemini;
            AiModelName = "gemini-3.5-flash-lite";
        }

        private static string GetConfigPath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn");
            // The folder is created on every lookup, so a first Save succeeds on a fresh profile.
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            return Path.Combine(folder, "config.json");
        }

        /// <summary>
        /// Never returns null: a missing or unreadable file gives the defaults.
        /// </summary>
        public static AddInConfig Load()
        {
            AddInConfig cfg = null;
            try
            {
                string path = GetConfigPath();
                if (File.Exists(path))
                {
                    // Any read or parse error is swallowed and gives the defaults. The bad file
                    // stays on disk until the next Save overwrites it.
                    cfg = new JavaScriptSerializer().Deserialize<AddInConfig>(File.ReadAllText(path, Encoding.UTF8));
                }
            }
            catch { cfg = null; }
            if (cfg == null) cfg = new AddInConfig();
            if (cfg.Profiles == null) cfg.Profiles = new List<AgencyProfile>();
            // Unprotect runs after the defaults are filled in. A key protected by another Windows
            // user or machine, or text that is not base64, yields null instead of throwing, so the
            // key must then be entered again.
            cfg.AiApiKey = Unprotect(cfg.ProtectedAiApiKey);
            return cfg;
        }

        public void Save()
        {
            try
            {
                // AiApiKey is [ScriptIgnore], so it reaches the file only through this protected
                // copy. An empty key writes null. Save never throws, and the caller is not told
                // whether the write succeeded.
                ProtectedAiApiKey = Protect(AiApiKey);
                File.WriteAllText(GetConfigPath(), new JavaScriptSerializer().Serialize(this), new UTF8Encoding(false));
            }
            catch { }
        }

        public static float Clamp(float value, float min, float max)
        {
            // NaN fails both comparisons and is returned unchanged. Example: Clamp(35, 10, 30)
            // gives 30.
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// The profile named by ActiveProfileName, else the first; never null.
        /// </summary>
        public AgencyProfile GetActiveProfile()
        {
            if (Profiles == null) Profiles = new List<AgencyProfile>();
            foreach (AgencyProfile p in Profiles)
            {
                // Names are matched case-insensitively and null entries are skipped. A null
                // ActiveProfileName matches only a profile whose name is also null.
                if (p != null && string.Equals(p.ProfileName, ActiveProfileName, StringComparison.OrdinalIgnoreCase)) return p;
            }
            if (Profiles.Count > 0 && Profiles[0] != null) return Profiles[0];
            AgencyProfile blank = new AgencyProfile { ProfileName = "Mặc định" };
            // The fallback profile is added to the list, so later calls and Save see it.
            Profiles.Add(blank);
            return blank;
        }

        /// <summary>
        /// Makes the profile the active one; the caller saves.
        /// </summary>
        public void ApplyProfile(AgencyProfile profile)
        {
            if (profile == null) return;
            if (Profiles == null) Profiles = new List<AgencyProfile>();
            if (!Profiles.Contains(profile)) Profiles.Add(profile);
            ActiveProfileName = profile.ProfileName;
        }

        /// <summary>
        /// Writes the unit's shared settings (format, standard, profiles, AI endpoint and model)
        /// without the API key.
        /// </summary>
        public void ExportSharedBundle(string path)
        {
            // MemberwiseClone is shallow, so the bundle shares the Profiles list with this
            // instance. Only the copy's key fields are nulled, so this instance keeps its own key.
            AddInConfig bundle = (AddInConfig)MemberwiseClone();
            bundle.AiApiKey = null;
            bundle.ProtectedAiApiKey = null;
            File.WriteAllText(path, new JavaScriptSerializer().Serialize(bundle), new UTF8Encoding(false));
        }

        /// <summary>
        /// Takes the shared settings from a bundle and saves; this machine's API key is kept.
        /// </summary>
        public void ImportSharedBundle(string path)
        {
            // A malformed file throws here, before any field is assigned, so a bad bundle leaves
            // the current settings untouched.
            AddInConfig b = new JavaScriptSerializer().Deserialize<AddInConfig>(File.ReadAllText(path, Encoding.UTF8));
            if (b == null) throw new InvalidDataException("Tệp không chứa cấu hình.");
            MarginTopMm = b.MarginTopMm;
            MarginBottomMm = b.MarginBottomMm;
            MarginLeftMm = b.MarginLeftMm;
            MarginRightMm = b.MarginRightMm;
            BodyFontSizePt = b.BodyFontSizePt;
            PageNumberFontSizePt = b.PageNumberFontSizePt;
            LineSpacingMultiple = b.LineSpacingMultiple;
            SpaceBeforePt = b.SpaceBeforePt;
            SpaceAfterPt = b.SpaceAfterPt;
            FirstLineIndentCm = b.FirstLineIndentCm;
            ActiveStandard = b.ActiveStandard;
            PreferredToneStyle = b.PreferredToneStyle;
            // An absent or empty profile list in the bundle keeps the local profiles.
            // ActiveProfileName is still taken, and GetActiveProfile falls back to the first
            // profile when no name matches.
            if (b.Profiles != null && b.Profiles.Count > 0) Profiles = b.Profiles;
            ActiveProfileName = b.ActiveProfileName;
            AiProviderType = b.AiProviderType;
            AiEndpointUrl = b.AiEndpointUrl;
            AiModelName = b.AiModelName;
            Save();
        }

        private static string Protect(string plain)
        {
            if (string.IsNullOrEmpty(plain)) return null;
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        private static string Unprotect(string protectedText)
        {
            if (string.IsNullOrEmpty(protectedText)) return null;
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch { return null; }
        }
    }
}

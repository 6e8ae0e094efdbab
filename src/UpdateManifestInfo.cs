/*
 * Holds the data of one update check as plain settable properties: current and latest version
 * strings, a download URL, an expected SHA-256 string, release notes, and flags for whether the
 * update is mandatory and whether one is available.
 */
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    // ==========================================================
    // UPDATE MANIFEST
    // ==========================================================
    public class UpdateManifestInfo
    {
        public string CurrentVersion { get; set; }
        public string LatestVersion { get; set; }
        public string DownloadUrl { get; set; }
        public string Sha256 { get; set; }
        public string ReleaseNotes { get; set; }
        public bool Mandatory { get; set; }
        public bool IsUpdateAvailable { get; set; }
    }
}

/*
 * Checks that AddInConfig settings survive Save followed by Load, including a margin, the active
 * standard, the profile chosen with ApplyProfile and the AI key. It also checks that a shared
 * bundle file carries margins and profiles to another config while the AI key never enters the
 * file and the receiving config keeps its own key.
 */
using System.IO;
using WordPRIRENIA0AddIn;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection name one at a time, which matters here because Save
    /// and Load go through the same stored settings as the AppData tests in AiAndUpdateTests.
    /// </summary>
    [Collection("AppData")]
    public class AddInConfigTests
    {
        [Fact]
        public void SaveThenLoad_KeepsSettingsProfilesAndKey()
        {
            AddInConfig cfg = AddInConfig.Load();
            cfg.MarginLeftMm = 33f;
            cfg.ActiveStandard = DocumentStandardType.HD05_Dang;
            cfg.Profiles.Clear();
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Sở A", IssuingAgency = "SỞ TÀI CHÍNH" });
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Phòng B", IssuingAgency = "PHÒNG NỘI VỤ" });
            // The active profile is set to the second entry, so reading back "PHÒNG NỘI VỤ" proves
            // the choice itself was saved and not just the list.
            cfg.ApplyProfile(cfg.Profiles[1]);
            cfg.AiApiKey = "khoa-bi-mat";
            cfg.Save();

            AddInConfig back = AddInConfig.Load();
            Assert.Equal(33f, back.MarginLeftMm);
            Assert.Equal(DocumentStandardType.HD05_Dang, back.ActiveStandard);
            Assert.Equal("PHÒNG NỘI VỤ", back.GetActiveProfile().IssuingAgency);
            Assert.Equal("khoa-bi-mat", back.AiApiKey);
        }

        [Fact]
        public void SharedBundle_CarriesProfilesButNotTheKey()
        {
            var cfg = new AddInConfig { AiApiKey = "khoa-rieng", MarginTopMm = 25f };
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Đơn vị X" });
            string path = Path.GetTempFileName();
            cfg.ExportSharedBundle(path);
            Assert.DoesNotContain("khoa-rieng", File.ReadAllText(path));

            // The importing config starts with its own key, and the last assertion shows that
            // importing leaves it untouched.
            var other = new AddInConfig { AiApiKey = "khoa-may-nay" };
            other.ImportSharedBundle(path);
            Assert.Equal(25f, other.MarginTopMm);
            Assert.Equal("Đơn vị X", other.GetActiveProfile().ProfileName);
            Assert.Equal("khoa-may-nay", other.AiApiKey);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Diagnostics;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Dịch vụ chuyên quản lý danh sách mẫu cá nhân của người dùng:
    /// gồm các Biểu mẫu mẫu nội bộ và biểu mẫu tùy chỉnh thêm mới từ máy tính.
    /// </summary>
    public static partial class TemplateLibraryService
    {
        /// <summary>
        /// Creates the roaming profile folder on demand so the first save has somewhere to write.
        /// </summary>
        private static string GetMyTemplatesConfigPath()
        {
            string roamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn");
            if (!Directory.Exists(roamingDir)) Directory.CreateDirectory(roamingDir);
            return Path.Combine(roamingDir, "my_templates.json");
        }

        private static string GetMyCustomFilesDir()
        {
            string roamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn", "MyTemplates");
            if (!Directory.Exists(roamingDir)) Directory.CreateDirectory(roamingDir);
            return roamingDir;
        }

        /// <summary>
        /// Hợp nhất danh sách Biểu Mẫu mẫu và Biểu Mẫu mẫu cá nhân tuỳ chỉnh của người dùng.
        /// </summary>
        public static List<MyTemplateItem> GetAllMyTemplates()
        {
            List<MyTemplateItem> list = new List<MyTemplateItem>();
            // Built-in templates always come first, followed by the user's imports in the order
            // they were saved.
            var builtIns = DocumentTemplates.GetAttachedTemplates();
            foreach (var t in builtIns)
            {
                list.Add(new MyTemplateItem
                {
                    Id = t.Id,
                    DisplayName = t.DisplayName,
                    FileName = t.FileName,
                    BuiltInResourceId = t.Id,
                    IsBuiltIn = true,
                    IsSpreadsheet = t.IsSpreadsheet
                });
            }

            var customs = LoadCustomMyTemplates();
            foreach (var c in customs)
            {
                list.Add(c);
            }
            return list;
        }

        private static List<MyTemplateItem> ReadCustomMyTemplates()
        {
            string configPath = GetMyTemplatesConfigPath();
            if (!File.Exists(configPath)) return new List<MyTemplateItem>();
            string jsonContent = File.ReadAllText(configPath, System.Text.Encoding.UTF8);
            if (string.IsNullOrWhiteSpace(jsonContent)) return new List<MyTemplateItem>();
            JavaScriptSerializer js = new JavaScriptSerializer();
            return js.Deserialize<List<MyTemplateItem>>(jsonContent) ?? new List<MyTemplateItem>();
        }

        public static List<MyTemplateItem> LoadCustomMyTemplates()
        {
            try
            {
                // Any read or parse failure, a missing file or blank content yields an empty list,
                // never null, so callers can always enumerate the result.
                return ReadCustomMyTemplates();
            }
            catch { return new List<MyTemplateItem>(); }
        }

        public static void SaveCustomMyTemplates(List<MyTemplateItem> customs)
        {
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                string jsonString = js.Serialize(customs ?? new List<MyTemplateItem>());
                // Write errors are swallowed, so a failed save is silent and the previous file
                // content stays in place.
                File.WriteAllText(GetMyTemplatesConfigPath(), jsonString, System.Text.Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Nhập/thêm mới một Biểu mẫu mẫu từ máy tính cá nhân của người dùng (Word hoặc Excel).
        /// </summary>
        public static MyTemplateItem AddCustomMyTemplate(string sourceFilePath, string displayName)
        {
            if (string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath))
                throw new FileNotFoundException("Không tìm thấy tệp biểu mẫu.", sourceFilePath);

            // This is a load, append and save on the whole list. The load runs before the copy
            // and throws when the saved list cannot be read, so earlier imports are never dropped.
            var customs = ReadCustomMyTemplates();

            string ext = (Path.GetExtension(sourceFilePath) ?? "").ToLowerInvariant();
            string originalFileName = Path.GetFileName(sourceFilePath);
            
            // The timestamp prefix keeps repeated imports of files with the same name from
            // colliding in the library folder. Overwrite is allowed in the copy below, so two
            // imports of one name within the same second share a stored file.
            string storedName = DateTime.Now.ToString("yyyyMMddHHmmss_") + originalFileName;
            string storedPath = Path.Combine(GetMyCustomFilesDir(), storedName);

            File.Copy(sourceFilePath, storedPath, true);

            MyTemplateItem newItem = new MyTemplateItem
            {
                Id = "CUSTOM_" + Guid.NewGuid().ToString("N").Substring(0, 8),
                DisplayName = string.IsNullOrWhiteSpace(displayName) ? Path.GetFileNameWithoutExtension(originalFileName) : displayName.Trim(),
                FileName = originalFileName,
                CustomFilePath = storedPath,
                IsBuiltIn = false,
                IsSpreadsheet = (ext == ".xlsx" || ext == ".xls")
            };

            customs.Add(newItem);
            SaveCustomMyTemplates(customs);

            return newItem;
        }

        /// <summary>
        /// Xóa một Biểu mẫu mẫu cá nhân tuỳ chỉnh (do người dùng tự thêm) khỏi thư viện.
        /// </summary>
        public static bool RemoveCustomMyTemplate(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return false;

            var customs = LoadCustomMyTemplates();
            MyTemplateItem target = null;
            foreach (var c in customs)
            {
                if (string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase))
                {
                    target = c;
                    break;
                }
            }

            if (target == null) return false;

            // The list entry is saved before the file is deleted, so a failed delete leaves only
            // an unlisted file behind, never a listed entry without its file.
            customs.Remove(target);
            SaveCustomMyTemplates(customs);

            try
            {
                // Delete failures are swallowed, since the entry is already gone from the list and
                // the removal counts as done.
                if (!string.IsNullOrEmpty(target.CustomFilePath) && File.Exists(target.CustomFilePath))
                    File.Delete(target.CustomFilePath);
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Mở một biểu mẫu bên trong ứng dụng Microsoft Word (nếu là tài liệu Word).
        /// </summary>
        public static void OpenMyTemplate(object wordAppObj, MyTemplateItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            // A built-in item without a resource id falls through to the custom-file path, which
            // then needs CustomFilePath.
            if (item.IsBuiltIn && !string.IsNullOrEmpty(item.BuiltInResourceId))
            {
                // Mở tài liệu Word đính kèm sẵn trong Add-In
                DocumentTemplates.OpenAttachedTemplate(wordAppObj, item.BuiltInResourceId);
            }
            else
            {
                if (string.IsNullOrEmpty(item.CustomFilePath) || !File.Exists(item.CustomFilePath))
                    throw new FileNotFoundException("Tệp mẫu cá nhân không còn tồn tại trên đĩa.", item.CustomFilePath);
                
                if (item.IsSpreadsheet)
                {
                    // Mở biểu mẫu Excel bằng ứng dụng mặc định của hệ thống
                    string tempFolder = Path.Combine(Path.GetTempPath(), "WordPRIRENIA0_OpenedTemplates");
                    if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
                    
                    // The spreadsheet is opened from a timestamped temp copy, so edits made in the
                    // spreadsheet application never reach the stored template. Two opens within
                    // the same second overwrite the same temp file.
                    string tempPath = Path.Combine(tempFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + item.FileName);
                    File.Copy(item.CustomFilePath, tempPath, true);
                    
                    Process.Start(new ProcessStartInfo(tempPath) { UseShellExecute = true });
                }
                else
                {
                    // Biểu mẫu Word cá nhân, mở trực tiếp bên trong Microsoft Word
                    dynamic app = wordAppObj;
                    if (app == null) throw new InvalidOperationException("Không kết nối được tới Microsoft Word.");
                    
                    try
                    {
                        // Documents.Add creates a new untitled document based on the stored file,
                        // so the user's copy stays unchanged; if Add throws, Documents.Open opens
                        // the stored file itself, and edits then change it.
                        app.Documents.Add(item.CustomFilePath);
                    }
                    catch
                    {
                        app.Documents.Open(item.CustomFilePath);
                    }
                }
            }
        }
    }
}

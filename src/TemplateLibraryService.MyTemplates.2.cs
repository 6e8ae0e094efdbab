/*
 * Keeps a personal template list made of the built-in attached templates plus files the user adds.
 * Adding copies the source file into a MyTemplates folder under the roaming AppData folder and
 * appends an entry to my_templates.json beside it; removing drops the entry and then deletes the
 * copied file. The JSON file is rewritten whole on each save, so every change loads the list,
 * edits it and saves it back. Opening dispatches on the entry: built-ins go to DocumentTemplates,
 * spreadsheets to the shell through a temporary copy, and everything else to Word.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Dịch vụ quản lý Thư mục Mẫu cá nhân và tích hợp Hệ thống Mẫu tiêu chuẩn
    /// </summary>
    public static class TemplateLibraryService
    {
        /// <summary>
        /// Creates the add-in folder when it is missing, so callers can write to the returned path
        /// at once.
        /// </summary>
        private static string GetMyTemplatesConfigPath()
        {
            string dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "WordPRIRENIA0AddIn");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return Path.Combine(dir, "my_templates.json");
        }

        private static string GetMyCustomFilesDir()
        {
            string dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "WordPRIRENIA0AddIn",
                "MyTemplates");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Lấy toàn bộ danh sách tệp mẫu khả dụng cho Thư mục Mẫu cá nhân (hệ thống Mẫu tiêu chuẩn + mẫu người dùng tự thêm)
        /// </summary>
        public static List<MyTemplateItem> GetAllMyTemplates()
        {
            // Built-ins come first, then custom entries in file order; nothing is deduplicated,
            // and a built-in's Id doubles as its resource id.
            List<MyTemplateItem> list = new List<MyTemplateItem>();

            // 1. Tích hợp các biểu mẫu tiêu chuẩn từ DocumentTemplates
            IReadOnlyList<AttachedTemplateInfo> builtInTemplates = DocumentTemplates.GetAttachedTemplates();
            foreach (AttachedTemplateInfo t in builtInTemplates)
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

            // 2. Nạp thêm các biểu mẫu cá nhân do người dùng tự thêm vào thư mục riêng (MyTemplates)
            List<MyTemplateItem> customTemplates = LoadCustomMyTemplates();
            foreach (MyTemplateItem custom in customTemplates)
            {
                list.Add(custom);
            }

            return list;
        }

        /// <summary>
        /// Đọc các biểu mẫu cá nhân người dùng tự thêm vào từ file JSON lưu trong thư mục cá nhân.
        /// </summary>
        public static List<MyTemplateItem> LoadCustomMyTemplates()
        {
            // Any read or parse error yields an empty list, so display code does not fail, but
            // callers cannot tell a missing config from an unreadable one.
            try
            {
                return LoadCustomMyTemplatesForUpdate();
            }
            catch
            {
                return new List<MyTemplateItem>();
            }
        }

        /// <summary>
        /// Unlike the tolerant wrapper, this lets I/O and JSON errors escape, for callers that save
        /// the list back afterwards.
        /// </summary>
        private static List<MyTemplateItem> LoadCustomMyTemplatesForUpdate()
        {
            string path = GetMyTemplatesConfigPath();
            if (!File.Exists(path))
            {
                return new List<MyTemplateItem>();
            }
            string json = File.ReadAllText(path, System.Text.Encoding.UTF8);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<MyTemplateItem>();
            }
            // A JSON literal null deserialises to null and is replaced by an empty list.
            List<MyTemplateItem> result = new JavaScriptSerializer().Deserialize<List<MyTemplateItem>>(json);
            return result ?? new List<MyTemplateItem>();
        }

        /// <summary>
        /// Replaces the whole file; a null list is written as an empty array, and any write error
        /// is swallowed, so callers get no signal that nothing was saved.
        /// </summary>
        public static void SaveCustomMyTemplates(List<MyTemplateItem> customs)
        {
            try
            {
                string path = GetMyTemplatesConfigPath();
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                File.WriteAllText(path, serializer.Serialize(customs ?? new List<MyTemplateItem>()), System.Text.Encoding.UTF8);
            }
            catch
            {
            }
        }

        public static MyTemplateItem AddCustomMyTemplate(string sourceFilePath, string displayName)
        {
            if (string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath))
            {
                throw new FileNotFoundException("Không tìm thấy tệp biểu mẫu.", sourceFilePath);
            }

            string ext = (Path.GetExtension(sourceFilePath) ?? "").ToLowerInvariant();
            string fileName = Path.GetFileName(sourceFilePath);
            // The timestamp prefix separates copies of same-named sources only to one-second
            // resolution; within the same second the overwrite flag lets a later copy replace an
            // earlier one. For example, a source named a.docx is stored as yyyyMMddHHmmss_a.docx.
            string uid = DateTime.Now.ToString("yyyyMMddHHmmss_");
            string targetName = uid + fileName;
            string targetPath = Path.Combine(GetMyCustomFilesDir(), targetName);

            File.Copy(sourceFilePath, targetPath, true);

            // The Id is CUSTOM_ plus the first 8 hex digits of a new GUID; FileName keeps the
            // source name without the prefix, while CustomFilePath points at the stored copy. Only
            // .xlsx and .xls count as spreadsheets.
            MyTemplateItem item = new MyTemplateItem
            {
                Id = "CUSTOM_" + Guid.NewGuid().ToString("N").Substring(0, 8),
                DisplayName = string.IsNullOrWhiteSpace(displayName) ? Path.GetFileNameWithoutExtension(fileName) : displayName.Trim(),
                FileName = fileName,
                CustomFilePath = targetPath,
                IsBuiltIn = false,
                IsSpreadsheet = (ext == ".xlsx" || ext == ".xls")
            };

            // A config that fails to load throws here, so this save never replaces it with a
            // list holding only the new item.
            List<MyTemplateItem> customs = LoadCustomMyTemplatesForUpdate();
            customs.Add(item);
            SaveCustomMyTemplates(customs);

            return item;
        }

        public static bool RemoveCustomMyTemplate(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            // The tolerant load suffices here: an unreadable config gives an empty list, no match
            // and a false return before any save can overwrite it.
            List<MyTemplateItem> customs = LoadCustomMyTemplates();
            MyTemplateItem found = null;
            foreach (MyTemplateItem c in customs)
            {
                // Ids match case-insensitively, and only the first matching entry is removed.
                if (string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase))
                {
                    found = c;
                    break;
                }
            }

            if (found == null)
            {
                return false;
            }

            customs.Remove(found);
            // The entry is saved away before the file is deleted; a failed delete is ignored and
            // the method still returns true, leaving the copy on disk without an entry.
            SaveCustomMyTemplates(customs);

            try
            {
                if (!string.IsNullOrEmpty(found.CustomFilePath) && File.Exists(found.CustomFilePath))
                {
                    File.Delete(found.CustomFilePath);
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Mở biểu mẫu cá nhân: Nếu là mẫu hệ thống thì mở qua DocumentTemplates; mẫu bảng tính do người dùng thêm được mở bằng ứng dụng mặc định từ bản sao tạm, còn lại mở bằng Word.
        /// </summary>
        public static void OpenMyTemplate(object wordAppObj, MyTemplateItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // A built-in entry without a resource id falls through to the file checks and throws
            // FileNotFoundException unless it also has an existing CustomFilePath.
            if (item.IsBuiltIn && !string.IsNullOrEmpty(item.BuiltInResourceId))
            {
                DocumentTemplates.OpenAttachedTemplate(wordAppObj, item.BuiltInResourceId);
                return;
            }

            if (string.IsNullOrEmpty(item.CustomFilePath) || !File.Exists(item.CustomFilePath))
            {
                throw new FileNotFoundException("Tệp mẫu cá nhân không còn tồn tại trên đĩa.", item.CustomFilePath);
            }

            // Spreadsheets open from a timestamped temp copy through the shell's default program,
            // so edits never touch the stored file and Word is not needed.
            if (item.IsSpreadsheet)
            {
                string cacheDir = Path.Combine(Path.GetTempPath(), "WordPRIRENIA0_OpenedTemplates");
                if (!Directory.Exists(cacheDir))
                {
                    Directory.CreateDirectory(cacheDir);
                }
                string tempPath = Path.Combine(cacheDir, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + item.FileName);
                File.Copy(item.CustomFilePath, tempPath, true);

                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = tempPath,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            else
            {
                // Word is required only on this branch.
                if (wordAppObj == null)
                {
                    throw new InvalidOperationException("Không kết nối được tới Microsoft Word.");
                }

                try
                {
                    // Documents.Add uses the file as a template and creates a new untitled
                    // document from it; if Word rejects that, the file itself is opened for
                    // editing instead.
                    dynamic app = wordAppObj;
                    app.Documents.Add(item.CustomFilePath);
                }
                catch
                {
                    dynamic app = wordAppObj;
                    app.Documents.Open(item.CustomFilePath);
                }
            }
        }
    }
}

/*
 * Finds Word documents in a folder and runs each one through a chosen set of formatting, cleanup,
 * renaming and export steps in a running Word instance. DiscoverWordFiles builds a sorted list of
 * candidate files, skipping the output folder, and ProcessSingleFile handles one of them at a
 * time. A single usedNames set, passed to every ProcessSingleFile call in a batch, lets
 * ResolveUniqueBaseName give repeated output names numbered suffixes. BatchFolderOptions chooses
 * which steps run, and its constructor supplies the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WordPRIRENIA0AddIn
{
    public class BatchFolderOptions
    {
        public string InputFolder { get; set; }
        public string OutputFolder { get; set; }
        public bool IncludeSubfolders { get; set; }

        public bool FormatStandard { get; set; }
        public bool RunFullSmartRestructure { get; set; }
        public bool FormatTables { get; set; }
        public bool DeleteBlankPages { get; set; }
        public bool SanitizeHiddenData { get; set; }
        public bool RenameStandardPRIRENIA0 { get; set; }

        public bool ExportDocx { get; set; }
        public bool ExportPdf { get; set; }

        /// <summary>
        /// Defaults turn on standard formatting, table formatting, blank-page removal, hidden-data
        /// cleanup and both exports; the full restructure and the standard rename stay off.
        /// </summary>
        public BatchFolderOptions()
        {
            FormatStandard = true;
            RunFullSmartRestructure = false;
            FormatTables = true;
            DeleteBlankPages = true;
            SanitizeHiddenData = true;
            RenameStandardPRIRENIA0 = false;
            ExportDocx = true;
            ExportPdf = true;
        }
    }

    public static class BatchFolderProcessor
    {
        /// <summary>
        /// Returns an empty list, not an exception, when the folder is blank, missing or cannot be
        /// listed.
        /// </summary>
        public static List<string> DiscoverWordFiles(string inputFolder, bool includeSubfolders, string excludeOutputFolder)
        {
            List<string> results = new List<string>();
            if (string.IsNullOrWhiteSpace(inputFolder) || !Directory.Exists(inputFolder))
            {
                return results;
            }

            string normalizedExclude = null;
            if (!string.IsNullOrWhiteSpace(excludeOutputFolder))
            {
                try
                {
                    // The trailing separator makes the later prefix test match whole folder names
                    // only: excluding "C:\Out" yields "C:\Out\", so "C:\Output\a.docx" is kept
                    // while "C:\Out\a.docx" is skipped. A path that cannot be normalized leaves
                    // the exclusion off.
                    normalizedExclude = Path.GetFullPath(excludeOutputFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }
                catch
                {}
            }

            SearchOption option = includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            string[] files;
            try
            {
                files = Directory.GetFiles(inputFolder, "*.*", option);
            }
            catch
            {
                return results;
            }

            foreach (string filePath in files)
            {
                try
                {
                    string ext = Path.GetExtension(filePath) ?? "";
                    // Only .doc and .docx pass, compared without case, so files such as .docm or
                    // .rtf are ignored.
                    if (!ext.Equals(".docx", StringComparison.OrdinalIgnoreCase) && !ext.Equals(".doc", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string fileName = Path.GetFileName(filePath) ?? "";
                    // Drops names beginning with "~$", "~WRL" or a dot, as well as files marked
                    // Hidden or Temporary just below.
                    if (fileName.StartsWith("~$", StringComparison.OrdinalIgnoreCase) ||
                        fileName.StartsWith("~WRL", StringComparison.OrdinalIgnoreCase) ||
                        fileName.StartsWith(".", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (normalizedExclude != null)
                    {
                        string fullPath = Path.GetFullPath(filePath);
                        if (fullPath.StartsWith(normalizedExclude, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }

                    FileAttributes attributes = File.GetAttributes(filePath);
                    if ((attributes & FileAttributes.Hidden) != 0 ||
                        (attributes & FileAttributes.Temporary) != 0)
                        continue;

                    results.Add(filePath);
                }
                catch
                {}
            }

            // The ordinal, case-insensitive sort gives a stable processing order, independent of
            // the order the directory listing returns.
            results.Sort(StringComparer.OrdinalIgnoreCase);
            return results;
        }

        /// <summary>
        /// Cleans a proposed name and makes it unique within usedNames, adding the result to the
        /// set so later calls see it. With "Report.docx" and a set holding "Report" and "Report_2",
        /// the name becomes "Report", then "Report_2" is tried and found taken, and "Report_3" is
        /// returned and stored. Lookups use the set's own comparer.
        /// </summary>
        public static string ResolveUniqueBaseName(string desiredBaseName, HashSet<string> usedNames)
        {
            string normalized = (desiredBaseName ?? "").Trim();
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                normalized = normalized.Replace(c, '_');
            }

            // Only one trailing .docx, .doc or .pdf is removed, so "a.pdf.docx" becomes "a.pdf".
            if (normalized.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                normalized = normalized.Substring(0, normalized.Length - 5);
            else if (normalized.EndsWith(".doc", StringComparison.OrdinalIgnoreCase))
                normalized = normalized.Substring(0, normalized.Length - 4);
            else if (normalized.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                normalized = normalized.Substring(0, normalized.Length - 4);

            if (string.IsNullOrWhiteSpace(normalized))
            {
                // A name left empty after cleaning falls back to a fixed prefix plus today's date.
                normalized = "VanBan_" + DateTime.Now.ToString("dd-MM-yyyy");
            }

            // With no set supplied, the cleaned name is returned without any uniqueness check.
            if (usedNames == null)
                return normalized;

            string resolved = normalized;
            int suffix = 2;
            while (usedNames.Contains(resolved))
            {
                resolved = normalized + "_" + suffix;
                suffix++;
            }
            usedNames.Add(resolved);
            return resolved;
        }

        /// <summary>
        /// Returns true with outputSummary set on success, or false with errorMsg set. Null options
        /// or config are replaced by defaults.
        /// </summary>
        public static bool ProcessSingleFile(
            object wordAppObj,
            string filePath,
            BatchFolderOptions options,
            AddInConfig config,
            HashSet<string> usedNames,
            out string outputSummary,
            out string errorMsg)
        {
            outputSummary = "";
            errorMsg = "";

            if (wordAppObj == null)
            {
                errorMsg = "Không có kết nối Word.";
                return false;
            }

            if (!File.Exists(filePath))
            {
                errorMsg = "Không tìm thấy tệp nguồn.";
                return false;
            }

            if (options == null)
                options = new BatchFolderOptions();

            if (config == null)
                config = AddInConfig.Load();

            dynamic wordApp = wordAppObj;
            dynamic openedDoc = null;
            // These hold the application's settings so the finally block can restore them. The -1
            // value marks a DisplayAlerts reading that failed, and in that case nothing is
            // restored.
            bool originalUpdatingValue = true;
            int originalAlertsValue = -1;

            try
            {
                // Thu thập cấu hình tối giản và hiệu năng cho từng file xử lý
                try { originalUpdatingValue = wordApp.ScreenUpdating; wordApp.ScreenUpdating = false; } catch { }
                try { originalAlertsValue = wordApp.DisplayAlerts; wordApp.DisplayAlerts = 0; } catch { }

                // The source is opened read-only and later closed without saving, so the changes
                // below reach only the exported copies.
                openedDoc = wordApp.Documents.Open(
                    FileName: Path.GetFullPath(filePath),
                    ConfirmConversions: false,
                    ReadOnly: true,
                    AddToRecentFiles: false,
                    Visible: true
                );

                // The steps below receive only the application object, so activating this document
                // is what directs them at it.
                openedDoc.Activate();

                if (options.FormatStandard)
                {
                    // The full restructure replaces the five individual formatting calls; the two
                    // paths do not both run.
                    if (options.RunFullSmartRestructure)
                    {
                        SmartRestructureEngine.RestructureAndFormatAll(wordAppObj, config);
                    }
                    else
                    {
                        WordFormatterEngine.ConvertLegacyFonts(wordAppObj);
                        WordFormatterEngine.FormatPageAndMargins(wordAppObj, config);
                        WordFormatterEngine.FormatFontsAndParagraphs(wordAppObj, config);
                        WordFormatterEngine.ApplyStandardPageNumbering(wordAppObj, config);
                        WordFormatterEngine.RemoveExtraSpaces(wordAppObj);
                    }
                }

                if (options.FormatTables)
                {
                    WordFormatterEngine.FormatAdministrativeTables(wordAppObj, config);
                }

                if (options.DeleteBlankPages)
                {
                    WordFormatterEngine.DeleteBlankPages(wordAppObj);
                }

                if (options.SanitizeHiddenData)
                {
                    ReleasePackageService.SanitizeActiveDocument(wordAppObj, true, true, true, true, false);
                }

                string outputBaseName;
                if (options.RenameStandardPRIRENIA0)
                {
                    // The name is taken from the document after the editing steps above have run.
                    outputBaseName = ReleasePackageService.SuggestArchiveBaseNameFromActiveDoc(wordAppObj);
                }
                else
                {
                    outputBaseName = Path.GetFileNameWithoutExtension(filePath);
                }

                // Two sources that lead to the same base name, such as "a.doc" and "a.docx", get
                // distinct outputs because of the shared set.
                string uniqueBaseName = ResolveUniqueBaseName(outputBaseName, usedNames);

                string outDocxPath, outPdfPath;
                ReleasePackageService.ExportReleaseFiles(
                    wordAppObj,
                    options.OutputFolder,
                    uniqueBaseName,
                    options.ExportDocx,
                    options.ExportPdf,
                    out outDocxPath,
                    out outPdfPath);

                List<string> exportedFiles = new List<string>();
                // Only exports that returned a path are listed; the result is something like
                // "name.docx + name.pdf", or empty when neither export produced a file.
                if (!string.IsNullOrEmpty(outDocxPath)) exportedFiles.Add(Path.GetFileName(outDocxPath));
                if (!string.IsNullOrEmpty(outPdfPath)) exportedFiles.Add(Path.GetFileName(outPdfPath));

                outputSummary = string.Join(" + ", exportedFiles.ToArray());
                return true;
            }
            catch (Exception ex)
            {
                // Any failure after opening, including one in a formatting step, is reported
                // through errorMsg; the finally block still closes the document and restores the
                // settings.
                errorMsg = ex.Message;
                return false;
            }
            finally
            {
                if (openedDoc != null)
                {
                    // SaveChanges 0 closes the document without saving its edits.
                    try { openedDoc.Close(SaveChanges: 0); } catch { }
                }

                try
                {
                    if (originalAlertsValue >= 0)
                        wordApp.DisplayAlerts = originalAlertsValue;
                }
                catch { }

                try
                {
                    wordApp.ScreenUpdating = originalUpdatingValue;
                }
                catch { }
            }
        }
    }
}

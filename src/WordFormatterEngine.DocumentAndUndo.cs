/*
 * Supplies compiled patterns for classifying document lines, a guarded lookup of the active Word
 * document, and an undo wrapper that runs an action as one named undo entry with screen updating
 * turned off. A static depth counter is shared across calls, so when wrapped actions nest, only
 * the outermost call opens the custom undo record, hides screen updates and restores both
 * afterwards.
 */
using System;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    // Work on Word Document via COM late-binding (dynamic).
    public static partial class WordFormatterEngine
    {
        // =========================================================
        // Regex
        // =========================================================
        private static readonly Regex HeadingSectionRegex = new Regex(@"^(PHẦN|CHƯƠNG)\s+([IVXLCDM]+|\d+)\b", RegexOptions.Compiled);
        private static readonly Regex HeadingArticleRegex = new Regex(@"^(Điều|Mục|Tiểu mục)\s+\d+", RegexOptions.Compiled);
        /// <summary>
        /// Anchored at both ends, so the whole line must equal exactly one listed title.
        /// </summary>
        private static readonly Regex DocTypeRegex = new Regex(@"^(NGHỊ QUYẾT|QUYẾT ĐỊNH|CHỈ THỊ|QUY CHẾ|QUY ĐỊNH|THÔNG CÁO|THÔNG BÁO|HƯỚNG DẪN|CHƯƠNG TRÌNH|KẾ HOẠCH|PHƯƠNG ÁN|ĐỀ ÁN|DỰ ÁN|BÁO CÁO|BIÊN BẢN|TỜ TRÌNH|HỢP ĐỒNG|CÔNG ĐIỆN|BẢN GHI NHỚ|BẢN THỎA THUẬN|GIẤY ỦY QUYỀN|GIẤY MỜI|GIẤY GIỚI THIỆU|GIẤY NGHỈ PHÉP|PHIẾU GỬI|PHIẾU CHUYỂN|PHIẾU BÁO)$", RegexOptions.Compiled);
        /// <summary>
        /// Captures everything after the colon up to the line break, ignoring case.
        /// </summary>
        private static readonly Regex DocNumberRegex = new Regex(@"Số\s*:\s*([^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RecipientHeaderRegex = new Regex(@"^Nơi nhận\s*:\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // =========================================================
        // Lấy Active Document qua Word.Application
        // =========================================================
        private static dynamic GetActiveDocument(dynamic wordApp)
        {
            // Any COM failure, a null application or zero open documents all give null.
            try
            {
                if (wordApp != null && (int)wordApp.Documents.Count > 0)
                    return wordApp.ActiveDocument;
            }
            catch { }
            return null;
        }

        // =========================================================
        // Undo wrapper — public nhận wordApp
        // =========================================================
        public static void RunWithUndo(dynamic wordAppObj, string actionName, Action action)
        {
            ExecuteWithUndo(wordAppObj, actionName, action);
        }

        // =========================================================
        // Undo wrapper nội bộ
        // =========================================================
        private static int _undoDepth = 0;

        private static void ExecuteWithUndo(dynamic wordAppObj, string actionName, Action action)
        {
            dynamic wordApp = wordAppObj;
            // Read before the increment: an outer call sees 0 and is top-level, while a call made
            // from inside its action sees 1 and only runs the action.
            bool isTopLevel = _undoDepth == 0;
            _undoDepth++;

            // Defaults to true, so screen updating is turned back on if reading it fails.
            bool originalScreenUpdating = true;
            dynamic customRecord = null;
            // Ensures EndCustomRecord runs only when StartCustomRecord succeeded.
            bool customRecordStarted = false;

            try
            {
                if (isTopLevel)
                {
                    try
                    {
                        originalScreenUpdating = (bool)wordApp.ScreenUpdating;
                        wordApp.ScreenUpdating = false;
                    }
                    catch { }

                    try
                    {
                        customRecord = wordApp.UndoRecord;
                        customRecord.StartCustomRecord(actionName);
                        customRecordStarted = true;
                    }
                    catch { }
                }

                // Exceptions from the action still propagate, after the finally block runs.
                action();
            }
            finally
            {
                // Decremented in finally so the counter returns to zero even when the action
                // throws; otherwise no later call would be top-level.
                _undoDepth--;

                if (isTopLevel)
                {
                    if (customRecordStarted && customRecord != null)
                    {
                        try { customRecord.EndCustomRecord(); } catch { }
                    }

                    try
                    {
                        wordApp.ScreenUpdating = originalScreenUpdating;
                    }
                    catch { }
                }
            }
        }
    }
}

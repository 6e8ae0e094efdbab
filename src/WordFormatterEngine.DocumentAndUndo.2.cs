/*
 * Holds compiled patterns for heading, document-type, document-number and recipient lines, and
 * wraps Word edits so that a batch becomes one undo step with screen redraw paused.
 * ExecuteWithUndo uses a shared static depth counter, so only the outermost call starts the custom
 * undo record and toggles ScreenUpdating, while nested calls just run their action. Errors from
 * these COM calls are swallowed, so the action still runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Matches a line that starts with one of two heading words followed by a Roman numeral or
        /// a decimal number.
        /// </summary>
        private static readonly Regex HeadingSectionRegex = new Regex(
          @"^(PHẦN|CHƯƠNG)\s+([IVXLCDM]+|\d+)\b",
          RegexOptions.Compiled);
        private static readonly Regex HeadingArticleRegex = new Regex(
          @"^(Điều|Mục|Tiểu mục)\s+\d+",
          RegexOptions.Compiled);
        /// <summary>
        /// Anchored at both ends and case-sensitive, so the whole line must be exactly one listed
        /// title.
        /// </summary>
        private static readonly Regex DocTypeRegex = new Regex(
          @"^(NGHỊ QUYẾT|QUYẾT ĐỊNH|CHỈ THỊ|QUY CHẾ|QUY ĐỊNH|THÔNG CÁO|THÔNG BÁO|HƯỚNG DẪN|CHƯƠNG TRÌNH|KẾ HOẠCH|PHƯƠNG ÁN|ĐỀ ÁN|DỰ ÁN|BÁO CÁO|BIÊN BẢN|TỜ TRÌNH|HỢP ĐỒNG|CÔNG ĐIỆN|BẢN GHI NHỚ|BẢN THỎA THUẬN|GIẤY ỦY QUYỀN|GIẤY MỜI|GIẤY GIỚI THIỆU|GIẤY NGHỈ PHÉP|PHIẾU GỬI|PHIẾU CHUYỂN|PHIẾU BÁO)$",
          RegexOptions.Compiled);
        /// <summary>
        /// Unanchored, so it can match mid-line; it captures everything after the colon up to the
        /// line end.
        /// </summary>
        private static readonly Regex DocNumberRegex = new Regex(
          @"Số\s*:\s*([^\r\n]+)",
          RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RecipientHeaderRegex = new Regex(
          @"^Nơi nhận\s*:\s*$",
          RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Returns null when no document is open or the COM call throws, so callers must check for
        /// null.
        /// </summary>
        private static object GetActiveDocument(object wordApp)
        {
            try
            {
                dynamic app = wordApp;
                if (app != null && (int)app.Documents.Count > 0)
                {
                    return app.ActiveDocument;
                }
            }
            catch { }
            return null;
        }

        private static int _undoDepth = 0;

        public static void RunWithUndo(object wordAppObj, string actionName, Action action)
        {
            ExecuteWithUndo(wordAppObj, actionName, action);
        }

        private static void ExecuteWithUndo(object wordAppObj, string actionName, Action action)
        {
            dynamic app = wordAppObj;
            bool isOutermost = _undoDepth == 0;
            _undoDepth++;
            // Defaults to true, so a failed read still leaves screen updating on afterwards.
            bool previousScreenUpdating = true;
            dynamic undoRecord = null;
            bool canEndCustomRecord = false;

            try
            {
                if (isOutermost)
                {
                    try
                    {
                        previousScreenUpdating = (bool)app.ScreenUpdating;
                        app.ScreenUpdating = false;
                    }
                    catch { }

                    try
                    {
                        undoRecord = app.UndoRecord;
                        undoRecord.StartCustomRecord(actionName);
                        // Set only after StartCustomRecord succeeds, so EndCustomRecord runs only
                        // for a record that was started.
                        canEndCustomRecord = true;
                    }
                    catch { }
                }

                action();
            }
            finally
            {
                // Runs in finally, so an exception from the action still restores depth zero;
                // otherwise no later call would count as outermost.
                _undoDepth--;
                if (isOutermost)
                {
                    if (canEndCustomRecord && undoRecord != null)
                    {
                        try { undoRecord.EndCustomRecord(); }
                        catch { }
                    }

                    try { app.ScreenUpdating = previousScreenUpdating; }
                    catch { }
                }
            }
        }
    }
}

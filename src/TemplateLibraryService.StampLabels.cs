/*
 * Maps each StampKind value to the fixed uppercase Vietnamese text shown on that stamp.
 */
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        /// <summary>
        /// Never returns null, because every branch returns a string literal.
        /// </summary>
        public static string GetStampLabel(StampKind kind)
        {
            switch (kind)
            {
                case StampKind.HoaToc: return "HỎA TỐC";
                case StampKind.ThuongKhan: return "THƯỢNG KHẨN";
                case StampKind.Khan: return "KHẨN";
                case StampKind.Mat: return "MẬT";
                case StampKind.ToiMat: return "TỐI MẬT";
                case StampKind.TuyetMat: return "TUYỆT MẬT";
                case StampKind.LuuHanhNoiBo: return "LƯU HÀNH NỘI BỘ";
                case StampKind.XemXongTraLai: return "XEM XONG TRẢ LẠI";
                case StampKind.SaoY: return "SAO Y";
                case StampKind.SaoLuc: return "SAO LỤC";
                case StampKind.TrichSao: return "TRÍCH SAO";
                // Any value not listed, such as an integer cast to StampKind outside the named
                // members, falls back to the same text as StampKind.Khan.
                default: return "KHẨN";
            }
        }
    }
}

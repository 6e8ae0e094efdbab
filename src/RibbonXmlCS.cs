/*
 * Builds the custom UI XML that defines the add-in's two ribbon tabs, and provides a helper that
 * turns a System.Drawing image into the COM picture object that ribbon image callbacks return.
 * GetXml first turns each attached document template into an escaped button element. It then
 * splices those elements into a fixed verbatim markup string inside the mnuMyQuickTemplates menu.
 * Every generated or fixed control routes its image through GetRibbonImage and its click through
 * OnRibbonAction, so those two callbacks see both kinds of ids. RibbonIconConverter is kept
 * separate because the conversion it wraps is only reachable from an AxHost subclass.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Stateless holder for the ribbon markup; it keeps no cache, so every call rebuilds the string
    /// from the current template list.
    /// </summary>
    public static class RibbonXml
    {
        /// <summary>
        /// Returns the complete customUI document as one string: the fixed markup with the
        /// per-template buttons inserted in the middle. The template list is read at the moment
        /// this runs, so templates attached later appear only if the markup is requested again.
        /// With no templates, the quick-templates menu is emitted with no child buttons between its
        /// opening and closing tags.
        /// </summary>
        public static string GetXml()
        {
            // The per-template fragment has to be finished before the return expression
            // concatenates it between the two verbatim literals, so it is accumulated here first.
            StringBuilder sb = new StringBuilder();
            // Each template yields one button, in the order the enumeration returns them; nothing
            // here filters or sorts the list.
            foreach (var info in DocumentTemplates.GetAttachedTemplates())
            {
                // The id is built from a fixed prefix plus the template's Id, so an Id of 7 gives
                // btnTpl_7. Ribbon control ids must be unique, so two templates with the same Id
                // would produce duplicate ids in the markup. Escape turns &, <, >, " and ' into
                // XML entities. The apostrophe case matters because every attribute in this markup
                // is delimited by single quotes.
                string id = System.Security.SecurityElement.Escape("btnTpl_" + info.Id);
                // The display name is free text from the template info, so it is escaped for the
                // same reason as the id. A name such as A & B becomes A &amp; B, which keeps the
                // attribute well formed.
                string label = System.Security.SecurityElement.Escape(info.DisplayName);
                // The tooltip is a fixed prefix joined to the template's file name before
                // escaping. This escapes the whole joined string at once, and only the file name
                // part can contain characters that need it.
                string screentip = System.Security.SecurityElement.Escape("Mở tệp mẫu: " + info.FileName);
                // Each button is written with the same leading spaces and a trailing newline as
                // the hand-written lines. This only keeps the generated fragment readable when the
                // markup is inspected; the XML parser ignores that whitespace. Attributes use
                // single quotes so that the escaped values from above slot in unchanged. The
                // getImage and onAction names match the fixed buttons, so the same two callbacks
                // receive these generated ids.
                sb.AppendFormat("            <button id='{0}' label='{1}' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='{2}' />\n", id, label, screentip);
            }

            // The ribbon markup is a verbatim string, so attribute values use single quotes and
            // any literal ampersand or angle bracket in a label must be written as an XML entity
            // (for example "&amp;"). Otherwise the XML stops being well formed. The only dynamic
            // part is spliced into the mnuMyQuickTemplates menu. Every getImage, onAction and
            // onLoad value names a callback that the ribbon host resolves by name, so renaming a
            // handler means changing every occurrence here too.
            return @"<customUI xmlns='http://schemas.microsoft.com/office/2009/07/customui' onLoad='OnRibbonLoad'>
  <ribbon>
    <tabs>
      <tab id='tabPRIRENIA0' label='Chuẩn hóa VB'>
        <group id='grpAudit' label='Chuẩn hóa cốt lõi'>
          <button id='btnSmartRestructure' label='Chuẩn hóa 1-Click' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Chuẩn hóa 1-Click thông minh (Tự nhận thể loại, canh lề &amp; ngắt đoạn)' supertip='Tự động nhận diện thể loại văn bản (Công văn, Quyết định, Tờ trình, Báo cáo, Kế hoạch, Giáo án 5512...), tự ngắt/gộp đoạn thông minh, dựng bảng Quốc hiệu &amp; Chữ ký, tự canh lề A4, bảng biểu, số trang và sửa chính tả chỉ với 1 Click.' />
          <button id='btnCopyFormat' label='Copy định dạng' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Copy toàn bộ định dạng từ 1 văn bản có sẵn' supertip='Trích xuất khổ giấy, lề trang, phông chữ, giãn dòng, đề mục, số trang &amp; bảng biểu từ tệp Word mẫu hoặc văn bản đang mở khác để áp dụng 1-Click sang văn bản hiện tại.' />
          <button id='btnReviewPanel' label='Bảng điều khiển' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Mở bảng điều khiển rà soát bên phải Word' supertip='Mở/tắt bảng rà soát thể thức chi tiết, chọn hồ sơ cơ quan, quy chuẩn, kho biểu mẫu và Trợ lý AI.' />
          <menu id='mnuStandard' label='Quy chuẩn' size='large' getImage='GetRibbonImage' screentip='Chọn quy chuẩn thể thức áp dụng'>
            <button id='btnStdPRIRENIA0' label='Hành chính (NĐ 30)' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStdHD05' label='VB Đảng (HD 05)' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStdTT68' label='Bộ Quốc phòng (TT 68)' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStdHD29' label='VB Đoàn (HD 29)' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStdCV5512' label='Giáo án (CV 5512)' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStdCAND' label='Công an nhân dân (CAND)' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStdQD933' label='Công đoàn (QĐ 933)' getImage='GetRibbonImage' onAction='OnRibbonAction' />
          </menu>
        </group>
        <group id='grpFormat' label='Trang &amp; Định dạng'>
          <button id='btnPageMargin' label='Khổ A4 &amp; Lề' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Chuẩn hóa khổ giấy A4 &amp; căn lề NĐ 30' supertip='Thiết lập khổ giấy A4 (210×297mm) và lề chuẩn Phụ lục I NĐ 30 (Trên/Dưới 20–25mm, Trái 30–35mm, Phải 15–20mm).' />
          <button id='btnFontPara' label='Phông &amp; Đoạn văn' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Chuẩn hóa phông Times New Roman &amp; giãn đoạn' supertip='Đưa toàn bộ nội dung về phông Times New Roman màu đen, cỡ chữ chuẩn, thụt đầu dòng 1,27cm và giãn đoạn chuẩn NĐ 30.' />
          <button id='btnPageNumber' label='Đánh số trang' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Đánh số trang giữa lề trên (ẩn trang 1)' supertip='Đánh số trang bằng chữ số Ả Rập căn giữa theo chiều ngang trong phần lề trên và tự động ẩn ở trang đầu tiên.' />
          <button id='btnInsertToc' label='Tạo Mục lục' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Tạo Mục lục tự động 1-Click chuẩn Times New Roman' supertip='Tự nhận diện cấu trúc PHẦN / CHƯƠNG / I. / 1. / 1.1. và chèn hoặc cập nhật Mục lục đúng phông Times New Roman đen chuẩn NĐ 30.' />
          <button id='btnFormatTables' label='Chuẩn hóa bảng' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Chuẩn hóa Bảng biểu Hành chính (1-Click)' supertip='Ép vừa khít trang A4, lặp tiêu đề hàng 1 khi sang trang, chống cắt đôi dòng, kẻ viền 0.5pt và tự căn giữa STT, căn phải cột số/tiền.' />
          <button id='btnLandscapeTable' label='Xoay ngang bảng' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Tách Section &amp; xoay trang ngang A4 cho bảng rộng' supertip='Tự động ngắt Section trước/sau bảng biểu đang chọn và xoay ngang khổ A4 theo đúng Phụ lục I NĐ 30.' />
        </group>
        <group id='grpClean' label='Dọn sạch &amp; Tiện ích'>
          <button id='btnConvertLegacy' label='Đổi mã Unicode' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Chuyển mã font cũ TCVN3 / VNI sang Unicode' supertip='Tự động nhận diện văn bản dùng font .VnTime, .VnTimeH, VNI-Times và chuyển sang chuẩn Unicode Times New Roman.' />
          <button id='btnRemoveExtraSpaces' label='Xóa khoảng thừa' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Xóa khoảng trắng &amp; dòng trống dư thừa' supertip='Xóa khoảng trắng lặp, khoảng trắng đầu/cuối dòng, khoảng trắng sai trước dấu câu và dòng trống thừa mà vẫn giữ nguyên in đậm/nghiêng.' />
          <button id='btnDeleteBlankPages' label='Xóa trang trắng' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Xóa các trang trắng dư thừa' supertip='Tự động phát hiện và xóa các trang trống, ngắt trang hoặc dòng trống đẩy sang trang mới.' />
          <button id='btnNumberToWords' label='Đọc số thành tiền' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Đọc số tiền bôi đen thành chữ tiếng Việt' supertip='Bôi đen số tiền bằng số (ví dụ: 2.345.000 đồng) để tự động chèn phần đọc bằng chữ in nghiêng trong ngoặc đơn ngay phía sau.' />
        </group>
        <group id='grpLibrary' label='Biểu mẫu &amp; Pháp lý'>
          <menu id='mnuTemplates' label='Kho biểu mẫu' size='large' getImage='GetRibbonImage' screentip='Kho Biểu Mẫu Chuẩn (8 Nhóm) &amp; Kho Biểu Mẫu Của Tôi'>
            <button id='btnOpenStdLibrary' label='Kho Biểu Mẫu Chuẩn Quốc Gia (8 Nhóm)...' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnOpenMyLibrary' label='Kho Biểu Mẫu Của Tôi (13+ Mẫu)...' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <menuSeparator id='sepLib1' />
            <button id='btnQuocHieu' label='Chèn Tiêu đề cơ quan &amp; Quốc hiệu' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnAppendix' label='Chèn trang Phụ lục I mới' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <menuSeparator id='sepTpl' />
            <menu id='mnuMyQuickTemplates' label='Mở nhanh Kho Biểu Mẫu Của Tôi (13 mẫu)' getImage='GetRibbonImage'>
" + sb.ToString() + @"            </menu>
          </menu>
          <menu id='mnuStamps' label='Độ khẩn &amp; Dấu' size='large' getImage='GetRibbonImage' screentip='Chèn nhanh Độ khẩn, Độ mật &amp; Dấu Bản sao (SAO Y, SAO LỤC, TRÍCH SAO)'>
            <button id='btnStampHoaToc' label='Độ khẩn: HỎA TỐC' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampThuongKhan' label='Độ khẩn: THƯỢNG KHẨN' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampKhan' label='Độ khẩn: KHẨN' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <menuSeparator id='sepStamp1' />
            <button id='btnStampMat' label='Độ mật: MẬT' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampToiMat' label='Độ mật: TỐI MẬT' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampTuyetMat' label='Độ mật: TUYỆT MẬT' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampNoiBo' label='LƯU HÀNH NỘI BỘ' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampTraLai' label='XEM XONG TRẢ LẠI' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <menuSeparator id='sepStamp2' />
            <button id='btnStampSaoY' label='Dấu Bản sao: SAO Y' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampSaoLuc' label='Dấu Bản sao: SAO LỤC' getImage='GetRibbonImage' onAction='OnRibbonAction' />
            <button id='btnStampTrichSao' label='Dấu Bản sao: TRÍCH SAO' getImage='GetRibbonImage' onAction='OnRibbonAction' />
          </menu>
          <button id='btnLegalBasis' label='Căn cứ Pháp lý' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Kho Căn cứ mẫu &amp; Cảnh báo văn bản hết hiệu lực' supertip='Chèn nhanh các bộ Căn cứ chuẩn NĐ 30 và phát hiện viện dẫn Luật/Nghị định cũ đã hết hiệu lực (Luật Đất đai 2013, NĐ 47/2014...).' />
        </group>
      </tab>
      <tab id='tabPRIRENIA0Tools' label='Chuẩn hóa VB tools'>
        <group id='grpReviewTools' label='Rà soát &amp; Đối chiếu'>
          <button id='btnCrossCheck' label='Kiểm tra chéo' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Đối chiếu Số tiền ↔ Chữ đọc, Tổng bảng &amp; Điều/Phụ lục' supertip='Tự động phát hiện lệch giữa số tiền và chữ đọc trong ngoặc, kiểm tra phép cộng tổng trong bảng biểu và cảnh báo thiếu Điều/Phụ lục khi viện dẫn.' />
          <button id='btnCompareDrafts' label='So sánh Dự thảo' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Đối chiếu 2 bản dự thảo &amp; Xuất Bảng Giải trình' supertip='So sánh bản dự thảo trước và bản mới, tự động xuất Bảng tổng hợp tiếp thu – giải trình chỉnh sửa ra Word (khổ A4 ngang).' />
          <button id='btnDiffPreview' label='Duyệt chính tả' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Xem trước &amp; duyệt sửa chính tả, viết hoa NĐ 30' supertip='Đối chiếu Trước / Sau từng đoạn lỗi chính tả, dấu câu, ngày tháng và viết hoa Phụ lục II trước khi áp dụng.' />
          <button id='btnAddComments' label='Gắn ghi chú lỗi' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Gắn ghi chú (Comments) tại các vị trí lỗi' supertip='Đánh dấu ghi chú nhận xét trực tiếp vào lề phải tài liệu Word tại các vị trí sai thể thức hoặc chính tả.' />
          <button id='btnClearComments' label='Xóa ghi chú' size='normal' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Xóa toàn bộ ghi chú (Comments)' supertip='Dọn sạch toàn bộ ghi chú nhận xét trong tài liệu Word.' />
        </group>
        <group id='grpAiTools' label='Trợ lý AI'>
          <button id='btnAiReview' label='Trợ lý AI' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Soạn thảo &amp; Rà soát văn bản bằng AI' supertip='Rà soát văn phong công vụ toàn diện theo từng thẻ đề xuất và hỗ trợ tự động soạn thảo văn bản theo khung NĐ 30.' />
        </group>
        <group id='grpRelease' label='Phát hành &amp; Xử lý hàng loạt'>
          <button id='btnReleasePackage' label='Đóng gói Ký số' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Dọn dữ liệu ẩn &amp; Xuất cặp .docx + .pdf ký số' supertip='Xóa sạch Comments, Track Changes, Metadata ẩn, nối dòng PDF và xuất file .docx + .pdf đặt tên chuẩn Phụ lục IV NĐ 30.' />
          <button id='btnBatchFolder' label='Xử lý Thư mục' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Chuẩn hóa &amp; Xuất PDF hàng loạt cả thư mục' supertip='Tự động chuẩn hóa thể thức, bảng biểu, dọn dữ liệu ẩn và xuất đồng loạt .docx + .pdf ký số cho hàng chục tệp trong thư mục.' />
        </group>
        <group id='grpConfig' label='Hệ thống &amp; Bản quyền'>
          <button id='btnSettings' label='Thông số &amp; Hồ sơ' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Thiết lập Hồ sơ Cơ quan &amp; Thông số lề/chữ' supertip='Quản lý danh sách nhiều Hồ sơ Cơ quan (Tên đơn vị, Ký hiệu, Địa danh, Người ký), thông số định dạng và cấu hình API AI.' />
          <button id='btnLicense' label='Bản quyền' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Quản lý &amp; kích hoạt bản quyền (hỗ trợ VietQR tự động)' supertip='Xem mã máy HWID, kích hoạt Online/Offline, đổi máy hoặc quét mã VietQR để tự động nhận Key kích hoạt.' />
          <button id='btnCheckUpdate' label='Cập nhật' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Kiểm tra &amp; Cập nhật phiên bản mới (1-Click)' supertip='Kiểm tra bản phát hành mới nhất từ máy chủ và tự động tải về nâng cấp chỉ với 1 Click.' />
          <button id='btnAbout' label='Tác giả' size='large' getImage='GetRibbonImage' onAction='OnRibbonAction' screentip='Thông tin tác giả &amp; hỗ trợ kỹ thuật' supertip='Tác giả: Nguyễn Minh Anh • Điện thoại / Zalo: 0900000000 • Email: support@vendor.example' />
        </group>
      </tab>
    </tabs>
  </ribbon>
</customUI>";
        }
    }

    /// <summary>
    /// Exists only to reach GetIPictureDispFromPicture, a protected static member of AxHost that
    /// code outside a subclass cannot call. Deriving from AxHost is what makes the call legal. The
    /// class is never instantiated for hosting any control.
    /// </summary>
    internal sealed class RibbonIconConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// AxHost has no parameterless constructor and expects a class id string. The private
        /// constructor satisfies the base call with an empty string and also stops any outside code
        /// from creating an instance.
        /// </summary>
        private RibbonIconConverter() : base(string.Empty) { }
        /// <summary>
        /// Takes a managed image and returns it as an object holding the COM picture interface.
        /// This is the form that ribbon getImage callbacks hand back to the host. The caller keeps
        /// ownership of the Image passed in.
        /// </summary>
        public static object ToPictureDisp(Image image)
        {
            // Delegates entirely to the inherited AxHost helper; this method adds no checks or
            // caching of its own.
            return System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }
}

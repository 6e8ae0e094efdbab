using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    /// <summary>Nhóm mẫu theo quy định (PRIRENIA0 / HD05 / HD29 / TT68) cho backstage.</summary>
    public class StandardTemplateGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<StandardTemplateEntry> Templates { get; set; }

        /// <summary>
        /// Templates starts as an empty list, so it is never null on a new group.
        /// </summary>
        public StandardTemplateGroup()
        {
            Templates = new List<StandardTemplateEntry>();
        }
    }

    /// <summary>Một mẫu soạn nhanh theo quy định.</summary>
    public class StandardTemplateEntry
    {
        public string Id { get; set; }

        /// <summary>Id nhóm.</summary>
        public string GroupId { get; set; }

        /// <summary>Tên mẫu (hiển thị).</summary>
        public string Title { get; set; }

        /// <summary>Loại văn bản (viết hoa, dòng dưới Quốc hiệu).</summary>
        public string DocTypeUpper { get; set; }

        /// <summary>Chữ viết tắt tên loại văn bản trong số: CV / QĐ / TB...</summary>
        public string NumberAbbr { get; set; }

        public DocumentStandardType Standard { get; set; }

        /// <summary>Đơn xin cá nhân.</summary>
        public bool IsPersonalPetition { get; set; }

        /// <summary>Mẫu công văn.</summary>
        public bool IsCongVan { get; set; }

        /// <summary>Giáo án theo CV 5512.</summary>
        public bool IsLessonPlan5512 { get; set; }

        /// <summary>Placeholder tóm tắt trong mẫu.</summary>
        public string SummaryPlaceholder { get; set; }

        /// <summary>Các đoạn căn cứ / giới thiệu (mỗi chuỗi 1 đoạn).</summary>
        public string[] BodyParagraphs { get; set; }

        /// <summary>Mô tả ngắn trên backstage (tuỳ chọn).</summary>
        public string Description { get; set; }
    }

    /// <summary>Một mẫu trong thư viện cá nhân (có sẵn hoặc do người dùng thêm).</summary>
    public class MyTemplateItem
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }

        /// <summary>Tên file: Resource chính thức của add-in hoặc file do người dùng thêm.</summary>
        public string FileName { get; set; }

        /// <summary>Resource nhúng (khi tạo văn bản).</summary>
        public string BuiltInResourceId { get; set; }

        /// <summary>Đường dẫn đầy đủ (mẫu do người dùng thêm).</summary>
        public string CustomFilePath { get; set; }

        public bool IsBuiltIn { get; set; }

        public bool IsSpreadsheet { get; set; }
    }
}

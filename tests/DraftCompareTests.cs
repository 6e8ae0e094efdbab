using System.Collections.Generic;
using System.Linq;
using WordPRIRENIA0AddIn;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    public class DraftCompareTests
    {
        [Fact]
        public void CompareParagraphs_GivesAddedRemovedAndChangedRows()
        {
            var oldParas = new List<string> { "Điều 1. Phạm vi", "Nội dung cũ của điều 1.", "Điều 2. Hiệu lực", "Bị bỏ đi." };
            var newParas = new List<string> { "Điều 1. Phạm vi", "Nội dung mới của điều 1.", "Điều 2. Hiệu lực", "Đoạn thêm mới." , "Đoạn thêm nữa." };

            List<DraftDiffRow> rows = DraftCompareService.CompareParagraphs(oldParas, newParas);

            Assert.Contains(rows, r => r.ChangeType == "Sửa đổi" && r.OldText == "Nội dung cũ của điều 1." && r.NewText == "Nội dung mới của điều 1.");
            Assert.Contains(rows, r => r.ChangeType == "Bổ sung" && r.NewText == "Đoạn thêm nữa.");
            Assert.DoesNotContain(rows, r => r.OldText == "Điều 1. Phạm vi");
            Assert.Equal(Enumerable.Range(1, rows.Count), rows.Select(r => r.Index));
        }
    }
}

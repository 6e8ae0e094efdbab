/*
 * Builds the fixed catalogue of Vietnamese document templates entirely as in-memory data. One
 * private static method creates an empty list, fills eight StandardTemplateGroup objects in turn,
 * and appends them in order G1 to G8. Each group carries its own list of StandardTemplateEntry
 * items. No state is shared: every call allocates new groups, entries, lists and paragraph arrays,
 * so a caller can modify the result without affecting later calls. Every entry repeats its parent
 * group's Id in GroupId and names a DocumentStandardType. The flags IsCongVan, IsPersonalPetition
 * and IsLessonPlan5512 are set to true only on the letter, petition and lesson-plan entries.
 */
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
	public static partial class TemplateLibraryService
	{
		/// <summary>
		/// Produces the eight groups holding 32 entries in total: 3, 10, 3, 3, 4, 3, 3 and 3 from
		/// group 1 to group 8. Group Ids and entry Ids are all distinct within the returned data.
		/// Each entry's GroupId equals the Id of the group whose Templates list contains it. Anyone
		/// adding an entry should keep both of these properties, because they hold for every entry
		/// built here. The method reads no input and has no branches, so its result is the same on
		/// every call. Only the object identities change from one call to the next.
		/// </summary>
		private static List<StandardTemplateGroup> BuildEightGroups()
		{
			// The list starts empty and receives exactly eight Add calls, one after each group's
			// object initializer finishes. Because the initializer builds the group's Templates
			// list in the same expression, each group is already complete when it is added, and
			// the list is never left holding a half-filled group. Groups keep the order in which
			// they are added, so index 0 is G1_THIDUA and index 7 is G8_CHUYENNGANH. Any caller
			// that relies on positions depends on this sequence. Moving a block changes those
			// positions but not the contents.
			var groups = new List<StandardTemplateGroup>();

			// =====================================================================
			// NHÓM 1: NGHỊ ĐỊNH 152/2025 – THI ĐUA KHEN THƯỞNG
			// =====================================================================
			var g1 = new StandardTemplateGroup
			{
				Id = "G1_THIDUA",
				Title = "1. Thi đua – Khen thưởng (NĐ 152/2025)",
				Description = "Mẫu hồ sơ đề nghị, quyết định và báo cáo thành tích khen thưởng theo NĐ 152/2025 & NĐ 30/2020.",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						// The first entry shows the field pattern most entries follow. The Id
						// prefix names the group (TD_, HC_, QD_, CA_, DANG_, DOAN_, CN_, and GD_
						// or CD_). DocTypeUpper holds the document type already in capitals.
						// NumberAbbr holds the short symbol, here TTr. SummaryPlaceholder holds
						// the subject line. BodyParagraphs is an array with one string per
						// paragraph, in which runs of dots mark the blanks a user fills in. In
						// every non-empty body built here, the last paragraph ends with the
						// literal ./. characters.
						Id = "TD_TOTRINH",
						GroupId = "G1_THIDUA",
						Title = "Tờ trình đề nghị khen thưởng",
						DocTypeUpper = "TỜ TRÌNH",
						NumberAbbr = "TTr",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Về việc đề nghị tặng Giấy khen cho tập thể, cá nhân có thành tích xuất sắc năm 2026",
						Description = "Tờ trình gửi Hội đồng TĐKT & Thủ trưởng cơ quan xét khen thưởng.",
						BodyParagraphs = new[]
						{
							"Kính gửi: Chủ tịch ...................................................................",
							"Căn cứ Luật Thi đua, khen thưởng ngày 15 tháng 6 năm 2022;",
							"Căn cứ Nghị định số 152/2025/NĐ-CP của Chính phủ quy định chi tiết thi hành Luật Thi đua, khen thưởng;",
							"Căn cứ Biên bản họp xét của Hội đồng Thi đua – Khen thưởng ngày .... tháng .... năm 2026,",
							"Bộ phận Tổ chức – Hành chính kính trình Chủ tịch xem xét, quyết định khen thưởng các tập thể, cá nhân có thành tích tiêu biểu năm 2026 như sau:",
							"1. Danh hiệu Lao động tiên tiến: .... cá nhân (có danh sách kèm theo).",
							"2. Giấy khen của Thủ trưởng cơ quan: .... tập thể và .... cá nhân./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "TD_QUYETDINH",
						GroupId = "G1_THIDUA",
						Title = "Quyết định khen thưởng (Giấy khen / Danh hiệu)",
						DocTypeUpper = "QUYẾT ĐỊNH",
						NumberAbbr = "QĐ",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Về việc tặng Giấy khen cho tập thể, cá nhân có thành tích xuất sắc năm 2026",
						Description = "Quyết định khen thưởng kèm mức thưởng theo quy định.",
						BodyParagraphs = new[]
						{
							"THỦ TRƯỞNG ĐƠN VỊ",
							"Căn cứ chức năng, nhiệm vụ và quyền hạn của ........................................;",
							"Căn cứ Luật Thi đua, khen thưởng ngày 15 tháng 6 năm 2022 và Nghị định số 152/2025/NĐ-CP;",
							"Theo đề nghị của Hội đồng Thi đua – Khen thưởng,",
							"QUYẾT ĐỊNH:",
							"Điều 1. Tặng Giấy khen cho .... tập thể và .... cá nhân có thành tích xuất sắc trong công tác năm 2026 (có danh sách kèm theo).",
							"Điều 2. Mức tiền thưởng kèm theo được chi trả từ Quỹ Thi đua – Khen thưởng theo quy định hiện hành.",
							"Điều 3. Chánh Văn phòng, Kế toán trưởng và các tập thể, cá nhân có tên tại Điều 1 chịu trách nhiệm thi hành Quyết định này./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "TD_BAOCAO_THANHTICH",
						GroupId = "G1_THIDUA",
						Title = "Báo cáo thành tích đề nghị khen thưởng",
						DocTypeUpper = "BÁO CÁO THÀNH TÍCH",
						NumberAbbr = "BC",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Đề nghị xét tặng Giấy khen năm 2026",
						Description = "Mẫu báo cáo thành tích cá nhân / tập thể chuẩn thể thức.",
						BodyParagraphs = new[]
						{
							"I. SƠ LƯỢC LÝ LỊCH / ĐẶC ĐIỂM ĐƠN VỊ",
							"- Họ và tên (hoặc Tên tập thể): ....................................................................",
							"- Chức vụ, đơn vị công tác: ...........................................................................",
							"II. THÀNH TÍCH ĐẠT ĐƯỢC",
							"1. Kết quả thực hiện nhiệm vụ chuyên môn được giao: .......................................",
							"2. Sáng kiến, cải tiến lề lối làm việc, chuyển đổi số: .......................................",
							"III. CÁC HÌNH THỨC ĐÃ ĐƯỢC KHEN THƯỞNG: ................................................../."
						}
					}
				}
			};
			// Group 1 holds three commendation templates, and all of them use the PRIRENIA0_HanhChinh
			// standard.
			groups.Add(g1);

			// =====================================================================
			// NHÓM 2: VĂN BẢN HÀNH CHÍNH GỐC CƠ QUAN NĐ 30/2020
			// =====================================================================
			var g2 = new StandardTemplateGroup
			{
				Id = "G2_PRIRENIA0",
				Title = "2. Văn bản Hành chính (NĐ 30/2020)",
				Description = "Đầy đủ 10 loại văn bản hành chính thông dụng nhất theo Nghị định 30/2020/NĐ-CP.",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						// This is the first of six entries with IsCongVan = true: HC_CONGVAN,
						// QD_CONGVAN_TT68, CA_CONGVAN, DANG_CONGVAN, DOAN_CONGVAN and
						// CD_CONGVAN_933. All six leave DocTypeUpper empty. Four of them also
						// leave NumberAbbr empty, while the Party and Youth Union letters set it
						// to CV. Each letter's SummaryPlaceholder begins with V/v, and each body
						// opens with a Kính gửi line. The Description notes that a letter's
						// subject line sits beneath its number and symbol, not under a type
						// heading.
						Id = "HC_CONGVAN",
						GroupId = "G2_PRIRENIA0",
						Title = "Công văn hành chính",
						DocTypeUpper = "",
						NumberAbbr = "",
						IsCongVan = true,
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "V/v phối hợp thực hiện ................................................",
						Description = "Công văn trao đổi công việc (trích yếu đặt dưới Số/ký hiệu).",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Thực hiện ...........................................................................................................",
							"Đề nghị quý cơ quan, đơn vị quan tâm phối hợp thực hiện các nội dung trên và phản hồi kết quả về đơn vị trước ngày .... tháng .... năm 2026./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_QUYETDINH",
						GroupId = "G2_PRIRENIA0",
						Title = "Quyết định hành chính (cá biệt)",
						DocTypeUpper = "QUYẾT ĐỊNH",
						NumberAbbr = "QĐ",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Về việc ...................................................................",
						Description = "Quyết định ban hành quy chế, thành lập tổ công tác hoặc phê duyệt.",
						BodyParagraphs = new[]
						{
							"THỦ TRƯỞNG ĐƠN VỊ",
							"Căn cứ .............................................................................................................;",
							"Theo đề nghị của ............................................................................................,",
							"QUYẾT ĐỊNH:",
							"Điều 1. ............................................................................................................",
							"Điều 2. Quyết định này có hiệu lực thi hành kể từ ngày ký./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_TOTRINH",
						GroupId = "G2_PRIRENIA0",
						Title = "Tờ trình",
						DocTypeUpper = "TỜ TRÌNH",
						NumberAbbr = "TTr",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Về việc đề nghị phê duyệt .............................................",
						Description = "Tờ trình đề xuất chủ trương, dự toán hoặc phương án.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Thực hiện nhiệm vụ công tác năm 2026, đơn vị kính trình cấp có thẩm quyền xem xét, phê duyệt các nội dung sau:",
							"I. SỰ CẦN THIẾT BAN HÀNH / CĂN CỨ ĐỀ XUẤT",
							"1. Cơ sở pháp lý: ...............................................................................................",
							"II. NỘI DUNG ĐỀ NGHỊ PHÊ DUYỆT",
							"1. ...................................................................................................................../."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_BAOCAO",
						GroupId = "G2_PRIRENIA0",
						Title = "Báo cáo định kỳ / chuyên đề",
						DocTypeUpper = "BÁO CÁO",
						NumberAbbr = "BC",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Kết quả thực hiện công tác ............................................",
						Description = "Báo cáo kết quả thực hiện nhiệm vụ, tồn tại và kiến nghị.",
						BodyParagraphs = new[]
						{
							"I. KẾT QUẢ THỰC HIỆN",
							"1. Công tác chỉ đạo, điều hành: ........................................................................",
							"2. Kết quả cụ thể trên các lĩnh vực: ................................................................",
							"II. KHÓ KHĂN, VƯỚNG MẮC VÀ PHƯƠNG HƯỚNG THỜI GIAN TỚI",
							"1. Tồn tại, hạn chế: ..........................................................................................",
							"2. Kiến nghị, đề xuất: ....................................................................................../."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_KEHOACH",
						GroupId = "G2_PRIRENIA0",
						Title = "Kế hoạch triển khai công tác",
						DocTypeUpper = "KẾ HOẠCH",
						NumberAbbr = "KH",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Triển khai thực hiện nhiệm vụ .......................................",
						Description = "Kế hoạch gồm Mục đích, Nhiệm vụ, Tiến độ và Tổ chức thực hiện.",
						BodyParagraphs = new[]
						{
							"I. MỤC ĐÍCH, YÊU CẦU",
							"1. Mục đích: .....................................................................................................",
							"II. NỘI DUNG VÀ TIẾN ĐỘ THỰC HIỆN",
							"1. .....................................................................................................................",
							"III. TỔ CHỨC THỰC HIỆN",
							"Các phòng, ban chuyên môn căn cứ kế hoạch này nghiêm túc triển khai thực hiện./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_THONGBAO",
						GroupId = "G2_PRIRENIA0",
						Title = "Thông báo kết luận / lịch làm việc",
						DocTypeUpper = "THÔNG BÁO",
						NumberAbbr = "TB",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Kết luận cuộc họp / Lịch nghỉ lễ .................................",
						Description = "Thông báo kết luận họp giao ban hoặc thông báo hành chính.",
						BodyParagraphs = new[]
						{
							"Ngày .... tháng .... năm 2026, Lãnh đạo cơ quan đã chủ trì cuộc họp giao ban triển khai nhiệm vụ. Sau khi nghe báo cáo của các đơn vị, Lãnh đạo kết luận như sau:",
							"1. .....................................................................................................................",
							"2. .....................................................................................................................",
							"Văn phòng thông báo để các cơ quan, đơn vị biết và tổ chức thực hiện./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_BIENBAN",
						GroupId = "G2_PRIRENIA0",
						Title = "Biên bản cuộc họp / làm việc",
						DocTypeUpper = "BIÊN BẢN",
						NumberAbbr = "BB",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Cuộc họp ...................................................................",
						Description = "Biên bản họp có Thành phần, Nội dung, Kết luận & Chữ ký 2 bên.",
						BodyParagraphs = new[]
						{
							"Hôm nay, vào lúc .... giờ .... ngày .... tháng .... năm 2026, tại ..............................",
							"I. THÀNH PHẦN THAM DỰ",
							"1. Ông/Bà: .................................................... – Chủ trì cuộc họp.",
							"2. Ông/Bà: .................................................... – Thư ký ghi biên bản.",
							"II. NỘI DUNG LÀM VIỆC",
							"1. .....................................................................................................................",
							"Cuộc họp kết thúc vào lúc .... giờ .... cùng ngày, biên bản được thông qua và nhất trí ký tên./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_GIAYMOI",
						GroupId = "G2_PRIRENIA0",
						Title = "Giấy mời họp / hội nghị",
						DocTypeUpper = "GIẤY MỜI",
						NumberAbbr = "GM",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Tham dự cuộc họp ......................................................",
						Description = "Giấy mời gồm Thành phần, Thời gian, Địa điểm rõ ràng.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Đơn vị trân trọng kính mời Quý đại biểu đến tham dự cuộc họp:",
							"- Nội dung: ........................................................................................................",
							"- Thời gian: .... giờ .... ngày .... tháng .... năm 2026.",
							"- Địa điểm: Phòng họp ........................................................................................",
							"Rất hân hạnh được đón tiếp./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_GIAYGIOITHIEU",
						GroupId = "G2_PRIRENIA0",
						Title = "Giấy giới thiệu công tác",
						DocTypeUpper = "GIẤY GIỚI THIỆU",
						NumberAbbr = "GGT",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "",
						Description = "Giấy giới thiệu cán bộ đi liên hệ công tác.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Đơn vị trân trọng giới thiệu Ông/Bà: ...................................................................",
							"Chức vụ: ................................................ Đơn vị công tác: ...............................",
							"Được cử đến liên hệ công tác về việc: ..................................................................",
							"Đề nghị quý cơ quan tạo điều kiện giúp đỡ Ông/Bà hoàn thành nhiệm vụ.",
							"Giấy giới thiệu có giá trị đến hết ngày .... tháng .... năm 2026./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "HC_GIAYNGHIPHEP",
						GroupId = "G2_PRIRENIA0",
						Title = "Giấy nghỉ phép cơ quan",
						DocTypeUpper = "GIẤY NGHỈ PHÉP",
						NumberAbbr = "GNP",
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "",
						Description = "Giấy nghỉ phép năm do cơ quan cấp cho công chức/viên chức.",
						BodyParagraphs = new[]
						{
							"Căn cứ quy định về chế độ nghỉ phép đối với cán bộ, công chức, viên chức;",
							"Xét đơn xin nghỉ phép của Ông/Bà ....................................................................,",
							"Cơ quan đồng ý cho Ông/Bà ......................................... (Chức vụ: ....................) được nghỉ phép năm 2026 trong thời gian .... ngày, từ ngày ..../..../2026 đến hết ngày ..../..../2026.",
							"Nơi nghỉ phép: ................................................................................................../."
						}
					}
				}
			};
			// Group 2 is added second and holds ten entries, matching the count its Description
			// states. All ten use PRIRENIA0_HanhChinh. Two of them, HC_GIAYGIOITHIEU and
			// HC_GIAYNGHIPHEP, have an empty SummaryPlaceholder. The decision template follows the
			// layout used by the decisions in groups 1, 3, 4 and 6: an uppercase authority line
			// first, then the Căn cứ and Theo đề nghị lines, then the line QUYẾT ĐỊNH:, and
			// finally numbered Điều articles.
			groups.Add(g2);

			// =====================================================================
			// NHÓM 3: QUÂN ĐỘI NHÂN DÂN – THÔNG TƯ 68/2023/TT-BQP
			// =====================================================================
			var g3 = new StandardTemplateGroup
			{
				Id = "G3_QUANDOI",
				Title = "3. Quân đội (Thông tư 68/2023/TT-BQP)",
				Description = "Mẫu văn bản chuẩn Bộ Quốc phòng theo Thông tư 68/2023/TT-BQP.",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						// All three group 3 entries use TT68_QuanDoi. This decision shares
						// DocTypeUpper and NumberAbbr with HC_QUYETDINH, so among those layout
						// fields the Standard value is the only difference between the military
						// and civil decisions. Its body replaces the civil authority line with CHỈ
						// HUY TRƯỞNG and cites the ministry circular as its first Căn cứ line.
						// Otherwise it keeps the same QUYẾT ĐỊNH: line followed by two Điều
						// articles.
						Id = "QD_QUYETDINH_TT68",
						GroupId = "G3_QUANDOI",
						Title = "Quyết định (Quân đội TT 68)",
						DocTypeUpper = "QUYẾT ĐỊNH",
						NumberAbbr = "QĐ",
						Standard = DocumentStandardType.TT68_QuanDoi,
						SummaryPlaceholder = "Về việc ...................................................................",
						Description = "Quyết định chỉ huy, khen thưởng hoặc điều động theo TT 68.",
						BodyParagraphs = new[]
						{
							"CHỈ HUY TRƯỞNG",
							"Căn cứ Thông tư số 68/2023/TT-BQP ngày 26 tháng 9 năm 2023 của Bộ trưởng Bộ Quốc phòng;",
							"Theo đề nghị của ............................................................................................,",
							"QUYẾT ĐỊNH:",
							"Điều 1. ............................................................................................................",
							"Điều 2. Các cơ quan, đơn vị liên quan chịu trách nhiệm thi hành Quyết định này./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "QD_CONGVAN_TT68",
						GroupId = "G3_QUANDOI",
						Title = "Công văn (Quân đội TT 68)",
						DocTypeUpper = "",
						NumberAbbr = "",
						IsCongVan = true,
						Standard = DocumentStandardType.TT68_QuanDoi,
						SummaryPlaceholder = "V/v triển khai thực hiện nhiệm vụ quốc phòng, quân sự",
						Description = "Công văn hành chính quân sự chuẩn TT 68/2023.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Thực hiện Chỉ thị, Kế hoạch công tác quân sự, quốc phòng năm 2026, đơn vị đề nghị các cơ quan, phân đội triển khai thực hiện tốt các nội dung sau:",
							"1. .....................................................................................................................",
							"2. Báo cáo kết quả thực hiện về Ban Tham mưu theo quy định./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "QD_KEHOACH_TT68",
						GroupId = "G3_QUANDOI",
						Title = "Kế hoạch công tác quân sự cấp xã (TT 68)",
						DocTypeUpper = "KẾ HOẠCH",
						NumberAbbr = "KH",
						Standard = DocumentStandardType.TT68_QuanDoi,
						SummaryPlaceholder = "Huấn luyện dân quân tự vệ năm 2026",
						Description = "Mẫu kế hoạch quân sự địa phương theo TT 68/2023.",
						BodyParagraphs = new[]
						{
							"I. MỤC ĐÍCH, YÊU CẦU",
							"Nâng cao chất lượng tổng hợp và khả năng sẵn sàng chiến đấu của lực lượng dân quân tự vệ.",
							"II. NỘI DUNG, THỜI GIAN VÀ ĐỊA ĐIỂM",
							"1. Đối tượng huấn luyện: ..................................................................................",
							"III. TỔ CHỨC BẢO ĐẢM VÀ THỰC HIỆN: ............................................................/."
						}
					}
				}
			};
			// Group 3 is added third, after the two groups that use PRIRENIA0_HanhChinh. It is the
			// first group whose entries all carry a different DocumentStandardType. A lookup by
			// index would therefore find the military templates at position 2. Because each entry
			// stores its own Standard, moving this block would change only the group order, not
			// how any entry is tagged.
			groups.Add(g3);

			// =====================================================================
			// NHÓM 4: CÔNG AN NHÂN DÂN – THÔNG TƯ 26/2019/TT-BCA
			// =====================================================================
			var g4 = new StandardTemplateGroup
			{
				Id = "G4_CAND",
				Title = "4. Công an nhân dân (TT 26/2019/TT-BCA)",
				Description = "Mẫu văn bản ngành Công an nhân dân cấp đơn vị & cấp xã theo Thông tư 26/2019/TT-BCA.",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						Id = "CA_CONGVAN",
						GroupId = "G4_CAND",
						Title = "Công văn (Công an nhân dân)",
						DocTypeUpper = "",
						NumberAbbr = "",
						IsCongVan = true,
						Standard = DocumentStandardType.TT26_CAND,
						SummaryPlaceholder = "V/v tăng cường bảo đảm an ninh, trật tự trên địa bàn",
						Description = "Công văn chuẩn Thông tư 26/2019/TT-BCA.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Thực hiện kế hoạch công tác bảo đảm an ninh, trật tự năm 2026, đơn vị đề nghị triển khai thực hiện một số nhiệm vụ trọng tâm sau:",
							"1. Chủ động nắm chắc tình hình, phòng ngừa và đấu tranh với các loại tội phạm.",
							"2. Định kỳ báo cáo kết quả thực hiện về Đội Tổng hợp theo quy định./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "CA_QUYETDINH",
						GroupId = "G4_CAND",
						Title = "Quyết định (Công an nhân dân)",
						DocTypeUpper = "QUYẾT ĐỊNH",
						NumberAbbr = "QĐ",
						Standard = DocumentStandardType.TT26_CAND,
						SummaryPlaceholder = "Về việc thành lập Tổ công tác bảo đảm trật tự an toàn giao thông",
						Description = "Quyết định chuẩn Thông tư 26/2019/TT-BCA.",
						BodyParagraphs = new[]
						{
							"TRƯỞNG ĐƠN VỊ",
							"Căn cứ Thông tư số 26/2019/TT-BCA của Bộ trưởng Bộ Công an quy định về công tác văn thư trong Công an nhân dân;",
							"Theo đề nghị của Đội Tổng hợp,",
							"QUYẾT ĐỊNH:",
							"Điều 1. ............................................................................................................",
							"Điều 2. Quyết định này có hiệu lực kể từ ngày ký./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "CA_BAOCAO",
						GroupId = "G4_CAND",
						Title = "Báo cáo tình hình ANTT (CAND)",
						DocTypeUpper = "BÁO CÁO",
						NumberAbbr = "BC",
						Standard = DocumentStandardType.TT26_CAND,
						SummaryPlaceholder = "Tình hình, kết quả công tác bảo đảm an ninh, trật tự tháng .../2026",
						Description = "Mẫu báo cáo định kỳ ngành Công an.",
						BodyParagraphs = new[]
						{
							"I. TÌNH HÌNH LIÊN QUAN ĐẾN AN NINH, TRẬT TỰ",
							"1. An ninh chính trị: .........................................................................................",
							"2. Trật tự, an toàn xã hội: ................................................................................",
							"II. KẾT QUẢ CÔNG TÁC ĐÃ TRIỂN KHAI VÀ KIẾN NGHỊ: ......................................./."
						}
					}
				}
			};
			// Group 4 is added fourth, so the police templates sit at index 3 of the returned
			// list. All three entries carry GroupId G4_CAND, matching the group's Id. The group's
			// Title and Description name the same circular that each entry's body cites.
			groups.Add(g4);

			// =====================================================================
			// NHÓM 5: VĂN BẢN ĐẢNG – HƯỚNG DẪN 05-HD/VPTW
			// =====================================================================
			var g5 = new StandardTemplateGroup
			{
				Id = "G5_DANG",
				Title = "5. Văn bản Đảng (HD 05-HD/VPTW)",
				Description = "Đảng Cộng sản Việt Nam (không gạch chân, số gạch ngang Số ...-CV/..., ...-QĐ/...).",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						// Party documents use HD05_Dang. The Description notes that the number
						// takes a hyphenated form with no underline, which sets them apart from
						// the PRIRENIA0 layout.
						Id = "DANG_QUYETDINH",
						GroupId = "G5_DANG",
						Title = "Quyết định của Đảng ủy / Chi bộ",
						DocTypeUpper = "QUYẾT ĐỊNH",
						NumberAbbr = "QĐ",
						Standard = DocumentStandardType.HD05_Dang,
						SummaryPlaceholder = "Về việc ban hành Quy chế làm việc nhiệm kỳ 2025 - 2030",
						Description = "Quyết định chuẩn Hướng dẫn 05-HD/VPTW.",
						BodyParagraphs = new[]
						{
							"- Căn cứ Điều lệ Đảng Cộng sản Việt Nam;",
							"- Căn cứ Quy định thi hành Điều lệ Đảng hiện hành;",
							"- Xét đề nghị của Văn phòng cấp ủy,",
							"QUYẾT ĐỊNH:",
							"Điều 1. Ban hành kèm theo Quyết định này ........................................................",
							"Điều 2. Các chi bộ và đảng viên trực thuộc chịu trách nhiệm thi hành Quyết định này./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "DANG_NGHIQUYET",
						GroupId = "G5_DANG",
						Title = "Nghị quyết của Đảng ủy / Chi bộ",
						DocTypeUpper = "NGHỊ QUYẾT",
						NumberAbbr = "NQ",
						Standard = DocumentStandardType.HD05_Dang,
						SummaryPlaceholder = "Về lãnh đạo thực hiện nhiệm vụ chính trị năm 2026",
						Description = "Nghị quyết sinh hoạt chi bộ / Ban Chấp hành Đảng bộ.",
						BodyParagraphs = new[]
						{
							"I. ĐÁNH GIÁ TÌNH HÌNH THỰC HIỆN THỜI GIAN QUA",
							"1. Ưu điểm: ........................................................................................................",
							"2. Hạn chế, nguyên nhân: ..................................................................................",
							"II. PHƯƠNG HƯỚNG, NHIỆM VỤ VÀ GIẢI PHÁP CHỦ YẾU",
							"1. .....................................................................................................................",
							"III. TỔ CHỨC THỰC HIỆN: Các đồng chí đảng viên nghiêm túc quán triệt và tổ chức thực hiện./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "DANG_CONGVAN",
						GroupId = "G5_DANG",
						Title = "Công văn của Đảng (Số ...-CV/...)",
						DocTypeUpper = "",
						NumberAbbr = "CV",
						IsCongVan = true,
						Standard = DocumentStandardType.HD05_Dang,
						SummaryPlaceholder = "V/v triển khai học tập, quán triệt Nghị quyết",
						Description = "Công văn Đảng chuẩn HD 05-HD/VPTW.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Thực hiện kế hoạch công tác của cấp ủy, Ban Thường vụ đề nghị các chi bộ trực thuộc nghiêm túc triển khai thực hiện các nội dung sau:",
							"1. .....................................................................................................................",
							"2. Báo cáo kết quả thực hiện về Văn phòng cấp ủy đúng thời gian quy định./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "DANG_BAOCAO",
						GroupId = "G5_DANG",
						Title = "Báo cáo công tác xây dựng Đảng",
						DocTypeUpper = "BÁO CÁO",
						NumberAbbr = "BC",
						Standard = DocumentStandardType.HD05_Dang,
						SummaryPlaceholder = "Kết quả công tác xây dựng Đảng quý .../2026",
						Description = "Báo cáo định kỳ cấp ủy theo HD 05.",
						BodyParagraphs = new[]
						{
							"I. CÔNG TÁC CHÍNH TRỊ, TƯ TƯỞNG VÀ TỔ CHỨC CÁN BỘ: ..................................",
							"II. CÔNG TÁC KIỂM TRA, GIÁM SÁT VÀ DÂN VẬN: ..............................................",
							"III. PHƯƠNG HƯỚNG, NHIỆM VỤ TRỌNG TÂM THỜI GIAN TỚI: ............................./."
						}
					}
				}
			};
			// Group 5 is added fifth and is the only group with four entries; all four use
			// HD05_Dang. Its decision has no uppercase authority line. The body begins directly
			// with Căn cứ lines, each prefixed with a dash, and then moves to QUYẾT ĐỊNH:.
			// DANG_CONGVAN is one of the two letters that keep NumberAbbr set to CV, and its Title
			// shows the hyphenated number form described in the group's Description.
			groups.Add(g5);

			// =====================================================================
			// NHÓM 6: VĂN BẢN ĐOÀN TNCS HỒ CHÍ MINH – HƯỚNG DẪN 29-HD/TWĐTN-VP
			// =====================================================================
			var g6 = new StandardTemplateGroup
			{
				Id = "G6_DOAN",
				Title = "6. Văn bản Đoàn TNCS (HD 29)",
				Description = "Văn bản Đoàn TNCS Hồ Chí Minh theo Hướng dẫn 29-HD/TWĐTN-VP.",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						// All three group 6 entries use HD29_Doan. The plan and letter Titles
						// contain the number forms ...-KH/ĐTN and ...-CV/ĐTN, but those forms
						// appear only in Title text. NumberAbbr holds just KH or CV, as in other
						// groups. The Youth Union decision opens with BAN THƯỜNG VỤ ĐOÀN and, like
						// the Party decision, prefixes its Căn cứ lines with a dash.
						Id = "DOAN_KEHOACH",
						GroupId = "G6_DOAN",
						Title = "Kế hoạch công tác Đoàn (Số ...-KH/ĐTN)",
						DocTypeUpper = "KẾ HOẠCH",
						NumberAbbr = "KH",
						Standard = DocumentStandardType.HD29_Doan,
						SummaryPlaceholder = "Tổ chức các hoạt động Tháng Thanh niên năm 2026",
						Description = "Kế hoạch hoạt động Đoàn chuẩn HD 29.",
						BodyParagraphs = new[]
						{
							"I. MỤC ĐÍCH, YÊU CẦU",
							"Phát huy vai trò xung kích, tình nguyện của đoàn viên, thanh niên tham gia phát triển kinh tế - xã hội.",
							"II. NỘI DUNG HOẠT ĐỘNG",
							"1. Tổ chức Lễ phát động và các đội hình thanh niên tình nguyện.",
							"III. TỔ CHỨC THỰC HIỆN: Các chi đoàn trực thuộc triển khai và báo cáo kết quả về Văn phòng Đoàn./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "DOAN_CONGVAN",
						GroupId = "G6_DOAN",
						Title = "Công văn Đoàn (Số ...-CV/ĐTN)",
						DocTypeUpper = "",
						NumberAbbr = "CV",
						IsCongVan = true,
						Standard = DocumentStandardType.HD29_Doan,
						SummaryPlaceholder = "V/v triển khai phong trào Tuổi trẻ sáng tạo năm 2026",
						Description = "Công văn Đoàn chuẩn HD 29.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Thực hiện Chương trình công tác Đoàn và phong trào thanh thiếu nhi năm 2026, Ban Chấp hành Đoàn đề nghị các đơn vị thực hiện tốt nội dung sau:",
							"1. ...................................................................................................................../."
						}
					},
					new StandardTemplateEntry
					{
						Id = "DOAN_QUYETDINH",
						GroupId = "G6_DOAN",
						Title = "Quyết định khen thưởng / chuẩn y Đoàn",
						DocTypeUpper = "QUYẾT ĐỊNH",
						NumberAbbr = "QĐ",
						Standard = DocumentStandardType.HD29_Doan,
						SummaryPlaceholder = "Về việc chuẩn y Ban Chấp hành Chi đoàn nhiệm kỳ 2026 - 2027",
						Description = "Quyết định chuẩn Hướng dẫn 29-HD/TWĐTN-VP.",
						BodyParagraphs = new[]
						{
							"BAN THƯỜNG VỤ ĐOÀN",
							"- Căn cứ Điều lệ Đoàn TNCS Hồ Chí Minh;",
							"- Xét đề nghị của Ban Chấp hành Chi đoàn,",
							"QUYẾT ĐỊNH:",
							"Điều 1. Công nhận Ban Chấp hành Chi đoàn gồm các đồng chí có tên sau: ............................",
							"Điều 2. Quyết định này có hiệu lực kể từ ngày ký./."
						}
					}
				}
			};
			// Group 6 is added sixth. The personal petition group built next is appended at index
			// 6, and its entries differ from all earlier ones in setting IsPersonalPetition and
			// leaving NumberAbbr unassigned. The plan, letter and decision entries here all carry
			// GroupId G6_DOAN, matching the group's Id.
			groups.Add(g6);

			// =====================================================================
			// NHÓM 7: ĐƠN THƯ & VĂN BẢN CÁ NHÂN (TIÊU NGỮ CĂN GIỮA)
			// =====================================================================
			var g7 = new StandardTemplateGroup
			{
				Id = "G7_CANHAN",
				Title = "7. Đơn thư & Văn bản cá nhân (Tiêu ngữ căn giữa)",
				Description = "Mẫu Đơn xin nghỉ phép, Đơn đề nghị, Bản tường trình có Quốc hiệu & Tiêu ngữ căn giữa trang.",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						// Personal petitions set IsPersonalPetition and never assign NumberAbbr,
						// so it keeps whatever default StandardTemplateEntry gives it. They still
						// use PRIRENIA0_HanhChinh as their Standard, so only the flag separates their
						// centred national motto layout from an agency letter.
						Id = "CN_DON_NGHIPHEP",
						GroupId = "G7_CANHAN",
						Title = "Đơn xin nghỉ phép cá nhân",
						DocTypeUpper = "ĐƠN XIN NGHỈ PHÉP",
						IsPersonalPetition = true,
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "",
						Description = "Quốc hiệu & Tiêu ngữ căn giữa trang, Kính gửi, Lý do, Ký tên người làm đơn.",
						BodyParagraphs = new[]
						{
							"Kính gửi: Thủ trưởng cơ quan / Trưởng phòng .............................................",
							"Tôi tên là: ................................................... Sinh ngày: ..../..../..........",
							"Chức vụ / Bộ phận công tác: .............................................................................",
							"Nay tôi làm đơn này kính đề nghị Lãnh đạo cho phép tôi được nghỉ phép trong thời gian .... ngày, từ ngày ..../..../2026 đến hết ngày ..../..../2026.",
							"Lý do nghỉ phép: ...............................................................................................",
							"Trong thời gian nghỉ phép, tôi đã bàn giao công việc cho Ông/Bà .................................. đảm nhận. Kính mong Lãnh đạo xem xét, giải quyết./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "CN_DON_DENGHI",
						GroupId = "G7_CANHAN",
						Title = "Đơn đề nghị / Kiến nghị công dân",
						DocTypeUpper = "ĐƠN ĐỀ NGHỊ",
						IsPersonalPetition = true,
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Về việc ...................................................................",
						Description = "Mẫu đơn đề nghị, kiến nghị hành chính chuẩn mực.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Tôi tên là: ................................................... Số CCCD: .............................",
							"Địa chỉ thường trú: .........................................................................................",
							"Số điện thoại liên hệ: ......................................................................................",
							"Nội dung trình bày và đề nghị: ...........................................................................",
							"Kính mong Quý cơ quan xem xét, giải quyết theo đúng quy định của pháp luật. Tôi xin chân thành cảm ơn./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "CN_TUONGTRINH",
						GroupId = "G7_CANHAN",
						Title = "Bản tường trình / Bản kiểm điểm cá nhân",
						DocTypeUpper = "BẢN TƯỜNG TRÌNH",
						IsPersonalPetition = true,
						Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
						SummaryPlaceholder = "Về việc ...................................................................",
						Description = "Quốc hiệu & Tiêu ngữ căn giữa trang chuẩn văn bản cá nhân.",
						BodyParagraphs = new[]
						{
							"Kính gửi: ...................................................................",
							"Tôi tên là: ................................................... Đơn vị công tác: ...................",
							"Tôi xin tường trình lại toàn bộ sự việc xảy ra vào ngày ..../..../2026 như sau:",
							"1. Diễn biến sự việc: .........................................................................................",
							"2. Tự nhận xét và cam kết khắc phục: ................................................................",
							"Tôi xin cam đoan những nội dung trình bày trên là hoàn toàn đúng sự thật và chịu trách nhiệm trước cơ quan./."
						}
					}
				}
			};
			groups.Add(g7);

			// =====================================================================
			// NHÓM 8: GIÁO ÁN 5512 & CÔNG ĐOÀN 933
			// =====================================================================
			var g8 = new StandardTemplateGroup
			{
				Id = "G8_CHUYENNGANH",
				Title = "8. Giáo dục (CV 5512) & Công đoàn (QĐ 933)",
				Description = "Kế hoạch bài dạy Công văn 5512/BGDĐT và mẫu văn bản Công đoàn theo Quyết định 933/QĐ-TLĐ.",
				Templates = new List<StandardTemplateEntry>
				{
					new StandardTemplateEntry
					{
						// This is the only entry with IsLessonPlan5512 set and the only one that
						// uses CV5512_GiaoAn. It assigns no NumberAbbr and has an empty
						// SummaryPlaceholder. BodyParagraphs is a zero-length array rather than
						// null, so code that loops over it runs no iterations and does not throw.
						// This makes it the only template here without body text, even though its
						// Description lists four sections. Group 8 also mixes two standards,
						// because the next two entries use QD933_CongDoan, so a group's Id does
						// not determine the Standard of its entries.
						Id = "GD_GIAOAN_5512",
						GroupId = "G8_CHUYENNGANH",
						Title = "Kế hoạch bài dạy / Giáo án (CV 5512)",
						DocTypeUpper = "KẾ HOẠCH BÀI DẠY",
						IsLessonPlan5512 = true,
						Standard = DocumentStandardType.CV5512_GiaoAn,
						SummaryPlaceholder = "",
						Description = "Đầy đủ 4 phần chuẩn Công văn 5512/BGDĐT-GDTrH (Mục tiêu, Thiết bị, 4 Hoạt động).",
						BodyParagraphs = new string[0]
					},
					new StandardTemplateEntry
					{
						Id = "CD_KEHOACH_933",
						GroupId = "G8_CHUYENNGANH",
						Title = "Kế hoạch Công đoàn (QĐ 933/QĐ-TLĐ)",
						DocTypeUpper = "KẾ HOẠCH",
						NumberAbbr = "KH",
						Standard = DocumentStandardType.QD933_CongDoan,
						SummaryPlaceholder = "Tổ chức các hoạt động Tháng Công nhân năm 2026",
						Description = "Kế hoạch Công đoàn cơ sở chuẩn Quyết định 933/QĐ-TLĐ.",
						BodyParagraphs = new[]
						{
							"Thực hiện hướng dẫn của Liên đoàn Lao động và Quyết định số 933/QĐ-TLĐ về thể thức văn bản Công đoàn;",
							"I. MỤC TIÊU: Đẩy mạnh phong trào thi đua lao động giỏi, chăm lo đời sống đoàn viên và người lao động.",
							"II. NỘI DUNG THỰC HIỆN: 1. Tổ chức đối thoại định kỳ; 2. Thăm hỏi đoàn viên có hoàn cảnh khó khăn.",
							"III. TỔ CHỨC THỰC HIỆN: Các Tổ công đoàn triển khai và báo cáo kết quả về Ban Chấp hành CĐCS./."
						}
					},
					new StandardTemplateEntry
					{
						Id = "CD_CONGVAN_933",
						GroupId = "G8_CHUYENNGANH",
						Title = "Công văn Công đoàn (QĐ 933/QĐ-TLĐ)",
						DocTypeUpper = "",
						NumberAbbr = "",
						IsCongVan = true,
						Standard = DocumentStandardType.QD933_CongDoan,
						SummaryPlaceholder = "V/v chăm lo, hỗ trợ đoàn viên công đoàn năm 2026",
						Description = "Công văn Công đoàn cơ sở chuẩn QĐ 933/QĐ-TLĐ.",
						BodyParagraphs = new[]
						{
							"Kính gửi: Các Tổ công đoàn trực thuộc.",
							"Thực hiện chương trình công tác Công đoàn năm 2026, Ban Chấp hành Công đoàn cơ sở đề nghị các Tổ công đoàn rà soát, tổng hợp danh sách đoàn viên có hoàn cảnh khó khăn để kịp thời hỗ trợ theo quy định./."
						}
					}
				}
			};
			// Group 8 is the last group added, which brings the list to eight groups as the method
			// name says. It holds one lesson plan and two trade union entries. Among those, the
			// union letter is the sixth and final IsCongVan entry in the catalogue, and it keeps
			// NumberAbbr empty like the civil, military and police letters.
			groups.Add(g8);

			// The list goes back to the caller with groups in G1 to G8 order and each group's
			// entries in the order they were written. Since nothing is cached, every call returns
			// new objects that reflect the current literals in this method. The literal strings
			// themselves are shared between calls but cannot be changed.
			return groups;
		}
	}
}

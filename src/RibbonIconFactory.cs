/*
 * Supplies square ribbon button bitmaps keyed by control ID, building each one at most once and
 * keeping it in a shared cache. GetIconBitmap takes the lock and checks the cache; on a miss it
 * calls CreateIconInternal. That method first tries a mapped embedded PNG, then the
 * template-button prefix rule, then a switch that picks a drawing routine. Every drawing routine
 * paints in a fixed 128 by 128 coordinate space, and RenderSupersampled supplies that canvas and
 * shrinks the result to 64 or 32 pixels with bicubic filtering. Each icon routine begins with
 * DrawBadgeBase and then layers sheets, lines, text and shapes, so the order of calls inside it
 * decides what sits on top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Static and never instantiated; all state lives in the two static dictionaries below, which
    /// every call shares.
    /// </summary>
    internal static class RibbonIconFactory
    {
        /// <summary>
        /// Holds one bitmap per control ID. Keys are ordinal and case-sensitive, so "btnAbout" and
        /// "btnabout" are separate entries. Entries are never removed, and the same Bitmap instance
        /// is handed to every caller that asks for that ID, so callers share it.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> Cache = new Dictionary<string, Bitmap>(StringComparer.Ordinal);

        /// <summary>
        /// Control IDs whose icon comes from an embedded image instead of drawing. Each value must
        /// equal the full manifest resource name. If GetManifestResourceStream finds nothing under
        /// it, the ID falls through to the switch, where none of these IDs has a case, and gets the
        /// default drawn icon.
        /// </summary>
        private static readonly Dictionary<string, string> EmbeddedPngMap = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "btnSmartRestructure", "Icon_SmartRestructure" },
            { "btnNumberToWords", "Icon_NumberToWords" },
            { "btnCrossCheck", "Icon_CrossCheck" },
            { "btnFormatTables", "Icon_FormatTables" },
            { "btnLegalBasis", "Icon_LegalBasis" },
            { "btnCompareDrafts", "Icon_CompareDrafts" },
            { "btnReleasePackage", "Icon_ReleasePackage" }
        };

        /// <summary>
        /// Returns null for a null or empty ID without touching the cache. Otherwise the first call
        /// for an ID builds the bitmap, and later calls return that same object.
        /// </summary>
        public static Bitmap GetIconBitmap(string controlId)
        {
            if (string.IsNullOrEmpty(controlId)) return null;
            // Holding the lock across creation means two threads asking for the same uncached ID
            // build it only once. It also keeps the Dictionary, which is not thread-safe, from
            // being read and written at the same time.
            lock (Cache)
            {
                Bitmap cached;
                if (Cache.TryGetValue(controlId, out cached) && cached != null) return cached;
                var bmp = CreateIconInternal(controlId);
                // A null result is not stored, so a later call for the same ID tries creation
                // again.
                if (bmp != null) Cache[controlId] = bmp;
                return bmp;
            }
        }

        /// <summary>
        /// Picks the icon source in a fixed order: mapped embedded PNG, then the "btnTpl_" prefix
        /// rule, then an exact-match switch whose default catches everything else. Only the PNG
        /// step can come up empty, and it falls through rather than returning null.
        /// </summary>
        private static Bitmap CreateIconInternal(string id)
        {
            string resName;
            if (EmbeddedPngMap.TryGetValue(id, out resName))
            {
                // Loaded at 64 pixels, the same size as the drawn ribbon icons.
                var png = TryLoadEmbeddedPng(resName, 64);
                if (png != null) return png;
            }

            // The prefix test is ordinal and case-sensitive, so "btntpl_x" does not match and ends
            // in the switch default. These template icons are the only ones rendered at 32 pixels,
            // a 4x downscale from the 128 canvas.
            if (id.StartsWith("btnTpl_", StringComparison.Ordinal))
            {
                // Case-insensitive substring search anywhere in the ID. For example,
                // "btnTpl_dsbangiao2" gives the green "X" variant, while "btnTpl_Report" gives the
                // blue "W" one.
                bool isExcel = id.IndexOf("DSBanGiao", StringComparison.OrdinalIgnoreCase) >= 0;
                return RenderSupersampled(32, g => DrawTemplateDocIcon(g, isExcel));
            }

            // Exact ordinal matches only. Several IDs share a case label and therefore receive an
            // identical icon, each cached under its own key.
            switch (id)
            {
                case "btnReviewPanel": return RenderSupersampled(64, DrawReviewPanelIcon);
                case "mnuStandard":
                case "btnStdPRIRENIA0":
                case "btnStdHD05":
                case "btnStdTT68":
                case "btnStdHD29":
                case "btnStdCAND":
                case "btnStdQD933":
                    return RenderSupersampled(64, DrawStandardPRIRENIA0Icon);
                case "btnStdCV5512": return RenderSupersampled(64, DrawStandardEducationIcon);
                case "btnDiffPreview": return RenderSupersampled(64, DrawSpellCheckIcon);
                case "btnAddComments": return RenderSupersampled(64, g => DrawCommentIcon(g, true));
                case "btnClearComments": return RenderSupersampled(64, g => DrawCommentIcon(g, false));
                case "btnPageMargin": return RenderSupersampled(64, DrawPageMarginA4Icon);
                case "btnFontPara": return RenderSupersampled(64, DrawFontParagraphIcon);
                case "btnPageNumber": return RenderSupersampled(64, DrawPageNumberIcon);
                case "btnInsertToc": return RenderSupersampled(64, DrawTableOfContentsIcon);
                case "btnLandscapeTable": return RenderSupersampled(64, DrawLandscapeTableIcon);
                case "btnConvertLegacy": return RenderSupersampled(64, DrawConvertUnicodeIcon);
                case "btnRemoveExtraSpaces": return RenderSupersampled(64, DrawRemoveSpacesIcon);
                case "btnDeleteBlankPages": return RenderSupersampled(64, DrawDeleteBlankPageIcon);
                case "btnCopyFormat": return RenderSupersampled(64, DrawCopyFormatIcon);
                case "mnuTemplates":
                case "btnOpenStdLibrary":
                case "btnOpenMyLibrary":
                case "mnuMyQuickTemplates":
                    return RenderSupersampled(64, DrawTemplatesLibraryIcon);
                case "mnuStamps":
                case "btnStampHoaToc":
                case "btnStampThuongKhan":
                // The three stamp groups differ only in badge gradient and tag text.
                // DrawStampBadgeIcon derives its font size from the tag length.
                case "btnStampKhan": return RenderSupersampled(64, g => DrawStampBadgeIcon(g, Color.FromArgb(220, 38, 38), Color.FromArgb(153, 27, 27), "!"));
                case "btnStampMat":
                case "btnStampToiMat":
                case "btnStampTuyetMat":
                case "btnStampNoiBo":
                case "btnStampTraLai": return RenderSupersampled(64, g => DrawStampBadgeIcon(g, Color.FromArgb(124, 58, 237), Color.FromArgb(91, 33, 182), "M"));
                case "btnStampSaoY":
                case "btnStampSaoLuc":
                case "btnStampTrichSao": return RenderSupersampled(64, g => DrawStampBadgeIcon(g, Color.FromArgb(2, 132, 199), Color.FromArgb(30, 64, 175), "SY"));
                case "btnQuocHieu": return RenderSupersampled(64, DrawQuocHieuHeaderIcon);
                case "btnAppendix": return RenderSupersampled(64, DrawAppendixIcon);
                case "btnAiReview": return RenderSupersampled(64, DrawAiSparkleIcon);
                case "btnBatchFolder": return RenderSupersampled(64, DrawBatchFolderIcon);
                case "btnSettings": return RenderSupersampled(64, DrawSettingsProfileIcon);
                case "btnLicense": return RenderSupersampled(64, DrawLicenseShieldKeyIcon);
                case "btnCheckUpdate": return RenderSupersampled(64, DrawAutoUpdateIcon);
                case "btnAbout": return RenderSupersampled(64, DrawAuthorInfoIcon);
                // Unlisted IDs get the same icon as mnuStandard, and so do EmbeddedPngMap IDs
                // whose resource failed to load.
                default: return RenderSupersampled(64, DrawStandardPRIRENIA0Icon);
            }
        }

        /// <summary>
        /// Returns null when the resource is absent or when anything in loading or drawing throws,
        /// leaving the caller to fall back to a drawn icon. The image is stretched to a targetSize
        /// square, so a non-square source loses its aspect ratio.
        /// </summary>
        private static Bitmap TryLoadEmbeddedPng(string resourceName, int targetSize)
        {
            try
            {
                var assembly = typeof(RibbonIconFactory).Assembly;
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        // GDI+ needs the source stream to stay open for as long as an Image made
                        // from it lives. The pixels are therefore copied into a fresh bitmap here,
                        // before both the image and the stream are disposed.
                        using (Image srcImage = Image.FromStream(stream))
                        {
                            Bitmap bmp = new Bitmap(targetSize, targetSize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            using (Graphics g = Graphics.FromImage(bmp))
                            {
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                // The new bitmap starts fully clear, so transparent pixels of the
                                // source stay transparent after DrawImage.
                                g.Clear(Color.Transparent);
                                g.DrawImage(srcImage, 0, 0, targetSize, targetSize);
                            }
                            return bmp;
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Draws through draw128 on a 128 by 128 canvas, then downsamples into a new targetSize
        /// bitmap. For example, a target of 64 halves every coordinate, so a 5-pixel line becomes
        /// 2.5 pixels with soft edges from the bicubic filter. The large canvas is disposed here;
        /// the returned bitmap belongs to the caller, which in this class is the cache.
        /// </summary>
        private static Bitmap RenderSupersampled(int targetSize, Action<Graphics> draw128)
        {
            // Uses 32 bits with alpha so the transparent background survives. The canvas stays 128
            // whatever targetSize is, because every draw routine's coordinates assume that size.
            using (var highRes = new Bitmap(128, 128, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(highRes))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    // The text hint only affects routines that call DrawString. It is set on the
                    // large canvas because all drawing happens there.
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    g.Clear(Color.Transparent);
                    draw128(g);
                }

                Bitmap result = new Bitmap(targetSize, targetSize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.Clear(Color.Transparent);
                    // Scales the whole canvas into the whole result; no aspect handling is needed
                    // because both are square.
                    g.DrawImage(highRes, 0, 0, targetSize, targetSize);
                }
                return result;
            }
        }

        /// <summary>
        /// Builds a closed rounded-rectangle path from four 90 degree corner arcs, clockwise from
        /// top-left. GDI+ joins consecutive arcs with straight edges, and CloseFigure adds the
        /// final left edge. The radius must be at most half of w and of h, or the corner arcs
        /// overlap. Example: (2, 2, 124, 124, 28) gives d = 56, so the top-right arc box starts at
        /// x = 2 + 124 - 56 = 70. The caller owns and disposes the path.
        /// </summary>
        private static GraphicsPath CreateRoundedRect(float x, float y, float w, float h, float radius)
        {
            float d = radius * 2f;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(x, y, d, d, 180, 90);
            path.AddArc(x + w - d, y, d, d, 270, 90);
            path.AddArc(x + w - d, y + h - d, d, d, 0, 90);
            path.AddArc(x, y + h - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Paints the rounded square every icon starts from: 124 pixels inset by 2 on the 128
        /// canvas, radius 28, with a diagonal gradient from top-left colour to bottom-right colour
        /// and a translucent white outline. The 3-pixel pen is centred on the path, so 1.5 pixels
        /// land outside it and still fit inside the 2-pixel margin.
        /// </summary>
        private static void DrawBadgeBase(Graphics g, Color topColor, Color bottomColor)
        {
            using (GraphicsPath circle = CreateRoundedRect(2, 2, 124, 124, 28))
            using (LinearGradientBrush bg = new LinearGradientBrush(new Point(0, 0), new Point(128, 128), topColor, bottomColor))
            {
                g.FillPath(bg, circle);
                // Alpha 95 of 255 lets about 37 percent white show over the gradient.
                using (Pen border = new Pen(Color.FromArgb(95, 255, 255, 255), 3))
                {
                    g.DrawPath(border, circle);
                }
            }
        }

        /// <summary>
        /// Fill only, no outline, with a fixed corner radius of 8. Callers choose where the sheet
        /// sits inside the badge.
        /// </summary>
        private static void DrawWhiteSheet(Graphics g, float x, float y, float w, float h)
        {
            using (GraphicsPath rect = CreateRoundedRect(x, y, w, h, 8))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(250, 252, 255)))
            {
                g.FillPath(b, rect);
            }
        }

        /// <summary>
        /// Layering order: sheet, then a header bar covering the sheet's top 18 pixels, then grey
        /// lines on the left, then a green column. The column's top at y 42 meets the header
        /// bottom, and its bottom at y 104 meets the sheet bottom (24 + 80).
        /// </summary>
        private static void DrawReviewPanelIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(37, 99, 235), Color.FromArgb(29, 78, 216));
            DrawWhiteSheet(g, 20, 24, 88, 80);

            // Header bar
            using (SolidBrush b = new SolidBrush(Color.FromArgb(30, 64, 175)))
            using (GraphicsPath hdr = CreateRoundedRect(20, 24, 88, 18, 6))
            {
                g.FillPath(b, hdr);
            }

            // Checklist lines
            using (Pen p = new Pen(Color.FromArgb(148, 163, 184), 5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                // These lines end by x 62, left of the green column that starts at x 72, so
                // nothing is overdrawn.
                g.DrawLine(p, 30, 56, 62, 56);
                g.DrawLine(p, 30, 72, 58, 72);
                g.DrawLine(p, 30, 88, 62, 88);
            }

            using (SolidBrush b = new SolidBrush(Color.FromArgb(16, 185, 129)))
            {
                g.FillRectangle(b, 72, 42, 36, 62);
            }
            // The white lines run from x 80 to 98, inside the green column's 72 to 108 span.
            using (Pen p = new Pen(Color.White, 4.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 80, 58, 98, 58);
                g.DrawLine(p, 80, 73, 98, 73);
                g.DrawLine(p, 80, 88, 94, 88);
            }
        }

        /// <summary>
        /// Red badge, tall sheet, and a gold star centred at (64, 52) with outer radius 22. The
        /// star spans about y 30 to 74 and stays above the label box, which starts at y 76.
        /// </summary>
        private static void DrawStandardPRIRENIA0Icon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(220, 38, 38), Color.FromArgb(153, 27, 27));
            DrawWhiteSheet(g, 24, 20, 80, 88);

            // Ngôi sao vàng
            DrawFivePointStar(g, 64, 52, 22, 9.5f, Color.FromArgb(245, 158, 11));

            using (Font numFont = new Font("Segoe UI", 17, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(185, 28, 28)))
            {
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                // The label box shares the sheet's x range, 24 to 104, so centred alignment places
                // the text in the sheet's middle.
                g.DrawString("NĐ30", numFont, b, new RectangleF(24, 76, 80, 26), sf);
            }
        }

        /// <summary>
        /// No white sheet here. Two white pages, from x 24 to 62 and from 66 to 104, leave a
        /// 4-pixel gap around the centre line x 64. Each page gets two lines inset 8 pixels.
        /// </summary>
        private static void DrawStandardEducationIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(14, 165, 233), Color.FromArgb(3, 105, 161));
            using (SolidBrush ws = new SolidBrush(Color.White))
            using (Pen tp = new Pen(Color.FromArgb(3, 105, 161), 4f))
            {
                // Trang bìa sách mở
                g.FillRectangle(ws, 24, 34, 38, 60);
                g.FillRectangle(ws, 66, 34, 38, 60);
                g.DrawLine(tp, 32, 50, 54, 50);
                g.DrawLine(tp, 32, 66, 54, 66);
                g.DrawLine(tp, 74, 50, 96, 50);
                g.DrawLine(tp, 74, 66, 96, 66);
            }
        }

        /// <summary>
        /// "ABC" is centred across x 10 to 118 (centre 64), with only its top set by the box. A
        /// thick checkmark follows: a short down-stroke to (54, 100), then a long up-stroke, with
        /// the round join keeping that corner soft.
        /// </summary>
        private static void DrawSpellCheckIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(16, 185, 129), Color.FromArgb(5, 150, 105));
            using (Font f = new Font("Segoe UI", 31, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Color.White))
            {
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center };
                g.DrawString("ABC", f, b, new RectangleF(10, 22, 108, 42), sf);
            }
            using (Pen p = new Pen(Color.FromArgb(254, 240, 138), 11) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                g.DrawLines(p, new Point[] { new Point(34, 82), new Point(54, 100), new Point(94, 64) });
            }
        }

        /// <summary>
        /// isAdd picks both the badge gradient and the corner mark: amber with a green plus, or
        /// slate with a red cross. The speech bubble and its grey lines are identical in both
        /// cases.
        /// </summary>
        private static void DrawCommentIcon(Graphics g, bool isAdd)
        {
            if (isAdd)
            {
                DrawBadgeBase(g, Color.FromArgb(245, 158, 11), Color.FromArgb(217, 119, 6));
            }
            else
            {
                DrawBadgeBase(g, Color.FromArgb(100, 116, 139), Color.FromArgb(51, 65, 85));
            }

            using (GraphicsPath dialog = CreateRoundedRect(20, 22, 82, 58, 14))
            using (SolidBrush b = new SolidBrush(Color.White))
            {
                // The tail triangle starts at y 78, two pixels above the bubble bottom (22 + 58 =
                // 80), so the two white shapes overlap and leave no seam.
                g.FillPath(b, dialog);
                // Dải đuôi chat
                g.FillPolygon(b, new Point[] { new Point(36, 78), new Point(56, 78), new Point(32, 98) });
            }

            // Các dòng nội dung
            using (Pen p = new Pen(Color.FromArgb(100, 116, 139), 5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 34, 42, 84, 42);
                g.DrawLine(p, 34, 58, 70, 58);
            }

            Color circleColor = isAdd ? Color.FromArgb(22, 163, 74) : Color.FromArgb(220, 38, 38);
            using (SolidBrush b = new SolidBrush(circleColor))
            using (Pen wp = new Pen(Color.White, 4))
            {
                // The circle spans 68 to 110, centred at (89, 85). The plus arms (20 pixels) and
                // the cross diagonals (16 pixels per axis) below are both centred on that point.
                g.FillEllipse(b, 68, 64, 42, 42);
                g.DrawEllipse(wp, 68, 64, 42, 42);
            }
            using (Pen pw = new Pen(Color.White, 6.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                if (isAdd)
                {
                    g.DrawLine(pw, 89, 75, 89, 95);
                    g.DrawLine(pw, 79, 85, 99, 85);
                }
                else
                {
                    g.DrawLine(pw, 81, 77, 97, 93);
                    g.DrawLine(pw, 97, 77, 81, 93);
                }
            }
        }

        /// <summary>
        /// The sheet spans x 24 to 104 and y 16 to 112. The dashed red guides at x 40 and 92 and at
        /// y 32 and 96 run 18 to 110 or 26 to 102, so they stay on the sheet. The label box, 40 to
        /// 92 by 42 to 86, fits between the guides.
        /// </summary>
        private static void DrawPageMarginA4Icon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(37, 99, 235), Color.FromArgb(30, 64, 175));
            DrawWhiteSheet(g, 24, 16, 80, 96);

            using (Pen p = new Pen(Color.FromArgb(220, 38, 38), 3.2f)
            {
                DashStyle = DashStyle.Dash
            })
            {
                g.DrawLine(p, 40, 18, 40, 110);
                g.DrawLine(p, 92, 18, 92, 110);
                g.DrawLine(p, 26, 32, 102, 32);
                g.DrawLine(p, 26, 96, 102, 96);
            }

            using (Font numFont = new Font("Segoe UI", 24, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(29, 78, 216)))
            {
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString("A4", numFont, b, new RectangleF(40, 42, 52, 44), sf);
            }
        }

        /// <summary>
        /// Draws a large "Aa" from a top-left point, then a vertical double-headed arrow at x 98
        /// from y 28 to 76 with 9-pixel heads at both ends, then two pale lines underneath.
        /// </summary>
        private static void DrawFontParagraphIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(79, 70, 229), Color.FromArgb(55, 48, 163));
            using (Font f = new Font("Times New Roman", 42, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Color.White))
            {
                g.DrawString("Aa", f, b, new PointF(14, 22));
            }
            using (Pen p = new Pen(Color.FromArgb(253, 224, 71), 6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 98, 28, 98, 76);
                g.DrawLine(p, 89, 38, 98, 28);
                g.DrawLine(p, 107, 38, 98, 28);
                g.DrawLine(p, 89, 66, 98, 76);
                g.DrawLine(p, 107, 66, 98, 76);
            }
            using (Pen p = new Pen(Color.FromArgb(224, 231, 255), 6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 24, 84, 78, 84);
                g.DrawLine(p, 24, 100, 102, 100);
            }
        }

        /// <summary>
        /// The pale band (28 to 100 by 20 to 50) sits 4 pixels inside the sheet's top edge. The
        /// label box at y 19 to 51 centres the text on that band.
        /// </summary>
        private static void DrawPageNumberIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(2, 132, 199), Color.FromArgb(3, 105, 161));
            DrawWhiteSheet(g, 24, 16, 80, 96);

            using (SolidBrush b = new SolidBrush(Color.FromArgb(254, 243, 199)))
            {
                g.FillRectangle(b, 28, 20, 72, 30);
            }
            using (Font f = new Font("Segoe UI", 22, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(185, 28, 28)))
            {
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString("- 2 -", f, b, new RectangleF(24, 19, 80, 32), sf);
            }

            using (Pen p = new Pen(Color.FromArgb(148, 163, 184), 6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 36, 64, 92, 64);
                g.DrawLine(p, 36, 80, 92, 80);
                g.DrawLine(p, 36, 96, 76, 96);
            }
        }

        /// <summary>
        /// Three entries, each a line with a red dot at x 88 to 100. The dot centres at y 38, 64
        /// and 90 match the line heights, and the left start moves right with each entry: 28, 38,
        /// 46. Only the first line uses the thicker blue pen.
        /// </summary>
        private static void DrawTableOfContentsIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(37, 99, 235), Color.FromArgb(29, 78, 216));
            DrawWhiteSheet(g, 18, 18, 92, 92);

            using (Pen p = new Pen(Color.FromArgb(29, 78, 216), 7f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (Pen lp = new Pen(Color.FromArgb(51, 65, 85), 6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (SolidBrush b = new SolidBrush(Color.FromArgb(220, 38, 38)))
            {
                g.DrawLine(p, 28, 38, 74, 38);
                g.FillEllipse(b, 88, 32, 12, 12);
                g.DrawLine(lp, 38, 64, 76, 64);
                g.FillEllipse(b, 88, 58, 12, 12);
                g.DrawLine(lp, 46, 90, 76, 90);
                g.FillEllipse(b, 88, 84, 12, 12);
            }
        }

        /// <summary>
        /// A 76 by 48 grid frame at (26, 46) is split into three 16-pixel rows by lines at y 62 and
        /// 78, and into three 26-pixel columns by lines at x 52 and 78. The header row is filled
        /// amber before the lines so the lines stay on top. The yellow arc runs 195 to 345 degrees,
        /// measured clockwise from the x axis, which is its upper part. Its end near (85, 22) meets
        /// the two short lines that join at (88, 22) as an arrowhead.
        /// </summary>
        private static void DrawLandscapeTableIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(13, 148, 136), Color.FromArgb(15, 118, 110));
            DrawWhiteSheet(g, 16, 36, 96, 68);

            using (SolidBrush h = new SolidBrush(Color.FromArgb(245, 158, 11)))
            using (Pen p = new Pen(Color.FromArgb(15, 118, 110), 3.5f))
            {
                g.FillRectangle(h, 26, 46, 76, 16);
                g.DrawRectangle(p, 26, 46, 76, 48);
                g.DrawLine(p, 26, 62, 102, 62);
                g.DrawLine(p, 26, 78, 102, 78);
                g.DrawLine(p, 52, 46, 52, 94);
                g.DrawLine(p, 78, 46, 78, 94);
            }
            using (Pen curve = new Pen(Color.FromArgb(254, 240, 138), 6.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawArc(curve, 42, 12, 44, 28, 195, 150);
                g.DrawLine(curve, 78, 14, 88, 22);
                g.DrawLine(curve, 74, 26, 88, 22);
            }
        }

        /// <summary>
        /// Draws a pale "Vn" at upper left, then a yellow arrow along y 78 from x 26 to its head at
        /// x 62. The white "Đ" is placed at x 68, just right of that head.
        /// </summary>
        private static void DrawConvertUnicodeIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(124, 58, 237), Color.FromArgb(91, 33, 182));
            using (Font arial = new Font("Segoe UI", 30, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Font tnr = new Font("Times New Roman", 42, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush aColor = new SolidBrush(Color.FromArgb(221, 214, 254)))
            using (SolidBrush tColor = new SolidBrush(Color.White))
            {
                g.DrawString("Vn", arial, aColor, new PointF(14, 22));
                g.DrawString("Đ", tnr, tColor, new PointF(68, 52));
            }
            using (Pen p = new Pen(Color.FromArgb(253, 224, 71), 7f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 26, 78, 62, 78);
                g.DrawLine(p, 50, 66, 62, 78);
                g.DrawLine(p, 50, 90, 62, 78);
            }
        }

        /// <summary>
        /// Two white arrows point inward. The left one heads to (48, 48) and the right one to (80,
        /// 48), leaving a 32-pixel gap around x 64. Below them is an open yellow bracket, with ends
        /// at y 80 and base at y 96.
        /// </summary>
        private static void DrawRemoveSpacesIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(8, 145, 178), Color.FromArgb(14, 116, 144));
            using (Pen p = new Pen(Color.White, 8) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (Pen y = new Pen(Color.FromArgb(253, 224, 71), 7) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 18, 48, 48, 48);
                g.DrawLine(p, 36, 36, 48, 48);
                g.DrawLine(p, 36, 60, 48, 48);
                g.DrawLine(p, 110, 48, 80, 48);
                g.DrawLine(p, 92, 36, 80, 48);
                g.DrawLine(p, 92, 60, 80, 48);
                g.DrawLines(y, new Point[] { new Point(36, 80), new Point(36, 96), new Point(92, 96), new Point(92, 80) });
            }
        }

        /// <summary>
        /// The sheet is a pentagon whose top-right corner is cut from (74, 18) to (92, 36), and the
        /// two grey lines draw the fold of that corner. The red disc spans 64 to 110, centred at
        /// (87, 87), and the cross runs 78 to 96 on both axes, centred on the disc.
        /// </summary>
        private static void DrawDeleteBlankPageIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(71, 85, 105), Color.FromArgb(30, 41, 59));
            Point[] sheet = new Point[] { new Point(26, 18), new Point(74, 18), new Point(92, 36), new Point(92, 102), new Point(26, 102) };
            using (SolidBrush ws = new SolidBrush(Color.White)) { g.FillPolygon(ws, sheet); }
            using (Pen gp = new Pen(Color.FromArgb(148, 163, 184), 4)) { g.DrawLine(gp, 74, 18, 74, 36); g.DrawLine(gp, 74, 36, 92, 36); }
            using (SolidBrush b = new SolidBrush(Color.FromArgb(220, 38, 38)))
            using (Pen p = new Pen(Color.White, 4))
            {
                g.FillEllipse(b, 64, 64, 46, 46);
                g.DrawEllipse(p, 64, 64, 46, 46);
            }
            using (Pen xp = new Pen(Color.White, 7) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(xp, 78, 78, 96, 96);
                g.DrawLine(xp, 96, 78, 78, 96);
            }
        }

        /// <summary>
        /// The back sheet is filled first and the white front sheet second, offset left and down,
        /// so the front overlaps it; swapping the order would hide the front. Two red heading
        /// segments and three grey lines follow on the front sheet.
        /// </summary>
        private static void DrawTemplatesLibraryIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(217, 119, 6), Color.FromArgb(180, 83, 9));
            using (GraphicsPath pile = CreateRoundedRect(36, 18, 66, 78, 8))
            using (SolidBrush pb = new SolidBrush(Color.FromArgb(226, 232, 240)))
            {
                g.FillPath(pb, pile);
            }
            DrawWhiteSheet(g, 22, 30, 68, 80);

            using (Pen p = new Pen(Color.FromArgb(220, 38, 38), 5.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (Pen tp = new Pen(Color.FromArgb(100, 116, 139), 5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(p, 30, 46, 50, 46);
                g.DrawLine(p, 58, 46, 82, 46);
                g.DrawLine(tp, 32, 66, 78, 66);
                g.DrawLine(tp, 32, 82, 78, 82);
                g.DrawLine(tp, 32, 96, 62, 96);
            }
        }

        /// <summary>
        /// A pale red band covers the sheet's top, 22 to 106 by 24 to 58. It holds two red lines at
        /// y 36 and a shorter red line at y 48 centred under the right one (both midpoints at x
        /// 83). Grey body lines follow lower on the sheet.
        /// </summary>
        private static void DrawQuocHieuHeaderIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(37, 99, 235), Color.FromArgb(29, 78, 216));
            DrawWhiteSheet(g, 18, 20, 92, 88);

            using (SolidBrush b = new SolidBrush(Color.FromArgb(254, 226, 226)))
            using (Pen pt = new Pen(Color.FromArgb(220, 38, 38), 5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (Pen pb = new Pen(Color.FromArgb(148, 163, 184), 5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.FillRectangle(b, 22, 24, 84, 34);
                g.DrawLine(pt, 28, 36, 56, 36);
                g.DrawLine(pt, 66, 36, 100, 36);
                g.DrawLine(pt, 72, 48, 94, 48);
                g.DrawLine(pb, 28, 74, 98, 74);
                g.DrawLine(pb, 28, 90, 84, 90);
            }
        }

        /// <summary>
        /// Draws "PL" from a point near the sheet's top-left, then a green disc spanning 68 to 110
        /// with a plus centred at (89, 89). The disc overhangs the sheet's lower-right corner,
        /// which ends at x 98 and y 106.
        /// </summary>
        private static void DrawAppendixIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(2, 132, 199), Color.FromArgb(3, 105, 161));
            DrawWhiteSheet(g, 24, 18, 74, 88);

            using (Font f = new Font("Segoe UI", 24f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(3, 105, 161)))
            {
                g.DrawString("PL", f, b, new PointF(34, 32));
            }

            using (SolidBrush cb = new SolidBrush(Color.FromArgb(22, 163, 74)))
            using (Pen p = new Pen(Color.White, 6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.FillEllipse(cb, 68, 68, 42, 42);
                g.DrawLine(p, 89, 78, 89, 100);
                g.DrawLine(p, 78, 89, 100, 89);
            }
        }

        /// <summary>
        /// isExcel switches both the badge gradient and the letter, and the darker bottom colour
        /// doubles as the letter colour. The letter box matches the sheet's x range and nearly its
        /// height, so the letter sits centred on the sheet. This art is only reached through
        /// RenderSupersampled at 32, a 4x shrink.
        /// </summary>
        private static void DrawTemplateDocIcon(Graphics g, bool isExcel)
        {
            Color top = isExcel ? Color.FromArgb(22, 163, 74) : Color.FromArgb(37, 99, 235);
            Color bot = isExcel ? Color.FromArgb(21, 128, 61) : Color.FromArgb(29, 78, 216);
            DrawBadgeBase(g, top, bot);
            DrawWhiteSheet(g, 26, 18, 76, 92);

            using (Font f = new Font("Segoe UI", 42f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(bot))
            {
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString(isExcel ? "X" : "W", f, b, new RectangleF(26, 22, 76, 84), sf);
            }
        }

        /// <summary>
        /// A large white sparkle centred at (52, 54) and a small yellow one at (92, 34), then "AI"
        /// drawn from point (72, 78) in the lower right.
        /// </summary>
        private static void DrawAiSparkleIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(139, 92, 246), Color.FromArgb(79, 70, 229));
            DrawFourPointSparkle(g, 52, 54, 34, Color.White);
            DrawFourPointSparkle(g, 92, 34, 16, Color.FromArgb(253, 224, 71));

            using (Font f = new Font("Segoe UI", 22f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(254, 240, 138)))
            {
                g.DrawString("AI", f, b, new PointF(72, 78));
            }
        }

        /// <summary>
        /// The small sheet is drawn first so the folder shape, whose top edge starts at y 42,
        /// covers its lower part; only the sheet's top 18 pixels (24 to 42) show. The folder
        /// outline steps down from y 42 to 52 between x 50 and 58. The green disc, centred at (88,
        /// 84), carries a checkmark.
        /// </summary>
        private static void DrawBatchFolderIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(245, 158, 11), Color.FromArgb(217, 119, 6));
            DrawWhiteSheet(g, 34, 24, 58, 44);
            using (SolidBrush yb = new SolidBrush(Color.FromArgb(255, 251, 235)))
            {
                g.FillPolygon(yb, new Point[] { new Point(18, 42), new Point(50, 42), new Point(58, 52), new Point(106, 52), new Point(106, 98), new Point(18, 98) });
            }

            using (SolidBrush b = new SolidBrush(Color.FromArgb(22, 163, 74)))
            using (Pen p = new Pen(Color.White, 4))
            using (Pen ck = new Pen(Color.White, 6.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.FillEllipse(b, 66, 62, 44, 44);
                g.DrawEllipse(p, 66, 62, 44, 44);
                g.DrawLines(ck, new Point[] { new Point(77, 84), new Point(85, 92), new Point(99, 76) });
            }
        }

        /// <summary>
        /// The avatar is a circle head (28 to 48) over a half-ellipse body. FillPie from 180
        /// degrees sweeping 180 gives the upper half, since GDI+ angles run clockwise from the
        /// positive x axis. The gear at (88, 86) with radius 24 reaches x 112 and y 110, past the
        /// sheet's lower-right corner at (98, 92). Its hole colour matches the badge's bottom
        /// gradient colour.
        /// </summary>
        private static void DrawSettingsProfileIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(30, 64, 175), Color.FromArgb(15, 23, 42));
            DrawWhiteSheet(g, 18, 24, 80, 68);

            using (SolidBrush b = new SolidBrush(Color.FromArgb(37, 99, 235)))
            using (Pen p = new Pen(Color.FromArgb(71, 85, 105), 5) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.FillEllipse(b, 28, 36, 20, 20);
                g.FillPie(b, 23, 56, 30, 26, 180, 180);
                g.DrawLine(p, 58, 44, 88, 44);
                g.DrawLine(p, 58, 60, 84, 60);
                g.DrawLine(p, 58, 76, 88, 76);
            }

            DrawGear(g, 88, 86, 24, Color.FromArgb(245, 158, 11), Color.FromArgb(15, 23, 42));
        }

        /// <summary>
        /// The shield is a six-point polygon from a top point at (64, 18) down to (64, 108). The
        /// key ring is centred at (62, 46) with radius 12, so the shaft starting at y 58 begins at
        /// the ring's bottom edge. The short lines at y 74 and 86 form teeth to the right.
        /// </summary>
        private static void DrawLicenseShieldKeyIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(15, 118, 110), Color.FromArgb(17, 94, 89));
            Point[] shield = new Point[] { new Point(64, 18), new Point(102, 32), new Point(98, 74), new Point(64, 108), new Point(30, 74), new Point(26, 32) };
            using (SolidBrush b = new SolidBrush(Color.White)) { g.FillPolygon(b, shield); }

            using (Pen p = new Pen(Color.FromArgb(217, 119, 6), 7) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawEllipse(p, 50, 34, 24, 24);
                g.DrawLine(p, 62, 58, 62, 90);
                g.DrawLine(p, 62, 74, 74, 74);
                g.DrawLine(p, 62, 86, 72, 86);
            }
        }

        /// <summary>
        /// The white ring starts at 205 degrees and sweeps 290, ending at 135, which leaves a 70
        /// degree opening on the left between 135 and 205. Inside it, a yellow shaft rises from y
        /// 84 to an arrowhead at (64, 44).
        /// </summary>
        private static void DrawAutoUpdateIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(16, 185, 129), Color.FromArgb(5, 150, 105));
            using (Pen p = new Pen(Color.White, 8.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawArc(p, 26, 26, 76, 76, 205, 290);
            }
            using (Pen yp = new Pen(Color.FromArgb(254, 240, 138), 9) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(yp, 64, 44, 64, 84);
                g.DrawLine(yp, 48, 60, 64, 44);
                g.DrawLine(yp, 80, 60, 64, 44);
            }
        }

        /// <summary>
        /// White ring centred at (64, 64) with radius 38, a dot centred at (64, 47), and a
        /// round-capped stem from y 64 to 86 below the dot.
        /// </summary>
        private static void DrawAuthorInfoIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(2, 132, 199), Color.FromArgb(30, 64, 175));
            using (Pen p = new Pen(Color.White, 7))
            using (SolidBrush b = new SolidBrush(Color.White))
            using (Pen lp = new Pen(Color.White, 11) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawEllipse(p, 26, 26, 76, 76);
                g.FillEllipse(b, 57, 40, 14, 14);
                g.DrawLine(lp, 64, 64, 64, 86);
            }
        }

        /// <summary>
        /// tag must not be null, because its Length picks the font: one character gets 32 pixels
        /// and longer tags get 24, so "!" and "M" draw at 32 and "SY" at 24. The white box and the
        /// text box share one rectangle, so the tag is centred in the bordered box. cBot doubles as
        /// the text colour.
        /// </summary>
        private static void DrawStampBadgeIcon(Graphics g, Color cTop, Color cBot, string tag)
        {
            DrawBadgeBase(g, cTop, cBot);
            using (SolidBrush ws = new SolidBrush(Color.White))
            using (Pen pBorder = new Pen(Color.FromArgb(30, 41, 59), 4))
            {
                g.FillRectangle(ws, 20, 34, 88, 60);
                g.DrawRectangle(pBorder, 20, 34, 88, 60);
            }
            using (Font f = new Font("Segoe UI", tag.Length > 1 ? 24f : 32f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(cBot))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(tag, f, b, new RectangleF(20, 34, 88, 60), sf);
            }
        }

        /// <summary>
        /// Drawing order builds the picture back to front: pale source rectangle, white target
        /// rectangle overlapping it, orange handle, yellow paint block, and finally the grey head
        /// on top. Reordering changes which shape hides which.
        /// </summary>
        private static void DrawCopyFormatIcon(Graphics g)
        {
            DrawBadgeBase(g, Color.FromArgb(14, 165, 233), Color.FromArgb(29, 78, 216));

            using (SolidBrush fillSource = new SolidBrush(Color.FromArgb(219, 234, 254)))
            using (Pen pSource = new Pen(Color.FromArgb(147, 197, 253), 3))
            {
                g.FillRectangle(fillSource, 20, 18, 48, 62);
                g.DrawRectangle(pSource, 20, 18, 48, 62);
            }

            using (SolidBrush ws = new SolidBrush(Color.White))
            using (Pen pTarget = new Pen(Color.FromArgb(30, 58, 138), 3))
            using (Pen headerLine = new Pen(Color.FromArgb(37, 99, 235), 4.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (Pen bodyLine = new Pen(Color.FromArgb(148, 163, 184), 4f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.FillRectangle(ws, 36, 30, 52, 66);
                g.DrawRectangle(pTarget, 36, 30, 52, 66);
                g.DrawLine(headerLine, 45, 44, 79, 44);
                g.DrawLine(bodyLine, 45, 57, 74, 57);
                g.DrawLine(bodyLine, 45, 70, 68, 70);
                g.DrawLine(bodyLine, 45, 83, 62, 83);
            }

            using (Pen connector = new Pen(Color.FromArgb(245, 158, 11), 9)
            {
                StartCap = LineCap.Round,
                EndCap = LineCap.Round
            })
            {
                // The handle runs from (99, 36) down to (86, 62). That end point lies inside the
                // grey head polygon drawn afterwards, so the head covers it.
                g.DrawLine(connector, 99, 36, 86, 62);
            }

            using (SolidBrush brush = new SolidBrush(Color.FromArgb(250, 204, 21)))
            using (Pen pen = new Pen(Color.FromArgb(180, 83, 9), 3))
            {
                PointF[] paint = new PointF[]
                {
                    new PointF(74, 60),
                    new PointF(98, 67),
                    new PointF(91, 98),
                    new PointF(64, 90)
                };
                g.FillPolygon(brush, paint);
                g.DrawPolygon(pen, paint);
            }

            using (SolidBrush ws = new SolidBrush(Color.FromArgb(226, 232, 240)))
            using (Pen pen = new Pen(Color.FromArgb(180, 83, 9), 3))
            {
                PointF[] brushHead = new PointF[]
                {
                    new PointF(77, 56),
                    new PointF(97, 62),
                    new PointF(95, 70),
                    new PointF(74, 64)
                };
                g.FillPolygon(ws, brushHead);
                g.DrawPolygon(pen, brushHead);
            }
        }

        /// <summary>
        /// Builds ten vertices alternating outerR and innerR, stepping 36 degrees from -90 degrees
        /// so the first tip points straight up in the y-down space. Example with centre (64, 52),
        /// outerR 22 and innerR 9.5: vertex 0 is (64, 30), and vertex 1 at -54 degrees is about
        /// (69.6, 44.3).
        /// </summary>
        private static void DrawFivePointStar(Graphics g, float cx, float cy, float outerR, float innerR, Color color)
        {
            PointF[] pts = new PointF[10];
            double angle = -Math.PI / 2;
            double step = Math.PI / 5;
            for (int i = 0; i < 10; i++)
            {
                float r = (i % 2 == 0) ? outerR : innerR;
                pts[i] = new PointF(cx + (float)(Math.Cos(angle) * r), cy + (float)(Math.Sin(angle) * r));
                angle += step;
            }
            using (SolidBrush b = new SolidBrush(color))
            {
                g.FillPolygon(b, pts);
            }
        }

        /// <summary>
        /// Eight vertices alternate between four tips at distance r on the axes and four waist
        /// points at (±ir, ±ir), where ir = 0.28 r. Example: r 34 gives ir 9.52, so the big
        /// sparkle's tips span y 20 to 88 around its centre at (52, 54).
        /// </summary>
        private static void DrawFourPointSparkle(Graphics g, float cx, float cy, float r, Color color)
        {
            float ir = r * 0.28f;
            PointF[] pts = new PointF[]
            {
                new PointF(cx, cy - r),
                new PointF(cx + ir, cy - ir),
                new PointF(cx + r, cy),
                new PointF(cx + ir, cy + ir),
                new PointF(cx, cy + r),
                new PointF(cx - ir, cy + ir),
                new PointF(cx - r, cy),
                new PointF(cx - ir, cy - ir)
            };
            using (SolidBrush b = new SolidBrush(color))
            {
                g.FillPolygon(b, pts);
            }
        }

        /// <summary>
        /// Draws eight round-capped spokes every 45 degrees from 0.45 to 1.0 of the radius. A solid
        /// disc of 0.72 radius then hides the spoke bases, and a hole of 0.30 radius is filled in
        /// holeColor. Example: radius 24 gives spokes from 10.8 to 24, a disc radius of 17.28 and a
        /// hole radius of 7.2, so about 6.7 pixels of each spoke plus its cap show as a tooth.
        /// </summary>
        private static void DrawGear(Graphics g, float cx, float cy, float radius, Color gearColor, Color holeColor)
        {
            using (Pen p = new Pen(gearColor, 8) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                for (int i = 0; i < 8; i++)
                {
                    double angle = i * Math.PI / 4;
                    float x1 = cx + (float)(Math.Cos(angle) * (radius * 0.45f));
                    float y1 = cy + (float)(Math.Sin(angle) * (radius * 0.45f));
                    float x2 = cx + (float)(Math.Cos(angle) * radius);
                    float y2 = cy + (float)(Math.Sin(angle) * radius);
                    g.DrawLine(p, x1, y1, x2, y2);
                }
            }
            using (SolidBrush b = new SolidBrush(gearColor))
            using (SolidBrush h = new SolidBrush(holeColor))
            {
                float rr = radius * 0.72f;
                float hr = radius * 0.30f;
                g.FillEllipse(b, cx - rr, cy - rr, rr * 2, rr * 2);
                g.FillEllipse(h, cx - hr, cy - hr, hr * 2, hr * 2);
            }
        }
    }
}

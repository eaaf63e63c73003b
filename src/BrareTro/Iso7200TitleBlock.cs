using System;
using System.Drawing;
using BrareTro.Settings;

namespace BrareTro.Report
{
    /// <summary>
    /// ISO 7200 title block — the drawing sheet frame, the title block across its foot, and the
    /// company logo identification area. Drawn on every PDF page.
    ///
    /// Captions are in the top strip of each field, values at its foot. Where a document has no
    /// value for a field yet, the value reads "—" rather than the field disappearing.
    /// </summary>
    public static class Iso7200TitleBlock
    {
        /// <summary>One millimetre in report points (72 pt per inch).</summary>
        public const double Mm = 72.0 / 25.4;

        /// <summary>
        /// The frame leaves 20 mm on the left and 10 mm on the other three sides. Y grows upward
        /// from the page foot.
        /// </summary>
        public static readonly double FrameLeft   = 20.0 * Mm;
        public static readonly double FrameRight  = SimplePdfWriter.PageWidth - 10.0 * Mm;
        public static readonly double FrameBottom = 10.0 * Mm;
        public static readonly double FrameTop    = SimplePdfWriter.PageHeight - 10.0 * Mm;

        /// <summary>
        /// Height (66) must equal TitleBandHeight plus two FieldBandHeight rows: 30 + 18 + 18. If a
        /// band height changes, Height must change too, or the outer rectangle and ContentBottom
        /// will not match the drawn rows.
        /// </summary>
        private const double TitleBandHeight = 30.0;   // TITLE row
        private const double FieldBandHeight = 18.0;   // every line below the title: caption over value

        private const double Ink        = 0.10;
        private const double Caption    = 0.45;
        private const double Rule       = 0.35;

        public static double FrameWidth { get { return FrameRight - FrameLeft; } }

        /// <summary>Block height, bottom edge of the frame to the top of the title row.</summary>
        public static double Height { get { return 66.0; } }

        /// <summary>Lowest y that content above the block may reach: the top of the block plus
        /// a margin.</summary>
        public static double ContentBottom { get { return FrameBottom + Height + 8.0; } }

        /// <summary>Sheet border, drawn on every page.</summary>
        public static void DrawFrame(SimplePdfWriter pdf)
        {
            pdf.Rect(FrameLeft, FrameBottom, FrameWidth, FrameTop - FrameBottom, Rule, false, 1.0);
        }

        /// <summary>Draws the block across the bottom of the sheet frame.</summary>
        public static void Draw(SimplePdfWriter pdf, TitleBlockInfo info, string title,
                                 string identificationNumber, DateTime dateOfIssue,
                                 int sheetNumber, int sheetCount, Image logo)
        {
            // DrawOwner reads info.LegalOwner without a null check, so a null info must be
            // replaced here, before DrawOwner runs.
            if (info == null) info = new TitleBlockInfo();
            double x = FrameLeft;
            double right = FrameRight;
            double bottom = FrameBottom;
            double width = FrameWidth;

            // Rows stack upward from the frame bottom: the foot row at +0, the under-title row at
            // +18, the title row at +36, and the block top at +66.
            double foot = bottom;                                       // creator | approved | date | language | revision | sheet (foot row)
            double below = foot + FieldBandHeight;                     // document type | status | identification (under-title row)
            double titleRow = below + FieldBandHeight;                 // name given to the document shown
            double topEdge = titleRow + TitleBandHeight;

            pdf.Rect(x, bottom, width, Height, Rule, false, 1.0);
            pdf.Line(x, below, right, below, 0.6, Rule);
            pdf.Line(x, titleRow, right, titleRow, 0.6, Rule);

            // Owner identification cell on the left, logo centred above its legal owner name.
            double ownerWidth = 130.0;
            // The owner divider runs from the under-title row to the block top, so the owner cell
            // spans those two rows (18 + 30 = 48 pt high). The foot row runs the full frame width.
            pdf.Line(x + ownerWidth, below, x + ownerWidth, topEdge, 0.6, Rule);
            DrawOwner(pdf, info, logo, x, below, ownerWidth, FieldBandHeight + TitleBandHeight);

            // TITLE — the document's name, large, on the title row.
            Cell(pdf, x + ownerWidth, titleRow, right - (x + ownerWidth), TitleBandHeight, "TITLE", title, 12, true);

            // Under-title row: document type, status, identification number. (Caption top, value bottom.)
            double vx = x + ownerWidth;
            double contentWidth = right - vx;
            double docTypeWidth = 120.0, statusWidth = 100.0;
            // The identification number takes whatever width remains right of the owner cell after
            // the fixed 120 and 100 pt fields.
            double identificationNumberWidth = contentWidth - docTypeWidth - statusWidth;

            Cell(pdf, vx, below, docTypeWidth, FieldBandHeight, "DOCUMENT TYPE", info.DocumentType, 8, true);
            vx += docTypeWidth;
            pdf.Line(vx, below, vx, titleRow, 0.5, Rule);
            Cell(pdf, vx, below, statusWidth, FieldBandHeight, "STATUS", info.DocumentStatus, 8, true);
            vx += statusWidth;
            pdf.Line(vx, below, vx, titleRow, 0.5, Rule);
            Cell(pdf, vx, below, identificationNumberWidth, FieldBandHeight, "IDENTIFICATION No.", identificationNumber, 8, true);

            // Foot row: creator, approver, issue date, language, revision, sheet.
            double creatorWidth = 85.0, approvedWidth = 85.0, issueDateWidth = 90.0;
            double langWidth = 42.0, revWidth = 42.0;
            // The sheet field takes the rest of the frame width after the other five foot fields,
            // which use a fixed 85 + 85 + 90 + 42 + 42 = 344 pt.
            double sheetWidth = width - (creatorWidth + approvedWidth + issueDateWidth + langWidth + revWidth);

            x = FrameLeft;
            Cell(pdf, x, foot, creatorWidth, FieldBandHeight, "CREATOR", info.Creator, 8, true);
            x += creatorWidth;
            pdf.Line(x, foot, x, below, 0.5, Rule);
            Cell(pdf, x, foot, approvedWidth, FieldBandHeight, "APPROVED BY", info.ApprovedBy, 8, true);
            x += approvedWidth;
            pdf.Line(x, foot, x, below, 0.5, Rule);
            Cell(pdf, x, foot, issueDateWidth, FieldBandHeight, "DATE OF ISSUE", dateOfIssue.ToString("yyyy-MM-dd"), 8, true);
            x += issueDateWidth;
            pdf.Line(x, foot, x, below, 0.5, Rule);
            Cell(pdf, x, foot, langWidth, FieldBandHeight, "LANG", info.LanguageCode, 8, true);
            x += langWidth;
            pdf.Line(x, foot, x, below, 0.5, Rule);
            Cell(pdf, x, foot, revWidth, FieldBandHeight, "REV", info.Revision, 8, true);
            x += revWidth;
            pdf.Line(x, foot, x, below, 0.5, Rule);
            Cell(pdf, x, foot, sheetWidth, FieldBandHeight, "SHEET", sheetNumber.ToString() + " / " + sheetCount.ToString(), 8, true);
        }

        /// <summary>Legal notice below the block — the copyright and confidentiality statement.</summary>
        public static void DrawNotice(SimplePdfWriter pdf, TitleBlockInfo info)
        {
            // A configured notice is used as it is. Otherwise one is composed from the current
            // year and, when set, the legal owner.
            string notice = info != null && !string.IsNullOrWhiteSpace(info.CopyrightNotice) ? info.CopyrightNotice
                : "© " + DateTime.Now.Year.ToString()
                  + (info != null && !string.IsNullOrWhiteSpace(info.LegalOwner) ? " " + info.LegalOwner : "")
                  + " — All rights reserved. Confidential.";
            // The notice baseline sits 10 pt below the frame, in the bottom page margin, and is
            // fitted to the frame width at 6.5 pt.
            pdf.TextCentre(297.5, FrameBottom - 10.0, pdf.Fit(notice, FrameWidth, 6.5, false), 6.5, false, Caption);
        }

        private static void Cell(SimplePdfWriter pdf, double x, double y, double width, double height,
                                 string caption, string value, double valueSize = 8, bool valueBold = true)
        {
            const double pad = 3.0;
            // Caption and value share the inner width, with 3 pt padding on each side. In an 18 pt
            // band the caption baseline is at y + 10.5 and the value at y + 4. In the 30 pt title
            // band the caption rises to y + 22.5.
            double inner = width - pad * 2.0;
            // caption near the top edge, value near the foot edge
            pdf.Text(x + pad, y + height - 7.5, pdf.Fit(caption, inner, 5.5, false), 5.5, false, Caption);
            // Null or whitespace values read as "—", so the field still shows with its caption.
            string v = string.IsNullOrWhiteSpace(value) ? "—" : value;
            pdf.Text(x + pad, y + 4.0, pdf.Fit(v, inner, valueSize, valueBold), valueSize, valueBold, Ink);
        }

        private static void DrawOwner(SimplePdfWriter pdf, TitleBlockInfo info, Image logo,
                                      double x, double y, double width, double height)
        {
            // Identification area: logo image centred, company name beneath it.
            const double pad = 4.0;
            double inner = width - pad * 2.0;
            const double nameSize = 7.5;
            const double nameReserve = 12.0;
            if (logo != null)
            {
                double maxW = inner;
                // In the 130 x 48 owner cell the logo box is 122 wide by 48 - 12 - 8 = 28 high.
                // The bottom 12 pt plus padding is kept for the owner name.
                double maxH = height - nameReserve - pad * 2.0;
                double w = maxW;
                // The logo is scaled to full width, then shrunk to the height limit while keeping
                // the aspect ratio. For example, a 400 x 100 logo gives 122 x 30.5, which is
                // clamped to 112 x 28. Max(1, ...) avoids dividing by a zero dimension.
                double h = w * logo.Height / Math.Max(1.0, logo.Width);
                if (h > maxH) { h = maxH; w = h * logo.Width / Math.Max(1.0, logo.Height); }
                pdf.Image(logo, x + (width - w) / 2.0, y + nameReserve + pad, w, h);
            }
            string name = info.LegalOwner;
            // A missing owner name is shown as a placeholder rather than left blank.
            if (string.IsNullOrWhiteSpace(name)) name = "LEGAL OWNER NOT SET";
            pdf.TextCentre(x + width / 2.0, y + pad, pdf.Fit(name, inner, nameSize, true), nameSize, true, Ink);
        }
    }
}

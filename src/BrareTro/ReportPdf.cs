/*
 * Renders a design review as a multi-page PDF in three passes: a cover page with the assembly
 * name, an optional picture, a summary table and an issue count; then issue tables grouped by
 * category; then the sheet frame, title block and notice on every page. The last pass runs after
 * all content exists, because each title block shows "sheet n / N" and N is only known once
 * pagination is done. Layout uses a y cursor that falls from BodyTop toward BodyBottom, and a new
 * page starts whenever the next block would cross BodyBottom. The optional images are loaded up
 * front and disposed once drawing ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BrareTro.Settings;

namespace BrareTro.Report
{
    /// <summary>
    /// Renders the Design Report to a PDF as a table layout: column rules, per-row
    /// multi-line text, and every page framed with an ISO 7200 title block.
    /// </summary>
    public static class DesignReportPdf
    {
        /// <summary>
        /// Content sits 8 pt inside the sheet frame on each side, so table rules never touch the
        /// border.
        /// </summary>
        private static readonly double ContentLeft  = Iso7200TitleBlock.FrameLeft + 8.0;
        private static readonly double ContentRight = Iso7200TitleBlock.FrameRight - 8.0;
        private static readonly double ContentWidth = ContentRight - ContentLeft;
        private static readonly double BodyTop      = Iso7200TitleBlock.FrameTop - 24.0;
        /// <summary>
        /// Held 6 pt above the title block's own content limit, so no issue row or group heading
        /// can reach the block stamped later.
        /// </summary>
        private static readonly double BodyBottom   = Iso7200TitleBlock.ContentBottom + 6.0;

        /// <summary>
        /// Height of a one-line row, also used for the column header band and each group heading; a
        /// wrapped row grows by CellLineStep per extra line, so 3 lines give 16 + 2 × 10.5 = 37 pt.
        /// </summary>
        private const double RowHeight     = 16.0;
        private const double CellLineStep   = 10.5;   // line pitch inside a wrapped cell
        /// <summary>
        /// Passed to Wrap as its line limit, which caps an issue row at 37 pt.
        /// </summary>
        private const int    MaxCellLines   = 3;      // most lines a wrapped cell may take
        private const double BodySize   = 8.5;
        private const double Ink   = 0.15;
        private const double Muted = 0.45;
        private const double Rule  = 0.65;
        private const double HeaderBand = 0.88;

        public static void Write(
            DesignReportResult result, string pdfPath, string logoImagePath,
            string isoImagePath = null, TitleBlockInfo titleBlock = null)
        {
            var pdf = new SimplePdfWriter();
            if (titleBlock == null) titleBlock = new TitleBlockInfo();
            var logo = LoadImage(logoImagePath);
            var iso  = LoadImage(isoImagePath);
            // The finally block disposes both images whether drawing succeeds or throws; Save runs
            // only when no exception escaped.
            try
            {
                WriteCover(pdf, result, iso);
                WriteIssues(pdf, result);
                // Must come last: it reads the final page count for the sheet numbers and draws
                // onto pages already filled.
                StampFrames(pdf, result, titleBlock, logo);
            }
            finally
            {
                if (logo != null) logo.Dispose();
                if (iso  != null) iso.Dispose();
            }
            pdf.Save(pdfPath);
        }

        /// <summary>An explicit identification number wins; otherwise one is built from the
        /// document name and today's date.</summary>
        private static string IdentificationNumber(DesignReportResult result, TitleBlockInfo info)
        {
            // An explicit number always wins.
            if (info != null && !string.IsNullOrWhiteSpace(info.IdentificationNumber))
                return info.IdentificationNumber;
            // Otherwise the name drops its extension and is upper-cased, so "Frame.iam" becomes
            // "FRAME-DRR-" followed by today's date as yyyyMMdd; with no name it starts with
            // "REPORT".
            string doc = result.Summary != null && !string.IsNullOrWhiteSpace(result.Summary.DocumentName)
                         ? System.IO.Path.GetFileNameWithoutExtension(result.Summary.DocumentName) : "REPORT";
            return doc.ToUpperInvariant() + "-DRR-" + DateTime.Now.ToString("yyyyMMdd");
        }

        // ── Cover page ───────────────────────────────────────────────────────────

        private static void WriteCover(SimplePdfWriter pdf, DesignReportResult result, Image iso)
        {
            // The cover heading sits 10 pt below the body top, with a rule under it and a 24 pt
            // gap before the picture or table.
            double top = BodyTop - 10.0;

            // The document being reported on, centred as the page heading.
            string assembly = result.Summary != null && !string.IsNullOrWhiteSpace(result.Summary.DocumentName)
                              ? result.Summary.DocumentName : "(unnamed assembly)";
            pdf.TextCentre(297.5, top, pdf.Fit(assembly, ContentWidth, 15, true), 15, true, Ink);
            top -= 10;
            pdf.Line(ContentLeft, top, ContentRight, top, 0.8, Rule);
            top -= 24;

            // A thumbnail of the machine, under the heading and above the machine-summary table.
            if (iso != null)
            {
                const double isoMaxHeight = 250.0;
                double isoW = ContentWidth;
                // The picture first fills the content width at its own aspect ratio; if that
                // height exceeds 250 pt, the height is clamped and the width shrinks by the same
                // factor. Math.Max guards against a zero-size image.
                double isoH = isoW * iso.Height / Math.Max(1.0, iso.Width);
                if (isoH > isoMaxHeight) { isoH = isoMaxHeight; isoW = isoH * iso.Width / Math.Max(1.0, iso.Height); }
                // Centred on the page width, not on the content area.
                double isoLeft = (SimplePdfWriter.PageWidth - isoW) / 2.0;
                pdf.Image(iso, isoLeft, top - isoH, isoW, isoH);
                pdf.Rect(isoLeft, top - isoH, isoW, isoH, Rule, false, 0.5);
                top -= isoH + 28.0;
            }

            // Machine summary, as a compact two-column table in the page's middle.
            top = WriteSummaryTable(pdf, result, top);

            top -= 26;
            int count = result.Issues == null ? 0 : result.Issues.Count;
            // The message uses Ink when there are no issues and level 0 when there are some; a
            // null issue list counts as zero.
            pdf.TextCentre(297.5, top, count == 0 ? "No issues found."
                : count.ToString() + " issue(s) found — see the following pages.", 11, true, count == 0 ? Ink : 0);

            // Issues always start on a fresh page after the cover.
            pdf.NewPage();
        }

        /// <summary>Machine summary as a small two-column table (label | value), centred on the page.
        /// Returns the y of its bottom edge.</summary>
        private static double WriteSummaryTable(SimplePdfWriter pdf, DesignReportResult result, double top)
        {
            // A null summary shows "—" in every row except Generated, which always holds the
            // current time.
            var s = result.Summary;
            var rows = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Assembly",          s == null ? "—" : (s.DocumentName ?? "—")),
                new KeyValuePair<string, string>("Unique parts",      s == null ? "—" : s.UniquePartCount.ToString()),
                new KeyValuePair<string, string>("Total occurrences", s == null ? "—" : s.TotalOccurrences.ToString()),
                new KeyValuePair<string, string>("Mass",              s == null ? "—" : s.MassKg.ToString("0.###") + " kg"),
                new KeyValuePair<string, string>("Generated",         DateTime.Now.ToString("yyyy-MM-dd HH:mm")),
            };

            double tableWidth = 380.0;
            double labelWidth = 150.0;
            double rowH = 19.0;
            // The header row counts as a row, so five entries give 6 × 19 = 114 pt.
            double tableHeight = rowH * (rows.Count + 1);
            double left = (SimplePdfWriter.PageWidth - tableWidth) / 2.0;
            double bottom = top - tableHeight;

            pdf.Rect(left, top - rowH, tableWidth, rowH, HeaderBand, true, 0.75);
            pdf.Text(left + 8.0, top - rowH + 6.0, "MACHINE SUMMARY", 9.0, true, Ink);

            double rowTop = top - rowH;
            foreach (var row in rows)
            {
                // The cursor drops before drawing, so rowTop is the bottom edge of the row being
                // written; the text sits 6 pt above it.
                rowTop -= rowH;
                pdf.Text(left + 8.0, rowTop + 6.0, row.Key, 9.0, true, Ink);
                // The value column is narrowed by RowHeight as padding: 380 − 150 − 16 = 214 pt.
                pdf.Text(left + labelWidth + 8.0, rowTop + 6.0, pdf.Fit(row.Value, tableWidth - labelWidth - RowHeight, 9.0, false), 9.0, false, Ink);
                pdf.Line(left, rowTop, left + tableWidth, rowTop, 0.5, Rule);
            }

            // The divider and outer box are drawn after the rows so they sit over the header band
            // and row rules.
            pdf.Line(left + labelWidth, bottom, left + labelWidth, top, 0.5, Rule);
            pdf.Line(left, top - rowH, left + tableWidth, top - rowH, 0.5, Rule);
            pdf.Rect(left, bottom, tableWidth, tableHeight, Rule, false, 0.9);
            return bottom;
        }

        // ── Issues ───────────────────────────────────────────────────────────────

        private static void WriteIssues(SimplePdfWriter pdf, DesignReportResult result)
        {
            // With no issues, a single line goes on the page after the cover.
            if (result.Issues == null || result.Issues.Count == 0)
            {
                pdf.Text(ContentLeft, BodyTop - 20, "No issues were found.", 11, false, Ink);
                return;
            }

            // Severity gets 62 pt, Issue 188 pt, and Detail the rest of the content width.
            double colTitle = ContentLeft + 62.0;    // "Issue"  column begins
            double colDetail = ContentLeft + 250.0;  // "Detail" column begins
            double y = BodyTop;

            foreach (var group in result.ByCategory())
            {
                // A new group needs 48 pt for its heading, header and at least part of a row;
                // otherwise it moves to a new page so the heading is not stranded at the foot.
                if (y - 48 < BodyBottom) { pdf.NewPage(); y = BodyTop; }

                y -= 6;
                pdf.Text(ContentLeft, y - 10, group.Key.ToUpperInvariant(), 11, true, Ink);
                y -= RowHeight;
                pdf.Line(ContentLeft, y, ContentRight, y, 1.0, Ink);
                y -= 2;
                y = WriteTableHeader(pdf, y, colTitle, colDetail);

                foreach (var issue in group)
                {
                    // Title and detail wrap within their columns; the row grows to the taller of the two.
                    var titleLines  = pdf.Wrap(issue.Title,         colDetail  - colTitle  - 10.0, BodySize, false, MaxCellLines);
                    // A null detail is wrapped as an empty string.
                    var detailLines = pdf.Wrap(issue.Detail ?? "",  ContentRight - colDetail - 10.0, BodySize, false, MaxCellLines);
                    int lines = Math.Max(titleLines.Count, detailLines.Count);
                    double rowH = RowHeight + (lines - 1) * CellLineStep;

                    // If the row would cross BodyBottom, the table is closed with a rule, and the
                    // next page repeats the heading with "(continued)" and the column header
                    // before the row is drawn.
                    if (y - rowH < BodyBottom)
                    {
                        // Close the group's rules at the page line before continuing on the next page.
                        pdf.Line(ContentLeft, y, ContentRight, y, 0.9, Rule);
                        pdf.NewPage(); y = BodyTop;
                        pdf.Text(ContentLeft, y - 10, group.Key.ToUpperInvariant() + " (continued)", 11, true, Ink);
                        y -= RowHeight;
                        pdf.Line(ContentLeft, y, ContentRight, y, 1.0, Ink);
                        y -= 2;
                        y = WriteTableHeader(pdf, y, colTitle, colDetail);
                    }

                    double rowTop = y;
                    y -= rowH;
                    // The first baseline is 5 pt above the bottom of the first 16 pt band; each
                    // later wrapped line is 10.5 pt lower, and severity stays on the first line.
                    double firstBaseline = rowTop - RowHeight + 5.0;

                    // Severity is fitted to a single bold line within its column.
                    pdf.Text(ContentLeft + 5, firstBaseline, pdf.Fit(issue.Severity.ToString(), colTitle - ContentLeft - 10, BodySize, true), BodySize, true, Ink);
                    for (int k = 0; k < titleLines.Count; k++)
                        pdf.Text(colTitle + 5, firstBaseline - k * CellLineStep, titleLines[k], BodySize, false, Ink);
                    for (int k = 0; k < detailLines.Count; k++)
                        pdf.Text(colDetail + 5, firstBaseline - k * CellLineStep, detailLines[k], BodySize, false, Muted);

                    // Each row draws its own bottom rule and four verticals, so rows split across
                    // pages stay boxed.
                    pdf.Line(ContentLeft, y, ContentRight, y, 0.4, Rule);
                    pdf.Line(colTitle, y, colTitle, rowTop, 0.4, Rule);
                    pdf.Line(colDetail, y, colDetail, rowTop, 0.4, Rule);
                    pdf.Line(ContentLeft, y, ContentLeft, rowTop, 0.4, Rule);
                    pdf.Line(ContentRight, y, ContentRight, rowTop, 0.4, Rule);
                }

                // 14 pt gap before the next category.
                y -= 14;
            }
        }

        /// <summary>Draws the column header for a table whose ruled top edge is at <paramref name="top"/>;
        /// returns the y that rows continue from.</summary>
        private static double WriteTableHeader(SimplePdfWriter pdf, double top, double colTitle, double colDetail)
        {
            // The header band hangs below top; its bottom edge is returned so rows continue
            // directly beneath it.
            double headerTop = top - RowHeight;
            pdf.Rect(ContentLeft, headerTop, ContentWidth, RowHeight, HeaderBand, true, 0.75);
            pdf.Text(ContentLeft + 5, headerTop + 5, "SEVERITY", 8, true, Ink);
            pdf.Text(colTitle + 5, headerTop + 5, "ISSUE", 8, true, Ink);
            pdf.Text(colDetail + 5, headerTop + 5, "DETAIL", 8, true, Ink);
            pdf.Line(ContentLeft, headerTop, ContentRight, headerTop, 0.7, Rule);
            pdf.Line(colTitle, headerTop, colTitle, top, 0.4, Rule);
            pdf.Line(colDetail, headerTop, colDetail, top, 0.4, Rule);
            pdf.Line(ContentLeft, headerTop, ContentLeft, top, 0.4, Rule);
            pdf.Line(ContentRight, headerTop, ContentRight, top, 0.4, Rule);
            return headerTop;
        }

        // ── ISO 7200 frames + title blocks (every page) ──────────────────────────

        private static void StampFrames(SimplePdfWriter pdf, DesignReportResult result, TitleBlockInfo info, Image logo)
        {
            // Page count is read once, after all content pages exist.
            int pages = pdf.PageCount;
            string subject = result.Summary != null && !string.IsNullOrWhiteSpace(result.Summary.DocumentName)
                             ? System.IO.Path.GetFileNameWithoutExtension(result.Summary.DocumentName) : "Design review";
            string identificationNumber = IdentificationNumber(result, info);
            // One timestamp is shared by every page, so all sheets show the same issue date.
            var createdAt = DateTime.Now;
            for (int i = 0; i < pages; i++)
            {
                // Goes back to an earlier page so the frame and title block are drawn over its
                // content.
                pdf.SelectPage(i);
                Iso7200TitleBlock.DrawFrame(pdf);
                Iso7200TitleBlock.Draw(pdf, info, subject, identificationNumber, createdAt, i + 1, pages, logo);
                Iso7200TitleBlock.DrawNotice(pdf, info);
            }
        }

        /// <summary>
        /// A blank or missing path returns null, and any load failure also returns null, so the
        /// report is still produced without that image.
        /// </summary>
        private static Image LoadImage(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path)) return null;
            try
            {
                // Image.FromStream needs its stream open for the image's lifetime, so a separate
                // Bitmap copy is returned before the stream closes.
                using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                using (var image = Image.FromStream(stream))
                    return new Bitmap(image);
            }
            catch (Exception) { return null; }
        }
    }
}

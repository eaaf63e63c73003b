/*
 * Lays out a batch drawing report as a PDF: a summary, a table of flagged drawings, then a table
 * of every component, followed by a header and footer on each page. Write drives it with a single
 * y cursor that starts at BodyTop and moves down the page. Each section returns the cursor where
 * the next one starts. When a row would cross BodyBottom, the table opens a new page and repeats
 * its column heads. Only after all body pages exist does StampPages go back over them, because the
 * footer needs the final page count.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Backend.AutoDrawing;

namespace BrareTro.Report
{
    /// <summary>
    /// Turns a BatchDrawingReport into a small, readable PDF snapshot of the
    /// run: what was created, what failed, and which drawings need the extra
    /// look first. A header band with the logo, title and page number, plain
    /// tables in between.
    /// </summary>
    public static class BatchDrawingReportPdf
    {
        /// <summary>
        /// Page geometry in PDF points, with y measured upward. Width equals Right minus Left (555
        /// − 40 = 515), and every table's column widths add up to it.
        /// </summary>
        private const double Left = 40, Right = 555, Width = 515;
        private const double HeaderHeight = 54, BodyTop = 734, BodyBottom = 52;
        private const double RowHeight = 15, Body = 8;

        /// <summary>
        /// Gray levels passed to the writer for text, rules and the filled header bands.
        /// </summary>
        private const double Ink = 0.15, Muted = 0.45, RuleGray = 0.7, Band = 0.9;

        /// <summary>
        /// Manifest resource name looked up in this assembly by LoadLogo.
        /// </summary>
        public const string LogoResource = "BrareTro.braretro-logo.png";

        public static void Write(BatchDrawingReport report, string pdfPath)
        {
            if (report == null)
                throw new ArgumentNullException("report");

            SimplePdfWriter pdf = new SimplePdfWriter();
            double y = BodyTop;

            y = Summary(pdf, report, y);
            // Each section is followed by an 18-point gap before the next heading.
            y = PriorityTable(pdf, report, y - 18);
            AllTable(pdf, report, y - 18);

            // The stamps go on last, so every table has already continued onto
            // however many pages it needed by then.
            using (Image logo = LoadLogo())
                StampPages(pdf, report, logo);

            // Pages are finished at this point, including the stamps, so saving is the final step.
            pdf.Save(pdfPath);
        }

        // ----- Summary -----

        private static double Summary(SimplePdfWriter pdf, BatchDrawingReport report, double y)
        {
            pdf.Text(Left, y, pdf.Fit(string.IsNullOrEmpty(report.AssemblyName)
                ? "(unsaved document)" : report.AssemblyName, Width, 14, true), 14, true, Ink);
            // The rule sits 10 points below the title baseline, and the first summary row sits 18
            // points below the rule.
            y -= 10;
            pdf.Line(Left, y, Right, y, 0.8, RuleGray);
            y -= 18;

            var rows = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            {
                Pair("Run", report.Started.ToString("yyyy-MM-dd HH:mm")),
                Pair("Components chosen", report.Results.Count.ToString()),
                Pair("Drawings created", report.Count(BatchDrawingStatus.Created).ToString()),
                Pair("Existing drawings kept", report.Count(BatchDrawingStatus.Kept).ToString()),
                Pair("Failed", report.Count(BatchDrawingStatus.Failed).ToString()),
                Pair("Skipped as standard parts", report.Count(BatchDrawingStatus.Skipped).ToString()),
                Pair("Existing drawings", report.Overwrite
                    ? "overwritten (old files in the Recycle Bin)" : "left untouched"),
                Pair("To check first", report.Results.Count(r => r.IsPriority).ToString())
            };
            // The note row appears only for a cancelled run.
            if (report.Cancelled)
                rows.Add(Pair("Note", "The run was cancelled; the rest was not drawn."));

            // X offset of the value column from Left. Values are fitted into the remaining 515 −
            // 150 = 365 points.
            const double Value = 150;
            foreach (System.Collections.Generic.KeyValuePair<string, string> row in rows)
            {
                pdf.Text(Left, y, row.Key, 9, true, Ink);
                pdf.Text(Left + Value, y, pdf.Fit(row.Value, Width - Value, 9, false), 9, false, Ink);
                y -= 14;
            }
            return y;
        }

        // ----- Parts worth a second look -----

        private static double PriorityTable(SimplePdfWriter pdf, BatchDrawingReport report, double y)
        {
            var priority = report.Priority();
            y = Heading(pdf, "CHECK THESE FIRST", y);

            // An empty priority list still gets its heading plus a one-line message, and the
            // cursor moves 24 points past it.
            if (priority.Count == 0)
            {
                pdf.Text(Left, y - 12, "Nothing stands out: no drawing was flagged.", 9, false, Ink);
                return y - 24;
            }

            pdf.Text(Left, y - 11, pdf.Fit("Drawings of busy models, crowded sheets, rule errors, "
                + "unfinished steps or parts used many times, most urgent first.", Width, 8, false),
                8, false, Muted);
            y -= 20;

            // "#" lives in its own narrow column so plenty of reasons can sit
            // beside the part names below
            double[] w = { 22, 190, 303 };
            string[] head = { "#", "Component", "Why" };
            // TableHead draws the header row and returns the y where the first data row begins.
            y = TableHead(pdf, w, head, y);

            // Row numbers restart at 1 in this table and keep counting across page breaks.
            int number = 0;
            foreach (BatchDrawingResult item in priority)
            {
                number++;

                string reasons = string.Join("; ", item.Reasons.ToArray());
                // a reason can be a full sentence: wrap it instead of cutting it off
                System.Collections.Generic.List<string> lines = Wrap(pdf, reasons, w[2] - 8, Body);
                // Each wrapped line takes 10 points plus 5 of padding, with RowHeight as the
                // minimum. Three lines give 35 points; one line gives 15, so max(15, 15) = 15.
                double height = Math.Max(RowHeight, lines.Count * 10 + 5);

                // The whole row, at its wrapped height, must fit above BodyBottom. Otherwise it
                // moves to a new page under a repeated header, so a row is never split across
                // pages.
                if (y - height < BodyBottom)
                {
                    pdf.NewPage();
                    y = TableHead(pdf, w, head, BodyTop);
                }

                pdf.Text(Left + 4, y - 10, number.ToString(), Body, true, Ink);
                pdf.Text(Left + w[0] + 4, y - 10, pdf.Fit(item.Candidate.Name, w[1] - 8, Body, true),
                    Body, true, Ink);
                for (int i = 0; i < lines.Count; i++)
                    pdf.Text(Left + w[0] + w[1] + 4, y - 10 - i * 10, lines[i], Body, false, Ink);

                // The cursor drops by the full row height, and the separating rule goes at the
                // row's bottom edge.
                y -= height;
                pdf.Line(Left, y, Right, y, 0.4, RuleGray);
            }
            return y;
        }

        // ----- Everything, on its own page -----

        private static void AllTable(SimplePdfWriter pdf, BatchDrawingReport report, double y)
        {
            // The table starts on a fresh page unless 60 points remain, which leaves room for the
            // heading, the column heads and at least one row.
            if (y - 60 < BodyBottom) { pdf.NewPage(); y = BodyTop; }

            y = Heading(pdf, "ALL COMPONENTS", y);
            y -= 6;

            double[] w = { 150, 62, 54, 26, 56, 30, 30, 0 };
            // The Notes column takes whatever width is left: 515 − (150+62+54+26+56+30+30 = 408) =
            // 107 points.
            w[7] = Width - w.Take(7).Sum();
            string[] head = { "Component", "Type", "BOM", "Qty", "Result", "Feat.", "Dims", "Notes" };
            y = TableHead(pdf, w, head, y);

            foreach (BatchDrawingResult r in report.Results)
            {
                // Rows here are a fixed 15 points, so a single-row check is enough before the page
                // break.
                if (y - RowHeight < BodyBottom)
                {
                    pdf.NewPage();
                    y = TableHead(pdf, w, head, BodyTop);
                }

                BatchDrawingCandidate c = r.Candidate;
                // Notes depend on status: rule findings for created drawings, the error message
                // for failures, a fixed phrase for skipped parts, and "-" for anything else.
                string notes = r.Status == BatchDrawingStatus.Created ? Findings(r)
                    : r.Status == BatchDrawingStatus.Failed ? (r.Message ?? string.Empty)
                    : r.Status == BatchDrawingStatus.Skipped ? "Looks like a standard or moulded part" : "-";

                string[] cells =
                {
                    c.Name, Kind(c), Bom(c.BomStructure), c.Quantity.ToString(), Status(r.Status),
                    c.IsAssembly ? "-" : c.FeatureCount.ToString(),
                    r.Status == BatchDrawingStatus.Created ? r.Dimensions.ToString() : "-",
                    notes
                };

                double x = Left;
                for (int i = 0; i < cells.Length; i++)
                {
                    // Only the component name is bold, and only for priority items.
                    bool bold = i == 0 && r.IsPriority;
                    // Every cell of a failed row uses gray level 0 instead of Ink.
                    double inkLevel = r.Status == BatchDrawingStatus.Failed ? 0 : Ink;
                    pdf.Text(x + 3, y - 10, pdf.Fit(cells[i] ?? string.Empty, w[i] - 6, Body, bold),
                        Body, bold, inkLevel);
                    x += w[i];
                }
                y -= RowHeight;
                pdf.Line(Left, y, Right, y, 0.4, RuleGray);
            }
        }

        // ----- Words for the tables -----

        private static string Kind(BatchDrawingCandidate c)
        {
            // Order decides overlaps: a top assembly is never reported as a sub-assembly, and a
            // part flagged both standard and sheet metal reads "Standard part".
            if (c.IsTopAssembly) return "Top assembly";
            if (c.IsAssembly) return "Sub-assembly";
            if (c.IsStandard) return "Standard part";
            if (c.IsSheetMetal) return "Sheet metal";
            return "Part";
        }

        private static string Bom(BOMStructureEnum bom)
        {
            // Every value not listed here, including the normal structure, reads "Normal".
            switch (bom)
            {
                case BOMStructureEnum.kPhantomBOMStructure: return "Phantom";
                case BOMStructureEnum.kReferenceBOMStructure: return "Reference";
                case BOMStructureEnum.kPurchasedBOMStructure: return "Purchased";
                case BOMStructureEnum.kInseparableBOMStructure: return "Inseparable";
                default: return "Normal";
            }
        }

        private static string Status(BatchDrawingStatus status)
        {
            switch (status)
            {
                case BatchDrawingStatus.Created: return "Created";
                case BatchDrawingStatus.Kept: return "Kept (exists)";
                case BatchDrawingStatus.Failed: return "Failed";
                case BatchDrawingStatus.Skipped: return "Skipped";
                default: return "Not run";
            }
        }

        private static string Findings(BatchDrawingResult r)
        {
            var parts = new System.Collections.Generic.List<string>();
            // Zero counts are left out. For example, 2 errors, 0 warnings and 5 hole rows give "2
            // error(s), hole table 5".
            if (r.RuleErrors > 0) parts.Add(r.RuleErrors + " error(s)");
            if (r.RuleWarnings > 0) parts.Add(r.RuleWarnings + " warning(s)");
            if (r.HoleTableRows > 0) parts.Add("hole table " + r.HoleTableRows);
            if (r.GeneratorNotes > 0) parts.Add(r.GeneratorNotes + " note(s)");
            return parts.Count == 0 ? "-" : string.Join(", ", parts.ToArray());
        }

        // ----- Page stamps -----

        private static void StampPages(SimplePdfWriter pdf, BatchDrawingReport report, Image logo)
        {
            // The count is read once, after all body pages exist, so every footer shows the same
            // total.
            int count = pdf.PageCount;
            for (int i = 0; i < count; i++)
            {
                pdf.SelectPage(i);

                // The band spans y 748 to 802, sitting above BodyTop (734) so it never covers body
                // text.
                double top = 802 - HeaderHeight;
                pdf.Rect(Left, top, Width, HeaderHeight, Band, true, 0.75);
                if (logo != null)
                {
                    double box = 44;
                    // The logo is scaled to a 44-point height with its aspect ratio kept: a
                    // 200×100 image becomes 88 points wide. Math.Max guards against a zero height.
                    double logoWidth = box * logo.Width / Math.Max(1, logo.Height);
                    pdf.Image(logo, Left + 6, top + 5, logoWidth, box);
                }
                pdf.TextRight(Right - 10, top + 30, "BATCH AUTO DRAWINGS REPORT", 13, true, Ink);
                pdf.TextRight(Right - 10, top + 14,
                    pdf.Fit(report.AssemblyName ?? string.Empty, 315, 8, false)
                    + "   " + report.Started.ToString("yyyy-MM-dd"), 8, false, Muted);

                // The footer rule at y 36 and the text at y 24 both sit below BodyBottom (52).
                pdf.Line(Left, 36, Right, 36, 0.5, RuleGray);
                pdf.Text(Left, 24, "Generated by BrareTro", 7.5, false, Muted);
                pdf.TextRight(Right, 24, "Page " + (i + 1) + " / " + count, 7.5, false, Muted);
            }
        }

        // ----- Shared table bits -----

        private static double Heading(SimplePdfWriter pdf, string text, double y)
        {
            pdf.Text(Left, y, text, 10, true, Ink);
            y -= 5;
            // The heading's rule is drawn in Ink, which sets it apart from the RuleGray row
            // separators.
            pdf.Line(Left, y, Right, y, 0.8, Ink);
            // The returned cursor is 9 points below the heading baseline.
            return y - 4;
        }

        private static double TableHead(SimplePdfWriter pdf, double[] cols, string[] heads, double y)
        {
            // The filled band covers the full row from y − 15 to y, and the head text sits on a
            // baseline 10 points down.
            pdf.Rect(Left, y - RowHeight, Width, RowHeight, Band, true, 0.75);
            double x = Left;
            for (int i = 0; i < cols.Length; i++)
            {
                pdf.Text(x + 3, y - 10, pdf.Fit(heads[i], cols[i] - 6, Body, true),
                    Body, true, Ink);
                x += cols[i];
            }
            return y - RowHeight;
        }

        private static System.Collections.Generic.List<string> Wrap(SimplePdfWriter pdf, string text,
            double width, double size)
        {
            var lines = new System.Collections.Generic.List<string>();
            string line = string.Empty;
            // Words are split on single spaces and added while the line still fits width.
            foreach (string word in (text ?? string.Empty).Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                // The check needs a non-empty line, so a single word wider than width still gets
                // its own line rather than being dropped or looping forever.
                if (line.Length > 0 && pdf.TextWidth(candidate, size, false) > width)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            // Empty or null text yields no lines, and the row then falls back to RowHeight.
            if (line.Length > 0) lines.Add(line);
            return lines;
        }

        private static System.Collections.Generic.KeyValuePair<string, string> Pair(string key, string value)
        {
            return new System.Collections.Generic.KeyValuePair<string, string>(key, value);
        }

        public static Image LoadLogo()
        {
            try
            {
                // Any failure, such as a missing resource or an unreadable image, returns null,
                // and the header is then drawn without a logo.
                using (Stream stream = typeof(BatchDrawingReportPdf).Assembly
                    .GetManifestResourceStream(LogoResource))
                {
                    if (stream == null) return null;
                    using (Image original = Image.FromStream(stream))
                    {
                        // repaint on light gray so the logo sits on a solid
                        // background in the header band
                        Bitmap visible = new Bitmap(original.Width, original.Height);
                        using (Graphics g = Graphics.FromImage(visible))
                        {
                            // RGB 230 matches the band's 0.9 gray (0.9 × 255 ≈ 230), so
                            // transparent areas of the logo blend into the band.
                            g.Clear(Color.FromArgb(230, 230, 230));
                            g.DrawImage(original, 0, 0, original.Width, original.Height);
                        }
                        return visible;
                    }
                }
            }
            catch (Exception) { return null; }
        }
    }
}

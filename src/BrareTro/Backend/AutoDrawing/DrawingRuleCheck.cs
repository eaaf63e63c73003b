/*
 * Runs rule checks over every sheet of an existing drawing and collects the results as findings,
 * each with a rule code, a level and a message. Run walks the sheets in order and calls each check
 * through Safe, so a check that throws becomes an Advice finding while the other checks and sheets
 * still run. The checks share only the findings list they append to, and FixSmallDimensionArrows
 * also edits the drawing. Sheets named as cutting sheets skip the frame, clearance and
 * completeness checks, and completeness is also skipped on sheets flagged as views only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Reports rule violations in a drawing that already exists. The only
    /// change it makes is turning the arrowheads of short dimensions outwards.
    /// </summary>
    internal static class DrawingRuleCheck
    {
        /// <summary>
        /// Returns an empty list for a null drawing; otherwise findings come out in sheet order,
        /// then in check order within each sheet.
        /// </summary>
        internal static List<RuleFinding> Run(DrawingDocument drawing, DrawingKind kind)
        {
            var findings = new List<RuleFinding>();
            if (drawing == null) return findings;

            // The outer catch covers failures outside the individual checks, such as reading the
            // sheet collection; findings gathered before the failure are kept.
            try
            {
                // Inventor collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int n = 1; n <= drawing.Sheets.Count; n++)
                {
                    Sheet sheet = drawing.Sheets[n];
                    Safe(findings, () => CheckSheetNotEmpty(sheet, findings));
                    Safe(findings, () => CheckScales(sheet, findings));
                    Safe(findings, () => CheckViewsInsideFrame(sheet, findings));
                    Safe(findings, () => FixSmallDimensionArrows(sheet, findings));
                    Safe(findings, () => CheckBalloonsAgainstPartsList(sheet, findings));
                    Safe(findings, () => CheckClearance(sheet, findings));
                    Safe(findings, () => CheckComplete(sheet, kind, findings));
                }
            }
            catch (Exception ex)
            {
                findings.Add(new RuleFinding("CHECK", RuleLevel.Advice,
                    "The rule check could not finish: " + ex.Message));
            }
            return findings;
        }

        /// <summary>
        /// Runs one check and turns any exception into an Advice finding with code CHECK, so a
        /// failing check does not stop the checks after it.
        /// </summary>
        private static void Safe(List<RuleFinding> findings, Action check)
        {
            try { check(); }
            catch (Exception ex)
            {
                findings.Add(new RuleFinding("CHECK", RuleLevel.Advice,
                    "A rule check failed: " + ex.Message));
            }
        }


        private static void CheckClearance(Sheet sheet, List<RuleFinding> findings)
        {
            if (IsCuttingSheet(sheet)) return;
            // Each clearance issue becomes an Error when it is flagged serious and a Warning
            // otherwise.
            var found = DrawingClearance.Measure(sheet);
            foreach (var c in found)
                findings.Add(new RuleFinding(c.Rule, c.Serious ? RuleLevel.Error : RuleLevel.Warning, c.Message));
        }

        private static void CheckComplete(Sheet sheet, DrawingKind kind, List<RuleFinding> findings)
        {
            if (IsCuttingSheet(sheet)) return;
            if (SheetFlags.ViewsOnly(sheet)) return;
            // Every completeness issue is reported as an Error, with no lower level.
            var found = DrawingCompleteness.Measure(sheet, kind);
            foreach (var c in found)
                findings.Add(new RuleFinding(c.Rule, RuleLevel.Error, c.Message));
        }
 
        private static void CheckSheetNotEmpty(Sheet sheet, List<RuleFinding> findings)
        {
            if (sheet.DrawingViews.Count > 0) return;
            findings.Add(new RuleFinding("SHT-02", RuleLevel.Error,
                "Sheet \"" + sheet.Name + "\" carries no view."));
        }

        private static void CheckScales(Sheet sheet, List<RuleFinding> findings)
        {
            // Find the main scale first; the isometrics are compared against it.
            double mainScale = 0;
            var isometrics = new List<DrawingView>();
            for (int i = 1; i <= sheet.DrawingViews.Count; i++)
            {
                DrawingView view = sheet.DrawingViews[i];
                double scale = view.Scale;
                // Isometric views are set aside and do not count towards the main scale, which is
                // the largest scale among the other views; views at 1:5 (0.2) and 1:2 (0.5) give a
                // main scale of 0.5.
                if (IsIsometric(view)) isometrics.Add(view);
                else if (scale > mainScale) mainScale = scale;

                // The preferred-series check applies to every view, isometric or not.
                if (!DrawingRules.IsPreferredScale(scale))
                    findings.Add(new RuleFinding("VIEW-05", RuleLevel.Warning,
                        "View " + i + " on sheet \"" + sheet.Name + "\" is at " + DrawingRules.FormatScale(scale)
                        + ", which is not in the ISO 5455 preferred series."));
            }

            if (mainScale <= 0) return;    // nothing to compare against

            // An isometric is reported only when its scale exceeds the main scale by more than
            // 1e-9, so an equal scale passes despite floating-point noise; with a main scale of
            // 0.5, an isometric at 1:1 is reported and one at 1:2 is not.
            foreach (DrawingView iso in isometrics)
                if (iso.Scale > mainScale + 1e-9)
                    findings.Add(new RuleFinding("VIEW-03", RuleLevel.Advice,
                        "The isometric on sheet \"" + sheet.Name + "\" is at " + DrawingRules.FormatScale(iso.Scale)
                        + " against a main scale of " + DrawingRules.FormatScale(mainScale)
                        + "; the rule allows at most the main scale."));
        }

        private static bool IsIsometric(DrawingView view)
        {
            return AutoDrawingService.IsIsometric(view);
        }

        /// <summary>
        /// A view may not run off the sheet, and keeps its distance from the
        /// frame.
        /// </summary>
        private static void CheckViewsInsideFrame(Sheet sheet, List<RuleFinding> findings)
        {
            if (IsCuttingSheet(sheet)) return;
            const double marginCm = DrawingRules.ViewGapCm;

            // The usable area is bounded by the frame's left and bottom edges and the content top;
            // the right limit is taken as the sheet width minus the left frame offset, so the
            // right frame is assumed to sit as far in as the left.
            double left   = AutoDrawingService.FrameLeftCm(sheet);
            double bottom = AutoDrawingService.FrameBottomCm(sheet);
            double top    = AutoDrawingService.ContentTopCm(sheet);

            for (int i = 1; i <= sheet.DrawingViews.Count; i++)
            {
                DrawingView v = sheet.DrawingViews[i];
                // A view is placed by its top-left corner, so its bottom edge is Top minus Height.
                double l = v.Left, r = v.Left + v.Width, b = v.Top - v.Height, t = v.Top;
                // The 1e-6 tolerance keeps a view lying exactly on a sheet edge from counting as
                // off the sheet; a view that is off the sheet gets an Error and skips the distance
                // test.
                if (l < -1e-6 || b < -1e-6 || r > sheet.Width + 1e-6 || t > sheet.Height + 1e-6)
                {
                    findings.Add(new RuleFinding("SHT-04", RuleLevel.Error,
                        "View " + i + " on sheet \"" + sheet.Name + "\" runs off the sheet."));
                    continue;
                }

                // The smallest of the four gaps decides; gaps of 12, 8, 30 and 15 mm give 8 mm,
                // which is reported when the required gap is larger.
                double distance = Math.Min(
                    Math.Min(l - left, b - bottom),
                    Math.Min(sheet.Width - left - r, top - t));
                if (distance < marginCm - 1e-6)
                    findings.Add(new RuleFinding("SHT-04", RuleLevel.Warning,
                        "View " + i + " on sheet \"" + sheet.Name + "\" is "
                        + Mm(distance) + " mm from the frame; the rule asks for " + Mm(marginCm) + " mm."));
            }
        }

        /// <summary>
        /// Any exception while reading the name or the label counts as not a cutting sheet, so the
        /// sheet is then checked like any other.
        /// </summary>
        private static bool IsCuttingSheet(Sheet sheet)
        {
            try
            {
                return DrawingLabels.IsLaserSheetName(sheet.Name, DrawingPreferences.Label("LaserSheet"));
            }
            catch { return false; }
        }

        // LAY-10: a linear dimension too short to hold its arrowheads inside
        // gets them turned outwards.
        private static void FixSmallDimensionArrows(Sheet sheet, List<RuleFinding> findings)
        {
            int fixedCount = 0;
            for (int i = 1; i <= sheet.DrawingDimensions.Count; i++)
            {
                DrawingDimension dim = sheet.DrawingDimensions[i];
                // Only linear general dimensions are considered; every other kind is skipped.
                var general = dim as LinearGeneralDimension;
                if (general == null) continue;

                DrawingView view;
                try { view = AutoDrawingService.OwningView(dim); }
                catch { continue; }
                // Without an owning view the scale is taken as 1. The printed length is the model
                // value times the view scale, so a 4 cm model length in a 1:5 view prints as 0.8
                // cm and is compared with SmallDimCm.
                double viewScale = view != null ? view.Scale : 1.0;
                double printedCm;
                try { printedCm = Math.Abs(general.ModelValue) * viewScale; }
                catch { continue; }
                // Zero-length dimensions and those at or above the threshold are left as they are.
                if (printedCm <= 0 || printedCm >= DrawingRules.SmallDimCm) continue;

                // Already outside is what the rule asks for, nothing to change.
                try { if (!general.ArrowheadsInside) continue; } catch { continue; }
                // A write that fails is swallowed and not counted, so the finding reports only
                // dimensions that were actually changed.
                try
                {
                    general.ArrowheadsInside = false;
                    fixedCount++;
                }
                catch { }
            }

            // One Advice finding per sheet reports the count, rather than one finding per
            // dimension.
            if (fixedCount > 0)
                findings.Add(new RuleFinding("LAY-10", RuleLevel.Advice,
                    fixedCount + " short dimension(s) on sheet \"" + sheet.Name + "\" had their arrowheads turned outwards."));
        }

        /// <summary>
        /// BOM-01: every row of a parts list carries a balloon.
        /// BOM-02: no position number is given twice.
        /// </summary>
        private static void CheckBalloonsAgainstPartsList(Sheet sheet, List<RuleFinding> findings)
        {
            // Balloons are compared with the first parts list only; a sheet without a parts list
            // skips this check entirely, including the duplicate-number test.
            if (sheet.PartsLists.Count == 0) return;

            // Values are matched case-insensitively after trimming. A failed Add means the value
            // was already seen, so a number used three times is added to doubled twice, which
            // Distinct collapses in the message.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var gaps = new List<string>();
            var doubled = new List<string>();

            for (int i = 1; i <= sheet.Balloons.Count; i++)
            {
                foreach (string value in BalloonValues(sheet.Balloons[i]))
                    if (!seen.Add(value))
                        doubled.Add(value);
            }

            PartsList list = sheet.PartsLists[1];
            var bare = new List<string>();
            int rowIndex = 0;
            // rowIndex counts hidden rows too, so the fallback label matches the row's position in
            // the full list.
            foreach (PartsListRow row in list.PartsListRows)
            {
                rowIndex++;
                // Hidden rows need no balloon, and a row whose balloon state cannot be read is
                // skipped rather than reported.
                if (!row.Visible) continue;
                try { if (row.Ballooned) continue; } catch { continue; }

                bare.Add(ItemLabel(row, rowIndex));
            }

            if (bare.Count > 0)
                findings.Add(new RuleFinding("BOM-01", RuleLevel.Error,
                    "Parts list position(s) " + string.Join(", ", bare) + " have no balloon."));

            if (doubled.Count > 0)
                findings.Add(new RuleFinding("BOM-02", RuleLevel.Error,
                    "Balloon number(s) " + string.Join(", ", doubled.Distinct()) + " appear more than once."));
        }

        private static string ItemLabel(PartsListRow row, int index)
        {
            try
            {
                // The first column serves as the row's position label; an empty or unreadable cell
                // falls back to "row N".
                string item = row[1].Value;
                if (!string.IsNullOrWhiteSpace(item)) return item.Trim();
            }
            catch { }
            return "row " + index;
        }

        /// <summary>
        /// Collects the trimmed, non-blank values of all value sets of a balloon; on an error it
        /// returns whatever it gathered before the failure.
        /// </summary>
        private static IEnumerable<string> BalloonValues(Balloon balloon)
        {
            var list = new List<string>();
            try
            {
                foreach (BalloonValueSet set in balloon.BalloonValueSets)
                {
                    string value = set.Value;
                    if (!string.IsNullOrWhiteSpace(value)) list.Add(value.Trim());
                }
            }
            catch { }
            return list;
        }

        private static string Mm(double centimetres)
        {
            // Converts centimetres to millimetres with at most one decimal in invariant culture,
            // so 0.83 cm gives "8.3".
            return (centimetres * 10).ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}

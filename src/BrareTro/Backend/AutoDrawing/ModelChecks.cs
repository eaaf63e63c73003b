/*
 * Produces plain-text notes about a model: missing file references for any document, and for parts
 * a note on thick plates with cutouts and a check that the blank fits the stock sheet. NotesFor
 * collects the notes, PlateSize derives thickness and blank size in millimetres, and
 * HasInnerCutouts inspects the largest planar face. Each stage catches its own exceptions, so a
 * failure drops only that stage's notes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Inventor;
using Path = System.IO.Path;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Checks on the model itself, as opposed to DrawingRuleCheck which looks at
    /// the sheet.
    /// </summary>
    public static class ModelChecks
    {
        // From this thickness on, a plate with inner cutouts gets a note to
        // check whether they need machining.
        internal const double ThickPlateMm = 20; 
        // Above this no blank is checked against the stock sheet.
        internal const double LaserMaxMm = 40;

        /// <summary>
        /// Returns an empty list for a null model; notes come out in order, references first and
        /// plate notes after.
        /// </summary>
        public static List<string> NotesFor(Document model, double stockWidthMm, double stockHeightMm)
        {
            var notes = new List<string>();
            if (model == null) return notes;

            try
            {
                foreach (FileDescriptor f in model.File.ReferencedFileDescriptors)
                    if (f.ReferenceMissing)
                        notes.Add("model error: reference not found ("
                            + Path.GetFileName(f.FullFileName) + ") - check the model");
            }
            catch (Exception) { }

            // Documents that are not parts get only the reference notes.
            var part = model as PartDocument;
            if (part == null) return notes;

            try
            {
                double t, across, along;
                // A part that does not measure as a plate gets no plate notes.
                if (!PlateSize(part, out t, out across, out along)) return notes;

                if (t >= ThickPlateMm && HasInnerCutouts(part))
                    notes.Add(string.Format(CultureInfo.InvariantCulture,
                        "{0:0.#} mm plate with inner cutouts - check whether they need machining", t));

                // The stock check is skipped for plates thicker than LaserMaxMm and when either
                // stock size is zero or negative. The blank may lie either way round, so a 1500 x
                // 800 blank fits 1000 x 2000 stock in the second orientation, and the message puts
                // the longer side first for both blank and stock.
                if (t <= LaserMaxMm && stockWidthMm > 0 && stockHeightMm > 0)
                {
                    bool fits =
                        (across <= stockWidthMm && along <= stockHeightMm) ||
                        (across <= stockHeightMm && along <= stockWidthMm);
                    if (!fits)
                        notes.Add(string.Format(CultureInfo.InvariantCulture,
                            "blank {0:0} x {1:0} mm does not fit the stock sheet {2:0} x {3:0} mm",
                            Math.Max(across, along), Math.Min(across, along),
                            Math.Max(stockWidthMm, stockHeightMm), Math.Min(stockWidthMm, stockHeightMm)));
                }
            }
            catch (Exception) { }

            return notes;
        }

        private static bool PlateSize(PartDocument part, out double t, out double a, out double b)
        {
            t = a = b = 0;
            var sm = part.ComponentDefinition as SheetMetalComponentDefinition;
            if (sm != null)
            {
                // Sheet metal without a flat pattern yields no size.
                if (!sm.HasFlatPattern) return false;
                // Inventor's internal length unit is the centimetre, so values are multiplied by
                // 10 to give millimetres.
                t = sm.Thickness.ModelValue * 10;
                a = sm.FlatPattern.Length * 10;
                b = sm.FlatPattern.Width * 10;
                return t > 0;
            }
            Box box = part.ComponentDefinition.RangeBox;
            var d = new double[] {
                (box.MaxPoint.X - box.MinPoint.X) * 10,
                (box.MaxPoint.Y - box.MinPoint.Y) * 10,
                (box.MaxPoint.Z - box.MinPoint.Z) * 10
            };
            // After an ascending sort, the smallest axis-aligned extent is the thickness, and the
            // part counts as a plate only if that is at most a fifth of the middle extent; 10 x
            // 300 x 600 mm passes (10 ≤ 60), while 80 x 300 x 600 fails (80 > 60).
            Array.Sort(d);
            if (d[0] <= 0 || d[0] > d[1] * 0.2) return false; // not a plate
            t = d[0]; a = d[2]; b = d[1];
            return true;
        }

        private static bool HasInnerCutouts(PartDocument part)
        {
            // The largest planar face is taken as the plate face; more than one edge loop on it
            // means openings besides the outer boundary.
            Face best = null;
            double bestArea = 0;
            foreach (SurfaceBody body in part.ComponentDefinition.SurfaceBodies)
                foreach (Face f in body.Faces)
                    if (f.SurfaceType == SurfaceTypeEnum.kPlaneSurface)
                    {
                        double aa = 0;
                        // A face whose area cannot be evaluated counts as zero area and is never
                        // chosen.
                        try { aa = f.Evaluator.Area; } catch { }
                        if (aa > bestArea) { bestArea = aa; best = f; }
                    }
            return best != null && best.EdgeLoops.Count > 1;
        }
    }
}

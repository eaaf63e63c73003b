using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Watches one pass of annotation: every dimension and note added to the sheet between
    /// Begin and End has to stay inside the frame's usable area and off the views it was told to
    /// keep clear of. Where one does not, the run is asked to draw the sheet again on larger
    /// paper (<see cref="DrawingPreferences.WantsLargerPaper"/>).
    /// </summary>
    internal static class PaperFit
    {
        private static Sheet _sheet;
        private static string _pass;
        private static int _dimensionsBefore;
        private static int _notesBefore;
        private static readonly List<DrawingView> _keepClear = new List<DrawingView>();

        /// <summary>
        /// Starts watching the sheet: what is on it now is left alone, and the given views are to
        /// be kept clear of what comes next.
        /// </summary>
        internal static void Begin(Document model, Sheet sheet, string pass, params DrawingView[] keepClear)
        {
            _sheet = sheet;
            _pass = pass + " " + (model == null ? "" : model.DisplayName);
            _keepClear.Clear();
            if (keepClear != null) _keepClear.AddRange(keepClear.Where(v => v != null));
            _dimensionsBefore = 0;
            _notesBefore = 0;
            if (sheet == null) return;
            try { _dimensionsBefore = sheet.DrawingDimensions.Count; } catch { }
            try { _notesBefore = sheet.DrawingNotes.GeneralNotes.Count; } catch { }
        }

        /// <summary>
        /// Stops watching. Marks the sheet as wanting larger paper when a text added since Begin
        /// runs past the usable area or onto one of the views to keep clear.
        /// </summary>
        internal static void End()
        {
            Sheet sheet = _sheet;
            _sheet = null;
            if (sheet == null) return;
            try
            {
                var added = new List<Box2d>();
                int n = 0;
                foreach (DrawingDimension dim in sheet.DrawingDimensions)
                {
                    if (++n <= _dimensionsBefore) continue;
                    try { added.Add(dim.Text.RangeBox); } catch { }
                }
                n = 0;
                foreach (GeneralNote note in sheet.DrawingNotes.GeneralNotes)
                {
                    if (++n <= _notesBefore) continue;
                    try { added.Add(note.RangeBox); } catch { }
                }

                SheetFit.Rect usable = SheetFit.Usable(sheet);
                foreach (Box2d box in added)
                {
                    bool outside = box.MinPoint.X < usable.MinX || box.MaxPoint.X > usable.MaxX
                                || box.MinPoint.Y < usable.MinY || box.MaxPoint.Y > usable.MaxY;
                    bool onView = _keepClear.Any(v =>
                        box.MinPoint.X < v.Left + v.Width && box.MaxPoint.X > v.Left
                        && box.MinPoint.Y < v.Top && box.MaxPoint.Y > v.Top - v.Height);
                    if (!outside && !onView) continue;
                    DrawingPreferences.WantsLargerPaper = true;
                    System.Diagnostics.Trace.WriteLine("PaperFit: " + _pass + " outgrew the sheet.");
                    break;
                }
            }
            catch (Exception) { }
            finally
            {
                _keepClear.Clear();
            }
        }
    }
}

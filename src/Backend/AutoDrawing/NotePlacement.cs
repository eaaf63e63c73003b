using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// The overall dimensions of a plate's views and its note: the width and height of the main
    /// view and of its side view, each at its own margin, and the part's comments under the
    /// lowest of the views.
    /// </summary>
    internal static class NotePlacement
    {
        // Sheet cm between the lowest dimension text and the note.
        private const double NoteGapCm = 0.35;

        /// <summary>
        /// Dimensions the main view and the side view (and a profile view shown apart from both)
        /// across their straight contour lines, leaving out the chamfer edges, then writes the
        /// part's comments as a note headed by <paramref name="heading"/>, left-aligned with the
        /// main view under the lowest of it and <paramref name="views"/>.
        /// </summary>
        internal static void Place(Application app, Sheet sheet, DrawingView main, double mainMargin,
                                   DrawingView side, double sideMargin, string heading, DrawingView[] views,
                                   DrawingView profile, ICollection<object> excludedEdges)
        {
            if (app == null || sheet == null || main == null) return;
            Dimension(app, sheet, main, mainMargin, excludedEdges);
            if (side != null && side != main)
                Dimension(app, sheet, side, sideMargin, excludedEdges);
            if (profile != null && profile != main && profile != side)
                Dimension(app, sheet, profile, mainMargin, excludedEdges);
            AddCommentNote(app, sheet, main, heading, views);
        }

        private static void Dimension(Application app, Sheet sheet, DrawingView view, double margin,
                                      ICollection<object> excludedEdges)
        {
            List<DrawingCurve> contour = AutoDrawingService.GetStraightContourCurves(view)
                .Where(c => !IsExcluded(c, excludedEdges)).ToList();
            AutoDrawingService.AddDimensions(app, sheet, view, contour, margin);
        }

        private static bool IsExcluded(DrawingCurve curve, ICollection<object> excludedEdges)
        {
            if (excludedEdges == null || excludedEdges.Count == 0) return false;
            try
            {
                object geometry = curve.ModelGeometry;
                return geometry != null && excludedEdges.Contains(geometry);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The part's Comments iProperty as a note "heading: comments"; nothing when it is empty.
        /// </summary>
        private static void AddCommentNote(Application app, Sheet sheet, DrawingView main, string heading,
                                           DrawingView[] views)
        {
            string comments = null;
            try
            {
                var model = (Document)main.ReferencedDocumentDescriptor.ReferencedDocument;
                comments = Convert.ToString(model.PropertySets["Inventor Summary Information"]["Comments"].Value);
            }
            catch (Exception) { }
            if (string.IsNullOrWhiteSpace(comments)) return;

            // Under the lowest view and the dimensions below it.
            double bottom = double.MaxValue;
            foreach (DrawingView view in new[] { main }.Concat(views ?? new DrawingView[0]).Where(v => v != null).Distinct())
            {
                try
                {
                    bottom = Math.Min(bottom, view.Top - view.Height
                                              - AutoDrawingService.MarginPastDimensions(sheet, view, below: true));
                }
                catch { }
            }
            if (bottom == double.MaxValue) return;

            TransientGeometry tg = app.TransientGeometry;
            string text = System.Security.SecurityElement.Escape(
                (string.IsNullOrWhiteSpace(heading) ? "" : heading.Trim() + ": ") + comments.Trim());
            GeneralNote note = sheet.DrawingNotes.GeneralNotes.AddFitted(tg.CreatePoint2d(main.Left, bottom), text);
            Box2d box = note.RangeBox;
            Point2d pos = note.Position;
            note.Position = tg.CreatePoint2d(pos.X + (main.Left - box.MinPoint.X),
                                             pos.Y + (bottom - NoteGapCm - box.MaxPoint.Y));
        }
    }
}

using Inventor;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BrareTro.Backend.AutoDrawing
{
    public static partial class AutoDrawingService
    {

    // ------------------------------------------------------------------
    // Clearing the sheet
    //

    /// <summary>
    /// Deletes every dimension on the sheet. One that will not go stays
    /// where it is; the caller counts what is left.
    /// </summary>
    public static void DeleteAllDimensions(Sheet sheet)
    {
        // Taken out of the collection first, which shrinks as they go.
        var all = new List<DrawingDimension>();
        foreach (DrawingDimension dim in sheet.DrawingDimensions)
            all.Add(dim);

        foreach (DrawingDimension dim in all)
            DeleteQuietly(() => dim.Delete());
    }

    /// <summary>
    /// Takes the sheet down to its views and centre marks: the dimensions,
    /// hole tables and notes go, and the sheet is marked with
    /// <see cref="ViewsOnlyAttribute"/> so that nothing asks it for sizes.
    /// </summary>
    internal static void StripToViews(Sheet sheet)
    {
        DeleteAllDimensions(sheet);

        var tables = new List<HoleTable>();
        foreach (HoleTable table in sheet.HoleTables)
            tables.Add(table);
        foreach (HoleTable table in tables)
            DeleteQuietly(() => table.Delete());

        var notes = new List<DrawingNote>();
        foreach (DrawingNote note in sheet.DrawingNotes)
            notes.Add(note);
        foreach (DrawingNote note in notes)
            DeleteQuietly(() => note.Delete());

        // Added only once, so stripping an already stripped sheet does not add it twice.
        if (!sheet.AttributeSets.get_NameIsUsed(ViewsOnlyAttribute))
            sheet.AttributeSets.Add(ViewsOnlyAttribute);
    }

    // ------------------------------------------------------------------
    // Views on the sheet
    //

    /// <summary>
    /// Brings every view that reaches past the frame back inside it, with the
    /// texts of its dimensions. The excepted views are never moved on their
    /// own: each goes along with the view it hangs off.
    /// </summary>
    public static void FitViewsToSheetExcept(Sheet sheet, ICollection<DrawingView> except)
    {
        var excepted = new HashSet<string>();
        // A null list counts as none. Views are matched by name, and one whose name cannot be read
        // is left out.
        foreach (DrawingView view in except ?? new List<DrawingView>()) {
            try { if (view != null) excepted.Add(view.Name); } catch { }
        }

        SheetFit.Rect usable = SheetFit.Usable(sheet);

        var roots = new List<DrawingView>();
        foreach (DrawingView view in sheet.DrawingViews) {
            // Roots are all views not excepted. An excepted view moves only with a root that is
            // its direct parent. One whose parent is itself excepted, or that has no parent, is
            // never moved.
            if (!excepted.Contains(view.Name))
                roots.Add(view);
        }

        foreach (DrawingView root in roots) {
            // The view and the excepted views that hang off it.
            var group = new HashSet<string> { root.Name };
            foreach (DrawingView view in sheet.DrawingViews) {
                try {
                    if (excepted.Contains(view.Name) && view.ParentView != null && view.ParentView.Name == root.Name)
                        group.Add(view.Name);
                } catch { }
            }

            // A group none of whose views can be read is left where it is.
            if (!GroupBox(sheet, group, out double minX, out double minY, out double maxX, out double maxY))
                continue;

            // A group wider than the frame keeps its left edge, one taller its top.
            double dx = ShiftInside(minX, maxX, usable.MinX, usable.MaxX, keepHigh: false);
            // Sheet Y grows upward, so keepHigh keeps the top edge.
            double dy = ShiftInside(minY, maxY, usable.MinY, usable.MaxY, keepHigh: true);
            // Moves below SettleMoveCm on both axes are not made.
            if (Math.Abs(dx) < SettleMoveCm && Math.Abs(dy) < SettleMoveCm)
                continue;

            MoveViews(sheet, group, dx, dy);
        }
    }

    /// <summary>
    /// The band views may fill upright: under the content top, above the frame
    /// bottom and clear of the title block.
    /// </summary>
    private static void ClearBand(Sheet sheet, out double clearUp, out double clearDown)
    {
        clearUp = ContentTopCm(sheet) - FrameGapCm;
        clearDown = FrameBottomCm(sheet) + FrameGapCm;

        // And clear of the title block.
        try {
            // The lower bound rises above the title block where that reaches higher than the frame
            // bottom. An unreadable title block leaves the frame bottom.
            clearDown = Math.Max(clearDown,
                sheet.TitleBlock.RangeBox.MaxPoint.Y + FrameGapCm);
        } catch {
            // Nothing to clear then.
        }
    }

    /// <summary>
    /// Centres the model's views, as one block with the texts of their
    /// dimensions, between the frame's sides and between the content top and
    /// the frame bottom or title block, where the block fits there.
    /// </summary>
    public static void CentreViewsOnSheet(Inventor.Document model, Sheet sheet)
    {
        string modelPath = null;
        try { modelPath = model?.FullFileName; } catch { }

        var names = new HashSet<string>();
        foreach (DrawingView view in sheet.DrawingViews) {
            // With no model path every view is counted. Shows also counts views whose document
            // cannot be read.
            if (string.IsNullOrEmpty(modelPath) || Shows(view, modelPath))
                names.Add(view.Name);
        }

        if (!GroupBox(sheet, names, out double minX, out double minY, out double maxX, out double maxY))
            return;

        double left = FrameLeftCm(sheet) + FrameGapCm;
        // The right margin is taken to equal the left one.
        double right = sheet.Width - FrameLeftCm(sheet) - FrameGapCm;
        ClearBand(sheet, out double clearUp, out double clearDown);

        // A block that reaches down beside the title block stays where it was placed.
        if (maxY - minY > clearUp - clearDown)
            return;

        // A band from 3 to 27 centres on 15. A block from 5 to 21 centres on 13, so dy is 2.
        double dy = 0.5 * (clearUp + clearDown) - 0.5 * (minY + maxY);
        // Centred across only where the block fits between the sides; otherwise it stays put
        // across.
        double dx = maxX - minX <= right - left
            ? 0.5 * (left + right) - 0.5 * (minX + maxX)
            : 0.0;
        if (Math.Abs(dx) < SettleMoveCm && Math.Abs(dy) < SettleMoveCm)
            return;

        MoveViews(sheet, names, dx, dy);
    }

    /// <summary>
    /// True for a view of the document at that path, and for one whose
    /// document cannot be read.
    /// </summary>
    private static bool Shows(DrawingView view, string path)
    {
        try {
            return string.Equals(view.ReferencedDocumentDescriptor.FullDocumentName, path,
                                 StringComparison.OrdinalIgnoreCase);
        } catch {
            return true;
        }
    }

    /// <summary>
    /// The box round the named views and the texts of their own dimensions;
    /// false where none of the views can be read.
    /// </summary>
    private static bool GroupBox(Sheet sheet, ICollection<string> names,
        out double minX, out double minY, out double maxX, out double maxY)
    {
        minX = minY = double.MaxValue;
        maxX = maxY = double.MinValue;

        foreach (DrawingView view in sheet.DrawingViews) {
            if (!names.Contains(view.Name))
                continue;

            try {
                minX = Math.Min(minX, view.Left);
                maxX = Math.Max(maxX, view.Left + view.Width);
                // Top is the upper edge, so the bottom is Top minus Height.
                minY = Math.Min(minY, view.Top - view.Height);
                maxY = Math.Max(maxY, view.Top);
            } catch { }
        }

        // Still at MaxValue means no view was read.
        if (minX == double.MaxValue)
            return false;

        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            // Only the texts of dimensions owned by these views widen the box.
            if (!names.Contains(OwningViewName(dim) ?? ""))
                continue;

            try {
                Box2d box = dim.Text.RangeBox;
                minX = Math.Min(minX, box.MinPoint.X);
                maxX = Math.Max(maxX, box.MaxPoint.X);
                minY = Math.Min(minY, box.MinPoint.Y);
                maxY = Math.Max(maxY, box.MaxPoint.Y);
            } catch { }
        }

        return true;
    }

    /// <summary>
    /// How far a span has to move to lie between two edges. A span longer
    /// than the room is put on the low edge, or on the high one where
    /// keepHigh is set.
    /// </summary>
    private static double ShiftInside(double low, double high, double from, double to, bool keepHigh)
    {
        // With room from 2 to 40 and a span from 0 to 50, the span is too long. It moves by 2 to
        // sit on the low edge, or by -10 to sit on the high one with keepHigh.
        if (high - low > to - from)
            return keepHigh ? to - high : from - low;
        if (low < from)
            return from - low;
        if (high > to)
            return to - high;
        return 0.0;
    }

    /// <summary>
    /// Moves the named views by one offset, the views they hang off first. A
    /// view that already followed its parent is moved only by what it still
    /// lacks.
    /// </summary>
    private static void MoveViews(Sheet sheet, ICollection<string> names, double dx, double dy)
    {
        // Start positions are taken before anything moves, so each view's target is its start plus
        // the offset.
        var from = new Dictionary<string, double[]>();
        var views = new List<DrawingView>();
        foreach (DrawingView view in sheet.DrawingViews) {
            if (!names.Contains(view.Name))
                continue;

            Point2d p = view.Position;
            from[view.Name] = new[] { p.X, p.Y };
            views.Add(view);
        }

        // Views hanging off a named view come last; OrderBy keeps the sheet order otherwise.
        foreach (DrawingView view in views.OrderBy(v => HangsOffOneOf(v, names) ? 1 : 0)) {
            try {
                Point2d p = view.Position;
                // With dx 3 and a child already carried 3 by its parent, the child moves by 0 and
                // is skipped.
                double mx = from[view.Name][0] + dx - p.X;
                double my = from[view.Name][1] + dy - p.Y;
                if (Math.Abs(mx) < SettleMoveCm && Math.Abs(my) < SettleMoveCm)
                    continue;

                p.X += mx;
                p.Y += my;
                view.Position = p;
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }
    }

    private static bool HangsOffOneOf(DrawingView view, ICollection<string> names)
    {
        // An unreadable parent sorts the view first, as if it hung off nothing.
        try { return view.ParentView != null && names.Contains(view.ParentView.Name); } catch { return false; }
    }
}
}

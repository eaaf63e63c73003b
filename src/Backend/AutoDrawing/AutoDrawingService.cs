using Inventor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareTro.Ui;


namespace BrareTro.Backend.AutoDrawing
{
    public static partial class AutoDrawingService
    {
        /// <summary>The attribute that marks a drawing whose sheet keeps only its views.</summary>
        internal const string ViewsOnlyAttribute = "BrareTro.ViewsOnly";

        /// <summary>The time after which a drawing still being built is abandoned.</summary>
        internal static DateTime? GiveUpAt;

        private const int MostEndsTried = 4;
        /// <summary>
        /// This is how far an overall's scaled reading may differ from the distance between its
        /// ends and still be kept.
        /// </summary>
        private const double OverallReadToleranceCm = 0.05;
        private const double OrdinateLabelCm = 0.55;
        private const double OrdinateFanCm = 4d;
        private const int MostOrdinateLabels = 16;
        private const int CrowdedLabelCount = 6;

        /// <summary>
        /// Sheet coordinates are in centimetres, the Inventor API's length unit, so one millimetre
        /// is 0.1.
        /// </summary>
        private const double MillimetreCm = 0.1;
        private const double DimensionLineGapCm = 3.5 * MillimetreCm;
        private const double LabelGapCm = 1.75 * MillimetreCm;
        private const double ArrowReachCm = 7 * MillimetreCm;
        private const double TextRaiseCm = 1.5 * MillimetreCm;
        private const double AboveViewCm = 6 * MillimetreCm;
        private const double FrameGapCm = 0.8;
        private const double SettleMoveCm = 0.001;
        private const double SizeToleranceCm = 0.02;
        private const double StrokeToleranceCm = 0.002;

        /// <summary>Thrown when GiveUpAt passes.</summary>
        internal sealed class TimeLimitException : Exception
        {
            internal TimeLimitException() : base("Over the time limit.")
            {
            }
        }

        private sealed class ContourLine
        {
            public DrawingCurve Curve;
            public Point2d A;
            public Point2d B;
        }

        internal sealed class ViewEnd
        {
            public DrawingCurve Curve;
            public GeometryIntent Intent;
            public double At;
        }


    //
    // Active documents + drawings
    //

    public static Inventor.Document ResolveSelectedDocument(Action<string> log = null)
    {
        Inventor._Document active = DrawingApp.Current.ActiveDocument;
        if (active == null)
            return null;

        if (active.SelectSet.Count == 0)
            return (Inventor.Document)active;

        // SelectSet is 1-based, and only the first selected item decides.
        var selected = active.SelectSet[1];

        if (selected is ComponentOccurrence oc) {
            try {
                return (Inventor.Document)oc.Definition.Document;
            } catch (Exception ex) {
                if (log != null) log(UiLanguage.F("Could not reach the selected occurrence's document: {0}", ex.Message));
                return null;
            }
        }

        // Any other kind of selection draws the active document itself.
        return (Inventor.Document)active;
    }

    public static bool GenerateDrawing(Inventor.Document selectedDoc, string templatePath,
        Action<string> log = null, Action<DrawingKind, string> kind = null)
    {
        if (selectedDoc == null)
            return false;

        if (string.IsNullOrWhiteSpace(templatePath) || !System.IO.File.Exists(templatePath)) {
            if (log != null) log(UiLanguage.F("Drawing template not found: {0}", templatePath ?? UiLanguage.T("(none)")));
            return false;
        }

        switch (selectedDoc.DocumentType) {
            case DocumentTypeEnum.kPartDocumentObject:
                return HandlePartDrawing((PartDocument)selectedDoc, templatePath, log, kind);

            case DocumentTypeEnum.kAssemblyDocumentObject:
                if (kind != null) kind(DrawingKind.Assembly, null);
                return AssemblyDrawingBuilder.CreateAssemblyDrawing(
                    DrawingApp.Current, (Inventor.AssemblyDocument)selectedDoc, templatePath, log);

            default:
                if (log != null) log(UiLanguage.T("Only a part or an assembly can be drawn."));
                return false;
        }
    }


    public static bool HandlePartDrawing(PartDocument pdoc, string templatePath,
        Action<string> log = null, Action<DrawingKind, string> kind = null)
    {
        bool isSheetMetal = pdoc.ComponentDefinition.Type == ObjectTypeEnum.kSheetMetalComponentDefinitionObject;
        bool isPart = pdoc.ComponentDefinition.Type == ObjectTypeEnum.kPartComponentDefinitionObject;

        if (!isSheetMetal && !isPart) {
            if (log != null) log(UiLanguage.T("Only a sheet metal part or a plain part can be drawn."));
            return false;
        }

        SheetMetalComponentDefinition smcd =
            isSheetMetal ? (SheetMetalComponentDefinition)pdoc.ComponentDefinition : null;

        // A sheet metal part without any sheet metal feature is drawn as a plain part.
        if (isSheetMetal && !HasSheetMetalFeatures(smcd)) {
            isSheetMetal = false;
            smcd = null;
        }

        if (isSheetMetal) {
            if (kind != null) kind(DrawingKind.SheetMetal, null);
            PrepareSheetMetalPart(pdoc, smcd, log);
            return SheetMetalDrawingBuilder.CreateSheetMetalDrawing(
                DrawingApp.Current, pdoc, smcd, templatePath, visible: true, log: log);
        }

        // A plain part that turns out to be a round shaft is drawn as a shaft.
        // Where that fails it falls back to the plain part drawing.
        ShaftProfile profile = ShaftProfile.Analyze(pdoc.ComponentDefinition);
        foreach (string warning in profile.Warnings) {
        }

        if (profile.IsRoundShaft) {
            if (kind != null) kind(DrawingKind.Shaft, null);
            // A null context ends the run with false, without the plate fallback.
            DrawingContext ctx = BeginDrawing(DrawingApp.Current, (Inventor.Document)pdoc, templatePath, visible: true, log: log);
            if (ctx == null)
                return false;
            try {
                if (ShaftDrawingBuilder.BuildShaftDrawing(ctx, pdoc, profile))
                    return true;
            } catch (Exception ex) {
                if (log != null) log(UiLanguage.F("{0} shaft drawing failed: {1}\r\n", ctx.Name, ex.Message));
                // Aborting closes and deletes the half-built drawing, so its path is free again
                // before the plate drawing below.
                AbortDrawing(ctx);
            }
        }

        // The reason is passed only where the part was not a round shaft. A failed shaft passes
        // null.
        if (kind != null) kind(DrawingKind.Plate, profile.IsRoundShaft ? null : profile.Reason);
        return SheetMetalDrawingBuilder.CreateSheetMetalDrawing(
            DrawingApp.Current, pdoc, null, templatePath, visible: true, log: log);
    }

    // ------------------------------------------------------------------
    // Sheet metal
    //

    private static bool HasSheetMetalFeatures(SheetMetalComponentDefinition smcd)
    {
        try {
            SheetMetalFeatures features = (SheetMetalFeatures)smcd.Features;
            // A single feature of any of these kinds is enough.
            return features.FaceFeatures.Count
                 + features.ContourFlangeFeatures.Count
                 + features.FlangeFeatures.Count
                 + features.LoftedFlangeFeatures.Count
                 + features.ContourRollFeatures.Count
                 + features.HemFeatures.Count
                 + features.FoldFeatures.Count
                 + features.PunchToolFeatures.Count > 0;
        } catch {
            // Cannot tell; keep it a sheet metal part.
            return true;
        }
    }

    /// <summary>
    /// Unfolds a sheet metal part that has no flat pattern yet, and saves it
    /// where it was clean before the unfold.
    /// </summary>
    public static void PrepareSheetMetalPart(PartDocument pdoc, SheetMetalComponentDefinition smcd,
        Action<string> log = null)
    {
        if (smcd == null || smcd.HasFlatPattern)
            return;

        // Save only when the document was clean before the unfold.
        bool wasDirty = false;
        // Where Dirty cannot be read, the part counts as clean and is saved.
        try { wasDirty = pdoc.Dirty; } catch { }

        try {
            smcd.Unfold();
            // Leaving the flat pattern's edit makes the folded model active again.
            smcd.FlatPattern.ExitEdit();
            if (!wasDirty)
                pdoc.Save();
        } catch (Exception ex) {
            if (log != null) log(UiLanguage.F("{0} unfold ERROR: {1}\r\n", pdoc.DisplayName, ex.Message));
        }
    }

    // ------------------------------------------------------------------
    // Drawing context
    //

    public static DrawingContext BeginDrawing(Inventor.Application app, Inventor.Document model,
        string templatePath, bool visible, Action<string> log = null)
    {
        string idwPath = System.IO.Path.ChangeExtension(model.FullFileName, "idw");

        // An existing drawing is never overwritten, and the caller gets null.
        if (System.IO.File.Exists(idwPath)) {
            if (log != null) log(UiLanguage.F("{0}: the IDW already exists\r\n", model.DisplayName));
            return null;
        }

        try {
            // overwrite is false as well, in case the file has appeared since the check.
            System.IO.File.Copy(templatePath, idwPath, false);
            // Normal clears a read-only flag copied over from the template, so the drawing can be
            // saved.
            System.IO.File.SetAttributes(idwPath, System.IO.FileAttributes.Normal);
        } catch (Exception ex) {
            if (log != null) log(UiLanguage.F("{0} Copy Error: {1}\r\n", model.DisplayName, ex.Message));
            return null;
        }

        SheetMetalDrawingBuilder.ResetDrawingState();

        try {
            Inventor.DrawingDocument doc = (Inventor.DrawingDocument)app.Documents.Open(idwPath, visible);

            try {
                doc.PropertySets["Design Tracking Properties"]["Creation Time"].Value = DateTime.Now;
            } catch (Exception ex) {
                if (log != null) log(UiLanguage.F("The drawing date could not be set: {0}", ex.Message));
            }

            // Give the model a mass before its view is placed.
            ComputeMass(model);

            Sheet sheet = DrawingPreferences.ApplyPaperSize(doc, doc.Sheets[1], log);
            DrawingPreferences.ApplyPrecision(doc, log);

            return new DrawingContext {
                App = app,
                Model = model,
                Doc = doc,
                Sheet = sheet,
                Log = log,
                TemplatePath = templatePath
            };
        } catch (Exception ex) {
            if (log != null) log(UiLanguage.F("{0} Open Error: {1}\r\n", model.DisplayName, ex.Message));

            // The copy is deleted on failure, so a later run does not find it and refuse.
            try { System.IO.File.Delete(idwPath); } catch { }
            return null;
        }
    }

    private static void ComputeMass(Inventor.Document model)
    {
        try {
            if (model is PartDocument pdoc) {
                _ = pdoc.ComponentDefinition.MassProperties.Mass;
                return;
            }

            if (model is Inventor.AssemblyDocument adoc)
                _ = adoc.ComponentDefinition.MassProperties.Mass;
        } catch (Exception) {
            // No mass is not fatal.
        }
    }

    private static void DeleteQuietly(Action delete)
    {
        try { delete(); } catch (Exception) { }
    }

    public static void FinishDrawing(DrawingContext ctx)
    {
        // The sheet is activated first, so the steps below work on it.
        ctx.Sheet.Activate();

        SheetLayoutResolver.ResolveViewCollisions(ctx.Sheet, 0.79, 1.0, 8, msg => { });

        // These steps run outside RunStep, so they do not check the time limit and they swallow
        // their own errors.
        KeepLeaderDimensionsInside(ctx.Sheet, ctx.App.TransientGeometry);

        RunStep(ctx, UiLanguage.T("Could not remove repeated dimensions"), () =>
            DrawingClearance.RemoveRepeatedDimensions(ctx.Sheet));

        RunStep(ctx, UiLanguage.T("Could not remove stray centre marks"), () =>
            DrawingClearance.RemoveStrayCentermarks(ctx.Sheet));

        // A views-only drawing has its dimensions stripped instead of getting overall sizes added.
        if (!ctx.ViewsOnly) {
            RunStep(ctx, UiLanguage.T("Could not add the overall dimensions"), () =>
                DrawingCompleteness.AddMissingOverallSizes(ctx.App, ctx.Sheet));
        } else {
            RunStep(ctx, UiLanguage.T("Could not remove the dimensions"), () =>
                StripToViews(ctx.Sheet));
        }

        // This runs after the overall sizes are added, so their arrowheads can go inside too.
        PutArrowsInside(ctx.Sheet);

        foreach (DrawingView drv in ctx.Sheet.DrawingViews) {
            try { drv.DisplayTangentEdges = true; } catch { }
        }

        RunStep(ctx, UiLanguage.T("Could not place the isometric"), () =>
            DrawingClearance.Tidy(ctx.Sheet, ctx.App.TransientGeometry));

        RunStep(ctx, UiLanguage.T("Could not add the mirrored isometric"), () =>
            DrawingClearance.AddMirroredIsometrics(ctx.App, ctx.Sheet, MirroredParts.Current));

        // Last, so that no later move carries a label away from its place.
        PlaceViewLabels(ctx.Sheet);

        // false means dependents are not saved along with the drawing.
        ctx.Doc.Save2(false);
    }

    /// <summary>
    /// Puts the arrowheads inside every linear dimension whose line is long
    /// enough for its text and both arrowheads.
    /// </summary>
    private static void PutArrowsInside(Sheet sheet)
    {
        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            try {
                if (!(dim is LinearGeneralDimension ld))
                    continue;

                if (!(ld.DimensionLine is LineSegment2d dimLine))
                    continue;

                double lineLength = dimLine.StartPoint.DistanceTo(dimLine.EndPoint);
                Box2d box = dim.Text.RangeBox;
                // The larger side of the text box is used, so a vertical text is measured too.
                double textLength = Math.Max(
                    box.MaxPoint.X - box.MinPoint.X,
                    box.MaxPoint.Y - box.MinPoint.Y);

                // A 2.0 cm line with a 1.2 cm text gives 1.2 + 0.7 = 1.9 ≤ 2.0, so the arrowheads
                // go inside. This only ever sets them inside and never sets them back.
                if (lineLength >= textLength + ArrowReachCm)
                    ld.ArrowheadsInside = true;
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }
    }

    /// <summary>
    /// Moves the text of a diameter or radius dimension that reaches past the
    /// frame back inside it, stepping further along the same direction until
    /// it fits.
    /// </summary>
    internal static void KeepLeaderDimensionsInside(Sheet sheet, TransientGeometry tg)
    {
        double left = FrameLeftCm(sheet);
        double bottom = FrameBottomCm(sheet);
        // The right edge mirrors the left margin, so the frame is taken as symmetric.
        double right = sheet.Width - left;
        double top = ContentTopCm(sheet);

        double lift = LabelGapCm;

        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            if (!(dim is DiameterGeneralDimension) && !(dim is Inventor.RadiusGeneralDimension))
                continue;

            try {
                Box2d textBox = dim.Text.RangeBox;

                double dx = 0.0;
                double dy = 0.0;
                // The target keeps LabelGapCm clear of the frame, while the check below only asks
                // for the text to be inside it. Where a text overshoots both edges of one axis,
                // the later line wins.
                if (textBox.MinPoint.X < left + lift) dx = left + lift - textBox.MinPoint.X;
                if (textBox.MaxPoint.X > right - lift) dx = right - lift - textBox.MaxPoint.X;
                if (textBox.MinPoint.Y < bottom + lift) dy = bottom + lift - textBox.MinPoint.Y;
                if (textBox.MaxPoint.Y > top - lift) dy = top - lift - textBox.MaxPoint.Y;
                if (dx == 0.0 && dy == 0.0)
                    continue;

                Point2d origin = dim.Text.Origin;
                // This is never zero here, because a text already inside was skipped above.
                double lenXy = Math.Sqrt(dx * dx + dy * dy);

                // Each try starts again from the original origin. Step 0 moves the text by exactly
                // its overshoot, and each later step adds ArrowReachCm along the same direction.
                // An overshoot of dx = 0.3, dy = 0 gives moves of 0.3, 1.0, 1.7 and so on up to
                // 3.8 cm. After the sixth try the text stays where that try left it.
                for (int step = 0; step <= 5; step++) {
                    double scale = (lenXy + step * ArrowReachCm) / lenXy;
                    dim.Text.Origin = tg.CreatePoint2d(origin.X + dx * scale, origin.Y + dy * scale);

                    textBox = dim.Text.RangeBox;
                    if (textBox.MinPoint.X >= left && textBox.MaxPoint.X <= right
                        && textBox.MinPoint.Y >= bottom && textBox.MaxPoint.Y <= top)
                        break;
                }
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }
    }

    /// <summary>
    /// The top of the area the drawing may use: the lowest horizontal border
    /// rule in the upper half that spans at least half the sheet, else the
    /// border's range box, else the sheet's height.
    /// </summary>
    internal static double ContentTopCm(Sheet sheet)
    {
        try {
            double top = sheet.Height;

            foreach (SketchLine line in sheet.Border.Definition.Sketch.SketchLines) {
                Point2d a = line.StartSketchPoint.Geometry;
                Point2d b = line.EndSketchPoint.Geometry;

                if (Math.Abs(a.Y - b.Y) > 1e-6)
                    continue;

                // Only a rule at least half the sheet wide, in the upper half.
                if (Math.Abs(a.X - b.X) < 0.5 * sheet.Width)
                    continue;
                // The lowest qualifying rule wins. Each accepted rule lowers top, and anything at
                // or above it is skipped after that.
                if (a.Y <= 0.5 * sheet.Height || a.Y >= top)
                    continue;

                top = a.Y;
            }

            // top still at the sheet height means no rule was found.
            if (top < sheet.Height)
                return top;
        } catch { /* no readable frame: the range box */ }

        Box2d range = FrameFromRange(sheet);
        return range != null ? range.MaxPoint.Y : sheet.Height;
    }

    /// <summary>
    /// The border's range box where it lies inside the sheet on every side,
    /// else null.
    /// </summary>
    private static Box2d FrameFromRange(Sheet sheet)
    {
        try {
            Box2d range = sheet.Border.RangeBox;
            // A box within 1e-3 cm of any sheet edge is taken as no frame.
            if (range.MinPoint.X > 1e-3 && range.MinPoint.Y > 1e-3
                && range.MaxPoint.X < sheet.Width - 1e-3 && range.MaxPoint.Y < sheet.Height - 1e-3)
                return range;
        } catch { }

        return null;
    }

    /// <summary>
    /// Centres every shown view label over its view, just above the
    /// dimensions on top of it.
    /// </summary>
    internal static void PlaceViewLabels(Sheet sheet)
    {
        foreach (DrawingView view in sheet.DrawingViews) {
            try {
                if (!view.ShowLabel)
                    continue;

                DrawingViewLabel label = view.Label;
                double height = label.RangeBox.MaxPoint.Y - label.RangeBox.MinPoint.Y;

                Point2d position = label.Position;
                position.X = MidX(view);
                position.Y = TopWithDimensions(sheet, view) + LabelGapCm + height;
                label.Position = position;
            } catch (Exception) {
                // A label is only a fairing, and not one that is allowed to
                // stop the sheet.
            }
        }
    }

    /// <summary>
    /// The top of a view together with the texts of its own dimensions that
    /// lie above it.
    /// </summary>
    internal static double TopWithDimensions(Sheet sheet, DrawingView view)
    {
        double left = view.Left - DimensionLineGapCm;
        double right = view.Left + view.Width + DimensionLineGapCm;
        double top = view.Top;
        string viewName = view.Name;

        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            if (OwningViewName(dim) != viewName)
                continue;

            Box2d box;
            try { box = dim.Text.RangeBox; } catch { continue; }

            // The band is the view's width widened by DimensionLineGapCm on each side. Texts whose
            // bottom lies more than that gap below the view's top are ignored.
            if (box.MaxPoint.X < left || box.MinPoint.X > right)
                continue;
            if (box.MinPoint.Y < view.Top - DimensionLineGapCm)
                continue;

            top = Math.Max(top, box.MaxPoint.Y);
        }
        return top;
    }

    // ------------------------------------------------------------------
    // Frame
    //

    /// <summary>Where the template rules its content's left edge, or `0` when it
    /// rules nothing.</summary>
    internal static double FrameLeftCm(Sheet sheet)
    {
        return FrameLine(sheet, vertical: true);
    }

    /// <summary>
    /// Where the template rules its content's bottom edge, or `0` when it
    /// rules nothing. Read off the border lines where it has any, the range
    /// box where it has none.
    /// </summary>
    internal static double FrameBottomCm(Sheet sheet)
    {
        return FrameLine(sheet, vertical: false);
    }

    private static double FrameLine(Sheet sheet, bool vertical)
    {
        try {
            double edge = double.MaxValue;

            double alongMax = vertical ? 0.5 * sheet.Width : 0.5 * sheet.Height;
            double acrossMin = vertical ? 0.5 * sheet.Height : 0.5 * sheet.Width;

            foreach (SketchLine line in sheet.Border.Definition.Sketch.SketchLines) {
                Point2d a = line.StartSketchPoint.Geometry;
                Point2d b = line.EndSketchPoint.Geometry;

                double parallelGap = vertical ? Math.Abs(a.X - b.X) : Math.Abs(a.Y - b.Y);
                double acrossGap = vertical ? Math.Abs(a.Y - b.Y) : Math.Abs(a.X - b.X);
                double position = vertical ? a.X : a.Y;

                // A rule must be exact to 1e-6 across its axis and run at least half the sheet's
                // other side.
                if (parallelGap > 1e-6 || acrossGap < acrossMin)
                    continue;

                // Only a rule off the sheet's edge, in the lower or left half.
                if (position <= 0.001 || position >= alongMax)
                    continue;

                // The smallest qualifying position wins, which is the rule nearest the left or
                // bottom edge.
                if (position < edge)
                    edge = position;
            }

            if (edge < double.MaxValue)
                return edge;
        } catch (Exception) {
            // Read instead from the range box of the template border.
        }

        Box2d range = FrameFromRange(sheet);
        if (range == null)
            // No readable frame edge at all.
            return 0.0;

        return vertical ? range.MinPoint.X : range.MinPoint.Y;
    }

    // ------------------------------------------------------------------
    // View placement
    // ------------------------------------------------------------------

    internal static void AlignGroupToFrameLeft(Sheet sheet, DrawingView root, bool onlyInward = false)
    {
        if (root == null)
            return;

        // The group is the root and its direct children. Grandchildren are not counted or moved.
        var group = new HashSet<string> { root.Name };
        foreach (DrawingView view in sheet.DrawingViews)
            try { if (view.ParentView != null && view.ParentView.Name == root.Name) group.Add(view.Name); } catch { }

        double groupLeftmost = double.MaxValue;
        foreach (DrawingView view in sheet.DrawingViews) {
            if (group.Contains(view.Name))
                groupLeftmost = Math.Min(groupLeftmost, view.Left);
        }

        // The group's own dimension texts count too.
        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            if (!group.Contains(OwningViewName(dim) ?? ""))
                continue;

            try { groupLeftmost = Math.Min(groupLeftmost, dim.Text.RangeBox.MinPoint.X); } catch { }
        }

        if (groupLeftmost == double.MaxValue)
            return;

        // This puts the group's left-most view edge or dimension text FrameGapCm to the right of
        // the frame's left rule.
        double shift = FrameLeftCm(sheet) + FrameGapCm - groupLeftmost;

        // onlyInward keeps a group that is already further right from being pulled left.
        if (Math.Abs(shift) < SettleMoveCm || (onlyInward && shift < 0.0))
            return;

        // Where the group moves right, the child views' places are noted so any
        // that did not follow the root can be moved after it.
        var lefts = new Dictionary<string, double>();
        // Children are noted only for a rightward move. On a leftward move, whatever the root's
        // move does to them stands.
        if (shift > 0.0) {
            foreach (DrawingView view in sheet.DrawingViews) {
                if (group.Contains(view.Name))
                    lefts[view.Name] = view.Left;
            }
        }

        Point2d movedTo = root.Position;
        movedTo.X += shift;
        root.Position = movedTo;

        foreach (DrawingView view in sheet.DrawingViews) {
            if (view.Name == root.Name)
                continue;

            if (!lefts.TryGetValue(view.Name, out double left))
                continue;

            try {
                // cut is the distance a child still lacks. With a shift of 2, a child that
                // followed the root by 2 gets 0 and is skipped, and one that did not move gets 2.
                double cut = shift - (view.Left - left);

                if (Math.Abs(cut) < SettleMoveCm)
                    continue;

                Point2d position = view.Position;
                position.X += cut;
                view.Position = position;
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }
    }

    /// <summary>
    /// True for an isometric view: one of the four iso orientations, or a
    /// line of sight neither parallel nor perpendicular to its parent's.
    /// </summary>
    internal static bool IsIsometric(DrawingView view)
    {
        try {
            ViewOrientationTypeEnum o = view.Camera.ViewOrientationType;

            if (o == ViewOrientationTypeEnum.kIsoTopRightViewOrientation
                || o == ViewOrientationTypeEnum.kIsoTopLeftViewOrientation
                || o == ViewOrientationTypeEnum.kIsoBottomLeftViewOrientation
                || o == ViewOrientationTypeEnum.kIsoBottomRightViewOrientation)
                return true;

            // Otherwise tell it apart from its parent.
            DrawingView parent = view.ParentView;
            if (parent == null)
                return false;

            Point eye = view.Camera.Eye, target = view.Camera.Target;
            Point pEye = parent.Camera.Eye, pTarget = parent.Camera.Target;

            double ax = eye.X - target.X, ay = eye.Y - target.Y, az = eye.Z - target.Z;
            double bx = pEye.X - pTarget.X, by = pEye.Y - pTarget.Y, bz = pEye.Z - pTarget.Z;
            double la = Math.Sqrt(ax * ax + ay * ay + az * az);
            double lb = Math.Sqrt(bx * bx + by * by + bz * bz);
            // A camera with its eye on its target has no line of sight, and such a view is not
            // called isometric.
            if (la < 1e-9 || lb < 1e-9)
                return false;

            // This is the cosine of the angle between the two lines of sight, with the sign
            // dropped. An iso along (1,1,1) against a parent along (0,0,1) gives 1/√3 ≈ 0.58,
            // which is inside the band. An ortho gives about 0 or 1.
            double cos = Math.Abs(ax * bx + ay * by + az * bz) / (la * lb);
            // An ortho's line of sight is parallel or perpendicular to its
            // parent's; the iso's is at neither angle.
            return cos > 0.1 && cos < 0.99;
        } catch {
            return false;
        }
    }

    // ------------------------------------------------------------------
    // Dimensions
    // ------------------------------------------------------------------

    private static string OwningViewName(DrawingDimension dim)
    {
        try { return OwningView(dim)?.Name; } catch { return null; }
    }

    public static void AbortDrawing(DrawingContext ctx)
    {
        string path = null;
        // The path is read before closing, while the document can still be asked for it.
        try { path = ctx.Doc.FullFileName; } catch { }

        // true closes without saving.
        try { ctx.Doc.Close(true); } catch { }
        try { if (path != null) System.IO.File.Delete(path); } catch { }
    }

    // ------------------------------------------------------------------
    // Time limit and steps
    //

    internal static void CheckTimeLimit()
    {
        // A null GiveUpAt means there is no limit.
        if (GiveUpAt != null && DateTime.Now > GiveUpAt.Value)
            throw new TimeLimitException();
    }

    /// <summary>
    /// Runs one optional step of the build. A step that fails is logged and
    /// the sheet goes on without it. Going over the time limit is passed on,
    /// abandoning the whole drawing.
    /// </summary>
    public static void RunStep(DrawingContext ctx, string stepName, Action action)
    {
        // The limit is checked before each step, so no step starts after it has passed.
        CheckTimeLimit();
        try {
            action();
        } catch (TimeLimitException) {
            throw;
        } catch (Exception ex) {
            if (ctx.Log != null)
                ctx.Log(ctx.Name + " " + stepName + ": " + ex.Message + "\r\n");
        }
    }

    public static SheetGrid BuildSheetGrid(TransientGeometry tg, Sheet sheet,
        double frontRowFactor = 1.0)
    {
        double colRight  = sheet.Width  / 4.242857;
        double colIso    = sheet.Width  / 3.7125;
        double colBack   = sheet.Width  / 1.916129;
        double rowTop   = sheet.Height / 2.625;
        double rowFrontBase = sheet.Height / 1.44827;
        // The scaled front row is capped at 78 % of the sheet height. Flat keeps the unscaled row.
        double rowFront = Math.Min(rowFrontBase * frontRowFactor, sheet.Height * 0.78);

        return new SheetGrid {
            Front = tg.CreatePoint2d(colRight, rowFront),
            Right = tg.CreatePoint2d(colBack , rowFront),
            Top   = tg.CreatePoint2d(colRight, rowTop),
            Iso   = tg.CreatePoint2d(colIso * 3, rowTop),
            Flat  = tg.CreatePoint2d(colIso * 3, rowFrontBase)
        };
    }


    internal static double MidX(DrawingView view) { return view.Left + view.Width  / 2.0; }
    internal static double MidY(DrawingView view) { return view.Top  - view.Height / 2.0; }

    /// <summary>
    /// Moves a view by however much is needed to put its centre at (x, y) on the
    /// sheet, whatever the view's Position happens to measure from.
    /// </summary>
    internal static void CentreViewAt(DrawingView view, TransientGeometry tg, double x, double y)
    {
        Point2d p = view.Position;
        // The move is applied as an offset from the current Position, so it works whichever point
        // Position names. A view centred at 10 with a Position of 12, moved to 15, gets a Position
        // of 17.
        view.Position = tg.CreatePoint2d(p.X + x - MidX(view), p.Y + y - MidY(view));
    }

    /// <summary>
    /// A point for a child view: past the parent's right edge when right is
    /// set, else in line with the parent; below its bottom edge when below is
    /// set, else in line with the parent.
    /// </summary>
    internal static Point2d OutsideParent(TransientGeometry tg, DrawingView parent, Point2d wanted,
        bool right, bool below)
    {
        double x = wanted.X, y = wanted.Y;
        double parentRight = parent.Left + parent.Width, parentBottom = parent.Top - parent.Height;

        // A wanted point already past the parent's right edge is kept; otherwise it is set 1 cm
        // past that edge. Without right, X follows the parent's Position, so the two line up.
        if (right) { if (x <= parentRight) x = parentRight + 1.0; }
        else         x = parent.Position.X;

        // The same rule applies below the parent's bottom edge, with Y following the parent's
        // Position when below is not set.
        if (below) { if (y >= parentBottom) y = parentBottom - 1.0; }
        else         y = parent.Position.Y;

        return tg.CreatePoint2d(x, y);
    }

    /// <summary>
    /// Picks the preferred scale whose projected footprint comes closest to,
    /// while staying under, the sheet width divided by 2.5.
    /// </summary>
    public static double CalculateScale(Box rangeBox, double sheetWidth)
    {
        double x = rangeBox.MaxPoint.X - rangeBox.MinPoint.X;
        double y = rangeBox.MaxPoint.Y - rangeBox.MinPoint.Y;
        double z = rangeBox.MaxPoint.Z - rangeBox.MinPoint.Z;

        double[] tryScales = DrawingRules.PreferredScales;
        // Where no scale fits under the limit, the first preferred scale is returned unchecked.
        double bestScale = tryScales[0];
        double smallestLeftover = double.MaxValue;

        // A scale is taken only when the width and the height both stay under sheetWidth / 2.5 and
        // both leftovers beat the best so far. On a 42 cm sheet the limit is 16.8. A 10 × 5 × 2
        // part at 0.5 spans (20 + 4) × 0.5 = 12 by (10 + 4) × 0.5 = 7, leaving 4.8 and 9.8, so the
        // best leftover becomes 9.8.
        foreach (double scale in tryScales) {
            double width  = (x * 2 + z * 2) * scale;
            double height = (y * 2 + z * 2) * scale;
            double leftoverWidth  = Math.Abs(sheetWidth / 2.5 - width);
            double leftoverHeight = Math.Abs(sheetWidth / 2.5 - height);

            if (width < sheetWidth / 2.5 && height < sheetWidth / 2.5
                && leftoverWidth < smallestLeftover && leftoverHeight < smallestLeftover) {
                smallestLeftover = Math.Max(leftoverWidth, leftoverHeight);
                bestScale = scale;
            }
        }

        return bestScale;
    }

    internal static DrawingView OwningView(DrawingDimension dim)
    {
        try {
            GeometryIntent intent = null;

            if (dim is LinearGeneralDimension linear) {
                intent = linear.IntentOne;

            } else {
                if (dim is AngularGeneralDimension angular) {
                    intent = angular.IntentOne;

                } else {
                    if (dim is DiameterGeneralDimension dia)
                        intent = dia.Intent;

                    else {
                        if (dim is RadiusGeneralDimension rad)
                            intent = rad.Intent;

                        else {
                            if (dim is OrdinateDimension ord)
                                intent = ord.Intent;
                        }
                    }
                }
            }

            object placedOn = intent?.Geometry;

            // The first intent's curve decides the view. A centermark is followed to the curve it
            // is attached to.
            if (placedOn is DrawingCurve curve)
                return curve.Parent;

            if (placedOn is Centermark mark && mark.AttachedEntity is GeometryIntent markOf
                                            && markOf.Geometry is DrawingCurve under)
                return under.Parent;

        } catch {
            return null;
        }

        return null;
    }

    /// <summary>
    /// How far a view's own dimensions reach past its edge, so the overalls can
    /// be set past them rather than colliding. `0.7` is the arrow and its reach.
    /// </summary>
    internal static double MarginPastDimensions(Sheet sheet, DrawingView view, bool below)
    {
        double edge = view.Top - view.Height;
        double reach = below ? edge : view.Left;
        string name = view.Name;

        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            try {
                string owner = OwningViewName(dim);
                // A dimension with no readable owner counts as this view's.
                if (owner != null && owner != name)
                    continue;

                Box2d box = dim.Text.RangeBox;

                if (below) {
                    if (box.MaxPoint.X < view.Left || box.MinPoint.X > view.Left + view.Width)
                        continue;
                    // Only texts wholly below the edge, or wholly to the left of the view, count.
                    if (box.MaxPoint.Y > edge)
                        continue;
                    reach = Math.Min(reach, box.MinPoint.Y);
                } else {
                    if (box.MaxPoint.Y < edge || box.MinPoint.Y > view.Top)
                        continue;
                    if (box.MaxPoint.X > view.Left)
                        continue;
                    reach = Math.Min(reach, box.MinPoint.X);
                }
            } catch {
                // A dimension with no readable text is not held back for that.
            }
        }

        // The result is the distance from the edge to the farthest text, plus ArrowReachCm. An
        // edge at 10 with a text reaching down to 8.5 gives 1.5 + 0.7 = 2.2. With no text past the
        // edge it is 0.7.
        return (below ? edge - reach : view.Left - reach) + ArrowReachCm;
    }

    /// <summary>
    /// Adds the overall width below the view and the overall height to its
    /// left, measured between the ends of its straight contour lines.
    /// </summary>
    public static void AddOverallDimensions(Inventor.Application app, Sheet sheet, DrawingView view, double margin,
        bool includeHorizontal = true, bool includeVertical = true)
    {
        if (view == null)
            return;

        List<DrawingCurve> contourCurves = GetStraightContourCurves(view);
        AddDimensions(app, sheet, view, contourCurves, margin, includeHorizontal, includeVertical);
    }

    // Both ends of a DrawingCurve: off the curve where it reports them, else
    // off its first segment's line.

    internal static bool TryCurveEnds(DrawingCurve curve, out Point2d start, out Point2d end)
    {
        start = end = null;

        try {
            start = curve.StartPoint;
            end = curve.EndPoint;
            if (start != null && end != null)
                return true;
        } catch {
            // Not every curve kind reports them on the curve.
        }

        try {
            // Segments is 1-based, and only a line first segment gives the ends.
            if (curve.Segments[1].Geometry is LineSegment2d seg) {
                start = seg.StartPoint;
                end = seg.EndPoint;
                return start != null && end != null;
            }
        } catch {
            // Unreadable either way.
        }

        return false;
    }

    public static void AddDimensions(Inventor.Application app, Sheet sheet, DrawingView view,
        List<DrawingCurve> contourCurves, double margin,
        bool includeHorizontal = true, bool includeVertical = true)
    {
        var horizontalCurves = new List<ContourLine>();
        var verticalCurves = new List<ContourLine>();

        foreach (DrawingCurve curve in contourCurves) {
            if (!TryCurveEnds(curve, out Point2d a, out Point2d b))
                continue;

            var entry = new ContourLine { Curve = curve, A = a, B = b };
            // A line that is off by more than 1e-4 on both axes goes into neither list, so a
            // slanted line never anchors an overall.
            if (Math.Abs(a.Y - b.Y) < 1e-4)
                horizontalCurves.Add(entry);
            else if (Math.Abs(a.X - b.X) < 1e-4)
                verticalCurves.Add(entry);
        }

        // The horizontal overall is measured between the ends of vertical lines, and the vertical
        // overall between horizontal ones.
        if (includeHorizontal)
            DimensionChain(app, sheet, view, verticalCurves, margin, true);

        if (includeVertical)
            DimensionChain(app, sheet, view, horizontalCurves, margin, false);
    }

    /// <summary>
    /// One overall dimension across the view: the outermost ends are tried in
    /// pairs until a dimension between them reads the distance between them;
    /// each that does not is deleted again.
    /// </summary>
    private static void DimensionChain(Inventor.Application app, Sheet sheet, DrawingView view,
        List<ContourLine> curves, double margin, bool isHorizontalDimension)
    {
        List<ViewEnd> lows = EndsOf(sheet, view, isHorizontalDimension, false, curves);
        List<ViewEnd> highs = EndsOf(sheet, view, isHorizontalDimension, true, curves);

        TransientGeometry tg = app.TransientGeometry;
        GeneralDimensions dims = sheet.DrawingDimensions.GeneralDimensions;
        double scale = view.Scale;

        foreach (ViewEnd lo in lows.Take(MostEndsTried)) {
            foreach (ViewEnd hi in highs.Take(MostEndsTried)) {
                // The lowest and highest ends lie on the same circle. The whole chain is given up
                // there, including any pairs not yet tried.
                if (ReferenceEquals(lo.Curve, hi.Curve)
                    && lo.Curve.ProjectedCurveType == Curve2dTypeEnum.kCircleCurve2d)
                    return;

                // The dimension line sits halfway between the two ends along the axis, a margin
                // below the view or a margin to its left.
                double at = (lo.At + hi.At) / 2.0;
                try {
                    LinearGeneralDimension overall = isHorizontalDimension
                        ? dims.AddLinear(tg.CreatePoint2d(at, view.Top - view.Height - margin),
                                         lo.Intent, hi.Intent, DimensionTypeEnum.kHorizontalDimensionType,
                                         true, Type.Missing, Type.Missing)
                        : dims.AddLinear(tg.CreatePoint2d(view.Left - margin, at),
                                         lo.Intent, hi.Intent, DimensionTypeEnum.kVerticalDimensionType,
                                         true, Type.Missing, Type.Missing);

                    // Kept only where it reads the distance between the two ends.
                    if (overall.Attached && Math.Abs(Math.Abs(overall.ModelValue) * scale - (hi.At - lo.At)) <= OverallReadToleranceCm)
                        return;

                    overall.Delete();
                } catch (Exception) {
                    // Try the next pair.
                }
            }
        }
    }

    /// <summary>
    /// The first end of a view at its lowest or highest extent along one axis,
    /// or `null` where there is none.
    /// </summary>
    internal static ViewEnd EndOf(Sheet sheet, DrawingView view, bool alongX,
        bool atMax, bool lineIsHigh = false)
    {
        return EndsOf(sheet, view, alongX, atMax, null, lineIsHigh).FirstOrDefault();
    }

    /// <summary>
    /// Of a line's two ends at the extreme, the one that sorts first by
    /// Across; either where only one is there.
    /// </summary>
    private static ViewEnd NearestToLine(Sheet sheet, DrawingCurve curve, bool alongX, double extreme,
        double tol, bool lineIsHigh)
    {
        ViewEnd c1 = TryEnd(sheet, curve, PointIntentEnum.kStartPointIntent, alongX, extreme, tol);
        ViewEnd c2 = TryEnd(sheet, curve, PointIntentEnum.kEndPointIntent, alongX, extreme, tol);

        if (c1 == null || c2 == null)
            return c1 ?? c2;

        // Where both ends of a line lie on the extreme, the smaller Across wins. With lineIsHigh
        // set, that is the higher end.
        return Across(c2, alongX, lineIsHigh) < Across(c1, alongX, lineIsHigh) ? c2 : c1;
    }

    /// <summary>
    /// Where an end sits across the chain's own axis, negated where lineIsHigh
    /// is set, so that sorting puts the wanted end first.
    /// </summary>
    private static double Across(ViewEnd end, bool alongX, bool lineIsHigh)
    {
        Point2d p = end.Intent.PointOnSheet;
        double across = alongX ? p.Y : p.X;
        return lineIsHigh ? -across : across;
    }

    private static List<ViewEnd> EndsOf(Sheet sheet, DrawingView view, bool alongX,
        bool atMax, List<ContourLine> straight, bool lineIsHigh = false)
    {
        var ends = new List<ViewEnd>();
        // These start values make the first readable curve always count as beyond the extreme.
        double extreme = atMax ? double.MinValue : double.MaxValue;

        // Each curve's reach along the axis. A sketched curve may not set a
        // new extreme.
        var spans = new List<KeyValuePair<DrawingCurve, double>>();
        foreach (DrawingCurve c in view.get_DrawingCurves(Type.Missing)) {
            try {
                ReachOf(c, out double cMinX, out double cMinY, out double cMaxX, out double cMaxY);

                double span = alongX ? (atMax ? cMaxX : cMinX) : (atMax ? cMaxY : cMinY);
                bool beyond = atMax ? span > extreme : span < extreme;
                // A sketched curve is skipped only when it would pass the current extreme. A
                // sketched first curve is therefore always left out, while one met later inside
                // the extreme is still kept.
                if (beyond && IsSketched(c))
                    continue;

                spans.Add(new KeyValuePair<DrawingCurve, double>(c, span));
                if (beyond) extreme = span;
            } catch { }
        }
        // With no readable curve the list is empty, so EndOf yields null.
        if (spans.Count == 0)
            return ends;

        // Straight contour lines on the extreme are taken first. Only their A end is tested,
        // within 0.002 cm.
        if (straight != null) {
            foreach (ContourLine line in straight.Where(l =>
                         Math.Abs((alongX ? l.A.X : l.A.Y) - extreme) < 0.002)) {
                ViewEnd end = NearestToLine(sheet, line.Curve, alongX, extreme, 0.002, lineIsHigh)
                    ?? TryEnd(sheet, line.Curve, PointIntentEnum.kMidPointIntent, alongX, extreme, 0.002);
                if (end != null)
                    ends.Add(end);
            }
        }

        // For a circle or arc, the intent is its extreme point on the side being measured, such as
        // the right-most point when atMax is set along X.
        PointIntentEnum where = alongX
            ? (atMax ? PointIntentEnum.kCircleRightPointIntent : PointIntentEnum.kCircleLeftPointIntent)
            : (atMax ? PointIntentEnum.kCircleTopPointIntent : PointIntentEnum.kCircleBottomPointIntent);

        // Ends that IsEdgeOnCircle flags are set aside and only appended after
        // the rest.
        var fromCircles = new List<ViewEnd>();

        foreach (KeyValuePair<DrawingCurve, double> entry in spans) {
            if (atMax ? entry.Value < extreme - 0.002 : entry.Value > extreme + 0.002)
                continue;

            // The fallback order is the circle's extreme point, then a line end on the extreme,
            // then the midpoint.
            ViewEnd end = TryEnd(sheet, entry.Key, where, alongX, extreme, 0.002)
                 ?? NearestToLine(sheet, entry.Key, alongX, extreme, 0.002, lineIsHigh)
                 ?? TryEnd(sheet, entry.Key, PointIntentEnum.kMidPointIntent, alongX, extreme, 0.002);

            // A curve already taken from the straight list is not added a second time.
            if (end == null || ends.Any(e => ReferenceEquals(e.Curve, entry.Key)))
                continue;

            (IsEdgeOnCircle(entry.Key) ? fromCircles : ends).Add(end);
        }

        // Sorted before the set-aside ends are appended; an unreadable one
        // sorts last.
        ends = ends.OrderBy(x => { try { return Across(x, alongX, lineIsHigh); } catch { return double.MaxValue; } }).ToList();
        ends.AddRange(fromCircles);

        return ends;
    }

    /// <summary>
    /// True for a curve projected from a sketch rather than from the part's
    /// own geometry.
    /// </summary>
    internal static bool IsSketched(DrawingCurve curve)
    {
        try {
            object model = curve.ModelGeometry;
            return model is SketchEntity || model is SketchLine;
        } catch {
            return false;
        }
    }

    /// <summary>
    /// A curve's extent on the sheet. Lines, circles and arcs use their range
    /// box; any other curve is measured off its stroke points.
    /// </summary>
    private static void ReachOf(DrawingCurve curve, out double minX, out double minY, out double maxX, out double maxY)
    {
        Curve2dEvaluator evaluator = curve.Evaluator2D;
        Box2d box = evaluator.RangeBox;
        minX = box.MinPoint.X; minY = box.MinPoint.Y;
        maxX = box.MaxPoint.X; maxY = box.MaxPoint.Y;

        Curve2dTypeEnum kind = curve.ProjectedCurveType;
        if (kind == Curve2dTypeEnum.kLineSegmentCurve2d || kind == Curve2dTypeEnum.kLineCurve2d
            || kind == Curve2dTypeEnum.kCircleCurve2d
            || kind == Curve2dTypeEnum.kCircularArcCurve2d)
            return;

        try {
            evaluator.GetParamExtents(out double u0, out double u1);
            // Strokes come back as n points in x, y pairs, so point p is at 2p and 2p + 1.
            evaluator.GetStrokes(u0, u1, StrokeToleranceCm, out int n, out double[] strokes);

            // With no stroke points, the range box stands.
            if (n == 0)
                return;

            minX = double.MaxValue; minY = double.MaxValue;
            maxX = double.MinValue; maxY = double.MinValue;

            for (int p = 0; p < n; p++) {
                minX = Math.Min(minX, strokes[2 * p]); maxX = Math.Max(maxX, strokes[2 * p]);
                minY = Math.Min(minY, strokes[2 * p + 1]); maxY = Math.Max(maxY, strokes[2 * p + 1]);
            }
        } catch {
            // Keeps the box.
        }
    }

    /// <summary>
    /// The drawn footprint's extent, measured off the view's curves rather
    /// than off the view's box, leaving out sketched curves. Falls back to the
    /// view's width and height where no curve can be read.
    /// </summary>
    internal static void DrawnSize(DrawingView view, out double width, out double height)
    {
        double minX = double.MaxValue, maxX = double.MinValue;
        double minY = double.MaxValue, maxY = double.MinValue;

        foreach (DrawingCurve c in view.get_DrawingCurves(Type.Missing)) {
            try {
                ReachOf(c, out double cMinX, out double cMinY, out double cMaxX, out double cMaxY);

                // This is tested before IsSketched to spare that call for curves already inside
                // the box. The first curve is never contained, because the box starts inverted.
                if (cMinX >= minX && cMaxX <= maxX && cMinY >= minY && cMaxY <= maxY)
                    continue; // already contained

                if (IsSketched(c))
                    continue;

                minX = Math.Min(minX, cMinX); maxX = Math.Max(maxX, cMaxX);
                minY = Math.Min(minY, cMinY); maxY = Math.Max(maxY, cMaxY);
            } catch { }
        }

        // A zero or unread extent falls back to the view's own size.
        width  = maxX > minX ? maxX - minX : view.Width;
        height = maxY > minY ? maxY - minY : view.Height;
    }

    /// <summary>
    /// True for a straight curve that reports no start point.
    /// </summary>
    private static bool IsEdgeOnCircle(DrawingCurve curve)
    {
        try {
            Curve2dTypeEnum kind = curve.ProjectedCurveType;

            if (kind != Curve2dTypeEnum.kLineSegmentCurve2d
                && kind != Curve2dTypeEnum.kLineCurve2d)
                return false;

            return curve.StartPoint == null;
        } catch {
            return true; // unreadable, so not a safe edge to line up against
        }
    }

    private static ViewEnd TryEnd(Sheet sheet, DrawingCurve curve, PointIntentEnum where,
        bool alongX, double extreme, double tol)
    {
        try {
            GeometryIntent intent = sheet.CreateGeometryIntent(curve, where);
            Point2d p = intent.PointOnSheet;
            if (p == null)
                return null;

            double at = alongX ? p.X : p.Y;
            // An intent whose point is not within tol of the extreme is discarded.
            return Math.Abs(at - extreme) < tol ? new ViewEnd { Curve = curve, Intent = intent, At = at } : null;
        } catch {
            return null;
        }
    }


    public static void TryAddLinearDimension(Sheet sheet, Point2d pt, GeometryIntent i1, GeometryIntent i2,
                                            DimensionTypeEnum dimType)
    {
        try {
            sheet.DrawingDimensions.GeneralDimensions.AddLinear(pt, i1, i2, dimType, true, Type.Missing, Type.Missing);
        } catch (Exception) {
            // Only a fairing, and not one that is allowed to stop the sheet.
        }
    }

    public static List<DrawingCurve> GetStraightContourCurves(DrawingView view)
    {
        var result = new List<DrawingCurve>();
        foreach (DrawingCurve curve in view.get_DrawingCurves(Type.Missing)) {
            if (curve.ProjectedCurveType == Curve2dTypeEnum.kLineCurve2d
                || curve.ProjectedCurveType == Curve2dTypeEnum.kLineSegmentCurve2d)
                result.Add(curve);
        }
        return result;
    }

    // ------------------------------------------------------------------
    // Ordinate dimensions
    //

    public static List<GeometryIntent> FilterAndSortIntents(
        List<(double Value, GeometryIntent Intent, bool HasGap)> rawTargets, double minSpacing)
    {
        // The list is sorted ascending by Value, and the first and last of this order are the
        // edges.
        var sorted = rawTargets.OrderBy(t => t.Value).ToList();

        var remaining = new List<(double Value, GeometryIntent Intent)>();
        for (int i = 0; i < sorted.Count; i++) {
            var target = sorted[i];
            bool isEdge = i == 0 || i == sorted.Count - 1;
            // An inner target with a gap is dropped. An edge target is kept whatever its gap.
            if (!isEdge && target.HasGap)
                continue;

            if (remaining.Count > 0 && Math.Abs(target.Value - remaining[remaining.Count - 1].Value) < minSpacing) {
                if (!isEdge)
                    continue;

                // An edge that crowds the last kept point replaces it, unless that point is the
                // only one kept, in which case the edge is dropped. Values 0, 0.03, 1 and 1.02 at
                // spacing 0.05 give 0 and 1.02: 0.03 is dropped as an inner point, and 1.02
                // replaces 1.
                if (remaining.Count > 1)
                    remaining.RemoveAt(remaining.Count - 1);
                else
                    continue;
            }
            remaining.Add((target.Value, target.Intent));
        }

        return remaining.Select(r => r.Intent).ToList();
    }

    public static (bool HasX, bool HasY) AddOrdinateSets(Inventor.Application app, Sheet sheet,
        DrawingView view,
        List<(double Value, GeometryIntent Intent, bool HasGap)> xTargets,
        List<(double Value, GeometryIntent Intent, bool HasGap)> yTargets,
        double margin, bool skipX = false, bool skipY = false, double minSpacing = 0.05,
        ICollection<GeometryIntent> holes = null)
    {
        bool addedX = false;
        bool addedY = false;
        if (xTargets.Count == 0 && yTargets.Count == 0)
            return (false, false);

        TransientGeometry tg = app.TransientGeometry;

        // Thinning works on the filtered list. The raw targets only supply each intent's value.
        List<GeometryIntent> keptX = ThinToCapacity(xTargets, FilterAndSortIntents(xTargets, minSpacing), view.Width, holes);
        List<GeometryIntent> keptY = ThinToCapacity(yTargets, FilterAndSortIntents(yTargets, minSpacing), view.Height, holes);

        // The larger paper is asked for even where the set is not added afterwards.
        if ((!skipX && Crowded(keptX.Count, view.Width)) || (!skipY && Crowded(keptY.Count, view.Height)))
            DrawingPreferences.WantsLargerPaper = true;

        double x = view.Left - margin;
        double belowY = view.Top - view.Height - margin;

        // A set needs at least three points. With two or fewer, that direction gets nothing and
        // reports false.
        if (!skipX && keptX.Count > 2) {
            Inventor.ObjectCollection collX = app.TransientObjects.CreateObjectCollection();
            foreach (var intent in keptX)
                collX.Add(intent);

            try {
                // The X set's line starts at the view's left edge (x + margin) and sits a margin
                // below the view.
                OrdinateDimensionSet setX = sheet.DrawingDimensions.OrdinateDimensionSets.Add(collX,
                    tg.CreatePoint2d(x + margin, belowY), DimensionTypeEnum.kHorizontalDimensionType,
                    Type.Missing, Type.Missing);
                setX.ContinuousRunning = false;
                setX.Precision = DrawingPreferences.PrecisionOr(2);
                SpreadLabels(sheet, setX, horizontal: true);
                addedX = true;
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }

        if (!skipY && keptY.Count > 2) {
            Inventor.ObjectCollection collY = app.TransientObjects.CreateObjectCollection();
            foreach (var intent in keptY)
                collY.Add(intent);

            try {
                // The Y set's line starts at the view's bottom and sits a margin left of the view.
                OrdinateDimensionSet setY = sheet.DrawingDimensions.OrdinateDimensionSets.Add(collY,
                    tg.CreatePoint2d(x, belowY + margin), DimensionTypeEnum.kVerticalDimensionType,
                    Type.Missing, Type.Missing);
                setY.ContinuousRunning = false;
                setY.Precision = DrawingPreferences.PrecisionOr(2);
                SpreadLabels(sheet, setY, horizontal: false);
                addedY = true;
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }

        return (addedX, addedY);
    }

    /// <summary>
    /// True where a set has at least six labels and they need more room than
    /// a quarter more than the view's extent.
    /// </summary>
    private static bool Crowded(int labels, double extent)
    {
        // Eight labels need 8 × 0.55 = 4.4 cm, which is over 1.25 × 3 = 3.75 for a 3 cm extent, so
        // the set is crowded. Five labels never count as crowded, however tight.
        return labels >= CrowdedLabelCount
            && labels * OrdinateLabelCm > 1.25 * extent;
    }

    /// <summary>
    /// Thins a set down to the number of labels its extent has room for,
    /// dropping the most closely spaced inner points first. The ends and the
    /// holes are never dropped.
    /// </summary>
    private static List<GeometryIntent> ThinToCapacity(
        List<(double Value, GeometryIntent Intent, bool HasGap)> targets,
        List<GeometryIntent> kept, double extent, ICollection<GeometryIntent> holes)
    {
        // The capacity is extent plus OrdinateFanCm over one label width, capped at
        // MostOrdinateLabels. A 2 cm extent gives (2 + 4) / 0.55 = 10.9, so 10 labels.
        int most = Math.Min(MostOrdinateLabels, (int)((extent + OrdinateFanCm) / OrdinateLabelCm));
        // Sets of two or fewer points are never thinned.
        if (kept.Count <= most || kept.Count < 3)
            return kept;

        // Every kept intent comes from targets, so each has a value here. A repeated intent takes
        // its last value.
        var at = new Dictionary<GeometryIntent, double>();
        foreach (var pick in targets)
            at[pick.Intent] = pick.Value;

        var remaining = kept.OrderBy(i => at[i]).ToList();

        while (remaining.Count > most) {
            int drop = -1;
            double worst = double.MaxValue;

            // Index 0 and the last index are never candidates, so the ends always stay.
            for (int i = 1; i < remaining.Count - 1; i++) {
                if (holes != null && holes.Contains(remaining[i]))
                    continue;
                // The gap is to the nearer neighbour. On a tie, the lowest index is dropped.
                double gap = Math.Min(at[remaining[i]] - at[remaining[i - 1]],
                                      at[remaining[i + 1]] - at[remaining[i]]);
                if (gap < worst) {
                    worst = gap;
                    drop = i;
                }
            }

            // Nothing but the ends and the holes is left.
            if (drop < 0)
                break;

            remaining.RemoveAt(drop);
        }

        // This can still hold more than `most` where the ends and holes alone exceed it.
        return remaining;
    }

    /// <summary>
    /// Spreads a set's label texts so each is at least one label width past
    /// the one before, pulling them back where the last would pass the frame.
    /// </summary>
    internal static void SpreadLabels(Sheet sheet, OrdinateDimensionSet set, bool horizontal)
    {
        try {
            var members = new List<OrdinateDimension>();
            foreach (OrdinateDimension member in set.Members)
                members.Add(member);
            // A single label needs no spreading.
            if (members.Count < 2)
                return;

            double Position(OrdinateDimension m)
            {
                Box2d box = m.Text.RangeBox;
                return horizontal ? 0.5 * (box.MinPoint.X + box.MaxPoint.X)
                                  : 0.5 * (box.MinPoint.Y + box.MaxPoint.Y);
            }

            // Members are ordered by where their text sits, not by set order, so the pushes below
            // only move a label away from the one before it.
            members = members.OrderBy(Position).ToList();

            double step = OrdinateLabelCm;
            double[] wanted = members.Select(Position).ToArray();
            double[] placed = (double[])wanted.Clone();

            // The forward pass keeps each label at least one label width past the previous one.
            // Wanted places 1.0, 1.2 and 1.3 become 1.0, 1.55 and 2.1.
            for (int i = 1; i < placed.Length; i++) {
                placed[i] = Math.Max(placed[i], placed[i - 1] + step);
            }

            // Past the end of the extent, the set settles back, but still
            // pushed apart from its neighbour.
            double far = (horizontal ? sheet.Width - FrameLeftCm(sheet) : ContentTopCm(sheet)) - FrameGapCm;
            // The limit is the right frame edge, taken as mirroring the left margin, or the
            // content top, less FrameGapCm.
            if (placed[placed.Length - 1] > far) {
                placed[placed.Length - 1] = far;
                // The backward pass sets the last label on the limit and keeps each earlier one at
                // least a step below the next. With a limit of 1.8, the places 1.0, 1.55 and 2.1
                // become 0.7, 1.25 and 1.8. Only the far end is bounded.
                for (int i = placed.Length - 2; i >= 0; i--)
                    placed[i] = Math.Min(placed[i], placed[i + 1] - step);
            }

            for (int i = 0; i < members.Count; i++) {
                double move = placed[i] - wanted[i];
                // Moves under 1e-4 cm are skipped, so labels already in place are not touched.
                if (Math.Abs(move) < 1e-4)
                    continue;

                Point2d origin = members[i].Text.Origin;
                if (horizontal)
                    origin.X += move;
                else
                    origin.Y += move;

                members[i].Text.Origin = origin;
            }
        } catch (Exception) {
            // Only a fairing, and not one that is allowed to stop the sheet.
        }
    }

    /// <summary>Moves a dimension's text past one end of its line where the
    /// text does not fit between the ends.</summary>
    internal static bool PushTextOutside(LinearGeneralDimension dim, bool toMin)
    {
        try {
            if (!(dim.DimensionLine is LineSegment2d dimLine))
                return false;

            Point2d s = dimLine.StartPoint, e = dimLine.EndPoint;
            bool alongX = Math.Abs(s.Y - e.Y) < 1e-4;

            // A line that is neither horizontal nor vertical within 1e-4 is handled as slanted.
            if (!alongX && Math.Abs(s.X - e.X) >= 1e-4)
                return PushAlongSlant(dim, s, e, toMin);

            double lineMin = alongX ? Math.Min(s.X, e.X) : Math.Min(s.Y, e.Y);
            double lineMax = alongX ? Math.Max(s.X, e.X) : Math.Max(s.Y, e.Y);

            Box2d box = dim.Text.RangeBox;
            double textMin = alongX ? box.MinPoint.X : box.MinPoint.Y;
            double textMax = alongX ? box.MaxPoint.X : box.MaxPoint.Y;
            // The text fits where the line is at least the text length plus DimensionLineGapCm.
            // Then nothing moves and false is returned.
            if (lineMax - lineMin >= textMax - textMin + DimensionLineGapCm)
                return false;

            // For a line from 2 to 3 and a text from 1.8 to 2.6, the length 1.0 is under 0.8 +
            // 0.35. toMin then shifts by (2 − 0.35) − 2.6 = −0.95, so the text lies at 0.85..1.65
            // and ends 0.35 short of the line.
            double shift = toMin
                ? (lineMin - DimensionLineGapCm) - textMax
                : (lineMax + DimensionLineGapCm) - textMin;

            Point2d origin = dim.Text.Origin;
            if (alongX)
                origin.X += shift;
            else
                origin.Y += shift;
            dim.Text.Origin = origin;
            return true;
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// The same for a slanted dimension line: the text centre is moved along
    /// the line to just past its outward end.
    /// </summary>
    private static bool PushAlongSlant(LinearGeneralDimension dim, Point2d a, Point2d b, bool toMin)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double len = Math.Sqrt(dx * dx + dy * dy);
        if (len < 1e-9)
            return false;

        dx /= len; dy /= len;

        Box2d box = dim.Text.RangeBox;
        double w = box.MaxPoint.X - box.MinPoint.X, h = box.MaxPoint.Y - box.MinPoint.Y;
        // The diagonal of the text box stands for its length, so a turned text is measured by its
        // largest extent.
        double width = Math.Sqrt(w * w + h * h);
        if (len >= width + DimensionLineGapCm)
            return false;

        // Outward is chosen by X alone. toMin takes the end further left, and a on a tie.
        bool outAtA = toMin ? (a.X <= b.X) : (a.X > b.X);
        Point2d outEnd = outAtA ? a : b;
        // The direction runs from a to b, so the amount is negative at a. The text centre lands
        // half its width plus the gap beyond that end.
        double amount = (outAtA ? -1.0 : 1.0) * (0.5 * width + DimensionLineGapCm);

        Point2d origin = dim.Text.Origin;
        // The move is the offset from the box centre added to Origin, so it holds whichever point
        // of the text Origin names.
        origin.X += outEnd.X + dx * amount - 0.5 * (box.MinPoint.X + box.MaxPoint.X);
        origin.Y += outEnd.Y + dy * amount - 0.5 * (box.MinPoint.Y + box.MaxPoint.Y);
        dim.Text.Origin = origin;
        return true;
    }

    /// <summary>
    /// Pushes the text of a chain's first and last dimensions outward where
    /// it does not fit.
    /// </summary>
    internal static void PushCrowdedChainEnds(System.Collections.Generic.IList<LinearGeneralDimension> chain)
    {
        if (chain == null || chain.Count < 2) return;
        PushTextOutside(chain[0], true);
        PushTextOutside(chain[chain.Count - 1], false);
    }

    /// <summary>
    /// Moves a view's overall dimensions clear of its ordinate sets: the
    /// overall width above the view or below the X set, the overall height
    /// left of the Y set.
    /// </summary>
    internal static void MoveOverallsClearOfOrdinates(Sheet sheet, DrawingView view,
                                                      bool xSet, bool ySet, bool horizontalAbove)
    {
        if (view == null || (!xSet && !ySet))
            return;

        string name = view.Name;
        double bottom = view.Top - view.Height;
        double right = view.Left + view.Width;

        // Overalls are matched on the drawn size read off the curves, within SizeToleranceCm, not
        // on the view's box.
        DrawnSize(view, out double width, out double height);

        // These hold the left-most and lowest edges of this view's ordinate texts beside and below
        // it. A text with no readable owner counts as this view's.
        double ordinateMinX = double.MaxValue, ordinateMinY = double.MaxValue;
        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            try {
                if (!(dim is OrdinateDimension))
                    continue;
                if (OwningViewName(dim) is string owner && owner != name)
                    continue;

                Box2d box = dim.Text.RangeBox;
                bool aligned = box.MinPoint.Y <= view.Top && box.MaxPoint.Y >= bottom;
                bool coveredX = box.MinPoint.X <= right && box.MaxPoint.X >= view.Left;

                if (box.MaxPoint.X < view.Left && aligned)
                    ordinateMinX = Math.Min(ordinateMinX, box.MinPoint.X);
                if (box.MaxPoint.Y < bottom && coveredX)
                    ordinateMinY = Math.Min(ordinateMinY, box.MinPoint.Y);
            } catch { }
        }

        double groundAboveText = TextRaiseCm;

        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            try {
                if (!(dim is LinearGeneralDimension overall))
                    continue;
                if (OwningViewName(dim) != name)
                    continue;
                if (!(overall.DimensionLine is LineSegment2d line))
                    continue;

                Point2d a = line.StartPoint, b = line.EndPoint;

                bool horizontal = Math.Abs(a.Y - b.Y) < 1e-4;
                bool vertical = Math.Abs(a.X - b.X) < 1e-4;

                // Only the overalls that span the drawn size are moved.
                if (horizontal && xSet
                    && Math.Abs(Math.Abs(a.X - b.X) - width) < SizeToleranceCm
                    && a.Y < bottom) {
                    // Below the view, the text moves at least ArrowReachCm down, and further where
                    // that would not clear the X set's text by TextRaiseCm plus
                    // DimensionLineGapCm. With no X text below, ordinateMinY stays at
                    // double.MaxValue and the shift is a plain −0.7.
                    double shift = horizontalAbove
                        ? (view.Top + AboveViewCm) - a.Y
                        : Math.Min(-ArrowReachCm,
                                   ordinateMinY - groundAboveText - DimensionLineGapCm - a.Y);
                    Point2d origin = overall.Text.Origin;
                    origin.Y += shift;
                    overall.Text.Origin = origin;
                } else if (vertical && ySet
                           && Math.Abs(Math.Abs(a.Y - b.Y) - height) < SizeToleranceCm
                           && a.X < view.Left) {
                    Point2d origin = overall.Text.Origin;
                    // The same rule applies to the left, but it clears the Y set's text by
                    // TextRaiseCm only.
                    origin.X += Math.Min(-ArrowReachCm,
                                         ordinateMinX - groundAboveText - a.X);
                    overall.Text.Origin = origin;
                }
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }
    }

    /// <summary>
    /// Deletes an overall dimension whose size an ordinate set of the same
    /// view already gives, then moves the remaining overalls clear of the sets.
    /// </summary>
    internal static void SettleOverallsBesideOrdinates(Sheet sheet, DrawingView view,
                                                       bool xSet, bool ySet)
    {
        if (view == null || (!xSet && !ySet))
            return;

        string name = view.Name;
        double bottom = view.Top - view.Height;
        double right = view.Left + view.Width;
        double scale = view.Scale;

        DrawnSize(view, out double width, out double height);

        var belowX = new List<double>();
        var leftOfY = new List<double>();
        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            try {
                if (!(dim is OrdinateDimension))
                    continue;
                if (OwningViewName(dim) is string owner && owner != name)
                    continue;

                Box2d box = dim.Text.RangeBox;
                // Ordinate values are scaled to sheet length so they compare with the drawn size.
                // A value of 40 at scale 0.5 matches a 20 cm width.
                if (box.MaxPoint.Y < bottom && box.MinPoint.X <= right && box.MaxPoint.X >= view.Left)
                    belowX.Add(dim.ModelValue * scale);
                if (box.MaxPoint.X < view.Left && box.MinPoint.Y <= view.Top
                                               && box.MaxPoint.Y >= bottom)
                    leftOfY.Add(dim.ModelValue * scale);
            } catch { }
        }

        // Deletion waits until the walk over the sheet's dimensions is done, so the collection is
        // not changed while it is being enumerated.
        var drop = new System.Collections.Generic.List<DrawingDimension>();
        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            try {
                if (!(dim is LinearGeneralDimension overall))
                    continue;
                if (OwningViewName(dim) != name)
                    continue;
                if (!(overall.DimensionLine is LineSegment2d line))
                    continue;

                Point2d a = line.StartPoint, b = line.EndPoint;

                // The 2e-2 tolerance here equals SizeToleranceCm.
                if (xSet && Math.Abs(a.Y - b.Y) < 1e-4 && a.Y < bottom
                    && Math.Abs(Math.Abs(a.X - b.X) - width) < 2e-2
                    && belowX.Any(v => Math.Abs(v - width) < 2e-2)) {
                    drop.Add(dim);
                } else if (ySet && Math.Abs(a.X - b.X) < 1e-4 && a.X < view.Left
                           && Math.Abs(Math.Abs(a.Y - b.Y) - height) < 2e-2
                           && leftOfY.Any(v => Math.Abs(v - height) < 2e-2)) {
                    drop.Add(dim);
                }
            } catch { }
        }

        foreach (DrawingDimension dim in drop) {
            try { dim.Delete(); } catch (Exception) { }
        }

        // This runs after the deletions, so only the surviving overalls are moved.
        MoveOverallsClearOfOrdinates(sheet, view, xSet, ySet, horizontalAbove: false);
    }

    /// <summary>
    /// Centres a view and its non-isometric children, with their dimensions,
    /// vertically between the content top and the frame bottom or title block,
    /// where the group fits there.
    /// </summary>
    internal static void CentreGroupVertically(Sheet sheet, DrawingView root)
    {
        if (root == null)
            return;

        var group = new HashSet<string> { root.Name };
        foreach (DrawingView view in sheet.DrawingViews) {
            try {
                // Only direct children are taken, and isometric ones stay where they are.
                if (view.ParentView != null && view.ParentView.Name == root.Name && !IsIsometric(view)) group.Add(view.Name);
            } catch { }
        }

        double low = double.MaxValue, high = double.MinValue;
        double leftMostLeft = double.MaxValue, rightMostRight = double.MinValue;
        foreach (DrawingView view in sheet.DrawingViews) {
            if (group.Contains(view.Name)) {
                low = Math.Min(low, view.Top - view.Height);
                high = Math.Max(high, view.Top);
                leftMostLeft = Math.Min(leftMostLeft, view.Left);
                rightMostRight = Math.Max(rightMostRight, view.Left + view.Width);
            }
        }

        // The group's dimensions count too, and one with no owning view where
        // its text lies within a centimetre of the group's width.
        foreach (DrawingDimension dim in sheet.DrawingDimensions) {
            try {
                Box2d box = dim.Text.RangeBox;
                string owner = OwningViewName(dim);

                // An unowned dimension counts where its text reaches within 1 cm of the group's
                // left-to-right span.
                if (owner == null ? box.MaxPoint.X < leftMostLeft - 1.0 || box.MinPoint.X > rightMostRight + 1.0 : !group.Contains(owner))
                    continue;

                low = Math.Min(low, box.MinPoint.Y);
                high = Math.Max(high, box.MaxPoint.Y);
            } catch { }
        }

        if (low == double.MaxValue)
            return;

        ClearBand(sheet, out double clearUp, out double clearDown);

        if (high - low > clearUp - clearDown)
            return; // cannot be made to fit

        // This centres the group's span on the middle of the clear band. A band from 2 to 28 and a
        // group from 5 to 15 give a shift of 15 − 10 = 5.
        double shift = 0.5 * (clearUp + clearDown) - 0.5 * (low + high);
        if (Math.Abs(shift) < 1e-3)
            return;

        // Each child's Y is noted before the root moves, so a child that did not follow can be set
        // to its old Y plus the shift.
        var lower = new Dictionary<string, double>();
        foreach (DrawingView view in sheet.DrawingViews) {
            if (group.Contains(view.Name) && view.Name != root.Name)
                lower[view.Name] = view.Position.Y;
        }

        Point2d p = root.Position;
        p.Y += shift;
        root.Position = p;

        foreach (DrawingView view in sheet.DrawingViews) {
            if (!lower.TryGetValue(view.Name, out double was))
                continue;
            if (Math.Abs(view.Position.Y - was - shift) < 1e-3)
                continue;

            try {
                Point2d q = view.Position;
                q.Y = was + shift;
                view.Position = q;
            } catch (Exception) {
                // Only a fairing, and not one that is allowed to stop the sheet.
            }
        }
    }
}
}

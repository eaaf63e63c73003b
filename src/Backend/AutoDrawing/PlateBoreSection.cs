using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// The plate bore on a view, and the full-section view that goes through it to dimension the bore.
    ///
    /// The bore is read straight off the geometry: a cylindrical face whose axis lies along the viewing direction.
    /// </summary>
    internal static class PlateBoreSection
    {
        const double CutOvershootCm = 0.3;                   // the cut runs past the view each way
        /// <summary>
        /// Sheet tolerance in centimetres: 0.002 cm is 0.02 mm.
        /// </summary>
        const double LineTol = 0.002;
        const double Mm = 0.1;                               // one millimetre, in centimetres

        /// <summary>One hole: its centre on the sheet, its foot on the model, the view axis and its radii.</summary>
        internal sealed class Bore
        {
            /// <summary>
            /// In sheet coordinates of the view.
            /// </summary>
            public Point2d Centre;
            public Point Foot;                               // its position with the axis coordinate zeroed
            public Vector Axis;
            public List<double> RadiiCm = new List<double>();
        }

        /// <summary>
        /// A bore is a cylinder whose axis runs along the viewing direction and whose radius is at most 0.45 of the
        /// body's smallest extent. Of the holes with at least two radii, the one with most radii, then the largest, wins.
        /// </summary>
        internal static Bore Find(PartDocument pdoc, DrawingView view)
        {
            var cam = view.Camera;
            // The view axis points from target to eye. A degenerate camera gives no axis and no
            // bore.
            var ax = cam.Target.VectorTo(cam.Eye);
            if (ax.Length < 1E-9) return null;
            ax.Normalize();

            // Only the first body is examined; Inventor collections start at 1.
            var body = pdoc.ComponentDefinition.SurfaceBodies.Count > 0 ? pdoc.ComponentDefinition.SurfaceBodies[1] : null;
            if (body == null) return null;
            var box = body.RangeBox;
            // The plate's thickness is its smallest extent. For a 200 × 100 × 12 mm plate this is
            // 1.2 cm, so radii over 0.54 cm are ignored.
            var plate = new[] { box.MaxPoint.X - box.MinPoint.X, box.MaxPoint.Y - box.MinPoint.Y, box.MaxPoint.Z - box.MinPoint.Z }.Min();

            var groups = new List<Tuple<Point, List<double>>>();
            foreach (Face f in body.Faces)
            {
                if (f.SurfaceType != SurfaceTypeEnum.kCylinderSurface) continue;
                Cylinder c;
                try { c = (Cylinder)f.Geometry; } catch { continue; }

                var a = c.AxisVector;
                // A |dot| of at least 0.999 allows about 2.6° of tilt either way, and ignores
                // which way the axis points.
                var along = Math.Abs(a.X * ax.X + a.Y * ax.Y + a.Z * ax.Z) >= 0.999;
                if (!along || c.Radius > 0.45 * plate) continue;

                // Group by where the axis crosses the view plane, give or take, so the faces of the one hole meet.
                var b = c.BasePoint;
                // Taking away the base point's depth along the view axis puts it in the plane
                // through the origin. Coaxial faces at different depths then share one foot.
                var t = b.X * ax.X + b.Y * ax.Y + b.Z * ax.Z;
                var foot = b.Copy(); foot.TranslateBy(Scaled(ax, -t));

                // Feet within 0.01 cm join the first group that matches.
                var g = groups.FirstOrDefault(x => x.Item1.DistanceTo(foot) < 0.01);
                if (g == null) { g = Tuple.Create(foot, new List<double>()); groups.Add(g); }
                // Radii within 0.005 cm count as one, so a split face adds no extra radius.
                if (!g.Item2.Any(r => Math.Abs(r - c.Radius) < 0.005)) g.Item2.Add(c.Radius);
            }

            // A plain hole has one radius and is never a bore. For example, a counterbore with
            // radii 0.5 and 0.8 qualifies.
            var best = groups.Where(g => g.Item2.Count >= 2).OrderByDescending(g => g.Item2.Count).ThenByDescending(g => g.Item2.Max()).FirstOrDefault();
            if (best == null) return null;

            Point2d c2;
            try { c2 = view.ModelToSheetSpace(best.Item1); }
            catch (Exception) { return null; }
            // Radii are stored smallest first.
            return new Bore { Centre = c2, Foot = best.Item1, Axis = ax, RadiiCm = best.Item2.OrderBy(r => r).ToList() };

            Vector Scaled(Vector v, double k)
            {
                var r = v.Copy();
                r.ScaleBy(k);
                return r;
            }
        }

        /// <summary>
        /// The countersunk hole on the view: a hole wall whose axis runs along the viewing direction, with a cone on
        /// the same axis. The largest such hole is taken.
        /// </summary>
        internal static Bore FindCountersink(PartDocument pdoc, DrawingView view)
        {
            var cam = view.Camera; var ax = cam.Target.VectorTo(cam.Eye);
            if (ax.Length < 1E-9) return null;
            ax.Normalize();

            var body = pdoc.ComponentDefinition.SurfaceBodies.Count > 0 ? pdoc.ComponentDefinition.SurfaceBodies[1] : null;
            if (body == null) return null;

            var cones = new List<Point>();
            var cyls = new List<Tuple<Point, double>>();
            foreach (Face f in body.Faces)
            {
                try
                {
                    if (f.SurfaceType == SurfaceTypeEnum.kConeSurface)
                    {
                        var cn = (Cone)f.Geometry;
                        // A cone's foot is recorded whichever way it opens.
                        if (Parallel(cn.AxisVector, ax)) cones.Add(Foot(cn.BasePoint, ax));
                    }
                    else if (f.SurfaceType == SurfaceTypeEnum.kCylinderSurface)
                    {
                        var cy = (Cylinder)f.Geometry;
                        // Only concave walls count, so a boss on the same axis does not.
                        if (Parallel(cy.AxisVector, ax) && IsHoleWall(f, body)) cyls.Add(Tuple.Create(Foot(cy.BasePoint, ax), cy.Radius));
                    }
                }
                catch (Exception) { }
            }

            // A wall counts when a cone's foot lies within 0.01 cm of its own. The widest such
            // wall wins.
            var hit = cyls.Where(h => cones.Any(p => p.DistanceTo(h.Item1) < 0.01)).OrderByDescending(h => h.Item2).FirstOrDefault();
            if (hit == null) return null;

            Point2d c2;
            try { c2 = view.ModelToSheetSpace(hit.Item1); }
            catch (Exception) { return null; }
            return new Bore { Centre = c2, Foot = hit.Item1, Axis = ax, RadiiCm = new List<double> { hit.Item2 } };
        }

        /// <summary>
        /// How many different hole diameters, up to the given one, the part's bodies have, counted to a hundredth
        /// of a centimetre.
        /// </summary>
        internal static int DistinctHoleSizes(PartDocument pdoc, double maxDiaCm)
        {
            var sizes = new HashSet<int>();
            try
            {
                foreach (SurfaceBody body in pdoc.ComponentDefinition.SurfaceBodies)
                {
                    foreach (Face f in body.Faces)
                    {
                        try
                        {
                            if (f.SurfaceType != SurfaceTypeEnum.kCylinderSurface) continue;
                            var dia = 2 * ((Cylinder)f.Geometry).Radius;
                            // The key is the diameter in hundredths of a centimetre, so 0.8 and
                            // 0.804 cm count as one size. Unlike Find, this looks at every body.
                            if (dia <= maxDiaCm && IsHoleWall(f, body)) sizes.Add((int)Math.Round(dia * 100));
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
            return sizes.Count;
        }

        static bool Parallel(UnitVector a, Vector d) { return Math.Abs(a.X * d.X + a.Y * d.Y + a.Z * d.Z) >= 0.999; }

        static Point Foot(Point p, Vector dir)
        {
            var t = p.X * dir.X + p.Y * dir.Y + p.Z * dir.Z;
            var q = p.Copy(); var v = dir.Copy(); v.ScaleBy(-t); q.TranslateBy(v);
            return q;
        }

        static bool IsHoleWall(Face f, SurfaceBody body)
        {
            var cy = (Cylinder)f.Geometry;
            // The face point is projected onto the axis, so o points from the axis outward through
            // the face.
            var p = f.PointOnFace; var b = cy.BasePoint.Copy(); var a = cy.AxisVector;
            var s = (p.X - b.X) * a.X + (p.Y - b.Y) * a.Y + (p.Z - b.Z) * a.Z;
            var v = a.AsVector(); v.ScaleBy(s); b.TranslateBy(v);
            var o = b.VectorTo(p);
            // A face point on the axis has no outward direction, so the face is not taken as a
            // wall.
            if (o.Length < 1E-9) return false;
            o.ScaleBy(0.01 / o.Length);
            var inside = p.Copy(); inside.TranslateBy(o);
            double[] pt = { inside.X, inside.Y, inside.Z };
            // A point 0.01 cm outward that lies inside the material means the surface faces the
            // axis, which makes it a hole and not a boss.
            return body.get_IsPointInside(ref pt, true) == PointContainmentEnum.kPointInside;
        }

        /// <summary>
        /// The section through the bore: a vertical line in a sketch on the parent view, running past the view
        /// both ways, tied to a centre mark on the bore's circle where one can be placed.
        /// </summary>
        internal static DrawingView AddSection(Application app, Sheet sheet, DrawingView parent, Bore bore, Point2d pos)
        {
            var tg = app.TransientGeometry;

            // A centre mark on the projected full circle centred on the bore, if there is one.
            Centermark mark = null;
            foreach (DrawingCurve curve in parent.get_DrawingCurves())
            {
                try
                {
                    // Only curves with no end point, which are closed circles, are considered.
                    if (curve.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d || curve.EndPoint != null) continue;
                    var pt = curve.CenterPoint;
                    if (Math.Abs(pt.X - bore.Centre.X) > LineTol || Math.Abs(pt.Y - bore.Centre.Y) > LineTol) continue;
                    // Only the first circle centred on the bore gets a mark.
                    mark = sheet.Centermarks.Add(sheet.CreateGeometryIntent(curve, PointIntentEnum.kCenterPointIntent), true, true);
                    break;
                }
                catch (Exception) { }
            }

            // Line past the view both ways.
            var s = parent.Top + CutOvershootCm;
            var e = parent.Top - parent.Height - CutOvershootCm;

            var sk = parent.Sketches.Add();
            sk.Edit();
            // The line lies at the bore centre's x, so the section cuts through the bore's axis.
            var l = sk.SketchLines.AddByTwoPoints(sk.SheetToSketchSpace(tg.CreatePoint2d(bore.Centre.X, s)),
                                                  sk.SheetToSketchSpace(tg.CreatePoint2d(bore.Centre.X, e)));
            sk.GeometricConstraints.AddVertical((SketchEntity)l);
            if (mark != null)
                KeywaySketchConstraints.Constrain(tg, sk, l, new KeywayAnchor { Mark1 = mark });
            sk.ExitEdit();

            // The section keeps the parent's scale, so model sizes times that scale give sheet
            // sizes.
            var sec = sheet.DrawingViews.AddSectionView(parent, sk, pos,
                        DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, parent.Scale, true, "", true, true);
            return sec as DrawingView;
        }

        /// <summary>
        /// Dimensions the section: a diameter leader for each pair of horizontal edges mirrored about the bore's
        /// axis whose half-height is one of the bore's radii, a horizontal chain between the vertical edges inside
        /// that band, and the overall dimensions.
        /// </summary>
        internal static void Dimension(Application app, Sheet sheet, DrawingView sec, Bore bore)
        {
            var tg      = app.TransientGeometry;
            var dd      = sheet.DrawingDimensions.GeneralDimensions;
            // A model radius of 0.5 cm at scale 2 measures 1.0 cm on the sheet.
            var s       = sec.Scale;                         // model centimetres to sheet centimetres, at this scale

            var yAxis = sec.ModelToSheetSpace(bore.Foot).Y;
            var top   = sec.Top;

            // The diameter dimensions stand to the right of the view.
            var right = sec.Left + sec.Width;

            // Every straight edge of the section.
            var edges = new List<Seg>();
            foreach (DrawingCurve c in sec.get_DrawingCurves())
            {
                Point2d a, b;
                if (ShaftDrawingBuilder.TryGetLine(c, out a, out b)) edges.Add(new Seg { Curve = c, A = a, B = b });
            }

            // A horizontal edge above the axis, paired with an overlapping one the same distance below it.
            var nests = new List<Tuple<double, Seg, Seg>>();
            var levels = edges
                .Where(l => l.Horizontal && l.A.Y > yAxis + LineTol && l.A.Y < top - LineTol);

            foreach (var up in levels)
            {
                var h = up.A.Y - yAxis;
                if (nests.Any(w => Math.Abs(w.Item1 - h) < LineTol)) continue;  // one pair per height
                // The lower edge must overlap the upper one in x by more than the tolerance, not
                // just touch it.
                var down = edges.FirstOrDefault(l => l.Horizontal && Math.Abs(l.A.Y - (yAxis - h)) < LineTol
                                                        && l.MinX < up.MaxX - LineTol && l.MaxX > up.MinX + LineTol);
                if (down == null) continue;
                nests.Add(Tuple.Create(h, up, down));
            }
            // Only pairs whose half-height matches a bore radius at this scale, within 0.01 cm,
            // are kept.
            nests = nests.Where(w => bore.RadiiCm.Any(r => Math.Abs(r * s - w.Item1) < 0.01)).ToList();

            var k = 0;
            // The smallest diameter gets the lane nearest the view.
            foreach (var w in nests.OrderBy(w => w.Item1))
            {
                var x = right + DrawingRules.FirstOffsetCm + (k++) * DrawingRules.StepCm;    // one lane per diameter
                try
                {
                    // Each diameter is placed at the axis height. A dimension that fails is left
                    // out without stopping the rest.
                    dd.AddLinear(tg.CreatePoint2d(x, yAxis),
                                 sheet.CreateGeometryIntent(w.Item2.Curve),
                                 sheet.CreateGeometryIntent(w.Item3.Curve),
                                 DimensionTypeEnum.kVerticalDimensionType).Text.FormattedText = "Ø<DimensionValue/>";
                }
                catch (Exception) { }
            }

            // With no pairs this is 0, and the chain below is not drawn.
            var chainTop = nests.Count > 0 ? nests.Max(w => w.Item1) : 0;

            // The vertical edges that reach into the band above the axis, one per position, left to right.
            var pitch = new List<Seg>();
            foreach (var l in edges.Where(l => l.Vertical && l.MaxY > yAxis + LineTol && l.MinY < yAxis + chainTop - LineTol)
                                   .OrderBy(l => l.A.X))
            {
                // The edges are sorted by x, so only the first edge at each position is kept.
                if (pitch.Any(p => Math.Abs(p.A.X - l.A.X) < LineTol)) continue;
                pitch.Add(l);
            }

            // Three edges are needed, which give at least two chain dimensions.
            if (pitch.Count >= 3 && nests.Count > 0)
            {
                // The chain sits halfway up the smallest pair, but never more than 0.3 cm above
                // the axis. A smallest half-height of 0.4 cm puts it 0.2 cm up.
                var y0 = yAxis + Math.Min(CutOvershootCm, 0.5 * nests.Min(w => w.Item1));
                for (int i = 0; i + 1 < pitch.Count; i++)
                {
                    try
                    {
                        dd.AddLinear(tg.CreatePoint2d(0.5 * (pitch[i].A.X + pitch[i + 1].A.X), y0),
                                     sheet.CreateGeometryIntent(pitch[i].Curve),
                                     sheet.CreateGeometryIntent(pitch[i + 1].Curve),
                                     DimensionTypeEnum.kHorizontalDimensionType);
                    }
                    catch (Exception) { }
                }
            }

            AutoDrawingService.AddOverallDimensions(app, sheet, sec, OverallMarginCm, true,  false);
            AutoDrawingService.AddOverallDimensions(app, sheet, sec, OverallMarginCm, false, true);

        }

        /// <summary>
        /// 0.6 cm, which is 6 mm.
        /// </summary>
        const double OverallMarginCm = 6 * Mm;

        sealed class Seg
        {
            public DrawingCurve Curve;
            public Point2d A, B;
            public bool Horizontal => Math.Abs(A.Y - B.Y) <= LineTol;
            public bool Vertical => Math.Abs(A.X - B.X) <= LineTol;
            public double MinX => Math.Min(A.X, B.X);
            public double MaxX => Math.Max(A.X, B.X);
            public double MinY => Math.Min(A.Y, B.Y);
            public double MaxY => Math.Max(A.Y, B.Y);
        }

    }
}

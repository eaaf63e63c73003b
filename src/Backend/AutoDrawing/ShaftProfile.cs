/*
 * Reads one solid body of an Inventor part and decides whether it is a round shaft, producing an
 * ordered profile of cylinder, cone and fillet segments along one axis. Analyze wraps AnalyzeCore,
 * which runs in order: find the axis from the cylinder faces, collect the coaxial revolved faces,
 * drop shadowed ones, sort and merge them into Segments, then mark undercuts. After that it runs
 * the roundness checks and, only when they pass, thread and keyway detection. The public query
 * methods read Segments, Threads and Keyways afterwards. Positions are distances along Axis
 * measured from Origin, so AxialMin can be negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Turns a 3D round shaft into an ordered profile for a front-view drawing.
    ///
    /// The geometry is read directly from Inventor: the cylinder faces give
    /// the revolution axis, and every revolved face on that axis is merged
    /// into an ordered profile of (axial position, radius) segments. Keyway
    /// slots are recognised as a planar floor between two planar side walls,
    /// which also yields width and depth.
    /// </summary>
    public sealed class ShaftProfile
    {
        // ---- tolerances, in Inventor's internal units (cm) unless noted ----
        const double ParallelCos    = 0.999999; // dot product: same line of action
        /// <summary>
        /// A face's end vertices count as meeting when within 0.001 cm (0.01 mm).
        /// </summary>
        const double CollinearTol   = 0.001;    // start/end of consecutive faces
        const double AxialTol       = 0.001;    // extent of a face projected on axis
        const double MergeRadiusTol = 0.0001;
        /// <summary>
        /// Example: segments totalling 9.7 over an axial span of 10 give 0.97, so the part is
        /// rejected as not round.
        /// </summary>
        const double MinCoverage    = 0.98;     // fraction of the axial span the profile must cover
        const double RadiusJumpTol  = 0.001;
        const double KeywayTol      = 0.001;

        /// <summary>
        /// Collects the cylinder faces whose axes are parallel. Area is the sum of their areas;
        /// RefArea and RefBase belong to the single largest face, whose base point becomes the
        /// shaft origin.
        /// </summary>
        private sealed class DirGroup
        {
            public Vec3 Dir;
            public double Area;
            public double RefArea;
            public Vec3 RefBase;
        }

        /// <summary>
        /// One coaxial revolved face reduced to its axial range and the radius at each end, with
        /// RAtMin taken at the vertex with the smallest axial position and RAtMax at the largest.
        /// </summary>
        private sealed class AxisFace
        {
            public ShaftSegmentType Type;
            public double TMin, TMax; // extent along the shaft axis
            public double RAtMin, RAtMax;
            public double MinorRadius;

            public double MaxR => Math.Max(RAtMin, RAtMax);
        }

        /// <summary>
        /// Example: AxialMin -2 and AxialMax 8 give Length 10, and with MaxRadius 1 the Aspect is
        /// 10 / 2 = 5.
        /// </summary>
        public double Length => AxialMax - AxialMin;

        /// <summary>Length-to-diameter ratio; 0 when there is no radius.</summary>
        public double Aspect => MaxRadius > 0 ? Length / (2.0 * MaxRadius) : 0;

        /// <summary>
        /// Stays false on every early return of AnalyzeCore; it is set to true only after all
        /// checks pass.
        /// </summary>
        public bool IsRoundShaft;
        public string Reason = "";
        public List<string> Warnings = new List<string>();

        /// <summary>
        /// Sorted by AxialStart after merging; ShoulderPositions and ChamferSegments compare
        /// neighbours by index, so this order matters.
        /// </summary>
        public List<ShaftSegment> Segments = new List<ShaftSegment>();
        public List<ShaftKeyway> Keyways = new List<ShaftKeyway>();
        public List<ShaftThread> Threads = new List<ShaftThread>();

        /// <summary>Point on the axis and axis direction.</summary>
        public double[] Origin = new double[3];
        public double[] Axis = new double[3];
        /// <summary>
        /// Filled from Segments at the end of profile building; MaxRadius also bounds the vertex
        /// test that rejects off-axis geometry.
        /// </summary>
        public double AxialMin, AxialMax, MaxRadius;

        /// <summary>The keyway with the largest floor area, or null when
        /// there is none.</summary>
        public ShaftKeyway LargestKeyway()
        {
            // Returns the first entry because DetectKeyways sorts Keyways by descending floor
            // area.
            return Keyways.Count > 0 ? Keyways[0] : null;
        }

        /// <summary>Whether EVERY cylinder section of one diameter is covered
        /// by a thread of that diameter. Diameter tolerance is
        /// <c>±0.5 mm</c>.</summary>
        public bool IsDiameterFullyThreaded(double diameterMm)
        {
            // Candidates are non-undercut cylinders whose diameter is within 0.5 mm of the
            // requested one.
            var sections = Segments
                .Where(s => s.Type == ShaftSegmentType.Cylinder && !s.IsUndercut &&
                            Math.Abs(s.DiameterMm - diameterMm) < 0.5)
                .ToList();
            // No matching section means nothing can be fully threaded, so the answer is false
            // rather than vacuously true.
            if (sections.Count == 0) return false;
            // Each section needs a thread flagged as covering a full segment, of the same
            // diameter, whose axial range contains the section allowing AxialTol at both ends.
            return sections.All(seg => Threads.Any(t =>
                t.CoversFullSegment &&
                Math.Abs(t.DiameterMm - diameterMm) < 0.5 &&
                t.AxialStart <= seg.AxialStart + AxialTol &&
                t.AxialEnd >= seg.AxialEnd - AxialTol));
        }

        /// <summary>
        /// Distinct cylinder diameters in 0.01 mm display resolution without
        /// undercuts, in axial order.
        /// </summary>
        public List<double> DistinctCylinderDiametersMm()
        {
            var distinct = new List<double>();
            foreach (var seg in Segments
                         .Where(s => s.Type == ShaftSegmentType.Cylinder && !s.IsUndercut)
                         .OrderBy(s => s.AxialStart))
            {
                // Rounding first and then comparing within 0.005 merges near-equal values: 20.004
                // and 19.996 both round to 20.00 and are listed once, in the order first met along
                // the axis.
                double d = Math.Round(seg.DiameterMm, 2);
                if (distinct.Any(x => Math.Abs(x - d) < 0.005)) continue;
                distinct.Add(d);
            }
            return distinct;
        }

        /// <summary>Axial positions of steps (diameter jumps).</summary>
        public List<double> ShoulderPositions()
        {
            var result = new List<double>();
            // Compares each segment's end radius with the next one's start radius; a shoulder
            // shows as a jump because the planar step face between them is not a segment.
            for (int k = 0; k + 1 < Segments.Count; k++)
            {
                // Pairs touching an undercut are skipped, so a relief groove's edges are not
                // reported as shoulders.
                if (Segments[k].IsUndercut || Segments[k + 1].IsUndercut) continue;
                if (Math.Abs(Segments[k].RadiusEnd - Segments[k + 1].RadiusStart) > RadiusJumpTol)
                    result.Add(Segments[k].AxialEnd);
            }
            return result;
        }

        /// <summary>
        /// Returns cones that meet a different radius at exactly one end, such as a chamfer at the
        /// shaft end. A cone that joins its neighbours smoothly at both ends, or has a jump at both
        /// ends, is left out.
        /// </summary>
        public List<ShaftSegment> ChamferSegments()
        {
            var result = new List<ShaftSegment>();
            for (int k = 0; k < Segments.Count; k++)
            {
                var s = Segments[k];
                if (s.Type != ShaftSegmentType.Cone || s.IsUndercut) continue;
                // A cone that meets another diameter at one end only (lead-in
                // or chamfer) belongs on the drawing as such
                bool startsAtStep = k == 0 || Math.Abs(Segments[k - 1].RadiusEnd - s.RadiusStart) > RadiusJumpTol;
                // The first and last segments count as meeting a step on their outer side;
                // example: a cone at index 0 that ends at the radius of the next cylinder gives
                // true and false, so it is a chamfer.
                bool endsAtStep = k == Segments.Count - 1 || Math.Abs(s.RadiusEnd - Segments[k + 1].RadiusStart) > RadiusJumpTol;
                if (startsAtStep != endsAtStep) result.Add(s);
            }
            return result;
        }

        public List<ShaftSegment> FilletSegments() =>
            Segments.Where(x => x.Type == ShaftSegmentType.Fillet && !x.IsUndercut).ToList();

        public List<ShaftSegment> UndercutSegments() =>
            Segments.Where(x => x.IsUndercut).ToList();

        // ---- analysis --------------------------------------------------

        // Undercut detection: a short run of fillets, cones and at most one
        // short cylinder floor between two cylinder sections, recessed below
        // the smaller of those two, is a relief groove. Limits: floor length
        // 0.5, total span 1.5, depth 0.2. A longer floor is a seat and is
        // never an undercut.
        private const double UndercutMaxFloorLen = 0.5;
        private const double UndercutMaxDepth = 0.2;
        private const double UndercutMaxSpan = 1.5;

        /// <summary>
        /// Walks the segments. At each cylinder (lo) it gathers the following run of fillets and
        /// cones plus at most one short cylinder, and requires a cylinder (hi) right after that
        /// run. The run is marked as an undercut when its span is at most 1.5, its smallest radius
        /// is below the smaller of the two neighbour radii, and the depth is at most 0.2. Example:
        /// r 1.0 at 0..5, fillet down to 0.9, cylinder r 0.9 from 5.1 to 5.4, fillet, r 1.0 from
        /// 5.5: span 0.5, depth 0.1, so it is marked.
        /// </summary>
        private static void DetectUndercuts(ShaftProfile p)
        {
            if (p.Segments.Count < 3) return;
            for (int i = 0; i < p.Segments.Count;)
            {
                // Only a cylinder can open a groove; other segments just advance the index.
                if (p.Segments[i].Type != ShaftSegmentType.Cylinder) { i++; continue; }
                int lo = i;
                int fStart = i + 1;
                if (fStart >= p.Segments.Count) break;     // nothing after the "floor"

                int fEnd = fStart;
                int cyls = 0;
                for (int j = fStart; j < p.Segments.Count; j++)
                {
                    var x = p.Segments[j];
                    if (x.Type == ShaftSegmentType.Cylinder)
                    {
                        // A cylinder longer than 0.5 cm ends the run, and that cylinder then
                        // serves as hi.
                        if (x.Length > UndercutMaxFloorLen) break; // floor too long (seat!)
                        if (cyls != 0) break;                      // second cylinder in the run
                        cyls++;
                        fEnd = j + 1;
                    }
                    else if (x.Type == ShaftSegmentType.Fillet ||
                             x.Type == ShaftSegmentType.Cone)
                    {
                        // inner flanks may be fillets or lead-ins
                        fEnd = j + 1;
                    }
                    else break;
                }
                // An empty run means lo is directly followed by a long cylinder, so the search
                // moves on to the next index.
                if (fEnd - fStart < 1) { i = fStart; continue; }
                int hi = fEnd;
                // The run must be closed by a cylinder; a run that reaches the end of the profile
                // or stops at another type is no groove.
                if (hi >= p.Segments.Count || p.Segments[hi].Type != ShaftSegmentType.Cylinder) 
                { i = fStart; continue; }

                // The span is measured from the first to the last segment of the run, excluding
                // the two bounding cylinders.
                double span = p.Segments[fEnd - 1].AxialEnd - p.Segments[fStart].AxialStart;
                if (span > UndercutMaxSpan) { i = fStart; continue; }

                double minR = double.MaxValue;
                for (int k = fStart; k < fEnd; k++)
                {
                    double r = Math.Min(p.Segments[k].RadiusStart, p.Segments[k].RadiusEnd);
                    if (r < minR) minR = r;
                }
                double loR = p.Segments[lo].MaxRadius;
                double hiR = p.Segments[hi].MaxRadius;
                double surfR = Math.Min(loR, hiR);
                // Taking the smaller neighbour radius means a plain step down through a cone or
                // fillet is not a groove unless it dips below the lower side.
                if (minR >= surfR) { i = fStart; continue; }            // not a groove at all
                if (surfR - minR > UndercutMaxDepth) { i = fStart; continue; } // too deep, not an undercut

                for (int k = fStart; k < fEnd; k++)
                    p.Segments[k].IsUndercut = true;
                // Resuming at hi rather than past it lets the closing cylinder open the next
                // groove.
                i = hi;
            }
        }

        /// <summary>
        /// Never throws: any exception from the analysis becomes IsRoundShaft false with the
        /// message in Reason, and warnings added before the failure are kept.
        /// </summary>
        public static ShaftProfile Analyze(Inventor.PartComponentDefinition def)
        {
            var p = new ShaftProfile();
            try
            {
                AnalyzeCore(def, p);
            }
            catch (Exception e)
            {
                p.IsRoundShaft = false;
                p.Reason = UiLanguage.F("Analysis failed: {0}", new object[] { e.Message });
            }
            return p;
        }

        private static void AnalyzeCore(Inventor.PartComponentDefinition def, ShaftProfile p)
        {
            if (def.SurfaceBodies.Count < 1)
            {
                p.Reason = UiLanguage.T("No solid body.");
                return;
            }
            if (def.SurfaceBodies.Count > 1)
            {
                p.Warnings.Add(UiLanguage.T("More than one body; only the first was analysed."));
            }
            // Inventor collections are indexed from 1, so this is the first body, matching the
            // warning above.
            var body = def.SurfaceBodies[1];

            // Group the cylinder faces by axis direction; the group with the
            // largest area gives the shaft axis.
            var groups = new List<DirGroup>();
            foreach (Inventor.Face f in body.Faces)
            {
                if (f.SurfaceType != Inventor.SurfaceTypeEnum.kCylinderSurface) continue;
                var cyl = f.Geometry as Inventor.Cylinder;
                if (cyl == null) continue;
                // Canon makes the largest component of the axis positive, so faces whose axes
                // point opposite ways produce the same direction: (0,0,-1) becomes (0,0,1).
                var dir = Canon(Vec3.FromVector(cyl.AxisVector));
                var basePt = Vec3.FromPoint(cyl.BasePoint);
                double area = SafeArea(f);

                // Faces join the first group within about 0.08 degrees (|dot| above 0.999999); the
                // absolute value also accepts antiparallel axes.
                var g = groups.FirstOrDefault(x => Math.Abs(x.Dir.Dot(dir)) > ParallelCos);
                if (g == null) { g = new DirGroup { Dir = dir }; groups.Add(g); }
                g.Area += area;
                // A face whose area cannot be read counts as 0 here, through SafeArea.
                if (area > g.RefArea) { g.RefArea = area; g.RefBase = basePt; }
            }

            if (groups.Count == 0)
            {
                p.Reason = UiLanguage.T("No cylindrical face.");
                return;
            }

            // The axis with the most cylinder surface wins, not the one with the most faces.
            var main = groups.OrderByDescending(x => x.Area).First();
            Vec3 dirV = main.Dir;
            Vec3 originV = main.RefBase;

            // Every revolved surface along that axis, including fillets
            var axFaces = new List<AxisFace>();
            foreach (Inventor.Face f in body.Faces)
            {
                ShaftSegmentType type;
                Vec3 dir, basePt;
                if (!TryGetRevolveGeometry(f, out type, out dir, out basePt)) continue;
                // Keeps cylinders, cones and tori parallel to the shaft axis whose base or centre
                // point lies within 0.001 cm of the axis line; other revolved faces, such as cross
                // holes, are ignored.
                if (Math.Abs(dir.Dot(dirV)) < ParallelCos) continue;
                if (Radial(basePt, originV, dirV) > AxialTol) continue;

                var af = new AxisFace { Type = type };
                if (type == ShaftSegmentType.Fillet)
                {
                    var torus = f.Geometry as Inventor.Torus;
                    if (torus != null) af.MinorRadius = torus.MinorRadius;
                }

                // A face without any edge vertices has no readable extent; it is skipped with a
                // warning instead of failing the analysis.
                if (!TryGetExtent(f, originV, dirV, af))
                {
                    p.Warnings.Add(UiLanguage.T("A face's axial extent could not be read; it has no vertices."));
                    continue;
                }
                axFaces.Add(af);
            }

            if (axFaces.Count == 0)
            {
                p.Reason = UiLanguage.T("No surface of revolution coaxial with the axis.");
                return;
            }

            // A boss of larger diameter (a hub, a disc) shadows the big side faces
            // of the main diameter; keep whichever surface belongs in the outline
            // per axial section
            var kept = new List<AxisFace>();
            // Faces are visited from the largest outer radius down, and longer faces first at
            // equal radius, so the outermost surface claims its axial range. A later face
            // overlapping any kept face by more than AxialTol is dropped; faces that only touch
            // end to end are both kept.
            foreach (var af in axFaces.OrderByDescending(x => x.MaxR).ThenByDescending(x => x.TMax - x.TMin))
            {
                bool shadowed = kept.Any(a =>
                    Math.Min(a.TMax, af.TMax) - Math.Max(a.TMin, af.TMin) > AxialTol);
                if (!shadowed) kept.Add(af);
            }

            // Order along the axis, and build the radius profile
            var segs = new List<ShaftSegment>();
            foreach (var af in kept.OrderBy(x => x.TMin))
            {
                var s = new ShaftSegment
                {
                    Type = af.Type,
                    AxialStart = af.TMin,
                    AxialEnd = af.TMax,
                    RadiusStart = af.RAtMin,
                    RadiusEnd = af.RAtMax,
                    FilletRadius = af.MinorRadius,
                };
                // A cylinder's radius is the same at both ends, so the two vertex readings are
                // averaged; example: 1.0001 and 0.9999 give 1.0 for both, which keeps merge and
                // shoulder comparisons exact.
                if (af.Type == ShaftSegmentType.Cylinder)
                { double mid = 0.5 * (af.RAtMin + af.RAtMax); s.RadiusStart = mid; s.RadiusEnd = mid; }
                segs.Add(s);
            }
            // The min and max below assume at least one segment, which holds because axFaces is
            // not empty and the first shadowing pass always keeps one face.
            p.Segments = MergeSegments(segs);
            p.Axis = new[] { dirV.X, dirV.Y, dirV.Z };
            p.Origin = new[] { originV.X, originV.Y, originV.Z };
            p.AxialMin = p.Segments.Min(x => x.AxialStart);
            p.AxialMax = p.Segments.Max(x => x.AxialEnd);
            p.MaxRadius = p.Segments.Max(x => x.MaxRadius);

            // Undercuts are relief grooves, not slots.
            try { DetectUndercuts(p); }
            catch (Exception ex) { p.Warnings.Add(UiLanguage.F("Undercut detection failed: {0}", new object[] { ex.Message })); }

            // Round section: every vertex of the body stays within the profile
            double coverage = 0;
            // Overlapping segments are summed in full, so this ratio only detects gaps; for
            // example, a hexagon section has no revolved faces along its length and leaves a gap.
            foreach (var s in p.Segments) coverage += s.Length;
            double cover = p.Length > 0 ? coverage / p.Length : 0;

            bool reachesOutside = false;
            foreach (Inventor.Vertex v in body.Vertices)
            {
                // Any body vertex farther from the axis than the largest profile radius plus 0.001
                // marks geometry the profile does not describe, such as an off-axis boss or flat
                // corners.
                if (Radial(Vec3.FromPoint(v.Point), originV, dirV) > p.MaxRadius + RadiusJumpTol)
                { reachesOutside = true; break; }
            }

            if (cover < MinCoverage)
            {
                p.Reason = UiLanguage.F("The profile leaves gaps along the axis ({0:0}% covered); the section may not be round at all — a hexagon or a square.", new object[] { cover * 100.0 });
                return;
            }
            if (reachesOutside)
            {
                p.Reason = UiLanguage.T("Geometry reaches outside the main diameter — an off-axis boss, or a section that is not round.");
                return;
            }

            // Threads and keyways are read only for accepted shafts, and both need the finished
            // Segments; their failures become warnings and do not reject the shaft.
            try { DetectThreads(def, originV, dirV, p); }
            catch (Exception ex) { p.Warnings.Add(UiLanguage.F("Thread detection failed: {0}", new object[] { ex.Message })); }

            try { DetectKeyways(body, originV, dirV, p); }
            catch (Exception ex) { p.Warnings.Add(UiLanguage.F("Keyway detection failed: {0}", new object[] { ex.Message })); }

            p.IsRoundShaft = true;
            p.Reason = UiLanguage.T("OK");
        }

        // ---- threads ---------------------------------------------------

        private static void DetectThreads(
            Inventor.PartComponentDefinition def, Vec3 o, Vec3 d, ShaftProfile p)
        {
            // Suppressed features and internal threads are skipped; only outer threads on the
            // shaft are recorded.
            foreach (Inventor.ThreadFeature tf in def.Features.ThreadFeatures)
            {
                if (tf.Suppressed) continue;
                var info = tf.ThreadInfo;
                if (info == null || info.Internal) continue;

                // Extent along the axis from the threaded faces themselves
                double lo = double.MaxValue, hi = double.MinValue, radius = 0;
                // The axial range comes from the vertices of every threaded face, and the radius
                // from a cylinder face among them; with several cylinder faces the last one read
                // wins, and with none the radius stays 0.
                foreach (Inventor.Face f in tf.ThreadedFace)
                {
                    if (f.SurfaceType == Inventor.SurfaceTypeEnum.kCylinderSurface)
                    {
                        var cyl = f.Geometry as Inventor.Cylinder;
                        if (cyl != null) radius = cyl.Radius;
                    }
                    foreach (Inventor.Edge e in f.Edges)
                    {
                        foreach (Inventor.Vertex v in new[] { e.StartVertex, e.StopVertex })
                        {
                            if (v == null) continue;
                            double t = (Vec3.FromPoint(v.Point) - o).Dot(d);
                            if (t < lo) lo = t;
                            if (t > hi) hi = t;
                        }
                    }
                }
                // lo stays above hi only when no vertex was found, so such a thread is not
                // recorded.
                if (lo > hi) continue; // no geometry to speak of

                double length = 0;
                // A full-depth thread takes its length from the vertex span; otherwise the
                // feature's depth value is used, falling back to the span if reading it throws.
                try { length = tf.FullDepth ? hi - lo : (double)tf.ThreadDepth.Value; }
                catch { length = hi - lo; }

                // Covers is set when some cylinder of the same radius (within 0.001) is no longer
                // than the thread length plus 0.1 cm (1 mm).
                bool covers = false;
                foreach (var s in p.Segments)
                    if (s.Type == ShaftSegmentType.Cylinder &&
                        Math.Abs(s.MaxRadius - radius) < RadiusJumpTol &&
                        length >= s.Length - 0.1)
                    { covers = true; break; }

                // A non-empty custom designation replaces the standard one; an exception while
                // reading it keeps the standard designation.
                string designation = info.ThreadDesignation;
                try
                {
                    if (!string.IsNullOrEmpty(info.CustomThreadDesignation))
                        designation = info.CustomThreadDesignation;
                }
                catch { }

                p.Threads.Add(new ShaftThread
                {
                    Designation = designation,
                    AxialStart = lo,
                    AxialEnd = hi,
                    Radius = radius,
                    RightHanded = info.RightHanded,
                    CoversFullSegment = covers,
                    ThreadLengthCm = length,
                });
            }
        }

        // ---- keyways ---------------------------------------------------

        private static void DetectKeyways(
            Inventor.SurfaceBody body, Vec3 o, Vec3 d, ShaftProfile p)
        {
            // A keyway floor is a plane parallel to the axis (its normal is perpendicular to the
            // axis) lying off the axis, with exactly two distinct side walls that are
            // perpendicular to both the axis and the floor.
            foreach (Inventor.Face f in body.Faces)
            {
                if (f.SurfaceType != Inventor.SurfaceTypeEnum.kPlaneSurface) continue;
                var pl = f.Geometry as Inventor.Plane;
                if (pl == null) continue;
                var n = Vec3.FromVector(pl.Normal);
                if (Math.Abs(n.Dot(d)) > KeywayTol) continue; // axial faces would be cut planes, not keyways

                // The plane may be stored with a flipped normal; orient it
                // away from the axis.
                double offset = (Vec3.FromPoint(pl.RootPoint) - o).Dot(n);
                // offset is the signed distance from the axis to the plane along its normal; a
                // plane through the axis is a section cut, not a floor.
                if (Math.Abs(offset) < KeywayTol) continue;
                // Flipping the normal when offset is negative makes up point from the axis towards
                // the floor; floor is then the positive distance.
                Vec3 up = offset >= 0 ? n : new Vec3(-n.X, -n.Y, -n.Z);
                double floor = Math.Abs(offset);

                // Sidewalls: the neighbouring planes parallel to the axis and
                // perpendicular to the floor
                var besides = new List<double>();
                Vec3 besideDir = default;
                bool gotBeside = false;
                // Edge neighbours of the floor include the floor itself, which the floor-parallel
                // test removes.
                foreach (Inventor.Edge e in f.Edges)
                    foreach (Inventor.Face g in e.Faces)
                    {
                        if (g.SurfaceType != Inventor.SurfaceTypeEnum.kPlaneSurface) continue;
                        var q = g.Geometry as Inventor.Plane;
                        if (q == null) continue;
                        var gn = Vec3.FromVector(q.Normal);
                        if (Math.Abs(gn.Dot(d)) > KeywayTol) continue;         // axial pair = cut flats
                        if (Math.Abs(gn.Dot(n)) > KeywayTol) continue;         // floor duplicate
                        if (!gotBeside) { besideDir = gn; gotBeside = true; }
                        // Every wall offset is measured along the first wall's normal, so two
                        // walls with opposite normals still get comparable signed values; example:
                        // -0.25 and 0.25 give width 0.5 and Lateral 0.
                        double lat = (Vec3.FromPoint(q.RootPoint) - o).Dot(besideDir);
                        if (!besides.Any(x => Math.Abs(x - lat) < MergeRadiusTol))
                            besides.Add(lat);
                    }
                // One wall, or three or more distinct offsets, means some other pocket shape, so
                // the face is skipped.
                if (besides.Count != 2) continue;   // a pocket/slot, not a simple key
                double width = Math.Abs(besides[0] - besides[1]);
                if (width < KeywayTol) continue;           // degenerate tiny face pairs

                // Axial extent of the keyway
                double lo = double.MaxValue, hi = double.MinValue;
                // The floor's vertex projections give the keyway's axial extent, the same way as
                // for thread faces.
                foreach (Inventor.Edge e in f.Edges)
                    foreach (Inventor.Vertex v in new[] { e.StartVertex, e.StopVertex })
                    {
                        if (v == null) continue;
                        double t = (Vec3.FromPoint(v.Point) - o).Dot(d);
                        if (t < lo) lo = t;
                        if (t > hi) hi = t;
                    }
                if (lo > hi) continue;

                // Shaft radius at the keyway (the largest segment it is cut into)
                double shaftR = LocalRadius(p, 0.5 * (lo + hi));
                // Example: a shaft radius 1.0 at the keyway centre and floor 0.7 give depth 0.3; a
                // floor at or above the surface is not a keyway.
                double depth = shaftR - floor;
                if (depth <= KeywayTol) continue;

                bool rounded = false;
                // Any circular-arc edge on the floor marks rounded ends; edges whose type cannot
                // be read are ignored.
                foreach (Inventor.Edge e in f.Edges)
                {
                    try { if (e.GeometryType == Inventor.CurveTypeEnum.kCircularArcCurve) { rounded = true; break; } }
                    catch { }
                }

                p.Keyways.Add(new ShaftKeyway
                {
                    AxialStart = lo,
                    AxialEnd = hi,
                    RoundedEnds = rounded,
                    Width = width,
                    FloorOffset = floor,
                    Lateral = 0.5 * (besides[0] + besides[1]),
                    ShaftRadius = shaftR,
                    FloorArea = SafeArea(f),
                    Dir = new[] { up.X, up.Y, up.Z }
                });
            }

            // Largest floor area first; LargestKeyway relies on this order.
            p.Keyways = p.Keyways.OrderByDescending(x => x.FloorArea).ToList();
        }

        /// <summary>
        /// Returns the largest cylinder radius whose range, widened by AxialTol, contains t;
        /// outside every cylinder it falls back to the overall MaxRadius.
        /// </summary>
        private static double LocalRadius(ShaftProfile p, double t)
        {
            double r = 0;
            bool any = false;
            foreach (var s in p.Segments)
                if (s.Type == ShaftSegmentType.Cylinder && t >= s.AxialStart - AxialTol && t <= s.AxialEnd + AxialTol)
                {
                    r = Math.Max(r, s.MaxRadius);
                    any = true;
                }
            return any ? r : p.MaxRadius;
        }

        /// <summary>
        /// Joins a cylinder into the previous one when both radii agree within 0.0001 and the gap
        /// is under AxialTol, which also covers overlaps. Example: 0..2 and 2..5 at r 1 become
        /// 0..5. Input must already be sorted by start.
        /// </summary>
        private static List<ShaftSegment> MergeSegments(List<ShaftSegment> src)
        {
            var result = new List<ShaftSegment>();
            foreach (var s in src)
            {
                var last = result.Count > 0 ? result[result.Count - 1] : null;
                // Only cylinders merge; cones and fillets always stay separate segments even when
                // their neighbours match.
                if (last != null && last.Type == ShaftSegmentType.Cylinder && s.Type == ShaftSegmentType.Cylinder &&
                    Math.Abs(last.MaxRadius - s.MaxRadius) < MergeRadiusTol &&
                    s.AxialStart - last.AxialEnd < AxialTol)
                {
                    last.AxialEnd = Math.Max(last.AxialEnd, s.AxialEnd);
                    continue;
                }
                result.Add(s);
            }
            return result;
        }

        // ---- geometry helpers -----------------------------------------

        private static bool TryGetRevolveGeometry(
            Inventor.Face f, out ShaftSegmentType type, out Vec3 dir, out Vec3 basePt)
        {
            type = ShaftSegmentType.Cylinder;
            dir = default;
            basePt = default;
            // Cylinder, cone and torus are the only revolved types; a torus is treated as a
            // fillet, and any other surface type returns false.
            switch (f.SurfaceType)
            {
                case Inventor.SurfaceTypeEnum.kCylinderSurface:
                {
                    var c = f.Geometry as Inventor.Cylinder;
                    if (c == null) return false;
                    type = ShaftSegmentType.Cylinder;
                    dir = Vec3.FromVector(c.AxisVector);
                    basePt = Vec3.FromPoint(c.BasePoint);
                    return true;
                }
                case Inventor.SurfaceTypeEnum.kConeSurface:
                {
                    var c = f.Geometry as Inventor.Cone;
                    if (c == null) return false;
                    type = ShaftSegmentType.Cone;
                    dir = Vec3.FromVector(c.AxisVector);
                    basePt = Vec3.FromPoint(c.BasePoint);
                    return true;
                }
                case Inventor.SurfaceTypeEnum.kTorusSurface:
                {
                    var t = f.Geometry as Inventor.Torus;
                    if (t == null) return false;
                    type = ShaftSegmentType.Fillet;
                    dir = Vec3.FromVector(t.AxisVector);
                    basePt = Vec3.FromPoint(t.CenterPoint);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Projects each edge vertex onto the axis and keeps the smallest and largest positions
        /// together with the radius at the vertex that set each one; on ties the first vertex read
        /// wins.
        /// </summary>
        private static bool TryGetExtent(
            Inventor.Face f, Vec3 o, Vec3 d, AxisFace af)
        {
            double tMin = double.MaxValue, tMax = double.MinValue;
            double rAtMin = 0, rAtMax = 0;
            foreach (Inventor.Edge e in f.Edges)
            {
                foreach (Inventor.Vertex v in new[] { e.StartVertex, e.StopVertex })
                {
                    if (v == null) continue;
                    var pt = Vec3.FromPoint(v.Point);
                    double t = (pt - o).Dot(d);
                    double rad = Radial(pt, o, d);
                    if (t < tMin) { tMin = t; rAtMin = rad; }
                    if (t > tMax) { tMax = t; rAtMax = rad; }
                }
            }
            // Only a face with no vertices leaves tMin above tMax, and the AxisFace is left
            // unchanged then.
            if (tMin > tMax) return false;
            af.TMin = tMin;
            af.TMax = tMax;
            af.RAtMin = rAtMin;
            af.RAtMax = rAtMax;
            return true;
        }

        /// <summary>
        /// The cross product length is the distance from p to the axis line through o when d has
        /// unit length.
        /// </summary>
        private static double Radial(Vec3 p, Vec3 o, Vec3 d)
        {
            var r = p - o;
            r = r.Cross(d);
            return r.Length;
        }

        /// <summary>
        /// The largest-magnitude component decides the sign; example: (-0.6, 0.8, 0) is kept
        /// because 0.8 is positive.
        /// </summary>
        private static Vec3 Canon(Vec3 v)
        {
            double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            double m = ax >= ay && ax >= az ? v.X : ay >= az ? v.Y : v.Z;
            return m < 0 ? new Vec3(-v.X, -v.Y, -v.Z) : v;
        }

        /// <summary>
        /// Any exception while evaluating the area is treated as area 0.
        /// </summary>
        private static double SafeArea(Inventor.Face f)
        {
            try { return f.Evaluator.Area; } catch { return 0; }
        }
    }
}

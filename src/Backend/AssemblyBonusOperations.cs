using System;
using System.Collections.Generic;
using System.IO;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// What mirroring a part produced.
    /// </summary>
    public sealed class MirrorOutcome
    {
        public string NewFilePath { get; set; }
        public string SourceFilePath { get; set; }
        public MirrorPlaneChoice Plane { get; set; }
        public int Removed { get; set; }
        public string PlacedAs { get; set; }
        public string PlacementProblem { get; set; }
    }

    /// <summary>
    /// What a flush produced.
    /// </summary>
    public sealed class FlushOutcome
    {
        public int Constrained { get; set; }
        public List<string> Refused { get; private set; }

        public FlushOutcome() { Refused = new List<string>(); }

        public string Summarize()
        {
            // Only the first refusal's text is shown. The others appear only in the count.
            if (Constrained == 0)
            {
                if (Refused.Count > 0)
                    return UiLanguage.F("No constraint could be added. {0}", Refused[0]);
                return UiLanguage.T("Nothing to constrain.");
            }

            string text = UiLanguage.F("{0} flush constraint(s) added.", Constrained);
            if (Refused.Count > 0)
                text += UiLanguage.F(" {0} refused: {1}", Refused.Count, Refused[0]);
            return text;
        }
    }

    /// <summary>
    /// What a multi-face flush or mate produced.
    /// </summary>
    public sealed class MultiFlushOutcome
    {
        public FaceConstraintKind Kind { get; set; }
        public double OffsetMm { get; set; }
        public string ReferenceName { get; set; }
        public int Constrained { get; set; }
        public int SkippedOwnComponent { get; set; }
        public int SkippedNotFaces { get; set; }
        public List<string> Refused { get; private set; }

        public MultiFlushOutcome() { Refused = new List<string>(); }

        public string Summarize()
        {
            bool mate = Kind == FaceConstraintKind.Mate;
            // The fallback name is only used in the nothing-constrained messages. The success text
            // uses ReferenceName as it stands.
            string reference = ReferenceName ?? UiLanguage.T("the first one");

            if (Constrained == 0)
            {
                if (Refused.Count > 0)
                    return UiLanguage.F("Nothing was constrained. {0}", Refused[0]);
                return mate
                    ? UiLanguage.F("No face could be mated to {0}.", reference)
                    : UiLanguage.F("No face could be flushed to {0}.", reference);
            }

            string text = mate
                ? UiLanguage.F("{0} face(s) mated to {1}{2}.", Constrained, ReferenceName, Gap())
                : UiLanguage.F("{0} face(s) flushed to {1}{2}.", Constrained, ReferenceName, Gap());
            if (Refused.Count > 0)
                text += UiLanguage.F(" {0} refused: {1}", Refused.Count, Refused[0]);
            if (SkippedOwnComponent > 0)
                text += UiLanguage.F(" {0} on the same component were skipped.", SkippedOwnComponent);
            if (SkippedNotFaces > 0)
                text += UiLanguage.F(" {0} selected item(s) were not faces.", SkippedNotFaces);
            return text;
        }

        private string Gap()
        {
            // Offsets below 1e-9 mm are shown as no gap. Others are shown with up to three
            // decimals regardless of culture, so 1.23456 reads " at 1.235 mm".
            return Math.Abs(OffsetMm) < 1e-9
                ? string.Empty
                : " at " + OffsetMm.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " mm";
        }
    }

    /// <summary>
    /// What lining parts up produced.
    /// </summary>
    public sealed class PartPlanesOutcome
    {
        public string ReferenceName { get; set; }
        public string Planes { get; set; }
        public int Aligned { get; set; }
        public int PlanesConstrained { get; set; }
        public int SkippedNotComponents { get; set; }
        public List<string> Refused { get; private set; }

        public PartPlanesOutcome() { Refused = new List<string>(); }

        public string Summarize()
        {
            if (PlanesConstrained == 0)
            {
                if (Refused.Count > 0)
                    return UiLanguage.F("Nothing was constrained. {0}", Refused[0]);
                return UiLanguage.F("Nothing was lined up with {0}.",
                    ReferenceName ?? UiLanguage.T("the first part"));
            }

            string text = UiLanguage.F("{0} part(s) flushed to {1} on {2} ({3} constraint(s)).",
                Aligned, ReferenceName, Planes, PlanesConstrained);
            if (Refused.Count > 0)
                text += UiLanguage.F(" {0} refused: {1}", Refused.Count, Refused[0]);
            if (SkippedNotComponents > 0)
                text += UiLanguage.F(" {0} selected item(s) were not parts.", SkippedNotComponents);
            return text;
        }
    }

    /// <summary>
    /// Assembly-side editing that the document list and the document-level
    /// operations don't cover: constraining selected parts and faces,
    /// mirroring a part, and flushing a component to the parent's origin planes.
    /// </summary>
    public sealed class AssemblyBonusOperations
    {
        private readonly Inventor.Application _application;

        public AssemblyBonusOperations(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        /// <summary>
        /// The single component occurrence currently selected in the assembly.
        /// </summary>
        public OperationResult<Inventor.ComponentOccurrence> SelectedOccurrence()
        {
            try
            {
                // This is null both when no document is open and when the active one is not an
                // assembly.
                Inventor.AssemblyDocument assembly = _application.ActiveDocument as Inventor.AssemblyDocument;
                if (assembly == null)
                    return OperationResult<Inventor.ComponentOccurrence>.Fail(
                        UiLanguage.T("Open an assembly first — these tools work on a component inside one."));

                Inventor.SelectSet selection = assembly.SelectSet;
                if (selection.Count == 0)
                    return OperationResult<Inventor.ComponentOccurrence>.Fail(
                        UiLanguage.T("Select a component in the assembly first."));
                if (selection.Count > 1)
                    return OperationResult<Inventor.ComponentOccurrence>.Fail(
                        UiLanguage.F("Select one component. {0} things are selected.", selection.Count));

                // Inventor collections are indexed from 1, so this is the only selected item.
                Inventor.ComponentOccurrence occurrence =
                    selection[1] as Inventor.ComponentOccurrence;
                if (occurrence == null)
                    return OperationResult<Inventor.ComponentOccurrence>.Fail(
                        UiLanguage.T("That is not a component. Select one in the browser or the graphics window."));

                return OperationResult<Inventor.ComponentOccurrence>.Success(occurrence, "");
            }
            catch (Exception ex)
            {
                return OperationResult<Inventor.ComponentOccurrence>.FromError(ex);
            }
        }

        /// <summary>
        /// Adds one flush constraint for each assembly origin plane that this
        /// component has an origin plane of: the component's XY work plane
        /// against the assembly's XY, XZ against XZ, YZ against YZ.
        ///
        /// `AddFlushConstraint` needs a geometry proxy for the occurrence's
        /// copy of the plane, made with
        /// `ComponentOccurrence.CreateGeometryProxy`. The existing-geometry
        /// side is the assembly's own work plane, which is not under an
        /// occurrence and is passed as is. Run it from the assembly.
        /// </summary>
        public OperationResult<FlushOutcome> FlushToAssemblyPlanes(Inventor.ComponentOccurrence occurrence)
        {
            if (occurrence == null)
                return OperationResult<FlushOutcome>.Fail(UiLanguage.T("No component given."));

            try
            {
                Inventor.AssemblyDocument assembly = _application.ActiveDocument as Inventor.AssemblyDocument;
                if (assembly == null)
                    return OperationResult<FlushOutcome>.Fail(UiLanguage.T("Open an assembly first."));
                // A grounded component cannot move to satisfy the constraints, so it is refused
                // before anything is added.
                if (occurrence.Grounded)
                    return OperationResult<FlushOutcome>.Fail(UiLanguage.T(
                        "This component is grounded. Unground it first, or it cannot be constrained."));

                Inventor.AssemblyComponentDefinition assemblyDefinition = assembly.ComponentDefinition;
                Dictionary<MirrorPlaneChoice, Inventor.WorkPlane> assemblyPlanes =
                    ClassifyOriginPlanes(assemblyDefinition.WorkPlanes);

                Inventor.WorkPlanes occurrencePlanes = WorkPlanesOf(occurrence);
                if (occurrencePlanes == null)
                    return OperationResult<FlushOutcome>.Fail(UiLanguage.T(
                        "This component's origin planes could not be read."));
                Dictionary<MirrorPlaneChoice, Inventor.WorkPlane> occurrenceOriginPlanes =
                    ClassifyOriginPlanes(occurrencePlanes);

                FlushOutcome outcome = new FlushOutcome();
                // The set of existing flushes is read once, before the loop. Each plane is added
                // at most once per run, so the constraints added here never need to go into the
                // set.
                HashSet<string> existing = ExistingPlaneFlushes(assemblyDefinition);
                string occurrenceKey = OccurrenceKey(occurrence);

                MirrorPlaneChoice[] planes = new MirrorPlaneChoice[]
                {
                    MirrorPlaneChoice.Xy,
                    MirrorPlaneChoice.Xz,
                    MirrorPlaneChoice.Yz
                };

                foreach (MirrorPlaneChoice plane in planes)
                {
                    // A plane missing on either side is reported, and the remaining planes are
                    // still tried.
                    if (!assemblyPlanes.ContainsKey(plane) || !occurrenceOriginPlanes.ContainsKey(plane))
                    {
                        outcome.Refused.Add(Label(plane) + ": that origin plane was not found.");
                        continue;
                    }
                    // The assembly's plane has no owning occurrence, so its key
                    // starts with the bare "/".
                    if (existing.Contains("/" + Label(plane) + "|" + occurrenceKey + "/" + Label(plane)))
                    {
                        outcome.Refused.Add(Label(plane) + ": already flushed to the assembly origin.");
                        continue;
                    }
                    try
                    {
                        // The occurrence's copy of the plane, in assembly terms.
                        object occurrencePlaneProxy;
                        occurrence.CreateGeometryProxy(occurrenceOriginPlanes[plane], out occurrencePlaneProxy);

                        // The assembly's plane is the existing side, and the occurrence proxy is
                        // the moving side, with zero offset.
                        assemblyDefinition.Constraints.AddFlushConstraint(
                            assemblyPlanes[plane],
                            occurrencePlaneProxy,
                            0d,
                            Type.Missing,
                            Type.Missing);
                        outcome.Constrained++;
                    }
                    catch (Exception ex)
                    {
                        outcome.Refused.Add(Label(plane) + ": " + ex.Message);
                    }
                }

                return OperationResult<FlushOutcome>.Success(outcome, outcome.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<FlushOutcome>.FromError(ex);
            }
        }

        /// <summary>
        /// Selected parts, lined up with the first one.
        ///
        /// Order matters and comes from the selection rather than being guessed:
        /// the first part picked is the still one, and every part picked after
        /// it is the one that moves. For each chosen origin plane (XY, XZ and YZ
        /// unless others are given) one flush constraint is added between the
        /// two parts' copies of that plane. A plane either part lacks is
        /// reported rather than constrained.
        ///
        /// Run from the assembly with two or more components selected.
        /// </summary>
        public OperationResult<PartPlanesOutcome> FlushSelectedPartPlanes(
            params MirrorPlaneChoice[] planesToFlush)
        {
            try
            {
                Inventor.AssemblyDocument assembly = _application.ActiveDocument as Inventor.AssemblyDocument;
                if (assembly == null)
                    return OperationResult<PartPlanesOutcome>.Fail(
                        UiLanguage.T("Open an assembly first — parts are lined up inside one."));

                PartPlanesOutcome outcome = new PartPlanesOutcome();
                List<Inventor.ComponentOccurrence> components = new List<Inventor.ComponentOccurrence>();
                HashSet<string> remembered = new HashSet<string>(StringComparer.Ordinal);

                Inventor.SelectSet selection = assembly.SelectSet;
                // The loop runs from 1 to Count inclusive because the selection set is indexed
                // from 1.
                for (int i = 1; i <= selection.Count; i++)
                {
                    object picked = selection[i];
                    Inventor.ComponentOccurrence part = picked as Inventor.ComponentOccurrence;

                    // A selected face stands for the component it is on.
                    if (part == null) part = OwnerOf(picked);
                    if (part == null)
                    {
                        outcome.SkippedNotComponents++;
                        continue;
                    }
                    // Duplicates are dropped by occurrence path, in the order first picked. Two
                    // faces on one part therefore give a single entry, and the first pick still
                    // decides which part stays still.
                    if (remembered.Add(OccurrenceKey(part)))
                        components.Add(part);
                }

                // At least two distinct components are needed: one that stays still and at least
                // one that moves.
                if (components.Count < 2)
                    return OperationResult<PartPlanesOutcome>.Fail(components.Count == 0
                        ? UiLanguage.T("Select two parts first. The one you pick first stays where it is.")
                        : UiLanguage.T("Only one part is selected. Pick the part to line up with, then the part(s) to move."));

                Inventor.ComponentOccurrence still = components[0];
                outcome.ReferenceName = SafeName(still);
                Inventor.WorkPlanes stillWorkPlanes = WorkPlanesOf(still);
                if (stillWorkPlanes == null)
                    return OperationResult<PartPlanesOutcome>.Fail(UiLanguage.F(
                        "{0}: its origin planes could not be read.", outcome.ReferenceName));
                Dictionary<MirrorPlaneChoice, Inventor.WorkPlane> stillPlanes =
                    ClassifyOriginPlanes(stillWorkPlanes);

                Inventor.AssemblyComponentDefinition assemblyDefinition = assembly.ComponentDefinition;
                HashSet<string> existing = ExistingPlaneFlushes(assemblyDefinition);
                string stillKey = OccurrenceKey(still);

                for (int i = 1; i < components.Count; i++)
                {
                    Inventor.ComponentOccurrence moving = components[i];
                    string movingKey = OccurrenceKey(moving);
                    string movingName = SafeName(moving);

                    bool grounded;
                    // If Grounded cannot be read, the part is tried anyway. A failure then
                    // surfaces in Refused rather than aborting the whole run.
                    try { grounded = moving.Grounded; }
                    catch (Exception) { grounded = false; }
                    if (grounded)
                    {
                        outcome.Refused.Add(movingName + ": grounded — unground it, or pick it first as the reference.");
                        continue;
                    }

                    Inventor.WorkPlanes movingWorkPlanes = WorkPlanesOf(moving);
                    if (movingWorkPlanes == null)
                    {
                        outcome.Refused.Add(movingName + ": its origin planes could not be read.");
                        continue;
                    }
                    Dictionary<MirrorPlaneChoice, Inventor.WorkPlane> movingPlanes =
                        ClassifyOriginPlanes(movingWorkPlanes);

                    int constrained = 0;
                    MirrorPlaneChoice[] chosen = planesToFlush != null && planesToFlush.Length > 0
                        ? planesToFlush
                        : new MirrorPlaneChoice[] { MirrorPlaneChoice.Xy, MirrorPlaneChoice.Xz, MirrorPlaneChoice.Yz };
                    // The label reads like "XY, XZ and YZ", or just "XY" for one plane. It is set
                    // only once a moving part gets past the grounded and plane checks. It can
                    // therefore stay null, but Summarize reads it only when something was
                    // constrained, which needs this line to have run.
                    outcome.Planes = chosen.Length == 1 ? Label(chosen[0])
                        : string.Join(", ", Array.ConvertAll(chosen, Label), 0, chosen.Length - 1) + " and " + Label(chosen[chosen.Length - 1]);

                    foreach (MirrorPlaneChoice plane in chosen)
                    {
                        if (!stillPlanes.ContainsKey(plane) || !movingPlanes.ContainsKey(plane))
                        {
                            outcome.Refused.Add(movingName + " " + Label(plane) + ": that origin plane was not found.");
                            continue;
                        }

                        // The still plane first, then the moving one.
                        string key = stillKey + "/" + Label(plane) + "|" + movingKey + "/" + Label(plane);
                        if (existing.Contains(key))
                        {
                            outcome.Refused.Add(movingName + " " + Label(plane) + ": already flushed to " + outcome.ReferenceName + ".");
                            continue;
                        }

                        try
                        {
                            object stillProxy;
                            // Both sides need proxies, because each plane belongs to a different
                            // occurrence's definition.
                            still.CreateGeometryProxy(stillPlanes[plane], out stillProxy);
                            object movingProxy;
                            moving.CreateGeometryProxy(movingPlanes[plane], out movingProxy);

                            assemblyDefinition.Constraints.AddFlushConstraint(
                                stillProxy, movingProxy, 0d, Type.Missing, Type.Missing);
                            constrained++;
                        }
                        catch (Exception ex)
                        {
                            outcome.Refused.Add(movingName + " " + Label(plane) + ": " + ex.Message);
                        }
                    }

                    outcome.PlanesConstrained += constrained;
                    // A part counts as aligned only when every chosen plane was constrained. A
                    // partial result adds to PlanesConstrained and leaves Aligned unchanged.
                    if (constrained == chosen.Length)
                        outcome.Aligned++;
                }

                return OperationResult<PartPlanesOutcome>.Success(outcome, outcome.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<PartPlanesOutcome>.FromError(ex);
            }
        }

        /// <summary>
        /// The plane pairs already constrained between two entities, so a second
        /// run doesn't add the same constraint twice and leave the assembly
        /// over-constrained.
        ///
        /// A pair is recorded in both orders, and an entity is named by the
        /// occurrence that owns it as well as the plane. That needs the entity
        /// the constraint side reports as a proxy — comparing a `WorkPlaneProxy`
        /// with the `WorkPlane` behind it is not a match, and every part would be
        /// constrained twice.
        /// </summary>
        private static HashSet<string> ExistingPlaneFlushes(Inventor.AssemblyComponentDefinition definition)
        {
            HashSet<string> keys = new HashSet<string>(StringComparer.Ordinal);
            try
            {
                // A failure while enumerating keeps the keys read so far. Missing keys can only
                // lead to a duplicate being tried, never to a pair being wrongly skipped.
                foreach (Inventor.AssemblyConstraint constraint in definition.Constraints)
                {
                    // kFlushConstraintObject. Reading these can fail on a
                    // constraint pair it can't resolve; that one is just skipped.
                    if (constraint.Type != Inventor.ObjectTypeEnum.kFlushConstraintObject)
                        continue;
                    string first;
                    string second;
                    try
                    {
                        first = PlaneKey(constraint.EntityOne);
                        second = PlaneKey(constraint.EntityTwo);
                    }
                    catch (Exception) { continue; }
                    // Flushes involving faces or non-origin work planes give a null key and are
                    // not counted.
                    if (first == null || second == null) continue;
                    keys.Add(first + "|" + second);
                    keys.Add(second + "|" + first);
                }
            }
            catch (Exception) { /* list the ones read so far */ }
            return keys;
        }

        /// <summary>
        /// Which origin plane an entity is — "RootComp/XY" and the like. Null
        /// for anything that is not an origin work plane. Read through the
        /// native object, since a proxy does not equal the plane it points at.
        /// </summary>
        private static string PlaneKey(object entity)
        {
            Inventor.WorkPlaneProxy proxy = entity as Inventor.WorkPlaneProxy;
            Inventor.WorkPlane plane = proxy != null ? proxy.NativeObject : entity as Inventor.WorkPlane;
            if (plane == null || !plane.IsCoordinateSystemElement)
                return null;

            // An assembly's own plane has an empty owner. A proxy is keyed by its occurrence path.
            // Both must agree with OccurrenceKey and Label, or an existing flush will not be
            // recognised and a duplicate will be added.
            string owner = proxy != null ? OccurrenceKey(proxy.ContainingOccurrence) : string.Empty;
            return owner + "/" + Label(OriginPlaneOf(plane));
        }

        private static MirrorPlaneChoice OriginPlaneOf(Inventor.WorkPlane plane)
        {
            Inventor.UnitVector normal = plane.Plane.Normal;
            double x = Math.Abs(normal.X);
            double y = Math.Abs(normal.Y);
            double z = Math.Abs(normal.Z);
            // This always names a plane, picking the largest normal component. Ties go to YZ, then
            // XZ. For origin planes it agrees with Facing, since their normals lie along an axis.
            if (x >= y && x >= z) return MirrorPlaneChoice.Yz;
            return y >= z ? MirrorPlaneChoice.Xz : MirrorPlaneChoice.Xy;
        }

        /// <summary>
        /// The occurrence's names from the top of the assembly down, joined with
        /// "/", so the same name placed under different sub-assemblies differs.
        /// </summary>
        private static string OccurrenceKey(Inventor.ComponentOccurrence occurrence)
        {
            List<string> parts = new List<string>();
            try
            {
                // The path is built from the innermost occurrence upward, inserting at the front.
                // The result reads top-down, for example "Frame:1/Bracket:2".
                for (Inventor.ComponentOccurrence here = occurrence; here != null; here = here.ParentOccurrence)
                    parts.Insert(0, here.Name);
            }
            catch (Exception) { /* keep what was read */ }
            return string.Join("/", parts);
        }

        private static string SafeName(Inventor.ComponentOccurrence occurrence)
        {
            try { return occurrence.Name; }
            catch (Exception) { return "component"; }
        }

        /// <summary>
        /// Flushes every face that is selected, against the first one picked.
        ///
        /// The first face selected is the one that stays where it is. Each of
        /// the others gets a flush constraint to it, and each constraint is
        /// tried on its own: one that can't be added is reported and the rest
        /// still go ahead.
        ///
        /// Faces on the same component as the reference are skipped rather than
        /// constrained, since a part can't be flushed against itself.
        /// </summary>
        public OperationResult<MultiFlushOutcome> FlushSelectedFaces(double offsetMm)
        {
            return ConstrainSelectedFaces(FaceConstraintKind.Flush, offsetMm);
        }

        /// <summary>
        /// Mates every selected face to the first one picked, in one go.
        ///
        /// Mate pushes the faces together — normals opposed — where Flush lines
        /// them up facing the same way.
        /// </summary>
        public OperationResult<MultiFlushOutcome> MateSelectedFaces(double offsetMm)
        {
            return ConstrainSelectedFaces(FaceConstraintKind.Mate, offsetMm);
        }

        private OperationResult<MultiFlushOutcome> ConstrainSelectedFaces(FaceConstraintKind kind, double offsetMm)
        {
            try
            {
                bool mate = kind == FaceConstraintKind.Mate;
                Inventor.AssemblyDocument assembly = _application.ActiveDocument as Inventor.AssemblyDocument;
                if (assembly == null)
                    return OperationResult<MultiFlushOutcome>.Fail(
                        UiLanguage.T("Open an assembly first — faces are constrained inside one."));

                Inventor.SelectSet selection = assembly.SelectSet;
                List<object> faces = new List<object>();
                int notFaces = 0;

                // The loop is indexed from 1, and selection order is kept so that faces[0] is the
                // first face picked.
                for (int i = 1; i <= selection.Count; i++)
                {
                    object picked = selection[i];
                    if (picked is Inventor.FaceProxy || picked is Inventor.Face) faces.Add(picked);
                    else notFaces++;
                }

                if (faces.Count == 0)
                    return OperationResult<MultiFlushOutcome>.Fail(
                        UiLanguage.T("Select faces first. The one you pick first is the one the rest line up with."));
                // A lone face has nothing to be constrained against, so the run stops here.
                if (faces.Count == 1)
                    return OperationResult<MultiFlushOutcome>.Fail(mate
                        ? UiLanguage.T("Only one face is selected. Pick the reference face first, then the faces to mate to it.")
                        : UiLanguage.T("Only one face is selected. Pick the reference face first, then the faces to flush to it."));

                object reference = faces[0];
                Inventor.ComponentOccurrence referenceOwner = OwnerOf(reference);

                MultiFlushOutcome outcome = new MultiFlushOutcome
                {
                    Kind = kind,
                    OffsetMm = offsetMm,
                    ReferenceName = DescribeFace(reference, 1),
                    SkippedNotFaces = notFaces
                };

                // Inventor API lengths are in centimetres, so the millimetre offset is divided by
                // ten before it is passed on. For example, 5 mm becomes 0.5 cm. Passing
                // millimetres here would make every gap ten times too large.
                double offsetCm = offsetMm / 10.0;
                Inventor.AssemblyComponentDefinition definition = assembly.ComponentDefinition;

                // Starting at 1 skips the reference face, which every other face is constrained
                // to.
                for (int i = 1; i < faces.Count; i++)
                {
                    object face = faces[i];
                    Inventor.ComponentOccurrence owner = OwnerOf(face);

                    // The check only applies when both owners are known. A face with no owning
                    // occurrence is always tried, and any failure lands in Refused.
                    if (owner != null && referenceOwner != null && SameOccurrence(owner, referenceOwner))
                    {
                        outcome.SkippedOwnComponent++;
                        continue;
                    }

                    try
                    {
                        if (kind == FaceConstraintKind.Mate)
                        {
                            definition.Constraints.AddMateConstraint(
                                reference,
                                face,
                                offsetCm,
                                Inventor.InferredTypeEnum.kNoInference,
                                Inventor.InferredTypeEnum.kNoInference,
                                Type.Missing,
                                Type.Missing);
                        }
                        else
                        {
                            definition.Constraints.AddFlushConstraint(
                                reference,
                                face,
                                offsetCm,
                                Type.Missing,
                                Type.Missing);
                        }
                        outcome.Constrained++;
                    }
                    catch (Exception ex)
                    {
                        // The position counts faces in pick order, starting at 1 for the
                        // reference. Non-face picks are not counted, so it can differ from the
                        // selection index.
                        outcome.Refused.Add(DescribeFace(face, i + 1) + ": " + ex.Message);
                    }
                }

                return OperationResult<MultiFlushOutcome>.Success(outcome, outcome.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<MultiFlushOutcome>.FromError(ex);
            }
        }

        /// <summary>
        /// A plain Face is not under an occurrence, so it has no owner and gives null.
        /// </summary>
        private static Inventor.ComponentOccurrence OwnerOf(object face)
        {
            Inventor.FaceProxy proxy = face as Inventor.FaceProxy;
            if (proxy == null) return null;
            try { return proxy.ContainingOccurrence; }
            catch (Exception) { return null; }
        }

        private static bool SameOccurrence(Inventor.ComponentOccurrence a, Inventor.ComponentOccurrence b)
        {
            // Occurrences are compared by name path, not by object reference.
            try { return string.Equals(OccurrenceKey(a), OccurrenceKey(b), StringComparison.Ordinal); }
            catch (Exception) { return false; }
        }

        private static string DescribeFace(object face, int position)
        {
            Inventor.ComponentOccurrence owner = OwnerOf(face);
            if (owner != null)
            {
                // If the name cannot be read, the face is described by its pick position instead.
                try { return owner.Name; }
                catch (Exception) { }
            }
            return "selection " + position;
        }

        /// <summary>
        /// Mirrors a part that was placed in the open assembly, and puts the
        /// mirrored copy in the assembly in its place.
        ///
        /// The flow: save a copy of the placed part under the suffixed name,
        /// open that copy, empty it, derive the original's solids back in
        /// mirrored, save and close, then add the copy to the assembly at the
        /// source's transform.
        /// </summary>
        /// <param name="occurrence">the component inside the assembly</param>
        /// <param name="plane">which origin plane to mirror about</param>
        /// <param name="suffix">appended to the part file name, e.g. "-1"</param>
        public OperationResult<MirrorOutcome> MirrorPart(
            Inventor.ComponentOccurrence occurrence, MirrorPlaneChoice plane, string suffix)
        {
            if (occurrence == null)
                return OperationResult<MirrorOutcome>.Fail(UiLanguage.T("No component given."));
            // An empty or blank suffix falls back to "-1".
            if (string.IsNullOrWhiteSpace(suffix)) suffix = "-1";

            Inventor.Document opened = null;
            try
            {
                // Only part documents can be mirrored, because the mirrored copy is built by
                // deriving solids into a part.
                if (occurrence.DefinitionDocumentType != Inventor.DocumentTypeEnum.kPartDocumentObject)
                    return OperationResult<MirrorOutcome>.Fail(UiLanguage.T(
                        "Mirror works on a part. This component is an assembly — mirror its parts instead."));

                Inventor.DocumentDescriptor descriptor = occurrence.ReferencedDocumentDescriptor;
                string sourcePath = descriptor.FullDocumentName;
                if (string.IsNullOrWhiteSpace(sourcePath))
                    return OperationResult<MirrorOutcome>.Fail(UiLanguage.T(
                        "This component has no file on disk yet. Save the assembly first."));

                string newPath = TwinPath(sourcePath, suffix);
                // The method refuses rather than overwriting, so an earlier twin or any unrelated
                // file with that name is left untouched.
                if (File.Exists(newPath))
                    return OperationResult<MirrorOutcome>.Fail(UiLanguage.F(
                        "There is already a file called {0}. Change the mirror suffix in Settings, or move that file.", Path.GetFileName(newPath)));

                Inventor.Document sourceDoc = descriptor.ReferencedDocument as Inventor.Document;
                if (sourceDoc == null)
                    return OperationResult<MirrorOutcome>.Fail(
                        UiLanguage.T("The part's document could not be read from the assembly."));

                // Save a copy of the part as-is; the open document keeps its
                // own file name.
                sourceDoc.SaveAs(newPath, true);

                // The copy must already be on disk before it can be opened. The second argument
                // opens it without a window.
                opened = _application.Documents.Open(newPath, false);
                Inventor.PartDocument partDoc = opened as Inventor.PartDocument;
                if (partDoc == null)
                    return OperationResult<MirrorOutcome>.Fail(
                        UiLanguage.F("The copy did not open as a part: {0}", newPath));

                MirrorOutcome outcome = new MirrorOutcome
                {
                    SourceFilePath = sourcePath,
                    NewFilePath = newPath,
                    Plane = plane
                };

                // The copy is emptied before deriving, so it ends up holding only the mirrored
                // solids. The derive reads the original file at sourcePath, not the copy.
                outcome.Removed = EmptyPart(partDoc.ComponentDefinition);
                DeriveMirrored(partDoc.ComponentDefinition, sourcePath, plane);

                // The copy is saved and closed before it is placed. Clearing the reference stops
                // the catch block from closing it a second time.
                opened.Save();
                opened.Close(true);
                opened = null;

                // Placement problems do not fail the mirror. They are recorded in
                // PlacementProblem, and the new file is still reported as created.
                Place(occurrence, newPath, outcome);

                return OperationResult<MirrorOutcome>.Success(outcome, UiLanguage.F(
                    "{0} created, mirrored about {1}.", Path.GetFileName(newPath), Label(plane)));
            }
            catch (Exception ex)
            {
                // The document is closed without saving. The file written by SaveAs stays on disk,
                // so a retry with the same suffix stops at the File.Exists check.
                if (opened != null) { try { opened.Close(true); } catch (Exception) { } }
                return OperationResult<MirrorOutcome>.FromError(ex);
            }
        }

        private static int EmptyPart(Inventor.PartComponentDefinition definition)
        {
            int removed = 0;

            // Features first, bottom-up, since a later feature usually depends
            // on an earlier one.
            for (int i = definition.Features.Count; i >= 1; i--)
            {
                try
                {
                    definition.Features[i].Delete(false, false, false);
                    // Only successful deletions are counted. A feature that refuses to go is left
                    // in place and not reported.
                    removed++;
                }
                catch (Exception) { /* best effort per feature */ }
            }

            // 2D and 3D sketches.
            for (int i = definition.Sketches.Count; i >= 1; i--)
            {
                try { definition.Sketches[i].Delete(); removed++; }
                catch (Exception) { }
            }
            for (int i = definition.Sketches3D.Count; i >= 1; i--)
            {
                try { definition.Sketches3D[i].Delete(); removed++; }
                catch (Exception) { }
            }

            // User parameters last.
            Inventor.UserParameters userParams = UserParametersOf(definition);
            if (userParams != null)
            {
                for (int i = userParams.Count; i >= 1; i--)
                {
                    try { userParams[i].Delete(); removed++; }
                    catch (Exception) { }
                }
            }

            return removed;
        }

        private static Inventor.UserParameters UserParametersOf(Inventor.PartComponentDefinition definition)
        {
            try { return definition.Parameters.UserParameters; }
            catch (Exception) { return null; }
        }

        private void Place(
            Inventor.ComponentOccurrence source, string newPath, MirrorOutcome outcome)
        {
            try
            {
                Inventor.AssemblyDocument assembly = _application.ActiveDocument as Inventor.AssemblyDocument;
                if (assembly == null)
                {
                    outcome.PlacementProblem = "the assembly is no longer the active document";
                    return;
                }

                Inventor.Matrix transform;
                // If the source transform cannot be read, the copy is placed with a newly created
                // matrix instead.
                try { transform = source.Transformation; }
                catch (Exception) { transform = _application.TransientGeometry.CreateMatrix(); }

                Inventor.ComponentOccurrence added =
                    assembly.ComponentDefinition.Occurrences.Add(newPath, transform);
                outcome.PlacedAs = SafeOccurrenceName(added);

                // Select it, so the next action works on the mirrored part.
                try
                {
                    assembly.SelectSet.Clear();
                    assembly.SelectSet.Select(added);
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                outcome.PlacementProblem = ex.Message;
            }
        }

        private static string SafeOccurrenceName(Inventor.ComponentOccurrence occurrence)
        {
            try { return occurrence.Name; }
            catch (Exception) { return "(placed)"; }
        }

        private static void DeriveMirrored(
            Inventor.PartComponentDefinition definition, string sourcePath, MirrorPlaneChoice plane)
        {
            Inventor.DerivedPartComponents components =
                definition.ReferenceComponents.DerivedPartComponents;

            Inventor.DerivedPartUniformScaleDef definitionObject =
                components.CreateDefinition(sourcePath);

            // Start from an empty selection so the derive brings the solids in
            // and nothing else.
            definitionObject.ExcludeAll();
            definitionObject.IncludeAllSolids =
                Inventor.DerivedComponentOptionEnum.kDerivedIncludeAll;
            definitionObject.Mirror = true;
            definitionObject.MirrorPlane = MirrorEnum(plane);

            components.Add((Inventor.DerivedPartDefinition)definitionObject);
        }

        private static Inventor.DerivedPartMirrorPlaneEnum MirrorEnum(MirrorPlaneChoice plane)
        {
            switch (plane)
            {
                case MirrorPlaneChoice.Xz: return Inventor.DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneXZ;
                case MirrorPlaneChoice.Yz: return Inventor.DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneYZ;
                // Any value other than XZ or YZ mirrors about XY, the same fallback that Label
                // uses. Keep the two switches in step.
                default: return Inventor.DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneXY;
            }
        }

        /// <summary>The name a mirrored twin is saved under — the source's own, plus the suffix.</summary>
        public static string TwinPath(string sourcePath, string suffix)
        {
            // A root or bare file name has no directory, so the result is combined relative to the
            // empty string.
            string directory = Path.GetDirectoryName(sourcePath) ?? string.Empty;
            string baseName = Path.GetFileNameWithoutExtension(sourcePath) ?? "Part";
            // A path with no extension gets ".ipt". For example, "Bracket.ipt" with "-1" becomes
            // "Bracket-1.ipt" in the same folder.
            string extension = Path.GetExtension(sourcePath);
            if (string.IsNullOrEmpty(extension)) extension = ".ipt";
            return Path.Combine(directory, baseName + suffix + extension);
        }

        /// <summary>
        /// The XY, XZ and YZ origin planes of a part, named by what they sit on.
        ///
        /// Computed from each plane's normal rather than its name because a part
        /// can rename its three origin planes.
        /// </summary>
        private static Dictionary<MirrorPlaneChoice, Inventor.WorkPlane> ClassifyOriginPlanes(Inventor.WorkPlanes planes)
        {
            Dictionary<MirrorPlaneChoice, Inventor.WorkPlane> byPlane =
                new Dictionary<MirrorPlaneChoice, Inventor.WorkPlane>();

            for (int i = 1; i <= planes.Count; i++)
            {
                Inventor.WorkPlane plane = planes[i];
                try
                {
                    if (!plane.IsCoordinateSystemElement) continue;
                    MirrorPlaneChoice? facing = Facing(plane.Plane.Normal);
                    // The first plane found for each direction wins. Later planes with the same
                    // normal are ignored, so each direction maps to exactly one plane.
                    if (facing.HasValue && !byPlane.ContainsKey(facing.Value))
                        byPlane.Add(facing.Value, plane);
                }
                catch (Exception) { /* skip an unreadable plane */ }
            }

            return byPlane;
        }

        /// <summary>Which origin plane a unit normal lies along, or null for an oblique plane.</summary>
        private static MirrorPlaneChoice? Facing(Inventor.UnitVector normal)
        {
            // A normal counts as lying along an axis only when that axis component exceeds 0.999,
            // which is within about 2.6 degrees. Anything less is treated as oblique and left out.
            const double parallel = 0.999;
            double x = Math.Abs(normal.X);
            double y = Math.Abs(normal.Y);
            double z = Math.Abs(normal.Z);

            // A plane normal to Z is the XY plane, normal to Y is XZ, normal to X is YZ.
            if (z > parallel) return MirrorPlaneChoice.Xy;
            if (y > parallel) return MirrorPlaneChoice.Xz;
            if (x > parallel) return MirrorPlaneChoice.Yz;
            return null;
        }

        /// <summary>
        /// A component's work planes, whether it is a part or a sub-assembly —
        /// the two definitions expose them on unrelated interfaces.
        /// </summary>
        private static Inventor.WorkPlanes WorkPlanesOf(Inventor.ComponentOccurrence occurrence)
        {
            // Any definition that is neither a part nor an assembly gives null. Callers report
            // that as unreadable origin planes.
            Inventor.ComponentDefinition definition = occurrence.Definition;
            Inventor.PartComponentDefinition part = definition as Inventor.PartComponentDefinition;
            if (part != null) return part.WorkPlanes;
            Inventor.AssemblyComponentDefinition assembly = definition as Inventor.AssemblyComponentDefinition;
            if (assembly != null) return assembly.WorkPlanes;
            return null;
        }

        public static string Label(MirrorPlaneChoice plane)
        {
            switch (plane)
            {
                case MirrorPlaneChoice.Xz: return "XZ";
                case MirrorPlaneChoice.Yz: return "YZ";
                // Any unlisted value is labelled "XY". Plane keys and messages depend on this
                // text.
                default: return "XY";
            }
        }
    }
}

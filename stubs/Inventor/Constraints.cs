// Stand-in for Autodesk Inventor's API: assembly constraints and positional representations.
// A constraint is recorded, not solved: it names its two entities (an origin or work plane, or a face) by the
// occurrence path they sit on, so it is written to the file and read back. Nothing moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    /// <summary>
    /// Flush and mate constraints are kept as path strings. On add, Describe turns each proxy or
    /// assembly work plane into a path, and Check rejects two entities with the same owner. Each
    /// EntityOne or EntityTwo read walks the occurrence tree again through Resolve, so a path whose
    /// occurrence, plane or face is gone gives null. A new constraint's id is at least one past the
    /// highest numeric id in use, and its name one past the highest "Flush:n" or "Mate:n".
    /// Activating a positional representation only records it as active and marks the document
    /// dirty.
    /// </summary>
    public enum ObjectTypeEnum
    {
        kFlushConstraintObject,
        kMateConstraintObject,
        kSketchLineObject,
        kSketchCircleObject,
        kSketchArcObject,
        kSketchPointObject,
        kPartComponentDefinitionObject,
        kSheetMetalComponentDefinitionObject,
        kAssemblyComponentDefinitionObject,
        kWeldmentComponentDefinitionObject,
        kExtrudeFeatureObject,
        kHoleFeatureObject,
        kThreadFeatureObject,
        kBaseFeatureObject,
        kFaceFeatureObject,
        kFlangeFeatureObject,
        kContourFlangeFeatureObject,
        kLoftedFlangeFeatureObject,
        kContourRollFeatureObject,
        kHemFeatureObject,
        kFoldFeatureObject,
        kPunchToolFeatureObject,
        kEmbossFeatureObject
    }

    public enum InferredTypeEnum
    {
        kNoInference
    }

    /// <summary>An assembly's constraints, 1-based.</summary>
    public partial class AssemblyConstraints : OneBasedList<AssemblyConstraint>
    {
        private readonly AssemblyComponentDefinition _definition;

        internal AssemblyConstraints(AssemblyComponentDefinition definition)
        {
            _definition = definition;
        }

        public AssemblyConstraint this[int index]
        {
            get { return Lists.Item(Items, index, "constraint"); }
        }

        /// <summary>
        /// Makes two planar entities (work planes or faces, through occurrence proxies) lie in one plane facing the
        /// same way, Offset apart (cm, or an expression).
        /// </summary>
        public FlushConstraint AddFlushConstraint(object EntityOne, object EntityTwo, object Offset,
            object BiasPointOne = null, object BiasPointTwo = null)
        {
            // BiasPointOne and BiasPointTwo are ignored in this stub, whereas Inventor uses bias
            // points to steer the solution.
            var constraint = new FlushConstraint(this, NewId(), NewName("Flush"), Describe(EntityOne), Describe(EntityTwo), OffsetOf(Offset));
            Check(constraint);
            Items.Add(constraint);
            _definition.OwnerDocument.MarkDirty();
            return constraint;
        }

        /// <summary>Makes two planar entities face each other, Offset apart (cm, or an expression).</summary>
        public MateConstraint AddMateConstraint(object EntityOne, object EntityTwo, object Offset,
            InferredTypeEnum EntityOneInferredType = InferredTypeEnum.kNoInference,
            InferredTypeEnum EntityTwoInferredType = InferredTypeEnum.kNoInference,
            object BiasPointOne = null, object BiasPointTwo = null)
        {
            // The inferred types and bias points are ignored in this stub, whereas Inventor uses
            // them to infer geometry such as an axis from the entity and to steer the solution.
            var constraint = new MateConstraint(this, NewId(), NewName("Mate"), Describe(EntityOne), Describe(EntityTwo), OffsetOf(Offset));
            Check(constraint);
            Items.Add(constraint);
            _definition.OwnerDocument.MarkDirty();
            return constraint;
        }

        internal void Load(string id, string kind, string one, string two, double offsetCm, string name)
        {
            AssemblyConstraint constraint = string.Equals(kind, "mate", StringComparison.OrdinalIgnoreCase)
                ? (AssemblyConstraint)new MateConstraint(this, id, name ?? NewName("Mate"), one, two, offsetCm)
                : new FlushConstraint(this, id, name ?? NewName("Flush"), one, two, offsetCm);
            Items.Add(constraint);
        }

        /// <summary>Whether a constraint holds an entity of this occurrence (placed in this assembly).</summary>
        internal bool Involves(ComponentOccurrence occurrence)
        {
            string start = occurrence.Name + "/";
            return Items.Exists(c => c.OneText.StartsWith(start, StringComparison.Ordinal)
                                            || c.TwoText.StartsWith(start, StringComparison.Ordinal));
        }

        /// <summary>
        /// The entity a constraint names: "/XY Plane" is the assembly's own plane, "Sub:1/Plate:1/XY Plane" a plane
        /// and "Plate:1/face 3" a face of an occurrence, seen from this assembly. Null when it is no longer there.
        /// </summary>
        internal object Resolve(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            int slash = text.LastIndexOf('/');
            string entity = text.Substring(slash + 1);
            if (slash == 0)
            {
                return _definition.WorkPlanes.Find(entity);
            }
            if (slash < 0)
            {
                return null;
            }

            ComponentOccurrence occurrence = null;
            IEnumerable level = _definition.Occurrences;
            foreach (string name in text.Substring(0, slash).Split('/'))
            {
                occurrence = null;
                foreach (ComponentOccurrence candidate in level)
                {
                    if (string.Equals(candidate.Name, name, StringComparison.Ordinal))
                    {
                        occurrence = candidate;
                        break;
                    }
                }
                if (occurrence == null)
                {
                    return null;
                }
                level = occurrence.SubOccurrences;
            }

            ComponentDefinition definition = occurrence.Definition;
            if (definition == null)
            {
                return null;
            }
            object native = null;
            int faceNumber;
            var part = definition as PartComponentDefinition;
            if (entity.StartsWith("face ", StringComparison.Ordinal) && part != null
                && int.TryParse(entity.Substring(5), NumberStyles.Integer, CultureInfo.InvariantCulture, out faceNumber))
            {
                SurfaceBodies bodies = part.SurfaceBodies;
                if (bodies.Count > 0 && faceNumber >= 1 && faceNumber <= bodies[1].Faces.Count)
                {
                    native = bodies[1].Faces[faceNumber];
                }
            }
            else
            {
                native = definition.WorkPlanes.Find(entity);
            }
            if (native == null)
            {
                return null;
            }
            object proxy;
            occurrence.CreateGeometryProxy(native, out proxy);
            return proxy;
        }

        private string Describe(object entity)
        {
            var planeProxy = entity as WorkPlaneProxy;
            if (planeProxy != null)
            {
                CheckInAssembly(planeProxy.ContainingOccurrence);
                return planeProxy.ContainingOccurrence.PathName + "/" + planeProxy.Name;
            }
            var faceProxy = entity as FaceProxy;
            if (faceProxy != null)
            {
                CheckInAssembly(faceProxy.ContainingOccurrence);
                return faceProxy.ContainingOccurrence.PathName + "/face " + faceProxy.Index.ToString(CultureInfo.InvariantCulture);
            }
            var plane = entity as WorkPlane;
            if (plane != null)
            {
                if (!ReferenceEquals(plane.Definition, _definition))
                {
                    throw new ArgumentException("The work plane " + plane.Name + " belongs to a component: pass its proxy (CreateGeometryProxy).");
                }
                return "/" + plane.Name;
            }
            if (entity is Face)
            {
                throw new ArgumentException("The face belongs to a component: pass its proxy (CreateGeometryProxy).");
            }
            // Inventor's mate constraint also takes axes, edges and points. This stub accepts only
            // work planes and faces, and it does not check that a face is planar.
            throw new ArgumentException("A flush or mate constraint takes work planes or planar faces.");
        }

        private void CheckInAssembly(ComponentOccurrence occurrence)
        {
            ComponentOccurrence top = occurrence;
            while (top.ParentOccurrence != null)
            {
                top = top.ParentOccurrence;
            }
            if (!_definition.Occurrences.Natives.Contains(top.NativeOccurrence))
            {
                throw new ArgumentException(occurrence.Name + " is not placed in this assembly.");
            }
        }

        private static void Check(AssemblyConstraint constraint)
        {
            string one = Owner(constraint.OneText);
            string two = Owner(constraint.TwoText);
            if (string.Equals(one, two, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(one.Length == 0
                    ? "Both entities belong to the assembly itself."
                    : "Both entities belong to " + one + ": a component cannot be constrained to itself.");
            }
        }

        private static string Owner(string text)
        {
            int slash = text.LastIndexOf('/');
            return slash <= 0 ? string.Empty : text.Substring(0, slash);
        }

        private double OffsetOf(object offset)
        {
            if (offset == null || offset == Type.Missing)
            {
                return 0;
            }
            var text = offset as string;
            if (text != null)
            {
                return _definition.Parameters.Evaluate(text, _definition.OwnerDocument.UnitsOfMeasure.LengthUnitName);
            }
            return Convert.ToDouble(offset, CultureInfo.InvariantCulture);
        }

        private string NewId()
        {
            int next = Items.Count + 1;
            foreach (AssemblyConstraint constraint in Items)
            {
                int number;
                if (int.TryParse(constraint.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= next)
                {
                    next = number + 1;
                }
            }
            return next.ToString(CultureInfo.InvariantCulture);
        }

        private string NewName(string kind)
        {
            int next = 1;
            foreach (AssemblyConstraint constraint in Items)
            {
                int number;
                if (constraint.Name.StartsWith(kind + ":", StringComparison.Ordinal)
                    && int.TryParse(constraint.Name.Substring(kind.Length + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
                    && number >= next)
                {
                    next = number + 1;
                }
            }
            return kind + ":" + next.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>One constraint between two entities of an assembly.</summary>
    public abstract partial class AssemblyConstraint
    {
        private readonly AssemblyConstraints _owner;

        internal AssemblyConstraint(AssemblyConstraints owner, string id, string name, string one, string two, double offsetCm)
        {
            _owner = owner;
            Id = id;
            Name = name;
            OneText = one;
            TwoText = two;
            OffsetCm = offsetCm;
        }

        internal string Id { get; }
        internal string OneText { get; }
        internal string TwoText { get; }
        internal double OffsetCm { get; }

        /// <summary>"flush" or "mate", as the file writes it.</summary>
        internal abstract string Kind { get; }

        public string Name { get; }

        public abstract ObjectTypeEnum Type { get; }

        /// <summary>The first entity (a WorkPlane, WorkPlaneProxy or FaceProxy); null when it is gone.</summary>
        public object EntityOne
        {
            get { return _owner.Resolve(OneText); }
        }

        public object EntityTwo
        {
            get { return _owner.Resolve(TwoText); }
        }
    }

    public partial class FlushConstraint : AssemblyConstraint
    {
        internal FlushConstraint(AssemblyConstraints owner, string id, string name, string one, string two, double offsetCm)
            : base(owner, id, name, one, two, offsetCm) { }

        internal override string Kind
        {
            get { return "flush"; }
        }

        public override ObjectTypeEnum Type
        {
            get { return ObjectTypeEnum.kFlushConstraintObject; }
        }
    }

    public partial class MateConstraint : AssemblyConstraint
    {
        internal MateConstraint(AssemblyConstraints owner, string id, string name, string one, string two, double offsetCm)
            : base(owner, id, name, one, two, offsetCm) { }

        internal override string Kind
        {
            get { return "mate"; }
        }

        public override ObjectTypeEnum Type
        {
            get { return ObjectTypeEnum.kMateConstraintObject; }
        }
    }

    /// <summary>An assembly's representations: the positional ones (Master and those the file lists).</summary>
    public partial class RepresentationsManager
    {
        private readonly AssemblyComponentDefinition _definition;
        private PositionalRepresentation _active;

        internal RepresentationsManager(AssemblyComponentDefinition definition)
        {
            _definition = definition;
            PositionalRepresentations = new PositionalRepresentations();
            _active = PositionalRepresentations.Add(this, null, "Master", true);
        }

        public PositionalRepresentation ActivePositionalRepresentation
        {
            get { return _active; }
        }

        public PositionalRepresentations PositionalRepresentations { get; }

        internal void SetActive(PositionalRepresentation representation, bool byFile)
        {
            if (!ReferenceEquals(_active, representation))
            {
                _active = representation;
                if (!byFile)
                {
                    _definition.OwnerDocument.MarkDirty();
                }
            }
        }
    }

    /// <summary>An assembly's positional representations, 1-based; the first is Master.</summary>
    public partial class PositionalRepresentations : OneBasedList<PositionalRepresentation>
    {
        internal PositionalRepresentations() { }

        public PositionalRepresentation this[int index]
        {
            get { return Lists.Item(Items, index, "positional representation"); }
        }

        internal PositionalRepresentation Add(RepresentationsManager manager, string id, string name, bool master)
        {
            var representation = new PositionalRepresentation(manager, id, name, master);
            Items.Add(representation);
            return representation;
        }

        internal PositionalRepresentation Find(string name)
        {
            return Items.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A named set of positions (the stand-in records which one is active; positions do not change).</summary>
    public partial class PositionalRepresentation
    {
        private readonly RepresentationsManager _manager;

        internal PositionalRepresentation(RepresentationsManager manager, string id, string name, bool master)
        {
            _manager = manager;
            Id = id;
            Name = name;
            Master = master;
        }

        internal string Id { get; }

        public string Name { get; }

        public bool Master { get; }

        public void Activate()
        {
            _manager.SetActive(this, false);
        }
    }
}

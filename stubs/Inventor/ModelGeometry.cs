// Stand-in for Autodesk Inventor's API: what the drawing code asks of a model beyond its box: face geometry (none:
// a face is known by its number only, so its surface is kUnknownSurface; a bend's faces are cylinders about the
// model arcs it is bent along), the kinds of its features (hole, thread, sheet metal features ... from
// feature.<id>=), its bends (the bend lines of its flat pattern), its listed edges (curve.<id>=), its own BOM
// structure (bom=), and the undo transactions of the application (recorded only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public enum SurfaceTypeEnum
    {
        kUnknownSurface,
        kPlaneSurface,
        kCylinderSurface,
        kConeSurface,
        kTorusSurface,
        kBSplineSurface
    }

    public enum HoleTypeEnum
    {
        kDrilledHole
    }

    public partial class Face
    {
        /// <summary>A bend's face: its cylinder; null for any other face.</summary>
        internal Cylinder Surface { get; set; }

        /// <summary>kCylinderSurface for a bend's face, else kUnknownSurface: the stand-in has no other face geometry.</summary>
        public SurfaceTypeEnum SurfaceType
        {
            get { return Surface != null ? SurfaceTypeEnum.kCylinderSurface : SurfaceTypeEnum.kUnknownSurface; }
        }

        /// <summary>The surface (a Plane, Cylinder, Cone or Torus in Inventor): a bend's cylinder, else null.</summary>
        public object Geometry
        {
            get { return Surface; }
        }

        public SurfaceEvaluator Evaluator
        {
            get { return new SurfaceEvaluator(); }
        }

        /// <summary>The face's edges: none (no topology).</summary>
        public Edges Edges
        {
            get { return new Edges(new List<Edge>()); }
        }

        /// <summary>The face's edge loops: none (no topology).</summary>
        public EdgeLoops EdgeLoops
        {
            get { return new EdgeLoops(); }
        }

        public Point PointOnFace
        {
            get { throw new InvalidOperationException("The stand-in knows a face by its number only: it has no points."); }
        }

        /// <summary>A number that tells the face apart from the others of its part.</summary>
        public int TransientKey
        {
            get { return Index; }
        }

        /// <summary>The feature that made the face: unknown (null).</summary>
        public PartFeature CreatedByFeature
        {
            get { return null; }
        }

        /// <summary>The threads on the face: none.</summary>
        public ObjectsEnumerator ThreadInfos
        {
            get { return new ObjectsEnumerator(new object[0]); }
        }
    }

    /// <summary>Evaluates a face: the stand-in has no surface, so its area is 0 and it has no points.</summary>
    public partial class SurfaceEvaluator
    {
        internal SurfaceEvaluator()
        {
        }

        public double Area
        {
            get { return 0; }
        }

        public void GetPointAtParam(ref double[] Params, ref double[] Points)
        {
            throw new InvalidOperationException("The stand-in has no face geometry.");
        }

        public void GetNormal(ref double[] Params, ref double[] Normals)
        {
            throw new InvalidOperationException("The stand-in has no face geometry.");
        }
    }

    /// <summary>A face's edge loops, 1-based (none).</summary>
    public partial class EdgeLoops : IEnumerable
    {
        internal EdgeLoops()
        {
        }

        public int Count
        {
            get { return 0; }
        }

        public IEnumerator GetEnumerator()
        {
            return new object[0].GetEnumerator();
        }
    }

    /// <summary>A cylindrical surface (the stand-in makes those of bends only).</summary>
    public partial class Cylinder
    {
        internal Cylinder(Point basePoint, UnitVector axis, double radius)
        {
            BasePoint = basePoint;
            AxisVector = axis;
            Radius = radius;
        }

        public Point BasePoint { get; }
        public UnitVector AxisVector { get; }
        public double Radius { get; }
    }

    /// <summary>A conical surface (the stand-in makes none).</summary>
    public partial class Cone
    {
        internal Cone(Point basePoint, UnitVector axis)
        {
            BasePoint = basePoint;
            AxisVector = axis;
        }

        public Point BasePoint { get; }
        public UnitVector AxisVector { get; }
    }

    /// <summary>A toroidal surface (the stand-in makes none).</summary>
    public partial class Torus
    {
        internal Torus(Point center, UnitVector axis, double minorRadius)
        {
            CenterPoint = center;
            AxisVector = axis;
            MinorRadius = minorRadius;
        }

        public Point CenterPoint { get; }
        public UnitVector AxisVector { get; }
        public double MinorRadius { get; }
    }

    public partial class ComponentDefinition
    {
        private BOMStructureEnum _bom = BOMStructureEnum.kNormalBOMStructure;

        /// <summary>The edges the file lists (curve.&lt;id&gt;=), in cm: what drawing views draw.</summary>
        internal List<ModelCurve> Curves { get; } = new List<ModelCurve>();

        /// <summary>What kind of definition this is.</summary>
        public ObjectTypeEnum Type
        {
            get
            {
                return this is SheetMetalComponentDefinition ? ObjectTypeEnum.kSheetMetalComponentDefinitionObject
                    : this is WeldmentComponentDefinition ? ObjectTypeEnum.kWeldmentComponentDefinitionObject
                    : this is AssemblyComponentDefinition ? ObjectTypeEnum.kAssemblyComponentDefinitionObject
                    : ObjectTypeEnum.kPartComponentDefinitionObject;
            }
        }

        /// <summary>How the document counts in a BOM it is placed in (bom= in its file; normal by default).</summary>
        public BOMStructureEnum BOMStructure
        {
            get { return _bom; }
            set
            {
                _bom = value;
                OwnerDocument.MarkDirty();
            }
        }

        internal void LoadBom(BOMStructureEnum bom)
        {
            _bom = bom;
        }
    }

    /// <summary>The kinds of feature the stand-in tells apart, by the kind the file gives or the feature's name.</summary>
    internal static partial class FeatureKinds
    {
        internal static readonly string[] Known =
        {
            "hole", "thread", "base", "face", "flange", "contourflange", "loftedflange", "contourroll", "hem", "fold", "punch", "emboss", "extrude"
        };

        /// <summary>"Contour Flange2" is a contourflange, "Hole1" a hole, "PunchTool1" a punch; an unknown name is an extrude.</summary>
        internal static string FromName(string name)
        {
            string word = new string((name ?? string.Empty).Where(char.IsLetter).ToArray()).ToLowerInvariant();
            if (word == "punchtool" || word == "punchtools")
            {
                return "punch";
            }
            if (word == "nonparametricbase" || word == "basefeature")
            {
                return "base";
            }
            return Array.IndexOf(Known, word) >= 0 ? word : "extrude";
        }

        internal static ObjectTypeEnum TypeOf(string kind)
        {
            switch (kind)
            {
                case "hole": return ObjectTypeEnum.kHoleFeatureObject;
                case "thread": return ObjectTypeEnum.kThreadFeatureObject;
                case "base": return ObjectTypeEnum.kBaseFeatureObject;
                case "face": return ObjectTypeEnum.kFaceFeatureObject;
                case "flange": return ObjectTypeEnum.kFlangeFeatureObject;
                case "contourflange": return ObjectTypeEnum.kContourFlangeFeatureObject;
                case "loftedflange": return ObjectTypeEnum.kLoftedFlangeFeatureObject;
                case "contourroll": return ObjectTypeEnum.kContourRollFeatureObject;
                case "hem": return ObjectTypeEnum.kHemFeatureObject;
                case "fold": return ObjectTypeEnum.kFoldFeatureObject;
                case "punch": return ObjectTypeEnum.kPunchToolFeatureObject;
                case "emboss": return ObjectTypeEnum.kEmbossFeatureObject;
                default: return ObjectTypeEnum.kExtrudeFeatureObject;
            }
        }

        /// <summary>
        /// A feature from its file value: &lt;name&gt;[|&lt;kind&gt;[|&lt;thread designation&gt;]]; a hole is a
        /// HoleFeature, a thread a ThreadFeature.
        /// </summary>
        internal static PartFeature Make(PartFeatures owner, string id, string value)
        {
            string[] parts = value.Split('|');
            string name = parts[0].Trim();
            string kind = parts.Length > 1 && parts[1].Trim().Length > 0 ? FromName(parts[1].Trim()) : FromName(name);
            string extra = parts.Length > 2 ? parts[2].Trim() : string.Empty;
            PartFeature feature = kind == "hole" ? new HoleFeature(owner, id, name)
                : kind == "thread" ? new ThreadFeature(owner, id, name, extra)
                : new PartFeature(owner, id, name);
            feature.Kind = kind;
            feature.Text = value.Trim();
            return feature;
        }
    }

    public partial class PartFeature
    {
        /// <summary>The value as the file wrote it (written back unchanged).</summary>
        internal string Text { get; set; }

        /// <summary>The feature's kind (FeatureKinds.Known).</summary>
        internal string Kind { get; set; }

        public ObjectTypeEnum Type
        {
            get { return FeatureKinds.TypeOf(Kind); }
        }

        /// <summary>Whether the feature is suppressed: never, in the stand-in.</summary>
        public bool Suppressed
        {
            get { return false; }
        }
    }

    /// <summary>A hole feature: drilled, not tapped; its diameter parameter is unknown to the stand-in (null).</summary>
    public partial class HoleFeature : PartFeature
    {
        internal HoleFeature(PartFeatures owner, string id, string name) : base(owner, id, name)
        {
        }

        public Parameter HoleDiameter
        {
            get { return null; }
        }

        public HoleTypeEnum HoleType
        {
            get { return HoleTypeEnum.kDrilledHole; }
        }

        public bool Tapped
        {
            get { return false; }
        }
    }

    /// <summary>A thread feature: external, right-handed, full depth, with the designation the file gives.</summary>
    public partial class ThreadFeature : PartFeature
    {
        internal ThreadFeature(PartFeatures owner, string id, string name, string designation) : base(owner, id, name)
        {
            ThreadInfo = new ThreadInfo(designation);
        }

        public ThreadInfo ThreadInfo { get; }

        /// <summary>The threaded faces: none known.</summary>
        public Faces ThreadedFace
        {
            get { return new Faces(new List<Face>()); }
        }

        public bool FullDepth
        {
            get { return true; }
        }

        /// <summary>The thread's depth parameter: none (the thread runs full depth).</summary>
        public Parameter ThreadDepth
        {
            get { return null; }
        }
    }

    public partial class ThreadInfo
    {
        internal ThreadInfo(string designation)
        {
            ThreadDesignation = designation ?? string.Empty;
        }

        public string ThreadDesignation { get; }

        public string CustomThreadDesignation
        {
            get { return string.Empty; }
        }

        public bool Internal
        {
            get { return false; }
        }

        public bool RightHanded
        {
            get { return true; }
        }
    }

    /// <summary>The features of one kind, 1-based.</summary>
    public partial class PartFeatureList : IEnumerable
    {
        private readonly List<PartFeature> _features;

        internal PartFeatureList(IEnumerable<PartFeature> features)
        {
            _features = features.ToList();
        }

        public int Count
        {
            get { return _features.Count; }
        }

        public PartFeature this[int index]
        {
            get { return Lists.Item(_features, index, "feature"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _features.GetEnumerator();
        }
    }

    public partial class PartFeatures
    {
        internal PartFeatureList OfKind(string kind)
        {
            return new PartFeatureList(Items.Where(f => f.Kind == kind));
        }

        public PartFeatureList HoleFeatures
        {
            get { return OfKind("hole"); }
        }

        public PartFeatureList ThreadFeatures
        {
            get { return OfKind("thread"); }
        }

        /// <summary>Imported solids (features of kind base).</summary>
        public PartFeatureList NonParametricBaseFeatures
        {
            get { return OfKind("base"); }
        }
    }

    /// <summary>A sheet metal part's features, by kind.</summary>
    public partial class SheetMetalFeatures : PartFeatures
    {
        internal SheetMetalFeatures(ComponentDefinition definition) : base(definition)
        {
        }

        public PartFeatureList FaceFeatures
        {
            get { return OfKind("face"); }
        }

        public PartFeatureList ContourFlangeFeatures
        {
            get { return OfKind("contourflange"); }
        }

        public PartFeatureList FlangeFeatures
        {
            get { return OfKind("flange"); }
        }

        public PartFeatureList LoftedFlangeFeatures
        {
            get { return OfKind("loftedflange"); }
        }

        public PartFeatureList ContourRollFeatures
        {
            get { return OfKind("contourroll"); }
        }

        public PartFeatureList HemFeatures
        {
            get { return OfKind("hem"); }
        }

        public PartFeatureList FoldFeatures
        {
            get { return OfKind("fold"); }
        }

        public PartFeatureList PunchToolFeatures
        {
            get { return OfKind("punch"); }
        }
    }

    public partial class SheetMetalComponentDefinition
    {
        /// <summary>
        /// The part's bends: one per bend line of its flat pattern (flat.curve.&lt;id&gt;=... | bendup or benddown), the
        /// n-th bent along the n-th axis that the model's arcs marked bendup or benddown turn about (curve.&lt;id&gt;=arc).
        /// </summary>
        public Bends Bends
        {
            get
            {
                var bends = new List<Bend>();
                if (Flat != null)
                {
                    List<List<ModelCurve>> arcs = BendArcs();
                    int faces = OwnSolid == null ? 0 : OwnSolid.Faces;
                    foreach (ModelCurve curve in Flat.Curves)
                    {
                        if (curve.Edge == DrawingEdgeTypeEnum.kBendUpEdge || curve.Edge == DrawingEdgeTypeEnum.kBendDownEdge)
                        {
                            // Its faces are numbered after the part's own.
                            bends.Add(new Bend(curve, bends.Count < arcs.Count ? arcs[bends.Count] : new List<ModelCurve>(),
                                this, faces + 2 * bends.Count + 1));
                        }
                    }
                }
                return new Bends(bends);
            }
        }

        /// <summary>The model's arcs marked bendup or benddown, grouped by the axis they turn about, in the file's order.</summary>
        private List<List<ModelCurve>> BendArcs()
        {
            var groups = new List<List<ModelCurve>>();
            foreach (ModelCurve curve in Curves)
            {
                if (curve.Kind != ModelCurveKind.Arc
                    || curve.Edge != DrawingEdgeTypeEnum.kBendUpEdge && curve.Edge != DrawingEdgeTypeEnum.kBendDownEdge)
                {
                    continue;
                }
                List<ModelCurve> group = groups.Find(g => Math.Abs(Math.Abs(Vec.Dot(g[0].Normal, curve.Normal)) - 1) < 1e-9
                                                          && Vec.Length(Vec.Cross(Vec.Sub(curve.A, g[0].A), g[0].Normal)) < 1e-6);
                if (group == null)
                {
                    group = new List<ModelCurve>();
                    groups.Add(group);
                }
                group.Add(curve);
            }
            return groups;
        }
    }

    /// <summary>A sheet metal part's bends, 1-based.</summary>
    public partial class Bends : IEnumerable
    {
        private readonly List<Bend> _bends;

        internal Bends(List<Bend> bends)
        {
            _bends = bends;
        }

        public int Count
        {
            get { return _bends.Count; }
        }

        public Bend this[int index]
        {
            get { return Lists.Item(_bends, index, "bend"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _bends.GetEnumerator();
        }
    }

    /// <summary>
    /// A bend: a bend line of the flat pattern and the model's arcs it is bent along. Its faces are two cylinders about
    /// the arcs' axis, the inner as large as the smallest arc, the outer a sheet thickness larger; the front face is the
    /// inner one of a bend up, the outer one of a bend down. Without arcs its faces are unknown (none).
    /// </summary>
    public partial class Bend
    {
        private readonly List<ModelCurve> _arcs;
        private readonly Face _inner;
        private readonly Face _outer;

        internal Bend(ModelCurve line, List<ModelCurve> arcs, SheetMetalComponentDefinition definition, int key)
        {
            Line = line;
            _arcs = arcs;
            if (arcs.Count > 0)
            {
                double thickness = 0;
                try
                {
                    thickness = definition.Thickness.ModelValue;
                }
                catch (Exception)
                {
                    // A thickness that does not evaluate leaves the outer face on the inner one.
                }
                double radius = arcs.Min(a => a.Radius);
                var centre = new Point(arcs[0].A[0], arcs[0].A[1], arcs[0].A[2]);
                var axis = new UnitVector(arcs[0].Normal[0], arcs[0].Normal[1], arcs[0].Normal[2]);
                _inner = new Face(definition, key) { Surface = new Cylinder(centre, axis, radius) };
                _outer = new Face(definition, key + 1) { Surface = new Cylinder(centre, axis, radius + thickness) };
            }
        }

        internal ModelCurve Line { get; }

        public Faces FrontFaces
        {
            get { return Side(Line.Edge == DrawingEdgeTypeEnum.kBendUpEdge ? _inner : _outer); }
        }

        public Faces BackFaces
        {
            get { return Side(Line.Edge == DrawingEdgeTypeEnum.kBendUpEdge ? _outer : _inner); }
        }

        private static Faces Side(Face face)
        {
            return new Faces(face == null ? new List<Face>() : new List<Face> { face });
        }

        /// <summary>The face of the bend an edge bounds: the cylinder nearest the radius of one of its arcs; null for another edge.</summary>
        internal Face FaceAt(ModelCurve edge)
        {
            if (!_arcs.Contains(edge))
            {
                return null;
            }
            return Math.Abs(edge.Radius - _inner.Surface.Radius) <= Math.Abs(edge.Radius - _outer.Surface.Radius) ? _inner : _outer;
        }
    }

    public partial class FlatPattern
    {
        /// <summary>The flat pattern's edges the file lists (flat.curve.&lt;id&gt;=), in cm.</summary>
        internal List<ModelCurve> Curves { get; set; } = new List<ModelCurve>();
    }

    /// <summary>Named attribute sets on an object (the stand-in keeps their names only).</summary>
    public partial class AttributeSets : OneBasedList<AttributeSet>
    {
        private readonly Action _changed;

        internal AttributeSets(Action changed)
        {
            _changed = changed;
        }

        public bool get_NameIsUsed(string AttributeSetName)
        {
            return Items.Exists(a => string.Equals(a.Name, AttributeSetName, StringComparison.Ordinal));
        }

        public AttributeSet Add(string AttributeSetName, bool CopyWithOwner = false)
        {
            if (string.IsNullOrWhiteSpace(AttributeSetName) || AttributeSetName.Contains(","))
            {
                throw new ArgumentException("An attribute set needs a name without a comma.", "AttributeSetName");
            }
            if (get_NameIsUsed(AttributeSetName))
            {
                throw new ArgumentException("An attribute set named '" + AttributeSetName + "' is there already.", "AttributeSetName");
            }
            var set = new AttributeSet(AttributeSetName);
            Items.Add(set);
            _changed();
            return set;
        }
    }

    public partial class AttributeSet
    {
        internal AttributeSet(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public partial class Application
    {
        private TransactionManager _transactions;

        public TransactionManager TransactionManager
        {
            get { return _transactions ?? (_transactions = new TransactionManager()); }
        }
    }

    /// <summary>Groups changes into undo steps; the stand-in keeps no undo history, it records the steps only.</summary>
    public partial class TransactionManager
    {
        internal TransactionManager()
        {
        }

        public Transaction StartTransaction(object Document, string DisplayName)
        {
            if (Document == null)
            {
                throw new ArgumentNullException("Document");
            }
            return new Transaction(DisplayName);
        }
    }

    public partial class Transaction
    {
        internal Transaction(string name)
        {
            DisplayName = name;
        }

        internal string DisplayName { get; }

        public void End()
        {
        }

        /// <summary>Ends the step; the stand-in keeps no undo, so the changes made in it stay.</summary>
        public void Abort()
        {
        }
    }
}

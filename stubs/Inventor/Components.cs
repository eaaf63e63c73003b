// Stand-in for Autodesk Inventor's API: component definitions (part, sheet metal, assembly, weldment), their
// features and sketches, and an assembly's occurrences. Numbers (range box, volume, mass ...) come from the
// document file; nothing is modelled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    /// <summary>The model content of a part or an assembly.</summary>
    public abstract partial class ComponentDefinition
    {
        internal ComponentDefinition(Document document)
        {
            Document = document;
            OwnerDocument = document;
            Parameters = new Parameters(this);
            WorkPlanes = new WorkPlanes(this);
            WorkAxes = new WorkAxes(this);
            Features = this is SheetMetalComponentDefinition ? new SheetMetalFeatures(this) : new PartFeatures(this);
        }

        /// <summary>The document that holds this definition.</summary>
        public object Document { get; }

        internal _Document OwnerDocument { get; }

        public Parameters Parameters { get; }

        /// <summary>The origin planes (YZ, XZ, XY) and the work planes the file lists.</summary>
        public WorkPlanes WorkPlanes { get; }

        /// <summary>The origin axes (X, Y, Z) and the work axes the file lists.</summary>
        public WorkAxes WorkAxes { get; }

        /// <summary>The features the file lists (feature.&lt;id&gt;); a sheet metal part's are SheetMetalFeatures.</summary>
        public PartFeatures Features { get; }

        /// <summary>The box around the model, in cm.</summary>
        public abstract Box RangeBox { get; }

        /// <summary>Mass (kg), volume (cm³), area (cm²) and centre of mass, as the file gives them.</summary>
        public abstract MassProperties MassProperties { get; }

        /// <summary>The definition of a document (null for a drawing or no document).</summary>
        internal static ComponentDefinition Of(Document document)
        {
            var part = document as PartDocument;
            if (part != null)
            {
                return part.ComponentDefinition;
            }
            var assembly = document as AssemblyDocument;
            return assembly == null ? null : assembly.ComponentDefinition;
        }
    }

    public partial class PartComponentDefinition : ComponentDefinition
    {
        internal PartComponentDefinition(PartDocument document) : base(document)
        {
            Sketches = new PlanarSketches(this);
            Sketches3D = new Sketches3D(this);
            SketchBlockDefinitions = new SketchBlockDefinitions(this);
            ReferenceComponents = new ReferenceComponents(this);
        }

        /// <summary>The part's own solid (range, volume, faces ... from the file); null when it has none.</summary>
        internal SolidData OwnSolid { get; set; }

        /// <summary>The material= key; when missing, the Material iProperty names it.</summary>
        internal string MaterialName { get; set; }

        /// <summary>The material.density= key, g/cm³.</summary>
        internal double? MaterialDensity { get; set; }

        public PlanarSketches Sketches { get; }

        public Sketches3D Sketches3D { get; }

        public SketchBlockDefinitions SketchBlockDefinitions { get; }

        /// <summary>Derived parts and assemblies brought into this part.</summary>
        public ReferenceComponents ReferenceComponents { get; }

        /// <summary>True for a Content Center part (contentmember=true in the file).</summary>
        public bool IsContentMember { get; internal set; }

        /// <summary>The part's solids: its own and those its derived components bring in.</summary>
        public SurfaceBodies SurfaceBodies
        {
            get
            {
                var bodies = new List<SurfaceBody>();
                foreach (SolidData solid in Solids())
                {
                    for (int i = 0; i < Math.Max(1, solid.Bodies); i++)
                    {
                        bodies.Add(new SurfaceBody(this, solid, i == 0));
                    }
                }
                return new SurfaceBodies(bodies);
            }
        }

        public override Box RangeBox
        {
            get
            {
                Box box = null;
                foreach (SolidData solid in Solids())
                {
                    if (solid.Min != null)
                    {
                        box = box == null ? new Box(solid.Min, solid.Max) : box.Union(solid.Min, solid.Max);
                    }
                }
                return box ?? new Box(new double[3], new double[3]);
            }
        }

        /// <summary>The smallest box around the part; the stand-in gives the range box's sides.</summary>
        public OrientedBox OrientedMinimumRangeBox
        {
            get
            {
                Box box = RangeBox;
                return new OrientedBox(box);
            }
        }

        /// <summary>The part's material; null when none is named.</summary>
        public Material Material
        {
            get
            {
                string name = MaterialName;
                if (string.IsNullOrWhiteSpace(name))
                {
                    PropertySet tracking = OwnerDocument.PropertySets.Find("Design Tracking Properties");
                    object value = tracking == null ? null : tracking["Material"].Value;
                    name = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (string.IsNullOrWhiteSpace(name))
                {
                    return null;
                }
                return new Material(name.Trim(), MaterialDensity ?? Material.KnownDensity(name));
            }
        }

        public override MassProperties MassProperties
        {
            get
            {
                Material material = Material;
                double density = material == null ? 0 : material.DensityGramsPerCm3;
                double mass = 0, volume = 0, area = 0;
                double[] moment = new double[3];
                foreach (SolidData solid in Solids())
                {
                    double solidMass = solid.MassKg ?? solid.VolumeCm3 * density / 1000.0;
                    mass += solidMass;
                    volume += solid.VolumeCm3;
                    area += solid.AreaCm2;
                    double[] centre = solid.CentreOfMass();
                    for (int i = 0; i < 3; i++)
                    {
                        moment[i] += centre[i] * (solidMass > 0 ? solidMass : solid.VolumeCm3);
                    }
                }
                double weight = mass > 0 ? mass : volume;
                double[] centreOfMass = weight > 0
                    ? new[] { moment[0] / weight, moment[1] / weight, moment[2] / weight }
                    : new double[3];
                return new MassProperties(mass, volume, area, centreOfMass);
            }
        }

        internal List<SolidData> Solids()
        {
            var solids = new List<SolidData>();
            if (OwnSolid != null)
            {
                solids.Add(OwnSolid);
            }
            solids.AddRange(ReferenceComponents.DerivedSolids());
            return solids;
        }
    }

    public partial class AssemblyComponentDefinition : ComponentDefinition
    {
        // How deep a sum over sub-assemblies has gone: a file that places itself (through others) stops there.
        [ThreadStatic] private static int _depth;

        internal AssemblyComponentDefinition(AssemblyDocument document) : base(document)
        {
            Occurrences = new ComponentOccurrences(this);
            Constraints = new AssemblyConstraints(this);
            RepresentationsManager = new RepresentationsManager(this);
        }

        public ComponentOccurrences Occurrences { get; }

        public AssemblyConstraints Constraints { get; }

        public RepresentationsManager RepresentationsManager { get; }

        /// <summary>Overlaps the file lists: interference.&lt;id&gt;=&lt;occurrence&gt;|&lt;occurrence&gt;|&lt;volume mm³&gt;.</summary>
        internal List<InterferenceEntry> Interferences { get; } = new List<InterferenceEntry>();

        /// <summary>The union of the visible, unsuppressed occurrences' boxes, in assembly space.</summary>
        public override Box RangeBox
        {
            get
            {
                Box box = null;
                if (_depth > 32)
                {
                    return new Box(new double[3], new double[3]);
                }
                _depth++;
                try
                {
                    foreach (ComponentOccurrence occurrence in Occurrences.Natives)
                    {
                        box = Enclose(box, occurrence);
                    }
                }
                finally
                {
                    _depth--;
                }
                return box ?? new Box(new double[3], new double[3]);
            }
        }

        /// <summary>
        /// The box grown by a visible, unsuppressed occurrence; a sub-assembly's by its occurrences in this placement
        /// (their visibility is the placement's own), each where the placement puts it.
        /// </summary>
        private static Box Enclose(Box box, ComponentOccurrence occurrence)
        {
            if (occurrence.Suppressed || !occurrence.Visible || occurrence.Definition == null)
            {
                return box;
            }
            if (!(occurrence.Definition is AssemblyComponentDefinition) || _depth > 32)
            {
                Box placed = occurrence.Definition.RangeBox.Transformed(occurrence.Transformation);
                return box == null ? placed : box.Union(placed.Min, placed.Max);
            }
            _depth++;
            try
            {
                foreach (ComponentOccurrence sub in occurrence.SubOccurrences)
                {
                    box = Enclose(box, sub);
                }
            }
            finally
            {
                _depth--;
            }
            return box;
        }

        /// <summary>The sum over the unsuppressed occurrences (reference components left out).</summary>
        public override MassProperties MassProperties
        {
            get
            {
                double mass = 0, volume = 0, area = 0;
                double[] moment = new double[3];
                var counted = new List<ComponentOccurrence>();
                if (_depth <= 32)
                {
                    counted = Occurrences.Natives.FindAll(o => !o.Suppressed
                        && o.BOMStructure != BOMStructureEnum.kReferenceBOMStructure && o.Definition != null);
                }
                _depth++;
                var masses = new List<MassProperties>();
                try
                {
                    foreach (ComponentOccurrence occurrence in counted)
                    {
                        masses.Add(occurrence.Definition.MassProperties);
                    }
                }
                finally
                {
                    _depth--;
                }
                for (int i = 0; i < counted.Count; i++)
                {
                    ComponentOccurrence occurrence = counted[i];
                    MassProperties own = masses[i];
                    Point centre = own.CenterOfMass;
                    centre.TransformBy(occurrence.Transformation);
                    mass += own.Mass;
                    volume += own.Volume;
                    area += own.Area;
                    double weight = own.Mass > 0 ? own.Mass : own.Volume;
                    moment[0] += centre.X * weight;
                    moment[1] += centre.Y * weight;
                    moment[2] += centre.Z * weight;
                }
                double total = mass > 0 ? mass : volume;
                double[] centreOfMass = total > 0
                    ? new[] { moment[0] / total, moment[1] / total, moment[2] / total }
                    : new double[3];
                return new MassProperties(mass, volume, area, centreOfMass);
            }
        }

        /// <summary>The overlaps the file lists between occurrences of the set (all of them among the set when no second set).</summary>
        public InterferenceResults AnalyzeInterference(ObjectCollection Set1, object Set2 = null)
        {
            if (Set1 == null)
            {
                throw new ArgumentNullException("Set1");
            }
            var second = Set2 as ObjectCollection;
            var all = new List<ComponentOccurrence>(Occurrences.Walk());
            var results = new List<InterferenceResult>();
            foreach (InterferenceEntry entry in Interferences)
            {
                ComponentOccurrence one = all.Find(o => o.PathName == entry.One || o.Name == entry.One);
                ComponentOccurrence two = all.Find(o => o.PathName == entry.Two || o.Name == entry.Two);
                if (one == null || two == null)
                {
                    continue;
                }
                bool wanted = second == null
                    ? Set1.Contains(one) && Set1.Contains(two)
                    : (Set1.Contains(one) && second.Contains(two)) || (Set1.Contains(two) && second.Contains(one));
                if (wanted)
                {
                    results.Add(new InterferenceResult(one, two, entry.VolumeCm3));
                }
            }
            return new InterferenceResults(results);
        }
    }

    /// <summary>An assembly made as a weldment (kind=weldment in the file).</summary>
    public partial class WeldmentComponentDefinition : AssemblyComponentDefinition
    {
        internal WeldmentComponentDefinition(AssemblyDocument document) : base(document) { }
    }

    /// <summary>The features of a part or an assembly, 1-based.</summary>
    public partial class PartFeatures : OneBasedList<PartFeature>
    {
        private readonly ComponentDefinition _definition;

        internal PartFeatures(ComponentDefinition definition)
        {
            _definition = definition;
        }

        /// <summary>
        /// Only a 1-based number is accepted here, whereas Inventor's PartFeatures.Item also takes
        /// a feature name.
        /// </summary>
        public PartFeature this[int index]
        {
            get { return Lists.Item(Items, index, "feature"); }
        }

        /// <summary>Deleting the last feature of a part leaves it without a solid of its own.</summary>
        internal void Remove(PartFeature feature)
        {
            Items.Remove(feature);
            var part = _definition as PartComponentDefinition;
            if (part != null && Items.Count == 0)
            {
                part.OwnSolid = null;
            }
            _definition.OwnerDocument.MarkDirty();
        }
    }

    /// <summary>One feature (feature.&lt;id&gt;=&lt;name&gt;[|&lt;kind&gt;[|&lt;thread designation&gt;]]).</summary>
    public partial class PartFeature
    {
        private readonly PartFeatures _owner;

        internal PartFeature(PartFeatures owner, string id, string name)
        {
            _owner = owner;
            Id = id;
            Name = name;
            Text = name;
            Kind = FeatureKinds.FromName(name);
        }

        internal string Id { get; }

        public string Name { get; }

        public void Delete(bool RetainConsumedSketches = false, bool RetainDependentFeaturesAndSketches = false,
            bool RetainDependentWorkFeatures = false)
        {
            // All three Retain arguments are ignored and only this feature is removed. In
            // Inventor, deleting a feature also deletes its consumed sketches, dependent features
            // and dependent work features unless the matching Retain flag is true.
            _owner.Remove(this);
        }
    }

    /// <summary>What a part's 2D and 3D sketches share: the part they belong to, and deleting one.</summary>
    public abstract partial class PartSketches<T> : OneBasedList<T> where T : PartSketch<T>
    {
        private readonly PartComponentDefinition _definition;

        internal PartSketches(PartComponentDefinition definition)
        {
            _definition = definition;
        }

        internal void Remove(T sketch)
        {
            Items.Remove(sketch);
            _definition.OwnerDocument.MarkDirty();
        }
    }

    /// <summary>A named sketch of a part, 2D or 3D.</summary>
    public abstract partial class PartSketch<T> where T : PartSketch<T>
    {
        private readonly PartSketches<T> _owner;

        internal PartSketch(PartSketches<T> owner, string id, string name)
        {
            _owner = owner;
            Id = id;
            Name = name;
        }

        internal string Id { get; }

        public string Name { get; }

        public void Delete()
        {
            _owner.Remove((T)this);
        }
    }

    /// <summary>The 2D sketches of a part (sketch.&lt;id&gt;=&lt;name&gt;), 1-based.</summary>
    public partial class PlanarSketches : PartSketches<PlanarSketch>
    {
        internal PlanarSketches(PartComponentDefinition definition) : base(definition)
        {
        }

        /// <summary>
        /// Only a 1-based number is accepted here, whereas Inventor's sketch collection Item also
        /// takes a sketch name such as the one shown in the browser.
        /// </summary>
        public PlanarSketch this[int index]
        {
            get { return Lists.Item(Items, index, "sketch"); }
        }
    }

    public partial class PlanarSketch : PartSketch<PlanarSketch>
    {
        internal PlanarSketch(PlanarSketches owner, string id, string name) : base(owner, id, name)
        {
        }
    }

    /// <summary>The 3D sketches of a part (sketch3d.&lt;id&gt;=&lt;name&gt;), 1-based.</summary>
    public partial class Sketches3D : PartSketches<Sketch3D>
    {
        internal Sketches3D(PartComponentDefinition definition) : base(definition)
        {
        }

        public Sketch3D this[int index]
        {
            get { return Lists.Item(Items, index, "3D sketch"); }
        }
    }

    public partial class Sketch3D : PartSketch<Sketch3D>
    {
        internal Sketch3D(Sketches3D owner, string id, string name) : base(owner, id, name)
        {
        }
    }

    public enum BOMStructureEnum
    {
        kDefaultBOMStructure,
        kNormalBOMStructure,
        kPhantomBOMStructure,
        kReferenceBOMStructure,
        kPurchasedBOMStructure,
        kInseparableBOMStructure
    }

    /// <summary>The occurrences placed in an assembly, 1-based.</summary>
    public partial class ComponentOccurrences : OneBasedList<ComponentOccurrence>
    {
        private readonly AssemblyComponentDefinition _definition;

        internal ComponentOccurrences(AssemblyComponentDefinition definition)
        {
            _definition = definition;
        }

        public ComponentOccurrence this[int index]
        {
            get { return Lists.Item(Items, index, "occurrence"); }
        }

        /// <summary>Every part occurrence, through every sub-assembly (those deeper down as proxies).</summary>
        public ComponentOccurrencesEnumerator AllLeafOccurrences
        {
            get
            {
                var leaves = new List<ComponentOccurrence>();
                foreach (ComponentOccurrence occurrence in Walk())
                {
                    if (occurrence.DefinitionDocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
                    {
                        leaves.Add(occurrence);
                    }
                }
                return new ComponentOccurrencesEnumerator(leaves);
            }
        }

        /// <summary>The occurrences, at any depth, that place a document: AllReferencedOccurrences[document].</summary>
        public ReferencedOccurrences AllReferencedOccurrences
        {
            get { return new ReferencedOccurrences(this); }
        }

        /// <summary>Places a document at the position; the document is opened invisibly when it is not open.</summary>
        public ComponentOccurrence Add(string FullDocumentName, Matrix Position)
        {
            if (string.IsNullOrWhiteSpace(FullDocumentName))
            {
                throw new ArgumentException("No file name given.", "FullDocumentName");
            }
            string path = System.IO.Path.GetFullPath(FullDocumentName);
            _Document owner = _definition.OwnerDocument;
            if (string.Equals(path, owner.FullFileName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("An assembly cannot be placed in itself.", "FullDocumentName");
            }
            if (owner.Application.Documents.Find(path) == null && !System.IO.File.Exists(path))
            {
                throw new System.IO.FileNotFoundException("The document does not exist: " + path, path);
            }
            var link = new FileLink(owner, null, path);
            link.Resolve();
            if (link.Target == null)
            {
                throw new ArgumentException("Not a part or an assembly, or one that places this assembly: " + path, "FullDocumentName");
            }
            if (link.Target is DrawingDocument)
            {
                throw new ArgumentException("A drawing cannot be placed in an assembly.", "FullDocumentName");
            }
            var occurrence = new ComponentOccurrence(_definition, NewId(), link,
                NewName(System.IO.Path.GetFileNameWithoutExtension(path)));
            if (Position != null)
            {
                occurrence.SetTransform(Position.Clone());
            }
            Items.Add(occurrence);
            owner.MarkDirty();
            return occurrence;
        }

        /// <summary>The occurrences placed directly in this assembly (none of them proxies).</summary>
        internal List<ComponentOccurrence> Natives
        {
            get { return Items; }
        }

        internal void Load(ComponentOccurrence occurrence)
        {
            Items.Add(occurrence);
        }

        /// <summary>Every occurrence at any depth, parents before their children.</summary>
        internal IEnumerable<ComponentOccurrence> Walk()
        {
            foreach (ComponentOccurrence occurrence in new List<ComponentOccurrence>(Items))
            {
                foreach (ComponentOccurrence inner in WalkFrom(occurrence))
                {
                    yield return inner;
                }
            }
        }

        private static IEnumerable<ComponentOccurrence> WalkFrom(ComponentOccurrence occurrence, int depth = 0)
        {
            yield return occurrence;
            if (depth > 32)
            {
                yield break;   // a file that places itself, through others
            }
            foreach (ComponentOccurrence sub in occurrence.SubOccurrences)
            {
                foreach (ComponentOccurrence inner in WalkFrom(sub, depth + 1))
                {
                    yield return inner;
                }
            }
        }

        internal string NewId()
        {
            int next = Items.Count + 1;
            foreach (ComponentOccurrence occurrence in Items)
            {
                int number;
                if (int.TryParse(occurrence.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= next)
                {
                    next = number + 1;
                }
            }
            return next.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>"stem:n" with the next free n.</summary>
        internal string NewName(string stem)
        {
            int next = 1;
            foreach (ComponentOccurrence occurrence in Items)
            {
                string name = occurrence.Name ?? string.Empty;
                int colon = name.LastIndexOf(':');
                int number;
                if (colon > 0 && string.Equals(name.Substring(0, colon), stem, StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(name.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
                    && number >= next)
                {
                    next = number + 1;
                }
            }
            return stem + ":" + next.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>AllReferencedOccurrences[document]: the occurrences that place it, at any depth.</summary>
    public partial class ReferencedOccurrences
    {
        private readonly ComponentOccurrences _occurrences;

        internal ReferencedOccurrences(ComponentOccurrences occurrences)
        {
            _occurrences = occurrences;
        }

        public ComponentOccurrencesEnumerator this[object DocumentOrDefinition]
        {
            get
            {
                var definition = DocumentOrDefinition as ComponentDefinition;
                object document = definition != null ? definition.Document : DocumentOrDefinition;
                var found = new List<ComponentOccurrence>();
                foreach (ComponentOccurrence occurrence in _occurrences.Walk())
                {
                    if (document != null && ReferenceEquals(occurrence.Link.Target, document))
                    {
                        found.Add(occurrence);
                    }
                }
                return new ComponentOccurrencesEnumerator(found);
            }
        }
    }

    /// <summary>A list of occurrences, 1-based.</summary>
    public partial class ComponentOccurrencesEnumerator : IEnumerable
    {
        private readonly List<ComponentOccurrence> _items;

        internal ComponentOccurrencesEnumerator(List<ComponentOccurrence> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ComponentOccurrence this[int index]
        {
            get { return Lists.Item(_items, index, "occurrence"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>One placed component of an assembly: its name, the document it places, its position and flags.</summary>
    public partial class ComponentOccurrence
    {
        private readonly Dictionary<ComponentOccurrence, ComponentOccurrenceProxy> _proxies =
            new Dictionary<ComponentOccurrence, ComponentOccurrenceProxy>();
        private string _name;
        private bool _visible = true;
        private bool _suppressed;
        private bool _grounded;
        private BOMStructureEnum _bom = BOMStructureEnum.kDefaultBOMStructure;
        private Matrix _transform = new Matrix();

        internal ComponentOccurrence(AssemblyComponentDefinition owner, string id, FileLink link, string name)
        {
            Owner = owner;
            Id = id;
            Link = link;
            _name = name;
        }

        /// <summary>The assembly the occurrence is placed in.</summary>
        internal AssemblyComponentDefinition Owner { get; }

        /// <summary>The occurrence's id in the file (occ.&lt;id&gt;.*).</summary>
        internal string Id { get; }

        /// <summary>The reference to the placed document.</summary>
        internal FileLink Link { get; }

        /// <summary>The occ.&lt;id&gt;.dof key: free translations and rotations as the file gives them.</summary>
        internal int[] Freedom { get; set; }

        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("An occurrence needs a name.");
                }
                _name = value;
                Owner.OwnerDocument.MarkDirty();
            }
        }

        /// <summary>The names from the top of the assembly down, joined with "/".</summary>
        internal string PathName
        {
            get { return ParentOccurrence == null ? Name : ParentOccurrence.PathName + "/" + Name; }
        }

        /// <summary>The placed document's definition; null when its file cannot be found.</summary>
        public virtual ComponentDefinition Definition
        {
            get { return ComponentDefinition.Of(Link.Target); }
        }

        public virtual DocumentTypeEnum DefinitionDocumentType
        {
            get
            {
                if (Link.Target != null)
                {
                    return Link.Target.DocumentType;
                }
                return string.Equals(System.IO.Path.GetExtension(Link.FullFileName), ".iam", StringComparison.OrdinalIgnoreCase)
                    ? DocumentTypeEnum.kAssemblyDocumentObject
                    : DocumentTypeEnum.kPartDocumentObject;
            }
        }

        public virtual DocumentDescriptor ReferencedDocumentDescriptor
        {
            get { return new DocumentDescriptor(Owner.OwnerDocument, Link); }
        }

        public virtual FileDescriptor ReferencedFileDescriptor
        {
            get { return new FileDescriptor(Owner.OwnerDocument, Link); }
        }

        public virtual bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    Owner.OwnerDocument.MarkDirty();
                }
            }
        }

        public virtual bool Suppressed
        {
            get { return _suppressed; }
        }

        public virtual bool Grounded
        {
            get { return _grounded; }
            set
            {
                if (_grounded != value)
                {
                    _grounded = value;
                    Owner.OwnerDocument.MarkDirty();
                }
            }
        }

        public virtual BOMStructureEnum BOMStructure
        {
            get { return _bom; }
            set
            {
                if (_bom != value)
                {
                    _bom = value;
                    Owner.OwnerDocument.MarkDirty();
                }
            }
        }

        /// <summary>The position in the assembly (a copy; set it to move the occurrence).</summary>
        public virtual Matrix Transformation
        {
            get { return _transform.Clone(); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _transform = value.Clone();
                Owner.OwnerDocument.MarkDirty();
            }
        }

        /// <summary>The occurrence this one sits in (null at the top of the assembly).</summary>
        public virtual ComponentOccurrence ParentOccurrence
        {
            get { return null; }
        }

        /// <summary>The occurrences inside a placed sub-assembly, as proxies in this assembly; empty when suppressed.</summary>
        public ComponentOccurrencesEnumerator SubOccurrences
        {
            get
            {
                var list = new List<ComponentOccurrence>();
                var sub = Definition as AssemblyComponentDefinition;
                if (sub == null || Suppressed)
                {
                    return new ComponentOccurrencesEnumerator(list);
                }
                foreach (ComponentOccurrence native in sub.Occurrences.Natives)
                {
                    ComponentOccurrenceProxy proxy;
                    if (!_proxies.TryGetValue(native, out proxy))
                    {
                        proxy = new ComponentOccurrenceProxy(this, native);
                        _proxies.Add(native, proxy);
                    }
                    list.Add(proxy);
                }
                return new ComponentOccurrencesEnumerator(list);
            }
        }

        /// <summary>
        /// Places another document instead (all occurrences of the same document with ReplaceAll). A name still
        /// made from the old file's name ("Old:2") follows the new one ("New:2").
        /// </summary>
        public virtual void Replace(string FileName, bool ReplaceAll)
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                throw new ArgumentException("No file name given.", "FileName");
            }
            string path = System.IO.Path.GetFullPath(FileName);
            _Document owner = Owner.OwnerDocument;
            if (owner.Application.Documents.Find(path) == null && !System.IO.File.Exists(path))
            {
                throw new System.IO.FileNotFoundException("The document does not exist: " + path, path);
            }
            string oldPath = Link.FullFileName;
            var targets = new List<ComponentOccurrence> { this };
            if (ReplaceAll)
            {
                targets = Owner.Occurrences.Natives.FindAll(o =>
                    string.Equals(o.Link.FullFileName, oldPath, StringComparison.OrdinalIgnoreCase));
            }
            string oldStem = System.IO.Path.GetFileNameWithoutExtension(oldPath) ?? string.Empty;
            string newStem = System.IO.Path.GetFileNameWithoutExtension(path);
            foreach (ComponentOccurrence occurrence in targets)
            {
                occurrence.Link.Repoint(path);
                string name = occurrence._name ?? string.Empty;
                int colon = name.LastIndexOf(':');
                if (colon > 0 && string.Equals(name.Substring(0, colon), oldStem, StringComparison.OrdinalIgnoreCase))
                {
                    string renamed = newStem + name.Substring(colon);
                    bool taken = Owner.Occurrences.Natives.Exists(o => !ReferenceEquals(o, occurrence)
                        && string.Equals(o._name, renamed, StringComparison.OrdinalIgnoreCase));
                    occurrence._name = taken ? Owner.Occurrences.NewName(newStem) : renamed;
                }
            }
            owner.MarkDirty();
            owner.Application.Documents.Sweep();
        }

        /// <summary>The occurrence's copy of a work plane, axis or face of its own definition, in assembly space.</summary>
        public void CreateGeometryProxy(object Geometry, out object Result)
        {
            var plane = Geometry as WorkPlane;
            if (plane != null && !(plane is WorkPlaneProxy) && ReferenceEquals(plane.Definition, Definition))
            {
                Result = new WorkPlaneProxy(plane, this);
                return;
            }
            var face = Geometry as Face;
            if (face != null && !(face is FaceProxy) && ReferenceEquals(face.Definition, Definition))
            {
                Result = new FaceProxy(face, this);
                return;
            }
            // Only work planes and faces of this occurrence's definition are turned into proxies
            // here. Any other geometry throws, a work axis included, whereas Inventor's
            // CreateGeometryProxy also takes work axes, work points, edges and other entities of
            // the definition.
            throw new ArgumentException("The geometry does not belong to " + Name + "'s definition.", "Geometry");
        }

        /// <summary>
        /// The degrees of freedom: none when grounded or held by a constraint, three and three when free, or what
        /// occ.&lt;id&gt;.dof gives.
        /// </summary>
        public void GetDegreesOfFreedom(out int TranslationDegreesCount, out ObjectsEnumerator TranslationDegreesVectors,
            out int RotationDegreesCount, out ObjectsEnumerator RotationDegreesVectors, out Point DOFCenter)
        {
            ComponentOccurrence native = NativeOccurrence;
            int translations, rotations;
            if (native.Grounded)
            {
                translations = rotations = 0;
            }
            else if (native.Freedom != null)
            {
                translations = native.Freedom[0];
                rotations = native.Freedom[1];
            }
            else
            {
                // Any constraint that involves the occurrence removes all six freedoms here.
                // Inventor instead works out the remaining freedoms from the constraints
                // themselves, so a single mate between two planes still leaves the occurrence free
                // to slide and turn.
                translations = rotations = native.Owner.Constraints.Involves(native) ? 0 : 3;
            }
            TranslationDegreesCount = translations;
            RotationDegreesCount = rotations;
            TranslationDegreesVectors = new ObjectsEnumerator(Axes(translations));
            RotationDegreesVectors = new ObjectsEnumerator(Axes(rotations));
            Matrix transform = Transformation;
            DOFCenter = new Point(transform[0, 3], transform[1, 3], transform[2, 3]);
        }

        private static List<object> Axes(int count)
        {
            var axes = new List<object>();
            for (int i = 0; i < Math.Min(count, 3); i++)
            {
                // The vectors are simply the first count of the X, Y and Z unit axes. In Inventor
                // they are the actual free directions left by the constraints.
                axes.Add(new UnitVector(i == 0 ? 1 : 0, i == 1 ? 1 : 0, i == 2 ? 1 : 0));
            }
            return axes;
        }

        /// <summary>The occurrence placed in its own assembly (itself, or what a proxy stands for).</summary>
        internal virtual ComponentOccurrence NativeOccurrence
        {
            get { return this; }
        }

        internal void SetTransform(Matrix transform)
        {
            _transform = transform;
        }

        internal void SetFlags(bool visible, bool suppressed, bool grounded, BOMStructureEnum bom)
        {
            _visible = visible;
            _suppressed = suppressed;
            _grounded = grounded;
            _bom = bom;
        }
    }

    /// <summary>An occurrence inside a placed sub-assembly, seen from the assembly above it.</summary>
    public partial class ComponentOccurrenceProxy : ComponentOccurrence
    {
        private readonly ComponentOccurrence _parent;
        private readonly ComponentOccurrence _native;
        private bool? _visible;   // this placement's own, once set; until then the sub-assembly's

        internal ComponentOccurrenceProxy(ComponentOccurrence parent, ComponentOccurrence native)
            : base(native.Owner, native.Id, native.Link, native.Name)
        {
            _parent = parent;
            _native = native;
        }

        public ComponentOccurrence NativeObject
        {
            get { return _native; }
        }

        public ComponentOccurrence ContainingOccurrence
        {
            get { return _parent; }
        }

        public override string Name
        {
            get { return _native.Name; }
            set { _native.Name = value; }
        }

        public override ComponentDefinition Definition
        {
            get { return _native.Definition; }
        }

        public override DocumentTypeEnum DefinitionDocumentType
        {
            get { return _native.DefinitionDocumentType; }
        }

        public override DocumentDescriptor ReferencedDocumentDescriptor
        {
            get { return _native.ReferencedDocumentDescriptor; }
        }

        public override FileDescriptor ReferencedFileDescriptor
        {
            get { return _native.ReferencedFileDescriptor; }
        }

        /// <summary>Seen in this placement (in-context): hiding it here leaves the sub-assembly's other placements as they are.</summary>
        public override bool Visible
        {
            get { return _visible ?? _native.Visible; }
            set
            {
                if (Visible != value)
                {
                    _visible = value;
                    ComponentOccurrence top = _parent;
                    while (top.ParentOccurrence != null)
                    {
                        top = top.ParentOccurrence;
                    }
                    top.Owner.OwnerDocument.MarkDirty();
                }
            }
        }

        public override bool Suppressed
        {
            get { return _native.Suppressed || _parent.Suppressed; }
        }

        public override bool Grounded
        {
            get { return _native.Grounded; }
            set { _native.Grounded = value; }
        }

        public override BOMStructureEnum BOMStructure
        {
            get { return _native.BOMStructure; }
            set { _native.BOMStructure = value; }
        }

        /// <summary>The position in the top assembly: the parent's placement, then the occurrence's own.</summary>
        public override Matrix Transformation
        {
            get { return Matrix.Product(_parent.Transformation, _native.Transformation); }
            set { throw new InvalidOperationException(Name + " sits in a sub-assembly: move it there."); }
        }

        public override ComponentOccurrence ParentOccurrence
        {
            get { return _parent; }
        }

        public override void Replace(string FileName, bool ReplaceAll)
        {
            _native.Replace(FileName, ReplaceAll);
        }

        internal override ComponentOccurrence NativeOccurrence
        {
            get { return _native.NativeOccurrence; }
        }
    }

    /// <summary>1-based access shared by the collections.</summary>
    internal static partial class Lists
    {
        internal static T Item<T>(IList<T> items, int index, string what)
        {
            if (index < 1 || index > items.Count)
            {
                // An index outside 1 to Count throws ArgumentOutOfRangeException here, whereas
                // Inventor's collections report a bad index through interop as a COMException.
                throw new ArgumentOutOfRangeException("index", "There are " + items.Count + " " + what + "(s), numbered from 1.");
            }
            return items[index - 1];
        }
    }
}

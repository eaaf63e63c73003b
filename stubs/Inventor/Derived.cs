// Stand-in for Autodesk Inventor's API: derived parts and assemblies (a part that brings in another file's
// solids, optionally mirrored about an origin plane, and chosen parameters that follow that file).
// The derived solid is the source's solid as its file gives it (range box mirrored); nothing is modelled.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>
    /// CreateDefinition opens the source through a FileLink and starts from a DerivedState that
    /// includes the solids and every source parameter. The definition's properties edit that state,
    /// and Add copies it into the new component, so later edits to the definition leave the
    /// component unchanged. DerivedSolids and DerivedParameters read the source anew through the
    /// link on each call, and a per-thread depth count returns no solids past 16 nested derives.
    /// Part and assembly components share one id sequence. BreakLinkToFile merges the component's
    /// solids into the part's own solid and adds included parameters that the part lacks as user
    /// parameters, then removes the component.
    /// </summary>
    public enum DerivedComponentOptionEnum
    {
        kDerivedIncludeAll,
        kDerivedExcludeAll
    }

    public enum DerivedPartMirrorPlaneEnum
    {
        kDerivedPartMirrorPlaneXY,
        kDerivedPartMirrorPlaneXZ,
        kDerivedPartMirrorPlaneYZ
    }

    /// <summary>The components a part derives from other files.</summary>
    public partial class ReferenceComponents
    {
        [ThreadStatic] private static int _depth;

        internal ReferenceComponents(PartComponentDefinition definition)
        {
            Definition = definition;
            DerivedPartComponents = new DerivedPartComponents(this);
            DerivedAssemblyComponents = new DerivedAssemblyComponents(this);
        }

        internal PartComponentDefinition Definition { get; }

        public DerivedPartComponents DerivedPartComponents { get; }

        public DerivedAssemblyComponents DerivedAssemblyComponents { get; }

        internal IEnumerable<FileLink> Links()
        {
            foreach (DerivedPartComponent component in DerivedPartComponents.Items)
            {
                yield return component.Link;
            }
            foreach (DerivedAssemblyComponent component in DerivedAssemblyComponents.Items)
            {
                yield return component.Link;
            }
        }

        /// <summary>The solids the derived components bring in (mirrored where asked).</summary>
        internal List<SolidData> DerivedSolids()
        {
            var solids = new List<SolidData>();
            if (_depth > 16)
            {
                return solids;
            }
            _depth++;
            try
            {
                foreach (DerivedPartComponent component in DerivedPartComponents.Items)
                {
                    solids.AddRange(component.Solids());
                }
                foreach (DerivedAssemblyComponent component in DerivedAssemblyComponents.Items)
                {
                    SolidData solid = component.Solid();
                    if (solid != null)
                    {
                        solids.Add(solid);
                    }
                }
            }
            finally
            {
                _depth--;
            }
            return solids;
        }

        /// <summary>The parameters the derived part components include.</summary>
        internal List<Parameter> DerivedParameters()
        {
            var parameters = new List<Parameter>();
            foreach (DerivedPartComponent component in DerivedPartComponents.Items)
            {
                foreach (string name in component.IncludedParameters)
                {
                    Parameter source = component.SourceParameter(name);
                    if (source != null)
                    {
                        parameters.Add(new DerivedParameter(Definition.Parameters, component, source.Name, source.Units));
                    }
                }
            }
            return parameters;
        }

        /// <summary>Opens (invisibly) the file a definition is made from; it must be a part or an assembly.</summary>
        internal FileLink LinkTo(string fullDocumentName, DocumentTypeEnum expected)
        {
            if (string.IsNullOrWhiteSpace(fullDocumentName))
            {
                throw new ArgumentException("No file name given.", "FullDocumentName");
            }
            string path = System.IO.Path.GetFullPath(fullDocumentName);
            _Document owner = Definition.OwnerDocument;
            if (string.Equals(path, owner.FullFileName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("A part cannot be derived from itself.", "FullDocumentName");
            }
            if (owner.Application.Documents.Find(path) == null && !System.IO.File.Exists(path))
            {
                throw new System.IO.FileNotFoundException("The document does not exist: " + path, path);
            }
            var link = new FileLink(owner, null, path);
            link.Resolve();
            if (link.Target == null || link.Target.DocumentType != expected)
            {
                throw new ArgumentException(path + " is not " + (expected == DocumentTypeEnum.kPartDocumentObject ? "a part." : "an assembly."), "FullDocumentName");
            }
            return link;
        }
    }

    /// <summary>A part's derived part components, 1-based.</summary>
    public partial class DerivedPartComponents : OneBasedList<DerivedPartComponent>
    {
        private readonly ReferenceComponents _owner;

        internal DerivedPartComponents(ReferenceComponents owner)
        {
            _owner = owner;
        }

        public DerivedPartComponent this[int index]
        {
            get { return Lists.Item(Items, index, "derived part"); }
        }

        /// <summary>A definition of what to bring in from a part file: everything, until told otherwise.</summary>
        public DerivedPartUniformScaleDef CreateDefinition(string FullDocumentName)
        {
            FileLink link = _owner.LinkTo(FullDocumentName, DocumentTypeEnum.kPartDocumentObject);
            var state = new DerivedState { Solids = true };
            foreach (Parameter parameter in SourceParameters(link))
            {
                state.Parameters.Add(parameter.Name);
            }
            return new DerivedPartUniformScaleDef(link, state);
        }

        /// <summary>Adds the derived component the definition describes.</summary>
        public DerivedPartComponent Add(DerivedPartDefinition DerivedPartDefinition)
        {
            if (DerivedPartDefinition == null)
            {
                throw new ArgumentNullException("DerivedPartDefinition");
            }
            _Document owner = _owner.Definition.OwnerDocument;
            var link = new FileLink(owner, null, DerivedPartDefinition.Link.FullFileName);
            link.Resolve();
            var component = new DerivedPartComponent(_owner, NewId(), link, DerivedPartDefinition.State.Copy());
            Items.Add(component);
            owner.MarkDirty();
            return component;
        }

        internal void Load(DerivedPartComponent component)
        {
            Items.Add(component);
        }

        internal string NewId()
        {
            int next = 1;
            foreach (DerivedPartComponent item in _owner.DerivedPartComponents.Items)
            {
                next = Math.Max(next, NumberOf(item.Id) + 1);
            }
            foreach (DerivedAssemblyComponent item in _owner.DerivedAssemblyComponents.Items)
            {
                next = Math.Max(next, NumberOf(item.Id) + 1);
            }
            return next.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static int NumberOf(string id)
        {
            int number;
            return int.TryParse(id, out number) ? number : 0;
        }

        internal static List<Parameter> SourceParameters(FileLink link)
        {
            var part = link.Target as PartDocument;
            return part == null ? new List<Parameter>() : part.ComponentDefinition.Parameters.All();
        }
    }

    /// <summary>What a derived component brings in: solids or not, which parameters, mirrored or not.</summary>
    internal sealed partial class DerivedState
    {
        internal bool Solids { get; set; }
        internal HashSet<string> Parameters { get; } = new HashSet<string>(StringComparer.Ordinal);
        internal DerivedPartMirrorPlaneEnum? MirrorPlane { get; set; }

        internal DerivedState Copy()
        {
            var copy = new DerivedState { Solids = Solids, MirrorPlane = MirrorPlane };
            copy.Parameters.UnionWith(Parameters);
            return copy;
        }
    }

    /// <summary>A part derived into this one.</summary>
    public partial class DerivedPartComponent
    {
        private readonly ReferenceComponents _owner;

        internal DerivedPartComponent(ReferenceComponents owner, string id, FileLink link, DerivedState state)
        {
            _owner = owner;
            Id = id;
            Link = link;
            State = state;
        }

        internal string Id { get; }

        internal FileLink Link { get; }

        internal DerivedState State { get; private set; }

        /// <summary>The source's file name.</summary>
        public string Name
        {
            get { return SourceName; }
        }

        internal string SourceName
        {
            get { return System.IO.Path.GetFileName(Link.FullFileName ?? string.Empty); }
        }

        /// <summary>A copy of what the component brings in; set it back to change that.</summary>
        public DerivedPartDefinition Definition
        {
            get { return new DerivedPartUniformScaleDef(Link, State.Copy()); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                State = value.State.Copy();
                _owner.Definition.OwnerDocument.MarkDirty();
            }
        }

        public DocumentDescriptor ReferencedDocumentDescriptor
        {
            get { return new DocumentDescriptor(_owner.Definition.OwnerDocument, Link); }
        }

        /// <summary>True while the component follows its file.</summary>
        public bool LinkedToFile
        {
            get { return true; }
        }

        /// <summary>
        /// Stops following the file: the solid becomes the part's own and the parameters user parameters with
        /// their present values; the component goes.
        /// </summary>
        public void BreakLinkToFile()
        {
            PartComponentDefinition part = _owner.Definition;
            List<SolidData> solids = Solids();
            var values = new List<KeyValuePair<Parameter, double>>();
            foreach (string name in IncludedParameters)
            {
                Parameter source = SourceParameter(name);
                if (source != null)
                {
                    values.Add(new KeyValuePair<Parameter, double>(source, source.Evaluate()));
                }
            }

            _owner.DerivedPartComponents.Items.Remove(this);
            foreach (SolidData solid in solids)
            {
                part.OwnSolid = part.OwnSolid == null ? solid : Merge(part.OwnSolid, solid);
            }
            foreach (KeyValuePair<Parameter, double> value in values)
            {
                if (part.Parameters.Find(value.Key.Name) == null)
                {
                    part.Parameters.Add(ParameterTypeEnum.kUserParameter, value.Key.Name,
                        UnitTable.Format(value.Value, value.Key.Units), value.Key.Units);
                }
            }
            part.OwnerDocument.MarkDirty();
            part.OwnerDocument.Application.Documents.Sweep();
        }

        internal IEnumerable<string> IncludedParameters
        {
            get { return State.Parameters; }
        }

        internal Parameter SourceParameter(string name)
        {
            var part = Link.Target as PartDocument;
            return part == null ? null : part.ComponentDefinition.Parameters.Find(name);
        }

        internal List<SolidData> Solids()
        {
            var solids = new List<SolidData>();
            var source = Link.Target as PartDocument;
            if (!State.Solids || source == null)
            {
                return solids;
            }
            int axis = !State.MirrorPlane.HasValue ? -1
                : State.MirrorPlane.Value == DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneYZ ? 0
                : State.MirrorPlane.Value == DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneXZ ? 1
                : 2;
            foreach (SolidData solid in source.ComponentDefinition.Solids())
            {
                solids.Add(solid.Mirrored(axis));
            }
            return solids;
        }

        internal static SolidData Merge(SolidData a, SolidData b)
        {
            var merged = a.Mirrored(-1);
            if (b.Min != null)
            {
                if (merged.Min == null)
                {
                    merged.Min = (double[])b.Min.Clone();
                    merged.Max = (double[])b.Max.Clone();
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        merged.Min[i] = Math.Min(merged.Min[i], b.Min[i]);
                        merged.Max[i] = Math.Max(merged.Max[i], b.Max[i]);
                    }
                }
            }
            merged.VolumeCm3 += b.VolumeCm3;
            merged.AreaCm2 += b.AreaCm2;
            merged.MassKg = a.MassKg.HasValue && b.MassKg.HasValue ? a.MassKg + b.MassKg : null;
            merged.Centre = null;
            merged.Bodies = a.Bodies + b.Bodies;
            merged.Faces += b.Faces;
            merged.Edges += b.Edges;
            return merged;
        }
    }

    /// <summary>What to bring in from a part file.</summary>
    public abstract partial class DerivedPartDefinition
    {
        private DerivedPartEntities _parameters;

        internal DerivedPartDefinition(FileLink link, DerivedState state)
        {
            Link = link;
            State = state;
        }

        internal FileLink Link { get; }

        internal DerivedState State { get; }

        /// <summary>Brings nothing in: no solid, no parameter.</summary>
        public void ExcludeAll()
        {
            State.Solids = false;
            State.Parameters.Clear();
        }

        /// <summary>Brings everything in: the solids and every parameter.</summary>
        public void IncludeAll()
        {
            State.Solids = true;
            foreach (Parameter parameter in DerivedPartComponents.SourceParameters(Link))
            {
                State.Parameters.Add(parameter.Name);
            }
        }

        public DerivedComponentOptionEnum IncludeAllSolids
        {
            get { return State.Solids ? DerivedComponentOptionEnum.kDerivedIncludeAll : DerivedComponentOptionEnum.kDerivedExcludeAll; }
            set { State.Solids = value == DerivedComponentOptionEnum.kDerivedIncludeAll; }
        }

        /// <summary>The source's parameters, each marked whether it is brought in.</summary>
        public DerivedPartEntities Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    var entities = new List<DerivedPartEntity>();
                    foreach (Parameter parameter in DerivedPartComponents.SourceParameters(Link))
                    {
                        entities.Add(new DerivedPartEntity(State, parameter));
                    }
                    _parameters = new DerivedPartEntities(entities);
                }
                return _parameters;
            }
        }
    }

    /// <summary>A derive at scale 1, optionally mirrored about an origin plane.</summary>
    public partial class DerivedPartUniformScaleDef : DerivedPartDefinition
    {
        private DerivedPartMirrorPlaneEnum _plane = DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneXY;

        internal DerivedPartUniformScaleDef(FileLink link, DerivedState state) : base(link, state)
        {
            if (state.MirrorPlane.HasValue)
            {
                _plane = state.MirrorPlane.Value;
            }
        }

        public bool Mirror
        {
            get { return State.MirrorPlane.HasValue; }
            set { State.MirrorPlane = value ? (DerivedPartMirrorPlaneEnum?)_plane : null; }
        }

        public DerivedPartMirrorPlaneEnum MirrorPlane
        {
            get { return _plane; }
            set
            {
                _plane = value;
                if (State.MirrorPlane.HasValue)
                {
                    State.MirrorPlane = value;
                }
            }
        }
    }

    /// <summary>The entities of a derive definition (its parameters), 1-based.</summary>
    public partial class DerivedPartEntities : IEnumerable
    {
        private readonly List<DerivedPartEntity> _items;

        internal DerivedPartEntities(List<DerivedPartEntity> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public DerivedPartEntity this[int index]
        {
            get { return Lists.Item(_items, index, "entity"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>One source parameter of a derive definition, and whether it is brought in.</summary>
    public partial class DerivedPartEntity
    {
        private readonly DerivedState _state;
        private readonly Parameter _parameter;

        internal DerivedPartEntity(DerivedState state, Parameter parameter)
        {
            _state = state;
            _parameter = parameter;
        }

        /// <summary>The source document's parameter.</summary>
        public object ReferencedEntity
        {
            get { return _parameter; }
        }

        public bool IncludeEntity
        {
            get { return _state.Parameters.Contains(_parameter.Name); }
            set
            {
                if (value)
                {
                    _state.Parameters.Add(_parameter.Name);
                }
                else
                {
                    _state.Parameters.Remove(_parameter.Name);
                }
            }
        }
    }

    /// <summary>A part's derived assembly components, 1-based.</summary>
    public partial class DerivedAssemblyComponents : OneBasedList<DerivedAssemblyComponent>
    {
        private readonly ReferenceComponents _owner;

        internal DerivedAssemblyComponents(ReferenceComponents owner)
        {
            _owner = owner;
        }

        public DerivedAssemblyComponent this[int index]
        {
            get { return Lists.Item(Items, index, "derived assembly"); }
        }

        /// <summary>A definition of what to bring in from an assembly file: its solids, as one body.</summary>
        public DerivedAssemblyDefinition CreateDefinition(string FullDocumentName)
        {
            return new DerivedAssemblyDefinition(_owner.LinkTo(FullDocumentName, DocumentTypeEnum.kAssemblyDocumentObject));
        }

        public DerivedAssemblyComponent Add(DerivedAssemblyDefinition DerivedAssemblyDefinition)
        {
            if (DerivedAssemblyDefinition == null)
            {
                throw new ArgumentNullException("DerivedAssemblyDefinition");
            }
            _Document owner = _owner.Definition.OwnerDocument;
            var link = new FileLink(owner, null, DerivedAssemblyDefinition.Link.FullFileName);
            link.Resolve();
            var component = new DerivedAssemblyComponent(_owner, _owner.DerivedPartComponents.NewId(), link);
            Items.Add(component);
            owner.MarkDirty();
            return component;
        }

        internal void Load(DerivedAssemblyComponent component)
        {
            Items.Add(component);
        }
    }

    /// <summary>What to bring in from an assembly file.</summary>
    public partial class DerivedAssemblyDefinition
    {
        internal DerivedAssemblyDefinition(FileLink link)
        {
            Link = link;
        }

        internal FileLink Link { get; }
    }

    /// <summary>An assembly derived into this part, as one solid (the assembly's box, volume and mass).</summary>
    public partial class DerivedAssemblyComponent
    {
        private readonly ReferenceComponents _owner;

        internal DerivedAssemblyComponent(ReferenceComponents owner, string id, FileLink link)
        {
            _owner = owner;
            Id = id;
            Link = link;
        }

        internal string Id { get; }

        internal FileLink Link { get; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Link.FullFileName ?? string.Empty); }
        }

        public bool LinkedToFile
        {
            get { return true; }
        }

        /// <summary>Stops following the file: the solid becomes the part's own; the component goes.</summary>
        public void BreakLinkToFile()
        {
            PartComponentDefinition part = _owner.Definition;
            SolidData solid = Solid();
            _owner.DerivedAssemblyComponents.Items.Remove(this);
            if (solid != null)
            {
                part.OwnSolid = part.OwnSolid == null ? solid : DerivedPartComponent.Merge(part.OwnSolid, solid);
            }
            part.OwnerDocument.MarkDirty();
            part.OwnerDocument.Application.Documents.Sweep();
        }

        internal SolidData Solid()
        {
            var source = Link.Target as AssemblyDocument;
            if (source == null)
            {
                return null;
            }
            Box box = source.ComponentDefinition.RangeBox;
            MassProperties mass = source.ComponentDefinition.MassProperties;
            return new SolidData
            {
                Min = box.Min,
                Max = box.Max,
                VolumeCm3 = mass.Volume,
                AreaCm2 = mass.Area,
                MassKg = mass.Mass > 0 ? (double?)mass.Mass : null
            };
        }
    }
}

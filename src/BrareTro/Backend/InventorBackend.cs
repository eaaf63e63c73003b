/*
 * Gives the add-in one object through which every operation group reaches the running Inventor
 * application. Each group is built the first time its property is read and is then cached in a
 * private field. Later reads return the same instance, and groups that are never used are never
 * constructed. BatchDrawings and the three Create methods differ: they construct a new object on
 * every call, so nothing is shared between two uses. FileSearchOperations and BomExportOperations
 * are built without the application.
 */
using System;
using Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    /// The backend's place to hang operations, one per Inventor object area.
    /// </summary>
    public sealed class InventorBackend
    {
        /// <summary>
        /// The application passed to every operation object this class builds. It is set once in
        /// the constructor and never replaced.
        /// </summary>
        private readonly Inventor.Application _application;
        /// <summary>
        /// Each of these fields stays null until its property is first read, then holds that
        /// instance for the life of this backend.
        /// </summary>
        private DocumentOperations _documents;
        private PropertyOperations _properties;
        private ParameterOperations _parameters;
        private MassPropertyOperations _mass;
        private AssemblyOperations _assemblies;
        private ExportOperations _export;
        private SelectionOperations _selection;
        private FileSearchOperations _files;
        private RenameOperations _rename;
        private BatchExportOperations _batchExport;
        private ManufacturingExportOperations _manufacturing;
        private NestingExportOperations _nesting;
        private AutoDrawing.AutoDrawingOperations _autoDrawing;
        private VisibilityOperations _visibility;
        private WorkFeatureOperations _workFeatures;
        private AssemblyBonusOperations _assemblyBonus;
        private AssemblyAuditOperations _audit;
        private BomOperations _bom;
        private BomExportOperations _bomExport;
        private DerivePartOperations _derive;
        /// <summary>
        /// Cached the same way as the operation fields and read through the Environment property.
        /// </summary>
        private Cad.WorkspaceEnvironment _environment;

        public InventorBackend(Inventor.Application application)
        {
            // Rejecting null here means every operation object constructed later can rely on
            // having an application reference.
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        public Inventor.Application Application
        {
            get { return _application; }
        }

        /// <summary>
        /// The ?? returns the cached field when it is set. Otherwise the assignment stores a new
        /// instance and, being an expression, also yields it, so the first read creates the object
        /// and later reads reuse it.
        /// </summary>
        public DocumentOperations Documents { get { return _documents ?? (_documents = new DocumentOperations(_application)); } }
        public PropertyOperations Properties { get { return _properties ?? (_properties = new PropertyOperations(_application)); } }
        public ParameterOperations Parameters { get { return _parameters ?? (_parameters = new ParameterOperations(_application)); } }
        public MassPropertyOperations Mass { get { return _mass ?? (_mass = new MassPropertyOperations(_application)); } }
        public AssemblyOperations Assemblies { get { return _assemblies ?? (_assemblies = new AssemblyOperations(_application)); } }
        public ExportOperations Export { get { return _export ?? (_export = new ExportOperations(_application)); } }
        public SelectionOperations Selection { get { return _selection ?? (_selection = new SelectionOperations(_application)); } }
        /// <summary>
        /// File search does plain file IO and takes no application reference.
        /// </summary>
        public FileSearchOperations Files { get { return _files ?? (_files = new FileSearchOperations()); } }
        public RenameOperations Rename { get { return _rename ?? (_rename = new RenameOperations(_application)); } }
        public BatchExportOperations BatchExport { get { return _batchExport ?? (_batchExport = new BatchExportOperations(_application)); } }
        public ManufacturingExportOperations Manufacturing { get { return _manufacturing ?? (_manufacturing = new ManufacturingExportOperations(_application)); } }
        public NestingExportOperations Nesting { get { return _nesting ?? (_nesting = new NestingExportOperations(_application)); } }
        /// <summary>
        /// No cached field: each read of BatchDrawings builds a fresh BatchDrawingOperations, so
        /// two reads give two separate objects.
        /// </summary>
        public AutoDrawing.BatchDrawingOperations BatchDrawings { get { return new AutoDrawing.BatchDrawingOperations(_application); } }
        /// <summary>
        /// Unlike the batch variant above, AutoDrawingOperations is cached and shared across reads.
        /// </summary>
        public AutoDrawing.AutoDrawingOperations AutoDrawing { get { return _autoDrawing ?? (_autoDrawing = new AutoDrawing.AutoDrawingOperations(_application)); } }
        public VisibilityOperations Visibility { get { return _visibility ?? (_visibility = new VisibilityOperations(_application)); } }
        public WorkFeatureOperations WorkFeatures { get { return _workFeatures ?? (_workFeatures = new WorkFeatureOperations(_application)); } }
        public AssemblyBonusOperations AssemblyBonus { get { return _assemblyBonus ?? (_assemblyBonus = new AssemblyBonusOperations(_application)); } }
        public AssemblyAuditOperations Audit { get { return _audit ?? (_audit = new AssemblyAuditOperations(_application)); } }
        public BomOperations Bom { get { return _bom ?? (_bom = new BomOperations(_application)); } }
        /// <summary>
        /// Like Files, BOM export is constructed without the application.
        /// </summary>
        public BomExportOperations BomExport { get { return _bomExport ?? (_bomExport = new BomExportOperations()); } }
        public DerivePartOperations Derive { get { return _derive ?? (_derive = new DerivePartOperations(_application)); } }

        /// <summary>A new block library bound to this application.</summary>
        public BlockLibraryOperations CreateBlockLibrary() { return new BlockLibraryOperations(_application); }

        /// <summary>A new workspace part library bound to this application.</summary>
        public WorkspaceLibraryOperations CreateWorkspaceLibrary() { return new WorkspaceLibraryOperations(_application); }

        /// <summary>A new linked parameter table bound to this application.</summary>
        public LinkedParameterOperations CreateLinkedParameters() { return new LinkedParameterOperations(_application); }

        /// <summary>The workspace environment, created on first use.</summary>
        public Cad.WorkspaceEnvironment Environment { get { return _environment ?? (_environment = new Cad.WorkspaceEnvironment(_application)); } }
    }
}

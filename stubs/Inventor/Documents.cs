// Stand-in for Autodesk Inventor's API: documents and the collection of open documents.
// A document is a text file in the stand-in's own format (see DocumentFile.cs), not Inventor's binary file.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>
    /// The documents open in the session, 1-based. Besides the documents opened on request it holds, invisibly,
    /// the documents those refer to (placed parts, the models a drawing shows, derived sources); such a
    /// document leaves again when nothing open refers to it any more.
    /// </summary>
    public partial class Documents : OneBasedList<Document>
    {
        private readonly Application _application;
        private int _untitled;

        internal Documents(Application application)
        {
            _application = application;
        }

        public Document this[int index]
        {
            get
            {
                if (index < 1 || index > Items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Documents are numbered from 1 to " + Items.Count + ".");
                }
                return Items[index - 1];
            }
        }

        /// <summary>
        /// Opens a document file (or returns it when it is open already). A visible open brings it to the front,
        /// raising OnActivateDocument; the documents it refers to are opened invisibly with it.
        /// </summary>
        public Document Open(string FullDocumentName, bool OpenVisible = true)
        {
            Document document = Load(FullDocumentName);
            document.Explicit = true;
            if (OpenVisible)
            {
                _application.Activate(document);
            }
            return document;
        }

        /// <summary>Opens with options (such as ExpressModeBehavior); the stand-in always opens a document in full.</summary>
        public Document OpenWithOptions(string FullDocumentName, NameValueMap Options, bool OpenVisible = true)
        {
            return Open(FullDocumentName, OpenVisible);
        }

        /// <summary>
        /// A new, unsaved document of that kind, made from the template file when one is given (else from
        /// Standard.ipt, .iam or .idw of the templates folder when there is one).
        /// </summary>
        public Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true)
        {
            string template = TemplateFileName;
            if (string.IsNullOrWhiteSpace(template))
            {
                // Any type other than part or assembly, presentations included, takes an .idw
                // template here. Inventor makes a presentation from an .ipn template.
                string extension = DocumentType == DocumentTypeEnum.kPartDocumentObject ? ".ipt"
                    : DocumentType == DocumentTypeEnum.kAssemblyDocumentObject ? ".iam" : ".idw";
                string folder = _application.FileOptions.TemplatesPath;
                string standard = string.IsNullOrEmpty(folder) ? null : System.IO.Path.Combine(folder, "Standard" + extension);
                template = standard != null && System.IO.File.Exists(standard) ? standard : null;
            }
            else if (!string.IsNullOrWhiteSpace(template) && !System.IO.File.Exists(template))
            {
                throw new System.IO.FileNotFoundException("The template does not exist: " + template, template);
            }

            _untitled++;
            Document document = DocumentFile.Create(_application, DocumentType, string.IsNullOrWhiteSpace(template) ? null : template, _untitled);
            document.Explicit = true;
            Items.Add(document);
            document.ResolveLinks();
            if (CreateVisible)
            {
                _application.Activate(document);
            }
            return document;
        }

        internal Document Find(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return null;
            }
            return Items.Find(d => string.Equals(d.FullFileName, fullPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>An open document of that file name (in any folder), the last one opened.</summary>
        internal Document FindByName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            return Items.FindLast(d => !string.IsNullOrEmpty(d.FullFileName)
                && string.Equals(System.IO.Path.GetFileName(d.FullFileName), fileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Opens a document another one refers to, invisibly, unless it is open already.</summary>
        internal Document OpenReferenced(string fullPath)
        {
            return Load(fullPath);
        }

        private Document Load(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("No file name given.", "FullDocumentName");
            }
            string path = System.IO.Path.GetFullPath(fileName);
            Document document = Find(path);
            if (document == null)
            {
                if (!System.IO.File.Exists(path))
                {
                    throw new System.IO.FileNotFoundException("The document does not exist: " + path, path);
                }
                document = DocumentFile.Read(_application, path);
                Items.Add(document);
                document.ResolveLinks();
            }
            return document;
        }

        /// <summary>
        /// Closes a document: it loses its windows and leaves the session, unless an open document refers to it
        /// (then it stays, invisibly, for that one). Documents only it referred to leave with it.
        /// </summary>
        internal void Close(Document document)
        {
            document.Explicit = false;
            document.Views.Clear();
            _application.ActivateAnother(document);
            Sweep();
        }

        /// <summary>Removes every document that was not opened on request and that nothing open refers to.</summary>
        internal void Sweep()
        {
            bool removed = true;
            while (removed)
            {
                removed = false;
                foreach (Document document in new List<Document>(Items))
                {
                    if (document.Explicit || IsReferenced(document))
                    {
                        continue;
                    }
                    Items.Remove(document);
                    document.SelectSet.Clear();
                    removed = true;
                }
            }
        }

        /// <summary>How many open documents refer to the file.</summary>
        internal int CountReferencing(string fullPath)
        {
            int count = 0;
            foreach (Document document in Items)
            {
                foreach (FileLink link in document.Links())
                {
                    if (string.Equals(link.FullFileName, fullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        count++;
                        break;
                    }
                }
            }
            return count;
        }

        private bool IsReferenced(Document target)
        {
            foreach (Document document in Items)
            {
                if (ReferenceEquals(document, target))
                {
                    continue;
                }
                foreach (FileLink link in document.Links())
                {
                    if (ReferenceEquals(link.Target, target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Here the members take the values 0 to 3. Inventor's DocumentTypeEnum gives them its own
    /// fixed numbers and has further members, such as kUnknownDocumentObject. A document type
    /// stored or compared as an int therefore does not match Inventor's.
    /// </summary>
    public enum DocumentTypeEnum
    {
        kPartDocumentObject,
        kAssemblyDocumentObject,
        kDrawingDocumentObject,
        kPresentationDocumentObject
    }

    /// <summary>What every document offers (Inventor's events hand documents over as _Document).</summary>
    public abstract partial class _Document
    {
        private readonly List<FileLink> _importedFiles = new List<FileLink>();
        private bool _loading;

        internal _Document(Application application, string fullFileName, DocumentFile file)
        {
            Application = application;
            FullFileName = fullFileName;
            Stored = file;
            PropertySets = new PropertySets(this);
            SelectSet = new SelectSet();
            Views = new Views(this);
            File = new File(this);
            UnitsOfMeasure = new UnitsOfMeasure(this);
            DocumentInterests = new DocumentInterests();
        }

        internal Application Application { get; }

        /// <summary>The lines read from the file, kept so that keys this stand-in does not read are written back.</summary>
        internal DocumentFile Stored { get; }

        /// <summary>Opened on request (not only because another document refers to it).</summary>
        internal bool Explicit { get; set; }

        /// <summary>The name an unsaved document shows ("Part1", ...).</summary>
        internal string UntitledName { get; set; }

        /// <summary>Files the document reads besides models (imported STEP files, spreadsheets ...): ref.&lt;id&gt;.</summary>
        internal List<FileLink> ImportedFiles
        {
            get { return _importedFiles; }
        }

        public string FullFileName { get; internal set; }

        public abstract DocumentTypeEnum DocumentType { get; }

        public PropertySets PropertySets { get; }

        public SelectSet SelectSet { get; }

        /// <summary>The document's windows: one when it was opened visibly, none when opened invisibly.</summary>
        public Views Views { get; }

        /// <summary>The file on disk behind the document, with the files it refers to.</summary>
        public File File { get; }

        public UnitsOfMeasure UnitsOfMeasure { get; }

        public DocumentInterests DocumentInterests { get; }

        /// <summary>The file name with its extension; "Part1", "Assembly1" ... while the document is unsaved.</summary>
        public string DisplayName
        {
            get
            {
                return string.IsNullOrEmpty(FullFileName)
                    ? UntitledName ?? string.Empty
                    : System.IO.Path.GetFileName(FullFileName);
            }
        }

        /// <summary>True when the document holds changes not saved yet.</summary>
        public bool Dirty { get; set; }

        /// <summary>The files this document refers to directly, each once.</summary>
        public ReferencedFileDescriptors ReferencedFileDescriptors
        {
            get { return new ReferencedFileDescriptors(this); }
        }

        /// <summary>The open documents this one refers to directly.</summary>
        public DocumentsEnumerator ReferencedDocuments
        {
            get { return new DocumentsEnumerator(DirectReferences()); }
        }

        /// <summary>Every open document this one refers to, directly or through others, each once.</summary>
        public DocumentsEnumerator AllReferencedDocuments
        {
            get
            {
                var all = new List<Document>();
                var pending = new Queue<Document>(DirectReferences());
                while (pending.Count > 0)
                {
                    Document next = pending.Dequeue();
                    if (ReferenceEquals(next, this) || all.Contains(next))
                    {
                        continue;
                    }
                    all.Add(next);
                    foreach (Document further in next.DirectReferences())
                    {
                        pending.Enqueue(further);
                    }
                }
                return new DocumentsEnumerator(all);
            }
        }

        /// <summary>Brings the document to the front (giving it a window), raising OnActivateDocument.</summary>
        public void Activate()
        {
            Application.Activate((Document)this);
        }

        /// <summary>Brings the document up to date. The stand-in computes nothing, so there is nothing to do.</summary>
        public void Update()
        {
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FullFileName))
            {
                throw new InvalidOperationException("The document has no file name yet: use SaveAs.");
            }
            DocumentFile.Write((Document)this, FullFileName);
            Dirty = false;
        }

        /// <summary>Writes the document to another file; unless it is a copy, the document then is that file.</summary>
        public void SaveAs(string FileName, bool SaveCopyAs)
        {
            string path = System.IO.Path.GetFullPath(FileName);
            Document other = Application.Documents.Find(path);
            if (!SaveCopyAs && other != null && !ReferenceEquals(other, this))
            {
                throw new InvalidOperationException("Another open document already is " + path + ".");
            }
            if (!SaveCopyAs && string.IsNullOrEmpty(FullFileName))
            {
                // Saved for the first time: an empty Part Number takes the file's name, as Inventor's does.
                Property number = PropertySets.Find("Design Tracking Properties").FindOrAdd("Part Number");
                if (string.IsNullOrEmpty(Convert.ToString(number.Value)))
                {
                    number.Value = System.IO.Path.GetFileNameWithoutExtension(path);
                }
            }
            DocumentFile.Write((Document)this, path);
            if (!SaveCopyAs)
            {
                FullFileName = path;
                Dirty = false;
            }
        }

        /// <summary>Closes the document; unless SkipSave, changes are saved first.</summary>
        public void Close(bool SkipSave = false)
        {
            if (!SkipSave && Dirty && !string.IsNullOrEmpty(FullFileName))
            {
                Save();
            }
            Application.Documents.Close((Document)this);
        }

        /// <summary>Every file reference the document holds (occurrences, views, derived sources, other files).</summary>
        internal virtual IEnumerable<FileLink> Links()
        {
            return _importedFiles;
        }

        /// <summary>Opens, invisibly, the documents this one refers to; a file that cannot be found stays unresolved.</summary>
        internal void ResolveLinks()
        {
            foreach (FileLink link in new List<FileLink>(Links()))
            {
                link.Resolve();
            }
            LinksResolved();
        }

        /// <summary>What a document does once the documents it refers to are open.</summary>
        internal virtual void LinksResolved()
        {
        }

        /// <summary>Points every reference to one file at another (ReplaceReference).</summary>
        internal void ReplaceLinks(string oldFullPath, string newFullPath)
        {
            foreach (FileLink link in new List<FileLink>(Links()))
            {
                if (string.Equals(link.FullFileName, oldFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    link.Repoint(newFullPath);
                }
            }
            Application.Documents.Sweep();
        }

        internal void MarkDirty()
        {
            if (!_loading)
            {
                Dirty = true;
            }
        }

        /// <summary>While the file is read, changes do not make the document dirty.</summary>
        internal bool Loading
        {
            get { return _loading; }
            set { _loading = value; }
        }

        /// <summary>Whether this document refers to another one, directly or through others.</summary>
        internal bool RefersTo(_Document other)
        {
            var seen = new HashSet<_Document>();
            var pending = new Stack<_Document>();
            pending.Push(this);
            while (pending.Count > 0)
            {
                _Document next = pending.Pop();
                if (!seen.Add(next))
                {
                    continue;
                }
                foreach (Document target in next.DirectReferences())
                {
                    if (ReferenceEquals(target, other))
                    {
                        return true;
                    }
                    pending.Push(target);
                }
            }
            return false;
        }

        private List<Document> DirectReferences()
        {
            var result = new List<Document>();
            foreach (FileLink link in Links())
            {
                if (link.Target != null && !result.Contains(link.Target))
                {
                    result.Add(link.Target);
                }
            }
            return result;
        }
    }

    public abstract partial class Document : _Document
    {
        internal Document(Application application, string fullFileName, DocumentFile file)
            : base(application, fullFileName, file)
        {
        }
    }

    public partial class PartDocument : Document
    {
        internal PartDocument(Application application, string fullFileName, DocumentFile file, bool sheetMetal)
            : base(application, fullFileName, file)
        {
            ComponentDefinition = sheetMetal
                ? new SheetMetalComponentDefinition(this)
                : new PartComponentDefinition(this);
        }

        public override DocumentTypeEnum DocumentType
        {
            get { return DocumentTypeEnum.kPartDocumentObject; }
        }

        /// <summary>A SheetMetalComponentDefinition for a sheet metal part.</summary>
        public PartComponentDefinition ComponentDefinition { get; }

        /// <summary>What is being edited inside the part: the flat pattern after Unfold, else null.</summary>
        public object ActivatedObject { get; internal set; }

        internal override IEnumerable<FileLink> Links()
        {
            foreach (FileLink link in ComponentDefinition.ReferenceComponents.Links())
            {
                yield return link;
            }
            foreach (FileLink link in base.Links())
            {
                yield return link;
            }
        }
    }

    public partial class AssemblyDocument : Document
    {
        internal AssemblyDocument(Application application, string fullFileName, DocumentFile file, bool weldment)
            : base(application, fullFileName, file)
        {
            ComponentDefinition = weldment
                ? new WeldmentComponentDefinition(this)
                : new AssemblyComponentDefinition(this);
        }

        public override DocumentTypeEnum DocumentType
        {
            get { return DocumentTypeEnum.kAssemblyDocumentObject; }
        }

        /// <summary>A WeldmentComponentDefinition for a weldment.</summary>
        public AssemblyComponentDefinition ComponentDefinition { get; }

        /// <summary>The stand-in opens every assembly in full, never in Express mode.</summary>
        public bool IsOpenExpress
        {
            get { return false; }
        }

        internal override IEnumerable<FileLink> Links()
        {
            foreach (ComponentOccurrence occurrence in ComponentDefinition.Occurrences.Natives)
            {
                yield return occurrence.Link;
            }
            foreach (FileLink link in base.Links())
            {
                yield return link;
            }
        }
    }

    public partial class DrawingDocument : Document
    {
        internal DrawingDocument(Application application, string fullFileName, DocumentFile file)
            : base(application, fullFileName, file)
        {
            Sheets = new Sheets(this);
            SheetFormats = new SheetFormats();
            StylesManager = new DrawingStylesManager(this);
        }

        public override DocumentTypeEnum DocumentType
        {
            get { return DocumentTypeEnum.kDrawingDocumentObject; }
        }

        public Sheets Sheets { get; }

        public SheetFormats SheetFormats { get; }

        public Sheet ActiveSheet
        {
            get { return Sheets.Active; }
        }

        public DrawingStylesManager StylesManager { get; }

        internal override IEnumerable<FileLink> Links()
        {
            foreach (Sheet sheet in Sheets)
            {
                foreach (DrawingView view in sheet.DrawingViews)
                {
                    yield return view.Link;
                }
            }
            foreach (FileLink link in base.Links())
            {
                yield return link;
            }
        }
    }

    /// <summary>What is selected in a document, 1-based.</summary>
    public partial class SelectSet : IEnumerable
    {
        private readonly List<object> _items = new List<object>();

        internal SelectSet() { }

        public int Count
        {
            get { return _items.Count; }
        }

        public object this[int index]
        {
            get
            {
                if (index < 1 || index > _items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The selection holds " + _items.Count + " item(s).");
                }
                return _items[index - 1];
            }
        }

        /// <summary>Adds an entity to the selection (as an API call, no selection event is raised).</summary>
        public void Select(object Entity)
        {
            if (Entity != null && !_items.Contains(Entity))
            {
                _items.Add(Entity);
            }
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal List<object> ToList()
        {
            return new List<object>(_items);
        }
    }

    /// <summary>A document's windows, 1-based.</summary>
    public partial class Views : OneBasedList<View>
    {
        private readonly _Document _document;

        internal Views(_Document document)
        {
            _document = document;
        }

        public View this[int index]
        {
            get
            {
                if (index < 1 || index > Items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The document has " + Items.Count + " window(s).");
                }
                return Items[index - 1];
            }
        }

        internal View Add()
        {
            var view = new View(_document);
            Items.Add(view);
            return view;
        }

        internal void Remove(View view)
        {
            Items.Remove(view);
        }

        internal void Clear()
        {
            Items.Clear();
        }
    }
}

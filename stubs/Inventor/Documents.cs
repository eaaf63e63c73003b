// Stand-in for Autodesk Inventor's API: documents and the collection of open documents.
// A document is a text file in the stand-in's own format (see DocumentFile.cs), not Inventor's binary file.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>The documents open in the session, 1-based.</summary>
    public partial class Documents : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Document> _documents = new List<Document>();

        internal Documents(Application application)
        {
            _application = application;
        }

        public int Count
        {
            get { return _documents.Count; }
        }

        public Document this[int index]
        {
            get
            {
                if (index < 1 || index > _documents.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Documents are numbered from 1 to " + _documents.Count + ".");
                }
                return _documents[index - 1];
            }
        }

        /// <summary>
        /// Opens a document file (or returns it when it is open already). A visible open brings it to the front,
        /// raising OnActivateDocument; the documents an assembly places are opened invisibly with it.
        /// </summary>
        public Document Open(string FullDocumentName, bool OpenVisible = true)
        {
            if (string.IsNullOrWhiteSpace(FullDocumentName))
            {
                throw new ArgumentException("No file name given.", "FullDocumentName");
            }
            string path = System.IO.Path.GetFullPath(FullDocumentName);
            Document document = Find(path);
            if (document == null)
            {
                if (!System.IO.File.Exists(path))
                {
                    throw new System.IO.FileNotFoundException("The document does not exist: " + path, path);
                }
                document = DocumentFile.Read(_application, path);
                _documents.Add(document);
                DocumentFile.OpenReferences(document);
            }
            if (OpenVisible)
            {
                _application.Activate(document);
            }
            return document;
        }

        public IEnumerator GetEnumerator()
        {
            return _documents.GetEnumerator();
        }

        internal Document Find(string fullPath)
        {
            return _documents.Find(d => string.Equals(d.FullFileName, fullPath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public enum DocumentTypeEnum
    {
        kPartDocumentObject,
        kAssemblyDocumentObject,
        kDrawingDocumentObject
    }

    /// <summary>What every document offers (Inventor's events hand documents over as _Document).</summary>
    public abstract partial class _Document
    {
        internal _Document(Application application, string fullFileName, DocumentFile file)
        {
            Application = application;
            FullFileName = fullFileName;
            Stored = file;
            PropertySets = new PropertySets();
            SelectSet = new SelectSet();
            View = new View();
        }

        internal Application Application { get; }

        /// <summary>The lines read from the file, kept so that keys this stand-in does not read are written back.</summary>
        internal DocumentFile Stored { get; }

        internal View View { get; }

        public string FullFileName { get; internal set; }

        public abstract DocumentTypeEnum DocumentType { get; }

        public PropertySets PropertySets { get; }

        public SelectSet SelectSet { get; }

        /// <summary>Brings the document to the front, raising OnActivateDocument.</summary>
        public void Activate()
        {
            Application.Activate((Document)this);
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FullFileName))
            {
                throw new InvalidOperationException("The document has no file name yet: use SaveAs.");
            }
            DocumentFile.Write((Document)this, FullFileName);
        }

        /// <summary>Writes the document to another file; unless it is a copy, the document then is that file.</summary>
        public void SaveAs(string FileName, bool SaveCopyAs)
        {
            string path = System.IO.Path.GetFullPath(FileName);
            DocumentFile.Write((Document)this, path);
            if (!SaveCopyAs)
            {
                FullFileName = path;
            }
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
        internal PartDocument(Application application, string fullFileName, DocumentFile file)
            : base(application, fullFileName, file)
        {
            ComponentDefinition = new PartComponentDefinition(this);
        }

        public override DocumentTypeEnum DocumentType
        {
            get { return DocumentTypeEnum.kPartDocumentObject; }
        }

        public PartComponentDefinition ComponentDefinition { get; }
    }

    public partial class AssemblyDocument : Document
    {
        internal AssemblyDocument(Application application, string fullFileName, DocumentFile file)
            : base(application, fullFileName, file)
        {
            ComponentDefinition = new AssemblyComponentDefinition(this);
        }

        public override DocumentTypeEnum DocumentType
        {
            get { return DocumentTypeEnum.kAssemblyDocumentObject; }
        }

        public AssemblyComponentDefinition ComponentDefinition { get; }
    }

    public partial class DrawingDocument : Document
    {
        internal DrawingDocument(Application application, string fullFileName, DocumentFile file)
            : base(application, fullFileName, file)
        {
        }

        public override DocumentTypeEnum DocumentType
        {
            get { return DocumentTypeEnum.kDrawingDocumentObject; }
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
}

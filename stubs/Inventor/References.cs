// Stand-in for Autodesk Inventor's API: the files a document refers to and the descriptors of them.
// A document refers to files through its occurrences, its drawing views, its derived components and the other
// files it lists (ref.<id> in the document file); a reference to a model follows that document when it is
// saved under another name, and ReplaceReference points it at another file.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>One reference a document holds to a file: what it was written as, and the document once open.</summary>
    internal sealed partial class FileLink
    {
        private string _path;

        internal FileLink(_Document owner, string written, string fullPath)
        {
            Owner = owner;
            Written = written;
            _path = fullPath;
        }

        internal _Document Owner { get; }

        /// <summary>The id of a ref.&lt;id&gt; line (other references are written under their holder's key).</summary>
        internal string Id { get; set; }

        /// <summary>The path as the document file wrote it (relative or absolute); null once repointed.</summary>
        internal string Written { get; private set; }

        /// <summary>The referenced document once open; null while the file cannot be found or is no model.</summary>
        internal Document Target { get; private set; }

        internal string FullFileName
        {
            get { return Target != null && !string.IsNullOrEmpty(Target.FullFileName) ? Target.FullFileName : _path; }
        }

        /// <summary>Whether the file is an Inventor document (opened with the one that refers to it).</summary>
        internal bool IsModel
        {
            get { return IsModelPath(FullFileName); }
        }

        internal static bool IsModelPath(string path)
        {
            switch ((System.IO.Path.GetExtension(path ?? string.Empty) ?? string.Empty).ToLowerInvariant())
            {
                case ".ipt":
                case ".iam":
                case ".idw":
                case ".dwg":
                    return true;
                default:
                    return false;
            }
        }

        internal void Resolve()
        {
            Target = null;
            if (!IsModel || string.IsNullOrEmpty(_path))
            {
                return;
            }
            Document open = Owner.Application.Documents.Find(_path);
            if (open != null)
            {
                Target = open;
                return;
            }
            string path = _path;
            if (!System.IO.File.Exists(path))
            {
                // As Inventor finds a moved file through what it has open and the project's folders.
                Target = Owner.Application.Documents.FindByName(System.IO.Path.GetFileName(path));
                path = Target != null ? null : Owner.Application.DesignProjectManager.ActiveDesignProject.Locate(System.IO.Path.GetFileName(path));
                if (path == null)
                {
                    return;
                }
            }
            if (Target == null)
            {
                try
                {
                    Target = Owner.Application.Documents.OpenReferenced(path);
                }
                catch (Exception ex)
                {
                    // A file that does not read as a stand-in document stays an unresolved reference.
                    Console.Error.WriteLine("Inventor stand-in: " + _path + " could not be opened: " + ex.Message);
                }
            }
            if (Target != null && (ReferenceEquals(Target, Owner) || Target.RefersTo(Owner)))
            {
                // Inventor refuses a cyclic dependency: the reference stays unresolved.
                Console.Error.WriteLine("Inventor stand-in: " + Owner.FullFileName + " and " + Target.FullFileName + " refer to each other; the reference is left unresolved.");
                Target = null;
            }
        }

        /// <summary>Points the reference at a document that is open already.</summary>
        internal void Attach(Document document)
        {
            Target = document;
            _path = document.FullFileName;
            Written = null;
        }

        internal void Repoint(string fullPath)
        {
            _path = System.IO.Path.GetFullPath(fullPath);
            Written = null;
            Resolve();
            Owner.MarkDirty();
        }

        /// <summary>
        /// The path to write from a file saved at savingPath: as it was written while that still leads to the file,
        /// else relative when the file lies in the saved file's folder or below it, else the full path.
        /// </summary>
        internal string ToWrite(string savingPath)
        {
            string full = FullFileName ?? string.Empty;
            if (Written != null && string.Equals(DocumentFile.Resolve(savingPath, Written), full, StringComparison.OrdinalIgnoreCase))
            {
                return Written;
            }
            string folder = System.IO.Path.GetDirectoryName(savingPath) ?? string.Empty;
            if (folder.Length > 0 && full.Length > folder.Length + 1
                && full.StartsWith(folder, StringComparison.OrdinalIgnoreCase)
                && (full[folder.Length] == System.IO.Path.DirectorySeparatorChar || full[folder.Length] == System.IO.Path.AltDirectorySeparatorChar))
            {
                return full.Substring(folder.Length + 1);
            }
            return full;
        }
    }

    /// <summary>The file on disk behind a document, with the files it refers to.</summary>
    public partial class File
    {
        private readonly _Document _document;

        internal File(_Document document)
        {
            _document = document;
        }

        public string FullFileName
        {
            get { return _document.FullFileName; }
        }

        /// <summary>Every file the document refers to directly, each once.</summary>
        public FileDescriptors ReferencedFileDescriptors
        {
            get
            {
                var list = new List<FileDescriptor>();
                foreach (FileLink link in Distinct(_document))
                {
                    list.Add(new FileDescriptor(_document, link));
                }
                return new FileDescriptors(list);
            }
        }

        /// <summary>Every document file the document refers to, directly or through another, each once.</summary>
        public IEnumerable AllReferencedFiles
        {
            get
            {
                var files = new List<File>();
                foreach (Document document in _document.AllReferencedDocuments)
                {
                    files.Add(document.File);
                }
                return files;
            }
        }

        internal static List<FileLink> Distinct(_Document document)
        {
            var result = new List<FileLink>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (FileLink link in document.Links())
            {
                string path = link.FullFileName;
                if (!string.IsNullOrEmpty(path) && seen.Add(path))
                {
                    result.Add(link);
                }
            }
            return result;
        }
    }

    /// <summary>A list of file descriptors, 1-based.</summary>
    public partial class FileDescriptors : IEnumerable
    {
        private readonly List<FileDescriptor> _items;

        internal FileDescriptors(List<FileDescriptor> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public FileDescriptor this[int index]
        {
            get
            {
                // A bad index throws ArgumentOutOfRangeException in this stub, where Inventor's
                // COM collections fail with a COMException.
                if (index < 1 || index > _items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The list holds " + _items.Count + " file(s).");
                }
                return _items[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>One file a document refers to.</summary>
    public partial class FileDescriptor
    {
        private readonly _Document _owner;
        private readonly FileLink _link;
        private string _path;

        internal FileDescriptor(_Document owner, FileLink link)
        {
            _owner = owner;
            _link = link;
            _path = link.FullFileName;
        }

        public string FullFileName
        {
            get { return _path; }
        }

        /// <summary>True when the file cannot be found (or, for a model, could not be opened).</summary>
        public bool ReferenceMissing
        {
            get { return _link.IsModel ? _link.Target == null : !System.IO.File.Exists(_path); }
        }

        /// <summary>Points every reference the document holds to this file at another file.</summary>
        public void ReplaceReference(string FullFileName)
        {
            // Any path is accepted here, unlike Inventor, which refuses a file that does not share
            // the replaced file's lineage.
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                throw new ArgumentException("No file name given.", "FullFileName");
            }
            string path = System.IO.Path.GetFullPath(FullFileName);
            _owner.ReplaceLinks(_path, path);
            _path = path;
        }
    }

    /// <summary>The files a document refers to, with the documents behind them, 1-based.</summary>
    public partial class ReferencedFileDescriptors : IEnumerable
    {
        private readonly List<ReferencedFileDescriptor> _items = new List<ReferencedFileDescriptor>();

        internal ReferencedFileDescriptors(_Document document)
        {
            foreach (FileLink link in File.Distinct(document))
            {
                _items.Add(new ReferencedFileDescriptor(document, link));
            }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ReferencedFileDescriptor this[int index]
        {
            get
            {
                if (index < 1 || index > _items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The document refers to " + _items.Count + " file(s).");
                }
                return _items[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public partial class ReferencedFileDescriptor
    {
        private readonly _Document _owner;
        private readonly FileLink _link;
        private readonly FileDescriptor _file;

        internal ReferencedFileDescriptor(_Document owner, FileLink link)
        {
            _owner = owner;
            _link = link;
            _file = new FileDescriptor(owner, link);
        }

        public string FullFileName
        {
            get { return _file.FullFileName; }
        }

        /// <summary>The descriptor of the document behind the reference; null for a file that is no model.</summary>
        public DocumentDescriptor DocumentDescriptor
        {
            get { return _link.IsModel ? new DocumentDescriptor(_owner, _link) : null; }
        }

        /// <summary>Relinks the reference to another file, as a missing file is resolved.</summary>
        public void PutLogicalFileNameUsingFull(string FullFileName)
        {
            _file.ReplaceReference(FullFileName);
        }
    }

    /// <summary>Describes a referenced document: its name, the document once open, the file behind it.</summary>
    public partial class DocumentDescriptor
    {
        private readonly _Document _owner;
        private readonly FileLink _link;

        internal DocumentDescriptor(_Document owner, FileLink link)
        {
            _owner = owner;
            _link = link;
        }

        public string FullDocumentName
        {
            get { return _link.FullFileName; }
        }

        /// <summary>The open document; null while the file cannot be found.</summary>
        public object ReferencedDocument
        {
            get { return _link.Target; }
        }

        public FileDescriptor ReferencedFileDescriptor
        {
            get { return new FileDescriptor(_owner, _link); }
        }
    }

    /// <summary>A list of documents, 1-based.</summary>
    public partial class DocumentsEnumerator : IEnumerable
    {
        private readonly List<Document> _items;

        internal DocumentsEnumerator(List<Document> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public Document this[int index]
        {
            get
            {
                if (index < 1 || index > _items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The list holds " + _items.Count + " document(s).");
                }
                return _items[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>What Inventor knows about files across the open documents.</summary>
    public partial class FileManager
    {
        private readonly Application _application;

        internal FileManager(Application application)
        {
            _application = application;
        }

        /// <summary>How many open documents refer to the file.</summary>
        public int ReferencedDocumentCount(string FullFileName)
        {
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                throw new ArgumentException("No file name given.", "FullFileName");
            }
            return _application.Documents.CountReferencing(System.IO.Path.GetFullPath(FullFileName));
        }
    }

    public enum DocumentInterestTypeEnum
    {
        kGeneratedDocumentInterest
    }

    /// <summary>The add-ins that take an interest in a document (interest.&lt;id&gt; in the file), 1-based.</summary>
    public partial class DocumentInterests : IEnumerable
    {
        private readonly List<DocumentInterest> _items = new List<DocumentInterest>();

        internal DocumentInterests() { }

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal List<DocumentInterest> Items
        {
            get { return _items; }
        }

        /// <summary>Whether an add-in of that client id (or an interest of that name) marks the document.</summary>
        public bool HasInterest(string ClientId)
        {
            return _items.Exists(i => string.Equals(i.ClientId, ClientId, StringComparison.OrdinalIgnoreCase)
                                      || string.Equals(i.Name, ClientId, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>One add-in's interest in a document: Frame Generator and the Design Accelerator mark what they made.</summary>
    public partial class DocumentInterest
    {
        internal DocumentInterest(string id, string clientId, string name)
        {
            Id = id;
            ClientId = clientId;
            Name = name;
        }

        internal string Id { get; }

        public string ClientId { get; }

        public string Name { get; }

        public DocumentInterestTypeEnum InterestType
        {
            // Always the generated-document type in this stub, unlike Inventor, which reports each
            // interest's own type.
            get { return DocumentInterestTypeEnum.kGeneratedDocumentInterest; }
        }
    }
}

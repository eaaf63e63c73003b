// Stand-in for Autodesk Inventor's API: component definitions and an assembly's occurrences.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>The model content of a part or an assembly.</summary>
    public abstract partial class ComponentDefinition
    {
        internal ComponentDefinition(Document document)
        {
            Document = document;
        }

        /// <summary>The document that holds this definition.</summary>
        public object Document { get; }
    }

    public partial class PartComponentDefinition : ComponentDefinition
    {
        internal PartComponentDefinition(PartDocument document) : base(document) { }
    }

    public partial class AssemblyComponentDefinition : ComponentDefinition
    {
        internal AssemblyComponentDefinition(AssemblyDocument document) : base(document)
        {
            Occurrences = new ComponentOccurrences();
        }

        public ComponentOccurrences Occurrences { get; }
    }

    /// <summary>The occurrences placed in an assembly, 1-based.</summary>
    public partial class ComponentOccurrences : IEnumerable
    {
        private readonly List<ComponentOccurrence> _occurrences = new List<ComponentOccurrence>();

        internal ComponentOccurrences() { }

        public int Count
        {
            get { return _occurrences.Count; }
        }

        public ComponentOccurrence this[int index]
        {
            get
            {
                if (index < 1 || index > _occurrences.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The assembly holds " + _occurrences.Count + " occurrence(s).");
                }
                return _occurrences[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _occurrences.GetEnumerator();
        }

        internal void Add(ComponentOccurrence occurrence)
        {
            _occurrences.Add(occurrence);
        }
    }

    /// <summary>One placed component of an assembly: a name and the document it places.</summary>
    public partial class ComponentOccurrence
    {
        internal ComponentOccurrence(string id, string filePath, string fullPath, string name)
        {
            Id = id;
            FilePath = filePath;
            FullPath = fullPath;
            Name = name;
        }

        /// <summary>The occurrence's id in the file (occ.&lt;id&gt;.*).</summary>
        internal string Id { get; }

        /// <summary>The placed document's path as the file writes it (relative to the assembly or absolute).</summary>
        internal string FilePath { get; }

        /// <summary>The placed document's full path.</summary>
        internal string FullPath { get; }

        /// <summary>The placed document once open; null when its file cannot be found.</summary>
        internal Document PlacedDocument { get; set; }

        public string Name { get; internal set; }

        /// <summary>The placed document's definition; null when its file cannot be found.</summary>
        public ComponentDefinition Definition
        {
            get
            {
                var part = PlacedDocument as PartDocument;
                if (part != null)
                {
                    return part.ComponentDefinition;
                }
                var assembly = PlacedDocument as AssemblyDocument;
                return assembly == null ? null : assembly.ComponentDefinition;
            }
        }
    }
}

// Stand-in for Autodesk Inventor's API: design projects (where a job's files live) and command definitions.
// The active project is "Default" (no file, no folders) until the host activates a project file: the stand-in's
// .ipj is a text file in the document format with workspace=, library.<id>=<name>|<path>,
// workgroup.<id>=<name>|<path>, contentcenter= and templates= (paths relative to the .ipj, or absolute).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    public partial class DesignProjectManager
    {
        internal DesignProjectManager()
        {
            ActiveDesignProject = new DesignProject("Default", string.Empty);
        }

        public DesignProject ActiveDesignProject { get; private set; }

        /// <summary>Reads a stand-in project file and makes it the active project (for the host).</summary>
        internal DesignProject ActivateFile(string path)
        {
            string full = System.IO.Path.GetFullPath(path);
            var project = new DesignProject(System.IO.Path.GetFileNameWithoutExtension(full), full);
            string folder = System.IO.Path.GetDirectoryName(full);
            foreach (KeyValuePair<string, string> entry in DocumentFile.ReadPairs(full))
            {
                string key = entry.Key;
                string value = entry.Value.Trim();
                if (key == "workspace")
                {
                    project.WorkspacePath = DocumentFile.Resolve(full, value);
                }
                else if (key == "contentcenter")
                {
                    project.ContentCenterPath = DocumentFile.Resolve(full, value);
                }
                else if (key == "templates")
                {
                    project.TemplatesPath = DocumentFile.Resolve(full, value);
                }
                else if (key.StartsWith("library.", StringComparison.Ordinal) || key.StartsWith("workgroup.", StringComparison.Ordinal))
                {
                    int bar = value.IndexOf('|');
                    string name = bar < 0 ? System.IO.Path.GetFileName(value) : value.Substring(0, bar).Trim();
                    string where = DocumentFile.Resolve(full, bar < 0 ? value : value.Substring(bar + 1).Trim());
                    (key.StartsWith("library.", StringComparison.Ordinal) ? project.LibraryPaths : project.WorkgroupPaths)
                        .Items.Add(new ProjectPath(name, where));
                }
            }
            ActiveDesignProject = project;
            return project;
        }
    }

    /// <summary>A design project: its file and the folders it names (full paths; empty when not set).</summary>
    public partial class DesignProject
    {
        internal DesignProject(string name, string fullFileName)
        {
            Name = name;
            FullFileName = fullFileName;
            WorkspacePath = string.Empty;
            ContentCenterPath = string.Empty;
            TemplatesPath = string.Empty;
            LibraryPaths = new ProjectPaths();
            WorkgroupPaths = new ProjectPaths();
        }

        public string Name { get; }

        public string FullFileName { get; }

        public string WorkspacePath { get; internal set; }

        public string ContentCenterPath { get; internal set; }

        /// <summary>The project's templates folder (templates= in the project file); empty when not set.</summary>
        public string TemplatesPath { get; internal set; }

        public ProjectPaths LibraryPaths { get; }

        public ProjectPaths WorkgroupPaths { get; }

        /// <summary>A file of that name in the workspace, a workgroup or a library folder; null when none has it.</summary>
        internal string Locate(string fileName)
        {
            var folders = new List<string> { WorkspacePath };
            folders.AddRange(WorkgroupPaths.Items.ConvertAll(p => p.Path));
            folders.AddRange(LibraryPaths.Items.ConvertAll(p => p.Path));
            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
                {
                    continue;
                }
                string candidate = System.IO.Path.Combine(folder, fileName);
                if (System.IO.File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }
    }

    /// <summary>A project's named folders, 1-based.</summary>
    public partial class ProjectPaths : IEnumerable
    {
        private readonly List<ProjectPath> _paths = new List<ProjectPath>();

        internal ProjectPaths() { }

        public int Count
        {
            get { return _paths.Count; }
        }

        public ProjectPath this[int index]
        {
            get { return Lists.Item(_paths, index, "path"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _paths.GetEnumerator();
        }

        internal List<ProjectPath> Items
        {
            get { return _paths; }
        }
    }

    public partial class ProjectPath
    {
        internal ProjectPath(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }

        public string Path { get; }
    }

    public partial class CommandManager
    {
        private ControlDefinitions _controlDefinitions;

        /// <summary>Inventor's commands by internal name.</summary>
        public ControlDefinitions ControlDefinitions
        {
            get { return _controlDefinitions ?? (_controlDefinitions = new ControlDefinitions(this)); }
        }

        /// <summary>The selection priority the last priority command set (its internal name).</summary>
        internal string SelectionPriority { get; set; }

        internal Application Application { get; set; }
    }

    /// <summary>
    /// Inventor's commands, found by internal name. Any name gives a definition; Execute of the selection priority
    /// commands (App...PriorityWrapperCmd in any document, Part...PriorityCmd in a part) records the priority,
    /// other commands do nothing.
    /// </summary>
    public partial class ControlDefinitions
    {
        private readonly CommandManager _manager;
        private readonly Dictionary<string, ControlDefinition> _definitions =
            new Dictionary<string, ControlDefinition>(StringComparer.Ordinal);

        internal ControlDefinitions(CommandManager manager)
        {
            _manager = manager;
        }

        public ControlDefinition this[object Index]
        {
            get
            {
                string name = Convert.ToString(Index);
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException("No command name given.", "Index");
                }
                ControlDefinition definition;
                if (!_definitions.TryGetValue(name, out definition))
                {
                    definition = new ControlDefinition(_manager, name);
                    _definitions.Add(name, definition);
                }
                return definition;
            }
        }
    }

    public partial class ControlDefinition
    {
        private readonly CommandManager _manager;

        internal ControlDefinition(CommandManager manager, string internalName)
        {
            _manager = manager;
            InternalName = internalName;
        }

        public string InternalName { get; }

        /// <summary>A part's selection commands are enabled only while a part is active; the others always.</summary>
        public bool Enabled
        {
            get
            {
                if (InternalName.StartsWith("Part", StringComparison.Ordinal) && InternalName.EndsWith("PriorityCmd", StringComparison.Ordinal))
                {
                    Application application = _manager.Application;
                    return application != null && application.ActiveDocument is PartDocument;
                }
                return true;
            }
        }

        public void Execute()
        {
            if (!Enabled)
            {
                throw new InvalidOperationException(InternalName + " is not available now.");
            }
            if (InternalName.EndsWith("PriorityWrapperCmd", StringComparison.Ordinal) || InternalName.EndsWith("PriorityCmd", StringComparison.Ordinal))
            {
                _manager.SelectionPriority = InternalName;
            }
        }
    }
}

// Stand-in for Autodesk Inventor's API: the application object and the add-in contract.
// Plain classes named as BrareTro's code names them, holding only the members that code calls.
using System;
using System.Runtime.CompilerServices;

// The host stand-in raises the user's selection through an internal hook.
[assembly: InternalsVisibleTo("InventorHost")]

namespace Inventor
{
    /// <summary>The running Inventor session: documents, views, colour schemes, events, dockable windows.</summary>
    public partial class Application
    {
        private Document _activeDocument;

        public Application()
        {
            Documents = new Documents(this);
            ApplicationEvents = new ApplicationEvents();
            CommandManager = new CommandManager(this);
            UserInterfaceManager = new UserInterfaceManager();
            ColorSchemes = new ColorSchemes(this);
            DisplayOptions = new DisplayOptions();
            ThemeManager = new ThemeManager();
            TransientGeometry = new TransientGeometry();
            TransientObjects = new TransientObjects();
            FileOptions = new FileOptions();
            ApplicationAddIns = new ApplicationAddIns(this);
            DesignProjectManager = new DesignProjectManager();
            FileManager = new FileManager(this);
        }

        public Documents Documents { get; }

        /// <summary>The document in front, or null when none is open.</summary>
        public Document ActiveDocument
        {
            get { return _activeDocument; }
        }

        /// <summary>The active document's first window, or null when no document is open.</summary>
        public View ActiveView
        {
            get { return _activeDocument == null || _activeDocument.Views.Count == 0 ? null : _activeDocument.Views[1]; }
        }

        public ApplicationEvents ApplicationEvents { get; }
        public CommandManager CommandManager { get; }
        public UserInterfaceManager UserInterfaceManager { get; }
        public ColorSchemes ColorSchemes { get; }
        public ColorScheme ActiveColorScheme { get; internal set; }
        public DisplayOptions DisplayOptions { get; }
        public ThemeManager ThemeManager { get; }
        public TransientGeometry TransientGeometry { get; }
        public TransientObjects TransientObjects { get; }
        public FileOptions FileOptions { get; }

        /// <summary>The add-ins Inventor ships: the file translators and the 3D PDF publisher.</summary>
        public ApplicationAddIns ApplicationAddIns { get; }

        public DesignProjectManager DesignProjectManager { get; }

        public FileManager FileManager { get; }

        /// <summary>When true Inventor shows no prompts.</summary>
        public bool SilentOperation { get; set; }

        /// <summary>Brings a document to the front, raising OnActivateDocument before and after.</summary>
        internal void Activate(Document document)
        {
            if (document == null || ReferenceEquals(document, _activeDocument))
            {
                return;
            }
            document.Explicit = true;
            if (document.Views.Count == 0)
            {
                document.Views.Add();
            }
            ApplicationEvents.RaiseActivateDocument(document, EventTimingEnum.kBefore);
            _activeDocument = document;
            ApplicationEvents.RaiseActivateDocument(document, EventTimingEnum.kAfter);
        }

        /// <summary>After the active document lost its last window: the last one that has a window comes to the front.</summary>
        internal void ActivateAnother(Document leaving)
        {
            if (!ReferenceEquals(leaving, _activeDocument))
            {
                return;
            }
            _activeDocument = null;
            Document next = null;
            foreach (Document document in Documents)
            {
                if (!ReferenceEquals(document, leaving) && document.Views.Count > 0)
                {
                    next = document;
                }
            }
            if (next != null)
            {
                Activate(next);
            }
        }
    }

    /// <summary>What Inventor calls in an add-in: the class named in its .addin file implements it.</summary>
    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite AddInSiteObject, bool FirstTime);
        void Deactivate();
        void ExecuteCommand(int CommandID);
        object Automation { get; }
    }

    /// <summary>What Inventor hands an add-in at activation.</summary>
    public partial class ApplicationAddInSite
    {
        public ApplicationAddInSite(Application application)
        {
            Application = application;
        }

        public Application Application { get; }
    }

    /// <summary>File locations Inventor offers.</summary>
    public partial class FileOptions
    {
        internal FileOptions() { }

        /// <summary>The folder drawing and model templates are offered from (the host sets it).</summary>
        public string TemplatesPath { get; set; }
    }

    public partial class DisplayOptions
    {
        internal DisplayOptions()
        {
            DisplayQuality = DisplayQualityEnum.kSmoothDisplayQuality;
            AreTexturesOn = true;
        }

        public DisplayQualityEnum DisplayQuality { get; set; }
        public bool AreTexturesOn { get; set; }
    }

    public enum DisplayQualityEnum
    {
        kRoughDisplayQuality,
        kMediumDisplayQuality,
        kSmoothDisplayQuality,
        kSmootherDisplayQuality
    }

    /// <summary>Inventor's user-interface theme ("LightTheme" or "DarkTheme"; the host's theme choice sets it).</summary>
    public partial class ThemeManager
    {
        internal ThemeManager()
        {
            ActiveTheme = new InterfaceTheme("LightTheme");
        }

        public InterfaceTheme ActiveTheme { get; internal set; }
    }

    /// <summary>One user-interface theme (Inventor's own type is named Theme; the add-in has a Theme class of its own).</summary>
    public partial class InterfaceTheme
    {
        internal InterfaceTheme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

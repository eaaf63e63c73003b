using System;
using System.Collections.Generic;
using Inventor;

namespace BrareTro.Cad
{
    /// <summary>
    /// One of the eight Selection Priority filters Inventor's own dropdown exposes. Glyphs are
    /// Segoe MDL2 codepoints.
    /// </summary>
    public sealed class SelectionFilterMode
    {
        public SelectionFilterMode(string id, string displayName, string glyph, string commandInternalName)
        {
            Id = id;
            DisplayName = displayName;
            Glyph = glyph;
            CommandInternalName = commandInternalName;
        }

        public string Id { get; private set; }

        public string DisplayName { get; private set; }

        public string Glyph { get; private set; }

        /// <summary>Inventor's own CommandManager.ControlDefinitions name for this filter.</summary>
        public string CommandInternalName { get; private set; }
    }

    /// <summary>
    /// Executes one of Inventor's stock Selection Priority commands on request, and remembers which
    /// one it was last asked for so a chip row can show what is currently applied without polling
    /// for it. A filter picked from Inventor's own dropdown is not observed here.
    /// </summary>
    public sealed class SelectionModeController
    {
        public static readonly SelectionFilterMode Component = new SelectionFilterMode("component", "Component Priority", "\uEA86", "AppComponentPriorityWrapperCmd");
        public static readonly SelectionFilterMode Part = new SelectionFilterMode("part", "Part Priority", "\uE81E", "AppLeafPriorityWrapperCmd");
        public static readonly SelectionFilterMode Feature = new SelectionFilterMode("feature", "Feature Priority", "\uE9F5", "AppFeaturePriorityWrapperCmd");
        public static readonly SelectionFilterMode Body = new SelectionFilterMode("body", "Body Priority", "\uE81E", "AppBodyPriorityWrapperCmd");
        public static readonly SelectionFilterMode FacesAndEdges = new SelectionFilterMode("facesedges", "Select Faces and Edges", "\uF16D", "PartSelectFacesAndEdgePriorityCmd");
        public static readonly SelectionFilterMode SketchElements = new SelectionFilterMode("sketch", "Select Sketch Features", "\uE70F", "PartSelectSketchElementsPriorityCmd");
        public static readonly SelectionFilterMode Groups = new SelectionFilterMode("groups", "Select Groups", "\uE738", "PartSelectGroupsPriorityCmd");
        public static readonly SelectionFilterMode Annotation = new SelectionFilterMode("annotation", "Annotation Priority", "\uE7C3", "AppAnnotationPriorityWrapperCmd");

        private static readonly SelectionFilterMode[] AllModes = new[]
        {
            Component, Part, Feature, Body, FacesAndEdges, SketchElements, Groups, Annotation
        };

        private readonly Application _application;
        private string _activeModeId;

        public SelectionModeController(Application application)
        {
            if (application == null) { throw new ArgumentNullException("application"); }
            _application = application;
        }

        /// <summary>Id of the FilterMode most recently passed to Activate, or null.</summary>
        public string ActiveModeId
        {
            get { return _activeModeId; }
        }

        /// <summary>
        /// Raised after Activate succeeds and after ClearHighlight.
        /// </summary>
        public event EventHandler ActiveModeChanged;

        /// <summary>
        /// The filters whose command exists and is enabled in this running Inventor instance.
        /// Queried fresh each call rather than cached at construction.
        /// </summary>
        public IReadOnlyList<SelectionFilterMode> GetAvailableModes()
        {
            var result = new List<SelectionFilterMode>();
            ControlDefinitions definitions;
            try
            {
                definitions = _application.CommandManager.ControlDefinitions;
            }
            catch (Exception)
            {
                return result;
            }

            foreach (var mode in AllModes)
            {
                if (IsEnabled(definitions, mode.CommandInternalName)) { result.Add(mode); }
            }
            return result;
        }

        private static bool IsEnabled(ControlDefinitions definitions, string internalName)
        {
            try
            {
                var def = definitions[internalName];
                return def != null && def.Enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Executes the filter's own command. Returns false (and leaves ActiveModeId untouched) when
        /// the command is missing or currently disabled in this context.
        /// </summary>
        public bool Activate(SelectionFilterMode mode)
        {
            if (mode == null) { return false; }
            try
            {
                var definition = _application.CommandManager.ControlDefinitions[mode.CommandInternalName];
                if (definition == null || !definition.Enabled) { return false; }

                definition.Execute();
                _activeModeId = mode.Id;
                RaiseChanged();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Records that no chip should read as active right now. No Inventor command is executed.
        /// </summary>
        public void ClearHighlight()
        {
            _activeModeId = null;
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            var handler = ActiveModeChanged;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }
    }
}

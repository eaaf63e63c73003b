/*
 * A docked Inventor panel that works out one part or assembly to act on and proposes a new file
 * name for it. It then either renames that document so every use follows, or copies it and points
 * only the selected component at the copy. A browser selection is preferred over the active
 * document, and the name comes from a naming profile or, with Dynamic on, from the source's own
 * name. Each option is written to ShellSettings and saved as soon as it changes, and the
 * constructor reads them back. Inventor's selection and activation events refresh the source line
 * and preview while the panel is showing.
 */
using Inventor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;
using Application = Inventor.Application;
using Point = Inventor.Point;
using View = Inventor.View;
using Path = System.IO.Path;
using File = System.IO.File;
using Environment = System.Environment;
using Theme = BrareTro.Ui.Theme;

namespace BrareTro.Panels.Rename
{
    /// <summary>
    /// Rename panel. The new name comes from the naming profile picked in the
    /// list or, with Dynamic on, from the source part itself. With Rename all
    /// on, the document is renamed and every use follows; otherwise only the
    /// selected component is switched over to a copy. The file is written into
    /// the source folder, the standard folder or the common parts folder.
    /// </summary>
    public sealed partial class RenamePanelUc : UserControl
    {
        /// <summary>
        /// Null when the panel is built through the parameterless constructor, which is why most
        /// handlers return early on a null _settings or _backend.
        /// </summary>
        private readonly Application _application;
        private readonly ShellSettings _settings;
        private readonly InventorBackend _backend;

        /// <summary>
        /// One document the panel can act on: the active one, or the
        /// component selected in the browser.
        /// </summary>
        private sealed class SourceDocument
        {
            public Document Document { get; set; }
            public string FullPath { get; set; }
            /// <summary>
            /// True when the document came from the browser selection; the source line shows
            /// "[selected]" instead of "[active]".
            /// </summary>
            public bool FromSelection { get; set; }
            public bool IsAssembly { get; set; }
            public string Kind { get { return IsAssembly ? "Assembly" : "Part"; } }
            /// <summary>
            /// Set only for a browser selection. RenameSelected refuses to run without it, because
            /// the copy is switched in through this occurrence.
            /// </summary>
            public ComponentOccurrence Occurrence { get; set; }
            /// <summary>
            /// Empty for an unsaved document or for a path that Path rejects. For example,
            /// "C:\Work\Bracket.ipt" gives "C:\Work".
            /// </summary>
            public string Folder
            {
                get
                {
                    if (string.IsNullOrEmpty(FullPath)) return string.Empty;
                    try { return Path.GetDirectoryName(FullPath); }
                    catch (Exception) { return string.Empty; }
                }
            }
            /// <summary>
            /// The file name without folder or extension, so "C:\Work\Bracket.ipt" gives "Bracket".
            /// Empty when unsaved, which callers read as "no name to start from".
            /// </summary>
            public string BareName
            {
                get
                {
                    if (string.IsNullOrEmpty(FullPath)) return string.Empty;
                    try { return Path.GetFileNameWithoutExtension(FullPath); }
                    catch (Exception) { return string.Empty; }
                }
            }
        }

        // The last name the panel filled in itself. Anything else was typed by hand.
        private string _autoFilledName = string.Empty;
        /// <summary>
        /// Guards against subscribing twice and against unsubscribing when the subscription never
        /// succeeded.
        /// </summary>
        private bool _eventsHooked;
        /// <summary>
        /// The FullPath seen on the last refresh. It is compared case-insensitively to tell whether
        /// a different document is now the source.
        /// </summary>
        private string _lastSourcePath;
        /// <summary>
        /// Set while code changes the profile list or the Dynamic switch itself, so their handlers
        /// neither save settings nor refill the name box.
        /// </summary>
        private bool _loading;

        private IContainer components = null;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelSource;
        private System.Windows.Forms.Label labelGroupCaption;
        private ThemedListBox listGroups;
        private System.Windows.Forms.Label labelPreviewCaption;
        private ThemedTextBox textNewName;
        private ThemedButton buttonRevision;
        private ToggleSwitch checkDynamic;
        private System.Windows.Forms.Label labelDestCaption;
        private ThemedRadio radioPartFolder;
        private ThemedRadio radioStandard;
        private ThemedRadio radioCommon;
        private System.Windows.Forms.Label labelPartFolderCaption;
        private ThemedTextBox textPartFolder;
        private System.Windows.Forms.Label labelStandardCaption;
        private ThemedTextBox textDestination;
        private ThemedButton buttonBrowse;
        private System.Windows.Forms.Label labelCommonCaption;
        private ThemedTextBox textCommon;
        private ThemedButton buttonBrowseCommon;
        private ToggleSwitch checkProcessDrawing;
        private ToggleSwitch checkRenameAll;
        private ToggleSwitch checkMainAssembly;
        private ThemedTextBox textMainAssembly;
        private ThemedButton buttonBrowseMain;
        private System.Windows.Forms.TableLayoutPanel tableMain;
        private System.Windows.Forms.TableLayoutPanel tableRoot;
        private System.Windows.Forms.TableLayoutPanel tableName;
        private System.Windows.Forms.FlowLayoutPanel flowRadios;
        private System.Windows.Forms.TableLayoutPanel tableDest;
        private System.Windows.Forms.TableLayoutPanel tableCommon;
        private System.Windows.Forms.TableLayoutPanel tableBottom;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelPreview;
        private ThemedButton buttonApply;
        private ThemedButton buttonRenameProject;

        /// <summary>
        /// Builds only the controls. With no settings or backend, the handlers and refresh methods
        /// return early on their null checks.
        /// </summary>
        public RenamePanelUc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters. Saved values go into the controls first, and setting a toggle may run
        /// its designer handler, which saves the same value back. The destination radio is restored
        /// before the profiles are loaded, so its handler finds no selected profile and does not
        /// refill the name. The source is resolved only after that, so the first suggestion uses
        /// the active profile.
        /// </summary>
        public RenamePanelUc(Application application, ShellSettings settings) : this()
        {
            _application = application;
            _settings = settings;
            _backend = new InventorBackend(application);

            textDestination.Text = _settings.RenameDestinationFolder ?? string.Empty;
            textCommon.Text = _settings.RenameCommonPartsFolder ?? string.Empty;
            checkProcessDrawing.Checked = _settings.RenameProcessDrawing;
            checkRenameAll.Checked = _settings.RenameAll;
            textMainAssembly.Text = _settings.RenameMainAssemblyPath ?? string.Empty;
            checkMainAssembly.Checked = _settings.RenameUpdateMainAssembly;
            // Called directly because assigning a Checked value equal to the current one raises no
            // CheckedChanged, so the enabled state would otherwise stay as the designer left it.
            UpdateMainAssemblyState();

            _loading = true;
            // Without _loading, the handler would save and call FillName before the profile list
            // exists.
            try { checkDynamic.Checked = _settings.RenameDynamic; } finally { _loading = false; }
            RestoreDestinationChoice();
            ReloadProfiles();

            RefreshSource();
            HookInventorEvents();
            // Profiles may be edited on another page while this one is hidden, so the list is
            // compared again each time the panel becomes visible.
            VisibleChanged += (s, e) => { if (Visible) RefreshProfiles(); };

            textNewName.TextChanged += (s, e) => UpdatePreview();
            // Each control is hooked through whichever of CheckBox or RadioButton it turns out to
            // be; a control that is neither gets no preview handler from this loop.
            foreach (var checkbox in new[] { checkRenameAll, checkProcessDrawing, checkMainAssembly, (Control)radioPartFolder, radioStandard, radioCommon })
            {
                var cb = checkbox as CheckBox; if (cb != null) cb.CheckedChanged += (s, e) => UpdatePreview();
                var rb = checkbox as RadioButton; if (rb != null) rb.CheckedChanged += (s, e) => UpdatePreview();
            }
            UpdatePreview();

            buttonRenameProject.Description = UiLanguage.T("Opens the project-wide Data Copy and bulk renaming tool.");

            // Detaches from Inventor's events so Inventor no longer calls into a disposed control.
            Disposed += (s, e) => UnhookInventorEvents();
        }

        /// <summary>
        /// The folder the new or renamed file is written into: the standard
        /// folder or the common-parts folder when one of them is chosen,
        /// otherwise the source document's own folder. Null when the option is
        /// selected but its folder has never been set.
        /// </summary>
        private string DestinationFor(SourceDocument source)
        {
            // Checked in the order Common, then Standard, then source folder. The settings value
            // comes back as stored, possibly null or empty, so every caller checks it with
            // IsNullOrWhiteSpace.
            if (radioCommon.Checked) return _settings.RenameCommonPartsFolder;
            if (radioStandard.Checked) return _settings.RenameDestinationFolder;
            return source == null ? null : source.Folder;
        }

        /// <summary>Name of the option the user has chosen, for the message boxes.</summary>
        private string SelectedDestinationLabel
        {
            get
            {
                if (radioCommon.Checked) return UiLanguage.T("Common parts");
                if (radioStandard.Checked) return UiLanguage.T("Standard");
                return UiLanguage.T("Source folder");
            }
        }

        /// <summary>
        /// Any value other than "Common" or "Standard", including null, falls back to the source
        /// folder. Setting Checked runs destinationChoice_CheckedChanged, which writes the
        /// normalised value back to settings.
        /// </summary>
        private void RestoreDestinationChoice()
        {
            string choice = _settings.RenameDestinationChoice;
            if (string.Equals(choice, "Common", StringComparison.OrdinalIgnoreCase))
                radioCommon.Checked = true;
            else if (string.Equals(choice, "Standard", StringComparison.OrdinalIgnoreCase))
                radioStandard.Checked = true;
            else
                radioPartFolder.Checked = true;
        }

        /// <summary>
        /// Inventor raises its events whether or not the panel is on screen, so refreshes need both
        /// a host and visibility.
        /// </summary>
        private bool IsShowing
        {
            get { return Parent != null && Visible; }
        }

        // --- the designer's handlers: profile picker and the new name's editor -----

        private void listGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            // ReloadProfiles clears and refills the list under _loading; each of those index
            // changes must not save or refill.
            if (_loading || _settings == null) return;

            var profile = SelectedProfile;
            // Saves only when the profile really changed, so selecting the same entry again does
            // not write the settings file.
            if (profile != null && !string.Equals(_settings.ActiveNamingProfileId, profile.Id, StringComparison.Ordinal))
            {
                _settings.ActiveNamingProfileId = profile.Id;
                _settings.Save();
            }

            // Forced because picking a profile is an explicit request, so it replaces even a typed
            // name.
            FillFromProfile(true);
        }

        private void checkDynamic_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            _settings.RenameDynamic = checkDynamic.Checked;
            _settings.Save();
            // Forced so that turning Dynamic on or off immediately replaces the box with the
            // source's name or the profile's name.
            FillName(true);
        }

        /// <summary>
        /// One revision further along from what is in the box, or from the part.
        /// No profile selected means nothing to do.
        /// </summary>
        private void buttonRevision_Click(object sender, EventArgs e)
        {
            var profile = SelectedProfile;
            if (profile == null) { Warn(UiLanguage.T("Add a naming profile first (Profiles sub-page).")); return; }

            // Starts from the box. If the box is empty, it starts from the resolved source's name,
            // and if that is unsaved too, it warns.
            string start = (textNewName.Text ?? string.Empty).Trim();
            if (start.Length == 0)
            {
                var source = ResolveSource();
                if (source.Ok) start = source.Value.BareName;
            }
            if (start.Length == 0) { Warn(UiLanguage.T("Type a name, or select a part, first.")); return; }

            // NextRevisionName returns null when the profile has no revision suffix, which is
            // reported instead of changing the box.
            string next = profile.NextRevisionName(start);
            if (next == null) { Warn(UiLanguage.F("The profile \"{0}\" has no revision suffix. Set one in the Profiles sub-page.", profile.Name)); return; }

            // Forced, because the result is derived from the box's own content and must replace it
            // even when it was typed.
            SetNameBox(next, true);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            ChooseDestination();
        }

        private void buttonBrowseCommon_Click(object sender, EventArgs e)
        {
            ChooseCommonDestination();
        }

        private void destinationChoice_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the radio being unchecked. Only the newly checked one
            // passes this test, so each switch saves once.
            var radio = sender as RadioButton;
            if (radio == null || !radio.Checked || _settings == null) return;

            // The stored keys "Common", "Standard" and "Part" are what RestoreDestinationChoice
            // reads back.
            _settings.RenameDestinationChoice = ReferenceEquals(radio, radioCommon) ? "Common"
                : (ReferenceEquals(radio, radioStandard) ? "Standard" : "Part");
            _settings.Save();

            // The number next to the name refers to that folder, so the box
            // gets recomputed — but typed names are never replaced.
            if (!checkDynamic.Checked)
                FillFromProfile(false);

            RefreshDestinationHint();
        }

        /// <summary>
        /// Says where the next operation will write, so a wrong folder is caught
        /// before the file is made.
        /// </summary>
        private void RefreshDestinationHint()
        {
            // ValueOr(null) lets the Standard and Common folders be reported even when no source
            // resolves, since DestinationFor ignores the source for those.
            string folder = DestinationFor(ResolveSource().ValueOr(null));
            if (string.IsNullOrWhiteSpace(folder))
            {
                // With the source folder chosen, an empty result means no source; otherwise it
                // means the chosen folder was never set.
                Warn(radioPartFolder.Checked
                    ? UiLanguage.T("Nothing resolved yet, so its folder is unknown — select a part or assembly.")
                    : UiLanguage.F("{0} destination is not set yet — choose a folder.", SelectedDestinationLabel));
                return;
            }

            Inform(UiLanguage.F("Writing into: {0}", folder));
        }

        private void checkProcessDrawing_CheckedChanged(object sender, EventArgs e)
        {
            // Only saves the choice. Apply and RenameSelected read the switch itself when they
            // run.
            if (_settings == null) return;
            _settings.RenameProcessDrawing = checkProcessDrawing.Checked;
            _settings.Save();
        }

        private void checkMainAssembly_CheckedChanged(object sender, EventArgs e)
        {
            UpdateMainAssemblyState();

            if (_settings == null) return;
            _settings.RenameUpdateMainAssembly = checkMainAssembly.Checked;
            _settings.Save();
        }

        /// <summary>
        /// The main-assembly path row is usable only when both Rename all and the main-assembly
        /// switch are on. The switch itself is enabled only with Rename all.
        /// </summary>
        private void UpdateMainAssemblyState()
        {
            // Only meaningful once every use across the design is going to follow.
            checkMainAssembly.Enabled = checkRenameAll.Checked;
            // Disabling the table also disables its Browse button, so a path cannot be picked
            // while the option has no effect.
            tableMain.Enabled = checkRenameAll.Checked && checkMainAssembly.Checked;
        }

        private void buttonBrowseMain_Click(object sender, EventArgs e)
        {
            if (_settings == null) return;

            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = UiLanguage.T("Choose the main assembly");
                dialog.Filter = UiLanguage.T("Assemblies (*.iam)|*.iam");

                string current = _settings.RenameMainAssemblyPath;
                // Opens at the saved file only while it still exists; otherwise the dialog starts
                // at its default location.
                if (!string.IsNullOrEmpty(current) && File.Exists(current))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(current);
                    dialog.FileName = Path.GetFileName(current);
                }

                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                _settings.RenameMainAssemblyPath = dialog.FileName;
                _settings.Save();
                textMainAssembly.Text = dialog.FileName;
                // Choosing a file also turns the update on, and that raises the switch's handler,
                // which saves the flag.
                checkMainAssembly.Checked = true;
            }
        }

        private void checkRenameAll_CheckedChanged(object sender, EventArgs e)
        {
            UpdateMainAssemblyState();
            if (_settings == null) return;
            _settings.RenameAll = checkRenameAll.Checked;
            _settings.Save();
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            // Rename all renames the document itself for every user. Otherwise only the selected
            // component gets a copy.
            if (checkRenameAll.Checked) Apply();
            else RenameSelected();
        }

        private void buttonRenameProject_Click(object sender, EventArgs e)
        {
            using (var dialog = new RenameProjectDialog(_application, _settings))
                dialog.ShowDialog(this);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // A panel docked into a host after construction refreshes at once rather than waiting
            // for the next Inventor event.
            if (Parent != null && _settings != null) RefreshSource();
        }

        private void OnSelect(ObjectsEnumerator justSelectedEntities, ref ObjectCollection moreSelectedEntities,
            SelectionDeviceEnum selectionDevice, Point modelPosition, Point2d viewPosition, View view)
        {
            // Any change to the browser selection can change which document ResolveSource picks.
            if (IsShowing) RefreshSource();
        }

        private void OnUnSelect(ObjectsEnumerator unSelectedEntities, SelectionDeviceEnum selectionDevice,
            Point modelPosition, Point2d viewPosition, View view)
        {
            if (IsShowing) RefreshSource();
        }

        private void OnActivateDocument(_Document documentObject, EventTimingEnum beforeOrAfter,
            NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            // Only the after-notification is used, when the newly activated document is what
            // ActiveDocument returns. The handling code tells Inventor the event was not consumed.
            if (beforeOrAfter == EventTimingEnum.kAfter && IsShowing) RefreshSource();
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        private void HookInventorEvents()
        {
            if (_eventsHooked || _application == null) return;
            try
            {
                // The flag is set only when Follow succeeds. A failure is logged, and the panel
                // then works without automatic refreshes.
                Cad.InventorEvents.Follow(_application, true, OnSelect, OnUnSelect, OnActivateDocument);
                _eventsHooked = true;
            }
            catch (Exception exception) { ErrorLog.Write(exception, "attaching the rename panel to Inventor's events"); }
        }

        private void UnhookInventorEvents()
        {
            if (!_eventsHooked || _application == null) return;
            try
            {
                Cad.InventorEvents.Follow(_application, false, OnSelect, OnUnSelect, OnActivateDocument);
            }
            catch (Exception exception) { ErrorLog.Write(exception, "detaching the rename panel from Inventor's events"); }
            // Cleared even when detaching throws, so a later call does not try again.
            _eventsHooked = false;
        }

        /// <summary>
        /// The document the panel acts on. A part or assembly selected in the
        /// browser wins over the active window, so a part that is not on screen
        /// can still be renamed or cloned. A Failed result means there is
        /// nothing to work with.
        /// </summary>
        private OperationResult<SourceDocument> ResolveSource()
        {
            // Selection is tried before the active document. Every failure carries a message that
            // ends up on the status line or the source line.
            if (_backend == null) return OperationResult<SourceDocument>.Fail(UiLanguage.T("Not connected to Inventor."));

            var selected = FromSelection();
            if (selected != null) return OperationResult<SourceDocument>.Success(selected);

            var active = _backend.Documents.Active();
            if (active.Failed) return OperationResult<SourceDocument>.Fail(UiLanguage.F("Select a component, or open a part or assembly. ({0})", active.Message));

            DocumentTypeEnum type;
            // The COM read can throw; the exception is carried in the result rather than raised.
            try { type = active.Value.DocumentType; }
            catch (Exception exception) { return OperationResult<SourceDocument>.FromError(exception); }

            // Drawings and every other document type are rejected, since only parts and assemblies
            // are renamed here.
            if (type != DocumentTypeEnum.kPartDocumentObject && type != DocumentTypeEnum.kAssemblyDocumentObject)
                return OperationResult<SourceDocument>.Fail(UiLanguage.T("The active document is neither a part nor an assembly."));

            return OperationResult<SourceDocument>.Success(new SourceDocument
            {
                Document = active.Value,
                FullPath = SafeFullFileName(active.Value),
                IsAssembly = type == DocumentTypeEnum.kAssemblyDocumentObject,
                FromSelection = false
            });
        }

        /// <summary>
        /// The part or assembly selected in the browser. Null when nothing
        /// usable is selected.
        /// </summary>
        private SourceDocument FromSelection()
        {
            // Any COM exception in here yields null, so ResolveSource falls back to the active
            // document instead of failing.
            try
            {
                Document active = _application.ActiveDocument;
                if (active == null || active.SelectSet.Count == 0) return null;

                // Inventor collections are 1-based, so this is the first selected item. With
                // several items selected, only the first counts, and it must be a component
                // occurrence.
                ComponentOccurrence occurrence = active.SelectSet[1] as ComponentOccurrence;
                if (occurrence == null) return null;

                // The type is taken from the occurrence, so anything other than a part or assembly
                // is dropped before its definition is touched.
                DocumentTypeEnum type = occurrence.DefinitionDocumentType;
                bool isAssembly = type == DocumentTypeEnum.kAssemblyDocumentObject;
                if (!isAssembly && type != DocumentTypeEnum.kPartDocumentObject) return null;

                var definition = occurrence.Definition;
                if (definition == null) return null;

                Document document = definition.Document as Document;
                if (document == null) return null;

                // The occurrence's own descriptor first: it points at the file of
                // the assembly actually open, while the definition's document can
                // still name the path embedded in the saved assembly.
                string path = null;
                try
                {
                    var descriptor = occurrence.ReferencedDocumentDescriptor;
                    if (descriptor != null) path = descriptor.FullDocumentName;
                }
                catch (Exception) { }
                if (string.IsNullOrEmpty(path)) path = SafeFullFileName(document);

                return new SourceDocument
                {
                    Document = document,
                    Occurrence = occurrence,
                    FullPath = path,
                    IsAssembly = isAssembly,
                    FromSelection = true
                };
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Returns empty when the property read throws; downstream an empty path is treated as
        /// unsaved.
        /// </summary>
        private static string SafeFullFileName(Document document)
        {
            try { return document.FullFileName; }
            catch (Exception) { return string.Empty; }
        }

        // --- UI refresh --------------------------------------------------------------

        /// <summary>
        /// The box is only rebuilt when the list really did change, so neither
        /// typed input nor focus is in the way.
        /// </summary>
        private void RefreshProfiles()
        {
            if (_settings == null) return;

            // The list is kept as the profiles' names in settings order. Example: list [A, B]
            // against settings [A, B, C] differs in count and reloads, while [A, B] against [A, B]
            // keeps the list and its selection.
            bool same = listGroups.Items.Count == _settings.NamingProfiles.Count;
            for (int i = 0; same && i < listGroups.Items.Count; i++)
                same = string.Equals(listGroups.Items[i] as string, _settings.NamingProfiles[i].Name, StringComparison.Ordinal);

            if (!same) ReloadProfiles();

            // The profile's next number may have moved while hidden. Unforced, so a typed name
            // survives.
            if (!checkDynamic.Checked) FillFromProfile(false);
        }

        private void ReloadProfiles()
        {
            if (_settings == null) return;

            // Clearing and refilling raises SelectedIndexChanged several times; _loading keeps
            // those from saving or refilling.
            _loading = true;
            try
            {
                listGroups.Items.Clear();
                foreach (var profile in _settings.NamingProfiles) listGroups.Items.Add(profile.Name);

                // List items are added in settings order, so a list index is also an index into
                // NamingProfiles; SelectedProfile relies on that.
                int index = _settings.NamingProfiles.FindIndex(p => string.Equals(p.Id, _settings.ActiveNamingProfileId, StringComparison.Ordinal));
                // An active id that no longer exists falls back to the first profile. An empty
                // list leaves index -1, meaning nothing selected.
                if (index < 0 && listGroups.Items.Count > 0) index = 0;
                listGroups.SelectedIndex = index;
            }
            finally { _loading = false; }
        }

        private NamingProfile SelectedProfile
        {
            get
            {
                if (_settings == null) return null;
                int index = listGroups.SelectedIndex;
                // Covers the gap where settings gained or lost profiles before the list was
                // reloaded.
                if (index < 0 || index >= _settings.NamingProfiles.Count) return null;
                return _settings.NamingProfiles[index];
            }
        }

        private void RefreshSource()
        {
            // The source line, and with it the name box, is updated before the preview, which
            // reads both.
            RefreshSourceLine();
            UpdatePreview();
        }

        private void RefreshSourceLine()
        {
            if (_backend == null) return;

            var source = ResolveSource();
            if (source.Failed)
            {
                // On failure, the reason replaces the source line and the folder box is emptied;
                // the name box is left as it is.
                labelSource.Text = UiLanguage.F("Source: {0}", source.Message);
                textPartFolder.Text = string.Empty;
                return;
            }

            // Always the selected part's or assembly's own folder: the custom
            // destination in the box below is what the save goes to.
            string name = source.Value.BareName;
            // For example "Part: Bracket   [selected]", or "(unsaved)" in place of the name when
            // there is no file yet.
            labelSource.Text = source.Value.Kind + ": " + (string.IsNullOrEmpty(name) ? "(unsaved)" : name)
                             + (source.Value.FromSelection ? "   [selected]" : "   [active]");
            textPartFolder.Text = source.Value.Folder;

            // With Dynamic on, a different part replaces the name even if it
            // was typed; otherwise only an auto-filled name moves.
            bool documentChanged = !string.Equals(_lastSourcePath, source.Value.FullPath, StringComparison.OrdinalIgnoreCase);
            _lastSourcePath = source.Value.FullPath;
            // With Dynamic off, this is an unforced refill, so only an auto-filled name follows
            // the new source.
            FillName(documentChanged && checkDynamic.Checked);
        }

        /// <summary>
        /// Dynamic on: the resolved part's own name. Off: the selected
        /// naming profile's next name.
        /// </summary>
        private void FillName(bool force)
        {
            // Both branches go through SetNameBox, so the same typed-name protection applies to
            // either.
            if (checkDynamic.Checked) FillFromSource(force);
            else FillFromProfile(force);
        }

        /// <param name="force">Recompute even though the user may have typed a name.</param>
        private void FillFromSource(bool force)
        {
            var source = ResolveSource();
            if (source.Failed)
            {
                // Warnings only on a forced fill, so background refreshes from selection events do
                // not keep overwriting the status line.
                if (force) Warn(source.Message);
                return;
            }

            string bare = source.Value.BareName;
            if (string.IsNullOrEmpty(bare))
            {
                if (force) Warn(UiLanguage.T("That has never been saved, so it has no name to start from."));
                return;
            }

            SetNameBox(bare, force);
        }

        /// <summary>
        /// The selected naming profile's next free name in the destination
        /// folder.
        /// </summary>
        private void FillFromProfile(bool force)
        {
            var profile = SelectedProfile;
            if (profile == null) return;

            var source = ResolveSource();
            // Without a source, the name is still computed: the context marks a part, and the
            // destination is the Standard or Common folder or null.
            SourceDocument src = source.Ok ? source.Value : null;
            var context = new NamingContext
            {
                CompanyCode = _settings.RenameCompanyCode ?? string.Empty,
                ProjectCode = _settings.RenameProjectCode ?? string.Empty,
                IsAssembly = src != null && src.IsAssembly
            };

            // The destination folder is passed so the next number is the next one free there.
            // Switching the radio can therefore change the suggestion.
            string name = ProfileNameSequence.Next(profile, context, DestinationFor(src), src == null ? string.Empty : src.BareName);
            if (name == null)
            {
                // Null from Next means no free number. It is reported only on a forced fill;
                // otherwise the box is left alone.
                if (force) Warn(UiLanguage.T("No free part number left in that folder — type a name yourself."));
                return;
            }

            SetNameBox(name, force);
        }


        /// <summary>
        /// Never overwrites what the user typed: the name only moves while the
        /// box holds the previous automatic suggestion (or is empty). Passing
        /// force discards the manual name once.
        /// </summary>
        private void SetNameBox(string value, bool force)
        {
            // Example: the panel fills "P-0012" and the user edits it to "P-0012-X". A later
            // unforced refill with "P-0013" is then skipped. If the box still held "P-0012" or was
            // empty, it would be replaced.
            if (!force && (textNewName.Text.Length > 0 && !string.Equals(textNewName.Text, _autoFilledName, StringComparison.Ordinal)))
                return;

            textNewName.Text = value ?? string.Empty;
            // The written text becomes the new automatic name, so the next unforced refill may
            // replace it again.
            _autoFilledName = textNewName.Text;
        }

        private void ChooseDestination()
        {
            if (_settings == null) return;

            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = UiLanguage.T("Where to write the renamed part and drawing");
                // Starts at the saved folder only if it still exists.
                if (Directory.Exists(_settings.RenameDestinationFolder)) dialog.SelectedPath = _settings.RenameDestinationFolder;

                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                _settings.RenameDestinationFolder = dialog.SelectedPath;
                _settings.Save();
                textDestination.Text = dialog.SelectedPath;
                // Choosing a folder also selects Standard, which runs the radio handler that saves
                // the choice and refills the name.
                radioStandard.Checked = true;
            }
        }

        private void ChooseCommonDestination()
        {
            if (_settings == null) return;

            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = UiLanguage.T("Folder for parts shared across machines");
                if (Directory.Exists(_settings.RenameCommonPartsFolder)) dialog.SelectedPath = _settings.RenameCommonPartsFolder;

                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                _settings.RenameCommonPartsFolder = dialog.SelectedPath;
                _settings.Save();
                textCommon.Text = dialog.SelectedPath;
                // As with the Standard folder, picking one selects the matching radio so the new
                // folder is used at once.
                radioCommon.Checked = true;
            }
        }

        // --- actions -------------------------------------------------------------------

        private void Apply()
        {
            if (_settings == null || _backend == null) return;

            // Validation runs from cheapest to costliest: name, then characters, then source, then
            // destination, then unchanged name. The source is resolved only once the typed text
            // passes.
            string newName = (textNewName.Text ?? string.Empty).Trim();
            if (newName.Length == 0) { Warn(UiLanguage.T("Type a new name.")); return; }

            string invalid = FirstInvalidCharacter(newName);
            if (invalid != null) { Warn(UiLanguage.F("A file name cannot contain {0}.", invalid)); return; }

            var source = ResolveSource();
            if (source.Failed) { Warn(source.Message); return; }

            string destination = DestinationFor(source.Value);
            if (string.IsNullOrWhiteSpace(destination))
            { Warn(UiLanguage.F("Choose a {0} folder first.", SelectedDestinationLabel.ToLowerInvariant())); return; }

            // Compared case-insensitively, so "Bracket" to "bracket" is refused. An unsaved source
            // has an empty BareName and never matches a non-empty name.
            if (string.Equals(source.Value.BareName, newName, StringComparison.OrdinalIgnoreCase))
            { Warn(UiLanguage.T("That is already its name — change it first.")); return; }

            // The dialog names the source, its origin, the new name and the folder. It mentions
            // the drawing only when that switch is on.
            if (MessageBox.Show(this,
                    UiLanguage.F(
                        "Rename:\n\n    {0}{1}\n\nto:\n\n    {2}\n\nDestination ({3}):\n    {4}\n\n{5}Continue?",
                        string.IsNullOrEmpty(source.Value.BareName) ? UiLanguage.T("(unsaved)") : source.Value.BareName,
                        source.Value.FromSelection ? UiLanguage.T("   (the selected component)") : UiLanguage.T("   (the active document)"),
                        newName, SelectedDestinationLabel, destination,
                        checkProcessDrawing.Checked ? UiLanguage.T("The drawing will be renamed and re-pointed too.\n\n") : string.Empty),
                    UiLanguage.T("Rename"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            // MainAssemblyPath() is null unless the main-assembly option is on and a path is set.
            var result = _backend.Rename.Rename(source.Value.Document, newName, destination,
                checkProcessDrawing.Checked, true, MainAssemblyPath(), true);
            if (result.Failed) { Warn(result.Message); return; }

            // Refreshed before the message, so the source line already shows the renamed document.
            RefreshSource();
            string message = UiLanguage.F("Renamed into {0}. {1}", SelectedDestinationLabel.ToLowerInvariant(), result.Value);
            // A drawing problem, or files that use the document left unsaved, turn the result into
            // a warning; otherwise it is shown as success.
            if (result.Value.DrawingProblem != null || result.Value.UsersNotSaved.Count > 0)
                Warn(message);
            else
                Inform(message);
        }

        /// <summary>
        /// What the next action would do, before pressing Apply. Empty when
        /// there is nothing to describe yet.
        /// </summary>
        private void UpdatePreview()
        {
            // Any exception while building the text leaves it empty, which hides the label instead
            // of showing a half-built preview.
            if (_settings == null || _backend == null || labelPreview == null) return;

            string text = string.Empty;
            try
            {
                var source = ResolveSource();
                if (source.Ok && !string.IsNullOrEmpty(source.Value.FullPath))
                {
                    // Rename all off means the copy path that RenameSelected takes.
                    bool isDuplicate = !checkRenameAll.Checked;
                    string name = (textNewName.Text ?? string.Empty).Trim();

                    // Mirror the actions: on Duplicate an empty box or the
                    // source's own name resolves to the family's next number.
                    if (isDuplicate && (name.Length == 0 || string.Equals(name, source.Value.BareName, StringComparison.OrdinalIgnoreCase)))
                        name = PartNameSequence.NextFreeName(source.Value.FullPath, null) ?? string.Empty;

                    // Nothing is previewed when the result equals the source's own name, because
                    // neither action would proceed with it.
                    if (name.Length > 0 && !string.Equals(name, source.Value.BareName, StringComparison.OrdinalIgnoreCase))
                    {
                        var lines = new List<string>();
                        lines.Add(isDuplicate ? UiLanguage.T("Will write a copy:") : UiLanguage.T("Will be renamed to:"));
                        // The extension comes from the source file, so a part keeps its own
                        // extension in the preview.
                        lines.Add("   " + name + Path.GetExtension(source.Value.FullPath));

                        if (checkProcessDrawing.Checked)
                        {
                            // The drawing file that is really there decides the extension.
                            string other = CompanionFileLookup.Find(source.Value.FullPath, CompanionKind.Drawing, null);
                            lines.Add(other != null ? "   " + name + Path.GetExtension(other) : UiLanguage.T("   (no drawing with its name beside it)"));
                        }

                        string folder = DestinationFor(source.Value);
                        lines.Add(UiLanguage.F("Into: {0}", string.IsNullOrWhiteSpace(folder) ? UiLanguage.T("(no folder chosen)") : folder));

                        // TrimEnd strips the trailing newline that one of the localized strings
                        // carries.
                        if (isDuplicate) lines.Add((source.Value.Occurrence != null
                            ? UiLanguage.T("The selected component is switched over to the copy.\n")
                            : UiLanguage.T("Select the component in the assembly, or turn on Rename all.")).TrimEnd());
                        else
                        {
                            lines.Add(UiLanguage.T("Open files that use it follow the new name."));
                            string main = MainAssemblyPath();
                            if (main != null) lines.Add(UiLanguage.F("Main assembly too: {0}", Path.GetFileName(main)));
                        }

                        text = string.Join(Environment.NewLine, lines);
                    }
                }
            }
            catch (Exception) { }

            labelPreview.Text = text;
            labelPreview.Visible = text.Length > 0;
        }

        /// <summary>
        /// The configured main assembly, when updating it has been turned on and
        /// a path is set. Null otherwise.
        /// </summary>
        private string MainAssemblyPath()
        {
            // Returns null when the switch is off, even if a path is stored. A blank stored path
            // also gives null.
            if (!checkMainAssembly.Checked) return null;
            string path = (_settings.RenameMainAssemblyPath ?? string.Empty).Trim();
            return path.Length == 0 ? null : path;
        }

        /// <summary>
        /// Duplicate: work out the copy's name first and fill the box, so what
        /// is asked for is exactly the name that will be used.
        /// </summary>
        private void RenameSelected()
        {
            if (_settings == null || _backend == null) return;

            // A copy needs an occurrence to switch over and a saved file to number from, so those
            // checks come before the name is resolved.
            var source = ResolveSource();
            if (source.Failed) { Warn(source.Message); return; }
            if (source.Value.Occurrence == null) { Warn(UiLanguage.T("Select the component in the assembly, or turn on Rename all.")); return; }
            if (string.IsNullOrEmpty(source.Value.FullPath)) { Warn(UiLanguage.T("Save it once before renaming it.")); return; }

            // Resolved before validation so the box already shows the generated name when the
            // dialog asks. Null means ResolveDuplicateName has already warned.
            string newName = ResolveDuplicateName(source.Value);
            if (newName == null) return;

            string invalid = FirstInvalidCharacter(newName);
            if (invalid != null) { Warn(UiLanguage.F("A file name cannot contain {0}.", invalid)); return; }

            string destination = DestinationFor(source.Value);
            if (string.IsNullOrWhiteSpace(destination))
            { Warn(UiLanguage.F("Choose a {0} folder first.", SelectedDestinationLabel.ToLowerInvariant())); return; }

            if (MessageBox.Show(this,
                    UiLanguage.F(
                        "Rename only the selected {0}:\n\n    {1}\n\nto:\n\n    {2}\n\nInto ({3}):\n    {4}\n\n{5}The other uses of {1} stay on it; it and its drawing are not touched. The assembly is saved.\n{6}\nContinue?",
                        source.Value.Kind.ToLowerInvariant(), source.Value.BareName, newName, SelectedDestinationLabel, destination,
                        checkProcessDrawing.Checked ? UiLanguage.T("The drawing is copied and pointed at the copy.\n") : string.Empty,
                        source.Value.IsAssembly ? UiLanguage.T("\nOnly the assembly file is copied. It uses the SAME parts as the\noriginal — change one and both assemblies change.\n") : string.Empty),
                    UiLanguage.T("Rename"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            // Only the occurrence and the drawing flag go in. The main-assembly option plays no
            // part in this path.
            var result = _backend.Rename.RenameOccurrence(source.Value.Occurrence, newName, destination,
                checkProcessDrawing.Checked);
            if (result.Failed) { Warn(result.Message); return; }

            RefreshSource();
            // Forced, so the box moves on to a fresh suggestion for the next copy.
            FillName(true);

            // A warning when the occurrence could not be switched, or when the drawing was wanted
            // but not copied.
            if (result.Value.OccurrenceProblem != null || (checkProcessDrawing.Checked && !result.Value.DrawingCopied))
                Warn(result.Value.ToString());
            else
                Inform(result.Value.ToString());
        }

        /// <summary>
        /// What the selected component will be called when it is copied. Empty
        /// or the component's own name means "the family's next number" and
        /// refills the box.
        /// </summary>
        private string ResolveDuplicateName(SourceDocument source)
        {
            string typed = (textNewName.Text ?? string.Empty).Trim();
            // An empty box or the source's own name, compared case-insensitively, means the name
            // is generated rather than taken as typed.
            bool automatic = typed.Length == 0 || string.Equals(typed, source.BareName, StringComparison.OrdinalIgnoreCase);
            if (!automatic) return typed;

            string name = PartNameSequence.NextFreeName(source.FullPath, null);
            if (name == null) { Warn(UiLanguage.T("No free name left in that family — type one yourself.")); return null; }

            // Forced, so the generated name replaces the source's name in the box and becomes the
            // new automatic name.
            SetNameBox(name, true);
            return name;
        }

        /// <summary>
        /// Returns the first invalid character in the order of GetInvalidFileNameChars, not in the
        /// order it appears in the name. Control characters are described in words because they
        /// cannot be shown; "A/B" gives "'/'".
        /// </summary>
        private static string FirstInvalidCharacter(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                if (name.IndexOf(c) >= 0) return char.IsControl(c) ? "a control character" : ("'" + c + "'");
            }
            return null;
        }

        /// <summary>
        /// Success messages go only to the status line.
        /// </summary>
        private void Inform(string message) { labelStatus.ForeColor = Theme.Ok; labelStatus.Text = message; }
        private void Warn(string message)
        {
            // Every warning is also logged, including the ones from background refreshes.
            ErrorLog.Activity("warn", message);
            labelStatus.ForeColor = Theme.Bad; labelStatus.Text = message;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes only designer components; the Inventor events are detached by the Disposed
            // handler in the main constructor.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Docking follows the order the controls were added in. panelHeader, added last, takes the
        /// top and tableBottom the bottom, and tableRoot, added first, fills what is left. The
        /// three radios share flowRadios as their parent, so only one of them can be checked. Their
        /// handler is attached after radioPartFolder's Checked default is set, so building the form
        /// raises no destination change.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelHeader = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelSource = new System.Windows.Forms.Label();
            this.labelGroupCaption = new System.Windows.Forms.Label();
            this.listGroups = new BrareTro.Ui.ThemedListBox();
            this.labelPreviewCaption = new System.Windows.Forms.Label();
            this.textNewName = new BrareTro.Ui.ThemedTextBox();
            this.buttonRevision = new BrareTro.Ui.ThemedButton();
            this.checkDynamic = new BrareTro.Ui.ToggleSwitch();
            this.labelDestCaption = new System.Windows.Forms.Label();
            this.radioPartFolder = new BrareTro.Ui.ThemedRadio();
            this.radioStandard = new BrareTro.Ui.ThemedRadio();
            this.radioCommon = new BrareTro.Ui.ThemedRadio();
            this.labelPartFolderCaption = new System.Windows.Forms.Label();
            this.textPartFolder = new BrareTro.Ui.ThemedTextBox();
            this.labelStandardCaption = new System.Windows.Forms.Label();
            this.textDestination = new BrareTro.Ui.ThemedTextBox();
            this.buttonBrowse = new BrareTro.Ui.ThemedButton();
            this.labelCommonCaption = new System.Windows.Forms.Label();
            this.textCommon = new BrareTro.Ui.ThemedTextBox();
            this.buttonBrowseCommon = new BrareTro.Ui.ThemedButton();
            this.checkProcessDrawing = new BrareTro.Ui.ToggleSwitch();
            this.checkRenameAll = new BrareTro.Ui.ToggleSwitch();
            this.checkMainAssembly = new BrareTro.Ui.ToggleSwitch();
            this.textMainAssembly = new BrareTro.Ui.ThemedTextBox();
            this.buttonBrowseMain = new BrareTro.Ui.ThemedButton();
            this.tableMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableRoot = new System.Windows.Forms.TableLayoutPanel();
            this.tableName = new System.Windows.Forms.TableLayoutPanel();
            this.flowRadios = new System.Windows.Forms.FlowLayoutPanel();
            this.tableDest = new System.Windows.Forms.TableLayoutPanel();
            this.tableCommon = new System.Windows.Forms.TableLayoutPanel();
            this.tableBottom = new System.Windows.Forms.TableLayoutPanel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelPreview = new System.Windows.Forms.Label();
            this.buttonApply = new BrareTro.Ui.ThemedButton();
            this.buttonRenameProject = new BrareTro.Ui.ThemedButton();
            this.panelHeader.SuspendLayout();
            this.tableRoot.SuspendLayout();
            this.tableName.SuspendLayout();
            this.flowRadios.SuspendLayout();
            this.tableDest.SuspendLayout();
            this.tableCommon.SuspendLayout();
            this.tableMain.SuspendLayout();
            this.tableBottom.SuspendLayout();
            this.SuspendLayout();
            //
            // panelHeader
            //
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.BackColor = System.Drawing.SystemColors.Control;
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(360, 28);
            this.panelHeader.TabIndex = 0;
            //
            // labelTitle
            //
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.labelTitle.Size = new System.Drawing.Size(360, 28);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Rename";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // labelSource
            //
            this.labelSource.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelSource.AutoEllipsis = true;
            this.labelSource.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelSource.AutoSize = true;
            this.labelSource.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelSource.Name = "labelSource";
            this.labelSource.Size = new System.Drawing.Size(336, 20);
            this.labelSource.TabIndex = 1;
            this.labelSource.Text = "Source: —";
            //
            // labelGroupCaption
            //
            this.labelGroupCaption.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelGroupCaption.AutoSize = true;
            this.labelGroupCaption.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelGroupCaption.Name = "labelGroupCaption";
            this.labelGroupCaption.Size = new System.Drawing.Size(336, 16);
            this.labelGroupCaption.TabIndex = 2;
            this.labelGroupCaption.Text = "Naming profile";
            //
            // listGroups
            //
            this.listGroups.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listGroups.IntegralHeight = false;
            this.listGroups.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listGroups.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.listGroups.Name = "listGroups";
            this.listGroups.Size = new System.Drawing.Size(336, 92);
            this.listGroups.TabIndex = 3;
            this.listGroups.SelectedIndexChanged += new System.EventHandler(this.listGroups_SelectedIndexChanged);
            //
            // labelPreviewCaption
            //
            this.labelPreviewCaption.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelPreviewCaption.AutoSize = true;
            this.labelPreviewCaption.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelPreviewCaption.Name = "labelPreviewCaption";
            this.labelPreviewCaption.Size = new System.Drawing.Size(336, 16);
            this.labelPreviewCaption.TabIndex = 4;
            this.labelPreviewCaption.Text = "New name (editable)";
            //
            // textNewName
            //
            this.textNewName.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textNewName.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.textNewName.MinimumSize = new System.Drawing.Size(80, 0);
            this.textNewName.Name = "textNewName";
            this.textNewName.Size = new System.Drawing.Size(252, 23);
            this.textNewName.TabIndex = 5;
            //
            // buttonRevision
            //
            this.buttonRevision.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonRevision.AutoSize = true;
            this.buttonRevision.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonRevision.Margin = new System.Windows.Forms.Padding(0);
            this.buttonRevision.MinimumSize = new System.Drawing.Size(78, 25);
            this.buttonRevision.Name = "buttonRevision";
            this.buttonRevision.Size = new System.Drawing.Size(78, 25);
            this.buttonRevision.TabIndex = 6;
            this.buttonRevision.Text = "+ Revision";
            this.buttonRevision.UseVisualStyleBackColor = true;
            this.buttonRevision.Click += new System.EventHandler(this.buttonRevision_Click);
            //
            // checkDynamic
            //
            this.checkDynamic.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.checkDynamic.AutoSize = true;
            this.checkDynamic.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.checkDynamic.Name = "checkDynamic";
            this.checkDynamic.Size = new System.Drawing.Size(336, 24);
            this.checkDynamic.TabIndex = 4;
            this.checkDynamic.Text = "Dynamic — the name follows the selected part";
            this.checkDynamic.UseVisualStyleBackColor = true;
            this.checkDynamic.CheckedChanged += new System.EventHandler(this.checkDynamic_CheckedChanged);
            //
            // labelDestCaption
            //
            this.labelDestCaption.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelDestCaption.AutoSize = true;
            this.labelDestCaption.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelDestCaption.Name = "labelDestCaption";
            this.labelDestCaption.Size = new System.Drawing.Size(336, 16);
            this.labelDestCaption.TabIndex = 7;
            this.labelDestCaption.Text = "Write into";
            //
            // radioPartFolder
            //
            this.radioPartFolder.AutoSize = true;
            this.radioPartFolder.Checked = true;
            this.radioPartFolder.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.radioPartFolder.Name = "radioPartFolder";
            this.radioPartFolder.Segment = true;
            this.radioPartFolder.Size = new System.Drawing.Size(84, 19);
            this.radioPartFolder.TabIndex = 8;
            this.radioPartFolder.TabStop = true;
            this.radioPartFolder.Text = "Source folder";
            this.radioPartFolder.UseVisualStyleBackColor = true;
            this.radioPartFolder.CheckedChanged += new System.EventHandler(this.destinationChoice_CheckedChanged);
            //
            // radioStandard
            //
            this.radioStandard.AutoSize = true;
            this.radioStandard.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.radioStandard.Name = "radioStandard";
            this.radioStandard.Segment = true;
            this.radioStandard.Size = new System.Drawing.Size(78, 19);
            this.radioStandard.TabIndex = 9;
            this.radioStandard.Text = "Standard";
            this.radioStandard.UseVisualStyleBackColor = true;
            this.radioStandard.CheckedChanged += new System.EventHandler(this.destinationChoice_CheckedChanged);
            //
            // radioCommon
            //
            this.radioCommon.AutoSize = true;
            this.radioCommon.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.radioCommon.Name = "radioCommon";
            this.radioCommon.Segment = true;
            this.radioCommon.Size = new System.Drawing.Size(110, 19);
            this.radioCommon.TabIndex = 10;
            this.radioCommon.Text = "Common parts";
            this.radioCommon.UseVisualStyleBackColor = true;
            this.radioCommon.CheckedChanged += new System.EventHandler(this.destinationChoice_CheckedChanged);
            //
            // labelPartFolderCaption
            //
            this.labelPartFolderCaption.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelPartFolderCaption.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelPartFolderCaption.AutoSize = true;
            this.labelPartFolderCaption.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelPartFolderCaption.Name = "labelPartFolderCaption";
            this.labelPartFolderCaption.Size = new System.Drawing.Size(336, 16);
            this.labelPartFolderCaption.TabIndex = 11;
            this.labelPartFolderCaption.Text = "The selected part's or assembly's own folder";
            //
            // textPartFolder
            //
            this.textPartFolder.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textPartFolder.BackColor = System.Drawing.SystemColors.Control;
            this.textPartFolder.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.textPartFolder.Name = "textPartFolder";
            this.textPartFolder.ReadOnly = true;
            this.textPartFolder.Size = new System.Drawing.Size(336, 23);
            this.textPartFolder.TabIndex = 12;
            //
            // labelStandardCaption
            //
            this.labelStandardCaption.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelStandardCaption.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelStandardCaption.AutoSize = true;
            this.labelStandardCaption.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelStandardCaption.Name = "labelStandardCaption";
            this.labelStandardCaption.Size = new System.Drawing.Size(336, 16);
            this.labelStandardCaption.TabIndex = 13;
            this.labelStandardCaption.Text = "Standard folder";
            //
            // textDestination
            //
            this.textDestination.BackColor = System.Drawing.SystemColors.Control;
            this.textDestination.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textDestination.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.textDestination.MinimumSize = new System.Drawing.Size(80, 0);
            this.textDestination.Name = "textDestination";
            this.textDestination.ReadOnly = true;
            this.textDestination.Size = new System.Drawing.Size(252, 23);
            this.textDestination.TabIndex = 14;
            //
            // buttonBrowse
            //
            this.buttonBrowse.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowse.AutoSize = true;
            this.buttonBrowse.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonBrowse.Margin = new System.Windows.Forms.Padding(0);
            this.buttonBrowse.MinimumSize = new System.Drawing.Size(78, 25);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(78, 25);
            this.buttonBrowse.TabIndex = 15;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            //
            // labelCommonCaption
            //
            this.labelCommonCaption.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelCommonCaption.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelCommonCaption.AutoSize = true;
            this.labelCommonCaption.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelCommonCaption.Name = "labelCommonCaption";
            this.labelCommonCaption.Size = new System.Drawing.Size(336, 16);
            this.labelCommonCaption.TabIndex = 16;
            this.labelCommonCaption.Text = "Common parts folder";
            //
            // textCommon
            //
            this.textCommon.BackColor = System.Drawing.SystemColors.Control;
            this.textCommon.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textCommon.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.textCommon.MinimumSize = new System.Drawing.Size(80, 0);
            this.textCommon.Name = "textCommon";
            this.textCommon.ReadOnly = true;
            this.textCommon.Size = new System.Drawing.Size(252, 23);
            this.textCommon.TabIndex = 17;
            //
            // buttonBrowseCommon
            //
            this.buttonBrowseCommon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowseCommon.AutoSize = true;
            this.buttonBrowseCommon.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonBrowseCommon.Margin = new System.Windows.Forms.Padding(0);
            this.buttonBrowseCommon.MinimumSize = new System.Drawing.Size(78, 25);
            this.buttonBrowseCommon.Name = "buttonBrowseCommon";
            this.buttonBrowseCommon.Size = new System.Drawing.Size(78, 25);
            this.buttonBrowseCommon.TabIndex = 18;
            this.buttonBrowseCommon.Text = "Browse...";
            this.buttonBrowseCommon.UseVisualStyleBackColor = true;
            this.buttonBrowseCommon.Click += new System.EventHandler(this.buttonBrowseCommon_Click);
            //
            // checkProcessDrawing
            //
            this.checkProcessDrawing.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.checkProcessDrawing.AutoSize = true;
            this.checkProcessDrawing.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.checkProcessDrawing.Name = "checkProcessDrawing";
            this.checkProcessDrawing.Size = new System.Drawing.Size(336, 24);
            this.checkProcessDrawing.TabIndex = 19;
            this.checkProcessDrawing.Text = "Take the drawing along and re-point its views";
            this.checkProcessDrawing.UseVisualStyleBackColor = true;
            this.checkProcessDrawing.CheckedChanged += new System.EventHandler(this.checkProcessDrawing_CheckedChanged);
            //
            // checkRenameAll
            //
            this.checkRenameAll.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.checkRenameAll.AutoSize = true;
            this.checkRenameAll.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.checkRenameAll.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.checkRenameAll.Name = "checkRenameAll";
            this.checkRenameAll.Size = new System.Drawing.Size(336, 24);
            this.checkRenameAll.TabIndex = 21;
            this.checkRenameAll.Text = "Rename all — every use in the assembly follows";
            this.checkRenameAll.UseVisualStyleBackColor = true;
            this.checkRenameAll.CheckedChanged += new System.EventHandler(this.checkRenameAll_CheckedChanged);
            //
            // checkMainAssembly
            //
            this.checkMainAssembly.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.checkMainAssembly.AutoSize = true;
            this.checkMainAssembly.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.checkMainAssembly.Name = "checkMainAssembly";
            this.checkMainAssembly.Size = new System.Drawing.Size(336, 24);
            this.checkMainAssembly.TabIndex = 22;
            this.checkMainAssembly.Text = "Also update this main assembly (opened and closed again)";
            this.checkMainAssembly.UseVisualStyleBackColor = true;
            this.checkMainAssembly.CheckedChanged += new System.EventHandler(this.checkMainAssembly_CheckedChanged);
            //
            // textMainAssembly
            //
            this.textMainAssembly.BackColor = System.Drawing.SystemColors.Control;
            this.textMainAssembly.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textMainAssembly.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.textMainAssembly.MinimumSize = new System.Drawing.Size(80, 0);
            this.textMainAssembly.Name = "textMainAssembly";
            this.textMainAssembly.ReadOnly = true;
            this.textMainAssembly.Size = new System.Drawing.Size(252, 23);
            this.textMainAssembly.TabIndex = 23;
            //
            // buttonBrowseMain
            //
            this.buttonBrowseMain.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowseMain.AutoSize = true;
            this.buttonBrowseMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonBrowseMain.Margin = new System.Windows.Forms.Padding(0);
            this.buttonBrowseMain.MinimumSize = new System.Drawing.Size(78, 25);
            this.buttonBrowseMain.Name = "buttonBrowseMain";
            this.buttonBrowseMain.Size = new System.Drawing.Size(78, 25);
            this.buttonBrowseMain.TabIndex = 24;
            this.buttonBrowseMain.Text = "Browse...";
            this.buttonBrowseMain.UseVisualStyleBackColor = true;
            this.buttonBrowseMain.Click += new System.EventHandler(this.buttonBrowseMain_Click);
            //
            // labelPreview
            //
            this.labelPreview.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelPreview.AutoSize = true;
            this.labelPreview.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelPreview.Name = "labelPreview";
            this.labelPreview.Padding = new System.Windows.Forms.Padding(12, 4, 12, 4);
            this.labelPreview.TabIndex = 21;
            //
            // labelStatus
            //
            this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelStatus.BackColor = System.Drawing.SystemColors.Control;
            this.labelStatus.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelStatus.AutoSize = true;
            this.labelStatus.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Padding = new System.Windows.Forms.Padding(12, 4, 12, 4);
            this.labelStatus.Size = new System.Drawing.Size(360, 24);
            this.labelStatus.TabIndex = 22;
            //
            // buttonApply
            //
            this.buttonApply.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.buttonApply.AutoSize = true;
            this.buttonApply.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonApply.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonApply.MinimumSize = new System.Drawing.Size(0, 30);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Glyph = "\uE8AC";
            this.buttonApply.Primary = true;
            this.buttonApply.Size = new System.Drawing.Size(336, 30);
            this.buttonApply.TabIndex = 23;
            this.buttonApply.Text = "Rename";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            //
            // tableRoot
            //
            this.tableRoot.AutoScroll = true;
            this.tableRoot.ColumnCount = 1;
            this.tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.Controls.Add(this.labelSource, 0, 0);
            this.tableRoot.Controls.Add(this.labelGroupCaption, 0, 1);
            this.tableRoot.Controls.Add(this.listGroups, 0, 2);
            this.tableRoot.Controls.Add(this.checkDynamic, 0, 3);
            this.tableRoot.Controls.Add(this.labelPreviewCaption, 0, 4);
            this.tableRoot.Controls.Add(this.tableName, 0, 5);
            this.tableRoot.Controls.Add(this.labelDestCaption, 0, 6);
            this.tableRoot.Controls.Add(this.flowRadios, 0, 7);
            this.tableRoot.Controls.Add(this.labelPartFolderCaption, 0, 8);
            this.tableRoot.Controls.Add(this.textPartFolder, 0, 9);
            this.tableRoot.Controls.Add(this.labelStandardCaption, 0, 10);
            this.tableRoot.Controls.Add(this.tableDest, 0, 11);
            this.tableRoot.Controls.Add(this.labelCommonCaption, 0, 12);
            this.tableRoot.Controls.Add(this.tableCommon, 0, 13);
            this.tableRoot.Controls.Add(this.checkRenameAll, 0, 14);
            this.tableRoot.Controls.Add(this.checkProcessDrawing, 0, 15);
            this.tableRoot.Controls.Add(this.checkMainAssembly, 0, 17);
            this.tableRoot.Controls.Add(this.tableMain, 0, 18);
            this.tableRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new System.Windows.Forms.Padding(8);
            this.tableRoot.RowCount = 20;
            for (int row = 0; row < 19; row++)
                this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.TabIndex = 1;
            //
            // tableName
            //
            this.tableName.AutoSize = true;
            this.tableName.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableName.ColumnCount = 2;
            this.tableName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableName.Controls.Add(this.textNewName, 0, 0);
            this.tableName.Controls.Add(this.buttonRevision, 1, 0);
            this.tableName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableName.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.tableName.Name = "tableName";
            this.tableName.RowCount = 1;
            this.tableName.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableName.TabIndex = 0;
            //
            // tableDest
            //
            this.tableDest.AutoSize = true;
            this.tableDest.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableDest.ColumnCount = 2;
            this.tableDest.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableDest.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableDest.Controls.Add(this.textDestination, 0, 0);
            this.tableDest.Controls.Add(this.buttonBrowse, 1, 0);
            this.tableDest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableDest.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.tableDest.Name = "tableDest";
            this.tableDest.RowCount = 1;
            this.tableDest.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableDest.TabIndex = 0;
            //
            // tableCommon
            //
            this.tableCommon.AutoSize = true;
            this.tableCommon.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableCommon.ColumnCount = 2;
            this.tableCommon.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableCommon.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableCommon.Controls.Add(this.textCommon, 0, 0);
            this.tableCommon.Controls.Add(this.buttonBrowseCommon, 1, 0);
            this.tableCommon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableCommon.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.tableCommon.Name = "tableCommon";
            this.tableCommon.RowCount = 1;
            this.tableCommon.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableCommon.TabIndex = 0;
            //
            // tableMain
            //
            this.tableMain.AutoSize = true;
            this.tableMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableMain.ColumnCount = 2;
            this.tableMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMain.Controls.Add(this.textMainAssembly, 0, 0);
            this.tableMain.Controls.Add(this.buttonBrowseMain, 1, 0);
            this.tableMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableMain.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.tableMain.Name = "tableMain";
            this.tableMain.RowCount = 1;
            this.tableMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMain.TabIndex = 0;
            //
            // flowRadios
            //
            this.flowRadios.AutoSize = true;
            this.flowRadios.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowRadios.Controls.Add(this.radioPartFolder);
            this.flowRadios.Controls.Add(this.radioStandard);
            this.flowRadios.Controls.Add(this.radioCommon);
            this.flowRadios.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowRadios.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.flowRadios.Name = "flowRadios";
            this.flowRadios.TabIndex = 0;
            this.flowRadios.WrapContents = true;
            //
            // buttonRenameProject
            //
            this.buttonRenameProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonRenameProject.Height = 32;
            this.buttonRenameProject.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.buttonRenameProject.Name = "buttonRenameProject";
            this.buttonRenameProject.Size = new System.Drawing.Size(336, 32);
            this.buttonRenameProject.TabIndex = 2;
            this.buttonRenameProject.Glyph = "\uE8C8";
            this.buttonRenameProject.Text = "Data Copy and Rename Project...";
            this.buttonRenameProject.UseVisualStyleBackColor = true;
            this.buttonRenameProject.Click += new System.EventHandler(this.buttonRenameProject_Click);
            //
            // tableBottom
            //
            this.tableBottom.AutoSize = true;
            this.tableBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableBottom.ColumnCount = 1;
            this.tableBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableBottom.Controls.Add(this.labelPreview, 0, 0);
            this.tableBottom.Controls.Add(this.labelStatus, 0, 1);
            this.tableBottom.Controls.Add(this.buttonApply, 0, 2);
            this.tableBottom.Controls.Add(this.buttonRenameProject, 0, 3);
            this.tableBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tableBottom.Name = "tableBottom";
            this.tableBottom.Padding = new System.Windows.Forms.Padding(8, 4, 8, 8);
            this.tableBottom.RowCount = 4;
            this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBottom.TabIndex = 2;
            //
            // RenamePanelUc
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = false;
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableRoot);
            this.Controls.Add(this.tableBottom);
            this.Controls.Add(this.panelHeader);
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "RenamePanelUc";
            this.Size = new System.Drawing.Size(360, 740);
            this.panelHeader.ResumeLayout(false);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.tableName.ResumeLayout(false);
            this.tableName.PerformLayout();
            this.flowRadios.ResumeLayout(false);
            this.flowRadios.PerformLayout();
            this.tableDest.ResumeLayout(false);
            this.tableDest.PerformLayout();
            this.tableCommon.ResumeLayout(false);
            this.tableCommon.PerformLayout();
            this.tableMain.ResumeLayout(false);
            this.tableMain.PerformLayout();
            this.tableBottom.ResumeLayout(false);
            this.tableBottom.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

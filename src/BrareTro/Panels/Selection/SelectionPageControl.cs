/*
 * Shows a side panel inside Inventor with the properties of whatever is selected in the active
 * document. Selection, unselection and document-activation events, plus reparenting, all re-read
 * the active document's SelectSet. UpdateFor then resolves the first entry to a document and fills
 * the property grid, thumbnail, status line, companion dashboard and BOM section; ShowEmpty is the
 * shared fallback whenever nothing resolves or a call throws. When multi-select is on and several
 * items are picked, the grid gets one property bag per distinct document instead. A strip of
 * selection-mode buttons is built from SelectionModeController, and a signature of mode ids
 * prevents needless rebuilds; the settings dialog writes into the shared ShellSettings and reruns
 * these steps.
 */
using BrareTro.Backend;
using BrareTro.Cad;
using BrareTro.Diagnostics;
using BrareTro.Shell;
using BrareTro.Settings;
using BrareTro.Ui;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using INV = Inventor;

namespace BrareTro.Panels.Selection
{
    sealed partial class SelectionPageControl : UserControl
    {
        readonly INV.Application _application;
        readonly ShellSettings _settings;
        readonly IShellPage _page;
        readonly SelectionModeController _modes;
        /// <summary>
        /// Pipe-joined ids of the modes last built into the strip, or null while the strip is
        /// turned off, so a later rebuild always sees a mismatch.
        /// </summary>
        string _modeSignature;
        /// <summary>
        /// Holds the SelectSet entry most recently passed to UpdateFor.
        /// </summary>
        object _lastSelection;
        bool _eventsHooked;

        public SelectionPageControl(INV.Application application, ShellSettings settings, IShellPage page)
        {
            _application = application;
            _settings = settings;
            _page = page;
            _modes = new SelectionModeController(application);

            InitializeComponent();

            labelTitle.Text = page.Title;
            buttonSettings.Click += OpenSettings;
            // Clamped to at least 60 pixels, so a stored height of 30 still gives a 60-pixel
            // preview.
            thumbnailHost.Height = Math.Max(60, settings.ThumbnailHeight);
            thumbnailHost.Visible = settings.ShowThumbnail;
            modeSection.Visible = settings.ShowSelectionModeButtons;

            // Companion dashboard: the layout and open destinations are
            // editable in Settings, so the dock rebuilds it from settings there.
            _dashboard = new CompanionDashboard(settings);
            Controls.Add(_dashboard);
            Controls.SetChildIndex(_dashboard, 2);   // under the thumbnail, over the grid
            _dashboard.OpenRequested += OpenCompanion;

            // A mode change only restyles the existing buttons; the set of buttons is rebuilt
            // elsewhere.
            _modes.ActiveModeChanged += (s, e) => RefreshModeButtons();

            // BOM structure editor — populated once, driven by the selection context.
            foreach (INV.BOMStructureEnum value in BomStructureOperations.Choices)
                comboBom.Items.Add(new BomChoice(value));
            // Reads the combo at click time, so the action always uses whatever choice is showing.
            buttonBomApply.Click += (s, e) => ApplyBomStructure();

            // Order matters: the strip is built before the first refresh, and the refresh fills
            // the panel from the current document without waiting for a selection event.
            HookInventorEvents();
            RebuildModeButtons();
            UpdateFromActiveDocument();
        }

        /// <summary>
        /// Event handlers skip all work while the panel is hidden; OnParentChanged brings it up to
        /// date once it is shown again.
        /// </summary>
        bool IsShowing => Parent != null && Visible;

        /// <remarks>
        /// Fires when the dock shows or hides this panel — reparenting is the one
        /// reliable signal that covers every navigation path onto the panel.
        /// </remarks>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // A null parent means the panel was taken off the dock, so there is nothing to redraw.
            if (Parent == null)
                return;
            RebuildModeButtons();
            UpdateFromActiveDocument();
        }

        /// <summary>
        /// Ignores justSelectedEntities and re-reads the document's whole SelectSet, so the panel
        /// reflects the set as it stands after the pick.
        /// </summary>
        void OnSelect(INV.ObjectsEnumerator justSelectedEntities, ref INV.ObjectCollection moreSelectedEntities,
            INV.SelectionDeviceEnum selectionDevice, INV.Point modelPosition, INV.Point2d viewPosition, INV.View view)
        {
            if (!IsShowing)
                return;

            try
            {
                var document = _application.ActiveDocument;
                // An empty set leaves the current display as it is, unlike OnUnSelect, which
                // clears it.
                if (document == null || document.SelectSet.Count == 0)
                    return;

                // Keep the last picked item for thumbnails; the grid follows the
                // whole set.
                _lastSelection = document.SelectSet[1];
                UpdateFor(_lastSelection, document.SelectSet.Count);

                // Picking a different model entity changes which modes are offered.
                RefreshModeStripIfChanged();
            }
            catch (Exception ex)
            {
                // Any COM failure while reading the selection clears the panel instead of leaving
                // stale values.
                ShowEmpty();
            }
        }

        /// <summary>
        /// Shows the new first entry when items remain and clears the panel when the set becomes
        /// empty; the mode strip is not re-checked here.
        /// </summary>
        void OnUnSelect(INV.ObjectsEnumerator unSelectedEntities, INV.SelectionDeviceEnum selectionDevice,
            INV.Point modelPosition, INV.Point2d viewPosition, INV.View view)
        {
            if (!IsShowing)
                return;

            try
            {
                var document = _application.ActiveDocument;
                if (document == null || document.SelectSet.Count == 0)
                {
                    ShowEmpty();
                    return;
                }

                // Inventor collections are 1-based, so index 1 is the first entry of the set.
                _lastSelection = document.SelectSet[1];
                UpdateFor(_lastSelection, document.SelectSet.Count);
            }
            catch (Exception ex)
            {
                ShowEmpty();
            }
        }

        void OnActivateDocument(INV._Document documentObject, INV.EventTimingEnum beforeOrAfter,
            INV.NameValueMap context, out INV.HandlingCodeEnum handlingCode)
        {
            // Inventor raises this before and after the switch; only the after call sees the new
            // ActiveDocument.
            if (beforeOrAfter == INV.EventTimingEnum.kAfter && IsShowing)
            {
                RebuildModeButtons();
                UpdateFromActiveDocument();
            }
            // Returning not-handled lets Inventor continue the activation normally; the out value
            // must be set on every path.
            handlingCode = INV.HandlingCodeEnum.kEventNotHandled;
        }

        void UpdateFromActiveDocument()
        {
            try
            {
                var document = _application.ActiveDocument;
                if (document == null)
                {
                    ShowEmpty();
                    return;
                }

                // With nothing selected the document itself is shown with a count of 0, so the
                // status line holds only its file name.
                if (document.SelectSet.Count > 0)
                {
                    _lastSelection = document.SelectSet[1];
                    UpdateFor(_lastSelection, document.SelectSet.Count);
                }
                else
                {
                    // Passing 0 here is why DescribeSelection omits the selected-count suffix.
                    UpdateFor(document, 0);
                }
            }
            catch (Exception ex)
            {
                ShowEmpty();
            }
        }

        // ------------------------------------------------------------------
        // BOM structure editor
        // ------------------------------------------------------------------

        /// <summary>Shows the section only while an assembly occurrence is selected.</summary>
        void UpdateBomSection()
        {
            List<INV.ComponentOccurrence> occurrences;
            try
            {
                occurrences = BomStructureOperations.SelectedOccurrences(_application.ActiveDocument);
            }
            catch (Exception ex)
            {
                // A failed lookup counts as no occurrences, which hides the section.
                occurrences = new List<INV.ComponentOccurrence>();
            }

            bomSection.Visible = occurrences.Count > 0;
            if (occurrences.Count == 0)
                return;

            bomSection.Text = occurrences.Count == 1
                ? UiLanguage.T("BOM structure")
                : UiLanguage.F("BOM structure — {0} components", occurrences.Count);

            // Mixed selections show no current value so nothing is implied.
            var common = BomStructureOperations.Common(occurrences);
            // Cleared before matching, so a mixed selection is left blank.
            comboBom.SelectedIndex = -1;
            if (common == null)
                return;
            for (int i = 0; i < comboBom.Items.Count; i++)
            {
                // Matches on the stored enum value rather than on the item's display text.
                if (((BomChoice)comboBom.Items[i]).Value == common.Value)
                {
                    comboBom.SelectedIndex = i;
                    break;
                }
            }
        }

        void ApplyBomStructure()
        {
            var choice = comboBom.SelectedItem as BomChoice;
            if (choice == null)
            {
                status.Text = UiLanguage.T("Pick a BOM structure first.");
                return;
            }

            // Targets are collected again at click time, so the change goes to the current
            // selection rather than the one shown when the section was filled.
            var targets = BomStructureOperations.SelectedOccurrences(_application.ActiveDocument);
            var result = BomStructureOperations.Apply(targets, choice.Value);
            status.ForeColor = result.Ok ? Theme.Ok : Theme.Bad;
            status.Text = result.Message;
            // Every attempt is logged, with a failed result logged as a warning.
            ErrorLog.Activity(result.Ok ? "ok" : "warn", result.Message);

            // Reflect the change: a now-uniform selection shows its new value.
            UpdateBomSection();
        }

        // ------------------------------------------------------------------
        // Property grid
        // ------------------------------------------------------------------

        void UpdateFor(object selected, int selectionCount)
        {
            // Resets the colour left behind by an earlier error or success message.
            status.ForeColor = Theme.Sub;
            UpdateBomSection();
            var document = DocumentProperties.ResolveDocument(selected, _application);
            if (document == null)
            {
                ShowEmpty();
                return;
            }

            // Multi-select editing: bag every distinct Inventor document in the
            // selection set (a part and its drawing are two documents, but a
            // drawing's two sheets are one). The grid then shows the intersection
            // of properties, and each edit is written back to every bag.
            if (_settings.MultiSelect && selectionCount > 1)
            {
                // This path returns before the thumbnail and dashboard are updated;
                // ShowMultiSelection clears the thumbnail itself.
                ShowMultiSelection(selectionCount);
                return;
            }

            // A single bag is built for the resolved document and limited to the properties chosen
            // in settings.
            grid.SelectedObject = new DocumentPropertyBag(document, _settings.DisplayProperties);
            UpdateThumbnail(document);

            status.Text = DescribeSelection(document, selectionCount);

            UpdateDashboard(document);
        }

        void OpenCompanion(object sender, CompanionOpenEventArgs e)
        {
            // A null path means the dashboard found no companion of that kind.
            if (e.Path == null)
            {
                status.ForeColor = Theme.Bad;
                status.Text = UiLanguage.F("No {0} found beside this file.", e.Kind.Label);
                return;
            }

            // Drawings are opened in Inventor through the backend; every other companion kind goes
            // to the shell's default handler.
            OperationResult result = e.Kind == CompanionKind.Drawing
                ? new InventorBackend(_application).Documents.Open(e.Path)
                : CompanionFileLookup.OpenWithShell(e.Path);

            status.ForeColor = result.Ok ? Theme.Sub : Theme.Bad;
            status.Text = result.Ok ? UiLanguage.F("Opened {0}", Path.GetFileName(e.Path)) : result.Message;
        }

        void UpdateDashboard(INV.Document document)
        {
            string path = null;
            // FullFileName can throw for an unsaved document; the path then stays null and the
            // dashboard shows nothing to open.
            try { path = document?.FullFileName; }
            catch { } // unsaved document — no companions to find
            _dashboard.Update(path);
        }

        /// <summary>
        /// Removes duplicate documents by full path, ignoring case, so a part picked twice becomes
        /// one bag. Unsaved documents have no path and are never merged. Each bag gets the full
        /// document list, so an edit made in the grid reaches every document.
        /// </summary>
        void ShowMultiSelection(int selectionCount)
        {
            var bags = new List<DocumentPropertyBag>();
            var documents = new List<INV.Document>();
            try
            {
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var model = _application.ActiveDocument;
                foreach (object selected in model.SelectSet)
                {
                    var document = DocumentProperties.ResolveDocument(selected, _application);
                    if (document == null)
                        continue;
                    string path = null;
                    try { path = document.FullFileName; }
                    catch { } // unsaved documents have no distinct path
                    // HashSet.Add returns false for a path already seen; an empty path skips the
                    // check entirely.
                    if (!string.IsNullOrEmpty(path) && !seen.Add(path))
                        continue;
                    documents.Add(document);
                }

                // Bags are built only after every document is known, because each bag needs the
                // complete list.
                foreach (var document in documents)
                    bags.Add(new DocumentPropertyBag(document, _settings.DisplayProperties, documents));
            }
            catch (Exception ex)
            {
            }

            // If the first loop throws, no bags exist and the panel falls back to empty.
            if (bags.Count == 0)
            {
                ShowEmpty();
                return;
            }

            grid.SelectedObjects = bags.ToArray();
            SetThumbnailImage(null);
            // Counts distinct documents, which can be fewer than the selected items.
            status.Text = UiLanguage.F("{0} documents selected — edits apply to all", bags.Count);
        }

        void UpdateThumbnail(INV.Document document)
        {
            if (!_settings.ShowThumbnail)
            {
                thumbnailHost.Visible = false;
                SetThumbnailImage(null);
                return;
            }

            thumbnailHost.Visible = true;
            thumbnailHost.Height = Math.Max(60, _settings.ThumbnailHeight);

            // A floor of 40 pixels per side still requests a usable image when the box is
            // collapsed or not yet laid out.
            int width = Math.Max(40, thumbnail.ClientSize.Width);
            int height = Math.Max(40, thumbnail.ClientSize.Height);

            var picture = DocumentThumbnail.Get(document, width, height);
            SetThumbnailImage(picture);
        }

        /// <summary>Swaps the preview image without leaking the previous bitmap.</summary>
        void SetThumbnailImage(Image image)
        {
            var previous = thumbnail.Image;
            thumbnail.Image = image;
            // The new image is assigned before the old one is disposed, so the picture box never
            // paints a disposed bitmap.
            previous?.Dispose();
        }

        /// <summary>
        /// Leaves the status colour untouched; callers that show a message set it themselves.
        /// </summary>
        void ShowEmpty()
        {
            bomSection.Visible = false;
            grid.SelectedObject = null;
            SetThumbnailImage(null);
            status.Text = UiLanguage.T("No selection");
            _dashboard.Update(null);
        }

        /// <summary>
        /// For a file named Bracket.ipt with 3 selected this returns "Bracket.ipt  —  3 selected";
        /// with 0 it returns just the name.
        /// </summary>
        static string DescribeSelection(INV.Document document, int selectionCount)
        {
            string name;
            try
            {
                name = Path.GetFileName(document.FullFileName);
                if (string.IsNullOrEmpty(name))
                    name = "(unsaved)";
            }
            catch
            {
                name = "(unsaved)";
            }

            if (selectionCount <= 0)
                return name;

            return name + "  —  " + selectionCount + " selected";
        }

        // ------------------------------------------------------------------
        // Selection-mode strip
        // ------------------------------------------------------------------

        void RefreshModeStripIfChanged()
        {
            if (!_settings.ShowSelectionModeButtons)
                return;
            // Compares ordinally, so ids "a|b" against a stored "a|b|c" force a rebuild, while an
            // identical list keeps the existing buttons.
            var signature = BuildModeSignature(_modes.GetAvailableModes());
            if (!string.Equals(signature, _modeSignature, StringComparison.Ordinal))
                RebuildModeButtons();
        }

        /// <summary>Resizes the section to exactly wrap its buttons.</summary>
        void FitModeSection()
        {
            int innerWidth = modeSection.DisplayRectangle.Width;
            if (innerWidth <= 0)
                return;
            // Chrome is the section's height outside its display area. With a preferred strip
            // height of 64 and chrome of 20 the target is 84; the floor of 28 applies when the
            // strip is empty.
            int neededHeight = modeStrip.GetPreferredSize(new Size(innerWidth, 0)).Height;
            int chromeHeight = modeSection.Height - modeSection.DisplayRectangle.Height;
            int target = Math.Max(28, neededHeight + chromeHeight);
            if (modeSection.Height != target)
                modeSection.Height = target;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A hidden section is skipped; RebuildModeButtons fits it whenever it is rebuilt.
            if (modeSection.Visible)
                FitModeSection();
        }

        static string BuildModeSignature(IReadOnlyList<SelectionFilterMode> modes)
            => string.Join("|", System.Linq.Enumerable.Select(modes, m => m.Id));

        void RebuildModeButtons()
        {
            if (!_settings.ShowSelectionModeButtons)
            {
                modeSection.Visible = false;
                _modeSignature = null;
                return;
            }

            var modes = _modes.GetAvailableModes();
            _modeSignature = BuildModeSignature(modes);

            // Layout is suspended so removing and adding buttons triggers a single layout pass.
            modeStrip.SuspendLayout();
            // The controls are copied to a list first, because disposing a control removes it from
            // the collection being walked.
            foreach (Control old in modeStrip.Controls.Cast<Control>().ToList())
            {
                if (old is Button existing && existing.Image != null)
                {
                    // A button does not dispose its own Image, so the icon is detached and
                    // disposed here.
                    Image icon = existing.Image;
                    existing.Image = null;
                    icon.Dispose();
                }
                old.Dispose();
            }
            modeStrip.Controls.Clear();

            foreach (var mode in modes)
                modeStrip.Controls.Add(BuildModeButton(mode));
            modeStrip.ResumeLayout();

            // Size the strip to its buttons: shorter when few, a second row when
            // many, never cut off.
            FitModeSection();
            // Hidden when Inventor offers no modes for the current context.
            modeSection.Visible = _settings.ShowSelectionModeButtons && modes.Count > 0;
            // Marks the active mode on the new buttons, which start unhighlighted.
            RefreshModeButtons();
        }

        Control BuildModeButton(SelectionFilterMode mode)
        {
            var button = new ThemedButton
            {
                Width = 34,
                Height = 30,
                Kind = ButtonKind.Standard,
                Glyph = mode.Glyph,
                Margin = new Padding(0, 0, 4, 2),
                Tag = mode,
                Description = mode.DisplayName
            };

            // Each handler captures its own mode; a false result from Activate leaves the previous
            // mode active and explains why in the status line.
            button.Click += (s, e) =>
            {
                if (!_modes.Activate(mode))
                {
                    status.Text = UiLanguage.F("Inventor did not accept '{0}' right now (a command may be running).", mode.DisplayName);
                    return;
                }

                status.Text = UiLanguage.F("Select mode: {0}", mode.DisplayName);
            };

            return button;
        }

        void RefreshModeButtons()
        {
            foreach (Control control in modeStrip.Controls)
            {
                if (!(control is ThemedButton button)) continue;
                if (!(button.Tag is SelectionFilterMode mode)) continue;
                // Ids are compared without regard to case, so at most the buttons whose id matches
                // the active one are drawn as primary.
                button.Primary = string.Equals(mode.Id, _modes.ActiveModeId, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Changes are copied into the shared settings instance and saved only when the dialog
        /// returns OK; the panel then reapplies thumbnail size, dashboard, mode strip and contents.
        /// </summary>
        void OpenSettings(object sender, EventArgs e)
        {
            using (var dialog = new SelectionSettingsForm(_settings, _application))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                _settings.CopyFrom(dialog.Result);
                _settings.Save();

                thumbnailHost.Visible = _settings.ShowThumbnail;
                thumbnailHost.Height = Math.Max(60, _settings.ThumbnailHeight);
                _dashboard.Rebuild();
                RebuildModeButtons();
                UpdateFromActiveDocument();
            }
        }

        /// <summary>
        /// Assigned once in the constructor; ShowEmpty and UpdateDashboard both call into it.
        /// </summary>
        readonly CompanionDashboard _dashboard;
        readonly ToolTip _modeToolTip = new ToolTip();

        /// <summary>
        /// Docking works through the child controls from the highest index down, so header, added
        /// last, docks at the very top, followed by the mode, thumbnail and BOM sections, with
        /// status at the bottom and the grid filling what remains.
        /// </summary>
        void InitializeComponent()
        {
            this.grid = new System.Windows.Forms.PropertyGrid();
            this.status = new System.Windows.Forms.Label();
            this.thumbnailHost = new System.Windows.Forms.Panel();
            this.thumbnail = new System.Windows.Forms.PictureBox();
            this.modeSection = new BrareTro.Ui.SectionBox();
            this.modeStrip = new System.Windows.Forms.FlowLayoutPanel();
            this.header = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.buttonSettings = new BrareTro.Ui.ThemedButton();
            this.bomSection = new BrareTro.Ui.SectionBox();
            this.tableBom = new System.Windows.Forms.TableLayoutPanel();
            this.comboBom = new BrareTro.Ui.ThemedComboBox();
            this.buttonBomApply = new BrareTro.Ui.ThemedButton();
            this.bomSection.SuspendLayout();
            this.tableBom.SuspendLayout();
            this.thumbnailHost.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.thumbnail)).BeginInit();
            this.modeSection.SuspendLayout();
            this.header.SuspendLayout();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.BackColor = System.Drawing.Color.White; // dark:allow
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.HelpVisible = false;
            this.grid.Name = "grid";
            this.grid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.grid.TabIndex = 0;
            this.grid.ToolbarVisible = false;
            // 
            // status
            // 
            this.status.AutoEllipsis = true;
            this.status.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.status.ForeColor = System.Drawing.SystemColors.GrayText;
            this.status.Name = "status";
            this.status.Padding = new System.Windows.Forms.Padding(8, 4, 8, 0);
            this.status.Size = new System.Drawing.Size(320, 22);
            this.status.TabIndex = 1;
            this.status.Text = "No selection";
            // 
            // thumbnailHost
            // 
            this.thumbnailHost.Controls.Add(this.thumbnail);
            this.thumbnailHost.Dock = System.Windows.Forms.DockStyle.Top;
            this.thumbnailHost.Name = "thumbnailHost";
            this.thumbnailHost.Padding = new System.Windows.Forms.Padding(8, 6, 8, 6);
            this.thumbnailHost.Size = new System.Drawing.Size(320, 140);
            this.thumbnailHost.TabIndex = 2;
            // 
            // thumbnail
            // 
            this.thumbnail.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.thumbnail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.thumbnail.Name = "thumbnail";
            this.thumbnail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.thumbnail.TabIndex = 0;
            this.thumbnail.TabStop = false;
            // 
            // modeSection
            // 
            this.modeSection.BackColor = System.Drawing.SystemColors.Control;
            this.modeSection.Controls.Add(this.modeStrip);
            this.modeSection.Dock = System.Windows.Forms.DockStyle.Top;
            this.modeSection.ForeColor = System.Drawing.SystemColors.ControlText;
            this.modeSection.Name = "modeSection";
            this.modeSection.Padding = new System.Windows.Forms.Padding(6, 2, 6, 4);
            this.modeSection.Size = new System.Drawing.Size(320, 62);
            this.modeSection.TabIndex = 3;
            this.modeSection.TabStop = false;
            this.modeSection.Text = "Select Mode";
            // 
            // modeStrip
            // 
            this.modeStrip.BackColor = System.Drawing.Color.Transparent;
            this.modeStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.modeStrip.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.modeStrip.Margin = new System.Windows.Forms.Padding(0);
            this.modeStrip.Name = "modeStrip";
            this.modeStrip.Padding = new System.Windows.Forms.Padding(2);
            this.modeStrip.TabIndex = 0;
            this.modeStrip.WrapContents = true;
            // 
            // header
            // 
            this.header.BackColor = System.Drawing.SystemColors.Control;
            this.header.Controls.Add(this.labelTitle);
            this.header.Controls.Add(this.buttonSettings);
            this.header.Dock = System.Windows.Forms.DockStyle.Top;
            this.header.Name = "header";
            this.header.Padding = new System.Windows.Forms.Padding(8, 0, 4, 0);
            this.header.Size = new System.Drawing.Size(320, 34);
            this.header.TabIndex = 4;
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.TabIndex = 0;
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonSettings
            // 
            this.buttonSettings.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonSettings.FlatAppearance.BorderSize = 0;
            this.buttonSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSettings.Margin = new System.Windows.Forms.Padding(0);
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.Glyph = "\uE713";
            this.buttonSettings.AutoSize = true;
            this.buttonSettings.MinimumSize = new System.Drawing.Size(85, 34);
            this.buttonSettings.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.buttonSettings.Size = new System.Drawing.Size(85, 34);
            this.buttonSettings.TabIndex = 1;
            this.buttonSettings.Text = "Settings";
            this.buttonSettings.UseVisualStyleBackColor = true;
            // 
            // bomSection
            // 
            this.bomSection.AutoSize = true;
            this.bomSection.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.bomSection.BackColor = System.Drawing.SystemColors.Control;
            this.bomSection.Controls.Add(this.tableBom);
            this.bomSection.Dock = System.Windows.Forms.DockStyle.Top;
            this.bomSection.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bomSection.Name = "bomSection";
            this.bomSection.Padding = new System.Windows.Forms.Padding(8, 4, 8, 8);
            this.bomSection.TabIndex = 5;
            this.bomSection.TabStop = false;
            this.bomSection.Text = "BOM structure";
            this.bomSection.Visible = false;
            // 
            // tableBom
            // 
            this.tableBom.AutoSize = true;
            this.tableBom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableBom.ColumnCount = 2;
            this.tableBom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableBom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBom.Controls.Add(this.comboBom, 0, 0);
            this.tableBom.Controls.Add(this.buttonBomApply, 1, 0);
            this.tableBom.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableBom.Margin = new System.Windows.Forms.Padding(0);
            this.tableBom.Name = "tableBom";
            this.tableBom.RowCount = 1;
            this.tableBom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBom.TabIndex = 0;
            // 
            // comboBom
            // 
            this.comboBom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBom.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.comboBom.MinimumSize = new System.Drawing.Size(120, 0);
            this.comboBom.Name = "comboBom";
            this.comboBom.TabIndex = 0;
            // 
            // buttonBomApply
            // 
            this.buttonBomApply.AutoSize = true;
            this.buttonBomApply.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonBomApply.Margin = new System.Windows.Forms.Padding(0);
            this.buttonBomApply.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonBomApply.Name = "buttonBomApply";
            this.buttonBomApply.Primary = true;
            this.buttonBomApply.TabIndex = 1;
            this.buttonBomApply.Text = "Apply";
            this.buttonBomApply.UseVisualStyleBackColor = true;
            // 
            // SelectionPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White; // dark:allow
            this.Controls.Add(this.grid);
            this.Controls.Add(this.status);
            this.Controls.Add(this.bomSection);
            this.Controls.Add(this.thumbnailHost);
            this.Controls.Add(this.modeSection);
            this.Controls.Add(this.header);
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Name = "SelectionPageControl";
            this.Size = new System.Drawing.Size(320, 520);
            this.thumbnailHost.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.thumbnail)).EndInit();
            this.modeSection.ResumeLayout(false);
            this.modeSection.PerformLayout();
            this.header.ResumeLayout(false);
            this.tableBom.ResumeLayout(false);
            this.bomSection.ResumeLayout(false);
            this.bomSection.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        System.ComponentModel.IContainer components;
        System.Windows.Forms.PropertyGrid grid;
        System.Windows.Forms.Label status;
        System.Windows.Forms.Panel thumbnailHost;
        System.Windows.Forms.PictureBox thumbnail;
        SectionBox modeSection;
        FlowLayoutPanel modeStrip;
        Panel header;
        Label labelTitle;
        ThemedButton buttonSettings;
        SectionBox bomSection;
        TableLayoutPanel tableBom;
        ThemedComboBox comboBom;
        ThemedButton buttonBomApply;

        /// <summary>
        /// The combo box shows each item's ToString result, so this wrapper supplies readable text
        /// while UpdateBomSection and ApplyBomStructure use Value.
        /// </summary>
        sealed class BomChoice
        {
            public BomChoice(INV.BOMStructureEnum value)
            {
                Value = value;
            }
            public INV.BOMStructureEnum Value { get; }
            public override string ToString() => BrareTro.Backend.AutoDrawing.BatchDrawingFilter.Describe(Value);
        }
    }
}

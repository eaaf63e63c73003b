/*
 * A WinForms user control that puts an InventorBackend's assembly bonus operations behind buttons:
 * placement constraints, hiding components, audit checks and mirroring a part. Every click handler
 * passes its work to Run, which does nothing when the panel has no backend, shows a wait cursor,
 * and logs and reports any exception. Each operation returns an OperationResult; a failure or a
 * partial outcome goes to the status label through Warn, and a full success through Ok. The
 * _isolated field holds the one hidden-components state the panel owns. Isolate, ToggleIsolate and
 * RecoverIsolate change it, and each then calls ShowIsolateState so the Isolate button keeps
 * matching it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.Ui;

namespace BrareTro.Panels.AssemblyTools
{
    /// <summary>
    /// Assembly bonus tools on the active assembly: placement constraints,
    /// isolation of components, assembly checks and mirroring a part.
    /// </summary>
    public sealed class AssemblyToolsPanelUc : UserControl
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used. Run checks for that, so every
        /// button then does nothing instead of throwing.
        /// </summary>
        private readonly InventorBackend _backend;
        /// <summary>
        /// Read at click time for the machining threshold, placeholder materials, find suffix,
        /// mirror suffix and the saved isolate rule. IsolateByProperty writes the rule back and
        /// saves it. Null in the parameterless case, which the backend guard in Run covers.
        /// </summary>
        private readonly BrareTro.Settings.ShellSettings _settings;
        // What BrareTro is holding hidden for the operator, if anything.
        private VisibilityMemory _isolated;

        /// <summary>
        /// Owns the ToolTip created in InitializeComponent, and Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Panel scrollBody;
        private BrareTro.Ui.StackPanel grid;
        private BrareTro.Ui.SectionLabel labelSectionPlacement;
        private BrareTro.Ui.TileFlow tilePlacement;
        private BrareTro.Ui.ThemedButton buttonFlush;
        private BrareTro.Ui.ThemedButton buttonFlushFaces;
        private BrareTro.Ui.ThemedButton buttonMateFaces;
        private System.Windows.Forms.TableLayoutPanel panelOffset;
        private System.Windows.Forms.Label labelOffset;
        private BrareTro.Ui.ThemedTextBox textOffset;
        private BrareTro.Ui.ThemedButton buttonFlushParts;
        private System.Windows.Forms.TableLayoutPanel panelFlushAxis;
        private BrareTro.Ui.ThemedButton buttonFlushXy;
        private BrareTro.Ui.ThemedButton buttonFlushXz;
        private BrareTro.Ui.ThemedButton buttonFlushYz;
        private BrareTro.Ui.SectionLabel labelSectionView;
        private BrareTro.Ui.TileFlow tileView;
        private BrareTro.Ui.ThemedButton buttonIsolate;
        private BrareTro.Ui.ThemedButton buttonIsolateByProperty;
        private BrareTro.Ui.SectionLabel labelSectionCheck;
        private BrareTro.Ui.TileFlow tileCheck;
        private BrareTro.Ui.ThemedButton buttonCheckConstraints;
        private BrareTro.Ui.ThemedButton buttonCheckInterference;
        private BrareTro.Ui.ThemedButton buttonCheckDuplicates;
        private BrareTro.Ui.ThemedButton buttonCheckSheetMetal;
        private BrareTro.Ui.ThemedButton buttonCheckMachining;
        private BrareTro.Ui.ThemedButton buttonCheckMaterial;
        private BrareTro.Ui.ThemedButton buttonCheckDrawings;
        private BrareTro.Ui.ThemedButton buttonCheckOutside;
        private BrareTro.Ui.SectionLabel labelSectionParts;
        private BrareTro.Ui.TileFlow tileParts;
        private BrareTro.Ui.ThemedButton buttonMirror;
        private System.Windows.Forms.TableLayoutPanel panelStatus;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ToolTip tips;

        /// <summary>
        /// Builds the controls and their hover texts and nothing else. With no backend every action
        /// returns at once.
        /// </summary>
        public AssemblyToolsPanelUc()
        {
            InitializeComponent();
            // Has to run after InitializeComponent, because it sets properties on the buttons
            // created there. Called earlier, those buttons would still be null.
            Describe();
        }

        /// <summary>
        /// The chained this() has already built the controls before this body runs. RecoverIsolate
        /// depends on that, because ShowIsolateState writes to buttonIsolate.
        /// </summary>
        public AssemblyToolsPanelUc(Inventor.Application application,
                                    BrareTro.Settings.ShellSettings settings)
            : this()
        {
            _backend = new InventorBackend(application);
            // A null settings argument falls back to the stored settings, so _settings is never
            // null once a backend exists.
            _settings = settings ?? BrareTro.Settings.ShellSettings.Load();
            // Picks up an isolation that an earlier panel saved, so the button can offer
            // Un-isolate for it.
            RecoverIsolate();
        }

        // =========================================================
        // PLACEMENT
        // =========================================================

        private void buttonFlush_Click(object sender, EventArgs e) { Run(FlushToOrigin); }
        private void buttonFlushFaces_Click(object sender, EventArgs e) { Run(FlushFaces); }
        private void buttonMateFaces_Click(object sender, EventArgs e) { Run(MateFaces); }
        private void buttonFlushParts_Click(object sender, EventArgs e) { Run(FlushPartPlanes); }
        /// <summary>
        /// These three buttons differ only in the single plane they pass. The larger button passes
        /// no plane list and flushes all three.
        /// </summary>
        private void buttonFlushXy_Click(object sender, EventArgs e) { Run(() => FlushPartPlane(MirrorPlaneChoice.Xy)); }
        private void buttonFlushXz_Click(object sender, EventArgs e) { Run(() => FlushPartPlane(MirrorPlaneChoice.Xz)); }
        private void buttonFlushYz_Click(object sender, EventArgs e) { Run(() => FlushPartPlane(MirrorPlaneChoice.Yz)); }

        // =========================================================
        // VIEW
        // =========================================================

        private void buttonIsolate_Click(object sender, EventArgs e) { Run(ToggleIsolate); }
        private void buttonIsolateByProperty_Click(object sender, EventArgs e) { Run(IsolateByProperty); }

        // =========================================================
        // CHECKS
        // =========================================================

        private void buttonCheckConstraints_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Not constrained"), a => a.FindUnconstrained())); }
        private void buttonCheckInterference_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Interference"), a => a.FindInterference())); }
        private void buttonCheckDuplicates_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Same part"), a => a.FindDuplicateGeometry())); }
        private void buttonCheckSheetMetal_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Sheet metal"), a => a.CheckSheetMetal())); }
        /// <summary>
        /// The settings values are read when the button is pressed, not when the panel is built, so
        /// a change made in Settings applies to the next press.
        /// </summary>
        private void buttonCheckMachining_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Machining"), a => a.CheckMachining(_settings.MachiningWastePercent))); }
        private void buttonCheckMaterial_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Material"), a => a.CheckMaterials(_settings.PlaceholderMaterials))); }
        private void buttonCheckDrawings_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Drawings"), a => a.CheckDrawings(_settings.RenameMirrorFindSuffix))); }
        private void buttonCheckOutside_Click(object sender, EventArgs e) { Run(() => Check(UiLanguage.T("Outside the project"), a => a.CheckOutsideProject(null))); }

        // =========================================================
        // PARTS
        // =========================================================

        private void buttonMirror_Click(object sender, EventArgs e) { Run(MirrorPart); }

        // =========================================================
        // Actions
        // =========================================================

        private void Run(Action action)
        {
            // Only the parameterless constructor leaves _backend null. Every action would
            // otherwise fail on it or on _settings.
            if (_backend == null)
            {
                return;
            }
            // The context string goes only to the error log. The user sees the exception message
            // through Warn.
            Run(action, "an Assembly Tools action", Warn);
        }

        /// <summary>
        /// Static, and takes its warning sink as a parameter, so it reads nothing from a panel
        /// instance. An exception from the action is logged and turned into a status message. It is
        /// not rethrown.
        /// </summary>
        internal static void Run(Action action, string context, Action<string> warn)
        {
            // The cursor that was current is put back in finally, not simply reset to the default.
            // The wait cursor therefore clears even when the action throws.
            var prior = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, context);
                warn(UiLanguage.F("Error: {0}", ex.Message));
            }
            finally
            { Cursor.Current = prior; }
        }

        private void FlushToOrigin()
        {
            // Fails, with a message to show, when there is no single usable component selected.
            // Nothing is constrained in that case.
            var picked = _backend.AssemblyBonus.SelectedOccurrence();
            if (picked.Failed) { Warn(picked.Message); return; }
            var flushed = _backend.AssemblyBonus.FlushToAssemblyPlanes(picked.Value);
            if (flushed.Failed) { Warn(flushed.Message); return; }

            var outcome = flushed.Value;
            // Any shortfall turns the same summary into a warning. For example, two planes
            // constrained with one refused goes to Warn. Zero constrained also goes to Warn, even
            // when nothing was refused.
            if (outcome.Constrained == 0 || outcome.Refused.Count > 0) { Warn(outcome.Summarize()); }
            else { Ok(outcome.Summarize()); }
        }

        private void FlushPartPlanes()
        {
            var flushed = _backend.AssemblyBonus.FlushSelectedPartPlanes();
            if (flushed.Failed) { Warn(flushed.Message); return; }
            var outcome = flushed.Value;
            // Unlike the origin flush, this also warns when part of the selection was not a
            // component, such as an item that was skipped.
            if (outcome.PlanesConstrained == 0 || outcome.Refused.Count > 0 || outcome.SkippedNotComponents > 0) { Warn(outcome.Summarize()); }
            else { Ok(outcome.Summarize()); }
        }

        // One plane of every selected part, flushed to that of the first
        // selected part.
        private void FlushPartPlane(MirrorPlaneChoice plane)
        {
            // Wraps the single plane in an array for the overload that takes a plane list. The
            // reference is the first selected part.
            var flushed = _backend.AssemblyBonus.FlushSelectedPartPlanes(new[] { plane });
            if (flushed.Failed) { Warn(flushed.Message); return; }
            var outcome = flushed.Value;
            if (outcome.PlanesConstrained == 0 || outcome.Refused.Count > 0 || outcome.SkippedNotComponents > 0) { Warn(outcome.Summarize()); }
            else { Ok(outcome.Summarize()); }
        }

        private void FlushFaces() { ConstrainFaces(FaceConstraintKind.Flush); }
        private void MateFaces() { ConstrainFaces(FaceConstraintKind.Mate); }

        private void ConstrainFaces(FaceConstraintKind kind)
        {
            double offset;
            // The offset is parsed before any backend call. Unreadable text therefore stops the
            // run with the model untouched.
            if (!TryReadOffset(out offset)) { return; }
            // Only Mate takes the mate path. Every other kind value goes to the flush call.
            var done = kind == FaceConstraintKind.Mate
                ? _backend.AssemblyBonus.MateSelectedFaces(offset)
                : _backend.AssemblyBonus.FlushSelectedFaces(offset);
            if (done.Failed) { Warn(done.Message); return; }

            var outcome = done.Value;
            // Four conditions count as a shortfall: nothing constrained, a refused pair, a face
            // skipped on its own component, or a selection that was not a face. Any one of them
            // makes this a warning.
            if (outcome.Constrained == 0 || outcome.Refused.Count > 0
                || outcome.SkippedOwnComponent > 0 || outcome.SkippedNotFaces > 0) { Warn(outcome.Summarize()); }
            else { Ok(outcome.Summarize()); }
        }

        // Blank is zero; a value that is not a number is refused rather than
        // silently read as zero, since the constraint this feeds is permanent.
        private bool TryReadOffset(out double millimetres)
        {
            millimetres = 0;
            // A null Text is treated as empty, and surrounding spaces are ignored before the blank
            // test.
            var raw = (textOffset.Text ?? string.Empty).Trim();
            if (raw.Length == 0) return true;
            // A comma becomes a point, and the text is parsed with the invariant culture. So "2,5"
            // and "2.5" both give 2.5, "-1" gives -1 and "1e1" gives 10. "1.000,5" becomes
            // "1.000.5" and is refused.
            if (double.TryParse(raw.Replace(',', '.'),
                                System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture,
                                out millimetres)) return true;
            millimetres = 0;
            Warn(UiLanguage.F("Offset must be a number in millimetres — \"{0}\" is not one.", raw));
            // Focusing the box and selecting its text lets the user type a new value straight
            // away.
            textOffset.Focus();
            textOffset.SelectAll();
            return false;
        }

        // Pick a component by what it says about itself.
        private void IsolateByProperty()
        {
            string property;
            string value;
            PropertyMatch match;
            // The dialog opens with the last saved property, match and value.
            using (var dialog = new PropertyRuleDialog(_backend.Application,
                                                       _settings.IsolateRuleProperty,
                                                       _settings.IsolateRuleMatch,
                                                       _settings.IsolateRuleValue))
            {
                // Cancelling leaves both the settings and the view untouched.
                if (dialog.ShowDialog(this) != DialogResult.OK) { return; }
                property = dialog.Property;
                match = dialog.Match;
                value = dialog.Value;
                // The rule is saved as soon as OK is pressed, before the search runs. A rule that
                // matches nothing is still remembered. The match is stored by its MatchName text,
                // not as the PropertyMatch value.
                _settings.IsolateRuleProperty = property;
                _settings.IsolateRuleMatch = dialog.MatchName;
                _settings.IsolateRuleValue = value;
                _settings.Save();
            }

            // Uses the backend's own Audit, with no progress window, unlike the checks that go
            // through Check.
            var found = _backend.Audit.FindByProperty(property, match, value);
            if (found.Failed) { Warn(found.Message); return; }

            var audit = found.Value;
            // With no matches nothing is hidden, and any earlier isolation stays as it was. The
            // message gives the number of components examined.
            if (audit.Clean)
            {
                Warn(UiLanguage.F("No component where {0} ({1} checked).",
                                  AssemblyAuditOperations.Describe(property, match, value), audit.Examined));
                return;
            }
            Isolate(audit);
        }

        // Run one check and isolate what it finds.
        private void Check(string what, Func<AssemblyAuditOperations, OperationResult<AuditResult>> audit)
        {
            // Declared outside the using block so the result is still available after the progress
            // window has been disposed.
            OperationResult<AuditResult> result;
            // The check can take seconds — drawings especially — so a progress
            // window shows which one is running.
            using (var progress = new ProgressWindow(this, what))
            {
                result = audit(new AssemblyAuditOperations(_backend.Application, progress));
                // Cancellation is tested first, inside the using block. A cancelled check reports
                // only the cancellation, hides nothing and shows no report, whatever it returned.
                if (progress.Cancelled) { Warn(UiLanguage.F("{0}: cancelled.", what)); return; }
            }
            if (result.Failed) { Warn(result.Message); return; }

            var found = result.Value;
            // A clean result is reported as success and changes no visibility, so an earlier
            // isolation stays in place.
            if (found.Clean) { Ok(found.Title + ": " + found.Summarize()); return; }
            Isolate(found);
        }

        // Hides everything but what was just reported, then shows the report.
        // Un-isolate ends it. Isolating replaces an earlier isolation rather
        // than stacking on it.
        private void Isolate(AuditResult found)
        {
            string unrestored = null;
            // The previous isolation is undone first. If that fails, _isolated is kept, so
            // Un-isolate can still retry the restore, and no new isolation is attempted.
            if (_isolated != null)
            {
                var restored = _backend.Visibility.Restore(_isolated);
                if (restored.Failed) { unrestored = restored.Message; }
                else { _isolated = null; }
            }
            // A failed restore becomes a failed isolation that carries the restore's message. That
            // sends it down the same "Could not isolate" path.
            var done = unrestored == null ? _backend.Visibility.IsolateOccurrences(found.Offenders)
                                          : OperationResult<VisibilityMemory>.Fail(unrestored);
            string line;
            if (done.Ok)
            {
                // The new state replaces the old one. The old state was cleared just above when
                // its restore succeeded.
                _isolated = done.Value;
                line = UiLanguage.F("{0} component(s) isolated — press Un-isolate to bring the rest back.", found.Offenders.Count);
            }
            else { line = UiLanguage.F("Could not isolate: {0}", done.Message); }
            // The button is updated before the modal report opens, so it already reads Un-isolate
            // behind the dialog.
            ShowIsolateState();
            using (var report = new AuditReportDialog(found, line))
            { report.ShowDialog(this); }
            // Runs after the report closes. Findings stay in red on the status label even when the
            // isolation itself worked.
            Warn(found.Title + ": " + found.Summarize());
        }

        // Ours does not reset with the panel, so it has to be re-found rather
        // than assumed: a panel opened without the session that hid things
        // would otherwise offer to hide the whole model all over again.
        private void RecoverIsolate()
        {
            // An isolation already held in memory takes precedence over anything stored.
            if (_isolated != null) { return; }
            // Whatever Load returns becomes the current state. ShowIsolateState then shows Isolate
            // or Un-isolate depending only on whether it is null.
            _isolated = VisibilityMemory.Load();
            ShowIsolateState();
        }

        private void ToggleIsolate()
        {
            // The same button does both jobs. When something is held, a press restores it and does
            // not isolate.
            if (_isolated != null)
            {
                var restored = _backend.Visibility.Restore(_isolated);
                // On a failed restore the state is kept and the button still reads Un-isolate, so
                // the user can press again, for example after making that assembly active.
                if (restored.Failed) { Warn(restored.Message); return; }
                _isolated = null;
                ShowIsolateState();
                Ok(restored.Message);
                return;
            }

            var hidden = _backend.Visibility.IsolateSelected();
            if (hidden.Failed) { Warn(hidden.Message); return; }
            // Touched false means nothing was hidden. The state is not stored, so the button does
            // not switch to Un-isolate for a no-op.
            if (!hidden.Value.Touched) { Warn(UiLanguage.T("Nothing to hide — the selection is already everything visible.")); return; }
            _isolated = hidden.Value;
            ShowIsolateState();
            Ok(hidden.Message);
        }

        private void ShowIsolateState()
        {
            if (_isolated != null)
            {
                buttonIsolate.Active = true;
                buttonIsolate.Badge = "ON";
                buttonIsolate.Text = UiLanguage.T("Un-isolate");
                // Only the file name of the stored path is shown. A null path shows as an empty
                // name instead of throwing.
                buttonIsolate.Description = UiLanguage.F("Components are hidden in {0}.{1}Press to put them back. That assembly has to be the active document.",
                    System.IO.Path.GetFileName(_isolated.DocumentPath ?? string.Empty), Environment.NewLine);
            }
            else
            {
                buttonIsolate.Active = false;
                buttonIsolate.Badge = string.Empty;
                buttonIsolate.Text = UiLanguage.T("Isolate");
                // Uses the same text that Describe set at construction, so the tooltip returns to
                // its first wording.
                buttonIsolate.Description = IsolateTip;
            }
        }

        private void MirrorPart()
        {
            var picked = _backend.AssemblyBonus.SelectedOccurrence();
            if (picked.Failed) { Warn(picked.Message); return; }

            var occurrence = picked.Value;
            // Assemblies are refused before the plane dialog opens, so nothing is asked or written
            // for them.
            if (occurrence.DefinitionDocumentType != Inventor.DocumentTypeEnum.kPartDocumentObject)
            {
                Warn(UiLanguage.T("Mirror works on a part. That component is an assembly — mirror its parts instead."));
                return;
            }

            var sourcePath = occurrence.ReferencedDocumentDescriptor.FullDocumentName;
            // The same suffix goes to the dialog and to MirrorPart, so both work from one value
            // even if the settings change in between.
            var suffix = _settings.MirrorSuffix;

            MirrorPlaneChoice plane;
            using (var dialog = new MirrorPlaneDialog(sourcePath, suffix))
            {
                if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // The plane is read before the dialog is disposed, and only when OK was pressed.
                plane = dialog.Plane;
            }

            var done = _backend.AssemblyBonus.MirrorPart(occurrence, plane, suffix);
            if (done.Failed) { Warn(done.Message); return; }

            var outcome = done.Value;
            // Only the new file's name is shown, not its folder. The removed count is the number
            // of items cleared from the copy before the source was derived into it.
            var made = System.IO.Path.GetFileName(outcome.NewFilePath)
                     + " created — mirrored about " + AssemblyBonusOperations.Label(outcome.Plane)
                     + ", " + outcome.Removed + " item(s) cleared before deriving.";
            // A null PlacedAs means the file was written but could not be placed. That is reported
            // as a warning, with a fallback text when no reason was given.
            if (outcome.PlacedAs != null)
            {
                Ok(UiLanguage.F("{0} Placed as {1} where the source sits, and selected.", made, outcome.PlacedAs));
            }
            else
            {
                Warn(UiLanguage.F("{0} It could NOT be placed into the assembly: {1} — the part file is written and correct.",
                                  made, outcome.PlacementProblem ?? UiLanguage.T("unknown reason")));
            }
        }

        /// <summary>
        /// Both instance helpers send their message to this panel's own status label.
        /// </summary>
        private void Ok(string message)
        {
            Ok(labelStatus, message);
        }

        private void Warn(string message)
        {
            Warn(labelStatus, message);
        }

        /// <summary>
        /// Logs first and then recolours the label. Ok and Warn differ only in the log tag and the
        /// colour.
        /// </summary>
        internal static void Ok(Label status, string message)
        {
            ErrorLog.Activity("ok", message);
            status.ForeColor = Theme.Ok;
            status.Text = message;
        }

        internal static void Warn(Label status, string message)
        {
            ErrorLog.Activity("warn", message);
            status.ForeColor = Theme.Bad;
            status.Text = message;
        }

        // Isolate's hover text has to NAME the trap, because nothing else on
        // this page does and the consequence is an empty screen.
        private static string IsolateTip
        {
            // Rebuilt on every read, so the text is whatever UiLanguage.F returns at that moment.
            get
            {
                return UiLanguage.F("Hides everything except the selected components.{0}"
                                  + "A component holding a selected one stays visible, so isolating{0}"
                                  + "a nested part works; its siblings are hidden instead.{0}"
                                  + "Press again to put every component back exactly as it was.",
                    Environment.NewLine);
            }
        }

        /// <summary>
        /// Runs once, at construction. It fills the hover text of each button and sets one shared
        /// tooltip for the offset field.
        /// </summary>
        private void Describe()
        {
            buttonFlush.Description = UiLanguage.F("Flushes the selected component's XY, XZ and YZ origin planes{0}against the assembly's, which lands it on the assembly origin.{1}Planes that would over-constrain it are reported and skipped.", Environment.NewLine, Environment.NewLine);
            buttonFlushFaces.Description = UiLanguage.F("Flushes every selected face to the FIRST one you picked —{0}coplanar, both pointing the same way.{1}Pick the reference face, then a face on each part that has to sit{2}flush with it, then press. Inventor's own Constrain does one pair{3}at a time, which is the whole reason this exists.",
                Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            buttonFlushParts.Description = UiLanguage.F("Click two parts (or more), then press: the XY, XZ and YZ origin planes{0}of each part are flushed to those of the FIRST part you clicked,{1}so it lands on that part's origin, turned the same way.{2}A face counts as its part. Grounded parts and planes that would{3}over-constrain are reported and skipped.",
                Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            buttonFlushXy.Description = UiLanguage.T("Flushes the XY origin plane of selected components to the first selected component.");
            buttonFlushXz.Description = UiLanguage.T("Flushes the XZ origin plane of selected components to the first selected component.");
            buttonFlushYz.Description = UiLanguage.T("Flushes the YZ origin plane of selected components to the first selected component.");
            buttonMateFaces.Description = UiLanguage.F("Mates every selected face to the FIRST one you picked —{0}touching, the faces pointing at each other.{1}Same selection order as Flush faces. Which of the two you want{2}is the difference between two backs in one plane and a plate{3}landing on a base.",
                Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            var offsetTip = UiLanguage.F("The gap left between the faces, in millimetres.{0}0 puts them together. A negative number is simply the other way.{0}Both Flush faces and Mate faces read it, and it stays put{0}between presses — check it before a run that surprises you.",
                Environment.NewLine);
            // The same tip goes on the caption and on the box, so hovering either one shows it.
            tips.SetToolTip(labelOffset, offsetTip);
            tips.SetToolTip(textOffset, offsetTip);

            buttonIsolate.Description = IsolateTip;
            buttonIsolateByProperty.Description = UiLanguage.F("Isolates the components matching an iProperty rule —{0}\"Part Number contains BRK\", \"Vendor equals ACME\",{1}\"Description is empty\".{2}The property is found by name in whichever set holds it, and{3}the rule is remembered for next time.",
                Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);

            buttonCheckConstraints.Description = UiLanguage.F("Lists the components that can still move, and isolates them.{0}Grounded components are not reported — being fixed in place IS{1}their constraint.", Environment.NewLine, Environment.NewLine);
            buttonCheckInterference.Description = UiLanguage.F("Runs Inventor's interference analysis over the whole assembly{0}at once, lists every overlapping pair with the volume of the{1}overlap, and isolates both sides of every one.", Environment.NewLine, Environment.NewLine);
            buttonCheckDuplicates.Description = UiLanguage.F("Finds parts that look identical but live in different files —{0}the same bracket saved twice, which becomes two BOM lines,{1}two drawings and two nesting entries.{2}Matched on volume, size and face/edge count, so read the{3}result as candidates rather than proof.", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            buttonCheckSheetMetal.Description = UiLanguage.F("For every sheet metal part: is there a flat pattern, and does{0}the thickness in the style match the geometry?{1}A part modelled at 2.5 mm under a 3 mm style cuts wrong and{2}nothing in Inventor complains. Nesting silently skips a part{3}with no flat pattern.", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            buttonCheckMachining.Description = UiLanguage.F("Finds the parts the shop will cut from solid — not sheet metal,{0}not Content Center, not purchased — and says how much of the{1}billet each one throws away.{2}Above the threshold in Home → Settings it is flagged as worth{3}a second look: a different stock size, a weldment, a casting.{4}A prompt, not a verdict — some parts have to be machined.", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            buttonCheckMaterial.Description = UiLanguage.F("Finds the parts nobody chose a material for, and isolates them.{0}Three ways that happens: no material at all, the template's{1}placeholder still sitting there, or a material with no density{2}— which reads as assigned and then makes every mass zero.{3}Content Center and purchased parts are skipped: their material{4}is somebody else's to know.", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            buttonCheckDrawings.Description = UiLanguage.F("Opens the drawing of every model in the assembly and reports{0}what a rename or a copy can leave behind: a reference to a file{1}that is gone, a drawing that shows another model than the one it{2}is named after, and dimensions that lost their geometry.{3}A drawing that also shows its mirrored part is fine. Nothing is saved.", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
            buttonCheckOutside.Description = UiLanguage.F("Lists the files the assembly uses that are not under the active{0}project — not in its workspace, a library, a workgroup or the{1}Content Center folder. They are found today by where they{2}happen to be, and are left out when the job is copied or sent.", Environment.NewLine, Environment.NewLine, Environment.NewLine);

            buttonMirror.Description = UiLanguage.F("Makes a mirrored twin of the selected part.{0}The twin is a copy of the source file, so it keeps the iProperties{1}and the template. Its features, sketches and parameters are{2}emptied, then the source is derived back in — bodies only,{3}mirrored about the plane you pick.{4}The twin is placed where the source sits and left selected;{5}no constraints are added.", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine);
        }

        /// <summary>
        /// The ToolTip lives in components and is released here. The child controls are released by
        /// base.Dispose through the control collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a header docked at the top, a status strip docked at the bottom, and
        /// scrollBody filling the rest. scrollBody is added first so that it docks last and takes
        /// whatever space the header and status strip leave. The offset box starts at "0", and the
        /// status label starts with a prompt to select a component.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.scrollBody = new System.Windows.Forms.Panel();
            this.grid = new BrareTro.Ui.StackPanel();
            this.labelSectionPlacement = new BrareTro.Ui.SectionLabel();
            this.tilePlacement = new BrareTro.Ui.TileFlow();
            this.buttonFlush = new BrareTro.Ui.ThemedButton();
            this.buttonFlushFaces = new BrareTro.Ui.ThemedButton();
            this.buttonMateFaces = new BrareTro.Ui.ThemedButton();
            this.panelOffset = new System.Windows.Forms.TableLayoutPanel();
            this.labelOffset = new System.Windows.Forms.Label();
            this.textOffset = new BrareTro.Ui.ThemedTextBox();
            this.buttonFlushParts = new BrareTro.Ui.ThemedButton();
            this.panelFlushAxis = new System.Windows.Forms.TableLayoutPanel();
            this.buttonFlushXy = new BrareTro.Ui.ThemedButton();
            this.buttonFlushXz = new BrareTro.Ui.ThemedButton();
            this.buttonFlushYz = new BrareTro.Ui.ThemedButton();
            this.labelSectionView = new BrareTro.Ui.SectionLabel();
            this.tileView = new BrareTro.Ui.TileFlow();
            this.buttonIsolate = new BrareTro.Ui.ThemedButton();
            this.buttonIsolateByProperty = new BrareTro.Ui.ThemedButton();
            this.labelSectionCheck = new BrareTro.Ui.SectionLabel();
            this.tileCheck = new BrareTro.Ui.TileFlow();
            this.buttonCheckConstraints = new BrareTro.Ui.ThemedButton();
            this.buttonCheckInterference = new BrareTro.Ui.ThemedButton();
            this.buttonCheckDuplicates = new BrareTro.Ui.ThemedButton();
            this.buttonCheckSheetMetal = new BrareTro.Ui.ThemedButton();
            this.buttonCheckMachining = new BrareTro.Ui.ThemedButton();
            this.buttonCheckMaterial = new BrareTro.Ui.ThemedButton();
            this.buttonCheckDrawings = new BrareTro.Ui.ThemedButton();
            this.buttonCheckOutside = new BrareTro.Ui.ThemedButton();
            this.labelSectionParts = new BrareTro.Ui.SectionLabel();
            this.tileParts = new BrareTro.Ui.TileFlow();
            this.buttonMirror = new BrareTro.Ui.ThemedButton();
            this.panelStatus = new System.Windows.Forms.TableLayoutPanel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.tips = new System.Windows.Forms.ToolTip(this.components);
            this.panelHeader.SuspendLayout();
            this.scrollBody.SuspendLayout();
            this.grid.SuspendLayout();
            this.tilePlacement.SuspendLayout();
            this.tileView.SuspendLayout();
            this.tileCheck.SuspendLayout();
            this.tileParts.SuspendLayout();
            this.panelOffset.SuspendLayout();
            this.panelStatus.SuspendLayout();
            this.SuspendLayout();
            //
            // panelHeader
            //
            this.panelHeader.BackColor = System.Drawing.SystemColors.Control;
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(360, 30);
            this.panelHeader.TabIndex = 0;
            //
            // labelTitle
            //
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Assembly Bonus Tools";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // scrollBody
            //
            this.scrollBody.AutoScroll = false;
            this.scrollBody.BackColor = System.Drawing.Color.White;
            this.scrollBody.Controls.Add(this.grid);
            this.scrollBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scrollBody.Name = "scrollBody";
            this.scrollBody.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.scrollBody.TabIndex = 1;
            //
            // grid
            //
            this.grid.AutoScroll = true;
            this.grid.Controls.Add(this.labelSectionPlacement);
            this.grid.Controls.Add(this.tilePlacement);
            this.grid.Controls.Add(this.labelSectionView);
            this.grid.Controls.Add(this.tileView);
            this.grid.Controls.Add(this.labelSectionCheck);
            this.grid.Controls.Add(this.tileCheck);
            this.grid.Controls.Add(this.labelSectionParts);
            this.grid.Controls.Add(this.tileParts);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Name = "grid";
            this.grid.Padding = new System.Windows.Forms.Padding(0);
            this.grid.TabIndex = 0;
            //
            // labelSectionPlacement
            //
            this.labelSectionPlacement.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelSectionPlacement.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelSectionPlacement.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelSectionPlacement.Name = "labelSectionPlacement";
            this.labelSectionPlacement.Size = new System.Drawing.Size(300, 22);
            this.labelSectionPlacement.TabIndex = 1;
            this.labelSectionPlacement.Text = "Placement";
            //
            // buttonFlush
            //
            this.buttonFlush.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonFlush.Glyph = "\uE707";
            this.buttonFlush.Needs = "Needs: an assembly open";
            this.buttonFlush.Margin = new System.Windows.Forms.Padding(0);
            this.buttonFlush.Name = "buttonFlush";
            this.buttonFlush.Size = new System.Drawing.Size(96, 62);
            this.buttonFlush.TabIndex = 2;
            this.buttonFlush.Text = "Flush to origin";
            this.buttonFlush.UseVisualStyleBackColor = false;
            this.buttonFlush.Click += new System.EventHandler(this.buttonFlush_Click);
            //
            // buttonFlushFaces
            //
            this.buttonFlushFaces.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonFlushFaces.Glyph = "\uE8E3";
            this.buttonFlushFaces.Needs = "Needs: an assembly open";
            this.buttonFlushFaces.Margin = new System.Windows.Forms.Padding(0);
            this.buttonFlushFaces.Name = "buttonFlushFaces";
            this.buttonFlushFaces.Size = new System.Drawing.Size(96, 62);
            this.buttonFlushFaces.TabIndex = 3;
            this.buttonFlushFaces.Text = "Flush faces";
            this.buttonFlushFaces.UseVisualStyleBackColor = false;
            this.buttonFlushFaces.Click += new System.EventHandler(this.buttonFlushFaces_Click);
            //
            // buttonMateFaces
            //
            this.buttonMateFaces.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonMateFaces.Glyph = "\uE8AB";
            this.buttonMateFaces.Needs = "Needs: an assembly open";
            this.buttonMateFaces.Margin = new System.Windows.Forms.Padding(0);
            this.buttonMateFaces.Name = "buttonMateFaces";
            this.buttonMateFaces.Size = new System.Drawing.Size(96, 62);
            this.buttonMateFaces.TabIndex = 4;
            this.buttonMateFaces.Text = "Mate faces";
            this.buttonMateFaces.UseVisualStyleBackColor = false;
            this.buttonMateFaces.Click += new System.EventHandler(this.buttonMateFaces_Click);
            //
            // panelOffset
            //
            this.panelOffset.AutoSize = true;
            this.panelOffset.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelOffset.ColumnCount = 2;
            this.panelOffset.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelOffset.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelOffset.Controls.Add(this.labelOffset, 0, 0);
            this.panelOffset.Controls.Add(this.textOffset, 1, 0);
            this.panelOffset.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.panelOffset.Name = "panelOffset";
            this.panelOffset.RowCount = 1;
            this.panelOffset.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelOffset.TabIndex = 4;
            //
            // labelOffset
            //
            this.labelOffset.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelOffset.AutoSize = true;
            this.labelOffset.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.TabIndex = 0;
            this.labelOffset.Text = "Offset mm";
            //
            // textOffset
            //
            this.textOffset.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textOffset.Margin = new System.Windows.Forms.Padding(0);
            this.textOffset.MinimumSize = new System.Drawing.Size(40, 0);
            this.textOffset.Name = "textOffset";
            this.textOffset.TabIndex = 1;
            this.textOffset.Text = "0";
            this.textOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            //
            // buttonFlushParts
            //
            this.buttonFlushParts.Kind = BrareTro.Ui.ButtonKind.Row;
            this.buttonFlushParts.Glyph = "\uE81E";
            this.buttonFlushParts.Needs = "Needs: an assembly open";
            this.buttonFlushParts.Margin = new System.Windows.Forms.Padding(0);
            this.buttonFlushParts.Name = "buttonFlushParts";
            this.buttonFlushParts.Size = new System.Drawing.Size(96, 62);
            this.buttonFlushParts.TabIndex = 5;
            this.buttonFlushParts.Text = "Flush part planes (XY, XZ, YZ)";
            this.buttonFlushParts.UseVisualStyleBackColor = false;
            this.buttonFlushParts.Click += new System.EventHandler(this.buttonFlushParts_Click);
            //
            // panelFlushAxis
            //
            this.panelFlushAxis.AutoSize = true;
            this.panelFlushAxis.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelFlushAxis.ColumnCount = 3;
            this.panelFlushAxis.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.panelFlushAxis.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.panelFlushAxis.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.34F));
            this.panelFlushAxis.Controls.Add(this.buttonFlushXy, 0, 0);
            this.panelFlushAxis.Controls.Add(this.buttonFlushXz, 1, 0);
            this.panelFlushAxis.Controls.Add(this.buttonFlushYz, 2, 0);
            this.panelFlushAxis.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFlushAxis.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.panelFlushAxis.Name = "panelFlushAxis";
            this.panelFlushAxis.RowCount = 1;
            this.panelFlushAxis.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelFlushAxis.TabIndex = 6;
            //
            // buttonFlushXy
            //
            this.buttonFlushXy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonFlushXy.Height = 28;
            this.buttonFlushXy.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.buttonFlushXy.Name = "buttonFlushXy";
            this.buttonFlushXy.Needs = "Needs: an assembly open";
            this.buttonFlushXy.Text = "Flush XY";
            this.buttonFlushXy.UseVisualStyleBackColor = true;
            this.buttonFlushXy.Click += new System.EventHandler(this.buttonFlushXy_Click);
            //
            // buttonFlushXz
            //
            this.buttonFlushXz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonFlushXz.Height = 28;
            this.buttonFlushXz.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonFlushXz.Name = "buttonFlushXz";
            this.buttonFlushXz.Needs = "Needs: an assembly open";
            this.buttonFlushXz.Text = "Flush XZ";
            this.buttonFlushXz.UseVisualStyleBackColor = true;
            this.buttonFlushXz.Click += new System.EventHandler(this.buttonFlushXz_Click);
            //
            // buttonFlushYz
            //
            this.buttonFlushYz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonFlushYz.Height = 28;
            this.buttonFlushYz.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.buttonFlushYz.Name = "buttonFlushYz";
            this.buttonFlushYz.Needs = "Needs: an assembly open";
            this.buttonFlushYz.Text = "Flush YZ";
            this.buttonFlushYz.UseVisualStyleBackColor = true;
            this.buttonFlushYz.Click += new System.EventHandler(this.buttonFlushYz_Click);
            //
            // tilePlacement
            //
            this.tilePlacement.Controls.Add(this.buttonFlush);
            this.tilePlacement.Controls.Add(this.buttonFlushFaces);
            this.tilePlacement.Controls.Add(this.buttonMateFaces);
            this.tilePlacement.Controls.Add(this.panelOffset);
            this.tilePlacement.Controls.Add(this.buttonFlushParts);
            this.tilePlacement.Controls.Add(this.panelFlushAxis);
            this.tilePlacement.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tilePlacement.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.tilePlacement.Name = "tilePlacement";
            this.tilePlacement.Size = new System.Drawing.Size(300, 80);
            this.tilePlacement.TabIndex = 6;
            //
            // labelSectionView
            //
            this.labelSectionView.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelSectionView.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelSectionView.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelSectionView.Name = "labelSectionView";
            this.labelSectionView.Size = new System.Drawing.Size(300, 22);
            this.labelSectionView.TabIndex = 7;
            this.labelSectionView.Text = "View";
            //
            // buttonIsolate
            //
            this.buttonIsolate.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonIsolate.Glyph = "\uE9A9";
            this.buttonIsolate.Needs = "Needs: an assembly open";
            this.buttonIsolate.Margin = new System.Windows.Forms.Padding(0);
            this.buttonIsolate.Name = "buttonIsolate";
            this.buttonIsolate.Size = new System.Drawing.Size(96, 62);
            this.buttonIsolate.TabIndex = 8;
            this.buttonIsolate.Text = "Isolate";
            this.buttonIsolate.UseVisualStyleBackColor = false;
            this.buttonIsolate.Click += new System.EventHandler(this.buttonIsolate_Click);
            //
            // buttonIsolateByProperty
            //
            this.buttonIsolateByProperty.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonIsolateByProperty.Glyph = "\uE71D";
            this.buttonIsolateByProperty.Needs = "Needs: an assembly open";
            this.buttonIsolateByProperty.Margin = new System.Windows.Forms.Padding(0);
            this.buttonIsolateByProperty.Name = "buttonIsolateByProperty";
            this.buttonIsolateByProperty.Size = new System.Drawing.Size(96, 62);
            this.buttonIsolateByProperty.TabIndex = 9;
            this.buttonIsolateByProperty.Text = "By property...";
            this.buttonIsolateByProperty.UseVisualStyleBackColor = false;
            this.buttonIsolateByProperty.Click += new System.EventHandler(this.buttonIsolateByProperty_Click);
            //
            // tileView
            //
            this.tileView.Controls.Add(this.buttonIsolate);
            this.tileView.Controls.Add(this.buttonIsolateByProperty);
            this.tileView.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tileView.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.tileView.Name = "tileView";
            this.tileView.Size = new System.Drawing.Size(300, 80);
            this.tileView.TabIndex = 10;
            //
            // labelSectionCheck
            //
            this.labelSectionCheck.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelSectionCheck.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelSectionCheck.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelSectionCheck.Name = "labelSectionCheck";
            this.labelSectionCheck.Size = new System.Drawing.Size(300, 22);
            this.labelSectionCheck.TabIndex = 11;
            this.labelSectionCheck.Text = "Check";
            //
            // buttonCheckConstraints
            //
            this.buttonCheckConstraints.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckConstraints.Glyph = "\uE7BA";
            this.buttonCheckConstraints.Needs = "Needs: an assembly open";
            this.buttonCheckConstraints.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckConstraints.Name = "buttonCheckConstraints";
            this.buttonCheckConstraints.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckConstraints.TabIndex = 12;
            this.buttonCheckConstraints.Text = "Not constrained";
            this.buttonCheckConstraints.UseVisualStyleBackColor = false;
            this.buttonCheckConstraints.Click += new System.EventHandler(this.buttonCheckConstraints_Click);
            //
            // buttonCheckInterference
            //
            this.buttonCheckInterference.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckInterference.Glyph = "\uE8AF";
            this.buttonCheckInterference.Needs = "Needs: an assembly open";
            this.buttonCheckInterference.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckInterference.Name = "buttonCheckInterference";
            this.buttonCheckInterference.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckInterference.TabIndex = 13;
            this.buttonCheckInterference.Text = "Interference";
            this.buttonCheckInterference.UseVisualStyleBackColor = false;
            this.buttonCheckInterference.Click += new System.EventHandler(this.buttonCheckInterference_Click);
            //
            // buttonCheckDuplicates
            //
            this.buttonCheckDuplicates.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckDuplicates.Glyph = "\uE8F1";
            this.buttonCheckDuplicates.Needs = "Needs: an assembly open";
            this.buttonCheckDuplicates.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckDuplicates.Name = "buttonCheckDuplicates";
            this.buttonCheckDuplicates.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckDuplicates.TabIndex = 14;
            this.buttonCheckDuplicates.Text = "Same part";
            this.buttonCheckDuplicates.UseVisualStyleBackColor = false;
            this.buttonCheckDuplicates.Click += new System.EventHandler(this.buttonCheckDuplicates_Click);
            //
            // buttonCheckSheetMetal
            //
            this.buttonCheckSheetMetal.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckSheetMetal.Glyph = "\uE8B7";
            this.buttonCheckSheetMetal.Needs = "Needs: an assembly open";
            this.buttonCheckSheetMetal.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckSheetMetal.Name = "buttonCheckSheetMetal";
            this.buttonCheckSheetMetal.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckSheetMetal.TabIndex = 15;
            this.buttonCheckSheetMetal.Text = "Sheet metal";
            this.buttonCheckSheetMetal.UseVisualStyleBackColor = false;
            this.buttonCheckSheetMetal.Click += new System.EventHandler(this.buttonCheckSheetMetal_Click);
            //
            // buttonCheckMachining
            //
            this.buttonCheckMachining.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckMachining.Glyph = "\uE90F";
            this.buttonCheckMachining.Needs = "Needs: an assembly open";
            this.buttonCheckMachining.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckMachining.Name = "buttonCheckMachining";
            this.buttonCheckMachining.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckMachining.TabIndex = 16;
            this.buttonCheckMachining.Text = "Machining";
            this.buttonCheckMachining.UseVisualStyleBackColor = false;
            this.buttonCheckMachining.Click += new System.EventHandler(this.buttonCheckMachining_Click);
            //
            // buttonCheckMaterial
            //
            this.buttonCheckMaterial.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckMaterial.Glyph = "\uE783";
            this.buttonCheckMaterial.Needs = "Needs: an assembly open";
            this.buttonCheckMaterial.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckMaterial.Name = "buttonCheckMaterial";
            this.buttonCheckMaterial.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckMaterial.TabIndex = 17;
            this.buttonCheckMaterial.Text = "No material";
            this.buttonCheckMaterial.UseVisualStyleBackColor = false;
            this.buttonCheckMaterial.Click += new System.EventHandler(this.buttonCheckMaterial_Click);
            //
            // buttonCheckDrawings
            //
            this.buttonCheckDrawings.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckDrawings.Glyph = "\uE8A5";
            this.buttonCheckDrawings.Needs = "Needs: an assembly open";
            this.buttonCheckDrawings.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckDrawings.Name = "buttonCheckDrawings";
            this.buttonCheckDrawings.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckDrawings.TabIndex = 18;
            this.buttonCheckDrawings.Text = "Drawings";
            this.buttonCheckDrawings.UseVisualStyleBackColor = false;
            this.buttonCheckDrawings.Click += new System.EventHandler(this.buttonCheckDrawings_Click);
            //
            // buttonCheckOutside
            //
            this.buttonCheckOutside.Kind = BrareTro.Ui.ButtonKind.Tile;
            this.buttonCheckOutside.Glyph = "\uE8B7";
            this.buttonCheckOutside.Needs = "Needs: an assembly open";
            this.buttonCheckOutside.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCheckOutside.Name = "buttonCheckOutside";
            this.buttonCheckOutside.Size = new System.Drawing.Size(96, 62);
            this.buttonCheckOutside.TabIndex = 19;
            this.buttonCheckOutside.Text = "Outside the project";
            this.buttonCheckOutside.UseVisualStyleBackColor = false;
            this.buttonCheckOutside.Click += new System.EventHandler(this.buttonCheckOutside_Click);
            //
            // tileCheck
            //
            this.tileCheck.Controls.Add(this.buttonCheckConstraints);
            this.tileCheck.Controls.Add(this.buttonCheckInterference);
            this.tileCheck.Controls.Add(this.buttonCheckDuplicates);
            this.tileCheck.Controls.Add(this.buttonCheckSheetMetal);
            this.tileCheck.Controls.Add(this.buttonCheckMachining);
            this.tileCheck.Controls.Add(this.buttonCheckMaterial);
            this.tileCheck.Controls.Add(this.buttonCheckDrawings);
            this.tileCheck.Controls.Add(this.buttonCheckOutside);
            this.tileCheck.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tileCheck.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.tileCheck.Name = "tileCheck";
            this.tileCheck.Size = new System.Drawing.Size(300, 80);
            this.tileCheck.TabIndex = 18;
            //
            // labelSectionParts
            //
            this.labelSectionParts.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelSectionParts.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelSectionParts.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelSectionParts.Name = "labelSectionParts";
            this.labelSectionParts.Size = new System.Drawing.Size(300, 22);
            this.labelSectionParts.TabIndex = 19;
            this.labelSectionParts.Text = "Parts";
            //
            // buttonMirror
            //
            this.buttonMirror.Kind = BrareTro.Ui.ButtonKind.Row;
            this.buttonMirror.Glyph = "\uE89A";
            this.buttonMirror.Needs = "Needs: an assembly open";
            this.buttonMirror.Margin = new System.Windows.Forms.Padding(0);
            this.buttonMirror.Name = "buttonMirror";
            this.buttonMirror.Size = new System.Drawing.Size(96, 62);
            this.buttonMirror.TabIndex = 20;
            this.buttonMirror.Text = "Mirror part...";
            this.buttonMirror.UseVisualStyleBackColor = false;
            this.buttonMirror.Click += new System.EventHandler(this.buttonMirror_Click);
            //
            // tileParts
            //
            this.tileParts.Controls.Add(this.buttonMirror);
            this.tileParts.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tileParts.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.tileParts.Name = "tileParts";
            this.tileParts.Size = new System.Drawing.Size(300, 80);
            this.tileParts.TabIndex = 21;
            //
            // panelStatus
            //
            this.panelStatus.AutoSize = true;
            this.panelStatus.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelStatus.BackColor = System.Drawing.SystemColors.Control;
            this.panelStatus.ColumnCount = 1;
            this.panelStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelStatus.Controls.Add(this.labelStatus, 0, 0);
            this.panelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelStatus.Name = "panelStatus";
            this.panelStatus.Padding = new System.Windows.Forms.Padding(8, 6, 8, 6);
            this.panelStatus.RowCount = 1;
            this.panelStatus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelStatus.TabIndex = 2;
            //
            // labelStatus
            //
            this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelStatus.AutoSize = true;
            this.labelStatus.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelStatus.Margin = new System.Windows.Forms.Padding(0);
            this.labelStatus.MinimumSize = new System.Drawing.Size(0, 34);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "Select a component in the assembly.";
            //
            // AssemblyToolsPanelUc
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.scrollBody);
            this.Controls.Add(this.panelStatus);
            this.Controls.Add(this.panelHeader);
            this.Name = "AssemblyToolsPanelUc";
            this.Size = new System.Drawing.Size(360, 520);
            this.panelHeader.ResumeLayout(false);
            this.scrollBody.ResumeLayout(false);
            this.scrollBody.PerformLayout();
            this.panelOffset.ResumeLayout(false);
            this.panelOffset.PerformLayout();
            this.tilePlacement.ResumeLayout(false);
            this.tilePlacement.PerformLayout();
            this.tileView.ResumeLayout(false);
            this.tileView.PerformLayout();
            this.tileCheck.ResumeLayout(false);
            this.tileCheck.PerformLayout();
            this.tileParts.ResumeLayout(false);
            this.tileParts.PerformLayout();
            this.grid.ResumeLayout(false);
            this.grid.PerformLayout();
            this.panelStatus.ResumeLayout(false);
            this.panelStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Drives the add-in shell through AddInSession to exercise the Engineering page, with its standard
 * tables and two cylinder calculators, and the Blocks page, with its block library, check-out,
 * send-to-library and list of library files. It also checks CylinderForce and StandardTableLibrary
 * directly. Each test opens a session on a folder of its own, opens a page or sub-page and finds
 * controls by name through the private helpers. It then types values or clicks, calls
 * AddInSession.Pump so the resulting work runs, and asserts on control text, on settings read back
 * from disk and on document contents. Modal dialogs are answered through AnsweringModals
 * callbacks, and Library and Settings build the part files and settings.ini that a session starts
 * from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Engineering;
using BrareTro.Panels.EngTools;
using BrareTro.Settings;
using BrareTro.Ui;
using Xunit;

namespace BrareTro.Tests
{
    public class EngineeringBlocksPageTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// folder. Two sessions in one test that share it, as in the bearing test, see the settings
        /// and files the first one left.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();

        // ------------------------------------------------------------------ both pages in the shell

        [Fact]
        public void Registered_BothIconsAreInTheBar_AndTheirTicksInHomeSettingsSwitchThemOff()
        {
            // No settings are prepared here, so the ticked state checked below is the session's
            // default.
            using (AddInSession session = new AddInSession(folder: _folder))
            {
                Assert.Contains("engineering", IconIds(session));
                Assert.Contains("blocks", IconIds(session));

                session.OpenSubPage("home.settings");
                CheckedListBox pages = Control<CheckedListBox>(session, "checkedListPages");
                // The page ticks are found by title rather than by position, and each must start
                // ticked before it is cleared.
                foreach (string title in new[] { "Engineering", "Blocks" })
                {
                    int index = pages.Items.Cast<object>().ToList().FindIndex(p => p.ToString() == title);
                    Assert.True(pages.GetItemChecked(index), title);
                    pages.SetItemChecked(index, false);
                }
                // Pump runs the queued work from the unticking, the icon bar refresh and the
                // settings write, before anything is asserted.
                AddInSession.Pump();

                Assert.DoesNotContain("engineering", IconIds(session));
                Assert.DoesNotContain("blocks", IconIds(session));
                // Reading the file back from disk proves the change was saved and not only shown
                // in the bar.
                ShellSettings written = ShellSettings.Load(session.SettingsPath);
                Assert.False(written.IsPageEnabled("engineering"));
                Assert.False(written.IsPageEnabled("blocks"));
            }
        }

        // ------------------------------------------------------------------ Engineering: jobs from the host start

        [Fact]
        public void Tables_TheBuiltInsAreSeededOnceAndListed_FilterReloadSketch_AndAUsersOwnTableIsPickedUp()
        {
            using (AddInSession session = new AddInSession(folder: _folder))
            {
                session.Shell.OpenPage("engineering");
                AddInSession.Pump();
                // The sub-pages are listed in a fixed order: the tables first, then the two
                // calculators.
                Assert.Equal(new[] { "engineering.tables", "engineering.calculator1", "engineering.calculator2" }, SubPageIds(session));
                session.OpenSubPage("engineering.tables");

                // Once the page has opened, this folder holds exactly one CSV for each built-in
                // key and no other file.
                string tables = Path.Combine(_folder, "config", "BrareTro", "tables");
                Assert.Equal(StandardTableLibrary.BuiltInKeys.Select(k => k + ".csv").OrderBy(n => n),
                    Directory.GetFiles(tables).Select(Path.GetFileName).OrderBy(n => n));
                ComboBox combo = Control<ComboBox>(session, "comboTable");
                // Ten is the built-in set with no user table yet; adding my-springs below makes it
                // eleven.
                Assert.Equal(10, combo.Items.Count);
                Control top = Control<Control>(session, "tableTop"), filterRow = Control<Control>(session, "tableFilter");
                // Each table is chosen in turn because notes differ in length, and a note that
                // wraps must still leave the filter row below it and inside the top panel.
                foreach (StandardTable table in combo.Items.Cast<StandardTable>().ToList())
                {
                    Choose(combo, table.Key);   // the filter row stands below the wrapped note, inside the top panel
                    Assert.True(filterRow.Top >= Control<Control>(session, "labelNote").Bottom && filterRow.Bottom <= top.ClientSize.Height, table.Key);
                }

                Choose(combo, "iso15-ball-bearings");
                ListView rows = Control<ListView>(session, "listRows");
                TableSketchBox sketch = Control<TableSketchBox>(session, "sketchBox");
                Assert.Equal("iso15-ball-bearings", sketch.SketchId);
                Assert.True(sketch.Visible);
                // More than 200 inked pixels shows the sketch box actually drew a sketch, not only
                // that it is visible.
                Assert.True(InkedPixels(sketch) > 200);
                // The unfiltered row count is kept to check the status text once a filter is
                // applied.
                int all = rows.Items.Count;

                // Filtering on 6310 leaves only the row whose first column is that text, and the
                // status begins "1 of M row(s)." with M the count kept above.
                Control<TextBox>(session, "textFilter").Text = "6310";
                Assert.Equal(new[] { "6310" }, rows.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.StartsWith(string.Format("1 of {0} row(s).", all), Status(session, "labelStatus"));
                // A filter that matches nothing empties the list, and the status quotes the filter
                // text back.
                Control<TextBox>(session, "textFilter").Text = "nothing-like-it";
                Assert.Empty(rows.Items);
                Assert.Equal("Nothing matches 'nothing-like-it' in this table.", Status(session, "labelStatus"));
                // Clearing the filter restores every row before the files are edited below.
                Control<TextBox>(session, "textFilter").Text = "";

                // The user's correction is kept (seeded once, never overwritten); their own table is picked up.
                string bearings = Path.Combine(tables, "iso15-ball-bearings.csv");
                // Changes the fourth field of the 6310 row on disk from 27 to 99, as a user
                // correcting the seeded file would.
                File.WriteAllText(bearings, File.ReadAllText(bearings).Replace("6310;50;110;27", "6310;50;110;99"));
                // The new table uses the conventions the library reads: "#!title:" gives the
                // display name, a plain "#" line becomes the note, the first other line is the
                // header and the rest are rows. It has no "#!sketch:" line.
                File.WriteAllLines(Path.Combine(tables, "my-springs.csv"), new[]
                {
                    "#!title: Compression springs", "# Wire d, outside D, free length L0.", "d;D;L0", "1;10;30", "2;16;40"
                });
                Control<Button>(session, "buttonReload").PerformClick();
                AddInSession.Pump();

                // The reload picks up the user's table, and the edited file still holds 99, so the
                // seeding did not write over it.
                Assert.Equal(11, combo.Items.Count);
                Assert.Contains("6310;50;110;99", File.ReadAllText(bearings));
                // The selection survives the reload, and SubItems[3], the fourth column, now shows
                // the corrected value.
                Assert.Equal("iso15-ball-bearings", ((StandardTable)combo.SelectedItem).Key);
                Assert.Equal("99", rows.Items.Cast<ListViewItem>().Single(i => i.Text == "6310").SubItems[3].Text);

                Choose(combo, "my-springs");
                // The combo shows the title from the file, not the key.
                Assert.Equal("Compression springs", combo.Text);
                Assert.Equal(new[] { "d", "D", "L0" }, rows.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                Assert.Equal(new[] { "1", "2" }, rows.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal("Wire d, outside D, free length L0.", Status(session, "labelNote"));
                // A table without a sketch line hides the sketch box.
                Assert.False(sketch.Visible);
            }
        }

        [Fact]
        public void Pneumatic_GivesPushAndPullForce_AndRefusesAnInvalidEntryWithItsMessage()
        {
            using (AddInSession session = new AddInSession(folder: _folder))
            {
                session.Shell.OpenPage("engineering");
                session.OpenSubPage("engineering.calculator1");
                Assert.NotNull(AddInSession.FindIn<PneumaticForcePanelUc>(session.Shell));
                Assert.Equal("Pneumatic cylinder force", SubPageButton(session, "engineering.calculator1").Text);

                // Worked: bore 50 gives π/4·50² = 1963.5 mm², and rod 20 leaves π/4·(2500−400) =
                // 1649.3 mm². At 6 bar, which is 0.6 N/mm², and 90 %, extend is 1963.5·0.6·0.9 ≈
                // 1060 N, or 108.1 kgf after dividing by 9.80665. Retract is ≈ 891 N (90.8 kgf),
                // and 1649.3/1963.5 ≈ 84 %.
                Calculate(session, "50", "20", "6", "90");
                Dictionary<string, string[]> shown = Results(session);
                // The expected strings come from N in the current culture, so they match whatever
                // separators the panel writes on this machine.
                Assert.Equal(new[] { N(1963.5, 1) + " mm2" }, shown["Piston area"]);
                Assert.Equal(new[] { N(1649.3, 1) + " mm2" }, shown["Annulus area (rod side)"]);
                Assert.Equal(new[] { N(1060, 0) + " N", N(108.1, 1) + " kgf" }, shown["Extend force"]);
                Assert.Equal(new[] { N(891, 0) + " N", N(90.8, 1) + " kgf" }, shown["Retract force"]);
                Assert.Equal(new[] { N(84, 1) + " %" }, shown["Retract / extend"]);
                // StartsWith allows the status to carry further text after this sentence.
                Assert.StartsWith("Theoretical force at " + N(6, 1) + " bar with 90% efficiency.", Status(session, "labelStatus"));

                // A rod as wide as the bore is refused, and the earlier results are cleared.
                Calculate(session, "50", "50", "6", "90");
                Assert.Empty(Results(session));
                Assert.Equal("The rod diameter must be smaller than the bore.", Status(session, "labelStatus"));

                // An empty box gets the general message rather than a range message.
                Calculate(session, "50", "20", "", "90");
                Assert.Empty(Results(session));
                Assert.Equal("Every box needs a number.", Status(session, "labelStatus"));
            }
        }

        [Fact]
        public void Hydraulic_GivesForceRodSpeedAndOilDemand_AndRefusesAnInvalidEntryWithItsMessage()
        {
            using (AddInSession session = new AddInSession(folder: _folder))
            {
                session.Shell.OpenPage("engineering");
                session.OpenSubPage("engineering.calculator2");
                Assert.NotNull(AddInSession.FindIn<HydraulicForcePanelUc>(session.Shell));
                Assert.Equal("Hydraulic cylinder force", SubPageButton(session, "engineering.calculator2").Text);

                // Worked: bore 63 gives 3117.2 mm² and rod 36 leaves π/4·(3969−1296) = 2099.4 mm².
                // At 160 bar (16 N/mm²) and 95 %, extend is ≈ 47.38 kN (4832 kgf) and retract ≈
                // 31.91 kN (3254 kgf). 20 L/min is 333,333 mm³/s, giving 106.9 and 158.8 mm/s, and
                // a 300 mm stroke sweeps 0.935 L and 0.630 L in 2.81 s and 1.89 s.
                Calculate(session, "63", "36", "160", "95", "20", "300");
                Dictionary<string, string[]> shown = Results(session);
                Assert.Equal(new[] { N(47.38, 2) + " kN", N(4832, 0) + " kgf" }, shown["Extend force"]);
                Assert.Equal(new[] { N(31.91, 2) + " kN", N(3254, 0) + " kgf" }, shown["Retract force"]);
                Assert.Equal(new[] { N(106.9, 1) + " mm/s" }, shown["Extend speed"]);
                Assert.Equal(new[] { N(158.8, 1) + " mm/s" }, shown["Retract speed"]);
                Assert.Equal(new[] { N(0.935, 3) + " L" }, shown["Oil per extend stroke"]);
                Assert.Equal(new[] { N(0.630, 3) + " L" }, shown["Oil per retract stroke"]);
                Assert.Equal(new[] { N(2.81, 2) + " s" }, shown["Extend stroke time"]);
                Assert.Equal(new[] { N(1.89, 2) + " s" }, shown["Retract stroke time"]);

                // A rod wider than the bore gets the same message as an equal one.
                Calculate(session, "63", "70", "160", "95", "20", "300");
                Assert.Empty(Results(session));
                Assert.Equal("The rod diameter must be smaller than the bore.", Status(session, "labelStatus"));

                // Negative flow has a message of its own, a rule on top of the four inputs that
                // CylinderForce.Validate takes.
                Calculate(session, "63", "36", "160", "95", "-5", "300");
                Assert.Empty(Results(session));
                Assert.Equal("Flow cannot be negative.", Status(session, "labelStatus"));

                // The sixth box counts too: an empty stroke box gives the same message as an empty
                // pressure box.
                Calculate(session, "63", "36", "160", "95", "20", "");
                Assert.Equal("Every box needs a number.", Status(session, "labelStatus"));
            }
        }

        // ------------------------------------------------------------------ Engineering: the rules those jobs rest on

        [Fact]
        public void CylinderForce_RefusesWhatMakesNoCylinder_AndComputesInMmBarAndLitres()
        {
            // Validate returns null for acceptable input and otherwise one message; a zero rod and
            // an efficiency as low as 1 are both accepted.
            Assert.Null(CylinderForce.Validate(50, 20, 6, 100));
            Assert.Null(CylinderForce.Validate(50, 0, 6, 1));
            // Each call below breaks one rule, so each message is tied to its own input.
            // Efficiency must lie in (0, 100], so both 0 and 101 fail.
            Assert.Equal("The bore diameter must be greater than zero.", CylinderForce.Validate(0, 0, 6, 100));
            Assert.Equal("The rod diameter cannot be negative.", CylinderForce.Validate(50, -1, 6, 100));
            Assert.Equal("The rod diameter must be smaller than the bore.", CylinderForce.Validate(50, 50, 6, 100));
            Assert.Equal("The working pressure must be greater than zero.", CylinderForce.Validate(50, 20, 0, 100));
            Assert.Equal("The efficiency must be above 0 and at most 100 %.", CylinderForce.Validate(50, 20, 6, 0));
            Assert.Equal("The efficiency must be above 0 and at most 100 %.", CylinderForce.Validate(50, 20, 6, 101));

            // PistonArea is π·d²/4, so 50 gives 1963.495 mm². AnnulusArea subtracts the rod
            // circle: π·(50²−20²)/4 = 1649.336.
            Assert.Equal(1963.495, CylinderForce.PistonArea(50), 3);
            Assert.Equal(1649.336, CylinderForce.AnnulusArea(50, 20), 3);
            // Force is area · bar/10 · percent/100, so 1000 mm² at 10 bar gives 1000 N at 100 %
            // and 500 N at 50 %.
            Assert.Equal(1000, CylinderForce.Force(1000, 10, 100), 9);        // 10 bar = 1 N/mm²
            Assert.Equal(500, CylinderForce.Force(1000, 10, 50), 9);
            // Dividing by standard gravity, 9.80665, turns newtons into kilogram-force.
            Assert.Equal(1, CylinderForce.ToKilogramForce(9.80665), 9);
            // Flow in L/min times 10⁶/60 gives mm³/s, which divided by the area gives mm/s. A zero
            // area returns 0 rather than dividing by zero.
            Assert.Equal(1000, CylinderForce.SpeedFromFlow(60, 1000), 9);      // 60 L/min = 1e6 mm³/s
            Assert.Equal(0, CylinderForce.SpeedFromFlow(60, 0));
            // 1000 mm² × 500 mm = 500,000 mm³ = 0.5 L.
            Assert.Equal(0.5, CylinderForce.SweptVolumeLitres(1000, 500), 9);
        }

        [Fact]
        public void TableLibrary_LeavesOutAFileWithoutHeader_PadsAndCutsRows_AndNeverOverwritesASeededFile()
        {
            // The library is pointed at a bare tables folder inside this test's folder, with no
            // session running.
            string tables = Path.Combine(_folder, "tables");
            Directory.CreateDirectory(tables);
            // A file holding only comment lines has no header, so it is left out of the result.
            File.WriteAllLines(Path.Combine(tables, "only-notes.csv"), new[] { "# nothing but a note" });
            // "#!standard:" puts its value before the key in the display name, and "#!sketch:"
            // sets Sketch. The header has three columns, so a one-field row is padded with empty
            // strings and a four-field row loses its extra field.
            File.WriteAllLines(Path.Combine(tables, "ragged.csv"), new[] { "#!standard: X 1", "#!sketch: metric-bolts", "a;b;c", "1", "1;2;3;4" });
            File.WriteAllText(Path.Combine(tables, "metric-bolts.csv"), "#!title: Mine\r\nsize\r\nM1\r\n");

            IReadOnlyList<StandardTable> loaded = StandardTableLibrary.LoadAll(tables);

            Assert.DoesNotContain(loaded, t => t.Key == "only-notes");
            StandardTable ragged = loaded.Single(t => t.Key == "ragged");
            Assert.Equal("X 1 - ragged", ragged.DisplayName);
            Assert.Equal("metric-bolts", ragged.Sketch);
            Assert.Equal(new[] { "1", "", "" }, ragged.Rows[0]);
            Assert.Equal(new[] { "1", "2", "3" }, ragged.Rows[1]);
            // A metric-bolts.csv already sat in the folder, and the loaded table still has only
            // that file's single M1 row.
            Assert.Equal(new[] { "M1" }, loaded.Single(t => t.Key == "metric-bolts").Rows.Single());
            // The returned list is ordered by display name, ignoring case.
            Assert.Equal(loaded.Select(t => t.DisplayName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase), loaded.Select(t => t.DisplayName));
        }

        // ------------------------------------------------------------------ Blocks: jobs from the host start

        [Fact]
        public void Library_ListsItsFilesBlocksWithPreviews_CheckOutCopiesTheChosenBlockIntoTheActivePart_Unsaved()
        {
            // Each library block is a four-line square, and the target document is a part.
            string library = Library("Lib.ipt", "Flange", "Slot");
            string target = AddInSession.WriteDocument(_folder, "Target.ipt", "kind=part");
            // Settings lists only Lib.ipt and marks the bearing library as already offered, so
            // only this file is listed.
            using (AddInSession session = new AddInSession(prepareSettings: Settings(library), folder: _folder, documents: new[] { target }))
            {
                OpenBlocks(session);
                ListBox references = Control<ListBox>(session, "listReferences");
                // The reference list shows file names, not full paths.
                Assert.Equal(new[] { "Lib.ipt" }, references.Items.Cast<object>().Select(i => i.ToString()));
                // Choosing a reference file loads its blocks, and Pump lets that finish before the
                // list is read.
                references.SelectedIndex = 0;
                AddInSession.Pump();

                ListView blocks = Control<ListView>(session, "listBlocks");
                Assert.Equal(new[] { "Flange", "Slot" }, blocks.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.All(blocks.Items.Cast<ListViewItem>(), i => Assert.True(i.ImageIndex >= 0));
                // Each block has an image, and the first one has real drawing in it.
                Assert.True(InkedPixels(blocks.LargeImageList.Images[0]) > 20);
                Assert.Equal("2 block(s)", Status(session, "labelStatus"));

                // Item 1 is Slot, the second block written by Library.
                blocks.Items[1].Selected = true;
                Control<Button>(session, "buttonCheckOut").PerformClick();
                AddInSession.Pump();

                Inventor.PartDocument part = (Inventor.PartDocument)session.App.ActiveDocument;
                Assert.Equal(new[] { "Slot" }, BlockNames(part));
                // The copied block keeps the four lines that Library wrote for it.
                Assert.Equal(4, part.ComponentDefinition.SketchBlockDefinitions[1].SketchEntities.Count);
                // The part is dirty, yet its file on disk has no block lines: check-out changes
                // the open part without saving it.
                Assert.True(part.Dirty);
                Assert.DoesNotContain("block.", File.ReadAllText(target));
                Assert.Equal("'Slot' added to Target.ipt", Status(session, "labelStatus"));

                // Checking out the same block again is refused, and the part still holds one
                // block.
                Control<Button>(session, "buttonCheckOut").PerformClick();
                Assert.Equal("A block named 'Slot' is already in this part.", Status(session, "labelStatus"));
                Assert.Single(BlockNames(part));
            }
        }

        [Fact]
        public void Library_CheckOutWithoutAnActivePart_OrWithoutAChosenBlock_SaysSo()
        {
            string library = Library("Lib.ipt", "Flange");
            // The open document is an assembly, so no part is active.
            string assembly = AddInSession.WriteDocument(_folder, "Frame.iam", "kind=assembly");
            using (AddInSession session = new AddInSession(prepareSettings: Settings(library), folder: _folder, documents: new[] { assembly }))
            {
                OpenBlocks(session);
                Control<ListBox>(session, "listReferences").SelectedIndex = 0;
                AddInSession.Pump();

                // With no block chosen, the block check comes before the document check.
                Control<Button>(session, "buttonCheckOut").PerformClick();
                Assert.Equal("Select a block.", Status(session, "labelStatus"));

                Control<ListView>(session, "listBlocks").Items[0].Selected = true;
                Control<Button>(session, "buttonCheckOut").PerformClick();
                // A non-part active document is refused and left unmodified.
                Assert.Equal("Open a part document to add blocks to.", Status(session, "labelStatus"));
                Assert.False(session.App.ActiveDocument.Dirty);
            }
        }

        [Fact]
        public void SendToLibrary_CopiesTheTickedBlocksIntoTheChosenFile_AndSavesIt_SkippingNamesAlreadyThere()
        {
            // Lib already holds Slot. Source, the open part, holds Flange, Slot and Rib.
            string library = Library("Lib.ipt", "Slot");
            string other = Library("Other.ipt", "Other");
            string source = Library("Source.ipt", "Flange", "Slot", "Rib");
            // Settings lists Other first and Lib second, so reference index 1 is Lib.ipt.
            using (AddInSession session = new AddInSession(prepareSettings: Settings(other, library), folder: _folder, documents: new[] { source }))
            {
                OpenBlocks(session);
                Control<ListBox>(session, "listReferences").SelectedIndex = 1;
                AddInSession.Pump();

                // The callback stores what it sees so the asserts can run after the dialog has
                // closed.
                string[] offered = null, libraries = null;
                string said = null, title = null;
                Rectangle list = Rectangle.Empty, path = Rectangle.Empty;
                int listMinimum = 0, tableHeight = 0;
                AddInSession.AnsweringModals(
                    () => Control<Button>(session, "buttonSendToLibrary").PerformClick(),
                    modal =>
                    {
                        // Only the first call does the work; once title is set, any later call
                        // returns at once.
                        if (title != null) return;
                        title = modal.Text;
                        CheckedListBox ticks = (CheckedListBox)AddInSession.Named(modal, "checkedBlocks");
                        ListBox targets = (ListBox)AddInSession.Named(modal, "listLibraries");
                        offered = ticks.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                        libraries = targets.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                        // Ticks Flange and Slot, leaves Rib, and picks Lib.ipt, the second
                        // library.
                        ticks.SetItemChecked(0, true);
                        ticks.SetItemChecked(1, true);
                        targets.SelectedIndex = 1;
                        // Geometry for the layout check: the path label must start no higher than
                        // the list top plus its minimum height and bottom margin, and end inside
                        // the parent.
                        list = targets.Bounds;
                        listMinimum = targets.MinimumSize.Height + targets.Margin.Bottom;
                        path = AddInSession.Named(modal, "labelTargetPath").Bounds;
                        tableHeight = targets.Parent.Height;
                        // The status is read after Send and before Close, while the dialog still
                        // shows it.
                        AddInSession.Press(modal, "Send to library");
                        said = AddInSession.Named(modal, "labelStatus").Text;
                        AddInSession.Press(modal, "Close");
                    });

                Assert.Equal("Send blocks to library", title);
                Assert.Equal(new[] { "Flange", "Slot", "Rib" }, offered);
                Assert.Equal(new[] { "Other.ipt", "Lib.ipt" }, libraries);
                Assert.True(path.Top >= list.Top + listMinimum && path.Bottom <= tableHeight, list + " " + path + " " + tableHeight);
                // Slot already exists in Lib, so it is skipped rather than overwritten, and only
                // Flange is counted as written.
                Assert.Equal("1 block(s) written to Lib.ipt. Skipped (already in the library, not overwritten): Slot.", said);

                string written = File.ReadAllText(library);
                // Flange lines are now in Lib, Rib was never ticked, Slot's first line appears
                // once, and Other is untouched.
                Assert.Contains("block.Flange.1=", written);
                Assert.DoesNotContain("block.Rib.", written);
                Assert.Equal(1, written.Split('\n').Count(l => l.StartsWith("block.Slot.1=")));
                Assert.DoesNotContain("block.Flange.", File.ReadAllText(other));

                Assert.Equal("Library updated. The new blocks are ready to check out.", Status(session, "labelStatus"));
                // The main page reloads Lib.ipt afterwards, listing the existing Slot first and
                // the new Flange after it.
                Assert.Equal(new[] { "Slot", "Flange" }, Control<ListView>(session, "listBlocks").Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void BearingLibrary_IsInstalledIntoTheUsersBlocksFolderOnFirstLoad_AndListed_AndARemovalIsRemembered()
        {
            // DefaultPath is read before any session exists, so it does not depend on this test's
            // folder.
            string installed = BearingLibraryOperations.DefaultPath;
            if (installed.StartsWith(Path.GetTempPath(), StringComparison.Ordinal) && File.Exists(installed))
                File.Delete(installed); // test.sh's scratch home: start from a user who never had it

            // No settings are prepared, so the bearing library has not been offered yet.
            using (AddInSession session = new AddInSession(folder: _folder))
            {
                OpenBlocks(session);
                Assert.True(File.Exists(installed));
                // The installed file has the same text as the bundled one, is recorded as the only
                // library file, and the offered flag is set.
                Assert.Equal(File.ReadAllText(BearingLibraryOperations.BundledPath()), File.ReadAllText(installed));
                ShellSettings written = ShellSettings.Load(session.SettingsPath);
                Assert.Equal(new[] { installed }, written.BlockLibraryFiles);
                Assert.True(written.BearingLibraryOffered);

                ListBox references = Control<ListBox>(session, "listReferences");
                Assert.Equal(new[] { "BrareTro Bearings.ipt" }, references.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal("Select a reference file, then a block, then Check Out.", Status(session, "labelStatus"));
                references.SelectedIndex = 0;
                AddInSession.Pump();
                ListView blocks = Control<ListView>(session, "listBlocks");
                // The check on contents is lenient: one known block name, at least three blocks,
                // and an image for each.
                Assert.Contains("6204 20x47x14", blocks.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.True(blocks.Items.Count >= 3);
                Assert.All(blocks.Items.Cast<ListViewItem>(), i => Assert.True(i.ImageIndex >= 0));

                // Removes the only file on the Files sub-page; a new session on the same folder
                // checks the result.
                session.OpenSubPage("blocks.files");
                Control<ListBox>(session, "listFiles").SelectedIndex = 0;
                Control<Button>(session, "buttonRemove").PerformClick();
            }

            using (AddInSession again = new AddInSession(folder: _folder))
            {
                OpenBlocks(again);
                // The offered flag stays set, so the second session does not install the bearing
                // library again and the list stays empty.
                Assert.Empty(Control<ListBox>(again, "listReferences").Items);
                Assert.Equal("No reference files yet. Add some in the Files sub-page.", Status(again, "labelStatus"));
                Assert.Empty(ShellSettings.Load(again.SettingsPath).BlockLibraryFiles);
            }
        }

        [Fact]
        public void Files_AddAndRemove_AreSavedToSettings_AndSeenByTheLibrary()
        {
            string first = Library("First.ipt", "Flange");
            string second = Library("Second.ipt", "Slot");
            // Two libraries exist, but only First is in the settings.
            using (AddInSession session = new AddInSession(prepareSettings: Settings(first), folder: _folder))
            {
                session.Shell.OpenPage("blocks");
                session.OpenSubPage("blocks.files");
                ListBox files = Control<ListBox>(session, "listFiles");
                // The Files list holds full paths.
                Assert.Equal(new[] { first }, files.Items.Cast<string>());

                // Adding through the file dialog appends the path and saves the settings at once.
                PickInFileDialog(session, second);
                Assert.Equal(new[] { first, second }, files.Items.Cast<string>());
                Assert.Equal(new[] { first, second }, ShellSettings.Load(session.SettingsPath).BlockLibraryFiles);

                // Adding the same path again is refused, and the saved count stays at two.
                PickInFileDialog(session, second);
                Assert.Equal("That file is already in the list.", Status(session, "labelStatus"));
                Assert.Equal(2, ShellSettings.Load(session.SettingsPath).BlockLibraryFiles.Count);

                // The Library sub-page shows the change when it is opened again.
                session.OpenSubPage("blocks.library");
                Assert.Equal(new[] { "First.ipt", "Second.ipt" },
                    Control<ListBox>(session, "listReferences").Items.Cast<object>().Select(i => i.ToString()));

                session.OpenSubPage("blocks.files");
                files = Control<ListBox>(session, "listFiles");
                files.SelectedIndex = 0;
                // Removing index 0 drops First from both the list and the saved settings.
                Control<Button>(session, "buttonRemove").PerformClick();
                Assert.Equal(new[] { second }, files.Items.Cast<string>());
                Assert.Equal(new[] { second }, ShellSettings.Load(session.SettingsPath).BlockLibraryFiles);

                session.OpenSubPage("blocks.library");
                Assert.Equal(new[] { "Second.ipt" },
                    Control<ListBox>(session, "listReferences").Items.Cast<object>().Select(i => i.ToString()));
            }
        }

        // ------------------------------------------------------------------ helpers

        private static T Control<T>(AddInSession session, string name) where T : Control
        {
            // Looks up the control by name anywhere under the shell; the cast throws if it has
            // another type.
            return (T)AddInSession.Named(session.Shell, name);
        }

        private static string Status(AddInSession session, string name)
        {
            // Returns the Text of any named control; it is used for labels.
            return AddInSession.Named(session.Shell, name).Text;
        }

        private static string[] IconIds(AddInSession session)
        {
            // Item1 of each layout entry is the page id.
            return AddInSession.FindIn<VerticalIconBar>(session.Shell).GetItemLayout().Select(i => i.Item1).ToArray();
        }

        private static IEnumerable<Button> SubPageButtons(AddInSession session)
        {
            // Sub-page buttons are Buttons directly inside the shell's panels whose Tag is a
            // string holding the sub-page id.
            return session.Shell.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Where(b => b.Tag is string);
        }

        private static string[] SubPageIds(AddInSession session)
        {
            return SubPageButtons(session).Select(b => (string)b.Tag).ToArray();
        }

        private static Button SubPageButton(AddInSession session, string id)
        {
            // Single throws if the id is missing or appears twice.
            return SubPageButtons(session).Single(b => (string)b.Tag == id);
        }

        private static string N(double value, int decimals)
        {
            // The "N" format adds group separators; in an en-US culture, N(1963.5, 1) gives
            // "1,963.5".
            return value.ToString("N" + decimals, CultureInfo.CurrentCulture);
        }

        private static void Choose(ComboBox combo, string key)
        {
            // Selects by key because the combo shows display names. Single fails on an unknown
            // key.
            combo.SelectedItem = combo.Items.Cast<StandardTable>().Single(t => t.Key == key);
            AddInSession.Pump();
        }

        /// <summary>Fills the calculator's boxes in screen order (bore, rod, pressure, efficiency[, flow, stroke]) and clicks Calculate.</summary>
        private static void Calculate(AddInSession session, params string[] values)
        {
            // Box names in screen order. The pneumatic calculator is given only four values, so
            // the flow and stroke boxes are not touched.
            string[] boxes = { "textBore", "textRod", "textPressure", "textEfficiency", "textFlow", "textStroke" };
            for (int i = 0; i < values.Length; i++)
                Control<TextBox>(session, boxes[i]).Text = values[i];
            Control<Button>(session, "buttonCalculate").PerformClick();
            AddInSession.Pump();
        }

        /// <summary>The result rows: each quantity with its values, in order.</summary>
        private static Dictionary<string, string[]> Results(AddInSession session)
        {
            // Grouping by quantity name collects both values of a quantity shown in two units,
            // such as N and kgf, in row order. The value sits in column 1.
            return Control<ListView>(session, "listResults").Items.Cast<ListViewItem>()
                .GroupBy(i => i.Text)
                .ToDictionary(g => g.Key, g => g.Select(i => i.SubItems[1].Text).ToArray());
        }

        private static int InkedPixels(Control control)
        {
            using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
            {
                // Renders the control off-screen and counts the pixels that differ from its
                // BackColor.
                control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
                return Inked(bitmap, control.BackColor);
            }
        }

        private static int InkedPixels(Image image)
        {
            // Against a transparent background, every pixel that is not fully transparent counts.
            using (Bitmap bitmap = new Bitmap(image))
                return Inked(bitmap, Color.Transparent);
        }

        private static int Inked(Bitmap bitmap, Color background)
        {
            int inked = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    // A pixel counts only if it has some alpha and differs from the background, so
                    // an empty render gives 0.
                    if (pixel.A > 0 && pixel.ToArgb() != background.ToArgb()) inked++;
                }
            return inked;
        }

        private static void OpenBlocks(AddInSession session)
        {
            session.Shell.OpenPage("blocks");
            AddInSession.Pump();
            // Confirms the page actually became active.
            Assert.Equal("blocks", session.Shell.ActivePageId);
        }

        private static string[] BlockNames(Inventor.PartDocument part)
        {
            // Names come in the order of the part's block definitions.
            return part.ComponentDefinition.SketchBlockDefinitions.Cast<Inventor.SketchBlockDefinition>().Select(b => b.Name).ToArray();
        }

        /// <summary>A part holding a square block (four lines) of each name.</summary>
        private string Library(string fileName, params string[] blocks)
        {
            // Each block is a 10-by-10 square: four "line x1 y1 x2 y2" entries keyed
            // "block.<name>.1" to ".4". That is why check-out expects four entities and the tests
            // look for "block.<name>.1=".
            List<string> lines = new List<string> { "kind=part" };
            foreach (string block in blocks)
            {
                lines.Add("block." + block + ".1=line 0 0 10 0");
                lines.Add("block." + block + ".2=line 10 0 10 10");
                lines.Add("block." + block + ".3=line 10 10 0 10");
                lines.Add("block." + block + ".4=line 0 10 0 0");
            }
            return AddInSession.WriteDocument(_folder, fileName, lines.ToArray());
        }

        /// <summary>A fresh settings.ini listing these block library files, the bearing library already offered.</summary>
        private static Action<string> Settings(params string[] libraries)
        {
            // The Licence section leaves both URL keys empty.
            List<string> lines = new List<string> { "[Licence]", "ServerUrl=", "UpdateUrl=", "[BlockLibrary]" };
            for (int i = 0; i < libraries.Length; i++)
                lines.Add("File" + (i + 1).ToString("00") + "=" + libraries[i]);
            lines.Add("[BlockLibrary.Options]");
            // Marking the bearing library as offered keeps it out, so only the given files are
            // listed, as the Files test's first assert shows.
            lines.Add("BearingLibraryOffered=true");
            // The returned action writes the lines to whatever path the session passes in.
            return path => File.WriteAllLines(path, lines);
        }

        /// <summary>Clicks Add... and answers the file dialog with <paramref name="path"/>.</summary>
        private static void PickInFileDialog(AddInSession session, string path)
        {
            bool answered = false;
            AddInSession.AnsweringModals(
                () => Control<Button>(session, "buttonAdd").PerformClick(),
                modal =>
                {
                    // The flag lets only the first modal be answered, even if the callback runs
                    // again.
                    if (answered) return;
                    answered = true;
                    // Finds the file-name box by the dialog's control name, or else the first
                    // drop-down combo.
                    ComboBox name = AddInSession.AllControls(modal).OfType<ComboBox>().First(c => c.Name == "fileNameComboBox" || c.DropDownStyle == ComboBoxStyle.DropDown);
                    name.Text = path;
                    AddInSession.Press(modal, "Open");
                });
        }
    }
}

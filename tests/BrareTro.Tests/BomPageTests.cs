/*
 * Drives the bill-of-materials page through its controls on a sample assembly and checks both what
 * the grid shows and the .xlsx files it exports. Each test writes the documents and a settings.ini
 * into its own folder, starts a session on Frame.iam, and opens the "bom" page. After each button
 * click it pumps the UI before reading the status label. Exported workbooks are opened as zip
 * archives and their sheet, drawing and relationship parts are read as XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using BrareTro.Backend;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    public class BomPageTests
    {
        /// <summary>
        /// These are the Open XML namespaces of the worksheet, the drawing with its picture
        /// anchors, package relationships, and the r:embed attribute that links a picture to its
        /// media.
        /// </summary>
        private static readonly XNamespace Sheet = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private static readonly XNamespace Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
        private static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";
        private static readonly XNamespace DocRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// These are the headings the default columns show, taken from EffectiveHeader, so the
        /// expectation follows the defaults if they change.
        /// </summary>
        private static readonly string[] DefaultHeadings = BomColumn.CreateDefaults().Select(c => c.EffectiveHeader).ToArray();

        /// <summary>
        /// StartOnFrame writes its documents here. An export with no output folder writes beside
        /// Frame.iam in this folder.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();

        // ------------------------------------------------------------------ jobs from the host start

        [Fact]
        public void Job1_TheList_ShowsTheAssemblysRows_QuantitiesMassesAndTotals_InTheVisibleColumns()
        {
            // No settings are prepared here, so the page runs on its default columns and BOM
            // settings.
            using (AddInSession session = StartOnFrame())
            {
                OpenList(session);

                Assert.Equal(DefaultHeadings, Headings(Grid(session, "gridBom")));
                List<Dictionary<string, string>> rows = Rows(Grid(session, "gridBom"));
                // Bolt is placed three times in Frame and twice in Sub, so its row shows 5. The
                // phantom cover and the reference jig are not listed by default. Bolt has no Part
                // Number property and shows as "Bolt".
                Assert.Equal(new[] { "PL-1", "Bolt", "SUB-1", "Washer" }, rows.Select(r => r["Part Number"]));
                Assert.Equal(new[] { "2", "5", "1", "1" }, rows.Select(r => r["Qty"]));
                // Rows 0, 1 and 3 are the parts. The totals are mass times quantity: 1.25 x 2 =
                // 2.5, 0.015 x 5 = 0.075, 0.002 x 1 = 0.002. Row 2, the sub-assembly, is skipped.
                Assert.Equal(new[] { "1.25", "0.015", "0.002" }, new[] { 0, 1, 3 }.Select(i => rows[i]["Mass (kg)"]));
                Assert.Equal(new[] { "2.5", "0.075", "0.002" }, new[] { 0, 1, 3 }.Select(i => rows[i]["Total (kg)"]));
                Assert.Equal("Base plate", rows[0]["Description"]);
                Assert.Equal("Assembly", rows[2]["Type"]);
                // Every row carries an Image in its Thumbnail cell, including the sub-assembly
                // row.
                Assert.All(Grid(session, "gridBom").Rows.Cast<DataGridViewRow>(), r => Assert.IsAssignableFrom<Image>(r.Cells["Thumbnail"].Value));
                Assert.Equal("4 BOM row(s).", Status(session));
            }
        }

        [Fact]
        public void Job2_Export_WritesTheVisibleColumnsInOrder_HeadingsWidths_NumbersAsNumbers_PicturesInThePictureColumn()
        {
            string output = Path.Combine(_folder, "out");
            // A column line reads Field|Header|Width|Number|Export. Material has Export 0, so it
            // is not written. Description has an empty header, so it falls back to its field name.
            // FileName has no extension, and ".xlsx" is added.
            using (AddInSession session = StartOnFrame(Ini(new[] { "OpenAfterExport=false", "OutputFolder=" + output, "FileName=Frame BOM" },
                "Thumbnail|Preview|12|0|1", "PartNumber|Item|20|0|1", "Material|Material|22|0|0", "Quantity|Qty|8|1|1",
                "TotalMass|Total (kg)|12.5|1|1", "Description||30|0|1")))
            {
                OpenList(session);
                Click(session, "buttonExport");

                string path = Path.Combine(output, "Frame BOM.xlsx");
                Assert.Equal("4 BOM row(s) written to Frame BOM.xlsx", Status(session));
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    XDocument sheet = Part(zip, "xl/worksheets/sheet1.xml");
                    Dictionary<string, Tuple<string, string>> cells = Cells(sheet);
                    Assert.Equal(new[] { "Preview", "Item", "Qty", "Total (kg)", "Description" },
                        new[] { "A1", "B1", "C1", "D1", "E1" }.Select(c => cells[c].Item2));
                    Assert.False(cells.ContainsKey("F1"));
                    // The sheet's col widths are the widths from the column lines, including the
                    // fractional 12.5.
                    Assert.Equal(new[] { "12", "20", "8", "12.5", "30" }, sheet.Descendants(Sheet + "col").Select(c => (string)c.Attribute("width")));

                    // Columns marked Number are written as numeric cells (t "n") and the rest as
                    // strings (t "s"). Row 2 is PL-1 with quantity 2 and total 2.5.
                    Assert.Equal(Tuple.Create("s", "PL-1"), cells["B2"]);
                    Assert.Equal(Tuple.Create("n", "2"), cells["C2"]);
                    Assert.Equal(Tuple.Create("n", "2.5"), cells["D2"]);
                    Assert.Equal(Tuple.Create("s", "Base plate"), cells["E2"]);
                    Assert.Equal(Tuple.Create("n", "5"), cells["C3"]);
                    Assert.Equal(Tuple.Create("n", "0.075"), cells["D3"]);
                    // The picture column gets no cell value, only a picture anchored in the
                    // drawing.
                    Assert.False(cells.ContainsKey("A2"));

                    List<XElement> anchors = Part(zip, "xl/drawings/drawing1.xml").Descendants(Xdr + "oneCellAnchor").ToList();
                    // Drawing anchors count from zero, so column 0 is A and rows 1 to 4 are
                    // worksheet rows 2 to 5, one picture per data row.
                    Assert.Equal(new[] { "0:1", "0:2", "0:3", "0:4" },
                        anchors.Select(a => a.Descendants(Xdr + "col").Single().Value + ":" + a.Descendants(Xdr + "row").Single().Value));
                    // The relationships map each picture's embed id to its media target. The
                    // target is relative to xl/drawings, so "../" is removed to get the path
                    // inside the zip.
                    Dictionary<string, string> media = Part(zip, "xl/drawings/_rels/drawing1.xml.rels").Descendants(Rel + "Relationship")
                        .ToDictionary(r => (string)r.Attribute("Id"), r => (string)r.Attribute("Target"));
                    foreach (XElement anchor in anchors)
                    {
                        string embed = (string)anchor.Descendants().Single(e => e.Name.LocalName == "blip").Attribute(DocRel + "embed");
                        // Each embedded picture is 64 pixels high.
                        using (Image image = Image.FromStream(new MemoryStream(Bytes(zip, "xl/" + media[embed].Replace("../", "")))))
                            Assert.Equal(64, image.Height);
                    }
                }
            }
        }

        [Fact]
        public void Job3_TheColumnsPage_AddsRemovesReordersEditsAndResets_SavesToTheIni_AndTheNextExportFollows()
        {
            string output = Path.Combine(_folder, "out");
            using (AddInSession session = StartOnFrame(Ini(new[] { "OutputFolder=" + output, "FileName=bom.xlsx" })))
            {
                session.Shell.OpenPage("bom");
                session.OpenSubPage("bom.columns");
                DataGridView grid = Grid(session, "grid");
                // The grid starts with one row per default column, in default order.
                Assert.Equal(BomColumn.CreateDefaults().Select(c => c.Field), Column(grid, "Field"));

                // These default columns are removed one at a time, each selected before Remove is
                // clicked.
                foreach (string field in new[] { "Thumbnail", "Mass", "MassStatus", "Material", "ComponentType", "BomStructure", "Authority" })
                {
                    SelectRow(grid, field);
                    Click(session, "buttonRemove");
                }
                // CostCenter is removed and added back, which places it at the end of the list.
                SelectRow(grid, "CostCenter");
                Click(session, "buttonRemove");
                ComboBox fields = (ComboBox)AddInSession.Named(session.Shell, "comboField");
                fields.SelectedItem = "CostCenter";
                Click(session, "buttonAdd");
                SelectRow(grid, "Quantity");
                Click(session, "buttonUp");
                // Edits are made straight into the grid cells. No save button is pressed, and the
                // settings file is read right afterwards.
                Row(grid, "PartNumber").Cells["Header"].Value = "Item";
                Row(grid, "PartNumber").Cells["Width"].Value = "25";
                Row(grid, "PartNumber").Cells["Number"].Value = true;
                Row(grid, "Description").Cells["Export"].Value = false;
                ((CheckBox)AddInSession.Named(session.Shell, "checkOpenAfter")).Checked = false;

                ShellSettings saved = ShellSettings.Load(session.SettingsPath);
                // The saved list shows the effect of every step. Quantity has moved above
                // Description, PartNumber carries the edited header, width and number flag,
                // Description has export 0, and CostCenter is last.
                Assert.Equal(new[] { "PartNumber|Item|25|1|1", "Quantity|Qty|8|1|1", "Description|Description|42|0|0",
                    "TotalMass|Total (kg)|12|1|1", "CostCenter|CostCenter|18|0|1" }, saved.BomColumns.Select(c => c.Serialize()));
                Assert.False(saved.BomOpenAfterExport);

                session.OpenSubPage("bom.list");
                // The list grid shows only exported columns, so the unexported Description is
                // missing from it.
                Assert.Equal(new[] { "Item", "Qty", "Total (kg)", "CostCenter" }, Headings(Grid(session, "gridBom")));
                Click(session, "buttonExport");
                Assert.Equal("4 BOM row(s) written to bom.xlsx", Status(session));
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(output, "bom.xlsx")))
                {
                    Dictionary<string, Tuple<string, string>> cells = Cells(Part(zip, "xl/worksheets/sheet1.xml"));
                    Assert.Equal(new[] { "Item", "Qty", "Total (kg)", "CostCenter" }, new[] { "A1", "B1", "C1", "D1" }.Select(c => cells[c].Item2));
                    Assert.False(cells.ContainsKey("E1"));
                    // With Thumbnail removed there are no pictures, and the workbook has no
                    // drawing part.
                    Assert.Null(zip.GetEntry("xl/drawings/drawing1.xml"));
                }

                session.OpenSubPage("bom.columns");
                // Reset goes through a confirmation. Answering Yes restores the default columns in
                // both the settings file and the grid.
                AddInSession.AnsweringModals(() => Click(session, "buttonReset"), modal => AddInSession.Press(modal, "Yes"));
                Assert.Equal(BomColumn.CreateDefaults().Select(c => c.Serialize()), ShellSettings.Load(session.SettingsPath).BomColumns.Select(c => c.Serialize()));
                Assert.Equal(BomColumn.CreateDefaults().Select(c => c.Field), Column(Grid(session, "grid"), "Field"));
            }
        }

        // ------------------------------------------------------------------ the rules the list rests on

        [Fact]
        public void List_FollowsTheBomSettings_PhantomAndReference_SubAssemblies_Mass()
        {
            using (AddInSession session = StartOnFrame(Ini(new[] { "ExcludePhantomAndReference=false" })))
            {
                OpenList(session);
                // With phantom and reference parts included, Cover and Jig appear, each with
                // quantity 1.
                Assert.Equal(new[] { "PL-1:2", "Bolt:5", "SUB-1:1", "Washer:1", "Cover:1", "Jig:1" }, PartsAndQuantities(session));
            }

            using (AddInSession session = StartOnFrame(Ini(new[] { "IncludeSubAssemblies=false", "IncludeMass=false" })))
            {
                OpenList(session);
                // Without sub-assemblies, the SUB-1 row is gone but Bolt still counts 5, so the
                // bolts inside Sub are still counted.
                Assert.Equal(new[] { "PL-1:2", "Bolt:5", "Washer:1" }, PartsAndQuantities(session));
                List<Dictionary<string, string>> rows = Rows(Grid(session, "gridBom"));
                // With mass turned off, the three mass columns are empty in every row.
                Assert.All(rows, r => Assert.Equal("", r["Mass (kg)"] + r["Total (kg)"] + r["Mass check"]));
            }
        }

        [Fact]
        public void List_WithoutAnActiveAssembly_SaysSo_AndExportRefuses_RefreshReadsTheAssemblyOnceActive()
        {
            Action<string> ini = Ini(new string[0]);
            using (AddInSession session = StartOnFrame(path =>
            {
                ini(path);
                File.AppendAllLines(path, new[] { "[Shell]", "AutoSwitchPanels=false" }); // the page stays open
            }))
            {
                Inventor.Document frame = session.App.ActiveDocument;
                // Opening Plate.ipt makes a part the active document, so the page has no assembly
                // to list.
                session.App.Documents.Open(Path.Combine(_folder, "Plate.ipt"));
                OpenList(session);

                Assert.Equal("Open the assembly you want the bill of materials of.", Status(session));
                Assert.Empty(Grid(session, "gridBom").Rows.Cast<DataGridViewRow>());
                // Export with an empty list only reports that it is empty.
                Click(session, "buttonExport");
                Assert.Equal("The bill of materials is empty.", Status(session));

                frame.Activate();
                // The list is read again only when Refresh is clicked, after Frame is made active.
                Click(session, "buttonRefresh");
                Assert.Equal(4, Grid(session, "gridBom").Rows.Count);
                Assert.Equal("4 BOM row(s).", Status(session));
            }
        }

        // ------------------------------------------------------------------ the rules the export rests on

        [Fact]
        public void Export_WithoutAFolderOrName_WritesBesideTheAssembly_AndWhatCannotBeWrittenIsSaid()
        {
            using (AddInSession session = StartOnFrame(Ini(new[] { "OpenAfterExport=false" })))
            {
                OpenList(session);
                Click(session, "buttonExport");
                // Without OutputFolder or FileName, the workbook is named after the assembly with
                // "_BOM" and is written in the assembly's folder.
                Assert.Equal("4 BOM row(s) written to Frame_BOM.xlsx", Status(session));
                Assert.True(File.Exists(Path.Combine(_folder, "Frame_BOM.xlsx")));
            }

            string blocked = Path.Combine(_folder, "blocked");
            // A file stands where the output folder should be, so the write fails. The status
            // reports the full target path followed by the error.
            File.WriteAllText(blocked, "a file where the folder should be");
            using (AddInSession session = StartOnFrame(Ini(new[] { "OpenAfterExport=false", "OutputFolder=" + blocked })))
            {
                OpenList(session);
                Click(session, "buttonExport");
                Assert.StartsWith("Could not write " + Path.Combine(blocked, "Frame_BOM.xlsx") + ":", Status(session));
            }
        }

        [Fact]
        public void Export_OpensTheWorkbookOnlyWhenTheSettingSaysSo()
        {
            string output = Path.Combine(_folder, "out");
            using (AddInSession session = StartOnFrame(Ini(new[] { "OutputFolder=" + output })))
            {
                OpenList(session);
                // OpenAfterExport is left unset here, so the workbook is opened after export. With
                // no shell handlers, opening gives a message, and the expected status is that
                // message appended to the export line.
                string shellSays = AddInSession.WithoutShellHandlers(_folder, () =>
                {
                    Click(session, "buttonExport");
                    return CompanionFileLookup.OpenWithShell(Path.Combine(output, "Frame_BOM.xlsx")).Message;
                });
                Assert.Equal("4 BOM row(s) written to Frame_BOM.xlsx " + shellSays, Status(session));

                session.OpenSubPage("bom.columns");
                ((CheckBox)AddInSession.Named(session.Shell, "checkOpenAfter")).Checked = false;
                session.OpenSubPage("bom.list");
                AddInSession.WithoutShellHandlers(_folder, () =>
                {
                    Click(session, "buttonExport");
                    // The return value is unused. It is there only because WithoutShellHandlers
                    // takes a function that returns a value.
                    return 0;
                });
                Assert.Equal("4 BOM row(s) written to Frame_BOM.xlsx", Status(session));
            }
        }

        // ------------------------------------------------------------------ the rules the columns page rests on

        [Fact]
        public void Columns_RefuseADuplicateField_KeepAnUnusableWidthOut_AndResetOnlyWhenConfirmed()
        {
            // Only two columns are configured, so the duplicate check and the width rules are
            // tested on a short list.
            using (AddInSession session = StartOnFrame(Ini(new string[0], "PartNumber|Part Number|20|0|1", "Quantity|Qty|8|1|1")))
            {
                session.Shell.OpenPage("bom");
                session.OpenSubPage("bom.columns");
                DataGridView grid = Grid(session, "grid");

                ((ComboBox)AddInSession.Named(session.Shell, "comboField")).SelectedItem = "Quantity";
                string said = null;
                AddInSession.AnsweringModals(() => Click(session, "buttonAdd"), modal =>
                {
                    said = MessageOf(modal);
                    AddInSession.Press(modal, "OK");
                });
                // The duplicate Add is refused with a message box, whose text is read through
                // MessageOf, and the list keeps its two rows.
                Assert.Equal("That field is already in the list.", said);
                Assert.Equal(new[] { "PartNumber", "Quantity" }, Column(grid, "Field"));

                SelectRow(grid, "PartNumber");
                // PartNumber is already first, so Up leaves the order unchanged.
                Click(session, "buttonUp");
                Row(grid, "PartNumber").Cells["Width"].Value = "wide";
                Row(grid, "Quantity").Cells["Width"].Value = "300";
                // The width "wide" is saved as 18 and "300" as 255.
                Assert.Equal(new[] { "PartNumber|Part Number|18|0|1", "Quantity|Qty|255|1|1" },
                    ShellSettings.Load(session.SettingsPath).BomColumns.Select(c => c.Serialize()));

                // Answering No to the reset leaves both the saved columns and the grid as they
                // were.
                AddInSession.AnsweringModals(() => Click(session, "buttonReset"), modal => AddInSession.Press(modal, "No"));
                Assert.Equal(2, ShellSettings.Load(session.SettingsPath).BomColumns.Count);
                Assert.Equal(new[] { "PartNumber", "Quantity" }, Column(grid, "Field"));
            }
        }

        // ------------------------------------------------------------------ helpers

        // Frame: 2 plates, 3 bolts, a sub-assembly (2 bolts, a washer), a phantom cover, a reference jig.
        private AddInSession StartOnFrame(Action<string> prepareSettings = null)
        {
            // Plate carries a mass of 1.25 kg and the Part Number and Description read by the
            // list. The other parts have only a size and a mass.
            AddInSession.WriteDocument(_folder, "Plate.ipt", "kind=part", "range.min=0 0 0", "range.max=100 50 5", "mass=1.25",
                "prop.Design Tracking Properties.Part Number=PL-1", "prop.Design Tracking Properties.Description=Base plate");
            AddInSession.WriteDocument(_folder, "Bolt.ipt", "kind=part", "range.min=0 0 0", "range.max=8 8 30", "mass=0.015");
            AddInSession.WriteDocument(_folder, "Washer.ipt", "kind=part", "range.min=0 0 0", "range.max=16 16 2", "mass=0.002");
            AddInSession.WriteDocument(_folder, "Cover.ipt", "kind=part", "range.min=0 0 0", "range.max=100 50 1", "mass=0.3");
            AddInSession.WriteDocument(_folder, "Jig.ipt", "kind=part", "range.min=0 0 0", "range.max=10 10 10", "mass=2");
            // Sub holds two bolts and a washer. Its Part Number is what the sub-assembly row
            // shows.
            AddInSession.WriteDocument(_folder, "Sub.iam", "kind=assembly", "prop.Design Tracking Properties.Part Number=SUB-1",
                "occ.1.file=Bolt.ipt", "occ.1.name=Bolt:1", "occ.2.file=Bolt.ipt", "occ.2.name=Bolt:2",
                "occ.3.file=Washer.ipt", "occ.3.name=Washer:1");
            // Frame holds 2 plates, 3 bolts and Sub, plus a phantom cover and a reference jig
            // marked through their bom lines.
            string frame = AddInSession.WriteDocument(_folder, "Frame.iam", "kind=assembly",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1", "occ.2.file=Plate.ipt", "occ.2.name=Plate:2",
                "occ.3.file=Bolt.ipt", "occ.3.name=Bolt:1", "occ.4.file=Bolt.ipt", "occ.4.name=Bolt:2",
                "occ.5.file=Bolt.ipt", "occ.5.name=Bolt:3", "occ.6.file=Sub.iam", "occ.6.name=Sub:1",
                "occ.7.file=Cover.ipt", "occ.7.name=Cover:1", "occ.7.bom=phantom",
                "occ.8.file=Jig.ipt", "occ.8.name=Jig:1", "occ.8.bom=reference");
            // prepareSettings receives the settings path, so a test can write its own settings.ini
            // before the session starts.
            return new AddInSession(prepareSettings: prepareSettings, folder: _folder, documents: new[] { frame });
        }

        // settings.ini with these [Bom] lines and, when given, these columns.
        private static Action<string> Ini(string[] bom, params string[] columns)
        {
            return path =>
            {
                // Licence URLs are set empty, and MassColumnsSeeded=true is always written.
                var lines = new List<string> { "[Licence]", "ServerUrl=", "UpdateUrl=", "[Bom]", "MassColumnsSeeded=true" };
                lines.AddRange(bom);
                // The [Bom.Columns] section is written only when columns are given. Its keys are
                // numbered from 01 in two digits, in the given order.
                if (columns.Length > 0) lines.Add("[Bom.Columns]");
                lines.AddRange(columns.Select((c, i) => "Column" + (i + 1).ToString("00") + "=" + c));
                File.WriteAllLines(path, lines);
            };
        }

        private static void OpenList(AddInSession session)
        {
            session.Shell.OpenPage("bom");
            // The UI is pumped after opening, so the page has been built before it is checked.
            AddInSession.Pump();
            Assert.Equal("bom", session.Shell.ActivePageId);
            Assert.NotNull(AddInSession.FindIn<Panels.Bom.BomPanelUc>(session.Shell));
        }

        private static DataGridView Grid(AddInSession session, string name)
        {
            return (DataGridView)AddInSession.Named(session.Shell, name);
        }

        private static void Click(AddInSession session, string name)
        {
            ((Button)AddInSession.Named(session.Shell, name)).PerformClick();
            // The UI is pumped after the click, so work the click queued has finished before the
            // caller reads the status or the grid.
            AddInSession.Pump();
        }

        private static string Status(AddInSession session)
        {
            return AddInSession.Named(session.Shell, "labelStatus").Text;
        }

        private static string[] Headings(DataGridView grid)
        {
            // Headings are read in display order, not in the order of the Columns collection.
            return grid.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText).ToArray();
        }

        // Each row as heading -> shown text.
        private static List<Dictionary<string, string>> Rows(DataGridView grid)
        {
            // Cells that do not hold a string, such as thumbnails or empty cells, read as "".
            // ToDictionary throws if two columns share a heading.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => grid.Columns.Cast<DataGridViewColumn>()
                .ToDictionary(c => c.HeaderText, c => r.Cells[c.Index].Value as string ?? "")).ToList();
        }

        private static string[] PartsAndQuantities(AddInSession session)
        {
            return Rows(Grid(session, "gridBom")).Select(r => r["Part Number"] + ":" + r["Qty"]).ToArray();
        }

        private static string[] Column(DataGridView grid, string name)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[name].Value).ToArray();
        }

        private static DataGridViewRow Row(DataGridView grid, string field)
        {
            // Single throws unless exactly one row carries the field.
            return grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Field"].Value == field);
        }

        private static void SelectRow(DataGridView grid, string field)
        {
            // The row becomes both the current row and the only selected row before a button acts
            // on it.
            DataGridViewRow row = Row(grid, field);
            grid.ClearSelection();
            grid.CurrentCell = row.Cells["Header"];
            row.Selected = true;
        }

        /// <summary>The text of a message box (Mono draws it, so it is read from the form's field), else its caption.</summary>
        private static string MessageOf(Form box)
        {
            var field = box.GetType().GetField("msgbox_text",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // If the field is missing or does not hold a string, the caption is returned instead.
            return (field == null ? null : field.GetValue(box) as string) ?? box.Text;
        }

        /// <summary>
        /// Parsing is shared with XlsxTests. Cells maps each cell reference, such as "B2", to its
        /// type and text.
        /// </summary>
        private static XDocument Part(ZipArchive zip, string name) { return XlsxTests.Part(zip, name); }

        private static byte[] Bytes(ZipArchive zip, string name) { return XlsxTests.Bytes(zip, name); }

        private static Dictionary<string, Tuple<string, string>> Cells(XDocument sheet) { return XlsxTests.Cells(sheet); }
    }
}

/*
 * Checks renaming a part together with its drawing, copying one placed occurrence under a new
 * name, and renaming or copying a whole assembly project. Every test builds the same three
 * documents in a fresh temp folder: a part, a drawing whose view points at it, and an assembly
 * placing it twice. It then calls RenameOperations or ProjectRenameOperations on documents opened
 * through Inventor.Application. Results are judged by reading the saved key=value files back with
 * Value and Reference, so what counts is what reached disk.
 */
using System;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// Renaming and duplicating a part with its drawing, on stand-in documents in a temp folder: a part,
    /// the drawing made from it, an assembly placing it. The results are read back from the saved files.
    /// </summary>
    public class RenameTests
    {
        /// <summary>
        /// Key format "prop.&lt;property set&gt;.&lt;property name&gt;"; the same string writes the
        /// fixture's part number and reads the stamped one back.
        /// </summary>
        internal const string PartNumber = "prop.Design Tracking Properties.Part Number";

        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own folder and
        /// application.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();
        private readonly Inventor.Application _app = new Inventor.Application();

        public RenameTests()
        {
            // The variable is process-wide; pointing it into this test's folder keeps any
            // configuration resolved through it out of the user's real settings.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
            // Runs before every test, so each starts from Bracket.ipt with part number BR-OLD, its
            // drawing and Frame.iam.
            WriteBracketAndFrame(_folder);
        }

        /// <summary>A part, the drawing made from it and an assembly placing it twice.</summary>
        internal static void WriteBracketAndFrame(string folder)
        {
            AddInSession.WriteDocument(folder, "Bracket.ipt", "kind=part", PartNumber + "=BR-OLD");
            AddInSession.WriteDocument(folder, "Bracket.idw", "kind=drawing", "view.1.sheet=1", "view.1.file=Bracket.ipt");
            AddInSession.WriteDocument(folder, "Frame.iam", "kind=assembly",
                "occ.1.file=Bracket.ipt", "occ.1.name=Bracket:1",
                "occ.2.file=Bracket.ipt", "occ.2.name=Bracket:2");
        }

        private string In(string fileName)
        {
            return Path.Combine(_folder, fileName);
        }

        /// <summary>A key's value in a saved document file.</summary>
        internal static string Value(string file, string key)
        {
            // The "=" appended to the key stops "view.1.file" from matching a longer key with the
            // same start. Example: key "view.1.file" and line "view.1.file=Bracket.ipt" give
            // "Bracket.ipt". A missing key gives null, and SingleOrDefault throws if the key
            // occurs twice.
            return File.ReadAllLines(file).Where(l => l.StartsWith(key + "=", StringComparison.Ordinal))
                .Select(l => l.Substring(key.Length + 1)).SingleOrDefault();
        }

        /// <summary>The file a reference key of a saved document leads to.</summary>
        internal static string Reference(string file, string key)
        {
            string written = Value(file, key);
            // The stored path is taken relative to the file holding it. Example: "BR-200.ipt"
            // written in renamed/BR-200.idw resolves to the full path renamed/BR-200.ipt; an
            // absolute stored path is kept as it is by Path.Combine.
            return written == null ? null : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), written));
        }

        [Fact]
        public void Rename_SavesPartAndDrawingUnderTheNewName_StampsThePartNumber_AndRepointsMainAssemblyAndDrawing()
        {
            Inventor.Document part = _app.Documents.Open(In("Bracket.ipt"));
            string destination = In("renamed");

            // Frame.iam is passed here, and the test later expects both of its occurrences to
            // point at the renamed part.
            var result = new RenameOperations(_app).Rename(part, "BR-200", destination, true, true, In("Frame.iam"), true);

            Assert.True(result.Ok, result.Message);
            string newPart = Path.Combine(destination, "BR-200.ipt");
            string newDrawing = Path.Combine(destination, "BR-200.idw");
            // The opened document object now reports the new path, so the rename moves the open
            // part rather than writing a copy beside it.
            Assert.Equal(newPart, part.FullFileName);
            Assert.Equal("BR-200", Value(newPart, PartNumber));
            Assert.Equal(newPart, Reference(newDrawing, "view.1.file"));
            // Both occurrences of the same part are repointed, not only the first.
            Assert.Equal(newPart, Reference(In("Frame.iam"), "occ.1.file"));
            Assert.Equal(newPart, Reference(In("Frame.iam"), "occ.2.file"));
            Assert.True(result.Value.MainAssemblyUsesIt);
            // A null DrawingProblem means the drawing was carried over without a warning.
            Assert.Null(result.Value.DrawingProblem);

            // The source drawing is left as it was.
            Assert.Equal(In("Bracket.ipt"), Reference(In("Bracket.idw"), "view.1.file"));
        }

        [Fact]
        public void Rename_WithItsDrawingOpen_SavesTheDrawingPointingAtTheNewPart_WithoutAWarning()
        {
            // The drawing is opened before the part, so it is already in memory when the rename
            // runs.
            _app.Documents.Open(In("Bracket.idw"));
            Inventor.Document part = _app.Documents.Open(In("Bracket.ipt"));

            // The destination is the source folder itself, so the old and new files sit side by
            // side.
            var result = new RenameOperations(_app).Rename(part, "BR-300", _folder, true);

            Assert.True(result.Ok, result.Message);
            Assert.Equal(In("BR-300.ipt"), Reference(In("BR-300.idw"), "view.1.file"));
            Assert.Null(result.Value.DrawingProblem);
        }

        [Fact]
        public void Rename_IsRefused_WhenThePartNameIsTakenInTheDestination()
        {
            // The taken name has a different extension (.iam) than the part's (.ipt), yet it still
            // blocks the rename.
            AddInSession.WriteDocument(_folder, "BR-200.iam", "kind=assembly");
            Inventor.Document part = _app.Documents.Open(In("Bracket.ipt"));

            var result = new RenameOperations(_app).Rename(part, "BR-200", _folder, true);

            // Refusal is complete: the open part keeps its old path and neither new file is
            // written.
            Assert.True(result.Failed);
            Assert.Equal(In("Bracket.ipt"), part.FullFileName);
            Assert.False(File.Exists(In("BR-200.ipt")));
            Assert.False(File.Exists(In("BR-200.idw")));
        }

        [Fact]
        public void RenameOccurrence_CopiesPartAndDrawing_AndSwitchesOnlyTheSelectedOccurrence()
        {
            var frame = (Inventor.AssemblyDocument)_app.Documents.Open(In("Frame.iam"));
            // Inventor collections are 1-based, so index 2 is the second occurrence, Bracket:2
            // (occ.2 in the file).
            Inventor.ComponentOccurrence second = frame.ComponentDefinition.Occurrences[2];

            var result = new RenameOperations(_app).RenameOccurrence(second, "BR-300", _folder, true);

            Assert.True(result.Ok, result.Message);
            Assert.True(result.Value.DrawingCopied);
            Assert.Null(result.Value.OccurrenceProblem);
            Assert.Equal("BR-300", Value(In("BR-300.ipt"), PartNumber));
            Assert.Equal(In("BR-300.ipt"), Reference(In("BR-300.idw"), "view.1.file"));
            // Only occ.2 switches to the copy; occ.1 still uses the original part.
            Assert.Equal(In("Bracket.ipt"), Reference(In("Frame.iam"), "occ.1.file"));
            Assert.Equal(In("BR-300.ipt"), Reference(In("Frame.iam"), "occ.2.file"));

            // The source part and its drawing are not touched.
            Assert.Equal("BR-OLD", Value(In("Bracket.ipt"), PartNumber));
            Assert.Equal(In("Bracket.ipt"), Reference(In("Bracket.idw"), "view.1.file"));
        }

        private static NamingProfile Sequential()
        {
            // First throws if the default profiles ever lose the "simple_sequential" id.
            return NamingProfile.CreateDefaultProfiles().First(p => p.Id == "simple_sequential");
        }

        [Fact]
        public void ProjectRename_RenamesEveryFileWithItsDrawing_AndSavesTheAssemblyOnTheNewFiles()
        {
            AddInSession.WriteDocument(_folder, "Plate.ipt", "kind=part");
            // Overwrites the constructor's Frame.iam so that the assembly places two different
            // parts instead of Bracket twice.
            AddInSession.WriteDocument(_folder, "Frame.iam", "kind=assembly",
                "occ.1.file=Bracket.ipt", "occ.1.name=Bracket:1",
                "occ.2.file=Plate.ipt", "occ.2.name=Plate:1");
            var frame = (Inventor.AssemblyDocument)_app.Documents.Open(In("Frame.iam"));
            var operations = new ProjectRenameOperations(_app);

            var scan = operations.ScanAssembly(frame, Sequential(), "ACME", "PRJ", "_MIR");
            Assert.True(scan.Ok, scan.Message);
            // Numbering starts at the top assembly (PRJ-0000) and then follows the occurrences:
            // Bracket becomes PRJ-0001 and Plate PRJ-0002.
            Assert.Equal(new[] { "PRJ-0000", "PRJ-0001", "PRJ-0002" }, scan.Value.Select(i => i.ProposedName));

            var result = operations.ExecuteRename(frame, scan.Value, true, null);

            Assert.True(result.Ok, result.Message);
            // Three files are renamed: the assembly and its two parts. The drawing follows its
            // part as PRJ-0001.idw without being counted.
            Assert.Equal(3, result.Value);
            string top = In("PRJ-0000.iam");
            Assert.Equal(In("PRJ-0001.ipt"), Reference(top, "occ.1.file"));
            Assert.Equal(In("PRJ-0002.ipt"), Reference(top, "occ.2.file"));
            Assert.Equal("PRJ-0001", Value(In("PRJ-0001.ipt"), PartNumber));
            Assert.Equal(In("PRJ-0001.ipt"), Reference(In("PRJ-0001.idw"), "view.1.file"));
        }

        [Fact]
        public void ProjectDataCopy_WritesRenamedCopiesPointingAtEachOther_AndLeavesTheOriginals()
        {
            var frame = (Inventor.AssemblyDocument)_app.Documents.Open(In("Frame.iam"));
            var operations = new ProjectRenameOperations(_app);
            // Frame.iam here places Bracket twice, so the scan yields only two items: PRJ-0000 for
            // the assembly and PRJ-0001 for the part.
            var items = operations.ScanAssembly(frame, Sequential(), "ACME", "PRJ", "_MIR").Value;
            string copy = In("copy");

            var result = operations.ExecuteDataCopy(frame, items, copy, true, 0, null);

            Assert.True(result.Ok, result.Message);
            string top = Path.Combine(copy, "PRJ-0000.iam");
            string part = Path.Combine(copy, "PRJ-0001.ipt");
            // Both occurrences in the copied assembly resolve to the single copied part.
            Assert.Equal(part, Reference(top, "occ.1.file"));
            Assert.Equal(part, Reference(top, "occ.2.file"));
            Assert.Equal("PRJ-0001", Value(part, PartNumber));
            // The copied assembly gets its own part number stamped as well.
            Assert.Equal("PRJ-0000", Value(top, PartNumber));
            Assert.Equal(part, Reference(Path.Combine(copy, "PRJ-0001.idw"), "view.1.file"));

            // The originals in the source folder keep their references and part number.
            Assert.Equal(In("Bracket.ipt"), Reference(In("Frame.iam"), "occ.1.file"));
            Assert.Equal("BR-OLD", Value(In("Bracket.ipt"), PartNumber));
        }

        // --- a drawing already under the new name; an assembly that cannot be saved ---------------

        [Fact]
        public void Rename_LeavesADrawingAlreadyUnderTheNewName_AndSaysSo()
        {
            // Other.ipt is never written; only the drawing's stored reference is compared, so the
            // file need not exist.
            AddInSession.WriteDocument(_folder, "BR-200.idw", "kind=drawing", "view.1.sheet=1", "view.1.file=Other.ipt");
            Inventor.Document part = _app.Documents.Open(In("Bracket.ipt"));

            var result = new RenameOperations(_app).Rename(part, "BR-200", _folder, true);

            Assert.True(result.Ok, result.Message);
            // The existing drawing is not overwritten, yet the rename still succeeds and reports
            // this through DrawingProblem.
            Assert.Equal(In("Other.ipt"), Reference(In("BR-200.idw"), "view.1.file"));
            Assert.NotNull(result.Value.DrawingProblem);
        }

        [Fact]
        public void RenameOccurrence_SaysWhichAssemblyCouldNotBeSaved()
        {
            var frame = (Inventor.AssemblyDocument)_app.Documents.Open(In("Frame.iam"));
            // The assembly stays open in memory after its file is deleted; a directory of the same
            // name then makes the save fail.
            File.Delete(In("Frame.iam"));
            Directory.CreateDirectory(In("Frame.iam"));   // no longer writable as a file

            var result = new RenameOperations(_app).RenameOccurrence(frame.ComponentDefinition.Occurrences[2], "BR-300", _folder, false);

            // The occurrence is switched in memory even though the assembly could not be written,
            // and the result's text names the failed file.
            Assert.True(result.Value.OccurrenceReplaced);
            Assert.Contains("could not save Frame.iam", result.Value.ToString());
        }
    }
}

/*
 * Tests WorkspaceLibraryOperations.CopyComponentTo, which copies a model, what it references and
 * its drawings into another folder. The constructor writes two parts, an assembly using both, and
 * drawings of the assembly and of Plate into a fresh source folder through
 * AddInSession.WriteDocument. Each test then copies one document into a fresh target folder. It
 * reads the key=value lines of the written copies through Reference, to see which file each
 * reference now leads to. It also reads the copy log named in the result.
 */
using System;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// The Workspace page's component copy: the files copied into the target folder, re-pointed at each
    /// other, and the log it writes beside the copy.
    /// </summary>
    public class ComponentCopyTests
    {
        private readonly string _source = AddInSession.NewFolder();
        private readonly string _target = AddInSession.NewFolder();
        private readonly Inventor.Application _app = new Inventor.Application();

        public ComponentCopyTests()
        {
            // The variable is set for the whole process and points at a folder inside this test's
            // own source folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_source, "config"));
            AddInSession.WriteDocument(_source, "Plate.ipt", "kind=part");
            AddInSession.WriteDocument(_source, "Bolt.ipt", "kind=part");
            AddInSession.WriteDocument(_source, "Frame.iam", "kind=assembly",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1", "occ.2.file=Bolt.ipt", "occ.2.name=Bolt:1");
            AddInSession.WriteDocument(_source, "Frame.idw", "kind=drawing", "view.1.sheet=1", "view.1.file=Frame.iam");
            AddInSession.WriteDocument(_source, "Plate.idw", "kind=drawing", "view.1.sheet=1", "view.1.file=Plate.ipt");
        }

        private string Source(string name) { return Path.Combine(_source, name); }

        private string Target(string name) { return Path.Combine(_target, name); }

        /// <summary>
        /// A new operations object is created for each copy and disposed after it. A null newName
        /// keeps the source name, so Plate.ipt is copied as Plate.ipt.
        /// </summary>
        private OperationResult<ProjectDuplicate> Copy(string path, string newName)
        {
            using (var operations = new WorkspaceLibraryOperations(_app))
                return operations.CopyComponentTo(path, _target, newName);
        }

        /// <summary>The file a reference key of a saved document leads to.</summary>
        private static string Reference(string file, string key)
        {
            // Single throws when the key is missing or repeated, which fails the test. Substring
            // drops the "key=" prefix. The value is resolved against the file's own folder, so
            // "Plate.ipt" written in target/FR-2.iam becomes target/Plate.ipt.
            string written = File.ReadAllLines(file).Single(l => l.StartsWith(key + "=", StringComparison.Ordinal)).Substring(key.Length + 1);
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), written));
        }

        [Fact]
        public void CopyAssembly_CopiesItsModelsAndDrawings_PointsTheCopiesAtEachOther_AndLogsIt()
        {
            // A file already in the target with the same name forces the copied Bolt to take a new
            // name.
            AddInSession.WriteDocument(_target, "Bolt.ipt", "kind=part");   // someone else's Bolt: the copy takes Bolt_1

            var result = Copy(Source("Frame.iam"), "FR-2");

            Assert.True(result.Ok, result.Message);
            ProjectDuplicate copy = result.Value;
            // Only the copied document takes the new name. Plate.ipt keeps its own, while
            // Frame.idw becomes FR-2.idw because it follows the renamed assembly.
            Assert.Equal(Target("FR-2.iam"), copy.NewPath);
            Assert.Equal(Target("Plate.ipt"), Reference(Target("FR-2.iam"), "occ.1.file"));
            Assert.Equal(Target("Bolt_1.ipt"), Reference(Target("FR-2.iam"), "occ.2.file"));
            Assert.Equal(Target("FR-2.iam"), Reference(Target("FR-2.idw"), "view.1.file"));
            Assert.Equal(Target("Plate.ipt"), Reference(Target("Plate.idw"), "view.1.file"));
            // Frame.idw and Plate.idw each show one model that was copied, so both come along.
            Assert.Equal(2, copy.DrawingsCopied);
            Assert.Equal(Source("Plate.ipt"), Reference(Source("Frame.iam"), "occ.1.file"));   // the source is left alone

            // The log is named after the copy's name and lies in the target folder.
            Assert.Equal(Target("FR-2 - BrareTro copy log.txt"), copy.LogPath);
            string[] log = File.ReadAllLines(copy.LogPath);
            Assert.Contains("Source: " + Source("Frame.iam"), log);
            Assert.Contains("Copy:   " + Target("FR-2.iam"), log);
            // The three are FR-2.iam, Plate.ipt and Bolt_1.ipt; the drawings are counted in their
            // own section.
            Assert.Contains("Copied files (source  ->  copy) (3)", log);
            Assert.Contains("  " + Source("Bolt.ipt") + "  ->  " + Target("Bolt_1.ipt"), log);
            Assert.Contains("Drawings copied (2)", log);
            Assert.Contains("  " + Source("Frame.idw") + "  ->  " + Target("FR-2.idw"), log);
            Assert.DoesNotContain(log, l => l.StartsWith("NOT copied", StringComparison.Ordinal));
        }

        [Fact]
        public void CopyPart_LeavesADrawingOfSeveralModelsBehind_AndTheLogSaysWhy()
        {
            // Plate.idw is rewritten to show Plate and Bolt, and copying Plate alone does not take
            // it along.
            AddInSession.WriteDocument(_source, "Plate.idw", "kind=drawing",
                "view.1.sheet=1", "view.1.file=Plate.ipt", "view.2.sheet=1", "view.2.file=Bolt.ipt");

            var result = Copy(Source("Plate.ipt"), null);

            Assert.True(result.Ok, result.Message);
            Assert.True(File.Exists(Target("Plate.ipt")));
            Assert.False(File.Exists(Target("Plate.idw")));
            Assert.Equal(1, result.Value.DrawingsNotCopied);
            string[] log = File.ReadAllLines(result.Value.LogPath);
            Assert.Contains("NOT copied (1)", log);
            // The reason line gives the number of models the drawing shows, here 2.
            Assert.Contains(log, l => l.StartsWith("  " + Source("Plate.idw") + "  —  it shows 2 models", StringComparison.Ordinal));
        }

        [Fact]
        public void Log_DoesNotOverwriteAnEarlierLog()
        {
            // An earlier log under the default name must be kept as it is.
            File.WriteAllText(Target("Plate - BrareTro copy log.txt"), "earlier");

            var result = Copy(Source("Plate.ipt"), null);

            Assert.True(result.Ok, result.Message);
            Assert.Equal("earlier", File.ReadAllText(Target("Plate - BrareTro copy log.txt")));
            // Only the start of the new name is fixed, as "log 2"; the rest of the name is not
            // checked.
            Assert.StartsWith(Target("Plate - BrareTro copy log 2"), result.Value.LogPath);
            // The count of 1 is Plate.ipt alone, since the drawings are counted elsewhere.
            Assert.Contains("Copied files (source  ->  copy) (1)", File.ReadAllLines(result.Value.LogPath));
        }

        // ------------------------------------------------------------------ read-only library files

        [Fact]
        public void CopyAssembly_OfReadOnlyLibraryFiles_MakesWritableCopies()
        {
            // Marks the assembly and both parts read-only in the source.
            foreach (string name in new[] { "Frame.iam", "Plate.ipt", "Bolt.ipt" })
                File.SetAttributes(Source(name), FileAttributes.ReadOnly);

            var result = Copy(Source("Frame.iam"), "FR-2");

            Assert.True(result.Ok, result.Message);
            foreach (string name in new[] { "FR-2.iam", "Plate.ipt", "Bolt.ipt" })
                Assert.Equal((FileAttributes)0, File.GetAttributes(Target(name)) & FileAttributes.ReadOnly);
        }
    }
}

/*
 * Tests isolating the selected occurrences of an assembly and restoring the earlier visibility.
 * The assembly is built from plain-text documents: a top assembly holding a two-part sub-assembly,
 * three top-level parts, two of them hidden and one suppressed. The constructor gives each test
 * its own config root, writes the documents, opens the top assembly and wraps the application in
 * VisibilityOperations. Visibility() turns seven occurrences into a 0/1 string so each test
 * compares states as strings. Most tests start with IsolatePlateAndGuard, then call Restore on
 * what VisibilityMemory.Load() reads back from the state file.
 */
using System;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// Isolate and restore on a stand-in assembly, with the state file kept under the user's
    /// application-data folder (a fresh temp folder here).
    /// </summary>
    public class VisibilityTests
    {
        private readonly string _folder = AddInSession.NewFolder();
        private readonly Inventor.Application _app = new Inventor.Application();
        private readonly Inventor.AssemblyDocument _top;
        private readonly VisibilityOperations _visibility;

        public VisibilityTests()
        {
            // Points the config root at this test's folder, which is where StateFile expects the
            // saved isolate state to appear.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
            foreach (string part in new[] { "Plate", "Bolt", "Cover", "Base", "Guard", "Pin" })
                AddInSession.WriteDocument(_folder, part + ".ipt", "kind=part");
            AddInSession.WriteDocument(_folder, "Sub.iam", "kind=assembly",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1", "occ.2.file=Bolt.ipt", "occ.2.name=Bolt:1");
            // Base:1 and Guard:1 start hidden and Pin:1 suppressed; the suppressed Pin:1 still
            // reads as visible, so the starting string is "1111001".
            AddInSession.WriteDocument(_folder, "Top.iam", "kind=assembly",
                "occ.1.file=Sub.iam", "occ.1.name=Sub:1",
                "occ.2.file=Cover.ipt", "occ.2.name=Cover:1",
                "occ.3.file=Base.ipt", "occ.3.name=Base:1", "occ.3.visible=false",
                "occ.4.file=Guard.ipt", "occ.4.name=Guard:1", "occ.4.visible=false",
                "occ.5.file=Pin.ipt", "occ.5.name=Pin:1", "occ.5.suppressed=true");
            _top = (Inventor.AssemblyDocument)_app.Documents.Open(TopPath);
            _visibility = new VisibilityOperations(_app);
        }

        private string TopPath
        {
            get { return Path.Combine(_folder, "Top.iam"); }
        }

        private string StateFile
        {
            get { return Path.Combine(_folder, "config", "BrareTro", "isolate-state.txt"); }
        }

        /// <summary>
        /// Occurrences are indexed from 1 in the order written above: Top(1) is Sub:1, Top(2)
        /// Cover:1 and Top(5) Pin:1.
        /// </summary>
        private Inventor.ComponentOccurrence Top(int index)
        {
            return _top.ComponentDefinition.Occurrences[index];
        }

        /// <summary>Visibility of Sub:1, Sub:1/Plate:1, Sub:1/Bolt:1, Cover:1, Base:1, Guard:1, Pin:1.</summary>
        private string Visibility()
        {
            var sub = Top(1).SubOccurrences;
            // The character order of the returned string follows this array, so index 3 is Cover:1
            // and index 5 is Guard:1.
            Inventor.ComponentOccurrence[] all = { Top(1), sub[1], sub[2], Top(2), Top(3), Top(4), Top(5) };
            return string.Concat(Array.ConvertAll(all, o => o.Visible ? "1" : "0"));
        }

        /// <summary>Selects Sub:1/Plate:1 and the hidden Guard:1, and isolates them.</summary>
        private OperationResult<VisibilityMemory> IsolatePlateAndGuard()
        {
            _top.SelectSet.Clear();
            _top.SelectSet.Select(Top(1).SubOccurrences[1]);
            _top.SelectSet.Select(Top(4));
            return _visibility.IsolateSelected();
        }

        [Fact]
        public void IsolateSelected_KeepsTheSelectionAndItsAssemblies_HidesTheRest_AndSavesOnlyWhatItChanged()
        {
            Assert.Equal("1111001", Visibility());

            var result = IsolatePlateAndGuard();

            Assert.True(result.Ok, result.Message);
            Assert.Equal("1100011", Visibility());   // Base:1 stays hidden, the suppressed Pin:1 is not touched
            // Traced from "1111001": Sub:1/Bolt:1 and Cover:1 went from shown to hidden (h lines)
            // and Guard:1 from hidden to shown (s line); Base:1 and Pin:1 were not changed, so
            // they get no line.
            Assert.Equal(new[]
            {
                "braretro-isolate-1",
                "doc\t" + TopPath,
                "n\t2",
                "h\tSub:1/Bolt:1",
                "h\tCover:1",
                "s\tGuard:1",
            }, File.ReadAllLines(StateFile));
        }

        [Fact]
        public void Restore_FromTheSavedState_BringsTheEarlierVisibilityBack_AndForgetsTheState()
        {
            IsolatePlateAndGuard();

            var restored = _visibility.Restore(VisibilityMemory.Load());

            Assert.True(restored.Ok, restored.Message);
            Assert.Equal("1111001", Visibility());
            // A successful restore deletes the state file, so a later Load finds nothing.
            Assert.False(File.Exists(StateFile));
        }

        [Fact]
        public void IsolateAndRestore_TellASubAssemblysPlacementsApart()
        {
            // The same sub-assembly is placed twice, so only the Sub:1/ or Sub:2/ prefix of a
            // saved path tells its parts apart.
            AddInSession.WriteDocument(_folder, "Twice.iam", "kind=assembly",
                "occ.1.file=Sub.iam", "occ.1.name=Sub:1", "occ.2.file=Sub.iam", "occ.2.name=Sub:2");
            var twice = (Inventor.AssemblyDocument)_app.Documents.Open(Path.Combine(_folder, "Twice.iam"));
            var one = twice.ComponentDefinition.Occurrences[1].SubOccurrences;
            var two = twice.ComponentDefinition.Occurrences[2].SubOccurrences;
            Func<string> visibility = () => string.Concat(Array.ConvertAll(new[] { one[1], one[2], two[1], two[2] }, o => o.Visible ? "1" : "0"));
            twice.SelectSet.Select(one[1]);   // Sub:1/Plate:1
            twice.SelectSet.Select(two[2]);   // Sub:2/Bolt:1

            Assert.True(_visibility.IsolateSelected().Ok);
            Assert.Equal("1001", visibility());
            // Skip(3) drops the header, doc and n lines and leaves only the occurrences that were
            // hidden.
            Assert.Equal(new[] { "h\tSub:1/Bolt:1", "h\tSub:2/Plate:1" }, File.ReadAllLines(StateFile).Skip(3));

            Assert.True(_visibility.Restore(VisibilityMemory.Load()).Ok);
            Assert.Equal("1111", visibility());
        }

        [Fact]
        public void Restore_PutsBackWhatItStillFinds_WhenAnOccurrenceWasRenamedSince()
        {
            IsolatePlateAndGuard();
            // After the rename, the saved "h Cover:1" line matches nothing, so Cover:1 stays
            // hidden (index 3 reads 0). Sub:1/Bolt:1 is shown again and Guard:1 is hidden again.
            Top(2).Name = "Lid:1";

            var restored = _visibility.Restore(VisibilityMemory.Load());

            Assert.True(restored.Ok, restored.Message);
            Assert.Contains("1 could not be found", restored.Message);
            Assert.Equal("1110001", Visibility());
        }

        [Fact]
        public void Restore_IsRefused_WhileAnotherDocumentIsActive_AndKeepsTheState()
        {
            IsolatePlateAndGuard();
            AddInSession.WriteDocument(_folder, "Other.iam", "kind=assembly");
            // Opening Other.iam makes it the active document, which is not the one named on the
            // state's doc line.
            _app.Documents.Open(Path.Combine(_folder, "Other.iam"));

            var restored = _visibility.Restore(VisibilityMemory.Load());

            Assert.True(restored.Failed);
            // The refused restore leaves the isolated visibility and the state file as they were.
            Assert.Equal("1100011", Visibility());
            Assert.True(File.Exists(StateFile));
        }

        [Fact]
        public void Load_IsNull_WithoutAStateOfAnAssemblyThatStillExists()
        {
            Assert.Null(VisibilityMemory.Load());   // never written

            _top.SelectSet.Select(Top(1));
            _top.SelectSet.Select(Top(2));
            _top.SelectSet.Select(Top(5));
            // Sub:1 with its parts, Cover:1 and Pin:1 are kept, Base:1 and Guard:1 are already
            // hidden, so isolating hides nothing.
            Assert.False(_visibility.IsolateSelected().Value.Touched);
            Assert.False(File.Exists(StateFile));   // nothing changed, nothing saved

            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            // The header's number differs from the one written by IsolateSelected, so Load rejects
            // the file.
            File.WriteAllLines(StateFile, new[] { "braretro-isolate-0", "doc\t" + TopPath, "h\tCover:1" });
            Assert.Null(VisibilityMemory.Load());   // another format

            IsolatePlateAndGuard();
            // With the saved doc path gone, Load returns null and also deletes the stale state
            // file.
            File.Delete(TopPath);
            Assert.Null(VisibilityMemory.Load());   // its assembly is gone
            Assert.False(File.Exists(StateFile));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    ///  The structural operations on component visibility — the ones you reach for on
    ///  a big assembly: take the parts that already have a drawing out of view, and put
    ///  everything out of view except the components you are working on.
    ///
    ///  Isolating is driven by the selection: you pick what you are working on, and
    ///  everything around it goes. So isolating records what it changed, and restoring
    ///  puts back exactly that. The walk skips suppressed occurrences and records only
    ///  what it actually changed — so undoing the isolate does not also unhide a part
    ///  that was hidden before.
    /// </summary>
    public sealed class VisibilityOperations
    {
        private readonly Application _application;

        public VisibilityOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        /// <summary>
        ///  Hides every visible, unsuppressed leaf occurrence in the active assembly whose
        ///  file has a drawing, looked up with the given folder. Returns the occurrences it
        ///  hid — nothing that is already hidden is re-reported, so a second run does nothing.
        /// </summary>
        public OperationResult<IReadOnlyList<ComponentOccurrence>> HidePartsWithDrawing(string drawingFolder)
        {
            AssemblyDocument assembly = ActiveAssembly();
            if (assembly == null)
                return OperationResult<IReadOnlyList<ComponentOccurrence>>.Fail(Ui.UiLanguage.T("Open an assembly document."));

            var hidden = new List<ComponentOccurrence>();
            try
            {
                // AllLeafOccurrences yields the leaf occurrences at every depth, so subassemblies
                // themselves are never hidden here.
                foreach (ComponentOccurrence occurrence
                         in assembly.ComponentDefinition.Occurrences.AllLeafOccurrences)
                {
                    try
                    {
                        if (!occurrence.Visible) continue;   // already hidden: not ours to claim
                        if (occurrence.Suppressed) continue;

                        string ownFile = occurrence.ReferencedFileDescriptor != null
                            ? occurrence.ReferencedFileDescriptor.FullFileName : null;
                        if (ownFile == null) continue;

                        // The drawing is looked up from the occurrence's own file, using the given
                        // folder.
                        if (CompanionFileLookup.Exists(ownFile, CompanionKind.Drawing, drawingFolder))
                        {
                            // Only occurrences hidden here are returned, so passing the list to
                            // Show undoes exactly this call.
                            occurrence.Visible = false;
                            hidden.Add(occurrence);
                        }
                    }
                    catch (Exception) { /* one unreadable occurrence must not stop the walk */ }
                }
                return OperationResult<IReadOnlyList<ComponentOccurrence>>.Success(hidden, "");
            }
            catch (Exception error) { return OperationResult<IReadOnlyList<ComponentOccurrence>>.FromError(error); }
        }

        /// <summary>
        ///  Keeps the selected components — and the assemblies above them — visible, and
        ///  hides everything else.
        /// </summary>
        public OperationResult<VisibilityMemory> IsolateSelected()
        {
            try
            {
                AssemblyDocument assembly = ActiveAssembly();
                if (assembly == null)
                    return OperationResult<VisibilityMemory>.Fail(
                        Ui.UiLanguage.T("Open an assembly first — isolate works on its components."));

                // Selected occurrences by path.
                var wanted = new HashSet<string>(StringComparer.Ordinal);
                SelectSet selection = assembly.SelectSet;
                // The Inventor selection set is indexed from 1.
                for (int i = 1; i <= selection.Count; i++)
                {
                    // A selected face resolves to the occurrence that contains it.
                    ComponentOccurrence occurrence = AsOccurrence(selection[i]);
                    if (occurrence != null)
                    {
                        string path = PathOf(occurrence);
                        // Paths compare ordinally (case-sensitive), matching how Walk and Collect
                        // build them from occurrence names.
                        if (path != null) wanted.Add(path);
                    }
                }

                if (wanted.Count == 0)
                    return OperationResult<VisibilityMemory>.Fail(
                        Ui.UiLanguage.T("Select the components to isolate first."));

                return Isolate(assembly, wanted);
            }
            catch (Exception error) { return OperationResult<VisibilityMemory>.FromError(error); }
        }

        /// <summary>
        ///  Isolates a set of occurrences the caller already has, rather than the Inventor
        ///  selection. An occurrence is kept by the path it is reached by, so the same list
        ///  keeps every assembly above a component as well as the component itself.
        /// </summary>
        public OperationResult<VisibilityMemory> IsolateOccurrences(IEnumerable<ComponentOccurrence> occurrences)
        {
            try
            {
                AssemblyDocument assembly = ActiveAssembly();
                if (assembly == null)
                    return OperationResult<VisibilityMemory>.Fail(
                        Ui.UiLanguage.T("Open an assembly first — isolate works on its components."));

                if (occurrences == null)
                    return OperationResult<VisibilityMemory>.Fail(Ui.UiLanguage.T("Nothing to isolate."));

                var wanted = new HashSet<string>(StringComparer.Ordinal);
                foreach (ComponentOccurrence occurrence in occurrences)
                {
                    string path = PathOf(occurrence);
                    if (path != null) wanted.Add(path);
                }

                if (wanted.Count == 0)
                    return OperationResult<VisibilityMemory>.Fail(Ui.UiLanguage.T("Nothing to isolate."));

                return Isolate(assembly, wanted);
            }
            catch (Exception error) { return OperationResult<VisibilityMemory>.FromError(error); }
        }

        /// <summary>
        ///  The shared part of isolating: keep the wanted occurrences and every assembly
        ///  above them visible, hide the rest, and record what changed so it can be put back.
        /// </summary>
        private OperationResult<VisibilityMemory> Isolate(AssemblyDocument assembly, HashSet<string> wanted)
        {
            // Keeping an occurrence visible while its parent is hidden does not show it —
            // a hidden parent hides its children. So every assembly on the way to a selected
            // occurrence is kept as well.
            var keep = new HashSet<string>(wanted, StringComparer.Ordinal);
            foreach (string path in wanted)
            {
                // Example: Frame:1/Sub:2/Bolt:3 adds Frame:1 and Frame:1/Sub:2 to keep. The full
                // path is already in keep as a wanted path.
                string[] names = path.Split('/');
                for (int i = 1; i < names.Length; i++)
                    keep.Add(string.Join("/", names.Take(i)));
            }

            // IsolatedCount is the number of distinct wanted paths, whether or not the walk finds
            // them all.
            var memory = new VisibilityMemory
            {
                DocumentPath = SafePath(assembly),
                IsolatedCount = wanted.Count,
            };
            Walk(assembly.ComponentDefinition.Occurrences, null, wanted, keep, memory);
            // Nothing is saved when no visibility changed, which leaves any earlier state file in
            // place.
            if (memory.Touched) memory.Save();

            return OperationResult<VisibilityMemory>.Success(memory, Ui.UiLanguage.F(
                "{0} component(s) isolated; {1} hidden.", memory.IsolatedCount, memory.Hidden.Count));
        }

        /// <summary>
        ///  Puts back exactly what isolating changed. Nothing else is touched: a part that
        ///  was hidden before is still hidden, because the walk never recorded it.
        /// </summary>
        public OperationResult Restore(VisibilityMemory memory)
        {
            if (memory == null)
                return OperationResult.Fail(Ui.UiLanguage.T("Nothing was isolated."));

            AssemblyDocument assembly = ActiveAssembly();
            // Recorded paths only mean something in the document they came from, so restore
            // refuses while a different document is active.
            if (!string.Equals(assembly == null ? null : SafePath(assembly), memory.DocumentPath,
                               StringComparison.OrdinalIgnoreCase))
                return OperationResult.Fail(Ui.UiLanguage.T(
                    "The isolated assembly is no longer the active document. Open it again to undo the isolate."));

            var byPath = new Dictionary<string, ComponentOccurrence>(StringComparer.Ordinal);
            // Collect maps every occurrence, suppressed ones included, so a recorded path is still
            // found if its state changed since.
            Collect(assembly.ComponentDefinition.Occurrences, null, byPath);

            int restored = 0;
            int missing = 0;
            // Hidden paths are made visible and shown paths are hidden again. A path counts as
            // missing when it is gone from the tree or setting it throws.
            foreach (string path in memory.Hidden)
                if (Apply(byPath, path, true, ref restored)) ; else missing++;
            foreach (string path in memory.Shown)
                if (Apply(byPath, path, false, ref restored)) ; else missing++;

            // The state file is removed even when some paths were missing, so those cannot be
            // retried from disk.
            VisibilityMemory.Clear();

            string text = Ui.UiLanguage.F("{0} component(s) put back.", restored);
            if (missing > 0)
                text += Ui.UiLanguage.F(" {0} could not be found — renamed or removed since.", missing);
            return OperationResult.Success(text);
        }

        private static bool Apply(Dictionary<string, ComponentOccurrence> found, string path,
                                  bool visible, ref int restored)
        {
            ComponentOccurrence occurrence;
            if (!found.TryGetValue(path, out occurrence)) return false;
            try
            {
                occurrence.Visible = visible;
                // The counter only rises after the assignment succeeds.
                restored++;
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        ///  Walks the tree and acts component by component, and only recurses into an
        ///  assembly when it is not itself selected: the subtree under a selected assembly
        ///  is left exactly as it is, which is what isolating usually means.
        /// </summary>
        private void Walk(System.Collections.IEnumerable occurrences, string parentPath,
                          HashSet<string> selected, HashSet<string> keep, VisibilityMemory memory)
        {
            foreach (ComponentOccurrence occurrence in occurrences)
            {
                try
                {
                    // Suppressed occurrences are skipped before any recursion, so nothing beneath
                    // them is hidden or recorded.
                    if (occurrence.Suppressed) continue;   // nothing to see, nothing to remember

                    // Paths must be built the same way PathOf builds them, names joined by "/", or
                    // keep and selected never match.
                    string path = parentPath == null ? occurrence.Name : parentPath + "/" + occurrence.Name;

                    if (!keep.Contains(path))
                    {
                        // An occurrence outside keep is hidden and not descended into; its
                        // children are hidden through it without changing their own state.
                        if (occurrence.Visible)
                        {
                            occurrence.Visible = false;
                            memory.Hidden.Add(path);      // only what was actually visible
                        }
                        continue;
                    }

                    if (!occurrence.Visible)
                    {
                        occurrence.Visible = true;
                        memory.Shown.Add(path);           // and only what was actually hidden
                    }

                    // A selected occurrence's subtree is left untouched. A kept ancestor is
                    // descended into so its other children get hidden.
                    if (selected.Contains(path)) continue;
                    var sub = occurrence.Definition as AssemblyComponentDefinition;
                    if (sub != null) Walk(occurrence.SubOccurrences, path, selected, keep, memory);   // this placement's, not the shared document's
                }
                catch (Exception) { /* one unreadable occurrence must not stop the walk */ }
            }
        }

        /// <summary>Maps the recorded paths back onto the occurrences in the open document.</summary>
        private static void Collect(System.Collections.IEnumerable occurrences, string parentPath,
                                    Dictionary<string, ComponentOccurrence> into)
        {
            foreach (ComponentOccurrence occurrence in occurrences)
            {
                try
                {
                    string path = parentPath == null ? occurrence.Name : parentPath + "/" + occurrence.Name;
                    // A repeated path overwrites the earlier entry, so the last occurrence found
                    // wins.
                    into[path] = occurrence;

                    var sub = occurrence.Definition as AssemblyComponentDefinition;
                    if (sub != null) Collect(occurrence.SubOccurrences, path, into);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        ///  A face of a selected component counts as the component: picking on a part
        ///  may select the face under the cursor, and isolating has to honour both.
        /// </summary>
        internal static ComponentOccurrence AsOccurrence(object selected)
        {
            var occurrence = selected as ComponentOccurrence;
            if (occurrence != null) return occurrence;

            var face = selected as FaceProxy;
            if (face == null) return null;
            try { return face.ContainingOccurrence; }
            catch (Exception) { return null; }
        }

        internal static string PathOf(ComponentOccurrence occurrence)
        {
            try
            {
                var names = new List<string>();
                // The loop climbs to the top-level occurrence, so a bolt inside Frame:1 gives
                // Frame:1/Bolt:2, the same form Walk builds.
                for (ComponentOccurrence current = occurrence; current != null; current = current.ParentOccurrence)
                    names.Insert(0, current.Name);
                // Only a null occurrence leaves the list empty. Both that and a read error give
                // null, which callers skip.
                return names.Count == 0 ? null : string.Join("/", names);
            }
            catch (Exception) { return null; }
        }

        private static string SafePath(AssemblyDocument document)
        {
            try { return document.FullFileName; }
            catch (Exception) { return null; }
        }

        /// <summary>Makes the given occurrences visible. Used as the counterpart of the hide above.</summary>
        public OperationResult Show(IEnumerable<ComponentOccurrence> occurrences)
        {
            // A null list is not an error; there is simply nothing to show.
            if (occurrences == null) return OperationResult.Success("");
            int shown = 0;
            foreach (ComponentOccurrence occurrence in occurrences)
            {
                // Each occurrence is set on its own. One failure does not stop the rest, and only
                // successes are counted.
                try { occurrence.Visible = true; shown++; }
                catch (Exception) { }
            }
            return OperationResult.Success(Ui.UiLanguage.F("{0} restored", shown));
        }

        private AssemblyDocument ActiveAssembly()
        {
            // A part or drawing being active yields null, and callers report that as needing an
            // assembly.
            try { return _application.ActiveDocument as AssemblyDocument; }
            catch (Exception) { return null; }
        }
    }
}

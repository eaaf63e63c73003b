/*
 * Focuses the Inventor viewport on a set of component occurrences. ZoomTo merges their range boxes
 * through UnionRange and moves the active camera onto that box while keeping its viewing
 * direction. Isolate hides the visible leaf occurrences of the active assembly whose names aren't
 * kept, records each one in a shared backup list, then zooms to the kept set. RestoreIsolation
 * replays that list and empties it, and Isolate calls it first so isolations never stack. Errors
 * are swallowed, which can leave the view unchanged or only partly changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Report
{
    /// <summary>
    /// 2D/3D viewport focus helpers. ZoomTo works off the union of the
    /// occurrences' RangeBoxes; Isolate additionally sets
    /// `Visible = false` on the rest of the components
    /// so the user sees just the chosen subset.
    /// </summary>
    public sealed class ViewFocus
    {
        private readonly Inventor.Application _application;
        /// <summary>
        /// Pairs each occurrence that Isolate hid with its visibility before hiding. Only visible
        /// occurrences are added, so every stored value is true.
        /// </summary>
        private readonly List<KeyValuePair<ComponentOccurrence, bool>> _isolationBackup =
            new List<KeyValuePair<ComponentOccurrence, bool>>();

        public ViewFocus(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            _application = application;
        }

        /// <summary>
        /// Stays false after an Isolate call that hid nothing, for example when every leaf was kept
        /// or already hidden.
        /// </summary>
        public bool HasIsolation { get { return _isolationBackup.Count > 0; } }

        /// <summary>
        /// Computes the union bounding box of the requested occurrences and
        /// drives the active view's camera toward that box.
        /// </summary>
        public void ZoomTo(IReadOnlyList<ComponentOccurrence> occurrences)
        {
            if (occurrences == null || occurrences.Count == 0) return;
            try
            {
                if (!UnionRange(occurrences, out double minX, out double minY, out double minZ,
                                out double maxX, out double maxY, out double maxZ))
                    return;

                View view = _application.ActiveView;
                if (view == null) return;

                Camera camera = view.Camera;
                TransientGeometry g = _application.TransientGeometry;
                double cx = (minX + maxX) / 2.0;
                double cy = (minY + maxY) / 2.0;
                double cz = (minZ + maxZ) / 2.0;
                double dx = maxX - minX;
                double dy = maxY - minY;
                double dz = maxZ - minZ;
                // The box diagonal sizes the view. A 3 by 4 by 0 box gives 5, so the extents
                // become 6.5.
                double diag = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                // A point or near-zero box falls back to 1.0 so the extents never collapse to
                // zero.
                if (diag < 0.1) diag = 1.0;

                Point currentEye = camera.Eye;
                Point currentTarget = camera.Target;
                // Keeping the eye-to-target offset preserves the current viewing direction and
                // distance, so the camera only pans to the new centre.
                double eyeOffsetX = currentEye.X - currentTarget.X;
                double eyeOffsetY = currentEye.Y - currentTarget.Y;
                double eyeOffsetZ = currentEye.Z - currentTarget.Z;

                camera.Target = g.CreatePoint(cx, cy, cz);
                camera.Eye = g.CreatePoint(cx + eyeOffsetX, cy + eyeOffsetY, cz + eyeOffsetZ);
                // The 1.3 factor leaves a margin around the box.
                camera.SetExtents(diag * 1.3, diag * 1.3);
                camera.ApplyWithoutTransition();
            }
            catch (Exception)
            {
                // Viewport driving is cosmetic.
            }
        }

        /// <summary>
        /// Hides every leaf occurrence in the active assembly that isn't in
        /// <paramref name="keep"/>, so the user sees just the chosen subset.
        /// Original visibility flags are remembered so a later
        /// <see cref="RestoreIsolation"/> call can put them back.
        /// </summary>
        public void Isolate(IReadOnlyList<ComponentOccurrence> keep)
        {
            // Without restoring first, occurrences hidden by an earlier call would now count as
            // invisible and be skipped, so they would stay hidden and have no backup entry.
            RestoreIsolation();
            if (keep == null || keep.Count == 0) return;

            // Matching is by name and ignores case, so any leaf with the same name as a kept
            // occurrence also stays visible. Unreadable names become empty strings and therefore
            // match each other.
            HashSet<string> keepNames = new HashSet<string>(keep.Select(SafeName), StringComparer.OrdinalIgnoreCase);
            AssemblyDocument doc = _application.ActiveDocument as AssemblyDocument;
            if (doc == null) return;

            try
            {
                foreach (ComponentOccurrence occurrence in doc.ComponentDefinition.Occurrences.AllLeafOccurrences)
                {
                    try
                    {
                        if (keepNames.Contains(SafeName(occurrence))) continue;
                        // Already-hidden leaves get no backup entry, so RestoreIsolation leaves
                        // them hidden.
                        if (!occurrence.Visible) continue;
                        _isolationBackup.Add(new KeyValuePair<ComponentOccurrence, bool>(occurrence, occurrence.Visible));
                        occurrence.Visible = false;
                    }
                    catch (Exception)
                    {
                        // Skip one occurrence; rest of isolation still applies.
                    }
                }

                ZoomTo(keep);
            }
            catch (Exception)
            {
                // Cosmetic.
            }
        }

        public void RestoreIsolation()
        {
            foreach (KeyValuePair<ComponentOccurrence, bool> entry in _isolationBackup)
            {
                try { entry.Key.Visible = entry.Value; } catch (Exception) { /* cosmetic */ }
            }
            // The list is cleared even if some entries failed to restore, so those are not
            // retried.
            _isolationBackup.Clear();
        }

        private static bool UnionRange(IReadOnlyList<ComponentOccurrence> occurrences,
                                       out double minX, out double minY, out double minZ,
                                       out double maxX, out double maxY, out double maxZ)
        {
            // Seeding with extreme values lets the first box replace them. If every RangeBox read
            // throws, found stays false and ZoomTo leaves the camera alone.
            minX = minY = minZ = double.MaxValue;
            maxX = maxY = maxZ = double.MinValue;
            bool found = false;
            foreach (ComponentOccurrence occurrence in occurrences)
            {
                try
                {
                    Box box = occurrence.RangeBox;
                    Point min = box.MinPoint;
                    Point max = box.MaxPoint;
                    minX = Math.Min(minX, min.X); minY = Math.Min(minY, min.Y); minZ = Math.Min(minZ, min.Z);
                    maxX = Math.Max(maxX, max.X); maxY = Math.Max(maxY, max.Y); maxZ = Math.Max(maxZ, max.Z);
                    found = true;
                }
                catch (Exception) { /* skip */ }
            }
            return found;
        }

        private static string SafeName(ComponentOccurrence occurrence)
        {
            // A null or throwing Name becomes an empty string.
            try { return occurrence.Name ?? string.Empty; }
            catch (Exception) { return string.Empty; }
        }
    }
}

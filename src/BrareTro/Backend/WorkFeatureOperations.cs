using System;
using System.Collections.Generic;
using Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    /// What one shrink or restore did, so the message after it can be honest about what happened.
    /// </summary>
    public sealed class WorkFeatureOutcome
    {
        /// <summary>How many work features changed.</summary>
        public int Changed { get; set; }

        /// <summary>How many selected items were not work features and were left alone.</summary>
        public int Skipped { get; set; }

        /// <summary>
        /// How many could not be set to zero and were set to a hair's width instead.
        /// </summary>
        public int Approximated { get; set; }

        /// <summary>The first refusal Inventor gave, kept so a "nothing happened" message can say why.</summary>
        public string Problem { get; set; }

        public string Summarize()
        {
            if (Changed == 0)
                return Problem ?? Ui.UiLanguage.T("No work planes or axes in the selection.");

            string text = Ui.UiLanguage.F("{0} work feature(s) shrunk.", Changed);
            if (Approximated > 0)
                text += Ui.UiLanguage.F(" {0} could not go fully to zero.", Approximated);
            if (Skipped > 0)
                text += Ui.UiLanguage.F(" {0} other item(s) ignored.", Skipped);
            if (Problem != null)
                text += Ui.UiLanguage.F(" First problem: {0}", Problem);
            return text;
        }
    }

    /// <summary>
    /// Shrinks work planes and axes to a point, and can put the default size back.
    ///
    /// Shrinking rather than deleting keeps everything that may still reference the
    /// feature alive, such as a sketch placed on it.
    ///
    /// The shrink turns automatic resizing off and sets the same point for both corners.
    /// When Inventor refuses a zero size, Collapse falls back to <see cref="HairWidth"/>.
    /// </summary>
    public sealed class WorkFeatureOperations
    {
        /// <summary>
        /// The offset used when Inventor refuses a zero size, in Inventor's internal length units.
        /// </summary>
        private const double HairWidth = 0.00005;

        private readonly Application _application;

        public WorkFeatureOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        /// <summary>
        /// Every WorkPlane and WorkAxis in the given items, shrunk to nothing.
        /// Anything that is not a work feature is counted and skipped.
        /// </summary>
        public OperationResult<WorkFeatureOutcome> Shrink(IEnumerable<object> entities)
        {
            return Apply(entities, true);
        }

        /// <summary>
        /// Puts the default size back on a work feature by switching automatic resizing on
        /// again; Inventor then recomputes the size from the feature's references.
        /// </summary>
        public OperationResult<WorkFeatureOutcome> Restore(IEnumerable<object> entities)
        {
            return Apply(entities, false);
        }

        private OperationResult<WorkFeatureOutcome> Apply(IEnumerable<object> entities, bool shrink)
        {
            if (entities == null)
                return OperationResult<WorkFeatureOutcome>.Fail(Ui.UiLanguage.T("Nothing to work on."));

            var outcome = new WorkFeatureOutcome();
            foreach (object entity in entities)
            {
                var plane = entity as WorkPlane;
                if (plane != null)
                {
                    ApplyToPlane(plane, shrink, outcome);
                    continue;
                }

                var axis = entity as WorkAxis;
                if (axis != null)
                {
                    ApplyToAxis(axis, shrink, outcome);
                    continue;
                }

                outcome.Skipped++;
            }

            return OperationResult<WorkFeatureOutcome>.Success(outcome, outcome.Summarize());
        }

        private void ApplyToPlane(WorkPlane plane, bool shrink, WorkFeatureOutcome outcome)
        {
            try
            {
                if (!shrink) { plane.AutoResize = true; outcome.Changed++; return; }

                Point min, max;
                plane.GetSize(out min, out max);
                plane.AutoResize = false;
                Collapse(outcome, min, (a, b) => plane.SetSize(a, b));
            }
            catch (Exception error) { Record(outcome, plane.Name, error); }
        }

        private void ApplyToAxis(WorkAxis axis, bool shrink, WorkFeatureOutcome outcome)
        {
            try
            {
                if (!shrink) { axis.AutoResize = true; outcome.Changed++; return; }

                Point min, max;
                axis.GetSize(out min, out max);
                axis.AutoResize = false;
                Collapse(outcome, min, (a, b) => axis.SetSize(a, b));
            }
            catch (Exception error) { Record(outcome, axis.Name, error); }
        }

        /// <summary>
        /// Sets a work feature to its corner as zero size, falling back to a hair's
        /// width when Inventor says no.
        /// </summary>
        private void Collapse(WorkFeatureOutcome outcome, Point at, Action<Point, Point> setSize)
        {
            TransientGeometry geometry = _application.TransientGeometry;
            Point min = geometry.CreatePoint(at.X, at.Y, at.Z);

            try
            {
                setSize(min, geometry.CreatePoint(at.X, at.Y, at.Z));
                outcome.Changed++;
                return;
            }
            catch (Exception) { }

            setSize(min, geometry.CreatePoint(at.X + HairWidth, at.Y + HairWidth, at.Z));
            outcome.Changed++;
            outcome.Approximated++;
        }

        private static void Record(WorkFeatureOutcome outcome, string name, Exception error)
        {
            if (outcome.Problem != null) return;
            outcome.Problem = (name ?? "a work feature") + ": " + error.Message;
        }

        /// <summary>
        /// Every work plane and work axis in the active part or assembly, excluding the
        /// coordinate-system triad.
        /// </summary>
        public OperationResult<IReadOnlyList<object>> AllInActiveDocument()
        {
            try
            {
                Document document = _application.ActiveDocument;
                if (document == null)
                    return OperationResult<IReadOnlyList<object>>.Fail(Ui.UiLanguage.T("No active document."));

                var found = new List<object>();

                var part = document as PartDocument;
                if (part != null)
                {
                    Collect(part.ComponentDefinition.WorkPlanes, part.ComponentDefinition.WorkAxes, found);
                    return OperationResult<IReadOnlyList<object>>.Success(found, "");
                }

                var assembly = document as AssemblyDocument;
                if (assembly != null)
                {
                    Collect(assembly.ComponentDefinition.WorkPlanes, assembly.ComponentDefinition.WorkAxes, found);
                    return OperationResult<IReadOnlyList<object>>.Success(found, "");
                }

                return OperationResult<IReadOnlyList<object>>.Fail(Ui.UiLanguage.T("Open a part or an assembly."));
            }
            catch (Exception error) { return OperationResult<IReadOnlyList<object>>.FromError(error); }
        }

        private static void Collect(WorkPlanes planes, WorkAxes axes, List<object> into)
        {
            foreach (WorkPlane plane in planes)
                if (!plane.IsCoordinateSystemElement) into.Add(plane);
            foreach (WorkAxis axis in axes)
                if (!axis.IsCoordinateSystemElement) into.Add(axis);
        }
    }
}

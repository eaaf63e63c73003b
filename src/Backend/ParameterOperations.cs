/*
 * Reads and edits the parameters of a part or assembly document, and returns every outcome as an
 * OperationResult instead of letting an Inventor exception escape. All lists the full parameter
 * table through LinkedParameterOperations.Describe. Get, SetExpression and AddOrUpdate all go
 * through Resolve, which picks the user-parameter collection from the part or assembly definition
 * and fails for null or any other document type. DeleteReferenceParameters first breaks a part's
 * derived links and then deletes reference parameters, reporting how many went.
 */
using Inventor;
using BrareTro.Ui;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrareTro.Backend
{
    /// <summary>Editable summary of a parameter for the UI.</summary>
    public sealed class ParameterInfo
    {
        public string Name { get; set; }
        public string Expression { get; set; }
        public string Units { get; set; }
        public double Value { get; set; }
        public ParameterKind Kind { get; set; }

        /// <summary>
        /// Gives one line per parameter, e.g. "Length = 20 mm" for a parameter named Length with
        /// that expression.
        /// </summary>
        public override string ToString()
        {
            return Name + " = " + Expression;
        }
    }

    /// <summary>Inventor parameter work, with no dialogs.</summary>
    public sealed class ParameterOperations
    {
        private readonly Application _application;

        public ParameterOperations(Application application)
        {
            // A null application is rejected here so no later call has to check it.
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        public OperationResult<IReadOnlyList<ParameterInfo>> All(Document document)
        {
            Parameters parameters;
            try
            {
                var part = document as PartDocument;
                var assembly = document as AssemblyDocument;
                // A null document fails both casts and falls through to the "No document."
                // message; any other document type gets the parts-and-assemblies message.
                if (part != null) parameters = part.ComponentDefinition.Parameters;
                else if (assembly != null) parameters = assembly.ComponentDefinition.Parameters;
                else return OperationResult<IReadOnlyList<ParameterInfo>>.Fail(document == null ? UiLanguage.T("No document.") : UiLanguage.T("Parameters are only available on parts and assemblies."));
            }
            catch (Exception exc) { return OperationResult<IReadOnlyList<ParameterInfo>>.FromError(exc); }

            try
            {
                var collected = new List<ParameterInfo>();
                foreach (Parameter parameter in parameters)
                {
                    // A parameter that Describe returns null for is left out of the list rather
                    // than failing the whole read.
                    ParameterInfo info = LinkedParameterOperations.Describe(parameter);
                    if (info != null) collected.Add(info);
                }
                // OrderBy is a stable sort, so parameters of the same Kind keep the order Inventor
                // enumerated them in.
                return OperationResult<IReadOnlyList<ParameterInfo>>.Success(
                    collected.OrderBy(i => i.Kind).ToList());
            }
            catch (Exception exc) { return OperationResult<IReadOnlyList<ParameterInfo>>.FromError(exc); }
        }

        public OperationResult<ParameterInfo> Get(Document document, string name)
        {
            OperationResult<UserParameters> resolved = Resolve(document);
            if (resolved.Failed) return OperationResult<ParameterInfo>.Fail(resolved.Message);
            // Any exception from the lookup or from ReadOne, an unknown name included, is reported
            // as "Parameter not found" rather than with Inventor's own message.
            try { return OperationResult<ParameterInfo>.Success(ReadOne(resolved.Value[name])); }
            catch (Exception) { return OperationResult<ParameterInfo>.Fail(UiLanguage.F("Parameter not found: {0}", name)); }
        }

        public OperationResult SetExpression(Document document, string name, string expression)
        {
            OperationResult<UserParameters> resolved = Resolve(document);
            if (resolved.Failed) return OperationResult.Fail(resolved.Message);
            // Only user parameters can be changed here; an unknown name or an expression Inventor
            // rejects comes back as a failed result carrying the exception message.
            try { resolved.Value[name].Expression = expression; return OperationResult.Success(); }
            catch (Exception exc) { return OperationResult.FromError(exc); }
        }

        /// <summary>
        /// Adds a user parameter, or rewrites its expression when it already exists.
        /// </summary>
        public OperationResult AddOrUpdate(Document document, string name, string expression)
        {
            OperationResult<UserParameters> resolved = Resolve(document);
            if (resolved.Failed) return OperationResult.Fail(resolved.Message);
            try
            {
                UserParameters parameters = resolved.Value;
                // The existence check ignores case, so asking for "length" when "Length" exists
                // rewrites that parameter instead of adding a second one.
                if (parameters.Cast<UserParameter>().Any(
                    p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    parameters[name].Expression = expression;
                }
                else
                {
                    // A new parameter is created with the document's default display length units
                    // as its unit type.
                    parameters.AddByExpression(name, expression, UnitsTypeEnum.kDefaultDisplayLengthUnits);
                }
                return OperationResult.Success();
            }
            catch (Exception exc) { return OperationResult.FromError(exc); }
        }

        /// <summary>
        /// Deletes every reference parameter in a part or assembly, after breaking
        /// the links of a part's derived components.
        /// Returns the number removed.
        /// </summary>
        public OperationResult<int> DeleteReferenceParameters(Document document)
        {
            // A null document fails here, before any cast, with its own message.
            if (document == null) return OperationResult<int>.Fail(UiLanguage.T("No document."));
            Parameters parameters;
            try
            {
                var part = document as PartDocument;
                var assembly = document as AssemblyDocument;
                if (part != null) parameters = part.ComponentDefinition.Parameters;
                else if (assembly != null) parameters = assembly.ComponentDefinition.Parameters;
                else return OperationResult<int>.Fail(UiLanguage.T("Only parts and assemblies have parameters."));
            }
            catch (Exception exc) { return OperationResult<int>.FromError(exc); }

            try
            {
                // Break links to other documents first, or Inventor refuses to delete a
                // reference parameter that is driven by a derived part.
                int broken = BreakDerivedLinks(document as PartDocument);

                // Count is read once, and deletion runs from the last index down to 1, so removing
                // one parameter never shifts the indices still to be visited. With 3 parameters
                // the loop tries 3, 2 and then 1; one that refuses stays and the loop carries on.
                ReferenceParameters reference = parameters.ReferenceParameters;
                int removed = 0;
                for (int i = reference.Count; i >= 1; i--)
                {
                    try { reference[i].Delete(); removed++; }
                    catch (Exception) { /* one that refuses stays; the others still go */ }
                }

                // The note is filled only when links were broken, so a plain deletion succeeds
                // with an empty message.
                string note = broken > 0
                    ? UiLanguage.F("{0} link(s) to another file broken.", broken)
                    : String.Empty;
                // removed can be lower than the starting count when some parameters refused to go;
                // this still counts as success.
                return OperationResult<int>.Success(removed, note);
            }
            catch (Exception exc) { return OperationResult<int>.FromError(exc); }
        }

        /// <summary>
        /// Breaks the file link of every linked derived part and derived assembly
        /// component in a part, and returns how many were broken.
        /// </summary>
        private static int BreakDerivedLinks(PartDocument part)
        {
            // An assembly arrives here as null from the cast in the caller, so no links are broken
            // for assemblies.
            if (part == null) return 0;
            int broken = 0;
            ReferenceComponents refs = part.ComponentDefinition.ReferenceComponents;
            // Components that are no longer linked to a file are skipped, so they are not counted
            // again on a second run.
            foreach (DerivedPartComponent derived in refs.DerivedPartComponents)
            {
                try
                {
                    if (!derived.LinkedToFile) continue;
                    derived.BreakLinkToFile();
                    broken++;
                }
                catch (Exception) { /* one that refuses must not stop the rest */ }
            }
            // Derived assembly components sit in their own collection, so they get a second loop
            // with the same skip-and-count rules.
            foreach (DerivedAssemblyComponent derived in refs.DerivedAssemblyComponents)
            {
                try
                {
                    if (!derived.LinkedToFile) continue;
                    derived.BreakLinkToFile();
                    broken++;
                }
                catch (Exception) { }
            }
            return broken;
        }

        /// <summary>
        /// Each property is read in its own try, so one unreadable field falls back to an empty
        /// string or 0 without losing the name or the rest; Kind is always User.
        /// </summary>
        private static ParameterInfo ReadOne(UserParameter parameter)
        {
            var info = new ParameterInfo { Name = parameter.Name, Kind = ParameterKind.User };
            try { info.Expression = parameter.Expression; } catch (Exception) { info.Expression = String.Empty; }
            try { info.Units = parameter.Units; } catch (Exception) { info.Units = String.Empty; }
            // The value is converted with the invariant culture, so the result does not depend on
            // the machine's decimal separator.
            try { info.Value = Convert.ToDouble(parameter.Value, CultureInfo.InvariantCulture); } catch (Exception) { info.Value = 0; }
            return info;
        }

        /// <summary>
        /// Only the user-parameter collection is returned, so Get, SetExpression and AddOrUpdate
        /// never touch model or reference parameters.
        /// </summary>
        private OperationResult<UserParameters> Resolve(Document document)
        {
            if (document == null) return OperationResult<UserParameters>.Fail(UiLanguage.T("No document."));
            try
            {
                var part = document as PartDocument;
                if (part != null) return OperationResult<UserParameters>.Success(part.ComponentDefinition.Parameters.UserParameters);
                var assembly = document as AssemblyDocument;
                if (assembly != null) return OperationResult<UserParameters>.Success(assembly.ComponentDefinition.Parameters.UserParameters);
                return OperationResult<UserParameters>.Fail(UiLanguage.T("Parameters are only available on parts and assemblies."));
            }
            catch (Exception exc) { return OperationResult<UserParameters>.FromError(exc); }
        }
    }
}

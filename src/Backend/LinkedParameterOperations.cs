using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareTro.Ui;
using Inv = Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    /// LINKED PARAMETERS: feed an existing part's parameters into the open
    /// part or assembly.
    ///
    /// Part targets use Inventor's derived part component: the included
    /// parameters FOLLOW the reference file and update with it. Assembly
    /// targets get reference parameters carrying the source's expression or
    /// current value, which do not follow the file afterwards.
    ///
    /// The reference is opened invisibly when it is not already open, kept
    /// for the following calls, and closed again on release only if it was
    /// opened here.
    /// </summary>
    public sealed class LinkedParameterOperations : IDisposable
    {
        private readonly Inv.Application _application;
        private Inv.PartDocument _reference;
        private string _referencePath;
        private bool _weOpenedReference;
        private bool _disposed;

        public LinkedParameterOperations(Inv.Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        /// <summary>
        /// Every parameter of the reference part, as values the panel can
        /// select to link, sorted by kind. The file is opened quietly if it is
        /// not already open, and reused for the following LinkSelected call.
        /// </summary>
        public OperationResult<IReadOnlyList<ParameterInfo>> ReadSource(string referencePath)
        {
            var resolved = OpenReference(referencePath);
            if (resolved.Failed)
                return OperationResult<IReadOnlyList<ParameterInfo>>.Fail(resolved.Message);

            try
            {
                var result = new List<ParameterInfo>();
                foreach (Inv.Parameter parameter in resolved.Value.ComponentDefinition.Parameters)
                {
                    var info = Describe(parameter);
                    if (info != null)
                        result.Add(info);
                }
                // OrderBy is a stable sort, so parameters of the same kind keep the reference's
                // own order.
                return OperationResult<IReadOnlyList<ParameterInfo>>.Success(
                    result.OrderBy(i => i.Kind).ToList(), "");
            }
            catch (Exception ex)
            {
                return OperationResult<IReadOnlyList<ParameterInfo>>.FromError(ex);
            }
        }

        /// <summary>
        /// Reads one parameter's name, kind, expression, units and value.
        /// Returns null when the parameter has no readable name; any other
        /// property that cannot be read is simply left empty.
        /// </summary>
        internal static ParameterInfo Describe(Inv.Parameter parameter)
        {
            var info = new ParameterInfo();
            // A parameter whose name cannot be read is dropped from the list entirely.
            try { info.Name = parameter.Name; }
            catch (Exception) { return null; }
            if (string.IsNullOrWhiteSpace(info.Name))
                return null;

            try { info.Kind = Classify(parameter.ParameterType); }
            catch (Exception) { info.Kind = ParameterKind.Other; }

            try { info.Expression = parameter.Expression; }
            catch (Exception) { /* dimension types with no expression */ }

            try { info.Units = parameter.Units; }
            catch (Exception) { /* text/boolean have no units */ }

            try { info.Value = Convert.ToDouble(parameter.Value); }
            catch (Exception) { /* not a scalar: nothing to show, still linkable */ }

            return info;
        }

        private static ParameterKind Classify(Inv.ParameterTypeEnum type)
        {
            switch (type)
            {
                case Inv.ParameterTypeEnum.kUserParameter:
                    return ParameterKind.User;
                case Inv.ParameterTypeEnum.kModelParameter:
                    return ParameterKind.Model;
                case Inv.ParameterTypeEnum.kReferenceParameter:
                    return ParameterKind.Reference;
                default:
                    return ParameterKind.Other;
            }
        }

        /// <summary>
        /// Links the chosen parameters. A part target derives them from the
        /// reference file; an assembly target gets reference parameters with
        /// the source's expression or value. Names already present in the
        /// target are skipped.
        /// </summary>
        /// <returns>
        /// How many parameters ended up linked, with a status message that
        /// explains the kind of link and any skipped parameters.
        /// </returns>
        public OperationResult<int> LinkSelected(
            Inv.Document target, string referencePath, IEnumerable<string> parameterNames)
        {
            if (target == null)
                return OperationResult<int>.Fail(UiLanguage.T("No active document."));
            // A null selection is treated as an empty one. It succeeds with 0 before the reference
            // is opened or the target is checked.
            if (parameterNames == null)
                return OperationResult<int>.Success(0, "");

            var resolved = OpenReference(referencePath);
            if (resolved.Failed)
                return OperationResult<int>.Fail(resolved.Message);

            var targetParameters = ResolveParameters(target);
            if (targetParameters == null)
                return OperationResult<int>.Fail(
                    UiLanguage.T("Only parts and assemblies can receive parameters."));

            // Matching is case-insensitive, and names that differ only in case collapse into one
            // entry.
            var wanted = new HashSet<string>(parameterNames, StringComparer.OrdinalIgnoreCase);

            // Part targets take the derived-component path and return from there. The loop below
            // runs for assemblies only.
            var liveTarget = target as Inv.PartDocument;
            if (liveTarget != null)
                return LinkLive(liveTarget, targetParameters, referencePath, wanted);

            var linked = 0;
            var skipped = 0;
            try
            {
                Inv.UnitsOfMeasure referenceUnits = null;
                // These are the reference document's units, used only to format the value fallback
                // in AddReference. Null disables that fallback for every parameter.
                try { referenceUnits = ((Inv.Document)resolved.Value).UnitsOfMeasure; }
                catch (Exception) { /* no formatted-value fallback */ }

                foreach (Inv.Parameter source in resolved.Value.ComponentDefinition.Parameters)
                {
                    string name;
                    try { name = source.Name; }
                    catch (Exception) { continue; }
                    if (!wanted.Contains(name))
                        continue;

                    // The existence check is also case-insensitive, so a source "Length" is
                    // skipped when the target has "length".
                    if (ParameterExists(targetParameters, name))
                        skipped++;                  // already present: nothing to do
                    else if (AddReference(targetParameters, source, name, referenceUnits))
                        linked++;
                    else
                        skipped++;                  // the value would not transfer
                }

                // The caveat is returned even when nothing was linked, because it explains that
                // assembly links do not follow the file.
                var caveat = UiLanguage.T(
                    "An assembly cannot follow another file's parameters: it keeps the values of now.");
                if (skipped > 0)
                    caveat += " " + UiLanguage.F(
                        "{0} skipped (already present, or the value would not transfer).", skipped);

                return OperationResult<int>.Success(linked, caveat);
            }
            catch (Exception ex)
            {
                return OperationResult<int>.FromError(ex);
            }
        }

        /// <summary>
        /// Part target: each wanted parameter is included through Inventor's
        /// own DerivedPartComponent/DerivedPartDefinition, which is what makes
        /// a value FOLLOW the reference file. An existing derived component of
        /// the same file is extended; otherwise a new one is created with
        /// everything else excluded. Names the part already has are skipped.
        /// </summary>
        private static OperationResult<int> LinkLive(
            Inv.PartDocument part,
            Inv.Parameters targetParameters,
            string referencePath,
            HashSet<string> wanted)
        {
            try
            {
                var components = part.ComponentDefinition.ReferenceComponents.DerivedPartComponents;
                var existing = FindDerived(components, referencePath);
                var definition = existing != null
                                 ? existing.Definition
                                 : (Inv.DerivedPartDefinition)components.CreateDefinition(referencePath);
                // Only a freshly created definition is cleared. An existing component keeps the
                // parameters it already includes, so linking more never drops earlier links.
                if (existing == null)
                    definition.ExcludeAll();

                int linked = 0;
                int skipped = 0;
                foreach (Inv.DerivedPartEntity entity in definition.Parameters)
                {
                    string name;
                    try { name = ((Inv.Parameter)entity.ReferencedEntity).Name; }
                    catch (Exception) { continue; }

                    // Entities already included are passed over and counted neither as linked nor
                    // as skipped, so repeating a link reports 0.
                    if (!wanted.Contains(name) || entity.IncludeEntity)
                        continue;
                    // A name the part already has, whether local or added by an earlier
                    // assembly-style link, wins over the derived one.
                    if (ParameterExists(targetParameters, name))
                    {
                        skipped++;                  // local parameter or plain link wins
                        continue;
                    }
                    entity.IncludeEntity = true;
                    linked++;
                }

                // With nothing newly included, a new definition is dropped rather than added as an
                // empty derived component, and an existing one is left untouched.
                if (linked > 0)
                {
                    if (existing != null)
                        existing.Definition = definition;   // re-evaluate against the file
                    else
                        components.Add(definition);
                }

                var caveat = UiLanguage.T(
                    "They follow the reference file: save a change there, and this part takes it on its next update.");
                if (skipped > 0)
                    caveat += " " + UiLanguage.F("{0} skipped (already present).", skipped);

                return OperationResult<int>.Success(linked, caveat);
            }
            catch (Exception ex)
            {
                return OperationResult<int>.FromError(ex);
            }
        }

        /// <summary>
        /// The derived component already referencing this exact file, if any.
        /// </summary>
        private static Inv.DerivedPartComponent FindDerived(
            Inv.DerivedPartComponents components, string path)
        {
            var normalised = Normalise(path);
            foreach (Inv.DerivedPartComponent component in components)
            {
                try
                {
                    // Both sides go through Normalise so that relative paths or differently formed
                    // paths to the same file still match.
                    if (string.Equals(
                            Normalise(component.ReferencedDocumentDescriptor.FullDocumentName),
                            normalised, StringComparison.OrdinalIgnoreCase))
                        return component;
                }
                catch (Exception) { /* unreadable descriptor: not a match */ }
            }
            return null;
        }

        private static string Normalise(string path)
        {
            // FileInfo throws on malformed paths. The raw string is then returned and compared as
            // it stands.
            try { return new FileInfo(path).FullName; }
            catch (Exception) { return path; }
        }

        /// <summary>
        /// The new parameter takes the source's own units and expression. When
        /// that expression cannot be added, the source's value, formatted in
        /// its units, is used instead: it carries the value and the units but
        /// drops the formula.
        /// </summary>
        private static bool AddReference(
            Inv.Parameters targetParameters,
            Inv.Parameter source,
            string name,
            Inv.UnitsOfMeasure units)
        {
            object sourceUnits = null;
            try { sourceUnits = source.Units; }
            catch (Exception) { /* text/boolean have no units */ }

            string expression = null;
            try { expression = source.Expression; }
            catch (Exception) { /* dimension types with no expression */ }

            // The expression is tried first so the formula survives. The formatted value below is
            // only a fallback and loses it.
            if (!string.IsNullOrWhiteSpace(expression)
                && TryAdd(targetParameters, expression, sourceUnits, name))
                return true;

            // Without the reference's units of measure or the source's units, no fallback string
            // can be built. A parameter whose expression failed is then reported as skipped.
            if (units == null || sourceUnits == null)
                return false;

            string formatted;
            try
            {
                // The raw Value is handed to the formatter together with the source's own units,
                // with no conversion here.
                formatted = units.GetPreciseStringFromValue(Convert.ToDouble(source.Value), sourceUnits);
            }
            catch (Exception)
            {
                return false;
            }
            // An empty formatted string counts as a failed transfer rather than being added.
            return !string.IsNullOrWhiteSpace(formatted)
                   && TryAdd(targetParameters, formatted, sourceUnits, name);
        }

        private static bool TryAdd(Inv.Parameters targetParameters, string expression, object units, string name)
        {
            try
            {
                targetParameters.ReferenceParameters.AddByExpression(expression, units, name);
                return true;
            }
            catch (Exception)
            {
                // Any refusal from AddByExpression, such as a clashing name or an unparsable
                // expression, becomes false. The caller counts it as skipped.
                return false;
            }
        }

        public OperationResult<Inv.Document> ActiveDocument()
        {
            try
            {
                var doc = _application.ActiveDocument;
                return doc == null
                    ? OperationResult<Inv.Document>.Fail(UiLanguage.T("No active document."))
                    : OperationResult<Inv.Document>.Success(doc, "");
            }
            catch (Exception ex)
            {
                return OperationResult<Inv.Document>.FromError(ex);
            }
        }

        // -------------------------------------------------------------- internals

        private OperationResult<Inv.PartDocument> OpenReference(string referencePath)
        {
            if (string.IsNullOrWhiteSpace(referencePath))
                return OperationResult<Inv.PartDocument>.Fail(UiLanguage.T("No reference file."));
            if (!File.Exists(referencePath))
                return OperationResult<Inv.PartDocument>.Fail(
                    UiLanguage.F("Reference file not found: {0}", referencePath));

            // The cache is keyed on the path string as given, compared case-insensitively but not
            // normalised. A different spelling of the same file releases and re-resolves the
            // reference.
            if (_reference != null
                && string.Equals(_referencePath, referencePath, StringComparison.OrdinalIgnoreCase))
                return OperationResult<Inv.PartDocument>.Success(_reference, "");

            // At most one reference is held at a time. The previous one is released before another
            // is found or opened.
            ReleaseReference();

            // A document the user already has open for this file is used in
            // place and never closed by this class.
            var alreadyOpen = FindUserOpen(referencePath);
            if (alreadyOpen != null)
            {
                // A document the user has open is borrowed, and _weOpenedReference stays false so
                // it is never closed.
                _reference = alreadyOpen;
                _referencePath = referencePath;
                _weOpenedReference = false;
                return OperationResult<Inv.PartDocument>.Success(alreadyOpen, "");
            }

            try
            {
                // Opening with false keeps the document invisible. A file that opens as something
                // other than a part fails the cast and reaches the catch below.
                var doc = (Inv.PartDocument)_application.Documents.Open(referencePath, false);
                _reference = doc;
                _referencePath = referencePath;
                // Records ownership so that ReleaseReference closes only documents opened here.
                _weOpenedReference = true;
                return OperationResult<Inv.PartDocument>.Success(doc, "");
            }
            catch (Exception ex)
            {
                return OperationResult<Inv.PartDocument>.Fail(
                    UiLanguage.F("Could not open reference (is it a part file?): {0}", ex.Message));
            }
        }

        /// <summary>
        /// The file, when Inventor already has it open as a part document.
        /// </summary>
        private Inv.PartDocument FindUserOpen(string path)
        {
            try
            {
                foreach (Inv.Document candidate in _application.Documents)
                {
                    // Only part documents qualify, so an open assembly at the same path never
                    // matches and the file is opened here instead.
                    if (candidate.DocumentType == Inv.DocumentTypeEnum.kPartDocumentObject
                        && string.Equals(Normalise(candidate.FullFileName), Normalise(path), StringComparison.OrdinalIgnoreCase))
                        return (Inv.PartDocument)candidate;
                }
            }
            catch (Exception)
            {
                // Document enumeration failed: fall through to open it ourselves.
            }
            return null;
        }

        /// <summary>
        /// Forgets the held reference, closing it only if it was opened here.
        /// </summary>
        private void ReleaseReference()
        {
            if (_reference != null && _weOpenedReference)
            {
                // The argument skips saving, so nothing done to the reference here is written back
                // to its file.
                try { _reference.Close(true); }
                catch (Exception) { }
            }
            _reference = null;
            _referencePath = null;
            _weOpenedReference = false;
        }

        private static Inv.Parameters ResolveParameters(Inv.Document document)
        {
            if (document is Inv.PartDocument part)
                return part.ComponentDefinition.Parameters;
            if (document is Inv.AssemblyDocument assembly)
                return assembly.ComponentDefinition.Parameters;
            return null;
        }

        private static bool ParameterExists(Inv.Parameters parameters, string name)
        {
            try
            {
                // Every parameter in the collection is compared, including reference parameters
                // added by earlier links.
                foreach (Inv.Parameter parameter in parameters)
                    if (string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase))
                        return true;
            }
            catch (Exception)
            {
                // An enumeration failure leaves nothing to compare against:
                // the name is treated as not present.
            }
            return false;
        }

        public void Dispose()
        {
            // Repeated Dispose calls are harmless, and the reference is released only once.
            if (_disposed) return;
            _disposed = true;
            ReleaseReference();
        }
    }
}

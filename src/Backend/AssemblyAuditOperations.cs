/*
 * Runs read-only audits over the active Inventor assembly and returns each one as an
 * OperationResult that wraps an AuditResult of findings and offending occurrences. Most per-part
 * checks pass a callback to Audit, which walks every leaf occurrence, skips suppressed ones and
 * reports progress. The interference, duplicate-geometry, drawing and outside-project checks drive
 * their own loops over occurrences, referenced documents or files. Every finding goes through Add,
 * AddFile or a direct Findings.Add followed by Offend, which keeps Offenders free of repeats by
 * tree path. Inventor hands back lengths in centimetres, and the helpers convert them to mm, cm³
 * or mm³ only when formatting text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Ui;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// Whole-assembly checks beyond Inventor's own list. Every check only reads the
    /// assembly and reports what it finds.
    /// </summary>
    public sealed class AssemblyAuditOperations
    {
        /// <summary>
        /// Compared against differences of values read in Inventor's internal centimetres, so 0.001
        /// is 0.01 mm. For example, a part 0.2 cm thick whose flat pattern measures 0.2008 cm
        /// passes.
        /// </summary>
        private const double ThicknessTolerance = 0.001;
        /// <summary>
        /// Passed as the precision argument to every body's Volume read, in both Fingerprint and
        /// SolidVolume, so the two measure volume the same way.
        /// </summary>
        private const double VolumePrecisionPercent = 0.1;

        private readonly Inventor.Application _application;
        /// <summary>
        /// Never null after construction, because a missing sink is replaced by
        /// NoProgress.Instance; every audit can call Report and read Cancelled without checking
        /// first.
        /// </summary>
        private readonly IProgressSink _progress;

        /// <summary>
        /// Overload for callers with no progress display; it chains to the main constructor, which
        /// puts the no-op sink in place.
        /// </summary>
        public AssemblyAuditOperations(Inventor.Application application)
            : this(application, null)
        {
        }

        public AssemblyAuditOperations(Inventor.Application application, IProgressSink progress)
        {
            // Every audit reaches Inventor through _application, so a null is refused here instead
            // of surfacing later inside each audit's try blocks.
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
            _progress = progress ?? NoProgress.Instance;
        }

        /// <summary>
        /// Parts still free to move — the usual reason a drawing of the assembly comes out
        /// somewhere else entirely.
        /// </summary>
        public OperationResult<AuditResult> FindUnconstrained()
        {
            // Grounded parts are skipped outright. For the rest, GetDegreesOfFreedom fills in the
            // counts of free translations and rotations.
            return Audit(UiLanguage.T("Not fully constrained"), delegate(ComponentOccurrence occurrence, AuditResult result)
            {
                if (occurrence.Grounded) return;

                int freeTranslation;
                int freeRotation;
                ObjectsEnumerator degrees;
                ObjectsEnumerator rotations;
                Point centre;
                occurrence.GetDegreesOfFreedom(out freeTranslation, out degrees, out freeRotation, out rotations, out centre);
                // Only a part free in at least one way is reported, with detail such as "2
                // translations, 1 rotation".
                if (freeTranslation == 0 && freeRotation == 0) return;

                Add(result, occurrence, UiLanguage.T("Can still move"),
                    Free(freeTranslation, "translation") + ", " + Free(freeRotation, "rotation"));
            });
        }

        /// <summary>
        /// Pluralises by count alone: 1 gives "1 rotation", while 0 or 3 give "0 rotations" and "3
        /// rotations".
        /// </summary>
        private static string Free(int count, string kind)
        {
            return count + " " + kind + (count == 1 ? "" : "s");
        }

        /// <summary>
        /// Every pair of visible, unsuppressed parts that overlap, as Inventor's interference
        /// analysis reports them, with the overlapping volume.
        /// </summary>
        public OperationResult<AuditResult> FindInterference()
        {
            try
            {
                AssemblyDocument assembly = ActiveAssembly();
                if (assembly == null) return OperationResult<AuditResult>.Fail(UiLanguage.T("Open an assembly first."));

                AuditResult result = new AuditResult(UiLanguage.T("Interference"));
                // AnalyzeInterference takes a transient ObjectCollection. Only leaf occurrences
                // that are both unsuppressed and visible go into it, and each one added counts as
                // examined.
                ObjectCollection collected = _application.TransientObjects.CreateObjectCollection();
                foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences.AllLeafOccurrences)
                {
                    // An occurrence whose Suppressed or Visible state cannot be read is left out
                    // of the analysis; the check does not stop for it.
                    try
                    {
                        if (occurrence.Suppressed || !occurrence.Visible) continue;
                        collected.Add(occurrence);
                        result.Examined++;
                    }
                    catch (Exception)
                    {
                    }
                }

                // With zero or one component no pair can exist, so this is returned as a failure,
                // not as an empty success.
                if (collected.Count < 2)
                    return OperationResult<AuditResult>.Fail(UiLanguage.T("Fewer than two visible components — nothing can interfere."));

                // One call analyses every pair in the collection. Its results are indexed from 1,
                // which is why the loop below runs from 1 to Count.
                InterferenceResults overlaps = assembly.ComponentDefinition.AnalyzeInterference(collected);
                for (int i = 1; i <= overlaps.Count; i++)
                {
                    // Cancelling stops reading further overlaps; the overlaps already recorded are
                    // still returned as a success.
                    if (_progress.Cancelled) break;
                    _progress.Report(i, overlaps.Count, UiLanguage.F("overlap {0}", i));

                    InterferenceResult overlap = overlaps[i];
                    string one = SafeName(overlap.OccurrenceOne);
                    string two = SafeName(overlap.OccurrenceTwo);
                    // Each overlap gives one finding, listed under the first occurrence and naming
                    // the second. The volume arrives in cm³ and is shown in mm³, so 0.0042 becomes
                    // "4.2 mm³".
                    result.Findings.Add(new AuditFinding
                    {
                        Component = one,
                        File = FileOf(overlap.OccurrenceOne),
                        Issue = UiLanguage.F("Overlaps {0}", two),
                        Detail = UiLanguage.F("{0} mm³", Mm3(overlap.Volume)),
                        Occurrence = overlap.OccurrenceOne
                    });
                    // Both occurrences become offenders, so selecting them shows the whole clash
                    // even though the finding is listed only once.
                    Offend(result, overlap.OccurrenceOne);
                    Offend(result, overlap.OccurrenceTwo);
                }

                return OperationResult<AuditResult>.Success(result, result.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<AuditResult>.FromError(ex);
            }
        }

        /// <summary>
        /// Occurrences that are the same part drawn from more than one file —
        /// usually one copied into the project instead of being reused.
        /// </summary>
        public OperationResult<AuditResult> FindDuplicateGeometry()
        {
            try
            {
                AssemblyDocument assembly = ActiveAssembly();
                if (assembly == null) return OperationResult<AuditResult>.Fail(UiLanguage.T("Open an assembly first."));

                AuditResult result = new AuditResult(UiLanguage.T("Same part, different file"));
                // The outer key is the geometric fingerprint, compared exactly. The inner key is
                // the referenced file's full path, compared without regard to case, so each
                // fingerprint collects the distinct files that share it.
                Dictionary<string, Dictionary<string, ComponentOccurrence>> groups =
                    new Dictionary<string, Dictionary<string, ComponentOccurrence>>(StringComparer.Ordinal);

                // One entry per file, so that a part placed ten times is listed once.
                _progress.Report(0, 0, UiLanguage.T("Comparing part geometry..."));
                foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences.AllLeafOccurrences)
                {
                    if (_progress.Cancelled) break;
                    try
                    {
                        // Skips suppressed parts, parts without a fingerprint (no bodies or no
                        // range box) and parts whose file path cannot be read. Examined counts
                        // every fingerprinted occurrence, so repeated placements of one file are
                        // each counted.
                        if (occurrence.Suppressed) continue;
                        string fingerprint = Fingerprint(occurrence);
                        if (fingerprint == null) continue;
                        result.Examined++;

                        string @file = FullFileOf(occurrence);
                        if (@file == null) continue;

                        Dictionary<string, ComponentOccurrence> copies;
                        if (!groups.TryGetValue(fingerprint, out copies))
                        {
                            copies = new Dictionary<string, ComponentOccurrence>(StringComparer.OrdinalIgnoreCase);
                            groups.Add(fingerprint, copies);
                        }
                        // Keeps the first occurrence seen for each file as the one its finding
                        // will point at and select.
                        if (!copies.ContainsKey(@file)) copies.Add(@file, occurrence);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Only fingerprints reached from two or more different files are reported. A part
                // placed many times from a single file forms a group of one and produces nothing.
                foreach (Dictionary<string, ComponentOccurrence> copies in groups.Values.Where(delegate(Dictionary<string, ComponentOccurrence> g) { return g.Count > 1; }))
                {
                    // File names are sorted once per group, and each file's finding lists the
                    // others. For A.ipt, B.ipt and C.ipt, the finding for B reads "Looks identical
                    // to A.ipt, C.ipt".
                    string[] names = copies.Keys.Select(Path.GetFileName).OrderBy(delegate(string n) { return n; }).ToArray();
                    foreach (KeyValuePair<string, ComponentOccurrence> entry in copies)
                    {
                        string others = string.Join(", ", names.Where(delegate(string n) { return !string.Equals(n, Path.GetFileName(entry.Key), StringComparison.OrdinalIgnoreCase); }));
                        result.Findings.Add(new AuditFinding
                        {
                            Component = SafeName(entry.Value),
                            File = Path.GetFileName(entry.Key),
                            Issue = UiLanguage.F("Looks identical to {0}", others),
                            Detail = UiLanguage.T("same volume, size, face and edge count"),
                            Occurrence = entry.Value
                        });
                        // Every file in a group becomes an offender; none of them is singled out
                        // as the original.
                        Offend(result, entry.Value);
                    }
                }

                return OperationResult<AuditResult>.Success(result, result.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<AuditResult>.FromError(ex);
            }
        }

        /// <summary>
        /// A geometric identity good enough to tell two copies of a file apart
        /// without opening them — and without caring what either is called.
        /// </summary>
        private static string Fingerprint(ComponentOccurrence occurrence)
        {
            // A part with no readable bodies, or an empty body list, has no fingerprint and is
            // left out of the comparison.
            SurfaceBodies bodies = BodiesOf(occurrence);
            if (bodies == null || bodies.Count == 0) return null;

            double volume = 0;
            int faces = 0;
            int edges = 0;
            // Volume, face count and edge count are summed over all bodies, so a multi-body part
            // is fingerprinted as a whole.
            for (int i = 1; i <= bodies.Count; i++)
            {
                SurfaceBody body = bodies[i];
                volume += body.Volume[VolumePrecisionPercent];
                faces += body.Faces.Count;
                edges += body.Edges.Count;
            }

            // The range box is taken from the definition, not the occurrence, so it is in the
            // part's own coordinates and does not change with where the part is placed.
            Box box = RangeBoxOf(occurrence);
            if (box == null) return null;
            double[] sides = new double[]
            {
                box.MaxPoint.X - box.MinPoint.X,
                box.MaxPoint.Y - box.MinPoint.Y,
                box.MaxPoint.Z - box.MinPoint.Z
            };
            // The same part may be modelled along different axes: compare by length, not by orientation.
            Array.Sort(sides);

            // Joined with "|" in invariant culture so the key reads the same under any regional
            // setting. For example, volume 12.345678, sides 5, 1 and 2, 6 faces and 12 edges give
            // "12.3457|1.0000|2.0000|5.0000|6|12".
            return string.Join("|", new string[]
            {
                Round(volume),
                Round(sides[0]),
                Round(sides[1]),
                Round(sides[2]),
                faces.ToString(CultureInfo.InvariantCulture),
                edges.ToString(CultureInfo.InvariantCulture)
            });
        }

        /// <summary>
        /// Formats to four decimals in centimetres. Values that differ only beyond the fourth place
        /// give the same text, but values on either side of a rounding step do not: 1.00004 gives
        /// "1.0000" and 1.00006 gives "1.0001".
        /// </summary>
        private static string Round(double value)
        {
            return value.ToString("F4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every sheet metal part, checked for internal disagreement: a thickness that
        /// differs from its style, more than one solid body, a missing flat pattern, or a
        /// flat pattern that is not as thick as the part.
        /// </summary>
        public OperationResult<AuditResult> CheckSheetMetal()
        {
            return Audit(UiLanguage.T("Sheet metal"), delegate(ComponentOccurrence occurrence, AuditResult result)
            {
                // Only sheet metal definitions are checked; every other occurrence returns without
                // a finding but still counts as examined in Audit.
                SheetMetalComponentDefinition sheet = occurrence.Definition as SheetMetalComponentDefinition;
                if (sheet == null) return;

                double thickness;
                try
                {
                    // ModelValue is the thickness in centimetres. If it cannot be read, nothing
                    // else can be compared, so the part is reported and the check ends for it.
                    thickness = sheet.Thickness.ModelValue;
                }
                catch (Exception)
                {
                    Add(result, occurrence, UiLanguage.T("Thickness unreadable"), UiLanguage.T("the part has no usable sheet thickness"));
                    return;
                }

                string styleName;
                double? fromStyle = StyleThickness(sheet, out styleName);
                // Compares only when the style's thickness was read and the part does not follow
                // the style. A failed read of that setting counts as following the style, so no
                // finding results. A part at 0.3 cm against a 0.2 cm style reads "part 3 mm, style
                // ... 2 mm".
                if (fromStyle.HasValue && !SafeUsesStyleThickness(sheet) && Math.Abs(fromStyle.Value - thickness) > ThicknessTolerance)
                {
                    Add(result, occurrence, UiLanguage.T("Thickness differs from its style"),
                        UiLanguage.F("part {0} mm, style \"{1}\" {2} mm; its bends follow the style", Mm(thickness), styleName, Mm(fromStyle.Value)));
                }

                // Only solid bodies are counted; if the bodies cannot be read the count is 0, so
                // no finding.
                int solids = SolidBodyCount(sheet);
                if (solids > 1)
                {
                    Add(result, occurrence, UiLanguage.T("More than one solid body"),
                        UiLanguage.F("{0} solid bodies; only the sheet metal one unfolds and is cut", solids));
                }

                // Without a flat pattern there is nothing to measure, so the flat-pattern
                // comparison is skipped once the missing pattern is reported.
                if (!sheet.HasFlatPattern)
                {
                    Add(result, occurrence, UiLanguage.T("No flat pattern"),
                        UiLanguage.F("thickness {0} mm; nesting will skip this part", Mm(thickness)));
                    return;
                }

                double? flat = FlatThickness(sheet);
                if (!flat.HasValue)
                {
                    Add(result, occurrence, UiLanguage.T("Flat pattern unmeasurable"), UiLanguage.F("thickness {0} mm", Mm(thickness)));
                    return;
                }

                // Within the tolerance the part agrees with itself; otherwise both thicknesses are
                // shown in mm.
                if (Math.Abs(flat.Value - thickness) <= ThicknessTolerance) return;

                Add(result, occurrence, UiLanguage.T("Thickness disagrees"),
                    UiLanguage.F("thickness {0} mm, flat pattern is {1} mm thick", Mm(thickness), Mm(flat.Value)));
            });
        }

        /// <summary>
        /// The thickness the part's active sheet metal style gives, evaluated in centimetres,
        /// together with the style's name.
        /// </summary>
        private static double? StyleThickness(SheetMetalComponentDefinition sheet, out string styleName)
        {
            // The name stays empty if the style cannot be read. The style's Thickness is an
            // expression string, so it is evaluated through the document's units into centimetres
            // to match ModelValue. Any failure returns null, which turns off the style comparison
            // in CheckSheetMetal.
            styleName = string.Empty;
            try
            {
                SheetMetalStyle style = sheet.ActiveSheetMetalStyle;
                styleName = style.Name;
                object centimetres = ((Document) sheet.Document).UnitsOfMeasure.GetValueFromExpression(style.Thickness, UnitsTypeEnum.kCentimeterLengthUnits);
                return Convert.ToDouble(centimetres, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Used only to flag parts with more than one solid body, so a failed read returns 0, which
        /// raises nothing.
        /// </summary>
        private static int SolidBodyCount(SheetMetalComponentDefinition sheet)
        {
            try
            {
                int count = 0;
                foreach (SurfaceBody body in sheet.SurfaceBodies)
                {
                    if (body.IsSolid) count++;
                }
                return count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// A failed read counts as following the style, which keeps CheckSheetMetal from reporting
        /// a style mismatch it cannot confirm.
        /// </summary>
        private static bool SafeUsesStyleThickness(SheetMetalComponentDefinition sheet)
        {
            try
            {
                return sheet.UseSheetMetalStyleThickness;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// How thick the flat pattern actually is: the shortest side of its range box,
        /// whichever way the pattern lies.
        /// </summary>
        private static double? FlatThickness(SheetMetalComponentDefinition sheet)
        {
            try
            {
                Box box = sheet.FlatPattern.RangeBox;
                double[] sides = new double[]
                {
                    box.MaxPoint.X - box.MinPoint.X,
                    box.MaxPoint.Y - box.MinPoint.Y,
                    box.MaxPoint.Z - box.MinPoint.Z
                };
                Array.Sort(sides);
                // The shortest side of a flat sheet's range box is its thickness. For example, a
                // box of 30 x 0.2 x 20 cm sorts to 0.2, 20, 30. A zero shortest side, or any
                // failed read, gives null, which is reported as unmeasurable.
                return sides[0] > 0 ? (double?) sides[0] : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parts whose <b>property</b> matches the given rule — equal to, containing,
        /// different from a value, or empty.
        /// </summary>
        public OperationResult<AuditResult> FindByProperty(string property, PropertyMatch how, string value)
        {
            // Validation runs before the assembly is touched, so these messages appear even when
            // no assembly is open.
            if (string.IsNullOrWhiteSpace(property))
                return OperationResult<AuditResult>.Fail(UiLanguage.T("Choose a property first."));
            // Every rule except "is empty" needs a value; an empty comparison value is refused
            // instead of being allowed to match everything.
            if (how != PropertyMatch.Empty && string.IsNullOrEmpty(value))
                return OperationResult<AuditResult>.Fail(UiLanguage.T("Type what to compare against, or switch the rule to \"is empty\"."));

            // The trimmed name is used both to look up the property and in the finding text.
            string wanted = property.Trim();
            return Audit(Describe(wanted, how, value), delegate(ComponentOccurrence occurrence, AuditResult result)
            {
                string actual = PropertyValue(occurrence, wanted);
                if (!Matches(actual, how, value)) return;

                // The issue shows the value actually found, such as "Material = Steel" or
                // "Material is empty", and the detail repeats the rule.
                Add(result, occurrence, wanted + (actual.Length == 0 ? " is empty" : " = " + actual), Describe(wanted, how, value));
            });
        }

        /// <summary>
        /// Builds the text that serves both as the audit title and as each finding's detail. Any
        /// rule value not listed falls to the equals form.
        /// </summary>
        public static string Describe(string property, PropertyMatch how, string value)
        {
            switch (how)
            {
                case PropertyMatch.Contains: return UiLanguage.F("{0} contains \"{1}\"", property, value);
                case PropertyMatch.NotEquals: return UiLanguage.F("{0} is not \"{1}\"", property, value);
                case PropertyMatch.Empty: return UiLanguage.F("{0} is empty", property);
                default: return property + " = \"" + value + "\"";
            }
        }

        /// <summary>
        /// All comparisons ignore case. NotEquals needs a non-empty actual value, so a blank
        /// property never counts as differing. For example, the rule "is not Steel" matches
        /// "Aluminium" but not "" or "STEEL".
        /// </summary>
        private static bool Matches(string actual, PropertyMatch how, string value)
        {
            switch (how)
            {
                case PropertyMatch.Empty:
                    return actual.Length == 0;
                case PropertyMatch.Contains:
                    return actual.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                case PropertyMatch.NotEquals:
                    return actual.Length > 0 && !string.Equals(actual, value, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.Equals(actual, value, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Reads from the referenced document, not the occurrence, so every placement of one file
        /// gives the same value. Names match without case, the first match wins and the value is
        /// trimmed. A missing document, a missing property, a null value or a failure all give "",
        /// which the Empty rule matches.
        /// </summary>
        private static string PropertyValue(ComponentOccurrence occurrence, string property)
        {
            try
            {
                DocumentDescriptor descriptor = occurrence.ReferencedDocumentDescriptor;
                if (descriptor == null) return string.Empty;
                Document document = descriptor.ReferencedDocument as Document;
                if (document == null) return string.Empty;

                foreach (Cad.DocumentPropertyInfo definition in Cad.DocumentProperties.Enumerate(document))
                {
                    if (string.Equals(definition.PropertyName, property, StringComparison.OrdinalIgnoreCase))
                        return (definition.CurrentValue ?? string.Empty).Trim();
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parts with no material at all, and ones still carrying the material a template
        /// ships with — the part that goes to the laser as whatever that placeholder's
        /// density happens to be.
        /// </summary>
        public OperationResult<AuditResult> CheckMaterials(string placeholders)
        {
            // Built once, before the walk, and shared by every callback.
            HashSet<string> notReallyChosen = Placeholders(placeholders);

            return Audit(UiLanguage.T("Material"), delegate(ComponentOccurrence occurrence, AuditResult result)
            {
                // Content Center, purchased, reference and phantom parts are not checked.
                string kind = NotMachined(occurrence);
                // These are the exact strings NotMachined returns. Parts it calls sheet metal,
                // unreadable or not a part fall through and are checked.
                if (kind == "Content Center" || kind == "purchased" || kind == "reference" || kind == "phantom") return;

                Material material = MaterialOf(occurrence);
                if (material == null)
                {
                    Add(result, occurrence, UiLanguage.T("No material"), UiLanguage.T("nothing is assigned to this part"));
                    return;
                }

                string name = SafeMaterialName(material);
                if (string.IsNullOrWhiteSpace(name))
                {
                    Add(result, occurrence, UiLanguage.T("No material"), UiLanguage.T("the material has no name"));
                    return;
                }

                // The set's comparer ignores case and both names are trimmed, so "  generic "
                // matches the default placeholder "Generic".
                bool unchosen = notReallyChosen.Contains(name.Trim());
                if (!unchosen)
                {
                    // The internal name is matched as well as the display name.
                    string internalName = SafeInternalName(material);
                    unchosen = notReallyChosen.Contains(internalName.Trim());
                }
                if (unchosen)
                {
                    Add(result, occurrence, UiLanguage.T("Material not chosen"), UiLanguage.F("still on \"{0}\" — the template's placeholder", name));
                    return;
                }

                // Only a material that has passed both name checks reaches the density check. A
                // density that cannot be read counts as 1, so it never triggers this finding.
                if (SafeDensity(material) <= 0)
                {
                    Add(result, occurrence, UiLanguage.T("Material has no density"), UiLanguage.F("\"{0}\" — every mass and BOM weight from this part is zero", name));
                }
            });
        }

        /// <summary>The typed comma-separated setting, as a case-insensitive set of names.</summary>
        private static HashSet<string> Placeholders(string setting)
        {
            // A blank setting falls back to "Generic, Default". Entries are trimmed and blanks
            // dropped, so " Steel, ,Generic " gives the set {Steel, Generic}.
            if (string.IsNullOrWhiteSpace(setting)) setting = "Generic, Default";
            return new HashSet<string>(setting.Split(',').Select(delegate(string n) { return n.Trim(); }).Where(delegate(string n) { return n.Length > 0; }), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tries sheet metal first, then other part definitions. Any other definition, or a failed
        /// read, gives null, which CheckMaterials reports as no material.
        /// </summary>
        private static Material MaterialOf(ComponentOccurrence occurrence)
        {
            try
            {
                ComponentDefinition definition = occurrence.Definition;
                SheetMetalComponentDefinition sheet = definition as SheetMetalComponentDefinition;
                if (sheet != null) return sheet.Material;
                PartComponentDefinition part = definition as PartComponentDefinition;
                if (part != null) return part.Material;
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A name that cannot be read becomes "", which CheckMaterials reports as a material with
        /// no name.
        /// </summary>
        private static string SafeMaterialName(Material material)
        {
            try { return material.Name ?? string.Empty; } catch (Exception) { return string.Empty; }
        }

        /// <summary>
        /// Gives "" when unreadable, so the internal-name match in CheckMaterials fails quietly.
        /// </summary>
        private static string SafeInternalName(Material material)
        {
            try { return material.InternalName ?? string.Empty; } catch (Exception) { return string.Empty; }
        }

        private static double SafeDensity(Material material)
        {
            try { return material.Density; } catch (Exception) { return 1; }
        }

        /// <summary>
        /// Turned or milled parts whose solid has come out far smaller than the billet it
        /// was cut from — the same waste idea the nesting reports for sheet, applied to
        /// bar and block instead.
        /// </summary>
        public OperationResult<AuditResult> CheckMachining(int wastePercent)
        {
            // Values below 1 or above 99 are replaced by the shell's default, so an input of 0 or
            // 100 never becomes the threshold.
            if (wastePercent < 1 || wastePercent > 99) wastePercent = Settings.ShellSettings.DefaultMachiningWastePercent;
            // For example, 60 becomes 0.6.
            double threshold = wastePercent / 100.0;

            // Captured and incremented by the callback. Audit counts every unsuppressed leaf, but
            // this check reports only machined parts.
            int machined = 0;
            OperationResult<AuditResult> audit = Audit(UiLanguage.T("Machining"), delegate(ComponentOccurrence occurrence, AuditResult result)
            {
                // Any reason NotMachined gives, such as sheet metal, Content Center or purchased,
                // excludes the part from both the count and the check.
                if (NotMachined(occurrence) != null) return;
                machined++;

                double? solid = SolidVolume(occurrence);
                if (!solid.HasValue || solid.Value <= 0)
                {
                    Add(result, occurrence, UiLanguage.T("No solid to measure"), UiLanguage.T("machined part with no readable body"));
                    return;
                }

                bool oriented;
                double? billet = BilletVolume(occurrence, out oriented);
                if (!billet.HasValue || billet.Value <= 0)
                {
                    Add(result, occurrence, UiLanguage.T("No billet to compare against"), UiLanguage.T("the bounding box could not be read"));
                    return;
                }

                // The share of the billet volume not in the part. A 40 cm³ part from a 100 cm³
                // billet gives 0.6; at a 60% setting that is reported as "60% of the billet is cut
                // away", since only waste below the threshold is skipped.
                double waste = 1 - solid.Value / billet.Value;
                if (waste < threshold) return;

                Add(result, occurrence, UiLanguage.F("{0}% of the billet is cut away", Percent(waste)),
                    UiLanguage.F("part {0} cm³ from a {1} billet of {2} cm³{3}", Cm3(solid.Value), BilletSize(occurrence, oriented), Cm3(billet.Value), oriented ? string.Empty : UiLanguage.T(" (axis-aligned box — the oriented one was unavailable)")));
            });

            // On success, Examined is replaced by the machined count. When there are no machined
            // parts and no findings, a dedicated message replaces the usual summary.
            if (audit.Ok)
            {
                audit.Value.Examined = machined;
                if (audit.Value.Clean && machined == 0)
                    return OperationResult<AuditResult>.Success(audit.Value, UiLanguage.T("No machined parts — everything is sheet metal, Content Center or purchased."));
            }
            return audit;
        }

        /// <summary>Why a part is not machined stock, or <c>null</c> when it is one.</summary>
        private static string NotMachined(ComponentOccurrence occurrence)
        {
            ComponentDefinition definition;
            try
            {
                definition = occurrence.Definition;
            }
            catch (Exception)
            {
                return "unreadable";
            }

            // Each string returned here is also compared literally in CheckMaterials, so changing
            // one changes which parts that check skips.
            if (definition is SheetMetalComponentDefinition) return "sheet metal";

            PartComponentDefinition part = definition as PartComponentDefinition;
            if (part == null) return "not a part";

            // Content Center membership and BOM structure are each read in their own guard. A
            // failure moves on to the next test, and a part that passes them all is treated as
            // machined.
            try
            {
                if (part.IsContentMember) return "Content Center";
            }
            catch (Exception)
            {
            }

            try
            {
                switch (occurrence.BOMStructure)
                {
                    case BOMStructureEnum.kPurchasedBOMStructure: return "purchased";
                    case BOMStructureEnum.kReferenceBOMStructure: return "reference";
                    case BOMStructureEnum.kPhantomBOMStructure: return "phantom";
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Sums every body at the shared precision. No bodies, or any failed read, gives null,
        /// which CheckMachining reports as nothing to measure.
        /// </summary>
        private static double? SolidVolume(ComponentOccurrence occurrence)
        {
            SurfaceBodies bodies = BodiesOf(occurrence);
            if (bodies == null || bodies.Count == 0) return null;
            try
            {
                double total = 0;
                for (int i = 1; i <= bodies.Count; i++) total += bodies[i].Volume[VolumePrecisionPercent];
                return total;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The part's own envelope — the block it was cut from, if it was cut from one.
        /// Oriented when it can be read; the axis-aligned box is the fallback and the
        /// reason the result says which it used.
        /// </summary>
        private static double? BilletVolume(ComponentOccurrence occurrence, out bool oriented)
        {
            oriented = false;

            // Oriented sides are tried first; sides of 10, 4 and 2 cm give an 80 cm³ billet.
            double[] sides = OrientedSides(occurrence);
            if (sides != null)
            {
                oriented = true;
                return sides[0] * sides[1] * sides[2];
            }

            // Fallback is the axis-aligned range box in part coordinates. For a part modelled at
            // an angle this box is larger than the minimum oriented one, so the waste figure comes
            // out higher.
            Box box = RangeBoxOf(occurrence);
            if (box == null) return null;
            try
            {
                return (box.MaxPoint.X - box.MinPoint.X) * (box.MaxPoint.Y - box.MinPoint.Y) * (box.MaxPoint.Z - box.MinPoint.Z);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Anything that is not a part definition gives null, as does a missing box or any failed
        /// read.
        /// </summary>
        private static double[] OrientedSides(ComponentOccurrence occurrence)
        {
            try
            {
                PartComponentDefinition part = occurrence.Definition as PartComponentDefinition;
                if (part == null) return null;

                OrientedBox box = part.OrientedMinimumRangeBox;
                if (box == null) return null;

                // The box's three direction vectors span its edges, so their lengths are its side
                // lengths. A zero-length side returns null so that BilletVolume falls back.
                double one = Magnitude(box.DirectionOne);
                double two = Magnitude(box.DirectionTwo);
                double three = Magnitude(box.DirectionThree);
                return new double[] { one, two, three }.Any(delegate(double v) { return v <= 0; }) ? null : new double[] { one, two, three };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static double Magnitude(Vector vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);
        }

        /// <summary>
        /// Reads the sides again instead of receiving them from BilletVolume. They are sorted
        /// longest first, so sides of 2, 10 and 4 cm print as "100 x 40 x 20 mm"; "?" means no box
        /// was readable.
        /// </summary>
        private static string BilletSize(ComponentOccurrence occurrence, bool oriented)
        {
            double[] sides = oriented ? OrientedSides(occurrence) : null;
            if (sides == null)
            {
                Box box = RangeBoxOf(occurrence);
                if (box == null) return "?";
                try
                {
                    sides = new double[] { box.MaxPoint.X - box.MinPoint.X, box.MaxPoint.Y - box.MinPoint.Y, box.MaxPoint.Z - box.MinPoint.Z };
                }
                catch (Exception)
                {
                    return "?";
                }
            }
            Array.Sort(sides);
            Array.Reverse(sides);
            return Mm(sides[0]) + " x " + Mm(sides[1]) + " x " + Mm(sides[2]) + " mm";
        }

        /// <summary>
        /// Formats as a whole percent, so 0.634 becomes "63".
        /// </summary>
        private static string Percent(double ratio)
        {
            return (ratio * 100).ToString("0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// At most one decimal: 12.0 gives "12" and 12.34 gives "12.3".
        /// </summary>
        private static string Cm3(double cubicCentimetres)
        {
            return cubicCentimetres.ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drawings in the project that have missing references or point at a model other
        /// than the one they are named after (or its mirror), and dimensions that have lost
        /// their geometry.
        /// </summary>
        public OperationResult<AuditResult> CheckDrawings(string mirrorSuffix)
        {
            try
            {
                AssemblyDocument assembly = ActiveAssembly();
                if (assembly == null)
                    return OperationResult<AuditResult>.Fail(UiLanguage.T("Open an assembly first."));

                AuditResult result = new AuditResult(UiLanguage.T("Drawings"));
                // Drawings are found through models: the assembly itself plus every non-embedded
                // referenced document.
                List<Document> models = ModelsOf(assembly);
                int checkedModels = 0;

                foreach (Document model in models)
                {
                    if (_progress.Cancelled) break;
                    string modelPath = SafeFullFileName(model);
                    _progress.Report(++checkedModels, models.Count, Path.GetFileName(modelPath));

                    // CompanionFileLookup decides which drawing belongs to the model. A model
                    // without one is skipped and not counted as examined.
                    string drawing = CompanionFileLookup.Find(modelPath, CompanionKind.Drawing, null);
                    if (drawing == null) continue;
                    result.Examined++;

                    // Can be null, for example for the top-level assembly, which is not placed in
                    // itself; AddFile then names the model's file.
                    ComponentOccurrence occurrence = FirstOccurrenceOf(assembly, model);
                    Document open = FindOpen(drawing);
                    // A drawing the user already has open is reused and left open; only drawings
                    // opened by this loop are closed.
                    bool opened = open == null;
                    try
                    {
                        // The second argument false opens the drawing without showing it.
                        if (opened) open = _application.Documents.Open(drawing, false);
                        foreach (string[] problem in DrawingProblems(open, modelPath, mirrorSuffix))
                        {
                            AddFile(result, occurrence, model, drawing, problem[0], problem[1]);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure opening or inspecting the drawing becomes a finding for that
                        // drawing, and the loop moves on to the next model.
                        AddFile(result, occurrence, model, drawing, UiLanguage.T("Drawing could not be opened"), ex.Message);
                    }
                    finally
                    {
                        if (opened && open != null)
                        {
                            // Close(true) skips saving, so the audit writes nothing to the
                            // drawing; errors on closing are ignored.
                            try { open.Close(true); } catch (Exception) { }
                        }
                    }
                }

                return OperationResult<AuditResult>.Success(result, result.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<AuditResult>.FromError(ex);
            }
        }

        private static List<string[]> DrawingProblems(Document drawing, string modelPath, string mirrorSuffix)
        {
            List<string[]> problems = new List<string[]>();
            string modelName = Path.GetFileNameWithoutExtension(modelPath);

            List<string> missing = new List<string>();
            List<string> strangers = new List<string>();
            // Each reference is sorted as missing (flagged missing or absent on disk) or as a
            // stranger (any file name other than the model or its mirror). References whose name
            // cannot be read are skipped.
            foreach (FileDescriptor reference in drawing.File.ReferencedFileDescriptors)
            {
                string referenced = null;
                bool isMissing = false;
                try { referenced = reference.FullFileName; } catch (Exception) { }
                try { isMissing = reference.ReferenceMissing; } catch (Exception) { }
                if (string.IsNullOrEmpty(referenced)) continue;

                if (isMissing || !File.Exists(referenced))
                {
                    missing.Add(Path.GetFileName(referenced));
                    continue;
                }

                string name = Path.GetFileNameWithoutExtension(referenced);
                // The same model, the mirror of it, or anything else — and a view can mix
                // several files, so this is only as good as what the drawing reports.
                bool isModel = string.Equals(name, modelName, StringComparison.OrdinalIgnoreCase);
                // A mirror must both start with the model's name and pass IsMirrorName for the
                // given suffix.
                bool isMirror = name.StartsWith(modelName, StringComparison.OrdinalIgnoreCase) && ProjectRenameOperations.IsMirrorName(name, mirrorSuffix);
                if (!isModel && !isMirror) strangers.Add(Path.GetFileName(referenced));
            }

            // Gives at most one finding for missing references and one for other models, each
            // listing every file name involved.
            if (missing.Count > 0)
                problems.Add(new string[] { UiLanguage.T("Drawing has a missing reference"), string.Join(", ", missing) });
            if (strangers.Count > 0)
                problems.Add(new string[] { UiLanguage.T("Drawing shows another model"), UiLanguage.F("Named after {0}, shows {1}", modelName, string.Join(", ", strangers)) });

            // Only drawing documents get the dimension check. If a sheet's dimensions cannot be
            // enumerated, the count gathered so far is kept.
            DrawingDocument sheets = drawing as DrawingDocument;
            if (sheets != null)
            {
                foreach (Sheet sheet in sheets.Sheets)
                {
                    int broken = 0;
                    try
                    {
                        foreach (DrawingDimension dimension in sheet.DrawingDimensions)
                        {
                            try
                            {
                                if (!dimension.Attached) broken++;
                            }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception) { }

                    // One finding per sheet with detached dimensions, such as "3 on sheet
                    // Sheet:1".
                    if (broken > 0)
                        problems.Add(new string[] { UiLanguage.T("Dimensions lost their geometry"), UiLanguage.F("{0} on sheet {1}", broken, sheet.Name) });
                }
            }

            return problems;
        }

        /// <summary>
        /// Files that open fine but live <b>outside the active project's folders</b>.
        /// Referenced designs and the files they import are both checked.
        /// <paramref name="roots"/> replaces the project's own folders when given.
        /// </summary>
        public OperationResult<AuditResult> CheckOutsideProject(IEnumerable<string> roots = null)
        {
            try
            {
                AssemblyDocument assembly = ActiveAssembly();
                if (assembly == null)
                    return OperationResult<AuditResult>.Fail(UiLanguage.T("Open an assembly first."));

                // Each root is trimmed of trailing slashes and given exactly one separator, so
                // "C:\Work" matches files under "C:\Work\" but not "C:\Workshop\a.ipt". Null
                // entries from ProjectRoots are dropped here.
                List<string> folders = (roots ?? ProjectRoots())
                    .Where(delegate(string r) { return !string.IsNullOrWhiteSpace(r); })
                    .Select(delegate(string r) { return r.TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar; })
                    .ToList();

                if (folders.Count == 0)
                    return OperationResult<AuditResult>.Fail(UiLanguage.T("The active project has no workspace folder to compare with."));

                AuditResult result = new AuditResult(UiLanguage.T("Outside the project"));

                // Pairs each path with the model it belongs to: first the model's own file, then
                // each file it imports, so a finding about an import can point at the model that
                // imports it.
                List<KeyValuePair<string, Document>> files = new List<KeyValuePair<string, Document>>();
                foreach (Document model in ModelsOf(assembly))
                {
                    files.Add(new KeyValuePair<string, Document>(SafeFullFileName(model), model));
                    foreach (string source in ImportedFiles.SourcesOf(model)) files.Add(new KeyValuePair<string, Document>(source, model));
                }

                int checkedFiles = 0;
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, Document> file in files)
                {
                    if (_progress.Cancelled) break;
                    // Progress counts every entry, duplicates included. Empty paths and repeats
                    // are skipped before they count as examined.
                    _progress.Report(++checkedFiles, files.Count, Path.GetFileName(file.Key));
                    if (string.IsNullOrEmpty(file.Key) || !seen.Add(file.Key)) continue;
                    result.Examined++;

                    bool inside = folders.Any(delegate(string root) { return file.Key.StartsWith(root, StringComparison.OrdinalIgnoreCase); });
                    if (inside) continue;

                    // The detail is the folder that holds the file.
                    AddFile(result, FirstOccurrenceOf(assembly, file.Value), file.Value, file.Key,
                        UiLanguage.T("Outside the project"), Path.GetDirectoryName(file.Key));
                }

                return OperationResult<AuditResult>.Success(result, result.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<AuditResult>.FromError(ex);
            }
        }

        /// <summary>
        /// The active project's workspace, library, workgroup and Content Center folders —
        /// what the project itself treats as "in".
        /// </summary>
        private IEnumerable<string> ProjectRoots()
        {
            // Every read is guarded. An unreadable or absent project gives an empty list, which
            // CheckOutsideProject reports as having no workspace folder.
            DesignProject project;
            List<string> roots = new List<string>();
            try
            {
                project = _application.DesignProjectManager.ActiveDesignProject;
            }
            catch (Exception)
            {
                return roots;
            }
            if (project == null) return roots;

            string projectFolder = null;
            try
            {
                projectFolder = Path.GetDirectoryName(project.FullFileName);
            }
            catch (Exception)
            {
            }

            string workspace = null;
            try
            {
                workspace = project.WorkspacePath;
            }
            catch (Exception)
            {
            }
            // The workspace is resolved against the project file's folder; with no workspace set,
            // the project folder itself is the root. Either may be null, and those are filtered
            // out later.
            roots.Add(string.IsNullOrWhiteSpace(workspace) ? projectFolder : Resolve(projectFolder, workspace));

            // Library and workgroup paths are read through one loop. A failure partway through one
            // list skips the rest of that list only.
            foreach (Func<ProjectPaths> pick in new Func<ProjectPaths>[] { delegate { return project.LibraryPaths; }, delegate { return project.WorkgroupPaths; } })
            {
                try
                {
                    foreach (ProjectPath path in pick()) roots.Add(Resolve(projectFolder, path.Path));
                }
                catch (Exception)
                {
                }
            }
            try
            {
                roots.Add(Resolve(projectFolder, project.ContentCenterPath));
            }
            catch (Exception)
            {
            }

            return roots;
        }

        /// <summary>
        /// Empty paths give null. Rooted paths pass unchanged, as do relative ones when the project
        /// folder is unknown. Otherwise "Libraries" under "C:\Proj" becomes "C:\Proj\Libraries".
        /// </summary>
        private static string Resolve(string projectFolder, string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            if (Path.IsPathRooted(path) || string.IsNullOrEmpty(projectFolder)) return path;
            return Path.GetFullPath(Path.Combine(projectFolder, path));
        }

        /// <summary>The top-level document plus every external design it references.</summary>
        private static List<Document> ModelsOf(AssemblyDocument assembly)
        {
            // The assembly comes first and is seeded into seen so it is never added twice. Empty
            // and embedded paths are skipped, and path comparison ignores case.
            List<Document> models = new List<Document> { (Document) assembly };
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { SafeFullFileName((Document) assembly) };

            foreach (Document referenced in assembly.AllReferencedDocuments)
            {
                string path = SafeFullFileName(referenced);
                if (string.IsNullOrEmpty(path) || ImportedFiles.IsEmbedded(path) || !seen.Add(path)) continue;
                models.Add(referenced);
            }
            return models;
        }

        /// <summary>
        /// One placed instance of <paramref name="model"/>, so that a finding can name
        /// what to select rather than only the file.
        /// </summary>
        private static ComponentOccurrence FirstOccurrenceOf(AssemblyDocument assembly, Document model)
        {
            try
            {
                // Returns the first placement of the document. An empty enumeration or a failed
                // lookup gives null.
                foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences.AllReferencedOccurrences[model])
                {
                    return occurrence;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private Document FindOpen(string path)
        {
            // Matches open documents by full path, ignoring case.
            foreach (Document document in _application.Documents)
            {
                if (string.Equals(SafeFullFileName(document), path, StringComparison.OrdinalIgnoreCase)) return document;
            }
            return null;
        }

        /// <summary>
        /// A path that cannot be read becomes "", which callers treat as no file.
        /// </summary>
        private static string SafeFullFileName(Document document)
        {
            try { return document.FullFileName ?? string.Empty; } catch (Exception) { return string.Empty; }
        }

        /// <summary>A drawing or a file outside the project names no occurrence — there may be several, or none.</summary>
        private static void AddFile(AuditResult result, ComponentOccurrence occurrence, Document model, string @file, string issue, string detail)
        {
            // Without an occurrence, the finding names the model's file. Offend ignores null, so
            // such findings add no offender.
            string who = occurrence != null ? SafeName(occurrence) : Path.GetFileName(SafeFullFileName(model));
            result.Findings.Add(new AuditFinding
            {
                Component = who,
                File = Path.GetFileName(@file),
                Issue = issue,
                Detail = detail,
                Occurrence = occurrence
            });
            Offend(result, occurrence);
        }

        /// <summary>Walks every leaf occurrence once, calling back for each unsuppressed part.</summary>
        private OperationResult<AuditResult> Audit(string title, Action<ComponentOccurrence, AuditResult> examine)
        {
            try
            {
                AssemblyDocument assembly = ActiveAssembly();
                if (assembly == null) return OperationResult<AuditResult>.Fail(UiLanguage.T("Open an assembly first."));

                AuditResult result = new AuditResult(title);

                // Collected first, so that progress can report against the total.
                List<ComponentOccurrence> occurrences = new List<ComponentOccurrence>();
                foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences.AllLeafOccurrences)
                {
                    occurrences.Add(occurrence);
                }
                int checkedCount = 0;
                foreach (ComponentOccurrence occurrence in occurrences)
                {
                    // Cancelling ends the walk early but still returns a success with what was
                    // gathered.
                    if (_progress.Cancelled) break;
                    _progress.Report(++checkedCount, occurrences.Count, SafeName(occurrence));
                    try
                    {
                        // Examined is counted before examine runs, so a part whose check throws
                        // still counts as examined.
                        if (occurrence.Suppressed) continue;
                        result.Examined++;
                        examine(occurrence, result);
                    }
                    catch (Exception)
                    {
                        // One part that will not answer is not a reason to stop the audit.
                    }
                }

                return OperationResult<AuditResult>.Success(result, result.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<AuditResult>.FromError(ex);
            }
        }

        /// <summary>
        /// The shared way to record a per-part finding: the finding names the occurrence and its
        /// file, and the occurrence joins the offenders.
        /// </summary>
        private static void Add(AuditResult result, ComponentOccurrence occurrence, string issue, string detail)
        {
            result.Findings.Add(new AuditFinding
            {
                Component = SafeName(occurrence),
                File = FileOf(occurrence),
                Issue = issue,
                Detail = detail,
                Occurrence = occurrence
            });
            Offend(result, occurrence);
        }

        /// <summary>
        /// Adds the occurrence to the offenders unless one at the same place in the tree is already
        /// there: a name is unique only within its parent, so it is told apart by its path, as isolating names it.
        /// </summary>
        private static void Offend(AuditResult result, ComponentOccurrence occurrence)
        {
            // Each add scans the whole list comparing paths ordinally, so two placements of one
            // file in different subassemblies both stay.
            if (occurrence == null) return;
            string path = VisibilityOperations.PathOf(occurrence);
            if (result.Offenders.Any(delegate(ComponentOccurrence o) { return string.Equals(VisibilityOperations.PathOf(o), path, StringComparison.Ordinal); })) return;
            result.Offenders.Add(occurrence);
        }

        /// <summary>
        /// Null when no document is active or the active one is not an assembly; every check turns
        /// that into "Open an assembly first."
        /// </summary>
        private AssemblyDocument ActiveAssembly()
        {
            try
            {
                return _application.ActiveDocument as AssemblyDocument;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Falls back to a fixed label when the name cannot be read, so the finding is still
        /// recorded.
        /// </summary>
        private static string SafeName(ComponentOccurrence occurrence)
        {
            try
            {
                return occurrence.Name;
            }
            catch (Exception)
            {
                return "(unnamed)";
            }
        }

        /// <summary>
        /// The full path of the referenced file, or null when there is no descriptor or it cannot
        /// be read.
        /// </summary>
        private static string FullFileOf(ComponentOccurrence occurrence)
        {
            try
            {
                DocumentDescriptor descriptor = occurrence.ReferencedDocumentDescriptor;
                return descriptor == null ? null : descriptor.FullDocumentName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gives an empty string instead of null, so the File column always holds text.
        /// </summary>
        private static string FileOf(ComponentOccurrence occurrence)
        {
            string full = FullFileOf(occurrence);
            return full == null ? string.Empty : Path.GetFileName(full);
        }

        /// <summary>
        /// Sheet metal first, then other part definitions. Anything else, such as a subassembly, or
        /// a failed read gives null.
        /// </summary>
        private static SurfaceBodies BodiesOf(ComponentOccurrence occurrence)
        {
            try
            {
                ComponentDefinition definition = occurrence.Definition;
                SheetMetalComponentDefinition sheet = definition as SheetMetalComponentDefinition;
                if (sheet != null) return sheet.SurfaceBodies;
                PartComponentDefinition part = definition as PartComponentDefinition;
                if (part != null) return part.SurfaceBodies;
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same order as BodiesOf; the box is in the part's own coordinates, and null means there
        /// is no usable box.
        /// </summary>
        private static Box RangeBoxOf(ComponentOccurrence occurrence)
        {
            try
            {
                ComponentDefinition definition = occurrence.Definition;
                SheetMetalComponentDefinition sheet = definition as SheetMetalComponentDefinition;
                if (sheet != null) return sheet.RangeBox;
                PartComponentDefinition part = definition as PartComponentDefinition;
                if (part != null) return part.RangeBox;
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Inventor measures in centimetres.</summary>
        private static string Mm(double centimetres)
        {
            // For example, 0.15 gives "1.5" and 1.23456 gives "12.346".
            return (centimetres * 10).ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>Overlap volume, in mm³ — 1 cm³ is 1000 mm³, and a real sliver is worth knowing about.</summary>
        private static string Mm3(double cubicCentimetres)
        {
            // For example, 0.00004 cm³ gives "0" once rounded to a single decimal.
            return (cubicCentimetres * 1000).ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using BrareTro.Backend.AutoDrawing;
using BrareTro.Cad;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;
using Inventor;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// One line of the bill of materials: a component file and how many of it the assembly uses.
    /// Its fields are read by key (<see cref="KnownFields"/>), the keys a BOM column names.
    /// </summary>
    public sealed class BomRow
    {
        /// <summary>Every field a BOM column can show.</summary>
        public static readonly IReadOnlyList<string> KnownFields = new[]
        {
            "Thumbnail", "PartNumber", "Description", "Quantity", "Mass", "TotalMass", "MassStatus",
            "Material", "ComponentType", "BomStructure", "Authority", "CostCenter"
        };

        public string FilePath { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public int Quantity { get; set; }

        /// <summary>One piece's mass in kilograms; null when it was not read.</summary>
        public double? MassKg { get; set; }

        public double? TotalMassKg
        {
            get { return MassKg.HasValue ? MassKg.Value * Quantity : (double?)null; }
        }

        public string MassStatus { get; set; }
        public string Material { get; set; }
        public string ComponentType { get; set; }
        public BOMStructureEnum BomStructure { get; set; }
        public string Authority { get; set; }
        public string CostCenter { get; set; }

        /// <summary>The component's picture; null when it has none.</summary>
        public XlsxPicture Thumbnail { get; set; }

        /// <summary>
        /// The field as text; numbers are written with a dot, so a numeric column can take them.
        /// Empty for the thumbnail and for a field nobody knows.
        /// </summary>
        public string Text(string field)
        {
            switch (field ?? string.Empty)
            {
                case "PartNumber": return PartNumber ?? string.Empty;
                case "Description": return Description ?? string.Empty;
                case "Quantity": return Quantity.ToString(CultureInfo.InvariantCulture);
                case "Mass": return Number(MassKg);
                case "TotalMass": return Number(TotalMassKg);
                case "MassStatus": return MassStatus ?? string.Empty;
                case "Material": return Material ?? string.Empty;
                case "ComponentType": return ComponentType ?? string.Empty;
                case "BomStructure": return BatchDrawingFilter.Describe(BomStructure);
                case "Authority": return Authority ?? string.Empty;
                case "CostCenter": return CostCenter ?? string.Empty;
                default: return string.Empty;
            }
        }

        private static string Number(double? value)
        {
            return value.HasValue ? value.Value.ToString("0.###", CultureInfo.InvariantCulture) : string.Empty;
        }
    }

    /// <summary>
    /// Reads the active assembly's bill of materials into rows, one per component file, as the
    /// <c>Bom*</c> settings ask: reference and phantom components left out or not, sub-assemblies
    /// listed or only their parts, mass read or not, missing pictures rendered or not.
    /// </summary>
    public sealed class BomOperations
    {
        private const string DesignTracking = "Design Tracking Properties";
        private const int ThumbnailPixels = 64;

        private readonly Inventor.Application _application;
        private readonly MassPropertyOperations _mass;

        public BomOperations(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
            _mass = new MassPropertyOperations(application);
        }

        public OperationResult<List<BomRow>> Read(ShellSettings settings, IProgressSink progress = null)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            progress = progress ?? NoProgress.Instance;

            AssemblyDocument assembly;
            try { assembly = _application.ActiveDocument as AssemblyDocument; }
            catch (Exception error) { return OperationResult<List<BomRow>>.FromError(error); }
            if (assembly == null)
                return OperationResult<List<BomRow>>.Fail(UiLanguage.T("Open the assembly you want the bill of materials of."));

            var found = new List<Found>();
            var byPath = new Dictionary<string, Found>(StringComparer.OrdinalIgnoreCase);
            try { Collect(assembly.ComponentDefinition.Occurrences, settings, found, byPath); }
            catch (Exception error)
            {
                ErrorLog.Write(error, "reading the bill of materials");
                return OperationResult<List<BomRow>>.FromError(error);
            }
            if (found.Count == 0)
                return OperationResult<List<BomRow>>.Fail(UiLanguage.T("The assembly has no components to list."));

            var rows = new List<BomRow>();
            for (int i = 0; i < found.Count; i++)
            {
                if (progress.Cancelled) return OperationResult<List<BomRow>>.Fail(UiLanguage.T("Cancelled."));
                progress.Report(i + 1, found.Count, Path.GetFileName(found[i].Path));
                rows.Add(Describe(found[i], settings));
            }

            string message = UiLanguage.F("{0} BOM row(s).", rows.Count);
            if (settings.BomRequireAuthority)
            {
                int missing = rows.Count(r => string.IsNullOrWhiteSpace(r.Authority));
                if (missing > 0) message += " " + UiLanguage.F("{0} row(s) have no Authority.", missing);
            }
            return OperationResult<List<BomRow>>.Success(rows, message);
        }

        // A component file met in the walk, with the first occurrence of it and how often it is used.
        private sealed class Found
        {
            public string Path;
            public ComponentOccurrence Occurrence;
            public BOMStructureEnum Structure;
            public bool IsAssembly;
            public int Quantity;
        }

        /// <summary>
        /// Walks the occurrences. Suppressed components are skipped; reference components are
        /// skipped with everything under them, and phantoms give way to their children, when the
        /// settings leave them out. A sub-assembly is a row when the settings list sub-assemblies;
        /// its parts are rows either way, except under a purchased or inseparable assembly, which
        /// is bought or made as one piece.
        /// </summary>
        private static void Collect(IEnumerable occurrences, ShellSettings settings, List<Found> found,
            Dictionary<string, Found> byPath)
        {
            foreach (object item in occurrences)
            {
                var occurrence = item as ComponentOccurrence;
                if (occurrence == null) continue;

                BOMStructureEnum structure;
                bool isAssembly;
                string path;
                try
                {
                    if (occurrence.Suppressed) continue;
                    structure = occurrence.BOMStructure;
                    isAssembly = occurrence.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
                    DocumentDescriptor descriptor = occurrence.ReferencedDocumentDescriptor;
                    path = descriptor == null ? null : descriptor.FullDocumentName;
                }
                catch (Exception)
                {
                    continue;
                }

                bool reference = structure == BOMStructureEnum.kReferenceBOMStructure;
                bool phantom = structure == BOMStructureEnum.kPhantomBOMStructure;
                if (reference && settings.BomExcludePhantomAndReference) continue;

                bool listed = !(phantom && settings.BomExcludePhantomAndReference)
                              && (!isAssembly || settings.BomIncludeSubAssemblies || IsOnePiece(structure));
                if (listed && !string.IsNullOrEmpty(path))
                {
                    Found entry;
                    if (!byPath.TryGetValue(path, out entry))
                    {
                        entry = new Found { Path = path, Occurrence = occurrence, Structure = structure, IsAssembly = isAssembly };
                        byPath.Add(path, entry);
                        found.Add(entry);
                    }
                    entry.Quantity++;
                }

                if (isAssembly && !IsOnePiece(structure))
                {
                    try { Collect(occurrence.SubOccurrences, settings, found, byPath); }
                    catch (Exception) { /* one broken sub-assembly must not sink the list */ }
                }
            }
        }

        private static bool IsOnePiece(BOMStructureEnum structure)
        {
            return structure == BOMStructureEnum.kPurchasedBOMStructure
                   || structure == BOMStructureEnum.kInseparableBOMStructure;
        }

        private BomRow Describe(Found found, ShellSettings settings)
        {
            var row = new BomRow
            {
                FilePath = found.Path,
                Quantity = found.Quantity,
                BomStructure = found.Structure,
                ComponentType = TypeOf(found)
            };

            Document document = null;
            try { document = found.Occurrence.ReferencedDocumentDescriptor.ReferencedDocument as Document; }
            catch (Exception) { /* the file is not loaded: the row keeps its name only */ }

            row.PartNumber = Property(document, "Part Number");
            if (string.IsNullOrEmpty(row.PartNumber)) row.PartNumber = Path.GetFileNameWithoutExtension(found.Path);
            row.Description = Property(document, "Description");
            row.Material = Property(document, "Material");
            row.Authority = Property(document, "Authority");
            row.CostCenter = Property(document, "Cost Center");

            if (settings.BomIncludeMass) ReadMass(document, row);
            row.Thumbnail = Thumbnail(document, settings.BomRenderMissingThumbnails);
            return row;
        }

        private static string TypeOf(Found found)
        {
            if (found.IsAssembly) return UiLanguage.T("Assembly");
            try
            {
                object definition = found.Occurrence.Definition;
                if (definition is SheetMetalComponentDefinition) return UiLanguage.T("Sheet metal");
                var part = definition as PartComponentDefinition;
                if (part != null && part.IsContentMember) return UiLanguage.T("Standard part");
            }
            catch (Exception) { /* an unreadable definition is listed as a part */ }
            return UiLanguage.T("Part");
        }

        private static string Property(Document document, string name)
        {
            return (DocumentProperties.ReadAsText(document, DesignTracking, name) ?? string.Empty).Trim();
        }

        private void ReadMass(Document document, BomRow row)
        {
            if (document == null)
            {
                row.MassStatus = UiLanguage.T("Not read");
                return;
            }

            OperationResult<MassInfo> mass = _mass.Get(document);
            if (mass.Failed)
            {
                row.MassStatus = UiLanguage.T("Not read");
                return;
            }
            row.MassKg = mass.Value.MassKg;
            row.MassStatus = mass.Value.MassKg > 0 ? UiLanguage.T("OK") : UiLanguage.T("No mass");
        }

        private XlsxPicture Thumbnail(Document document, bool renderMissing)
        {
            if (document == null) return null;

            Image image = DocumentThumbnail.Get(document, ThumbnailPixels, ThumbnailPixels);
            if (image == null && renderMissing)
                image = DocumentThumbnail.Render(_application, document, ThumbnailPixels, ThumbnailPixels);
            if (image == null) return null;

            try
            {
                using (image)
                using (var png = new MemoryStream())
                {
                    image.Save(png, ImageFormat.Png);
                    return new XlsxPicture(png.ToArray(), image.Width, image.Height);
                }
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "keeping the picture of " + document.FullFileName);
                return null;
            }
        }
    }
}

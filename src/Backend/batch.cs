/*
 * Holds one entry of a single-item export queue, with model, drawing and laser paths plus flags.
 * Its read-only properties turn those flags into translated labels, recomputed on each read.
 */
using System;
using System.IO;
using System.Windows.Forms;
using IvApp = Inventor.Application;
using IvDocument = Inventor.Document;
using DocType = Inventor.DocumentTypeEnum;

namespace BrareTro.Backend
{
    /// <summary>Ligne de la file d'export unitaire.</summary>
    public sealed class SingleExportItem
    {
        public string Name { get; set; }
        public string ModelPath { get; set; }
        public bool IsAssembly { get; set; }
        public bool IsSheetMetal { get; set; }
        public bool HasFlatPattern { get; set; }
        public string DrawingPath { get; set; }
        public string LaserDrawingPath { get; set; }
        public bool HasLaserSheet { get; set; }
        /// <summary>
        /// Quantity is 1 unless set.
        /// </summary>
        public int Quantity { get; set; } = 1;
        public string Material { get; set; }
        public string TypeDescription
        {
            get
            {
                // Assembly wins over sheet metal when both flags are set.
                if (IsAssembly)    return Ui.UiLanguage.T("Assembly");
                if (IsSheetMetal)  return Ui.UiLanguage.T("Sheet Metal");
                return Ui.UiLanguage.T("Part");
            }
        }
        /// <summary>
        /// For a path ending ".idw", the dot is trimmed and the rest upper-cased to "IDW". A null
        /// or empty path gives the translated "None".
        /// </summary>
        public string DrawingDescription =>
            string.IsNullOrEmpty(DrawingPath) ? Ui.UiLanguage.T("None") : Path.GetExtension(DrawingPath).TrimStart('.').ToUpperInvariant();

        public string LaserDescription
        {
            get
            {
                // First match wins: a laser drawing path, then the laser sheet flag, then flat
                // pattern, then sheet metal. Otherwise the untranslated "-" is returned.
                if (!string.IsNullOrEmpty(LaserDrawingPath)) return Ui.UiLanguage.T("Laser IDW");
                if (HasLaserSheet)   return Ui.UiLanguage.T("Laser sheet");
                if (HasFlatPattern)  return Ui.UiLanguage.T("Flat Pattern");
                if (IsSheetMetal)    return Ui.UiLanguage.T("Sheet Metal (3D)");
                return "-";
            }
        }
        /// <summary>
        /// A null Name yields an empty string.
        /// </summary>
        public override string ToString() => Name ?? string.Empty;
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Security;
using System;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// What the user chose for the generator: parameters passed to the run and
    /// read here.
    ///
    /// Installed once per run by the generator, read by the drawing code.
    /// Static because the dimensioning sub-methods have fixed signatures; the
    /// options that the pipeline branches on (mirrored flat pattern, thickness,
    /// early exits) are passed explicitly instead.
    ///
    /// Every value has the built-in behaviour as default, so a run with no
    /// options behaves exactly as before.
    /// </summary>
    internal static class DrawingPreferences
    {
        internal static bool WantsLargerPaper;  // this sheet outgrew its frame; the next Generate installs it on a copy

        public static void Install(AutoDrawingOptions options)
        {
            PaperSize = options == null ? PaperSizes.Template : (options.PaperSize ?? string.Empty).Trim();
            Precision = options == null ? -1 : Math.Max(-1, Math.Min(4, options.Precision));
            LaserSheet = options == null ? Backend.AutoDrawing.LaserSheetPlacement.SecondSheet : options.LaserSheet;
            HoleTableMinHoles = options == null ? 5 : Math.Max(0, Math.Min(99, options.HoleTableMinHoles));
            LaserTemplatePath = options != null ? options.LaserTemplatePath ?? string.Empty : string.Empty;
            _labels = options == null || options.Labels == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(options.Labels);
        }

        /// <summary>A sheet that outgrows its frame gets the next size up before leaving the run.</summary>
        internal static bool StepUpPaper()
        {
            var all = PaperSizes.All.ToList();
            int index = all.FindIndex(p => p.Equals(PaperSize, StringComparison.OrdinalIgnoreCase));
            if (index <= 0 || index + 1 >= PaperSizes.All.Count)
                return false;
            PaperSize = PaperSizes.All[index + 1];
            return true;
        }

        /// <summary>What to write there — or the working default (<see cref="DrawingLabels"/>).</summary>
        public static string Label(string key)
        {
            string text;
            return _labels.TryGetValue(key, out text) && !string.IsNullOrWhiteSpace(text)
                ? text.Trim()
                : DrawingLabels.Default(key);
        }

        public static string LabelXml(string key)
        {
            return SecurityElement.Escape(Label(key));
        }

        /// <summary>Decimal places a view's dimensions are drawn with — the built-in count when the user did not choose one.</summary>
        public static int PrecisionOr(int builtIn)
        {
            return Precision < 0 ? builtIn : Precision;
        }

        internal static LinearPrecisionEnum LinearPrecision(int places)
        {
            switch (places)
            {
                case 0: return LinearPrecisionEnum.kZeroDecimalPlaceLinearPrecision;
                case 1: return LinearPrecisionEnum.kOneDecimalPlaceLinearPrecision;
                case 2: return LinearPrecisionEnum.kTwoDecimalPlacesLinearPrecision;
                case 3: return LinearPrecisionEnum.kThreeDecimalPlacesLinearPrecision;
                default: return LinearPrecisionEnum.kFourDecimalPlacesLinearPrecision;
            }
        }

        /// <summary>
        /// Picks the sheet format that makes the sheet the chosen size.
        ///
        /// Inventor has no "size" command with units: a size exists only as a
        /// sheet format, and an existing sheet (with its title block) is resized
        /// by moving to another one. So "A3" means: find the format of that
        /// size by its name and put a new sheet on it in place of the old one.
        /// When the sheet already has that size, nothing happens. When the
        /// template has no such format (or swapping fails), Inventor's own
        /// resize keeps the sheet usable and says so in the log.
        /// </summary>
        public static Sheet ApplyPaperSize(DrawingDocument doc, Sheet sheet, Action<string> log)
        {
            DrawingSheetSizeEnum size;
            if (!PaperSizes.TryEnum(PaperSize, out size)) return sheet;  // Template, or a name with no sheet size

            try
            {
                if (sheet.Size == size) return sheet;                    // the sheet already has it
            }
            catch (Exception)
            {
                // sizes Inventor does not offer as a sheet are still asked for below
            }

            // No laser sheet format is used for the size, whatever its file is called.
            string laserLabel = Label(DrawingLabels.LaserSheet);
            SheetFormat format = null;
            foreach (SheetFormat candidate in doc.SheetFormats)
            {
                string name = candidate.Name ?? string.Empty;
                if (DrawingLabels.IsLaserSheetName(name, laserLabel))                                                   // a laser sheet template, whatever it is called
                    continue;
                if (name.Equals(PaperSize, StringComparison.OrdinalIgnoreCase) ||
                    name.EndsWith("_" + PaperSize, StringComparison.OrdinalIgnoreCase) ||
                    name.EndsWith(" " + PaperSize, StringComparison.OrdinalIgnoreCase))                                 // only the sheet's own size, never the laser template's
                {
                    format = candidate;
                    break;
                }
            }

            // Add a sheet on the format, remove the old one and give the new
            // sheet the old one's name.
            if (format != null)
            {
                try
                {
                    string oldName = sheet.Name;
                    Sheet resized = doc.Sheets.AddUsingSheetFormat(format, System.Type.Missing, "", System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    sheet.Delete(false);
                    resized.Activate();
                    try
                    {
                        resized.Name = oldName.Split(':')[0];   // every sheet name gets ":<count>" appended
                    }
                    catch (Exception)
                    {
                        // the Inventor default name is still a working sheet
                    }
                    return resized;
                }
                catch (Exception ex)
                {
                    if (log != null) log(UiLanguage.F("Sheet format {0} could not be used: {1} — the sheet was resized instead.", format.Name, ex.Message));
                }
            }

            try
            {
                sheet.Size = size;                                       // built-in size, no format of that name
                if (format == null && log != null)
                    log(UiLanguage.F("The template has no sheet format for {0}; the sheet was resized and Inventor placed the title block.", PaperSize));
            }
            catch (Exception ex)
            {
                if (log != null) log(UiLanguage.F("The sheet could not be set to {0}: {1}", PaperSize, ex.Message));
            }
            return sheet;
        }

        /// <summary>
        /// Sets the dimension precision of the document's active linear
        /// dimension style. Dimensions get their value when Inventor builds
        /// them, using this style — so the style has to be set before the pass
        /// that adds dimensions. Every sheet's dimensions after that follow it.
        /// </summary>
        public static void ApplyPrecision(DrawingDocument doc, Action<string> log)
        {
            if (Precision < 0) return;
            try
            {
                doc.StylesManager.ActiveStandardStyle.ActiveObjectDefaults.LinearDimensionStyle.LinearPrecision = LinearPrecision(Precision);
            }
            catch (Exception ex)
            {
                if (log != null) log(UiLanguage.F("The dimension precision could not be set: {0}", ex.Message));
            }
        }

        /// <summary>Empty = the template's default.</summary>
        public static string PaperSize { get; private set; } = PaperSizes.Template;

        /// <summary>-1 = the template's precision.</summary>
        public static int Precision { get; private set; } = -1;

        public static LaserSheetPlacement LaserSheet { get; private set; } = Backend.AutoDrawing.LaserSheetPlacement.SecondSheet;

        public static int HoleTableMinHoles { get; private set; } = 5;

        public static string LaserTemplatePath { get; private set; } = string.Empty;

        private static IReadOnlyDictionary<string, string> _labels = new Dictionary<string, string>();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// The paper sizes the generator can give its drawings: A0, A1, A2, A3
    /// and A4, or whatever the template has.
    ///
    /// The user's choice travels to the backend as the PaperSize run parameter
    /// (see <see cref="DrawingPreferences"/>); a name with no Inventor sheet
    /// size leaves the sheet as the template made it.
    /// </summary>
    public static class PaperSizes
    {
        /// <summary>What the run parameters say to keep what the template has.</summary>
        public const string Template = "";

        /// <summary>Template first, then the sizes from small to large.</summary>
        public static readonly IReadOnlyList<string> All = new[]
        {
            Template, "A4", "A3",
            "A2", "A1", "A0",
        };

        /// <summary>The Inventor sheet size for a size's name; true when there is one, never for "".</summary>
        internal static bool TryEnum(string size, out DrawingSheetSizeEnum value)
        {
            switch ((size ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "A0": value = DrawingSheetSizeEnum.kA0DrawingSheetSize; return true;
                case "A1": value = DrawingSheetSizeEnum.kA1DrawingSheetSize; return true;
                case "A2": value = DrawingSheetSizeEnum.kA2DrawingSheetSize; return true;
                case "A3": value = DrawingSheetSizeEnum.kA3DrawingSheetSize; return true;
                case "A4": value = DrawingSheetSizeEnum.kA4DrawingSheetSize; return true;
                default: value = DrawingSheetSizeEnum.kCustomDrawingSheetSize; return false;
            }
        }
    }
}

using System;

namespace BrareTro.Backend.AutoDrawing
{
    static class DrawingRules
    {
        // Inventor works in centimetres. Work in millimetres and convert once.
        private const double MmToCm = 0.1;

        #region Dimensions
        internal const double TextHeightMm  = 3.5;
        internal const double TextHeightCm  = TextHeightMm * MmToCm;

        internal const double FirstOffsetMm = 6;
        internal const double FirstOffsetCm = FirstOffsetMm * MmToCm;
        internal const double FirstDimensionRowCm = FirstOffsetCm;

        internal const double StepMm  = 7;
        internal const double StepCm  = StepMm * MmToCm;
        internal const double DimensionRowStepCm = StepCm;

        internal const double ViewGapMm = 8;
        internal const double ViewGapCm = ViewGapMm * MmToCm;

        internal const double FrameGapMm = 8;
        internal const double FrameGapCm = FrameGapMm * MmToCm;
        #endregion

        #region Checks
        internal const double ClearanceMm = 1;

        internal const double LeaderMaxMm = 60;
        internal const double LeaderMaxCm = LeaderMaxMm * MmToCm;

        internal const double BalloonMinSepMm = 8;
        internal const double BalloonMinSepCm = BalloonMinSepMm * MmToCm;

        internal const double SmallDimCm = 1.05;

        internal const double CheckToleranceMm = 0.1;
        internal const double CheckToleranceCm = CheckToleranceMm * MmToCm;
        #endregion

        /// <summary>
        /// VIEW-03 allows an isometric at "at most the main scale". Making it
        /// exactly half of the main scale is therefore inside the allowance,
        /// never a violation.
        /// </summary>
        internal const double IsometricScaleFactor = 0.5;

        /// <summary>
        /// Depth of the cross-section sketch.
        /// </summary>
        internal const double CrossSectionDepthCm = 2.0;

        /// <summary>
        /// Space one column of dimension rows needs on a side: offset of the
        /// first row, gap between rows, and the text itself.
        /// </summary>
        internal static double DimBandCm(int rows)
        {
            // Zero or negative rows need no space. For example, 3 rows give 0.6 + 2 × 0.7 + 0.35 =
            // 2.35 cm.
            return rows <= 0
                ? 0
                : FirstOffsetCm + (rows - 1) * StepCm + TextHeightCm;
        }

        /// <summary>
        /// The first entry must stay the smallest, because RungAtOrBelow starts from it and falls
        /// back to it.
        /// </summary>
        internal static readonly double[] PreferredScales = { 0.005, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10 };

        /// <summary>
        /// Largest preferred scale that is not larger than <paramref name="wanted"/>.
        /// If even 1:200 would be too large, that is returned and the part is
        /// acknowledged as not fitting at all.
        /// </summary>
        internal static double RungAtOrBelow(double wanted)
        {
            double best = PreferredScales[0];
            foreach (var rung in PreferredScales)
                if (rung <= wanted + 1e-9 && rung > best)
                    best = rung;
            // Any wanted value below 0.005, including zero or negative, yields 0.005. For example,
            // wanted 0.3 gives 0.2.
            return Math.Min(best, wanted) > 0 ? best : PreferredScales[0];
        }

        internal static bool IsPreferredScale(double scale)
        {
            foreach (var s in PreferredScales)
                if (Math.Abs(s - scale) < 1e-9)
                    return true;
            return false;
        }

        internal static string FormatScale(double scale)
        {
            if (scale <= 0) return "—";
            var c = System.Globalization.CultureInfo.InvariantCulture;
            if (Math.Abs(scale - 1) < 1e-9) return "1:1";
            // Invariant culture keeps a decimal point on every locale. For example, 2 gives "2:1"
            // and 0.02 gives "1:50".
            if (scale > 1)                 return scale.ToString("0.##", c) + ":1";
            return "1:" + (1 / scale).ToString("0.##", c);
        }
    }
}

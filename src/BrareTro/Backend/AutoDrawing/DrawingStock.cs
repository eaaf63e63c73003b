using System.Globalization;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// The plate a part has to be cut from.
    ///
    /// Kept in millimetres. The conversion to centimetres happens where a range
    /// box is measured, once, not at every comparison.
    /// </summary>
    static class DrawingStock
    {
        internal static double WidthMm { get; private set; } = 2000;
        internal static double HeightMm { get; private set; } = 1000;

        internal static double WidthCm  { get { return WidthMm  / 10.0; } }
        internal static double HeightCm { get { return HeightMm / 10.0; } }

        /// <summary>
        /// Zero keeps the current value, so a preference file that predates one
        /// of the two numbers never shrinks the plate to nothing.
        /// </summary>
        internal static void Install(double widthMm, double heightMm)
        {
            if (widthMm  > 0) WidthMm  = widthMm;
            if (heightMm > 0) HeightMm = heightMm;
        }

        /// <summary>
        /// Whether a part measuring <paramref name="partWidthCm"/> by
        /// <paramref name="partHeightCm"/> fits the plate, allowing it to lie
        /// either way round.
        /// </summary>
        internal static bool Fits(double partWidthCm, double partHeightCm)
        {
            const double tol = 1e-6;
            return (partWidthCm  <= WidthCm  + tol && partHeightCm <= HeightCm + tol)
                || (partWidthCm  <= HeightCm + tol && partHeightCm <= WidthCm  + tol);
        }

        internal static string Describe()
        {
            return Mm(WidthMm) + " x " + Mm(HeightMm) + " mm";
        }

        internal static string Mm(double millimetres)
        {
            return millimetres.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}

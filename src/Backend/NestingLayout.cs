using System;
using System.Collections.Generic;

namespace BrareTro.Backend
{
    /// <summary>
    /// The finished arrangement: every placement plus the extent of the sheet
    /// that must enclose them.
    /// </summary>
    public sealed class NestingLayout
    {
        public NestingLayout() { Placements = new List<NestingPlacement>(); }

        public List<NestingPlacement> Placements { get; private set; }
        public double TotalWidthCm { get; set; }
        public double TotalHeightCm { get; set; }

        /// <summary>The shared base line all parts stand on, so they cut in sequence.</summary>
        public double BaselineCm { get; set; }

        /// <summary>Slot pitch: the widest part plus the gap.</summary>
        public double PitchCm { get; set; }
    }

    /// <summary>
    /// Pure placement arithmetic.  No Inventor, so it can be exercised without
    /// Inventor running.
    ///
    /// Every part stands on one shared base line, so the sheet can be cut in a
    /// straight sidewards sequence.
    /// </summary>
    public static class NestingArranger
    {
        /// <summary>
        /// Arrange the parts in a row, in the given order from the left, every one
        /// resting on a single base line.
        ///
        /// Every slot is as wide as the widest part plus the gap.  The base line
        /// sits above the label band, and each part's bottom edge is placed ON
        /// that line.
        /// </summary>
        /// <param name="widthsCm">Each part's extent across.</param>
        /// <param name="heightsCm">Each part's extent up.</param>
        /// <param name="gapCm">Clearance between parts and around the sheet.</param>
        /// <param name="labelBandCm">Space reserved under the base line for each part's name, so a label never lands on the next part.</param>
        public static NestingLayout AlignToBaseline(
            IList<double> widthsCm, IList<double> heightsCm,
            double gapCm, double labelBandCm)
        {
            var layout = new NestingLayout();
            if (widthsCm == null || heightsCm == null || widthsCm.Count == 0) return layout;

            double widest = 0.0, tallest = 0.0;
            for (int i = 0; i < widthsCm.Count; i++)
            {
                widest = Math.Max(widest, Math.Max(widthsCm[i], 0.1));
                tallest = Math.Max(tallest, Math.Max(heightsCm[i], 0.1));
            }

            double pitch = widest + gapCm;
            // The base line sits above the label band, so the band belongs to the
            // part standing on it, not to the sheet.
            double baseline = gapCm + labelBandCm;

            for (int i = 0; i < widthsCm.Count; i++)
            {
                double w = Math.Max(widthsCm[i], 0.1);
                double h = Math.Max(heightsCm[i], 0.1);

                double slotLeft = gapCm / 2.0 + i * pitch;

                layout.Placements.Add(new NestingPlacement
                {
                    Index = i,
                    WidthCm = w,
                    HeightCm = h,
                    // Column CENTRE: adjacent slots are centred one pitch apart, so
                    // part i's reserved reach ends exactly where part i+1's begins.
                    CentreXCm = slotLeft + pitch / 2.0,
                    // The part stands ON the shared base line: its bottom edge is the
                    // line.
                    CentreYCm = baseline + h / 2.0,
                });
            }

            layout.BaselineCm = baseline;
            layout.PitchCm = pitch;
            layout.TotalWidthCm = gapCm + widthsCm.Count * pitch;
            layout.TotalHeightCm = baseline + tallest + gapCm;
            return layout;
        }
    }
}

using System;
using BrareTro.Ui;

namespace BrareTro.Engineering
{
    /// <summary>
    /// The arithmetic behind the cylinder calculators: diameters and strokes in mm, areas in mm²,
    /// pressure in bar, efficiency in percent, flow in L/min, forces in N.
    /// </summary>
    public static class CylinderForce
    {
        // 1 bar acts with 0.1 N on every mm².
        private const double NewtonPerMm2PerBar = 0.1;

        // Standard gravity: 1 kgf in N.
        private const double StandardGravity = 9.80665;

        /// <summary>What is wrong with the inputs, in the user's words; null when they make a cylinder.</summary>
        public static string Validate(double bore, double rod, double pressure, double efficiency)
        {
            if (bore <= 0)
            {
                return UiLanguage.T("The bore diameter must be greater than zero.");
            }
            if (rod < 0)
            {
                return UiLanguage.T("The rod diameter cannot be negative.");
            }
            if (rod >= bore)
            {
                return UiLanguage.T("The rod diameter must be smaller than the bore.");
            }
            if (pressure <= 0)
            {
                return UiLanguage.T("The working pressure must be greater than zero.");
            }
            if (efficiency <= 0 || efficiency > 100)
            {
                return UiLanguage.T("The efficiency must be above 0 and at most 100 %.");
            }
            return null;
        }

        /// <summary>The full piston face (mm²) of a bore (mm).</summary>
        public static double PistonArea(double bore)
        {
            return Math.PI / 4 * bore * bore;
        }

        /// <summary>The rod-side ring (mm²): the piston face less the rod.</summary>
        public static double AnnulusArea(double bore, double rod)
        {
            return Math.PI / 4 * (bore * bore - rod * rod);
        }

        /// <summary>The force (N) of a pressure (bar) on an area (mm²) at an efficiency (%).</summary>
        public static double Force(double areaMm2, double pressureBar, double efficiencyPercent)
        {
            return areaMm2 * pressureBar * NewtonPerMm2PerBar * efficiencyPercent / 100;
        }

        /// <summary>A force in N as kilogram-force.</summary>
        public static double ToKilogramForce(double newtons)
        {
            return newtons / StandardGravity;
        }

        /// <summary>The rod speed (mm/s) a flow (L/min) gives on an area (mm²); 0 on no area.</summary>
        public static double SpeedFromFlow(double flowLitresPerMinute, double areaMm2)
        {
            if (areaMm2 <= 0)
            {
                return 0;
            }
            return flowLitresPerMinute * 1000000 / 60 / areaMm2;
        }

        /// <summary>The oil (L) an area (mm²) sweeps over a stroke (mm).</summary>
        public static double SweptVolumeLitres(double areaMm2, double strokeMm)
        {
            return areaMm2 * strokeMm / 1000000;
        }
    }
}

/*
 * Builds the fixed list of engineering calculators, pairing each title and description with a
 * lambda that creates that calculator's panel control.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrareTro.Engineering
{
    /// <summary>
    /// The ready-made engineering calculators, listed under engineering.
    /// </summary>
    public static class EngineeringTools
    {
        /// <summary>Every calculator the engineering section offers.</summary>
        public static IReadOnlyList<IEngineeringTool> Calculators()
        {
            // Each call returns a new two-entry array, and each lambda builds a fresh panel every
            // time it is invoked, not when this list is created.
            return new IEngineeringTool[]
            {
                new EngineeringTool(
                    "Pneumatic cylinder force",
                    "Push and pull force of an air cylinder at a working pressure.",
                    () => new Panels.EngTools.PneumaticForcePanelUc()),

                new EngineeringTool(
                    "Hydraulic cylinder force",
                    "Force, rod speed and oil demand of a hydraulic cylinder.",
                    () => new Panels.EngTools.HydraulicForcePanelUc())
            };
        }
    }
}

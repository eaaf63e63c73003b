using System;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// What a finished sheet says about how it was built, read back from the marks the build
    /// left on it.
    /// </summary>
    internal static class SheetFlags
    {
        /// <summary>
        /// True for a sheet the build stripped down to its views (an imported body left for the
        /// drafter to dimension): it carries the views-only attribute set.
        /// </summary>
        internal static bool ViewsOnly(Sheet sheet)
        {
            if (sheet == null) return false;
            try
            {
                return sheet.AttributeSets.get_NameIsUsed(AutoDrawingService.ViewsOnlyAttribute);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

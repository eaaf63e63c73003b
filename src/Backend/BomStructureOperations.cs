using System;
using System.Collections.Generic;
using BrareTro.Backend.AutoDrawing;
using BrareTro.Ui;
using Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    /// The BOM structure of the components selected in the active assembly: what they have in
    /// common, and setting a new one on all of them.
    /// </summary>
    public static class BomStructureOperations
    {
        /// <summary>The structures a component can be given, in the order they are offered.</summary>
        public static readonly IReadOnlyList<BOMStructureEnum> Choices = new[]
        {
            BOMStructureEnum.kNormalBOMStructure,
            BOMStructureEnum.kPhantomBOMStructure,
            BOMStructureEnum.kReferenceBOMStructure,
            BOMStructureEnum.kPurchasedBOMStructure,
            BOMStructureEnum.kInseparableBOMStructure
        };

        /// <summary>
        /// The components selected in the document when it is an assembly; a selected face
        /// counts as its component. Empty for any other document.
        /// </summary>
        public static List<ComponentOccurrence> SelectedOccurrences(Document document)
        {
            var occurrences = new List<ComponentOccurrence>();
            var assembly = document as AssemblyDocument;
            if (assembly == null) return occurrences;

            SelectSet selection = assembly.SelectSet;
            for (int i = 1; i <= selection.Count; i++)
            {
                ComponentOccurrence occurrence = VisibilityOperations.AsOccurrence(selection[i]);
                if (occurrence != null && !occurrences.Contains(occurrence)) occurrences.Add(occurrence);
            }
            return occurrences;
        }

        /// <summary>The structure every component has, or null when they differ or none is readable.</summary>
        public static BOMStructureEnum? Common(List<ComponentOccurrence> occurrences)
        {
            BOMStructureEnum? common = null;
            if (occurrences == null) return null;

            foreach (ComponentOccurrence occurrence in occurrences)
            {
                BOMStructureEnum structure;
                try { structure = occurrence.BOMStructure; }
                catch (Exception) { return null; }

                if (common == null) common = structure;
                else if (common.Value != structure) return null;
            }
            return common;
        }

        /// <summary>Gives every component the structure; says how many took it.</summary>
        public static OperationResult Apply(List<ComponentOccurrence> occurrences, BOMStructureEnum structure)
        {
            if (occurrences == null || occurrences.Count == 0)
                return OperationResult.Fail(UiLanguage.T("Select the components first."));

            int changed = 0;
            var refused = new List<string>();
            foreach (ComponentOccurrence occurrence in occurrences)
            {
                try
                {
                    occurrence.BOMStructure = structure;
                    changed++;
                }
                catch (Exception error)
                {
                    refused.Add(NameOf(occurrence) + ": " + error.Message);
                }
            }

            string what = BatchDrawingFilter.Describe(structure);
            if (refused.Count == 0)
                return OperationResult.Success(UiLanguage.F("BOM structure set to {0} on {1} component(s).", what, changed));
            if (changed == 0)
                return OperationResult.Fail(UiLanguage.F("BOM structure not set to {0}: {1}", what, string.Join("; ", refused)));
            return OperationResult.Fail(UiLanguage.F("BOM structure set to {0} on {1} component(s), refused by {2}: {3}",
                what, changed, refused.Count, string.Join("; ", refused)));
        }

        private static string NameOf(ComponentOccurrence occurrence)
        {
            try { return occurrence.Name; }
            catch (Exception) { return "?"; }
        }
    }
}

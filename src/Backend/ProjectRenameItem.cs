/*
 * Holds one row of a rename plan: where the file is, its current and proposed names, its place in
 * the hierarchy and numbering, flags for its kind, a status and a bag of custom properties.
 * FinalName decides which name applies and falls back to the current name for excluded or unnamed
 * rows.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BrareTro.Backend
{
    public sealed class ProjectRenameItem
    {
        /// <summary>
        /// Keys compare case-insensitively, so "Title" and "TITLE" reach one entry, and Properties
        /// hands out this same dictionary rather than a new one.
        /// </summary>
        private readonly Dictionary<string, string> _properties =
            new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        public int SubAssemblyNumber1 { get; set; }
        public int SubAssemblyNumber2 { get; set; }
        public string CurrentPath { get; set; }
        public string CurrentName { get; set; }
        public string ProposedName { get; set; }
        public string FinalName
        {
            get
            {
                // Skipped rows, and rows not yet given a name, keep their current name.
                if (!Included || string.IsNullOrEmpty(ProposedName)) return CurrentName;
                return ProposedName;
            }
        }
        public override string ToString()
        {
            // Unlike FinalName this ignores Included, so an excluded row still shows its proposed
            // name; when both names are null it yields an empty string.
            return ProposedName ?? CurrentName ?? string.Empty;
        }
        public string Hierarchy { get; set; } = "1";
        public int Level { get; set; } = 1;
        public int AssemblyNumber { get; set; } = 1;
        public int PartNumber { get; set; } = 1;
        public int BasePartNumber { get; set; } = 1;
        public bool Included { get; set; } = true;
        public bool IsAssembly { get; set; }
        public bool IsWelded { get; set; }
        public bool IsSheetMetal { get; set; }
        public bool IsMirrored { get; set; }
        public bool IsStandard { get; set; }
        public string DrawingPath { get; set; }
        public bool Missing { get; set; }
        public string Status { get; set; } = "OK";
        public Dictionary<string, string> Properties => _properties;

        public bool IsFrameMember { get; set; }

        public string FramePath { get; set; }

        public bool IsPurchased { get; set; }
    }
}

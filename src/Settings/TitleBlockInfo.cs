/*
 * Holds the text for the title block fields with their defaults, and stores all of them as one
 * pipe-separated string. Serialize writes the eleven fields in a fixed order and replaces any "|"
 * with "/", so a value can never add a separator. Deserialize reads them back by position and
 * trims each one. Clone round-trips through both methods.
 */
using System;

namespace BrareTro.Settings
{
    /// <summary>
    /// The values stamped into the fields of the title block.
    /// </summary>
    public sealed class TitleBlockInfo
    {
        public TitleBlockInfo()
        {
            LegalOwner = string.Empty;
            DocumentType = "DESIGN REVIEW REPORT";
            DocumentStatus = "DRAFT";
            // The creator defaults to the name of the current Windows user.
            Creator = Environment.UserName ?? string.Empty;
            ApprovedBy = string.Empty;
            ResponsibleDepartment = string.Empty;
            TechnicalReference = string.Empty;
            LanguageCode = "en";
            IdentificationNumber = string.Empty;
            Revision = "A";
            CopyrightNotice = string.Empty;
        }

        public string LegalOwner { get; set; }
        public string IdentificationNumber { get; set; }
        public string DocumentType { get; set; }
        public string DocumentStatus { get; set; }
        public string Creator { get; set; }
        public string ApprovedBy { get; set; }
        public string ResponsibleDepartment { get; set; }
        public string TechnicalReference { get; set; }
        public string LanguageCode { get; set; }
        public string Revision { get; set; }
        public string CopyrightNotice { get; set; }

        public string Serialize()
        {
            // This order must match the positions Deserialize reads. Reordering it would shift the
            // values in every saved string.
            return string.Join("|", new string[]
            {
                Escape(LegalOwner), Escape(IdentificationNumber), Escape(DocumentType),
                Escape(DocumentStatus), Escape(Creator), Escape(ApprovedBy),
                Escape(ResponsibleDepartment), Escape(TechnicalReference),
                Escape(LanguageCode), Escape(Revision), Escape(CopyrightNotice)
            });
        }

        public static TitleBlockInfo Deserialize(string raw)
        {
            var info = new TitleBlockInfo();
            // Null, empty or whitespace input yields a fresh object with all defaults.
            if (string.IsNullOrWhiteSpace(raw)) return info;
            var parts = raw.Split('|');
            // Missing trailing parts keep their defaults, and parts beyond the eleventh are
            // ignored.
            if (parts.Length > 0) info.LegalOwner = parts[0].Trim();
            if (parts.Length > 1) info.IdentificationNumber = parts[1].Trim();
            // DocumentType, DocumentStatus, LanguageCode and Revision keep their defaults when the
            // stored part is blank. For example, "Owner|42||" still leaves DocumentType as "DESIGN
            // REVIEW REPORT". The other fields accept a blank value.
            if (parts.Length > 2 && parts[2].Trim().Length > 0) info.DocumentType = parts[2].Trim();
            if (parts.Length > 3 && parts[3].Trim().Length > 0) info.DocumentStatus = parts[3].Trim();
            if (parts.Length > 4) info.Creator = parts[4].Trim();
            if (parts.Length > 5) info.ApprovedBy = parts[5].Trim();
            if (parts.Length > 6) info.ResponsibleDepartment = parts[6].Trim();
            if (parts.Length > 7) info.TechnicalReference = parts[7].Trim();
            if (parts.Length > 8 && parts[8].Trim().Length > 0) info.LanguageCode = parts[8].Trim();
            if (parts.Length > 9 && parts[9].Trim().Length > 0) info.Revision = parts[9].Trim();
            if (parts.Length > 10) info.CopyrightNotice = parts[10].Trim();
            return info;
        }

        public TitleBlockInfo Clone()
        {
            // The copy can differ from the original. Values are trimmed, "|" becomes "/", null
            // becomes empty, and blank DocumentType, DocumentStatus, LanguageCode or Revision
            // revert to their defaults.
            return Deserialize(Serialize());
        }

        private static string Escape(string value)
        {
            // The replacement is one-way: Deserialize does not turn "/" back into "|".
            return (value ?? string.Empty).Replace("|", "/");
        }
    }
}

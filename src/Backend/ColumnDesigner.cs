using System.Collections.Generic;

namespace BrareTro.Backend
{
    /// <summary>One reported problem found by an audit.</summary>
    public sealed class AuditFinding
    {
        /// <summary>Human label of the component.</summary>
        public string Component { get; set; }

        /// <summary>The file the component resolves to.</summary>
        public string File { get; set; }

        /// <summary>Short finding category.</summary>
        public string Issue { get; set; }

        /// <summary>Why it's flagged, in one sentence.</summary>
        public string Detail { get; set; }

        /// <summary>The occurrence the finding refers to.</summary>
        public Inventor.ComponentOccurrence Occurrence { get; set; }
    }

    /// <summary>
    /// Result of one audit pass: what was checked, what was found, and the
    /// offending occurrences collected together.
    /// </summary>
    public sealed class AuditResult
    {
        public AuditResult(string title)
        {
            Title = title;
            Findings = new List<AuditFinding>();
            Offenders = new List<Inventor.ComponentOccurrence>();
        }

        /// <summary>Display title for the panel.</summary>
        public string Title { get; private set; }

        /// <summary>How many distinct child instances were actually examined.</summary>
        public int Examined { get; set; }

        public List<AuditFinding> Findings { get; private set; }

        /// <summary>The offending occurrences.</summary>
        public List<Inventor.ComponentOccurrence> Offenders { get; private set; }

        /// <summary>True when the pass found nothing at all.</summary>
        public bool Clean { get { return Findings.Count == 0; } }

        /// <summary>One-line summary for a chat reply or a panel.</summary>
        public string Summarize()
        {
            if (!Clean)
                return Ui.UiLanguage.F("{0} finding(s) in {1} component(s) checked.",
                                       Findings.Count, Examined);
            return Ui.UiLanguage.F("{0} component(s) checked — nothing found.",
                                   Examined);
        }
    }
}

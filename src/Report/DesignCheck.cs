using System.Collections.Generic;

namespace BrareTro.Report
{
    /// <summary>How much a design report finding matters; printed in the report's severity column.</summary>
    public enum IssueSeverity
    {
        Info,
        Warning,
        Error
    }

    /// <summary>One check of the design report: its category, what it looks for, and its findings on a document.</summary>
    public interface IDesignCheck
    {
        string Category { get; }

        string Description { get; }

        IEnumerable<DesignIssue> Run(Inventor.Document document);
    }
}

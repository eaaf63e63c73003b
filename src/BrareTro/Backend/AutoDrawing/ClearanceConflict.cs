namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// A violated clearance rule.
    /// </summary>
    public sealed class ClearanceConflict
    {
        internal ClearanceConflict(string rule, string message, bool serious = true)
        {
            Rule = rule;
            Message = message;
            Serious = serious;
        }

        /// <summary>The rule name.</summary>
        public string Rule { get; private set; }

        /// <summary>A human-readable description of the conflict.</summary>
        public string Message { get; private set; }

        /// <summary>True for a hard conflict; false for a soft rule.</summary>
        public bool Serious { get; private set; }
    }
}

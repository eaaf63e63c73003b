/*
 * Holds one rule finding as a fixed id, level and message, and formats it as one line led by a
 * fixed label for its level.
 */
namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// One rule violation and its severity.
    /// </summary>
    public sealed class RuleFinding
    {
        public RuleFinding(string id, RuleLevel level, string message)
        {
            // Null id and message are stored as empty strings, so the properties are never null.
            Id = id ?? string.Empty;
            Level = level;
            Message = message ?? string.Empty;
        }
        public string Id { get; private set; }
        public RuleLevel Level { get; private set; }
        public string Message { get; private set; }

        public override string ToString()
        {
            return Describe(Level) + " " + Id + ": " + Message;
        }

        /// <summary>
        /// Warning and Error each get their own label; any other level, including a value outside
        /// the enum, gets the default label.
        /// </summary>
        public static string Describe(RuleLevel level)
        {
            switch (level)
            {
                case RuleLevel.Warning: return "UYARI";
                case RuleLevel.Error:   return "HATA";
                default:                return "ÖNERİ";
            }
        }
    }
}

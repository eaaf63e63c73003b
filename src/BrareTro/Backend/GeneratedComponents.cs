using System;
using System.Text.RegularExpressions;
using Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    /// A frame's members get an <c>- ID&lt;id&gt;</c> bare-name suffix and its skeleton is
    /// named <c>Skeleton_&lt;id&gt;</c>. Generated parts are attributable to their group two ways:
    /// the id suffix on the name, or the document interest.
    /// </summary>
    public static class GeneratedComponents
    {
        // Frame Generator's GUID, the same everywhere.
        public const string FrameGeneratorId = "{AC211AE0-A7A5-4589-916D-81C529DA6D17}";
        public const string DesignAcceleratorId = "{BB8FE430-83BF-418D-8DF9-9B323D3DB9B9}";

        static readonly Regex MemberId = new Regex(@" - ID([0-9A-Za-z]+)$");
        static readonly Regex SkeletonId = new Regex(@"^Skeleton_([0-9A-Za-z]+)$", RegexOptions.IgnoreCase);

        public static bool IsDesignAccelerator(Document document) { return InterestOf(document, DesignAcceleratorId) != null; }

        /// <summary>The name of the Frame Generator interest on this document, or null when this
        /// document is not a frame member.</summary>
        public static string FrameRole(Document document) { return InterestOf(document, FrameGeneratorId); }

        public static string FrameIdOf(string bareName)
        {
            if (string.IsNullOrEmpty(bareName)) return null;
            var m = MemberId.Match(bareName);
            if (m.Success) return m.Groups[1].Value;
            m = SkeletonId.Match(bareName);
            return m.Success ? m.Groups[1].Value : null;
        }

        public static string WithFrameId(string bareName, string frameId)
        {
            if (SkeletonId.IsMatch(bareName ?? string.Empty)) return "Skeleton_" + frameId;
            if (MemberId.IsMatch(bareName ?? string.Empty)) return MemberId.Replace(bareName, " - ID" + frameId);
            return (bareName ?? string.Empty) + " - ID" + frameId;
        }

        public static string NewFrameId()
        {
            // Short alphanumeric ids; 6 hex chars is plenty of headroom for a few frames.
            return Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        // The generated-document interest whose client id matches, compared case-insensitively.
        static string InterestOf(Document document, string clientId)
        {
            if (document == null) return null;
            try
            {
                foreach (DocumentInterest i in document.DocumentInterests)
                    if (i.InterestType == DocumentInterestTypeEnum.kGeneratedDocumentInterest &&
                        string.Equals(i.ClientId, clientId, StringComparison.OrdinalIgnoreCase))
                        return string.IsNullOrEmpty(i.Name) ? "?" : i.Name;
            }
            catch (Exception) { /* a document whose interests will not enumerate is not one we manage */ }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;

namespace BrareTro.Licensing
{
    /// <summary>
    /// The latest release the update server names, read from its <c>key=value</c> lines: <c>version</c>
    /// (e.g. 1.2.0 or 1.2.0-beta), <c>display</c>, <c>notes</c> (<c>\n</c> for a line break) and <c>url</c>
    /// of the setup download.
    /// </summary>
    public sealed class UpdateInfo
    {
        private UpdateInfo() { }

        /// <summary>The version as the server wrote it, e.g. "1.2.0" or "1.2.0-beta".</summary>
        public string Version { get; private set; }

        /// <summary>The version as shown to the user.</summary>
        public string Display { get; private set; }

        public string Notes { get; private set; }

        /// <summary>The setup download.</summary>
        public string Url { get; private set; }

        /// <summary>The release the text names; null when it lacks a readable version or a download url.</summary>
        internal static UpdateInfo Parse(string text)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in (text ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }

            string version, display, notes, url;
            values.TryGetValue("version", out version);
            values.TryGetValue("url", out url);
            if (UpdateCheck.Numeric(version) == null || string.IsNullOrEmpty(url)) return null;
            values.TryGetValue("display", out display);
            values.TryGetValue("notes", out notes);
            return new UpdateInfo
            {
                Version = version,
                Display = string.IsNullOrEmpty(display) ? version : display,
                Notes = (notes ?? string.Empty).Replace("\\n", Environment.NewLine),
                Url = url
            };
        }
    }
}

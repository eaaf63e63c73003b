/*
 * Holds INI settings in memory as a map from section to key to value, in which section names and
 * keys both compare case-insensitively, so "Bom" and "BOM" name one section. Load fills the map
 * from disk, and the Get and Set methods read and change it. Nothing reaches the file until Save,
 * which rewrites the whole file in sorted order and then reads it back to confirm the write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareTro.Settings
{
    // ---------------------------------------------------------------------
    //  Settings file
    // ---------------------------------------------------------------------
    /// <summary>
    /// A small INI reader/writer with case-insensitive sections and keys.
    /// </summary>
    public sealed class IniFile
    {
        public string Path { get; private set; }

        private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            Path = path;
        }

        public static IniFile Load(string path)
        {
            IniFile ini = new IniFile(path);
            // A blank or missing path still returns an empty instance that keeps the path, so a
            // later Save creates the file.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return ini;

            // Keys that appear before any section header are stored under the empty section name.
            string current = string.Empty;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                // Lines starting with ; or # are dropped, so hand-written comments do not survive
                // a Save.
                if (line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal) || line.StartsWith("#", StringComparison.Ordinal)) continue;

                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    // A header of "[]" gives the empty section name, which is also how Save writes
                    // that section, so keys stored outside any section round-trip.
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int equals = line.IndexOf('=');
                if (equals <= 0) continue;

                string key = line.Substring(0, equals).Trim();
                // Only the first '=' splits the line, so "a = b = c" gives key "a" and value "b =
                // c"; when a key repeats in one section, the last value wins.
                string value = line.Substring(equals + 1).Trim();
                ini.Set(current, key, value);
            }
            return ini;
        }

        public void Save()
        {
            // Serialize straight into a string and replace the file wholesale.
            if (string.IsNullOrWhiteSpace(Path)) return;

            string directory = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) Directory.CreateDirectory(directory);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("; BrareTro settings");
            sb.AppendLine("; This file is written by the add-in but is safe to edit by hand.");
            sb.AppendLine();

            // Sections and keys are sorted case-insensitively, so the output order does not depend
            // on insertion order; empty sections are not written.
            foreach (KeyValuePair<string, Dictionary<string, string>> section in _sections.OrderBy(s => s.Key, StringComparer.OrdinalIgnoreCase))
            {
                if (section.Value.Count == 0) continue;
                sb.AppendLine("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> kv in section.Value.OrderBy(e => e.Key, StringComparer.OrdinalIgnoreCase))
                {
                    sb.AppendLine(kv.Key + "=" + kv.Value);
                }
                sb.AppendLine();
            }

            string content = sb.ToString();
            // This encoding writes a UTF-8 byte order mark, which ReadAllText with Encoding.UTF8
            // detects and strips, so the comparison below sees only the text.
            File.WriteAllText(Path, content, new UTF8Encoding(true));

            // Fail loudly instead of silently: verify what landed on disk.
            string readBack = File.ReadAllText(Path, Encoding.UTF8);
            if (!string.Equals(readBack, content, StringComparison.Ordinal))
            {
                // Callers must expect this IOException, or any exception from the write itself;
                // the values held in memory stay as they were either way.
                throw new IOException("Settings were written to " + Path + " but reading the file back did not return what was written.");
            }
        }

        public void Set(string section, string key, string value)
        {
            // A blank key is ignored, a null section maps to the empty section, and a null value
            // is stored as an empty string.
            if (string.IsNullOrWhiteSpace(key)) return;
            section = section ?? string.Empty;
            Dictionary<string, string> bucket;
            if (!_sections.TryGetValue(section, out bucket))
            {
                bucket = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _sections[section] = bucket;
            }
            bucket[key] = value ?? string.Empty;
        }

        public string GetString(string section, string key, string fallback = "")
        {
            Dictionary<string, string> bucket;
            if (!_sections.TryGetValue(section ?? string.Empty, out bucket)) return fallback;
            string value;
            return bucket.TryGetValue(key, out value) ? value : fallback;
        }

        public bool GetBool(string section, string key, bool fallback)
        {
            // A null fallback separates a missing key from an empty value; bool.TryParse accepts
            // "true" or "false" in any letter case, so "1" or "yes" returns the fallback.
            string raw = GetString(section, key, null);
            if (raw == null) return fallback;
            bool value;
            return bool.TryParse(raw, out value) ? value : fallback;
        }

        public int GetInt(string section, string key, int fallback)
        {
            string raw = GetString(section, key, null);
            if (raw == null) return fallback;
            int value;
            // The Integer style allows surrounding whitespace and a sign but no decimal point, so
            // "12.0" returns the fallback.
            return int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        public void SetBool(string section, string key, bool value) { Set(section, key, value ? "true" : "false"); }
        public void SetInt(string section, string key, int value) { Set(section, key, value.ToString(CultureInfo.InvariantCulture)); }

        public IReadOnlyList<string> GetKeys(string section)
        {
            Dictionary<string, string> bucket;
            if (!_sections.TryGetValue(section ?? string.Empty, out bucket)) return new string[0];
            // Returns a sorted copy, so the caller can change the section while walking the list.
            return bucket.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public void ClearSection(string section)
        {
            _sections.Remove(section ?? string.Empty);
        }
    }
}

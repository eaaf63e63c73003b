/*
 * Works out the next unused file stem after an existing part's name. NextFreeName strips the
 * folder, the extension and any trailing revision tag. CounterFor then reads the counter the stem
 * is already written with: a numbered group, a one- or two-letter suffix, or a fresh two-digit
 * one. Counter keeps the text around that counter and its width, and Render writes a value back as
 * padded digits or through RenderLetters. Successive values are tried against .ipt and .iam files
 * in the same folder until one is free.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace BrareTro.Backend
{
    public static class PartNameSequence
    {
        /// <summary>
        /// Value is the counter read from the name; Render accepts any value, so callers add their
        /// step to it.
        /// </summary>
        private sealed class Counter
        {
            private readonly string _prefix;
            private readonly string _suffix;
            private readonly int _width;
            private readonly char _alphabetStart;

            public Counter(string prefix, string suffix, int value, int width, char alphabetStart)
            {
                _prefix = prefix;
                _suffix = suffix;
                _width = width;
                _alphabetStart = alphabetStart;
                Value = value;
            }

            public int Value { get; private set; }

            public string Render(int value)
            {
                // A '\0' alphabet marks a digit counter. The custom format "00" pads to the width
                // but never cuts, so 99 + 1 renders as 100.
                var counter = _alphabetStart == '\0'
                    ? value.ToString(new string('0', _width))
                    : RenderLetters(value, _width, _alphabetStart);
                return _prefix + counter + _suffix;
            }
        }

        private const int MaxSteps = 500;

        /// <summary>
        /// The lazy head makes num the first digit group that is followed only by all-zero groups.
        /// "Frame_05_000" gives head "Frame", num "05" and tail "_000", so the next name is
        /// "Frame_06_000".
        /// </summary>
        private static readonly Regex NumberedGroup = new Regex(
            @"^(?<head>.*?)_(?<num>\d+)(?<tail>(?:_0+)*)$",
            RegexOptions.CultureInvariant);

        private static readonly Regex LetterSuffix = new Regex(
            @"^(?<head>.*)_(?<alpha>[A-Za-z]{1,2})$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Matches tags such as "_rev", " Rev B" or "-REV12" at the end of the stem.
        /// </summary>
        private static readonly Regex RevisionSuffix = new Regex(
            @"[-_ ]rev ?[0-9A-Za-z]{0,3}$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static string NextFreeName(string existingPath, System.Func<string, bool> fileExists = null)
        {
            if (string.IsNullOrWhiteSpace(existingPath)) return null;
            if (fileExists == null) fileExists = System.IO.File.Exists;

            string folder;
            string bare;
            try
            {
                folder = System.IO.Path.GetDirectoryName(existingPath);
                bare = System.IO.Path.GetFileNameWithoutExtension(existingPath);
            }
            catch (System.Exception)
            {
                return null;
            }

            if (string.IsNullOrEmpty(bare)) return null;

            // Strip any trailing revision tag. It's metadata, not a part in the range,
            // and counting it as a number would silently jump past it.
            bare = RevisionSuffix.Replace(bare, string.Empty);
            if (bare.Length == 0) return null;

            var counter = CounterFor(bare);

            // A bare file name with no folder gets value + 1 without any existence check.
            if (string.IsNullOrEmpty(folder))
                return counter.Render(counter.Value + 1);

            // Tries at most MaxSteps values, and returns null when every one of them is taken.
            for (int step = 1; step <= MaxSteps; step++)
            {
                string candidate = counter.Render(counter.Value + step);
                if (!Taken(folder, candidate, fileExists))
                    return candidate;
            }

            return null;
        }

        // A stem is taken if a part or an assembly of that name already exists.
        private static bool Taken(string folder, string bareName, System.Func<string, bool> fileExists)
        {
            return fileExists(System.IO.Path.Combine(folder, bareName + ".ipt"))
                || fileExists(System.IO.Path.Combine(folder, bareName + ".iam"));
        }

        // Picks the counter the name is written with:
        // - a numbered group, keeping any trailing _000 groups as the suffix
        // - a one- or two-letter suffix
        private static Counter CounterFor(string bare)
        {
            Match m = NumberedGroup.Match(bare);
            if (m.Success)
            {
                string digits = m.Groups["num"].Value;
                int value;
                // A digit run too long for an int fails here and falls through. Digits never match
                // the letter suffix, so a name like "Part_99999999999" becomes
                // "Part_99999999999_01".
                if (int.TryParse(digits, out value))
                    return new Counter(m.Groups["head"].Value + "_", m.Groups["tail"].Value, value, digits.Length, '\0');
            }

            m = LetterSuffix.Match(bare);
            if (m.Success)
            {
                string letters = m.Groups["alpha"].Value;
                return new Counter(m.Groups["head"].Value + "_", string.Empty,
                    LetterValue(letters), letters.Length, char.IsLower(letters[0]) ? 'a' : 'A');
            }

            // No counter at all - start a two-digit one: _01, _02...
            return new Counter(bare + "_", string.Empty, 0, 2, '\0');
        }

        // A..Z = 0..25, read as base 26 over all letters.
        private static int LetterValue(string letters)
        {
            int value = 0;
            foreach (char ch in letters)
                value = value * 26 + (char.ToUpperInvariant(ch) - 'A');
            return value;
        }

        // The inverse of LetterValue, padded to the width it came in.
        private static string RenderLetters(int value, int width, char alphabetStart)
        {
            var sb = new StringBuilder();
            int remaining = value;
            for (int i = 0; i < width; i++)
            {
                // Within the given width the letters count in plain base 26: "AZ" reads as 25, and
                // 26 renders as "BA".
                sb.Insert(0, (char)(alphabetStart + remaining % 26));
                remaining /= 26;
            }

            // Widen past the given width when it isn't enough.
            while (remaining > 0)
            {
                // Extra letters use the bijective form, so "Z" (25) plus one becomes "AA" and does
                // not wrap back to "A".
                sb.Insert(0, (char)(alphabetStart + (remaining - 1) % 26));
                remaining = (remaining - 1) / 26;
            }

            return sb.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using BrareTro.Settings;

namespace BrareTro.Backend
{
    // Keeps a counter that is driven by a naming profile running past its last
    // used value, as found among the files already in the folder.
    public static class ProfileNameSequence
    {
        private const int MaxNumber = 9999;

        // Part, assembly and drawing files can all claim a name.
        private static readonly string[] Extensions = { ".ipt", ".iam", ".idw", ".dwg" };

        // Returns the profile's first name when none of its names is taken yet;
        // otherwise the name for the number after the highest one already taken,
        // or null when the range is used up.
        public static string Next(NamingProfile profile, NamingContext context,
            string folder, string currentName)
        {
            if (profile == null) throw new ArgumentNullException("profile");
            if (context == null) throw new ArgumentNullException("context");

            HashSet<string> taken = NamesIn(folder);

            // A profile can hold a number still, so keep the last name resolved and stop when
            // two steps agree.
            int lastUsed = 0;
            string firstName = null;
            string previousName = null;

            for (int number = 1; number <= MaxNumber; number++)
            {
                string name = NameFor(profile, context, number, currentName);
                if (number == 1) firstName = name;
                if (name == previousName) break;
                previousName = name;

                // The highest collision is remembered.
                if (taken.Contains(name)) lastUsed = number;
            }

            // No collision at all keeps the profile's own first name.
            if (lastUsed == 0) return firstName;

            // The range is used up.
            if (lastUsed >= MaxNumber) return null;

            // A profile whose names stopped changing has no free one left.
            string next = NameFor(profile, context, lastUsed + 1, currentName);
            return taken.Contains(next) ? null : next;
        }

        // Resolves the profile's name for the given number, keeping the leading
        // tokens of the current name that the profile locks.
        private static string NameFor(NamingProfile profile, NamingContext context, int number,
            string currentName)
        {
            context.PartNumber = number;
            string name = profile.DeriveName(context);
            return ProjectRenameOperations.KeepLeadingTokens(currentName, name,
                profile.LockFirstNDigits);
        }

        private static HashSet<string> NamesIn(string folder)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(folder)) return names;

            try
            {
                if (!Directory.Exists(folder)) return names;

                foreach (string file in Directory.EnumerateFiles(folder))
                {
                    string extension = Path.GetExtension(file);
                    if (Array.FindIndex(Extensions,
                            e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase)) < 0)
                    {
                        continue;
                    }

                    names.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            catch (Exception)
            {
                // An unreadable folder reserves no names.
            }

            return names;
        }
    }
}

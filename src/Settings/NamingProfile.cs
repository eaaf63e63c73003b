/*
 * Builds part and document numbers from an ordered list of segments and stores whole numbering
 * schemes as single strings. DeriveName walks a profile's segments in list order, and each
 * NamingSegment formats its value from the shared NamingContext and appends its own separator.
 * DeriveName then adds the mirror suffix and, after it, the zero-padded revision suffix.
 * Serialization nests three delimiters: "~" between a segment's fields, "^" between segments and
 * ";" between profile fields. Text fields are percent-escaped so that none of these characters
 * appear raw. CreateDefaultProfiles supplies five ready-made schemes with fixed ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BrareTro.Ui;

namespace BrareTro.Settings
{
    // ---------------------------------------------------------------------
    //  Naming segment
    // ---------------------------------------------------------------------
    /// <summary>A single building block of a hierarchical numbering scheme.</summary>
    public sealed class NamingSegment
    {
        /// <summary>
        /// Selects which context value Format uses; a stored integer with no matching case yields
        /// an empty value followed only by the separator.
        /// </summary>
        public SegmentKind Kind { get; set; }
        /// <summary>
        /// Literal text for ConstantText, and the fallback for ProjectCode, CompanyCode and
        /// IProperty when the context has no value.
        /// </summary>
        public string ConstantValue { get; set; } = string.Empty;
        /// <summary>
        /// Minimum digit count for the numeric kinds, and the width to which a purely numeric
        /// project code is zero-padded.
        /// </summary>
        public int Padding { get; set; } = 2;
        /// <summary>
        /// Appended after the value of every kind, including the last segment, which is why the
        /// preset schemes give their final segment an empty separator.
        /// </summary>
        public string Separator { get; set; } = "-";

        /// <summary>
        /// Document type codes; welded is tested first, then assembly, so a welded assembly gets
        /// WeldedCode even when IsAssembly is also set.
        /// </summary>
        public string WeldedCode { get; set; } = "01";
        public string NormalAssemblyCode { get; set; } = "02";
        public string PartCode { get; set; } = "03";

        /// <summary>
        /// Key looked up in the context's property dictionary for the IProperty kind.
        /// </summary>
        public string PropertyName { get; set; } = "Part Number";

        public NamingSegment Clone()
        {
            return new NamingSegment
            {
                Kind = Kind,
                ConstantValue = ConstantValue,
                Padding = Padding,
                Separator = Separator,
                WeldedCode = WeldedCode,
                NormalAssemblyCode = NormalAssemblyCode,
                PartCode = PartCode,
                PropertyName = PropertyName
            };
        }

        /// <summary>
        /// Returns the value followed by the separator; DeriveName concatenates these results with
        /// nothing in between.
        /// </summary>
        public string Format(NamingContext ctx)
        {
            string value = string.Empty;
            switch (Kind)
            {
                case SegmentKind.ConstantText:
                    value = ConstantValue ?? string.Empty;
                    break;
                case SegmentKind.ProjectCode:
                    // An empty context code falls back to ConstantValue, or to "PRJ" when that is
                    // null; a numeric code shorter than Padding is zero-padded, so "7" with
                    // padding 2 becomes "07", while "351" and codes with letters stay as they are.
                    value = string.IsNullOrEmpty(ctx.ProjectCode) ? (ConstantValue ?? "PRJ") : ctx.ProjectCode;
                    if (value.Length > 0 && value.Length < Padding && value.All(c => c >= '0' && c <= '9'))
                    {
                        value = value.PadLeft(Padding, '0');
                    }
                    break;
                case SegmentKind.CompanyCode:
                    value = string.IsNullOrEmpty(ctx.CompanyCode) ? (ConstantValue ?? string.Empty) : ctx.CompanyCode;
                    break;
                case SegmentKind.DocumentType:
                    if (ctx.IsWelded) value = WeldedCode ?? "01";
                    else if (ctx.IsAssembly) value = NormalAssemblyCode ?? "02";
                    else value = PartCode ?? "03";
                    break;
                case SegmentKind.AssemblyNumber:
                    // Math.Max keeps the format string valid when Padding is zero or negative; the
                    // D format pads but never truncates, so 25 with padding 3 gives "025" and 1234
                    // gives "1234".
                    value = ctx.AssemblyNumber.ToString("D" + Math.Max(1, Padding).ToString(), CultureInfo.InvariantCulture);
                    break;
                case SegmentKind.SubAssemblyNumber1:
                    value = ctx.SubAssemblyNumber1.ToString("D" + Math.Max(1, Padding).ToString(), CultureInfo.InvariantCulture);
                    break;
                case SegmentKind.SubAssemblyNumber2:
                    value = ctx.SubAssemblyNumber2.ToString("D" + Math.Max(1, Padding).ToString(), CultureInfo.InvariantCulture);
                    break;
                case SegmentKind.PartSequenceNumeric:
                    value = ctx.PartNumber.ToString("D" + Math.Max(1, Padding).ToString(), CultureInfo.InvariantCulture);
                    break;
                case SegmentKind.PartSequenceLetters:
                    value = NumberToLetters(ctx.PartNumber);
                    break;
                case SegmentKind.IProperty:
                    // When there is no dictionary or the key is absent, ConstantValue is used
                    // instead of the property.
                    if (ctx.Properties == null || !ctx.Properties.TryGetValue(PropertyName ?? string.Empty, out value))
                    {
                        value = ConstantValue ?? string.Empty;
                    }
                    break;
            }

            return value + (Separator ?? string.Empty);
        }

        /// <summary>
        /// Counts like spreadsheet columns, with no zero digit: 1 is A, 26 is Z and 27 is AA; zero
        /// and negative numbers also give A, so 0 and 1 share a letter.
        /// </summary>
        private static string NumberToLetters(int number)
        {
            if (number <= 0) return "A";
            string result = string.Empty;
            while (number > 0)
            {
                // Decrementing first maps remainders 0 to 25 onto A to Z; for 28, 27 % 26 gives B
                // and 27 / 26 leaves 1, then 0 % 26 gives A, producing "AB".
                number--;
                result = ((char)('A' + (number % 26))).ToString() + result;
                number /= 26;
            }
            return result;
        }

        public string Serialize()
        {
            // Eight fields in a fixed order: the kind as an integer, constant, padding, separator,
            // the three document codes and the property name; Deserialize reads them back by these
            // positions.
            return string.Join("~",
                ((int)Kind).ToString(CultureInfo.InvariantCulture),
                Escape(ConstantValue),
                Padding.ToString(CultureInfo.InvariantCulture),
                Escape(Separator),
                Escape(WeldedCode),
                Escape(NormalAssemblyCode),
                Escape(PartCode),
                Escape(PropertyName));
        }

        public static NamingSegment Deserialize(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string[] p = raw.Split('~');
            // A string with fewer than four fields, and so no separator, returns null, and the
            // profile loader then drops it.
            if (p.Length < 4) return null;

            int kind;
            // A kind or padding that fails to parse becomes 0; any padding of 0 or below, parsed
            // or not, is reset to 2.
            int.TryParse(p[0], out kind);
            int padding;
            int.TryParse(p[2], out padding);
            if (padding <= 0) padding = 2;

            return new NamingSegment
            {
                Kind = (SegmentKind)kind,
                ConstantValue = Unescape(p[1]),
                Padding = padding,
                Separator = Unescape(p[3]),
                WeldedCode = p.Length > 4 ? Unescape(p[4]) : "01",
                NormalAssemblyCode = p.Length > 5 ? Unescape(p[5]) : "02",
                PartCode = p.Length > 6 ? Unescape(p[6]) : "03",
                PropertyName = p.Length > 7 ? Unescape(p[7]) : "Part Number"
            };
        }

        private static string Escape(string s)
        {
            string raw = s ?? string.Empty;
            // EscapeDataString percent-encodes characters such as ';' and '^' but can leave '~' as
            // an unreserved character, so '~' is replaced explicitly to keep it from splitting the
            // segment string.
            return Uri.EscapeDataString(raw).Replace("~", "%7E");
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s ?? string.Empty);
        }
    }

    // ---------------------------------------------------------------------
    //  Naming context
    // ---------------------------------------------------------------------
    /// <summary>
    /// All of the information needed to derive a part or document number,
    /// collected in one place.
    /// </summary>
    public sealed class NamingContext
    {
        public string CompanyCode { get; set; } = "BrareTro";
        public string ProjectCode { get; set; } = "351";
        /// <summary>
        /// With these defaults (assembly 1, part 1, no sub-assembly numbers, revision 0 and no
        /// flags set), an untouched context derives an unmirrored, unrevised part name.
        /// </summary>
        public int AssemblyNumber { get; set; } = 1;
        public int SubAssemblyNumber1 { get; set; } = 0;
        public int SubAssemblyNumber2 { get; set; } = 0;
        public int PartNumber { get; set; } = 1;
        public bool IsAssembly { get; set; }
        public bool IsWelded { get; set; }
        public bool IsSheetMetal { get; set; }
        public bool IsMirrored { get; set; }
        public int Revision { get; set; } = 0;
        /// <summary>
        /// Keys compare case-insensitively, so a segment asking for "part number" finds "Part
        /// Number"; assigning a different dictionary brings that dictionary's own comparer instead.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    // ---------------------------------------------------------------------
    //  Naming profile
    // ---------------------------------------------------------------------
    public sealed class NamingProfile
    {
        /// <summary>
        /// Each new profile gets a random 32-hex-digit id; Clone and Deserialize overwrite it with
        /// the copied or stored id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "New Profile";
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Appended after the segments when the context is mirrored; an empty value leaves mirrored
        /// names unmarked.
        /// </summary>
        public string MirrorSuffix { get; set; } = "-MIR";

        /// <summary>
        /// Appended together with a zero-padded revision number when a
        /// revision is applied, e.g. "-REV01".
        /// </summary>
        public string RevisionSuffix { get; set; } = DefaultRevisionSuffix;

        public const string DefaultRevisionSuffix = "-REV";

        /// <summary>Zero-padded width of the revision number <see cref="NextRevisionName"/> appends.</summary>
        public const int RevisionDigits = 2;

        public bool AllowStandardParts { get; set; } = false;

        public bool IncludeDrawings { get; set; } = true;

        public int LockFirstNDigits { get; set; } = 0;

        /// <summary>
        /// Get-only, so the list instance itself never changes; segments are added, removed or
        /// reordered in place, and DeriveName formats them in this order.
        /// </summary>
        public List<NamingSegment> Segments { get; } = new List<NamingSegment>();

        public NamingProfile Clone()
        {
            NamingProfile copy = new NamingProfile
            {
                Id = Id,
                Name = Name,
                Description = Description,
                MirrorSuffix = MirrorSuffix,
                RevisionSuffix = RevisionSuffix,
                AllowStandardParts = AllowStandardParts,
                IncludeDrawings = IncludeDrawings,
                LockFirstNDigits = LockFirstNDigits
            };
            // Each segment is cloned, so editing the copy's segments leaves this profile
            // unchanged; the id is copied too, so both profiles carry the same id.
            foreach (NamingSegment seg in Segments) copy.Segments.Add(seg.Clone());
            return copy;
        }

        /// <summary>
        /// With the first default profile, company "BrareTro", project "351", assembly 25, part 304
        /// and no sub-assemblies give "BrareTro-351-03_25_00_00_304".
        /// </summary>
        public string DeriveName(NamingContext ctx)
        {
            StringBuilder sb = new StringBuilder();
            foreach (NamingSegment segment in Segments)
            {
                sb.Append(segment.Format(ctx));
            }

            string finalName = sb.ToString();
            // The mirror suffix comes before the revision suffix, so a mirrored first revision
            // ends in "-MIR-REV01".
            if (ctx.IsMirrored && !string.IsNullOrEmpty(MirrorSuffix))
            {
                finalName += MirrorSuffix;
            }

            // A revision of 0 or below adds nothing; revision 1 adds "-REV01" and revision 123
            // adds "-REV123", since the D format does not truncate.
            if (ctx.Revision > 0 && !string.IsNullOrEmpty(RevisionSuffix))
            {
                finalName += RevisionSuffix + ctx.Revision.ToString("D" + RevisionDigits.ToString(), CultureInfo.InvariantCulture);
            }

            return finalName;
        }

        /// <summary>
        /// Appends "<see cref="RevisionSuffix"/>01" to a name without a revision,
        /// or increments the revision number already at its end. Returns null if
        /// the profile has no revision suffix (revisioning disabled), the name is
        /// empty, or the number cannot be incremented.
        /// </summary>
        public string NextRevisionName(string name)
        {
            if (string.IsNullOrEmpty(RevisionSuffix) || string.IsNullOrEmpty(name))
            {
                return null;
            }

            // The lazy base and the end anchor make the pattern match only when the name ends with
            // the suffix followed by digits; the escaped suffix matches in any letter case.
            Match match = Regex.Match(name, "^(?<base>.*?)" + Regex.Escape(RevisionSuffix) + "(?<number>[0-9]+)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (!match.Success)
            {
                // No trailing revision is present, so "ABC" becomes "ABC-REV01".
                return name + RevisionSuffix + 1.ToString("D" + RevisionDigits.ToString(), CultureInfo.InvariantCulture);
            }

            string digits = match.Groups["number"].Value;
            int next;
            // A number too large for an int, or any number of 999999 or more, gives null instead
            // of a next revision.
            if (!int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out next) || next >= 999999)
            {
                return null;
            }

            // Keep the suffix exactly as it is written in the name.
            string prefix = name.Substring(0, match.Groups["base"].Length + (name.Length - match.Groups["base"].Length - digits.Length));
            // The new number keeps at least the old digit count, so "ABC-rev07" becomes
            // "ABC-rev08" and "X-REV009" becomes "X-REV010".
            return match.Groups["base"].Value + prefix.Substring(match.Groups["base"].Length, prefix.Length - match.Groups["base"].Length) + (next + 1).ToString("D" + Math.Max(RevisionDigits, digits.Length).ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keys are translated labels, and each value comes from a fresh context with assembly 25
        /// and part 304 or 0; with the first default profile, the normal assembly reads
        /// "BrareTro-351-02_25_00_00_000" and the welded one reads "BrareTro-351-01_25_01_00_000".
        /// </summary>
        public Dictionary<string, string> GenerateSampleNames(string companyCode = "BrareTro", string projectCode = "351")
        {
            var samples = new Dictionary<string, string>();

            // Assembly
            samples[UiLanguage.T("Normal Assembly")] = DeriveName(new NamingContext
            {
                CompanyCode = companyCode,
                ProjectCode = projectCode,
                IsAssembly = true,
                IsWelded = false,
                AssemblyNumber = 25,
                SubAssemblyNumber1 = 0,
                SubAssemblyNumber2 = 0,
                PartNumber = 0
            });

            // Welded assembly
            samples[UiLanguage.T("Welded Assembly")] = DeriveName(new NamingContext
            {
                CompanyCode = companyCode,
                ProjectCode = projectCode,
                IsAssembly = true,
                IsWelded = true,
                AssemblyNumber = 25,
                SubAssemblyNumber1 = 1,
                SubAssemblyNumber2 = 0,
                PartNumber = 0
            });

            // Part
            samples[UiLanguage.T("Part")] = DeriveName(new NamingContext
            {
                CompanyCode = companyCode,
                ProjectCode = projectCode,
                IsAssembly = false,
                IsWelded = false,
                AssemblyNumber = 25,
                SubAssemblyNumber1 = 0,
                SubAssemblyNumber2 = 0,
                PartNumber = 304
            });

            // Mirrored Part
            samples[UiLanguage.T("Mirrored Part")] = DeriveName(new NamingContext
            {
                CompanyCode = companyCode,
                ProjectCode = projectCode,
                IsAssembly = false,
                IsWelded = false,
                IsMirrored = true,
                AssemblyNumber = 25,
                SubAssemblyNumber1 = 0,
                SubAssemblyNumber2 = 0,
                PartNumber = 304
            });

            // The revised sample is added only when revisioning is on, because without a suffix
            // DeriveName would repeat the plain part name.
            if (!string.IsNullOrEmpty(RevisionSuffix))
            {
                samples[UiLanguage.T("Revised Part")] = DeriveName(new NamingContext
                {
                    CompanyCode = companyCode,
                    ProjectCode = projectCode,
                    IsAssembly = false,
                    AssemblyNumber = 25,
                    PartNumber = 304,
                    Revision = 1
                });
            }

            return samples;
        }

        public string Serialize()
        {
            // Segment strings are not escaped a second time; their text fields are already
            // percent-encoded, so they hold no raw '^' or ';'.
            List<string> segParts = new List<string>();
            foreach (NamingSegment segment in Segments) segParts.Add(segment.Serialize());
            string body = string.Join("^", segParts);

            // RevisionSuffix is written last, so a string with only eight fields still loads, and
            // Deserialize supplies the default suffix.
            return string.Join(";",
                Escape(Id), Escape(Name), Escape(Description), Escape(MirrorSuffix),
                AllowStandardParts ? "1" : "0", IncludeDrawings ? "1" : "0",
                LockFirstNDigits.ToString(CultureInfo.InvariantCulture), body, Escape(RevisionSuffix));
        }

        public static NamingProfile Deserialize(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string[] p = raw.Split(';');
            // The first seven fields, up to the digit-lock count, are required; the segment list
            // and the revision suffix may be missing.
            if (p.Length < 7) return null;

            NamingProfile profile = new NamingProfile
            {
                Id = Unescape(p[0]),
                Name = Unescape(p[1]),
                Description = Unescape(p[2]),
                MirrorSuffix = Unescape(p[3]),
                AllowStandardParts = p[4] == "1",
                IncludeDrawings = p[5] == "1"
            };

            int lockDigits;
            // A value that fails to parse keeps the default of 0.
            if (int.TryParse(p[6], out lockDigits)) profile.LockFirstNDigits = lockDigits;

            if (p.Length > 7 && !string.IsNullOrWhiteSpace(p[7]))
            {
                // Segment strings that fail to parse are skipped, so a profile can load with fewer
                // segments than it was saved with.
                foreach (string part in p[7].Split('^'))
                {
                    NamingSegment segment = NamingSegment.Deserialize(part);
                    if (segment != null) profile.Segments.Add(segment);
                }
            }

            // A ninth field that is present but empty keeps an empty suffix, which turns
            // revisioning off; only an absent field restores "-REV".
            profile.RevisionSuffix = p.Length > 8 ? Unescape(p[8]) : DefaultRevisionSuffix;

            return profile;
        }

        private static string Escape(string s)
        {
            string raw = s ?? string.Empty;
            // The same escaping as the segments use, so a name or suffix containing ';', '^' or
            // '~' cannot split the profile string.
            return Uri.EscapeDataString(raw).Replace("~", "%7E");
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s ?? string.Empty);
        }

        public static List<NamingProfile> CreateDefaultProfiles()
        {
            // Every call builds new instances, while the ids below stay the same across calls.
            var profiles = new List<NamingProfile>();

            // 1. Standard Hierarchical Scheme (7-Digit: Depth-Sequence)
            NamingProfile defaultProfile = new NamingProfile
            {
                Id = "hierarchy_7digit",
                Name = "Hierarchy Standard 7-Digit",
                Description = "7-segment hierarchical scheme: Company-Project-Type_Assy_Sub1_Sub2_Part-MIR",
                MirrorSuffix = "-MIR",
                IncludeDrawings = true,
                AllowStandardParts = false,
                LockFirstNDigits = 4
            };
            defaultProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.CompanyCode, ConstantValue = "BrareTro", Separator = "-" });
            defaultProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.ProjectCode, ConstantValue = "351", Separator = "-" });
            defaultProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.DocumentType, WeldedCode = "01", NormalAssemblyCode = "02", PartCode = "03", Separator = "_" });
            defaultProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.AssemblyNumber, Padding = 2, Separator = "_" });
            defaultProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.SubAssemblyNumber1, Padding = 2, Separator = "_" });
            defaultProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.SubAssemblyNumber2, Padding = 2, Separator = "_" });
            defaultProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.PartSequenceNumeric, Padding = 3, Separator = "" });
            profiles.Add(defaultProfile);

            // 2. Manufacturing Based
            NamingProfile mfgProfile = new NamingProfile
            {
                Id = "mfg_method",
                Name = "Manufacturing Method Based",
                Description = "Categorizes by manufacturing method (Weld, Assembly, Part)",
                MirrorSuffix = "-MIR",
                IncludeDrawings = true,
                AllowStandardParts = false
            };
            mfgProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.ProjectCode, ConstantValue = "351", Separator = "-" });
            mfgProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.DocumentType, WeldedCode = "WLD", NormalAssemblyCode = "ASM", PartCode = "PRT", Separator = "_" });
            mfgProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.AssemblyNumber, Padding = 2, Separator = "_" });
            // Text type codes replace the numeric ones: part 304 in assembly 25 of project 351
            // gives "351-PRT_25_304".
            mfgProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.PartSequenceNumeric, Padding = 3, Separator = "" });
            profiles.Add(mfgProfile);

            // 3. Welded Letter Subgroups Profile
            NamingProfile weldLetterProfile = new NamingProfile
            {
                Id = "welded_letters",
                Name = "Welded Group Sequence (Letters)",
                Description = "Uses letter sequence (A, B, C...) for components inside welded groups",
                MirrorSuffix = "-MIR",
                IncludeDrawings = true,
                AllowStandardParts = false
            };
            weldLetterProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.ProjectCode, ConstantValue = "351", Separator = "-" });
            weldLetterProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.DocumentType, WeldedCode = "01", NormalAssemblyCode = "02", PartCode = "03", Separator = "_" });
            weldLetterProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.AssemblyNumber, Padding = 2, Separator = "-" });
            // Letters follow a hyphen after the assembly number: part 3 in assembly 25 of project
            // 351 gives "351-03_25-C".
            weldLetterProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.PartSequenceLetters, Separator = "" });
            profiles.Add(weldLetterProfile);

            // 4. Simple Sequential
            NamingProfile seqProfile = new NamingProfile
            {
                Id = "simple_sequential",
                Name = "Simple Sequential",
                Description = "Project code followed by a single sequential number",
                MirrorSuffix = "-MIR",
                IncludeDrawings = true,
                AllowStandardParts = false
            };
            // When the context has no project code, "PRJ" is used, so part 42 gives "PRJ-0042".
            seqProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.ProjectCode, ConstantValue = "PRJ", Separator = "-" });
            seqProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.PartSequenceNumeric, Padding = 4, Separator = "" });
            profiles.Add(seqProfile);

            // 5. Standard DIN / ISO-like dotted style
            NamingProfile dinProfile = new NamingProfile
            {
                Id = "din_dotted",
                Name = "DIN / ISO Dotted Style",
                Description = "Standard mechanical engineering dotted hierarchy: Project.Assy.Sub.Part",
                MirrorSuffix = "-MIR",
                IncludeDrawings = true,
                AllowStandardParts = false
            };
            dinProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.ProjectCode, ConstantValue = "351", Separator = "." });
            dinProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.AssemblyNumber, Padding = 2, Separator = "." });
            dinProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.SubAssemblyNumber1, Padding = 2, Separator = "." });
            dinProfile.Segments.Add(new NamingSegment { Kind = SegmentKind.PartSequenceNumeric, Padding = 3, Separator = "" });
            profiles.Add(dinProfile);

            return profiles;
        }
    }
}

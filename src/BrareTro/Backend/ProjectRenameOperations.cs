/*
 * Scans an Inventor assembly tree into a flat list of ProjectRenameItem records, proposes a new
 * file name for each from a NamingProfile, and then either renames the files in place or copies
 * them into another folder with their references re-pointed. ScanAssembly walks the occurrences
 * recursively through WalkOccurrences and InspectDocument, numbering assemblies, sub-assemblies
 * and parts, flags mirrored names, and finally calls Recalculate, which derives every name and
 * then makes the names unique. Callers may then adjust the proposed names with ApplyFindReplace or
 * ApplyPropertyRule before passing the same list to ExecuteRename or ExecuteDataCopy. Both execute
 * paths run inside a SilentSession and look for a document already open in Inventor before opening
 * a file invisibly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// Assembly/project-wide renaming: walks an assembly, proposes a name for each part and
    /// sub-assembly (and its drawing), then renames or copies the files.
    /// </summary>
    public sealed class ProjectRenameOperations
    {
        /// <summary>
        /// Inventor application whose Documents collection is searched by FindOpen and used to open
        /// files invisibly.
        /// </summary>
        private readonly Inventor.Application _application;
        /// <summary>
        /// Helper built from the same application; it does each in-place rename or folder move and,
        /// at the end of ExecuteRename, the SaveUsersOf pass.
        /// </summary>
        private readonly RenameOperations _rename;

        /// <summary>Separator characters for token-boundary locking.</summary>
        static readonly char[] TokenSeparators = new[] { '-', '_', '.' };

        /// <summary>Extensions whose files claim a name in a destination folder.</summary>
        static readonly string[] ClaimingExtensions = new[] { ".ipt", ".iam", ".idw", ".dwg" };

        /// <summary>
        /// Requires a live Inventor application, which is shared with the RenameOperations helper.
        /// </summary>
        public ProjectRenameOperations(Inventor.Application application)
        {
            // Failing here keeps a null application from surfacing later as a failure inside the
            // first Documents lookup.
            if (application == null) throw new ArgumentNullException(nameof(application));
            _application = application;
            _rename = new RenameOperations(application);
        }

        /// <summary>
        /// Walks the assembly recursively and builds the list of renameable items.
        /// </summary>
        public OperationResult<List<ProjectRenameItem>> ScanAssembly(
            Inventor.AssemblyDocument assembly, NamingProfile profile,
            string companyCode, string projectCode, string mirrorSuffix = "_MIR")
        {
            // Missing inputs come back as failed results rather than exceptions, so the UI can
            // show the message directly.
            if (assembly == null) return OperationResult<List<ProjectRenameItem>>.Fail(UiLanguage.T("No assembly open."));
            if (profile == null) return OperationResult<List<ProjectRenameItem>>.Fail(UiLanguage.T("No naming profile selected."));

            var items = new List<ProjectRenameItem>();

            // The top assembly itself
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // SafeFullFileName gives null when FullFileName throws, and an assembly that was never
            // saved has an empty path; either way the DisplayName is used as the current name.
            string topPath = SafeFullFileName(assembly);
            string topName = string.IsNullOrEmpty(topPath) ? assembly.DisplayName : Path.GetFileNameWithoutExtension(topPath);
            // The top item uses hierarchy "0", level 0 and assembly number 1, matching the Owner
            // passed to the walk. Parts placed directly in the top therefore belong to assembly 1,
            // and the first first-level sub-assembly gets number 2.
            var topItem = new ProjectRenameItem
            {
                Hierarchy = "0",
                Level = 0,
                AssemblyNumber = 1,
                PartNumber = 0,
                BasePartNumber = 0,
                CurrentPath = topPath,
                CurrentName = topName,
                IsAssembly = true,
                IsWelded = IsWeldment(assembly),
                DrawingPath = string.IsNullOrEmpty(topPath) ? null : CompanionFileLookup.Find(topPath, CompanionKind.Drawing, null)
            };
            items.Add(topItem);
            // Marking the top path as seen makes the walk skip any occurrence that resolves to the
            // top file itself.
            if (!string.IsNullOrEmpty(topPath)) seen.Add(topPath);

            // The walk catches failures per occurrence, so this catch only covers failures outside
            // that loop, such as reading the top ComponentDefinition; the partial list is then
            // discarded.
            try
            {
                // Starts at 1 because the top assembly holds number 1; it is passed by ref so
                // assembly numbers keep counting across every level of the recursion.
                int assyCounter = 1;
                WalkOccurrences(assembly.ComponentDefinition.Occurrences, items, seen,
                    level: 1, parentHierarchy: "0",
                    owner: new Owner { Assy = 1, Sub1 = 0, Sub2 = 0 },
                    assyCounter: ref assyCounter, profile: profile);
            }
            catch (Exception ex)
            {
                return OperationResult<List<ProjectRenameItem>>.FromError(ex);
            }

            // Mirror flags must be set before Recalculate, because DeriveItemName passes
            // IsMirrored to the profile.
            ApplyMirrorSuffix(items, mirrorSuffix);
            // A lock count of 0 makes KeepLeadingTokens return each derived name unchanged on the
            // first scan.
            Recalculate(items, profile, companyCode, projectCode, 0);
            return OperationResult<List<ProjectRenameItem>>.Success(items, "");
        }

        /// <summary>
        /// Adds one item per distinct referenced file below this occurrence collection. The
        /// counters are local to each call, so part numbers and sub-assembly numbers restart at 1
        /// inside every assembly, while assyCounter is shared by ref across the whole tree.
        /// </summary>
        void WalkOccurrences(IEnumerable occurrences, List<ProjectRenameItem> list,
            HashSet<string> seen, int level, string parentHierarchy, Owner owner,
            ref int assyCounter, NamingProfile profile, string framePath = null)
        {
            int childPart = 1;
            int partCounter = 0;
            int subCounter = 0;

            // The non-generic collection is enumerated with a cast to ComponentOccurrence for each
            // element.
            foreach (Inventor.ComponentOccurrence occ in occurrences)
            {
                try
                {
                    // Suppressed occurrences are skipped before childPart is advanced, so they
                    // take no hierarchy position.
                    if (occ.Suppressed) continue;

                    string path = null;
                    // Reading the descriptor can throw for unresolved references; such
                    // occurrences, and ones with an empty path, are skipped without a hierarchy
                    // position.
                    try { path = occ.ReferencedDocumentDescriptor?.FullDocumentName; } catch { }
                    if (string.IsNullOrEmpty(path)) continue;
                    if (ImportedFiles.IsEmbedded(path)) continue;   // inside the file, no file of their own

                    bool isAssembly = occ.DefinitionDocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject;
                    // Children of the top get plain positions; deeper ones are dotted. Example:
                    // the third child of the top is "3", and the second child of that sub-assembly
                    // is "3.2".
                    string childHierarchy = parentHierarchy == "0" ? childPart.ToString() : parentHierarchy + "." + childPart.ToString();
                    // The position advances before the seen check, so a repeated document still
                    // uses up its slot and later siblings keep numbers that match their place in
                    // the tree.
                    childPart++;

                    // HashSet.Add returns false for a path already listed (case-insensitive), so
                    // only the first occurrence of a file becomes an item and its sub-occurrences
                    // are walked only once.
                    if (!seen.Add(path)) continue;   // Already processed (same document)

                    var item = new ProjectRenameItem
                    {
                        Hierarchy = childHierarchy,
                        Level = level,
                        CurrentPath = path,
                        CurrentName = System.IO.Path.GetFileNameWithoutExtension(path),
                        IsAssembly = isAssembly,
                        IsStandard = IsStandardComponent(occ, path),
                        IsPurchased = IsPurchasedOrInside(occ),
                        DrawingPath = CompanionFileLookup.Find(path, CompanionKind.Drawing, null)
                    };

                    // Fills IsWelded, IsSheetMetal and Properties from the file before the
                    // numbering and naming fields are set.
                    InspectDocument(item);

                    // framePath is non-null only below a Frame Generator assembly. Its parts are
                    // excluded, keep their names and get just the owner's assembly number; they do
                    // not advance partCounter. Sub-assemblies found there continue down the normal
                    // path and hand the framePath on.
                    if (framePath != null && !isAssembly)
                    {
                        // A member of a Frame Generator assembly keeps its name.
                        item.IsFrameMember = true;
                        item.FramePath = framePath;
                        item.Included = false;
                        item.ProposedName = item.CurrentName;
                        item.Status = UiLanguage.T("Frame Generator member — keeps its name");
                        item.AssemblyNumber = owner.Assy;
                        list.Add(item);
                        continue;
                    }

                    bool framedSubAssembly = false;
                    if (isAssembly)
                    {
                        // Any failure while reading the frame role leaves framedSubAssembly false,
                        // so the sub-assembly is treated as an ordinary one.
                        try { framedSubAssembly = GeneratedComponents.FrameRole((Inventor.Document)occ.Definition.Document) == "FrameDoc"; }
                        catch (Exception) { }
                    }

                    // A first-level assembly starts a new assembly number; deeper ones count sub-assemblies.
                    var childOwner = owner;
                    if (isAssembly)
                    {
                        // Owner is a struct, so childOwner is a copy and raising Sub1 or Sub2
                        // never alters the parent's owner. Example: with the top at 1, the first
                        // first-level sub-assembly gets a fresh Owner with Assy 2 and both sub
                        // numbers 0; its own sub-assemblies then get Sub1 1, 2 and so on.
                        if (level == 1) childOwner = new Owner { Assy = ++assyCounter };
                        else if (level == 2) childOwner.Sub1 = ++subCounter;
                        else childOwner.Sub2 = ++subCounter;

                        // Assemblies carry no part number; only parts consume partCounter.
                        item.PartNumber = 0;
                    }
                    else
                    {
                        // Example: three parts placed in one sub-assembly get part numbers 1, 2
                        // and 3 under that sub-assembly's owner numbers.
                        item.PartNumber = ++partCounter;
                    }

                    item.AssemblyNumber = childOwner.Assy;
                    item.SubAssemblyNumber1 = childOwner.Sub1;
                    item.SubAssemblyNumber2 = childOwner.Sub2;
                    // The unescalated number is kept so Recalculate can restore it before
                    // MakeUnique raises PartNumber again.
                    item.BasePartNumber = item.PartNumber;

                    // Standard and purchased parts keep the names they came with, unless the
                    // profile allows renaming them.
                    item.Included = (!item.IsStandard && !item.IsPurchased) || profile.AllowStandardParts;

                    list.Add(item);

                    // Recurses with the child's owner numbers and hierarchy; a sub-assembly that
                    // is itself a frame passes its own path as framePath, otherwise the inherited
                    // framePath is kept.
                    if (isAssembly && occ.SubOccurrences != null)
                        WalkOccurrences(occ.SubOccurrences, list, seen, level + 1, childHierarchy, childOwner, ref assyCounter, profile, framedSubAssembly ? path : framePath);
                }
                catch
                {
                    // Skip occurrences that cannot be read (broken references, etc.)
                }
            }
        }

        /// <summary>
        /// Reads the welded and sheet-metal flags and every document property into the item,
        /// opening the file only when it is not already open and closing only what it opened.
        /// </summary>
        void InspectDocument(ProjectRenameItem item)
        {
            // Files not on disk keep the default flags and an empty property set.
            if (string.IsNullOrEmpty(item.CurrentPath) || !File.Exists(item.CurrentPath)) return;

            Inventor.Document doc = null;
            bool openedByUs = false;
            try
            {
                doc = FindOpen(item.CurrentPath);
                // openedByUs is decided before opening, so a document the user already has open is
                // never closed here.
                openedByUs = doc == null;
                // The false argument opens the document invisibly.
                doc = doc ?? _application.Documents.Open(item.CurrentPath, false);

                if (item.IsAssembly)
                {
                    // Weldment status comes from the document's component definition type;
                    // IsWeldment returns false on any error.
                    item.IsWelded = IsWeldment(doc);
                }
                else if (doc is Inventor.PartDocument partDoc)
                {
                    // Only part documents are checked for a sheet-metal component definition.
                    item.IsSheetMetal = partDoc.ComponentDefinition is Inventor.SheetMetalComponentDefinition;
                }

                // Capture property sets for the item's full property collection
                try
                {
                    // All property sets are merged into one dictionary keyed by property name, so
                    // a later set overwrites an earlier property of the same name. Null values and
                    // properties that throw on read are skipped.
                    foreach (Inventor.PropertySet set in doc.PropertySets)
                    {
                        foreach (Inventor.Property prop in set)
                        {
                            try
                            {
                                if (prop.Value != null)
                                    item.Properties[prop.Name] = prop.Value.ToString();
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
            catch
            {
                // Leave defaults when the file cannot be inspected
            }
            finally
            {
                // The true argument skips saving, so reading properties never writes to the file.
                if (openedByUs && doc != null)
                {
                    try { doc.Close(true); } catch { }
                }
            }
        }

        /// <summary>
        /// Flags the items whose current name carries the mirror suffix, ending at a word boundary.
        /// </summary>
        public void ApplyMirrorSuffix(List<ProjectRenameItem> items, string suffix)
        {
            // A null list is ignored; each item's flag is overwritten, so calling again with
            // another suffix resets the flags.
            if (items == null) return;
            foreach (var item in items) item.IsMirrored = IsMirrorName(item.CurrentName, suffix);
        }

        /// <summary>
        /// True when the suffix occurs in the name, case-insensitive, and is followed by the end of
        /// the name or by a character that is not a letter or digit. Only the character after a
        /// match is checked, not the one before.
        /// </summary>
        public static bool IsMirrorName(string name, string suffix)
        {
            if (string.IsNullOrEmpty(name)) return false;
            // The suffix is trimmed first; a null, empty or blank suffix never matches.
            suffix = (suffix ?? string.Empty).Trim();
            if (suffix.Length == 0) return false;

            // Every occurrence is tried in turn, so a later match can succeed after an earlier one
            // fails. With "_MIR": "BRKT_MIR" and "brkt_mir-2" match, "BRKT_MIRROR" does not, and
            // "A_MIRROR_MIR.1" matches at its second occurrence.
            for (int at = name.IndexOf(suffix, StringComparison.OrdinalIgnoreCase);
                 at >= 0;
                 at = name.IndexOf(suffix, at + 1, StringComparison.OrdinalIgnoreCase))
            {
                int after = at + suffix.Length;
                if (after == name.Length || !char.IsLetterOrDigit(name[after])) return true;
            }
            return false;
        }

        /// <summary>
        /// Derives the proposed name of an item from the naming profile.
        /// </summary>
        public string DeriveItemName(ProjectRenameItem item, NamingProfile profile, string companyCode, string projectCode)
        {
            // Copies the item's type flags, numbering and properties, plus the company and project
            // codes, into a NamingContext for the profile.
            var context = new NamingContext
            {
                CompanyCode = companyCode,
                ProjectCode = projectCode,
                IsAssembly = item.IsAssembly,
                IsWelded = item.IsWelded,
                IsSheetMetal = item.IsSheetMetal,
                IsMirrored = item.IsMirrored,
                AssemblyNumber = item.AssemblyNumber,
                SubAssemblyNumber1 = item.SubAssemblyNumber1,
                SubAssemblyNumber2 = item.SubAssemblyNumber2,
                PartNumber = item.PartNumber,
                Properties = item.Properties
            };
            // The name comes entirely from the profile, so whether PartNumber changes the result
            // depends on the profile's own rules.
            return profile.DeriveName(context);
        }

        /// <summary>
        /// Recalculates all proposed names from the naming properties and the lock digits,
        /// then makes them unique.
        /// </summary>
        public void Recalculate(List<ProjectRenameItem> items, NamingProfile profile,
            string companyCode, string projectCode, int lockTokens)
        {
            // A null list or profile leaves everything unchanged.
            if (items == null || profile == null) return;

            foreach (var item in items)
            {
                // Frame members always keep their current names.
                if (item.IsFrameMember) { item.ProposedName = item.CurrentName; continue; }

                // Restoring the base number undoes any escalation from an earlier MakeUnique pass
                // before deriving again.
                item.PartNumber = item.BasePartNumber;
                string proposed = DeriveItemName(item, profile, companyCode, projectCode);
                // The lock count replaces the leading tokens of the derived name with those of the
                // current name.
                item.ProposedName = KeepLeadingTokens(item.CurrentName, proposed, lockTokens);
            }

            // Uniqueness is settled only after every item has its derived name, so the check sees
            // the whole list.
            MakeUnique(items, profile, companyCode, projectCode, lockTokens);
        }

        /// <summary>
        /// Resolves duplicate proposed names in list order: the first item keeps a name, and each
        /// later holder of that name either gets a higher part number or gets a counter appended.
        /// </summary>
        void MakeUnique(List<ProjectRenameItem> items, NamingProfile profile,
            string companyCode, string projectCode, int lockTokens)
        {
            // taken holds every proposed name from the start, including frame members' names, so a
            // replacement never takes a name that an item further down already proposes.
            var taken = new HashSet<string>(items.Select(i => i.ProposedName ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            // used grows as items claim names while the loop runs.
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in items)
            {
                // Items with no name and frame members are skipped and never enter used.
                if (string.IsNullOrEmpty(item.ProposedName) || item.IsFrameMember) continue;
                if (used.Add(item.ProposedName)) continue;

                // Duplicate: escalate this item's PartNumber until unique
                string original = item.ProposedName;
                string unique = null;
                // Tries base+1 up to base+9999, deriving and locking afresh each time. Example:
                // base 3 with a duplicate "P-03" tries PartNumber 4, giving "P-04"; if that name
                // is free, the item keeps PartNumber 4.
                for (int i = 1; i < 10000; i++)
                {
                    item.PartNumber = item.BasePartNumber + i;
                    string candidate = KeepLeadingTokens(item.CurrentName,
                        DeriveItemName(item, profile, companyCode, projectCode), lockTokens);
                    // When the derived name does not change with PartNumber, the search stops at
                    // the first try instead of running through every number.
                    if (string.Equals(candidate, original, StringComparison.OrdinalIgnoreCase)) break;
                    // A candidate must be free in both sets, not merely unclaimed so far.
                    if (!used.Contains(candidate) && !taken.Contains(candidate))
                    {
                        unique = candidate;
                        break;
                    }
                }

                if (unique == null)
                {
                    // Fall back to an appended counter
                    item.PartNumber = item.BasePartNumber;
                    int n = 2;
                    while (unique == null)
                    {
                        string candidate = original + "-" + n.ToString();
                        if (!used.Contains(candidate) && !taken.Contains(candidate))
                            unique = candidate;
                        n++;
                    }
                }

                // The chosen name is claimed so later duplicates avoid it.
                item.ProposedName = unique;
                used.Add(unique);
            }
        }

        /// <summary>
        /// Keeps the first N separator-delimited tokens of the current name locked in the proposed
        /// name (lock digits). Compared on boundaries of -, _ and .
        /// </summary>
        public static string KeepLeadingTokens(string current, string proposed, int tokens)
        {
            // Returns proposed unchanged when no tokens are locked or either name is null or
            // empty.
            if (tokens <= 0 || string.IsNullOrEmpty(current) || string.IsNullOrEmpty(proposed))
                return proposed;

            // Both names are cut at the same token count. Example with current "AB-12-X", proposed
            // "CD-34-Y" and 1 token: both cuts are 2, giving "AB-34-Y"; with 2 tokens both cuts
            // are 5, giving "AB-12-Y".
            int currentCut = EndOfTokens(current, tokens);
            int proposedCut = EndOfTokens(proposed, tokens);
            // When either name has fewer tokens than requested, no locking is applied.
            if (currentCut < 0 || proposedCut < 0) return proposed;

            // The separator at the cut comes from the proposed name, since the current part ends
            // just before it.
            return current.Substring(0, currentCut) + proposed.Substring(proposedCut);
        }

        /// <summary>Index after the first n separator-delimited tokens; -1 when the string ends first.</summary>
        static int EndOfTokens(string s, int n)
        {
            // Returns the index of the nth separator. If the string has exactly n-1 separators,
            // its last token is the nth and the full length is returned. Example: "AB-12" gives 5
            // for n=2 and -1 for n=3.
            int found = 0;
            for (int i = 0; i < s.Length; i++)
            {
                // Any of '-', '_' or '.' counts, and consecutive separators count one by one, so
                // empty tokens are possible.
                if (System.Array.IndexOf(TokenSeparators, s[i]) < 0) continue;
                if (++found == n) return i;
            }
            return found + 1 == n ? s.Length : -1;
        }

        /// <summary>
        /// Final names that more than one item would get.
        /// </summary>
        public static System.Collections.Generic.List<string> FindDuplicateNames(System.Collections.Generic.IEnumerable<ProjectRenameItem> items)
        {
            // Names are grouped case-insensitively and items without a FinalName are ignored; each
            // duplicated name is returned once, spelled as in its first item.
            return items.Where(i => !string.IsNullOrEmpty(i.FinalName))
                        .GroupBy(i => i.FinalName, StringComparer.OrdinalIgnoreCase)
                        .Where(g => g.Count() > 1)
                        .Select(g => g.Key)
                        .ToList();
        }

        /// <summary>FIND/REPLACE (plain text, case-sensitive) over every proposed name.</summary>
        public void ApplyFindReplace(List<ProjectRenameItem> items, string find, string replace)
        {
            // An empty search string is ignored, as string.Replace does not accept an empty old
            // value.
            if (items == null || string.IsNullOrEmpty(find)) return;
            // A null replacement removes the found text.
            if (replace == null) replace = string.Empty;

            foreach (var item in items)
            {
                // Excluded items and frame members keep their proposed names.
                if (!item.Included || item.IsFrameMember) continue;
                if (string.IsNullOrEmpty(item.ProposedName)) continue;

                // string.Replace is ordinal and case-sensitive and replaces every occurrence; the
                // result is not passed through MakeUnique.
                item.ProposedName = item.ProposedName.Replace(find, replace);
            }
        }

        /// <summary>Property-based rule: match the property's value against matchVal, then apply the effect.</summary>
        public void ApplyPropertyRule(List<ProjectRenameItem> items, string propName, string matchType, string matchVal, string effectType, string effectVal)
        {
            // A missing property name makes the rule do nothing; null match and effect values
            // become empty strings.
            if (items == null || string.IsNullOrEmpty(propName)) return;
            if (matchVal == null) matchVal = string.Empty;
            if (effectVal == null) effectVal = string.Empty;

            foreach (var item in items)
            {
                if (!item.Included || item.IsFrameMember) continue;

                // Get the property value
                item.Properties.TryGetValue(propName, out string val);
                val = val ?? string.Empty;

                bool matches = false;
                // Match types are compared in lower case; an unknown or null type behaves like
                // "contains". With an empty matchVal, "contains" matches every item, since IndexOf
                // of an empty string returns 0.
                switch ((matchType ?? string.Empty).ToLowerInvariant())
                {
                    case "contains":
                        matches = val.IndexOf(matchVal, StringComparison.OrdinalIgnoreCase) >= 0;
                        break;
                    case "equals":
                        matches = string.Equals(val, matchVal, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "startswith":
                        matches = val.StartsWith(matchVal, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "isempty":
                        matches = string.IsNullOrWhiteSpace(val);
                        break;
                    default:
                        matches = val.IndexOf(matchVal, StringComparison.OrdinalIgnoreCase) >= 0;
                        break;
                }

                if (matches)
                {
                    // Unknown effect types leave the name unchanged; "replace" gives every
                    // matching item the same name.
                    switch ((effectType ?? string.Empty).ToLowerInvariant())
                    {
                        case "prefix":
                            item.ProposedName = effectVal + item.ProposedName;
                            break;
                        case "suffix":
                            item.ProposedName = item.ProposedName + effectVal;
                            break;
                        case "replace":
                            item.ProposedName = effectVal;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole rename inside one silent session.
        /// </summary>
        public OperationResult<int> ExecuteRename(Inventor.AssemblyDocument assembly, List<ProjectRenameItem> items, bool includeDrawings, IProgressSink progress, bool moveStandardParts = false)
        {
            // The session is disposed when the core returns or throws.
            using (SilentSession.For(_application))
                return ExecuteRenameCore(assembly, items, includeDrawings, progress, moveStandardParts);
        }

        OperationResult<int> ExecuteRenameCore(Inventor.AssemblyDocument assembly, List<ProjectRenameItem> items, bool includeDrawings, IProgressSink progress, bool moveStandardParts = false)
        {
            // Rejects a missing assembly, an empty list and an assembly in Express mode before
            // touching any file.
            if (assembly == null) return OperationResult<int>.Fail(UiLanguage.T("No assembly open."));
            if (items == null || items.Count == 0) return OperationResult<int>.Fail(UiLanguage.T("No items to rename."));
            if (ExpressMode.IsExpress(assembly))
                return OperationResult<int>.Fail(UiLanguage.T("The assembly is open in Express mode. Use Load Full and try again."));

            // Refuse when two files would get the same name.
            var duplicates = FindDuplicateNames(items);
            if (duplicates.Count > 0)
                return OperationResult<int>.Fail(UiLanguage.F("Two files would get the same name: {0}", string.Join(", ", duplicates)));

            int renamed = 0;
            var destinations = new List<string>();
            // The index drives progress, so the count includes items that are skipped.
            for (int i = 0; i < items.Count; i++)
            {
                ProjectRenameItem item = items[i];
                // Frame members, excluded items and items with no proposed name are not renamed.
                if (item.IsFrameMember || !item.Included || string.IsNullOrEmpty(item.ProposedName)) continue;
                // The comparison ignores case, so a change of letter case alone is not applied.
                if (string.Equals(item.CurrentName, item.ProposedName, StringComparison.OrdinalIgnoreCase)) continue;

                // The renamed file stays in its current folder.
                string folder = Path.GetDirectoryName(item.CurrentPath);

                // A file that is neither on disk nor open is reported as missing.
                if (!File.Exists(item.CurrentPath) && FindOpen(item.CurrentPath) == null)
                {
                    item.Missing = true;
                    item.Status = UiLanguage.T("File not found — not renamed");
                    continue;
                }

                if (progress != null)
                    progress.Report(i + 1, items.Count, UiLanguage.F("Renaming {0} -> {1}", item.CurrentName, item.ProposedName));

                try
                {
                    // An open document is reused; otherwise the file is opened invisibly and
                    // closed again after the rename.
                    Inventor.Document doc = FindOpen(item.CurrentPath);
                    bool openedByUs = false;
                    if (doc == null)
                    {
                        openedByUs = true;
                        doc = _application.Documents.Open(item.CurrentPath, false);
                    }

                    // On success the item takes the new path and name, so the later move and save
                    // steps find the document under its new file name.
                    var result = _rename.Rename(doc, item.ProposedName, folder, includeDrawings, false, null, !item.IsFrameMember);
                    if (result.Failed)
                    {
                        item.Status = result.Message;
                    }
                    else
                    {
                        // Each new path is collected for the final SaveUsersOf call.
                        destinations.Add(result.Value.NewPartPath);
                        item.CurrentPath = result.Value.NewPartPath;
                        item.CurrentName = item.ProposedName;
                        item.Status = UiLanguage.T("Renamed");
                        renamed++;
                    }

                    // Close a document that was opened only for the rename.
                    if (openedByUs && doc != null)
                    {
                        try { doc.Close(true); }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one item is recorded in its status and the loop moves on.
                    item.Status = ex.Message;
                }
            }

            // Standard and purchased parts move to the project's standard parts folder.
            if (moveStandardParts)
            {
                // The standard folder is searched for beside the top assembly; when that folder is
                // unknown, std is null and the loop below stops at its first item.
                string top = Path.GetDirectoryName(SafeFullFileName(assembly) ?? string.Empty);
                // StandardFolderFor creates a STANDART folder when it finds none.
                string std = string.IsNullOrEmpty(top) ? null : StandardFolderFor(top);

                // Every standard or purchased part is moved, whether or not it was included in the
                // rename, unless it is missing or a frame member.
                foreach (var item in items.Where(x => (x.IsStandard || x.IsPurchased) && !x.IsAssembly && !x.IsFrameMember && !x.Missing))
                {
                    if (std == null) break;
                    // GetDirectoryName has no trailing backslash, so std is trimmed before
                    // comparing; parts already in that folder are left alone.
                    if (string.Equals(Path.GetDirectoryName(item.CurrentPath), std.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) continue;

                    try
                    {
                        Inventor.Document doc = FindOpen(item.CurrentPath);
                        bool openedByUs = doc == null;
                        doc = doc ?? _application.Documents.Open(item.CurrentPath, false);

                        // Same name, new folder.
                        var moved = _rename.Rename(doc, item.CurrentName, std, includeDrawings, false, null, false);
                        if (moved.Ok) { destinations.Add(moved.Value.NewPartPath); item.CurrentPath = moved.Value.NewPartPath; item.Status = UiLanguage.T("Moved to the standard parts folder"); }
                        else item.Status = moved.Message;

                        if (openedByUs && doc != null) { try { doc.Close(true); } catch { } }
                    }
                    catch (Exception ex) { item.Status = ex.Message; }
                }
            }

            // Filled by SaveUsersOf with files it could not save, and reported in the warnings.
            var notSaved = new List<string>();

            var saved = new List<string>();
            // Deepest first, so a sub-assembly is saved before the assemblies that use it.
            foreach (var item in items.Where(x => x.IsAssembly).OrderByDescending(x => x.Level))
            {
                try
                {
                    Inventor.Document doc = FindOpen(item.CurrentPath);
                    // Only assemblies still open are saved here; those closed after their rename
                    // are skipped.
                    if (doc == null) continue;

                    // The document is marked as changed before MasterPositional.Save is called.
                    doc.Dirty = true;
                    MasterPositional.Save(doc);
                    // The saved paths are handed to SaveUsersOf as the last argument.
                    saved.Add(item.CurrentPath);
                }
                catch (Exception ex)
                {
                    item.Status = UiLanguage.F("Not saved: {0}", ex.Message);
                    Diagnostics.ErrorLog.Write(ex, "saving an assembly after a project rename");
                }
            }

            // Runs only when at least one file was renamed or moved.
            if (destinations.Count > 0)
                _rename.SaveUsersOf(destinations, notSaved, null, saved.ToArray());

            // The result value counts in-place renames only, not moves to the standard folder.
            return OperationResult<int>.Success(renamed, Warnings(items, notSaved));
        }

        /// <summary>
        /// Joins the notes with newlines and returns null when there is nothing to report.
        /// </summary>
        static string Warnings(List<ProjectRenameItem> items, List<string> notSaved)
        {
            var notes = new List<string>();

            // Lists every item flagged Missing, whichever execute path flagged it.
            var gone = items.Where(i => i.Missing).Select(i => i.CurrentName).ToList();
            if (gone.Count > 0)
                notes.Add(UiLanguage.F("Not found on disk, left as they were: {0}. Files that use them still have a broken link.", string.Join(", ", gone)));

            if (notSaved.Count > 0)
                notes.Add(UiLanguage.F("Could not be saved, still on the old files: {0}. Save them yourself.", string.Join(", ", notSaved)));

            return notes.Count > 0 ? string.Join("\n", notes) : null;
        }

        /// <summary>
        /// Copies the selected assembly/project into a destination folder, renaming every part
        /// and drawing with its proposed name. The originals are never modified: the copies carry
        /// new file names and part numbers, with their references re-pointed.
        /// </summary>
        public OperationResult<int> ExecuteDataCopy(Inventor.AssemblyDocument assembly, List<ProjectRenameItem> items,
            string destinationFolder, bool includeDrawings, int lockFirstNDigits, IProgressSink progress, bool copyImported = true)
        {
            // The session is disposed when the copy core returns or throws.
            using (SilentSession.For(_application))
                return ExecuteDataCopyCore(assembly, items, destinationFolder, includeDrawings, lockFirstNDigits, progress, copyImported);
        }

        OperationResult<int> ExecuteDataCopyCore(Inventor.AssemblyDocument assembly, List<ProjectRenameItem> items,
            string destinationFolder, bool includeDrawings, int lockFirstNDigits, IProgressSink progress, bool copyImported = true)
        {
            // Rejects a missing assembly, an empty list or a blank destination before any check on
            // disk.
            if (assembly == null) return OperationResult<int>.Fail(UiLanguage.T("No assembly open."));
            if (items == null || items.Count == 0) return OperationResult<int>.Fail(UiLanguage.T("No items to copy."));
            if (string.IsNullOrWhiteSpace(destinationFolder)) return OperationResult<int>.Fail(UiLanguage.T("No destination folder specified."));

            // The members of a copied frame get one new frame id per frame.
            var frameIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Members are renamed only when their frame item is included and has a proposed name;
            // other members keep their names and are not copied.
            foreach (var member in items.Where(i => i.IsFrameMember && i.FramePath != null))
            {
                var frame = items.FirstOrDefault(i => string.Equals(i.CurrentPath, member.FramePath, StringComparison.OrdinalIgnoreCase));
                if (frame == null || !frame.Included || string.IsNullOrEmpty(frame.ProposedName)) continue;

                if (!frameIds.TryGetValue(member.FramePath, out string id))
                    frameIds[member.FramePath] = id = GeneratedComponents.NewFrameId();

                // The member's new name is its current name carrying the new frame id.
                member.ProposedName = GeneratedComponents.WithFrameId(member.CurrentName, id);
            }

            // A frame member is copied along with its frame; any other item when it is included.
            Func<ProjectRenameItem, bool> copied = i => (i.IsFrameMember ? (i.FramePath != null && frameIds.ContainsKey(i.FramePath)) : i.Included) && !string.IsNullOrEmpty(i.ProposedName);

            // Items to be copied whose file is gone are flagged and left out, then reported
            // through Warnings.
            foreach (var gone in items.Where(i => copied(i) && !File.Exists(i.CurrentPath)))
            {
                gone.Missing = true;
                gone.Status = UiLanguage.T("File not found — not copied");
            }

            var included = items.Where(i => copied(i) && File.Exists(i.CurrentPath)).ToList();
            if (included.Count == 0) return OperationResult<int>.Fail(UiLanguage.T("No items to copy."));

            // Two included items proposing the same name would write one destination file twice.
            var duplicates = FindDuplicateNames(included);
            if (duplicates.Count > 0)
                return OperationResult<int>.Fail(UiLanguage.F("Two files would get the same name: {0}", string.Join(", ", duplicates)));

            // The copy is made from the files on disk, so open files with unsaved changes are refused.
            var openDirty = included.Where(i =>
            {
                Inventor.Document open = FindOpen(i.CurrentPath);
                return open != null && open.Dirty;
            }).Select(i => i.CurrentName).ToList();
            if (openDirty.Count > 0)
                return OperationResult<int>.Fail(UiLanguage.F("Save these first — the copy is made from the files on disk: {0}", string.Join(", ", openDirty)));

            // Every key is a source file to copy and every value its destination; RepointCopy also
            // uses this map to re-point references.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);                              // old path -> new path
            var renamedPairs = new List<System.Collections.Generic.KeyValuePair<ProjectRenameItem, string>>();       // item, destination of its part
            var drawingPairs = new List<System.Collections.Generic.KeyValuePair<ProjectRenameItem, string>>();       // item, destination of its drawing

            foreach (var item in included)
            {
                // The destination keeps the source extension. Example: "C:\P\A.ipt" with proposed
                // name "X-01" goes to "<destination>\X-01.ipt".
                map[item.CurrentPath] = Path.Combine(destinationFolder, item.ProposedName + Path.GetExtension(item.CurrentPath));
                renamedPairs.Add(new System.Collections.Generic.KeyValuePair<ProjectRenameItem, string>(item, map[item.CurrentPath]));

                if (includeDrawings && !string.IsNullOrEmpty(item.DrawingPath) && File.Exists(item.DrawingPath))
                {
                    // A drawing takes its model's proposed name with its own extension, for
                    // example "X-01.idw".
                    map[item.DrawingPath] = Path.Combine(destinationFolder, item.ProposedName + Path.GetExtension(item.DrawingPath));
                    drawingPairs.Add(new System.Collections.Generic.KeyValuePair<ProjectRenameItem, string>(item, map[item.DrawingPath]));
                }
            }

            // Imported sources and unplaced files the included ones use are copied under their own names.
            var importedSources = new List<string>();
            var linkedSources = new List<string>();
            // Unplaced sources are looked for only inside the top assembly's folder.
            string topFolder = Path.GetDirectoryName(SafeFullFileName(assembly) ?? string.Empty);
            foreach (var item in included)
            {
                // An open document is reused; otherwise the file is opened invisibly and closed in
                // the finally block.
                Inventor.Document doc = FindOpen(item.CurrentPath);
                bool openedByUs = false;
                try
                {
                    if (doc == null)
                    {
                        doc = _application.Documents.Open(item.CurrentPath, false);
                        openedByUs = true;
                    }

                    // Imported sources are gathered only for assemblies and only when copyImported
                    // is set; the first mapping of a path wins.
                    if (copyImported && item.IsAssembly)
                        foreach (string source in ImportedFiles.SourcesOf(doc))
                            if (!map.ContainsKey(source)) { map[source] = Path.Combine(destinationFolder, Path.GetFileName(source)); importedSources.Add(source); }

                    // Unplaced sources are gathered for every copied item.
                    foreach (string source in UnplacedSources(doc, topFolder, items))
                        if (!map.ContainsKey(source)) { map[source] = Path.Combine(destinationFolder, Path.GetFileName(source)); linkedSources.Add(source); }
                }
                catch (Exception ex) { Diagnostics.ErrorLog.Write(ex, "listing the files a copied model reads for a data copy"); }
                finally
                {
                    if (openedByUs && doc != null) { try { doc.Close(true); } catch { } }
                }
            }

            // Files already in the destination folder are never overwritten.
            bool conflicts = false;
            foreach (var pair in renamedPairs)
            {
                // All four claiming extensions are checked, so an existing "X-01.idw" blocks the
                // part "X-01.ipt" too.
                string existing = FirstExisting(destinationFolder, pair.Key.ProposedName);
                if (existing != null)
                {
                    pair.Key.Status = UiLanguage.F("A file with that name already exists: {0}", existing);
                    conflicts = true;
                }
            }

            // All checks here run before any file is written, so a refusal leaves the destination
            // folder untouched.
            var plainSources = importedSources.Concat(linkedSources).ToList();
            // Sources copied under their own names must not land on an existing file.
            var capturedSources = plainSources.Where(s => File.Exists(map[s])).Select(s => Path.GetFileName(s)).ToList();
            if (capturedSources.Count > 0)
                return OperationResult<int>.Fail(UiLanguage.F("Files with these names are already in the destination folder: {0}", string.Join(", ", capturedSources)));
            // Two source paths with the same file name would map to the same destination, so the
            // copy is refused.
            if (plainSources.Select(s => Path.GetFileName(s)).Distinct(StringComparer.OrdinalIgnoreCase).Count() < plainSources.Count)
                return OperationResult<int>.Fail(UiLanguage.T("Two linked or imported files with the same name come from different folders; rename one of them first."));

            if (conflicts)
                return OperationResult<int>.Fail(UiLanguage.T("Files with these names already exist in the destination folder."));

            try
            {
                // Once copying starts, a failure returns an error; files already copied stay in
                // place.
                if (!Directory.Exists(destinationFolder)) Directory.CreateDirectory(destinationFolder);
                // The copy is a new file, so it must not inherit read-only from the original.
                foreach (var pair in map)
                {
                    // The false argument makes File.Copy throw rather than overwrite an existing
                    // file.
                    File.Copy(pair.Key, pair.Value, false);
                    // Clears only the read-only bit and keeps the other attributes.
                    File.SetAttributes(pair.Value, File.GetAttributes(pair.Value) & ~FileAttributes.ReadOnly);
                }
            }
            catch (Exception ex)
            {
                return OperationResult<int>.FromError(ex);
            }

            int copiedCount = 0;
            int step = 0;
            // Linked sources are not counted as progress steps.
            int totalSteps = renamedPairs.Count + drawingPairs.Count;

            // Parts before assemblies, deepest first.
            foreach (var pair in renamedPairs.OrderBy(p => p.Key.IsAssembly ? 1 : 0).ThenByDescending(p => p.Key.Level).ToList())
            {
                if (progress != null) progress.Report(++step, totalSteps, UiLanguage.F("Copying {0} -> {1}", pair.Key.CurrentName, pair.Key.ProposedName));

                // Frame members pass null, so their Part Number property is left as it was; other
                // items get their proposed name as part number.
                string error = RepointCopy(pair.Value, map, pair.Key.IsFrameMember ? null : pair.Key.ProposedName);
                // Only successful model copies are counted in the result.
                if (error == null) { pair.Key.Status = UiLanguage.T("Copied"); copiedCount++; }
                else pair.Key.Status = error;
            }

            // Files copied under their own names only get their references re-pointed.
            foreach (string source in linkedSources)
            {
                // Linked sources keep their part numbers; failures are only logged.
                string error = RepointCopy(map[source], map, null);
                if (error != null) Diagnostics.ErrorLog.Write(new InvalidOperationException(error), "re-pointing a copied parameter source");
            }

            // Drawings come last, after every model copy is re-pointed and saved.
            foreach (var pair in drawingPairs)
            {
                if (progress != null) progress.Report(++step, totalSteps, UiLanguage.F("Copying {0} -> {1}", Path.GetFileName(pair.Key.DrawingPath), Path.GetFileName(pair.Value)));

                string error = RepointCopy(pair.Value, map, null);
                // A drawing failure is added to its model's status, while the model still counts
                // as copied.
                if (error != null) pair.Key.Status = UiLanguage.F("Copied; drawing: {0}", error);
            }

            // No SaveUsersOf pass runs here, so only missing items can produce warnings.
            return OperationResult<int>.Success(copiedCount, Warnings(items, new List<string>()));
        }

        /// <summary>
        /// Opens a copied file, re-points its references at the other copies, writes the new part
        /// number and saves it.
        /// </summary>
        string RepointCopy(string copyPath, Dictionary<string, string> map, string partNumber)
        {
            // Returns null on success or the exception message, so callers can put it straight
            // into an item status.
            Inventor.Document doc = null;
            try
            {
                // The copy is opened even when its source is open, because the copy is a different
                // file.
                doc = _application.Documents.Open(copyPath, false);   // invisible

                const string guid = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";
                foreach (Inventor.FileDescriptor descriptor in doc.File.ReferencedFileDescriptors)
                {
                    string source = null; try { source = descriptor.FullFileName; } catch { }
                    if (string.IsNullOrEmpty(source)) continue;
                    // When the full path is not in the map, a single mapped file with the same
                    // file name is used; references matching nothing keep pointing where they did.
                    if (!map.TryGetValue(source, out string destination))
                        destination = ByFileName(map, Path.GetFileName(source));
                    // A reference is replaced only when its destination differs from its current
                    // path.
                    if (destination != null && !string.Equals(source, destination, StringComparison.OrdinalIgnoreCase))
                        descriptor.ReplaceReference(destination);
                }
                // The part number is written into the property set with the identifier above,
                // under "Part Number".
                if (partNumber != null) Cad.DocumentProperties.Write(doc, guid, "Part Number", partNumber);
                MasterPositional.Save(doc);
                return null;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.Write(ex, "re-pointing a copied file during a data copy");
                return ex.Message;
            }
            finally
            {
                // The copy was opened here, so it is always closed; the true argument skips a
                // second save.
                if (doc != null) { try { doc.Close(true); } catch { } }
            }
        }

        /// <summary>
        /// The part and assembly files a document references inside the top folder that are not
        /// among the items.
        /// </summary>
        static List<string> UnplacedSources(Inventor.Document document, string topFolder, List<ProjectRenameItem> items)
        {
            // Without a top folder the result is empty.
            var result = new List<string>();
            if (string.IsNullOrEmpty(topFolder)) return result;
            // The trailing backslash keeps "C:\Proj" from matching files in "C:\Proj2".
            string folder = topFolder.TrimEnd('\\') + '\\';
            foreach (Inventor.FileDescriptor fd in document.File.ReferencedFileDescriptors)
            {
                string name = null; try { name = fd.FullFileName; } catch { }
                // Embedded references and files not on disk are ignored.
                if (string.IsNullOrEmpty(name) || ImportedFiles.IsEmbedded(name) || !File.Exists(name)) continue;
                string kind = Path.GetExtension(name);
                // Only part and assembly files count; drawings and other references do not.
                if (!string.Equals(kind, ".ipt", StringComparison.OrdinalIgnoreCase) && !string.Equals(kind, ".iam", StringComparison.OrdinalIgnoreCase)) continue;
                // A file is unplaced only when it lies under the top folder and no item has its
                // path.
                if (name.StartsWith(folder, StringComparison.OrdinalIgnoreCase)
                    && !items.Any(i => string.Equals(i.CurrentPath, name, StringComparison.OrdinalIgnoreCase)))
                    result.Add(name);
            }
            return result;
        }

        /// <summary>The destination of the only mapped file with this file name; null when none or several.</summary>
        static string ByFileName(Dictionary<string, string> map, string fileName)
        {
            // Example: with "A.ipt" mapped from two folders, a lookup for "A.ipt" gives null; with
            // one, it gives that destination.
            string found = null;
            foreach (var pair in map)
            {
                if (!string.Equals(Path.GetFileName(pair.Key), fileName, StringComparison.OrdinalIgnoreCase)) continue;
                if (found != null) return null;
                found = pair.Value;
            }
            return found;
        }

        /// <summary>The first file in the folder that already carries this name with a claiming extension.</summary>
        static string FirstExisting(string folder, string bareName)
        {
            // A destination folder that does not exist yet has no conflicts.
            if (!Directory.Exists(folder)) return null;
            foreach (string extension in ClaimingExtensions)
            {
                string candidate = Path.Combine(folder, bareName + extension);
                if (File.Exists(candidate)) return candidate;
            }
            return null;
        }

        /// <summary>
        /// Compares full file names case-insensitively and returns the first open document that
        /// matches; documents whose name cannot be read never match.
        /// </summary>
        Inventor.Document FindOpen(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            foreach (Inventor.Document doc in _application.Documents)
                if (string.Equals(SafeFullFileName(doc), path, StringComparison.OrdinalIgnoreCase))
                    return doc;
            return null;
        }

        /// <summary>
        /// False for non-assemblies and whenever reading the definition throws.
        /// </summary>
        static bool IsWeldment(Inventor.Document doc)
        {
            try
            {
                return doc is Inventor.AssemblyDocument asm
                    && asm.ComponentDefinition is Inventor.WeldmentComponentDefinition;
            }
            catch { return false; }
        }

        /// <summary>
        /// The standard parts folder up to three levels under the project top folder: per level,
        /// the first folder named "standart", then "standard", then "std". When there is none, a
        /// STANDART folder is created under the top folder.
        /// </summary>
        public static string StandardFolderFor(string topFolder)
        {
            // Searches breadth-first, one folder level at a time down to three levels. At each
            // level all three names are checked in order before going deeper, so a "std" folder
            // one level down wins over a "standard" folder two levels down.
            var layer = new[] { topFolder };
            for (int depth = 0; depth < 3 && layer.Length > 0; depth++)
            {
                var next = new List<string>();
                foreach (string folder in layer)
                {
                    // Folders that cannot be listed are skipped.
                    string[] subs; try { subs = Directory.GetDirectories(folder); } catch { continue; }
                    next.AddRange(subs);
                }

                foreach (string word in new[] { "standart", "standard", "std" })
                {
                    string exact = next.FirstOrDefault(d => string.Equals(Path.GetFileName(d), word, StringComparison.OrdinalIgnoreCase));
                    if (exact != null) return exact;
                }
                layer = next.ToArray();
            }

            // The new folder is created directly under the top folder.
            string created = Path.Combine(topFolder, "STANDART");
            Directory.CreateDirectory(created);
            return created;
        }

        /// <summary>
        /// True when the occurrence or any occurrence above it has the purchased BOM structure, so
        /// parts inside a purchased sub-assembly count as purchased too.
        /// </summary>
        static bool IsPurchasedOrInside(Inventor.ComponentOccurrence occ)
        {
            for (Inventor.ComponentOccurrence o = occ; o != null; o = o.ParentOccurrence)
                if (o.BOMStructure == Inventor.BOMStructureEnum.kPurchasedBOMStructure) return true;
            return false;
        }

        /// <summary>
        /// Assemblies are never standard; a part counts as standard when its path contains "content
        /// center", "libraries" or "standart" in any letter case. Errors give false.
        /// </summary>
        static bool IsStandardComponent(Inventor.ComponentOccurrence occ, string path)
        {
            try
            {
                if (occ.DefinitionDocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
                    return false;

                if (!string.IsNullOrEmpty(path))
                {
                    string lower = path.ToLowerInvariant();
                    if (lower.Contains("content center") || lower.Contains("libraries") || lower.Contains("standart"))
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the name cannot be read.
        /// </summary>
        static string SafeFullFileName(Inventor.Document doc)
        {
            try { return doc.FullFileName; } catch { return null; }
        }
        
        /// <summary>
        /// Assembly number and the second- and third-level sub-assembly numbers passed down the
        /// walk; as a struct it is copied on assignment.
        /// </summary>
        struct Owner { public int Assy; public int Sub1; public int Sub2; }
    }
}

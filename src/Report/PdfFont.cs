/*
 * Turns report text into PDF text strings and the font objects that render it. PdfFontFace
 * searches the font folders for the first TrueType file on its preference list, once per weight
 * per process, and reads its metrics and character map; if none can be read, it falls back to the
 * built-in Helvetica with WinAnsi bytes. PdfFont wraps one face for one writer: Width measures
 * text, and Encode turns text into hex codes while recording each glyph it uses. WriteTo must run
 * after every Encode call, because it embeds only the recorded glyphs: a subset built by Subset
 * and Assemble, with widths and a ToUnicode map. The subset keeps the original glyph numbers,
 * which is what lets the Identity mappings in WriteTo work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareTro.Report
{
    /// <summary>
    /// One face of the report PDF's text as one writer uses it: which glyphs its pages show (the subset that
    /// gets embedded), their widths and the ToUnicode map that lets the text be searched and copied.
    /// </summary>
    internal sealed class PdfFont
    {
        /// <summary>
        /// The face comes from the process-wide PdfFontFace.Regular or Bold and may be shared; the
        /// record of used glyphs lives here, so it is per writer.
        /// </summary>
        private readonly PdfFontFace _face;
        /// <summary>
        /// Sorted, so the /W array and the ToUnicode entries come out in glyph order. When several
        /// code points land on one glyph (for example missing characters that all fall back to
        /// '?'), only the first code point is kept, so copying the text yields that one.
        /// </summary>
        private readonly SortedDictionary<int, int> _used = new SortedDictionary<int, int>();   // glyph -> code point

        public PdfFont(PdfFontFace face, string resourceName)
        {
            _face = face;
            ResourceName = resourceName;
        }

        /// <summary>
        /// The name that page content selects with "/F1 … Tf"; WriteTo also chooses the subset tag
        /// from it.
        /// </summary>
        public string ResourceName { get; private set; }

        /// <summary>"…" where the face has it, else three dots.</summary>
        public string Ellipsis
        {
            get { return _face.Has(0x2026) ? "\u2026" : "..."; }
        }

        /// <summary>The advance of the text in thousandths of the font size.</summary>
        public double Width(string text)
        {
            // The sum of the code points' advances. With the Helvetica fallback, regular "a b"
            // gives 550 + 278 + 550 = 1378, which is 13.78 points at size 10.
            double width = 0.0;
            foreach (int codePoint in CodePoints(text))
                width += _face.Advance(codePoint);
            return width;
        }

        /// <summary>The text as a PDF string for this font, noting the glyphs it uses.</summary>
        public string Encode(string text)
        {
            var hex = new StringBuilder("<");
            foreach (int codePoint in CodePoints(text))
            {
                // An embedded face writes two-byte glyph numbers (Identity-H); Helvetica writes
                // one WinAnsi byte, and unmapped characters become '?'.
                if (_face.Embedded)
                {
                    int glyph = _face.Glyph(codePoint);
                    if (!_used.ContainsKey(glyph)) _used[glyph] = codePoint;
                    // Four hex digits give the two-byte codes that the ToUnicode codespace
                    // <0000>–<FFFF> declares.
                    hex.Append(glyph.ToString("X4", CultureInfo.InvariantCulture));
                }
                else
                {
                    hex.Append(PdfFontFace.WinAnsi(codePoint).ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return hex.Append('>').ToString();
        }

        /// <summary>Writes the font's objects; returns the number of the font object the pages name.</summary>
        public int WriteTo(PdfOutput output)
        {
            // Helvetica is one of PDF's standard Type1 fonts, so it needs no font file, widths or
            // descriptor.
            if (!_face.Embedded)
            {
                return output.Object("<< /Type /Font /Subtype /Type1 /BaseFont /" + _face.Name
                    + " /Encoding /WinAnsiEncoding >>");
            }

            // Subset font names carry a tag and a '+'; F1 and F2 get different tags, so the two
            // subsets never share a name.
            string name = (ResourceName == "F1" ? "BRTRAA+" : "BRTRAB+") + _face.Name;
            // Only glyphs recorded by Encode up to this point are embedded, so all text must be
            // encoded before WriteTo is called.
            byte[] file = _face.Subset(new HashSet<int>(_used.Keys));
            // /Length1 is the length of the uncompressed font file; the stream itself holds the
            // deflated bytes.
            int fontFile = output.Stream("/Length1 " + file.Length + " /Filter /FlateDecode", PdfOutput.Deflate(file));
            // Flags 32 marks the font as nonsymbolic. StemV is fixed per weight rather than read
            // from the font.
            int descriptor = output.Object("<< /Type /FontDescriptor /FontName /" + name + " /Flags 32 /FontBBox ["
                + string.Join(" ", _face.BoundingBox.Select(v => SimplePdfWriter.Num(v)).ToArray())
                + "] /ItalicAngle 0 /Ascent " + SimplePdfWriter.Num(_face.Ascent) + " /Descent " + SimplePdfWriter.Num(_face.Descent)
                + " /CapHeight " + SimplePdfWriter.Num(_face.CapHeight) + " /StemV " + (_face.IsBold ? 120 : 80)
                + " /FontFile2 " + fontFile + " 0 R >>");

            // One "glyph [width]" entry per used glyph. For example, glyph 36 with an advance of
            // 1185 units in a 2048-unit em gives "36 [578.613]".
            var widths = new StringBuilder();
            foreach (int glyph in _used.Keys)
                widths.Append(glyph).Append(" [").Append(SimplePdfWriter.Num(_face.GlyphAdvance(glyph))).Append("] ");
            int descendant = output.Object("<< /Type /Font /Subtype /CIDFontType2 /BaseFont /" + name
                + " /CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> /FontDescriptor "
                + descriptor + " 0 R /W [" + widths + "] /CIDToGIDMap /Identity >>");
            // The CMap is plain ASCII text, written uncompressed.
            int toUnicode = output.Stream(string.Empty, Encoding.ASCII.GetBytes(ToUnicode()));
            // With Identity-H the two-byte codes are CIDs, and /CIDToGIDMap /Identity turns each
            // CID into the same glyph number. This holds because Subset never renumbers glyphs.
            return output.Object("<< /Type /Font /Subtype /Type0 /BaseFont /" + name + " /Encoding /Identity-H /DescendantFonts ["
                + descendant + " 0 R] /ToUnicode " + toUnicode + " 0 R >>");
        }

        private string ToUnicode()
        {
            var map = new StringBuilder();
            map.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n")
                .Append("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n")
                .Append("/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n")
                .Append("1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
            // A beginbfchar block may hold at most 100 entries, so the pairs are written in
            // chunks: 250 glyphs give blocks of 100, 100 and 50.
            List<KeyValuePair<int, int>> pairs = _used.ToList();
            for (int start = 0; start < pairs.Count; start += 100)
            {
                List<KeyValuePair<int, int>> chunk = pairs.Skip(start).Take(100).ToList();
                map.Append(chunk.Count).Append(" beginbfchar\n");
                foreach (KeyValuePair<int, int> pair in chunk)
                {
                    // A lone surrogate from CodePoints cannot pass through char.ConvertFromUtf32,
                    // which throws for those values, so it maps to '?'. Code points above U+FFFF
                    // become two UTF-16 units; for example, U+1F600 is written <D83DDE00>.
                    string unicode = string.Concat(char.ConvertFromUtf32(pair.Value >= 0xD800 && pair.Value <= 0xDFFF ? '?' : pair.Value)
                        .Select(c => ((int)c).ToString("X4", CultureInfo.InvariantCulture)).ToArray());
                    map.Append('<').Append(pair.Key.ToString("X4", CultureInfo.InvariantCulture)).Append("> <")
                        .Append(unicode).Append(">\n");
                }
                map.Append("endbfchar\n");
            }
            map.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n");
            return map.ToString();
        }

        /// <summary>
        /// Joins each valid surrogate pair into one code point; an unpaired half is yielded as its
        /// own value. Null or empty text yields nothing.
        /// </summary>
        private static IEnumerable<int> CodePoints(string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    yield return char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                }
                else
                {
                    yield return text[i];
                }
            }
        }
    }

    /// <summary>
    /// A TrueType font file read from the machine's fonts (Segoe UI, Arial, DejaVu Sans, Liberation Sans: the first
    /// found), or, when none is there, PDF's own Helvetica. Read once per process.
    /// </summary>
    internal sealed class PdfFontFace
    {
        /// <summary>
        /// Lazy, so each weight is searched for and parsed at most once per process, on first use.
        /// </summary>
        public static readonly Lazy<PdfFontFace> Regular = new Lazy<PdfFontFace>(() => Find(false));
        public static readonly Lazy<PdfFontFace> Bold = new Lazy<PdfFontFace>(() => Find(true));

        /// <summary>
        /// The order is the order of preference: the first of these names found in any folder is
        /// used.
        /// </summary>
        private static readonly string[] RegularFiles = { "segoeui.ttf", "arial.ttf", "DejaVuSans.ttf", "LiberationSans-Regular.ttf" };
        private static readonly string[] BoldFiles = { "segoeuib.ttf", "arialbd.ttf", "DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf" };

        private readonly byte[] _data;
        /// <summary>
        /// Table tag mapped to its {offset, length} within _data.
        /// </summary>
        private readonly Dictionary<string, int[]> _tables = new Dictionary<string, int[]>(StringComparer.Ordinal);
        /// <summary>
        /// Unicode code point mapped to its glyph number, filled from the chosen cmap subtable.
        /// </summary>
        private readonly Dictionary<int, int> _glyphs = new Dictionary<int, int>();
        /// <summary>
        /// The advance widths of the first numberOfHMetrics glyphs, in font units.
        /// </summary>
        private int[] _advances;
        /// <summary>
        /// Glyph i's outline occupies the bytes from _loca[i] to _loca[i + 1] within glyf; the
        /// array has _glyphCount + 1 entries.
        /// </summary>
        private int[] _loca;
        private int _unitsPerEm;
        private int _glyphCount;

        private PdfFontFace(string name, bool bold, byte[] data)
        {
            Name = name;
            IsBold = bold;
            _data = data;
            if (data != null) Read();
        }

        public string Name { get; private set; }
        public bool IsBold { get; private set; }
        public bool Embedded { get { return _data != null; } }
        public double[] BoundingBox { get; private set; }
        public double Ascent { get; private set; }
        public double Descent { get; private set; }
        public double CapHeight { get; private set; }

        public bool Has(int codePoint)
        {
            // WinAnsi returns '?' for anything unmapped, so the question mark itself has to be
            // tested separately.
            return Embedded ? _glyphs.ContainsKey(codePoint) : WinAnsi(codePoint) != '?' || codePoint == '?';
        }

        /// <summary>The glyph of a character: the question mark's where the font has none.</summary>
        public int Glyph(int codePoint)
        {
            int glyph;
            if (_glyphs.TryGetValue(codePoint, out glyph)) return glyph;
            // A missing character takes the '?' glyph, or glyph 0 (.notdef) if the font lacks that
            // too.
            return _glyphs.TryGetValue('?', out glyph) ? glyph : 0;
        }

        /// <summary>A character's advance in thousandths of the font size.</summary>
        public double Advance(int codePoint)
        {
            // Fixed estimates rather than real Helvetica widths, so fallback measuring is
            // approximate.
            if (!Embedded) return WinAnsi(codePoint) == ' ' ? 278 : IsBold ? 590 : 550;   // Helvetica, on average
            return GlyphAdvance(Glyph(codePoint));
        }

        public double GlyphAdvance(int glyph)
        {
            // In TrueType, glyphs past numberOfHMetrics all share the last listed advance.
            int advance = glyph < _advances.Length ? _advances[glyph] : _advances[_advances.Length - 1];
            // Converts font units to thousandths of the em; for example, 1229 units at 2048 per em
            // gives about 600.1.
            return advance * 1000.0 / _unitsPerEm;
        }

        /// <summary>The WinAnsi byte for a character of the fallback Helvetica; '?' where it has none.</summary>
        public static int WinAnsi(int codePoint)
        {
            // Printable ASCII and the Latin-1 range from 160 to 255 keep their values; the listed
            // punctuation takes WinAnsi's slots in the 0x80–0x9F range.
            if (codePoint >= 32 && codePoint < 127 || codePoint >= 160 && codePoint <= 255) return codePoint;
            switch (codePoint)
            {
                case 0x20AC: return 0x80;
                case 0x2026: return 0x85;
                case 0x2018: return 0x91;
                case 0x2019: return 0x92;
                case 0x201C: return 0x93;
                case 0x201D: return 0x94;
                case 0x2022: return 0x95;
                case 0x2013: return 0x96;
                case 0x2014: return 0x97;
                case 0x2122: return 0x99;
                default: return '?';
            }
        }

        private static PdfFontFace Find(bool bold)
        {
            // Maps each file name to the first path found for it, ignoring case, so a folder
            // listed earlier wins over a later one.
            var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string folder in FontFolders())
            {
                try
                {
                    if (!Directory.Exists(folder)) continue;
                    // All subdirectories are searched, because Linux font trees keep files in
                    // nested folders.
                    foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                    {
                        string key = Path.GetFileName(file);
                        if (!files.ContainsKey(key)) files[key] = file;
                    }
                }
                catch (Exception)
                {
                    // An unreadable fonts folder: look in the next.
                }
            }

            foreach (string wanted in bold ? BoldFiles : RegularFiles)
            {
                string path;
                if (!files.TryGetValue(wanted, out path)) continue;
                try
                {
                    // PDF names allow only a limited character set, so only ASCII letters, digits
                    // and '-' are kept, for example "DejaVuSans-Bold".
                    string name = new string(Path.GetFileNameWithoutExtension(path)
                        .Where(c => c < 128 && (char.IsLetterOrDigit(c) || c == '-')).ToArray());
                    return new PdfFontFace(name, bold, File.ReadAllBytes(path));
                }
                catch (Exception error)
                {
                    // Read throws on a missing table or a missing Unicode cmap. The error lands
                    // here, and the next preferred name is tried.
                    Diagnostics.ErrorLog.Write(error, "reading the report font " + path);
                }
            }
            // Null data makes Embedded false, which selects the Helvetica paths everywhere else.
            return new PdfFontFace(bold ? "Helvetica-Bold" : "Helvetica", bold, null);
        }

        private static IEnumerable<string> FontFolders()
        {
            string system = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (!string.IsNullOrEmpty(system)) yield return system;
            string windows = Environment.GetEnvironmentVariable("WINDIR");
            if (!string.IsNullOrEmpty(windows)) yield return Path.Combine(windows, "Fonts");
            yield return "/usr/share/fonts";
            yield return "/usr/local/share/fonts";
            string home = Environment.GetEnvironmentVariable("HOME");
            if (!string.IsNullOrEmpty(home))
            {
                yield return Path.Combine(home, ".fonts");
                yield return Path.Combine(home, ".local/share/fonts");
            }
        }

        // ----- reading the TrueType tables -----

        private void Read()
        {
            // The sfnt header holds the table count at offset 4. The 16-byte table records start
            // at 12: tag, checksum, offset, length.
            int count = U16(4);
            for (int i = 0; i < count; i++)
            {
                int record = 12 + 16 * i;
                string tag = Encoding.ASCII.GetString(_data, record, 4);
                _tables[tag] = new[] { (int)U32(record + 8), (int)U32(record + 12) };
            }

            int head = Table("head");
            // Within head: unitsPerEm is at 18, the bounding box (xMin, yMin, xMax, yMax) at
            // 36–42, and indexToLocFormat at 50, where 1 means 32-bit loca offsets.
            _unitsPerEm = U16(head + 18);
            double scale = 1000.0 / _unitsPerEm;
            BoundingBox = new[] { S16(head + 36) * scale, S16(head + 38) * scale, S16(head + 40) * scale, S16(head + 42) * scale };
            bool longLoca = S16(head + 50) == 1;

            // Within hhea: ascender is at 4, descender at 6 and numberOfHMetrics at 34. maxp holds
            // numGlyphs at 4.
            int hhea = Table("hhea");
            Ascent = S16(hhea + 4) * scale;
            Descent = S16(hhea + 6) * scale;
            int metrics = U16(hhea + 34);
            _glyphCount = U16(Table("maxp") + 4);

            int hmtx = Table("hmtx");
            _advances = new int[Math.Max(1, metrics)];
            // Each hmtx record is 4 bytes, an advance followed by a left side bearing; only the
            // advances are kept.
            for (int i = 0; i < metrics; i++) _advances[i] = U16(hmtx + 4 * i);

            // Defaults to 70% of the ascent. An OS/2 table of version 2 or later and at least 90
            // bytes supplies sCapHeight at offset 88.
            CapHeight = Ascent * 0.7;
            int[] os2;
            if (_tables.TryGetValue("OS/2", out os2) && U16(os2[0]) >= 2 && os2[1] >= 90)
                CapHeight = S16(os2[0] + 88) * scale;

            int loca = Table("loca");
            _loca = new int[_glyphCount + 1];
            for (int i = 0; i <= _glyphCount; i++)
                _loca[i] = longLoca ? (int)U32(loca + 4 * i) : U16(loca + 2 * i) * 2;

            ReadCharacterMap();
        }

        private void ReadCharacterMap()
        {
            int cmap = Table("cmap");
            int best = -1, bestScore = 0;
            // Scores the subtables: format 12 Unicode scores 3, format 4 Unicode BMP scores 2, any
            // other Windows format 4 scores 1, and everything else 0. On a tie the earlier
            // subtable stays.
            for (int i = 0; i < U16(cmap + 2); i++)
            {
                int record = cmap + 4 + 8 * i;
                int platform = U16(record), encoding = U16(record + 2);
                int table = cmap + (int)U32(record + 4);
                int format = U16(table);
                int score = format == 12 && (platform == 3 && encoding == 10 || platform == 0) ? 3
                    : format == 4 && (platform == 3 && encoding == 1 || platform == 0) ? 2
                    : format == 4 && platform == 3 ? 1 : 0;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = table;
                }
            }
            if (best < 0) throw new InvalidDataException("The font has no Unicode character map.");

            if (U16(best) == 12)
            {
                // Format 12 has numGroups at 12, followed by 12-byte groups of startChar, endChar
                // and startGlyph. For example, 0x41–0x43 starting at glyph 36 maps A to 36, B to
                // 37 and C to 38.
                long groups = U32(best + 12);
                for (int i = 0; i < groups; i++)
                {
                    int group = best + 16 + 12 * i;
                    long first = U32(group), last = U32(group + 4), glyph = U32(group + 8);
                    for (long c = first; c <= last && c <= 0x10FFFF; c++)
                        _glyphs[(int)c] = (int)(glyph + c - first);
                }
                return;
            }

            // Format 4 has segCountX2 at 6 and the endCode array at 14. After a 2-byte pad come
            // the startCode, idDelta and idRangeOffset arrays.
            int segments = U16(best + 6) / 2;
            int ends = best + 14, starts = ends + 2 * segments + 2;
            int deltas = starts + 2 * segments, ranges = deltas + 2 * segments;
            for (int i = 0; i < segments; i++)
            {
                int start = U16(starts + 2 * i), end = U16(ends + 2 * i);
                int delta = S16(deltas + 2 * i), range = U16(ranges + 2 * i);
                // Code 0xFFFF only closes the last segment and is never mapped.
                for (int c = start; c <= end && c != 0xFFFF; c++)
                {
                    int glyph;
                    if (range == 0)
                    {
                        // With no range offset, the glyph is (code + delta) mod 65536; for
                        // example, 0x41 with delta −29 gives 36.
                        glyph = (c + delta) & 0xFFFF;
                    }
                    else
                    {
                        // The range offset counts bytes from this segment's own idRangeOffset
                        // entry into glyphIdArray. A 0 read there means missing, and the delta is
                        // not applied to it.
                        glyph = U16(ranges + 2 * i + range + 2 * (c - start));
                        if (glyph != 0) glyph = (glyph + delta) & 0xFFFF;
                    }
                    // Glyph 0 and out-of-range numbers are left out, so Has reports those
                    // characters as missing and Glyph falls back to '?'.
                    if (glyph != 0 && glyph < _glyphCount) _glyphs[c] = glyph;
                }
            }
        }

        // ----- writing the subset -----

        /// <summary>
        /// The font file with only these glyphs' outlines (and the glyphs they are built from) left in; every glyph
        /// keeps its number, so the page text addresses glyphs directly.
        /// </summary>
        public byte[] Subset(HashSet<int> glyphs)
        {
            int glyf = Table("glyf");
            // Glyph 0 (.notdef) is always kept, and numbers the font lacks are dropped.
            var keep = new HashSet<int>(glyphs.Where(g => g < _glyphCount)) { 0 };
            var pending = new Queue<int>(keep);
            while (pending.Count > 0)
            {
                int glyph = pending.Dequeue();
                int at = glyf + _loca[glyph];
                // Empty outlines and simple glyphs (numberOfContours ≥ 0) have no parts. A
                // composite's component records follow its 10-byte header.
                if (_loca[glyph + 1] - _loca[glyph] < 10 || S16(at) >= 0) continue;
                int p = at + 10;
                while (true)
                {
                    int flags = U16(p);
                    int part = U16(p + 2);
                    // HashSet.Add is true only the first time, so shared components are queued
                    // once and nested composites are followed to any depth.
                    if (part < _glyphCount && keep.Add(part)) pending.Enqueue(part);
                    // Each record holds flags and a glyph index, then the arguments: two words if
                    // flag 0x1 is set, else two bytes. Next comes a scale of 2, 4 or 8 bytes
                    // (flags 0x8, 0x40, 0x80). Flag 0x20 means another component follows.
                    p += 4 + ((flags & 0x1) != 0 ? 4 : 2);
                    p += (flags & 0x8) != 0 ? 2 : (flags & 0x40) != 0 ? 4 : (flags & 0x80) != 0 ? 8 : 0;
                    if ((flags & 0x20) == 0) break;
                }
            }

            var outlines = new MemoryStream();
            var loca = new byte[4 * (_glyphCount + 1)];
            // The loca table keeps all _glyphCount + 1 entries. A dropped glyph gets the same
            // offset as the next one, so it is empty but keeps its number. The last entry is the
            // total length.
            for (int glyph = 0; glyph <= _glyphCount; glyph++)
            {
                PutU32(loca, 4 * glyph, (uint)outlines.Length);
                if (glyph == _glyphCount || !keep.Contains(glyph)) continue;
                int length = _loca[glyph + 1] - _loca[glyph];
                // After each outline the data is padded to a multiple of 4, so every offset stays
                // 4-aligned.
                outlines.Write(_data, glyf + _loca[glyph], length);
                while (outlines.Length % 4 != 0) outlines.WriteByte(0);
            }

            var tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            // cmap, name, post and OS/2 are not copied; the PDF reaches glyphs by number. The
            // hinting tables are copied when present.
            foreach (string tag in new[] { "head", "hhea", "maxp", "hmtx", "cvt ", "fpgm", "prep" })
            {
                int[] table;
                if (!_tables.TryGetValue(tag, out table)) continue;
                var copy = new byte[table[1]];
                Array.Copy(_data, table[0], copy, 0, table[1]);
                tables[tag] = copy;
            }
            // Working on the copy of head, checkSumAdjustment is zeroed before the file checksum
            // is taken, and indexToLocFormat is set to 1 to match the rebuilt 32-bit loca.
            PutU32(tables["head"], 8, 0);
            tables["head"][50] = 0;
            tables["head"][51] = 1;   // long loca offsets
            tables["loca"] = loca;
            tables["glyf"] = outlines.ToArray();
            return Assemble(tables);
        }

        private static byte[] Assemble(SortedDictionary<string, byte[]> tables)
        {
            int count = tables.Count;
            int power = 1, log = 0;
            // power becomes the largest power of two not above count. For 9 tables that gives 8,
            // log 3, searchRange 128 and rangeShift 16.
            while (power * 2 <= count) { power *= 2; log++; }
            int offset = 12 + 16 * count;
            // Each table is padded to a multiple of 4 bytes; the array starts zeroed, so the
            // padding is zeros.
            int total = offset + tables.Values.Sum(t => (t.Length + 3) & ~3);
            var file = new byte[total];
            PutU32(file, 0, 0x00010000);
            PutU16(file, 4, count);
            PutU16(file, 6, power * 16);
            PutU16(file, 8, log);
            PutU16(file, 10, count * 16 - power * 16);

            int record = 12;
            int headAt = 0;
            // Ordinal order in the SortedDictionary writes the records sorted by tag, as the table
            // directory requires.
            foreach (KeyValuePair<string, byte[]> table in tables)
            {
                Encoding.ASCII.GetBytes(table.Key, 0, 4, file, record);
                Array.Copy(table.Value, 0, file, offset, table.Value.Length);
                // The checksum covers the table just copied into place; its zero padding does not
                // change the sum.
                PutU32(file, record + 4, Checksum(file, offset, table.Value.Length));
                PutU32(file, record + 8, (uint)offset);
                PutU32(file, record + 12, (uint)table.Value.Length);
                if (table.Key == "head") headAt = offset;
                offset += (table.Value.Length + 3) & ~3;
                record += 16;
            }
            // checkSumAdjustment is set so that the whole file sums to the fixed value defined by
            // the TrueType format.
            PutU32(file, headAt + 8, unchecked(0xB1B0AFBA - Checksum(file, 0, file.Length)));
            return file;
        }

        /// <summary>
        /// Adds big-endian 32-bit words, zero-padding the last one, with wrap-around addition.
        /// </summary>
        private static uint Checksum(byte[] data, int offset, int length)
        {
            uint sum = 0;
            for (int i = 0; i < length; i += 4)
            {
                uint word = 0;
                for (int k = 0; k < 4; k++)
                    word = (word << 8) | (i + k < length ? data[offset + i + k] : (byte)0);
                sum = unchecked(sum + word);
            }
            return sum;
        }

        private int Table(string tag)
        {
            int[] table;
            if (!_tables.TryGetValue(tag, out table))
                throw new InvalidDataException("The font has no '" + tag + "' table.");
            return table[0];
        }

        private int U16(int at)
        {
            // TrueType stores numbers big-endian.
            return (_data[at] << 8) | _data[at + 1];
        }

        private int S16(int at)
        {
            return (short)U16(at);
        }

        private long U32(int at)
        {
            return ((long)_data[at] << 24) | ((long)_data[at + 1] << 16) | ((long)_data[at + 2] << 8) | _data[at + 3];
        }

        private static void PutU16(byte[] data, int at, int value)
        {
            data[at] = (byte)(value >> 8);
            data[at + 1] = (byte)value;
        }

        private static void PutU32(byte[] data, int at, uint value)
        {
            data[at] = (byte)(value >> 24);
            data[at + 1] = (byte)(value >> 16);
            data[at + 2] = (byte)(value >> 8);
            data[at + 3] = (byte)value;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareTro.Report
{
    /// <summary>
    /// A small PDF writer for the reports: A4 pages measured in points with the origin at the bottom
    /// left, text left/centre/right aligned in a regular and a bold face, lines, rectangles and
    /// pictures. Pages stay open until Save, so frames and page numbers can be stamped on every page
    /// at the end (SelectPage).
    ///
    /// Text is set in a TrueType font found on the machine (Segoe UI, Arial, DejaVu Sans or Liberation
    /// Sans, regular and bold), embedded as a subset with a ToUnicode map, so Turkish letters, dashes
    /// and the translated strings print and can be copied. Without such a font it falls back to PDF's
    /// own Helvetica, which reaches only the Latin-1 letters.
    /// </summary>
    public sealed class SimplePdfWriter
    {
        /// <summary>
        /// A4 in points of 1/72 inch: 210 mm / 25.4 * 72 ≈ 595.3 and 297 mm gives ≈ 841.9, rounded
        /// to whole points. Every page gets this MediaBox.
        /// </summary>
        public const double PageWidth = 595.0;
        public const double PageHeight = 842.0;

        private readonly List<StringBuilder> _pages = new List<StringBuilder>();
        /// <summary>
        /// _images and _pictures run in step: entry i of both is the same picture, drawn as
        /// /Im(i+1). _images only serves to find a picture already taken.
        /// </summary>
        private readonly List<Image> _images = new List<Image>();
        private readonly List<PictureData> _pictures = new List<PictureData>();
        private readonly PdfFont _regular;
        private readonly PdfFont _bold;
        /// <summary>
        /// Index into _pages of the page that drawing calls append to.
        /// </summary>
        private int _current;

        public SimplePdfWriter()
        {
            _regular = new PdfFont(PdfFontFace.Regular.Value, "F1");
            _bold = new PdfFont(PdfFontFace.Bold.Value, "F2");
            // Starts with one page, so drawing works before any NewPage and PageCount is never
            // below 1.
            NewPage();
        }

        public int PageCount
        {
            get { return _pages.Count; }
        }

        /// <summary>Adds a page and draws on it from now on.</summary>
        public void NewPage()
        {
            _pages.Add(new StringBuilder());
            // Always moves drawing to the new, last page, even after SelectPage chose an earlier
            // one.
            _current = _pages.Count - 1;
        }

        /// <summary>Draws on an earlier page (0 = the first).</summary>
        public void SelectPage(int index)
        {
            if (index < 0 || index >= _pages.Count)
                throw new ArgumentOutOfRangeException("index");
            _current = index;
        }

        /// <summary>Text whose baseline starts at (x, y); gray 0 = black, 1 = white.</summary>
        public void Text(double x, double y, string text, double size, bool bold, double gray)
        {
            // Null or empty text writes nothing, not even an empty BT/ET block.
            if (string.IsNullOrEmpty(text)) return;
            PdfFont font = bold ? _bold : _regular;
            // Each call names its own font, size and gray, and Td starts from the origin inside
            // BT, so x and y are page coordinates.
            _pages[_current].Append("BT /").Append(font.ResourceName).Append(' ').Append(Num(size)).Append(" Tf ")
                .Append(Num(gray)).Append(" g ").Append(Num(x)).Append(' ').Append(Num(y)).Append(" Td ")
                .Append(font.Encode(text)).Append(" Tj ET\n");
        }

        /// <summary>Text centred on x.</summary>
        public void TextCentre(double x, double y, string text, double size, bool bold, double gray)
        {
            Text(x - TextWidth(text, size, bold) / 2.0, y, text, size, bold, gray);
        }

        /// <summary>Text ending at x.</summary>
        public void TextRight(double x, double y, string text, double size, bool bold, double gray)
        {
            Text(x - TextWidth(text, size, bold), y, text, size, bold, gray);
        }

        /// <summary>The width in points that the text takes at this size.</summary>
        public double TextWidth(string text, double size, bool bold)
        {
            if (string.IsNullOrEmpty(text)) return 0.0;
            // Font widths are in 1/1000 of the font size: a string 2500 units wide at 10 pt takes
            // 25 pt.
            return (bold ? _bold : _regular).Width(text) * size / 1000.0;
        }

        /// <summary>The text, cut with an ellipsis where it is wider than <paramref name="width"/>.</summary>
        public string Fit(string text, double width, double size, bool bold)
        {
            // Null comes back as an empty string, so callers can measure or draw the result
            // directly.
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            if (TextWidth(text, size, bold) <= width) return text;

            string more = (bold ? _bold : _regular).Ellipsis;
            int length = text.Length;
            while (length > 0)
            {
                if (char.IsLowSurrogate(text[length - 1]) && length > 1) length--;
                // Trailing spaces are trimmed before the ellipsis is added, so it sits right after
                // the last visible character.
                string cut = text.Substring(0, length).TrimEnd() + more;
                if (TextWidth(cut, size, bold) <= width) return cut;
                length--;
            }
            // Reached when not even one character plus the ellipsis fits the width.
            return string.Empty;
        }

        /// <summary>
        /// The text broken into lines no wider than <paramref name="width"/>, at spaces where it can, inside a word
        /// where the word alone is too wide; at most <paramref name="maxLines"/> lines (0: no limit), the last one
        /// cut with an ellipsis. Always at least one line.
        /// </summary>
        public List<string> Wrap(string text, double width, double size, bool bold, int maxLines = 0)
        {
            var lines = new List<string>();
            // Line breaks start new paragraphs, and each paragraph gives at least one line, so an
            // empty text gives one empty line.
            string[] paragraphs = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            foreach (string paragraph in paragraphs)
            {
                string line = string.Empty;
                // Splitting on single spaces turns runs of spaces into empty words, which stay
                // inside the lines.
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (TextWidth(candidate, size, bold) <= width)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0) lines.Add(line);
                    string rest = word;
                    // A word wider than the width is cut into the longest pieces that fit. Each
                    // piece keeps at least one character, so the loop ends even when a single
                    // character is too wide.
                    while (rest.Length > 1 && TextWidth(rest, size, bold) > width)
                    {
                        int take = rest.Length - 1;
                        while (take > 1 && TextWidth(rest.Substring(0, take), size, bold) > width) take--;
                        // Ends the piece before a high surrogate so a surrogate pair stays
                        // together.
                        if (char.IsHighSurrogate(rest[take - 1]) && take > 1) take--;
                        lines.Add(rest.Substring(0, take));
                        rest = rest.Substring(take);
                    }
                    // The last piece of a cut word starts the next line, and following words may
                    // join it.
                    line = rest;
                }
                lines.Add(line);
            }

            if (maxLines > 0 && lines.Count > maxLines)
            {
                // Lines beyond the limit are joined back onto the last kept line with spaces.
                // Example: maxLines 2 and lines "a", "b", "c" keep "a" and fit "b c" with an
                // ellipsis.
                string last = string.Join(" ", lines.Skip(maxLines - 1).ToArray());
                lines.RemoveRange(maxLines - 1, lines.Count - maxLines + 1);
                string more = (bold ? _bold : _regular).Ellipsis;
                string cut = Fit(last + more, width, size, bold);
                // The ellipsis is appended before fitting, so dropped lines are marked even when
                // the joined text would fit. If Fit cannot keep the ellipsis, the joined text is
                // fitted on its own.
                lines.Add(cut.EndsWith(more, StringComparison.Ordinal) ? cut : Fit(last, width, size, bold));
            }
            return lines;
        }

        /// <summary>A straight line of the given width in points; gray 0 = black.</summary>
        public void Line(double x1, double y1, double x2, double y2, double width, double gray)
        {
            // q and Q keep this stroke gray and line width from carrying over to later drawing on
            // the page.
            _pages[_current].Append("q ").Append(Num(gray)).Append(" G ").Append(Num(width)).Append(" w ")
                .Append(Num(x1)).Append(' ').Append(Num(y1)).Append(" m ")
                .Append(Num(x2)).Append(' ').Append(Num(y2)).Append(" l S Q\n");
        }

        /// <summary>
        /// A rectangle from its lower left corner: filled with the gray (its edge stroked in the same gray) when
        /// <paramref name="fill"/>, else outlined in the gray with lines of <paramref name="lineWidth"/>.
        /// </summary>
        public void Rect(double x, double y, double width, double height, double gray, bool fill, double lineWidth)
        {
            // With fill, B fills and then strokes in the same gray, so the edge reaches
            // lineWidth/2 beyond the box on each side. Without fill only the outline is stroked.
            _pages[_current].Append("q ").Append(fill ? Num(gray) + " g " : string.Empty).Append(Num(gray)).Append(" G ")
                .Append(Num(lineWidth)).Append(" w ")
                .Append(Num(x)).Append(' ').Append(Num(y)).Append(' ').Append(Num(width)).Append(' ').Append(Num(height))
                .Append(fill ? " re B Q\n" : " re S Q\n");
        }

        /// <summary>
        /// A picture (read from a JPEG or PNG, or drawn) stretched into the box; its pixels are taken at once (the
        /// caller may dispose it before Save) and kept once however often it is drawn.
        /// </summary>
        public void Image(Image image, double x, double y, double width, double height)
        {
            if (image == null) return;
            // Drawing the same Image instance again reuses its first entry, so its pixels are
            // stored once.
            int index = _images.IndexOf(image);
            if (index < 0)
            {
                _images.Add(image);
                // Pixels are read here, not at Save, which is why the caller may dispose the image
                // afterwards.
                _pictures.Add(PictureData.From(image));
                index = _images.Count - 1;
            }
            // The cm matrix scales the image's unit square to width × height at (x, y), so the
            // picture fills the box whatever its own aspect ratio.
            _pages[_current].Append("q ").Append(Num(width)).Append(" 0 0 ").Append(Num(height)).Append(' ')
                .Append(Num(x)).Append(' ').Append(Num(y)).Append(" cm /Im").Append(index + 1).Append(" Do Q\n");
        }

        /// <summary>Writes the document.</summary>
        public void Save(string path)
        {
            var output = new PdfOutput();
            // The catalog and page tree get numbers 1 and 2 first, so every page can name its
            // parent before that object is written.
            int catalog = output.Reserve();
            int pagesNode = output.Reserve();

            var fontObjects = new List<KeyValuePair<PdfFont, int>>();
            foreach (PdfFont font in new[] { _regular, _bold })
                fontObjects.Add(new KeyValuePair<PdfFont, int>(font, font.WriteTo(output)));

            var imageObjects = new List<int>();
            foreach (PictureData picture in _pictures)
                imageObjects.Add(picture.WriteTo(output));

            // One resources dictionary names both fonts and every picture, and all pages share it.
            var resources = new StringBuilder("<< /Font <<");
            foreach (KeyValuePair<PdfFont, int> font in fontObjects)
                resources.Append(" /").Append(font.Key.ResourceName).Append(' ').Append(font.Value).Append(" 0 R");
            resources.Append(" >>");
            if (imageObjects.Count > 0)
            {
                resources.Append(" /XObject <<");
                for (int i = 0; i < imageObjects.Count; i++)
                    resources.Append(" /Im").Append(i + 1).Append(' ').Append(imageObjects[i]).Append(" 0 R");
                resources.Append(" >>");
            }
            resources.Append(" >>");

            var pageObjects = new List<int>();
            foreach (StringBuilder page in _pages)
            {
                int content = output.Stream(string.Empty, Encoding.ASCII.GetBytes(page.ToString()));
                pageObjects.Add(output.Object("<< /Type /Page /Parent " + pagesNode + " 0 R /MediaBox [0 0 "
                    + Num(PageWidth) + " " + Num(PageHeight) + "] /Resources " + resources
                    + " /Contents " + content + " 0 R >>"));
            }

            // Pages keep the order they were added in, whatever order SelectPage visited them in.
            output.Object(pagesNode, "<< /Type /Pages /Kids [" + string.Join(" ", pageObjects.Select(p => p + " 0 R").ToArray())
                + "] /Count " + pageObjects.Count + " >>");
            output.Object(catalog, "<< /Type /Catalog /Pages " + pagesNode + " 0 R >>");
            // Any existing file at the path is overwritten.
            File.WriteAllBytes(path, output.Finish(catalog));
        }

        internal static string Num(double value)
        {
            // Invariant culture keeps the decimal point a dot, as PDF needs. At most three
            // decimals and no trailing zeros: 12.5 gives "12.5" and 1/3 gives "0.333".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A picture's pixels as PDF image data: deflated RGB, and a deflated soft mask where it is not opaque.</summary>
    internal sealed class PictureData
    {
        private int _width;
        private int _height;
        private byte[] _rgb;
        private byte[] _alpha;

        public static PictureData From(Image image)
        {
            int width = image.Width;
            int height = image.Height;
            // Three bytes per pixel for colour plus one for alpha before deflating: a 1000 × 1000
            // picture needs 4 MB here.
            var rgb = new byte[width * height * 3];
            var alpha = new byte[width * height];
            bool transparent = false;
            // Drawing into a fresh 32-bit ARGB bitmap lets every source pixel format be read the
            // same way below.
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.DrawImage(image, 0, 0, width, height);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly,
                    PixelFormat.Format32bppArgb);
                try
                {
                    var row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        // Rows are copied one at a time from Scan0 + y * Stride, the distance
                        // between rows in locked memory.
                        System.Runtime.InteropServices.Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), row, 0, row.Length);
                        for (int x = 0; x < width; x++)
                        {
                            int at = y * width + x;
                            // Locked 32-bit ARGB pixels lie in memory as blue, green, red, alpha,
                            // so the bytes are reordered to RGB.
                            rgb[at * 3] = row[x * 4 + 2];
                            rgb[at * 3 + 1] = row[x * 4 + 1];
                            rgb[at * 3 + 2] = row[x * 4];
                            alpha[at] = row[x * 4 + 3];
                            // A single pixel that is not fully opaque is enough for a soft mask to
                            // be written.
                            if (alpha[at] != 255) transparent = true;
                        }
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
            return new PictureData
            {
                _width = width,
                _height = height,
                _rgb = PdfOutput.Deflate(rgb),
                _alpha = transparent ? PdfOutput.Deflate(alpha) : null
            };
        }

        /// <summary>Writes the image object (and its mask); returns its number.</summary>
        public int WriteTo(PdfOutput output)
        {
            string size = " /Width " + _width + " /Height " + _height + " /BitsPerComponent 8";
            string mask = string.Empty;
            if (_alpha != null)
            {
                // The mask is written first so that its object number is known for /SMask in the
                // image written next.
                int soft = output.Stream("/Type /XObject /Subtype /Image" + size + " /ColorSpace /DeviceGray /Filter /FlateDecode", _alpha);
                mask = " /SMask " + soft + " 0 R";
            }
            // Returns the number of the RGB image, which is the object pages refer to.
            return output.Stream("/Type /XObject /Subtype /Image" + size + " /ColorSpace /DeviceRGB /Filter /FlateDecode" + mask, _rgb);
        }
    }

    /// <summary>The numbered objects of a PDF file being written, and its cross-reference table.</summary>
    internal sealed class PdfOutput
    {
        private readonly MemoryStream _bytes = new MemoryStream();
        /// <summary>
        /// Byte offset of each object at index number - 1. The value -1 marks a number that is
        /// reserved but not yet written.
        /// </summary>
        private readonly List<long> _offsets = new List<long>();

        public PdfOutput()
        {
            // By PDF convention a comment line of non-ASCII bytes follows the version line, so
            // that tools treat the file as binary.
            Write("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
        }

        /// <summary>A number for an object written later.</summary>
        public int Reserve()
        {
            _offsets.Add(-1);
            // Numbers start at 1, because 0 is the free entry at the head of the cross-reference
            // table.
            return _offsets.Count;
        }

        public int Object(string body)
        {
            int number = Reserve();
            Object(number, body);
            return number;
        }

        public void Object(int number, string body)
        {
            // The offset is taken before the header is written, because the table must point at "N
            // 0 obj".
            _offsets[number - 1] = _bytes.Position;
            Write(number + " 0 obj\n" + body + "\nendobj\n");
        }

        /// <summary>A stream object; <paramref name="entries"/> are its dictionary's entries besides /Length.</summary>
        public int Stream(string entries, byte[] data)
        {
            int number = Reserve();
            _offsets[number - 1] = _bytes.Position;
            // /Length is the byte count of data as given. The data goes straight to the stream,
            // not through the Latin-1 text path.
            Write(number + " 0 obj\n<< " + entries + " /Length " + data.Length + " >>\nstream\n");
            _bytes.Write(data, 0, data.Length);
            Write("\nendstream\nendobj\n");
            return number;
        }

        public byte[] Finish(int catalog)
        {
            // startxref must give the byte offset of the "xref" keyword, so it is read before the
            // table is written.
            long xref = _bytes.Position;
            var table = new StringBuilder();
            // Each entry is exactly 20 bytes: a ten-digit offset, space, five-digit generation,
            // space, type, space, newline. /Size counts object 0 too, so 5 objects give /Size 6.
            table.Append("xref\n0 ").Append(_offsets.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (long offset in _offsets)
                table.Append(offset.ToString("0000000000", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            table.Append("trailer\n<< /Size ").Append(_offsets.Count + 1).Append(" /Root ").Append(catalog)
                .Append(" 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            Write(table.ToString());
            return _bytes.ToArray();
        }

        /// <summary>The bytes as a zlib stream (what /FlateDecode reads).</summary>
        public static byte[] Deflate(byte[] data)
        {
            using (var packed = new MemoryStream())
            {
                // DeflateStream writes raw deflate data, but /FlateDecode reads a zlib stream. So
                // two header bytes go in front and an Adler-32 sum behind.
                packed.WriteByte(0x78);
                packed.WriteByte(0x9C);
                // leaveOpen keeps packed open after the deflate stream is disposed. Disposing
                // flushes the last block before the checksum is appended.
                using (var deflate = new System.IO.Compression.DeflateStream(packed, System.IO.Compression.CompressionLevel.Optimal, true))
                    deflate.Write(data, 0, data.Length);
                uint a = 1, b = 0;
                foreach (byte value in data)
                {
                    // Adler-32 over the uncompressed bytes, reduced modulo 65521 at every step so
                    // neither sum overflows. For empty data it stays 1 and is written as 00 00 00
                    // 01.
                    a = (a + value) % 65521;
                    b = (b + a) % 65521;
                }
                uint adler = (b << 16) | a;
                // The checksum is written big-endian, high byte first.
                packed.WriteByte((byte)(adler >> 24));
                packed.WriteByte((byte)(adler >> 16));
                packed.WriteByte((byte)(adler >> 8));
                packed.WriteByte((byte)adler);
                return packed.ToArray();
            }
        }

        private void Write(string text)
        {
            // ISO-8859-1 maps each character from U+0000 to U+00FF to the one byte of the same
            // value, so offsets counted in bytes match the characters written.
            byte[] data = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
            _bytes.Write(data, 0, data.Length);
        }
    }
}

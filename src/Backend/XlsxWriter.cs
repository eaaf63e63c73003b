/*
 * Builds the .xlsx as a zip of hand-written XML parts: content types, package and workbook
 * relationships, a workbook naming one sheet, a fixed style sheet and the sheet itself. Only when
 * at least one picture survives the checks does it add the sheet's drawing relationship, one PNG
 * per picture, and the drawing that anchors them. Pictures are first gathered into one list whose
 * index becomes each image's file number and relationship id, and that shared index ties media
 * files, drawing relationships and anchors together. Data rows start at row 2 under a frozen
 * header row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BrareTro.Backend
{
    /// <summary>
    /// Writes one worksheet as a minimal Office Open XML workbook (.xlsx): a bold header row,
    /// the columns' widths, numbers as numbers in numeric columns, and PNG pictures anchored in
    /// the picture columns' cells.
    /// </summary>
    public static class XlsxWriter
    {
        /// <summary>
        /// DrawingML measures in English Metric Units, 914400 per inch; at 96 pixels per inch that
        /// is 9525 per pixel, so a 64-pixel picture is 609600 units tall.
        /// </summary>
        private const long EmuPerPixel = 9525;
        private const string SpreadsheetNs = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string RelationshipNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string PackageRelationshipNs = "http://schemas.openxmlformats.org/package/2006/relationships";

        public static void Write(string path, string sheetName, IList<XlsxColumn> columns, IList<XlsxRow> rows)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("path is required", "path");
            if (columns == null) throw new ArgumentNullException("columns");
            // With no rows, the sheet holds only the header row.
            rows = rows ?? new XlsxRow[0];

            // Every picture gets a number; the sheet's drawing anchors it at its cell.
            var pictures = new List<KeyValuePair<int, KeyValuePair<int, XlsxPicture>>>();
            // Each entry pairs the row index with the picture's (column index, picture) pair. A
            // picture is kept only when its column index is in range and that column is a picture
            // column, the same test PictureRowHeight applies, so row heights and anchors agree.
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Pictures == null) continue;
                foreach (KeyValuePair<int, XlsxPicture> picture in rows[r].Pictures)
                {
                    if (picture.Value == null || picture.Key < 0 || picture.Key >= columns.Count) continue;
                    if (!columns[picture.Key].Picture) continue;
                    pictures.Add(new KeyValuePair<int, KeyValuePair<int, XlsxPicture>>(r, picture));
                }
            }

            // FileMode.Create replaces an existing file. The zip's central directory is written
            // when the archive is disposed, at the end of the inner using block.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                // The content types and the drawing parts below use the same pictures.Count test,
                // so the png default and drawing override are declared exactly when those parts
                // are written.
                Add(zip, "[Content_Types].xml", ContentTypes(pictures.Count > 0));
                Add(zip, "_rels/.rels",
                    Relationships(new[] { Relationship("rId1", RelationshipNs + "/officeDocument", "xl/workbook.xml") }));
                Add(zip, "xl/workbook.xml",
                    "<workbook xmlns=\"" + SpreadsheetNs + "\" xmlns:r=\"" + RelationshipNs + "\"><sheets><sheet name=\""
                    + Escape(SheetName(sheetName)) + "\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                // rId1 is the worksheet that the workbook's sheet element points to. rId2 links
                // the styles whose indexes the cells' s attributes use.
                Add(zip, "xl/_rels/workbook.xml.rels", Relationships(new[]
                {
                    Relationship("rId1", RelationshipNs + "/worksheet", "worksheets/sheet1.xml"),
                    Relationship("rId2", RelationshipNs + "/styles", "styles.xml")
                }));
                Add(zip, "xl/styles.xml", Styles());
                // The sheet is told whether to add its drawing element, so it refers to rId1 only
                // when its own relationship part below is written.
                Add(zip, "xl/worksheets/sheet1.xml", Sheet(columns, rows, pictures.Count > 0));

                if (pictures.Count > 0)
                {
                    Add(zip, "xl/worksheets/_rels/sheet1.xml.rels", Relationships(new[]
                    {
                        Relationship("rId1", RelationshipNs + "/drawing", "../drawings/drawing1.xml")
                    }));

                    var imageRelationships = new List<string>();
                    // Picture i is stored as image(i+1).png under relationship rId(i+1), the id
                    // that Drawing puts in its blip. For example, the third picture in the list is
                    // image3.png, linked by rId3.
                    for (int i = 0; i < pictures.Count; i++)
                    {
                        string name = "image" + (i + 1).ToString(CultureInfo.InvariantCulture) + ".png";
                        AddBytes(zip, "xl/media/" + name, pictures[i].Value.Value.PngBytes);
                        imageRelationships.Add(Relationship("rId" + (i + 1).ToString(CultureInfo.InvariantCulture),
                            RelationshipNs + "/image", "../media/" + name));
                    }
                    Add(zip, "xl/drawings/_rels/drawing1.xml.rels", Relationships(imageRelationships));
                    Add(zip, "xl/drawings/drawing1.xml", Drawing(columns, pictures));
                }
            }
        }

        /// <summary>The column's letters: 0 is A, 26 is AA.</summary>
        public static string ColumnName(int index)
        {
            // Bijective base 26: n counts from 1, (n - 1) % 26 picks the letter and (n - 1) / 26
            // moves up a place. For index 27, n = 28 gives 'B', then n = 1 gives 'A', so the
            // result is "AB". A negative index gives an empty string.
            var name = new StringBuilder();
            for (int n = index + 1; n > 0; n = (n - 1) / 26)
                name.Insert(0, (char)('A' + (n - 1) % 26));
            return name.ToString();
        }

        private static string ContentTypes(bool pictures)
        {
            var xml = new StringBuilder();
            xml.Append("<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">");
            xml.Append("<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>");
            xml.Append("<Default Extension=\"xml\" ContentType=\"application/xml\"/>");
            // The png default is declared only when images are packed.
            if (pictures) xml.Append("<Default Extension=\"png\" ContentType=\"image/png\"/>");
            xml.Append("<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>");
            xml.Append("<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
            xml.Append("<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>");
            if (pictures) xml.Append("<Override PartName=\"/xl/drawings/drawing1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.drawing+xml\"/>");
            xml.Append("</Types>");
            return xml.ToString();
        }

        // Style 0 is plain, 1 the bold header, 2 a plain cell centred vertically beside a picture.
        private static string Styles()
        {
            // Fill indexes 0 and 1 are the none and gray125 entries spreadsheet applications
            // expect at the start of the fill list.
            return "<styleSheet xmlns=\"" + SpreadsheetNs + "\">"
                   + "<fonts count=\"2\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font>"
                   + "<font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
                   + "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>"
                   + "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>"
                   + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>"
                   + "<cellXfs count=\"3\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>"
                   + "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/>"
                   + "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyAlignment=\"1\"><alignment vertical=\"center\"/></xf></cellXfs>"
                   + "<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles>"
                   + "</styleSheet>";
        }

        private static string Sheet(IList<XlsxColumn> columns, IList<XlsxRow> rows, bool drawing)
        {
            var xml = new StringBuilder();
            xml.Append("<worksheet xmlns=\"").Append(SpreadsheetNs).Append("\" xmlns:r=\"").Append(RelationshipNs).Append("\">");
            // The frozen pane splits below row 1 and starts the scrolling part at A2, so the
            // header row stays in view.
            xml.Append("<sheetViews><sheetView workbookViewId=\"0\"><pane ySplit=\"1\" topLeftCell=\"A2\" activePane=\"bottomLeft\" state=\"frozen\"/></sheetView></sheetViews>");

            if (columns.Count > 0)
            {
                xml.Append("<cols>");
                for (int c = 0; c < columns.Count; c++)
                {
                    string number = (c + 1).ToString(CultureInfo.InvariantCulture);
                    // Each column gets its own col element with min and max equal to its 1-based
                    // number. The width is written with the invariant culture, so 12.5 never
                    // becomes 12,5.
                    xml.Append("<col min=\"").Append(number).Append("\" max=\"").Append(number)
                       .Append("\" width=\"").Append(columns[c].Width.ToString("0.##", CultureInfo.InvariantCulture))
                       .Append("\" customWidth=\"1\"/>");
                }
                xml.Append("</cols>");
            }

            xml.Append("<sheetData>");
            xml.Append("<row r=\"1\">");
            // The header row uses style 1, the bold font, and is always text, even over a numeric
            // column.
            for (int c = 0; c < columns.Count; c++)
                AppendText(xml, ColumnName(c) + "1", columns[c].Header, 1);
            xml.Append("</row>");

            for (int r = 0; r < rows.Count; r++)
            {
                // Data row r is sheet row r + 2, because row 1 is the header.
                string rowNumber = (r + 2).ToString(CultureInfo.InvariantCulture);
                int pictureHeight = PictureRowHeight(columns, rows[r]);
                xml.Append("<row r=\"").Append(rowNumber).Append("\"");
                // Row height is in points: pixels times 0.75 (72 points per 96 pixels) plus 4
                // points of margin. A 64-pixel picture gives 64 × 0.75 + 4 = 52.
                if (pictureHeight > 0)
                    xml.Append(" ht=\"").Append((pictureHeight * 0.75 + 4).ToString("0.##", CultureInfo.InvariantCulture))
                       .Append("\" customHeight=\"1\"");
                xml.Append(">");

                // In a row holding a picture, text and number cells use style 2 so they sit
                // centred beside it. Other rows keep style 0, which is written as no s attribute.
                int style = pictureHeight > 0 ? 2 : 0;
                string[] values = rows[r].Values;
                for (int c = 0; c < columns.Count; c++)
                {
                    // A picture column gets no cell. A column past the end of values, or with an
                    // empty value, also gets none and stays blank.
                    if (columns[c].Picture) continue;
                    string value = c < values.Length ? values[c] : null;
                    if (string.IsNullOrEmpty(value)) continue;

                    string cell = ColumnName(c) + rowNumber;
                    double number;
                    // A value becomes a number cell only in a numeric column, and only if it
                    // parses with the invariant culture to a finite double. "1.5" does; "1,5" or
                    // "n/a" fall back to a text cell.
                    if (columns[c].Numeric
                        && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                        && !double.IsNaN(number) && !double.IsInfinity(number))
                    {
                        xml.Append("<c r=\"").Append(cell).Append("\"");
                        if (style != 0) xml.Append(" s=\"").Append(style).Append("\"");
                        // The "R" format writes the double so that it reads back as the same
                        // value.
                        xml.Append("><v>").Append(number.ToString("R", CultureInfo.InvariantCulture)).Append("</v></c>");
                    }
                    else
                    {
                        AppendText(xml, cell, value, style);
                    }
                }
                xml.Append("</row>");
            }
            xml.Append("</sheetData>");

            if (drawing) xml.Append("<drawing r:id=\"rId1\"/>");
            xml.Append("</worksheet>");
            return xml.ToString();
        }

        private static void AppendText(StringBuilder xml, string cell, string text, int style)
        {
            // Text is written as an inline string, so no shared-strings part is needed, and
            // xml:space="preserve" keeps leading and trailing spaces.
            xml.Append("<c r=\"").Append(cell).Append("\" t=\"inlineStr\"");
            if (style != 0) xml.Append(" s=\"").Append(style).Append("\"");
            xml.Append("><is><t xml:space=\"preserve\">").Append(Escape(text)).Append("</t></is></c>");
        }

        // The height, in pixels, the row's tallest picture is drawn at; 0 when it holds none.
        private static int PictureRowHeight(IList<XlsxColumn> columns, XlsxRow row)
        {
            // The row's height comes from its picture columns' configured heights, not from the
            // pictures' own pixel sizes, matching the size Drawing gives them.
            int height = 0;
            if (row.Pictures == null) return 0;
            foreach (KeyValuePair<int, XlsxPicture> picture in row.Pictures)
            {
                if (picture.Value == null || picture.Key < 0 || picture.Key >= columns.Count) continue;
                if (!columns[picture.Key].Picture) continue;
                height = Math.Max(height, columns[picture.Key].PictureHeightPixels);
            }
            return height;
        }

        private static string Drawing(IList<XlsxColumn> columns, List<KeyValuePair<int, KeyValuePair<int, XlsxPicture>>> pictures)
        {
            var xml = new StringBuilder();
            xml.Append("<xdr:wsDr xmlns:xdr=\"http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing\"")
               .Append(" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"")
               .Append(" xmlns:r=\"").Append(RelationshipNs).Append("\">");

            for (int i = 0; i < pictures.Count; i++)
            {
                int row = pictures[i].Key + 1;                 // below the header row, 0-based
                int column = pictures[i].Value.Key;
                XlsxPicture picture = pictures[i].Value.Value;

                // Drawn at the column's picture height, its proportions kept.
                int height = columns[column].PictureHeightPixels;
                // Width follows the picture's proportions at the column's height. A 64×48 picture
                // in a column of height 32 gets round(64 × 32 / 48) = 43 pixels, and the minimum
                // is 1.
                int width = Math.Max(1, (int)Math.Round(picture.WidthPixels * (double)height / picture.HeightPixels));
                string id = (i + 1).ToString(CultureInfo.InvariantCulture);

                // A oneCellAnchor fixes the top-left corner in the picture's cell, offset 2 pixels
                // right and down, and takes its size from ext, so the picture keeps that size when
                // columns or rows are resized.
                xml.Append("<xdr:oneCellAnchor>");
                xml.Append("<xdr:from><xdr:col>").Append(column).Append("</xdr:col><xdr:colOff>").Append(2 * EmuPerPixel)
                   .Append("</xdr:colOff><xdr:row>").Append(row).Append("</xdr:row><xdr:rowOff>").Append(2 * EmuPerPixel)
                   .Append("</xdr:rowOff></xdr:from>");
                xml.Append("<xdr:ext cx=\"").Append(width * EmuPerPixel).Append("\" cy=\"").Append(height * EmuPerPixel).Append("\"/>");
                // Shape ids run from 2 upward, one per picture, while the names number the
                // pictures from 1.
                xml.Append("<xdr:pic><xdr:nvPicPr><xdr:cNvPr id=\"").Append(i + 2).Append("\" name=\"Picture ").Append(id)
                   .Append("\"/><xdr:cNvPicPr><a:picLocks noChangeAspect=\"1\"/></xdr:cNvPicPr></xdr:nvPicPr>");
                // The embed id rId(i+1) is the drawing relationship written for this picture's PNG
                // in Write.
                xml.Append("<xdr:blipFill><a:blip r:embed=\"rId").Append(id).Append("\"/><a:stretch><a:fillRect/></a:stretch></xdr:blipFill>");
                xml.Append("<xdr:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"").Append(width * EmuPerPixel).Append("\" cy=\"")
                   .Append(height * EmuPerPixel).Append("\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></xdr:spPr>");
                xml.Append("</xdr:pic><xdr:clientData/></xdr:oneCellAnchor>");
            }

            xml.Append("</xdr:wsDr>");
            return xml.ToString();
        }

        private static string Relationship(string id, string type, string target)
        {
            // The attributes are not escaped; every caller here passes fixed ids, types and
            // targets.
            return "<Relationship Id=\"" + id + "\" Type=\"" + type + "\" Target=\"" + target + "\"/>";
        }

        private static string Relationships(IEnumerable<string> relationships)
        {
            return "<Relationships xmlns=\"" + PackageRelationshipNs + "\">" + string.Concat(relationships) + "</Relationships>";
        }

        // Excel refuses a sheet name over 31 characters or holding any of : \ / ? * [ ].
        private static string SheetName(string name)
        {
            // Forbidden characters become underscores before trimming. For example, " A/B: parts "
            // becomes "A_B_ parts", a blank name becomes "Sheet1", and anything longer is cut to
            // 31 characters.
            var clean = new StringBuilder();
            foreach (char c in name ?? string.Empty)
                clean.Append(":\\/?*[]".IndexOf(c) >= 0 ? '_' : c);
            string result = clean.ToString().Trim();
            if (result.Length == 0) result = "Sheet1";
            return result.Length > 31 ? result.Substring(0, 31) : result;
        }

        // Escapes the markup characters and drops the characters XML cannot hold at all.
        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                switch (c)
                {
                    case '&': escaped.Append("&amp;"); break;
                    case '<': escaped.Append("&lt;"); break;
                    case '>': escaped.Append("&gt;"); break;
                    case '"': escaped.Append("&quot;"); break;
                    default:
                        // Control characters other than tab, newline and carriage return are
                        // dropped, since XML 1.0 cannot hold them even escaped. The apostrophe is
                        // left as is because every attribute here is quoted with double quotes.
                        if (c >= 0x20 || c == '\t' || c == '\n' || c == '\r') escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        private static void Add(ZipArchive zip, string name, string xml)
        {
            // Each part gets an XML declaration and is encoded as UTF-8 without a byte order mark.
            AddBytes(zip, name, new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n" + xml));
        }

        private static void AddBytes(ZipArchive zip, string name, byte[] bytes)
        {
            // The entry's stream is closed before the next entry is created, because an archive in
            // create mode allows only one open entry at a time.
            ZipArchiveEntry entry = zip.CreateEntry(name, CompressionLevel.Optimal);
            using (Stream target = entry.Open())
                target.Write(bytes, 0, bytes.Length);
        }
    }
}

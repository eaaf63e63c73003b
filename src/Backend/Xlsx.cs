using System;
using System.Collections.Generic;
using BrareTro.Cad;

namespace BrareTro.Backend
{
    /// <summary>
    /// A column for the export. <paramref name="numeric"/> keeps the value a number in the workbook
    /// rather than text, so it sorts and sums instead of aligning to the left; widths are in
    /// characters, because that is what Excel's column width means.
    /// </summary>
    public sealed class XlsxColumn
    {
        public XlsxColumn(string header, double width, bool numeric) : this(header, width, numeric, false, 0)
        {
        }

        public XlsxColumn(string header, double width, bool numeric, bool picture, int pictureHeightPixels)
        {
            Header = header ?? string.Empty;
            Width = width <= 0 ? 16d : width;
            Numeric = numeric;
            Picture = picture;
            PictureHeightPixels = pictureHeightPixels <= 0 ? 72 : pictureHeightPixels;
        }

        public string Header { get; private set; }
        public double Width { get; private set; }
        public bool Numeric { get; private set; }
        public bool Picture { get; private set; }
        public int PictureHeightPixels { get; private set; }
    }

    public sealed class XlsxPicture
    {
        public XlsxPicture(byte[] pngBytes, int widthPixels, int heightPixels)
        {
            if (pngBytes == null || pngBytes.Length == 0) throw new ArgumentException("pngBytes is required", "pngBytes");

            PngBytes = pngBytes;
            WidthPixels = Math.Max(1, widthPixels);
            HeightPixels = Math.Max(1, heightPixels);
        }

        public byte[] PngBytes { get; private set; }
        public int WidthPixels { get; private set; }
        public int HeightPixels { get; private set; }
    }

    public sealed class XlsxRow
    {
        public XlsxRow(string[] values) : this(values, null)
        {
        }

        public XlsxRow(string[] values, IDictionary<int, XlsxPicture> pictures)
        {
            Values = values ?? new string[0];
            Pictures = pictures;
        }

        public string[] Values { get; private set; }
        public IDictionary<int, XlsxPicture> Pictures { get; private set; }
    }
}

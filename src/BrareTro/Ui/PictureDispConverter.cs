using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrareTro.Diagnostics;

namespace BrareTro.Ui
{
    /// <summary>
    /// Turns a picture Inventor hands out (a COM IPictureDisp, such as a document's thumbnail)
    /// into an <see cref="Image"/> of the caller's own, which the caller disposes.
    /// </summary>
    public static class PictureDispConverter
    {
        /// <summary>The picture as a new image, or null when it is none or cannot be read.</summary>
        public static Image ToImage(object picture)
        {
            if (picture == null) { return null; }

            try
            {
                var image = picture as Image;
                if (image != null) { return new Bitmap(image); }

                var bytes = picture as byte[];
                if (bytes != null) { return FromBytes(bytes); }

                var path = picture as string;
                if (path != null) { return File.Exists(path) ? FromBytes(File.ReadAllBytes(path)) : null; }

                return PictureHost.FromPicture(picture);
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "converting a picture");
                return null;
            }
        }

        private static Image FromBytes(byte[] bytes)
        {
            if (bytes.Length == 0) { return null; }
            using (var stream = new MemoryStream(bytes))
            using (var read = Image.FromStream(stream))
            {
                return new Bitmap(read);
            }
        }

        // AxHost holds the framework's IPicture conversion; it is only reachable from a subclass.
        private sealed class PictureHost : AxHost
        {
            private PictureHost() : base(Guid.Empty.ToString())
            {
            }

            public static Image FromPicture(object picture)
            {
                return GetPictureFromIPicture(picture);
            }
        }
    }
}

// Stand-in for Autodesk Inventor's API: what the Selection page reads besides the rest, a document's stored thumbnail.
// Key: thumbnail=<picture file> (relative to the document file, or absolute): the picture Document.Thumbnail hands out.
using System.Runtime.CompilerServices;

// The tests select the way the host does, through the internal UserInputEvents.SelectByUser, and read what the
// stand-in records (the selection priority the last priority command set).
[assembly: InternalsVisibleTo("BrareTro.Tests")]

namespace Inventor
{
    public abstract partial class Document
    {
        /// <summary>
        /// The document's preview picture (Inventor hands out an IPictureDisp): the bytes of the file the document's
        /// thumbnail= line names, or null when there is no such line or no such file.
        /// </summary>
        public object Thumbnail
        {
            get
            {
                string stored = Stored == null ? null : Stored.Get("thumbnail");
                if (string.IsNullOrWhiteSpace(stored))
                {
                    return null;
                }
                stored = stored.Trim();
                if (string.IsNullOrEmpty(FullFileName) && !System.IO.Path.IsPathRooted(stored))
                {
                    return null;
                }
                string path = DocumentFile.Resolve(FullFileName ?? string.Empty, stored);
                // Raw bytes stand where Inventor gives an IPictureDisp, so a cast to that type
                // fails here.
                return System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
            }
        }
    }
}

// Stand-in for .NET Framework's Microsoft.VisualBasic.FileIO (not shipped by Debian's Mono): only what
// BrareTro calls. Sending a file to the recycle bin moves it into the user's trash folder the way the
// freedesktop.org trash does ($XDG_DATA_HOME/Trash, else ~/.local/share/Trash), with its .trashinfo.
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.VisualBasic.FileIO
{
    public enum UIOption
    {
        OnlyErrorDialogs = 2
    }

    public enum RecycleOption
    {
        SendToRecycleBin = 3
    }

    public static class FileSystem
    {
        public static void DeleteFile(string file, UIOption showUI, RecycleOption recycle)
        {
            string full = Path.GetFullPath(file);
            if (!File.Exists(full)) throw new FileNotFoundException("Could not find file '" + full + "'.", full);
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(data))
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            string files = Path.Combine(data, "Trash", "files");
            string info = Path.Combine(data, "Trash", "info");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(info);

            string name = Path.GetFileName(full);
            for (int n = 2; File.Exists(Path.Combine(files, name)) || File.Exists(Path.Combine(info, name + ".trashinfo")); n++)
                name = Path.GetFileNameWithoutExtension(full) + "." + n.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(full);

            File.WriteAllText(Path.Combine(info, name + ".trashinfo"), "[Trash Info]\nPath=" + Uri.EscapeUriString(full)
                + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "\n");
            File.Move(full, Path.Combine(files, name));
        }
    }
}

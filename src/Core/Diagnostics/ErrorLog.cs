/*
 * Appends error, note and activity lines to a per-day text file under the user's application-data
 * folder, and swallows its own failures so logging never throws into the caller. Write and Note go
 * through Record, and Activity goes through Say. Both first ask ShouldWrite whether the same line
 * was written in the last five seconds; if so, they only count it, and that count appears on the
 * next copy that is written. Both then create the folder, run SweepOldFiles at most once per local
 * day, and stop writing once today's file is over MaxBytes. Gate guards the repeat map, the sweep
 * marker and every append.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace BrareTro.Diagnostics
{
    public static class ErrorLog
    {
        /// <summary>
        /// 2 MiB. The size check runs before each append, so the last entry can take the file
        /// slightly past this.
        /// </summary>
        private const long MaxBytes = 2L * 1024L * 1024L;
        private const int KeepDays = 7;
        private static readonly TimeSpan Collapse = TimeSpan.FromSeconds(5);
        private static readonly object Gate = new object();
        private static readonly System.Collections.Generic.Dictionary<string, Repeat> Recent = new System.Collections.Generic.Dictionary<string, Repeat>(StringComparer.Ordinal);
        /// <summary>
        /// Local date string of the last sweep, compared with today's date so the folder is scanned
        /// once per day.
        /// </summary>
        private static string _lastSweptDay;

        public static string Folder
        {
            get
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "BrareTro", "log");
            }
        }

        public static string TodaysFile
        {
            // Local date in invariant culture, so the name matches the "braretro-*.log" pattern
            // that SweepOldFiles deletes by.
            get { return Path.Combine(Folder, "braretro-" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log"); }
        }

        /// <summary>
        /// Only Activity checks this flag, so Write and Note still log when it is false.
        /// </summary>
        public static bool RecordActivity = true;

        public static void Write(
            Exception error,
            string doing = null,
            [CallerMemberName] string member = null,
            [CallerFilePath] string file = null,
            [CallerLineNumber] int line = 0)
        {
            try { Record(error, doing, member, file, line); }
            catch (Exception) { }
        }

        public static void Activity(
            string outcome,
            string message,
            [CallerFilePath] string file = null)
        {
            if (!RecordActivity) { return; }
            if (string.IsNullOrWhiteSpace(message)) { return; }
            // A null caller path becomes an empty name, and Say then leaves out the bracketed
            // source.
            try { Say(Path.GetFileNameWithoutExtension(file ?? string.Empty), outcome, message); }
            catch (Exception) { }
        }

        public static void Note(
            string what,
            [CallerMemberName] string member = null,
            [CallerFilePath] string file = null,
            [CallerLineNumber] int line = 0)
        {
            // With a null error, Record logs the text with kind "note" and puts it inline after
            // the location.
            Write(null, what, member, file, line);
        }

        private static void Say(string where, string outcome, string message)
        {
            int swallowed;
            // The "activity|" prefix keeps these keys apart from Record's signatures in the shared
            // Recent map.
            if (!ShouldWrite("activity|" + where + "|" + outcome + "|" + message, out swallowed)) { return; }

            var folder = Folder;
            Directory.CreateDirectory(folder);
            SweepOldFiles(folder);

            var file = TodaysFile;
            if (new FileInfo(file).Exists && new FileInfo(file).Length > MaxBytes) { return; }

            var line = new StringBuilder();
            line.Append(DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            line.Append("  · ").Append(outcome).Append("  ");
            if (!string.IsNullOrEmpty(where)) { line.Append('[').Append(where).Append("] "); }
            line.Append(OneLine(message));
            if (swallowed > 0)
            {
                line.Append("  (+").Append(swallowed).Append(" identical)");
            }
            line.Append(Environment.NewLine);

            lock (Gate)
            {
                File.AppendAllText(file, line.ToString(), Encoding.UTF8);
            }
        }

        private static string OneLine(string message)
        {
            var m = message.Replace("\r", " ").Replace("\n", " ");
            // Collapses runs of spaces left by removing line breaks, e.g. "a\r\n  b" becomes "a b"
            // rather than "a    b".
            while (m.Contains("  ")) { m = m.Replace("  ", " "); }
            m = m.Trim();
            return m.Length > 400 ? m.Substring(0, 400) + "..." : m;
        }

        private static void Record(Exception error, string doing, string member, string file, int line)
        {
            // For example "Loader.Open:42". A null member is shown as "?".
            var where = Path.GetFileNameWithoutExtension(file ?? string.Empty) + "." + (member ?? "?") + ":" + line;
            var kind = error == null ? "note" : error.GetType().Name;
            var text = error == null ? (doing ?? string.Empty) : error.Message;
            // The doing text is not part of an error's signature, so the same exception from the
            // same line collapses even when the doing text differs.
            var signature = where + "|" + kind + "|" + text;

            int swallowed;
            if (!ShouldWrite(signature, out swallowed)) { return; }

            var folder = Folder;
            Directory.CreateDirectory(folder);
            SweepOldFiles(folder);

            var logFile = TodaysFile;
            if (new FileInfo(logFile).Exists && new FileInfo(logFile).Length > MaxBytes) { return; }

            var sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            sb.Append("  ").Append(where);
            // For notes, doing is already the text, so it is not repeated here.
            if (!string.IsNullOrEmpty(doing) && error != null)
            {
                sb.Append("  while ").Append(doing);
            }
            if (error != null)
            {
                sb.Append(Environment.NewLine).Append("           ").Append(kind).Append(": ").Append(text);
                if (error.InnerException != null)
                {
                    sb.Append(Environment.NewLine).Append("           caused by ")
                      .Append(error.InnerException.GetType().Name).Append(": ").Append(error.InnerException.Message);
                }
                var frame = FirstFrame(error);
                if (frame != null)
                {
                    sb.Append(Environment.NewLine).Append("           at ").Append(frame);
                }
            }
            else
            {
                sb.Append("  ").Append(text);
            }
            if (swallowed > 0)
            {
                sb.Append(Environment.NewLine).Append("           (").Append(swallowed)
                  .Append(" identical since the last line were not written)");
            }
            sb.Append(Environment.NewLine);

            lock (Gate)
            {
                File.AppendAllText(logFile, sb.ToString(), Encoding.UTF8);
            }
        }

        private static bool ShouldWrite(string signature, out int swallowed)
        {
            swallowed = 0;
            var now = DateTime.UtcNow;
            lock (Gate)
            {
                Repeat prior;
                // A suppressed repeat does not refresh When, so the window runs from the last
                // written line. With repeats each second from t=0, t=1 to t=4 are counted and t=5
                // is written with "(4 identical...)".
                if (Recent.TryGetValue(signature, out prior) && now - prior.When < Collapse)
                {
                    prior.Suppressed++;
                    return false;
                }
                // A known signature whose window has expired hands its count to the line being
                // written now.
                if (prior != null) { swallowed = prior.Suppressed; }

                // Clearing also drops any counts not yet reported.
                if (Recent.Count > 200)
                {
                    // Many different lines would otherwise grow this map without bound.
                    // The log is a record, not a rate limiter.
                    Recent.Clear();
                }
                Recent[signature] = new Repeat { When = now, Suppressed = 0 };
                return true;
            }
        }

        private static string FirstFrame(Exception error)
        {
            // The deepest frame that is ours is what someone can act on: the framework
            // frames above it are the same for every exception of this kind.
            var trace = error.StackTrace;
            if (string.IsNullOrEmpty(trace)) { return null; }
            foreach (var raw in trace.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var frame = raw.Trim();
                if (frame.IndexOf("BrareTro.", StringComparison.Ordinal) < 0) { continue; }
                // "   at BrareTro.X.Y() in ..." becomes "BrareTro.X.Y() in ...".
                return frame.StartsWith("at ", StringComparison.Ordinal) ? frame.Substring(3) : frame;
            }
            return null;
        }

        private static void SweepOldFiles(string folder)
        {
            var day = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            lock (Gate)
            {
                // Only the marker update is locked. The deletions run outside Gate, and each
                // file's failure is ignored on its own.
                if (_lastSweptDay == day) { return; }
                _lastSweptDay = day;
            }

            // Midnight today minus seven days, compared against each file's local last-write time
            // rather than the date in its name.
            var cutoff = DateTime.Now.Date.AddDays(-KeepDays);
            foreach (var old in Directory.GetFiles(folder, "braretro-*.log"))
            {
                try
                {
                    if (File.GetLastWriteTime(old) < cutoff) { File.Delete(old); }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// A class, not a struct, so prior.Suppressed++ in ShouldWrite changes the entry stored in
        /// Recent rather than a copy.
        /// </summary>
        private sealed class Repeat
        {
            public DateTime When;
            public int Suppressed;
        }
    }
}

using System;

namespace BrareTro.Settings
{
    /// <summary>
    /// Raised when a settings change could not be written to disk. The UI must
    /// surface this: a silently lost setting is one of the most common sources
    /// of confusion with add-ins (the user changes something, sees it work in
    /// the session, and discovers the next morning that it didn't survive
    /// because the file was never written).
    /// </summary>
    public sealed class SettingsSaveFailedEventArgs : EventArgs
    {
        public SettingsSaveFailedEventArgs(string filePath, Exception error)
        {
            FilePath = filePath;
            Error = error;
        }

        public string FilePath { get; private set; }

        public Exception Error { get; private set; }

        public string Message
        {
            get
            {
                return "BrareTro could not save its settings to:" + Environment.NewLine
                     + (FilePath ?? "(no path)") + Environment.NewLine + Environment.NewLine
                     + (Error != null ? Error.Message : "Unknown error") + Environment.NewLine + Environment.NewLine
                     + "Your changes apply to this session but will be lost when Inventor closes. "
                     + "A file sync client or antivirus holding the file open is the usual cause.";
            }
        }
    }
}

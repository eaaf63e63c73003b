using System;
using System.Collections.Generic;
using System.IO;

namespace BrareTro.Backend
{
    /// <summary>One file in the crawled workspace.</summary>
    public sealed class WorkspaceFile
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public long SizeBytes { get; set; }
        public DateTime Modified { get; set; }
        public bool IsAssembly { get; set; }

        public override string ToString() { return Name; }
    }

    /// <summary>What a Duplicate Project actually did, for the message and the log.</summary>
    public sealed class ProjectDuplicate
    {
        public string NewPath { get; set; }
        public int CopiedChildren { get; set; }
        public int Repointed { get; set; }

        /// <summary>Drawing files written under the new copy.</summary>
        public int DrawingsCopied { get; set; }

        /// <summary>Drawings left behind, because they reference more than one model.</summary>
        public int DrawingsNotCopied { get; set; }

        /// <summary>
        ///  Design Accelerator parts the assembly still reads from the library rather than
        ///  from a file the new copy contains.
        /// </summary>
        public int AcceleratorLeft { get; set; }

        /// <summary>Frame Generator frame files written under the new copy.</summary>
        public int FramesCopied { get; set; }

        public List<string> Problems { get; } = new List<string>();

        /// <summary>Everything the copy touched and everything it would not.</summary>
        public ComponentCopyLog Log { get; } = new ComponentCopyLog();

        /// <summary>Where that log was written, if it was.</summary>
        public string LogPath { get; set; }

        /// <summary>True when the copy left something behind and the user should know.</summary>
        public bool LeftSomethingBehind
        {
            get { return DrawingsNotCopied > 0 || AcceleratorLeft > 0 || Problems.Count > 0; }
        }

        public string Describe()
        {
            var text = Ui.UiLanguage.F("Copied {0} to {1}",
                                       Path.GetFileName(NewPath), Path.GetDirectoryName(NewPath) ?? string.Empty);
            if (CopiedChildren > 0)
                text += Ui.UiLanguage.F(" with {0} referenced file(s), {1} occurrence(s) re-pointed",
                                        CopiedChildren, Repointed);
            text += ".";

            if (DrawingsCopied > 0)
                text += Ui.UiLanguage.F(" {0} drawing(s) copied.", DrawingsCopied);
            if (DrawingsNotCopied > 0)
                text += Ui.UiLanguage.F(" {0} drawing(s) not copied (they show more than one model, or another model) — see the log.", DrawingsNotCopied);
            if (AcceleratorLeft > 0)
                text += Ui.UiLanguage.F(" {0} Design Accelerator file(s) left in the library and still used from there — see the log.", AcceleratorLeft);
            if (FramesCopied > 0)
                text += Ui.UiLanguage.F(" {0} Frame Generator frame(s) copied with their members.", FramesCopied);
            if (Problems.Count > 0)
                text += Ui.UiLanguage.F("  {0} problem(s): {1}", Problems.Count, Problems[0]);
            if (LogPath != null)
                text += Ui.UiLanguage.F("  Log: {0}", LogPath);
            return text;
        }
    }
}

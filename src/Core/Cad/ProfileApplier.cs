using System;
using System.Collections.Generic;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Cad
{
    /// <summary>
    /// What a profile apply actually did, per setting: the settings that were applied and the
    /// ones that were skipped, each with its reason.
    /// </summary>
    public sealed class ProfileApplyResult
    {
        public IReadOnlyList<string> Applied { get { return _applied; } }
        public IReadOnlyList<string> Failed { get { return _failed; } }

        public bool AnythingApplied { get { return _applied.Count > 0; } }

        internal void Success(string what) { _applied.Add(what); }
        internal void Failure(string what, string reason) { _failed.Add(what + " (" + reason + ")"); }

        public string Summarize()
        {
            if (_applied.Count == 0 && _failed.Count == 0) { return UiLanguage.T("Profile changes nothing."); }
            var summary = UiLanguage.F("{0} setting(s) applied", _applied.Count);
            if (_failed.Count > 0) { summary += UiLanguage.F(", {0} skipped: {1}", _failed.Count, string.Join("; ", _failed)); }
            return summary;
        }

        private readonly List<string> _applied = new List<string>();
        private readonly List<string> _failed = new List<string>();
    }
}

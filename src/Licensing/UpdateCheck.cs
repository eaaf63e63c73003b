using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using BrareTro.Ui;

namespace BrareTro.Licensing
{
    /// <summary>Asks the update server for the latest release and compares it with the installed one.</summary>
    public static class UpdateCheck
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        private static readonly SingleCheck Check = new SingleCheck(AskServerAsync, RaiseChanged);
        private static string _updateUrl = string.Empty;

        /// <summary>Raised, on any thread, when <see cref="Latest"/> or <see cref="Checking"/> changes.</summary>
        public static event EventHandler Changed;

        /// <summary>The latest release the server named; null until a check succeeds.</summary>
        public static UpdateInfo Latest { get; private set; }

        /// <summary>When the last check succeeded.</summary>
        public static DateTime? LastCheckedUtc { get; private set; }

        public static bool Checking
        {
            get { return Check.Checking; }
        }

        /// <summary>Whether <see cref="Latest"/> is newer than the installed release.</summary>
        public static bool Available
        {
            get
            {
                UpdateInfo latest = Latest;
                return latest != null && IsNewer(latest.Version, LicenceGate.Version, InstalledStage);
            }
        }

        /// <summary>The installed release's stage: "" for a release, else e.g. "beta" (from the assembly's
        /// informational version, 1.0.0-beta).</summary>
        public static string InstalledStage
        {
            get
            {
                AssemblyInformationalVersionAttribute info =
                    typeof(UpdateCheck).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                return Stage(info != null ? info.InformationalVersion : string.Empty);
            }
        }

        /// <summary>The installed release as shown, e.g. "1.0.0" or "1.0.0 beta".</summary>
        public static string InstalledDisplay
        {
            get { return WithStage(LicenceGate.Version, InstalledStage); }
        }

        public static string WithStage(string version, string stage)
        {
            return string.IsNullOrEmpty(stage) ? version : version + " " + stage;
        }

        /// <summary>Checks in the background when <paramref name="updateUrl"/> names a server. Returns at once.</summary>
        public static void Start(string updateUrl)
        {
            _updateUrl = (updateUrl ?? string.Empty).Trim();
            if (_updateUrl.Length > 0) CheckAsync();
        }

        /// <summary>Reads the latest release from the update server. Returns null on success, else the text to
        /// show the user.</summary>
        public static Task<string> CheckAsync()
        {
            return Check.Run();
        }

        private static async Task<string> AskServerAsync()
        {
            if (_updateUrl.Length == 0)
                return UiLanguage.T("No update server is set.");
            try
            {
                using (HttpResponseMessage response = await Http.GetAsync(_updateUrl).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        return UiLanguage.F("The update server answered {0} {1}.", (int)response.StatusCode, response.StatusCode);

                    UpdateInfo latest = UpdateInfo.Parse(text);
                    if (latest == null)
                        return UiLanguage.T("The update server's answer names no version.");
                    Latest = latest;
                    LastCheckedUtc = DateTime.UtcNow;
                    return null;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is WebException)
            {
                Diagnostics.ErrorLog.Write(ex, "checking for updates at " + _updateUrl);
                return ex is TaskCanceledException ? UiLanguage.T("The update server did not answer.")
                    : UiLanguage.F("Could not reach the update server: {0}", (ex.InnerException ?? ex).Message);
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.Write(ex, "checking for updates");
                return UiLanguage.F("The update check failed: {0}", ex.Message);
            }
        }

        // 1.2.0 is newer than 1.1.9; a release is newer than the beta of the same number.
        private static bool IsNewer(string latest, string installed, string installedStage)
        {
            Version a = Numeric(latest), b = Numeric(installed);
            if (a == null || b == null) return false;
            int compare = Norm(a).CompareTo(Norm(b));
            return compare > 0 || (compare == 0 && installedStage.Length > 0 && Stage(latest).Length == 0);
        }

        /// <summary>The number part of "1.2.0-beta+build"; null when there is none.</summary>
        internal static Version Numeric(string version)
        {
            string text = (version ?? string.Empty).Trim();
            int cut = text.IndexOfAny(new[] { '-', '+', ' ' });
            if (cut >= 0) text = text.Substring(0, cut);
            Version parsed;
            return System.Version.TryParse(text, out parsed) ? parsed : null;
        }

        private static Version Norm(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));
        }

        private static string Stage(string version)
        {
            string text = (version ?? string.Empty).Trim();
            int plus = text.IndexOf('+');
            if (plus >= 0) text = text.Substring(0, plus);
            int dash = text.IndexOf('-');
            return dash >= 0 ? text.Substring(dash + 1) : string.Empty;
        }

        private static void RaiseChanged()
        {
            try { Changed?.Invoke(null, EventArgs.Empty); }
            catch (Exception ex) { Diagnostics.ErrorLog.Write(ex, "showing the update state"); }
        }
    }
}

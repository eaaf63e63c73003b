using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BrareTro.Ui;

namespace BrareTro.Licensing
{
    /// <summary>
    /// The licence in force on this machine. The server's signed envelope is kept in licence.txt beside
    /// settings.ini and read again at start; without one the add-in is not registered. Only the server's
    /// answer to <see cref="CheckOnlineAsync"/> stores a new envelope.
    /// </summary>
    public static class LicenceGate
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        private static readonly SingleCheck Check = new SingleCheck(AskServerAsync, RaiseChanged);
        private static string _serverUrl = string.Empty;
        private static string _machineCode;
        private static LicenceStatus _current;

        /// <summary>Raised, on any thread, when <see cref="Current"/> or <see cref="Checking"/> changes.</summary>
        public static event EventHandler Changed;

        /// <summary>The installed add-in's version, e.g. "1.0.0".</summary>
        public static string Version
        {
            get { return typeof(LicenceGate).Assembly.GetName().Version.ToString(3); }
        }

        /// <summary>Whether a check with the server is under way.</summary>
        public static bool Checking
        {
            get { return Check.Checking; }
        }

        /// <summary>The licence state; before <see cref="Start"/>, the one the stored envelope gives.</summary>
        public static LicenceStatus Current
        {
            get
            {
                LicenceStatus current = _current;
                if (current != null) return current;
                current = LicenceStatus.Evaluate(ReadStored(), MachineCode, DateTime.UtcNow);
                _current = current;
                return current;
            }
        }

        private static string MachineCode
        {
            get { return _machineCode ?? (_machineCode = ComputeMachineCode()); }
        }

        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrareTro", "licence.txt"); }
        }

        /// <summary>Reads the stored envelope and, when <paramref name="serverUrl"/> names a server, checks with
        /// it in the background. Returns at once.</summary>
        public static void Start(string serverUrl)
        {
            _serverUrl = (serverUrl ?? string.Empty).Trim();
            _current = LicenceStatus.Evaluate(ReadStored(), MachineCode, DateTime.UtcNow);
            RaiseChanged();
            if (_serverUrl.Length > 0) CheckOnlineAsync();
        }

        /// <summary>Posts the machine code to the licence server and keeps the envelope it grants. Returns null
        /// when the server granted one, else the text to show the user.</summary>
        public static Task<string> CheckOnlineAsync()
        {
            return Check.Run();
        }

        private static async Task<string> AskServerAsync()
        {
            if (_serverUrl.Length == 0)
                return UiLanguage.T("No licence server is set.");
            try
            {
                FormUrlEncodedContent form = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("machine", MachineCode),
                    new KeyValuePair<string, string>("version", Version)
                });
                using (HttpResponseMessage response = await Http.PostAsync(_serverUrl, form).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        return Refusal(text, response.StatusCode);

                    LicenceEnvelope envelope = LicenceEnvelope.Read(text);
                    if (envelope == null || !string.Equals(envelope.MachineCode, MachineCode, StringComparison.OrdinalIgnoreCase))
                        return UiLanguage.T("The licence server's answer could not be verified.");

                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, text, new UTF8Encoding(false));
                    _current = LicenceStatus.Evaluate(envelope, MachineCode, DateTime.UtcNow);
                    return null;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is WebException)
            {
                Diagnostics.ErrorLog.Write(ex, "checking the licence with " + _serverUrl);
                return ex is TaskCanceledException ? UiLanguage.T("The licence server did not answer.")
                    : UiLanguage.F("Could not reach the licence server: {0}", (ex.InnerException ?? ex).Message);
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.Write(ex, "checking the licence");
                return UiLanguage.F("The licence check failed: {0}", ex.Message);
            }
        }

        // The server's reason: a plain text, or the "error"/"message"/"reason" of a JSON object.
        private static string Refusal(string text, HttpStatusCode code)
        {
            string reason = (text ?? string.Empty).Trim();
            if (reason.StartsWith("{", StringComparison.Ordinal))
            {
                Match match = Regex.Match(reason, "\"(?:error|message|reason)\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                reason = match.Success ? Regex.Unescape(match.Groups[1].Value) : string.Empty;
            }
            if (reason.Length > 300) reason = reason.Substring(0, 300);
            return reason.Length > 0 ? reason
                : UiLanguage.F("The licence server refused: {0} {1}", (int)code, code);
        }

        private static LicenceEnvelope ReadStored()
        {
            try
            {
                if (!File.Exists(FilePath)) return null;
                LicenceEnvelope envelope = LicenceEnvelope.Read(File.ReadAllText(FilePath, Encoding.UTF8));
                if (envelope == null) Diagnostics.ErrorLog.Note("the stored licence does not verify: " + FilePath);
                return envelope;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.Write(ex, "reading the stored licence");
                return null;
            }
        }

        // INV-XXXX-XXXX-XXXX from a hash of the machine name, the user and the operating system.
        private static string ComputeMachineCode()
        {
            string source = Environment.MachineName + "|" + Environment.UserName + "|" + Environment.OSVersion.Platform;
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source.ToUpperInvariant()));
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < 6; i++) hex.Append(hash[i].ToString("X2"));
            string h = hex.ToString();
            return "INV-" + h.Substring(0, 4) + "-" + h.Substring(4, 4) + "-" + h.Substring(8, 4);
        }

        private static void RaiseChanged()
        {
            try { Changed?.Invoke(null, EventArgs.Empty); }
            catch (Exception ex) { Diagnostics.ErrorLog.Write(ex, "showing the licence state"); }
        }
    }
}

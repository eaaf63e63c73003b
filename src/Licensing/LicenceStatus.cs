/*
 * Turns a stored licence envelope, this machine's code and the current UTC time into one immutable
 * status: a severity, the headline and body the licence page shows, and whether the add-in may
 * work. Evaluate is the only way to build one. It rejects a missing or foreign envelope first,
 * then a clock set too early, then maps the envelope's status text and end date onto Ok, Notice or
 * Locked. Day formats the envelope's UTC dates for display.
 */
using System;
using System.Globalization;
using BrareTro.Ui;

namespace BrareTro.Licensing
{
    /// <summary>What the licence allows right now, with the text the licence page shows for it.</summary>
    public sealed class LicenceStatus
    {
        /// <summary>
        /// Active licences with this many whole days or fewer left show as Notice: 13.5 days left
        /// rounds up to 14 and warns, while 14.3 rounds up to 15 and stays Ok.
        /// </summary>
        private const int NoticeDays = 14;

        /// <summary>
        /// Private, so every instance comes from Evaluate, either directly or through the Locked
        /// helper.
        /// </summary>
        private LicenceStatus(LicenceSeverity severity, string headline, string body, string machineCode,
            LicenceEnvelope envelope, bool usable, int? daysLeft)
        {
            Severity = severity;
            Headline = headline;
            Body = body;
            MachineCode = machineCode;
            Envelope = envelope;
            Usable = usable;
            DaysLeft = daysLeft;
        }

        public LicenceSeverity Severity { get; private set; }
        public string Headline { get; private set; }
        public string Body { get; private set; }

        /// <summary>This machine's code, which the server's licence names.</summary>
        public string MachineCode { get; private set; }

        /// <summary>The server's licence for this machine; null when none is stored or it does not verify.</summary>
        public LicenceEnvelope Envelope { get; private set; }

        /// <summary>Whether the licence lets the add-in work.</summary>
        public bool Usable { get; private set; }

        /// <summary>Whole days until the licence ends; null when it does not end or is not usable.</summary>
        public int? DaysLeft { get; private set; }

        /// <summary>The local calendar day of a UTC time, "-" for none.</summary>
        public static string Day(DateTime? utc)
        {
            if (!utc.HasValue) return "-";
            // SpecifyKind makes the value count as UTC whatever Kind it carried, so ToLocalTime
            // always shifts it; the invariant culture keeps the digits and dashes fixed in every
            // locale.
            DateTime value = DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc).ToLocalTime();
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>The state an envelope (or none) gives this machine at <paramref name="nowUtc"/>.</summary>
        internal static LicenceStatus Evaluate(LicenceEnvelope env, string machineCode, DateTime nowUtc)
        {
            // The machine code is compared ignoring case; a missing envelope or one for another
            // machine locks with a null Envelope, while the later locked cases keep theirs.
            if (env == null || !string.Equals(env.MachineCode, machineCode, StringComparison.OrdinalIgnoreCase))
            {
                return Locked(UiLanguage.T("Not registered."),
                    UiLanguage.F("Send the machine code below to {0} to get a licence, then press Check licence.",
                        "info@braretro.example"), machineCode, null);
            }

            // A clock set before the day the server issued the licence is not trusted.
            if (nowUtc < env.IssuedUtc.AddDays(-1))
            {
                // One day of slack is allowed: for a licence issued at noon UTC, a clock reading
                // noon of the previous day or later passes, and anything earlier locks while
                // keeping the envelope.
                return Locked(UiLanguage.T("The computer's date is wrong."),
                    UiLanguage.T("Set the date and time, then press Check licence."), machineCode, env);
            }

            // An end time equal to now already counts as ended; a null end date never ends.
            bool ended = env.NotAfterUtc.HasValue && nowUtc >= env.NotAfterUtc.Value;
            // Whole days rounded up, so any part of a day counts: 2.1 days left gives 3 and 0.2
            // gives 1; null once ended or when there is no end date.
            int? daysLeft = env.NotAfterUtc.HasValue && !ended
                ? (int)Math.Ceiling((env.NotAfterUtc.Value - nowUtc).TotalDays) : (int?)null;
            string mail = "info@braretro.example";

            // The status text is matched exactly and case-sensitively; any other value falls to
            // the default lock, which still keeps the envelope.
            switch (env.Status)
            {
                case "trial":
                    // An ended trial jumps to the trialExpired branch, so it locks exactly as a
                    // trial the server marked expired.
                    if (ended) goto case "trialExpired";
                    // A running trial is always Notice yet usable; with no end date the headline
                    // has no day count.
                    return new LicenceStatus(LicenceSeverity.Notice,
                        daysLeft == 1 ? UiLanguage.T("Trial: 1 day left.")
                            : daysLeft.HasValue ? UiLanguage.F("Trial: {0} days left.", daysLeft) : UiLanguage.T("Trial."),
                        UiLanguage.T("Payment is awaited to switch to the full version."), machineCode, env, true, daysLeft);
                case "active":
                    if (ended) goto case "expired";
                    if (daysLeft.HasValue && daysLeft.Value <= NoticeDays)
                    {
                        return new LicenceStatus(LicenceSeverity.Notice,
                            daysLeft == 1 ? UiLanguage.T("The licence ends tomorrow.")
                                : UiLanguage.F("The licence ends in {0} days.", daysLeft),
                            UiLanguage.F("Write to {0} with your machine code to renew.", mail), machineCode, env, true, daysLeft);
                    }
                    // With more than 14 days left or no end date the state is Ok, naming the
                    // company when its text is non-empty.
                    return new LicenceStatus(LicenceSeverity.Ok, UiLanguage.T("Licensed."),
                        env.Company.Length > 0 ? UiLanguage.F("BrareTro is licensed to {0}.", env.Company)
                            : UiLanguage.T("BrareTro is licensed on this machine."), machineCode, env, true, daysLeft);
                case "trialExpired":
                    return Locked(UiLanguage.T("The trial has ended."),
                        UiLanguage.F("Send the machine code and the payment receipt to {0} to switch to the full version.", mail),
                        machineCode, env);
                case "expired":
                    return Locked(UiLanguage.T("The licence has ended."),
                        UiLanguage.F("Write to {0} with your machine code to renew.", mail), machineCode, env);
                case "revoked":
                    return Locked(UiLanguage.T("The licence was revoked."),
                        UiLanguage.F("Write to {0} with your machine code.", mail), machineCode, env);
                default:
                    return Locked(UiLanguage.T("Not registered."),
                        UiLanguage.F("Send the machine code below to {0} to get a licence, then press Check licence.", mail),
                        machineCode, env);
            }
        }

        /// <summary>
        /// Every locked state has Usable false and a null DaysLeft, so the page shows no countdown
        /// for it.
        /// </summary>
        private static LicenceStatus Locked(string headline, string body, string machineCode, LicenceEnvelope env)
        {
            return new LicenceStatus(LicenceSeverity.Locked, headline, body, machineCode, env, false, null);
        }
    }
}

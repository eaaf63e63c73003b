using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace BrareTro.Licensing
{
    /// <summary>
    /// The licence the server grants one machine: <c>key=value</c> lines (machine, status, plan, company,
    /// email, fullname, phone, issued, notAfter) and a last line <c>signature=</c> holding the server's
    /// RSA-SHA256 signature, in base 64, of every line above it. Only the server holds the private key, so
    /// a text it did not sign is not an envelope.
    /// </summary>
    public sealed class LicenceEnvelope
    {
        // The licence server's public key. The private half stays with the server.
        private const string PublicKeyXml =
            "<RSAKeyValue><Modulus>"
            + "tyKEE5SWw/+EdoE4Oo1KtLYCkh95tQv2J5kquoZAEPj5Aurf0tuv1j1Vsj1nhCc8aSeT0yoFECfOQgQv9pv11wUpBdN3A78QSIK836hf"
            + "JD3ZlCVKo+S/2q/WFemEyB0YHQZOA54js/ySjqXDrKEoL9KsjXwK39jQKCGKjekuPGEwNy+t6TUlpOUJyMXILU0YXavKn9XJa3seGVkf"
            + "fGuvrma5/vfiAlxv5NKrLIY+ATEenPBySLYNdOxAsFnnpyzS2c6tn00RE366qjRdytVZpZXep7gXNr0s5H5HfZWaXZDzMbzzhfZji0x/"
            + "NXVj70SLRynjrXq/SGDhP4LeXHK9KQ=="
            + "</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private LicenceEnvelope() { }

        public string MachineCode { get; private set; }

        /// <summary>trial, active, trialExpired, expired or revoked.</summary>
        public string Status { get; private set; }

        /// <summary>monthly or yearly.</summary>
        public string Plan { get; private set; }

        public string Company { get; private set; }
        public string Email { get; private set; }
        public string Fullname { get; private set; }
        public string Phone { get; private set; }
        public DateTime IssuedUtc { get; private set; }
        public DateTime? NotAfterUtc { get; private set; }

        /// <summary>The envelope the text holds when the server's signature on it verifies, else null.</summary>
        internal static LicenceEnvelope Read(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;

            string[] lines = text.Replace("\r", string.Empty).Split('\n');
            StringBuilder signed = new StringBuilder();
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string signature = null;
            foreach (string line in lines)
            {
                if (line.StartsWith("signature=", StringComparison.Ordinal))
                {
                    signature = line.Substring("signature=".Length).Trim();
                    break;
                }
                signed.Append(line).Append('\n');
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            if (string.IsNullOrEmpty(signature) || !Verify(signed.ToString(), signature)) return null;

            DateTime issued;
            if (!TryUtc(Value(values, "issued"), out issued)) return null;
            DateTime notAfter;
            return new LicenceEnvelope
            {
                MachineCode = Value(values, "machine"),
                Status = Value(values, "status"),
                Plan = Value(values, "plan"),
                Company = Value(values, "company"),
                Email = Value(values, "email"),
                Fullname = Value(values, "fullname"),
                Phone = Value(values, "phone"),
                IssuedUtc = issued,
                NotAfterUtc = TryUtc(Value(values, "notAfter"), out notAfter) ? notAfter : (DateTime?)null
            };
        }

        private static bool Verify(string signed, string signature)
        {
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKeyXml);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(signed), Convert.FromBase64String(signature),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return false;
            }
        }

        private static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        private static bool TryUtc(string text, out DateTime value)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value);
        }
    }
}

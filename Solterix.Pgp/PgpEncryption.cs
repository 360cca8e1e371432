using System.IO;
using System.Text;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solterix.Pgp
{
    public class PgpEncryption
    {
        /// <summary>
        /// Encrypts the UTF-8 text to the key; the result is armored text, or Base64 of the binary
        /// message when armor is off.
        /// </summary>
        public static string EncryptString(string text, PgpPublicKey key, bool armor)
        {
            var encoder = new PgpEncoder() { EnableCompression = false, ArmoredOutput = armor };
            encoder.EncryptionKeys.Add(key);

            using (var input = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            using (var output = new MemoryStream())
            {
                encoder.Encode(input, output);
                return armor ? Encoding.ASCII.GetString(output.ToArray()) : Base64.FromByteArray(output.ToArray());
            }
        }
    }
}

/*
 * Converts bytes to and from Base64 text, reading a stream through a Base64 crypto transform or
 * converting whole arrays with Convert.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Solterix.Pgp
{
    public class Base64
    {
        public static string FromStream(Stream stream)
        {
            using (MemoryStream encodedStream = new MemoryStream())
            {                
                using (CryptoStream cs = new CryptoStream(encodedStream, new ToBase64Transform(), CryptoStreamMode.Write))
                {
                    stream.CopyTo(cs);
                    // Writes the held-back tail, so 4 input bytes yield all 8 characters rather
                    // than only the first 4.
                    cs.FlushFinalBlock();

                    // Rewinds the buffer, which sits at its end after writing.
                    encodedStream.Position = 0;
                    return new StreamReader(encodedStream).ReadToEnd();
                }
            }
        }

        public static string FromByteArray(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static byte[] ToByteArray(string data)
        {
            return Convert.FromBase64String(data);
        }
    }
}

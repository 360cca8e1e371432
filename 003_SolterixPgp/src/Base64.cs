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
                    // The transform stream is not flushed before reading, so the final partial
                    // block of up to two input bytes may not be in encodedStream yet; the returned
                    // text can lack its tail.
                    stream.CopyTo(cs);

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

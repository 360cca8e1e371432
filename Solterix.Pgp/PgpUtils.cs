/*
 * Static helpers that turn PGP key ids and fingerprints into hex text, read and write public and
 * secret key rings, and pick keys out of a ring. The file-name and string loaders open a stream
 * and pass it to the stream overload, which decodes armored or binary input. The savers fan in the
 * same way, and the stream overload does the encoding and optional ASCII armoring. The key pickers
 * return the first key that fits the role, or null.
 */
using System.IO; // File, FileStream
using System.Linq; // Reverse, ToArray
using System.Text; // StringBuilder, Encoding, UTF8

using Org.BouncyCastle.Bcpg; // ArmoredOutputStream
using Org.BouncyCastle.Bcpg.OpenPgp; // PGP*


namespace Solterix.Pgp
{
    public class PgpUtils
    {
        // ==============================================
        // Conversions

        public static string ByteArrayToHex(byte[] data)
        {
            var s = new StringBuilder();
            // Each byte becomes exactly two lowercase hex digits, so {0x0A, 0xFF} gives "0aff",
            // and an empty array gives an empty string.
            foreach (byte b in data)
            {
                // "X" type specifier results in upper case characters - "x" for lowercase
                s.Append(b.ToString("x2"));
            }
            return s.ToString();
        }

        public static string KeyIdToString(long keyId)
        {
            // GetBytes follows the machine's byte order, and on a little-endian machine the low
            // byte comes first, so reversing puts the most significant byte first; key id
            // 0x0123456789ABCDEF gives "0123456789ABCDEF", and the result is always 16 characters.
            return ByteArrayToHex(System.BitConverter.GetBytes(keyId).Reverse().ToArray()).ToUpper();
        }

        public static string FingerprintToString(byte[] fingerprint)
        {
            // The result is uppercase hex with no separators, twice as long as the fingerprint's
            // byte count.
            return ByteArrayToHex(fingerprint).ToUpper();
        }


        // Object inspection methods


        public static string GetFirstUserId(PgpPublicKey publicKey)
        {
            // The method returns on the first iteration, so later user ids are ignored; a key with
            // no user ids yields null, which PgpSignatureVerifier.SignerUserId passes through.
            foreach (string userId in publicKey.GetUserIds())
            {
                // Return the first user id
                return userId;
            }
            return null;
        }



        // ==============================================
        // Key Loading & Saving


        // ----- PGP PUBLIC KEY LOAD & SAVE


        public static PgpPublicKeyRing LoadPublicKey(string filename)
        {
            // The file stream is disposed when the stream overload returns.
            using (var stream = File.OpenRead(filename))
            {
                return LoadPublicKey(stream);
            }
        }

        public static PgpPublicKeyRing LoadPublicKeyFromString(string armoredKey)
        {
            // ASCII encoding suits armored text; any non-ASCII character would be replaced before
            // decoding.
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(armoredKey)))
            {
                return LoadPublicKey(stream);
            }
        }

        public static PgpPublicKeyRing LoadPublicKey(Stream stream)
        {
            // GetDecoderStream must be used to decode ASCII-armored input.
            return new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(stream));
        }

        public static void SavePublicKey(string filename, PgpPublicKeyRing publicKey, bool armor = true)
        {
            using (var stream = File.Create(filename))
            {
                SavePublicKey(stream, publicKey, armor);
            }
        }

        public static string SavePublicKeyToString(PgpPublicKeyRing publicKey)
        {
            using (var stream = new MemoryStream())
            {
                SavePublicKey(stream, publicKey);
                // Rewind so the reader starts at the beginning of the armored text just written.
                stream.Position = 0;

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static void SavePublicKey(Stream outputStream, PgpPublicKeyRing publicKey, bool armor = true)
        {
            if (armor)
            {
                // Only the local parameter is reassigned: the caller's stream gets wrapped, and on
                // the unarmored path it is left open for the caller.
                outputStream = new ArmoredOutputStream(outputStream);
            }

            publicKey.Encode(outputStream);

            if (armor)
            {
                // Disposing the armor wrapper writes the closing armor lines; without this step
                // the armored output would be incomplete.
                outputStream.Dispose();
            }
        }

        public static PgpPublicKey GetEncryptionKey(PgpPublicKeyRing publicKeyRing)
        {
            // Returns the first encryption-capable key in the ring's order, or null when no key
            // qualifies.
            foreach (PgpPublicKey key in publicKeyRing.GetPublicKeys())
            {
                if (key.IsEncryptionKey)
                {
                    return key;
                }
            }
            return null;
        }


        // ----- PGP SECRET KEY LOAD & SAVE

        public static PgpSecretKeyRing LoadSecretKey(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return LoadSecretKey(stream);
            }
        }

        public static PgpSecretKeyRing LoadSecretKeyFromString(string armoredKey)
        {
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(armoredKey)))
            {
                return LoadSecretKey(stream);
            }
        }

        public static PgpSecretKeyRing LoadSecretKey(Stream stream)
        {
            // GetDecoderStream must be used to decode ASCII-armored input.
            return new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(stream));
        }

        public static void SaveSecretKey(string filename, PgpSecretKeyRing secretKeyRing, bool armor = true)
        {
            using (var stream = File.Create(filename))
            {
                SaveSecretKey(stream, secretKeyRing, armor);
            }
        }

        public static string SaveSecretKeyToString(PgpSecretKeyRing secretKeyRing)
        {
            using (var stream = new MemoryStream())
            {
                // Output is always armored here, unlike the file and stream overloads, whose armor
                // flag defaults to true but can be turned off.
                SaveSecretKey(stream, secretKeyRing, true);
                stream.Position = 0;

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static void SaveSecretKey(Stream outputStream, PgpSecretKeyRing secretKeyRing, bool armor = true)
        {
            if (armor)
            {
                outputStream = new ArmoredOutputStream(outputStream);
            }

            secretKeyRing.Encode(outputStream);

            if (armor)
            {
                outputStream.Dispose();
            }
        }

        public static PgpSecretKey GetSigningKey(PgpSecretKeyRing secretKeyRing)
        {
            foreach (PgpSecretKey key in secretKeyRing.GetSecretKeys())
            {
                // The first signing-capable secret key in ring order wins, and null means the ring
                // holds none.
                if (key.IsSigningKey)
                {
                    return key;
                }
            }
            return null;
        }

        public static PgpSecretKey GetEncryptionKey(PgpSecretKeyRing secretKeyRing)
        {
            foreach (PgpSecretKey key in secretKeyRing.GetSecretKeys())
            {
                // The check goes through the paired public key, because encryption capability is a
                // public-key property; this overload differs from the public-ring one only by
                // parameter type.
                if (key.PublicKey.IsEncryptionKey)
                {
                    return key;
                }
            }
            return null;
        }

    }
}

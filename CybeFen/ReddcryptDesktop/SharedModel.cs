using CybeFen.ReddcryptDesktop;

namespace ReddcryptDesktop.SharedModel
{
    /// <summary>
    /// JSON bodies of the desktop application's local API. Files travel by path: both run on the
    /// same machine.
    /// </summary>
    public class EncryptMailRequest
    {
        /// <summary>The message to encrypt, an Internet message (.eml) file.</summary>
        public string Filename { get; set; }
    }

    public class DecryptMailRequest
    {
        /// <summary>The secure mail container.</summary>
        public string Filename { get; set; }

        /// <summary>Password of a password-protected container; null when none.</summary>
        public string Password { get; set; }

        public string Subject { get; set; }
    }

    public class ServiceStatusResponse
    {
        public ServiceState State { get; set; }
    }

    public class ErrorResponse
    {
        public string Message { get; set; }
    }
}

namespace CybeFen.ReddcryptDesktop
{
    /// <summary>
    /// The files the desktop application wrote; the caller takes them over (moves or deletes them).
    /// Envelope and signature may be null when the application writes none.
    /// </summary>
    public class EncryptMailResult
    {
        public string EncryptedMessageFilename { get; set; }
        public string EnvelopeFilename { get; set; }
        public string SignatureFilename { get; set; }

        /// <summary>The address the transport mail is sent to.</summary>
        public string RecipientAddress { get; set; }
    }

    public class DecryptMailResult
    {
        /// <summary>The decrypted Internet message (.eml) file.</summary>
        public string Filename { get; set; }
    }
}

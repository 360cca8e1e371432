namespace Fennedor.Client
{
    /// <summary>
    /// A password key
    /// </summary>
    public class PasswordKey
    {
        /// <summary>
        /// The password key in encrypted form, kept with the master key fingerprint it belongs to.
        /// </summary>
        public string EncryptedPasswordKey { get; set; }

        public string MasterKeyFingerprint { get; set; }
    }
}

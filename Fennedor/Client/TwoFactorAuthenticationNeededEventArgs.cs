/*
 * Event data that a handler fills with a code and a trusted-device choice, or marks Cancel to
 * decline.
 */
using System;

namespace Fennedor.Client
{
    public class TwoFactorAuthenticationNeededEventArgs : EventArgs
    {
        public string AuthCode { get; set; }
        public bool SetAsTrustedDevice { get; set; }
        public bool Cancel { get; set; }
    }
}

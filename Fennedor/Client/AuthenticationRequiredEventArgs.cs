/*
 * Event data that a handler fills with credentials, or marks Cancel to decline.
 */
using System;

namespace Fennedor.Client
{
    public class AuthenticationRequiredEventArgs : EventArgs
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Cancel { get; set; }
    }
}

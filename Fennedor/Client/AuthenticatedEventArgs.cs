/*
 * Immutable event data holding a username, its password and a password hash, set once through the
 * constructor and read-only outside this class.
 */
using System;

namespace Fennedor.Client
{
    public class AuthenticatedEventArgs : EventArgs
    {
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string PasswordHash { get; private set; }

        public AuthenticatedEventArgs(string username, string password, string passwordHash)
        {
            Username = username;
            Password = password;
            PasswordHash = passwordHash;
        }
    }
}

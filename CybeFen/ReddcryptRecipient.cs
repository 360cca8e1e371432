/*
 * Holds one recipient's address and the result of looking up that address's public key, and raises
 * PropertyChanged so bound views can update. Each setter compares the new value with the old one
 * and notifies only on a real change. LookupPublicKey is the only place that sets the key, the
 * status and the error text.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;
using System.Threading.Tasks;
using System.ComponentModel;

namespace CybeFen
{
    public enum KeyLookupStatus
    {
        Unknown     = 0,
        Success     = 1,
        NoKeyFound  = 2,
        Error       = 3,
    }

    public class ReddcryptRecipient : Fennedor.Common.IFennedorRecipient, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _Address;
        public string Address
        {
            get => _Address;
            set
            {
                // Ordinal comparison means an address that differs only in letter case counts as a
                // change and raises the event.
                if (string.Equals(_Address, value, System.StringComparison.Ordinal))
                    return;

                _Address = value;
                NotifyPropertyChanged("Address");
            }
        }

        PgpPublicKeyRing _PublicKey;
        /// <summary>
        /// Holds the key ring from the last successful lookup. A failed lookup leaves the previous
        /// value in place.
        /// </summary>
        public PgpPublicKeyRing PublicKey
        {
            get => _PublicKey;
            private set
            {
                if (object.Equals(_PublicKey, value))
                    return;

                _PublicKey = value;
                NotifyPropertyChanged("PublicKey");
            }
        }

        KeyLookupStatus _KeyLookupStatus;
        /// <summary>
        /// Unknown until LookupPublicKey runs for the first time.
        /// </summary>
        public KeyLookupStatus KeyLookupStatus
        {
            get => _KeyLookupStatus;
            private set
            {
                if (_KeyLookupStatus == value)
                    return;

                _KeyLookupStatus = value;
                NotifyPropertyChanged("KeyLookupStatus");
            }
        }

        string _LastLookupError;
        /// <summary>
        /// Null before any lookup and the empty string after a successful one.
        /// </summary>
        public string LastLookupError
        {
            get => _LastLookupError;
            private set
            {
                if (string.Equals(_LastLookupError, value, System.StringComparison.Ordinal))
                    return;

                _LastLookupError = value;
                NotifyPropertyChanged("LastLookupError");
            }
        }

        public async Task LookupPublicKey()
        {
            try
            {
                PublicKey           = await FennedorKeyProvider.Instance.LookupByUserIdAsync(Address);
                // A null result from the provider is treated as no key found, not as an error.
                KeyLookupStatus     = PublicKey != null ? KeyLookupStatus.Success : KeyLookupStatus.NoKeyFound;
                LastLookupError     = "";
            }
            catch(Exception ex)
            {
                // The assignment to PublicKey above never completes when the call throws, so an
                // older key and this Error status can exist at the same time.
                KeyLookupStatus     = KeyLookupStatus.Error;
                LastLookupError     = ex.Message;
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

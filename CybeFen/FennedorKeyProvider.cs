/*
 * Resolves PGP keys for the crypto layer. Private keys come from local accounts, found by the key
 * id strings that SaveAccount stored, and public keys are fetched from the server through the
 * client that FennedorClientManager offers. The long overloads convert ids with
 * PgpUtils.KeyIdToString, the same form used when storing, so both lookups compare strings of one
 * format. A missing account, client or key gives null rather than an error.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

using Org.BouncyCastle.Bcpg.OpenPgp;

using Fennedor.Common;

using Solterix.Pgp;

namespace CybeFen
{
	public class PassphraseNeededEventArgs : EventArgs
	{
		public string Passphrase { get; set; }
	}

	public class FennedorKeyProvider : IFennedorKeyProvider
	{
		#region PassphraseNeeded event

		public event EventHandler<PassphraseNeededEventArgs> PassphraseNeeded;

		private void OnPassphraseNeeded(PassphraseNeededEventArgs ea)
		{
			PassphraseNeeded?.Invoke(this, ea);
		}

		#endregion
		private static FennedorKeyProvider _instance;

		public static FennedorKeyProvider Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new FennedorKeyProvider();
				}

				return _instance;
			}
		}

		private FennedorKeyProvider()
		{
		}

		public async Task<PgpPrivateKey> GetPrivateKey(long keyId)
		{
			var keyIdString = PgpUtils.KeyIdToString(keyId);
			return await GetPrivateKey(keyIdString);
		}

		public async Task<PgpPrivateKey> GetPrivateKey(string keyId)
		{
			var account = FennedorAccountManager.Instance.GetAccountByKeyId(keyId);
			if (account != null)
			{
				return await account.GetPrivateKey(keyId);
			}

			return null;
		}

		public async Task<PgpPublicKey> GetPublicKey(long keyId)
		{
			var keyIdString = PgpUtils.KeyIdToString(keyId);
			return await GetPublicKey(keyIdString);
		}

		public async Task<PgpPublicKey> GetPublicKey(string keyId)
		{
			var keyRing = await LookupByKeyIdAsync(keyId);
			// A failed lookup gives a null ring, and so a null key.
			return keyRing?.GetPublicKey();
		}

		public async Task<PgpPublicKeyRing> LookupByUserIdAsync(string address)
		{
			// lookup public key by email
			var client = FennedorClientManager.Instance.GetAuthenticatedClient();
			if (client != null)
			{
				var publicKey = await client.LookupPublicKeyByUserIdAsync(address);
				// A null or empty answer from the server means no key is known for that address.
				if (!string.IsNullOrEmpty(publicKey))
				{
					return PgpUtils.LoadPublicKeyFromString(publicKey);
				}
			}

			return null;
		}

		public async Task<PgpPublicKeyRing> LookupByKeyIdAsync(string keyId)
		{
			// lookup public key by key id
			var client = FennedorClientManager.Instance.GetAuthenticatedClient();
			if (client == null) return null;

			var publicKey = await client.LookupPublicKeyByKeyIdAsync(keyId);
			if (!string.IsNullOrEmpty(publicKey))
			{
				return PgpUtils.LoadPublicKeyFromString(publicKey);
			}

			return null;
		}

		/// <summary>
		/// Raises PassphraseNeeded and returns whatever a handler wrote back, which is null when no
		/// handler is attached or none sets Passphrase.
		/// </summary>
		public string GetPassphrase()
		{
			var ea = new PassphraseNeededEventArgs();
			OnPassphraseNeeded(ea);
			return ea.Passphrase;
		}
	}
}

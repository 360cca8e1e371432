/*
 * Keeps the saved accounts in a JSON file and serves them as one shared store. Initialize must be
 * called first, because it sets the file path and loads the list, creating the file when it is
 * absent. Passwords are held in plain form in memory and written to disk only as
 * EncryptedPassword, which SaveAccounts refreshes from Password before every write. SaveAccount
 * and RemoveAccount change the list and then rewrite the whole file, and lookups by username or
 * key id take the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

using Org.BouncyCastle.Bcpg.OpenPgp;

using Fennedor.Common;

using Solterix.Pgp;

using ServiceStack.Text;

namespace CybeFen
{
	public class FennedorAccountManager
	{
		private static FennedorAccountManager _instance;

		public static FennedorAccountManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new FennedorAccountManager();
				}

				return _instance;
			}
		}

		#region Object

		private readonly object instanceLock = new object();

		#endregion

		private string _filename;
		private List<FennedorAccount> _accounts = new List<FennedorAccount>();

		private FennedorAccountManager()
		{
		}

		#region API

		public void Initialize(string filename)
		{
			_filename = filename;
			lock (instanceLock)
			{
				LoadAccounts();
			}
		}

		private void LoadAccounts()
		{
			// A missing file is first written from the current list, which is empty at start and
			// gives "[]", so the read below finds a file.
			if (!File.Exists(_filename))
			{
				SaveAccounts();
			}

			_accounts = JsonConvert.DeserializeObject<List<FennedorAccount>>(
				File.ReadAllText(_filename));

			// decrypt passwords
			_accounts.ForEach(x => x.Password = WinEncryption.Decrypt(x.EncryptedPassword));
		}

		public void SaveAccounts()
		{
			// encrypt passwords
			_accounts.ForEach(x => x.EncryptedPassword = WinEncryption.Encrypt(x.Password));

			File.WriteAllText(
				_filename, JsonConvert.SerializeObject(_accounts, Formatting.Indented));
		}

		public bool HasAccounts()
		{
			return _accounts.Count > 0;
		}

		public List<FennedorAccount> GetAccounts()
		{
			// Returns a new list, so callers can add or remove entries without touching the store,
			// but the account objects inside are shared.
			return _accounts.ToList();
		}

		public FennedorAccount GetPrimaryAccount()
		{
			return _accounts.FirstOrDefault();
		}

		public FennedorAccount GetAccountByUsername(string username)
		{
			// The lock is reentrant for the same thread, so SaveAccount can call this while it
			// already holds the lock.
			lock (instanceLock)
			{
				return _accounts.Where(x => x.Username == username).FirstOrDefault();
			}
		}

		public FennedorAccount GetAccountByKeyId(string keyId)
		{
			lock (instanceLock)
			{
				return _accounts.Where(x => x.KeyIds.Contains(keyId)).FirstOrDefault();
			}
		}

		public FennedorAccount SaveAccount(string username, string password, PgpSecretKeyRing secretKey, bool usePasswordKey)
		{
			lock (instanceLock)
			{
				// Looked up under the lock, so two callers cannot both add the same account.
				var item = GetAccountByUsername(username);
				if (item == null)
				{
					item = new FennedorAccount { Username = username, Password = "" };

					_accounts.Add(item);
				}

				item.Password = password;

				item.SetSecretKey(secretKey, usePasswordKey);

				// Keep key ids for fast lookup
				if (item.KeyIds == null) item.KeyIds = new List<string>();

				// Cleared and rebuilt so that ids from a previously saved ring do not remain;
				// GetAccountByKeyId matches against these strings.
				item.KeyIds.Clear();

				foreach (object key in secretKey.GetSecretKeys())
				{
					if (key is PgpSecretKey)
					{
						item.KeyIds.Add(PgpUtils.KeyIdToString(
							(key as PgpSecretKey).KeyId));
					}
				}

				SaveAccounts();

				return item;
			}
		}

		public void RemoveAccount(string username)
		{
			var item = GetAccountByUsername(username);
			lock (instanceLock)
			{
				if (item != null)
				{
					_accounts.Remove(item);
				}

				SaveAccounts();
			}
		}
		#endregion
	}
}

/*
 * Creates and caches a client only after FennedorAccountManager confirms a saved account, and
 * forwards each client's prompts with that client as the sender. The constructor routes every
 * JsonHttpClient through HttpMessageHandlerFactory and answers two-factor requests with a dialog.
 * After a successful sign-in, the client's keys are fetched and written back to the account store,
 * which refreshes the stored password and key ids. GetAuthenticatedClient hands the key provider a
 * client for server lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ServiceStack;

using Fennedor.Client;
using System.Windows.Forms;

namespace CybeFen
{
	/// <summary>
	/// Keeps one ReddcryptClient per username, only for users with a saved account, and re-raises
	/// their sign-in events.
	/// </summary>
	public class FennedorClientManager
	{
		private static FennedorClientManager _instance;

		public static FennedorClientManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new FennedorClientManager();
				}

				return _instance;
			}
		}

		#region AuthenticationRequired event

		public event EventHandler<AuthenticationRequiredEventArgs> AuthenticationRequired;

		private void OnAuthenticationRequired(ReddcryptClient client, AuthenticationRequiredEventArgs ea)
		{
			AuthenticationRequired?.Invoke(client, ea);
		}


		private Dictionary<string, ReddcryptClient> _clients = new Dictionary<string, ReddcryptClient>();


		public event EventHandler<TwoFactorAuthenticationNeededEventArgs> TwoFactorAuthenticationNeeded;

		internal void OnTwoFactorAuthenticationNeeded(ReddcryptClient client, TwoFactorAuthenticationNeededEventArgs ea)
		{
			TwoFactorAuthenticationNeeded?.Invoke(client, ea);
		}

		#endregion

		private FennedorClientManager()
		{
			// Set here once, so every JsonHttpClient made afterwards gets a fresh handler with the
			// shared proxy and cookie support.
			JsonHttpClient.GlobalHttpMessageHandlerFactory = () => HttpMessageHandlerFactory.GetHttpClientHandler();

			// The second factor is asked with the two-factor form; closing it cancels the sign-in.
			TwoFactorAuthenticationNeeded += (sender, ea) =>
			{
				using (var form = new FennedorTwoFactorAuthenticationForm(sender as ReddcryptClient))
				{
					ea.Cancel = form.ShowDialog() != System.Windows.Forms.DialogResult.OK;
					// The code is copied whether or not the dialog was confirmed, so Cancel
					// decides whether it is used.
					ea.AuthCode = form.AuthCode;
				}
			};
		}

		public static string ApiUrl = "https://api.securemail.example/api/securemail";

		private ReddcryptClient CreateClient(string username)
		{
			var client = new ReddcryptClient(Settings.Instance.ServiceUrl, username, null)
			{
				// Addin properties
				ClientType = "FENNEDOR_OUTLOOK_ADDIN",
				ClientVersion = App.Instance.Version,
				DeviceId = App.Instance.GetDeviceId(),
				DeviceName = App.Instance.GetDeviceName()
			};

			client.AuthenticationRequired += (sender, ea) =>
			{
				var c = sender as ReddcryptClient;
				OnAuthenticationRequired(c, ea);
			};

			client.TwoFactorAuthenticationNeeded += (sender, ea) =>
			{
				var c = sender as ReddcryptClient;
				OnTwoFactorAuthenticationNeeded(c, ea);
			};

			client.Authenticated += (sender, ea) => {
				var account = FennedorAccountManager.Instance.GetAccountByUsername(ea.Username);
				// Sign-ins for users without a saved account are not persisted.
				if (account == null) return;
				account.Password = ea.Password;

				var keys = client.GetKeys();
				var secretKey = Solterix.Pgp.PgpUtils.LoadSecretKeyFromString(keys.PgpSecretKey);

				// The password key is used only when the server returns one with a non-empty
				// encrypted value.
				var usePasswordKey = keys.PasswordKey != null
					&& !string.IsNullOrEmpty(keys.PasswordKey.EncryptedPasswordKey);

				// Saved under the store's lock, with the key ids of the new ring.
				FennedorAccountManager.Instance.SaveAccount(ea.Username, ea.Password, secretKey, usePasswordKey);
			};

			// Reached only from GetClient after a ContainsKey miss, so Add never meets a duplicate
			// username.
			_clients.Add(username, client);

			return client;
		}

		public ReddcryptClient GetClient(string username)
		{
			var account = FennedorAccountManager.Instance.GetAccountByUsername(username);
			// Returns null even when a client was cached earlier, so removing an account also
			// hides its client.
			if (account == null) return null;

			if (_clients.ContainsKey(username))
			{
				return _clients[username];
			}
			else
			{
				return CreateClient(username);
			}
		}

		internal ReddcryptClient GetAuthenticatedClient()
		{
			var client = _clients.Values.Where(x => x.IsAuthenticated).FirstOrDefault();
			if (client != null)
			{
				return client;
			}

			// Falls back to any cached client, authenticated or not, and gives null when none
			// exists.
			return _clients.Values.FirstOrDefault();
		}
	}
}

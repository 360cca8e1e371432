// The Fennedor library against the service stand-in: two accounts are registered, Alice encodes a container for
// Bob with his key from the service, sends it, and Bob reads it from his inbox and decodes it.
// Usage: mono FennedorExample.exe [serviceUrl]   (without a URL the stand-in is started here on a free loopback port)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Fennedor.Client;
using Fennedor.Common;
using FennedorServer;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Solterix.Pgp;

namespace FennedorExample
{
    public static class Program
    {
        private class Recipient : IFennedorRecipient
        {
            public string Address { get; set; }
            public PgpPublicKeyRing PublicKey { get; set; }
        }

        /// <summary>The reader's own private keys; signers' public keys looked up on the service by key id.</summary>
        private class ServiceKeyProvider : IFennedorKeyProvider
        {
            public FennedorAccount Account;
            public ReddcryptClient Client;
            public Task<PgpPrivateKey> GetPrivateKey(string keyId) => Account.GetPrivateKey(keyId);
            public async Task<PgpPublicKey> GetPublicKey(string keyId) =>
                PgpUtils.LoadPublicKeyFromString(await Client.LookupPublicKeyByKeyIdAsync(keyId)).GetPublicKeys()
                    .Cast<PgpPublicKey>().First(k => PgpUtils.KeyIdToString(k.KeyId) == keyId);
            public string GetPassphrase() => null;
        }

        private static ReddcryptClient SignUp(string url, string address, string password)
        {
            var client = new ReddcryptClient(url, address) { ClientType = "example" };
            var registration = client.RegisterAccount(address);
            // The service stand-in takes the token and the PIN joined by ':' as the verifier.
            client.CreateAccount(address, password, registration.RegistrationToken + ":" + registration.RegistrationPin);
            client.Authenticate(address, password);
            Console.WriteLine($"{address}: {client.ConnectionStatus}");
            return client;
        }

        private static FennedorAccount Account(ReddcryptClient client, string password)
        {
            var account = new FennedorAccount { Username = client.Username, Password = password };
            account.SetSecretKey(PgpUtils.LoadSecretKeyFromString(client.GetKeys().PgpSecretKey), false);
            return account;
        }

        public static async Task<int> Main(string[] args)
        {
            FennedorService service = null;
            var url = args.FirstOrDefault();
            if (url == null)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
                listener.Stop();
                service = new FennedorService();
                service.Start(url);
            }
            try
            {
                var alice = SignUp(url, "alice@example.org", "alice-password");
                var bob = SignUp(url, "bob@example.org", "bob-password");

                var bobKey = PgpUtils.LoadPublicKeyFromString(alice.LookupPublicKeyByUserId("bob@example.org"));
                var container = new MemoryStream();
                await new FennedorEncoder().EncodeAsync(new MemoryStream(Encoding.UTF8.GetBytes("Hello Bob, the figures are attached.")), container,
                    Account(alice, "alice-password"), new List<IFennedorRecipient> { new Recipient { Address = "bob@example.org", PublicKey = bobKey } });
                container.Position = 0;
                var sent = alice.SendMail(new List<string> { "bob@example.org" }, "Figures", container);
                Console.WriteLine($"sent {sent.MessageId} ({container.Length} bytes)");

                var item = bob.GetInbox().First(m => m.Id == sent.MessageId);
                var text = new MemoryStream();
                var signature = await new FennedorDecoder(new ServiceKeyProvider { Account = Account(bob, "bob-password"), Client = bob })
                    .DecodeAsync(new MemoryStream(bob.GetMail(item.Id)), text);
                Console.WriteLine($"'{item.Subject}' from {item.Sender}: {Encoding.UTF8.GetString(text.ToArray())}");
                Console.WriteLine($"signed by {signature.SignerUserId}, signature valid: {signature.SignatureValid}");
                bob.DeleteMail(item.Id);
                return signature.SignatureValid ? 0 : 1;
            }
            finally
            {
                service?.Stop();
            }
        }
    }
}

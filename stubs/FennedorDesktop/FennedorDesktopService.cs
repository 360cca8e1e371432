// Stands in for the FENNEDOR desktop application's local API (what the add-in's
// ReddcryptDesktopApiClient calls): GET api/status, POST api/mail/encrypt, POST api/mail/decrypt,
// JSON bodies, files exchanged by path. It signs in to the secure-mail service with one account and
// encrypts and decrypts with Fennedor.Common and Solterix.Pgp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fennedor.Client;
using Fennedor.Common;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Bcpg.OpenPgp;
using ServiceStack;
using Solterix.Pgp;

namespace FennedorDesktop
{
    public class FennedorDesktopService
    {
        private class Recipient : IFennedorRecipient
        {
            public string Address { get; set; }
            public PgpPublicKeyRing PublicKey { get; set; }
        }

        /// <summary>Private keys from the signed-in account, public keys from the service.</summary>
        private class KeyProvider : IFennedorKeyProvider
        {
            private readonly FennedorDesktopService _service;
            private readonly string _passphrase;

            public KeyProvider(FennedorDesktopService service, string passphrase)
            {
                _service = service;
                _passphrase = passphrase;
            }

            public Task<PgpPrivateKey> GetPrivateKey(string keyId) => _service._account.GetPrivateKey(keyId);

            public async Task<PgpPublicKey> GetPublicKey(string keyId)
            {
                var ring = await _service.LookupAsync(c => c.LookupPublicKeyByKeyIdAsync(keyId));
                return ring?.GetPublicKeys().Cast<PgpPublicKey>().FirstOrDefault(k => PgpUtils.KeyIdToString(k.KeyId) == keyId);
            }

            public string GetPassphrase() => _passphrase;
        }

        private readonly SemaphoreSlim _jobs = new SemaphoreSlim(1);
        private HttpListener _listener;
        private ReddcryptClient _client;
        private FennedorAccount _account;
        private string _serviceDomain;
        private volatile string _state = "Unknown";

        public string Url { get; private set; }

        /// <summary>Where the answered files are written, one folder a job.</summary>
        public string OutputDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "FennedorDesktop");

        /// <summary>
        /// Listens on the loopback URL (answering "Starting"), signs in to the service with the
        /// account (registering it first when the service does not know it) and then answers
        /// "Ready". The service domain of the transport address defaults to the service URL's host.
        /// </summary>
        public void Start(string url, string serviceUrl, string username, string password, string serviceDomain = null)
        {
            Url = url.TrimEnd('/');
            _serviceDomain = serviceDomain ?? new Uri(serviceUrl).Host;
            _state = "Starting";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => ServeAsync(context));
                }
            });

            try
            {
                SignInAsync(serviceUrl, username, password).GetAwaiter().GetResult();
            }
            catch
            {
                Stop();
                throw;
            }
            _state = "Ready";
        }

        public void Stop()
        {
            _state = "Stopping";
            _listener?.Close();
            _state = "Terminated";
        }

        private async Task SignInAsync(string serviceUrl, string username, string password)
        {
            _client = new ReddcryptClient(serviceUrl, username) { ClientType = "FennedorDesktop", RetryCount = 2 };
            try
            {
                await _client.AuthenticateAsync(username, password);
            }
            catch (WebServiceException ex) when (ex.StatusCode == 401)
            {
                // An address the service does not know is registered; the service answers the
                // verifier's parts (token and PIN) to the registering client.
                RegisterAddressResponse registration;
                try { registration = await _client.RegisterAccountAsync(username); }
                catch (WebServiceException) { throw ex; }
                await _client.CreateAccountAsync(username, password, registration.RegistrationToken + ":" + registration.RegistrationPin);
                await _client.AuthenticateAsync(username, password);
            }

            var keys = await _client.GetKeysAsync();
            _account = new FennedorAccount { Username = username, Password = password };
            _account.SetSecretKey(PgpUtils.LoadSecretKeyFromString(keys.PgpSecretKey),
                keys.PasswordKey != null && !string.IsNullOrEmpty(keys.PasswordKey.EncryptedPasswordKey));
        }

        /// <summary>The key ring the service answers, or null when it knows none (an empty key).</summary>
        private async Task<PgpPublicKeyRing> LookupAsync(Func<ReddcryptClient, Task<string>> lookup)
        {
            var key = await lookup(_client);
            return string.IsNullOrEmpty(key) ? null : PgpUtils.LoadPublicKeyFromString(key);
        }

        private async Task ServeAsync(HttpListenerContext context)
        {
            var http = context.Request;
            object result;
            var status = 200;
            try
            {
                var body = new StreamReader(http.InputStream, Encoding.UTF8).ReadToEnd();
                var route = http.HttpMethod + " " + http.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                Console.WriteLine($"FennedorDesktop: {route} {body}");
                switch (route)
                {
                    case "GET api/status":
                        result = new { State = _state };
                        break;
                    case "POST api/mail/encrypt":
                        result = await RunJobAsync(() => EncryptAsync((string)JObject.Parse(body)["Filename"]));
                        break;
                    case "POST api/mail/decrypt":
                        var request = JObject.Parse(body);
                        result = await RunJobAsync(() => DecryptAsync((string)request["Filename"], (string)request["Password"], (string)request["Subject"]));
                        break;
                    default:
                        status = 404;
                        result = new { Message = $"No route for {http.HttpMethod} {http.Url.AbsolutePath}" };
                        break;
                }
            }
            catch (Exception e)
            {
                for (; e is AggregateException && e.InnerException != null; e = e.InnerException) { }
                Console.Error.WriteLine("FennedorDesktop: " + e);
                status = e is JsonException ? 400 : 500;
                result = new { Message = e.Message };
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Mail jobs run one at a time, and only once signed in.</summary>
        private async Task<object> RunJobAsync(Func<Task<object>> job)
        {
            if (_state != "Ready")
                throw new InvalidOperationException($"The desktop application is not ready ({_state}).");
            await _jobs.WaitAsync();
            try { return await job(); }
            finally { _jobs.Release(); }
        }

        private string NewJobDirectory() => Directory.CreateDirectory(Path.Combine(OutputDirectory, Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Container for the sender and the recipients the service knows, envelope with all
        /// original recipients, detached signature over container and envelope.
        /// </summary>
        private async Task<object> EncryptAsync(string emlFilename)
        {
            var message = MimeMessage.Load(emlFilename);
            var envelope = new FennedorEnvelope { From = message.From.Mailboxes.First() };
            envelope.To.AddRange(message.To.Mailboxes);
            envelope.Cc.AddRange(message.Cc.Mailboxes);
            envelope.Bcc.AddRange(message.Bcc.Mailboxes);

            var recipients = new List<IFennedorRecipient>();
            foreach (var address in envelope.To.Concat(envelope.Cc).Concat(envelope.Bcc).Select(m => m.Address).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var key = await LookupAsync(c => c.LookupPublicKeyByUserIdAsync(address));
                if (key != null)
                    recipients.Add(new Recipient { Address = address, PublicKey = key });
            }

            var directory = NewJobDirectory();
            var containerFile = Path.Combine(directory, "message.securemail");
            var envelopeFile = Path.Combine(directory, "message.envelope");
            var signatureFile = Path.Combine(directory, "message.signature");

            await new FennedorEncoder().EncodeAsync(emlFilename, containerFile, _account, recipients);
            envelope.SaveToFile(envelopeFile);

            var signer = new PgpDetachedSigner();
            signer.SetSigningInformation(PgpUtils.GetSigningKey(_account.GetSecretKey()), _account.GetSecretKeyPassword());
            using (var signed = new MemoryStream())
            {
                foreach (var file in new[] { containerFile, envelopeFile })
                    using (var stream = File.OpenRead(file))
                        stream.CopyTo(signed);
                signed.Position = 0;
                signer.Sign(signed, File.Create(signatureFile));
            }

            var senderKeyId = PgpUtils.KeyIdToString(_account.GetSecretKey().GetPublicKey().KeyId);
            return new
            {
                EncryptedMessageFilename = containerFile,
                EnvelopeFilename = envelopeFile,
                SignatureFilename = signatureFile,
                RecipientAddress = $"{senderKeyId}@{_serviceDomain}"
            };
        }

        private async Task<object> DecryptAsync(string containerFilename, string password, string subject)
        {
            Console.WriteLine($"FennedorDesktop: decrypt '{subject}'");
            var outputFile = Path.Combine(NewJobDirectory(), "message.eml");
            await new FennedorDecoder(new KeyProvider(this, password)).DecodeAsync(containerFilename, outputFile);
            return new { Filename = outputFile };
        }
    }
}

// Stands in for the secure-mail service: an in-memory HTTP service on a loopback URL that serves every route the
// request classes of the Fennedor library declare, plus /auth/credentials with a session cookie.
// Registration: the verifier a user gives back is the token and the PIN of the registration joined by ':'.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Fennedor.Client;
using Fennedor.Common;
using MimeKit;
using Newtonsoft.Json;
using Org.BouncyCastle.Bcpg.OpenPgp;
using ServiceStack;
using Solterix.Pgp;

namespace FennedorServer
{
    public class FennedorService
    {
        private class Account
        {
            public string Address, PasswordHash, OrganizationId, SecondFactorCode;
            public Keys Keys;
            public HashSet<string> TrustedDevices = new HashSet<string>();
        }

        private class Session
        {
            public string Id, Secret, Address;
            public bool TwoFactorRequired, TwoFactorAuthenticated;
        }

        private class Org
        {
            public string Id, Admin;
            public CreateOrganizationRequest Data;
            public PgpPublicKeyRing MasterKey;
        }

        private class HttpError : Exception
        {
            public readonly int Status;
            public readonly string Code;
            public HttpError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        private const string SessionCookie = "ss-id";
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, RegisterAddressResponse> _registrations = new Dictionary<string, RegisterAddressResponse>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Org> _orgs = new Dictionary<string, Org>();
        private readonly List<MailboxItem> _inbox = new List<MailboxItem>(), _outbox = new List<MailboxItem>();
        private readonly Dictionary<string, byte[]> _mails = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> _versions;
        private readonly List<(string Verb, string[] Segments, Type Type)> _routes;
        private HttpListener _listener;

        /// <param name="versions">"channel/productCode" to "version" or "version,installerSource".</param>
        public FennedorService(IDictionary<string, string> versions = null)
        {
            _versions = new Dictionary<string, string>(versions ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            _routes = typeof(ReddcryptClient).Assembly.GetTypes().Append(typeof(Authenticate))
                .SelectMany(t => t.GetCustomAttributes<RouteAttribute>(false).Select(r => (VerbOf(t), r.Path.Trim('/').Split('/'), t)))
                .ToList();
        }

        public string Url { get; private set; }

        public void Start(string url)
        {
            Url = url.TrimEnd('/');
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
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Stop() => _listener?.Close();

        /// <summary>From now on the account signs in only with this code (or from a device it trusts).</summary>
        public void RequireSecondFactor(string address, string code)
        {
            lock (_lock) _accounts[address].SecondFactorCode = code;
        }

        /// <summary>Ends the account's sessions, as when they expire.</summary>
        public void DropSessions(string address)
        {
            lock (_lock)
                foreach (var session in _sessions.Values.Where(x => Is(x.Address, address)).ToList())
                    _sessions.Remove(session.Id);
        }

        private static string VerbOf(Type t) =>
            typeof(IGet).IsAssignableFrom(t) ? "GET" : typeof(IPut).IsAssignableFrom(t) ? "PUT" : typeof(IDelete).IsAssignableFrom(t) ? "DELETE" : "POST";

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            object result;
            int status = 200;
            try
            {
                var request = Bind(context.Request, out var file);
                lock (_lock) result = Handle(context, request, file);
            }
            catch (Exception e)
            {
                var error = e as HttpError ?? new HttpError(500, e.GetType().Name, e.Message);
                status = error.Status;
                result = new { ResponseStatus = new ResponseStatus { ErrorCode = error.Code, Message = error.Message } };
            }
            var body = result as byte[] ?? Encoding.UTF8.GetBytes(result == null ? "" : JsonConvert.SerializeObject(result));
            response.StatusCode = status;
            response.ContentType = result is byte[] ? "application/octet-stream" : "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>Finds the route of the verb and path and builds its request from body, form, path slots and query.</summary>
        private object Bind(HttpListenerRequest http, out byte[] file)
        {
            file = null;
            var segments = http.RawUrl.Split('?')[0].Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var route = _routes.FirstOrDefault(r => r.Verb == http.HttpMethod && r.Segments.Length == segments.Length
                && r.Segments.Zip(segments, (t, s) => t.StartsWith("{") || string.Equals(t, s, StringComparison.OrdinalIgnoreCase)).All(m => m));
            if (route.Type == null)
                throw new HttpError(404, "NotFound", $"No route for {http.HttpMethod} {http.RawUrl}");

            object request = null;
            var values = new List<KeyValuePair<string, string>>();
            var contentType = http.ContentType ?? "";
            if (contentType.StartsWith("application/json"))
            {
                using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
                    request = JsonConvert.DeserializeObject(reader.ReadToEnd(), route.Type);
            }
            else if (contentType.StartsWith("multipart/form-data"))
            {
                var multipart = (Multipart)MimeEntity.Load(ContentType.Parse(contentType), http.InputStream);
                foreach (var part in multipart.OfType<MimePart>())
                {
                    var data = new MemoryStream();
                    part.Content.DecodeTo(data);
                    if (part.FileName != null)
                        file = data.ToArray();
                    else
                        values.Add(new KeyValuePair<string, string>(part.ContentDisposition?.Parameters["name"], Encoding.UTF8.GetString(data.ToArray())));
                }
            }
            request = request ?? Activator.CreateInstance(route.Type);
            values.AddRange(route.Segments.Zip(segments, (t, s) => new KeyValuePair<string, string>(t.Trim('{', '}'), s)).Where((v, i) => route.Segments[i].StartsWith("{")));
            values.AddRange(http.QueryString.AllKeys.Where(k => k != null).Select(k => new KeyValuePair<string, string>(k, http.QueryString[k])));
            foreach (var value in values)
            {
                var property = route.Type.GetProperty(value.Key ?? "", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                var type = property == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property?.SetValue(request, type == typeof(string) ? value.Value : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value.Value));
            }
            return request;
        }

        private object Handle(HttpListenerContext context, object request, byte[] file)
        {
            _sessions.TryGetValue(context.Request.Cookies[SessionCookie]?.Value ?? "", out var session);
            switch (request)
            {
                case Authenticate a: return Authenticate(context, a);
                case RegisterAddressRequest r: return Register(r);
                case ValidateRegistrationVerifierRequest v: return new ValidateRegistrationVerifierResponse { Address = FindRegistration(v.RegistrationVerifier) };
                case CreateAccountRequest c: return CreateAccount(c);
                case UpdateCheckRequest u: return UpdateCheck(u);
                case GetSessionStatusRequest _: return SessionStatus(session ?? throw Unauthorized());
                case TwoFactorAuthenticationRequest t: return SecondFactor(session ?? throw Unauthorized(), t.AuthCode, t.DeviceId, t.IsTrustedDevice);
            }

            if (session == null || (session.TwoFactorRequired && !session.TwoFactorAuthenticated))
                throw Unauthorized();
            var account = _accounts[session.Address];
            switch (request)
            {
                case GetKeysRequest _: return new GetKeysResponse { Keys = account.Keys };
                case UpdateUserKeyRequest u:
                    account.Keys = WithKeyInfo(new Keys { PgpSecretKey = u.PgpSecretKey, PgpPublicKey = u.PgpPublicKey, PasswordKey = u.PasswordKey });
                    return null;
                case GetPublicKeyByIdRequest k:
                    return new GetPublicKeyResponse { Key = _accounts.Values.FirstOrDefault(x => x.Keys.KeyIds.Contains(k.KeyId ?? "", StringComparer.OrdinalIgnoreCase))?.Keys.PgpPublicKey ?? "" };
                case GetPublicKeyByAddressRequest k:
                    return new GetPublicKeyResponse { Key = _accounts.TryGetValue(k.Address ?? "", out var owner) ? owner.Keys.PgpPublicKey : "" };
                case SendMailRequest s: return SendMail(account, s, file);
                case GetInboxRequest p: return PagingHelper<MailboxItem>.GetPagingResponse(_inbox.Where(m => Is(m.Owner, account.Address)).ToList(), p);
                case GetOutboxRequest p: return PagingHelper<MailboxItem>.GetPagingResponse(_outbox.Where(m => Is(m.Owner, account.Address)).ToList(), p);
                case GetMailRequest g:
                    return _inbox.Concat(_outbox).Any(m => m.Id == g.Id && Is(m.Owner, account.Address)) ? _mails[g.Id] : throw NotFound("MailNotFound", $"No mail {g.Id}");
                case DeleteMailRequest d:
                    if (_inbox.RemoveAll(m => m.Id == d.Id && Is(m.Owner, account.Address)) + _outbox.RemoveAll(m => m.Id == d.Id && Is(m.Owner, account.Address)) == 0)
                        throw NotFound("MailNotFound", $"No mail {d.Id}");
                    if (!_inbox.Concat(_outbox).Any(m => m.Id == d.Id))
                        _mails.Remove(d.Id);
                    return null;
                case CreateOrganizationRequest o: return CreateOrganization(account, o);
                case InviteUserToOrganizationRequest i: return Invite(account, i);
                case GetCurrentMasterPublicKeyRequest m:
                    var org = MemberOrganization(account, m.OrganizationId);
                    return new GetCurrentMasterPublicKeyResponse { Fingerprint = PgpUtils.FingerprintToString(org.MasterKey.GetPublicKey().GetFingerprint()), Key = PgpUtils.SavePublicKeyToString(org.MasterKey) };
            }
            throw new HttpError(501, "NotImplemented", request.GetType().Name);
        }

        private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        private static HttpError Unauthorized(string code = "Unauthorized", string message = "Not authenticated") => new HttpError(401, code, message);
        private static HttpError NotFound(string code, string message) => new HttpError(404, code, message);
        private static string Random(int count)
        {
            var bytes = new byte[count];
            RandomNumberGenerator.Create().GetBytes(bytes);
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Checks the password hash; a second factor is asked for unless the device is trusted.</summary>
        private AuthenticateResponse Authenticate(HttpListenerContext context, Authenticate a)
        {
            if (!Is(a.provider, "credentials"))
                throw NotFound("NotFound", $"No auth provider {a.provider}");
            if (!_accounts.TryGetValue(a.UserName ?? "", out var account) || account.PasswordHash != a.Password)
                throw Unauthorized("Unauthorized", "Invalid UserName or Password");
            var meta = a.Meta ?? new Dictionary<string, string>();
            meta.TryGetValue("DeviceId", out var deviceId);
            var session = new Session { Id = Random(24), Secret = Random(24), Address = account.Address };
            _sessions[session.Id] = session;
            context.Response.AppendHeader("Set-Cookie", $"{SessionCookie}={session.Id}; Path=/; HttpOnly");
            if (account.SecondFactorCode != null && !(deviceId != null && account.TrustedDevices.Contains(deviceId)))
            {
                session.TwoFactorRequired = true;
                if (!meta.TryGetValue("AuthCode", out var code))
                    throw Unauthorized("TwoFactorAuthenticationRequired", "Two-factor authentication required");
                meta.TryGetValue("IsTrustedDevice", out var trusted);
                SecondFactor(session, code, deviceId, trusted == "true");
            }
            return new AuthenticateResponse { UserId = account.Address, UserName = account.Address, SessionId = session.Id };
        }

        private object SecondFactor(Session session, string code, string deviceId, bool trusted)
        {
            var account = _accounts[session.Address];
            if (code != account.SecondFactorCode)
                throw Unauthorized("InvalidAuthCode", "Invalid authentication code");
            session.TwoFactorAuthenticated = true;
            if (trusted && !string.IsNullOrEmpty(deviceId))
                account.TrustedDevices.Add(deviceId);
            return null;
        }

        private GetSessionStatusResponse SessionStatus(Session session)
        {
            var account = _accounts[session.Address];
            var roles = new List<string> { "User" };
            if (account.OrganizationId != null && _orgs[account.OrganizationId].Admin == account.Address)
                roles.Add("OrganizationAdmin");
            return new GetSessionStatusResponse
            {
                Authenticated = true,
                TwoFactorAuthRequired = session.TwoFactorRequired,
                TwoFactorAuthenticated = session.TwoFactorAuthenticated,
                Address = account.Address,
                SessionSecret = session.Secret,
                OrganizationId = account.OrganizationId,
                Roles = roles
            };
        }

        private RegisterAddressResponse Register(RegisterAddressRequest r)
        {
            if (string.IsNullOrWhiteSpace(r.Address) || _accounts.ContainsKey(r.Address))
                throw new HttpError(409, "AddressNotAvailable", $"The address {r.Address} cannot be registered");
            var bytes = new byte[4];
            RandomNumberGenerator.Create().GetBytes(bytes);
            var registration = new RegisterAddressResponse { RegistrationPin = (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6"), RegistrationToken = Random(16) };
            _registrations[r.Address] = registration;
            return registration;
        }

        private string FindRegistration(string verifier) =>
            _registrations.FirstOrDefault(r => $"{r.Value.RegistrationToken}:{r.Value.RegistrationPin}" == verifier).Key
            ?? throw new HttpError(400, "InvalidRegistrationVerifier", "The registration verifier is not valid");

        private object CreateAccount(CreateAccountRequest c)
        {
            if (!Is(FindRegistration(c.RegistrationVerifier), c.Address))
                throw new HttpError(400, "InvalidRegistrationVerifier", "The verifier belongs to another address");
            if (string.IsNullOrEmpty(c.PasswordHash) || c.Keys?.PgpPublicKey == null || c.Keys.PgpSecretKey == null)
                throw new HttpError(400, "InvalidRequest", "Password hash and keys are required");
            _registrations.Remove(c.Address);
            _accounts[c.Address] = new Account { Address = c.Address, PasswordHash = c.PasswordHash, Keys = WithKeyInfo(c.Keys) };
            return null;
        }

        /// <summary>User id, fingerprint and key ids read from the public key ring.</summary>
        private static Keys WithKeyInfo(Keys keys)
        {
            var ring = PgpUtils.LoadPublicKeyFromString(keys.PgpPublicKey);
            var master = ring.GetPublicKey();
            keys.UserId = PgpUtils.GetFirstUserId(master);
            keys.Fingerprint = PgpUtils.FingerprintToString(master.GetFingerprint());
            keys.KeyIds = ring.GetPublicKeys().Select(k => PgpUtils.KeyIdToString(k.KeyId)).ToList();
            return keys;
        }

        private SendMailResponse SendMail(Account sender, SendMailRequest s, byte[] file)
        {
            var meta = JsonConvert.DeserializeObject<MailMetaData>(s.MetaData ?? "");
            if (file == null || meta?.Recipients == null || meta.Recipients.Count == 0)
                throw new HttpError(400, "InvalidRequest", "A mail needs recipients and a file");
            var id = Guid.NewGuid().ToString("N");
            _mails[id] = file;
            MailboxItem Item(string owner) => new MailboxItem
            {
                Id = id, Owner = owner, Sender = sender.Address, Recipients = meta.Recipients, Subject = meta.Subject,
                Size = file.Length, CreatedAt = DateTime.UtcNow, LastTimeProcessed = DateTime.UtcNow
            };
            _inbox.AddRange(meta.Recipients.Distinct(StringComparer.OrdinalIgnoreCase).Select(Item));
            _outbox.Add(Item(sender.Address));
            return new SendMailResponse { MessageId = id };
        }

        private object CreateOrganization(Account account, CreateOrganizationRequest o)
        {
            if (account.OrganizationId != null)
                throw new HttpError(409, "AlreadyMember", "The account is already member of an organization");
            var generator = new PgpKeyGenerator();
            generator.GenerateKeyRingWithRsaKeys($"{o.Name} master key", Random(24));
            var org = new Org { Id = Guid.NewGuid().ToString("N"), Admin = account.Address, Data = o, MasterKey = generator.PublicKeyRing };
            _orgs[org.Id] = org;
            account.OrganizationId = org.Id;
            return null;
        }

        private object Invite(Account account, InviteUserToOrganizationRequest i)
        {
            var org = MemberOrganization(account, i.Id);
            if (!Is(org.Admin, account.Address))
                throw new HttpError(403, "Forbidden", "Only the organization's administrator invites users");
            if (!_accounts.TryGetValue(i.UserAddress ?? "", out var user))
                throw NotFound("AccountNotFound", $"No account {i.UserAddress}");
            if (user.OrganizationId != null && user.OrganizationId != org.Id)
                throw new HttpError(409, "AlreadyMember", $"{i.UserAddress} is member of another organization");
            user.OrganizationId = org.Id;
            return null;
        }

        private Org MemberOrganization(Account account, string id)
        {
            if (!_orgs.TryGetValue(id ?? "", out var org))
                throw NotFound("OrganizationNotFound", $"No organization {id}");
            if (account.OrganizationId != org.Id)
                throw new HttpError(403, "Forbidden", "Not a member of the organization");
            return org;
        }

        private UpdateCheckResponse UpdateCheck(UpdateCheckRequest u)
        {
            _versions.TryGetValue($"{u.UpdateChannel}/{u.ProductCode}", out var latest);
            var parts = (latest ?? "").Split(new[] { ',' }, 2);
            var available = latest != null && Version.TryParse(u.ProductVersion, out var asked) && Version.Parse(parts[0]) > asked;
            return new UpdateCheckResponse
            {
                UpdateAvailable = available,
                ProductCode = u.ProductCode,
                ProdcutVersion = latest == null ? u.ProductVersion : parts[0],
                InstallerSource = available && parts.Length > 1 ? parts[1] : null
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fennedor.Client;
using Fennedor.Common;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;
using ServiceStack;
using Solterix.Pgp;
using Xunit;

namespace Security.Tests.Fennedor
{
    /// <summary>Each job of ReddcryptClient against the service stand-in.</summary>
    public class ClientTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public ClientTests(ServiceFixture service) { _service = service; }

        private static string Send(ReddcryptClient from, string to, string subject, byte[] body) =>
            from.SendMail(new List<string> { to }, subject, new MemoryStream(body)).MessageId;

        [Fact]
        public void Account_is_created_through_the_registration_calls()
        {
            var client = new ReddcryptClient(_service.Url, "carol@example.org");
            var registration = client.RegisterAccount("carol@example.org");
            Assert.Equal("carol@example.org", client.ValidateRegistrationVerifier(ServiceFixture.Verifier(registration)).Address);

            client.CreateAccount("carol@example.org", ServiceFixture.Password, ServiceFixture.Verifier(registration));
            client.Authenticate("carol@example.org", ServiceFixture.Password);

            var keys = client.GetKeys();
            Assert.Equal("carol@example.org", keys.UserId);
            Assert.Equal(2, keys.KeyIds.Count);
            Assert.NotNull(PgpUtils.GetSigningKey(PgpUtils.LoadSecretKeyFromString(keys.PgpSecretKey)).ExtractPrivateKeyUtf8(ServiceFixture.Password.ToCharArray()));
        }

        [Fact]
        public void Authenticate_signs_in_with_the_password_hash()
        {
            var address = _service.Alice.Username;
            var client = new ReddcryptClient(_service.Url, address);
            AuthenticatedEventArgs authenticated = null;
            client.Authenticated += (s, e) => authenticated = e;

            client.Authenticate(address, ServiceFixture.Password);

            Assert.True(client.IsAuthenticated);
            Assert.Equal(FennedorKeyManagement.GetPasswordHash(address, ServiceFixture.Password), authenticated.PasswordHash);
            Assert.Equal(address, client.GetSessionStatus().Address);
        }

        [Fact]
        public void Two_factor_code_comes_from_the_handler_and_a_trusted_device_skips_it()
        {
            _service.NewAccount("dave", signIn: false);
            _service.Service.RequireSecondFactor("dave@example.org", "246810");
            var codes = new Queue<string>(new[] { "111111", "246810" });
            var asked = 0;
            var client = new ReddcryptClient(_service.Url, "dave@example.org", "device-1");
            client.TwoFactorAuthenticationNeeded += (s, e) => { asked++; e.AuthCode = codes.Dequeue(); e.SetAsTrustedDevice = true; };

            client.Authenticate("dave@example.org", ServiceFixture.Password);

            Assert.Equal(2, asked);
            Assert.True(client.IsAuthenticated);
            Assert.True(client.GetSessionStatus().TwoFactorAuthenticated);
            var sameDevice = new ReddcryptClient(_service.Url, "dave@example.org", "device-1");
            sameDevice.Authenticate("dave@example.org", ServiceFixture.Password);
            Assert.True(sameDevice.IsAuthenticated);
        }

        [Fact]
        public void Dropped_session_is_restored_with_the_last_credentials()
        {
            _service.NewAccount("gina", signIn: false);
            var client = new ReddcryptClient(_service.Url);
            client.Authenticate("gina@example.org", ServiceFixture.Password);
            Assert.Equal("gina@example.org", client.Username);
            var secret = client.GetSessionStatus().SessionSecret;

            _service.Service.DropSessions("gina@example.org");

            Assert.NotNull(client.GetInbox());
            Assert.True(client.IsAuthenticated);
            Assert.NotEqual(secret, client.GetSessionStatus().SessionSecret);
        }

        [Fact]
        public void Keys_are_read_and_updated()
        {
            var client = _service.NewAccount("hank");
            var keys = client.GetKeys();
            var other = Security.Tests.Pgp.TestKeys.Generate("hank@example.org", "other");
            keys.PgpSecretKey = PgpUtils.SaveSecretKeyToString(other.Secret);
            keys.PgpPublicKey = PgpUtils.SavePublicKeyToString(other.Public);

            client.UpdateUserKey(keys);

            var stored = PgpUtils.LoadSecretKeyFromString(client.GetKeys().PgpSecretKey);
            Assert.NotNull(PgpUtils.GetSigningKey(stored).ExtractPrivateKey("other".ToCharArray()));
        }

        [Fact]
        public void Organization_master_key_reprotects_the_keys_of_its_members()
        {
            var admin = _service.NewAccount("erin");
            var member = _service.NewAccount("frank");
            admin.CreateOrganization(new Organization { Name = "Erin Ltd", City = "Bern" });
            var organizationId = admin.GetSessionStatus().OrganizationId;
            admin.InviteUserToOrganization(organizationId, "frank@example.org");
            var master = admin.GetCurrentMasterPublicKey(organizationId);

            Assert.Contains("OrganizationAdmin", admin.GetSessionStatus().Roles);
            Assert.Equal(organizationId, member.GetSessionStatus().OrganizationId);
            foreach (var (client, address) in new[] { (admin, "erin@example.org"), (member, "frank@example.org") })
            {
                client.GetKeys();
                var stored = client.GetKeys();
                Assert.Equal(master.Fingerprint, stored.PasswordKey.MasterKeyFingerprint);
                var passwordKey = FennedorKeyManagement.GetPasswordKey(address, ServiceFixture.Password);
                Assert.NotNull(PgpUtils.GetSigningKey(PgpUtils.LoadSecretKeyFromString(stored.PgpSecretKey)).ExtractPrivateKey(passwordKey.ToCharArray()));
            }

            var previous = JsonHttpClient.GlobalHttpMessageHandlerFactory;
            JsonHttpClient.GlobalHttpMessageHandlerFactory = () => new MasterKeyUnreachable();
            var unreachable = new ReddcryptClient(_service.Url) { RetryCount = 0 };
            try { unreachable.Authenticate("frank@example.org", ServiceFixture.Password); }
            finally { JsonHttpClient.GlobalHttpMessageHandlerFactory = previous; }
            Assert.Throws<HttpRequestException>(() => unreachable.GetKeys());
            Assert.Equal(FennedorConnectionStatus.ConnectionError, unreachable.ConnectionStatus);
            Assert.Equal(master.Fingerprint, member.JsonServiceClient.Send(new GetKeysRequest()).Keys.PasswordKey.MasterKeyFingerprint);
        }

        /// <summary>The network fails for the organization's master key, and only for it.</summary>
        private class MasterKeyUnreachable : DelegatingHandler
        {
            public MasterKeyUnreachable() : base(new HttpClientHandler { CookieContainer = new CookieContainer() }) { }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
                request.RequestUri.AbsolutePath.EndsWith("/master-current-public") ? throw new HttpRequestException("Network is unreachable") : base.SendAsync(request, cancellationToken);
        }

        [Fact]
        public void Keys_of_a_user_outside_any_organization_go_back_to_the_password()
        {
            var client = _service.NewAccount("ivan");
            var keys = client.GetKeys();
            var passwordKey = FennedorKeyManagement.GetPasswordKey("ivan@example.org", ServiceFixture.Password);
            var ring = PgpUtils.LoadSecretKeyFromString(keys.PgpSecretKey);
            foreach (PgpSecretKey key in ring.GetSecretKeys())
                ring = PgpSecretKeyRing.InsertSecretKey(ring, PgpSecretKey.CopyWithNewPasswordUtf8(key, ServiceFixture.Password.ToCharArray(), passwordKey.ToCharArray(), SymmetricKeyAlgorithmTag.Aes256, new SecureRandom()));
            keys.PgpSecretKey = PgpUtils.SaveSecretKeyToString(ring);
            keys.PasswordKey = new PasswordKey { EncryptedPasswordKey = "of a former organization", MasterKeyFingerprint = "former" };
            client.UpdateUserKey(keys);

            client.GetKeys();

            var stored = client.JsonServiceClient.Send(new GetKeysRequest()).Keys;
            Assert.Null(stored.PasswordKey);
            Assert.NotNull(PgpUtils.GetSigningKey(PgpUtils.LoadSecretKeyFromString(stored.PgpSecretKey)).ExtractPrivateKeyUtf8(ServiceFixture.Password.ToCharArray()));
        }

        [Fact]
        public void Public_keys_are_found_by_key_id_and_by_address()
        {
            var aliceKeys = _service.Alice.GetKeys();

            Assert.Equal(aliceKeys.PgpPublicKey, _service.Bob.LookupPublicKeyByUserId(_service.Alice.Username));
            Assert.Equal(aliceKeys.PgpPublicKey, _service.Bob.LookupPublicKeyByKeyId(aliceKeys.KeyIds[1]));
        }

        [Fact]
        public void Sent_mail_is_in_the_recipients_inbox_paged_and_the_senders_outbox()
        {
            var body = Encoding.UTF8.GetBytes("sealed content");
            Send(_service.Alice, _service.Bob.Username, "first", body);
            var id = Send(_service.Alice, _service.Bob.Username, "second", body);

            var page = _service.Bob.JsonServiceClient.Send(new GetInboxRequest { Page = 1, RowsPerPage = 1, SortBy = "Subject", Descending = true, Filter = "s" });

            Assert.Equal("second", Assert.Single(page.Rows).Subject);
            var byIndex = _service.Bob.JsonServiceClient.Send(new GetInboxRequest { Index = 1, RowsPerPage = 1, SortBy = "Subject", Descending = true, Filter = "s" });
            var second = _service.Bob.JsonServiceClient.Send(new GetInboxRequest { Page = 2, RowsPerPage = 1, SortBy = "Subject", Descending = true, Filter = "s" });
            Assert.Equal(Assert.Single(second.Rows).Id, Assert.Single(byIndex.Rows).Id);
            Assert.True(page.TotalRows >= 2);
            Assert.Contains(_service.Bob.GetInbox(), m => m.Id == id && m.Sender == _service.Alice.Username && m.Size == body.Length);
            Assert.Contains(_service.Alice.GetOutbox(), m => m.Id == id && m.Recipients.Contains(_service.Bob.Username));
        }

        [Fact]
        public void Mail_is_read_and_deleted_by_its_owner()
        {
            var body = Encoding.UTF8.GetBytes("to be deleted");
            var id = Send(_service.Alice, _service.Bob.Username, "delete me", body);

            Assert.Equal(body, _service.Bob.GetMail(id));
            _service.Bob.DeleteMail(id);

            Assert.DoesNotContain(_service.Bob.GetInbox(), m => m.Id == id);
            Assert.Equal(404, Assert.Throws<WebServiceException>(() => _service.Bob.GetMail(id)).StatusCode);
            Assert.Equal(body, _service.Alice.GetMail(id));
        }

        [Fact]
        public void Session_status_describes_the_signed_in_session()
        {
            var status = _service.Alice.GetSessionStatus();

            Assert.True(status.Authenticated);
            Assert.False(status.TwoFactorAuthRequired);
            Assert.Equal(_service.Alice.Username, status.Address);
            Assert.False(string.IsNullOrEmpty(status.SessionSecret));
        }

        [Fact]
        public void Update_check_compares_with_the_channels_version()
        {
            var older = _service.Alice.UpdateCheck("stable", ServiceFixture.Product, "2.0.5");
            var same = _service.Alice.UpdateCheck("stable", ServiceFixture.Product, "2.1.0");

            Assert.True(older.UpdateAvailable);
            Assert.Equal("2.1.0", older.ProdcutVersion);
            Assert.Equal(_service.Url + "installer", older.InstallerSource);
            Assert.False(same.UpdateAvailable);
        }

        [Fact]
        public void Errors_set_the_message_and_connection_status()
        {
            var wrong = new ReddcryptClient(_service.Url);
            var loggedOut = false;
            wrong.LoggedOut += (s, e) => loggedOut = true;
            var denied = Assert.Throws<WebServiceException>(() => wrong.Authenticate(_service.Alice.Username, "wrong password"));
            Assert.Equal(401, denied.StatusCode);
            Assert.Equal(FennedorConnectionStatus.NotAuthenticated, wrong.ConnectionStatus);
            Assert.Equal("Invalid UserName or Password", wrong.LastErrorMessage);
            Assert.True(loggedOut);

            var unknown = Assert.Throws<WebServiceException>(() => _service.Bob.GetMail("unknown"));
            Assert.Equal(404, unknown.StatusCode);
            Assert.Equal("MailNotFound", unknown.ErrorCode);
            Assert.Equal(FennedorConnectionStatus.Authenticated, _service.Bob.ConnectionStatus);
            Assert.Equal(unknown.Message, _service.Bob.LastErrorMessage);

            var noSession = new ReddcryptClient(_service.Url);
            Assert.Equal(401, Assert.Throws<WebServiceException>(() => noSession.GetInbox()).StatusCode);
            Assert.Equal(FennedorConnectionStatus.NotAuthenticated, noSession.ConnectionStatus);

            var closed = new ReddcryptClient($"http://127.0.0.1:{ServiceFixture.FreePort()}/") { RetryCount = 0 };
            Assert.ThrowsAny<Exception>(() => closed.GetSessionStatus());
            Assert.Equal(FennedorConnectionStatus.ConnectionError, closed.ConnectionStatus);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using CybeFen;
using CybeFen.Utils;
using FennedorDesktop;
using Security.Tests.Fennedor;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Security.Tests.Addin
{
    /// <summary>The service stand-in and a desktop application stand-in for Alice and for Bob.</summary>
    public sealed class DesktopFixture : IDisposable
    {
        public const string Domain = "securemail.test";
        public readonly ServiceFixture Service = new ServiceFixture();
        public readonly FennedorDesktopService AliceDesktop = new FennedorDesktopService(), BobDesktop = new FennedorDesktopService();
        public readonly string AliceUrl = $"http://127.0.0.1:{ServiceFixture.FreePort()}/", BobUrl = $"http://127.0.0.1:{ServiceFixture.FreePort()}/";
        public readonly string Spool = Path.Combine(Path.GetTempPath(), "spool-" + Guid.NewGuid().ToString("N"));

        public DesktopFixture()
        {
            AliceDesktop.Start(AliceUrl, Service.Url, "alice@example.org", ServiceFixture.Password, Domain);
            BobDesktop.Start(BobUrl, Service.Url, "bob@example.org", ServiceFixture.Password, Domain);
        }

        public AddinHarness Profile(string name, string desktopUrl, Action<Settings> configure = null, string spool = null) =>
            new AddinHarness(address: name + "@example.org", spool: spool ?? Spool, configure: s =>
            {
                s.ServiceUrl = Service.Url;
                s.ServiceDomain = Domain;
                s.DesktopApiUrl = desktopUrl;
                configure?.Invoke(s);
            });

        public void Dispose()
        {
            AliceDesktop.Stop();
            BobDesktop.Stop();
            Service.Dispose();
        }
    }

    [Collection("Addin")]
    public partial class DesktopTests : IClassFixture<DesktopFixture>
    {
        private readonly DesktopFixture _fixture;

        public DesktopTests(DesktopFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>Alice writes a mail to Bob with an attachment, marks it with the toggle and sends it.</summary>
        private static Outlook.MailItem SendMarked(AddinHarness alice, string subject)
        {
            var attachment = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "plan.txt");
            File.WriteAllText(attachment, "the plan");
            var mail = alice.NewMail(subject);
            mail.Body = "Attack at dawn";
            mail.Attachments.Add(attachment);
            var inspector = mail.Display();
            alice.Module.Click("Encrypt", inspector);
            mail.Send();
            return mail;
        }

        /// <summary>The files in the temp folder's top level, where the add-in writes its own; a moment is given to its lazy deletes.</summary>
        private static string[] TempFiles()
        {
            AddinHarness.Pump(300);
            return Directory.GetFiles(Path.GetTempPath());
        }

        private static string[] AttachmentNames(Outlook.MailItem mail) =>
            Enumerable.Range(1, mail.Attachments.Count).Select(i => mail.Attachments[i].FileName).ToArray();

        [Fact]
        public void Marked_mail_is_sent_as_the_transport_mail()
        {
            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl))
            {
                var before = TempFiles();
                var mail = SendMarked(alice, "Transport");

                Assert.Empty(TempFiles().Except(before));
                Assert.True(mail.Sent);
                Assert.Equal(new[] { "fennedor.envelope", "fennedor.securemail", "fennedor.signature" }, AttachmentNames(mail).OrderBy(n => n).ToArray());
                Assert.Equal(1, mail.Recipients.Count);
                Assert.EndsWith("@" + DesktopFixture.Domain, mail.Recipients[1].Address);
                Assert.Contains("bob@example.org", mail.HTMLBody);
                Assert.Equal("1.0", mail.GetHeader("X-FENNEDOR"));
                Assert.True(mail.HasFennedorCategory());
                Assert.False(mail.HasShouldEncryptFlag());
            }

            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl, s => s.SendDirect = true))
            {
                var mail = SendMarked(alice, "Direct");
                Assert.Equal("bob@example.org", mail.Recipients[1].Address);
                Assert.Contains("fennedor.securemail", AttachmentNames(mail));
            }
        }

        [Fact]
        public void Unmarked_mail_is_sent_unchanged_when_asking_is_off()
        {
            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl))
            {
                var mail = alice.NewMail("Plain");
                mail.Body = "Hello";
                mail.Display();
                mail.Send();

                Assert.True(mail.Sent);
                Assert.Equal("bob@example.org", mail.Recipients[1].Address);
                Assert.Equal(0, mail.Attachments.Count);
                Assert.False(mail.HasFennedorCategory());
            }
        }

        [Fact]
        public void Transport_mail_decrypts_from_the_reader_window_the_explorer_menu_and_the_context_menu()
        {
            string transportAddress;
            var spool = Path.Combine(Path.GetTempPath(), "spool-" + Guid.NewGuid().ToString("N"));
            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl, spool: spool))
            {
                transportAddress = SendMarked(alice, "Secret plan").Recipients[1].Address;
            }

            var spooled = Directory.GetFiles(Path.Combine(spool, transportAddress.ToLowerInvariant()), "*.eml").Single();
            File.Copy(spooled, spooled + ".2.eml");
            File.Copy(spooled, spooled + ".3.eml");
            File.Copy(spooled, spooled + ".4.eml");

            using (var bob = _fixture.Profile("bob", _fixture.BobUrl, spool: spool))
            {
                var received = bob.App.Session.Receive(transportAddress);
                Assert.Equal(4, received.Count);
                Assert.All(received, m => Assert.True(m.IsSecureMail()));
                var inbox = bob.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                var explorer = inbox.GetExplorer();

                var inspector = received[0].Display();
                var before = TempFiles();
                bob.Module.Click(bob.Control("adxRibbonButtonSecureMailDecryption").Id, inspector);
                AssertDecrypted(bob, explorer, received[0]);
                Assert.Empty(TempFiles().Except(before));

                explorer.ClearSelection();
                explorer.AddToSelection(received[1]);
                bob.Module.Click(bob.Control("adxRibbonMenuButtonDecrypt").Id, explorer);
                AssertDecrypted(bob, explorer, received[1]);

                explorer.ClearSelection();
                explorer.AddToSelection(received[2]);
                bob.Module.Click(bob.Control("adxContextMenuButtonDecrypt").Id, explorer);
                AssertDecrypted(bob, explorer, received[2]);

                // The reader button was enabled by a secure mail; in a window of mail that is not
                // secure it refuses with its message.
                var plainInspector = ((Outlook.MailItem)explorer.Selection[1]).Display();
                received[3].Display();
                var shown = AddinHarness.Answer(() => bob.Module.Click(bob.Control("adxRibbonButtonSecureMailDecryption").Id, plainInspector), "buttonOK");
                Assert.Contains("not a FENNEDOR message", shown);
            }
        }

        private static void AssertDecrypted(AddinHarness bob, Outlook.Explorer explorer, Outlook.MailItem original)
        {
            AddinHarness.Pump();
            var inbox = bob.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
            var items = Enumerable.Range(1, inbox.Items.Count).Select(i => (Outlook.MailItem)inbox.Items[i]).ToList();
            Assert.DoesNotContain(original, items);
            var decrypted = items.Last(m => !m.IsSecureMail());
            Assert.Equal("Secret plan", decrypted.Subject);
            Assert.Contains("Attack at dawn", decrypted.Body);
            Assert.Contains("plan.txt", AttachmentNames(decrypted));
            Assert.True(decrypted.HasFennedorCategory());
            Assert.Same(decrypted, explorer.Selection[1]);
        }

        [Fact]
        public void Desktop_failures_cancel_the_send_and_are_shown()
        {
            // Not running and not startable: asked to start, then the error.
            using (var alice = _fixture.Profile("alice", $"http://127.0.0.1:{ServiceFixture.FreePort()}/"))
            {
                Outlook.MailItem mail = null;
                var shown = AddinHarness.Answer(() => mail = SendMarked(alice, "Not running"), "buttonYes", "buttonOK");
                Assert.False(mail.Sent);
                Assert.Contains("Error while encrypting", shown);
            }

            // Not installed: the install question instead of a crash.
            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl, s => s.DesktopApplicationPath = "/nonexistent/FennedorDesktop.exe"))
            {
                Outlook.MailItem mail = null;
                var shown = AddinHarness.Answer(() => mail = SendMarked(alice, "Not installed"), "buttonNo");
                Assert.False(mail.Sent);
                Assert.Contains("not installed", shown);
            }
        }
    }
}

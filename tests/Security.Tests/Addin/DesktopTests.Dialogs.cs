using System.IO;
using CybeFen;
using CybeFen.Utils;
using Newtonsoft.Json.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Security.Tests.Addin
{
    /// <summary>The add-in's dialogs, answered through their own controls.</summary>
    public partial class DesktopTests
    {
        [Fact]
        public void Settings_button_saves_on_OK_and_leaves_on_Cancel()
        {
            using (var addin = new AddinHarness())
            {
                var explorer = addin.Explorer;
                AddinHarness.Answer(() => addin.Module.Click("Settings", explorer), "checkBoxSendDirect", "buttonOK");
                Assert.True(Settings.Instance.SendDirect);
                Assert.True((bool)JObject.Parse(File.ReadAllText(Settings.Instance.FileName))["SendDirect"]);

                AddinHarness.Answer(() => addin.Module.Click("Settings", explorer), "checkBoxSendDirect", "buttonCancel");
                Assert.True(Settings.Instance.SendDirect);
            }
        }

        private Outlook.MailItem SendAsked(AddinHarness alice, string subject, params string[] answers)
        {
            var mail = alice.NewMail(subject);
            mail.Body = subject;
            mail.Display();
            AddinHarness.Answer(() => mail.Send(), answers);
            return mail;
        }

        [Fact]
        public void Question_before_send_and_confirmation_after_encryption()
        {
            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl, s => s.AskForEncryptionBeforeSend = true))
            {
                var yes = SendAsked(alice, "Asked yes", "buttonYes");
                Assert.True(yes.Sent && yes.IsSecureMail());

                var no = SendAsked(alice, "Asked no", "buttonNo");
                Assert.True(no.Sent && !no.IsSecureMail());

                var closed = SendAsked(alice, "Asked closed", "close");
                Assert.False(closed.Sent);

                var dontAsk = SendAsked(alice, "Asked once", "checkBoxDontAskAgain", "buttonNo");
                Assert.True(dontAsk.Sent);
                Assert.False(Settings.Instance.AskForEncryptionBeforeSend);
            }

            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl, s => s.AskForBeforeSend = true))
            {
                var mail = alice.NewMail("Confirm no");
                var inspector = mail.Display();
                alice.Module.Click("Encrypt", inspector);
                AddinHarness.Answer(() => mail.Send(), "buttonNo");
                Assert.False(mail.Sent);
            }
        }

        [Fact]
        public void Untracked_mail_is_reopened_and_encrypted_or_sent_unchanged()
        {
            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl))
            {
                var encrypted = alice.NewMail("Untracked yes");
                AddinHarness.Answer(() => encrypted.Send(), "buttonYes");
                Assert.False(encrypted.Sent);
                AddinHarness.Pump(3000);
                Assert.True(encrypted.Sent && encrypted.IsSecureMail());

                // The draft is gone before it is reopened: the user is told instead of nothing happening.
                var gone = alice.NewMail("Untracked gone");
                AddinHarness.Answer(() => gone.Send(), "buttonYes");
                gone.Delete();
                Assert.Contains("not sent", AddinHarness.Answer(() => AddinHarness.Pump(3000), "buttonOK"));

                var plain = alice.NewMail("Untracked no");
                AddinHarness.Answer(() => plain.Send(), "buttonNo");
                Assert.True(plain.Sent && !plain.IsSecureMail());
            }
        }
    }
}

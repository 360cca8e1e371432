using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CybeFen;
using CybeFen.Utils;
using Fennedor.Common;
using Security.Tests.Fennedor;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Security.Tests.Addin
{
    /// <summary>The older public flows: account setup, the encryption wizard, local decryption, two-factor sign-in.</summary>
    public partial class DesktopTests
    {
        private static FennedorAccount SetupAccount(string address, params string[] moreSteps)
        {
            AccountSetupWizard wizard = null;
            FennedorAccountManager.Instance.RemoveAccount(address);
            AddinHarness.Answer(() =>
            {
                using (wizard = new AccountSetupWizard())
                    wizard.ShowDialog();
            }, new[] { "textBoxAddress=" + address, "textBoxPassword=" + ServiceFixture.Password, "buttonOK" }.Concat(moreSteps).ToArray());
            return wizard.Account;
        }

        private static T Wait<T>(Task<T> task)
        {
            while (!task.IsCompleted)
            {
                Application.DoEvents();
            }
            return task.Result;
        }

        [Fact]
        public void Account_setup_saves_an_account_that_is_read_back_after_a_restart()
        {
            using (_fixture.Profile("bob", _fixture.BobUrl))
            {
                var account = SetupAccount("bob@example.org");
                Assert.NotNull(account);

                var file = typeof(FennedorAccountManager).GetField("_filename", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(FennedorAccountManager.Instance) as string;
                FennedorAccountManager.Instance.Initialize(file);
                var readBack = FennedorAccountManager.Instance.GetAccountByUsername("bob@example.org");
                Assert.Equal(ServiceFixture.Password, readBack.Password);
                Assert.Equal(account.KeyIds, readBack.KeyIds);
                Assert.NotEmpty(readBack.KeyIds);
            }
        }

        [Fact]
        public void Two_factor_sign_in_asks_again_after_a_wrong_code()
        {
            using (_fixture.Profile("carol", _fixture.BobUrl))
            {
                _fixture.Service.NewAccount("carol", signIn: false);
                _fixture.Service.Service.RequireSecondFactor("carol@example.org", "123456");
                var account = SetupAccount("carol@example.org", "edt2faCode=654321", "btnOK", "edt2faCode=123456", "btnOK");
                Assert.NotNull(account);
                Assert.NotEmpty(account.KeyIds);
            }
        }

        [Fact]
        public void Wizard_encrypts_for_keyed_and_keyless_recipients_and_the_result_decrypts_locally()
        {
            using (var alice = _fixture.Profile("alice", _fixture.AliceUrl))
            {
                var aliceAccount = SetupAccount("alice@example.org");
                var mail = alice.NewMail("Wizard");
                mail.Body = "Wizard body";
                mail.Recipients.Add("dave@example.org");
                mail.Save();

                var encrypted = false;
                EncryptForm wizard = null;
                System.EventHandler idle = (s, e) => wizard = wizard ?? Application.OpenForms.OfType<EncryptForm>().FirstOrDefault();
                Application.Idle += idle;
                AddinHarness.Answer(() => encrypted = EncryptForm.EncryptMailItem(aliceAccount, mail),
                    "wizardNextButton", "edtPassword={ENTER}", "edtPassword=shared secret", "wizardNextButton", "wizardFinishButton");
                Application.Idle -= idle;
                Assert.True(encrypted);
                var lookups = (System.ComponentModel.BindingList<ReddcryptRecipient>)typeof(EncryptForm).GetField("recipients", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wizard);
                Assert.Equal(KeyLookupStatus.Success, lookups.Single(r => r.Address == "bob@example.org").KeyLookupStatus);
                Assert.Equal(KeyLookupStatus.NoKeyFound, lookups.Single(r => r.Address == "dave@example.org").KeyLookupStatus);
                Assert.True(mail.IsSecureMail());
                Assert.EndsWith("@" + DesktopFixture.Domain, mail.Recipients[1].Address);

                // Bob decrypts with his key: the decrypted copy replaces the transport mail in its folder.
                FennedorAccountManager.Instance.RemoveAccount("alice@example.org");
                SetupAccount("bob@example.org");
                var drafts = alice.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDrafts);
                var copy = (Outlook.MailItem)mail.Copy();
                var before = TempFiles();
                var decrypted = Wait(DecryptForm.DecryptMailItem(mail, null));
                Assert.Empty(TempFiles().Except(before));
                Assert.Equal("Wizard", decrypted.Subject);
                Assert.Contains("Wizard body", decrypted.Body);
                Assert.True(decrypted.HasFennedorCategory());
                Assert.Same(drafts, decrypted.Parent);

                // Dave has no key: the container opens with the password.
                FennedorAccountManager.Instance.RemoveAccount("bob@example.org");
                _fixture.Service.NewAccount("erin", signIn: false);
                SetupAccount("erin@example.org");
                System.EventHandler<PassphraseNeededEventArgs> password = (s, e) => e.Passphrase = "shared secret";
                FennedorKeyProvider.Instance.PassphraseNeeded += password;
                try
                {
                    Assert.Equal("Wizard", Wait(DecryptForm.DecryptMailItem((Outlook.MailItem)copy.Copy(), null)).Subject);
                }
                finally
                {
                    FennedorKeyProvider.Instance.PassphraseNeeded -= password;
                }

                // A wrong password and a missing container end in the error and leave the mail.
                System.EventHandler<PassphraseNeededEventArgs> wrong = (s, e) => e.Passphrase = "wrong";
                FennedorKeyProvider.Instance.PassphraseNeeded += wrong;
                try
                {
                    Outlook.MailItem result = null;
                    var shown = AddinHarness.Answer(() => result = Wait(DecryptForm.DecryptMailItem(copy, null)), "buttonOK");
                    Assert.Null(result);
                    Assert.Contains("Error while decrypting", shown);
                    Assert.True(copy.IsSecureMail());
                }
                finally
                {
                    FennedorKeyProvider.Instance.PassphraseNeeded -= wrong;
                }

                var plain = alice.NewMail("No container");
                plain.Save();
                var error = AddinHarness.Answer(() => Assert.Null(Wait(DecryptForm.DecryptMailItem(plain, null))), "buttonOK");
                Assert.Contains("Error while decrypting", error);
                Assert.Equal("No container", plain.Subject);
            }
        }
    }
}

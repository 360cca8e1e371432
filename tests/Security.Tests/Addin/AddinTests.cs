using System.Linq;
using AddinExpress.MSO;
using CybeFen;
using CybeFen.Utils;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Security.Tests.Addin
{
    [Collection("Addin")]
    public class AddinTests
    {
        [Fact]
        public void Start_stops_at_the_licence_check()
        {
            using (var addin = new AddinHarness())
            {
                Assert.Contains("licence", addin.StartError.Message);
            }
        }

        [Fact]
        public void Startup_creates_the_category_once_and_localizes_the_ribbon()
        {
            using (var addin = new AddinHarness())
            {
                typeof(AddinModule).GetMethod("InitilizeOutlookCategories", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(addin.Module, null);
                var categories = addin.App.Session.Categories;
                Assert.Equal(1, Enumerable.Range(1, categories.Count).Count(i => categories[i].Name == "FENNEDOR Mail"));
                Assert.Equal("Encrypt", addin.Control("adxRibbonButtonSecureMailEncryption").Caption);
            }
            using (var addin = new AddinHarness("de"))
            {
                Assert.Equal("Verschlüsseln", addin.Control("adxRibbonButtonSecureMailEncryption").Caption);
            }
        }

        [Fact]
        public void Encrypt_toggle_marks_the_compose_item_and_refuses_an_untracked_one()
        {
            using (var addin = new AddinHarness())
            {
                var mail = addin.NewMail("toggle");
                var inspector = mail.Display();
                Assert.True(addin.Manager.IsAttached(mail));

                addin.Module.Click("Encrypt", inspector);
                Assert.True(mail.HasShouldEncryptFlag());
                addin.Module.Click("Encrypt", inspector);
                Assert.False(mail.HasShouldEncryptFlag());

                // The inline response has no enabled-state handler that would attach it first.
                var explorer = addin.Explorer;
                var inline = mail.Reply();
                explorer.ShowInlineResponse(inline);
                addin.Manager.DetachMailItem(inline);
                var shown = AddinHarness.Answer(() => addin.Module.Click(addin.Control("adxRibbonButtonSecureMailEncryptInline").Id, explorer), "buttonOK");
                Assert.Contains("not attached", shown);
                Assert.False(inline.HasShouldEncryptFlag());
            }
        }

        [Fact]
        public void Reply_and_forward_of_secure_mail_come_marked()
        {
            using (var addin = new AddinHarness())
            {
                var secure = addin.NewMail("secure");
                secure.AddFennedorCategory();
                secure.Display();
                var plain = addin.NewMail("plain");
                plain.Display();

                Assert.True(secure.Reply().HasShouldEncryptFlag());
                Assert.True(secure.Forward().HasShouldEncryptFlag());
                Assert.False(plain.Reply().HasShouldEncryptFlag());
            }
        }

        [Fact]
        public void Decrypt_buttons_are_enabled_only_for_secure_mail()
        {
            using (var addin = new AddinHarness())
            {
                var file = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"))).FullName, "fennedor.securemail");
                System.IO.File.WriteAllText(file, "container");
                var secure = addin.NewMail("secure");
                secure.Attachments.Add(file, null, null, "fennedor.securemail");
                secure.Save();
                var plain = addin.NewMail("plain");
                plain.Save();

                var explorer = addin.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDrafts).GetExplorer();
                var menu = addin.Control("adxRibbonMenuButtonDecrypt");
                var context = addin.Control("adxContextMenuButtonDecrypt");

                explorer.AddToSelection(secure);
                Assert.True((bool)addin.Module.GetState(menu, ADXRibbonControlPropertyType.PropertyEnabled, explorer));
                Assert.True((bool)addin.Module.GetState(context, ADXRibbonControlPropertyType.PropertyEnabled, explorer));

                explorer.ClearSelection();
                explorer.AddToSelection(plain);
                Assert.False((bool)addin.Module.GetState(menu, ADXRibbonControlPropertyType.PropertyEnabled, explorer));
                Assert.False((bool)addin.Module.GetState(context, ADXRibbonControlPropertyType.PropertyEnabled, explorer));
            }
        }

        [Fact]
        public void Shutdown_detaches_every_handler()
        {
            var addin = new AddinHarness();
            var first = addin.NewMail("one");
            first.Display();
            var second = addin.NewMail("two");
            second.Display();
            Assert.True(addin.Manager.IsAttached(first) && addin.Manager.IsAttached(second));

            var manager = addin.Manager;
            addin.Module.Disconnect();
            Assert.False(manager.IsAttached(first) || manager.IsAttached(second));
        }
    }
}

/*
 * Drives the about popup against a freshly started add-in. Each test starts the add-in with a user
 * and account list, shows the popup, and reads its controls by name. The tests check the version
 * text and when the environment dropdown appears. They also check that OK stores the chosen
 * environment and drops cached tokens, and that the send button mails diagnostics once two message
 * boxes are answered.
 */
using MinoVan.AddIns.Outlook.AzureAD;
using MinoVan.AddIns.Outlook.Configuration;
using MinoVan.AddIns.Outlook.Forms;
using MinoVan.AddIns.Outlook.Properties;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MinoVan.AddIns.Outlook.Tests
{
    public class AboutPopupTests
    {
        [Fact]
        public void About_ShowsVersionInfo_AndNoDropdownWithoutAnAllowedAccount()
        {
            AddIn.Start(AddIn.ExchangeUser, "dana@contoso.example");

            using (var popup = new AboutPopup())
            {
                popup.Show();

                // Carriage returns are stripped so the expected text, joined by bare newlines,
                // matches whatever line endings the label holds.
                Assert.Equal("MinoVan\nVersion 1.3.0\n©2016 Northwind Traders Ltd.\nNorthwind Traders Ltd.", popup.Controls["LabelInfo"].Text.Replace("\r", ""));
                Assert.NotNull(((PictureBox)popup.Controls["pictureBox1"]).Image);
                Assert.False(popup.Controls["ConnectToDropdown"].Visible);
            }
        }

        [Fact]
        public void Ok_StoresTheChosenEnvironment_AndClearsTheTokens()
        {
            LocalState.SetEnvironment(LocalState.EnvironmentType.Production);
            // The extra second account makes the dropdown visible here, unlike the single-account
            // start in the first test.
            AddIn.Start(AddIn.ExchangeUser, "dana@contoso.example", "Dana@Fabrikam.Example");
            // The token fetched before OK is compared afterwards; a different token shows that OK
            // cleared the cached ones.
            var token = AuthenticationHelper.GetEWSTokenForUser().Result;

            using (var popup = new AboutPopup())
            {
                popup.Show();
                var dropdown = (ComboBox)popup.Controls["ConnectToDropdown"];
                Assert.True(dropdown.Visible);
                Assert.Equal("Production", dropdown.Text);

                // Casting the enum to an index relies on the dropdown listing environments in enum
                // order.
                dropdown.SelectedIndex = (int)LocalState.EnvironmentType.Local;
                ((Button)popup.Controls["OkButton"]).PerformClick();
            }

            Assert.Equal(LocalState.EnvironmentType.Local, LocalState.CurrentEnvironmentType);
            Assert.NotEqual(token, AuthenticationHelper.GetEWSTokenForUser().Result);
        }

        [Fact]
        public void SendInformation_SendsTheDiagnosticMailThroughOutlook()
        {
            LocalState.SetEnvironment(LocalState.EnvironmentType.Local);
            var application = AddIn.Start(new Microsoft.Office.Interop.Outlook.AddressBookEntry { Type = "SMTP", Address = "sam@contoso.example" }, "sam@contoso.example");

            // Yes answers the first box and OK the second; any further box would also get OK,
            // since the last answer repeats.
            using (var answers = AddIn.Answer(DialogResult.Yes, DialogResult.OK))
            using (var popup = new AboutPopup())
            {
                popup.Show();
                ((Button)popup.Controls["SendInformationButton"]).PerformClick();

                Assert.Equal(new[] { Resources.SUPPORT_QUESTION, Resources.SUPPORT_CONFIRM }, answers.Texts);
            }

            var mail = application.SentItems.Single();
            Assert.Equal("support@northwind.example", mail.To);
            // The subject ends with the environment set at the start of this test.
            Assert.Equal("Northwind Outlook Add-In Diagnostic information - Local", mail.Subject);
            Assert.Contains("Web URL: http://localhost:5080", mail.Body);
            Assert.Contains("Account: sam@contoso.example", mail.Body);
            Assert.Equal("MinoVan.AddIns.Outlook.log", Path.GetFileName(mail.Files.Single()));
        }
    }
}

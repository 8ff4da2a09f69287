/*
 * Drives the signature builder page through the script-less Browser against the served site. The
 * tests check how the page reads the stylesheet into one editor per line, how it saves edits, and
 * how the SMTP connector and sample mails pick up the saved signature. A class fixture sets the
 * admin password once, before any test logs in. Each test instance records the stylesheet text and
 * the global configuration when it is constructed, and writes both back in Dispose. Mail arrival
 * is checked by comparing the maildir's new folder before and after an action.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Selsano.IMDB.Client;
using Selsano.Tests;
using Selsano.Web.Tests;
using Xunit;

namespace Selsano.Signature.Tests
{
    /// <summary>
    /// The admin's password for the served site, set the README's way before the tests log in.
    /// </summary>
    public class AdminPasswordFixture
    {
        public AdminPasswordFixture()
        {
            // Sets the password to the same constant that OpenBuilder logs in with.
            WebSite.SetAdminPassword(WebSite.AdminPassword);
        }
    }

    /// <summary>
    /// The signature builder over HTTP: it edits the served web root's Banners/Signature1.xsl, the stylesheet the
    /// campaign processor applies to outgoing mail. Each test puts the stylesheet and the settings back.
    /// </summary>
    public class SignatureBuilderTests : IClassFixture<AdminPasswordFixture>, IDisposable
    {
        private static readonly string Stylesheet = WebSite.PathOf("Banners/Signature1.xsl");

        /// <summary>
        /// Read at construction, before the test body writes the stylesheet.
        /// </summary>
        private readonly string stored = File.ReadAllText(Stylesheet);

        private readonly ICampaignServices services = DataService.Remote<ICampaignServices>();

        private readonly SelsanoConfigurationInfo before;

        public SignatureBuilderTests()
        {
            // Snapshot that Dispose restores, because ConfigureSignaturesAndMail changes the
            // shared service's settings.
            before = services.GetGlobalConfiguration();
        }

        public void Dispose()
        {
            File.WriteAllText(Stylesheet, stored);
            services.SetGlobalConfiguration(before);
        }

        /// <summary>
        /// Builds one detailLine div; the builder maps each of these onto its own editor.
        /// </summary>
        private static string Line(string style, string content)
        {
            return "<div name=\"detailLine\"><span style=\"" + style + "\">" + content + "</span></div>";
        }

        /// <summary>
        /// Builds an xsl:value-of that reads the named DynamicField of UserData, which is how a
        /// line refers to a directory field.
        /// </summary>
        private static string Field(string name)
        {
            return "<xsl:value-of select=\"UserData/DynamicField[@name='" + name + "']/@value\" />";
        }

        private static Browser OpenBuilder()
        {
            // Posts the login form on index.aspx first, so the session cookie is set before the
            // builder page is requested.
            return new Browser().LogIn("admin", WebSite.AdminPassword).Open("SignatureBuilder.aspx");
        }

        /// <summary>
        /// The editor of the given signature line (1 for the first).
        /// </summary>
        private static string Editor(Browser browser, int line)
        {
            // The match is lazy and ends at the first </div> after the editor's opening tag. If no
            // editor has that number, Value is the empty string.
            return Regex.Match(browser.Html, "<div id=\"field_" + line + "\">.*?</div>", RegexOptions.Singleline).Value;
        }

        /// <summary>
        /// Signatures for Ann from the directory stand-in, and sample mails from the SMTP stand-in on localhost.
        /// </summary>
        private void ConfigureSignaturesAndMail()
        {
            SelsanoConfigurationInfo config = services.GetGlobalConfiguration();
            DirectoryStandIn.Configure(config);
            config.AutomaticSignatureEnabled = true;
            config.SmtpServer = "localhost";
            config.MailFromAddress = "ads@selsano.example";
            services.SetGlobalConfiguration(config);
        }

        private static string[] Mails()
        {
            // Each delivered mail is a file in the maildir's new folder, so listing that folder
            // before and after an action shows what arrived.
            return Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("SELSANO_MAILDIR"), "new"));
        }

        [Fact]
        public void SavedLine_SignsTheNextMessageTheConnectorProcessesAndASampleMailArrives()
        {
            ConfigureSignaturesAndMail();
            string[] mails = Mails();
            using (Browser browser = OpenBuilder())
            {
                // Before any save, the first editor has Name selected in its field list.
                Assert.Contains("<option value=\"Name\" selected=\"selected\">Name</option>", Editor(browser, 1));
                Assert.Contains("<option value=\"Logo\">Logo</option>", Editor(browser, 1));

                // Two lines separated by a newline: a bold Name field and a colored fixed text.
                browser.Submit("btnSaveChanges", ("txtSignatureXsl", Line("font-weight: bold;", Field("Name")) + "\n" + Line("color: #336699;", "Greetings from Selsano")));
                // An empty error label means the save succeeded.
                Assert.Equal("", browser.Text("lblErrorReport"));
                Assert.Contains("<input type=\"text\" name=\"label\" value=\"Greetings from Selsano\" />", Editor(browser, 2));

                // The connector example runs with no arguments. Its output shows the Name field
                // resolved to Ann Smith and the two lines joined by <br />.
                string message = Tool.Run("Exchange.Example.exe", "");
                Assert.Contains("Ann Smith</span></div><br /><div name=\"detailLine\"><span style=\"color: #336699;\">Greetings from Selsano</span></div>", message);

                browser.Submit("btnSendTestEmail", ("txtSendTestEmailTo", "bob@selsano.example"));
                Assert.Equal("The email was sent.", browser.Text("lblErrorReport"));
            }
            // Single fails unless exactly one new mail file appeared during the test.
            string mail = File.ReadAllText(Mails().Except(mails).Single());
            Assert.Contains("bob@selsano.example", mail);
            Assert.Contains("This Mail enriched with signature feature.", mail);
        }

        [Fact]
        public void OpenPage_SetsEachLinesEditorFromTheLinesStyleAndContent()
        {
            // Three lines: a styled label with the Phone field, a styled plain text, and a text
            // that starts with an asterisk.
            File.WriteAllText(Stylesheet, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><div>"
                + Line("font-family: Verdana; font-size: 13px; font-style: italic; text-decoration: underline; color: #FF0000;", "Tel " + Field("Phone"))
                + Line("font-family: Arial; font-size: 14px; font-weight: bold;", "Selsano")
                + Line("", "*Mail advertising for the enterprise")
                + "</div></xsl:template></xsl:stylesheet>");
            using (Browser browser = OpenBuilder())
            {
                string phone = Editor(browser, 1);
                Assert.Contains("<input type=\"text\" name=\"label\" value=\"Tel\" />", phone);
                Assert.Contains("<option value=\"Phone\" selected=\"selected\">", phone);
                Assert.Contains("<option value=\"Verdana\" selected=\"selected\">", phone);
                // Size 13 shows up in the custom size box, while size 14 on the second line is
                // picked from the size list.
                Assert.Contains("name=\"CustomFontSize\" maxlength=\"2\" style=\"width: 20px\" value=\"13\"", phone);
                Assert.Contains("name=\"italic\" class=\"hiddenChk\" checked=\"checked\"", phone);
                Assert.Contains("name=\"underline\" class=\"hiddenChk\" checked=\"checked\"", phone);
                // The first line has no font-weight, so its bold box stays unchecked.
                Assert.DoesNotContain("name=\"bold\" class=\"hiddenChk\" checked", phone);
                Assert.Contains("name=\"ColorCode\" value=\"#FF0000\"", phone);

                string text = Editor(browser, 2);
                Assert.Contains("<input type=\"text\" name=\"label\" value=\"Selsano\" />", text);
                Assert.DoesNotContain("selected=\"selected\">Phone", text);
                Assert.Contains("<option value=\"Arial\" selected=\"selected\">", text);
                Assert.Contains("<option  selected=\"selected\">14</option>", text);
                Assert.Contains("name=\"bold\" class=\"hiddenChk\" checked=\"checked\"", text);

                // The asterisk line gets no numbered editor; instead its text appears in the
                // longDetails textarea with the asterisk removed.
                Assert.Equal("", Editor(browser, 3));
                Assert.Contains("name=\"longDetails\" cols=\"20\">Mail advertising for the enterprise</textarea>", browser.Html);
            }
        }

        [Fact]
        public void Save_RefusesTextThatMakesNoWellFormedXml_AndSaveAndCloseWritesBrowserHtmlAndClosesTheWindow()
        {
            using (Browser browser = OpenBuilder())
            {
                // A bare & makes the XML not well-formed, so the save is refused and the file
                // stays as it was.
                browser.Submit("btnSaveChanges", ("txtSignatureXsl", Line("", "Sales & Marketing")));
                Assert.StartsWith("Error saving data. You have some invalid chars", browser.Text("lblErrorReport"));
                Assert.Equal(stored, File.ReadAllText(Stylesheet));
                // Save and Close with the same bad text reports the error and does not close the
                // window.
                Assert.DoesNotContain("window.close();", browser.Submit("btnSaveAndClose", ("txtSignatureXsl", Line("", "Sales & Marketing"))).Html);

                // HTML entities and an unclosed <br> are accepted; the file then holds <br /> in
                // self-closed form, with &amp; still escaped.
                browser.Submit("btnSaveAndClose", ("txtSignatureXsl", Line("", "Sales&nbsp;&amp; Marketing<br>Europe")));
                Assert.Contains("window.close();", browser.Html);
                Assert.Contains("Sales &amp; Marketing<br />Europe", File.ReadAllText(Stylesheet));
            }
        }

        [Fact]
        public void SendTestEmail_ReportsAnErrorForABadAddress()
        {
            ConfigureSignaturesAndMail();
            string[] mails = Mails();
            using (Browser browser = OpenBuilder())
            {
                // An address without an @ makes sending fail. The error text appears in the label,
                // and no mail file is added.
                browser.Submit("btnSendTestEmail", ("txtSendTestEmailTo", "bob at selsano"));
                Assert.StartsWith("Error sending email: ", browser.Text("lblErrorReport"));
            }
            Assert.Equal(mails, Mails());
        }
    }
}

/*
 * Checks two of CCampaignManager's text helpers through one shared instance: deciding whether a
 * message body already carries the campaign marker, and turning a plain-text body into an HTML
 * one.
 */
using Xunit;

namespace Selsano.Exchange.Tests
{
    /// <summary>
    /// The SMTP connector's helper class (part 020), whose sink is not in the code.
    /// </summary>
    public class SmtpConnectorTests
    {
        private readonly CCampaignManager manager = new CCampaignManager();

        [Fact]
        public void AMessageIsInACampaignWhenItsBodyHoldsTheMarkerOrIsEmpty()
        {
            Assert.True(manager.MessageIsAlreadyInCampaign("<div id=\"28fce90e-9fbc-44da-bbf7-d3997dc20e83\">Hi</div>"));
            Assert.False(manager.MessageIsAlreadyInCampaign("<div>Hi</div>"));
            // An empty body counts as already in the campaign, just like a body that holds the
            // marker.
            Assert.True(manager.MessageIsAlreadyInCampaign(""));
        }

        [Fact]
        public void PlainTextBecomesAnHtmlBodyAndHtmlIsLeftAsItIs()
        {
            // Traced: each space becomes &nbsp;, "\n" becomes <br />, the tab becomes four &nbsp;,
            // and the result is wrapped in <body>.
            Assert.Equal("<body>Hi&nbsp;Bob<br />&nbsp;&nbsp;&nbsp;&nbsp;Bye</body>", manager.ConvertPlainTextToHtml("Hi Bob\n\tBye"));
            // A body that already has a body tag is returned untouched, and the check matches the
            // upper-case BODY too.
            Assert.Equal("<html><BODY>Hi Bob</BODY></html>", manager.ConvertPlainTextToHtml("<html><BODY>Hi Bob</BODY></html>"));
            // The HTML characters <, >, & and " are escaped first, so the & of each added &nbsp;
            // is not escaped again.
            Assert.Equal("<body>1&nbsp;&lt;&nbsp;2&nbsp;&amp;&amp;&nbsp;&lt;b&gt;<br />&quot;x&quot;</body>", manager.ConvertPlainTextToHtml("1 < 2 && <b>\n\"x\""));
        }
    }
}

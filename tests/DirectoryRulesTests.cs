/*
 * Tests how signature expressions split into quoted literals and directory property names, how
 * signature documents get filled from a directory server, and how a CSV file of filter items is
 * read and searched.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Selsano.DirectoryServices;
using Selsano.IMDB.Client;
using Selsano.IMDB.Client.Signatures;
using Selsano.IMDB.Parser;
using Xunit;

namespace Selsano.Tests
{
    public class DirectoryRulesTests
    {
        private static DynamicField Field(string label, string expression)
        {
            XmlDocument doc = new XmlDocument();
            // The expression sits in CDATA so its quotes and plus signs need no XML escaping. The
            // label becomes the element's label attribute.
            doc.LoadXml("<DynamicField label=\"" + label + "\"><![CDATA[" + expression + "]]></DynamicField>");
            return new DynamicField(doc.DocumentElement);
        }

        [Fact]
        public void DynamicFieldsSplitIntoLiteralsAndDirectoryProperties()
        {
            // Parsing splits at plus signs outside quotes and keeps each literal with its quotes.
            // In the second case the quoted " + " stays one item between the two property names.
            Assert.Equal(new[] { "\"Tel: \"", "telephoneNumber" }, QueryItem.ParseDynamicField(Field("Phone", "\"Tel: \" + telephoneNumber")));
            Assert.Equal(new[] { "givenName", "\" + \"", "sn" }, QueryItem.ParseDynamicField(Field("Name", "givenName + \" + \" + sn")));

            // Property names are gathered from every field, with literals dropped and duplicates
            // removed: telephoneNumber appears in both fields but once in the result. The order
            // isn't fixed, hence the sort.
            string[] fields = QueryItem.GetQueryFields(new[] { Field("Phone", "\"Tel: \" + telephoneNumber"), Field("Again", "telephoneNumber + mail") });
            Assert.Equal(new[] { "mail", "telephoneNumber" }, fields.OrderBy(f => f).ToArray());
        }

        [Fact]
        public void SignatureDocumentsHoldTheSendersDirectoryValues()
        {
            var directory = new ActiveDirectoryServices("127.0.0.1:3389/dc=selsano,dc=example", "cn=admin,dc=selsano,dc=example", "secret");
            DynamicField[] fields = { Field("Blank", " "), Field("Web", "wWWHomePage"), Field("Phone", "telephoneNumber") };

            // With true, values are keyed by field label in a lower-case value attribute. The
            // blank field and the Web field come back as empty strings.
            XmlDocument doc = new QueryItem(fields, "ann@selsano.example").CreateSignatureDocument(directory, true);
            Assert.Equal("", doc.SelectSingleNode("/UserData/DynamicField[@name='Web']/@value").Value);
            Assert.Equal("+1 555 0100", doc.SelectSingleNode("/UserData/DynamicField[@name='Phone']/@value").Value);

            doc = new QueryItem(fields, "ann@selsano.example").CreateSignatureDocument(directory);
            // Without the flag, the document is keyed by directory property name, and its
            // attribute is Value with a capital V.
            Assert.Equal("+1 555 0100", doc.SelectSingleNode("/UserData/DynamicField[@name='telephoneNumber']/@Value").Value);
        }

        [Fact]
        public void CsvFilterStoreReadsAddressesAndDomainsAndSearchesByPattern()
        {
            string csv = Path.Combine(Tool.NewFolder(), "GlobalFilterItems.csv");
            File.WriteAllLines(csv, new[] { "ann@corp.example,,partner.example", "  ", "bob@corp.example" });
            // The reload is forced before the store is built so this test's new file is the one
            // read.
            CSVFilterStore.ForceReloadOfFileStore();
            IDirectoryServices store = new CustomProviderDirectoryServices(csv);

            // Search takes a regular expression over the values. Empty cells and the blank line
            // are skipped, entries with @ are typed ExternalUser and the bare domain
            // ExternalDomain, in file order.
            var all = store.Search(".*");
            Assert.Equal(new[] { "ann@corp.example", "partner.example", "bob@corp.example" }, all.Select(i => i.Value).ToArray());
            Assert.Equal(new[] { FilterItemTypes.ExternalUser, FilterItemTypes.ExternalDomain, FilterItemTypes.ExternalUser }, all.Select(i => i.Type).ToArray());
            Assert.Equal(new[] { "bob@corp.example" }, store.Search("^b").Select(i => i.Value).ToArray());

            // Looking up by address gives the part before @ as the name and a group map from the
            // domain to itself. An address with nothing after @ gives an empty name.
            UserInfo user = store.GetUserInfoByEmail("ann@corp.example");
            Assert.Equal("ann", user.name);
            Assert.Equal("corp.example", user.groups["corp.example"]);
            Assert.Equal("", store.GetUserInfoByEmail("ann@").name);
        }
    }
}

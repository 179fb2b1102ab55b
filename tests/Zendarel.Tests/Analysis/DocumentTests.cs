/*
 * Tests how documents are stored and read back. The binary formatter round trip keeps id, boost,
 * field names, values and attributes. The partial formatter fills in values only for the fields it
 * is given. XML export reads back from a string or a file and converts to a DataTable, and
 * DocumentHelper writes and reads a file. RoundTrip always writes with the full formatter and
 * reads with the one passed in, so every reader must accept that one format.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using Xunit;
using Zendarel.Documents;
using Zendarel.Exceptions;
using Zendarel.Helpers;

namespace Zendarel.Tests.Analysis
{
    public class DocumentTests
    {
        static Document Sample()
        {
            Document doc = new Document();
            // The id is set through the field directly, and the round trip must still return it as
            // Id 7.
            doc.m_DocId = 7;
            doc.Boost = 2.5f;
            doc.Fields.Add(new Field("title", "天安门 iPhone", FieldAttributes.Index | FieldAttributes.Analyse));
            doc.Fields.Add(new Field("size", 42, FieldAttributes.Sort));
            doc.Fields.Add(new Field("date", new DateTime(2020, 5, 17, 8, 30, 0)));
            doc.Fields.Add(new Field("host", IPAddress.Parse("10.1.2.3")));
            // A 500-character value with the Compress flag checks that the compressed path returns
            // the same string.
            doc.Fields.Add(new Field("body", new string('x', 500), FieldAttributes.Compress));
            // UnStore keeps the field's attribute in the output but not its value, which comes
            // back null below.
            doc.Fields.Add(new Field("secret", "hidden", FieldAttributes.Index | FieldAttributes.UnStore));
            return doc;
        }

        static Document RoundTrip(IFormatter reader, Document doc)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DocumentFormatterFactory.CreateDocumentFormatter().Serialize(ms, doc);
                // The stream is rewound before reading; otherwise the reader would start at its
                // end.
                ms.Position = 0;
                return (Document)reader.Deserialize(ms);
            }
        }

        [Fact]
        public void FormatterRoundTripKeepsValuesAndAttributes()
        {
            Document doc = Sample();
            Document back = RoundTrip(DocumentFormatterFactory.CreateDocumentFormatter(), doc);
            Assert.Equal(7, back.Id);
            Assert.Equal(2.5f, back.Boost);
            Assert.Equal(doc.Fields.Count, back.Fields.Count);
            // Only the first five fields are compared by value; the sixth, "secret", is unstored
            // and is checked separately below.
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(doc[i].Name, back[i].Name);
                Assert.Equal(doc[i].Value, back[i].Value);
                Assert.Equal(doc[i].Attribute, back[i].Attribute);
            }
            Assert.Null(back.GetField("secret").Value);
            Assert.Equal(FieldAttributes.Index | FieldAttributes.UnStore, back.GetField("secret").Attribute);
        }

        [Fact]
        public void PartialFormatterReadsOnlyListedValues()
        {
            // Only "size" and "body" are listed, so "title" is still present as a field but its
            // value comes back null.
            Document back = RoundTrip(DocumentFormatterFactory.CreatePartialDocumentFormatter("size", "body"), Sample());
            Assert.Equal(42, back.GetField("size").Value);
            Assert.Equal(new string('x', 500), back.GetField("body").Value);
            Assert.Null(back.GetField("title").Value);
        }

        [Fact]
        public void XmlRoundTripsTwiceAndConvertsToDataTable()
        {
            Document doc = new Document();
            doc.Fields.Add(new Field("title", "abc", FieldAttributes.Index | FieldAttributes.Analyse));
            doc.Fields.Add(new Field("size", 42));
            doc.Fields.Add(new Field("ratio", 1.5f));
            doc.Fields.Add(new Field("weight", 2.25));
            doc.Fields.Add(new Field("date", new DateTime(2020, 5, 17, 8, 30, 0)));
            doc.Fields.Add(new Field("host", IPAddress.Parse("10.1.2.3")));
            doc.Fields.Add(new Field("link", new Uri("http://example.org/a")));
            // Two fields named "tag", the first null, check that a null value and a repeated name
            // both survive in order.
            doc.Fields.Add(new Field("tag", null));
            doc.Fields.Add(new Field("tag", "a"));
            // The same document is written twice, and reading index 1 below shows that Create
            // returns more than one document.
            string xml = Document.ToXml(doc, doc);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, xml);
            try
            {
                // Create accepts either the XML text itself or a path to a file holding it, and
                // both are tried.
                foreach (string source in new[] { xml, file })
                {
                    Document back = Document.Create(source)[1];
                    for (int i = 0; i < doc.Fields.Count; i++)
                    {
                        Assert.Equal(doc[i].Value, back[i].Value);
                        Assert.Equal(doc[i].Attribute, back[i].Attribute);
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
            // A field element with no attributes fails validation with ZendarelDocbaseException.
            Assert.Throws<ZendarelDocbaseException>(() => Document.ValidateXmlData("<docs><doc><field>x</field></doc></docs>"));

            // DataTable cells hold strings, so 42 becomes "42", and with two "tag" fields the row
            // keeps "a", the later value.
            DataRow row = doc.ToDataTable().Rows[0];
            Assert.Equal("42", row["size"]);
            Assert.Equal("a", row["tag"]);
        }

        [Fact]
        public void DocumentHelperWritesAndReadsAFile()
        {
            // The file sits in a folder that does not exist yet, so Write must create it; finally
            // removes the whole folder.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "doc.bin");
            try
            {
                DocumentHelper.Write(Sample(), file);
                Document back = DocumentHelper.Read(file);
                Assert.Equal(7, back.Id);
                Assert.Equal(42, back.GetField("size").Value);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}

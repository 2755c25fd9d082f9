/*
 * Exercises the SerzTools reader, tree and writer on documents built byte by byte with SerzWriter.
 * It covers reading values and blobs, the short form that replays earlier element signatures,
 * rendering the tree as XML, finding containers by backslash paths, and refusing bad input. The
 * editing tests read a file through TestFiles.Read, change the SerzData tree, save it with
 * SaveFile and read the result again, so each edit is checked after a full round trip.
 */
using System;
using System.IO;
using System.Linq;
using SerzTools;
using SerzTools.SerzStream;
using Xunit;

namespace Tests
{
    /// <summary> The SerzTools library. </summary>
    [Collection("Host")]
    public class SerzDataTests
    {
        /// <summary>
        /// A document with two records; the second record, its values and its close marker are
        /// written in the short form that replays the signatures of the first.
        /// </summary>
        private static string Document()
        {
            // Open("Doc", 7) gives the root the id 7 that the XML shows as d:id. The second record
            // is written only as signature numbers with their data: 1 reopens a Rec followed by
            // eight zero bytes, and 2 is Name, whose 6, 0, 0, 0 is the text's length as a
            // little-endian 32-bit value before its six ASCII bytes. 3 is Count with 0x10, which
            // is 16, and 6 is a one-byte blob 0x7F. Small, On, the nil and the 0x43 element are
            // not repeated.
            return new SerzWriter().Open("Doc", 7)
                .Open("Rec").Value("Name", "cDeltaString", "first").Value("Count", "sUInt32", 70000u)
                .Value("Small", "sUInt16", (ushort)9).Value("On", "bool", true).Blob(new byte[] { 1, 2, 0xAB })
                .Raw(0xFF, 0x4E).Raw(0xFF, 0x43, 1, 2, 3, 4, 5).Close("Rec")
                // signatures so far: 0 "80:0", 1 "80:1", 2..5 the values, 6 blob, 7 nil, 8 unk43, 9 "112:1"
                .Raw(1).Raw(0, 0, 0, 0, 0, 0, 0, 0)
                .Raw(2, 0xFF, 0xFF, 6, 0, 0, 0).Raw(System.Text.Encoding.ASCII.GetBytes("second"))
                .Raw(3, 0x10, 0, 0, 0).Raw(6, 1, 0, 0, 0, 0x7F).Raw(9)
                .Close("Doc").Save();
        }

        [Fact]
        public void ReadBuildsTheTreeAndRendersItAsXml()
        {
            SerzData sd = TestFiles.Read(Document());

            // The second record reads like the first although it was written in short form.
            SerzStreamContainerElement[] recs = sd.GetContainer("Doc").GetChildContainers("Rec");
            Assert.Equal(2, recs.Length);
            Assert.Equal("first", recs[0].GetDataElement("Name"));
            Assert.Equal(70000u, recs[0].GetDataElement("Count"));
            Assert.Equal((ushort)9, recs[0].GetDataElement("Small"));
            Assert.Equal(true, recs[0].GetDataElement("On"));
            Assert.Equal(new byte[] { 1, 2, 0xAB }, recs[0].GetDataBlob());
            Assert.Equal("second", recs[1].GetDataElement("Name"));
            Assert.Equal(16u, recs[1].GetDataElement("Count"));
            Assert.Equal(new byte[] { 0x7F }, recs[1].GetDataBlob());

            string xml = sd.ToString();
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            // The root carries the Delta namespace, the version and the id given when it was
            // written.
            Assert.Contains("<Doc xmlns:d=\"http://www.kuju.com/TnT/2003/Delta\" d:version=\"1.0\" d:id=\"7\">", xml);
            // Each level indents by four spaces, so a value inside a record sits eight spaces in.
            Assert.Contains("        <Name d:Type=\"cDeltaString\">second</Name>", xml);
            Assert.Contains("<Count d:Type=\"sUInt32\">70000</Count>", xml);
            // A blob renders with its size and its bytes as uppercase hex.
            Assert.Contains("<d:blob d:size=\"3\">0102AB</d:blob>", xml);
            Assert.Contains("<d:nil/>", xml);
            // The text ends with a line break after the root's closing tag.
            Assert.EndsWith("</Doc>" + Environment.NewLine, xml);

            // Markup characters in a text are escaped in the XML.
            string marked = TestFiles.Read(new SerzWriter().Open("Doc").Value("Name", "cDeltaString", "a<b & c").Close("Doc").Save()).ToString();
            Assert.Contains("<Name d:Type=\"cDeltaString\">a&lt;b &amp; c</Name>", marked);
        }

        [Fact]
        public void OtherNumberTypesKeepTheReaderInStepAndAreSavedBack()
        {
            // Float and 64-bit values go in as raw bytes; the text after them reads right only if
            // the reader skips exactly 4 and 8 bytes.
            string path = new SerzWriter().Open("Doc").Value("Speed", "sFloat32", BitConverter.GetBytes(1.5f))
                .Value("Offset", "sInt64", BitConverter.GetBytes(-2L)).Value("Name", "cDeltaString", "after").Close("Doc").Save();
            SerzData sd = TestFiles.Read(path);
            Assert.Equal("after", sd.GetContainer("Doc").GetDataElement("Name"));

            string saved = TestFiles.Temp(".bin");
            sd.SaveFile(saved);
            // the same bytes after Doc's child count, which the save fills in
            Assert.Equal(File.ReadAllBytes(path).Skip(24), File.ReadAllBytes(saved).Skip(24));
        }

        [Fact]
        public void PathsFindContainersAndMissingOnesGiveNull()
        {
            SerzData sd = TestFiles.Read(Document());

            Assert.Equal(2, sd.GetContainer("Doc").GetChildContainers("Rec").Length);
            // A path and a step-by-step walk lead to the very same container object.
            Assert.Same(sd.GetContainer("Doc\\Rec"), sd.GetContainer("Doc").GetChildContainer("Rec"));
            Assert.Null(sd.GetContainer("Doc\\Nope"));
            Assert.Null(sd.GetContainer("Doc").GetChildContainer("Rec\\Nope"));
            // A missing name gives null, not an empty array, whether asked directly or inside a
            // path.
            Assert.Null(sd.GetContainer("Doc").GetChildContainers("Nope"));
            Assert.Null(sd.GetContainer("Doc").GetChildContainers("Nope\\Rec"));
            // A missing value reads as a boxed int 0, not null.
            Assert.Equal(0, sd.GetContainer("Doc").GetDataElement("Name"));
            Assert.Null(sd.GetContainer("Doc").GetDataBlob());
        }

        [Fact]
        public void EditsSurviveSaveAndAFreshRead()
        {
            SerzData sd = TestFiles.Read(Document());
            SerzStreamContainerElement[] recs = sd.GetContainer("Doc").GetChildContainers("Rec");
            // a new text, and a text the table already holds (the other record's name)
            recs[0].SetDataElement("Name", "renamed");
            recs[1].SetDataElement("Name", "first");
            recs[0].SetDataBlob(new byte[] { 9, 9 });
            // SetDataBlobAt replaces a blob picked by position.
            recs[1].SetDataBlobAt(1, new byte[] { 5 });
            string saved = TestFiles.Temp(".bin");
            sd.SaveFile(saved);

            SerzData again = TestFiles.Read(saved);
            SerzStreamContainerElement[] recs2 = again.GetContainer("Doc").GetChildContainers("Rec");
            Assert.Equal("renamed", recs2[0].GetDataElement("Name"));
            Assert.Equal("first", recs2[1].GetDataElement("Name"));
            Assert.Equal(new byte[] { 9, 9 }, recs2[0].GetDataBlob());
            Assert.Equal(new byte[] { 5 }, recs2[1].GetDataBlob());
            // Values that were not edited keep their numbers, in the record written in short form
            // too.
            Assert.Equal(70000u, recs2[0].GetDataElement("Count"));
            Assert.Equal(16u, recs2[1].GetDataElement("Count"));

            // the saved tree renders as the edited one, and renaming back to a known text holds
            Assert.Equal(sd.ToString(), again.ToString());
            recs2[0].SetDataElement("Name", "first");
            again.SaveFile(saved);
            Assert.Equal("first", TestFiles.Read(saved).GetContainer("Doc\\Rec").GetDataElement("Name"));
        }

        [Fact]
        public void ANumberValueSetToTextIsSavedAsText()
        {
            SerzData sd = TestFiles.Read(new SerzWriter().Open("Doc").Open("A").Value("Name", "sUInt32", 7u).Close("A")
                .Open("B").Value("Name", "sUInt32", 9u).Close("B").Close("Doc").Save());
            // A value that held a number becomes text through SetDataElement.
            sd.GetContainer("Doc\\A").SetDataElement("Name", "abc");
            string saved = TestFiles.Temp(".bin");
            sd.SaveFile(saved);
            Assert.Equal("abc", sd.GetContainer("Doc\\A").GetDataElement("Name"));

            // the other record keeps its number under the same name
            SerzData again = TestFiles.Read(saved);
            Assert.Equal("abc", again.GetContainer("Doc\\A").GetDataElement("Name"));
            // Only A's element changes; B's, with the same name and type, keeps its number.
            Assert.Equal(9u, again.GetContainer("Doc\\B").GetDataElement("Name"));
        }

        [Fact]
        public void WrongMagicAndUnknownElementsAreRefused()
        {
            // SerzWriter given another magic number writes a file the reader refuses at once.
            Exception magic = Assert.ThrowsAny<Exception>(() => TestFiles.Read(new SerzWriter(0x12345678).Open("Doc").Close("Doc").Save()));
            Assert.Equal("File format appears to be incorrect", magic.Message);

            // 0xFF followed by 0x99 names an element type the reader does not know; 0x99 is 153,
            // as the message reports.
            UnknownElementException unknown = Assert.Throws<UnknownElementException>(() => TestFiles.Read(new SerzWriter().Open("Doc").Raw(0xFF, 0x99).Save()));
            Assert.Equal("Unknown element of type 153 found. BinaryReader position: 29", unknown.Message);
        }
    }
}

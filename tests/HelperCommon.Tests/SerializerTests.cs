/*
 * Round-trips one Contact through each Serializer<Contact> entry point, JSON and XML, by string,
 * file, stream and byte array, and checks what reads back. Typed reads are compared field by field
 * in AssertSame, and the dynamic JSON reads are checked as string-keyed dictionaries.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace HelperCommon.Tests
{
    public class Contact
    {
        public int ID;
        public string Name;
        public List<string> Phones;
    }

    public class SerializerTests
    {
        static readonly Contact dana = new Contact { ID = 7, Name = "דנה לוי", Phones = new List<string> { "050-1234567", "03-7654321" } };

        static void AssertSame(Contact read)
        {
            Assert.Equal(dana.ID, read.ID);
            Assert.Equal(dana.Name, read.Name);
            // Assert.Equal compares the two lists element by element, so order matters.
            Assert.Equal(dana.Phones, read.Phones);
        }

        [Fact]
        public void JsonRoundTripsThroughStringAndFile()
        {
            AssertSame(Serializer<Contact>.ReadFromJsonString(Serializer<Contact>.SaveToJson(dana)));

            string file = Path.GetTempFileName();
            Serializer<Contact>.SaveToJSonFile(dana, file);
            AssertSame(Serializer<Contact>.ReadJSonFromFile(file));
            // ReadJSonFromFile2 gives an object that the test expects to be a dictionary keyed by
            // field name.
            object read = Serializer<Contact>.ReadJSonFromFile2(file);
            Assert.Equal("דנה לוי", ((IDictionary<string, object>)read)["Name"]);
        }

        [Fact]
        public void JsonReadsDynamically()
        {
            object read = Serializer<Contact>.ReadDynamicFromJsonString("{\"ID\":7,\"Phones\":[\"050\"]}");

            IDictionary<string, object> contact = (IDictionary<string, object>)read;
            // Assert.Equal compares objects here, so the number must come back as a boxed int, and
            // a long 7 would fail.
            Assert.Equal(7, contact["ID"]);
            Assert.Equal(new object[] { "050" }, contact["Phones"]);
        }

        [Fact]
        public void XmlRoundTripsThroughAFile()
        {
            string file = Path.GetTempFileName();
            Serializer<Contact>.SaveToFile(dana, file, false);

            AssertSame(Serializer<Contact>.ReadFromFile(file));
            Contact read = null;
            Serializer<Contact>.ReadFromFile(ref read, file);
            AssertSame(read);
        }

        [Fact]
        public void ComplexFileSavedTwiceReadsBack()
        {
            string file = Path.GetTempFileName();
            Serializer<Contact>.SaveToFile(new Contact { ID = 1, Name = "אחר" }, file, true);
            // With the third argument true, the second save to the same file must leave only dana
            // to read, by all three readers.
            Serializer<Contact>.SaveToFile(dana, file, true);

            AssertSame(Serializer<Contact>.ReadFromFile(file));
            AssertSame(Serializer<Contact>.ReadComplexObjectFromFile(file));
            Contact read = null;
            Serializer<Contact>.ReadFromFile(ref read, file);
            AssertSame(read);
        }

        [Fact]
        public void XmlRoundTripsThroughStringsStreamsAndBytes()
        {
            string text;
            Serializer<Contact>.SaveToString(dana, out text);
            // The XML declaration in the text must name utf-16.
            Assert.Contains("utf-16", text);
            AssertSame(Serializer<Contact>.ReadFromString(text));

            // The instance overload, given true, must give text that the ref overload of
            // ReadFromString reads back.
            new Serializer<Contact>().SaveToString(dana, out text, true);
            Contact read = null;
            Serializer<Contact>.ReadFromString(ref read, text);
            AssertSame(read);

            Stream stream = new MemoryStream();
            Serializer<Contact>.SaveToStream(dana, ref stream);
            // The test does not rewind stream between saving and reading.
            AssertSame(Serializer<Contact>.ReadFromStream(stream));
            AssertSame(Serializer<Contact>.ReadFromStream(Serializer<Contact>.SaveToMemoryStream(dana)));
            AssertSame(Serializer<Contact>.ReadFromByteArray(Serializer<Contact>.SaveToByteArray(dana)));
        }

        [Fact]
        public void XmlStringWithNoEncodingGivenReadsBack()
        {
            // The SaveToString overload that returns the string, given no encoding, also reads
            // back.
            AssertSame(Serializer<Contact>.ReadFromString(Serializer<Contact>.SaveToString(dana)));
        }
    }
}

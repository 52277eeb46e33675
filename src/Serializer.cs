/*
 * Converts values of type T to and from XML with XmlSerializer and to and from JSON with
 * JavaScriptSerializer, carrying them as strings, files, streams and byte arrays. Each method
 * builds its own serializer, so the class keeps no state between calls. The byte and stream routes
 * chain together: SaveToByteArray drains SaveToMemoryStream, SaveToString decodes those bytes, and
 * ReadFromByteArray wraps bytes in a stream for ReadFromStream. ReadFromFile first tries a plain
 * StreamReader and falls back to ReadComplexObjectFromFile, which rereads the text and hands it to
 * the serializer as UTF-8 bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Web.Script.Serialization;
namespace HelperCommon
{
    public class Serializer<T>
    {


        /// <summary>
        /// Keeps the serializer's default MaxJsonLength, so output longer than that limit throws,
        /// whereas SaveToJSonFile raises the limit to int.MaxValue.
        /// </summary>
        public static string SaveToJson(T input)
        {
           
            JavaScriptSerializer Jss = new JavaScriptSerializer();
            return Jss.Serialize(input);
        }
        public static void SaveToJSonFile(T objectToSerialize, string fileName)
        {
            JavaScriptSerializer Jss = new JavaScriptSerializer();
            Jss.MaxJsonLength = int.MaxValue;
            string Str = Jss.Serialize(objectToSerialize);
            // False as the second argument truncates an existing file instead of appending to it.
            using (TextWriter tw = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                tw.Write(Str);
            }
        }
        public static void SaveToFile(T objectToSerialize, string XMLFileName, bool ComplexObjectUnicodeSupport)
        {
            // False writes through a StreamWriter with its default UTF-8 encoding and overwrites
            // the file. True goes through SaveComplexObjectToFile, which overwrites it too.
            if (!ComplexObjectUnicodeSupport)
            {
                XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
                using (TextWriter myWriter = new StreamWriter(XMLFileName))
                {
                    myXmlSerializer.Serialize(myWriter, objectToSerialize);
                    myWriter.Close();
                }
            }
            else
            {
                SaveComplexObjectToFile(objectToSerialize, XMLFileName);
            }

        }

        /// <summary>
        /// Serializes to UTF-8 bytes in memory, then writes the XML as one line to the file,
        /// overwriting it. A null or empty path serializes but writes nothing.
        /// </summary>
        public static void SaveComplexObjectToFile(T objectToSerialize, string path)
        {
            MemoryStream ms = new MemoryStream();

            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            // UTF-8 without a byte-order mark, which would otherwise be decoded into the text.
            XmlTextWriter xmlWriter = new XmlTextWriter(ms, new UTF8Encoding(false));
            myXmlSerializer.Serialize(xmlWriter, objectToSerialize);

            // Serialize flushes the XmlTextWriter, so ms already holds the whole document.
            string result = UTF8ByteArrayToString(ms.ToArray());

            if (!string.IsNullOrEmpty(path))
            {
                // False overwrites any existing file.
                using (StreamWriter myWriter = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    // The writer's Encoding.UTF8 puts a byte-order mark before the text, and
                    // WriteLine adds a line break after the document.
                    myWriter.WriteLine(result);
                    myWriter.Close();
                }
            }
        }
        /// <summary>
        /// With utf8 true the XML is written as UTF-8 bytes without a byte-order mark and decoded
        /// back, so its declaration names utf-8. With false it goes through the StringWriter
        /// overload, whose declaration names utf-16 because a StringWriter reports UTF-16 as its
        /// encoding.
        /// </summary>
        public void SaveToString(T objectToSerialize, out string DataStringOfSerializeObject, bool utf8)
        {
            DataStringOfSerializeObject = null;
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            if (utf8)
            {
                var ms = new MemoryStream();

                XmlTextWriter writer = new XmlTextWriter(ms, new UTF8Encoding(false));
                myXmlSerializer.Serialize(writer, objectToSerialize);

                DataStringOfSerializeObject = UTF8ByteArrayToString(ms.ToArray());
            }
            else
            {
                SaveToString(objectToSerialize, out DataStringOfSerializeObject);
            }
        }

        public static void SaveToString(T objectToSerialize, out string DataStringOfSerializeObject)
        {
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            StringBuilder myStringBuilder = new StringBuilder();
            TextWriter myWriter = new StringWriter(myStringBuilder);
            myXmlSerializer.Serialize(myWriter, objectToSerialize);
            myWriter.Close();
            DataStringOfSerializeObject = myStringBuilder.ToString();
        }

        /// <summary>
        /// Decodes the XmlSerializer byte output, which is UTF-8, with the given encoding, or UTF-8
        /// when encoding is null.
        /// </summary>
        public static string SaveToString(T objectToSerialize, System.Text.Encoding encoding)
        {
            byte[] bytes = SaveToByteArray(objectToSerialize);
            if (encoding == null)
                encoding = Encoding.UTF8;
            return encoding.GetString(bytes);
        }

        public static string SaveToString(T objectToSerialize)
        {
            // Passes null, so the UTF-8 default above applies.
            return SaveToString(objectToSerialize, null);
        }

        /// <summary>
        /// Writes at the stream's current position and leaves it open and not rewound; the caller
        /// keeps ownership and must reset Position before reading the result back.
        /// </summary>
        public static void SaveToStream(T objectToSerialize, ref Stream DataStreamOfSerializeObject)
        {
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            myXmlSerializer.Serialize(DataStreamOfSerializeObject, objectToSerialize);
        }

        /// <summary>
        /// The returned stream is left positioned at its end, after the last written byte;
        /// SaveToByteArray and ReadFromStream both rewind it before reading.
        /// </summary>
        public static MemoryStream SaveToMemoryStream(T objectToSerialize)
        {
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            MemoryStream DataStreamOfSerializeObject = new MemoryStream();
            myXmlSerializer.Serialize(DataStreamOfSerializeObject, objectToSerialize);
            return DataStreamOfSerializeObject;
        }

        public static byte[] SaveToByteArray(T objectToSerialize)
        {
            MemoryStream DataStreamOfSerializeObject =
                 SaveToMemoryStream(objectToSerialize);

            // Rewinds because serialization left the position at the end; without this, Read would
            // copy nothing and the array would stay all zeros.
            DataStreamOfSerializeObject.Position = 0;
            byte[] DataOfSerializeObject = new byte[DataStreamOfSerializeObject.Length];

            // A MemoryStream hands back every requested byte it holds in one Read, so a single
            // call fills the array; for example, a 512-byte document fills all 512 slots.
            DataStreamOfSerializeObject.Read(DataOfSerializeObject, 0,
                 DataOfSerializeObject.Length);
            DataStreamOfSerializeObject.Close();
            return DataOfSerializeObject;

        }

        /// <summary>
        /// A UTF8Encoding built this way does not throw on invalid byte sequences; it substitutes
        /// replacement characters for them instead.
        /// </summary>
        private static string UTF8ByteArrayToString(Byte[] characters)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }
        private static Byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        /// <summary>
        /// JSON objects come back as Dictionary&lt;string, object&gt;, arrays as object[], and
        /// scalars as the matching primitive, so callers read fields by key rather than by member
        /// name.
        /// </summary>
        public static dynamic ReadDynamicFromJsonString(string DataStringOfSerializeObject)
        {
            JavaScriptSerializer Jss = new JavaScriptSerializer();
            Jss.MaxJsonLength = int.MaxValue;
            return Jss.Deserialize<Object>(DataStringOfSerializeObject);
        }
        /// <summary>
        /// Keeps the default MaxJsonLength, unlike ReadJSonFromFile and ReadDynamicFromJsonString.
        /// </summary>
        public static T ReadFromJsonString(string DataStringOfSerializeObject)
        {

            JavaScriptSerializer Jss = new JavaScriptSerializer();
            return Jss.Deserialize<T>(DataStringOfSerializeObject);
        }

        public static T ReadJSonFromFile(string fileName)
        {
            JavaScriptSerializer Jss = new JavaScriptSerializer();
            Jss.MaxJsonLength = int.MaxValue;
            // SaveToJSonFile's UTF-8 writer puts a byte-order mark at the start; this reader
            // detects and drops it, so the parser sees only the JSON text.
            using (var tr = new StreamReader(fileName, System.Text.Encoding.UTF8))
            {
                return Jss.Deserialize<T>(tr.ReadToEnd());
            }
        }
        /// <summary>
        /// Reads the file the same way as ReadJSonFromFile but returns the untyped dictionary or
        /// array form, and keeps the default MaxJsonLength.
        /// </summary>
        public static dynamic ReadJSonFromFile2(string fileName)
        {
            JavaScriptSerializer Jss = new JavaScriptSerializer();

            using (var tr = new StreamReader(fileName, System.Text.Encoding.UTF8))
            {
                return Jss.Deserialize<Object>(tr.ReadToEnd());
            }
        }

        /// <summary>
        /// The ref target is assigned only when Deserialize succeeds; on an exception it keeps its
        /// previous value, and the finally block still closes the reader.
        /// </summary>
        public static void ReadFromFile(ref T objectToDeserialize, string XMLFileName)
        {
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            TextReader myReader = new StreamReader(XMLFileName);
            try
            {
                objectToDeserialize = (T)myXmlSerializer.Deserialize(myReader);
            }
            finally
            {
                myReader.Close();
            }
        }

        public static T ReadFromFile(string XMLFileName)
        {
            TextReader myReader = null;
            try
            {
                XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
                myReader = new StreamReader(XMLFileName);
                // Any failure here, such as a missing file or a document this reader cannot parse,
                // lands in the catch and retries with ReadComplexObjectFromFile, so the caller
                // sees the exception from that second attempt if it also fails.
                return (T)myXmlSerializer.Deserialize(myReader);
            }
            catch
            {
                return ReadComplexObjectFromFile(XMLFileName);
            }
            finally
            {
                // The finally block runs after the fallback has returned, so the first reader is
                // closed in both outcomes; it stays null when the XmlSerializer constructor or the
                // StreamReader itself threw.
                if (myReader != null)
                    myReader.Close();
            }
        }

        /// <summary>
        /// Reads the file as text with StreamReader's encoding detection, then re-encodes it as
        /// UTF-8 bytes, so the serializer parses a byte stream instead of a TextReader.
        /// </summary>
        public static T ReadComplexObjectFromFile(string XMLFileName)
        {
            string xmlString = null;

            using (FileStream SourceStream = File.OpenRead(XMLFileName))
            {
                using (StreamReader reader = new StreamReader(SourceStream))
                {
                    xmlString = reader.ReadToEnd();
                }
            }
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString));
            return (T)myXmlSerializer.Deserialize(ms);
        }


        public static void ReadFromString(ref T objectToDeserialize, string DataStringOfSerializeObject)
        {
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            TextReader myReader = new StringReader(DataStringOfSerializeObject);
            try
            {
                objectToDeserialize = (T)myXmlSerializer.Deserialize(myReader);
            }
            finally
            {
                myReader.Close();
            }
        }

        public static T ReadFromString(string DataStringOfSerializeObject)
        {
            // Success overwrites this start value; a failure in Deserialize propagates once the
            // finally block has closed the reader, so bad input throws instead of returning
            // default(T).
            T objectToDeserialize = default(T);
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            TextReader myReader = new StringReader(DataStringOfSerializeObject);
            try
            {
                objectToDeserialize = (T)myXmlSerializer.Deserialize(myReader);
            }
            finally
            {
                myReader.Close();
            }

            return objectToDeserialize;
        }

        public static T ReadFromStream(Stream DataStreamOfSerializeObject)
        {
            XmlSerializer myXmlSerializer = new XmlSerializer(typeof(T));
            // Rewinds first so the whole stream is read wherever the caller left it; the stream
            // must therefore support seeking, and it is not closed here.
            DataStreamOfSerializeObject.Position = 0;
            return (T)myXmlSerializer.Deserialize(DataStreamOfSerializeObject);
        }

        public static T ReadFromByteArray(byte[] DataOfSerializeObject)
        {
            MemoryStream DataStreamOfSerializeObject = new MemoryStream(DataOfSerializeObject);
            return ReadFromStream(DataStreamOfSerializeObject);
        }

     
    }
}

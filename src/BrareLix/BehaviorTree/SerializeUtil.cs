/*
 * Converts objects to and from XML text with XmlSerializer, using UTF-8 bytes in a MemoryStream as
 * the intermediate form. On both sides, the type argument T fixes the schema, not the runtime type
 * of the object passed in.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace BrareLix.BehaviorTree {
    public class SerializeUtil {

        // To string.
        private static string UTF8ByteArrayToString(byte[] characters) {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }

        // To byte array.
        private static byte[] StringToUTF8ByteArray(string pXmlString) {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        // Output to an XML string.
        public static string SerializeObject<T>(object pObject) {
            string XmlizedString = null;
            MemoryStream memoryStream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(typeof(T));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            xs.Serialize(xmlTextWriter, pObject);
            // Takes the bytes back from the writer's underlying stream and decodes them into the
            // returned string.
            memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
            XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
            return XmlizedString;
        }

        // Read XML string and parse back into object.
        public static object DeserializeObject<T>(string pXmlizedString) {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            XmlReaderSettings settings = new XmlReaderSettings();
            // A null resolver stops the reader from fetching external entities or DTDs named in
            // the input.
            settings.XmlResolver = null;
            // The result is typed as object, so callers cast it to T.
            return xs.Deserialize(XmlReader.Create(memoryStream, settings));
        }
    }
}

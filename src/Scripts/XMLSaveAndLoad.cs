/*
 * Provides generic XML persistence: Save writes this instance with an XmlSerializer built for T,
 * and the static Load reads a T back from a file.
 */
using System.Xml;
using System.IO;
using System.Xml.Serialization;


public class XMLSaveAndLoad<T>
{
    public XMLSaveAndLoad()
    {
    }

    public void Save(string path)
    {

        XmlSerializer serializer = new XmlSerializer(typeof(T));
        // FileMode.Create overwrites any existing file.
        using (FileStream stream = new FileStream(path, FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }

    }

    public static T Load(string path)
    {
        var serializer = new XmlSerializer(typeof(T));
        // FileMode.Open throws if the file does not exist.
        using (var stream = new FileStream(path, FileMode.Open))
        {
            var settings = new XmlReaderSettings();
            // DTD processing is disabled and no external resolver is used while reading.
            settings.ProhibitDtd = true;
            settings.XmlResolver = null;
            using (var reader = XmlReader.Create(stream, settings))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}

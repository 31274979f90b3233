/*
 * Reads back the AvailableUpdates.xml document. PlatformUpdates maps its Applicable_Updates root
 * and the Available_Updates element beneath it, whose Update element becomes an UpdateInfo.
 * DeserializeObject builds an XmlSerializer for the requested type on each call and deserializes
 * the given string.
 */
using System.IO;
using System.Xml.Serialization;
using QuadaRo.Update.Services;

namespace QuadaRo.Update.Utils
{
    /// <summary>
    /// AvailableUpdates.xml as FileOperations.WriteAvailableUpdatesFile writes it.
    /// </summary>
    [XmlRoot("Applicable_Updates")]
    public class PlatformUpdates
    {
        [XmlElement("Available_Updates")]
        public ServerUpdate ServerUpdate { get; set; }
    }

    public class ServerUpdate
    {
        [XmlElement("Update")]
        public UpdateInfo Update { get; set; }
    }

    public static class AvailableUpdatesXmlHelper
    {
        public static T DeserializeObject<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}

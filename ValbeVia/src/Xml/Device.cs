/*
 * Holds a device's type and communications type as strings, each serialized as an XML element of
 * the same name.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace ValbeVia.Xml
{
    [Serializable]
    public class Device
    {
        public Device()
        {
        }

        [XmlElement("DeviceType")]
        public string DeviceType { get; set; }
        [XmlElement("CommsType")]
        public string CommsType { get; set; }
    }
}

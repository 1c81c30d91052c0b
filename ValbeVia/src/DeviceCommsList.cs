/*
 * XML serialization root for a device communications list, mapping a Devices element of Device
 * entries onto the Device array.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using ValbeVia.Xml;

[System.Xml.Serialization.XmlRootAttribute("DeviceCommsList")]
[System.SerializableAttribute()]
public class DeviceCommsList
{

    [System.Xml.Serialization.XmlArrayAttribute("Devices")]
    [System.Xml.Serialization.XmlArrayItemAttribute("Device", typeof(Device))]
    public Device[] Device { get; set; }
}

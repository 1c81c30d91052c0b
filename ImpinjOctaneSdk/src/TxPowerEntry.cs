/*
 * Maps an LLRP code to a dBm value, and XmlSerializer writes both as attributes rather than
 * elements.
 */
using System;
using System.Xml.Serialization;

namespace Impinj.OctaneSdk
{
    public class TxPowerEntry
    {
        #region PublicMembers
        [XmlAttribute]
        public Int32 LlrpCode { get; set; }

        [XmlAttribute]
        public Double Dbm { get; set; }
        #endregion
    }
}

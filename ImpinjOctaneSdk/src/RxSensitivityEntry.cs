using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// A supported Receiver Sensitivity value.
    /// </summary>
    public class RxSensitivityEntry
    {
        //======================================
        // Fields
        //======================================
        private int _LlrpCode;

        /// <summary>
        /// Both fields start at 0 because the runtime zero-initializes them, so the parameterless
        /// constructor that XmlSerializer requires needs no body.
        /// </summary>
        private int _Dbm;

        //======================================
        // Methods: Public C#
        //======================================
        /// <summary>
        /// Creates a new instance of the RxSensitivityEntry class.
        /// Defaults:
        ///   LlrpCode: 0
        ///   Dbm: 0
        /// </summary>
        public RxSensitivityEntry()
        {
        }

        //======================================
        // Properties: Public
        //======================================
        /// <summary>
        /// Gets or sets the raw LLRP code.
        /// </summary>
        [XmlAttribute]
        public int LlrpCode
        {
            get { return this._LlrpCode; }
            set { this._LlrpCode = value; }
        }

        /// <summary>
        /// Gets or sets the dBm value for this receiver sensitivity.
        /// </summary>
        [XmlAttribute]
        public int Dbm
        {
            // Whole dBm only, since a fractional value in XML cannot be read into an int.
            get { return this._Dbm; }
            set { this._Dbm = value; }
        }
    }
}

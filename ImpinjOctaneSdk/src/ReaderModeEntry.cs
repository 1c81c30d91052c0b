using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// A supported Reader Mode value.
    /// </summary>
    public class ReaderModeEntry
    {
        //======================================
        // Fields
        //======================================
        private int _LlrpCode;

        private ReaderMode _Mode;

        private string _Description;

        //======================================
        // Methods: Public C#
        //======================================
        /// <summary>
        /// Creates a new instance of the ReaderModeEntry class.
        /// Defaults:
        ///   LlrpCode: 0
        ///   Description: string.Empty
        /// </summary>
        public ReaderModeEntry()
        {
            // A new entry, or one loaded from XML without a Description attribute, holds an empty
            // string rather than null.
            this.Description = string.Empty;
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
        /// Gets or sets the reader mode.
        /// </summary>
        [XmlAttribute]
        public ReaderMode Mode
        {
            // Saved by enum member name, so renaming a ReaderMode member stops older XML from
            // loading.
            get { return this._Mode; }
            set { this._Mode = value; }
        }

        /// <summary>
        /// Gets or sets the human-friendly decription of this reader operating mode.
        /// </summary>
        [XmlAttribute]
        public string Description
        {
            get { return this._Description; }
            // Null is accepted. XmlSerializer then omits the attribute, and the entry reads back
            // as empty.
            set { this._Description = value; }
        }
    }
}

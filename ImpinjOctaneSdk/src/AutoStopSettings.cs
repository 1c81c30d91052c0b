using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Linq;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Collection of settings that support Autostop mode operation.
    /// </summary>
    public class AutoStopSettings
    {
        //======================================
        // Fields
        //======================================
        private AutoStopMode _Mode;

        private int _GpiPortNumber;

        private bool _GpiLevel;

        private int _DurationInMs;

        //======================================
        // Methods: Public C#
        //======================================
        /// <summary>
        /// Creates a new instance of the AutoStopSettings class.
        /// 
        /// Defaults:
        ///   Mode: None
        ///   GpiPortNumber: 0
        ///   GpiLevel: False
        ///   DurationInMs: 0
        /// </summary>		
        public AutoStopSettings()
        {
            // XmlSerializer calls this constructor before reading attributes, so any attribute
            // missing from loaded XML keeps the value set here.
            this.Mode          = AutoStopMode.None;
            this.GpiPortNumber = 0;
            this.GpiLevel      = false;
            this.DurationInMs  = 0;
        }

        /// <summary>
        /// Creates a new instance of the AutoStopSettings class.
        /// Copies the values from another instance.
        /// </summary>
        /// <param name="autoStopSettings">The AutoStopSettings.to clone</param>
        public AutoStopSettings(AutoStopSettings autoStopSettings)
        {
            // All four values are value types, so the clone shares nothing with the source, and
            // any new property must be copied here too. A null argument throws
            // NullReferenceException.
            this.Mode = autoStopSettings.Mode;
            this.GpiPortNumber = autoStopSettings.GpiPortNumber;
            this.GpiLevel = autoStopSettings.GpiLevel;
            this.DurationInMs = autoStopSettings.DurationInMs;
        }


        //======================================
        // Properties: Public
        //======================================
        /// <summary>
        /// Gets or sets the autostop mode.
        /// </summary>
        [XmlAttribute]
        public AutoStopMode Mode
        {
            // Written as the enum member's name, so renaming a member stops XML saved with the old
            // name from loading.
            get { return this._Mode; }
            set { this._Mode = value; }
        }

        /// <summary>
        /// Gets or sets the GPI port number to monitor for an autostop 
        /// trigger event.
        /// 
        /// Supported Values: 1 - 4
        /// Defaults: 0
        /// </summary>
        [XmlAttribute]
        public int GpiPortNumber
        {
            get { return this._GpiPortNumber; }
            set { this._GpiPortNumber = value; }
        }

        /// <summary>
        /// Gets or sets the digital input level that shall trigger 
        /// the start/stop event.
        /// 
        /// Supported Values:
        ///   True  = The trigger occurs when the digital input goes high.
        ///   False = The trigger occurs when the digital input goes low.
        /// Defaults: False
        /// </summary>
        [XmlAttribute]
        public bool GpiLevel
        {
            get { return this._GpiLevel; }
            set { this._GpiLevel = value; }
        }

        /// <summary>
        /// Gets or sets the trigger duration in milliseconds.
        /// 
        /// Supported Values: 0 - 3600000
        ///   0 = Infinite
        ///  >0 = milliseconds
        /// Defaults: 0
        /// </summary>
        [XmlAttribute]
        public int DurationInMs
        {
            // Example: 3600000, the largest supported value, is 60 × 60 × 1000 ms, or one hour. A
            // value of 0 means no time limit, not an immediate stop.
            get { return this._DurationInMs; }
            set { this._DurationInMs = value; }
        }
    }
}

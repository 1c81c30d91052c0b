/*
 * Holds one sensor tag's displayed state (EPC, enabled sensors, flags word, read count and sample
 * interval) and raises PropertyChanged so bound views refresh. The TagType property derives the
 * type from the EPC on each read by matching prefixes in ProgramConstants.PCHeaderDictionary. That
 * type gates the locate button and the PCT200-only buttons. Setting Flags recomputes IsLocating
 * and IsSensing from bits that differ by series, so the EPC has to be in place before Flags is
 * assigned.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace ValbeVia.Wrappers
{
    public class TagInfoWrapper : INotifyPropertyChanged
    {
        private string _epcNumber;
        /// <summary>
        /// Read by IsTagSensing and by the old-100 branch of IsTagLocating; the main constructor
        /// sets it from the EPC and the copy constructor copies it.
        /// </summary>
        private ProgramConstants.PrivevelTagType _tagType;  
        private ProgramConstants.TagSensors _enabledSensors;  
        private ushort _flags;
        private bool _isLocating;
        private bool _isSensing;
        private uint _readCount;
        private ushort _sampleInterval;
        private string _data;

        internal ushort FlagLocation;

        public TagInfoWrapper(string epc, ProgramConstants.TagSensors tagSensors, ushort flags, ushort sensorIntvl, 
                              string data = "", ushort flagLocation = 0)
        {
            // Epc is assigned before Flags because the Flags setter recomputes IsLocating through
            // TagType, which comes from the EPC; in the other order the flags would be judged
            // against an UNKNOWN type.
            this.Epc = epc;
            this._tagType = GetTagTypeFromEPC(epc);
            this.EnabledSensors = tagSensors;
            this.Flags = flags;
            // Written to the field directly, so the first read counts as 1 without a ReadCount
            // notification; the sample interval is likewise set silently.
            this._readCount = 1;
            this._sampleInterval = sensorIntvl;
            this.Data = data;
            this.FlagLocation = flagLocation;
        }

        /// <summary>
        /// Copies identity and counters; EnabledSensors and Flags go through their setters after
        /// _epcNumber is set, so the copy's IsLocating and IsSensing are recomputed.
        /// </summary>
        public TagInfoWrapper(TagInfoWrapper tagInfoWrapper)
        {
            this._epcNumber = tagInfoWrapper._epcNumber;
            this._tagType = tagInfoWrapper._tagType;
            this.EnabledSensors = tagInfoWrapper._enabledSensors;
            this.Flags = tagInfoWrapper._flags;
            this._readCount = tagInfoWrapper._readCount;
            this._sampleInterval = tagInfoWrapper._sampleInterval;
            this.FlagLocation = tagInfoWrapper.FlagLocation;
        }

        public string Epc
        {
            get
            {
                return _epcNumber;
            }
            set
            {
                if (_epcNumber == value) return;
                _epcNumber = value;
                RaisePropertyChanged("Epc");
            }
        }
        
        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Unlike the other setters this one raises no PropertyChanged.
                if (_data == value) return;
                _data = value;
            }
        }

        public ProgramConstants.PrivevelTagType TagType
        {
            get
            {
                // Recomputed on every read by scanning the header prefixes and never announced
                // through PropertyChanged; it changes only when Epc does.
                return GetTagTypeFromEPC(this._epcNumber);
            }
        }
        
        public uint ReadCount
        {
            get
            {
                return _readCount;
            }
            set
            {
                if (_readCount == value) return;
                _readCount = value;
                RaisePropertyChanged("ReadCount");
            }
        }

        public ProgramConstants.TagSensors EnabledSensors
        {
            get
            {
                return _enabledSensors;
            }
            set
            {
                if (_enabledSensors == value) return;
                _enabledSensors = value;
                RaisePropertyChanged("EnabledSensors");
            }
        }        

        public ushort Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                if (_flags == value) return;
                _flags = value;
                // The derived states are updated before the Flags notification, so a handler for
                // Flags already sees matching IsLocating and IsSensing values.
                this.IsLocating = this.IsTagLocating();
                this.IsSensing = this.IsTagSensing();
                RaisePropertyChanged("Flags");
            }
        }

        public bool IsLocating
        {
            get
            {
                return _isLocating;
            }
            set
            {
                if (_isLocating == value) return;
                _isLocating = value;
                RaisePropertyChanged("IsLocating");
            }
        }

        public bool IsSensing
        {
            get
            {
                return _isSensing;
            }
            set
            {
                if (_isSensing == value) return;
                _isSensing = value;
                RaisePropertyChanged("IsSensing");
            }
        }

        public ushort SensorSampleInterval
        {
            get
            {
                return _sampleInterval;
            }
            set
            {
                if (_sampleInterval == value) return;
                _sampleInterval = value;
                RaisePropertyChanged("SensorSampleInterval");
            }
        }

        public bool EnableLocateButton 
        { 
            get 
            {
                // True for any EPC whose prefix matches a known header, whatever its series.
                return IsPrivevelTag;
            } 
        }

        public bool EnablePCTButtons
        {
            get
            {
                return ( IsStartEraseUpdateSetCompatible );
            }
        }

        // Is privevel tag check from epc
        public bool IsPrivevelTag
        {
            get
            {
                return EPCContainsPCHeader(_epcNumber);
            }
        }
        
        // is tag type compatible with update, start and erase methods
        public bool IsStartEraseUpdateSetCompatible
        {
            get
            {
                return ( this.TagType == ProgramConstants.PrivevelTagType.PCT200 );                
            }
        }       
        
        // Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool IsTagSensing()
        {
            // Sensing is bit 0 of the flags word and applies only when _tagType is PCT200; every
            // other type reports false.
            if (_tagType != ProgramConstants.PrivevelTagType.PCT200) return false;
            if ((_flags & 0x0001) == 0x0001) return true;
            return false;
        }

        /// <summary>
        /// Each series keeps its locate bit in a different place: bit 0 for the old 100 and 100
        /// series, and bit 2 (0x0004) for the 200 series. For example, flags 0x0005 on a PCT200 tag
        /// give locating true. The old-100 branch tests the _tagType field; the others use the
        /// EPC-derived TagType.
        /// </summary>
        private bool IsTagLocating()
        {
            // old PCT100 tags had a different flag
            if (_tagType == ProgramConstants.PrivevelTagType.PCTOLD100)
            {
                if ((_flags & 0x0001) == 0x0001) return true;
                return false;
            }

            // 100 series tags locating... currently set at memory location 2 bit 0
            if (this.TagType == ProgramConstants.PrivevelTagType.PCT100)
            {
                if ((_flags & 0x0001) == 0x0001) return true;
                return false;
            }

            // 200 series
            if (this.TagType == ProgramConstants.PrivevelTagType.PCT200)
            {
                if ((_flags & 0x0004) == 0x0004) return true;
                return false;
            }

            return false;
        }

        public static ProgramConstants.PrivevelTagType GetTagTypeFromEPC(string epc)
        {
            try
            {
                // Takes the first dictionary key the EPC starts with, so if one header were a
                // prefix of another, enumeration order would decide the type.
                foreach (var pre in ProgramConstants.PCHeaderDictionary.Keys)
                {
                    if (epc.StartsWith(pre))
                    {
                        return ProgramConstants.PCHeaderDictionary[pre];
                    }
                }

                return ProgramConstants.PrivevelTagType.UNKNOWN;
            }
            catch(Exception ex)
            {
                // A null EPC makes StartsWith throw, which lands here, so null yields UNKNOWN
                // rather than an exception.
                return ProgramConstants.PrivevelTagType.UNKNOWN;
            }
        }

        public static bool EPCContainsPCHeader(string epc)
        {
            if (GetTagTypeFromEPC(epc) == ProgramConstants.PrivevelTagType.UNKNOWN)
                return false;
            else
                return true;
        }
    }
}

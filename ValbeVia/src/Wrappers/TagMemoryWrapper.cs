/*
 * Holds one displayed row of decoded tag memory: word number, byte address, raw data, description
 * and translated value, all as strings. Each setter compares the new text with the stored one by
 * string equality. Only on a change does it store the value and raise PropertyChanged with the
 * property's name, so bound grid cells refresh without redundant notifications. The memory classes
 * fill these rows through object initializers.
 */
using System.ComponentModel;

namespace ValbeVia.Wrappers
{
    public class TagMemoryWrapper : INotifyPropertyChanged
    {
        private string _wordNumber;
        private string _wordAddress;
        private string _wordData;
        private string _description;
        private string _translatedValue;

        public string WordNumber
        {
            get
            {
                return _wordNumber;
            }
            set
            {
                // Assigning the same text again, or null over null, returns here without raising
                // an event.
                if (_wordNumber == value) return;
                _wordNumber = value;
                RaisePropertyChanged("WordNumber");
            }
        }

        public string WordAddress
        {
            get
            {
                return _wordAddress;
            }
            set
            {
                if (_wordAddress == value) return;
                _wordAddress = value;
                RaisePropertyChanged("WordAddress");
            }
        }

        public string WordData
        {
            get
            {
                return _wordData;
            }
            set
            {
                if (_wordData == value) return;
                _wordData = value;
                RaisePropertyChanged("WordData");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description == value) return;
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        public string TranslatedValue
        {
            get
            {
                return _translatedValue;
            }
            set
            {
                if (_translatedValue == value) return;
                _translatedValue = value;
                RaisePropertyChanged("TranslatedValue");
            }
        }
             

        // Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when a handler is subscribed; with none attached, a setter just
        /// updates its field.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds application-wide static state shared across windows: the reader connection type, the found
 * devices and a flag for whether settings are set.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace ValbeVia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public enum CommTypes
        {
           Motorola = 0,
           Impinj = 1,
           LLRP = 2,
        }

        public static CommTypes SelectedCommType = CommTypes.LLRP;  //Default it

        //Application wide globals
        public static DeviceCommsList _deviceComms = null;
        /// <summary>
        /// Starts as null, so any code that reads it before it is assigned must check for null.
        /// </summary>
        public static ObservableCollection<string> devices = null;
        public static bool settingsSet = false;

    }

   
}

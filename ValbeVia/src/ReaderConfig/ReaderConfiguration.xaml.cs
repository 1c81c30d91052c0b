/*
 * Dialog for the reader's power, RF mode and inventory settings, one constructor a back end. For
 * LLRP it reads the capabilities and the current configuration through LlrpManager (RF modes are
 * listed with ModeTableEntry from the capabilities' XML) and saves with SetReaderConfiguration; for
 * Impinj it changes the Settings it was given, in place; for Motorola it fills the Motorola_
 * properties, which the caller applies. ReturnMessage is "Saved" after a save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Impinj.OctaneSdk;
using Org.LLRP.LTK.LLRPV1;
using ValbeVia.LLRP;
using ValbeVia.Logging;

namespace ValbeVia.ReaderConfig
{
    public partial class ReaderConfiguration : Window
    {
        /// <summary>
        /// Chosen by whichever constructor ran and never changed afterwards; Button_Save_Click
        /// switches on it to decide where the edited values go.
        /// </summary>
        private enum Backend { LLRP, Impinj, Motorola }

        private readonly Backend _backend;
        private readonly ILogger _logger = LogManager.GetCurrentLogger();

        #region Constructors
        /// <summary>
        /// LLRP: the choices and current values come from the reader through LlrpManager.
        /// </summary>
        public ReaderConfiguration()
        {
            _backend = Backend.LLRP;
            InitializeComponent();
            DataContext = this;
            // The reply is posted to the window's dispatcher so that ShowCapabilities, which fills
            // the bound collections, runs on the UI thread. The chain is capabilities, then
            // ShowCapabilities, then the configuration request, then ShowConfiguration.
            LlrpManager.Instance.GetCapability(capabilities => Dispatcher.BeginInvoke(new Action(() => ShowCapabilities(capabilities))));
        }

        /// <summary>
        /// Keeps references to the three objects it is given, and Save writes into those same
        /// objects, so the caller sees the edits. PowerChoices stays empty unless AddToPwrDict is
        /// called.
        /// </summary>
        public ReaderConfiguration(Symbol.RFID3.Antennas.Config config, List<Symbol.RFID3.RFModeTableEntry> rfModes,
            Symbol.RFID3.Antennas.RFMode rfMode, Symbol.RFID3.Antennas.SingulationControl singulationControl)
        {
            _backend = Backend.Motorola;
            InitializeComponent();
            DataContext = this;
            Motorola_AntConfig = config;
            Motorola_AntRFMode = rfMode;
            Motorola_AntSingCtrl = singulationControl;
            foreach (var mode in rfModes)
                ModeChoices.Add($"Mode {mode.ModeIdentifier}: {mode.Modulation}, BDR {mode.BdrValue}, PIE {mode.PieValue}, Tari {mode.MinTariValue}");
            PowerIndex = config.TransmitPowerIndex;
            // The RF mode's table index is used both as the selected position in ModeChoices and
            // as the value saved back to TableIndex.
            ModeIndex = (int)rfMode.TableIndex;
            Session = (int)singulationControl.Session;
            TagPopulation = singulationControl.TagPopulation;
            TagTransitTime = singulationControl.TagTransitTime;
        }

        public ReaderConfiguration(Settings settings, List<ReaderModeEntry> rfModes)
        {
            _backend = Backend.Impinj;
            InitializeComponent();
            DataContext = this;
            Impinj_Settings = settings;
            _impinjModes = rfModes;
            foreach (var mode in rfModes)
                ModeChoices.Add($"Mode {mode.LlrpCode}: {mode.Description}");
            // FindIndex gives -1 when settings.RfMode is not in the list, and Save then leaves
            // RfMode unchanged.
            ModeIndex = rfModes.FindIndex(m => m.LlrpCode == settings.RfMode);
            Session = settings.Session;
            TagPopulation = settings.TagPopulationEstimate;
            // The power comes from the first enabled antenna only, and is null when none is
            // enabled. AddToPwrDict compares against it to preselect a power choice.
            _impinjPower = settings.Antennas.FirstOrDefault(a => a.IsEnabled)?.TxPowerInDbm;
        }
        #endregion

        #region Properties
        private readonly List<ReaderModeEntry> _impinjModes;
        private double? _impinjPower;

        /// <summary>
        /// Only Button_Save_Click changes this, so closing the window any other way leaves
        /// "Cancelled".
        /// </summary>
        public string ReturnMessage { get; private set; } = "Cancelled";
        public Symbol.RFID3.Antennas.Config Motorola_AntConfig { get; private set; }
        public Symbol.RFID3.Antennas.RFMode Motorola_AntRFMode { get; private set; }
        public Symbol.RFID3.Antennas.SingulationControl Motorola_AntSingCtrl { get; private set; }
        public Settings Impinj_Settings { get; private set; }

        /// <summary>
        /// Power choices by table index, shown in dBm.
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> PowerChoices { get; } = new ObservableCollection<KeyValuePair<int, string>>();
        public ObservableCollection<string> ModeChoices { get; } = new ObservableCollection<string>();

        /// <summary>
        /// These properties raise no change notifications, so new values reach the bindings only
        /// through Refresh.
        /// </summary>
        public int PowerIndex { get; set; }
        public int ModeIndex { get; set; }
        public int Session { get; set; }
        public int TagPopulation { get; set; }
        public int TagTransitTime { get; set; }
        public bool EnableFilter { get; set; }
        public string Mask { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Adds one power choice; the power is in hundredths of a dBm, so 3000 shows as 30.00 dBm.
        /// </summary>
        public void AddToPwrDict(int index, int powerInHundredthsDbm)
        {
            PowerChoices.Add(new KeyValuePair<int, string>(index, (powerInHundredthsDbm / 100.0).ToString("F2") + " dBm"));
            // The table value is compared in hundredths with a tolerance of under 1. For example,
            // a stored 30.0 dBm gives 3000, which matches 3000 exactly. If several entries match,
            // the last one added wins.
            if (_impinjPower.HasValue && Math.Abs(_impinjPower.Value * 100 - powerInHundredthsDbm) < 1)
                PowerIndex = index;
            Refresh();
        }

        private void Refresh()
        {
            // Setting DataContext to the same object again would not make WPF re-read the
            // bindings, so it is cleared first and then reassigned.
            DataContext = null;
            DataContext = this;
        }

        /// <summary>
        /// LLRP: lists the power table and the RF modes, then asks for the current configuration.
        /// </summary>
        private void ShowCapabilities(MSG_GET_READER_CAPABILITIES_RESPONSE capabilities)
        {
            // Without capabilities the lists stay empty and the current configuration is never
            // requested.
            if (capabilities == null)
            {
                _logger.Warn("Reader capabilities not received.");
                return;
            }
            // A missing table gives no power choices. Each key is the table Index, which is the
            // same number ShowConfiguration reads from RFTransmitter.TransmitPower, and the value
            // is divided by 100 as in AddToPwrDict.
            foreach (var power in capabilities.RegulatoryCapabilities?.UHFBandCapabilities?.TransmitPowerLevelTableEntry ?? new PARAM_TransmitPowerLevelTableEntry[0])
                PowerChoices.Add(new KeyValuePair<int, string>(power.Index, (power.TransmitPowerValue / 100.0).ToString("F2") + " dBm"));
            // Modes are found by local name in the message's XML, so any namespace is ignored, and
            // they are listed in document order.
            foreach (XElement entry in XElement.Parse(capabilities.ToString()).Descendants().Where(e => e.Name.LocalName == "C1G2UHFRFModeTableEntry"))
                ModeChoices.Add(new ModeTableEntry(entry).GetString());
            // The configuration is requested only after the choices exist, so the indexes it sets
            // have entries to point to.
            LlrpManager.Instance.GetConfiguration(config => Dispatcher.BeginInvoke(new Action(() => ShowConfiguration(config))));
        }

        private void ShowConfiguration(MSG_GET_READER_CONFIG_RESPONSE config)
        {
            // Only the first antenna configuration is read; the others are ignored for display.
            PARAM_AntennaConfiguration antenna = config?.AntennaConfiguration?.FirstOrDefault();
            var inventory = antenna?.AirProtocolInventoryCommandSettings?.OfType<PARAM_C1G2InventoryCommand>().FirstOrDefault();
            if (antenna?.RFTransmitter != null)
                PowerIndex = antenna.RFTransmitter.TransmitPower;
            if (inventory != null)
            {
                // Any part missing from the reply falls back to 0.
                ModeIndex = inventory.C1G2RFControl?.ModeIndex ?? 0;
                Session = inventory.C1G2SingulationControl?.Session?.ToInt() ?? 0;
                TagPopulation = inventory.C1G2SingulationControl?.TagPopulation ?? 0;
                TagTransitTime = (int)(inventory.C1G2SingulationControl?.TagTransitTime ?? 0);
                var mask = inventory.C1G2Filter?.FirstOrDefault()?.C1G2TagInventoryMask;
                // The filter shows as enabled only when the first C1G2Filter carries a tag
                // inventory mask, and Mask is that mask's bits as hex.
                EnableFilter = mask != null;
                Mask = mask?.TagMask?.ToHexString() ?? string.Empty;
            }
            Refresh();
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            switch (_backend)
            {
                case Backend.LLRP:
                    var settings = new LlrpManager.ReaderSettings
                    {
                        TxPowerIndex = PowerIndex, ModeIndex = ModeIndex, Session = Session, TagPopEst = TagPopulation,
                        TagTransitTime = TagTransitTime, EnableFilter = EnableFilter, Mask = Mask,
                    };
                    // The callback only logs the outcome; the window closes right away without
                    // waiting, so ReturnMessage becomes "Saved" even if the set times out.
                    LlrpManager.Instance.SetReaderConfiguration(settings, ok => _logger.Info("Reader configuration {0}.", ok ? "set" : "timed out"));
                    break;
                case Backend.Impinj:
                    // Guards against the -1 from FindIndex, or any other index outside the mode
                    // list.
                    if (ModeIndex >= 0 && ModeIndex < _impinjModes.Count)
                        Impinj_Settings.RfMode = (uint)_impinjModes[ModeIndex].LlrpCode;
                    Impinj_Settings.Session = (ushort)Session;
                    Impinj_Settings.TagPopulationEstimate = (ushort)TagPopulation;
                    // If no key matches, FirstOrDefault gives a default pair whose Value is null,
                    // and in that case the antennas keep their power.
                    string power = PowerChoices.FirstOrDefault(p => p.Key == PowerIndex).Value;
                    if (power != null)
                        foreach (var antenna in Impinj_Settings.Antennas.Where(a => a.IsEnabled))
                            antenna.TxPowerInDbm = double.Parse(power.Split(' ')[0]);
                    break;
                case Backend.Motorola:
                    // Writes into the objects passed to the constructor; this dialog does not send
                    // them to the reader.
                    Motorola_AntConfig.TransmitPowerIndex = (ushort)PowerIndex;
                    Motorola_AntRFMode.TableIndex = (uint)ModeIndex;
                    Motorola_AntSingCtrl.Session = (Symbol.RFID3.SESSION)Session;
                    Motorola_AntSingCtrl.TagPopulation = (ushort)TagPopulation;
                    Motorola_AntSingCtrl.TagTransitTime = (ushort)TagTransitTime;
                    break;
            }
            // Set for every back end, including LLRP, whose result is only logged.
            ReturnMessage = "Saved";
            Close();
        }
    }
}

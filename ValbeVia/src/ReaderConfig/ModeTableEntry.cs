/*
 * Builds one radio-mode description from an XML element and formats it as a one-line summary, used
 * when listing a reader's supported modes.
 */
using System;
using System.Xml.Linq;
using ValbeVia.Logging;

namespace ValbeVia.ReaderConfig
{
    public class ModeTableEntry
    {
        private int _modeId;
        private string _drValue;
        private bool _epcConf;
        private string _mValue;
        private string _flModulation;
        private string _spectralMask;
        private int _bdr;
        private int _pie;
        private int _minTari;
        private int _maxTari;
        private int _stepTari;

        /// <summary>
        /// Field initializers run before the constructor body, so the logger is ready for the catch
        /// block.
        /// </summary>
        private ILogger _logger = LogManager.GetCurrentLogger();

        /// <summary>
        /// Child elements are looked up in the element's own namespace. A missing numeric or
        /// boolean child makes the nullable's Value throw; the exception is logged, fields read
        /// earlier keep their values and the rest stay at their defaults. Missing string children
        /// become null.
        /// </summary>
        public ModeTableEntry(XElement xEl)
        {
            var ns = xEl.Name.Namespace;
            try
            {
                _modeId = ((int?)xEl.Element(ns + "ModeIdentifier")).Value;
                _drValue = (string)xEl.Element(ns + "DRValue");
                _epcConf = ((bool?)xEl.Element(ns + "EPCHAGTCConformance")).Value;
                _mValue = (string)xEl.Element(ns + "MValue");
                _flModulation = (string)xEl.Element(ns + "ForwardLinkModulation");
                _spectralMask = (string)xEl.Element(ns + "SpectralMaskIndicator");
                _bdr = ((int?)xEl.Element(ns + "BDRValue")).Value;
                _pie = ((int?)xEl.Element(ns + "PIEValue")).Value;
                _minTari = ((int?)xEl.Element(ns + "MinTariValue")).Value;
                _maxTari = ((int?)xEl.Element(ns + "MaxTariValue")).Value;
                _stepTari = ((int?)xEl.Element(ns + "StepTariValue")).Value;
            }
            catch (Exception e)
            {
                _logger.Exception(e, "Exception caught creating ModeTableEntry");
            }

        }

        /// <summary>
        /// Fields appear in the order ID, modulation, PIE, DR, minimum, maximum and step Tari, M,
        /// then BDR. A null string field prints as empty text.
        /// </summary>
        public string GetString()
        {
            return string.Format(
                "Mode {0}: MODULATION_{1},{2},{3},{4},{5},{6},{7},{8}",
                _modeId,
                _flModulation,
                _pie,
                _drValue,
                _minTari,
                _maxTari,
                _stepTari,
                _mValue,
                _bdr);
        }

    }
}

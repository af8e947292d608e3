/*
 * Holds pump-level identity and language settings together with the array of channel settings that
 * PumpConfiguration serializes under the Pump element. The strings start empty, while Channels
 * stays null until it is assigned.
 */
using System;
using System.Xml.Serialization;

namespace Calbedor.Cydevio.PumpControl
{
    public class PumpConfigurationData
    {
        #region Public Instance Constructors

        public PumpConfigurationData()
        {
            FirmwareVersion = String.Empty;
            Name = String.Empty;
            SerialNumber = String.Empty;
        }

        #endregion

        #region Private Instance Member Variables

        private Enumerators.PumpLanguage language;

        #endregion

        #region Public Instance Properties

        /// <summary>
        /// Serialized as a Channels element that wraps one entry per channel.
        /// </summary>
        [XmlArray("Channels")]
        public ChannelConfigurationData[] Channels { get; set; }
        public string FirmwareVersion { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// Exposed as an int so the XML stores a number. The setter casts without checking, so an
        /// integer that matches no PumpLanguage member is still stored.
        /// </summary>
        public int Language
        {
            get
            {
                return (int)language;
            }
            set
            {
                language = (Enumerators.PumpLanguage)value;
            }
        }

        #endregion
    }
}

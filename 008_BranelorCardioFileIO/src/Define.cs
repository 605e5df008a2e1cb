namespace Branelor.CardioFileIO
{
    /// <summary>
    /// cardioTOOL specific definitions.
    /// </summary>
    public static class Define
    {
        /// <summary>
        /// The root element of a settings template file.
        /// </summary>
        public const string TemplateToplevelNode = "Cardio2D-Settings";

        /// <summary>
        /// The version attribute of the root element of a settings template file.
        /// </summary>
        public const string TemplateVersionAttr = "Version";

        /// <summary>
        /// The invalid channel id to identify a Max analog channel count
        /// due to the fact this is a non existing ID.
        /// </summary>
        public static int InvalidChID
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// The invalid channel id to identify monitoring/rec files that
        /// are stored with a timestamped file name.
        /// </summary>
        public static int MonitoringRecordingID
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// The maximum number of electrode channels.
        /// </summary>
        public static int MaxElectrodeChannelCount
        {
            get
            {
                return 256;
            }
        }

        /// <summary>
        /// Maximum number of analog channels. This includes all electrode
        /// channels as well as all aux channels.
        /// </summary>
        public static int MaxAnalogChannelCount
        {
            get
            {
                return Define.MaxElectrodeChannelCount + 8;
            }
        }

        /// <summary>
        /// Define the channel offset where the analog aux channels are located.
        /// </summary>
        public static int AuxAnalogChannelOffset
        {
            get
            {
                return Define.MaxElectrodeChannelCount;
            }
        }

        /// <summary>
        /// Every device is equipped with channels for digital inputs. This
        /// channel number defines the offset id for the first digital
        /// input channel.
        /// </summary>
        public static int DigitalChannelID
        {
            get
            {
                return 2 * Define.MaxAnalogChannelCount;
            }
        }

        /// <summary>
        /// The offset of the second devices digital extension port.
        /// </summary>
        public static int DigitalChannelID_B
        {
            get
            {
                return Define.DigitalChannelID + 1;
            }
        }

    }
}

/*
 * Holds the settings for an external stimulator device: its identity numbers, name and serial, the
 * output channel, voltage or current mode, and a two-phase pulse with its timing and sync output.
 * Numeric pulse values are kept as Int64 and exposed a second time as text through the AS
 * properties, which convert with CaldaNor.Convert. Write and Read use those text forms, and they
 * write the identity numbers as 0x-prefixed hex. Each setter records the changed value in
 * LastChangedValue and calls NotifyParameterChange. Reset goes through the setters, while DeepCopy
 * and Read switch Notify off around their bulk changes.
 */
using CaldaNor;
using System;
using System.Xml;

namespace Branelor.CardioFileIO
{
    public class PropertyStimulateExtSTG : Property<PropertyStimulateExtSTG>
    {
        #region private fields ...................................................................................
        /// <summary>
        /// Write always emits this number. Read stores whatever number the file carries, or 1 when
        /// the attribute is missing.
        /// </summary>
        const int cm_version = 1;
        const string cm_xmlELEMENT = "Stimulate";

        /// <summary>
        /// XML names of the stimulator settings
        /// </summary>
        public static class stg_common
        {
            public const string xmlATTRIBUTE_VERSION = "Version";
            public const string xmlELEMENT_DEVICENAME = "DeviceName";
            public const string xmlELEMENT_VENDOR_ID = "VendorID";
            public const string xmlELEMENT_PRODUCT_ID = "ProductID";
            public const string xmlELEMENT_BCD_DEVICE = "BCDDevice";
            public const string xmlELEMENT_SERIALNUMBER = "SerialNumber";
            /// <summary>
            /// This is the same text as the fragment element cm_xmlELEMENT, so the stimulate flag
            /// is a Stimulate child inside Stimulate. The Read loop explains why that child's
            /// closing tag does not end the fragment.
            /// </summary>
            public const string xmlELEMENT_STIMULATE = "Stimulate";
            public const string xmlELEMENT_CURRENT_CHANNEL = "CurrentChannel";
            public const string xmlELEMENT_STG_MODE = "StgMode";
            public const string xmlELEMENT_SYMMETRIC_PULSE = "SymmetricPulse";
            public const string xmlELEMENT_FIRST_PHASE_AMPLITUDE = "FirstPhaseAmplitude";
            public const string xmlELEMENT_FIRST_PHASE_DURATION = "FirstPhaseDuration";
            public const string xmlELEMENT_SECOND_PHASE_AMPLITUDE = "SecondPhaseAmplitude";
            public const string xmlELEMENT_SECOND_PHASE_DURATION = "SecondPhaseDuration";
            public const string xmlELEMENT_INTER_PULSE_INTERVAL = "InterPulseInterval";
            public const string xmlELEMENT_SYNCOUT = "SyncOut";
            public const string xmlELEMENT_SYNCOUT_EXTENSION = "SyncOutExtension";
        }
        /// <summary>
        /// The identity values are Int32 and are stored as hex text. Reset puts -1 in each.
        /// </summary>
        int m_vendorID;
        int m_productID;
        int m_BCDDevice;
        string m_deviceName;
        string m_serialNumber;
        int m_currentChannel;
        bool m_stimulate;
        bool m_syncOut;
        enSTGMode m_stgMode;
        bool m_symmetricPulse;
        /// <summary>
        /// Pulse values are held in the integer form produced by CaldaNor.Convert.Voltage with -9
        /// and by CaldaNor.Convert.Time. The AS properties give the text form.
        /// </summary>
        Int64 m_firstPhaseAmplitude;
        Int64 m_firstPhaseDuration;
        Int64 m_secondPhaseAmplitude;
        Int64 m_secondPhaseDuration;
        Int64 m_interPulseInterval;
        Int64 m_syncOutExtension;
        #endregion private fields

        #region public fields ....................................................................................
        public enum enSTGMode
        {
            Voltage,
            Current
        }

        /// <summary>
        /// There is one member per setting, plus All, which DeepCopy(property, notify) uses to
        /// report a bulk change.
        /// </summary>
        public enum enValue
        {
            All,
            VendorID,
            ProductID,
            BCDDevice,
            DeviceName,
            SerialNumber,
            CurrentChannel,
            Stimulate,
            SyncOut,
            StgMode,
            SymmetricPulse,
            FirstPhaseAmplitude,
            FirstPhaseDuration,
            SecondPhaseAmplitude,
            SecondPhaseDuration,
            InterPulseInterval,
            SyncOutExtension
        }
        /// <summary>
        /// Only this class sets it: each setter sets its own member and DeepCopy(property, notify)
        /// sets All. After Reset it holds SyncOutExtension, the last value Reset assigns.
        /// </summary>
        public PropertyStimulateExtSTG.enValue LastChangedValue { get; private set; }
        #endregion public fields

        #region public properties ................................................................................
        /// <summary>
        /// Every setter here stores the value, records its member and calls NotifyParameterChange.
        /// None compares against the old value, so assigning an unchanged value still makes the
        /// call.
        /// </summary>
        public Int32 VendorID {
            set {
                m_vendorID = value;
                LastChangedValue = enValue.VendorID;
                NotifyParameterChange();
            }
            get {
                return m_vendorID;
            }
        }

        public Int32 ProductID {
            set {
                m_productID = value;
                LastChangedValue = enValue.ProductID;
                NotifyParameterChange();
            }
            get {
                return m_productID;
            }
        }

        public Int32 BCDDevice {
            set {
                m_BCDDevice = value;
                LastChangedValue = enValue.BCDDevice;
                NotifyParameterChange();
            }
            get {
                return m_BCDDevice;
            }
        }

        public String DeviceName {
            set {
                m_deviceName = value;
                LastChangedValue = enValue.DeviceName;
                NotifyParameterChange();
            }
            get {
                return m_deviceName;
            }
        }
        public String SerialNumber {
            set {
                m_serialNumber = value;
                LastChangedValue = enValue.SerialNumber;
                NotifyParameterChange();
            }
            get {
                return m_serialNumber;
            }
        }

        /// <summary>
        /// Reset starts the channel at 1. The setter enforces no range.
        /// </summary>
        public Int32 CurrentChannel {
            set {
                m_currentChannel = value;
                LastChangedValue = enValue.CurrentChannel;
                NotifyParameterChange();
            }
            get {
                return m_currentChannel;
            }
        }

        public bool Stimulate {
            set {
                m_stimulate = value;
                LastChangedValue = enValue.Stimulate;
                NotifyParameterChange();
            }
            get {
                return m_stimulate;
            }
        }
        /// <summary>
        /// This is the text view of Stimulate. Boolean.Parse takes True or False in any case and
        /// throws FormatException on other text, leaving Stimulate unchanged.
        /// </summary>
        public String StimulateAS {
            set {
                Stimulate = Boolean.Parse( value );
            }
            get {
                return Stimulate.ToString();
            }
        }

        public bool SyncOut {
            set {
                m_syncOut = value;
                LastChangedValue = enValue.SyncOut;
                NotifyParameterChange();
            }
            get {
                return m_syncOut;
            }
        }
        public String SyncOutAS {
            set {
                SyncOut = Boolean.Parse( value );
            }
            get {
                return SyncOut.ToString();
            }
        }

        public enSTGMode StgMode {
            set {
                m_stgMode = value;
                LastChangedValue = enValue.StgMode;
                NotifyParameterChange();
            }
            get {
                return m_stgMode;
            }
        }
        public String StgModeAS {
            set {
                // Enum.Parse is case-sensitive here, so "voltage" throws ArgumentException. It
                // also accepts a numeric string, for example "1" gives Current.
                StgMode = (enSTGMode)Enum.Parse( typeof( enSTGMode ), value );
            }
            get {
                return StgMode.ToString();
            }
        }

        public bool SymmetricPulse {
            set {
                m_symmetricPulse = value;
                LastChangedValue = enValue.SymmetricPulse;
                NotifyParameterChange();
            }
            get {
                return m_symmetricPulse;
            }
        }
        public String SymmetricPulseAS {
            set {
                SymmetricPulse = Boolean.Parse( value );
            }
            get {
                return SymmetricPulse.ToString();
            }
        }

        public Int64 FirstPhaseAmplitude {
            set {
                m_firstPhaseAmplitude = value;
                LastChangedValue = enValue.FirstPhaseAmplitude;
                NotifyParameterChange();
            }
            get {
                return m_firstPhaseAmplitude;
            }
        }
        /// <summary>
        /// Both directions use CaldaNor.Convert.Voltage with the -9 argument, and
        /// SecondPhaseAmplitudeAS uses the same pair. Write and Read go through this text, not the
        /// Int64.
        /// </summary>
        public String FirstPhaseAmplitudeAS {
            set {
                FirstPhaseAmplitude = CaldaNor.Convert.Voltage( value, -9 );
            }
            get {
                return CaldaNor.Convert.Voltage( FirstPhaseAmplitude, -9 );
            }
        }

        public Int64 FirstPhaseDuration {
            set {
                m_firstPhaseDuration = value;
                LastChangedValue = enValue.FirstPhaseDuration;
                NotifyParameterChange();
            }
            get {
                return m_firstPhaseDuration;
            }
        }
        /// <summary>
        /// The duration, interval and extension texts all use CaldaNor.Convert.Time in both
        /// directions, with no extra argument.
        /// </summary>
        public String FirstPhaseDurationAS {
            set {
                FirstPhaseDuration = CaldaNor.Convert.Time( value );
            }
            get {
                return CaldaNor.Convert.Time( FirstPhaseDuration );
            }
        }

        public Int64 SecondPhaseAmplitude {
            set {
                m_secondPhaseAmplitude = value;
                LastChangedValue = enValue.SecondPhaseAmplitude;
                NotifyParameterChange();
            }
            get {
                return m_secondPhaseAmplitude;
            }
        }
        public String SecondPhaseAmplitudeAS {
            set {
                SecondPhaseAmplitude = CaldaNor.Convert.Voltage( value, -9 );
            }
            get {
                return CaldaNor.Convert.Voltage( SecondPhaseAmplitude, -9 );
            }
        }

        public Int64 SecondPhaseDuration {
            set {
                m_secondPhaseDuration = value;
                LastChangedValue = enValue.SecondPhaseDuration;
                NotifyParameterChange();
            }
            get {
                return m_secondPhaseDuration;
            }
        }
        public String SecondPhaseDurationAS {
            set {
                SecondPhaseDuration = CaldaNor.Convert.Time( value );
            }
            get {
                return CaldaNor.Convert.Time( SecondPhaseDuration );
            }
        }

        public Int64 InterPulseInterval {
            set {
                m_interPulseInterval = value;
                LastChangedValue = enValue.InterPulseInterval;
                NotifyParameterChange();
            }
            get {
                return m_interPulseInterval;
            }
        }
        public String InterPulseIntervalAS {
            set {
                InterPulseInterval = CaldaNor.Convert.Time( value );
            }
            get {
                return CaldaNor.Convert.Time( InterPulseInterval );
            }
        }

        public Int64 SyncOutExtension {
            set {
                m_syncOutExtension = value;
                LastChangedValue = enValue.SyncOutExtension;
                NotifyParameterChange();
            }
            get {
                return m_syncOutExtension;
            }
        }
        public String SyncOutExtensionAS {
            set {
                SyncOutExtension = CaldaNor.Convert.Time( value );
            }
            get {
                return CaldaNor.Convert.Time( SyncOutExtension );
            }
        }
        #endregion public properties

        #region public methods ...................................................................................
        public PropertyStimulateExtSTG()
        {
            Reset();
        }

        public override void Reset()
        {
            // These assignments go through the setters, so each one updates LastChangedValue and
            // calls NotifyParameterChange under the current Notify value, and the constructor runs
            // this too. Write turns -1 into 0xFFFFFFFF, because X4 only sets a minimum of four
            // digits, and Read turns it back into -1.
            VendorID = (Int32)(-1);
            ProductID = (Int32)(-1);
            BCDDevice = (Int32)(-1);
            DeviceName = "";
            SerialNumber = "";
            CurrentChannel = 1;
            Stimulate = false;
            StgMode = enSTGMode.Voltage;
            SymmetricPulse = true;
            // Defaults are given as text and converted by the AS setters, so the stored Int64
            // values come from CaldaNor.Convert.
            FirstPhaseAmplitudeAS = "1nA";
            FirstPhaseDurationAS = "10us";
            SecondPhaseAmplitudeAS = "1nA";
            SecondPhaseDurationAS = "10us";
            InterPulseIntervalAS = "5ms";
            SyncOut = true;
            SyncOutExtensionAS = "1ms";
        }

        public override void DeepCopy( PropertyStimulateExtSTG property, bool notify )
        {
            // Notify is saved and kept false for the field copies. It is then set to the caller's
            // notify for one closing NotifyParameterChange that reports All, and finally restored
            // to the saved value.
            bool notifyCurrent = Notify;
            Notify = false;
            BCDDevice = property.BCDDevice;
            CurrentChannel = property.CurrentChannel;
            // string.Copy makes a separate string instance and throws ArgumentNullException if the
            // source string is null.
            DeviceName = string.Copy( property.DeviceName );
            FirstPhaseAmplitude = property.FirstPhaseAmplitude;
            FirstPhaseDuration = property.FirstPhaseDuration;
            InterPulseInterval = property.InterPulseInterval;
            ProductID = property.ProductID;
            SecondPhaseAmplitude = property.SecondPhaseAmplitude;
            SecondPhaseDuration = property.SecondPhaseDuration;
            SerialNumber = string.Copy( property.SerialNumber );
            StgMode = property.StgMode;
            Stimulate = property.Stimulate;
            SymmetricPulse = property.SymmetricPulse;
            SyncOut = property.SyncOut;
            SyncOutExtension = property.SyncOutExtension;
            VendorID = property.VendorID;
            // Version is copied from the source, so a copy of data read with another Version keeps
            // that number.
            Version = property.Version;
            LastChangedValue = enValue.All;
            Notify = notify;
            NotifyParameterChange();
            Notify = notifyCurrent;
        }

        public override PropertyStimulateExtSTG DeepCopy()
        {
            // The constructor runs Reset and its setter calls before Notify is switched off. Every
            // value is then overwritten below, and the returned copy ends with Notify true.
            PropertyStimulateExtSTG newProperty = new PropertyStimulateExtSTG();
            newProperty.Notify = false;
            newProperty.BCDDevice = BCDDevice;
            newProperty.CurrentChannel = CurrentChannel;
            newProperty.DeviceName = string.Copy( DeviceName );
            newProperty.FirstPhaseAmplitude = FirstPhaseAmplitude;
            newProperty.FirstPhaseDuration = FirstPhaseDuration;
            newProperty.InterPulseInterval = InterPulseInterval;
            newProperty.ProductID = ProductID;
            newProperty.SecondPhaseAmplitude = SecondPhaseAmplitude;
            newProperty.SecondPhaseDuration = SecondPhaseDuration;
            newProperty.SerialNumber = string.Copy( SerialNumber );
            newProperty.StgMode = StgMode;
            newProperty.Stimulate = Stimulate;
            newProperty.SymmetricPulse = SymmetricPulse;
            newProperty.SyncOut = SyncOut;
            newProperty.SyncOutExtension = SyncOutExtension;
            newProperty.VendorID = VendorID;
            newProperty.Version = Version;
            newProperty.Notify = true;
            return newProperty;
        }

        public void Write( XmlWriter writer )
        {
            // Writes one Stimulate element with a Version attribute and one child per setting.
            // Read matches children by name, so their order does not matter to it.
            writer.WriteStartElement( cm_xmlELEMENT );
            writer.WriteAttributeString( PropertyStimulateExtSTG.stg_common.xmlATTRIBUTE_VERSION, cm_version.ToString() );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_DEVICENAME, DeviceName );
            // Identity numbers are written as 0x plus at least four hex digits, for example 4660
            // becomes 0x1234 and -1 becomes 0xFFFFFFFF. Convert.ToInt32 with base 16 in Read
            // accepts the 0x prefix.
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_VENDOR_ID, "0x" + VendorID.ToString( "X4" ) );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_PRODUCT_ID, "0x" + ProductID.ToString( "X4" ) );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_BCD_DEVICE, "0x" + BCDDevice.ToString( "X4" ) );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_SERIALNUMBER, SerialNumber );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_STIMULATE, StimulateAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_CURRENT_CHANNEL, CurrentChannel.ToString() );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_STG_MODE, StgModeAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_SYMMETRIC_PULSE, SymmetricPulseAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_FIRST_PHASE_AMPLITUDE, FirstPhaseAmplitudeAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_FIRST_PHASE_DURATION, FirstPhaseDurationAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_SECOND_PHASE_AMPLITUDE, SecondPhaseAmplitudeAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_SECOND_PHASE_DURATION, SecondPhaseDurationAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_INTER_PULSE_INTERVAL, InterPulseIntervalAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_SYNCOUT, SyncOutAS );
            writer.WriteElementString( PropertyStimulateExtSTG.stg_common.xmlELEMENT_SYNCOUT_EXTENSION, SyncOutExtensionAS );
            writer.WriteEndElement();
        }

        public void Read( XmlReader reader )
        {
            // The Notify value on entry is restored in the finally block, so it comes back even
            // when parsing throws.
            bool notifyCurrent = Notify;
            Notify = false;
            try {
            // Read moves onto the first node, and IsStartElement moves past whitespace, comments
            // or a declaration so reader.Name names the first element.
            reader.Read();
            // skip to the start element
            reader.IsStartElement();
            if (cm_xmlELEMENT == reader.Name) {
                String strVersion = reader.GetAttribute( stg_common.xmlATTRIBUTE_VERSION );
                if (strVersion == null) {
                    // default is version 1 if not set (otherwise backward compatibility to the old format is lost)
                    Version = 1;
                } else {
                    Version = Int32.Parse( strVersion );
                }
            } else {
                // Any first element other than Stimulate throws FieldAccessException with an empty
                // message.
                throw new System.FieldAccessException( "" );
            }

            // Loops until the closing Stimulate tag or the end of input. Each ReadString stops on
            // the child's own closing tag and the next Read passes it, so the Stimulate child's
            // end tag is never tested as the fragment end. Empty child elements such as a bare
            // SerialNumber are skipped, so they keep the value Reset or an earlier read left, and
            // unknown names are ignored.
            while (reader.Read()) {
                // end of fragment?
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cm_xmlELEMENT)
                    break;

                // all elements of fragment
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_DEVICENAME == reader.Name) {
                        DeviceName = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_VENDOR_ID == reader.Name) {
                        // The written text is parsed as base 16, for example 0x1234 gives 4660 and
                        // 0xFFFFFFFF gives -1. Text that is not hex throws FormatException.
                        VendorID = System.Convert.ToInt32( reader.ReadString(), 16 );
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_PRODUCT_ID == reader.Name) {
                        ProductID = System.Convert.ToInt32( reader.ReadString(), 16 );
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_BCD_DEVICE == reader.Name) {
                        BCDDevice = System.Convert.ToInt32( reader.ReadString(), 16 );
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_SERIALNUMBER == reader.Name) {
                        SerialNumber = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_STIMULATE == reader.Name) {
                        StimulateAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_CURRENT_CHANNEL == reader.Name) {
                        // The channel is written and read as plain decimal. Int32.Parse throws on
                        // empty or non-numeric text.
                        CurrentChannel = Int32.Parse( reader.ReadString() );
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_STG_MODE == reader.Name) {
                        StgModeAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_SYMMETRIC_PULSE == reader.Name) {
                        SymmetricPulseAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_FIRST_PHASE_AMPLITUDE == reader.Name) {
                        // Amplitude and timing texts go back through the AS setters, which convert
                        // with CaldaNor.Convert and then run the Int64 setters.
                        FirstPhaseAmplitudeAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_FIRST_PHASE_DURATION == reader.Name) {
                        FirstPhaseDurationAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_SECOND_PHASE_AMPLITUDE == reader.Name) {
                        SecondPhaseAmplitudeAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_SECOND_PHASE_DURATION == reader.Name) {
                        SecondPhaseDurationAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_INTER_PULSE_INTERVAL == reader.Name) {
                        InterPulseIntervalAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_SYNCOUT == reader.Name) {
                        SyncOutAS = reader.ReadString();
                    }
                    if (PropertyStimulateExtSTG.stg_common.xmlELEMENT_SYNCOUT_EXTENSION == reader.Name) {
                        SyncOutExtensionAS = reader.ReadString();
                    }
                }
            }
            } finally {
                Notify = notifyCurrent;
            }
        }
        #endregion public methods
    }
}

/*
 * Holds the acquisition settings of one recording device: its identification, channel layout,
 * raw-data scaling and timing. It keeps the derived values in step, so changing Range,
 * AnalogRange, Gain, AnalogGain or Resolution recomputes the conversion factors, and Tick and
 * SampleRate are two views of the one stored tick. Each setter records what changed in
 * LastChangedValue before calling the inherited NotifyParameterChange. Read and both DeepCopy
 * overloads turn Notify off, assign values one by one and finish with a single change reported as
 * All. Write and Read store the settings as a versioned "DataSource" XML element, and Read
 * upgrades older versions after parsing. A separate hardware-to-MEA channel map is filled through
 * SetDeviceMeaChannel and queried by the lookup methods; Reset, the copies and the XML methods
 * never touch it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.DataStream;
using CaldaNor;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Notify, Version and NotifyParameterChange are not declared in this class and come from the
    /// Property base, which also declares the Reset and DeepCopy members overridden here.
    /// </summary>
    public class PropertyDataSource
        : Property<PropertyDataSource>
    {
        /// <summary>
        /// Write always stamps this number as the "version" attribute, whatever the Version
        /// property holds; Read compares the file's version against thresholds up to this value to
        /// apply its legacy adjustments.
        /// </summary>
        private const int CurrentVersion = 14;
        private const string MainElementTag = "DataSource";

        private enDeviceBus _DeviceBus;
        private int _VendorID;
        private int _ProductID;
        private int _BCDDevice;
        private string _DeviceName;
        private string _SerialNumber;
        private int _HWChannels;
        /// <summary>
        /// Keyed by the channel index, which is also stored as Item1 of the tuple.
        /// SetAuxAnalogChannels and Read both insert with Item1 as the key, so key and Item1 always
        /// agree for entries added through them.
        /// </summary>
        private readonly Dictionary<int,
                ValueTuple<int, bool, bool>> _AuxAnalogChannelsEnabled;
        private List<enMEAConnector> _MeaConnectors;
        private string _ChannelRoutingPath;
        private string _FirmwareInfo;
        private enChannelRouting _ChannelRouting;
        private enRawDataType _RawDataType;
        /// <summary>
        /// Derived value: Range divided by Gain and by _Resolution_Level, truncated to a whole
        /// number. It is written only by ComputeConversionFactor and by the copy and reset code.
        /// </summary>
        private long _ConversionFactor;
        private long _AnalogConversionFactor;
        /// <summary>
        /// Digital value that stands for zero input. The Resolution setter sets it to half the
        /// level count for MillivoltScaled data and to 0 for other raw types.
        /// </summary>
        private int _ADZero;
        private int _Resolution;
        /// <summary>
        /// Number of converter levels, 2 to the power _Resolution, used as the divisor in
        /// ComputeConversionFactor; while it is 0 the factors are left unchanged.
        /// </summary>
        private int _Resolution_Level;
        private long _Range;
        private long _AnalogRange;
        private double _Gain;
        private double _AnalogGain;
        private string _HardwareInfo;
        private string _UsbInfo;
        /// <summary>
        /// Sample period in the unit implied by the 1000000 constant in SampleRate; this field is
        /// the single stored source of both Tick and SampleRate.
        /// </summary>
        private long _Tick;
        /// <summary>
        /// Keyed by each filter's Serial; SetFilterSettings replaces an existing entry with the
        /// same serial instead of adding a second one.
        /// </summary>
        private readonly Dictionary<string, PropertyDeviceFilter> _FilterSettings;
        private bool _DigitalChannelEnabled;
        private enMe2100Hs32ReferenceElectrodeSwitch _Me2100Hs32ReferenceElectrodeSwitch;

        ///////////////////////
        /// PUBLIC MEMBERS ///
        ///////////////////////

        public event ModifySignalEventHandler EvtModifySignal;

        /// <summary>
        /// Identifies which setting triggered the last notification. All marks bulk loads and
        /// copies, and DataSource is the member reported by the DeviceBus setter.
        /// </summary>
        public enum enValue
        {
            All,
            DataSource,
            VendorID,
            ProductID,
            BCDDevice,
            DeviceName,
            SerialNumber,
            HWChannels,
            MEAConnectors,
            ChannelRouting,
            ChannelRoutingPath,
            RawDataType,
            ConversionFactor,
            AnalogConversionFactor,
            ADZero,
            Resolution,
            Range,
            MCCardRange,
            AnalogRange,
            Gain,
            AnalogGain,
            Tick,
            SampleRate,
            FilterSettings,
            DigitalChannelEnabled,
            AnalogChannelEnabled,
            Me2100ReferenceElectrodeSwitch,
            FirmwareInfo,
            HardwareInfo,
            UsbInfo
        }

        /// <summary>
        /// Public field, assigned just before each NotifyParameterChange call, so a handler reading
        /// it during that notification sees the setting that caused it.
        /// </summary>
        public enValue LastChangedValue;

        /// <summary>
        /// Gets or sets the device bus.
        /// </summary>
        /// <value>The device bus.</value>
        public enDeviceBus DeviceBus
        {
            get { return _DeviceBus; }

            set
            {
                // DeviceBus reports itself as enValue.DataSource, because the enum has no
                // DeviceBus member.
                LastChangedValue = enValue.DataSource;
                _DeviceBus = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets the data acquisition system based on the <see cref="VendorID"/> and the <see cref="ProductID"/>.
        /// </summary>
        /// <value>The device type.</value>
        public enDataAcquisitionSystem DataAcquisitionSystem
        {
            // Computed fresh from VendorID and ProductID on every read, so the result follows the
            // IDs and is UndefinedOrNotSupported until both are set to a recognised pair.
            get
            {
                // This one fixed vendor/product pair is tested first and mapped to MC_Card.
                if (VendorID == 4328 && ProductID == 33000)
                {
                    return enDataAcquisitionSystem.MC_Card;
                }

                // For this vendor the product ID is itself the enum value, accepted only if
                // enDataAcquisitionSystem defines a member with that number. Any other
                // combination, including the 0/0 defaults, falls through to
                // UndefinedOrNotSupported.
                if (VendorID == 7718 &&
                    Enum.IsDefined(typeof(enDataAcquisitionSystem), ProductID))
                {
                    return (enDataAcquisitionSystem)ProductID;
                }

                return enDataAcquisitionSystem.UndefinedOrNotSupported;
            }
        }

        /// <summary>
        /// Gets or sets the vendor ID.
        /// </summary>
        /// <value>The vendor I.</value>
        public int VendorID
        {
            get { return _VendorID; }

            set
            {
                LastChangedValue = enValue.VendorID;
                _VendorID = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the product ID.
        /// </summary>
        /// <value>The product I.</value>
        public int ProductID
        {
            get { return _ProductID; }

            set
            {
                LastChangedValue = enValue.ProductID;
                _ProductID = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the BCD device.
        /// </summary>
        /// <value>The BCD device.</value>
        public int BCDDevice
        {
            get { return _BCDDevice; }

            set
            {
                LastChangedValue = enValue.BCDDevice;
                _BCDDevice = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public string DeviceName
        {
            get { return _DeviceName; }

            set
            {
                LastChangedValue = enValue.DeviceName;
                _DeviceName = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            get { return _SerialNumber; }

            set
            {
                LastChangedValue = enValue.SerialNumber;
                _SerialNumber = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the hw channels.
        /// </summary>
        /// <value>The hw channels.</value>
        public int HWChannels
        {
            get { return _HWChannels; }

            set
            {
                LastChangedValue = enValue.HWChannels;
                _HWChannels = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Read-only view of the live dictionary. Callers change it only through
        /// SetAuxAnalogChannels and SetAuxAnalogChannelEnabled, and Write stores the three tuple
        /// parts as MultiplexerChannel, MulitplexEnabled and SdaEnabled.
        /// </summary>
        public IReadOnlyDictionary<int, (int index, bool availability, bool state)> AuxAnalogChannelsEnabled
        {
            get { return _AuxAnalogChannelsEnabled; }
        }

        /// <summary>
        /// Builds a new array on every call, so changing the array does not affect the stored
        /// channels.
        /// </summary>
        public int[] AuxAnalogChannelIDs
        {
            get
            {
                var list = new List<int>();
                foreach (var val in AuxAnalogChannelsEnabled.Values)
                {
                    // Shifts each stored index by Define.AuxAnalogChannelOffset. For example,
                    // index 3 becomes offset + 3. Entries appear in the order the dictionary
                    // yields its values.
                    list.Add(Define.AuxAnalogChannelOffset + val.Item1);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets whether the digital channel is enabled.
        /// </summary>
        /// <value>true if the digital channel is enabled. otherwise false.</value>
        public bool DigitalChannelEnabled
        {
            get { return _DigitalChannelEnabled; }

            set
            {
                LastChangedValue = enValue.DigitalChannelEnabled;
                _DigitalChannelEnabled = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Read fills this either from Me2100ReferenceElectrodeSwitch elements or, for version 11
        /// files only, from the older MEASwitchSetting text.
        /// </summary>
        public enMe2100Hs32ReferenceElectrodeSwitch Me2100Hs32ReferenceElectrodeSwitch
        {
            get { return _Me2100Hs32ReferenceElectrodeSwitch; }

            set
            {
                LastChangedValue = enValue.Me2100ReferenceElectrodeSwitch;
                _Me2100Hs32ReferenceElectrodeSwitch = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Returns the list object itself as IReadOnlyList. SetMeaConnectors refills that same
        /// list, so a held reference sees later changes, but Reset swaps in a new list that older
        /// references do not see.
        /// </summary>
        public IReadOnlyList<enMEAConnector> MEAConnectors
        {
            get { return _MeaConnectors; }
        }

        public enChannelRouting ChannelRouting
        {
            get { return _ChannelRouting; }

            set
            {
                LastChangedValue = enValue.ChannelRouting;
                _ChannelRouting = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the path of the selected routing.
        /// </summary>
        /// <value>The path of the selected routing.</value>
        public string ChannelRoutingPath
        {
            get { return _ChannelRoutingPath; }

            set
            {
                LastChangedValue = enValue.ChannelRoutingPath;
                _ChannelRoutingPath = value;
                NotifyParameterChange();
            }
        }

        public string FirmwareInfo
        {
            get { return _FirmwareInfo; }

            set
            {
                LastChangedValue = enValue.FirmwareInfo;
                _FirmwareInfo = value;
                NotifyParameterChange();
            }
        }

        public string HardwareInfo
        {
            get { return _HardwareInfo; }

            set
            {
                LastChangedValue = enValue.HardwareInfo;
                _HardwareInfo = value;
                NotifyParameterChange();
            }
        }

        public string UsbInfo
        {
            get { return _UsbInfo; }

            set
            {
                LastChangedValue = enValue.UsbInfo;
                _UsbInfo = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the type of the raw data.
        /// </summary>
        /// <value>The type of the raw data.</value>
        public enRawDataType RawDataType
        {
            get { return _RawDataType; }

            set
            {
                LastChangedValue = enValue.RawDataType;
                _RawDataType = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets the conversion factor.
        /// </summary>
        /// <value>The conversion factor.</value>
        public long ConversionFactor
        {
            get { return _ConversionFactor; }

            // Private. Outside the constructor, Reset and DeepCopy, only ComputeConversionFactor
            // assigns it, so callers change it indirectly through Range, Gain or Resolution.
            private set
            {
                LastChangedValue = enValue.ConversionFactor;
                _ConversionFactor = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets the analog conversion factor.
        /// </summary>
        /// <value>The conversion factor.</value>
        public long AnalogConversionFactor
        {
            get { return _AnalogConversionFactor; }

            private set
            {
                LastChangedValue = enValue.AnalogConversionFactor;
                _AnalogConversionFactor = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets the digital channel zero level of the analog-digital converter.
        /// </summary>
        /// <value>The analog-digital converter zero.</value>
        public int ADZero
        {
            get { return _ADZero; }

            // Private. The Resolution setter recomputes it, so any value copied in earlier is
            // replaced the next time Resolution is assigned.
            private set
            {
                LastChangedValue = enValue.ADZero;
                _ADZero = value;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Gets or sets the resolution exponent.
        /// R = 2^n where n is the resolution exponent. n = 16 is the standard case.
        /// </summary>
        /// <value>The resolution exponent.</value>
        public int Resolution
        {
            get { return _Resolution; }

            set
            {
                LastChangedValue = enValue.Resolution;
                _Resolution = value;

                // Listeners are told about Resolution before _Resolution_Level and ADZero are
                // updated; ADZero then raises its own notification.
                NotifyParameterChange();

                // For example, 16 gives 65536. A resolution of 0 gives 1 here, because 2 to the
                // power 0 is 1, whereas Reset sets the level field straight to 0.
                _Resolution_Level = (int)Math.Pow(2, _Resolution);

                // ADZero depends on the RawDataType already set, so RawDataType has to be assigned
                // before Resolution for the two to match; both DeepCopy overloads keep that order.
                if (RawDataType == enRawDataType.MillivoltScaled)
                {
                    // Subtraction binds tighter than the shift, so this is 1 << (n - 1). For
                    // example, 16 gives 1 << 15 = 32768, the midpoint of 65536 levels.
                    ADZero = (int)(1 << _Resolution - 1);
                }
                else
                {
                    ADZero = 0;
                }
                // Called last, so the new level is in place when the factors are recomputed.
                ComputeConversionFactor();
            }
        }

        /// <summary>
        /// Gets or sets the range, i.e. the maximum analog input voltage. 
        /// Note: The value "ConversionFactor" is reevaluated automatically after changing the range.
        /// </summary>
        /// <value>The range.</value>
        public long Range
        {
            get { return _Range; }

            // Read reaches this setter through RangeAS, because Write stores Range as formatted
            // text.
            set
            {
                LastChangedValue = enValue.Range;
                _Range = value;
                NotifyParameterChange();

                ComputeConversionFactor();
            }
        }

        /// <summary>
        /// Gets the range of the MC_Card in RangeUnitPrefix.
        /// </summary>
        public int MCCardRange
        {
            // Integer division truncates. For example, the constructor's default Range of
            // 8192000000 gives 8192000000 / 2000000 = 4096.
            get { return (int)(Range / 2000000L); }
        }

        public string RangeAS
        {
            // With the default Range this yields "± 4096 mV". Write stores this exact text under
            // the Range element.
            get { return "± " + MCCardRange.ToString() + " mV"; }
            // Parses the text with CaldaNor.Convert.Voltage, using -9 as its exponent argument,
            // and assigns the result through Range, which recomputes the conversion factors.
            set { Range = CaldaNor.Convert.Voltage(value, -9); }
        }

        /// <summary>
        /// Gets or sets the range of the analog input, 
        /// i.e. the maximum analog input voltage. 
        /// Note: The value "ConversionFactorAnalog" is reevaluated automatically after changing the range.
        /// </summary>
        /// <value>The range.</value>
        public long AnalogRange
        {
            get { return _AnalogRange; }

            set
            {
                LastChangedValue = enValue.AnalogRange;
                _AnalogRange = value;
                NotifyParameterChange();

                ComputeConversionFactor();
            }
        }

        /// <summary>
        /// Gets or sets the gain: The analog to digital gain factor; e.g.: 100.0.
        /// </summary>
        /// <value>The gain.</value>
        public double Gain
        {
            get { return _Gain; }

            set
            {
                LastChangedValue = enValue.Gain;
                _Gain = value;
                NotifyParameterChange();

                ComputeConversionFactor();
            }
        }

        /// <summary>
        /// Gets or sets the gain for the analog input: The analog to digital gain factor; 
        /// e.g.: 1.0
        /// </summary>
        /// <value>The gain.</value>
        public double AnalogGain
        {
            get { return _AnalogGain; }

            set
            {
                LastChangedValue = enValue.AnalogGain;
                _AnalogGain = value;
                NotifyParameterChange();

                ComputeConversionFactor();
            }
        }

        /// <summary>
        /// Gets or sets the tick.
        /// Note: Because 1/_Tick = SampleRate, the SampleRate changes
        ///       automatically after changing the tick.
        /// </summary>
        /// <value>The tick.</value>
        public long Tick
        {
            get { return _Tick; }

            set
            {
                LastChangedValue = enValue.Tick;
                _Tick = value;
                NotifyParameterChange();

                // SampleRate has no field of its own, so the same assignment is reported a second
                // time as a SampleRate change.
                LastChangedValue = enValue.SampleRate;
                NotifyParameterChange();

                // The event is gated on Notify, so Read and the silent copy phase of DeepCopy
                // never raise it from here.
                if (Notify)
                {
                    EvtModifySignal?.Invoke(this, new ModifySignalEventArgs(ConversionFactor, Tick, SampleRate));
                }
            }
        }

        /// <summary>
        /// Gets or sets the sample rate, i. e.: 20000 Hz.
        /// Note: 1/Tick = SampleRate changes the "Tick" automatically.
        /// </summary>
        /// <value>The sample rate.</value>
        public int SampleRate
        {
            // Integer division: Tick 100 gives 10000 and Tick 50 gives 20000. Tick must be
            // non-zero whenever this getter runs.
            get { return (int)(1000000 / Tick); }

            set
            {
                // A zero rate is ignored and Tick keeps its value, which avoids dividing by zero.
                if (value != 0)
                {
                    // Rounds down, so not every rate survives a round trip. For example, 30000
                    // stores Tick 33, which reads back as 1000000 / 33 = 30303.
                    Tick = 1000000 / value;
                }
            }
        }

        /// <summary>
        /// Write and Read go through this text form, formatted and parsed by
        /// CaldaNor.Convert.Frequency, rather than through the integer.
        /// </summary>
        public string SampleRateAS
        {
            get { return CaldaNor.Convert.Frequency(SampleRate); }
            set { SampleRate = CaldaNor.Convert.Frequency(value); }
        }

        /// <summary>
        /// Read-only view of the live dictionary. It is changed through ClearFilterSettings and
        /// SetFilterSettings, or filled directly by Read.
        /// </summary>
        public IReadOnlyDictionary<string, PropertyDeviceFilter> FilterSettings
        {
            get { return _FilterSettings; }
        }

        /// <summary>
        /// [hardwareChannelID, meaChannelRow]
        /// </summary>
        private readonly Dictionary<int, ValueTuple<int, int>> _DeviceMeaMap
            = new Dictionary<int, ValueTuple<int, int>>();

        /// <summary>
        /// Range, AnalogRange, Tick, Gain, AnalogGain and Resolution are written to their backing
        /// fields so that ComputeConversionFactor does not run on a half-filled object. The result
        /// is: SampleRate 10000 from Tick 100; 65536 levels and ADZero 32768 from resolution 16;
        /// both factors 0 because both gains are 0. The string settings are left null.
        /// </summary>
        public PropertyDataSource()
        {
            VendorID = 0;
            ProductID = 0;
            DeviceBus = enDeviceBus.Undefined;

            HWChannels = 0;
            _MeaConnectors = new List<enMEAConnector>();
            ChannelRouting = enChannelRouting.Undefined;

            RawDataType = enRawDataType.MillivoltScaled;

            _Range = 8192000000L;
            _AnalogRange = 8192000000L;
            _Tick = 100;
            _Gain = 0;
            _AnalogGain = 0;
            _Resolution = 16;
            _Resolution_Level = (int)Math.Pow(2, _Resolution);
            // Goes through the private setter, so this assignment raises a notification; the other
            // fields in this block were set without one.
            ADZero = _Resolution_Level / 2;

            ConversionFactor = 0;
            AnalogConversionFactor = 0;

            _FilterSettings = new Dictionary<string, PropertyDeviceFilter>();

            DigitalChannelEnabled = false;

            _AuxAnalogChannelsEnabled = new Dictionary<int, ValueTuple<int, bool, bool>>();
            Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;
        }

        /// <summary>
        /// Unlike the constructor, this zeroes Range, AnalogRange, Resolution and the level count.
        /// While the level count is 0, a positive Gain leaves the factors unchanged until
        /// Resolution is assigned again. DeviceName, SerialNumber, BCDDevice, ChannelRoutingPath,
        /// the three info strings, Version and the device-MEA map keep their current values.
        /// </summary>
        public override void Reset()
        {
            VendorID = 0;
            ProductID = 0;
            DeviceBus = enDeviceBus.Undefined;

            HWChannels = 0;
            // Assigns a fresh list instead of clearing, whereas the filter and aux-channel
            // dictionaries below are cleared in place.
            _MeaConnectors = new List<enMEAConnector>();
            ChannelRouting = enChannelRouting.Undefined;

            RawDataType = enRawDataType.MillivoltScaled;

            _Range = 0;
            _AnalogRange = 0;
            _Tick = 100;
            _Gain = 0;
            _AnalogGain = 0;
            _Resolution = 0;
            _Resolution_Level = 0;
            ADZero = 0;

            ConversionFactor = 0;
            AnalogConversionFactor = 0;

            _FilterSettings.Clear();

            DigitalChannelEnabled = false;

            _AuxAnalogChannelsEnabled.Clear();
            Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;
        }

        public override void DeepCopy(PropertyDataSource property, bool notify)
        {
            // Every assignment below runs with notifications off; at the end one All notification
            // is sent only if the notify argument allows it, and then the caller's previous Notify
            // setting is restored.
            var oldNotify = Notify;
            Notify = false;

            // Copied first but recomputed later, when Resolution is assigned, from the RawDataType
            // copied just before it.
            ADZero = property.ADZero;

            BCDDevice = property.BCDDevice;
            ChannelRouting = property.ChannelRouting;
            // string.Copy throws ArgumentNullException on null, so the source must have non-null
            // ChannelRoutingPath, DeviceName and SerialNumber; the info strings are assigned
            // directly instead.
            ChannelRoutingPath = string.Copy(property.ChannelRoutingPath);
            DeviceBus = property.DeviceBus;
            DeviceName = string.Copy(property.DeviceName);
            FirmwareInfo = property.FirmwareInfo;
            HardwareInfo = property.HardwareInfo;
            UsbInfo = property.UsbInfo;
            Gain = property.Gain;
            AnalogGain = property.AnalogGain;
            HWChannels = property.HWChannels;

            SetMeaConnectors(property.MEAConnectors);

            // These copied factors are recomputed by the Range, AnalogRange and Resolution setters
            // that follow, from the gains and levels now in this object.
            ConversionFactor = property.ConversionFactor;
            AnalogConversionFactor = property.AnalogConversionFactor;

            ProductID = property.ProductID;
            Range = property.Range;
            AnalogRange = property.AnalogRange;
            RawDataType = property.RawDataType;
            Resolution = property.Resolution;
            // SampleRate is applied before Tick so that the exact tick wins. For example, Tick
            // 1500 gives SampleRate 666, which would store Tick 1501; the next line then restores
            // 1500.
            SampleRate = property.SampleRate;
            SerialNumber = string.Copy(property.SerialNumber);
            Tick = property.Tick;
            VendorID = property.VendorID;
            Version = property.Version;
            
            // The source's PropertyDeviceFilter objects are stored by reference, so both property
            // objects end up holding the same filter instances.
            ClearFilterSettings();
            foreach (var item in property.FilterSettings.Values)
            {
                SetFilterSettings(item);
            }

            DigitalChannelEnabled = property.DigitalChannelEnabled;
            // The tuples are value types, so the aux-channel entries are copied, not shared.
            SetAuxAnalogChannels(property.AuxAnalogChannelsEnabled);
            Me2100Hs32ReferenceElectrodeSwitch = property.Me2100Hs32ReferenceElectrodeSwitch;

            // Set after all individual assignments, so the single notification below reports a
            // bulk change.
            LastChangedValue = enValue.All;

            Notify = notify;
            NotifyParameterChange();

            Notify = oldNotify;
        }

        /// <summary>
        /// Builds a new object with notifications off, using the same assignment order as the other
        /// overload. It finishes with Notify set to true and raises no final notification. The
        /// device-MEA map is not copied.
        /// </summary>
        public override PropertyDataSource DeepCopy()
        {
            var to = new PropertyDataSource();
            to.Notify = false;

            to.ADZero = ADZero;

            to.BCDDevice = BCDDevice;
            to.ChannelRouting = ChannelRouting;
            to.ChannelRoutingPath = string.Copy(ChannelRoutingPath);
            to.DeviceBus = DeviceBus;
            to.DeviceName = string.Copy(DeviceName);
            to.FirmwareInfo = FirmwareInfo;
            to.HardwareInfo = HardwareInfo;
            to.UsbInfo = UsbInfo;
            to.Gain = Gain;
            to.AnalogGain = AnalogGain;
            to.HWChannels = HWChannels;

            to.SetMeaConnectors(MEAConnectors);

            to.ConversionFactor = ConversionFactor;
            to.AnalogConversionFactor = AnalogConversionFactor;

            to.ProductID = ProductID;
            to.Range = Range;
            to.AnalogRange = AnalogRange;
            to.RawDataType = RawDataType;
            to.Resolution = Resolution;
            to.SampleRate = SampleRate;
            to.SerialNumber = string.Copy(SerialNumber);
            to.Tick = Tick;
            to.VendorID = VendorID;
            to.Version = Version;

            to.ClearFilterSettings();
            foreach (var item in FilterSettings.Values)
            {
                to.SetFilterSettings(item);
            }

            to.DigitalChannelEnabled = DigitalChannelEnabled;
            to.SetAuxAnalogChannels(AuxAnalogChannelsEnabled);
            to.Me2100Hs32ReferenceElectrodeSwitch = Me2100Hs32ReferenceElectrodeSwitch;

            to.Notify = true;

            return to;
        }

        /// <summary>
        /// Refills the existing list in place, keeping the input order, and raises one
        /// MEAConnectors notification.
        /// </summary>
        public void SetMeaConnectors(IReadOnlyList<enMEAConnector> connectors)
        {
            _MeaConnectors.Clear();
            _MeaConnectors.AddRange(connectors);

            LastChangedValue = enValue.MEAConnectors;
            NotifyParameterChange();
        }

        public void ClearFilterSettings()
        {
            _FilterSettings.Clear();

            LastChangedValue = enValue.FilterSettings;
            NotifyParameterChange();
        }

        /// <summary>
        /// Upserts by Serial, so the last filter with a given serial wins; each call raises its own
        /// FilterSettings notification.
        /// </summary>
        public void SetFilterSettings(PropertyDeviceFilter settings)
        {
            if (_FilterSettings.ContainsKey(settings.Serial))
            {
                _FilterSettings[settings.Serial] = settings;
            }
            else
            {
                _FilterSettings.Add(settings.Serial, settings);
            }

            LastChangedValue = enValue.FilterSettings;
            NotifyParameterChange();
        }

        /// <summary>
        /// Rebuilds keys from each tuple's Item1 and ignores the source's keys. A duplicate Item1
        /// makes Dictionary.Add throw ArgumentException, leaving the entries added so far.
        /// </summary>
        public void SetAuxAnalogChannels(IReadOnlyDictionary<int, ValueTuple<int, bool, bool>> channels)
        {
            _AuxAnalogChannelsEnabled.Clear();

            foreach (var channel in channels.Values)
            {
                _AuxAnalogChannelsEnabled.Add(channel.Item1, new ValueTuple<int, bool, bool>(channel.Item1, channel.Item2, channel.Item3));
            }

            LastChangedValue = enValue.AnalogChannelEnabled;
            NotifyParameterChange();
        }

        /// <summary>
        /// Probes the keys 0 through Count-1 in turn, looking for the entry whose Item1 equals
        /// index; if none matches, nothing changes and no notification is raised.
        /// </summary>
        public void SetAuxAnalogChannelEnabled(int index, bool enabled)
        {
            var dicKey = -1;
            for (var i = 0; i < _AuxAnalogChannelsEnabled.Count; ++i)
            {
                if (_AuxAnalogChannelsEnabled[i].Item1 == index)
                {
                    dicKey = i;
                    break;
                }
            }

            if (dicKey >= 0)
            {
                // Tuples stored in a dictionary cannot be modified in place, so the whole tuple is
                // rebuilt: the index and availability are kept and only the state becomes the new
                // value.
                _AuxAnalogChannelsEnabled[dicKey] = new ValueTuple<int, bool, bool>(
                    _AuxAnalogChannelsEnabled[dicKey].Item1,
                    _AuxAnalogChannelsEnabled[dicKey].Item2,
                    enabled);

                LastChangedValue = enValue.AnalogChannelEnabled;
                NotifyParameterChange();
            }
        }

        public void Write(XmlWriter writer)
        {
            var xMain = "DataSource";
            var xVersion = "version";
            // Comes from CurrentVersion, not from the Version property, so a file loaded from an
            // older version is written back at the current version.
            var version = CurrentVersion.ToString();
            
            // Main starts here
            writer.WriteStartElement(xMain);
            writer.WriteAttributeString(xVersion, version);

            var xDeviceBus = "DeviceBus";
            var sDeviceBus = DeviceBus.ToString();
            writer.WriteElementString(xDeviceBus, sDeviceBus);
            // DeviceBus ends here
            
            var xDeviceName = "DeviceName";
            var sDeviceName = DeviceName;
            writer.WriteElementString(xDeviceName, sDeviceName);
            // DeviceName ends here

            var xVendorID = "VendorID";
            // Hexadecimal with a "0x" prefix, so 255 is written as "0xFF". Read parses it with
            // Convert.ToInt32 in base 16, which accepts that prefix.
            var sVendorID = "0x" + VendorID.ToString("X");
            writer.WriteElementString(xVendorID, sVendorID);
            // VendorID ends here

            var xProductID = "ProductID";
            var sProductID = "0x" + ProductID.ToString("X");
            writer.WriteElementString(xProductID, sProductID);
            // ProductID ends here

            var xBCDDevice = "BCDDevice";
            var sBCDDevice = "0x" + BCDDevice.ToString("X");
            writer.WriteElementString(xBCDDevice, sBCDDevice);
            // BCDDevice ends here

            var xSerial = "SerialNumber";
            var sSerial = SerialNumber;
            writer.WriteElementString(xSerial, sSerial);
            // SerialNumber ends here
            
            var xFirmware = "FirmwareInfo";
            var sFirmware = FirmwareInfo;
            writer.WriteElementString(xFirmware, sFirmware);
            // Firmwareversion ends here

            var xHardware = "HardwareInfo";
            var sHardware = HardwareInfo;
            writer.WriteElementString(xHardware, sHardware);
            // Hardwareversion ends here

            var xUsb = "UsbInfo";
            var sUsb = UsbInfo;
            writer.WriteElementString(xUsb, sUsb);
            // Usbversion ends here

            // HWChannels
            var xHWChannels = "HWChannels";
            var sHWChannels = HWChannels.ToString();
            writer.WriteElementString(xHWChannels, sHWChannels);
            // HWChannels ends here

            // MeaMapping
            var xMeaId = "MeaIds";
            // The Count attribute is informational; Read ignores it and collects MEAId children
            // until the MeaIds end tag.
            var sMeaCount = MEAConnectors.Count.ToString();
            writer.WriteStartElement(xMeaId);
            writer.WriteAttributeString("Count", sMeaCount);
            foreach (var meaId in MEAConnectors)
            {
                var xEntry = "MEAId";
                var sEntry = meaId.ToString();
                writer.WriteElementString(xEntry, sEntry);
            }
            writer.WriteEndElement();
            // MeaMapping ends here

            // RoutingName
            var xChannelRouting = "ChannelRouting";
            var sChannelRouting = ChannelRouting.ToString();
            writer.WriteElementString(xChannelRouting, sChannelRouting);
            // RoutingName ends here

            // DataRange
            var xRange = "Range";
            // Stored as the formatted RangeAS text and read back through the RangeAS setter.
            var sRange = RangeAS;
            writer.WriteElementString(xRange, sRange);
            // DataRange ends here

            // DataGain
            var xGain = "Gain";
            // Stored in thousandths and truncated toward zero: 100.0 becomes "100000", and 1.2345
            // becomes "1234", which reads back as 1.234.
            var sGain = ((int)(Gain * 1000)).ToString();
            writer.WriteElementString(xGain, sGain);
            // DataGain ends here

            // DataGain
            var xAnalogGain = "AnalogGain";
            var sAnalogGain = ((int)(AnalogGain * 1000)).ToString();
            writer.WriteElementString(xAnalogGain, sAnalogGain);
            // DataGain ends here

            // DataResolution
            var xResolution = "Resolution";
            var sResolution = Resolution.ToString();
            writer.WriteElementString(xResolution, sResolution);
            // DataResolution ends here

            // DataRawDataType
            var xRawDataType = "RawDataType";
            var sRawDataType = RawDataType.ToString();
            writer.WriteElementString(xRawDataType, sRawDataType);
            // DataRawDataType ends here

            // DataSampleRate
            var xSampleRate = "SampleRate";
            // Written as SampleRateAS text, so the stored value is derived from Tick through the
            // integer SampleRate.
            var sSampleRate = SampleRateAS;
            writer.WriteElementString(xSampleRate, sSampleRate);
            // DataSampleRate ends here

            // FilterStttings
            var xFilterSettings = "FilterSettings";
            writer.WriteStartElement(xFilterSettings);
            // Read uses this Count to decide how many times to call PropertyDeviceFilter.Read, so
            // it must match the number of filters written below.
            var sFilterSettingsCount = FilterSettings.Count.ToString();
            writer.WriteAttributeString("Count", sFilterSettingsCount);
            foreach (var filterSetting in FilterSettings.Values)
            {
                filterSetting.Write(writer);
            }
            writer.WriteEndElement();
            // FilterStttings ends here

            // DigitalChannelEnabled
            var xDigitalChannelEnabled = "DigitalChannelEnabled";
            var sDigitalChannelEnabled = DigitalChannelEnabled.ToString();
            writer.WriteElementString(xDigitalChannelEnabled, sDigitalChannelEnabled);
            // DigitalChannelEnabled ends here

            // AuxAnalog
            var xAuxAnalogChannelsEnabled = "AuxAnalogChannelsEnabled";
            writer.WriteStartElement(xAuxAnalogChannelsEnabled);
            var xAuxAnalogChannelsCount = "Count";
            // Read uses this Count as the number of Channels entries to parse.
            var sAuxAnalogChannelsCount = AuxAnalogChannelsEnabled.Count.ToString();
            writer.WriteAttributeString(xAuxAnalogChannelsCount, sAuxAnalogChannelsCount);
            foreach (var element in AuxAnalogChannelsEnabled.Values)
            {
                writer.WriteStartElement("Channels");
                var xMultiplexerChannel = "MultiplexerChannel";
                var sMultiplexerChannel = element.Item1.ToString();
                // The spelling "MulitplexEnabled" is matched literally by Read; if only one side
                // changed, Read would drop each entry, because it keeps only entries with all
                // three children.
                var xMulitplexEnabled = "MulitplexEnabled";
                var sMultiplexEnabled = element.Item2.ToString();
                var xSdaEnabled = "SdaEnabled";
                var sSdaEnabled = element.Item3.ToString();
                writer.WriteElementString(xMultiplexerChannel, sMultiplexerChannel);
                writer.WriteElementString(xMulitplexEnabled, sMultiplexEnabled);
                writer.WriteElementString(xSdaEnabled, sSdaEnabled);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // AuxAnalog ends here

            // Me2100Sw
            var xMe2100ReferenceElectrodeSwitch = "Me2100ReferenceElectrodeSwitch";
            // Written as the enum name and parsed back by Enum.Parse in Read.
            var sMe2100ReferenceElectrodeSwitch = Me2100Hs32ReferenceElectrodeSwitch.ToString();
            writer.WriteElementString(xMe2100ReferenceElectrodeSwitch, sMe2100ReferenceElectrodeSwitch);
            // Me2100Sw ends here

            // Main ends here
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Properties without an element in the file keep their previous values, because only
            // the three collections are cleared; turning Notify off keeps EvtModifySignal from
            // firing during parsing.
            Notify = false;
            _MeaConnectors.Clear();
            _FilterSettings.Clear();
            _AuxAnalogChannelsEnabled.Clear();

            // Moves to the first node, which must be named DataSource; any other name raises
            // FieldAccessException.
            reader.Read();
            reader.IsStartElement();

            if ("DataSource" != reader.Name)
            {
                throw new FieldAccessException("Unexpected start element.");
            }

            // A missing version attribute counts as version 1, so every legacy adjustment after
            // the loop applies.
            var attributeVersion = reader.GetAttribute("version");
            if (attributeVersion == null)
            {
                Version = 1;
            }
            else
            {
                Version = int.Parse(attributeVersion);
            }

            // Stops at the closing DataSource tag, so the reader is left on that end element.
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "DataSource"))
                {
                    break;
                }
                // Empty elements are skipped, so a property whose element is empty keeps its
                // earlier value.
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("DeviceBus" == reader.Name)
                    {
                        // ReadString consumes the element's text and moves the reader on, so each
                        // branch ends with continue.
                        var textDeviceBus = reader.ReadString();

                        // Files before version 10 may contain "RS232", which maps to Undefined.
                        // Any other name that enDeviceBus does not define makes Enum.Parse throw
                        // ArgumentException.
                        if ("RS232" == textDeviceBus && Version < 10)
                        {
                            DeviceBus = enDeviceBus.Undefined;
                        }
                        else
                        {
                            DeviceBus = (enDeviceBus)Enum.Parse(typeof(enDeviceBus), textDeviceBus);
                        }

                        continue;
                    }

                    if ("DeviceName" == reader.Name)
                    {
                        DeviceName = reader.ReadString();
                        continue;
                    }

                    if ("VendorID" == reader.Name)
                    {
                        // Base-16 parsing matches Write's "0x" hex output.
                        VendorID = System.Convert.ToInt32(reader.ReadString(), 16);
                        continue;
                    }

                    if ("ProductID" == reader.Name)
                    {
                        ProductID = System.Convert.ToInt32(reader.ReadString(), 16);
                        continue;
                    }

                    if ("BCDDevice" == reader.Name)
                    {
                        BCDDevice = System.Convert.ToInt32(reader.ReadString(), 16);
                        continue;
                    }

                    if ("SerialNumber" == reader.Name)
                    {
                        SerialNumber = reader.ReadString();
                        continue;
                    }

                    // Files before version 9 used the element name Firmwareversion for the same
                    // text.
                    if ("FirmwareInfo" == reader.Name
                        || ("Firmwareversion" == reader.Name && Version < 9))
                    {
                        FirmwareInfo = reader.ReadString();
                        continue;
                    }

                    if ("HardwareInfo" == reader.Name)
                    {
                        HardwareInfo = reader.ReadString();
                        continue;
                    }

                    if ("UsbInfo" == reader.Name)
                    {
                        UsbInfo = reader.ReadString();
                        continue;
                    }
        
                    // HWChannels
                    if ("HWChannels" == reader.Name)
                    {
                        HWChannels = int.Parse(reader.ReadString());
                        continue;
                    }

                    if ("MeaIds" == reader.Name)
                    {
                        // Appends connectors in file order until the MeaIds end tag; elements
                        // other than MEAId inside it are ignored.
                        while (reader.Read())
                        {
                            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "MeaIds"))
                            {
                                break;
                            }
                            if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                            {
                                if ("MEAId" == reader.Name)
                                {
                                    var connector = (enMEAConnector)Enum.Parse(typeof(enMEAConnector), reader.ReadString());
                                    _MeaConnectors.Add(connector);
                                    continue;
                                }
                            }
                        }
                        continue;
                    }

                    if ("ChannelRouting" == reader.Name)
                    {
                        var text = reader.ReadString();

                        // Same legacy rule as DeviceBus: "RS232" in files before version 10
                        // becomes Undefined.
                        if ("RS232" == text && Version < 10)
                        {
                            ChannelRouting = enChannelRouting.Undefined;
                        }
                        else
                        {
                            ChannelRouting = (enChannelRouting) Enum.Parse(typeof (enChannelRouting), text);
                        }
                        continue;
                    }

                    if ("Range" == reader.Name)
                    {
                        // Assigning through RangeAS sets Range and recomputes the conversion
                        // factors with whatever Gain and Resolution have been read so far.
                        RangeAS = reader.ReadString();
                        continue;
                    }

                    if ("Gain" == reader.Name)
                    {
                        // Files up to version 3 store the gain unscaled; later files store
                        // thousandths, so "100000" becomes 100.0.
                        if (Version <= 3)
                        {
                            Gain = int.Parse(reader.ReadString());
                        }
                        else
                        {
                            Gain = int.Parse(reader.ReadString()) * 0.001;
                        }
                        continue;
                    }

                    if ("AnalogGain" == reader.Name)
                    {
                        // Always read as thousandths; for files before version 14 this is
                        // overwritten with 0 after the loop.
                        AnalogGain = int.Parse(reader.ReadString()) * 0.001;
                        continue;
                    }

                    if ("Resolution" == reader.Name)
                    {
                        // The ADZero this setter computes depends on the RawDataType held at this
                        // moment.
                        Resolution = int.Parse(reader.ReadString());
                        continue;
                    }

                    if ("RawDataType" == reader.Name)
                    {
                        RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                        continue;
                    }

                    if ("SampleRate" == reader.Name)
                    {
                        SampleRateAS = reader.ReadString();
                        continue;
                    }

                    if ("FilterSettings" == reader.Name)
                    {
                        // A missing Count attribute makes int.Parse throw ArgumentNullException.
                        // Two filters with the same Serial make Dictionary.Add throw.
                        var count = int.Parse(reader.GetAttribute("Count"));
                        for (var i = 0; i < count; ++i)
                        {
                            var filter = new PropertyDeviceFilter();
                            filter.Read(reader);

                            _FilterSettings.Add(filter.Serial, filter);
                        }
                        continue;
                    }

                    if ("DigitalChannelEnabled" == reader.Name)
                    {
                        DigitalChannelEnabled = bool.Parse(reader.ReadString());
                        continue;
                    }

                    if ("AuxAnalogChannelsEnabled" == reader.Name)
                    {
                        var count = int.Parse(reader.GetAttribute("Count"));
                        for (var i = 0; i < count; ++i)
                        {
                            // Nullable values record which of the three children were actually
                            // present in this entry.
                            int? multiplexerChannel = null;
                            bool? multiplexEnabled = null;
                            bool? sdaEnabled = null;

                            // Reads one entry's children up to its closing Channels tag.
                            while (reader.Read())
                            {
                                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "Channels"))
                                {
                                    break;
                                }
                                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                                {
                                    if ("MultiplexerChannel" == reader.Name)
                                    {
                                        multiplexerChannel = int.Parse(reader.ReadString());
                                        continue;
                                    }

                                    if ("MulitplexEnabled" == reader.Name)
                                    {
                                        multiplexEnabled = bool.Parse(reader.ReadString());
                                        continue;
                                    }

                                    if ("SdaEnabled" == reader.Name)
                                    {
                                        sdaEnabled = bool.Parse(reader.ReadString());
                                        continue;
                                    }
                                }
                            }

                            // An entry lacking any of its three children is dropped; a repeated
                            // multiplexer channel makes Add throw ArgumentException.
                            if (multiplexerChannel.HasValue && multiplexEnabled.HasValue && sdaEnabled.HasValue)
                            {
                                _AuxAnalogChannelsEnabled.Add(
                                    multiplexerChannel.Value, 
                                    new ValueTuple<int, bool, bool>(multiplexerChannel.Value, multiplexEnabled.Value, sdaEnabled.Value));
                            }
                        }
                        continue;
                    }

                    // Only version 11 files use this older text form; text matching none of the
                    // cases leaves the switch unchanged.
                    if ("MEASwitchSetting" == reader.Name && Version == 11)
                    {
                        switch (reader.ReadString())
                        {
                            case "Switch00":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;
                                break;
                            case "Switch01":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref8;
                                break;
                            case "Switch10":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref16;
                                break;
                            case "Switch11":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref24;
                                break;
                            case "OutdatedSwitch_100":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref32;
                                break;
                        }
                        continue;
                    }

                    if ("Me2100ReferenceElectrodeSwitch" == reader.Name)
                    {
                        Me2100Hs32ReferenceElectrodeSwitch = (enMe2100Hs32ReferenceElectrodeSwitch)Enum.Parse(
                            typeof(enMe2100Hs32ReferenceElectrodeSwitch),
                            reader.ReadString());
                        continue;
                    }
                }
            }

            // These adjustments run after the loop because they depend on values, such as the
            // vendor and product IDs, that may appear anywhere in the element.
            if (1 == Version)
            {
                ChannelRouting = enChannelRouting.Standard;
            }

            // Before version 5 the raw data type is inferred from the device family through
            // DataAcquisitionSystem; ADZero keeps the value computed when Resolution was read.
            if (Version < 5)
            {
                if (IsMea2100OrMea2100Lite() || IsMe2100OrMea2100Mini() || DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100_256)
                {
                    RawDataType = enRawDataType.Microvolt;
                }
                else
                {
                    RawDataType = enRawDataType.MillivoltScaled;
                }
            }

            // Files before version 8 have no digital-channel setting, so it is forced off.
            if (Version < 8)
            {
                DigitalChannelEnabled = false;
            }

            // The reference-electrode switch is forced Off for files before version 11, which also
            // discards any switch value parsed from the file.
            if (Version < 11)
            {
                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;
            }

            if (Version < 14)
            {
                // Resets the analog gain for files written before version 14 and recomputes the
                // analog conversion factor.
                AnalogGain = 0;
            }

            // Notify ends as true whatever it was before Read; one All notification reports the
            // whole load.
            Notify = true;
            LastChangedValue = enValue.All;
            NotifyParameterChange();
        }


        ///////////////////////
        /// PRIVATE MEMBERS ///
        ///////////////////////

        /// <summary>
        /// Computes the conversion factor.
        /// </summary>
        private void ComputeConversionFactor()
        {
            // Tracks whether either factor was assigned, so the event is not raised when both
            // branches below are skipped.
            var allHasBeenSet = false;

            // Integer result after double division. For example, Range 8192000000 with Gain 100
            // and 65536 levels gives 8192000000 / 100 / 65536 = 1250. A positive Gain while the
            // level count is 0 matches neither branch, so ConversionFactor keeps its old value.
            if (Gain > 0 && _Resolution_Level != 0)
            {
                ConversionFactor = (long)(Range / Gain / _Resolution_Level);
                allHasBeenSet = true;
            }
            else if (Gain <= 0)
            {
                ConversionFactor = 0;
                allHasBeenSet = true;
            }

            // Same rule for the analog path, using AnalogRange and AnalogGain with the shared
            // level count.
            if(AnalogGain > 0 && _Resolution_Level != 0)
            {
                AnalogConversionFactor = (long)(AnalogRange / AnalogGain / _Resolution_Level);
                allHasBeenSet = true;
            }
            else if(AnalogGain <= 0)
            {
                AnalogConversionFactor = 0;
                allHasBeenSet = true;
            }

            // Raised only with Notify on. The event carries ConversionFactor, Tick and SampleRate
            // as they are at this moment.
            if (allHasBeenSet)
            {
                if (Notify)
                    EvtModifySignal?.Invoke(this, new ModifySignalEventArgs(ConversionFactor, Tick, SampleRate));
            }
        }

        /// <summary>
        /// Returns the other filter settings ignoring the device channel
        /// </summary>
        public PropertyDeviceFilter GetFilterSettings(int meaID, int meaChannelID)
        {
            // Translates the MEA channel into a hardware channel through the device-MEA map; an
            // unmapped channel yields -1.
            var hwChannelID = GetHardwareChID(meaID, meaChannelID);
            var result = new PropertyDeviceFilter();
            // Devices other than MEA2100 and MEA2100_Lite always get a new default filter object.
            if (!IsMea2100OrMea2100Lite())
            {
                return result;
            }

            // Hardware channels 128 and above look first for the analog post filter. If none
            // exists they fall through to the digital search below, as do lower and unmapped (-1)
            // channels.
            if (hwChannelID >= 128)
            {
                foreach (var item in FilterSettings.Values)
                {
                    // Filters are recognised by the suffix of their serial; the first match in the
                    // dictionary's enumeration order is returned.
                    if (item.Serial.EndsWith(BranelorDeviceSerialIDsFilter.Values.SerialNameAnalogPostFilter))
                    {
                        return item;
                    }
                }
            }

            foreach (var item in FilterSettings.Values)
            {
                if (item.Serial.EndsWith(BranelorDeviceSerialIDsFilter.Values.SerialNameDigitalPostFilter))
                {
                    return item;
                }
            }

            // No matching filter: the fresh default object created above is returned, a new one on
            // each call.
            return result;
        }

        /// <summary>
        /// Clears the device mea channel mapping.
        /// </summary>
        public void ClearDeviceMeaMap()
        {
            _DeviceMeaMap.Clear();
        }

        /// <summary>
        /// Sets the device mea channel mapping.
        /// Note: The hardwareChannel represents the SubDeviceChannel of the hardware!
        /// </summary>
        /// <param name="hardwareChannelID">The hardware channel ID.</param>
        /// <param name="meaID">The mea ID.</param>
        /// <param name="meaChannelID">The mea channel ID.</param>
        public void SetDeviceMeaChannel(int hardwareChannelID, int meaID, int meaChannelID)
        {
            // Upsert: a later call for the same hardware channel replaces the earlier MEA ID and
            // channel.
            if (!_DeviceMeaMap.ContainsKey(hardwareChannelID))
            { 
                _DeviceMeaMap.Add(hardwareChannelID, new ValueTuple<int, int>(meaID, meaChannelID));
            }
            else
            {
                _DeviceMeaMap[hardwareChannelID] = new ValueTuple<int, int>(meaID, meaChannelID);
            }
        }

        /// <summary>
        /// Collects each distinct MEA ID once, in the order the map yields its entries; an empty
        /// map gives an empty array.
        /// </summary>
        public int[] GetMEAIDs()
        {
            var meaIDs = new List<int>();
            foreach (var item in _DeviceMeaMap.Values)
            {
                if (meaIDs.Contains(item.Item1))
                {
                    continue;
                }
                meaIDs.Add(item.Item1);
            }

            return meaIDs.ToArray();
        }

        /// <summary>
        /// Gets the mea ID related to the hardware channels. 
        /// Useful for the digital channel, because it has 120 hardware channels and 1 mea ID.
        /// </summary>
        /// <param name="hardwareChannelID">The hardware channel ID.</param>
        /// <returns>The mea ID.</returns>
        public int GetMEAID(int hardwareChannelID)
        {
            // Returns -1 as a sentinel for hardware channels with no mapping.
            if (_DeviceMeaMap.ContainsKey(hardwareChannelID))
            {
                return _DeviceMeaMap[hardwareChannelID].Item1;
            }
            return -1;
        }

        /// <summary>
        /// Gets the list of mea ids related to the digital channel.
        /// </summary>
        /// <param name="digitalChannelID">The digital channel ID.</param>
        public int[] GetMeaIDsForDigitalChannel(int digitalChannelID)
        {
            var result = new List<int>();
            var hardwareChannelID = -1;
            var hardwareChannelIDSize = -1;

            // On MEA2100 and MEA2100_Lite, DigitalChannelID covers hardware channels 0 to 119, and
            // DigitalChannelID_B covers 120 channels starting at Define.MaxAnalogChannelCount.
            if (IsMea2100OrMea2100Lite())
            {
                if (digitalChannelID == Define.DigitalChannelID)
                {
                    hardwareChannelID = 0;
                }
                else if (digitalChannelID == Define.DigitalChannelID_B)
                {
                    hardwareChannelID = Define.MaxAnalogChannelCount;
                }
                hardwareChannelIDSize = hardwareChannelID + 120;
            }
            // special setting for Mea-Cards
            else if (digitalChannelID == Define.DigitalChannelID)
            {
                // On other systems only DigitalChannelID is handled, covering hardware channels 0
                // up to Define.MaxElectrodeChannelCount - 1; any other ID leaves the start and end
                // at -1, so the loop does not run and the result is empty.
                hardwareChannelID = 0;
                hardwareChannelIDSize = Define.MaxElectrodeChannelCount;
            }

            // Walks the hardware range, skips unmapped channels and keeps each MEA ID once, in
            // order of first appearance.
            for (; hardwareChannelID < hardwareChannelIDSize; ++hardwareChannelID)
            {
                var meaID = GetMEAID(hardwareChannelID);
                if (meaID != -1)
                {
                    if (!result.Contains(meaID))
                    {
                        result.Add(meaID);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the mea channel ID.
        /// </summary>
        /// <param name="hardwareChannelID">The hardware channel ID.</param>
        public int GetMEAChID(int hardwareChannelID)
        {
            // Returns -1 as a sentinel for hardware channels with no mapping.
            if (_DeviceMeaMap.ContainsKey(hardwareChannelID))
            {
                return _DeviceMeaMap[hardwareChannelID].Item2;
            }
            return -1;
        }

        /// <summary>
        /// Gets the hardware channel ID.
        /// </summary>
        /// <param name="meaID">The mea ID.</param>
        /// <param name="meaChID">The mea channel ID.</param>
        public int GetHardwareChID(int meaID, int meaChID)
        {
            // Reverse lookup by linear search. If several hardware channels share a MEA ID and
            // channel, the first in enumeration order is returned; -1 means no match.
            foreach (var item in _DeviceMeaMap)
            {
                if (item.Value.Item1 == meaID)
                {
                    if (item.Value.Item2 == meaChID)
                    {
                        return item.Key;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Depends only on VendorID and ProductID through DataAcquisitionSystem, which is evaluated
        /// once per comparison.
        /// </summary>
        public bool IsMea2100OrMea2100Lite()
        {
            return DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100 ||
                   DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100_Lite;
        }

        /// <summary>
        /// Same derivation as IsMea2100OrMea2100Lite, for the ME2100 and MEA2100_Mini families.
        /// </summary>
        public bool IsMe2100OrMea2100Mini()
        {
            return DataAcquisitionSystem == enDataAcquisitionSystem.ME2100 ||
                   DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100_Mini;
        }

        /// <summary>
        /// Event data raised by the Tick setter and ComputeConversionFactor; the values are fixed
        /// when the object is constructed.
        /// </summary>
        public class ModifySignalEventArgs
            : EventArgs
        {
            public long ConversionFactor { get; private set; }
            public long Tick { get; private set; }
            public int SampleRate { get; private set; }

            public ModifySignalEventArgs(long conversionFactor, long tick, int sampleRate)
            {
                ConversionFactor = conversionFactor;
                Tick = tick;
                SampleRate = sampleRate;
            }
        }

        /// <summary>
        /// Signature of EvtModifySignal; the sender is the PropertyDataSource whose Tick or
        /// conversion factor was just set.
        /// </summary>
        public delegate void ModifySignalEventHandler(object sender, ModifySignalEventArgs e);
    }
}

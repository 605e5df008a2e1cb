// Stand-in for the vendor's USB device driver library (namespace Branelor.Usb), which can't be had: only the types
// and members the program calls. By default no device is attached: device lists are empty, connecting fails with the
// driver's failure code and data acquisition refuses to start. With the environment variable BRANELOR_USB_SIMULATE
// set to "MEA2100" one simulated MEA2100 (60 channels, integrated stimulator) is attached, set to "MEA2100-2x60" one with
// two amplifiers (serial numbers -A and -B) for two MEAs, set to "ME2100+STG" an ME2100 with an HS32 headstage (no
// integrated stimulator) and an external stimulus generator (SimulatedDevice).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Branelor.Usb
{
    public delegate void OnDeviceArrivalRemoval(CBranelorUsbListEntryNet entry);

    public delegate void OnChannelData(CBranelorUsbDacqNet device, int queueHandle, int numSamples);

    public delegate void OnError(string msg, int info);

    public delegate void OnStgPollStatus(uint status, StgStatusNet s, int[] indexList);

    public delegate void OnUpdateFirmwareStatusChange(string status);

    public delegate void OnUpdateFirmwareProgress(int percent);

    public enum enBranelorUsbErrorCodes : uint { BRANELOR_USB_ERROR_CODE_SUCCESS = 0, BRANELOR_USB_ERROR_CODE_NO_DEVICE = 0x80000001 }

    public enum DeviceEnumNet { BRANELOR_ALL_DEVICES, BRANELOR_USB_MEA, E94AndE154USBdeviceClass }

    public enum BranelorBusTypeEnumNet { BRANELOR_USB_BUS, BRANELOR_USB_DEVICE, BRANELOR_USB3_DEVICE }

    // the vendor ID the settings know (PropertyDataSource.DataAcquisitionSystem)
    public enum VendorIdEnumNet { USB_VENDER_ID_UNDEFINED = 0, BRANELOR = 0x1E26, USB_VENDER_ID_BRANELOR = BRANELOR, BIOCAM = 0x1F0B }

    public enum ProductIdEnumNet
    {
        // the MEA2100 family answers on the product IDs the settings know (enDataAcquisitionSystem)
        USB_PID_UNDEFINED = 0, MEA2100_60 = 0xC541, MEA2100_120 = 0xC543, MEA2100_256 = 0xC545, ME2100_120 = 0xC546,
        MEA2100_120B = 0xC548, MEA2100_32 = 0xC600, BIOCAM_X,
        USB_ME128_FAMILY_BS, USB_ME64_DMA, USB_ME64_BI, USB_ME64_BI_MDF, USB_ME64_BI_TUTOR,
        USB_PID_ME2100, USB_PID_MEA2100_HS32, USB_PID_MEA2100_256, USB_PID_ME2100_HS256,
        // the MEA2100's integrated stimulators answer on the MEA2100's own product ID
        USB_PID_MEA2100_4XSTG = MEA2100_60,
        // the external stimulus generator of the simulation
        USB_PID_STG200X = 0xC700
    }

    public enum AdapterTypeEnumNet
    {
        AdapterTypeNotSetNet, AdapterTypeE60Net, AdapterTypeE120Net, AdapterTypeHS120Net, PRODUCT_ID_MEABRIDGE_60CHANNEL,
        PRODUCT_ID_MEABRIDGE_120CHANNEL, PRODUCT_ID_MEABRIDGE_256CHANNEL, PRODUCT_ID_MEA2100256MEABRIDGE_256CHANNEL_A,
        PRODUCT_ID_MEA2100256MEABRIDGE_256CHANNEL_B
    }

    /// <summary>
    /// Firmware destinations of a device; values below 128 are analog headstages, 64 stands for none.
    /// </summary>
    public enum CFirmwareDestinationNet
    {
        FIRMWARE_FOR_AMP_A = 0, FIRMWARE_FOR_AMP_B = 1, CFIRM_DEST_NONE = 64, CFIRM_DEST_FPGA_MEA2100HS = 128,
        CFIRM_DEST_FPGA_MEA2100HS_32, CFIRM_DEST_FPGA_MEA2100HS_HACKATON, CFIRM_DEST_FPGA_MEA2100HS_LARGE3D,
        CFIRM_DEST_PIC_LP2F_32STHS, CFIRM_DEST_PIC_LP2F_64STHS, CFIRM_DEST_PIC_LP2F_LARGE3D, CFIRM_DEST_PIC_LP2F_MEA1K
    }

    public enum DacqGroupChannelEnumNet { BRANELOR_USB_DACQ_GROUP_ELECTRODE, BRANELOR_USB_DACQ_GROUP_ANALOG }

    public enum DataModeEnumNet { BRANELOR_MULTI_DATA_MODE_0, BRANELOR_MULTI_DATA_MODE_4_INT32 }

    public enum SampleSizeNet { BRANELOR_SAMPLE_SIZE_UINT16, BRANELOR_SAMPLE_SIZE_INT32 }

    public enum SampleDstSizeNet { BRANELOR_DST_SAMPLE_SIZE_INT32 }

    public enum FilterTypeEnumNet { BRANELOR_USB_DACQ_FILTER_TYPE_IIR }

    public enum FilterBandEnumNet { BRANELOR_USB_DACQ_FILTER_BAND_HIGH_PASS, BRANELOR_USB_DACQ_FILTER_BAND_LOW_PASS }

    public enum DigitalTargetEnumNet { BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, BRANELOR_USB_DACQ_DIGITAL_PERIF }

    public enum DigitalSourceEnumNet
    {
        BRANELOR_DIGITAL_SOURCE_UNUSED, BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE, BRANELOR_DIGITAL_STIMULUS_TRIGGER,
        BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT2, BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT4, BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT6,
        BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT4, BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT6, BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT8
    }

    public enum SCUDigitalSourceEnumNet
    {
        SCU_DIGITAL_SOURCE_UNUSED, SCU_DS_NONE, SCU_DS_ON_DACQ_SYNC_HIGH_OUT1, SCU_DS_ON_DACQ_SYNC_HIGH_OUT3,
        SCU_HS0_DIGITAL_STIMULUS_STIMULATOR0_OUT2, SCU_HS0_DIGITAL_STIMULUS_STIMULATOR0_OUT4, SCU_HS0_DIGITAL_STIMULUS_STIMULATOR1_OUT4, SCU_HS0_DIGITAL_STIMULUS_STIMULATOR1_OUT6,
        SCU_HS1_DIGITAL_STIMULUS_STIMULATOR0_OUT2, SCU_HS1_DIGITAL_STIMULUS_STIMULATOR0_OUT4, SCU_HS1_DIGITAL_STIMULUS_STIMULATOR1_OUT4, SCU_HS1_DIGITAL_STIMULUS_STIMULATOR1_OUT6,
        SCU_HS2_DIGITAL_STIMULUS_STIMULATOR0_OUT2, SCU_HS2_DIGITAL_STIMULUS_STIMULATOR0_OUT4, SCU_HS2_DIGITAL_STIMULUS_STIMULATOR1_OUT4, SCU_HS2_DIGITAL_STIMULUS_STIMULATOR1_OUT6,
        SCU_HS3_DIGITAL_STIMULUS_STIMULATOR0_OUT2, SCU_HS3_DIGITAL_STIMULUS_STIMULATOR0_OUT4, SCU_HS3_DIGITAL_STIMULUS_STIMULATOR1_OUT4, SCU_HS3_DIGITAL_STIMULUS_STIMULATOR1_OUT6,
        SCU_DS_BNC_DIGIN_0 = 32, SCU_DS_BNC_DIGIN_1, SCU_DS_BNC_DIGIN_2, SCU_DS_BNC_DIGIN_3, SCU_DS_BNC_DIGIN_4, SCU_DS_BNC_DIGIN_5, SCU_DS_BNC_DIGIN_6, SCU_DS_BNC_DIGIN_7, SCU_DS_BNC_DIGIN_8, SCU_DS_BNC_DIGIN_9, SCU_DS_BNC_DIGIN_10, SCU_DS_BNC_DIGIN_11, SCU_DS_BNC_DIGIN_12, SCU_DS_BNC_DIGIN_13, SCU_DS_BNC_DIGIN_14, SCU_DS_BNC_DIGIN_15, SCU_DS_BNC_DIGIN_16, SCU_DS_BNC_DIGIN_17, SCU_DS_BNC_DIGIN_18, SCU_DS_BNC_DIGIN_19, SCU_DS_BNC_DIGIN_20, SCU_DS_BNC_DIGIN_21, SCU_DS_BNC_DIGIN_22, SCU_DS_BNC_DIGIN_23, SCU_DS_BNC_DIGIN_24, SCU_DS_BNC_DIGIN_25, SCU_DS_BNC_DIGIN_26, SCU_DS_BNC_DIGIN_27, SCU_DS_BNC_DIGIN_28, SCU_DS_BNC_DIGIN_29, SCU_DS_BNC_DIGIN_30, SCU_DS_BNC_DIGIN_31
    }

    public enum MEA2100_256DigitalSourceEnumNet
    {
        MEA2100256_DIGITAL_SOURCE_UNUSED, MEA2100256_DIGITAL_STIMULUS_STIMULATOR0_OUT2, MEA2100256_DIGITAL_STIMULUS_STIMULATOR0_OUT4,
        MEA2100256_DIGITAL_STIMULUS_STIMULATOR1_OUT4, MEA2100256_DIGITAL_STIMULUS_STIMULATOR1_OUT6, MEA2100_256_DS_NONE,
        MEA2100_256_DS_ON_DACQ_SYNC_HIGH, MEA2100_256_DS_EXT_DIGIN_0 = 32, MEA2100_256_DS_EXT_DIGIN_1, MEA2100_256_DS_EXT_DIGIN_2, MEA2100_256_DS_EXT_DIGIN_3, MEA2100_256_DS_EXT_DIGIN_4, MEA2100_256_DS_EXT_DIGIN_5, MEA2100_256_DS_EXT_DIGIN_6, MEA2100_256_DS_EXT_DIGIN_7, MEA2100_256_DS_EXT_DIGIN_8, MEA2100_256_DS_EXT_DIGIN_9, MEA2100_256_DS_EXT_DIGIN_10, MEA2100_256_DS_EXT_DIGIN_11, MEA2100_256_DS_EXT_DIGIN_12, MEA2100_256_DS_EXT_DIGIN_13, MEA2100_256_DS_EXT_DIGIN_14, MEA2100_256_DS_EXT_DIGIN_15, MEA2100_256_DS_EXT_DIGIN_16, MEA2100_256_DS_EXT_DIGIN_17, MEA2100_256_DS_EXT_DIGIN_18, MEA2100_256_DS_EXT_DIGIN_19, MEA2100_256_DS_EXT_DIGIN_20, MEA2100_256_DS_EXT_DIGIN_21, MEA2100_256_DS_EXT_DIGIN_22, MEA2100_256_DS_EXT_DIGIN_23, MEA2100_256_DS_EXT_DIGIN_24, MEA2100_256_DS_EXT_DIGIN_25, MEA2100_256_DS_EXT_DIGIN_26, MEA2100_256_DS_EXT_DIGIN_27, MEA2100_256_DS_EXT_DIGIN_28, MEA2100_256_DS_EXT_DIGIN_29, MEA2100_256_DS_EXT_DIGIN_30, MEA2100_256_DS_EXT_DIGIN_31
    }

    public enum SCU_HeadstageIdEnumNet
    {
        MeaHeadstage60Channels, MeaHeadstage120Channels, MeaHeadstage256ChannelsHs32, MeaHeadstage256ChannelsMini,
        MeaHeadstage1024ChannelsMini, SCU_PRODUCT_ID_MEAHS32_BGA_256CHANNEL, SCU_PRODUCT_ID_MEAHS32_BGA_256CHANNELALT
    }

    public enum ReferenceElectrodeSwitchPositionEnumNet
    {
        SCU_REFERENCE_ELECTRODE_SWITCH_CLOSED, SCU_REFERENCE_ELECTRODE_SWITCH_RE0, SCU_REFERENCE_ELECTRODE_SWITCH_RE1,
        SCU_REFERENCE_ELECTRODE_SWITCH_RE2, SCU_REFERENCE_ELECTRODE_SWITCH_RE3
    }

    public enum ReferenceElectrodeModeEnumNet { SCU_REFERENCE_ELECTRODE_MEA_SWITCHED, SCU_REFERENCE_ELECTRODE_FIXED_BIT }

    public enum TriggerSourceEnumNet
    {
        TS_NONE, TS_SOFTWARE, TS_ON_DACQ_SYNC_HIGH, SCU_TS_ON_DACQ_SYNC, TseSoftware, TseInternal1, TseInternal3,
        TsePerformOn0 = 64, TsePerformOn1, TsePerformOn2, TsePerformOn3, TsePerformOn4, TsePerformOn5, TsePerformOn6, TsePerformOn7, TsePerformOn8, TsePerformOn9, TsePerformOn10, TsePerformOn11, TsePerformOn12, TsePerformOn13, TsePerformOn14, TsePerformOn15, TsePerformOn16, TsePerformOn17, TsePerformOn18, TsePerformOn19, TsePerformOn20, TsePerformOn21, TsePerformOn22, TsePerformOn23, TsePerformOn24, TsePerformOn25, TsePerformOn26, TsePerformOn27, TsePerformOn28, TsePerformOn29, TsePerformOn30, TsePerformOn31, TsePerformOn32,
        TS_DIGIN_0_HIGH = 128, TS_DIGIN_1_HIGH, TS_DIGIN_2_HIGH, TS_DIGIN_3_HIGH, TS_DIGIN_4_HIGH, TS_DIGIN_5_HIGH, TS_DIGIN_6_HIGH, TS_DIGIN_7_HIGH, TS_DIGIN_8_HIGH, TS_DIGIN_9_HIGH, TS_DIGIN_10_HIGH, TS_DIGIN_11_HIGH, TS_DIGIN_12_HIGH, TS_DIGIN_13_HIGH, TS_DIGIN_14_HIGH, TS_DIGIN_15_HIGH, TS_DIGIN_16_HIGH, TS_DIGIN_17_HIGH, TS_DIGIN_18_HIGH, TS_DIGIN_19_HIGH, TS_DIGIN_20_HIGH, TS_DIGIN_21_HIGH, TS_DIGIN_22_HIGH, TS_DIGIN_23_HIGH, TS_DIGIN_24_HIGH, TS_DIGIN_25_HIGH, TS_DIGIN_26_HIGH, TS_DIGIN_27_HIGH, TS_DIGIN_28_HIGH, TS_DIGIN_29_HIGH, TS_DIGIN_30_HIGH, TS_DIGIN_31_HIGH
    }

    public enum RetriggerActionEnumNet { RA_IGNORE, RA_RESTART, RA_STOP, RA_GATE, ReaTriggerScan, ReaRefreshPattern, ReaStopTrigger, ReaGate }

    public enum STG_DestinationEnumNet
    {
        STG_DEST_CHANNEL, STG_DEST_DOUT, STG_DEST_CHANNEL_DIG, STG_DestinationCurrentNet, STG_DestinationVoltageNet, STG_DestinationSyncNet
    }

    public enum ElectrodeModeEnumNet { ELM_CONNECT, ELM_CONNECT_TO_UNITY_GAIN, ElectrodeModeRecordingBufferedNet, ElectrodeModeStimulateShortingNet }

    public enum ElectrodeDacMuxEnumNet { ELD_DAC_NONE, ELD_DAC_1, ELD_DAC_2, ELD_DAC_3 }

    public enum StimulationLayoutConfigurationEnumNet { STG_SL_SCU_64X2 }

    public enum Stg200xTriggerStatusEnumNet { TRIG_STATUS_STG_RUN, Stg200xTriggerStateIdleNet, Stg200xTriggerStateStimulatingNet }

    public enum HEADSTAGE_ID_TYPE_FLAG : uint
    {
        BOARDTYPE_32ST_PTY_HS_REV0 = 0x0100, BOARDTYPE_16ST_MEA2100_HS_REV0 = 0x0200, BOARDTYPE_16ST_MEA2100_HS_PTY_REV0 = 0x1200,
        BOARDTYPE_32ST_MEA2100_HS_REV4 = 0x0304, BOARDTYPE_64ST_MEA2100_HS_REV0 = 0x0400, BOARDTYPE_64ST_MEA2100_HS_REV1 = 0x0401
    }

    public class DeviceIdNet
    {
        public VendorIdEnumNet IdVendor { get; set; }

        public ProductIdEnumNet IdProduct { get; set; }

        public BranelorBusTypeEnumNet BusType { get; set; }

        public int BcdDevice { get; set; }
    }

    public class CBranelorUsbListEntryNet
    {
        public DeviceIdNet DeviceId { get; set; } = new DeviceIdNet();

        public string DeviceName { get; set; } = "";

        public string SerialNumber { get; set; } = "";

        public string Manufacturer { get; set; } = "";

        public string Product { get; set; } = "";

        public string HwVersion { get; set; } = "";
    }

    /// <summary>
    /// The list of attached devices: empty, because no device is attached.
    /// </summary>
    public class CBranelorUsbListNet
    {
        private readonly List<CBranelorUsbListEntryNet> entries = new List<CBranelorUsbListEntryNet>();

        public event OnDeviceArrivalRemoval DeviceArrival;

        public event OnDeviceArrivalRemoval DeviceRemoval;

        public CBranelorUsbListNet()
        {
        }

        public CBranelorUsbListNet(DeviceEnumNet devices)
        {
            Initialize(devices);
        }

        public void Initialize(DeviceEnumNet devices)
        {
            entries.Clear();
            if (SimulatedDevice.Instance != null)
                entries.AddRange(SimulatedDevice.Instance.Entries);
        }

        public uint GetNumberOfDevices() => (uint)entries.Count;

        public CBranelorUsbListEntryNet GetUsbListEntry(uint index) => entries[(int)index];

        public CBranelorUsbListEntryNet[] GetUsbListEntries() => entries.ToArray();

        internal void Raise(CBranelorUsbListEntryNet entry, bool arrival) => (arrival ? DeviceArrival : DeviceRemoval)?.Invoke(entry);
    }

    public class CUsbExceptionNet : Exception
    {
        public CUsbExceptionNet(string message, uint status) : base(message)
        {
            Status = status;
        }

        public uint Status { get; private set; }
    }

    /// <summary>
    /// Firmware versions of a device.
    /// </summary>
    public class CVersionNet
    {
        private readonly Dictionary<CFirmwareDestinationNet, uint> versions;

        internal CVersionNet(Dictionary<CFirmwareDestinationNet, uint> versions)
        {
            this.versions = versions;
        }

        public uint GetVersionInt(CFirmwareDestinationNet destination) => versions.TryGetValue(destination, out uint v) ? v : 0;

        public uint GetNumEntries() => (uint)versions.Count;

        public string GetDestinationName(uint index) => new List<CFirmwareDestinationNet>(versions.Keys)[(int)index].ToString();

        public string GetVersionString(uint index) => DriverVersionNet.FormatVersion(new List<uint>(versions.Values)[(int)index]);
    }

    public static class DriverVersionNet
    {
        public static string FormatVersion(uint version) => (version >> 24) + "." + ((version >> 16) & 0xFF) + "." + (version & 0xFFFF);
    }

    /// <summary>
    /// A USB device of the driver. Without an attached device every connect fails.
    /// </summary>
    public class CBranelorUsbNet
    {
        public const uint Status_DeviceRemoved = 0x80000002;

        protected CBranelorUsbListEntryNet entry;

        public CBranelorUsbNet()
        {
        }

        public CBranelorUsbNet(BranelorBusTypeEnumNet bus)
        {
        }

        public string SerialNumber => entry?.SerialNumber ?? "";

        public virtual uint Connect(CBranelorUsbListEntryNet listEntry)
        {
            if (SimulatedDevice.Instance == null || listEntry == null || !SimulatedDevice.Instance.Entries.Exists(e => e.SerialNumber == listEntry.SerialNumber))
                return (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_NO_DEVICE;
            entry = listEntry;
            return (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_SUCCESS;
        }

        public void Disconnect()
        {
            entry = null;
        }

        public bool IsConnected() => entry != null;

        public uint GetStatus(ref uint status)
        {
            status = entry == null ? Status_DeviceRemoved : 0;
            return status;
        }

        public DeviceIdNet GetDeviceId() => entry?.DeviceId;

        public CBranelorUsbListEntryNet GetUsbListEntry() => entry;

        public uint GetFirmwareVersion(CFirmwareDestinationNet destination) => GetVersion()?.GetVersionInt(destination) ?? 0;

        public CVersionNet GetVersion() => entry == null ? null : new CVersionNet(new Dictionary<CFirmwareDestinationNet, uint>(SimulatedDevice.Instance.Firmware));
    }

    public class CBranelorUsbDacqNet : CBranelorUsbNet
    {
        public CBranelorUsbDacqNet()
        {
        }

        public CBranelorUsbDacqNet(BranelorBusTypeEnumNet bus) : base(bus)
        {
        }
    }

    public class CFilterPropertyNet
    {
        public FilterTypeEnumNet FilterType { get; set; }

        public FilterBandEnumNet FilterBand { get; set; }

        public string FilterFamily { get; set; } = "";

        public uint Order { get; set; }

        public uint CornerFrequencymHz { get; set; }
    }

    public class DigitalSource<T>
    {
        public DigitalSource(T source)
        {
            Source = source;
        }

        public T Source { get; private set; }
    }

    /// <summary>
    /// Hardware facts of a data acquisition device.
    /// </summary>
    public class CHWInfoNet
    {
        private readonly bool connected;

        internal CHWInfoNet(bool connected)
        {
            this.connected = connected;
        }

        public void GetNumberOfHWADCChannels(out int channels)
        {
            channels = connected ? SimulatedDevice.Channels : 0;
        }

        public void GetNumberOfHWDigitalChannels(ref int channels)
        {
            channels = connected ? 1 : 0;
        }

        public bool IsDigitalChannelDedicated() => connected;
    }

    /// <summary>
    /// An MEA data acquisition device. Without an attached device it keeps its settings and refuses to start.
    /// </summary>
    public class CMeaDeviceNet : CBranelorUsbDacqNet
    {
        private readonly OnChannelData onChannelData;
        private Timer acquisition;
        private int framesPerBlock;
        private int sampleRate;
        private bool[] selectedChannels = new bool[0];
        private int voltageRange;
        private readonly Dictionary<int, DataModeEnumNet> dataModes = new Dictionary<int, DataModeEnumNet>();

        public CMeaDeviceNet()
        {
        }

        public CMeaDeviceNet(BranelorBusTypeEnumNet bus) : base(bus)
        {
        }

        protected CMeaDeviceNet(OnChannelData onChannelData)
        {
            this.onChannelData = onChannelData;
        }

        public AdapterTypeEnumNet GetAdapterType() => IsConnected() ? AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_60CHANNEL : AdapterTypeEnumNet.AdapterTypeNotSetNet;

        public CHWInfoNet HWInfo() => new CHWInfoNet(IsConnected());

        public string GetHardwareRevision() => "";

        public string GetDeviceRootHubVendorName() => "";

        public void SetNumberOfAnalogChannels(uint electrode, uint digital, uint analog, uint checksum, uint timestamp)
        {
        }

        public void SetNumberOfChannels(int channels)
        {
        }

        public void SetVoltageRangeInMicroVolt(int microVolt, int group)
        {
            voltageRange = microVolt;
        }

        public int GetVoltageRangeInMilliVolt() => voltageRange / 1000;

        public int GetGain() => 1000;

        public int GetAnalogGain() => 1000;

        public int GetAdcDataFormat(int group) => 16;

        public void GetHardwareMinRange(int index, DacqGroupChannelEnumNet group, ref int value, ref int exponent)
        {
            value = 0;
            exponent = 0;
        }

        public void GetHardwareMaxRange(int index, DacqGroupChannelEnumNet group, ref int value, ref int exponent)
        {
            value = 0;
            exponent = 0;
        }

        public void SetDataMode(DataModeEnumNet mode, int group)
        {
            dataModes[group] = mode;
        }

        public DataModeEnumNet GetDataMode(int group) => dataModes.TryGetValue(group, out DataModeEnumNet m) ? m : DataModeEnumNet.BRANELOR_MULTI_DATA_MODE_0;

        public CFilterPropertyNet[] GetFilterProperties(DacqGroupChannelEnumNet group) => new CFilterPropertyNet[0];

        public void SetSamplerate(int rate, int oversample, int group)
        {
            sampleRate = rate;
        }

        public void EnableChecksum(bool enable, int group)
        {
        }

        public void EnableTimestamp(bool enable, int group)
        {
        }

        public void EnableDigitalIn(bool enable, int group)
        {
        }

        public void SetTriggerMaskValue(int mask, int value, int group)
        {
        }

        public void SetDigitalSource<T>(DigitalTargetEnumNet target, int channel, DigitalSource<T> source, int group)
        {
        }

        public void SetDigitalSource(DigitalTargetEnumNet target, int channel, DigitalSourceEnumNet source, int group)
        {
        }

        public void SetDigitalSource(DigitalTargetEnumNet target, int channel, SCUDigitalSourceEnumNet source, int group)
        {
        }

        public void SetDigitalSource(DigitalTargetEnumNet target, int channel, MEA2100_256DigitalSourceEnumNet source, int group)
        {
        }

        public void GetChannelLayout(ref int analog, ref int digital, ref int checksum, ref int timestamp, ref int channelsInBlock, int group)
        {
            analog = digital = checksum = timestamp = channelsInBlock = 0;
        }

        public void SetSelectedChannelsQueue(bool[] selected, int queueSize, int threshold, SampleSizeNet size, SampleDstSizeNet dstSize, int channelsInBlock)
        {
            SetSelectedChannelsQueue(selected, queueSize, threshold, size, channelsInBlock);
        }

        public void SetSelectedChannelsQueue(bool[] selected, int queueSize, int threshold, SampleSizeNet size, int channelsInBlock)
        {
            selectedChannels = (bool[])selected.Clone();
            framesPerBlock = threshold;
        }

        public void AddSelectedChannelsQueue(int offset, int channels, bool[] selected, int queueSize, int threshold, SampleSizeNet size)
        {
        }

        public void ChannelBlock_SetCommonThreshold(int threshold)
        {
        }

        /// <summary>
        /// A block of the flat signal: the AD zero (32768) for every selected channel, or the word of the digital
        /// inputs on queue 1.
        /// </summary>
        public Dictionary<int, ushort[]> ChannelBlock_ReadFramesDictUI16(int handle, int frames, ref int framesRead)
        {
            var data = new Dictionary<int, ushort[]>();
            foreach (int channel in ReadChannels(handle))
            {
                data[channel] = new ushort[frames];
                for (int i = 0; i < frames; i++) data[channel][i] = handle == 1 ? SimulatedDevice.Instance.DigitalIn : (ushort)32768;
            }
            framesRead = IsConnected() ? frames : 0;
            return data;
        }

        /// <summary>
        /// A block of the flat signal: 0 for every selected channel, or one channel on queue 1.
        /// </summary>
        public Dictionary<int, int[]> ChannelBlock_ReadFramesDictI32(int handle, int frames, ref int framesRead)
        {
            var data = new Dictionary<int, int[]>();
            foreach (int channel in ReadChannels(handle))
                data[channel] = new int[frames];
            framesRead = IsConnected() ? frames : 0;
            return data;
        }

        private IEnumerable<int> ReadChannels(int handle)
        {
            if (!IsConnected())
                yield break;
            if (handle == 1)
            {
                yield return 0;
                yield break;
            }
            for (int i = 0; i < selectedChannels.Length; i++)
                if (selectedChannels[i])
                    yield return i;
        }

        /// <summary>
        /// Calls the channel data callback with a block of frames as often as the sample rate fills one.
        /// </summary>
        public void StartDacq()
        {
            if (!IsConnected())
                throw new CUsbExceptionNet("No device connected.", Status_DeviceRemoved);
            int frames = framesPerBlock > 0 ? framesPerBlock : Math.Max(1, sampleRate / 10);
            int period = Math.Max(1, (int)(1000L * frames / Math.Max(1, sampleRate)));
            acquisition = new Timer(state => onChannelData?.Invoke(this, 0, frames), null, period, period);
        }

        public void StopDacq()
        {
            acquisition?.Dispose();
            acquisition = null;
        }
    }

    public class CMC_CardDeviceNet : CMeaDeviceNet
    {
        public CMC_CardDeviceNet()
        {
        }

        public CMC_CardDeviceNet(OnChannelData onChannelData, OnError onError) : base(onChannelData)
        {
        }
    }

    public class CMeaUSBDeviceNet : CMeaDeviceNet
    {
        public CMeaUSBDeviceNet()
        {
        }

        public CMeaUSBDeviceNet(OnChannelData onChannelData, OnError onError) : base(onChannelData)
        {
        }
    }

    /// <summary>
    /// Headstage functions of the MEA2100 signal collector unit.
    /// </summary>
    public class CSCUFunctionNet
    {
        private readonly CBranelorUsbNet device;

        public CSCUFunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public uint GetMaxNumberOfHeadstages() => device.IsConnected() ? 1u : 0u;

        // the simulated ME2100 carries one HS32 headstage (32 analog channels); other devices report none
        private bool HasHs32() => device.IsConnected() && device.GetDeviceId().IdProduct == ProductIdEnumNet.ME2100_120;

        public bool IsHeadstageAvailable(uint headstage) => HasHs32() && headstage == 0;

        public SCU_HeadstageIdEnumNet GetHeadstageID(uint headstage) => HasHs32() ? SCU_HeadstageIdEnumNet.MeaHeadstage256ChannelsHs32 : SCU_HeadstageIdEnumNet.MeaHeadstage60Channels;

        public uint GetHeadstageNumberOfAnalogChannels(uint headstage) => HasHs32() ? 32u : 0u;

        public int GetHeadstageAdcRangeInMicroVolt(uint headstage) => 0;

        public int GetHeadstageGainInPermille(uint headstage) => 1000;

        public int GetHeadstageDacCurrentRangeInMicroAmpere(uint headstage) => 0;

        public int GetHeadstageDacVoltageRangeInMilliVolt(uint headstage) => 0;

        public int GetHeadstageDacVoltageResolutionInMicroVolt(uint headstage) => 0;

        public void SetReferenceElectrodeSwitchState(uint headstage, ReferenceElectrodeSwitchPositionEnumNet state)
        {
        }

        public void SetReferenceElectrodeMode(uint headstage, ReferenceElectrodeModeEnumNet mode)
        {
        }
    }

    public class CMEA2100x256FunctionNet
    {
        public CMEA2100x256FunctionNet(CStg200xDownloadNet device)
        {
        }

        public void SetLayoutConfiguration(StimulationLayoutConfigurationEnumNet configuration)
        {
        }
    }

    public class StgStatusNet
    {
        public Stg200xTriggerStatusEnumNet[] TiggerStatus { get; set; } = new Stg200xTriggerStatusEnumNet[0];
    }

    /// <summary>
    /// Stimulus helpers of the stimulator: sideband (blanking and sync) and unrolled stimulus data.
    /// </summary>
    public class CStimulusFunctionNet
    {
        public class SidebandData
        {
            public int[] Sideband { get; set; } = new int[0];

            public ulong[] Duration { get; set; } = new ulong[0];
        }

        public class StimulusDeviceDataAndUnrolledData
        {
            public int[] UnrolledAmplitude { get; set; } = new int[0];

            public ulong[] UnrolledDuration { get; set; } = new ulong[0];
        }

        /// <summary>
        /// Joins blanking and sync segments into one sideband: bit0 while blanking, bit3 while sync.
        /// </summary>
        public SidebandData CreateSideband(int[] blank, int[] sync, ulong[] duration, uint bit0, uint bit3, uint bit4)
        {
            var result = new SidebandData { Sideband = new int[duration.Length], Duration = (ulong[])duration.Clone() };
            for (int i = 0; i < duration.Length; i++)
            {
                int value = 0;
                if (i < blank.Length && blank[i] != 0) value |= (int)bit0;
                if (i < sync.Length && sync[i] != 0) value |= (int)bit3;
                result.Sideband[i] = value;
            }
            return result;
        }

        public StimulusDeviceDataAndUnrolledData PrepareData(int channel, int[] amplitude, ulong[] duration, STG_DestinationEnumNet destination)
        {
            return new StimulusDeviceDataAndUnrolledData { UnrolledAmplitude = (int[])amplitude.Clone(), UnrolledDuration = (ulong[])duration.Clone() };
        }
    }

    /// <summary>
    /// A stimulus generator. Without an attached device it keeps the stimulus data it is given and reports no hardware.
    /// </summary>
    public class CStg200xDownloadNet : CBranelorUsbNet, IDisposable
    {
        public event OnStgPollStatus Stg200xPollStatusEvent;

        public CStg200xDownloadNet()
        {
        }

        public CStg200xDownloadNet(OnStgPollStatus onPollStatus)
        {
            Stg200xPollStatusEvent += onPollStatus;
        }

        private readonly Dictionary<uint, int[]> channelData = new Dictionary<uint, int[]>();
        private uint running;

        // connected to the external stimulus generator of the simulation, whose memory keeps what it is sent
        private bool IsExternalStg => IsConnected() && entry.DeviceId.IdProduct == ProductIdEnumNet.USB_PID_STG200X;

        private uint Running
        {
            get => IsExternalStg ? SimulatedDevice.Instance.StgRunning : running;
            set
            {
                if (IsExternalStg)
                    SimulatedDevice.Instance.StgRunning = value;
                else
                    running = value;
            }
        }

        public CStimulusFunctionNet Stimulus { get; } = new CStimulusFunctionNet();

        /// <summary>
        /// Starts the stimulators of the mask; the status poll reports them running.
        /// </summary>
        public void SendStart(uint mask)
        {
            if (!IsConnected())
                return;
            Running |= mask;
            PollStatus();
        }

        public void SendStop(uint mask)
        {
            if (!IsConnected())
                return;
            Running &= ~mask;
            PollStatus();
        }

        private void PollStatus()
        {
            var status = new StgStatusNet { TiggerStatus = new Stg200xTriggerStatusEnumNet[8] };
            for (int i = 0; i < 8; i++)
                status.TiggerStatus[i] = (Running & (1u << i)) != 0 ? Stg200xTriggerStatusEnumNet.TRIG_STATUS_STG_RUN : Stg200xTriggerStatusEnumNet.Stg200xTriggerStateIdleNet;
            Stg200xPollStatusEvent?.Invoke(0, status, new int[0]);
        }

        public void GetStgVersionInfo(ref string firmware, ref string hardware)
        {
            firmware = IsConnected() ? DriverVersionNet.FormatVersion(GetFirmwareVersion(CFirmwareDestinationNet.FIRMWARE_FOR_AMP_A)) : "";
            hardware = IsConnected() ? entry.HwVersion : "";
        }

        public void SetupTrigger(uint first, uint[] channelMap, uint[] syncMap, uint[] repeat)
        {
        }

        public void SetTriggerSource(uint trigger, TriggerSourceEnumNet source)
        {
        }

        public void SetupRetriggerMode(sbyte trigger, RetriggerActionEnumNet whileRunning, RetriggerActionEnumNet whenDone)
        {
        }

        public void SetCurrentMode()
        {
        }

        public void SetVoltageMode()
        {
        }

        public void SetVoltageMode(uint channel)
        {
        }

        /// <summary>
        /// Keeps the stimulus of a stimulator as the device would.
        /// </summary>
        public void PrepareAndSendData(uint channel, int[] amplitude, ulong[] duration, STG_DestinationEnumNet destination)
        {
            if (IsConnected())
                channelData[channel] = (int[])amplitude.Clone();
        }

        public void SendChannelData(uint channel, ushort[] data, ulong[] duration)
        {
            if (IsExternalStg)
                SimulatedDevice.Instance.StgChannelData[channel] = ((ushort[])data.Clone(), (ulong[])duration.Clone());
        }

        public void SendSyncData(uint channel, ushort[] data, ulong[] duration)
        {
            if (IsExternalStg)
                SimulatedDevice.Instance.StgSyncData[channel] = ((ushort[])data.Clone(), (ulong[])duration.Clone());
        }

        public void ClearChannelData(uint channel)
        {
            channelData.Remove(channel);
            if (IsExternalStg)
                SimulatedDevice.Instance.StgChannelData.Remove(channel);
        }

        public void ClearSyncData(uint channel)
        {
            if (IsExternalStg)
                SimulatedDevice.Instance.StgSyncData.Remove(channel);
        }

        public int GetCurrentRangeInNanoAmp(uint channel) => 0;

        public int GetCurrentResolutionInNanoAmp(uint channel) => 0;

        public int GetVoltageRangeInMicroVolt(uint channel) => 0;

        public int GetVoltageResolutionInMicroVolt(uint channel) => 0;

        public long GetTotalMemory() => IsConnected() ? 6L * 1024 * 1024 : 0;

        public long GetMemory() => 0;

        // the external stimulus generator: 2 channels at 50 kHz, ±8 V in 1 mV steps, ±16 mA in 1 µA steps, 16-bit DACs
        // with a sign bit, 2 trigger inputs
        public int GetNumberOfAnalogChannels() => IsExternalStg ? 2 : 0;

        public int GetOutputRate() => IsExternalStg ? 50000 : 0;

        public void GetAnalogRanges(int channel, ref int voltage, ref int current)
        {
            voltage = IsExternalStg ? 8000 : 0;
            current = IsExternalStg ? 16000 : 0;
        }

        public void GetAnalogResolution(int channel, ref int voltage, ref int current)
        {
            voltage = current = IsExternalStg ? 1 : 0;
        }

        public int GetDACResolution() => IsExternalStg ? 16 : 0;

        public uint GetNumberOfTriggerInputs() => IsExternalStg ? 2u : 0u;

        public void SetBlankingEnable(uint channel, bool enable)
        {
        }

        public void SetBlankingEnable(uint headstage, bool[] enable)
        {
        }

        public void SetElectrodeMode(uint channel, ElectrodeModeEnumNet mode)
        {
        }

        public void SetElectrodeMode(uint headstage, ElectrodeModeEnumNet[] mode)
        {
        }

        public void SetElectrodeDacMux(uint headstage, uint stimulator, uint[] mux)
        {
        }

        public void SetElectrodeDacMux(uint headstage, uint stimulator, ElectrodeDacMuxEnumNet[] mux)
        {
        }

        public void SetElectrodeEnable(uint headstage, uint stimulator, bool[] enable)
        {
        }

        public void SetEnableAmplifierProtectionSwitch(uint channel, bool enable)
        {
        }

        public void SetEnableAmplifierProtectionSwitch(uint headstage, bool[] enable)
        {
        }

        public void SetExternalElectrodeEnable(uint headstage, uint stimulator, bool enable)
        {
        }

        public void SetExternalElectrodeEnable(uint headstage, uint stimulator, bool[] enable)
        {
        }

        public void Dispose()
        {
            Disconnect();
        }
    }

    /// <summary>
    /// Writes firmware into a device. Without an attached device it fails at once. The simulated device takes the
    /// version that the first line of the firmware file names (major.minor.build).
    /// </summary>
    public class CBranelorUsbFactoryNet
    {
        public uint UpdateFirmware(string file, CBranelorUsbListEntryNet entry, CFirmwareDestinationNet destination,
            OnUpdateFirmwareStatusChange statusChange, OnUpdateFirmwareProgress progress, bool verify)
        {
            SimulatedDevice device = SimulatedDevice.Instance;
            if (device == null || entry == null || !device.Entries.Exists(e => e.SerialNumber == entry.SerialNumber) || !File.Exists(file))
            {
                statusChange?.Invoke("No device connected.");
                return (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_NO_DEVICE;
            }
            statusChange?.Invoke("Writing " + Path.GetFileName(file));
            string[] version = File.ReadAllLines(file)[0].Trim().Split('.');
            for (int percent = 0; percent <= 100; percent += 20)
                progress?.Invoke(percent);
            device.Firmware[destination] = (uint.Parse(version[0]) << 24) | (uint.Parse(version[1]) << 16) | uint.Parse(version[2]);
            statusChange?.Invoke("Done");
            return (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_SUCCESS;
        }
    }

    /// <summary>
    /// The device the stand-in simulates when the environment variable BRANELOR_USB_SIMULATE is "MEA2100": an MEA2100
    /// with 60 channels and an integrated stimulator, firmware 1.0.0 in its amplifier and its FPGA; "MEA2100-2x60": the
    /// same with a second amplifier, which the driver lists as a second device (serial number -B); "ME2100+STG": an
    /// ME2100 with an HS32 headstage and no integrated stimulator, and beside it an external stimulus generator.
    /// </summary>
    public class SimulatedDevice
    {
        // the AD converter of an amplifier: 60 electrodes and 4 analog inputs
        internal const int Channels = 64;
        private static SimulatedDevice instance;
        private string simulate;

        public static SimulatedDevice Instance
        {
            get
            {
                string simulate = Environment.GetEnvironmentVariable("BRANELOR_USB_SIMULATE");
                if (simulate != "MEA2100" && simulate != "MEA2100-2x60" && simulate != "ME2100+STG")
                    return null;
                if (instance == null || instance.simulate != simulate)
                {
                    instance = simulate == "ME2100+STG" ? new SimulatedDevice() : new SimulatedDevice(simulate == "MEA2100" ? 1 : 2);
                    instance.simulate = simulate;
                }
                return instance;
            }
        }

        /// <summary>
        /// The ME2100 with its HS32 headstage and the external stimulus generator.
        /// </summary>
        private SimulatedDevice()
        {
            Entries.Add(new CBranelorUsbListEntryNet
            {
                DeviceId = new DeviceIdNet { IdVendor = VendorIdEnumNet.BRANELOR, IdProduct = ProductIdEnumNet.ME2100_120, BusType = BranelorBusTypeEnumNet.BRANELOR_USB_DEVICE, BcdDevice = 0x300 },
                DeviceName = "ME2100-System (simulated)",
                SerialNumber = "SIM00002-A",
                Manufacturer = "Branelor",
                Product = "ME2100",
                HwVersion = "1"
            });
            Entries.Add(new CBranelorUsbListEntryNet
            {
                DeviceId = new DeviceIdNet { IdVendor = VendorIdEnumNet.BRANELOR, IdProduct = ProductIdEnumNet.USB_PID_STG200X, BusType = BranelorBusTypeEnumNet.BRANELOR_USB_DEVICE },
                DeviceName = "STG (simulated)",
                SerialNumber = "SIM00003",
                Manufacturer = "Branelor",
                Product = "STG",
                HwVersion = "1"
            });
        }

        private SimulatedDevice(int amplifiers)
        {
            foreach (string amplifier in new[] { "A", "B" }.Take(amplifiers))
            {
                Entries.Add(new CBranelorUsbListEntryNet
                {
                    DeviceId = new DeviceIdNet { IdVendor = VendorIdEnumNet.BRANELOR, IdProduct = ProductIdEnumNet.MEA2100_60, BusType = BranelorBusTypeEnumNet.BRANELOR_USB_DEVICE, BcdDevice = 0x300 },
                    DeviceName = (amplifiers == 1 ? "MEA2100-60-System" : "MEA2100-2x60-System") + " (simulated)",
                    SerialNumber = "SIM00001-" + amplifier,
                    Manufacturer = "Branelor",
                    Product = "MEA2100",
                    HwVersion = "1"
                });
            }
            if (amplifiers == 2)
                Firmware[CFirmwareDestinationNet.FIRMWARE_FOR_AMP_B] = Firmware[CFirmwareDestinationNet.FIRMWARE_FOR_AMP_A];
        }

        /// <summary>
        /// The entries of the amplifiers in the device list.
        /// </summary>
        public List<CBranelorUsbListEntryNet> Entries { get; } = new List<CBranelorUsbListEntryNet>();

        /// <summary>
        /// The levels of the digital inputs, bit 0 = input 0; nothing is wired to them, so they stay low unless set.
        /// </summary>
        public ushort DigitalIn { get; set; }

        /// <summary>
        /// What the external stimulus generator holds per channel: the downloaded DAC words and their durations (µs).
        /// </summary>
        public Dictionary<uint, (ushort[] Data, ulong[] Duration)> StgChannelData { get; } = new Dictionary<uint, (ushort[] Data, ulong[] Duration)>();

        /// <summary>
        /// The sync output pattern of the external stimulus generator per channel.
        /// </summary>
        public Dictionary<uint, (ushort[] Data, ulong[] Duration)> StgSyncData { get; } = new Dictionary<uint, (ushort[] Data, ulong[] Duration)>();

        /// <summary>
        /// The channels of the external stimulus generator that run, bit 0 = channel 0.
        /// </summary>
        public uint StgRunning { get; internal set; }

        public Dictionary<CFirmwareDestinationNet, uint> Firmware { get; } = new Dictionary<CFirmwareDestinationNet, uint>
        {
            { CFirmwareDestinationNet.FIRMWARE_FOR_AMP_A, 0x01000000 },
            { CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS, 0x01000000 }
        };
    }

    public class HeadStageIDType : IComparable<HeadStageIDType>, IComparable
    {
        public uint ID { get; set; }

        public uint TypeValue { get; set; }

        public int CompareTo(HeadStageIDType other) => ID.CompareTo(other.ID);

        public int CompareTo(object other) => CompareTo((HeadStageIDType)other);
    }

    public class HeadStageIDTypeState
    {
        public HeadStageIDType IdType { get; set; } = new HeadStageIDType();

        public bool ControlState { get; set; }
    }

    /// <summary>
    /// Wireless headstage functions; no headstage is in reach.
    /// </summary>
    public class CW2100_FunctionNet
    {
        public CW2100_FunctionNet(CBranelorUsbNet device)
        {
        }

        public HeadStageIDTypeState GetSelectedHeadstageState(int slot) => new HeadStageIDTypeState();

        public uint GetPicFirmwareType(int slot) => 0;

        public uint GetFPGAFirmwareType(int slot) => 0;

        public HeadStageIDType[] GetAvailableHeadstages(int timeout) => new HeadStageIDType[0];

        public void SelectHeadstage(uint id, int slot)
        {
        }
    }
}

namespace Branelor.Usb.CMOSMEA2DLowLevel
{
    /// <summary>
    /// Low-level access to CMOS MEAs; the program only imports the namespace.
    /// </summary>
    internal static class CmosMea2D
    {
    }
}

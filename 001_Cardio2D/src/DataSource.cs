/*
 * Finds, configures and streams from the acquisition hardware, or replays a recorded file in its
 * place, and turns raw sample blocks into timed packets per MEA. BuildDeviceList scans the USB
 * list into DeviceList and merges the two amplifier halves of one unit by serial prefix. Selecting
 * CurrentDevice copies its identity into the shared PropertyDataSource and runs
 * InitializeDataSource, which creates one device object and two DataQueues per USB entry and sizes
 * a shared Barrier to that count. Start configures and starts every device, whose OnChannelData
 * callbacks (or simulator events during replay) push blocks into the queues by serial. Each queue
 * handler files its block into shared accumulators under dataQueueSyncLock, and the queue that
 * completes a barrier phase raises the data and timestamp events and applies pending stop or
 * next-recording requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Branelor.CardioFileIO;
using Branelor.DataStream;
using WelviNia;
using Branelor.Usb;
using static System.Math;
using Device = Branelor.CardioFileIO.Configuration.Device;

namespace Cardio2D
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////
    internal class DataSource
    {
        #region constants
        /// <summary>
        /// Appended to ChannelRoutingPath plus the routing's name to form the XML map file that
        /// SetDeviceMeaMap loads for the file-based routings.
        /// </summary>
        const string routingFileExtension = ".xml";
        #endregion

        #region private data
        /// <summary>
        /// Live list of USB devices of the enumerated class. BuildDeviceList walks it by index, and
        /// its arrival and removal events, wired in the constructor, rebuild DeviceList.
        /// </summary>
        readonly CBranelorUsbListNet usbList = new CBranelorUsbListNet(DeviceEnumNet.BRANELOR_USB_MEA);
        /// <summary>
        /// Starts as an empty placeholder with a blank serial and an empty possible-device list, so
        /// the CurrentDevice setter and the removal handler can compare IDs before any device has
        /// been chosen.
        /// </summary>
        DataAcquisitionDevices currentDevice = new DataAcquisitionDevices(new List<Device>());
        /// <summary>
        /// One device object per USB entry of the current device, keyed by that entry's serial
        /// number. Connect looks up the matching UsbListEntries item by the same key, and
        /// OnChannelData picks the queue with the same key.
        /// </summary>
        readonly Dictionary<string, CMeaDeviceNet> meaDevices = new Dictionary<string, CMeaDeviceNet>();

        /// <summary>
        /// Settings object shared with the rest of the program. This class both reads choices from
        /// it and writes discovered hardware facts into it: IDs, range, gain, channel counts,
        /// filter settings and the hardware-to-MEA channel map.
        /// </summary>
        private PropertyDataSource propDataSource;
        /// <summary>
        /// Replays a recorded file when DeviceBus is FileReader; created by InitializeFileReader
        /// and driven by SetSimulator.
        /// </summary>
        private Dispatcher simulator;
        /// <summary>
        /// Position of the replayed recording in ascending ID order, not its ID in the file; Start
        /// resets it to 0 and each processed next-recording request adds one.
        /// </summary>
        private int simulatorRecordingID;
        /// <summary>
        /// Allowed device descriptions. DeviceAllowed filters USB entries by their vendor and
        /// product IDs, and GetMeaConnectorConfiguration reads connector counts and types from
        /// them.
        /// </summary>
        private List<Device> possibleDevices;

        /// <summary>
        /// Hardware channel IDs chosen for display, after SetChannels has translated (MEA ID, MEA
        /// channel) pairs; CalculateAnalogChannelSelectionForDevice turns them into a selection
        /// mask per device.
        /// </summary>
        private readonly List<int> selectedChannelIDs = new List<int>();
        /// <summary>
        /// Volatile because device callbacks, queue threads and callers read and write it: Start
        /// sets Starting, the first OnChannelData sets Running and a processed stop sets Idle.
        /// OnChannelData drops blocks while Idle, and device arrival only rebuilds the list while
        /// Idle.
        /// </summary>
        private volatile enDataAcquisitionState currentState = enDataAcquisitionState.Idle;
        /// <summary>
        /// Result of the last Connect, cleared by Disconnect. The digital-output methods read it to
        /// decide whether they must open the devices themselves and close them again afterwards.
        /// </summary>
        volatile bool connected;

        // transitions
        object transitionSyncLock = new object();
        /// <summary>
        /// Request flags set under transitionSyncLock by SyncNextRecording and SyncStop and
        /// consumed by HandleSyncCommandsAfterDataQueueEvents after a phase has been dispatched, so
        /// a recording boundary or a stop always falls between two complete blocks.
        /// </summary>
        volatile bool syncNextRecording;
        /// <summary>
        /// Takes precedence over syncNextRecording: SyncStop clears the next-recording flag, and
        /// SyncNextRecording is ignored while a stop is pending.
        /// </summary>
        volatile bool syncStop;

        /// <summary>
        /// Largest selected hardware channel ID, recomputed by the SelectedElectrodeChannelIDs
        /// setter; it stays Define.InvalidChID when no selected ID is larger.
        /// </summary>
        int syncChannel = Define.InvalidChID;
        /// <summary>
        /// Baseline per hardware channel ID, subtracted while correctOffset is set. Initialization
        /// creates a key with value 0 for every ADC channel; measuring only updates existing keys,
        /// so a channel without a key is never measured or corrected.
        /// </summary>
        Dictionary<int, int> offsets = new Dictionary<int, int>();
        /// <summary>
        /// When set, each electrode sample has its channel's stored offset subtracted before it is
        /// packaged.
        /// </summary>
        volatile bool correctOffset;
        /// <summary>
        /// When set, the next electrode block handled replaces each stored offset with that block's
        /// mean; the handler clears it at the end of that pass, so one block is measured per
        /// request.
        /// </summary>
        volatile bool measureOffset;
        /// <summary>
        /// Set by UpdateOffset from any thread. A handler turns it into measureOffset only at the
        /// end of its pass, so measuring always begins with a whole block rather than partway
        /// through one.
        /// </summary>
        volatile bool measureOffsetOn;

        /// <summary>
        /// Running time since Start in units of propDataSource.Tick; advanced by each dispatched
        /// block's duration and never reset by a new recording.
        /// </summary>
        long timeStampDataAcquisition;
        /// <summary>
        /// Time within the current recording. It stamps every chunk and packet, advances together
        /// with timeStampDataAcquisition and is set back to 0 when a next-recording request is
        /// processed.
        /// </summary>
        long timeStampRecording;

        /// <summary>
        /// Per MEA ID accumulators of unsigned samples for the current barrier phase, split into
        /// electrode, digital and analog chunks keyed by channel; filled only by the ushort handler
        /// and emptied after dispatch.
        /// </summary>
        readonly Dictionary<int, (Dictionary<int, DataChunk<ushort>> ElectrodeData, Dictionary<int, DataChunk<ushort>> DigData, Dictionary<int, DataChunk<ushort>> AnalogData)>
            meaDataUS = new Dictionary<int, (Dictionary<int, DataChunk<ushort>> ElectrodeData, Dictionary<int, DataChunk<ushort>> DigData, Dictionary<int, DataChunk<ushort>> AnalogData)>();

        /// <summary>
        /// The same per-MEA accumulators holding signed ints. Both handlers fill it, so EvtMeaDataI
        /// fires whichever raw data type is in use.
        /// </summary>
        readonly Dictionary<int, (Dictionary<int, DataChunk<int>> ElectrodeData, Dictionary<int, DataChunk<int>> DigData, Dictionary<int, DataChunk<int>> AnalogData)>
           meaDataI = new Dictionary<int, (Dictionary<int, DataChunk<int>> ElectrodeData, Dictionary<int, DataChunk<int>> DigData, Dictionary<int, DataChunk<int>> AnalogData)>();

        /// <summary>
        /// Flat collection of every digital chunk of the current phase across all MEAs, used for
        /// EvtDigitalDataI; the same chunk objects also sit in the per-MEA dictionaries.
        /// </summary>
        readonly Dictionary<int, DataChunk<int>> digDataI = new Dictionary<int, DataChunk<int>>();
        /// <summary>
        /// Keyed by aux channel ID, Define.AuxAnalogChannelOffset plus the input's position,
        /// because OnChannelData stores aux blocks under that ID.
        /// </summary>
        readonly Dictionary<int, DataChunk<int>> analogDataI = new Dictionary<int, DataChunk<int>>();

        /// <summary>
        /// Per device serial, the hardware channel IDs reserved for aux analog inputs, in aux
        /// order. Start fills it from CalculateAnalogChannelSelectionForDevice, and
        /// IsAuxAnalogChannel reads it to pull those channels out of the electrode data.
        /// </summary>
        readonly Dictionary<string, int[]> analogInChannelIDs = new Dictionary<string, int[]>();

        /// <summary>
        /// Per device serial, the queue that carries int blocks from the device callback or the
        /// replay to OnDataQueueIEvtData; the queue's Name holds the serial so the handler can tell
        /// amplifier B apart.
        /// </summary>
        readonly Dictionary<string,
            DataQueue<(Dictionary<int, int[]> ElectrodeData, Dictionary<int, int[]> DigData, Dictionary<int, int[]> AnalogData)>>
            dataQueueI =
                new Dictionary<string, DataQueue<(Dictionary<int, int[]> ElectrodeData, Dictionary<int, int[]> DigData, Dictionary<int, int[]> AnalogData)>>();

        /// <summary>
        /// The ushort counterpart of dataQueueI, used on the MultiDataInt16 path and for 16-bit
        /// replay events.
        /// </summary>
        private readonly Dictionary<string,
                DataQueue<(Dictionary<int, ushort[]> ElectrodeData, Dictionary<int, ushort[]> DigData, Dictionary<int, ushort[]> AnalogData)>>
            dataQueueUS =
                new Dictionary<string, DataQueue<(Dictionary<int, ushort[]> ElectrodeData, Dictionary<int, ushort[]> DigData, Dictionary<int, ushort[]> AnalogData)>>();

        /// <summary>
        /// Serialises the two queue handlers, which share all accumulators, arrivedDataQueues, the
        /// offsets and both timestamps.
        /// </summary>
        readonly object dataQueueSyncLock = new object();
        /// <summary>
        /// Its participant count equals the number of queues that feed data: one per USB entry of
        /// the current device, or one for replay. It is static, so every DataSource instance shares
        /// the same barrier.
        /// </summary>
        static Barrier barrier = new Barrier(0);
        // the queues that delivered their block in the barrier's current phase; the last one dispatches
        int arrivedDataQueues;

        /// <summary>
        /// Stimulator ID, 1 to 3, to the digital output bit last assigned by
        /// SetMEA2100DigitalOutputBit; -1 marks an assignment that ClearMEA2100DigOutBit has
        /// cleared.
        /// </summary>
        Dictionary<int, int> mea2100StimulatorIDtoSyncOutChID = new Dictionary<int, int>();

        /// <summary>
        /// Serial to slot to connector type, read from each device during InitializeDataSource and
        /// reported by GetDeviceInfo and GetMea2100Connectors.
        /// </summary>
        SortedDictionary<string, SortedDictionary<int, enMEAConnector>> mea2100HeadStages = new SortedDictionary<string, SortedDictionary<int, enMEAConnector>>();

        /// <summary>
        /// Per serial, the (destination, version) pairs read at initialization; FirmwareInfoAS
        /// formats them for the settings and the info text.
        /// </summary>
        SortedDictionary<string, List<Tuple<string, string>>> firmwareInfo = new SortedDictionary<string, List<Tuple<string, string>>>();
        /// <summary>
        /// Per serial hardware revision, or "n/a" when the device reports none.
        /// </summary>
        SortedDictionary<string, string> hardwareInfo = new SortedDictionary<string, string>();
        /// <summary>
        /// Per serial root hub vendor name for USB3 devices; "n/a" for other bus types or when no
        /// name is reported.
        /// </summary>
        SortedDictionary<string, string> usbHubInfo = new SortedDictionary<string, string>();
        #endregion

        #region DataSource's event declarations
        /// <summary>
        /// Starting lasts from Start until the first device callback. During replay no device
        /// callback runs, so the state set by Start remains until a stop is processed.
        /// </summary>
        public enum enDataAcquisitionState { Starting, Running, Idle }

        /// <summary>
        /// Carries one phase's digital chunks from every queue, keyed by digital channel ID, with
        /// the phase's start and end recording times.
        /// </summary>
        public class DigitalDataEventArgs : EventArgs
        {
            public RawDataPacket<int> DigData { get; }

            public DigitalDataEventArgs(RawDataPacket<int> digData) { DigData = digData; }
        }

        /// <summary>
        /// One MEA's share of a barrier phase as signed ints. The constructor takes the digital
        /// packet before the analog one, unlike the order in which the properties are declared.
        /// </summary>
        public class MeaDataIEventArgs : EventArgs
        {
            public int MEAID { get; }
            public RawDataPacket<int> ElectrodeData { get; }
            public RawDataPacket<int> AnalogData { get; }
            public RawDataPacket<int> DigitalData { get; set; }

            public MeaDataIEventArgs(int meaID, RawDataPacket<int> electrodeData, RawDataPacket<int> digitalData, RawDataPacket<int> analogData)
            {
                MEAID = meaID;
                ElectrodeData = electrodeData;
                DigitalData = digitalData;
                AnalogData = analogData;
            }
        }

        /// <summary>
        /// Unsigned counterpart, raised only by the ushort handler; samples keep the device's raw
        /// unsigned coding, without ADZero subtracted.
        /// </summary>
        public class MeaDataUSEventArgs : EventArgs
        {
            public int MEAID { get; }
            public RawDataPacket<ushort> ElectrodeData { get; }
            public RawDataPacket<ushort> AnalogData { get; }
            public RawDataPacket<ushort> DigitalData { get; }

            public MeaDataUSEventArgs(int meaID, RawDataPacket<ushort> electrodeData, RawDataPacket<ushort> digitalData, RawDataPacket<ushort> analogData)
            {
                MEAID = meaID;
                ElectrodeData = electrodeData;
                DigitalData = digitalData;
                AnalogData = analogData;
            }
        }

        /// <summary>
        /// Raised after every dispatched phase and again after a recording boundary, carrying both
        /// running counters.
        /// </summary>
        public class TimeStampEventArgs : EventArgs
        {
            public long TimeStampDataAcquisition { get; }
            public long TimeStampRecording { get; }

            public TimeStampEventArgs(long timeStampDataAcquisition, long timeStampRecording)
            {
                TimeStampDataAcquisition = timeStampDataAcquisition;
                TimeStampRecording = timeStampRecording;
            }
        }

        /// <summary>
        /// HandleSyncCommandsAfterDataQueueEvents passes the recording counter from just before it
        /// is reset as the previous recording's duration.
        /// </summary>
        public class NewRecordingEventArgs : EventArgs
        {
            public long TimeStampDataAcquisition { get; set; }
            public long DurationPreviousRecording { get; }

            public NewRecordingEventArgs(long timeStampDataAcquisition, long durationPreviousRecording)
            {
                TimeStampDataAcquisition = timeStampDataAcquisition;
                DurationPreviousRecording = durationPreviousRecording;
            }
        }

        /// <summary>
        /// Receives timeStampRecording at the moment the stop is processed, which is the length of
        /// the last recording.
        /// </summary>
        public class ExperimentStoppedEventArgs : EventArgs
        {
            public long DurationLastRecording { get; }

            public ExperimentStoppedEventArgs(long durationLastRecording)
            {
                DurationLastRecording = durationLastRecording;
            }
        }

        /// <summary>
        /// TimeStamp holds the acquisition counter at the time the device reported the error.
        /// </summary>
        public class DeviceErrorArgs : EventArgs
        {
            public long TimeStamp { get; }
            public string Message { get; }

            public DeviceErrorArgs(long timeStamp, string message)
            {
                TimeStamp = timeStamp;
                Message = message;
            }
        }

        /// <summary>
        /// Raised by the CurrentDevice setter after the chosen device has been initialised; for a
        /// merged unit the serial is the combined prefix plus "-A+B".
        /// </summary>
        public class DeviceSelectedEventArgs : EventArgs
        {
            public string DeviceName { get; }
            public string SerialNumber { get; }

            public DeviceSelectedEventArgs(string deviceName, string serialNumber)
            {
                DeviceName = deviceName;
                SerialNumber = serialNumber;
            }
        }
        #endregion

        #region events fired from DataSource
        /// <summary>
        /// All data events are raised on the queue thread that completes a barrier phase, while
        /// dataQueueSyncLock is held. Every other queue is already waiting on the barrier at that
        /// point, so slow handlers hold up the whole acquisition.
        /// </summary>
        public event Action<DigitalDataEventArgs> EvtDigitalDataI;
        public event Action<RawDataPacket<int>> EvtAnalogDataI;
        public event Action<MeaDataIEventArgs> EvtMeaDataI;
        /// <summary>
        /// Only raised by the ushort handler; in that mode EvtMeaDataI also fires with the same
        /// samples converted to signed ints.
        /// </summary>
        public event Action<MeaDataUSEventArgs> EvtMeaDataUS;

        public event Action<TimeStampEventArgs> EvtTimeStamp;
        public event Action<NewRecordingEventArgs> EvtStartNewRecording;

        public event Action<ExperimentStoppedEventArgs> EvtStopped;
        public event Action<DeviceErrorArgs> EvtDeviceError;
        public event Action<DeviceSelectedEventArgs> EvtDeviceSelected;
        /// <summary>
        /// Forwards the watchdog notices of both queue types with this DataSource as sender.
        /// </summary>
        public event DataQueueWatchdogEventHandler EvtWatchdog;
        #endregion

        public DataSource(PropertyDataSource dataSourceProp)
        {
            propDataSource = dataSourceProp;
            // DeviceList stays empty until PossibleDevices is assigned, since BuildDeviceList
            // needs the allowed-device list; after that, USB arrival and removal events keep it
            // current.
            DeviceList = new List<DataAcquisitionDevices>();

            usbList.DeviceArrival += OnUsbListDeviceArrival;
            usbList.DeviceRemoval += OnUsbListDeviceRemoval;
        }

        #region event handling of dataqueues
        /// <summary>
        /// Both queue types report through the same public event; only the DataQueueWatchdog data
        /// is passed on, not the sending queue.
        /// </summary>
        private void OnDataQueueUSEvtWatchdog(object sender, DataQueueWatchdog e)
        {
            EvtWatchdog?.Invoke(this, e);
        }

        private void OnDataQueueIEvtWatchdog(object sender, DataQueueWatchdog e)
        {
            EvtWatchdog?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// Rebuilds DeviceList on any USB change, but only while no acquisition runs and no
        /// firmware update from BuildDeviceList is in progress; inupdate keeps events raised during
        /// that update from starting a nested rebuild.
        /// </summary>
        private void OnUsbListDeviceArrival(CBranelorUsbListEntryNet entry)
        {
            if (currentState == enDataAcquisitionState.Idle && !inupdate)
            {
                BuildDeviceList();
            }
        }

        /// <summary>
        /// If the removed entry has the current device's vendor, product and serial, each open
        /// device object that reports Status_DeviceRemoved is disconnected, ignoring USB exceptions
        /// from devices already gone. It then reuses the arrival path, so the list is rebuilt under
        /// the same idle guard.
        /// </summary>
        private void OnUsbListDeviceRemoval(CBranelorUsbListEntryNet entry)
        {
            uint status = 0;
            if (meaDevices.Count > 0 && CurrentDevice.DeviceID.IdVendor == entry.DeviceId.IdVendor && CurrentDevice.DeviceID.IdProduct == entry.DeviceId.IdProduct && CurrentDevice.SerialNumber == entry.SerialNumber)
            {
                foreach (CMeaDeviceNet device in meaDevices.Values)
                {
                    try
                    {
                        if (device.IsConnected())
                        {
                            if (device.GetStatus(ref status) == CBranelorUsbNet.Status_DeviceRemoved)
                            {
                                device.Disconnect();
                            }
                        }
                    }
                    catch (CUsbExceptionNet) { }
                }
            }
            OnUsbListDeviceArrival(entry);
        }

        #region Device handling
        /// <summary>
        /// True only while FirmwareUpdate.RunUsbUpdate runs inside BuildDeviceList.
        /// </summary>
        volatile bool inupdate;
        /// <summary>
        /// Opens every allowed USB entry once, with a class picked by bus type, and checks it:
        /// MEA2100 or Lite entries need one of the three known bridge adapters, ME2100 or Mini
        /// entries at least one homogeneous SCU headstage, and 256 entries adapter A or B; others
        /// are pruned. An entry whose serial prefix before '-' matches an existing MEA2100 or Lite
        /// entry is merged into it instead of listed. A probe that throws skips its entry.
        /// </summary>
        private void BuildDeviceList()
        {
            DeviceList.Clear();

            inupdate = true;
            // Runs before enumeration, so the list reflects the devices after any update;
            // FirmwarePath must therefore be set before PossibleDevices, whose setter triggers
            // this rebuild.
            FirmwareUpdate.RunUsbUpdate(usbList, FirmwarePath, "Cardio2D");
            inupdate = false;

            for (uint index = 0; index < usbList.GetNumberOfDevices(); index++)
            {
                CBranelorUsbListEntryNet e = usbList.GetUsbListEntry(index);
                if (DeviceAllowed((int)e.DeviceId.IdVendor, (int)e.DeviceId.IdProduct))
                {
                    CMeaDeviceNet testDevice = null;
                    if (BranelorBusTypeEnumNet.BRANELOR_USB_DEVICE == e.DeviceId.BusType)
                    {
                        testDevice = new CMC_CardDeviceNet();
                    }
                    else if (BranelorBusTypeEnumNet.BRANELOR_USB3_DEVICE == e.DeviceId.BusType)
                    {
                        testDevice = new CMeaUSBDeviceNet();
                    }
                    if (testDevice != null)
                    {
                        // Connect returns 0 on success; entries whose Connect returns anything
                        // else are left out of DeviceList without notice.
                        if (testDevice.Connect(e) == 0)
                        {
                            bool prune = false;
                            bool sub = false;
                            try
                            {
                                if (DeviceHelper.IsMea2100OrMea2100Lite(e.DeviceId))
                                {
                                    AdapterTypeEnumNet adapter = testDevice.GetAdapterType();
                                    if (adapter != AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_256CHANNEL &&
                                         adapter != AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_120CHANNEL &&
                                         adapter != AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_60CHANNEL)
                                    {
                                        //No known MEABridge type
                                        testDevice.SetNumberOfAnalogChannels((uint)0, (uint)0, (uint)0, (uint)0, 0);
                                        prune = true;
                                    }
                                }
                                else if (DeviceHelper.IsMe2100OrMea2100Mini(e.DeviceId))
                                {
                                    if (DeviceHelper.GetHomogeneousScuConnectedHeadstageIndexes(new CSCUFunctionNet(testDevice), testDevice.GetDeviceId()).Count == 0)
                                        prune = true;
                                }
                                else if (DeviceHelper.IsMea2100_256(e.DeviceId))
                                {
                                    AdapterTypeEnumNet adapter = testDevice.GetAdapterType();
                                    prune = true;
                                    if (adapter == AdapterTypeEnumNet.PRODUCT_ID_MEA2100256MEABRIDGE_256CHANNEL_A || adapter == AdapterTypeEnumNet.PRODUCT_ID_MEA2100256MEABRIDGE_256CHANNEL_B)
                                    {
                                        prune = false;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                testDevice.Disconnect();
                                continue;
                            }

                            // Pruned probes are closed and dropped without a DeviceList entry.
                            if (prune)
                            {
                                testDevice.Disconnect();
                            }
                            else
                            {
                                if (DeviceHelper.IsMea2100OrMea2100Lite(e.DeviceId))
                                {
                                    // Serials "1234-A" and "1234-B" share the prefix "1234", so
                                    // the later entry is folded into the earlier one, which then
                                    // reports "1234-A+B" and holds both USB entries; a merged
                                    // serial still splits to the same prefix.
                                    foreach (var listDevice in DeviceList)
                                    {
                                        if (DeviceHelper.IsMea2100OrMea2100Lite(listDevice.DeviceID) &&
                                            (listDevice.SerialNumber.Split('-')[0] == e.SerialNumber.Split('-')[0]))
                                        {
                                            listDevice.AddMEA2100Device(testDevice);
                                            sub = true;
                                        }
                                    }
                                }
                                // The probe is closed before SetDevice because SetDevice opens its
                                // own connection to the same entry.
                                testDevice.Disconnect();
                                if (!sub)
                                {
                                    // New entries receive PossibleDevices so SetDevice can derive
                                    // the connector layout of systems without an adapter query.
                                    DataAcquisitionDevices dev = new DataAcquisitionDevices(PossibleDevices);
                                    dev.SetDevice(e);
                                    DeviceList.Add(dev);
                                }
                                if (testDevice.IsConnected())
                                {
                                    testDevice.Disconnect();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search for an exact vendor and product ID pair; with an empty PossibleDevices
        /// list no device is allowed.
        /// </summary>
        private bool DeviceAllowed(int vendorID, int productID)
        {
            for (int i = 0; i < PossibleDevices.Count; i++)
            {
                if ((PossibleDevices[i].VendorID == vendorID) && (PossibleDevices[i].ProductID == productID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilt from scratch by BuildDeviceList; a merged entry stands for both amplifiers of
        /// one unit.
        /// </summary>
        public List<DataAcquisitionDevices> DeviceList { get; private set; }

        /// <summary>
        /// Selection goes by vendor, product and serial, not by reference. Assigning a device equal
        /// in these three keys to the current one does nothing, and a value with no matching
        /// DeviceList entry is ignored.
        /// </summary>
        public DataAcquisitionDevices CurrentDevice
        {
            get => currentDevice;
            set
            {
                if (currentDevice.DeviceID.IdVendor != value.DeviceID.IdVendor || currentDevice.DeviceID.IdProduct != value.DeviceID.IdProduct || currentDevice.SerialNumber != value.SerialNumber)
                {
                    bool found = false;
                    for (int i = 0; i < DeviceList.Count; i++)
                    {
                        if ((DeviceList[i].DeviceID.IdVendor == value.DeviceID.IdVendor) &&
                            (DeviceList[i].DeviceID.IdProduct == value.DeviceID.IdProduct) &&
                            (DeviceList[i].SerialNumber == value.SerialNumber))
                        {
                            // The stored device is the DeviceList entry, not the assigned value.
                            currentDevice = DeviceList[i];
                            if (currentDevice.DeviceID.BusType == BranelorBusTypeEnumNet.BRANELOR_USB_DEVICE)
                            {
                                propDataSource.DeviceBus = enDeviceBus.USBBridge;
                            }
                            else if (currentDevice.DeviceID.BusType == BranelorBusTypeEnumNet.BRANELOR_USB3_DEVICE)
                            {
                                propDataSource.DeviceBus = enDeviceBus.USB;
                            }

                            // VendorID, ProductID and SerialNumber must be written before
                            // InitializeDataSource runs, because it finds the device in DeviceList
                            // by exactly these three settings.
                            propDataSource.DeviceName = currentDevice.DeviceName;
                            propDataSource.VendorID = (int)currentDevice.DeviceID.IdVendor;
                            propDataSource.ProductID = (int)currentDevice.DeviceID.IdProduct;
                            propDataSource.BCDDevice = currentDevice.DeviceID.BcdDevice;
                            propDataSource.SerialNumber = currentDevice.SerialNumber;
                            propDataSource.SetMeaConnectors(currentDevice.MEAConnectors);
                            // Devices reporting either of these two BCD values get " (USB 3.0)"
                            // added to their shown name, the same test GetDeviceInfo uses.
                            if (propDataSource.BCDDevice == 0xFF || propDataSource.BCDDevice == 0x300)
                            {
                                propDataSource.DeviceName += " (USB 3.0)";
                            }
                            // Digital input is only offered when the device allows it and belongs
                            // to one of the three bridge or headstage families; otherwise the
                            // setting is forced off.
                            if (!currentDevice.DigitalChannelAvailable)
                            {
                                propDataSource.DigitalChannelEnabled = false;
                            }
                            else
                            {
                                propDataSource.DigitalChannelEnabled = DeviceHelper.IsMea2100OrMea2100Lite(currentDevice.DeviceID) ||
                                                                       DeviceHelper.IsMe2100OrMea2100Mini(currentDevice.DeviceID) ||
                                                                       DeviceHelper.IsMea2100_256(currentDevice.DeviceID);
                            }

                            // When the stored aux settings match the device's aux count, user
                            // choices are kept and only unavailable inputs are switched off;
                            // otherwise the set is rebuilt with every input off. Example: 4 stored
                            // entries and 4 on the device with the last unavailable disables only
                            // entry 3; 2 on the device replaces the set with two entries, both
                            // off.
                            if (propDataSource.AuxAnalogChannelsEnabled.Count == currentDevice.AuxAnalogInAvailable.Length)
                            {
                                for (int auxIndex = 0; auxIndex < currentDevice.AuxAnalogInAvailable.Length; auxIndex++)
                                {
                                    if (!currentDevice.AuxAnalogInAvailable[auxIndex])
                                    {
                                        propDataSource.SetAuxAnalogChannelEnabled(auxIndex, false);
                                    }
                                }
                            }
                            else
                            {
                                Dictionary<int, (int, bool availability, bool state)> auxAnalogConfig = new Dictionary<int, (int, bool availability, bool state)>();
                                for (int auxIndex = 0; auxIndex < currentDevice.AuxAnalogInAvailable.Length; auxIndex++)
                                {
                                    auxAnalogConfig.Add(auxIndex, ((auxIndex, currentDevice.AuxAnalogInAvailable[auxIndex], false)));
                                }
                                propDataSource.SetAuxAnalogChannels(auxAnalogConfig);
                            }
                            // Initialising here opens the devices, so selecting a device already
                            // reads its range, gain and firmware and installs the channel map
                            // before EvtDeviceSelected fires.
                            InitializeDataSource();
                            EvtDeviceSelected?.Invoke(new DeviceSelectedEventArgs(currentDevice.DeviceName, currentDevice.SerialNumber));
                            found = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One selectable unit as shown to the user: identity from its first USB entry plus, for a
        /// merged amplifier pair, a second entry. MEAConnectors holds one connector type per slot,
        /// ordered A before B for merged pairs.
        /// </summary>
        public class DataAcquisitionDevices
        {
            private readonly List<Device> possibleDevices;

            /// <summary>
            /// Keyed by each entry's own serial; InitializeDataSource creates one device object and
            /// one queue pair per item, and their count sets the barrier size.
            /// </summary>
            public IReadOnlyDictionary<string, CBranelorUsbListEntryNet> UsbListEntries => usbListEntries;

            public DeviceIdNet DeviceID { get; private set; }
            public string DeviceName { get; private set; }
            public string SerialNumber { get; private set; }
            public string Manufacturer { get; private set; }
            public string Product { get; private set; }

            private readonly SortedDictionary<string, CBranelorUsbListEntryNet> usbListEntries = new SortedDictionary<string, CBranelorUsbListEntryNet>();
            private readonly List<enMEAConnector> meaConnectors = new List<enMEAConnector>();
            public IReadOnlyList<enMEAConnector> MEAConnectors => meaConnectors;

            private bool digitalChannelAvailable;
            public bool DigitalChannelAvailable => digitalChannelAvailable;

            private readonly List<bool> auxAnalogInAvailable = new List<bool>();
            /// <summary>
            /// Returns a new array on each read, so callers cannot change the stored availability
            /// list.
            /// </summary>
            public bool[] AuxAnalogInAvailable => auxAnalogInAvailable.ToArray();

            public DataAcquisitionDevices(List<Device> possibleDevices)
            {
                this.possibleDevices = possibleDevices;
                DeviceID = new DeviceIdNet();
                DeviceName = "";
                Manufacturer = "";
                Product = "";
                SerialNumber = "";
            }

            /// <summary>
            /// Opens the entry briefly to read the connector layout and closes it again; the device
            /// object's bus type follows the product ID rather than the entry's bus type. Aux
            /// availability depends on the connector list, so connectors are filled first, and any
            /// earlier USB entries are replaced by this one.
            /// </summary>
            public void SetDevice(CBranelorUsbListEntryNet usbListEntry)
            {
                DeviceID = usbListEntry.DeviceId;
                DeviceName = usbListEntry.DeviceName;
                Manufacturer = usbListEntry.Manufacturer;
                Product = usbListEntry.Product;
                SerialNumber = usbListEntry.SerialNumber;

                CMeaDeviceNet device;
                if ((int)usbListEntry.DeviceId.IdProduct == (int)enDataAcquisitionSystem.MC_MEA60_USB)
                {
                    device = new CMeaDeviceNet(BranelorBusTypeEnumNet.BRANELOR_USB_DEVICE);
                }
                else
                {
                    device = new CMeaDeviceNet(BranelorBusTypeEnumNet.BRANELOR_USB3_DEVICE);
                }

                device.Connect(usbListEntry);

                meaConnectors.Clear();
                meaConnectors.AddRange(GetMeaConnectorConfiguration(DeviceID, device, possibleDevices).Values);
                device.Disconnect();

                digitalChannelAvailable = DeviceHelper.IsDigitalChannelAllowed(DeviceID);

                auxAnalogInAvailable.Clear();
                auxAnalogInAvailable.AddRange(DeviceHelper.IsAuxAnalogChannelAllowed(DeviceID, SerialNumber, MEAConnectors));

                usbListEntries.Clear();
                usbListEntries.Add(usbListEntry.SerialNumber, usbListEntry);
            }

            /// <summary>
            /// Folds a second amplifier half into this entry. The adapter type becomes a connector,
            /// appended when this entry is A and the new one B, inserted in front in the reverse
            /// case, so the list ends up ordered A, B; the serial then becomes prefix plus "-A+B".
            /// An unknown adapter leaves the connector at its default value. Aux availability is
            /// recomputed for the combined serial and connectors, and the new USB entry is added.
            /// </summary>
            public void AddMEA2100Device(CMeaDeviceNet connectedDevice)
            {
                enMEAConnector newmeaconnector = default(enMEAConnector);
                try
                {
                    //Get firmware of Amp A and B
                    if (connectedDevice.SerialNumber.Split('-')[1] == "A")
                    {
                        // The returned version is not kept; the read acts as a check that the
                        // amplifier answers, and an exception aborts the merge before anything is
                        // changed.
                        connectedDevice.GetVersion().GetVersionInt(CFirmwareDestinationNet.FIRMWARE_FOR_AMP_A);
                    }
                    else if (connectedDevice.SerialNumber.Split('-')[1] == "B")
                    {
                        connectedDevice.GetVersion().GetVersionInt(CFirmwareDestinationNet.FIRMWARE_FOR_AMP_B);
                    }
                }
                catch (Exception)
                {
                    return;
                }

                switch (connectedDevice.GetAdapterType())
                {
                    case AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_256CHANNEL:
                        newmeaconnector = enMEAConnector.MCSPCI_MEA256;
                        break;
                    case AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_120CHANNEL:
                        newmeaconnector = enMEAConnector.MEA2100_120;
                        break;
                    case AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_60CHANNEL:
                        newmeaconnector = enMEAConnector.MCSPCI_MEA60;
                        break;
                }

                if (SerialNumber.Split('-')[1] == "A" && connectedDevice.SerialNumber.Split('-')[1] == "B")
                {
                    SerialNumber = SerialNumber.Split('-')[0] + "-A+B";
                    meaConnectors.Add(newmeaconnector);
                }
                else if (SerialNumber.Split('-')[1] == "B" && connectedDevice.SerialNumber.Split('-')[1] == "A")
                {
                    SerialNumber = SerialNumber.Split('-')[0] + "-A+B";
                    meaConnectors.Insert(0, newmeaconnector);
                }
                auxAnalogInAvailable.Clear();
                auxAnalogInAvailable.AddRange(DeviceHelper.IsAuxAnalogChannelAllowed(DeviceID, SerialNumber, MEAConnectors));

                // Keyed by the new entry's own serial, so a merged unit holds the A and B serials
                // side by side.
                usbListEntries.Add(connectedDevice.SerialNumber, connectedDevice.GetUsbListEntry());
            }
        }
        #endregion

        #region DataSource's Properites
        /// <summary>
        /// True only after InitializeDataSource completed for a matching device; the replay path
        /// leaves it unchanged.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Folder handed to the firmware update in BuildDeviceList; it must be set before
        /// PossibleDevices triggers the first rebuild.
        /// </summary>
        public string FirmwarePath { get; set; }

        /// <summary>
        /// Assigning rebuilds DeviceList at once, including a firmware update run and a brief open
        /// of every allowed device.
        /// </summary>
        public List<Device> PossibleDevices
        {
            get => possibleDevices;
            set
            {
                possibleDevices = value;
                BuildDeviceList();
            }
        }

        /// <summary>
        /// File read by InitializeFileReader when DeviceBus is FileReader.
        /// </summary>
        public string SimulateFile { get; set; }
        /// <summary>
        /// Keys the replay's queues; its "-A" suffix makes code that splits serials at '-' treat
        /// the replay as amplifier A, never B.
        /// </summary>
        private const string simulatorSerialNumber = "sim001-A";
        private const string simulatorDeviceName = "Simulation";

        /// <summary>
        /// The getter returns a copy. The private setter is reached through SetChannels, which
        /// supplies hardware IDs, and it also recomputes syncChannel.
        /// </summary>
        public int[] SelectedElectrodeChannelIDs
        {
            get => selectedChannelIDs.ToArray();
            private set
            {
                selectedChannelIDs.Clear();
                selectedChannelIDs.AddRange(value);
                syncChannel = Define.InvalidChID;
                foreach (int id in selectedChannelIDs)
                {
                    if (syncChannel < id)
                    {
                        syncChannel = id;
                    }
                }
            }
        }

        /// <summary>
        /// Turning correction on also requests a measurement. The block in progress is still
        /// corrected with the stored offsets, 0 after initialization, and from the measured block
        /// on the new means are used.
        /// </summary>
        public bool CorrectOffset
        {
            get => correctOffset;
            set
            {
                if (value)
                {
                    UpdateOffset();
                }

                correctOffset = value;
            }
        }

        /// <summary>
        /// The setting is stored before SetDeviceMeaMap runs, because the map file name and
        /// LoadMultiWellChannelMap read propDataSource.ChannelRouting rather than the argument.
        /// Assigning the current value does not rebuild the map.
        /// </summary>
        public enChannelRouting ChannelRouting
        {
            get => propDataSource.ChannelRouting;
            set
            {
                if (propDataSource.ChannelRouting != value)
                {
                    propDataSource.ChannelRouting = value;
                    SetDeviceMeaMap(value);
                }
            }
        }
        #endregion

        /////////////////////// Raw Data as int32/////////////////////////////////////////////
        public enRawDataType RawDataType
        {
            // Kept in the shared settings; SetDataMode and InitializeFileReader set it, and it
            // decides which queue set Start runs and which read path OnChannelData takes.
            get => propDataSource.RawDataType;
            private set => propDataSource.RawDataType = value;
        }
        #region on acquisition // callback 
        /// <summary>
        /// Blocks per second: rawDataSegmentSize is SampleRate divided by this, so 10000 Hz gives
        /// 1000-sample blocks, ten per second.
        /// </summary>
        const int scaleRawDataCallback = 10;
        /// <summary>
        /// Device queue depth in blocks: with 1000-sample blocks the device buffer holds 20 * 1000
        /// = 20000 samples per channel, two seconds at 10000 Hz.
        /// </summary>
        const int scaleDeviceBuffer = scaleRawDataCallback * 2;

        /// <summary>
        /// Samples per channel in one block; set in Start and used for the device queue sizes, the
        /// common threshold and each read in OnChannelData.
        /// </summary>
        int rawDataSegmentSize;

        /// <summary>
        /// Last block duration seen per amplifier by the int handler, set back to 0 whenever a
        /// phase is dispatched.
        /// </summary>
        long elapsedTimeA;
        long elapsedTimeB;

        /// <summary>
        /// Device error callback. Messages about lost data or lost frames are reported and
        /// acquisition goes on; any other message is reported and a stop is requested, which takes
        /// effect after the next completed barrier phase.
        /// </summary>
        void OnError(string msg, int info)
        {
            if (msg.Contains("Data lost") || msg.Contains("Frames lost"))
            {
                EvtDeviceError?.Invoke(new DeviceErrorArgs(timeStampDataAcquisition, "Error: " + msg + " (" + info + ") - Data acquisition continues."));
            }
            else
            {
                EvtDeviceError?.Invoke(new DeviceErrorArgs(timeStampDataAcquisition, "Data acquisition stopped because of Device Error: " + msg + " (error " + info + ")"));
                SyncStop();
            }
        }

        /// <summary>
        /// Device callback registered in InitializeDataSource. It reads one block, splits aux
        /// analog channels from electrode channels, shifts amp B's electrode IDs so both halves
        /// share one ID space, optionally reads the digital block, and queues the triple under the
        /// device's serial. Blocks arriving while Idle are not read.
        /// </summary>
        void OnChannelData(CBranelorUsbDacqNet device, int queueHandle, int numSamples)
        {

            if (currentState != enDataAcquisitionState.Idle)
            {
                // The first callback after Start moves the state from Starting to Running.
                currentState = enDataAcquisitionState.Running;
                int hardwareChannelIDOffset = 0;

                CMeaDeviceNet usbDevice = (CMeaDeviceNet)device;
                var devIsMea2100 = propDataSource.IsMea2100OrMea2100Lite();
                bool isAmpB = devIsMea2100 && usbDevice.SerialNumber.Split('-')[1] == "B";
                if (isAmpB)
                {
                    // Example: amp B's hardware channel 5 is queued as
                    // Define.MaxAnalogChannelCount + 5, the ID space the channel map and the
                    // selection mask use for B.
                    hardwareChannelIDOffset = Define.MaxAnalogChannelCount;
                }

                if (RawDataType == enRawDataType.MultiDataInt16)
                {
                    int ret = 0;
                    try
                    {
                        // Channel block 0 holds the analog ADC channels; block 1, read below,
                        // holds the digital stream that Start adds with AddSelectedChannelsQueue.
                        Dictionary<int, ushort[]> data = usbDevice.ChannelBlock_ReadFramesDictUI16(0, rawDataSegmentSize, ref ret);
                        Dictionary<int, ushort[]> analogData = new Dictionary<int, ushort[]>();
                        Dictionary<int, ushort[]> meaData = new Dictionary<int, ushort[]>();

                        foreach (var d in data)
                        {
                            // The second out value, received here as auxAnalogIndex, is the aux
                            // channel ID, Define.AuxAnalogChannelOffset plus the input's position,
                            // and it becomes the analog key.
                            if (IsAuxAnalogChannel(usbDevice.SerialNumber, d.Key, out _, out int auxAnalogIndex))
                            {
                                analogData.Add(auxAnalogIndex, d.Value);
                            }
                            else
                            {
                                meaData.Add(d.Key + hardwareChannelIDOffset, d.Value);
                            }
                        }

                        Dictionary<int, ushort[]> digData = new Dictionary<int, ushort[]>();

                        if (propDataSource.DigitalChannelEnabled)
                        {
                            Dictionary<int, ushort[]> dataDig = usbDevice.ChannelBlock_ReadFramesDictUI16(1, rawDataSegmentSize, ref ret);
                            int chid = isAmpB ? Define.DigitalChannelID_B : Define.DigitalChannelID;
                            // The digital block holds a single channel; its ID is chosen by
                            // amplifier, so A and B keys stay apart in the shared dictionaries.
                            digData.Add(chid, dataDig.Values.First());
                        }

                        // A USB exception drops this block; nothing is queued for it.
                        dataQueueUS[usbDevice.SerialNumber].Add((meaData, digData, analogData));
                    }
                    catch (CUsbExceptionNet)
                    {
                    }
                }
                else if (RawDataType == enRawDataType.MultiDataInt32)
                {
                    int ret = 0;
                    try
                    {
                        // Same split as the ushort path; the digital block still arrives as ushort
                        // and is widened to int below.
                        Dictionary<int, Int32[]> data = usbDevice.ChannelBlock_ReadFramesDictI32(0, rawDataSegmentSize, ref ret);
                        Dictionary<int, Int32[]> meaData = new Dictionary<int, Int32[]>();
                        Dictionary<int, Int32[]> analogData = new Dictionary<int, Int32[]>();

                        foreach (var d in data)
                        {
                            if (IsAuxAnalogChannel(usbDevice.SerialNumber, d.Key, out _, out int auxAnalogIndex))
                            {
                                analogData.Add(auxAnalogIndex, d.Value);
                            }
                            else
                            {
                                meaData.Add(d.Key + hardwareChannelIDOffset, d.Value);
                            }
                        }

                        Dictionary<int, Int32[]> digData = new Dictionary<int, Int32[]>();

                        if (propDataSource.DigitalChannelEnabled)
                        {
                            Dictionary<int, ushort[]> dataDig = usbDevice.ChannelBlock_ReadFramesDictUI16(1, rawDataSegmentSize, ref ret);

                            int chid = isAmpB ? Define.DigitalChannelID_B : Define.DigitalChannelID;
                            digData.Add(chid, Array.ConvertAll(dataDig.Values.First(), x => (int)x));
                        }

                        dataQueueI[usbDevice.SerialNumber].Add((meaData, digData, analogData));
                    }
                    catch (CUsbExceptionNet)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Looks the hardware channel up in the device's aux list: a match at position i yields
        /// index i and ID Define.AuxAnalogChannelOffset + i, otherwise both outputs are -1.
        /// Example: aux list [64, 65, 66, 67] and channel 66 give index 2. An unknown serial never
        /// matches.
        /// </summary>
        bool IsAuxAnalogChannel(string deviceSerial, int hardwareChannelID, out int analogChannelIndex, out int analogChannelID)
        {
            if (analogInChannelIDs.ContainsKey(deviceSerial) && analogInChannelIDs[deviceSerial].Contains(hardwareChannelID))
            {
                for (int i = 0; i < analogInChannelIDs[deviceSerial].Length; i++)
                {
                    if (hardwareChannelID == analogInChannelIDs[deviceSerial][i])
                    {
                        analogChannelIndex = i;
                        analogChannelID = Define.AuxAnalogChannelOffset + i;
                        return true;
                    }
                }
            }
            analogChannelIndex = -1;
            analogChannelID = -1;
            return false;
        }

        /// <summary>
        /// Runs once per block and queue. Under the lock it files digital, analog and electrode
        /// chunks into the flat and per-MEA accumulators, measures and corrects offsets and counts
        /// the arrival; the queue that completes the phase raises the data events, advances both
        /// clocks and applies pending requests. The barrier wait comes after the lock is released,
        /// since a queue blocking while holding the lock would keep the other queues from ever
        /// arriving.
        /// </summary>
        void OnDataQueueIEvtData(object sender, (Dictionary<int, int[]> ElectrodeData, Dictionary<int, int[]> DigData, Dictionary<int, int[]> AnalogData) e)
        {
            lock (dataQueueSyncLock)
            {
                // The queue's Name is the device serial, set when the queue was created.
                var serial = ((DataQueue<(Dictionary<int, int[]> ElectrodeData, Dictionary<int, int[]> DigData, Dictionary<int, int[]> AnalogData)>)sender).Name;
                var devIsMea2100 = propDataSource.IsMea2100OrMea2100Lite();
                bool isAmpB = devIsMea2100 && serial.Split('-')[1] == "B";
                long elapsedTime;

                if (e.DigData != null)
                {
                    foreach (var p in e.DigData)
                    {
                        int digitalChannelID = p.Key;
                        DataChunk<int> newdata = new DataChunk<int>(digitalChannelID, timeStampRecording, false, p.Value);
                        // Dictionary.Add throws on a repeated key, so each digital ID may occur
                        // only once per phase; the distinct A and B IDs keep the two amplifiers'
                        // blocks apart. The same chunk object is shared with the per-MEA
                        // dictionaries below.
                        digDataI.Add(digitalChannelID, newdata);

                        // A digital channel is attached to every MEA the settings link to it.
                        foreach (int meaID in propDataSource.GetMeaIDsForDigitalChannel(digitalChannelID))
                        {
                            if (!meaDataI.ContainsKey(meaID))
                            {
                                meaDataI.Add(meaID, (new Dictionary<int, DataChunk<int>>(),
                                    new Dictionary<int, DataChunk<int>>(), new Dictionary<int, DataChunk<int>>()));
                            }

                            meaDataI[meaID].DigData.Add(digitalChannelID, newdata);
                        }
                    }
                }

                if (e.AnalogData != null)
                {
                    foreach (var p in e.AnalogData)
                    {
                        int analogChannelID = p.Key;
                        DataChunk<int> newdata = new DataChunk<int>(analogChannelID, timeStampRecording, false, p.Value);

                        analogDataI.Add(analogChannelID, newdata);

                        // Analog inputs belong to no single MEA, so each one is attached to every
                        // MEA ID.
                        foreach (int meaID in propDataSource.GetMEAIDs())
                        {
                            if (!meaDataI.ContainsKey(meaID))
                            {
                                meaDataI.Add(meaID, (new Dictionary<int, DataChunk<int>>(),
                                    new Dictionary<int, DataChunk<int>>(), new Dictionary<int, DataChunk<int>>()));
                            }

                            meaDataI[meaID].AnalogData.Add(analogChannelID, newdata);
                        }

                    }
                }

                foreach (var p in e.ElectrodeData)
                {
                    int hardwareChannelID = p.Key;
                    // The channel map in propDataSource turns the hardware ID into its MEA and MEA
                    // channel; electrode chunks are keyed by MEA channel.
                    int meaID = propDataSource.GetMEAID(hardwareChannelID);
                    int meaChID = propDataSource.GetMEAChID(hardwareChannelID);

                    if (measureOffset)
                    {
                        // Mean of the block, truncated toward zero: samples 10, 12 and 15 give 37
                        // / 3 = 12. Summing in long keeps long blocks of large samples from
                        // overflowing.
                        long sum = 0;
                        for (int i = 0; i < p.Value.Length; i++)
                        {
                            sum += p.Value[i];
                        }

                        if (offsets.ContainsKey(hardwareChannelID))
                        {
                            offsets[hardwareChannelID] = (int)(sum / p.Value.Length);
                        }
                    }

                    if (correctOffset)
                    {
                        if (offsets.ContainsKey(hardwareChannelID))
                        {
                            for (int i = 0; i < p.Value.Length; i++)
                            {
                                // Correction changes the block's array in place, so the delivered
                                // chunk holds the corrected values.
                                p.Value[i] -= offsets[hardwareChannelID];
                            }
                        }
                    }

                    if (!meaDataI.ContainsKey(meaID))
                    {
                        meaDataI.Add(meaID, (new Dictionary<int, DataChunk<int>>(), new Dictionary<int, DataChunk<int>>(),
                            new Dictionary<int, DataChunk<int>>()));
                    }

                    // Add throws if two hardware channels map to the same MEA channel within one
                    // phase, so the channel map must send each hardware channel to a distinct
                    // (MEA, channel) pair.
                    meaDataI[meaID].ElectrodeData.Add(meaChID, new DataChunk<int>(meaChID, timeStampRecording, false,
                        p.Value));
                }

                // Clearing before re-arming means one measurement covers exactly one handled
                // block, and a request made during this pass starts with the next handled block.
                if (measureOffset)
                {
                    measureOffset = false;
                }

                if (measureOffsetOn)
                {
                    measureOffset = true;
                    measureOffsetOn = false;
                }

                //// CALCULATE THE DEVICE TIMESTAMP
                elapsedTime = propDataSource.Tick * e.ElectrodeData.Values.First().Length;
                if (!isAmpB)
                {
                    elapsedTimeA = elapsedTime;
                }
                else
                {
                    elapsedTimeB = elapsedTime;
                }

                // Phase complete: with two amplifiers the second arrival dispatches, with one
                // queue every arrival does. The duration used is that of the block arriving last.
                if (++arrivedDataQueues == barrier.ParticipantCount)
                {
                    arrivedDataQueues = 0;
                    elapsedTimeA = 0;
                    elapsedTimeB = 0;
                    // Packets span from the recording time at phase start to that time plus one
                    // block, for example 500000 to 600000 with the duration above.
                    long lastTimeStampRecording = timeStampRecording;
                    long currentTimestampRecording = timeStampRecording + elapsedTime;

                    if (digDataI.Count > 0)
                    {
                        // The flat dictionaries are copied before Clear because they are reused;
                        // the per-MEA dictionaries are handed out as they are, since
                        // meaDataI.Clear only drops the entries and new inner dictionaries are
                        // created in the next phase.
                        EvtDigitalDataI?.Invoke(new DigitalDataEventArgs(new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, new Dictionary<int, DataChunk<int>>(digDataI))));
                        digDataI.Clear();
                    }

                    if (analogDataI.Count > 0)
                    {
                        EvtAnalogDataI?.Invoke(new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, new Dictionary<int, DataChunk<int>>(analogDataI)));
                        analogDataI.Clear();
                    }

                    foreach(var pair in meaDataI)
                    {
                        RawDataPacket<int> electrodeDataPackage = new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, pair.Value.ElectrodeData);
                        RawDataPacket<int> digitalDataPackage = new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, pair.Value.DigData);
                        RawDataPacket<int> analogDataPackage = new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, pair.Value.AnalogData);

                        EvtMeaDataI?.Invoke(new MeaDataIEventArgs(pair.Key, electrodeDataPackage, digitalDataPackage, analogDataPackage));
                    }
                    
                    meaDataI.Clear();
                    // Clocks advance only after the data events, so handlers see packets whose
                    // start equals the counters' old values; EvtTimeStamp then reports the new
                    // ones.
                    timeStampDataAcquisition += elapsedTime;
                    timeStampRecording += elapsedTime;
                    EvtTimeStamp?.Invoke(new TimeStampEventArgs(timeStampDataAcquisition, timeStampRecording));

                    // Requests are applied here, between phases, while the lock is still held, so
                    // no new block can be filed while a stop or boundary is processed.
                    HandleSyncCommandsAfterDataQueueEvents();
                }
            }
            barrier.SignalAndWait();
        }

        /// <summary>
        /// Unsigned counterpart of the int handler. Each electrode and analog sample is kept raw
        /// for the ushort packets and also converted to signed by subtracting propDataSource.ADZero
        /// for the int packets, so EvtMeaDataUS and EvtMeaDataI both fire; digital words are only
        /// widened, not shifted.
        /// </summary>
        void OnDataQueueUSEvtData(object sender, (Dictionary<int, ushort[]> ElectrodeData, Dictionary<int, ushort[]> DigData, Dictionary<int, ushort[]> AnalogData) e)
        {
            lock (dataQueueSyncLock)
            {
                if (e.DigData != null)
                {
                    foreach (var p in e.DigData)
                    {
                        int digitalChannelID = p.Key;
                        DataChunk<int> newdata = new DataChunk<int>(digitalChannelID, timeStampRecording, false, Array.ConvertAll(p.Value, x => (int)x));
                        digDataI.Add(digitalChannelID, newdata);

                        foreach (int meaID in propDataSource.GetMeaIDsForDigitalChannel(digitalChannelID))
                        {
                            if (!meaDataUS.ContainsKey(meaID))
                            {
                                meaDataUS.Add(meaID, (new Dictionary<int, DataChunk<ushort>>(), new Dictionary<int, DataChunk<ushort>>(),
                                    new Dictionary<int, DataChunk<ushort>>()));
                            }

                            if (!meaDataI.ContainsKey(meaID))
                            {
                                meaDataI.Add(meaID, (new Dictionary<int, DataChunk<int>>(), new Dictionary<int, DataChunk<int>>(),
                                    new Dictionary<int, DataChunk<int>>()));
                            }
                            // The raw ushort words go to the unsigned packets; the widened copy is
                            // shared with the signed ones.
                            meaDataUS[meaID].DigData.Add(digitalChannelID, new DataChunk<ushort>(digitalChannelID, timeStampRecording, false, p.Value));
                            meaDataI[meaID].DigData.Add(digitalChannelID, newdata);
                        }
                    }
                }

                if (e.AnalogData != null)
                {
                    foreach (var p in e.AnalogData)
                    {
                        int analogChannelID = p.Key;
                        // Example with ADZero 32768: a raw 33000 becomes 232 and a raw 32000
                        // becomes -768.
                        var newdata = Array.ConvertAll(p.Value, x => (int)(x - propDataSource.ADZero));
                        analogDataI.Add(analogChannelID, new DataChunk<int>(analogChannelID, timeStampRecording, false, newdata));

                        foreach (int meaID in propDataSource.GetMEAIDs())
                        {
                            if (!meaDataUS.ContainsKey(meaID))
                            {
                                meaDataUS.Add(meaID, (new Dictionary<int, DataChunk<ushort>>(), new Dictionary<int, DataChunk<ushort>>(),
                                    new Dictionary<int, DataChunk<ushort>>()));
                            }

                            if (!meaDataI.ContainsKey(meaID))
                            {
                                meaDataI.Add(meaID, (new Dictionary<int, DataChunk<int>>(), new Dictionary<int, DataChunk<int>>(),
                                    new Dictionary<int, DataChunk<int>>()));
                            }
                            meaDataUS[meaID].AnalogData.Add(analogChannelID, new DataChunk<ushort>(analogChannelID, timeStampRecording, false, p.Value));
                            meaDataI[meaID].AnalogData.Add(analogChannelID, new DataChunk<int>(analogChannelID, timeStampRecording, false, newdata));
                        }

                    }
                }

                foreach (var p in e.ElectrodeData)
                {
                    int hardwareChannelID = p.Key;
                    int meaID = propDataSource.GetMEAID(hardwareChannelID);
                    int meaChID = propDataSource.GetMEAChID(hardwareChannelID);
                    int[] newSignedData;

                    if (measureOffset)
                    {
                        long sum = 0;
                        for (int i = 0; i < p.Value.Length; i++)
                        {
                            sum += p.Value[i];
                        }

                        if (offsets.ContainsKey(hardwareChannelID))
                        {
                            // The offset is stored relative to ADZero so it matches the signed
                            // values: a mean of 32780 with ADZero 32768 gives 12.
                            offsets[hardwareChannelID] = (int)(sum / p.Value.Length - propDataSource.ADZero);
                        }
                    }

                    if (correctOffset)
                    {
                        if (offsets.ContainsKey(hardwareChannelID))
                        {
                            for (int i = 0; i < p.Value.Length; i++)
                            {
                                // The subtraction wraps within ushort: 5 minus an offset of 12
                                // gives 65529. A negative offset is first cast to a large ushort,
                                // which after wrapping amounts to adding its magnitude, so 100
                                // with offset -3 gives 103.
                                p.Value[i] -= (ushort)offsets[hardwareChannelID];
                            }
                        }
                    }
                    // Conversion happens after correction, so the signed values are corrected too.
                    newSignedData = Array.ConvertAll(p.Value, x => (int)(x - propDataSource.ADZero));

                    if (!meaDataUS.ContainsKey(meaID))
                    {
                        meaDataUS.Add(meaID, (new Dictionary<int, DataChunk<ushort>>(), new Dictionary<int, DataChunk<ushort>>(),
                            new Dictionary<int, DataChunk<ushort>>()));
                    }
                    if (!meaDataI.ContainsKey(meaID))
                    {
                        meaDataI.Add(meaID, (new Dictionary<int, DataChunk<int>>(), new Dictionary<int, DataChunk<int>>(),
                            new Dictionary<int, DataChunk<int>>()));
                    }

                    meaDataUS[meaID].ElectrodeData.Add(meaChID, new DataChunk<ushort>(meaChID, timeStampRecording, false, p.Value));
                    meaDataI[meaID].ElectrodeData.Add(meaChID, new DataChunk<int>(meaChID, timeStampRecording, false, newSignedData));
                }

                if (measureOffset)
                {
                    measureOffset = false;
                }

                if (measureOffsetOn)
                {
                    measureOffset = true;
                    measureOffsetOn = false;
                }

                // Unlike the int handler, the duration is computed only here, from the block of
                // the queue that completes the phase.
                if (++arrivedDataQueues == barrier.ParticipantCount)
                {
                    arrivedDataQueues = 0;
                    //// CHECK DEVICE TIMESTAMP
                    long elapsedTime = propDataSource.Tick * e.ElectrodeData.Values.First().Length;
                    long lastTimeStampRecording = timeStampRecording;
                    long currentTimestampRecording = timeStampRecording + elapsedTime;
                    if (digDataI.Count > 0)
                    {
                        EvtDigitalDataI?.Invoke(new DigitalDataEventArgs(new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, new Dictionary<int, DataChunk<int>>(digDataI))));
                        digDataI.Clear();
                    }

                    if (analogDataI.Count > 0)
                    {
                        EvtAnalogDataI?.Invoke(new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, new Dictionary<int, DataChunk<int>>(analogDataI)));
                        analogDataI.Clear();
                    }

                    // Unsigned packets for a phase are raised before the signed ones, MEA by MEA.
                    foreach (var pair in meaDataUS)
                    {
                        RawDataPacket<ushort> electrodeDataPackage = new RawDataPacket<ushort>(lastTimeStampRecording, currentTimestampRecording, pair.Value.ElectrodeData);
                        RawDataPacket<ushort> digitalDataPackage = new RawDataPacket<ushort>(lastTimeStampRecording, currentTimestampRecording, pair.Value.DigData);
                        RawDataPacket<ushort> analogDataPackage = new RawDataPacket<ushort>(lastTimeStampRecording, currentTimestampRecording, pair.Value.AnalogData);

                        EvtMeaDataUS?.Invoke(new MeaDataUSEventArgs(pair.Key, electrodeDataPackage, digitalDataPackage, analogDataPackage));
                    }
                    meaDataUS.Clear();

                    foreach (var pair in meaDataI)
                    {
                        RawDataPacket<int> electrodeDataPackage = new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, pair.Value.ElectrodeData);
                        RawDataPacket<int> digitalDataPackage = new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, pair.Value.DigData);
                        RawDataPacket<int> analogDataPackage = new RawDataPacket<int>(lastTimeStampRecording, currentTimestampRecording, pair.Value.AnalogData);

                        EvtMeaDataI?.Invoke(new MeaDataIEventArgs(pair.Key, electrodeDataPackage, digitalDataPackage, analogDataPackage));
                    }
                    meaDataI.Clear();
                    timeStampDataAcquisition += elapsedTime;
                    timeStampRecording += elapsedTime;
                    EvtTimeStamp?.Invoke(new TimeStampEventArgs(timeStampDataAcquisition, timeStampRecording));

                    HandleSyncCommandsAfterDataQueueEvents();
                }
            }
            barrier.SignalAndWait();
        }

        /// <summary>
        /// Applied by the queue that completed a phase. A stop halts the replay or stops
        /// acquisition on every device and closes them, calls Break on every queue, reports the
        /// last recording's length and returns to Idle. Otherwise a pending next-recording request
        /// advances the replay, reports the boundary and restarts the recording clock at 0 while
        /// acquisition time keeps running.
        /// </summary>
        private void HandleSyncCommandsAfterDataQueueEvents()
        {
            lock (transitionSyncLock)
            {
                if (syncStop)
                {
                    if (propDataSource.DeviceBus == enDeviceBus.FileReader)
                    {
                        simulator.Stop();
                    }
                    else
                    {
                        foreach (CMeaDeviceNet device in meaDevices.Values)
                        {
                            try
                            {
                                device.StopDacq();
                            }
                            catch (CUsbExceptionNet) { }
                        }
                        // The devices are closed here because Start opened them; USB exceptions
                        // from StopDacq are ignored so every device still gets the call.
                        Disconnect();
                    }

                    foreach (DataQueue<(Dictionary<int, int[]> ElectrodeData, Dictionary<int, int[]> DigData, Dictionary<int, int[]> AnalogData)> dataQueue in dataQueueI.Values)
                    {
                        // Break is called on both queue types, whichever set Start actually
                        // started.
                        dataQueue.Break();
                    }

                    foreach (DataQueue<(Dictionary<int, ushort[]> ElectrodeData, Dictionary<int, ushort[]> DigData, Dictionary<int, ushort[]> AnalogData)> dataQueue in dataQueueUS.Values)
                    {
                        dataQueue.Break();
                    }

                    EvtStopped?.Invoke(new ExperimentStoppedEventArgs(timeStampRecording));
                    syncStop = false;
                    // Back to Idle, so OnChannelData ignores late callbacks and USB changes may
                    // rebuild DeviceList again.
                    currentState = enDataAcquisitionState.Idle;
                }
                else if (syncNextRecording)
                {
                    if (propDataSource.DeviceBus == enDeviceBus.FileReader)
                    {
                        // Replay moves to the next recording in ascending ID order; past the last
                        // one, SetSimulator keeps replaying the last.
                        simulatorRecordingID += 1;
                        SetSimulator(simulatorRecordingID);
                    }
                    // The recording counter is passed before the reset below, as the previous
                    // recording's duration.
                    EvtStartNewRecording?.Invoke(new NewRecordingEventArgs(timeStampDataAcquisition, timeStampRecording));
                    timeStampRecording = 0;
                    syncNextRecording = false;
                    EvtTimeStamp?.Invoke(new TimeStampEventArgs(timeStampDataAcquisition, timeStampRecording));
                }
            }
        }
        #endregion

        #region CriticalStart
        /// <summary>
        /// Chooses the replay path or the hardware path from the DeviceBus setting; only the
        /// hardware path sets Initialized.
        /// </summary>
        public bool Initialize()
        {
            bool initialized = false;
            if (propDataSource.DeviceBus == enDeviceBus.FileReader)
            {
                initialized = InitializeFileReader();
            }
            else
            {
                initialized = InitializeDataSource();
            }

            return initialized;
        }

        /// <summary>
        /// Finds the DeviceList entry matching the settings' vendor, product and serial and makes
        /// it current. It replaces all queues and device objects, sizes the barrier to the number
        /// of USB entries, then opens the devices to read connectors, range, gain, analog range,
        /// resolution, channel counts and firmware, hardware and hub details into the settings. The
        /// devices are closed again at the end; returns false when no entry matches or they cannot
        /// be opened.
        /// </summary>
        bool InitializeDataSource()
        {
            Initialized = false;
            meaDevices.Clear();
            for (int i = 0; i < DeviceList.Count; i++)
            {
                if (((int)DeviceList[i].DeviceID.IdVendor == propDataSource.VendorID) &&
                    ((int)DeviceList[i].DeviceID.IdProduct == propDataSource.ProductID) &&
                    (DeviceList[i].SerialNumber == propDataSource.SerialNumber))
                {
                    currentDevice = DeviceList[i];
                    // Old queues are unsubscribed before being dropped so they can no longer call
                    // into this instance.
                    foreach (DataQueue<(Dictionary<int, int[]>, Dictionary<int, int[]>, Dictionary<int, int[]>)> dq in dataQueueI.Values)
                    {
                        dq.EvtData -= OnDataQueueIEvtData;
                        dq.EvtWatchdog -= OnDataQueueIEvtWatchdog;
                    }
                    dataQueueI.Clear();
                    foreach (DataQueue<(Dictionary<int, ushort[]>, Dictionary<int, ushort[]>, Dictionary<int, ushort[]>)> dq in dataQueueUS.Values)
                    {
                        dq.EvtData -= OnDataQueueUSEvtData;
                        dq.EvtWatchdog -= OnDataQueueUSEvtWatchdog;
                    }
                    dataQueueUS.Clear();
                    // The barrier is reset to exactly one participant per USB entry: two for a
                    // merged A+B unit, one otherwise.
                    if (barrier.ParticipantCount > 0)
                    {
                        barrier.RemoveParticipants(barrier.ParticipantCount);
                    }
                    barrier.AddParticipants(currentDevice.UsbListEntries.Count);
                    foreach (CBranelorUsbListEntryNet entry in currentDevice.UsbListEntries.Values)
                    {
                        if (BranelorBusTypeEnumNet.BRANELOR_USB_DEVICE == currentDevice.DeviceID.BusType)
                        {
                            // Every device object gets OnChannelData and OnError as callbacks, so
                            // data and errors from both amplifiers arrive through the same
                            // handlers.
                            meaDevices.Add(entry.SerialNumber, new CMC_CardDeviceNet(OnChannelData, OnError));
                        }
                        else if (BranelorBusTypeEnumNet.BRANELOR_USB3_DEVICE == currentDevice.DeviceID.BusType)
                        {
                            meaDevices.Add(entry.SerialNumber, new CMeaUSBDeviceNet(OnChannelData, OnError));
                        }

                        DataQueue<(Dictionary<int, int[]>, Dictionary<int, int[]>, Dictionary<int, int[]>)> queueI = new DataQueue<(Dictionary<int, int[]>, Dictionary<int, int[]>, Dictionary<int, int[]>)>();
                        queueI.EvtData += OnDataQueueIEvtData;
                        queueI.EvtWatchdog += OnDataQueueIEvtWatchdog;
                        // The queue's name carries the serial; the handlers split it to detect
                        // amplifier B.
                        queueI.Name = entry.SerialNumber;
                        dataQueueI.Add(entry.SerialNumber, queueI);

                        DataQueue<(Dictionary<int, ushort[]>, Dictionary<int, ushort[]>, Dictionary<int, ushort[]>)> queueUS = new DataQueue<(Dictionary<int, ushort[]>, Dictionary<int, ushort[]>, Dictionary<int, ushort[]>)>();
                        queueUS.EvtData += OnDataQueueUSEvtData;
                        queueUS.EvtWatchdog += OnDataQueueUSEvtWatchdog;
                        queueUS.Name = entry.SerialNumber;
                        dataQueueUS.Add(entry.SerialNumber, queueUS);
                    }

                    try
                    {
                        if (Connect())
                        {
                            long rangeTmp = -1;
                            long analogRangeTmp = -1;
                            double gainTmp = -1;
                            double analogGainTmp = -1;
                            int resolutionTmp = -1;
                            int hwch = 0;
                            firmwareInfo.Clear();
                            hardwareInfo.Clear();
                            usbHubInfo.Clear();
                            propDataSource.ClearFilterSettings();
                            offsets.Clear();
                            mea2100HeadStages.Clear();
                            mea2100StimulatorIDtoSyncOutChID.Clear();

                            // With several devices, the first device's range, gain, analog range
                            // and resolution are kept and later differing values are ignored; the
                            // tmp variables record that a value was already taken. Channel counts
                            // add up instead.
                            foreach (var device in meaDevices.Values)
                            {
                                //determine the mea2100 head stage configuration (Amp A/B)
                                mea2100HeadStages.Add(device.SerialNumber, new SortedDictionary<int, enMEAConnector>());
                                // The connector layout is read per USB entry, using the current
                                // device's ID for all of them.
                                var conf = GetMeaConnectorConfiguration(DeviceList[i].DeviceID, device, possibleDevices);
                                foreach (var slot in conf)
                                {
                                    mea2100HeadStages[device.SerialNumber].Add(slot.Key, slot.Value);
                                }

                                // SetDataMode also sets RawDataType, on which the queue and read
                                // paths depend later.
                                SetDataMode(device);

                                if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()))
                                {
                                    device.SetVoltageRangeInMicroVolt(2500000, 0); // 2.5 Volt
                                }

                                ResetMe2100ReferenceElectrode(device);

                                int range;
                                long analogRange;
                                double gain;
                                double analogGain;
                                int resolution;
                                if (DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()))
                                {
                                    CSCUFunctionNet scu = new CSCUFunctionNet(device);
                                    var homog = DeviceHelper.GetHomogeneousScuConnectedHeadstageIndexes(scu, device.GetDeviceId());
                                    uint headstage = 0;
                                    if (homog.Count > 0)
                                    {
                                        headstage = (uint)homog[0];
                                    }
                                    range = (int)scu.GetHeadstageAdcRangeInMicroVolt(headstage);
                                    if (rangeTmp == -1)
                                    {
                                        rangeTmp = range;
                                        // Example: a headstage range of 2000 µV is stored as 2000
                                        // * 2 * 1000 = 4000000.
                                        propDataSource.Range = rangeTmp * 2 * 1000; //uV to nV (*1000) and zero to zero (*2) 
                                    }
                                    else if (rangeTmp != range)
                                    {
                                        //ignore
                                    }

                                    // The gain arrives in permille: 1100 becomes 1.1. A gain of 0
                                    // is remembered as taken but not written to the settings.
                                    gain = ((int)scu.GetHeadstageGainInPermille(headstage)) * 0.001;
                                    if (gainTmp < 0)
                                    {
                                        gainTmp = gain;
                                        if (gain > 0)
                                        {
                                            propDataSource.Gain = gainTmp;
                                        }
                                    }
                                    else if (gainTmp != gain)
                                    {
                                        //ignore
                                    }
                                }
                                else
                                {
                                    // Example: 4096 mV is stored as 4096 * 2 * 1000000 =
                                    // 8192000000, a value that needs the long arithmetic rangeTmp
                                    // provides.
                                    range = (int)device.GetVoltageRangeInMilliVolt();
                                    if (rangeTmp == -1)
                                    {
                                        rangeTmp = range;
                                        propDataSource.Range = rangeTmp * 2 * 1000000; //mV to nV (*1000000) and zero to zero (*2) 
                                    }
                                    else if (rangeTmp != range)
                                    {
                                        //ignore
                                    }

                                    gain = (int)device.GetGain() * 0.001;
                                    if (gainTmp < 0)
                                    {
                                        gainTmp = gain;
                                        if (gain > 0)
                                        {
                                            propDataSource.Gain = gainTmp;
                                        }
                                    }
                                    else
                                    {
                                        //ignore
                                    }
                                }

                                int hMin = 0;
                                int rangeMin = 0;
                                int hMax = 0;
                                int rangeMax = 0;
                                device.GetHardwareMinRange(0, DacqGroupChannelEnumNet.BRANELOR_USB_DACQ_GROUP_ANALOG, ref hMin, ref rangeMin);
                                device.GetHardwareMaxRange(0, DacqGroupChannelEnumNet.BRANELOR_USB_DACQ_GROUP_ANALOG, ref hMax, ref rangeMax);

                                // Analog range and gain are only read when minimum and maximum
                                // agree in magnitude in both returned values. rangeMax picks the
                                // factor: hMax 5 with rangeMax 3 stores 5 * 2 * 1000000 =
                                // 10000000, while any value other than 3, 6 or 12 leaves -1, which
                                // is not stored.
                                if (
                                        Abs(hMin) == Abs(hMax) &&
                                        Abs(rangeMin) == Abs(rangeMax)
                                        )
                                {
                                    analogRange = -1;
                                    switch (rangeMax)
                                    {
                                        case 3:
                                            analogRange = hMax * 2 * 1000000L;
                                            break;
                                        case 6:
                                            analogRange = hMax * 2 * 1000L;
                                            break;
                                        case 12:
                                            analogRange = (long)(hMax * 2 * 0.001);
                                            break;
                                    }

                                    if (analogRangeTmp < 0)
                                    {
                                        analogRangeTmp = analogRange;
                                        if (analogRangeTmp > 0)
                                        {
                                            propDataSource.AnalogRange = analogRangeTmp;
                                        }
                                    }
                                    else
                                    {
                                        //ignore
                                    }

                                    // The analog gain is permille as well: 1000 becomes 1.0.
                                    analogGain = device.GetAnalogGain() * 0.001;
                                    if (analogGainTmp < 0)
                                    {
                                        analogGainTmp = analogGain;
                                        if (analogGainTmp > 0)
                                        {
                                            propDataSource.AnalogGain = analogGainTmp;
                                        }
                                    }
                                    else
                                    {
                                        //ignore
                                    }
                                }

                                resolution = (int)device.GetAdcDataFormat(0); //fp is irrelevant here
                                if (resolutionTmp == -1)
                                {
                                    resolutionTmp = resolution;
                                    propDataSource.Resolution = resolutionTmp;
                                }
                                else
                                {
                                    //ignore
                                }

                                // HWChannels grows by each device's ADC count, so an A+B pair with
                                // 64 ADC channels each gives 128.
                                device.HWInfo().GetNumberOfHWADCChannels(out int numHWCh);
                                hwch += numHWCh;
                                propDataSource.HWChannels = hwch;


                                firmwareInfo.Add(device.SerialNumber, new List<Tuple<string, string>>());
                                // The version object is fetched again for each value; a null
                                // version produces no entries, and a missing name or version
                                // string is written as "n/a".
                                for (uint fwdest = 0; fwdest < device.GetVersion()?.GetNumEntries(); fwdest++)
                                {
                                    var dest = device.GetVersion()?.GetDestinationName(fwdest) ?? "n/a";
                                    var version = device.GetVersion()?.GetVersionString(fwdest) ?? "n/a";
                                    firmwareInfo[device.SerialNumber].Add(new Tuple<string, string>(dest, version));
                                }
                                hardwareInfo.Add(device.SerialNumber, device.GetHardwareRevision() ?? "n/a");
                                if (device.GetDeviceId()?.BusType == BranelorBusTypeEnumNet.BRANELOR_USB3_DEVICE)
                                {
                                    var hub = device.GetDeviceRootHubVendorName() ?? "n/a";
                                    usbHubInfo.Add(device.SerialNumber, hub);
                                }
                                else
                                {
                                    usbHubInfo.Add(device.SerialNumber, "n/a");
                                }

                                // Offsets get one zero entry per ADC channel, keyed from the
                                // offset DeviceHelper reports for this device; only these keys can
                                // later be measured and corrected.
                                var offset = DeviceHelper.GetAnalogChannelOffsetForDevice(device);
                                for (int adc = 0; adc < numHWCh; adc++)
                                {
                                    offsets.Add(adc + offset, 0);
                                }
                            }
                            // Workaround to disable digital adc channels
                            if ((int)meaDevices[meaDevices.Keys.First()].GetDeviceId().IdProduct != (int)enDataAcquisitionSystem.MC_MEA60_USB)
                            {
                                // Applies to the first device in meaDevices only: all 16 periphery
                                // digital bits are set to unused.
                                for (int adc = 0; adc < 16; adc++)
                                {
                                    meaDevices[meaDevices.Keys.First()].SetDigitalSource(
                                        DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_PERIF,
                                        adc,
                                        new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_SOURCE_UNUSED),
                                        0);
                                }
                            }
                            // Workaround end

                            propDataSource.FirmwareInfo = FirmwareInfoAS();
                            // Called without a serial, the formatters join all devices and, when
                            // there is more than one, prefix each part with its serial.
                            propDataSource.HardwareInfo = HardwareInfoAS();
                            propDataSource.UsbInfo = UsbInfoAS();

                            propDataSource.SetMeaConnectors(currentDevice.MEAConnectors);
                            SetDeviceMeaMap(propDataSource.ChannelRouting);     // the map of the routing the settings hold

                            // Devices are closed once the facts are read; Start and the
                            // digital-output methods reconnect when they need the hardware.
                            Disconnect();
                            Initialized = true;
                            break;
                        }
                        else
                        {
                            // A failed open leaves no device objects, so the next
                            // IsHardwareAvailable call goes through Initialize again.
                            meaDevices.Clear();
                            propDataSource.ClearFilterSettings();
                        }
                    }
                    catch (CUsbExceptionNet)
                    {
                    }
                }
            }

            return Initialized;
        }

        /// <summary>
        /// With a serial, only that device's pairs are listed; with null, all devices are joined by
        /// "; " and, for more than one device, prefixed with their serial. Example: two devices
        /// give "S1: d1 v1, d2 v2; S2: d1 v3".
        /// </summary>
        string FirmwareInfoAS(string serial = null)
        {
            string result = "";

            foreach (var serialVersions in firmwareInfo)
            {
                if ((serial == null) || (serialVersions.Key == serial))
                {
                    if (result != "")
                    {
                        result += "; ";
                    }
                    if ((serial == null) && (firmwareInfo.Count > 1))
                    {
                        result += $"{serialVersions.Key}: ";
                    }
                    string version = "";
                    foreach (var versions in serialVersions.Value)
                    {
                        if (version != "")
                        {
                            version += ", ";
                        }
                        version += $"{versions.Item1} {versions.Item2}";
                    }
                    result += version;
                }
            }
            return result;
        }

        /// <summary>
        /// Same joining rule as FirmwareInfoAS, with one revision string per device.
        /// </summary>
        string HardwareInfoAS(string serial = null)
        {
            string result = "";

            foreach (var serialRevision in hardwareInfo)
            {
                if ((serial == null) || (serialRevision.Key == serial))
                {
                    if (result != "")
                    {
                        result += "; ";
                    }

                    if ((serial == null) && (hardwareInfo.Count > 1))
                    {
                        result += $"{serialRevision.Key}: ";
                    }
                    result += serialRevision.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Same joining rule; here the serial prefix is added when hardwareInfo holds more than one
        /// device.
        /// </summary>
        string UsbInfoAS(string serial = null)
        {
            string result = "";

            foreach (var serialUsbInfo in usbHubInfo)
            {
                if ((serial == null) || (serialUsbInfo.Key == serial))
                {
                    if (result != "")
                    {
                        result += "; ";
                    }

                    if ((serial == null) && (hardwareInfo.Count > 1))
                    {
                        result += $"{serialUsbInfo.Key}: ";
                    }
                    result += serialUsbInfo.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one block per USB entry, separated by a blank line: name, with " (USB 3.0)" for
        /// the two BCD values, and serial; then the adapter type for MEA2100, Lite or 256 devices
        /// or the headstage list for ME2100 or Mini devices; then firmware, hardware revision and
        /// USB hub. A part stays empty when initialization recorded nothing for that serial.
        /// </summary>
        public string GetDeviceInfo()
        {
            string deviceInfo = "";
            foreach (var usbListEntry in CurrentDevice.UsbListEntries.Values)
            {
                if (deviceInfo != "")
                {
                    deviceInfo += "\n\n";
                }
                deviceInfo += $"{usbListEntry.DeviceName}";
                if (usbListEntry.DeviceId.BcdDevice == 0xFF || usbListEntry.DeviceId.BcdDevice == 0x300)
                {
                    deviceInfo += " (USB 3.0)";
                }

                deviceInfo += $" {usbListEntry.SerialNumber}";

                if (DeviceHelper.IsMea2100OrMea2100Lite(usbListEntry.DeviceId) ||
                        DeviceHelper.IsMea2100_256(usbListEntry.DeviceId)
                        )
                {
                    deviceInfo += $"\nMEA2100 Adapter Type: ";
                    if (mea2100HeadStages?.ContainsKey(usbListEntry.SerialNumber) ?? false)
                    {
                        if (mea2100HeadStages[usbListEntry.SerialNumber]?.Count > 0)
                        {
                            // Only the connector in the first slot is shown for these devices.
                            deviceInfo += mea2100HeadStages[usbListEntry.SerialNumber].Values.First().ToString();
                        }
                    }
                }
                               
                else if (DeviceHelper.IsMe2100OrMea2100Mini(usbListEntry.DeviceId))
                {
                    deviceInfo += $"\nConnected Headstages: ";
                    if (mea2100HeadStages?.ContainsKey(usbListEntry.SerialNumber) ?? false)
                    {
                        if (mea2100HeadStages[usbListEntry.SerialNumber]?.Count > 0)
                        {
                            for (int i = 0; i < mea2100HeadStages[usbListEntry.SerialNumber].Values.ToList().Count; i++)
                            {
                                if (i > 0)
                                {
                                    deviceInfo += ", ";
                                }
                                deviceInfo += mea2100HeadStages[usbListEntry.SerialNumber].Values.ToList()[i].ToString();
                            }
                        }
                    }
                }

                deviceInfo += $"\nFirmware: ";
                if (firmwareInfo?.ContainsKey(usbListEntry.SerialNumber) ?? false)
                {
                    deviceInfo += FirmwareInfoAS(usbListEntry.SerialNumber);
                }

                deviceInfo += $"\nHardware Rev.: ";
                if (hardwareInfo?.ContainsKey(usbListEntry.SerialNumber) ?? false)
                {
                    deviceInfo += HardwareInfoAS(usbListEntry.SerialNumber);
                }

                deviceInfo += $"\nUSB: ";
                if (usbHubInfo?.ContainsKey(usbListEntry.SerialNumber) ?? false)
                {
                    deviceInfo += UsbInfoAS(usbListEntry.SerialNumber);
                }
            }

            return deviceInfo;
        }

        /// <summary>
        /// Checks whether a listed device matches the saved settings in vendor, product, serial and
        /// exact connector sequence. Every entry with matching IDs and connector count is compared,
        /// and the last such entry decides the result; no such entry gives false.
        /// </summary>
        public bool HardwareFitsSettings(PropertyDataSource propertyDataSource)
        {
            bool result = false;
            for (int i = 0; i < DeviceList.Count; i++)
            {
                if (((int)DeviceList[i].DeviceID.IdVendor == propertyDataSource.VendorID) &&
                    ((int)DeviceList[i].DeviceID.IdProduct == propertyDataSource.ProductID) &&
                    (DeviceList[i].SerialNumber == propertyDataSource.SerialNumber) &&
                    (DeviceList[i].MEAConnectors.Count == propertyDataSource.MEAConnectors.Count)
                )
                {
                    result = true;
                    for (int mc = 0; mc < DeviceList[i].MEAConnectors.Count; mc++)
                    {
                        if (DeviceList[i].MEAConnectors[mc] != propertyDataSource.MEAConnectors[mc])
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets up replay instead of hardware: opens SimulateFile, which must carry the raw data
        /// file magic and version 5 or later, takes the channel list from the first analog stream
        /// of the first recording, and creates one queue pair under the simulator serial with a
        /// single barrier participant. A rejected file shows a message box and returns false.
        /// </summary>
        bool InitializeFileReader()
        {
            foreach (DataQueue<(Dictionary<int, int[]> ElectrodeData, Dictionary<int, int[]> DigData, Dictionary<int, int[]> AnalogData)> dataQueue in dataQueueI.Values)
            {
                dataQueue.EvtData -= OnDataQueueIEvtData;
                dataQueue.EvtWatchdog -= OnDataQueueIEvtWatchdog;
            }
            dataQueueI.Clear();

            foreach (DataQueue<(Dictionary<int, ushort[]> ElectrodeData, Dictionary<int, ushort[]> DigData, Dictionary<int, ushort[]> AnalogData)> dataQueue in dataQueueUS.Values)
            {
                dataQueue.EvtData -= OnDataQueueUSEvtData;
                dataQueue.EvtWatchdog -= OnDataQueueUSEvtWatchdog;
            }
            dataQueueUS.Clear();

            simulator = new Dispatcher();
            simulator.FileMagic = RawDataFile.Magic;
            Branelor.RawDataFileIO.InfoFile info = simulator.GetFileInfo(SimulateFile);
            if (info.Magic != RawDataFile.Magic || info.Version < 5)
            {
                MessageBox.Show("For simulation, the file version has to be >=5.");
                return false;
            }
            simulator.FileOpen(SimulateFile);
            // Replay blocks arrive through these events and go straight into the queues, without
            // passing through OnChannelData.
            simulator.EvtRawDataInt32 += OnSimulatorEvtRawDataInt32;
            simulator.EvtRawDataInt16 += OnSimulatorEvtRawDataInt16;

            propDataSource.DeviceBus = enDeviceBus.FileReader;
            // Only the first analog stream of the first recording header is used, both for the
            // channel count and for the offset keys.
            Guid id = simulator.RecordingHeader.Values.First().AnalogStreams.Keys.First();
            propDataSource.HWChannels = simulator.RecordingHeader.Values.First().AnalogStreams[id].Entities.Count;

            offsets.Clear();
            foreach (int ch in simulator.RecordingHeader.Values.First().AnalogStreams[id].Entities.GetIDs())
            {
                offsets.Add(ch, 0);
            }

            propDataSource.SerialNumber = simulatorSerialNumber;
            propDataSource.DeviceName = simulatorDeviceName;
            // the replay hands on its samples as int around zero (Dispatcher), whatever the file's resolution
            RawDataType = enRawDataType.MultiDataInt32;
            propDataSource.Resolution = propDataSource.Resolution;  // the AD zero follows the data type: 0 for int

            if (barrier.ParticipantCount > 0)
            {
                barrier.RemoveParticipants(barrier.ParticipantCount);
            }
            // Replay feeds one queue, so the barrier gets one participant and every replayed block
            // completes a phase.
            barrier.AddParticipants(1);

            DataQueue<(Dictionary<int, int[]>, Dictionary<int, int[]>, Dictionary<int, int[]>)> queueI = new DataQueue<(Dictionary<int, int[]>, Dictionary<int, int[]>, Dictionary<int, int[]>)>();
            queueI.EvtData += OnDataQueueIEvtData;
            queueI.EvtWatchdog += OnDataQueueIEvtWatchdog;
            queueI.Name = propDataSource.SerialNumber;
            dataQueueI.Add(propDataSource.SerialNumber, queueI);

            DataQueue<(Dictionary<int, ushort[]>, Dictionary<int, ushort[]>, Dictionary<int, ushort[]>)> queueUS = new DataQueue<(Dictionary<int, ushort[]>, Dictionary<int, ushort[]>, Dictionary<int, ushort[]>)>();
            queueUS.EvtData += OnDataQueueUSEvtData;
            queueUS.EvtWatchdog += OnDataQueueUSEvtWatchdog;
            queueUS.Name = propDataSource.SerialNumber;
            dataQueueUS.Add(propDataSource.SerialNumber, queueUS);

            return true;
        }

        /// <summary>
        /// Reinterprets signed 16-bit samples as ushort, so -1 becomes 65535, and queues them
        /// without digital or analog parts; the handlers skip null digital and analog dictionaries.
        /// </summary>
        private void OnSimulatorEvtRawDataInt16(Guid stream, RawDataPacket<short> e)
        {
            Dictionary<int, ushort[]> electrodeData = new Dictionary<int, ushort[]>();
            foreach (var chunk in e.Data.Values)
            {
                electrodeData.Add(chunk.ID, Array.ConvertAll(chunk.Data, x => (ushort)x));
            }

            dataQueueUS[propDataSource.SerialNumber].Add((electrodeData, null, null));
        }

        /// <summary>
        /// Passes the replay's arrays through as they are, so offset correction in the handler
        /// later changes those arrays in place.
        /// </summary>
        private void OnSimulatorEvtRawDataInt32(Guid stream, RawDataPacket<int> e)
        {
            Dictionary<int, int[]> electrodeData = new Dictionary<int, int[]>();
            foreach (var chunk in e.Data.Values)
            {
                electrodeData.Add(chunk.ID, chunk.Data);
            }

            dataQueueI[propDataSource.SerialNumber].Add((electrodeData, null, null));
        }

        /// <summary>
        /// Takes rows of (MEA ID, MEA channel) and stores the matching hardware IDs as the
        /// selection. In replay, the channel map is first rebuilt so every file channel maps to
        /// itself under the MEA ID of the first row, which needs at least one row. Example in
        /// replay: rows (3, 7) and (3, 9) select hardware channels 7 and 9.
        /// </summary>
        public void SetChannels(int[,] meaIDchID)
        {
            if (propDataSource.DeviceBus == enDeviceBus.FileReader)
            {
                propDataSource.ClearDeviceMeaMap();
                Guid id = simulator.RecordingHeader.Values.First().AnalogStreams.Keys.First();
                int meaID = meaIDchID[0, 0];
                foreach (int channel in simulator.RecordingHeader.Values.First().AnalogStreams[id].Entities.GetIDs())
                {
                    propDataSource.SetDeviceMeaChannel(channel, meaID, channel);
                }
            }

            List<int> newSelectedIDs = new List<int>();
            for (int i = 0; i < meaIDchID.GetLength(0); i++)
            {
                int meaID = meaIDchID[i, 0];
                int meachID = meaIDchID[i, 1];
                newSelectedIDs.Add(propDataSource.GetHardwareChID(meaID, meachID));
            }
            SelectedElectrodeChannelIDs = newSelectedIDs.ToArray();
        }

        /// <summary>
        /// Only requests a measurement without touching the data; measureOffsetOn explains when it
        /// starts.
        /// </summary>
        public void UpdateOffset()
        {
            measureOffsetOn = true;
        }

        /// <summary>
        /// Resets clocks, request flags and the arrival count, starts the queue set matching the
        /// raw data type (the int queues for replay), then either replays the first recording or
        /// reopens the devices, configures each one and starts acquisition on all of them. A device
        /// whose configuration throws still has StartDacq attempted with whatever settings it
        /// reached.
        /// </summary>
        public void Start()
        {
            currentState = enDataAcquisitionState.Starting;
            timeStampDataAcquisition = 0;
            timeStampRecording = 0;
            syncNextRecording = false;
            syncStop = false;
            // The arrival count must start at 0, or the first phase would complete before every
            // queue had delivered.
            arrivedDataQueues = 0;

            if (RawDataType == enRawDataType.MultiDataInt16 && propDataSource.DeviceBus != enDeviceBus.FileReader)
            {
                foreach (DataQueue<(Dictionary<int, ushort[]> ElectrodeData, Dictionary<int, ushort[]> DigData, Dictionary<int, ushort[]> AnalogData)> dq in dataQueueUS.Values)
                {
                    dq.Start();
                }
            }
            else if (RawDataType == enRawDataType.MultiDataInt32 || propDataSource.DeviceBus == enDeviceBus.FileReader)
            {
                foreach (DataQueue<(Dictionary<int, int[]> ElectrodeData, Dictionary<int, int[]> DigData, Dictionary<int, int[]> AnalogData)> dq in dataQueueI.Values)
                {
                    dq.Start();
                }
            }

            if (propDataSource.DeviceBus == enDeviceBus.FileReader)
            {
                simulatorRecordingID = 0;
                propDataSource.SerialNumber = simulatorSerialNumber;
                propDataSource.DeviceBus = enDeviceBus.FileReader;
                propDataSource.DeviceName = simulatorDeviceName;
                SetSimulator(simulatorRecordingID);
            }
            else
            {
                if (Connect())
                {
                    propDataSource.ClearFilterSettings();
                    analogInChannelIDs.Clear();

                    foreach (var meaDevice in meaDevices.Values)
                    {
                        try
                        {
                            meaDevice.EnableChecksum(true, 0);
                            meaDevice.EnableTimestamp(false, 0);
                            int numDigitalCh = 0;
                            meaDevice.HWInfo().GetNumberOfHWADCChannels(out int numHWCh);
                            meaDevice.HWInfo().GetNumberOfHWDigitalChannels(ref numDigitalCh);
                            // Digital input stays enabled only while each device checked so far
                            // has digital channels and a dedicated digital channel; once false it
                            // stays false for the remaining devices.
                            propDataSource.DigitalChannelEnabled = propDataSource.DigitalChannelEnabled && numDigitalCh > 0 && meaDevice.HWInfo().IsDigitalChannelDedicated();

                            // The data mode, and with it RawDataType, is set again here;
                            // OnChannelData picks its read path from RawDataType.
                            SetDataMode(meaDevice);
                            SetNumberOfAnalogChannels(meaDevice);

                            // Stimulator Configuration
                            ConfigureDigitalStream(meaDevice);
                            meaDevice.EnableDigitalIn(propDataSource.DigitalChannelEnabled, 0);

                            if (DeviceHelper.IsMea2100OrMea2100Lite(meaDevice.GetDeviceId()))
                            {
                                meaDevice.SetVoltageRangeInMicroVolt(2500000, 0); // 2.5 Volt
                            }

                            if (DeviceHelper.IsIFBDevice(meaDevice.GetDeviceId()))
                            {
                                Branelor.Usb.CFilterPropertyNet[] filterPropertiesNet = meaDevice.GetFilterProperties(DacqGroupChannelEnumNet.BRANELOR_USB_DACQ_GROUP_ELECTRODE);

                                PropertyDeviceFilter devicefilter = new PropertyDeviceFilter();
                                foreach (Branelor.Usb.CFilterPropertyNet pn in filterPropertiesNet)
                                {
                                    if (pn.FilterType == FilterTypeEnumNet.BRANELOR_USB_DACQ_FILTER_TYPE_IIR)
                                    {
                                        if (pn.FilterBand == FilterBandEnumNet.BRANELOR_USB_DACQ_FILTER_BAND_HIGH_PASS)
                                        {
                                            devicefilter.HighPassFilterType = pn.FilterFamily.ToString();
                                            devicefilter.HighPassFilterOrder = (int)pn.Order;
                                            // The corner frequency arrives in mHz: 3500 becomes
                                            // 3.5 Hz.
                                            devicefilter.HighPassFilterCutOffFrequency = (decimal)(int)pn.CornerFrequencymHz / 1000;
                                        }
                                        else if (pn.FilterBand == FilterBandEnumNet.BRANELOR_USB_DACQ_FILTER_BAND_LOW_PASS)
                                        {
                                            devicefilter.LowPassFilterType = pn.FilterFamily.ToString();
                                            devicefilter.LowPassFilterOrder = (int)pn.Order;
                                            devicefilter.LowPassFilterCutOffFrequency = (decimal)(int)pn.CornerFrequencymHz / 1000;
                                        }
                                    }
                                }

                                devicefilter.Serial = meaDevice.SerialNumber;
                                propDataSource.SetFilterSettings(devicefilter);
                            }

                            if (DeviceHelper.IsMe2100(meaDevice.GetDeviceId()))
                            {
                                CSCUFunctionNet scu = new CSCUFunctionNet(meaDevice);
                                for (uint headstageIndex = 0; headstageIndex < scu.GetMaxNumberOfHeadstages(); headstageIndex++)
                                {
                                    if (scu.IsHeadstageAvailable(headstageIndex))
                                    {
                                        // The settings choose one of four reference inputs in
                                        // fixed-bit mode; any other value closes the switch in
                                        // MEA-switched mode, the state
                                        // ResetMe2100ReferenceElectrode sets during
                                        // initialization.
                                        switch (propDataSource.Me2100Hs32ReferenceElectrodeSwitch)
                                        {
                                            case enMe2100Hs32ReferenceElectrodeSwitch.ReferenceElectrodeInput0:
                                                scu.SetReferenceElectrodeSwitchState(headstageIndex, ReferenceElectrodeSwitchPositionEnumNet.SCU_REFERENCE_ELECTRODE_SWITCH_RE0);
                                                scu.SetReferenceElectrodeMode(headstageIndex, ReferenceElectrodeModeEnumNet.SCU_REFERENCE_ELECTRODE_FIXED_BIT);
                                                break;
                                            case enMe2100Hs32ReferenceElectrodeSwitch.ReferenceElectrodeInput1:
                                                scu.SetReferenceElectrodeSwitchState(headstageIndex, ReferenceElectrodeSwitchPositionEnumNet.SCU_REFERENCE_ELECTRODE_SWITCH_RE1);
                                                scu.SetReferenceElectrodeMode(headstageIndex, ReferenceElectrodeModeEnumNet.SCU_REFERENCE_ELECTRODE_FIXED_BIT);
                                                break;
                                            case enMe2100Hs32ReferenceElectrodeSwitch.ReferenceElectrodeInput2:
                                                scu.SetReferenceElectrodeSwitchState(headstageIndex, ReferenceElectrodeSwitchPositionEnumNet.SCU_REFERENCE_ELECTRODE_SWITCH_RE2);
                                                scu.SetReferenceElectrodeMode(headstageIndex, ReferenceElectrodeModeEnumNet.SCU_REFERENCE_ELECTRODE_FIXED_BIT);
                                                break;
                                            case enMe2100Hs32ReferenceElectrodeSwitch.ReferenceElectrodeInput3:
                                                scu.SetReferenceElectrodeSwitchState(headstageIndex, ReferenceElectrodeSwitchPositionEnumNet.SCU_REFERENCE_ELECTRODE_SWITCH_RE3);
                                                scu.SetReferenceElectrodeMode(headstageIndex, ReferenceElectrodeModeEnumNet.SCU_REFERENCE_ELECTRODE_FIXED_BIT);
                                                break;
                                            default:
                                                scu.SetReferenceElectrodeSwitchState(headstageIndex, ReferenceElectrodeSwitchPositionEnumNet.SCU_REFERENCE_ELECTRODE_SWITCH_CLOSED);
                                                scu.SetReferenceElectrodeMode(headstageIndex, ReferenceElectrodeModeEnumNet.SCU_REFERENCE_ELECTRODE_MEA_SWITCHED);
                                                break;
                                        }
                                    }
                                }
                            }

                            meaDevice.SetSamplerate(propDataSource.SampleRate, 1, 0);
                            // MCCardRange is multiplied by 1000 because the setter takes
                            // microvolts.
                            meaDevice.SetVoltageRangeInMicroVolt(propDataSource.MCCardRange * 1000, 0);


                            // Channel Selection
                            int numElectrodesInGroup = 0;
                            int streamDigitalBits = 0;
                            int streamDigitalChannelInGroup = 0;
                            int streamMiscDataBits = 0;
                            int streamMiscChannelInGroup = 0;
                            meaDevice.GetChannelLayout(
                                                        ref numElectrodesInGroup,
                                                        ref streamDigitalBits,
                                                        ref streamDigitalChannelInGroup,
                                                        ref streamMiscDataBits,
                                                        ref streamMiscChannelInGroup,
                                                        0);
                            // The aux hardware IDs are stored per serial so OnChannelData can
                            // separate them from electrode channels.
                            CalculateAnalogChannelSelectionForDevice(meaDevice, out var selectedHardwareChannelIDs, out var auxChannelIDs);
                            analogInChannelIDs.Add(meaDevice.SerialNumber, auxChannelIDs);

                            // Example: 25000 Hz gives 2500 samples per block; the division
                            // truncates, so 25005 Hz also gives 2500.
                            rawDataSegmentSize = propDataSource.SampleRate / scaleRawDataCallback;      // each scaleRawDataCallback'th a second a channel data event 

                            DataModeEnumNet mode = meaDevice.GetDataMode(0);
                            // The queue's sample size must match the mode SetDataMode chose: int32
                            // samples for the int32 mode, uint16 for mode 0; any other mode sets
                            // no electrode queue.
                            if (mode == DataModeEnumNet.BRANELOR_MULTI_DATA_MODE_4_INT32)
                            {
                                meaDevice.SetSelectedChannelsQueue(selectedHardwareChannelIDs, rawDataSegmentSize * scaleDeviceBuffer, rawDataSegmentSize, SampleSizeNet.BRANELOR_SAMPLE_SIZE_INT32, SampleDstSizeNet.BRANELOR_DST_SAMPLE_SIZE_INT32, streamMiscChannelInGroup);

                            }
                            else if (mode == DataModeEnumNet.BRANELOR_MULTI_DATA_MODE_0)
                            {
                                meaDevice.SetSelectedChannelsQueue(selectedHardwareChannelIDs, rawDataSegmentSize * scaleDeviceBuffer, rawDataSegmentSize, SampleSizeNet.BRANELOR_SAMPLE_SIZE_UINT16, streamMiscChannelInGroup);
                            }
                            if (propDataSource.DigitalChannelEnabled)
                            {
                                int numActiveDigitalChannels = numElectrodesInGroup;
                                int numInfoEveryNSamples = rawDataSegmentSize;
                                // The digital stream gets its own queue selecting a single channel
                                // of uint16 words, with the same block size and buffer depth as
                                // the electrode queue.
                                meaDevice.AddSelectedChannelsQueue(0, numActiveDigitalChannels, new bool[] { true }, rawDataSegmentSize * scaleDeviceBuffer, numInfoEveryNSamples, SampleSizeNet.BRANELOR_SAMPLE_SIZE_UINT16);
                            }
                            // The common threshold is one block, the same count OnChannelData
                            // reads per call.
                            meaDevice.ChannelBlock_SetCommonThreshold(rawDataSegmentSize);

                            // Trigger
                            meaDevice.SetTriggerMaskValue(0, 0, 0);
                        }
                        catch (CUsbExceptionNet)
                        {
                        }
                    }

                    try
                    {
                        // Acquisition starts only after every device has been configured, so the
                        // two halves of an A+B unit start one right after the other.
                        foreach (CMeaDeviceNet device in meaDevices.Values)
                        {
                            device.StartDacq();
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// MEA2100, Lite, ME2100, Mini and 256 devices get the int32 multi-data mode, all others
        /// mode 0 with 16-bit samples. RawDataType follows, so the last device configured decides
        /// it.
        /// </summary>
        private void SetDataMode(CMeaDeviceNet device)
        {
            if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()) ||
                DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()) ||
                DeviceHelper.IsMea2100_256(device.GetDeviceId()))
            {
                device.SetDataMode(DataModeEnumNet.BRANELOR_MULTI_DATA_MODE_4_INT32, 0);
                RawDataType = enRawDataType.MultiDataInt32;
            }
            else
            {
                device.SetDataMode(DataModeEnumNet.BRANELOR_MULTI_DATA_MODE_0, 0);
                RawDataType = enRawDataType.MultiDataInt16;
            }
        }

        /// <summary>
        /// Amp A passes the electrode count in the first parameter, amp B in the second. The count
        /// follows the ADC count: 64 gives 60 and 128 gives 120 on MEA2100 or Lite devices, 264
        /// gives 256 on 256, ME2100 or Mini devices; other ADC counts leave the device unchanged.
        /// All remaining devices are told the total HWChannels.
        /// </summary>
        private void SetNumberOfAnalogChannels(CMeaDeviceNet device)
        {
            // No sideband available
            if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()))
            {
                device.HWInfo().GetNumberOfHWADCChannels(out int numHWCh);
                if (device.SerialNumber.Split('-')[1] == "A")
                {
                    switch (numHWCh)
                    {
                        case 64:
                            device.SetNumberOfAnalogChannels(60, 0, 0, 8, 0);
                            break;
                        case 128:
                            device.SetNumberOfAnalogChannels(120, 0, 0, 8, 0);
                            break;
                    }
                }
                else if (device.SerialNumber.Split('-')[1] == "B")
                {
                    switch (numHWCh)
                    {
                        case 64:
                            device.SetNumberOfAnalogChannels(0, 60, 0, 8, 0);
                            break;
                        case 128:
                            device.SetNumberOfAnalogChannels(0, 120, 0, 8, 0);
                            break;
                    }
                }
            }
            else if (DeviceHelper.IsMea2100_256(device.GetDeviceId()) || DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()))
            {
                device.HWInfo().GetNumberOfHWADCChannels(out int numHWCh);
                if (device.SerialNumber.Split('-')[1] == "A")
                {
                    if (numHWCh == 264)
                    {
                        device.SetNumberOfAnalogChannels(256, 0, 0, 8, 0);
                    }
                }
                else if (device.SerialNumber.Split('-')[1] == "B")
                {
                    if (numHWCh == 264)
                    {
                        device.SetNumberOfAnalogChannels(0, 256, 0, 8, 0);
                    }
                }
            }
            else
            {
                device.SetNumberOfChannels(propDataSource.HWChannels);
            }
        }

        /// <summary>
        /// Fills the 16 sideband bits of the digital stream. For MEA2100 or Lite devices, bits 0 to
        /// 3 carry trigger inputs 0 to 3, bits 4 to 6 three outputs of stimulator 0 on amp A or
        /// stimulator 1 on amp B, bit 7 is unused and bits 8 to 15 unavailable. The 256, ME2100 and
        /// Mini branch uses two stimulator outputs and marks bits 6 and 7 unused; other systems map
        /// all 16 bits to triggers 0 to 15 when digital input is allowed.
        /// </summary>
        private void ConfigureDigitalStream(CMeaDeviceNet device)
        {
            if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()))
            {
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 0, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 0);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 1, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 1);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 2, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 2);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 3, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 3);

                // Amp A and amp B take different stimulator outputs for the same bits; any serial
                // not ending in "-A" is treated as B.
                if (device.SerialNumber.EndsWith("-A"))
                {
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 4, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT2), 0);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 5, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT4), 0);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 6, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT6), 0);
                }
                else
                {
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 4, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT4), 0);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 5, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT6), 0);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 6, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT8), 0);
                }

                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 7, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_SOURCE_UNUSED), 0);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 8, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 0);

                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 9, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 1);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 10, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 2);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 11, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 3);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 12, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 4);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 13, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 5);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 14, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 6);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 15, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 7);
            }
            else if (DeviceHelper.IsMea2100_256(device.GetDeviceId()) || DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()))
            {
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 0, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 0);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 1, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 1);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 2, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 2);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 3, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 3);

                if (device.SerialNumber.EndsWith("-A"))
                {
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 4, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT2), 0);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 5, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT4), 0);

                }
                else
                {
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 4, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT4), 0);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 5, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT6), 0);
                }

                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 6, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_SOURCE_UNUSED), 0);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 7, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_SOURCE_UNUSED), 0);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 8, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 0);

                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 9, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 1);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 10, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 2);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 11, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 3);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 12, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 4);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 13, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 5);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 14, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 6);
                device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 15, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_UNAVAILABLE), 7);
            }
            else
            {
                if (DeviceHelper.IsDigitalChannelAllowed(propDataSource.DataAcquisitionSystem))
                {
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 0, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 0);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 1, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 1);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 2, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 2);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 3, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 3);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 4, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 4);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 5, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 5);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 6, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 6);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 7, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 7);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 8, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 8);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 9, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 9);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 10, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 10);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 11, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 11);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 12, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 12);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 13, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 13);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 14, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 14);
                    device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_SIDEBAND, 15, new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_TRIGGER), 15);
                }
            }
        }

        /// <summary>
        /// Builds one flag per ADC channel of this device from the selected hardware IDs, then
        /// fills the aux slots at the end. MEA2100 or Lite devices take IDs from a 128-wide window
        /// starting at 0, or at Define.MaxAnalogChannelCount for amp B; 256, ME2100 and Mini
        /// devices take IDs below 256; others use IDs directly and drop those past the array. Aux
        /// slots are only set on a single-entry device or on amp A.
        /// </summary>
        private void CalculateAnalogChannelSelectionForDevice(CMeaDeviceNet device, out bool[] allChannels, out int[] auxAnalogChannelIDs)
        {
            device.HWInfo().GetNumberOfHWADCChannels(out int numHWCh);
            if (numHWCh == 64)
            { //for MEA2100 adc channels 0-60 analog without sideband, 61-64 sideband and 65-68 digital
                if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()) || DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()))
                {
                    // A 64-channel MEA2100, Lite, ME2100 or Mini device therefore gets a 68-flag
                    // mask.
                    numHWCh = 68;
                }
            }

            bool[] selectedChannels = new bool[numHWCh];
            selectedChannels = Array.ConvertAll(selectedChannels, x => false);

            if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()))
            {
                int offset = 0;
                if (device.SerialNumber.Split('-')[1] == "B")
                {
                    offset = Define.MaxAnalogChannelCount;
                }
                int deviceOffset = offset + 128; //no sideband channels
                foreach (int id in SelectedElectrodeChannelIDs)
                {
                    // Example for amp B: ID Define.MaxAnalogChannelCount + 10 sets flag 10.
                    if (offset <= id && id < deviceOffset)
                    {
                        selectedChannels[id - offset] = true;
                    }
                }
            }
            else if (DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()) || DeviceHelper.IsMea2100_256(device.GetDeviceId()))
            {
                int offset = 0;
                int deviceOffset = 256; //no sideband channels
                foreach (int id in SelectedElectrodeChannelIDs)
                {
                    if (offset <= id && id < deviceOffset)
                    {
                        selectedChannels[id - offset] = true;
                    }
                }
            }
            else
            {
                foreach (int id in SelectedElectrodeChannelIDs)
                {
                    if (selectedChannels.Length > id)
                    {
                        selectedChannels[id] = true;
                    }
                }
            }

            List<int> auxChannelIDs = new List<int>();
            if (CurrentDevice.UsbListEntries.Count == 1 || device.SerialNumber.EndsWith("-A"))
            {
                foreach (var auxAnalog in propDataSource.AuxAnalogChannelsEnabled.Values)
                {
                    // Aux inputs take the last slots: with 68 flags and 4 aux entries, entry
                    // indexes 0 to 3 land on 64 to 67. A flag is set only when the input is both
                    // available and switched on, but its ID is recorded either way so the channel
                    // is still recognised as aux.
                    int hardwareChannelID = selectedChannels.Length - propDataSource.AuxAnalogChannelsEnabled.Count + auxAnalog.index;
                    selectedChannels[hardwareChannelID] = auxAnalog.availability && auxAnalog.state;
                    auxChannelIDs.Add(hardwareChannelID);
                }
            }

            allChannels = selectedChannels;
            auxAnalogChannelIDs = auxChannelIDs.ToArray();
        }

        /// <summary>
        /// Marks a recording boundary to be applied after the current phase; ignored while a stop
        /// is pending.
        /// </summary>
        public void SyncNextRecording()
        {
            lock (transitionSyncLock)
            {
                if (!syncStop)
                {
                    syncNextRecording = true;
                }
            }
        }

        /// <summary>
        /// Requests a stop at the next phase boundary and cancels a pending recording boundary;
        /// OnError calls it too.
        /// </summary>
        public void SyncStop()
        {
            lock (transitionSyncLock)
            {
                syncStop = true;
                syncNextRecording = false;
            }
        }

        /// <summary>
        /// Sets the periphery bit last assigned to this stimulator back to unused, using the enum
        /// of the device family, and opens the devices only for this call if they were closed. The
        /// mapping becomes -1 afterwards, even when no bit had been assigned; device errors are
        /// ignored.
        /// </summary>
        public void ClearMEA2100DigOutBit(int stimulatorID)
        {
            if (mea2100StimulatorIDtoSyncOutChID.ContainsKey(stimulatorID) && mea2100StimulatorIDtoSyncOutChID[stimulatorID] >= 0)
            {
                bool wasNotConnected = false;
                if (!connected)
                {
                    if (Connect())
                    {
                        wasNotConnected = true;
                    }
                }

                if (connected)
                {
                    try
                    {
                        // Only the first device object is addressed.
                        var device = meaDevices[meaDevices.Keys.First()];
                        if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()))
                        {
                            device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_PERIF, mea2100StimulatorIDtoSyncOutChID[stimulatorID], new DigitalSource<DigitalSourceEnumNet>(DigitalSourceEnumNet.BRANELOR_DIGITAL_SOURCE_UNUSED), 0);
                        }
                        else if (DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()))
                        {
                            device.SetDigitalSource<SCUDigitalSourceEnumNet>(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_PERIF, mea2100StimulatorIDtoSyncOutChID[stimulatorID], new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.SCU_DIGITAL_SOURCE_UNUSED), 0);
                        }
                        else if (DeviceHelper.IsMea2100_256(device.GetDeviceId()))
                        {
                            device.SetDigitalSource<MEA2100_256DigitalSourceEnumNet>(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_PERIF, mea2100StimulatorIDtoSyncOutChID[stimulatorID], new DigitalSource<MEA2100_256DigitalSourceEnumNet>(MEA2100_256DigitalSourceEnumNet.MEA2100256_DIGITAL_SOURCE_UNUSED), 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                if (wasNotConnected)
                {
                    Disconnect();
                }
            }
            mea2100StimulatorIDtoSyncOutChID[stimulatorID] = -1;
        }

        /// <summary>
        /// Routes one stimulator output to a digital output bit. It does nothing unless
        /// DeviceHelper.IsStg2100 holds for the current device and its connectors, the bit is 0 to
        /// 15 and the stimulator 1 to 3. The source depends on the amp suffix, the stimulator and,
        /// for ME2100 or Mini devices, the first homogeneous headstage; stimulator 3 only has a
        /// source for MEA2100 or Lite devices. Devices are opened and closed around the call if
        /// they were closed.
        /// </summary>
        public void SetMEA2100DigitalOutputBit(int digOutBit, int stimulatorID, int sideBandBit)
        {
            if (!DeviceHelper.IsStg2100(CurrentDevice.DeviceID, GetMea2100ConnectorsAsList()))
            {
                return;
            }
            if (digOutBit < 0 || digOutBit > 15)
            {
                return;
            }
            if (stimulatorID < 1 || stimulatorID > 3)
            {
                return;
            }

            bool wasNotConnected = false;
            if (!connected)
            {
                if (Connect())
                {
                    wasNotConnected = true;
                }
            }
            if (connected)
            {
                try
                {
                    var device = meaDevices.Values.First();
                    // The bit is recorded before it is written, so ClearMEA2100DigOutBit can undo
                    // it even if the write throws.
                    mea2100StimulatorIDtoSyncOutChID[stimulatorID] = digOutBit;

                    DigitalSourceEnumNet meaSet = DigitalSourceEnumNet.BRANELOR_DIGITAL_SOURCE_UNUSED;
                    MEA2100_256DigitalSourceEnumNet meaSet256 = MEA2100_256DigitalSourceEnumNet.MEA2100256_DIGITAL_SOURCE_UNUSED;
                    SCUDigitalSourceEnumNet scuSet = SCUDigitalSourceEnumNet.SCU_DIGITAL_SOURCE_UNUSED;

                    List<int> scuHeadstages = new List<int>();
                    if (DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()))
                    {
                        scuHeadstages = DeviceHelper.GetHomogeneousScuConnectedHeadstageIndexes(new CSCUFunctionNet(device), device.GetDeviceId());
                    }

                    if (device.SerialNumber.EndsWith("-A"))
                    {
                        switch (stimulatorID)
                        {
                            case 1:
                                meaSet = DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT2;
                                meaSet256 = MEA2100_256DigitalSourceEnumNet.MEA2100256_DIGITAL_STIMULUS_STIMULATOR0_OUT2;
                                // Headstage index 0 to 3 picks the SCU enum; any other index
                                // leaves the SCU source unused.
                                if (scuHeadstages.Count > 0)
                                {
                                    switch (scuHeadstages[0])
                                    {
                                        case 0:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS0_DIGITAL_STIMULUS_STIMULATOR0_OUT2;
                                            break;
                                        case 1:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS1_DIGITAL_STIMULUS_STIMULATOR0_OUT2;
                                            break;
                                        case 2:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS2_DIGITAL_STIMULUS_STIMULATOR0_OUT2;
                                            break;
                                        case 3:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS3_DIGITAL_STIMULUS_STIMULATOR0_OUT2;
                                            break;
                                    }
                                }
                                break;
                            case 2:
                                meaSet = DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT4;
                                meaSet256 = MEA2100_256DigitalSourceEnumNet.MEA2100256_DIGITAL_STIMULUS_STIMULATOR0_OUT4;
                                if (scuHeadstages.Count > 0)
                                {
                                    switch (scuHeadstages[0])
                                    {
                                        case 0:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS0_DIGITAL_STIMULUS_STIMULATOR0_OUT4;
                                            break;
                                        case 1:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS1_DIGITAL_STIMULUS_STIMULATOR0_OUT4;
                                            break;
                                        case 2:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS2_DIGITAL_STIMULUS_STIMULATOR0_OUT4;
                                            break;
                                        case 3:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS3_DIGITAL_STIMULUS_STIMULATOR0_OUT4;
                                            break;
                                    }
                                }
                                break;
                            case 3:
                                meaSet = DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR0_OUT6;
                                break;
                        }
                    }
                    else if (device.SerialNumber.EndsWith("-B"))
                    {
                        switch (stimulatorID)
                        {
                            case 1:
                                meaSet = DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT4;
                                meaSet256 = MEA2100_256DigitalSourceEnumNet.MEA2100256_DIGITAL_STIMULUS_STIMULATOR1_OUT4;
                                if (scuHeadstages.Count > 0)
                                {
                                    switch (scuHeadstages[0])
                                    {
                                        case 0:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS0_DIGITAL_STIMULUS_STIMULATOR1_OUT4;
                                            break;
                                        case 1:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS1_DIGITAL_STIMULUS_STIMULATOR1_OUT4;
                                            break;
                                        case 2:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS2_DIGITAL_STIMULUS_STIMULATOR1_OUT4;
                                            break;
                                        case 3:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS3_DIGITAL_STIMULUS_STIMULATOR1_OUT4;
                                            break;
                                    }
                                }
                                break;
                            case 2:
                                meaSet = DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT6;
                                meaSet256 = MEA2100_256DigitalSourceEnumNet.MEA2100256_DIGITAL_STIMULUS_STIMULATOR1_OUT6;
                                if (scuHeadstages.Count > 0)
                                {
                                    switch (scuHeadstages[0])
                                    {
                                        case 0:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS0_DIGITAL_STIMULUS_STIMULATOR1_OUT6;
                                            break;
                                        case 1:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS1_DIGITAL_STIMULUS_STIMULATOR1_OUT6;
                                            break;
                                        case 2:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS2_DIGITAL_STIMULUS_STIMULATOR1_OUT6;
                                            break;
                                        case 3:
                                            scuSet = SCUDigitalSourceEnumNet.SCU_HS3_DIGITAL_STIMULUS_STIMULATOR1_OUT6;
                                            break;
                                    }
                                }
                                break;
                            case 3:
                                meaSet = DigitalSourceEnumNet.BRANELOR_DIGITAL_STIMULUS_STIMULATOR1_OUT8;
                                break;
                        }
                    }

                    if (DeviceHelper.IsMea2100OrMea2100Lite(device.GetDeviceId()))
                    {
                        device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_PERIF, digOutBit, meaSet, sideBandBit);
                    }
                    else if (DeviceHelper.IsMe2100OrMea2100Mini(device.GetDeviceId()))
                    {
                        device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_PERIF, digOutBit, scuSet, sideBandBit);
                    }
                    else if (DeviceHelper.IsMea2100_256(device.GetDeviceId()))
                    {
                        device.SetDigitalSource(DigitalTargetEnumNet.BRANELOR_USB_DACQ_DIGITAL_PERIF, digOutBit, meaSet256, sideBandBit);
                    }
                }
                catch (Exception)
                {
                }
            }
            if (wasNotConnected)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Returns the headstage layout only when every USB entry passes IsStg2100, otherwise an
        /// empty dictionary. The outer dictionary is new, but the per-serial inner dictionaries are
        /// the stored ones.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<int, enMEAConnector>> GetMea2100Connectors()
        {
            foreach (var entry in CurrentDevice.UsbListEntries.Values)
            {
                if (!DeviceHelper.IsStg2100(entry))
                {
                    return new SortedDictionary<string, SortedDictionary<int, enMEAConnector>>();
                }
            }
            return new SortedDictionary<string, SortedDictionary<int, enMEAConnector>>(mea2100HeadStages);
        }

        /// <summary>
        /// Flattens the layout in serial order, then slot order, so A's slots come before B's.
        /// </summary>
        public List<enMEAConnector> GetMea2100ConnectorsAsList()
        {
            List<enMEAConnector> connectors = new List<enMEAConnector>();

            foreach (var dicStage in GetMea2100Connectors().Values)
            {
                foreach (var stage in dicStage.Values)
                {
                    connectors.Add(stage);
                }
            }
            return connectors;
        }
        #endregion

        #region USB wrapper
        /// <summary>
        /// Reports true at once while connected. Otherwise it opens and closes the device objects
        /// as a probe, or runs a full Initialize when there are none, which covers replay as well.
        /// </summary>
        public bool IsHardwareAvailable()
        {
            bool result = connected;
            if (!connected)
            {
                if (meaDevices.Count > 0)
                {
                    result = Connect();
                    Disconnect();
                }
                else
                {
                    return Initialize();
                }
            }
            return result;
        }

        /// <summary>
        /// Opens each device object with its USB entry and stops any acquisition still running. A
        /// non-zero result closes all opened objects, clears meaDevices and ends; a USB exception
        /// marks the attempt failed but goes on with the next device. The returned value is the
        /// outcome of the last device tried.
        /// </summary>
        private bool Connect()
        {
            connected = false;
            if (meaDevices.Count > 0)
            {
                foreach (var device in meaDevices)
                {
                    try
                    {
                        if (device.Value.Connect(currentDevice.UsbListEntries[device.Key]) == 0)
                        {
                            connected = true;

                            device.Value.StopDacq();
                        }
                        else
                        {
                            foreach (var key in meaDevices.Values)
                            {
                                if (key.IsConnected())
                                {
                                    key.Disconnect();
                                }
                            }
                            // With meaDevices empty, every later Connect returns false until
                            // initialization creates the device objects again.
                            meaDevices.Clear();
                            connected = false;
                            break;
                        }
                    }
                    catch (CUsbExceptionNet)
                    {
                        connected = false;
                    }
                }
            }
            return connected;
        }

        /// <summary>
        /// Closes every device object, ignoring USB exceptions, and always ends with connected
        /// false.
        /// </summary>
        private void Disconnect()
        {
            foreach (var device in meaDevices.Values)
            {
                try
                {
                    device.Disconnect();
                }
                catch (CUsbExceptionNet)
                {
                }
            }
            connected = false;
        }

        /// <summary>
        /// Stops any replay, then replays the recording at the given position in ascending ID
        /// order, clamped to the last; a negative position only stops. Example: IDs 3, 7 and 9 with
        /// position 5 clamp to position 2 and replay recording 9. Only the first analog stream of
        /// the first recording header is requested, with all its channels.
        /// </summary>
        private void SetSimulator(int recordingID)
        {
            simulator.Stop();
            if (recordingID >= 0)
            {
                int recording = recordingID;
                if (recordingID > simulator.Recordings - 1)
                {
                    recording = simulator.Recordings - 1;
                }
                // the index of the recording to replay names it by its ID in the file
                recording = simulator.RecordingHeader.Keys.OrderBy(key => key).ElementAt(recording);
                List<(Guid, List<int>)> streams = new List<(Guid, List<int>)>();
                Guid id = simulator.RecordingHeader.Values.First().AnalogStreams.Keys.First();
                List<int> channels = simulator.RecordingHeader.Values.First().AnalogStreams[id].Entities.GetIDs();
                streams.Add((id, channels));
                simulator.Replay(recording, streams);
            }
        }
        #endregion
        #region Read/write map file
        /// <summary>
        /// Reads Channel elements with ID, MEAID and MEAChID children into hardware ID to (MEA ID,
        /// MEA channel). A missing child leaves -1, an empty child element is skipped, and a
        /// repeated ID makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, Tuple<int, int>> ReadMultiWellChannelMap(string fileName)
        {
            Dictionary<int, Tuple<int, int>> multiWellMapping = new Dictionary<int, Tuple<int, int>>();

            XmlReader xmlChannelMap = XmlReader.Create(fileName);
            while (xmlChannelMap.Read())
            {
                if (xmlChannelMap.NodeType == XmlNodeType.Element && xmlChannelMap.Name == "Channel")
                {
                    int id = -1;
                    int meaID = -1;
                    int meaChID = -1;
                    while (xmlChannelMap.Read())
                    {
                        if (xmlChannelMap.NodeType == XmlNodeType.EndElement && xmlChannelMap.Name == "Channel")
                        {
                            break;
                        }

                        if (xmlChannelMap.NodeType == XmlNodeType.Element && !xmlChannelMap.IsEmptyElement)
                        {
                            if ("ID" == xmlChannelMap.Name)
                            {
                                id = xmlChannelMap.ReadElementContentAsInt();
                            }
                            if ("MEAID" == xmlChannelMap.Name)
                            {
                                meaID = xmlChannelMap.ReadElementContentAsInt();
                            }
                            if ("MEAChID" == xmlChannelMap.Name)
                            {
                                meaChID = xmlChannelMap.ReadElementContentAsInt();
                            }
                        }
                    }
                    Tuple<int, int> to = new Tuple<int, int>(meaID, meaChID);
                    multiWellMapping.Add(id, to);

                }
            }
            return multiWellMapping;
        }

        /// <summary>
        /// Repeats the file's 64-channel pattern according to the routing. Grid routings use the
        /// file as it is. Triplicate routings repeat it every 64 hardware channels and raise MEA
        /// IDs by 2 per block, so entry 5 to (1, 3) also yields 69 to (3, 3). The file is read
        /// again for every copy.
        /// </summary>
        private Dictionary<int, Tuple<int, int>> LoadMultiWellChannelMap(string filename)
        {
            Dictionary<int, Tuple<int, int>> deviceMeaMap = new Dictionary<int, Tuple<int, int>>();
            if (ChannelRouting == enChannelRouting.Row || ChannelRouting == enChannelRouting.Column || ChannelRouting == enChannelRouting.Matrix8x8 || ChannelRouting == enChannelRouting.Quarter3x3 || ChannelRouting == enChannelRouting.Quarter2x7Type2 || ChannelRouting == enChannelRouting.Quarter4x5Type2)
            {
                deviceMeaMap = ReadMultiWellChannelMap(filename);
            }
            else if (ChannelRouting == enChannelRouting.TriplicateHalf || ChannelRouting == enChannelRouting.TriplicateAlternative || ChannelRouting == enChannelRouting.TriplicateSplit)
            {
                int linecounter = 0;
                for (int i = 0; i < propDataSource.HWChannels; i = i + 64)
                {
                    foreach (var pair in ReadMultiWellChannelMap(filename))
                    {
                        int id = pair.Key + i;
                        int meaID = pair.Value.Item1 + 2 * linecounter;
                        int meaChID = pair.Value.Item2;
                        Tuple<int, int> to = new Tuple<int, int>(meaID, meaChID);
                        deviceMeaMap.Add(id, to);
                    }
                    linecounter = linecounter + 1;
                }
            }
            else if (ChannelRouting == enChannelRouting.MEA2100_60_2_L_256_2_R)
            {
                // For MEA2100 or Lite devices, each connector consumes a block of IDs: a 256
                // connector is skipped without entries, a 60 connector gets the pattern once, a
                // 120 connector twice, 60 IDs apart, followed by 8 spare IDs. Each pattern copy
                // raises MEA IDs by 6, and amp B starts one Define.MaxAnalogChannelCount block
                // later.
                int ampcounter = 0;

                var devIsMea2100 = propDataSource.IsMea2100OrMea2100Lite();
                if (devIsMea2100)
                {
                    int deviceOffset = 0;
                    if (propDataSource.SerialNumber.Split('-')[1] == "B")
                    { 
                        deviceOffset = Define.MaxAnalogChannelCount;
                    }

                    foreach (enMEAConnector conType in CurrentDevice.MEAConnectors)
                    {
                        var meamap = ReadMultiWellChannelMap(filename);
                        if (conType == enMEAConnector.MCSPCI_MEA256)
                        {
                            deviceOffset = deviceOffset + Define.MaxAnalogChannelCount;
                        }
                        else if (conType == enMEAConnector.MCSPCI_MEA60)
                        {
                            foreach (var pair in meamap)
                            {
                                int id = pair.Key + deviceOffset;
                                int meaID = pair.Value.Item1 + 6 * ampcounter;
                                int meaChID = pair.Value.Item2;
                                Tuple<int, int> to = new Tuple<int, int>(meaID, meaChID);
                                deviceMeaMap.Add(id, to);
                            }
                            deviceOffset = deviceOffset + Define.MaxAnalogChannelCount;
                            ampcounter = ampcounter + 1;
                        }
                        else if (conType == enMEAConnector.MEA2100_120)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                foreach (var pair in meamap)
                                {
                                    int id = pair.Key + deviceOffset;
                                    int meaID = pair.Value.Item1 + 6 * ampcounter;
                                    int meaChID = pair.Value.Item2;
                                    Tuple<int, int> to = new Tuple<int, int>(meaID, meaChID);
                                    deviceMeaMap.Add(id, to);
                                }
                                deviceOffset = deviceOffset + 60;
                                ampcounter = ampcounter + 1;
                            }
                            deviceOffset = deviceOffset + 8;
                        }
                    }
                }
                else if (propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.MEAMEA1K1020SensorBoard)
                {
                    // Connector i of the 512 type gets the pattern shifted by 64 * i IDs and 6 * i
                    // MEA IDs; other connector types are skipped.
                    for (int i =0; i< CurrentDevice.MEAConnectors.Count; i++)
                    {
                        var conType = CurrentDevice.MEAConnectors[i];
                        if (propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.MEAMEA1K1020SensorBoard && conType == enMEAConnector.BRANELOR256_512)
                        {
                            var meamap = ReadMultiWellChannelMap(filename);
                            foreach (var pair in meamap)
                            {
                                int id = pair.Key + i * 64;
                                int meaID = pair.Value.Item1 + i * 6;
                                int meaChID = pair.Value.Item2;
                                Tuple<int, int> to = new Tuple<int, int>(meaID, meaChID);
                                deviceMeaMap.Add(id, to);
                            }
                        }
                    }
                }
                else
                {
                    // The pattern repeats every 64 channels with MEA IDs raised by 6 per block:
                    // file entry 10 to (1, 10) also yields 74 to (7, 10).
                    for (int i = 0; i < propDataSource.HWChannels; i = i + 64)
                    {
                        foreach (var pair in ReadMultiWellChannelMap(filename))
                        {
                            int id = pair.Key + i;
                            int meaID = pair.Value.Item1 + 6 * (i / 64);
                            int meaChID = pair.Value.Item2;
                            Tuple<int, int> to = new Tuple<int, int>(meaID, meaChID);
                            deviceMeaMap.Add(id, to);
                        }
                    }
                }
            }
            return deviceMeaMap;
        }

        /* Routing with merged devices (1020U has two HW ADC volumes)*/
        private Dictionary<int, Tuple<int, int>> LoadMergedChannelMap()
        {
            // Splits the hardware channels between MEA 1 and MEA 2 at firstMEAChID: with M64,
            // channels 0 to 127 go to MEA 1 and 128 to 255 to MEA 2 as 0 to 127; with M128
            // everything below 256 stays on MEA 1. Channels at 256 or above get no entry, and
            // other systems get an empty map.
            Dictionary<int, Tuple<int, int>> deviceMeaMap = new Dictionary<int, Tuple<int, int>>();
            if (propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.BRANELOR_USB_DEVICE || propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.BRANELOR_USB3_DEVICE)
            {
                for (int i = 0; i < propDataSource.HWChannels; i++)
                {
                    int firstMEAChID = propDataSource.HWChannels;
                    switch (ChannelRouting)
                    {
                        case enChannelRouting.ChannelMergedM64:
                            firstMEAChID = 128;
                            break;
                        case enChannelRouting.ChannelMergedM128:
                            firstMEAChID = 256;
                            break;
                    }
                    if (i < firstMEAChID)
                    {
                        deviceMeaMap.Add(i, new Tuple<int, int>(1, i));
                    }
                    else if (i >= firstMEAChID && i < 256)
                    {
                        deviceMeaMap.Add(i, new Tuple<int, int>(2, i - firstMEAChID));
                    }
                }
            }
            return deviceMeaMap;
        }

        /* Standard ChannelRouting / Mapping */
        private Dictionary<int, Tuple<int, int>> LoadStandardChannelMap()
        {
            // Standard routing by device kind: MEA2100 or Lite devices per connector, the two
            // sensor board systems as one MEA, ME2100 or Mini devices per headstage slot, and all
            // others in blocks of 64 channels per MEA.
            Dictionary<int, Tuple<int, int>> deviceMeaMap = new Dictionary<int, Tuple<int, int>>();
            if (propDataSource.IsMea2100OrMea2100Lite())
            {
                int meaCounter = 1;
                int deviceOffset = 0;
                if (propDataSource.SerialNumber.Split('-')[1] == "B")
                {
                    deviceOffset = Define.MaxAnalogChannelCount;
                }
                foreach (enMEAConnector conType in CurrentDevice.MEAConnectors)
                {
                    if (conType == enMEAConnector.MCSPCI_MEA256)
                    {
                        // A 256 connector puts 128 IDs onto one MEA.
                        for (int i = deviceOffset; i < deviceOffset + 128; i++)
                        {
                            deviceMeaMap.Add(i, new Tuple<int, int>(meaCounter, i - deviceOffset));
                        }
                        meaCounter = meaCounter + 1;
                        deviceOffset = deviceOffset + Define.MaxAnalogChannelCount;
                    }
                    else if (conType == enMEAConnector.MEA2100_120)
                    {
                        // A 120 connector holds two MEAs: block IDs 0 to 59 and 120 to 123 go to
                        // the first as channels 0 to 63, IDs 60 to 119 and 124 to 127 to the
                        // second. Example: block ID 122 maps to (n, 62), block ID 125 to (n + 1,
                        // 61).
                        for (int i = deviceOffset; i < deviceOffset + 128; i++)
                        {
                            if (i < deviceOffset + 60)
                            {
                                deviceMeaMap.Add(i, new Tuple<int, int>(meaCounter, i - deviceOffset));
                            }
                            else if (i >= deviceOffset + 60 && i < deviceOffset + 120)
                            {
                                deviceMeaMap.Add(i, new Tuple<int, int>(meaCounter + 1, i - deviceOffset - 60));
                            }
                            else if (i >= deviceOffset + 120 && i < deviceOffset + 124)
                            {
                                deviceMeaMap.Add(i, new Tuple<int, int>(meaCounter, i - deviceOffset - 60));
                            }
                            else if (i >= deviceOffset + 124)
                            {
                                deviceMeaMap.Add(i, new Tuple<int, int>(meaCounter + 1, i - deviceOffset - 64));
                            }
                        }
                        meaCounter = meaCounter + 2;
                        deviceOffset = deviceOffset + Define.MaxAnalogChannelCount;
                    }
                    else if (conType == enMEAConnector.MCSPCI_MEA60)
                    {
                        for (int i = deviceOffset; i < deviceOffset + 64; i++)
                        {
                            deviceMeaMap.Add(i, new Tuple<int, int>(meaCounter, i - deviceOffset));
                        }
                        meaCounter = meaCounter + 1;
                        deviceOffset = deviceOffset + Define.MaxAnalogChannelCount;
                    }
                }
            }
            else if (propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.BRANELOR_USB1020SensorBoard || propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.BRANELOR_USB3_SensorBoard)
            {
                for (int i = 0; i < propDataSource.HWChannels; i++)
                {
                    deviceMeaMap.Add(i, new Tuple<int, int>(1, i));
                }
            }
            else if (propDataSource.IsMe2100OrMea2100Mini())
            {
                // Slot i starts at hardware ID 64 * i; 32 channels are mapped for the two listed
                // connector types on the 256 adapter system, 64 for the 512 type on the 1K sensor
                // board, and other connectors get no entries.
                for (int i = 0; i < CurrentDevice.MEAConnectors.Count; i++)
                {
                    var conType = CurrentDevice.MEAConnectors[i];
                    int offset = 0;
                    const int standardMeaChannelID = 64;
                    if (propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.MEAMEA2100256USBInterfaceAdapter)
                    {
                        if (conType == enMEAConnector.MEA2100_32 || conType == enMEAConnector.MCSPCI_MEA6)
                        {
                            offset = 32;
                        }
                    }
                    else if (propDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.MEAMEA1K1020SensorBoard && conType == enMEAConnector.BRANELOR256_512)
                    {
                        offset = 64;
                    }

                    int meaID = i + 1;
                    for (int j = 0; j < offset; j++)
                    {
                        int hardwareChID = i * standardMeaChannelID + j;
                        deviceMeaMap.Add(hardwareChID, new Tuple<int, int>(meaID, j));
                    }
                }
            }
            else
            {
                // Blocks of 64: channel 130 maps to MEA 3, channel 2.
                for (int i = 0; i < propDataSource.HWChannels; i++)
                {
                    int meaID = i / 64;
                    int chMultiwell = meaID + 1;
                    int chMEADevice = i - meaID * 64;
                    deviceMeaMap.Add(i, new Tuple<int, int>(chMultiwell, chMEADevice));
                }
            }
            return deviceMeaMap;
        }

        /* Device MEA map calculation */
        public void SetDeviceMeaMap(enChannelRouting routing)
        {
            // Builds the map for the given routing and writes it into the settings; a routing not
            // listed here leaves the stored map unchanged.
            if (routing == enChannelRouting.Standard)
            {
                SetDeviceMeaMap(LoadStandardChannelMap());
            }
            else if (routing == enChannelRouting.Row || routing == enChannelRouting.Column || routing == enChannelRouting.Matrix8x8 || routing == enChannelRouting.Quarter3x3 || routing == enChannelRouting.Quarter2x7Type2 || routing == enChannelRouting.Quarter4x5Type2 || routing == enChannelRouting.TriplicateHalf || routing == enChannelRouting.TriplicateAlternative || routing == enChannelRouting.TriplicateSplit || routing == enChannelRouting.MEA2100_60_2_L_256_2_R)
            {
                // Example: the Row routing loads ChannelRoutingPath + "Row.xml".
                string fileName = propDataSource.ChannelRoutingPath + propDataSource.ChannelRouting + routingFileExtension;
                SetDeviceMeaMap(LoadMultiWellChannelMap(fileName));
            }
            else if (routing == enChannelRouting.ChannelMergedM64 || routing == enChannelRouting.ChannelMergedM128)
            {
                SetDeviceMeaMap(LoadMergedChannelMap());
            }
        }

        /// <summary>
        /// Replaces the whole stored map; channels absent from the new map have no MEA afterwards.
        /// </summary>
        private void SetDeviceMeaMap(Dictionary<int, Tuple<int, int>> deviceMeaMap)
        {
            propDataSource.ClearDeviceMeaMap();
            foreach (var pair in deviceMeaMap)
            {
                propDataSource.SetDeviceMeaChannel(pair.Key, pair.Value.Item1, pair.Value.Item2);
            }
        }
        #endregion

        /// <summary>
        /// For connected ME2100 devices, sets the reference switch of each homogeneous headstage
        /// with one of the two listed 256-channel IDs to closed, MEA-switched mode; other
        /// headstages are left alone, and Start may change the state later from the settings.
        /// </summary>
        private void ResetMe2100ReferenceElectrode(CMeaDeviceNet connectedDevice)
        {
            if (connectedDevice != null && connectedDevice.IsConnected())
            {
                if (DeviceHelper.IsMe2100(connectedDevice.GetDeviceId()))
                {
                    CSCUFunctionNet scu = new CSCUFunctionNet(connectedDevice);
                    var homogHeadstages = DeviceHelper.GetHomogeneousScuConnectedHeadstageIndexes(scu, connectedDevice.GetDeviceId());
                    foreach (int headstage in homogHeadstages)
                    {
                        var hsID = scu.GetHeadstageID((uint)headstage);
                        if (hsID == SCU_HeadstageIdEnumNet.SCU_PRODUCT_ID_MEAHS32_BGA_256CHANNEL || hsID == SCU_HeadstageIdEnumNet.SCU_PRODUCT_ID_MEAHS32_BGA_256CHANNELALT)
                        {
                            scu.SetReferenceElectrodeSwitchState((uint)headstage, ReferenceElectrodeSwitchPositionEnumNet.SCU_REFERENCE_ELECTRODE_SWITCH_CLOSED);
                            scu.SetReferenceElectrodeMode((uint)headstage, ReferenceElectrodeModeEnumNet.SCU_REFERENCE_ELECTRODE_MEA_SWITCHED);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns slot index to connector type. MEA2100, Lite and 256 devices report one slot from
        /// their adapter, Unused when it is unknown; ME2100 or Mini devices take the helper's
        /// headstage layout; MC_MEA60_USB gets one 64-channel connector per 64 ADC channels, so 128
        /// gives slots 0 and 1; the listed USB systems copy the first connector type of the
        /// matching possible device MaxParallelMEAConnectors times. Without an open device only
        /// MC_MEA60_USB is handled, otherwise the result is empty.
        /// </summary>
        private static Dictionary<int, enMEAConnector> GetMeaConnectorConfiguration(DeviceIdNet deviceID, CMeaDeviceNet connectedDevice, List<Device> possibleDeviceConfigurations)
        {
            Dictionary<int, enMEAConnector> tmpMeaConnectorConfiguration = new Dictionary<int, enMEAConnector>();
            var system = DeviceHelper.TranslateDataAcquisitionSystem(deviceID.IdProduct, deviceID.IdVendor);
            if ((connectedDevice != null && connectedDevice.IsConnected()) ||
                system == enDataAcquisitionSystem.MC_MEA60_USB)
            {
                if (DeviceHelper.IsMea2100OrMea2100Lite(deviceID))
                {
                    AdapterTypeEnumNet tmpAdapter = connectedDevice.GetAdapterType();
                    switch (tmpAdapter)
                    {
                        case AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_256CHANNEL:
                            tmpMeaConnectorConfiguration.Add(0, enMEAConnector.MCSPCI_MEA256);
                            break;
                        case AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_120CHANNEL:
                            tmpMeaConnectorConfiguration.Add(0, enMEAConnector.MEA2100_120);
                            break;
                        case AdapterTypeEnumNet.PRODUCT_ID_MEABRIDGE_60CHANNEL:
                            tmpMeaConnectorConfiguration.Add(0, enMEAConnector.MCSPCI_MEA60);
                            break;
                        default:
                            tmpMeaConnectorConfiguration.Add(0, enMEAConnector.Unused);
                            break;
                    }
                }
                else if (DeviceHelper.IsMea2100_256(deviceID))
                {
                    switch (connectedDevice.GetAdapterType())
                    {
                        case AdapterTypeEnumNet.PRODUCT_ID_MEA2100256MEABRIDGE_256CHANNEL_A:
                            tmpMeaConnectorConfiguration.Add(0, enMEAConnector.MEA2100_256_A);
                            break;
                        case AdapterTypeEnumNet.PRODUCT_ID_MEA2100256MEABRIDGE_256CHANNEL_B:
                            tmpMeaConnectorConfiguration.Add(0, enMEAConnector.MEA2100_256_B);
                            break;
                        default:
                            tmpMeaConnectorConfiguration.Add(0, enMEAConnector.Unused);
                            break;
                    }
                }
                else if (DeviceHelper.IsMe2100OrMea2100Mini(deviceID))
                {
                    tmpMeaConnectorConfiguration = DeviceHelper.GetHomogeneousScuHeadstageConfiguration(new CSCUFunctionNet(connectedDevice), deviceID);
                }
                else if (system != enDataAcquisitionSystem.Unknown)
                {
                    switch (system)
                    {
                        case enDataAcquisitionSystem.MC_MEA60_USB:
                            connectedDevice.HWInfo().GetNumberOfHWADCChannels(out int numHWCh);
                            for (int i = 0; i < numHWCh / 64; i++)
                            {
                                tmpMeaConnectorConfiguration.Add(i, enMEAConnector.MCSPCI_MEA64);
                            }
                            break;
                        case enDataAcquisitionSystem.MC_USB_DEVICE:
                        case enDataAcquisitionSystem.BRANELOR_USB3_DEVICE:
                        case enDataAcquisitionSystem.BRANELOR_USB_DEVICE:
                        case enDataAcquisitionSystem.MC_USB1020_SENSORBOARD:
                        case enDataAcquisitionSystem.MEAMEA1K1020SensorBoardHS32:
                        case enDataAcquisitionSystem.BRANELOR_USB1020SensorBoard:
                        {
                            foreach (var pcd in possibleDeviceConfigurations)
                            {
                                // The first possible device with the same product ID decides;
                                // later matches are not looked at.
                                if ((int) connectedDevice.GetDeviceId().IdProduct == pcd.ProductID)
                                {
                                    for (int i = 0; i < pcd.MaxParallelMEAConnectors; i++)
                                    {
                                        tmpMeaConnectorConfiguration.Add(i, pcd.MEAConnectors[0].MEAConnectorType);
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return tmpMeaConnectorConfiguration;
        }
    }
}

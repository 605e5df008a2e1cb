/*
 * Drives one or two USB stimulator devices (STG objects) that serve three stimuli, numbered 1 to
 * 3. SetDevice or SetDevices picks entries from the USB list and calls Connect, which opens each
 * device, stops and clears it, and copies its ranges and memory size into Settings. SetHeadStage
 * or SetHeadStages records each device's adapter type, builds the trigger maps and pushes trigger
 * setup. SetStimulus turns DataPoint lists into value and duration arrays plus a sideband, checks
 * them against memory and raises preview events. DownloadStimulus then sends that data, Start and
 * Stop send channel masks, and the poll callback turns device status into stimulus states. The
 * per-stimulus dictionaries, headStages keyed by serial number and the A/B electrode bookkeeping
 * are shared by all of these paths, so the call order matters.
 */
using Branelor.CardioFileIO;
using Branelor.InstrumentBase;
using Branelor.StimulationTool;
using Branelor.Usb;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cardio2D
{
    /// <summary>
    /// Tracks per-device head stage, trigger and electrode state next to the device objects, so
    /// later calls only send differences. The poll callback reads the connection flags without a
    /// lock, and it runs independently of the public calls. Most device calls are wrapped in
    /// catch-all blocks, so a failing command leaves the in-memory state updated even when the
    /// hardware was not.
    /// </summary>
    public class StimulatorMEA2100
    {
        /// <summary>
        /// State of a stimulus used in StateEventArgs.
        /// </summary>
        public class StimulusState
        {
            /// <summary>
            /// Current stimulus ID of stimulus.
            /// </summary>
            public int StimulusID { get; set; }
            /// <summary>
            /// Current tasks states of stimulus.
            /// </summary>
            public Dictionary<enTask, enState> TaskStates { get; set; }

            /// <summary>
            /// Starts with an empty dictionary so TaskStates is never null after construction. The
            /// outer constructor replaces it and fills both tasks for each stimulus.
            /// </summary>
            public StimulusState()
            {
                TaskStates = new Dictionary<enTask, enState>();
            }
        }

        /// <summary>
        /// Error codes used in DeviceErrorArgs.
        /// </summary>
        public enum enError
        {
            /// <summary>
            /// Unknown error.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Connection has been broken.
            /// </summary>
            ConnectionInterrupt = 1,
            /// <summary>
            /// Hardware not available, e.g., no device found.
            /// </summary>
            HardwareNotFound = 2
        }
        /// <summary>
        /// Stimulus tasks.
        /// </summary>
        public enum enTask
        {
            /// <summary>
            /// Task to download the stimulus data.
            /// </summary>
            DownloadStimulus = 0,
            /// <summary>
            /// Stimulation tasks of the stimulus.
            /// </summary>
            Stimulate = 1
        }
        /// <summary>
        /// Stimulus states.
        /// </summary>
        public enum enState
        {
            /// <summary>
            /// Task is starting.
            /// </summary>
            Starting = 0,
            /// <summary>
            /// Task is running.
            /// </summary>
            Running = 1,
            /// <summary>
            /// Task is stopping.
            /// </summary>
            Stopping = 2,
            /// <summary>
            /// Neither one of the other states, e.g., task has finished.
            /// </summary>
            Idle = 3,
            /// <summary>
            /// Stimulus is disabled, e.g., due to device disconnection.
            /// </summary>
            Disabled = 4
        }

        /// <summary>
        /// Retrigger action the stimulation of a stimulus will use in case trigger arrives while stimulating.
        /// </summary>
        public enum enRetriggerAction
        {
            /// <summary>
            /// Ignores all retrigger events.
            /// </summary>
            Ignore = 0,
            /// <summary>
            /// Restart after recalculation of data.
            /// </summary>
            Restart = 1,
            /// <summary>
            /// Stop immediately.
            /// </summary>
            Stop = 2,
            /// <summary>
            /// retrigger signal acts as enable of output, i.e., gating
            /// </summary>
            Gate = 3
        }

        /// <summary>
        /// Start modes a stimulation of a stimulus can use.
        /// </summary>
        public enum enStartMode
        {
            /// <summary>
            /// Software
            /// </summary>
            Software = 0,
            /// <summary>
            /// On DACQ Start
            /// </summary>
            OnDacqStart = 1,
            /// <summary>
            /// Digital In 0
            /// </summary>
            DigitalIn0 = 2,
            /// <summary>
            /// Digital In 1
            /// </summary>
            DigitalIn1 = 3,
            /// <summary>
            /// Digital In 2
            /// </summary>
            DigitalIn2 = 4,
            /// <summary>
            /// Digital In 3
            /// </summary>
            DigitalIn3 = 5,
            /// <summary>
            /// Digital In 4
            /// </summary>
            DigitalIn4 = 6,
            /// <summary>
            /// Digital In 5
            /// </summary>
            DigitalIn5 = 7,
            /// <summary>
            /// Digital In 6
            /// </summary>
            DigitalIn6 = 8,
            /// <summary>
            /// Digital In 7
            /// </summary>
            DigitalIn7 = 9,
            /// <summary>
            /// Digital In 8
            /// </summary>
            DigitalIn8 = 10,
            /// <summary>
            /// Digital In 9
            /// </summary>
            DigitalIn9 = 11,
            /// <summary>
            /// Digital In 10
            /// </summary>
            DigitalIn10 = 12,
            /// <summary>
            /// Digital In 11
            /// </summary>
            DigitalIn11 = 13,
            /// <summary>
            /// Digital In 12
            /// </summary>
            DigitalIn12 = 14,
            /// <summary>
            /// Digital In 13
            /// </summary>
            DigitalIn13 = 15,
            /// <summary>
            /// Digital In 14
            /// </summary>
            DigitalIn14 = 16,
            /// <summary>
            /// Digital In 15
            /// </summary>
            DigitalIn15 = 17,
            /// <summary>
            /// Digital In 16
            /// </summary>
            DigitalIn16 = 18,
            /// <summary>
            /// Digital In 17
            /// </summary>
            DigitalIn17 = 19,
            /// <summary>
            /// Digital In 18
            /// </summary>
            DigitalIn18 = 20,
            /// <summary>
            /// Digital In 19
            /// </summary>
            DigitalIn19 = 21,
            /// <summary>
            /// Digital In 20
            /// </summary>
            DigitalIn20 = 22,
            /// <summary>
            /// Digital In 21
            /// </summary>
            DigitalIn21 = 23,
            /// <summary>
            /// Digital In 22
            /// </summary>
            DigitalIn22 = 24,
            /// <summary>
            /// Digital In 23
            /// </summary>
            DigitalIn23 = 25,
            /// <summary>
            /// Digital In 24
            /// </summary>
            DigitalIn24 = 26,
            /// <summary>
            /// Digital In 25
            /// </summary>
            DigitalIn25 = 27,
            /// <summary>
            /// Digital In 26
            /// </summary>
            DigitalIn26 = 28,
            /// <summary>
            /// Digital In 27
            /// </summary>
            DigitalIn27 = 29,
            /// <summary>
            /// Digital In 28
            /// </summary>
            DigitalIn28 = 30,
            /// <summary>
            /// Digital In 29
            /// </summary>
            DigitalIn29 = 31,
            /// <summary>
            /// Digital In 30
            /// </summary>
            DigitalIn30 = 32,
            /// <summary>
            /// Digital In 31
            /// </summary>
            DigitalIn31 = 33
        }

        /// <summary>
        /// Chooses how UpdateElectrodeConfiguration decides blanking. All decides for a whole group
        /// of electrodes at once. Selected decides electrode by electrode.
        /// </summary>
        internal enum enBlankingMode
        {
            /// <summary>
            /// A group is the whole head stage for E60 and HS120, and each 60-electrode half for
            /// E120.
            /// </summary>
            All = 0,
            /// <summary>
            /// Only the OpenFuseSwitch suppression counts in this mode. OpenFuseSwitchAndList1 does
            /// not.
            /// </summary>
            Selected = 1
        }

        /// <summary>
        /// Event occuring onstate change
        /// </summary>
        public event Action<StateEventArgs> EvtState;

        /// <summary>
        /// Event triggered if connection to device is broken
        /// </summary>
        public event Action<DeviceErrorArgs> EvtError;

        /// <summary>
        /// Event triggered to message something
        /// </summary>
        public event Action<LogMessageEventArgs> EvtLogMessage;

        /// <summary>
        /// Event triggered if sideband changes
        /// </summary>
        public event Action<SideBandEventArgs> EvtSideBand;

        /// <summary>
        /// Event triggered if stimulus pattern changes
        /// </summary>
        public event Action<StimulusPatternEventArgs> EvtStimulusPattern;

        /// <summary>
        /// State event arguments class
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            /// <summary>
            /// Date time as tick in computer ticks
            /// </summary>
            public long DateTimeTick { get; private set; }

            /// <summary>
            /// States of the stimuli, by stimulus ID
            /// </summary>
            public Dictionary<int, StimulusState> States { get; set; }

            /// <summary>
            /// Message
            /// </summary>
            public string Message { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="states"></param>
            /// <param name="dateTimeTick"></param>
            /// <param name="message"></param>
            public StateEventArgs(Dictionary<int, StimulusState> states, long dateTimeTick, string message)
            {
                // Stores the reference as given. Every EvtState call in this class passes the live
                // stimulusStates dictionary, so handlers see later changes unless they copy it.
                States = states;
                DateTimeTick = dateTimeTick;
                Message = message;
            }
        }

        /// <summary>
        /// Error event arguments class.
        /// </summary>
        public class DeviceErrorArgs : EventArgs
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="dateTimeTick"></param>
            /// <param name="error"></param>
            public DeviceErrorArgs(long dateTimeTick, enError error, string message)
            {
                DateTimeTick = dateTimeTick;
                Error = error;
                Message = message;
            }

            /// <summary>
            /// Date time as tick in computer ticks
            /// </summary>
            public long DateTimeTick { get; private set; }

            /// <summary>
            /// Error code
            /// </summary>
            public enError Error { get; private set; }

            /// <summary>
            /// Message
            /// </summary>
            public string Message { get; private set; }
        }

        /// <summary>
        /// Log message event arguments class
        /// </summary>
        public class LogMessageEventArgs : EventArgs
        {
            /// <summary>
            /// Message
            /// </summary>
            public string Message { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="message"></param>
            public LogMessageEventArgs(string message) : base()
            {
                Message = message;
            }
        }


        /// <summary>
        /// SideBand event arguments class
        /// </summary>
        public class SideBandEventArgs : EventArgs
        {
            /// <summary>
            /// StimulusID
            /// </summary>
            public int StimulusID { get; private set; }

            /// <summary>
            /// Unrolled sideband
            /// </summary>
            public List<DataPoint> UnrolledSideBand { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="stimulusID"></param>
            /// <param name="unrolledSideBand"></param>
            public SideBandEventArgs(int stimulusID, List<DataPoint> unrolledSideBand) : base()
            {
                // The list is built fresh inside SetStimulus on each call and is empty when no
                // device is connected.
                StimulusID = stimulusID;
                UnrolledSideBand = unrolledSideBand;
            }
        }

        /// <summary>
        /// StimulusPattern event arguments class
        /// </summary>
        public class StimulusPatternEventArgs : EventArgs
        {
            /// <summary>
            /// StimulusID
            /// </summary>
            public int StimulusID { get; private set; }

            /// <summary>
            /// Unrolled stimulus pattern
            /// </summary>
            public List<DataPoint> UnrolledStimulusPattern { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="stimulusID"></param>
            /// <param name="unrolledStimulusPattern"></param>
            public StimulusPatternEventArgs(int stimulusID, List<DataPoint> unrolledStimulusPattern) : base()
            {
                // Like the sideband list, this is rebuilt on each SetStimulus call and is empty
                // without a connected device.
                StimulusID = stimulusID;
                UnrolledStimulusPattern = unrolledStimulusPattern;
            }
        }

        /// <summary>
        /// Placeholder for the device name and for the firmware and hardware version strings while
        /// nothing is connected. A failed Connect and Disconnect put the device name back to it.
        /// </summary>
        private const string noDevice = "N/A";
        /// <summary>
        /// SetStimulus turns a sync point with value 1 and non-zero time into 1 &lt;&lt; 7 = 128 in
        /// the sideband data.
        /// </summary>
        private const int sideBandBitForSyncChannel = 7;
        /// <summary>
        /// This value and the two below are passed as the last three arguments of CreateSideband
        /// when Settings is in current mode.
        /// </summary>
        private const uint bit0current = 20;
        private const uint bit3current = 0;
        private const uint bit4current = 20;
        /// <summary>
        /// This value and the two below replace the current-mode values in the CreateSideband call
        /// when Settings is in voltage mode.
        /// </summary>
        private const uint bit0voltage = 2000;
        private const uint bit3voltage = 800;
        private const uint bit4voltage = 40;

        /// <summary>
        /// Set only at the end of a successful Connect and cleared by Disconnect or a failed
        /// Connect. IsConnected returns it, and the removal handler and poll callback check it.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Volatile because OnStgPollStatusCallback reads it. It lets status updates through while
        /// Connect is still running, before connected becomes true.
        /// </summary>
        private volatile bool connecting = false;
        /// <summary>
        /// Volatile because OnStgPollStatusCallback reads it. While it is set the callback still
        /// updates states but raises no EvtState.
        /// </summary>
        private volatile bool disconnecting = false;

        /// <summary>
        /// The constructor sets All, and no public path changes it in this class.
        /// </summary>
        internal enBlankingMode BlankingMode { get; set; } = enBlankingMode.All;

        /// <summary>
        /// Per device serial number, one single-bit channel mask per trigger, filled by
        /// PrepareTriggerChannelMaps. SetupTrigger throws KeyNotFoundException for a device that
        /// has no entry yet.
        /// </summary>
        private Dictionary<string, uint[]> triggerToChannelMap = new Dictionary<string, uint[]>();
        /// <summary>
        /// Per device serial number, one single-bit sync mask per trigger. It always has the same
        /// length as the channel map for that device.
        /// </summary>
        private Dictionary<string, uint[]> triggerToSyncMap = new Dictionary<string, uint[]>();
        /// <summary>
        /// Trigger source for each stimulus 1 to 3. SetupTrigger applies it to every trigger i
        /// whose stimulus is (i % 3) + 1.
        /// </summary>
        private Dictionary<int, TriggerSourceEnumNet> triggerSource = new Dictionary<int, TriggerSourceEnumNet>();
        /// <summary>
        /// Retrigger action for each stimulus 1 to 3, applied by SetupTrigger in the same i % 3
        /// pattern as triggerSource.
        /// </summary>
        private Dictionary<int, RetriggerActionEnumNet> retriggerAction = new Dictionary<int, RetriggerActionEnumNet>();

        /// <summary>
        /// Enumerates attached devices of the class given to Initialize. The arrival handler
        /// re-runs Initialize so later SetDevice calls see new devices.
        /// </summary>
        private Branelor.Usb.CBranelorUsbListNet usbList = new Branelor.Usb.CBranelorUsbListNet();
        /// <summary>
        /// Holds one entry after SetDevice or two after SetDevices. It is the list Connect
        /// iterates, and Disconnect clears it.
        /// </summary>
        private List<Branelor.Usb.CBranelorUsbListEntryNet> selectedUsbEntries = new List<Branelor.Usb.CBranelorUsbListEntryNet>();
        /// <summary>
        /// Open device objects in the order of selectedUsbEntries. Index 0 supplies Settings
        /// ranges, CreateSideband and PrepareData.
        /// </summary>
        private List<CStg200xDownloadNet> connectedStgs = new List<CStg200xDownloadNet>();
        /// <summary>
        /// A single delegate instance handed to every device object created in Connect, so all
        /// devices report through OnStgPollStatusCallback.
        /// </summary>
        private Branelor.Usb.OnStgPollStatus onStgPollStatus;

        /// <summary>
        /// Keys are fixed to 1, 2 and 3 by the constructor. The poll callback and DownloadStimulus
        /// index it directly, so other stimulus IDs throw there.
        /// </summary>
        private Dictionary<int, StimulusState> stimulusStates = new Dictionary<int, StimulusState>();

        /// <summary>
        /// Used in log messages. SetDevice sets it to the entry's device name plus the serial
        /// number, and SetDevices uses the combined serial number instead.
        /// </summary>
        private string currentDeviceName = noDevice;
        /// <summary>
        /// Filled by GetStgVersionInfo in Connect. With two devices, the later device's value
        /// overwrites the earlier one.
        /// </summary>
        private string currentFwVersion;
        private string currentHwVersion;
        /// <summary>
        /// This value and the product ID below are compared in OnUsbList_DeviceRemoval to tell
        /// whether a removed device belongs to this connection.
        /// </summary>
        private VendorIdEnumNet currentVendorID = 0;
        private ProductIdEnumNet currentProductID = 0;
        /// <summary>
        /// Serial numbers of all connected devices, also matched on device removal.
        /// </summary>
        private List<string> currentSerialNumbers = new List<string>();
        /// <summary>
        /// Adapter type per device serial number. Connect adds AdapterTypeNotSetNet for each device
        /// so lookups succeed before a head stage is set.
        /// </summary>
        private Dictionary<string, AdapterTypeEnumNet> headStages = new Dictionary<string, AdapterTypeEnumNet>();

        /// <summary>
        /// Electrode index to stimulus ID for the device whose serial ends in "-A", taken from site
        /// IDs below 128.
        /// </summary>
        private Dictionary<int, int> electrodeIDtoStimulusIDforStgA = new Dictionary<int, int>();
        /// <summary>
        /// Same mapping for the other device, with site IDs of 128 and up shifted down by 128, so
        /// site 130 becomes electrode 2.
        /// </summary>
        private Dictionary<int, int> electrodeIDtoStimulusIDforStgB = new Dictionary<int, int>();
        /// <summary>
        /// The three A-side collections record what was last sent to the "-A" device (blanked
        /// electrodes, electrodes in dedicated stimulation mode, and electrode-to-stimulus mux
        /// settings), so UpdateElectrodeConfiguration only sends changes.
        /// </summary>
        private List<int> blankingElectrodesA = new List<int>();
        private List<int> dedicatedElectrodesA = new List<int>();
        private Dictionary<int, int> stimulatingElectrodesA = new Dictionary<int, int>();
        /// <summary>
        /// B-side counterparts of the A collections, used for any device whose serial does not end
        /// in "-A".
        /// </summary>
        private List<int> blankingElectrodesB = new List<int>();
        private List<int> dedicatedElectrodesB = new List<int>();
        private Dictionary<int, int> stimulatingElectrodesB = new Dictionary<int, int>();

        /// <summary>
        /// Amplitude values per stimulus from SetStimulus. Their indexes line up one to one with
        /// stimulusDurations.
        /// </summary>
        private Dictionary<int, int[]> stimulusData = new Dictionary<int, int[]>();
        private Dictionary<int, ulong[]> stimulusDurations = new Dictionary<int, ulong[]>();
        /// <summary>
        /// Loop flag per stimulus. SetupTrigger turns it into a 0 in the trigger pattern for that
        /// stimulus's triggers.
        /// </summary>
        private Dictionary<int, bool> loopStimulus = new Dictionary<int, bool>();
        /// <summary>
        /// Sideband per stimulus as returned by CreateSideband, or an empty SidebandData when no
        /// device was connected at SetStimulus time.
        /// </summary>
        private Dictionary<int, CStimulusFunctionNet.SidebandData> sideBands = new Dictionary<int, CStimulusFunctionNet.SidebandData>();
        /// <summary>
        /// Set by SetStimulus. DownloadStimulus reads it with the indexer, so downloading a
        /// stimulus that was never set throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, bool> stimDefFitsMemory = new Dictionary<int, bool>();

        /// <summary>
        /// Constructor
        /// </summary>
        public StimulatorMEA2100()
        {
            // Create settings property
            Settings = new PropertyStimulateMEA2100();

            // Currently only all stimulus electrodes specified in configuration shall be blanked 
            BlankingMode = enBlankingMode.All;

            // Setup basic data structures
            for (int stimulusID = 1; stimulusID <= 3; stimulusID++)
            {
                // Each stimulus starts with both tasks Disabled, which signals no device until the
                // poll callback or a download reports otherwise.
                StimulusState stimulusState = new StimulusState();
                stimulusState.StimulusID = stimulusID;
                stimulusState.TaskStates = new Dictionary<enTask, enState>();
                stimulusState.TaskStates.Add(enTask.DownloadStimulus, enState.Disabled);
                stimulusState.TaskStates.Add(enTask.Stimulate, enState.Disabled);
                stimulusStates.Add(stimulusID, stimulusState);

                // Defaults match what SetStartMode produces for Software start with the Ignore
                // retrigger action.
                triggerSource.Add(stimulusID, TriggerSourceEnumNet.TseSoftware);
                retriggerAction.Add(stimulusID, RetriggerActionEnumNet.ReaTriggerScan);
            }

            // and callbacks
            onStgPollStatus = new Branelor.Usb.OnStgPollStatus(OnStgPollStatusCallback);

            // Enumerates the device class once at construction, so SetDevice can search the list
            // right away.
            usbList.Initialize(Branelor.Usb.DeviceEnumNet.E94AndE154USBdeviceClass);
            // Arrival only refreshes the list. Removal checks whether the device is one in use and
            // disables all stimuli if so.
            usbList.DeviceArrival += new Branelor.Usb.OnDeviceArrivalRemoval(OnUsbList_DeviceArrival);
            usbList.DeviceRemoval += new Branelor.Usb.OnDeviceArrivalRemoval(OnUsbList_DeviceRemoval);

        }

        /// <summary>
        /// Sideband bit used for the sync channel
        /// </summary>
        public int SideBandBitForSyncChannel { get => sideBandBitForSyncChannel; }

        /// <summary>
        /// Settings Property
        /// </summary>
        public PropertyStimulateMEA2100 Settings { get; private set; }

        /// <summary>
        /// Set the device to be used
        /// </summary>
        /// <param name="vendorID"></param>
        /// <param name="productID"></param>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public bool SetDevice(Branelor.Usb.VendorIdEnumNet vendorID, Branelor.Usb.ProductIdEnumNet productID, string serialNumber)
        {
            // Disconnect empties selectedUsbEntries and connectedStgs first, so the count check
            // below only sees the match from this call.
            Disconnect();

            foreach (Branelor.Usb.CBranelorUsbListEntryNet entry in usbList.GetUsbListEntries())
            {
                // Vendor, product and serial number must all match. The first match ends the
                // search.
                if (entry.DeviceId.IdVendor == vendorID && entry.DeviceId.IdProduct == productID && entry.SerialNumber == serialNumber)
                {
                    selectedUsbEntries.Add(entry);
                    currentDeviceName = entry.DeviceName + " " + serialNumber;
                    break;
                }
            }

            // Because the loop stops at the first hit, only zero matches can get here. The entry
            // list is then already empty after Disconnect.
            if (selectedUsbEntries.Count != 1)
            {
                if (EvtError != null) EvtError(new DeviceErrorArgs(DateTime.Now.Ticks, enError.HardwareNotFound, "Could not find specified STG."));
                return false;
            }

            // Connect uses selectedUsbEntries and fills currentFwVersion, which UpdateSettings
            // needs, so it must run before the settings update.
            if (Connect())
            {
                // Copies the USB identity and firmware string into Settings. Ranges and memory
                // size were already set by Connect.
                UpdateSettings(selectedUsbEntries[0], currentFwVersion);
                return true;
            }
            else
            {
                // Clears the selection and resets Settings so a failed connect leaves no stale
                // device data behind.
                selectedUsbEntries.Clear();
                Settings.Reset();
                return false;
            }
        }

        /// <summary>
        /// Set the device to be used
        /// </summary>
        /// <param name="vendorID"></param>
        /// <param name="productID"></param>
        /// <param name="serialNumberA"></param>
        /// <param name="serialNumberB"></param>
        /// <param name="combinedSerialNumber"></param>
        /// <returns></returns>
        public bool SetDevices(Branelor.Usb.VendorIdEnumNet vendorID, Branelor.Usb.ProductIdEnumNet productID, string serialNumberA, string serialNumberB, string combinedSerialNumber)
        {
            Disconnect();

            foreach (Branelor.Usb.CBranelorUsbListEntryNet entry in usbList.GetUsbListEntries())
            {
                // Vendor and product must match for both devices, and the serial may match either
                // A or B.
                if (entry.DeviceId.IdVendor == vendorID && entry.DeviceId.IdProduct == productID)
                {
                    if (entry.SerialNumber == serialNumberA || entry.SerialNumber == serialNumberB)
                    {
                        selectedUsbEntries.Add(entry);
                        // Stops after the second match, and the device name is built from the
                        // second matched entry. The two entries follow USB list order, not the
                        // order of the A and B arguments.
                        if (selectedUsbEntries.Count == 2)
                        {
                            currentDeviceName = entry.DeviceName + " " + combinedSerialNumber;
                            break;
                        }
                    }
                }
            }

            // One match, or none, counts as failure. The selection is cleared so a later Connect
            // cannot open only one of the pair.
            if (selectedUsbEntries.Count != 2)
            {
                selectedUsbEntries.Clear();
                if (EvtError != null) EvtError(new DeviceErrorArgs(DateTime.Now.Ticks, enError.HardwareNotFound, "Could not find specified STGs."));
                return false;
            }

            if (Connect())
            {
                // The first matched entry supplies vendor, product and device name. The hardware
                // versions of both are joined as "first/second".
                UpdateSettings(selectedUsbEntries[0], selectedUsbEntries[1], currentFwVersion, combinedSerialNumber);
                return true;
            }
            else
            {
                // Clears the selection and resets Settings on failure, as in SetDevice.
                selectedUsbEntries.Clear();
                Settings.Reset();
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the trigger maps from the current headStages. Call it whenever a head stage
        /// changes, before SetupTrigger, which reads these maps.
        /// </summary>
        private void PrepareTriggerChannelMaps()
        {
            triggerToChannelMap.Clear();
            triggerToSyncMap.Clear();

            // map trigger channel "gates" in groups of 3 to STGs
            foreach (CStg200xDownloadNet stg in connectedStgs)
            {
                int numTriggers = 0;
                // E60 gets 3 triggers and HS120 or E120 get 6. AdapterTypeNotSetNet gets 0, which
                // stores empty arrays for that device.
                if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE60Net)
                {
                    numTriggers = 3;
                }
                else if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net)
                {
                    numTriggers = 6;
                }
                else
                {
                    // do nothing for AdapterTypeNotSetNet
                }

                uint[] triggerChannelMask = new uint[numTriggers];
                uint[] triggerElectrodeMask = new uint[numTriggers];
                for (int mapIndex = 0; mapIndex < numTriggers; mapIndex++)
                {
                    // Trigger i drives channel bit i and sync bit i, so 6 triggers give masks 1,
                    // 2, 4, 8, 16 and 32.
                    triggerChannelMask[mapIndex] = 1u << mapIndex;
                    triggerElectrodeMask[mapIndex] = 1u << mapIndex;
                }

                // The indexer overwrites any entry for the serial, so repeated calls do not fail
                // on an existing key.
                triggerToChannelMap[stg.SerialNumber] = triggerChannelMask;
                triggerToSyncMap[stg.SerialNumber] = triggerElectrodeMask;
            }
        }

        /// <summary>
        /// Pushes the trigger layout, trigger sources and retrigger modes to every connected
        /// device. DownloadStimulus, SetStartMode and the head stage setters call it after changing
        /// their inputs.
        /// </summary>
        private void SetupTrigger()
        {
            foreach (CStg200xDownloadNet stg in connectedStgs)
            {
                // define pattern of triggers
                uint[] triggerPattern = new uint[triggerToChannelMap[stg.SerialNumber].Length];

                for (int triggerIndex = 0; triggerIndex < triggerPattern.Length; triggerIndex++)
                {
                    // Each trigger starts at 1. A trigger is set to 0 when its stimulus, (index %
                    // 3) + 1, is looped. With only stimulus 2 looped and 6 triggers, the pattern
                    // is 1,0,1,1,0,1.
                    triggerPattern[triggerIndex] = 1;
                    switch (triggerIndex % 3)
                    {
                        case 0:
                            if (loopStimulus.ContainsKey(1) && loopStimulus[1])
                            {
                                triggerPattern[triggerIndex] = 0;
                            }
                            break;
                        case 1:
                            if (loopStimulus.ContainsKey(2) && loopStimulus[2])
                            {
                                triggerPattern[triggerIndex] = 0;
                            }
                            break;
                        case 2:
                            if (loopStimulus.ContainsKey(3) && loopStimulus[3])
                            {
                                triggerPattern[triggerIndex] = 0;
                            }
                            break;
                    }
                }

                // send trigger setup...
                uint[] triggerChannel = triggerToChannelMap[stg.SerialNumber];
                uint[] triggerElectrode = triggerToSyncMap[stg.SerialNumber];
                try
                {
                    // Errors are swallowed, so the source and retrigger setup below still runs for
                    // this device.
                    stg.SetupTrigger(0, triggerChannel, triggerElectrode, triggerPattern);
                }
                catch (Exception)
                {
                }

                // ... and setup trigger sources and retrigger modes for each stimulus and consistently for all STGs
                int electrodeMaxIndex = 0;

                // Same counts as the trigger maps: 3 for E60, 6 for the 120-electrode adapters and
                // 0 otherwise, in which case no source is set.
                switch (headStages[stg.SerialNumber])
                {
                    case AdapterTypeEnumNet.AdapterTypeE60Net:
                        electrodeMaxIndex = 3;
                        break;
                    case AdapterTypeEnumNet.AdapterTypeE120Net:
                    case AdapterTypeEnumNet.AdapterTypeHS120Net:
                        electrodeMaxIndex = 6;
                        break;
                    default:
                        break;
                }

                for (int triggerIndex = 0; triggerIndex < electrodeMaxIndex; triggerIndex++)
                {
                    // Triggers 3 to 5 reuse the settings of stimuli 1 to 3, so both halves of a
                    // 120-electrode head stage follow the same start mode. Trigger 4 uses stimulus
                    // 2.
                    int stimulusIndex = (triggerIndex % 3) + 1;
                    try
                    {
                        stg.SetTriggerSource((uint)triggerIndex, triggerSource[stimulusIndex]);
                        // Each trigger is set on its own, so one failing call skips only that
                        // trigger's source and mode.
                        stg.SetupRetriggerMode((sbyte)triggerIndex, retriggerAction[stimulusIndex], RetriggerActionEnumNet.ReaTriggerScan);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Set the headstage to be used
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="headStage"></param>
        /// <returns></returns>
        public bool SetHeadStage(string serialNumber, AdapterTypeEnumNet headStage)
        {
            // Accepts the serial only if it belongs to the first connected device. With no device,
            // or with another serial, nothing changes and false is returned.
            if (connectedStgs.Count > 0 && connectedStgs[0].SerialNumber == serialNumber)
            {
                headStages[serialNumber] = headStage;
                // The maps must be rebuilt before SetupTrigger, which reads them by serial number.
                PrepareTriggerChannelMaps();
                SetupTrigger();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set the headstage to be used
        /// </summary>
        /// <param name="serialNumberA"></param>
        /// <param name="headStageA"></param>
        /// <param name="serialNumberB"></param>
        /// <param name="headStageB"></param>
        /// <returns></returns>
        public bool SetHeadStages(string serialNumberA, AdapterTypeEnumNet headStageA, string serialNumberB, AdapterTypeEnumNet headStageB)
        {
            // Needs at least two connected devices. The two serials may be given in either order
            // relative to connectedStgs.
            if (connectedStgs.Count > 1
             && ((connectedStgs[0].SerialNumber == serialNumberA && connectedStgs[1].SerialNumber == serialNumberB)
                || (connectedStgs[0].SerialNumber == serialNumberB && connectedStgs[1].SerialNumber == serialNumberA)))
            {
                headStages[serialNumberA] = headStageA;
                headStages[serialNumberB] = headStageB;
                PrepareTriggerChannelMaps();
                SetupTrigger();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start all stimuli
        /// </summary>
        public void Start()
        {
            // Starts all three stimuli.
            Start(new List<int>() { 1, 2, 3 });
        }

        /// <summary>
        /// Start the stimuli specified
        /// </summary>
        /// <param name="stimulusIDs"></param>
        public void Start(List<int> stimulusIDs)
        {
            // The mask is built per device because it depends on that device's head stage.
            foreach (CStg200xDownloadNet stg in connectedStgs)
            {
                uint channelMask = 0;

                for (int stimulusIndex = 0; stimulusIndex < stimulusIDs.Count; stimulusIndex++)
                {
                    // Stimulus n sets bit n-1. Bits are added rather than OR-ed, so a repeated ID
                    // adds twice: {1,1} gives 2 instead of 1. The byte cast turns shifts of 8 or
                    // more into 0, so only IDs 1 to 3 behave as intended.
                    channelMask = channelMask + (byte)(1 << (stimulusIDs[stimulusIndex] - 1));

                    if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net
                        || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                    {
                        // 120-electrode adapters also set bit n+2 for the second group. {1,2,3}
                        // gives 7 on E60 and 7 + 56 = 63 on E120 or HS120.
                        channelMask += (byte)(1 << (stimulusIDs[stimulusIndex] + 2));
                    }
                }

                try
                {
                    // A failure on one device is swallowed, so the other device still receives its
                    // start.
                    stg.SendStart(channelMask);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stop all stimuli
        /// </summary>
        public void Stop()
        {
            // Stops all three stimuli.
            Stop(new List<int>() { 1, 2, 3 });
        }

        /// <summary>
        /// Stop the stimuli specified
        /// </summary>
        /// <param name="stimulusIDs"></param>
        public void Stop(List<int> stimulusIDs)
        {
            foreach (CStg200xDownloadNet stg in connectedStgs)
            {
                uint channelMask = 0;

                for (int stimulusIndex = 0; stimulusIndex < stimulusIDs.Count; stimulusIndex++)
                {
                    // Same mask rule as Start: bit n-1, plus bit n+2 on 120-electrode adapters,
                    // added per listed ID.
                    channelMask = channelMask + (byte)(1 << (stimulusIDs[stimulusIndex] - 1));

                    if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                    {
                        channelMask += (byte)(1 << (stimulusIDs[stimulusIndex] + 2));
                    }
                }

                try
                {
                    // Errors are swallowed per device, as in Start.
                    stg.SendStop(channelMask);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Download the stimulus specified
        /// </summary>
        /// <param name="stimulusID"></param>
        public bool DownloadStimulus(int stimulusID)
        {
            // Refuses a stimulus that SetStimulus found too large, without raising any state
            // event.
            if (!stimDefFitsMemory[stimulusID])
            {
                return false;
            }

            // Reports Starting before clearing and sending, then Idle at the end. Handlers receive
            // the shared states dictionary.
            stimulusStates[stimulusID].TaskStates[enTask.DownloadStimulus] = enState.Starting;
            if (EvtState != null) EvtState(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, "Downloading stimulus data to STG."));

            // Clean both memory and sync memory from STG
            ClearStimulusDefinitionFromStg(stimulusID);
            ClearSyncSignalFromStg(stimulusID);

            STG_DestinationEnumNet downlodDestination;
            // The download destination follows the current mode in Settings at download time, not
            // the mode that was set when SetStimulus built the sideband.
            if (Settings.StgMode == PropertyStimulateMEA2100.enStgMode.CurrentMode)
            {
                downlodDestination = STG_DestinationEnumNet.STG_DestinationCurrentNet;
            }
            else
            {
                downlodDestination = STG_DestinationEnumNet.STG_DestinationVoltageNet;
            }

            // An unset or empty pattern skips sending but still runs the trigger setup and reports
            // Idle.
            if (stimulusData.ContainsKey(stimulusID) && stimulusData[stimulusID].Length > 0)
            {
                foreach (CStg200xDownloadNet stg in connectedStgs)
                {
                    try
                    {
                        // The device mode is set before each data send so the amplitudes go to the
                        // matching memory.
                        if (Settings.StgMode == PropertyStimulateMEA2100.enStgMode.CurrentMode)
                        {
                            stg.SetCurrentMode();
                        }
                        else
                        {
                            stg.SetVoltageMode();
                        }

                        // stimulus data
                        stg.PrepareAndSendData((uint)(stimulusID - 1), stimulusData[stimulusID], stimulusDurations[stimulusID], downlodDestination);
                        // sideband
                        stg.PrepareAndSendData((uint)(stimulusID - 1), sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration, STG_DestinationEnumNet.STG_DestinationSyncNet);
                        // On 120-electrode adapters the same data is sent again to channel n+2, so
                        // stimulus 1 fills channels 0 and 3.
                        if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                        {
                            // stimulus data
                            stg.PrepareAndSendData((uint)(stimulusID + 2), stimulusData[stimulusID], stimulusDurations[stimulusID], downlodDestination);
                            // sideband
                            stg.PrepareAndSendData((uint)(stimulusID + 2), sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration, STG_DestinationEnumNet.STG_DestinationSyncNet);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Re-applies the triggers so the loop flag stored by SetStimulus reaches the device
            // pattern.
            SetupTrigger();

            // Idle is reported even if a send threw, because device errors above are swallowed.
            stimulusStates[stimulusID].TaskStates[enTask.DownloadStimulus] = enState.Idle;
            if (EvtState != null) EvtState(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, "Downloading stimulus data to STG."));
            return true;

        }

        /// <summary>
        /// Set the stimulus parameters
        /// </summary>
        /// <param name="stimulusID"></param>
        /// <param name="stimulusPattern"></param>
        /// <param name="blankingMarker"></param>
        /// <param name="syncSignal"></param>
        /// <param name="loop"></param>
        public void SetStimulus(int stimulusID, List<DataPoint> stimulusPattern, List<DataPoint> blankingMarker, List<DataPoint> syncSignal, bool loop)
        {
            // create stimulus
            stimulusData[stimulusID] = new int[stimulusPattern.Count];
            // Values and durations are split into parallel arrays with one entry per DataPoint.
            // The Time value is cast to ulong.
            stimulusDurations[stimulusID] = new ulong[stimulusPattern.Count];
            for (int pos = 0; pos < stimulusPattern.Count; pos++)
            {
                stimulusData[stimulusID][pos] = stimulusPattern[pos].Value;
                stimulusDurations[stimulusID][pos] = (ulong)stimulusPattern[pos].Time;
            }
            // The flag only reaches the device at the next SetupTrigger, for example during
            // DownloadStimulus.
            loopStimulus[stimulusID] = loop;

            // create sideband from marker and syncsignal
            int[] syncSignalData = new int[syncSignal.Count];
            // Blanking values are read at the sync signal's positions, so blankingMarker needs at
            // least syncSignal.Count points. Only the sync times become sideband durations.
            int[] blankingMarkerData = new int[syncSignal.Count];
            ulong[] syncSignalDurations = new ulong[syncSignal.Count];
            for (int pos = 0; pos < syncSignal.Count; pos++)
            {
                // A sync high (value 1) with non-zero duration is moved to sideband bit 7, giving
                // 128. Any other value, or a 1 with zero duration, is copied as is.
                if ((syncSignal[pos].Time != 0) && (syncSignal[pos].Value == 1))
                {
                    syncSignalData[pos] = (1 << SideBandBitForSyncChannel);
                }
                else
                {
                    syncSignalData[pos] = syncSignal[pos].Value;
                }
                blankingMarkerData[pos] = blankingMarker[pos].Value;
                syncSignalDurations[pos] = (ulong)syncSignal[pos].Time;
            }

            STG_DestinationEnumNet downlodDestination;
            if (Settings.StgMode == PropertyStimulateMEA2100.enStgMode.CurrentMode)
            {
                if (connectedStgs.Count > 0)
                {
                    // The first connected device builds the sideband with the current-mode
                    // constants. With no device an empty SidebandData is stored.
                    sideBands[stimulusID] = connectedStgs[0].Stimulus.CreateSideband(blankingMarkerData, syncSignalData, syncSignalDurations, bit0current, bit3current, bit4current);
                }
                else
                {
                    sideBands[stimulusID] = new CStimulusFunctionNet.SidebandData();
                }
                // Kept for the stimulus-pattern preview below. DownloadStimulus picks its
                // destination again on its own.
                downlodDestination = STG_DestinationEnumNet.STG_DestinationCurrentNet;
            }
            else
            {
                if (connectedStgs.Count > 0)
                {
                    // Same as the current-mode branch, but with the voltage-mode constants.
                    sideBands[stimulusID] = connectedStgs[0].Stimulus.CreateSideband(blankingMarkerData, syncSignalData, syncSignalDurations, bit0voltage, bit3voltage, bit4voltage);
                }
                else
                {
                    sideBands[stimulusID] = new CStimulusFunctionNet.SidebandData();
                }
                downlodDestination = STG_DestinationEnumNet.STG_DestinationVoltageNet;
            }
            

            // check whether stimulus definition fits in headstage memory
            stimDefFitsMemory[stimulusID] = true;
            // Each duration counts 64 and each value 32, compared against eight times
            // MemorySizePerChannel. For 100 points, 100*64 + 100*32 = 9600, which fits only if
            // MemorySizePerChannel is at least 1200.
            int sideBandBytes = sideBands[stimulusID].Duration.Length * 64 + sideBands[stimulusID].Sideband.Length * 32;
            int stimulusBytes = stimulusDurations[stimulusID].Length * 64 + stimulusData[stimulusID].Length * 32;
            // Either the sideband or the stimulus being too large marks the definition as not
            // fitting. MemorySizePerChannel is whatever the last Connect set.
            if (sideBandBytes > Settings.MemorySizePerChannel * 8 || stimulusBytes > Settings.MemorySizePerChannel * 8)
            {
                stimDefFitsMemory[stimulusID] = false;
            }

            // notify setting of sideband data
            if (EvtSideBand != null)
            {
                // The unrolled sideband is computed only when someone listens. Without a device an
                // empty list is still raised.
                List < DataPoint > unrolledSideBand = new List<DataPoint>();
                if (connectedStgs.Count > 0)
                {
                    // The first device unrolls the sideband for sync memory. The stimulus ID is
                    // passed as given, not shifted to a channel index.
                    CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData unrolledData = connectedStgs[0].Stimulus.PrepareData(stimulusID, sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration, STG_DestinationEnumNet.STG_DestinationSyncNet);
                    for (int pos = 0; pos < unrolledData.UnrolledAmplitude.Length; pos++)
                    {
                        // Each unrolled duration and amplitude pair becomes one DataPoint, with
                        // the duration as the first argument.
                        unrolledSideBand.Add(new DataPoint((long)unrolledData.UnrolledDuration[pos], unrolledData.UnrolledAmplitude[pos]));
                    }
                }
                EvtSideBand(new SideBandEventArgs(stimulusID, unrolledSideBand));
            }

            // notify setting of stimulus pattern
            if (EvtStimulusPattern != null)
            {
                // Built only for subscribers, and empty without a device, like the sideband
                // preview.
                List<DataPoint> unrolledStimulusPattern = new List<DataPoint>();
                if (connectedStgs.Count > 0)
                {
                    // Unrolls the stimulus for the destination chosen above from the current mode.
                    CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData unrolledData = connectedStgs[0].Stimulus.PrepareData(stimulusID, stimulusData[stimulusID], stimulusDurations[stimulusID], downlodDestination);
                    for (int pos = 0; pos < unrolledData.UnrolledAmplitude.Length; pos++)
                    {
                        unrolledStimulusPattern.Add(new DataPoint((long)unrolledData.UnrolledDuration[pos], unrolledData.UnrolledAmplitude[pos]));
                    }
                }
                EvtStimulusPattern(new StimulusPatternEventArgs(stimulusID, unrolledStimulusPattern));
            }
        }

        /// <summary>
        /// Set the stimulus start mode
        /// </summary>
        /// <param name="startMode"></param>
        /// <param name="retriggerAction"></param>
        public void SetStartMode(enStartMode startMode, enRetriggerAction retriggerAction)
        {
            // Applies the same start mode and retrigger action to all three stimuli.
            SetStartMode(new List<int>() { 1, 2, 3 }, startMode, retriggerAction);
        }

        /// <summary>
        /// Set the stimulus start mode for the taget stimuli
        /// </summary>
        /// <param name="stimulusIDs"></param>
        /// <param name="startMode"></param>
        /// <param name="retriggerAction"></param>
        public void SetStartMode(List<int> stimulusIDs, enStartMode startMode, enRetriggerAction retriggerAction)
        {
            // Starts at TsePerformOn0. Each branch below overwrites it for the mode chosen.
            TriggerSourceEnumNet ts = TriggerSourceEnumNet.TsePerformOn0;
            RetriggerActionEnumNet ra;

            foreach (CStg200xDownloadNet stg in connectedStgs)
            {
                if (startMode == enStartMode.Software)
                {
                    ts = TriggerSourceEnumNet.TseSoftware;
                }
                else if (startMode == enStartMode.OnDacqStart)
                {
                    // On DACQ start, a device whose serial ends in "-A" gets TseInternal1 and one
                    // ending in "-B" gets TseInternal3.
                    if (stg.SerialNumber.EndsWith("-A"))
                    {
                        ts = TriggerSourceEnumNet.TseInternal1;
                    }
                    else if (stg.SerialNumber.EndsWith("-B"))
                    {
                        ts = TriggerSourceEnumNet.TseInternal3;
                    }
                }
                else
                {
                    // Digital input n maps to TsePerformOn(n+1), so DigitalIn0 becomes
                    // TsePerformOn1 and DigitalIn31 becomes TsePerformOn32.
                    switch (startMode)
                    {
                        case enStartMode.DigitalIn0:
                            ts = TriggerSourceEnumNet.TsePerformOn1;
                            break;
                        case enStartMode.DigitalIn1:
                            ts = TriggerSourceEnumNet.TsePerformOn2;
                            break;
                        case enStartMode.DigitalIn2:
                            ts = TriggerSourceEnumNet.TsePerformOn3;
                            break;
                        case enStartMode.DigitalIn3:
                            ts = TriggerSourceEnumNet.TsePerformOn4;
                            break;
                        case enStartMode.DigitalIn4:
                            ts = TriggerSourceEnumNet.TsePerformOn5;
                            break;
                        case enStartMode.DigitalIn5:
                            ts = TriggerSourceEnumNet.TsePerformOn6;
                            break;
                        case enStartMode.DigitalIn6:
                            ts = TriggerSourceEnumNet.TsePerformOn7;
                            break;
                        case enStartMode.DigitalIn7:
                            ts = TriggerSourceEnumNet.TsePerformOn8;
                            break;
                        case enStartMode.DigitalIn8:
                            ts = TriggerSourceEnumNet.TsePerformOn9;
                            break;
                        case enStartMode.DigitalIn9:
                            ts = TriggerSourceEnumNet.TsePerformOn10;
                            break;
                        case enStartMode.DigitalIn10:
                            ts = TriggerSourceEnumNet.TsePerformOn11;
                            break;
                        case enStartMode.DigitalIn11:
                            ts = TriggerSourceEnumNet.TsePerformOn12;
                            break;
                        case enStartMode.DigitalIn12:
                            ts = TriggerSourceEnumNet.TsePerformOn13;
                            break;
                        case enStartMode.DigitalIn13:
                            ts = TriggerSourceEnumNet.TsePerformOn14;
                            break;
                        case enStartMode.DigitalIn14:
                            ts = TriggerSourceEnumNet.TsePerformOn15;
                            break;
                        case enStartMode.DigitalIn15:
                            ts = TriggerSourceEnumNet.TsePerformOn16;
                            break;
                        case enStartMode.DigitalIn16:
                            ts = TriggerSourceEnumNet.TsePerformOn17;
                            break;
                        case enStartMode.DigitalIn17:
                            ts = TriggerSourceEnumNet.TsePerformOn18;
                            break;
                        case enStartMode.DigitalIn18:
                            ts = TriggerSourceEnumNet.TsePerformOn19;
                            break;
                        case enStartMode.DigitalIn19:
                            ts = TriggerSourceEnumNet.TsePerformOn20;
                            break;
                        case enStartMode.DigitalIn20:
                            ts = TriggerSourceEnumNet.TsePerformOn21;
                            break;
                        case enStartMode.DigitalIn21:
                            ts = TriggerSourceEnumNet.TsePerformOn22;
                            break;
                        case enStartMode.DigitalIn22:
                            ts = TriggerSourceEnumNet.TsePerformOn23;
                            break;
                        case enStartMode.DigitalIn23:
                            ts = TriggerSourceEnumNet.TsePerformOn24;
                            break;
                        case enStartMode.DigitalIn24:
                            ts = TriggerSourceEnumNet.TsePerformOn25;
                            break;
                        case enStartMode.DigitalIn25:
                            ts = TriggerSourceEnumNet.TsePerformOn26;
                            break;
                        case enStartMode.DigitalIn26:
                            ts = TriggerSourceEnumNet.TsePerformOn27;
                            break;
                        case enStartMode.DigitalIn27:
                            ts = TriggerSourceEnumNet.TsePerformOn28;
                            break;
                        case enStartMode.DigitalIn28:
                            ts = TriggerSourceEnumNet.TsePerformOn29;
                            break;
                        case enStartMode.DigitalIn29:
                            ts = TriggerSourceEnumNet.TsePerformOn30;
                            break;
                        case enStartMode.DigitalIn30:
                            ts = TriggerSourceEnumNet.TsePerformOn31;
                            break;
                        case enStartMode.DigitalIn31:
                            ts = TriggerSourceEnumNet.TsePerformOn32;
                            break;
                    }
                }
            }

            // Defaults to ReaTriggerScan, the same value that Ignore maps to.
            ra = RetriggerActionEnumNet.ReaTriggerScan;

            switch (retriggerAction)
            {
                case enRetriggerAction.Gate:
                    ra = RetriggerActionEnumNet.ReaGate;
                    break;
                case enRetriggerAction.Ignore:
                    ra = RetriggerActionEnumNet.ReaTriggerScan;
                    break;
                case enRetriggerAction.Restart:
                    ra = RetriggerActionEnumNet.ReaRefreshPattern;
                    break;
                case enRetriggerAction.Stop:
                    ra = RetriggerActionEnumNet.ReaStopTrigger;
                    break;
            }

            // Only the listed stimuli take the new source and action. The others keep theirs.
            foreach (int stimulusID in stimulusIDs)
            {
                triggerSource[stimulusID] = ts;
                this.retriggerAction[stimulusID] = ra;
            }
            // Pushes the stored per-stimulus values to every device through the trigger index
            // pattern.
            SetupTrigger();

        }

        /// <summary>
        /// Set the new electrode configuration
        /// </summary>
        /// <param name="selectedElectrodes"></param>
        /// <param name="artefactSuppression"></param>
        public void UpdateElectrodeConfiguration(Dictionary<int, List<InfoSite>> selectedElectrodes, Dictionary<int, SettingsStimulator.enArtefactSuppression> artefactSuppression)
        {
            // Rebuilt from scratch on each call, so electrodes no longer selected drop out and are
            // then undone on the device below.
            electrodeIDtoStimulusIDforStgA = new Dictionary<int, int>();
            electrodeIDtoStimulusIDforStgB = new Dictionary<int, int>();

            // If a site is listed under several stimuli, the first one enumerated keeps it and
            // later ones are skipped.
            foreach (int stimulusID in selectedElectrodes.Keys)
            {
                foreach (InfoSite site in selectedElectrodes[stimulusID])
                {
                    // IDs 0 to 127 belong to device A. Higher IDs go to device B, shifted by 128.
                    if (site.ID < 128)
                    {
                        if (!electrodeIDtoStimulusIDforStgA.ContainsKey(site.ID))
                        {
                            electrodeIDtoStimulusIDforStgA.Add(site.ID, stimulusID);
                        }
                    }
                    else
                    {
                        if (!electrodeIDtoStimulusIDforStgB.ContainsKey(site.ID - 128))
                        {
                            electrodeIDtoStimulusIDforStgB.Add(site.ID - 128, stimulusID);
                        }
                    }
                }
            }

            // One try covers all devices and steps. An exception, such as a stimulus missing from
            // artefactSuppression, stops the remaining work and leaves the tracking collections
            // partly updated.
            try
            {
                // rework according to the applied stimulator parameters
                foreach (CStg200xDownloadNet stg in connectedStgs)
                {
                    List<int> blankingElectrodes;
                    List<int> dedicatedElectrodes;
                    Dictionary<int, int> stimulatingElectrodes;
                    Dictionary<int, int> electrodeIDtoStimulusID;

                    // if A connect the stimulus elec with A blanking and dedicated, if B, with B...
                    if (stg.SerialNumber.EndsWith("-A"))
                    {
                        blankingElectrodes = blankingElectrodesA;
                        dedicatedElectrodes = dedicatedElectrodesA;
                        stimulatingElectrodes = stimulatingElectrodesA;
                        electrodeIDtoStimulusID = electrodeIDtoStimulusIDforStgA;
                    }
                    else
                    {
                        blankingElectrodes = blankingElectrodesB;
                        dedicatedElectrodes = dedicatedElectrodesB;
                        stimulatingElectrodes = stimulatingElectrodesB;
                        electrodeIDtoStimulusID = electrodeIDtoStimulusIDforStgB;
                    }

                    #region regarding blanking
                    // In All mode, blanking is decided per group from two facts: whether any
                    // electrode in the group is already blanked, and whether any mapped
                    // electrode's stimulus needs blanking.
                    if (BlankingMode == enBlankingMode.All)
                    {
                        // E60 and HS120 are treated as a single group of 60 or 120 electrodes.
                        // E120 is handled below as two halves.
                        if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE60Net
                        || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                        {
                            bool hasList1ElectrodeSelected = false;
                            bool hasStimElectrodeAndNoLowcutSelected = false;

                            int numElectrodes2Configure = 60;
                            if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                            {
                                numElectrodes2Configure = 120;
                            }

                            for (int electrodeIndex = 0; electrodeIndex < numElectrodes2Configure; electrodeIndex++)
                            {
                                // Once a flag is true, its check is skipped for the rest of the
                                // scan.
                                if (!hasList1ElectrodeSelected)
                                {
                                    if (blankingElectrodes.Contains(electrodeIndex))
                                    {
                                        hasList1ElectrodeSelected = true;
                                    }
                                }

                                if (!hasStimElectrodeAndNoLowcutSelected)
                                {
                                    // A stimulating electrode counts when its stimulus uses
                                    // OpenFuseSwitch or OpenFuseSwitchAndList1.
                                    if (electrodeIDtoStimulusID.ContainsKey(electrodeIndex)
                                        && (artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] == SettingsStimulator.enArtefactSuppression.OpenFuseSwitch
                                        || artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] == SettingsStimulator.enArtefactSuppression.OpenFuseSwitchAndList1))
                                    {
                                        hasStimElectrodeAndNoLowcutSelected = true;
                                    }
                                }
                            }

                            // Blanking is turned on for the whole group. Since no electrode in the
                            // group was listed, the adds cannot create duplicates.
                            if (!hasList1ElectrodeSelected && hasStimElectrodeAndNoLowcutSelected)
                            {
                                for (int electrodeIndex = 0; electrodeIndex < numElectrodes2Configure; electrodeIndex++)
                                {
                                    stg.SetBlankingEnable((uint)electrodeIndex, true);
                                    blankingElectrodes.Add(electrodeIndex);
                                }
                            }
                            else if (hasList1ElectrodeSelected && !hasStimElectrodeAndNoLowcutSelected)
                            {
                                for (int electrodeIndex = 0; electrodeIndex < numElectrodes2Configure; electrodeIndex++)
                                {
                                    stg.SetBlankingEnable((uint)electrodeIndex, false);
                                    blankingElectrodes.Remove(electrodeIndex);
                                }
                            }
                        }
                        else if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net)
                        {
                            // Group 0 covers electrodes 0 to 59 and group 1 covers 60 to 119. Each
                            // group is decided on its own, so one half can be blanked while the
                            // other is not.
                            for (int groupIndex = 0; groupIndex < 2; groupIndex++)
                            {
                                bool hasList1ElectrodeSelected = false;
                                bool hasStimElectrodeAndNoLowcutSelected = false;

                                int groupFIrstElectrodeIndex = groupIndex * 60;
                                int groupLastElectrodeIndex = 60 + groupIndex * 60;

                                for (int electrodeIndex = groupFIrstElectrodeIndex; electrodeIndex < groupLastElectrodeIndex; electrodeIndex++)
                                {
                                    if (!hasList1ElectrodeSelected)
                                    {
                                        if (blankingElectrodes.Contains(electrodeIndex))
                                        {
                                            hasList1ElectrodeSelected = true;
                                        }
                                    }

                                    if (!hasStimElectrodeAndNoLowcutSelected)
                                    {
                                        if (electrodeIDtoStimulusID.ContainsKey(electrodeIndex)
                                            && (artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] == SettingsStimulator.enArtefactSuppression.OpenFuseSwitch
                                            || artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] == SettingsStimulator.enArtefactSuppression.OpenFuseSwitchAndList1))
                                        {
                                            hasStimElectrodeAndNoLowcutSelected = true;
                                        }
                                    }
                                }

                                // Same rule as the single-group case, but applied only to this
                                // half's electrodes.
                                if (!hasList1ElectrodeSelected && hasStimElectrodeAndNoLowcutSelected)
                                {
                                    for (int electrodeIndex = groupFIrstElectrodeIndex; electrodeIndex < groupLastElectrodeIndex; electrodeIndex++)
                                    {
                                        stg.SetBlankingEnable((uint)electrodeIndex, true);
                                        blankingElectrodes.Add(electrodeIndex);
                                    }
                                }
                                else if (hasList1ElectrodeSelected && !hasStimElectrodeAndNoLowcutSelected)
                                {
                                    for (int electrodeIndex = groupFIrstElectrodeIndex; electrodeIndex < groupLastElectrodeIndex; electrodeIndex++)
                                    {
                                        stg.SetBlankingEnable((uint)electrodeIndex, false);
                                        blankingElectrodes.Remove(electrodeIndex);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Selected mode: each electrode is checked on its own, and only its own
                        // stimulus setting counts.
                        bool hasList1ElectrodeSelected = false;
                        bool hasStimElectrodeAndNoArtefactSuppressionSelected = false;

                        int numElectrodes2Configure = 60; // E60
                        if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net
                        || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                        {
                            numElectrodes2Configure = 120;
                        }

                        for (int electrodeIndex = 0; electrodeIndex < numElectrodes2Configure; electrodeIndex++)
                        {
                            // Both flags are recomputed for each electrode, so one electrode's
                            // result never carries over to the next.
                            hasList1ElectrodeSelected = blankingElectrodes.Contains(electrodeIndex);

                            // Only plain OpenFuseSwitch requests blanking here.
                            // OpenFuseSwitchAndList1 does not.
                            if (electrodeIDtoStimulusID.ContainsKey(electrodeIndex) && artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] == SettingsStimulator.enArtefactSuppression.OpenFuseSwitch)
                            {
                                hasStimElectrodeAndNoArtefactSuppressionSelected = true;
                            }
                            else
                            {
                                hasStimElectrodeAndNoArtefactSuppressionSelected = false;
                            }

                            // Blanking is turned on when it is needed and not yet set, and turned
                            // off when it is set and no longer needed. Otherwise the electrode is
                            // left alone.
                            if (!hasList1ElectrodeSelected & hasStimElectrodeAndNoArtefactSuppressionSelected)
                            {
                                stg.SetBlankingEnable((uint)electrodeIndex, true);
                                blankingElectrodes.Add(electrodeIndex);
                            }
                            else if (hasList1ElectrodeSelected && !hasStimElectrodeAndNoArtefactSuppressionSelected)
                            {
                                stg.SetBlankingEnable((uint)electrodeIndex, false);
                                blankingElectrodes.Remove(electrodeIndex);
                            }
                        }
                    }
                    #endregion

                    #region regarding dedicated stimelectrodes
                    // Dedicated electrodes should be non-buffered and short-circuited electrodes taken over for stimulation (artefact suppressed electrodes)

                    int[] dedicatedElectrodeIndicies = new int[dedicatedElectrodes.Count];
                    dedicatedElectrodes.CopyTo(dedicatedElectrodeIndicies, 0);
                    foreach (int electrodeIndex in dedicatedElectrodeIndicies)
                    {
                        // An electrode leaves dedicated mode when it is no longer mapped, or when
                        // its stimulus no longer uses Buffer or OpenFuseSwitchAndList1. It returns
                        // to buffered recording mode.
                        if (!electrodeIDtoStimulusID.ContainsKey(electrodeIndex) || (artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] != SettingsStimulator.enArtefactSuppression.Buffer && artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] != SettingsStimulator.enArtefactSuppression.OpenFuseSwitchAndList1))
                        {
                            stg.SetElectrodeMode((uint)electrodeIndex, ElectrodeModeEnumNet.ElectrodeModeRecordingBufferedNet);
                            dedicatedElectrodes.Remove(electrodeIndex);
                        }
                    }

                    // Newly mapped electrodes whose stimulus uses Buffer or OpenFuseSwitchAndList1
                    // switch to stimulate-shorting mode. The Contains check avoids sending the
                    // command twice.
                    foreach (int electrodeIndex in electrodeIDtoStimulusID.Keys)
                    {
                        if (!dedicatedElectrodes.Contains(electrodeIndex) && (artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] == SettingsStimulator.enArtefactSuppression.Buffer || artefactSuppression[electrodeIDtoStimulusID[electrodeIndex]] == SettingsStimulator.enArtefactSuppression.OpenFuseSwitchAndList1))
                        {
                            stg.SetElectrodeMode((uint)electrodeIndex, ElectrodeModeEnumNet.ElectrodeModeStimulateShortingNet);
                            dedicatedElectrodes.Add(electrodeIndex);
                        }
                    }
                    #endregion

                    #region regarding stimulation electrodes
                    // The keys are copied first, for the same reason as the dedicated list,
                    // because stimulatingElectrodes is changed inside the loop.
                    int[] stimulatingElectrodeIndicies = new int[stimulatingElectrodes.Count];
                    stimulatingElectrodes.Keys.CopyTo(stimulatingElectrodeIndicies, 0);
                    foreach (int electrodeIndex in stimulatingElectrodeIndicies)
                    {
                        if (!electrodeIDtoStimulusID.ContainsKey(electrodeIndex))
                        {
                            // Electrodes that are no longer mapped get mux 0 and are disabled.
                            stg.SetElectrodeDacMux((uint)electrodeIndex, 0, new uint[] { 0 });
                            stg.SetElectrodeEnable((uint)electrodeIndex, 0, new bool[] { false });
                            stimulatingElectrodes.Remove(electrodeIndex);
                        }
                    }

                    foreach (int electrodeIndex in electrodeIDtoStimulusID.Keys)
                    {
                        int stimulusID = electrodeIDtoStimulusID[electrodeIndex];
                        // Mux and enable are sent only for new electrodes or ones that moved to
                        // another stimulus. The mux value is the stimulus ID, so stimulus 2 gives
                        // mux 2.
                        if (!stimulatingElectrodes.ContainsKey(electrodeIndex) || stimulatingElectrodes[electrodeIndex] != stimulusID)
                        {
                            stg.SetElectrodeDacMux((uint)electrodeIndex, 0, new uint[] { (uint)stimulusID });
                            stg.SetElectrodeEnable((uint)electrodeIndex, 0, new bool[] { true });
                            stimulatingElectrodes[electrodeIndex] = electrodeIDtoStimulusID[electrodeIndex];
                        }
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
            }
        }

        #region Private methods

        /// <summary>
        /// Puts every electrode of each device back to a neutral state and empties the matching
        /// tracking collections, so later differential updates start from a known baseline.
        /// </summary>
        private void ClearElectrodeConfiguration()
        {
            try
            {
                foreach (CStg200xDownloadNet stg in connectedStgs)
                {
                    // Any adapter other than E60, including AdapterTypeNotSetNet, is treated as
                    // having 120 electrodes.
                    int electrodeMaxIndex = 120;

                    if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE60Net)
                    {
                        electrodeMaxIndex = 60;
                    }

                    uint[] muxData = new uint[electrodeMaxIndex];
                    bool[] enableData = new bool[electrodeMaxIndex];

                    // Writes zeroed arrays starting at electrode 0, giving mux 0 and disabled for
                    // the whole range in one call each.
                    stg.SetElectrodeDacMux(0, 0, muxData);
                    stg.SetElectrodeEnable(0, 0, enableData);

                    // Per electrode, blanking goes off, the amplifier protection switch goes on,
                    // and the mode returns to buffered recording.
                    for (uint electrodeIndex = 0; electrodeIndex < electrodeMaxIndex; electrodeIndex++)
                    {
                        stg.SetBlankingEnable(electrodeIndex, false);
                        stg.SetEnableAmplifierProtectionSwitch(electrodeIndex, true);
                        stg.SetElectrodeMode(electrodeIndex, ElectrodeModeEnumNet.ElectrodeModeRecordingBufferedNet);
                    }

                    // The tracking collections are cleared after the device commands, so an
                    // exception above leaves them as they were.
                    if (stg.SerialNumber.EndsWith("-A"))
                    {
                        blankingElectrodesA.Clear();
                        dedicatedElectrodesA.Clear();
                        stimulatingElectrodesA.Clear();
                        electrodeIDtoStimulusIDforStgA.Clear();
                    }
                    else
                    {
                        blankingElectrodesB.Clear();
                        dedicatedElectrodesB.Clear();
                        stimulatingElectrodesB.Clear();
                        electrodeIDtoStimulusIDforStgB.Clear();
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears stimulus n from channel n-1, and on 120-electrode adapters also from channel n+2,
        /// matching where DownloadStimulus wrote it.
        /// </summary>
        private void ClearStimulusDefinitionFromStg(int stimulusID)
        {
            try
            {
                foreach (CStg200xDownloadNet stg in connectedStgs)
                {
                    stg.ClearChannelData((uint)(stimulusID - 1));
                    if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                    {
                        stg.ClearChannelData((uint)(stimulusID + 2));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only stimuli that SetStimulus has defined are cleared.
        /// </summary>
        private void ClearStimulusDefinitionsFromStg()
        {
            foreach (int stimulusID in stimulusData.Keys)
            {
                ClearStimulusDefinitionFromStg(stimulusID);
            }
        }

        /// <summary>
        /// Same channel rule as ClearStimulusDefinitionFromStg, applied to sync memory.
        /// </summary>
        private void ClearSyncSignalFromStg(int stimulusID)
        {
            try
            {
                foreach (CStg200xDownloadNet stg in connectedStgs)
                {
                    stg.ClearSyncData((uint)(stimulusID - 1));
                    if (headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeE120Net || headStages[stg.SerialNumber] == AdapterTypeEnumNet.AdapterTypeHS120Net)
                    {
                        stg.ClearSyncData((uint)(stimulusID + 2));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Covers the same stimulus set as ClearStimulusDefinitionsFromStg, because both iterate
        /// stimulusData keys.
        /// </summary>
        private void ClearSyncSignalsFromStg()
        {
            foreach (int stimulusID in stimulusData.Keys)
            {
                ClearSyncSignalFromStg(stimulusID);
            }
        }

        /// <summary>
        /// Opens every entry in selectedUsbEntries. If any open fails, all devices opened so far
        /// are closed and false is returned.
        /// </summary>
        private bool Connect()
        {
            // Set before anything else so that poll callbacks from devices being opened are
            // processed before connected becomes true.
            connecting = true;
            try
            {
                connected = false;

                foreach (Branelor.Usb.CBranelorUsbListEntryNet device in selectedUsbEntries)
                {
                    // Each device object gets the shared poll delegate.
                    CStg200xDownloadNet stg = new Branelor.Usb.CStg200xDownloadNet(onStgPollStatus);
                    // A non-zero return means failure. Devices already added are disconnected and
                    // all identity fields are reset, so none of them stays half connected.
                    if (stg.Connect(device) != 0)
                    {
                        foreach (CStg200xDownloadNet connStg in connectedStgs)
                        {
                            connStg.Disconnect();
                        }

                        connectedStgs.Clear();
                        headStages.Clear();
                        currentDeviceName = noDevice;
                        currentVendorID = 0;
                        currentProductID = 0;
                        currentSerialNumbers.Clear();
                        currentFwVersion = noDevice;
                        currentHwVersion = noDevice;
                        return false;
                    }

                    // uint.MaxValue sets every channel bit, so all stimulation stops on a freshly
                    // opened device.
                    stg.SendStop(uint.MaxValue);
                    connectedStgs.Add(stg);
                    // AdapterTypeNotSetNet is a placeholder so headStages lookups work. The
                    // trigger maps stay empty until a head stage setter runs.
                    headStages.Add(stg.SerialNumber, AdapterTypeEnumNet.AdapterTypeNotSetNet);
                    currentVendorID = device.DeviceId.IdVendor;
                    currentProductID = device.DeviceId.IdProduct;
                    currentSerialNumbers.Add(device.SerialNumber);
                    stg.GetStgVersionInfo(ref currentFwVersion, ref currentHwVersion);

                    // These clears run inside the per-device loop over all devices added so far,
                    // so with two devices the first one is cleared again when the second is added.
                    ClearElectrodeConfiguration();
                    ClearStimulusDefinitionsFromStg();
                    ClearSyncSignalsFromStg();
                }

                // set range values from the first connected device
                Settings.CurrentRange = (long)connectedStgs[0].GetCurrentRangeInNanoAmp(0);
                Settings.CurrentResolution = connectedStgs[0].GetCurrentResolutionInNanoAmp(0);

                Settings.VoltageRange = (long)connectedStgs[0].GetVoltageRangeInMicroVolt(0);
                Settings.VoltageResolution = connectedStgs[0].GetVoltageResolutionInMicroVolt(0);

                // Stored as GetMemory() divided by 8. SetStimulus multiplies it back by 8 for its
                // size check.
                Settings.MemorySizePerChannel = (int)connectedStgs[0].GetMemory() / 8;

                connected = true;

                if (EvtLogMessage != null) EvtLogMessage(new LogMessageEventArgs("Connected to " + currentDeviceName + "."));
            }
            catch (Branelor.Usb.CUsbExceptionNet ex)
            {
                // On a USB exception, all tasks of all stimuli become Disabled, then a state event
                // and an Unknown error event are raised.
                connected = false;
                List<int> stimulusIDs = stimulusStates.Keys.ToList();
                foreach (int stimulusID in stimulusIDs)
                {
                    List<enTask> tasks = stimulusStates[stimulusID].TaskStates.Keys.ToList();
                    foreach (enTask task in tasks)
                    {
                        stimulusStates[stimulusID].TaskStates[task] = enState.Disabled;
                    }
                }
                if (EvtState != null) EvtState(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, "All stimulators disabled due to broken connection."));
                if (EvtError != null) EvtError(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
            }

            connecting = false;

            // True only if the whole try block finished.
            return connected;
        }

        /// <summary>
        /// Check for connection state
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            return connected;
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            // While set, the poll callback still updates states but raises no EvtState.
            disconnecting = true;

            try
            {
                // Stop and the clear calls run before the device list is emptied so their commands
                // reach the devices. With no devices they send nothing.
                Stop();
                ClearElectrodeConfiguration();
                ClearStimulusDefinitionsFromStg();
                ClearSyncSignalsFromStg();

                foreach (CStg200xDownloadNet stg in connectedStgs)
                {
                    stg.Disconnect();
                }

                // After this, SetupTrigger and the start and stop paths have no devices to
                // address.
                connectedStgs.Clear();
                headStages.Clear();
                selectedUsbEntries.Clear();

                // Logged before the name is reset, so the message names the device that was just
                // closed.
                if (EvtLogMessage != null) EvtLogMessage(new LogMessageEventArgs("Disconnected from " + currentDeviceName + "."));

                currentDeviceName = noDevice;
                currentVendorID = 0;
                currentProductID = 0;
                currentSerialNumbers.Clear();
            }
            catch (Branelor.Usb.CUsbExceptionNet ex)
            {
                if (EvtError != null) EvtError(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
            }

            // Runs even after a USB exception, so all tasks always end up Disabled and one state
            // event is raised.
            List<int> stimulusIDs = stimulusStates.Keys.ToList();
            foreach (int stimulusID in stimulusIDs)
            {
                List<enTask> tasks = stimulusStates[stimulusID].TaskStates.Keys.ToList();
                foreach (enTask task in tasks)
                {
                    stimulusStates[stimulusID].TaskStates[task] = enState.Disabled;
                }
            }
            if (EvtState != null) EvtState(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, "All stimulators disabled due to disconnected device."));

            connected = false;
            disconnecting = false;
        }

        private void OnUsbList_DeviceArrival(CBranelorUsbListEntryNet entry)
        {
            // Re-enumerates the device class so new devices become available to SetDevice. The
            // entry argument is not used.
            usbList.Initialize(DeviceEnumNet.E94AndE154USBdeviceClass);
        }

        private void OnUsbList_DeviceRemoval(CBranelorUsbListEntryNet entry)
        {
            // Acts only when vendor and product match and the serial is one of the connected
            // devices. Other removals are ignored.
            if (entry.DeviceId.IdVendor == currentVendorID && entry.DeviceId.IdProduct == currentProductID && currentSerialNumbers.Contains(entry.SerialNumber))
            {
                // Raised only while connected. This handler does not change connected or
                // connectedStgs.
                if (EvtError != null && connected)
                {
                    string errorMessage = entry.Product + " " + entry.SerialNumber + " has been disconnected.";
                    EvtError(new DeviceErrorArgs(DateTime.Now.Ticks, enError.ConnectionInterrupt, errorMessage));
                }

                if (EvtState != null && connected)
                {
                    // The keys are copied to lists before the loop, so values are changed without
                    // enumerating the live dictionaries.
                    List<int> stimulusIDs = stimulusStates.Keys.ToList();
                    foreach (int stimulusID in stimulusIDs)
                    {
                        List<enTask> tasks = stimulusStates[stimulusID].TaskStates.Keys.ToList();
                        foreach (enTask task in tasks)
                        {
                            stimulusStates[stimulusID].TaskStates[task] = enState.Disabled;
                        }
                    }
                    if (EvtState != null) EvtState(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, "All stimulators disabled due to broken connection."));
                }
            }
        }

        /// <summary>
        /// Copies the identity of one device into Settings. The hardware version comes from the USB
        /// entry, while the firmware version is passed in.
        /// </summary>
        private void UpdateSettings(Branelor.Usb.CBranelorUsbListEntryNet device, string fwVersion)
        {
            Settings.VendorID = (int)device.DeviceId.IdVendor;
            Settings.ProductID = (int)device.DeviceId.IdProduct;
            Settings.BCDDevice = device.DeviceId.BcdDevice;
            Settings.DeviceName = device.DeviceName;
            Settings.SerialNumber = device.SerialNumber;
            Settings.HardwareVersion = device.HwVersion;
            Settings.FirmwareVersion = fwVersion;
        }

        /// <summary>
        /// The first entry supplies vendor, product, BCD and device name. The serial is the
        /// combined string, and hardware versions are joined with "/".
        /// </summary>
        private void UpdateSettings(Branelor.Usb.CBranelorUsbListEntryNet deviceA, Branelor.Usb.CBranelorUsbListEntryNet deviceB, string fwVersion, string combindeSerialNumber)
        {
            Settings.VendorID = (int)deviceA.DeviceId.IdVendor;
            Settings.ProductID = (int)deviceA.DeviceId.IdProduct;
            Settings.BCDDevice = deviceA.DeviceId.BcdDevice;
            Settings.DeviceName = deviceA.DeviceName;
            Settings.SerialNumber = combindeSerialNumber;
            Settings.HardwareVersion = deviceA.HwVersion + "/" + deviceB.HwVersion;
            Settings.FirmwareVersion = fwVersion;
        }

        /// <summary>
        /// Device status handler. It maps trigger status slots 0 to 2 onto stimuli 1 to 3 and
        /// raises a state event. The device is not identified here, so with two devices whichever
        /// reports last sets the shared states.
        /// </summary>
        private void OnStgPollStatusCallback(uint status, StgStatusNet stgStatusNet, int[] indexList)
        {
            // Ignored unless a connection exists or Connect is under way.
            if (!connected && !connecting) return;

            uint headstageBuSCTL = (status & 0xFF000000) >> 24;

            bool hsBusCTLHasError = ((headstageBuSCTL & 0x01) >= 1) || ((headstageBuSCTL & 0x08) >= 1);

            bool hsBusCTLIsReady = ((headstageBuSCTL & 0x02) >= 1) || ((headstageBuSCTL & 0x10) >= 1);

            bool hsBusCTLIsBusy = ((headstageBuSCTL & 0x04) >= 1) || ((headstageBuSCTL & 0x20) >= 1);

            List<int> stimulating = new List<int>();
            List<int> notStimulating = new List<int>();

            // Slot 0 belongs to stimulus 1. Only the stimulating and idle statuses change the
            // state, and any other status leaves it and puts the stimulus in neither list.
            switch (stgStatusNet.TiggerStatus[0])
            {
                case Stg200xTriggerStatusEnumNet.Stg200xTriggerStateStimulatingNet:
                    stimulusStates[1].TaskStates[enTask.Stimulate] = enState.Running;
                    stimulating.Add(1);
                    break;
                case Stg200xTriggerStatusEnumNet.Stg200xTriggerStateIdleNet:
                    stimulusStates[1].TaskStates[enTask.Stimulate] = enState.Idle;
                    notStimulating.Add(1);
                    break;
            }

            // Slot 1 belongs to stimulus 2, handled the same way as slot 0.
            switch (stgStatusNet.TiggerStatus[1])
            {
                case Stg200xTriggerStatusEnumNet.Stg200xTriggerStateStimulatingNet:
                    stimulusStates[2].TaskStates[enTask.Stimulate] = enState.Running;
                    stimulating.Add(2);
                    break;
                case Stg200xTriggerStatusEnumNet.Stg200xTriggerStateIdleNet:
                    stimulusStates[2].TaskStates[enTask.Stimulate] = enState.Idle;
                    notStimulating.Add(2);
                    break;
            }

            // Slot 2 belongs to stimulus 3, handled the same way.
            switch (stgStatusNet.TiggerStatus[2])
            {
                case Stg200xTriggerStatusEnumNet.Stg200xTriggerStateStimulatingNet:
                    stimulusStates[3].TaskStates[enTask.Stimulate] = enState.Running;
                    stimulating.Add(3);
                    break;
                case Stg200xTriggerStatusEnumNet.Stg200xTriggerStateIdleNet:
                    stimulusStates[3].TaskStates[enTask.Stimulate] = enState.Idle;
                    notStimulating.Add(3);
                    break;
            }

            // True when at least one of the three stimuli reported stimulating in this callback.
            Settings.Stimulate = stimulating.Count > 0;

            // The message lists stimulus IDs, for example "Stimulation running on STG(s) 1, 3 ...
            // Idle STG(s): 2". It is suppressed while Disconnect runs.
            if (EvtState != null && !disconnecting) EvtState(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, ("Stimulation running on STG(s) " + string.Join(", ", stimulating) + " ... Idle STG(s): " + string.Join(", ", notStimulating))));

        }
        #endregion
    }
}

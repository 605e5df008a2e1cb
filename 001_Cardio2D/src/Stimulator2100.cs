/*
 * Drives one or two stimulator devices over USB. It finds them by product ID and serial number,
 * connects, and records their output ranges and per-channel memory in Settings. One-based stimulus
 * IDs are mapped onto zero-based stimulator channels according to the device family (chosen
 * through DeviceHelper) and the headstage layout stored per STG serial. SetStimulus stores a
 * pattern and builds its sideband, DownloadStimulus sends both to the devices, and Start/Stop send
 * channel bitmasks. Trigger source and retrigger action are kept per stimulus ID and pushed by
 * SetupTrigger after start-mode, headstage and download changes. Task states per stimulus are
 * reported through EvtState, mostly from the device poll callback.
 */
namespace Cardio2D {
	using Branelor.CardioFileIO;
	using Branelor.InstrumentBase;
	using Branelor.StimulationTool;
	using Branelor.Usb;
	using System;
	using System.Collections.Generic;
	using System.Linq;
 /** Stimulator2100 class serving as the main interface. Not thread safe
 */public  class Stimulator2100
 {
 #region Enums
 /** The various things we can do with the Stim Tool which also have different
 States associated with them */public enum enTask
 {
 /** Copy stimulus pattern and sideband data into the Stimulator */DownloadStimulus,
 /** Running stimulus, can be controlled via Start and Stop */Stimulate
 }
 /** States that a Stg can be in at any given time */public enum enState
 {
 /** A task is being started */Starting,
 /** STG is running the stimulus */Running,
 /** STG is stopping */Stopping,
 /** STG is ready */Idle,
 /** STG is disabled due to a broken connection or a disconnected device */Disabled
 }
 /// Ways to start the stimulator
 public enum enStartMode
 {
 /// Software start stimulus (start after command is received)
 Software,
 /** Starts after acquisition of the data has started */OnDacqStart,
 /// Hardware start, starts when sent to digital line 0
 DigitalIn0, ///Hardware start, starts when sent to digital line 1
 /// <summary>
 /// The SetStartMode* methods compare the mode against each DigitalInN member with ==, so only the
 /// member identity matters, not its numeric value. Each DigitalInN becomes that family's digital
 /// input source with the same index N.
 /// </summary>
 DigitalIn1, ///Hardware start, starts when sent to digital line 2
 DigitalIn2, ///Hardware start, starts when sent to digital line 3
 DigitalIn3, ///Hardware start, starts when sent to digital line 4
 DigitalIn4, ///Hardware start, starts when sent to digital line 5
 DigitalIn5, ///Hardware start, starts when sent to digital line 6
 DigitalIn6, ///Hardware start, starts when sent to digital line 7
 DigitalIn7, ///Hardware start, starts when sent to digital line 8
 DigitalIn8, ///Hardware start, starts when sent to digital line 9
 DigitalIn9, ///Hardware start, starts when sent to digital line 10
 DigitalIn10, ///Hardware start, starts when sent to digital line 11
 DigitalIn11, ///Hardware start, starts when sent to digital line 12
 DigitalIn12, ///Hardware start, starts when sent to digital line 13
 DigitalIn13, ///Hardware start, starts when sent to digital line 14
 DigitalIn14, ///Hardware start, starts when sent to digital line 15
 DigitalIn15, ///Hardware start, starts when sent to digital line 16
 DigitalIn16, ///Hardware start, starts when sent to digital line 17
 DigitalIn17, ///Hardware start, starts when sent to digital line 18
 DigitalIn18, ///Hardware start, starts when sent to digital line 19
 DigitalIn19, ///Hardware start, starts when sent to digital line 20
 DigitalIn20, ///Hardware start, starts when sent to digital line 21
 DigitalIn21, ///Hardware start, starts when sent to digital line 22
 DigitalIn22, ///Hardware start, starts when sent to digital line 23
 DigitalIn23, ///Hardware start, starts when sent to digital line 24
 DigitalIn24, ///Hardware start, starts when sent to digital line 25
 DigitalIn25, ///Hardware start, starts when sent to digital line 26
 DigitalIn26, ///Hardware start, starts when sent to digital line 27
 DigitalIn27, ///Hardware start, starts when sent to digital line 28
 DigitalIn28, ///Hardware start, starts when sent to digital line 29
 DigitalIn29, ///Hardware start, starts when sent to digital line 30
 DigitalIn30, ///Hardware start, starts when sent to digital line 31
 DigitalIn31
 }
 /** Ways to define what should happen when we get re-trigger events **/
 public enum enRetriggerAction
 {
 /// <summary>
 /// Each SetStartMode* method maps these values one to one onto RetriggerActionEnumNet with a
 /// switch that starts from RA_IGNORE, so a value missing from that switch ends up as ignore.
 /// </summary>
 Ignore,
 Restart,
 Stop,
 Gate
 }
 /// Errors that may occur
 public enum enError
 {
 /// If an unclassified or unexpected error occurs
 Unknown,
 /** If the device is disconnected either deliberately or due to broken
 connection */ConnectionInterrupt,
 /** If the plugin was unable to find the device */HardwareNotFound
 }
 #endregion
 #region StateEventArgs class
 /** Event argument class that contains the products state and some additional, optional information **/public class StateEventArgs: System.EventArgs
 {
 /// The time the message was generated
 public long DateTimeTick{get;}
 /// Dictionary with state values per stimulus ID
 public Dictionary<int, StimulusState> States{get;}
 /// Optional information to log
 public string Message{get;}
 /// Constructor
 public StateEventArgs(Dictionary<int, StimulusState> states, long dateTimeTick, string message)
 {
 // SetStates, SetState and the poll callback pass the live stimulusStates dictionary here rather
 // than a copy, so a handler that keeps the argument will see later state changes made through the
 // same dictionary.
 States = states;
 DateTimeTick = dateTimeTick;
 Message = message;
 }
 }
 /** Event argument class used for reporting errors **/ public class DeviceErrorArgs: System.EventArgs
 {
 /// The time the error occurred
 public long DateTimeTick{get;}
 /// The error type
 public enError Error{get;}
 /// Optional information to log
 public string Message{get;}
 /// Constructor
 public DeviceErrorArgs(long dateTimeTick, enError error, string message)
 {
 // Every call site in this class fills the tick from DateTime.Now.Ticks, so it is local time in
 // 100 ns units and not UTC.
 DateTimeTick = dateTimeTick;
 Error = error;
 Message = message;
 }
 }
 /// Class used for passing messages to the central logging facility
 public class LogMessageEventArgs: System.EventArgs
 {
 /// Optional information to log
 public string Message{get;}
 /// Constructor
 public LogMessageEventArgs(string message)
 {
 Message = message;
 }
 }
 /// Class to send sideband data to UI without needing direct access to stimulator class
 public class SideBandEventArgs: System.EventArgs
 {
 /// StimulusID
 public int StimulusID{get;}
 /// Sideband as passed into the system
 public List<DataPoint> UnrolledSideBand{get;}
 /// Constructor
 public SideBandEventArgs(int stimulusID, List<DataPoint> unrolledSideBand)
 {
 // SetStimulus builds this list by unrolling the sideband on the preview channel. It is empty when
 // no device is connected or no preview channel could be chosen.
 StimulusID = stimulusID;
 UnrolledSideBand = unrolledSideBand;
 }
 }
 /// Class to send stimulus pattern to UI without needing direct access to Stimulator class
 public class StimulusPatternEventArgs: System.EventArgs
 {
 /// StimulusID
 public int StimulusID{get;}
 /// StimulusPattern as passed into the system
 public List<DataPoint> UnrolledStimulusPattern{get;}
 /// Constructor
 public StimulusPatternEventArgs(int stimulusID, List<DataPoint> unrolledStimulusPattern)
 {
 // The pattern list is the device's unrolled form of stimulusData, produced by PrepareData with
 // the current output destination, and not the DataPoint list given to SetStimulus.
 StimulusID = stimulusID;
 UnrolledStimulusPattern = unrolledStimulusPattern;
 }
 }
 #endregion

 #region Notification event handlers per stimulus instance
 /// <summary>
 /// Placeholder for the device name and the version strings while nothing is connected; Connect and
 /// Disconnect write it back when they reset the device identity.
 /// </summary>
 private const string noDevice = "N/A";

 /// <summary>
 /// These flags gate OnStgPollStatusCallback. Callbacks are handled while connected or while
 /// Connect is still running, and no state event is raised while disconnecting is set.
 /// </summary>
 private bool connected = false;
 private volatile bool connecting = false;
 private volatile bool disconnecting = false;

 /// Event to carry state change batches
 public event Action < StateEventArgs > EvtState;
 /** Event that is called by the Stimulus Function upon improper initialization
 or other error **/public event Action < DeviceErrorArgs > EvtError;
 /** Event used by the Connect and Disconnect functions to inform the host
 about these events **/ public event Action < LogMessageEventArgs > EvtLogMessage;
 /// Event to signal that the sideband data has changed
 public event Action < SideBandEventArgs > EvtSideBand;
 /// Event to signal that the stimulus pattern has changed
 public event Action < StimulusPatternEventArgs > EvtStimulusPattern;
 /// Bit of the sideband used for the sync channel
 public int SideBandBitForSyncChannel
 {
 // Exposes the constant 7; SetStimulus turns a sync marker of value 1 into 1 << 7 = 128 so the
 // sync channel lands on this bit of the sideband word.
 get { return sideBandBitForSyncChannel; }
 }
 /// Property containing current device settings
 public PropertyStimulate2100 Settings{get;}

 /// Public blanking mode
 internal enBlankingMode BlankingMode
 {
 // UpdateElectrodeConfiguration reads this: All blanks whole electrode blocks according to the
 // family rules, while Selected blanks only the electrodes whose stimulus uses a disconnect-type
 // suppression.
 get { return blankingMode; }
 set { blankingMode = value; }
 }

 #endregion
 #region User instance state - device that was passed to SetDevice (without connecting to it yet), actual connection handles, relevant settings

 // useful constants
 private const int sideBandBitForSyncChannel = 7;
 /// <summary>
 /// The three current constants, or the three voltage constants in voltage mode, are passed to
 /// CreateSideband. The largest of each set (20 for current, 2000 for voltage) is the trailing zero
 /// time that AddExtraTimeForPostStimulusSwitchHandling makes sure the sideband ends with.
 /// </summary>
 private const uint bit0current = 20u;
 private const uint bit3current = 0u;
 private const uint bit4current = 20u;
 private const uint bit0voltage = 2000u;
 private const uint bit3voltage = 800u;
 private const uint bit4voltage = 40u;

 /// Blanking Mode
 internal enum enBlankingMode
 {
 All = 0, Selected = 1
 }

 /// <summary>
 /// Set to All by the constructor; changed only through the internal BlankingMode property.
 /// </summary>
 private enBlankingMode blankingMode;

 // currently connected device
 private Branelor.Usb.VendorIdEnumNet currentVendorID;
 private Branelor.Usb.ProductIdEnumNet currentProductID;
 private Branelor.Usb.DeviceIdNet currentDeviceID;
 private string currentDeviceName = noDevice;
 private string currentFwVersion;
 private string currentHwVersion;
 /// <summary>
 /// OnUsbList_DeviceRemoval looks up removed devices by these serials; Connect adds one per opened
 /// STG.
 /// </summary>
 private List<string> currentSerialNumbers = new List<string>();

 // map for stimulus triggers which are linear in "trigger space"
 // STG output channel numbers (0 ... 8)/sync STG
 private Dictionary<string, uint[]> triggerToChannelMap = new Dictionary<string, uint[]>();
 private Dictionary<string, uint[]> triggerToSyncMap = new Dictionary<string, uint[]>();

 // Dictionary to save trigger sources and retrigger actions for each stimulator ID
 private Dictionary<int, TriggerSourceEnumNet> triggerSource = new Dictionary<int, TriggerSourceEnumNet>();
 private Dictionary<int, RetriggerActionEnumNet> retriggerAction = new Dictionary<int, RetriggerActionEnumNet>();
// interface to device
 private CBranelorUsbListNet usbList = new CBranelorUsbListNet(Branelor.Usb.DeviceEnumNet.BRANELOR_ALL_DEVICES);
 // connected devices
 private List < CBranelorUsbListEntryNet > selectedUsbEntries = new List < CBranelorUsbListEntryNet >();
 /// <summary>
 /// Filled by Connect in the same order as selectedUsbEntries: one STG for SetDevice, two for
 /// SetDevices. Indexing [0] elsewhere relies on that order.
 /// </summary>
 private List < CStg200xDownloadNet > connectedStgs = new List < CStg200xDownloadNet >();

 /// <summary>
 /// Built by UpdateElectrodeConfiguration per STG serial. Each of the four arrays is
 /// electrodeBlocksCount long, and DownloadElectrodeConfiguration sends them to the STG with the
 /// matching serial.
 /// </summary>
 private readonly Dictionary<string, (bool[] blankingEnable, ElectrodeModeEnumNet[] electrodeMode, ElectrodeDacMuxEnumNet[] dacMux, bool[] electrodeEnable)> electrodeConfiguration = new Dictionary<string, (bool[] blankingEnable, ElectrodeModeEnumNet[] electrodeMode, ElectrodeDacMuxEnumNet[] dacMux, bool[] electrodeEnable)>();

 /// Dictionary containing the current state per stimulus ID
 private Dictionary<int, StimulusState> stimulusStates = new Dictionary<int, StimulusState>();

 // content of windows "combo-box" information (MEA layout) per head-stage
 private Dictionary<string, SortedDictionary<int, enMEAConnector>> headStageConfiguration = new Dictionary<string, SortedDictionary<int, enMEAConnector>>();

 // save the current stimulus details
 private Dictionary<int, int[]> stimulusData = new Dictionary<int, int[]>();
 /// <summary>
 /// stimulusData and stimulusDurations are parallel arrays per stimulus ID. Entry i is an amplitude
 /// and its duration, both taken from the same DataPoint in SetStimulus, so the two arrays always
 /// have equal length.
 /// </summary>
 private Dictionary<int, ulong[]> stimulusDurations = new Dictionary<int, ulong[]>();
 /// <summary>
 /// Sideband built by SetStimulus. When no device is connected or CreateSideband throws, it holds a
 /// default SidebandData instead.
 /// </summary>
 private Dictionary<int, CStimulusFunctionNet.SidebandData> sideBands = new Dictionary<int, CStimulusFunctionNet.SidebandData>();
 /// <summary>
 /// DownloadStimulus refuses an ID whose value is false. An ID that has no entry at all is still
 /// downloaded.
 /// </summary>
 private Dictionary<int, bool> stimDefFitsMemory = new Dictionary<int, bool>();

 #endregion

 #region Public methods and properties


 /** Constructor to perform one-time initialization (if required) Can not use any methods during creation because this may cause
 recursion
 */public Stimulator2100()
 {
 // Settings must exist before anything else, because SetDevice, Connect and SetStimulus read and
 // write it.
 Settings = new PropertyStimulate2100();
 BlankingMode = enBlankingMode.All;
// Install USB notifications callback functions.
 usbList.DeviceArrival += OnUsbList_DeviceArrival;
 // Only the removal handler acts; the arrival handler is empty, so plugging a device in has no
 // effect until SetDevice is called.
 usbList.DeviceRemoval += OnUsbList_DeviceRemoval;
 }
 /// Function to set the device this instance controls
 public bool SetDevice(ProductIdEnumNet productID, string serialNumber)
 {
 // Releases whatever was connected before and marks all states Disabled. With nothing connected,
 // Stop and the clear loops have no STGs to work on.
 Disconnect();
 selectedUsbEntries.Clear();
 CBranelorUsbListEntryNet[] deviceList = usbList.GetUsbListEntries();
 foreach(CBranelorUsbListEntryNet d in deviceList)
 {
 // A match needs the vendor ID, the product ID and the exact serial. The loop stops at the first
 // match, so the list can hold at most one entry afterwards.
 if((int)d.DeviceId.IdVendor == (int)VendorIdEnumNet.USB_VENDER_ID_BRANELOR && d.DeviceId.IdProduct == productID && d.SerialNumber == serialNumber)
 {
 selectedUsbEntries.Add(d);
 // The name is set before connecting so Connect's log message can use it; a failed Connect puts it
 // back to "N/A".
 currentDeviceName = d.DeviceName + " " + serialNumber;
 break;
 }
 }
 
 // A count of zero here means the device is not in the USB list.
 if(selectedUsbEntries.Count != 1)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.HardwareNotFound, "Could not find specified STG."));
 return false;
 }

 // Stimulus states and default trigger tables must exist before Connect, because its error path
 // calls SetStates and later SetupTrigger looks up triggerSource per stimulus ID.
 InitStateSourceAndTrigger(selectedUsbEntries[0].DeviceId);
 bool connected = Connect();
 if(connected)
 {
 // Settings get the USB descriptor data plus the firmware version that Connect read from the
 // device.
 UpdateSettings(selectedUsbEntries[0], currentFwVersion);
 return true; //success
 }

 // On a failed connection, Settings and the selection are reset so they do not describe a device
 // that is not open.
 selectedUsbEntries.Clear();
 Settings.Reset();
 return false; // failure
 }
 /// Function to set the devices (STG1->STGA)&(STG2->STGB) this instance controls
 public bool SetDevices(ProductIdEnumNet productID, string serialNumberA, string serialNumberB, string combinedSerialNumber)
 {
 Disconnect();
 selectedUsbEntries.Clear();
 CBranelorUsbListEntryNet[] deviceList = usbList.GetUsbListEntries();
 foreach(CBranelorUsbListEntryNet d in deviceList)
 {
 // An entry is accepted if it matches either serial. Which entry comes first depends on USB list
 // order, not on A/B, and the loop stops once two have been added.
 if((int)d.DeviceId.IdVendor == (int)VendorIdEnumNet.USB_VENDER_ID_BRANELOR && d.DeviceId.IdProduct == productID)
 {
 if(d.SerialNumber == serialNumberA || d.SerialNumber == serialNumberB)
 {
 selectedUsbEntries.Add(d);
 if(selectedUsbEntries.Count == 2)
 {
 currentDeviceName = d.DeviceName + " " + combinedSerialNumber;
 break;
 }
 }
 }
 }
 
 // Both STGs must be present. With only one found, nothing is connected and the partial selection
 // is discarded.
 if(selectedUsbEntries.Count != 2)
 {
 selectedUsbEntries.Clear();
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.HardwareNotFound, "Could not find specified STGs."));
 return false;
 }
 // Stimulus IDs and default triggers are derived from the first entry only; both entries passed
 // the same product ID check.
 InitStateSourceAndTrigger(selectedUsbEntries[0].DeviceId);
 bool result = Connect();
 if(result)
 {
 // Descriptor fields come from the first entry, and the hardware version becomes "hwA/hwB" from
 // both entries in list order.
 UpdateSettings(selectedUsbEntries[0], selectedUsbEntries[1], currentFwVersion, combinedSerialNumber);
 return true;
 }
 selectedUsbEntries.Clear();
 Settings.Reset();
 return false;
 }
 /// Function to disconnect from the device in use
 public void SetNoDevice()
 {
 // Unlike SetDevice, Disconnect runs only when connected, but the selection and Settings are
 // cleared in either case.
 if(IsConnected())
 Disconnect();
 selectedUsbEntries.Clear();
 Settings.Reset();
 }
 /// Function to prepare trigger to channel maps
 private void PrepareTriggerChannelMaps()
 {
 // Both maps are emptied first, so a serial that is no longer connected does not keep an old mask.
 triggerToChannelMap.Clear();
 triggerToSyncMap.Clear();
 
 for(int i = 0; i < connectedStgs.Count; ++i)
 {
 // Requires a headStageConfiguration entry for every connected STG; Connect adds one with a
 // placeholder connector at index 0.
 int[] stimulatorIDs = GetMaxAvailableStimulatorIDsForDevice(connectedStgs[i].GetDeviceId(), headStageConfiguration[connectedStgs[i].SerialNumber]);
 uint[] channels = new uint[stimulatorIDs.Length];
 uint[] syncChannels = new uint[stimulatorIDs.Length];
 for(int j = 0; j < stimulatorIDs.Length; ++j)
 {
 // The IDs are 0..count-1, so each ID indexes its own slot. For example, six IDs from a
 // two-headstage connector give masks 1, 2, 4, 8, 16, 32.
 channels[stimulatorIDs[j]] = (uint)(1 << stimulatorIDs[j]);
 syncChannels[stimulatorIDs[j]] = (uint)(1 << stimulatorIDs[j]);
 }
 triggerToChannelMap[connectedStgs[i].SerialNumber] = channels;
 triggerToSyncMap[connectedStgs[i].SerialNumber] = syncChannels;
 }
 }
 /// Function to setup the trigger on the connected Stgs
 private void SetupTrigger()
 {
 // Pushes the trigger tables to every STG. Errors are reported through EvtError per call, and the
 // loop continues with the next stimulator or STG.
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 DeviceIdNet deviceId = connectedStg.GetDeviceId();
 int[] stimulatorIDs = GetMaxAvailableStimulatorIDsForDevice(deviceId, headStageConfiguration[connectedStg.SerialNumber]);
 uint[] pulseDurationInMicroSecs = new uint[stimulatorIDs.Length];
 for(int j = 0; j < stimulatorIDs.Length; j++)
 {
 // One duration of 1 per stimulator ID.
 pulseDurationInMicroSecs[j] = 1; // trigger always on
 }
 uint[] channelSet = triggerToChannelMap[connectedStg.SerialNumber];
 uint[] syncChannelSet = triggerToSyncMap[connectedStg.SerialNumber];

 try
 {
 connectedStg.SetupTrigger(0, channelSet, syncChannelSet, pulseDurationInMicroSecs);
 }
 catch(Exception ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 
 // stgIDs holds the stimulators usable with the present headstages; IDs in the full range but not
 // in this list are parked below with a family default source and RA_IGNORE on both retrigger
 // arguments.
 int[] stgIDs = GetStg2100AvailableStimulatorIDsForDevice(deviceId, headStageConfiguration[connectedStg.SerialNumber]);
 foreach(int i in stimulatorIDs)
 {
 if(!stgIDs.Contains(i))
 {
 try
 {
 // Taken together, these conditions give TS_NONE to an unavailable stimulator on the
 // IsMea2100OrMea2100Lite family and on unknown families, and SCU_TS_ON_DACQ_SYNC on the two
 // SCU-style families.
 if(DeviceHelper.IsMea2100OrMea2100Lite(deviceId))
 connectedStg.SetTriggerSource((uint)i, TriggerSourceEnumNet.TS_NONE);
 if(DeviceHelper.IsMe2100OrMea2100Mini(deviceId))
 connectedStg.SetTriggerSource((uint)i, TriggerSourceEnumNet.SCU_TS_ON_DACQ_SYNC);
 else if(DeviceHelper.IsMea2100_256(deviceId))
 connectedStg.SetTriggerSource((uint)i, TriggerSourceEnumNet.SCU_TS_ON_DACQ_SYNC);
 else
 connectedStg.SetTriggerSource((uint)i, TriggerSourceEnumNet.TS_NONE);
 connectedStg.SetupRetriggerMode((sbyte)i, RetriggerActionEnumNet.RA_IGNORE, RetriggerActionEnumNet.RA_IGNORE);
 }
 catch(CUsbExceptionNet ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 // Every stimulator in the full range also gets the stored source of its stimulus ID. For example,
 // on the IsMea2100OrMea2100Lite family stimulator 4 maps to 4 % 3 + 1 = 2, the same ID as
 // stimulator 1.
 int stimulusID = GetStimulusIDForStimulatorID(deviceId, i);
 if(stimulusID >= 0)
 {
 try
 {
 TriggerSourceEnumNet trigSource = triggerSource[stimulusID];
 if(DeviceHelper.IsMea2100OrMea2100Lite(deviceId))
 {
 // triggerSource is shared by both STGs, and SetStartModeMea2100 stores the value chosen for the
 // last STG. This swap converts it per unit: on "-A" a DACQ-sync source becomes digital input 0,
 // on "-B" digital input 0 becomes DACQ-sync. This is the same split that OnDacqStart uses there.
 if(connectedStg.SerialNumber.EndsWith("-A") && trigSource == TriggerSourceEnumNet.TS_ON_DACQ_SYNC_HIGH)
 trigSource = TriggerSourceEnumNet.TS_DIGIN_0_HIGH;
 else if(connectedStg.SerialNumber.EndsWith("-B") && trigSource == TriggerSourceEnumNet.TS_DIGIN_0_HIGH)
 trigSource = TriggerSourceEnumNet.TS_ON_DACQ_SYNC_HIGH;
 }
 connectedStg.SetTriggerSource((uint)i, trigSource);
 // The first retrigger argument comes from the stored action for the stimulus; the second is fixed
 // at RA_IGNORE.
 connectedStg.SetupRetriggerMode((sbyte)i, retriggerAction[stimulusID], RetriggerActionEnumNet.RA_IGNORE);
 }
 catch(CUsbExceptionNet ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 }
 }
 }
 /// <summary>
 /// Sets the layout of a single STG. The serial must be that of the first connected STG, otherwise
 /// nothing changes and false is returned.
 /// </summary>
 public bool SetHeadstageConfiguration(string serialNumber, SortedDictionary<int, enMEAConnector> meaConnectors)
 {
 
 if(connectedStgs.Count > 0 && connectedStgs[0].SerialNumber == serialNumber)
 {
 headStageConfiguration[serialNumber] = meaConnectors;
 // The device's electrodes are reset before the channel maps and triggers are rebuilt for the new
 // layout; any earlier UpdateElectrodeConfiguration must be repeated.
 ClearElectrodeConfiguration();
 PrepareTriggerChannelMaps();
 SetupTrigger();
 return true;
 }
 return false;
 }
 public bool SetHeadstageConfigurations(string serialNumberA, SortedDictionary<int, enMEAConnector> meaConnectorsA, string serialNumberB, SortedDictionary<int, enMEAConnector> meaConnectorsB)
 {
 if(connectedStgs.Count > 1)
 {
 // The two serials are accepted in either order relative to connectedStgs, and each layout is
 // stored under its own serial.
 if((connectedStgs[0].SerialNumber == serialNumberA && connectedStgs[1].SerialNumber == serialNumberB) ||
 (connectedStgs[0].SerialNumber == serialNumberB && connectedStgs[1].SerialNumber == serialNumberA))
 {
 headStageConfiguration[serialNumberA] = meaConnectorsA;
 headStageConfiguration[serialNumberB] = meaConnectorsB;
 PrepareTriggerChannelMaps();
 SetupTrigger();
 return true;
 }
 }
 return false;
 }
 
 /// Function to trigger start
 public void Start()
 {
 // Starts every stimulus ID the device family offers; without a device it does nothing.
 if(connectedStgs != null && connectedStgs.Count > 0)
 Start(DeviceHelper.GetStg2100StimulusIDs(currentDeviceID).ToList());
 }
 /// Function to trigger start of stimulus ids
 public void Start(List<int> stimulusIDs)
 {
 // One mask per STG. The bits of every stimulator mapped to each requested stimulus are added. For
 // example, with a two-headstage connector stimulus 2 gives stimulators 1 and 4, so the mask is 2
 // + 16 = 18. Bits are added rather than OR-ed, so the list must not repeat an ID.
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 uint channels = 0x0;
 
 foreach(int stimulusID in stimulusIDs)
 {
 int[] stimulatorIDs = GetStimulatorIDsForStimulusID(connectedStg.GetDeviceId(), headStageConfiguration[connectedStg.SerialNumber], stimulusID);
 foreach(int stimulatorID in stimulatorIDs)
 channels += (byte)(1 << stimulatorID);
 }
 try
 {
 // A failing STG is reported and the next one is still started, so two STGs can end up in
 // different run states.
 connectedStg.SendStart(channels);
 }
 catch(Exception ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 }
 /// Function to trigger the stop methode
 public void Stop()
 {
 // Mirrors Start(): stops every stimulus ID of the current family, and does nothing without a
 // device.
 if(connectedStgs != null && connectedStgs.Count > 0)
 Stop(DeviceHelper.GetStg2100StimulusIDs(currentDeviceID).ToList());
 }
 /// Function to trigger stop of stimulus ids
 public void Stop(List<int> stimulusIDs)
 {
 // Builds the same per-STG bitmask as Start(List) and sends it as a stop; the same no-repeat rule
 // for IDs applies.
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 uint channels = 0x0;
 foreach(int stimulusID in stimulusIDs)
 {
 int[] stimulatorIDs = GetStimulatorIDsForStimulusID(connectedStg.GetDeviceId(), headStageConfiguration[connectedStg.SerialNumber], stimulusID);
 foreach(int stimulatorID in stimulatorIDs)
 channels += (byte)(1 << stimulatorID);
 }
 try
 {
 connectedStg.SendStop(channels);
 }
 catch(Exception ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 }
 /// Function to set the state of all tasks of all stimuli
 private void SetStates(enState state, bool notify, string eventMessage)
 {
 // Keys are copied with ToList before writing so that the dictionary is not modified while its key
 // collection is being enumerated.
 foreach(StimulusState st in stimulusStates.Values)
 {
 foreach(enTask task in st.TaskStates.Keys.ToList())
 {
 st.TaskStates[task] = state;
 }
 }
 if(notify)
 EvtState?.Invoke(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, eventMessage));
 }

 /// Function to set the state of one task of one stimulus
 private void SetState(int id, enTask task, enState state, bool notify, string eventMessage)
 {
 // Unknown stimulus IDs or tasks are ignored silently and no event is raised for them.
 if(stimulusStates.ContainsKey(id) && stimulusStates[id].TaskStates.ContainsKey(task))
 {
 stimulusStates[id].TaskStates[task] = state;

 if(notify)
 EvtState?.Invoke(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, eventMessage));
 }
 }
 /// Function to download the stimulus to the stimulator
 public bool DownloadStimulus(int stimulusID)
 {
 // Only an explicit false from SetStimulus's memory check blocks the download. An ID that
 // SetStimulus never saw continues but sends nothing.
 if(stimDefFitsMemory.TryGetValue(stimulusID, out bool fitsMemory) && fitsMemory == false)
 return false; // stimdef is too large to fit mem on stg
 
 // Listeners see Starting before any device traffic and Idle afterwards, whatever the outcome.
 SetState(stimulusID, enTask.DownloadStimulus, enState.Starting, true, "Downloading stimulus data to STG.");
 // Old channel and sync data for this stimulus are cleared first, so a shorter new pattern does
 // not leave old samples behind.
 ClearStimulusDefinitionFromStg(stimulusID);
 ClearSyncSignalFromStg(stimulusID);
 STG_DestinationEnumNet stg_destination;
 bool success = true;

 // The output destination follows StgMode: channel output in current mode, DOUT otherwise. The
 // sideband always goes to STG_DEST_CHANNEL_DIG.
 if(Settings.StgMode == PropertyStimulate2100.enStgMode.Current)
 stg_destination = STG_DestinationEnumNet.STG_DEST_CHANNEL;
 else
 stg_destination = STG_DestinationEnumNet.STG_DEST_DOUT;
 
 // Only download if we have a valid stimulus
 if(stimulusData.ContainsKey(stimulusID) && stimulusData[stimulusID].Length > 0)
 {
 // The device mode is set per STG before its data is sent; each mapped stimulator then gets the
 // pattern and the sideband.
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 try
 {
 if(Settings.StgMode == PropertyStimulate2100.enStgMode.Current)
 connectedStg.SetCurrentMode();
 else
 connectedStg.SetVoltageMode();
 
 int[] stimulatorIDs = GetStimulatorIDsForStimulusID(connectedStg.GetDeviceId(), headStageConfiguration[connectedStg.SerialNumber], stimulusID);
 foreach(int stimulatorID in stimulatorIDs)
 {
 // the current (or voltage) provided by the stimulus instance:
 // stimulusData[stimulusID] ... in μA resolution
 // stimulusDurations[stimulusID] ... in μs resolution
 // stgMode (Voltage, Current)
 // destination for the current and the sideband (synchronization signal)
 connectedStg.PrepareAndSendData((uint)stimulatorID, stimulusData[stimulusID], stimulusDurations[stimulusID], stg_destination);
 // the sideband information (blanking signal)
 connectedStg.PrepareAndSendData((uint)stimulatorID, sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration, STG_DestinationEnumNet.STG_DEST_CHANNEL_DIG);
 }
 }
 catch(Exception ex)
 {
 // One STG failing marks the whole download failed, but the remaining STGs are still sent data.
 success = false;
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 }
 // Triggers are applied again after the download, so the stored source and retrigger settings hold
 // for the freshly written channels.
 SetupTrigger();
 // The state returns to Idle even on failure; callers must look at the return value to detect
 // errors.
 SetState(stimulusID, enTask.DownloadStimulus, enState.Idle, true, "Downloading stimulus data to STG.");
 return success;
 }
 /// Function to set the stimulus patterns
 public void SetStimulus(int stimulusID, List<DataPoint> stimulusPattern, List<DataPoint> blankingMarker, List<DataPoint> syncSignal, bool infiniteLoop)
 {
 // save the data required to recreate the stimulus
 stimulusData[stimulusID] = new int[stimulusPattern.Count];
 stimulusDurations[stimulusID] = new ulong[stimulusPattern.Count];
 for(int i = 0; i < stimulusPattern.Count; ++i)
 {
 stimulusData[stimulusID][i] = stimulusPattern[i].Value;
 stimulusDurations[stimulusID][i] = (ulong)stimulusPattern[i].Time;
 }

 // The sideband arrays are sized by syncSignal; blankingMarker is indexed in the same loop and
 // must have at least that many entries.
 int[] syncData = new int[syncSignal.Count];
 int[] blankData = new int[syncSignal.Count];
 ulong[] durationData = new ulong[syncSignal.Count];
 for(int i = 0; i < syncSignal.Count; ++i)
 {
 // A sync entry of value 1 with nonzero time becomes 128 (bit 7). Zero-duration entries and other
 // values are copied unchanged, which keeps markers such as -1 intact.
 if(syncSignal[i].Time != 0 && syncSignal[i].Value == 1)
 syncData[i] = 1 << sideBandBitForSyncChannel;
 else
 syncData[i] = syncSignal[i].Value;

 blankData[i] = blankingMarker[i].Value;
 durationData[i] = (ulong)syncSignal[i].Time;
 }

 
 // Channel used only for the UI previews. With no device it stays -1, which skips both previews.
 // On the IsMe2100OrMea2100Mini family it is twice the first homogeneous headstage index, for
 // example headstage 1 gives channel 2; if no headstage is found it stays -1. Other families use
 // 0.
 int stgChannel = -1;
 if(connectedStgs.Count > 0)
 {
 if(DeviceHelper.IsMe2100OrMea2100Mini(connectedStgs[0].GetDeviceId()))
 {
 List<int> availableHeadstages = DeviceHelper.GetHomogeneousScuConnectedHeadstageIndexes(new CSCUFunctionNet(connectedStgs[0]), connectedStgs[0].GetDeviceId());
 if(availableHeadstages.Count > 0)
 stgChannel = availableHeadstages[0] * 2;
 }
 else
 stgChannel = 0;
 }

 STG_DestinationEnumNet stg_destination;
 if(Settings.StgMode == PropertyStimulate2100.enStgMode.Current)
 {
 stg_destination = STG_DestinationEnumNet.STG_DEST_CHANNEL;

 if(connectedStgs.Count > 0)
 {
 try
 {
 // Endless stimuli get loop markers instead of padding. Otherwise the sideband is padded to end
 // with max(20, 0, 20) = 20 zero time units.
 if(infiniteLoop)
 AddInfiniteLoopMarkers(ref blankData, ref syncData, ref durationData);
 else
 {
 ulong extraTime = Math.Max(Math.Max(bit0current, bit3current), bit4current);
 AddExtraTimeForPostStimulusSwitchHandling(connectedStgs[0].Stimulus, stgChannel, stg_destination, ref blankData, ref syncData, ref durationData, extraTime);
 }
 // Only the first STG builds the sideband; the same SidebandData is later sent to every STG by
 // DownloadStimulus.
 sideBands[stimulusID] = connectedStgs[0].Stimulus.CreateSideband(blankData, syncData, durationData, bit0current, bit3current, bit4current);
 }
 catch(CUsbExceptionNet ex)
 {
 // add a default - all zero sideband
 sideBands[stimulusID] = new CStimulusFunctionNet.SidebandData();
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 else
 {
 // add a default - all zero sideband
 sideBands[stimulusID] = new CStimulusFunctionNet.SidebandData();
 }
 }
 else
 {
 // Voltage mode: pattern data goes to DOUT, and the padding is max(2000, 800, 40) = 2000.
 stg_destination = STG_DestinationEnumNet.STG_DEST_DOUT;

 if(connectedStgs.Count > 0)
 {
 try
 {
 if(infiniteLoop)
 AddInfiniteLoopMarkers(ref blankData, ref syncData, ref durationData);
 else
 {
 ulong extraTime = Math.Max(Math.Max(bit0voltage, bit3voltage), bit4voltage);
 AddExtraTimeForPostStimulusSwitchHandling(connectedStgs[0].Stimulus, stgChannel, stg_destination, ref blankData, ref syncData, ref durationData, extraTime);
 }
 sideBands[stimulusID] = connectedStgs[0].Stimulus.CreateSideband(blankData, syncData, durationData, bit0voltage, bit3voltage, bit4voltage);
 }
 catch(CUsbExceptionNet ex)
 {
 // add a default - all zero sideband
 sideBands[stimulusID] = new CStimulusFunctionNet.SidebandData();
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 else
 {
 // add a default - all zero sideband
 sideBands[stimulusID] = new CStimulusFunctionNet.SidebandData();
 }
 }
 // Size estimate: 64 per duration entry plus 32 per value. For example, 100 pattern points give
 // 100 × 64 + 100 × 32 = 9600, and the sideband adds its own. The total must not exceed
 // MemorySizePerChannel × 8 or the stimulus is marked too large.
 stimDefFitsMemory[stimulusID] = true;
 int totalChSize = stimulusDurations[stimulusID].Length * 64 + stimulusData[stimulusID].Length * 32;
 int totalSideBandChSize = sideBands[stimulusID].Duration.Length * 64 + sideBands[stimulusID].Sideband.Length * 32;
 int preservedMem = Settings.MemorySizePerChannel * 8; // 8 STG's
 if(totalChSize + totalSideBandChSize > preservedMem)
 stimDefFitsMemory[stimulusID] = false; // mem overflow
 //send sideband to the UI
 System.Action < SideBandEventArgs > evtSideBand = EvtSideBand;

 if(evtSideBand != null)
 {
 List<DataPoint> blankingUnrolled = new List<DataPoint>();
 // The event is raised even when no preview can be built; listeners then get an empty list.
 if(connectedStgs.Count > 0 && stgChannel != -1)
 {
 try
 {
 CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData sidebandStimulusDeviceData = connectedStgs[0].Stimulus.PrepareData(stgChannel, sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration, STG_DestinationEnumNet.STG_DEST_CHANNEL_DIG);
 for(int i = 0; i < sidebandStimulusDeviceData.UnrolledAmplitude.Length; ++i)
 {
 // Each unrolled sample becomes a DataPoint with the duration as its time and the amplitude as its
 // value.
 blankingUnrolled.Add(new DataPoint((long)sidebandStimulusDeviceData.UnrolledDuration[i], sidebandStimulusDeviceData.UnrolledAmplitude[i]));
 }
 }
 catch(CUsbExceptionNet ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }

 evtSideBand.Invoke(new SideBandEventArgs(stimulusID, blankingUnrolled));
 }
 // send stim def to the UI
 System.Action < StimulusPatternEventArgs > evtStimulusPattern = EvtStimulusPattern;

 // Same pattern as the sideband preview, but the stimulus is unrolled with the current output
 // destination.
 if(evtStimulusPattern != null)
 {
 List<DataPoint> stimulusUnrolled = new List<DataPoint>();
 if(connectedStgs.Count > 0 && stgChannel != -1)
 {
 try
 {
 CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData stimulusDeviceData = connectedStgs[0].Stimulus.PrepareData(stgChannel, stimulusData[stimulusID], stimulusDurations[stimulusID], stg_destination);
 for(int i = 0; i < stimulusDeviceData.UnrolledAmplitude.Length; ++i)
 {
 stimulusUnrolled.Add(new DataPoint((long)stimulusDeviceData.UnrolledDuration[i], stimulusDeviceData.UnrolledAmplitude[i]));
 }
 }
 catch(CUsbExceptionNet ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }

 evtStimulusPattern.Invoke(new StimulusPatternEventArgs(stimulusID, stimulusUnrolled));
 }
 }
 /// Function to append an extra time marker to the sideband information, so that the sideband ends with a zero value lasting at least the extra time
 private void AddExtraTimeForPostStimulusSwitchHandling(CStimulusFunctionNet stimulusFunctionNet, int stgChannel, STG_DestinationEnumNet destination, ref int[] blankData, ref int[] syncData, ref ulong[] sideBandDuration, ulong extraTime)
 {
 // Nothing to pad when any of the arrays is empty.
 if(blankData.Length == 0 || syncData.Length == 0 || sideBandDuration.Length == 0)
 return;
 if(blankData.Last() < 0 || syncData.Last() < 0) // if last blanking data < 0 then stim is already on infinite loop
 return;

 // Only the blanking data is unrolled here; the trailing zero time is measured on it and applied
 // to all three arrays.
 CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData sidebandStimulusDeviceData = stimulusFunctionNet.PrepareData(stgChannel, blankData, sideBandDuration, destination);

 // Check if the sideband already ends with a zero value lasting the extra time
 ulong totalDurationZeroValue = 0;
 // Walks backwards while the amplitude is zero, summing durations. For example, with extraTime 20
 // and trailing zeros of 5 and 8 (13), one entry of 7 is appended. With 20 or more already
 // present, nothing is appended.
 for(int i = sidebandStimulusDeviceData.UnrolledAmplitude.Length - 1; i >= 0; --i)
 {
 if(sidebandStimulusDeviceData.UnrolledAmplitude[i] != 0)
 break;
 totalDurationZeroValue += (ulong)sidebandStimulusDeviceData.UnrolledDuration[i];
 }

 if(totalDurationZeroValue < extraTime)
 {
 extraTime -= totalDurationZeroValue;
 // The new entry goes at the old length, giving zero blanking, zero sync and the remaining
 // duration. The arrays are replaced through the ref parameters, so the caller's variables point
 // to the longer copies.
 int extraIndex = sideBandDuration.Length;

 // expand the arrays by one
 int[] newBlankData = new int[blankData.Length + 1];
 Array.Copy(blankData, newBlankData, blankData.Length);
 newBlankData[extraIndex] = 0;
 blankData = newBlankData;

 int[] newSyncData = new int[syncData.Length + 1];
 Array.Copy(syncData, newSyncData, syncData.Length);
 newSyncData[extraIndex] = 0;
 syncData = newSyncData;

 ulong[] newSideBandDuration = new ulong[sideBandDuration.Length + 1];
 Array.Copy(sideBandDuration, newSideBandDuration, sideBandDuration.Length);
 newSideBandDuration[extraIndex] = extraTime;
 sideBandDuration = newSideBandDuration;
 }
 }
 /// Funtion to set markers for infinite stimulation
 private void AddInfiniteLoopMarkers(ref int[] blankData, ref int[] syncData, ref ulong[] sideBandDuration)
 {
 // add some definition for a zero size sideband to define the end of the sequence (original input data is basically unrolled stim pulse width)
 List<int> extendedBlankData = new List<int>();
 // Wraps the data as 0, original…, -1, with durations 0, original…, 0. For example, blank [1, 0]
 // with durations [10, 40] becomes [0, 1, 0, -1] and [0, 10, 40, 0]. The trailing -1 is what the
 // padding method checks to skip an endless stimulus.
 extendedBlankData.Add(0);
 extendedBlankData.AddRange(blankData);
 extendedBlankData.Add(-1);
 blankData = extendedBlankData.ToArray();

 List<int> extendedSyncData = new List<int>();
 extendedSyncData.Add(0);
 extendedSyncData.AddRange(syncData);
 extendedSyncData.Add(-1);
 syncData = extendedSyncData.ToArray();

 List<ulong> extendedDurationData = new List<ulong>();
 extendedDurationData.Add(0);
 extendedDurationData.AddRange(sideBandDuration);
 extendedDurationData.Add(0);
 sideBandDuration = extendedDurationData.ToArray();
 }
 /// Function to define trigger source for selected stimulus IDs
 public void SetStartMode(enStartMode startMode, enRetriggerAction retriggerAction)
 {
 // Without an ID list, stimulus IDs 1, 2 and 3 are configured.
 SetStartMode(new List<int>() { 1, 2, 3 }, startMode, retriggerAction);
 }
 /// Function to define trigger source for given stimulus IDs
 public void SetStartMode(List<int> stimulusIDs, enStartMode startMode, enRetriggerAction retriggerAction)
 {
 // Without a device this does nothing. The helper is picked by the family of currentDeviceID, and
 // an unrecognised family also leaves the settings unchanged.
 if(connectedStgs.Count > 0)
 {
 if(DeviceHelper.IsMea2100OrMea2100Lite(currentDeviceID))
 SetStartModeMea2100(stimulusIDs, startMode, retriggerAction);
 else if(DeviceHelper.IsMe2100OrMea2100Mini(currentDeviceID))
 SetStartModeMe2100(stimulusIDs, startMode, retriggerAction);
 else if(DeviceHelper.IsMea2100_256(currentDeviceID))
 SetStartModeMea256(stimulusIDs, startMode, retriggerAction);
 }
 }
 
 private void SetStartModeMea2100(List<int> stimulusIDs, enStartMode mode, enRetriggerAction retriggerAction)
 {
 // The loop runs once per STG, but only OnDacqStart depends on the STG; the value left after the
 // last STG is the one stored. SetupTrigger then converts it per "-A"/"-B" unit.
 TriggerSourceEnumNet trigMode = TriggerSourceEnumNet.TS_NONE;
 for(int i = 0; i < connectedStgs.Count; i++)
 {
 if(mode == enStartMode.Software)
 trigMode = TriggerSourceEnumNet.TS_SOFTWARE;
 else if(mode == enStartMode.OnDacqStart)
 {
 if(connectedStgs[i].SerialNumber.EndsWith("-A"))
 trigMode = TriggerSourceEnumNet.TS_DIGIN_0_HIGH;
 else if(connectedStgs[i].SerialNumber.EndsWith("-B"))
 trigMode = TriggerSourceEnumNet.TS_ON_DACQ_SYNC_HIGH;
 }
 else if(mode == enStartMode.DigitalIn0)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_0_HIGH;
 else if(mode == enStartMode.DigitalIn1)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_1_HIGH;
 else if(mode == enStartMode.DigitalIn2)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_2_HIGH;
 else if(mode == enStartMode.DigitalIn3)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_3_HIGH;
 else if(mode == enStartMode.DigitalIn4)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_4_HIGH;
 else if(mode == enStartMode.DigitalIn5)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_5_HIGH;
 else if(mode == enStartMode.DigitalIn6)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_6_HIGH;
 else if(mode == enStartMode.DigitalIn7)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_7_HIGH;
 else if(mode == enStartMode.DigitalIn8)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_8_HIGH;
 else if(mode == enStartMode.DigitalIn9)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_9_HIGH;
 else if(mode == enStartMode.DigitalIn10)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_10_HIGH;
 else if(mode == enStartMode.DigitalIn11)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_11_HIGH;
 else if(mode == enStartMode.DigitalIn12)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_12_HIGH;
 else if(mode == enStartMode.DigitalIn13)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_13_HIGH;
 else if(mode == enStartMode.DigitalIn14)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_14_HIGH;
 else if(mode == enStartMode.DigitalIn15)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_15_HIGH;
 else if(mode == enStartMode.DigitalIn16)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_16_HIGH;
 else if(mode == enStartMode.DigitalIn17)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_17_HIGH;
 else if(mode == enStartMode.DigitalIn18)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_18_HIGH;
 else if(mode == enStartMode.DigitalIn19)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_19_HIGH;
 else if(mode == enStartMode.DigitalIn20)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_20_HIGH;
 else if(mode == enStartMode.DigitalIn21)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_21_HIGH;
 else if(mode == enStartMode.DigitalIn22)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_22_HIGH;
 else if(mode == enStartMode.DigitalIn23)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_23_HIGH;
 else if(mode == enStartMode.DigitalIn24)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_24_HIGH;
 else if(mode == enStartMode.DigitalIn25)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_25_HIGH;
 else if(mode == enStartMode.DigitalIn26)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_26_HIGH;
 else if(mode == enStartMode.DigitalIn27)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_27_HIGH;
 else if(mode == enStartMode.DigitalIn28)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_28_HIGH;
 else if(mode == enStartMode.DigitalIn29)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_29_HIGH;
 else if(mode == enStartMode.DigitalIn30)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_30_HIGH;
 else if(mode == enStartMode.DigitalIn31)
 trigMode = TriggerSourceEnumNet.TS_DIGIN_31_HIGH;
 }
 // Maps the public retrigger choice onto the device enum; the RA_IGNORE start value covers any
 // unmatched value.
 RetriggerActionEnumNet retrigAction = RetriggerActionEnumNet.RA_IGNORE;
 switch(retriggerAction)
 {
 case enRetriggerAction.Gate:
 retrigAction = RetriggerActionEnumNet.RA_GATE;
 break;
 case enRetriggerAction.Ignore:
 retrigAction = RetriggerActionEnumNet.RA_IGNORE;
 break;
 case enRetriggerAction.Restart:
 retrigAction = RetriggerActionEnumNet.RA_RESTART;
 break;
 case enRetriggerAction.Stop:
 retrigAction = RetriggerActionEnumNet.RA_STOP;
 break;
 }
 // Creates or overwrites the entries for the given IDs; entries for other IDs are left as they
 // were.
 foreach(int stimID in stimulusIDs)
 {
 this.triggerSource[stimID] = trigMode;
 this.retriggerAction[stimID] = retrigAction;
 }
 SetupTrigger();
 }
private void SetStartModeMe2100(List<int> stimulusIDs, enStartMode mode, enRetriggerAction retriggerAction)
 {
 // On this family Software maps to SCU_DS_NONE rather than to a software source. OnDacqStart picks
 // OUT1 for "-A" and OUT3 for "-B", and again only the last STG's value is kept.
 SCUDigitalSourceEnumNet trigMode = SCUDigitalSourceEnumNet.SCU_DS_NONE;
 for(int i = 0; i < connectedStgs.Count; i++)
 {
 if(mode == enStartMode.Software)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_NONE;
 else if(mode == enStartMode.OnDacqStart)
 {
 if(connectedStgs[i].SerialNumber.EndsWith("-A"))
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_ON_DACQ_SYNC_HIGH_OUT1;
 else if(connectedStgs[i].SerialNumber.EndsWith("-B"))
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_ON_DACQ_SYNC_HIGH_OUT3;
 }
 else if(mode == enStartMode.DigitalIn0)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_0;
 else if(mode == enStartMode.DigitalIn1)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_1;
 else if(mode == enStartMode.DigitalIn2)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_2;
 else if(mode == enStartMode.DigitalIn3)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_3;
 else if(mode == enStartMode.DigitalIn4)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_4;
 else if(mode == enStartMode.DigitalIn5)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_5;
 else if(mode == enStartMode.DigitalIn6)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_6;
 else if(mode == enStartMode.DigitalIn7)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_7;
 else if(mode == enStartMode.DigitalIn8)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_8;
 else if(mode == enStartMode.DigitalIn9)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_9;
 else if(mode == enStartMode.DigitalIn10)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_10;
 else if(mode == enStartMode.DigitalIn11)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_11;
 else if(mode == enStartMode.DigitalIn12)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_12;
 else if(mode == enStartMode.DigitalIn13)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_13;
 else if(mode == enStartMode.DigitalIn14)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_14;
 else if(mode == enStartMode.DigitalIn15)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_15;
 else if(mode == enStartMode.DigitalIn16)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_16;
 else if(mode == enStartMode.DigitalIn17)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_17;
 else if(mode == enStartMode.DigitalIn18)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_18;
 else if(mode == enStartMode.DigitalIn19)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_19;
 else if(mode == enStartMode.DigitalIn20)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_20;
 else if(mode == enStartMode.DigitalIn21)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_21;
 else if(mode == enStartMode.DigitalIn22)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_22;
 else if(mode == enStartMode.DigitalIn23)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_23;
 else if(mode == enStartMode.DigitalIn24)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_24;
 else if(mode == enStartMode.DigitalIn25)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_25;
 else if(mode == enStartMode.DigitalIn26)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_26;
 else if(mode == enStartMode.DigitalIn27)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_27;
 else if(mode == enStartMode.DigitalIn28)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_28;
 else if(mode == enStartMode.DigitalIn29)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_29;
 else if(mode == enStartMode.DigitalIn30)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_30;
 else if(mode == enStartMode.DigitalIn31)
 trigMode = SCUDigitalSourceEnumNet.SCU_DS_BNC_DIGIN_31;
 }
 RetriggerActionEnumNet retrigAction = RetriggerActionEnumNet.RA_IGNORE;
 switch(retriggerAction)
 {
 case enRetriggerAction.Gate:
 retrigAction = RetriggerActionEnumNet.RA_GATE;
 break;
 case enRetriggerAction.Ignore:
 retrigAction = RetriggerActionEnumNet.RA_IGNORE;
 break;
 case enRetriggerAction.Restart:
 retrigAction = RetriggerActionEnumNet.RA_RESTART;
 break;
 case enRetriggerAction.Stop:
 retrigAction = RetriggerActionEnumNet.RA_STOP;
 break;
 }
 foreach(int stimID in stimulusIDs)
 {
 // The SCU source is stored by its numeric value as a TriggerSourceEnumNet, and SetupTrigger
 // passes it to SetTriggerSource as that type.
 this.triggerSource[stimID] = (TriggerSourceEnumNet)trigMode;
 this.retriggerAction[stimID] = retrigAction;
 }
 SetupTrigger();
 }

 private void SetStartModeMea256(List<int> stimulusIDs, enStartMode mode, enRetriggerAction retriggerAction)
 {
 // No per-STG choice here: OnDacqStart maps to one DACQ-sync source for the whole device, and
 // Software maps to none.
 MEA2100_256DigitalSourceEnumNet trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_NONE;
 if(mode == enStartMode.Software)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_NONE;
 else if(mode == enStartMode.OnDacqStart)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_ON_DACQ_SYNC_HIGH;
 else if(mode == enStartMode.DigitalIn0)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_0;
 else if(mode == enStartMode.DigitalIn1)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_1;
 else if(mode == enStartMode.DigitalIn2)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_2;
 else if(mode == enStartMode.DigitalIn3)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_3;
 else if(mode == enStartMode.DigitalIn4)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_4;
 else if(mode == enStartMode.DigitalIn5)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_5;
 else if(mode == enStartMode.DigitalIn6)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_6;
 else if(mode == enStartMode.DigitalIn7)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_7;
 else if(mode == enStartMode.DigitalIn8)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_8;
 else if(mode == enStartMode.DigitalIn9)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_9;
 else if(mode == enStartMode.DigitalIn10)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_10;
 else if(mode == enStartMode.DigitalIn11)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_11;
 else if(mode == enStartMode.DigitalIn12)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_12;
 else if(mode == enStartMode.DigitalIn13)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_13;
 else if(mode == enStartMode.DigitalIn14)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_14;
 else if(mode == enStartMode.DigitalIn15)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_15;
 else if(mode == enStartMode.DigitalIn16)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_16;
 else if(mode == enStartMode.DigitalIn17)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_17;
 else if(mode == enStartMode.DigitalIn18)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_18;
 else if(mode == enStartMode.DigitalIn19)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_19;
 else if(mode == enStartMode.DigitalIn20)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_20;
 else if(mode == enStartMode.DigitalIn21)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_21;
 else if(mode == enStartMode.DigitalIn22)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_22;
 else if(mode == enStartMode.DigitalIn23)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_23;
 else if(mode == enStartMode.DigitalIn24)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_24;
 else if(mode == enStartMode.DigitalIn25)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_25;
 else if(mode == enStartMode.DigitalIn26)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_26;
 else if(mode == enStartMode.DigitalIn27)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_27;
 else if(mode == enStartMode.DigitalIn28)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_28;
 else if(mode == enStartMode.DigitalIn29)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_29;
 else if(mode == enStartMode.DigitalIn30)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_30;
 else if(mode == enStartMode.DigitalIn31)
 trigMode = MEA2100_256DigitalSourceEnumNet.MEA2100_256_DS_EXT_DIGIN_31;

 RetriggerActionEnumNet retrigAction = RetriggerActionEnumNet.RA_IGNORE;
 switch(retriggerAction)
 {
 case enRetriggerAction.Gate:
 retrigAction = RetriggerActionEnumNet.RA_GATE;
 break;
 case enRetriggerAction.Ignore:
 retrigAction = RetriggerActionEnumNet.RA_IGNORE;
 break;
 case enRetriggerAction.Restart:
 retrigAction = RetriggerActionEnumNet.RA_RESTART;
 break;
 case enRetriggerAction.Stop:
 retrigAction = RetriggerActionEnumNet.RA_STOP;
 break;
 }
 foreach(int stimID in stimulusIDs)
 {
 // As in the SCU variant, the family's source is stored through a numeric cast to
 // TriggerSourceEnumNet.
 this.triggerSource[stimID] = (TriggerSourceEnumNet)trigMode;
 this.retriggerAction[stimID] = retrigAction;
 }
 SetupTrigger();
 }
 /// Update the electrode configuration
public void UpdateElectrodeConfiguration(Dictionary<int, List<InfoSite>> selectedElectrodes, List<int> me2100Hs32SacrificialReferenceChannelIDs, Dictionary<int, SettingsStimulator.enArtefactSuppression> artefactSuppression)
 {
 // Needs a connected device and a stored headstage layout per STG. artefactSuppression must
 // contain every stimulus ID that appears in selectedElectrodes, otherwise the lookup throws and
 // is reported by the catch below.
 if(connectedStgs.Count == 0)
 return;

 // These maps link an electrode index to its stimulus ID. If an electrode appears under several
 // stimuli, the first one seen is kept.
 Dictionary<int, int> selectedElectrodesA = new Dictionary<int, int>();
 Dictionary<int, int> selectedElectrodesB = new Dictionary<int, int>();
 bool isMea2100 = DeviceHelper.IsMea2100OrMea2100Lite(currentDeviceID);
 bool isMe2100 = DeviceHelper.IsMe2100OrMea2100Mini(currentDeviceID);
 bool isMea256 = DeviceHelper.IsMea2100_256(currentDeviceID);
 foreach(int stimID in selectedElectrodes.Keys)
 {
 foreach(InfoSite isi in selectedElectrodes[stimID])
 {
 if(isMea2100)
 {
 // On the IsMea2100OrMea2100Lite family, IDs below Define.MaxAnalogChannelCount belong to STG A.
 // Higher IDs go to B, shifted down by that count.
 if(isi.ID < Define.MaxAnalogChannelCount)
 {
 if(!selectedElectrodesA.ContainsKey(isi.ID))
 selectedElectrodesA.Add(isi.ID, stimID);
 }
 else if(!selectedElectrodesB.ContainsKey(isi.ID - Define.MaxAnalogChannelCount))
 selectedElectrodesB.Add(isi.ID - Define.MaxAnalogChannelCount, stimID);
 }
 else
 {
 // On the other families every electrode goes to A or B according to the first STG's serial
 // suffix. With neither suffix the selection is dropped.
 if(connectedStgs[0].SerialNumber.EndsWith("-A"))
 {
 if(!selectedElectrodesA.ContainsKey(isi.ID))
 selectedElectrodesA.Add(isi.ID, stimID);
 }
 else if(connectedStgs[0].SerialNumber.EndsWith("-B") && !selectedElectrodesB.ContainsKey(isi.ID))
 selectedElectrodesB.Add(isi.ID, stimID);
 }
 }
 }
 
 try
 {
 //Mark the new electrode configuration
 electrodeConfiguration.Clear();
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 Dictionary<int, int> stgSelectedElectrodes = new Dictionary<int, int>();
 // An STG whose serial does not end in "-A" uses the B map.
 if(connectedStg.SerialNumber.EndsWith("-A"))
 stgSelectedElectrodes = selectedElectrodesA;
 else
 stgSelectedElectrodes = selectedElectrodesB;
 
 // The block count is 256 unless the device is in the IsMea2100OrMea2100Lite family: then 60, or
 // 120 when headstage 0 is one of the two-headstage connectors.
 int electrodeBlocksCount = 256;
 if(isMea2100)
 {
 electrodeBlocksCount = 60;
 if(headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_2x2Square_Zif26 || headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_Hs158_4Shanks)
 electrodeBlocksCount = 120;
 }
 // Starting values: no blanking, every electrode connected, no DAC and disabled, unless the
 // selection below changes an electrode.
 bool[] blankingEnable = Array.ConvertAll(new bool[electrodeBlocksCount], x => false);
 ElectrodeModeEnumNet[] electrodeMode = Array.ConvertAll(new ElectrodeModeEnumNet[electrodeBlocksCount], x => ElectrodeModeEnumNet.ELM_CONNECT);
 ElectrodeDacMuxEnumNet[] dacMux = new ElectrodeDacMuxEnumNet[electrodeBlocksCount];
 bool[] electrodeEnable = new bool[electrodeBlocksCount];
 if(blankingMode == enBlankingMode.All)
 {
 if(isMea2100)
 {
 // For these connectors a single selected electrode with a disconnect-type suppression blanks the
 // whole array.
 if(headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_Hs32 || headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_Hs158_4Shanks)
 {
 //enable blanking if stim enabled
 for(int i = 0; i < electrodeBlocksCount; ++i)
 if(stgSelectedElectrodes.ContainsKey(i))
 if(artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.Blanking_ElectrodeDisconnect || artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.VoltageBlanking_ElectrodeDisconnect)
 {
 blankingEnable = Array.ConvertAll(blankingEnable, x => true);
 break;
 }
 }
 else if(headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_2x2Square_Zif26)
 {
 // The 120 blocks are treated as two halves of 60 (0–59, 60–119). A qualifying electrode blanks
 // only its own half.
 for(int i = 0; i < 2; ++i)
 for(int m = 60 + i * 60, k = i * 60; k < m; ++k)
 if(stgSelectedElectrodes.ContainsKey(k))
 if(artefactSuppression[stgSelectedElectrodes[k]] == SettingsStimulator.enArtefactSuppression.Blanking_ElectrodeDisconnect || artefactSuppression[stgSelectedElectrodes[k]] == SettingsStimulator.enArtefactSuppression.VoltageBlanking_ElectrodeDisconnect)
 {
 for(int j = i * 60; j < m; ++j)
 blankingEnable[j] = true;
 break;
 }
 }
 }
 else if(isMe2100)
 {
 // One flag per headstage, 64 electrodes each. For example, a qualifying electrode 70 sets flag 1
 // and moves i to 127, so the loop continues at 128 and skips the rest of headstage 1.
 bool[] blankingEnabled = Array.ConvertAll(new bool[headStageConfiguration[connectedStg.SerialNumber].Count], x => false);
 //enable blanking if stim enabled
 for(int i = 0; i < electrodeBlocksCount; ++i)
 if(stgSelectedElectrodes.ContainsKey(i))
 if(artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.Blanking_ElectrodeDisconnect || artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.VoltageBlanking_ElectrodeDisconnect)
 {
 blankingEnabled[i / 64] = true;
 i = (i / 64 + 1) * 64 - 1;
 }
 //enable blanking if stim enabled
 for(int i = 0; i < blankingEnabled.Length; ++i)
 if(blankingEnabled[i])
 {
 // Only the two listed connector types blank their 64 electrodes; other connector types leave the
 // flag without effect.
 int availableHeadstages = 0;
 enMEAConnector headstageType = headStageConfiguration[connectedStg.SerialNumber][i];
 switch(headstageType)
 {
 case enMEAConnector.Connector_MEAME21002x0SqrMEAEMed32Ch:
 availableHeadstages = 64;
 break;
 case enMEAConnector.Connector_MEAME21002x0SqrMEAR8Ch:
 availableHeadstages = 64;
 break;
 }
 for(int j = 0; j < availableHeadstages; ++j)
 {
 int index = i * 64 + j;
 blankingEnable[index] = true;
 }
 }
 }
 else if(isMea256)
 {
 // As with the single-headstage connectors, one qualifying electrode blanks every block.
 for(int i = 0; i < electrodeBlocksCount; ++i)
 if(stgSelectedElectrodes.ContainsKey(i))
 if(artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.Blanking_ElectrodeDisconnect || artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.VoltageBlanking_ElectrodeDisconnect)
 {
 blankingEnable = Array.ConvertAll(blankingEnable, x => true);
 break;
 }
 }
 }
 else
 {
 // Selected mode: only the electrodes that carry a disconnect-type suppression themselves are
 // blanked.
 for(int i = 0; i < electrodeBlocksCount; ++i)
 {
 if(stgSelectedElectrodes.ContainsKey(i) && (artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.Blanking_ElectrodeDisconnect || artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.VoltageBlanking_ElectrodeDisconnect))
 blankingEnable[i] = true;
 }
 }
 
 for(int i = 0; i < electrodeBlocksCount; ++i)
 {
 if(stgSelectedElectrodes.ContainsKey(i))
 {
 // Unity gain is used for keep-connected blanking, for voltage blanking with disconnect, and for
 // sacrificial reference channels; other selected electrodes stay ELM_CONNECT.
 if(artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.Blanking_ElectrodeKeepConnected || artefactSuppression[stgSelectedElectrodes[i]] == SettingsStimulator.enArtefactSuppression.VoltageBlanking_ElectrodeDisconnect || me2100Hs32SacrificialReferenceChannelIDs.Contains(i))
 electrodeMode[i] = ElectrodeModeEnumNet.ELM_CONNECT_TO_UNITY_GAIN;
 else
 electrodeMode[i] = ElectrodeModeEnumNet.ELM_CONNECT;

 // Stimulus IDs 1–3 select DAC 1–3; any other ID leaves the electrode enabled but without a DAC.
 switch(stgSelectedElectrodes[i])
 {
 case 1:
 dacMux[i] = ElectrodeDacMuxEnumNet.ELD_DAC_1;
 break;
 case 2:
 dacMux[i] = ElectrodeDacMuxEnumNet.ELD_DAC_2;
 break;
 case 3:
 dacMux[i] = ElectrodeDacMuxEnumNet.ELD_DAC_3;
 break;
 default:
 dacMux[i] = ElectrodeDacMuxEnumNet.ELD_DAC_NONE;
 break;
 }
 electrodeEnable[i] = true;
 }
 else if(me2100Hs32SacrificialReferenceChannelIDs.Contains(i))
 {
 electrodeMode[i] = ElectrodeModeEnumNet.ELM_CONNECT_TO_UNITY_GAIN;
 dacMux[i] = ElectrodeDacMuxEnumNet.ELD_DAC_NONE;
 electrodeEnable[i] = true;
 }
 else
 {
 electrodeMode[i] = ElectrodeModeEnumNet.ELM_CONNECT;
 dacMux[i] = ElectrodeDacMuxEnumNet.ELD_DAC_NONE;
 electrodeEnable[i] = false;
 }
 }
 // Add throws on a repeated key, so the connected STGs must have distinct serials; the catch would
 // then skip the download.
 electrodeConfiguration.Add(connectedStg.SerialNumber, (blankingEnable, electrodeMode, dacMux, electrodeEnable));
 }
 
 //Then download it
 DownloadElectrodeConfiguration();
 }
 catch(Exception ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 /// Function to download the electrode configuration
 private void DownloadElectrodeConfiguration()
 {
 // Each stored configuration is sent to the STG with the same serial. Any device exception
 // propagates to UpdateElectrodeConfiguration's handler.
 foreach(var electrodeData in electrodeConfiguration)
 {
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 if(electrodeData.Key == connectedStg.SerialNumber)
 {
 connectedStg.SetBlankingEnable(0, electrodeData.Value.blankingEnable);
 connectedStg.SetElectrodeMode(0, electrodeData.Value.electrodeMode);
 // The four settings are written in this order: blanking, electrode mode, DAC multiplexer, then
 // electrode enable.
 connectedStg.SetElectrodeDacMux(0, 0, electrodeData.Value.dacMux);
 connectedStg.SetElectrodeEnable(0, 0, electrodeData.Value.electrodeEnable);
 }
 }
 }
 }
 /// Function to clear the electrode configuration
 private void ClearElectrodeConfiguration()
 {
 // Resets every STG to protection switches on, no blanking, connected electrodes without a DAC,
 // and electrodes disabled. An exception ends the loop silently, so later STGs keep their old
 // settings.
 try
 {
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 int electrodeBlocksCount = 256;
 if(DeviceHelper.IsMea2100OrMea2100Lite(connectedStg.GetDeviceId()))
 {
 electrodeBlocksCount = 60;
 if(headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_2x2Square_Zif26 || headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_Hs158_4Shanks)
 electrodeBlocksCount = 120;
 }
 // The block count is worked out as in UpdateElectrodeConfiguration, so both write arrays of the
 // same length.
 connectedStg.SetEnableAmplifierProtectionSwitch(0, Array.ConvertAll(new bool[electrodeBlocksCount], x => true));
 // On IsMe2100 devices the external electrode enables are switched off too, one per stimulus ID of
 // the family.
 if(DeviceHelper.IsMe2100(connectedStg.GetDeviceId()))
 connectedStg.SetExternalElectrodeEnable(0, 0, Array.ConvertAll(new bool[DeviceHelper.GetStg2100StimulusIDs(connectedStg.GetDeviceId()).Length], x => false));
 connectedStg.SetBlankingEnable(0, Array.ConvertAll(new bool[electrodeBlocksCount], x => false));
 connectedStg.SetElectrodeMode(0, Array.ConvertAll(new ElectrodeModeEnumNet[electrodeBlocksCount], x => ElectrodeModeEnumNet.ELM_CONNECT));
 connectedStg.SetElectrodeDacMux(0, 0, Array.ConvertAll(new ElectrodeDacMuxEnumNet[electrodeBlocksCount], x => ElectrodeDacMuxEnumNet.ELD_DAC_NONE));
 connectedStg.SetElectrodeEnable(0, 0, Array.ConvertAll(new bool[electrodeBlocksCount], x => false));
 }
 }
 catch(Exception)
 {
 }
 }
 /// Function to clear the stimulus definition from the stimulator
 private void ClearStimulusDefinitionFromStg(int stimulusID)
 {
 try
 {
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 // The zero-based stimulator ID is the stimulus ID minus one.
 uint stimulatorID = (uint)(stimulusID - 1);
 if(DeviceHelper.IsMea2100OrMea2100Lite(connectedStg.GetDeviceId()) || DeviceHelper.IsMea2100_256(connectedStg.GetDeviceId()))
 {
 connectedStg.ClearChannelData(stimulatorID);
 // Two-headstage connectors also use the stimulator three higher, so both copies are cleared, as
 // GetStimulatorIDsForStimulusID maps them.
 if(headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_2x2Square_Zif26 || headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_Hs158_4Shanks)
 connectedStg.ClearChannelData(stimulatorID + 3);
 }
 else if(DeviceHelper.IsMe2100OrMea2100Mini(connectedStg.GetDeviceId()))
 {
 foreach(var ahsc in headStageConfiguration[connectedStg.SerialNumber])
 {
 // SCU layout: the stimulus sits at id + 2 × headstage index for each qualifying headstage. For
 // example, stimulus 2 with headstages at 0 and 3 clears channels 1 and 7.
 if(ahsc.Value == enMEAConnector.Connector_MEAME21002x0SqrMEAEMed32Ch || ahsc.Value == enMEAConnector.Connector_MEAME21002x0SqrMEAR8Ch)
 connectedStg.ClearChannelData(stimulatorID + (uint)(2 * ahsc.Key));
 }
 }
 }
 }
 catch(Exception)
 {
 }
 }
 /// Function to clear the stimulus definitions from the stimulator
 private void ClearStimulusDefinitionsFromStg()
 {
 // Only IDs that SetStimulus has stored are cleared; other channels keep their data.
 foreach(int stimulusID in stimulusData.Keys)
 ClearStimulusDefinitionFromStg(stimulusID);
 }
 /// Function to clear the sync signal from the stimulator
 private void ClearSyncSignalFromStg(int stimulusID)
 {
 try
 {
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 // Uses the same channel mapping as ClearStimulusDefinitionFromStg, but clears sync data.
 uint stimulatorID = (uint)(stimulusID - 1);
 if(DeviceHelper.IsMea2100OrMea2100Lite(connectedStg.GetDeviceId()) || DeviceHelper.IsMea2100_256(connectedStg.GetDeviceId()))
 {
 connectedStg.ClearSyncData(stimulatorID);
 if(headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_2x2Square_Zif26 || headStageConfiguration[connectedStg.SerialNumber][0] == enMEAConnector.Connector_Hs158_4Shanks)
 connectedStg.ClearSyncData(stimulatorID + 3);
 }
 else if(DeviceHelper.IsMe2100OrMea2100Mini(connectedStg.GetDeviceId()))
 {
 foreach(var ahsc in headStageConfiguration[connectedStg.SerialNumber])
 {
 if(ahsc.Value == enMEAConnector.Connector_MEAME21002x0SqrMEAEMed32Ch || ahsc.Value == enMEAConnector.Connector_MEAME21002x0SqrMEAR8Ch)
 connectedStg.ClearSyncData(stimulatorID + (uint)(2 * ahsc.Key));
 }
 }
 }
 }
 catch(Exception)
 {
 }
 }
 /// Function to clear the sync signals from the stimulator
 private void ClearSyncSignalsFromStg()
 {
 // Like the definition clear, only IDs with stored stimulus data are affected.
 foreach(int stimulusID in stimulusData.Keys)
 ClearSyncSignalFromStg(stimulusID);
 }
 // returns true if connection successful.
 private bool Connect()
 {
 // Set first, so poll callbacks fired while the STGs are being opened are still processed.
 connecting = true;
 try
 {
 connected = false;
 
 foreach(CBranelorUsbListEntryNet se in selectedUsbEntries)
 {
 // The poll handler is attached before Connect so status reports from the opening device are not
 // missed.
 var connectedStg = new CStg200xDownloadNet();
 connectedStg.Stg200xPollStatusEvent += OnStgPollStatusCallback;
 // A nonzero return means failure. Every STG opened so far is closed and disposed, and the device
 // identity is reset so nothing half-connected remains.
 if(connectedStg.Connect(se) != 0)
 {
 connectedStg.Stg200xPollStatusEvent -= OnStgPollStatusCallback;
 connectedStg.Dispose();
 foreach(CStg200xDownloadNet c in connectedStgs)
 {
 c.Disconnect();
 c.Stg200xPollStatusEvent -= OnStgPollStatusCallback;
 c.Dispose();
 }
 
 connectedStgs.Clear();
 headStageConfiguration.Clear();
 currentDeviceName = noDevice;
 currentVendorID = VendorIdEnumNet.USB_VENDER_ID_UNDEFINED;
 currentProductID = ProductIdEnumNet.USB_PID_UNDEFINED;
 currentDeviceID = null;
 currentSerialNumbers.Clear();
 currentFwVersion = noDevice;
 currentHwVersion = noDevice;
 connecting = false;
 
 return false;
 }
 
 // All stimulator bits are set, so nothing left running from an earlier session continues.
 connectedStg.SendStop(0xffffffff);
 
 connectedStgs.Add(connectedStg);
 // Each new STG gets a layout with a placeholder connector at index 0. On the
 // IsMe2100OrMea2100Mini family, entries 0–3 must be set through SetHeadstageConfiguration before
 // triggers, start or download are used, because those paths read indices 0 to 3.
 headStageConfiguration.Add(connectedStg.SerialNumber, new SortedDictionary<int, enMEAConnector>());
 headStageConfiguration[connectedStg.SerialNumber].Add(0, enMEAConnector.Connector_HeadstageBranelorNotAvailable);
 currentVendorID = se.DeviceId.IdVendor;
 currentProductID = se.DeviceId.IdProduct;
 currentDeviceID = se.DeviceId;
 
 currentSerialNumbers.Add(se.SerialNumber);
 // The version strings are read per STG into shared fields, so the last STG's values remain.
 connectedStg.GetStgVersionInfo(ref currentFwVersion, ref currentHwVersion);
 
 // Electrodes, and the stimulus and sync data of every stored stimulus ID, are cleared on the
 // newly opened device.
 ClearElectrodeConfiguration();
 ClearStimulusDefinitionsFromStg();
 ClearSyncSignalsFromStg();
 
 if(DeviceHelper.IsMe2100OrMea2100Mini(connectedStg.GetDeviceId()))
 {
 //Initialize sync to SCU_TS_ON_DACQ_SYNC
 for(uint iHead = 9; iHead < 12; ++iHead)
 {
 // On this family stimulator indices 9 through 11 are set to the DACQ-sync trigger source.
 connectedStg.SetTriggerSource(iHead, TriggerSourceEnumNet.SCU_TS_ON_DACQ_SYNC);
 }
 }
 if(DeviceHelper.IsMea2100_256(connectedStg.GetDeviceId()))
 {
 CMEA2100x256FunctionNet cMEA2100x256FunctionNet = new CMEA2100x256FunctionNet(connectedStg);
 // This family is switched to the STG_SL_SCU_64X2 stimulation layout on every STG opened.
 cMEA2100x256FunctionNet.SetLayoutConfiguration(StimulationLayoutConfigurationEnumNet.STG_SL_SCU_64X2);
 }
 }
 
 // Ranges come from the first STG. On the SCU families the readings of the first homogeneous
 // headstage (index 0 if none) are multiplied by 1000. The range keeps fractions, but the
 // resolution truncates first: a reading of 2.5 gives 2500 and 2000.
 if(DeviceHelper.IsMe2100OrMea2100Mini(connectedStgs[0].GetDeviceId()))
 {
 CSCUFunctionNet scu = new CSCUFunctionNet(connectedStgs[0]);
 List<int> availableHeadstages = DeviceHelper.GetHomogeneousScuConnectedHeadstageIndexes(scu, connectedStgs[0].GetDeviceId());
 uint index = 0;
 if(availableHeadstages.Count > 0)
 index = (uint)availableHeadstages[0];
 
 //SCU Specific
 Settings.CurrentRange = (long)(scu.GetHeadstageDacCurrentRangeInMicroAmpere(index) * 1000);
 Settings.CurrentResolution = (int)(scu.GetHeadstageDacCurrentRangeInMicroAmpere(index)) * 1000;
 
 Settings.VoltageRange = (long)(scu.GetHeadstageDacVoltageRangeInMilliVolt(index) * 1000);
 Settings.VoltageResolution = (int)(scu.GetHeadstageDacVoltageResolutionInMicroVolt(index));
 }
 //MEA2100
 else
 {
 Settings.CurrentRange = (long)connectedStgs[0].GetCurrentRangeInNanoAmp(0);
 Settings.CurrentResolution = connectedStgs[0].GetCurrentResolutionInNanoAmp(0);
 
 Settings.VoltageRange = (long)connectedStgs[0].GetVoltageRangeInMicroVolt(0);
 Settings.VoltageResolution = connectedStgs[0].GetVoltageResolutionInMicroVolt(0);
 }
 
 //check CMD & CMC memories
 long totalMem = connectedStgs[0].GetTotalMemory();
 
 // The total memory is divided by a divisor chosen per product; a product missing from the switch
 // gives 0. SetStimulus compares against this value times 8.
 int memSize = 0;
 switch(currentProductID)
 {
 case ProductIdEnumNet.USB_PID_MEA2100_4XSTG: memSize = (int)totalMem / 6;
 break;
 case ProductIdEnumNet.USB_PID_ME2100: memSize = (int)totalMem / 3;
 break;
 case ProductIdEnumNet.USB_PID_MEA2100_HS32: memSize = (int)totalMem / 2;
 break;
 case ProductIdEnumNet.USB_PID_MEA2100_256:
 case ProductIdEnumNet.USB_PID_ME2100_HS256: memSize = (int)totalMem / 8;
 break;
 }
 
 Settings.MemorySizePerChannel = memSize;

 // Set only after every STG is open and configured; only then is the connection logged.
 connected = true;
 EvtLogMessage?.Invoke(new LogMessageEventArgs($"Connected to {currentDeviceName}."));
 }
 catch(CUsbExceptionNet ex)
 {
 // USB failures while connecting mark every stimulus Disabled and are reported; connected stays
 // false.
 connected = false;
 SetStates(enState.Disabled, true, $"All stimulators disabled due to broken connection.");
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 connecting = false;
 return connected;
 }
 public bool IsConnected()
 {
 return connected;
 }
 public void Disconnect()
 {
 // Set before stopping so that poll callbacks during teardown update state but raise no events.
 disconnecting = true;
 
 try
 {
 // The devices are stopped and their stored data and electrodes cleared before they are closed.
 Stop();
 ClearElectrodeConfiguration();
 ClearStimulusDefinitionsFromStg();
 ClearSyncSignalsFromStg();
 
 foreach(CStg200xDownloadNet connectedDevice in connectedStgs)
 {
 connectedDevice.Disconnect();
 connectedDevice.Stg200xPollStatusEvent -= OnStgPollStatusCallback;
 connectedDevice.Dispose();
 }
 
 connectedStgs.Clear();
 headStageConfiguration.Clear();
 selectedUsbEntries.Clear();
 // Logged before the name is reset, so the message still names the device just closed.
 EvtLogMessage?.Invoke(new LogMessageEventArgs($"Disconnected from {currentDeviceName}."));
 currentDeviceName = noDevice;
 currentVendorID = VendorIdEnumNet.USB_VENDER_ID_UNDEFINED;
 currentProductID = ProductIdEnumNet.USB_PID_UNDEFINED;
 currentDeviceID = null;
 currentSerialNumbers.Clear();
 }
 catch(CUsbExceptionNet ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 
 // Runs even after a USB exception, so listeners always end with every stimulus Disabled.
 SetStates(enState.Disabled, true, $"All stimulators disabled due to disconnected device.");
 connected = false;
 disconnecting = false;
 }

 private void OnUsbList_DeviceArrival(CBranelorUsbListEntryNet entry)
 {
 }

 private void OnUsbList_DeviceRemoval(CBranelorUsbListEntryNet entry)
 {
 // Only reacts when connected and the removed entry matches the vendor, product and one of the
 // open serials. It reports the loss and disables the states but does not call Disconnect, so
 // connected stays true.
 if(connected && entry.DeviceId.IdVendor == currentVendorID && entry.DeviceId.IdProduct == currentProductID && currentSerialNumbers.Contains(entry.SerialNumber))
 {
 string message = entry.Product + " " + entry.SerialNumber + " has been disconnected.";
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.ConnectionInterrupt, message));
 SetStates(enState.Disabled, true, $"All stimulators disabled due to broken connection.");
 }
 }
 private void UpdateSettings(CBranelorUsbListEntryNet device, string fwVersion)
 {
 // Settings take the USB descriptor data of the entry plus the firmware version that Connect read.
 Settings.VendorID = (int)device.DeviceId.IdVendor;
 Settings.ProductID = (int)device.DeviceId.IdProduct;
 Settings.BCDDevice = device.DeviceId.BcdDevice;
 Settings.DeviceName = device.DeviceName;
 Settings.SerialNumber = device.SerialNumber;
 Settings.HardwareVersion = device.HwVersion;
 Settings.FirmwareVersion = fwVersion;
 }
 private void UpdateSettings(CBranelorUsbListEntryNet deviceA, CBranelorUsbListEntryNet deviceB, string fwVersion, string combinedSerialNumber)
 {
 // Descriptor fields come from the first device, and the hardware versions of both are joined as
 // "A/B".
 Settings.VendorID = (int)deviceA.DeviceId.IdVendor;
 Settings.ProductID = (int)deviceA.DeviceId.IdProduct;
 Settings.BCDDevice = deviceA.DeviceId.BcdDevice;
 Settings.DeviceName = deviceA.DeviceName;
 Settings.SerialNumber = combinedSerialNumber;
 Settings.HardwareVersion = deviceA.HwVersion + '/' + deviceB.HwVersion;
 Settings.FirmwareVersion = fwVersion;
 }

 #endregion

 #region private functions
 /// Function to initialize the state sources and triggers
 private void InitStateSourceAndTrigger(DeviceIdNet deviceId)
 {
 // The stimulus IDs come from the device family. States start Disabled and stay that way until a
 // download or a poll callback changes them.
 stimulusStates.Clear();
 triggerSource.Clear();
 retriggerAction.Clear();
 foreach(int stimulatorID in DeviceHelper.GetStg2100StimulusIDs(deviceId))
 {
 StimulusState taskStates = new StimulusState();
 taskStates.StimulusID = stimulatorID;
 taskStates.TaskStates = new Dictionary<enTask, enState>();
 taskStates.TaskStates.Add(enTask.DownloadStimulus, enState.Disabled);
 taskStates.TaskStates.Add(enTask.Stimulate, enState.Disabled);
 stimulusStates.Add(stimulatorID, taskStates);
 // Default trigger source per family: software on IsMea2100OrMea2100Lite, DACQ-sync on the
 // SCU-style families, none otherwise; retrigger starts as RA_IGNORE.
 if(DeviceHelper.IsMea2100OrMea2100Lite(deviceId))
 triggerSource.Add(stimulatorID, TriggerSourceEnumNet.TS_SOFTWARE);
 else if(DeviceHelper.IsMe2100OrMea2100Mini(deviceId))
 triggerSource.Add(stimulatorID, TriggerSourceEnumNet.SCU_TS_ON_DACQ_SYNC);
 else if(DeviceHelper.IsMea2100_256(deviceId))
 triggerSource.Add(stimulatorID, TriggerSourceEnumNet.SCU_TS_ON_DACQ_SYNC);
 else
 triggerSource.Add(stimulatorID, TriggerSourceEnumNet.TS_NONE);
 retriggerAction.Add(stimulatorID, RetriggerActionEnumNet.RA_IGNORE);
 }
 }
 private void OnStgPollStatusCallback(uint status, StgStatusNet stgStatusNet, int[] indexList)
 {
 // Make sure the event is not fired when disconnecting from hardware
 if(!connected && !connecting)
 return;

 // Several stimulators can share a stimulus ID. Running wins, because Idle is written only when
 // the ID has no entry yet. For example, on IsMea2100OrMea2100Lite stimulators 0 and 3 both map to
 // ID 1.
 Dictionary<int, enState> stgState = new Dictionary<int, enState>();
 bool anyStgRunning = false;

 for(int i = 0; i < stgStatusNet.TiggerStatus.Length; ++i)
 {
 int id = GetStimulusIDForStimulatorID(currentDeviceID, i);
 if(id >= 0)
 {
 if(stgStatusNet.TiggerStatus[i] == Stg200xTriggerStatusEnumNet.TRIG_STATUS_STG_RUN)
 {
 stgState[id] = enState.Running;
 anyStgRunning = true;
 }
 else
 {
 if(!stgState.ContainsKey(id))
 stgState[id] = enState.Idle;
 }
 }
 }

 // determine what needs to be updated
 bool notUpdated = false;
 foreach(var kvp in stimulusStates)
 {
 int id = kvp.Key;
 if(stgState.ContainsKey(id))
 {
 if(stgState[id] != kvp.Value.TaskStates[enTask.Stimulate])
 {
 SetState(id, enTask.Stimulate, stgState[id], false, "");
 notUpdated = true;
 }
 }
 }

 // Settings.Stimulate is true while any stimulator reports running, and is updated even when
 // nothing changed.
 Settings.Stimulate = anyStgRunning;
 // The message lists the running and idle IDs. For example: "…for stimulus ID(s): 1, 3 ... Idle
 // STG(s) for stimulus ID(s): 2".
 if(notUpdated && !disconnecting)
 {
 List<int> running = new List<int>();
 List<int> idle = new List<int>();
 foreach(int id in stimulusStates.Keys)
 {
 switch(stimulusStates[id].TaskStates[enTask.Stimulate])
 {
 case enState.Running:
 running.Add(id);
 break;
 case enState.Idle:
 idle.Add(id);
 break;
 }
 }
 EvtState?.Invoke(new StateEventArgs(stimulusStates, DateTime.Now.Ticks, "Stimulation running on STG(s) for stimulus ID(s): " + string.Join(", ", running) + " ... Idle STG(s) for stimulus ID(s): " + string.Join(", ", idle)));
 }
 }
 private int[] GetStg2100AvailableStimulatorIDsForDevice(DeviceIdNet deviceID, SortedDictionary<int, enMEAConnector> meaConnectors)
 {
 List<int> stimulatorIDs = new List<int>();
 // Stimulators 0–2 are always available here; 3–5 are added when headstage 0 is a two-headstage
 // connector. The inner loop adds the same IDs for each of its three passes.
 if(DeviceHelper.IsMea2100OrMea2100Lite(deviceID))
 {
 for(int i = 0; i < 3; ++i)
 stimulatorIDs.Add(i);
 
 for(int i = 0; i < 3; ++i)
 if(meaConnectors[0] == enMEAConnector.Connector_Hs158_4Shanks || meaConnectors[0] == enMEAConnector.Connector_2x2Square_Zif26)
 stimulatorIDs.Add(i + 3);
 }
 else if(DeviceHelper.IsMe2100OrMea2100Mini(deviceID))
 {
 // Each qualifying headstage i contributes stimulators 2i and 2i+1. For example, headstages 1 and
 // 3 give {2, 3, 6, 7}. Keys 0–3 must exist in the layout.
 for(int i = 0; i < 4; ++i)
 {
 for(int j = 0; j < 2; ++j)
 {
 if(meaConnectors[i] == enMEAConnector.Connector_MEAME21002x0SqrMEAEMed32Ch || meaConnectors[i] == enMEAConnector.Connector_MEAME21002x0SqrMEAR8Ch)
 stimulatorIDs.Add(j + i * 2);
 }
 }
 }
 else if(DeviceHelper.IsMea2100_256(deviceID))
 {
 // On this family stimulators 0 and 1 are available regardless of the layout.
 stimulatorIDs.Add(0);
 stimulatorIDs.Add(1);
 }
 
 return stimulatorIDs.ToArray();
 }
 
 private int[] GetMaxAvailableStimulatorIDsForDevice(DeviceIdNet deviceID, SortedDictionary<int, enMEAConnector> meaConnectors)
 {
 // count is the full stimulator range. On the IsMea2100OrMea2100Lite family it is taken from the
 // first connector that is neither not-connected nor the placeholder: Hs32 gives 3, the
 // two-headstage connectors give 6, anything else 0. Unknown families give an empty array.
 int count = 0;
 if(DeviceHelper.IsMea2100OrMea2100Lite(deviceID))
 {
 enMEAConnector enMEAConnector = enMEAConnector.Connector_NotConnected;
 foreach(var value in meaConnectors.Values)
 {
 switch(value)
 {
 case enMEAConnector.Connector_NotConnected:
 case enMEAConnector.Connector_HeadstageBranelorNotAvailable:
 break;
 default:
 enMEAConnector = value;
 break;
 }
 if(enMEAConnector != enMEAConnector.Connector_NotConnected)
 break;
 }
 
 if(enMEAConnector == enMEAConnector.Connector_Hs32)
 count = 3;
 else if(enMEAConnector == enMEAConnector.Connector_Hs158_4Shanks || enMEAConnector == enMEAConnector.Connector_2x2Square_Zif26)
 count = 6;
 }
 else if(DeviceHelper.IsMe2100OrMea2100Mini(deviceID))
 count = 8;
 else if(DeviceHelper.IsMea2100_256(deviceID))
 count = 2; //One ID per STG - we have 2 STGs
 List<int> stimulatorIDs = new List<int>();
 for(int i = 0; i < count; ++i)
 stimulatorIDs.Add(i);
 return stimulatorIDs.ToArray();
 }
 
 private int[] GetStimulatorIDsForStimulusID(DeviceIdNet deviceID, SortedDictionary<int, enMEAConnector> meaConnectors, int oneBasedStimulusID)
 {
 List<int> stimulatorIDs = new List<int>();
 // Converts to zero-based. For example, stimulus 2 on a two-headstage connector gives stimulators
 // {1, 4}; on the SCU layout with headstages 0 and 2 it gives {1, 5}.
 int id = oneBasedStimulusID - 1;
 if(DeviceHelper.IsMea2100OrMea2100Lite(deviceID))
 {
 stimulatorIDs.Add(id);
 if(meaConnectors[0] == enMEAConnector.Connector_Hs158_4Shanks || meaConnectors[0] == enMEAConnector.Connector_2x2Square_Zif26)
 stimulatorIDs.Add(id + 3);
 }
 else if(DeviceHelper.IsMe2100OrMea2100Mini(deviceID))
 {
 for(int i = 0; i < 4; ++i)
 {
 if(meaConnectors[i] == enMEAConnector.Connector_MEAME21002x0SqrMEAEMed32Ch || meaConnectors[i] == enMEAConnector.Connector_MEAME21002x0SqrMEAR8Ch)
 stimulatorIDs.Add((id + i * 2));
 }
 }
 else if(DeviceHelper.IsMea2100_256(deviceID))
 {
 stimulatorIDs.Add(id);
 }
 return stimulatorIDs.ToArray();
 }
 
 private int GetStimulusIDForStimulatorID(DeviceIdNet deviceID, int stimulatorID)
 {
 // Inverse of the mapping above. The stimulus ID is stimulator % count + 1, so on the SCU families
 // stimulator 5 gives 5 % 2 + 1 = 2. An unknown family returns -1, which callers skip.
 int stimulusID = -1;
 
 int count = 0;
 if(DeviceHelper.IsMea2100OrMea2100Lite(deviceID))
 {
 count = 3;
 }
 else if(DeviceHelper.IsMe2100OrMea2100Mini(deviceID) || DeviceHelper.IsMea2100_256(deviceID))
 {
 count = 2;
 }
 
 if(count > 0)
 {
 stimulusID = stimulatorID % count + 1;
 }
 return stimulusID;
 }
 #endregion

 #region Code added from the dll wrapper [StimulationTool]
 /// Function to enable external stimulation
 public void EnableExternalStimulation(int stimulusID, bool enable)
 {
 // Every stimulator mapped to the stimulus is switched. A failure is reported per stimulator, and
 // the loop continues with the rest.
 foreach(CStg200xDownloadNet connectedStg in connectedStgs)
 {
 int[] stimulatorIDs = GetStimulatorIDsForStimulusID(connectedStg.GetDeviceId(), headStageConfiguration[connectedStg.SerialNumber], stimulusID);
 foreach(int stimulatorID in stimulatorIDs)
 {
 try
 {
 connectedStg.SetExternalElectrodeEnable((uint)stimulatorID, 0, enable);
 }
 catch(Exception ex)
 {
 EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, ex.Message));
 }
 }
 }
 }
 /// Class to store the stimulus state and it's state information
 public class StimulusState
 {
 /// <summary>
 /// Holds the stimulus ID and its per-task states. The constructor gives an empty task dictionary,
 /// which InitStateSourceAndTrigger replaces with one holding both tasks.
 /// </summary>
 public int StimulusID{get; set;}
 public Dictionary<enTask, enState> TaskStates{get; set;}
 public StimulusState()
 {
 TaskStates = new Dictionary<enTask, enState>();
 }
 }
 #endregion
 }
}

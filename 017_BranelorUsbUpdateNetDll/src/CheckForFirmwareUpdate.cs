using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Branelor.Usb;

namespace Branelor.UsbUpdateNetDll
{
    public delegate void Update();

    public delegate void OverwriteFirmwareEntry(IUpdateHandler handler, FirmwareCodeEntry entry);

    public delegate void PrepareForFirmwareUpdate(bool prepare);

    public delegate void PrepareDialog(Form dialog);

    /// <summary>
    /// What the update dialogs ask of the party that knows the device and the firmware files.
    /// </summary>
    public interface IUpdateHandler
    {
        event Update UpdateEvent;

        void UpdateDictionary();

        FirmwareCodeListDictionary GetFirmwareListDictionary();

        void UpdateNewFirmwareFromIniFile();

        CBranelorUsbNet GetDevice();

        string GetPath();

        void PrepareForFirmwareUpdateEventHandler(bool prepare);

        void PrepareDialogEventHandler(Form dialog);
    }

    /// <summary>
    /// Compares the firmware of a device with the firmware files listed in the firmware folder and offers the update.
    /// The list is the file "&lt;program name&gt;.ini" in the firmware folder, one line per destination:
    /// destination;name shown;file name;version (major.minor.build).
    /// </summary>
    public class CheckForFirmwareUpdate : IUpdateHandler, IDisposable
    {
        private readonly CMeaUSBDeviceNet device;
        private readonly FirmwareIniListDictionary iniList = new FirmwareIniListDictionary();
        private readonly FirmwareCodeListDictionary codeList = new FirmwareCodeListDictionary();
        private string firmwarePath = "";
        private string iniName = "";

        public event Update UpdateEvent;

        public event OverwriteFirmwareEntry OverwriteFirmwareEntryEvent;

        public event PrepareForFirmwareUpdate PrepareForFirmwareUpdateEvent;

        public event PrepareDialog PrepareDialogEvent;

        public bool ShowAllButton { get; set; }

        public CheckForFirmwareUpdate(CMeaUSBDeviceNet device)
        {
            this.device = device;
        }

        public void SetFirmwarePath(string path)
        {
            firmwarePath = path ?? "";
        }

        public string GetPath() => firmwarePath;

        public CBranelorUsbNet GetDevice() => device;

        /// <summary>
        /// Reads the firmware list of the named program from the firmware folder.
        /// </summary>
        public void GetNewFirmwareFromIniFile(string name)
        {
            iniName = name;
            UpdateNewFirmwareFromIniFile();
        }

        public void UpdateNewFirmwareFromIniFile()
        {
            iniList.Clear();
            string file = Path.Combine(firmwarePath, iniName + ".ini");
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split(';');
                if (fields.Length < 4)
                    continue;
                string[] version = fields[3].Trim().Split('.');
                uint major, minor, build;
                if (version.Length < 3 || !uint.TryParse(version[0], out major) || !uint.TryParse(version[1], out minor) || !uint.TryParse(version[2], out build))
                    continue;
                iniList[fields[0].Trim()] = new FirmwareIniEntry
                {
                    destinationname = fields[0].Trim(),
                    nice_destinationname = fields[1].Trim(),
                    filename = fields[2].Trim(),
                    filevalid = File.Exists(Path.Combine(firmwarePath, fields[2].Trim())),
                    fileversion = (major << 24) | (minor << 16) | build
                };
            }
        }

        /// <summary>
        /// Compares each firmware destination of the device with the list; an entry the list names in another
        /// version needs the update, unless the overwrite event hides it.
        /// </summary>
        public void UpdateDictionary()
        {
            codeList.Clear();
            foreach (CFirmwareDestinationNet destination in Enum.GetValues(typeof(CFirmwareDestinationNet)))
            {
                FirmwareIniEntry ini;
                if (!iniList.TryGetValue(destination.ToString(), out ini))
                    continue;
                var entry = new FirmwareCodeEntry
                {
                    destinationcode = destination,
                    destinationname = ini.destinationname,
                    nice_destinationname = ini.nice_destinationname,
                    filename = ini.filename,
                    filevalid = ini.filevalid,
                    fileversion = ini.fileversion
                };
                try
                {
                    entry.version = device.GetFirmwareVersion(destination);
                    entry.versionstatus = 0;
                }
                catch (CUsbExceptionNet e)
                {
                    entry.versionstatus = e.Status;
                }
                entry.updateneeded = entry.versionstatus == 0 && entry.filevalid && entry.version != entry.fileversion;
                OverwriteFirmwareEntryEvent?.Invoke(this, entry);
                if (!entry.show)
                    entry.updateneeded = false;
                codeList[destination] = entry;
            }
        }

        public FirmwareCodeListDictionary GetFirmwareListDictionary() => codeList;

        public void PrepareForFirmwareUpdateEventHandler(bool prepare)
        {
            PrepareForFirmwareUpdateEvent?.Invoke(prepare);
        }

        public void PrepareDialogEventHandler(Form dialog)
        {
            PrepareDialogEvent?.Invoke(dialog);
        }

        /// <summary>
        /// Shows the update dialog; in automatic mode it updates at once.
        /// </summary>
        public void DoFirmwareUpdate(bool automatic, string caption)
        {
            using (var dialog = new UpdateDialog(this) { ShowAllButton = ShowAllButton })
            {
                dialog.SetCaption(caption);
                if (automatic)
                    dialog.SetAutomatic();
                dialog.ShowDialog();
            }
        }

        public void Dispose()
        {
            UpdateEvent = null;
        }
    }

    /// <summary>
    /// A headstage as the list of the headstage dialog shows it.
    /// </summary>
    public class HeadstageIDTypeObject
    {
        public HeadstageIDTypeObject(HeadStageIDType idType)
        {
            IdType = idType;
        }

        public HeadStageIDType IdType { get; private set; }

        public string AdditionalText { get; set; } = "";

        public override string ToString() => "W2100-HS " + IdType.ID.ToString("X4") + AdditionalText;
    }

    /// <summary>
    /// Texts of the headstage firmware states.
    /// </summary>
    public static class StringTable
    {
        public const string FirmwareHSStatusUnknown = "Unknown";
        public const string FirmwareHSStatusUpToDate = "Up to date";
        public const string FirmwareHSStatusUpdateNeeded = "Update needed";
        public const string FirmwareHSStatusProduction = "Production firmware";
        public const string FirmwareHSStatusStimNeedsNormal = "Stimulation firmware, needs normal firmware";
        public const string FirmwareHSStatusNeedsStim = "Needs stimulation firmware";
        public const string FirmwareHSStatusNeedsBc = "Needs Braincom firmware";
        public const string FirmwareHSStatusNeedsNormalFpga = "Needs normal FPGA firmware";
        public const string FirmwareHSStatusNeedsOptoFpga = "Needs Opto FPGA firmware";
        public const string FirmwareHSStatusNeedsBraincom64Fgpa = "Needs Braincom 64 FPGA firmware";
        public const string FirmwareHSStatusNeedsW16CombiFgpa = "Needs W16 Combi FPGA firmware";
    }

    /// <summary>
    /// Formats of the headstage messages.
    /// </summary>
    public static class w2100_hs_messages
    {
        public const string HSStatus = "X8";
    }
}

namespace Branelor.Usb
{
    using Branelor.UsbUpdateNetDll;

    /// <summary>
    /// The firmware check the program runs when it lists the devices.
    /// </summary>
    public static class FirmwareUpdate
    {
        /// <summary>
        /// Checks each listed device against the firmware list of the program in the firmware folder and offers the
        /// update dialog where a destination needs an update.
        /// </summary>
        public static void RunUsbUpdate(CBranelorUsbListNet usbList, string firmwarePath, string exeName)
        {
            foreach (CBranelorUsbListEntryNet entry in usbList.GetUsbListEntries())
            {
                var device = new CMeaUSBDeviceNet();
                if (device.Connect(entry) != 0)
                    continue;
                using (var check = new CheckForFirmwareUpdate(device))
                {
                    check.SetFirmwarePath(firmwarePath);
                    check.GetNewFirmwareFromIniFile(exeName);
                    check.UpdateDictionary();
                    foreach (FirmwareCodeEntry code in check.GetFirmwareListDictionary().Values)
                    {
                        if (code.updateneeded)
                        {
                            check.DoFirmwareUpdate(false, entry.DeviceName);
                            break;
                        }
                    }
                }
                device.Disconnect();
            }
        }
    }
}

/*
 * Static helpers for a Windows Forms firmware-update tool for USB headstages: text lookup with
 * fallback to the key, tooltip styling, and a check of a headstage's firmware state.
 * GetFirmwareHSUpdateNeeded first compares the PIC firmware type and, for W832 devices, the FPGA
 * firmware type with the type implied by the headstage ID. Only when these agree does it load the
 * firmware list named after the running executable and compare versions.
 * update_OverwriteFirmwareEntryEvent is hooked into that comparison.
 * GetStringAndColorFromFirmwareHSUpdateNeededEnum turns the result into a status text and
 * highlight color.
 */
using System.Windows.Forms;
using System.Drawing;

using Branelor.Usb;


namespace Branelor.UsbUpdateNetDll
{
    public class BranelorUsbUpdateTools
    {
        private static readonly System.Collections.Generic.Dictionary<string, string> toolTips = new System.Collections.Generic.Dictionary<string, string>
        {
            { "UpdateHS", "Update the firmware of the selected headstage" },
        };

        private static readonly System.Collections.Generic.Dictionary<string, string> messages = new System.Collections.Generic.Dictionary<string, string>
        {
            { "HeadStageCaption", "Headstage " },
            { "ErrorCaption", "Error" },
            { "NoUSBHSConnected", "No headstage is connected." },
            { "USBHSNotAvailable", "The headstage is not available (status " },
            { "NoHeadStageAvailable", "No headstage available" },
            { "NotCompatible2", " - not compatible -" },
        };

        /// <summary>
        /// A missing key is returned unchanged, so a gap in the table shows the key instead of
        /// throwing. For example, "Foo" yields "Foo" and "UpdateHS" yields its sentence.
        /// </summary>
        public static string GetToolTipString(string key) => toolTips.TryGetValue(key, out string text) ? text : key;

        /// <summary>
        /// Uses the same fallback as GetToolTipString: a key absent from the messages table is
        /// returned as its own text.
        /// </summary>
        public static string GetMessageString(string key) => messages.TryGetValue(key, out string text) ? text : key;

        /// <summary>
        /// The name of the running program, which names its firmware list.
        /// </summary>
        public static string GetExeName() => System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath);

        public static void SetToolTipParameters(ToolTip tool)
        {
            // Delays are in milliseconds: the tip stays up 20 s, appears after 1 s, and takes 200
            // ms to reappear on a neighbouring control. ShowAlways lets tips show while the form
            // is inactive.
            tool.AutoPopDelay = 20000;
            tool.InitialDelay = 1000;
            tool.ReshowDelay = 200;
            tool.ShowAlways = true;
            tool.BackColor = Color.LightYellow;
            tool.ForeColor = Color.Black;
            tool.IsBalloon = true;
        }

        /// <summary>
        /// GetFirmwareHSUpdateNeeded uses Unknown as its starting value and as the sign that no
        /// type mismatch was found, which is what triggers the version check.
        /// </summary>
        public enum FirmwareHSUpdateNeededEnum
        {
            Unknown,
            UpToDate,
            UpdateNeeded,
            ProductionFirmware,
            W4StimulationNeedsNormal,
            W4NeedsStimulationFirmware,
            W4NeedsBraincomFirmware,
            W832NeedsNormalFPGAFirmware,
            W832NeedsOptoFpgaFirmware,
            W832NeedsBraincom64FPGAFirmware,
            W832NeedsW16CombiFPGAFirmware
        }

        public static string GetStringAndColorFromFirmwareHSUpdateNeededEnum(FirmwareHSUpdateNeededEnum needed, out Color markcolor)
        {
            // Preset so that a value outside the enum, handled by the empty default branch,
            // returns an empty string with the window color.
            markcolor = SystemColors.Window;    // default

            string s = string.Empty;

            switch (needed)
            {
                case FirmwareHSUpdateNeededEnum.Unknown:
                    s = StringTable.FirmwareHSStatusUnknown;
                    markcolor = SystemColors.Window;
                    break;
                case FirmwareHSUpdateNeededEnum.UpToDate:
                    s = StringTable.FirmwareHSStatusUpToDate;
                    markcolor = SystemColors.Window;
                    break;
                // Only UpdateNeeded is yellow. Every firmware-type mismatch and production
                // firmware is red, and Unknown and UpToDate keep the window color.
                case FirmwareHSUpdateNeededEnum.UpdateNeeded:
                    s = StringTable.FirmwareHSStatusUpdateNeeded;
                    markcolor = Color.Yellow;
                    break;
                case FirmwareHSUpdateNeededEnum.ProductionFirmware:
                    s = StringTable.FirmwareHSStatusProduction;
                    markcolor = Color.Red;
                    break;
                case FirmwareHSUpdateNeededEnum.W4StimulationNeedsNormal:
                    s = StringTable.FirmwareHSStatusStimNeedsNormal;
                    markcolor = Color.Red;
                    break;
                case FirmwareHSUpdateNeededEnum.W4NeedsStimulationFirmware:
                    s = StringTable.FirmwareHSStatusNeedsStim;
                    markcolor = Color.Red;
                    break;
                case FirmwareHSUpdateNeededEnum.W4NeedsBraincomFirmware:
                    s = StringTable.FirmwareHSStatusNeedsBc;
                    markcolor = Color.Red;
                    break;
                case FirmwareHSUpdateNeededEnum.W832NeedsNormalFPGAFirmware:
                    s = StringTable.FirmwareHSStatusNeedsNormalFpga;
                    markcolor = Color.Red;
                    break;
                case FirmwareHSUpdateNeededEnum.W832NeedsOptoFpgaFirmware:
                    s = StringTable.FirmwareHSStatusNeedsOptoFpga;
                    markcolor = Color.Red;
                    break;
                case FirmwareHSUpdateNeededEnum.W832NeedsBraincom64FPGAFirmware:
                    s = StringTable.FirmwareHSStatusNeedsBraincom64Fgpa;
                    markcolor = Color.Red;
                    break;
                case FirmwareHSUpdateNeededEnum.W832NeedsW16CombiFPGAFirmware:
                    s = StringTable.FirmwareHSStatusNeedsW16CombiFgpa;
                    markcolor = Color.Red;
                    break;
                default:
                    break;
            }

            return s;
        }

        public static void update_OverwriteFirmwareEntryEvent(IUpdateHandler handler, FirmwareCodeEntry entry)
        {
            // Entries with a destination code below 128 get show cleared.
            // GetFirmwareHSUpdateNeeded then ignores them even when their updateneeded flag is
            // set.
            if ((int)entry.destinationcode < 128)
            {
                // don't show analog headstages, even if a different version 

                entry.show = false;
            }
        }

        public static FirmwareHSUpdateNeededEnum GetFirmwareHSUpdateNeeded(CMeaUSBDeviceNet device, string firmwarePath,
                                                                           int TimeSlotNr)
        {
            var returnType = FirmwareHSUpdateNeededEnum.Unknown;

            // The headstage ID and PIC firmware type are read for the given time slot; their order
            // relative to the FPGA query does not matter.
            var wrapperFunc = new CW2100_FunctionNet(device);

            var headstage = wrapperFunc.GetSelectedHeadstageState(TimeSlotNr);
            var picFirmware = wrapperFunc.GetPicFirmwareType(TimeSlotNr);
            uint fpgaFirmware;

            try
            {
                // The FPGA type is queried for slot 0. Any exception yields 0, which matches no
                // fpgaType (1 to 4), so a W832 whose query fails reports a needs-FPGA result.
                fpgaFirmware = wrapperFunc.GetFPGAFirmwareType(0);
            }
            catch
            {
                fpgaFirmware = 0;
            }

            if (picFirmware == 0)  // production firmware
            {
                returnType = FirmwareHSUpdateNeededEnum.ProductionFirmware;
            }
            else if (picFirmware == 0x01) // W832
            {
                uint fpgaType = 0x01;   // 0x01 = C/PEX Multiplexer
                // Masks clear selected ID bits before comparing. For 0x1534, & 0xEF00 gives
                // 0x0500, so Opto (2). For 0x6100, & 0xEE00 gives 0x6000, so 64-channel (3). For
                // 0x6200, & 0xEE00 gives 0x6200 and fails the second test, then & 0xEF00 gives
                // 0x6200, so W16 Combi (4).
                if ((headstage.IdType.TypeValue & 0xEF00) == 0x0500)
                    fpgaType = 0x02;   // 0x02 = C/PEX Multiplexer Opto, not MC Stimulus II!!
                else if ((headstage.IdType.TypeValue & 0xEE00) == 0x6000)
                    fpgaType = 0x03;   // 0x03 = C/PEX AD8x8 I-Mode, 64 Channel
                else if ((headstage.IdType.TypeValue & 0xEF00) == 0x6200)
                    fpgaType = 0x04;   // C/PEX W16 Combi FPGA

                // When the FPGA type matches, returnType stays Unknown, so the version check below
                // still runs.
                if (fpgaFirmware != fpgaType)
                {
                    if (fpgaType == 0x01)
                        returnType = FirmwareHSUpdateNeededEnum.W832NeedsNormalFPGAFirmware;
                    else if (fpgaType == 0x02)
                        returnType = FirmwareHSUpdateNeededEnum.W832NeedsOptoFpgaFirmware;
                    else if (fpgaType == 0x03)
                        returnType = FirmwareHSUpdateNeededEnum.W832NeedsBraincom64FPGAFirmware;
                    else if (fpgaType == 0x04)
                        returnType = FirmwareHSUpdateNeededEnum.W832NeedsW16CombiFPGAFirmware;
                }
            }
            else // W4-2100
            {
                uint firmwareType = 0x02;   // stimulus or multichannel
                // 0xFF0F keeps the high byte and the low nibble: 0x0412 becomes 0x0402, giving
                // type 3. 0xFE00 maps both 0x6000 and 0x6100 to 0x6000, giving type 4. Any other
                // ID expects type 2.
                if ((headstage.IdType.TypeValue & 0xFF0F) == 0x0402 ||
                   (headstage.IdType.TypeValue & 0xFF0F) == 0x0502)
                    firmwareType = 0x03;
                else if ((headstage.IdType.TypeValue & 0xFE00) == 0x6000)
                    firmwareType = 0x04;

                // This branch handles every PIC value other than 0 and 1, so an unexpected PIC
                // value is also reported as a mismatch.
                if (firmwareType != picFirmware)
                {
                    if (firmwareType == 2)
                        returnType = FirmwareHSUpdateNeededEnum.W4StimulationNeedsNormal;
                    else if (firmwareType == 3)
                        returnType = FirmwareHSUpdateNeededEnum.W4NeedsStimulationFirmware;
                    else if (firmwareType == 4)
                        returnType = FirmwareHSUpdateNeededEnum.W4NeedsBraincomFirmware;
                }
            }


            // File-based version checks run only when no type mismatch or production firmware was
            // detected.
            if (returnType == FirmwareHSUpdateNeededEnum.Unknown)
            {
                using (CheckForFirmwareUpdate update = new CheckForFirmwareUpdate(device))
                {
                    // we need to install our own handlers, to overwrite the UpdateDictionaryEvent because we want to handle
                    //   update of analog headstages only for this menu option
                    update.OverwriteFirmwareEntryEvent += new OverwriteFirmwareEntry(update_OverwriteFirmwareEntryEvent);

                    // Order matters: the path is set first, then the list named after the
                    // executable is read, and only then is the dictionary evaluated.
                    update.SetFirmwarePath(firmwarePath);
                    update.GetNewFirmwareFromIniFile(GetExeName());
                    update.UpdateDictionary();

                    FirmwareCodeListDictionary dict = update.GetFirmwareListDictionary();
                    bool showupdate = false;
                    bool devicefirmware = false;

                    // An entry with versionstatus 0 marks that device firmware was found. An
                    // update counts only if the entry is both needed and still shown after the
                    // handler ran.
                    foreach (var kvp in dict)
                    {
                        if (kvp.Value.versionstatus == 0)
                            devicefirmware = true;
                        if (kvp.Value.updateneeded && kvp.Value.show)
                            showupdate = true;
                    }
                    // Without any versionstatus 0 entry, the result stays Unknown even if visible
                    // updates exist.
                    if (devicefirmware) 
                        returnType = showupdate ? FirmwareHSUpdateNeededEnum.UpdateNeeded : FirmwareHSUpdateNeededEnum.UpToDate;
                }
            }
            return returnType;
        }
    }
}

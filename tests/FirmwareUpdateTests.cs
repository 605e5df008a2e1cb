/*
 * Checks the firmware update path against the USB library, first with no device and then with the
 * one device it lists when BRANELOR_USB_SIMULATE is set. Each test gets its own temporary firmware
 * folder holding an ini file of "destination;label;file;version" lines and the files those lines
 * name; Dispose clears the variable and deletes the folder. The update test reads the wanted
 * versions, finds which destinations need an update, runs the update dialog automatically and then
 * checks the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Branelor.Usb;
using Branelor.UsbUpdateNetDll;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// The firmware check of 017 on the device driver stand-in: without a device, and with its simulated MEA2100
    /// (environment variable BRANELOR_USB_SIMULATE).
    /// </summary>
    [Collection("MainProgram")]
    public class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps the folders apart; xUnit builds a new instance for each test, so the
        /// constructor and Dispose bracket every test.
        /// </summary>
        private readonly string firmware = Path.Combine(Path.GetTempPath(), "cardio2d-firmware-" + Guid.NewGuid().ToString("N"));

        public FirmwareUpdateTests()
        {
            Directory.CreateDirectory(firmware);
            File.WriteAllLines(Path.Combine(firmware, "Cardio2D.ini"), new[]
            {
                "FIRMWARE_FOR_AMP_A;Amplifier;amplifier.fw;1.1.0",
                "CFIRM_DEST_FPGA_MEA2100HS;Headstage FPGA;fpga.fw;1.0.0",
                "FIRMWARE_FOR_AMP_B;Amplifier B;amplifier.fw;1.1",       // a version that can't be read: passed over
            });
            File.WriteAllText(Path.Combine(firmware, "amplifier.fw"), "1.1.0\n");
            File.WriteAllText(Path.Combine(firmware, "fpga.fw"), "1.0.0\n");
        }

        public void Dispose()
        {
            // The variable belongs to the whole process, so it is cleared for the tests that run
            // later.
            Environment.SetEnvironmentVariable("BRANELOR_USB_SIMULATE", null);
            Directory.Delete(firmware, true);
        }

        [Fact]
        public void WithoutADeviceNothingIsListedOrUpdated()
        {
            var list = new CBranelorUsbListNet(DeviceEnumNet.BRANELOR_USB_MEA);

            // With no device, the run is expected to return without error and the list to stay
            // empty.
            FirmwareUpdate.RunUsbUpdate(list, firmware, "Cardio2D");

            Assert.Equal(0u, list.GetNumberOfDevices());
        }

        [Fact]
        public void OlderFirmwareOfTheSimulatedDeviceIsUpdatedFromTheFirmwareFolder()
        {
            // The variable is set before the list is built, so the list holds exactly one entry; a
            // return of 0 from Connect is what the test takes as success.
            Environment.SetEnvironmentVariable("BRANELOR_USB_SIMULATE", "MEA2100");
            CBranelorUsbListEntryNet entry = new CBranelorUsbListNet(DeviceEnumNet.BRANELOR_USB_MEA).GetUsbListEntries().Single();
            var device = new CMeaUSBDeviceNet();
            Assert.Equal(0u, device.Connect(entry));
            var check = new CheckForFirmwareUpdate(device);
            var prepared = new List<bool>();
            check.PrepareForFirmwareUpdateEvent += prepare => prepared.Add(prepare);
            check.SetFirmwarePath(firmware);
            // The name matches Cardio2D.ini in the folder; amplifier A is then expected to need an
            // update, the FPGA not, and amplifier B, whose version can't be read, to be absent.
            check.GetNewFirmwareFromIniFile("Cardio2D");
            check.UpdateDictionary();
            FirmwareCodeEntry amplifier = check.GetFirmwareListDictionary()[CFirmwareDestinationNet.FIRMWARE_FOR_AMP_A];
            Assert.True(amplifier.updateneeded);
            Assert.False(check.GetFirmwareListDictionary()[CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS].updateneeded);
            Assert.False(check.GetFirmwareListDictionary().ContainsKey(CFirmwareDestinationNet.FIRMWARE_FOR_AMP_B));

            using (var dialog = new UpdateDialog(check))
            {
                dialog.SetAutomatic();
                dialog.Show();
                // The dialog is shown without blocking, so the message loop is pumped up to 100
                // times until both prepare events, expected as true then false, have arrived.
                for (int i = 0; i < 100 && prepared.Count < 2; i++)
                    Application.DoEvents();
            }

            Assert.Equal(new[] { true, false }, prepared);
            // Afterwards the device reports a new version for amplifier A and its entry no longer
            // needs an update.
            Assert.Equal(0x01010000u, device.GetFirmwareVersion(CFirmwareDestinationNet.FIRMWARE_FOR_AMP_A));
            Assert.False(check.GetFirmwareListDictionary()[CFirmwareDestinationNet.FIRMWARE_FOR_AMP_A].updateneeded);
        }
    }
}

/*
 * Drives an external stimulus generator over USB. It keeps a list of connected devices, selects
 * the one matching the stored stimulation settings, downloads a biphasic pulse pattern to one
 * channel and starts or stops it. The device list is rebuilt on every USB arrival and removal, and
 * removal of the selected device raises EvtExternalStgRemoved. Members that talk to the hardware
 * connect, make their calls and disconnect, and skip the hardware when no device is selected or
 * the connect fails. SetDevice reads the resolutions into stgParams, which STGValue needs to
 * convert amplitudes.
 */
using Branelor.CardioFileIO;
using Branelor.Usb;
using System;
using System.Collections.Generic;

namespace Cardio2D
{
    internal class StimulatorExtSTG
    {
        private CStg200xDownloadNet stg = new CStg200xDownloadNet();
        private CBranelorUsbListEntryNet currentDevice;
        private PropertyStimulateExtSTG propStimulate;
        private STGParams stgParams = new STGParams();
        /// <summary>
        /// Arrival and removal events of this list drive UpdateDeviceList.
        /// </summary>
        private CBranelorUsbListNet usbList = new CBranelorUsbListNet(DeviceEnumNet.BRANELOR_ALL_DEVICES);

        public List<CBranelorUsbListEntryNet> DeviceList { get; private set; }
        public DeviceIdNet CurrentDeviceID { get; private set; }
        public string CurrentSerialNumber { get; private set; }

        /// <summary>
        /// Returns 0 when no device is selected or the connect fails, otherwise the analog channel
        /// count read from the device.
        /// </summary>
        public int ChannelCount
        {
            get
            {
                int count = 0;
                if (this.currentDevice != null)
                {
                    if (stg.Connect(currentDevice) == (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_SUCCESS)
                    {
                        count = (int)this.stg.GetNumberOfAnalogChannels();
                        this.stg.Disconnect();
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Returns 1,000,000 divided by the device output rate with integer division, so a rate of
        /// 50,000 gives 20; returns -1 when no device is selected or the connect fails.
        /// </summary>
        public long TimeBase
        {
            get
            {
                if (this.currentDevice != null)
                {
                    if (this.stg.Connect(this.currentDevice) == (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_SUCCESS)
                    {
                        long rate = (long)this.stg.GetOutputRate();
                        this.stg.Disconnect();
                        return (1000000 / rate);
                    }
                }
                return -1;
            }
        }

        public int CurrentChannel
        {
            get
            {
                return propStimulate.CurrentChannel;
            }
        }

        /// <summary>
        /// CurrentChannel minus one, used for the device calls: channel 1 becomes index 0 and
        /// start/stop mask 1 &lt;&lt; 0 = 1, and channel 3 becomes index 2 and mask 4.
        /// </summary>
        private int CurrentChannelInternal
        {
            get
            {
                return CurrentChannel - 1;
            }
        }

        public event Action<STGRemovedEventArgs> EvtExternalStgRemoved;

        /// <summary>
        /// Builds the device list first, then calls SetDevice for each listed device whose product
        /// ID and serial number match the saved settings, so a previously used generator is picked
        /// up again.
        /// </summary>
        public StimulatorExtSTG(PropertyStimulateExtSTG propertyStimulate)
        {
            this.propStimulate = propertyStimulate;
            DeviceList = new List<CBranelorUsbListEntryNet>() { };
            usbList.DeviceArrival += ArrivalCallback;
            usbList.DeviceRemoval += RemovalCallback;
            CurrentDeviceID = new DeviceIdNet();
            CurrentSerialNumber = "";
            UpdateDeviceList();
            foreach (CBranelorUsbListEntryNet device in DeviceList)
            {
                if ((int)device.DeviceId.IdProduct == this.propStimulate.ProductID && device.SerialNumber == this.propStimulate.SerialNumber)
                {
                    SetDevice(device);
                }
            }
        }

        /// <summary>
        /// Switches only when no device is set yet or the vendor or product ID differs; a device
        /// with the same IDs but another serial number is not taken. On a switch, the IDs and
        /// serial are saved back into the settings. After connecting, the ranges of the current
        /// channel, the resolution of channel 0 and the DAC resolution are read into stgParams.
        /// </summary>
        public void SetDevice(CBranelorUsbListEntryNet device)
        {
            if (this.currentDevice == null ||
                this.currentDevice.DeviceId.IdVendor != device.DeviceId.IdVendor ||
                this.currentDevice.DeviceId.IdProduct != device.DeviceId.IdProduct)
            {
                this.currentDevice = device;
                this.propStimulate.VendorID = (int)this.currentDevice.DeviceId.IdVendor;
                this.propStimulate.ProductID = (int)this.currentDevice.DeviceId.IdProduct;
                this.propStimulate.SerialNumber = this.currentDevice.SerialNumber;
                this.CurrentDeviceID = device.DeviceId;
                this.CurrentSerialNumber = device.SerialNumber;

                if (this.stg.Connect(currentDevice) == (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_SUCCESS)
                {
                    this.stg.GetAnalogRanges(CurrentChannelInternal, ref stgParams.URange, ref stgParams.IRange);
                    this.stg.GetAnalogResolution(0, ref stgParams.URes, ref stgParams.IRes);
                    this.stgParams.DacResolution = this.stg.GetDACResolution();

                    uint n = this.stg.GetNumberOfTriggerInputs();
                    uint[] clearM = new uint[n];
                    uint[] setM = new uint[n];
                    uint[] toggleM = new uint[n];
                    // Each trigger input i gets bit i in both the clear and set masks and no
                    // toggle; with three inputs the masks are 1, 2 and 4.
                    for (int i = 0; i < n; i++)
                    {
                        clearM[i] = (uint)1 << i;
                        setM[i] = (uint)1 << i;
                        toggleM[i] = 0;
                    }
                    this.stg.SetupTrigger((uint)0, clearM, setM, toggleM);

                    this.stg.Disconnect();
                }
            }
        }

        private void ArrivalCallback(CBranelorUsbListEntryNet entry)
        {
            UpdateDeviceList();
        }

        private void RemovalCallback(CBranelorUsbListEntryNet entry)
        {
            // The list is refreshed before the check. The event fires only when the removed entry
            // has the selected device's product ID and serial number.
            UpdateDeviceList();
            if (this.currentDevice != null && 
                this.currentDevice.DeviceId.IdProduct == entry.DeviceId.IdProduct && 
                this.currentDevice.SerialNumber == entry.SerialNumber)
            {
                this.EvtExternalStgRemoved?.Invoke(new STGRemovedEventArgs(this.currentDevice.DeviceName, this.currentDevice.SerialNumber));
            }
        }

        private void UpdateDeviceList()
        {
            DeviceList.Clear();
            for (uint i = 0; i < this.usbList.GetNumberOfDevices(); i++)
            {
                CBranelorUsbListEntryNet entry = this.usbList.GetUsbListEntry(i);
                // Entries that DeviceHelper identifies as Stg2100 or Me2100 are left out of the
                // list.
                if (!DeviceHelper.IsStg2100(entry) && !DeviceHelper.IsMe2100(entry.DeviceId))
                {
                    DeviceList.Add(this.usbList.GetUsbListEntry(i));
                }
            }
        }

        /// <summary>
        /// Converts an amplitude to a DAC word. The value is divided by 1,000,000 and then by URes,
        /// both with integer truncation, and a negative result is stored as its magnitude with the
        /// top DAC bit set. Example with DacResolution 16 and URes 1: value -2,000,000,000 gives
        /// -2000, stored as 2000 | 0x8000 = 34768.
        /// </summary>
        private ushort STGValue(long value, STGParams param)
        {
            ushort stgValue;
            ushort dacBits = (ushort)(1 << (param.DacResolution - 1));
            int valueScaled = (int)(value / 1000000);
            long stgBits = valueScaled / param.URes;
            if (stgBits < 0)
            {
                stgValue = (ushort)(((-stgBits) | dacBits));
            }
            else
            {
                stgValue = (ushort)(((stgBits)));
            }
            return stgValue;
        }

        public void Start()
        {
            // The flag is saved in the settings before the download, even when no device is
            // selected.
            this.propStimulate.Stimulate = true;
            DownloadAndStart();
        }


        private void DownloadAndStart()
        {
            if (this.currentDevice != null)
            {
                if (this.stg.Connect(this.currentDevice) == (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_SUCCESS)
                {
                    // Earlier channel and sync data are cleared before the new pattern is sent.
                    this.stg.ClearChannelData((uint)this.CurrentChannelInternal);
                    this.stg.ClearSyncData((uint)this.CurrentChannelInternal);

                    // Three segments paired by index with durationUS: first phase amplitude,
                    // second phase amplitude, then zero for the inter pulse interval.
                    ushort[] biphasic = new ushort[3];
                    UInt64[] durationUS = new UInt64[3];
                    biphasic[0] = STGValue(this.propStimulate.FirstPhaseAmplitude, this.stgParams);
                    biphasic[1] = STGValue(this.propStimulate.SecondPhaseAmplitude, this.stgParams);
                    biphasic[2] = STGValue(0, this.stgParams); // All Zeros: ipi

                    durationUS[0] = (UInt64)this.propStimulate.FirstPhaseDuration;
                    durationUS[1] = (UInt64)this.propStimulate.SecondPhaseDuration;
                    durationUS[2] = (UInt64)this.propStimulate.InterPulseInterval;

                    this.stg.SendChannelData((uint)this.CurrentChannelInternal, biphasic, durationUS);
                    this.stg.SetVoltageMode((uint)this.CurrentChannelInternal);

                    if (this.propStimulate.SyncOut)
                    {
                        ushort[] pattern = new ushort[2];
                        UInt64[] durationPattern = new UInt64[2];

                        pattern[0] = 1; // Trigger once
                        pattern[1] = 0; // No trigger
                        // Example: phases of 100 and 100, extension 50 and interval 1000 give a
                        // sync high time of 250 and a low time of 950, so the sync period of 1200
                        // equals the stimulus period.
                        durationPattern[0] = (UInt64)(this.propStimulate.FirstPhaseDuration + this.propStimulate.SecondPhaseDuration + this.propStimulate.SyncOutExtension); // Trigger at stimulus begin and extension time
                        durationPattern[1] = (UInt64)(this.propStimulate.InterPulseInterval - this.propStimulate.SyncOutExtension); // No trigger during inter pulse interval, minus extension time

                        this.stg.SendSyncData((uint)this.CurrentChannelInternal, pattern, durationPattern);
                    }

                    // Starts only the current channel, through its bit mask.
                    this.stg.SendStart((uint)(1 << CurrentChannelInternal));
                    this.stg.Disconnect();
                }
            }
        }

        public void Stop()
        {
            // The flag is cleared even when no device is selected or the connect fails.
            this.propStimulate.Stimulate = false;
            if (this.currentDevice != null)
            {
                if (this.stg.Connect(this.currentDevice) == (uint)enBranelorUsbErrorCodes.BRANELOR_USB_ERROR_CODE_SUCCESS)
                {
                    this.stg.SendStop((uint)(1 << CurrentChannelInternal));
                    this.stg.Disconnect();
                }
            }
        }

        /// <summary>
        /// True if any listed device matches the vendor ID, product ID and serial number of the
        /// given settings; the selected device plays no part.
        /// </summary>
        public bool HardwareFitsSettings(PropertyStimulateExtSTG propertyStimulate)
        {
            bool available = false;
            foreach (CBranelorUsbListEntryNet device in DeviceList)
            {
                if ((int)device.DeviceId.IdVendor == propertyStimulate.VendorID && (int)device.DeviceId.IdProduct == propertyStimulate.ProductID && device.SerialNumber == propertyStimulate.SerialNumber)
                {
                    available = true;
                }
            }
            return available;
        }

        /// <summary>
        /// Filled by SetDevice and all zero until a device has been connected.
        /// </summary>
        private class STGParams
        {
            public int URange = 0;
            public int IRange = 0;
            public int URes = 0;
            public int IRes = 0;
            public int DacResolution = 0;
        }

        public class STGRemovedEventArgs : EventArgs
        {
            public string DeviceName { get; }
            public string SerialNumber { get; }

            public STGRemovedEventArgs(string deviceName, string serialNumber)
            {
                this.DeviceName = deviceName;
                this.SerialNumber = serialNumber;
            }
        }
    }
}

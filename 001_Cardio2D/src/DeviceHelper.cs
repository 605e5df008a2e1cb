/*
 * Answers capability questions about supported acquisition devices: which product family a USB
 * device ID belongs to, whether a setup uses the STG2100 stimulation layout, how many stimulus
 * units and stimulus IDs apply, and which digital, auxiliary or external-stimulation features a
 * device allows. Most checks reduce to matching the vendor and product IDs on a DeviceIdNet, or
 * mapping them to enDataAcquisitionSystem through TranslateDataAcquisitionSystem. The headstage
 * checks query a connected SCU device one headstage at a time and build an index-to-connector map,
 * which IsStg2100 and GetHomogeneousScuConnectedHeadstageIndexes then read. The class holds no
 * state, so its methods can be called in any order.
 */
namespace Cardio2D
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   using Branelor.CardioFileIO;
   using Branelor.Usb;

   /// <summary>
   /// Abstract with only static members, so it works as a namespace for helpers and is never
   /// instantiated.
   /// </summary>
   public abstract class DeviceHelper
   {
      #region Public methods

      public static bool IsMea2100OrMea2100Lite(DeviceIdNet deviceID)
      {
         // The property pattern fails on a null deviceID, so null gives false here and in every
         // sibling check built the same way.
         return deviceID is { IdVendor: VendorIdEnumNet.BRANELOR, IdProduct: ProductIdEnumNet.MEA2100_60 or ProductIdEnumNet.MEA2100_120 };
      }

      public static bool IsMe2100OrMea2100Mini(DeviceIdNet deviceID)
      {
         return deviceID is { IdVendor: VendorIdEnumNet.BRANELOR, IdProduct: ProductIdEnumNet.ME2100_120 or ProductIdEnumNet.MEA2100_120B };
      }

      public static bool IsMe2100(DeviceIdNet deviceID)
      {
         return deviceID is { IdVendor: VendorIdEnumNet.BRANELOR, IdProduct: ProductIdEnumNet.ME2100_120 };
      }

      public static bool IsMea2100Mini(DeviceIdNet deviceID)
      {
         return deviceID is { IdVendor: VendorIdEnumNet.BRANELOR, IdProduct: ProductIdEnumNet.MEA2100_120B };
      }

      public static bool IsMea2100_256(DeviceIdNet deviceID)
      {
         return deviceID is { IdVendor: VendorIdEnumNet.BRANELOR, IdProduct: ProductIdEnumNet.MEA2100_256 };
      }

      public static bool IsIFBDevice(DeviceIdNet deviceID)
      {
         // Covers five product IDs (MEA2100_60, MEA2100_120, ME2100_120, MEA2100_120B,
         // MEA2100_256); MEA2100_32 and the USB_ME64 family are not IFB devices.
         return IsMea2100OrMea2100Lite(deviceID) || IsMe2100OrMea2100Mini(deviceID) || IsMea2100_256(deviceID);
      }

      public static int GetChipCountFromMeaConnectors(IReadOnlyList<enMEAConnector> meaConnectors)
      {
         // Example: [MEA120MLR, MEA60, Unknown] counts 2 + 1 + 0 = 3; an empty list gives 0.
         int stimulusUnitCount = 0;
         foreach (enMEAConnector meaConnector in meaConnectors)
         {
            switch (meaConnector)
            {
               case enMEAConnector.Undefined:
               case enMEAConnector.Unknown:
                  continue;

               case enMEAConnector.MEA120MLR:
                  stimulusUnitCount += 2; // Long piggyback cable with RE in - two output sections need to be driven to compensate impedance mismatch
                  continue;

               default:
                  stimulusUnitCount += 1;
                  break;
            }
         }

         return stimulusUnitCount;
      }

      public static bool IsStg2100(PropertyDataSource settingsDataSource)
      {
         // && binds tighter than ||, so the middle clause reads (IsMe2100OrMea2100Mini && no Hs32
         // connector); a null data source gives false.
         return settingsDataSource is not null &&
                (settingsDataSource.IsMea2100OrMea2100Lite() ||
                 settingsDataSource.IsMe2100OrMea2100Mini() && !settingsDataSource.MEAConnectors.Contains(enMEAConnector.MEA256_Me2100_Hs32) ||
                 settingsDataSource.DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100_256);
      }

      public static bool IsStg2100(CBranelorUsbListEntryNet usbListEntry)
      {
         // Decides from the device ID alone except for the ME2100, which needs a live headstage
         // probe.
         if (IsMea2100OrMea2100Lite(usbListEntry.DeviceId) || IsMea2100_256(usbListEntry.DeviceId))
         {
            return true;
         }

         if (IsMe2100OrMea2100Mini(usbListEntry.DeviceId))
         {
            // Me2100 can use a HS32 which is not based on the STG2100 architecture so we need to check if any of the HSs are HS32
            if (IsMe2100(usbListEntry.DeviceId))
            {
               // The connection is released only if this method opened it (ownsConnection), so a
               // connection held by someone else is left open.
               CBranelorUsbNet usbDevice = new CBranelorUsbNet(BranelorBusTypeEnumNet.BRANELOR_USB_BUS);
               bool ownsConnection = false;
               if (!usbDevice.IsConnected())
               {
                  // The result of Connect is discarded; success is judged by the IsConnected check
                  // that follows, and a failed connection makes the whole answer false.
                  _ = usbDevice.Connect(usbListEntry);
                  ownsConnection = true;
               }

               if (usbDevice.IsConnected())
               {
                  Dictionary<int, enMEAConnector> headstageConfig = GetHomogeneousScuHeadstageConfiguration(new CSCUFunctionNet(usbDevice), usbDevice.GetDeviceId());

                  // Disconnect happens before the map is inspected, because the map is already
                  // built and the device is no longer needed.
                  if (ownsConnection)
                  {
                     usbDevice.Disconnect();
                  }

                  if (headstageConfig.Values.Contains(enMEAConnector.MEA256_Me2100_Hs32))
                  {
                     // Me2100+Hs32 (256ch IFB architecture)
                     return false;
                  }
               }
               else
               {
                  return false;
               }
            }
            // Reached by an MEA2100 Mini, which is never probed, and by an ME2100 whose headstages
            // include no Hs32.
            return true;
         }
         return false;
      }

      public static bool IsStg2100(DeviceIdNet deviceID, List<enMEAConnector> meaConnectors)
      {
         // Offline variant: uses the caller's connector list instead of probing hardware.
         return IsIFBDevice(deviceID) && !meaConnectors.Contains(enMEAConnector.MEA256_Me2100_Hs32);
      }

      public static int[] GetStg2100StimulusIDs(DeviceIdNet deviceID)
      {
         List<int> stimulusIDs = [];

         // Example: MEA2100_60 gives [1, 2, 3], ME2100_120 gives [1, 2], and any non-IFB device
         // keeps 0 and returns an empty array.
         int stimuliCount = 0;
         if (IsMea2100OrMea2100Lite(deviceID))
         {
            stimuliCount = 3;
         }
         else if (IsMe2100OrMea2100Mini(deviceID) ||
             IsMea2100_256(deviceID))
         {
            stimuliCount = 2;
         }

         for (int stimulus = 1; stimulus <= stimuliCount; ++stimulus)
         {
            stimulusIDs.Add(stimulus);
         }

         return stimulusIDs.ToArray();
      }

      public static List<int> GetMe2100Hs32ExternalReferenceElectrodeSacrificeIDs(enMe2100Hs32ReferenceElectrodeSwitch me2100ReferenceElectrodeSwitch, IReadOnlyList<enMEAConnector> dataSourceMeaConnectors)
      {
         // Returns one channel ID per MEA120 headstage; other connector types contribute nothing.
         List<int> disableChannelIDs = [];

         // Disable one electrode (for external reference) per headstage
         for (int headstageIndex = 0; headstageIndex < dataSourceMeaConnectors.Count; ++headstageIndex)
         {
            if (dataSourceMeaConnectors[headstageIndex] == enMEAConnector.MEA120)
            {
               switch (me2100ReferenceElectrodeSwitch)
               {
                  case enMe2100Hs32ReferenceElectrodeSwitch.None:
                     continue;

                  case enMe2100Hs32ReferenceElectrodeSwitch.SwitchTo32:
                     // Each headstage spans 64 IDs in this formula and the switch picks a
                     // zero-based offset within it. Example: headstage 1 with SwitchTo64 gives 64
                     // + 16 - 1 = 79; headstage 0 with SwitchTo32 gives 7.
                     disableChannelIDs.Add((headstageIndex * 64) + 8 - 1);
                     continue;

                  case enMe2100Hs32ReferenceElectrodeSwitch.SwitchTo64:
                     disableChannelIDs.Add((headstageIndex * 64) + 16 - 1);
                     continue;

                  case enMe2100Hs32ReferenceElectrodeSwitch.SwitchTo96:
                     disableChannelIDs.Add((headstageIndex * 64) + 24 - 1);
                     continue;

                  case enMe2100Hs32ReferenceElectrodeSwitch.SwitchTo128:
                     disableChannelIDs.Add((headstageIndex * 64) + 32 - 1);
                     continue;

                  default:
                     continue;
               }
            }
         }
         
         return disableChannelIDs;
      }

      public static List<int> GetHomogeneousScuConnectedHeadstageIndexes(CSCUFunctionNet connectedScuDevice, DeviceIdNet deviceID)
      {
         List<int> connectedHeadstageIndexes = new List<int>();
         // Every index whose entry is not Unknown counts as connected; if the SCU query throws
         // partway, only the entries gathered before the failure are considered.
         foreach (var kvp in DeviceHelper.GetHomogeneousScuHeadstageConfiguration(connectedScuDevice, deviceID))
         {
            if (kvp.Value != enMEAConnector.Unknown)
            {
               connectedHeadstageIndexes.Add(kvp.Key);
            }
         }
         
         return connectedHeadstageIndexes;
      }

      public static Dictionary<int, enMEAConnector> GetHomogeneousScuHeadstageConfiguration(CSCUFunctionNet scuDevice, DeviceIdNet deviceID)
      {
         // Maps every probed headstage index to a connector; a null SCU device or an immediate USB
         // failure yields an empty map.
         Dictionary<int, enMEAConnector> headstageConfiguration = [];

         if (scuDevice is not null)
         {
            try
            {
               // Set from the first available headstage whose ID is recognised and then kept, so
               // later headstages must match that type or be recorded as Unknown; this is what
               // makes the map homogeneous.
               enMEAConnector meaConnector = enMEAConnector.Undefined;
               uint maxHeadstages = scuDevice.GetMaxNumberOfHeadstages();
               for (int iHs = 0; iHs < maxHeadstages; ++iHs)
               {
                  if (scuDevice.IsHeadstageAvailable((uint)iHs))
                  {
                     SCU_HeadstageIdEnumNet hsID = scuDevice.GetHeadstageID((uint)iHs);
                     uint hsNoOfAnalogChannels = scuDevice.GetHeadstageNumberOfAnalogChannels((uint)iHs);
                     if (meaConnector == enMEAConnector.Undefined)
                     {
                        switch (hsID)
                        {
                           case SCU_HeadstageIdEnumNet.MeaHeadstage1024ChannelsMini: meaConnector = enMEAConnector.MEA60_1024Mini; break;
                           case SCU_HeadstageIdEnumNet.MeaHeadstage256ChannelsMini: meaConnector = enMEAConnector.MEA2100_Mini; break;
                           case SCU_HeadstageIdEnumNet.MeaHeadstage60Channels: meaConnector = enMEAConnector.MEA60; break;
                           case SCU_HeadstageIdEnumNet.MeaHeadstage120Channels: meaConnector = enMEAConnector.MEA120; break;
                           case SCU_HeadstageIdEnumNet.MeaHeadstage256ChannelsHs32: meaConnector = enMEAConnector.MEA256_Me2100_Hs32; break;
                           default: break;
                        }
                     }

                     // A headstage is accepted only when its ID, the locked-in connector type, its
                     // analog channel count and the device family all agree. Example: on an
                     // ME2100, a 120-channel headstage reporting 32 analog channels maps to
                     // MEA120, but reporting 60 it maps to Unknown.
                     if (hsID == SCU_HeadstageIdEnumNet.MeaHeadstage256ChannelsHs32 &&
                         meaConnector == enMEAConnector.MEA256_Me2100_Hs32 &&
                         hsNoOfAnalogChannels == 32 &&
                         DeviceHelper.IsMe2100(deviceID))
                     {
                        headstageConfiguration.Add(iHs, enMEAConnector.MEA256_Me2100_Hs32);
                     }
                     else if (hsID == SCU_HeadstageIdEnumNet.MeaHeadstage120Channels &&
                              meaConnector == enMEAConnector.MEA120 &&
                              hsNoOfAnalogChannels == 32 &&
                              DeviceHelper.IsMe2100(deviceID))
                     {
                        headstageConfiguration.Add(iHs, enMEAConnector.MEA120);
                     }
                     else if (hsID == SCU_HeadstageIdEnumNet.MeaHeadstage60Channels &&
                              meaConnector == enMEAConnector.MEA60 &&
                              hsNoOfAnalogChannels == 32 &&
                              DeviceHelper.IsMe2100(deviceID))
                     {
                        headstageConfiguration.Add(iHs, enMEAConnector.MEA60);
                     }
                     else if (hsID == SCU_HeadstageIdEnumNet.MeaHeadstage1024ChannelsMini &&
                              meaConnector == enMEAConnector.MEA60_1024Mini &&
                              hsNoOfAnalogChannels == 60 &&
                              DeviceHelper.IsMea2100Mini(deviceID))
                     {
                        headstageConfiguration.Add(iHs, enMEAConnector.MEA60_1024Mini);
                     }
                     else if (hsID == SCU_HeadstageIdEnumNet.MeaHeadstage256ChannelsMini &&
                              meaConnector == enMEAConnector.MEA2100_Mini &&
                              hsNoOfAnalogChannels == 60 &&
                              DeviceHelper.IsMea2100Mini(deviceID))
                     {
                        headstageConfiguration.Add(iHs, enMEAConnector.MEA2100_Mini);
                     }
                     else
                     {
                        // Unrecognised or mismatched headstages still get an entry, so every index
                        // below the reported maximum appears in the map unless an exception stops
                        // the loop.
                        headstageConfiguration.Add(iHs, enMEAConnector.Unknown);
                     }
                  }
                  else
                  {
                     // Absent headstages are marked Unknown rather than omitted, which callers
                     // rely on when they filter by value.
                     headstageConfiguration.Add(iHs, enMEAConnector.Unknown);
                  }
               }
            }
            catch (CUsbExceptionNet)
            {
               // do nothing
            }
         }

         return headstageConfiguration;
      }

      /// <summary>
      /// Return true if the current device is allowed to use the digital events.
      /// </summary>
      /// <param name="deviceID">DAS device id</param>
      /// <returns>true if feature authorized</returns>
      public static bool IsDigitalChannelAllowed(DeviceIdNet deviceID)
      {
         // Unmapped vendor and product pairs translate to Undefined, which the overload below
         // rejects.
         return IsDigitalChannelAllowed(DeviceHelper.TranslateDataAcquisitionSystem(deviceID.IdProduct, deviceID.IdVendor));
      }

      /// <summary>
      /// Return true if the current device is allowed to use the digital events.
      /// </summary>
      /// <param name="dataAcquisitionSystem">Data acquisition system</param>
      /// <returns>true if feature authorized</returns>
      public static bool IsDigitalChannelAllowed(enDataAcquisitionSystem dataAcquisitionSystem)
      {
         // MEA2100_32 is allowed here although it is not an IFB device, while USB_ME128_FAMILY_BS
         // and BIOCAM_X fall through to false.
         switch (dataAcquisitionSystem)
         {
            case enDataAcquisitionSystem.MEA2100_60:
            case enDataAcquisitionSystem.MEA2100_120:
            case enDataAcquisitionSystem.MEA2100_32:
            case enDataAcquisitionSystem.USB_ME64_DMA:
            case enDataAcquisitionSystem.USB_ME64_BI:
            case enDataAcquisitionSystem.USB_ME64_BI_MDF:
            case enDataAcquisitionSystem.USB_ME64_BI_TUTOR:
            case enDataAcquisitionSystem.ME2100_120:
            case enDataAcquisitionSystem.MEA2100_120B:
            case enDataAcquisitionSystem.MEA2100_256:
               return true;
         }
         return false;
      }

      /// <summary>
      /// Return which auxiliary analog channels are enabled (8 channels for the MEA2100 device family, none otherwise)
      /// </summary>
      /// <param name="deviceID">DAS Device id</param>
      /// <param name="serialNumber">DAS serial number</param>
      /// <param name="meaConnectors">List of the MEA connector for each headstages</param>
      /// <returns>The array which indicates which channels are enabled</returns>
      public static bool[] IsAuxAnalogChannelAllowed(DeviceIdNet deviceID, string serialNumber, IReadOnlyList<enMEAConnector> meaConnectors)
      {
         return IsAuxAnalogChannelAllowed(DeviceHelper.TranslateDataAcquisitionSystem(deviceID.IdProduct, deviceID.IdVendor), serialNumber, meaConnectors);
      }

      /// <summary>
      /// Return which auxiliary analog channels are enabled (8 channels for the MEA2100 device family, none otherwise)
      /// </summary>
      /// <param name="dataAcquisitionSystem">Data acquisition system</param>
      /// <param name="serialNumber">DAS serial number</param>
      /// <param name="meaConnectors">List of the MEA connector for each headstages</param>
      /// <returns>The array which indicates which channels are enabled</returns>
      public static bool[] IsAuxAnalogChannelAllowed(enDataAcquisitionSystem dataAcquisitionSystem, string serialNumber, IReadOnlyList<enMEAConnector> meaConnectors)
      {
         // The result is either empty or exactly eight entries; serialNumber and meaConnectors do
         // not affect it.
         List<bool> isAuxAnalogChannelEnabled = [];

         switch (dataAcquisitionSystem)
         {
            case enDataAcquisitionSystem.MEA2100_60:
            case enDataAcquisitionSystem.MEA2100_120:
            case enDataAcquisitionSystem.ME2100_120:
            case enDataAcquisitionSystem.MEA2100_120B:
            case enDataAcquisitionSystem.MEA2100_256:
               // ConvertAll maps each of the eight default false entries to true, giving eight
               // enabled channels.
               isAuxAnalogChannelEnabled.AddRange(
                  Array.ConvertAll(new bool[8], x => true));
               break;
         }

         return isAuxAnalogChannelEnabled.ToArray();
      }

      public static bool IsExternalStimulationAllowed(enDataAcquisitionSystem dacq, IReadOnlyList<enMEAConnector> meaConnectors)
      {
         // True only for an ME2100_120 whose non-empty connector list holds nothing but Hs32
         // headstages. Example: [Hs32, Hs32] gives true, [Hs32, MEA120] gives false, and an empty
         // list gives false.
         if (dacq is enDataAcquisitionSystem.ME2100_120 && meaConnectors.Count > 0)
         {
            foreach (enMEAConnector meaConnector in meaConnectors)
            {
               if (meaConnector is not enMEAConnector.MEA256_Me2100_Hs32)
               {
                  return false;
               }
            }

            return true;
         }
         return false;
      }

      /// <summary>
      /// Get data acquisition system from a device identifier
      /// </summary>
      /// <param name="productID">Product identifier</param>
      /// <param name="vendorID">Vendor identifier</param>
      /// <returns>Data Acquisition System enum value</returns>
      public static enDataAcquisitionSystem TranslateDataAcquisitionSystem(ProductIdEnumNet productID, VendorIdEnumNet vendorID)
      {
         // BIOCAM_X is the only product recognised under the BIOCAM vendor; any other BIOCAM
         // product gives Undefined.
         if (vendorID == VendorIdEnumNet.BIOCAM &&
             productID == ProductIdEnumNet.BIOCAM_X)
         {
            return enDataAcquisitionSystem.BIOCAM_X;
         }
         // Any other vendor, or a BRANELOR product missing from the switch, gives Undefined.
         if (vendorID == VendorIdEnumNet.BRANELOR)
         {
            switch (productID)
            {
               case ProductIdEnumNet.MEA2100_60: return enDataAcquisitionSystem.MEA2100_60;
               case ProductIdEnumNet.USB_ME128_FAMILY_BS: return enDataAcquisitionSystem.USB_ME128_FAMILY_BS;
               case ProductIdEnumNet.USB_ME64_DMA: return enDataAcquisitionSystem.USB_ME64_DMA;
               case ProductIdEnumNet.USB_ME64_BI: return enDataAcquisitionSystem.USB_ME64_BI;
               case ProductIdEnumNet.USB_ME64_BI_MDF: return enDataAcquisitionSystem.USB_ME64_BI_MDF;
               case ProductIdEnumNet.USB_ME64_BI_TUTOR: return enDataAcquisitionSystem.USB_ME64_BI_TUTOR;
               case ProductIdEnumNet.MEA2100_32: return enDataAcquisitionSystem.MEA2100_32;
               case ProductIdEnumNet.MEA2100_120: return enDataAcquisitionSystem.MEA2100_120;
               case ProductIdEnumNet.MEA2100_256: return enDataAcquisitionSystem.MEA2100_256;
               case ProductIdEnumNet.ME2100_120: return enDataAcquisitionSystem.ME2100_120;
               case ProductIdEnumNet.MEA2100_120B: return enDataAcquisitionSystem.MEA2100_120B;
               default: break;
            }
         }
         return enDataAcquisitionSystem.Undefined;
      }

      /// <summary>
      /// MEA-2100 (128-channels or upgraded), MEA2100-Lite (128 channels) device family
      /// use different electrode configuration files named (TTL electrode: 1, Analog Electrode: 0)
      /// BP32-B-XX-v4.elc  <-- Electrode mapping for MEA2100 device w/  TTL and analog probes
      /// BP32-B-XX-Lite-v4.elc <-- Electrode mapping for MEA2100-Lite device w/ analog probes only
      /// BP64-B-XX-v4.elc <-- Electrode mapping for MEA2100 device w/ analog probes only
      /// We need to return the corresponding AnalogMapping offset
      /// </summary>
      /// <param name="meaDevice">The device</param>
      /// <returns>The default channel index offset in AnalogMapping</returns>
      public static int GetAnalogChannelOffsetForDevice(CMeaDeviceNet meaDevice)
      {
         // MEA2100 (128 channels) supports both digital and analog electrodes
         // Devices whose serial number ends with -B use the offset, otherwise, we use 0
         if (meaDevice.SerialNumber.EndsWith("-B") &&
            IsMea2100OrMea2100Lite(meaDevice.GetDeviceId()))
         {
            // Example: an MEA2100_60 or MEA2100_120 whose serial number ends in "-B" gets
            // Define.MaxAnalogChannelCount; an MEA2100_120B with the same suffix gets 0, because
            // IsMea2100OrMea2100Lite does not match it.
            return Define.MaxAnalogChannelCount;
         }
         return 0;
      }
      #endregion Public methods
   }
}

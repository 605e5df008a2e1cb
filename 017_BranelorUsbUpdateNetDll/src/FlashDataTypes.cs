/*
 * Holds the firmware update data for each destination. FirmwareIniEntry carries file details keyed
 * by name. FirmwareCodeEntry adds the device's version and the update and visibility flags, keyed
 * by destination code. ShowCount reports how many code entries are visible.
 */
using Branelor.Usb;
using System.Collections.Generic;

namespace Branelor.UsbUpdateNetDll
{
    public class FirmwareIniEntry
    {
        public string destinationname;
        public string nice_destinationname;
        public string filename;
        public bool filevalid = false;
        public uint fileversion = 0;
    }

    public class FirmwareCodeEntry
    {
        /// <summary>
        /// The unchecked cast compiles even if -1 lies outside the enum's underlying type.
        /// </summary>
        public CFirmwareDestinationNet destinationcode = unchecked((CFirmwareDestinationNet)(-1));
        public string destinationname;
        public string nice_destinationname;
        public uint version;
        public uint versionstatus = 0xFFFFFFFF;

        public string filename;
        public bool filevalid = false;
        public uint fileversion = 0;

        public bool updateneeded = false;
        public bool overwrite_updateneeded = false;
        public bool show = true;
    }

    public class FirmwareIniListDictionary : Dictionary<string, FirmwareIniEntry>
    {
    }

    public class FirmwareCodeListDictionary : Dictionary<CFirmwareDestinationNet, FirmwareCodeEntry>
    {
        /// <summary>
        /// Scans every entry on each read and counts those with show set; an empty dictionary
        /// yields zero.
        /// </summary>
        public int ShowCount
        {
            get
            {
                int counter = 0;

                foreach (var entry in this)
                {
                    if (entry.Value.show) counter++;
                }

                return counter;
            }
        }
    }
}

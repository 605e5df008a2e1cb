/*
 * Option lists for the basic settings dialog. FixedRecordingDurations and
 * SwitchRecordingTriggerEnumToString build new objects on each get, so a caller can change what it
 * receives without affecting other callers. GetValidSwitchRecordingTriggerForDevice narrows the
 * trigger choices to what the device can support.
 */
using System.Collections.Generic;
using Branelor.CardioFileIO;
using CaldaNor;

namespace Cardio2D
{
    internal static class PropertyDlgBasicSettings
    {
        /// <summary>
        /// fixed recording durations.
        /// </summary>
        public static string[] FixedRecordingDurations 
        {
            get
            {
                return new string[]{"1 s", "2 s", "5 s", "10 s", "20 s", "30 s", "40 s", "50 s", "1 min", "2 min", "3 min",
                     "4 min", "5 min", "10 min", "15 min", "20 min", "25 min", "30 min"};
            }
        }

        /// <summary>
        /// Pairs each of the three trigger values with its display label, so a value can be looked
        /// up from its label as well as a label from its value.
        /// </summary>
        public static BiDirectionalDictionary<enSwitchRecordingTrigger, string> SwitchRecordingTriggerEnumToString
        {
            get
            {
                BiDirectionalDictionary<enSwitchRecordingTrigger, string> returnDictionary = new BiDirectionalDictionary<enSwitchRecordingTrigger, string>();
                returnDictionary.Add(enSwitchRecordingTrigger.Manual, "Manual");
                returnDictionary.Add(enSwitchRecordingTrigger.ManualOrTimer, "Manual/Timer");
                returnDictionary.Add(enSwitchRecordingTrigger.ExternalDigitalChannel, "External Trigger");

                return returnDictionary;
            }
        }

        /// <summary>
        /// Manual and ManualOrTimer are always returned, in that order.
        /// </summary>
        public static List<enSwitchRecordingTrigger> GetValidSwitchRecordingTriggerForDevice(bool deviceHasDigitalChannel)
        {
            List<enSwitchRecordingTrigger> returnList = new List<enSwitchRecordingTrigger>();
            returnList.Add(enSwitchRecordingTrigger.Manual);
            returnList.Add(enSwitchRecordingTrigger.ManualOrTimer);

            // The external trigger is offered only when the device has a digital channel.
            if (deviceHasDigitalChannel) { returnList.Add(enSwitchRecordingTrigger.ExternalDigitalChannel) ; }

            return returnList;
        }
    }
}

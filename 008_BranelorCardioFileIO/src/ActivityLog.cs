/*
 * Keeps an in-memory list of timestamped events and mirrors selected events into a general log
 * file. The constructor prunes old files and opens a new file named after the current time in
 * append mode. Log adds an event to the list, writes it to the general file when asked, and then
 * notifies EvtNewEvent subscribers. Reset clears the list and raises EvtReset. WriteExperimentLog
 * later dumps the version, data source info and every event still in the list into a separate
 * per-experiment file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// Own assemblies
using Branelor.DataStream;
using Branelor.RawDataFileIO;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Activity log for Cardio DaVaSigProcessor
    /// </summary>
    public class ActivityLog : IDisposable
    {
        /// <summary>
        /// Extension of all activity log files associated to a single experiment
        /// </summary>
        private const string gcFileExtensionExperimentLog = ".log";

        /// <summary>
        /// StreamWriter for writing general log file
        /// </summary>
        private StreamWriter myMainWriter;

        /// <summary>
        /// Cardio software version
        /// </summary>
        private string mySoftwareVersion;

        /// <summary>
        /// List of events
        /// </summary>
        private List<Event> myEvents;

        /// <summary>
        /// Reference to action() for event invokation
        /// </summary>
        private Action<Event> myEvtNewEvent;

        /// <summary>
        /// Event indicating a newly logged event
        /// </summary>
        public event Action<Event> EvtNewEvent
        {
            // Lock-free subscribe: it reads the current delegate, builds the combined one, and
            // swaps it in only if no other thread changed the field meanwhile; otherwise the loop
            // retries with the new value.
            add
            {
                Action<Event> lEvtTmp;
                Action<Event> lEvtOld;

                do
                {
                    lEvtOld = myEvtNewEvent;
                    lEvtTmp = (Action<Event>)System.Delegate.Combine(lEvtOld, value);
                }
                while (System.Threading.Interlocked.CompareExchange<Action<Event>>(ref myEvtNewEvent, lEvtTmp, lEvtOld) != lEvtOld);
            }
            // Same compare-and-swap retry as add, using Delegate.Remove so that concurrent
            // unsubscribes are not lost.
            remove
            {
                Action<Event> lEvtTmp;
                Action<Event> lEvtOld;

                do
                {
                    lEvtOld = myEvtNewEvent;
                    lEvtTmp = (Action<Event>)System.Delegate.Remove(lEvtOld, value);
                }
                while (System.Threading.Interlocked.CompareExchange<Action<Event>>(ref myEvtNewEvent, lEvtTmp, lEvtOld) != lEvtOld);
            }
        }

        /// <summary>
        /// Reference to action() for event invokation
        /// </summary>
        private Action myEvtReset;

        /// <summary>
        /// Event indicating that everything got reset
        /// </summary>
        public event Action EvtReset
        {
            // Compare-and-swap retry loop, as for EvtNewEvent.
            add
            {
                Action lEvtTmp;
                Action lEvtOld;

                do
                {
                    lEvtOld = myEvtReset;
                    lEvtTmp = (Action)System.Delegate.Combine(lEvtOld, value);
                }
                while (System.Threading.Interlocked.CompareExchange<Action>(ref myEvtReset, lEvtTmp, lEvtOld) != lEvtOld);
            }
            remove
            {
                Action lEvtTmp;
                Action lEvtOld;

                do
                {
                    lEvtOld = myEvtReset;
                    lEvtTmp = (Action)System.Delegate.Remove(lEvtOld, value);
                }
                while (System.Threading.Interlocked.CompareExchange<Action>(ref myEvtReset, lEvtTmp, lEvtOld) != lEvtOld);
            }
        }

        private string myDataSourceInfo;

        /// <summary>
        /// Free text, possibly several lines, that WriteInfo emits after a DacqSelection event and
        /// in the experiment log; null means nothing is written.
        /// </summary>
        public string DataSourceInfo
        {
            get
            {
                return myDataSourceInfo;
            }

            set
            {
                myDataSourceInfo = value;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor
        /// </summary>
        public ActivityLog(string pPathToGeneralLogFiles, string pSoftwareVersion)
        {
            myEvents = new List<Event>();
            mySoftwareVersion = pSoftwareVersion;

            //** Cleanup older general log files
            List<string> lFiles = Directory.GetFiles(pPathToGeneralLogFiles, "*.log").ToList();
            // The file names start with a yyyy-MM-dd_HH.mm.ss stamp, so this sort puts the oldest
            // files first.
            lFiles.Sort();
            // Deletes the oldest files until at most 99 remain, so there are at most 100 once the
            // new file below exists. With 103 files, the four oldest are removed.
            while (lFiles.Count >= 100)
            {
                File.Delete(Path.Combine(pPathToGeneralLogFiles, lFiles[0]));
                lFiles.RemoveAt(0);
            }

            string sTmpFileName = DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss") + ".log";
            // The second-resolution timestamp keeps names unique between runs, and append mode
            // means a second instance within the same second adds to the same file instead of
            // overwriting it.
            myMainWriter = new StreamWriter(Path.Combine(pPathToGeneralLogFiles, sTmpFileName), true, Encoding.UTF8);
            // Each general log starts with the software version in brackets, then a blank line,
            // flushed at once so it survives a crash.
            myMainWriter.WriteLine("[" + mySoftwareVersion + "]");
            myMainWriter.WriteLine("");
            myMainWriter.Flush();
        }

        /// <summary>
        /// The event is stored and subscribers are notified even when pWriteGeneralLog is false;
        /// the flag only controls the general file.
        /// </summary>
        public void Log(Event pEvent, bool pWriteGeneralLog)
        {
            myEvents.Add(pEvent);

            if (pWriteGeneralLog)
            {
                myMainWriter.WriteLine(GetEventString(pEvent));

                // A data acquisition selection also records the current DataSourceInfo block,
                // framed by blank lines, so the general log shows which source was chosen.
                if (pEvent.Type == Event.enEvent.DacqSelection)
                {
                    myMainWriter.WriteLine("");
                    WriteInfo(myMainWriter);
                    myMainWriter.WriteLine("");
                }

                // Flushing after each event keeps the file current if the process ends without
                // Dispose.
                myMainWriter.Flush();
            }

            // Subscribers run synchronously on the caller's thread after the event is stored, so a
            // handler calling GetPastEvents already sees it.
            myEvtNewEvent?.Invoke(pEvent);
        }

        private void WriteInfo(StreamWriter pWriter)
        {
            if (DataSourceInfo != null)
            {
                // Each newline-separated part is written as its own line; the writer supplies its
                // own line endings.
                foreach (string line in DataSourceInfo.Split('\n'))
                {
                    pWriter.WriteLine(line);
                }

                pWriter.Flush();
            }
        }

        private string GetEventString(Event pEvent)
        {
            // Produces one line of the form "<date> <time> | <enum name> | <message>", with
            // 24-hour time and no milliseconds; it is shared by the general and experiment logs so
            // both use the same format.
            return pEvent.DateTime.ToString("yyyy-MM-dd HH:mm:ss") + " | " + pEvent.Type.ToString() + " | " + pEvent.Message;
        }

        /// <summary>
        /// Only the in-memory list is cleared; the general log file is left as is, and EvtReset
        /// lets listeners drop their own copies.
        /// </summary>
        public void Reset()
        {
            myEvents.Clear();
            myEvtReset?.Invoke();
        }

        public List<Event> GetPastEvents()
        {
            // Returns a new list, so callers may change it without touching the log, but the Event
            // objects are the same instances.
            return new List<Event>(myEvents);
        }

        /// <summary>
        /// Closes the general log file
        /// </summary>
        public void Dispose()
        {
            myMainWriter?.Dispose();
            myMainWriter = null;
        }

        /// <summary>
        /// Overwrites (append false) the file pFileName + ".log" in pDirectory. The timestamp is
        /// read once so the Date and Time lines describe the same moment.
        /// </summary>
        public void WriteExperimentLog(string pDirectory, string pFileName)
        {
            DateTime timeStamp = DateTime.Now;

            using (StreamWriter sw = new StreamWriter(Path.Combine(pDirectory, pFileName + gcFileExtensionExperimentLog), false, Encoding.UTF8))
            {
                sw.WriteLine("[" + mySoftwareVersion + "]");

                sw.WriteLine("");
                sw.WriteLine("Experiment log file: " + pFileName);
                sw.WriteLine("Date:                " + timeStamp.ToString("yyyy-MM-dd"));
                sw.WriteLine("Time:                " + timeStamp.ToString("HH:mm:ss"));

                sw.WriteLine();
                sw.WriteLine();
                sw.WriteLine("General information:");
                sw.WriteLine();
                WriteInfo(sw);
                sw.WriteLine();

                sw.WriteLine();
                sw.WriteLine();
                sw.WriteLine("Events:");
                sw.WriteLine();

                // All events since the last Reset are written, including those not sent to the
                // general log.
                foreach (var ev in myEvents)
                {
                    sw.WriteLine(GetEventString(ev));
                }

                sw.WriteLine();

                sw.Flush();
                sw.Close();
            }
        }

        public class Event
        {
            /// <summary>
            /// Values take their position as number, starting at Undefined = 0.
            /// </summary>
            public enum enEvent { Undefined,        // **** DO NOT CHANGE THE ORDER ****
                                  NoCategory,
                                  ProgramStart,
                                  ProgramClose,
                                  DacqSelection,
                                  MeaAdded,
                                  MeaLayoutChanged,
                                  MeaRemoved,
                                  ViabilityStart,
                                  ViabilityStop,
                                  ExperimentStandby,
                                  ExperimentStart,
                                  ExperimentStop,
                                  ApplyPhase,
                                  TestPhase,
                                  DigitalEvent,
                                  DeviceError,
                                  Warning
            }



            private enEvent myType;
            public enEvent Type
            {
                get
                {
                    return myType;
                }

                set
                {
                    myType = value;
                }
            }

            private DateTime myDateTime;
            public DateTime DateTime
            {
                get
                {
                    return myDateTime;
                }

                set
                {
                    myDateTime = value;
                }
            }


            private string myMessage;
            public string Message
            {
                get
                {
                    return myMessage;
                }

                set
                {
                    myMessage = value;
                }
            }


            /// <summary>
            /// Defaults give GetEventString a non-null Message and an obviously unset time and type
            /// for events whose fields are never assigned.
            /// </summary>
            public Event()
            {
                Type = enEvent.Undefined;
                DateTime = DateTime.MinValue;
                Message = "";
            }
        }
    }
}

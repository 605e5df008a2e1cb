/*
 * Turns a stream of digital words into numbered events, using one set of event definitions. Add,
 * Remove and Clear edit the definitions, and BuildDictionary then rebuilds the lookup tables that
 * DoWork reads under the same lock. DoWork walks each block word by word and stamps each word's
 * time. For each event it calls the two-value CheckEvent (edge mode) or the one-value CheckEvent
 * (level mode), and those raise EvtDetect. The last word of each block is carried over in
 * _T0Value, so the first word of the next block can be compared for edges.
 */
using Branelor.DataStream;
using Branelor.InstrumentBase;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Branelor.DigitalEventTool
{
    public class EventDetector : Instrument<int>
    {
        /// <summary>
        /// Guards the derived tables against DoWork reading them while BuildDictionary rebuilds
        /// them.
        /// </summary>
        private object _DefinitionLock = new object();
        /// <summary>
        /// Holds the event IDs from the definitions, not channel numbers, and sets the order in
        /// which DoWork checks events.
        /// </summary>
        List<int> _DigitalChannelIDs = new List<int>();

        private Dictionary<int, EventDefinition> _EventDefinitions = new Dictionary<int, EventDefinition>();
        private Dictionary<int, enCombineMode> _CombineModes = new Dictionary<int, enCombineMode>();
        private Dictionary<int, List<int>> _RisingEdges = new Dictionary<int, List<int>>();
        private Dictionary<int, List<int>> _FallingEdges = new Dictionary<int, List<int>>();
        /// <summary>
        /// Level mode rearm flag per event: true means the next word that meets every condition may
        /// fire.
        /// </summary>
        private Dictionary<int, bool> _EvtDetect = new Dictionary<int, bool>();

        /// <summary>
        /// Last word of the previous block; it is only used once _T0Init is true.
        /// </summary>
        private int _T0Value = 0;
        private bool _T0Init = false;

        public event Action<DetectEventArgs> EvtDetect;

        public class DetectEventArgs
        {
            /// <summary>
            /// The state is wrapped in a one-element array, and callers always pass a duration of
            /// 0.
            /// </summary>
            public DetectEventArgs(int eventID, long timeStamp, long duration, int state)
            {
                int[] s = new int[1] { state };
                DataEvent = new DataEvent<int>(eventID, timeStamp, duration, false, s);
            }
            public DataEvent<int> DataEvent { get; private set; }
        }
        public bool HasDefinitions()
        {
            if (_EventDefinitions.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public int DigitalChannelID { get; set; }
        public long Tick { get; set; }
        /// <summary>
        /// 初始化
        /// </summary>
        public EventDetector(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            DigitalChannelID = -1;
            this.Tick = -1;
        }
        /// <summary>
        /// Drops the carried word, so the first word of the next block raises no edge events. It
        /// does not rearm level mode events.
        /// </summary>
        public override void Initialize()
        {
            _T0Value = 0;
            _T0Init = false;
        }
        #region 添加_DefinitionLock，更新 EventDefinition

        /// <summary>
        /// A definition with an existing EventID replaces the old one.
        /// </summary>
        internal void Add(EventDefinition eventDefinition)
        {
            if (_EventDefinitions.ContainsKey(eventDefinition.EventID))
            {
                _EventDefinitions[eventDefinition.EventID] = eventDefinition;
            }
            else
            {
                _EventDefinitions.Add(eventDefinition.EventID, eventDefinition);
            }

            BuildDictionary(_EventDefinitions);
        }

        internal void Remove(EventDefinition eventDefinition)
        {
            if (_EventDefinitions.ContainsKey(eventDefinition.EventID))
            {
                _EventDefinitions.Remove(eventDefinition.EventID);
            }

            BuildDictionary(_EventDefinitions);
        }

        internal void Clear()
        {
            _EventDefinitions.Clear();
            BuildDictionary(_EventDefinitions);
        }

        /// <summary>
        /// Each rebuild resets every _EvtDetect flag to true, so any change to the definitions
        /// rearms all level mode events.
        /// </summary>
        private void BuildDictionary(Dictionary<int, EventDefinition> eventDef)
        {

            lock (_DefinitionLock)
            {
                _DigitalChannelIDs.Clear();
                _CombineModes.Clear();
                _RisingEdges.Clear();
                _FallingEdges.Clear();
                _EvtDetect.Clear();

                foreach (int id in eventDef.Keys)
                {
                    _DigitalChannelIDs.Add(id);
                    _CombineModes.Add(id, eventDef[id].CombineMode);
                    _EvtDetect.Add(id, true);

                    List<int> rising_edge = new List<int>();
                    List<int> falling_edge = new List<int>();

                    // The position of a bit state in BitStates is the bit number. States other
                    // than RisingEdge and FallingEdge are not recorded, so they never affect
                    // detection.
                    for (int i = 0; i < eventDef[id].BitStates.Count; i++)
                    {
                        if (eventDef[id].BitStates[i] == enBitState.RisingEdge)
                        {
                            rising_edge.Add(i);
                        }
                        else if (eventDef[id].BitStates[i] == enBitState.FallingEdge)
                        {
                            falling_edge.Add(i);
                        }

                    }
                    _RisingEdges.Add(id, rising_edge);
                    _FallingEdges.Add(id, falling_edge);
                }
            }

        }

        #endregion

        public override void DoWork(Dictionary<int, RawDataPacket<int>> packet)
        {
            // iterate over all incoming blocks of input data
            foreach (int key in packet.Keys)
            {
                // data block does not contain the DigitalChannel; skip this iteration
                if (!packet[key].Data.ContainsKey(DigitalChannelID)) continue;

                // The block is looked up by DigitalChannelID. With the default of -1, every block
                // is skipped unless it holds that key.
                int[] data = packet[key].Data[DigitalChannelID].Data;
                long from = packet[key].From;

                lock (_DefinitionLock)
                {
                    // process all digital words within the current block
                    for (int i = 0; i < data.Length; i++)
                    {
                        // iterate over all eventIDs
                        foreach (int id in _DigitalChannelIDs)
                        {

                            // Modus OR ; triggered on a rising or falling edge
                            if (_CombineModes[id] == enCombineMode.OR)
                            {
                                // The first word of a block has no earlier word in the block, so
                                // it is compared with the carried word. Without a carried word it
                                // is skipped.
                                if (i == 0)
                                {
                                    if (_T0Init)
                                    {
                                        CheckEvent(id, from, _T0Value, data[i]);
                                    }
                                }
                                else
                                {
                                    CheckEvent(id, from, data[i - 1], data[i]);
                                }
                               
                            }
                            // Modus AND; triggered once when all defined bit states are met
                            else if (_CombineModes[id] == enCombineMode.AND)
                            {
                                // Level mode looks only at the current word, so it needs no
                                // carried state.
                                CheckEvent(id, from, data[i]);
                            }
                        }
                        // get time stamp of following word
                        from += Tick;
                    }

                    // store last word
                    if (data.Length > 0)
                    {
                        // Only blocks that hold the digital channel update the carried word, and
                        // empty blocks leave it unchanged.
                        _T0Value = data[data.Length - 1];
                        _T0Init = true;
                    }
                }
              
            }
        }
        /// <summary>
        /// check if an event has to be triggered
        /// </summary>
        /// <param name="id">event id</param>
        /// <param name="from">time stamp</param>
        /// <param name="val_old">previous value</param>
        /// <param name="val_new">current value</param>        
        private void CheckEvent(int id, long from, int val_old, int val_new)
        {
            //check if rising edge is part of definition
            foreach (int bit in _RisingEdges[id])
            {
                // Each configured bit is tested on its own. If two configured bits rise in the
                // same word, the event fires twice with the same stamp.
                int bitmask = 1 << bit;
                // The new masked value is larger only when the bit goes from 0 to 1.
                if (((val_new & bitmask) > (val_old & bitmask)))
                {
                    EvtDetect?.Invoke(new DetectEventArgs(id, from, 0, val_new));
                }
            }
            //check if falling edge is part of definition
            foreach (int bit in _FallingEdges[id])
            {
                int bitmask = 1 << bit;
                if (((val_new & bitmask) < (val_old & bitmask)))
                {
                    EvtDetect?.Invoke(new DetectEventArgs(id, from, 0, val_new));
                }
            }
        }

        /// <summary>
        /// A RisingEdge bit counts as met when it is high, and a FallingEdge bit counts as met when
        /// it is low. The event fires once when all are met and is rearmed as soon as any is not.
        /// For example, with rising {0} and falling {2}, the word 0b001 fires, a repeat of 0b001
        /// stays silent, and 0b101 rearms.
        /// </summary>
        private void CheckEvent(int id, long from, int val)
        {
            int counter = 0;

            foreach (int bit in _RisingEdges[id])
            {
                int bitmask = 1 << bit;
                if ((val & bitmask) > 0)
                {
                    counter++;
                }
            }

            foreach (int bit in _FallingEdges[id])
            {
                int bitmask = 1 << bit;
                if ((val & bitmask) == 0)
                {
                    counter++;
                }
            }

            // A definition with no edge bits gives 0 == 0 for every word. It fires on the first
            // word and then never rearms.
            if (counter == _RisingEdges[id].Count + _FallingEdges[id].Count)
            {
                if (_EvtDetect[id])
                {
                    EvtDetect?.Invoke(new DetectEventArgs(id, from, 0, val));
                    _EvtDetect[id] = false;
                }
            }
            else
            {
                _EvtDetect[id] = true;
            }
        }
    }
}

/*
 * Holds per-MEA settings in a dictionary keyed by MEA id and lets callers enumerate, index, add,
 * select and clear them. SetMEA creates a new entry from the global analysis and lab book settings
 * or, for a known id, only changes its layout; RemoveMEAs and ReadFromTemplate clear the whole
 * set. Three events report removal of all entries, each added entry and each selection change, and
 * their subscriptions use a lock-free compare-and-swap loop. WriteToTemplate and ReadFromTemplate
 * store the set as an MEAs element whose Count attribute gives the number of child entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.CardioFileIO
{
    public partial class SettingsMEAs : IEnumerable<KeyValuePair<int, SettingsMEA>>
    {
        #region class AddMEAEventArgs

        /// <summary>
        /// Carries the id of an MEA that SetMEA or ReadFromTemplate has just added.
        /// </summary>
        public class AddMEAEventArgs : EventArgs
        {
            #region Properties

            public int MEAID { get; set; }

            #endregion

            #region Methods

            public AddMEAEventArgs(int meaID)
            {
                MEAID = meaID;
            }

            #endregion
        }

        #endregion

        #region class SelectionEventArgs

        /// <summary>
        /// Carries the id and the new selection state passed to Select.
        /// </summary>
        public class SelectionEventArgs : EventArgs
        {
            #region Properties

            public int MEAID { get; private set; }
            public bool Selected { get; private set; }

            #endregion

            #region Methods

            public SelectionEventArgs(int meaID, bool selected)
            {
                MEAID = meaID;
                Selected = selected;
            }

            #endregion
        }

        #endregion

        #region Delegates

        public delegate void AddMEAEventHandler(Object sender, AddMEAEventArgs e);
        public delegate void SelectionEventHandler(Object sender, SelectionEventArgs e);
        /// <summary>
        /// Receives no event data; it is raised before the entries are cleared.
        /// </summary>
        public delegate void RemoveMEAsEventHandler(Object sender);

        #endregion

        #region Member

        private const string ELEMENT_MEAS = @"MEAs";
        /// <summary>
        /// Used as the name of an attribute on the MEAs element, not as an element.
        /// </summary>
        private const string ELEMENT_COUNT = @"Count";

        /// <summary>
        /// Enumeration, MEAIDs and WriteToTemplate all follow this dictionary's own order; changing
        /// it while it is being enumerated makes the enumerator throw.
        /// </summary>
        private Dictionary<int, SettingsMEA> _meaSettings = new Dictionary<int, SettingsMEA>();
        /// <summary>
        /// Copied into each entry when SetMEA or ReadFromTemplate creates it; setting it later does
        /// not change existing entries.
        /// </summary>
        private string _layoutPath;
        private event RemoveMEAsEventHandler _evtRemoveMEAs;
        private event AddMEAEventHandler _evtAddMEA;
        private event SelectionEventHandler _evtSelection;

        #endregion

        #region Properties

        // Properties of IEnumerable<KeyValuePair<int, SettingsMEA>>

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<int, SettingsMEA>> GetEnumerator()
        {
            return _meaSettings.GetEnumerator();
        }

        // Properties of class

        public string LayoutPath { get { return _layoutPath; } set { _layoutPath = value; } }

        /// <summary>
        /// Returns a fresh array each time, so callers may change the collection while walking the
        /// result.
        /// </summary>
        public int[] MEAIDs
        {
            get
            {
                int[] result = new int[_meaSettings.Count];
                _meaSettings.Keys.CopyTo(result, 0);

                return result;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// All three events use the same pattern: the combined delegate is swapped in only if the
        /// field still holds the snapshot it was built from, else the loop retries.
        /// </summary>
        public event RemoveMEAsEventHandler EvtRemoveMEAs
        {
            add
            {
                RemoveMEAsEventHandler handler = _evtRemoveMEAs;
                RemoveMEAsEventHandler prevHandler;
                RemoveMEAsEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (RemoveMEAsEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<RemoveMEAsEventHandler>(ref _evtRemoveMEAs, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                RemoveMEAsEventHandler handler = _evtRemoveMEAs;
                RemoveMEAsEventHandler prevHandler;
                RemoveMEAsEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (RemoveMEAsEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<RemoveMEAsEventHandler>(ref _evtRemoveMEAs, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        public event AddMEAEventHandler EvtAddMEA
        {
            add
            {
                AddMEAEventHandler handler = _evtAddMEA;
                AddMEAEventHandler prevHandler;
                AddMEAEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (AddMEAEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<AddMEAEventHandler>(ref _evtAddMEA, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                AddMEAEventHandler handler = _evtAddMEA;
                AddMEAEventHandler prevHandler;
                AddMEAEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (AddMEAEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<AddMEAEventHandler>(ref _evtAddMEA, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        public event SelectionEventHandler EvtSelection
        {
            add
            {
                SelectionEventHandler handler = _evtSelection;
                SelectionEventHandler prevHandler;
                SelectionEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (SelectionEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<SelectionEventHandler>(ref _evtSelection, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                SelectionEventHandler handler = _evtSelection;
                SelectionEventHandler prevHandler;
                SelectionEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (SelectionEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<SelectionEventHandler>(ref _evtSelection, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unknown ids read as null instead of throwing; the setter adds or replaces an entry
        /// without raising EvtAddMEA or copying LayoutPath.
        /// </summary>
        public SettingsMEA this[int meaID] { get { return _meaSettings.ContainsKey(meaID) ? _meaSettings[meaID] : null; } set { _meaSettings[meaID] = value; } }

        public void RemoveMEAs()
        {
            // Raised before Clear, so handlers can still look up the entries that are about to go.
            if (_evtRemoveMEAs != null)
                _evtRemoveMEAs(this);

            _meaSettings.Clear();
        }

        public void SetMEA(int meaID, string meaName, enLayout defaultLayout, Settings settings)
        {
            // For a known id only the layout changes; name, selection and copied settings stay,
            // and no event is raised.
            if (_meaSettings.ContainsKey(meaID))
            {
                _meaSettings[meaID].MEA.Layout = defaultLayout;
                return;
            }
            else
            {
                _meaSettings.Add(meaID, new SettingsMEA());

                _meaSettings[meaID].MEA.MEAID = meaID;
                _meaSettings[meaID].MEA.Name = meaName;
                _meaSettings[meaID].MEA.LayoutPath = LayoutPath;
                _meaSettings[meaID].MEA.Layout = defaultLayout;
                _meaSettings[meaID].MEA.Selected = true;
                _meaSettings[meaID].Analyze.DeepCopy(settings.GlobalAnalyze, false);
                _meaSettings[meaID].LabBook.DeepCopy(settings.GlobalLabBook, false);
                _meaSettings[meaID].UpdateChildSettingsPaths(settings);

                // The grid size is read after the layout is set and both maps are reset to it; the
                // propagation map also gets its min/max marker option.
                int cclmns = _meaSettings[meaID].MEA.GridColumns;
                int rows = _meaSettings[meaID].MEA.GridRows;
                _meaSettings[meaID].MapFieldPotential.Reset(cclmns, rows);
                _meaSettings[meaID].MapPropagation.Reset(cclmns, rows);
                _meaSettings[meaID].MapPropagation.DisplayMinMaxMarkerOptionInSettingsDialog = true;
            }

            // Reached only for a newly created entry.
            if (_evtAddMEA != null)
                _evtAddMEA(this, new AddMEAEventArgs(meaID));
        }

        public void Select(int meaID, bool select)
        {
            // Unknown ids are ignored without an event; for a known id the event fires even if the
            // state is unchanged.
            if (!Exist(meaID))
                return;

            _meaSettings[meaID].MEA.Selected = select;

            if (_evtSelection != null)
                _evtSelection(this, new SelectionEventArgs(meaID, select));
        }

        public bool Exist(int meaID)
        {
            return _meaSettings.ContainsKey(meaID);
        }

        public void WriteToTemplate(XmlWriter writer)
        {
            writer.WriteStartElement(ELEMENT_MEAS);
            // With ids 1 and 3 stored, this writes an MEAs element with Count="2" followed by the
            // two entries' own elements, and that count is what ReadFromTemplate loops over.
            writer.WriteAttributeString(ELEMENT_COUNT, _meaSettings.Count.ToString());

            foreach (KeyValuePair<int, SettingsMEA> item in _meaSettings)
            {
                item.Value.WriteToTemplate(writer);
            }

            writer.WriteEndElement();
        }

        public void ReadFromTemplate(XmlReader reader, Settings genericSettings)
        {
            reader.Read();
            // The return value is unused; the call moves the reader past whitespace and comments
            // to the next content node so Name can be checked.
            reader.IsStartElement();

            // A wrong element throws before anything is cleared, so the existing entries survive.
            if (ELEMENT_MEAS != reader.Name)
                throw new FieldAccessException("Error reading settings for MEAs");

            // From here the old entries are gone even if reading later fails.
            RemoveMEAs();

            // A missing Count attribute makes int.Parse throw.
            int cnt = int.Parse(reader.GetAttribute(ELEMENT_COUNT));

            for (int i = 0; i < cnt; ++i)
            {
                var settings = new SettingsMEA();
                // LayoutPath is set before the entry reads itself.
                settings.LayoutPath = LayoutPath;
                settings.ReadFromTemplate(reader);
                settings.UpdateChildSettingsPaths(genericSettings);

                // The key is the id read from the template; a repeated id makes Add throw and
                // leaves the earlier entries in place.
                _meaSettings.Add(settings.MEA.MEAID, settings);
                _evtAddMEA?.Invoke(this, new AddMEAEventArgs(settings.MEA.MEAID));
            }
        }

        #endregion
    }
}

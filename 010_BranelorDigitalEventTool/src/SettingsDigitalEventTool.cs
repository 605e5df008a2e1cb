/*
 * Keeps the settings that connect one digital input stream to one event output stream, with each
 * event definition tied to an input channel and mirrored by an output event entity that has the
 * same ID. Input streams are swapped through SetInputStream, which moves the entity-change
 * subscription to the new stream and re-points the output stream's source. SetEventDefinition and
 * RemoveEventDefinition keep the definition dictionary and the output entities in step and raise
 * add, set or remove events. Write stores everything as one XML element with channels ahead of
 * definitions, and Read rebuilds it in that order and then raises EvtReset.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using System.Linq;


namespace Branelor.DigitalEventTool
{
    public class SettingsDigitalEventTool : Settings
    {
        const string ELEM_ROOT = "SettingsDigitalEventTool";
        const int CURRENT_VERSION = 1;



        #region EVENTS

        /// <summary>
        /// Carries the whole settings object, and is shared by the reset, input-entity and
        /// selected-channel notifications.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public SettingsDigitalEventTool Settings { get; private set; }
            public ResetEventArgs(
                SettingsDigitalEventTool settings )
            {
                Settings = settings;
            }
        }

        public class EventDefinitionEventArgs : EventArgs
        {
            /// <summary>
            /// The definition that was added, replaced or is about to be removed.
            /// </summary>
            public EventDefinition EventDefinition { get; private set; }
            public EventDefinitionEventArgs( EventDefinition eventDefinition )
            {
                EventDefinition = eventDefinition;
            }
        }

        public event Action<EventDefinitionEventArgs> EvtAddEventDefinition;
        public event Action<EventDefinitionEventArgs> EvtSetEventDefinition;
        public event Action<EventDefinitionEventArgs> EvtRemoveEventDefinition;
        public event Action<ResetEventArgs> EvtReset;
        public event Action<ResetEventArgs> EvtInputStreamEntities;
        public event Action<ResetEventArgs> EvtSelectedChannels;

        #endregion




        #region PROPERTIES

        public InfoStreamAnalog InputStreamDigital { get; private set; }
        public InfoStreamEvent OutputStreamEvent { get; private set; }
        /// <summary>
        /// Amount of digital bits, that are used for digital channels.
        /// </summary>
        public int DigitalBits { get; private set; }
        /// <summary>
        /// Builds a new list of IDs from the current input stream's channel entities on every call,
        /// so it follows whichever stream SetInputStream last installed.
        /// </summary>
        public List<int> SelectableChannels { get { return InputStreamDigital.Entities.GetIDs(); } }
        private List<int> _SelectedChannels = new List<int>();
        /// <summary>
        /// Channels used for calculation.
        /// </summary>
        public List<int> SelectedChannels
        {
            get { return _SelectedChannels; }
            // Only assigning a whole list raises EvtSelectedChannels. Adding to or clearing the
            // list returned by the getter raises nothing, as Read does.
            set
            {
                _SelectedChannels = value;
                if( EvtSelectedChannels != null )
                    EvtSelectedChannels( new ResetEventArgs( this ) );
            }
        }
        /// <summary>
        /// Keyed by EventID, the same number used as the ID of the matching InfoEvent in
        /// OutputStreamEvent.Entities, which is how RemoveEventDefinition finds the output entity.
        /// </summary>
        private Dictionary<int, EventDefinition> myEventDefinitions = new Dictionary<int, EventDefinition>();

        #endregion




        #region CONSTRUCTOR

        public SettingsDigitalEventTool()
        {
            this.InputStreamDigital = new InfoStreamAnalog();
            // Entity changes on the input stream are re-raised to listeners as
            // EvtInputStreamEntities.
            this.InputStreamDigital.EvtEntities += this.InputStreamDigital_EvtEntities;
            this.OutputStreamEvent = new InfoStreamEvent();
            // Each new settings object gets its own output stream ID until SetOutputStreamID
            // replaces it.
            this.OutputStreamEvent.Stream = Guid.NewGuid();
            this.OutputStreamEvent.StreamType = enStreamType.STREAM_EVENT;
            this.OutputStreamEvent.DataSubType = enEventSubType.SINGLE_SAMPLED;
            // Points at the placeholder input stream until SetInputStream supplies a real one.
            this.OutputStreamEvent.SourceStream = this.InputStreamDigital.Stream;
            this.OutputStreamEvent.Label = "";
        }

        #endregion




        public void Initialize( int digitalBits )
        {
            // Empties the dictionary directly, so no remove events are raised here. The matching
            // output entities are removed along with it.
            foreach( int key in this.myEventDefinitions.Keys )
                this.OutputStreamEvent.Entities.Remove( key );
            this.myEventDefinitions.Clear();
            this.DigitalBits = digitalBits;
        }

        public bool SetInputStream( InfoStreamAnalog stream )
        {
            // Only analog streams with the DIGITAL subtype are accepted. For any other stream,
            // nothing changes and false is returned.
            if( stream.StreamType == enStreamType.STREAM_ANALOG && stream.DataSubType == enAnalogSubType.DIGITAL )
            {
                // Unsubscribing before the swap stops entity changes on the old stream from still
                // reaching this object.
                this.InputStreamDigital.EvtEntities -= this.InputStreamDigital_EvtEntities;
                this.InputStreamDigital = stream;
                this.OutputStreamEvent.SourceStream = this.InputStreamDigital.Stream;
                // A stream labelled "Port A" gives the output the label "Port A events".
                this.OutputStreamEvent.Label = this.InputStreamDigital.Label + " events";
                this.InputStreamDigital.EvtEntities += this.InputStreamDigital_EvtEntities;

                return true;
            }
            return false;
        }

        public void SetOutputStreamDataSubType( enEventSubType type )
        {
            this.OutputStreamEvent.DataSubType = type;
        }

        public void SetOutputStreamID( Guid stream )
        {
            this.OutputStreamEvent.Stream = stream;
        }

        void InputStreamDigital_EvtEntities( InfoStreamBase.EntitiesEventArgs e )
        {
            // The incoming entity details are dropped. Listeners get the settings object and read
            // the channels again themselves.
            if( EvtInputStreamEntities != null )
                EvtInputStreamEntities( new ResetEventArgs( this ) );
        }

        public void RemoveInputStream()
        {
            this.InputStreamDigital.EvtEntities -= this.InputStreamDigital_EvtEntities;
            this.InputStreamDigital = new InfoStreamAnalog();
            this.InputStreamDigital.EvtEntities += this.InputStreamDigital_EvtEntities;
            // Guid.Empty leaves the output stream with no source stream.
            this.OutputStreamEvent.SourceStream = Guid.Empty;
        }

        /// <summary>
        /// Which CombineModes are selectable?
        /// </summary>
        public List<enCombineMode> SelectableCombineModes
        {
            get
            {
                // Names come back in order of their underlying values, and each is parsed back
                // into the enum, so the result holds every member in that order.
                List<string> modes = new List<string>( Enum.GetNames( typeof( enCombineMode ) ) );
                List<enCombineMode> retVal = new List<enCombineMode>();
                for( int i = 0; i < modes.Count; i++ )
                {
                    retVal.Add( (enCombineMode) Enum.Parse( typeof( enCombineMode ), modes[i] ) );
                }
                return retVal;
            }
        }

        public void SetEventDefinition( EventDefinition eventDefinition )
        {
            // A definition whose DigitalChannelID is not among the input stream's channels is
            // ignored silently, with no event and no output entity.
            if( InputStreamDigital.Entities.Contains( eventDefinition.DigitalChannelID ) )
            {
                // An existing EventID only replaces the stored definition and raises
                // EvtSetEventDefinition. The output entity built when the definition was first
                // added stays as it was.
                if( myEventDefinitions.ContainsKey( eventDefinition.EventID ) )
                {
                    myEventDefinitions[eventDefinition.EventID] = eventDefinition;
                    if( EvtSetEventDefinition != null )
                        EvtSetEventDefinition( new EventDefinitionEventArgs( eventDefinition ) );
                }
                else
                {
                    myEventDefinitions.Add( eventDefinition.EventID, eventDefinition );
                    // A new definition gets an output event with the same ID, group 1, and the raw
                    // data type and source channel of its input channel.
                    InfoEvent infoEvent = new InfoEvent();
                    infoEvent.ID = eventDefinition.EventID;
                    infoEvent.GroupID = 1;
                    infoEvent.Label = eventDefinition.Label;
                    infoEvent.RawDataType = this.InputStreamDigital.Entities.GetItem( eventDefinition.DigitalChannelID ).RawDataType;
                    infoEvent.SourceChannels.Add(
                        this.InputStreamDigital.Entities.GetItem( eventDefinition.DigitalChannelID ).ID,
                        this.InputStreamDigital.Entities.GetItem( eventDefinition.DigitalChannelID ) );
                    this.OutputStreamEvent.Entities.Add( infoEvent );
                    if( EvtAddEventDefinition != null )
                        EvtAddEventDefinition( new EventDefinitionEventArgs( eventDefinition ) );
                }
            }
        }

        public void RemoveEventDefinition( EventDefinition eventDefinition )
        {
            RemoveEventDefinition( eventDefinition.EventID );
        }

        public void RemoveEventDefinition( int eventID )
        {
            if( myEventDefinitions.ContainsKey( eventID ) )
            {
                // The event is raised before the entry is removed, so handlers can still look the
                // definition up by its ID.
                EventDefinitionEventArgs args = new EventDefinitionEventArgs( myEventDefinitions[eventID] );
                if( EvtRemoveEventDefinition != null )
                    EvtRemoveEventDefinition( args );
                myEventDefinitions.Remove( eventID );
                // Removes the output entity by the shared ID given to it in SetEventDefinition.
                this.OutputStreamEvent.Entities.Remove( eventID );
            }
            else
                System.Diagnostics.Debug.WriteLine( "Event to be removed does not exist!" );
        }

        public void ClearEventDefinitions()
        {
            // The keys are copied first because RemoveEventDefinition changes the dictionary, and
            // changing it while enumerating Keys would throw. Each removal raises its own remove
            // event.
            foreach( int key in new List<int>( myEventDefinitions.Keys ) )
                RemoveEventDefinition( key );
        }

        public Dictionary<int, EventDefinition> GetEventDefinitions()
        {
            // Returns the live dictionary, so changes made through it raise no events and skip the
            // output-entity bookkeeping.
            return this.myEventDefinitions;
        }

        public EventDefinition GetEventDefinition( int eventID )
        {
            if( myEventDefinitions.ContainsKey( eventID ) )
                return this.myEventDefinitions[eventID];
            // An unknown ID gives null rather than an exception.
            return null;
        }

        public void WriteTemplate( XmlWriter writer )
        {
            Write( writer );
        }

        public void ReadTemplate( XmlReader reader )
        {
            Read( reader );
        }

        public void Write( XmlWriter writer )
        {
            // need that elements order: digital bits, selected channels, available channels, output stream, event definitions
            writer.WriteStartElement( ELEM_ROOT );
            // Read takes a missing version attribute as version 1.
            writer.WriteAttributeString( "version", CURRENT_VERSION.ToString() );

            writer.WriteElementString( "digitalBits", this.DigitalBits.ToString() );

            writer.WriteStartElement( "selectedChannels" );
            writer.WriteAttributeString( "size", this.SelectedChannels.Count.ToString() );
            for( int i = 0; i < this.SelectedChannels.Count; i++ )
                writer.WriteElementString( "ch", this.SelectedChannels[i].ToString() );
            writer.WriteEndElement();

            // Channels are written before the definitions so that Read has the input entities in
            // place before SetEventDefinition checks each definition's channel.
            List<int> availableChannelIds = InputStreamDigital.Entities.GetIDs();
            writer.WriteStartElement( "availableChannels" );
            // The size attributes let Read loop a fixed number of times for channels and
            // definitions, handing each item's own Read the reader.
            writer.WriteAttributeString( "size", availableChannelIds.Count.ToString() );
            foreach( int id in availableChannelIds )
            {
                InputStreamDigital.Entities.GetItem( id ).Write( writer );
            }
            writer.WriteEndElement();

            writer.WriteStartElement( "outputStream" );
            this.OutputStreamEvent.Write( writer );
            writer.WriteEndElement();

            writer.WriteStartElement( "eventDefinitions" );
            writer.WriteAttributeString( "size", this.myEventDefinitions.Keys.Count().ToString() );
            // Definitions come out in dictionary enumeration order. Each one writes its own
            // element.
            foreach( int eventID in myEventDefinitions.Keys )
            {
                myEventDefinitions[eventID].Write( writer );
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void Read( XmlReader reader )
        {
            // Notify is off while the entities are rebuilt and is switched back on before the
            // single EvtReset at the end.
            Notify = false;
            StreamItems<InfoChannel> items = this.InputStreamDigital.Entities;
            StreamItems<InfoEvent> itemsOut = this.OutputStreamEvent.Entities;
            items.Clear();
            itemsOut.Clear();
            // Runs after both entity lists are emptied, so it still raises a remove event for each
            // old definition.
            this.ClearEventDefinitions();

            // The first node read must be the root element. If it is not, FieldAccessException is
            // thrown before anything is loaded.
            reader.Read();
            reader.IsStartElement();
            if( ELEM_ROOT == reader.Name )
            {
                string version = reader.GetAttribute( "version" );
                if( version == null )
                    base.Version = 1;
                else
                    base.Version = Int32.Parse( version );
            }
            else
            {
                throw new System.FieldAccessException( "Trying to read from XML " + ELEM_ROOT + " is missing" );
            }
            // Scans until the matching root end tag. Empty elements are skipped, and any element
            // without a matching branch below is passed over.
            while( reader.Read() )
            {
                if( reader.NodeType == XmlNodeType.EndElement && reader.Name == ELEM_ROOT )
                {
                    break;
                }
                else if( reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement )
                {
                    if( "digitalBits" == reader.Name )
                    {
                        this.DigitalBits = Int32.Parse( reader.ReadString() );
                    }
                    else if( "selectedChannels" == reader.Name )
                    {
                        this.SelectedChannels.Clear();
                        // The size attribute is parsed, but the loop below stops at the closing
                        // tag and not at that count.
                        int selectedChannelsSize = Int32.Parse( reader.GetAttribute( "size" ) );
                        while( reader.Read() )
                        {
                            if( reader.NodeType == XmlNodeType.EndElement && reader.Name == "selectedChannels" )
                                break;

                            if( reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "ch" == reader.Name )
                            {
                                // Added straight to the list, so EvtSelectedChannels is not raised
                                // during a load.
                                this.SelectedChannels.Add( Int32.Parse( reader.ReadString() ) );
                            }
                        }
                    }
                    else if( "availableChannels" == reader.Name )
                    {
                        int availableChansSize = Int32.Parse( reader.GetAttribute( "size" ) );
                        // The channels are added to the current input stream's entities, which
                        // also raises that stream's entity-change event.
                        for( int i = 0; i < availableChansSize; i++ )
                        {
                            InfoChannel infoChannel = new InfoChannel();
                            infoChannel.Read( reader );
                            this.InputStreamDigital.Entities.Add( infoChannel );
                        }
                    }
                    else if( "outputStream" == reader.Name )
                    {
                        // The output stream's own element holds its ID and label; its entities follow the definitions.
                        reader.ReadToDescendant( "InfoStreamEvent" );
                        this.OutputStreamEvent.Stream = Guid.Parse( reader.GetAttribute( "Stream" ) );
                        this.OutputStreamEvent.Label = reader.GetAttribute( "Label" );
                    }
                    else if( "eventDefinitions" == reader.Name )
                    {
                        int numberOfDefinitions = Int32.Parse( reader.GetAttribute( "size" ) );
                        for( int i = 0; i < numberOfDefinitions; i++ )
                        {
                            EventDefinition eventDefinition = new EventDefinition();
                            eventDefinition.Read( reader );
                            // Goes through SetEventDefinition, so only definitions whose channel
                            // was loaded from availableChannels are kept, and each kept one
                            // rebuilds its output entity and raises EvtAddEventDefinition.
                            this.SetEventDefinition( eventDefinition );
                        }
                    }
                }
            }
            Notify = true;

            if( EvtReset != null )
                EvtReset( new ResetEventArgs( this ) );
        }
    }
}

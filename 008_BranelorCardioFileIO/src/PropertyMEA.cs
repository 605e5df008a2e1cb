/*
 * Holds the settings of one microelectrode array: its ID, name, selection, grid geometry, layout
 * and a dictionary of per-channel settings keyed by channel ID. Setting Layout builds a .cfg path
 * from LayoutPath and the layout name, then reads grid values and channels from that file, so
 * LayoutPath has to be set before Layout. Read and Write move the same values to and from an
 * MEASettings XML element, and the two DeepCopy methods copy them between instances. Each setter
 * stores which value changed in LastChangedValue before calling NotifyParameterChange. RecordData
 * or ProcessData changes on subscribed channels are forwarded the same way, and the channel ID
 * lists and cluster maps are rebuilt from Channels on every get.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Xml;
using System.Xml.Serialization;
using Convert = CaldaNor.Convert;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// The base class is given this type, which lets DeepCopy take and return PropertyMEA.
    /// </summary>
    public class PropertyMEA : Property<PropertyMEA>
    {
        /// <summary>
        /// Written as the VERSION attribute by Write. Read stores whatever version a file carries
        /// and treats a missing attribute as 1, and version 1 is the only one that changes how the
        /// ID element is parsed.
        /// </summary>
        private const int kiVersion = 6;
        /// <summary>
        /// Name of the root element that Write emits. Read and Load_MEA_Layout both throw
        /// FieldAccessException when the first element they reach has another name.
        /// </summary>
        private const string kstrMEASettings = "MEASettings";

        /// <summary>
        /// Display labels per layout. Several layouts share one label, for example MEA_16x16_30_8
        /// and its two MEA2100 variants, so looking a layout up by its label is not one-to-one. A
        /// layout missing from this map makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static readonly System.Collections.Generic.IReadOnlyDictionary<enLayout, string> MeaNamesOfficial = new Dictionary<enLayout, string>()
            {
                { enLayout.EcoFlexMEA_2x10plus4_300_80, "2x10plus4 300µm spacing" },
                { enLayout.EcoFlexMEA_2x10plus4_300_80_x2, "2x10plus4x2 300µm spacing" },
                { enLayout.EcoFlexMEA_6x6_300_50,  "6x6 300µm 12MEA-60EcoFlex" },
                { enLayout.EcoFlexMEA_6x6_300_50_x2,  "6x6 300µm x2 24MEA-60EcoFlex" },
                { enLayout.EcoFlexMEA_12x12_2700_100,  "12x12 2700µm 6MEA-120EcoFlex" },
                { enLayout.EcoMEA_8x8_700_100,  "8x8 700µm MEA Eco" },
                { enLayout.FlexMEA72_750_100, "12x6 750µm 3MEA-100Flex" },
                { enLayout.FlexMEA_6x6_300_30,  "6x6 300µm MEA-30Flex" },
                { enLayout.FlexMEA_6x6_300_30_x2,  "6x6 300µm x2 MEA-30Flex" },
                { enLayout.MEA_12x10_1500_1000_30,  "12x10 1500/1000µm (S2) MEA-30" },
                { enLayout.MEA_12x12_30_10,  "12x12 30/10µm (S1) MEA-60EcoFlex" },
                { enLayout.MEA_12x12_100_30,  "12x12 100/30µm (S2) MEA-60EcoFlex" },
                { enLayout.MEA_12x12_200_30,  "12x12 200/30µm (S2) MEA-120EcoFlex" },
                { enLayout.MEA_16x16_30_8,  "16x16 30/8µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_30_8_MEA2100_v2,  "16x16 30/8µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_30_8_MEA2100_v3_6w,  "16x16 30/8µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_60_10,  "16x16 60/10µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_60_10_MEA2100_v2,  "16x16 60/10µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_60_10_MEA2100_v3_6w,  "16x16 60/10µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_100_30,  "16x16 100/30µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_100_30_MEA2100_v2,  "16x16 100/30µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_100_30_MEA2100_v3_6w,  "16x16 100/30µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_200_30,  "16x16 200/30µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_200_30_MEA2100_v2,  "16x16 200/30µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_16x16_200_30_MEA2100_v3_6w,  "16x16 200/30µm (S3) MEA-256EcoFlex" },
                { enLayout.MEA_6Well_60MEA_200_30,  "2x3x6 200/30µm (S3) MEA-120EcoFlex" },
                { enLayout.MEA_6x10_500_10,  "6x10 500/10µm MEA-60EcoFlex" },
                { enLayout.MEA_6x10_500_30,  "6x10 500/30µm MEA-60EcoFlex" },
                { enLayout.MEA_8x8_1000_30,  "8x8 1000/30µm BRANELOR-MEA-S2_8x8_1000_30_v1" },
                { enLayout.MEA_8x8_100_10,  "8x8 100/10µm BRANELOR-MEA-S1_8x8_100_10_v1" },
                { enLayout.MEA_8x8_200_10,  "8x8 200/10µm MEA-60EcoFlex" },
                { enLayout.MEA_8x8_200_30,  "8x8 200/30µm (S2) MEA-60EcoFlex" },
                { enLayout.MEA_10x6_100_30,  "10x6 100/30µm (10x6 100/30 S2 v2) MEA-60EcoFlex" },
                { enLayout.MEA_9Well_256MEA_300_30,  "3x3x4    300/30µm (S3) MEA-120EcoFlex" },
                { enLayout.MEA_9Well_256MEA_300_30_MEA2100_v2,  "3x3x4    300/30µm (S3) MEA-120EcoFlex" },
                { enLayout.MEA_9Well_256MEA_300_30_MEA2100_v3_6w,  "3x3x4    300/30µm (S3) MEA-120EcoFlex" },
                { enLayout.MEA_6Well_256MEA_200_30,  "2x3x4    200/30µm (S3) MEA-120EcoFlex" },
                { enLayout.MEA_6Well_256MEA_200_30_MEA2100_v2,  "2x3x4    200/30µm (S3) MEA-120EcoFlex" },
                { enLayout.MEA_6Well_256MEA_200_30_MEA2100_v3_6w,  "2x3x4    200/30µm (S3) MEA-120EcoFlex" },
                { enLayout.SquareMEA_8x8_200_50,  "8x8 200/50µm (S1) MEA-60" },
                { enLayout.Qwane_MEA_6x10_400_70,  "6x10 400/70µm (DNA-1) Qwane MEA-60" },
                { enLayout.Qwane_MEA_6x10_500_75,  "6x10 500/75µm (MAT-1) Qwane MEA-60" },
                { enLayout.Qwane_MEA_6x10_600_80,  "6x10 600/80µm (CARDIO-1) Qwane MEA-60" },
                { enLayout.MEA_2x5x6_30_150_10, "2x5x6 30/150/10µm (S3) BRANELOR_MCSMEA-S3-16x16_30_8 (Usage of deprecated layout)"},
                { enLayout.MEA_2x5x6_30_500_10, "2x5x6 30/500/10µm (S3) BRANELOR_MCSMEA-S3-16x16_30_8 (Usage of deprecated layout)"}
            };

        /// <summary>
        /// Identifies which value the last notification is about. All is used after Read and
        /// DeepCopy replace everything at once. The members from ChIDs to ProcessDataHBCluster name
        /// derived views that are announced when the channel set or channel flags change.
        /// </summary>
        public enum enValue
        {
            All,
            Channels,
            MEAID,
            Name,
            LayoutPath,
            Selected,
            RegularGrid,
            GridWidth,
            GridSpaceX,
            GridSpaceY,
            GridHeigth,
            GridColumns,
            GridRows,
            Layout,
            ClusterIDs,
            ChIDs,
            RecordDataChIDs,
            ProcessDataChIDs,
            HBCluster,
            RecordDataHBCluster,
            ProcessDataHBCluster
        }

        /// <summary>
        /// Set immediately before every NotifyParameterChange call so listeners can read which
        /// value changed. It keeps that value after the call returns.
        /// </summary>
        public enValue LastChangedValue { get; private set; }

        /// <summary>
        /// Initialized here so the four-argument constructor, which never goes through the Channels
        /// setter, still has a dictionary for the Layout setter to clear and fill.
        /// </summary>
        private Dictionary<int, PropertyChannel> mChannels=new Dictionary<int, PropertyChannel>();

        /// <summary>
        /// Replacing the dictionary moves the change-event subscription from the old channels to
        /// the new ones. It then raises eight notifications in a row: one for the dictionary itself
        /// and one for each view derived from it, since all of them may now differ.
        /// </summary>
        public Dictionary<int, PropertyChannel> Channels
        {
            get { return mChannels; }
            set
            {
                // The values are copied into a list before unsubscribing, so the old channels stop
                // forwarding their RecordData and ProcessData changes to this instance.
                UnregisterChannelChanges(new List<PropertyChannel>(mChannels.Values));
                mChannels = value;
                RegisterChannelChanges(new List<PropertyChannel>(mChannels.Values));

                LastChangedValue = enValue.Channels;
                NotifyParameterChange();
                LastChangedValue = enValue.ChIDs;
                NotifyParameterChange();
                LastChangedValue = enValue.ClusterIDs;
                NotifyParameterChange();
                LastChangedValue = enValue.RecordDataChIDs;
                NotifyParameterChange();
                LastChangedValue = enValue.ProcessDataChIDs;
                NotifyParameterChange();
                LastChangedValue = enValue.HBCluster;
                NotifyParameterChange();
                LastChangedValue = enValue.RecordDataHBCluster;
                NotifyParameterChange();
                LastChangedValue = enValue.ProcessDataHBCluster;
                NotifyParameterChange();
            }
        }

        private int mMEAID;
        public PropertyMEA()
        {
            // Going through the Channels setter subscribes to no channels, because the new
            // dictionary is empty, but it still raises the eight channel notifications during
            // construction.
            Channels = new Dictionary<int, PropertyChannel>();
        }

        /// <summary>
        /// Order matters here: LayoutPath is assigned before Layout because the Layout setter
        /// builds the file name from it and loads that file at once. A missing or malformed layout
        /// file makes this constructor throw.
        /// </summary>
        public PropertyMEA(int meaID, string neame, enLayout layout, string layoutPath)
        {
            MEAID = meaID;
            Name = neame;
            LayoutPath = layoutPath;
            Layout = layout;
        }

        public int MEAID
        {
            get => mMEAID;
            set 
            {
                mMEAID = value;
                LastChangedValue = enValue.MEAID;
                NotifyParameterChange();
            }
        }

        private string mName;
        public string Name
        {
            get { return mName; }
            set { mName = value; LastChangedValue = enValue.Name; NotifyParameterChange(); }
        }

        private string mLayoutPath;

        public string LayoutPath
        {
            get { return mLayoutPath; }
            set { mLayoutPath = value; LastChangedValue = enValue.LayoutPath; NotifyParameterChange(); }
        }

        private bool mSelected;
        public bool Selected
        {
            get { return mSelected; }
            set { mSelected = value; LastChangedValue = enValue.Selected; NotifyParameterChange(); }
        }

        private bool mRegularGrid;
        public bool RegularGrid
        {
            get { return mRegularGrid; }
            set { mRegularGrid = value; LastChangedValue = enValue.RegularGrid; NotifyParameterChange(); }
        }

        private int mGridWidth;
        public int GridWidth
        {
            get { return mGridWidth; }
            set { mGridWidth = value; LastChangedValue = enValue.GridWidth; NotifyParameterChange(); }
        }

        private int mGridSpaceX;
        public int GridSpaceX
        {
            get { return mGridSpaceX; }
            set { mGridSpaceX = value; LastChangedValue = enValue.GridSpaceX; NotifyParameterChange(); }
        }

        private int mGridSpaceY;
        public int GridSpaceY
        {
            get { return mGridSpaceY; }
            set { mGridSpaceY = value; LastChangedValue = enValue.GridSpaceY; NotifyParameterChange(); }
        }

        private int mGridHeight;
        public int GridHeight
        {
            get { return mGridHeight; }
            set { mGridHeight = value; LastChangedValue = enValue.GridHeigth; NotifyParameterChange(); }
        }

        private int mGridColumns;
        public int GridColumns
        {
            get { return mGridColumns; }
            set { mGridColumns = value; LastChangedValue = enValue.GridColumns; NotifyParameterChange(); }
        }

        private int mGridRows;
        public int GridRows
        {
            get { return mGridRows; }
            set { mGridRows = value; LastChangedValue = enValue.GridRows; NotifyParameterChange(); }
        }

        private enLayout mLayout;
        public enLayout Layout
        {
            get { return mLayout; }
            set
            {
                // mLayout is stored first, but a Layout element inside the loaded file overwrites
                // it again during Load_MEA_Layout.
                mLayout = value;
                // For LayoutPath "layouts/" and layout MEA_8x8_200_30, the file is
                // "layouts/MEA_8x8_200_30.cfg". LayoutPath is concatenated as it is, so it needs
                // its own trailing separator, and a null LayoutPath adds nothing to the path.
                string lay  = LayoutPath + mLayout.ToString() +".cfg";

                // The old channels are unsubscribed and dropped before loading, so a file without
                // a Channels element leaves this MEA with no channels.
                UnregisterChannelChanges(new List<PropertyChannel>(Channels.Values));
                Channels.Clear();
                Load_MEA_Layout(lay);

                // Raised only after loading succeeds. If loading throws, the exception propagates
                // with mLayout already changed and the channels already cleared.
                LastChangedValue = enValue.Layout; 
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Returns the distinct non-zero cluster IDs in the order they are first met while
        /// enumerating Channels; a ClusterID of 0 is skipped. For example, clusters 1, 0, 2, 1 give
        /// [1, 2]. A new list is built on each get, so changing it changes no channel.
        /// </summary>
        public List<int> ClusterIDs
        {
            get
            {
                List<int> clusters = new List<int>();

                foreach (var item in Channels)
                {
                    int clusID = item.Value.ClusterID;
                    
                    if (clusID == 0)
                        continue;
                    if (!clusters.Contains(item.Value.ClusterID))
                        clusters.Add(item.Value.ClusterID);
                }
                return clusters;
            }
        }

        /// <summary>
        /// Returns a fresh copy of the dictionary keys; modifying it leaves Channels unchanged.
        /// </summary>
        public List<int> ChIDs
        {
            get
            {
                List<int> IDs = new List<int>();
                IDs.AddRange(this.Channels.Keys);
                return IDs;
            }
        }

        /// <summary>
        /// Returns the IDs of channels whose RecordData is true, in the order of ChIDs.
        /// </summary>
        public List<int> RecordDataChIDs
        {
            get
            {
                List<int> IDs = new List<int>();
                foreach (var item in this.ChIDs)
                {
                    if (!this.Channels[item].RecordData)
                        continue;
                    IDs.Add(item);
                }
                return IDs;
            }
        }

        /// <summary>
        /// Filters RecordDataChIDs rather than all channels, so a channel is listed only when both
        /// RecordData and ProcessData are true. A channel with ProcessData true but RecordData
        /// false is left out.
        /// </summary>
        public List<int> ProcessDataChIDs
        {
            get
            {
                List<int> IDs = new List<int>();
                foreach (var item in this.RecordDataChIDs)
                {
                    if (!this.Channels[item].ProcessData)
                        continue;
                    IDs.Add(item);
                }
                return IDs;
            }
        }

        /// <summary>
        /// Maps each non-zero cluster ID to the IDs of its channels. For example, enumerating
        /// channel 5 and channel 7 in cluster 2, channel 9 in cluster 0 and channel 3 in cluster 1
        /// gives {2: [5, 7], 1: [3]}, and channel 9 is dropped.
        /// </summary>
        public Dictionary<int, List<int>> HBCluster
        {
            get
            {
                Dictionary<int, List<int>> clusters = new Dictionary<int, List<int>>();
                foreach (var item in this.ChIDs)
                {
                    int clusID = this.Channels[item].ClusterID;

                    if (clusID == 0)
                        continue;
                    if (!clusters.ContainsKey(clusID))
                        clusters.Add(clusID, new List<int>());
                    
                    clusters[clusID].Add(item);
                }
                return clusters;
            }
        }

        /// <summary>
        /// Uses the same grouping as HBCluster, restricted to channels listed in RecordDataChIDs.
        /// </summary>
        public Dictionary<int, List<int>> RecordDataHBCluster
        {
            get
            {
                Dictionary<int, List<int>> clusters = new Dictionary<int, List<int>>();
                foreach (var item in this.RecordDataChIDs)
                {
                    int clusID = this.Channels[item].ClusterID;

                    if (clusID == 0)
                        continue;
                    if (!clusters.ContainsKey(clusID))
                        clusters.Add(clusID, new List<int>());

                    clusters[clusID].Add(item);
                }
                return clusters;
            }
        }

        /// <summary>
        /// Uses the same grouping, restricted to ProcessDataChIDs, so each listed channel has both
        /// RecordData and ProcessData set.
        /// </summary>
        public Dictionary<int, List<int>> ProcessDataHBCluster
        {
            get
            {
                Dictionary<int, List<int>> clusters = new Dictionary<int, List<int>>();
                foreach (var item in this.ProcessDataChIDs)
                {
                    int clusID = this.Channels[item].ClusterID;

                    if (clusID == 0)
                        continue;
                    if (!clusters.ContainsKey(clusID))
                        clusters.Add(clusID, new List<int>());

                    clusters[clusID].Add(item);
                }
                return clusters;
            }
        }
        
        /// <summary>
        /// Searches linearly for an exact, case-sensitive name match. It returns the ID property of
        /// the first match in dictionary enumeration order, which need not equal its key, and
        /// returns -1 when no name matches or Channels is empty.
        /// </summary>
        public int ChID(string ChName)
        {
            foreach (var item in this.Channels)
            {
                if(item.Value.Name==ChName)
                    return item.Value.ID;
            }
            return -1;
        }

        /// <summary>
        /// Returns channel ID of the channel which lies in the top left corner.
        /// </summary>
        /// <returns>ID of the channels lying in top left corner</returns>
        public int GetTopLeftChID()
        {
            // Starts from a channel placed at Int32.MaxValue row and column, so any real channel
            // compares smaller. If Channels is empty, or every channel sits at those maxima, the
            // ID of this newly constructed channel is returned instead of an error.
            PropertyChannel TopLeftRecProChannel = new PropertyChannel();

            TopLeftRecProChannel.DisplayGridColumn = Int32.MaxValue;
            TopLeftRecProChannel.DisplayGridRow = Int32.MaxValue;

            foreach (PropertyChannel channel in this.Channels.Values)
            {
                // Finds a row-major minimum: a smaller row always wins, and the column decides
                // only within the same row. For example, channels at (row 0, col 3), (1, 0) and
                // (0, 1) give the one at (0, 1). On an exact tie, the channel seen first is kept.
                if (channel.DisplayGridRow < TopLeftRecProChannel.DisplayGridRow)
                    TopLeftRecProChannel = channel;
                else if (channel.DisplayGridRow == TopLeftRecProChannel.DisplayGridRow)
                {
                    if (channel.DisplayGridColumn < TopLeftRecProChannel.DisplayGridColumn)
                        TopLeftRecProChannel = channel;
                }
            }
            return TopLeftRecProChannel.ID;
        }

        /// <summary>
        /// Uses the same search as GetTopLeftChID, limited to channels with RecordData true. When
        /// no channel qualifies, the ID of the starting channel is returned.
        /// </summary>
        public int GetTopLeftRecordChID()
        {
            PropertyChannel topLeftRecChannel = new PropertyChannel();

            topLeftRecChannel.DisplayGridColumn = Int32.MaxValue;
            topLeftRecChannel.DisplayGridRow = Int32.MaxValue;

            foreach (PropertyChannel channel in this.Channels.Values)
            {
                if (channel.RecordData == false)
                    continue;

                if (channel.DisplayGridRow < topLeftRecChannel.DisplayGridRow)
                    topLeftRecChannel = channel;
                else if (channel.DisplayGridRow == topLeftRecChannel.DisplayGridRow)
                {
                    if (channel.DisplayGridColumn < topLeftRecChannel.DisplayGridColumn)
                        topLeftRecChannel = channel;
                }
            }
            return topLeftRecChannel.ID;
        }

        /// <summary>
        /// Checks only ProcessData, without requiring RecordData, so it can pick a channel that
        /// ProcessDataChIDs would not list. GetTopLeftRecordAndProcessChID requires both flags.
        /// </summary>
        public int GetTopLeftProcessChID()
        {
            PropertyChannel topLeftProChannel = new PropertyChannel();

            topLeftProChannel.DisplayGridColumn = Int32.MaxValue;
            topLeftProChannel.DisplayGridRow = Int32.MaxValue;

            foreach (PropertyChannel channel in this.Channels.Values)
            {
                if (channel.ProcessData == false)
                    continue;

                if (channel.DisplayGridRow < topLeftProChannel.DisplayGridRow)
                    topLeftProChannel = channel;
                else if (channel.DisplayGridRow == topLeftProChannel.DisplayGridRow)
                {
                    if (channel.DisplayGridColumn < topLeftProChannel.DisplayGridColumn)
                        topLeftProChannel = channel;
                }
            }
            return topLeftProChannel.ID;
        }

        /// <summary>
        /// Only channels with both RecordData and ProcessData true take part, which is the same set
        /// that ProcessDataChIDs lists.
        /// </summary>
        public int GetTopLeftRecordAndProcessChID()
        {
            PropertyChannel topLeftChannel = new PropertyChannel();

            topLeftChannel.DisplayGridColumn = Int32.MaxValue;
            topLeftChannel.DisplayGridRow = Int32.MaxValue;

            foreach (PropertyChannel channel in this.Channels.Values)
            {
                if (channel.RecordData == false || channel.ProcessData == false)
                    continue;

                if (channel.DisplayGridRow < topLeftChannel.DisplayGridRow)
                    topLeftChannel = channel;
                else if (channel.DisplayGridRow == topLeftChannel.DisplayGridRow)
                {
                    if (channel.DisplayGridColumn < topLeftChannel.DisplayGridColumn)
                        topLeftChannel = channel;
                }
            }
            return topLeftChannel.ID;
        }

        /// <summary>
        /// Raised by Reset. Reset changes no value of this instance itself; it only raises this
        /// event.
        /// </summary>
        public event ResetEventHandler EvtReset;
        /// <summary>
        /// Carries the instance that raised the reset, so a handler can reach it without casting
        /// the sender.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            private PropertyMEA mProperty;

            public ResetEventArgs(PropertyMEA property)
            {
                mProperty = property;
            }

            public PropertyMEA Property
            {
                get { return mProperty; }
            }
        }
        public delegate void ResetEventHandler(object sender, ResetEventArgs e);

        /// <summary>
        /// Does nothing when no handler is subscribed. Subscribed handlers run synchronously inside
        /// this call.
        /// </summary>
        public override void Reset()
        {
            if (EvtReset != null) 
                EvtReset(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Copies every value of the given instance into this one. Notify is saved and switched off
        /// while the setters run, set to the notify argument for the single closing All
        /// notification, then restored to its saved value.
        /// </summary>
        public override void DeepCopy(PropertyMEA property, bool notify)
        {
            bool bNotify = this.Notify;
            Notify = false;
            // The old channels are unsubscribed before Clear so they stop forwarding changes here.
            // The copies are subscribed only after all of them are added.
            UnregisterChannelChanges(new List<PropertyChannel>(Channels.Values));
            Channels.Clear();
            foreach (var pair in property.Channels)
            {
                this.Channels.Add(pair.Key, pair.Value.DeepCopy());
            }

            RegisterChannelChanges(new List<PropertyChannel>(Channels.Values));

            GridColumns = property.GridColumns;
            GridHeight = property.GridHeight;
            GridRows = property.GridRows;
            GridSpaceX = property.GridSpaceX;
            GridSpaceY = property.GridSpaceY;
            GridWidth = property.GridWidth;
            // Assigned to the field rather than the Layout property, so the copied channels are
            // not cleared and replaced by a reload of the layout file.
            mLayout = property.Layout;
            // String.Copy throws ArgumentNullException for null input, so the source must have
            // LayoutPath and Name set before it is copied.
            LayoutPath = String.Copy(property.LayoutPath);
            MEAID = property.MEAID;
            Name = String.Copy(property.Name);
            RegularGrid = property.RegularGrid;
            Selected = property.Selected;
            Version = property.Version;
            LastChangedValue = enValue.All;

            Notify = notify;
            NotifyParameterChange();
            Notify = bNotify;
        }

        /// <summary>
        /// Builds a new instance through the parameterless constructor, so its Channels dictionary
        /// exists before the copies are added. Notify is false while fields are set and becomes
        /// true at the end, whatever this instance's own Notify is. Handlers subscribed to the
        /// source, including those on EvtReset, are not carried over.
        /// </summary>
        public override PropertyMEA DeepCopy()
        {
            PropertyMEA property = new PropertyMEA();
            property.Notify = false;
            foreach (var pair in Channels)
            {
                property.Channels.Add(pair.Key, pair.Value.DeepCopy());
            }
            property.GridColumns = this.GridColumns;
            property.GridHeight = this.GridHeight;
            property.GridRows = this.GridRows;
            property.GridSpaceX = this.GridSpaceX;
            property.GridSpaceY = this.GridSpaceY;
            property.GridWidth = this.GridWidth;
            // The field is assigned instead of the Layout setter, which would reload the file and
            // discard the copied channels. The copies are then subscribed to the new instance's
            // handler, not this one's.
            property.mLayout = this.Layout;
            property.RegisterChannelChanges(new List<PropertyChannel>(property.Channels.Values));
            property.LayoutPath = String.Copy(this.LayoutPath);
            property.MEAID = this.MEAID;
            property.Name = String.Copy(this.Name);
            property.RegularGrid = this.RegularGrid;
            property.Selected = this.Selected;
            property.Version = this.Version;
            property.Notify = true;
            return property;
        }

        /// <summary>
        /// Writes one MEASettings element with the current format version, the scalar settings as
        /// child elements, and a Channels element whose COUNT attribute tells Read how many channel
        /// entries to read. Each channel writes its own entry. The layout is stored by enum member
        /// name, so renaming an enLayout member makes Enum.Parse in Read throw for files that use
        /// the old name.
        /// </summary>
        public void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(kstrMEASettings);
            {
                writer.WriteAttributeString("VERSION",kiVersion.ToString());
                writer.WriteElementString("ID", MEAID.ToString());
                writer.WriteElementString("Name", Name);
                writer.WriteElementString("SELECTED", Selected.ToString());
                writer.WriteElementString("Layout", mLayout.ToString());
                writer.WriteElementString("RegularGrid", RegularGrid.ToString());
                writer.WriteElementString("GridWidth", Convert.Distance(GridWidth));
                writer.WriteElementString("GridHeight", Convert.Distance(GridHeight));
                writer.WriteElementString("GridSpaceX", Convert.Distance(GridSpaceX));
                writer.WriteElementString("GridSpaceY", Convert.Distance(GridSpaceY));
                writer.WriteElementString("GridColumns", GridColumns.ToString());
                writer.WriteElementString("GridRows", GridRows.ToString());
                writer.WriteStartElement("Channels");
                {
                    writer.WriteAttributeString("COUNT", Channels.Count.ToString());
                    foreach (PropertyChannel prop in Channels.Values)
                    {
                        prop.Write(writer);
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Replaces this instance's values from an MEASettings element. After one Read, the next
        /// content node must be the MEASettings start tag, otherwise FieldAccessException is
        /// thrown. Notify is off while the setters run and is restored before the single closing
        /// All notification.
        /// </summary>
        public void Read(System.Xml.XmlReader reader)
        {
            bool bNotify = this.Notify;
            this.Notify = false;

            UnregisterChannelChanges(new List<PropertyChannel>(Channels.Values));
            this.Channels.Clear();

            reader.Read();
            // IsStartElement moves past whitespace and comments to the next content node. Its true
            // or false result is ignored, and only the name check below decides.
            reader.IsStartElement();
            if (kstrMEASettings != reader.Name)
            {
                throw new FieldAccessException("bestial incompatibility: missing " + kstrMEASettings + " tag in MEA-Prferences");
            }
            {
                // A file without VERSION is treated as version 1, and a non-numeric value makes
                // int.Parse throw.
                string versionString = reader.GetAttribute("VERSION");
                if (versionString == null)
                    Version = 1;
                else
                    Version = int.Parse(versionString);
            }

            // Reads until the closing MEASettings tag or the end of input. Elements are matched by
            // name, so their order in the file does not matter. Only Channels is cleared up front,
            // so any scalar value absent from the file keeps what this instance held before.
            while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != kstrMEASettings))
            {
                // Empty elements are passed over. The Layout element is stored straight into
                // mLayout, so reading never triggers the Layout setter's file load or channel
                // reset, and the channels come from the Channels element instead.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    if ("ID" == reader.Name)
                    {
                        // For version 1, the first four characters of the ID text are dropped
                        // before parsing. For example, the text "abcd7" becomes 7, and text
                        // shorter than four characters makes Remove throw
                        // ArgumentOutOfRangeException.
                        if (Version == 1)
                        {
                            string idStr = reader.ReadString();
                            MEAID = int.Parse(idStr.Remove(0, 4));
                        }
                        else
                            MEAID = int.Parse(reader.ReadString());
                    }
                    else if ("Name" == reader.Name)
                        Name = reader.ReadString();
                    else if ("SELECTED" == reader.Name)
                        Selected = bool.Parse(reader.ReadString());
                    else if ("Layout" == reader.Name)
                        mLayout = (enLayout)Enum.Parse(typeof(enLayout), reader.ReadString());
                    // The grid values are parsed with bool.Parse, int.Parse and Convert.Distance,
                    // so malformed text throws and leaves the instance partly updated.
                    if ("RegularGrid" == reader.Name)
                        RegularGrid = bool.Parse(reader.ReadString());
                    if ("GridWidth" == reader.Name)
                        GridWidth = Convert.Distance(reader.ReadString());
                    if ("GridHeight" == reader.Name)
                        GridHeight = Convert.Distance(reader.ReadString());
                    if ("GridSpaceX" == reader.Name)
                        GridSpaceX = Convert.Distance(reader.ReadString());
                    if ("GridSpaceY" == reader.Name)
                        GridSpaceY = Convert.Distance(reader.ReadString());
                    if ("GridColumns" == reader.Name)
                        GridColumns = int.Parse(reader.ReadString());
                    if ("GridRows" == reader.Name)
                        GridRows = int.Parse(reader.ReadString());
                    else if ("Channels" == reader.Name)
                    {
                        // COUNT sets how many times PropertyChannel.Read is called with the same
                        // reader. A missing COUNT makes int.Parse throw, and two channels with the
                        // same ID make Dictionary.Add throw ArgumentException.
                        int count = int.Parse(reader.GetAttribute("COUNT"));
                        for (int i = 0; i < count; i++)
                        {
                            PropertyChannel channel = new PropertyChannel();
                            channel.Read(reader);
                            Channels.Add(channel.ID, channel);
                        }
                    }
                }
            }

            // The new channels are subscribed only after all of them are in place. The
            // notification uses All because every value may have changed.
            RegisterChannelChanges(new List<PropertyChannel>(Channels.Values));
            this.Notify = bNotify;
            LastChangedValue = enValue.All;
            NotifyParameterChange();
        }

        /// <summary>
        /// Reads a layout file into the grid values and channels. IsStartElement moves past the XML
        /// declaration to the root element, which must be MEASettings. The return value is always
        /// true, and failures surface as exceptions, such as a missing file from XmlReader.Create
        /// or bad text from the Parse calls.
        /// </summary>
        private bool Load_MEA_Layout(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                reader.IsStartElement();
                if ("MEASettings" != reader.Name)
                {
                    throw new FieldAccessException("bestial incompatibility: missing MEASettings tag in MEA-layout");
                }
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                    {
                        // The file's own Layout element overwrites the value the Layout setter
                        // stored before calling this method. These setters raise their own
                        // notifications one by one as each element is read.
                        if ("Layout" == reader.Name)
                            mLayout = (enLayout)Enum.Parse(typeof(enLayout), reader.ReadString());
                        if ("RegularGrid" == reader.Name)
                            RegularGrid = bool.Parse(reader.ReadString());
                        if ("GridWidth" == reader.Name)
                            GridWidth = Convert.Distance(reader.ReadString());
                        if ("GridHeight" == reader.Name)
                            GridHeight = Convert.Distance(reader.ReadString());
                        if ("GridSpaceX" == reader.Name)
                            GridSpaceX = Convert.Distance(reader.ReadString());
                        if ("GridSpaceY" == reader.Name)
                            GridSpaceY = Convert.Distance(reader.ReadString());
                        if ("GridColumns" == reader.Name)
                            GridColumns = int.Parse(reader.ReadString());
                        if ("GridRows" == reader.Name)
                            GridRows = int.Parse(reader.ReadString());
                        else if ("Channels" == reader.Name)
                        {
                            // Cleared again here, so only the channels of this file remain.
                            // Duplicate channel IDs in the file make Add throw.
                            UnregisterChannelChanges(new List<PropertyChannel>(Channels.Values));
                            Channels.Clear();

                            int count = int.Parse(reader.GetAttribute("COUNT"));
                            for (int i = 0; i < count; i++)
                            {
                                PropertyChannel channel = new PropertyChannel();
                                channel.LoadInfo(reader);
                                // These assignments follow LoadInfo, so every channel loaded from
                                // a layout file ends up recorded, processed and in cluster 1,
                                // replacing any value LoadInfo set.
                                channel.RecordData = true;
                                channel.ProcessData = true;
                                channel.ClusterID = 1;
                                Channels.Add(channel.ID, channel);
                            }
                            // Because subscription happens after the three flags are set, those
                            // assignments are not forwarded to this instance's handler.
                            RegisterChannelChanges(new List<PropertyChannel>(Channels.Values));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Subscribes this instance to each channel's change event. Subscribing a channel twice
        /// would forward each of its changes twice, so every call is paired with
        /// UnregisterChannelChanges before the channels are dropped or the dictionary is replaced.
        /// </summary>
        private void RegisterChannelChanges(List<PropertyChannel> channels)
        {
            foreach (PropertyChannel channel in channels)
            {
                channel.EvtPropertyChanged += Channel_EvtPropertyChanged;
            }
        }

        /// <summary>
        /// Turns channel flag changes into MEA-level notifications: a RecordData change is
        /// announced as RecordDataChIDs and a ProcessData change as ProcessDataChIDs. Other channel
        /// changes, including ClusterID, raise nothing here. The sender must be a PropertyChannel,
        /// or the cast throws InvalidCastException.
        /// </summary>
        private void Channel_EvtPropertyChanged(object sender)
        {
            PropertyChannel newChannel = ((PropertyChannel)sender);

            if (newChannel.LastChangedValue == PropertyChannel.enValue.RecordData)
            {
                LastChangedValue = enValue.RecordDataChIDs;
                NotifyParameterChange();
            }
            
            switch (newChannel.LastChangedValue)
            {
                case PropertyChannel.enValue.ProcessData:
                    LastChangedValue = enValue.ProcessDataChIDs;
                    NotifyParameterChange();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Removing a handler that was never added leaves the event unchanged, so passing channels
        /// that are not subscribed has no effect.
        /// </summary>
        private void UnregisterChannelChanges(List<PropertyChannel> channels)
        {
            foreach (PropertyChannel channel in channels)
            {
                channel.EvtPropertyChanged -= Channel_EvtPropertyChanged;
            }
        }
    }
}

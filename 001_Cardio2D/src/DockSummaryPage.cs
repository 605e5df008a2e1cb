/*
 * Builds a page of per-array summary panels, each showing a latency map, and keeps it in step with
 * the arrays the Control reports. Analyzer peak events are marshalled to the UI thread and turned
 * into maps by one MapCreator per array. Each new map is handed to that array's PanelMeaSummary.
 * All creators are seeded by deep copies of a shared MapCreatorProperty template, which the
 * settings dialog edits. Panel positions come from a square-grid packing of the client area below
 * the toolbar, or, in cluster routing, from a six-well ring inside each chip slot. The layout is
 * recomputed after resizes, routing or chip-count changes and settings resets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using CardioInstruments;
using Cardio2D.Properties;

using Branelor.CardioFileIO;
using IxvoVex;

namespace Cardio2D
{
    internal class DockSummaryPage : UserControl
    {
        private Control                             control;
        /// <summary>
        /// Arrays this page is subscribed to, keyed by MEA ID; the same set is unhooked in
        /// RemoveMEA and Dispose.
        /// </summary>
        private Dictionary<int, ControlMEA>         controlMEAs = new Dictionary<int, ControlMEA>();
        /// <summary>
        /// Initial value that SetChipCountAndRouting compares against, so a data source with this
        /// routing and zero chips skips the panel rebuild in the constructor.
        /// </summary>
        private enChannelRouting                    routing = enChannelRouting.W2100;
        /// <summary>
        /// One panel per MEA ID; panels persist after their array is removed and are only dropped
        /// by Clear.
        /// </summary>
        private Dictionary<int, PanelMeaSummary>    meaSummaryPanels = new Dictionary<int, PanelMeaSummary>();
        private System.Windows.Forms.Timer          timerResize;
        private int                                 chipCount;
        /// <summary>
        /// Fraction of a well's height by which the side wells of a six-well ring are shifted down,
        /// giving the staggered ring shape.
        /// </summary>
        private const double                        sixWellCircleOffset = 0.5;
        private const int                           wellDistance        = 3;
        /// <summary>
        /// Gap between chip slots in cluster routing; other routings use chipPadding as the gap.
        /// </summary>
        private const int                           clusterDistance     = 25;
        private const int                           chipDistance        = 10;
        /// <summary>
        /// Used both as the outer frame around the whole grid and as the gap between panels in
        /// non-cluster routing.
        /// </summary>
        private const int                           chipPadding         = 10;
        private ToolStrip ts;
        private ToolStripButton buttonMapCreatorSettings;
        private ToolStripButton buttonStartStop;
        /// <summary>
        /// Shared template: new creators start from a deep copy of it, and its reset event is
        /// pushed into every creator.
        /// </summary>
        private MapCreatorProperty mapCreatorProperty;
        /// <summary>
        /// Only arrays that have a creator get maps; SetMEAPanels creates one for selected arrays
        /// only, while AddMea creates one for every added array.
        /// </summary>
        private Dictionary<int, MapCreator> mapCreators;
        private bool meaSelectionEnabled = true;

        public event Action<EvtSelectionChangedEventArgs>   EvtSelectionChanged;
        public event Action<EvtMeaClickedEventArgs>         EvtMeaClicked;

        public DockSummaryPage(Control control)
        {
            InitializeComponent();

            this.control = control;
            this.control.EvtAddMEA += OnControlEvtAddMEA;
            this.control.EvtRemoveMEA += OnControlEvtRemoveMEA;
            this.control.EvtStateSwitch += OnControlEvtStateSwitch;
            this.control.Settings.EvtReset += OnSettingsEvtReset;

            // Template comes from the persisted summary-page settings, so its edits outlive this
            // page.
            this.mapCreatorProperty = this.control.Settings.SummaryPage.MapCreatorLatency;
            this.mapCreatorProperty.EvtReset += OnMapCreatorPropertyEvtReset;
            this.mapCreators = new Dictionary<int, MapCreator>();

            this.ts = new ToolStrip();
            this.ts.Dock = DockStyle.Top;
            this.ts.RenderMode = ToolStripRenderMode.System;

            this.buttonMapCreatorSettings = new ToolStripButton();
            this.buttonMapCreatorSettings.ToolTipText = "Map Settings";
            this.buttonMapCreatorSettings.Image = Resources.ToolbarFieldPotentialMap;
            this.buttonMapCreatorSettings.Click += OnButtonMapCreatorSettingsClick;

            this.buttonStartStop = new ToolStripButton();
            this.SetButtonStartStop(this.control.Settings.SummaryPage.Running);
            this.buttonStartStop.Click += OnButtonStartStopClick;

            this.ts.Items.Add(this.buttonMapCreatorSettings);
            this.ts.Items.Add(this.buttonStartStop);

            // The toolbar is added before any panel, so its Height can be subtracted when the
            // layout is computed.
            this.Controls.Add(this.ts);

            this.timerResize = new System.Windows.Forms.Timer();
            // The timer's Tag holds its debounce state; OnSizeChanged reads it back as
            // enTimerState.
            this.timerResize.Tag = enTimerState.Stopped;
            this.timerResize.Tick += OnTimerResizeTick;

            this.SizeChanged += OnSizeChanged;
            // Builds panels only if the data source's routing or chip count differs from the field
            // defaults; the AddMea loop below then reuses those panels and fills in the active
            // arrays.
            this.SetChipCountAndRouting(DeviceHelper.GetChipCountFromMeaConnectors(this.control.Settings.DataSource.MEAConnectors), this.control.Settings.DataSource.ChannelRouting);
            foreach (ControlMEA controlMEA in this.control.GetActiveMEAs().Values)
            {
                this.AddMea(controlMEA);
            }
        }

        #region Properties

        public enChannelRouting Routing
        {
            get { return this.routing; }
        }

        public int ChipCount
        {
            get { return this.chipCount; }
        }

        public bool MeaSelectionEnabled
        {
            get 
            { 
                return this.meaSelectionEnabled; 
            }

            // Pushes the flag to every panel present at the time it is set.
            set 
            {
                this.meaSelectionEnabled = value;
                foreach (PanelMeaSummary panelMeaSummary in this.meaSummaryPanels.Values)
                {
                    panelMeaSummary.MeaSelectionEnabled = this.meaSelectionEnabled;
                }
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds and lays out all panels, but only when routing or chip count actually changes,
        /// so repeated calls with the same values leave existing panels and maps untouched.
        /// </summary>
        public void SetChipCountAndRouting(int chipCount, enChannelRouting routing)
        {
            if (this.Routing != routing || this.ChipCount != chipCount)
            {
                this.routing = routing;
                this.chipCount = chipCount;
                this.SetMEAPanels();
                this.UpdateMEAPanelLayout();
            }
        }

        private void OnControlEvtAddMEA(Control.MEAEventArgs e)
        {
            this.AddMea(e.CtrlMEA);
        }

        /// <summary>
        /// Subscribes to an array's peaks and property changes, then ensures it has a panel and a
        /// map creator. An existing panel, for example one built by SetMEAPanels, is reused, and
        /// only its name and selection are refreshed. A repeated MEA ID makes the Dictionary.Add on
        /// controlMEAs throw.
        /// </summary>
        private void AddMea(ControlMEA controlMEA)
        {
            this.controlMEAs.Add(controlMEA.MEAID, controlMEA);
            controlMEA.Analyzer.EvtNaPeak2D += this.OnAnalyzer_EvtNaPeak2D;
            controlMEA.Settings.MEA.EvtPropertyChanged += this.OnMEA_EvtPropertyChanged;

            if (!this.meaSummaryPanels.ContainsKey(controlMEA.MEAID) )
            {
                PanelMeaSummary panelMeaSummary = new PanelMeaSummary(controlMEA.MEAID);
                panelMeaSummary.MouseClick += this.OnMeaPanelMouseClick;
                panelMeaSummary.EvtMeaSelectedChanged += this.OnMeaPanelEvtMeaSelectedChanged;
                panelMeaSummary.EvtNewMapSize += this.OnMeaPanelEvtNewMapSize;
                this.meaSummaryPanels.Add(controlMEA.MEAID, panelMeaSummary);
                this.Controls.Add(panelMeaSummary);
            }
            this.meaSummaryPanels[controlMEA.MEAID].MEAName = controlMEA.MEAName;
            this.meaSummaryPanels[controlMEA.MEAID].SetMeaSelected(controlMEA.Settings.MEA.Selected);

            if (!this.mapCreators.ContainsKey(controlMEA.MEAID))
            {
                // Each creator gets its own copy of the template, so per-array grid size and scale
                // factor do not leak between arrays.
                MapCreatorProperty mapCreatorProperty = this.mapCreatorProperty.DeepCopy();
                mapCreatorProperty.ElectrodeGridRows = controlMEA.Settings.MEA.GridRows;
                mapCreatorProperty.ElectrodeGridColumns =  controlMEA.Settings.MEA.GridColumns;
                MapCreator mapCreator = new MapCreator(mapCreatorProperty, controlMEA.MEAID);
                // Synchron is set on every creator built here and in SetMEAPanels.
                mapCreator.Synchron = true;
                mapCreator.EvtNewMap += this.OnMapCreatorEvtNewMap;
                this.mapCreators.Add(controlMEA.MEAID, mapCreator);
                this.SetMapCreatorLayout(controlMEA.Settings.MEA);
            }
        }

        private void OnControlEvtRemoveMEA(Control.MEAEventArgs e)
        {
            this.RemoveMEA(e.CtrlMEA.MEAID);
        }

        /// <summary>
        /// Unsubscribes and drops the array's creator after switching it off. The panel itself
        /// stays in place, deselected and cleared, so the layout slot remains.
        /// </summary>
        private void RemoveMEA(int meaID)
        {
            this.controlMEAs[meaID].Analyzer.EvtNaPeak2D -= this.OnAnalyzer_EvtNaPeak2D;
            this.controlMEAs[meaID].Settings.MEA.EvtPropertyChanged -= this.OnMEA_EvtPropertyChanged;
            this.controlMEAs.Remove(meaID);

            // remove the map creator
            if (this.mapCreators.ContainsKey(meaID))
            {
                this.mapCreators[meaID].EvtNewMap -= this.OnMapCreatorEvtNewMap;
                this.mapCreators[meaID].On = false;
                this.mapCreators.Remove(meaID);
            }

            if (this.meaSummaryPanels.ContainsKey(meaID))
            {
                this.meaSummaryPanels[meaID].SetMeaSelected(false);
                this.meaSummaryPanels[meaID].Clear();
            }
        }

        delegate void Delegate_OnAnalyzer_EvtNaPeak2D(object sender, Analyzer.NaPeak2DEventArgs e);
        /// <summary>
        /// Runs on the analyzer's thread, so it re-enters itself on the UI thread with a blocking
        /// Invoke before touching creators. Maps are built only while the summary page is Running;
        /// the pause button clears that flag.
        /// </summary>
        private void OnAnalyzer_EvtNaPeak2D(object sender, Analyzer.NaPeak2DEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Delegate_OnAnalyzer_EvtNaPeak2D(this.OnAnalyzer_EvtNaPeak2D), new object[] { sender, e });
            }
            else
            {
                if (this.control.Settings.SummaryPage.Running)
                {
                    int meaID = ((Analyzer)sender).MEAID;
                    // The peak's cluster picks the group; its list of channels is passed to Create
                    // along with the latencies.
                    if (this.control.Settings.MEAs[meaID].MEA.HBCluster.TryGetValue(e.NaPeak2D.ClusterID, out List<int> meaIDs))
                        this.mapCreators[meaID].Create(e.NaPeak2D.TimeStamp, meaIDs, e.NaPeak2D.Latencies, e.NaPeak2D.InterpolatedLatencies);
                }
            }
        }

        /// <summary>
        /// Reacts only to Layout changes, which set the grid size, of an array that has a map creator (SetMEAPanels makes
        /// creators only for the arrays selected at that time). The channel layout is rebuilt, then the scale factor is
        /// recomputed, because it depends on the grid's rows and columns.
        /// </summary>
        private void OnMEA_EvtPropertyChanged(object sender)
        {
            if (((PropertyMEA)sender).LastChangedValue == PropertyMEA.enValue.Layout && this.mapCreators.ContainsKey(((PropertyMEA)sender).MEAID))
            {
                int meaID = ((PropertyMEA)sender).MEAID;
                this.SetMapCreatorLayout((PropertyMEA)sender);
                this.SetMapCreatorScaleFactor(meaID, this.meaSummaryPanels[meaID].PreferredMapSize);
            }
        }

        /// <summary>
        /// set the map creator layout
        /// </summary>
        private void SetMapCreatorLayout(PropertyMEA propertyMEA)
        {
            // Converts each channel's display grid position into a MapCreator.Channel. The grid
            // dimensions are also copied onto the creator's property, which
            // SetMapCreatorScaleFactor later reads.
            List<MapCreator.Channel> channel = new List<MapCreator.Channel>();
            foreach (KeyValuePair<int, PropertyChannel> item in propertyMEA.Channels)
            {
                MapCreator.Channel mapChannel = new MapCreator.Channel();
                mapChannel.ID = item.Value.ID;
                mapChannel.Name = item.Value.Name;
                mapChannel.GridColumn = item.Value.DisplayGridColumn;
                mapChannel.GridRow = item.Value.DisplayGridRow;
                channel.Add(mapChannel);
            }
            this.mapCreators[propertyMEA.MEAID].SetChannelLayout(propertyMEA.GridColumns, propertyMEA.GridRows, channel, true);
            this.mapCreators[propertyMEA.MEAID].Property.ElectrodeGridColumns = propertyMEA.GridColumns;
            this.mapCreators[propertyMEA.MEAID].Property.ElectrodeGridRows = propertyMEA.GridRows;
        }

        /// <summary>
        /// Same UI-thread marshalling pattern as the analyzer handler; e.ID selects the panel that
        /// receives the finished map.
        /// </summary>
        delegate void Delegate_OnMapCreator_EvtNewMap(object sender, MapCreator.NewMapEventArgs e);
        private void OnMapCreatorEvtNewMap(object sender, MapCreator.NewMapEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Delegate_OnMapCreator_EvtNewMap(this.OnMapCreatorEvtNewMap), new object[] { sender, e });
            }
            else
            {
                this.meaSummaryPanels[e.ID].SetMap(e.Map);
            }
        }

        private void OnControlEvtStateSwitch(Control.StateSwitchEventArgs e)
        {
            // Task value 0 is accepted alongside Experiment; on Starting, every creator is asked
            // to show its channel layout.
            if (e.Task == enTask.Experiment || (int)e.Task == 0)
            {
                if (e.TaskState == enTaskState.Starting)
                {
                    foreach (MapCreator mapCreator in this.mapCreators.Values)
                    {
                        mapCreator.ShowLayout();
                    }
                }
            }
        }

        /// <summary>
        /// A settings reset discards all panels and creators and rebuilds them from the Control's
        /// current arrays.
        /// </summary>
        private void OnSettingsEvtReset(object sender)
        {
            this.SetMEAPanels();
            this.UpdateMEAPanelLayout();
        }

        /// <summary>
        /// Applies the reset template to every creator but saves and restores each one's grid rows,
        /// grid columns and scale factor. These are per-array values, so copying them from the
        /// template would mismatch the array's grid or panel size.
        /// </summary>
        private void OnMapCreatorPropertyEvtReset(MapCreatorProperty.ResetEventArgs e)
        {
            foreach (MapCreator mapCreator in this.mapCreators.Values)
            {
                int electrodeGridRows = mapCreator.Property.ElectrodeGridRows;
                int electrodeGridColumns = mapCreator.Property.ElectrodeGridColumns;
                int scaleFactor = mapCreator.Property.ScaleFactor;
                mapCreator.Property.DeepCopy(e.Property, false);
                mapCreator.Property.ElectrodeGridRows = electrodeGridRows;
                mapCreator.Property.ElectrodeGridColumns = electrodeGridColumns;
                mapCreator.Property.ScaleFactor = scaleFactor;
                mapCreator.Update();
            }
        }

        private void OnMeaPanelMouseClick(object sender, MouseEventArgs e)
        {
            int id = ((PanelMeaSummary)sender).ID;
            this.EvtMeaClicked?.Invoke(new EvtMeaClickedEventArgs(id));
        }

        private void OnMeaPanelEvtMeaSelectedChanged(PanelMeaSummary.EvtMeaSelectedChangedEventArgs obj)
        {
            this.EvtSelectionChanged?.Invoke(new EvtSelectionChangedEventArgs(obj.ID, obj.Selected));
        }

        private void OnMeaPanelEvtNewMapSize(PanelMeaSummary.EvtNewMapSizeEventArgs obj)
        {
            // Panels fire this for every array, but only arrays with a creator are rescaled;
            // unselected arrays built by SetMEAPanels have none.
            if (this.mapCreators.Count > 0)
            {
                if (this.mapCreators.ContainsKey(obj.ID))
                {
                    this.SetMapCreatorScaleFactor(obj.ID, obj.MapSize);
                }
            }
        }

        /// <summary>
        /// Derives an integer pixels-per-electrode factor from the shorter side of the panel's map
        /// area, reserving 12 pixels of margin and, when time stamps are shown, a label width.
        /// Example: a 200x220 map on a 12x12 grid gives smaller 200 and drawLabelWidth 20 + 188/22
        /// = 28. With time stamps off, the factor is 188/11 = 17; with them on, it is (188 - 28)/11
        /// = 14. A result below 1 is raised to 1.
        /// </summary>
        private void SetMapCreatorScaleFactor(int meaID, Size preferredMapSize)
        {
            if (this.mapCreators.ContainsKey(meaID))
            {
                int smaller = Math.Min(preferredMapSize.Width, preferredMapSize.Height);
                MapCreatorProperty mapCreatorProperty = this.mapCreators[meaID].Property;
                int scaleFactor;

                int drawLabelWidth = 20 + (smaller - 12) / (2 * (mapCreatorProperty.ElectrodeGridRows - 1));
                if (mapCreatorProperty.ShowTimeStamp == enShowTimeStamp.Off)
                {
                    scaleFactor = (smaller - 12) / (Math.Max(mapCreatorProperty.ElectrodeGridRows, mapCreatorProperty.ElectrodeGridColumns) - 1);
                }
                else
                {
                    scaleFactor = (smaller - 12 - drawLabelWidth) / (Math.Max(mapCreatorProperty.ElectrodeGridRows, mapCreatorProperty.ElectrodeGridColumns) - 1);
                }
                if (scaleFactor < 1) { scaleFactor = 1; }

                this.mapCreators[meaID].Property.ScaleFactor = scaleFactor;
                this.mapCreators[meaID].Update();

                // Mirrors the computed factor into the shared template, with Notify false only for
                // this assignment, so the template holds the latest factor.
                this.mapCreatorProperty.Notify = false;
                this.mapCreatorProperty.ScaleFactor = scaleFactor;
                this.mapCreatorProperty.Notify = true;
            }
        }

        private void OnButtonMapCreatorSettingsClick(object sender, EventArgs e)
        {
            // Opens a modal dialog at the cursor that edits the shared template directly.
            Form dlg = new MapCreatorDlg("Summary", this.mapCreatorProperty);
            Point mousePosition = System.Windows.Forms.Control.MousePosition;
            dlg.Location = mousePosition;
            dlg.ShowDialog();
        }

        private void OnButtonStartStopClick(object sender, EventArgs e)
        {
            // Toggles the persisted Running flag that OnAnalyzer_EvtNaPeak2D checks before
            // building any map.
            this.control.Settings.SummaryPage.Running = !this.control.Settings.SummaryPage.Running;
            this.SetButtonStartStop(this.control.Settings.SummaryPage.Running);
        }

        private void SetButtonStartStop(bool running)
        {
            if (running)
            {
                this.buttonStartStop.Image = Resources.ToolbarPause;
                this.buttonStartStop.ToolTipText = "Pause Monitoring";
            }
            else
            {
                this.buttonStartStop.Image = Resources.ToolbarPlay;
                this.buttonStartStop.ToolTipText = "Start Monitoring";
            }
        }
        /// <summary>
        /// Debounces resizing: only the first size change of a burst starts the 666 ms timer, and
        /// later changes are ignored while it runs. The layout is therefore recomputed once, 666 ms
        /// after the first change.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            if ((enTimerState)this.timerResize.Tag == enTimerState.Stopped)
            {
                this.timerResize.Interval = 666;
                this.timerResize.Tag = enTimerState.Running;
                this.timerResize.Start();
            }
        }

        /// <summary>
        /// Stops the timer and marks it Stopped before relayout, so the next size change starts a
        /// fresh debounce.
        /// </summary>
        private void OnTimerResizeTick(object sender, EventArgs e)
        {
            this.timerResize.Stop();
            this.timerResize.Tag = enTimerState.Stopped;
            this.UpdateMEAPanelLayout();
        }

        /// <summary>
        /// Rebuilds a panel for every array the Control knows, active or not, taking name and
        /// selection from settings. Map creators are made only for arrays selected at this time.
        /// </summary>
        private void SetMEAPanels()
        {
            this.Clear();

            foreach (KeyValuePair<int, ControlMEA> item in this.control.GetAllMEAs())
            {
                int meaID = item.Key;
                ControlMEA controlMEA = item.Value;
                PanelMeaSummary panelMEA = new PanelMeaSummary(meaID);
                panelMEA.MEAName = this.control.Settings.MEAs[meaID].MEA.Name;
                panelMEA.SetMeaSelected(this.control.Settings.MEAs[meaID].MEA.Selected);
                panelMEA.MouseClick += this.OnMeaPanelMouseClick;
                panelMEA.EvtMeaSelectedChanged += this.OnMeaPanelEvtMeaSelectedChanged;
                panelMEA.EvtNewMapSize += this.OnMeaPanelEvtNewMapSize;
                this.meaSummaryPanels.Add(panelMEA.ID, panelMEA);
                this.Controls.Add(panelMEA);
                if (controlMEA.Settings.MEA.Selected)
                {
                    MapCreatorProperty mapCreatorProperty = this.mapCreatorProperty.DeepCopy();
                    mapCreatorProperty.ElectrodeGridRows = controlMEA.Settings.MEA.GridRows;
                    mapCreatorProperty.ElectrodeGridColumns = controlMEA.Settings.MEA.GridColumns;
                    MapCreator mapCreator = new MapCreator(mapCreatorProperty, controlMEA.MEAID);
                    mapCreator.Synchron = true;

                    mapCreator.EvtNewMap += this.OnMapCreatorEvtNewMap;
                    this.mapCreators.Add(meaID, mapCreator);
                    this.SetMapCreatorLayout(controlMEA.Settings.MEA);
                }
            }
        }

        /// <summary>
        /// Detaches the page from every panel and creator before dropping them, so removed panels
        /// and old creators no longer call back into this page.
        /// </summary>
        private void Clear()
        {
            foreach (PanelMeaSummary panelMeaSummary in this.meaSummaryPanels.Values)
            {
                panelMeaSummary.MouseClick -= this.OnMeaPanelMouseClick;
                panelMeaSummary.EvtMeaSelectedChanged -= this.OnMeaPanelEvtMeaSelectedChanged;
                panelMeaSummary.EvtNewMapSize -= this.OnMeaPanelEvtNewMapSize;
                this.Controls.Remove(panelMeaSummary);
            }
            this.meaSummaryPanels.Clear();

            foreach (MapCreator mapCreator in this.mapCreators.Values)
            {
                mapCreator.EvtNewMap -= this.OnMapCreatorEvtNewMap;
            }
            this.mapCreators.Clear();
        }

        /// <summary>
        /// Places panels in the client area below the toolbar; nothing is moved when there are no
        /// arrays or routing is Off. In cluster routing, there is one slot per chip, each filled
        /// with six consecutive IDs from the settings list. Chip 1, for example, gets keys[6]
        /// through keys[11], so the list needs at least 6 x ChipCount entries.
        /// </summary>
        private void UpdateMEAPanelLayout()
        {
            if (this.control.GetAllMEAs().Count == 0) return;
            if (this.Routing == enChannelRouting.Off) return;
            int[] keys = this.control.Settings.MEAs.MEAIDs;

            int offsetX = this.ClientRectangle.X;
            int offsetY = this.ClientRectangle.Y + this.ts.Height;
            int width = this.ClientSize.Width;
            int height = this.ClientSize.Height - this.ts.Height;
            int personCount = keys.Length;
            int itemDistance = chipPadding;

            if (this.Routing == enChannelRouting.Cluster)
            {
                personCount = this.ChipCount;
                itemDistance = clusterDistance;
            }

            Rectangle[] locations = GetOptimizedLocations(new Rectangle(offsetX, offsetY, width, height), personCount, itemDistance, chipPadding);

            if (this.Routing == enChannelRouting.Cluster)
            {
                for (int index = 0; index < this.ChipCount; index++)
                {
                    int[] meaIDs = new int[6];
                    for (int i = 0; i < 6; i++)
                    {
                        meaIDs[i] = keys[index * 6 + i];
                    }

                    this.Set6WellLayout(locations[index].Location, locations[index].Size, meaIDs);
                }
            }
            else
            {
                for (int index = 0; index < keys.Length; index++)
                {
                    this.meaSummaryPanels[keys[index]].Location = locations[index].Location;
                    this.meaSummaryPanels[keys[index]].Size = locations[index].Size;
                }
            }
        }

        /// <summary>
        /// Candidate arrangement for GetOptimizedLocations; the constructor takes columns first,
        /// then rows.
        /// </summary>
        private class Grid
        {
            public int Columns { get; }
            public int Rows    { get; }

            public Grid(int columns, int rows)
            {
                this.Columns = columns;
                this.Rows = rows;
            }
        }

        /// <summary>
        /// Picks, from a fixed list of candidate grids for the given count, the one whose equal
        /// squares cover the most area, then returns the squares in row-major order. Counts without
        /// a case (such as 5, 7 or above 9) leave the list empty, so every returned rectangle is
        /// Rectangle.Empty.
        /// </summary>
        private Rectangle[] GetOptimizedLocations(Rectangle targetRectangle, int requiredPlaces, int chipDistance, int frame)
        {
            Rectangle[] locations = new Rectangle[requiredPlaces];

            if (requiredPlaces > 0)
            {
                List<Grid> rowsColumns = new List<Grid>();

                switch (requiredPlaces)
                {
                    case 1:
                        rowsColumns.Add(new Grid(1, 1));
                        break;

                    case 2:
                        rowsColumns.Add(new Grid(1, 2));
                        rowsColumns.Add(new Grid(2, 1));
                        break;

                    case 3:
                        rowsColumns.Add(new Grid(1, 3));
                        // A 2x2 grid for three places has one spare cell; the locationIndex check
                        // below leaves it unused.
                        rowsColumns.Add(new Grid(2, 2));
                        rowsColumns.Add(new Grid(3, 1));
                        break;

                    case 4:
                        rowsColumns.Add(new Grid(1, 4));
                        rowsColumns.Add(new Grid(2, 2));
                        rowsColumns.Add(new Grid(4, 1));
                        break;

                    case 6:
                        rowsColumns.Add(new Grid(1, 6));
                        rowsColumns.Add(new Grid(2, 3));
                        rowsColumns.Add(new Grid(3, 2));
                        rowsColumns.Add(new Grid(6, 1));
                        break;

                    case 8:
                        rowsColumns.Add(new Grid(1, 8));
                        rowsColumns.Add(new Grid(2, 4));
                        rowsColumns.Add(new Grid(3, 3));
                        rowsColumns.Add(new Grid(4, 2));
                        rowsColumns.Add(new Grid(8, 1));
                        break;

                    case 9:
                        rowsColumns.Add(new Grid(1, 9));
                        rowsColumns.Add(new Grid(2, 5));
                        rowsColumns.Add(new Grid(3, 3));
                        rowsColumns.Add(new Grid(5, 2));
                        rowsColumns.Add(new Grid(9, 1));
                        break;
                }

                Grid grid = null;
                int maxArea = 0;
                int targetSquareSize = 0;
                foreach (Grid rowColumn in rowsColumns)
                {
                    // Square side is the cell size after subtracting the gaps and the frame on
                    // both sides. Example: 800x600 with 4 places, gap 10 and frame 10. The 1x4
                    // grid gives 137, the 2x2 grid gives min(385, 285) = 285, and the 4x1 grid
                    // gives 187, so 2x2 wins with 285-pixel squares.
                    int squareWidth = (targetRectangle.Width - chipDistance * (rowColumn.Columns - 1) - 2 * frame) / rowColumn.Columns;
                    int squareHeight = (targetRectangle.Height - chipDistance * (rowColumn.Rows - 1) - 2 * frame) / rowColumn.Rows;
                    int squareSize = Math.Min(squareWidth, squareHeight);
                    int totalArea = (int)(requiredPlaces * squareSize * squareSize);
                    // A candidate replaces the current one only when its area is strictly larger,
                    // so ties keep the earlier grid in the list.
                    if (totalArea > maxArea)
                    {
                        maxArea = totalArea;
                        targetSquareSize = squareSize;
                        grid = rowColumn;
                    }
                }

                if (grid != null)
                {
                    for (int row = 0; row < grid.Rows; row++)
                    {
                        for (int column = 0; column < grid.Columns; column++)
                        {
                            int locationIndex = column + row * grid.Columns;
                            if (locationIndex < requiredPlaces)
                            {
                                int x = targetRectangle.Location.X + frame + column * (targetSquareSize + chipDistance);
                                int y = targetRectangle.Location.Y + frame + row * (targetSquareSize + chipDistance);
                                locations[locationIndex] = new Rectangle(x, y, targetSquareSize, targetSquareSize);
                            }
                        }
                    }
                }
            }

            return locations;
        }

        /// <summary>
        /// Lays six panels in a ring inside a chip slot divided into thirds: the middle column
        /// holds the top and bottom wells, and the side columns hold two wells each, shifted down
        /// by half a well. Starting from the slot's corner, wells go clockwise from top-middle. For
        /// a 306x303 slot, each well is 100x100, at offsets (103,0), (206,50), (206,153),
        /// (103,203), (0,153) and (0,50). Each position is derived from the previous one, so the
        /// order of the branches matters.
        /// </summary>
        private void Set6WellLayout(Point location, Size size, int[] meaIDs)
        {
            if (meaIDs.Length == 6)
            {
                int posX = location.X;
                int posY = location.Y;
                int width = (size.Width - 6) / 3;
                int height = (int)((size.Height - 3) / 3.0);

                for (int sixthPos = 0; sixthPos < meaIDs.Length; sixthPos++)
                {
                    if (sixthPos == 0)
                    {
                        posX += width + 3;
                    }
                    else if (sixthPos == 1)
                    {
                        posX += width + 3;
                        posY += (int)(height * sixWellCircleOffset);
                    }
                    else if (sixthPos == 2)
                    {
                        posY += height + 3;
                    }
                    else if (sixthPos == 3)
                    {
                        posX -= width + 3;
                        posY += (int)(height * sixWellCircleOffset);
                    }
                    else if (sixthPos == 4)
                    {
                        posX -= width + 3;
                        posY -= (int)(height * sixWellCircleOffset);
                    }
                    else if (sixthPos == 5)
                    {
                        posY -= height + 3;
                    }

                    this.meaSummaryPanels[meaIDs[sixthPos]].Size = new Size(width, height);
                    this.meaSummaryPanels[meaIDs[sixthPos]].Location = new Point(posX, posY);
                }
            }
        }

        /// <summary>
        /// Clears zoom on every panel, then zooms the one with this ID, so at most one panel is
        /// zoomed; an unknown ID leaves none zoomed.
        /// </summary>
        public void SetFocused(int id)
        {
            foreach (PanelMeaSummary panelMeaSummary in this.meaSummaryPanels.Values)
            {
                panelMeaSummary.SetMEAZoomed(false);
            }
            if (this.meaSummaryPanels.ContainsKey(id))
            {
                this.meaSummaryPanels[id].SetMEAZoomed(true);
            }
        }

        #region dispose

        /// <summary>
        /// Stops the resize timer and removes every subscription this page made on the Control, its
        /// settings, each array and the template, so those sources no longer call into the page.
        /// Called by the component disposal, which the parent form runs.
        /// </summary>
        private void DisposeSubscriptions()
        {
            this.timerResize.Stop();

            foreach (ControlMEA controlMEA in this.controlMEAs.Values)
            {
                controlMEA.Analyzer.EvtNaPeak2D -= this.OnAnalyzer_EvtNaPeak2D;
                controlMEA.Settings.MEA.EvtPropertyChanged -= this.OnMEA_EvtPropertyChanged;
            }
            this.control.EvtAddMEA -= this.OnControlEvtAddMEA;
            this.control.EvtRemoveMEA -= this.OnControlEvtRemoveMEA;
            this.control.EvtStateSwitch -= this.OnControlEvtStateSwitch;
            this.control.Settings.EvtReset -= this.OnSettingsEvtReset;
            this.mapCreatorProperty.EvtReset -= this.OnMapCreatorPropertyEvtReset;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeSubscriptions();
            }
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        // event args class for SelectionChanged
        public class EvtSelectionChangedEventArgs : EventArgs
        {
            public int MEAID { get; }
            public bool Selected { get; }

            public EvtSelectionChangedEventArgs(int meaID, bool selected)
            {
                this.MEAID = meaID;
                this.Selected = selected;
            }
        }

        // event args class for MeaClicked
        public class EvtMeaClickedEventArgs : EventArgs
        {
            public int MEAID { get; }

            public EvtMeaClickedEventArgs(int meaID)
            {
                this.MEAID = meaID;
            }
        }

        /// <summary>
        /// Stored in timerResize.Tag to track whether a debounce delay is pending.
        /// </summary>
        private enum enTimerState
        {
            Running = 0,
            Stopped = 1
        }

        private IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}

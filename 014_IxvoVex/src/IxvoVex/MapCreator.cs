/*
 * Turns per-channel samples taken at one timestamp into a rendered map bitmap and a colour legend,
 * and hands both to subscribers through events. Create wraps the caller's channel ids, measured
 * values and interpolated values in a MapSnapshot. In synchronous mode it renders at once on the
 * caller's thread; otherwise it queues the snapshot for a background thread that drains the queue.
 * CreateMap records the measured min and max, copies the settings from Property into the renderer,
 * fixes the scale bounds, applies the samples and then raises EvtNewMap followed by EvtNewLegend.
 * The queue doubles as the lock that guards rendering and the shared scale fields.
 */
using Branelor.MathTools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace IxvoVex
{
    public class MapCreator
    {
        /// <summary>
        /// One electrode's id, label and grid cell; SetChannelLayout passes each one to the
        /// renderer's AddPoint.
        /// </summary>
        public class Channel
        {
            public int ID { get; set; }
            public string Name { get; set; }   
            public int GridColumn {get; set;}
            public int GridRow { get; set; }
        }

        /// <summary>
        /// Carries the rendered bitmap together with the scale bounds and palette that were used to
        /// draw it.
        /// </summary>
        public class NewMapEventArgs : EventArgs
        {
            public NewMapEventArgs(int id, 
                long timeStamp, 
                long mapMin, 
                long mapMax, 
                Bitmap bm, 
                List<Color> colors)
            {
                ID = id;
                TimeStamp = timeStamp;
                MapMin = mapMin;
                MapMax = mapMax;
                Colors = colors;
                Map = bm;
            }

            public int ID { get; private set; }
            public long TimeStamp { get; private set; }
            public long MapMin { get; private set; }
            public long MapMax { get; private set; }
            public List<Color> Colors { get; private set; }
            public Bitmap Map { get; private set; }
        }

        public class NewLegendEventArgs : EventArgs
        {
            public NewLegendEventArgs(int id, Bitmap legend)
            {
                ID = id;
                Legend = legend;
            }

            public int ID { get; private set; }
            public Bitmap Legend { get; private set; }
        }

        /// <summary>
        /// Holds one timestamp's samples keyed by channel id; the ids at the lowest and highest
        /// measured offsets are computed once, in the constructor.
        /// </summary>
        private class MapSnapshot
        {
            public MapSnapshot(long timeStamp, Dictionary<int, Sample> data)
            {
                TimeStamp2 = timeStamp;
                ChannelData = data;
                MinChannelIds = new List<int>();
                MaxChannelIds = new List<int>();
                FindExtremeChannels();
            }

            public long TimeStamp2 { get; set; }
            public Dictionary<int, Sample> ChannelData { get; set; }
            public List<int> MinChannelIds { get; set; }
            public List<int> MaxChannelIds { get; set; }

            /// <summary>
            /// Returns long.MaxValue when no sample is Measured, because Min on an empty sequence
            /// would throw. MeasuredMax mirrors this with long.MinValue, and these sentinels reach
            /// Property through CreateMap when global auto scaling is on.
            /// </summary>
            public long MeasuredMin
            {
                get
                {
                    if (ChannelData.Values.All(r => r.Source != BlockType.Measured))
                        return long.MaxValue;
                    return ChannelData.Values.Where(r => r.Source == BlockType.Measured).Min(r => r.Offset);
                }
            }

            public long MeasuredMax
            {
                get
                {
                    if (ChannelData.Values.All(r => r.Source != BlockType.Measured))
                        return long.MinValue;
                    return ChannelData.Values.Where(r => r.Source == BlockType.Measured).Max(r => r.Offset);
                }
            }

            /// <summary>
            /// A first pass finds the min and max of the measured offsets and ignores interpolated
            /// samples. A second pass collects every channel equal to either one, so ties yield
            /// several ids: offsets {3, 7, 3} give two min ids and one max id.
            /// </summary>
            private void FindExtremeChannels()
            {
                MinChannelIds.Clear();
                MaxChannelIds.Clear();
                long min = long.MaxValue;
                long max = long.MinValue;

                foreach (Sample sample in ChannelData.Values)
                {
                    if (sample.Source != BlockType.Measured)
                        continue;
                    if (sample.Offset < min)
                        min = sample.Offset;
                    if (sample.Offset > max)
                        max = sample.Offset;
                }

                // Equal extremes, such as a single measured sample or offsets {5, 5}, leave both
                // lists empty. With no measured samples the sentinels differ, but the second pass
                // then adds nothing.
                if (min == max)
                    return;

                foreach (KeyValuePair<int, Sample> el in ChannelData)
                {
                    if (el.Value.Source == BlockType.Measured)
                    {
                        if (el.Value.Offset == min)
                            MinChannelIds.Add(el.Key);
                        if (el.Value.Offset == max)
                            MaxChannelIds.Add(el.Key);
                    }
                }
            }
        }

        public int ID
        {
            get { return id; }
            private set { id = value; }
        }

        public MapCreatorProperty Property
        {
            get { return property; }
            set { property = value; }
        }

        /// <summary>
        /// Clearing On sets finish so the worker loop exits; setting it true again does not restart
        /// the worker, because Create does that when a snapshot arrives.
        /// </summary>
        public bool On
        {
            get { return on; }
            set
            {
                on = value;
                if (!on)
                    finish = true;
            }
        }

        /// <summary>
        /// True stops the worker through finish. False clears finish and replaces the thread
        /// object; Create starts a fresh thread whenever the current one is not running.
        /// </summary>
        public bool Synchron
        {
            get { return synchron; }
            set
            {
                synchron = value;
                if (synchron)
                {
                    finish = true;
                }
                else
                {
                    finish = false;
                    creating = new Thread(MainWhileLoop);
                }
            }
        }

        public event EventHandler<NewMapEventArgs> EvtNewMap;
        public event EventHandler<NewLegendEventArgs> EvtNewLegend;

        private MapRenderer mapGenerator = new MapRenderer();
        /// <summary>
        /// Snapshots waiting for the worker thread. The same object is also the lock around every
        /// render and every update of the scale fields.
        /// </summary>
        private Queue<MapSnapshot> queue = new Queue<MapSnapshot>();
        /// <summary>
        /// After each CreateMap these hold the measured min and max offsets of the last snapshot,
        /// not timestamps.
        /// </summary>
        private long minTimeStamp = long.MaxValue;
        private long maxTimeStamp = long.MinValue;

        private Thread creating;
        private long timeStamp;
        /// <summary>
        /// Volatile because the worker loop reads it without taking the lock.
        /// </summary>
        private volatile bool finish = false;
        private int id;
        private MapCreatorProperty property;
        private volatile bool on;

        private volatile bool synchron = true;

        /// <summary>
        /// Scale bounds last given to the renderer; NotifyNewMap reports them in the event args.
        /// </summary>
        private long mmin = long.MaxValue;
        private long mmax = long.MinValue;

        /// <summary>
        /// On is set through its setter, which leaves finish false. The renderer grid is sized from
        /// the property before any layout is given.
        /// </summary>
        public MapCreator(MapCreatorProperty property)
        {
            ID = -1;
            On = true;
            Property = property;
            mapGenerator.Resize(property.ElectrodeGridColumns, property.ElectrodeGridRows);            
        }

        public MapCreator(MapCreatorProperty property, int id) : this(property)
        {            
            ID = id;        
        }

        /// <summary>
        /// Writes the grid size back into Property before resizing, so later property reads match
        /// the renderer.
        /// </summary>
        public void SetChannelLayout(int columns, int rows, List<Channel> layout, bool showLayout = true)
        {
            Property.ElectrodeGridColumns = columns;
            Property.ElectrodeGridRows = rows;
            mapGenerator.ShiftCells = Property.DrawOuterRegion;
            mapGenerator.Resize(columns, rows);

            foreach (Channel c in layout)
            {
                mapGenerator.AddPoint(c.ID, c.Name, c.GridColumn, c.GridRow);
            }

            if (showLayout)
            {
                ShowLayout();
            }
        }

        /// <summary>
        /// Renders with the bounds of the last snapshot (the initial sentinels if none has arrived)
        /// and timestamp 0. Property.Min and Max equal mmin and mmax after MapCreatorProperty runs.
        /// </summary>
        public void ShowLayout()
        {
            lock (queue)
            {
                long manTmp = maxTimeStamp;
                long minTmp = minTimeStamp;

                MapCreatorProperty(minTmp, manTmp);
                mapGenerator.RebuildFromPoints();
                NotifyNewMap(0, Property.Min, Property.Max);
                NotifyNewLegend();
            }
        }

        /// <summary>
        /// Properties are copied first so the label step is computed from the current cell size and
        /// flags; this call does not take the queue lock.
        /// </summary>
        public int GetOptimalScaleSize(int outputMapWidth, int outputMapHeight)
        {
            MapGeneratorProperty();
            return mapGenerator.ComputeLabelStep(outputMapWidth, outputMapHeight);
        }

        /// <summary>
        /// Re-renders the current data with the current properties; the loop runs at most once and
        /// acts as an "if On".
        /// </summary>
        public void Update()
        {           
            while (On)
            {
                lock (queue)
                {
                    MapCreatorProperty(minTimeStamp, maxTimeStamp);
                    NotifyNewMap(timeStamp, mmin, mmax);
                    NotifyNewLegend();
                }
                break;
            }
        }       

        /// <summary>
        /// Does nothing while On is false. In synchronous mode the map is rendered without the
        /// queue lock; in asynchronous mode the snapshot is built on the caller's thread and only
        /// the enqueue is locked.
        /// </summary>
        public void Create(long timeStamp, List<int> chIDs, Dictionary<int, long> measuredData, Dictionary<int, long> interpolatedData)
        {
            while (On)
            {
                MapSnapshot item = ConvertCreatorData(timeStamp, chIDs, measuredData, interpolatedData);
                if (Synchron)
                {
                    CreateMap(item);
                    return;
                }
                else
                {
                    if (creating == null || !creating.IsAlive)
                    {
                        finish = false;
                        creating = new Thread(MainWhileLoop) { Name = "MapCreator thread" };
                        creating.Start();
                    }
                    lock (queue)
                    {
                        queue.Enqueue(item);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Every id in chIDs gets a new Sample. Measured values are applied first and interpolated
        /// values second, so a channel present in both ends up Interpolated. A key missing from
        /// chIDs makes the indexer throw KeyNotFoundException.
        /// </summary>
        private MapSnapshot ConvertCreatorData(long timeStamp, List<int> chIDs, Dictionary<int, long> measuredData, Dictionary<int, long> interpolatedData)
        {
            // create sample dictionary containing all chIDs
            Dictionary<int, Sample> data = chIDs.ToDictionary(r => r, r => new Sample());

            // set type and value of known data
            foreach (KeyValuePair<int, long> el in measuredData)
            {
                data[el.Key].Source = BlockType.Measured;
                data[el.Key].Offset = el.Value;
            }

            foreach (KeyValuePair<int, long> el in interpolatedData)
            {
                data[el.Key].Source = BlockType.Interpolated;
                data[el.Key].Offset = el.Value;
            }

            return new MapSnapshot(timeStamp, data);
        }

        /// <summary>
        /// Count is read outside the lock, which holds because only this thread dequeues. When the
        /// queue is empty it sleeps 50 ms, and it stops once On is false. On exit it clears the
        /// queue, so snapshots still pending when finish was set are dropped.
        /// </summary>
        private void MainWhileLoop()
        {
            while (!finish)
            {
                int count = queue.Count;
                if (count > 0)
                {
                    lock (queue)
                    {
                        CreateMap(queue.Dequeue());
                    }
                    continue;
                }
                if (!On)
                    finish = true;
                Thread.Sleep(50);
            }
            lock (queue)
            {
                queue.Clear();
            }
        }

        /// <summary>
        /// The order matters: the scale bounds must reach the renderer before the samples are
        /// applied and before the Notify calls render the bitmap. Events fire on whichever thread
        /// runs this, which is the worker thread in asynchronous mode.
        /// </summary>
        private void CreateMap(MapSnapshot data)
        {
            timeStamp = data.TimeStamp2;
            minTimeStamp = data.MeasuredMin;
            maxTimeStamp = data.MeasuredMax;
            MapCreatorProperty(minTimeStamp, maxTimeStamp);
            mapGenerator.ApplySamples(timeStamp, data.ChannelData, data.MinChannelIds, data.MaxChannelIds);
            NotifyNewMap(timeStamp, mmin, mmax);
            NotifyNewLegend();   
        }

        public void Finish()
        {
            finish = true;
        }

        private void MapGeneratorProperty()
        {
            mapGenerator.ShowGrid = Property.MaskMissingData;
            mapGenerator.GridColor = Property.BackColor;
            mapGenerator.ShowMarkers = Property.ShowElectrodes;
            mapGenerator.ShowValues = Property.ShowElectrodeValues;
            mapGenerator.ShowLabels = Property.ShowElectrodeLabels;
            mapGenerator.ShowArrows = Property.ShowMinMaxMarkers;
            mapGenerator.MarkerSize = Property.ElectrodeDiameter;
            mapGenerator.ColorMapType = Property.ColorMap;
            mapGenerator.ColorMap = Property.CustomMapColors;
            mapGenerator.InvertColors = Property.ColorMapInvert;
            mapGenerator.ContourMode = Property.Contour;
            mapGenerator.ContourInterval = Property.ContourInterval;
            mapGenerator.ArrowMode = Property.Arrow;
            mapGenerator.CellSize = Property.ScaleFactor;
            mapGenerator.Interpolation = Property.MapInterpolation;
            mapGenerator.ValueFormatter = Property.MapParameter;
            mapGenerator.TimeStampMode = Property.ShowTimeStamp;
            mapGenerator.PadBorder = Property.DrawBorder;
            mapGenerator.ShiftCells = Property.DrawOuterRegion;
        }

        /// <summary>
        /// Notify is switched off while Min and Max are written back into Property, then restored.
        /// With global auto scaling each bound comes from the snapshot; otherwise the configured
        /// value is kept. For example, MaxAuto with Global and a measured max of 120 sets
        /// Property.Max and mmax to 120. With no measured data the bounds become long.MaxValue and
        /// long.MinValue.
        /// </summary>
        private void MapCreatorProperty(long min, long max)
        {
            long minVal, maxVal;
            MapGeneratorProperty();
            Property.Notify = false;

            if (property.MaxAuto && property.MaxAutoScaleMode == enAutoScaleMode.Global)
            {
                maxVal = max;
                Property.Max = maxVal;
            }
            else maxVal = Property.Max;

            if (property.MinAuto && property.MinAutoScaleMode == enAutoScaleMode.Global)
            {
                minVal = min;
                Property.Min = minVal;
            }
            else minVal = Property.Min;

            mmin = minVal;
            mapGenerator.MinValue = mmin;
            mmax = maxVal;
            mapGenerator.MaxValue = mmax;
            Property.Notify = true;
        }

        /// <summary>
        /// The legend bitmap is built only when someone is subscribed. The handler is copied to a
        /// local before it is invoked, so an unsubscribe between the check and the call cannot
        /// leave it null.
        /// </summary>
        private void NotifyNewLegend()
        {
            if (EvtNewLegend != null)
            {
                Bitmap bm = ColorMapLegend.Create(Property);
                EventHandler<NewLegendEventArgs> handler = EvtNewLegend;
                if (handler != null)
                    handler(this, new NewLegendEventArgs(ID, bm));
            }
        }

        /// <summary>
        /// Renders only when a subscriber exists and passes the renderer's current palette along
        /// with the bitmap.
        /// </summary>
        private void NotifyNewMap(long timeStamp, long min, long max)
        {
            if (EvtNewMap != null)
            {
                Bitmap bm = mapGenerator.Render();
                EventHandler<NewMapEventArgs> handler = EvtNewMap;
                if (handler != null)
                    handler(this, new NewMapEventArgs(ID, timeStamp, min, max, bm, mapGenerator.ColorPalette));
            }
        }
    }
}

/*
 * Shows one trace in a plot panel derived from RawData and lets the user mark any number of x
 * intervals on it as translucent rectangle annotations, plus an overlaid checkbox that says
 * whether this trace is used. In SetROI mouse mode, a left press on the data view creates a
 * zero-width rectangle, dragging sets its center and width, and release either discards it (no
 * movement) or snaps it to the tick grid and raises EvtCutOutsChanged with every interval as a
 * sorted From/To list. Rectangles live both in cutoutsDic, keyed by the lowest free integer ID,
 * and in plot.Annotations. Each carries five handlers that every removal path detaches before
 * dropping it. Existing rectangles can be moved or resized (snapped and reported again), or
 * deleted with the Delete key or a right-click menu. Toggling the checkbox enables or greys out
 * the trace, axes and rectangles and raises EvtSelectedStateChanged.
 */
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Iocomp.Classes;
using Iocomp.Instrumentation.Plotting;

namespace CardioPlots.IOPlot
{
    public class RawDataMultiROI : RawData
    {
        //変数（定数）
        private Dictionary<int, PlotBarWithCutOut> cutoutsDic = new Dictionary<int, PlotBarWithCutOut>();           //切り出し区間マーカー
        /// <summary>
        /// Data-axis x values of the press point and the current drag point while a rectangle is
        /// being drawn; both return to -1 when the drag ends.
        /// </summary>
        private double cutOutX1 = -1, cutOutX2 = -1;        //切り出し始点座標、終点座標
        /// <summary>
        /// ID of the rectangle being drawn; -1 means no drag is in progress, and the move and
        /// release handlers do nothing for that value.
        /// </summary>
        private int rangeSelect_ID = -1;                    //切り出し区間ID
        /// <summary>
        /// ID of the rectangle that was last right-clicked, read later by the Delete menu item;
        /// reset to -1 after a successful delete.
        /// </summary>
        private int rangeDeleteID = -1;                     //切り出し削除ID
        /// <summary>
        /// Only the most recent context menu is kept; the previous one is disposed when a new
        /// rectangle is right-clicked.
        /// </summary>
        private ContextMenu cutOutMenu = null;              //区間の右クリックメニュー

        /// <summary>
        /// The field starts as SetROI, but the data view mouse handlers are only attached once the
        /// MouseMode setter runs in Initialize.
        /// </summary>
        private enMouseMode mouseMode = enMouseMode.SetROI; //マウスモード

        /// <summary>
        /// The checkbox's Checked state is the single source of IsSelected; nothing else stores the
        /// selection.
        /// </summary>
        private CheckBox checkBoxAnalyze = new CheckBox();

        //選択状態時・非選択状態時の表示色
        private Color axisColorSelected = Color.Black;
        private Color axisColorNotSelected = Color.Gray;
        private Color traceColorSelected = Color.Black;
        private Color traceColorNotSelected = Color.LightGray;
        private Color fillInsideSelected = Color.White;
        /// <summary>
        /// Alpha 20 makes the unselected background a faint translucent grey over the plot.
        /// </summary>
        private Color fillInsideNotSelected = Color.FromArgb(20, Color.LightGray);
        private Color cutOutPenSelected = Color.Red;
        private Color cutOutPenNotSelected = Color.Gray;
        /// <summary>
        /// Alpha 40 keeps rectangle fills translucent so the trace stays visible underneath.
        /// </summary>
        private Color cutOutFillSelected = Color.FromArgb(40, Color.Red);
        private Color cutOutFillNotSelected = Color.FromArgb(40, Color.Gray);

        //プロパティ
        public int ID { get; set; }

        /// <summary>マウスモード プロパティ</summary>
        public enMouseMode MouseMode
        {
            get
            {
                return mouseMode;
            }
            set
            {
                // Every assignment rewires the data view handlers, even when the value is
                // unchanged.
                mouseMode = value;
                MouseModeRemakeCutoutRange();
            }
        }

        public string CheckBoxAnalyzeText
        {
            get
            {
                return checkBoxAnalyze.Text;
            }
            set
            {
                checkBoxAnalyze.Text = value;
            }
        }

        public bool CheckBoxAnalyzeVisible
        {
            get
            {
                return checkBoxAnalyze.Visible;
            }
            set
            {
                checkBoxAnalyze.Visible = value;
            }
        }

        /// <summary>
        /// Setting this changes the checkbox, and WinForms raises CheckedChanged only when the
        /// value really changes, so recoloring and EvtSelectedStateChanged follow only a real
        /// toggle.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return checkBoxAnalyze.Checked;
            }
            set
            {
                checkBoxAnalyze.Checked = value;
            }
        }

        public new int DownSampleRate
        {
            get
            {
                return base.DownSampleRate;
            }
            set
            {
                base.DownSampleRate = value;
            }
        }

        public new enDownSamplingMode DownSamplingMode
        {
            get
            {
                return base.DownSamplingMode;
            }
            set
            {
                base.DownSamplingMode = value;
            }
        }

        //プロパティ
        public bool XAxisVisible
        {
            get
            {
                return plot.XAxes[xAxisID].Visible;
            }
            set
            {
                plot.XAxes[xAxisID].Visible = value;
            }
        }

        //プロパティ
        public bool XAxisEnabled
        {
            get
            {
                return plot.XAxes[xAxisID].Enabled;
            }
            set
            {
                plot.XAxes[xAxisID].Enabled = value;
            }
        }

        //プロパティ
        public bool YAxisVisible
        {
            get
            {
                return plot.YAxes[yAxisID].Visible;
            }
            set
            {
                plot.YAxes[yAxisID].Visible = value;
            }
        }

        //プロパティ
        public bool YAxisEnabled
        {
            get
            {
                return plot.YAxes[yAxisID].Enabled;
            }
            set
            {
                plot.YAxes[yAxisID].Enabled = value;
            }
        }
        public new double YMin
        {
            get
            {
                return base.YMin;
            }
            set
            {
                base.YMin = value;
            }
        }
        public new double YSpan
        {
            get
            {
                return base.YSpan;
            }
            set
            {
                // The base setter runs first, so YSpan below reads the new span; each rectangle
                // becomes twice as tall, e.g. YSpan 4 gives Height 8.
                base.YSpan = value;

                //切り出し区間の高さを YSpan * 2に設定
                foreach (PlotBarWithCutOut c in cutoutsDic.Values)
                {
                    c.Height = YSpan * 2;
                }
            }
        }

        //イベント
        public event CutOutsChangedEventHandler EvtCutOutsChanged;
        public event SelectedStateChangedEventHandler EvtSelectedStateChanged;


        //マウスモードの種類
        public enum enMouseMode
        {
            Select,
            SetROI,
            ZoomBox,
        }


        /// <summary>
        /// The base constructor runs before this body, so plot, axes and traces already exist when
        /// Initialize configures them.
        /// </summary>
        public RawDataMultiROI(PropertyPlotRawData propPlotRawData) : base(propPlotRawData)
        {
            //プロパティ
            property = propPlotRawData;

            //GUIの調整
            Initialize();
        }

        /// <summary>
        /// Order matters here: the checkbox is set Checked before its CheckedChanged handler is
        /// attached, so the initial state does not recolor the plot or raise
        /// EvtSelectedStateChanged.
        /// </summary>
        private void Initialize()
        {
            ID = -1;

            // Going through the property setter, not the field, attaches the SetROI mouse
            // handlers.
            MouseMode = enMouseMode.SetROI;

            DownSampling = true;
            DownSampleRate = 5000;
            DownSamplingMode = enDownSamplingMode.Extremum;

            // Both cursors are hidden, but the interval cursor's bounds are still loaded from the
            // stored timestamps in data-view units.
            BRANELORCursorX.Visible = false;
            BRANELORCursorXInterval.Visible = false;
            BRANELORCursorXInterval.UnitTypeX = Iocomp.Types.PlotUnitType.DataView;
            BRANELORCursorXInterval.UnitTypeWidth = Iocomp.Types.PlotUnitType.DataView;
            CursorXIntervalX1 = property.CursorXIntervalTimeStamp1;
            CursorXIntervalX2 = property.CursorXIntervalTimeStamp2;

            // The user cannot edit the data view or either axis directly; only the rectangle
            // annotations are editable.
            plot.DataViews[0].UserCanEdit = false;

            plot.XAxes[xAxisID].UserCanEdit = false;
            // Property changes on either axis reposition the checkbox, because its location is
            // computed from the axes' pixel bounds.
            plot.XAxes[xAxisID].PropertyChanged += RawDataMultiROI_XAxesPropertyChanged;
            plot.XAxes[xAxisID].ScaleRange.PropertyChanged += OnScaleRangePropertyChanged;

            plot.YAxes[yAxisID].Title.Visible = false;
            plot.YAxes[yAxisID].UserCanEdit = false;
            plot.YAxes[yAxisID].PropertyChanged += RawDataMultiROI_XAxesPropertyChanged;
            plot.YAxes[yAxisID].ScaleRange.PropertyChanged += OnScaleRangePropertyChanged;

            checkBoxAnalyze.AutoSize = true;
            checkBoxAnalyze.Checked = true;
            checkBoxAnalyze.Text = PlotRes.GetTranslation(TransID.plotMultiROIUseThisDataForAnalysis);
            checkBoxAnalyze.ForeColor = Color.Black;
            checkBoxAnalyze.BackColor = Color.Transparent;
            // Attached after the initial Checked state is set, so only later toggles reach
            // CheckBoxAnalyzeChange.
            this.checkBoxAnalyze.CheckedChanged += new System.EventHandler(this.CheckBoxAnalyzeChange);
            LocationCheckBoxAnalyze();
            // The checkbox is a child control of the plot and brought to the front so it draws
            // over the plot area.
            plot.Controls.Add(this.checkBoxAnalyze);
            checkBoxAnalyze.BringToFront();
        }



        /// <summary>[セットROIマウスモード & ズームモードOFF状態でのマウス左クリック時] 切り出し区間設定開始時処理</summary>
        private void DataView_MouseLeft(object sender, MouseEventArgs e)
        {
            MouseButtons mouseButtons;              //マウスボタン（クリックした方）

            // Only the left button starts a rectangle; other buttons still reach base.OnMouseDown
            // below.
            mouseButtons = e.Button;
            if (mouseButtons == MouseButtons.Left)
            {
                // The press point is converted to an x axis value, and both ends start there, so a
                // click with no drag leaves the two equal.
                cutOutX1 = plot.XAxes[xAxisID].GetMouseValue(e);
                cutOutX2 = cutOutX1;

                PlotBarWithCutOut c = new PlotBarWithCutOut();

                // The height is twice the current y range so the rectangle spans the whole visible
                // height; Y is 0 until a bounds change or mouse-up on the rectangle recenters it.
                c.Height = (plot.YAxes[yAxisID].Max - plot.YAxes[yAxisID].Min) * 2;
                c.X = cutOutX1;
                c.Width = 0;
                c.KeyDown += new KeyEventHandler(PlotBarWithCutOut_KeyDown);
                c.BoundsChanged += new Iocomp.Delegates.BoundsChangeEventHandler(DataView_BoundsChanged);
                c.MouseMoved += new PlotBarWithCutOut.MouseMoveEventHandler(DataView_BoundChangedByUser);
                c.MouseRightClicked += new MouseEventHandler(DataView_MouseRightClick);
                c.MouseUp += new MouseEventHandler(CutOut_MouseUp);

                c.Y = 0;

                // Picks the lowest unused ID, e.g. with keys {0, 1, 3} the loop stops at 2, so IDs
                // freed by deletes are reused.
                rangeSelect_ID = 0;
                while (cutoutsDic.ContainsKey(rangeSelect_ID))
                {
                    rangeSelect_ID++;
                }
                c.ID = rangeSelect_ID;

                // The same instance goes into the dictionary and into the plot's annotations;
                // every removal path takes it out of both.
                cutoutsDic.Add(rangeSelect_ID, c);
                plot.Annotations.Add(c);
            }
            base.OnMouseDown(e);
        }


        /// <summary>[セットROIマウスモード & ズームモードOFF状態でのマウス移動時] 切り出し区間設定処理</summary>
        private void DataView_MouseMove(object sender, MouseEventArgs e)
        {
            MouseButtons mouseButtons;          //マウスボタン（クリックした方）

            mouseButtons = e.Button;
            // Requires a drag started by DataView_MouseLeft; a left-button move without one leaves
            // every rectangle alone.
            if (mouseButtons == MouseButtons.Left && rangeSelect_ID >= 0)
            {
                cutOutX2 = plot.XAxes[xAxisID].GetMouseValue(e);
                //中心と幅を算出
                if (cutOutX2 > cutOutX1)
                {
                    // The rectangle is placed by center and width, so a drag from 2 to 5 gives X
                    // 3.5 and Width 3; the else branch gives the same result for a drag from 5 to
                    // 2.
                    cutoutsDic[rangeSelect_ID].X = cutOutX1 + (cutOutX2 - cutOutX1) / 2;
                    cutoutsDic[rangeSelect_ID].Width = cutOutX2 - cutOutX1;

                }
                else
                {
                    cutoutsDic[rangeSelect_ID].X = cutOutX2 + (cutOutX1 - cutOutX2) / 2;
                    cutoutsDic[rangeSelect_ID].Width = cutOutX1 - cutOutX2;
                }
            }
            base.OnMouseMove(e);
        }


        /// <summary>[セットROIマウスモード & ズームモードOFF状態でのマウス左クリック解除時] 切り出し区間設定終了処理</summary>
        private void DataView_MouseUp(object sender, MouseEventArgs e)
        {
            MouseButtons mouseButtons;              //マウスボタン（クリックした方）

            mouseButtons = e.Button;
            if (mouseButtons == MouseButtons.Left && rangeSelect_ID >= 0)
            {
                // Equal ends mean a click without a drag; the zero-width rectangle is unhooked and
                // removed, and no change event is raised.
                if (cutOutX1 == cutOutX2)
                {
                    cutoutsDic[rangeSelect_ID].KeyDown -= PlotBarWithCutOut_KeyDown;
                    cutoutsDic[rangeSelect_ID].BoundsChanged -= DataView_BoundsChanged;
                    cutoutsDic[rangeSelect_ID].MouseMoved -= DataView_BoundChangedByUser;
                    cutoutsDic[rangeSelect_ID].MouseRightClicked -= DataView_MouseRightClick;
                    cutoutsDic[rangeSelect_ID].MouseUp -= CutOut_MouseUp;
                    plot.Annotations.Remove(cutoutsDic[rangeSelect_ID]);
                    cutoutsDic.Remove(rangeSelect_ID);
                }
                else
                {
                    // Snaps the center to a multiple of tick in scaled units, e.g. with tick 0.001
                    // and factor 1, 1.2347 becomes 1235 ticks, i.e. 1.235.
                    double centerOfInterval = cutoutsDic[rangeSelect_ID].X;
                    double widthOfInterval = cutoutsDic[rangeSelect_ID].Width;
                    centerOfInterval = Math.Round(centerOfInterval / xAxisUnitFactor / tick, MidpointRounding.AwayFromZero);
                    centerOfInterval = centerOfInterval * tick;
                    centerOfInterval = centerOfInterval * xAxisUnitFactor;
                    cutoutsDic[rangeSelect_ID].X = centerOfInterval;

                    // The width snaps to a multiple of 2 * tick so each half-width is a whole
                    // number of ticks; 0.4563 becomes 228 double ticks, i.e. 0.456, so the edges
                    // 1.007 and 1.463 also fall on ticks.
                    widthOfInterval = Math.Round(widthOfInterval / xAxisUnitFactor / (2 * tick), MidpointRounding.AwayFromZero);
                    widthOfInterval = widthOfInterval * (2 * tick);
                    widthOfInterval = widthOfInterval * xAxisUnitFactor;
                    cutoutsDic[rangeSelect_ID].Width = widthOfInterval;

                    //コールバック
                    if (EvtCutOutsChanged != null)
                    {
                        // The event reports every rectangle, not just the one drawn; each From/To
                        // pair is rebuilt from center and width.
                        List<CutOut> cList = new List<CutOut>();
                        foreach (PlotBarWithCutOut c in cutoutsDic.Values)
                        {
                            cList.Add(new CutOut(c.X - c.Width / 2, c.X + c.Width / 2));
                        }

                        // Sorting uses CutOut's own default ordering, since dictionary order
                        // follows IDs rather than positions.
                        cList.Sort();
                        EvtCutOutsChanged(this, new CutOutsChangedEventArgs(ID, cList.ToArray()));
                    }
                }
                // Resetting the drag state makes later moves and releases ignore this rectangle
                // until the next press.
                cutOutX1 = -1;
                cutOutX2 = -1;
                rangeSelect_ID = -1;
            }

            base.OnMouseUp(e);
        }


        /// <summary>[プロパティ変更時] 処理（軸のプロパティ） </summary>
        private void RawDataMultiROI_XAxesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both axes' PropertyChanged events land here, and the checkbox is repositioned to
            // follow the data view's pixel bounds.
            LocationCheckBoxAnalyze();
        }


        /// <summary>[プロパティ変更時] 処理（軸のスケール範囲） </summary>
        private void OnScaleRangePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        /// <summary> 解析に使用するかどうかのチェックボックスの入力による処理（変更後に反応）</summary>
        private void CheckBoxAnalyzeChange(object sender, System.EventArgs e)
        {
            // The checkbox's state drives the data view, both axes and every rectangle, so an
            // unchecked panel ignores user interaction with them.
            PlotDataView plotData = plot.DataViews[0];
            //常時実行処理
            plotData.Enabled = ((CheckBox)sender).Checked;
            XAxisEnabled = ((CheckBox)sender).Checked;
            YAxisEnabled = ((CheckBox)sender).Checked;
            foreach (var c in cutoutsDic.Values)
            {
                c.Enabled = ((CheckBox)sender).Checked;
            }
            //チェックボックスON/OFF時の色変更
            PlotColorRemake();

            //コールバック
            if (EvtSelectedStateChanged != null)
            {
                EvtSelectedStateChanged(this, new SelectedStateChangedEventArgs(ID, ((CheckBox)sender).Checked));
            }
        }

        /// <summary>チェックボックスの表示位置を更新する</summary>
        private void LocationCheckBoxAnalyze()
        {
            // The plot is invalidated and updated synchronously before its axes' pixel bounds are
            // read.
            plot.Invalidate(true);
            plot.Update();
            // The checkbox sits 3 pixels in from the data view's minimum pixel edge on each axis.
            int tx = plot.XAxes[xAxisID].DataViewPixelsMin + 3;
            int ty = plot.YAxes[yAxisID].DataViewPixelsMin + 3;
            checkBoxAnalyze.Location = new Point(tx, ty);
        }

        /// <summary>マウスモードに応じた切り出し区間を作り直す</summary>
        private void MouseModeRemakeCutoutRange()
        {
            // Removing first keeps each handler attached at most once however often the mode is
            // set; removing a delegate that is not attached changes nothing.
            plot.DataViews[0].MouseLeft -= new MouseEventHandler(DataView_MouseLeft);
            plot.DataViews[0].MouseMove -= new MouseEventHandler(DataView_MouseMove);
            plot.DataViews[0].MouseUp -= new MouseEventHandler(DataView_MouseUp);

            switch (mouseMode)
            {
                // SetROI draws rectangles; if the plot's own zoom box mode is active, the toolbar
                // zoom box button is clicked to toggle it off.
                case enMouseMode.SetROI:
                    plot.DataViews[0].MouseLeft += new MouseEventHandler(DataView_MouseLeft);
                    plot.DataViews[0].MouseMove += new MouseEventHandler(DataView_MouseMove);
                    plot.DataViews[0].MouseUp += new MouseEventHandler(DataView_MouseUp);

                    if (plot.DataViews[0].MouseMode == Iocomp.Types.PlotDataViewMouseMode.ZoomBox)
                    {
                        //ズームボックスだったらセットROIに戻す
                        plot.ToolBarAdapter.DoButtonClickZoomBox();
                    }
                    break;
                // ZoomBox attaches no drawing handlers and clicks the zoom box button only if zoom
                // box is not already active, so it is not toggled back off.
                case enMouseMode.ZoomBox:
                    if (plot.DataViews[0].MouseMode != Iocomp.Types.PlotDataViewMouseMode.ZoomBox)
                    {
                        //セットROIだったらズームボックスに
                        plot.ToolBarAdapter.DoButtonClickZoomBox();
                    }
                    break;

                // Select keeps the handlers removed above, so dragging on the data view creates no
                // rectangles.
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds each interval in array order without raising EvtCutOutsChanged; an empty array adds
        /// nothing.
        /// </summary>
        public void AddCutOutMarkers(CutOut[] cutOuts)
        {
            foreach (CutOut c in cutOuts)
            {
                AddCutOutMarker(c);
            }
        }

        /// <summary>
        /// Unlike drawn rectangles, intervals added here are not snapped to ticks, e.g. From 1.0,
        /// To 3.0 gives X 2.0 and Width 2.0.
        /// </summary>
        public void AddCutOutMarker(CutOut cutOut)
        {
            PlotBarWithCutOut c;
            //切り出し区間追加
            c = new PlotBarWithCutOut();

            c.Height = (plot.YAxes[yAxisID].Max - plot.YAxes[yAxisID].Min) * 2;
            c.X = (cutOut.From + cutOut.To) / 2;
            c.Width = cutOut.To - cutOut.From;
            c.KeyDown += new KeyEventHandler(PlotBarWithCutOut_KeyDown);
            c.BoundsChanged += new Iocomp.Delegates.BoundsChangeEventHandler(DataView_BoundsChanged);
            c.MouseMoved += new PlotBarWithCutOut.MouseMoveEventHandler(DataView_BoundChangedByUser);
            c.MouseRightClicked += new MouseEventHandler(DataView_MouseRightClick);
            c.MouseUp += new MouseEventHandler(CutOut_MouseUp);

            // Colors follow the current selection state so a marker added to an unchecked panel
            // matches the others.
            if (IsSelected)
            {
                c.Fill.Pen.Color = cutOutPenSelected;
                c.Fill.Brush.SolidColor = cutOutFillSelected;
            }
            else
            {
                c.Fill.Pen.Color = cutOutPenNotSelected;
                c.Fill.Brush.SolidColor = cutOutFillNotSelected;
            }

            c.Y = 0;
            //IDの設定
            int tmpID = 0;
            while (cutoutsDic.ContainsKey(tmpID))
            {
                tmpID++;
            }
            c.ID = tmpID;

            cutoutsDic.Add(tmpID, c);
            plot.Annotations.Add(c);
        }

        public void AddCutOutMarker(double from, double to)
        {
            AddCutOutMarker(new CutOut(from, to));
        }

        /// <summary>
        /// Unhooks and removes every rectangle without raising EvtCutOutsChanged; callers are not
        /// told the list became empty.
        /// </summary>
        public void ClearCutOutMarkers()
        {
            foreach (PlotBarWithCutOut c in cutoutsDic.Values)
            {
                c.KeyDown -= new KeyEventHandler(PlotBarWithCutOut_KeyDown);
                c.BoundsChanged -= new Iocomp.Delegates.BoundsChangeEventHandler(DataView_BoundsChanged);
                c.MouseMoved -= new PlotBarWithCutOut.MouseMoveEventHandler(DataView_BoundChangedByUser);
                c.MouseRightClicked -= new MouseEventHandler(DataView_MouseRightClick);
                c.MouseUp -= new MouseEventHandler(CutOut_MouseUp);
                plot.Annotations.Remove(c);
            }
            cutoutsDic.Clear();
        }

        /// <summary>
        /// Hides the base RemoveAll so the markers are cleared before the base removal runs.
        /// </summary>
        public new void RemoveAll()
        {
            ClearCutOutMarkers();
            base.RemoveAll();
        }

        /// <summary>[切り出し区間のキーボード押下] [切り出し区間がクリックされた場合(変形や移動をされた場合)の処理]</summary>
        private void PlotBarWithCutOut_KeyDown(object sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;

            // Only Delete is handled; other keys reach the rectangle unchanged.
            switch (key)
            {
                case Keys.Delete:
                    // The sender's ID is its dictionary key, so the handlers are detached from the
                    // same instance before it leaves the plot and the dictionary.
                    cutoutsDic[((PlotBarWithCutOut)sender).ID].KeyDown -= PlotBarWithCutOut_KeyDown;
                    cutoutsDic[((PlotBarWithCutOut)sender).ID].BoundsChanged -= DataView_BoundsChanged;
                    cutoutsDic[((PlotBarWithCutOut)sender).ID].MouseMoved -= DataView_BoundChangedByUser;
                    cutoutsDic[((PlotBarWithCutOut)sender).ID].MouseRightClicked -= DataView_MouseRightClick;
                    cutoutsDic[((PlotBarWithCutOut)sender).ID].MouseUp -= CutOut_MouseUp;
                    plot.Annotations.Remove(((PlotBarWithCutOut)sender));
                    cutoutsDic.Remove(((PlotBarWithCutOut)sender).ID);

                    //コールバック
                    if (EvtCutOutsChanged != null)
                    {
                        List<CutOut> cList = new List<CutOut>();
                        foreach (PlotBarWithCutOut c in cutoutsDic.Values)
                        {
                            cList.Add(new CutOut(c.X - c.Width / 2, c.X + c.Width / 2));
                        }

                        cList.Sort();
                        EvtCutOutsChanged(this, new CutOutsChangedEventArgs(ID, cList.ToArray()));
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>[切り出し区間の境界(切り出し区間の時間 or Y軸)が変更された場合の処理]</summary>
        private void DataView_BoundsChanged(object sender, Iocomp.Classes.BoundsEventArgs e)
        {
            ((PlotBarWithCutOut)sender).Y = (plot.YAxes[yAxisID].Max + plot.YAxes[yAxisID].Min) / 2;
            ((PlotBarWithCutOut)sender).Height = (plot.YAxes[yAxisID].Max - plot.YAxes[yAxisID].Min) * 2;
        }

        /// <summary> [区間の境界(切り出し区間の時間 or Y軸)がマウスで変更された場合の処理]・・・(PlotBarWithCutOut)</summary>
        private void DataView_BoundChangedByUser(object sender, PlotBarWithCutOut.MouseMoveEventArgs e)
        {
            // Raised by the rectangle only when a left release finds its X or Width changed; it
            // snaps both with the same rule as a newly drawn rectangle.
            double centerOfInterval = ((PlotBarWithCutOut)sender).X;
            double widthOfInterval = ((PlotBarWithCutOut)sender).Width;
            centerOfInterval = Math.Round(centerOfInterval / xAxisUnitFactor / tick, MidpointRounding.AwayFromZero);
            centerOfInterval = centerOfInterval * tick;
            centerOfInterval = centerOfInterval * xAxisUnitFactor;
            ((PlotBarWithCutOut)sender).X = centerOfInterval;

            widthOfInterval = Math.Round(widthOfInterval / xAxisUnitFactor / (2 * tick), MidpointRounding.AwayFromZero);
            widthOfInterval = widthOfInterval * (2 * tick);
            widthOfInterval = widthOfInterval * xAxisUnitFactor;
            ((PlotBarWithCutOut)sender).Width = widthOfInterval;


            //コールバック
            if (EvtCutOutsChanged != null)
            {
                // Again the whole set is reported, not only the moved rectangle, so subscribers
                // replace their list rather than patch it.
                List<CutOut> cList = new List<CutOut>();
                foreach (PlotBarWithCutOut c in cutoutsDic.Values)
                {
                    cList.Add(new CutOut(c.X - c.Width / 2, c.X + c.Width / 2));
                }

                cList.Sort();
                EvtCutOutsChanged(this, new CutOutsChangedEventArgs(ID, cList.ToArray()));
            }
        }

        /// <summary>区間を右クリック時のメニュー作成</summary>
        private void DataView_MouseRightClick(object sender, MouseEventArgs e)
        {
            // The ID is stored for the menu item's Click handler, which runs later and has no
            // reference to this rectangle.
            rangeDeleteID = ((PlotBarWithCutOut)sender).ID;

            // A new menu and item are built on every right-click; the old menu is disposed so its
            // Disposed handler unhooks its items.
            MenuItem c_Delete = new MenuItem();
            c_Delete.Text = PlotRes.GetTranslation(TransID.plotMultiROIDelete);         //削除メニュー
            c_Delete.Click += new EventHandler(TrendRepresentationMenuItem_Click);

            ContextMenu c = new ContextMenu(new MenuItem[] { c_Delete });
            if (cutOutMenu != null)
            {
                cutOutMenu.Dispose();
            }
            cutOutMenu = c;

            c.Disposed += new EventHandler(TrendRepresentationMenuItem_Disposed);           // The MenuItems could possibly be shared with another menu, so remove the event handler when disposed.
            // The rectangle's forwarded event carries its coordinates, which are used as the menu
            // position relative to this control.
            c.Show(this, new Point(e.X, e.Y));
        }

        /// <summary>区間のマウスアップ時に中心と高さを再設定する</summary>
        private void CutOut_MouseUp(object sender, MouseEventArgs e)
        {
            ((PlotBarWithCutOut)sender).Y = (plot.YAxes[yAxisID].Max + plot.YAxes[yAxisID].Min) / 2;
            ((PlotBarWithCutOut)sender).Height = (plot.YAxes[yAxisID].Max - plot.YAxes[yAxisID].Min) * 2;
        }

        /// <summary>区間削除メニュー選択時の処理</summary>
        private void TrendRepresentationMenuItem_Click(object sender, EventArgs e)
        {
            // The stored ID may no longer exist, e.g. if the rectangle was deleted by the Delete
            // key while the menu was open; then nothing happens.
            bool isDeleteCorrectly = cutoutsDic.ContainsKey(rangeDeleteID);

            if (isDeleteCorrectly)
            {
                cutoutsDic[rangeDeleteID].KeyDown -= PlotBarWithCutOut_KeyDown;
                cutoutsDic[rangeDeleteID].BoundsChanged -= DataView_BoundsChanged;
                cutoutsDic[rangeDeleteID].MouseMoved -= DataView_BoundChangedByUser;
                cutoutsDic[rangeDeleteID].MouseRightClicked -= DataView_MouseRightClick;
                cutoutsDic[rangeDeleteID].MouseUp -= CutOut_MouseUp;
                plot.Annotations.Remove(cutoutsDic[rangeDeleteID]);
                cutoutsDic.Remove(rangeDeleteID);
                rangeDeleteID = -1;

                //コールバック
                if (EvtCutOutsChanged != null)
                {
                    List<CutOut> cList = new List<CutOut>();
                    foreach (PlotBarWithCutOut c in cutoutsDic.Values)
                    {
                        cList.Add(new CutOut(c.X - c.Width / 2, c.X + c.Width / 2));
                    }

                    cList.Sort();
                    EvtCutOutsChanged(this, new CutOutsChangedEventArgs(ID, cList.ToArray()));
                }
            }
        }

        /// <summary>区間の右クリックメニュー破棄時の処理</summary>
        private void TrendRepresentationMenuItem_Disposed(object sender, EventArgs e)
        {
            ((ContextMenu)sender).Disposed -= new System.EventHandler(this.TrendRepresentationMenuItem_Disposed);
            // Every item's Click handler is detached when the menu is disposed, which happens when
            // the next right-click replaces it.
            foreach (MenuItem item in ((ContextMenu)sender).MenuItems)
            {
                item.Click -= new System.EventHandler(this.TrendRepresentationMenuItem_Click);
            }
        }

        /// <summary>色の変更時の処理</summary>
        private void PlotColorRemake()
        {
            // BeginUpdate and EndUpdate group the color changes, and Refresh then redraws the plot
            // once.
            plot.BeginUpdate();
            if (IsSelected)
            {
                //選択状態の作業
                plot.XAxes[xAxisID].Color = axisColorSelected;
                plot.YAxes[yAxisID].Color = axisColorSelected;
                // Only the first trace is recolored, and the fill only then; with no traces, just
                // the axes and rectangles change.
                if (TraceChIDs.Count > 0)
                {
                    traces[TraceChIDs[0]].Color = traceColorSelected;
                    (plot.DataViews[0].FillInside as PlotFill).Brush.SolidColor = fillInsideSelected;
                }

                foreach (PlotBarWithCutOut c in cutoutsDic.Values)
                {
                    c.Fill.Pen.Color = cutOutPenSelected;
                    c.Fill.Brush.SolidColor = cutOutFillSelected;
                }
            }
            else
            {
                //非選択状態の作業
                plot.XAxes[xAxisID].Color = axisColorNotSelected;
                plot.YAxes[yAxisID].Color = axisColorNotSelected;
                if (TraceChIDs.Count > 0)
                {
                    traces[TraceChIDs[0]].Color = traceColorNotSelected;
                    (plot.DataViews[0].FillInside as PlotFill).Brush.SolidColor = fillInsideNotSelected;
                }

                foreach (PlotBarWithCutOut c in cutoutsDic.Values)
                {
                    c.Fill.Pen.Color = cutOutPenNotSelected;
                    c.Fill.Brush.SolidColor = cutOutFillNotSelected;
                }
            }

            plot.EndUpdate();
            plot.Refresh();
        }

        /// <summary>
        /// A rectangle annotation in data-view units that the user can move and resize. It records
        /// X and Width on each left press so that a release reports a change only when the geometry
        /// actually moved.
        /// </summary>
        internal class PlotBarWithCutOut : Iocomp.Classes.PlotAnnotationRectangle
        {
            public int ID { get; set; }

            /// <summary>
            /// -1 until the first left press; compared with the current geometry on release.
            /// </summary>
            private double mousePressedX = -1d;
            private double mousePressedWidth = -1d;

            public PlotBarWithCutOut() : base()
            {
                // ID stays -1 until the owning panel assigns a free key after construction.
                ID = -1;

                Initialize();

                //初期方受け取り
                this.MouseLeft += BarWithCutOut_MouseLeft;              //左クリック
                this.MouseUp += BarWithCutOut_MouseUp;                  //左クリック開放
                this.MouseRight += BarWithCutOut_MouseRightClick;       //右クリック
            }

            /// <summary>[切り出し区間クリック時の処理] 押下時の位置と幅を記録する</summary>
            private void BarWithCutOut_MouseLeft(object sender, MouseEventArgs e)
            {
                // Baseline for the change check in BarWithCutOut_MouseUp.
                mousePressedX = this.X;
                mousePressedWidth = this.Width;
            }

            /// <summary>[形が変更された際の処理]・・・(切り出し区間を操作したときにだけ実行される処理) </summary>
            private void BarWithCutOut_MouseUp(object sender, MouseEventArgs e)
            {
                MouseButtons mouseButtons;
                mouseButtons = e.Button;
                if (mouseButtons == MouseButtons.Left)
                {
                    // E.g. pressed at X 2.0, Width 1.0 and released at X 2.5 with the same width,
                    // the event reports From 2.0 and To 3.0; a click with no drag raises nothing.
                    if (mousePressedX != this.X || mousePressedWidth != this.Width)
                    {
                        //変更されてる時 →　コールバック呼び出し
                        MouseMoved?.Invoke(this, new MouseMoveEventArgs(ID, this.X - this.Width / 2, this.X + this.Width / 2));
                    }
                    // The baseline is refreshed so a later release without a new press compares
                    // against the current geometry.
                    mousePressedX = this.X;
                    mousePressedWidth = this.Width;
                }
            }

            /// <summary>[切り出し区間の右クリック時処理]</summary>
            private void BarWithCutOut_MouseRightClick(object sender, MouseEventArgs e)
            {
                //コールバック
                MouseRightClicked?.Invoke(this, new MouseEventArgs(MouseButtons.Right, 1, e.X, e.Y, 0));
            }

            /// <summary>
            /// The annotation itself is not editable, but it can be moved, resized and focused;
            /// focus lets it receive the Delete key.
            /// </summary>
            private void Initialize()
            {
                Visible = true;
                Enabled = true;
                UserCanEdit = false;
                UserCanMove = true;                     //移動させるかどうか
                UserCanSize = true;
                CanFocus = true;
                Fill.Brush.SolidColor = Color.FromArgb(40, Color.Red);
                Fill.Brush.Style = Iocomp.Types.PlotBrushStyle.Solid;
                Fill.Pen.Color = Color.Red;
                Fill.Pen.Thickness = 1;
                // Every unit type is DataView, so X, Y, Width and Height are axis values, matching
                // the x axis values the panel computes.
                UnitTypeHeight = Iocomp.Types.PlotUnitType.DataView;
                UnitTypeWidth = Iocomp.Types.PlotUnitType.DataView;
                UnitTypeX = Iocomp.Types.PlotUnitType.DataView;
                UnitTypeY = Iocomp.Types.PlotUnitType.DataView;
                UnitTypeAll = Iocomp.Types.PlotUnitType.DataView;
                UnitTypeLocation = Iocomp.Types.PlotUnitType.DataView;
                UnitTypeSize = Iocomp.Types.PlotUnitType.DataView;
            }

            /// <summary>区間のマウスイベント時の引数</summary>
            public class MouseMoveEventArgs : EventArgs
            {
                /// <summary>ID</summary>
                public int ID { get; private set; }
                /// <summary>始点座標</summary>
                public double From { get; private set; }
                /// <summary>終点座標</summary>
                public double To { get; private set; }

                /// <summary>
                /// ID is the sender's dictionary key; From and To are the edges derived from center
                /// and width.
                /// </summary>
                public MouseMoveEventArgs(int id, double from, double to)
                {
                    ID = id;
                    From = from;
                    To = to;
                }
            }

            /// <summary>区間のマウスイベント時（MouseMoveEventArgsを呼び出す処理）</summary>
            public delegate void MouseMoveEventHandler(object sender, MouseMoveEventArgs e);

            /// <summary>区間のマウスで始点座標終点座標の移動イベントコールバック</summary>
            public event MouseMoveEventHandler MouseMoved;
            /// <summary>区間の右クリックイベントコールバック</summary>
            public event MouseEventHandler MouseRightClicked;
        }

        /// <summary>切り出し区間設定イベントの引数</summary>
        public class CutOutsChangedEventArgs : EventArgs
        {
            /// <summary>
            /// ID is the panel's own ID, not a rectangle's, so a receiver handling several panels
            /// can tell them apart.
            /// </summary>
            public int ID { get; private set; }
            public CutOut[] CutOuts { get; private set; }

            /// <summary>
            /// The array is built fresh for each event and holds every interval of the panel,
            /// sorted.
            /// </summary>
            public CutOutsChangedEventArgs(int id, CutOut[] cutOuts)
            {
                ID = id;
                CutOuts = cutOuts;
            }
        }

        /// <summary>切り出し区間設定時（CutOutsChangedEventArgsを呼び出す処理）</summary>
        public delegate void CutOutsChangedEventHandler(object sender, CutOutsChangedEventArgs e);

        /// <summary>選択状態変更時の引数</summary>
        public class SelectedStateChangedEventArgs : EventArgs
        {
            /// <summary>ID</summary>
            public int ID { get; private set; }
            /// <summary>チェックボックスの状態</summary>
            public bool Selected { get; private set; }

            /// <summary>
            /// Selected carries the checkbox's new Checked value, i.e. whether this panel's data is
            /// used.
            /// </summary>
            public SelectedStateChangedEventArgs(int id, bool selected)
            {
                ID = id;
                Selected = selected;
            }
        }

        /// <summary>選択状態変更の際（SelectedStateChangedEventArgs）</summary>
        public delegate void SelectedStateChangedEventHandler(object sender, SelectedStateChangedEventArgs e);
    }
}

namespace Branelor.FormsTools
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Provides a grid that can be passed to others' programs. The layout of a custom grid uses arbitrarily labeled IDs 
    /// in matrix fashion, in order to form a grid structure. Predefined layouts can be used alternatively.
    /// </summary>
    public class SelectionGrid : Panel
    {
        #region Internal Classes and Enumerations

        /// <summary>
        /// Base class for a GUI element in a selection grid.
        /// </summary>
        private class GridElement
        {
            #region Private attributes

            private Color backgroundColorValue;
            private Rectangle rectangleValue;
            private enType typeValue;
            private string labelValue;

            #endregion Private attributes

            #region Public interface

            /// <summary>
            /// Background color of the grid element.
            /// </summary>
            public Color backgroundColor
            {
                get => backgroundColorValue; set => backgroundColorValue = value;
            }
            public Rectangle rectangle
            {
                get => rectangleValue; set => rectangleValue = value;
            }
            /// <summary>
            /// Indicates what type of element a grid element is, i.e. grid, row or column.
            /// </summary>
            public enType type
            {
                get => typeValue; set => typeValue = value;
            }
            public string label
            {
                get => labelValue; set => labelValue = value;
            }

            #endregion Public interface

            #region Public methods

            public GridElement()
            {
                backgroundColor = Color.Black;
                rectangle = new Rectangle();
                type = enType.Undefined;
                label = string.Empty;
            }

            /// <summary>
            /// Check whether a user position at 'point' is contained in the grid element's rectangle.
            /// </summary>
            /// <param name="point"></param>
            /// <returns></returns>
            public bool Contains(Point point) => rectangle.Contains(point);

            #endregion Public methods
        }


        /// <summary>
        /// Provides the style to show the grid and it's selectable elements.
        /// </summary>
        public enum enStyle
        {
            /// <summary>
            /// Electrodes show up as circles. Suitable for showing Electrodes.
            /// </summary>
            Circles,

            /// <summary>
            /// Electrodes show up as rectangles. Suitable for showing Rectangular elements.
            /// </summary>
            Rectangles,

            /// <summary>
            /// Electrodes show up as a frame. One can choose the color of the line, its width and the background color of a selected element.
            /// </summary>
            GridLines
        }

        /// <summary>
        /// Designates the type of Grid element.
        /// </summary>
        public enum enType
        {
            Undefined,
            GridElement,
            RowElement,
            ColumnElement
        }

        /// <summary>
        /// Event arguments describing a mouse position on the SelectionGrid.
        /// </summary>
        public class MousePositionEventArgs : EventArgs
        {
            enType type;
            Point position;
            /// <summary>
            /// Indicates what type of element a grid element is, i.e. grid, row or column.
            /// </summary>
            public enType Type
            {
                get => type; private set => type = value;
            }
            /// <summary>
            /// The grid position corresponding to type.
            /// </summary>
            public Point Position
            {
                get => position; private set => position = value;
            }

            public MousePositionEventArgs(enType type, Point position)
            {
                Type = type;
                Position = position;
            }
        }

        /// <summary>
        /// Event arguments containing the information about the selected grid elements.
        /// </summary>
        public class SelectEventArgs : EventArgs
        {

            private enType type;
            private int left, top, right, bottom;

            /// <summary>
            /// Gets the type of grid element. 
            /// </summary>
            public enType Type
            {
                get => type; private set => type = value;
            }

            /// <summary>
            /// Gets the IDX position of the upper left corner of the selected rectangle. Together with Top, Bottom and Right 
            /// this gives the rectangle's dimension.
            /// </summary>
            public int Left
            {
                get => left; private set => left = value;
            }

            /// <summary>
            /// Gets the IDY position of the upper left corner of the selected rectangle. Together with Left, Bottom and Right
            /// this gives the rectangle's dimension.
            /// </summary>
            public int Top
            {
                get => top; private set => top = value;
            }

            /// <summary>
            /// Gets the IDX position of the lower right corner of the selected rectangle. Together with Left, Top and Bottom 
            /// this gives the rectangle's dimension.
            /// </summary>
            public int Right
            {
                get => right; private set => right = value;
            }

            /// <summary>
            /// Gets the IDY position of the lower right corner of the selected rectangle. Together with Left, Top and Right 
            /// this gives the rectangle's dimension.
            /// </summary>
            public int Bottom
            {
                get => bottom; private set => bottom = value;
            }

            /// <summary>
            /// Default userdefined constructor.
            /// </summary>
            /// <param name="type">Type of Element {@link SelectionGrid.enType} selected, i.e. grid, row or column.</param>
            /// <param name="leftTop">Coordinates of upper left corner of selected grid element.</param>
            /// <param name="rightBottom">Coordinates of lower right corner of selected grid element.</param>
            public SelectEventArgs(enType type, Point leftTop, Point rightBottom)
            {
                Type = type;
                Left = leftTop.X;
                Top = leftTop.Y;
                Right = rightBottom.X;
                Bottom = rightBottom.Y;
            }

            /// <summary>
            /// Alternative userdefined constructor.
            /// </summary>
            /// <param name="type">Type of Element {@link SelectionGrid.enType} selected, i.e. grid, row or column.</param>
            /// <param name="left">Left boundary of selected grid elements.</param>
            /// <param name="top">Top boundary of selected grid elements.</param>
            /// <param name="right">Right boundary of selected grid elements.</param>
            /// <param name="bottom">Bottom boundary of selected grid elements.</param>
            public SelectEventArgs(enType type, int left, int top, int right, int bottom)
            {
                Type = type;
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        #endregion Internal Classes and Enumerations

        #region Definition of events

        /// <summary>
        /// Defines the event handler {@link MouseEnterGridElement} (constructor initializes event of type {@link MousePositionEventArgs}).
        /// Informs that the mouse points at a typename Grid {@link SelectionGrid.enType}, i.e. the mouse has entered one of the grid elements.
        /// </summary>
        public event Action<MousePositionEventArgs> EvtMouseEnterGridElement;

        /// <summary>
        /// Informs that the mousecursor has left grid. See {@link SelectionGrid.OnMouseLeave()}.
        /// </summary>
        public event Action<EventArgs> EvtMouseLeaveGridElement;

        /// <summary>
        /// Informs that the left mousebutton has been pressed typename anywhere within the Selection Grid. See {@link SelectionGrid.OnMouseDown()}.
        /// </summary>
        public event Action EvtSelectionMouseDown;

        /// <summary>
        /// Informs that the left mousebutton has been released over a certain type of element (@see enType) in the Selection Grid. See {@link SelectionGrid.OnMouseUp()}.
        /// </summary>
        public event Action<SelectEventArgs> EvtSelect;

        #endregion Definition of events

        #region Public interface

        /// <summary>
        /// Shows or hides the grid elements.
        /// </summary>
        public bool GridVisible
        {
            get => gridvisible; set => gridvisible = value;
        }

        /// <summary>
        /// Shows or hides label for enabled electrodes.
        /// </summary>
        public bool LabelsOnElectrodeVisible
        {
            get => labelsonelectrodevisible; set => labelsonelectrodevisible = value;
        }

        /// <summary>
        /// Sets the size of the electrodelabel.
        /// </summary>
        public int ElectrodelabelFontSize
        {
            get => electrodelabelfontsize; set => electrodelabelfontsize = value;
        }

        /// <summary>
        /// Sets the color of the electrodelabels.
        /// </summary>
        public Color ElectrodeLabelColor
        {
            get => electrodelabelcolor; set => electrodelabelcolor = value;
        }

        /// <summary>
        /// Resizes the size of elements according to the size of the container holding the grid structure when resizing.
        /// </summary>
        public bool AutoSizeElements
        {
            get => autosizeelements; set => autosizeelements = value;
        }

        /// <summary>
        /// Number of columns in the Grid.
        /// </summary>
        public int Columns
        {
            get => columns; private set => columns = value;
        }

        /// <summary>
        /// Number of rows in the Grid.
        /// </summary>
        public int Rows
        {
            get => rows; private set => rows = value;
        }

        /// <summary>
        /// Size of a grid element.
        /// </summary>
        public Size ElementSize
        {
            get => elementSize; private set => elementSize = value;
        }

        /// <summary>
        /// Visual representation of grid elements {@link SelectionGrid.enStyle}.
        /// </summary>
        public enStyle Style
        {
            get => style; private set => style = value;
        }

        /// <summary>
        /// Color for an unselected grid element if style != {@link SelectionGrid.enStyle.GridLines}.
        /// </summary>
        public Color UnselectedElementColor
        {
            get => unselectedElementColor; set => unselectedElementColor = value;
        }

        /// <summary>
        /// Color of the drag rectangle.
        /// </summary>
        public Color DragRectangleColor
        {
            get => dragrectanglecolor; set => dragrectanglecolor = value;
        }

        /// <summary>
        /// Frame of drag rectangle.
        /// </summary>
        public Pen DragRectangleFrame
        {
            get => dragrectangleframe; set => dragrectangleframe = value;
        }

        /// <summary>
        /// Makes the frame of grid elements visible.
        /// </summary>
        public bool GridBorder
        {
            get => gridborder; set => gridborder = value;
        }

        /// <summary>
        /// Color of line if style == {@link SelectionGrid.enStyle.GridLines}.
        /// </summary>
        public Color LineColor
        {
            get => linecolor; set => linecolor = value;
        }

        /// <summary>
        /// Line width if style == {@link SelectionGrid.enStyle.GridLines}.
        /// </summary>
        public int LineWidth
        {
            get => linewidth; set => linewidth = value;
        }

        /// <summary>
        /// Enables the grid type {@link SelectionGrid.enType.GridElement} for selection.
        /// </summary>
        public bool EnableSelection
        {
            get => enableSelection; set => enableSelection = value;
        }

        /// <summary>
        /// Disables the mouse selection of multiple grid elements at once. When enabled, an element at a time can be selected by clicking on any grid element.
        /// </summary>
        public bool DisableMouseDrag
        {
            get => disableMouseDrag; set => disableMouseDrag = value;
        }

        /// <summary>
        /// Adds row and column elements around the grid.
        /// </summary>
        public bool InteractiveBorder
        {
            get => interactiveBorder; set => interactiveBorder = value;
        }

        /// <summary>
        /// Width of interactiveBorder.
        /// </summary>
        public int InteractiveBorderGap
        {
            get => interactiveBorderGap; set => interactiveBorderGap = value;
        }

        #endregion Public interface

        #region Public methods

        /// <summary>
        /// Create a squared grid of dimension column x rows using elementSize as the size for a single element and style as visual representation. Without explicit enabled grid elements.
        /// </summary>
        /// <param name="columns">Number of columns in a rectangular grid.</param>
        /// <param name="rows">Number of rows in a rectangular grid.</param>
        /// <param name="elementSize">Dimension of a single grid element.</param>
        /// <param name="style">Visual representation {@link SelectionGrid.enStyle} of a grid element.</param>
        public void CreateGrid(int columns, int rows, Size elementSize, enStyle style)
        {
            // a List of Tuple pairs an index position on the grid and a label to be displayed.
            List<Tuple<Point, string>> gridPositions = new List<Tuple<Point, string>>();
            for (int n = 1; n <= columns; n++)
            {
                for (int m = 1; m <= rows; m++)
                {
                    // here, every element is considered present; no electrode labels to be displayed.
                    gridPositions.Add(Tuple.Create(new Point(n, m), string.Empty));
                }
            }
            CreateGrid(gridPositions, elementSize, style);
        }

        /// <summary>
        /// Create a grid of ID points stored in gridElements using elementSize as the size for a single element and style as visual representation. Without explicit enabled grid elements.
        /// </summary>
        /// <param name="gridElements">Vector of column sorted ID points of grid elements.</param>
        /// <param name="elementSize">Dimension of a single grid element.</param>
        /// <param name="style">Visual representation typename {@link SelectionGrid.enStyle enStyle} of a grid element.</param>
        public void CreateGrid(List<Point> gridElements, Size elementSize, enStyle style)
        {
            // attach an empty label to each gridElement
            List<Tuple<Point, string>> gridPositions = new List<Tuple<Point, string>>();
            foreach (Point gridElement in gridElements)
            {
                gridPositions.Add(Tuple.Create(new Point(gridElement.X, gridElement.Y), string.Empty));
            }
            CreateGrid(gridPositions, elementSize, style);
        }

        /// <summary>
        ///  Create a grid of structure (ID point, Label) stored in gridElements using elementSize as the size for a single element and style as visual representation. Without explicit enabled grid elements.
        /// </summary>
        /// <param name="gridElements">Vector of ID points with associated labels of grid elements.</param>
        /// <param name="elementSize">Dimension of a single grid element.</param>
        /// <param name="style">Visual representation typename {@link SelectionGrid.enStyle enStyle} of a grid element.</param>
        public void CreateGrid(List<Tuple<Point, string>> gridElements, Size elementSize, enStyle style)
        {
            // calculate the maximum of x and y
            int xMax = 0;
            for (int n = 0; n < gridElements.Count; n++)
            {
                if (gridElements[n].Item1.X > xMax)
                    xMax = gridElements[n].Item1.X;
            }
            Columns = xMax;
            int yMax = 0;
            for (int n = 0; n < gridElements.Count; n++)
            {
                if (gridElements[n].Item1.Y > yMax)
                    yMax = gridElements[n].Item1.Y;
            }
            Rows = yMax;
            ElementSize = elementSize;
            Style = style;

            grid.Clear();
            grid_disabled.Clear();
            if (gridElements.Count != 0)
            {
                if (AutoSizeElements)
                {
                    int MinMinimumWidthOrHeight = Math.Min(this.Width / Columns, this.Height / Rows);
                    ElementSize = new Size(MinMinimumWidthOrHeight, MinMinimumWidthOrHeight);
                }
                this.Width = (Columns * ElementSize.Width);
                this.Height = (Rows * ElementSize.Height);

                #region add enabled grid elements (colored)
                // include frame elements
                if (InteractiveBorder)
                {
                    this.Width = (1 + InteractiveBorderGap) + (Columns + 1) * ElementSize.Width;
                    this.Height = (1 + InteractiveBorderGap) + (Rows + 1) * ElementSize.Height;

                    // it suffices to use rows, columns. These will represent gridElement outer frame elements
                    for (int row = 1; row <= Rows; row++)
                    {
                        GridElement raElement = new GridElement();
                        raElement.type = enType.RowElement;
                        raElement.backgroundColor = UnselectedElementColor;
                        int x = 0;
                        // interactiveBorderGap is the distance between electrodes and the inactive area
                        int y = InteractiveBorderGap + row * ElementSize.Height;
                        raElement.rectangle = new Rectangle(x, y, ElementSize.Width, ElementSize.Height);
                        grid.Add(new Point(0, row), raElement);
                    }
                    // same as above
                    for (int column = 1; column <= Columns; column++)
                    {
                        GridElement ciElement = new GridElement();
                        ciElement.type = enType.ColumnElement;
                        ciElement.backgroundColor = UnselectedElementColor;
                        int x = InteractiveBorderGap + column * ElementSize.Width;
                        int y = 0;
                        ciElement.rectangle = new Rectangle(x, y, ElementSize.Width, ElementSize.Height);
                        grid.Add(new Point(column, 0), ciElement);
                    }
                }
                foreach(Tuple<Point, string> gridElement in gridElements)
                {
                    GridElement gridElementToAdd = new GridElement();
                    gridElementToAdd.type = enType.GridElement;
                    gridElementToAdd.backgroundColor = UnselectedElementColor;
                    int x, y;
                    if (InteractiveBorder)
                    {
                        x = 1 + InteractiveBorderGap + gridElement.Item1.X * ElementSize.Width;
                        y = 1 + InteractiveBorderGap + gridElement.Item1.Y * ElementSize.Height;
                    }
                    else
                    {
                        x = 1 + (gridElement.Item1.X - 1) * ElementSize.Width;
                        y = 1 + (gridElement.Item1.Y - 1) * ElementSize.Height;
                    }
                    gridElementToAdd.rectangle = (new Rectangle(x, y, ElementSize.Width, ElementSize.Height));

                    // label
                    gridElementToAdd.label = gridElement.Item2;
                    grid.Add(new Point(gridElement.Item1.X, gridElement.Item1.Y), gridElementToAdd);
                }
                #endregion add grid

                #region add disabled grid elements (uncolored)
                for (int y = 1; y <= Rows; y++)
                {
                    for (int x = 1; x <= Columns; x++)
                    {
                        Point key = new Point(x, y);
                        if (!grid.ContainsKey(key))
                        {
                            GridElement gridElement = new GridElement();
                            gridElement.type = enType.GridElement;
                            gridElement.backgroundColor = Color.Transparent;
                            int xOrigin, yOrigin;
                            if (InteractiveBorder)
                            {
                                xOrigin = 1 + InteractiveBorderGap + x * ElementSize.Width;
                                yOrigin = 1 + InteractiveBorderGap + y * ElementSize.Height;
                            }
                            else
                            {
                                xOrigin = 1 + (x - 1) * ElementSize.Width;
                                yOrigin = 1 + (y - 1) * ElementSize.Height;
                            }
                            gridElement.rectangle = new Rectangle(xOrigin, yOrigin, ElementSize.Width, ElementSize.Height);
                            grid_disabled.Add(key, gridElement);
                        }
                    }
                }
                #endregion add disabled grid
            }
        }

        /// <summary>
        /// Clear all grid elements.
        /// </summary>
        public void ClearGrid()
        {
            grid.Clear();
            grid_disabled.Clear();
        }

        /// <summary>
        /// Set the label of an ID point and change the old state (see ClearElements().
        /// </summary>
        /// <param name="elementID">ID point of grid element.</param>
        /// <param name="color">New color of grid element.</param>
        /// <param name="label">New Label of grid elements.</param>
        public void SetElement(Point elementID, Color color, string label) 
        {
            if (grid.ContainsKey(elementID))
            {
                grid[elementID].backgroundColor = color;
                grid[elementID].label = label;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Set the color of ID points and change the old state (see ClearElements().
        /// </summary>
        /// <param name="elementInfo">Map between ID point and Color.</param>
        public void SetElements(Dictionary<Point, Color> elementInfo)
        {
            foreach (Point element in elementInfo.Keys)
            {
                if (grid.ContainsKey(element))
                {
                    grid[element].backgroundColor = elementInfo[element];
                }
            }
            this.Invalidate();
        }

        /// <summary>
        /// Clear all colored grid elements.
        /// </summary>
        public void ClearElements()
        {
            foreach (Point address in grid.Keys)
            {
                grid[address].backgroundColor = UnselectedElementColor;
            }
            this.Invalidate();
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Default implementation.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            if (AutoSizeElements)
            {
                int minimumWidthOrHeight = Math.Min(this.Width / Columns, this.Height / Rows);
                ElementSize = new Size(minimumWidthOrHeight, minimumWidthOrHeight);
                foreach (KeyValuePair<Point, GridElement> element in grid)
                {
                    // if the panel hosting the SelectionGrid gets resized, the size of the grid elements needs to be recalculated
                    element.Value.rectangle = ElementRectangle(element.Key, element.Value.type);
                }
                foreach (KeyValuePair<Point, GridElement> element in grid_disabled)
                {
                    element.Value.rectangle = ElementRectangle(element.Key, element.Value.type);
                }
                this.Invalidate();
            }
            base.OnSizeChanged(e);
        }

        private Rectangle ElementRectangle(Point key, enType type)
        {
            int x, y;
            if (type == enType.RowElement)
            {
                x = 0;
                y = InteractiveBorderGap + key.Y * ElementSize.Height;
            }
            else if (type == enType.ColumnElement)
            {
                x = InteractiveBorderGap + key.X * ElementSize.Width;
                y = 0;
            }
            else if (InteractiveBorder)
            {
                x = 1 + InteractiveBorderGap + key.X * ElementSize.Width;
                y = 1 + InteractiveBorderGap + key.Y * ElementSize.Height;
            }
            else
            {
                x = 1 + (key.X - 1) * ElementSize.Width;
                y = 1 + (key.Y - 1) * ElementSize.Height;
            }
            return new Rectangle(x, y, ElementSize.Width, ElementSize.Height);
        }

        /// <summary>
        /// Returns true if mouse position corresponds to a point within the Selection Grid.
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <returns></returns>
        private bool LocationInSelectionGridElements(Point mousePosition)
        {
            if (LocationInGrid(mousePosition))
                return true;

            if (LocationInGridDisabled(mousePosition))
                return true;
            return false;
        }

        private bool LocationInGrid(Point mousePosition)
        {
            foreach (Point r in grid.Keys)
            {
                if (grid[r].Contains(mousePosition))
                    return true;
            }
            return false;
        }

        private bool LocationInGridDisabled(Point mousePosition)
        {
            foreach (Point r in grid_disabled.Keys)
            {
                if (grid_disabled[r].Contains(mousePosition))
                    return true;
            }
            return false;
        }

        private Point ConvertLocationToGridPoint(Point mousePosition)
        {
            Point point = new Point(-1, -1);

            // in Grid
            foreach (Point elementsInGrid in grid.Keys)
            {
                if (grid[elementsInGrid].Contains(mousePosition))
                {
                    point = elementsInGrid;
                    return point;
                }
            }

            // disabled elements
            foreach (Point e in grid_disabled.Keys)
            {
                if (grid_disabled[e].Contains(mousePosition))
                {
                    point = e;
                    return point;
                }
            }
            return point;
        }

        #region Mouse event handlers

        /// <summary>
        /// Default implementation. Issues {@link SelectionGrid.MouseEnterGridElement} on mouse moves over the Selection Grid.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point position = ConvertLocationToGridPoint(e.Location);

            // issue grid element entered positions, both for enabled (i.e. white) and disabled (i.e. grey) grid elements
            if (LocationInSelectionGridElements(e.Location))
            {
                if (LocationInGrid(e.Location))
                {
                    wasNotified = true;
                }
                if (LocationInGrid(e.Location) && EvtMouseEnterGridElement != null)
                {
                    EvtMouseEnterGridElement(new MousePositionEventArgs(grid[position].type, position));
                }

                // the following allows for 'painting' / dragging over the grid with left mouse button pressed. The Drag Rectangle will not be visibile if EnableSelection is not set to true. 
                if (EnableSelection && isLeftDown && !DisableMouseDrag)
                {
                    // Determine the initial rectangle coordinates...
                    selectionInProgress = true;
                    if (startPoint.X < e.X)
                    {
                        dragRectangle.X = startPoint.X;
                        dragRectangle.Width = e.X - startPoint.X;
                    }
                    else 
                    {
                        dragRectangle.X = e.X;
                        dragRectangle.Width = startPoint.X - e.X;
                    }

                    // for the height

                    if (startPoint.Y < e.Y)
                    {
                        dragRectangle.Y = startPoint.Y;
                        dragRectangle.Height = e.Y - startPoint.Y;
                    }
                    else
                    {
                        dragRectangle.Y = e.Y;
                        dragRectangle.Height = startPoint.Y - e.Y;
                    }
                    this.Invalidate();
                }
            }

            // the following statement issues a mouse leave event when the mouse is not over an enabled grid element.
            if (!LocationInGrid(e.Location) && wasNotified)
            {
                if(EvtMouseLeaveGridElement != null)
                {
                    EvtMouseLeaveGridElement(new EventArgs());
                }
                wasNotified = false;
            }
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (wasNotified)
            {
                if(EvtMouseLeaveGridElement != null)
                {
                    EvtMouseLeaveGridElement(new EventArgs());
                    wasNotified = false;
                }
            }
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (EnableSelection && e.Button == MouseButtons.Left)
            {
                isLeftDown = true;
                startPoint = e.Location;
            }
            if (EvtSelectionMouseDown != null)
            {
                EvtSelectionMouseDown();
            }
        }

        /// <summary>
        /// Default implementation. Issues {@link SelectionGrid.EvtSelect} event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (EnableSelection && e.Button == MouseButtons.Left)
            {
                Point leftTopPosition = new Point();
                Point rightBottomPosition = new Point();
                if (selectionInProgress)
                {
                    if (LocationInSelectionGridElements(new Point(dragRectangle.Left, dragRectangle.Top)))
                    {
                        leftTopPosition = ConvertLocationToGridPoint(new Point(dragRectangle.Left, dragRectangle.Top));
                    }
                    if (LocationInSelectionGridElements(new Point(dragRectangle.Right, dragRectangle.Bottom)))
                    {
                        rightBottomPosition = ConvertLocationToGridPoint(new Point(dragRectangle.Right, dragRectangle.Bottom));
                    }
                }
                else if (LocationInSelectionGridElements(new Point(e.X, e.Y)))
                {
                    leftTopPosition = ConvertLocationToGridPoint(new Point(e.X, e.Y));
                    rightBottomPosition = ConvertLocationToGridPoint(new Point(e.X, e.Y));
                }
                if (EvtSelect != null)
                {
                    if (grid.ContainsKey(leftTopPosition))
                    {
                        EvtSelect(new SelectEventArgs(grid[leftTopPosition].type, leftTopPosition, rightBottomPosition));
                    }
                    else if (grid_disabled.ContainsKey(leftTopPosition))
                    {
                        EvtSelect(new SelectEventArgs(grid_disabled[leftTopPosition].type, leftTopPosition, rightBottomPosition));
                    }
                }
                isLeftDown = false;
                selectionInProgress = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Default method. Paints the content of the SelectionGrid.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (GridVisible)
            {
                Pen pen = new Pen(LineColor, LineWidth);
                Graphics g = e.Graphics;

                #region gridelement = frame{ row, column}
                if (InteractiveBorder)
                {
                    foreach (KeyValuePair<Point, GridElement> element in grid)
                    {
                        // rectangle frames
                        if (element.Value.type == enType.RowElement)
                        {
                            g.DrawRectangle(pen, element.Value.rectangle);
                        }
                        if (element.Value.type == enType.ColumnElement)
                        {
                            g.DrawRectangle(pen, element.Value.rectangle);
                        }
                    }
                }
                #endregion gridelement = frame{ row, column}

                #region gridelement = rectangle
                if (Style == enStyle.Rectangles)
                {
                    foreach (KeyValuePair<Point, GridElement> gridElement in grid)
                    {
                        if (gridElement.Value.type == enType.GridElement)
                        {
                            Rectangle r = new Rectangle(gridElement.Value.rectangle.X, gridElement.Value.rectangle.Y, gridElement.Value.rectangle.Width - 2, gridElement.Value.rectangle.Height - 2);
                            using (SolidBrush fill = new SolidBrush(gridElement.Value.backgroundColor))
                            {
                                g.FillRectangle(fill, r);
                            }
                            if (GridBorder)
                            {
                                g.DrawRectangle(pen, gridElement.Value.rectangle);
                            }
                        }
                    }
                }
                #endregion

                #region gridelement = gridLines (i.e. nothing gets smoothed/filled
                else if (Style == enStyle.GridLines)
                {
                    int strartX, startY;
                    int stopX, stopY;

                    if (InteractiveBorder)
                    {
                        strartX = ElementSize.Width + InteractiveBorderGap;
                        startY = ElementSize.Height + InteractiveBorderGap;
                        stopX = strartX + ElementSize.Width * (Columns + 1);
                        stopY = startY + ElementSize.Height * (Rows + 1);
                        for (int n = 0; n <= Rows + 1; n++) // horizontals
                        {
                            g.DrawLine(pen, strartX, startY + n * ElementSize.Height, stopX, startY + n * ElementSize.Height);
                        }
                        for (int n = 0; n <= Columns + 1; n++)
                        {
                            g.DrawLine(pen, strartX + n * ElementSize.Width, startY, strartX + n * ElementSize.Width, stopY);
                        }
                    }
                    else
                    {
                        for (int n = 1; n <= Rows; n++) // horizontals
                        {
                            g.DrawLine(pen, 0, n * ElementSize.Height, this.Width, n * ElementSize.Height);
                        }
                        for (int n = 1; n <= Columns; n++)
                        {
                            g.DrawLine(pen, n * ElementSize.Width, 0, n * ElementSize.Width, this.Height);
                        }
                        g.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1); // gridLines frame, use coordinates 0, 0 relative to start of gridElement
                    }
                    foreach (KeyValuePair<Point, GridElement> gridElement in grid)
                    {
                        if (gridElement.Value.type == enType.GridElement)
                        {
                            using (SolidBrush fill = new SolidBrush(gridElement.Value.backgroundColor))
                            {
                                g.FillRectangle(fill, gridElement.Value.rectangle);
                            }
                        }
                    }
                }
                #endregion gridelement = gridLines
                #region grid element = circle
                else if (Style == enStyle.Circles)
                {
                    Font font = new Font("Comic Sans MS", ElectrodelabelFontSize);
                    SolidBrush brush = new SolidBrush(ElectrodeLabelColor);
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;

                    foreach (KeyValuePair<Point, GridElement> gridElement in grid)
                    {
                        if (gridElement.Value.type == enType.GridElement)
                        {
                            int xOrigin = gridElement.Value.rectangle.X;
                            int yOrigin = gridElement.Value.rectangle.Y;
                            int width = gridElement.Value.rectangle.Width - 1;
                            int height = gridElement.Value.rectangle.Height - 1;
                            Rectangle forEllipse = new Rectangle(xOrigin, yOrigin, width, height); // define circle element
                            using (SolidBrush fill = new SolidBrush(gridElement.Value.backgroundColor))
                            {
                                g.FillEllipse(fill, forEllipse); // decide type of element: circle
                            }
                            if (GridBorder) { g.DrawEllipse(pen, forEllipse); } // define border: circle
                            // electrode labels for gridElement 
                            if (LabelsOnElectrodeVisible && gridElement.Value.label != string.Empty)
                            {
                                g.DrawString(gridElement.Value.label, font, brush, forEllipse, format);
                            }
                        }
                    }
                    font.Dispose();
                    brush.Dispose();
                    format.Dispose();
                }
                #endregion circles
                if (selectionInProgress)
                {
                    g.DrawRectangle(DragRectangleFrame, dragRectangle);
                    using (SolidBrush fill = new SolidBrush(DragRectangleColor))
                    {
                        g.FillRectangle(fill, dragRectangle);
                    }
                }
                pen.Dispose();
            }
        }

        #endregion Mouse event handlers

        #endregion Protected methods

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SelectionGrid()
        {
            this.DoubleBuffered = true;

            EnableSelection = false;
            InteractiveBorder = false;
            Style = enStyle.Rectangles;
            Columns = 32;
            Rows = 32;
            ElementSize = new Size(10, 10);
            GridBorder = false;
            LineColor = Color.Black;
            LineWidth = 1;
            DragRectangleFrame = new Pen(Color.Black, 0);
            DragRectangleFrame.DashStyle = DashStyle.Solid;
            ElectrodelabelFontSize = 10;
            ElectrodeLabelColor = Color.Black;
            DisableMouseDrag = false;
        }

        #region Private attributes
#pragma warning disable IDE1006 // Benennungsstile
        private readonly Dictionary<Point, GridElement> grid = new Dictionary<Point, GridElement>();
        private readonly Dictionary<Point, GridElement> grid_disabled = new Dictionary<Point, GridElement>();
        private bool wasNotified = false;   // Indicator for identifying when mouse leaves the classes' Panel.
        private bool isLeftDown = false;    // For drag rectangle
        private Point startPoint = new Point();
        private Rectangle dragRectangle = new Rectangle();
        private bool selectionInProgress = false;
        private bool gridvisible;
        private bool labelsonelectrodevisible;
        private int electrodelabelfontsize;
        private Color electrodelabelcolor;
        private bool autosizeelements;
        private int columns;
        private int rows;
        private Size elementSize;
        private enStyle style;
        private Color unselectedElementColor;
        private Color dragrectanglecolor;
        private Pen dragrectangleframe;
        private bool gridborder;
        private Color linecolor;
        private int linewidth;
        private bool enableSelection;
        private bool disableMouseDrag;
        private bool interactiveBorder;
        private int interactiveBorderGap;
#pragma warning restore IDE1006 // Benennungsstile
        #endregion Private attributes
    }
}

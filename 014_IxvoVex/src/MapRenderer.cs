/*
 * Turns a grid of measurement points into a Bitmap heat map. Resize allocates row-by-column grids
 * and clears the registered points, so AddPoint calls must follow it. ApplySamples then fills
 * occupancy, peak and valley flags and values from one set of samples, and Render draws them.
 * Render resamples the value grid to pixel resolution, colours it and adds contours, then lays the
 * image into a padded canvas. Over that it draws, in order, a mask over unoccupied cells, gradient
 * arrows, markers, labels, values, status icons and a timestamp. ShiftCells must not change
 * between Resize, AddPoint and Render, because all three read it.
 */
using IxvoVex.Properties;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.MathTools;
using IxvoVex;

internal class MapRenderer
{
	/// <summary>
	/// Registered points keyed by id; each Record keeps its grid column in Start and its row in
	/// Length, already offset by one when ShiftCells is on.
	/// </summary>
	private Dictionary<int, Record> records = new Dictionary<int, Record>();

	private int columns;

	private int rows;

	/// <summary>
	/// All four grids are indexed [row, column] and sized by Resize; ApplySamples clears and
	/// refills them for each new set of samples.
	/// </summary>
	private bool[,] occupied;

	private bool[,] peaks;

	private bool[,] valleys;

	/// <summary>
	/// Sample offsets for peak and valley cells; every other cell stays 0 and is still interpolated
	/// as 0 by Render.
	/// </summary>
	private double[,] values;

	/// <summary>
	/// True when at least one applied sample has a non-zero Source; Render draws markers, arrows,
	/// icons and the timestamp only when this is set.
	/// </summary>
	private bool hasSamples;

	/// <summary>
	/// Microseconds: DrawTimeStamp prints it directly for the µs mode and multiplies by 10 to get
	/// DateTime ticks.
	/// </summary>
	private long timeStamp;

	/// <summary>
	/// Ids drawn with the ok icon and the interpolated icon; ids with no registered record are
	/// skipped when drawing.
	/// </summary>
	private List<int> okPoints = new List<int>();

	private List<int> interpolatedPoints = new List<int>();

	private bool showGrid;

	private Color gridColor;

	private int cellSize;

	private Interpolate.en2DResample interpolation;

	private enMapContour contourMode;

	private long contourInterval;

	private enMapArrow arrowMode;

	private enMapColor colorMapType;

	private CustomColorMap colorMap;

	private bool invertColors;

	private double minValue;

	private double maxValue;

	private bool showMarkers;

	private int markerSize;

	private bool showLabels;

	private bool showValues;

	private bool showArrows;

	private IMapParameter valueFormatter;

	private enShowTimeStamp timeStampMode;

	private bool padBorder;

	private bool shiftCells;

	/// <summary>
	/// Pixel height reserved for the timestamp text and the gap above it, set to 20 and 5 by the
	/// static constructor; the label and value offsets in DrawOverlays also use TimeStampHeight.
	/// </summary>
	internal static readonly int TimeStampHeight;

	internal static readonly int TimeStampGap;

	public bool ShowGrid
	{
		get
		{
			return this.showGrid;
		}
		set
		{
			this.showGrid = value;
		}
	}

	public Color GridColor
	{
		get
		{
			return this.gridColor;
		}
		set
		{
			this.gridColor = value;
		}
	}

	public int CellSize
	{
		get
		{
			return this.cellSize;
		}
		set
		{
			this.cellSize = value;
		}
	}

	public Interpolate.en2DResample Interpolation
	{
		get
		{
			return this.interpolation;
		}
		set
		{
			this.interpolation = value;
		}
	}

	public enMapContour ContourMode
	{
		get
		{
			return this.contourMode;
		}
		set
		{
			this.contourMode = value;
		}
	}

	public long ContourInterval
	{
		get
		{
			return this.contourInterval;
		}
		set
		{
			this.contourInterval = value;
		}
	}

	public enMapArrow ArrowMode
	{
		get
		{
			return this.arrowMode;
		}
		set
		{
			this.arrowMode = value;
		}
	}

	public enMapColor ColorMapType
	{
		get
		{
			return this.colorMapType;
		}
		set
		{
			this.colorMapType = value;
		}
	}

	public CustomColorMap ColorMap
	{
		get
		{
			return this.colorMap;
		}
		set
		{
			this.colorMap = value;
		}
	}

	public bool InvertColors
	{
		get
		{
			return this.invertColors;
		}
		set
		{
			this.invertColors = value;
		}
	}

	public double MinValue
	{
		get
		{
			return this.minValue;
		}
		set
		{
			this.minValue = value;
		}
	}

	public double MaxValue
	{
		get
		{
			return this.maxValue;
		}
		set
		{
			this.maxValue = value;
		}
	}

	public bool ShowMarkers
	{
		get
		{
			return this.showMarkers;
		}
		set
		{
			this.showMarkers = value;
		}
	}

	public int MarkerSize
	{
		get
		{
			return this.markerSize;
		}
		set
		{
			this.markerSize = value;
		}
	}

	public bool ShowLabels
	{
		get
		{
			return this.showLabels;
		}
		set
		{
			this.showLabels = value;
		}
	}

	public bool ShowValues
	{
		get
		{
			return this.showValues;
		}
		set
		{
			this.showValues = value;
		}
	}

	public bool ShowArrows
	{
		get
		{
			return this.showArrows;
		}
		set
		{
			this.showArrows = value;
		}
	}

	public IMapParameter ValueFormatter
	{
		get
		{
			return this.valueFormatter;
		}
		set
		{
			this.valueFormatter = value;
		}
	}

	public enShowTimeStamp TimeStampMode
	{
		get
		{
			return this.timeStampMode;
		}
		set
		{
			this.timeStampMode = value;
		}
	}

	public bool PadBorder
	{
		get
		{
			return this.padBorder;
		}
		set
		{
			this.padBorder = value;
		}
	}

	/// <summary>
	/// Adds a one-cell border around the grid; Resize, AddPoint and every drawing helper read it,
	/// so changing it after points are added misaligns them.
	/// </summary>
	public bool ShiftCells
	{
		get
		{
			return this.shiftCells;
		}
		set
		{
			this.shiftCells = value;
		}
	}

	/// <summary>
	/// Builds a new list on every read, one entry per index of the current map type, honouring
	/// InvertColors.
	/// </summary>
	public List<Color> ColorPalette
	{
		get
		{
			List<Color> lists = new List<Color>();
			int count = this.colorMap.Size(this.colorMapType);
			for (int i = 0; i < count; i++)
			{
				List<Color> colors = lists;
				Color color = this.colorMap.Color(this.colorMapType, this.invertColors, i);
				colors.Add(color);
			}
			return lists;
		}
	}

	/// <summary>
	/// MinValue and MaxValue both start at 0, so the caller must set a real range before Render
	/// maps values to colours.
	/// </summary>
	public MapRenderer()
	{
		this.ShowGrid = true;
		this.gridColor = Color.Black;
		this.CellSize = 1;
		this.interpolation = Interpolate.en2DResample.Cubic;
		this.ContourMode = enMapContour.Off;
		this.ContourInterval = (long)1000;
		this.ArrowMode = enMapArrow.Off;
		this.ColorMapType = enMapColor.Jet;
		this.colorMap = new CustomColorMap();
		this.invertColors = false;
		this.MinValue = 0;
		this.MaxValue = 0;
		this.ShowMarkers = true;
		this.ShowLabels = false;
		this.ShowValues = false;
		this.ShowArrows = false;
		this.ValueFormatter = MapParameter.Create(enMapParameter.Count);
		this.TimeStampMode = enShowTimeStamp.Off;
		this.MarkerSize = 10;
		this.PadBorder = true;
		this.ShiftCells = false;
	}

	/// <summary>
	/// Re-applies every registered point with a fresh Sample, timestamp 0 and empty status lists.
	/// This re-marks all points as occupied and drops any earlier ok or interpolated icons.
	/// </summary>
	internal void RebuildFromPoints()
	{
		Dictionary<int, Sample> samples = this.records.Keys.ToDictionary<int, int, Sample>((int id) => id, (int id) => new Sample());
		List<int> okIds = new List<int>();
		List<int> interpolatedIds = new List<int>();
		this.ApplySamples((long)0, samples, okIds, interpolatedIds);
	}

	internal void ApplySamples(long timeStamp, Dictionary<int, Sample> samples, List<int> okIds, List<int> interpolatedIds)
	{
		this.timeStamp = timeStamp;
		// Sources are compared with 0, so a sample whose Source is the zero value does not count
		// as data.
		this.hasSamples = (samples.Count <= 0 ? false : samples.Values.Any<Sample>((Sample sample) => sample.Source != 0));
		// Occupancy is cleared as well, so a registered point missing from this sample set is
		// treated as a gap until a later call includes it.
		this.ClearGrid();
		foreach (KeyValuePair<int, Sample> pair in samples)
		{
			int key = pair.Key;
			// Samples for ids that AddPoint never registered are ignored.
			if (!this.records.ContainsKey(key))
			{
				continue;
			}
			int column = this.records[key].Start;
			int row = this.records[key].Length;
			this.occupied[row, column] = true;
			// Only peaks and valleys store a value; a sample of any other source marks the cell as
			// occupied but leaves its value at 0.
			if (pair.Value.Source == BlockType.Peak)
			{
				this.peaks[row, column] = true;
				this.values[row, column] = pair.Value.Offset;
			}
			else if (pair.Value.Source == BlockType.Valley)
			{
				this.valleys[row, column] = true;
				this.values[row, column] = pair.Value.Offset;
			}
		}
		// The id lists are copied, so later changes to the caller's lists do not reach the
		// renderer.
		this.okPoints = new List<int>(okIds);
		this.interpolatedPoints = new List<int>(interpolatedIds);
	}

	/// <summary>
	/// Resets every cell in all four grids; Resize must have allocated them first.
	/// </summary>
	private void ClearGrid()
	{
		for (int i = 0; i < this.rows; i++)
		{
			for (int j = 0; j < this.columns; j++)
			{
				this.peaks[i, j] = false;
				this.valleys[i, j] = false;
				bool flag = false;
				this.occupied[i, j] = flag;
				this.values[i, j] = 0;
			}
		}
	}

	public void Resize(int columnCount, int rowCount)
	{
		// Registered points are discarded because their cells refer to the old dimensions.
		this.records.Clear();
		if (this.ShiftCells)
		{
			// One extra cell on each side: a 4 by 3 request with ShiftCells on allocates 6 by 5
			// grids.
			columnCount += 2;
			rowCount += 2;
		}
		this.columns = columnCount;
		this.rows = rowCount;
		this.occupied = new bool[rowCount, columnCount];
		this.peaks = new bool[rowCount, columnCount];
		this.valleys = new bool[rowCount, columnCount];
		this.values = new double[rowCount, columnCount];
	}

	public void AddPoint(int id, string label, int column, int row)
	{
		if (this.ShiftCells)
		{
			column++;
			row++;
		}
		// Dictionary.Add throws on a duplicate id, and the grid write below throws if column or
		// row lies outside the size given to Resize.
		this.records.Add(id, new Record()
		{
			Label = label,
			Start = column,
			Length = row
		});
		this.occupied[row, column] = true;
	}

	/// <summary>
	/// Maps a value linearly from MinValue..MaxValue onto the palette indices, clamping to the
	/// ends. For example, with a range of 0..1000 and a 64-entry map (maxIndex 63), a value of 500
	/// gives 31.5, which truncates to 31. Callers pass grid values cast to long, so fractions are
	/// dropped before the mapping.
	/// </summary>
	private int ColorIndex(enMapColor type, long value)
	{
		int maxIndex = this.colorMap.Size(type) - 1;
		int index = (int)((value - this.MinValue) / (this.MaxValue - this.MinValue) * (double)maxIndex);
		int clamped = Math.Max(0, Math.Min(index, maxIndex));
		return clamped;
	}

	/// <summary>
	/// Returns the largest square pixel spacing per cell that fits width by height. Example without
	/// ShiftCells: 5 columns, 4 rows and PadBorder give 5 by 4 spans. For 500 by 400 that is 100
	/// each, with a 50 pixel border that already holds the 25 pixel timestamp strip. Without
	/// padding the spans are 4 by 3, and with the timestamp on stepY = 375 / 3 = 125, so the result
	/// is 125.
	/// </summary>
	internal int ComputeLabelStep(int width, int height)
	{
		int stepX = 1;
		int stepY = 1;
		// Cell centres are spaced one step apart, so n cells span n - 1 steps; the border cells
		// added by ShiftCells are removed from that count, and padding adds half a step on each
		// side.
		int columnCount = this.columns - 1;
		int rowCount = this.rows - 1;
		int border = 0;
		if (this.ShiftCells)
		{
			columnCount--;
			rowCount--;
		}
		if (this.PadBorder)
		{
			columnCount++;
			rowCount++;
			if (rowCount > 0)
			{
				border = height / rowCount / 2;
			}
		}
		if (columnCount > 0)
		{
			stepX = Math.Max(1, width / columnCount);
		}
		if (rowCount > 0)
		{
			stepY = Math.Max(1, height / rowCount);
			if (this.TimeStampMode != enShowTimeStamp.Off)
			{
				if (!this.PadBorder)
				{
					stepY = Math.Max(1, (height - MapRenderer.TimeStampHeight - MapRenderer.TimeStampGap) / rowCount);
				}
				else if (border < MapRenderer.TimeStampHeight + MapRenderer.TimeStampGap)
				{
					stepY = Math.Max(1, (height - (MapRenderer.TimeStampGap + MapRenderer.TimeStampHeight - border)) / rowCount);
				}
			}
		}
		return Math.Min(stepY, stepX);
	}

	/// <summary>
	/// Works out all sizes from CellSize. ClientSize is the final canvas and MinimumSize the pixel
	/// size of the interpolated image. Location is where the image is placed, and Bounds is the
	/// part of the image that is copied. Anchor is the pixel of the first cell centre, and Origin
	/// is the per-cell spacing used by the drawing helpers. Example with 5 by 4 cells, CellSize 40,
	/// PadBorder on and ShiftCells off: the image is 160 by 120, the canvas 200 by 160, and both
	/// Location and Anchor are (20,20).
	/// </summary>
	private WindowLayout ComputeLayout()
	{
		int width = this.CellSize * Math.Max(1, this.columns - 1);
		int height = this.CellSize * Math.Max(1, this.rows - 1);
		int offsetX = (this.PadBorder ? this.CellSize / 2 : 0);
		int offsetY = (this.PadBorder ? this.CellSize / 2 : 0);
		int imageWidth = this.CellSize * Math.Max(1, this.columns - 1);
		int imageHeight = this.CellSize * Math.Max(1, this.rows - 1);
		Rectangle bounds = new Rectangle(0, 0, imageWidth, imageHeight);
		Point anchor = new Point(0, 0);
		if (this.PadBorder && !this.ShiftCells)
		{
			width = this.CellSize * Math.Max(2, this.columns);
			height = this.CellSize * Math.Max(2, this.rows);
			anchor = new Point(this.CellSize / 2, this.CellSize / 2);
		}
		else if (!this.PadBorder && this.ShiftCells)
		{
			// Without padding, the source rectangle skips the outer border cells that ShiftCells
			// added, so they never appear on the canvas.
			width = this.CellSize * Math.Max(0, this.columns - 2);
			height = this.CellSize * Math.Max(0, this.rows - 2);
			bounds = new Rectangle(this.CellSize / 2 + 1, this.CellSize / 2 + 1, width, height);
			anchor = new Point(this.CellSize / 2, this.CellSize / 2);
		}
		else if (this.PadBorder && this.ShiftCells)
		{
			bounds = new Rectangle(this.CellSize / 2 + 1, this.CellSize / 2 + 1, this.CellSize * Math.Max(0, this.columns - 2), this.CellSize * Math.Max(0, this.rows - 2));
			anchor = new Point(this.CellSize, this.CellSize);
		}
		if (this.TimeStampMode != enShowTimeStamp.Off)
		{
			if (!this.PadBorder)
			{
				height += MapRenderer.TimeStampHeight + MapRenderer.TimeStampGap;
			}
			else if (offsetY < MapRenderer.TimeStampHeight + MapRenderer.TimeStampGap)
			{
				height += MapRenderer.TimeStampHeight + MapRenderer.TimeStampGap - offsetY;
			}
		}
		// Guarantees at least one image pixel per cell, even when CellSize is 0 or 1.
		imageWidth = Math.Max(imageWidth, this.columns);
		imageHeight = Math.Max(imageHeight, this.rows);
		return new WindowLayout()
		{
			ClientSize = new Size(width, height),
			MinimumSize = new Size(imageWidth, imageHeight),
			Location = new Point(offsetX, offsetY),
			Bounds = bounds,
			Anchor = anchor,
			Origin = new Point(this.CellSize, this.CellSize)
		};
	}

	public Bitmap Render()
	{
		double[,] grid;
		WindowLayout layout = this.ComputeLayout();
		// Resample2D is given at least two rows and two columns; a single row or column goes
		// through ExpandSingleLine instead.
		if (this.values.GetLength(0) > 1 && this.values.GetLength(1) > 1)
		{
			grid = Interpolate.Resample2D(this.Interpolation, this.values, Math.Max(2, layout.MinimumSize.Height), Math.Max(2, layout.MinimumSize.Width));
		}
		else
		{
			grid = this.ExpandSingleLine(layout);
		}
		Bitmap colorLayer = this.RenderColorLayer(layout, grid);
		Bitmap bitmap = new Bitmap(layout.ClientSize.Width, layout.ClientSize.Height);
		using (Graphics graphic = Graphics.FromImage(bitmap))
		{
			// The background is drawn before the overlays, and each later step draws on top of the
			// earlier ones. The colour layer is only needed for this first step, so it is disposed
			// straight after.
			this.DrawBackground(layout, colorLayer, graphic);
			colorLayer.Dispose();
			if (this.ShowGrid)
			{
				// The grid mask is drawn even when no samples are present, so unoccupied cells are
				// always covered when ShowGrid is on.
				this.DrawGridMask(this.occupied, this.GridColor, layout.Origin, graphic);
			}
			if (this.hasSamples && this.ArrowMode == enMapArrow.Gradient)
			{
				this.DrawGradientArrows(grid, Color.Black, layout.Anchor, graphic);
			}
			if (this.hasSamples && (this.ShowMarkers || this.ShowLabels || this.ShowValues))
			{
				this.DrawOverlays(layout, graphic);
			}
			if (this.hasSamples && this.ShowArrows)
			{
				this.DrawStatusIcons(layout, graphic);
			}
			if (this.hasSamples && this.TimeStampMode != enShowTimeStamp.Off)
			{
				// Text is centred horizontally and starts TimeStampHeight above the bottom edge.
				this.DrawTimeStamp(this.timeStamp, this.TimeStampMode, layout.ClientSize.Width / 2, layout.ClientSize.Height - MapRenderer.TimeStampHeight, graphic);
			}
		}
		return bitmap;
	}

	/// <summary>
	/// Copies the single row or column twice to make a grid of at least 2 by 2, resamples it, and
	/// then keeps only the top-left MinimumSize block. This trims the extra row or column that the
	/// two-cell minimum may have added.
	/// </summary>
	private double[,] ExpandSingleLine(WindowLayout layout)
	{
		double[,] padded = new double[Math.Max(2, this.values.GetLength(0)), Math.Max(2, this.values.GetLength(1))];
		if (this.values.GetLength(1) == 1)
		{
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < this.values.GetLength(0); j++)
				{
					padded[j, i] = this.values[j, 0];
				}
			}
		}
		if (this.values.GetLength(0) == 1)
		{
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < this.values.GetLength(1); j++)
				{
					padded[i, j] = this.values[0, j];
				}
			}
		}
		double[,] resampled = Interpolate.Resample2D(this.Interpolation, padded, Math.Max(2, layout.MinimumSize.Height), Math.Max(2, layout.MinimumSize.Width));
		double[,] result = new double[layout.MinimumSize.Height, layout.MinimumSize.Width];
		for (int k = 0; k < layout.MinimumSize.Height; k++)
		{
			for (int l = 0; l < layout.MinimumSize.Width; l++)
			{
				result[k, l] = resampled[k, l];
			}
		}
		return result;
	}

	/// <summary>
	/// When markers are shown, labels move up by 20 pixels and values down by 20 so that both clear
	/// the marker. Without markers but with both texts, they split 10 pixels each way around the
	/// cell centre.
	/// </summary>
	private void DrawOverlays(WindowLayout layout, Graphics graphics)
	{
		Point markerOrigin = layout.Anchor;
		Point anchor = layout.Anchor;
		Point labelOrigin = markerOrigin;
		Point valueOrigin = anchor;
		if (this.ShowMarkers)
		{
			if (this.ShowLabels || this.ShowValues)
			{
				labelOrigin.Y = labelOrigin.Y - MapRenderer.TimeStampHeight;
				valueOrigin.Y = valueOrigin.Y + MapRenderer.TimeStampHeight;
			}
		}
		else if (this.ShowLabels && this.ShowValues)
		{
			labelOrigin.Y = labelOrigin.Y - MapRenderer.TimeStampHeight / 2;
			valueOrigin.Y = valueOrigin.Y + MapRenderer.TimeStampHeight / 2;
		}
		if (this.ShowMarkers)
		{
			// Peak markers are black and valley markers white; the same colours are used for the
			// value text below.
			this.DrawMarkers(this.peaks, Color.Black, markerOrigin, layout.Origin, this.MarkerSize, graphics);
			this.DrawMarkers(this.valleys, Color.White, markerOrigin, layout.Origin, this.MarkerSize, graphics);
		}
		if (this.ShowLabels)
		{
			this.DrawLabels(this.records, Color.Black, labelOrigin, layout.Origin, graphics);
		}
		if (this.ShowValues)
		{
			this.DrawValues(this.values, this.peaks, Color.Black, valueOrigin, layout.Origin, graphics);
			this.DrawValues(this.values, this.valleys, Color.White, valueOrigin, layout.Origin, graphics);
		}
	}

	/// <summary>
	/// Status icons use MarkerSize as their diameter and are centred on each point. The
	/// interpolated icons are drawn after the ok icons, so an id in both lists shows the
	/// interpolated one.
	/// </summary>
	private void DrawStatusIcons(WindowLayout layout, Graphics graphics)
	{
		Point left = layout.Anchor;
		Point top = layout.Anchor;
		int size = (int)Math.Round(1d * this.MarkerSize, MidpointRounding.AwayFromZero);
		Point origin = new Point(left.X, top.Y);
		foreach (int id in this.okPoints)
		{
			if (!this.records.ContainsKey(id))
			{
				continue;
			}
			this.DrawStatusIcon(this.records[id], Resources.is_ok, origin, layout.Origin, size, graphics);
		}
		foreach (int id in this.interpolatedPoints)
		{
			if (!this.records.ContainsKey(id))
			{
				continue;
			}
			this.DrawStatusIcon(this.records[id], Resources.is_interpolated, origin, layout.Origin, size, graphics);
		}
	}

	/// <summary>
	/// The layer has the interpolated grid's size. Contours are drawn over the colour map, so
	/// contour pixels replace the map colour.
	/// </summary>
	private Bitmap RenderColorLayer(WindowLayout layout, double[,] grid)
	{
		Bitmap bitmap = new Bitmap(layout.MinimumSize.Width, layout.MinimumSize.Height);
		if (this.ColorMapType != enMapColor.Off)
		{
			this.FillColorMap(grid, this.ColorMapType, this.InvertColors, bitmap);
		}
		if (this.ContourMode != enMapContour.Off)
		{
			this.DrawContours(grid, this.ContourMode, bitmap);
		}
		return bitmap;
	}

	/// <summary>
	/// The whole canvas is first filled with GridColor. Then only the Bounds part of the layer is
	/// copied, with its top-left corner at Location.
	/// </summary>
	private void DrawBackground(WindowLayout layout, Bitmap image, Graphics graphics)
	{
		using (SolidBrush solidBrush = new SolidBrush(this.GridColor))
		{
			graphics.FillRectangle(solidBrush, 0, 0, layout.ClientSize.Width, layout.ClientSize.Height);
		}
		graphics.DrawImage(image, layout.Location.X, layout.Location.Y, layout.Bounds, GraphicsUnit.Pixel);
	}

	/// <summary>
	/// Example for 1,234,567 µs: the ms mode prints 1234 and the s mode prints 1, because both
	/// truncate. The clock formats use timeStamp times 10 as DateTime ticks. Only the DateTime mode
	/// formats with the invariant culture; the others use the current culture.
	/// </summary>
	private void DrawTimeStamp(long timeStamp, enShowTimeStamp mode, int x, int y, Graphics graphics)
	{
		if (this.TimeStampMode == enShowTimeStamp.Off)
		{
			return;
		}
		string text;
		DateTime dateTime = new DateTime(timeStamp * (long)10);
		switch (mode)
		{
			case enShowTimeStamp.Off:
			{
				text = "";
				break;
			}
			case enShowTimeStamp.µs:
			{
				text = string.Concat(timeStamp.ToString(), ResourceStrings.Get(12054));
				break;
			}
			case enShowTimeStamp.ms:
			{
				long milliseconds = (long)((double)timeStamp * 0.001);
				text = string.Concat(milliseconds.ToString(), ResourceStrings.Get(12049));
				break;
			}
			case enShowTimeStamp.s:
			{
				long seconds = (long)((double)timeStamp * 0.000001);
				text = string.Concat(seconds.ToString(), ResourceStrings.Get(12077));
				break;
			}
			case enShowTimeStamp.hhmmss:
			{
				text = dateTime.ToString(ResourceStrings.Get(12074));
				break;
			}
			case enShowTimeStamp.hhmmss_ms:
			{
				text = dateTime.ToString(ResourceStrings.Get(12065));
				break;
			}
			case enShowTimeStamp.hhmmss_µs:
			{
				text = dateTime.ToString(ResourceStrings.Get(12084));
				break;
			}
			case enShowTimeStamp.DateTime:
			{
				text = dateTime.ToString(ResourceStrings.Get(12100), CultureInfo.InvariantCulture);
				break;
			}
			default:
			{
				text = "";
				break;
			}
		}
		using (StringFormat stringFormat = new StringFormat())
		using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
		using (SolidBrush solidBrush = new SolidBrush(Color.Black))
		{
			stringFormat.Alignment = StringAlignment.Center;
			graphics.DrawString(text, font, solidBrush, (float)x, (float)y, stringFormat);
		}
	}

	/// <summary>
	/// Covers each unoccupied cell with a block two spacings wide, centred on the cell point, so
	/// the neighbouring half-cells are hidden too. With CellSize 40 and no padding or shifting, an
	/// empty cell at column 2, row 1 gets the block (40,0) sized 80 by 80, centred on (80,40). With
	/// ShiftCells the block shrinks to one spacing, and even cell sizes are nudged one pixel up and
	/// left except at the padded top or left edge.
	/// </summary>
	private void DrawGridMask(bool[,] cells, Color color, Point spacing, Graphics graphics)
	{
		using (SolidBrush solidBrush = new SolidBrush(color))
		{
			for (int i = 0; i < cells.GetLength(1); i++)
			{
				for (int j = 0; j < cells.GetLength(0); j++)
				{
					if (!cells[j, i])
					{
						int x = (i - 1) * spacing.X;
						int y = (j - 1) * spacing.Y;
						int width = 2 * spacing.X;
						int height = 2 * spacing.Y;
						if (this.PadBorder)
						{
							x += spacing.X / 2;
							y += spacing.Y / 2;
						}
						if (this.ShiftCells)
						{
							width = spacing.X;
							height = spacing.Y;
							if (this.CellSize % 2 == 0)
							{
								if (x > 0 || !this.PadBorder)
								{
									x--;
								}
								if (y > 0 || !this.PadBorder)
								{
									y--;
								}
							}
						}
						graphics.FillRectangle(solidBrush, x, y, width, height);
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks a pixel when any contour level lies strictly between it and the pixel below or to its
	/// right. A neighbour exactly on a level does not count, and the last row and column are never
	/// marked. Coloured modes take colours from the static ColorMaps, never inverted, and ignore
	/// the custom map.
	/// </summary>
	private void DrawContours(double[,] grid, enMapContour mode, Bitmap bitmap)
	{
		List<double> levels = this.ContourLevels(grid);
		for (int i = 0; i < grid.GetLength(0) - 1; i++)
		{
			for (int j = 0; j < grid.GetLength(1) - 1; j++)
			{
				for (int k = 0; k < levels.Count; k++)
				{
					if (grid[i, j] < levels[k] && grid[i + 1, j] > levels[k] || grid[i, j] > levels[k] && grid[i + 1, j] < levels[k] || grid[i, j] < levels[k] && grid[i, j + 1] > levels[k] || grid[i, j] > levels[k] && grid[i, j + 1] < levels[k])
					{
						if (mode == enMapContour.Black)
						{
							bitmap.SetPixel(j, i, Color.Black);
						}
						else if (mode == enMapContour.Jet)
						{
							Color color = ColorMaps.Color(enMapColor.Jet, false, this.ColorIndex(enMapColor.Jet, (long)grid[i, j]));
							bitmap.SetPixel(j, i, color);
						}
						else if (mode == enMapContour.Cool)
						{
							Color color1 = ColorMaps.Color(enMapColor.Cool, false, this.ColorIndex(enMapColor.Cool, (long)grid[i, j]));
							bitmap.SetPixel(j, i, color1);
						}
						else if (mode == enMapContour.Hot)
						{
							Color color2 = ColorMaps.Color(enMapColor.Hot, false, this.ColorIndex(enMapColor.Hot, (long)grid[i, j]));
							bitmap.SetPixel(j, i, color2);
						}
						else if (mode == enMapContour.Gray)
						{
							Color color3 = ColorMaps.Color(enMapColor.Gray, false, this.ColorIndex(enMapColor.Gray, (long)grid[i, j]));
							bitmap.SetPixel(j, i, color3);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Levels start at the grid minimum and step by ContourInterval while below the maximum; for
	/// example, a range of 0..2500 with interval 1000 gives 0, 1000 and 2000. A flat grid gives no
	/// levels, so no contours are drawn.
	/// </summary>
	private List<double> ContourLevels(double[,] grid)
	{
		double max = double.MinValue;
		double min = double.MaxValue;
		for (int i = 0; i < grid.GetLength(0); i++)
		{
			for (int j = 0; j < grid.GetLength(1); j++)
			{
				if (min > grid[i, j])
				{
					min = grid[i, j];
				}
				if (max >= grid[i, j])
				{
					continue;
				}
				max = grid[i, j];
			}
		}
		List<double> levels = new List<double>();
		for (double k = min; k < max; k += this.ContourInterval)
		{
			levels.Add(k);
		}
		return levels;
	}

	/// <summary>
	/// Writes all pixels through one locked buffer instead of per-pixel calls. The grid and bitmap
	/// must have the same size, as Render ensures. Rows are indexed as width times bytes per pixel
	/// apart; for the default 32-bit format of new Bitmap(w, h) that is the stride. Channels go in
	/// memory order B, G, R, A. An 8-bit format gets only the blue byte, and other formats are left
	/// unchanged.
	/// </summary>
	private void FillColorMap(double[,] grid, enMapColor type, bool invert, Bitmap bitmap)
	{
		int height = grid.GetLength(0);
		int width = grid.GetLength(1);
		int pixelCount = width * height;
		Rectangle rectangle = new Rectangle(0, 0, width, height);
		int pixelFormatSize = System.Drawing.Image.GetPixelFormatSize(bitmap.PixelFormat);
		int bytesPerPixel = pixelFormatSize / 8;
		BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadWrite, bitmap.PixelFormat);
		byte[] buffer = new byte[pixelCount * bytesPerPixel];
		IntPtr scan0 = bitmapData.Scan0;
		Marshal.Copy(scan0, buffer, 0, (int)buffer.Length);
		for (int k = 0; k < height; k++)
		{
			for (int l = 0; l < width; l++)
			{
				Color color = this.ColorMap.Color(type, invert, this.ColorIndex(type, (long)grid[k, l]));
				int index = (k * width + l) * bytesPerPixel;
				switch (pixelFormatSize)
				{
					case 8:
					{
						buffer[index] = color.B;
						break;
					}
					case 24:
					{
						buffer[index] = color.B;
						buffer[index + 1] = color.G;
						buffer[index + 2] = color.R;
						break;
					}
					case 32:
					{
						buffer[index] = color.B;
						buffer[index + 1] = color.G;
						buffer[index + 2] = color.R;
						buffer[index + 3] = color.A;
						break;
					}
				}
			}
		}
		Marshal.Copy(buffer, 0, scan0, (int)buffer.Length);
		bitmap.UnlockBits(bitmapData);
	}

	private void DrawMarkers(bool[,] cells, Color color, Point origin, Point spacing, int size, Graphics graphics)
	{
		for (int i = 0; i < cells.GetLength(0); i++)
		{
			for (int j = 0; j < cells.GetLength(1); j++)
			{
				if (!cells[i, j])
				{
					continue;
				}
				using (Pen pen = new Pen(color, 2f))
				{
					// The circle is centred on the cell point. Example: origin (20,20), spacing
					// 40, size 10, cell row 1, column 2 gives the top-left corner (95,55).
					int half = (int)Math.Round((double)size / 2, MidpointRounding.AwayFromZero);
					int x = origin.X + spacing.X * j - half;
					int y = origin.Y + spacing.Y * i - half;
					// Subtracting one spacing undoes the one-cell offset that AddPoint applied;
					// the extra pixel keeps markers in line with the grid mask's nudge. The status
					// icon, label and value helpers repeat this correction so that all of them
					// line up.
					if (this.ShiftCells)
					{
						x -= spacing.X;
						y -= spacing.Y;
						if (this.CellSize % 2 == 0 || this.PadBorder)
						{
							x--;
							y--;
						}
					}
					Rectangle rectangle = new Rectangle(x, y, size, size);
					graphics.DrawEllipse(pen, rectangle);
				}
			}
		}
	}

	private void DrawStatusIcon(Record record, Image icon, Point origin, Point spacing, int size, Graphics graphics)
	{
		int half = (int)Math.Round((double)size / 2, MidpointRounding.AwayFromZero);
		int x = origin.X + spacing.X * record.Start - half;
		int y = origin.Y + spacing.Y * record.Length - half;
		if (this.ShiftCells)
		{
			x -= spacing.X;
			y -= spacing.Y;
			if (this.CellSize % 2 == 0 || this.PadBorder)
			{
				x--;
				y--;
			}
		}
		// The filled black circle sits behind the icon, which is drawn into the same square.
		Rectangle rectangle = new Rectangle(x, y, size, size);
		graphics.DrawEllipse(new Pen(Color.Black, 2f), rectangle);
		graphics.FillEllipse(new SolidBrush(Color.Black), rectangle);
		int innerSize = (int)Math.Round((double)size / Math.Sqrt(2));
		int inset = (int)Math.Round((double)(size - innerSize) / 2);
		Rectangle innerRectangle = new Rectangle(x + inset + 1, y + inset + 1, innerSize, innerSize);
		Font font = new Font(FontFamily.GenericSansSerif, (float)innerRectangle.Height, FontStyle.Bold, GraphicsUnit.Pixel);
		StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault);
		stringFormat.Alignment = StringAlignment.Center;
		stringFormat.LineAlignment = StringAlignment.Center;
		graphics.DrawImage(icon, rectangle);
	}

	/// <summary>
	/// Each label is centred horizontally and vertically on its point, using the origin that
	/// DrawOverlays shifted.
	/// </summary>
	private void DrawLabels(Dictionary<int, Record> points, Color color, Point origin, Point spacing, Graphics graphics)
	{
		StringFormat stringFormat = new StringFormat()
		{
			Alignment = StringAlignment.Center
		};
		StringFormat stringFormat1 = stringFormat;
		stringFormat1.LineAlignment = StringAlignment.Center;
		foreach (KeyValuePair<int, Record> keyValuePair in points)
		{
			int x = origin.X + spacing.X * keyValuePair.Value.Start;
			int y = origin.Y + spacing.Y * keyValuePair.Value.Length;
			if (this.ShiftCells)
			{
				x -= spacing.X;
				y -= spacing.Y;
				if (this.CellSize % 2 == 0 || this.PadBorder)
				{
					x--;
					y--;
				}
			}
			string str = keyValuePair.Value.Label;
			using (SolidBrush solidBrush = new SolidBrush(color))
			using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
			{
				graphics.DrawString(str, font, solidBrush, (float)x, (float)y, stringFormat);
			}
		}
	}

	/// <summary>
	/// Only cells flagged in the mask are printed, using ValueFormatter on the stored offset.
	/// </summary>
	private void DrawValues(double[,] grid, bool[,] cells, Color color, Point origin, Point spacing, Graphics graphics)
	{
		StringFormat stringFormat = new StringFormat()
		{
			Alignment = StringAlignment.Center
		};
		StringFormat stringFormat1 = stringFormat;
		stringFormat1.LineAlignment = StringAlignment.Center;
		for (int i = 0; i < grid.GetLength(0); i++)
		{
			for (int j = 0; j < grid.GetLength(1); j++)
			{
				if (!cells[i, j])
				{
					continue;
				}
				string str = this.ValueFormatter.ToString(grid[i, j]);
				using (SolidBrush solidBrush = new SolidBrush(color))
				{
					int x = origin.X + spacing.X * j;
					int y = origin.Y + spacing.Y * i;
					if (this.ShiftCells)
					{
						x -= spacing.X;
						y -= spacing.Y;
						if (this.CellSize % 2 == 0 || this.PadBorder)
						{
							x--;
							y--;
						}
					}
					using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
					{
						graphics.DrawString(str, font, solidBrush, (float)x, (float)y, stringFormat);
					}
				}
			}
		}
	}

	/// <summary>
	/// The mask limits where gradients are taken. NaN entries mark positions without a gradient and
	/// are skipped. The scale makes a vector of length MaxVectorLength span 30 pixels, and every
	/// arrow is centred on its pixel in the interpolated image shifted by origin.
	/// </summary>
	private void DrawGradientArrows(double[,] grid, Color color, Point origin, Graphics graphics)
	{
		bool[,] mask = this.BuildGradientMask(grid.GetLength(0), grid.GetLength(1), this.occupied);
		GradientInfo gradientInfo = Gradient.Compute(grid, mask);
		double scale = 30 / gradientInfo.MaxVectorLength;
		for (int i = 0; i < gradientInfo.Rows; i++)
		{
			for (int j = 0; j < gradientInfo.Cols; j++)
			{
				if (double.IsNaN(gradientInfo.GradientY[i, j]))
				{
					continue;
				}
				int x = origin.X + j;
				this.DrawArrow(x, origin.Y + i, gradientInfo.GradientX[i, j], gradientInfo.GradientY[i, j], scale, color, graphics);
			}
		}
	}

	/// <summary>
	/// The line runs half the scaled vector back and half forward from (x,y), with a filled arrow
	/// head of 2.7 pixels at the end. Antialiasing is set on the shared Graphics and stays on for
	/// everything drawn afterwards.
	/// </summary>
	private void DrawArrow(int x, int y, double gradientX, double gradientY, double scale, Color color, Graphics graphics)
	{
		using (Pen pen = new Pen(color, 2f))
		{
			pen.EndCap = LineCap.Custom;
			pen.StartCap = LineCap.NoAnchor;
			float width = (float)((double)pen.Width + 0.7);
			float single = width;
			pen.CustomEndCap = new AdjustableArrowCap(width, single, true);
			double halfX = gradientX / 2 * scale;
			double halfY = gradientY / 2 * scale;
			PointF start = new PointF((float)((double)x - halfX), (float)((double)y - halfY));
			PointF end = new PointF((float)((double)x + halfX), (float)((double)y + halfY));
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.DrawLine(pen, start, end);
		}
	}

	/// <summary>
	/// Chooses the interpolated pixels that get gradient arrows. One arrow is placed per 40 pixels
	/// of CellSize: with CellSize 100 there are 2 subdivisions, so points at offsets 0, 33 and 66
	/// on each axis. With ShowGrid on, a cell is skipped unless it and its right and lower
	/// neighbours are occupied. Points on its top or left edge are kept only when the cells beyond
	/// that edge are occupied too, so no arrow lands on a masked gap.
	/// </summary>
	private bool[,] BuildGradientMask(int height, int width, bool[,] cells)
	{
		bool[,] flagArray = new bool[height, width];
		int subdivisions = this.CellSize / 40;
		for (int i = 0; i < cells.GetLength(0) - 1; i++)
		{
			for (int j = 0; j < cells.GetLength(1) - 1; j++)
			{
				if (this.ShowGrid && (!cells[i, j] || !cells[i + 1, j] || !cells[i, j + 1]))
				{
					continue;
				}
				if (this.IsInteriorCell(i, j, cells))
				{
					flagArray[i * this.CellSize, j * this.CellSize] = true;
				}
				if (!this.ShowGrid || cells[i + 1, j + 1])
				{
					for (int k = 0; k < subdivisions + 1; k++)
					{
						if (!this.ShowGrid || k != 0 || i <= 0 || cells[i - 1, j] && cells[i - 1, j + 1])
						{
							for (int l = 0; l < subdivisions + 1; l++)
							{
								if (!this.ShowGrid || l != 0 || j <= 0 || cells[i, j - 1] && cells[i + 1, j - 1])
								{
									int x = (int)((double)(j * this.CellSize) + (double)(l * this.CellSize) / (double)(subdivisions + 1));
									int y = (int)((double)(i * this.CellSize) + (double)(k * this.CellSize) / (double)(subdivisions + 1));
									// The first pixel row and column are excluded, along with any
									// point outside the image.
									if (x > 0 && y > 0 && y < flagArray.GetLength(0) && x < flagArray.GetLength(1))
									{
										flagArray[y, x] = true;
									}
								}
							}
						}
					}
				}
			}
		}
		return flagArray;
	}

	/// <summary>
	/// True only for cells off the outer ring whose own cell and four direct neighbours are all
	/// occupied.
	/// </summary>
	private bool IsInteriorCell(int row, int column, bool[,] cells)
	{
		if (row == 0 || column == 0 || row == cells.GetLength(0) - 1 || column == cells.GetLength(1) - 1)
		{
			return false;
		}
		return cells[row, column] && cells[row - 1, column] && cells[row, column - 1] && cells[row + 1, column] && cells[row, column + 1];
	}

	static MapRenderer()
	{
		MapRenderer.TimeStampHeight = 20;
		MapRenderer.TimeStampGap = 5;
	}
}

/*
 * Holds the settings for rendering an electrode-grid map (color map, interpolation, contour,
 * min/max scaling, grid size and decorations) and derives pixel sizes from them. Most setters
 * raise EvtReset, the auto-scaling setters raise EvtMinMaxAuto, and ScaleFactor raises both
 * EvtReset and EvtScaleFactor, but only while Notify is true. Reset, the DeepCopy overloads and
 * Read turn Notify off while they assign many values, so the individual setters stay silent. The
 * IMapParameter object supplies the defaults, the unit conversion and the text form of Min, Max
 * and ContourInterval, so it must be in place before those values are parsed or converted. Write
 * and Read store the settings as XML under an element named "MapCreatorProperty" followed by the
 * parameter name, and Read rejects any other element name.
 */
using System;
using System.Drawing;
using System.Xml;

using static Branelor.MathTools.Interpolate;

namespace IxvoVex
{
	public class MapCreatorProperty
	{
		#region Events
		/// <summary>
		/// Carries the instance whose settings changed; both EvtReset and EvtScaleFactor pass it.
		/// </summary>
		public class ResetEventArgs : System.EventArgs
		{
			private MapCreatorProperty _property;
			public MapCreatorProperty Property
			{
				get
				{
					return this._property;
				}
				private set
				{
					this._property = value;
				}
			}

			public ResetEventArgs(MapCreatorProperty property)
			{
				this.Property = property;
			}
		}

		/// <summary>
		/// Same shape as ResetEventArgs, but passed only with EvtMinMaxAuto, which MinAuto, MaxAuto
		/// and the two auto-scale mode setters raise.
		/// </summary>
		public class MinMaxAutoEventArgs : System.EventArgs
		{
			private MapCreatorProperty _property;
			public MapCreatorProperty Property
			{
				get
				{
					return this._property;
				}
				private set
				{
					this._property = value;
				}
			}

			public MinMaxAutoEventArgs(MapCreatorProperty property)
			{
				this.Property = property;
			}
		}

		//Event gets thrown when resets occured
		public event Action<ResetEventArgs> EvtReset;
		//Event gets thrown when scale factor is changed
		public event Action<ResetEventArgs> EvtScaleFactor;
		//Event gets thrown when min or max mode changed
		public event Action<MinMaxAutoEventArgs> EvtMinMaxAuto;
		#endregion
		/// <summary>
		/// Gate for all three events. Setters check it after storing the value, so with Notify
		/// false the value still changes but no listener is told. Reset and Read set it to true at
		/// their end without restoring any earlier value.
		/// </summary>
		public bool Notify { get; set; }

		/// <summary>
		/// Format version of the loaded data: 0 on a new instance, the version attribute (or 1 if
		/// absent) after Read, or the source's value after DeepCopy. Write ignores it and emits
		/// CurrentVersion instead.
		/// </summary>
		public int Version { get; private set; }
		/// <summary>
		/// Written as the version attribute by Write; Read stores the attribute but does not
		/// compare it with this value.
		/// </summary>
		static private int CurrentVersion = 5;

		/// <summary>
		/// XML element name. The constructor appends the parameter name and the MapParameter setter
		/// swaps that suffix, so for a parameter named X it reads MapCreatorProperty followed by X.
		/// </summary>
		private string _name = "MapCreatorProperty";

		#region Mapping parameter

		/// <summary>
		/// Min, Max and ContourInterval are parsed, formatted and converted between units through
		/// this object, and Reset takes its defaults from it.
		/// </summary>
		private IMapParameter _mapParameter;
		private enMissingData _missingDataInterpolation;
		private enMissingData _missingChannelInterpolation;
		private en2DResample _mapInterpolation;

		private enMapColor _colorMap;
		private CustomColorMap _customMapColors;
		private bool _colorMapInvert = false;
		private enMapContour _contour;
		private long _contourInterval;
		private enMapArrow _arrow;

		#endregion

		#region Map control

		private int _electrodeGridColumns;
		private int _electrodeGridRows;
		private int _scaleFactor;

		private bool _showElectrodes = false;
		private bool _showElectrodeLabels = false;
		private bool _showElectrodeValues = false;
		private bool _showMinMaxMarkers = false;

		/// <summary>
		/// These initial values hold until the constructor's Reset; Reset sets SizeMode,
		/// DrawBorder, MaskMissingData and DrawOuterRegion again, but not BackColor or
		/// ElectrodeDiameter.
		/// </summary>
		private enSizeMode _sizeMode = enSizeMode.UserDefined;
		private int _electrodeDiameter = 10;
		private bool _drawBorder = true;
		private Color _backcolor = SystemColors.Control;
		private bool _maskMissingData = true;
		private bool _drawOuterRegion = false;
		

		#endregion

		#region Auto Scaling
		//Mode for Min/Max
		private long _min = (long)-1;
		/// <summary>
		/// _min and _max start at -1, but Reset, run from the constructor, replaces them with the
		/// parameter's parsed defaults. The auto flags start true and Reset leaves them untouched.
		/// </summary>
		private bool _autoFlagMin = true;
		private long _max = (long)-1;
		private bool _autoFlagMax = true;
		private enShowTimeStamp _showTimeStamp;
		private enAutoScaleMode _minAutoScaleMode;
		private enAutoScaleMode _maxAutoScaleMode;
		#endregion

		#region Mode 3 Variables
		/// <summary>
		/// Carried through DeepCopy, but no event is raised for it and Write does not emit it.
		/// </summary>
		private long _snapshotTimeStamp;
		private bool _displayMinMaxMarkerOptionInSettingsDialog;
		#endregion

		/// <summary>
		/// Plain setter with no event; Reset does not restore its initial 10.
		/// </summary>
		public int ElectrodeDiameter
		{
			get
			{
				return this._electrodeDiameter;
			}
			set
			{
				this._electrodeDiameter = value;
			}
		}

		public long SnapshotTimeStamp
		{
			get
			{
				return this._snapshotTimeStamp;
			}
			set
			{
				this._snapshotTimeStamp = value;
			}
		}

		/// <summary>
		/// Property for the show time stamp in the mapping.
		/// </summary>
		public enShowTimeStamp ShowTimeStamp
		{
			get { return this._showTimeStamp; }
			set
			{
				this._showTimeStamp = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the current mapping parameter.
		/// </summary>
		public IMapParameter MapParameter { get => this._mapParameter; 
			// Strips the old parameter's name from the end of _name by its length, then appends
			// the new one. This needs _mapParameter to be non-null beforehand, which the
			// constructor ensures. No event is raised here.
			set { this._name = this._name.Remove(this._name.Length - this._mapParameter.Parameter.ToString().Length); 
				this._mapParameter = value;
			this._name += this._mapParameter.Parameter.ToString(); } }

		/// <summary>
		/// Property for the current missing channel strategy
		/// </summary>
		public enMissingData MissingChannelInterpolation
		{
			get
			{
				return this._missingChannelInterpolation;
			}

			set
			{
				this._missingChannelInterpolation = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the current missing data strategy
		/// </summary>
		public enMissingData MissingDataInterpolation
		{
			get
			{
				return this._missingDataInterpolation;
			}

			set
			{
				this._missingDataInterpolation = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the min, in base units (uV)
		/// </summary>
		public long Min
		{
			get
			{
				return this._min;
			}

			set
			{
				this._min = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}
		
		/// <summary>
		/// Property for the min, in current dialog units (uV or C)
		/// </summary>
		public long MinInDlgUnits
		{
			// Converts through the current map parameter in both directions; the setter goes
			// through Min, so it raises EvtReset when Notify is true.
			get { return this._mapParameter.ConvertToDialogUnit(Min); }
			set { Min = this._mapParameter.ConvertFromDialogUnit(value); }
		}

		/// <summary>
		/// Property for the max, in base units (uV)
		/// </summary>
		public long Max
		{
			get
			{
				return this._max;
			}
			set
			{
				this._max = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the max, in current dialog units (uV or C)
		/// </summary>
		public long MaxInDlgUnits
		{
			get { return this._mapParameter.ConvertToDialogUnit(Max); }
			set { Max = this._mapParameter.ConvertFromDialogUnit(value); }
		}

		/// <summary>
		/// Property for the min autoscaling mode.
		/// </summary>
		public enAutoScaleMode MinAutoScaleMode
		{
			get
			{
				return this._minAutoScaleMode;
			}
			set
			{
				this._minAutoScaleMode = value;
				if (Notify)
					this.EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
			}
		}

		/// <summary>
		/// Property for adapting the min value automatically.
		/// </summary>
		public bool MinAuto { 
			get
			{
				return this._autoFlagMin;
			}
			set
			{
				this._autoFlagMin = value;
				if (Notify)
					this.EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the max autoscaling mode.
		/// </summary>
		public enAutoScaleMode MaxAutoScaleMode
		{
			get
			{
				return this._maxAutoScaleMode;
			}
			set
			{
				this._maxAutoScaleMode = value;
				if (Notify)
					this.EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
			}
		}

		/// <summary>
		/// Property for adapting the max value automatically.
		/// </summary>
		public bool MaxAuto {
			get
			{
				return this._autoFlagMax;
			}
			set
			{
				this._autoFlagMax = value;
				if (Notify)
					this.EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
			}
		}

		/// <summary>
		/// Color Maps list
		/// </summary>
		public enMapColor ColorMap
		{
			get
			{
				return this._colorMap;
			}

			set
			{
				this._colorMap = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Custom Color Map.
		/// Free to use if ColorMap != enMapColor.Custom.
		/// </summary>
		public CustomColorMap CustomMapColors { get => this._customMapColors; 
			set 
			{
				this._customMapColors = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property to set whether the colormap should be inverted.
		/// </summary>
		public bool ColorMapInvert
		{
			get
			{
				return this._colorMapInvert;
			}
			set
			{
				this._colorMapInvert = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the current interpolation mode.
		/// </summary>
		public en2DResample MapInterpolation
		{
			get
			{
				return this._mapInterpolation;
			}

			set
			{
				this._mapInterpolation = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the current iso map mode.
		/// </summary>
		public enMapContour Contour
		{
			get
			{
				return this._contour;
			}

			set
			{
				this._contour = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for current iso map interval.
		/// </summary>
		public Int64 ContourInterval
		{
			get
			{
				return this._contourInterval;
			}

			set
			{
				this._contourInterval = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for current arrow type.
		/// </summary>
		public enMapArrow Arrow
		{
			get
			{
				return this._arrow;
			}

			set
			{
				this._arrow = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Calculates the position of the electrode grid.
		/// Note that the calculation does not consider the size of the image returned by MapCreator.DrawMap().
		/// </summary>
		public Rectangle ElectrodeGridCoordinates
		{
			// Offsets the grid by half a ScaleFactor for each of border and outer region. Example:
			// border on, outer region off, ScaleFactor 35 gives shift = 1*35/2 = 17 by integer
			// division, so the default 8 by 8 grid yields (17, 17, 280, 280).
			get
			{
				int shift = 0;
				if (this.DrawBorder)
					shift++;
				if (this.DrawOuterRegion)
					shift++;
				shift = shift * this.ScaleFactor / 2;
				return new Rectangle(shift, shift, ElectrodeGridColumns * ScaleFactor, ElectrodeGridRows * ScaleFactor);
			}
		}

		/// <summary>
		/// Calculates the map width based on channel layout, border, outer region and scaling of the map.
		/// Note that the calculation does not consider variable scaling of the map.
		/// </summary>
		public int MapWidth
		{
			// Adds one ScaleFactor cell each for border and outer region to the column count.
			// Default 8 columns with border: (8+1)*35 = 315.
			get
			{
				int electrodeWidth = this.ElectrodeGridColumns;
				if (this.DrawBorder)
					electrodeWidth++;
				if (this.DrawOuterRegion)
					electrodeWidth++;
				return electrodeWidth * ScaleFactor;
			}
		}

		/// <summary>
		/// Calculates the map height based on channel layout, border, outer region and scaling of the map.
		/// Note that the calculation does not consider variable scaling of the map.
		/// </summary>
		public int MapHeight
		{
			get
			{
				// Height starts from rows minus one, unlike MapWidth, which starts from the full
				// column count. With the defaults (8 rows, border, ScaleFactor 35) this gives
				// (7+1)*35 = 280 before any time stamp.
				int electrodeHeight = ElectrodeGridRows - 1;
				if (this.DrawBorder)
					electrodeHeight++;
				if (this.DrawOuterRegion)
					electrodeHeight++;

				electrodeHeight *= ScaleFactor;

				// A time stamp adds height. With a border, only the part of TimeStampGap plus
				// TimeStampHeight that exceeds ScaleFactor/2 (17 for 35) is added; without a
				// border the full gap plus height is added. For instance, were gap plus height 25,
				// a bordered map grows by 25 - 17 = 8.
				if (this.ShowTimeStamp != enShowTimeStamp.None)
				{
					if (this.DrawBorder)
					{
							if ((this.ScaleFactor/2) < MapRenderer.TimeStampGap + MapRenderer.TimeStampHeight)
								//Draw time stamp into the scaling space 
								electrodeHeight += (MapRenderer.TimeStampGap + MapRenderer.TimeStampHeight - this.ScaleFactor/2)*1;
					} else
					{
						electrodeHeight += (MapRenderer.TimeStampGap + MapRenderer.TimeStampHeight)*1;
					}
				}
				return electrodeHeight;
			}
		}

		/// <summary>
		/// Property for the number of columns in the electrode grid.
		/// </summary>
		public int ElectrodeGridColumns
		{
			get
			{
				return this._electrodeGridColumns;
			}

			set
			{
				this._electrodeGridColumns = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the number of rows in the electrode grid.
		/// </summary>
		public int ElectrodeGridRows
		{
			get
			{
				return this._electrodeGridRows;
			}

			set
			{
				this._electrodeGridRows = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property for the ScaleFactor of the electrode grid.
		/// </summary>
		public int ScaleFactor
		{
			get
			{
				return this._scaleFactor;
			}

			// Raises EvtReset and then EvtScaleFactor, so a listener on both sees two calls for
			// one change.
			set
			{
				this._scaleFactor = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
				if (Notify)
					this.EvtScaleFactor?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property to enable the display of electrodes.
		/// </summary>
		public bool ShowElectrodes
		{
			get
			{
				return this._showElectrodes;
			}
			set 
			{
				this._showElectrodes = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property to enable the display of electrode labels.
		/// </summary>
		public bool ShowElectrodeLabels
		{
			get
			{
				return this._showElectrodeLabels;
			}
			set
			{
				this._showElectrodeLabels = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property to enable the display of electrode values.
		/// </summary>
		public bool ShowElectrodeValues
		{
			get
			{
				return this._showElectrodeValues;
			}
			set
			{
				this._showElectrodeValues = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property to show min and max dots.
		/// </summary>
		public bool ShowMinMaxMarkers
		{
			get
			{
				return this._showMinMaxMarkers;
			}
			set
			{
				this._showMinMaxMarkers = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property to display the option in the MEA Viewer settings dialog
		/// </summary>
		public bool DisplayMinMaxMarkerOptionInSettingsDialog
		{
			// Plain setter with no event. Write and Read skip it, DeepCopy carries it, and Reset
			// sets it to false.
			get
			{
				return this._displayMinMaxMarkerOptionInSettingsDialog;
			}
			set
			{
				this._displayMinMaxMarkerOptionInSettingsDialog = value;
			}
		}

		/// <summary>
		/// Property for a defined sizing mode.
		/// </summary>
		public enSizeMode SizeMode {
			get
			{
				return this._sizeMode;
			}
			set
			{
				this._sizeMode = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// Property to draw a border around the channels
		/// </summary>
		public bool DrawBorder
		{
			get
			{
				return this._drawBorder;
			}
			set
			{
				this._drawBorder = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		public Color BackColor
		{
			get
			{
				return this._backcolor;
			}
			set
			{
				this._backcolor = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		public bool MaskMissingData
		{
			get
			{
				return this._maskMissingData;
			}
			set
			{
				this._maskMissingData = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		public bool DrawOuterRegion
		{
			get
			{
				return this._drawOuterRegion;
			}
			set
			{
				this._drawOuterRegion = value;
				if (Notify)
					this.EvtReset?.Invoke(new ResetEventArgs(this));
			}
		}

		/// <summary>
		/// _mapParameter is created before Reset because Reset reads the parameter kind and its
		/// default values.
		/// </summary>
		public MapCreatorProperty(enMapParameter parameter)
		{
			this._name += parameter.ToString();
			this._mapParameter = IxvoVex.MapParameter.Create(parameter);
			this.Reset(8, 8);
		}

		/// <summary>
		/// Restores defaults for the given grid size with events suppressed, then enables Notify
		/// and raises a single EvtReset. It does not touch MinAuto, MaxAuto, the two auto-scale
		/// modes, ElectrodeDiameter, BackColor, SnapshotTimeStamp or Version, and it replaces
		/// CustomMapColors with a new object instead of clearing the old one.
		/// </summary>
		public void Reset(int electrodesX, int electrodesY)
		{
			this.Notify = false;
			//Plot settings
			this.MissingChannelInterpolation = enMissingData.Anode;
			this.MissingDataInterpolation = enMissingData.Ignore;
			this.ColorMap = enMapColor.Jet;
			this.CustomMapColors = new CustomColorMap();
			// The color map is inverted by default only for the Latency parameter.
			this.ColorMapInvert = MapParameter.Parameter == enMapParameter.Latency;
			this.MapInterpolation = en2DResample.Cubic;
			this.Contour = enMapContour.Off;
			this.Arrow = enMapArrow.Off;
			//Electrode grid setting
			this.ElectrodeGridColumns = electrodesX;
			this.ElectrodeGridRows = electrodesY;
			this.ScaleFactor = 35;
			this.SizeMode = enSizeMode.UserDefined;
			this.ShowElectrodes = true;
			this.ShowElectrodeLabels = false;
			this.ShowElectrodeValues = false;
			this.ShowMinMaxMarkers = false;
			this.DisplayMinMaxMarkerOptionInSettingsDialog = false;
			this.DrawOuterRegion = false;
			this.DrawBorder = true;
			this.MaskMissingData = true;
			//Auto mode settings
			this.Max = this._mapParameter.Parse(this._mapParameter.DefaultMax);
			this.Min = this._mapParameter.Parse(this._mapParameter.DefaultMin);
			this.ContourInterval = this._mapParameter.Parse(this._mapParameter.DefaultContourInterval);
			this.ShowTimeStamp = this._mapParameter.DefaultTimeStamp;
			this.Notify = true;
			this.EvtReset?.Invoke(new ResetEventArgs(this));
		}

		/// <summary>
		/// Copies the settings from property into this instance with events suppressed. Afterwards
		/// EvtReset fires once only if notify is true, and the caller's earlier Notify value is
		/// then restored, so notify affects just this one event.
		/// </summary>
		public void DeepCopy(MapCreatorProperty property, bool notify)
		{
			bool prevNotify = this.Notify;
			this.Notify = false;
			this.Arrow = property.Arrow;
			this.ColorMap = property.ColorMap;
			// The existing CustomColorMap object here receives the values, so this instance keeps
			// its own object reference.
			this.CustomMapColors.DeepCopy(property.CustomMapColors);
			this.ColorMapInvert = property.ColorMapInvert;
			this.Contour = property.Contour;
			this.ContourInterval = property.ContourInterval;
			this.ElectrodeDiameter = property.ElectrodeDiameter;
			this.ElectrodeGridRows = property.ElectrodeGridRows;
			this.ElectrodeGridColumns = property.ElectrodeGridColumns;
			this.MapInterpolation = property.MapInterpolation;
			//The setter will chang the name of the ColormapProperty
			this.MapParameter = property.MapParameter;
			this.Max = property.Max;
			this.MaxAutoScaleMode = property.MaxAutoScaleMode;
			this.MaxAuto = property.MaxAuto;
			// Max is assigned again through the source's dialog-unit value, so the stored Max ends
			// up as ConvertFromDialogUnit(ConvertToDialogUnit(source Max)); the same holds for Min
			// below.
			this.MaxInDlgUnits = property.MaxInDlgUnits;
			this.Min = property.Min;
			this.MinAutoScaleMode = property.MinAutoScaleMode;
			this.MinAuto = property.MinAuto;
			this.MinInDlgUnits = property.MinInDlgUnits;
			this.MissingChannelInterpolation = property.MissingChannelInterpolation;
			this.MissingDataInterpolation = property.MissingDataInterpolation;
			this.ScaleFactor = property.ScaleFactor;
			this.ShowElectrodes = property.ShowElectrodes;
			this.ShowElectrodeLabels = property.ShowElectrodeLabels;
			this.ShowElectrodeValues = property.ShowElectrodeValues;
			this.ShowMinMaxMarkers = property.ShowMinMaxMarkers;
			this.DisplayMinMaxMarkerOptionInSettingsDialog = property.DisplayMinMaxMarkerOptionInSettingsDialog;
			this.ShowTimeStamp = property.ShowTimeStamp;
			this.SizeMode = property.SizeMode;
			this.SnapshotTimeStamp = property.SnapshotTimeStamp;
			this.Version = property.Version;
			this.DrawBorder = property.DrawBorder;
			this.DrawOuterRegion = property.DrawOuterRegion;
			this.MaskMissingData = property.MaskMissingData;
			this.BackColor = property.BackColor;
			this.Notify = notify;
			if (Notify)
				this.EvtReset?.Invoke(new ResetEventArgs(this));
			this.Notify = prevNotify;
		}

		/// <summary>
		/// Builds a new instance for the same parameter, which runs Reset on it, then overwrites
		/// its settings from this one and returns it. Notify is switched off on this instance, not
		/// on the clone; the clone has no subscribers yet, so its setters raise nothing.
		/// </summary>
		public MapCreatorProperty DeepCopy()
		{
			MapCreatorProperty clone = new MapCreatorProperty(this.MapParameter.Parameter);

			bool prevNotify = this.Notify;
			this.Notify = false;
			clone.Arrow = this.Arrow;
			clone.ColorMap = this.ColorMap;
			// As in the other overload, the colors are copied into the CustomColorMap that the
			// clone's Reset created.
			clone.CustomMapColors.DeepCopy(this.CustomMapColors);
			clone.ColorMapInvert = this.ColorMapInvert;
			clone.Contour = this.Contour;
			clone.ContourInterval = this.ContourInterval;
			clone.ElectrodeDiameter = this.ElectrodeDiameter;
			clone.ElectrodeGridRows = this.ElectrodeGridRows;
			clone.ElectrodeGridColumns = this.ElectrodeGridColumns;
			clone.MapInterpolation = this.MapInterpolation;
			//The setter will chang the name of the ColormapProperty
			clone.MapParameter = this.MapParameter;
			clone.Max = this.Max;
			clone.MaxAutoScaleMode = this.MaxAutoScaleMode;
			clone.MaxAuto = this.MaxAuto;
			clone.MaxInDlgUnits = this.MaxInDlgUnits;
			clone.Min = this.Min;
			clone.MinAutoScaleMode = this.MinAutoScaleMode;
			clone.MinAuto = this.MinAuto;
			clone.MinInDlgUnits = this.MinInDlgUnits;
			clone.MissingChannelInterpolation = this.MissingChannelInterpolation;
			clone.MissingDataInterpolation = this.MissingDataInterpolation;
			clone.ScaleFactor = this.ScaleFactor;
			clone.ShowElectrodes = this.ShowElectrodes;
			clone.ShowElectrodeValues = this.ShowElectrodeValues;
			clone.ShowElectrodeLabels = this.ShowElectrodeLabels;
			clone.ShowMinMaxMarkers = this.ShowMinMaxMarkers;
			clone.DisplayMinMaxMarkerOptionInSettingsDialog = this.DisplayMinMaxMarkerOptionInSettingsDialog;
			clone.ShowTimeStamp = this.ShowTimeStamp;
			clone.SizeMode = this.SizeMode;
			clone.SnapshotTimeStamp = this.SnapshotTimeStamp;
			clone.Version = this.Version;
			clone.DrawBorder = this.DrawBorder;
			clone.DrawOuterRegion = this.DrawOuterRegion;
			clone.MaskMissingData = this.MaskMissingData;
			clone.BackColor = this.BackColor;
			this.Notify = prevNotify;
			return clone;
		}

		#region Input / Output   
		/// <summary>
		/// Emits one element named by _name, with a version attribute and one child per setting.
		/// Min, Max and IsomapInterval use the parameter's own text form, so Read can turn them
		/// back with Parse.
		/// </summary>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(_name);
			writer.WriteAttributeString("version", CurrentVersion.ToString());

			writer.WriteElementString("MapParameter", this.MapParameter.Parameter.ToString());
			writer.WriteElementString("MissingDataInterpolation", this.MissingDataInterpolation.ToString());
			writer.WriteElementString("MissingChannelInterpolation", this.MissingChannelInterpolation.ToString());
			writer.WriteElementString("ShowTimeStamp", this.ShowTimeStamp.ToString());
			writer.WriteElementString("Min", this.MapParameter.ToString(this.Min));
			writer.WriteElementString("MinAutoScaleMode", this.MinAutoScaleMode.ToString());
			writer.WriteElementString("MinAuto", this.MinAuto.ToString());
			writer.WriteElementString("Max", this.MapParameter.ToString(this.Max));
			writer.WriteElementString("MaxAutoScaleMode", this.MaxAutoScaleMode.ToString());
			writer.WriteElementString("MaxAuto", this.MaxAuto.ToString());
			writer.WriteElementString("MapInterpolation", this.MapInterpolation.ToString());
			writer.WriteElementString("ColorMap", this.ColorMap.ToString());
			// Custom colors go into a CustomMapColor wrapper element whose content
			// CustomColorMap.Write produces.
			writer.WriteStartElement("CustomMapColor");
			this.CustomMapColors.Write(writer);
			writer.WriteEndElement();
			writer.WriteElementString("ColorMapInvert", this.ColorMapInvert.ToString());
			// The contour mode and interval are stored under the Isomap and IsomapInterval names,
			// which Read matches.
			writer.WriteElementString("Isomap", this.Contour.ToString());
			writer.WriteElementString("IsomapInterval", this.MapParameter.ToString(this.ContourInterval));
			writer.WriteElementString("Arrow", this.Arrow.ToString());
			writer.WriteElementString("Columns", this.ElectrodeGridColumns.ToString());
			writer.WriteElementString("Rows", this.ElectrodeGridRows.ToString());
			writer.WriteElementString("ScaleFactor", this.ScaleFactor.ToString());
			writer.WriteElementString("SizeMode", this.SizeMode.ToString());
			writer.WriteElementString("ShowElectrodes", this.ShowElectrodes.ToString());
			writer.WriteElementString("ShowElectrodeLabels", this.ShowElectrodeLabels.ToString());
			writer.WriteElementString("ShowElectrodeValues", this.ShowElectrodeValues.ToString());
			writer.WriteElementString("ElectrodeDiameter", this.ElectrodeDiameter.ToString());
			// Stored as a signed ARGB integer and restored with Color.FromArgb.
			writer.WriteElementString("BackColor", this.BackColor.ToArgb().ToString());
			writer.WriteElementString("MaskMissingData", this.MaskMissingData.ToString());
			writer.WriteElementString("DrawBorder", this.DrawBorder.ToString());
			writer.WriteElementString("DrawOuterRegion", this.DrawOuterRegion.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the version, then assigns each known child element until the matching end element.
		/// Unknown elements are skipped, and a value that fails Enum.Parse, bool.Parse or
		/// Int32.Parse throws.
		/// </summary>
		public void Read(XmlReader reader)
		{
			this.Notify = false;
			// The node reached by this single Read must be the element named by _name. Since _name
			// includes the parameter, data written for another parameter throws
			// FieldAccessException.
			reader.Read();
			reader.IsStartElement();
			if (_name == reader.Name)
			{
				// A missing version attribute means version 1.
				string xmlAttribute = reader.GetAttribute("version");
				if (xmlAttribute == null)
					this.Version = 1;
				else
					this.Version = Int32.Parse(xmlAttribute);
			}
			else
				throw new System.FieldAccessException("Error reading MapCreatorProperty data.");

			// The loop stops at the end element carrying _name; elements with other names pass
			// through.
			while (reader.Read())
			{
				if (((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == _name)))
					break;
				// Empty elements such as <Min/> are skipped, so their settings keep their current
				// values.
				if (((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement)))
				{
					if ("MapParameter" == reader.Name)
					{
						// Write emits MapParameter before the other values, so the Min, Max and
						// IsomapInterval values that follow are parsed with the newly created
						// parameter.
						enMapParameter p = (enMapParameter) Enum.Parse(typeof(enMapParameter), reader.ReadString());
						this.MapParameter = IxvoVex.MapParameter.Create(p);
					}
					else
						if ("MissingDataInterpolation" == reader.Name)
						this.MissingDataInterpolation = (enMissingData)Enum.Parse(typeof(enMissingData), reader.ReadString());
					else
						if ("MissingChannelInterpolation" == reader.Name)
						this.MissingChannelInterpolation = (enMissingData)Enum.Parse(typeof(enMissingData), reader.ReadString());
					else
						if ("ShowTimeStamp" == reader.Name)
							this.ShowTimeStamp = (enShowTimeStamp) Enum.Parse(typeof(enShowTimeStamp), reader.ReadString());
						else
						if ("Min" == reader.Name)
							this.Min = this.MapParameter.Parse(reader.ReadString());
						else
							if ("MinAutoScaleMode" == reader.Name)
								this.MinAutoScaleMode = (enAutoScaleMode) Enum.Parse(typeof(enAutoScaleMode), reader.ReadString());
							else
							if ("MinAuto" == reader.Name)
								this.MinAuto = bool.Parse(reader.ReadString());
						else
							if ("Max" == reader.Name)
								this.Max = this.MapParameter.Parse(reader.ReadString());
						else
							if ("MaxAutoScaleMode" == reader.Name)
								this.MaxAutoScaleMode = (enAutoScaleMode) Enum.Parse(typeof(enAutoScaleMode), reader.ReadString());
							else
							if ("MaxAuto" == reader.Name)
								this.MaxAuto = bool.Parse(reader.ReadString());
						else
						if ("MapInterpolation" == reader.Name)
							this.MapInterpolation = (en2DResample) Enum.Parse(typeof(en2DResample), reader.ReadString());
						else
						if ("ColorMap" == reader.Name)
							this.ColorMap = (enMapColor) Enum.Parse(typeof(enMapColor), reader.ReadString());
						else
							if ("CustomMapColor" == reader.Name)
							//Note: this is not the name of the map. It defines the list of custom map colors.
							this.CustomMapColors.Read(reader);
						else
							if ("ColorMapInvert" == reader.Name)
							this.ColorMapInvert = bool.Parse(reader.ReadString());
						else
							if ("Isomap" == reader.Name)
							this.Contour = (enMapContour) Enum.Parse(typeof(enMapContour), reader.ReadString());
						else
						if ("IsomapInterval" == reader.Name)
							this.ContourInterval = this.MapParameter.Parse(reader.ReadString());
						else
							if ("Arrow" == reader.Name)
							this.Arrow = (enMapArrow) Enum.Parse(typeof(enMapArrow), reader.ReadString());
						else
							if ("Columns" == reader.Name)
							this.ElectrodeGridColumns = Int32.Parse(reader.ReadString());
						else
							if ("Rows" == reader.Name)
							this.ElectrodeGridRows = Int32.Parse(reader.ReadString());
						else
							if ("ScaleFactor" == reader.Name)
							this.ScaleFactor = Int32.Parse(reader.ReadString());
						else
							if ("SizeMode" == reader.Name)
							this.SizeMode = (enSizeMode) Enum.Parse(typeof(enSizeMode), reader.ReadString());
						else
							if ("ShowElectrodes" == reader.Name)
							this.ShowElectrodes = bool.Parse(reader.ReadString());
						else
						if ("ShowElectrodeLabels" == reader.Name)
							this.ShowElectrodeLabels = bool.Parse(reader.ReadString());
						else
							if ("ShowElectrodeValues" == reader.Name)
							this.ShowElectrodeValues = bool.Parse(reader.ReadString());
						else
						if ("ElectrodeDiameter" == reader.Name)
							this.ElectrodeDiameter = Int32.Parse(reader.ReadString());
						else
						if ("BackColor" == reader.Name)
							this.BackColor = Color.FromArgb(Int32.Parse(reader.ReadString()));
						else
							if ("MaskMissingData" == reader.Name)
							this.MaskMissingData = bool.Parse(reader.ReadString());
						else 
							if ("DrawBorder" == reader.Name)
							this.DrawBorder = bool.Parse(reader.ReadString());
						else
							if ("DrawOuterRegion" == reader.Name)
							this.DrawOuterRegion = bool.Parse(reader.ReadString());
				}
			}
			// Notify is switched on without raising EvtReset, so listeners are not told about the
			// loaded values. If a parse above throws, this line is not reached and Notify stays
			// false.
			this.Notify = true;
		}
		#endregion
	}
}

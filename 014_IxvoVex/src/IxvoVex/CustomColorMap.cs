/*
 * Builds a custom colour palette from an ordered list of colour definitions, and answers palette
 * lookups for that palette or for the shared maps in ColorMaps. Each AddColorDefinition call
 * recomputes the summed Ratio and a minimum-entry count, then resamples all definitions into a
 * 64-entry palette, so Size, Color and ColorPalette see the definitions added so far. Write and
 * Read store the definitions as XML, and Read rebuilds the palette through the same add path.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Color = System.Drawing.Color;

namespace IxvoVex
{
	public class CustomColorMap : ColorMaps
	{
		/// <summary>
		/// Written as the Size attribute; Read parses that attribute but does not keep its value.
		/// </summary>
		private const int _size = 1;
		private const string _name = "CustomColorMap";

		/// <summary>
		/// Fewest entries CreateColorMap accepts: one per constant definition and two per gradient.
		/// </summary>
		private int _numColorDefinitions;
		/// <summary>
		/// Sum of every definition's Ratio; CreateColorMap compares it with the requested size to
		/// choose how to sample.
		/// </summary>
		private int _totalShadesInDefinition;
		private Color[] _colorPalette = new Color[0];
		
		internal List<CustomColorBase> ColorDefinitions { get; private set; }

		public int TotalShadesInDefinition => _totalShadesInDefinition;


		public CustomColorMap()
		{
			ColorDefinitions = new List<CustomColorBase>();
			this._colorPalette = new Color[0];
		}

		public void AddColorDefinition(CustomColorBase colorDefinition)
		{
			ColorDefinitions.Add(colorDefinition);

			_totalShadesInDefinition = 0;
			_numColorDefinitions = 0;
			
			foreach (var cd in ColorDefinitions)
			{
				_totalShadesInDefinition += cd.Ratio;

				if (cd is CustomColorConstant c)
				{
					_numColorDefinitions++;
				}
				else
				{
					if (cd is CustomColorGradient g)
					{
						_numColorDefinitions += 2;
					}
				}
			}

			// Regenerated at 64 entries after each add; the palette is empty when the total Ratio
			// is below 1 or the minimum count exceeds 64.
			_colorPalette = CreateColorMap(64);
		}

		public void ClearColorDefinition()
		{
			ColorDefinitions.Clear();
			_colorPalette = new Color[0];

			_numColorDefinitions = 0;
			_totalShadesInDefinition = 0;
		}

		private Color[] CreateColorMap(int size)
		{
			if (ColorDefinitions.Count == 0)
			{
				return new Color[0];
			}

			if (_totalShadesInDefinition < 1)
			{
				return new Color[0];
			}

			if (size < _numColorDefinitions)
			{
				return new Color[0];
			}

			if (size < 1)
			{
				return new Color[0];
			}

			var mp = new List<Color>();
			// Exact fit: each definition's default palette is concatenated as is.
			if (size == _totalShadesInDefinition)
			{
				foreach (var cd in ColorDefinitions)
				{
					mp.AddRange(cd.GetPalette());
				}
			}
			else if (size > _totalShadesInDefinition)
			{
				// Upsampling: integer division plus one requests more shades than needed, e.g.
				// size 64 and total Ratio 10 give n = 7.
				var n = size/_totalShadesInDefinition + 1;

				var tmp = new List<Color>();
				foreach (var cd in ColorDefinitions)
				{
					tmp.AddRange(cd.GetPalette(n));
				}

				// Resamples the oversized list by rounding i * df, e.g. 70 gathered colours give
				// df ≈ 1.094, and i = 63 reads index 69.
				var df = tmp.Count/(double) size;
				for (var i = 0; i < size; i++)
				{
					var k = i * df;
					var h = Math.Round(k, MidpointRounding.AwayFromZero);
					var j = (int) h;
					mp.Add(tmp[j]);
				}
			}
			else
			{
				// Downsampling picks evenly spaced entries, e.g. total 100 and size 64 give a step
				// of 1.5625, so i = 63 reads index 98.
				var chunkSize = _totalShadesInDefinition/(double) size;
				var source = new List<Color>();
				foreach (var cd in ColorDefinitions)
				{
					source.AddRange(cd.GetPalette());
				}

				for (var i = 0; i < size; i++)
				{
					var index = (int) Math.Round(i * chunkSize, MidpointRounding.AwayFromZero);
					mp.Add(source[index]);
				}
			}

			return mp.ToArray();
		}

		public void DeepCopy(CustomColorMap customColors)
		{
			// Replays each definition through AddColorDefinition so the totals and the palette are
			// rebuilt.
			ClearColorDefinition();
			foreach (var colorDefinition in customColors.ColorDefinitions)
			{
				AddColorDefinition(colorDefinition);
			}
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(_name);
			{
				writer.WriteAttributeString("Size", _size.ToString());
				writer.WriteAttributeString("NumElements", ColorDefinitions.Count.ToString());

				foreach (var colorDefinition in ColorDefinitions)
				{
					colorDefinition.Write(writer);
				}
			}
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			try
			{
				// Advances one node first, so the reader must sit just before the CustomColorMap
				// element.
				reader.Read();
				if (!reader.IsStartElement(_name))
				{
					throw new FieldAccessException("Could not read CustomColorSection.");
				}

				// Only validates the attribute: a missing or non-numeric Size throws, and the
				// value is discarded.
				int.Parse(reader.GetAttribute("Size"));

				ClearColorDefinition();

				var num = int.Parse(reader.GetAttribute("NumElements"));
				for (var i = 0; i < num; i++)
				{
					// Each add rebuilds the palette, so after the loop it reflects all NumElements
					// definitions.
					var colorDefinition = CustomColorBase.CreateFromFile(reader);
					AddColorDefinition(colorDefinition);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		#region Defintion from ColorMaps

		public int Size(enMapColor type)
		{
			int size = 0;

			switch (type)
			{
				case enMapColor.CUSTOM:
					// For CUSTOM this is the generated palette's length, 0 when it is empty;
					// unknown built-in types also give 0.
					size = _colorPalette.Length;
					break;
				default:
					if (ColorMaps.maps.ContainsKey(type))
					{
						size = ColorMaps.maps[type].Length;
					}
					break;
			}
			return size;
		}

		public Color Color(enMapColor type, bool inverted, int index)
		{
			// Returned for a non-custom type that is absent from ColorMaps.maps.
			var color = System.Drawing.Color.Transparent;

			switch (type)
			{
				case enMapColor.CUSTOM:
					// Inverted reads from the end, so index 0 gives the last colour; index must
					// lie in 0..Size(type)-1.
					color = inverted ? _colorPalette[_colorPalette.Length - 1 - index] : _colorPalette[index];
					break;
				default:
					if (ColorMaps.maps.ContainsKey(type))
					{
						color = inverted ? ColorMaps.maps[type][ColorMaps.maps[type].Length - 1 - index] 
										 : ColorMaps.maps[type][index];
					}
					break;
			}
			return color;
		}

		public List<Color> ColorPalette(enMapColor type, bool inverted)
		{
			var clrs = new List<Color>();

			switch (type)
			{
				case enMapColor.CUSTOM:
					// Builds through Color so that inversion follows the same rule; unknown
					// non-custom types yield an empty list.
					for (var i = 0; i < Size(type); i++)
					{
						clrs.Add(Color(type, inverted, i));
					}
					break;
				default:
					if (ColorMaps.maps.ContainsKey(type))
					{
						return ColorMaps.ColorPalette(type, inverted);
					}
					break;
			}

			return clrs;
		}

		#endregion
	}
}

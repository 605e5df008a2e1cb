/*
 * Builds a legend bitmap for a color map: a vertical color bar with ticks and value labels beside
 * it. Create collects the labels in a dictionary keyed by rounded value: the minimum, then for
 * custom maps each boundary between color definitions except the last, then the maximum. It sizes
 * the bitmap from the widest label and fills the background, then DrawColorRectangle paints the
 * bar and DrawLegend places ticks linearly in the keys, with the smallest key at the bottom.
 */
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace IxvoVex
{
    /// <summary>
    /// Defines a Color Map Legend Class to build a Color Map Legend
    /// </summary>
    public static class ColorMapLegend
    {
        /// <summary>
        /// Left top corner of the Color Map Rectangle
        /// </summary>
        const int ColorMapStartX = 5;

        /// <summary>
        /// The width of Color Map
        /// </summary>
        const int ColorMapWidth = 20;

        /// <summary>
        /// Create a Color Map Legend Bitmap
        /// </summary>
        public static Bitmap Create(MapCreatorProperty property)
        {
            // Keys are the value positions used to place ticks, and values are the label text.
            // Dictionary.Add throws on a repeated key, so each insert below must rule out a key
            // that is already present.
            Dictionary<long, string> legendValuesDictionary = new Dictionary<long, string>();
            legendValuesDictionary.Add(property.Min, ToString(property.Min, property.MapParameter));

            switch (property.ColorMap)
            {
            case enMapColor.Custom:

                // This is the value span per shade. Example: Min 0, Max 100 and 10 total shades
                // give 10.0, so a definition with Ratio 4 advances the running value by 40.
                var pixelIncrement = (double)(property.Max - property.Min) / property.CustomMapColors.TotalShadesInDefinition;

                double currentValue = property.Min;
                // The last definition is skipped, because the top label comes from the Max entry
                // added after the switch.
                for (int i = 0; i < property.CustomMapColors.ColorDefinitions.Count - 1; i++)
                {
                    currentValue += property.CustomMapColors.ColorDefinitions[i].Ratio * pixelIncrement;
                    // The key is rounded while the label uses the unrounded currentValue, so 39.6
                    // is placed at 40 but labelled from 39.6. Boundaries that round to the same
                    // key keep only the first label.
                    long range = (long)Math.Round(currentValue, MidpointRounding.AwayFromZero);
                    if (!legendValuesDictionary.ContainsKey(range))
                    {
						legendValuesDictionary.Add(range, ToString(currentValue, property.MapParameter));
                    }
                }

                break;
            }

            //add last definition
            if (property.Max == property.Min)
            {
                // When Min equals Max, the Max key already exists from the Min insert. Max + 1
                // avoids the duplicate-key exception and keeps DrawLegend's key range nonzero,
                // while the label still shows Max.
                legendValuesDictionary.Add(property.Max + 1, ToString(property.Max, property.MapParameter));
            }
            else
            {
				legendValuesDictionary.Add(property.Max, ToString(property.Max, property.MapParameter));
            }

            int legendTextWidth = 0;
            Size textSize = new Size(Int32.MaxValue, Int32.MaxValue);
            Font fontLegend = new Font(FontFamily.GenericSansSerif, 10);
            // Finds the widest label, measured with the same 10-point font that DrawLegend draws
            // with, so the measured width fits the drawn text.
            foreach (var text in legendValuesDictionary.Values)
            {
                textSize = TextRenderer.MeasureText(text, fontLegend, textSize);
                int actualLegendTextWidth = textSize.Width;
                if (actualLegendTextWidth > legendTextWidth)
                {
                    legendTextWidth = actualLegendTextWidth;
                }
            }
            fontLegend.Dispose();

            // The bar spans x 5 to 25 and the ticks reach x 30, where the text starts, so the
            // width is 30 plus the widest label plus a 5-pixel right margin.
            int width2 = 30 + legendTextWidth + 5;
            int height = property.MapHeight;

            // The bar keeps a 5-pixel margin at the top and bottom, so a MapHeight of 200 gives a
            // 190-pixel bar starting at y 5. The text area shares that height so the ticks line up
            // with the bar.
            Rectangle colorRectangle = new Rectangle(ColorMapStartX, ColorMapStartX, ColorMapWidth, height - ColorMapStartX * 2);
            Rectangle legendTextRectangle = new Rectangle(ColorMapStartX + ColorMapWidth, ColorMapStartX, legendTextWidth, colorRectangle.Height);

            // The bitmap is returned undisposed, so the caller owns it.
            Bitmap bitmap = new Bitmap(width2, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                using (SolidBrush backBrush = new SolidBrush(property.BackColor)) { g.FillRectangle(backBrush, new Rectangle(0, 0, width2, height)); }

                DrawColorRectangle(property.CustomMapColors.ColorPalette(property.ColorMap, property.ColorMapInvert), colorRectangle.Location, colorRectangle.Size, g);
                DrawLegend(legendValuesDictionary, legendTextRectangle.Location, legendTextRectangle.Size, g);
            }
            return bitmap;
        }

        /// <summary>
        /// Paint the color map 
        /// </summary>
        /// <param name="colorMapPalette">Color Map Palette to Paint</param>
        /// <param name="startPoint">Start Point Of Paint</param>
        /// <param name="mapSize">Size of Paint</param>
        /// <param name="graphics">Graphics where paint is performed</param>
        private static void DrawColorRectangle(List<Color> colorMapPalette, Point startPoint, Size mapSize, Graphics graphics)
        {
            int i = colorMapPalette.Count;
            if (i > 0)
            {
                for (int j = mapSize.Height - 1; j >= 0; j--)
                {
                    // Row j maps so that the bottom row takes palette[0] and the top row takes the
                    // last entry. Example: with height 190 and 64 colors, j 189 gives 0, j 0 gives
                    // 63, and j 94 gives 95*63/189 = 31.67, rounded to 32.
                    int colorMapOffset = (int)Math.Round((double)(mapSize.Height - 1 - j) * (colorMapPalette.Count - 1) / (mapSize.Height - 1), MidpointRounding.AwayFromZero);
                    Pen pen = new Pen(colorMapPalette[colorMapOffset], 1);
                    graphics.DrawLine(pen, new Point(startPoint.X, startPoint.Y + j), new Point(startPoint.X + mapSize.Width, startPoint.Y + j));
                    pen.Dispose();
                }
            }
        }

        /// <summary>
        /// Paint the legend ticks and values
        /// </summary>
        /// <param name="legendValuesDictionary">Legend values by position</param>
        /// <param name="startPoint">Start Point Of Paint</param>
        /// <param name="mapSize">Size of Paint</param>
        /// <param name="graphics">Graphics where paint is performed</param>
        private static void DrawLegend(Dictionary<long, string> legendValuesDictionary, Point startPoint, Size mapSize, Graphics graphics)
        {
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;

            var difference = legendValuesDictionary.Keys.Max() - legendValuesDictionary.Keys.Min();
            SolidBrush solidBrush = new SolidBrush(Color.Black);
            Pen pen = new Pen(Color.Black, 1);
            Font fontLabel = new Font(FontFamily.GenericSansSerif, 10);

            // Placement depends only on each key, so the dictionary's enumeration order does not
            // matter.
            foreach (var legendValue in legendValuesDictionary)
            {
                int tickx = startPoint.X;
                // The smallest key lands on the bottom row and the largest on the top. Example:
                // with Y 5, height 190 and keys 0 to 100, key 40 gives 5 + 189 - 1.89*40 = 118.4,
                // rounded to 118.
                int ticky = (int)Math.Round(startPoint.Y + (mapSize.Height - 1) - ((double)mapSize.Height - 1) / difference * (legendValue.Key - legendValuesDictionary.Keys.Min()), MidpointRounding.AwayFromZero);

                graphics.DrawLine(pen, new Point(tickx + 1, ticky), new Point(tickx + ColorMapWidth / 4, ticky));
                tickx += ColorMapWidth / 4;

                // Text starts where the tick ends, and LineAlignment Center centers it vertically
                // on the tick row.
                graphics.DrawString(legendValue.Value, fontLabel, solidBrush, tickx, ticky, sf);
            }
            fontLabel.Dispose();
            pen.Dispose();
            solidBrush.Dispose();
            sf.Dispose();
        }

        private static string ToString(double value, IMapParameter property)
        {
            // Temperature labels go through the two-argument overload with a fixed string, and
            // every other parameter uses the one-argument form.
            if(property.Parameter == enMapParameter.Temperature)
            {
                return property.ToString(value, "Mapping.2054");
            }
            else
            {
                return property.ToString(value);
            }
        }
    }
}

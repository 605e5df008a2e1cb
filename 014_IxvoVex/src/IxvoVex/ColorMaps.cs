/*
 * Holds four fixed color tables of 64 entries each and registers them in a static dictionary keyed
 * by enMapColor. Size reports a table's length, Color reads one entry either forward or reversed,
 * and ColorPalette calls both to copy a whole table into a new list. A type with no table, such as
 * enMapColor.Custom, gives size 0, a transparent color and an empty palette. All state is static,
 * set once when the type initializes, and only read afterwards by the members shown.
 */
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace IxvoVex
{
    /// <summary>
    /// Defines a ColorMaps class to get a common Color Map
    /// </summary>
    public class ColorMaps
    {
        /// <summary>
        /// Static field initializers run in textual order, so these four tables must stay declared
        /// above the maps dictionary. If they moved below it, the dictionary would capture null
        /// references. Index 0 is the first entry listed, and consecutive entries change each
        /// channel in small steps, so neighbouring indices give close colors.
        /// </summary>
        static Color[] jet = new Color[]
	    {
		    System.Drawing.Color.FromArgb(0,   0,   143),
		    System.Drawing.Color.FromArgb(0,   0,   159),
		    System.Drawing.Color.FromArgb(0,   0,   175),
		    System.Drawing.Color.FromArgb(0,   0,   191),
		    System.Drawing.Color.FromArgb(0,   0,   207),
		    System.Drawing.Color.FromArgb(0,   0,   223),
		    System.Drawing.Color.FromArgb(0,   0,   239),
		    System.Drawing.Color.FromArgb(0,   0,   255),
		    System.Drawing.Color.FromArgb(0,   16,  255),
		    System.Drawing.Color.FromArgb(0,   32,  255),
		    System.Drawing.Color.FromArgb(0,   48,  255),
		    System.Drawing.Color.FromArgb(0,   64,  255),
		    System.Drawing.Color.FromArgb(0,   80,  255),
		    System.Drawing.Color.FromArgb(0,   96,  255),
		    System.Drawing.Color.FromArgb(0,   112, 255),
		    System.Drawing.Color.FromArgb(0,   128, 255),
		    System.Drawing.Color.FromArgb(0,   143, 255),
		    System.Drawing.Color.FromArgb(0,   159, 255),
		    System.Drawing.Color.FromArgb(0,   175, 255),
		    System.Drawing.Color.FromArgb(0,   191, 255),
		    System.Drawing.Color.FromArgb(0,   207, 255),
		    System.Drawing.Color.FromArgb(0,   223, 255),
		    System.Drawing.Color.FromArgb(0,   239, 255),
		    System.Drawing.Color.FromArgb(0,   255, 255),
		    System.Drawing.Color.FromArgb(16,  255, 255),
		    System.Drawing.Color.FromArgb(32,  255, 239),
		    System.Drawing.Color.FromArgb(48,  255, 223),
		    System.Drawing.Color.FromArgb(64,  255, 207),
		    System.Drawing.Color.FromArgb(80,  255, 191),
		    System.Drawing.Color.FromArgb(96,  255, 175),
		    System.Drawing.Color.FromArgb(112, 255, 159),
		    System.Drawing.Color.FromArgb(128, 255, 143),
		    System.Drawing.Color.FromArgb(143, 255, 128),
		    System.Drawing.Color.FromArgb(159, 255, 112),
		    System.Drawing.Color.FromArgb(175, 255, 96),
		    System.Drawing.Color.FromArgb(191, 255, 80),
		    System.Drawing.Color.FromArgb(207, 255, 64),
		    System.Drawing.Color.FromArgb(223, 255, 48),
		    System.Drawing.Color.FromArgb(239, 255, 32),
		    System.Drawing.Color.FromArgb(255, 255, 16),
		    System.Drawing.Color.FromArgb(255, 255, 0),
		    System.Drawing.Color.FromArgb(255, 239, 0),
		    System.Drawing.Color.FromArgb(255, 223, 0),
		    System.Drawing.Color.FromArgb(255, 207, 0),
		    System.Drawing.Color.FromArgb(255, 191, 0),
		    System.Drawing.Color.FromArgb(255, 175, 0),
		    System.Drawing.Color.FromArgb(255, 159, 0),
		    System.Drawing.Color.FromArgb(255, 143, 0),
		    System.Drawing.Color.FromArgb(255, 128, 0),
		    System.Drawing.Color.FromArgb(255, 112, 0),
		    System.Drawing.Color.FromArgb(255, 96,  0),
		    System.Drawing.Color.FromArgb(255, 80,  0),
		    System.Drawing.Color.FromArgb(255, 64,  0),
		    System.Drawing.Color.FromArgb(255, 48,  0),
		    System.Drawing.Color.FromArgb(255, 32,  0),
		    System.Drawing.Color.FromArgb(255, 16,  0),
		    System.Drawing.Color.FromArgb(255, 0,   0),
		    System.Drawing.Color.FromArgb(239, 0,   0),
		    System.Drawing.Color.FromArgb(223, 0,   0),
		    System.Drawing.Color.FromArgb(207, 0,   0),
		    System.Drawing.Color.FromArgb(191, 0,   0),
		    System.Drawing.Color.FromArgb(175, 0,   0),
		    System.Drawing.Color.FromArgb(159, 0,   0),
		    System.Drawing.Color.FromArgb(143, 0,   0),
	    };
        /// <summary>
        /// Like the other tables, this one holds 64 entries, so valid indices run from 0 to 63. Red
        /// rises first, then green, then blue, and every channel only grows from one entry to the
        /// next.
        /// </summary>
        static Color[] hot = new Color[]
	    {
		    System.Drawing.Color.FromArgb(11,  0,   0),
		    System.Drawing.Color.FromArgb(21,  0,   0),
		    System.Drawing.Color.FromArgb(32,  0,   0),
		    System.Drawing.Color.FromArgb(43,  0,   0),
		    System.Drawing.Color.FromArgb(53,  0,   0),
		    System.Drawing.Color.FromArgb(64,  0,   0),
		    System.Drawing.Color.FromArgb(74,  0,   0),
		    System.Drawing.Color.FromArgb(85,  0,   0),
		    System.Drawing.Color.FromArgb(96,  0,   0),
		    System.Drawing.Color.FromArgb(106, 0,   0),
		    System.Drawing.Color.FromArgb(117, 0,   0),
		    System.Drawing.Color.FromArgb(128, 0,   0),
		    System.Drawing.Color.FromArgb(138, 0,   0),
		    System.Drawing.Color.FromArgb(149, 0,   0),
		    System.Drawing.Color.FromArgb(159, 0,   0),
		    System.Drawing.Color.FromArgb(170, 0,   0),
		    System.Drawing.Color.FromArgb(181, 0,   0),
		    System.Drawing.Color.FromArgb(191, 0,   0),
		    System.Drawing.Color.FromArgb(202, 0,   0),
		    System.Drawing.Color.FromArgb(213, 0,   0),
		    System.Drawing.Color.FromArgb(223, 0,   0),
		    System.Drawing.Color.FromArgb(234, 0,   0),
		    System.Drawing.Color.FromArgb(244, 0,   0),
		    System.Drawing.Color.FromArgb(255, 0,   0),
		    System.Drawing.Color.FromArgb(255, 11,  0),
		    System.Drawing.Color.FromArgb(255, 21,  0),
		    System.Drawing.Color.FromArgb(255, 32,  0),
		    System.Drawing.Color.FromArgb(255, 43,  0),
		    System.Drawing.Color.FromArgb(255, 53,  0),
		    System.Drawing.Color.FromArgb(255, 64,  0),
		    System.Drawing.Color.FromArgb(255, 74,  0),
		    System.Drawing.Color.FromArgb(255, 85,  0),
		    System.Drawing.Color.FromArgb(255, 96,  0),
		    System.Drawing.Color.FromArgb(255, 106, 0),
		    System.Drawing.Color.FromArgb(255, 117, 0),
		    System.Drawing.Color.FromArgb(255, 128, 0),
		    System.Drawing.Color.FromArgb(255, 138, 0),
		    System.Drawing.Color.FromArgb(255, 149, 0),
		    System.Drawing.Color.FromArgb(255, 159, 0),
		    System.Drawing.Color.FromArgb(255, 170, 0),
		    System.Drawing.Color.FromArgb(255, 181, 0),
		    System.Drawing.Color.FromArgb(255, 191, 0),
		    System.Drawing.Color.FromArgb(255, 202, 0),
		    System.Drawing.Color.FromArgb(255, 213, 0),
		    System.Drawing.Color.FromArgb(255, 223, 0),
		    System.Drawing.Color.FromArgb(255, 234, 0),
		    System.Drawing.Color.FromArgb(255, 244, 0),
		    System.Drawing.Color.FromArgb(255, 255, 0),
		    System.Drawing.Color.FromArgb(255, 255, 16),
		    System.Drawing.Color.FromArgb(255, 255, 32),
		    System.Drawing.Color.FromArgb(255, 255, 48),
		    System.Drawing.Color.FromArgb(255, 255, 64),
		    System.Drawing.Color.FromArgb(255, 255, 80),
		    System.Drawing.Color.FromArgb(255, 255, 96),
		    System.Drawing.Color.FromArgb(255, 255, 112),
		    System.Drawing.Color.FromArgb(255, 255, 128),
		    System.Drawing.Color.FromArgb(255, 255, 143),
		    System.Drawing.Color.FromArgb(255, 255, 159),
		    System.Drawing.Color.FromArgb(255, 255, 175),
		    System.Drawing.Color.FromArgb(255, 255, 191),
		    System.Drawing.Color.FromArgb(255, 255, 207),
		    System.Drawing.Color.FromArgb(255, 255, 223),
		    System.Drawing.Color.FromArgb(255, 255, 239),
		    System.Drawing.Color.FromArgb(255, 255, 255),
	    };
        /// <summary>
        /// This table holds 64 entries. Red rises from 0 to 255 while green falls by the same
        /// amount and blue stays at 255, so the red and green values of each entry sum to 255.
        /// </summary>
        static Color[] cool = new Color[]
	    {
		    System.Drawing.Color.FromArgb(0,   255, 255),
		    System.Drawing.Color.FromArgb(4,   251, 255),
		    System.Drawing.Color.FromArgb(8,   247, 255),
		    System.Drawing.Color.FromArgb(12,  243, 255),
		    System.Drawing.Color.FromArgb(16,  239, 255),
		    System.Drawing.Color.FromArgb(20,  235, 255),
		    System.Drawing.Color.FromArgb(24,  231, 255),
		    System.Drawing.Color.FromArgb(28,  227, 255),
		    System.Drawing.Color.FromArgb(32,  223, 255),
		    System.Drawing.Color.FromArgb(36,  219, 255),
		    System.Drawing.Color.FromArgb(40,  215, 255),
		    System.Drawing.Color.FromArgb(45,  210, 255),
		    System.Drawing.Color.FromArgb(49,  206, 255),
		    System.Drawing.Color.FromArgb(53,  202, 255),
		    System.Drawing.Color.FromArgb(57,  198, 255),
		    System.Drawing.Color.FromArgb(61,  194, 255),
		    System.Drawing.Color.FromArgb(65,  190, 255),
		    System.Drawing.Color.FromArgb(69,  186, 255),
		    System.Drawing.Color.FromArgb(73,  182, 255),
		    System.Drawing.Color.FromArgb(77,  178, 255),
		    System.Drawing.Color.FromArgb(81,  174, 255),
		    System.Drawing.Color.FromArgb(85,  170, 255),
		    System.Drawing.Color.FromArgb(89,  166, 255),
		    System.Drawing.Color.FromArgb(93,  162, 255),
		    System.Drawing.Color.FromArgb(97,  158, 255),
		    System.Drawing.Color.FromArgb(101, 154, 255),
		    System.Drawing.Color.FromArgb(105, 150, 255),
		    System.Drawing.Color.FromArgb(109, 146, 255),
		    System.Drawing.Color.FromArgb(113, 142, 255),
		    System.Drawing.Color.FromArgb(117, 138, 255),
		    System.Drawing.Color.FromArgb(121, 134, 255),
		    System.Drawing.Color.FromArgb(125, 130, 255),
		    System.Drawing.Color.FromArgb(130, 125, 255),
		    System.Drawing.Color.FromArgb(134, 121, 255),
		    System.Drawing.Color.FromArgb(138, 117, 255),
		    System.Drawing.Color.FromArgb(142, 113, 255),
		    System.Drawing.Color.FromArgb(146, 109, 255),
		    System.Drawing.Color.FromArgb(150, 105, 255),
		    System.Drawing.Color.FromArgb(154, 101, 255),
		    System.Drawing.Color.FromArgb(158, 97,  255),
		    System.Drawing.Color.FromArgb(162, 93,  255),
		    System.Drawing.Color.FromArgb(166, 89,  255),
		    System.Drawing.Color.FromArgb(170, 85,  255),
		    System.Drawing.Color.FromArgb(174, 81,  255),
		    System.Drawing.Color.FromArgb(178, 77,  255),
		    System.Drawing.Color.FromArgb(182, 73,  255),
		    System.Drawing.Color.FromArgb(186, 69,  255),
		    System.Drawing.Color.FromArgb(190, 65,  255),
		    System.Drawing.Color.FromArgb(194, 61,  255),
		    System.Drawing.Color.FromArgb(198, 57,  255),
		    System.Drawing.Color.FromArgb(202, 53,  255),
		    System.Drawing.Color.FromArgb(206, 49,  255),
		    System.Drawing.Color.FromArgb(210, 45,  255),
		    System.Drawing.Color.FromArgb(215, 40,  255),
		    System.Drawing.Color.FromArgb(219, 36,  255),
		    System.Drawing.Color.FromArgb(223, 32,  255),
		    System.Drawing.Color.FromArgb(227, 28,  255),
		    System.Drawing.Color.FromArgb(231, 24,  255),
		    System.Drawing.Color.FromArgb(235, 20,  255),
		    System.Drawing.Color.FromArgb(239, 16,  255),
		    System.Drawing.Color.FromArgb(243, 12,  255),
		    System.Drawing.Color.FromArgb(247, 8,   255),
		    System.Drawing.Color.FromArgb(251, 4,   255),
		    System.Drawing.Color.FromArgb(255, 0,   255),
	    };
        /// <summary>
        /// This table holds 64 entries with all three channels equal, rising from 0 to 255 in steps
        /// of 4 or 5. With inverted set, Color reads it from 255 down to 0.
        /// </summary>
        static Color[] gray = new Color[]
	    {
		    System.Drawing.Color.FromArgb(0  , 0  , 0),
		    System.Drawing.Color.FromArgb(4  , 4  , 4),
		    System.Drawing.Color.FromArgb(8  , 8  , 8),
		    System.Drawing.Color.FromArgb(12 , 12 , 12),
		    System.Drawing.Color.FromArgb(16 , 16 , 16),
		    System.Drawing.Color.FromArgb(20 , 20 , 20),
		    System.Drawing.Color.FromArgb(24 , 24 , 24),
		    System.Drawing.Color.FromArgb(28 , 28 , 28),
		    System.Drawing.Color.FromArgb(32 , 32 , 32),
		    System.Drawing.Color.FromArgb(36 , 36 , 36),
		    System.Drawing.Color.FromArgb(40 , 40 , 40),
		    System.Drawing.Color.FromArgb(45 , 45 , 45),
		    System.Drawing.Color.FromArgb(49 , 49 , 49),
		    System.Drawing.Color.FromArgb(53 , 53 , 53),
		    System.Drawing.Color.FromArgb(57 , 57 , 57),
		    System.Drawing.Color.FromArgb(61 , 61 , 61),
		    System.Drawing.Color.FromArgb(65 , 65 , 65),
		    System.Drawing.Color.FromArgb(69 , 69 , 69),
		    System.Drawing.Color.FromArgb(73 , 73 , 73),
		    System.Drawing.Color.FromArgb(77 , 77 , 77),
		    System.Drawing.Color.FromArgb(81 , 81 , 81),
		    System.Drawing.Color.FromArgb(85 , 85 , 85),
		    System.Drawing.Color.FromArgb(89 , 89 , 89),
		    System.Drawing.Color.FromArgb(93 , 93 , 93),
		    System.Drawing.Color.FromArgb(97 , 97 , 97),
		    System.Drawing.Color.FromArgb(101, 101, 101),
		    System.Drawing.Color.FromArgb(105, 105, 105),
		    System.Drawing.Color.FromArgb(109, 109, 109),
		    System.Drawing.Color.FromArgb(113, 113, 113),
		    System.Drawing.Color.FromArgb(117, 117, 117),
		    System.Drawing.Color.FromArgb(121, 121, 121),
		    System.Drawing.Color.FromArgb(125, 125, 125),
		    System.Drawing.Color.FromArgb(130, 130, 130),
		    System.Drawing.Color.FromArgb(134, 134, 134),
		    System.Drawing.Color.FromArgb(138, 138, 138),
		    System.Drawing.Color.FromArgb(142, 142, 142),
		    System.Drawing.Color.FromArgb(146, 146, 146),
		    System.Drawing.Color.FromArgb(150, 150, 150),
		    System.Drawing.Color.FromArgb(154, 154, 154),
		    System.Drawing.Color.FromArgb(158, 158, 158),
		    System.Drawing.Color.FromArgb(162, 162, 162),
		    System.Drawing.Color.FromArgb(166, 166, 166),
		    System.Drawing.Color.FromArgb(170, 170, 170),
		    System.Drawing.Color.FromArgb(174, 174, 174),
		    System.Drawing.Color.FromArgb(178, 178, 178),
		    System.Drawing.Color.FromArgb(182, 182, 182),
		    System.Drawing.Color.FromArgb(186, 186, 186),
		    System.Drawing.Color.FromArgb(190, 190, 190),
		    System.Drawing.Color.FromArgb(194, 194, 194),
		    System.Drawing.Color.FromArgb(198, 198, 198),
		    System.Drawing.Color.FromArgb(202, 202, 202),
		    System.Drawing.Color.FromArgb(206, 206, 206),
		    System.Drawing.Color.FromArgb(210, 210, 210),
		    System.Drawing.Color.FromArgb(215, 215, 215),
		    System.Drawing.Color.FromArgb(219, 219, 219),
		    System.Drawing.Color.FromArgb(223, 223, 223),
		    System.Drawing.Color.FromArgb(227, 227, 227),
		    System.Drawing.Color.FromArgb(231, 231, 231),
		    System.Drawing.Color.FromArgb(235, 235, 235),
		    System.Drawing.Color.FromArgb(239, 239, 239),
		    System.Drawing.Color.FromArgb(243, 243, 243),
		    System.Drawing.Color.FromArgb(247, 247, 247),
		    System.Drawing.Color.FromArgb(251, 251, 251),
		    System.Drawing.Color.FromArgb(255, 255, 255),
	    };

        /// Construct of a map
        protected static readonly Dictionary<enMapColor, Color[]> maps = new Dictionary<enMapColor, Color[]>
	    {
		    { enMapColor.Cool, cool },
		    { enMapColor.Gray, gray },
		    { enMapColor.Hot,  hot },
		    { enMapColor.Jet,  jet },
	    };

        // static access by map type
        public static int Size(enMapColor type)
        {
            // Zero is the answer for any type without a table. ColorPalette relies on this to
            // produce an empty list instead of throwing.
            var result = 0;
            // ContainsKey is checked before indexing because the dictionary indexer throws
            // KeyNotFoundException for a missing key, and enMapColor has at least one value,
            // Custom, that is not registered here.
            if (maps.ContainsKey(type))
                result = maps[type].Length;
            // For every registered type the result is 64, since each table holds 64 entries.
            return result;
        }

        // static access by map type
        public static Color Color(enMapColor type, bool inverted, int index)
        {
            // The name is qualified in full because, inside this class, the simple name Color in
            // an expression refers to this method, not to the System.Drawing type. Transparent is
            // the result for an unregistered type.
            Color result = System.Drawing.Color.Transparent;

            // Only registered types are read. The index is not range-checked, so a value outside 0
            // to Length - 1 makes the array access throw IndexOutOfRangeException.
            if (maps.ContainsKey(type))
            {
                // Inverted reads mirror the index from the end. Example: with 64 entries, index 0
                // reads entry 63, index 1 reads entry 62 and index 63 reads entry 0. The table
                // itself is never reordered.
                if (inverted)
                    result = maps[type][maps[type].Length - 1 - index];
                else
                    result = maps[type][index];
            }

            // Color is a struct, so the caller gets a copy and cannot change the stored table
            // through it.
            return result;
        }

        /// <summary>
        /// Creates a Color Map Palette
        /// </summary>
        /// <param name="type">Color Map Type</param>
        /// <param name="inverted">Inverted Color Palette</param>
        /// <returns>Color Map Palette</returns>
        public static List<Color> ColorPalette(enMapColor type, bool inverted)
        {
            // A new list is built on each call, so callers may modify the returned palette without
            // touching the shared tables or the lists returned to other callers.
            List<Color> result = new List<Color>();

            // Size is re-evaluated on every iteration, but it returns the same length each time
            // because the tables never change here. Each index goes through Color, so the inverted
            // flag is applied per entry and the list comes out already reversed when requested.
            for (int index = 0; index < Size(type); index++)
                result.Add(Color(type, inverted, index));

            // The list holds 64 colors for a registered type and none otherwise, in forward or
            // reversed table order.
            return result;
        }
    }
}

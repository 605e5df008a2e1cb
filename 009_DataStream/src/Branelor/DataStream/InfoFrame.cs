/*
 * Describes a frame entity as two rectangles plus a conversion factor per sensor, keyed by column
 * and row. Only the rectangles and the analog fields go into XML. The factors stay in memory and
 * are carried over by Copy.
 */
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Meta data of one frame entity: the sensor area it covers and a conversion factor per sensor.
    /// </summary>
    public class InfoFrame : InfoBaseAnalog
    {
        private const string XmlElementName = "InfoFrame";

        /// <summary>
        /// Keyed by (x, y). A sensor counts as selected once it has an entry, whatever its factor.
        /// </summary>
        private Dictionary<(int, int), long> sensorConversionFactors = new Dictionary<(int, int), long>();

        /// <summary>
        /// Whole sensor area of the device.
        /// </summary>
        public Frame ReferenceFrame { get; set; } = new Frame();

        /// <summary>
        /// Sensor area covered by this entity.
        /// </summary>
        public Frame Frame { get; set; } = new Frame();

        /// <summary>
        /// Sensors that have a conversion factor.
        /// </summary>
        public List<Location> GetSelectedSensors()
        {
            List<Location> locations = new List<Location>();
            // The order follows the dictionary's enumeration and is not sorted by position.
            foreach ((int x, int y) in sensorConversionFactors.Keys)
            {
                locations.Add(new Location(x, y));
            }
            return locations;
        }

        public long GetSensorConversionFactor(int x, int y)
        {
            long factor;
            // An unset sensor reads as 0, so only GetSelectedSensors tells it apart from a sensor
            // set to 0.
            return sensorConversionFactors.TryGetValue((x, y), out factor) ? factor : 0;
        }

        public void SetSensorConversionFactor(int x, int y, long factor)
        {
            sensorConversionFactors[(x, y)] = factor;
        }

        public override void Copy(InfoBase info)
        {
            base.Copy(info);
            if (info is InfoFrame frame)
            {
                ReferenceFrame = new Frame(frame.ReferenceFrame);
                Frame = new Frame(frame.Frame);
                // A new dictionary, so later Set calls on either frame do not reach the other. Its
                // keys and values are value types.
                sensorConversionFactors = new Dictionary<(int, int), long>(frame.sensorConversionFactors);
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);
            WriteAnalogAttributes(writer);
            // Each rectangle becomes one attribute of four comma-separated integers in Left, Top,
            // Right, Bottom order, such as "0,0,16,16". ParseFrame reads them back.
            writer.WriteAttributeString("Frame", string.Join(",", Frame.Left, Frame.Top, Frame.Right, Frame.Bottom));
            writer.WriteAttributeString("ReferenceFrame", string.Join(",", ReferenceFrame.Left, ReferenceFrame.Top, ReferenceFrame.Right, ReferenceFrame.Bottom));
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            ReadAnalogAttributes(reader, XmlElementName);
            Frame = ParseFrame(reader.GetAttribute("Frame"));
            ReferenceFrame = ParseFrame(reader.GetAttribute("ReferenceFrame"));
        }

        private static Frame ParseFrame(string text)
        {
            // Needs at least four integer parts. Fewer parts throw IndexOutOfRangeException, and
            // any parts after the fourth are ignored.
            string[] parts = text.Split(',');
            return new Frame(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
        }
    }
}

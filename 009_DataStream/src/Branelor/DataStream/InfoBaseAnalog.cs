/*
 * Holds the sample-level meta data that channel and frame infos share, and moves it between
 * objects and XML. Copy adds these fields on top of the base copy. The subclasses' Write and Read
 * call WriteAnalogAttributes and ReadAnalogAttributes inside their own element, so each subclass
 * only adds its extra attributes.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Common meta data of sampled entities (channels and frames): sample type, AD conversion, unit, tick and filters.
    /// </summary>
    public abstract class InfoBaseAnalog : InfoBase
    {
        public enRawDataType RawDataType { get; set; }

        public int ADZero { get; set; }

        public int ADCBits { get; set; }

        public Unit Unit { get; set; } = new Unit();

        /// <summary>
        /// Sample interval in µs.
        /// </summary>
        public long Tick { get; set; }

        public string HighPassFilterType { get; set; } = "";

        public int HighPassFilterOrder { get; set; }

        public decimal HighPassFilterCutOffFrequency { get; set; }

        public string LowPassFilterType { get; set; } = "";

        public int LowPassFilterOrder { get; set; }

        public decimal LowPassFilterCutOffFrequency { get; set; }

        /// <summary>
        /// Byte size of one sample.
        /// </summary>
        public int RawDataBytes => GetTypeSize(RawDataType);

        /// <summary>
        /// The base fields are copied first. The analog fields follow only when the source is also
        /// analog, so copying from any other InfoBase leaves them unchanged.
        /// </summary>
        public override void Copy(InfoBase info)
        {
            base.Copy(info);
            if (info is InfoBaseAnalog analog)
            {
                RawDataType = analog.RawDataType;
                ADZero = analog.ADZero;
                ADCBits = analog.ADCBits;
                // A new Unit is built from the source's, so the two infos do not share one Unit
                // object.
                Unit = new Unit(analog.Unit);
                Tick = analog.Tick;
                HighPassFilterType = analog.HighPassFilterType;
                HighPassFilterOrder = analog.HighPassFilterOrder;
                HighPassFilterCutOffFrequency = analog.HighPassFilterCutOffFrequency;
                LowPassFilterType = analog.LowPassFilterType;
                LowPassFilterOrder = analog.LowPassFilterOrder;
                LowPassFilterCutOffFrequency = analog.LowPassFilterCutOffFrequency;
            }
        }

        /// <summary>
        /// Writes attributes only, so the caller must have opened the element and not yet written
        /// any child content. The base attributes come first.
        /// </summary>
        protected void WriteAnalogAttributes(XmlWriter writer)
        {
            WriteBaseAttributes(writer);
            writer.WriteAttributeString("RawDataType", RawDataType.ToString());
            writer.WriteAttributeString("ADZero", ADZero.ToString());
            writer.WriteAttributeString("ADCBits", ADCBits.ToString());
            writer.WriteAttributeString("UnitType", Unit.Type.ToString());
            writer.WriteAttributeString("UnitExponent", Unit.Exponent.ToString());
            writer.WriteAttributeString("Tick", Tick.ToString());
            writer.WriteAttributeString("HighPassFilterType", HighPassFilterType);
            writer.WriteAttributeString("HighPassFilterOrder", HighPassFilterOrder.ToString());
            // Decimals use the invariant culture, so 0.5 is written as "0.5" even where the
            // current culture uses a comma. ReadAnalogAttributes parses them the same way.
            writer.WriteAttributeString("HighPassFilterCutOffFrequency", HighPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LowPassFilterType", LowPassFilterType);
            writer.WriteAttributeString("LowPassFilterOrder", LowPassFilterOrder.ToString());
            writer.WriteAttributeString("LowPassFilterCutOffFrequency", LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Attributes are looked up by name, so their order in the element does not matter. A
        /// missing numeric or enum attribute makes the parse throw, while a missing filter type
        /// leaves the property null.
        /// </summary>
        protected void ReadAnalogAttributes(XmlReader reader, string elementName)
        {
            ReadBaseAttributes(reader, elementName);
            RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.GetAttribute("RawDataType"));
            ADZero = int.Parse(reader.GetAttribute("ADZero"));
            ADCBits = int.Parse(reader.GetAttribute("ADCBits"));
            // Unit is rebuilt from its type and exponent, the two attributes that
            // WriteAnalogAttributes splits it into.
            Unit = new Unit((enUnit)Enum.Parse(typeof(enUnit), reader.GetAttribute("UnitType")), int.Parse(reader.GetAttribute("UnitExponent")));
            Tick = long.Parse(reader.GetAttribute("Tick"));
            HighPassFilterType = reader.GetAttribute("HighPassFilterType");
            HighPassFilterOrder = int.Parse(reader.GetAttribute("HighPassFilterOrder"));
            HighPassFilterCutOffFrequency = decimal.Parse(reader.GetAttribute("HighPassFilterCutOffFrequency"), CultureInfo.InvariantCulture);
            LowPassFilterType = reader.GetAttribute("LowPassFilterType");
            LowPassFilterOrder = int.Parse(reader.GetAttribute("LowPassFilterOrder"));
            LowPassFilterCutOffFrequency = decimal.Parse(reader.GetAttribute("LowPassFilterCutOffFrequency"), CultureInfo.InvariantCulture);
        }
    }
}

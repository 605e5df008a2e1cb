/*
 * Holds a stimulation device's identification values and stimulator settings, and moves them to
 * and from an XML element named by fsKeyValue. Most setters store the value, record the field in
 * LastChangedValue and call NotifyParameterChange, while Stimulate and MemorySizePerChannel only
 * store. DeepCopy into this object works with Notify cleared and ends with one notification marked
 * All. Write nests the stimulator values in a Stimulate element. Read accepts that nested layout
 * as well as a flat one, and reads ranges and resolutions only when Version is above 1.
 */
using System;
using System.Xml;

namespace Branelor.CardioFileIO {

	public class PropertyStimulateMEA2100: Property<PropertyStimulateMEA2100> {
		public enum enStgMode {
			Voltage,
			Current,
		};
		public enum enBlankingMode {
			All = 0,
			Selected,
		};
		/// <summary>
		/// Names the field behind the latest change; All marks a bulk copy. Stimulate and
		/// MemorySizePerChannel have no entry because their setters record nothing.
		/// </summary>
		public enum enValue {
			All=0,
			VendorID,
			ProductID,
			BCDDevice,
			DeviceName,
			SerialNumber,
			HardwareVersion,
			FirmwareVersion,
			StgMode,
			BlankingMode,
			CurrentRange,
			CurrentResolution,
			VoltageRange,
			VoltageResolution
		};
		//--------------------------------------------
		const int fmVersionID= 2;
		const string fsKeyValue = "StimulateMEA2100";
		/// <summary>
		/// Default for the identification strings, restored by Reset.
		/// </summary>
		const string fsNotAvailable = "N/A";
		int fiVendorID = -1;
		int fiProductID = -1;
		int fiBCDDevice = -1;
		string fsDeviceName = fsNotAvailable;
		string fsSerialNumber = fsNotAvailable;
		string fsHardwareVersion = fsNotAvailable;
		string fsFirmwareVersion = fsNotAvailable;
		bool fbStimulate = false;
		enStgMode fenStgMode = enStgMode.Voltage;
		enBlankingMode fenBlanking = enBlankingMode.All;
		/// <summary>
		/// Reset repeats these defaults; VoltageRange starts at 120000000 / 10 = 12000000.
		/// </summary>
		Int64 fiCurrentRange = 1500000;
		int fiCurrentResolution = 50;
		Int64 fiVoltageRange = 120000000 / 10;
		int fiVoltageResolution = 571;
		enValue fLastChangedValue;
		int fiMemSizePerChannel = 33554432;
		//--------------------------------------------
		public PropertyStimulateMEA2100() { Reset(); } // Constructor
		// Standard values
		public override void Reset() {
			// Most of these setters notify. Because Stimulate and MemorySizePerChannel do not,
			// LastChangedValue ends as VoltageResolution.
			VendorID = -1;
			ProductID = -1;
			BCDDevice = -1;
			DeviceName = fsNotAvailable;
			SerialNumber = fsNotAvailable;
			HardwareVersion = fsNotAvailable;
			FirmwareVersion = fsNotAvailable;
			Stimulate = false;
			StgMode = enStgMode.Voltage;
			BlankingMode = enBlankingMode.All;
			CurrentRange = 1500000;
			CurrentResolution = 50;
			VoltageRange = 120000000/10;
			VoltageResolution = 571;
			MemorySizePerChannel = 33554432;
		}
		//--------------------------------------------
		public enValue LastChangedValue {
			get { return fLastChangedValue; } 
			private set {fLastChangedValue = value;}
		}
		//--------------------------------------------
		public int VendorID {
			get { return fiVendorID; } 
			set {
				fiVendorID = value;
				LastChangedValue = enValue.VendorID;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public int ProductID {
			get { return fiProductID; } 
			set {
				fiProductID = value;
				LastChangedValue = enValue.ProductID;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public int BCDDevice {
			get { return fiBCDDevice; } 
			set {
				fiBCDDevice = value;
				LastChangedValue = enValue.BCDDevice;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public string DeviceName {
			get { return fsDeviceName; } 
			set {
				fsDeviceName = value;
				LastChangedValue = enValue.DeviceName;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public string SerialNumber {
			get { return fsSerialNumber; } 
			set {
				fsSerialNumber = value;
				LastChangedValue = enValue.SerialNumber;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public string HardwareVersion {
			get { return fsHardwareVersion; } 
			set {
				fsHardwareVersion = value;
				LastChangedValue = enValue.HardwareVersion;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public string FirmwareVersion {
			get { return fsFirmwareVersion; } 
			set {
				fsFirmwareVersion = value;
				LastChangedValue = enValue.FirmwareVersion;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public bool Stimulate {
			get { return fbStimulate; } 
			// Stores the value only, with no LastChangedValue update and no notification.
			set {fbStimulate = value;}
		}
		//--------------------------------------------
		public enStgMode StgMode {
			get { return fenStgMode; } 
			set {
				fenStgMode = value;
				LastChangedValue = enValue.StgMode;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public enBlankingMode BlankingMode {
			get { return fenBlanking; } 
			set {
				fenBlanking = value;
				LastChangedValue = enValue.BlankingMode;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public Int64 CurrentRange {
			get { return fiCurrentRange; } 
			set {
				fiCurrentRange = value;
				LastChangedValue = enValue.CurrentRange;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public int CurrentResolution {
			get { return fiCurrentResolution; } 
			set {
				fiCurrentResolution = value;
				LastChangedValue = enValue.CurrentResolution;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public Int64 VoltageRange {
			get { return fiVoltageRange; } 
			set {
				fiVoltageRange = value;
				LastChangedValue = enValue.VoltageRange;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public int VoltageResolution {
			get { return fiVoltageResolution; } 
			set {
				fiVoltageResolution = value;
				LastChangedValue = enValue.VoltageResolution;
				NotifyParameterChange();
			} 
		}
		//--------------------------------------------
		public int MemorySizePerChannel {
			get { return fiMemSizePerChannel; } 
			set {
				fiMemSizePerChannel = value;
			} 
		}
		//--------------------------------------------
		public override void DeepCopy(PropertyStimulateMEA2100 property, bool notify) {
			// Copies through the setters while Notify is false. It uses the notify argument only
			// for the closing NotifyParameterChange with LastChangedValue All, then restores the
			// caller's flag. Every value is a value type or an immutable string, so plain
			// assignment suffices.
			bool lbNotify = Notify;
			Notify = false;
			BCDDevice = property.BCDDevice;
			DeviceName = property.DeviceName;
			FirmwareVersion = property.FirmwareVersion;
			HardwareVersion = property.HardwareVersion;
			ProductID = property.ProductID;
			SerialNumber = property.SerialNumber;
			StgMode = property.StgMode;
			VendorID = property.VendorID;
			Version = property.Version;
			Stimulate = property.Stimulate;
			StgMode = property.StgMode;
			BlankingMode = property.BlankingMode;
			CurrentRange = property.CurrentRange;
			CurrentResolution = property.CurrentResolution;
			VoltageRange = property.VoltageRange;
			VoltageResolution = property.VoltageResolution;
			MemorySizePerChannel = property.MemorySizePerChannel;
			LastChangedValue = enValue.All;
			Notify = notify;
			NotifyParameterChange();
			Notify = lbNotify;
		}
		//--------------------------------------------
		public override PropertyStimulateMEA2100 DeepCopy() {
			// Builds a new object whose constructor runs Reset, then overwrites its values.
			// LastChangedValue is not copied and ends as VoltageResolution.
			PropertyStimulateMEA2100 property = new PropertyStimulateMEA2100();
			property.Notify = false;
			property.BCDDevice = BCDDevice;
			property.DeviceName = DeviceName;
			property.FirmwareVersion = FirmwareVersion;
			property.HardwareVersion = HardwareVersion;
			property.ProductID = ProductID;
			property.SerialNumber = SerialNumber;
			property.StgMode = StgMode;
			property.VendorID = VendorID;
			property.Version = Version;
			property.Stimulate = Stimulate;
			property.StgMode = StgMode;
			property.BlankingMode = BlankingMode;
			property.CurrentRange = CurrentRange;
			property.CurrentResolution = CurrentResolution;
			property.VoltageRange = VoltageRange;
			property.VoltageResolution = VoltageResolution;
			property.MemorySizePerChannel = MemorySizePerChannel;
			property.Notify = true;
			return property;
		}
		//--------------------------------------------
		public void Read(XmlReader reader) {
			// Reset is not called, so any element missing from the file keeps its current value.
			// The reader must land on the StimulateMEA2100 element; a missing Version attribute
			// makes int.Parse throw.
			Notify = false; reader.Read();
			reader.IsStartElement();
			if(fsKeyValue == reader.Name) {
				Version = int.Parse(reader.GetAttribute("Version"));
			} else {
				throw new FieldAccessException("File corupted, encountered unexpected xml tag (expected "+ fsKeyValue + ")");
			}
			// Stops at the StimulateMEA2100 end tag or at end of input. Empty elements are
			// skipped, and values go through the setters while Notify is false.
			while(!(reader.NodeType == XmlNodeType.EndElement && reader.Name == fsKeyValue) && reader.Read()) {
				if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement){
					// The IDs parse as base 16, which accepts Write's 0x prefix: 0x00FF gives 255,
					// and the default -1, written 0xFFFFFFFF, reads back as -1. For Stimulate,
					// ReadString on the wrapper stops at the inner Stimulate start tag, so the
					// second ReadString gets the value; in a flat file, the first ReadString
					// already has it. When Version is 1, range and resolution elements are
					// ignored.
					if("DeviceName" == reader.Name) { DeviceName = reader.ReadString(); } else
					if("VendorID" == reader.Name) { VendorID = (int)Convert.ToInt32(reader.ReadString(), 16); } else 
					if("ProductID" == reader.Name) { ProductID = (int)Convert.ToInt32(reader.ReadString(), 16); } else 
					if("BCDDevice" == reader.Name) { BCDDevice = (int)Convert.ToInt32(reader.ReadString(), 16); } else 
					if("SerialNumber" == reader.Name) { SerialNumber = reader.ReadString(); } else 
					if("HardwareVersion" == reader.Name) { HardwareVersion = reader.ReadString(); } else if("FirmwareVersion" == reader.Name) { FirmwareVersion = reader.ReadString(); } else 
					if("Stimulate" == reader.Name) { string lsStimulate = reader.ReadString(); if(reader.NodeType == XmlNodeType.Element && "Stimulate" == reader.Name) { lsStimulate = reader.ReadString(); } Stimulate = bool.Parse(lsStimulate); } else 
					if("StgMode" == reader.Name) { StgMode = (enStgMode)Enum.Parse(typeof(enStgMode), reader.ReadString()); } else 
					if("BlankingMode" == reader.Name) { BlankingMode = (enBlankingMode)Enum.Parse(typeof(enBlankingMode), reader.ReadString()); } else 
					if("CurrentRange" == reader.Name && Version > 1) { CurrentRange = Int64.Parse(reader.ReadString()); } else 
					if("CurrentResolution" == reader.Name && Version > 1) { CurrentResolution = int.Parse(reader.ReadString()); } else 
					if("VoltageRange" == reader.Name && Version > 1) { VoltageRange = Int64.Parse(reader.ReadString()); } else 
					if("VoltageResolution" == reader.Name) { if(Version > 1) { VoltageResolution = int.Parse(reader.ReadString()); } }
				}
			}
			// Read ends with Notify true whatever it was before, and makes no closing
			// notification.
			Notify = true;
		}
		//--------------------------------------------
		public void Write(XmlWriter writer) {
			// Writes the three IDs as 0x plus at least four uppercase hex digits; for example, 255
			// becomes 0x00FF.
			writer.WriteStartElement(fsKeyValue); {
				writer.WriteAttributeString("Version", fmVersionID.ToString()); {
					writer.WriteElementString("DeviceName", DeviceName);
					writer.WriteElementString("VendorID", "0x" + VendorID.ToString("X4"));
					writer.WriteElementString("ProductID", "0x" + ProductID.ToString("X4"));
					writer.WriteElementString("BCDDevice", "0x" + BCDDevice.ToString("X4"));
					writer.WriteElementString("SerialNumber", SerialNumber);
					writer.WriteElementString("HardwareVersion", HardwareVersion);
					writer.WriteElementString("FirmwareVersion", FirmwareVersion);
					// Wrapper for the stimulator settings; its first child is also named
					// Stimulate, which Read unwraps.
					writer.WriteStartElement("Stimulate"); {
						writer.WriteElementString("Stimulate", Stimulate.ToString());
						writer.WriteElementString("StgMode", StgMode.ToString());
						writer.WriteElementString("BlankingMode", BlankingMode.ToString());
						writer.WriteElementString("CurrentRange", CurrentRange.ToString());
						writer.WriteElementString("CurrentResolution", CurrentResolution.ToString());
						writer.WriteElementString("VoltageRange", VoltageRange.ToString());
						writer.WriteElementString("VoltageResolution", VoltageResolution.ToString());
					}
					// Closes the Stimulate wrapper; the final WriteEndElement closes the outer
					// element.
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}
	}

}

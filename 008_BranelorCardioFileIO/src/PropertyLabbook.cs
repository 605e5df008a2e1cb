/*
 * Holds a lab book record of free-text fields and moves it to and from an XML element named by
 * fsKeyValue. Each public setter stores its value, records the field in LastChangedValue and calls
 * NotifyParameterChange. DeepCopy into this object and Read clear Notify while they work, then set
 * LastChangedValue to All and make one closing NotifyParameterChange call. Read expects the reader
 * just before the element that Write emits.
 */
using System;
using System.Xml;

namespace Branelor.CardioFileIO {
	public class PropertyLabBook: Property<PropertyLabBook> {
		/// <summary>
		/// Names the field behind the latest change. All marks a bulk replacement by DeepCopy or
		/// Read, and OperatorName belongs to the Operator property.
		/// </summary>
		public enum enValue {
			All,
			Date,
			FileName,
			Director,
			Scientist,
			OperatorName,
			Department,
			Company,
			StudyID,
			Compound,
			Species,
			Age,
			Comment,
		};
		//--------------------------------------------
		const int fmVersionID= 1;
		/// <summary>
		/// Element name shared by Write and Read; Read throws if the first element it meets has
		/// another name.
		/// </summary>
		const string fsKeyValue = "Labbook";
		const string fsDefaultFileName = "Unnamed";
		string fsDate = "";
		string fsFileName = fsDefaultFileName;
		string fsDirector = "";  
		string fsScientist = "";
		string fsOperator = "";
		string fsDepartment = "";
		string fsCompany = "";
		string fsStudyID = "";
		string fsCompound = "";
		string fsSpecies = "";
		string fsAge = "";
		string fsComment = "";
		enValue fLastChangedValue;
		//--------------------------------------------
		public PropertyLabBook() { Reset(); } // Constructor
		// Standard values
		public override void Reset() {
			// Goes through the setters, so each assignment updates LastChangedValue and calls
			// NotifyParameterChange. After Reset, LastChangedValue is Comment, the last field set.
			Date = ""; 
			FileName = fsDefaultFileName;
			Director = ""; 
			Scientist = ""; Operator = ""; Department =""; Company =""; StudyID =""; Compound = ""; Species = "";
			Age = ""; Comment = "";
		}
		//--------------------------------------------
		public enValue LastChangedValue {
			get { return fLastChangedValue; } 
			private set {fLastChangedValue = value;}
		}
		// Properties
		public string Date {
			get { return fsDate; }
			set { 
				// The value is stored before the change is recorded and notified, so anything
				// reacting to the notification sees the new value and the matching
				// LastChangedValue.
				fsDate = value;
				LastChangedValue = enValue.Date;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string FileName {
			get { return fsFileName; }
			set { 
				fsFileName = value;
				LastChangedValue = enValue.FileName;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Director {
			get { return fsDirector; }
			set { 
				fsDirector = value;
				LastChangedValue = enValue.Director;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Scientist {
			get { return fsScientist; }
			set { 
				fsScientist = value;
				LastChangedValue = enValue.Scientist;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Operator {
			get { return fsOperator; }
			set { 
				fsOperator = value;
				LastChangedValue = enValue.OperatorName;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Department {
			get { return fsDepartment; }
			set { 
				fsDepartment = value;
				LastChangedValue = enValue.Department;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Company {
			get { return fsCompany; }
			set { 
				fsCompany = value;
				LastChangedValue = enValue.Company;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string StudyID {
			get { return fsStudyID; }
			set { 
				fsStudyID = value;
				LastChangedValue = enValue.StudyID;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Compound {
			get { return fsCompound; }
			set { 
				fsCompound = value;
				LastChangedValue = enValue.Compound;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Species {
			get { return fsSpecies; }
			set { 
				fsSpecies = value;
				LastChangedValue = enValue.Species;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Age {
			get { return fsAge; }
			set { 
				fsAge = value;
				LastChangedValue = enValue.Age;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public string Comment {
			get { return fsComment; }
			set { 
				fsComment = value;
				LastChangedValue = enValue.Comment;
				NotifyParameterChange(); 
			}
		}
		//--------------------------------------------
		public override void DeepCopy(PropertyLabBook property, bool notify) {
			// Saves the caller's Notify flag and copies every field while Notify is false. It sets
			// Notify to the notify argument only for the closing NotifyParameterChange, then
			// restores the saved flag.
			bool lbNotify = Notify;
			Notify = false;
			// string.Copy gives this object its own string instances; a null field in the source
			// makes it throw ArgumentNullException.
			Age = string.Copy(property.Age);
			Comment = string.Copy(property.Comment);
			Company = string.Copy(property.Company);
			Compound = string.Copy(property.Compound);
			Date = string.Copy(property.Date);
			Department = string.Copy(property.Department);
			Director = string.Copy(property.Director);
			FileName = string.Copy(property.FileName);
			Operator = string.Copy(property.Operator);
			Scientist = string.Copy(property.Scientist);
			Species = string.Copy(property.Species);
			StudyID = string.Copy(property.StudyID);
			Version = property.Version;
			LastChangedValue = enValue.All;
			Notify = notify;
			NotifyParameterChange();
			Notify = lbNotify;
		}
		//--------------------------------------------
		public override PropertyLabBook DeepCopy() {
			// The constructor has already run Reset, and these setters overwrite its defaults.
			// LastChangedValue is not copied, so it ends as StudyID, the last setter called.
			PropertyLabBook property = new PropertyLabBook();
			property.Notify = false;
			property.Age = string.Copy(Age);
			property.Comment = string.Copy(Comment);
			property.Company = string.Copy(Company);
			property.Compound = string.Copy(Compound);
			property.Date = string.Copy(Date);
			property.Department = string.Copy(Department);
			property.Director = string.Copy(Director);
			property.FileName = string.Copy(FileName);
			property.Operator = string.Copy(Operator);
			property.Scientist = string.Copy(Scientist);
			property.Species = string.Copy(Species);
			property.StudyID = string.Copy(StudyID);
			property.Version = Version;
			property.Notify = true;
			return property;
		}
		//--------------------------------------------
		public void Write(System.Xml.XmlWriter writer) {
			// Emits <Labbook Version="1"> with one child per field in a fixed order. The braces
			// only group code, so Comment is still a child of the same element.
			writer.WriteStartElement(fsKeyValue); {
				writer.WriteAttributeString("Version", fmVersionID.ToString()); {
					writer.WriteElementString("Date", fsDate);
					writer.WriteElementString("FileName", fsFileName);
					writer.WriteElementString("Director", fsDirector);
					writer.WriteElementString("Scientist", fsScientist);
					writer.WriteElementString("Operator", fsOperator);
					writer.WriteElementString("Department", fsDepartment);
					writer.WriteElementString("Company", fsCompany);
					writer.WriteElementString("StudyID", fsStudyID);
					writer.WriteElementString("Compound", fsCompound);
					writer.WriteElementString("Species", fsSpecies);
					writer.WriteElementString("Age", fsAge);
				}
				writer.WriteElementString("Comment", fsComment);
			}
			writer.WriteEndElement();
		}
		//--------------------------------------------
		public void Read(System.Xml.XmlReader reader) {
			bool lbNotify = Notify;
			Notify = false;
			try {
			// Reset runs first, so a field whose element is absent or empty keeps its default; for
			// example, FileName stays Unnamed. The Read and IsStartElement calls move onto the
			// first content node, which must be Labbook.
			Reset(); reader.Read();
			reader.IsStartElement();
			if(fsKeyValue == reader.Name) {
				string lsVersion = reader.GetAttribute("Version");
				// A missing Version attribute counts as version 1.
				if(lsVersion == null) { Version = 1; }
				else { Version = int.Parse(lsVersion); }
			} else {
				throw new System.FieldAccessException("File corupted, encountered unexpected xml tag (expected "+ fsKeyValue + ")");
			}
			while(!(reader.NodeType == XmlNodeType.EndElement && reader.Name == fsKeyValue) && reader.Read()) {
				// Empty elements such as <Date/> are skipped. ReadString leaves the reader on the
				// child's end tag, which the loop steps past. Fields are set directly, bypassing
				// the setters.
				if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement){
					if("Date" == reader.Name)			fsDate = reader.ReadString();
					if("FileName" == reader.Name)		fsFileName = reader.ReadString();
					if("Director" == reader.Name)		fsDirector = reader.ReadString();
					if("Scientist" == reader.Name)		fsScientist = reader.ReadString();
					if("Operator" == reader.Name)		fsOperator = reader.ReadString();
					if("Department" == reader.Name)		fsDepartment = reader.ReadString();
					if("Company" == reader.Name)		fsCompany = reader.ReadString();
					if("StudyID" == reader.Name)		fsStudyID = reader.ReadString();
					if("Compound" == reader.Name)		fsCompound = reader.ReadString();
					if("Species" == reader.Name)		fsSpecies = reader.ReadString();
					if("Age" == reader.Name)			fsAge = reader.ReadString();
					if("Comment" == reader.Name)		fsComment = reader.ReadString();
				}
			}
			} finally { Notify = lbNotify; }
			// This runs after finally has restored Notify, so the single notification follows the
			// caller's flag. If parsing throws, no notification is made and the fields stay partly
			// read.
			LastChangedValue = enValue.All;
			NotifyParameterChange();
		}
	}
}

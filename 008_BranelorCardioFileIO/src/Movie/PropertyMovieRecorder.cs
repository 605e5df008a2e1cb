/*
 * Holds the settings for recording a movie for one map parameter, and saves or loads the movie
 * type, sample interval and frame rate as one XML element. The element name is the prefix in id
 * followed by the map parameter's name, and it is rebuilt whenever MapParameter changes, so Read
 * accepts only an element written for the same parameter. The constructor calls Reset, which
 * restores defaults and raises EvtReset. Both DeepCopy overloads also copy the file name, From, To
 * and Version, which Write does not save.
 */
using System;
using System.Xml;

using IxvoVex;
using CaldaNor;

namespace Branelor.CardioFileIO.Movie {
    public class PropertyMovieRecorder {
        /// <summary>
        /// Holds the prefix only until the constructor appends the parameter name; from then on id
        /// always ends with the current parameter's name.
        /// </summary>
        private string id = "PropertyMovieRecorder_";

        private enMapParameter mapParameter;
        /// <summary>MapParameter
        /// Get or set MapParameter of BRANELOR_MovieRec. 
        /// </summary>
        public enMapParameter MapParameter {
            get { return mapParameter; }
            set {
                // Cuts as many characters from the end as the old name has, leaving the bare
                // prefix. For example, a 5-character name loses the last 5 characters. The new
                // name is then appended, which keeps the rule that id ends with the current name.
                this.id = this.id.Remove(this.id.Length - this.mapParameter.ToString().Length);
                this.mapParameter = value;
                this.id += this.mapParameter.ToString();
            }
        }

        #region Events
        public delegate void ResetEventHandler(object sender, PropertyMovieRecorder.ResetEventArgs e);

        /// <summary>
        /// Carries the recorder that raised EvtReset, so a handler can read its restored values.
        /// </summary>
        public class ResetEventArgs : EventArgs {
            private PropertyMovieRecorder PropertyMovieRecorder;

            public PropertyMovieRecorder Property { 
                get { return PropertyMovieRecorder;}
                private set { PropertyMovieRecorder = value;}
            }

            public ResetEventArgs(PropertyMovieRecorder property) : base() {
                this.Property = property;
            }
        }

        /// <summary>_EvtReset
        /// event of changed Property_MovieRecorder
        /// </summary>
        public event PropertyMovieRecorder.ResetEventHandler EvtReset;
        #endregion

        #region properties
        private int version;
        /// <summary>VERSION
        /// Version of property file.
        /// </summary>
        public int Version {
            get { return this.version; }
            private set { this.version = value; }
        }

        private int frameRate;
        /// <summary>FrameRate
        /// Get or set readout frame rate for movie recording.
        /// </summary>
        public int FrameRate {
            get { return this.frameRate; }
            set { this.frameRate = value; }
        }

        private enMovieType movieType;
        /// <summary>MovieType
        /// Get or set type of movie.
        /// </summary>
        public enMovieType MovieType {
            get { return this.movieType; }
            set { this.movieType = value; }
        }

        private long sampleInterval;
        /// <summary>SampleInterval
        /// Get or set SampleInterval of BRANELOR_MovieRec.
        /// es: | 10 nsec | 20 nsec | 100 nsec | 200 nsec |
        /// </summary>
        public long SampleInterval { 
            get { return this.sampleInterval; }
            set { this.sampleInterval = value; }
        }

        /// <summary>SampleInterval in AutoScale
        /// Get or set SampleInterval of BRANELOR_MovieRec.
        /// es: | 10 ns | 20 ns | 100 ns | 200 ns |
        /// </summary>
        public string SampleIntervalAS {
            get {
                // CaldaNor.Convert.Time turns the stored number into text and back again. This
                // text is what Write saves and what Read passes back through the setter.
                return CaldaNor.Convert.Time(this.SampleInterval);
            }
            set {
                this.SampleInterval = CaldaNor.Convert.Time(value);
            }
        }

        private bool notify;
        /// <summary>_notify
        /// flag for event notification
        /// true: event raised.
        /// false: no event raised.
        /// （MEMO： make sure it is notify mode after constructor）
        /// </summary>
        public bool Notify {
            get { return  this.notify; }
            set {
                this.notify = value;
            }
        }

        private String fileName;
        /// <summary>_fileName
        /// file path which BRANELOR_MovieRec(AVI) is recorded
        /// </summary>
        public string FileName {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        private long from;
        /// <summary>_from
        /// VideoFrom for BRANELOR_MovieRec
        /// corresponding GUI: Start of writing to HD
        /// </summary>
        public long From {
            get { return this.from; }
            set { this.from = value; }
        }

        private long to;
        /// <summary>_to
        /// VideoTo for BRANELOR_MovieRec
        /// corresponding GUI: End of writing to HD
        /// </summary>
        public long To {
            get { return this.to; }
            set { this.to = value; }
        
        }
        #endregion

        /// <summary>
        /// Sets the field directly rather than through MapParameter, because that setter would cut
        /// the length of the default value's name from an id that already ends with the new one.
        /// </summary>
        public PropertyMovieRecorder(enMapParameter parameter) {
            this.id += parameter.ToString();

            this.mapParameter = parameter;

            Reset();
        }

        /// <summary>
        /// restore initial property.
        /// </summary>
        public void Reset() {
            // Only movie type, sample interval and frame rate go back to defaults; file name,
            // From, To and Version keep their values.
            this.Notify = false;
            {
                this.MovieType = enMovieType.basic;
                {
                    this.SampleIntervalAS = "50 µs";
                    this.FrameRate = 30;
                }
                this.Notify = true;
            }

            // Fires on every call, even when Notify is false. When Reset runs from the
            // constructor, no handler can be attached yet, so nothing is raised.
            if (EvtReset != null) EvtReset(this, new PropertyMovieRecorder.ResetEventArgs(this));
        }

        /// <summary>
        /// copy all property from property to this.Property
        /// bool notify: decide a event notification or not
        /// </summary>
        /// <param name="property"></param>
        /// <param name="notify"></param>
        public void DeepCopy(PropertyMovieRecorder property, Boolean notify) {
            // The caller's Notify value is saved here and restored at the end of the method.
            Boolean notifyTemp = this.Notify;
            {
                this.Notify = false;
                {
                    this.FileName = property.FileName == null ? null : string.Copy(property.FileName);

                    this.FrameRate = property.FrameRate;
                    this.From = property.From;
                    this.MovieType = property.MovieType;
                    // Goes through the setter so that id is rebuilt to match the source's
                    // parameter; otherwise Write and Read would use the old element name.
                    this.MapParameter = property.MapParameter;
                    this.SampleInterval = property.SampleInterval;
                    this.To = property.To;
                    this.Version = property.Version;
                }
                this.Notify = notify;
            }
            this.Notify = notifyTemp;
        }

        /// <summary>
        /// return a deep copy of this.Property
        /// </summary>
        /// <returns></returns>
        public PropertyMovieRecorder DeepCopy() {
            // The constructor runs Reset first, so the defaults it sets are then overwritten by
            // the copied values below. The new object has no EvtReset handlers.
            PropertyMovieRecorder property = new PropertyMovieRecorder(this.mapParameter);
            Boolean notifyTemp = this.Notify;
            // Only this object's flag is changed here, not the flag of the copy being filled.
            this.Notify = false;

            {
                property.FileName = this.FileName == null ? null : string.Copy(this.FileName);

                property.FrameRate = this.FrameRate;
                property.From = this.From;
                property.MovieType = this.MovieType;
                property.MapParameter = this.MapParameter;
                property.SampleInterval = this.SampleInterval;
                property.To = this.To;
                property.Version = this.Version;
            }

            this.Notify = notifyTemp;

            return property;
        }

        #region xml
        public void Write(XmlWriter writer) {
            // Wraps the settings in an element named by id, so Read must be given the same map
            // parameter. VERSION is always written as 2.
            writer.WriteStartElement(this.id);
            {
                writer.WriteAttributeString("VERSION", 2.ToString());

                writer.WriteElementString("MOVIE_TYPE", this.MovieType.ToString());

                writer.WriteElementString("SAMPLE_INTERVAL", this.SampleIntervalAS);

                writer.WriteElementString("FRAME_RATE", this.FrameRate.ToString());
            }
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader) {
            this.Notify = false;

            // Assumes the reader sits just before the element. This Read moves onto it, and any
            // other element name throws FieldAccessException. A missing VERSION attribute gives 1.
            reader.Read();
            reader.IsStartElement();
            if (this.id == reader.Name) {
                string s = reader.GetAttribute("VERSION");

                if (s == null) this.Version = 1;
                else this.Version = int.Parse(s);
            }
            else throw new FieldAccessException("xml read error");

            // Reads until the matching end element. Empty elements and unknown names are skipped.
            // ReadString consumes the text of each known child, and a value that does not parse
            // throws.
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == this.id)
                    break;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
                    if ("MOVIE_TYPE" == reader.Name)
                        this.MovieType = (enMovieType)Enum.Parse(typeof(enMovieType), reader.ReadString());
                    if ("SAMPLE_INTERVAL" == reader.Name)
                        this.SampleIntervalAS = reader.ReadString();
                    if ("FRAME_RATE" == reader.Name)
                        this.FrameRate = int.Parse(reader.ReadString());
                }
            }

            // Leaves Notify true whatever its value was before Read.
            this.Notify = true;
        }
        #endregion
    }
}

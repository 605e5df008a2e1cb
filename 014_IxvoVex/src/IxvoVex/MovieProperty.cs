/*
 * Holds the settings for one movie of a given map parameter and saves or loads part of them as
 * XML. The element name is a fixed prefix plus the parameter's name, so each parameter gets its
 * own XML element, and the MapParameter setter keeps that suffix in step. Read and Write carry
 * only MovieType, SampleInterval, FrameRate and Compression, plus a version attribute. From, To
 * and FileName live only in memory and move between instances through the DeepCopy overloads.
 * Reset restores defaults and raises EvtReset, and Notify is held false while several fields are
 * assigned together.
 */
namespace IxvoVex
{
    using CaldaNor;
    using System;
    using System.Threading;
    using System.Xml;

    public class MovieProperty
    {
        private enMapParameter mapParameter;
        private ResetEventHandler resetHandler;
        private int version;
        private int frameRate;
        private enMovieCompression compression;
        private enMovieType movieType;
        private long sampleInterval;
        private bool notify;
        private string fileName;
        private long from;
        private long to;
        /// <summary>
        /// Prefix only; the constructor appends the map parameter's name.
        /// </summary>
        private string elementName = ResourceStrings.aaa(12112);
        /// <summary>
        /// Matches the version Write emits and the value Read assumes when the attribute is
        /// missing.
        /// </summary>
        private const int CurrentVersion = 1;

        /// <summary>
        /// The accessors use the same CompareExchange retry loop as the other events: the new
        /// delegate is stored only if resetHandler hasn't changed since it was read.
        /// </summary>
        public event ResetEventHandler EvtReset
        {
            add
            {
                ResetEventHandler handler;
                ResetEventHandler current = this.resetHandler;
                do
                {
                    handler = current;
                    ResetEventHandler combined = (ResetEventHandler) Delegate.Combine(handler, value);
                    current = Interlocked.CompareExchange<ResetEventHandler>(ref this.resetHandler, combined, handler);
                }
                while (current != handler);
            }
            remove
            {
                ResetEventHandler handler;
                ResetEventHandler current = this.resetHandler;
                do
                {
                    handler = current;
                    ResetEventHandler removed = (ResetEventHandler) Delegate.Remove(handler, value);
                    current = Interlocked.CompareExchange<ResetEventHandler>(ref this.resetHandler, removed, handler);
                }
                while (current != handler);
            }
        }

        /// <summary>
        /// Reset runs here before any handler can subscribe, so construction raises no EvtReset.
        /// Reset doesn't touch Version, which stays 0 until Read or a DeepCopy assigns it.
        /// </summary>
        public MovieProperty(enMapParameter parameter)
        {
            this.elementName += parameter.ToString();
            this.mapParameter = parameter;
            this.Reset();
        }

        /// <summary>
        /// The new instance is first reset by its constructor, then every field is copied over,
        /// including the in-memory From, To and FileName. It returns with Notify true.
        /// </summary>
        public MovieProperty DeepCopy()
        {
            MovieProperty property = new MovieProperty(this.mapParameter);
            property.Notify = false;
            property.Compression = this.Compression;
            property.FileName = (this.FileName == null) ? null : string.Copy(this.FileName);
            property.FrameRate = this.FrameRate;
            property.From = this.From;
            property.MovieType = this.MovieType;
            property.MapParameter = this.MapParameter;
            property.SampleInterval = this.SampleInterval;
            property.To = this.To;
            property.Version = this.Version;
            property.Notify = true;
            return property;
        }

        /// <summary>
        /// Copies the same fields into this instance, with Notify false during the copy and, at the
        /// end, back to the value it had before the call.
        /// </summary>
        public void DeepCopy(MovieProperty property, bool notify)
        {
            bool oldNotify = this.Notify;
            this.Notify = false;
            this.Compression = property.Compression;
            this.FileName = (property.FileName == null) ? null : string.Copy(property.FileName);
            this.FrameRate = property.FrameRate;
            this.From = property.From;
            this.MovieType = property.MovieType;
            this.MapParameter = property.MapParameter;
            this.SampleInterval = property.SampleInterval;
            this.To = property.To;
            this.Version = property.Version;
            this.Notify = notify;
            this.Notify = oldNotify;
        }

        /// <summary>
        /// Read followed by IsStartElement, which moves to content, positions the reader on an
        /// element. Its name must equal elementName exactly, or a FieldAccessException is thrown. A
        /// missing version attribute counts as 1; a non-numeric one makes int.Parse throw.
        /// </summary>
        public void Read(XmlReader reader)
        {
            this.Notify = false;
            reader.Read();
            reader.IsStartElement();
            if (this.elementName != reader.Name)
            {
                throw new FieldAccessException(ResourceStrings.aaa(12213));
            }
            string attribute = reader.GetAttribute(ResourceStrings.aaa(10719));
            if (attribute == null)
            {
                this.Version = 1;
            }
            else
            {
                this.Version = int.Parse(attribute);
            }
            while (reader.Read())
            {
                // Stopping at this object's own end tag keeps the reader from running on into
                // whatever follows.
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == this.elementName))
                {
                    break;
                }
                // Empty or unrecognised child elements are skipped, so those settings keep their
                // current values, such as the Reset defaults. Enum.Parse and int.Parse throw on
                // text that doesn't match.
                if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
                {
                    if (ResourceStrings.aaa(12138) == reader.Name)
                    {
                        this.MovieType = (enMovieType) Enum.Parse(typeof(enMovieType), reader.ReadString());
                    }
                    if (ResourceStrings.aaa(12128) == reader.Name)
                    {
                        this.SampleIntervalAS = reader.ReadString();
                    }
                    if (ResourceStrings.aaa(12145) == reader.Name)
                    {
                        this.FrameRate = int.Parse(reader.ReadString());
                    }
                    if (ResourceStrings.aaa(11911) == reader.Name)
                    {
                        this.Compression = (enMovieCompression) Enum.Parse(typeof(enMovieCompression), reader.ReadString());
                    }
                }
            }
            this.Notify = true;
        }

        /// <summary>
        /// The defaults are the enum's zero value for MovieType, a sample interval converted from a
        /// resource string, 30 frames per second and compression On. The event fires only after
        /// Notify is back to true.
        /// </summary>
        public void Reset()
        {
            this.Notify = false;
            this.MovieType = default(enMovieType);
            this.SampleIntervalAS = ResourceStrings.aaa(10837);
            this.FrameRate = 30;
            this.Compression = enMovieCompression.On;
            this.Notify = true;
            if (this.resetHandler != null)
            {
                this.resetHandler(this, new ResetEventArgs(this));
            }
        }

        public void Write(XmlWriter writer)
        {
            // Each child element name matches one that Read looks for. Read matches by name, so
            // the order written here doesn't matter to it.
            writer.WriteStartElement(this.elementName);
            writer.WriteAttributeString(ResourceStrings.aaa(10719), 1.ToString());
            writer.WriteElementString(ResourceStrings.aaa(12138), this.MovieType.ToString());
            writer.WriteElementString(ResourceStrings.aaa(12128), this.SampleIntervalAS);
            writer.WriteElementString(ResourceStrings.aaa(12145), this.FrameRate.ToString());
            writer.WriteElementString(ResourceStrings.aaa(11911), this.Compression.ToString());
            writer.WriteEndElement();
        }

        public enMapParameter MapParameter
        {
            get => 
                this.mapParameter;
            set
            {
                // Trims exactly as many characters as the old parameter name has, then appends the
                // new name, so the prefix survives. Switching from a 3-letter name to a 5-letter
                // one drops 3 characters and adds 5.
                this.elementName = this.elementName.Remove(this.elementName.Length - this.mapParameter.ToString().Length);
                this.mapParameter = value;
                this.elementName += this.mapParameter.ToString();
            }
        }

        public enMovieCompression Compression
        {
            get => 
                this.compression;
            set
            {
                this.compression = value;
            }
        }

        public int FrameRate
        {
            get => 
                this.frameRate;
            set
            {
                this.frameRate = value;
            }
        }

        public long From
        {
            get => 
                this.from;
            set
            {
                this.from = value;
            }
        }

        public string FileName
        {
            get => 
                this.fileName;
            set
            {
                this.fileName = value;
            }
        }

        public enMovieType MovieType
        {
            get => 
                this.movieType;
            set
            {
                this.movieType = value;
            }
        }

        public bool Notify
        {
            get => 
                this.notify;
            set
            {
                this.notify = value;
            }
        }

        public long SampleInterval
        {
            get => 
                this.sampleInterval;
            set
            {
                this.sampleInterval = value;
            }
        }

        /// <summary>
        /// The string form of SampleInterval, converted both ways by CaldaNor.Convert.Time. The XML
        /// holds this form, while SampleInterval keeps the numeric value that MovieCreator.Run
        /// steps by.
        /// </summary>
        public string SampleIntervalAS
        {
            get => 
                CaldaNor.Convert.Time(this.SampleInterval);
            set
            {
                this.SampleInterval = CaldaNor.Convert.Time(value);
            }
        }

        public long To
        {
            get => 
                this.to;
            set
            {
                this.to = value;
            }
        }

        /// <summary>
        /// The setter is private; Read and the DeepCopy overloads are the only code that assigns
        /// it.
        /// </summary>
        public int Version
        {
            get => 
                this.version;
            private set
            {
                this.version = value;
            }
        }

        public class ResetEventArgs : EventArgs
        {
            private MovieProperty property;

            public ResetEventArgs(MovieProperty property)
            {
                this.Property = property;
            }

            public MovieProperty Property
            {
                get => 
                    this.property;
                private set
                {
                    this.property = value;
                }
            }
        }

        public delegate void ResetEventHandler(object sender, MovieProperty.ResetEventArgs e);
    }
}

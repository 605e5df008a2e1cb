using System;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Header at the start of a raw data file.
    /// </summary>
    public class FileHeader
    {
        public string Magic { get; set; } = "";

        public int FileVersion { get; set; }

        /// <summary>
        /// Position of the first recording header in the file, -1 if there is none.
        /// </summary>
        public long FileFirstRecordingHeaderPosition { get; set; } = -1;

        public string MeaName { get; set; } = "";

        public string MeaSN { get; set; } = "";

        public string MeaLayout { get; set; } = "";

        public long DateTicks { get; set; }

        public string ProgramName { get; set; } = "";

        public string ProgramVersion { get; set; } = "";

        public Guid Guid { get; set; }

        /// <summary>
        /// Unit of all ticks and time stamps in the file (µs).
        /// </summary>
        public Unit TickUnit { get; set; } = new Unit(enUnit.Second, -6);

        public string Comment { get; set; } = "";

        public long CheckSum { get; set; }
    }
}

/*
 * IWriter that logs each call by name to the debug output instead of writing a file. Every
 * interface method, from Open through the header, data and timestamp writers to Close, forwards a
 * label to DebugOutput, so call order can be checked without touching disk. The headers, arrays
 * and timestamps passed in are ignored.
 */
using System;
using System.Collections.Generic;



namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Simple debug writer used in the test of an IWriter implementation.
    /// </summary>
    public class DebugWriter : DataIO, IWriter
    {

        public void Open(string fileName)
        {
            DebugOutput("Open " + fileName);
        }

        public void Close()
        {
            DebugOutput("Close");
        }

        public void WriteFileHdr(FileHeader            hdr)
        {
            DebugOutput("WriteFileHdr");
        }

        public void WriteRecordingHdr(RecordingHeader  hdr)
        {
            DebugOutput("WriteRecordingHdr");
        }

        public void FinishRecording(long               duration)
        {
            DebugOutput("FinishRecording", duration);
        }

        public void WriteAnalog<T>(Guid       stream, int id, long timeStamp, T[]  data, int typeSize) where T : struct
        {
            DebugOutput("WriteAnalog");
        }

        public void WriteFrame<T>(Guid        stream, int id, long timeStamp, T[]  data, int typeSize) where T : struct
        {
            DebugOutput("WriteFrame");
        }

        public void WriteSegment<T>(Guid      stream, int id, long timeStamp, Dictionary<int, T[]>  data, int typeSize) where T : struct
        {
            DebugOutput("WriteSegment");
        }

        public void WriteEvent<T>(Guid        stream, int id, long timeStamp, long duration, T[] data, int typeSize) where T : struct
        {
            DebugOutput("WriteEvent");
        }

        public void WriteTimeStamp(Guid stream, int id, long from, long to, long[] data)
        {
            DebugOutput("WriteTimeStamp");
        }

        /// <summary>
        /// Prefixes the label with "DebugWriter: " and uses it as the format string for arg. A call
        /// without extra arguments passes an empty array, not null, so it still prints;
        /// Debug.WriteLine runs only when DEBUG is defined, so release builds print nothing.
        /// </summary>
        private void DebugOutput(string text, params Object[] arg)
        {
            if (arg != null)
            { 
               System.Diagnostics.Debug.WriteLine(string.Format("DebugWriter: " + text, arg));
            }
        }

    }
}

using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace Branelor.RawDataFileIO
{
    public interface IWriter
    {
        /// <summary>
        /// Open the specified file.
        /// </summary>
        /// <param name="fileName">The name of the file to open.</param>
        void Open(string fileName);

        /// <summary>
        /// Close the current open file.
        /// </summary>
        void Close();

        /// <summary>
        /// Write the file header for a given file. If a file is open it will be closed.
        /// </summary>
        /// <param name="hdr">the file header.</param>
        void WriteFileHdr(FileHeader hdr);

        /// <summary>
        /// Opens a new recording.It is invalid to open a new recording without closing
        /// the old recording. Calling this method is only allowed if you opened a file.
        /// </summary>
        /// <param name="hdr">The recording header</param>
        void WriteRecordingHdr(RecordingHeader hdr);

        /// <summary>
        /// Indicate that recording has finished  This is sometimes called Reocrding Complete. 
        /// </summary>
        /// <param name="duration">The recording duration in us.</param>
        void FinishRecording(Int64 duration);

        /// <summary>
        /// Writes an analog data. The type depends on the ADC with of the device.
        /// </summary>
        /// <typeparam name="T">Type of the data buffer</typeparam>
        /// <param name="stream">The handle to the stream.</param>
        /// <param name="id">The stream ID.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="data">The data.</param>
        /// <param name="typeSize">Size of the base type in bytes.</param>
        /// <exception cref="System.ArgumentNullException">Buffer to write is null.</exception>
        void WriteAnalog<T>(Guid stream, int id, Int64 timeStamp, T[] data, int typeSize) where T : struct;

        /// <summary>
        /// Writes a frame data. The type depends on the ADC with of the device.
        /// </summary>
        /// <typeparam name="T">Type of the data buffer</typeparam>
        /// <param name="stream">The handle to the stream.</param>
        /// <param name="id">The stream ID.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="data">The data.</param>
        /// <param name="typeSize">Size of the base type in bytes.</param>
        /// <exception cref="System.ArgumentNullException">Buffer to write is null.</exception>
        void WriteFrame<T>(Guid stream, int id, Int64 timeStamp, T[] data, int typeSize) where T : struct;

        /// <summary>
        /// Write a segment of data to a file.
        /// It uses the generic BRANELORElectricData types.
        /// </summary>
        /// <typeparam name="T">The generic data type.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The stream ID.</param>
        /// <param name="timeStamp">The time value of the event.</param>
        /// <param name="data">A BRANELORElectronicData object which holds the data for all segments.</param>
        /// /// <param name="typeSize">Size of the base type in bytes.</param>
        void WriteSegment<T>(Guid stream, int id, Int64 timeStamp, Dictionary<Int32, T[]> data, int typeSize) where T : struct;

        /// <summary>
        /// Write an event to a file.
        /// It uses the generic <see cref="Event"/> object.
        /// </summary>
        /// <typeparam name="T">The generic data type.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The stream ID.</param>
        /// <param name="timeStamp">The time value of the event.</param>
        /// <param name="duration">The duration value of the event.</param>
        /// <param name="data">The pre-created Event object containing the event data.</param>
        /// /// <param name="typeSize">Size of the base type in bytes.</param>
        void WriteEvent<T>(Guid stream, int id, Int64 timeStamp, Int64 duration, T[] data, int typeSize) where T : struct;

        /// <summary>
        /// Write a time stamp to a file.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The stream ID.</param>
        /// <param name="from">The start time value of the timestamp.</param>
        /// <param name="to">The end time value of the timestamp.</param>
        /// <param name="data">Timestamps to be added. Make sure that order of the timestamps are right.</param>
        void WriteTimeStamp(Guid stream, int id, Int64 from, Int64 to, Int64[] data);
    }
}

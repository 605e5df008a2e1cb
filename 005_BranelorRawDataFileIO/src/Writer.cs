/*
 * Writes a recording file made of fixed-width text lines (a label, a delimiter and a value) mixed
 * with raw binary payloads. The caller opens the file and writes the file header once. For each
 * recording it then writes a recording header, any number of data parts through the Write methods,
 * and calls FinishRecording; the file is closed at the end. Position fields are first written as
 * -1 placeholders, their offsets are kept in members, and later steps seek back, overwrite them in
 * place and seek to the end again. Data parts form two linked chains, one over all parts of a
 * recording in write order and one per entity, and FinishRecording appends an item count table and
 * per-entity offset tables that sample every 10th or 100th part. The header, finish and Write
 * methods take one lock, so the seek, write and seek sequences of different callers do not
 * interleave.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
	/// <summary>
	/// Implements the interface IWriter for writing raw data files.
	/// </summary>
	public class Writer : DataIO, IWriter
	{
		#region labels

		// Keys of the header fields: "label=value", the keys the Reader checks come from StrHeader.
		const string labelMagic = StrHeader.Name;
		const string labelFileHdrStart = StrHeader.FileVersion;
		/// <summary>
		/// The placeholder written under this label is later rewritten with the same label and the
		/// same width of 50, so the line keeps its length and nothing after it moves.
		/// </summary>
		const string labelNextRecordingPos = "FirstRecording";
		const string labelMeaName = "MeaName";
		const string labelMeaSN = "MeaSN";
		const string labelMeaLayout = "MeaLayout";
		const string labelDateTime = "DateTime";
		const string labelDateTimeTicks = "DateTimeTicks";
		const string labelProgName = "ProgramName";
		const string labelProgVer = "ProgramVersion";
		const string labelGUID = "GUID";
		const string labelTickUnitType = "TickUnitType";
		const string labelTickUnitExponent = "TickUnitExponent";
		const string labelFileComment = "FileComment";
		const string labelFileChecksum = "CheckSum";
		const string labelRecordingID = StrHeader.RecordingID;
		const string labelDataStreamBlockSize = "NextDataPart";
		const string labelLastRecordingPos = "NextRecording";
		const string labelLengthDataParts = "LookupTable";
		const string labelRecordingType = "RecordingType";
		const string labelTimeStamp = "TimeStamp";
		/// <summary>
		/// labelRecordingDuration and labelDuration hold the same text, so the line FinishRecording
		/// rewrites through labelDuration matches the one WriteRecordingHdr wrote. WriteEvent also
		/// uses labelDuration for an event's own duration.
		/// </summary>
		const string labelRecordingDuration = "Duration";
		const string labelDuration = "Duration";
		const string labelLabel = "Label";
		const string labelRecordingContainsStreams = StrHeader.RecordingStreams;
		const string labelRecordingComment = "RecordingComment";
		const string labelDataStreamBlockStart = StrHeader.RecordingStreamGUID;
		const string labelStreamType = "StreamType";
		const string labelDataSubType = "DataSubType";
		const string labelSourceStream = "SourceStream";
		/// <summary>
		/// All five per-kind entity count labels resolve to the same StrHeader key; the StreamType
		/// line written before each count is what tells the stream kinds apart.
		/// </summary>
		const string labelFrameBlockStart = StrHeader.RecordingChannelCount;
		const string labelAnalogChannelBlockStart = StrHeader.RecordingChannelCount;
		const string labelEventBlockStart = StrHeader.RecordingChannelCount;
		const string labelSegmentBlockStart = StrHeader.RecordingChannelCount;
		const string labelTimestampBlockStart = StrHeader.RecordingChannelCount;
		/// <summary>
		/// This label precedes every entity id: in the entity headers, in each data part header, in
		/// the item count table and in front of each offset table.
		/// </summary>
		const string labelContinuousChannelBlockStart = StrHeader.BinaryID;
		const string labelDataStreamBlockStartPos = "NextEntityPart";
		const string labelDataStreamBlockEndPos = "OffsetTable";
		const string labelReferenceFrame_Left = "ReferenceFrameLeft";
		const string labelReferenceFrame_Top = "ReferenceFrameTop";
		const string labelReferenceFrame_Right = "ReferenceFrameRight";
		const string labelReferenceFrame_Bottom = "ReferenceFrameBottom";
		const string labelFrame_Left = "FrameLeft";
		const string labelFrame_Top = "FrameTop";
		const string labelFrame_Right = "FrameRight";
		const string labelFrame_Bottom = "FrameBottom";
		const string labelID = "ID";
		const string labelGroupID = "GroupID";
		const string labelDataType = "DataType";
		const string labelADZero = "ADZero";
		const string labelADCBits = "ADCBits";
		const string labelUnit_Type = "UnitType";
		const string labelUnit_Exponent = "UnitExponent";
		const string labelConversionFactor = "ConversionFactor";
		const string labelTick = "Tick";
		const string labelHPFilterType = "HPFilterType";
		const string labelHPFilterOrder = "HPFilterOrder";
		const string labelHPFilterCutOffFrequency = "HPFilterCutOff";
		const string labelLPFilterType = "LPFilterType";
		const string labelLPFilterOrder = "LPFilterOrder";
		const string labelLPFilterCutOffFrequency = "LPFilterCutOff";
		const string labelSelectedSensors = StrHeader.RecordingChannelFrameCFs;
		const string labelDataLength = StrHeader.RecordingChannelCommentByteLength;
		const string labelSrcChCount = StrHeader.RecordingChannelEventsSourceID;
		const string labelSegmentType = "SegmentType";
		const string labelPreInterval = "PreInterval";
		const string labelPostInterval = "PostInterval";
		const string labelFileChannelTable = StrHeader.BinaryCount;
		const string labelNBytesInDataStream = StrHeader.BinaryPosition;
		const string labelDataStreamOffsetCount = "OffsetCount";
		const string labelDataBlockLength = "DataLength";
		const string labelDataStreamBlockPos = "PreviousDataPart";
		const string labelDataStreamBlockId = "PreviousEntityPart";
		const string labelDataFrames = "Items";
		const string labelDataFrameStartAddress = "ItemIndex";
		const string labelFrom = "From";
		const string labelTo = "To";
		const string labelDataBlockID = "DataBlockID";
		const string labelSamples = "Samples";
		const string labelDataBlockMean = "Mean";
		const string labelDataBlockStddev = "StdDev";

		#endregion

		#region members

		/// <summary>
		/// Current recording header.
		/// </summary>
		RecordingHeader current = null;

		/// <summary>
		/// The main file.
		/// </summary>
		BinaryWriter mainFile = null;

		/// <summary>
		/// Synchronization object.
		/// </summary>
		object _sync = new object();

		/// <summary>
		/// Position of the pointer to the first recording.
		/// </summary>
		long firstRecordingPos = -1;

		/// <summary>
		/// Position of the pointer to the next data part.
		/// </summary>
		long nextDataPart = -1;

		/// <summary>
		/// Position of the recording duration.
		/// </summary>
		long recordingDuration = -1;

		/// <summary>
		/// End of the recorded data, where the lookup table starts.
		/// </summary>
		long endOfRecordings = -1;

		/// <summary>
		/// Position of the pointer to the lookup table.
		/// </summary>
		long lengthDataParts = -1;

		/// <summary>
		/// Start position of the current recording.
		/// </summary>
		long recordingStart = -1;

		/// <summary>
		/// Position of the pointer to the next recording.
		/// </summary>
		long nextRecording = -1;

		/// <summary>
		/// Start position of the current data part.
		/// </summary>
		long currentDataPart = -1;

		/// <summary>
		/// Start position of the previous data part.
		/// </summary>
		long prevDataBlockStart = -1;

		/// <summary>
		/// Positions of the pointer to the next data part of each entity.
		/// </summary>
		Dictionary<int, long> fsID_start = new Dictionary<int, long>();

		/// <summary>
		/// Positions of the pointer to the offset table of each entity.
		/// </summary>
		Dictionary<int, long> fsID_end = new Dictionary<int, long>();

		/// <summary>
		/// Positions of the offset table of each entity.
		/// </summary>
		Dictionary<int, long> pos_fsID = new Dictionary<int, long>();

		/// <summary>
		/// Start positions of the last data part of each entity.
		/// </summary>
		Dictionary<int, long> fsID_dataPart = new Dictionary<int, long>();

		/// <summary>
		/// Time stamps and positions of every n-th data part of each entity.
		/// </summary>
		Dictionary<int, List<long>> fsID_offsets = new Dictionary<int, List<long>>();

		/// <summary>
		/// Number of data parts of each entity.
		/// </summary>
		Dictionary<int, int> fsID_dataPartID = new Dictionary<int, int>();

		/// <summary>
		/// Number of data parts between two entries of the offset table.
		/// </summary>
		Dictionary<int, int> fsID_dataPartSize = new Dictionary<int, int>();

		/// <summary>
		/// Buffer array with raw data.
		/// </summary>
		byte[] buffer = new byte[1];

		/// <summary>
		/// Buffer array with raw data.
		/// </summary>
		byte[] buffer_long = new byte[1];

		/// <summary>
		/// Buffer array with raw data.
		/// </summary>
		byte[] buffer_segment = new byte[1];

		/// <summary>
		/// Buffer array with raw data.
		/// </summary>
		byte[] buffer_event = new byte[1];

		#endregion

		#region functions

		/// <summary>
		/// Constructor
		/// </summary>
		public Writer()
		{

		}

		/// <summary>
		/// Open the data file.
		/// </summary>
		/// <param name="fileName"></param>
		public void Open( string fileName )
		{
			// FileMode.Create replaces any existing file of that name. Every other method writes
			// through mainFile, so Open has to come first.
			mainFile = new BinaryWriter( File.Open( fileName, FileMode.Create ) );
		}

		/// <summary>
		/// Close the data file.
		/// </summary>
		public void Close()
		{
			// Closing the BinaryWriter also closes its file stream. This call does not take the
			// lock, so no write may still be running. Calling it before Open throws, because
			// mainFile is still null.
			mainFile.Close();
		}

		/// <summary>
		/// Write file header.
		/// </summary>
		/// <param name="hdr"></param>
		public void WriteFileHdr( FileHeader hdr )
		{
			// This has to be the first write after Open, because it sets firstRecordingPos, which
			// the first WriteRecordingHdr seeks to.
			lock( _sync )
			{
				writeField( 50, labelMagic, Magic );
				writeField( 50, labelFileHdrStart, 14.ToString() );

				// Offset of the FirstRecording placeholder. The first WriteRecordingHdr overwrites
				// its -1 with the start of that recording.
				firstRecordingPos = mainFile.BaseStream.Position;
				writeField(
					50,
					labelNextRecordingPos,
					( -1 ).ToString()
					);

				writeField( 100, labelMeaName, hdr.MeaName );
				writeField( 50, labelMeaSN, hdr.MeaSN );
				writeField( 100, labelMeaLayout, hdr.MeaLayout );
				// The same instant is stored twice: as DateTime.ToString text, which follows the
				// current culture, and as raw ticks.
				DateTime date = new DateTime( hdr.DateTicks );
				writeField( 50, labelDateTime, date.ToString() );
				writeField( 50, labelDateTimeTicks, hdr.DateTicks.ToString() );
				writeField( 50, labelProgName, hdr.ProgramName );
				writeField( 50, labelProgVer, hdr.ProgramVersion );
				writeField( 50, labelGUID, hdr.Guid.ToString() );
				writeField( 50, labelTickUnitType, hdr.TickUnit.Type.ToString() );
				writeField( 50, labelTickUnitExponent, hdr.TickUnit.Exponent.ToString() );

				// The comment uses fieldCommentSize as its width instead of 50. writeField cuts
				// any value longer than that width minus the label length and three characters.
				writeField( fieldCommentSize, labelFileComment, hdr.Comment );
				writeField( 50, labelFileChecksum, hdr.CheckSum.ToString() );
			}
		}

		/// <summary>
		/// Write recording header.
		/// </summary>
		/// <param name="hdr"></param>
		public void WriteRecordingHdr( RecordingHeader hdr )
		{
			// Starts a recording. It resets the per-recording chain state and links the new
			// recording to the previous one or to the file header. It then writes the fixed
			// recording fields and a description of every stream and entity. Data parts can only
			// be written after this call, because the Write methods look up entities in the maps
			// filled here.
			lock( _sync )
			{
				current = hdr;

				// -1 means the recording has no data part yet, so the first part's
				// PreviousDataPart field gets -1.
				prevDataBlockStart = -1;
				fsID_dataPart.Clear();

				nextDataPart = -1;

				// The per-entity maps are emptied because the stream writers below Add every
				// entity id again, and a key left over from the last recording would make Add
				// throw.
				fsID_start.Clear();
				fsID_end.Clear();
				pos_fsID.Clear();
				fsID_offsets.Clear();
				fsID_dataPartID.Clear();
				fsID_dataPartSize.Clear();

				// The position is the end of the file here, because WriteFileHdr ends there and
				// FinishRecording seeks to the end before returning.
				recordingStart = mainFile.BaseStream.Position;

				// nextRecording still holds the offset of the previous recording's NextRecording
				// placeholder. -1 means this is the first recording, so the FirstRecording field
				// of the file header is patched instead.
				if( nextRecording != -1 )
				{
					mainFile.BaseStream.Seek( nextRecording, SeekOrigin.Begin );
					writeField( 50, labelLastRecordingPos, recordingStart.ToString() );
					// Back to the end, so the new recording header is appended after everything
					// written so far.
					mainFile.BaseStream.Seek( 0, SeekOrigin.End );
				}
				else
				{
					mainFile.BaseStream.Seek( firstRecordingPos, SeekOrigin.Begin );
					writeField( 50, labelNextRecordingPos, recordingStart.ToString() );
					mainFile.BaseStream.Seek( 0, SeekOrigin.End );
				}

				writeField( 50, labelRecordingID, hdr.RecordingID.ToString() );

				// The first data part of this recording overwrites this placeholder with its own
				// start, through rewriteOffsets.
				nextDataPart = mainFile.BaseStream.Position;
				writeField( 50, labelDataStreamBlockSize, ( -1 ).ToString() );

				// This stays -1 unless another recording header follows, which is how the end of
				// the recording chain is marked.
				nextRecording = mainFile.BaseStream.Position;
				writeField( 50, labelLastRecordingPos, ( -1 ).ToString() );

				// FinishRecording replaces this -1 with the offset where the item count table
				// begins.
				lengthDataParts = mainFile.BaseStream.Position;
				writeField( 50, labelLengthDataParts, ( -1 ).ToString() );

				writeField( 50, labelRecordingType, hdr.RecordingType.ToString() );
				writeField( 50, labelTimeStamp, hdr.TimeStamp.ToString() );

				// The duration known now is written as a first value, and FinishRecording
				// overwrites it with the duration passed to it.
				recordingDuration = mainFile.BaseStream.Position;
				writeField( 50, labelRecordingDuration, hdr.Duration.ToString() );
				writeField( 200, labelLabel, hdr.Label );

				// The total equals the number of stream blocks that the five calls below write.
				int cnt = 0;
				cnt += hdr.FrameStreams.Count;
				cnt += hdr.AnalogStreams.Count;
				cnt += hdr.EventStreams.Count;
				cnt += hdr.SegmentStreams.Count;
				cnt += hdr.TimeStampStreams.Count;
				writeField( 50, labelRecordingContainsStreams, cnt.ToString() );

				// write the information of stream blocks

				writeFrameStreams( hdr );
				writeAnalogStreams( hdr );
				writeEventStreams( hdr );
				// Segment blocks are written before time stamp blocks, so the order in the file is
				// frame, analog, event, segment, time stamp.
				writeSegmentStreams( hdr );
				writeTimeStampStreams( hdr );

				writeField( fieldCommentSize, labelRecordingComment, hdr.Comment );
			}
		}

		/// <summary>
		/// Write information of FrameStreams.
		/// </summary>
		/// <param name="hdr"></param>
		private void writeFrameStreams( RecordingHeader hdr )
		{
			// Writes one block per frame stream. For each entity it writes an entity header with
			// two pointer placeholders followed by its settings. It also registers the entity in
			// every per-entity map that the Write methods and FinishRecording use.
			foreach( Guid GUID in hdr.FrameStreams.Keys )
			{
				// write common info of the stream

				writeField( 50, labelDataStreamBlockStart, hdr.FrameStreams[GUID].Stream.ToString() );
				writeField( 50, labelStreamType, hdr.FrameStreams[GUID].StreamType.ToString() );
				writeField( 50, labelDataSubType, hdr.FrameStreams[GUID].DataSubType.ToString() );
				writeField( 200, labelLabel, hdr.FrameStreams[GUID].Label );
				writeField( 100, labelSourceStream, hdr.FrameStreams[GUID].SourceStream.ToString() );

				// write entity info

				Dictionary<int, InfoFrame> frames = hdr.FrameStreams[GUID].Entities.GetItems();
				writeField( 50, labelFrameBlockStart, frames.Count.ToString() );

				foreach( InfoFrame st in frames.Values )
				{
					// Entities are keyed by a file-wide data item id from hdr.DataItems, not by
					// the stream-local st.ID. That id must be unique across all streams of the
					// recording, since each Add below throws on a repeated key.
					int id = hdr.DataItems[GUID][st.ID];

					// -1 means this entity has no data part yet, so its first part's
					// PreviousEntityPart field gets -1.
					fsID_dataPart.Add( id, -1 );
					writeField( 50, labelContinuousChannelBlockStart, id.ToString() );

					// write the offset position of the data stream blocks
					fsID_start.Add( id, mainFile.BaseStream.Position );

					// The offset saved just before this NextEntityPart placeholder is where the
					// entity's first data part writes its start. startDataPart then moves the
					// saved offset to each newer part's own placeholder.
					writeField( 50, labelDataStreamBlockStartPos, ( -1 ).ToString() );

					// write the offset position of the data stream blocks
					fsID_end.Add( id, mainFile.BaseStream.Position );
					// The offset of this OffsetTable placeholder was saved in fsID_end.
					// FinishRecording overwrites the placeholder with the start of this entity's
					// offset table.
					writeField( 50, labelDataStreamBlockEndPos, ( -1 ).ToString() );

					// write the info of the stream blocks

					writeField( 50, labelReferenceFrame_Left, st.ReferenceFrame.Left.ToString() );
					writeField( 50, labelReferenceFrame_Top, st.ReferenceFrame.Top.ToString() );
					writeField( 50, labelReferenceFrame_Right, st.ReferenceFrame.Right.ToString() );
					writeField( 50, labelReferenceFrame_Bottom, st.ReferenceFrame.Bottom.ToString() );

					writeField( 50, labelID, st.ID.ToString() );
					writeField( 50, labelGroupID, st.GroupID.ToString() );
					writeField( 200, labelLabel, st.Label );

					writeField( 50, labelFrame_Left, st.Frame.Left.ToString() );
					writeField( 50, labelFrame_Top, st.Frame.Top.ToString() );
					writeField( 50, labelFrame_Right, st.Frame.Right.ToString() );
					writeField( 50, labelFrame_Bottom, st.Frame.Bottom.ToString() );
										
					writeField( 50, labelDataType, ((InfoFrame)st).RawDataType.ToString());
					writeField( 50, labelADZero, ((InfoFrame)st).ADZero.ToString() );
					writeField( 50, labelADCBits, ((InfoFrame)st).ADCBits.ToString() );
					writeField( 50, labelUnit_Type, ((InfoFrame)st).Unit.Type.ToString() );
					writeField( 50, labelUnit_Exponent, ((InfoFrame)st).Unit.Exponent.ToString() );

					List<Location> locs = st.GetSelectedSensors();
					// The count written is that of the selected sensors, while the factor list
					// below covers every position of the Frame rectangle.
					writeField( 50, labelSelectedSensors, locs.Count.ToString() );
					string valAsString = "";
					// Both bounds are inclusive and x is the outer loop, so the factors run column
					// by column. For Left 0, Right 1, Top 0 and Bottom 2 the six values belong to
					// (0,0), (0,1), (0,2), (1,0), (1,1), (1,2).
					for( int x = st.Frame.Left; x <= st.Frame.Right; x++ )
					{
						for( int y = st.Frame.Top; y <= st.Frame.Bottom; y++ )
						{
							valAsString += ( st.GetSensorConversionFactor( x, y ).ToString() ) + " ";
						}
					}
					// Removes the space left after the last factor.
					valAsString = valAsString.TrimEnd( new char[] { ' ' } );
					// The list has no fixed width. The overload used here first writes its
					// character count, including the two line-break characters, and then the
					// unpadded text.
					writeField( valAsString );
					
					writeField( 50, labelTick, ((InfoFrame)st).Tick.ToString() );
					writeField( 50, labelHPFilterType, ((InfoFrame)st).HighPassFilterType );
					writeField( 50, labelHPFilterOrder, ((InfoFrame)st).HighPassFilterOrder.ToString() );
					writeField( 50, labelHPFilterCutOffFrequency, ((InfoFrame)st).HighPassFilterCutOffFrequency.ToString() );

					writeField( 50, labelLPFilterType, ((InfoFrame)st).LowPassFilterType );
					writeField( 50, labelLPFilterOrder, ((InfoFrame)st).LowPassFilterOrder.ToString() );
					writeField( 50, labelLPFilterCutOffFrequency, ((InfoFrame)st).LowPassFilterCutOffFrequency.ToString() );

					// Each entity starts with an empty offset table and a part counter of 0.
					fsID_offsets.Add(id, new List<long>());
					fsID_dataPartID.Add(id, 0);
					// Frame entities add an offset table entry for every 100th part. Analog,
					// event, segment and time stamp entities use 10.
					fsID_dataPartSize.Add(id, 100);
				}
			}
		}

		/// <summary>
		/// Write information of AnalogStreams.
		/// </summary>
		/// <param name="hdr"></param>
		private void writeAnalogStreams( RecordingHeader hdr )
		{
            // Same layout as the frame streams up to the entity pointers, but without reference
            // frame and sensor positions. A single conversion factor follows the unit fields.
            foreach (Guid GUID in hdr.AnalogStreams.Keys)
            {
				// write common info of the stream

				writeField( 50, labelDataStreamBlockStart, hdr.AnalogStreams[GUID].Stream.ToString() );
				writeField( 50, labelStreamType, hdr.AnalogStreams[GUID].StreamType.ToString() );
				writeField( 50, labelDataSubType, hdr.AnalogStreams[GUID].DataSubType.ToString() );
				writeField( 200, labelLabel, hdr.AnalogStreams[GUID].Label );
				writeField( 100, labelSourceStream, hdr.AnalogStreams[GUID].SourceStream.ToString() );

				// write entity info

				Dictionary<int, InfoChannel> channels = hdr.AnalogStreams[GUID].Entities.GetItems();
				writeField( 50, labelAnalogChannelBlockStart, channels.Count.ToString() );

                foreach (InfoChannel st in channels.Values)
                {
					// Same id mapping and uniqueness rule as in writeFrameStreams. Frame and
					// analog ids share the same maps.
					int id = hdr.DataItems[GUID][st.ID];
					
					fsID_dataPart.Add( id, -1 );
					writeField( 50, labelContinuousChannelBlockStart, id.ToString() );

					// write the offset position of the data stream blocks
					fsID_start.Add( id, mainFile.BaseStream.Position );

					writeField( 50, labelDataStreamBlockStartPos, ( -1 ).ToString() );

					// write the offset position of the data stream blocks
					fsID_end.Add( id, mainFile.BaseStream.Position );
					writeField( 50, labelDataStreamBlockEndPos, ( -1 ).ToString() );


					// write the info of the stream blocks

					writeField( 50, labelID, st.ID.ToString() );
					writeField( 50, labelGroupID, st.GroupID.ToString() );
					writeField( 200, labelLabel, st.Label );
										
					writeField( 50, labelDataType, ((InfoChannel)st).RawDataType.ToString() );
					writeField( 50, labelADZero, ((InfoChannel)st).ADZero.ToString() );
					writeField( 50, labelADCBits, ((InfoChannel)st).ADCBits.ToString() );
					writeField( 50, labelUnit_Type, ((InfoChannel)st).Unit.Type.ToString() );
					writeField( 50, labelUnit_Exponent, ((InfoChannel)st).Unit.Exponent.ToString() );
										
					writeField( 50, labelConversionFactor, st.ConversionFactor.ToString() );
					writeField( 50, labelTick, ((InfoChannel)st).Tick.ToString() );
					writeField( 50, labelHPFilterType, ((InfoChannel)st).HighPassFilterType );
					writeField( 50, labelHPFilterOrder, ((InfoChannel)st).HighPassFilterOrder.ToString() );
					writeField( 50, labelHPFilterCutOffFrequency, ((InfoChannel)st).HighPassFilterCutOffFrequency.ToString() );

					writeField( 50, labelLPFilterType, ((InfoChannel)st).LowPassFilterType );
					writeField( 50, labelLPFilterOrder, ((InfoChannel)st).LowPassFilterOrder.ToString() );
					writeField( 50, labelLPFilterCutOffFrequency, ((InfoChannel)st).LowPassFilterCutOffFrequency.ToString() );
					
					fsID_offsets.Add(id, new List<long>());
					fsID_dataPartID.Add(id, 0);
					fsID_dataPartSize.Add(id, 10);
				}
			}
		}

		/// <summary>
		/// Write information in EventStream.
		/// </summary>
		/// <param name="hdr"></param>
		private void writeEventStreams( RecordingHeader hdr )
		{
            // Event entities describe their own data type and then embed a full channel
            // description for each source channel, preceded by how many there are.
            foreach (Guid GUID in hdr.EventStreams.Keys)
            {
				// write common info of the stream

				writeField( 50, labelDataStreamBlockStart, hdr.EventStreams[GUID].Stream.ToString() );
				writeField( 50, labelStreamType, hdr.EventStreams[GUID].StreamType.ToString() );
				writeField( 50, labelDataSubType, hdr.EventStreams[GUID].DataSubType.ToString() );
				writeField( 200, labelLabel, hdr.EventStreams[GUID].Label );
				writeField( 100, labelSourceStream, hdr.EventStreams[GUID].SourceStream.ToString() );

				// write entity info

				Dictionary<int, InfoEvent> events = hdr.EventStreams[GUID].Entities.GetItems();
				writeField( 50, labelEventBlockStart, events.Count.ToString() );

                foreach (InfoEvent st in events.Values)
                {
					int id = hdr.DataItems[GUID][st.ID];
					
					fsID_dataPart.Add(id, -1);
					writeField( 50, labelContinuousChannelBlockStart, id.ToString() );

					// write the offset position of the data stream blocks
					fsID_start.Add( id, mainFile.BaseStream.Position );
					writeField( 50, labelDataStreamBlockStartPos, ( -1 ).ToString() );

					// write the offset position of the data stream blocks
					fsID_end.Add( id, mainFile.BaseStream.Position );
					writeField( 50, labelDataStreamBlockEndPos, ( -1 ).ToString() );
					
					// write the info of the stream blocks

					writeField(50, labelID, st.ID.ToString());
					writeField(50, labelGroupID, st.GroupID.ToString());
					writeField(200, labelLabel, st.Label);

					writeField(50, labelDataType, ((InfoEvent)st).RawDataType.ToString());
					writeField(50, labelSrcChCount, ((InfoEvent)st).SourceChannels.Count.ToString());

                    // Each source channel gets the same settings lines as an analog entity,
                    // without pointer fields. The count written just above gives the number of
                    // these groups.
                    foreach (int chIndex in ((InfoEvent)st).SourceChannels.Keys)
                    {
						InfoChannel srcCh = ((InfoEvent)st).SourceChannels[chIndex];
						
						writeField( 50, labelID, srcCh.ID.ToString() );
						writeField( 50, labelGroupID, srcCh.GroupID.ToString() );
						writeField( 200, labelLabel, srcCh.Label );
						
						writeField( 50, labelDataType, srcCh.RawDataType.ToString() );
						writeField( 50, labelADZero, srcCh.ADZero.ToString() );
						writeField( 50, labelADCBits, srcCh.ADCBits.ToString() );
						writeField( 50, labelUnit_Type, srcCh.Unit.Type.ToString() );
						writeField( 50, labelUnit_Exponent, srcCh.Unit.Exponent.ToString() );
						
						writeField( 50, labelConversionFactor, srcCh.ConversionFactor.ToString() );
						writeField( 50, labelTick, srcCh.Tick.ToString() );
						writeField( 50, labelHPFilterType, srcCh.HighPassFilterType );
						writeField( 50, labelHPFilterOrder, srcCh.HighPassFilterOrder.ToString() );
						writeField( 50, labelHPFilterCutOffFrequency, srcCh.HighPassFilterCutOffFrequency.ToString() );

						writeField( 50, labelLPFilterType, srcCh.LowPassFilterType );
						writeField( 50, labelLPFilterOrder, srcCh.LowPassFilterOrder.ToString() );
						writeField( 50, labelLPFilterCutOffFrequency, srcCh.LowPassFilterCutOffFrequency.ToString() );
					}

					fsID_offsets.Add(id, new List<long>());
					fsID_dataPartID.Add(id, 0);
					fsID_dataPartSize.Add(id, 10);
				}
			}
		}

		/// <summary>
		/// Write information of TimeStampStreams.
		/// </summary>
		/// <param name="hdr"></param>
		private void writeTimeStampStreams( RecordingHeader hdr )
		{
            // Time stamp entities carry only id, group, label and unit before their source
            // channels. The entity itself has no data type or AD lines.
            foreach (Guid GUID in hdr.TimeStampStreams.Keys)
            {
				// write common info of the stream

				writeField( 50, labelDataStreamBlockStart, hdr.TimeStampStreams[GUID].Stream.ToString() );
				writeField( 50, labelStreamType, hdr.TimeStampStreams[GUID].StreamType.ToString() );
				writeField( 50, labelDataSubType, hdr.TimeStampStreams[GUID].DataSubType.ToString() );
				writeField( 200, labelLabel, hdr.TimeStampStreams[GUID].Label );
				writeField( 100, labelSourceStream, hdr.TimeStampStreams[GUID].SourceStream.ToString() );

				// write entity info

				Dictionary<int, InfoTimeStamp> timestamps = hdr.TimeStampStreams[GUID].Entities.GetItems();
				writeField( 50, labelTimestampBlockStart, timestamps.Count.ToString() );
                
                foreach (InfoTimeStamp st in timestamps.Values)
                {
					int id = hdr.DataItems[GUID][st.ID];
					
					fsID_dataPart.Add( id, -1 );
					writeField( 50, labelContinuousChannelBlockStart, id.ToString() );

					// write the offset position of the data stream blocks
					fsID_start.Add( id, mainFile.BaseStream.Position );
					writeField( 50, labelDataStreamBlockStartPos, ( -1 ).ToString() );

					// write the offset position of the data stream blocks
					fsID_end.Add( id, mainFile.BaseStream.Position );
					writeField( 50, labelDataStreamBlockEndPos, ( -1 ).ToString() );

					// write the info of the stream blocks
					writeField(50, labelID, st.ID.ToString());
					writeField(50, labelGroupID, st.GroupID.ToString());
					writeField(200, labelLabel, st.Label);
					
					writeField(50, labelUnit_Type, st.Unit.Type.ToString());
					writeField(50, labelUnit_Exponent, st.Unit.Exponent.ToString());
					
					writeField(50, labelSrcChCount, st.SourceChannels.Count.ToString());

                    foreach (int chIndex in st.SourceChannels.Keys)
                    {
						InfoChannel srcCh = st.SourceChannels[chIndex];
						
						writeField( 50, labelID, srcCh.ID.ToString() );
						writeField( 50, labelGroupID, srcCh.GroupID.ToString() );
						writeField( 200, labelLabel, srcCh.Label );
						
						writeField( 50, labelDataType, srcCh.RawDataType.ToString() );
						writeField( 50, labelADZero, srcCh.ADZero.ToString() );
						writeField( 50, labelADCBits, srcCh.ADCBits.ToString() );
						writeField( 50, labelUnit_Type, srcCh.Unit.Type.ToString() );
						writeField( 50, labelUnit_Exponent, srcCh.Unit.Exponent.ToString() );
						
						writeField( 50, labelConversionFactor, srcCh.ConversionFactor.ToString() );
						writeField( 50, labelTick, srcCh.Tick.ToString() );
						writeField( 50, labelHPFilterType, srcCh.HighPassFilterType );
						writeField( 50, labelHPFilterOrder, srcCh.HighPassFilterOrder.ToString() );
						writeField( 50, labelHPFilterCutOffFrequency, srcCh.HighPassFilterCutOffFrequency.ToString() );

						writeField( 50, labelLPFilterType, srcCh.LowPassFilterType );
						writeField( 50, labelLPFilterOrder, srcCh.LowPassFilterOrder.ToString() );
						writeField( 50, labelLPFilterCutOffFrequency, srcCh.LowPassFilterCutOffFrequency.ToString() );
					}

					fsID_offsets.Add(id, new List<long>());
					fsID_dataPartID.Add(id, 0);
					fsID_dataPartSize.Add(id, 10);
				}
			}
		}

		/// <summary>
		/// Write the information of the SegmentStreams.
		/// </summary>
		/// <param name="hdr"></param>
		private void writeSegmentStreams(RecordingHeader hdr)
		{
            // Segment entities write SegmentType between GroupID and Label, then the pre and post
            // intervals, then their source channels as events do.
            foreach (Guid GUID in hdr.SegmentStreams.Keys)
            {
				// write common info of the stream

				writeField( 50, labelDataStreamBlockStart, hdr.SegmentStreams[GUID].Stream.ToString() );
				writeField( 50, labelStreamType, hdr.SegmentStreams[GUID].StreamType.ToString() );
				writeField( 50, labelDataSubType, hdr.SegmentStreams[GUID].DataSubType.ToString() );
				writeField( 200, labelLabel, hdr.SegmentStreams[GUID].Label );
				writeField( 100, labelSourceStream, hdr.SegmentStreams[GUID].SourceStream.ToString() );

				// write entity info

				Dictionary<int, InfoSegment> segments = hdr.SegmentStreams[GUID].Entities.GetItems();
				writeField( 50, labelSegmentBlockStart, segments.Count.ToString() );

                foreach (InfoSegment st in segments.Values)
                {
					int id = hdr.DataItems[GUID][st.ID];
					
					fsID_dataPart.Add(id, -1);
					writeField( 50, labelContinuousChannelBlockStart, id.ToString() );

					// write the offset position of the data stream blocks
					fsID_start.Add( id, mainFile.BaseStream.Position );
					writeField( 50, labelDataStreamBlockStartPos, ( -1 ).ToString() );
					
					// write the offset position of the data stream blocks
					fsID_end.Add( id, mainFile.BaseStream.Position );
					writeField( 50, labelDataStreamBlockEndPos, ( -1 ).ToString() );	
					
					// write the info of the stream blocks

					writeField(50, labelID, st.ID.ToString());
					writeField(50, labelGroupID, st.GroupID.ToString());
					writeField(50, labelSegmentType, ((InfoSegment)st).SegmentType.ToString());

					writeField(200, labelLabel, st.Label);
					writeField(50, labelPreInterval, ((InfoSegment)st).PreInterval.ToString());
					writeField(50, labelPostInterval, ((InfoSegment)st).PostInterval.ToString());
					
					writeField(50, labelSrcChCount, ((InfoSegment)st).SourceChannels.Count.ToString());

                    foreach (int chIndex in ((InfoSegment)st).SourceChannels.Keys)
                    {
						InfoChannel srcCh = ((InfoSegment)st).SourceChannels[chIndex];
						
						writeField( 50, labelID, srcCh.ID.ToString() );
						writeField( 50, labelGroupID, srcCh.GroupID.ToString() );
						writeField( 200, labelLabel, srcCh.Label );

						writeField( 50, labelDataType, srcCh.RawDataType.ToString() );
						writeField( 50, labelADZero, srcCh.ADZero.ToString() );
						writeField( 50, labelADCBits, srcCh.ADCBits.ToString() );
						writeField( 50, labelUnit_Type, srcCh.Unit.Type.ToString() );
						writeField( 50, labelUnit_Exponent, srcCh.Unit.Exponent.ToString() );

						writeField( 50, labelConversionFactor, srcCh.ConversionFactor.ToString() );
						writeField( 50, labelTick, srcCh.Tick.ToString() );
						writeField( 50, labelHPFilterType, srcCh.HighPassFilterType );
						writeField( 50, labelHPFilterOrder, srcCh.HighPassFilterOrder.ToString() );
						writeField( 50, labelHPFilterCutOffFrequency, srcCh.HighPassFilterCutOffFrequency.ToString() );

						writeField( 50, labelLPFilterType, srcCh.LowPassFilterType );
						writeField( 50, labelLPFilterOrder, srcCh.LowPassFilterOrder.ToString() );
						writeField( 50, labelLPFilterCutOffFrequency, srcCh.LowPassFilterCutOffFrequency.ToString() );
					}
					
					fsID_offsets.Add(id, new List<long>());
					fsID_dataPartID.Add(id, 0);
					fsID_dataPartSize.Add(id, 10);
				}
			}
		}

		/// <summary>
		/// Finish recording.
		/// </summary>
		public void FinishRecording( long duration )
		{
			// Closes the current recording. It appends the item count table and one offset table
			// per entity after the data, then patches the LookupTable, Duration and every
			// OffsetTable placeholder. It must run once per recording, after all its data parts
			// and before the next WriteRecordingHdr, because pos_fsID is only cleared there and a
			// second call would make its Add throw.
			lock( _sync )
			{
				List<int> fsIDs = new List<int>( current.DataItemCounts.Keys );

				// End of the last data part. The LookupTable field will point here.
				long endPos = mainFile.BaseStream.Position;
				this.endOfRecordings = endPos;

				// write number of data items in lookup table
				writeField( 50, labelFileChannelTable, current.DataItemCounts.Count.ToString() );

				// write lookup table
				foreach( int iDataItem in current.DataItemCounts.Keys )
				{
					// One id and count pair is written for each entry of DataItemCounts, which the
					// Write methods increased as parts were written.
					writeField( 50, labelContinuousChannelBlockStart, iDataItem.ToString() );
					long nbytes = current.DataItemCounts[iDataItem];
					writeField( 50, labelNBytesInDataStream, nbytes.ToString() );
				}

				// Offset tables are written for every entity the stream writers registered in
				// fsID_offsets.
				fsIDs = new List<int>( fsID_offsets.Keys );

				// write the offset tables into the file
				for( int iFsID = 0; iFsID < fsIDs.Count; iFsID++ )
				{
					int id = fsIDs[iFsID];
					// Each list holds pairs of time stamp and position as longs. An entity with 25
					// parts and an interval of 10 has entries for parts 0, 10 and 20, which is six
					// longs and 48 bytes.
					byte[] barrray = new byte[fsID_offsets[id].Count * 8];
					// BlockCopy copies the longs as they lie in memory, so they are stored in the
					// machine's byte order.
					Buffer.BlockCopy( fsID_offsets[id].ToArray(), 0, barrray, 0, fsID_offsets[id].Count * 8 );

					pos_fsID.Add( id, mainFile.BaseStream.Position );

					writeField( 50, labelContinuousChannelBlockStart, id.ToString() );
					// The count is the number of longs, which is twice the number of sampled
					// parts.
					writeField( 50, labelDataStreamOffsetCount, fsID_offsets[id].Count.ToString() );

					mainFile.Write( barrray, 0, barrray.Length );
				}

				// write the position of the lookup table
				if (lengthDataParts != -1)
				{
					// lengthDataParts goes back to -1 after the patch, so a later call will not
					// write to this spot again.
					mainFile.BaseStream.Seek(lengthDataParts, SeekOrigin.Begin);
					writeField(50, labelLengthDataParts, endOfRecordings.ToString());
					lengthDataParts = -1;
				}

				// write the recording duration
				if (recordingDuration != -1)
				{
					// The value written in WriteRecordingHdr is replaced by the duration passed
					// here.
					mainFile.BaseStream.Seek(recordingDuration, SeekOrigin.Begin);
					writeField(50, labelDuration, duration.ToString());
					this.recordingDuration = -1;
				}

				for (int iFsID = 0; iFsID < fsIDs.Count; iFsID++)
				{
					int id = fsIDs[iFsID];

					// Each entity's OffsetTable placeholder now receives the offset of its table,
					// recorded in pos_fsID above.
					mainFile.BaseStream.Seek( fsID_end[id], SeekOrigin.Begin );
					writeField( 50, labelDataStreamBlockEndPos, pos_fsID[id].ToString() );
				}
								
				// Back to the end, so the next recording header continues after the tables.
				mainFile.BaseStream.Seek(0, SeekOrigin.End);
			}
		}

		/// <summary>
		/// Writes the value of an AnalogEntity.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="id"></param>
		/// <param name="timeStamp"></param>
		/// <param name="data"></param>
		/// <param name="typeSize"></param>
		public void WriteAnalog<T>( Guid stream, int id, long timeStamp, T[] data, int typeSize ) where T : struct
		{
			// Writes one data part for an analog entity. The values are copied as raw bytes,
			// startDataPart writes the part header, and then the time stamp, the byte length and
			// the payload follow. Buffer.BlockCopy accepts only arrays of primitive types, and
			// typeSize must be the element size in bytes; a larger value makes BlockCopy throw
			// because the byte count exceeds the array.
			lock( _sync )
			{
                // The stream and its stream-local id map to the data item id registered in
                // WriteRecordingHdr. An unknown pair throws KeyNotFoundException.
                int dataItemId = current.DataItems[stream][id];

                int length = data.Length * typeSize;

				// The shared buffer is reallocated only when the payload size changes. It is
				// always written whole, so its length must equal the payload. For example, 1000
				// short samples with typeSize 2 give 2000 bytes.
				if (buffer.Length != length)
					buffer = new byte[length];

				Buffer.BlockCopy( data, 0, buffer, 0, length );

				startDataPart(dataItemId, timeStamp);
				writeField(50, labelTimeStamp, timeStamp.ToString());
				writeField(50, labelDataBlockLength, length.ToString());

				mainFile.Write(buffer, 0, buffer.Length);

				// The counter advances after the part is written, so startDataPart saw this part's
				// 0-based index.
				fsID_dataPartID[dataItemId]++;
				// Analog counts grow by the number of samples, not by one per part; 1000 samples
				// raise the count by 1000.
				current.DataItemCounts[dataItemId] += data.Length;
			}
		}

        /// <summary>
		/// Writes the value of an FrameEntity.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="id"></param>
        /// <param name="timeStamp"></param>
        /// <param name="data"></param>
        /// <param name="typeSize"></param>
        public void WriteFrame<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct
        {
			// Same steps as WriteAnalog, and it uses the same buffer field. The lock keeps the two
			// methods from using that buffer at the same time.
			lock (_sync)
			{
                int dataItemId = current.DataItems[stream][id];

                int length = data.Length * typeSize;

				if (buffer.Length != length)
					buffer = new byte[length];

				Buffer.BlockCopy(data, 0, buffer, 0, length);

				startDataPart(dataItemId, timeStamp);
				writeField(50, labelTimeStamp, timeStamp.ToString());
				writeField(50, labelDataBlockLength, length.ToString());

				mainFile.Write(buffer, 0, buffer.Length);

				fsID_dataPartID[dataItemId]++;
				// Frame counts grow by one per frame.
				current.DataItemCounts[dataItemId] = current.DataItemCounts[dataItemId] + 1;
			}
        }

		/// <summary>
		/// Writes a Segment Entity.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="id"></param>
		/// <param name="timeStamp"></param>
		/// <param name="data"></param>
		/// <param name="typeSize"></param>
		public void WriteSegment<T>( Guid stream, int id, long timeStamp, Dictionary<int, T[]> data, int typeSize ) where T : struct
		{
			// Writes one data part that holds several items of equal size, each preceded by its
			// ItemIndex key.
			lock( _sync )
			{
                int dataItemId = current.DataItems[stream][id];

                // The byte length comes from the first item only and is used for every item. A
                // shorter later item makes BlockCopy throw, and a longer one is cut to that
                // length. With an empty dictionary the length stays 0, the buffer is not resized
                // and no payload follows the Items line.
                int length = 0;
                foreach (KeyValuePair<int, T[]> item in data)
				{
					length = item.Value.Length * typeSize;
					if( buffer_segment.Length != length )
						buffer_segment = new byte[length];
					break;
				}

				startDataPart(dataItemId, timeStamp);
				writeField(50, labelTimeStamp, timeStamp.ToString());
				writeField(50, labelDataBlockLength, length.ToString());
				writeField(50, labelDataFrames, data.Count.ToString());
                
				foreach( KeyValuePair<int, T[]> item in data )
				{
					Buffer.BlockCopy( item.Value, 0, buffer_segment, 0, length );
                    
					writeField(50, labelDataFrameStartAddress, item.Key.ToString());

					// The whole buffer is written, and it matches length because it was resized to
					// the first item above.
					mainFile.Write( buffer_segment, 0, buffer_segment.Length );
				}

				fsID_dataPartID[dataItemId]++;
				current.DataItemCounts[dataItemId] = current.DataItemCounts[dataItemId] + 1;
			}
		}

		/// <summary>
		/// Writes an Event Entity.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="id"></param>
		/// <param name="timeStamp"></param>
		/// <param name="duration"></param>
		/// <param name="data"></param>
		/// <param name="typeSize"></param>
		public void WriteEvent<T>( Guid stream, int id, long timeStamp, long duration, T[] data, int typeSize ) where T : struct
		{
			// Like WriteAnalog, but with its own buffer and a Duration line between the time stamp
			// and the byte length. Each event adds one to the count.
			lock( _sync )
			{
                int dataItemId = current.DataItems[stream][id];

                int length = data.Length * typeSize;

				if( buffer_event.Length != length )
					buffer_event = new byte[length];

				Buffer.BlockCopy( data, 0, buffer_event, 0, length );

				startDataPart(dataItemId, timeStamp);
				writeField( 50, labelTimeStamp, timeStamp.ToString() );
				writeField( 50, labelDuration, duration.ToString() );
				writeField( 50, labelDataBlockLength, length.ToString() );

				mainFile.Write( buffer_event, 0, buffer_event.Length );

				fsID_dataPartID[dataItemId]++;
				current.DataItemCounts[dataItemId] = current.DataItemCounts[dataItemId] + 1;
			}
		}

		/// <summary>
		/// Writes the value of an TimestampEntity.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="id"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="data"></param>
		public void WriteTimeStamp( Guid stream, int id, long from, long to, long[] data )
		{
			// Writes a part of raw longs. from is used as the offset table time stamp, and the
			// count grows by the number of values.
			lock( _sync )
			{
                int dataItemId = current.DataItems[stream][id];

                // Each long takes 8 bytes, so 5 time stamps give 40 bytes.
                int length = data.Length * 8/*sizeof(long)*/;

				if (buffer_long.Length != length)
					buffer_long = new byte[length];

				Buffer.BlockCopy( data, 0, buffer_long, 0, length );

				startDataPart(dataItemId, from);
				writeField( 50, labelFrom, from.ToString() );
				writeField( 50, labelTo, to.ToString() );
				writeField( 50, labelDataBlockLength, length.ToString() );

				mainFile.Write( buffer_long, 0, buffer_long.Length );

				fsID_dataPartID[dataItemId]++;
				current.DataItemCounts[dataItemId] = current.DataItemCounts[dataItemId] + data.Length;
			}
		}
        
		/// <summary>
		/// Write average of an analog stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="id"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="mean"></param>
		/// <param name="stddev"></param>
		/// <param name="samples"></param>
		/// <param name="typeSize"></param>
		public void WriteAverage<T>( Guid stream, int id, long from, long to, T[] mean, T[] stddev, int samples, int typeSize ) where T : struct
		{
			// Both byte copies are made outside the lock into new arrays. stddev is copied with
			// the length of mean, so it needs at least as many elements, or BlockCopy throws.
			int length = mean.Length * typeSize;
			byte[] meanB = new byte[length];
			byte[] stddevB = new byte[length];
			Buffer.BlockCopy( mean, 0, meanB, 0, length );
			Buffer.BlockCopy( stddev, 0, stddevB, 0, length );

			lock( _sync )
			{
                int dataItemId = current.DataItems[stream][id];

				// The offset table receives the part's sequence number in place of a time stamp.
				startDataPart(dataItemId, fsID_dataPartID[dataItemId]);
				
				writeField( 50, labelDataBlockID, fsID_dataPartID[dataItemId].ToString() );
				writeField( 50, labelFrom, from.ToString() );
				writeField( 50, labelTo, to.ToString() );
				writeField( 50, labelSamples, samples.ToString() );
				// Empty text makes writeField write the label alone. Mean and StdDev therefore
				// appear as bare labels, each followed by its DataLength line and its bytes.
				writeField( 50, labelDataBlockMean, "" );
				writeField( 50, labelDataBlockLength, length.ToString() );

				mainFile.Write( meanB, 0, meanB.Length );

				writeField( 50, labelDataBlockStddev, "" );
				writeField( 50, labelDataBlockLength, length.ToString() );

				mainFile.Write( stddevB, 0, stddevB.Length );

				fsID_dataPartID[dataItemId]++;
				current.DataItemCounts[dataItemId] = current.DataItemCounts[dataItemId] + 1;
			}
		}

		#endregion

		#region private functions

		/// <summary>
		/// Starts a new data part: updates the offset table, links the part to the previous parts and writes its header.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="timeStamp"></param>
		private void startDataPart( int id, long timeStamp )
		{
			// Each Write method calls this while holding the lock, with the position at the end of
			// the file. It links the new part into the recording-wide chain and into its entity's
			// chain, then writes the part header with fresh placeholders for the next links.
			currentDataPart = mainFile.BaseStream.Position;

			// Parts whose index is a multiple of the entity's interval go into the offset table.
			// With interval 10, parts 0, 10 and 20 are recorded and parts 1 to 9 are not.
			int rest = fsID_dataPartID[id] % fsID_dataPartSize[id];
			if( rest == 0 )
			{
				fsID_offsets[id].Add( timeStamp );
				fsID_offsets[id].Add( currentDataPart );
			}

			// Overwrites two placeholders with the new start: the NextDataPart of the previous
			// part, or of the recording header, and the NextEntityPart of this entity's previous
			// part, or of its entity header.
			rewriteOffsets( id, currentDataPart );
			writeField( 50, labelContinuousChannelBlockStart, id.ToString() );
			// Backward links come first: the previous part of the whole recording, then the
			// previous part of this entity. Both are -1 for the first one.
			writeField( 50, labelDataStreamBlockPos, prevDataBlockStart.ToString() );

			prevDataBlockStart = currentDataPart;
			writeField( 50, labelDataStreamBlockId, fsID_dataPart[id].ToString() );
			fsID_dataPart[id] = prevDataBlockStart;

			// pointer to the next data part
			nextDataPart = mainFile.BaseStream.Position;
			// Both new placeholders stay -1 if this turns out to be the last part overall or the
			// last of its entity. Their offsets are saved so the next part can fill them.
			writeField( 50, labelDataStreamBlockSize, ( -1 ).ToString() );

			// pointer to the next data part of this entity
			fsID_start[id] = mainFile.BaseStream.Position;
			writeField( 50, labelDataStreamBlockStartPos, ( -1 ).ToString() );
		}

		/// <summary>
		/// Rewrite offset position.
		/// </summary>
		/// <param name="_streamID"></param>
		/// <param name="_pos"></param>
		private void rewriteOffsets( int _streamID, long _pos )
		{
			// Both targets are 50-wide fields written earlier with the same labels, so overwriting
			// them keeps every following byte in place. The final seek returns to the end, where
			// the new part goes.
			mainFile.BaseStream.Seek( nextDataPart, SeekOrigin.Begin );
			writeField( 50, labelDataStreamBlockSize, _pos.ToString() );

			mainFile.BaseStream.Seek( fsID_start[_streamID], SeekOrigin.Begin );
			writeField( 50, labelDataStreamBlockStartPos, _pos.ToString() );

			mainFile.BaseStream.Seek( 0, SeekOrigin.End );
		}
		
		/// <summary>
		/// Write data.
		/// </summary>
		/// <param name="indent"></param>
		/// <param name="label"></param>
		/// <param name="text"></param>
		private void writeField( int indent, string label, string text )
		{
			// Writes one line that fills exactly indent characters, counting the CRLF, by cutting
			// and padding the value. The placeholder rewrites depend on this fixed width.
			// BinaryWriter.Write(char[]) encodes with the writer's encoding, UTF-8 by default, so
			// the width in bytes equals indent only while the text is ASCII.
			string s = "";
			// Empty text writes the label alone, without a delimiter. Null text throws here.
			if( text.Length != 0 )
			{
				// Three characters are reserved beyond the label and the value. With indent 50 and
				// label MeaSN, a 60-character value fails 60 + 5 + 3 < 50 and is cut to 50 - 5 - 3
				// = 42 characters. A label longer than indent - 3 gives a negative Substring
				// length, which throws.
				if( text.Length + label.Length + 3 < indent )
					s = label + delimiter + text;
				else
					s = label + delimiter + text.Substring( 0, indent - label.Length - 3 );
			}
			else
				s = label;

			// PadRight never shortens, so a line already longer than indent - 2 characters stays
			// longer.
			string tmpS = s.PadRight( indent - "\r\n".Length, ' ' ); // there are 2 chars needed for newline
			tmpS += "\r\n";

			mainFile.Write( tmpS.ToCharArray() );
		}

		/// <summary>
		/// Write String at the end of an entity.
		/// </summary>
		/// <param name="text"></param>
		private void writeField( string text )
		{
			// Variable-length field. The DataLength line before it holds the character count of
			// the text plus CRLF, for example 2 for empty text, and the text itself is neither
			// padded nor cut.
			string tmpS = text;
			tmpS += "\r\n";

			writeField(50, labelDataLength, tmpS.Length.ToString());

			mainFile.Write( tmpS.ToCharArray() );
		}

        #endregion
    }
}

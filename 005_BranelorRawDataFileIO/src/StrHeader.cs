namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Keys of the header fields that the Reader checks; the Writer writes its labels from these.
    /// </summary>
    public static class StrHeader
    {
        /// <summary>
        /// Tag that older files put in front of keys; it is removed before a key is compared.
        /// </summary>
        public const string NameTag = "#";

        public const string Name = "Magic";
        public const string FileVersion = "FileVersion";
        public const string RecordingID = "RecordingID";
        public const string RecordingStreams = "RecordingStreams";
        public const string RecordingStreamGUID = "StreamGUID";
        public const string RecordingChannelCount = "EntityCount";
        public const string RecordingChannelCountFrame = "FrameChannelCount";
        public const string RecordingChannelCountAnalog = "AnalogChannelCount";
        public const string RecordingChannelCountEvent = "EventChannelCount";
        public const string RecordingChannelCountSegment = "SegmentChannelCount";
        public const string RecordingChannelCurrentHDRfilePosition = "DataItemID";
        public const string RecordingChannelCurrentHDRfilePositionID = "ChannelID";
        public const string RecordingChannelFrameCFs = "SelectedSensors";
        public const string RecordingChannelCommentByteLength = "TextLength";
        public const string RecordingChannelEventsSourceID = "SourceChannels";
        public const string RecordingChannelTimeStampSourceID = "SourceChannels";
        public const string RecordingChannelSegmentSourceChannelsID = "SourceChannels";
        public const string BinaryID = "DataItemID";
        public const string BinaryCount = "DataItemCount";
        public const string BinaryCountHDR = "DataItemHeaderCount";
        public const string BinaryPosition = "DataItemSize";
    }
}

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Magic and version of a raw data file, read without reading the whole file.
    /// </summary>
    public class InfoFile
    {
        public string Magic { get; private set; }

        public int Version { get; private set; }

        public InfoFile(string magic, int version)
        {
            Magic = magic;
            Version = version;
        }
    }
}

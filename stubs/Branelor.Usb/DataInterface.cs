// Stand-in for Branelor.DataInterface, the vendor's reader of MCD files, which can't be had.
// It reads the program's own raw data files (it is a Reader) and refuses MCD files.
using Branelor.RawDataFileIO;
using CaldaNor;

namespace Branelor.DataInterface
{
    /// <summary>
    /// Location of an experiment file.
    /// </summary>
    public class ExperimentFileInfo
    {
        public string FileDirectory { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// What an opened MCD file holds; empty here.
    /// </summary>
    public class McdFileInfo
    {
    }

    /// <summary>
    /// Reader of MCD files; without the vendor's library no MCD file can be opened.
    /// </summary>
    public class McdFileHandler : Reader
    {
        public McdFileHandler(string pathToConfigFiles)
        {
        }

        public ResultTuple OpenMcdFile(ExperimentFileInfo file, bool readOnlyHeader, out McdFileInfo info)
        {
            info = new McdFileInfo();
            return ResultTuple.CreateFailTuple("MCD files can't be read: the vendor's data interface is not installed.");
        }
    }
}

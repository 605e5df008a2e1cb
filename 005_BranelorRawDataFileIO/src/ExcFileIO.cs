using System;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Branelor.RawDataFileIO.ExcFileIO handles the custom exception
    /// for file input and output, as it is thrown for example if
    /// opening a non-existing file for reading.
    /// </summary>
    public class ExcFileIO : Exception
    {
        public ExcFileIO(string msg)
            : base(msg)
        {
        }
    }
}

using System;



namespace Branelor.WebUpdate.Dialog
{
  /// <summary>
  /// This event arguments are created and send, when the file
  /// download has finisched.
  /// </summary>
  public class FileDownloadFinishedEventArgs : EventArgs
  {
    #region Private attributes
    private string fileName;
    #endregion
    #region constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="fileName">Filename of the downloaded file.</param>
    public FileDownloadFinishedEventArgs(string fileName)
    {
      this.FileName = fileName;
    }
    #endregion
    #region Public properties

    /// <summary>
    /// Filename of the downloaded file.
    /// </summary>
    public string FileName
    {
      get { return fileName; }
      set { this.fileName = value; }
    }
    #endregion
  }
}

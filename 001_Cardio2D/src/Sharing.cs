namespace Cardio2D
{
    /// <summary>
    /// commands that can be sent to the instrument by Cardio2D.exe
    /// </summary>
    public enum enCommand {
        Start = 0,
        Stop,
        NextRecording
    }
    /// <summary>
    /// Tasks that can be selected in Selection panel
    /// </summary>
    public enum enTask {
        Viability = 0,
        Experiment,
        DataAcquisitionSetup,
        /// <summary>
        /// Cardio detection (same as Viability)
        /// </summary>
        DetectCardio = Viability,
        /// <summary>
        /// Offline analysis of a file
        /// </summary>
        FileOffline = 3
    };
    /// <summary>
    /// states of Tasks and its buttons
    /// </summary>
    public enum enTaskState {
      Disabled = 0,
      Enabled,
      Starting,
      StandBy,
      Running,
      Stopping,
      Finished
  }
; }

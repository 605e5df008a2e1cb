/*
 * Holds a settings version and a notify flag, which default to version 1 and notifications on.
 */
namespace Branelor.InstrumentBase
{
    public class Settings
    {        
        public int Version { get; set; }
        public bool Notify { get; set; }
        public Settings()
        {
            Version = 1;
            Notify = true;
        }
    }
}

using CaldaNor;
using WpfTools.MVVM;

namespace Branelor.WpfTools.Update
{
    /// <summary>
    /// The release notes of one version as the update dialog shows them: collapsed or expanded, marked when critical.
    /// </summary>
    public class VersionReleaseNotesViewModel : ViewModelBase
    {
        public VersionString Version { get; private set; }

        public string ReleaseNotes { get; private set; }

        public bool Expanded { get; private set; }

        public bool Critical { get; private set; }

        public void Initialize(VersionString version, string releaseNotes, bool expand, bool critical)
        {
            Version = version;
            ReleaseNotes = releaseNotes;
            Expanded = expand;
            Critical = critical;
            OnChanged(nameof(Version));
            OnChanged(nameof(ReleaseNotes));
            OnChanged(nameof(Expanded));
            OnChanged(nameof(Critical));
        }

        /// <summary>
        /// Expands collapsed notes and collapses expanded ones.
        /// </summary>
        public void CollapseCommand()
        {
            Expanded = !Expanded;
            OnChanged(nameof(Expanded));
        }
    }
}

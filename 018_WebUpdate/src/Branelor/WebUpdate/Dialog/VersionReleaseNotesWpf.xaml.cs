/*
 * Code-behind for a release-notes control that passes setup and collapse clicks on to the view
 * model held in DataContext; if DataContext is not that view model, both calls do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Branelor.WpfTools.Update;
using CaldaNor;

namespace Branelor.WebUpdate.Dialog
{
    /// <summary>
    /// Interaction logic for VersionReleaseNotesWpf.xaml
    /// </summary>
    public partial class VersionReleaseNotesWpf : UserControl
    {
        public VersionReleaseNotesWpf()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this after DataContext is set; otherwise the arguments are silently dropped.
        /// </summary>
        public void Initialize(VersionString version, string releaseNotes, bool expand = false, bool critical = false)
        {
            (DataContext as VersionReleaseNotesViewModel)?.Initialize(version, releaseNotes, expand, critical);
        }
        private void LnkCollap_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as VersionReleaseNotesViewModel)?.CollapseCommand();
        }
    }
}

// Stand-in for the Iocomp plotting component (Iocomp.Delegates): the event handlers 006 subscribes.
using Iocomp.Classes;

namespace Iocomp.Delegates
{
    public delegate void BoundsChangeEventHandler(object sender, BoundsEventArgs e);

    public delegate void PlotChannelDataPointClickEventHandler(object sender, PlotChannelDataPointClickEventArgs e);

    public delegate void PropertyChangeEventHandler(object sender, PropertyChangedEventArgs e);
}

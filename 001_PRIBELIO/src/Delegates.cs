using System;

namespace PRIBELIO
{
    /// <summary>
    /// Names one side of a split tab: 0 is the left page, 1 the right page.
    /// </summary>
    internal class SideEventArgs : EventArgs
    {
        internal SideEventArgs(int side)
        {
            Side = side;
        }

        internal int Side { get; private set; }
    }

    /// <summary>
    /// A gang adjustment made on one fitting page, for the other page to repeat: the display
    /// channel, the change in dB and whether it moves the kneepoint rather than the ORT.
    /// </summary>
    internal class GangAdjustEventArgs : EventArgs
    {
        internal GangAdjustEventArgs(int channel, int delta, bool kneepoint)
        {
            Channel = channel;
            Delta = delta;
            Kneepoint = kneepoint;
        }

        internal int Channel { get; private set; }
        internal int Delta { get; private set; }
        internal bool Kneepoint { get; private set; }
    }

    internal class FittingModeChangeEventArgs : EventArgs
    {
        internal FittingModeChangeEventArgs(bool inFittingMode)
        {
            InFittingMode = inFittingMode;
        }

        internal bool InFittingMode { get; private set; }
    }

    /// <summary>
    /// Carries the fitting splitter position, in percent of the container width, that the user
    /// dragged to.
    /// </summary>
    internal class EditPreferencesEventArgs : EventArgs
    {
        internal EditPreferencesEventArgs(double fittingSliderPercentPosition)
        {
            FittingSliderPercentPosition = fittingSliderPercentPosition;
        }

        internal double FittingSliderPercentPosition { get; private set; }
    }

    internal delegate void SideEventHandler(object sender, SideEventArgs e);
    internal delegate void GangAdjustEventHandler(object sender, GangAdjustEventArgs e);
    internal delegate void FittingModeChangeEventHandler(object sender, FittingModeChangeEventArgs e);
    internal delegate void EditPreferencesEventHandler(object sender, EditPreferencesEventArgs e);
}

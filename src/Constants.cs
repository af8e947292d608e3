/*
 * Gathers shared numeric limits for channel settings, as paired minimums and maximums for
 * backsteps, flow rate, RPM, run time and pause time and single minimums for volume and cycles,
 * plus a few device lookup values.
 */
namespace Calbedor.Cydevio.PumpControl
{
    internal class Constants
    {
        #region Internal Constants

        internal const double DefaultDiameter = 0.13;
        internal const int MinBackSteps = 0;
        internal const int MaxBackSteps = 100;
        internal const double MinFlowRate = 0.002D;
        internal const double MaxFlowRate = 68.0D;
        internal const double MinRPM = 0.0D;
        internal const double MaxRPM = 100.0D;
        /// <summary>
        /// MinRunTime is 0.1 while MinPauseTime is 0, so a pause may be zero but a run may not.
        /// </summary>
        internal const double MinRunTime = 0.1D;
        internal const double MaxRunTime = 3596400.0D;
        internal const double MinPauseTime = 0.0D;
        internal const double MaxPauseTime = 3596400.0D;
        internal const double MinVolume = 0.0D;
        /// <summary>
        /// MinCycles is 1, while ChannelConfigurationData starts Cycles at 0.
        /// </summary>
        internal const int MinCycles = 1;

        #endregion

        #region Miscellaneous Constants

        internal const int Vid = 0x265C;
        internal const int Pid = 0x0001;
        internal const long InvalidHandleValue = -1L;
        internal const int BufferSize = 1024;
        internal const string ClassGuid = "4D36E978-E325-11CE-BFC1-08002BE10318";

        #endregion
    }
}

namespace Calbedor.Cydevio.PumpControl
{
    /// <summary>
    /// One segment of a channel's routine as it appears in a saved routine file.
    /// </summary>
    public class ChannelRoutineSegmentData
    {
        #region Constructors

        /// <summary>
        /// A new instance holds one clockwise cycle in ml/min and ml, as a new segment does.
        /// </summary>
        public ChannelRoutineSegmentData()
        {
            Cycles = 1;
            Direction = Enumerators.Direction.Clockwise;
            FlowRateUnits = Enumerators.FlowRateUnits.ml_min;
            Mode = Enumerators.OperatingMode.Disabled;
            VolumeUnits = Enumerators.VolumeUnits.ml;
        }

        #endregion

        #region Public Instance Properties

        /// <summary>
        /// Plain settable properties so XmlSerializer can read and write each one as an element.
        /// Times are in seconds.
        /// </summary>
        public Enumerators.OperatingMode Mode { get; set; }
        public double StartTime { get; set; }
        public double RunTime { get; set; }
        public int Cycles { get; set; }
        public Enumerators.Direction Direction { get; set; }
        public Enumerators.FlowRateUnits FlowRateUnits { get; set; }
        public double PauseTime { get; set; }
        public double StartingFlowRate { get; set; }
        public double Volume { get; set; }
        public Enumerators.VolumeUnits VolumeUnits { get; set; }
        public double EndingFlowRate { get; set; }
        public double VolumeOverTimeRunTime { get; set; }

        #endregion
    }
}

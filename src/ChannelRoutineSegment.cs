using Calbedor.Cydevio.PumpControl.Managers;

namespace Calbedor.Cydevio.PumpControl
{
	#region Class ChannelRoutineSegment
	/// <summary>
	/// One step of a channel's routine: what the channel pumps, from when, and for how long. Times
	/// are in seconds from the start of the routine.
	/// </summary>
	public class ChannelRoutineSegment
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets the operating mode the channel runs in for this segment.
		/// </summary>
		public Enumerators.OperatingMode Mode { get; set; }

		/// <summary>
		/// Gets or sets the start of the segment, in seconds from the start of the routine.
		/// </summary>
		public double StartTime { get; set; }

		/// <summary>
		/// Gets or sets the run time of one cycle, in seconds. Volume modes get it from the pump
		/// through the <see cref="Manager"/>.
		/// </summary>
		public double RunTime { get; set; }

		/// <summary>
		/// Gets or sets the number of run and pause cycles.
		/// </summary>
		public int Cycles { get; set; }

		/// <summary>
		/// Gets or sets the pumping direction.
		/// </summary>
		public Enumerators.Direction Direction { get; set; }

		/// <summary>
		/// Gets or sets the units of both flow rates.
		/// </summary>
		public Enumerators.FlowRateUnits FlowRateUnits { get; set; }

		/// <summary>
		/// Gets or sets the pause after each run, in seconds.
		/// </summary>
		public double PauseTime { get; set; }

		/// <summary>
		/// Gets or sets the flow rate at the start of the segment; the only rate of every mode but
		/// the variable flow rate.
		/// </summary>
		public double StartingFlowRate { get; set; }

		/// <summary>
		/// Gets or sets the flow rate at the end of a variable flow rate segment.
		/// </summary>
		public double EndingFlowRate { get; set; }

		/// <summary>
		/// Gets or sets the volume to pump.
		/// </summary>
		public double Volume { get; set; }

		/// <summary>
		/// Gets or sets the units of the volume.
		/// </summary>
		public Enumerators.VolumeUnits VolumeUnits { get; set; }

		/// <summary>
		/// Gets or sets the time, in seconds, over which the volume is pumped in volume over time
		/// mode.
		/// </summary>
		public double VolumeOverTimeRunTime { get; set; }

		/// <summary>
		/// Gets the end of the segment, in seconds from the start of the routine: StartTime +
		/// Cycles × (RunTime + PauseTime).
		/// </summary>
		public double EndTime
		{
			get { return StartTime + (Cycles * (RunTime + PauseTime)); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the routine has started this segment.
		/// </summary>
		public bool AlreadyStarted { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this variable flow rate segment is running.
		/// </summary>
		public bool IsRunning { get; set; }

		/// <summary>
		/// Gets the manager that asks the pump for the segment's run time.
		/// </summary>
		public SegmentManager Manager { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelRoutineSegment"/> class, clockwise,
		/// in ml/min and ml, for one cycle.
		/// </summary>
		/// <param name="channel">The channel the segment runs on.</param>
		public ChannelRoutineSegment(Channel channel)
		{
			this.Mode = Enumerators.OperatingMode.Disabled;
			this.Direction = Enumerators.Direction.Clockwise;
			this.FlowRateUnits = Enumerators.FlowRateUnits.ml_min;
			this.VolumeUnits = Enumerators.VolumeUnits.ml;
			this.Cycles = 1;
			this.Manager = new SegmentManager(channel, this);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Sets the starting flow rate to the volume pumped over the volume over time run time, in
		/// the segment's flow rate units. A rate in RPM cannot be derived from a volume, so in RPM
		/// the starting flow rate is left as it is.
		/// </summary>
		public void SetFlowRateToVolumeOverTime()
		{
			double volumeInML;
			switch (this.VolumeUnits)
			{
				case Enumerators.VolumeUnits.L:
					volumeInML = this.Volume * 1000;
					break;
				case Enumerators.VolumeUnits.ul:
					volumeInML = this.Volume / 1000;
					break;
				default:
					volumeInML = this.Volume;
					break;
			}

			// The run time is in seconds and the rate per minute.
			double flowRateInMLPerMin = volumeInML / (this.VolumeOverTimeRunTime / 60);

			switch (this.FlowRateUnits)
			{
				case Enumerators.FlowRateUnits.L_min:
					this.StartingFlowRate = flowRateInMLPerMin / 1000;
					break;
				case Enumerators.FlowRateUnits.ml_min:
					this.StartingFlowRate = flowRateInMLPerMin;
					break;
				case Enumerators.FlowRateUnits.ul_min:
					this.StartingFlowRate = flowRateInMLPerMin * 1000;
					break;
			}
		}

		/// <summary>
		/// Gets the flow rate of a variable flow rate segment at the given time: it goes in a
		/// straight line from the starting flow rate at StartTime to the ending flow rate at EndTime,
		/// and holds those rates before and after.
		/// </summary>
		/// <param name="elapsedMs">The time since the routine started, in milliseconds.</param>
		/// <returns>The flow rate, in the segment's flow rate units.</returns>
		public double GetVariableFlowRate(long elapsedMs)
		{
			double elapsedSeconds = elapsedMs / 1000.0;

			if (elapsedSeconds <= this.StartTime)
				return this.StartingFlowRate;
			if (elapsedSeconds >= this.EndTime)
				return this.EndingFlowRate;

			return this.StartingFlowRate + ((this.EndingFlowRate - this.StartingFlowRate)
				* (elapsedSeconds - this.StartTime) / (this.EndTime - this.StartTime));
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Saves this instance.
		/// </summary>
		/// <returns>The segment's values as they are written to a routine file.</returns>
		internal ChannelRoutineSegmentData Save()
		{
			ChannelRoutineSegmentData result = new ChannelRoutineSegmentData();

			result.Mode = this.Mode;
			result.StartTime = this.StartTime;
			result.RunTime = this.RunTime;
			result.Cycles = this.Cycles;
			result.Direction = this.Direction;
			result.FlowRateUnits = this.FlowRateUnits;
			result.PauseTime = this.PauseTime;
			result.StartingFlowRate = this.StartingFlowRate;
			result.Volume = this.Volume;
			result.VolumeUnits = this.VolumeUnits;
			result.EndingFlowRate = this.EndingFlowRate;
			result.VolumeOverTimeRunTime = this.VolumeOverTimeRunTime;
			return result;
		}
		#endregion
	}
	#endregion
}

namespace Calbedor.Cydevio.PumpControl
{
	#region Class Segment
	/// <summary>
	/// One cycle of a routine segment as the segment viewer draws it.
	/// </summary>
	public class Segment
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets where the cycle starts, as a percentage of the viewed width.
		/// </summary>
		public double StartTime { get; set; }

		/// <summary>
		/// Gets or sets where the cycle ends, as a percentage of the viewed width.
		/// </summary>
		public double EndTime { get; set; }

		/// <summary>
		/// Gets or sets the routine segment the cycle belongs to.
		/// </summary>
		public ChannelRoutineSegment ChannelRoutineSegment { get; set; }

		/// <summary>
		/// Gets or sets the channel routine that holds the segment.
		/// </summary>
		public ChannelRoutine ChannelRoutine { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Segment"/> class.
		/// </summary>
		/// <param name="start">The start, as a percentage of the viewed width.</param>
		/// <param name="end">The end, as a percentage of the viewed width.</param>
		/// <param name="channelRoutineSegment">The routine segment.</param>
		/// <param name="channelRoutine">The channel routine that holds the segment.</param>
		public Segment(double start, double end, ChannelRoutineSegment channelRoutineSegment, ChannelRoutine channelRoutine)
		{
			this.StartTime = start;
			this.EndTime = end;
			this.ChannelRoutineSegment = channelRoutineSegment;
			this.ChannelRoutine = channelRoutine;
		}
		#endregion
	}
	#endregion
}

using System.Collections.Generic;

namespace Calbedor.Cydevio.PumpControl
{
	#region Class ChannelRoutine
	public class ChannelRoutine
	{
		#region Public Properties
		/// <summary>
		/// Gets the segments.
		/// </summary>
		/// <value>The segments.</value>
		public List<ChannelRoutineSegment> Segments { get; private set; }

		/// <summary>
		/// Gets or sets the name of the pump.
		/// </summary>
		/// <value>The name of the pump.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the channel.
		/// </summary>
		/// <value>The channel.</value>
		public Channel Channel { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is pump.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is pump; otherwise, <c>false</c>.
		/// </value>
		public bool IsPump { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelRoutine"/> class.
		/// </summary>
		/// <param name="pumpName">Name of the pump.</param>
		public ChannelRoutine(string pumpName)
		{
			this.Name = pumpName;
			this.Segments = new List<ChannelRoutineSegment>();
			this.IsPump = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelRoutine"/> class.
		/// </summary>
		/// <param name="channel">The channel.</param>
		public ChannelRoutine(Channel channel)
		{
			this.Channel = channel;
			this.Name = channel.Name;
			this.Segments = new List<ChannelRoutineSegment>();
			this.IsPump = false;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds the segment.
		/// </summary>
		/// <param name="newSegment">The segment.</param>
		/// <returns>True if the segment was added; false if not.</returns>
		public bool AddSegment(ChannelRoutineSegment newSegment)
		{
			// Segments are treated as half-open [StartTime, EndTime), so a segment may start
			// exactly where another ends.
			bool foundOverlap = false;

			foreach(ChannelRoutineSegment segment in Segments)
			{
				// The new segment starts inside an existing one.
				if(newSegment.StartTime >=  segment.StartTime && newSegment.StartTime < segment.EndTime)
					foundOverlap = true;
				// The new segment ends inside an existing one.
				if(newSegment.EndTime > segment.StartTime && newSegment.EndTime <= segment.EndTime)
					foundOverlap = true;
				// The new segment fully covers an existing one.
				if(newSegment.StartTime < segment.StartTime && newSegment.EndTime > segment.EndTime)
					foundOverlap = true;
			}

			// On overlap the list is left unchanged and RoutineManager is not notified.
			if(!foundOverlap)
			{
				Segments.Add(newSegment);
				// Runs only after a successful add, so listeners always see the new segment
				// already in the list.
				RoutineManager.Instance.SegmentModified();
			}

			return !foundOverlap;
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Saves this instance.
		/// </summary>
		/// <returns></returns>
		internal ChannelRoutineData Save()
		{
			ChannelRoutineData result = new ChannelRoutineData();

			result.ChannelName = this.Name;
			// A pump-level routine has no Channel, so reading the number there would throw;
			// ChannelNumber keeps its default.
			if (this.IsPump == false)
				result.ChannelNumber = this.Channel.Number;
			result.IsPump = this.IsPump;
			List<ChannelRoutineSegmentData> ds = new List<ChannelRoutineSegmentData>();

			foreach (ChannelRoutineSegment s in this.Segments)
			{
				ds.Add(s.Save());
			}
			result.ChannelSegments = ds.ToArray();
			return result;
		}
		#endregion
	}
	#endregion
}

using System.Collections.Generic;

namespace Calbedor.Cydevio.PumpControl
{
	#region Class SegmentGridRowData
	/// <summary>
	/// What one row of the segment viewer shows: a pump, or a channel and its segments.
	/// </summary>
	public class SegmentGridRowData
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets the name shown at the start of the row.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the channel routine the row shows.
		/// </summary>
		public ChannelRoutine Channel { get; set; }

		/// <summary>
		/// Gets a value indicating whether the row is a pump row; taken from the channel routine.
		/// </summary>
		public bool IsPump
		{
			get { return this.Channel.IsPump; }
		}

		/// <summary>
		/// Gets the segments shown in the row.
		/// </summary>
		public List<Segment> Segments { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SegmentGridRowData"/> class with no segments.
		/// </summary>
		public SegmentGridRowData()
		{
			this.Segments = new List<Segment>();
		}
		#endregion
	}
	#endregion
}

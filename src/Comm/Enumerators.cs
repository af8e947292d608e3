namespace Calbedor.Cydevio.PumpControl.Comm
{
	/// <summary>
	/// Contains all the enumerators I/O APP uses.
	/// </summary>
	public class Enumerators
	{
		/// <summary>
		/// Describes the different types of requests for the pump.
		/// Convert the data from the pump by using the appropriate logic for each
		/// request type
		/// </summary>
		public enum RequestType
		{
			/// <summary>
			/// None.
			/// </summary>
			None,
			
			/// <summary>
			/// Pump drive messages.
			/// </summary>
			PumpDrive,

			/// <summary>
			/// Operating Modes messages.
			/// </summary>
			OperatingModes,

			/// <summary>
			/// Configuration Messages.
			/// </summary>
			Configuration,

			/// <summary>
			/// Calibration Messages.
			/// </summary>
			Calibration,

			/// <summary>
			/// System messages.
			/// </summary>
			System,
			
			/// <summary>
			/// Channel status.
			/// </summary>
			ChannelStatus,

			/// <summary>
			/// Get the segment framework version of RT.
			/// </summary>
			GetSegmentRunTime
		}
	}
}

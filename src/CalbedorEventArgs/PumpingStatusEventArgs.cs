namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	/// <summary>
	/// An event arguments class for a pumping status.
	/// </summary>
	public class PumpingStatusEventArgs : System.EventArgs
	{
		/// <summary>
		/// Builds a PumpingStatusEventArgs object with the given parameters.
		/// </summary>
		/// <param name="channelNumber">The channel number of the channel whose status this is.</param>
		/// <param name="data">The data that this event is based on.</param>
		public PumpingStatusEventArgs(int channelNumber, string data)
		{
			ChannelNumber = channelNumber;
			// Null data is stored as an empty string and whitespace is trimmed, so Data is never
			// null.
			Data = (data ?? "").Trim();
		}

		/// <summary>
		/// The channel number for this pump status.
		/// </summary>
		public int ChannelNumber { get; private set; }

		/// <summary>
		/// The data that this event is based on.
		/// </summary>
		public string Data { get; private set; }
	}
}

using System;

using Calbedor.Cydevio.PumpControl.Utility;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;

namespace Calbedor.Cydevio.PumpControl
{
	#region Class CalibrationManager
	/// <summary>
	/// The Calibration Manager communicates with a specified Channel to allow calibration of a pumping channel.
	/// </summary>
	/// <remarks>
	/// Because this is a pumping channel, we've used several patterns that are NOT RECOMMENDED in robust software 
	/// systems. The majority of these issues are stated here again for completeness, but should be reviewed more 
	/// thoroughly before making any serious changes to this component.
	/// 1) Many of the constructors make calls to the channel & port, which may not be instantiated yet. 
	///    Therefore, the calling code must ensure that this Manager is instantiated AFTER the channel & port 
	///    instantiation.
	/// </remarks>
	public class CalibrationManager
	{
		#region Private Variables
		private Port port;
		private Channel channel;
		#endregion

		public CalibrationManager(Channel channel)
		{
			this.channel = channel;
			// The channel's Pump and its Port must already exist here, or this line throws; create
			// the manager only after both.
			port = channel.Pump.Port;

			// Subscribes to every channel's data on the shared port, so the handler has to filter
			// by channel number.
			port.ChannelDataReceived += this.ParentChannelDataReceived;

			// Placeholder in the same hours:minutes:seconds shape that FormatLastCalibrationTime
			// produces.
			this.TimeSinceLastCalibration = "000:00:00";
		}

		#region Properties
		public string TimeSinceLastCalibration { get; set; }		
		#endregion
	
		#region Methods
		/// <summary>
		/// Splits a count of seconds into hhh:mm:ss. For example, 3725 gives 1 hour, a 125 second
		/// remainder, 2 minutes and 5 seconds, so "001:02:05". Hours wider than three digits are
		/// not cut short, and negative input falls through to the seconds branch unchanged.
		/// </summary>
		public static string FormatLastCalibrationTime(int lastTime)
		{
			double hours	= 0;
			double minutes	= 0;
			double seconds	= 0;

			if(lastTime >= 3600)
			{
				hours = Math.Floor((Convert.ToDouble(lastTime) / 3600));
				double remainder = Convert.ToDouble(lastTime) - (hours * 3600);

				if(remainder >= 60)
				{
					minutes = Math.Floor(remainder / 60);
					seconds = remainder - (minutes * 60);
				}
				else
				{
					seconds = remainder;
				}
			}
			else if(lastTime >= 60)
			{
				minutes = Math.Floor(Convert.ToDouble(lastTime) / 60);
				seconds = Convert.ToDouble(lastTime) - (minutes * 60);
			}
			else
			{
				seconds = Convert.ToDouble(lastTime);
			}

			return hours.ToString().PadLeft(3, '0') + ":" + minutes.ToString().PadLeft(2, '0') + ":" + seconds.ToString().PadLeft(2, '0');
		}
		#endregion
		
		#region Event Hander
		/// <summary>
		/// Occurs when channel status data has been received.
		/// </summary>
		public event StatusEventHandler Status;
		#endregion
		
		#region Event Handlers
		void LoadManager(Message message)
		{
			// A reply of "#" carries no value, so it is ignored rather than parsed as a time.
			if(message.Text == "#") return;
			
			switch(message.Command)
			{
				case "xX":
					// Text that does not convert yields 0, which formats as "000:00:00".
					channel.TimeSinceLastCalibration = CalibrationManager.FormatLastCalibrationTime(Common.ConvertToInt(message.Text, 0));
					break;
			}
		}
		#endregion

		#region Port Listeners
		void ParentChannelDataReceived(object sender, DataReceivedEventArgs e)
		{
			// The port raises this for every channel, so data for other channels is dropped here.
			if(e.Data.ChannelNumber == channel.Number)
			{
				switch(e.Data.RequestType)
				{
					case Comm.Enumerators.RequestType.Calibration:
						Message message = new Message(e.Data.Text);
						message.ChannelNumber = channel.Number;
						// The request's original text becomes the command that LoadManager
						// switches on.
						message.Command = e.Data.OriginalMessageText;
						this.LoadManager(message);
						break;
					case Comm.Enumerators.RequestType.ChannelStatus:
						// No event is raised when nobody has subscribed.
						if(Status != null)
							Status(this, new CalbedorEventArgs.PumpingStatusEventArgs(channel.Number, e.Data.Text));
						break;
				}
			}
		}
		#endregion
	
		#region Events
		public delegate void StatusEventHandler(object sender, PumpingStatusEventArgs e);
		#endregion
	}
	#endregion
}

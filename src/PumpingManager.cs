/*
 * The constructor subscribes to the port's ChannelDataReceived event and builds a timer, and
 * StartRealTimeUpdate and StopRealTimeUpdate only start and stop that timer. Each tick sends a
 * volume-total query and a time-total query through the channel. ParentChannelDataReceived takes
 * the replies for this channel and hands pump drive replies to LoadValue, which parses them and
 * writes them onto the channel. The timer has no synchronizing object, so its ticks run on a
 * thread-pool thread. Dispose detaches from the port, which otherwise keeps a reference to this
 * manager and keeps calling it.
 */
using System;
using System.Globalization;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;
using Calbedor.Cydevio.PumpControl.Comm;
using Calbedor.Cydevio.PumpControl.Utility;

namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// Listens to the pump's port for one channel: replies to its pump drive queries fill the
	/// channel's values and totals, and its status events are passed on while it runs. Like the
	/// CalibrationManager it must be made after the channel's pump and port.
	/// </summary>
	public class PumpingManager : IDisposable
	{
		#region Events
		/// <summary>
		/// Raised only after a volume-total or time-total reply has been stored on the channel, so
		/// one timer tick can raise it twice.
		/// </summary>
		public delegate void UpdateTotalsHandler();
		public event UpdateTotalsHandler UpdateTotals;

		/// <summary>
		/// Raised for each status reply addressed to this channel, whether or not the channel has
		/// finished.
		/// </summary>
		public delegate void StatusEventHandler(object sender, PumpingStatusEventArgs e);
		public event StatusEventHandler Status;
		#endregion

		private readonly Channel channel;
		/// <summary>
		/// Kept so that Dispose detaches from the same port the constructor attached to.
		/// </summary>
		private readonly Port port;
		private readonly System.Timers.Timer timer;

		public PumpingManager(Channel channel)
		{
			this.channel = channel;
			port = channel.Pump.Port;
			// Without a port, no replies reach this manager.
			if (port != null)
			{
				port.ChannelDataReceived += ParentChannelDataReceived;
			}

			// While the pump's screens are shown the totals are asked for once a second.
			timer = new System.Timers.Timer(1000);
			// Each tick sends two queries, and LoadValue matches their replies by the command
			// text.
			timer.Elapsed += delegate
			{
				channel.SendMessage(new Message(channel.Number, Protocol.GetChannelVolumeTotal));
				channel.SendMessage(new Message(channel.Number, Protocol.GetChannelTimeTotal));
			};
		}

		public void StartRealTimeUpdate()
		{
			timer.Start();
		}

		public void StopRealTimeUpdate()
		{
			timer.Stop();
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
			// Detaching keeps the port from calling a disposed manager.
			if (port != null)
			{
				port.ChannelDataReceived -= ParentChannelDataReceived;
			}
		}

		private void ParentChannelDataReceived(object sender, DataReceivedEventArgs e)
		{
			// Replies for other channels on the same port are ignored.
			if (e.Data.ChannelNumber != channel.Number)
			{
				return;
			}
			// A reply whose number fails to parse is logged and dropped, while any other exception
			// reaches whoever raised the port event.
			try
			{
				switch (e.Data.RequestType)
				{
					case Comm.Enumerators.RequestType.PumpDrive:
						LoadValue(e.Data.OriginalMessageText, e.Data.Text);
						break;
					case Comm.Enumerators.RequestType.ChannelStatus:
						// Started is cleared before Status is raised, so handlers already see the
						// stopped state.
						if (channel.HasChannelFinished(e.Data.Text))
						{
							channel.Started = false;
						}
						if (Status != null)
						{
							Status(this, new PumpingStatusEventArgs(channel.Number, e.Data.Text));
						}
						break;
				}
			}
			catch (FormatException ex)
			{
				Common.WriteToErrorLog(ex);
			}
		}

		/// <summary>
		/// Acknowledgements and failures carry no value and are skipped.
		/// </summary>
		private void LoadValue(string command, string text)
		{
			// Empty replies and Positive or Negative answers are skipped as well, before any
			// parsing.
			if (text.Length == 0 || text == Protocol.Ack || text == Protocol.Failed
				|| text == Protocol.Positive || text == Protocol.Negative)
			{
				return;
			}

			Enumerators.FlowRateUnits flowRateUnits;
			Enumerators.VolumeUnits volumeUnits;
			// The reply text alone does not say which value it holds, so the command that asked
			// for it decides, and commands not listed here are ignored.
			switch (command)
			{
				case Protocol.GetCurrentPumpMode:
					// The cast has no range check, so an unknown number is stored as an undefined
					// mode.
					channel.Mode = (Enumerators.OperatingMode)Convert.ToInt32(text, CultureInfo.InvariantCulture);
					break;
				case Protocol.GetDirection:
					// Any reply other than the counterclockwise code counts as clockwise.
					channel.Direction = text == Protocol.Counterclockwise ? Enumerators.Direction.Counterclockwise : Enumerators.Direction.Clockwise;
					break;
				case Protocol.GetSetFlowRate:
					// Flow rate replies and RPM replies both write FlowRate, and Mode picks which
					// one is kept, so these cases rely on the mode reply having been stored first.
					if (channel.Mode != Enumerators.OperatingMode.RPMMode)
					{
						channel.FlowRate = Protocol.ConvertExponentToFlowRate(text, out flowRateUnits);
						channel.FlowRateUnits = flowRateUnits;
					}
					break;
				case Protocol.GetSetRPM:
					if (channel.Mode == Enumerators.OperatingMode.RPMMode)
					{
						// The reply is in hundredths of a revolution per minute, so 1250 becomes
						// 12.5.
						channel.FlowRate = Convert.ToInt32(text, CultureInfo.InvariantCulture) / 100.0;
						channel.FlowRateUnits = Enumerators.FlowRateUnits.RPM;
					}
					break;
				case Protocol.GetSetVolume:
					channel.Volume = Protocol.ConvertExponentToVolume(text, out volumeUnits);
					channel.VolumeUnits = volumeUnits;
					break;
				case Protocol.GetSetRunTime:
					channel.RunTime = Protocol.ConvertTime(text);
					break;
				case Protocol.GetSetPauseTime:
					channel.PauseTime = Protocol.ConvertTime(text);
					break;
				case Protocol.GetSetCycleCount:
					channel.Cycles = Convert.ToInt32(text, CultureInfo.InvariantCulture);
					break;
				case Protocol.GetSetChannelRollerCount:
					channel.RollerCount = Convert.ToInt32(text, CultureInfo.InvariantCulture);
					break;
				case Protocol.GetChannelTotalRevolutions:
					// Read as a 64-bit number, so totals beyond the int range still parse.
					channel.TotalRevolutions = Convert.ToInt64(text, CultureInfo.InvariantCulture);
					break;
				case Protocol.GetChannelVolumeTotal:
					// For example, 250 ml becomes 0.25 and 250 L stays 250, while any unit other
					// than L or ml is divided by a million.
					double volume = Protocol.ConvertExponentToVolume(text, out volumeUnits);
					// The total is kept in litres.
					channel.TotalVolume = volumeUnits == Enumerators.VolumeUnits.L ? volume
						: volumeUnits == Enumerators.VolumeUnits.ml ? volume / 1000 : volume / 1000000;
					RaiseUpdateTotals();
					break;
				case Protocol.GetChannelTimeTotal:
					channel.TotalTime = Protocol.ConvertTime(text);
					RaiseUpdateTotals();
					break;
			}
		}

		/// <summary>
		/// Does nothing when no one is subscribed.
		/// </summary>
		private void RaiseUpdateTotals()
		{
			if (UpdateTotals != null)
			{
				UpdateTotals();
			}
		}
	}
}

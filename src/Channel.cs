using System;
using System.Globalization;
using Calbedor.Cydevio.PumpControl.Comm;

namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// One pumping channel of a pump. It keeps the channel's settings and totals, and sends its
	/// commands through the pump's port; replies are read back by its PumpingManager.
	/// </summary>
	public class Channel : IDisposable
	{
		#region Events
		public delegate void StartEventHandler();
		public event StartEventHandler StartEvent;

		public delegate void StopEventHandler();
		public event StopEventHandler StopEvent;
		#endregion

		#region Constructor
		/// <summary>
		/// The managers listen on the pump's port, so they are made only once the port exists;
		/// the channel then reads its configuration from the pump.
		/// </summary>
		public Channel(int number, Pump pump)
		{
			Number = number;
			Pump = pump;
			Name = ResourceManager.GetString("ChannelUpperCase") + " " + number;
			Mode = Enumerators.OperatingMode.Disabled;
			Direction = Enumerators.Direction.Clockwise;
			FlowRateUnits = Enumerators.FlowRateUnits.ml_min;
			VolumeUnits = Enumerators.VolumeUnits.ml;
			Cycles = Constants.MinCycles;
			TimeSinceLastCalibration = "000:00:00";

			PumpingManager = new PumpingManager(this);
			if (pump.Port != null)
			{
				CalibrationManager = new CalibrationManager(this);
				GetChannelConfigurationFromPump();
			}
			SetStartValues();
		}
		#endregion

		#region Properties
		public int Number { get; set; }
		public string Name { get; set; }
		public Pump Pump { get; private set; }
		public PumpingManager PumpingManager { get; private set; }
		public CalibrationManager CalibrationManager { get; private set; }

		public bool Started { get; set; }
		public bool CalibrationRunning { get; set; }
		public bool ExceedError { get; set; }

		public Enumerators.OperatingMode Mode { get; set; }
		public Enumerators.Direction Direction { get; set; }
		public double FlowRate { get; set; }
		public Enumerators.FlowRateUnits FlowRateUnits { get; set; }
		public double Volume { get; set; }
		public Enumerators.VolumeUnits VolumeUnits { get; set; }
		/// <summary>Seconds.</summary>
		public double RunTime { get; set; }
		/// <summary>Seconds.</summary>
		public double PauseTime { get; set; }
		public int Cycles { get; set; }
		public int RollerCount { get; set; }

		/// <summary>Litres pumped since the last reset.</summary>
		public double TotalVolume { get; set; }
		/// <summary>Seconds pumped since the last reset.</summary>
		public double TotalTime { get; set; }
		public long TotalRevolutions { get; set; }
		public string TimeSinceLastCalibration { get; set; }

		/// <summary>
		/// The values as they were when the run started, shown again when it ends.
		/// </summary>
		public double StartPauseTime { get; private set; }
		public double StartRunTime { get; private set; }
		public double StartVolume { get; private set; }
		public int StartCycles { get; private set; }
		#endregion

		#region Settings
		public void SetStartValues()
		{
			StartPauseTime = PauseTime;
			StartRunTime = RunTime;
			StartVolume = Volume;
			StartCycles = Cycles;
		}

		/// <summary>
		/// Disabled and variable flow rate have no command of their own, so nothing is sent for
		/// them.
		/// </summary>
		public void SetMode(Enumerators.OperatingMode mode)
		{
			Mode = mode;
			string command = Protocol.GetProtocolForMode(ModeToSend());
			if (command.Length > 0)
			{
				SendCommand(command, string.Empty);
			}
		}

		public void SetFlowRate(double flowRate)
		{
			FlowRate = flowRate;
			string command = FlowRateUnits == Enumerators.FlowRateUnits.RPM ? Protocol.GetSetRPM : Protocol.GetSetFlowRate;
			SendCommand(command, Protocol.ConvertFlowRateValueToExponent(flowRate, FlowRateUnits));
		}

		public void SetVolume(double volume)
		{
			Volume = volume;
			SendCommand(Protocol.GetSetVolume, Protocol.ConvertVolumeValueToExponent(volume, VolumeUnits));
		}

		public void SetRunTime(double runTime)
		{
			RunTime = runTime;
			SendCommand(Protocol.GetSetRunTime, ToTenths(runTime));
		}

		public void SetPauseTime(double pauseTime)
		{
			PauseTime = pauseTime;
			SendCommand(Protocol.GetSetPauseTime, ToTenths(pauseTime));
		}

		public void SetCycles(int cycles)
		{
			Cycles = cycles;
			SendCommand(Protocol.GetSetCycleCount, cycles.ToString(CultureInfo.InvariantCulture).PadLeft(4, '0'));
		}

		public void SetDirection(Enumerators.Direction direction)
		{
			Direction = direction;
			SendCommand(direction == Enumerators.Direction.Clockwise ? Protocol.Clockwise : Protocol.Counterclockwise, string.Empty);
		}

		/// <summary>
		/// Sends the mode, the direction and the values that the mode uses.
		/// </summary>
		public void SetPumpingCommands()
		{
			SetMode(Mode);
			SetDirection(Direction);
			if (Mode != Enumerators.OperatingMode.VolumeOverTimeMode)
			{
				SetFlowRate(FlowRate);
			}
			if (Mode == Enumerators.OperatingMode.VolumeMode || Mode == Enumerators.OperatingMode.VolumePauseMode
				|| Mode == Enumerators.OperatingMode.VolumeOverTimeMode)
			{
				SetVolume(Volume);
			}
			if (Mode == Enumerators.OperatingMode.TimeMode || Mode == Enumerators.OperatingMode.TimePauseMode
				|| Mode == Enumerators.OperatingMode.VolumeOverTimeMode)
			{
				SetRunTime(RunTime);
			}
			if (Mode == Enumerators.OperatingMode.TimePauseMode || Mode == Enumerators.OperatingMode.VolumePauseMode)
			{
				SetPauseTime(PauseTime);
				SetCycles(Cycles);
			}
		}
		#endregion

		#region Running
		public void Start()
		{
			SetStartValues();
			SendCommand(Protocol.StartPumping, string.Empty);
			Started = true;
			if (StartEvent != null)
			{
				StartEvent();
			}
		}

		public void Stop()
		{
			SendCommand(Protocol.StopPumping, string.Empty);
			Started = false;
			if (StopEvent != null)
			{
				StopEvent();
			}
		}

		/// <summary>
		/// Starting sends the channel's settings first.
		/// </summary>
		public void StartStop(bool start)
		{
			if (start)
			{
				SetPumpingCommands();
				Start();
			}
			else
			{
				Stop();
			}
		}

		/// <summary>
		/// A run is over on the stop event (^X) or on a status whose state is Stopped.
		/// </summary>
		public bool HasChannelFinished(string data)
		{
			data = (data ?? "").Trim();
			if (data.StartsWith(Protocol.EventCharacter + Protocol.ChannelStop))
			{
				return true;
			}
			string[] fields = data.Split('|');
			return fields.Length > 1 && fields[1] == Protocol.Stopped;
		}

		public bool IsChannelPaused(string state)
		{
			return (state ?? "").Trim() == Protocol.Paused;
		}
		#endregion

		#region Pump Data
		public void SendMessage(Message message)
		{
			Pump.SendMessage(message);
		}

		public void ResetTotals()
		{
			SendCommand(Protocol.ResetChannelVolumeTotal, string.Empty);
			SendCommand(Protocol.ResetChannelTimeTotal, string.Empty);
			TotalVolume = 0;
			TotalTime = 0;
		}

		public void ResetRevolutions()
		{
			SendCommand(Protocol.ResetChannelTotalRevolutions, string.Empty);
			TotalRevolutions = 0;
		}

		/// <summary>
		/// Asks the pump for the channel's settings and totals; the replies fill this channel
		/// through its PumpingManager, and the short wait lets them arrive before the screens read
		/// them.
		/// </summary>
		public void GetChannelConfigurationFromPump()
		{
			string[] queries =
			{
				Protocol.GetCurrentPumpMode, Protocol.GetDirection, Protocol.GetSetFlowRate, Protocol.GetSetRPM,
				Protocol.GetSetVolume, Protocol.GetSetRunTime, Protocol.GetSetPauseTime, Protocol.GetSetCycleCount,
				Protocol.GetSetChannelRollerCount, Protocol.GetChannelVolumeTotal, Protocol.GetChannelTimeTotal,
				Protocol.GetChannelTotalRevolutions
			};
			foreach (string query in queries)
			{
				SendCommand(query, string.Empty);
			}
			System.Threading.Thread.Sleep(200);
		}

		public ChannelConfigurationData SaveChannelData()
		{
			return new ChannelConfigurationData
			{
				Index = Number,
				Name = Name,
				Cycles = Cycles,
				FlowRate = FlowRate,
				FlowRateUnits = FlowRateUnits,
				UseRPM = FlowRateUnits == Enumerators.FlowRateUnits.RPM,
				Volume = Volume,
				VolumeUnits = VolumeUnits,
				RunTime = RunTime,
				PauseTime = PauseTime,
				RollerCount = RollerCount,
				Direction = Direction,
				PumpMode = Mode
			};
		}

		/// <summary>
		/// Takes the saved values and sends them to the pump. A flow rate or volume of -1 was never
		/// set, so it is not sent.
		/// </summary>
		public Channel LoadChannelData(ChannelConfigurationData data)
		{
			if (data.Name.Trim().Length > 0)
			{
				Name = data.Name.Trim();
			}
			RollerCount = data.RollerCount;
			SendCommand(Protocol.GetSetChannelRollerCount, RollerCount.ToString(CultureInfo.InvariantCulture).PadLeft(4, '0'));
			FlowRateUnits = data.FlowRateUnits;
			VolumeUnits = data.VolumeUnits;
			SetMode(data.PumpMode);
			SetDirection(data.Direction);
			if (data.FlowRate >= 0)
			{
				SetFlowRate(data.FlowRate);
			}
			if (data.Volume >= 0)
			{
				SetVolume(data.Volume);
			}
			SetRunTime(data.RunTime);
			SetPauseTime(data.PauseTime);
			SetCycles(Math.Max(data.Cycles, Constants.MinCycles));
			SetStartValues();
			return this;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Flow rate mode with RPM units runs the pump in its RPM mode.
		/// </summary>
		private Enumerators.OperatingMode ModeToSend()
		{
			if (Mode == Enumerators.OperatingMode.FlowRateMode && FlowRateUnits == Enumerators.FlowRateUnits.RPM)
			{
				return Enumerators.OperatingMode.RPMMode;
			}
			return Mode;
		}

		private void SendCommand(string command, string text)
		{
			SendMessage(new Message(text, Number, command));
		}

		private static string ToTenths(double seconds)
		{
			return ((long)Math.Round(seconds * 10)).ToString(CultureInfo.InvariantCulture).PadLeft(8, '0');
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			PumpingManager.Dispose();
		}
		#endregion
	}
}

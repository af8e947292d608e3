/*
 * Covers one channel run started from the Channel API and from the Pumping screen: the settings
 * are sent, status lines are collected, the end is detected, and values are read back from the
 * pump. It also checks the exceed-capabilities error, entry validation through message boxes, and
 * exponent strings under a decimal-comma culture. Further cases keep values of 1000 and more
 * through their boxes' Leave handlers and classify status strings as finished or paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Controls;
using Calbedor.Cydevio.PumpControl.Exceptions;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class PumpingTests
	{
		[Fact]
		public void ARunSendsTheSettingsReadsTheStatusAndEndsStopped()
		{
			using (PumpStandIn standIn = new PumpStandIn(2))
			using (Pump pump = new Pump("Pump 1", new Port(standIn.PortName, 1)))
			{
				Channel channel = pump.Channels[0];
				List<string> status = new List<string>();
				// Status events may arrive on the port's reader thread, so the list is locked here
				// and at every read in the test.
				channel.PumpingManager.Status += (sender, e) => { lock (status) status.Add(e.Data); };
				channel.Mode = Enumerators.OperatingMode.TimeMode;
				channel.FlowRateUnits = Enumerators.FlowRateUnits.ml_min;
				channel.FlowRate = 10;
				channel.RunTime = 1.5;

				channel.StartStop(true);

				Assert.True(channel.Started);
				// First a ^U1|A| line must appear and then Started must clear, so status is seen
				// during the run and the stop is noticed after it.
				Assert.True(PumpStandIn.WaitFor(() => { lock (status) return status.Exists(s => s.StartsWith("^U1|A|")); }));
				Assert.True(PumpStandIn.WaitFor(() => !channel.Started));
				Assert.Contains("^X1", status);

				// RunTime and Mode are cleared locally, so the values awaited next can only come
				// from the pump's reply.
				channel.RunTime = 0;
				channel.Mode = Enumerators.OperatingMode.Disabled;
				channel.GetChannelConfigurationFromPump();
				Assert.True(PumpStandIn.WaitFor(() => channel.RunTime == 1.5 && channel.TotalTime > 0));
				Assert.Equal(Enumerators.OperatingMode.TimeMode, channel.Mode);
				// The comparison uses three decimal places, so small rounding in the read-back
				// rate still passes.
				Assert.Equal(10, channel.FlowRate, 3);
			}
		}

		[Fact]
		public void ARateBeyondTheChannelStopsItAndReportsTheChannel()
		{
			using (PumpStandIn standIn = new PumpStandIn(2))
			using (Pump pump = new Pump("Pump 1", new Port(standIn.PortName, 1)))
			{
				Exception error = null;
				pump.Error += e => error = e;
				Channel channel = pump.Channels[1];
				channel.Mode = Enumerators.OperatingMode.FlowRateMode;
				channel.FlowRate = 5;
				channel.StartStop(true);

				// A rate of 500 on a channel running at 5 is expected to fail as an
				// ExceedCapabilitiesException raised through pump.Error. That exception carries
				// channel number 2 and the same Channel object, and the channel is left stopped.
				channel.SetFlowRate(500);

				Assert.True(PumpStandIn.WaitFor(() => error != null));
				ExceedCapabilitiesException exceed = Assert.IsType<ExceedCapabilitiesException>(error);
				Assert.Equal(2, exceed.ChannelNumber);
				Assert.Same(channel, exceed.Channel);
				Assert.True(channel.ExceedError);
				Assert.False(channel.Started);
			}
		}

		[Fact]
		public void TheScreenStartsARunOnlyWithValidEntries()
		{
			List<string> messages = new List<string>();
			using (PumpStandIn standIn = new PumpStandIn(1))
			using (PumpStandIn.DismissMessageBoxes(messages))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				ChannelPumping control = (ChannelPumping)form.Pumps[0].PumpingScreen.ChannelControls.Single();
				Func<string, Control> field = name => (Control)typeof(ChannelPumping).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
				MethodInfo startClick = typeof(ChannelPumping).GetMethod("StartChannelClick", BindingFlags.NonPublic | BindingFlags.Instance);
				((ComboBox)field("operationMode")).SelectedIndex = (int)Enumerators.OperatingMode.TimeMode;
				field("flowRateEntry").Text = "5";

				// A run time of 0.05 is refused here and abc is refused next; each refusal adds
				// one message box and leaves the channel stopped.
				field("runTimeEntry").Text = "0.05";
				startClick.Invoke(control, new object[] { null, EventArgs.Empty });
				Assert.True(PumpStandIn.WaitFor(() => messages.Count == 1));
				Assert.False(control.Channel.Started);

				field("runTimeEntry").Text = "abc";
				startClick.Invoke(control, new object[] { null, EventArgs.Empty });
				Assert.True(PumpStandIn.WaitFor(() => messages.Count == 2));
				Assert.False(control.Channel.Started);

				field("runTimeEntry").Text = "1";
				// The Leave handler runs first, as it would when the box loses focus, so the typed
				// 1 is taken before Start is clicked.
				typeof(ChannelPumping).GetMethod("runTimeEntry_Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { null, EventArgs.Empty });
				startClick.Invoke(control, new object[] { null, EventArgs.Empty });
				Assert.True(control.Channel.Started);
				Assert.Equal(Enumerators.OperatingMode.TimeMode, control.Channel.Mode);
				Assert.True(PumpStandIn.WaitFor(() => !control.Channel.Started));
				// The valid run adds no box, so the count stays at the two refusals.
				Assert.Equal(2, messages.Count);
				form.Close();
			}
		}

		[Fact]
		public void PumpValuesReadTheSameUnderADecimalComma()
		{
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// Under de-DE the comma is the decimal separator, yet both conversions must still give
			// 0.125 for the same string.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Enumerators.FlowRateUnits rateUnits;
				Enumerators.VolumeUnits volumeUnits;
				Assert.Equal(0.125, Comm.Protocol.ConvertExponentToFlowRate("1250E-1", out rateUnits));
				Assert.Equal(0.125, Comm.Protocol.ConvertExponentToVolume("1250E-1", out volumeUnits));
			}
			finally
			{
				// This is restored in finally, so a failed assertion does not leave later code on
				// this thread in de-DE.
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// Values of a thousand and more are shown so that leaving their boxes reads them back and
		/// sends them to the pump.
		/// </summary>
		[Fact]
		public void LeavingTheBoxesKeepsValuesOfAThousandAndMore()
		{
			List<string> messages = new List<string>();
			using (PumpStandIn standIn = new PumpStandIn(1))
			using (PumpStandIn.DismissMessageBoxes(messages))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				ChannelPumping control = (ChannelPumping)form.Pumps[0].PumpingScreen.ChannelControls.Single();
				Channel channel = control.Channel;
				// The test waits for the pump's initial reply, after which RunTime is 60, so that
				// reply cannot overwrite the values set below.
				Assert.True(PumpStandIn.WaitFor(() => channel.RunTime == 60));
				channel.FlowRateUnits = Enumerators.FlowRateUnits.ul_min;
				channel.FlowRate = 1500;
				channel.Volume = 2500;
				channel.RunTime = 1000;
				channel.PauseTime = 1200;
				// Each Leave handler then parses the text LoadFromManager wrote. No message may
				// appear, so every shown value of 1000 or more must parse back.
				control.LoadFromManager(channel);

				foreach (string box in new[] { "flowRateEntry", "volumeEntry", "runTimeEntry", "pauseTimeEntry" })
				{
					PumpStandIn.Call(control, box + "_Leave", null, EventArgs.Empty);
				}

				Assert.Empty(messages);
				// Run and pause time are cleared and the pump is read again, which shows the Leave
				// handlers sent 1000 and 1200.
				channel.RunTime = channel.PauseTime = 0;
				channel.GetChannelConfigurationFromPump();
				Assert.True(PumpStandIn.WaitFor(() => channel.RunTime == 1000 && channel.PauseTime == 1200));
				form.Close();
			}
		}

		/// <summary>
		/// ^X1 and a C state count as finished, while A and B do not; only B counts as paused.
		/// </summary>
		[Theory]
		[InlineData("^X1", true)]
		[InlineData("^U1|C|0|0|0", true)]
		[InlineData("^U1|A|25|0|1", false)]
		[InlineData("^U1|B|25|0|1", false)]
		public void TheStatusTellsWhenARunHasFinished(string status, bool finished)
		{
			Channel channel = new Channel(1, new Pump("Pump 1"));

			// For ^U1|B|25|0|1, Substring(4, 1) gives B, so the run is expected to be paused. ^X1
			// has only three characters and passes an empty string, which is expected not to be
			// paused.
			Assert.Equal(finished, channel.HasChannelFinished(status));
			Assert.Equal(status.Contains("|B|"), channel.IsChannelPaused(status.Length > 4 ? status.Substring(4, 1) : ""));
		}
	}
}

/*
 * Drives a channel's calibration screen by reflection against a PumpStandIn process. Enter sets a
 * private text box and Click calls a private handler, in place of the user's typing and clicking.
 * The first test waits for the calibration clock to move, runs a calibration, applies a measured
 * volume, and then expects an empty target to be refused with one message. The second test opens
 * Factory Service first and expects one failed command to show exactly one message.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Controls;
using Calbedor.Cydevio.PumpControl.Exceptions;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class CalibrationTests
	{
		/// <summary>
		/// The field is looked up by name. A renamed field makes GetField return null, and a field
		/// that is not a TextBox fails the cast, so the test throws instead of passing silently.
		/// </summary>
		private static void Enter(ChannelCalibration control, string field, string text)
		{
			((TextBox)typeof(ChannelCalibration).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control)).Text = text;
		}

		private static void Click(ChannelCalibration control, string handler)
		{
			// The control is passed as sender with empty event args, so the handler must have the
			// standard EventHandler signature.
			typeof(ChannelCalibration).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { control, EventArgs.Empty });
		}

		[Fact]
		public void ACalibrationRunsAndTheMeasuredVolumeRestartsTheClock()
		{
			System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
			using (PumpStandIn standIn = new PumpStandIn(2))
			using (PumpStandIn.DismissMessageBoxes(messages))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				ChannelCalibration control = (ChannelCalibration)form.Pumps[0].CalibrationScreen.ChannelControls.First();
				Channel channel = control.Channel;
				Exception error = null;
				control.CalibrationError += (number, e) => error = e;
				bool sawCalibrating = false;
				channel.CalibrationManager.Status += (sender, e) => sawCalibrating |= e.Data.StartsWith("^U1|D|");
				// The stand-in counts whole seconds since it started.
				System.Threading.Thread.Sleep(1000);
				// This is sent after the one-second sleep, so the time read back is no longer
				// 000:00:00, which the following wait depends on.
				channel.SendMessage(new Message(channel.Number, "xX"));
				Assert.True(PumpStandIn.WaitFor(() => channel.TimeSinceLastCalibration != "000:00:00"));

				Enter(control, "targetVolumeEntry", "1");
				Enter(control, "calibrationTimeEntry", "2");
				Click(control, "StartCalibrationClick");

				// This is checked at once, before any reply is pumped, so the click itself is
				// expected to set the running flag.
				Assert.True(channel.CalibrationRunning);
				Assert.True(PumpStandIn.WaitFor(() => !channel.CalibrationRunning));
				Assert.True(sawCalibrating);
				Enter(control, "measuredVolumeEntry", "0.9");
				Click(control, "ApplyClick");
				// Applying 0.9 against the target of 1 is expected to reset the clock to
				// 000:00:00, the reverse of the earlier wait.
				Assert.True(PumpStandIn.WaitFor(() => channel.TimeSinceLastCalibration == "000:00:00"));
				Assert.Null(error);

				Enter(control, "targetVolumeEntry", "");
				Click(control, "StartCalibrationClick");
				// The refusal reaches CalibrationError at once, while the message box is only
				// counted later, when WaitFor runs DoEvents and the dismissing timer fires.
				Assert.IsType<UIValidationException>(error);
				Assert.False(channel.CalibrationRunning);
				Assert.True(PumpStandIn.WaitFor(() => messages.Count == 1));
				form.Close();
			}
		}

		/// <summary>
		/// The screens that View > Factory Service replaces no longer answer the port, so a
		/// failed calibration command shows one message.
		/// </summary>
		[Fact]
		public void AfterFactoryServiceAFailedCalibrationCommandShowsOneMessage()
		{
			System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
			using (PumpStandIn standIn = new PumpStandIn(1))
			using (PumpStandIn.DismissMessageBoxes(messages))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				PumpStandIn.Call(form, "FactoryServiceClick", null, EventArgs.Empty);

				form.Pumps[0].Pump.Channels[0].SendMessage(new Message("Q", 1, "xR"));

				// WaitFor returns false only after the full 2000 ms pass with at most one message,
				// so this deliberately waits the whole time to rule out a second box.
				Assert.False(PumpStandIn.WaitFor(() => messages.Count > 1, 2000));
				Assert.Single(messages);
				form.Close();
			}
		}
	}
}

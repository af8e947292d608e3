/*
 * Tests for the pump settings screens, run against a PumpStandIn whose PortName the MainForm
 * opens. Private fields and handlers are reached through PumpStandIn.Field and PumpStandIn.Call.
 * Each test edits a control and then invokes the save step directly. To prove that values reached
 * the pump, a test clears the local copy, queries again and polls with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Controls;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void ARenamedChannelIsRetitledOnEveryScreen()
		{
			using (PumpStandIn standIn = new PumpStandIn(2))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				PumpDisplay pumpDisplay = form.Pumps[0];
				pumpDisplay.LoadScreens();
				PumpGlobalSettings settings = (PumpGlobalSettings)PumpStandIn.Field(pumpDisplay.GlobalSettingsScreen, "settings");
				// Column 0, row 1 holds the row for channel index 1, which the assertions below
				// check.
				ChannelSettings row = (ChannelSettings)((TableLayoutPanel)PumpStandIn.Field(settings, "channelLayout")).GetControlFromPosition(0, 1);

				((TextBox)PumpStandIn.Field(row, "nameEntry")).Text = "Right";
				// Setting Text only fills the box, so the private SaveName is called to store the
				// name.
				PumpStandIn.Call(row, "SaveName");

				Assert.Equal("Right", pumpDisplay.Pump.Channels[1].Name);
				// The new name must appear on the second channel control of each of these three
				// screens.
				foreach (Calbedor.Cydevio.PumpControl.Controls.Screen screen in new[] { pumpDisplay.HomeScreen, pumpDisplay.PumpingScreen, pumpDisplay.CalibrationScreen })
				{
					Assert.Equal("Right", screen.ChannelControls.ElementAt(1).TitleText);
				}
				form.Close();
			}
		}

		[Fact]
		public void TheFactoryScreenChangesTheChannelCountKeepingRollerCounts()
		{
			List<string> messages = new List<string>();
			using (PumpStandIn standIn = new PumpStandIn(4))
			using (PumpStandIn.DismissMessageBoxes(messages))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				PumpDisplay pumpDisplay = form.Pumps[0];
				Pump pump = pumpDisplay.Pump;
				// After this raw message, channel 1's configuration is read back, and the wait
				// expects its roller count to be 5. The other channels are later expected to show
				// 8.
				pump.SendMessage(new Message("0005", 2, "xB"));
				pump.Channels[1].GetChannelConfigurationFromPump();
				Assert.True(PumpStandIn.WaitFor(() => pump.Channels[1].RollerCount == 5));
				// The private click handler is called with a null sender to show the screen. The
				// FactoryService control is the first child of that screen's panel.
				PumpStandIn.Call(form, "FactoryServiceClick", null, EventArgs.Empty);
				FactoryService factory = (FactoryService)((Control)PumpStandIn.Field(pumpDisplay.FactoryServiceScreen, "panel")).Controls[0];
				PumpStandIn.Call(factory, "SetUp");
				PumpStandIn.Call(factory, "LoadDisplay");
				TableLayoutPanel rollers = (TableLayoutPanel)PumpStandIn.Field(factory, "rollerLayout");
				// One roller row for each of the four channels.
				Assert.Equal(4, rollers.Controls.Count);

				((ComboBox)PumpStandIn.Field(factory, "channels")).SelectedIndex = 2;

				// Index 2 selects three channels, so the list index is the channel count minus
				// one.
				Assert.Equal(3, pump.Channels.Count);
				// The remaining channels keep their counts, including the 5 read earlier for
				// channel 1.
				Assert.Equal(new[] { 8, 5, 8 }, Enumerable.Range(0, 3).Select(i => ((ChannelRollers)rollers.GetControlFromPosition(0, i)).RollerCount));
				((ChannelRollers)rollers.GetControlFromPosition(0, 2)).RollerCount = 6;
				PumpStandIn.Call(factory, "SaveClick", null, EventArgs.Empty);

				Assert.Equal(3, pumpDisplay.HomeScreen.ChannelControls.Count());
				// Zeroing the local values means the wait can only pass once the query reloads
				// them from the pump.
				pump.ChannelCount = 0;
				pump.Channels[2].RollerCount = 0;
				pump.QueryCommunicationInfo();
				Assert.True(PumpStandIn.WaitFor(() => pump.ChannelCount == 3 && pump.Channels[2].RollerCount == 6));
				// DismissMessageBoxes gathers any message box text, so an empty list means none
				// appeared.
				Assert.Empty(messages);
				form.Close();
			}
		}

		/// <summary>
		/// A language that the Factory Service list does not name stays as the pump reported it,
		/// and the other settings are saved.
		/// </summary>
		[Fact]
		public void TheFactoryScreenSavesAPumpOfAnUnlistedLanguage()
		{
			using (PumpStandIn standIn = new PumpStandIn(1))
			using (PumpStandIn.DismissMessageBoxes(new List<string>()))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				PumpDisplay pumpDisplay = form.Pumps[0];
				Pump pump = pumpDisplay.Pump;
				PumpStandIn.Call(form, "FactoryServiceClick", null, EventArgs.Empty);
				FactoryService factory = (FactoryService)((Control)PumpStandIn.Field(pumpDisplay.FactoryServiceScreen, "panel")).Controls[0];
				// SetUp fills an empty language, which the wait shows becomes "English".
				pump.Language = "";
				PumpStandIn.Call(factory, "SetUp");
				Assert.True(PumpStandIn.WaitFor(() => pump.Language == "English"));
				// "7" is a value the Factory Service list does not contain.
				pump.Language = "7";
				PumpStandIn.Call(factory, "LoadDisplay");
				((TextBox)PumpStandIn.Field(factory, "serialNumberEntry")).Text = "SN21";

				PumpStandIn.Call(factory, "SaveClick", null, EventArgs.Empty);

				Assert.Equal("7", pump.Language);
				pump.SerialNumber = "";
				pump.QueryCommunicationInfo();
				Assert.True(PumpStandIn.WaitFor(() => pump.SerialNumber == "SN21"));
				form.Close();
			}
		}
	}
}

/*
 * Builds a MainForm over one or two PumpStandIn ports and checks the whole window. It covers one
 * pump display per port, each screen parented in its tab when a pump is chosen, the event
 * subscriptions of Home channel controls, saving a value still in an edit box, and a configuration
 * file's round trip back to the pump. Private fields and handlers are reached through
 * PumpStandIn.Field and Call, and Application.DoEvents lets queued UI work run between steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Controls;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class MainFormTests
	{
		[Fact]
		public void TheProgramStartsWithOnePumpPerPort()
		{
			using (PumpStandIn first = new PumpStandIn(4))
			using (PumpStandIn second = new PumpStandIn(2))
			using (MainForm form = new MainForm(new[] { first.PortName, second.PortName }))
			{
				// Names follow the port order, counting from one, so the first port gives Pump 1.
				Assert.Equal(new[] { "Pump 1", "Pump 2" }, form.Pumps.Select(p => p.Pump.Name));
				Assert.Equal(new[] { 4, 2 }, form.Pumps.Select(p => p.Pump.Channels.Count));
				// RoutineManager.Instance is a shared singleton, so the form is expected to hand
				// it the same pumps in the same order.
				Assert.Equal(form.Pumps.Select(p => p.Pump), RoutineManager.Instance.Pumps);
				Assert.Equal(4, form.Pumps[0].HomeScreen.ChannelControls.Count());

				// A pump may keep its own name but not take another pump's.
				PumpGlobalSettings settings = (PumpGlobalSettings)PumpStandIn.Field(form.Pumps[1].GlobalSettingsScreen, "settings");
				Assert.False((bool)PumpStandIn.Call(settings, "IsPumpNameUnique", "Pump 1"));
				Assert.True((bool)PumpStandIn.Call(settings, "IsPumpNameUnique", "Pump 2"));
				form.Close();
			}
		}

		/// <summary>
		/// Each pump chosen in the Pump menu shows its screens on every tab: the screen's window
		/// lies in the tab's window, where the X server draws it.
		/// </summary>
		[Fact]
		public void ChoosingAPumpShowsItsScreensOnEveryTab()
		{
			// GetParent on the WinForms assembly's XplatUI type is reached by reflection, and its
			// result for a screen's handle is compared with the tab page's handle below.
			MethodInfo windowParent = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("GetParent", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
			using (PumpStandIn first = new PumpStandIn(4))
			using (PumpStandIn second = new PumpStandIn(2))
			using (MainForm form = new MainForm(new[] { first.PortName, second.PortName }))
			{
				form.Show();
				TabControl tabs = form.Controls.OfType<TabControl>().Single();
				ToolStripMenuItem pumpMenu = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
				// The order 0, 1, 0, 1 returns to a pump already shown, so its screens must be
				// placed in the tabs again, not only the first time it is chosen.
				foreach (int pump in new[] { 0, 1, 0, 1 })
				{
					pumpMenu.DropDownItems[pump].PerformClick();
					foreach (TabPage page in tabs.TabPages)
					{
						tabs.SelectedTab = page;
						Application.DoEvents();
						// Single demands exactly one visible control per page: the chosen pump's
						// screen, with the other pump's screen hidden.
						Control shown = page.Controls.Cast<Control>().Single(c => c.Visible);
						Assert.Equal(form.Pumps[pump].Pump.Channels.Count, ((Calbedor.Cydevio.PumpControl.Controls.Screen)shown).Channels.Count);
						Assert.Equal(page.Handle, windowParent.Invoke(null, new object[] { shown.Handle, false }));
					}
				}
				form.Close();
			}
		}

		/// <summary>
		/// A Home channel control listens to its channel's totals once however often it is
		/// refreshed, and no more once its screen lets it go.
		/// </summary>
		[Fact]
		public void AHomeChannelListensToItsTotalsOnceUntilReleased()
		{
			Channel channel = new Channel(1, new Pump("Pump 1"));
			// This reads the private UpdateTotals event field, which is null with no listeners;
			// otherwise its invocation list counts the listeners.
			Func<Delegate> listeners = () => (Delegate)PumpStandIn.Field(channel.PumpingManager, "UpdateTotals");
			using (ChannelHome home = new ChannelHome(channel))
			{
				home.RefreshControl();
				home.RefreshControl();
				// Two refreshes must leave one listener, so RefreshControl must not add a handler
				// on every run.
				Assert.Single(listeners().GetInvocationList());

				home.UnsubscribeEvents();
				Assert.Null(listeners());
			}
		}

		[Fact]
		public void SavingKeepsAValueStillBeingTyped()
		{
			using (PumpStandIn standIn = new PumpStandIn(1))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				form.Show();
				((TabControl)form.Controls.OfType<TabControl>().Single()).SelectedIndex = 1;
				Application.DoEvents();
				ChannelPumping control = (ChannelPumping)form.Pumps[0].PumpingScreen.ChannelControls.Single();
				TextBox flowRate = (TextBox)PumpStandIn.Field(control, "flowRateEntry");
				flowRate.Focus();
				Application.DoEvents();
				// The box must really hold focus, so the value tested is one not yet committed by
				// leaving the box.
				Assert.True(flowRate.Focused);
				flowRate.Text = "12.5";

				// No Leave event has run, so Save is expected to take 12.5 from the focused box
				// itself.
				PumpConfigurationData saved = form.Pumps[0].Save();

				Assert.Equal(12.5, saved.Channels[0].FlowRate);
				form.Close();
			}
		}

		[Fact]
		public void AConfigurationFileBringsBackTheSettingsAndSendsThem()
		{
			string file = Path.GetTempFileName();
			using (PumpStandIn standIn = new PumpStandIn(2))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				PumpDisplay pumpDisplay = form.Pumps[0];
				Channel channel = pumpDisplay.Pump.Channels[1];
				channel.Name = "Left";
				channel.RollerCount = 5;
				channel.Mode = Enumerators.OperatingMode.VolumeMode;
				channel.Volume = 2.5;
				PumpConfiguration saved = new PumpConfiguration { Pump = pumpDisplay.Save() };
				Assert.True(saved.Serialize(file));

				PumpConfiguration loaded = new PumpConfiguration().Deserialize(file);
				pumpDisplay.Load(loaded.Pump);

				Channel reloaded = pumpDisplay.Pump.Channels[1];
				// Loading builds new Channel objects, so the old reference is dropped and the
				// pump's list is read again.
				Assert.NotSame(channel, reloaded);
				Assert.Equal("Left", reloaded.Name);
				// Zeroing these before reading back from the pump means the awaited 5 and 2.5 can
				// only come from the pump, which shows that Load sent them.
				reloaded.RollerCount = 0;
				reloaded.Volume = 0;
				reloaded.GetChannelConfigurationFromPump();
				Assert.True(PumpStandIn.WaitFor(() => reloaded.RollerCount == 5 && reloaded.Volume == 2.5));
				Assert.Equal(Enumerators.OperatingMode.VolumeMode, reloaded.Mode);
				// The Home screen must point at the new channel, not at the one it replaced.
				Assert.Same(reloaded, pumpDisplay.HomeScreen.ChannelControls.ElementAt(1).Channel);

				// A project file is XML of another shape, and deserializing it is expected to
				// throw InvalidOperationException or a subtype.
				Assert.ThrowsAny<InvalidOperationException>(() => new PumpConfiguration().Deserialize(PumpStandIn.RepositoryRoot + "/src/PumpControl.csproj"));
				form.Close();
			}
		}

		/// <summary>
		/// Opening a configuration makes new channels; the Pumping screen shows the loaded mode's
		/// entries and follows a run of the new channel from start to end.
		/// </summary>
		[Fact]
		public void AfterOpeningAConfigurationThePumpingScreenFollowsTheLoadedChannel()
		{
			string file = Path.GetTempFileName();
			using (PumpStandIn standIn = new PumpStandIn(1))
			using (MainForm form = new MainForm(new[] { standIn.PortName }))
			{
				form.Show();
				form.Controls.OfType<TabControl>().Single().SelectedIndex = 1;
				PumpConfiguration saved = new PumpConfiguration { Pump = form.Pumps[0].Save() };
				// Time mode with a run time of 1 keeps the run short, so its end can be seen
				// within WaitFor's default 5000 ms.
				saved.Pump.Channels[0].PumpMode = Enumerators.OperatingMode.TimeMode;
				saved.Pump.Channels[0].RunTime = 1;
				saved.Serialize(file);

				form.Pumps[0].Load(new PumpConfiguration().Deserialize(file).Pump);
				Application.DoEvents();

				ChannelPumping control = (ChannelPumping)form.Pumps[0].PumpingScreen.ChannelControls.Single();
				Assert.Same(form.Pumps[0].Pump.Channels[0], control.Channel);
				// A visible runTimeEntry shows that the screen took the loaded time mode.
				Assert.True(((Control)PumpStandIn.Field(control, "runTimeEntry")).Visible);
				Control operationMode = (Control)PumpStandIn.Field(control, "operationMode");
				PumpStandIn.Call(control, "StartChannelClick", null, EventArgs.Empty);
				// The mode box is disabled while the channel runs and enabled again once it stops,
				// so these two waits trace the run from start to end.
				Assert.True(PumpStandIn.WaitFor(() => !operationMode.Enabled));
				Assert.True(PumpStandIn.WaitFor(() => operationMode.Enabled && !control.Channel.Started));
				form.Close();
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;
using Calbedor.Cydevio.PumpControl.Controls;
using Calbedor.Cydevio.PumpControl.Exceptions;
using Screen = Calbedor.Cydevio.PumpControl.Controls.Screen;

namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// The main window: one PumpDisplay per serial port, whose screens sit on the Home, Pumping,
	/// Calibration, Settings and Factory Service tabs; only the selected pump's screens are shown.
	/// </summary>
	public class MainForm : Form
	{
		#region Events
		public delegate void StopEventHandler(int channelNumber);

		/// <summary>
		/// Asks every pump to stop the channel with this number.
		/// </summary>
		public event StopEventHandler Stop;
		#endregion

		#region Private Fields
		private MenuStrip menu;
		private ToolStripMenuItem pumpMenu;
		private ToolStripMenuItem factoryServiceMenuItem;
		private TabControl tabs;
		private TabPage homePage;
		private TabPage pumpingPage;
		private TabPage calibrationPage;
		private TabPage settingsPage;
		private TabPage factoryPage;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel statusLabel;
		private PumpDisplay selectedPump;
		#endregion

		#region Constructor
		public MainForm(string[] portNames)
		{
			InitializeComponent();
			Pumps = new List<PumpDisplay>();

			if (portNames == null || portNames.Length == 0)
			{
				portNames = SerialPort.GetPortNames();
			}
			for (int i = 0; i < portNames.Length; i++)
			{
				PumpDisplay pumpDisplay = new PumpDisplay("Pump " + (i + 1), this, new Port(portNames[i], i + 1));
				pumpDisplay.DirectionChanged += PumpDisplayDirectionChanged;
				pumpDisplay.FlowRateChanged += PumpDisplayFlowRateChanged;
				pumpDisplay.ItemNameChanged += delegate { LoadPumpMenu(); };
				pumpDisplay.OperationCompleted += PumpDisplayOperationCompleted;
				pumpDisplay.Stop += delegate(int channelNumber) { pumpDisplay.PumpingScreen.SetStop(channelNumber); };
				Pumps.Add(pumpDisplay);
			}
			RoutineManager.Instance.Pumps = Pumps.Select(p => p.Pump).ToList();

			LoadPumpMenu();
			if (Pumps.Count > 0)
			{
				SelectPump(Pumps[0]);
			}
		}
		#endregion

		#region Properties
		internal List<PumpDisplay> Pumps { get; private set; }

		public bool InFactoryServiceMode { get; private set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Shows the error as the segment editor builds it, headed by the channel when one is
		/// given. A channel that exceeded its capabilities names its own channel.
		/// </summary>
		public void HandleException(Exception e, int channelNumber)
		{
			if (channelNumber == -1 && e is ExceedCapabilitiesException)
			{
				channelNumber = ((ExceedCapabilitiesException)e).ChannelNumber;
			}

			string message = channelNumber != -1 ? ResourceManager.GetString("ChannelUpperCase") + " " + channelNumber + "\n" : "";
			string caption;
			UIValidationException validation = e as UIValidationException;
			if (validation != null)
			{
				message += string.Format(ResourceManager.GetString("ValidationException"), validation.FieldName);
				if (validation.Limit != "0")
				{
					message += "  " + string.Format(ResourceManager.GetString("LimitText"), validation.Limit);
				}
				caption = ResourceManager.GetString("ValidationExceptionCaption");
			}
			else
			{
				message += string.Format(ResourceManager.GetString("ExceptionOccurred"), e.GetType().ToString()) + "\n" + RoutineSegment.FormatException(e);
				caption = ResourceManager.GetString("OperationExceptionCaption");
			}

			this.InvokeIfRequired(() => MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning));
		}

		public void EnableDisableFactoryServiceMenu(bool enabled)
		{
			factoryServiceMenuItem.Enabled = enabled;
		}
		#endregion

		#region Menu Handlers
		private void OpenConfigurationClick(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = ConfigurationFilter;
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				try
				{
					PumpConfiguration configuration = new PumpConfiguration().Deserialize(dialog.FileName);
					selectedPump.Load(configuration.Pump);
					LoadPumpMenu();
				}
				catch (Exception ex)
				{
					HandleException(ex, -1);
				}
			}
		}

		/// <summary>
		/// The screens are saved before the dialog takes the focus from a value still being typed.
		/// </summary>
		private void SaveConfigurationClick(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = ConfigurationFilter;
				try
				{
					PumpConfiguration configuration = new PumpConfiguration();
					configuration.Pump = selectedPump.Save();
					if (dialog.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}
					configuration.Serialize(dialog.FileName);
					statusLabel.Text = dialog.FileName;
				}
				catch (Exception ex)
				{
					HandleException(ex, -1);
				}
			}
		}

		/// <summary>
		/// Each pump makes its factory screen; the screens made anew take the old ones' places,
		/// and the old ones are released, so that their controls no longer answer the port.
		/// </summary>
		private void FactoryServiceClick(object sender, EventArgs e)
		{
			if (!InFactoryServiceMode)
			{
				InFactoryServiceMode = true;
				tabs.TabPages.Add(factoryPage);
				foreach (PumpDisplay pumpDisplay in Pumps)
				{
					Screen[] replaced = { pumpDisplay.HomeScreen, pumpDisplay.PumpingScreen, pumpDisplay.ConfigurationScreen, pumpDisplay.CalibrationScreen };
					pumpDisplay.CreatePumpControls();
					foreach (Screen screen in replaced)
					{
						screen.UnsubscribeEvents();
					}
				}
				if (selectedPump != null)
				{
					SelectPump(selectedPump);
				}
			}
			tabs.SelectedTab = factoryPage;
		}

		/// <summary>
		/// The routine window is WPF, which fails to load where WPF is missing; that shows as an
		/// error instead of ending the program.
		/// </summary>
		private void RoutineClick(object sender, EventArgs e)
		{
			try
			{
				ShowRoutineWindow();
			}
			catch (Exception ex)
			{
				HandleException(ex, -1);
			}
		}

		private static void ShowRoutineWindow()
		{
			new RoutineWindow().Show();
		}

		private void StopClick(object sender, EventArgs e)
		{
			if (Stop == null)
			{
				return;
			}
			foreach (int channelNumber in Pumps.SelectMany(p => p.Pump.Channels).Select(c => c.Number).Distinct().ToList())
			{
				Stop(channelNumber);
			}
		}

		private void MainFormFormClosing(object sender, FormClosingEventArgs e)
		{
			RoutineManager.Instance.Stop();
			foreach (PumpDisplay pumpDisplay in Pumps)
			{
				pumpDisplay.UnsubscribeEvents();
				pumpDisplay.Dispose();
			}
		}
		#endregion

		#region Pump Display Events
		private void PumpDisplayDirectionChanged(object sender, DirectionChangedEventArgs e)
		{
			foreach (ChannelDisplay control in HomeControls(sender, e.ChannelNumber))
			{
				control.SetDirection(e.Direction);
			}
		}

		private void PumpDisplayFlowRateChanged(object sender, FlowRateChangedEventArgs e)
		{
			foreach (ChannelDisplay control in HomeControls(sender, e.ChannelNumber))
			{
				control.UpdateFlowRate(e.Rate, e.Units);
			}
		}

		/// <summary>
		/// Saved factory settings may change the channels, so the screens are loaded again.
		/// </summary>
		private void PumpDisplayOperationCompleted(string name, bool result)
		{
			statusLabel.Text = name + ": " + (result ? "OK" : "failed");
			selectedPump.LoadScreens();
		}
		#endregion

		#region Private Methods
		private const string ConfigurationFilter = "Pump configuration (*.xml)|*.xml|All files (*.*)|*.*";

		/// <summary>
		/// The Home screen channel controls of the pump whose channel control sent the change.
		/// </summary>
		private IEnumerable<ChannelDisplay> HomeControls(object sender, int channelNumber)
		{
			ChannelDisplay source = sender as ChannelDisplay;
			if (source == null || source.PumpDisplay == null)
			{
				return Enumerable.Empty<ChannelDisplay>();
			}
			return source.PumpDisplay.HomeScreen.ChannelControls.Where(c => c.Channel.Number == channelNumber);
		}

		/// <summary>
		/// Puts the selected pump's screens on their tabs, in place of the screens there before.
		/// Only these stay on the tabs: Mono moves a screen's window into its tab's window only
		/// if the screen is visible when the tab is first shown, so a hidden screen left on a
		/// shown tab stayed blank when its pump was chosen.
		/// </summary>
		private void PlaceScreens()
		{
			Place(homePage, selectedPump.HomeScreen);
			Place(pumpingPage, selectedPump.PumpingScreen);
			Place(calibrationPage, selectedPump.CalibrationScreen);
			Place(settingsPage, selectedPump.GlobalSettingsScreen);
			if (InFactoryServiceMode)
			{
				Place(factoryPage, selectedPump.FactoryServiceScreen);
			}
		}

		private void Place(TabPage page, Screen screen)
		{
			page.Controls.Clear();
			screen.Dock = DockStyle.Fill;
			page.Controls.Add(screen);
		}

		private void LoadPumpMenu()
		{
			pumpMenu.DropDownItems.Clear();
			foreach (PumpDisplay pumpDisplay in Pumps)
			{
				PumpDisplay current = pumpDisplay;
				ToolStripMenuItem item = new ToolStripMenuItem(current.Pump.Name, null, delegate { SelectPump(current); });
				item.Checked = current == selectedPump;
				pumpMenu.DropDownItems.Add(item);
			}
		}

		private void SelectPump(PumpDisplay pumpDisplay)
		{
			foreach (PumpDisplay current in Pumps)
			{
				if (current != pumpDisplay)
				{
					current.Select(false);
				}
			}
			selectedPump = pumpDisplay;
			PlaceScreens();
			pumpDisplay.Select(true);
			Text = "Pump Control - " + pumpDisplay.Pump.Name;
			LoadPumpMenu();
		}

		private void InitializeComponent()
		{
			menu = new MenuStrip();
			tabs = new TabControl();
			homePage = new TabPage("Home");
			pumpingPage = new TabPage("Pumping");
			calibrationPage = new TabPage("Calibration");
			settingsPage = new TabPage("Settings");
			factoryPage = new TabPage("Factory Service");
			statusStrip = new StatusStrip();
			statusLabel = new ToolStripStatusLabel();
			SuspendLayout();

			ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
			fileMenu.DropDownItems.Add("&Open Pump Configuration...", null, OpenConfigurationClick);
			fileMenu.DropDownItems.Add("&Save Pump Configuration...", null, SaveConfigurationClick);
			fileMenu.DropDownItems.Add(new ToolStripSeparator());
			fileMenu.DropDownItems.Add("E&xit", null, delegate { Close(); });

			pumpMenu = new ToolStripMenuItem("&Pump");

			ToolStripMenuItem viewMenu = new ToolStripMenuItem("&View");
			viewMenu.DropDownItems.Add("&Home", null, delegate { tabs.SelectedTab = homePage; });
			viewMenu.DropDownItems.Add("&Pumping", null, delegate { tabs.SelectedTab = pumpingPage; });
			viewMenu.DropDownItems.Add("&Calibration", null, delegate { tabs.SelectedTab = calibrationPage; });
			viewMenu.DropDownItems.Add("&Settings", null, delegate { tabs.SelectedTab = settingsPage; });
			factoryServiceMenuItem = new ToolStripMenuItem("&Factory Service", null, FactoryServiceClick);
			viewMenu.DropDownItems.Add(factoryServiceMenuItem);

			ToolStripMenuItem routineMenu = new ToolStripMenuItem("&Routine", null, RoutineClick);
			ToolStripMenuItem stopMenu = new ToolStripMenuItem("S&top", null, StopClick);
			menu.Items.AddRange(new ToolStripItem[] { fileMenu, pumpMenu, viewMenu, routineMenu, stopMenu });

			tabs.Dock = DockStyle.Fill;
			tabs.TabPages.AddRange(new TabPage[] { homePage, pumpingPage, calibrationPage, settingsPage });
			statusStrip.Items.Add(statusLabel);

			Controls.Add(tabs);
			Controls.Add(statusStrip);
			Controls.Add(menu);
			MainMenuStrip = menu;
			ClientSize = new System.Drawing.Size(1000, 650);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Pump Control";
			FormClosing += MainFormFormClosing;
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}

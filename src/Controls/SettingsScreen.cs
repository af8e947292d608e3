using System.Windows.Forms;

namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// Hosts the pump's global settings; a renamed pump or channel is raised as ItemTextChanged.
	/// </summary>
	public class SettingsScreen : Screen
	{
		private PumpGlobalSettings settings;

		public SettingsScreen(PumpDisplay pumpDisplay)
			: base(pumpDisplay)
		{
		}

		public override void AddChannelControls()
		{
			settings = new PumpGlobalSettings();
			settings.PumpDisplay = PumpDisplay;
			settings.Dock = DockStyle.Fill;
			settings.ItemNameChanged += OnItemTextChanged;
			panel.Controls.Add(settings);
		}

		public override void LoadData()
		{
			settings.LoadFromManager(null);
		}
	}
}

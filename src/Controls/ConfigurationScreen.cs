namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// The pump's configuration screen. It has no channel controls of its own yet, so its panel
	/// stays empty.
	/// </summary>
	public class ConfigurationScreen : Screen
	{
		public ConfigurationScreen(PumpDisplay pumpDisplay)
			: base(pumpDisplay)
		{
		}
	}
}

using System.Windows.Forms;

namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// Hosts the factory service settings of the pump and passes on their completed operations.
	/// </summary>
	public class FactoryScreen : Screen
	{
		public FactoryScreen(PumpDisplay pumpDisplay)
			: base(pumpDisplay)
		{
		}

		public override void AddChannelControls()
		{
			FactoryService factoryService = new FactoryService();
			factoryService.PumpDisplay = PumpDisplay;
			factoryService.Dock = DockStyle.Fill;
			factoryService.OperationCompleted += OnOperationCompleted;
			panel.Controls.Add(factoryService);
		}
	}
}

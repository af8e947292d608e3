using System.Windows.Forms;

namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// Control helpers for updates that arrive on the serial port's thread.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Runs the action on the control's UI thread. From another thread it is queued, so the
		/// port's reader never waits for the UI.
		/// </summary>
		public static void InvokeIfRequired(this Control control, MethodInvoker action)
		{
			if (control.InvokeRequired)
			{
				control.BeginInvoke(action);
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Creates the window handles of the controls and all of their children.
		/// </summary>
		public static void CreateHandles(this Control.ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				System.IntPtr handle = control.Handle;
				CreateHandles(control.Controls);
			}
		}
	}
}

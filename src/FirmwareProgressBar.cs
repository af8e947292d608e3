using System;
using System.Windows.Forms;

namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// A small window showing the progress of a firmware update.
	/// </summary>
	public class FirmwareProgressBar : Form
	{
		private ProgressBar progressBar;

		public FirmwareProgressBar()
		{
			progressBar = new ProgressBar();
			progressBar.Dock = DockStyle.Fill;
			Controls.Add(progressBar);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new System.Drawing.Size(360, 30);
			StartPosition = FormStartPosition.CenterScreen;
			Text = ResourceManager.GetString("Update");
		}

		public void InitializeProgessBar(int minimum, int maximum, int value)
		{
			progressBar.Minimum = minimum;
			progressBar.Maximum = maximum;
			UpdateValue(value);
		}

		/// <summary>
		/// The update runs on the UI thread, so the bar is repainted at once.
		/// </summary>
		public void UpdateValue(int value)
		{
			progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
			Refresh();
		}
	}
}

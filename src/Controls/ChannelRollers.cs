/*
 * Builds one fixed-size row holding a label and a numeric entry at set positions, docked as the
 * caller asks, and exposes the entry's value as a whole-number roller count.
 */
using System.Windows.Forms;

namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// One row of the factory screen: a channel's label and its roller count.
	/// </summary>
	public class ChannelRollers : UserControl
	{
		private Label label;
		private NumericUpDown rollers;

		public ChannelRollers(string name, string labelText, DockStyle dock)
		{
			label = new Label();
			rollers = new NumericUpDown();
			SuspendLayout();
			label.Text = labelText;
			label.Location = new System.Drawing.Point(3, 6);
			label.Size = new System.Drawing.Size(110, 20);
			rollers.Location = new System.Drawing.Point(120, 3);
			rollers.Size = new System.Drawing.Size(70, 20);
			// With the default minimum of zero, counts run from 0 to 9999, and setting RollerCount
			// outside that range makes the entry throw.
			rollers.Maximum = 9999;
			Controls.Add(label);
			Controls.Add(rollers);
			Name = name;
			Dock = dock;
			Size = new System.Drawing.Size(200, 28);
			ResumeLayout(false);
		}

		public int RollerCount
		{
			get { return (int)rollers.Value; }
			set { rollers.Value = value; }
		}
	}
}

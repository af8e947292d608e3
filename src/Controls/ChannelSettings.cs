using System;
using System.Windows.Forms;


namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// One row of the settings screen: the channel's name, which can be edited, and its roller
	/// count.
	/// </summary>
	public class ChannelSettings : UserControl
	{
		public delegate void TextChangedEventHandler(object sender, CalbedorEventArgs.ItemChangedEventArgs e);

		/// <summary>
		/// Raised when the name is edited; the index is the channel's position in the pump.
		/// </summary>
		public event TextChangedEventHandler ChannelNameChanged;

		private TextBox nameEntry;
		private Label rollerCount;

		public ChannelSettings(Channel channel)
		{
			Channel = channel;
			InitializeComponent();
			SetText(channel.Name);
		}

		public Channel Channel { get; private set; }

		public void SetText(string text)
		{
			nameEntry.Text = text;
			rollerCount.Text = Channel.RollerCount.ToString();
		}

		private void InitializeComponent()
		{
			nameEntry = new TextBox();
			rollerCount = new Label();
			SuspendLayout();
			nameEntry.Location = new System.Drawing.Point(3, 3);
			nameEntry.Size = new System.Drawing.Size(180, 20);
			nameEntry.Leave += new EventHandler(NameEntryLeave);
			nameEntry.KeyDown += new KeyEventHandler(NameEntryKeyDown);
			rollerCount.Location = new System.Drawing.Point(200, 6);
			rollerCount.Size = new System.Drawing.Size(80, 20);
			Controls.Add(nameEntry);
			Controls.Add(rollerCount);
			Size = new System.Drawing.Size(300, 28);
			ResumeLayout(false);
		}

		private void NameEntryKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				SaveName();
			}
		}

		private void NameEntryLeave(object sender, EventArgs e)
		{
			SaveName();
		}

		/// <summary>
		/// Only a changed name is passed on.
		/// </summary>
		private void SaveName()
		{
			string name = nameEntry.Text.Trim();
			if (name.Length > 0 && name != Channel.Name && ChannelNameChanged != null)
			{
				ChannelNameChanged(this, new CalbedorEventArgs.ItemChangedEventArgs(Channel.Pump.Channels.IndexOf(Channel), name));
			}
		}
	}
}

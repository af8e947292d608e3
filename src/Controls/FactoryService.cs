/*
 * A WinForms control for a pump's factory settings: serial number, language, channel count and
 * rollers per channel, plus per-channel revolution totals with reset buttons, a firmware update
 * and a defaults reset. On Load, SetUp fills the language list, queries the pump and applies texts
 * and tooltips; LoadDisplay then copies the pump's values into the controls and builds one row per
 * channel. Choosing a channel count rebuilds Pump.Channels and the rows, with rollerList carrying
 * roller counts across the rebuild. Save writes the controls back to the pump and raises
 * OperationCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;
using System.Threading;

namespace Calbedor.Cydevio.PumpControl.Controls {
	
	public class FactoryService : UserControl
	{
		#region Designer Fields
		private IContainer components;
		private TableLayoutPanel configurationLayout;
		private Label serialNumberLabel;
		private Label languageLabel;
		private Label firmwareVersionLabel;
		private Button updateVersion;
		private Button reset;
		private TextBox serialNumberEntry;
		private ComboBox languageSelect;
		private Label firmwareVersionValueLabel;
		private GroupBox configuration;
		private GroupBox revolutions;
		private TableLayoutPanel revolutionLayout;
		private ToolTip toolTip;
		private Button save;
		private TableLayoutPanel rollerLayout;
		private ComboBox channels;
		private Label channelsLabel;
		private TableLayoutPanel channelLayout;
		private Label pumpPicture;
		private ImageList pumpImageList;
		private OpenFileDialog openFileDialog;
		#endregion
		
		
		#region Events
		public event OperationEventHandler OperationCompleted;
		public delegate void OperationEventHandler(object sender, OperationEventArgs e);
		#endregion
		
		
		/// <summary>
		/// Roller counts copied by channel position before Pump.Channels is rebuilt, because new
		/// Channel objects start without them; it is padded with zeros so rollerList[i] exists for
		/// every new channel index.
		/// </summary>
		private List<int> rollerList = new List<int>();
		
		
		#region Properties
		public PumpDisplay PumpDisplay { get; set; }
		#endregion
		
		
		#region Ctors, Dtors
		public FactoryService()
		{
			// PumpDisplay must be assigned before Load fires, since every handler reads
			// PumpDisplay.Pump.
			PumpDisplay = null;
			InitializeComponent();
		}
		
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		#endregion
		
		
		#region Designer
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FactoryService));
			this.configurationLayout = new TableLayoutPanel();
			this.serialNumberLabel = new Label();
			this.languageLabel = new Label();
			this.firmwareVersionLabel = new Label();
			this.updateVersion = new Button();
			this.serialNumberEntry = new TextBox();
			this.languageSelect = new ComboBox();
			this.firmwareVersionValueLabel = new Label();
			this.reset = new Button();
			this.configuration = new GroupBox();
			this.pumpPicture = new Label();
			this.pumpImageList = new ImageList(this.components);
			this.channelLayout = new TableLayoutPanel();
			this.channelsLabel = new Label();
			this.channels = new ComboBox();
			this.rollerLayout = new TableLayoutPanel();
			this.save = new Button();
			this.revolutions = new GroupBox();
			this.revolutionLayout = new TableLayoutPanel();
			this.toolTip = new ToolTip(this.components);
			this.openFileDialog = new OpenFileDialog();
			this.configurationLayout.SuspendLayout();
			this.configuration.SuspendLayout();
			this.channelLayout.SuspendLayout();
			this.revolutions.SuspendLayout();
			this.SuspendLayout();
			// 
			// configurationLayout
			// 
			resources.ApplyResources(this.configurationLayout, "configurationLayout");
			this.configurationLayout.Controls.Add(this.serialNumberLabel, 0, 0);
			this.configurationLayout.Controls.Add(this.languageLabel, 0, 1);
			this.configurationLayout.Controls.Add(this.firmwareVersionLabel, 0, 2);
			this.configurationLayout.Controls.Add(this.updateVersion, 2, 2);
			this.configurationLayout.Controls.Add(this.serialNumberEntry, 1, 0);
			this.configurationLayout.Controls.Add(this.languageSelect, 1, 1);
			this.configurationLayout.Controls.Add(this.firmwareVersionValueLabel, 1, 2);
			this.configurationLayout.Name = "configurationLayout";
			// 
			// serialNumberLabel
			// 
			resources.ApplyResources(this.serialNumberLabel, "serialNumberLabel");
			this.serialNumberLabel.Name = "serialNumberLabel";
			// 
			// languageLabel
			// 
			resources.ApplyResources(this.languageLabel, "languageLabel");
			this.languageLabel.Name = "languageLabel";
			// 
			// firmwareVersionLabel
			// 
			resources.ApplyResources(this.firmwareVersionLabel, "firmwareVersionLabel");
			this.firmwareVersionLabel.Name = "firmwareVersionLabel";
			// 
			// updateVersion
			// 
			resources.ApplyResources(this.updateVersion, "updateVersion");
			this.updateVersion.Name = "updateVersion";
			this.updateVersion.UseVisualStyleBackColor = true;
			this.updateVersion.Click += new EventHandler(this.UpdateVersionClick);
			// 
			// serialNumberEntry
			// 
			resources.ApplyResources(this.serialNumberEntry, "serialNumberEntry");
			this.serialNumberEntry.Name = "serialNumberEntry";
			// 
			// languageSelect
			// 
			resources.ApplyResources(this.languageSelect, "languageSelect");
			this.languageSelect.DropDownStyle = ComboBoxStyle.DropDownList;
			this.languageSelect.FormattingEnabled = true;
			this.languageSelect.Name = "languageSelect";
			// 
			// firmwareVersionValueLabel
			// 
			resources.ApplyResources(this.firmwareVersionValueLabel, "firmwareVersionValueLabel");
			this.firmwareVersionValueLabel.Name = "firmwareVersionValueLabel";
			// 
			// reset
			// 
			resources.ApplyResources(this.reset, "reset");
			this.reset.Name = "reset";
			this.reset.UseVisualStyleBackColor = true;
			this.reset.Click += new EventHandler(this.ResetClick);
			// 
			// configuration
			// 
			resources.ApplyResources(this.configuration, "configuration");
			this.configuration.BackColor = SystemColors.Control;
			this.configuration.Controls.Add(this.pumpPicture);
			this.configuration.Controls.Add(this.channelLayout);
			this.configuration.Controls.Add(this.rollerLayout);
			this.configuration.Controls.Add(this.save);
			this.configuration.Controls.Add(this.configurationLayout);
			this.configuration.Name = "configuration";
			this.configuration.TabStop = false;
			// 
			// pumpPicture
			// 
			resources.ApplyResources(this.pumpPicture, "pumpPicture");
			this.pumpPicture.ImageList = this.pumpImageList;
			this.pumpPicture.Name = "pumpPicture";
			// 
			// pumpImageList
			// 
			this.pumpImageList.ImageStream = (ImageListStreamer)resources.GetObject("pumpImageList.ImageStream");
			this.pumpImageList.TransparentColor = Color.White;
			this.pumpImageList.Images.SetKeyName(0, "overhead.bmp");
			this.pumpImageList.Images.SetKeyName(1, "overhead1.bmp");
			this.pumpImageList.Images.SetKeyName(2, "overhead2.bmp");
			this.pumpImageList.Images.SetKeyName(3, "overhead3.bmp");
			this.pumpImageList.Images.SetKeyName(4, "overhead4.bmp");
			// 
			// channelLayout
			// 
			resources.ApplyResources(this.channelLayout, "channelLayout");
			this.channelLayout.Controls.Add(this.channelsLabel, 0, 0);
			this.channelLayout.Controls.Add(this.channels, 1, 0);
			this.channelLayout.Name = "channelLayout";
			// 
			// channelsLabel
			// 
			resources.ApplyResources(this.channelsLabel, "channelsLabel");
			this.channelsLabel.Name = "channelsLabel";
			// 
			// channels
			// 
			resources.ApplyResources(this.channels, "channels");
			this.channels.DropDownStyle = ComboBoxStyle.DropDownList;
			this.channels.FormattingEnabled = true;
			this.channels.Items.AddRange(new object[] {
				resources.GetString("channels.Items"),
				resources.GetString("channels.Items1"),
				resources.GetString("channels.Items2"),
				resources.GetString("channels.Items3")});
			this.channels.Name = "channels";
			// 
			// rollerLayout
			// 
			resources.ApplyResources(this.rollerLayout, "rollerLayout");
			this.rollerLayout.Name = "rollerLayout";
			// 
			// save
			// 
			resources.ApplyResources(this.save, "save");
			this.save.Name = "save";
			this.save.UseVisualStyleBackColor = true;
			this.save.Click += new EventHandler(this.SaveClick);
			// 
			// revolutions
			// 
			resources.ApplyResources(this.revolutions, "revolutions");
			this.revolutions.Controls.Add(this.revolutionLayout);
			this.revolutions.Name = "revolutions";
			this.revolutions.TabStop = false;
			// 
			// revolutionLayout
			// 
			resources.ApplyResources(this.revolutionLayout, "revolutionLayout");
			this.revolutionLayout.Name = "revolutionLayout";
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "bin";
			this.openFileDialog.FileName = "myupdate";
			// 
			// FactoryService
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.revolutions);
			this.Controls.Add(this.configuration);
			this.Controls.Add(this.reset);
			this.Name = "FactoryService";
			this.Load += new EventHandler(this.FactoryServiceLoad);
			this.configurationLayout.ResumeLayout(false);
			this.configurationLayout.PerformLayout();
			this.configuration.ResumeLayout(false);
			this.channelLayout.ResumeLayout(false);
			this.channelLayout.PerformLayout();
			this.revolutions.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		
		
		private void SetUp()
		{
			// These names must be in the list before LoadDisplay sets SelectedItem to
			// Pump.Language.
			languageSelect.Items.Add("English");
			languageSelect.Items.Add("Français");
			languageSelect.Items.Add("Deutsch");
			languageSelect.Items.Add("Español");

			GetPumpSettings();
			SetControlTexts();
			AddToolTips();
		}
		
		
		#region Public Functions
        public void AddToolTips()
		{
			toolTip.SetToolTip(serialNumberEntry, ResourceManager.GetString("SerialNumberToolTip"));
			toolTip.SetToolTip(languageSelect, ResourceManager.GetString("PumpLanguageToolTip"));
			toolTip.SetToolTip(updateVersion, ResourceManager.GetString("UpdateVersionToolTip"));
			toolTip.SetToolTip(channels, ResourceManager.GetString("ChannelsToolTip"));
			toolTip.SetToolTip(save, ResourceManager.GetString("SaveToPumpToolTip"));
			toolTip.SetToolTip(reset, ResourceManager.GetString("ResetPumpToolTip"));
		}
			
		
		/// <summary>
		/// Selected index i means i + 1 channels, so index 1 gives 2 channels; with no selection
		/// the count is 0.
		/// </summary>
		private void ChannelsSelectedIndexChanged(object sender, EventArgs e) {
			int newChannels = 0;
			if (channels.SelectedIndex == -1)
				PumpDisplay.Pump.ChannelCount = 0;

			rollerList.Clear();

			foreach (Channel ch in PumpDisplay.Pump.Channels)
				rollerList.Add(ch.RollerCount);

			newChannels = channels.SelectedIndex + 1;

			if (rollerList.Count < newChannels) {
				do {
					rollerList.Add(0);
				} while (rollerList.Count <= newChannels);
			}

			// Channel objects are recreated, so roller counts survive only through rollerList into
			// the ChannelRollers controls, and SaveSettings later copies them back from those
			// controls.
			PumpDisplay.Pump.Channels.Clear();
			PumpDisplay.Pump.ChannelCount = newChannels;

			for (int i = 0; i < newChannels; i++)
				PumpDisplay.Pump.Channels.Add(new Channel(i + 1, PumpDisplay.Pump));

			UpdateTotalRevolutions();
			// Blocks the UI thread for half a second after the revolution queries are sent, before
			// CreateChannelControls reads TotalRevolutions.
			Thread.Sleep(500);
			   	
			CreateChannelControls();
		}
		
		
		
		/// <summary>
		/// Rows in both layouts match Pump.Channels by index, and the ChannelRollers count stands
		/// for the current row count. Extra rows are removed from the bottom and missing rows
		/// appended, so kept rows keep their values. Example: 3 rows and 1 channel removes rows 2
		/// and 1; 1 row and 3 channels adds rows 1 and 2.
		/// </summary>
		private void CreateChannelControls() {
			string channelText = ResourceManager.GetString("ChannelUpperCase") + " {0}";
			pumpPicture.Image = pumpImageList.Images[0];
			int newCount = PumpDisplay.Pump.Channels.Count;
			int existingCount = rollerLayout.Controls.Count;
			int start = 0;
			int end = 0;
			if (existingCount > 0 && existingCount > newCount) {
				for (int i = existingCount; i > newCount; i--) {
					Label lblCycles = revolutionLayout.GetControlFromPosition(0, i - 1) as Label;
					Label lblCount = revolutionLayout.GetControlFromPosition(1, i - 1) as Label;
					Button btnReset = revolutionLayout.GetControlFromPosition(2, i - 1) as Button;
					// The handler is detached before the button is disposed.
					btnReset.Click -= ResetRevolutionsClick;
					
					ChannelRollers channelRollers = rollerLayout.GetControlFromPosition(0, i - 1) as ChannelRollers;
										
					revolutionLayout.Controls.Remove(lblCycles);
					revolutionLayout.Controls.Remove(lblCount);
					revolutionLayout.Controls.Remove(btnReset);
					rollerLayout.Controls.Remove(channelRollers);
					lblCycles.Dispose();
					lblCount.Dispose();
					btnReset.Dispose();
					channelRollers.Dispose();
				}
			}
			
			end = newCount;
			
			if (end > existingCount) {
				start += existingCount;
				for (int i = start; i < end; i++) {
					Label lblCycles = new Label() {Name = "channel" + (i + 1).ToString() + "cycles"};
					lblCycles.Text = string.Format(channelText, (i + 1).ToString());
					lblCycles.TextAlign = ContentAlignment.MiddleLeft;
					revolutionLayout.Controls.Add(lblCycles, 0, i);
					
					Label lblCount = new Label() {Name = "channel" + (i + 1).ToString() + "count"};
					lblCount.Text = PumpDisplay.Pump.Channels[i].TotalRevolutions.ToString("N0");
					lblCount.TextAlign = ContentAlignment.MiddleLeft;
					revolutionLayout.Controls.Add(lblCount, 1, i);
					
					// ResetRevolutionsClick finds the row by parsing the digits after "reset", so
					// this name must keep that form.
					Button btnReset = new Button() {Name = "reset" + (i + 1).ToString(), Text = ResourceManager.GetString("Reset"), Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right};
					toolTip.SetToolTip(btnReset, ResourceManager.GetString("ResetToolTip"));
					btnReset.Click += ResetRevolutionsClick;
					revolutionLayout.Controls.Add(btnReset, 2, i);
										
					ChannelRollers channelRollers = new ChannelRollers(
						"channelRollers" + (i+1).ToString(),
						ResourceManager.GetString("ChannelUpperCase") + " " + (i + 1).ToString(),
						DockStyle.Left);
					
					if (rollerList.Count > 0 )
						channelRollers.RollerCount = rollerList[i];
					
					rollerLayout.Controls.Add(channelRollers, 0, i);
				}
			}
			
			// The image index is the channel count, and the list holds five images, so counts from
			// 0 to 4 have a picture.
			pumpPicture.Image = pumpImageList.Images[end];
					
		}
		
		
		/// <summary>
		/// A new dialog is made on each call; on cancel nothing is sent.
		/// </summary>
		private void DoFirmwareUpdate() {
			openFileDialog.Dispose();
			openFileDialog = new OpenFileDialog();
			openFileDialog.Title = ResourceManager.GetString("OpenUpdateFile");
			openFileDialog.Filter = "CALBEDOR Firmware Files (.idx)|*.idx|All Files (*.*)|*.*";
			openFileDialog.FilterIndex = 1;
			openFileDialog.Multiselect = false;

			if (openFileDialog.ShowDialog() == DialogResult.OK) {
				string browsePath = openFileDialog.FileName;
				PumpDisplay.Pump.SendUpdate(browsePath);				
			}
		}
		
		
		private void FactoryServiceLoad(object sender, EventArgs e)
		{
			// SetUp must run first so the language items exist and the pump has been queried
			// before LoadDisplay reads its values.
			SetUp();
			LoadDisplay();
			Utilities.CreateHandles(this.Controls);
		}
		
		
		private void GetPumpSettings() {
			PumpDisplay.Pump.QueryCommunicationInfo();
		}
		
		
		private void LoadDisplay()
		{			
			languageSelect.SelectedItem = PumpDisplay.Pump.Language;
			firmwareVersionValueLabel.Text = PumpDisplay.Pump.FirmwareVersion;
			serialNumberEntry.Text = PumpDisplay.Pump.SerialNumber;
			
			// The channel items are matched as text against the pump's count; a count not in the
			// list gives index -1 and a count of 0.
			channels.SelectedIndex = channels.Items.IndexOf(PumpDisplay.Pump.ChannelCount.ToString());
			if (channels.SelectedIndex == -1)
				PumpDisplay.Pump.ChannelCount = 0;

			rollerList.Clear();

			foreach (Channel ch in PumpDisplay.Pump.Channels)
				rollerList.Add(ch.RollerCount);

			int channelCount = channels.SelectedIndex + 1;
			
			if (rollerList.Count < channelCount) {
				do {
					rollerList.Add(0);
				} while (rollerList.Count <= channelCount);
			}
			
			PumpDisplay.Pump.ChannelCount = channelCount;
			UpdateTotalRevolutions();
			Thread.Sleep(500);
			// Rows follow Pump.Channels.Count as the pump reported it; unlike the selection
			// handler, this does not recreate the channels.
			CreateChannelControls();
			// Subscribed only now, so setting SelectedIndex above does not trigger a rebuild.
			channels.SelectedIndexChanged += ChannelsSelectedIndexChanged;
		}
				
		
		private void ResetClick(object sender, EventArgs e) {
			// Sends a single Message(0, "0") at once, without the confirmation that per-channel
			// resets ask for.
			PumpDisplay.Pump.SendMessage(new Message(0, "0"));
		}
		
		
		private void ResetRevolutionsClick(object sender, EventArgs e) {
			Button btn = sender as Button;
			// For a button named "reset3", the substring is "3" and the channel index is 2.
			int channel = Convert.ToInt32(btn.Name.Substring("reset".Length)) - 1;
			
			DialogResult result = MessageBox.Show(
				ResourceManager.GetString("ConfirmChannelCycleReset"),
				ResourceManager.GetString("ConfirmChannelResetCaption"),
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Hand);
			
			// Only after Yes are the shown count and the channel's revolutions reset.
			if (result == DialogResult.Yes) {
				Label cycleCount = revolutionLayout.GetControlFromPosition(1, channel) as Label;
				cycleCount.Text = "0";
				PumpDisplay.Pump.Channels[channel].ResetRevolutions();
			}

		}
		
		
		private void SaveClick(object sender, EventArgs e)
		{
			SaveSettings();
		}
		
		
		private void SaveSettings() {
			
			// The port is set up before any values are written.
			PumpDisplay.Pump.Port.SetUp();
			
			// A language the list does not name stays as the pump reported it.
			if (languageSelect.SelectedItem != null)
				PumpDisplay.Pump.Language = (languageSelect.SelectedItem).ToString();
			PumpDisplay.Pump.FirmwareVersion = firmwareVersionValueLabel.Text;
			PumpDisplay.Pump.SerialNumber = serialNumberEntry.Text;
			
			// Channels are renumbered 1..n, and each one takes its roller count from the
			// ChannelRollers in the same row.
			for (int i = 0; i < PumpDisplay.Pump.Channels.Count; i++) {
				PumpDisplay.Pump.Channels[i].Number = i + 1;
				ChannelRollers chr = rollerLayout.GetControlFromPosition(0, i) as ChannelRollers;
				PumpDisplay.Pump.Channels[i].RollerCount = chr.RollerCount;
			}
			
			// The values are sent to the pump only after all fields and channels have been
			// updated.
			PumpDisplay.Pump.SetData();
			
			if (OperationCompleted != null)
				OperationCompleted(this, new OperationEventArgs("Save Factory Settings", true));		
		}
		
		
		/// <summary>
		/// Replaces the designer's texts with strings looked up by key.
		/// </summary>
		public void SetControlTexts() {
			revolutions.Text = ResourceManager.GetString("TotalRevolutions");
			configuration.Text = ResourceManager.GetString("ConfigurationUpperCase");
			serialNumberLabel.Text = ResourceManager.GetString("SerialNumber");
			languageLabel.Text = ResourceManager.GetString("PumpLanguage");
			firmwareVersionLabel.Text = ResourceManager.GetString("FirmwareVersion");
			updateVersion.Text = ResourceManager.GetString("Update");
			channelsLabel.Text = ResourceManager.GetString("ChannelsUpperCase");
			save.Text = ResourceManager.GetString("SaveToPump");
			reset.Text = ResourceManager.GetString("ResetPumpDefaults");
		}
		

		private void UpdateVersionClick(object sender, EventArgs e) {
			DoFirmwareUpdate();
		}
		
		
		/// <summary>
		/// Sends "xC" to each channel under its number; the totals are later read from
		/// TotalRevolutions when rows are built.
		/// </summary>
		public void UpdateTotalRevolutions() {
			foreach (Channel channel in PumpDisplay.Pump.Channels)
				channel.SendMessage(new Message(channel.Number, "xC"));
		}
		#endregion
	}
}

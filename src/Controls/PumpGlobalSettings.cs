using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    /// <summary>
    /// The panel is built with no channel of its own, and always reads pump data through
    /// PumpDisplay.Pump, so it must not be loaded before that pump is attached.
    /// </summary>
    public class PumpGlobalSettings : ChannelDisplay
	{
		private IContainer components;
		private GroupBox globalSettings;
		private TableLayoutPanel tableLayoutPanel;
		private Label serialNumberLabel;
		private Label languageLabel;
		private Label firmwareVersionLabel;
		private Button updateVersion;
		private Label firmwareVersionValueLabel;
		private Label nameLabel;
		private TextBox nameEntry;
		private Label serialNumberValueLabel;
		private ToolTip toolTip;
		private Button reset;
		private GroupBox channels;
		private TableLayoutPanel headerLayout;
		private Label channelLabel;
		private Label rollerCount;
		private TableLayoutPanel channelLayout;
		private Label pumpPicture;
		private ImageList pumpImageList;
		private OpenFileDialog openFileDialog;
		private Button applyPumpNameButton;
		private Label language;


		/// <summary>
		/// A delegate used for the handler for the TextChangedEvent.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The ItemChanged Event data.</param>
		public delegate void TextChangedEventHandler(object sender, CalbedorEventArgs.ItemChangedEventArgs e);

		/// <summary>
		/// An event raised when the text of the pump name is edited.
		/// </summary>
		public event TextChangedEventHandler ItemNameChanged;


		/// <summary>
		/// Constructs the pump global settings control.
		/// </summary>
		public PumpGlobalSettings() : base((Channel)null)
		{
			InitializeComponent();
			// Handles are created for every child control up front, so the controls can be updated
			// before the panel is first shown.
			Utilities.CreateHandles(this.Controls);
		}


		/// <summary>
		/// Unsubscribes the events of the controls.
		/// </summary>
		public override void UnsubscribeEvents()
		{
			// Only the Leave handler is removed here. The reset and update button handlers and the
			// channel name handlers stay attached.
			nameEntry.Leave -= new EventHandler(nameEntry_Leave);
		}


		/// <summary>
		/// Adds the tooltips to the controls.
		/// </summary>
		public void AddToolTips()
		{
			toolTip.SetToolTip(nameEntry, ResourceManager.GetString("NameEntryToolTip"));
			toolTip.SetToolTip(updateVersion, ResourceManager.GetString("UpdateVersionToolTip"));
			toolTip.SetToolTip(applyPumpNameButton, ResourceManager.GetString("ApplyToolTip"));
			toolTip.SetToolTip(reset, ResourceManager.GetString("ResetPumpToolTip"));
		}


		/// <summary>
		/// Raises the ItemNameChanged event if the current event is defined.
		/// </summary>
		/// <param name="sender">The object that triggered the event.</param>
		/// <param name="e">The ItemChanged Event arguments.</param>
		private void ChannelSettingsChannelNameChanged(object sender, CalbedorEventArgs.ItemChangedEventArgs e)
		{
			// The event is re-raised from this panel with the original sender, so listeners see
			// which channel control made the change.
			if (ItemNameChanged != null)
				ItemNameChanged(sender, e);
		}


		/// <summary>
		/// Sets up all the channel Controls.
		/// </summary>
		private void CreateChannelControls()
		{
			// The image list holds five pictures: the plain view at index 0, then one per channel
			// count. A pump with more than four channels would go past the end.
			pumpPicture.Image = pumpImageList.Images[0];
			int channelCount = PumpDisplay.Pump.Channels.Count;
			for (int i = 0; i < channelCount; i++)
			{
				// Channel controls are reused by table row, so calling this again does not add a
				// second control or a second name handler.
				GetChannelSettings(i);
			}
			pumpPicture.Image = pumpImageList.Images[channelCount];
		}


		/// <summary>
		/// Gets the settings for the given channel.
		/// </summary>
		/// <param name="index">The given channel.</param>
		private void GetChannelSettings(int index)
		{
			// The row number is the channel index, so row i always holds the control for
			// Channels[i].
			ChannelSettings currentChannel = channelLayout.GetControlFromPosition(0, index) as ChannelSettings;

			if (currentChannel == null)
			{
				currentChannel = new ChannelSettings(PumpDisplay.Pump.Channels[index]);
				currentChannel.ChannelNameChanged += new ChannelSettings.TextChangedEventHandler(ChannelSettingsChannelNameChanged);
				channelLayout.Controls.Add(currentChannel, 0, index);
			}
		}


		/// <summary>
		/// Performs a firmware version update.
		/// </summary>
		private void DoFirmwareUpdate()
		{
			// A new dialog replaces the one built in InitializeComponent, so its "bin" default
			// extension and "myupdate" file name are not used here.
			openFileDialog.Dispose();
			openFileDialog = new OpenFileDialog();
			openFileDialog.Title = ResourceManager.GetString("OpenUpdateFile");
			// The .idx filter comes first and FilterIndex is 1-based, so the firmware filter is
			// the one selected.
			openFileDialog.Filter = "CALBEDOR Firmware Files (.idx)|*.idx|" + "All Files (*.*)|*.*";
			openFileDialog.FilterIndex = 1;
			openFileDialog.Multiselect = false;
			DialogResult result = openFileDialog.ShowDialog();
			// A cancelled dialog sends nothing to the pump.
			if (result == DialogResult.OK)
			{
				string filename = openFileDialog.FileName;
				PumpDisplay.Pump.SendUpdate(filename);
			}
		}


		/// <summary>
		/// Queries the pump to get all the startup values.
		/// </summary>
		private void GetPumpSettings()
		{
			PumpDisplay.Pump.QueryCommunicationInfo();
		}


		/// <summary>
		/// Loads the data from the pump.
		/// </summary>
		private void LoadDisplay()
		{
			firmwareVersionValueLabel.Text = PumpDisplay.Pump.FirmwareVersion;
			language.Text = PumpDisplay.Pump.Language;
			serialNumberValueLabel.Text = PumpDisplay.Pump.SerialNumber;
			// The name box is overwritten from the pump on every load, so an unsaved edit is lost.
			nameEntry.Text = PumpDisplay.Pump.Name;

			// The pumpImageList includes the default plus one for each channel.  Therefore the index we want is the number of channels.
			for (int i = 0; i < PumpDisplay.Pump.Channels.Count; i++)
			{
				ChannelSettings currentChannel = channelLayout.GetControlFromPosition(0, i) as ChannelSettings;

				if (currentChannel == null)
				{
					currentChannel = new ChannelSettings(PumpDisplay.Pump.Channels[i]);
					currentChannel.ChannelNameChanged += new ChannelSettings.TextChangedEventHandler(ChannelSettingsChannelNameChanged);
					channelLayout.Controls.Add(currentChannel, 0, i);
				}
				else
				{
					// Existing controls only get their text refreshed; their handlers are not
					// attached again.
					currentChannel.SetText(PumpDisplay.Pump.Channels[i].Name);
				}
			}
			// Same picture rule as CreateChannelControls: the index equals the channel count, so
			// zero to four channels are valid.
			pumpPicture.Image = pumpImageList.Images[PumpDisplay.Pump.Channels.Count];

		}


		/// <summary>
		/// Implements ChannelDisplay's LoadFromManager.  Loads the data for the given channel.
		/// </summary>
		/// <param name="channel">The channel for which to get the data.</param>
		public override void LoadFromManager(Channel channel)
		{
			// The channel argument is ignored and the whole pump is reloaded.
			LoadDisplay();
		}


		/// <summary>
		/// The set up procedure to be called on load.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event data.</param>
		private void PumpGlobalSettingsLoad(object sender, System.EventArgs e)
		{
			// SetUp must run first, because it queries the pump and builds the channel rows that
			// LoadDisplay then fills.
			SetUp();
			LoadDisplay();
		}


		/// <summary>
		/// Refresh the channel names after the reset.
		/// </summary>
		private void RefreshChannelNames()
		{
			int channelCount = PumpDisplay.Pump.Channels.Count;
			for (int i = 0; i < channelCount; i++)
			{
				ChannelSettings currentChannel = channelLayout.GetControlFromPosition(0, i) as ChannelSettings;

				if (currentChannel == null)
				{
					currentChannel = new ChannelSettings(PumpDisplay.Pump.Channels[i]);
					currentChannel.ChannelNameChanged += new ChannelSettings.TextChangedEventHandler(ChannelSettingsChannelNameChanged);
					channelLayout.Controls.Add(currentChannel, 0, i);
				}
				else
				{
					// Channel names are rebuilt as the localized word plus a 1-based number, so
					// index 0 gives the word followed by " 1".
					currentChannel.Channel.Name = ResourceManager.GetString("ChannelUpperCase") + " " + (i + 1).ToString();
				}
			}
		}


		/// <summary>
		/// Implements ChannelDisplay's RefreshControl.  Adds the tooltips again and
		/// resets the control texts (this is where any language change occurs).
		/// </summary>
		public override void RefreshControl()
		{
			// Tooltips and labels both come from the resource manager, so a language change is
			// applied only after this runs.
			AddToolTips();
			SetControlTexts();
		}


		/// <summary>
		/// Performs a pump reset and updates the controls accordingly.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event data.</param>
		private void ResetClick(object sender, EventArgs e)
		{

			// The reset is a command string "0" sent on channel 0. BuildMessage then sends "00".
			PumpDisplay.Pump.SendMessage(new Message(0, "0"));
			foreach (Channel channel in PumpDisplay.Pump.Channels)
			{
				// Each channel's configuration is read back after the reset, before the screens
				// reload, so the rebuilt screens show the pump's defaults.
				channel.GetChannelConfigurationFromPump();
			}
			PumpDisplay.LoadScreens(); // Reloads EVERYTHING.
		}


		/// <summary>
		/// Sets the text properties of all the controls on the form.
		/// </summary>
		public void SetControlTexts()
		{
			nameLabel.Text = ResourceManager.GetString("NameUpperCase");
			serialNumberLabel.Text = ResourceManager.GetString("SerialNumber");
			languageLabel.Text = ResourceManager.GetString("PumpLanguage");
			firmwareVersionLabel.Text = ResourceManager.GetString("FirmwareVersion");
			applyPumpNameButton.Text = ResourceManager.GetString("Apply");
			updateVersion.Text = ResourceManager.GetString("Update");
			channelLabel.Text = ResourceManager.GetString("ChannelUpperCase");
			rollerCount.Text = ResourceManager.GetString("RollerCount");
			reset.Text = ResourceManager.GetString("ResetPumpDefaults");
			channels.Text = ResourceManager.GetString("ChannelsUpperCase");
		}


		/// <summary>
		/// The method that does all the real work on the load of the form.
		/// </summary>
		private void SetUp()
		{
			GetPumpSettings();
			CreateChannelControls();
			SetControlTexts();
			AddToolTips();
		}


		/// <summary>
		/// Performs the firmware version update.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event data.</param>
		private void UpdateVersionClick(object sender, EventArgs e)
		{
			DoFirmwareUpdate();
		}


		/// <summary>
		/// Tests to determine if the new pump name is unique.
		/// </summary>
		/// <param name="pumpName">The new name of the pump.</param>
		/// <returns>True if the name is unique, false otherwise.</returns>
		private bool IsPumpNameUnique(string pumpName)
		{
			// Only the other pumps count, so this pump may keep its own name. The comparison is
			// exact and case-sensitive.
			foreach (PumpDisplay currentPumpDisplay in PumpDisplay.Parent.Pumps)
			{
				if (currentPumpDisplay != PumpDisplay && pumpName == currentPumpDisplay.Pump.Name)
				{
					return false;
				}	
			}
			return true;
		}


		/// <summary>
		/// Saves the pump name, ensures that it is unique before doing so.
		/// </summary>
		private void SavePumpName()
		{
			// The name is checked every time the box loses focus, not only when it has changed.
			if (IsPumpNameUnique(nameEntry.Text))
			{
				PumpDisplay.Pump.SetName(nameEntry.Text);
				if (ItemNameChanged != null)
					ItemNameChanged(this, new CalbedorEventArgs.ItemChangedEventArgs(0, nameEntry.Text));
			}
			else
			{
				// The newline is passed as argument {0}, so the resource string decides where the
				// line breaks.
				MessageBox.Show(String.Format(ResourceManager.GetString("PumpNameErrorDescription"), "\n"),
													ResourceManager.GetString("PumpNameError"),
													MessageBoxButtons.OK,
													MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Saves the pump name information on name edit leave.
		/// </summary>
		/// <param name="sender">The object that raised this event.</param>
		/// <param name="e">The event data.</param>
		private void nameEntry_Leave(object sender, System.EventArgs e)
		{
			SavePumpName();
		}


		/// <summary>
		/// Disposes of this object.  Only disposes of resources owned by this class.
		/// </summary>
		/// <param name="disposing">Whether or not this object is disposing.</param>
		protected override void Dispose( bool disposing )
		{
			// The components container owns the image list and the tooltip, so disposing it
			// releases them.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}

			base.Dispose( disposing );
		}


		/// <summary>
		/// Creates and lays out the controls of this control.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PumpGlobalSettings));
			globalSettings = new GroupBox();
			channels = new GroupBox();
			pumpPicture = new Label();
			pumpImageList = new ImageList(components);
			channelLayout = new TableLayoutPanel();
			headerLayout = new TableLayoutPanel();
			channelLabel = new Label();
			rollerCount = new Label();
			reset = new Button();
			tableLayoutPanel = new TableLayoutPanel();
			nameLabel = new Label();
			nameEntry = new TextBox();
			languageLabel = new Label();
			firmwareVersionLabel = new Label();
			serialNumberLabel = new Label();
			firmwareVersionValueLabel = new Label();
			serialNumberValueLabel = new Label();
			updateVersion = new Button();
			applyPumpNameButton = new Button();
			language = new Label();
			toolTip = new ToolTip(components);
			openFileDialog = new OpenFileDialog();
			globalSettings.SuspendLayout();
			channels.SuspendLayout();
			headerLayout.SuspendLayout();
			tableLayoutPanel.SuspendLayout();
			SuspendLayout();
			// 
			// globalSettings
			// 
			globalSettings.Controls.Add(channels);
			globalSettings.Controls.Add(reset);
			globalSettings.Controls.Add(tableLayoutPanel);
			resources.ApplyResources(globalSettings, "globalSettings");
			globalSettings.Name = "globalSettings";
			globalSettings.TabStop = false;
			// 
			// channels
			// 
			channels.Controls.Add(pumpPicture);
			channels.Controls.Add(channelLayout);
			channels.Controls.Add(headerLayout);
			resources.ApplyResources(channels, "channels");
			channels.Name = "channels";
			channels.TabStop = false;
			// 
			// pumpPicture
			// 
			resources.ApplyResources(pumpPicture, "pumpPicture");
			pumpPicture.ImageList = pumpImageList;
			pumpPicture.Name = "pumpPicture";
			// 
			// pumpImageList
			// 
			pumpImageList.ImageStream = (ImageListStreamer)resources.GetObject("pumpImageList.ImageStream");
			pumpImageList.TransparentColor = Color.White;
			pumpImageList.Images.SetKeyName(0, "overhead.bmp");
			pumpImageList.Images.SetKeyName(1, "overhead1.bmp");
			pumpImageList.Images.SetKeyName(2, "overhead2.bmp");
			pumpImageList.Images.SetKeyName(3, "overhead3.bmp");
			pumpImageList.Images.SetKeyName(4, "overhead4.bmp");
			// 
			// channelLayout
			// 
			resources.ApplyResources(channelLayout, "channelLayout");
			channelLayout.Name = "channelLayout";
			channelLayout.TabStop = true;
			// 
			// headerLayout
			// 
			resources.ApplyResources(headerLayout, "headerLayout");
			headerLayout.Controls.Add(channelLabel, 0, 1);
			headerLayout.Controls.Add(rollerCount, 1, 1);
			headerLayout.Name = "headerLayout";
			// 
			// channelLabel
			// 
			resources.ApplyResources(channelLabel, "channelLabel");
			channelLabel.Name = "channelLabel";
			// 
			// rollerCount
			// 
			resources.ApplyResources(rollerCount, "rollerCount");
			rollerCount.Name = "rollerCount";
			// 
			// reset
			// 
			resources.ApplyResources(reset, "reset");
			reset.Name = "reset";
			reset.UseVisualStyleBackColor = true;
			reset.Click += new EventHandler(ResetClick);
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(tableLayoutPanel, "tableLayoutPanel");
			tableLayoutPanel.Controls.Add(nameLabel, 0, 0);
			tableLayoutPanel.Controls.Add(nameEntry, 1, 0);
			tableLayoutPanel.Controls.Add(languageLabel, 0, 1);
			tableLayoutPanel.Controls.Add(firmwareVersionLabel, 0, 2);
			tableLayoutPanel.Controls.Add(serialNumberLabel, 0, 3);
			tableLayoutPanel.Controls.Add(firmwareVersionValueLabel, 1, 2);
			tableLayoutPanel.Controls.Add(serialNumberValueLabel, 1, 3);
			tableLayoutPanel.Controls.Add(updateVersion, 2, 2);
			tableLayoutPanel.Controls.Add(applyPumpNameButton, 2, 0);
			tableLayoutPanel.Controls.Add(language, 1, 1);
			tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// nameLabel
			// 
			resources.ApplyResources(nameLabel, "nameLabel");
			nameLabel.Name = "nameLabel";
			// 
			// nameEntry
			// 
			resources.ApplyResources(nameEntry, "nameEntry");
			nameEntry.Name = "nameEntry";
			nameEntry.Leave += new EventHandler(nameEntry_Leave);
			// 
			// languageLabel
			// 
			resources.ApplyResources(languageLabel, "languageLabel");
			languageLabel.Name = "languageLabel";
			// 
			// firmwareVersionLabel
			// 
			resources.ApplyResources(firmwareVersionLabel, "firmwareVersionLabel");
			firmwareVersionLabel.Name = "firmwareVersionLabel";
			// 
			// serialNumberLabel
			// 
			resources.ApplyResources(serialNumberLabel, "serialNumberLabel");
			serialNumberLabel.Name = "serialNumberLabel";
			// 
			// firmwareVersionValueLabel
			// 
			resources.ApplyResources(firmwareVersionValueLabel, "firmwareVersionValueLabel");
			firmwareVersionValueLabel.Name = "firmwareVersionValueLabel";
			// 
			// serialNumberValueLabel
			// 
			resources.ApplyResources(serialNumberValueLabel, "serialNumberValueLabel");
			serialNumberValueLabel.Name = "serialNumberValueLabel";
			// 
			// updateVersion
			// 
			resources.ApplyResources(updateVersion, "updateVersion");
			updateVersion.Name = "updateVersion";
			updateVersion.UseVisualStyleBackColor = true;
			updateVersion.Click += new EventHandler(UpdateVersionClick);
			// 
			// applyPumpNameButton
			// 
			resources.ApplyResources(applyPumpNameButton, "applyPumpNameButton");
			applyPumpNameButton.Name = "applyPumpNameButton";
			applyPumpNameButton.UseVisualStyleBackColor = true;
			// 
			// language
			// 
			resources.ApplyResources(language, "language");
			language.Name = "language";
			// 
			// openFileDialog
			// 
			openFileDialog.DefaultExt = "bin";
			openFileDialog.FileName = "myupdate";
			// 
			// PumpGlobalSettings
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(globalSettings);
			Name = "PumpGlobalSettings";
			Load += new EventHandler(PumpGlobalSettingsLoad);
			globalSettings.ResumeLayout(false);
			channels.ResumeLayout(false);
			headerLayout.ResumeLayout(false);
			headerLayout.PerformLayout();
			tableLayoutPanel.ResumeLayout(false);
			tableLayoutPanel.PerformLayout();
			ResumeLayout(false);
		}
	}
}

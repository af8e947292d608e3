/*
 * Drives one channel's calibration from a Windows Forms panel. Start validates the target volume
 * and time, then sends the calibration direction, the target volume, the time in tenths of a
 * second and the start command. It then sets the channel's CalibrationRunning flag and locks the
 * inputs and the main form's factory service menu. While the flag is set, CalibrationManager
 * statuses for this channel count the time down in the time entry, and a finished status ends the
 * run and moves focus to the measured volume, which Apply sends back. Pump replies of Failed to
 * calibration commands are raised as CalibrationError, and a failed start ends the run.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Comm;
using Calbedor.Cydevio.PumpControl.Exceptions;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    /// <summary>
    /// Control for calibrating one channel: the pump runs the target volume over the calibration
    /// time, and the volume then measured by the operator is sent back to it.
    /// </summary>
    public class ChannelCalibration : ChannelDisplay
    {
        #region Constants

        /// <summary>
        /// All three entries start at zero, which ValidateVolume rejects for both volumes and
        /// ValidateCalibrationTime rejects as under 0.1 s, so the operator has to enter real values
        /// before Calibrate or Apply sends anything.
        /// </summary>
        private const double DEFAULT_TARGET_VOLUME = 0;
        private const double DEFAULT_CALIBRATION_TIME = 0;
        private const double DEFAULT_MEASURED_VOLUME = 0;

        #endregion

        #region Designer

        /// <summary>
        /// Owns the tool tip, which is created with this container, so disposing the container in
        /// Dispose also releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel titlePanel;
        private Label title;
        private Panel calibrationPanel;
        private TableLayoutPanel tableLayoutPanel;
        private Button directionButton;
        private Label volumeLabel;
        private TextBox targetVolumeEntry;
        private ComboBox volumeUnits;
        private Label timeLabel;
        private TextBox calibrationTimeEntry;
        private Label timeUnits;
        private Button startCalibration;
        private Button cancelCalibration;
        private Label measuredVolumeLabel;
        private TextBox measuredVolumeEntry;
        private Label measuredVolumeUnits;
        private Button apply;
        private Label lastCalibrationLabel;
        private Label lastCalibrationValue;
        private ToolTip toolTip;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose releases the container; the base class then disposes the
            // child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a three-column table of eight auto-sized rows: direction button, target volume
        /// with units, time with a seconds label, Calibrate and Cancel, measured volume with units,
        /// Apply, then the time-since-calibration label and value. No texts are set here, since
        /// SetControlTexts fills them, and Cancel starts disabled because no calibration is running
        /// yet.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.titlePanel = new Panel();
            this.title = new Label();
            this.calibrationPanel = new Panel();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.directionButton = new Button();
            this.volumeLabel = new Label();
            this.targetVolumeEntry = new TextBox();
            this.volumeUnits = new ComboBox();
            this.timeLabel = new Label();
            this.calibrationTimeEntry = new TextBox();
            this.timeUnits = new Label();
            this.startCalibration = new Button();
            this.cancelCalibration = new Button();
            this.measuredVolumeLabel = new Label();
            this.measuredVolumeEntry = new TextBox();
            this.measuredVolumeUnits = new Label();
            this.apply = new Button();
            this.lastCalibrationLabel = new Label();
            this.lastCalibrationValue = new Label();
            this.toolTip = new ToolTip(this.components);
            this.titlePanel.SuspendLayout();
            this.calibrationPanel.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = Color.LightSteelBlue;
            this.titlePanel.Controls.Add(this.title);
            this.titlePanel.Dock = DockStyle.Top;
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new Size(240, 32);
            // 
            // title
            // 
            this.title.AutoEllipsis = true;
            this.title.BackColor = Color.LightSteelBlue;
            this.title.Dock = DockStyle.Left;
            this.title.Font = new Font("Microsoft Sans Serif", 11.25F);
            this.title.MaximumSize = new Size(200, 0);
            this.title.Name = "title";
            this.title.Padding = new Padding(5, 0, 0, 0);
            this.title.Size = new Size(200, 32);
            this.title.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // calibrationPanel
            // 
            this.calibrationPanel.Controls.Add(this.tableLayoutPanel);
            this.calibrationPanel.Dock = DockStyle.Fill;
            this.calibrationPanel.Name = "calibrationPanel";
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35F));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            this.tableLayoutPanel.Controls.Add(this.directionButton, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.volumeLabel, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.targetVolumeEntry, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.volumeUnits, 2, 1);
            this.tableLayoutPanel.Controls.Add(this.timeLabel, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.calibrationTimeEntry, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.timeUnits, 2, 2);
            this.tableLayoutPanel.Controls.Add(this.startCalibration, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.cancelCalibration, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.measuredVolumeLabel, 0, 4);
            this.tableLayoutPanel.Controls.Add(this.measuredVolumeEntry, 1, 4);
            this.tableLayoutPanel.Controls.Add(this.measuredVolumeUnits, 2, 4);
            this.tableLayoutPanel.Controls.Add(this.apply, 1, 5);
            this.tableLayoutPanel.Controls.Add(this.lastCalibrationLabel, 0, 6);
            this.tableLayoutPanel.Controls.Add(this.lastCalibrationValue, 0, 7);
            this.tableLayoutPanel.SetColumnSpan(this.cancelCalibration, 2);
            this.tableLayoutPanel.SetColumnSpan(this.apply, 2);
            this.tableLayoutPanel.SetColumnSpan(this.lastCalibrationLabel, 3);
            this.tableLayoutPanel.SetColumnSpan(this.lastCalibrationValue, 3);
            this.tableLayoutPanel.Dock = DockStyle.Top;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.Padding = new Padding(3);
            this.tableLayoutPanel.RowCount = 8;
            for (int i = 0; i < this.tableLayoutPanel.RowCount; i++)
            {
                this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // 
            // directionButton
            // 
            this.directionButton.Name = "directionButton";
            this.directionButton.Size = new Size(48, 48);
            this.directionButton.UseVisualStyleBackColor = true;
            this.directionButton.Click += new EventHandler(this.DirectionButtonClick);
            // 
            // volumeLabel
            // 
            this.volumeLabel.Anchor = AnchorStyles.Left;
            this.volumeLabel.AutoSize = true;
            this.volumeLabel.Name = "volumeLabel";
            // 
            // targetVolumeEntry
            // 
            this.targetVolumeEntry.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.targetVolumeEntry.Name = "targetVolumeEntry";
            // 
            // volumeUnits
            // 
            this.volumeUnits.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.volumeUnits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.volumeUnits.FormattingEnabled = true;
            this.volumeUnits.Name = "volumeUnits";
            this.volumeUnits.SelectedIndexChanged += new EventHandler(this.VolumeUnitsSelectedIndexChanged);
            // 
            // timeLabel
            // 
            this.timeLabel.Anchor = AnchorStyles.Left;
            this.timeLabel.AutoSize = true;
            this.timeLabel.Name = "timeLabel";
            // 
            // calibrationTimeEntry
            // 
            this.calibrationTimeEntry.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.calibrationTimeEntry.Name = "calibrationTimeEntry";
            // 
            // timeUnits
            // 
            this.timeUnits.Anchor = AnchorStyles.Left;
            this.timeUnits.AutoSize = true;
            this.timeUnits.Name = "timeUnits";
            // 
            // startCalibration
            // 
            this.startCalibration.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.startCalibration.Name = "startCalibration";
            this.startCalibration.Size = new Size(75, 25);
            this.startCalibration.UseVisualStyleBackColor = true;
            this.startCalibration.Click += new EventHandler(this.StartCalibrationClick);
            // 
            // cancelCalibration
            // 
            this.cancelCalibration.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.cancelCalibration.Enabled = false;
            this.cancelCalibration.Name = "cancelCalibration";
            this.cancelCalibration.Size = new Size(75, 25);
            this.cancelCalibration.UseVisualStyleBackColor = true;
            this.cancelCalibration.Click += new EventHandler(this.CancelCalibrationClick);
            // 
            // measuredVolumeLabel
            // 
            this.measuredVolumeLabel.Anchor = AnchorStyles.Left;
            this.measuredVolumeLabel.AutoSize = true;
            this.measuredVolumeLabel.Name = "measuredVolumeLabel";
            // 
            // measuredVolumeEntry
            // 
            this.measuredVolumeEntry.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.measuredVolumeEntry.Name = "measuredVolumeEntry";
            // 
            // measuredVolumeUnits
            // 
            this.measuredVolumeUnits.Anchor = AnchorStyles.Left;
            this.measuredVolumeUnits.AutoSize = true;
            this.measuredVolumeUnits.Name = "measuredVolumeUnits";
            // 
            // apply
            // 
            this.apply.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.apply.Name = "apply";
            this.apply.Size = new Size(75, 25);
            this.apply.UseVisualStyleBackColor = true;
            this.apply.Click += new EventHandler(this.ApplyClick);
            // 
            // lastCalibrationLabel
            // 
            this.lastCalibrationLabel.Anchor = AnchorStyles.Left;
            this.lastCalibrationLabel.AutoSize = true;
            this.lastCalibrationLabel.Margin = new Padding(3, 12, 3, 3);
            this.lastCalibrationLabel.Name = "lastCalibrationLabel";
            // 
            // lastCalibrationValue
            // 
            this.lastCalibrationValue.Anchor = AnchorStyles.Left;
            this.lastCalibrationValue.AutoSize = true;
            this.lastCalibrationValue.Name = "lastCalibrationValue";
            // 
            // ChannelCalibration
            // 
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.calibrationPanel);
            this.Controls.Add(this.titlePanel);
            this.Name = "ChannelCalibration";
            this.Size = new Size(240, 400);
            this.titlePanel.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.calibrationPanel.ResumeLayout(false);
            this.calibrationPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Delegates and Events

        #region Direction Changed Event

        /// <summary>
        /// Event to handle when a direction has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal delegate void DirectionChangedEventHandler(object sender, DirectionChangedEventArgs e);

        /// <summary>
        /// Raised after the direction button has changed the channel's direction and sent it to the
        /// pump, with the channel number and the new direction.
        /// </summary>
        internal event DirectionChangedEventHandler DirectionChanged;

        #endregion

        #region Calibration Error Event

        /// <summary>
        /// Event to handle a bad entry, or a calibration command the pump has failed
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <param name="e"></param>
        internal delegate void CalibrationErrorEventHandler(int channelNumber, Exception e);

        /// <summary>
        /// Raised with the channel number and either a UIValidationException for an entry that
        /// fails validation or a CommunicationException naming a calibration command whose reply
        /// was Failed.
        /// </summary>
        internal event CalibrationErrorEventHandler CalibrationError;

        #endregion
        #endregion

        /// <summary>
        /// Used only by ChangeControls, which turns the factory service menu off while a
        /// calibration runs and back on when it ends.
        /// </summary>
        private readonly MainForm mainForm;

        /// <summary>
        /// The calibration time entered for the running calibration; the time entry shows the
        /// time left while it runs and this value again once it ends.
        /// </summary>
        private double calibrationTime = DEFAULT_CALIBRATION_TIME;

        #region Public Interface

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mainForm"></param>
        public ChannelCalibration(Channel channel, MainForm mainForm)
            : base(channel)
        {
            this.mainForm = mainForm;

            // Handles are created before the port events are subscribed, so InvokeIfRequired has
            // handles to marshal against.
            InitializeComponent();

            Utilities.CreateHandles(this.Controls);

            SetUp();
        }

        /// <summary>
        /// Override method to implement abstract method defined in ChannelDisplay
        /// </summary>
        public override void UnsubscribeEvents()
        {
            // Needs the channel's CalibrationManager, which Channel creates only when its pump has
            // a Port, so a channel without one makes this line throw. Removing a new delegate
            // instance works because delegates compare by target and method.
            this.Channel.CalibrationManager.Status -= new CalibrationManager.StatusEventHandler(CalibrationManagerStatus);
            this.Channel.Pump.Port.ChannelDataReceived -= new Port.DataReceivedEventHandler(PortChannelDataReceived);
        }

        /// <summary>
        /// Sets the tool tip for the controls of this form
        /// </summary>
        public void AddToolTips()
        {
            // Built from the channel's current direction; SetDirection rewrites this tool tip
            // whenever the direction changes.
            toolTip.SetToolTip(this.directionButton, string.Format(ResourceManager.GetString("ChangeDirection"),
                                                                   this.Channel.Direction == Enumerators.Direction.Counterclockwise
                                                                       ? ResourceManager.GetString("CounterclockwiseLowerCase")
                                                                       : ResourceManager.GetString("ClockwiseLowerCase")));
            toolTip.SetToolTip(this.targetVolumeEntry, string.Format(ResourceManager.GetString("DataEntryToolTip"),
                                                                     ResourceManager.GetString("VolumeLowerCase")));
            toolTip.SetToolTip(this.volumeUnits, ResourceManager.GetString("VolumeUnitsToolTip"));
            toolTip.SetToolTip(this.measuredVolumeEntry, string.Format(ResourceManager.GetString("DataEntryToolTip"),
                                                                       ResourceManager.GetString("VolumeLowerCase")));
        }

        /// <summary>
        /// Updates the channel direction, sets the direction button based on the 
        /// channel direction
        /// </summary>
        /// <param name="direction"></param>
        public override void SetDirection(Enumerators.Direction direction)
        {
            // Only the Channel property changes here: Channel.SetDirection would also send the
            // pumping direction, whereas the click handler sends the calibration direction itself.
            this.Channel.Direction = direction;

            if (direction == Enumerators.Direction.Counterclockwise)
            {
                // The image and tool tip are set through InvokeIfRequired so a caller on another
                // thread does not touch the button directly.
                Utilities.InvokeIfRequired(directionButton,
                           () =>
                           {
                               directionButton.Image = ResourceManager.GetObject("counter_clockwise") as System.Drawing.Image;
                               toolTip.SetToolTip(this.directionButton,
                                   string.Format(ResourceManager.GetString("ChangeDirection"), ResourceManager.GetString("CounterclockwiseLowerCase")));
                           });
            }
            else
            {
                Utilities.InvokeIfRequired(directionButton,
                            () =>
                            {
                                directionButton.Image = ResourceManager.GetObject("clockwise") as System.Drawing.Image;
                                toolTip.SetToolTip(this.directionButton,
                                    string.Format(ResourceManager.GetString("ChangeDirection"), ResourceManager.GetString("ClockwiseLowerCase")));
                            });
            }
        }

        /// <summary>
        /// Loads the control values from the given channel, and asks the pump for the time since
        /// its last calibration
        /// </summary>
        /// <param name="channel"></param>
        public override void LoadFromManager(Channel channel)
        {
            // The subscriptions follow the channel, so a new channel's data reaches this control
            // and the old one's no longer does. Removing a handler never added does nothing.
            this.UnsubscribeEvents();
            this.Channel = channel;
            this.SubscribeEvents();

            this.LoadVolumeUnits();

            // TitleText keeps the channel name so SetControlTexts can put it back on the title
            // when the control is refreshed.
            this.title.Text = this.TitleText = this.Channel.Name;
            this.SetDirection(this.Channel.Direction);
            // The reply comes back asynchronously, and PortChannelDataReceived puts it in
            // lastCalibrationValue.
            this.RefreshTimeSinceLastCalibration();
        }

        /// <summary>
        /// Refresh the tool tips, texts and lists of this control
        /// </summary>
        public override void RefreshControl()
        {
            // The texts first show the time since the last calibration already stored on the
            // channel; the query that follows brings a newer value through
            // PortChannelDataReceived.
            this.AddToolTips();
            this.SetControlTexts();
            this.RefreshTimeSinceLastCalibration();
        }

        /// <summary>
        /// Sets the control texts to localized values
        /// </summary>
        public void SetControlTexts()
        {
            this.title.Text = this.TitleText;
            this.volumeLabel.Text = ResourceManager.GetString("VolumeUpperCase");
            this.timeLabel.Text = ResourceManager.GetString("TimeUpperCase");
            this.timeUnits.Text = ResourceManager.GetString("SecondsAbbreviation");
            this.startCalibration.Text = ResourceManager.GetString("Calibrate");
            this.cancelCalibration.Text = ResourceManager.GetString("Cancel");
            this.measuredVolumeLabel.Text = ResourceManager.GetString("MeasuredVolume");
            this.apply.Text = ResourceManager.GetString("Apply");
            this.lastCalibrationLabel.Text = ResourceManager.GetString("TimeSinceLastCalibration");
            // Shows the value already stored on the channel; a later reply to the query replaces
            // it through PortChannelDataReceived.
            this.lastCalibrationValue.Text = this.Channel.TimeSinceLastCalibration;
        }

        #endregion

        #region Private Methods and Event Handlers

        /// <summary>
        /// Sets the ui to initial values.
        /// </summary>
        private void SetUp()
        {
            this.SetParameterDefaults();
            this.LoadVolumeUnits();
            // Setting the index raises VolumeUnitsSelectedIndexChanged, so the measured volume
            // units label shows ml from the start.
            this.volumeUnits.SelectedIndex = (int)Enumerators.VolumeUnits.ml;
            this.SetControlTexts();
            this.AddToolTips();
            // LoadFromManager subscribes to the channel's events.
            this.LoadFromManager(this.Channel);
        }

        private void SubscribeEvents()
        {
            // Each call adds another handler, so every call must be matched by UnsubscribeEvents;
            // LoadFromManager always unsubscribes first for that reason.
            this.Channel.CalibrationManager.Status += new CalibrationManager.StatusEventHandler(CalibrationManagerStatus);
            this.Channel.Pump.Port.ChannelDataReceived += new Port.DataReceivedEventHandler(PortChannelDataReceived);
        }

        /// <summary>
        /// Sets on form open parameter controls to default values
        /// </summary>
        private void SetParameterDefaults()
        {
            // Formatted in the current UI culture, the same culture the validators parse with, so
            // the default 0 reads back as 0.000 and 0.0.
            targetVolumeEntry.Text = DEFAULT_TARGET_VOLUME.ToString("N3", CultureInfo.CurrentUICulture);
            calibrationTimeEntry.Text = DEFAULT_CALIBRATION_TIME.ToString("N1", CultureInfo.CurrentUICulture);
            measuredVolumeEntry.Text = DEFAULT_MEASURED_VOLUME.ToString("N3", CultureInfo.CurrentUICulture);
        }

        //Load Volume types to the drop down
        private void LoadVolumeUnits()
        {
            // Filled only once, because LoadFromManager calls this for every channel loaded and
            // would otherwise add the units again.
            if (this.volumeUnits.Items.Count == 0)
            {
                // SelectedIndex is cast to VolumeUnits when volumes are sent, so these items must
                // keep the order of that enum's values.
                this.volumeUnits.Items.Add("L");
                this.volumeUnits.Items.Add("ml");
                this.volumeUnits.Items.Add("μl");
            }
        }

        /// <summary>
        /// The measured volume is given in the units of the target volume
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VolumeUnitsSelectedIndexChanged(object sender, EventArgs e)
        {
            // With a drop-down list, Text is the selected item, so choosing μl makes the measured
            // volume read in μl.
            this.measuredVolumeUnits.Text = this.volumeUnits.Text;
        }

        /// <summary>
        /// Asks the pump for the time since the last calibration; the CalibrationManager stores
        /// the reply on the channel, and PortChannelDataReceived shows it.
        /// </summary>
        private void RefreshTimeSinceLastCalibration()
        {
            this.Channel.SendMessage(new Message(string.Empty, this.Channel.Number, Protocol.GetTimeSinceLastCalibration));
        }

        /// <summary>
        /// Call this event to change the calibration direction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DirectionButtonClick(object sender, EventArgs e)
        {
            Enumerators.Direction direction;

            // Toggles the direction: Clockwise becomes Counterclockwise, and any other direction
            // becomes Clockwise.
            if (Channel.Direction == Enumerators.Direction.Clockwise)
            {
                direction = Enumerators.Direction.Counterclockwise;
            }
            else
            {
                direction = Enumerators.Direction.Clockwise;
            }

            // The channel's direction is set before sending because SendCalibrationDirection reads
            // it from the channel.
            this.SetDirection(direction);
            this.SendCalibrationDirection();

            // Raised only after the new calibration direction has been sent to the pump.
            if (DirectionChanged != null)
            {
                DirectionChanged(this, new DirectionChangedEventArgs(this.Channel.Number, direction));
            }
        }

        private void SendCalibrationDirection()
        {
            // The direction code is the message text and GetSetCalibrationDirection is the
            // command, kept apart from the channel's pumping direction command.
            this.Channel.SendMessage(new Message(this.Channel.Direction == Enumerators.Direction.Clockwise ? Protocol.Clockwise : Protocol.Counterclockwise,
                                                 this.Channel.Number, Protocol.GetSetCalibrationDirection));
        }

        /// <summary>
        /// Sends the direction, target volume and time shown, then starts the calibration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartCalibrationClick(object sender, EventArgs e)
        {
            double targetVolume;
            double time;

            // The time is checked only when the volume passes, so one click reports at most one
            // error.
            if (!ValidateVolume(targetVolumeEntry, ResourceManager.GetString("VolumeUpperCase"), out targetVolume)
                || !ValidateCalibrationTime(out time))
            {
                return;
            }

            // Kept so EndCalibration can put the entered time back into the time entry, which
            // counts down while the calibration runs.
            this.calibrationTime = time;

            // The direction is sent again on every start, so the pump uses the shown direction
            // even if the button was never clicked.
            this.SendCalibrationDirection();
            // The volume is sent in the units selected in the list, converted by
            // Protocol.ConvertVolumeValueToExponent.
            this.Channel.SendMessage(new Message(Protocol.ConvertVolumeValueToExponent(targetVolume, (Enumerators.VolumeUnits)this.volumeUnits.SelectedIndex),
                                                 this.Channel.Number, Protocol.GetSetCalibrationVolumeTarget));
            // The pump takes the time in tenths of a second.
            this.Channel.SendMessage(new Message(((long)Math.Round(time * 10)).ToString(CultureInfo.InvariantCulture).PadLeft(8, '0'),
                                                 this.Channel.Number, Protocol.GetSetCalibrationTime));
            // Sent last, after the direction, target volume and time it relies on. The time before
            // it went as tenths, so 12.34 s rounds to 123 and is sent as 00000123.
            this.Channel.SendMessage(new Message(string.Empty, this.Channel.Number, Protocol.StartCalibration));

            // The flag is set before ChangeControls, which reads it to disable the inputs and
            // enable Cancel; CalibrationManagerStatus ignores this channel's statuses until it is
            // true.
            this.Channel.CalibrationRunning = true;
            // Paired with Pump.CalibrationStop in EndCalibration.
            this.Channel.Pump.CalibrationStart();
            this.ChangeControls();
        }

        /// <summary>
        /// Cancels the calibration; it ends here at once, without asking for a measured volume
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelCalibrationClick(object sender, EventArgs e)
        {
            this.Channel.SendMessage(new Message(string.Empty, this.Channel.Number, Protocol.CancelCalibration));
            // False keeps focus away from the measured volume, since nothing was measured.
            this.EndCalibration(false);
        }

        /// <summary>
        /// Sends the measured volume, then asks for the time since the last calibration, which
        /// the pump has then restarted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyClick(object sender, EventArgs e)
        {
            double measuredVolume;

            // The measured volume is read in the same units as the target, using the selection in
            // the volume units list.
            if (ValidateVolume(measuredVolumeEntry, ResourceManager.GetString("MeasuredVolume"), out measuredVolume))
            {
                this.Channel.SendMessage(new Message(Protocol.ConvertVolumeValueToExponent(measuredVolume, (Enumerators.VolumeUnits)this.volumeUnits.SelectedIndex),
                                                     this.Channel.Number, Protocol.GetSetCalibrationVolumeMeasured));
                this.RefreshTimeSinceLastCalibration();
            }
        }

        /// <summary>
        /// Validates that a volume entry holds a volume greater than 0
        /// </summary>
        private bool ValidateVolume(TextBox entry, string fieldName, out double volume)
        {
            // AllowDecimalPoint alone accepts no sign, white space or group separators, so 2.5
            // parses in a culture using a period, but -1 or 1,000.5 fails and is reported with the
            // lower limit 0.
            bool success = double.TryParse(entry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out volume);

            if (!success)
            {
                OnCalibrationError(new UIValidationException(fieldName, "0"));
                return false;
            }

            // Zero parses but is no volume, as with the 0.000 default, so it is rejected with 0.0
            // as the limit.
            if (volume <= 0)
            {
                OnCalibrationError(new UIValidationException(fieldName, 0.0.ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            return success;
        }

        /// <summary>
        /// Validates the calibration time, in seconds
        /// </summary>
        private bool ValidateCalibrationTime(out double time)
        {
            bool success = double.TryParse(calibrationTimeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out time);

            if (!success)
            {
                OnCalibrationError(new UIValidationException(ResourceManager.GetString("TimeUpperCase"), "0"));
                return false;
            }

            // Protocol.MaxCalibrationTime is divided by 10 before it is compared with the entry in
            // seconds, and the same quotient is shown as the limit.
            if (time > Protocol.MaxCalibrationTime / 10.0)
            {
                OnCalibrationError(new UIValidationException(ResourceManager.GetString("TimeUpperCase"),
                                                             (Protocol.MaxCalibrationTime / 10.0).ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }
            // Below 0.1 s the time would round to no tenths at all: 0.04 s × 10 = 0.4, which
            // rounds to 0.
            if (time < .1)
            {
                OnCalibrationError(new UIValidationException(ResourceManager.GetString("TimeUpperCase"), 0.1.ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            return success;
        }

        /// <summary>
        /// Raises CalibrationError on the calling thread; PortChannelDataReceived marshals its call
        /// onto this control's thread first.
        /// </summary>
        private void OnCalibrationError(Exception e)
        {
            if (CalibrationError != null)
            {
                CalibrationError(this.Channel.Number, e);
            }
        }

        /// <summary>
        /// Ends the calibration: the controls come back and, after a calibration that ran to its
        /// end, the measured volume is asked for
        /// </summary>
        private void EndCalibration(bool askForMeasuredVolume)
        {
            // Cleared at once on the calling thread, before the marshalled part, so
            // CalibrationManagerStatus drops any status that follows.
            this.Channel.CalibrationRunning = false;

            Utilities.InvokeIfRequired(this,
                       () =>
                       {
                           this.Channel.Pump.CalibrationStop();
                           this.ChangeControls();
                           // Replaces the countdown with the time that was entered, ready for the
                           // next calibration.
                           this.calibrationTimeEntry.Text = this.calibrationTime.ToString("N1", CultureInfo.CurrentUICulture);

                           // Only a run that finished asks for the measured volume; a cancel or a
                           // failed start does not.
                           if (askForMeasuredVolume)
                           {
                               this.measuredVolumeEntry.Focus();
                               this.measuredVolumeEntry.SelectAll();
                           }
                       });
        }

        /// <summary>
        /// Enable or disable the controls for the calibration state of the channel
        /// </summary>
        private void ChangeControls()
        {
            // While a calibration runs only Cancel stays enabled; every other input, the measured
            // volume and Apply included, is locked.
            bool enabled = !this.Channel.CalibrationRunning;

            this.directionButton.Enabled = enabled;
            this.targetVolumeEntry.Enabled = enabled;
            this.volumeUnits.Enabled = enabled;
            this.calibrationTimeEntry.Enabled = enabled;
            this.startCalibration.Enabled = enabled;
            this.cancelCalibration.Enabled = !enabled;
            this.measuredVolumeEntry.Enabled = enabled;
            this.apply.Enabled = enabled;
            // Also locks the main form's factory service menu for the length of the run.
            this.mainForm.EnableDisableFactoryServiceMenu(enabled);
        }

        /// <summary>
        /// Event handler to the calibration manager status event: a status shows the time left
        /// of the calibration, and the end of the channel's run ends the calibration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibrationManagerStatus(object sender, PumpingStatusEventArgs e)
        {
            // Statuses of a pumping run are not this control's.
            if (e.ChannelNumber != this.Channel.Number || !this.Channel.CalibrationRunning)
            {
                return;
            }

            // HasChannelFinished accepts the stop event or a status whose second field equals
            // Protocol.Stopped.
            if (this.Channel.HasChannelFinished(e.Data))
            {
                this.EndCalibration(true);
            }
            else if (e.Data.StartsWith(Protocol.EventCharacter + Protocol.ChannelStatusUpdate))
            {
                // "^U<channel>|<state>|<time left, tenths>|<volume left, ul>|<cycles left>"
                string[] array = e.Data.Substring(2).Split('|');
                // Substring(2) drops the two-character prefix, leaving channel, state and time
                // left as the first three fields. The time is in tenths, so 00000123 becomes 12.3
                // s. A status with fewer than three fields or a non-numeric time throws here.
                double timeLeft = Convert.ToDouble(array[2], CultureInfo.InvariantCulture) / 10;

                // The value is captured before marshalling and shown in the current UI culture
                // with one decimal.
                Utilities.InvokeIfRequired(calibrationTimeEntry,
                                    () => calibrationTimeEntry.Text = timeLeft.ToString("N1", CultureInfo.CurrentUICulture));
            }
        }

        /// <summary>
        /// Replies to this channel's calibration commands: a failed command is reported, a failed
        /// start ends the calibration, and the time since the last calibration is shown once the
        /// CalibrationManager has stored it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PortChannelDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Only replies addressed to this control's channel number are handled.
            if (e.Data.ChannelNumber != this.Channel.Number)
            {
                return;
            }

            // Matched below by prefix against the calibration commands.
            string command = e.Data.OriginalMessageText;

            // Any reply that is not to one of the seven calibration commands is ignored.
            if (!command.StartsWith(Protocol.GetSetCalibrationDirection) && !command.StartsWith(Protocol.GetSetCalibrationVolumeTarget)
                && !command.StartsWith(Protocol.GetSetCalibrationVolumeMeasured) && !command.StartsWith(Protocol.GetSetCalibrationTime)
                && !command.StartsWith(Protocol.GetTimeSinceLastCalibration) && !command.StartsWith(Protocol.StartCalibration)
                && !command.StartsWith(Protocol.CancelCalibration))
            {
                return;
            }

            // A Failed reply is raised as an error whichever calibration command it answers.
            if (e.Data.Text == Protocol.Failed)
            {
                // Marshalled so CalibrationError handlers run on this control's thread.
                Utilities.InvokeIfRequired(this, () => OnCalibrationError(new CommunicationException(command)));

                // Only a failed start ends a running calibration; other failures are only reported
                // and the run goes on.
                if (command.StartsWith(Protocol.StartCalibration) && this.Channel.CalibrationRunning)
                {
                    this.EndCalibration(false);
                }
            }
            else if (command == Protocol.GetTimeSinceLastCalibration)
            {
                // Read before marshalling, so the label gets the value stored when this reply
                // arrived.
                string timeSinceLastCalibration = this.Channel.TimeSinceLastCalibration;

                Utilities.InvokeIfRequired(lastCalibrationValue,
                                    () => lastCalibrationValue.Text = timeSinceLastCalibration);
            }
        }

        #endregion
    }
}

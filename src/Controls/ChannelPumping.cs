/*
 * Provides a WinForms control for one pump channel. It shows entries for flow rate, volume, run
 * time, pause time and cycles, shows only the rows the chosen operating mode uses, and writes
 * validated entries into the Channel it wraps. Construction builds the layout, creates handles,
 * then SetUp fills texts, tooltips, defaults and channel values and subscribes to the pumping
 * manager's Status event and the channel's start and stop events. While a run goes on, status
 * strings beginning with "^" overwrite the entries with remaining time, volume and cycles. Start
 * and stop events switch which controls are enabled and put the channel's start values back into
 * the entries. A suppressEvents flag keeps selection handlers from writing to the channel while
 * lists and indices are set in code.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Exceptions;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    /// <summary>
    /// Control for ChannelPumping
    /// </summary>
    public class ChannelPumping : ChannelDisplay
    {
        #region Constants

        private const int DEFAULT_CYCLES = 1;
        /// <summary>
        /// SetParameterDefaults writes the flow rate, run time, pause time and volume defaults into
        /// the entries. LoadFromManager later overwrites them with the channel's own values during
        /// SetUp.
        /// </summary>
        private const double DEFAULT_FLOW_RATE = 0;
        private const double DEFAULT_PAUSE_TIME = 0;
        private const double DEFAULT_RUN_TIME = 0;
        private const double DEFAULT_VOLUME = 0;

        #endregion

        #region Designer

        /// <summary>
        /// Owns the ToolTip, which is created with this container in InitializeComponent. Dispose
        /// releases it only when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel operationPanel;
        private Label title;
        private Panel pumpPanel;
        /// <summary>
        /// This grid holds three columns: label, entry and unit. SetOperationMode hides every
        /// control in it and then shows only the rows the selected mode needs.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel;
        private Label flowRateLabel;
        private Label volumeLabel;
        private Label runTimeLabel;
        private Label pauseTimeLabel;
        private Label cyclesLabel;
        private TextBox flowRateEntry;
        private TextBox volumeEntry;
        private TextBox runTimeEntry;
        private TextBox pauseTimeEntry;
        private TextBox cyclesEntry;
        private ComboBox flowRateUnits;
        private ComboBox volumeUnits;
        private Label runTimeUnits;
        private Label pauseTimeUnits;
        private Button startChannel;
        private Button directionButton;
        private ComboBox operationMode;
        private ToolTip toolTip;
        /// <summary>
        /// Sits in the cycles row, third column. During a run UpdateControl shows it only while a
        /// "B" status reports pause time left above zero, and hides it on every other "^" status.
        /// </summary>
        private Label paused;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit dispose. A call with disposing false
            // goes straight to the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls with layout suspended, applies resource values and places
        /// them in the two panels, then resumes layout. It wires Click on the start and direction
        /// buttons, Leave on all five entries, KeyDown on the flow rate entry, and
        /// SelectedIndexChanged on the three combo boxes. Label texts are later replaced by
        /// SetControlTexts with ResourceManager strings.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChannelPumping));
            this.pumpPanel = new Panel();
            this.directionButton = new Button();
            this.startChannel = new Button();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.volumeLabel = new Label();
            this.runTimeLabel = new Label();
            this.pauseTimeLabel = new Label();
            this.cyclesLabel = new Label();
            this.flowRateEntry = new TextBox();
            this.volumeEntry = new TextBox();
            this.runTimeEntry = new TextBox();
            this.pauseTimeEntry = new TextBox();
            this.cyclesEntry = new TextBox();
            this.flowRateUnits = new ComboBox();
            this.volumeUnits = new ComboBox();
            this.runTimeUnits = new Label();
            this.pauseTimeUnits = new Label();
            this.flowRateLabel = new Label();
            this.paused = new Label();
            this.operationPanel = new Panel();
            this.operationMode = new ComboBox();
            this.title = new Label();
            this.toolTip = new ToolTip(this.components);
            this.pumpPanel.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.operationPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pumpPanel
            // 
            resources.ApplyResources(this.pumpPanel, "pumpPanel");
            this.pumpPanel.Controls.Add(this.directionButton);
            this.pumpPanel.Controls.Add(this.startChannel);
            this.pumpPanel.Controls.Add(this.tableLayoutPanel);
            this.pumpPanel.Name = "pumpPanel";
            // 
            // directionButton
            // 
            resources.ApplyResources(this.directionButton, "directionButton");
            this.directionButton.Name = "directionButton";
            this.directionButton.UseVisualStyleBackColor = true;
            this.directionButton.Click += new EventHandler(this.DirectionButtonClick);
            // 
            // startChannel
            // 
            resources.ApplyResources(this.startChannel, "startChannel");
            this.startChannel.Name = "startChannel";
            this.startChannel.UseVisualStyleBackColor = true;
            this.startChannel.Click += new EventHandler(this.StartChannelClick);
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.volumeLabel, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.runTimeLabel, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.pauseTimeLabel, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.cyclesLabel, 0, 4);
            this.tableLayoutPanel.Controls.Add(this.flowRateEntry, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.volumeEntry, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.runTimeEntry, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.pauseTimeEntry, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.cyclesEntry, 1, 4);
            this.tableLayoutPanel.Controls.Add(this.flowRateUnits, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.volumeUnits, 2, 1);
            this.tableLayoutPanel.Controls.Add(this.runTimeUnits, 2, 2);
            this.tableLayoutPanel.Controls.Add(this.pauseTimeUnits, 2, 3);
            this.tableLayoutPanel.Controls.Add(this.flowRateLabel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.paused, 2, 4);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // volumeLabel
            // 
            resources.ApplyResources(this.volumeLabel, "volumeLabel");
            this.volumeLabel.Name = "volumeLabel";
            // 
            // runTimeLabel
            // 
            resources.ApplyResources(this.runTimeLabel, "runTimeLabel");
            this.runTimeLabel.Name = "runTimeLabel";
            // 
            // pauseTimeLabel
            // 
            resources.ApplyResources(this.pauseTimeLabel, "pauseTimeLabel");
            this.pauseTimeLabel.Name = "pauseTimeLabel";
            // 
            // cyclesLabel
            // 
            resources.ApplyResources(this.cyclesLabel, "cyclesLabel");
            this.cyclesLabel.Name = "cyclesLabel";
            // 
            // flowRateEntry
            // 
            resources.ApplyResources(this.flowRateEntry, "flowRateEntry");
            this.flowRateEntry.Name = "flowRateEntry";
            this.flowRateEntry.KeyDown += new KeyEventHandler(this.flowRateEntry_KeyDown);
            this.flowRateEntry.Leave += new EventHandler(this.flowRateEntry_Leave);
            // 
            // volumeEntry
            // 
            resources.ApplyResources(this.volumeEntry, "volumeEntry");
            this.volumeEntry.Name = "volumeEntry";
            this.volumeEntry.Leave += new EventHandler(this.volumeEntry_Leave);
            // 
            // runTimeEntry
            // 
            resources.ApplyResources(this.runTimeEntry, "runTimeEntry");
            this.runTimeEntry.Name = "runTimeEntry";
            this.runTimeEntry.Leave += new EventHandler(this.runTimeEntry_Leave);
            // 
            // pauseTimeEntry
            // 
            resources.ApplyResources(this.pauseTimeEntry, "pauseTimeEntry");
            this.pauseTimeEntry.Name = "pauseTimeEntry";
            this.pauseTimeEntry.Leave += new EventHandler(this.pauseTimeEntry_Leave);
            // 
            // cyclesEntry
            // 
            resources.ApplyResources(this.cyclesEntry, "cyclesEntry");
            this.cyclesEntry.Name = "cyclesEntry";
            this.cyclesEntry.Leave += new EventHandler(this.cyclesEntry_Leave);
            // 
            // flowRateUnits
            // 
            resources.ApplyResources(this.flowRateUnits, "flowRateUnits");
            this.flowRateUnits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.flowRateUnits.FormattingEnabled = true;
            this.flowRateUnits.Name = "flowRateUnits";
            this.flowRateUnits.SelectedIndexChanged += new EventHandler(this.FlowRateUnitsSelectedIndexChanged);
            // 
            // volumeUnits
            // 
            resources.ApplyResources(this.volumeUnits, "volumeUnits");
            this.volumeUnits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.volumeUnits.FormattingEnabled = true;
            this.volumeUnits.Name = "volumeUnits";
            this.volumeUnits.SelectedIndexChanged += new EventHandler(this.VolumeUnitsSelectedIndexChanged);
            // 
            // runTimeUnits
            // 
            resources.ApplyResources(this.runTimeUnits, "runTimeUnits");
            this.runTimeUnits.Name = "runTimeUnits";
            // 
            // pauseTimeUnits
            // 
            resources.ApplyResources(this.pauseTimeUnits, "pauseTimeUnits");
            this.pauseTimeUnits.Name = "pauseTimeUnits";
            // 
            // flowRateLabel
            // 
            resources.ApplyResources(this.flowRateLabel, "flowRateLabel");
            this.flowRateLabel.Name = "flowRateLabel";
            // 
            // paused
            // 
            resources.ApplyResources(this.paused, "paused");
            this.paused.ForeColor = System.Drawing.SystemColors.ControlText;
            this.paused.Name = "paused";
            // 
            // operationPanel
            // 
            this.operationPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.operationPanel.Controls.Add(this.operationMode);
            this.operationPanel.Controls.Add(this.title);
            resources.ApplyResources(this.operationPanel, "operationPanel");
            this.operationPanel.Name = "operationPanel";
            // 
            // operationMode
            // 
            resources.ApplyResources(this.operationMode, "operationMode");
            this.operationMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.operationMode.FormattingEnabled = true;
            this.operationMode.Name = "operationMode";
            this.operationMode.SelectedIndexChanged += new EventHandler(this.OperationModeSelectedIndexChanged);
            // 
            // title
            // 
            this.title.AutoEllipsis = true;
            this.title.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.title, "title");
            this.title.MaximumSize = new System.Drawing.Size(200, 0);
            this.title.Name = "title";
            // 
            // ChannelPumping
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pumpPanel);
            this.Controls.Add(this.operationPanel);
            this.Name = "ChannelPumping";
            this.pumpPanel.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.operationPanel.ResumeLayout(false);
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
        /// DirectionButtonClick raises this after both the control and the channel have taken the
        /// new direction. It passes the channel number and the direction.
        /// </summary>
        internal event DirectionChangedEventHandler DirectionChanged;

        #endregion

        #region Flow Rate Changed Event

        /// <summary>
        /// Event to handle when a flow rate has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal delegate void FlowRateChangedEventHandler(object sender, FlowRateChangedEventArgs e);

        /// <summary>
        /// SetFlowRate raises this after Channel.SetFlowRate succeeds, passing the stored units.
        /// ChangeFlowRate also raises it, with the units index from the combo box.
        /// </summary>
        internal event FlowRateChangedEventHandler FlowRateChanged;

        #endregion
        #endregion

        /// <summary>
        /// Starts true, so selection changes made while the control is built and loaded do not
        /// reach the channel. LoadFromManager and ReloadLists set it again while they fill lists
        /// and set indices, and clear it at their end. Only the three SelectedIndexChanged handlers
        /// read it; the Leave and KeyDown handlers run regardless.
        /// </summary>
        private bool suppressEvents = true;

        #region Public Interface

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="channel"></param>
        public ChannelPumping(Channel channel)
            : base(channel)
        {
            // The child controls must exist before SetUp reads and fills them.
            InitializeComponent();

            // Runs after the child controls are built and before SetUp fills them.
            Utilities.CreateHandles(this.Controls);

            // SetUp reads this.Channel throughout, including its PumpingManager for the Status
            // subscription.
            SetUp();
        }

        /// <summary>
        /// Override method to implement abstract method defined in ChannelDisplay
        /// </summary>
        public override void UnsubscribeEvents()
        {
            // Detaches only the five Leave handlers, so a later loss of focus no longer validates
            // entries or writes them to the channel. The KeyDown, click, selection, status, start
            // and stop subscriptions stay. Removing with a new delegate instance works because
            // delegate equality compares target and method.
            this.flowRateEntry.Leave -= new EventHandler(this.flowRateEntry_Leave);
            this.volumeEntry.Leave -= new EventHandler(this.volumeEntry_Leave);
            this.runTimeEntry.Leave -= new EventHandler(this.runTimeEntry_Leave);
            this.pauseTimeEntry.Leave -= new EventHandler(this.pauseTimeEntry_Leave);
            this.cyclesEntry.Leave -= new EventHandler(this.cyclesEntry_Leave);
        }

        /// <summary>
        /// Sets the tool tip for the controls of this form
        /// </summary>
        public void AddToolTips()
        {
            // Each tooltip is built from ResourceManager strings, so calling this again picks up a
            // changed UI language.
            toolTip.SetToolTip(this.operationMode, ResourceManager.GetString("OperationModeToolTip"));
            // The verb reflects Channel.Started at the moment of the call. SetChannelImage
            // rewrites this tooltip whenever the running state changes.
            toolTip.SetToolTip(this.startChannel, string.Format(ResourceManager.GetString("StartStopToolTip"),
                                                                ResourceManager.GetString(this.Channel.Started ? "StopLowerCase" : "StartLowerCase"),
                                                                ResourceManager.GetString("ChannelPumping")));
            // Any direction other than Counterclockwise is described as clockwise. SetDirection
            // keeps this tooltip current after a toggle.
            toolTip.SetToolTip(this.directionButton, string.Format(ResourceManager.GetString("ChangeDirection"),
                                                                           ResourceManager.GetString(this.Channel.Direction == Enumerators.Direction.Counterclockwise ? "CounterclockwiseLowerCase" : "ClockwiseLowerCase")));
            // The same DataEntryToolTip format serves both the flow rate and the volume entries,
            // with the field name inserted.
            toolTip.SetToolTip(this.flowRateEntry, string.Format(ResourceManager.GetString("DataEntryToolTip"),
                                                                 ResourceManager.GetString("FlowRateLowerCase")));
            toolTip.SetToolTip(this.flowRateUnits, ResourceManager.GetString("FlowRateUnitsToolTip"));
            toolTip.SetToolTip(this.runTimeEntry, ResourceManager.GetString("RunTimeEntryToolTip"));
            toolTip.SetToolTip(this.volumeUnits, ResourceManager.GetString("VolumeUnitsToolTip"));
            toolTip.SetToolTip(this.volumeEntry, string.Format(ResourceManager.GetString("DataEntryToolTip"),
                                                              ResourceManager.GetString("VolumeLowerCase")));
            toolTip.SetToolTip(this.pauseTimeEntry, ResourceManager.GetString("PauseTimeEntryToolTip"));
            toolTip.SetToolTip(this.cyclesEntry, ResourceManager.GetString("CyclesEntryToolTip"));
            toolTip.SetToolTip(this.paused, ResourceManager.GetString("PausedToolTip"));
        }

        /// <summary>
        /// Enable or disable all controls and update controls
        /// </summary>
        private void ChangeControls()
        {
            // Unit lists, the mode list, all entries except flow rate, and the parent's factory
            // service menu are usable only while the channel is stopped.
            this.EnableDisableControls(!this.Channel.Started);

            // Shows the stop image while running and the play image while stopped, and updates the
            // matching tooltip.
            this.SetChannelImage(this.Channel.Started);

            // The calibration screen is enabled only while the channel is stopped.
            this.EnableDisableScreens(!this.Channel.Started);

            //Enable/disable this button based on operation mode and whether the channel is started
            if (this.Channel.Started)
            {
                // While running, the direction can still be toggled in flow rate and RPM modes. In
                // every other mode the button is disabled, because Started is true there.
                if (this.Channel.Mode == Enumerators.OperatingMode.FlowRateMode ||
                    this.Channel.Mode == Enumerators.OperatingMode.RPMMode)
                {
                    // This runs through InvokeIfRequired like every other control change here,
                    // since ChangeControls is reached from channel start and stop events and from
                    // status updates.
                    Utilities.InvokeIfRequired(directionButton, () => directionButton.Enabled = true);
                }
                else
                {
                    // Channel.Started is true on this branch, so this sets Enabled to false.
                    Utilities.InvokeIfRequired(directionButton, () => directionButton.Enabled = !Channel.Started);
                }
            }
            else
            {
                // Channel.Started is false on this branch, so the button is enabled whenever the
                // channel is stopped.
                Utilities.InvokeIfRequired(directionButton, () => directionButton.Enabled = !Channel.Started);
            }

            // Reset text fields which have values running;
            if (!this.Channel.Started) this.ResetTextFields();
        }

        /// <summary>
        /// Updates the channel direction, sets the direction button based on the 
        /// channel direction
        /// </summary>
        /// <param name="direction"></param>
        public override void SetDirection(Enumerators.Direction direction)
        {
            // Assigns only the model's Direction and updates the button. DirectionButtonClick
            // calls Channel.SetDirection as well; SetUp calls this method alone to show the loaded
            // direction.
            this.Channel.Direction = direction;

            // Any value other than Counterclockwise shows the clockwise image and tooltip.
            if (direction == Enumerators.Direction.Counterclockwise)
            {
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
        /// Call this event to change the direction method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DirectionButtonClick(object sender, EventArgs e)
        {
            // Works as a two-way toggle. Clockwise becomes Counterclockwise, and every other value
            // becomes Clockwise.
            Enumerators.Direction direction;

            if (Channel.Direction == Enumerators.Direction.Clockwise)
            {
                direction = Enumerators.Direction.Counterclockwise;
            }
            else
            {
                direction = Enumerators.Direction.Clockwise;
            }

            // Updates the button and Channel.Direction first, then calls Channel.SetDirection,
            // then notifies DirectionChanged listeners with the same value.
            this.SetDirection(direction);
            this.Channel.SetDirection(direction);

            // The event is raised only when it has subscribers.
            if (DirectionChanged != null)
            {
                DirectionChanged(this, new DirectionChangedEventArgs(this.Channel.Number, direction));
            }
        }

        /// <summary>
        /// Enable/disable screens and buttons
        /// </summary>
        /// <param name="enabled"></param>
        private void EnableDisableScreens(bool enabled)
        {
            // Only the calibration screen of the owning PumpDisplay is switched here.
            Utilities.InvokeIfRequired(this.PumpDisplay.CalibrationScreen,
                                       () => this.PumpDisplay.CalibrationScreen.Enabled = enabled);
        }

        /// <summary>
        /// Enable/disable controls based on started flag
        /// </summary>
        /// <param name="enabled"></param>
        private void EnableDisableControls(bool enabled)
        {
            // The flow rate entry, start button and direction button are not part of this list.
            // The flow rate entry therefore stays editable during a run, and its Enter key and
            // Leave handlers can still call SetFlowRate.
            Utilities.InvokeIfRequired(this.volumeEntry, () => this.volumeEntry.Enabled = enabled);
            Utilities.InvokeIfRequired(this.volumeUnits, () => this.volumeUnits.Enabled = enabled);
            Utilities.InvokeIfRequired(this.runTimeEntry, () => this.runTimeEntry.Enabled = enabled);
            Utilities.InvokeIfRequired(this.cyclesEntry, () => this.cyclesEntry.Enabled = enabled);
            Utilities.InvokeIfRequired(this.pauseTimeEntry, () => this.pauseTimeEntry.Enabled = enabled);
            // The factory service menu lives on PumpDisplay.Parent, so it is invoked through that
            // control.
            Utilities.InvokeIfRequired(this.PumpDisplay.Parent, () => this.PumpDisplay.Parent.EnableDisableFactoryServiceMenu(enabled));
            Utilities.InvokeIfRequired(this.flowRateUnits, () => this.flowRateUnits.Enabled = enabled);
            Utilities.InvokeIfRequired(this.operationMode, () => this.operationMode.Enabled = enabled);
        }

        /// <summary>
        /// Updates the channel flow rate type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FlowRateUnitsSelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 is ignored; that happens when there is no selection, for example
            // after Items.Clear. Outside loading, the index is cast straight to FlowRateUnits, so
            // the item order in LoadFlowRateUnits must match the enum order; index 0 is treated as
            // RPM here and in ValidateFlowRate.
            if (!suppressEvents && this.flowRateUnits.SelectedIndex > -1)
            {
                this.Channel.FlowRateUnits = (Enumerators.FlowRateUnits) this.flowRateUnits.SelectedIndex;
                // Revalidates the current entry against the new unit and resends it. For example,
                // 150 is accepted in ml/min, but after switching to RPM (index 0) it fails the
                // limit of 100 and is not sent.
                this.SetFlowRate();

                // A message is sent only when the unit has just become RPM and the channel is in
                // FlowRateMode.
                if (this.Channel.FlowRateUnits == Enumerators.FlowRateUnits.RPM && this.Channel.Mode == Enumerators.OperatingMode.FlowRateMode)
                {
                    //If the selected flow rate unit is RPM we do not want to use "Flow Rate" Mode
                    Channel.SendMessage(new Message(string.Empty, Channel.Number, "L"));
                }
            }
        }

        //Load flow rate units to the drop down, defaulting to RPM
        private void LoadFlowRateUnits()
        {
            // Fills the list only when it is empty, so repeated calls do not duplicate items.
            // ReloadLists and SetOperationMode clear the list first to force a refill. Only the
            // RPM text is taken from resources.
            if (this.flowRateUnits.Items.Count == 0)
            {
                this.flowRateUnits.Items.Add(ResourceManager.GetString("RPM"));
                this.flowRateUnits.Items.Add("L/min");
                this.flowRateUnits.Items.Add("ml/min");
                this.flowRateUnits.Items.Add("μl/min");
            }
        }

        /// <summary>
        /// Loads the control values from the given channel
        /// </summary>
        /// <param name="channel"></param>
        public override void LoadFromManager(Channel channel)
        {
            // Setting SelectedIndex below raises SelectedIndexChanged. Without suppression, those
            // handlers would run SetFlowRate or SetVolume and SetOperationMode on entry texts that
            // are not loaded yet.
            this.suppressEvents = true;
            this.Channel = channel;

            this.LoadOperationMode();
            this.LoadFlowRateUnits();
            this.LoadVolumeUnits();

            // The handler is suppressed here, so field visibility is not updated by this call.
            // SetUp calls SetOperationMode afterwards to do that.
            this.SetOperationModeIndex(this.Channel.Mode);

            // Cycles are formatted with the current culture and no format string. ValidateCycles
            // later parses them back with Int32.TryParse.
            this.cyclesEntry.Text = this.Channel.Cycles.ToString();
            // "F" formats add no group separators, so the entries parse back as they are shown.
            this.flowRateEntry.Text = this.Channel.FlowRate.ToString("F3", CultureInfo.CurrentUICulture);
            // The enum value is cast to an index, which relies on the item order in
            // LoadFlowRateUnits.
            this.flowRateUnits.SelectedIndex = (int)this.Channel.FlowRateUnits;
            this.pauseTimeEntry.Text = this.Channel.PauseTime.ToString("F1", CultureInfo.CurrentUICulture);
            this.runTimeEntry.Text = this.Channel.RunTime.ToString("F1", CultureInfo.CurrentUICulture);
            this.volumeEntry.Text = this.Channel.Volume.ToString("F3", CultureInfo.CurrentUICulture);
            // Volume units are loaded by the same enum-to-index cast, which relies on the order in
            // LoadVolumeUnits.
            this.volumeUnits.SelectedIndex = (int)this.Channel.VolumeUnits;

            // TitleText keeps the channel name so that SetControlTexts can put the title back
            // after a language refresh.
            this.title.Text = this.TitleText = this.Channel.Name;

            // Called after the entries are filled. ResetTextFields later shows StartPauseTime,
            // StartRunTime, StartVolume and StartCycles from the channel.
            this.Channel.SetStartValues();
            this.suppressEvents = false;
        }

        /// <summary>
        /// Load operation modes to combo box
        /// </summary>
        private void LoadOperationMode()
        {
            // Item positions double as OperatingMode values. SetOperationMode casts the index to
            // the mode, and SetOperationModeIndex casts the mode back, so Disabled is 0 and the
            // flow rate item is 1. RPMMode has no item of its own.
            if (this.operationMode.Items.Count == 0)
            {
                this.operationMode.Items.Add(ResourceManager.GetString("Disabled"));
                this.operationMode.Items.Add(ResourceManager.GetString("FlowRateUpperCase"));
                this.operationMode.Items.Add(ResourceManager.GetString("VolumeUpperCase"));
                this.operationMode.Items.Add(ResourceManager.GetString("VolumePause"));
                this.operationMode.Items.Add(ResourceManager.GetString("TimeUpperCase"));
                this.operationMode.Items.Add(ResourceManager.GetString("TimePause"));
                this.operationMode.Items.Add(ResourceManager.GetString("VolumeOverTime"));
            }
        }

        //Load Volume types to the drop down
        private void LoadVolumeUnits()
        {
            // UpdateControl casts the selected index to VolumeUnits to scale the remaining volume,
            // so the order L, ml, μl must match the enum.
            if (this.volumeUnits.Items.Count == 0)
            {
                this.volumeUnits.Items.Add("L");
                this.volumeUnits.Items.Add("ml");
                this.volumeUnits.Items.Add("μl");
            }
        }

        /// <summary>
        /// Updates the channel operation mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OperationModeSelectedIndexChanged(object sender, EventArgs e)
        {
            // SetOperationMode runs only for changes made while events are not suppressed, not
            // during LoadFromManager or ReloadLists.
            if (!suppressEvents && this.operationMode.SelectedIndex > -1)
            {
                this.SetOperationMode();
            }
        }

        /// <summary>
        /// Event handler to the pumping manager status event, this event is fired through out the 
        /// pumping background process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PumpingManagerStatus(object sender, PumpingStatusEventArgs e)
        {
            // The status carries a channel number. Messages for other channels, and blank or
            // whitespace data, stop here.
            if (e.ChannelNumber == this.Channel.Number && e.Data.Trim().Length > 0)
            {
                this.UpdateControl(e.Data);
            }
        }

        /// <summary>
        /// Refresh the tool tips, texts and lists of this control
        /// </summary>
        public override void RefreshControl()
        {
            // Reapplies localized strings in three steps: tooltips, label texts, then the combo
            // box items whose texts come from resources.
            this.AddToolTips();
            this.SetControlTexts();
            this.ReloadLists();
        }

        /// <summary>
        /// Clears and refills each list to pick up new item texts, then restores the index that was
        /// selected before. This works because the item count and order do not depend on the
        /// language. A list with no selection gets -1 back. Suppression keeps the restored indices
        /// from writing to the channel.
        /// </summary>
        private void ReloadLists()
        {
            this.suppressEvents = true;
            int operationModeIndex = this.operationMode.SelectedIndex;
            this.operationMode.Items.Clear();
            this.LoadOperationMode();
            this.operationMode.SelectedIndex = operationModeIndex;

            int flowRateUnitIndex = this.flowRateUnits.SelectedIndex;
            this.flowRateUnits.Items.Clear();
            this.LoadFlowRateUnits();
            this.flowRateUnits.SelectedIndex = flowRateUnitIndex;

            int volumeUnitIndex = this.volumeUnits.SelectedIndex;
            this.volumeUnits.Items.Clear();
            this.LoadVolumeUnits();
            this.volumeUnits.SelectedIndex = volumeUnitIndex;
            // Leaves suppressEvents false even when it was true before the call.
            this.suppressEvents = false;
        }

        /// <summary>
        /// Accessor method used to set the start/stop button image
        /// </summary>
        /// <param name="started"></param>
        private void SetChannelImage(bool started)
        {
            // Image, tooltip and repaint each go through InvokeIfRequired, because UpdateControl
            // calls this from status handling.
            if (started)
            {
                Utilities.InvokeIfRequired(startChannel, () => startChannel.Image = ResourceManager.GetObject("stop") as System.Drawing.Image);
                // This tooltip update is marshalled on the control itself rather than on the
                // button.
                Utilities.InvokeIfRequired(this, () => toolTip.SetToolTip(this.startChannel, string.Format(ResourceManager.GetString("StartStopToolTip"),
                                                         ResourceManager.GetString("StopLowerCase"),
                                                         ResourceManager.GetString("ChannelPumping"))));
            }
            else
            {
                Utilities.InvokeIfRequired(startChannel, () =>  startChannel.Image = ResourceManager.GetObject("play") as System.Drawing.Image);
                Utilities.InvokeIfRequired(this, () => toolTip.SetToolTip(this.startChannel, string.Format(ResourceManager.GetString("StartStopToolTip"),
                                                         ResourceManager.GetString("StartLowerCase"),
                                                         ResourceManager.GetString("ChannelPumping"))));
            }

            // Forces a repaint of the button with the new image.
            Utilities.InvokeIfRequired(startChannel, () => this.startChannel.Invalidate());
        }

        /// <summary>
        /// Sets the control texts to localized values
        /// </summary>
        public void SetControlTexts()
        {
            // The title comes from TitleText, which LoadFromManager set to the channel name, so a
            // language refresh does not lose it.
            this.title.Text = this.TitleText;
            this.flowRateLabel.Text = ResourceManager.GetString("FlowRateUpperCase");
            this.volumeLabel.Text = ResourceManager.GetString("VolumeUpperCase");
            this.runTimeLabel.Text = ResourceManager.GetString("RunTimeLabel");
            this.pauseTimeLabel.Text = ResourceManager.GetString("PauseTime");
            this.cyclesLabel.Text = ResourceManager.GetString("Cycles");
            this.paused.Text = ResourceManager.GetString("PausedText");

            // NOTE: should use same string in both UI locales
            this.runTimeUnits.Text = this.pauseTimeUnits.Text = ResourceManager.GetString("SecondsAbbreviation");
        }

        /// <summary>
        /// Sets on form open parameter controls to default values
        /// </summary>
        private void SetParameterDefaults()
        {
            // "N" formats can insert group separators, but these zero defaults give only "0" with
            // one or three decimals in the UI culture. The cycles entry is not set here.
            flowRateEntry.Text = DEFAULT_FLOW_RATE.ToString("N3", CultureInfo.CurrentUICulture);
            runTimeEntry.Text = DEFAULT_RUN_TIME.ToString("N1", CultureInfo.CurrentUICulture);
            pauseTimeEntry.Text = DEFAULT_PAUSE_TIME.ToString("N1", CultureInfo.CurrentUICulture);
            volumeEntry.Text = DEFAULT_VOLUME.ToString("N3", CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Updates the channel flow rate
        /// </summary>
        private void ChangeFlowRate()
        {
            Enumerators.FlowRateUnits flowRateUnits = (Enumerators.FlowRateUnits)this.flowRateUnits.SelectedIndex;
            double flowRate = Convert.ToDouble(this.flowRateEntry.Text);

            if (FlowRateChanged != null)
            {
                FlowRateChanged(this, new FlowRateChangedEventArgs(this.Channel.Number, flowRate, flowRateUnits));
            }
        }

        /// <summary>
        /// Hides the unwanted fields depending on the operation mode set
        /// </summary>
        private void SetOperationMode()
        {
            //Prevention against being in a state where no crucial fields are visible or enabled
            if (this.operationMode.SelectedIndex > -1)
            {
                //Hide all fields
                foreach (Control control in tableLayoutPanel.Controls)
                {
                    // Every control in the grid is hidden first, so each mode shows only the rows
                    // listed below it.
                    control.Visible = false;
                }

                //Re-enable items to have a fresh menu each time we switch, as sometimes we disable "Flow Rate" Mode after switching
                if (this.flowRateUnits.SelectedIndex == -1)
                {
                    // The list is cleared and reloaded only when no unit is selected. Because
                    // LoadFlowRateUnits fills only an empty list, the clear is what forces a fresh
                    // set of four items.
                    this.flowRateUnits.Items.Clear();
                    this.LoadFlowRateUnits();
                }

                //Show chosen fields
                startChannel.Visible = true;
                // The start and direction buttons sit on pumpPanel outside the grid, so the hiding
                // loop above does not touch them.
                directionButton.Visible = true;
                // The flow rate row is shown for every mode except Disabled and
                // VolumeOverTimeMode, which hide it again below.
                flowRateLabel.Visible = true;
                flowRateEntry.Visible = true;
                flowRateUnits.Visible = true;

                // The index is cast to OperatingMode. FlowRateMode has no case, so it keeps only
                // the flow rate row and the two buttons.
                switch ((Enumerators.OperatingMode)this.operationMode.SelectedIndex)
                {
                    // In Disabled mode, nothing in the grid and neither button stays visible.
                    case Enumerators.OperatingMode.Disabled:
                        //Hide what is left to be hidden
                        startChannel.Visible = false;
                        directionButton.Visible = false;
                        flowRateLabel.Visible = false;
                        flowRateEntry.Visible = false;
                        flowRateUnits.Visible = false;
                        break;

                    // Volume mode adds only the volume row to the flow rate row.
                    case Enumerators.OperatingMode.VolumeMode:
                        volumeLabel.Visible = true;
                        volumeEntry.Visible = true;
                        volumeUnits.Visible = true;
                        break;

                    // Volume-pause mode shows the volume, pause time and cycles rows together with
                    // flow rate.
                    case Enumerators.OperatingMode.VolumePauseMode:
                        volumeLabel.Visible = true;
                        volumeEntry.Visible = true;
                        volumeUnits.Visible = true;
                        pauseTimeLabel.Visible = true;
                        pauseTimeEntry.Visible = true;
                        pauseTimeUnits.Visible = true;
                        cyclesLabel.Visible = true;
                        cyclesEntry.Visible = true;
                        break;

                    // Time mode adds only the run time row to the flow rate row.
                    case Enumerators.OperatingMode.TimeMode:
                        runTimeLabel.Visible = true;
                        runTimeEntry.Visible = true;
                        runTimeUnits.Visible = true;
                        break;

                    // Time-pause mode shows the pause time, run time and cycles rows together with
                    // flow rate.
                    case Enumerators.OperatingMode.TimePauseMode:
                        pauseTimeLabel.Visible = true;
                        pauseTimeEntry.Visible = true;
                        pauseTimeUnits.Visible = true;
                        runTimeLabel.Visible = true;
                        runTimeEntry.Visible = true;
                        runTimeUnits.Visible = true;
                        cyclesLabel.Visible = true;
                        cyclesEntry.Visible = true;
                        break;
                    // Volume over time takes its inputs from volume and run time only, so the flow
                    // rate row is hidden. ValidateInputs likewise skips flow rate in this mode.
                    case Enumerators.OperatingMode.VolumeOverTimeMode:
                        flowRateLabel.Visible = false;
                        flowRateEntry.Visible = false;
                        flowRateUnits.Visible = false;
                        volumeLabel.Visible = true;
                        volumeEntry.Visible = true;
                        volumeUnits.Visible = true;
                        // Enables the volume unit list each time this mode is applied, whatever
                        // state EnableDisableControls left it in.
                        volumeUnits.Enabled = true;
                        runTimeLabel.Visible = true;
                        runTimeEntry.Visible = true;
                        runTimeUnits.Visible = true;
                        break;
                }

                // The channel receives the mode only after the UI has been arranged. When no mode
                // is selected, neither the fields nor the channel change.
                this.Channel.SetMode((Enumerators.OperatingMode)this.operationMode.SelectedIndex);
            }
        }

        /// <summary>
        /// Sets the mode given a channel mode enum
        /// </summary>
        /// <param name="mode"></param>
        private void SetOperationModeIndex(Enumerators.OperatingMode mode)
        {
            // Listed modes are cast straight to an index, so their enum values must equal their
            // item positions. RPMMode shares the flow rate item at index 1. Disabled and any
            // unlisted value select index 0.
            switch (mode)
            {
                case Enumerators.OperatingMode.FlowRateMode:
                case Enumerators.OperatingMode.VolumeMode:
                case Enumerators.OperatingMode.VolumePauseMode:
                case Enumerators.OperatingMode.TimeMode:
                case Enumerators.OperatingMode.TimePauseMode:
                case Enumerators.OperatingMode.VolumeOverTimeMode:
                    this.operationMode.SelectedIndex = (int)mode;
                    break;
                case Enumerators.OperatingMode.RPMMode:
                    this.operationMode.SelectedIndex = 1; //flow rate
                    break;
                case Enumerators.OperatingMode.Disabled:
                default:
                    this.operationMode.SelectedIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// Accessor method used to set the stop channel in the updatecontrol
        /// </summary>
        public override void SetStop(int channelNumber)
        {
            // A stop request carrying another channel's number is ignored.
            if (channelNumber == this.Channel.Number)
            {
                // Stops the channel through StartStop(false) instead of setting Started directly.
                this.Channel.StartStop(false);
            }
        }

        #endregion

        #region Private Methods and Event Handlers

        /// <summary>
        /// Sets the ui to initial values.
        /// </summary>
        private void SetUp()
        {
            // Order matters: texts and tooltips first, then defaults, then the channel's values,
            // which overwrite the defaults.
            this.SetControlTexts();
            this.AddToolTips();
            this.SetParameterDefaults();
            // Runs with events suppressed and ends by clearing suppressEvents, so later user
            // changes reach the handlers.
            this.LoadFromManager(this.Channel);

            // Applied after loading so the button image and tooltip match the channel's stored
            // direction.
            this.SetDirection(this.Channel.Direction);

            // Needed because SetOperationModeIndex ran while events were suppressed, which left
            // the field visibility unset.
            this.SetOperationMode();

            // These three subscriptions are added only here. UnsubscribeEvents does not remove
            // them.
            this.Channel.PumpingManager.Status += new PumpingManager.StatusEventHandler(PumpingManagerStatus);
            this.Channel.StartEvent += new Channel.StartEventHandler(HandleChannelStart);
            this.Channel.StopEvent += new Channel.StopEventHandler(HandleChannelStop);
        }

        /// <summary>
        /// Channel Start Event Handler
        /// </summary>
        private void HandleChannelStart()
        {
            // Start and stop both go through ChangeControls, which reads Channel.Started to decide
            // what to enable.
            this.ChangeControls();
        }

        /// <summary>
        /// Channel Stop Event Handler
        /// </summary>
        private void HandleChannelStop()
        {
            // Same path as a start; ChangeControls sees Started false and also resets the entries
            // to the channel's start values.
            this.ChangeControls();
        }

        /// <summary>
        /// Starts or stops the pump, if it is started stops, otherwise starts it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartChannelClick(object sender, EventArgs e)
        {
            // A run starts only when the entries its mode uses are valid.
            if (this.Channel.Started || this.ValidateInputs())
                this.Channel.StartStop(!this.Channel.Started);
        }

        /// <summary>
        /// Updates the UI to reflect the current status of the pumping channels
        /// </summary>
        private void UpdateControl(string data)
        {
            // Null becomes an empty string. Only data beginning with "^" is handled, and anything
            // else leaves the UI unchanged.
            data = (data ?? "").Trim();

            if (data.StartsWith("^"))
            {
                // Every "^" status first hides the paused label. A "B" status below can show it
                // again.
                Utilities.InvokeIfRequired(paused, () => paused.Visible = false);  // Not paused use default
                
                // A finished channel is marked stopped directly, and ChangeControls then
                // re-enables the inputs and restores their texts.
                if (Channel.HasChannelFinished(data))
                {
                    // Started is assigned here instead of going through StartStop.
                    this.Channel.Started = false;
                    this.ChangeControls();
                }
                else
                {
                    this.Channel.Started = true;
                    // Drops the first two characters and splits on '|' into at most five fields;
                    // the fifth keeps any further '|'. For example, "^x1|B|25|300|2" gives "1",
                    // "B", "25", "300", "2". Fields 1 to 4 are indexed below, so fewer than five
                    // fields throw IndexOutOfRangeException.
                    string[] array = data.Substring(2).Split(new char[] { '|' }, 5);
                    // In a "B" status, field 2 is the pause time left in tenths: "25" becomes 2.5,
                    // which shows the paused label and writes 2.5 to the pause entry.
                    if (array[1] == "B")
                    {                       
                        double pauseTimeLeft = Convert.ToDouble(array[2], CultureInfo.CurrentUICulture) / 10;

                        Utilities.InvokeIfRequired(paused,
                                     () => paused.Visible = (pauseTimeLeft > 0));
                        Utilities.InvokeIfRequired(pauseTimeEntry,
                                     () => pauseTimeEntry.Text = pauseTimeLeft.ToString(CultureInfo.CurrentUICulture));
                    }

                    // Only the first character of field 0 is read as the channel number, so a
                    // match is checked against one digit.
                    int channelNumber = Convert.ToInt32(array[0].Substring(0, 1));

                    if (channelNumber == this.Channel.Number)
                    {
                        // Field 2, the same field used for pause time above, is read again in
                        // tenths as the remaining run time: "25" becomes 2.5.
                        double timeLeft = Convert.ToDouble(array[2], CultureInfo.CurrentUICulture) / 10;

                        Utilities.InvokeIfRequired(runTimeEntry,
                                            () => runTimeEntry.Text = timeLeft.ToString(CultureInfo.CurrentUICulture));

                        // Field 3 is the remaining volume before unit scaling.
                        double volumeLeft = Convert.ToDouble(array[3], CultureInfo.CurrentUICulture);

                        //assume that vol units are bound to OMV, because this is only place that uses it
                        Utilities.InvokeIfRequired(volumeUnits,
                                                   () =>
                                                   {
                                                       // The raw value is divided by 1000 for ml and by
                                                       // 1,000,000 for L, and shown unchanged for μl. For
                                                       // example, 300 becomes 0.3 for ml and 0.0003 for L.
                                                       switch ((Enumerators.VolumeUnits)this.volumeUnits.SelectedIndex)
                                                       {
                                                           case Enumerators.VolumeUnits.ml:
                                                               volumeLeft /= 1000;
                                                               break;

                                                           case Enumerators.VolumeUnits.L:
                                                               volumeLeft /= 1000000;
                                                               break;
                                                       }
                                                   });

                        Utilities.InvokeIfRequired(volumeEntry,
                                            () => volumeEntry.Text = volumeLeft.ToString(CultureInfo.CurrentUICulture));

                        // Field 4 is the number of cycles left. Convert.ToInt32 throws if it is
                        // not an integer.
                        int cyclesLeft = Convert.ToInt32(array[4]);

                        Utilities.InvokeIfRequired(cyclesEntry,
                                            () => cyclesEntry.Text = cyclesLeft.ToString());
                    }

                    // The fifth character of the trimmed status goes to Channel.IsChannelPaused.
                    // When the channel is not paused, the pause entry is reset to StartPauseTime,
                    // replacing any value a "B" status wrote above.
                    if (!Channel.IsChannelPaused(data.Substring(4, 1)))
                    {
                        Utilities.InvokeIfRequired(pauseTimeEntry,
                                                   () =>
                                                   {
                                                       pauseTimeEntry.Text = this.Channel.StartPauseTime.ToString(); // just reset pause-time
                                                   });
                    }

                    // Sets the stop image on every running status, not just once when the run
                    // starts.
                    SetChannelImage(true);
                }
            }
        }

        /// <summary>
        /// ChangeControls calls this once the channel has stopped. It re-enables the four entries
        /// and replaces the countdown texts UpdateControl wrote with the channel's start values.
        /// </summary>
        private void ResetTextFields()
        {
            // Enable the text fields since we are no longer running
            Utilities.InvokeIfRequired(pauseTimeEntry, () => pauseTimeEntry.Enabled = true);
            // EnableDisableControls has already enabled these entries on stop; enabling them again
            // here has no further effect.
            Utilities.InvokeIfRequired(runTimeEntry, () => runTimeEntry.Enabled = true);
            Utilities.InvokeIfRequired(volumeEntry, () => volumeEntry.Enabled = true);
            Utilities.InvokeIfRequired(cyclesEntry, () => cyclesEntry.Enabled = true);

            // Reset the text values to what is reset in properties.
            Utilities.InvokeIfRequired(pauseTimeEntry,
                    () => pauseTimeEntry.Text = this.Channel.StartPauseTime.ToString(CultureInfo.CurrentUICulture));
            // Run time and volume use the UI culture, matching the way the validators parse them
            // back.
            Utilities.InvokeIfRequired(runTimeEntry,
                    () => runTimeEntry.Text = this.Channel.StartRunTime.ToString(CultureInfo.CurrentUICulture));
            Utilities.InvokeIfRequired(volumeEntry,
                    () => volumeEntry.Text = this.Channel.StartVolume.ToString(CultureInfo.CurrentUICulture));
            // Cycles are written without a culture, matching the plain Int32.TryParse in
            // ValidateCycles.
            Utilities.InvokeIfRequired(cyclesEntry, () => cyclesEntry.Text = this.Channel.StartCycles.ToString());
        }

        /// <summary>
        /// Validates the inputs depending on the operation mode
        /// </summary>
        private bool ValidateInputs()
        {
            // Each applicable check runs, because &= on bool does not short-circuit, so every
            // failing field reports through HandleException. The result is false if any check
            // fails. For example, TimePauseMode checks flow rate, run time, pause time and cycles.
            bool success = true;

            //The flowrate prompt needs to show up in Flow Rate or RPM mode
            if(this.Channel.Mode != Enumerators.OperatingMode.VolumeOverTimeMode)
            {
                // Flow rate is checked in every mode except VolumeOverTimeMode, including
                // Disabled.
                success &= ValidateFlowRate();
            }

            //Run time is applicable for time-based sequences
            if (this.Channel.Mode == Enumerators.OperatingMode.TimeMode || this.Channel.Mode == Enumerators.OperatingMode.TimePauseMode || this.Channel.Mode == Enumerators.OperatingMode.VolumeOverTimeMode)
            {
                // Run time is checked only in the three modes that count down a time.
                success &= ValidateRunTime();
            }

            //Both pause time and cycle count are applicable to pause-based modes only
            if (this.Channel.Mode == Enumerators.OperatingMode.TimePauseMode || this.Channel.Mode == Enumerators.OperatingMode.VolumePauseMode)
            {
                // Pause time is checked in both pause modes.
                success &= ValidatePauseTime();
                // ValidateCycles returns true for any value that parses. If the count is below 1,
                // it reports the error and resets the entry to 1.
                success &= ValidateCycles();
            }
            //Volume makes no sense for a time-based protocol
            if (this.Channel.Mode != Enumerators.OperatingMode.TimeMode && this.Channel.Mode != Enumerators.OperatingMode.TimePauseMode)
            {
                // This volume check is done inline instead of through ValidateVolume, so 0 is
                // accepted here. It only requires a selected unit and text that parses, and it
                // runs in every mode except the two time modes.
                double volume;

                if (this.volumeUnits.SelectedIndex == -1
                        || !double.TryParse(volumeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out volume))
                {
                    // Handled the same way as a parse failure in the other validators, with "0" as
                    // the second argument.
                    this.PumpDisplay.Parent.HandleException(
                        new UIValidationException(ResourceManager.GetString("VolumeUpperCase"), "0"), -1);
                    return false;
                }                
            }

            return success;
        }

        /// <summary>
        /// Validates the flow rate and run time
        /// </summary>
        private bool ValidateFlowRate()
        {
            double flowRate;
            // Parsed with the same styles as SetFlowRate's re-parse, so a negative value fails
            // here in every unit instead of reaching the channel as 0.
            bool success = double.TryParse(flowRateEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out flowRate);

            // Parsing allows digits and a decimal point only: no sign, no group separators and no
            // surrounding spaces. For example, "1,000.5" fails in a culture that uses comma
            // grouping.
            if (!success)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("FlowRateUpperCase"), "0"), -1);
                return false;
            }

            //The max is only 100 for RPM
            if(flowRateUnits.SelectedIndex == 0)
            {
                // An upper limit applies only to RPM (index 0), which allows at most 100. The
                // other units have no upper bound here.
                if (flowRate > 100)
                {
                    this.PumpDisplay.Parent.HandleException(
                        new UIValidationException(ResourceManager.GetString("FlowRateUpperCase"), 100.0.ToString("N1", CultureInfo.CurrentUICulture)), -1);
                    return false;
                }
                if (flowRate < 0)
                {
                    this.PumpDisplay.Parent.HandleException(
                        new UIValidationException(ResourceManager.GetString("FlowRateUpperCase"), 0.0.ToString("N1", CultureInfo.CurrentUICulture)), -1);
                    return false;
                }
            }

            // Reached only when parsing succeeded and any RPM limit held, so this returns true.
            return success;
        }

        /// <summary>
        /// Validates the run time
        /// </summary>
        private bool ValidateRunTime()
        {
            double runTime;
            // Accepts 0.1 up to 3596400 inclusive. For example, "0.05" fails the minimum and "0.1"
            // passes. The second argument of each error is the limit that was crossed, formatted
            // with N1.
            bool success = double.TryParse(runTimeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out runTime);

            if (!success)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("RunTimeLabel"), "0"), -1);
                return false;
            }

            //Run time has a max and minimum
            if (runTime > 3596400)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("RunTimeLabel"), 3596400.0.ToString("N1", CultureInfo.CurrentUICulture)), -1);
                return false;
            }
            // Run time has a lower limit of 0.1, while pause time may be 0.
            if (runTime < .1)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("RunTimeLabel"), 0.1.ToString("N1", CultureInfo.CurrentUICulture)), -1);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Validates the pause time
        /// </summary>
        private bool ValidatePauseTime()
        {
            double pause;
            // Uses the same parse styles as run time and accepts 0 up to 3596400 inclusive.
            bool success = double.TryParse(pauseTimeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out pause);

            if (!success)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("PauseTime"), "0"), -1);
                return false;
            }

            if (pause < 0)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("PauseTime"), 0.0.ToString("N1", CultureInfo.CurrentUICulture)), -1);
                return false;
            }

            if (pause > 3596400)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("PauseTime"), 3596400.0.ToString("N1", CultureInfo.CurrentUICulture)), -1);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Validates the cycles and sets a default value if the cycles are less than the min cycles - 1
        /// </summary>
        /// <returns></returns>
        private bool ValidateCycles()
        {
            int cycles;
            // Int32.TryParse uses integer styles, so a leading sign and surrounding spaces are
            // allowed. For example, "-3" parses, fails the minimum, reports, and becomes "1".
            bool success = Int32.TryParse(cyclesEntry.Text, out cycles);

            if (!success)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("Cycles"), "0"), -1);
                return false;
            }
            // A count below 1 is corrected rather than rejected. The error is still reported, but
            // the method goes on to return true.
            if (cycles < 1)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("Cycles"), 1.ToString("N0", CultureInfo.CurrentUICulture)), -1);
                // The entry now holds "1", so callers that parse it afterwards, such as
                // cyclesEntry_Leave, store 1.
                cyclesEntry.Text = 1.ToString();
            }

            // Returns true whenever the text parsed, including after the reset to 1.
            return true;
        }

        /// <summary>
        /// Validates that the entry for the Volume box is greater than 0
        /// </summary>
        /// <returns></returns>
        private bool ValidateVolume()
        {
            double volume;
            // Unlike the inline check in ValidateInputs, this requires a volume above zero. For
            // example, "0.000" fails and "0.001" passes.
            bool success = double.TryParse(volumeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out volume);

            if (!success)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("VolumeUpperCase"), "0"), -1);
                return false;
            }

            if (volume <= 0)
            {
                this.PumpDisplay.Parent.HandleException(
                    new UIValidationException(ResourceManager.GetString("VolumeUpperCase"), 0.0.ToString("N1", CultureInfo.CurrentUICulture)), -1);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Updates the channel volume unit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VolumeUnitsSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!suppressEvents && this.volumeUnits.SelectedIndex > -1)
            {
                // Stores the new unit, then SetVolume revalidates the entry and sends it. With a
                // volume of 0 this reports a validation error and sends nothing.
                this.Channel.VolumeUnits = (Enumerators.VolumeUnits) this.volumeUnits.SelectedIndex;
                this.SetVolume();
            }
        }

        /// <summary>
        /// Updates the channel with the given flow rate, and does validation.
        /// </summary>
        private void SetFlowRate()
        {
            // Validates, then parses again with the same styles, so this second parse succeeds
            // whenever validation passed.
            if (ValidateFlowRate())
            {
                double flowRate;
                double.TryParse(flowRateEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture,
                                out flowRate);

                // The flow rate is sent only after validation passes.
                this.Channel.SetFlowRate(flowRate);

                if (FlowRateChanged != null)
                {
                    // The event carries Channel.FlowRateUnits, which
                    // FlowRateUnitsSelectedIndexChanged has already updated before calling here.
                    FlowRateChanged(this, new FlowRateChangedEventArgs(this.Channel.Number, flowRate, this.Channel.FlowRateUnits));
                }
            }

        }

        /// <summary>
        /// Updates the channel with the given volume, and does validation
        /// </summary>
        private void SetVolume()
        {
            // Sends the volume only when it parses and is above zero.
            if (ValidateVolume())
            {
                double volume;
                double.TryParse(volumeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out volume);

                this.Channel.SetVolume(volume);
            }
        }

        /// <summary>
        /// Validates flow rate when enter key is press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flowRateEntry_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key sends the rate. Leaving the entry afterwards calls SetFlowRate
            // again.
            if (e.KeyCode == Keys.Return)
            {
                this.SetFlowRate();
            }
        }

        /// <summary>
        /// Validates flowRate when entry is left
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flowRateEntry_Leave(object sender, EventArgs e)
        {
            // Runs whatever mode is selected and whether or not events are suppressed.
            this.SetFlowRate();
        }

        /// <summary>
        /// Validates volume when entry is left
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void volumeEntry_Leave(object sender, EventArgs e)
        {
            // Reports an error when the entry holds 0 or text that does not parse.
            this.SetVolume();
        }

        /// <summary>
        /// Validates the inputs, and sets the channel with the given run time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void runTimeEntry_Leave(object sender, EventArgs e)
        {
            // The run time reaches the channel only when it lies between 0.1 and 3596400.
            if (ValidateRunTime())
            {
                double runTime;
                double.TryParse(runTimeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out runTime);

                this.Channel.SetRunTime(runTime);
            }           
        }

        /// <summary>
        /// Sets the channels pause time. The working pause time
        /// has to be set in the PumpingManager so it the pumping 
        /// manager does not lose its value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pauseTimeEntry_Leave(object sender, EventArgs e)
        {
            // The pause time reaches the channel only when it lies between 0 and 3596400.
            if (ValidatePauseTime())
            {
                double pauseTime;

                double.TryParse(pauseTimeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture,
                                out pauseTime);

                this.Channel.SetPauseTime(pauseTime);
            }           
        }

        /// <summary>
        /// Sets the channels cycles.  The working cycles has to be set in the
        /// PumpingManangerso the pumping manager does not lose its value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cyclesEntry_Leave(object sender, EventArgs e)
        {
            // ValidateCycles returns false only when the text does not parse. A count below 1 has
            // been reset to "1" by the time this branch runs.
            if (ValidateCycles())
            {
                int cycles;

                // Parses the possibly reset text, so a typed "0" is stored as 1.
                int.TryParse(cyclesEntry.Text, out cycles);

                this.Channel.SetCycles(cycles);
            }
        }

        #endregion
    }
}

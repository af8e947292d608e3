/*
 * Provides an editor panel for one segment of a channel routine. The constructor stores the
 * routine and the segment being edited, which is null for a new segment. The Load event fills the
 * combo boxes, lays out the fields for the operation mode and copies the stored segment into the
 * text boxes. Changing the mode hides every field and shows only the ones that mode uses, and the
 * two flow-rate unit boxes copy each other's choice. Apply runs the mode-dependent validators,
 * builds a new segment from the boxes and swaps it in for the old one, putting the old one back if
 * AddSegment refuses the new one. Delete removes the edited segment and notifies the routine
 * manager.
 */
using System;
using System.Windows.Forms;
using static Calbedor.Cydevio.PumpControl.Enumerators;
using Calbedor.Cydevio.PumpControl.Exceptions;
using System.Drawing;
using System.Globalization;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    /// <summary>
    /// Editor control bound to one ChannelRoutine. Nothing is written to the routine until Apply or
    /// Delete is clicked, so leaving the control without clicking either leaves the routine
    /// unchanged.
    /// </summary>
    public class RoutineSegment : UserControl
    {
        #region Properties
        /// <summary>
        /// Direction shown on the direction button. The button click toggles it, and Apply copies
        /// it into the new segment.
        /// </summary>
        private Enumerators.Direction direction = Enumerators.Direction.Clockwise;
        /// <summary>
        /// Never assigned, so it stays 0.0. It is formatted to give the culture-aware default text
        /// for the numeric boxes, for example "0.000" with "N3" in a culture that uses a period as
        /// the decimal separator.
        /// </summary>
        double zero;
        /// <summary>
        /// Routine that Apply adds segments to and that Delete removes them from. It also supplies
        /// the channel for the title and for new segments.
        /// </summary>
        ChannelRoutine channelRoutine;
        /// <summary>
        /// Segment being edited, or null for a new segment. When null, the title reads as a new
        /// segment, the Delete button is hidden, and Apply has no old segment to remove or restore.
        /// </summary>
        ChannelRoutineSegment channelRoutineSegment;
        #endregion

        public RoutineSegment(ChannelRoutine channelRoutine, ChannelRoutineSegment channelRoutineSegment)
        {
            // Creates the child controls before anything below touches them. SetControlTexts runs
            // here, before Load, so it only sets labels and text boxes and leaves the combo boxes,
            // which are still empty, to SetUp.
            InitializeComponent();
            this.channelRoutineSegment = channelRoutineSegment;
            this.channelRoutine = channelRoutine;
            this.Dock = DockStyle.Fill;
            SetControlTexts();
            AddToolTips();

        }

        /// <summary>
        /// Assigns the static tooltips. The direction button tooltip set here is replaced by
        /// SetDirection, which PopulateFields always calls during Load.
        /// </summary>
        public void AddToolTips()
        {
            toolTip.SetToolTip(operationMode, ResourceManager.GetString("OperationModeToolTip"));
            toolTip.SetToolTip(directionButton, string.Format(ResourceManager.GetString("ChangeDirection"), ResourceManager.GetString("CounterclockwiseLowerCase")));
            
            toolTip.SetToolTip(startFlowRateEntry, string.Format(ResourceManager.GetString("DataEntryToolTip"), ResourceManager.GetString("FlowRateLowerCase")));
            toolTip.SetToolTip(startFlowRateUnits, ResourceManager.GetString("FlowRateUnitsToolTip"));

            toolTip.SetToolTip(runTimeEntry, ResourceManager.GetString("RunTimeEntryToolTip"));

            toolTip.SetToolTip(volumeUnits, ResourceManager.GetString("VolumeUnitsToolTip"));
            toolTip.SetToolTip(volumeEntry, string.Format(ResourceManager.GetString("DataEntryToolTip"), ResourceManager.GetString("VolumeLowerCase")));

            toolTip.SetToolTip(pauseTimeEntry, ResourceManager.GetString("PauseTimeEntryToolTip"));

            toolTip.SetToolTip(cyclesEntry, ResourceManager.GetString("CyclesEntryToolTip"));

            toolTip.SetToolTip(delayStartEntry, ResourceManager.GetString("DelayStartToolTip"));

            toolTip.SetToolTip(apply, ResourceManager.GetString("ApplySegmentToolTip"));
            toolTip.SetToolTip(delete, ResourceManager.GetString("DeleteSegmentToolTip"));
        }
        #region Events
        /// <summary>
        /// Load runs after the constructor, so the combo items and the stored values only appear
        /// once the control is shown.
        /// </summary>
        void RoutineSegmentLoad(object sender, EventArgs e)
        {
            SetUp();
        }

        void OperationModeSelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected, so the layout is left as it is rather than
            // rebuilt for no mode.
            if (operationMode.SelectedIndex != -1) SetOperationMode();
        }

        /// <summary>
        /// Toggles between the two directions. SetDirection updates the field, the image and the
        /// tooltip together.
        /// </summary>
        void DirectionButtonClick(object sender, EventArgs e)
        {
            if (direction == Enumerators.Direction.Clockwise)
                SetDirection(Enumerators.Direction.Counterclockwise);
            else
                SetDirection(Enumerators.Direction.Clockwise);
        }

        /// <summary>
        /// Both the start and the end flow-rate unit boxes are wired to this handler, so a change
        /// to either one copies its text to the other.
        /// </summary>
        void FlowRateUnitsSelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox cbo = (ComboBox)sender;
                // A -1 index, such as the one left when the items are cleared and reloaded, is
                // ignored so that an empty selection is not copied across.
                if (cbo.SelectedIndex != -1)
                {
                    SetFlowRate(cbo.Name);
                }
            }
        }
        #endregion

        #region Segment Buttons Click
        /// <summary>
        /// Builds a new segment instead of editing the stored one in place. This lets the old
        /// segment be put back unchanged if the routine rejects the new one.
        /// </summary>
        void ApplyClick(object sender, EventArgs e)
        {
            // Each validator shows its own message, so a false result needs no further message
            // here.
            if (ValidateInputs())
            {

                //get new segment info from UI and create segment
                ChannelRoutineSegment segment = new ChannelRoutineSegment(channelRoutine.Channel);
                // Maps the combo index through the same table that ValidateInputs used, so the
                // validated mode and the saved mode agree.
                segment.Mode = GetOperationModeFromIndex(operationMode.SelectedIndex);
                // The delay start box becomes the segment's StartTime.
                segment.StartTime = Convert.ToDouble(delayStartEntry.Text, CultureInfo.CurrentUICulture);
                segment.RunTime = Convert.ToDouble(runTimeEntry.Text, CultureInfo.CurrentUICulture);
                // Modes without pauses run a single cycle. Only the two pause modes read the
                // cycles box further down.
                segment.Cycles = 1;
                segment.Direction = direction;
                // Falls back to index 2 ("ml/min" in LoadFlowRateUnits) when nothing is selected.
                // The index is cast straight to the enum, so the enum order must follow the item
                // order.
                segment.FlowRateUnits = (Enumerators.FlowRateUnits)(startFlowRateUnits.SelectedIndex > -1 ? startFlowRateUnits.SelectedIndex : 2);
                segment.PauseTime = Convert.ToDouble(pauseTimeEntry.Text, CultureInfo.CurrentUICulture);
                segment.StartingFlowRate = Convert.ToDouble(startFlowRateEntry.Text, CultureInfo.CurrentUICulture);
                segment.Volume = Convert.ToDouble(volumeEntry.Text, CultureInfo.CurrentUICulture);
                // Falls back to index 1 ("ml" in LoadVolumeUnits) when nothing is selected, cast
                // in the same way as the flow units.
                segment.VolumeUnits = (Enumerators.VolumeUnits)(volumeUnits.SelectedIndex > -1 ? volumeUnits.SelectedIndex : 1);
                segment.EndingFlowRate = Convert.ToDouble(endFlowRateEntry.Text, CultureInfo.CurrentUICulture);
                // The run time box is stored both as RunTime and as VolumeOverTimeRunTime.
                segment.VolumeOverTimeRunTime = Convert.ToDouble(runTimeEntry.Text, CultureInfo.CurrentUICulture);

                // ValidateCycles has already required an integer of at least 1 in these modes.
                if (segment.Mode == OperatingMode.TimePauseMode || segment.Mode == OperatingMode.VolumePauseMode)
                    segment.Cycles = Convert.ToInt32(cyclesEntry.Text);

                //remove old segment
                if (channelRoutineSegment != null) channelRoutine.Segments.Remove(channelRoutineSegment);
                // In volume-based modes the segment's manager is asked for the run time through
                // SendGetSegmentRunTimeMessage before the segment is added to the routine.
                if (segment.Mode == OperatingMode.VolumeMode || segment.Mode == OperatingMode.VolumePauseMode)
                {
                    segment.Manager.SendGetSegmentRunTimeMessage();
                }
                else if (segment.Mode == OperatingMode.VolumeOverTimeMode)
                {
                    // Volume over time hides the start flow rate box and skips its validation.
                    // SetFlowRateToVolumeOverTime is therefore called first, before the run-time
                    // request.
                    segment.SetFlowRateToVolumeOverTime();
                    segment.Manager.SendGetSegmentRunTimeMessage();
                }
                //add the new segment, if it overlaps another one, put the old one back and show error
                if (!channelRoutine.AddSegment(segment))
                {
                    // The old segment was removed before AddSegment so that it could not clash
                    // with its own replacement. On refusal it is added back so the routine is left
                    // as it was.
                    if (channelRoutineSegment != null) channelRoutine.Segments.Add(channelRoutineSegment);
                    // The format string receives "\n" as its first argument.
                    MessageBox.Show(string.Format(ResourceManager.GetString("OverlappingSegments"), "\n"), ResourceManager.GetString("OverlappingSegmentsCaption"));
                }
            }
        }
        #endregion
        /// <summary>
        /// fills the fields with stored segment data for edit or revert mode
        /// </summary>
        /// <param name="segment"></param>
        private void PopulateFields(ChannelRoutineSegment segment)
        {
            //if there is a segment populate fields
            if (segment != null)
            {
                // Also sets the button image and tooltip to match the stored direction.
                SetDirection(segment.Direction);
                // Mode is set before the unit boxes on purpose. Changing the mode index runs
                // SetOperationMode through the change event, and that call reloads the flow units
                // and selects index 2. Setting the units afterwards keeps the stored ones.
                this.SetOperationModeIndex(segment.Mode);

                // Stored enum values are used directly as item indexes, the reverse of the casts
                // in ApplyClick.
                volumeUnits.SelectedIndex = (int)segment.VolumeUnits;
                startFlowRateUnits.SelectedIndex = (int)segment.FlowRateUnits;
                // Both flow-rate unit boxes show the single FlowRateUnits value, because a segment
                // stores only one.
                endFlowRateUnits.SelectedIndex = (int)segment.FlowRateUnits;

                // "F" formats add no group separators, for example 3600 becomes "3600.0", so the
                // validation reads the stored values back.
                runTimeEntry.Text = segment.RunTime.ToString("F1", CultureInfo.CurrentUICulture);
                // Uses the same "F1" formatting as the run time, so the time boxes parse back
                // through their validators.
                pauseTimeEntry.Text = segment.PauseTime.ToString("F1", CultureInfo.CurrentUICulture);
                delayStartEntry.Text = segment.StartTime.ToString("F1", CultureInfo.CurrentUICulture);

                // Flow rates and volume are shown to three decimals. For example, 2.5 becomes
                // "2.500".
                startFlowRateEntry.Text = segment.StartingFlowRate.ToString("F3", CultureInfo.CurrentUICulture);
                endFlowRateEntry.Text = segment.EndingFlowRate.ToString("F3", CultureInfo.CurrentUICulture);
                volumeEntry.Text = segment.Volume.ToString("F3", CultureInfo.CurrentUICulture);
                // Cycles is an integer, so "F0" gives digits only, for example 3 becomes "3",
                // which int.TryParse in ValidateCycles accepts.
                cyclesEntry.Text = segment.Cycles.ToString("F0", CultureInfo.CurrentUICulture);
            }
            else //blank segment populate defaults
            {
                // A new segment starts clockwise, in mode index 0, with "ml" volume units and
                // "L/min" flow units (index 1 in each list).
                SetDirection(Enumerators.Direction.Clockwise);
                // Index 0 maps to Disabled in GetOperationModeFromIndex.
                operationMode.SelectedIndex = 0;
                volumeUnits.SelectedIndex = 1;
                startFlowRateUnits.SelectedIndex = 1;
                endFlowRateUnits.SelectedIndex = 1;

                // Formatting zero gives no group separators, so these defaults pass the parse
                // checks if they are left unchanged.
                runTimeEntry.Text = zero.ToString("N1", CultureInfo.CurrentUICulture);
                pauseTimeEntry.Text = zero.ToString("N1", CultureInfo.CurrentUICulture);
                // Delay start and cycles use plain "0", matching the designer text of these boxes.
                delayStartEntry.Text = "0";

                startFlowRateEntry.Text = zero.ToString("N3", CultureInfo.CurrentUICulture);
                endFlowRateEntry.Text = zero.ToString("N3", CultureInfo.CurrentUICulture);
                volumeEntry.Text = zero.ToString("N3", CultureInfo.CurrentUICulture);
                cyclesEntry.Text = "0";
            }
        }

        #region Segment Buttons Click (Part 2)
        /// <summary>
        /// Only reachable when editing, since SetControlTexts hides this button for a new segment.
        /// </summary>
        void DeleteClick(object sender, EventArgs e)
        {
                channelRoutine.Segments.Remove(channelRoutineSegment);
                // The routine manager is told that the segments changed.
                RoutineManager.Instance.SegmentModified();
        }
        #endregion

        #region Load Static Collections and Multilingual Texts
        /// <summary>
        /// Item order is RPM, L/min, ml/min, μl/min. Index 0 is what ValidateFlowRate treats as
        /// RPM, and the indexes are cast to and from FlowRateUnits, so reordering these items
        /// changes what is saved.
        /// </summary>
        private void LoadFlowRateUnits()
        {

            // Both boxes are cleared first, so repeated calls from SetOperationMode do not append
            // duplicate items.
            startFlowRateUnits.Items.Clear();
            endFlowRateUnits.Items.Clear();
            startFlowRateUnits.Items.Add(ResourceManager.GetString("RPM"));
            startFlowRateUnits.Items.Add("L/min");
            startFlowRateUnits.Items.Add("ml/min");
            startFlowRateUnits.Items.Add("μl/min");
            // Each reload resets the selection to index 2, which is why PopulateFields sets the
            // stored units only after the mode.
            startFlowRateUnits.SelectedIndex = 2;

            endFlowRateUnits.Items.Add(ResourceManager.GetString("RPM"));
            endFlowRateUnits.Items.Add("L/min");
            endFlowRateUnits.Items.Add("ml/min");
            endFlowRateUnits.Items.Add("μl/min");
            endFlowRateUnits.SelectedIndex = 2;


        }

        /// <summary>
        /// Item order gives the indexes that GetOperationModeFromIndex and SetOperationModeIndex
        /// translate. The list is not cleared, so this is only run once, from SetUp.
        /// </summary>
        private void LoadOperationMode()
        {
            operationMode.Items.Add(ResourceManager.GetString("Disabled"));
            operationMode.Items.Add(ResourceManager.GetString("VolumeUpperCase"));
            operationMode.Items.Add(ResourceManager.GetString("VolumePause"));
            operationMode.Items.Add(ResourceManager.GetString("TimeUpperCase"));
            operationMode.Items.Add(ResourceManager.GetString("TimePause"));
            operationMode.Items.Add(ResourceManager.GetString("VolumeOverTime"));
            operationMode.Items.Add(ResourceManager.GetString("VariableFlowRate"));

        }

        /// <summary>
        /// Order L, ml, μl gives the indexes cast to VolumeUnits in ApplyClick and read back in
        /// PopulateFields.
        /// </summary>
        private void LoadVolumeUnits()
        {
            volumeUnits.Items.Clear();
            volumeUnits.Items.Add("L");
            volumeUnits.Items.Add("ml");
            volumeUnits.Items.Add("μl");
            volumeUnits.SelectedIndex = 1;
        }

        /// <summary>
        /// Sets texts that depend only on whether a segment is being edited, not on the combo
        /// contents.
        /// </summary>
        public void SetControlTexts()
        {
            if (channelRoutineSegment == null)
            {
                // A new segment's title names the channel it will be added to.
                title.Text = ResourceManager.GetString("NewSegment") + ": " + channelRoutine.Channel.Name;
                delete.Visible = false;
            }
            else
            {
                title.Text = ResourceManager.GetString("EditSegment");
                delete.Visible = true;
            }

            startFlowRateLabel.Text = ResourceManager.GetString("FlowRateUpperCase");
            endFlowRateLabel.Text = ResourceManager.GetString("EndingFlowRate");
            volumeLabel.Text = ResourceManager.GetString("VolumeUpperCase");
            runTimeLabel.Text = ResourceManager.GetString("RunTimeLabel");
            pauseTimeLabel.Text = ResourceManager.GetString("PauseTime");
            cyclesLabel.Text = ResourceManager.GetString("Cycles");
            delayStartLabel.Text = ResourceManager.GetString("DelayStartLabel");


            // Run time and pause time share the same seconds abbreviation.
            runTimeUnits.Text = pauseTimeUnits.Text = ResourceManager.GetString("SecondsAbbreviation");


            // Zero defaults for the numeric boxes. PopulateFields overwrites them during Load.
            startFlowRateEntry.Text = zero.ToString("N3", CultureInfo.CurrentUICulture);
            endFlowRateEntry.Text = zero.ToString("N3", CultureInfo.CurrentUICulture);
            volumeEntry.Text = zero.ToString("N3", CultureInfo.CurrentUICulture);
            runTimeEntry.Text = zero.ToString("N1", CultureInfo.CurrentUICulture);
            pauseTimeEntry.Text = zero.ToString("N1", CultureInfo.CurrentUICulture);

        }
        #endregion


        /// <summary>
        /// Order matters: the lists must be filled before any index is selected, and the layout
        /// must exist before PopulateFields selects the stored mode and units.
        /// </summary>
        private void SetUp()
        {
            LoadFlowRateUnits();
            LoadOperationMode();
            LoadVolumeUnits();
            // Setting index 0 can raise the change event, which lays out the fields for that mode.
            operationMode.SelectedIndex = 0;
            // Called directly so the layout is applied even when no change event fires.
            SetOperationMode();
            PopulateFields(channelRoutineSegment);
        }

        /// <summary>
        /// Shows a validation failure or any other exception in a message box.
        /// </summary>
        private void HandleException(Exception e, int channelNumber = -1)
        {
            string message = "";
            if (channelNumber != -1)
                message = ResourceManager.GetString("ChannelUpperCase") + " " + channelNumber.ToString() + "\n";

            if (e is UIValidationException)
            {
                UIValidationException _e = e as UIValidationException;

                // A limit of exactly "0" means the value did not parse, so no limit is shown. A
                // range failure passes a formatted limit such as "0.0" or "100.0", which differs
                // from "0" and so adds the limit text.
                if (_e.Limit != "0")
                    message = string.Format(ResourceManager.GetString("ValidationException"), _e.FieldName) + "  " + string.Format(ResourceManager.GetString("LimitText"), _e.Limit);
                else
                    message = string.Format(ResourceManager.GetString("ValidationException"), _e.FieldName);

                MessageBox.Show(message, ResourceManager.GetString("ValidationExceptionCaption"),
                                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                // For other exceptions, the message gives the exception type followed by the whole
                // inner-exception chain from FormatException.
                message = string.Format(ResourceManager.GetString("ExceptionOccurred"), e.GetType().ToString()) + "\n" + FormatException(e);

                MessageBox.Show(message, ResourceManager.GetString("OperationExceptionCaption"),
                                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// format the exception message so that we get all of the inner exception messages
        /// </summary>
        /// <param name="e">the original exception</param>
        /// <returns>a formatted string which contains all the exception information</returns>
        internal static string FormatException(Exception e)
        {
            string message = "";
            // Communication and entry-format exceptions are replaced by localized texts, and any
            // other exception contributes its own Message.
            if (e is CommunicationException)
            {
                message = ResourceManager.GetString("CommunicationExceptionOccurred") + "\n";
            }
            else if (e is EntryFormatException)
            {
                message = ResourceManager.GetString("EntryFormatException") + "\n";
            }
            else
            {
                message = e.Message + "\n";
            }

            // Recurses down the InnerException chain, adding one line per level. For example, an
            // exception wrapping a CommunicationException yields two lines: its own message, then
            // the localized communication text.
            if (e.InnerException != null)
            {
                message += FormatException(e.InnerException);
            }

            return message;
        }

        /// <summary>
        /// Copies the unit text of the box that changed onto the other box, so the start and end
        /// flow rates always use the same units.
        /// </summary>
        private void SetFlowRate(string controlName)
        {
            // A null name becomes "", which takes the else branch and copies the end units onto
            // the start units.
            string name = (controlName ?? "").Trim();
            if (name == "startFlowRateUnits")
            {
                endFlowRateUnits.Text = startFlowRateUnits.Text;
            }
            else
            {
                startFlowRateUnits.Text = endFlowRateUnits.Text;
            }
        }

        /// <summary>
        /// Keeps the field, the button image and the tooltip in step. The tooltip uses the word for
        /// the direction being set.
        /// </summary>
        private void SetDirection(Enumerators.Direction _direction)
        {
            direction = _direction;
            if (_direction == Enumerators.Direction.Counterclockwise)
            {
                directionButton.Image = ResourceManager.GetObject("counter_clockwise") as Image;
                toolTip.SetToolTip(directionButton, string.Format(ResourceManager.GetString("ChangeDirection"), ResourceManager.GetString("CounterclockwiseLowerCase")));
            }
            else
            {
                directionButton.Image = ResourceManager.GetObject("clockwise") as Image;
                toolTip.SetToolTip(directionButton, string.Format(ResourceManager.GetString("ChangeDirection"), ResourceManager.GetString("ClockwiseLowerCase")));
            }
        }

        /// <summary>
        /// Hides every field first, then shows the ones that belong to the selected mode.
        /// </summary>
        private void SetOperationMode()
        {
            #region Visibility
            directionButton.Visible = false;
            volumeLabel.Visible = false;
            volumeEntry.Visible = false;
            volumeUnits.Visible = false;

            cyclesLabel.Visible = false;
            cyclesEntry.Visible = false;

            pauseTimeLabel.Visible = false;
            pauseTimeEntry.Visible = false;
            pauseTimeUnits.Visible = false;

            runTimeLabel.Visible = false;
            runTimeEntry.Visible = false;
            runTimeUnits.Visible = false;

            startFlowRateLabel.Visible = false;
            startFlowRateEntry.Visible = false;
            startFlowRateUnits.Visible = false;

            endFlowRateEntry.Visible = false;
            endFlowRateLabel.Visible = false;
            endFlowRateUnits.Visible = false;

            // Clearing and reloading the flow-rate units here resets both boxes to index 2 on
            // every mode change.
            startFlowRateUnits.Items.Clear();
            endFlowRateUnits.Items.Clear();
            LoadFlowRateUnits();

            #endregion

            // The direction and start flow-rate fields are shown by default, and the labels are
            // reset in case the previous mode renamed them.
            directionButton.Visible = true;
            startFlowRateLabel.Visible = true;
            startFlowRateEntry.Visible = true;
            startFlowRateUnits.Visible = true;
            startFlowRateLabel.Text = ResourceManager.GetString("FlowRateUpperCase");
            endFlowRateLabel.Text = ResourceManager.GetString("EndingFlowRate");

            // Index 0 is Disabled, so even the default fields are hidden again.
            if (operationMode.SelectedIndex == 0)
            {
                directionButton.Visible = false;
                startFlowRateLabel.Visible = false;
                startFlowRateEntry.Visible = false;
                startFlowRateUnits.Visible = false;

            }
            else
            {
                // The index is turned into an enum value by adding one, the inverse of the minus
                // one in SetOperationModeIndex.
                switch ((OperatingMode)(operationMode.SelectedIndex + 1))
                {
                    case OperatingMode.VolumeMode:
                        volumeLabel.Visible = true;
                        volumeEntry.Visible = true;
                        volumeUnits.Visible = true;
                        break;
                    case OperatingMode.VolumePauseMode:
                        volumeLabel.Visible = true;
                        volumeEntry.Visible = true;
                        volumeUnits.Visible = true;
                        pauseTimeLabel.Visible = true;
                        pauseTimeEntry.Visible = true;
                        pauseTimeUnits.Visible = true;
                        cyclesLabel.Visible = true;
                        cyclesEntry.Visible = true;
                        break;
                    case OperatingMode.TimeMode:
                        runTimeLabel.Visible = true;
                        runTimeEntry.Visible = true;
                        runTimeUnits.Visible = true;
                        break;
                    case OperatingMode.TimePauseMode:
                        pauseTimeLabel.Visible = true;
                        pauseTimeEntry.Visible = true;
                        pauseTimeUnits.Visible = true;
                        runTimeLabel.Visible = true;
                        runTimeEntry.Visible = true;
                        runTimeUnits.Visible = true;
                        cyclesLabel.Visible = true;
                        cyclesEntry.Visible = true;
                        break;
                    // Volume over time shows volume and run time but hides the start flow rate,
                    // which ApplyClick fills in from SetFlowRateToVolumeOverTime.
                    case OperatingMode.VolumeOverTimeMode:
                        startFlowRateLabel.Visible = false;
                        startFlowRateEntry.Visible = false;
                        startFlowRateUnits.Visible = false;
                        volumeLabel.Visible = true;
                        volumeEntry.Visible = true;
                        volumeUnits.Visible = true;
                        runTimeLabel.Visible = true;
                        runTimeEntry.Visible = true;
                        runTimeUnits.Visible = true;
                        break;
                    // This case shows the ending flow-rate fields and the run time, and relabels
                    // the first flow rate as the starting one.
                    case OperatingMode.RPMMode:
                        endFlowRateEntry.Visible = true;
                        endFlowRateLabel.Visible = true;
                        endFlowRateUnits.Visible = true;
                        runTimeLabel.Visible = true;
                        runTimeEntry.Visible = true;
                        runTimeUnits.Visible = true;
                        startFlowRateLabel.Text = ResourceManager.GetString("StartingFlowRate");
                        break;

                }

            }
        }
        /// <summary>
        /// Inverse of the index-plus-one cast in SetOperationMode for the listed modes.
        /// VariableFlowRate maps to the last item, index 6, and any other mode, Disabled included,
        /// falls back to index 0.
        /// </summary>
        private void SetOperationModeIndex(Enumerators.OperatingMode mode)
        {
            switch (mode)
            {
                case OperatingMode.VolumeMode:
                case OperatingMode.VolumePauseMode:
                case OperatingMode.TimeMode:
                case OperatingMode.TimePauseMode:
                case OperatingMode.VolumeOverTimeMode:
                    operationMode.SelectedIndex = (int)mode - 1;
                    break;
                case OperatingMode.VariableFlowRate:
                    operationMode.SelectedIndex = 6;
                    break;
                default:
                    operationMode.SelectedIndex = 0;
                    break;
            }
        }

            /// <summary>
            /// Table from combo item index to mode, following the order in LoadOperationMode. An
            /// index of -1 or out of range gives Disabled.
            /// </summary>
            private Enumerators.OperatingMode GetOperationModeFromIndex(int index)
            {
                switch (index)
                {
                    case 0:
                        return Enumerators.OperatingMode.Disabled;
                    case 1:
                        return Enumerators.OperatingMode.VolumeMode;
                    case 2:
                        return Enumerators.OperatingMode.VolumePauseMode;
                    case 3:
                        return Enumerators.OperatingMode.TimeMode;
                    case 4:
                        return Enumerators.OperatingMode.TimePauseMode;
                    case 5:
                        return Enumerators.OperatingMode.VolumeOverTimeMode;
                    case 6:
                        return Enumerators.OperatingMode.VariableFlowRate;
                    default:
                        return Enumerators.OperatingMode.Disabled;
                }
            }

        /// <summary>
        /// validates segemnt inputs based on the operating mode
        /// </summary>
        /// <returns></returns>
        private bool ValidateInputs()
        {
            // Uses result &= so every check for the mode runs and each failing field shows its own
            // message, rather than stopping at the first failure.
            bool result = true;
            Enumerators.OperatingMode mode = GetOperationModeFromIndex(operationMode.SelectedIndex);
            // Every mode except volume over time shows a start flow rate that must parse.
            if (mode != OperatingMode.VolumeOverTimeMode)
                result &= ValidateFlowRate(startFlowRateEntry, "FlowRateUpperCase");

            // Variable flow rate shows the ending flow rate and the run time as well.
            if (mode == OperatingMode.VariableFlowRate)
                result &= ValidateFlowRate(endFlowRateEntry, "EndingFlowRate");

            // Modes that show the run time box must have it within the range in ValidateRunTime.
            if (mode == OperatingMode.TimeMode || mode == OperatingMode.TimePauseMode || mode == OperatingMode.VolumeOverTimeMode || mode == OperatingMode.VariableFlowRate)
                result &= ValidateRunTime();

            // Only the two pause modes use the pause time and cycles boxes.
            if (mode == OperatingMode.TimePauseMode || mode == OperatingMode.VolumePauseMode)
            {
                result &= ValidatePauseTime();
                result &= ValidateCycles();
            }

            // Modes with a visible volume box must have a volume above zero.
            if (mode == OperatingMode.VolumeMode || mode == OperatingMode.VolumePauseMode || mode == OperatingMode.VolumeOverTimeMode)
                result &= ValidateVolume();

            // Every mode starts at its delay start, so it must parse as well.
            double start;
            // Only a decimal point is allowed, so a sign such as "-1" or a group separator such as
            // "1,000" fails to parse.
            if (!double.TryParse(delayStartEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out start))
            {
                HandleException(new UIValidationException(ResourceManager.GetString("DelayStartLabel"), "0"));
                result = false;
            }

            // For every mode other than the two time modes, a volume unit must be selected and the
            // volume text must parse. Unlike the checks above, this returns false at once.
            if (mode != OperatingMode.TimeMode && mode != OperatingMode.TimePauseMode)
            {
                double val;
                if (volumeUnits.SelectedIndex == -1 || !double.TryParse(volumeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out val))
                {
                    HandleException(new UIValidationException(ResourceManager.GetString("VolumeUpperCase"), "0"));
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// checks if a flow rate entry is valid number and in valid range (for rpm); both entries
        /// share the units that the start units box shows
        /// </summary>
        /// <returns></returns>
        private bool ValidateFlowRate(TextBox entry, string fieldName)
        {
            double val;
            // A leading sign is allowed here, unlike the other fields, so "-5" parses and is
            // rejected only by the RPM range below.
            bool result = double.TryParse(entry.Text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out val);
            //check if number is formatted right
            if (!result)
            {
                HandleException(new UIValidationException(ResourceManager.GetString(fieldName), "0"));
                return false;
            }

            //check rpm limits
            if (startFlowRateUnits.SelectedIndex == 0)
            {
                // In RPM the flow rate must be between 0 and 100 inclusive. For example, "150"
                // fails with the limit 100.0. Other units have no range check here.
                if (val > 100)
                {
                    HandleException(new UIValidationException(ResourceManager.GetString(fieldName), (100.0).ToString("N1", CultureInfo.CurrentUICulture)));
                    return false;
                }

                // A negative RPM fails with the limit 0.0, which HandleException shows because it
                // is not "0".
                if (val < 0)
                {
                    HandleException(new UIValidationException(ResourceManager.GetString(fieldName), (0.0).ToString("N1", CultureInfo.CurrentUICulture)));
                    return false;
                }

            }
            return true;

        }
        /// <summary>
        /// check if the run time is  a valid double and witin bounds
        /// </summary>
        /// <returns></returns>
        private bool ValidateRunTime()
        {
            double val;
            // Must parse as an unsigned decimal in the current UI culture.
            if (!double.TryParse(runTimeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out val))
            {
                HandleException(new UIValidationException(ResourceManager.GetString("RunTimeLabel"), "0"));
                return false;
            }

            // The upper bound is 3596400, inclusive.
            if (val > 3596400)
            {
                HandleException(new UIValidationException(ResourceManager.GetString("RunTimeLabel"), (3596400).ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            // The lower bound is 0.1. For example, "0.05" fails with the limit "0.1", and "0" also
            // fails.
            if (val < 0.1)
            {
                HandleException(new UIValidationException(ResourceManager.GetString("RunTimeLabel"), (0.1).ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// check if the pause time is  a valid double and witin bounds
        /// </summary>
        /// <returns></returns>
        private bool ValidatePauseTime()
        {
            double val;
            // Pause time uses the same parse rules as run time but may be 0.
            if (!double.TryParse(pauseTimeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out val))
            {
                HandleException(new UIValidationException(ResourceManager.GetString("PauseTime"), "0"));
                return false;
            }

            // Since AllowDecimalPoint excludes a sign, a negative text fails to parse before it
            // reaches this check.
            if (val < 0)
            {
                HandleException(new UIValidationException(ResourceManager.GetString("PauseTime"), (0).ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            // Same upper bound as the run time.
            if (val > 3596400)
            {
                HandleException(new UIValidationException(ResourceManager.GetString("PauseTime"), (3596400).ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            return true;
        }


        /// <summary>
        /// check if cycle time is 1 or above
        /// </summary>
        /// <returns></returns>
        private bool ValidateCycles()
        {
            int val;
            // Uses int.TryParse with the default culture, so "2.0" or "2.5" fails. Cycles must be
            // a whole number.
            if (!int.TryParse(cyclesEntry.Text, out val))
            {
                HandleException(new UIValidationException(ResourceManager.GetString("Cycles"), "0"));
                return false;
            }

            // At least one cycle is needed. Zero fails with the limit shown as "1.0" in a
            // period-decimal culture.
            if (val < 1)
            {
                HandleException(new UIValidationException(ResourceManager.GetString("Cycles"), (1).ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// check if volume is within correct range
        /// </summary>
        /// <returns></returns>
        private bool ValidateVolume()
        {
            double val;
            // Parsed with the same rules as the other unsigned fields.
            if (!double.TryParse(volumeEntry.Text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out val))
            {
                HandleException(new UIValidationException(ResourceManager.GetString("VolumeUpperCase"), "0"));
                return false;
            }

            // Zero is rejected as well as negatives, so the smallest accepted volume is any
            // positive value.
            if (val <= 0)
            {
                HandleException(new UIValidationException(ResourceManager.GetString("VolumeUpperCase"), (0).ToString("N1", CultureInfo.CurrentUICulture)));
                return false;
            }

            return true;
        }

        #region Designer
        /// <summary>
        /// Container that owns the tooltip and image list, and that Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel titlePanel;
        private System.Windows.Forms.Label title;
        /// <summary>
        /// Mode selector, a drop-down list whose item indexes drive the layout, the validation and
        /// the saved mode.
        /// </summary>
        private System.Windows.Forms.ComboBox operationMode;
        private System.Windows.Forms.Button directionButton;
        private System.Windows.Forms.TableLayoutPanel routineLayout;
        private System.Windows.Forms.Label volumeLabel;
        private System.Windows.Forms.Label cyclesLabel;
        private System.Windows.Forms.TextBox startFlowRateEntry;
        private System.Windows.Forms.TextBox volumeEntry;
        private System.Windows.Forms.TextBox cyclesEntry;
        /// <summary>
        /// Its index 0 selects the RPM range check for both flow-rate entries.
        /// </summary>
        private System.Windows.Forms.ComboBox startFlowRateUnits;
        private System.Windows.Forms.ComboBox volumeUnits;
        private System.Windows.Forms.Label startFlowRateLabel;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TableLayoutPanel timePanel;
        private System.Windows.Forms.Label pauseTimeLabel;
        private System.Windows.Forms.Label runTimeLabel;
        private System.Windows.Forms.Label delayStartLabel;
        private System.Windows.Forms.TextBox pauseTimeEntry;
        private System.Windows.Forms.TextBox runTimeEntry;
        private System.Windows.Forms.TextBox delayStartEntry;
        private System.Windows.Forms.Button apply;
        private System.Windows.Forms.Button delete;
        private System.Windows.Forms.Label endFlowRateLabel;
        private System.Windows.Forms.TextBox endFlowRateEntry;
        /// <summary>
        /// Shares the change handler with startFlowRateUnits, so the two stay in step.
        /// </summary>
        private System.Windows.Forms.ComboBox endFlowRateUnits;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Label runTimeUnits;
        private System.Windows.Forms.Label pauseTimeUnits;
        private System.Windows.Forms.Label delayStartUnits;

        /// <summary>
        /// Releases the components container only when disposing, then lets the base class dispose
        /// the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the child controls, wires the change, click and Load handlers, and
        /// loads the button images from resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoutineSegment));
            this.titlePanel = new System.Windows.Forms.Panel();
            this.operationMode = new System.Windows.Forms.ComboBox();
            this.title = new System.Windows.Forms.Label();
            this.directionButton = new System.Windows.Forms.Button();
            this.routineLayout = new System.Windows.Forms.TableLayoutPanel();
            this.pauseTimeUnits = new System.Windows.Forms.Label();
            this.runTimeUnits = new System.Windows.Forms.Label();
            this.runTimeEntry = new System.Windows.Forms.TextBox();
            this.volumeLabel = new System.Windows.Forms.Label();
            this.runTimeLabel = new System.Windows.Forms.Label();
            this.cyclesLabel = new System.Windows.Forms.Label();
            this.startFlowRateEntry = new System.Windows.Forms.TextBox();
            this.volumeEntry = new System.Windows.Forms.TextBox();
            this.cyclesEntry = new System.Windows.Forms.TextBox();
            this.startFlowRateUnits = new System.Windows.Forms.ComboBox();
            this.volumeUnits = new System.Windows.Forms.ComboBox();
            this.startFlowRateLabel = new System.Windows.Forms.Label();
            this.pauseTimeLabel = new System.Windows.Forms.Label();
            this.pauseTimeEntry = new System.Windows.Forms.TextBox();
            this.endFlowRateLabel = new System.Windows.Forms.Label();
            this.endFlowRateEntry = new System.Windows.Forms.TextBox();
            this.endFlowRateUnits = new System.Windows.Forms.ComboBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.apply = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.delete = new System.Windows.Forms.Button();
            this.timePanel = new System.Windows.Forms.TableLayoutPanel();
            this.delayStartEntry = new System.Windows.Forms.TextBox();
            this.delayStartLabel = new System.Windows.Forms.Label();
            this.delayStartUnits = new System.Windows.Forms.Label();
            this.titlePanel.SuspendLayout();
            this.routineLayout.SuspendLayout();
            this.timePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.titlePanel.Controls.Add(this.operationMode);
            this.titlePanel.Controls.Add(this.title);
            this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.titlePanel.Location = new System.Drawing.Point(0, 0);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(878, 31);
            this.titlePanel.TabIndex = 0;
            // 
            // operationMode
            // 
            this.operationMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.operationMode.FormattingEnabled = true;
            this.operationMode.Location = new System.Drawing.Point(463, 5);
            this.operationMode.Name = "operationMode";
            this.operationMode.Size = new System.Drawing.Size(121, 21);
            this.operationMode.TabIndex = 1;
            this.operationMode.SelectedIndexChanged += new System.EventHandler(this.OperationModeSelectedIndexChanged);
            // 
            // title
            // 
            this.title.Dock = System.Windows.Forms.DockStyle.Left;
            this.title.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.title.Location = new System.Drawing.Point(0, 0);
            this.title.Name = "title";
            this.title.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.title.Size = new System.Drawing.Size(457, 31);
            this.title.TabIndex = 0;
            this.title.Text = "Title";
            this.title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // directionButton
            // 
            this.directionButton.Image = ((System.Drawing.Image)(resources.GetObject("directionButton.Image")));
            this.directionButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.directionButton.Location = new System.Drawing.Point(3, 46);
            this.directionButton.Name = "directionButton";
            this.directionButton.Size = new System.Drawing.Size(52, 49);
            this.directionButton.TabIndex = 7;
            this.directionButton.UseVisualStyleBackColor = true;
            this.directionButton.Click += new System.EventHandler(this.DirectionButtonClick);
            // 
            // routineLayout
            // 
            this.routineLayout.ColumnCount = 6;
            this.routineLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 17.1862F));
            this.routineLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 17.66849F));
            this.routineLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 15.84699F));
            this.routineLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20.40073F));
            this.routineLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.75129F));
            this.routineLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.92281F));
            this.routineLayout.Controls.Add(this.pauseTimeUnits, 2, 6);
            this.routineLayout.Controls.Add(this.runTimeUnits, 2, 5);
            this.routineLayout.Controls.Add(this.runTimeEntry, 1, 5);
            this.routineLayout.Controls.Add(this.volumeLabel, 0, 1);
            this.routineLayout.Controls.Add(this.runTimeLabel, 0, 5);
            this.routineLayout.Controls.Add(this.cyclesLabel, 0, 4);
            this.routineLayout.Controls.Add(this.startFlowRateEntry, 1, 0);
            this.routineLayout.Controls.Add(this.volumeEntry, 1, 1);
            this.routineLayout.Controls.Add(this.cyclesEntry, 1, 4);
            this.routineLayout.Controls.Add(this.startFlowRateUnits, 2, 0);
            this.routineLayout.Controls.Add(this.volumeUnits, 2, 1);
            this.routineLayout.Controls.Add(this.startFlowRateLabel, 0, 0);
            this.routineLayout.Controls.Add(this.pauseTimeLabel, 0, 6);
            this.routineLayout.Controls.Add(this.pauseTimeEntry, 1, 6);
            this.routineLayout.Controls.Add(this.endFlowRateLabel, 3, 0);
            this.routineLayout.Controls.Add(this.endFlowRateEntry, 4, 0);
            this.routineLayout.Controls.Add(this.endFlowRateUnits, 5, 0);
            this.routineLayout.Location = new System.Drawing.Point(267, 46);
            this.routineLayout.Name = "routineLayout";
            this.routineLayout.RowCount = 7;
            this.routineLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.routineLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.routineLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.routineLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.routineLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.routineLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.routineLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.routineLayout.Size = new System.Drawing.Size(595, 132);
            this.routineLayout.TabIndex = 8;
            // 
            // pauseTimeUnits
            // 
            this.pauseTimeUnits.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pauseTimeUnits.AutoSize = true;
            this.pauseTimeUnits.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pauseTimeUnits.Location = new System.Drawing.Point(208, 112);
            this.pauseTimeUnits.Name = "pauseTimeUnits";
            this.pauseTimeUnits.Size = new System.Drawing.Size(24, 13);
            this.pauseTimeUnits.TabIndex = 16;
            this.pauseTimeUnits.Text = "sec";
            // 
            // runTimeUnits
            // 
            this.runTimeUnits.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.runTimeUnits.AutoSize = true;
            this.runTimeUnits.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.runTimeUnits.Location = new System.Drawing.Point(208, 86);
            this.runTimeUnits.Name = "runTimeUnits";
            this.runTimeUnits.Size = new System.Drawing.Size(24, 13);
            this.runTimeUnits.TabIndex = 15;
            this.runTimeUnits.Text = "sec";
            // 
            // runTimeEntry
            // 
            this.runTimeEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.runTimeEntry.Location = new System.Drawing.Point(104, 83);
            this.runTimeEntry.Name = "runTimeEntry";
            this.runTimeEntry.Size = new System.Drawing.Size(98, 20);
            this.runTimeEntry.TabIndex = 10;
            this.runTimeEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // volumeLabel
            // 
            this.volumeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.volumeLabel.AutoSize = true;
            this.volumeLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.volumeLabel.Location = new System.Drawing.Point(3, 34);
            this.volumeLabel.Name = "volumeLabel";
            this.volumeLabel.Size = new System.Drawing.Size(95, 13);
            this.volumeLabel.TabIndex = 1;
            this.volumeLabel.Text = "Volume";
            // 
            // runTimeLabel
            // 
            this.runTimeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.runTimeLabel.AutoSize = true;
            this.runTimeLabel.Location = new System.Drawing.Point(3, 86);
            this.runTimeLabel.Name = "runTimeLabel";
            this.runTimeLabel.Size = new System.Drawing.Size(95, 13);
            this.runTimeLabel.TabIndex = 10;
            this.runTimeLabel.Text = "Run Time";
            // 
            // cyclesLabel
            // 
            this.cyclesLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cyclesLabel.AutoSize = true;
            this.cyclesLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cyclesLabel.Location = new System.Drawing.Point(3, 60);
            this.cyclesLabel.Name = "cyclesLabel";
            this.cyclesLabel.Size = new System.Drawing.Size(95, 13);
            this.cyclesLabel.TabIndex = 4;
            this.cyclesLabel.Text = "Cycles";
            // 
            // startFlowRateEntry
            // 
            this.startFlowRateEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.startFlowRateEntry.Location = new System.Drawing.Point(104, 3);
            this.startFlowRateEntry.Name = "startFlowRateEntry";
            this.startFlowRateEntry.Size = new System.Drawing.Size(98, 20);
            this.startFlowRateEntry.TabIndex = 5;
            this.startFlowRateEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // volumeEntry
            // 
            this.volumeEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.volumeEntry.Location = new System.Drawing.Point(104, 30);
            this.volumeEntry.Name = "volumeEntry";
            this.volumeEntry.Size = new System.Drawing.Size(98, 20);
            this.volumeEntry.TabIndex = 6;
            this.volumeEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // cyclesEntry
            // 
            this.cyclesEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cyclesEntry.Location = new System.Drawing.Point(104, 57);
            this.cyclesEntry.Name = "cyclesEntry";
            this.cyclesEntry.Size = new System.Drawing.Size(98, 20);
            this.cyclesEntry.TabIndex = 9;
            this.cyclesEntry.Text = "0";
            this.cyclesEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // startFlowRateUnits
            // 
            this.startFlowRateUnits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.startFlowRateUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.startFlowRateUnits.FormattingEnabled = true;
            this.startFlowRateUnits.Location = new System.Drawing.Point(208, 3);
            this.startFlowRateUnits.Name = "startFlowRateUnits";
            this.startFlowRateUnits.Size = new System.Drawing.Size(87, 21);
            this.startFlowRateUnits.TabIndex = 10;
            this.startFlowRateUnits.SelectedIndexChanged += new System.EventHandler(this.FlowRateUnitsSelectedIndexChanged);
            // 
            // volumeUnits
            // 
            this.volumeUnits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.volumeUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.volumeUnits.FormattingEnabled = true;
            this.volumeUnits.Location = new System.Drawing.Point(208, 30);
            this.volumeUnits.Name = "volumeUnits";
            this.volumeUnits.Size = new System.Drawing.Size(87, 21);
            this.volumeUnits.TabIndex = 11;
            // 
            // startFlowRateLabel
            // 
            this.startFlowRateLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.startFlowRateLabel.AutoSize = true;
            this.startFlowRateLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.startFlowRateLabel.Location = new System.Drawing.Point(3, 7);
            this.startFlowRateLabel.Name = "startFlowRateLabel";
            this.startFlowRateLabel.Size = new System.Drawing.Size(95, 13);
            this.startFlowRateLabel.TabIndex = 0;
            this.startFlowRateLabel.Text = "Flow Rate";
            // 
            // pauseTimeLabel
            // 
            this.pauseTimeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.pauseTimeLabel.AutoSize = true;
            this.pauseTimeLabel.Location = new System.Drawing.Point(3, 112);
            this.pauseTimeLabel.Name = "pauseTimeLabel";
            this.pauseTimeLabel.Size = new System.Drawing.Size(95, 13);
            this.pauseTimeLabel.TabIndex = 10;
            this.pauseTimeLabel.Text = "Pause Time";
            // 
            // pauseTimeEntry
            // 
            this.pauseTimeEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.pauseTimeEntry.Location = new System.Drawing.Point(104, 109);
            this.pauseTimeEntry.Name = "pauseTimeEntry";
            this.pauseTimeEntry.Size = new System.Drawing.Size(98, 20);
            this.pauseTimeEntry.TabIndex = 10;
            this.pauseTimeEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // endFlowRateLabel
            // 
            this.endFlowRateLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.endFlowRateLabel.AutoSize = true;
            this.endFlowRateLabel.Location = new System.Drawing.Point(301, 7);
            this.endFlowRateLabel.Name = "endFlowRateLabel";
            this.endFlowRateLabel.Size = new System.Drawing.Size(114, 13);
            this.endFlowRateLabel.TabIndex = 12;
            this.endFlowRateLabel.Text = "Ending Flow Rate";
            this.endFlowRateLabel.Visible = false;
            // 
            // endFlowRateEntry
            // 
            this.endFlowRateEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.endFlowRateEntry.Location = new System.Drawing.Point(421, 3);
            this.endFlowRateEntry.Name = "endFlowRateEntry";
            this.endFlowRateEntry.Size = new System.Drawing.Size(81, 20);
            this.endFlowRateEntry.TabIndex = 13;
            this.endFlowRateEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.endFlowRateEntry.Visible = false;
            // 
            // endFlowRateUnits
            // 
            this.endFlowRateUnits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.endFlowRateUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.endFlowRateUnits.FormattingEnabled = true;
            this.endFlowRateUnits.Location = new System.Drawing.Point(508, 3);
            this.endFlowRateUnits.Name = "endFlowRateUnits";
            this.endFlowRateUnits.Size = new System.Drawing.Size(84, 21);
            this.endFlowRateUnits.TabIndex = 14;
            this.endFlowRateUnits.Visible = false;
            this.endFlowRateUnits.SelectedIndexChanged += new System.EventHandler(this.FlowRateUnitsSelectedIndexChanged);
            // 
            // apply
            // 
            this.apply.ImageIndex = 0;
            this.apply.ImageList = this.imageList;
            this.apply.Location = new System.Drawing.Point(77, 121);
            this.apply.Name = "apply";
            this.apply.Size = new System.Drawing.Size(52, 49);
            this.apply.TabIndex = 10;
            this.apply.UseVisualStyleBackColor = true;
            this.apply.Click += new System.EventHandler(this.ApplyClick);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.White;
            this.imageList.Images.SetKeyName(0, "apply.bmp");
            this.imageList.Images.SetKeyName(1, "delete.bmp");
            // 
            // delete
            // 
            this.delete.ImageIndex = 1;
            this.delete.ImageList = this.imageList;
            this.delete.Location = new System.Drawing.Point(161, 121);
            this.delete.Name = "delete";
            this.delete.Size = new System.Drawing.Size(52, 49);
            this.delete.TabIndex = 11;
            this.delete.UseVisualStyleBackColor = true;
            this.delete.Click += new System.EventHandler(this.DeleteClick);
            // 
            // timePanel
            // 
            this.timePanel.ColumnCount = 3;
            this.timePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 44F));
            this.timePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.timePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 26F));
            this.timePanel.Controls.Add(this.delayStartEntry, 1, 0);
            this.timePanel.Controls.Add(this.delayStartLabel, 0, 0);
            this.timePanel.Controls.Add(this.delayStartUnits, 2, 0);
            this.timePanel.Location = new System.Drawing.Point(61, 46);
            this.timePanel.Name = "timePanel";
            this.timePanel.RowCount = 1;
            this.timePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.timePanel.Size = new System.Drawing.Size(200, 47);
            this.timePanel.TabIndex = 9;
            // 
            // delayStartEntry
            // 
            this.delayStartEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.delayStartEntry.Location = new System.Drawing.Point(91, 13);
            this.delayStartEntry.Name = "delayStartEntry";
            this.delayStartEntry.Size = new System.Drawing.Size(54, 20);
            this.delayStartEntry.TabIndex = 10;
            this.delayStartEntry.Text = "0";
            this.delayStartEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // delayStartLabel
            // 
            this.delayStartLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.delayStartLabel.AutoSize = true;
            this.delayStartLabel.Location = new System.Drawing.Point(3, 17);
            this.delayStartLabel.Name = "delayStartLabel";
            this.delayStartLabel.Size = new System.Drawing.Size(82, 13);
            this.delayStartLabel.TabIndex = 10;
            this.delayStartLabel.Text = "Delay Start";
            // 
            // delayStartUnits
            // 
            this.delayStartUnits.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.delayStartUnits.AutoSize = true;
            this.delayStartUnits.Location = new System.Drawing.Point(151, 17);
            this.delayStartUnits.Name = "delayStartUnits";
            this.delayStartUnits.Size = new System.Drawing.Size(24, 13);
            this.delayStartUnits.TabIndex = 11;
            this.delayStartUnits.Text = "sec";
            // 
            // RoutineSegment
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.delete);
            this.Controls.Add(this.apply);
            this.Controls.Add(this.timePanel);
            this.Controls.Add(this.routineLayout);
            this.Controls.Add(this.directionButton);
            this.Controls.Add(this.titlePanel);
            this.Name = "RoutineSegment";
            this.Size = new System.Drawing.Size(878, 193);
            this.Load += new System.EventHandler(this.RoutineSegmentLoad);
            this.titlePanel.ResumeLayout(false);
            this.routineLayout.ResumeLayout(false);
            this.routineLayout.PerformLayout();
            this.timePanel.ResumeLayout(false);
            this.timePanel.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}

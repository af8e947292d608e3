/*
 * Shows one channel's flow rate, rotation direction and running totals of volume and time, read
 * from the Channel given to the constructor or to LoadFromManager. LoadDisplay subscribes
 * UpdateTotals to that channel's pumping manager so the totals labels refresh whenever it raises
 * the event. It also reads the flow rate, direction and name once. SetControlTexts and AddToolTips
 * write localized defaults and run before LoadDisplay, whose direction tooltip and title replace
 * those defaults. Changing the channel or leaving the screen goes through UnsubscribeEvents, so
 * the old manager stops writing to this control.
 */
namespace Calbedor.Cydevio.PumpControl.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using Calbedor.Cydevio.PumpControl.Utility;

    public partial class ChannelHome : ChannelDisplay
    {
        public ChannelHome(Channel channel): base(channel)
        {
            this.InitializeComponent();
            // Handles for the designer-built child controls are created here, before LoadDisplay
            // writes any label text.
            this.Controls.CreateHandles();
            this.AddToolTips();
            this.SetControlTexts();

            this.LoadDisplay();
        }

        public void AddToolTips()
        {
            this.toolTip.SetToolTip(this.reset, ResourceManager.GetString("ResetTotalsToolTip"));
            // The icon always starts with the clockwise tooltip; SetDirection, called later from
            // LoadDisplay, replaces it when the channel runs the other way.
            this.toolTip.SetToolTip(this.directionIcon, ResourceManager.GetString("ClockwiseUpperCase"));
        }

        public override void SetDirection(Enumerators.Direction direction)
        {
            // Any direction other than Clockwise gets the counterclockwise image and tooltip.
            if (direction == Enumerators.Direction.Clockwise)
            {
                this.directionIcon.Image = ResourceManager.GetObject("clockwise") as System.Drawing.Image;
                this.toolTip.SetToolTip(this.directionIcon, ResourceManager.GetString("ClockwiseUpperCase"));
            }
            else
            {
                this.directionIcon.Image = ResourceManager.GetObject("counter_clockwise") as System.Drawing.Image;
                this.toolTip.SetToolTip(this.directionIcon, ResourceManager.GetString("CounterclockwiseUpperCase"));
            }
        }

        /// <summary>
        /// Updates the flow rate display
        /// </summary>
        /// <param name="rate"></param>
        /// <param name="units"></param>
        public override void UpdateFlowRate(double rate, Enumerators.FlowRateUnits units)
        {
            // N3 gives three decimals with the UI culture's separators, so a rate of 1234.5 shows
            // as 1,234.500 under en-US.
            this.flowRateValue.InvokeIfRequired(() => this.flowRateValue.Text = rate.ToString("N3", CultureInfo.CurrentUICulture));
            this.flowRateUnit.InvokeIfRequired(() => this.flowRateUnit.Text = units.ConvertFlowRateUnitsToString());
        }

        private void LoadDisplay()
        {
            // RefreshControl and LoadFromManager both call this method, so the handler is removed
            // before it is added and UpdateTotals keeps one subscription.
            this.UnsubscribeEvents();
            this.Channel.PumpingManager.UpdateTotals += this.UpdateTotals;
            this.UpdateTotals();

            this.UpdateFlowRate(this.Channel.FlowRate, this.Channel.FlowRateUnits);

            this.SetDirection(this.Channel.Direction);

            // With an empty channel name the title keeps the TitleText that SetControlTexts
            // already wrote.
            if (this.Channel.Name.Length > 0)
            {
                // TitleText is stored as well, so a later SetControlTexts call, as in
                // RefreshControl, keeps showing the channel name.
                this.title.Text = this.TitleText = this.Channel.Name;
            }
        }

        public override void LoadFromManager(Channel channel)
        {
            // Swaps in another channel and reloads it; the handler added for the previous
            // channel's manager is removed first.
            this.UnsubscribeEvents();
            this.Channel = channel;
            this.LoadDisplay();
        }

        public override void RefreshControl()
        {
            // AddToolTips resets the direction tooltip to clockwise, so LoadDisplay must run after
            // it to restore the real direction.
            this.AddToolTips();
            this.SetControlTexts();
            this.LoadDisplay();
        }

        /// <summary>
        /// Releases the control from its channel's totals when its screen is replaced.
        /// </summary>
        public override void UnsubscribeEvents()
        {
            this.Channel.PumpingManager.UpdateTotals -= this.UpdateTotals;
        }

        private void ResetClick(object sender, EventArgs e)
        {
            this.ResetTotals();
        }

        private void ResetTotals()
        {
            const string caption = "ConfirmChannelTotalReset";
            // Totals are cleared only when the user answers Yes; the labels are zeroed on screen
            // before the channel's own totals are reset.
            if (MessageBox.Show(ResourceManager.GetString(caption), ResourceManager.GetString("ConfirmChannelResetCaption"), MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
            {
                // Uses the same N3 format as UpdateTotals, so zero shows as 0.000 under en-US.
                this.volumeValue.Text = (0d).ToString("N3", CultureInfo.CurrentUICulture);
                this.timeValue.Text = "0:00:00";
                this.Channel.ResetTotals();
            }
        }

        /// <summary>
        /// Updates the texts of all of the labels and buttons in the UI. This should be called when a language change takes place.
        /// </summary>
        public void SetControlTexts()
        {
            this.title.Text = this.TitleText;

            this.flowRateLabel.Text = ResourceManager.GetString("FlowRateUpperCase");
            this.totalsLabel.Text = ResourceManager.GetString("TotalsLabel");
            this.volumeLabel.Text = ResourceManager.GetString("VolumeUpperCase");
            this.runTimeLabel.Text = ResourceManager.GetString("TimeUpperCase");
            this.reset.Text = ResourceManager.GetString("ResetTotalsButton");
            this.timeUnit.Text = ResourceManager.GetString("HoursLowerCase");
            this.volumeUnit.Text = ResourceManager.GetString("Liters");
        }

        /// <summary>
        /// Updates the totalizers
        /// </summary>
        private void UpdateTotals()
        {
            this.volumeValue.InvokeIfRequired(() => this.volumeValue.Text = this.Channel.TotalVolume.ToString("N3", CultureInfo.CurrentUICulture));
            // Common.FormatTime renders TotalTime here, while the reset path writes 0:00:00
            // directly without calling it.
            this.timeValue.InvokeIfRequired(() => this.timeValue.Text = Calbedor.Cydevio.PumpControl.Utility.Common.FormatTime(this.Channel.TotalTime));
        }
    }
}

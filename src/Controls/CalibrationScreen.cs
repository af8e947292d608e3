/*
 * Fills the screen with one calibration control per entry in Channels and wires each control's
 * direction-change and calibration-error events to the screen's handlers. The constructor runs the
 * designer setup first, so the form's controls exist before they are passed to
 * Utilities.CreateHandles.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Comm;
using static Calbedor.Cydevio.PumpControl.Enumerators;
using Calbedor.Cydevio.PumpControl.Utility;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    public partial class CalibrationScreen : Screen
    {
        public CalibrationScreen(PumpDisplay pumpDisplay)
            : base(pumpDisplay)
        {
            InitializeComponent();

            Utilities.CreateHandles(Controls);
        }

        public override void AddChannelControls()
        {
            for (int i = 0; i < Channels.Count; i++)
            {
                ChannelCalibration channelControl = new ChannelCalibration(Channels[i], PumpDisplay.Parent);
                channelControl.Index = i;
                channelControl.PumpDisplay = PumpDisplay;
                // Titles are 1-based: the control at index 0 shows the resource text followed by
                // 1.
                channelControl.TitleText = ResourceManager.GetString("ChannelUpperCase") + " " + (i + 1);
                channelControl.Dock = DockStyle.Fill;
                channelControl.DirectionChanged += DirectionChanged;
                channelControl.CalibrationError += CalibrationError;
                panel.Controls.Add(channelControl);
            }
        }
    }
}

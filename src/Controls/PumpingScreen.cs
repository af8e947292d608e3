/*
 * Fills the screen with one docked pumping control per entry in Channels, stacked in the shared
 * panel. Each control is wired to the screen's direction-change and flow-rate-change handlers. The
 * designer setup runs before Utilities.CreateHandles.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Comm;
using static Calbedor.Cydevio.PumpControl.Enumerators;
using Calbedor.Cydevio.PumpControl.Utility;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    public partial class PumpingScreen : Screen
    {
        public PumpingScreen(PumpDisplay pumpDisplay)
            : base(pumpDisplay)
        {
            InitializeComponent();
            Utilities.CreateHandles(Controls);
        }

        public override void AddChannelControls()
        {
            for (int i = 0; i < Channels.Count; i++)
            {
                ChannelPumping channelControl = new ChannelPumping(Channels[i]);
                channelControl.Index = i;
                channelControl.PumpDisplay = PumpDisplay;
                // Index 2 shows as the resource text plus 3.
                channelControl.TitleText = ResourceManager.GetString("ChannelUpperCase") + " " + (i + 1);
                channelControl.Dock = DockStyle.Fill;
                channelControl.DirectionChanged += DirectionChanged;
                channelControl.FlowRateChanged += FlowRateChanged;
                panel.Controls.Add(channelControl);
            }
        }
    }
}

using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    /// <summary>
    /// HomeScreen follows the pattern - provide a class derived from Screen for each possible child control of PumpDisplay
    /// </summary>
    public partial class HomeScreen : Screen
    {
        /// <summary>
        /// Pass in pumpDisplay so we can switch back to idle mode at appropriate point
        /// </summary>
        public HomeScreen(PumpDisplay pumpDisplay) : base(pumpDisplay)
        {
            InitializeComponent();

            Utilities.CreateHandles(this.Controls);
        }

//----------------------------------------------------------------------------
        public override void AddChannelControls()
        {
            // add a channel control for each channel
            // set the Index property so each channel gets access to its own information

            for (int i = 0; i < Channels.Count; i++)
            {

                // The control is created as a ChannelHome and used through the ChannelDisplay
                // type.
                ChannelDisplay newControl = new ChannelHome(Channels[i]);

                // pass current state
                newControl.Index = i;
                // The control needs PumpDisplay so it can switch screens.
                newControl.PumpDisplay = PumpDisplay;
                // Channels are numbered from one for display, so index 0 shows as channel 1.
                newControl.TitleText = ResourceManager.GetString("ChannelUpperCase") + " " + (i+1);
                // Every channel control fills the panel.
                newControl.Dock = DockStyle.Fill;
                panel.Controls.Add(newControl);
            }
        }
//----------------------------------------------------------------------------
    }
}

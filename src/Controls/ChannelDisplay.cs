/*
 * Base WinForms user control that holds a channel, an index and an owning pump display, plus
 * virtual hooks for loading, refreshing, stopping, direction and flow-rate updates. Subclasses may
 * override those hooks. The constructor stores the channel, copies its name into the title when
 * one is given, then runs designer setup.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    public class ChannelDisplay : UserControl
    {
        #region Private Fields
        private IContainer components;
        #endregion

        #region Public Properties
        public Channel Channel { get; set; }

        public int Index { get; set; }

        public PumpDisplay PumpDisplay { get; set; }

        public string TitleText { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        public virtual void LoadFromManager(Channel channel)
        {

        }

        public virtual void RefreshControl()
        {

        }

        public virtual void SetStop(int channelNumber)
        {

        }

        public virtual void UnsubscribeEvents()
        {

        }

        public virtual void SetDirection(Enumerators.Direction direction)
        {

        }

        public virtual void UpdateFlowRate(double rate, Enumerators.FlowRateUnits units)
        {

        }
        #endregion

        #region Constructors
        public ChannelDisplay(Channel channel)
        {
            Channel = channel;
            // Index starts at -1 and PumpDisplay at null until a caller assigns them.
            Index = -1;
            PumpDisplay = null;
            if (channel != null)
            {
                // When the channel is null, TitleText stays null.
                TitleText = channel.Name;
            }
            InitializeComponent();
        }

        /// <summary>
        /// Passes null, so Channel and TitleText both stay null.
        /// </summary>
        public ChannelDisplay() : this(null)
        {

        }

        #endregion

        #region Component Designer

        protected override void Dispose(bool disposing)
        {
            // Frees the container only on explicit disposal, then the base control releases its
            // own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion

    }
}

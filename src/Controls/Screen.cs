using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;

namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// One screen of a pump: a panel with one column per channel control. It passes loading,
	/// refreshing and saving on to those controls and raises their events as its own.
	/// </summary>
	public abstract class Screen : UserControl
	{
		#region Events
		public delegate void ChannelDirectionChangedEventHandler(object sender, DirectionChangedEventArgs e);
		public event ChannelDirectionChangedEventHandler ChannelDirectionChanged;

		public delegate void ChannelFlowRateChangedEventHandler(object sender, FlowRateChangedEventArgs e);
		public event ChannelFlowRateChangedEventHandler ChannelFlowRateChanged;

		public delegate void ChannelCalibrationErrorEventHandler(int channelNumber, Exception e);
		public event ChannelCalibrationErrorEventHandler ChannelCalibrationError;

		public delegate void OperationCompletedEventHandler(object sender, OperationEventArgs e);
		public event OperationCompletedEventHandler OperationCompleted;

		public delegate void ItemTextChangedEventHandler(object sender, CalbedorEventArgs.ItemChangedEventArgs e);
		public event ItemTextChangedEventHandler ItemTextChanged;
		#endregion

		protected TableLayoutPanel panel;

		protected Screen(PumpDisplay pumpDisplay)
		{
			PumpDisplay = pumpDisplay;
			panel = new TableLayoutPanel();
			panel.Dock = DockStyle.Fill;
			panel.RowCount = 1;
			panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			Controls.Add(panel);
			AddControls();
		}

		#region Properties
		public PumpDisplay PumpDisplay { get; set; }

		public List<Channel> Channels
		{
			get { return PumpDisplay.Pump.Channels; }
		}

		/// <summary>
		/// The channel controls, in channel order.
		/// </summary>
		internal IEnumerable<ChannelDisplay> ChannelControls
		{
			get
			{
				foreach (Control control in panel.Controls)
				{
					if (control is ChannelDisplay)
					{
						yield return (ChannelDisplay)control;
					}
				}
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Fills the panel; a screen without channel controls leaves it empty.
		/// </summary>
		public virtual void AddChannelControls()
		{
		}

		/// <summary>
		/// Gives each control its channel again. When the pump's channels have been made anew, as
		/// opening a configuration or changing their number does, the controls leave the old
		/// channels and are made anew, since they subscribe to their channels when made.
		/// </summary>
		public virtual void LoadData()
		{
			if (!ChannelControls.Select(c => c.Channel).SequenceEqual(Channels))
			{
				UnsubscribeEvents();
				panel.Controls.Clear();
				AddControls();
				return;
			}
			int i = 0;
			foreach (ChannelDisplay control in ChannelControls)
			{
				control.LoadFromManager(Channels[i++]);
			}
		}

		/// <summary>
		/// Taking the focus away from an entry box makes its control store the value still
		/// being typed.
		/// </summary>
		public virtual void SaveData()
		{
			if (ContainsFocus)
			{
				Focus();
			}
		}

		public virtual void RefreshControl()
		{
			foreach (ChannelDisplay control in ChannelControls)
			{
				control.RefreshControl();
			}
		}

		public void ChangeTitle(int index, string text)
		{
			foreach (ChannelDisplay control in ChannelControls)
			{
				if (control.Index == index)
				{
					control.TitleText = text;
					control.RefreshControl();
				}
			}
		}

		public void SetStop(int channelNumber)
		{
			foreach (ChannelDisplay control in ChannelControls)
			{
				control.SetStop(channelNumber);
			}
		}

		public virtual void UnsubscribeEvents()
		{
			foreach (ChannelDisplay control in ChannelControls)
			{
				control.UnsubscribeEvents();
			}
		}
		#endregion

		#region Channel Control Events
		protected void DirectionChanged(object sender, DirectionChangedEventArgs e)
		{
			if (ChannelDirectionChanged != null)
			{
				ChannelDirectionChanged(sender, e);
			}
		}

		protected void FlowRateChanged(object sender, FlowRateChangedEventArgs e)
		{
			if (ChannelFlowRateChanged != null)
			{
				ChannelFlowRateChanged(sender, e);
			}
		}

		protected void CalibrationError(int channelNumber, Exception e)
		{
			if (ChannelCalibrationError != null)
			{
				ChannelCalibrationError(channelNumber, e);
			}
		}

		protected void OnOperationCompleted(object sender, OperationEventArgs e)
		{
			if (OperationCompleted != null)
			{
				OperationCompleted(sender, e);
			}
		}

		protected void OnItemTextChanged(object sender, CalbedorEventArgs.ItemChangedEventArgs e)
		{
			if (ItemTextChanged != null)
			{
				ItemTextChanged(sender, e);
			}
		}
		#endregion

		/// <summary>
		/// Adds the controls and gives each column an equal share of the width.
		/// </summary>
		private void AddControls()
		{
			AddChannelControls();
			panel.ColumnStyles.Clear();
			panel.ColumnCount = Math.Max(1, panel.Controls.Count);
			for (int i = 0; i < panel.ColumnCount; i++)
			{
				panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / panel.ColumnCount));
			}
		}
	}
}

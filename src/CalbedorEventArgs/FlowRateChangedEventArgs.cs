/*
 * Carries one channel's new flow rate, with its units, to event handlers; all three values are set
 * once in the constructor.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	public class FlowRateChangedEventArgs : EventArgs
	{
        public FlowRateChangedEventArgs(int channelNumber, double rate, Enumerators.FlowRateUnits units)
		{
			ChannelNumber	= channelNumber;
			Rate		= rate;
			Units		= units;
        }

        public int	ChannelNumber { get; private set; }

		public double	Rate { get; private set;}

		/// <summary>
		/// Units tells how to read Rate, for example RPM or ml_min.
		/// </summary>
		public Enumerators.FlowRateUnits Units { get; private set;}
    }
}

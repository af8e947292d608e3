/*
 * Event data pairing a channel number with a Direction, both fixed at construction because their
 * setters are private.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	public class DirectionChangedEventArgs : EventArgs
	{
		public DirectionChangedEventArgs(int channelNumber, Enumerators.Direction direction)
		{
			ChannelNumber = channelNumber;
			Direction = direction;
		}

		public int ChannelNumber { get; private set; }

		public Enumerators.Direction Direction { get; private set; }
	}
}

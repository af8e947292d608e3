/*
 * Reports a true or false result for one channel number to event handlers; both values are fixed
 * at construction.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
    [Serializable]
	public class ResponseReceivedEventArgs : EventArgs
	{
        public ResponseReceivedEventArgs(int channelNumber, bool result)
		{
            ChannelNumber = channelNumber;
			Result = result;
        }

        public int ChannelNumber { get; private set; }

		public bool Result { get; private set;}
    }
}

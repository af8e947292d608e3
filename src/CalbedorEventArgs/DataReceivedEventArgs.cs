/*
 * Event data holding one Message, fixed at construction and marked serializable.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	[Serializable]
	public class DataReceivedEventArgs : EventArgs
	{
		public DataReceivedEventArgs(Message data)
		{
			Data = data;
		}

		public Message Data { get; private set; }
	}
}

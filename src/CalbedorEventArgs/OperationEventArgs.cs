/*
 * Event data pairing a name with a boolean result, where a null name becomes empty and whitespace
 * is trimmed.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	public class OperationEventArgs : EventArgs
	{
		public OperationEventArgs(string name, bool result)
		{
			Name = (name ?? "").Trim();
			Result = result;
		}

		public string Name { get; private set; }

		public bool Result { get; private set; }
	}
}

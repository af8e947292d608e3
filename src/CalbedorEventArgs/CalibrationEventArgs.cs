/*
 * Event data holding one Pump, fixed at construction because its setter is private.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	public class CalibrationEventArgs : EventArgs
	{
		public CalibrationEventArgs(Pump pump)
		{
			Pump = pump;
		}

		public Pump Pump { get; private set; }
	}
}

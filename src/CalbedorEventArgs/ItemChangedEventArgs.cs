/*
 * Event data pairing an index with text, where null text becomes empty and surrounding whitespace
 * is trimmed.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	public class ItemChangedEventArgs : EventArgs
	{
		public ItemChangedEventArgs(int index, string text)
		{
			Index = index;
			Text = (text ?? "").Trim();
		}

		public int Index { get; private set; }

		public string Text { get; private set; }
	}
}

using System;

namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
	/// <summary>
	/// Data to be passed in a COM event indicating that an error occurred when setting up a COM port for the loaded pump definition file.
	/// </summary>
	[Serializable]
	public class ComPortErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ComPortErrorEventArgs"/> class.
		/// </summary>
		/// <param name="portName">Name of the port.</param>
		/// <param name="e">The e.</param>
		public ComPortErrorEventArgs(string portName, Exception e)
		{
			// A null port name becomes an empty string, and surrounding whitespace is trimmed
			// away.
			PortName = (portName ?? "").Trim();
			// Stored as given with no null check, so handlers must allow for a null Exception.
			Exception = e;
		}

		/// <summary>
		/// Gets the name of the port.
		/// </summary>
		/// <value>The name of the port.</value>
		public string PortName { get; private set; }

		/// <summary>
		/// Gets the exception.
		/// </summary>
		/// <value>The exception.</value>
		public Exception Exception { get; private set; }
	}
}

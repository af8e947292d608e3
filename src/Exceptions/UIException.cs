using System;

namespace Calbedor.Cydevio.PumpControl.Exceptions
{
	/// <summary>
	/// A UI Exception is used to return information from the control to the client. 
	/// If the client does not know ahead of time when to display/handle messages, then the UI Exception class should be used.
	/// </summary>
	public class UIException : Exception
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="UIException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public UIException(string message)
			: base((message ?? "").Trim())
		{
			// A null message becomes an empty string, and surrounding whitespace is always trimmed
			// away.
			Message = (message ?? "").Trim();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>The message.</value>
		new public string Message { get; private set; }
		#endregion
	}
}

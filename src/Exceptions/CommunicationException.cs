/*
 * Exception that carries only a caller-supplied message and is marked serializable.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.Exceptions
{
	[Serializable]
	public class CommunicationException : Exception
	{
		public CommunicationException(string message) : base(message)
		{
		}
	}
}

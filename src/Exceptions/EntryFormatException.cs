/*
 * Exception with no added members; catchers tell it apart only by its type.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.Exceptions
{
	public class EntryFormatException : Exception
	{
	}
}

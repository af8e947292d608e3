// Stand-in for the maker's firmware flashing tool, which is outside code: it reads the firmware
// file given on the command line, prints progress lines, and prints the success line only when
// the file could be read and is not empty. Nothing is sent to a pump.
using System;
using System.IO;

internal static class Program
{
	private static int Main(string[] args)
	{
		byte[] firmware;
		try
		{
			firmware = File.ReadAllBytes(args[0]);
		}
		catch (Exception e)
		{
			Console.WriteLine("Cannot read firmware file: " + e.Message);
			return 1;
		}
		if (firmware.Length == 0)
		{
			Console.WriteLine("Firmware file is empty");
			return 1;
		}

		Console.WriteLine("Port " + (args.Length > 1 ? args[1] : "(auto)"));
		for (int sent = 0; sent < firmware.Length; sent += 1024)
		{
			Console.WriteLine("Writing block at " + sent + " of " + firmware.Length + " bytes");
		}
		Console.WriteLine("Device firmware successfully updated");
		return 0;
	}
}

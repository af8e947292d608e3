using System;
using System.Windows.Forms;

namespace Calbedor.Cydevio.PumpControl
{
	internal static class Program
	{
		/// <summary>
		/// Starts the program with one pump for each serial port named on the command line; with
		/// none named, every serial port of the machine is used.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(args));
		}
	}
}

/*
 * Calls Pump's private UpgradeFirmware by reflection on a new Pump, with the flashing tool
 * expected in the test's base directory. Success is expected only for a non-empty readable file,
 * not for an empty or missing one.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class FirmwareTests
	{
		/// <summary>
		/// Runs the flashing tool beside the exe as Pump.SendUpdate does, once per firmware file.
		/// </summary>
		private static bool UpgradeFirmware(string filePath)
		{
			// This gives exactly one trailing separator, so both /bin/Debug and /bin/Debug/ become
			// /bin/Debug/.
			string appPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			MethodInfo upgrade = typeof(Pump).GetMethod("UpgradeFirmware", BindingFlags.NonPublic | BindingFlags.Instance);
			return (bool)upgrade.Invoke(new Pump("Pump 1"), new object[] { filePath, appPath, "1" });
		}

		[Fact]
		public void AnUpdateSucceedsOnlyWithAReadableFirmwareFile()
		{
			string firmware = Path.GetTempFileName();
			File.WriteAllBytes(firmware, new byte[3000]);
			string empty = Path.GetTempFileName();

			Assert.True(UpgradeFirmware(firmware));
			Assert.False(UpgradeFirmware(empty));
			Assert.False(UpgradeFirmware(firmware + ".missing"));
		}
	}
}

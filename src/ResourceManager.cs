/*
 * Wraps one framework ResourceManager over the embedded Strings resources. Each lookup uses the
 * current UI culture, so a localized satellite resource is used where one is present, and
 * GetString returns null for an unknown name.
 */
using System.Globalization;

namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// Reads the program's strings and images from Resources/Strings.resx.
	/// </summary>
	internal static class ResourceManager
	{
		private static readonly System.Resources.ResourceManager resources =
			new System.Resources.ResourceManager("Calbedor.Cydevio.PumpControl.Resources.Strings", typeof(ResourceManager).Assembly);

		public static string GetString(string name)
		{
			return resources.GetString(name, CultureInfo.CurrentUICulture);
		}

		public static object GetObject(string name)
		{
			return resources.GetObject(name, CultureInfo.CurrentUICulture);
		}
	}
}

using System;
using System.IO;

namespace Calbedor.Cydevio.PumpControl.Utility
{
	/// <summary>
	/// Helpers shared by the whole assembly: the error log, number parsing and time formatting.
	/// </summary>
	public static class Common
	{
		private static readonly object logLock = new object();

		/// <summary>
		/// The log sits beside the executable.
		/// </summary>
		public static string ErrorLogPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt"); }
		}

		public static void WriteToErrorLog(string text)
		{
			try
			{
				lock (logLock)
				{
					File.AppendAllText(ErrorLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + text + Environment.NewLine);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		public static void WriteToErrorLog(Exception e)
		{
			WriteToErrorLog(e.ToString());
		}

		public static int ConvertToInt(string text, int defaultValue)
		{
			int value;
			return int.TryParse((text ?? "").Trim(), out value) ? value : defaultValue;
		}

		/// <summary>
		/// Formats milliseconds as h:mm:ss, for example 3725000 gives "1:02:05".
		/// </summary>
		public static string FormatTimeMilliseconds(long milliseconds)
		{
			return FormatTime(milliseconds / 1000.0);
		}

		/// <summary>
		/// Formats seconds as h:mm:ss; parts of a second are dropped.
		/// </summary>
		public static string FormatTime(double seconds)
		{
			long total = (long)Math.Floor(seconds);
			return string.Format("{0}:{1:00}:{2:00}", total / 3600, (total / 60) % 60, total % 60);
		}

		public static string ConvertFlowRateUnitsToString(this Enumerators.FlowRateUnits units)
		{
			switch (units)
			{
				case Enumerators.FlowRateUnits.L_min:
					return "L/min";
				case Enumerators.FlowRateUnits.ml_min:
					return "ml/min";
				case Enumerators.FlowRateUnits.ul_min:
					return "μl/min";
				default:
					return ResourceManager.GetString("RPM");
			}
		}
	}
}

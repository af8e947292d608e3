using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calbedor.Cydevio.PumpControl.Tests
{
	/// <summary>
	/// Runs stubs/pump.py on a pseudo-terminal for one test; the test process needs the
	/// ptyserial.so shim in LD_PRELOAD, as the README's test command sets it.
	/// </summary>
	internal sealed class PumpStandIn : IDisposable
	{
		private readonly Process process;

		public PumpStandIn(int channels = 4, string options = "")
		{
			PortName = Path.Combine(Path.GetTempPath(), "pump-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(RepositoryRoot, "stubs", "pump.py") + "\" " + PortName + " --channels " + channels + " " + options)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			string line = process.StandardOutput.ReadLine();
			Assert.StartsWith("ready", line);
		}

		public string PortName { get; private set; }

		public static string RepositoryRoot
		{
			get
			{
				string directory = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(directory, "stubs", "pump.py")))
				{
					directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
				}
				return directory;
			}
		}

		/// <summary>
		/// Waits up to the timeout for the condition, letting queued UI work run meanwhile.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
				{
					return false;
				}
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>
		/// Closes each message box shortly after it opens and keeps its caption; the timer runs in
		/// the message box's own loop on this thread.
		/// </summary>
		public static System.Windows.Forms.Timer DismissMessageBoxes(System.Collections.Generic.List<string> captions)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += delegate
			{
				foreach (System.Windows.Forms.Form form in System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<System.Windows.Forms.Form>(System.Windows.Forms.Application.OpenForms)))
				{
					if (form.GetType().Name.Contains("MessageBox"))
					{
						captions.Add(form.Text);
						form.Close();
					}
				}
			};
			timer.Start();
			return timer;
		}

		/// <summary>
		/// Reads a private field of a control, for tests that drive a screen as a user would.
		/// </summary>
		public static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// Calls a private method, such as a button's click handler.
		/// </summary>
		public static object Call(object owner, string name, params object[] arguments)
		{
			return owner.GetType().GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(owner, arguments);
		}

		public void Dispose()
		{
			if (!process.HasExited)
			{
				process.Kill();
			}
			process.WaitForExit();
		}
	}
}

/*
 * Checks that constructing a Pump on a PumpStandIn port reads its channels, serial number,
 * language and roller count, even when replies come late. It also checks that a port whose path
 * does not exist writes to the error log and creates no file there.
 */
using System.IO;
using Calbedor.Cydevio.PumpControl.Utility;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void ConnectingReadsThePumpAndBuildsItsChannels()
		{
			using (PumpStandIn standIn = new PumpStandIn(3))
			using (Pump pump = new Pump("Pump 1", new Port(standIn.PortName, 1)))
			{
				Assert.Equal(3, pump.ChannelCount);
				Assert.Equal(3, pump.Channels.Count);
				// Serial number and language arrive asynchronously, so they are polled rather than
				// read at once like the channel count.
				Assert.True(PumpStandIn.WaitFor(() => pump.SerialNumber.Length > 0 && pump.Language.Length > 0));
				Assert.Equal("SN0001", pump.SerialNumber);
				Assert.Equal("English", pump.Language);
				Assert.Equal(8, pump.Channels[2].RollerCount);

				// Turn5 is sent first so that the GetSerialNumber reply that follows must carry
				// it, proving the read reaches the pump again.
				pump.SendMessage(new Message("Turn5", 0, "xS"));
				pump.GetSerialNumber();
				Assert.True(PumpStandIn.WaitFor(() => pump.SerialNumber == "Turn5"));
			}
		}

		[Fact]
		public void APumpThatAnswersSlowlyStillGetsItsChannels()
		{
			using (PumpStandIn standIn = new PumpStandIn(2, "--reply-delay 0.2"))
			using (Pump pump = new Pump("Pump 1", new Port(standIn.PortName, 1)))
			{
				Assert.Equal(2, pump.Channels.Count);
			}
		}

		[Fact]
		public void APortThatCannotOpenIsLoggedAndSendsNothing()
		{
			string missing = Path.Combine(Path.GetTempPath(), "no-such-pump-port");
			// This holds the log's length before the test, or 0 when there is no file yet, so any
			// line appended by SetUp or SendMessage makes the later comparison pass.
			long logLength = File.Exists(Common.ErrorLogPath) ? new FileInfo(Common.ErrorLogPath).Length : 0;

			using (Port port = new Port(missing, 1))
			{
				port.SetUp();
				port.SendMessage(new Message(0, "xA"));
			}

			Assert.True(new FileInfo(Common.ErrorLogPath).Length > logLength);
			Assert.False(File.Exists(missing));
		}
	}
}

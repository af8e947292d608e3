using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Controls;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class RoutineTests : IDisposable
	{
		private readonly RoutineManager.SegmentChangedHandler segmentChanged = delegate { };

		public RoutineTests()
		{
			RoutineManager.Instance.SegmentChanged += segmentChanged;
		}

		public void Dispose()
		{
			RoutineManager.Instance.Stop();
			RoutineManager.Instance.RunState = Enumerators.RunState.Stopped;
			RoutineManager.Instance.SegmentChanged -= segmentChanged;
		}

		private static ChannelRoutineSegment TimeSegment(Channel channel, double start, double runTime)
		{
			return new ChannelRoutineSegment(channel)
			{
				Mode = Enumerators.OperatingMode.TimeMode,
				StartTime = start,
				RunTime = runTime,
				Cycles = 1,
				FlowRateUnits = Enumerators.FlowRateUnits.ml_min,
				StartingFlowRate = 10,
				VolumeUnits = Enumerators.VolumeUnits.ml
			};
		}

		[Fact]
		public void ARoutineStartsEachSegmentOnTimeAndEndsStopped()
		{
			using (PumpStandIn standIn = new PumpStandIn(2))
			using (Pump pump = new Pump("Pump 1", new Port(standIn.PortName, 1)))
			{
				RoutineManager routine = RoutineManager.Instance;
				routine.Pumps = new List<Pump> { pump };
				List<ChannelRoutine> rows = routine.CreateChannelRoutines();
				Assert.True(rows[1].AddSegment(TimeSegment(pump.Channels[0], 0, 1)));
				Assert.True(rows[2].AddSegment(TimeSegment(pump.Channels[1], 1, 1)));
				string countdown = null;
				RoutineManager.CountdownHandler onCountdown = time => countdown = time;
				routine.CountdownChanged += onCountdown;

				routine.RunState = Enumerators.RunState.Running;
				routine.Start();

				Assert.True(pump.Channels[0].Started);
				Assert.False(pump.Channels[1].Started);
				Assert.True(PumpStandIn.WaitFor(() => pump.Channels[1].Started, 3000));
				Assert.True(PumpStandIn.WaitFor(() => !pump.Channels[0].Started && !pump.Channels[1].Started, 4000));
				Assert.True(PumpStandIn.WaitFor(() => countdown == "0:00:00", 3000));
				routine.CountdownChanged -= onCountdown;
			}
		}

		[Fact]
		public void ARoutineFileBringsBackItsSegments()
		{
			Pump pump = new Pump("Pump 1");
			pump.Channels.Add(new Channel(1, pump));
			pump.Channels.Add(new Channel(2, pump));
			RoutineManager routine = RoutineManager.Instance;
			routine.Pumps = new List<Pump> { pump };
			List<ChannelRoutine> rows = routine.CreateChannelRoutines();
			rows[2].AddSegment(TimeSegment(pump.Channels[1], 5, 2.5));
			string file = Path.GetTempFileName();

			Assert.True(routine.Save(file, "Short"));
			rows[2].Segments.Clear();
			Assert.True(routine.Load(file));

			Assert.Equal("Short", routine.RoutineName);
			Assert.Empty(rows[1].Segments);
			ChannelRoutineSegment loaded = Assert.Single(rows[2].Segments);
			Assert.Equal(5, loaded.StartTime);
			Assert.Equal(2.5, loaded.RunTime);
			Assert.Equal(7.5, loaded.EndTime);
			Assert.Equal(Enumerators.OperatingMode.TimeMode, loaded.Mode);
		}

		[Fact]
		public void TheEditorAddsASegmentAndRefusesAnOverlap()
		{
			Pump pump = new Pump("Pump 1");
			pump.Channels.Add(new Channel(1, pump));
			RoutineManager.Instance.Pumps = new List<Pump> { pump };
			ChannelRoutine row = RoutineManager.Instance.CreateChannelRoutines()[1];
			List<string> messages = new List<string>();

			using (PumpStandIn.DismissMessageBoxes(messages))
			using (Form form = new Form())
			{
				RoutineSegment editor = new RoutineSegment(row, null);
				form.Controls.Add(editor);
				form.Show();
				Application.DoEvents();
				Action<string, string> enter = (name, text) =>
					((Control)typeof(RoutineSegment).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor)).Text = text;
				MethodInfo apply = typeof(RoutineSegment).GetMethod("ApplyClick", BindingFlags.NonPublic | BindingFlags.Instance);
				((ComboBox)typeof(RoutineSegment).GetField("operationMode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor)).SelectedIndex = 3;
				enter("startFlowRateEntry", "5");
				enter("runTimeEntry", "10");
				enter("delayStartEntry", "0");

				apply.Invoke(editor, new object[] { null, EventArgs.Empty });
				enter("delayStartEntry", "5");
				apply.Invoke(editor, new object[] { null, EventArgs.Empty });
				Assert.True(PumpStandIn.WaitFor(() => messages.Count == 1));

				ChannelRoutineSegment segment = Assert.Single(row.Segments);
				Assert.Equal(Enumerators.OperatingMode.TimeMode, segment.Mode);
				Assert.Equal(10, segment.EndTime);
			}
		}

		[Fact]
		public void TheViewerZoomsThroughItsUnitsAndHeadsItsColumns()
		{
			SegmentViewerViewModel viewModel = new SegmentViewerViewModel();
			Assert.Equal("0-10", viewModel.ColumnHeadings[0]);
			Assert.Equal("90-100", viewModel.ColumnHeadings[9]);

			viewModel.ZoomOut();
			viewModel.ZoomOut();
			viewModel.ZoomOut();
			Assert.Equal("Minutes", viewModel.SelectedUnits);
			Assert.Equal(1, viewModel.SelectedInterval);
			Assert.Equal(60, viewModel.SecondsPerColumn);
			viewModel.Scroll(600);
			Assert.Equal("10-11", viewModel.ColumnHeadings[0]);

			viewModel.SelectedUnits = "Hours";
			Assert.Equal(new[] { 1, 2, 4, 8, 12, 24 }, viewModel.Intervals);
			viewModel.SelectedInterval = 24;
			Assert.False(viewModel.ZoomOutEnabled);
			Assert.Equal("0-24", viewModel.ColumnHeadings[0]);

			viewModel.SelectedUnits = "Seconds";
			Assert.False(viewModel.ZoomInEnabled);
			viewModel.ZoomIn();
			Assert.Equal(1, viewModel.SecondsPerColumn);
		}
	}
}

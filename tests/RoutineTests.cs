/*
 * Exercises RoutineManager, a shared singleton, together with its channel rows and timed segments,
 * the RoutineSegment editor and the segment viewer's view model. Each test gets a new RoutineTests
 * instance: the constructor adds an empty SegmentChanged handler, and Dispose stops the routine,
 * sets RunState to Stopped and removes the handler, so no routine carries into the next test.
 * Editor tests set private entry fields and call ApplyClick by reflection, while message boxes are
 * closed and their captions counted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Controls;
using Xunit;

namespace Calbedor.Cydevio.PumpControl.Tests
{
	public class RoutineTests : IDisposable
	{
		/// <summary>
		/// This is kept in a field so that Dispose removes exactly the delegate the constructor
		/// added.
		/// </summary>
		private readonly RoutineManager.SegmentChangedHandler segmentChanged = delegate { };

		public RoutineTests()
		{
			RoutineManager.Instance.SegmentChanged += segmentChanged;
		}

		public void Dispose()
		{
			RoutineManager.Instance.Stop();
			// RunState is set explicitly after Stop, so the next test starts from Stopped whatever
			// state Stop leaves.
			RoutineManager.Instance.RunState = Enumerators.RunState.Stopped;
			RoutineManager.Instance.SegmentChanged -= segmentChanged;
		}

		/// <summary>
		/// Builds a one-cycle time-mode segment at 10 ml/min. The file test expects its end to be
		/// start plus run time, so start 5 with run 2.5 ends at 7.5.
		/// </summary>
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
				// The tests put channel 1's segment in rows[1] and channel 2's in rows[2]; rows[0]
				// gets no segment here.
				List<ChannelRoutine> rows = routine.CreateChannelRoutines();
				Assert.True(rows[1].AddSegment(TimeSegment(pump.Channels[0], 0, 1)));
				Assert.True(rows[2].AddSegment(TimeSegment(pump.Channels[1], 1, 1)));
				string countdown = null;
				RoutineManager.CountdownHandler onCountdown = time => countdown = time;
				routine.CountdownChanged += onCountdown;

				// RunState is set to Running before Start; this test relies on that order.
				routine.RunState = Enumerators.RunState.Running;
				routine.Start();

				// Channel 1's segment starts at 0 and runs at once, while channel 2's starts at 1,
				// so it waits up to 3000 ms.
				Assert.True(pump.Channels[0].Started);
				Assert.False(pump.Channels[1].Started);
				Assert.True(PumpStandIn.WaitFor(() => pump.Channels[1].Started, 3000));
				// Each segment runs for 1, so both must end, and then the countdown must reach
				// 0:00:00 in FormatTime's h:mm:ss form.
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
			// Segments are cleared before Load, so the segment found afterwards can only come from
			// the file.
			rows[2].Segments.Clear();
			Assert.True(routine.Load(file));

			Assert.Equal("Short", routine.RoutineName);
			// Row 1 had no segment when saved and must stay empty after loading.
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
				// The mode box's index 3 is expected to mean TimeMode, as the Mode assertion below
				// checks.
				enter("startFlowRateEntry", "5");
				enter("runTimeEntry", "10");
				enter("delayStartEntry", "0");

				apply.Invoke(editor, new object[] { null, EventArgs.Empty });
				// The first Apply adds a segment from 0 to 10. The second starts at 5, overlaps it
				// and is refused with one message, so only the first segment remains.
				enter("delayStartEntry", "5");
				apply.Invoke(editor, new object[] { null, EventArgs.Empty });
				Assert.True(PumpStandIn.WaitFor(() => messages.Count == 1));

				ChannelRoutineSegment segment = Assert.Single(row.Segments);
				Assert.Equal(Enumerators.OperatingMode.TimeMode, segment.Mode);
				// An end time of 10 is the delay of 0 plus the run time of 10.
				Assert.Equal(10, segment.EndTime);
			}
		}

		/// <summary>
		/// Each call replaces the singleton's pumps with one new one-channel pump and returns that
		/// channel's row.
		/// </summary>
		private static ChannelRoutine EditorRow()
		{
			Pump pump = new Pump("Pump 1");
			pump.Channels.Add(new Channel(1, pump));
			RoutineManager.Instance.Pumps = new List<Pump> { pump };
			return RoutineManager.Instance.CreateChannelRoutines()[1];
		}

		/// <summary>
		/// The editor is shown on the form before use, and DoEvents lets it finish laying out its
		/// entries.
		/// </summary>
		private static RoutineSegment ShowEditor(Form form, ChannelRoutine row, ChannelRoutineSegment segment)
		{
			RoutineSegment editor = new RoutineSegment(row, segment);
			form.Controls.Add(editor);
			form.Show();
			Application.DoEvents();
			return editor;
		}

		private static void Enter(RoutineSegment editor, string field, string text)
		{
			((Control)PumpStandIn.Field(editor, field)).Text = text;
		}

		/// <summary>
		/// An edit that overlaps another segment leaves the edited segment in the routine; applied
		/// unchanged, a segment of large values is taken as it is.
		/// </summary>
		[Fact]
		public void TheEditorKeepsTheEditedSegmentUnlessTheEditFits()
		{
			ChannelRoutine row = EditorRow();
			row.AddSegment(TimeSegment(row.Channel, 0, 10));
			// The stored segment starts at 1000 and runs for 1500, with pause 1000, 1000 cycles
			// and a rate of 1200, all four-digit values the editor must show and read back
			// unchanged.
			ChannelRoutineSegment stored = TimeSegment(row.Channel, 1000, 1500);
			stored.Mode = Enumerators.OperatingMode.TimePauseMode;
			stored.PauseTime = 1000;
			stored.Cycles = 1000;
			stored.StartingFlowRate = 1200;
			row.AddSegment(stored);
			List<string> messages = new List<string>();

			using (PumpStandIn.DismissMessageBoxes(messages))
			using (Form form = new Form())
			{
				RoutineSegment editor = ShowEditor(form, row, stored);
				// A delay of 5 overlaps the segment from 0 to 10, so Apply refuses with one
				// message and the stored segment stays in the row.
				Enter(editor, "delayStartEntry", "5");
				PumpStandIn.Call(editor, "ApplyClick", null, EventArgs.Empty);
				Assert.Single(messages);
				Assert.Contains(stored, row.Segments);

				// A new editor applied without changes must raise no message and put a new object
				// with equal values at index 1 in place of the stored segment.
				PumpStandIn.Call(ShowEditor(form, row, stored), "ApplyClick", null, EventArgs.Empty);
				Assert.Single(messages);
				ChannelRoutineSegment applied = row.Segments[1];
				Assert.NotSame(stored, applied);
				Assert.Equal(new[] { 1000.0, 1500, 1000, 1000, 1200 }, new[] { applied.StartTime, applied.RunTime, applied.PauseTime, applied.Cycles, applied.StartingFlowRate });
			}
		}

		/// <summary>
		/// Each entry that variable flow rate shows is checked before Apply reads it, and read in the
		/// UI culture that checked it.
		/// </summary>
		[Fact]
		public void TheEditorChecksEachShownEntryInTheUICulture()
		{
			ChannelRoutine row = EditorRow();
			List<string> messages = new List<string>();
			// Both cultures are saved so that finally can restore them.
			CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
			// The number culture is de-DE while the UI culture is en-US. Text such as 10.5 reads
			// differently under each, so the asserted 10.5 and 7.5 show which culture is used.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			CultureInfo.CurrentUICulture = new CultureInfo("en-US");

			try
			{
				using (PumpStandIn.DismissMessageBoxes(messages))
				using (Form form = new Form())
				{
					RoutineSegment editor = ShowEditor(form, row, null);
					((ComboBox)PumpStandIn.Field(editor, "operationMode")).SelectedIndex = 6;
					// Index 6 is expected to mean VariableFlowRate, as checked below; this mode
					// shows the end flow rate entry.
					Enter(editor, "startFlowRateEntry", "5");
					// There are four tries: a bad end rate, a zero run time, a bad delay, and then
					// all valid entries. Each of the first three adds one message, and only the
					// last adds a segment.
					foreach (string[] entries in new[] { new[] { "abc", "10.5", "0" }, new[] { "7.5", "0", "0" }, new[] { "7.5", "10.5", "x" }, new[] { "7.5", "10.5", "0" } })
					{
						Enter(editor, "endFlowRateEntry", entries[0]);
						Enter(editor, "runTimeEntry", entries[1]);
						Enter(editor, "delayStartEntry", entries[2]);
						PumpStandIn.Call(editor, "ApplyClick", null, EventArgs.Empty);
					}

					Assert.Equal(3, messages.Count);
					ChannelRoutineSegment segment = Assert.Single(row.Segments);
					Assert.Equal(Enumerators.OperatingMode.VariableFlowRate, segment.Mode);
					Assert.Equal(7.5, segment.EndingFlowRate);
					Assert.Equal(10.5, segment.RunTime);
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				CultureInfo.CurrentUICulture = uiCulture;
			}
		}

		[Fact]
		public void TheViewerZoomsThroughItsUnitsAndHeadsItsColumns()
		{
			// A new view model heads its columns at ten seconds each, from 0-10 at index 0 to
			// 90-100 at index 9.
			SegmentViewerViewModel viewModel = new SegmentViewerViewModel();
			Assert.Equal("0-10", viewModel.ColumnHeadings[0]);
			Assert.Equal("90-100", viewModel.ColumnHeadings[9]);

			// Three steps of zoom out move from seconds to one minute per column, which is 60
			// seconds.
			viewModel.ZoomOut();
			viewModel.ZoomOut();
			viewModel.ZoomOut();
			Assert.Equal("Minutes", viewModel.SelectedUnits);
			Assert.Equal(1, viewModel.SelectedInterval);
			Assert.Equal(60, viewModel.SecondsPerColumn);
			// Scrolling 600 seconds at 60 seconds per column makes the first heading 10-11, in
			// minutes.
			viewModel.Scroll(600);
			Assert.Equal("10-11", viewModel.ColumnHeadings[0]);

			// Hours offers the intervals 1, 2, 4, 8, 12 and 24; at 24, the widest, zoom out is
			// disabled and the first column is 0-24.
			viewModel.SelectedUnits = "Hours";
			Assert.Equal(new[] { 1, 2, 4, 8, 12, 24 }, viewModel.Intervals);
			viewModel.SelectedInterval = 24;
			Assert.False(viewModel.ZoomOutEnabled);
			Assert.Equal("0-24", viewModel.ColumnHeadings[0]);

			viewModel.SelectedUnits = "Seconds";
			// Seconds has zoom in disabled, and calling ZoomIn anyway still leaves one second per
			// column.
			Assert.False(viewModel.ZoomInEnabled);
			viewModel.ZoomIn();
			Assert.Equal(1, viewModel.SecondsPerColumn);
		}
	}
}

using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Calbedor.Cydevio.PumpControl.Utility;
using static Calbedor.Cydevio.PumpControl.Enumerators;

namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// The routine window: the WPF segment viewer of every pump's channels, with the commands that
	/// run, pause, stop, save and load the routine. All WPF types stay inside this class and the
	/// XAML classes, since WPF is only there on Windows and a class that touches it fails when
	/// first used.
	/// </summary>
	public class RoutineWindow : Form
	{
		private const string RoutineFilter = "Routine files (*.xml)|*.xml|All files (*.*)|*.*";

		private ToolStrip toolStrip;
		private ToolStripButton loadButton;
		private ToolStripButton saveButton;
		private ToolStripButton startButton;
		private ToolStripButton pauseButton;
		private ToolStripButton stopButton;
		private ToolStripLabel countdownLabel;
		private ElementHost host;
		private SegmentViewer segmentViewer;

		/// <summary>
		/// The last countdown the routine manager gave, kept on the thread that raised it.
		/// </summary>
		private string countdown;

		#region Constructor
		/// <summary>
		/// The segment viewer makes the routine's rows anew from the pumps when it is made.
		/// </summary>
		public RoutineWindow()
		{
			InitializeComponent();

			segmentViewer = new SegmentViewer();
			segmentViewer.NewSegment += NewSegment;
			segmentViewer.EditSegment += EditSegment;
			host.Child = segmentViewer;

			countdown = Common.FormatTimeMilliseconds(0);
			countdownLabel.Text = countdown;
			RoutineManager.Instance.CountdownChanged += CountdownChanged;
			RoutineManager.Instance.RoutineEnded += RoutineEnded;
			UpdateButtons();
		}
		#endregion

		#region Segment Editing
		/// <summary>
		/// Opens the editor for a new segment of the row's channel.
		/// </summary>
		private void NewSegment(SegmentGridRowData rowData)
		{
			try
			{
				ShowSegmentEditor(new RoutineSegment(rowData.Channel, null), ResourceManager.GetString("NewSegment"));
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
		}

		/// <summary>
		/// Opens the editor for the segment that was clicked.
		/// </summary>
		private void EditSegment(Segment segment)
		{
			try
			{
				ShowSegmentEditor(new RoutineSegment(segment.ChannelRoutine, segment.ChannelRoutineSegment), ResourceManager.GetString("EditSegment"));
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
		}

		/// <summary>
		/// Shows the editor in a dialog of its own. The editor does not close itself: a segment
		/// that Apply adds, or that Delete removes, raises SegmentChanged, which closes the dialog.
		/// An Apply that fails validation or overlaps another segment leaves it open.
		/// </summary>
		private void ShowSegmentEditor(RoutineSegment editor, string title)
		{
			using (Form dialog = new Form())
			{
				dialog.Text = title;
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.MaximizeBox = false;
				dialog.MinimizeBox = false;
				dialog.ShowInTaskbar = false;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ClientSize = editor.Size;
				dialog.Controls.Add(editor);

				RoutineManager.SegmentChangedHandler closeDialog = delegate { dialog.Close(); };
				RoutineManager.Instance.SegmentChanged += closeDialog;
				try
				{
					dialog.ShowDialog(this);
				}
				finally
				{
					RoutineManager.Instance.SegmentChanged -= closeDialog;
				}
			}
		}
		#endregion

		#region Command Handlers
		private void StartClick(object sender, EventArgs e)
		{
			try
			{
				RoutineManager.Instance.RunState = RunState.Running;
				RoutineManager.Instance.Start();
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
			UpdateButtons();
		}

		/// <summary>
		/// The routine manager keeps its place, so Start resumes the routine.
		/// </summary>
		private void PauseClick(object sender, EventArgs e)
		{
			try
			{
				RoutineManager.Instance.Pause();
				RoutineManager.Instance.RunState = RunState.Paused;
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
			UpdateButtons();
		}

		private void StopClick(object sender, EventArgs e)
		{
			try
			{
				RoutineManager.Instance.Stop();
				RoutineManager.Instance.RunState = RunState.Stopped;
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
			UpdateButtons();
		}

		/// <summary>
		/// The routine is named after its file.
		/// </summary>
		private void SaveClick(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = RoutineFilter;
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				string routineName = Path.GetFileNameWithoutExtension(dialog.FileName);
				try
				{
					RoutineManager.Instance.Save(dialog.FileName, routineName);
					Text = "Routine - " + routineName;
				}
				catch (Exception ex)
				{
					ShowError(ex);
				}
			}
		}

		/// <summary>
		/// Loading clears every row first; a file without segments adds none, so the rows are
		/// drawn again at the end.
		/// </summary>
		private void LoadClick(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = RoutineFilter;
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				try
				{
					RoutineManager.Instance.Load(dialog.FileName);
					Text = "Routine - " + RoutineManager.Instance.RoutineName;
				}
				catch (Exception ex)
				{
					ShowError(ex);
				}
				RoutineManager.Instance.SegmentModified();
			}
		}
		#endregion

		#region Routine Manager Events
		/// <summary>
		/// Raised on the routine manager's timer thread as well as on this one.
		/// </summary>
		private void CountdownChanged(string timeRemaining)
		{
			countdown = timeRemaining;
			this.InvokeIfRequired(delegate { countdownLabel.Text = timeRemaining; });
		}

		/// <summary>
		/// Raised each time the routine manager stops a channel, also when a variable flow rate
		/// segment ends while later segments are still to come. The routine is over only when no
		/// channel runs and no time is left.
		/// </summary>
		private void RoutineEnded()
		{
			if (countdown != Common.FormatTimeMilliseconds(0))
			{
				return;
			}
			foreach (Pump pump in RoutineManager.Instance.Pumps)
			{
				foreach (Channel channel in pump.Channels)
				{
					if (channel.Started)
					{
						return;
					}
				}
			}

			this.InvokeIfRequired(delegate
			{
				RoutineManager.Instance.RunState = RunState.Stopped;
				UpdateButtons();
			});
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Segments can be changed, saved and loaded only while the routine is stopped, as the
		/// segment viewer allows editing only then.
		/// </summary>
		private void UpdateButtons()
		{
			RunState runState = RoutineManager.Instance.RunState;
			startButton.Enabled = runState != RunState.Running;
			pauseButton.Enabled = runState == RunState.Running;
			stopButton.Enabled = runState != RunState.Stopped;
			loadButton.Enabled = runState == RunState.Stopped;
			saveButton.Enabled = runState == RunState.Stopped;
		}

		private void ShowError(Exception e)
		{
			MessageBox.Show(this, RoutineSegment.FormatException(e), ResourceManager.GetString("OperationExceptionCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// The window's handlers, and the segment viewer's, leave the routine manager. Then a
		/// running or paused routine stops, as it does when the main window closes, since the
		/// window opened again makes the routine's rows anew; with no routine running, channels
		/// started from the other screens go on.
		/// </summary>
		private void RoutineWindowFormClosed(object sender, FormClosedEventArgs e)
		{
			RoutineManager.Instance.CountdownChanged -= CountdownChanged;
			RoutineManager.Instance.RoutineEnded -= RoutineEnded;
			RoutineManager.Instance.SegmentChanged -= segmentViewer.SegmentChangedHandler;
			if (RoutineManager.Instance.RunState != RunState.Stopped)
			{
				RoutineManager.Instance.Stop();
				RoutineManager.Instance.RunState = RunState.Stopped;
			}
		}

		private void InitializeComponent()
		{
			toolStrip = new ToolStrip();
			loadButton = new ToolStripButton("&Load...", null, LoadClick);
			saveButton = new ToolStripButton("&Save...", null, SaveClick);
			startButton = new ToolStripButton("S&tart", null, StartClick);
			pauseButton = new ToolStripButton("&Pause", null, PauseClick);
			stopButton = new ToolStripButton("St&op", null, StopClick);
			countdownLabel = new ToolStripLabel();
			host = new ElementHost();
			SuspendLayout();

			toolStrip.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip.Items.AddRange(new ToolStripItem[]
			{
				loadButton, saveButton, new ToolStripSeparator(), startButton, pauseButton, stopButton,
				new ToolStripSeparator(), countdownLabel
			});

			host.Dock = DockStyle.Fill;

			Controls.Add(host);
			Controls.Add(toolStrip);
			ClientSize = new System.Drawing.Size(900, 400);
			StartPosition = FormStartPosition.CenterParent;
			Text = "Routine";
			FormClosed += RoutineWindowFormClosed;
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}

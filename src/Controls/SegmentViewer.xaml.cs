/*
 * Shows a view model's segment rows as a vertical stack of grid rows and passes their new-segment
 * and edit requests to its own subscribers. The constructor builds the view model from the channel
 * routines that RoutineManager creates, draws the rows, and subscribes to SegmentChanged. Zoom,
 * scroll and combo-box changes each update or reuse the view model and then rebuild every row.
 * Requests from rows go out only while the routine manager's run state is Stopped.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

namespace Calbedor.Cydevio.PumpControl.Controls
{
	/// <summary>
	/// Interaction logic for SegmentViewer.xaml
	/// </summary>
	public partial class SegmentViewer : UserControl
	{
		public delegate void EditSegHandler(Segment segment);

        public delegate void NewSegHandler(SegmentGridRowData rowData);

		public event NewSegHandler NewSegment;

		public event EditSegHandler EditSegment;

		public SegmentViewerViewModel viewModel;

		public SegmentViewer()
		{
			this.InitializeComponent();
			this.scrollBar.ViewportSize = 300.0;
			this.viewModel = new SegmentViewerViewModel();
			this.viewModel.ChannelData = RoutineManager.Instance.CreateChannelRoutines();
			DrawRows(this.viewModel.rowData);
			base.DataContext = this.viewModel;
			RoutineManager.Instance.SegmentChanged += new RoutineManager.SegmentChangedHandler(SegmentChangedHandler);
		}
        
		public void SegmentChangedHandler()
		{
			DrawRows(this.viewModel.rowData);
		}

        public void DrawRows(List<SegmentGridRowData> rows)
        {
			// Each redraw discards all row controls and builds new ones, so every row reflects the
			// current rowData.
			ViewPanel.Children.Clear();

			var rowIndex = 0;

			SegmentGridRow segGridRow;

			foreach (var rowData in rows)
			{
				segGridRow = new SegmentGridRow(rowData, viewModel);
				segGridRow.NewSegment += this.NewSegmentHandler;
				segGridRow.EditSegment += this.EditSegmentHandler;

				segGridRow.RowBorder.SnapsToDevicePixels = true;

				// Only the last row gets a bottom edge, so neighbours share one line; with 3 rows,
				// indices 0 and 1 get (1,1,1,0) and index 2 gets (1,1,1,1).
				if (rowIndex == rows.Count - 1)
					segGridRow.RowBorder.BorderThickness = new Thickness(1, 1, 1, 1);
				else
					segGridRow.RowBorder.BorderThickness = new Thickness(1, 1, 1, 0);

				ViewPanel.Children.Add(segGridRow);
				rowIndex++;
			}
        }

		#region Event Handlers

		private void ZoomIn_Click(object sender, RoutedEventArgs e)
		{
			this.viewModel.ZoomIn();
			DrawRows(this.viewModel.rowData);
		}

		private void ZoomOut_Click(object sender, RoutedEventArgs e)
		{
			this.viewModel.ZoomOut();
			DrawRows(this.viewModel.rowData);
		}

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
			var scrollBar = (ScrollBar)sender;

			// The view model updates rowData from the scroll position before the redraw reads it.
			this.viewModel.Scroll(scrollBar.Value);
            DrawRows(this.viewModel.rowData);
        }

		private void IntervalsCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Redraws from rowData as it stands; this handler does not pass the selection to the
			// view model.
			DrawRows(this.viewModel.rowData);
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DrawRows(this.viewModel.rowData);
		}

		#endregion

		/// <summary>
		/// This event method will throw our NewSegment NewSegHandler
		/// </summary>
		public void NewSegmentHandler(SegmentGridRowData rowData)
		{
			// When the run state is not Stopped, the request is dropped without notice.
			if (RoutineManager.Instance.RunState == Enumerators.RunState.Stopped)
				this.NewSegment(rowData);
		}

		/// <summary>
		/// This event method will throw our EditSegment EditSegHandler
		/// </summary>
		public void EditSegmentHandler(Segment segment)
		{
			if (RoutineManager.Instance.RunState == Enumerators.RunState.Stopped)
				this.EditSegment(segment);
		}
	}
}

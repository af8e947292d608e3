using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Calbedor.Cydevio.PumpControl.Controls
{
    /// <summary>
    /// A row showing the segments of a pump for the home screen
    /// </summary>
    public partial class SegmentGridRow
    {
        /// <summary>
        /// Must equal the Width of SegmentViewGrid in the XAML, or segment positions and the time
        /// line will not line up with the grid.
        /// </summary>
        public const double ROW_WIDTH = 700; // the pixel width of a row of segments

        private SegmentViewerViewModel viewModel;

        public delegate void NewSegmentHandler(SegmentGridRowData rowData);
        public event NewSegmentHandler NewSegment; // passes up a request for a new segment

        public delegate void EditSegmentHandler(Segment segment);
        public event EditSegmentHandler EditSegment; // passes up a segment we wish to edit

        /// <summary>
        /// Construct a new segment grid row
        /// </summary>
        /// <param name="rowData">data about the pump</param>
        /// <param name="viewModel">the view model</param>
        public SegmentGridRow(SegmentGridRowData rowData, SegmentViewerViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;

            // The row listens to the singleton only while it is shown, so the rows that a redraw
            // discards are released and no longer updated.
            Loaded += delegate { RoutineManager.Instance.TimeElapsedChanged += this.TimeElapsedChanged; };
            Unloaded += delegate { RoutineManager.Instance.TimeElapsedChanged -= this.TimeElapsedChanged; };

            // create the pump label
            TextBlock labelTextBlock = new TextBlock();
            labelTextBlock.Style = (Style)FindResource("TextBlockStyle");
            if (rowData.IsPump)
            {
                labelTextBlock.Text = rowData.Name;
            }
            else
            {
                // The leading spaces make a non-pump label a different width from a pump label.
                labelTextBlock.Text = "  " + rowData.Name; // a bodge to make the column narrower
            }

            Grid.SetColumn(labelTextBlock, 0);
            RowGrid.Children.Add(labelTextBlock);

            if (!rowData.IsPump)
            {
                // allow addition
                Button newButton = new Button();
                newButton.DataContext = rowData;
                newButton.Click += this.New_Segment_Click;
                newButton.Style = (Style)FindResource("ButtonStyle");

                TextBlock buttonTextBlock = new TextBlock();
                buttonTextBlock.Text = "New";
                newButton.Content = buttonTextBlock;

                Grid.SetColumn(newButton, 1);
                RowGrid.Children.Add(newButton);

                // create each segment
                foreach (Segment segment in rowData.Segments)
                {
                    Button segmentButton = new Button();
                    segmentButton.DataContext = segment;
                    segmentButton.Click += Segment_Click;
                    segmentButton.Style = (Style)FindResource("SegmentStyle");

                    // Start and end times are treated as percentages of the row, so a segment from
                    // 20 to 35 sits 140 pixels in and is 105 pixels wide.
                    segmentButton.Margin = new Thickness(segment.StartTime * SegmentGridRow.ROW_WIDTH / 100, 6, 0, 6);
                    segmentButton.Width = (segment.EndTime - segment.StartTime) * SegmentGridRow.ROW_WIDTH / 100;
                    segmentButton.HorizontalAlignment = HorizontalAlignment.Left;

                    Grid.SetColumn(segmentButton, 0);
                    // Spanning all ten columns lets the left margin place the segment anywhere
                    // along the row instead of inside one column.
                    Grid.SetColumnSpan(segmentButton, 10);
                    SegmentViewGrid.Children.Add(segmentButton);
                }
            }
        }

        private double TimeElapsed
        {
            get;
            set;
        }

        private void Segment_Click(object sender, RoutedEventArgs e)
        {
            // pass up event
            Button button = (Button)sender;
            Segment segment = (Segment)button.DataContext;
            // Throws if nothing has subscribed to EditSegment.
            this.EditSegment(segment);
        }

        private void New_Segment_Click(object sender, RoutedEventArgs e)
        {
            // pass up event
            Button button = (Button)sender;
            SegmentGridRowData rowData = (SegmentGridRowData)button.DataContext;
            // Throws if nothing has subscribed to NewSegment.
            this.NewSegment(rowData);
        }

        private void TimeElapsedChanged(long timeElapsed)
        {
            TimeElapsed = timeElapsed;
            TimeChanged();
        }

        public delegate void TimeChanger();

        private void TimeChanged()
        {
            // this method changes the time
            // if it cannot (because we are in a different thread)
            // then it calls itself in the application thread
            if (SegmentViewGrid.Dispatcher.CheckAccess())
            {
                // we are in the application thread
                SegmentViewGrid.Children.Remove(CurrentTimePath);
                // Elapsed time arrives in milliseconds.
                double timeSeconds = TimeElapsed / 1000.0;
                double timeDelta = 10 * viewModel.SecondsPerColumn;
                // Ten columns span 10 * SecondsPerColumn seconds; with 6 seconds per column and
                // ViewStart 30, 45 seconds elapsed gives (45 - 30) * 700 / 60 = 175 pixels.
                CurrentTimePath = GetCurrentTimeLine((timeSeconds - viewModel.ViewStart) * ROW_WIDTH / timeDelta);
                SegmentViewGrid.Children.Add(CurrentTimePath);
            }
            else
            {
                // we are not in the application thread; the call is queued, so the routine timer
                // never waits for the UI thread, which may be waiting for the timer in Stop or Pause
                SegmentViewGrid.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new TimeChanger(this.TimeChanged));
            }
        }

        private Path CurrentTimePath
        {
            get;
            set;
        }

        private Path GetCurrentTimeLine(double currentTime)
        {
            // create the line shape
            var geometry = new StreamGeometry();
            StreamGeometryContext context = geometry.Open();
            context.BeginFigure(new Point(currentTime, 0), true, true);
            // The end Y of 32 matches the Height of SegmentViewGrid, so the line spans the full
            // row.
            context.LineTo(new Point(currentTime, 32), true, true);
            context.Close();

            Path path = new Path();
            path.Data = geometry;
            path.Stroke = new SolidColorBrush(Colors.Red);

            path.StrokeThickness = 1;
            // Snapping keeps the one-pixel line sharp instead of blurred across two pixels.
            path.SnapsToDevicePixels = true;

            Grid.SetColumn(path, 0);
            Grid.SetColumnSpan(path, 10);
            return path;
        }
    }
}

/*
 * Backs a ten-column timeline grid that draws each non-pump channel's repeating run cycles as bars
 * positioned in percent of the visible width. The rowData getter pulls routines from
 * RoutineManager, recomputes the total run length, builds the rows and then raises notifications
 * for the zoom buttons, headings and scroll length. Zoom is held as an index into ZoomLevels and
 * can change two ways: ZoomIn/ZoomOut step the index and derive units and interval, while the
 * SelectedUnits/SelectedInterval setters derive SecondsPerColumn and the index. Most property
 * setters only raise PropertyChanged, and their getters recompute the value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Calbedor.Cydevio.PumpControl
{
    public class SegmentViewerViewModel : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Starts at 10 seconds per column, and zoomLevelIndex 2 matches it because ZoomLevels[2]
        /// is 10.
        /// </summary>
        public SegmentViewerViewModel()
        {
            ChannelData = new List<ChannelRoutine>();
            ViewStart = 0;
            SecondsPerColumn = DEFAULT_INTERVAL;
            zoomLevelIndex = 2;
            selectedUnits = "Seconds";
            selectedInterval = DEFAULT_INTERVAL;
        }
        
        /// <summary>
        /// Chains to the default constructor first, so only ChannelData differs, and the rowData
        /// getter replaces ChannelData with RoutineManager.Instance.Routines on each read.
        /// </summary>
        public SegmentViewerViewModel(List<ChannelRoutine> channelData)
            : this()
        {
            ChannelData = channelData;           
        }
        #endregion

        #region Properties
        public int SecondsPerColumn { get; set; }
        
        public int TotalSeconds { get; set; }
        
        public int ViewStart { get; set; }
        
        public int CurrentPosition { get; set; }

        public const double NUMBER_OF_COLUMNS = 10.0;

        /// <summary>
        /// Visible span in seconds subtracted from totalRunLength and rounded up, e.g. a 250 s run
        /// at 10 s per column gives 250 - 100 = 150; totalRunLength is refreshed only when rowData
        /// is read.
        /// </summary>
        public int ScrollLength
        {
            get
            {
                double scrollVal = NUMBER_OF_COLUMNS * SecondsPerColumn;
                return (int)Math.Ceiling(totalRunLength - scrollVal);
            }
            set
            {
                OnPropertyChanged("ScrollLength");
            }
        }

        public int ScrollInterval
        {
            get
            {
                return SecondsPerColumn;
            }
            set
            {
                OnPropertyChanged("ScrollInterval");
            }
        }

        public bool ZoomInEnabled
        {
            get
            {
                return CheckZoomInEnabled();
            }
            set
            {
                OnPropertyChanged("ZoomInEnabled");
            }
        }

        public bool ZoomOutEnabled
        {
            get
            {
                return CheckZoomOutEnabled();
            }
            set
            {
                OnPropertyChanged("ZoomOutEnabled");
            }
        }

        public string[] ColumnHeadings
        {
            get
            {
                return CreateColumnHeadings();
            }
            set
            {
                OnPropertyChanged("ColumnHeadings");
            }
        }

        /// <summary>
        /// Any units string other than "Minutes" or "Hours" falls back to the seconds list.
        /// </summary>
        public int[] Intervals
        {
            get
            {
                if (selectedUnits == "Minutes")
                {
                    return MinutesIntervals;
                }
                else if (selectedUnits == "Hours")
                {
                    return HoursIntervals;
                }
                return SecondsIntervals;                
            }
            set 
            {
                OnPropertyChanged("Intervals");
            }
        }

        public int SelectedInterval
        {
            get
            {
                return selectedInterval;
            }
            set
            {
                selectedInterval = value;
                OnPropertyChanged("SelectedInterval");
                ChangeZoomLevel();                
                OnPropertyChanged("ColumnHeadings");
            }
        }

        public string[] Units
        {
            get
            {
                string[] units = {"Seconds", "Minutes", "Hours"};
                return units;
            }
            set
            {
                OnPropertyChanged("Units");
            }
        }

        /// <summary>
        /// The interval is reset to 1 because 1 appears in every interval list, so the selection
        /// stays valid after the list is swapped.
        /// </summary>
        public string SelectedUnits
        {
            get
            {
                return selectedUnits;
            }
            set
            {
                selectedUnits = value;
                selectedInterval = 1;
                OnPropertyChanged("SelectedUnits");
                OnPropertyChanged("Intervals");
                OnPropertyChanged("SelectedInterval");
                ChangeZoomLevel();                
                OnPropertyChanged("ColumnHeadings");
            }
        }

        public List<ChannelRoutine> ChannelData { get; set; }

        private int[] SecondsIntervals = new int[] { 1, 5, 10, 15, 30 };
        private int[] MinutesIntervals = new int[] { 1, 5, 10, 15, 30 };
        private int[] HoursIntervals = new int[] { 1, 2, 4, 8, 12, 24 };

        /// <summary>
        /// Indexed by zoomLevelIndex in step with ZoomLevels, giving the column step in the
        /// displayed unit, e.g. index 6 is 300 seconds and is shown as 5 (minutes).
        /// </summary>
        private int[] ZoomHeadings = new int[] 
        { 
            1, 5, 10, 15, 30, 
            1, 5, 10, 15, 30,
            1, 2, 4, 8, 12, 24
        };

        private int[] ZoomLevels = new int[]                    
        { 
            // number of seconds represented by each zoom level
            1, 5, 10, 15, 30, 
            60, 300, 600, 900, 1800, 3600,
            7200, 14400, 28800, 43200, 86400          
        };

        /// <summary>
        /// Positions are percentages: colWidth is percent per second, so at 10 s per column the
        /// width is 100 s and colWidth is 1.0.
        /// </summary>
        public List<SegmentGridRowData> rowData
        {
            get
            {
                ChannelData = RoutineManager.Instance.Routines;

                List<SegmentGridRowData> localRowData = new List<SegmentGridRowData>();

                SegmentGridRowData row;
                Segment segment;


                double startTime;
                double endTime;

                double pauseLength;

                // calculate width of viewing area
                double width = NUMBER_OF_COLUMNS * SecondsPerColumn;

                // calculate column width in percent
                double colWidth = 100 / width;

                // calculate scroll length using rowData
                totalRunLength = calculateTotalRunLength(ChannelData);

                // Pump channels still get a row, just one without segments.
                foreach (ChannelRoutine cr in ChannelData)
                {
                    row = new SegmentGridRowData();
                    row.Name = cr.Name;
                    row.Channel = cr;

                    if (!cr.IsPump)
                    {
                        foreach (ChannelRoutineSegment crs in cr.Segments)
                        {
                            // pauseLength is the full run-plus-pause period in percent; cycle i
                            // starts i periods after StartTime, shifted left by ViewStart. Example
                            // at colWidth 1.0 and ViewStart 20: StartTime 30, RunTime 5, PauseTime
                            // 5, cycle 1 spans 20 to 25.
                            for (int i = 0; i < crs.Cycles; i++)
                            {
                                // length of segment (len)
                                pauseLength = (crs.RunTime + crs.PauseTime) * colWidth;

                                // calculate start time in current view
                                startTime = crs.StartTime * colWidth + (i * pauseLength) - ViewStart * colWidth;

                                // calculate end time in current view
                                endTime = startTime + crs.RunTime * colWidth; 

                                // if start or end time is visible, add to grid view
                                if (endTime > 0 && startTime < width * colWidth)
                                {
                                    // The test keeps partly visible cycles (width * colWidth is
                                    // always 100), so stored start and end values can fall below 0
                                    // or above 100.
                                    segment = new Segment(startTime, endTime, crs, cr);                                    
                                    
                                    // add segment
                                    row.Segments.Add(segment);
                                }
                            }
                        }
                    }

                    // add row (there will be an empty row for pump channels)
                    localRowData.Add(row);
                }

                // check if zoom in / out buttons are enabled
                ZoomInEnabled = CheckZoomInEnabled();
                ZoomOutEnabled = CheckZoomOutEnabled();

                // create column headings
                ColumnHeadings = CreateColumnHeadings();

                // update scroll bar
                OnPropertyChanged("ScrollLength");

                return localRowData;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Latest end over all non-pump segments, counting the trailing pause of the last cycle,
        /// e.g. StartTime 30, Cycles 3, RunTime 5, PauseTime 5 ends at 60; with no such segments it
        /// returns 0.
        /// </summary>
        private double calculateTotalRunLength(List<ChannelRoutine> channels)
        {
            double maxLength = 0;
            double endTime = 0;

            foreach (ChannelRoutine cr in channels)
            {
                if (!cr.IsPump)
                {
                    foreach (ChannelRoutineSegment crs in cr.Segments)
                    {
                        // calculate end time of last segment here
                        endTime = crs.StartTime + (crs.Cycles * (crs.RunTime + crs.PauseTime));
                        if (endTime > maxLength)
                        {
                            maxLength = endTime;
                        }
                    }
                }
            }
            return maxLength;
        }

        /// <summary>
        /// Snaps the position down to a whole column, e.g. 47 at 10 s per column gives ViewStart
        /// 40.
        /// </summary>
        public void Scroll(double position)
        {
            
            ViewStart = SecondsPerColumn * (int)(position / SecondsPerColumn);
        }

        /// <summary>
        /// Converts the chosen unit and interval to seconds and finds its index in ZoomLevels, e.g.
        /// Minutes with 15 gives 900, which is index 8; every entry of the three interval lists
        /// appears in ZoomLevels.
        /// </summary>
        private void ChangeZoomLevel()
        {            
            if (selectedUnits == "Hours")
            {
                SecondsPerColumn = selectedInterval * 3600;                
                zoomLevelIndex = Array.IndexOf(ZoomLevels, SecondsPerColumn);
            }
            else if (selectedUnits == "Minutes")
            {
                // update SecondsPerColumn based on new selected values
                SecondsPerColumn = selectedInterval * 60;
                zoomLevelIndex = Array.IndexOf(ZoomLevels, SecondsPerColumn);
            }
            else
            {
                SecondsPerColumn = selectedInterval;                
                zoomLevelIndex = Array.IndexOf(ZoomLevels, SecondsPerColumn);
            }

            ColumnHeadings = CreateColumnHeadings();
        }

        /// <summary>
        /// Reverse of ChangeZoomLevel, e.g. 7200 s becomes Hours with 2; it writes the backing
        /// fields directly so the public setters do not run ChangeZoomLevel again, and then only
        /// raises notifications.
        /// </summary>
        private void SetIntervalsUnits()
        {
            if (SecondsPerColumn >= 3600)
            {
                selectedUnits = "Hours";   
                selectedInterval = SecondsPerColumn / 3600;
            }
            else if (SecondsPerColumn >= 60)
            {
                selectedUnits = "Minutes";                
                selectedInterval = SecondsPerColumn / 60;
            }
            else
            {
                selectedUnits = "Seconds";                
                selectedInterval = SecondsPerColumn;
            }
            OnPropertyChanged("SelectedUnits");
            OnPropertyChanged("SelectedInterval");
            OnPropertyChanged("Intervals");
        }

        /// <summary>
        /// Moves to a finer zoom, clamped at index 0 (1 second per column).
        /// </summary>
        public void ZoomIn()
        {
            zoomLevelIndex--;
            
            // can't go lower than the lowest zoom level
            if (zoomLevelIndex < 0)
            {
                zoomLevelIndex = 0;
            }

            // change zoom
            SecondsPerColumn = ZoomLevels[zoomLevelIndex];

            SetIntervalsUnits();
        }

        /// <summary>
        /// Moves one level coarser, e.g. index 4 (30 s) to index 5 (60 s), which SetIntervalsUnits
        /// shows as 1 Minute.
        /// </summary>
        public void ZoomOut()
        {
            zoomLevelIndex++;
                        
            SecondsPerColumn = ZoomLevels[zoomLevelIndex];

            SetIntervalsUnits();
        }

        private bool CheckZoomInEnabled()
        {
            return !(zoomLevelIndex == 0);
        }

        /// <summary>
        /// True while a coarser level exists above the current index in ZoomLevels.
        /// </summary>
        private bool CheckZoomOutEnabled()
        {
            return zoomLevelIndex < ZoomLevels.Length - 1;
        }

        /// <summary>
        /// The divisor is seconds per displayed unit (1, 60 or 3600), so the start is shown in that
        /// unit. Example: 300 s per column, step 5, ViewStart 900 gives start 15 and headings from
        /// "15-20" through "60-65".
        /// </summary>
        private string[] CreateColumnHeadings()
        {
            // create heading for current view
            string[] colHeadings = new string[10];
            // ViewStart is in seconds; it is shown in the displayed unit, as the column step is.
            int viewStart = ViewStart / (SecondsPerColumn / ZoomHeadings[this.zoomLevelIndex]);
            int columnStart = viewStart;
            int columnEnd;

            for (int i = 0; i < 10; i++)
            {
                // Each end is measured from the view start rather than from the previous end, and
                // becomes the next column's start.
                columnEnd = ((i + 1) * ZoomHeadings[this.zoomLevelIndex]) + viewStart ;
                
                colHeadings[i] = columnStart.ToString() + "-" + columnEnd.ToString();
                columnStart = columnEnd;
            }            
            return colHeadings;
        }
        #endregion

        #region Events
        #region Property Changed

        // Declare the event 
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        /// <summary>
        /// The event starts with an empty delegate, so invoking it needs no null check when nothing
        /// is subscribed.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            PropertyChanged(this,
                new PropertyChangedEventArgs(property));
        }
        #endregion
        #endregion

        #region Variables
        private string selectedUnits;
        private int selectedInterval;
        private int zoomLevelIndex;
        /// <summary>
        /// Latest end time in seconds, set by the rowData getter and read by ScrollLength.
        /// </summary>
        private double totalRunLength;
        private const int DEFAULT_INTERVAL = 10;
        #endregion

    }
}

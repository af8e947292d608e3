using System;
using System.Windows.Forms;
using static Calbedor.Cydevio.PumpControl.Comm.Enumerators;
using static Calbedor.Cydevio.PumpControl.Enumerators;
using Calbedor.Cydevio.PumpControl.Utility;
using System.Timers;
using System.Collections.Generic;

namespace Calbedor.Cydevio.PumpControl
{
    /// <summary>
    /// Manager for pumping routines. Used to blanket commands to the channels
    /// that will affect the performing of routines or pumping on all channels for
    /// that routine.
    /// 
    /// Routines are saved and loaded from files using the RoutineManager.
    /// </summary>
    public class RoutineManager : IDisposable
    {
        #region Singleton
        /// <summary>
        /// The instance is created eagerly when the type is first used, so the timer exists before
        /// any routine starts.
        /// </summary>
        private static readonly RoutineManager _instance = new RoutineManager();
        #endregion

        #region Counters
        private long elapsedTime;
        private long timeRemaining;
        private long previousTime;
        private System.Timers.Timer timer;
        // Held by a timer tick and by Stop and Pause, so they never change the counters at once.
        private readonly object tickLock = new object();
        #endregion

        #region Events
        public event SegmentChangedHandler SegmentChanged;
        public event TimeElapsedChangedHandler TimeElapsedChanged;
        public event CountdownHandler CountdownChanged;
        public event RoutineEventHandler RoutineEnded;

        public delegate void SegmentChangedHandler();
        public delegate void TimeElapsedChangedHandler(long timeElapsed);
        public delegate void CountdownHandler(string timeRemaining);
        public delegate void RoutineEventHandler();
        #endregion

        #region Properties
        public static RoutineManager Instance
        {
            get { return _instance; }
        }

        public List<ChannelRoutine> Routines { get; set; }

        public List<Pump> Pumps { get; set; }

        public bool Resuming { get; set; }

        public string RoutineName { get; set; }

        public bool RoutineSaved { get; private set; }

        public RunState RunState { get; set; }
        #endregion

        #region IDisposable
        private bool disposed;
        ~RoutineManager()
        {
            Dispose(false);
            // Suppressing finalization from inside the finalizer has no effect; Dispose(false)
            // releases nothing.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                if (timer != null)
                {
                    timer.Elapsed -= TimerElapsed;
                    timer.Dispose();
                }
                timer = null;

                disposed = true;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Instantiates a RoutineManager and clears all the values to
        /// defaults.
        /// </summary>
        private RoutineManager()
        {
            Routines = new List<ChannelRoutine>();
            Resuming = false;
            RoutineName = string.Empty;
            RoutineSaved = false;
            RunState = RunState.Stopped;

            timer = new System.Timers.Timer(50);
            timer.Elapsed += TimerElapsed;
            // The static instance already keeps the timer reachable; this call only covers the
            // constructor body.
            GC.KeepAlive(timer);
        }
        #endregion

        #region Public Methods
        public void SegmentModified()
        {
            if (SegmentChanged != null)
                SegmentChanged();
        }

        /// <summary>
        /// Create the list of channels that need to be included in a routine.
        /// These channels will be used to represent the row header and contain
        /// the segments which will be the data in the cells.
        /// </summary>
        public List<ChannelRoutine> CreateChannelRoutines()
        {
            // Each pump gets a header row followed by one row per channel, in pump order. Load and
            // the routine loops rely on this order and on the IsPump flag.
            Routines.Clear();

            foreach (Pump pump in Pumps)
            {
                Routines.Add(new ChannelRoutine(pump.Name));

                foreach (Channel channel in pump.Channels)
                {
                    Routines.Add(new ChannelRoutine(channel));
                }
            }
            return Routines;
        }

        /// <summary>
        /// Calculates the total length of time needed to complete the routine.
        /// </summary>
        public double CalculateTotalTime()
        {
            double maxTime = 0;
            double totalTime = 0;

            foreach (ChannelRoutine row in Routines)
            {
                foreach (ChannelRoutineSegment segment in row.Segments)
                {
                    // Each segment ends at StartTime + Cycles × (RunTime + PauseTime) seconds. For
                    // example, starting at 10 s with 3 cycles of 20 s run and 5 s pause ends at 85
                    // s. The routine lasts as long as its latest segment.
                    totalTime = (segment.StartTime + (segment.Cycles * (segment.RunTime + segment.PauseTime)));
                    if (totalTime > maxTime)
                        maxTime = totalTime;
                }
            }
            return maxTime * 1000; //Time is now in ms.
        }

        /// <summary>
        /// Loads a routine from a file.
        /// </summary>
        public bool Load(string fileName)
        {
            bool success = true;
            fileName = (fileName ?? string.Empty).Trim();
            RoutineSaved = false;

            RoutineConfiguration config = new RoutineConfiguration();
            // The config returned by Deserialize replaces the one created above.
            config = config.Deserialize(fileName);

            RoutineName = config.RoutineName;

            //Clear the segments within the routines.
            Pump routinePump = null;
            // Existing segments are cleared first, so a loaded file replaces the routine instead
            // of merging with it.
            foreach (ChannelRoutine row in Routines)
            {
                row.Segments.Clear();
            }

            //Add the segments back.
            foreach (ChannelRoutineData rowData in config.Routines)
            {
                // A pump row sets the current pump for the channel rows that follow it. A missing
                // pump leaves it null, so those channel rows are skipped with only the warning
                // shown.
                if (rowData.IsPump)
                {
                    routinePump = null;
                    foreach (Pump pump in Pumps)
                    {
                        // There is no break, so if pump names repeat, the last pump with the
                        // matching name wins.
                        if (rowData.ChannelName == pump.Name)
                        {
                            routinePump = pump;
                        }
                    }

                    if (routinePump == null)
                    {
                        MessageBox.Show(string.Format(ResourceManager.GetString("PumpMissingWarning"), rowData.ChannelName),
                            ResourceManager.GetString("PumpMissingCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else
                {
                    foreach (ChannelRoutine row in Routines)
                    {
                        if (!row.IsPump && routinePump != null && row.Channel.Pump.Name == routinePump.Name && row.Channel.Number == rowData.ChannelNumber)
                        {
                            foreach (ChannelRoutineSegmentData segmentData in rowData.ChannelSegments)
                            {
                                ChannelRoutineSegment segment = new ChannelRoutineSegment(row.Channel)
                                {
                                    Mode = segmentData.Mode,
                                    StartTime = segmentData.StartTime,
                                    RunTime = segmentData.RunTime,
                                    Cycles = segmentData.Cycles,
                                    Direction = segmentData.Direction,
                                    FlowRateUnits = segmentData.FlowRateUnits,
                                    PauseTime = segmentData.PauseTime,
                                    StartingFlowRate = segmentData.StartingFlowRate,
                                    Volume = segmentData.Volume,
                                    VolumeUnits = segmentData.VolumeUnits,
                                    EndingFlowRate = segmentData.EndingFlowRate,
                                    VolumeOverTimeRunTime = segmentData.VolumeOverTimeRunTime
                                };

                                //Special handling for volume modes, the pump will be needed to set the run time of the segment.
                                if (segment.Mode == OperatingMode.VolumeMode || segment.Mode == OperatingMode.VolumePauseMode)
                                {
                                    // The files do not fix the run time for volume modes; it is
                                    // asked from the pump, which blocks about 200 ms for each
                                    // segment.
                                    segment.Manager.SendGetSegmentRunTimeMessage();
                                }
                                else if (segment.Mode == OperatingMode.VolumeOverTimeMode)
                                {
                                    // The flow rate is derived from volume over time before the
                                    // run time is asked, because the request sends the starting
                                    // flow rate.
                                    segment.SetFlowRateToVolumeOverTime();
                                    segment.Manager.SendGetSegmentRunTimeMessage();
                                }

                                 row.AddSegment(segment);
                            }

                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Saves a routine to a file.
        /// </summary>
        public bool Save(string fileName, string routineName)
        {
            bool success = false;
            RoutineSaved = false;
            fileName = (fileName ?? string.Empty).Trim();
            routineName = (routineName ?? string.Empty).Trim();

            List<ChannelRoutineData> rows = new List<ChannelRoutineData>();
            foreach (ChannelRoutine row in Routines)
            {
                rows.Add(row.Save());
            }

            RoutineConfiguration config = new RoutineConfiguration 
            {
                RoutineName = routineName, 
                Routines = rows.ToArray() 
            };
            success = config.Serialize(fileName);
            RoutineSaved = success;
            return success;
        }

        /// <summary>
        /// Start a routine.
        /// </summary>
        public void Start()
        {
            if (Resuming)
            {
                // On resume nothing is reset: the elapsed time and countdown carry on, and every
                // segment in the current time range is started again without resending its
                // settings.
                StartSegmentsInRange(Resuming);
            }
            else
            {
                ClearExceedErrors();

                foreach (ChannelRoutine row in Routines)
                {
                    //Skip the pump rows.
                    if (!row.IsPump)
                    {
                        foreach (ChannelRoutineSegment segment in row.Segments)
                        {
                            //Clear this so that we can use this variable in StartSegmentsInRange().
                            segment.AlreadyStarted = false;
                            // Only segments at time zero start now. Later ones are started by the
                            // timer once the elapsed time reaches their start.
                            if (segment.StartTime == 0)
                                StartSegment(row.Channel, segment, Resuming);
                        }
                    }
                }

                //Begin the countdown.
                timeRemaining = (int)Math.Ceiling(CalculateTotalTime());

                //Start the elapsed timer from 0.
                elapsedTime = 0;
            }

            //Set the initial countdown time.
            UpdateCountdown();

            // The clock reference is taken just before the timer starts, so time spent paused or
            // in setup is not counted.
            previousTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            timer.Start();
        }

        /// <summary>
        /// Start's a specific segment. 
        /// </summary>
        private void StartSegment(Channel channel, ChannelRoutineSegment s, bool resuming)
        {
            //Determines whether or not to ignore this segment in StartSegmentsInRange().
            s.AlreadyStarted = true;

            // A channel that is already pumping keeps its current segment; the segment is still
            // marked as started.
            if (!channel.Started)
            {
                channel.Mode = s.Mode;

                //Since we don't actually have a mode that corresponds to "Variable" flow rate, assume time or volume
                //for starting and change accordingly.
                if (channel.Mode == OperatingMode.VariableFlowRate)
                {
                    s.IsRunning = true;
                    // Variable flow starts in time mode. The rate is then changed every second by
                    // ChangeVariableSegmentsFlowRates.
                    channel.Mode = OperatingMode.TimeMode; //Doesn't matter time or volume since we don't need to transmit the volume.
                }

                channel.Direction = s.Direction;
                channel.Cycles = s.Cycles;
                channel.FlowRateUnits = s.FlowRateUnits;
                channel.PauseTime = s.PauseTime;
                channel.RunTime = s.RunTime;
                channel.FlowRate = s.StartingFlowRate;
                channel.Volume = s.Volume;
                channel.VolumeUnits = s.VolumeUnits;

                //volume over time
                if (s.Mode == OperatingMode.VolumeOverTimeMode)
                {
                    // In volume-over-time mode the channel runs for the segment's own run time
                    // instead of the derived one.
                    channel.RunTime = s.VolumeOverTimeRunTime;
                }

                if (!resuming) //If we are pausing, we don't need to re-transmit these commands.
                    channel.SetPumpingCommands();

                channel.Start();
            }
        }

        /// <summary>
        /// Does a temporary pump stop if there is an "Exceed" error (this is
        /// not the same as the "Stalled" error). For instance, if the flow rate
        /// is set too low, performing a routine will stop the pump and put up an
        /// "Exceed" error.
        /// </summary>
        private void ClearExceedErrors()
        {
            foreach (ChannelRoutine row in Routines)
            {
                if (!row.IsPump)
                {
                    row.Channel.ExceedError = false;
                }
            }
        }

        #region Segment Start Methods
        /// <summary>
        /// Starts segments that are in a range. To be called by the elapsed timer. Will check to
        /// see if the segment has already "started" or not. If so, this will ignore it. This
        /// is done by setting the AlreadyStarted flag before calling.
        /// </summary>
        private void StartSegmentsInRange(bool resuming)
        {
            long start, end;

            foreach (ChannelRoutine row in Routines)
            {
                if (!row.IsPump && !row.Channel.Started)
                {
                    foreach (ChannelRoutineSegment segment in row.Segments)
                    {
                        //Don't want to not start segments that this function can't handle on it's own.
                        if (!segment.AlreadyStarted || resuming)
                        {
                            // The start is rounded down and the end rounded up to whole seconds in
                            // milliseconds, so a segment from 2.4 s to 5.1 s counts as active from
                            // 2000 ms to 6000 ms.
                            start = (long)(Math.Floor(segment.StartTime)) * 1000;
                            end = (long)(Math.Ceiling(segment.EndTime)) * 1000;

                            //Check to see if we are in the mathematical range of the segment.
                            if (elapsedTime >= start && elapsedTime <= end && !row.Channel.ExceedError)
                            {
                                StartSegment(row.Channel, segment, resuming);
                            }
                        }
                    }
                }
            }
        }

        private void ChangeVariableSegmentsFlowRates()
        {
            foreach (ChannelRoutine row in Routines)
            {
                if (!row.IsPump)
                {
                    foreach (ChannelRoutineSegment segment in row.Segments)
                    {
                        if (segment.Mode == OperatingMode.VariableFlowRate && segment.IsRunning)
                        {
                            // The flow rate for a variable segment is recomputed from the elapsed
                            // milliseconds.
                            row.Channel.SetFlowRate(segment.GetVariableFlowRate(elapsedTime));
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Pause a routine.
        /// </summary>
        public void Pause()
        {
            lock (tickLock)
            {
                //Since we are actually pausing and not resuming, set the flag.
                Resuming = true;

                //Stop the timer.
                timer.Stop();

                //Send the command to pause pumping.
                foreach (Pump pump in Pumps)
                {
                    // Only the pumps are paused here; RunState is left to the caller.
                    pump.Pause();
                }
            }
        }

        /// <summary>
        /// Stop a routine.
        /// </summary>
        public void Stop()
        {
            lock (tickLock)
            {
                //Set the time to zero before the actual stop - otherwise we
                //may get another stop command from the counter.
                timeRemaining = 0;

                //Stop the timer.
                timer.Stop();

                //Reset our pause flag.
                Resuming = false;

                //Set the elapsed time to zero.
                elapsedTime = 0;

                //Tell anyone who is watching to update.
                if (TimeElapsedChanged != null)
                    TimeElapsedChanged(elapsedTime);

                UpdateCountdown();

                //Stop all the channels in use.
                foreach (ChannelRoutine row in Routines)
                {
                    if (!row.IsPump)
                    {
                        // StopChannel raises RoutineEnded once for each channel, not once for the
                        // routine.
                        StopChannel(row.Channel);
                    }
                }
            }
        }

        private void StopVariableSegments()
        {
            long end;

            foreach (ChannelRoutine row in Routines)
            {
                if (!row.IsPump)
                {
                    foreach (ChannelRoutineSegment segment in row.Segments)
                    {
                        if (segment.Mode == OperatingMode.VariableFlowRate && segment.IsRunning)
                        {
                            end = (long)(Math.Ceiling(segment.EndTime)) * 1000;
                            // A variable segment has no end condition of its own on the pump, so
                            // it is stopped here once its rounded-up end time passes.
                            if (elapsedTime >= end)
                            {
                                StopChannel(row.Channel);
                                segment.IsRunning = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops a given channel by sending it a stop command.
        /// </summary>
        private void StopChannel(Channel channel)
        {
            channel.Stop();

            //Let anyone who is listening know that a channel has stopped.
            if (RoutineEnded != null)
                RoutineEnded();
        }

        /// <summary>
        /// Checks to see if all the channels are stopped.
        /// </summary>
        private bool HaveAllChannelsStopped()
        {
            foreach (Pump pump in Pumps)
            {
                foreach (Channel channel in pump.Channels)
                {
                    if (channel.Started)
                        return false;
                }
            }
            return true;
        }
        #endregion

        #region Utility Methods
        #region Timer Methods
        /// <summary>
        /// Timer handler. Handles starting, stopping and data update notifcation 
        /// with the use of EventHandlers.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that overlaps another tick, Stop or Pause is skipped; the next one catches up
            // from the wall clock. One that runs after Stop or Pause finds the timer stopped.
            if (!System.Threading.Monitor.TryEnter(tickLock))
                return;
            try
            {
                if (!timer.Enabled)
                    return;

                long currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                long previousElapsedTime = elapsedTime;

                // Time is taken from the wall clock rather than by counting 50 ms ticks, so late timer
                // callbacks do not slow the clock. A change to the system clock shifts it.
                elapsedTime += (currentTime - previousTime);
                timeRemaining -= (currentTime - previousTime);

                previousTime = currentTime;

                //Update the elapsed time event.
                if (TimeElapsedChanged != null)
                    TimeElapsedChanged(elapsedTime);
                UpdateCountdown();

                //If the time has run out.
                if (timeRemaining <= 0)
                {
                    //If the timers have run out of time but nothings been stopped/completed, stop it.
                    timeRemaining = 0;
                    //All the channels must have stopped (through routine end conditions).
                    if (HaveAllChannelsStopped())
                    {
                        Stop();
                    }
                }
                else if (RunState == RunState.Running)
                {
                    //Start / Stop segments that are in their time range (if required)
                    StartSegmentsInRange(false);
                    //Change the flow rates of any variable segments.
                    if ((elapsedTime / 1000) > (previousElapsedTime / 1000))
                    {
                        ChangeVariableSegmentsFlowRates();
                    }
                    //Stop any channels that may have finished. 
                    StopVariableSegments();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(tickLock);
            }
        }

        /// <summary>
        /// Update counter timer.
        /// </summary>
        private void UpdateCountdown()
        {
            // A negative remaining time is not shown.
            if (timeRemaining >= 0)
            {
                string time = Common.FormatTimeMilliseconds(timeRemaining);
                if (CountdownChanged != null)
                    CountdownChanged(time);
            }
        }
        #endregion
        #endregion
    }
}

/*
 * Ties one Pump to its set of screens on the main form. The constructor creates the Pump on a
 * port, hooks the form's Stop and the pump's Error, and then builds the screens. Screen events are
 * passed on as this class's own events, and errors go to MainForm.HandleException. Load pushes
 * saved data into the Pump and then into the screens, while Save pulls screen edits back into the
 * Pump before it exports pump and channel data. Select shows or hides every screen and starts or
 * stops real-time updates, and Dispose tears down the screens before the Pump.
 */
using System;
using System.Windows.Forms;
using Calbedor.Cydevio.PumpControl.Controls;
using CalbedorEventArgs = Calbedor.Cydevio.PumpControl.CalbedorEventArgs;
using Screen = Calbedor.Cydevio.PumpControl.Controls.Screen;

namespace Calbedor.Cydevio.PumpControl
{
    public class PumpDisplay : IDisposable
    {
        #region Private Instance Member Variables

        /// <summary>
        /// Makes teardown run only once, so a second Dispose call does nothing.
        /// </summary>
        private bool disposed = false;

        #endregion

        #region Public Instance Events

        public event DirectionChangedEventHandler DirectionChanged;
        public delegate void DirectionChangedEventHandler(object sender, CalbedorEventArgs.DirectionChangedEventArgs e);

        public event FlowRateChangedEventHandler FlowRateChanged;
        public delegate void FlowRateChangedEventHandler(object sender, CalbedorEventArgs.FlowRateChangedEventArgs e);

        public event EventHandler ItemNameChanged;

        public event OperationCompletedEventHandler OperationCompleted;
        /// <summary>
        /// Carries the name and result taken out of the screens' OperationEventArgs.
        /// </summary>
        public delegate void OperationCompletedEventHandler(string name, bool result);

        public event StopEventHandler Stop;
        /// <summary>
        /// Carries the channel number passed in by MainForm.Stop.
        /// </summary>
        public delegate void StopEventHandler(int channelNumber);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PumpDisplay" /> class.
        /// </summary>
        /// <param name="name">Name of the pump.</param>
        /// <param name="mainForm">The main form.</param>
        /// <param name="port">The port that the pump is on.</param>
        internal PumpDisplay(string name, MainForm mainForm, Port port)
        {
            Pump = new Pump(name, port);

            Parent = mainForm;
            Parent.Stop += ParentStop;
            Pump.Error += PumpError;

            // Pump and Parent are set before this call because CreatePumpControls reads
            // Parent.InFactoryServiceMode and passes this instance to every screen.
            CreatePumpControls();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="PumpDisplay" /> class.
        /// </summary>
        ~PumpDisplay()
        {
            // Dispose(false) does nothing, because the teardown body runs only when disposing is
            // true.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose call tears anything down, and the disposed flag stops a
            // repeat.
            if (disposing && !disposed)
            {
                if (CalibrationScreen != null)
                {
                    // Each screen is disposed inside Utilities.InvokeIfRequired, the same wrapper
                    // that Select uses to set Visible. Its property is cleared afterward whether
                    // or not it was set.
                    Utilities.InvokeIfRequired(CalibrationScreen, delegate
                    {
                        CalibrationScreen.Dispose();
                    });
                }
                CalibrationScreen = null;

                if (ConfigurationScreen != null)
                {
                    Utilities.InvokeIfRequired(ConfigurationScreen, delegate
                    {
                        ConfigurationScreen.Dispose();
                    });
                }
                ConfigurationScreen = null;

                if (HomeScreen != null)
                {
                    Utilities.InvokeIfRequired(HomeScreen, delegate
                    {
                        HomeScreen.Dispose();
                    });
                }
                HomeScreen = null;

                if (PumpingScreen != null)
                {
                    Utilities.InvokeIfRequired(PumpingScreen, delegate
                    {
                        PumpingScreen.Dispose();
                    });
                }
                PumpingScreen = null;

                if (FactoryServiceScreen != null)
                {
                    Utilities.InvokeIfRequired(FactoryServiceScreen, delegate
                    {
                        // The factory and settings screens are the only ones whose
                        // OperationCompleted CreatePumpControls hooks, so only they unhook that
                        // event here.
                        FactoryServiceScreen.OperationCompleted -= ControlOperationCompleted;
                        FactoryServiceScreen.Dispose();
                    });
                }
                FactoryServiceScreen = null;

                if (GlobalSettingsScreen != null)
                {
                    Utilities.InvokeIfRequired(GlobalSettingsScreen, delegate
                    {
                        GlobalSettingsScreen.OperationCompleted -= ControlOperationCompleted;
                        GlobalSettingsScreen.Dispose();
                    });
                }
                GlobalSettingsScreen = null;

                // Without this, the form's Stop event would keep a reference to this instance and
                // keep calling ParentStop.
                Parent.Stop -= ParentStop;
                // The Pump is disposed last, after every screen that was built around it.
                if (Pump != null)
                {
                    Pump.Dispose();
                }
                Pump = null;

                disposed = true;
            }
        }

        #endregion

        #region Internal Instance Properties

        internal Screen CalibrationScreen { get; set; }
        internal Screen ConfigurationScreen { get; set; }
        internal Screen FactoryServiceScreen { get; set; }
        internal Screen GlobalSettingsScreen { get; set; }
        internal HomeScreen HomeScreen { get; set; }
        internal Screen PumpingScreen { get; set; }
        internal MainForm Parent { get; set; }
        internal Pump Pump { get; set; }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Unsubscribes the screen's events.
        /// </summary>
        public void UnsubscribeEvents()
        {
            // Only these two screens are told to unsubscribe. Both must already exist, so this
            // call belongs after CreatePumpControls.
            PumpingScreen.UnsubscribeEvents();
            ConfigurationScreen.UnsubscribeEvents();
        }

        #endregion

        #region Private Instance Event Handlers

        private void ChannelCalibrationError(int channelNumber, Exception e)
        {
            // Passes the failing channel's number, whereas PumpError passes -1.
            Parent.HandleException(e, channelNumber);
        }

        /// <summary>
        /// Handles direction changes from both the pumping and calibration screens and keeps the
        /// original sender, so listeners can tell which screen raised the event.
        /// </summary>
        private void ChannelDirectionChanged(object sender, CalbedorEventArgs.DirectionChangedEventArgs e)
        {
            if (DirectionChanged != null)
            {
                DirectionChanged(sender, e);
            }
        }

        private void ChannelFlowRateChanged(object sender, CalbedorEventArgs.FlowRateChangedEventArgs e)
        {
            if (FlowRateChanged != null)
            {
                FlowRateChanged(sender, e);
            }
        }

        private void ControlOperationCompleted(object sender, CalbedorEventArgs.OperationEventArgs e)
        {
            if (OperationCompleted != null)
            {
                OperationCompleted(e.Name, e.Result);
            }
        }

        private void GlobalSettingsScreenItemTextChanged(object sender, CalbedorEventArgs.ItemChangedEventArgs e)
        {
            // A ChannelSettings sender means a channel was renamed, and any other sender renames
            // the pump itself.
            if (sender is ChannelSettings)
            {
                Pump.Channels[e.Index].Name = e.Text;
                Pump.Channels[e.Index].Name = e.Text;
                Pump.Channels[e.Index].Name = e.Text;

                // e.Index is used both as the position in Pump.Channels and as the title slot on
                // each of the four channel screens, so those orders must match.
                HomeScreen.ChangeTitle(e.Index, e.Text);
                PumpingScreen.ChangeTitle(e.Index, e.Text);
                ConfigurationScreen.ChangeTitle(e.Index, e.Text);
                CalibrationScreen.ChangeTitle(e.Index, e.Text);
            }
            else
            {
                // Change the name identification for this pump.
                Pump.Name = e.Text;
            }

            // Raised in both branches, after the new name has been stored.
            if (ItemNameChanged != null)
            {
                ItemNameChanged(this, new EventArgs());
            }
        }

        private void ParentStop(int channelNumber)
        {
            if (Stop != null)
            {
                Stop(channelNumber);
            }
        }

        private void PumpError(Exception e)
        {
            Parent.HandleException(e, -1);
        }

        #endregion

        #region Public Instance Methods

        public void CreatePumpControls()
        {
            // The factory and settings screens are built only when none exists yet, and the
            // factory screen also requires factory service mode. The home, pumping, configuration
            // and calibration screens are created anew on every call.
            if ((FactoryServiceScreen == null) && Parent.InFactoryServiceMode)
            {
                FactoryServiceScreen = new FactoryScreen(this);
                FactoryServiceScreen.OperationCompleted += ControlOperationCompleted;
            }

            HomeScreen = new HomeScreen(this);

            PumpingScreen = new PumpingScreen(this);
            PumpingScreen.ChannelDirectionChanged += ChannelDirectionChanged;
            PumpingScreen.ChannelFlowRateChanged += ChannelFlowRateChanged;

            ConfigurationScreen = new ConfigurationScreen(this);

            CalibrationScreen = new CalibrationScreen(this);
            CalibrationScreen.ChannelDirectionChanged += ChannelDirectionChanged;
            CalibrationScreen.ChannelCalibrationError += ChannelCalibrationError;

            if (GlobalSettingsScreen == null)
            {
                GlobalSettingsScreen = new SettingsScreen(this);
                GlobalSettingsScreen.ItemTextChanged += GlobalSettingsScreenItemTextChanged;
                GlobalSettingsScreen.OperationCompleted += ControlOperationCompleted;
            }

            // Force creation of all controls.
            IntPtr handle = HomeScreen.Handle;
            // Only the side effect matters here: reading Control.Handle creates the window handle
            // if it does not exist yet, and the value is thrown away.
            handle = PumpingScreen.Handle;
            handle = ConfigurationScreen.Handle;
            handle = CalibrationScreen.Handle;
            handle = GlobalSettingsScreen.Handle;

            if (FactoryServiceScreen != null)
            {
                handle = FactoryServiceScreen.Handle;
            }
        }

        /// <summary>
        /// Pump data is loaded into the Pump first, then every screen reloads, and then the name
        /// from pumpData is applied through SetName. pumpData must not be null, because its Name is
        /// read at the end.
        /// </summary>
        public void Load(PumpConfigurationData pumpData)
        {
            Pump.LoadPumpData(pumpData);

            LoadScreens();

            Pump.SetName(pumpData.Name);
        }

        public void LoadScreens()
        {
            // The five shared screens reload here, and FactoryServiceScreen is not included.
            HomeScreen.LoadData();
            GlobalSettingsScreen.LoadData();
            ConfigurationScreen.LoadData();
            CalibrationScreen.LoadData();
            PumpingScreen.LoadData();
        }

        #endregion

        #region Internal Instance Methods

        internal void Refresh()
        {
            // Refreshes the same five screens that LoadScreens loads, and leaves the factory
            // screen out.
            HomeScreen.RefreshControl();
            PumpingScreen.RefreshControl();
            ConfigurationScreen.RefreshControl();
            CalibrationScreen.RefreshControl();
            GlobalSettingsScreen.RefreshControl();
        }

        /// <summary>
        /// Exports all of the user-settable data points for this pump.
        /// </summary>
        /// <returns>Object containing all of the data.</returns>
        internal PumpConfigurationData Save()
        {
            // Forces the data to get saved from the screen first so we're always saving the correct data.
            SaveScreenData();

            // Start off by saving off pump-level information.
            PumpConfigurationData pumpData = Pump.SavePumpData();

            // Next, export all of the channels' configuration data.
            pumpData.Channels = new ChannelConfigurationData[Pump.Channels.Count];
            // The array length comes from Pump.Channels.Count, so export slot i holds pump channel
            // i. For example, a pump with two channels fills slots 0 and 1.
            for (int i = 0; i < pumpData.Channels.Length; i++)
            {
                ChannelConfigurationData channelData = Pump.Channels[i].SaveChannelData();

                // Save off the pump-level information for the channel.
                channelData.Name = Pump.Channels[i].Name;
                // Name and RollerCount are taken from the live channel after SaveChannelData runs,
                // so they replace whatever that call put in those fields.
                channelData.RollerCount = Pump.Channels[i].RollerCount;

                pumpData.Channels[i] = channelData;
            }

            return pumpData;
        }

        /// <summary>
        /// Shows or hides every screen, including the factory screen when it exists. It then starts
        /// real-time updates when the screens are shown and stops them when hidden, so updates run
        /// only while this pump's screens are visible.
        /// </summary>
        internal void Select(bool visible)
        {
            Utilities.InvokeIfRequired(HomeScreen, delegate
            {
                HomeScreen.Visible = visible;
            });

            Utilities.InvokeIfRequired(PumpingScreen, delegate
            {
                PumpingScreen.Visible = visible;
            });

            Utilities.InvokeIfRequired(ConfigurationScreen, delegate
            {
                ConfigurationScreen.Visible = visible;
            });

            Utilities.InvokeIfRequired(CalibrationScreen, delegate
            {
                CalibrationScreen.Visible = visible;
            });

            Utilities.InvokeIfRequired(GlobalSettingsScreen, delegate
            {
                GlobalSettingsScreen.Visible = visible;
            });

            if (FactoryServiceScreen != null)
            {
                Utilities.InvokeIfRequired(FactoryServiceScreen, delegate
                {
                    FactoryServiceScreen.Visible = visible;
                });
            }

            if (visible)
            {
                Pump.StartRealTimeUpdate();
            }
            else
            {
                Pump.StopRealTimeUpdate();
            }
        }

        #endregion

        #region Private Instance Methods

        private void SaveScreenData()
        {
            // Each screen's PumpDisplay is pointed back at this instance right before its
            // SaveData, and the configuration screen is saved before the pumping screen.
            ConfigurationScreen.PumpDisplay = this;
            ConfigurationScreen.SaveData();
            PumpingScreen.PumpDisplay = this;
            PumpingScreen.SaveData();
        }

        #endregion
    }
}

/*
 * Connects to a pump over a serial Port, keeps the pump's identity and its Channel objects, and
 * relays port errors to subscribers. A constructor given a Port calls ConnectPort, which opens the
 * port, subscribes to its events, sends the name and status queries, then waits for the channel
 * count before building the channels. Replies travel from PortDataReceived through ProcessMessage
 * to ProcessSystemMessage, which stores each value according to the command it answers.
 * PumpConfigurationData moves settings in through LoadPumpData and out through SavePumpData, and
 * SetData writes the local values back to the pump. SendUpdate closes the port and runs an
 * external programming tool to flash firmware.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Calbedor.Cydevio.PumpControl.Comm;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;
using Calbedor.Cydevio.PumpControl.Utility;
using Calbedor.Cydevio.PumpControl.Exceptions;

namespace Calbedor.Cydevio.PumpControl
{
    /// <summary>
    /// Owns its Channels and its Port, and Dispose disposes both of them.
    /// </summary>
    [Serializable]
    public class Pump : IDisposable
    {
        #region Events

        /// <summary>
        /// Handler to receive error message from pump
        /// </summary>
        /// <param name="e"></param>
        public delegate void ErrorReceivedHandler(Exception e);

        /// <summary>
        /// Occurs when an error is received from the pump
        /// </summary>
        public event ErrorReceivedHandler Error;

        /// <summary>
        /// Handler for dispatching Calibration Stop events
        /// </summary>
        /// <param name="e"></param>
        public delegate void CalibrationStopEventHandler(CalibrationEventArgs e);

        /// <summary>
        /// Occurs when calibration is stopped
        /// </summary>
        public event CalibrationStopEventHandler CalibrationStopEvent;

        /// <summary>
        /// Handler for dispatching Calibration Start events
        /// </summary>
        /// <param name="e"></param>
        public delegate void CalibrationStartEventHandler(CalibrationEventArgs e);

        /// <summary>
        /// Occurs when calibration is started
        /// </summary>
        public event CalibrationStartEventHandler CalibrationStartEvent;

        /// <summary>
        /// Handler for dispatching received responses
        /// </summary>
        /// <param name="e"></param>
        public delegate void DataReceivedHandler(ResponseReceivedEventArgs e);

        #endregion

        #region Constructor

        /// <summary>
        /// Port stays null, so SendMessage sends nothing and the channel list stays empty until
        /// channels are built or loaded. ConnectPort needs a Port, so this constructor cannot be
        /// followed by a connection.
        /// </summary>
        public Pump(string name)
        {
            // A null name becomes an empty string and whitespace is trimmed, so "  P1 " is stored
            // as "P1".
            Name = (name ?? "").Trim();

            Port = null;
            Channels = new List<Channel>();

            // These start empty rather than null, so the Trim().Length checks in SetData skip them
            // instead of throwing.
            FirmwareVersion = string.Empty;
            Language = string.Empty;
            SerialNumber = string.Empty;
        }

        /// <summary>
        /// Connects as part of construction, so this call blocks for up to about three seconds
        /// while ConnectPort waits for the channel count.
        /// </summary>
        public Pump(string name, Port port)
            : this(name)
        {
            Port = port;
            ConnectPort();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Set once cleanup has run, so any later Dispose call does nothing.
        /// </summary>
        private bool disposed;

        ~Pump()
        {
            // Passing false means the disposing branch is skipped, so the finalizer never touches
            // Channels or Port.
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done at this point, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                if (Channels != null)
                {
                    foreach (Channel channel in Channels)
                    {
                        channel.Dispose();
                    }
                }

                if (Port != null)
                {
                    Port.Dispose();
                }
                // With Port cleared, SendMessage silently drops anything sent after disposal.
                Port = null;
                disposed = true;
            }
        }

        #endregion

        public string Name { get; set; }

        public Port Port { get; private set; }

        public List<Channel> Channels { get; set; }

        /// <summary>
        /// Filled from the "xA" reply or from LoadPumpData, and ConnectPort polls it to decide how
        /// many channels to build.
        /// </summary>
        public int ChannelCount { get; set; }

        public string FirmwareVersion { get; set; }

        public string Language { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// True as soon as any channel reports Started. An empty channel list gives false.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                foreach (Channel channel in Channels)
                {
                    if (channel.Started)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Indicates whether calibration is running
        /// </summary>
        public bool IsCalibrationRunning
        {
            get
            {
                foreach (Channel channel in Channels)
                {
                    if (channel.CalibrationRunning)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sends "xI" with address 0 and empty text, then marks every channel stopped locally
        /// without waiting for any reply from the pump.
        /// </summary>
        public void Pause()
        {
            SendMessage(new Message(string.Empty, 0, "xI"));

            foreach (Channel channel in Channels)
            {
                channel.Started = false;
            }
        }

        /// <summary>
        /// Starts the real-time update of pump data on all channels
        /// </summary>
        public void StartRealTimeUpdate()
        {
            foreach (Channel channel in Channels)
            {
                channel.PumpingManager.StartRealTimeUpdate();
            }
        }

        /// <summary>
        /// Stops sending request to receive pump configuration data from pump
        /// </summary>
        public void StopRealTimeUpdate()
        {
            foreach (Channel channel in Channels)
            {
                channel.PumpingManager.StopRealTimeUpdate();
            }
        }

        /// <summary>
        /// Retrieves the serial number of the pump
        /// </summary>
        public void GetSerialNumber()
        {
            // Only sends the request. The value arrives later through ProcessSystemMessage, which
            // stores it in SerialNumber.
            SendMessage(new Message(0, "xS"));
        }

        public void ConnectPort()
        {
            // The port is set up before the handlers are attached, and both happen before any
            // query is sent, so every reply finds a handler.
            Port.SetUp();
            Port.ChannelDataReceived += PortDataReceived;
            Port.ErrorReceived += PortErrorReceived;
            GC.KeepAlive(Port);

            // On a new pump Channels is still empty here, so QueryCommunicationInfo sends only the
            // four pump-level queries.
            SetName(Name);
            QueryCommunicationInfo();
            // The channel count arrives asynchronously through the "xA" reply handled in
            // ProcessSystemMessage, and this waits up to three seconds for it. If no reply has
            // come by then, ChannelCount keeps its previous value (0 for a new pump) and no
            // channels are built.
            for (int waited = 0; ChannelCount == 0 && waited < 3000; waited += 50)
            {
                System.Threading.Thread.Sleep(50);
            }

            // Channels are rebuilt and numbered from 1. For example, an "xA" reply of "0004"
            // converts to 4 and produces channels 1 to 4.
            Channels.Clear();

            for (int i = 0; i < ChannelCount; i++)
            {
                Channels.Add(new Channel(i + 1, this));
            }
        }

        /// <summary>
        /// Raises the calibration start event
        /// </summary>
        public void CalibrationStart()
        {
            // The event is raised on the caller's thread, and only when something has subscribed.
            if (CalibrationStartEvent != null)
            {
                CalibrationStartEvent(new CalibrationEventArgs(this));
            }
        }

        /// <summary>
        /// Raises the calibration stop event
        /// </summary>
        public void CalibrationStop()
        {
            if (CalibrationStopEvent != null)
            {
                CalibrationStopEvent(new CalibrationEventArgs(this));
            }
        }

        /// <summary>
        /// Changes the name of the pump.
        /// </summary>
        /// <param name="name">New pump name</param>
        public void SetName(string name)
        {
            // Uses the same null and whitespace handling as the constructor, then sends the
            // cleaned name with "xN" to address 0.
            Name = (name ?? "").Trim();
            SendMessage(new Message(Name, 0, "xN"));
        }

        /// <summary>
        /// Loads a pump configration from pumps. Sets the pump properties and channels
        /// </summary>
        /// <param name="configuration">Configuration collection to load</param>
        public void LoadPumpData(PumpConfigurationData configuration)
        {
            // The channel count comes from the array length. The language number is cast to the
            // enum, and a number with no defined name becomes its digits as text.
            ChannelCount = configuration.Channels.Length;
            FirmwareVersion = configuration.FirmwareVersion;
            Name = configuration.Name;
            Language = ((Enumerators.PumpLanguage)configuration.Language).ToString();

            // Each new Channel is replaced by the object that LoadChannelData returns. Nothing is
            // sent to the pump here, so SetData must be called to apply the loaded values.
            Channels.Clear();
            for (int i = 0; i < configuration.Channels.Length; i++)
            {
                Channel channel = new Channel(i + 1, this);
                channel = channel.LoadChannelData(configuration.Channels[i]);
                Channels.Add(channel);
            }
        }

        /// <summary>
        /// Runs on whatever thread the port raises its event on, and passes every message on to
        /// ProcessMessage.
        /// </summary>
        private void PortDataReceived(object sender, CalbedorEventArgs.DataReceivedEventArgs e)
        {
            ProcessMessage(e.Data);
        }

        private void PortErrorReceived(object sender, CalbedorEventArgs.ErrorEventArgs e)
        {
            // The channel whose Number matches the exception is stopped, flagged and attached to
            // the exception before Error is raised. If no channel matches, Error is not raised at
            // all. Every other exception is forwarded unchanged.
            if (e.Exception is ExceedCapabilitiesException)
            {
                ExceedCapabilitiesException ex = e.Exception as ExceedCapabilitiesException;

                foreach (Channel channel in Channels)
                {
                    if (channel.Number == ex.ChannelNumber)
                    {
                        channel.Stop();
                        channel.ExceedError = true;
                        ex.Channel = channel;

                        if (Error != null)
                        {
                            Error(ex);
                        }
                    }
                }
            }
            else
            {
                if (Error != null)
                {
                    Error(e.Exception);
                }
            }
        }

        private void ProcessMessage(Message message)
        {
            try
            {
                // Only System replies are handled here, and other request types are ignored.
                if (message.RequestType == Comm.Enumerators.RequestType.System)
                {
                    ProcessSystemMessage(message);
                }


            }
            catch (Exception ex)
            {
                // Failures such as an unconvertible number are logged and reported through Error,
                // so they do not reach the port's thread.
                Common.WriteToErrorLog(ex);

                if (Error != null)
                {
                    Error(ex);
                }
                
            }
        }

        private void ProcessSystemMessage(Message message)
        {
            string response = message.Text.Trim();

            // Replies starting with "^" are dropped, and "*" is ignored further down. An empty
            // reply counts as "0", so an empty answer to "xA" sets ChannelCount to 0.
            if (response.StartsWith("^"))
            {
                return;
            }

            if (response.Length == 0)
            {
                response = "0";
            }

            if (response != "*")
            {
                // Matches on OriginalMessageText, the command this reply answers, not on the reply
                // text itself.
                switch (message.OriginalMessageText)
                {
                    case "xA":
                        // Convert.ToInt32 throws FormatException on non-numeric text, and
                        // ProcessMessage catches it.
                        this.ChannelCount = Convert.ToInt32(response);
                        break;

                    case "xL":
                        this.Language = ((Enumerators.PumpLanguage)Convert.ToInt32(response)).ToString();
                        break;

                    case "xS":
                        this.SerialNumber = response;
                        break;

                    case "(":
                        this.FirmwareVersion = response;
                        break;
                }
            }
        }

        public void QueryCommunicationInfo()
        {
            // Four pump-level queries go to address 0. The "xA" reply is the one ConnectPort waits
            // for.
            SendMessage(new Message(0, "xS"));
            SendMessage(new Message(0, "("));
            SendMessage(new Message(0, "xL"));
            SendMessage(new Message(0, "xA"));

            // Per-channel queries go out only for channels that already exist.
            foreach (Channel channel in Channels)
            {
                SendMessage(new Message(channel.Number, "xB"));
                SendMessage(new Message(channel.Number, "xG"));
                SendMessage(new Message(channel.Number, "xJ"));
            }
        }

        /// <summary>
        /// Sends the firmware update to the pump
        /// </summary>
        /// <param name="filePath"></param>
        public void SendUpdate(string filePath)
        {
            // A trailing separator is added so that appending the tool's file name gives a valid
            // path.
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!appPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                appPath += Path.DirectorySeparatorChar;
            }

            //Extract Port Number from Port Name
            string comNumber;
            // Group 1 captures the digits after the leading letters, so "COM12" gives "12". If
            // nothing matches, a warning is shown and the method returns with the port still open.
            System.Text.RegularExpressions.Regex portRegEx = new System.Text.RegularExpressions.Regex(@"[A-za-z]*([0-9]+)");
            System.Text.RegularExpressions.Match portMatch = portRegEx.Match(Port.PortName);

            if (portMatch.Success)
            {
                comNumber = portMatch.Groups[1].Value;
            }
            else
            {
                MessageBox.Show(ResourceManager.GetString("FirmwareUpdateFailed"), ResourceManager.GetString("FirmwareUpdateFailedCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
         
            // A Windows serial port can be open in only one process, so it is released before the
            // external tool runs; Port.SetUp opens it again.
            Port.Close();

            // The first attempt passes the extracted port number. The second passes an empty port
            // argument. The failure message appears only when both attempts fail.
            if (UpgradeFirmware(filePath, appPath, comNumber))
            {
                MessageBox.Show(ResourceManager.GetString("FirmwareUpdateSuccessful"), ResourceManager.GetString("FirmwareUpdateSuccessfulCaption"), MessageBoxButtons.OK, MessageBoxIcon.None);
            }
            else if (UpgradeFirmware(filePath, appPath, ""))
            {
                    MessageBox.Show(ResourceManager.GetString("FirmwareUpdateSuccessful"), ResourceManager.GetString("FirmwareUpdateSuccessfulCaption"), MessageBoxButtons.OK, MessageBoxIcon.None);
            }
            else
            {
                MessageBox.Show(ResourceManager.GetString("FirmwareUpdateFailed"), ResourceManager.GetString("FirmwareUpdateFailedCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        /// <summary>
        /// Starts the tool hidden, with standard output redirected and the file path in quotes. The
        /// caller's thread is blocked until the tool exits, and the result is true only if the
        /// exact success line appeared in its output.
        /// </summary>
        private Boolean UpgradeFirmware(string filePath, string appPath, string comNumber)
        {
            bool successful = false;
            String result;
            int progressIncrement = 0;
            
            Process process = new Process();
            ProcessStartInfo info = new ProcessStartInfo();
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = appPath;
            info.FileName = appPath + "calbedor_prog.exe";
            info.Arguments = "\"" + filePath + "\" " + comNumber;
            process.StartInfo = info;

            process.Start();

            FirmwareProgressBar progressBar = new FirmwareProgressBar();
            progressBar.Visible = true;
            // The progress bar runs from 0 to 10000 and moves by the character count of each
            // output line. For example, ten lines of 50 characters bring it to 500.
            progressBar.InitializeProgessBar(0, 10000, 0);

            if (process != null)
            {
                do
                {
                    result = process.StandardOutput.ReadLine();

                    if (result == null)
                    {
                        break;
                    }

                    if (result == "Device firmware successfully updated")
                    {
                        successful = true;
                    }

                    // Every output line from the tool is written to the error log, whether or not
                    // the update succeeds.
                    Common.WriteToErrorLog(result);
                    progressIncrement += result.Length;
                    progressBar.UpdateValue(progressIncrement);
                }
                while (!process.StandardOutput.EndOfStream);

                progressBar.Close();
                process.StandardOutput.Close();
                process.WaitForExit();
            }
            process.Dispose();

            return successful;
        }

        public void SetData()
        {
            // Pump-level values go to address 1, and each one is sent only if it is present
            // locally.
            if (SerialNumber.Trim().Length > 0)
            {
                SendMessage(new Message(SerialNumber, 1, "xS"));
            }

            if (Name.Trim().Length > 0)
            {
                SetName(Name);
            }

            if (ChannelCount > 0)
            {
                // The count is zero-padded to four digits, so 2 is sent as "0002".
                SendMessage(new Message(ChannelCount.ToString().PadLeft(4, '0'), 1, "xA"));
            }

            if (Language.Trim().Length > 0)
            {
                // Turns the stored language name back into its enum number. Enum.Parse also
                // accepts digits, and it throws ArgumentException for a name it does not know.
                int languageIndex = (int)Enum.Parse(typeof(Enumerators.PumpLanguage), Language);
                string language = languageIndex.ToString(); 
                SendMessage(new Message(language, 1, "xL"));
            }

            if (Channels.Count > 0)
            {
                foreach (Channel channel in Channels)
                {
                    // Each channel's roller count is sent, padded to four digits, to that
                    // channel's own number.
                    SendMessage(new Message(channel.RollerCount.ToString().PadLeft(4, '0'), channel.Number, "xB"));
                }
            }
        }
        
        /// <summary>
        /// Sends message to the pump port
        /// </summary>
        /// <param name="message">Message content</param>
        public void SendMessage(Message message)
        {
            // With no Port, before a connection or after Dispose, the message is silently dropped.
            if (Port != null)
            {
                Port.SendMessage(message);
            }
        }

        /// <summary>
        /// Saves the pump data to a configuration data. Used when saving or sharing the pump configuration
        /// </summary>
        /// <returns>Configuration Data</returns>
        public PumpConfigurationData SavePumpData()
        {
            // Copies only the name, serial number, language and firmware, and leaves the channel
            // data out. Enum.Parse needs Language to hold a PumpLanguage name or number, otherwise
            // it throws.
            PumpConfigurationData pumpData = new PumpConfigurationData();
            pumpData.Name = Name;
            pumpData.SerialNumber = SerialNumber;
            pumpData.Language = (int)Enum.Parse(typeof(Enumerators.PumpLanguage), Language);
            pumpData.FirmwareVersion = FirmwareVersion;
            return pumpData;
        }
    }
}

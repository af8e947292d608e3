using System;
using System.Collections.Generic;
using System.Linq;
using Calbedor.Cydevio.PumpControl.Comm;
using System.Windows;
using Calbedor.Cydevio.PumpControl.Exceptions;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;
using Calbedor.Cydevio.PumpControl.Utility;

namespace Calbedor.Cydevio.PumpControl
{
    /// <summary>
    /// User can decide which channels he/she wants to work with, 
    /// but he/she can only open each channel once.  The object is disposable.  
    /// </summary>
    [Serializable()]
    public class Port : IDisposable
    {

        #region Events
    
        public delegate void ChannelRunningHandler(int channelNumber);
        public event ChannelRunningHandler ChannelRunning;

        public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
        public event DataReceivedEventHandler ChannelDataReceived;

        public delegate void ResponseEventHandler(object sender, ResponseReceivedEventArgs e);

        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        /// <summary>
        /// Error event for the owning object to subscribe to.  
        /// </summary>
        public event ErrorEventHandler ErrorReceived;

        #endregion
        #region Private Fields

        ComPort comPort = null;
        bool disposed;
        bool isSetUp;
        static Queue<Message> comPortBuffer = new Queue<Message>();

        #endregion
        #region  Properties

        public bool IsBusy { get; set; }

        public int ParentPumpNumber { get; set; }

        public string PortName { get; private set; }
        public bool MarkedForRemoval { get; set; }

        /// <summary>
        /// Used by PumpsComm to determine if a Port is idle, active, or lost.
        /// </summary>
        public long MarkedTime { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor, obviously.  
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="pumpNumber"></param>
        public Port(string portName, int pumpNumber)
        {

            // A null name becomes an empty string, and surrounding whitespace is removed.
            PortName = (portName ?? "").Trim();
            ParentPumpNumber = pumpNumber;
            IsBusy = false;
            MarkedForRemoval = false;
            MarkedTime = 0;

        }
        #endregion


        #region IDisposable Members

        ~Port()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A call from the finalizer passes false, so it releases nothing. The disposed flag
            // makes repeated Dispose calls do no further work.
            if (disposing && !disposed)
            {
                // Handlers are removed before comPort is set to null, because UnsubscribeEvents
                // does nothing once comPort is null.
                UnsubscribeEvents();
                if (comPort != null)
                {
                    comPort.Dispose();
                }
                comPort = null;
                disposed = true;
            }
        }
        #endregion

        public void Close()
        {
            UnsubscribeEvents();
            if (comPort != null)
            {
                comPort.Dispose();
            }
            comPort = null;
            isSetUp = false;
        }

        #region Exception Handling
        /// <summary>
        /// Formats an exception to display inner exceptions. 
        /// </summary>
        /// <param name="e">the exception</param>
        /// <returns></returns>
        private string FormatExceptionMessage(Exception e)
        {
            // Walks the inner-exception chain from the outermost exception, one line per
            // exception. For example, an exception with one inner exception gives "OuterType:
            // msg\nInnerType:  msg\n".
            string msg = "";
            msg += e.GetType().ToString() + ":  " + e.Message + "\n";
            if (e.InnerException != null)
            {
                msg += FormatExceptionMessage(e.InnerException);
            }

            return msg;
        }
        #endregion

        #region PortX Events
        /// <summary>
        /// Routed from the com port object and raised up to the PumpsComm object. 
        /// </summary>
        /// <param name="channelNumber"></param>
        private void PortChannelRunning(int channelNumber)
        {
            // Raise cross-thread event.
            if (ChannelRunning != null)
                ChannelRunning(channelNumber);
        }

        private void PortDataReceived(object sender, DataReceivedEventArgs e)
        {

            if (ErrorReceived != null)
            {
                // A reply whose text is exactly "+" or "-" is reported as exceeding that channel's
                // capabilities. The error is raised first, and the reply is still forwarded as
                // data below.
                if (e.Data.Text == "+" || e.Data.Text == "-")
                    ErrorReceived(this, new ErrorEventArgs(comPort.PortName, new ExceedCapabilitiesException(e.Data.ChannelNumber)));
            }
            // Raise cross-thread event.  Raised to the PumpsComm object.
            if (ChannelDataReceived != null)
                ChannelDataReceived(this, e);
        }

        private void PortPortError(object sender, ComPortErrorEventArgs e)
        {
            // The original exception is logged in full. Only its message is carried into the
            // CommunicationException that subscribers see.
            Common.WriteToErrorLog(e.Exception);
            CommunicationException exc = new CommunicationException(e.Exception.Message);
            if (ErrorReceived != null)
            {
                ErrorReceived(this, new ErrorEventArgs(e.PortName, exc));
            }
        }

        #endregion

        #region Read/Write

        public string ReadData()
        {
            // Requires SetUp to have created comPort. Before that, or after Close or Dispose,
            // comPort is null.
            return comPort.ReadCurrentData();
        }

        //How this currently works is you use this function to send a message on a certain port
        public void SendMessage(Message message)
        {
            if (comPort != null)
            {
                // Without an open comPort the message is silently dropped.
                comPort.SendMessage(message.BuildMessage());
            }
        }
        
        #endregion

        #region Port Setup Functions

        /// <summary>
        /// Will try to set up our port.  Logs the error if an exception occurs. 
        /// </summary>
        public void SetUp()
        {
            if (!isSetUp)
            {
                if (comPort == null)
                {
                    try
                    {
                        // If construction throws, the error is logged and comPort stays null.
                        // The port then counts as not set up, so a later SetUp tries again;
                        // until then SendMessage does nothing.
                        comPort = new ComPort(PortName);
                    }
                    catch (Exception e)
                    {
                        //errors waiting to be reviewed
                        Utility.Common.WriteToErrorLog(e);
                    }

                }
                SubscribeEvents();
                isSetUp = comPort != null;
            }
        }

        /// <summary>
        /// Function to subscribe port events to Pumps Channel handlers. 
        /// </summary>
        private void SubscribeEvents()
        {
            if (comPort != null)
            {
                // Subscribe to comPort events.
                comPort.DataReceived += new ComPort.DataReceivedHandler(PortDataReceived);
                comPort.ChannelError += new ComPort.ChannelErrorHandler(PortPortError);
                comPort.ChannelRunning += new ComPort.ChannelRunningHandler(PortChannelRunning);
            }
        }

        /// <summary>
        /// Function to detach events from port.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (comPort != null)
            {
                // New delegate instances still remove the handlers added in SubscribeEvents, since
                // delegates compare equal by target and method.
                comPort.DataReceived -= new ComPort.DataReceivedHandler(PortDataReceived);
                comPort.ChannelError -= new ComPort.ChannelErrorHandler(PortPortError);
                comPort.ChannelRunning -= new ComPort.ChannelRunningHandler(PortChannelRunning);
            }
        }
        #endregion
    }
}

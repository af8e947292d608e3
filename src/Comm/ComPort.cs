/*
 * Wraps a serial device link: SendMessage writes each command and queues it, and incoming text is
 * split into reply lines by PortDataReceived and matched in ReturnData. That text arrives through
 * SerialPort.DataReceived, or on Mono through a background polling thread. Replies without a caret
 * are paired first-in-first-out with the queued commands, whose first character names the channel;
 * caret lines carry their own channel. Each reply becomes a Message, classified by
 * SetMessageRequestType and raised through DataReceived, while serial and parsing failures go out
 * through ChannelError. The outgoing queue is also the lock shared by the sending and receiving
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using static Calbedor.Cydevio.PumpControl.Comm.Enumerators;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;
using Calbedor.Cydevio.PumpControl.Utility;

namespace Calbedor.Cydevio.PumpControl.Comm
{
    public class ComPort : IDisposable
    {
        public delegate void ChannelErrorHandler(object sender, ComPortErrorEventArgs e);
        public delegate void ChannelRunningHandler(int channelNumber);
        public delegate void DataReceivedHandler(object sender, DataReceivedEventArgs e);
        /// <summary>
        /// Raised from PortErrorReceived, from ReturnData when a line cannot be parsed, and from
        /// SendMessage on an IOException.
        /// </summary>
        public event ChannelErrorHandler ChannelError;
        /// <summary>
        /// Raised with the channel parsed from a caret line, and only when no sent command is still
        /// waiting for its reply.
        /// </summary>
        public event ChannelRunningHandler ChannelRunning;
        public event DataReceivedHandler DataReceived;
        /// <summary>
        /// Set only by Dispose(true); the Mono reader loop polls it to know when to stop.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Holds sent commands, trimmed, in write order until a reply is matched to them. It is
        /// also the lock object, so it must never be replaced.
        /// </summary>
        private Queue<string> outgoing = new Queue<string>();

        private SerialPort port;
        private string portName = String.Empty;

        /// <summary>
        /// The name is trimmed, and null becomes empty, before SetUp opens the port. Any open
        /// failure that is not retried propagates out of the constructor.
        /// </summary>
        public ComPort(string portName)
        {
            portName = (portName ?? "").Trim();
            this.portName = portName;
            SetUp();
        }

        /// <summary>
        /// Calls Dispose(false), which does nothing, so an undisposed instance leaves its port
        /// open.
        /// </summary>
        ~ComPort()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its work once and only when disposing is true. An IOException from Close is ignored
        /// so that the handlers are still detached and the port disposed. Setting disposed also
        /// stops the Mono reader thread.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                outgoing.Clear();
                if (port != null)
                {
                    try
                    {
                        port.Close();
                    }
                    catch (System.IO.IOException)
                    {

                    }
                    port.DataReceived -= PortDataReceived;
                    port.ErrorReceived -= PortErrorReceived;
                    port.Dispose();
                }
                port = null;
                disposed = true;
            }
        }

        public string PortName
        {
            // Reads from the live port, so it can only be used before Dispose sets port to null.
            get { return port.PortName; }
        }

        private void PortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Takes everything buffered, which may hold several replies or part of one.
            string data = port.ReadExisting();
            Utility.Common.WriteToErrorLog("Recv: " + data);
            if (data.Length > 0)
            {
                if (data.StartsWith("\r\n"))
                {
                    // A leading blank line becomes a "0" reply, so it still consumes one queued
                    // command.
                    data = "0" + data;
                }

                // Each terminator character *, #, - and + ends a line. For example "*+" becomes
                // "*\r\n+\r\n", which yields two replies.
                data = data.Replace("*", "*\r\n").Replace("#", "#\r\n");
                data = data.Replace("-", "-\r\n").Replace("+", "+\r\n");

                //E- and E+ need to be broken up so that they don't get sent to there own channel
                data = data.Replace("E-\r\n", "E-").Replace("E+\r\n", "E+");

                // An empty line between two breaks becomes a "0" reply for the same reason as
                // above.
                data = data.Replace("\r\n\r\n", "\r\n0\r\n");
                //Commands like the calibrate require sending back a different return
                //The message parser need this to be accurate.

                data = data.Replace("\r", @"\r").Replace("\n", @"\n");
                ReturnData(data);
            }
        }

        private void PortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            var errorMessage = new StringBuilder();
            errorMessage.AppendFormat("Serial port error:  {0}\n", e.EventType);
            errorMessage.Append("Please check MSDN documentation for details.");

            if (ChannelError != null)
            {
                // Reports under the name given to the constructor, not under the port's own
                // PortName.
                ChannelError(this, new ComPortErrorEventArgs(this.portName, new Exception(errorMessage.ToString())));
            }
        }

        /// <summary>
        /// Polls the port synchronously, one character at a time, until it reads * or #, which it
        /// keeps in the result. It also stops when no bytes are waiting. A ReadChar timeout is
        /// retried six times; the seventh ends the loop with whatever was read. Other exceptions
        /// propagate.
        /// </summary>
        public string ReadCurrentData()
        {
            string buff = "";
            char charRead = '_';
            var done = false;
            var timeOutCount = 0;
            while (!done)
            {
                try
                {
                    if (port.BytesToRead > 0)
                    {
                        charRead = (char)port.ReadChar();
                        buff += charRead;
                        if (charRead.ToString() == "*" || charRead.ToString() == "#")
                        {
                            done = true;
                            port.BaseStream.Flush();
                        }
                    }
                    else
                    {
                        done = true;
                    }
                }
                catch (TimeoutException)
                {
                    if (timeOutCount <= 5)
                    {
                        timeOutCount++;
                        System.Console.WriteLine("Timeout - responseChar=[" + charRead + "]");
                    }
                    else
                    {
                        done = true;
                        System.Console.WriteLine(buff);
                        break;
                    }

                }
                catch
                {
                    throw;
                }
            }

            return buff;
        }

        private void ReturnData(string data)
        {
            data = (data ?? "").Trim();
            // Splits on the literal escaped sequence produced by PortDataReceived, not on real
            // line breaks.
            string[] lines = data.Split(new[] { @"\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            try
            {
                Message msg;
                string outgoingMessage;
                foreach (string line in lines)
                {
                    msg = new Message(line);
                    if (!line.Contains("^"))
                    {
                        lock (outgoing)
                        {
                            // With nothing queued, this and every later line in the batch is
                            // dropped.
                            if (outgoing.Count < 1)
                            {
                                return;
                            }
                            outgoingMessage = outgoing.Dequeue();
                        }
                        if (outgoingMessage == null)
                        {
                            return;
                        }
                        // The first character of the sent command is the channel digit and the
                        // rest is the command. For example, sending "1xB" gives channel 1 and text
                        // "xB", which classifies as PumpDrive. A non-digit throws FormatException
                        // and is caught below.
                        msg.ChannelNumber = Convert.ToInt32(outgoingMessage.Substring(0, 1));
                        msg.OriginalMessageText = outgoingMessage.Substring(1);
                    }
                    else
                    {
                        if (line == "#")
                        {
                            return;
                        }
                        Console.WriteLine(line);
                        // The third character is the channel and the second is the command. For
                        // example, the line "^U3" gives channel 3 and text "U", which is
                        // ChannelStatus.
                        msg.ChannelNumber = Convert.ToInt32(line.Substring(2, 1));
                        msg.OriginalMessageText = line.Substring(1, 1);
                        // Reads Count without taking the lock, so a send on another thread can
                        // change the result.
                        if (outgoing.Count == 0 && ChannelRunning != null)
                        {
                            ChannelRunning(msg.ChannelNumber);
                        }
                    }
                    msg.RequestType = SetMessageRequestType(msg.OriginalMessageText);
                    if (DataReceived != null)
                    {
                        DataReceived(this, new DataReceivedEventArgs(msg));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure ends processing of the whole batch, and the remaining lines are not
                // raised.
                if (ChannelError != null)
                    ChannelError(this, new ComPortErrorEventArgs(this.portName, ex));
            }
        }

        /// <summary>
        /// Trims the input and maps the command text to a category, returning None for anything
        /// unlisted, including empty input. Text starting with "xv" or "xw" is cut to those two
        /// characters, so "xv12" gives GetSegmentRunTime.
        /// </summary>
        public static RequestType SetMessageRequestType(string input)
        {
            RequestType requestType = RequestType.None;
            input = (input ?? "").Trim();
            if (input.StartsWith("xv") || input.StartsWith("xw"))
            {
                input = input.Substring(0, 2);
            }
            switch (input)
            {
                case "xB":
                case "xC":
                case "xG":
                case "xJ":
                case "xH":
                case "xK":
                case "xQ":
                case "xE":
                case "H":
                case "I":
                case "J":
                case "K":
                case "xD":
                case "f":
                case "G":
                case "L":
                case "M":
                case "N":
                case "O":
                case "P":
                case "Q":
                case "S":
                case "v":
                case "xM":
                case "xP":
                case "xT":
                case "\"":
                case "+":
                case "%":
                case "!":
                    requestType = RequestType.PumpDrive;
                    break;
                case "xR":
                case "xU":
                case "xV":
                case "xW":
                case "xX":
                case "xY":
                case "xZ":
                    requestType = RequestType.Calibration;
                    break;
                case "xA":
                case "xL":
                case "xN":
                case "xS":
                case "xFFFFF":
                case "(":
                    requestType = RequestType.System;
                    break;
                case "U":
                case "X":
                    requestType = RequestType.ChannelStatus;
                    break;
                case "xv":
                case "xw":
                    requestType = RequestType.GetSegmentRunTime;
                    break;
                default:
                    break;
            }
            return requestType;
        }

        private void SetUp()
        {
            if (port == null)
            {
                port = new SerialPort(portName);
                // WriteLine appends this carriage return after every command.
                port.NewLine = "\r";
            }
            // Handlers are attached before Open, so data arriving at once is still handled.
            port.DataReceived += PortDataReceived;
            port.ErrorReceived += PortErrorReceived;
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }
            }
            catch (UnauthorizedAccessException)
            {
                // One retry after 100 ms; a second UnauthorizedAccessException propagates to the
                // constructor.
                System.Threading.Thread.Sleep(100);
                port.Open();
            }
            GC.KeepAlive(outgoing);
            GC.KeepAlive(port);
            // Mono never raises SerialPort.DataReceived, so there a background reader hands the
            // waiting bytes to PortDataReceived.
            if (Type.GetType("Mono.Runtime") != null)
            {
                new System.Threading.Thread(ReadOnMono) { IsBackground = true }.Start();
            }
        }

        private void ReadOnMono()
        {
            try
            {
                while (!disposed)
                {
                    // Polls every 20 ms. PortDataReceived accepts null event args because it never
                    // reads them.
                    System.Threading.Thread.Sleep(20);
                    if (port.BytesToRead > 0)
                    {
                        PortDataReceived(port, null);
                    }
                }
            }
            catch (Exception)
            {
                // The port was closed or disposed; the reader ends with it.
            }
        }

        /// <summary>
        /// Trims the text, and null becomes empty. Every command should start with its channel
        /// digit, because ReturnData reads it back from the queue. Only IOException is reported
        /// through ChannelError; other write exceptions propagate and leave the queue unchanged.
        /// </summary>
        public void SendMessage(string text)
        {
            text = (text ?? "").Trim();
            try
            {
                // Locking keeps the queue order the same as the write order, which reply matching
                // depends on. Only text that was written waits for a reply.
                lock (outgoing)
                {
                    port.WriteLine(text);
                    outgoing.Enqueue(text);
                }
            }
            catch (System.IO.IOException ex)
            {
                if (ChannelError != null)
                    ChannelError(this, new ComPortErrorEventArgs(this.portName, ex));
            }
        }
    }
}

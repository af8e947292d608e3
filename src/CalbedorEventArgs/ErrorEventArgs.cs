/*
 * Event data for an error on a port: it pairs the port name with the exception, turning a null
 * name into an empty string and trimming whitespace.
 */
namespace Calbedor.Cydevio.PumpControl.CalbedorEventArgs
{
    using System;

    [Serializable]
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string portName, Exception e)
        {
            this.PortName = (portName ?? "").Trim();
            this.Exception = e;
        }

        public string PortName { get; private set; }
        public Exception Exception { get; private set; }
    }
}

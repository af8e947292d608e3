/*
 * Exception carrying the channel number it was raised for, fixed at construction, plus a Channel
 * that callers may attach afterwards.
 */
namespace Calbedor.Cydevio.PumpControl.Exceptions
{
    using System;

    [Serializable]
    public class ExceedCapabilitiesException : Exception
    {
        public ExceedCapabilitiesException(int channelNumber)
        {
            this.ChannelNumber = channelNumber;
        }

        public int ChannelNumber { get; private set; }
        public Channel Channel { get; set; }
    }
}

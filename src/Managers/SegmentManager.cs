using System;
using Calbedor.Cydevio.PumpControl.Comm;
using static Calbedor.Cydevio.PumpControl.Comm.Enumerators;
using static Calbedor.Cydevio.PumpControl.Enumerators;
using Calbedor.Cydevio.PumpControl.CalbedorEventArgs;

namespace Calbedor.Cydevio.PumpControl.Managers
{
    public class SegmentManager
    {
        private Channel channel;
        private ChannelRoutineSegment segment;

        public SegmentManager(Channel channel, ChannelRoutineSegment segment)
        {
            this.segment = segment;
            this.channel = channel;
        }

        #region Get/Set Message
        /// <summary>
        /// Get's the value of the segment run time (Used to figure out what the RPM run time is).
        /// Will be read into the "RunTime" property.
        /// </summary>
        private void ParentChannelDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The port event is shared by every channel and request, so only replies to this
            // channel's run-time request are taken.
            if (e.Data.ChannelNumber == channel.Number && e.Data.RequestType == RequestType.GetSegmentRunTime)
            {
                // The pump reports tenths of a second, so a reply of "125" gives a RunTime of 12.5
                // seconds.
                segment.RunTime = Convert.ToDouble(e.Data.Text) / 10;
            }
        }

        public void SendGetSegmentRunTimeMessage()
        {
            // The handler is attached only for the duration of this request and is detached after
            // the wait, so replies that arrive later are ignored.
            channel.Pump.Port.ChannelDataReceived += ParentChannelDataReceived;

            // In RPM units this is a six-digit speed times 100 rather than an exponent, which is
            // why a different command is chosen below.
            String startingFlowRate = Protocol.ConvertFlowRateValueToExponent(segment.StartingFlowRate, segment.FlowRateUnits);
            String volume = Protocol.ConvertVolumeValueToExponent(segment.Volume, segment.VolumeUnits);

            //Send a message requesting the pump speed. This gets set to RunTime within ParentChannelDataReceived()
            if (segment.FlowRateUnits == FlowRateUnits.RPM)
                channel.Pump.Port.SendMessage(new Message(volume + "|" + startingFlowRate, channel.Number, Protocol.GetSegmentRunTimeRPM));
            else
                channel.Pump.Port.SendMessage(new Message(volume + "|" + startingFlowRate, channel.Number, Protocol.GetSegmentRunTime));

            //Give it some time.
            System.Threading.Thread.Sleep(200);

            channel.Pump.Port.ChannelDataReceived -= ParentChannelDataReceived;
        }
        #endregion
    }
}

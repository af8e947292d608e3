using System;
using System.Xml.Serialization;

namespace Calbedor.Cydevio.PumpControl
{
    /// <summary>
    /// One row of a routine, a pump or one of its channels, as it appears in a saved routine file.
    /// </summary>
    public class ChannelRoutineData
    {
        #region Constructors

        /// <summary>
        /// ChannelNumber starts at -1, which no channel has, and keeps it for a pump row. A new
        /// instance holds no segments.
        /// </summary>
        public ChannelRoutineData()
        {
            ChannelName = String.Empty;
            ChannelNumber = -1;
            ChannelSegments = new ChannelRoutineSegmentData[0];
            IsPump = false;
        }

        #endregion

        #region Public Instance Properties

        /// <summary>
        /// The pump's name for a pump row, the channel's name otherwise.
        /// </summary>
        public string ChannelName { get; set; }
        public int ChannelNumber { get; set; }
        public bool IsPump { get; set; }

        /// <summary>
        /// Each segment is written as an element inside a Segments wrapper element.
        /// </summary>
        [XmlArray("Segments")]
        public ChannelRoutineSegmentData[] ChannelSegments { get; set; }

        #endregion
    }
}

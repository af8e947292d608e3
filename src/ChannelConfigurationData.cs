/*
 * Holds one pump channel's settings as a property bag with public getters and setters, which
 * XmlSerializer reads and writes when it handles the Channels array of PumpConfigurationData.
 */
using System;

namespace Calbedor.Cydevio.PumpControl
{
    public class ChannelConfigurationData
    {
        #region Constructors

        public ChannelConfigurationData()
        {
            Backsteps = 0;
            Cycles = 0;
            // FlowRate, Index and Volume start at -1, which is below Constants.MinFlowRate (0.002)
            // and Constants.MinVolume (0), so a fresh instance holds no in-range value for them
            // until each is set.
            FlowRate = -1;
            Index = -1;
            // Starts at Constants.DefaultDiameter, which is 0.13.
            InsideDiameter = Constants.DefaultDiameter;
            Name = String.Empty;
            PauseTime = 0;
            RollerCount = 0;
            RunTime = 0;
            UseRPM = false;
            Volume = -1;
            VolumeUnits = Enumerators.VolumeUnits.ml;
            FlowRateUnits = Enumerators.FlowRateUnits.RPM;
            Direction = Enumerators.Direction.Clockwise;
            PumpMode = Enumerators.OperatingMode.Disabled;
        }

        #endregion

        #region Public Instance Properties

        public int Backsteps { get; set; }
        public int Cycles { get; set; }
        public double FlowRate { get; set; }
        public int Index { get; set; }
        public double InsideDiameter { get; set; }
        public string Name { get; set; }
        public double PauseTime { get; set; }
        public int RollerCount { get; set; }
        public double RunTime { get; set; }
        public bool UseRPM { get; set; }
        public double Volume { get; set; }
        public Enumerators.VolumeUnits VolumeUnits { get; set; }
        public Enumerators.FlowRateUnits FlowRateUnits { get; set; }
        public Enumerators.Direction Direction { get; set; }
        public Enumerators.OperatingMode PumpMode { get; set; }

        #endregion
    }
}

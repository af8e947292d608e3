using System;
using System.Linq;
using System.IO.Ports;
using static Calbedor.Cydevio.PumpControl.Enumerators;

namespace Calbedor.Cydevio.PumpControl.Comm
{
    public class Protocol
    {
        #region General Commands
        public const String SetAddress = "@";
        public const String GetSetEventEnable = "xE";
        public const String GetSupportedProtocol = "x!";
        #endregion

        #region Main Operation Commands
        public const String StartPumping = "H";
        public const String StopPumping = "I";
        public const String Clockwise = "J";
        public const String Counterclockwise = "K";
        public const String GetDirection = "xD";
        public const String PausePumping = "xI";
        public const String GetSetFlowRate = "f";
        #endregion

        #region Operating Modes
        public const String VolumeOverTimeMode = "G";
        public const String RPMMode = "L";
        public const String FlowRateMode = "M";
        public const String TimeMode = "N";
        public const String VolumeMode = "O";
        public const String TimePauseMode = "P";
        public const String VolumePauseMode = "Q";

        public const String GetSetRPM = "S";
        public const String GetSetVolume = "v";
        public const String UseFlowRate = "xf";
        public const String GetCurrentPumpMode = "xM";
        #endregion

        #region Pumping Options
        public const String GetSetPauseTime = "xP";
        public const String GetSetRunTime = "xT";
        /// <summary>
        /// The command for this constant is a single double-quote character.
        /// </summary>
        public const String GetSetCycleCount = "\"";
        #endregion

        #region System Parameters
        public const String GetMaxFlowRate = "!";
        public const String GetSetInsideDiameter = "+";
        public const String GetSetBacksteps = "%";
        public const String GetSetCalibrationDirection = "xR";
        public const String GetSetCalibrationVolumeTarget = "xU";
        public const String GetSetCalibrationVolumeMeasured = "xV";
        public const String GetSetCalibrationTime = "xW";
        public const String GetTimeSinceLastCalibration = "xX";
        public const String StartCalibration = "xY";
        public const String CancelCalibration = "xZ";
        public const String GetSetPumpChannelCount = "xA";
        public const String GetSetChannelRollerCount = "xB";
        public const String GetChannelTotalRevolutions = "xC";
        public const String GetChannelVolumeTotal = "xG";
        public const String ResetChannelVolumeTotal = "xH";
        public const String GetChannelTimeTotal = "xJ";
        public const String ResetChannelTimeTotal = "xK";
        public const String GetSetPumpLanguage = "xL";
        public const String SetPumpDisplayName = "xN";
        public const String ResetChannelTotalRevolutions = "xQ";
        public const String GetSetPumpSerialNumber = "xS";
        /// <summary>
        /// This is the whole command string for starting a firmware update; it is not a prefix.
        /// </summary>
        public const String BeginFirmwareUpdate = "xFFFFF";
        public const String GetFirmwareVersion = "(";
        public const String ResetPumpToDefaults = "0";
        #endregion

        #region Event Messages
        public const String ChannelStatusUpdate = "U";
        public const String ChannelStop = "X";
        /// <summary>
        /// CalibrationStopped and Paused are both "B"; which one is meant depends on whether the
        /// message is an event or a general response.
        /// </summary>
        public const String CalibrationStopped = "B";
        #endregion

        #region General Responses
        public const String EventCharacter = "^";
        public const String Pumping = "A";
        public const String Paused = "B";
        public const String Stopped = "C";
        public const String CalibrationPumping = "D";
        public const String CalibrationPending = "E";
        public const String Ack = "*";
        public const String Failed = "#";
        public const String Negative = "-";
        public const String Positive = "+";
        #endregion

        #region Special Values
        /// <summary>
        /// Calibration time is in tenths of a second, like the other pump times, so this limit is
        /// 359640 seconds.
        /// </summary>
        public const long MaxCalibrationTime = 3596400;
        #endregion

        #region Protocol Version
        public const String ProtocolVersion = "2";
        #endregion

        #region - Custom -

        #region Special Message Commands
        /// <summary>
        /// This is not an actual protocol message. This will retreive the total run time (including cycles)
        /// in a normal mode (Flow Rate, Volume, Time, or VolumePause). We will use this to calculate the 
        /// speed in RPM in the RPM mode. It's the best way to get the optimal flow rate, because it takes into
        /// account any truncation that happens during the sending of messages to the pump.
        /// </summary>
        public const String GetSegmentRunTime = "xv";

        /// <summary>
        /// This is not an actual protocol message. This will retreive the run time in RPM mode.
        /// </summary>
        public const String GetSegmentRunTimeRPM = "xw";
        #endregion

        #region Value Conversion Methods

        /// <summary>
        /// Converts the underlying volume value (based on what is being displayed)
        /// to a corresponding value in ml (as an exponent).
        /// </summary>
        public static String ConvertVolumeValueToExponent(double value, VolumeUnits units)
        {
            double valueInML = ConvertVolumeToML(value, units);
            // Four significant digits with the exponent always signed. For example, 12.5 ml
            // formats as "1.250e+1", which becomes "1250+1" once the marks are removed.
            String result = String.Format("{0:0.000e+0}", valueInML);

            result = result.Replace("e", "");
            result = result.Replace(".", "");
            // The comma is removed as well because cultures that use a decimal comma write the
            // mantissa with a comma instead of a dot.
            result = result.Replace(",", "");

            return result;
        }

        /// <summary>
        /// Converts the underlying volume value (based on what is being displayed)
        /// to a corresponding value in ml (as a double).
        /// </summary>
        /// <param name="value"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        private static double ConvertVolumeToML(double value, VolumeUnits units)
        {
            switch (units)
            {
                case VolumeUnits.L:
                    return value * 1000;
                case VolumeUnits.ml:
                    return value;
                case VolumeUnits.ul:
                    return value / 1000;
                default:
                    // Unknown units pass the value through unchanged, as if it were already in ml.
                    return value;
            }
        }

        /// <summary>
        /// Converts the underlying flow rate value (based on what is being displayed) to a 
        /// corresponding value in ml/min (as an exponent).
        /// </summary>
        public static String ConvertFlowRateValueToExponent(double value, FlowRateUnits units)
        {
            if (units == FlowRateUnits.RPM)
                return Convert.ToInt32(value * 100).ToString().PadLeft(6, '0');

            // Ranges the pump cannot represent in four digits, such as negative values, are not
            // rejected here.
            double valueInMLPerMin = ConvertFlowRateToMLPerMin(value, units);
            String result = String.Format("{0:0.000e+0}", valueInMLPerMin);

            result = result.Replace("e", "");
            result = result.Replace(".", "");
            result = result.Replace(",", "");

            return result;
        }

        /// <summary>
        /// Converts the underlying flow rate value (based on what is being displayed) to a 
        /// corresponding value in ml/min (as a double).
        /// </summary>
        private static double ConvertFlowRateToMLPerMin(double value, FlowRateUnits units)
        {
            switch (units)
            {
                case FlowRateUnits.L_min:
                    return value * 1000;
                case FlowRateUnits.ml_min:
                    return value;
                case FlowRateUnits.ul_min:
                    return value / 1000;
                //We really shouldn't get here:
                default:
                    return value;
            }
        }

        /// <summary>
        /// Converts a flow rate to a double and determines what units the value should
        /// be displayed as (by reference).
        /// </summary>
        public static double ConvertExponentToFlowRate(String value, out FlowRateUnits units)
        {
            // Inserting a dot after the first digit turns a mantissa-and-exponent reply into a
            // number that double.Parse reads, for example "1250e+1" into "1.250e+1". The parse
            // uses the invariant culture, so the dot is read as the decimal point in any locale.
            double rate = double.Parse(value.Insert(1, "."), System.Globalization.CultureInfo.InvariantCulture);
            // Values below 0.01 ml/min are shown in ul/min and values of 1000 or more in L/min.
            // Zero stays in ml/min.
            if (rate < 0.01 && rate != 0)
            {
                rate *= 1000;
                units = FlowRateUnits.ul_min;
            }
            else if (rate >= 1000)
            {
                rate /= 1000;
                units = FlowRateUnits.L_min;
            }
            else
                units = FlowRateUnits.ml_min;

            return rate;
        }

        /// <summary>
        /// Converts a volume to a double and determines what units the value should
        /// be displayed as (by reference).
        /// </summary>
        public static double ConvertExponentToVolume(String value, out VolumeUnits units)
        {
            // The same parsing and unit choice as for flow rate: below 0.01 ml becomes ul, 1000 ml
            // or more becomes L.
            double volume = double.Parse(value.Insert(1, "."), System.Globalization.CultureInfo.InvariantCulture);
            if (volume < 0.01 && volume != 0)
            {
                volume *= 1000;
                units = VolumeUnits.ul;
            }
            else if (volume >= 1000)
            {
                volume /= 1000;
                units = VolumeUnits.L;
            }
            else
                units = VolumeUnits.ml;

            return volume;
        }

        /// <summary>
        /// Converts the value received from the pump (1/10th second) into a double.
        /// </summary>
        public static double ConvertTime(String value)
        {
            int tentsOfSeconds = Convert.ToInt32(value);
            // Dividing by 10.0 keeps the fractional part, so "125" becomes 12.5 seconds instead of
            // being truncated to 12.
            return tentsOfSeconds / 10.0;
        }
        #endregion

        #region Protocol Utility Commands
        /// <summary>
        /// Gets the command needed to set the mode.
        /// </summary>
        public static String GetProtocolForMode(OperatingMode mode)
        {
            switch (mode)
            {
                case OperatingMode.FlowRateMode:
                    return FlowRateMode;
                case OperatingMode.VolumeMode:
                    return VolumeMode;
                case OperatingMode.VolumePauseMode:
                    return VolumePauseMode;
                case OperatingMode.TimeMode:
                    return TimeMode;
                case OperatingMode.TimePauseMode:
                    return TimePauseMode;
                case OperatingMode.VolumeOverTimeMode:
                    return VolumeOverTimeMode;
                case OperatingMode.RPMMode:
                    return RPMMode;
                default:
                    // VariableFlowRate and any unlisted mode give an empty command.
                    return "";
            }
        }
        #endregion
        #endregion
    }
}

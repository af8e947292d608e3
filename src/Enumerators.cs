/*
 * Groups named numeric codes for pump direction, flow and volume units, run state, operating mode,
 * display language and communication settings; explicit values keep each member's number stable.
 */
namespace Calbedor.Cydevio.PumpControl
{
	public class Enumerators
	{
		public enum Direction
		{
			Clockwise =		1,
			Counterclockwise	=	2
		}
		
		public enum FlowRateUnits
		{
			RPM	=	0,		
			L_min	=	1,	
			ml_min	=	2,	
			ul_min	=	3	
		}

		public enum RunState
		{
			Running	=	0,
			Paused	=	1,
			Stopped	=	2,
		}

		public enum OperatingMode
		{
			Disabled			=	0, 	
			FlowRateMode			=	1,
			VolumeMode			=	2,
			VolumePauseMode			=	3, 
			TimeMode			=	4, 
			TimePauseMode			=	5, 
			VolumeOverTimeMode		=	6, 
			RPMMode				=	7, 
			VariableFlowRate		=	8, 
			/// <summary>
			/// Numbering jumps from 8 to 11, so casting 9 or 10 to OperatingMode gives a value with
			/// no name.
			/// </summary>
			GetSetFlowRate			=	11, 
			GetSetRPM			=	12, 
			GetSetVolume			=	13,
 			GetCurrentPumpMode		=	14,
 			GetSetPauseTime			=	15,
 			GetSetRunTime			=	16,
 			GetSetCycleCount		=	17,
 			UseFlowRate			=	18 
		}

		public enum VolumeUnits
		{
			L	=	0,					
			ml	=	1,				
			ul	=	2			
		}

		public enum PumpLanguage
		{
			English		=	0,
			/// <summary>
			/// These member names use accented letters, which C# identifiers allow.
			/// </summary>
			Français	= 	1,
			Español 	= 	2,
			Deutsch 	= 	3
		}

		public enum CommManagement
		{
			GetSetEventEnable		=	0,	
			GetSupportedProtocolVersion	=	1,	
		}		
	}
}

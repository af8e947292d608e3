using Calbedor.Cydevio.PumpControl.Comm;

namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// Represents a packet sent or received to or from the pump.
	/// </summary>
    [System.Serializable()]
	public class Message
	{
		/// <summary>
		/// Constructs a message with default values.
		/// </summary>
		public Message()
		{
			// -1 marks a message that has no channel. BuildMessage writes it as "-1".
			ChannelNumber = -1;
			Command = string.Empty;
			OriginalMessageText = string.Empty;
			RequestType = Comm.Enumerators.RequestType.None;
			Text = string.Empty;
		}

		/// <summary>
		/// Constructs a message with the given message text and default values otherwise.
		/// </summary>
		/// <param name="messageData">The data to which Data will be set.</param>
		public Message(string messageData) : this()
		{
			// Null becomes an empty string and outer whitespace is removed, so Text is never null.
			this.Text = (messageData ?? "").Trim();
		}

		/// <summary>
		/// Copies a message into a new object.
		/// </summary>
		/// <param name="message">The message to copy.</param>
		public Message(Message message) : this()
		{
			// The copy takes the source's trimmed text, channel, original text, request type and
			// command.
			this.Text = (message.Text ?? "").Trim();
			this.ChannelNumber = message.ChannelNumber;
			this.OriginalMessageText = message.OriginalMessageText;
			this.RequestType = message.RequestType;
			this.Command = message.Command;
		}

		/// <summary>
		/// Constructs a message using the given channel number and
		/// request type string.  Other values are set to default.
		/// </summary>
		/// <param name="channelNumber">The channel number for the 
		/// message.</param>
		/// <param name="requestType">The request type for the message, given
		/// as a string.</param>
		public Message(int channelNumber, object requestType)
			: this()
		{
			this.ChannelNumber = channelNumber;
			// The cast throws if requestType is not a string. A null string becomes an empty
			// command.
			this.SetCommand((string)requestType);
			// The request type is derived from the same untrimmed string that became the command.
			this.RequestType = ComPort.SetMessageRequestType((string)requestType);
		}

		/// <summary>
		/// Constructs a message using the given data and channel number values.
		/// </summary>
		/// <param name="messageData">The data to which Data will be set.</param>
		/// <param name="channelNumber">The channel number. Other values other than
		/// Data are set to defaults.</param>
		public Message(string messageData, int channelNumber) : this()
		{
			this.Text = (messageData ?? "").Trim();
			this.ChannelNumber = channelNumber;
		}

		/// <summary>
		/// Constructs a message and sets the data, channel number, and request 
		/// type from the parameters.  Every other value is set to the default value.
		/// </summary>
		/// <param name="messageData">The data to which Data will be set.</param>
		/// <param name="channelNumber">The channel number.</param>
		/// <param name="requestType">The request type to convert to a
		/// RequestType enumerator.</param>
		public Message(string messageData, int channelNumber, object requestType)
			: this()
		{
			this.Text = (messageData ?? "").Trim();
			this.ChannelNumber = channelNumber;
			this.SetCommand((string)requestType);
			this.RequestType = ComPort.SetMessageRequestType((string)requestType);
		}

		/// <summary>
		/// Constructs a message using the given data, channel number, request,
		/// and segment values.
		/// </summary>
		/// <param name="messageData">The data for the message.</param>
		/// <param name="channelNumber">The channel number for the message.</param>
		/// <param name="requestType">The request type for this message.</param>
		/// <param name="segment">The segment number for this message.</param>
		public Message(string messageData, int channelNumber, object requestType, ChannelRoutineSegment segment)
			: this(messageData, channelNumber, requestType)
		{
			// The segment is kept only on this overload. All other constructors leave it null.
			this.Segment = segment;
		}


		/// <summary>
		/// The channel for which this message is.
		/// </summary>
		public int ChannelNumber { get; set; }

		/// <summary>
		/// The text of the IO Command, part of the Text.
		/// </summary>
		public string Command { get; set; }

		/// <summary>
		/// The text contained in the original message.
		/// </summary>
		public string OriginalMessageText { get; set; }

		/// <summary>
		/// The request type that can be associated to this message.
		/// </summary>
		public Comm.Enumerators.RequestType RequestType { get; set; }
		
		/// <summary>
		/// The message to be sent to the pump, not including the channel, command, or CR or LF.
		/// </summary>
		public string Text { get; private set; }
		
		/// <summary>
		/// The segment for which this message was sent.
		/// </summary>
		public ChannelRoutineSegment Segment { get; set; }


		/// <summary>
		/// Builds a string from this message that can be sent as is to the pump.
		/// </summary>
		/// <returns>A properly formatted string.</returns>
		public string BuildMessage()
		{
			// The parts are joined with no separators or line ending. For example, channel 2,
			// command "X" and text "5" give "2X5".
			return ChannelNumber.ToString () + Command + Text;
		}

		/// <summary>
		/// Sets the Command field to the trimmed text.
		/// </summary>
		/// <param name="text">The new command.</param>
		public void SetCommand(string text)
		{
			// Like Text, Command is never null after this.
			Command = (text ?? "").Trim();
		}


	}
}

using System;
using System.Windows.Forms;

namespace Privitix.Protocols.SMS
{
	/// <summary>
	///  Defines the different SMS text message api type for sending SMS
	///  and reading SMS
	/// </summary>
	enum PhoneType
	{
		/// <summary>
		///  The Mobile equipment Phone API
		/// </summary>
		ME = 0,		
		/// <summary>
		/// The Mobile Terminal Phone API
		/// </summary>
		MT = 1
	}

	/// <summary>
	/// States the format of the message for the SMS or
	/// type of message in the SMS.
	/// </summary>
	public enum SMSStatus
	{
		/// <summary>
		/// The message is a sent message.
		/// </summary>
		Sent = 0,		
		/// <summary>
		/// The sms text message is new.
		/// </summary>
		New = 1,
		/// <summary>
		/// The message is an unsent message.
		/// </summary>
		Unsent = 2,
		/// <summary>
		/// Sms text message has been read from the client.
		/// </summary>
		Read = 3,
		/// <summary>
		/// Sms text message is unread.
		/// </summary>
		Unread = 4,
		/// <summary>
		/// The SMS is empty.
		/// </summary>
		Empty = 5
	}

	/// <summary>
	///  States the format of the current message
	/// </summary>
	enum CompatibleMode
	{
		/// <summary>
		///  The message is a text message.
		/// </summary>
		Text = 0,
		/// <summary>
		/// The message is a binary message.
		/// </summary>
		Binary = 1,
		/// <summary>
		/// The SMS suppoprts both text and binary Compatible Modes.
		/// </summary>
		All = 2,
		/// <summary>
		/// The compatible modes are not set
		/// </summary>
		NotSet
	}

	/// <summary>
	/// ErrorCodeType enum class - States the different type of errors
	/// possible during a SMS Reading or Sending session.
	/// </summary>
	public enum ErrorCodeType 
	{

		/// <summary>
		/// The phone call could not be placed for some reason, this can be for
		/// parameters such as signal strength and battery power.
		/// </summary>
		SendingDeviceError = 0,

		/// <summary>
		/// Error reported from the phone while sending the SMS.
		/// Please make sure that the destination number is correctly
		/// written  without any dashes '-','/' or ',' etc...
		/// </summary>	
		SendingException,
		/// <summary>
		///  An error occured while reading the SMS.
		/// </summary>
		Reading,

		/// <summary>
		///  No connection with the modem or serial port
		/// </summary>
		NoConnection,

		/// <summary>
		/// The Phone cannot be connected while it has already been Connected.
		/// </summary>
		AlreadyConnected,

		/// <summary>
		///  An SMS error occured, the passed SMS may be in a unsupported
		///  format.
		/// </summary>
		UnknownFormat,

		/// <summary>
		///  Unable to find a SMS text message with the corresponding index
		/// in the request. Try to resend the request by calling the method
		/// below again.
		/// </summary>
		MessageNotFound,

		/// <summary>
		///  Unable to dial, refer to the phone manual.
		/// Most probably caused by wrong formatted phone number.
		/// </summary>
		PhoneNumberIncorrect,

		/// <summary>
		/// Null reference was caught while writing the stream,
		/// inputted a null string.
		/// </summary>
		NullStream,

		/// <summary>
		/// Empty string was inputted.
		/// </summary>
		NullString,

		/// <summary>
		///  Member field of the class is not set. Must call the init()
		///  method before the functionality could be used.
		/// </summary>
		NotSet,
		/// <summary>
		/// Unable to connect the phone. Check that the communication cable is connected 
		/// properly and the COM port used is correct is attempted. Try other COM ports
		/// to find the correct port.
		/// </summary>
		UnableToConnect,

		/// <summary>
		/// Unable disconnect the port.
		/// </summary>
		UnableToDisconnect,
		/// <summary>
		/// An unknown error with the developing the product caught the exception.
		/// </summary>
		SystemException,

		/// <summary>
		/// After some time waiting the Phone does not respond.
		/// Try the method again.
		/// </summary>
		TimeOut,
		/// <summary>
		/// You have sent an empty message.
		/// </summary>
		EmptyMessage,

		/// <summary>
		/// The Phone does not support Text Message reading and writing, this can happen
		/// with very cheap phones.
		/// </summary>
		TextModeNotSupported,

		/// <summary>
		/// The Phone is currently communicating with another application most likely.
		/// </summary>
		Communicating,

		/// <summary>
		/// This error code means the device neither Supports 
		/// Text or Binary messages.
		/// </summary>
		TextAndBinaryUnsupported,
		/// <summary>
		/// Sending SMS not completed. Check sending error with GetMessageBuffer() method.
		/// </summary>
		NotCompleted,
		/// <summary>
		/// The device does not support one of following: disablei std. indexing,
		/// resend, or cancel.
		/// </summary>
		IndexNotSupported
	}

	/// <summary>
	///  SMSEventHandler delegate
	/// </summary>
	public delegate void SMSEventHandler(object sender, SMSEventArgs e);
}

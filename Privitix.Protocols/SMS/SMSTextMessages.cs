/*
 * Holds the error texts that the SMS code passes to exceptions such as ArgumentNullException and
 * ArgumentException. The fields are static and not readonly, so code in the assembly can replace a
 * text at run time, and every later use sees the new text.
 */
namespace Privitix.Protocols.SMS
{
	/// <summary>
	/// User-facing error texts. Entries with {0} are format strings that expect exactly one
	/// argument from String.Format.
	/// </summary>
	internal class SMSTextMessages
	{		
		/// <summary>
		/// If this text is used without String.Format, the "{0}" placeholder appears literally in
		/// the message. If it is passed to String.Format with no argument, String.Format throws
		/// FormatException.
		/// </summary>
		internal static string ErrorSendingDeviceError = "Unable to send message. Device responded with an error: {0} .\nTry restarting the device.";
		internal static string ErrorSendingException = "Unable to send message. For more info see inner exception.";
		internal static string ErrorCommunicating = "Error communicating with the remote device. {0} .\nTry restarting the device.";
		internal static string ErrorNoConnection = "Not connected to a stream.";
		internal static string ErrorAlreadyConnected = "Already connected to a stream.";
		internal static string ErrorUnknownFormat = "Message format is uknown/unsupported";
		internal static string ErrorPhoneNumberIncorrect = "Device not accepting to send SMS or phone number incorrect. {0}";
		/// <summary>
		/// PhoneNumber's constructor also uses this stream text when its phone number string is
		/// null, so the message can name a stream even when no stream is involved.
		/// </summary>
		internal static string ErrorNullStream = "The given service stream argument is equal to null.";
		/// <summary>
		/// SMSMessage uses this text for a null phone number as well as for null text. Its
		/// two-argument constructor and its TextMessage and Number setters all raise it.
		/// </summary>
		internal static string ErrorNullString = "The given message string is equal to null.";
		internal static string ErrorMessageIndex = "Message index cannot be less than 1.";		
		internal static string ErrorNullArgument = "The given argumnet(s) is null.";
		/// <summary>
		/// Same text as ErrorUnableToDisConnect; changing one does not change the other.
		/// </summary>
		internal static string ErrorUnableToConnect = "This exception can be thrown if for example the remote device is not turn on or is not responding properly. It could also be due to an error with the service stream. See inner exception for more information.";
		internal static string ErrorUnableToDisConnect = "This exception can be thrown if for example the remote device is not turn on or is not responding properly. It could also be due to an error with the service stream. See inner exception for more information.";
		internal static string ErrorReading = "There was an error message when reading from the device. Device responded with an error: {0}";
		internal static string ErrorSystemException = "An internal exception was thrown. This could be because the stream has been closed bythe remote device. See inner exception for more info.";
		internal static string ErrorTimeout = "The remote device did not respond in reasonable enough time. Check if the device supports AT commands via the serial port and/or dial up networking. Make sure that it is bonded and try restarting it.";		
		internal static string ErrorEmptyMessage = "Empty message or non supported format.";
		internal static string ErrorTextModeNotSupported = "Text mode not supported on this device. Try binary mode.";
		internal static string ErrorTextBinary = "This device does not support text mode or binary mode.";
		/// <summary>
		/// Shown when a second call arrives while one is still running.
		/// </summary>
		internal static string ErrorNotCompleted = "An operation is started but has not completed. For example, a ReadSMSAsyncis called but the SMSReadMessageCompleted event handler has not been called before a newReadSMSAsync is called.";
		/// <summary>
		/// PhoneNumber fills {0} with the number exactly as given, including any leading '+'. It
		/// raises this whenever Int64.Parse rejects the digits, for example for "12a4" or for a
		/// number longer than nineteen digits.
		/// </summary>
		internal static string ErrorInvalidNumber = "The phone number is invalid. Use numbers only. (Except beginning +): {0}";
	}
}

/*
 * Holds the message texts that the AT classes pass to their exceptions, kept as static fields that
 * can be reassigned at run time.
 */
namespace Privitix.Protocols.AT
{
	/// <summary>Used for holding text messages.</summary>
	internal class ATTextMessages
	{
		/// <summary>
		/// The two placeholders take the data sent and then the data received, so any formatting
		/// call must supply both, in that order.
		/// </summary>
		internal static string ErrorReadTimeout = "Time out during read from the device. Data sent: {0}. Data received: {1}";
		internal static string ErrorWriteTimeout = "Time out during write to the device. Data sent: {0}. Data received: {1}";
		internal static string ErrorNoConnection = "Not connected to a stream."; 
		/// <summary>
		/// The serial reader passes this text to ATException with the caught read exception as its
		/// inner exception.
		/// </summary>
		internal static string ErrorReadUnexpected = "Unexpected error during read operation. {0}"; 
		/// <summary>
		/// WriteStreamData throws with this text alone, without the underlying write exception.
		/// </summary>
		internal static string ErrorWriteUnexpected = "Uexpected error during write operation.";
		internal static string ErrorNotCompleted = "An ExecuteAT method is already called but has not finished.";
		internal static string ErrorUnableToConnect = "This exception can be thrown if for example the remote device is not turn on or is not responding properly. It could also be due to an error with the service stream. See inner exception for more information.";
		internal static string ErrorUnableToDisconnect = "This exception can be thrown if for example the remote device is not turn on or is not responding properly. It could also be due to an error with the service stream. See inner exception for more information.";
		internal static string ErrorNullStream = "The given service stream argument is equal to null.";
		/// <summary>
		/// The ATEventArgs and ATErrorEventArgs constructors pass this text to
		/// ArgumentNullException when a result, message or exception argument is null.
		/// </summary>
		internal static string ErrorNullString = "The given message string is equal to null.";
		internal static string ErrorSystemException = "An internal exception was thrown. See inner exception for more info.";
		internal static string ErrorEventException = "An exception was thrown during event callback";
	}
}

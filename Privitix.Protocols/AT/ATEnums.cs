namespace Privitix.Protocols.AT
{
	/// <summary>
	/// Type of the AT Command, use to differentiate
	/// between different types of commands that require
	/// an extra character
	/// </summary>
	enum ATCommandType
	{
		/// <summary>
		/// Standard is 0, and the rest follow in declared order, so inserting a member shifts every
		/// later value.
		/// </summary>
		Standard = 0,
		ATCMGR,
		ATDT,
		ATD,
		ATCMGS,
		ATCMGW,
		ATCPMS
	}

	/// <summary>
	/// Values are numbered from 0 in declared order; callers comparing stored numbers depend on
	/// this order, so new members belong at the end.
	/// </summary>
	public enum ATErrorCodeType
	{
		// Write errors
 		/// <summary>
		/// Error writing on the serial port, the connection is lost.
		/// Try to connect the MODEM again by using the AT Connect() method.
		/// A loss of connection is most often caused by a bad cable or a broken
		/// AT Interface program.
		/// </summary>
		NoConnection = 0,
				
		// Write errors
		/// <summary>
		/// The System has thrown a NullReferenceException while trying to write.
		/// Usually caused by putting NULL into the StreamWrite method.
		/// </summary>
		NullStream,
		/// <summary>
		/// An error has occured while trying to write, a null string was inputted
		/// into the StreamWrite method.
		/// </summary>
		NullString,
		/// <summary>
		/// A member variable is not set, while doing an operation that requires it.
		/// Mostly caused if the AT Connect() method has not been called upon after the AT class 
		/// object was creaed.
		/// </summary>
		NotSet,
		// Connection errors
		/// <summary>
		/// Unable to connect to the MODEM. Check that the cable is connected and
		/// the correct port is chosen.
		/// </summary>
		UnableToConnect,
		// Write / Read errors
		/// <summary>
		/// The command gave no response. The most probable cause for a ReadTimeout
		/// is if the MODEM for some reason stops giving reply to the AT interface program.
		/// </summary>
		ReadTimeout,
		// Write errors
		/// <summary>
		/// The AT interface program did not receive the command within the specified
		/// time. A likely cause for a WriteTimeout is when a command expects extra data to
		/// complete it correctly such as the extra hex character required for an SMS to be sent
		/// or the remote number for an ATDT command.
		/// </summary>
		WriteTimeout,
		/// <summary>
		/// Command not completed, check cause of failure with GetMessageBuffer() method.
		/// </summary>		
		NotCompleted,
		/// <summary>
		/// Unable to disconnect, check that both the serial port and MODEM is connected and responding.
		/// </summary>
		UnableToDisconnect,
		// Exception errors
		/// <summary>
		/// Internal, unexpected error occured. Please save the logs and contact customer support
		/// to help us identify this error.
		/// </summary>
		SystemException,
		/// <summary>
		/// Unable to open the serial port.
		/// </summary>
		UnableToOpenStream,
		/// <summary>
		/// Unable to close the serial port.
		/// </summary>
		UnableToCloseStream,
		/// <summary>
		/// Reading from the serial port failed.
		/// </summary>
		FailedToReadFromStream,
		/// <summary>
		/// Writing to the serial port failed.
		/// </summary>
		FailedToWriteToStream
	}
}

namespace Privitix.Protocols.Obex
{
	/// <summary>
	/// Types of result returned by the client.
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// Connection that was aborted.
		/// </summary>
		Aborted,
		/// <summary>
		/// Already connected.
		/// </summary>
		AlreadyConnected,
		/// <summary>
		/// Already copying.
		/// </summary>
		AlreadyCopying,
		/// <summary>
		/// Bad request error is the request was incomplete 
		/// and a repeated operation is acceptable.
		/// </summary>
		BadRequest,
        /// <summary>
        /// Unable to connect.
        /// </summary>
        UnableToConnect,
        /// <summary>
        /// Disconnet failed.
        /// </summary>
        DisconnectFailed,
		/// <summary>
		/// The server refuses to fulfill the request.
		/// </summary>
		Forbidden,
		/// <summary>
		/// Delete Directory Failed.
		/// </summary>
		DeleteDirectoryFailed,
		/// <summary>
		/// Internal server error.
		/// </summary>
		InternalServerError,
		/// <summary>
		/// Not acceptable - wrong MIME type.
		/// </summary>
		NotAcceptable,
		/// <summary>
		/// Method not allowed - Not connected!
		/// </summary>
		NoConnection,
		/// <summary>
		/// The requested object was not found on the server.
		/// </summary>
		NotFound,
		/// <summary>
		/// Create Folder Denied.
		/// </summary>
		CreateFolderDenied,
		/// <summary>
		/// Send Denied.
		/// </summary>
		SendDenied,
		/// <summary>
		/// Security aborted the connection.
		/// </summary>
		SecurityAbort,
		/// <summary>
		/// Multiple operations.
		/// </summary>
		OperationsPending,
		/// <summary>
		/// Not implemented.
		/// </summary>
		NotImplemented,
		/// <summary>
		/// Service unavailable.
		/// </summary>
		ServiceUnavailable,
		/// <summary>
		/// Operating system error.
		/// </summary>
		SystemError,
		/// <summary>
		/// Stream error.
		/// </summary>
		StreamError,
		/// <summary>
		/// Timeout.
		/// </summary>
		Timeout,
		/// <summary>
		/// The server denies the request because the request 
		/// is in a format not supported by the recquested 
		/// resource for the recquested method.
		/// </summary>
		UnsupportedMediaType,
        /// <summary>
        /// Conflict.
        /// </summary>
        Conflict,
		/// <summary>
		/// Unknown OBEX error.
		/// </summary>
		UnknownObexError,
        /// <summary>
        /// Wrong Service.
        /// </summary>
        WrongService,
		/// <summary>
		/// No errror.
		/// </summary>
		NoError
	}
}

namespace Privitix.Protocols.Obex
{
	/// <summary>
	/// Types of events raised by Obex Client.
	/// </summary>
	public enum EventType
	{
		/// <summary>
		/// Connect.
		/// </summary>
		ConnectBegin,
		/// <summary>
		/// Connected.
		/// </summary>
		ConnectEnd,
		/// <summary>
		/// Disconnect.
		/// </summary>
		DisconnectBegin,
		/// <summary>
		/// Disconnected.
		/// </summary>
		DisconnectEnd,
		/// <summary>
		/// Delete.
		/// </summary>
		DeleteBegin,
		/// <summary>
		/// Deleted.
		/// </summary>
		DeleteEnd,
		/// <summary>
		/// Set path.
		/// </summary>
		SetPathBegin,
		/// <summary>
		/// Set path.
		/// </summary>
		SetPathEnd,
		/// <summary>
		/// Get path.
		/// </summary>
		GetPathBegin,
        /// <summary>
        /// Create Folder Start.
        /// </summary>
        CreateDirectoryStart,
        /// <summary>
        /// Create Folder done.
        /// </summary>
        CreateDirectoryEnd,
        /// <summary>
        /// Get path done.
        /// </summary>
        GetPathEnd,
		/// <summary>
		/// Get file or folder.
		/// </summary>
		GetFileBegin,
		/// <summary>
		/// Get File or Folder done.
		/// </summary>
		GetFileEnd,
		/// <summary>
		/// Get progress on file.
		/// </summary>
		GetFileProgress,
		/// <summary>
		/// Put file over.
		/// </summary>
		PutFileBegin,
		/// <summary>
		/// Put file
		/// </summary>
		PutFileEnd,
        /// <summary>
        /// Put progress.
        /// </summary>
        PutFileProgress,
		/// <summary>
		/// Error event type.
		/// </summary>
		Error
	}
}

using System;

namespace Privitix.Protocols.Obex
{
	/// <summary>
	/// Arguments passed with OBEX events.
	/// </summary>
	public class ObexEventArgs : EventArgs
	{
		/// <summary>
		/// Set once at construction; subclasses pass a fixed type, so error arguments always report
		/// EventType.Error.
		/// </summary>
		private EventType m_EventType;

		internal ObexEventArgs (EventType EventType)
		{
			m_EventType = EventType;
		}

		/// <summary>
		/// Return event type.
		/// </summary>
		public EventType Event
		{
			get { return m_EventType; }
		}
	}

	/// <summary>
	/// Arguments to pass to the event: OnError.
	/// Error Code and error message. 
	/// </summary>
	public class ObexErrorEventArgs : ObexEventArgs
	{
		/// <summary>
		/// Defaults stand when a constructor leaves a field unset, so Message is empty rather than
		/// null and SystemException is null unless supplied.
		/// </summary>
		private ErrorCode m_error = ErrorCode.NoError;
		private string m_message = "";
        private  System.Exception m_exception = null;

		/// <summary>
		/// Error code that occurred.
		/// </summary>
		public ErrorCode Error
		{
			get { return m_error; }
		}

		/// <summary>
		/// Error message.
		/// </summary>
		public string Message 
		{
			get { return m_message; }
		}

        /// <summary>
        /// System Exception (if exist).
        /// </summary>
        public System.Exception SystemException
        {
            get { return m_exception; }
        }

        /// <summary>
        /// Use this form when no underlying exception caused the error; SystemException then stays
        /// null.
        /// </summary>
        public ObexErrorEventArgs(ErrorCode error, string message)
            : base(EventType.Error)
            {
                m_error = error;
                m_message = message;
            }

		public ObexErrorEventArgs(ErrorCode error, string message, System.Exception exc) : base(EventType.Error)
		{
			m_error = error;
			m_message = message;
			m_exception = exc;
		}
	}

    /// <summary>
    /// Progress arguments for copy events; Position counts up toward Size, so a handler can compute
    /// a fraction as Position divided by Size once Size is above zero.
    /// </summary>
    public class ObexCopyEventArgs : ObexEventArgs
    {
        private long m_position;
        private long m_size;
        private System.IO.Stream m_stream;

        /// <summary>
        /// The stream is handed to handlers as given and is not owned by these arguments.
        /// </summary>
        internal ObexCopyEventArgs(EventType EventType, long position, long size, System.IO.Stream stream)
            : base(EventType)
        {
            m_size = size;
            m_position = position;
            m_stream = stream;
        }

        /// <summary>
        /// Stream.
        /// </summary>
        public System.IO.Stream Stream
        {
            get { return m_stream; }
        }

        /// <summary>
        /// Size of the file or folder.
        /// </summary>
        public long Size
        {
            get { return m_size; }
        }

        /// <summary>
        /// Position within the size.
        /// </summary>
        public long Position
        {
            get { return m_position; }
        }
    }

	public delegate void ObexEventHandler(object sender, ObexEventArgs e);
}

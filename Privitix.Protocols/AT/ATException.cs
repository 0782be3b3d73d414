using System;

namespace Privitix.Protocols.AT
{
	/// <summary>This exception is thrown by classes in this application.</summary>
	public class ATException : System.ApplicationException
	{
        /// <summary>
        /// Defaults to the enum's zero value when a constructor without a code is used.
        /// </summary>
        private ATErrorCodeType m_ErrorCode;

		/// <summary>Creates a new instance of the ATException class.</summary>
		public ATException() : base()
		{
		}

        /// <summary>Creates a new instance of the ATException class.</summary>
        /// <param name="ErrorCode">Set error code.</param>
        public ATException(ATErrorCodeType ErrorCode) : base()
        {
            this.ErrorCode = ErrorCode;
        }
        
        /// <summary>Creates a new instance of the ATException class.</summary>
		/// <param name="ErrorCode">Set error code.</param>
		/// <param name="Message">The exception message.</param>
        public ATException(ATErrorCodeType ErrorCode, string Message) : base(Message)
        {
            this.ErrorCode = ErrorCode;
        }

		/// <summary>Creates a new instance of the ATException clas.</summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="inner">The exception that caused this exception to be thrown.</param>
		public ATException(string message, System.Exception inner) : base(message, inner)
		{
		}

        /// <summary>Creates a new instance of the ATException class.</summary>
        /// <param name="Message">The message describing the error.</param>
        /// <param name="InnerException">The exception that caused this exception to be thrown.</param>
        /// <param name="ErrorCode">Set error code.</param>
        public ATException(ATErrorCodeType ErrorCode, string Message, System.Exception InnerException) : base(Message, InnerException)
        {
            this.ErrorCode = ErrorCode;
        }

        /// <summary>Can be used to get an AT error code</summary>
        public ATErrorCodeType ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }
	}
}

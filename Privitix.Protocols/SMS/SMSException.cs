/*
 * Application exception carrying an ErrorCodeType. Each constructor passes its message and inner
 * exception to the base. Only the parameterless one sets NotSet explicitly; the code-only
 * constructor keeps the base default message.
 */
using System;

namespace Privitix.Protocols.SMS
{
	public class SMSException : ApplicationException
	{
		public SMSException() : base()
		{
			ErrorCode = ErrorCodeType.NotSet;
		}
		
		public SMSException(ErrorCodeType ErrorCode) : base()
		{
			this.ErrorCode = ErrorCode;
		}

		public SMSException(ErrorCodeType ErrorCode, string Message) : base( Message)
		{
			this.ErrorCode = ErrorCode;
		}

		public SMSException(ErrorCodeType ErrorCode, string Message, Exception InnerException) : base(Message, InnerException)
		{
			this.ErrorCode = ErrorCode;
		}			
		
		public ErrorCodeType ErrorCode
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
	
		private ErrorCodeType m_ErrorCode;
	}
}

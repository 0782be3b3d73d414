/*
 * Error event arguments that add an error code to the message. The message-only constructor leaves
 * the code at the enum's zero value.
 */
namespace Privitix.Protocols.SMS
{
	public class SMSErrorEventArgs : SMSEventArgs
	{
		public SMSErrorEventArgs(ErrorCodeType errorCode, string message) : base( message)
		{
			m_errorCode = errorCode;
		}

		public SMSErrorEventArgs(string message) : base(message)
		{
		}
		
		public ErrorCodeType ErrorCode
		{
			get
			{
				return m_errorCode;
			}
			set
			{
				m_errorCode = value;
			}
		}
		private ErrorCodeType m_errorCode;
	}
}

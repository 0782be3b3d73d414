/*
 * Base SMS event arguments whose message is never null: the default constructor uses an empty
 * string, and the other constructor rejects null.
 */
using System;

namespace Privitix.Protocols.SMS
{
	public class SMSEventArgs :EventArgs
	{
		private string m_strMessage = "";

		public SMSEventArgs()
		{
			m_strMessage = "";
		}

		public SMSEventArgs(string message)
		{
			if(message == null)
			{
				throw(new ArgumentNullException(SMSTextMessages.ErrorNullString));
			}

			m_strMessage = message;
		}

		public string Message
		{
			get
			{
				return m_strMessage;
			}
		}
	}
}

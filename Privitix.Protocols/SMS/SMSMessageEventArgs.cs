/*
 * Event arguments carrying one SMSMessage, which must not be null. The default base constructor
 * runs, so Message is empty.
 */
using System;

namespace Privitix.Protocols.SMS
{
	public class SMSMessageEventArgs :SMSEventArgs
	{
		public SMSMessageEventArgs(SMSMessage message)
		{
			if(message == null)
			{
				throw(new ArgumentNullException(SMSTextMessages.ErrorNullString));
			}

			m_SMSMessageRead = message;
		}
		
		public SMSMessage SMSMessageRead
		{
			get
			{
				return m_SMSMessageRead;
			}
		}

		private SMSMessage m_SMSMessageRead;
	}
}

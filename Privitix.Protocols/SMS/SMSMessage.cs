/*
 * Holds one SMS: text capped at 160 characters, a required phone number, a date whose short year
 * is widened on assignment, a status and a position. The two internal conversions rewrite the text
 * in place against one fixed character table. One replaces each character with its position in the
 * table; the other replaces each character code with the table character at that position.
 */
using System;

namespace Privitix.Protocols.SMS
{
	public class SMSMessage
	{
		public SMSMessage()
		{
			// This runs while m_maxLength is still 0, which is harmless only because "" is not
			// longer than 0; any non-empty default here would be cut to nothing.
			TextMessage = "";
			Status = SMSStatus.Empty;
			m_maxLength = 160;
			// A default DateTime is left untouched by the setter, so a new message keeps year 1.
			Date = new DateTime();
		}

		/// <summary>
		/// Chaining to this() sets the 160-character limit before the text is assigned.
		/// </summary>
		public SMSMessage(string textMessageString, PhoneNumber phoneNumber) : this()
		{
			if(textMessageString == null || phoneNumber == null)
			{
				throw(new ArgumentNullException(SMSTextMessages.ErrorNullString));
			}

			TextMessage = textMessageString;
			Number = phoneNumber;
		}

		public string TextMessage
		{
			get
			{
				return m_textMessage;
			}
			set
			{
				if(value == null)
				{
					throw(new ArgumentNullException(SMSTextMessages.ErrorNullString));
				}

				// Longer text is cut, not rejected: 200 characters keep only the first 160.
				if(value.Length > m_maxLength)
				{
					m_textMessage = value.Substring(0, m_maxLength);
				}
				else
				{
					m_textMessage = value;
				}
			}
		}
		
		public PhoneNumber Number
		{
			get
			{
				return m_number;
			}
			set
			{
				if(value == null)
				{
					throw(new ArgumentNullException(SMSTextMessages.ErrorNullString));
				}

				m_number = value;
			}
		}

		public DateTime Date
		{
			get
			{
				return m_date;
			}
			set
			{
				m_date = value;
				// A year below 90 gets 2000 added and any other year gets 1900, so year 5 becomes
				// 2005 and year 99 becomes 1999.
				if(m_date != new DateTime())
				{
					if(m_date.Year < 90)
						m_date = m_date.AddYears(2000);				
					else
						m_date = m_date.AddYears(1900);
				}
			}
		}

		public SMSStatus Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
		}

		public int Pos
		{
			get
			{
				return m_iPos;
			}
			set
			{
				m_iPos = value;
			}
		}

		public override string ToString()
		{
			return m_textMessage;
		}
	
		internal void ConvMessageToSMS_ASCII()
		{
			string strAscii = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΏπΨΣΘΞ ÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?іABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
			char[] cArray = new char[m_textMessage.Length];

			int index;

			// A character found at position n of the table becomes the character with code n.
			// Spaces are kept as a literal space instead of their table position.
			for(int i=0; i<m_textMessage.Length; i++)
			{
				if(m_textMessage[i] != ' ')
				{
					index = strAscii.IndexOf(m_textMessage[i]);
					if(index != -1)
					{
						cArray[i] = (char)index;
					}
				}
				else
				{
					cArray[i] = ' ';
				}
			}

			m_textMessage = new string(cArray);
		}

		internal void ConvMessageTo8bitASCII()
		{
			string strAscii = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΏπΨΣΘΞ ÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?іABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
			char[] cArray = strAscii.ToCharArray();
			char[] cArrayStr = new char[m_textMessage.Length];
			// Each character's code is used as an index into the table, so a code at or beyond the
			// table's length throws IndexOutOfRangeException.
			for(int i = 0; i < m_textMessage.Length; i++)
			{
				char c = m_textMessage[i];
				cArrayStr[i] = cArray[(int)c];
			}
			m_textMessage = new string(cArrayStr);
		}

		private int m_maxLength ;

		private string m_textMessage ;

		private PhoneNumber m_number = null;

		private DateTime m_date ;

		private SMSStatus m_status = SMSStatus.Empty;

		private int m_iPos ;			
	}
}

/*
 * Stores a phone number without its leading '+' and records whether that '+' was there, so
 * ToString can put it back. For example, "+123456" is stored as "123456" with International true,
 * and prints again as "+123456". The remaining text must parse as an Int64, so more than 19 digits
 * is rejected. An empty string is accepted without any check.
 */
using System;

namespace Privitix.Protocols.SMS
{
	public class PhoneNumber
	{
		public PhoneNumber(string phoneNumber)
		{
			if(phoneNumber == null)
			{
				throw(new ArgumentNullException(SMSTextMessages.ErrorNullStream));
			}

			if(phoneNumber.Length>0)
			{
				if(phoneNumber[0] == '+')
				{
					m_phoneNumber = phoneNumber.Substring(1, phoneNumber.Length - 1);
					m_blInternational = true;
				}
				else
				{
					m_phoneNumber = phoneNumber;
				}

				try
				{
					Int64.Parse(m_phoneNumber);
				}
				catch(Exception)
				{
					throw(new ArgumentException(String.Format(SMSTextMessages.ErrorInvalidNumber, phoneNumber)));
				}
			}
		}

		public bool International
		{
			get
			{
				return m_blInternational;
			}
		}

		public override string ToString()
		{
			if(m_blInternational == true)
			{
				return ("+" + m_phoneNumber);
			}
			else
			{
				return m_phoneNumber;
			}
		}

		private bool m_blInternational = false;
		private string m_phoneNumber = "";
	}
}

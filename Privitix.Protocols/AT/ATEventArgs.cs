namespace Privitix.Protocols.AT
{
	/// <summary>
	/// Holds the result of an executed AT command.
	/// </summary>
	public class ATEventArgs : System.EventArgs
	{
		/// <summary>Sets the string returned from a successful execution of the AT+CMGR command.</summary>
		private string m_strResult = "";

		/// <summary>Gets the string returned from a successful execution of the AT+CMGR command.</summary>
		public string Result 
		{
			get 
			{
				return m_strResult;
			}
		}

		/// <summary>Array of strings which contain all the string in the return from the last AT command
		/// divided by '\r\n'.</summary>
		private string[] m_strResultArray;

		/// <summary>Gets the array of strings containing all the data from a successful execution of the AT+CMGR command.</summary>
		public string[] ResultArray 
		{
			get 
			{
				// Never returns null: without an array, a one-element array holding an empty
				// string is returned.
				if (m_strResultArray != null)
					return m_strResultArray; 

				string[] strTemp = new string[1];
				strTemp[0] = "";
				return strTemp;
			}
		}

		/// <summary>Creates a new instance of the ATEventArgs class.</summary>
		public ATEventArgs()
		{
			// Both fields are set, so Result is empty and ResultArray falls back to the
			// one-empty-string array.
			this.m_strResult = "";
			this.m_strResultArray = null;
		}

		/// <summary>Creates a new instance of the ATEventArgs class.</summary>
		/// <param name="result">The AT command return.</param>
		public ATEventArgs(string result)
		{
			// Only Result is set here, so ResultArray gives the fallback array.
			if (result == null)
			{
				throw new System.ArgumentNullException(ATTextMessages.ErrorNullString);
			}
			else
			{
				this.m_strResult = result;
			}
		}

		/// <summary>Creates a new instance of the ATEventArgs class.</summary>
		/// <param name="resultArray">An array of strings containing the AT return data.</param>
		public ATEventArgs(string[] resultArray)
		{
			// Only the array is set here; Result keeps its initializer value, an empty string.
			if (resultArray == null)
			{
				throw new System.ArgumentNullException(ATTextMessages.ErrorNullString);
			}
			else
			{
				this.m_strResultArray = resultArray;
			}
		}

		
	}

	/// <summary>Defines the ATErrorEventArgs used when an ATException is fired.</summary>
	public class ATErrorEventArgs : ATEventArgs
	{
		/// <summary>A message describing the error.</summary>
		private string m_strMessage;

		/// <summary>Gets the error message describing the error.</summary>
		public string Message
		{
			get
			{
				// Never returns null, even where no constructor set the message.
				if (this.m_strMessage != null)
				{
					return m_strMessage;
				}
				else
				{
					return "";
				}
			}
		}

        /// <summary>Defines the error code.</summary>
		private ATErrorCodeType m_ErrorCode = ATErrorCodeType.NotSet;

        /// <summary>Sets and gets the error code describing the error.</summary>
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

		/// <summary>Creates a new instance of the ATErrorEventArgs class.</summary>
		public ATErrorEventArgs()
		{
			this.m_strMessage = "";
		}

		/// <summary>Creates a new instance of the ATErrorEventArgs class.</summary>
		/// <param name="message">The error message.</param>
		/// <param name="exc">The exception used.</param>
		public ATErrorEventArgs(string message, System.Exception exc)
		{
			// The exception must not be null, but it is only checked and not stored.
			if (message == null || exc == null)
			{
				throw new System.ArgumentNullException(ATTextMessages.ErrorNullString);
			}
			else
			{
				this.m_strMessage = message;
			}
		}

        /// <summary>Creates a new instance of the ATErrorEventArgs class.</summary>
        /// <param name="errorCode">The error exception type.</param>
        /// <param name="message">The error message.</param>
        /// <param name="exc">The exception used.</param>
        public ATErrorEventArgs(ATErrorCodeType errorCode, string message, System.Exception exc)
		{
			// As above, exc is checked for null but not stored; only the code and message are
			// kept.
			if (message == null || exc == null)
			{
				throw new System.ArgumentNullException(ATTextMessages.ErrorNullString);
			}
			else
			{
				this.m_strMessage = message;
                this.ErrorCode = errorCode;
            }
		}

        /// <summary>Creates a new instance of the ATErrorEventArgs class.</summary>
        /// <param name="errorCode">The error exception type.</param>
        /// <param name="message">The error message.</param>
        public ATErrorEventArgs(ATErrorCodeType errorCode, string message)
        {
            if (message == null)
            {
                throw new System.ArgumentNullException(ATTextMessages.ErrorNullString);
            }
            else
            {
                this.m_strMessage = message;
                this.ErrorCode = errorCode;
            }
        }

		/// <summary>Creates a new instance of the ATErrorEventArgs class.</summary>
		/// <param name="message">The error message.</param>
		public ATErrorEventArgs(string message)
		{
			if (message == null)
			{
				throw new System.ArgumentNullException(ATTextMessages.ErrorNullString);
			}
			else
			{
				this.m_strMessage = message;
			}
		}
	}
}

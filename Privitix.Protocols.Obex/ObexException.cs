/*
 * Exceptions that carry an ErrorCode, which FileBrowser copies into its Error event; ObexMsg.parse
 * throws them on bad packet or header lengths.
 */
using System;

namespace Privitix.Protocols.Obex
{
    /// <summary>
    /// OBEX exception carrying an error code.
    /// </summary>
    public class ObexException : System.ApplicationException
    {
        private ErrorCode m_error = ErrorCode.NoError;
        private System.Exception m_exceptionSystem = null;

        internal ObexException(ErrorCode code, string message) : base(message)
        {
            m_error = code;
        }

        public ObexException(ErrorCode code, string message, System.Exception exc) : base(message)
        {
            m_error = code;
            m_exceptionSystem = exc;
        }

        public ErrorCode ErrorCode
        {
            get { return m_error; }            
        }
    }

    /// <summary>
    /// Its own type, so a catch can single out timeouts, as ObexMsg.parse does before its general
    /// catch.
    /// </summary>
    public class ObexTimeoutException : ObexException
    {
        public ObexTimeoutException(ErrorCode code, string message) : base(code, message)
        {
        }
    }
}

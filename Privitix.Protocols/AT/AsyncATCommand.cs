using System;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using Privitix.Protocols.SMS;

namespace Privitix.Protocols.AT
{
    /// <summary>
    /// Delegate for raw read results; the serial reader passes null to it when a read times out.
    /// </summary>
    public delegate void ResultEventHandler(object sender, byte[] Result);

    /// <summary>The delegate definition used when events are fired</summary>
    public delegate void ATEventHandler(object sender, ATEventArgs e);

    /// <summary>The delegate that is used when ATException events are fired</summary>
    public delegate void ATErrorEventHandler(object sender, ATErrorEventArgs e);

    /// <summary>Defines a class used for executing AT commands.</summary>
    public abstract class AsynchronousATCommand
    {
        /// <summary>
        /// Reads one or more bytes from the stream and calls the supplied callback.
        /// </summary>
        /// <param name="MsWait">The number of millisecond to wait for a read.</param>
        /// <param name="callback">The callback that is responsible for handling the read bytes.</param>
        protected abstract void m_readStreamDataCallback(int MsWait, ResultEventHandler callback);

        /// <summary>
        /// Opens the service stream.
        /// </summary>
        public abstract void ConnectATCommand();

        /// <summary>Set to true if OutputDataString / InputDataString should be logged.</summary>
        public abstract bool LogData { get; set; }

        /// <summary>The path of the file that OutputDataString / InputDataString are logged to.</summary>
        public abstract string DataStringLogPath { get; set; }
    }

    /// <summary>Defines a class used for executing AT commands.</summary>
    public class AsynchronousSerialATCommand : AsynchronousATCommand
    {
        /// <summary>
        /// Logging is off by default; the path starts empty rather than null.
        /// </summary>
        private bool m_logData = false;
        private string m_dataStringLogPath = "";
        internal System.IO.Ports.SerialPort m_serialPort = null;
        /// <summary>
        /// Stays 0 unless set; nothing shown here reads it.
        /// </summary>
        private int m_strippedLength = 0;


        /// <summary>
        /// Set's the number of characters until /r/n is stripped off from the serial ports read cache.
        /// All characters up to this limit will be analyzed.
        /// </summary>
        internal int StrippedLength
        {
            get { return m_strippedLength; }
            set { m_strippedLength = value; }
        }

        /// <summary>The serial port that ConnectATCommand opens.</summary>
        public System.IO.Ports.SerialPort SerialPort
        {
            get { return m_serialPort; }
            set { m_serialPort = value; }
        }

        /// <summary>
        /// Set to true if OutputDataString / InputDataString should be logged.
        /// </summary>
        public override bool LogData
        {
            get
            {
                return m_logData;
            }
            set
            {
                m_logData = value;
            }
        }
        /// <summary>The path of the file that OutputDataString / InputDataString are logged to.</summary>
        public override string DataStringLogPath
        {
            get
            {
                return m_dataStringLogPath;
            }
            set
            {
                // Null is stored as an empty string, so the getter never returns null.
                m_dataStringLogPath = value == null ? "" : value;
            }
        }

        /// <summary>Appends data to the file at DataStringLogPath when LogData is set.</summary>
        private void m_logDataString(string data)
        {
            if (m_logData)
            {
                System.IO.File.AppendAllText(m_dataStringLogPath, data);
            }
        }

        /// <summary>Opens the service stream.</summary>
        /// <exception cref="ATException">The exception that is thrown if the connection cannot be opened.</exception>
        public override void ConnectATCommand()
        {
            // The port must be assigned before connecting; a null port raises
            // ArgumentNullException, not ATException.
            if (m_serialPort == null)
            {
                throw new ArgumentNullException(SMSTextMessages.ErrorNullStream);
            }
            try
            {
                if (!m_serialPort.IsOpen)
                {
                    // Handshake is set before Open, while the port is still closed.
                    m_serialPort.Handshake = System.IO.Ports.Handshake.RequestToSendXOnXOff;
                    m_serialPort.Open();
                    // Encoding and buffer discards follow Open, so stale bytes from before the
                    // connect are dropped.
                    m_serialPort.Encoding = Encoding.ASCII;
                    m_serialPort.DiscardOutBuffer();
                    m_serialPort.DiscardInBuffer();
                }
                else
                {
                    // Opening twice is an error; it is caught below and wrapped like any other
                    // open failure.
                    throw new Exception("Connection already open.");
                }
            }
            catch (ArgumentException exc)
            {
                // Any open failure drops the port reference, so a later Connect or Write fails
                // until a port is assigned again.
                m_serialPort = null;
                throw new ATException(ATErrorCodeType.UnableToOpenStream, SMSTextMessages.ErrorUnableToConnect, exc);
            }
            catch (Exception exc)
            {
                // Same cleanup as above: any failure, including an already open port, leaves the
                // object without a port.
                m_serialPort = null;
                throw new ATException(ATErrorCodeType.UnableToOpenStream, SMSTextMessages.ErrorUnableToConnect, exc);
            }
        }

        /// <summary>Disconnects from the service stream.</summary>
        /// <exception cref="ATException">The exception that is thrown if the connection cannot be completed.</exception>
        public void DisconnectATCommand()
        {
            try
            {
                // Throws if the port was never assigned or is already disconnected, because the
                // reference is then null; that is also wrapped as UnableToCloseStream.
                m_serialPort.Close();
                // Cleared only after a successful Close, so a failed Close keeps the reference.
                m_serialPort = null;
            }
            catch (Exception exc)
            {
                throw new ATException(ATErrorCodeType.UnableToCloseStream, SMSTextMessages.ErrorUnableToDisConnect, exc);
            }
        }

        /// <summary>Check if stream is Connected or not.</summary>
        /// <exception cref="ATException">The exception that is thrown if the connection cannot be completed.</exception>
        internal bool IsStreamConnected
        {
            get
            {
                // Throws NullReferenceException when no port is assigned, for example after a
                // failed connect or a disconnect.
                return m_serialPort.IsOpen;
            }
        }

        /// <summary>
        /// Codes a string in the correct AT coding. Only I/O 0x1A and NAK 0x15 needs coding.
        /// Coding currently done on SMS Character Coding / Decoding step.
        /// </summary>
        /// <param name="str">The string to encode</param>
        /// <returns></returns>
        internal static string CodeString(string str)
        {
            // The only characters that needs coding is I/O 0x1A and NAK 0x15.

            // They are coded using check character code 0x13 and XORed.
            StringBuilder sb = new StringBuilder("", 256);
            // Each 0x1B becomes 0x1B 0x08, the pair built in the loop below.
            char[] delimiter = { (char)0x1B };
            string[] strArr = str.Split(delimiter);
            // Split yields n+1 parts for n delimiters, so the pair is inserted only between parts;
            // e.g. "a\x1Bb" gives "a\x1B\x08b".
            for (int i = 0; i < strArr.Length; i++)
            {
                if (i > 0)
                {
                    // Append 0x1b.
                    sb.Append((char)0x1b);
                    // Append 0x1b ^ 0x13 == 0x08
                    sb.Append((char)0x8);
                }
                sb.Append(strArr[i]);
            }

            // Runs after the 0x1B pass, so the 0x1B bytes added here are not escaped again.
            delimiter[0] = (char)0x15;
            strArr = sb.ToString().Split(delimiter);
            sb.Length = 0;
            // Each 0x15 becomes 0x1B 0x06; input without 0x1B or 0x15 comes back unchanged.
            for (int i = 0; i < strArr.Length; i++)
            {
                if (i > 0)
                {
                    // Append 0x1b.
                    sb.Append((char)0x1b);
                    // Append 0x15 ^ 0x13 == 0x06
                    sb.Append((char)0x6);
                }
                sb.Append(strArr[i]);
            }

            return sb.ToString();
        }

        /// <summary>Prints out a string in a readable format. Used for debugging.</summary>
        /// <param name="str">The string to print out.</param>
        /// <returns>The printed output.</returns>
        internal static string ShowString(string str)
        {
            // Null passes through as null instead of throwing.
            if (str == null)
                return null;

            StringBuilder sb = new StringBuilder("", 1024);
            for (int i = 0; i < str.Length; i++)
            {
                sb.Append(str[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads one or more bytes from the stream and calls the supplied callback.
        /// </summary>
        /// <param name="MsWait">The number of millisecond to wait for a read.</param>
        /// <param name="callback">The callback that is responsible for handling the read bytes.</param>
        protected override void m_readStreamDataCallback(int MsWait, ResultEventHandler callback)
        {
            int countRead = 0;
            // One call returns at most 256 bytes; longer replies come through later calls.
            byte[] readBuffer = new byte[256];

            if (m_serialPort != null)
            {
                try
                {
                    // A read timeout on the port lands in the TimeoutException handler, which
                    // sends the callback null.
                    countRead = m_serialPort.Read(readBuffer, 0, readBuffer.Length);
                    if (countRead > 0)
                    {
                        // Only when a message loop runs and the chunk does not end in '\n', up to
                        // 10 more reads of MsWait ms each wait for the rest of the line.
                        if (readBuffer[countRead - 1] != '\n' && Application.MessageLoop)
                        {
                            bool restOfMessageFound = false;
                            for (int i = 0; i < 10 && !restOfMessageFound; i++)
                            {
                                Thread.Sleep(MsWait);
                                // The count passed shrinks to the space left in the 256-byte
                                // buffer, so the buffer cannot overflow. Only pending bytes are
                                // read, so a line end that never comes does not block the read.
                                int readMore = m_serialPort.BytesToRead > 0 ? m_serialPort.Read(readBuffer, countRead, readBuffer.Length - countRead) : 0;
                                // The loop also stops once the port has nothing pending, even
                                // without a trailing '\n'.
                                restOfMessageFound = readBuffer[countRead + readMore - 1] == '\n' || m_serialPort.BytesToRead == 0;
                                countRead += readMore;
                            }
                            // After 10 tries without '\n', one last read takes whatever is still
                            // pending.
                            if (!restOfMessageFound && m_serialPort.BytesToRead > 0)
                            {
                                int readMore = m_serialPort.Read(readBuffer, countRead, readBuffer.Length - countRead);
                                countRead += readMore;
                            }
                        }

                        // The result array is trimmed to the bytes actually read, so callers never
                        // see the unused tail of the buffer.
                        byte[] resultBuffer = new byte[countRead];
                        for (int i = 0; i < countRead; i++)
                        {
                            resultBuffer[i] = readBuffer[i];
                        }
                        m_logDataString(Encoding.ASCII.GetString(resultBuffer));
                        // A zero-byte read skips the callback entirely.
                        if (callback != null)
                        {
                            callback(this, resultBuffer);
                        }
                    }
                }
                catch (TimeoutException)
                {
                    if (callback != null)
                    {
                        callback(this, null);
                    }
                }
                catch (Exception exc)
                {
                    // Any other read failure is wrapped as FailedToReadFromStream with the cause
                    // kept as inner exception.
                    throw new ATException(ATErrorCodeType.FailedToReadFromStream, ATTextMessages.ErrorReadUnexpected, exc);
                }
            }
            else
            {
                throw new ATException(ATErrorCodeType.FailedToReadFromStream, SMSTextMessages.ErrorNoConnection);
            }

        }

        /// <summary>Writes a string to the stream.</summary>
        /// <param name="strCmd">The data that should be written to the stream.</param>
        /// <returns>Returns the number of bytes written.</returns>
        public int WriteStreamData(string strCmd)
        {
            // Encoding runs before the null check; null is left for that check.
            strCmd = strCmd == null ? null : CodeString(strCmd);

            if (m_serialPort != null && strCmd != null)
            {
                try
                {
                    // Text longer than WriteBufferSize is cut to that size, and the return value
                    // reports only the part written.
                    if (strCmd.Length > m_serialPort.WriteBufferSize)
                    {
                        strCmd = strCmd.Substring(0, m_serialPort.WriteBufferSize);
                    }
                    m_serialPort.Write(strCmd);
                    m_logDataString(strCmd);
                    return strCmd.Length;
                }
                catch (Exception)
                {
                    // The original exception is not kept as inner exception here.
                    throw new ATException(ATErrorCodeType.FailedToWriteToStream, ATTextMessages.ErrorWriteUnexpected);
                }
            }
            else
            {
                if (m_serialPort == null)
                {
                    throw new ATException(ATErrorCodeType.FailedToWriteToStream, SMSTextMessages.ErrorNoConnection);
                }
                // Reached only when the port exists but the command string is null.
                throw new ArgumentNullException(SMSTextMessages.ErrorNullArgument);
            }
        }


    }
}

/*
 * Sends, reads, deletes and lists SMS messages by issuing AT commands through an ATTransporter
 * that Connect opens on a stream. Synchronous methods run each command with ExecuteAT and search
 * the joined reply text. The Async methods send one command and let ExecuteCompleted,
 * ReadMessageCompleted or DeleteMessageCompleted pick each next step from a completion counter and
 * the m_qCmd queue, ending in an event marshalled through Parent when a control is set. The
 * m_inOperation flag marks an operation in progress, and most public calls refuse with
 * NotCompleted while it is set. Messages go either in text mode or as PDU hex strings built and
 * decoded by private 7-bit packing helpers.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

using Privitix.Protocols.AT;

namespace Privitix.Protocols.SMS
{
	/// <summary>
	/// Provides basic features to send SMS messages.
	/// </summary>
	public class SMSTransporter
	{
		/// <summary>Private fields</summary>
		private bool m_blAborted;
		/// <summary>
		/// Holds the connection made by Connect; null before Connect and after a successful
		/// Disconnect, and the command paths test it to report NoConnection.
		/// </summary>
		private ATTransporter m_ATTrans = null;
		/// <summary>
		/// Static, so one lock is shared by every SMSTransporter instance; it guards only the read
		/// and write of the Parent reference.
		/// </summary>
		private static object synchronizeParent = new object();
		/// <summary>
		/// Commands still to send in the current asynchronous operation; each completion handler
		/// rebuilds it on the first completion and dequeues one entry per later error-free reply.
		/// </summary>
		private Queue m_qCmd = null;
		/// <summary>
		/// Set from the AT+CPMS? reply by NumberOfMessages and GetIndex; the read, delete and send
		/// paths send a storage-select command only when it holds ME or MT, and until one of those
		/// two methods runs it keeps the field's default value.
		/// </summary>
		private PhoneType m_phoneType;
		/// <summary>
		/// Text of the message being sent asynchronously; ExecuteCompleted removes it from each
		/// reply before searching for ERROR.
		/// </summary>
		private string m_strMessageText = null;
		/// <summary>
		/// Number of ExecuteATCompleted events seen in the current asynchronous operation; it is
		/// reset to 0 when one starts, and the handlers choose their next step from it, e.g. a send
		/// finishes on the fourth completion.
		/// </summary>
		private int m_intCompleteCount = 0;
		/// <summary>
		/// Control whose thread receives the completion and error events through Control.Invoke;
		/// while it is null, events are raised on the thread that completed the command.
		/// </summary>
		private Control m_ControlParent = null;
		/// <summary>
		/// Message index used by the asynchronous read and delete handlers when they queue AT+CMGR
		/// or AT+CMGD.
		/// </summary>
		private int m_iPos = 0;
		/// <summary>
		/// Records which branch an asynchronous handler chose: true once PDU mode (AT+CMGF=0) is
		/// being used, false for text mode; the handlers read it to know which completion count
		/// ends the operation.
		/// </summary>
		private bool m_blBinaryMode = false;
		/// <summary>
		/// Message kept by SendSMSAsync so ExecuteCompleted can build the PDU or the text-mode
		/// commands from its number and text once the first reply arrives.
		/// </summary>
		private SMSMessage m_SMSMessage = null;

		/// <summary>
		/// Busy flag for the whole instance: set when an operation starts and cleared on its
		/// success, its failure or Cancel; SendSMS, SendSMSAsync, NumberOfMessages and the read and
		/// delete methods throw NotCompleted while it is set.
		/// </summary>
		private bool m_inOperation = false;
		/// <summary>
		/// AT+CPMS selects message storage; these two commands choose the ME or MT storage named by
		/// m_phoneType before reading, deleting or sending.
		/// </summary>
		private string m_memSelectME = "AT+CPMS=\"ME\"";
		private string m_memSelectMT = "AT+CPMS=\"MT\"";

		//--------------------------------------------------------------------------

		/// <summary>
		/// Constructor.
		/// </summary>
		public SMSTransporter()
		{
		}

		//--------------------------------------------------------------------------

		/// <summary>SMSMessageCompleted event handler</summary>
		public event SMSEventHandler SMSMessageCompleted;

		//--------------------------------------------------------------------------

		/// <summary>SMSSendMessageError event handler</summary>
		public event SMSEventHandler SMSSendMessageError;

		//--------------------------------------------------------------------------

		/// <summary>SMSReadMessageCompleted event handler</summary>
		public event SMSEventHandler SMSReadMessageCompleted;

		//--------------------------------------------------------------------------

		/// <summary>SMSDeleteMessageCompleted event handler</summary>
		public event SMSEventHandler SMSDeleteMessageCompleted;

		//--------------------------------------------------------------------------

		/// <summary>
		/// Sets or returns the parent UI object.
		/// </summary>
		public Control Parent
		{
			get
			{
				lock(synchronizeParent)
				{
					return m_ControlParent;
				}
			}
			set
			{
				lock(synchronizeParent)
				{
					m_ControlParent = value;
				}
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Connects to a peripheral device via a Stream object.
		/// </summary>
		/// <param name="serviceStream">Stream object.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.UnableToConnect: Unable to connect.
		/// </exception>
		public void Connect(System.IO.Stream serviceStream)
		{
			// A null stream is rejected with ArgumentNullException before any transporter is
			// created, so this case is not wrapped as UnableToConnect.
			if(serviceStream == null)
			{
				throw new ArgumentNullException(
					SMSTextMessages.ErrorNullStream);
			}

			try
			{
				// Any failure while creating or connecting the transporter, of whatever type,
				// becomes an SMSException with UnableToConnect and the original exception as its
				// inner exception.
				m_ATTrans = new ATTransporter();
				m_ATTrans.Connect(serviceStream);
			}
			catch(Exception ex)
			{
				throw new SMSException(
					ErrorCodeType.UnableToConnect, 
					SMSTextMessages.ErrorUnableToConnect,
					ex);
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Disconnects from a peripheral device.
		/// </summary>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NoConnection: There is currently no connection.
		/// ErrorCodeType.UnableToDisconnect: Unable to disconnect.
		/// </exception>
		public void Disconnect()
		{
			// With no connection m_ATTrans is null, the call throws NullReferenceException and the
			// last catch reports UnableToDisconnect; NoConnection comes only from an ATException
			// the transporter raises itself.
			try
			{
				m_ATTrans.Disconnect();
				// The field is cleared only after Disconnect succeeds, so a failed disconnect
				// leaves the transporter in place.
				m_ATTrans = null;
			}
			catch(ATException ex)
			{
				if(ex.ErrorCode == ATErrorCodeType.NoConnection)
				{
					throw new SMSException(
						ErrorCodeType.NoConnection,
						SMSTextMessages.ErrorNoConnection);
				}
				
				throw new SMSException(
					ErrorCodeType.UnableToDisconnect,
					SMSTextMessages.ErrorUnableToDisConnect,
					ex);
			}
			catch(Exception ex)
			{
				throw new SMSException(
					ErrorCodeType.UnableToDisconnect,
					SMSTextMessages.ErrorUnableToDisConnect,
					ex);
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Sends an SMS message synchronously.
		/// The method doesn't return until the message has been sent
		/// or an error occurs.
		/// </summary>
		/// <param name="message">SMSMessage object.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NullSMS: Fail to send; message is null.
		/// ErrorCodeType.NoConnection: Fail to send; device isn't connected.
		/// </exception>
		public void SendSMS(SMSMessage message)
		{
			// A null message is reported with ArgumentNullException rather than SMSException.
			if(message == null)
			{
				throw new ArgumentNullException(SMSTextMessages.ErrorNullString);
			}

			if(m_inOperation == true)
			{
				throw new SMSException(ErrorCodeType.NotCompleted, SMSTextMessages.ErrorNotCompleted);
			}

			try
			{
				// The flag is set before any device traffic; m_sendSMS clears it when the send
				// finishes, and both catches below clear it on failure, so an exception from this
				// call does not leave the instance busy.
				m_inOperation = true;
				// The conversion is called on the message before TextMessage and Number are read,
				// so the text sent is whatever that conversion leaves in TextMessage.
				message.ConvMessageToSMS_ASCII();
				m_sendSMS(message.TextMessage, message.Number);
			}
			catch(SMSException)
			{
				m_inOperation = false;
				throw;
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				// Any exception that is not an SMSException is rethrown as SystemException with
				// the original as inner exception.
				throw new SMSException(ErrorCodeType.SystemException, SMSTextMessages.ErrorSystemException, ex);
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Sends an SMS message asynchronously.
		/// The result of the sending is propagated via the SMSMessageCompleted event or
		/// the SMSSendMessageError event.
		/// </summary>
		/// <param name="message">SMSMessage object.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NullSMS: Fail to send; message is null.
		/// ErrorCodeType.NoConnection: Fail to send; device isn't connected.
		/// </exception>
		public void SendSMSAsync(SMSMessage message)
		{
			if(message == null)
			{
				throw new ArgumentNullException(SMSTextMessages.ErrorNullString);
			}

			if(m_inOperation == true)
			{
				throw new SMSException(ErrorCodeType.NotCompleted, SMSTextMessages.ErrorNotCompleted);
			}

			try
			{
				// Unlike SendSMS, the flag stays set after this method returns; ExecuteCompleted
				// or ExecuteError clears it when the device sequence ends.
				m_inOperation = true;
				message.ConvMessageToSMS_ASCII();
				// Stored before the first command goes out, because ExecuteCompleted reads
				// m_SMSMessage on the first completion.
				m_SMSMessage = message;
				m_sendSMSAsync(message.TextMessage, message.Number);
			}
			catch(SMSException)
			{
				m_inOperation = false;
				throw;
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.SystemException, SMSTextMessages.ErrorSystemException, ex);
			}
		}

		//--------------------------------------------------------------------------

		/// <summary>
		/// Cancels any outstanding sending or retrieval of SMS messages
		/// </summary>
		public void Cancel()
		{
			// The flag is checked by the asynchronous handlers and by ReadMessage; the one-second
			// pause gives a running step time to see it before the transport is cancelled and the
			// flags cleared, since a cancelled operation's handlers do not run.
			m_blAborted = true;
			Thread.Sleep(1000);
			// The transporter's own Cancel is called only when an operation is marked running and
			// a connection exists; the flags are cleared in either case.
			if(m_inOperation && m_ATTrans != null)
			{
				m_ATTrans.Cancel();
			}
			m_inOperation = false;
			m_blAborted = false;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Returns the number of SMS messages currently in the SIM card.
		/// </summary>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NoConnection: Not connected.
		/// ErrorCodeType.NotCompleted: Previous execution not completed.
		/// ErrorCodeType.Communicating: Message not sent.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		public int NumberOfMessages()
		{
			string[] strResult = new string[0];
			string strMessage = "";

			if(m_inOperation == true)
			{
				throw new SMSException(ErrorCodeType.NotCompleted, SMSTextMessages.ErrorNotCompleted);
			}

			if(m_ATTrans == null)
			{
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}

			try
			{
				// AT+CPMS? queries the message storages; the reply lines are joined into one
				// string so the checks below can search it as a whole.
				strResult = m_ATTrans.ExecuteAT("AT+CPMS?");
				strMessage = "";
				for(int i = 0; i < strResult.Length; i++)
				{
					strMessage += strResult[i];
				}
			}
			catch(SMSException)
			{
				m_inOperation = false;
				throw;
			}
			catch(Exception ex)
			{
				// Other exceptions are rethrown as SendingException whose message is formatted
				// from the exception text, without an inner exception.
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SendingException, 
					String.Format(SMSTextMessages.ErrorSystemException, ex.Message));
			}

			// Any occurrence of ERROR in the joined reply is reported as a Reading error carrying
			// the reply text.
			if(StringParser.SubstringInString(strMessage, "ERROR"))
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.Reading,
					String.Format(SMSTextMessages.ErrorReading, strMessage));
			}

			// The storage name found also sets m_phoneType, which later read, delete and send
			// calls use to reselect the same storage; ME is searched first, and MT is stored even
			// when the MT search also fails, just before the UnknownFormat exception.
			int index = strMessage.IndexOf("ME");
			string strLength = "";
			if(index != -1)
			{
				m_phoneType = PhoneType.ME;
			}
			else
			{
				index = strMessage.IndexOf("MT");
				m_phoneType = PhoneType.MT;
			}

			if(index == -1)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.UnknownFormat,
					SMSTextMessages.ErrorUnknownFormat);
			}

			// The count starts four characters after the storage name, past the name, its closing
			// quote and a comma, and runs to the next comma; for a reply containing "ME",5,20 the
			// digits collected are 5. A count that is not numeric makes int.Parse throw
			// FormatException, outside any try block.
			for(int i = index + 4; i < strMessage.Length && strMessage[i] != ','; i++)
			{
				strLength += strMessage[i];
			}
		
			return int.Parse(strLength);
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Reads an SMS message synchronously.
		/// The method doesn't return until the message has been retrieved
		/// or an error occurs.
		/// </summary>
		/// <param name="pos">Message index.</param>
		/// <returns>Read-only SMS message.</returns>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NotCompleted: Previous execution not completed.
		/// ErrorCodeType.NoConnection: There is currently no connection.
		/// ErrorCodeType.TimeOut: Transferring data timed out.
		/// ErrorCodeType.Communicating: Communicating fail.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		/// <exception cref="IndexOutOfRangeException">
		/// The index of the message is not correct.
		/// </exception>
		public SMSMessage ReadMessage(int pos)
		{
			// Message indexes start at 1; zero or negative values throw IndexOutOfRangeException
			// before any state changes.
			if(pos < 1)
			{
				throw new IndexOutOfRangeException(SMSTextMessages.ErrorMessageIndex);
			}

			if(m_inOperation == true)
			{
				throw new SMSException(ErrorCodeType.NotCompleted, SMSTextMessages.ErrorNotCompleted);
			}

			string[] strResultArray = new string[0];

			if(m_ATTrans == null)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}

			m_inOperation = true;
			CompatibleMode comMode = CompatibleMode.NotSet;
			try
			{
				// m_setMode asks the device which formats it supports and switches to PDU when
				// both are available; the returned mode decides below whether the reply is decoded
				// as PDU or parsed as text. If the device reports neither, NotSet comes back, no
				// decoding branch runs and null is returned.
				comMode = m_setMode(CompatibleMode.Binary);
			}
			catch(Exception)
			{
				m_inOperation = false;
				throw;
			}

			try
			{
				// The storage is reselected before each read; if m_phoneType is neither ME nor MT,
				// no storage command is sent and strResultArray stays empty.
				if(m_phoneType == PhoneType.ME)
				{
					strResultArray = m_ATTrans.ExecuteAT(m_memSelectME);
				}
				else if(m_phoneType == PhoneType.MT)
				{
					strResultArray = m_ATTrans.ExecuteAT(m_memSelectMT);
				}
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				// A read or write timeout drops the connection through Disconnect, ignoring any
				// failure there, so later calls report NoConnection; the timeout itself is
				// reported as TimeOut, and other transport errors as SystemException.
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						this.Disconnect();
					}
					catch(Exception)
					{}
					
					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}					
				
				throw new SMSException(
					ErrorCodeType.SystemException, 
					SMSTextMessages.ErrorSystemException,
					ex);
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}

			try
			{
				// AT+CMGR reads the message at the given index in the storage and format selected
				// above.
				strResultArray = m_ATTrans.ExecuteAT("AT+CMGR=" + pos.ToString());
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						this.Disconnect();
					}
					catch(Exception)
					{}
					
					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}					
				
				string strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				throw new SMSException(
					ErrorCodeType.Communicating, 
					String.Format(SMSTextMessages.ErrorCommunicating, strMessage));
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}

			// A cancelled read returns null instead of a message; ExecuteAT gives null only for a
			// cancelled command, which Cancel may have finished clearing the flag for.
			if(m_blAborted || strResultArray == null)
			{
				m_inOperation = false;
				return null;
			}

			string strResult = "";

			for(int i = 0; i < strResultArray.Length; i++)
			{
				strResult += strResultArray[i];
			}

			// None of these device error texts throws: any of them makes the method return null,
			// so a caller cannot tell these replies from a cancelled read by the return value.
			int index500 = strResult.IndexOf("CMS ERROR: 500");
			int indexError = strResult.IndexOf("ERROR\r\n");
			int index321 = strResult.IndexOf("CMS ERROR: 321");
			
			if(index500 != -1 || indexError != -1 || index321 != -1)
			{
				m_inOperation = false;
				return null;
			}

			SMSMessage message = null;
			if(comMode == CompatibleMode.Binary)
			{
				// In PDU mode the reply is decoded by m_convertPDUToText and then passed through
				// ConvMessageTo8bitASCII; exceptions from this decoding propagate unwrapped.
				message = m_convertPDUToText(strResult);
				message.ConvMessageTo8bitASCII();
				message.Pos = pos;
			}

			if(comMode == CompatibleMode.All || comMode == CompatibleMode.Text)
			{
				try
				{
					// Text-mode parsing applies ConvMessageTo8bitASCII inside m_GetMessageFromStr,
					// so it is not repeated here; an SMSException from the parse is rethrown after
					// the flag is cleared.
					message = m_GetMessageFromStr(strResult);
					message.Pos = pos;
				}
				catch(SMSException)
				{
					m_inOperation = false;
					throw;
				}
			}

			m_inOperation = false;
			return message;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Deletes a message on the card synchronously.
		/// The method doesn't return until the message has been deleted
		/// or an error occurs.
		/// </summary>
		/// <param name="pos">Message index.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NotCompleted: Previous execution not completed.
		/// ErrorCodeType.NoConnection: There is currently no connection.
		/// ErrorCodeType.Reading: Error reading.
		/// ErrorCodeType.TimeOut: Transferring data timed out.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		/// <exception cref="IndexOutOfRangeException">
		/// The index of the message is not correct.
		/// </exception>
		public void DeleteMessage(int pos)
		{
			if(pos < 1)
			{
				throw new IndexOutOfRangeException(SMSTextMessages.ErrorMessageIndex);
			}

			if(m_inOperation == true)
			{
				throw new SMSException(ErrorCodeType.NotCompleted, SMSTextMessages.ErrorNotCompleted);
			}

			string[] strResultArray = new string[1]{""};
			string strResult = "";
			if(m_ATTrans == null)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}

			m_inOperation = true;

			try
			{
				// The mode reached is not used here; the call is made for the format query and the
				// AT+CMGF command it sends, and any SMSException it throws passes through after
				// the flag is cleared.
				m_setMode(CompatibleMode.Binary);
			}
			catch(Exception)
			{
				m_inOperation = false;
				throw;
			}

			try
			{
				if(m_phoneType == PhoneType.ME)
				{
					strResultArray = m_ATTrans.ExecuteAT(m_memSelectME);
				}
				else if(m_phoneType == PhoneType.MT)
				{
					strResultArray = m_ATTrans.ExecuteAT(m_memSelectMT);
				}
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						this.Disconnect();
					}
					catch(Exception)
					{}

					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}					
				throw new SMSException(
					ErrorCodeType.SystemException, 
					SMSTextMessages.ErrorSystemException,
					ex);
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}

			try
			{
				// AT+CMGD deletes the message at the given index in the storage selected above.
				strResultArray = m_ATTrans.ExecuteAT("AT+CMGD=" + pos.ToString());
			}
			catch(ATException ex)
			{
				m_inOperation = false;

				// An ATException whose message contains ERROR followed by CR LF ends the call
				// normally, the same way a successful reply does.
				int index = ex.Message.IndexOf("ERROR\r\n");

				if(index != -1)
				{
					return;
				}
					
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						Disconnect();
					}
					catch(Exception)
					{}

					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}
					
				// Other transport failures that are not timeouts are reported as Reading.
				throw new SMSException(ErrorCodeType.Reading, 
					String.Format(SMSTextMessages.ErrorReading, strResult));
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}
			strResult = "";
			for(int i = 0; i < strResultArray.Length; i++)
			{
				strResult += strResultArray[i];
			}

			// An ERROR line in the reply also ends the call normally, so the method returns the
			// same way whether or not the device deleted anything; only transport failures and the
			// steps before the delete command throw.
			int index2 = strResult.IndexOf("ERROR\r\n");
		
			if(index2 != -1)
			{
				m_inOperation = false;
				return;
			}

			m_inOperation = false;
		}

		//--------------------------------------------------------------------------

		/// <summary>
		/// Reads an SMS message asynchronously.
		/// The result of the reading is propagated via the SMSReadMessageCompleted event or
		/// the SMSSendMessageError event.
		/// </summary>
		/// <param name="pos">Message index.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NotCompleted: Previous execution not completed.
		/// ErrorCodeType.NoConnection: There is currently no connection established.
		/// ErrorCodeType.TimeOut: Transferring data timed out.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		/// <exception cref="IndexOutOfRangeException">
		/// The index of the message is not correct.
		/// </exception>
		public void ReadMessageAsync(int pos)
		{
			if(pos < 1)
			{
				throw new IndexOutOfRangeException(SMSTextMessages.ErrorMessageIndex);
			}

			if(m_inOperation == true)
			{
				throw new SMSException(ErrorCodeType.NotCompleted, SMSTextMessages.ErrorNotCompleted);
			}

			// Index and counter are stored before the first command so ReadMessageCompleted starts
			// counting from zero and knows which message to request.
			m_iPos = pos;
			m_intCompleteCount = 0;

			if(m_ATTrans == null)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}

			// Both handlers are attached before the first command goes out; they stay attached
			// until ReadMessageCompleted or ExecuteError removes them, and the catches below
			// remove them when the command cannot be started.
			m_ATTrans.ExecuteATCompleted +=new ATEventHandler(this.ReadMessageCompleted);
			m_ATTrans.ExecuteATError += new ATEventHandler(this.ExecuteError);

			try
			{
				m_inOperation = true;
				// The read starts by trying PDU mode; ReadMessageCompleted falls back to text mode
				// with AT+CMGF=1 if this reply contains ERROR.
				m_ATTrans.ExecuteATAsync("AT+CMGF=0");
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ReadMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						Disconnect();
					}
					catch(Exception)
					{}
					
					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}					
				
				throw new SMSException(
					ErrorCodeType.SystemException, 
					SMSTextMessages.ErrorSystemException,
					ex);
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ReadMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Deletes a message on the card asynchronously.
		/// The result of the deleting is propagated via the SMSDeleteMessageCompleted event or
		/// the SMSSendMessageError event.
		/// </summary>
		/// <param name="pos">Message index.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NotCompleted: Previous execution not completed.
		/// ErrorCodeType.NoConnection: There is currently no connection.
		/// ErrorCodeType.TimeOut: Transferring data timed out.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		/// <exception cref="IndexOutOfRangeException">
		/// The index of the message is not correct.
		/// </exception>
		public void DeleteMessageAsync(int pos)
		{
			if(pos < 1)
			{
				throw new IndexOutOfRangeException(SMSTextMessages.ErrorMessageIndex);
			}

			if(m_inOperation == true)
			{
				throw new SMSException(ErrorCodeType.NotCompleted, SMSTextMessages.ErrorNotCompleted);
			}

			if(m_ATTrans == null)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}

			m_iPos = pos;
			m_intCompleteCount = 0;

			m_ATTrans.ExecuteATCompleted +=new ATEventHandler(this.DeleteMessageCompleted);
			m_ATTrans.ExecuteATError += new ATEventHandler(this.ExecuteError);

			try
			{
				m_inOperation = true;
				// Unlike the asynchronous read, the delete starts by trying text mode;
				// DeleteMessageCompleted falls back to AT+CMGF=0 if this reply contains ERROR.
				m_ATTrans.ExecuteATAsync("AT+CMGF=1");
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.DeleteMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						Disconnect();
					}
					catch(Exception)
					{}
					
					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}					
				
				throw new SMSException(
					ErrorCodeType.SystemException, 
					SMSTextMessages.ErrorSystemException,
					ex);
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.DeleteMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Retrievs the index numbers of the messages in the SIM card memory.
		/// </summary>
		/// <returns>Index numbers of the messages in the SIM card memory.</returns>
		/// <exception cref="SMSException">
		/// ErrorCodeType.Reading: Error reading.
		/// ErrorCodeType.TimeOut: Transferring data timed out.
		/// ErrorCodeType.Communicating: Execution not completed.
		/// ErrorCodeType.SendingDeviceError: AT command not executed.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		public int[] GetIndex()
		{

			string[] strResultArray = new string[0];
			// No busy check is made and the flag is set unconditionally, so GetIndex neither waits
			// for nor refuses a running operation; a missing connection is still reported as
			// NoConnection by m_CompatibleModes through m_setMode.
			m_inOperation = true;
			try
			{
				// Text mode is requested; a device that supports only PDU mode is switched to PDU
				// mode instead.
				m_setMode(CompatibleMode.Text);
			}
			catch(Exception)
			{
				m_inOperation = false;
				throw;
			}
			
			string strMessage;
			try
			{
				strResultArray = m_ATTrans.ExecuteAT("AT+CPMS?");
				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}
			}
			catch(SMSException)
			{
				m_inOperation = false;
				throw;
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SendingException, 
					String.Format(SMSTextMessages.ErrorSystemException, ex.Message));
			}

			if(StringParser.SubstringInString(strMessage, "ERROR"))
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.Reading,
					String.Format(SMSTextMessages.ErrorReading, strMessage));
			}

			// The same storage parsing as in NumberOfMessages, which also refreshes m_phoneType
			// for later calls.
			int index = strMessage.IndexOf("ME");
			string strLength = "";
			if(index != -1)
			{
				m_phoneType = PhoneType.ME;
			}
			else
			{
				index = strMessage.IndexOf("MT");
				m_phoneType = PhoneType.MT;
			}

			if(index == -1)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.UnknownFormat,
					SMSTextMessages.ErrorUnknownFormat);
			}
			for(int i = index + 4; i < strMessage.Length && strMessage[i] != ','; i++)
			{
				strLength += strMessage[i];
			}
		
			// Unlike NumberOfMessages, a count that is not numeric returns an empty array after
			// clearing the flag instead of throwing.
			int numOfMessages = 0;
			try
			{
				numOfMessages = int.Parse(strLength);
			}
			catch(Exception)
			{
				m_inOperation = false;
				return new int[0];
			}

			try
			{
				// AT+CMGL with no argument lists the stored messages; each CMGL: entry in the
				// reply contributes one index through m_parseList.
				strResultArray = m_ATTrans.ExecuteAT("AT+CMGL");
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						Disconnect();
					}
					catch(Exception)
					{}
					
					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}
				
				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				throw new SMSException(
					ErrorCodeType.Communicating, 
					String.Format(SMSTextMessages.ErrorCommunicating, strMessage));
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}

			strMessage = "";
			for(int i = 0; i < strResultArray.Length; i++)
			{
				strMessage += strResultArray[i];
			}

			if(StringParser.SubstringInString(strMessage, "ERROR"))
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SendingDeviceError,
					String.Format(SMSTextMessages.ErrorSendingDeviceError, strMessage));
			}

			int[] retmess = new int[0];

			try
			{
				retmess = m_parseList(strMessage);
			}
			catch(Exception)
			{
				throw;
			}

			m_inOperation = false;

			// The list is returned only when its length equals the count from AT+CPMS?; otherwise
			// the result is empty, e.g. three indexes against a count of 4 give an empty array.
			if(retmess.Length == numOfMessages)
			{
				return retmess;
			}
			else
			{
				return new int[0];
			}
		}
		//--------------------------------------------------------------------------
		/// <summary>
		/// Parse response on AT+CMGL
		/// </summary>
		private int[] m_parseList(string strMessage)
		{
			string []saC;
			ArrayList alMessageIndex = new ArrayList();

			try
			{
				// Each pass finds the next CMGL: tag, cuts the string just after it, trims leading
				// spaces, commas, quotes, slashes and backslashes, and parses the first token up
				// to one of those characters; for +CMGL: 3,"REC READ" the pass adds 3 and the next
				// search starts inside the rest of that text.
				for(int index = strMessage.IndexOf("CMGL:"); 
					index != -1; 
					index = strMessage.IndexOf("CMGL:"))
				{
					if(index != -1)
					{
						index = index + "CMGL:".Length;
						strMessage = strMessage.Substring(index, strMessage.Length - index);
						strMessage = strMessage.TrimStart(" , \", /\\".ToCharArray());
						saC = strMessage.Split(" , \", /\\".ToCharArray());
						// A token that is not a number throws, and the catch turns it into
						// UnknownFormat for the whole list.
						alMessageIndex.Add(Int32.Parse(saC[0]));
					}
				}
			}
			catch(Exception)
			{
				throw new SMSException(ErrorCodeType.UnknownFormat, SMSTextMessages.ErrorUnknownFormat);
			}
			return (int[])alMessageIndex.ToArray(typeof(System.Int32));
		}
		//--------------------------------------------------------------------------
		/// <summary>
		/// Sets mode. 
		/// </summary>
		private CompatibleMode m_setMode(CompatibleMode prefMode)
		{
			string[] strResultArray = new string[0];
			string strMessage;
			CompatibleMode comMode = CompatibleMode.NotSet;

			try
			{
				// Querying the formats also sets m_inOperation inside m_CompatibleModes; its
				// exceptions pass through unchanged.
				comMode = m_CompatibleModes();
			}
			catch(Exception)
			{
				throw;
			}

			// When the device supports both formats the preferred one is used, otherwise whatever
			// single format it reports; a device reporting neither yields NotSet and no AT+CMGF
			// command is sent. A preference other than Text or Binary falls back to Text when both
			// are supported.
			CompatibleMode setMode = CompatibleMode.Text;
			if(comMode == CompatibleMode.All && prefMode == CompatibleMode.Binary)
			{
				setMode = CompatibleMode.Binary;
			}
			else if(comMode == CompatibleMode.All && prefMode == CompatibleMode.Text)
			{
				setMode = CompatibleMode.Text;
			}
			else if(comMode != CompatibleMode.All)
			{
				setMode = comMode;
			}

			if(setMode == CompatibleMode.Text)
			{
				try
				{
					// AT+CMGF=1 selects text mode; a reply containing ERROR becomes
					// SendingDeviceError carrying the reply text.
					strResultArray = m_ATTrans.ExecuteAT("AT+CMGF=1");
				}
				catch(ATException ex)
				{
					if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
						ex.ErrorCode == ATErrorCodeType.WriteTimeout)
					{
						try
						{
							Disconnect();
						}
						catch(Exception)
						{}

						throw new SMSException(
							ErrorCodeType.TimeOut,
							SMSTextMessages.ErrorTimeout);
					}					

					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}
				catch(Exception ex)
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}
				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}
				if(StringParser.SubstringInString(strMessage, "ERROR"))
				{
					throw new SMSException(
						ErrorCodeType.SendingDeviceError,
						String.Format(SMSTextMessages.ErrorSendingDeviceError, strMessage));
				}
			}
			else if(setMode == CompatibleMode.Binary)
			{
				try
				{
					// AT+CMGF=0 selects PDU mode, with the same error handling as the text branch.
					strResultArray = m_ATTrans.ExecuteAT("AT+CMGF=0");
				}
				catch(ATException ex)
				{
					if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
						ex.ErrorCode == ATErrorCodeType.WriteTimeout)
					{
						try
						{
							Disconnect();
						}
						catch(Exception)
						{}

						throw new SMSException(
							ErrorCodeType.TimeOut,
							SMSTextMessages.ErrorTimeout);
					}					

					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}
				catch(Exception ex)
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}

				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				if(StringParser.SubstringInString(strMessage, "ERROR"))
				{
					throw new SMSException(
						ErrorCodeType.SendingDeviceError,
						String.Format(SMSTextMessages.ErrorSendingDeviceError, strMessage));
				}
			}

			// The mode actually set is returned, so callers decide from it how to parse or build
			// messages.
			return setMode;
		}

		//--------------------------------------------------------------------------
		/// <summary>Finds compatible modes</summary>
		/// <returns>CompatibleMode</returns>
		internal CompatibleMode m_CompatibleModes()
		{
			string[] strResultArray = new string[0];

			string strMessage = "";

			if(m_ATTrans == null)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}

			// Set here as well as by the callers; on success it is left set for the calling
			// operation to clear.
			m_inOperation = true;
			try
			{
				// AT+CMGF=? asks which message formats the device supports; a reply containing
				// ERROR is reported as TextAndBinaryUnsupported.
				strResultArray = m_ATTrans.ExecuteAT("AT+CMGF=?");
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						Disconnect();
					}
					catch(Exception)
					{}

					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}					
				
				throw new SMSException(
					ErrorCodeType.SystemException, 
					SMSTextMessages.ErrorSystemException,
					ex);
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}

			strMessage = "";
			for(int i = 0; i < strResultArray.Length; i++)
			{
				strMessage += strResultArray[i];
			}

			if(StringParser.SubstringInString(strMessage, "ERROR"))
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.TextAndBinaryUnsupported,
					SMSTextMessages.ErrorTextBinary);
			}

			bool blTextMode = false;
			bool blBinaryMode = false;

			// The test is a plain character search over the whole joined reply: any 0 marks PDU
			// support and any 1 marks text support, so a reply listing (0,1) gives All, (0) gives
			// Binary and (1) gives Text.
			if( StringParser.SubstringInString(strMessage, "0") )
			{
				blBinaryMode = true;
			}
			if( StringParser.SubstringInString(strMessage, "1") )
			{
				blTextMode = true;
			}

			if(blTextMode)
			{
				if(blBinaryMode)
				{
					return CompatibleMode.All;
				}
			}
			if(blBinaryMode)
			{
				return CompatibleMode.Binary;
			}
			if(blTextMode)
			{
				return CompatibleMode.Text;
			}

			// With neither digit present NotSet is returned, and m_setMode then leaves the format
			// unchanged.
			return CompatibleMode.NotSet;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Sends an SMS message synchronously.
		/// The method doesn't return until the message has been sent
		/// or an error occurs.
		/// Fail to send; message is null.
		/// </summary>
		/// <param name="message">SMSMessage object.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NoConnection: Fail to send; device isn't connected.
		/// ErrorCodeType.TextAndBinaryUnsupported: Text and binary are both unsupported by the terminal.
		/// ErrorCodeType.Communicating: Communicating fail.
		/// ErrorCodeType.SendingDeviceError: AT command not executed.
		/// ErrorCodeType.TimeOut: Transferring data timed out.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Message argument is null.
		/// </exception>
		private void m_sendSMS(string messageText, PhoneNumber phoneNumber)
		{
			// SendSMS calls this with m_inOperation already set; the flag is cleared at the end
			// once every command has succeeded.
			if(m_ATTrans == null)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}
		
			string[] strResultArray = new string[0];
			string strMessage;
			CompatibleMode comMode = CompatibleMode.NotSet;

			try
			{
				// PDU mode is preferred; the mode returned decides which command sequence follows.
				comMode = m_setMode(CompatibleMode.Binary);
			}
			catch(Exception)
			{
				throw;
			}

			try
			{
				if(m_phoneType == PhoneType.ME)
				{
					strResultArray = m_ATTrans.ExecuteAT(m_memSelectME);
				}
				else if(m_phoneType == PhoneType.MT)
				{
					strResultArray = m_ATTrans.ExecuteAT(m_memSelectMT);
				}
			}
			catch(ATException ex)
			{
				m_inOperation = false;
				if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
					ex.ErrorCode == ATErrorCodeType.WriteTimeout)
				{
					try
					{
						Disconnect();
					}
					catch(Exception){}
					
					throw new SMSException(
						ErrorCodeType.TimeOut,
						SMSTextMessages.ErrorTimeout);
				}
				
				throw;
			}
			catch(Exception ex)
			{
				m_inOperation = false;
				throw new SMSException(
					ErrorCodeType.SystemException,
					SMSTextMessages.ErrorSystemException,
					ex);
			}
		
			// In text mode the number is quoted in the AT+CMGS command with 129, and the text
			// follows as a separate command ended by character 26 (Ctrl-Z), which closes the
			// message input.
			if(comMode == CompatibleMode.Text)
			{
				try
				{
					strResultArray = m_ATTrans.ExecuteAT("AT+CMGS=\"" + phoneNumber.ToString() + "\",129");
				}
				catch(ATException ex)
				{
					m_inOperation = false;
					if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
						ex.ErrorCode == ATErrorCodeType.WriteTimeout)
					{
						try
						{
							Disconnect();
						}
						catch(Exception)
						{}

						throw new SMSException(
							ErrorCodeType.TimeOut,
							SMSTextMessages.ErrorTimeout);
					}					
					throw;
				}
				catch(SMSException ex)
				{
					m_inOperation = false;
					throw ex;
				}
				catch(Exception ex)
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}

				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				// ERROR after AT+CMGS is reported as PhoneNumberIncorrect, naming the number.
				if(StringParser.SubstringInString(strMessage, "ERROR"))
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.PhoneNumberIncorrect,
						String.Format(SMSTextMessages.ErrorPhoneNumberIncorrect, phoneNumber));
				}
				
				try
				{
					strResultArray = m_ATTrans.ExecuteAT(messageText + ((char)26).ToString());
				}
				catch(ATException ex)
				{
					m_inOperation = false;
					if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
						ex.ErrorCode == ATErrorCodeType.WriteTimeout)
					{
						try
						{
							Disconnect();
						}
						catch(Exception){}
						
						throw new SMSException(
							ErrorCodeType.TimeOut,
							SMSTextMessages.ErrorTimeout);
					}					
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}
				catch(SMSException ex)
				{
					m_inOperation = false;
					throw ex;
				}
				catch(Exception ex)
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}

				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				// The message text is removed from the reply before the ERROR search, so text the
				// reply repeats from the message cannot be taken as a device error.
				strMessage = StringParser.RemoveFromString(strMessage, StringParser.RemoveEndCNCR(messageText));

				if(StringParser.SubstringInString(strMessage, "ERROR"))
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SendingDeviceError,
						String.Format(SMSTextMessages.ErrorSendingDeviceError, strMessage));
				}
			}
			else
			{
				// Every mode other than Text, including NotSet, takes this PDU path.
				string strPDU = m_ConvertSMStoPDU(new SMSMessage(messageText, phoneNumber));
				// The AT+CMGS length counts the octets after the leading 00 octet; the PDU is a
				// hex string, so a PDU of 46 characters gives (46 - 2) / 2 = 22.
				int strPDULength = (strPDU.Length - 2)/2;
				try
				{
					// AT+CSMS=0 is sent, with its own CR LF, before AT+CMGS.
					strResultArray = m_ATTrans.ExecuteAT("AT+CSMS=0\r\n");
				}
				catch(ATException ex)
				{
					m_inOperation = false;
					if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
						ex.ErrorCode == ATErrorCodeType.WriteTimeout)
					{
						try
						{
							Disconnect();
						}
						catch(Exception)
						{}
						
						throw new SMSException(
							ErrorCodeType.TimeOut,
							SMSTextMessages.ErrorTimeout);
					}					
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}
				catch(SMSException ex)
				{
					m_inOperation = false;
					throw ex;
				}
				catch(Exception ex)
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}

				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				if(StringParser.SubstringInString(strMessage, "ERROR"))
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SendingDeviceError,
						String.Format(SMSTextMessages.ErrorSendingDeviceError, strMessage));
				}

				try
				{
					strResultArray = m_ATTrans.ExecuteAT("AT+CMGS=" + strPDULength.ToString());
				}
				catch(ATException ex)
				{
					m_inOperation = false;
					if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
						ex.ErrorCode == ATErrorCodeType.WriteTimeout)
					{
						try
						{
							Disconnect();
						}
						catch(Exception)
						{}
						
						throw new SMSException(
							ErrorCodeType.TimeOut,
							SMSTextMessages.ErrorTimeout);
					}					
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}
				catch(SMSException ex)
				{
					m_inOperation = false;
					throw ex;
				}
				catch(Exception ex)
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}

				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				strMessage = StringParser.RemoveFromString(strMessage, StringParser.RemoveEndCNCR(messageText));

				if(StringParser.SubstringInString(strMessage, "ERROR"))
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SendingDeviceError,
						String.Format(SMSTextMessages.ErrorSendingDeviceError, strMessage));
				}

				try
				{
					// The PDU hex followed by character 26 is the message body; its reply gets the
					// same ERROR check as the commands before it.
					strResultArray = m_ATTrans.ExecuteAT(strPDU + ((char)26).ToString());
				}
				catch(ATException ex)
				{
					m_inOperation = false;
					if(ex.ErrorCode == ATErrorCodeType.ReadTimeout ||
						ex.ErrorCode == ATErrorCodeType.WriteTimeout)
					{
						try
						{
							Disconnect();
						}
						catch(Exception)
						{}
						
						throw new SMSException(
							ErrorCodeType.TimeOut,
							SMSTextMessages.ErrorTimeout);
					}					
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}
				catch(SMSException ex)
				{
					m_inOperation = false;
					throw ex;
				}
				catch(Exception ex)
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SystemException,
						SMSTextMessages.ErrorSystemException,
						ex);
				}

				strMessage = "";
				for(int i = 0; i < strResultArray.Length; i++)
				{
					strMessage += strResultArray[i];
				}

				strMessage = StringParser.RemoveFromString(strMessage, StringParser.RemoveEndCNCR(messageText));

				if(StringParser.SubstringInString(strMessage, "ERROR"))
				{
					m_inOperation = false;
					throw new SMSException(
						ErrorCodeType.SendingDeviceError,
						String.Format(SMSTextMessages.ErrorSendingDeviceError, strMessage));
				}
			}
			// Reached only when every command in the chosen path succeeded.
			m_inOperation = false;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Starts sending an SMS message asynchronously.
		/// The result arrives through the SMSMessageCompleted event
		/// or the SMSSendMessageError event.
		/// Fail to send; message is null.
		/// </summary>
		/// <param name="message">SMSMessage object.</param>
		/// <exception cref="SMSException">
		/// ErrorCodeType.NoConnection: Fail to send; device isn't connected.
		/// ErrorCodeType.TextAndBinaryUnsupported: Text and binary are both unsupported by the terminal.
		/// ErrorCodeType.Communicating: Communicating fail.
		/// ErrorCodeType.SendingDeviceError: AT command not executed.
		/// ErrorCodeType.TimeOut: Transferring data timed out.
		/// ErrorCodeType.SystemException: System exception occured.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Message argument is null.
		/// </exception>
		private void m_sendSMSAsync(string messageText, PhoneNumber phoneNumber)
		{
			// NoConnection clears the flag here; SendSMSAsync's catch clears it as well.
			if(m_ATTrans == null)
			{
				m_inOperation = false;
				throw new SMSException(ErrorCodeType.NoConnection, SMSTextMessages.ErrorNoConnection);
			}

			try
			{
				// Text and counter are reset before the handlers are attached, because
				// ExecuteCompleted reads both on its first call.
				m_strMessageText = messageText;
				m_intCompleteCount = 0;

				m_ATTrans.ExecuteATCompleted +=new ATEventHandler(this.ExecuteCompleted);
				m_ATTrans.ExecuteATError += new ATEventHandler(this.ExecuteError);

				// The first command tries PDU mode; ExecuteCompleted switches to text mode if the
				// reply to it contains ERROR.
				m_blBinaryMode = false;
				m_ATTrans.ExecuteATAsync("AT+CMGF=0");
			}
			catch(SMSException ex)
			{
				throw ex;
			}
			catch(Exception ex)
			{
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ExecuteCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				throw new SMSException(
					ErrorCodeType.SystemException, 
					SMSTextMessages.ErrorSystemException,
					ex);
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Converts string into SMSMessage.
		/// </summary>
		/// <returns>SMSMessage.</returns>
		/// <exception cref="SMSException">
		/// ErrorCodeType.UnkownFormat: The format is not supported.
		/// ErrorCodeType.EmptyMessage: The message is empty.
		/// </exception>
		private SMSMessage m_GetMessageFromStr(string strMessage)
		{
			// The first quote opens the status field; a reply with no quote at all returns null
			// when it contains both ERROR and 500, and otherwise throws EmptyMessage.
			int index = strMessage.IndexOf("\"");
			SMSMessage message = new SMSMessage();

			if(index != -1)
			{
				string strStatus = "";
				index++;

				// After this loop index points at the closing quote of the status.
				for(; index < strMessage.Length && strMessage[index] != '"'; index++)
				{
					strStatus += strMessage[index];
				}

				string strNumber = "";

				if(strStatus == "REC READ")
				{
					message.Status = SMSStatus.Read;
					// Three characters past that quote is the start of the number: in "REC
					// READ","123",... the closing quote, comma and opening quote are passed and
					// 123 is read up to its closing quote. A number PhoneNumber rejects becomes an
					// empty PhoneNumber.
					strNumber = strMessage.Substring(index + 3, strMessage.Length - (index + 3));
					strNumber = strNumber.TrimStart('"', ' ');

					int indexB = 0;
					for(; indexB < strNumber.Length && strNumber[indexB] != '"'; indexB++);

					try
					{
						message.Number = new PhoneNumber(strNumber.Substring(0, indexB));
					}
					catch(Exception)
					{
						message.Number = new PhoneNumber("");
					}
					strNumber = strNumber.Substring(indexB, strNumber.Length - indexB);

					char[] separators = new char[] { '"', ' ', ',' };
					// Trimming quotes, spaces and commas passes over the empty fields between the
					// number and the timestamp, so the string starts with the year.
					strNumber = strNumber.TrimStart(separators);

					char[] delimitChars = { '/', ':', '"', ' ', ',', '+' };
					// Splitting on slash, colon, quote, space, comma and plus leaves year, month,
					// day, hour, minute and second in the first six words; any of them that is not
					// numeric throws FormatException.
					string[] words = strNumber.Split(delimitChars);

					int Year = int.Parse(words[0]);
					int Month = int.Parse(words[1]);
					int Day = int.Parse(words[2]);
					int Hour = int.Parse(words[3]);
					int Minute = int.Parse(words[4]);
					int Second = int.Parse(words[5]);
					int TimeZone = 0;

					try
					{
						// The zone is read at fixed offset 18 of a yy/MM/dd,hh:mm:ss+zz timestamp,
						// the two digits after the sign; if that fails the zone stays 0.
						TimeZone = int.Parse(strNumber.Substring(18, 2));
					}
					catch(Exception)
					{}

					// Adds the time zone field to the time; a sum past midnight rolls over to the
					// next day.
					message.Date = new System.DateTime(Year, Month, Day, Hour, Minute, Second).AddHours(TimeZone);

					// Offset 20 is just past the timestamp; the remainder is trimmed and cut to
					// the body at the end of the method.
					strNumber = strNumber.Substring(20, strNumber.Length - 20);
				}
				else if(strStatus == "REC UNREAD")
				{
					message.Status = SMSStatus.Unread;
					strNumber = strMessage.Substring(index + 3, strMessage.Length - (index + 3));
					int indexB = 0;
					for(; indexB < strNumber.Length && strNumber[indexB] != '"'; indexB++);

					try
					{
						message.Number = new PhoneNumber(strNumber.Substring(0, indexB));
					}
					catch(Exception)
					{
						message.Number = new PhoneNumber("");
					}

					// The unread branch finds the timestamp by skipping three commas in the whole
					// reply and its opening quote, then reads the fields at fixed offsets 0, 3, 6,
					// 9, 12, 15 and 18; these parses are unguarded, so a malformed timestamp
					// throws FormatException rather than SMSException.
					int indexC = 0;
					int comma = 0;
					while(comma < 3)
					{
						for(; indexC < strMessage.Length && strMessage[indexC] != ','; indexC++){};
						
						indexC++;
						comma++;
					}
					
					strNumber = strMessage.Substring(indexC + 1, strMessage.Length - (indexC + 1));
					int indexBis = 0;
					for(; indexBis < strNumber.Length && strNumber[indexBis] != '"'; indexBis++);

					int Year = int.Parse(strNumber.Substring(0, 2));
					int Month = int.Parse(strNumber.Substring(3, 2));
					int Day = int.Parse(strNumber.Substring(6, 2));
					int Hour = int.Parse(strNumber.Substring(9, 2));
					int Minute = int.Parse(strNumber.Substring(12, 2));
					int Second = int.Parse(strNumber.Substring(15, 2));
					int TimeZone = int.Parse(strNumber.Substring(18, 2));
					message.Date = new System.DateTime(Year, Month, Day, Hour, Minute, Second).AddHours(TimeZone);

					// The body starts after the timestamp's closing quote.
					strNumber = strNumber.Substring(indexBis + 1, strNumber.Length - (indexBis + 1));
				}
				else if(strStatus == "STO SENT")
				{
					message.Status = SMSStatus.Sent;
					strNumber = strMessage.Substring(index + 3, strMessage.Length - (index + 3));
					int indexC = 0;
					for(; indexC < strNumber.Length && strNumber[indexC] != '"'; indexC++);

					try
					{
						message.Number = new PhoneNumber(strNumber.Substring(0, indexC));
					}
					catch(Exception)
					{
						message.Number = new PhoneNumber("");
					}

					// Sent and unsent entries get no date; four characters past the number's
					// closing quote are skipped and the rest is left for the common trimming
					// below.
					strNumber = strNumber.Substring(indexC + 4, strNumber.Length - (indexC + 4));
				}
				else if(strStatus == "STO UNSENT")
				{
					message.Status = SMSStatus.Unsent;
					strNumber = strMessage.Substring(index + 3, strMessage.Length - (index + 3));
					int indexD = 0;
					for(; indexD < strNumber.Length && strNumber[indexD] != '"'; indexD++);

					try
					{
						message.Number = new PhoneNumber(strNumber.Substring(0, indexD));
					}
					catch(Exception)
					{
						message.Number = new PhoneNumber("");
					}

					strNumber = strNumber.Substring(indexD + 4, strNumber.Length - (indexD + 4));
				}
				else
				{
					// Any other status text is reported as UnknownFormat.
					throw new SMSException(ErrorCodeType.UnknownFormat, SMSTextMessages.ErrorUnknownFormat);
				}

				// The body is what follows the leading quote and line-break characters up to the
				// next CR or LF; with no CR or LF after it, IndexOfAny returns -1 and Substring
				// throws ArgumentOutOfRangeException.
				strNumber = strNumber.TrimStart('\"', '\r', '\n');
				int indexE = strNumber.IndexOfAny("\r\n".ToCharArray());
				strNumber = strNumber.Substring(0, indexE);			
				message.TextMessage = strNumber;
				// ConvMessageTo8bitASCII is applied here, so the callers of this method do not
				// apply it again.
				message.ConvMessageTo8bitASCII();	
			}
			else
			{
				if(StringParser.SubstringInString(strMessage, "ERROR") &&
					StringParser.SubstringInString(strMessage, "500"))
				{
					return null;
				}
				throw new SMSException(ErrorCodeType.EmptyMessage, String.Format(SMSTextMessages.ErrorEmptyMessage, strMessage));
			}
			return message;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Converts PDU string into SMSMessage.
		/// </summary>
		/// <returns>SMSMessage.</returns>
		/// <exception cref="SMSException">
		/// ErrorCodeType.UnkownFormat: The format is not supported.
		/// ErrorCodeType.EmptyMessage: The message is empty.
		/// </exception>
		private SMSMessage m_convertPDUToText(string strPDU)
		{
			// The status digit follows CMGR: and a space, and the PDU hex starts on the line after
			// it.
			int index = strPDU.IndexOf("CMGR: ");  
			strPDU = strPDU.Substring(index + 6, strPDU.Length - (index + 6));

			int Status = int.Parse(strPDU.Substring(0,1));
			int indexCRLF = strPDU.IndexOf("\n");
			strPDU = strPDU.Substring(indexCRLF + 1, strPDU.Length - (indexCRLF + 1));

			// The first PDU octet gives, in octets, the length of the part that follows it, so
			// that many octets plus the length octet itself are skipped; 07 skips 16 characters.
			int SCAAddr = m_hexStrToInt(strPDU.Substring(0,2));
			strPDU = strPDU.Substring(SCAAddr*2 + 2, strPDU.Length - (SCAAddr*2 + 2));

			int PDUType = m_hexStrToInt(strPDU.Substring(0,2));
			strPDU = strPDU.Substring(2, strPDU.Length -2);

			// When bit 0 of the PDU type is set, a two-character field follows and is skipped
			// before the address.
			if( (PDUType & 0x01) == 0x01)
			{
				string MessageReference = strPDU.Substring(0,2);
				strPDU = strPDU.Substring(2, strPDU.Length - 2);
			}

			// The address length counts digits, not octets; the digits occupy that count rounded
			// up to even, e.g. 5 digits take 6 characters.
			int OAAddr = m_hexStrToInt(strPDU.Substring(0,2));
			strPDU = strPDU.Substring(2, strPDU.Length - 2);

			string lengthType = strPDU.Substring(0,2); // 81 For normal, 91 for international
			strPDU = strPDU.Substring(2, strPDU.Length - 2); 

			int length = OAAddr;
			if(OAAddr % 2 == 1)
			{
				length += 1;
			}

			// The digits are swapped in pairs: 2143F5 becomes 12345F and the trailing filler is
			// cut, giving 12345. A + added for a 91 type sits at index 0, which the swap never
			// moves because it pairs characters from the end, so +2143F5 gives +12345.
			string Number = strPDU.Substring(0, length);
			if(lengthType == "91")
			{
				Number = "+" + Number;
			}
			Number = m_byteSwap(Number);
			if(OAAddr % 2 == 1)
			{
				Number = Number.Substring(0, Number.Length - 1);
			}

			strPDU = strPDU.Substring(length, strPDU.Length - length);

			// The two following two-character fields are read and not used.
			string PID = strPDU.Substring(0,2);
			strPDU = strPDU.Substring(2, strPDU.Length - 2);

			string DCS = strPDU.Substring(0,2);
			strPDU = strPDU.Substring(2, strPDU.Length - 2); 
			
			bool datePresent = false; 
			System.DateTime Date = new System.DateTime();
			string timeStr = "";
			// When the next two characters are AD or FF only those two are consumed and no date is
			// set; otherwise 14 characters of swapped pairs are taken, and the first 12 give year,
			// month, day, hour, minute and second.
			if(strPDU.Substring(0,2) == "AD" || strPDU.Substring(0,2) == "FF")
			{
				timeStr = strPDU.Substring(0,2);
				strPDU = strPDU.Substring(2, strPDU.Length - 2); 
			}
			else
			{
				timeStr = strPDU.Substring(0,14);
				strPDU = strPDU.Substring(14, strPDU.Length - 14); 
				timeStr = m_byteSwap(timeStr);

				int Year = 0;
				int Month = 0;
				int Day = 0;
				int Hour = 0;
				int Minute = 0;
				int Second = 0;

				// Each part is parsed separately and one that fails stays 0; if the values make an
				// invalid DateTime, Date keeps its default value.
				try
				{
					Year = int.Parse(timeStr.Substring(0,2));
				}
				catch{}
				try
				{
					Month = int.Parse(timeStr.Substring(2,2));
				}
				catch{}
				try
				{
					Day = int.Parse(timeStr.Substring(4,2));
				}
				catch{}
				try				
				{
					Hour = int.Parse(timeStr.Substring(6,2));
				}
				catch{}
				try
				{
					Minute = int.Parse(timeStr.Substring(8,2));
				}
				catch{}
				try
				{
					Second = int.Parse(timeStr.Substring(10,2));	
				}
				catch{}
				try
				{
					Date = new System.DateTime(Year, Month, Day, Hour, Minute, Second);
				}
				catch{}
				// Only a parsed timestamp is copied onto the message.
				datePresent = true;
			}
			
			// UDL counts 7-bit characters, which fill UDL - UDL/8 octets, doubled for hex: UDL 10
			// needs 9 octets, 18 characters.
			int UDL = m_hexStrToInt(strPDU.Substring(0,2));
			strPDU = strPDU.Substring(2, strPDU.Length - 2);

			int Octets = (2 * (UDL - UDL/8));

			string prevalentMessage = strPDU.Substring(0, Octets);
			// With UDL a multiple of 8 the last octet holds a whole septet in its top bits; the
			// decoder reaches it only from a following octet, so a zero octet is added and the
			// text cut back to UDL.
			prevalentMessage = m_7bitTo8bitOctet(prevalentMessage + (UDL % 8 == 0 ? "00" : ""), 8).Substring(0, UDL);
	
			SMSMessage message = null;
			try
			{
				// A number PhoneNumber rejects falls back to an empty PhoneNumber rather than
				// failing the whole read.
				message = new SMSMessage(prevalentMessage, new PhoneNumber(Number));
			}
			catch(Exception)
			{
				message = new SMSMessage(prevalentMessage, new PhoneNumber(""));
			}
			if(datePresent)
			{
				message.Date = Date;
			}
			// Status digits 0 to 3 map to unread, read, unsent and sent; any other digit leaves
			// the status the constructor set.
			if(Status == 1) message.Status = SMSStatus.Read;
			if(Status == 3) message.Status = SMSStatus.Sent;
			if(Status == 0) message.Status = SMSStatus.Unread;
			if(Status == 2) message.Status = SMSStatus.Unsent;

		return message;
	}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Converts SMSMessage to PDU, SCA Zero Length.
		/// </summary>
		/// <returns>PDU string.</returns>
		private string m_ConvertSMStoPDU(SMSMessage message)
		{
			string strConvMessage = "";

			// Zero Length
			strConvMessage +="00";

			// First octet 
			strConvMessage +="11";

			// Message reference
			strConvMessage +="00";

			// Phone number octets
			string strNumber = message.Number.ToString();
			// For international numbers the first character is dropped here, and the 91 type octet
			// below marks the number instead.
			if(message.Number.International == true)
			{
				strNumber = strNumber.Substring(1, strNumber.Length - 1);
			}
			// Setting the number of octets, not in byte order, according to Table 9.6 - GSM 03.40 - V7.3.0
			strConvMessage += m_decToHexStr(strNumber.Length,1);
			// The length octet counts digits, e.g. 11 digits give 0B; an odd count is padded with
			// F so the digits fill whole octets.
			if(strNumber.Length%2 == 1)
			{
				strNumber += "F";
			}

			// National or international type
			if(message.Number.International == true)
			{
				strConvMessage += "91"; // international
			}
			else
			{
				strConvMessage += "81"; //normal
			}

			// Adding the phone number with first bete swapped, and the starting zero
			strConvMessage += m_swapStartingZero(m_byteSwap(strNumber));

			// Short Message points to point Protocol
			strConvMessage += "00";

			// Data Coding Scheme, 7bit alpebet == 00000000
			strConvMessage += "00";

			// Validity Period
			strConvMessage += "AA";

			// The text is packed eight characters into seven octets, while the length written next
			// is the character count: "AB" gives length 02 and data 4121.
			string strEncodingMessage = m_8bitTo7bitOctet(message.TextMessage, 8);

			// User Data Length
			strConvMessage += m_decToHexStr(message.TextMessage.Length, 1);

			// User Data
			strConvMessage += strEncodingMessage;

			return strConvMessage;
		}

		//--------------------------------------------------------------------------

		/// <summary>
		///  Swaps every two charachters, starting from the end of the string.
		/// </summary>
		private string m_byteSwap(string strMsg)
		{
			// Pairs are taken from the end, so with an odd length the first character stays put:
			// 12345F becomes 2143F5 and +214365 becomes +123456.
			int i = strMsg.Length - 1;

			char[] charArray = strMsg.ToCharArray();
			char cTmp;
			for(; i >= 1; i-=2)
			{
				cTmp = charArray[i];
				charArray[i] = charArray[i - 1];
				charArray[i - 1] = cTmp;
			}

			string strConvMessage = "";
			for(int y = 0; y < charArray.Length; y++)
			{
				strConvMessage += charArray[y];
			}
			return strConvMessage;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Replaces two characters if the first one is a zero
		/// </summary>
		private string m_swapStartingZero(string strMsg)
		{
			char[] charArray = strMsg.ToCharArray();

			// An empty string throws IndexOutOfRangeException here; with a leading 0 the first two
			// characters are exchanged, e.g. 0132 becomes 1032.
			if(charArray[0] == '0')
			{
				charArray[0] = charArray[1];
				charArray[1] = '0';
			}

			string strConvMessage = "";
			for(int i = 0; i < charArray.Length; i++)
			{
				strConvMessage += charArray[i];
			}
			return strConvMessage;
		}

		//--------------------------------------------------------------------------

		/// <summary>
		/// Converts 7 bit octet framed text to 8 bit octet. 
		///
		/// </summary>
		private string m_7bitTo8bitOctet(string strMsg, int numBits)
		{
			ArrayList bitDataList = new ArrayList();

			// Each pair of hex characters becomes one eight-element bit array, most significant
			// bit first; a trailing odd character is ignored.
			for(int i = 0; i < strMsg.Length -1; i+=2)
			{
				string strTmp = strMsg.Substring(i, 2);
				int iTmp = m_hexStrToInt(strTmp);
				bool[] bitTmp = m_intToBit(iTmp, 8);
				bitDataList.Add(bitTmp);
			}

			string strDecodedMessage = "";
			int prevOctetCount = 0;
			int charsLeft = bitDataList.Count;

			// Seven octets yield eight characters per round: character k takes the low 7-k bits of
			// octet k shifted up by k, plus the high k bits of octet k-1 carried in zeroPattern.
			while(charsLeft > 0)
			{
				int charInLoop = 0;
				// The carry starts empty each round because the first octet of a round has nothing
				// carried into it.
				bool[] zeroPattern = new bool[numBits];
				for(int j = 0; j < numBits; j++)
				{
					zeroPattern[j] = false;
				}

				while(charInLoop < numBits && charInLoop < charsLeft)
				{
					int startBit = charInLoop;
					int endBit = startBit + 1;
					int firstByteOffset = numBits - endBit;
					// For charInLoop 7 the octet read belongs to the next round and is shifted out
					// entirely, so that character comes only from the carried bits.
					bool[] octet = (bool[])bitDataList[startBit + prevOctetCount];
					bool[] octetFD = new bool[numBits];
					for(int i = 0; i < numBits; i++)
					{
						if(octet[i] == true)
						{
							octetFD[i] = true;
						}
						else
						{
							octetFD[i] = false;
						}
					}

					bool[] octetSO = new bool[numBits];
					for(int i = 0; i < numBits; i++)
					{
						if(octetFD[i] == true)
						{
							octetSO[i] = true;
						}
						else
						{
							octetSO[i] = false;
						}
					}

					// Each pass moves the bits toward index 0, doubling the value; there are
					// charInLoop passes, and bit 0 is then cleared to keep seven bits.
					for(int j = numBits - 1; j > firstByteOffset; j--) // shift every byte 
					{
						for(int i = 0; i < numBits -1; i++)
						{
							octetFD[i] = octetFD[i+1];
						}
					}

					octetFD[0] = false;

					// The freed low positions receive the bits carried from the previous octet.
					for(int j = numBits - 1; j > firstByteOffset; j--) // concatenate the LSB from the next 7bit
					{
						octetFD[j] = zeroPattern[j];
					}

					zeroPattern = new bool[numBits];
					for(int i = 0; i < numBits; i++)
					{
						zeroPattern[i] = false;
					}

					// The top endBit bits of the current octet are saved as the next carry, placed
					// at the low end.
					for(int pO = 0; pO < endBit; pO++)
					{
						zeroPattern[(numBits -1) - pO] = octetSO[(endBit - 1) - pO];
					}

					charInLoop++;
					// Example: 41 21 gives 0x41, an A, then ((0x21 << 1) & 0x7F) | 0 = 0x42, a B.
					int decValue = m_binToInt(octetFD);
					strDecodedMessage += (char)decValue;
				}
				// Each round consumes seven octets and moves the base index on by seven.
				charsLeft -= numBits - 1;
				prevOctetCount += numBits - 1;
				if(charsLeft <= 0) break;
			}
			return strDecodedMessage;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Converts 8 bit octet framed text to 7 bit octet. 
		/// </summary>
		private string m_8bitTo7bitOctet(string strMsg, int numBits)
		{
			char[] strCharMsg = strMsg.ToCharArray();
			ArrayList binDataList = new ArrayList();
			// Each character becomes eight bits, most significant first; only the low eight bits
			// of a character are kept.
			for(int i = 0; i < strCharMsg.Length; i++)
			{
				binDataList.Add(m_intToBit(strCharMsg[i], 8));
			}
			string strEncodedMessage = "";
			int prevOctetCount = 0;
			int charsLeft = binDataList.Count;
			
			while(charsLeft > 0)
			{
				int charInLoop = 0;
				// Each round packs up to seven octets from eight characters: octet k holds
				// character k shifted down by k bits, topped with the low k+1 bits of character
				// k+1.
				while(charInLoop < numBits - 1 && charInLoop < charsLeft)
				{
					int startBit = charInLoop;
					int endBit = startBit + 1;
					int firstByteOffset = numBits - endBit;

					// octet1 is the array stored in the list, so the shifts change it in place;
					// the previous step has already copied the low bits it needed from this same
					// array.
					bool[] octet1 = (bool[])binDataList[startBit + prevOctetCount];
					bool[] octet2 = new bool[numBits];

					// For the last character there is no next one, and zero bits fill the top.
					if(charInLoop < charsLeft - 1)
					{
						octet2 = (bool[])binDataList[endBit + prevOctetCount];
					}
					else
					{
						for(int i = 0; i < numBits; i++)
						{
							octet2[i] = false;
						}
					}

					// There are charInLoop passes, each moving the bits toward the high index,
					// which halves the value.
					for(int shift = firstByteOffset + 1; shift < numBits; shift++)
					{
						for(int i = numBits - 1; i > 0; i--)
						{
							octet1[i] = octet1[i - 1];
						}
					}

					// The low charInLoop+1 bits of the next character fill the freed top
					// positions.
					for(int i = firstByteOffset, j = 0; i < numBits; i++, j++)
					{
						octet1[j] = octet2[i];
					}

					// Example: for "AB" the first octet is 0x41 with bit 0 of 0x42 on top, still
					// 0x41, and the second is 0x42 >> 1 = 0x21, giving 4121.
					strEncodedMessage += m_decToHexStr(m_binToInt(octet1), 1);
					charInLoop++;
					endBit++;
				}
				// Moving on by eight skips the character that only filled the top of the seventh
				// octet; with fewer than eight characters left, the round stops at the last one.
				charsLeft -= numBits;
				prevOctetCount += numBits;
				if(charsLeft <= 0) break;
			}
			return strEncodedMessage;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Converts a int to binary sequence.
		/// </summary>
		/// <param name="data">Data to be converted.</param>
		/// <param name="numBits">Number of binary bits.</param>
		private bool[] m_intToBit(int data, int numBits)
		{
			bool[] binNum = new bool[numBits];
			int counter = 0;
			// The mask starts at the top bit, 128 for eight bits, and moves down, so index 0 holds
			// the most significant bit: 0x41 gives false, true, then five false and a final true.
			int numBit = System.Convert.ToInt32(System.Math.Pow(2, numBits - 1));

			for(int i = numBits - 1; i >= 0; i--)
			{
				if((data & numBit) > 0)
				{
					binNum[counter] = true;
				}
				else
				{
					binNum[counter] = false;
				}
				counter++;
				numBit = numBit >> 1;
			}
			return binNum;
		}


		//--------------------------------------------------------------------------
		/// <summary>
		/// Converts a bit sequence to an int.
		/// </summary>
		/// <param name="binNum">Binary represention of a number.</param>
		private int m_binToInt(bool[] binNum)
		{
			int retVal = 0;
			// The reverse of m_intToBit, most significant bit first; a null array gives 0.
			if(binNum != null)
			{
				for(int i = 0; i < binNum.Length; i++)
				{
					retVal <<= 1;
					if(binNum[i] == true)
					{
						retVal |= 1;
					}
				}
			}
			return retVal;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Creates a fixed length, right alignd, upper case hex string.
		/// Example: m_decToHexStr(15, 1);
		/// result "0F"
		/// </summary>
		/// <param name="data">Data to be converted.</param>
		/// <param name="numBytes">Number bytes in the result.</param>
		private string m_decToHexStr(int data, int numBytes)
		{
			// The width is a minimum: one byte formats 15 as 0F but 300 as 12C.
			string formatStr = string.Format("X{0}", numBytes * 2);
			return data.ToString(formatStr);
		}

		//--------------------------------------------------------------------------

		/// <summary>
		/// Converts a input of Hexadecimal strings into decimal integers.
		/// </summary>
		/// <param name="strHex">String with hex-characters.</param>
		private int m_hexStrToInt(string strHex)
		{
			int ret = 0;
			// Every caller here passes two hex digits, so the loop body runs once and parses the
			// pair as one value, e.g. 0B gives 11; characters that are not hex throw
			// FormatException.
			for(int i = 0; i < strHex.Length - 1; i++)
			{
				ret = int.Parse(strHex, System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			return ret;
		}

		//--------------------------------------------------------------------------

		/// <summary>
		/// Catches the ExecuteATCompleted event and starts the next command, from the
		/// queue m_qCmd, that the completed one calls for.
		/// </summary>
		private void DeleteMessageCompleted(object sender, ATEventArgs e)
		{
			// After Cancel sets the flag, the next completion only detaches both handlers and
			// clears the busy flag; no event is raised.
			if(m_blAborted == true)
			{
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.DeleteMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				m_inOperation = false;
				return;
			}

			m_intCompleteCount++;

			string str = "";
			for(int i = 0; i < e.ResultArray.Length; i++)
			{
				str += e.ResultArray[i];
			}
		
			// A reply containing AT+CPMS is never treated as an error, even when it contains
			// ERROR.
			int index = str.IndexOf("ERROR");
			int indexCPMS = str.IndexOf("AT+CPMS");

			if(indexCPMS != -1)
			{
				index = -1;
			}

			string strCmd = "";

			// The first reply answers AT+CMGF=1: on success the storage select goes out with the
			// delete queued, a three-step path; on ERROR, PDU mode is tried with select and delete
			// queued behind it, a four-step path.
			if(m_intCompleteCount == 1 && index == -1)
			{
				m_blBinaryMode = false;
				m_qCmd = new Queue();
				m_qCmd.Enqueue("AT+CMGD=" + m_iPos.ToString());
				if(m_phoneType == PhoneType.ME)
				{
					m_ATTrans.ExecuteATAsync(this.m_memSelectME);
				}
				else if(m_phoneType == PhoneType.MT)
				{
					m_ATTrans.ExecuteATAsync(this.m_memSelectMT);
				}
			}
			else if(m_intCompleteCount == 1 && index != -1)
			{
				m_blBinaryMode = true;
				m_qCmd = new Queue();
				if(m_phoneType == PhoneType.ME)
				{
					m_qCmd.Enqueue(m_memSelectME);
				}
				else if(m_phoneType == PhoneType.MT)
				{
					m_qCmd.Enqueue(m_memSelectMT);
				}

				m_qCmd.Enqueue("AT+CMGD=" + m_iPos.ToString());
				m_ATTrans.ExecuteATAsync("AT+CMGF=0");
			}
			else if(index == -1 && m_qCmd.Count > 0)
			{
				// Each later error-free reply sends the next queued command.
				strCmd = (string)m_qCmd.Dequeue();
				m_ATTrans.ExecuteATAsync(strCmd);
			}
			else if(m_intCompleteCount == 3)
			{
				// A third or fourth completion not handled above ends the operation with the
				// delete-completed event, even when that reply contains ERROR.
				m_intCompleteCount = 0;

				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.DeleteMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				
				m_inOperation = false;
				OnSMSDeleteMessageCompleted();
			}
			else if(m_intCompleteCount == 4)
			{
				m_intCompleteCount = 0;

				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.DeleteMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				m_inOperation = false;

				OnSMSDeleteMessageCompleted();
			}
			else if(index != -1)
			{
				// Only an ERROR at the second completion reaches this branch, which detaches the
				// handlers and raises the error event.
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.DeleteMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				m_inOperation = false;

				OnSMSMessageError(
					new SMSErrorEventArgs(
					String.Format(SMSTextMessages.ErrorCommunicating, str)));
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Catches the ExecuteATCompleted event and starts the next command, from the
		/// queue m_qCmd, that the completed one calls for.
		/// </summary>
		private void ReadMessageCompleted(object sender, ATEventArgs e)
		{
			// A cancelled read ends silently here, with neither a read nor an error event.
			if(m_blAborted == true)
			{
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ReadMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				m_inOperation = false;
				return;
			}

			m_intCompleteCount++;

			string str = "";
			for(int i = 0; i < e.ResultArray.Length; i++)
			{
				str += e.ResultArray[i];
			}
		
			int index = str.IndexOf("ERROR");

			// On the PDU path the second reply answers the storage select, and an ERROR in it is
			// ignored.
			if(m_intCompleteCount == 2 && m_blBinaryMode)
			{
				index = -1;
			}

			string strCmd = "";

			// The first reply answers AT+CMGF=0: success keeps PDU mode, selects storage and
			// queues AT+CMGR; ERROR switches to text mode with select and read queued behind
			// AT+CMGF=1. The PDU path ends on the third completion, the text path on the fourth.
			if(m_intCompleteCount == 1 && index == -1)
			{
				m_blBinaryMode = true;
				m_qCmd = new Queue();
				m_qCmd.Enqueue("AT+CMGR=" + m_iPos.ToString());
				if(m_phoneType == PhoneType.ME)
				{
					m_ATTrans.ExecuteATAsync(m_memSelectME);
				}
				else if(m_phoneType == PhoneType.MT)
				{
					m_ATTrans.ExecuteATAsync(m_memSelectMT);
				}
			}
			else if(m_intCompleteCount == 1 && index != -1)
			{
				m_blBinaryMode = false;
				m_qCmd = new Queue();
				if(m_phoneType == PhoneType.ME)
				{
					m_qCmd.Enqueue(m_memSelectME);
				}
				else if(m_phoneType == PhoneType.MT)
				{
					m_qCmd.Enqueue(m_memSelectMT);
				}
				m_qCmd.Enqueue("AT+CMGR=" + m_iPos.ToString());
				m_ATTrans.ExecuteATAsync("AT+CMGF=1");
				// Returning here skips the error check at the end, which would otherwise fire on
				// this ERROR reply.
				return;
			}
			else if(index == -1 && m_qCmd.Count > 0)
			{
				Console.WriteLine("Calling ExceuteATAsync");
				strCmd = (string)m_qCmd.Dequeue();
				m_ATTrans.ExecuteATAsync(strCmd);
			}
			else if(m_intCompleteCount >= 3)
			{
				SMSMessage message = null;

				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ReadMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				// A final reply containing ERROR raises the read-completed event with an empty
				// SMSMessage rather than an error event.
				int indexERROR = str.IndexOf("ERROR");

				if(indexERROR != -1)
				{
					m_inOperation = false;
					OnSMSReadMessageCompleted(new SMSMessage());
					return;
				}

				// The fourth reply in text mode carries the AT+CMGR text and is parsed by
				// m_GetMessageFromStr; an SMSException or a null result goes to the error event.
				if(m_intCompleteCount == 4 && !m_blBinaryMode)
				{
					m_intCompleteCount = 0;
					try
					{
						message = m_GetMessageFromStr(str);
					}
					catch(SMSException ex)
					{
						m_inOperation = false;
						OnSMSMessageError(
							new SMSErrorEventArgs(
							ex.Message));
						return;
					}
					if(message == null)
					{
						m_inOperation = false;
						OnSMSMessageError(
							new SMSErrorEventArgs(
							SMSTextMessages.ErrorEmptyMessage));
						return;
					}
					message.Pos = m_iPos;
					m_inOperation = false;
					OnSMSReadMessageCompleted(message);
				}
				else if(m_intCompleteCount == 3 && m_blBinaryMode)
				{
					// The third reply in PDU mode is decoded; only SMSException from the decoding
					// is caught here.
					m_intCompleteCount = 0;
					try
					{
						message = m_convertPDUToText(str);
						message.ConvMessageTo8bitASCII();
					}
					catch(SMSException ex)
					{
						m_inOperation = false;
						OnSMSMessageError(
							new SMSErrorEventArgs(
							ex.Message));
						return;
					}
					if(message == null)
					{
						m_inOperation = false;
						OnSMSMessageError(
							new SMSErrorEventArgs(
							SMSTextMessages.ErrorEmptyMessage));
						return;
					}
					message.Pos = m_iPos;
					Console.WriteLine("OnSMSReadMessageCompleted");
					m_inOperation = false;
					OnSMSReadMessageCompleted(message);
				}
			}	
			// Reached for an ERROR reply that no branch above consumed, such as a failed AT+CMGF=1
			// on the second completion.
			if(index != -1)
			{
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ReadMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				m_inOperation = false;
		
				OnSMSMessageError(
					new SMSErrorEventArgs(
					String.Format(SMSTextMessages.ErrorSendingDeviceError, str)));
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Catches the ExecuteATCompleted event and starts the next command, from the
		/// queue m_qCmd, that the completed one calls for.
		/// </summary>
		private void ExecuteCompleted(object sender, ATEventArgs e)
		{
			if(m_blAborted == true)
			{
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ExecuteCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				m_inOperation = false;
				return;
			}

			m_intCompleteCount++;

			string str = "";
			for(int i = 0; i < e.ResultArray.Length; i++)
			{
				str += e.ResultArray[i];
			}
		
			// The mode-command test runs on the full reply, and the ERROR test on the reply after
			// the message text is removed, so the message's own words cannot match ERROR.
			int indexCMGF = str.IndexOf("AT+CMGF");
			str = StringParser.RemoveFromString(str, StringParser.RemoveEndCNCR(m_strMessageText));
			int indexError = str.IndexOf("ERROR");
			string strCmd = "";

			// A successful reply to the first mode command starts the PDU path: AT+CSMS=0, then
			// AT+CMGS with the octet count, then the PDU ended by Ctrl-Z.
			if(m_intCompleteCount == 1 && indexCMGF != -1 && indexError == -1 && !m_blBinaryMode)
			{
				m_blBinaryMode = true;

				SMSMessage message = m_SMSMessage;

				string strPDU = m_ConvertSMStoPDU(message);
				int strPDULength = (strPDU.Length - 2)/2;

				m_qCmd = new Queue();
				m_qCmd.Enqueue("AT+CMGS=" + strPDULength.ToString());
				m_qCmd.Enqueue(strPDU + ((char)26).ToString());
				m_ATTrans.ExecuteATAsync("AT+CSMS=0");
			}
			else if(indexCMGF != -1 && indexError != -1 && m_intCompleteCount < 3)
			{
				// ERROR in a reply containing AT+CMGF on the first or second completion selects
				// text mode: AT+CMGF=1, then AT+CMGS with the quoted number and 129, then the text
				// ended by character 26.
				m_blBinaryMode = false;

				SMSMessage message = m_SMSMessage;

				m_qCmd = new Queue();
				m_qCmd.Enqueue("AT+CMGS=\"" + message.Number.ToString() + "\",129");
				m_qCmd.Enqueue(message.TextMessage + ((char)26).ToString());
				m_ATTrans.ExecuteATAsync("AT+CMGF=1");
			}
			else if(m_qCmd != null && indexError == -1 && m_qCmd.Count > 0)
			{
				// Error-free replies feed the queued commands one at a time.
				strCmd = (string)m_qCmd.Dequeue();
				m_ATTrans.ExecuteATAsync(strCmd);
			}
			else if(indexError != -1)
			{
				// Any ERROR outside the mode switch detaches the handlers and raises the error
				// event; the busy flag is cleared only after the event returns.
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ExecuteCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				
				OnSMSMessageError(
					new SMSErrorEventArgs(
					String.Format(SMSTextMessages.ErrorSendingDeviceError, str)));

				m_inOperation = false;
			}
			else if(m_intCompleteCount == 4 && m_blBinaryMode)
			{
				// Both paths finish on the fourth completion: PDU is AT+CMGF=0, AT+CSMS=0,
				// AT+CMGS, PDU; text is the failed AT+CMGF=0, AT+CMGF=1, AT+CMGS, text. The flag
				// is cleared after the completed event returns, so a new send started from that
				// handler fails with NotCompleted.
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ExecuteCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
				
				OnSMSMessageCompleted();
				m_inOperation = false;
			}
			else if(m_intCompleteCount == 4 && !m_blBinaryMode)
			{
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ExecuteCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);

				OnSMSMessageCompleted();
				m_inOperation = false;
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Catches the ExecuteATError event.
		/// </summary>
		private void ExecuteError(object sender, ATEventArgs e)
		{
			// An error ends the operation, whichever of send, read or delete it was; a Disconnect
			// during the operation may already have dropped the transporter.
			if(m_ATTrans != null)
			{
				// Removing a handler that is not attached has no effect, so all three completion
				// handlers can be detached without knowing which operation was running.
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ExecuteCompleted);
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.ReadMessageCompleted);
				m_ATTrans.ExecuteATCompleted -=new ATEventHandler(this.DeleteMessageCompleted);
				m_ATTrans.ExecuteATError -= new ATEventHandler(this.ExecuteError);
			}
			m_inOperation = false;
			// The cast requires the transporter to raise ExecuteATError with ATErrorEventArgs; any
			// other argument type throws InvalidCastException. Timeouts become TimeOut errors,
			// everything else a Communicating text built from the error message.
			ATErrorEventArgs err = (ATErrorEventArgs)e;
			if(err.ErrorCode == ATErrorCodeType.ReadTimeout ||
				err.ErrorCode == ATErrorCodeType.WriteTimeout)
			{
				OnSMSMessageError(
					new SMSErrorEventArgs(ErrorCodeType.TimeOut, SMSTextMessages.ErrorTimeout));
				return;
			}
			
			OnSMSMessageError(
				new SMSErrorEventArgs(
				String.Format(SMSTextMessages.ErrorCommunicating,
				err.Message)));
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// This method is called when the SMS message has
		/// been completely sent.
		/// </summary>
		protected virtual void OnSMSMessageCompleted()
		{
			// With a Parent control the event runs through Control.Invoke, which blocks this
			// thread until the handlers finish on the control's thread; the EventDispatcher is
			// built from the delegate and its arguments for that call.
			if(SMSMessageCompleted != null && this.Parent != null)
			{	
				EventDispatcher EDis = new EventDispatcher(SMSMessageCompleted, new SMSEventArgs());
				this.Parent.Invoke(new EventHandler(EDis.Dispatch));
				return;
			}
			// Without a Parent the handlers run on the thread that reported the completion.
			if(SMSMessageCompleted != null)
			{
				SMSMessageCompleted(this, new SMSEventArgs());
			}
		}
		//--------------------------------------------------------------------------
		/// <summary>
		/// This method is called when there has been an
		/// error when sending the SMS message.
		/// </summary>
		protected virtual void OnSMSMessageError(SMSErrorEventArgs e)
		{
			// Errors from sends, reads and deletes all come through this one event.
			if(SMSSendMessageError != null && this.Parent != null)
			{
				EventDispatcher EDis = new EventDispatcher(SMSSendMessageError, e);
				this.Parent.Invoke(new EventHandler(EDis.Dispatch));
				return;
			}
			if(SMSSendMessageError != null)
			{
				SMSSendMessageError(this, e);
			}
		}
		//--------------------------------------------------------------------------
		/// <summary>
		/// This method is called when the SMS message has
		/// been completely read.
		/// </summary>
		protected virtual void OnSMSReadMessageCompleted(SMSMessage message)
		{
			if(SMSReadMessageCompleted != null && this.Parent != null)
			{
				// A null message raises no event in either branch.
				if(message != null)
				{
					EventDispatcher EDis = new EventDispatcher(SMSReadMessageCompleted, new SMSMessageEventArgs(message));
					this.Parent.Invoke(new EventHandler(EDis.Dispatch));
				}
			}
			else if(SMSReadMessageCompleted != null)
			{
				if(message != null)
					SMSReadMessageCompleted(this, new SMSMessageEventArgs(message));
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// This method is called when the SMS message has
		/// been completely deleted.
		/// </summary>
		protected virtual void OnSMSDeleteMessageCompleted()
		{
			if(SMSDeleteMessageCompleted != null && this.Parent != null)
			{
				EventDispatcher EDis = new EventDispatcher(SMSDeleteMessageCompleted, new SMSEventArgs());
				this.Parent.Invoke(new EventHandler(EDis.Dispatch));
				return;
			}
			if(SMSDeleteMessageCompleted != null)
			{
				SMSDeleteMessageCompleted(this, new SMSEventArgs());
			}
		}
	}
}

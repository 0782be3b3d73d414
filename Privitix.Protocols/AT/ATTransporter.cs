/*
 * Sends AT command text over a caller-supplied Stream and gathers the reply until the command's
 * ATCommand entry reports it complete. ExecuteAT blocks and reads one byte at a time.
 * ExecuteATAsync instead chains BeginWrite, m_writeCallbackAsync, m_readDeviceResponseAsync and
 * m_readCallbackAsync, which keeps issuing 25-byte BeginReads and reports results through events.
 * Timeouts come from one-shot timers that set a flag and close the stream, so the pending I/O
 * fails; the catch blocks then read m_blAborted, m_timeOutRead and m_timeOutWrite to decide what
 * to report. The busy flag allows one command at a time, and events go through Parent.Invoke when
 * a Parent control is set.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace Privitix.Protocols.AT
{
	public class ATTransporter
	{
		/// <summary>
		/// One-shot timers for the blocking path. They are created disabled (Infinite) and armed
		/// with Change(TimeOutTime, Infinite), so each fires at most once per arming.
		/// </summary>
		private Timer m_timerReadTimeOut;
		private Timer m_timerWriteTimeOut;

		/// <summary>
		/// Async counterparts of the timers above; their callbacks also raise ExecuteATError
		/// themselves.
		/// </summary>
		private Timer m_timerReadTimeOutAsync;
		private Timer m_timerWriteTimeOutAsync;

		private TimerCallback m_timerReadTimeOutDelegate = null;
		private TimerCallback m_timerWriteTimeOutDelegate = null;
		private TimerCallback m_timerReadTimeOutAsyncDelegate = null;
		private TimerCallback m_timerWriteTimeOutAsyncDelegate = null;

		/// <summary>
		/// Static, so every instance shares this lock; it guards only the Parent reference.
		/// </summary>
		private static object synchronizeParent = new object();

		/// <summary>
		/// Reused by every BeginRead. A new read is issued only after the previous EndRead and
		/// decode, so the buffer is never overwritten while a chunk is still in use.
		/// </summary>
		private byte[] m_bBuffer = new byte[25];

		private Stream m_streamCurrent = null;
			
		/// <summary>
		/// Every chunk read for the current command, in order. The blocking path adds one
		/// single-character string per byte.
		/// </summary>
		private ArrayList m_listResult = null;

		/// <summary>
		/// Checked by m_findCommand in the order the constructor adds them; the first entry whose
		/// Compare accepts the command wins.
		/// </summary>
		private ATCommand[] m_ATCommandSpecials = null;

		/// <summary>
		/// Set by the timer callbacks and reset at the start of each command, so a stream failure
		/// can be told apart from a timeout that closed the stream.
		/// </summary>
		private bool m_timeOutRead = false;
		private bool m_timeOutWrite = false;

		private bool m_inOperationPrivate = false;

		/// <summary>
		/// Async reply text so far; it is reset in m_readDeviceResponseAsync before the first read.
		/// </summary>
		private string m_strTotalReturn = null;

		/// <summary>
		/// Busy flag. Setting it to false also resets m_blAborted, so a Cancel affects only the
		/// operation it interrupts and never the next command.
		/// </summary>
		private bool m_inOperation
		{
			get
			{
				return m_inOperationPrivate;
			}
			set
			{
				m_inOperationPrivate = value;
				if(m_inOperationPrivate == false)
				{
					m_blAborted = false;
				}
			}
		}

		/// <summary>
		/// Entry for the command in progress. The async path sets it only after the write has
		/// completed.
		/// </summary>
		private ATCommand m_currentCommand = null;

		/// <summary>
		/// Command text after StringParser.AddEnd. It is both what is written and what
		/// CheckExpectedReturn receives alongside the reply.
		/// </summary>
		private string m_strATCommand = null;

		/// <summary>
		/// When non-null, events are raised on this control's thread through Invoke.
		/// </summary>
		private Control m_ControlParent = null;

		/// <summary>
		/// Set by Cancel and polled by the read loop and by every callback.
		/// </summary>
		private bool m_blAborted = false;

		/// <summary>
		/// Builds four disabled timers and the command table; nothing is armed until a command
		/// runs.
		/// </summary>
		public ATTransporter()
		{
			m_inOperation = false;

			m_timerReadTimeOutDelegate = new TimerCallback(m_readTimeOut);
			m_timerReadTimeOut = new Timer(m_timerReadTimeOutDelegate, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			m_timerWriteTimeOutDelegate = new TimerCallback(m_writeTimeOut);
			m_timerWriteTimeOut = new Timer(m_timerWriteTimeOutDelegate, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			m_timerReadTimeOutAsyncDelegate = new TimerCallback(m_readTimeOutAsync);
			m_timerReadTimeOutAsync = new Timer(m_timerReadTimeOutAsyncDelegate, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			m_timerWriteTimeOutAsyncDelegate = new TimerCallback(m_writeTimeOutAsync);
			m_timerWriteTimeOutAsync = new Timer(m_timerWriteTimeOutAsyncDelegate, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			m_listResult = new ArrayList();

			ArrayList listCommand = new ArrayList();
						
			// The dial entries turn their timeout off, so no timer is armed for them and a dial
			// waits on the reply check alone.
			ATCommand ATCommandInfoATDTn = new ATCommand();
			ATCommandInfoATDTn.CommandString = new string[]{"ATDTn*"};
			ATCommandInfoATDTn.TriggerWords = new string[]{"ERROR\r\n", "NO CARRIER\r\n"};
			ATCommandInfoATDTn.TimeOutEnabled = false;
			ATCommandInfoATDTn.Type = ATCommandType.ATDT;
			listCommand.Add(ATCommandInfoATDTn);

			ATCommand ATCommandInfoATDn = new ATCommand();
			ATCommandInfoATDn.CommandString = new string[]{"ATD*"};
			ATCommandInfoATDn.TriggerWords = new string[]{"ERROR\r\n", "NO CARRIER\r\n"};
			ATCommandInfoATDn.TimeOutEnabled = false;
			ATCommandInfoATDn.Type = ATCommandType.ATD;
			listCommand.Add(ATCommandInfoATDn);

			// The AT+CMGS, AT+CMGW, AT+CMGR and AT+CPMS entries leave the timeout settings at
			// ATCommand's defaults.
			ATCommand ATCommandInfoATCMGS = new ATCommand();
			ATCommandInfoATCMGS.CommandString = new string[]{"AT+CMGS"};
			ATCommandInfoATCMGS.TriggerWords = new string[]{">", "ERROR\r\n"};
			ATCommandInfoATCMGS.Type = ATCommandType.ATCMGS;
			listCommand.Add(ATCommandInfoATCMGS);

			ATCommand ATCommandInfoATCMGW = new ATCommand();
			ATCommandInfoATCMGW.CommandString = new string[]{"AT+CMGW"};
			ATCommandInfoATCMGW.TriggerWords = new string[]{"ERROR\r\n"};
			ATCommandInfoATCMGW.Type = ATCommandType.ATCMGW;
			listCommand.Add(ATCommandInfoATCMGW);

			ATCommand ATCommandInfoATCMGR = new ATCommand();
			ATCommandInfoATCMGR.CommandString = new string[]{"AT+CMGR"};
			ATCommandInfoATCMGR.TriggerWords = new string[]{"ERROR\r\n", "ERROR: 500\r\n", "ERROR: 321\r\n", "OK\r\n"};
			ATCommandInfoATCMGR.Type = ATCommandType.ATCMGR;
			listCommand.Add(ATCommandInfoATCMGR);

			ATCommand ATCommandInfoATCPMS = new ATCommand();
			ATCommandInfoATCPMS.CommandString = new string[]{"AT+CPMS"};
			ATCommandInfoATCPMS.TriggerWords = new string[]{"ERROR\r\n", "ERROR: 500\r\n","OK\r\n"};
			ATCommandInfoATCPMS.Type = ATCommandType.ATCPMS;
			listCommand.Add(ATCommandInfoATCPMS);

			// Built once. m_findCommand falls back to a fresh default ATCommand for any command
			// not listed here.
			m_ATCommandSpecials = (ATCommand[])listCommand.ToArray(typeof(ATCommand));
	
		}

		public event ATEventHandler ExecuteATLineCompleted;
		public event ATEventHandler ExecuteATCompleted;
		public event ATEventHandler ExecuteATError;

		/// <summary>
		/// Locked because the UI may set it while timer and I/O callback threads read it in the On*
		/// methods.
		/// </summary>
		public Control Parent
		{
			get
			{
				Control c;
				lock (synchronizeParent)
				{
					c = m_ControlParent ;
				}
				return c;
			}
			set
			{
				lock (synchronizeParent)
				{
					m_ControlParent = value;
				}
			}
		}
		
		/// <summary>
		/// Closes any earlier stream, ignoring errors from that close, and then simply adopts the
		/// new stream; it neither opens nor tests it.
		/// </summary>
		public void Connect(Stream serviceStream)
		{
			if(serviceStream == null)
			{
				throw(new ArgumentNullException(ATTextMessages.ErrorNullStream));
			}

			if(m_streamCurrent != null)
			{
				try
				{
					m_streamCurrent.Close();
				}
				catch(System.Exception)
				{
					;
				}
			}

			m_streamCurrent = null; 

			try
			{					
				m_streamCurrent = serviceStream;
			}
			catch(System.Exception e)
			{
				throw(new ATException(ATErrorCodeType.UnableToConnect, ATTextMessages.ErrorUnableToConnect, e));
			}
		}
	
		/// <summary>
		/// Throws NoConnection when no stream is held, so a second Disconnect in a row throws.
		/// </summary>
		public void Disconnect()
		{
			if(m_streamCurrent != null)
			{
				try
				{
					m_streamCurrent.Close();
					m_streamCurrent = null;
				}
				catch(System.Exception)
				{
					throw(new ATException(ATErrorCodeType.UnableToDisconnect, ATTextMessages.ErrorUnableToDisconnect));
				}
			}
			else
			{
				throw(new ATException(ATErrorCodeType.NoConnection, ATTextMessages.ErrorNoConnection));
			}			
		}
		
		/// <summary>
		/// Blocking send and receive. It returns the received pieces, an empty array when the
		/// command expects no reply, or null after Cancel. Timeouts and stream errors are rethrown
		/// as ATException.
		/// </summary>
		public string[] ExecuteAT(string commandString)
		{
			if(m_streamCurrent != null && commandString != null && m_inOperation == false)
			{
				m_inOperation = true;
				m_listResult.Clear();
				m_timeOutRead = false;
				m_timeOutWrite = false;

				m_strATCommand = Privitix.Protocols.SMS.StringParser.AddEnd(commandString);

				// Looked up before the write only to decide whether to arm the write timer.
				m_currentCommand = m_findCommand(m_strATCommand);

				if(m_currentCommand.TimeOutEnabled == true)
				{
					//Set timeout
					m_timerWriteTimeOut.Change(m_currentCommand.TimeOutTime, System.Threading.Timeout.Infinite);
				}


				//Send command to device
				byte[] abArray = Privitix.Protocols.SMS.StringParser.StringToByte(m_strATCommand);

				try
				{
					m_streamCurrent.Write(abArray, 0, abArray.Length);
				}
				catch(Exception e)
				{
					m_timerWriteTimeOut.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
					// A timer that closed the stream makes Write throw, and these flags tell that
					// timeout apart from a real stream error. The abort flag is read before the
					// busy flag is cleared, since clearing it also clears the abort flag.
					bool blAborted = m_blAborted;
					m_inOperation = false;

					if(blAborted == true)
					{
						return null;
					}
					else if(m_timeOutRead == true)
					{
						string[] result1 = new string[0];
						try
						{
							result1 = (string[])m_listResult.ToArray(typeof(string));
						}
						catch(Exception)
						{
						}
						string strResult1 = "";
						for(int i = 0; i < result1.Length; i++)
						{
							strResult1 = strResult1 + result1[i];
						}						
						throw(new ATException(ATErrorCodeType.ReadTimeout, String.Format(ATTextMessages.ErrorReadTimeout, commandString, strResult1)));
					}
					else if(m_timeOutWrite == true)
					{
						string[] result2 = new string[0];
						try
						{
							result2 = (string[])m_listResult.ToArray(typeof(string));
						}
						catch(Exception)
						{
						}
						string strResult2 = "";
						for(int i = 0; i < result2.Length; i++)
						{
							strResult2 = strResult2 + result2[i];
						}						
						throw(new ATException(ATErrorCodeType.WriteTimeout, String.Format(ATTextMessages.ErrorWriteTimeout, commandString, strResult2)));
					}
					else
					{
						m_inOperation = false;
						throw(new ATException(ATErrorCodeType.SystemException, ATTextMessages.ErrorSystemException, e));
					}
				}
				// The write finished in time, so the write timer is disarmed before it can close
				// the stream.
				m_timerWriteTimeOut.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

				m_currentCommand = m_findCommand(m_strATCommand);

				// Commands with ResponseExp false skip the loop and return an empty array straight
				// after the write.
				if(m_currentCommand.ResponseExp == true)
				{	
					//Read response back from device
					bool blResponseRead = false;

					
					string strTotalReturn = "";


					// If Cancel sets the flag between reads, the loop stops and the partial result
					// is returned. If Cancel comes during a blocked Read, Cancel's Close makes
					// that Read throw and the catch returns null.
					while(blResponseRead == false && m_blAborted == false)
					{
						// The timer is re-armed before each single-byte read, so the timeout
						// limits the gap between bytes, not the whole reply.
						if(m_currentCommand.TimeOutEnabled == true)
						{			
							//Start timer				
							m_timerReadTimeOut.Change(m_currentCommand.TimeOutTime, System.Threading.Timeout.Infinite);
						}

						// One byte per Read. For example, an "OK\r\n" reply ends with m_listResult
						// holding "O", "K", "\r" and "\n".
						byte[] bArray1 = new byte[]{0};
						try
						{
							// End of stream ends the command as a stream error.
							if(m_streamCurrent.Read(bArray1, 0, 1) == 0)
							{
								throw new EndOfStreamException();
							}
						}
						catch(Exception e)
						{
							// Copied before the busy flag is cleared, for the same reason as in
							// the write catch.
							bool blAborted = m_blAborted;
							m_inOperation = false;
					
							if(blAborted == true)
							{
								return null;
							}
							else if(m_timeOutRead == true)
							{
								string[] result1 = new string[0];
								try
								{
									result1 = (string[])m_listResult.ToArray(typeof(string));
								}
								catch(Exception)
								{
								}
								string strResult1 = "";
								for(int i = 0; i < result1.Length; i++)
								{
									strResult1 = strResult1 + result1[i];
								}
								throw(new ATException(ATErrorCodeType.ReadTimeout, String.Format(ATTextMessages.ErrorReadTimeout, commandString, strResult1)));
							}
							else if(m_timeOutWrite == true)
							{
								string[] result2 = new string[0];
								try
								{
									result2 = (string[])m_listResult.ToArray(typeof(string));
								}
								catch(Exception)
								{
								}
								string strResult2 = "";
								for(int i = 0; i < result2.Length; i++)
								{
									strResult2 = strResult2 + result2[i];
								}
								m_inOperation = false;
								throw(new ATException(ATErrorCodeType.WriteTimeout, String.Format(ATTextMessages.ErrorWriteTimeout, commandString, strResult2)));
							}
							else
							{
								throw(new ATException(ATErrorCodeType.SystemException, ATTextMessages.ErrorSystemException, e));
							}
						}

						// The byte arrived, so the timer is stopped before it can close the
						// stream.
						m_timerReadTimeOut.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);


						// ASCIIEncoding turns each byte into one character; bytes above 127 decode
						// as '?'.
						ASCIIEncoding encoding = new ASCIIEncoding();
						string s = "";			
						if(bArray1.Length > 0)
						{
							s = encoding.GetString(bArray1, 0, bArray1.Length);
						}
					
						//Add line to result list
						m_listResult.Add(s);

						strTotalReturn = strTotalReturn + s;

						// It is given the whole text read so far, so a trigger word that arrives
						// over several reads can still match.
						if(m_currentCommand.CheckExpectedReturn(strTotalReturn, m_strATCommand) == true)
						{
							blResponseRead = true;
						}
					}								
				}

				string[] result = new string[0];
				try
				{
					result = (string[])m_listResult.ToArray(typeof(string));
				}
				catch(Exception)
				{
				}
				m_inOperation = false;
				
				return result;
			}
			else
			{
				// When busy, the operation still running keeps its busy flag.
				if(m_inOperation == true)
				{
					throw(new ATException(ATErrorCodeType.NotCompleted, ATTextMessages.ErrorNotCompleted));
				}
				else if(m_streamCurrent == null)
				{
					m_inOperation = false;
					throw(new ATException(ATErrorCodeType.NoConnection, ATTextMessages.ErrorNoConnection));
				}
				else if(commandString == null)
				{
					m_inOperation = false;
					throw(new ArgumentNullException(ATTextMessages.ErrorNullString));
				}
				else
				{
					m_inOperation = false;
					return null;
				}
			}
		}

		/// <summary>
		/// Returns as soon as BeginWrite is issued. Completion, each chunk and any later failure
		/// arrive through the events. Only failures up to and including BeginWrite are thrown here.
		/// </summary>
		public void ExecuteATAsync(string commandString)
		{
			if(m_streamCurrent != null && commandString != null && m_inOperation == false)
			{
				try
				{
					m_inOperation = true;
					m_listResult.Clear();
					m_timeOutRead = false;
					m_timeOutWrite = false;

					m_strATCommand = Privitix.Protocols.SMS.StringParser.AddEnd(commandString);

					// A temporary lookup; m_currentCommand is assigned only later, in
					// m_readDeviceResponseAsync.
					ATCommand currentCommandTemp = m_findCommand(m_strATCommand);

					if(currentCommandTemp.TimeOutEnabled == true)
					{
						//Start timer
						m_timerWriteTimeOutAsync.Change(currentCommandTemp.TimeOutTime, System.Threading.Timeout.Infinite);
					}
					
					//Send command to device
					byte[] sendBytes = Privitix.Protocols.SMS.StringParser.StringToByte(m_strATCommand);
					m_streamCurrent.BeginWrite(sendBytes, 0, sendBytes.Length, new AsyncCallback(m_writeCallbackAsync), m_streamCurrent);


				}
				catch (Exception e)
				{
					m_timerWriteTimeOutAsync.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
					m_inOperation = false;
					throw(new ATException(ATTextMessages.ErrorWriteUnexpected, e));
				}
			}
			else
			{
				if(m_inOperation == true)
				{
					throw(new ATException(ATErrorCodeType.NotCompleted, ATTextMessages.ErrorNotCompleted));
				}
				else if(m_streamCurrent == null)
				{
					m_inOperation = false;
					throw(new ATException(ATErrorCodeType.NoConnection, ATTextMessages.ErrorNoConnection));
				}
				else if(commandString == null)
				{
					m_inOperation = false;
					throw(new ArgumentNullException(ATTextMessages.ErrorNullString));
				}
			}
		}
		
		/// <summary>
		/// Sets the abort flag, then waits one second so a running loop or callback can see it. If
		/// the command is still busy, closing the stream breaks any blocked I/O, and a new stream
		/// must then be supplied with Connect. If the command is already idle, the flag is cleared
		/// so it cannot abort the next command.
		/// </summary>
		public void Cancel()
		{
			m_blAborted = true;

			Thread.Sleep(1000);

			if(m_inOperation == true)
			{
				if(m_streamCurrent != null)
				{
					try
					{
						m_streamCurrent.Close();
					}
					catch(Exception)
					{
					}
				}
			}
			else
			{
				m_blAborted = false;
			}
		}

		/// <summary>
		/// Linear search of the table in order. It never returns null, because unlisted commands
		/// get a default ATCommand.
		/// </summary>
		private ATCommand m_findCommand(string cmdString)
		{
			for(int i = 0; i < m_ATCommandSpecials.Length; i++)
			{
				ATCommand ATCommandInfo = m_ATCommandSpecials[i];

				if(ATCommandInfo.Compare(cmdString) == true)
				{
					return ATCommandInfo;
				}
			}
			
			return new ATCommand();
		}

		/// <summary>
		/// Runs after the async write completes. If no reply is expected, it clears the busy flag
		/// without raising ExecuteATCompleted. A BeginRead failure is reported only when no timeout
		/// has already reported one.
		/// </summary>
		private void m_readDeviceResponseAsync(string cmdString)
		{
			m_currentCommand = m_findCommand(cmdString);
		
			if(m_currentCommand.ResponseExp == true)
			{
				m_strTotalReturn = "";

				if(m_currentCommand.TimeOutEnabled == true)
				{
					//Start timer
					m_timerReadTimeOutAsync.Change(m_currentCommand.TimeOutTime, System.Threading.Timeout.Infinite);
				}

				//Read from stream
				try
				{
					m_streamCurrent.BeginRead(m_bBuffer, 0, m_bBuffer.Length, new AsyncCallback(m_readCallbackAsync), m_bBuffer);
				}
				catch(Exception e)
				{
					if((m_timeOutRead == false)&&(m_timeOutWrite == false))
					{
						m_inOperation = false;
						OnExecuteATError(new ATErrorEventArgs(ATTextMessages.ErrorReadUnexpected, e));
					}
				}
			}
			else
			{
				m_inOperation = false;
			}
		}

		/// <summary>
		/// Handles one chunk of up to 25 bytes. The timer is stopped first so it cannot fire while
		/// the chunk is processed. An abort ends the command quietly, with no event.
		/// </summary>
		private void m_readCallbackAsync(IAsyncResult result)
		{
			m_timerReadTimeOutAsync.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			if(m_blAborted == true)
			{
				m_inOperation = false;
				return;
			}

			if(m_streamCurrent != null)
			{
				byte[] bRead = null;
				//Get number of bytes read and byte array readen
				int bytesRead = 0; 
				try
				{
					bytesRead = m_streamCurrent.EndRead(result);
					bRead = (byte[]) result.AsyncState;
					// End of stream ends the command as a read error.
					if(bytesRead == 0)
					{
						throw new EndOfStreamException();
					}
				}
				catch(Exception e)
				{
					m_inOperation = false;
					if((m_timeOutRead == false)&&(m_timeOutWrite == false))
					{
						OnExecuteATError(new ATErrorEventArgs(ATTextMessages.ErrorReadUnexpected, e));
						return;
					}
					else
					{
						return;
					}
				}				

				// ExecuteATLineCompleted fires once per chunk the stream returned, which need not
				// be a whole line; a 30-byte reply could arrive as 25 bytes and then 5.
				ASCIIEncoding encoding = new ASCIIEncoding();
				string s = "";			
				if(bytesRead > 0)
				{
					s = encoding.GetString(bRead, 0, bytesRead);
				}
				
				//Event
				OnExecuteATLineCompleted(s);

				//Add line to result list
				m_listResult.Add(s);
				
				//Add total return string
				m_strTotalReturn = m_strTotalReturn + s;

				// Read or done?
				if(!m_currentCommand.CheckExpectedReturn(m_strTotalReturn, m_strATCommand))
				{
					// Start timer
					if(m_currentCommand.TimeOutEnabled == true)				
					{
						//Start timer
						m_timerReadTimeOutAsync.Change(m_currentCommand.TimeOutTime, System.Threading.Timeout.Infinite);
					}
					
					// Read more
					try
					{
						m_streamCurrent.BeginRead(m_bBuffer, 0, m_bBuffer.Length, new AsyncCallback(m_readCallbackAsync), m_bBuffer);
					}
					catch(Exception e)
					{
						if((m_timeOutRead == false)&&(m_timeOutWrite == false))
						{
							m_inOperation = false;
							OnExecuteATError(new ATErrorEventArgs(ATTextMessages.ErrorReadUnexpected, e));
							return;
						}
						else
						{
							return;
						}
					}
				}
				else
				{
					// The busy flag is cleared before ExecuteATCompleted, so a handler may start
					// the next command from inside the event.
					string[] resultArray = (string[])m_listResult.ToArray(typeof(string));

					m_inOperation = false;

					//Return event
					OnExecuteATCompleted(resultArray);

					return;
				}				
			}
			else
			{
				// Reached when the stream was set to null, for example by Disconnect, while a read
				// was pending.
				if((m_timeOutRead == false)&&(m_timeOutWrite == false))
				{
					m_inOperation = false;
					OnExecuteATError(new ATErrorEventArgs(ATTextMessages.ErrorNoConnection, new ArgumentNullException(ATTextMessages.ErrorNullString)));
				}
			}
		}

		/// <summary>
		/// A write failure is raised as an error event, unless a timeout already raised one.
		/// </summary>
		private void m_writeCallbackAsync(IAsyncResult result)
		{
			m_timerWriteTimeOutAsync.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			if(m_blAborted == true)
			{
				m_inOperation = false;
				return;
			}

			try
			{
				m_streamCurrent.EndWrite(result);
			}
			catch(Exception e)
			{
				if((m_timeOutRead == false)&&(m_timeOutWrite == false))
				{
					m_inOperation = false;
					OnExecuteATError(new ATErrorEventArgs(ATTextMessages.ErrorWriteUnexpected, e));
				}
				return;
			}

			// The read starts only once the write has completed, on the I/O callback thread.
			m_readDeviceResponseAsync(m_strATCommand);
		}

		/// <summary>
		/// With Parent set, the handler runs on the control's thread through Invoke, which blocks
		/// this thread until the handler returns. Without Parent, it runs on whichever timer or I/O
		/// thread got here.
		/// </summary>
		protected virtual void OnExecuteATLineCompleted(string result)
		{
			if(ExecuteATLineCompleted != null)
			{		
				if(Parent != null)
				{
					ATEventDispatcher ATEventDispatcherInfoTemp = new ATEventDispatcher(ExecuteATLineCompleted, new ATEventArgs(result));
					Parent.Invoke(new EventHandler(ATEventDispatcherInfoTemp.Dispatch));	
				}
				else
				{
					ExecuteATLineCompleted(this, new ATEventArgs(result));
				}	
			}
		}
	
		/// <summary>
		/// Marshals completion the same way as OnExecuteATLineCompleted, passing the whole result
		/// array.
		/// </summary>
		protected virtual void OnExecuteATCompleted(string[] resultArray)
		{
			if(ExecuteATCompleted != null)
			{
				if(Parent != null)
				{
					ATEventDispatcher ATEventDispatcherInfoTemp = new ATEventDispatcher(ExecuteATCompleted, new ATEventArgs(resultArray));
					Parent.Invoke(new EventHandler(ATEventDispatcherInfoTemp.Dispatch));
				}
				else
				{
					ExecuteATCompleted(this, new ATEventArgs(resultArray));
				}
			}
		}

		/// <summary>
		/// Marshals errors the same way; the ATEventDispatcher carries the handler and its
		/// arguments to the control's thread.
		/// </summary>
		protected virtual void OnExecuteATError(ATErrorEventArgs e)
		{
			if(ExecuteATError != null)
			{
				if(Parent != null)
				{
					ATEventDispatcher ATEventDispatcherInfoTemp = new ATEventDispatcher(ExecuteATError, e);
					Parent.Invoke(new EventHandler(ATEventDispatcherInfoTemp.Dispatch));
				}
				else
				{
					ExecuteATError(this, e);
				}
			}
		}

		/// <summary>
		/// Same marshalling, with the event arguments built from a message alone.
		/// </summary>
		protected virtual void OnExecuteATError(string message)
		{
			if(ExecuteATError != null)
			{
				if(Parent != null)
				{
					ATEventDispatcher ATEventDispatcherInfoTemp = new ATEventDispatcher(ExecuteATError, new ATErrorEventArgs(message));
					Parent.Invoke(new EventHandler(ATEventDispatcherInfoTemp.Dispatch));
				}
				else
				{
					ExecuteATError(this, new ATErrorEventArgs(message));
				}
			}
		}

		/// <summary>
		/// Flags the timeout before closing the stream, so the failing EndRead callback stays
		/// silent. If the close fails, that error is raised instead of the timeout.
		/// </summary>
		private void m_readTimeOutAsync(object sender)
		{
			m_timerReadTimeOutAsync.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			if(m_blAborted == true)
			{
				m_inOperation = false;
				return;
			}

			m_timeOutRead = true;

			// The text received so far goes into the timeout message, so the error shows how far
			// the reply got.
			string[] result = (string[])m_listResult.ToArray(typeof(string));
			string strResult = "";
			for(int i = 0; i < result.Length; i++)
			{
				strResult = strResult + result[i];
			}

			try
			{
				if(m_streamCurrent != null)
				{
					m_streamCurrent.Close();
				}
			}
			catch(Exception e1)
			{
				m_inOperation = false;
				OnExecuteATError(new ATErrorEventArgs(String.Format(ATTextMessages.ErrorReadTimeout,  m_strATCommand, strResult), e1));
				return;
			}
			
			// The busy flag is cleared before the event, so a handler can issue another command.
			m_inOperation = false;

			//Return timeout event
			OnExecuteATError(new ATErrorEventArgs(ATErrorCodeType.ReadTimeout, string.Format(ATTextMessages.ErrorReadTimeout,  m_strATCommand, strResult)));
			
			return;
		}

		/// <summary>
		/// Flags the write timeout before closing the stream, so the failing EndWrite in
		/// m_writeCallbackAsync stays silent. The error carries empty partial text, because nothing
		/// has been read yet. If Close throws, a system-exception error is raised instead.
		/// </summary>
		private void m_writeTimeOutAsync(object sender)
		{
			m_timerWriteTimeOutAsync.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			
			if(m_blAborted == true)
			{
				m_inOperation = false;
				return;
			}

			m_timeOutWrite = true;

			//Return event
			try
			{
				if(m_streamCurrent != null)
				{
					m_streamCurrent.Close();
				}
			
				m_inOperation = false;

				OnExecuteATError(new ATErrorEventArgs(ATErrorCodeType.WriteTimeout, String.Format(ATTextMessages.ErrorWriteTimeout, m_strATCommand, "")));
			}
			catch(Exception e)
			{
				m_inOperation = false;

				OnExecuteATError(new ATErrorEventArgs(ATTextMessages.ErrorSystemException, e));
			}

			return;
		}

		/// <summary>
		/// Only closes the stream; the blocked Read in ExecuteAT then throws and reports
		/// ReadTimeout.
		/// </summary>
		private void m_readTimeOut(object sender)
		{
			m_timerReadTimeOut.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			// When Cancel has already set the abort flag, the timer only clears the busy flag and
			// leaves the close to Cancel.
			if(m_blAborted == true)
			{
				m_inOperation = false;
				return;
			}

			m_timeOutRead = true;

			m_inOperation = false;

			if(m_streamCurrent != null)
			{
				m_streamCurrent.Close();
			}
		}

		/// <summary>
		/// Closes the stream so the blocked Write in ExecuteAT throws, and its catch reports
		/// WriteTimeout because this flag is set.
		/// </summary>
		private void m_writeTimeOut(object sender)
		{
			m_timerWriteTimeOut.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			if(m_blAborted == true)
			{
				m_inOperation = false;
				return;
			}

			m_timeOutWrite = true;

			m_inOperation = false;

			if(m_streamCurrent != null)
			{
				m_streamCurrent.Close();
			}
		}
	}
}

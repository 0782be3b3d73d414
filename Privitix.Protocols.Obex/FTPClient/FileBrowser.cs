using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Privitix.Protocols.Obex.FTPClient
{
	internal delegate void CleanUpHandler();
	/// <summary>
	/// A file or folder entry.
	/// </summary>
	public class FileFolder
	{
		private string m_name = "";
		/// <summary>
		/// -1 means the listing gave no size or the size did not parse.
		/// </summary>
		private long m_size = -1;
		private DateTime m_created = DateTime.MinValue;
		private DateTime m_accessed = DateTime.MinValue;
		private DateTime m_modified = DateTime.MinValue;
		private Boolean m_isfolder = false;

		/// <summary>
		/// Name of file.
		/// </summary>
		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Size of file.
		/// </summary>
		public long FileSize
		{
			get { return m_size; }
		}

		/// <summary>
		/// File created.
		/// </summary>
		public DateTime FileCreated
		{
			get { return m_created; }
		}

		/// <summary>
		/// File accessed.
		/// </summary>
		public DateTime FileAccessed
		{
			get { return m_accessed; }
		}

		/// <summary>
		/// File modified.
		/// </summary>
		public DateTime FileModified
		{
			get { return m_modified; }
		}

		/// <summary>
		/// Is folder.
		/// </summary>
		public Boolean IsFolder
		{
			get { return m_isfolder; }
		}

		/// <summary>
		/// Builds an entry from one listing element; the element name "folder" marks a folder,
		/// anything else a file.
		/// </summary>
		internal FileFolder(XmlNode nodeData)
		{
			try
			{
				if (nodeData.Attributes["name"] != null) m_name = nodeData.Attributes["name"].Value;
				if (nodeData.Attributes["size"] != null)
				{
					try
					{
						m_size = Convert.ToInt64(nodeData.Attributes["size"].Value);
					}
					catch
					{
						m_size = -1;
					}
				}
				m_isfolder = nodeData.Name.Equals("folder");
				// Times are accepted with or without a trailing Z, for example 20240102T030405Z;
				// unparsable values fall back to DateTime.MinValue.
				String[] sFormats = {"yyyyMMddTHHmmssZ", "yyyyMMddTHHmmss"}; 
				// Modified and accessed times are read only when a created attribute is present;
				// otherwise all three stay at DateTime.MinValue.
				if (nodeData.Attributes["created"] != null)
				{
					try
					{
						if (nodeData.Attributes["created"] != null) m_created = DateTime.ParseExact(nodeData.Attributes["created"].Value, sFormats, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
					}
					catch
					{
						m_created = DateTime.MinValue;
					}
					try
					{
						if (nodeData.Attributes["modified"] != null) m_modified = DateTime.ParseExact(nodeData.Attributes["modified"].Value, sFormats, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
					}
					catch
					{
						m_modified = DateTime.MinValue;
					}
					try
					{
						if (nodeData.Attributes["accessed"] != null) m_accessed = DateTime.ParseExact(nodeData.Attributes["accessed"].Value, sFormats, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
					}
					catch
					{
						m_accessed = DateTime.MinValue;
					}
				}
			}
			catch
			{
				throw;
			}
		}
	}

	/// <summary>
	/// List of file and folder entries.
	/// </summary>
	public class FileFolderList
	{
		private ArrayList m_arrayListFileFolderList = null;

		public FileFolderList()
		{
			m_arrayListFileFolderList = new ArrayList();
		}

		public FileFolder this[int index]
		{
			get
			{
				// Out-of-range indexes throw IndexOutOfRangeException rather than the
				// ArgumentOutOfRangeException ArrayList would raise.
				if (index >= 0 && index < m_arrayListFileFolderList.Count)
				{
					return ((FileFolder)m_arrayListFileFolderList[index]);
				}
				else
				{
					throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Get count.
		/// </summary>
		public int Count
		{
			get { return m_arrayListFileFolderList.Count; }
		}

		/// <summary>
		/// Convert to array.
		/// </summary>
		public FileFolder[] ToArray()
		{
			return ((FileFolder[])m_arrayListFileFolderList.ToArray(typeof(FileFolder)));
		}

		internal void Add(FileFolder value)
		{
			m_arrayListFileFolderList.Add(value);
		}

		internal void Clear()
		{
			m_arrayListFileFolderList.Clear();
		}
	}

	/// <summary>
	/// OBEX client that runs one command at a time on an OBEX stream; events go through Parent
	/// when it is set.
	/// </summary>
	internal class FileBrowser
	{
		/// <summary>The largest packet this client takes, announced in CONNECT.</summary>
		private const int m_maxPacketLength = 0xFFFF;

		private Control m_ControlParent = null;
		private object m_sync = new object();
		private bool m_busy = false;
		private bool m_aborted = false;
		private int m_timeout = 0;

		public event ObexEventHandler PutFileBegin;
		public event ObexEventHandler PutFileEnd;
		public event ObexEventHandler PutFileProgress;
		public event ObexEventHandler DisconnectBegin;
		public event ObexEventHandler DisconnectEnd;
		public event ObexEventHandler Error;

		/// <summary>
		/// Control whose thread receives events via Invoke. When it is null, handlers run on the
		/// thread of the command.
		/// </summary>
		public Control Parent
		{
			get { lock (m_sync) { return m_ControlParent; } }
			set { lock (m_sync) { m_ControlParent = value; } }
		}

		/// <summary>True while a command runs, until just before its last event.</summary>
		public Boolean Busy
		{
			get { return m_busy; }
		}

		/// <summary>Milliseconds to wait for each reply of the device.</summary>
		public int Timeout
		{
			get { return m_timeout; }
			set { m_timeout = value; }
		}

		/// <summary>
		/// Runs a command: StatusCode.Push with the arguments { OBEX stream, input stream, remote
		/// name } pushes the input. A command started while another runs raises Error with
		/// OperationsPending and leaves the running one alone.
		/// </summary>
		internal void pushCommand(StatusCode code, object[] args, bool synchronous)
		{
			bool busy;
			lock (m_sync)
			{
				busy = m_busy;
				m_busy = true;
			}
			if (busy)
			{
				m_raise(Error, new ObexErrorEventArgs(ErrorCode.OperationsPending, "Another operation is running."));
				return;
			}
			m_aborted = false;
			Stream obex = (Stream)args[0];
			Stream input = (Stream)args[1];
			string remoteName = (string)args[2];
			if (synchronous)
			{
				m_push(obex, input, remoteName);
			}
			else
			{
				Thread thread = new Thread(delegate() { m_push(obex, input, remoteName); });
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// Makes a running push send ABORT in place of its next PUT.
		/// </summary>
		public void Abort()
		{
			m_aborted = true;
		}

		/// <summary>
		/// CONNECT, PUT packets no larger than the peer's maximum, the last with END-OF-BODY,
		/// then DISCONNECT. Any failure ends the push with Error.
		/// </summary>
		private void m_push(Stream obex, Stream input, string remoteName)
		{
			try
			{
				ObexMsg connect = new ObexMsg(StatusCode.Connect);
				connect.AddHeader(Header.VERSION, new byte[] { 0x10 });
				connect.AddHeader(Header.FLAGS, new byte[] { 0x00 });
				connect.AddHeader(Header.MAXBUF, new byte[] { m_maxPacketLength >> 8, m_maxPacketLength & 0xFF });
				m_send(obex, connect);

				// The CONNECT reply holds version, flags and packet length before any header.
				BigEndianBinaryReader reader = new BigEndianBinaryReader(obex, m_timeout);
				StatusCode reply = (StatusCode)reader.ReadOneByte();
				int length = reader.readBigEndianUInt16();
				if (reply != StatusCode.OkFinal)
				{
					reader.ReadByteArray(length - 3);
					m_finish(Error, new ObexErrorEventArgs(ErrorCode.UnableToConnect, "The device refused the connection: " + reply));
					return;
				}
				reader.ReadByteArray(2);
				int peerMaxPacket = reader.readBigEndianUInt16();
				reader.ReadByteArray(length - 7);

				m_raise(PutFileBegin, new ObexEventArgs(EventType.PutFileBegin));
				byte[] name = Encoding.BigEndianUnicode.GetBytes(remoteName + "\0");
				long size = input.Length;
				long position = 0;
				bool final = false;
				while (!final)
				{
					if (m_aborted)
					{
						m_send(obex, new ObexMsg(StatusCode.Abort));
						new ObexMsg(obex, m_timeout);
						m_raise(Error, new ObexErrorEventArgs(ErrorCode.Aborted, "The push was aborted."));
						m_disconnect(obex);
						return;
					}
					// Packet, BODY and, in the first packet, NAME and LENGTH headers take their
					// share of the peer's maximum.
					int room = peerMaxPacket - 3 - 3 - (position == 0 ? 3 + name.Length + 5 : 0);
					byte[] body = new byte[Math.Min(room, size - position)];
					int read = 0;
					for (int chunk = 1; read < body.Length && chunk > 0; read += chunk)
					{
						chunk = input.Read(body, read, body.Length - read);
					}
					final = read < body.Length || position + read >= size;
					Array.Resize(ref body, read);

					ObexMsg put = new ObexMsg(final ? StatusCode.PutFinal : StatusCode.Put);
					if (position == 0)
					{
						put.AddHeader(Header.NAME, name);
						put.AddHeader(Header.LENGTH, new byte[] { (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size });
					}
					put.AddHeader(final ? Header.EOBODY : Header.BODY, body);
					m_send(obex, put);
					position += read;

					ObexMsg answer = new ObexMsg(obex, m_timeout);
					if (answer.StatusCode != StatusCode.ContinueFinal && answer.StatusCode != StatusCode.OkFinal)
					{
						m_finish(Error, new ObexErrorEventArgs(m_errorCode(answer.StatusCode), "The device refused the file: " + answer.StatusCode));
						return;
					}
					m_raise(PutFileProgress, new ObexCopyEventArgs(EventType.PutFileProgress, position, size, input));
				}
				m_raise(PutFileEnd, new ObexEventArgs(EventType.PutFileEnd));
				m_disconnect(obex);
			}
			catch (ObexException ex)
			{
				m_finish(Error, new ObexErrorEventArgs(ex.ErrorCode, ex.Message, ex));
			}
			catch (Exception ex)
			{
				m_finish(Error, new ObexErrorEventArgs(ErrorCode.StreamError, ex.Message, ex));
			}
		}

		/// <summary>Sends DISCONNECT and reads its reply, between DisconnectBegin and DisconnectEnd.</summary>
		private void m_disconnect(Stream obex)
		{
			m_raise(DisconnectBegin, new ObexEventArgs(EventType.DisconnectBegin));
			m_send(obex, new ObexMsg(StatusCode.Disconnect));
			new ObexMsg(obex, m_timeout);
			m_finish(DisconnectEnd, new ObexEventArgs(EventType.DisconnectEnd));
		}

		private static void m_send(Stream obex, ObexMsg message)
		{
			byte[] data = message.GetBytes();
			obex.Write(data, 0, data.Length);
			obex.Flush();
		}

		/// <summary>The ErrorCode of the same name as a refusing reply code.</summary>
		private static ErrorCode m_errorCode(StatusCode code)
		{
			switch (code)
			{
				case StatusCode.BadRequest: return ErrorCode.BadRequest;
				case StatusCode.Forbidden: return ErrorCode.Forbidden;
				case StatusCode.Notfound: return ErrorCode.NotFound;
				case StatusCode.NotAcceptable: return ErrorCode.NotAcceptable;
				case StatusCode.Timeout: return ErrorCode.Timeout;
				case StatusCode.Conflict: return ErrorCode.Conflict;
				case StatusCode.UnsupportedMediaType: return ErrorCode.UnsupportedMediaType;
				case StatusCode.InternalServerError: return ErrorCode.InternalServerError;
				case StatusCode.NotImplemented: return ErrorCode.NotImplemented;
				case StatusCode.ServiceUnavailable: return ErrorCode.ServiceUnavailable;
				default: return ErrorCode.UnknownObexError;
			}
		}

		/// <summary>Clears Busy, then raises the command's last event.</summary>
		private void m_finish(ObexEventHandler handler, ObexEventArgs e)
		{
			m_busy = false;
			m_raise(handler, e);
		}

		/// <summary>Raises an event, through Parent.Invoke when Parent is set.</summary>
		private void m_raise(ObexEventHandler handler, ObexEventArgs e)
		{
			if (handler == null)
			{
				return;
			}
			Control parent = Parent;
			if (parent != null)
			{
				parent.Invoke(new MethodInvoker(delegate() { handler(this, e); }));
			}
			else
			{
				handler(this, e);
			}
		}
	}
}

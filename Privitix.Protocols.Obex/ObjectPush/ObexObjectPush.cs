/*
 * Pushes one stream to a device over a caller-supplied OBEX stream through a single FileBrowser.
 * Events are forwarded by add and remove, so handlers attach straight to the browser's events and
 * run on Parent's thread when Parent is set. A call made while Busy raises Error with
 * OperationsPending.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Privitix.Protocols.Obex;
using Privitix.Protocols.Obex.FTPClient;

namespace Privitix.Protocols.Obex.ObjectPush
{
	/// <summary>
	/// Pushes files to a remote device.
	/// </summary>
	public class ObexObjectPush
	{
		private FileBrowser m_filebrowser = null;

		public Control Parent
		{
			get {  return m_filebrowser.Parent; }
			set { m_filebrowser.Parent = value; }
		}
		public Boolean Busy 
		{ 
			get { return m_filebrowser.Busy; } 
		}

		public event ObexEventHandler PutFileBegin
		{
			add { m_filebrowser.PutFileBegin += value; }
			remove { m_filebrowser.PutFileBegin -= value; }
		}

		public event ObexEventHandler PutFileEnd
		{
			add { m_filebrowser.PutFileEnd += value; }
			remove { m_filebrowser.PutFileEnd -= value; }
		}

		public event ObexEventHandler PutFileProgress
		{
			add { m_filebrowser.PutFileProgress += value; }
			remove { m_filebrowser.PutFileProgress -= value; }
		}

		public event ObexEventHandler DisconnectBegin
		{
			add { m_filebrowser.DisconnectBegin += value; }
			remove { m_filebrowser.DisconnectBegin -= value; }
		}

		public event ObexEventHandler DisconnectEnd
		{
			add { m_filebrowser.DisconnectEnd += value; }
			remove { m_filebrowser.DisconnectEnd -= value; }
		}

		public event ObexEventHandler Error
		{
			add { m_filebrowser.Error += value; }
			remove { m_filebrowser.Error -= value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public ObexObjectPush(int timeout)
		{
			// timeout is the milliseconds FileBrowser waits for each reply.
			m_filebrowser = new FileBrowser();
			m_filebrowser.Timeout = timeout;
		}

        public void PushFileAsync(System.IO.Stream input, string remoteName, System.IO.Stream streamObex)
		{
			// Returns at once; the push runs on a background thread and reports only through
			// events. The arguments are reordered to the order pushCommand reads.
			m_filebrowser.pushCommand(StatusCode.Push, new object[] {streamObex, input, remoteName}, false);
		}

        public void PushFile(System.IO.Stream input, string remoteName, System.IO.Stream streamObex)
        {
            // Runs the whole push on the calling thread before returning; failures are raised as
            // Error events.
            m_filebrowser.pushCommand(StatusCode.Push, new object[] { streamObex, input, remoteName }, true);
        }

        public void Abort()
        {
            // Takes effect before the next PUT packet; a push already past its last PUT is not
            // stopped.
            m_filebrowser.Abort();
        }
	}
}

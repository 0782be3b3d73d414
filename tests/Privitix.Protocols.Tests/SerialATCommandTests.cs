/*
 * Starts socat to bridge a pseudo-terminal to a PhoneStandIn TCP port, then drives an AT command
 * exchange through it. A nested subclass exposes the protected read so each chunk is collected
 * synchronously. After one reply is gathered and an idle read checked, a second command's prompt
 * is read inside a UI message loop, and replies and data log are compared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Privitix.Protocols.AT;
using Privitix.Stubs;
using Xunit;

namespace Privitix.Protocols.Tests
{
	public class SerialATCommandTests
	{
		/// <summary>Calls the protected read and gives what it handed its callback.</summary>
		private class SerialCommand : AsynchronousSerialATCommand
		{
			internal byte[] Read(int msWait)
			{
				// Stays empty if the callback never fires; a null handed to the callback is
				// returned as is, which the idle-read assertion expects.
				byte[] result = new byte[0];
				m_readStreamDataCallback(msWait, delegate(object sender, byte[] data) { result = data; });
				return result;
			}
		}

		[Fact]
		public void CommandRunsOverASerialLineAndIsLogged()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			string tty = Path.Combine(Path.GetTempPath(), "privitix-tty-" + Guid.NewGuid().ToString("N"));
			string log = Path.GetTempFileName();
			ProcessStartInfo info = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + tty + " tcp:127.0.0.1:" + phone.Port);
			info.UseShellExecute = false;
			Process socat = Process.Start(info);
			try
			{
				// Polls up to 50 times at 100 ms, about five seconds, for socat to create the
				// link.
				for (int i = 0; i < 50 && !File.Exists(tty); i++)
				{
					Thread.Sleep(100);
				}
				SerialCommand command = new SerialCommand();
				command.SerialPort = new SerialPort(tty);
				command.SerialPort.ReadTimeout = 500;
				command.LogData = true;
				command.DataStringLogPath = log;

				command.ConnectATCommand();
				command.WriteStreamData("AT+CMGF=?\r");
				string reply = "";
				// At most 20 reads of 50 ms; a null chunk adds nothing.
				for (int i = 0; i < 20 && !reply.EndsWith("OK\r\n"); i++)
				{
					byte[] data = command.Read(50);
					reply += data == null ? "" : Encoding.ASCII.GetString(data);
				}
				byte[] nothing = command.Read(50);
				// The prompt does not end in a newline; a read in a message loop waits for more.
				command.WriteStreamData("AT+CMGS=23\r");
				Thread.Sleep(500);
				byte[] prompt = null;
				using (UIThread ui = new UIThread())
				{
					ui.Form.Invoke(new MethodInvoker(delegate { prompt = command.Read(50); }));
				}
				command.DisconnectATCommand();

				Assert.Equal("AT+CMGF=?\r\n\r\n+CMGF: (0,1)\r\n\r\nOK\r\n", reply);
				Assert.Null(nothing);
				Assert.Equal("AT+CMGS=23\r\n\r\n> ", Encoding.ASCII.GetString(prompt ?? new byte[0]));
				// Writes and reads are logged in call order, so the second command appears as
				// written and again in its echo.
				Assert.Equal("AT+CMGF=?\r" + reply + "AT+CMGS=23\r" + "AT+CMGS=23\r\n\r\n> ", File.ReadAllText(log));
				Assert.Throws<ArgumentNullException>(() => command.ConnectATCommand());
			}
			finally
			{
				try
				{
					socat.Kill();
				}
				catch (System.ComponentModel.Win32Exception)
				{
					// socat ends by itself once the port is closed.
				}
				File.Delete(log);
			}
		}
	}
}

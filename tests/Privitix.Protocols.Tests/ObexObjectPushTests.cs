/*
 * Pushes files with ObexObjectPush to a running obex_tcp and checks that what it saves matches
 * byte for byte. ObexReceiver owns one obex_tcp in a fresh temporary folder and one connection to
 * it. Received ends that connection and reads the saved file, and Dispose removes the process and
 * the folder. The tests cover a synchronous push, the asynchronous event order with a refused
 * second push, Abort, a peer that closes at once, and events run on a Form's thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Privitix.Protocols.Obex;
using Privitix.Protocols.Obex.ObjectPush;
using Xunit;

namespace Privitix.Protocols.Tests
{
	/// <summary>
	/// Debian's obex_tcp in an empty folder, with one connection to it. The connection ends with
	/// a reset, which leaves port 650 free for the next obex_tcp at once.
	/// </summary>
	internal sealed class ObexReceiver : IDisposable
	{
		/// <summary>
		/// A new GUID for each instance keeps every test's folder apart, so a file left by another
		/// test cannot match.
		/// </summary>
		internal readonly string Folder = Path.Combine(Path.GetTempPath(), "privitix-obex-" + Guid.NewGuid().ToString("N"));
		internal readonly NetworkStream Stream;
		private readonly Process m_process;
		private TcpClient m_client;

		internal ObexReceiver()
		{
			Directory.CreateDirectory(Folder);
			ProcessStartInfo info = new ProcessStartInfo("obex_tcp");
			info.WorkingDirectory = Folder;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			m_process = Process.Start(info);
			// Output is redirected, so it is read and dropped asynchronously; a pipe nobody reads
			// could fill and stall obex_tcp.
			m_process.OutputDataReceived += delegate { };
			m_process.BeginOutputReadLine();
			// obex_tcp needs time to start listening, so the connect is retried every 100 ms. The
			// 51st failure, when i reaches 50 after about five seconds, is rethrown.
			for (int i = 0; Stream == null; i++)
			{
				try
				{
					m_client = new TcpClient("127.0.0.1", 650);
					m_client.LingerState = new LingerOption(true, 0);
					Stream = m_client.GetStream();
				}
				catch (SocketException)
				{
					if (i == 50)
					{
						throw;
					}
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>Ends the connection and waits for obex_tcp to write what it got.</summary>
		internal byte[] Received(string name)
		{
			m_client.Client.Close();
			m_process.WaitForExit(10000);
			return File.ReadAllBytes(Path.Combine(Folder, name));
		}

		public void Dispose()
		{
			m_client.Client.Close();
			// A process still running after 10 seconds is killed before the folder and its files
			// are deleted.
			if (!m_process.WaitForExit(10000))
			{
				m_process.Kill();
			}
			Directory.Delete(Folder, true);
		}
	}

	public class ObexObjectPushTests
	{
		private static byte[] Data(int size)
		{
			byte[] data = new byte[size];
			// Seeding Random with the size gives the same bytes for the same size on every run.
			new Random(size).NextBytes(data);
			return data;
		}

		/// <summary>
		/// A tiny file and a large one must each arrive with no Error event and with the saved file
		/// equal to the input.
		/// </summary>
		[Theory]
		[InlineData("note.txt", 5)]
		[InlineData("photo.jpg", 100000)]
		public void PushFileArrivesByteForByte(string name, int size)
		{
			byte[] data = Data(size);
			using (ObexReceiver receiver = new ObexReceiver())
			{
				ObexObjectPush push = new ObexObjectPush(5000);
				List<ErrorCode> errors = new List<ErrorCode>();
				push.Error += delegate(object sender, ObexEventArgs e) { errors.Add(((ObexErrorEventArgs)e).Error); };

				push.PushFile(new MemoryStream(data), name, receiver.Stream);

				Assert.Empty(errors);
				Assert.Equal(data, receiver.Received(name));
			}
		}

		[Fact]
		public void PushFileAsyncReportsEachStepAndRejectsASecondPush()
		{
			byte[] data = Data(20000);
			using (ObexReceiver receiver = new ObexReceiver())
			{
				ObexObjectPush push = new ObexObjectPush(5000);
				List<string> events = new List<string>();
				long progress = 0;
				ManualResetEvent done = new ManualResetEvent(false);
				push.PutFileBegin += delegate
				{
					events.Add("begin");
					// This second, synchronous push, started from inside PutFileBegin, is expected
					// to be refused through the Error event with OperationsPending rather than by
					// throwing. The first push then runs on to its end and disconnect.
					push.PushFile(new MemoryStream(data), "second.bin", receiver.Stream);
				};
				push.PutFileProgress += delegate(object sender, ObexEventArgs e) { progress = ((ObexCopyEventArgs)e).Position; };
				push.PutFileEnd += delegate { events.Add("end"); };
				push.DisconnectEnd += delegate
				{
					events.Add("disconnected");
					done.Set();
				};
				push.Error += delegate(object sender, ObexEventArgs e) { events.Add(((ObexErrorEventArgs)e).Error.ToString()); };

				push.PushFileAsync(new MemoryStream(data), "async.bin", receiver.Stream);

				Assert.True(done.WaitOne(10000));
				Assert.Equal(new[] { "begin", "OperationsPending", "end", "disconnected" }, events);
				// The last progress position equals the full length, so the final chunk was
				// reported.
				Assert.Equal(data.Length, progress);
				Assert.False(push.Busy);
				Assert.Equal(data, receiver.Received("async.bin"));
			}
		}

		[Fact]
		public void AbortDuringAPushGivesAborted()
		{
			using (ObexReceiver receiver = new ObexReceiver())
			{
				ObexObjectPush push = new ObexObjectPush(5000);
				List<ErrorCode> errors = new List<ErrorCode>();
				bool disconnected = false;
				// Abort is called on every progress event, yet exactly one Aborted error is
				// expected, and DisconnectEnd must still follow.
				push.PutFileProgress += delegate { push.Abort(); };
				push.Error += delegate(object sender, ObexEventArgs e) { errors.Add(((ObexErrorEventArgs)e).Error); };
				push.DisconnectEnd += delegate { disconnected = true; };

				push.PushFile(new MemoryStream(Data(100000)), "aborted.bin", receiver.Stream);

				Assert.Equal(ErrorCode.Aborted, Assert.Single(errors));
				Assert.True(disconnected);
			}
		}

		[Fact]
		public void APeerThatClosesTheConnectionGivesStreamError()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			// The accepted side is closed at once, so the push meets a connection the peer has
			// already ended.
			listener.AcceptTcpClient().Close();
			ObexObjectPush push = new ObexObjectPush(5000);
			List<ErrorCode> errors = new List<ErrorCode>();
			push.Error += delegate(object sender, ObexEventArgs e) { errors.Add(((ObexErrorEventArgs)e).Error); };

			push.PushFile(new MemoryStream(Data(10)), "lost.txt", client.GetStream());

			Assert.Equal(ErrorCode.StreamError, Assert.Single(errors));
			Assert.False(push.Busy);
		}

		[Fact]
		public void EventsRunOnTheParentThread()
		{
			using (UIThread ui = new UIThread())
			using (ObexReceiver receiver = new ObexReceiver())
			{
				ObexObjectPush push = new ObexObjectPush(5000);
				// With Parent set to the Form, DisconnectEnd is expected on the Form's
				// message-loop thread rather than on the thread that ran the push.
				push.Parent = ui.Form;
				int thread = 0;
				ManualResetEvent done = new ManualResetEvent(false);
				push.DisconnectEnd += delegate
				{
					thread = Thread.CurrentThread.ManagedThreadId;
					done.Set();
				};

				push.PushFileAsync(new MemoryStream(Data(10)), "ui.txt", receiver.Stream);

				Assert.True(done.WaitOne(10000));
				Assert.Equal(ui.ThreadId, thread);
			}
		}
	}
}

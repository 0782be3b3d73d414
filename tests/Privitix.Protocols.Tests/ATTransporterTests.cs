/*
 * Drives ATTransporter against a PhoneStandIn on a free loopback port, with a fresh phone and
 * connection in each test. The tests pin down the raw reply: the echo and the reply, whose lines
 * join back into the exact bytes sent. They check that line events and the completion event agree,
 * and that a running command rejects new ones with NotCompleted. They also check how cancellation,
 * a silent phone, a dead stream and a missing connection each end a command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Privitix.Protocols.AT;
using Privitix.Stubs;
using Xunit;

namespace Privitix.Protocols.Tests
{
	public class ATTransporterTests
	{
		[Fact]
		public void ExecuteATReturnsTheReply()
		{
			ATTransporter at = new ATTransporter();
			at.Connect(Phone.Open(new PhoneStandIn(0, false)));

			string reply = string.Concat(at.ExecuteAT("AT+CMGF=?"));
			at.Disconnect();

			// With echo on, the reply is the echoed command and CR LF, then the phone's own
			// answer. For AT+CMGF=? on a phone that is not text-only, that answer is the "(0,1)"
			// mode list followed by OK.
			Assert.Equal("AT+CMGF=?\r\n\r\n+CMGF: (0,1)\r\n\r\nOK\r\n", reply);
		}

		[Fact]
		public void ExecuteATAsyncRaisesLineAndCompletedEvents()
		{
			ATTransporter at = new ATTransporter();
			at.Connect(Phone.Open(new PhoneStandIn(0, false)));
			List<string> lines = new List<string>();
			string[] result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			at.ExecuteATLineCompleted += delegate(object sender, ATEventArgs e) { lines.Add(e.Result); };
			at.ExecuteATCompleted += delegate(object sender, ATEventArgs e)
			{
				result = e.ResultArray;
				completed.Set();
			};

			at.ExecuteATAsync("AT+CPMS?");

			Assert.True(completed.WaitOne(10000));
			// The lines raised one by one must join into the same text as the final result array,
			// so no line is lost or repeated between the two events.
			Assert.Equal(string.Concat(lines), string.Concat(result));
			Assert.EndsWith("\r\nOK\r\n", string.Concat(result));
			// The store is empty, so PhoneStandIn reports 0 used of 30 in "ME".
			Assert.Contains("+CPMS: \"ME\",0,30", string.Concat(result));
		}

		[Fact]
		public void CallsWhileACommandRunsAreRejectedAndLeaveItAlone()
		{
			ATTransporter at = new ATTransporter();
			at.Connect(Phone.Open(new PhoneStandIn(0, false)));
			List<ATErrorCodeType> rejected = new List<ATErrorCodeType>();
			string[] result = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			// A synchronous and an asynchronous call are both made from inside a line event, while
			// the first command is still running.
			at.ExecuteATLineCompleted += delegate
			{
				Action[] calls = { () => at.ExecuteAT("AT"), () => at.ExecuteATAsync("AT") };
				foreach (Action call in calls)
				{
					rejected.Add(Assert.Throws<ATException>(call).ErrorCode);
				}
			};
			at.ExecuteATCompleted += delegate(object sender, ATEventArgs e)
			{
				result = e.ResultArray;
				completed.Set();
			};

			at.ExecuteATAsync("AT+CMGF=?");

			Assert.True(completed.WaitOne(10000));
			Assert.Equal("AT+CMGF=?\r\n\r\n+CMGF: (0,1)\r\n\r\nOK\r\n", string.Concat(result));
			// NotEmpty makes sure the line event fired at all, so the All check below cannot pass
			// on an empty list.
			Assert.NotEmpty(rejected);
			Assert.All(rejected, code => Assert.Equal(ATErrorCodeType.NotCompleted, code));
		}

		[Fact]
		public void ExecuteATSkipsLeadingNulCharacters()
		{
			ATTransporter at = new ATTransporter();
			at.Connect(Phone.Open(new PhoneStandIn(0, false)));

			// PhoneStandIn ignores any line that does not start with AT. An answer here therefore
			// shows that the NUL characters were dropped before the command was written; otherwise
			// the call would wait for a reply that never comes.
			Assert.Equal("AT\r\n\r\nOK\r\n", string.Concat(at.ExecuteAT("\0\0AT")));
		}

		[Fact]
		public void ExecuteATCancelledFromAnotherThreadReturnsNull()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			ATTransporter at = new ATTransporter();
			at.Connect(Phone.Open(phone));
			// A Cancel with no command running must not stop the next command.
			at.Cancel();
			Assert.Equal("AT\r\n\r\nOK\r\n", string.Concat(at.ExecuteAT("AT")));
			// From here the phone sends nothing, not even the echo, so the command can only end
			// through the Cancel made 500 ms later on another thread.
			phone.SilentTo = "AT";
			new Thread(delegate() { Thread.Sleep(500); at.Cancel(); }).Start();

			Assert.Null(at.ExecuteAT("AT"));
		}

		[Fact]
		public async Task AStreamThatEndsOrFailsEndsTheCommandAndFreesTheTransporter()
		{
			ATTransporter ended = new ATTransporter();
			ended.Connect(new MemoryStream());
			Task<ATException> dial = Task.Run(() => Assert.Throws<ATException>(() => ended.ExecuteAT("ATD0701234567")));
			// WhenAny with a 5 second delay turns a hang into a failed assertion.
			Assert.Same(dial, await Task.WhenAny(dial, Task.Delay(5000)));
			Assert.Equal(ATErrorCodeType.SystemException, (await dial).ErrorCode);

			// An out pipe without a reader fails the write; one with a reader cannot be read here.
			AnonymousPipeServerStream noReader = new AnonymousPipeServerStream(PipeDirection.Out);
			noReader.DisposeLocalCopyOfClientHandle();
			AnonymousPipeServerStream writeOnly = new AnonymousPipeServerStream(PipeDirection.Out);
			AnonymousPipeClientStream reader = new AnonymousPipeClientStream(PipeDirection.In, writeOnly.ClientSafePipeHandle);
			foreach (Stream stream in new Stream[] { new MemoryStream(), noReader, writeOnly })
			{
				ATTransporter at = new ATTransporter();
				at.Connect(stream);
				ManualResetEvent failed = new ManualResetEvent(false);
				at.ExecuteATError += delegate { failed.Set(); };

				at.ExecuteATAsync("ATD0701234567");

				Assert.True(failed.WaitOne(5000));
				// The next call fails with SystemException rather than NotCompleted, so the failed
				// asynchronous command no longer holds the transporter.
				Assert.Equal(ATErrorCodeType.SystemException, Assert.Throws<ATException>(() => at.ExecuteAT("AT")).ErrorCode);
			}
			reader.Dispose();
		}

		[Fact]
		public void ExecuteATBeforeConnectThrowsNoConnection()
		{
			ATException ex = Assert.Throws<ATException>(() => new ATTransporter().ExecuteAT("AT"));

			Assert.Equal(ATErrorCodeType.NoConnection, ex.ErrorCode);
		}

		[Fact]
		public void ASilentPhoneGivesReadTimeout()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.SilentTo = "AT";
			ATTransporter at = new ATTransporter();
			at.Connect(Phone.Open(phone));
			// Two connections to the same silent phone let the synchronous and the asynchronous
			// timeout run at the same time.
			ATTransporter atAsync = new ATTransporter();
			atAsync.Connect(Phone.Open(phone));
			ATErrorEventArgs error = null;
			ManualResetEvent failed = new ManualResetEvent(false);
			atAsync.ExecuteATError += delegate(object sender, ATEventArgs e)
			{
				error = (ATErrorEventArgs)e;
				failed.Set();
			};

			atAsync.ExecuteATAsync("AT");
			ATException ex = Assert.Throws<ATException>(() => at.ExecuteAT("AT"));

			Assert.Equal(ATErrorCodeType.ReadTimeout, ex.ErrorCode);
			Assert.True(failed.WaitOne(5000));
			Assert.Equal(ATErrorCodeType.ReadTimeout, error.ErrorCode);
		}
	}
}

/*
 * Tests SMSTransporter against PhoneStandIn over loopback TCP, in PDU mode and, with a text-only
 * phone, in text mode. Phone opens a new connection on each call. PhoneStandIn keeps the text or
 * PDU mode per connection, while all connections share its message store. The tests cover sending,
 * counting, reading, deleting and listing messages, and the busy rule for asynchronous calls. They
 * also cover recovery after errors and cancellation, timeouts, and how timestamps and short texts
 * come back.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Privitix.Protocols.SMS;
using Privitix.Stubs;
using Xunit;

namespace Privitix.Protocols.Tests
{
	/// <summary>Connects the library's transporters to a phone stand-in.</summary>
	internal static class Phone
	{
		/// <summary>
		/// Whole seconds only, since text-mode timestamps and PDU semi-octets carry no smaller
		/// unit, so a date read back can equal this one exactly.
		/// </summary>
		internal static readonly DateTime Date = new DateTime(2026, 12, 14, 10, 20, 30);

		internal static NetworkStream Open(PhoneStandIn phone)
		{
			return new TcpClient("127.0.0.1", phone.Port).GetStream();
		}

		internal static SMSTransporter Connect(PhoneStandIn phone)
		{
			SMSTransporter sms = new SMSTransporter();
			sms.Connect(Open(phone));
			return sms;
		}
	}

	/// <summary>A connection whose failing read waits before it throws, as a slow reader thread would.</summary>
	internal sealed class SlowFailingStream : NetworkStream
	{
		/// <summary>
		/// The true argument makes the stream own the socket, so closing the stream closes the
		/// connection.
		/// </summary>
		internal SlowFailingStream(PhoneStandIn phone) : base(new TcpClient("127.0.0.1", phone.Port).Client, true)
		{
		}

		public override int Read(byte[] buffer, int offset, int size)
		{
			try
			{
				return base.Read(buffer, offset, size);
			}
			catch (Exception)
			{
				// A failing read reports 500 ms late, so its failure reaches the caller only after
				// other threads have had time to act.
				Thread.Sleep(500);
				throw;
			}
		}
	}

	public class SMSTransporterTests
	{
		[Fact]
		public void SendSMSReachesThePhoneWithNumberAndText()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			SMSTransporter sms = Phone.Connect(phone);

			sms.SendSMS(new SMSMessage("Hello world", new PhoneNumber("+46701234567")));
			// This number has no plus, so PhoneStandIn reads it back without one; it adds "+" only
			// for number type 0x91.
			sms.SendSMS(new SMSMessage("See you at 7", new PhoneNumber("0701234567")));
			sms.Disconnect();

			Assert.Equal(2, phone.Sent.Count);
			Assert.Equal("+46701234567", phone.Sent[0].Number);
			Assert.Equal("Hello world", phone.Sent[0].Text);
			Assert.Equal("0701234567", phone.Sent[1].Number);
			Assert.Equal("See you at 7", phone.Sent[1].Text);
		}

		[Fact]
		public void SendSMSOnATextOnlyPhoneUsesTextMode()
		{
			PhoneStandIn phone = new PhoneStandIn(0, true);
			SMSTransporter sms = Phone.Connect(phone);

			// PhoneStandIn answers AT+CMGF=0 with ERROR here and accepts AT+CMGS only as a quoted
			// number followed by ",129". The expected number therefore shows that the plus is kept
			// inside the quotes.
			sms.SendSMS(new SMSMessage("Text mode", new PhoneNumber("+46701234567")));

			Assert.Equal("+46701234567", phone.Sent[0].Number);
			Assert.Equal("Text mode", phone.Sent[0].Text);
		}

		[Fact]
		public void SendSMSAsyncEndsInSMSMessageCompleted()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			SMSTransporter sms = Phone.Connect(phone);
			ManualResetEvent completed = new ManualResetEvent(false);
			sms.SMSMessageCompleted += delegate { completed.Set(); };

			sms.SendSMSAsync(new SMSMessage("Async hello", new PhoneNumber("+46701234567")));
			// This call is made right after the asynchronous send starts, so that send still holds
			// the transporter.
			SMSException busy = Assert.Throws<SMSException>(() => sms.SendSMS(new SMSMessage("Too soon", new PhoneNumber("+46701234567"))));

			Assert.Equal(ErrorCodeType.NotCompleted, busy.ErrorCode);
			Assert.True(completed.WaitOne(10000));
			Assert.Equal("Async hello", phone.Sent[0].Text);
		}

		[Fact]
		public void NumberOfMessagesCountsTheStore()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "one", Phone.Date);
			phone.Deliver("+46701234567", "two", Phone.Date);

			// PhoneStandIn reports its store count in the AT+CPMS reply, here 2.
			Assert.Equal(2, Phone.Connect(phone).NumberOfMessages());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ReadMessageGivesTextNumberDateStatusAndPos(bool textOnly)
		{
			PhoneStandIn phone = new PhoneStandIn(0, textOnly);
			phone.Deliver("+46709999999", "first", Phone.Date);
			phone.Deliver("+46701234567", "Hello there", Phone.Date);
			SMSTransporter sms = Phone.Connect(phone);

			// Deliver took indexes 1 and 2, so index 2 holds the second message.
			SMSMessage message = sms.ReadMessage(2);

			Assert.Equal("Hello there", message.TextMessage);
			Assert.Equal("+46701234567", message.Number.ToString());
			Assert.Equal(Phone.Date, message.Date);
			Assert.Equal(SMSStatus.Unread, message.Status);
			Assert.Equal(2, message.Pos);
			// PhoneStandIn marks a message read only after building the first reply, so the second
			// read gives Read with the same text.
			Assert.Equal(SMSStatus.Read, sms.ReadMessage(2).Status);
			Assert.Equal("Hello there", sms.ReadMessage(2).TextMessage);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ReadMessageAsyncRaisesSMSReadMessageCompleted(bool textOnly)
		{
			PhoneStandIn phone = new PhoneStandIn(0, textOnly);
			phone.Deliver("+46701234567", "Async read", Phone.Date);
			SMSTransporter sms = Phone.Connect(phone);
			SMSMessage message = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			sms.SMSReadMessageCompleted += delegate(object sender, SMSEventArgs e)
			{
				message = ((SMSMessageEventArgs)e).SMSMessageRead;
				completed.Set();
			};

			sms.ReadMessageAsync(1);

			Assert.True(completed.WaitOne(10000));
			Assert.Equal("Async read", message.TextMessage);
			Assert.Equal("+46701234567", message.Number.ToString());
			Assert.Equal(Phone.Date, message.Date);
			Assert.Equal(SMSStatus.Unread, message.Status);
			Assert.Equal(1, message.Pos);
		}

		[Fact]
		public void DeleteMessageRemovesIt()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "one", Phone.Date);
			phone.Deliver("+46701234567", "two", Phone.Date);
			SMSTransporter sms = Phone.Connect(phone);

			sms.DeleteMessage(1);

			// Only index 1 goes; index 2 keeps its place, because the store is keyed by index and
			// is not renumbered.
			Assert.False(phone.Contains(1));
			Assert.True(phone.Contains(2));
		}

		[Fact]
		public void DeleteMessageAsyncRemovesIt()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "one", Phone.Date);
			SMSTransporter sms = Phone.Connect(phone);
			ManualResetEvent completed = new ManualResetEvent(false);
			sms.SMSDeleteMessageCompleted += delegate { completed.Set(); };

			sms.DeleteMessageAsync(1);

			Assert.True(completed.WaitOne(10000));
			Assert.False(phone.Contains(1));
		}

		[Fact]
		public void GetIndexListsTheStoredPositions()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "one", Phone.Date);
			phone.Deliver("+46701234567", "two", Phone.Date);
			phone.Deliver("+46701234567", "three", Phone.Date);
			SMSTransporter sms = Phone.Connect(phone);
			sms.DeleteMessage(2);

			// PhoneStandIn lists its entries in index order, so the gap left by index 2 shows.
			Assert.Equal(new int[] { 1, 3 }, sms.GetIndex());
		}

		[Fact]
		public void ReadMessageKeepsTheLastCharacterOfEightSeptets()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			// Eight septets fill exactly seven octets (8 × 7 = 56 bits). The last character
			// therefore has no octet of its own and sits in the top seven bits of the seventh
			// octet.
			phone.Deliver("+46701234567", "Hellowor", Phone.Date);

			Assert.Equal("Hellowor", Phone.Connect(phone).ReadMessage(1).TextMessage);
		}

		[Fact]
		public void SendSMSAsyncOnATextOnlyPhoneCompletes()
		{
			PhoneStandIn phone = new PhoneStandIn(0, true);
			SMSTransporter sms = Phone.Connect(phone);
			ManualResetEvent completed = new ManualResetEvent(false);
			sms.SMSMessageCompleted += delegate { completed.Set(); };

			sms.SendSMSAsync(new SMSMessage("Async text", new PhoneNumber("+46701234567")));

			Assert.True(completed.WaitOne(10000));
			Assert.Equal("+46701234567", phone.Sent[0].Number);
			Assert.Equal("Async text", phone.Sent[0].Text);
		}

		[Fact]
		public void AsyncCallsOnAClosedConnectionThrowAndLeaveTheTransporterFree()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "Still here", Phone.Date);
			SMSTransporter sms = new SMSTransporter();
			Action[] calls =
			{
				() => sms.ReadMessageAsync(1),
				() => sms.DeleteMessageAsync(1),
				() => sms.SendSMSAsync(new SMSMessage("Lost", new PhoneNumber("+46701234567")))
			};
			foreach (Action call in calls)
			{
				System.Net.Sockets.NetworkStream closed = Phone.Open(phone);
				sms.Connect(closed);
				// The connection is closed before the call, so each asynchronous call is expected
				// to throw at once instead of reporting through an event.
				closed.Close();

				Assert.Throws<SMSException>(call);

				// Reconnecting the same transporter and reading message 1 shows that the failed
				// call did not leave it busy. The failed delete also left the message in place.
				sms.Connect(Phone.Open(phone));
				Assert.Equal("Still here", sms.ReadMessage(1).TextMessage);
			}
		}

		[Fact]
		public void AModeSelectErrorLeavesTheTransporterFree()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "Still here", Phone.Date);
			SMSTransporter sms = Phone.Connect(phone);
			// FailTo still echoes the command, then answers ERROR. ReadMessage and DeleteMessage
			// are expected to fail on the PDU-mode select, and GetIndex on the text-mode select.
			phone.FailTo = "AT+CMGF=0";

			Assert.Equal(ErrorCodeType.SendingDeviceError, Assert.Throws<SMSException>(() => sms.ReadMessage(1)).ErrorCode);
			Assert.Equal(ErrorCodeType.SendingDeviceError, Assert.Throws<SMSException>(() => sms.DeleteMessage(1)).ErrorCode);
			phone.FailTo = "AT+CMGF=1";
			Assert.Equal(ErrorCodeType.SendingDeviceError, Assert.Throws<SMSException>(() => sms.GetIndex()).ErrorCode);
			phone.FailTo = null;
			// With FailTo cleared, a read on the same connection succeeds, so none of the failures
			// left the transporter busy.
			Assert.Equal("Still here", sms.ReadMessage(1).TextMessage);
		}

		[Fact]
		public void ReadMessageWorksAfterACancelledReadMessageAsync()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "After cancel", Phone.Date);
			phone.SilentTo = "AT";
			SMSTransporter sms = Phone.Connect(phone);
			// Nothing is answered, so the read stays pending until Cancel; the connection is then
			// replaced.
			sms.ReadMessageAsync(1);

			sms.Cancel();
			sms.Disconnect();
			phone.SilentTo = null;
			sms.Connect(Phone.Open(phone));

			Assert.Equal("After cancel", sms.ReadMessage(1).TextMessage);
		}

		[Fact]
		public async Task ReadMessageCancelledFromAnotherThreadGivesNull()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "After cancel", Phone.Date);
			// Only the read command goes unanswered; any mode select before it still gets its
			// reply.
			phone.SilentTo = "AT+CMGR=";
			SMSTransporter sms = new SMSTransporter();
			sms.Connect(new SlowFailingStream(phone));
			// LongRunning gives the blocking read a thread of its own, and the 500 ms sleep lets
			// it reach the wait for the reply.
			Task<SMSMessage> read = Task.Factory.StartNew(() => sms.ReadMessage(1), TaskCreationOptions.LongRunning);
			Thread.Sleep(500);

			sms.Cancel();

			// A cancel from another thread is expected to give null, even though the read's
			// failure arrives 500 ms later through SlowFailingStream.
			Assert.Null(await read);
			sms.Disconnect();
			phone.SilentTo = null;
			sms.Connect(Phone.Open(phone));
			Assert.Equal("After cancel", sms.ReadMessage(1).TextMessage);
		}

		[Fact]
		public void ReadMessageInTextModeRollsALateHourPlusZoneOverToTheNextDay()
		{
			PhoneStandIn phone = new PhoneStandIn(0, true);
			// Text-mode timestamps carry this zone field as "+04", and the test expects it to be
			// added to the time. So 22:15 on the year's last day reads back as 02:15 on the next
			// year's first day, both on the first read and again on the second.
			phone.TimeZone = 4;
			phone.Deliver("+46701234567", "Hello there", new DateTime(2025, 12, 31, 22, 15, 0));
			SMSTransporter sms = Phone.Connect(phone);

			Assert.Equal(new DateTime(2026, 1, 1, 2, 15, 0), sms.ReadMessage(1).Date);
			Assert.Equal(new DateTime(2026, 1, 1, 2, 15, 0), sms.ReadMessage(1).Date);
		}

		[Fact]
		public void InvalidPhoneNumberIsNamedInTheMessage()
		{
			ArgumentException ex = Assert.Throws<ArgumentException>(() => new PhoneNumber("12-34"));

			Assert.Contains("12-34", ex.Message);
		}

		[Fact]
		public void ReadMessageRejectsIndexZero()
		{
			SMSTransporter sms = Phone.Connect(new PhoneStandIn(0, false));

			Assert.Throws<IndexOutOfRangeException>(() => sms.ReadMessage(0));
		}

		[Fact]
		public void ReadMessageOfAnEmptyIndexGivesNull()
		{
			SMSTransporter sms = Phone.Connect(new PhoneStandIn(0, false));

			// PhoneStandIn answers an index it does not hold with +CMS ERROR: 321 and no OK; the
			// test expects null, not an exception.
			Assert.Null(sms.ReadMessage(4));
		}

		[Fact]
		public void ReadMessageOnASilentPhoneTimesOut()
		{
			PhoneStandIn phone = new PhoneStandIn(0, false);
			phone.Deliver("+46701234567", "After timeout", Phone.Date);
			phone.SilentTo = "AT";
			SMSTransporter sms = Phone.Connect(phone);
			SMSTransporter smsAsync = Phone.Connect(phone);
			SMSErrorEventArgs error = null;
			ManualResetEvent failed = new ManualResetEvent(false);
			// Although this is a read, its timeout is expected on SMSSendMessageError.
			smsAsync.SMSSendMessageError += delegate(object sender, SMSEventArgs e)
			{
				error = (SMSErrorEventArgs)e;
				failed.Set();
			};

			smsAsync.ReadMessageAsync(1);
			SMSException ex = Assert.Throws<SMSException>(() => sms.ReadMessage(1));

			Assert.Equal(ErrorCodeType.TimeOut, ex.ErrorCode);
			Assert.True(failed.WaitOne(5000));
			Assert.Equal(ErrorCodeType.TimeOut, error.ErrorCode);
			phone.SilentTo = null;
			// After the timeout, a new connection on the same transporter reads normally.
			smsAsync.Connect(Phone.Open(phone));
			Assert.Equal("After timeout", smsAsync.ReadMessage(1).TextMessage);
		}
	}
}

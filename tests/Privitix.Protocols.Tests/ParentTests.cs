/*
 * Runs a Form's message loop on its own STA thread and checks that ATTransporter and
 * SMSTransporter, given that Form as Parent, raise their events on that thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Privitix.Protocols.AT;
using Privitix.Protocols.SMS;
using Privitix.Stubs;
using Xunit;

namespace Privitix.Protocols.Tests
{
	/// <summary>A shown Form whose message loop runs on its own thread.</summary>
	internal sealed class UIThread : IDisposable
	{
		internal Form Form;
		internal int ThreadId;

		internal UIThread()
		{
			ManualResetEvent shown = new ManualResetEvent(false);
			Thread thread = new Thread(delegate()
			{
				Form = new Form();
				Form.Shown += delegate { shown.Set(); };
				ThreadId = Thread.CurrentThread.ManagedThreadId;
				Application.Run(Form);
			});
			// Windows Forms needs a single-threaded apartment; as a background thread it does not
			// keep the test process alive.
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			// Waits until the Form is shown, so that Form and ThreadId are set and BeginInvoke can
			// reach its loop.
			shown.WaitOne(10000);
		}

		public void Dispose()
		{
			// The Form is closed on its own thread, which ends Application.Run.
			Form.BeginInvoke(new MethodInvoker(Form.Close));
		}
	}

	public class ParentTests
	{
		[Fact]
		public void EventsRunOnTheParentThread()
		{
			using (UIThread ui = new UIThread())
			{
				PhoneStandIn phone = new PhoneStandIn(0, false);
				phone.Deliver("+46701234567", "UI", Phone.Date);
				ATTransporter at = new ATTransporter();
				at.Parent = ui.Form;
				at.Connect(Phone.Open(phone));
				SMSTransporter sms = Phone.Connect(phone);
				sms.Parent = ui.Form;
				int lineThread = 0;
				int atThread = 0;
				int smsThread = 0;
				ManualResetEvent done = new ManualResetEvent(false);
				at.ExecuteATLineCompleted += delegate { lineThread = Thread.CurrentThread.ManagedThreadId; };
				at.ExecuteATCompleted += delegate
				{
					atThread = Thread.CurrentThread.ManagedThreadId;
					done.Set();
				};
				sms.SMSReadMessageCompleted += delegate
				{
					smsThread = Thread.CurrentThread.ManagedThreadId;
					done.Set();
				};

				at.ExecuteATAsync("AT");
				Assert.True(done.WaitOne(10000));
				// The same event is reused for the SMS read, so it is reset between the two waits.
				done.Reset();
				sms.ReadMessageAsync(1);
				Assert.True(done.WaitOne(10000));

				Assert.Equal(ui.ThreadId, lineThread);
				Assert.Equal(ui.ThreadId, atThread);
				Assert.Equal(ui.ThreadId, smsThread);
			}
		}
	}
}

using System;

namespace Privitix.Protocols.AT
{
	/// <summary>Used to dispatch events from the AT class.</summary>
	internal class ATEventDispatcher
	{
		// The arguments used in the event handler call.
		private ATEventArgs m_EventArgs = null;

		// The event handler used to send events back.
		private ATEventHandler m_EventHandler = null;

		/// <summary>Creates a new instance of the ATEventDispatcher class.</summary>
		/// <param name="atEvent">An event handler.</param>
		/// <param name="atEventArgs">The ATEventArgs used when the event is fired.</param>
		public ATEventDispatcher(ATEventHandler atEvent, ATEventArgs atEventArgs)
		{
			// Both the handler and the args are captured now; Dispatch always sends these args,
			// whatever is passed in.
			this.m_EventArgs = atEventArgs;
			this.m_EventHandler = atEvent;
		}

		/// <summary>Can be used to dispatch events.</summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="evt">An event.</param>
		internal void Dispatch(object sender, EventArgs evt)
		{
			// Without a handler, Dispatch does nothing.
			if (m_EventHandler != null)
			{
				this.m_EventHandler(sender, this.m_EventArgs);
			}
		}
	}
}

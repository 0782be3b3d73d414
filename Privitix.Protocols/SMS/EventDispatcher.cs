/*
 * Holds an SMS event handler together with its arguments, so the pair can be passed to
 * Control.Invoke as a plain EventHandler. Dispatch ignores the EventArgs it receives, uses the
 * stored ones, and does nothing when no handler was stored.
 */
using System;

namespace Privitix.Protocols.SMS
{

	internal class EventDispatcher
	{
		private SMSEventArgs m_EventArgs = null;
		private SMSEventHandler m_EventHandler = null;
		public EventDispatcher(SMSEventHandler smsEvent, SMSEventArgs smsEventArgs)
		{
			m_EventArgs = smsEventArgs;
			m_EventHandler = smsEvent;
		}

		internal void Dispatch(object sender, EventArgs evt)
		{
			if(m_EventHandler != null)
			{
				m_EventHandler(sender, m_EventArgs);
			}
		}

	}
}

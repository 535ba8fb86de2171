/*
 * Adapts a delegate into a WinForms message filter; returning true stops the message from being
 * dispatched.
 */
using System;
using System.Windows.Forms;

namespace GUICore
{
	// Simple Message Filter.
	public class SimpleMessageFilter : IMessageFilter
	{
		private Func<Message, bool> callback;

		public SimpleMessageFilter(Func<Message, bool> callback)
		{
			this.callback = callback;
		}

		public bool PreFilterMessage(ref Message m)
		{
			return callback(m);
		}
	}
}

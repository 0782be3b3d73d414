// Starts the GSM phone stand-in: PhoneStandIn.exe PORT [--text-only] [NUMBER=TEXT ...]
// Each NUMBER=TEXT is stored as a received, unread message.
using System;
using System.Threading;

namespace Privitix.Stubs
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			bool textOnly = Array.IndexOf(args, "--text-only") >= 0;
			PhoneStandIn phone = new PhoneStandIn(int.Parse(args[0]), textOnly);
			for (int i = 1; i < args.Length; i++)
			{
				int split = args[i].IndexOf('=');
				if (split > 0)
				{
					phone.Deliver(args[i].Substring(0, split), args[i].Substring(split + 1), DateTime.UtcNow);
				}
			}
			Console.WriteLine("Phone stand-in listening on 127.0.0.1:" + phone.Port + (textOnly ? " (text mode only)" : ""));
			Thread.Sleep(Timeout.Infinite);
		}
	}
}

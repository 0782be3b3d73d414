// Example: Example.exe sms HOST PORT NUMBER TEXT
// sends TEXT to NUMBER through the phone at HOST:PORT, then prints the messages stored on it.
using System;
using System.Net.Sockets;
using Privitix.Protocols.SMS;

namespace Privitix.Example
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			if (args[0] == "sms")
			{
				SMSTransporter sms = new SMSTransporter();
				sms.Connect(new TcpClient(args[1], int.Parse(args[2])).GetStream());
				sms.SendSMS(new SMSMessage(args[4], new PhoneNumber(args[3])));
				Console.WriteLine("Sent to " + args[3]);
				int count = sms.NumberOfMessages();
				Console.WriteLine(count + " messages stored");
				foreach (int pos in sms.GetIndex())
				{
					SMSMessage message = sms.ReadMessage(pos);
					Console.WriteLine(pos + ": " + message.Number + " " + message.Date + " " + message.Status + ": " + message.TextMessage);
				}
				sms.Disconnect();
			}
		}
	}
}

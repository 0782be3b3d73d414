// Example: Example.exe sms HOST PORT NUMBER TEXT
// sends TEXT to NUMBER through the phone at HOST:PORT, then prints the messages stored on it.
// Example.exe push HOST PORT FILE
// pushes FILE to the OBEX object push service at HOST:PORT.
using System;
using System.IO;
using System.Net.Sockets;
using Privitix.Protocols.Obex;
using Privitix.Protocols.Obex.ObjectPush;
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
			else if (args[0] == "push")
			{
				ObexObjectPush push = new ObexObjectPush(10000);
				push.PutFileProgress += delegate(object sender, ObexEventArgs e)
				{
					Console.WriteLine(((ObexCopyEventArgs)e).Position + " of " + ((ObexCopyEventArgs)e).Size + " bytes");
				};
				push.Error += delegate(object sender, ObexEventArgs e) { Console.WriteLine("Error: " + ((ObexErrorEventArgs)e).Error); };
				push.DisconnectEnd += delegate { Console.WriteLine("Pushed " + args[3]); };
				using (TcpClient client = new TcpClient(args[1], int.Parse(args[2])))
				using (FileStream input = File.OpenRead(args[3]))
				{
					push.PushFile(input, Path.GetFileName(args[3]), client.GetStream());
				}
			}
		}
	}
}

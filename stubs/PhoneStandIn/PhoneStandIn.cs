// Stand-in for a GSM phone (modem) that answers the SMS AT commands on a loopback TCP port.
// It is not a phone: it keeps its messages in memory and sends nothing over the air.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Privitix.Stubs
{
	/// <summary>A message kept in the stand-in's store.</summary>
	public class StoredMessage
	{
		public string Number;
		public string Text;
		public DateTime Date;
		public bool Read;
	}

	/// <summary>
	/// Answers AT commands as a phone with echo on (ATE1) does, on every connection to its port.
	/// </summary>
	public class PhoneStandIn
	{
		/// <summary>The GSM 7-bit default alphabet, indexed by septet value.</summary>
		private const string m_gsmAlphabet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
		private const string m_serviceCentre = "+46700000001";

		private TcpListener m_listener;
		private SortedDictionary<int, StoredMessage> m_store = new SortedDictionary<int, StoredMessage>();
		private List<StoredMessage> m_sent = new List<StoredMessage>();
		private bool m_textOnly;
		private int m_reference = 0;

		/// <summary>Listens on 127.0.0.1 at the given port (0 picks a free one).</summary>
		public PhoneStandIn(int port, bool textOnly)
		{
			m_textOnly = textOnly;
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_listener.Start();
			Thread thread = new Thread(m_accept);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>The port listened on.</summary>
		public int Port
		{
			get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; }
		}

		/// <summary>When set, a command that starts with it ("AT": every command) gets no answer, not even the echo.</summary>
		public string SilentTo { get; set; }

		/// <summary>When set, a command that starts with it is answered ERROR after its echo.</summary>
		public string FailTo { get; set; }

		/// <summary>The time zone field written after a text-mode timestamp (0 writes +00).</summary>
		public int TimeZone { get; set; }

		/// <summary>Each message given to AT+CMGS, as decoded by the phone.</summary>
		public List<StoredMessage> Sent
		{
			get { lock (m_store) { return new List<StoredMessage>(m_sent); } }
		}

		/// <summary>Stores a received, unread message at the lowest free index and returns that index.</summary>
		public int Deliver(string number, string text, DateTime date)
		{
			lock (m_store)
			{
				int index = 1;
				while (m_store.ContainsKey(index))
				{
					index++;
				}
				m_store[index] = new StoredMessage { Number = number, Text = text, Date = date };
				return index;
			}
		}

		/// <summary>True while a message is stored at the index.</summary>
		public bool Contains(int index)
		{
			lock (m_store) { return m_store.ContainsKey(index); }
		}

		private void m_accept()
		{
			while (true)
			{
				TcpClient client = m_listener.AcceptTcpClient();
				Thread thread = new Thread(() => m_serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>Reads command lines ended by CR; after a CMGS prompt reads the body up to Ctrl-Z.</summary>
		private void m_serve(TcpClient client)
		{
			bool textMode = m_textOnly;
			string sendTo = null;
			StringBuilder line = new StringBuilder();
			try
			{
				using (NetworkStream stream = client.GetStream())
				{
					int b;
					while ((b = stream.ReadByte()) >= 0)
					{
						if (sendTo != null)
						{
							if (b == 0x1A)
							{
								string reply = line.ToString() + "\r\n+CMGS: " + m_send(sendTo, line.ToString(), textMode) + "\r\n\r\nOK\r\n";
								m_write(stream, reply);
								line.Length = 0;
								sendTo = null;
							}
							else if (b != '\n' || line.Length > 0)
							{
								line.Append((char)b);
							}
							continue;
						}
						if (b != '\r')
						{
							line.Append((char)b);
							continue;
						}
						string command = line.ToString().TrimStart('\n');
						line.Length = 0;
						if (!command.StartsWith("AT", StringComparison.OrdinalIgnoreCase) || (SilentTo != null && command.StartsWith(SilentTo)))
						{
							continue;
						}
						m_write(stream, command + "\r\n" + (FailTo != null && command.StartsWith(FailTo) ? "\r\nERROR\r\n" : m_answer(command, ref textMode, ref sendTo)));
					}
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private static void m_write(Stream stream, string text)
		{
			byte[] data = new byte[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				data[i] = (byte)text[i];
			}
			stream.Write(data, 0, data.Length);
		}

		/// <summary>The reply to one command line, after its echo.</summary>
		private string m_answer(string command, ref bool textMode, ref string sendTo)
		{
			string cmd = command.ToUpperInvariant();
			const string ok = "\r\nOK\r\n";
			const string error = "\r\nERROR\r\n";
			lock (m_store)
			{
				if (cmd == "AT")
				{
					return ok;
				}
				if (cmd == "AT+CMGF=?")
				{
					return "\r\n+CMGF: " + (m_textOnly ? "(1)" : "(0,1)") + "\r\n" + ok;
				}
				if (cmd == "AT+CMGF=0" || cmd == "AT+CMGF=1")
				{
					if (cmd == "AT+CMGF=0" && m_textOnly)
					{
						return error;
					}
					textMode = cmd == "AT+CMGF=1";
					return ok;
				}
				if (cmd == "AT+CPMS?")
				{
					string memory = "\"ME\"," + m_store.Count + ",30";
					return "\r\n+CPMS: " + memory + "," + memory + "," + memory + "\r\n" + ok;
				}
				if (cmd == "AT+CPMS=\"ME\"" || cmd == "AT+CPMS=\"MT\"")
				{
					string memory = m_store.Count + ",30";
					return "\r\n+CPMS: " + memory + "," + memory + "," + memory + "\r\n" + ok;
				}
				if (cmd == "AT+CSMS=0")
				{
					return "\r\n+CSMS: 1,1,1\r\n" + ok;
				}
				if (cmd.StartsWith("AT+CMGS="))
				{
					string argument = command.Substring(8);
					int length;
					if (textMode && argument.StartsWith("\"") && argument.EndsWith("\",129"))
					{
						sendTo = argument.Substring(1, argument.Length - 6);
					}
					else if (!textMode && int.TryParse(argument, out length))
					{
						sendTo = "";
					}
					else
					{
						return error;
					}
					return "\r\n> ";
				}
				if (cmd == "AT+CMGL")
				{
					StringBuilder list = new StringBuilder("\r\n");
					foreach (KeyValuePair<int, StoredMessage> entry in m_store)
					{
						list.Append("+CMGL: " + entry.Key + "," + m_entry(entry.Value, textMode) + "\r\n");
					}
					return list.ToString() + ok;
				}
				int index;
				if (cmd.StartsWith("AT+CMGR=") && int.TryParse(cmd.Substring(8), out index))
				{
					StoredMessage message;
					if (!m_store.TryGetValue(index, out message))
					{
						return "\r\n+CMS ERROR: 321\r\n";
					}
					string reply = "\r\n+CMGR: " + m_entry(message, textMode) + "\r\n" + ok;
					message.Read = true;
					return reply;
				}
				if (cmd.StartsWith("AT+CMGD=") && int.TryParse(cmd.Substring(8), out index))
				{
					m_store.Remove(index);
					return ok;
				}
				return error;
			}
		}

		/// <summary>
		/// The fields after "+CMGR: " or "+CMGL: index," for a stored message, then its text line
		/// (GSM codes) or its SMS-DELIVER PDU line.
		/// </summary>
		private string m_entry(StoredMessage message, bool textMode)
		{
			if (textMode)
			{
				return "\"" + (message.Read ? "REC READ" : "REC UNREAD") + "\",\"" + message.Number + "\",,\"" + message.Date.ToString("yy/MM/dd,HH:mm:ss") + "+" + TimeZone.ToString("00") + "\"\r\n" + m_septets(message.Text);
			}
			string pdu = m_deliverPdu(message);
			return (message.Read ? "1" : "0") + ",," + (pdu.Length / 2 - 1 - m_hexToInt(pdu, 0)) + "\r\n" + pdu;
		}

		/// <summary>The GSM 7-bit codes of a text, one character each.</summary>
		private static string m_septets(string text)
		{
			StringBuilder codes = new StringBuilder();
			foreach (char c in text)
			{
				codes.Append((char)m_gsmAlphabet.IndexOf(c));
			}
			return codes.ToString();
		}

		/// <summary>Records a message given to AT+CMGS and returns its reference.</summary>
		private string m_send(string number, string body, bool textMode)
		{
			StoredMessage message = new StoredMessage { Number = number, Date = DateTime.UtcNow };
			if (textMode)
			{
				StringBuilder text = new StringBuilder();
				foreach (char c in body)
				{
					text.Append(c < m_gsmAlphabet.Length ? m_gsmAlphabet[c] : '?');
				}
				message.Text = text.ToString();
			}
			else
			{
				m_decodeSubmitPdu(body, message);
			}
			lock (m_store)
			{
				m_sent.Add(message);
				return (++m_reference).ToString();
			}
		}

		/// <summary>Reads number and 7-bit text from an SMS-SUBMIT PDU (GSM 03.40).</summary>
		private static void m_decodeSubmitPdu(string pdu, StoredMessage message)
		{
			int pos = 2 + 2 * m_hexToInt(pdu, 0);
			int firstOctet = m_hexToInt(pdu, pos);
			pos += 4;
			int digits = m_hexToInt(pdu, pos);
			bool international = m_hexToInt(pdu, pos + 2) == 0x91;
			pos += 4;
			message.Number = (international ? "+" : "") + m_semiOctets(pdu.Substring(pos, (digits + 1) / 2 * 2)).Substring(0, digits);
			pos += (digits + 1) / 2 * 2 + 4;
			int validity = (firstOctet >> 3) & 3;
			pos += validity == 0 ? 0 : (validity == 2 ? 2 : 14);
			int septets = m_hexToInt(pdu, pos);
			message.Text = m_unpack(pdu.Substring(pos + 2), septets);
		}

		/// <summary>Builds the SMS-DELIVER PDU, with service centre, of a stored message.</summary>
		private static string m_deliverPdu(StoredMessage message)
		{
			string centre = m_semiOctets(m_serviceCentre.Substring(1));
			StringBuilder pdu = new StringBuilder();
			pdu.Append((centre.Length / 2 + 1).ToString("X2") + "91" + centre);
			pdu.Append("04");
			string number = message.Number.TrimStart('+');
			pdu.Append(number.Length.ToString("X2") + (message.Number.StartsWith("+") ? "91" : "81") + m_semiOctets(number));
			pdu.Append("0000");
			pdu.Append(m_semiOctets(message.Date.ToString("yyMMddHHmmss") + "00"));
			pdu.Append(message.Text.Length.ToString("X2") + m_pack(m_septets(message.Text)));
			return pdu.ToString();
		}

		/// <summary>Swaps the digits of each octet; an odd count is filled with F.</summary>
		private static string m_semiOctets(string digits)
		{
			if (digits.Length % 2 == 1)
			{
				digits += "F";
			}
			StringBuilder swapped = new StringBuilder();
			for (int i = 0; i < digits.Length; i += 2)
			{
				swapped.Append(digits[i + 1]).Append(digits[i]);
			}
			return swapped.ToString().TrimEnd('F');
		}

		/// <summary>Packs septets into octets, least significant bit first, as hex.</summary>
		private static string m_pack(string septets)
		{
			StringBuilder hex = new StringBuilder();
			int bits = 0;
			int count = 0;
			foreach (char c in septets)
			{
				bits |= (c & 0x7F) << count;
				count += 7;
				while (count >= 8)
				{
					hex.Append((bits & 0xFF).ToString("X2"));
					bits >>= 8;
					count -= 8;
				}
			}
			if (count > 0)
			{
				hex.Append((bits & 0xFF).ToString("X2"));
			}
			return hex.ToString();
		}

		/// <summary>Unpacks the given number of septets from hex octets and maps them to text.</summary>
		private static string m_unpack(string hex, int septets)
		{
			StringBuilder text = new StringBuilder();
			int bits = 0;
			int count = 0;
			for (int i = 0; text.Length < septets; )
			{
				if (count < 7)
				{
					bits |= m_hexToInt(hex, i) << count;
					i += 2;
					count += 8;
				}
				text.Append(m_gsmAlphabet[bits & 0x7F]);
				bits >>= 7;
				count -= 7;
			}
			return text.ToString();
		}

		private static int m_hexToInt(string hex, int pos)
		{
			return Convert.ToInt32(hex.Substring(pos, 2), 16);
		}
	}
}

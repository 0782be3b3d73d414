using System;
using System.IO;

namespace Privitix.Protocols.Obex
{
	/// <summary>
	/// Binary writer that also writes 16-bit values in network (big-endian) byte order, as OBEX
	/// packets carry them.
	/// </summary>
	internal class BigEndianBinaryWriter : BinaryWriter
	{
		public BigEndianBinaryWriter(Stream output) : base(output)
		{
		}

		/// <summary>
		/// Writes the high byte first.
		/// </summary>
		public void writeBigEndianUInt16(UInt16 value)
		{
			Write((byte)(value >> 8));
			Write((byte)(value & 0xFF));
		}
	}

	/// <summary>
	/// Reads bytes and big-endian 16-bit values from a stream, waiting at most the timeout for
	/// each read.
	/// </summary>
	internal class BigEndianBinaryReader
	{
		private Stream m_stream = null;
		private int m_timeout = 0;

		/// <param name="input">The stream to read from.</param>
		/// <param name="timeout">Milliseconds to wait for data before ObexTimeoutException.</param>
		public BigEndianBinaryReader(Stream input, int timeout)
		{
			m_stream = input;
			m_timeout = timeout;
		}

		public byte ReadOneByte()
		{
			return ReadByteArray(1)[0];
		}

		/// <summary>
		/// Reads the high byte first.
		/// </summary>
		public UInt16 readBigEndianUInt16()
		{
			byte[] data = ReadByteArray(2);
			return (UInt16)((data[0] << 8) | data[1]);
		}

		/// <summary>
		/// Reads exactly count bytes. No data within the timeout throws ObexTimeoutException; the
		/// end of the stream throws ObexException with StreamError.
		/// </summary>
		public byte[] ReadByteArray(int count)
		{
			byte[] data = new byte[count];
			int read = 0;
			while (read < count)
			{
				IAsyncResult result = m_stream.BeginRead(data, read, count - read, null, null);
				if (!result.AsyncWaitHandle.WaitOne(m_timeout))
				{
					throw new ObexTimeoutException(ErrorCode.Timeout, "No data from the device within the timeout.");
				}
				int chunk = m_stream.EndRead(result);
				if (chunk == 0)
				{
					throw new ObexException(ErrorCode.StreamError, "The device closed the connection.");
				}
				read += chunk;
			}
			return data;
		}
	}
}

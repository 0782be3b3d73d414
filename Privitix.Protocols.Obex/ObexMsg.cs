/*
 * Builds and reads single OBEX packets. An outgoing message starts from a code and gathers headers
 * in a table keyed by Header, and GetBytes lays them out in a fixed order behind a three-byte
 * prefix of code and total length. An incoming message is read from a stream by the second
 * constructor, which consumes one packet's bytes and keeps only the headers it stores. GetHeader
 * and HeaderExists let a request for BODY find an EOBODY, so callers need not know which chunk was
 * last.
 */
using System;
using System.IO;
using System.Collections;

namespace Privitix.Protocols.Obex
{
	/// <summary>
	/// Class ObexMsg.
	/// </summary>
	internal class ObexMsg
	{
        /// <summary>
        /// Maps each Header to its raw data, without id or length prefix; there is one entry per
        /// id, since Hashtable.Add rejects a second.
        /// </summary>
        private Hashtable m_HeaderList = null;
        private StatusCode m_status;
		/// <summary>
		/// Total packet length, set only when GetBytes runs; it is zero before that and for parsed
		/// packets.
		/// </summary>
		private int m_iSize = 0;

		public int Size
		{
			get { return m_iSize; }
		}

        public StatusCode StatusCode
        {
            get { return m_status; }
        }

        public ObexMsg(StatusCode code)
        {
            m_status = code;
            m_HeaderList = new Hashtable();
        }

        /// <summary>
        /// Blocks until one whole packet is read or the reader gives up after timeout milliseconds;
        /// a bad length throws ObexException with BadRequest.
        /// </summary>
        public ObexMsg(Stream input, int timeout)
        {
            m_HeaderList = new Hashtable();
            try
            {
                parse(input, timeout);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get Header.
        /// </summary>
        /// <param name="hi">Header to get.</param>
        /// <returns>Body data part.</returns>
        public Byte[] GetHeader(Header hi)
        {
            Byte[] data;
            if (m_HeaderList.ContainsKey(hi)) 
            {
                 data = (Byte[])m_HeaderList[hi];
                 return data;
            }

            // fallback to body end
            if (hi == Header.BODY && m_HeaderList.ContainsKey(Header.EOBODY)) 
            {
                data = (Byte[])m_HeaderList[Header.EOBODY];
                return data;
            }

            return null;
        }

        /// <summary>
        /// Add Header.
        /// </summary>
        /// <param name="hi">Header to add.</param>
        /// <param name="data">Data to add</param>
        public void AddHeader(Header hi, byte[] data)
        {
            // A header already present makes Hashtable.Add throw ArgumentException, so a message
            // can't carry the same header twice.
            m_HeaderList.Add(hi, data);
        }

        /// <summary>
        /// Remove Header.
        /// </summary>
        /// <param name="hi">Header to remove</param>
        public void RemoveHeader(Header hi)
        {
            // A header that is absent is ignored; ALL clears the whole list unless an entry is
            // itself keyed ALL.
            if (m_HeaderList.ContainsKey(hi))
            {
                m_HeaderList.Remove(hi);
            }
            else if (hi == Header.ALL)
            {
                m_HeaderList.Clear();
            }
        }

        /// <summary>
        /// Header exists.
        /// </summary>
        /// <param name="hi">Header to check.</param>
        /// <returns>True the header exists.</returns>
        public bool HeaderExists(Header hi)
        {
            if (m_HeaderList.ContainsKey(hi)) return true;
            // Matches GetHeader's fallback to EOBODY.
            if (hi == Header.BODY && m_HeaderList.ContainsKey(Header.EOBODY)) return true;            

            return false;
        }

        /// <summary>
        /// To bytes.
        /// </summary>
        /// <returns>Byte representation of the message</returns>
        public Byte[] GetBytes()
        {
            // Headers go out in the order of the checks below, not the order they were added, and
            // m_iSize counts bytes as they are written. Example: a PUT with a 4-byte NAME, LENGTH
            // and a 100-byte BODY gives 3 + 7 + 5 + 103 = 118.
            MemoryStream ms = new MemoryStream();
            BigEndianBinaryWriter packetWriter = new BigEndianBinaryWriter(ms);
            packetWriter.Write((Byte)m_status);
            // Leaves room for the length, which is filled in at the end; writing past the end of a
            // MemoryStream fills the gap with zeros.
            packetWriter.Seek(2, System.IO.SeekOrigin.Current);
			m_iSize = 3;

            // VERSION, FLAGS, CONSTANTS and MAXBUF go out as bare bytes right after the prefix, in
            // that order, which is the layout of the fields that open a CONNECT packet.
            if (m_HeaderList.ContainsKey(Header.VERSION))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.VERSION];
                packetWriter.Write(data);
                m_iSize += data.Length;
            }
            if (m_HeaderList.ContainsKey(Header.FLAGS))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.FLAGS];
                packetWriter.Write(data);
                m_iSize += data.Length;
            }
            if (m_HeaderList.ContainsKey(Header.CONSTANTS))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.CONSTANTS];
                packetWriter.Write(data);
                m_iSize += data.Length;
            }
            if (m_HeaderList.ContainsKey(Header.MAXBUF))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.MAXBUF];
                packetWriter.Write(data);
                m_iSize += data.Length;
            }
            // CONNID is written as an id plus four data bytes, with no length field.
            if (m_HeaderList.ContainsKey(Header.CONNID))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.CONNID];
                packetWriter.Write((Byte)Header.CONNID);
                packetWriter.Write(data);
                m_iSize += data.Length + 1;
            }
            if (m_HeaderList.ContainsKey(Header.WHO))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.WHO];
                packetWriter.Write((Byte)Header.WHO);
                // The length field counts the id and itself, hence data.Length + 3;
                // Convert.ToUInt16 throws OverflowException once that passes 65535.
                packetWriter.writeBigEndianUInt16(Convert.ToUInt16(data.Length + 3));
                packetWriter.Write(data);
                m_iSize += data.Length + 3;
            }
            if (m_HeaderList.ContainsKey(Header.NAME))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.NAME];
                packetWriter.Write((Byte)Header.NAME);
                packetWriter.writeBigEndianUInt16(Convert.ToUInt16(data.Length + 3));
                packetWriter.Write(data);
                m_iSize += data.Length + 3;
            }
            if (m_HeaderList.ContainsKey(Header.LENGTH))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.LENGTH];
                // Counted as 5 bytes whatever data holds, so the caller must pass exactly four, as
                // FileBrowser does for the file size.
                packetWriter.Write((Byte)Header.LENGTH);
                packetWriter.Write(data);
                m_iSize += 5;
            }
            if (m_HeaderList.ContainsKey(Header.DATE))
            {
                // DATE, TARGET and TYPE are written as id then data with no length added, so data
                // must already hold any length field the header needs.
                Byte[] data = (Byte[])m_HeaderList[Header.DATE];
                packetWriter.Write((Byte)Header.DATE);
                packetWriter.Write(data);
                m_iSize += data.Length + 1;
            }
            if (m_HeaderList.ContainsKey(Header.BODY))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.BODY];
                packetWriter.Write((Byte)Header.BODY);
                packetWriter.writeBigEndianUInt16(Convert.ToUInt16(data.Length + 3));
                packetWriter.Write(data);
                m_iSize += data.Length + 3;
            }
            if (m_HeaderList.ContainsKey(Header.EOBODY))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.EOBODY];
                packetWriter.Write((Byte)Header.EOBODY);
                packetWriter.writeBigEndianUInt16(Convert.ToUInt16(data.Length + 3));
                packetWriter.Write(data);
                m_iSize += data.Length + 3;
            }
            if (m_HeaderList.ContainsKey(Header.TARGET))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.TARGET];
                packetWriter.Write((Byte)Header.TARGET);
                packetWriter.Write(data);
                m_iSize += data.Length + 1;
            }
            if (m_HeaderList.ContainsKey(Header.TYPE))
            {
                Byte[] data = (Byte[])m_HeaderList[Header.TYPE];
                packetWriter.Write((Byte)Header.TYPE);
                packetWriter.Write(data);
                m_iSize += data.Length + 1;
            }
             
            // Goes back past the code byte to write the total, which includes the three prefix
            // bytes.
            packetWriter.Seek(1, System.IO.SeekOrigin.Begin);
            packetWriter.writeBigEndianUInt16(Convert.ToUInt16(m_iSize));
            
            return ms.ToArray();
        }

        private void parse(System.IO.Stream input, int timeout)
        {
            BigEndianBinaryReader sr = null;
            try
            {
                sr = new BigEndianBinaryReader(input, timeout);

                m_status = (StatusCode)sr.ReadOneByte();

                // The length counts the code byte and itself, so 3 means a packet with no headers;
                // iLenRead starts at 3 for the same reason.
                UInt16 iMessageLen = sr.readBigEndianUInt16();
                Header b;
                Int64 iLenRead = 3;

                if (iMessageLen < 3)
                {
                    throw new ObexException(ErrorCode.BadRequest, "Invalid packet length.");
                }

                // Only successful responses carry headers to decode.
                if (m_status != StatusCode.OkFinal && m_status != StatusCode.ContinueFinal)
                {
                    // The rest is still read so that the next packet starts at its own code byte;
                    // the header list stays empty.
                    sr.ReadByteArray(iMessageLen - 3);
                    return;
                }
                
                // iLenRead tracks the bytes consumed; each case adds what it read, and
                // checkHeaderLength keeps that total within iMessageLen.
                while (iLenRead < iMessageLen)  // decode all headers contained in this packet
                {
                    UInt16 len;

                    b = (Header)sr.ReadOneByte();
                    
                    switch (b)
                    {
                        // DATE is checked and skipped, not stored.
                        case Header.DATE:
                        {
                            len = sr.readBigEndianUInt16();
                            checkHeaderLength(iLenRead, len, iMessageLen);
                            sr.ReadByteArray(len - 3);
                            iLenRead += len;
                            break;
                        }
                        // Both hold a four-byte value after the id, 5 bytes in all.
                        case Header.CONNID:
                        case Header.LENGTH:
                        {
                            checkHeaderLength(iLenRead, 5, iMessageLen);
                            byte[] data = sr.ReadByteArray(4);
                            AddHeader(b, data);
                            iLenRead += 5;
                            break;
                        }
                        case Header.BODY:
                        case Header.EOBODY:
                        case Header.WHO:
                        {
                            // Stored without the id and length. Example: a BODY whose length field
                            // is 103 yields 100 data bytes.
                            len = sr.readBigEndianUInt16();
                            checkHeaderLength(iLenRead, len, iMessageLen);
                            byte[] data = sr.ReadByteArray(len - 3);
                            AddHeader(b, data);
                            iLenRead += len;
                            break;
                        }
                        default:
                        {
                            // This id is counted as a single byte, with no length to read.
                            if ((int)b == 0xFF)
                            {
                                iLenRead++;
                                break;
                            }
                            // Any other id is taken to have a two-byte length; its contents are
                            // read and dropped.
                            UInt16 skip = sr.readBigEndianUInt16();
                            checkHeaderLength(iLenRead, skip, iMessageLen);
                            sr.ReadByteArray(skip - 3);
                            iLenRead += skip;
                            break;
                        }
                    }
                }
            }
            catch (ObexTimeoutException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rejects a length under 3, which would ask for a negative byte count, and a header
        /// running past the packet end. Example: iLenRead 10 and len 20 in a 25-byte packet gives
        /// 30 &gt; 25, so it throws.
        /// </summary>
        private static void checkHeaderLength(Int64 iLenRead, int len, UInt16 iMessageLen)
        {
            if (len < 3 || iLenRead + len > iMessageLen)
            {
                throw new ObexException(ErrorCode.BadRequest, "Invalid header length.");
            }
        }
	}
}

/*
 * Byte values of the OBEX wire format: header ids that ObexMsg keys on and parses, and the request
 * and response codes that each packet's first byte is cast to and from.
 */
namespace Privitix.Protocols.Obex
{
    /// <summary>
    /// Packet headers.
    /// </summary>
    internal enum Header
    {
        NAME = 0x01,
        TYPE = 0x42,
        LENGTH = 0xC3,
        TARGET = 0x46,
        BODY = 0x48,
        EOBODY = 0x49,
        WHO = 0x4A,
        CONNID = 0xCB,
        DATE = 0x44, 
        /// <summary>
        /// FLAGS, VERSION, MAXBUF and CONSTANTS only key fields that GetBytes writes raw, with no
        /// id byte; ALL lets RemoveHeader clear the whole list.
        /// </summary>
        FLAGS = 0x30,
        VERSION = 0x31,
        MAXBUF = 0x32,
        CONSTANTS = 0x33,
        ALL = 0x34
    }

    /// <summary>
    ///  Request, response types.
    /// </summary>
    internal enum StatusCode
    {
        Connect = 0x80,
        Disconnect = 0x81,
        SetPath = 0x85, 
        GetPath = 0x83, 
        Delete = 0x82,
        Put = 0x02,
        /// <summary>
        /// The high bit marks a final packet, as Put and PutFinal show; Delete shares 0x82 with
        /// PutFinal and GetPath shares 0x83 with GetFinal, so a cast byte can't tell them apart.
        /// </summary>
        PutFinal = 0x82,
        Get = 0x03,
        GetFinal = 0x83,
        OkFinal = 0xA0,
        ContinueFinal = 0x90,
        BadRequest = 0xC0,
        Unauthorized = 0xC1,
        Forbidden = 0xC3,
        Notfound = 0xC4,
        NotAllowed = 0xC5,
        NotAcceptable = 0xC6,
        Timeout = 0xC8,
        Conflict = 0xC9,
        PreconditionFailed = 0xCC,
        UnsupportedMediaType = 0xCF,
        InternalServerError = 0xD0,
        NotImplemented = 0xD1,
        ServiceUnavailable = 0xD3,
		Push = 0x10,
		CreateDirectory = 0x11,        
        Abort = 0xFF
    }
}

// Stand-in for the SOLLERA communications wrapper (SOLLERA_Comms_Wrapper.Comunications_Wrapper), an
// outside native library that is not served: the framing of the Aesthetix kernel link, with only
// the members the Aesthetix SDK calls. A frame is a KISS frame around a 32-byte header (length,
// source, target, sequence id, command, subtype, four reserved chars, laid out as the SDK's
// ROI_Packet struct reads them), the payload and a 4-byte CRC-32 of header and payload.
using System.Buffers.Binary;

namespace SOLLERA_Comms_Wrapper
{
    public static unsafe class Comunications_Wrapper
    {
        private const byte FrameEnd = 0xC0;
        private const byte FrameEscape = 0xDB;
        private const byte TransposedFrameEnd = 0xDC;
        private const byte TransposedFrameEscape = 0xDD;
        private const int KissBufferSize = 4097;
        private const int HeaderSize = 32;
        private const int CrcSize = 4;
        private const int PacketCrcOffset = 32;

        // Decoder state, kept between calls as bytes arrive one at a time.
        private static readonly byte[] _decoded = new byte[KissBufferSize - 1];
        private static int _decodedCount;
        private static int _frameLength;
        private static bool _inFrame;
        private static bool _escaped;

        public static int Get_Kiss_Buffer_Size() => KissBufferSize;

        /// <summary>
        /// Feeds received bytes to the decoder. Returns 0 while the frame is incomplete, -1 when the
        /// decoded buffer is full (its content is then written to data and the byte is not taken),
        /// and the whole frame's decoded length once it ends (the part not yet handed out is then
        /// written to data).
        /// </summary>
        public static int Decode_Message(byte* data, int length)
        {
            for (var i = 0; i < length; i++)
            {
                var value = data[i];
                if (value == FrameEnd)
                {
                    _escaped = false;
                    if (_inFrame && _frameLength > 0)
                    {
                        var frameLength = _frameLength;
                        new Span<byte>(_decoded, 0, _decodedCount).CopyTo(new Span<byte>(data, _decodedCount));
                        _decodedCount = 0;
                        _frameLength = 0;
                        return frameLength;
                    }
                    _inFrame = true;
                    continue;
                }
                if (!_inFrame)
                    continue;
                if (_decodedCount == _decoded.Length)
                {
                    _decoded.CopyTo(new Span<byte>(data, _decoded.Length));
                    _decodedCount = 0;
                    return -1;
                }
                if (_escaped)
                {
                    _escaped = false;
                    value = value == TransposedFrameEnd ? FrameEnd : value == TransposedFrameEscape ? FrameEscape : value;
                }
                else if (value == FrameEscape)
                {
                    _escaped = true;
                    continue;
                }
                _decoded[_decodedCount++] = value;
                _frameLength++;
            }
            return 0;
        }

        /// <summary>
        /// Reads the header and the CRC of a decoded frame of the given size into the packet.
        /// </summary>
        public static void Parse_TCP_IP_Commands(byte* data, int ipAddress, void* packet, int size)
        {
            var frame = new ReadOnlySpan<byte>(data, size);
            var target = new Span<byte>(packet, PacketCrcOffset + CrcSize);
            frame[..HeaderSize].CopyTo(target);
            frame[^CrcSize..].CopyTo(target[PacketCrcOffset..]);
        }

        /// <summary>
        /// Frames the payload at the start of data, in place: data must have room for the header,
        /// the CRC, the frame ends and the escapes. Returns the length of the frame.
        /// </summary>
        public static int Generate_Command(int sourceAddress, int targetAddress, int command, int subtype, byte* data, int length)
        {
            var packet = new byte[HeaderSize + length + CrcSize];
            var header = packet.AsSpan();
            BinaryPrimitives.WriteUInt32LittleEndian(header, (uint)length);
            BinaryPrimitives.WriteInt32LittleEndian(header[4..], sourceAddress);
            BinaryPrimitives.WriteInt32LittleEndian(header[8..], targetAddress);
            BinaryPrimitives.WriteInt32LittleEndian(header[16..], command);
            BinaryPrimitives.WriteInt32LittleEndian(header[20..], subtype);
            new ReadOnlySpan<byte>(data, length).CopyTo(header[HeaderSize..]);
            BinaryPrimitives.WriteUInt32LittleEndian(header[(HeaderSize + length)..], Crc32(packet.AsSpan(0, HeaderSize + length)));

            var frameLength = 0;
            data[frameLength++] = FrameEnd;
            foreach (var value in packet)
            {
                if (value == FrameEnd || value == FrameEscape)
                {
                    data[frameLength++] = FrameEscape;
                    data[frameLength++] = value == FrameEnd ? TransposedFrameEnd : TransposedFrameEscape;
                }
                else
                {
                    data[frameLength++] = value;
                }
            }
            data[frameLength++] = FrameEnd;
            return frameLength;
        }

        private static uint Crc32(ReadOnlySpan<byte> bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var value in bytes)
            {
                crc ^= value;
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;

namespace NetworkAttack.Dll
{
    public class Sniffer
    {
        // Value of the protocol byte of the IP header
        public enum Protocol
        {
            TCP = 6
        }

        public class IPHeader
        {
            public Protocol ProtocolType { get; }
            public IPAddress SourceAddress { get; }
            public IPAddress DestinationAddress { get; }
            public ushort MessageLength { get; }  // Total length less the header length
            public byte[] Data { get; }  // The bytes after the IP header

            public IPHeader(byte[] buffer, int received)
            {
                int headerLength = (buffer[0] & 0x0F) * 4;
                int totalLength = (buffer[2] << 8) | buffer[3];

                ProtocolType = (Protocol)buffer[9];
                SourceAddress = new IPAddress(new ReadOnlySpan<byte>(buffer, 12, 4));
                DestinationAddress = new IPAddress(new ReadOnlySpan<byte>(buffer, 16, 4));
                MessageLength = (ushort)(totalLength - headerLength);

                // Only what was received can be copied
                Data = new byte[MessageLength];
                Array.Copy(buffer, headerLength, Data, 0, Math.Max(0, Math.Min(MessageLength, received - headerLength)));
            }
        }

        public class TCPHeader
        {
            private static readonly string[] flagNames = { "FIN", "SYN", "RST", "PSH", "ACK", "URG", "ECE", "CWR" };

            public string SourcePort { get; }
            public string DestinationPort { get; }
            public string Flags { get; }  // e.g. "0x12 (SYN, ACK)"

            public TCPHeader(byte[] buffer, int received)
            {
                SourcePort = ((buffer[0] << 8) | buffer[1]).ToString();
                DestinationPort = ((buffer[2] << 8) | buffer[3]).ToString();

                byte flags = buffer[13];
                List<string> names = new List<string>();
                for (int i = 0; i < flagNames.Length; i++)
                {
                    if ((flags & (1 << i)) != 0)
                        names.Add(flagNames[i]);
                }
                Flags = "0x" + flags.ToString("X2") + " (" + string.Join(", ", names) + ")";
            }
        }
    }
}

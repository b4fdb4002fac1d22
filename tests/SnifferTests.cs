using System.Net;
using NetworkAttack.Dll;
using Xunit;

namespace NetworkAttack.VirtualServer.Tests
{
    public class SnifferTests
    {
        // An IPv4 packet 10.0.0.1:50000 -> 127.0.0.2:8126 with a bare TCP header
        private static Sniffer.IPHeader Packet(byte flags)
        {
            byte[] packet = new byte[40];
            packet[0] = 0x45; packet[3] = 40; packet[9] = 6;
            new byte[] { 10, 0, 0, 1, 127, 0, 0, 2, 0xC3, 0x50, 0x1F, 0xBE }.CopyTo(packet, 12);
            packet[32] = 0x50; packet[33] = flags;
            return new Sniffer.IPHeader(packet, 40);
        }

        [Fact]
        public void ReadsSynAndSynAckPackets()
        {
            Sniffer.IPHeader ipHeader = Packet(0x02);
            Assert.Equal(Sniffer.Protocol.TCP, ipHeader.ProtocolType);
            Assert.Equal(IPAddress.Parse("10.0.0.1"), ipHeader.SourceAddress);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), ipHeader.DestinationAddress);
            Assert.Equal(20, ipHeader.MessageLength);

            Sniffer.TCPHeader tcpHeader = new Sniffer.TCPHeader(ipHeader.Data, ipHeader.MessageLength);
            Assert.Equal("50000", tcpHeader.SourcePort);
            Assert.Equal("8126", tcpHeader.DestinationPort);
            Assert.Equal("0x02 (SYN)", tcpHeader.Flags);

            ipHeader = Packet(0x12);
            Assert.Equal("0x12 (SYN, ACK)", new Sniffer.TCPHeader(ipHeader.Data, ipHeader.MessageLength).Flags);
        }
    }
}

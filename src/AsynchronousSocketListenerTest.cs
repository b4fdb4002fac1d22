using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Linq;
using NetworkAttack.Dll;
using System.Net.NetworkInformation;

namespace NetworkAttack.VirtualServer
{
    public class StateObject
    {
        // Client  socket.
        public Socket workSocket = null;
        // Size of receive buffer.
        public const int BufferSize = 1024;
        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public System.Text.StringBuilder sb = new System.Text.StringBuilder();
    }

    public class AsynchronousSocketListenerTest
    {
        public static byte[] byteData = new byte[4096];
        public static Socket mainSocket;
        public static Socket listener;
        public static DataTable clientList = new DataTable();
        public static int threshold = 0;  // An exceeded number of connections per unit of time not accepted
        public static string serverIpAddress = "";  // The IP address of the server
        public static int serverPort = 0;  // server port
        // Specify which next machine you want to connect there
        public static string reelServerIpAddress = "";
        public static int reelServerPort = 0;

        public static void StartListening(int thresholdValue, int serverPortValue, string reelServerIpAddressValue, int reelServerPortValue)
        {
            clientList.Rows.Clear();
            clientList.Columns.Clear();
            clientList.Columns.Add("Time");
            clientList.Columns.Add("IpAddress");
            clientList.Columns.Add("Port");

            threshold = thresholdValue;
            IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress ipAddress = ipHostEntry.AddressList[1];
            serverIpAddress = ipAddress.ToString();
            serverPort = serverPortValue;
            reelServerIpAddress = reelServerIpAddressValue;
            reelServerPort = reelServerPortValue;

            mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, OperatingSystem.IsWindows() ? ProtocolType.IP : ProtocolType.Tcp);  // Linux sees every TCP packet through a raw TCP socket
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            //Bind to local IP Address...
            listener.Bind(new IPEndPoint(IPAddress.Parse(serverIpAddress), Convert.ToInt32(serverPort)));
            listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            //Start listening...
            listener.Listen(10);

            //<<<<<<<<<<<<<<<<<<<<<<<<Started the Socket that will read all packets
            //Bind to local IP Address...
            mainSocket.Bind(new IPEndPoint(IPAddress.Parse(serverIpAddress), serverPort));
            //Set the socket  options...
            mainSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AcceptConnection, true);

            byte[] byTrue = new byte[4] { 1, 0, 0, 0 };
            byte[] byOut = new byte[4] { 1, 0, 0, 0 }; //Capture outgoing packets

            //Socket.IOControl is analogous to the WSAIoctl method of Winsock 2
            // http://msdn2.microsoft.com/en-us/library/system.net.sockets.socket.ioctl.aspx
            if (OperatingSystem.IsWindows())
                mainSocket.IOControl(IOControlCode.ReceiveAll, byTrue, byOut);
            //<<<<<<<<<<Started the Socket that will read all packets

            //Start receiving...           
            mainSocket.BeginReceive(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(OnReceive), null);
            
            Console.Read();
            Console.WriteLine(DateTime.Now + " - Program End");
        }

        public static void OnReceive(IAsyncResult ar)
        {
            try
            {
                int nReceived = mainSocket.EndReceive(ar);

                //Analyze the bytes received...
                ParseData(byteData, nReceived);

                //Another call to BeginReceive so that we continue to receive the incoming packets
                byteData = new byte[4096];
                mainSocket.BeginReceive(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(OnReceive), null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public static void ParseData(byte[] byteData, int nReceived)
        {
            Sniffer.IPHeader ipHeader = new Sniffer.IPHeader(byteData, nReceived);
            switch (ipHeader.ProtocolType)
            {
                case Sniffer.Protocol.TCP:
                    Sniffer.TCPHeader tcpHeader = new Sniffer.TCPHeader(ipHeader.Data, (int)ipHeader.MessageLength);
                    if (ipHeader.DestinationAddress.ToString() == serverIpAddress && tcpHeader.DestinationPort == serverPort.ToString() && tcpHeader.Flags == "0x02 (SYN)")
                    {
                        lock (clientList)
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.WriteLine("{1} - Client Count : {0}", (clientList.Rows.Count + 1).ToString(), DateTime.Now);
                            if (clientList.Select("IpAddress = '" + ipHeader.SourceAddress.ToString().Split(':')[0] + "'").Count() >= threshold)  // Eþik deðeri belirleme
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("{2} - [{0}:{1}]] - REJECTED (Threshold)", ipHeader.SourceAddress.ToString(), tcpHeader.SourcePort.ToString(), DateTime.Now);
                            }
                            else
                            if (Functions.ConnectionCheck_db(ipHeader.SourceAddress.ToString().Split(':')[0], serverPort) == false)     // Kýsa dönemde paketleri analiz etmek yerine geçmiþ atak verisi tutularak analiz yaptýrýlýyor  (ATAK HAFIZASI)
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("{2} - [{0}:{1}]] - REJECTED (Historical Data)", ipHeader.SourceAddress.ToString(), tcpHeader.SourcePort.ToString(), DateTime.Now);
                            }
                            else
                            {
                                Functions.InsertLog_db(ipHeader.SourceAddress.ToString().Split(':')[0], serverPort);

                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("{4} - [{0}:{1}]->[{2}:{3}] - ACCEPTED", ipHeader.SourceAddress.ToString(), tcpHeader.SourcePort.ToString(), ipHeader.DestinationAddress.ToString(), tcpHeader.DestinationPort.ToString(), DateTime.Now);

                                clientList.Rows.Add();
                                clientList.Rows[clientList.Rows.Count - 1][0] = DateTime.Now;
                                clientList.Rows[clientList.Rows.Count - 1][1] = ipHeader.SourceAddress.ToString();
                                clientList.Rows[clientList.Rows.Count - 1][2] = tcpHeader.SourcePort;
                                Functions.SocketConnectClose(reelServerIpAddress, reelServerPort);

                                DeleteClient dLIandClientIpAddressT = new DeleteClient(clientList, ipHeader.SourceAddress.ToString(), tcpHeader.SourcePort);
                                new Thread(dLIandClientIpAddressT.Delete).Start();
                            }
                        }
                    }
                    break;
            }
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using NetworkAttack.Dll;
using Xunit;

namespace NetworkAttack.VirtualServer.Tests
{
    public class FunctionsTests
    {
        [Fact]
        public void ConnectionCheckCountsThisAddressAndPortInTheWindow()
        {
            Functions.connectionString = "Data Source=" + Path.Combine(Directory.CreateTempSubdirectory().FullName, "NetworkAttack.db");
            Functions.historyLimit = 2;
            Functions.InsertLog_db("10.0.0.1", 80);
            Functions.InsertLog_db("10.0.0.2", 80);
            Functions.InsertLog_db("10.0.0.1", 81);
            using (SqliteConnection connection = new SqliteConnection(Functions.connectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "INSERT INTO Log SELECT datetime('now', '-2 minutes'), IpAddress, Port FROM Log";  // out of the window
                command.ExecuteNonQuery();
            }
            Assert.True(Functions.ConnectionCheck_db("10.0.0.1", 80));

            Functions.InsertLog_db("10.0.0.1", 80);
            Assert.False(Functions.ConnectionCheck_db("10.0.0.1", 80));
            Assert.True(Functions.ConnectionCheck_db("10.0.0.2", 80));
            Functions.historyLimit = 100;
        }

        [Fact]
        public void SocketConnectCloseReachesTheServerOrPrintsTheFailure()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            Functions.SocketConnectClose("127.0.0.1", port);
            Assert.True(server.Pending());
            server.Stop();

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Functions.SocketConnectClose("127.0.0.1", port);
            Console.SetOut(console);
            Assert.NotEmpty(output.ToString());
        }
    }
}

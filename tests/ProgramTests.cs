using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;
using NetworkAttack.Dll;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetworkAttack.VirtualServer.Tests
{
    // Runs the built program as root in the README's network namespace, where the host's second address is 127.0.0.2;
    // a TcpListener on 127.0.0.1 stands for the real server
    public class ProgramTests : IDisposable
    {
        private readonly string directory = Directory.CreateTempSubdirectory().FullName;
        private readonly TcpListener reelServer = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> lines = new List<string>();
        private Process program;

        private void Start(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", new[] { typeof(Functions).Assembly.Location }.Concat(args)) { WorkingDirectory = directory, RedirectStandardInput = true, RedirectStandardOutput = true };
            program = Process.Start(info);
            program.OutputDataReceived += (sender, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
            program.BeginOutputReadLine();
        }

        private void StartServer(int serverPort)
        {
            reelServer.Start();
            Start(serverPort.ToString(), "2", "127.0.0.1", ((IPEndPoint)reelServer.LocalEndpoint).Port.ToString());
            WaitFor("Virtual Server Program Start");
            Thread.Sleep(1000);
        }

        // Connects from the given address and returns the client's port
        private static string Connect(int serverPort, string from = "127.0.0.1")
        {
            using (TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
            {
                client.Connect("127.0.0.2", serverPort);
                return ((IPEndPoint)client.Client.LocalEndPoint).Port.ToString();
            }
        }

        private void WaitFor(string text, int seconds = 5)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
                lock (lines)
                    if (lines.Any(l => l.Contains(text)))
                        return;
            throw new Exception("No \"" + text + "\" in:\n" + string.Join("\n", lines));
        }

        // Counts the connections that come within half a second of each other
        private int ReelServerConnections()
        {
            int count = 0;
            for (; reelServer.Server.Poll(500000, SelectMode.SelectRead); count++)
                reelServer.AcceptTcpClient().Dispose();
            return count;
        }

        private List<string> LogRows()
        {
            List<string> rows = new List<string>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(directory, "NetworkAttack.db")))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT IpAddress, Port FROM Log";
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader.GetString(0) + ":" + reader.GetInt32(1));
            }
            return rows;
        }

        public void Dispose()
        {
            if (!program.HasExited)
                program.Kill();
            reelServer.Stop();
        }

        [Fact]
        public void OtherThanFourArgumentsPrintsUsage()
        {
            Start("8126", "2", "127.0.0.1");
            program.WaitForExit();
            Assert.Equal(new[] { "Usage : Program ServerPort AttackThreshold ReelServerIpAddress ReelServerPort" }, lines);
        }

        [Fact]
        public void StartsListenerAndCaptureThenEnterEnds()
        {
            StartServer(8126);
            Connect(8126);
            Assert.Contains(" 0200007F:0006 ", File.ReadAllText("/proc/net/raw"));  // raw TCP socket on 127.0.0.2
            program.StandardInput.WriteLine();
            WaitFor("Program End");
        }

        [Fact]
        public void AcceptsClientLogsItAndHandsItOn()
        {
            StartServer(8127);
            string port = Connect(8127);
            WaitFor("Client Count : 1");
            WaitFor("[127.0.0.1:" + port + "]->[127.0.0.2:8127] - ACCEPTED");
            Assert.Equal(new[] { "127.0.0.1:8127" }, LogRows());
            Assert.Equal(1, ReelServerConnections());
        }

        [Fact]
        public void RejectsClientsOverTheThreshold()
        {
            StartServer(8128);
            Connect(8128);
            Connect(8128);
            WaitFor("[127.0.0.1:" + Connect(8128) + "]] - REJECTED (Threshold)");
            Assert.Equal(2, LogRows().Count);
            Assert.Equal(2, ReelServerConnections());
        }

        [Fact]
        public void RejectsClientsInTheAttackMemory()
        {
            Functions.connectionString = "Data Source=" + Path.Combine(directory, "NetworkAttack.db");
            for (int i = 0; i < 100; i++)  // the program's historyLimit
                Functions.InsertLog_db("127.0.0.1", 8129);
            StartServer(8129);
            WaitFor("[127.0.0.1:" + Connect(8129) + "]] - REJECTED (Historical Data)");
            Assert.Equal(0, ReelServerConnections());
        }

        [Fact]
        public void RemovesEveryAcceptedClient()
        {
            StartServer(8130);
            string port1 = Connect(8130);
            string port2 = Connect(8130, "127.0.0.3");
            WaitFor("[127.0.0.1:" + port1 + "] - REMOVED", 7);
            WaitFor("[127.0.0.3:" + port2 + "] - REMOVED", 7);
            WaitFor("Client Count : 0");
        }
    }
}

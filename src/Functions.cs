using System;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace NetworkAttack.Dll
{
    public class Functions
    {
        public static string connectionString = "Data Source=NetworkAttack.db";  // The attack memory
        public static int historyLimit = 100;  // Connections of one IP address to one port not accepted in historyMinutes
        public static int historyMinutes = 1;

        // Opens the database, creating the Log table when it is missing, and makes a command on the rows of this IP address and port
        private static SqliteCommand LogCommand(SqliteConnection connection, string commandText, string ipAddress, int port)
        {
            connection.Open();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE IF NOT EXISTS Log (Time TEXT, IpAddress TEXT, Port INTEGER)";
            command.ExecuteNonQuery();
            command.CommandText = commandText;
            command.Parameters.AddWithValue("$ipAddress", ipAddress);
            command.Parameters.AddWithValue("$port", port);
            return command;
        }

        // False when the log holds historyLimit or more connections of this IP address to this port in the last historyMinutes minutes
        public static bool ConnectionCheck_db(string ipAddress, int port)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                SqliteCommand command = LogCommand(connection, "SELECT COUNT(*) FROM Log WHERE IpAddress = $ipAddress AND Port = $port AND Time >= datetime('now', $period)", ipAddress, port);
                command.Parameters.AddWithValue("$period", "-" + historyMinutes + " minutes");
                return Convert.ToInt32(command.ExecuteScalar()) < historyLimit;
            }
        }

        public static void InsertLog_db(string ipAddress, int port)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                LogCommand(connection, "INSERT INTO Log (Time, IpAddress, Port) VALUES (datetime('now'), $ipAddress, $port)", ipAddress, port).ExecuteNonQuery();
            }
        }

        // Opens a connection to the real server and closes it
        public static void SocketConnectClose(string ipAddress, int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(ipAddress, port);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}

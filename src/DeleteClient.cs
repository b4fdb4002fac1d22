using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;


namespace NetworkAttack.VirtualServer
{
    public class DeleteClient
    {
        public static DataTable clientList = new DataTable();
        public string clientIpAddress = "";
        public string port = "";

        public DeleteClient(DataTable clientListT, string clientIpAddressT, string portT)
        {
            clientList = clientListT;
            clientIpAddress = clientIpAddressT;
            port = portT;
        }


        public void Delete()
        {
            try
            {
                string clientIpAddress2 = clientIpAddress;
                string port2 = port;

                Random rnd = new Random();
                Thread.Sleep(rnd.Next(2000, 5000));

                DeleteClientFromActiveList(clientIpAddress2, port2);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private static void DeleteClientFromActiveList(string ipAddressTemp, string portTemp)
        {
            DataRow[] drs;
            lock (clientList)
            {
                drs = clientList.Select("IpAddress = '" + ipAddressTemp +  "' AND Port = '" + portTemp + "'");

                foreach (DataRow r in drs)
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("{2} - [{0}:{1}] - REMOVED", ipAddressTemp, portTemp, DateTime.Now);

                    clientList.Rows.Remove(r);

                    Console.ForegroundColor = ConsoleColor.White;
                    Console.WriteLine("{1} - Client Count : {0}", clientList.Rows.Count.ToString(), DateTime.Now);
                }
            }
        }
    }

}

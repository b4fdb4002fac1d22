using System;

namespace NetworkAttack.VirtualServer
{
    // NetworkAttack.VirtualServer.exe "8126" "20" "127.0.0.1" "8125"
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 4)
                Console.WriteLine("Usage : Program ServerPort AttackThreshold ReelServerIpAddress ReelServerPort");
            else
            {
                Console.Title = "Virtual Server";
                Console.WriteLine(DateTime.Now + " - Virtual Server Program Start");

                AsynchronousSocketListenerTest.StartListening(Convert.ToInt32(args[1]), Convert.ToInt32(args[0]), args[2].ToString(), Convert.ToInt32(args[3])); // Dinleme iþlemlerine baþla
            }
        }

    }
}

// Stand-in for the game server: the console program. Settings: --address ADDRESS (127.0.0.1 by
// default), --version VERSION (the version the server list names, 1.0 by default),
// --shop-status STATUS (open by default), --bet-seconds N (10 by default).
using System;
using System.Threading;

namespace GameServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string address = "127.0.0.1";
            for (int i = 0; i + 1 < args.Length; i += 2)
                if (args[i] == "--address") address = args[i + 1];
            var server = new GameServer(address);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--version") server.Version = args[i + 1];
                else if (args[i] == "--shop-status") server.ShopStatus = args[i + 1];
                else if (args[i] == "--bet-seconds") server.BetSeconds = int.Parse(args[i + 1]);
            }
            server.Start();
            Console.WriteLine("server stand-in on ws://" + address + ":" + GameServer.Port);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.WaitOne();
            server.Stop();
        }
    }
}

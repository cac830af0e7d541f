// Starts the web API stand-in (see Server.cs): ApiServer.exe <port> [name:password[:trial] ...]
using System;
using System.IO;

namespace ApiServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var server = new Server(int.Parse(args[0]), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            for (int i = 1; i < args.Length; i++)
            {
                bool trial = args[i].EndsWith(":trial");
                var account = (trial ? args[i].Substring(0, args[i].Length - 6) : args[i]).Split(new[] { ':' }, 2);
                server.AddAccount(account[0], account[1], trial);
            }
            server.Start();
            Console.WriteLine("API stand-in on http://127.0.0.1:{0}/ - Enter ends it", args[0]);
            Console.ReadLine();
            server.Stop();
        }
    }
}

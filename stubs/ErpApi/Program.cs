// Stand-in for the ERP server's print API: starts ErpApiServer with the store named on the command line.
using System;
using System.Threading;

namespace ErpApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("uso: ErpApi.exe <store.json>");
                return;
            }

            var server = new ErpApiServer(args[0]);
            server.Start();
            Console.WriteLine("ERP API (substituto) ouvindo; Ctrl+C encerra.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

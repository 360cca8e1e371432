// Stands in for the secure-mail service: starts FennedorService on the loopback URL given first.
// Further arguments name the versions on the update channels: channel/productCode=version[,installerSource]
using System;
using System.Linq;
using System.Threading;

namespace FennedorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: FennedorServer.exe http://127.0.0.1:PORT/ [channel/product=version[,installerSource] ...]");
                return 2;
            }
            var versions = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => a[1]);
            var service = new FennedorService(versions);
            service.Start(args[0]);
            Console.WriteLine("FennedorServer listening on " + service.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

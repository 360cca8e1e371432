// Stands in for the FENNEDOR desktop application: starts FennedorDesktopService on a loopback URL.
// Arguments: URL SERVICE_URL USERNAME PASSWORD [SERVICE_DOMAIN]; without arguments (started by the
// add-in from its DesktopApplicationPath setting) they are read from FennedorDesktop.json beside
// the program: {"Url", "ServiceUrl", "Username", "Password", "ServiceDomain"}.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace FennedorDesktop
{
    public static class Program
    {
        private class Options
        {
            public string Url, ServiceUrl, Username, Password, ServiceDomain;
        }

        public static int Main(string[] args)
        {
            var configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FennedorDesktop.json");
            Options options;
            if (args.Length >= 4)
                options = new Options { Url = args[0], ServiceUrl = args[1], Username = args[2], Password = args[3], ServiceDomain = args.Length > 4 ? args[4] : null };
            else if (File.Exists(configFile))
                options = JsonConvert.DeserializeObject<Options>(File.ReadAllText(configFile));
            else
            {
                Console.Error.WriteLine("usage: FennedorDesktop.exe http://127.0.0.1:PORT/ SERVICE_URL USERNAME PASSWORD [SERVICE_DOMAIN]");
                Console.Error.WriteLine("   or: FennedorDesktop.exe with " + configFile);
                return 2;
            }

            var service = new FennedorDesktopService();
            try
            {
                service.Start(options.Url, options.ServiceUrl, options.Username, options.Password, options.ServiceDomain);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("FennedorDesktop: " + ex.Message);
                return 1;
            }
            Console.WriteLine($"FennedorDesktop listening on {service.Url} as {options.Username}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

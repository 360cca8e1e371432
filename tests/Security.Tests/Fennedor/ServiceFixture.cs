using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Fennedor.Client;
using FennedorServer;

namespace Security.Tests.Fennedor
{
    /// <summary>The service stand-in on a free loopback port, and accounts made through the client's registration calls.</summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string Password = "correct horse bättery";
        public const string Product = "TEST_PRODUCT";
        public readonly string Url;
        public readonly FennedorService Service;
        private readonly Lazy<ReddcryptClient> _alice, _bob;

        public ServiceFixture()
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            Service = new FennedorService(new Dictionary<string, string> { { "stable/" + Product, "2.1.0," + Url + "installer" } });
            Service.Start(Url);
            _alice = new Lazy<ReddcryptClient>(() => NewAccount("alice"));
            _bob = new Lazy<ReddcryptClient>(() => NewAccount("bob"));
        }

        public ReddcryptClient Alice => _alice.Value;
        public ReddcryptClient Bob => _bob.Value;

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Verifier(RegisterAddressResponse registration) => registration.RegistrationToken + ":" + registration.RegistrationPin;

        /// <summary>Registers name@example.org, creates the account with its keys and signs it in.</summary>
        public ReddcryptClient NewAccount(string name, bool signIn = true)
        {
            var address = name + "@example.org";
            var client = new ReddcryptClient(Url, address);
            var registration = client.RegisterAccount(address);
            client.CreateAccount(address, Password, Verifier(registration));
            if (signIn)
                client.Authenticate(address, Password);
            return client;
        }

        public void Dispose() => Service.Stop();
    }
}

using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using TalteLio.Services;
using TalteLio.WebApi;
using Xunit;

namespace TalteLio.Tests
{
    /// <summary>
    /// The web API stand-in, started once on a free loopback port, and a Proxy signed in through
    /// NativeClientAuthenticator that reaches it through the webApiUrl setting.
    /// </summary>
    public sealed class WebApiFixture : IDisposable
    {
        public WebApiFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new WebApiServer();
            Server.Start("http://127.0.0.1:" + port + "/");
            SetAppSetting("webApiUrl", "http://127.0.0.1:" + port);
            Proxy = new Proxy(new NativeClientAuthenticator());
        }

        public WebApiServer Server { get; }
        public Proxy Proxy { get; }

        public void Dispose() => Server.Stop();

        /// <summary>
        /// Proxy reads webApiUrl in its constructor. Mono builds appSettings anew on each read from
        /// the configuration it holds; .NET keeps one read-only collection.
        /// </summary>
        private static void SetAppSetting(string key, string value)
        {
            var settings = ConfigurationManager.AppSettings;
            var system = typeof(ConfigurationManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .First(f => f.FieldType == typeof(IInternalConfigSystem)).GetValue(null);
            if (system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(system) is Configuration held)
            {
                held.AppSettings.Settings.Remove(key);
                held.AppSettings.Settings.Add(key, value);
                return;
            }
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
        }
    }

    [CollectionDefinition("WebApi")]
    public class WebApiCollection : ICollectionFixture<WebApiFixture> { }
}

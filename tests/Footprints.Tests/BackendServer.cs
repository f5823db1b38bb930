using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Footprints.Core.API;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>
    /// Runs the backend replacement (stubs/Backend) in this process on a free loopback port, points
    /// the app's REST clients at it, and stops it when the tests that share it are done.
    /// </summary>
    public sealed class BackendServer : IDisposable, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly IDisposable _listening;
        IHost _host;

        public BackendServer()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();

            // The host that the backend's top-level program builds is announced on this listener.
            _listening = DiagnosticListener.AllListeners.Subscribe(this);
            Exception failed = null;
            new Thread(() =>
            {
                try { typeof(Footprints.Backend.State).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--urls", url } }); }
                catch (Exception e) { failed = e; }
            }) { IsBackground = true }.Start();

            using (var client = new HttpClient())
                for (var wait = 0; ; wait += 100)
                {
                    if (failed != null)
                        throw failed;
                    try
                    {
                        client.GetAsync(url + "v2/lookup").Result.EnsureSuccessStatusCode();
                        break;
                    }
                    catch (Exception) when (wait < 30000)
                    {
                        Thread.Sleep(100);
                    }
                }
            ApiConfig.BaseUrl = url;
        }

        public void Dispose()
        {
            _host?.StopAsync().Wait();
            _listening.Dispose();
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "Microsoft.Extensions.Hosting")
                listener.Subscribe(this);
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "HostBuilt")
                _host = (IHost)e.Value;
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}

namespace Footprints.Tests
{
    /// <summary>
    /// One backend for all tests: ApiConfig.BaseUrl is a single static setting, so the tests that
    /// use it run one at a time.
    /// </summary>
    [CollectionDefinition("Backend")]
    public class BackendCollection : ICollectionFixture<BackendServer>
    {
    }
}

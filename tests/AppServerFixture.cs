/*
 * Starts the test server from stubs/AppServer as a mono child process and blocks until it prints
 * its "listening" line. Every line the process writes is queued in Output, so tests can check what
 * the server printed. Port is fixed for the fixture's lifetime, so Stop followed by Start brings
 * the server back at the same address that existing clients already use.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KAcPaescBD.Tests
{
    /// <summary>Runs the stand-in server from stubs/AppServer under mono on a free port.</summary>
    public sealed class AppServerFixture : IDisposable
    {
        private Process server;
        public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();
        public string Port { get; } = FreePort();

        public AppServerFixture()
        {
            Start();
        }

        public static string FreePort()
        {
            // Port 0 lets the operating system pick a free port; the listener is stopped again so
            // the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Start()
        {
            var ready = new ManualResetEventSlim();
            // The test's output folder is tests/bin/<configuration>/net10.0; the stand-in is built beside it.
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            // Four levels up from net10.0 (through Debug, bin and tests) is the folder that holds
            // stubs, so the path ends in stubs/AppServer/bin/Debug/net48/AppServer.exe.
            var exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/AppServer/bin", configuration, "net48/AppServer.exe"));
            server = new Process { StartInfo = new ProcessStartInfo("mono", exe + " " + Port) { RedirectStandardOutput = true } };
            server.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                Output.Enqueue(e.Data);
                if (e.Data.StartsWith("listening")) ready.Set();
            };
            server.Start();
            server.BeginOutputReadLine();
            // If no "listening" line arrives within 60 seconds, Start throws instead of letting
            // tests run against a server that is not there.
            if (!ready.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("the stand-in server did not start");
        }

        public void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

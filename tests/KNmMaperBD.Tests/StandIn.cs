using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmMaperBD.Tests
{
    /// <summary>
    /// The built stand-in application server, run with mono on a free loopback port.
    /// </summary>
    public class StandIn : IDisposable
    {
        private Process process;

        public string Port { get; private set; }

        public StandIn()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            this.Start();
        }

        public void Start()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the test output folder to the folder holding KNmMaperBD.sln, because
            // the server path below is relative to it.
            while (!File.Exists(Path.Combine(root, "KNmMaperBD.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(root, "stubs/AppServer/bin/Debug/net48/AppServer.exe") + " " + this.Port);
            info.RedirectStandardOutput = true;
            this.process = Process.Start(info);
            // The stand-in prints one line once it listens.
            this.process.StandardOutput.ReadLine();
        }

        public void Stop()
        {
            this.process.Kill();
            this.process.WaitForExit();
        }

        public void Dispose()
        {
            this.Stop();
        }
    }
}

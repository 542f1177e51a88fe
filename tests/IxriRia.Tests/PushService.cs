/*
 * Test fixture that walks up from the build output directory to the folder holding the stub
 * script, reserves a free port, starts the script under python3, waits until the port accepts
 * connections, and then publishes the base URL through IXRIRIA_API_URL; Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IxriRia.Tests
{
    /// <summary>
    /// Starts stubs/push_service.py on a free loopback port and points CoreApi at it.
    /// </summary>
    public class PushService : IDisposable
    {
        public Process process;
        public PushService()
        {
            String root = AppContext.BaseDirectory;
            // If no parent folder has the script, GetDirectoryName ends up returning null and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "stubs", "push_service.py")))
            {
                root = Path.GetDirectoryName(root);
            }
            // Port 0 lets the OS choose a free port; the listener is stopped so the stub can bind
            // to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.process = Process.Start("python3", Path.Combine(root, "stubs", "push_service.py") + " " + port);
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
            Environment.SetEnvironmentVariable("IXRIRIA_API_URL", "http://127.0.0.1:" + port + "/");
        }
        public void Dispose()
        {
            process.Kill();
        }
    }
}

/*
 * The constructor runs in a set order: pick a port, set up the registry sandbox, write tHttp,
 * start python3, then poll the port until it accepts. Tests that need no running server call
 * FreePort and SetServer on their own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;

namespace Tests.HTTP_LIB
{
    /// <summary>
    /// Serves stubs/server with python's http.server on a free local port and points the registry
    /// value tHttp at it; Dispose stops the server.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public readonly string Root;
        public readonly int Port;
        private readonly Process server;

        public StandInServer([CallerFilePath] string source = "")
        {
            // This file is tests/HTTP_LIB/StandInServer.cs in the repository.
            Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "stubs", "server"));
            Port = FreePort();

            Sandbox.UseRegistry();
            SetServer("http://127.0.0.1:" + Port + "/FileList/Swhttp/LiveUpdate4/");
            server = Process.Start(new ProcessStartInfo("python3",
                "-m http.server --bind 127.0.0.1 " + Port + " --directory \"" + Root + "\"") { UseShellExecute = false, RedirectStandardError = true });
            // The port is polled up to 100 times, 100 ms apart, about ten seconds in all. If the
            // server never answers, the constructor still returns and the tests fail on their
            // requests.
            for (int i = 0; i < 100 && !Answers(Port); i++)
                Thread.Sleep(100);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void SetServer(string url)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Gigabyte\AppCenter"))
                key.SetValue("tHttp", url);
        }

        private static bool Answers(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // The process is killed only if it is still running, then waited on so it has fully
            // ended before the next server starts.
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit();
        }
    }
}

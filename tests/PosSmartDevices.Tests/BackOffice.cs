using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// The back-office stand-in (stubs/BackOffice, built by the solution) run as a process on
    /// 127.0.0.1 with a free port and a seed file (the tests' own seed.json by default); stopped
    /// when disposed.
    /// </summary>
    public sealed class BackOffice : IDisposable
    {
        private readonly Process process;

        public int Port { get; }

        public BackOffice(string seed = null)
        {
            HttpRequests.Watch();
            // The test runs from tests/PosSmartDevices.Tests/bin/<configuration>/net10.0.
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string root = Path.GetFullPath(Path.Combine(output.FullName, "..", "..", "..", "..", ".."));
            string dll = Path.Combine(root, "stubs", "BackOffice", "bin", output.Parent.Name, output.Name, "BackOffice.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string arg in new[] { dll, "--port", "0", "--seed", seed ?? Path.Combine(AppContext.BaseDirectory, "seed.json") })
                start.ArgumentList.Add(arg);
            process = Process.Start(start);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                var match = Regex.Match(line, @"listening on http://127\.0\.0\.1:(\d+)");
                if (match.Success)
                {
                    Port = int.Parse(match.Groups[1].Value);
                    // Keeps reading, so that what it prints later never fills the pipe.
                    Task.Run(() => process.StandardOutput.ReadToEnd());
                    return;
                }
            }
            throw new InvalidOperationException("The back office did not start: " + dll);
        }

        /// <summary>Posts a JSON body to one of its paths (e.g. "api/POSShifts/OpenShift"), as another client of the back office would, and returns the reply.</summary>
        public string Post(string path, string json)
        {
            using var client = new HttpClient();
            var reply = client.PostAsync("http://127.0.0.1:" + Port + "/" + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return reply.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // The app may still be talking to it (a page's async work after the test's last
            // step): it is stopped once no request of the app's has been in flight for a moment.
            HttpRequests.WaitUntilQuiet();
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>
    /// Counts the HTTP requests of this process in flight, from the runtime's own diagnostic events.
    /// </summary>
    internal sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static int inFlight;
        private static long lastChange = Environment.TickCount64;

        static HttpRequests()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpRequests());
        }

        public static void Watch()
        {
        }

        public static void WaitUntilQuiet()
        {
            var until = Environment.TickCount64 + 15000;
            while (Environment.TickCount64 < until && (Volatile.Read(ref inFlight) > 0 || Environment.TickCount64 - Interlocked.Read(ref lastChange) < 500))
                Thread.Sleep(20);
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref inFlight);
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref inFlight);
            else
                return;
            Interlocked.Exchange(ref lastChange, Environment.TickCount64);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}

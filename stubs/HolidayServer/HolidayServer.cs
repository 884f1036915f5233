// Stand-in for the holiday provider (a web script that can't be had here) that GTFSCommon.Util.DateUtil
// reads: on 127.0.0.1 it serves a holiday list as UTF-8 text, one "yyyy/MM/dd,名称" a line, lines joined by "\n".
// A list it cannot give (an empty one) is answered 404.
// Run: dotnet run --project stubs/HolidayServer -- <port> [list file]   (default list: holidays.csv beside it)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HolidayServer
{
    public class HolidayServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _body;

        /// <summary>
        /// Starts serving the list; port 0 takes a free port.
        /// </summary>
        public HolidayServer(int port, IEnumerable<string> holidays)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Uri = "http://127.0.0.1:" + port + "/";
            _body = Encoding.UTF8.GetBytes(string.Join("\n", holidays.Where(line => line.Trim() != "")));
            _listener.Prefixes.Add(Uri);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Uri { get; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                context.Response.StatusCode = _body.Length == 0 ? 404 : 200;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(_body, 0, _body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            string listPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "holidays.csv");
            using (var server = new HolidayServer(int.Parse(args[0]), File.ReadAllLines(listPath, Encoding.UTF8)))
            {
                Console.WriteLine("serving " + listPath + " at " + server.Uri);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

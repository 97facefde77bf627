// Stand-in for the Evravan web API (token check asked by LanvoRo's CommandsRepository) and for the
// status-report receiver that ValneRa's submit page posts to (path /report).
// Usage: EvravanApi.exe --port <port> [--token <token>]... [--reports <folder>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace EvravanApi
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            var tokens = new HashSet<string>();
            string reports = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--token": tokens.Add(args[i + 1]); break;
                    case "--reports": reports = args[i + 1]; break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }
            if (port == 0)
            {
                Console.Error.WriteLine("Usage: EvravanApi.exe --port <port> [--token <token>]... [--reports <folder>]");
                return 2;
            }

            var listener = new HttpListener();
            var prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            Console.Out.Flush();

            int reportCount = 0;
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var response = context.Response;
                if (request.Url.AbsolutePath == "/report")
                {
                    if (request.HttpMethod != "POST" || reports == null)
                        response.StatusCode = 404;
                    else
                    {
                        Directory.CreateDirectory(reports);
                        var name = string.Format("report-{0:yyyyMMdd-HHmmss}-{1}.txt", DateTime.Now, ++reportCount);
                        using (var file = File.Create(Path.Combine(reports, name)))
                            request.InputStream.CopyTo(file);
                        Console.WriteLine("Report stored as " + name);
                    }
                }
                else
                {
                    // Any other path is the API: the token comes as "Authorization: Bearer <token>".
                    var auth = request.Headers["Authorization"] ?? "";
                    var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
                    response.StatusCode = token != null && tokens.Contains(token) ? 200 : 401;
                    Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + response.StatusCode);
                }
                response.Close();
            }
        }
    }
}

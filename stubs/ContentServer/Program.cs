// Starts the replacement of the songbook's content service: CONTENT_SERVER_PORT (default 8080) and
// CONTENT_SERVER_APP_TOKEN, the app token that POST /auth accepts.
using System;
using System.IO;
using System.Threading;

var server = new ContentServer.ContentServer(
    int.Parse(Environment.GetEnvironmentVariable("CONTENT_SERVER_PORT") ?? "8080"),
    Environment.GetEnvironmentVariable("CONTENT_SERVER_APP_TOKEN") ?? "",
    Path.Combine(AppContext.BaseDirectory, "data"));
Console.WriteLine("content service: serving " + server.ApiUrl);
Thread.Sleep(Timeout.Infinite);

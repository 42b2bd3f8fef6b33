// Stand-in for the VALNOTEC server API and its cloud object storage; not the real server.
// Usage: dotnet run --project stubs/ValnotecServer -- --urls http://127.0.0.1:5999 [--data data.json] [--store folder]
using System;
using System.IO;
using ValnotecServer;

string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var app = ValnotecServerApp.Build(
    Arg("--urls", "http://127.0.0.1:5999"),
    Arg("--data", Path.Combine(AppContext.BaseDirectory, "data.json")),
    Arg("--store", Path.Combine(AppContext.BaseDirectory, "store")));
app.Run();

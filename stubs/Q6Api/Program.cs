// Stand-in for the Q6 web API server (not to be had here): the program; serves on http://localhost:5080/ or the URL given, until stopped.
using System;

await using var server = Q6Api.ApiServer.Start(args.Length > 0 ? args[0] : "http://localhost:5080/");
Console.WriteLine("Q6 web API stand-in listening on " + server.Url + " (Ctrl+C stops it)");
await server.WaitAsync();

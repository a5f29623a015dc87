using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace BananaBotApp.Tests;

/// <summary>
/// Runs ./start once for all the tests, in a fresh folder: the stand-in for Discord, and the bot pointed at it.
/// Types members' lines into the stand-in and reads what the bot posts from its output.
/// </summary>
public sealed class Chat : IDisposable
{
    const string Post = "#general BananaBot: ";
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly BlockingCollection<string> output = new();
    readonly Process start;

    public Chat()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        string script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../start"));
        start = Process.Start(new ProcessStartInfo("bash", [script, folder, port])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true
        })!;
        start.OutputDataReceived += (_, line) => { if (line.Data != null) output.Add(line.Data); };
        start.BeginOutputReadLine();
        try { while (!Read().EndsWith(" Ready")) { } }
        catch { Dispose(); throw; }
    }

    public void Say(string line) => start.StandardInput.WriteLine(line);

    /// <summary>The next message the bot posts; the bot's log lines before it go into log.</summary>
    public string Reply(List<string>? log = null)
    {
        while (true)
        {
            string line = Read();
            if (line.StartsWith(Post)) return line[Post.Length..];
            log?.Add(line);
        }
    }

    string Read() => output.TryTake(out var line, TimeSpan.FromMinutes(1)) ? line : throw new TimeoutException("no more output");

    public void Dispose()
    {
        start.Kill(entireProcessTree: true);
        start.WaitForExit();
        Directory.Delete(folder, recursive: true);
    }
}

using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Tordeza.Tests;

/// <summary>
/// Runs stubs/Server on a free loopback port for the whole test run.
/// </summary>
public static class StandInServer
{
    private static Process? _process;

    public static string Address { get; private set; } = string.Empty;

    public static string Start()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = $"http://127.0.0.1:{port}";

        var dll = Path.Combine(FindRepoRoot(), "stubs", "Server", "bin", Configuration, "net10.0", "Server.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Address}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => _process.Kill(true);

        using var http = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                if (http.GetAsync(Address + "/api/v1/health").Result.IsSuccessStatusCode)
                    return Address;
            }
            catch (AggregateException)
            {
            }

            Thread.Sleep(200);
        }

        throw new InvalidOperationException("The stand-in server did not start.");
    }

    private const string Configuration =
#if DEBUG
        "Debug";
#else
        "Release";
#endif

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Tordeza.sln")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("Tordeza.sln");
    }
}

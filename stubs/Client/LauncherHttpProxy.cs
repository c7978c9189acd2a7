// Stands in for the client library's proxy switch (Gml.Client.Helpers.LauncherHttpProxy): the
// client's HTTP goes direct or through an HTTP proxy on port 3128, switchable at any time.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Gml.Client.Helpers;

public static class LauncherHttpProxy
{
    private static readonly SwitchableProxy Proxy = new();

    /// <summary>The HTTP client the client library uses; it follows the current proxy choice.</summary>
    internal static HttpClient CreateHttpClient()
    {
        var client = new HttpClient(new SocketsHttpHandler { Proxy = Proxy, UseProxy = true });
        // The site names the launcher's sessions from this agent on its devices list.
        client.DefaultRequestHeaders.UserAgent.TryParseAdd(
            $"GML-Launcher/{Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3)} ({RuntimeInformation.OSDescription})");
        return client;
    }

    public static HttpClient CreateDirectHttpClient(TimeSpan timeout) =>
        new(new SocketsHttpHandler { UseProxy = false }) { Timeout = timeout };

    public static void UseDirectConnection() => Proxy.Address = null;

    public static bool TryUseHttpProxy(string ip)
    {
        if (!Uri.TryCreate($"http://{ip}:3128", UriKind.Absolute, out var address))
        {
            return false;
        }

        Proxy.Address = address;
        return true;
    }

    /// <summary>Measures the TCP connect time to the site and to each proxy that
    /// {Origin}/api/launcher/proxies lists. Returns "direct" when the site answers within
    /// preferredMaxTcpMs, else the fastest of all ("direct" or a proxy IP), or null when none answers.</summary>
    public static async Task<string?> FindBestProxyIpAsync(TimeSpan timeout, int preferredMaxTcpMs, int maxConcurrent)
    {
        var origin = new Uri(TordezaSite.Origin);
        var candidates = new List<(string Ip, string Host, int Port)> { ("direct", origin.Host, origin.Port) };
        try
        {
            using var http = CreateDirectHttpClient(timeout);
            using var json = JsonDocument.Parse(await http.GetStringAsync(TordezaSite.Origin + "/api/launcher/proxies"));
            foreach (var server in json.RootElement.GetProperty("servers").EnumerateArray())
            {
                if (server.TryGetProperty("ip", out var ip) && ip.GetString() is { Length: > 0 } value)
                {
                    candidates.Add((value, value, 3128));
                }
            }
        }
        catch (Exception)
        {
            // Without the list only the direct connection is measured.
        }

        using var gate = new SemaphoreSlim(Math.Max(1, maxConcurrent));
        var results = await Task.WhenAll(candidates.Select(async candidate =>
        {
            await gate.WaitAsync();
            try
            {
                return (candidate.Ip, Ms: await ConnectMs(candidate.Host, candidate.Port, timeout));
            }
            finally
            {
                gate.Release();
            }
        }));

        if (results[0].Ms <= preferredMaxTcpMs)
        {
            return "direct";
        }

        return results.Where(r => r.Ms is not null).OrderBy(r => r.Ms).Select(r => r.Ip).FirstOrDefault();
    }

    private static async Task<long?> ConnectMs(string host, int port, TimeSpan timeout)
    {
        try
        {
            using var cts = new CancellationTokenSource(timeout);
            using var tcp = new TcpClient();
            var watch = Stopwatch.StartNew();
            await tcp.ConnectAsync(host, port, cts.Token);
            return watch.ElapsedMilliseconds;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private sealed class SwitchableProxy : IWebProxy
    {
        public Uri? Address { get; set; }

        public ICredentials? Credentials { get; set; }

        public Uri? GetProxy(Uri destination) => Address;

        public bool IsBypassed(Uri destination) => Address is null || destination.IsLoopback;
    }
}

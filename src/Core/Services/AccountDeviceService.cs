using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Gml.Client.Interfaces;
using Sentry;
using Splat;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// The account's sessions on the site: authorised requests from this device, and signing out.
/// </summary>
public static class AccountDeviceService
{
    public static Task<HttpRequestMessage> Request(HttpMethod method, string url, string accessToken)
    {
        var request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        // The site names the launcher's sessions from this agent on the devices list.
        request.Headers.UserAgent.TryParseAdd($"GML-Launcher/{Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)} ({RuntimeInformation.OSDescription})");
        return Task.FromResult(request);
    }

    /// <summary>
    /// Ends the user's session on the server; the launcher signs out locally even when the server
    /// can't be reached.
    /// </summary>
    public static async Task Logout(ILauncherUser? user)
    {
        if (user == null)
            return;
        try
        {
            await Locator.Current.GetService<IGmlClientManager>()!.SignOut(user);
        }
        catch (Exception exception)
        {
            SentrySdk.CaptureException(exception);
        }
    }
}

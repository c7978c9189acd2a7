using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Gml.Launcher;

[assembly: AvaloniaTestApplication(typeof(Tordeza.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tordeza.Tests;

/// <summary>
/// The launcher's own App, headless, with its data folder and its server addresses pointed at
/// this test run.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        var data = Path.Combine(Path.GetTempPath(), "tordeza-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("TORDEZA_DATA", data);
        // The client library's default installation folder lies under the user's config folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(data, "config"));
        var server = StandInServer.Start();
        Environment.SetEnvironmentVariable("TORDEZA_ORIGIN", server);
        Environment.SetEnvironmentVariable("TORDEZA_API", server);
        Environment.SetEnvironmentVariable("MODRINTH_API", server + "/modrinth");
        return AppBuilder.Configure<App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .UseReactiveUI();
    }
}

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
        Environment.SetEnvironmentVariable("TORDEZA_DATA", Path.Combine(Path.GetTempPath(), "tordeza-tests-" + Environment.ProcessId));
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

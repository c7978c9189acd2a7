using System.Reflection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Gml.Launcher.ViewModels;

/// <summary>
/// The startup steps the splash screen reports: progress, message and error state.
/// </summary>
public class SplashScreenViewModel : ReactiveObject
{
    public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
    [Reactive] public bool IsIndeterminate { get; set; } = true;
    [Reactive] public int Progress { get; set; }
    [Reactive] public bool HasError { get; set; }
    [Reactive] public string Message { get; set; } = string.Empty;
    [Reactive] public string? Details { get; set; }
}

/*
 * Splash window typed to SplashScreenViewModel, which can build the launcher's main window when
 * asked.
 */
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Gml.Launcher.Views.SplashScreen;

public partial class SplashScreen : ReactiveWindow<SplashScreenViewModel>
{
    public SplashScreen()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Each call creates a new MainWindow with a new view model; nothing is cached or shown here.
    /// </summary>
    public MainWindow GetMainWindow()
    {
        return new MainWindow
        {
            DataContext = new MainWindowViewModel()
        };
    }
}

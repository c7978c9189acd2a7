/*
 * Runs the launcher's startup path headless and checks one view model's change notifications. The
 * first test clears the stored user so startup should end on the login page. It checks the splash
 * window is shown while App.StartAsync runs and that a MainWindow replaces it once that task
 * completes. The second test checks that setting a property raises PropertyChanged with its name.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Gml.Client;
using Gml.Launcher;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views;
using Gml.Launcher.Views.Pages;
using Avalonia.LogicalTree;
using Gml.Launcher.Views.SplashScreen;
using Splat;

namespace Tordeza.Tests;

public class StartupTests
{
    [AvaloniaFact]
    public async Task Starts_with_the_splash_then_shows_the_main_window_on_the_login_page()
    {
        // Storing null under "UserInfo" leaves no saved sign-in, so startup is expected to end on
        // the login page.
        await Locator.Current.GetService<IStorageService>()!.SetAsync<AuthUser>("UserInfo", null);
        var desktop = new ClassicDesktopStyleApplicationLifetime();
        var start = App.StartAsync(desktop);
        // This is checked before the startup task is awaited, while the splash is still the main
        // window.
        Assert.IsType<SplashScreen>(desktop.MainWindow);

        await Ui.WaitFor(() => start.IsCompleted);
        var main = Assert.IsType<MainWindow>(desktop.MainWindow);
        var screen = Assert.IsType<MainWindowViewModel>(main.DataContext);
        await Ui.WaitFor(() => screen.Router.NavigationStack.LastOrDefault() is LoginPageViewModel);
        await Ui.WaitFor(() => main.GetLogicalDescendants().OfType<LoginPageView>().Any());
        main.Close();
    }

    [AvaloniaFact]
    public void A_page_view_models_reactive_property_notifies()
    {
        // A plain Subject<bool> satisfies the constructor's observable argument.
        var page = new LoginPageViewModel(new MainWindowViewModel(), new System.Reactive.Subjects.Subject<bool>());
        var changed = new List<string?>();
        page.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        page.Login = "player";

        Assert.Contains(nameof(LoginPageViewModel.Login), changed);
    }
}

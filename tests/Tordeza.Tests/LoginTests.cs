using System.Windows.Input;
using Avalonia.Headless.XUnit;
using Gml.Client;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels;
using Gml.Launcher.ViewModels.Pages;
using Splat;

namespace Tordeza.Tests;

public class LoginTests
{
    private static IStorageService Storage => Locator.Current.GetService<IStorageService>()!;

    /// <summary>
    /// A main window with no stored user, on the login page it opened itself.
    /// </summary>
    public static async Task<(MainWindowViewModel Main, LoginPageViewModel Login)> OpenLoginPage()
    {
        // With no stored user, the new main window routes itself to the login page, and it does so
        // asynchronously.
        await Storage.SetAsync<AuthUser>("UserInfo", null);
        var main = new MainWindowViewModel();
        await Ui.WaitFor(() => main.Router.NavigationStack.LastOrDefault() is LoginPageViewModel);
        return (main, (LoginPageViewModel)main.Router.NavigationStack.Last());
    }

    public static async Task<OverviewPageViewModel> SignIn(string login, string password)
    {
        var (main, page) = await OpenLoginPage();
        page.Login = login;
        page.Password = password;
        // The command is not awaited. The overview page on top of the stack marks a finished
        // sign-in.
        page.LoginCommand.Execute(null);
        await Ui.WaitFor(() => main.Router.NavigationStack.LastOrDefault() is OverviewPageViewModel);
        return (OverviewPageViewModel)main.Router.NavigationStack.Last();
    }

    /// <summary>
    /// Waits for the page to stop processing, not for the command itself.
    /// </summary>
    private static async Task Run(ICommand command, LoginPageViewModel page, object? parameter = null)
    {
        command.Execute(parameter);
        await Ui.WaitFor(() => !page.IsProcessing);
    }

    [AvaloniaFact]
    public async Task Password_sign_in_stores_the_user_and_opens_the_home_page()
    {
        await SignIn("player", "player123");

        var stored = await Storage.GetAsync<AuthUser>("UserInfo");
        Assert.Equal("player", stored?.Name);
        // Reopening the login page shows the signed-in account among the saved ones.
        var (_, page) = await OpenLoginPage();
        await Ui.WaitFor(() => page.SavedAccounts.Any(a => a.Login == "player"));
    }

    [AvaloniaFact]
    public async Task Wrong_password_and_empty_fields_show_an_error_and_keep_the_form()
    {
        var (main, page) = await OpenLoginPage();
        page.Login = "player";
        // The password is still empty here, which gives one error.
        await Run(page.LoginCommand, page);
        Assert.Single(page.Errors);

        page.Password = "wrong";
        await Run(page.LoginCommand, page);

        // Still exactly one error, so the earlier error is not kept alongside the new one.
        Assert.Single(page.Errors);
        Assert.Same(page, main.Router.NavigationStack.Last());
        Assert.Null(await Storage.GetAsync<AuthUser>("UserInfo"));
    }

    [AvaloniaFact]
    public async Task Second_factor_asks_for_the_code_refuses_a_wrong_one_and_signs_in_with_the_right_one()
    {
        var (main, page) = await OpenLoginPage();
        page.Login = "guard";
        page.Password = "guard123";
        await Run(page.LoginCommand, page);
        Assert.True(page.IsTwoFactorRequired);
        Assert.Empty(page.Errors);

        // A code that the second factor refuses.
        page.TwoFactorCode = "111111";
        await Run(page.ConfirmTwoFactorCommand, page);
        Assert.NotEmpty(page.Errors);

        // Back returns to the credentials, so the sign-in is run again to reach the code step.
        page.BackCommand.Execute(null);
        Assert.False(page.IsTwoFactorRequired);

        await Run(page.LoginCommand, page);
        page.TwoFactorCode = "246810";
        page.ConfirmTwoFactorCommand.Execute(null);
        await Ui.WaitFor(() => main.Router.NavigationStack.LastOrDefault() is OverviewPageViewModel);
    }

    [AvaloniaFact]
    public async Task A_saved_account_signs_in_with_its_session_and_can_be_removed()
    {
        await SignIn("friend", "friend123");
        var (main, page) = await OpenLoginPage();
        await Ui.WaitFor(() => page.SavedAccounts.Any(a => a.Login == "friend"));

        // Signs in with the stored session; no password is set on the page.
        page.LoginWithSavedAccountCommand.Execute(page.SavedAccounts.First(a => a.Login == "friend"));
        await Ui.WaitFor(() => main.Router.NavigationStack.LastOrDefault() is OverviewPageViewModel);

        (main, page) = await OpenLoginPage();
        await Ui.WaitFor(() => page.SavedAccounts.Any(a => a.Login == "friend"));
        page.RemoveSavedAccountCommand.Execute(page.SavedAccounts.First(a => a.Login == "friend"));
        await Ui.WaitFor(() => page.SavedAccounts.All(a => a.Login != "friend"));
        // The removal must also reach the "SavedAccounts" entry in storage.
        var saved = await Storage.GetAsync<List<AuthUser>>("SavedAccounts");
        Assert.DoesNotContain(saved!, u => u.Name == "friend");
    }

    [AvaloniaFact]
    public async Task An_unreachable_server_shows_an_error_and_disables_sign_in_while_the_page_is_shown()
    {
        var (main, page) = await OpenLoginPage();
        var api = Environment.GetEnvironmentVariable("TORDEZA_API");
        Environment.SetEnvironmentVariable("TORDEZA_API", "http://127.0.0.1:9");
        try
        {
            page.Login = "player";
            page.Password = "player123";
            await Run(page.LoginCommand, page);
            Assert.Equal(Gml.Launcher.Assets.Resources.Resources.ConnectionErrorMessage, Assert.Single(page.Errors));
            Assert.Same(page, main.Router.NavigationStack.Last());

            // Activating the page is what brings IsServerAvailable to false and disables
            // LoginCommand.
            page.Activator.Activate();
            await Ui.WaitFor(() => !page.IsServerAvailable);
            Assert.False(page.LoginCommand.CanExecute(null));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TORDEZA_API", api);
        }

        // After the address is restored, the still-active page sees the server again and enables
        // sign-in.
        await Ui.WaitFor(() => page.IsServerAvailable, 20);
        Assert.True(page.LoginCommand.CanExecute(null));
    }
}

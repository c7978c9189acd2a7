using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using Gml.Launcher.ViewModels.Components;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sentry;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// The sign-in page: password with an optional second factor, Discord through the browser, and
/// saved accounts. Sign-in commands are off while the server is reported unreachable.
/// </summary>
public class LoginPageViewModel : PageViewModelBase, IActivatableViewModel
{
    private const string SavedAccountsKey = "SavedAccounts";
    /// <summary>
    /// Links that start with this origin, in any letter case, are redirected by OpenLink to the
    /// origin the launcher is pointed at.
    /// </summary>
    private const string SiteOrigin = "https://www.tordeza.example";

    private readonly MainWindowViewModel _mainViewModel;
    private readonly IObservable<bool> _onClosed;
    private readonly IGmlClientManager _manager;
    private readonly IStorageService _storage;
    private CancellationTokenSource? _processing;

    public LoginPageViewModel(IScreen screen, IObservable<bool> onClosed) : base(screen)
    {
        // Throws InvalidCastException if the screen is not a MainWindowViewModel.
        _mainViewModel = (MainWindowViewModel)screen;
        _onClosed = onClosed;
        _manager = Locator.Current.GetService<IGmlClientManager>()!;
        _storage = Locator.Current.GetService<IStorageService>()!;

        // IsServerAvailable starts true, so the commands work before the first poll answers.
        var available = this.WhenAnyValue(x => x.IsServerAvailable);
        LoginCommand = ReactiveCommand.CreateFromTask(() => SignIn(null), available);
        // A null code means the first step. The confirm step always passes a string, and an empty
        // one is rejected.
        ConfirmTwoFactorCommand = ReactiveCommand.CreateFromTask(() => SignIn(TwoFactorCode), available);
        DiscordLoginCommand = ReactiveCommand.CreateFromTask(SignInWithDiscord, available);
        BackCommand = ReactiveCommand.Create(() =>
        {
            IsTwoFactorRequired = false;
            TwoFactorCode = string.Empty;
            Errors = Array.Empty<string>();
        });
        // Does nothing when no sign-in is running.
        CancelCommand = ReactiveCommand.Create(() => _processing?.Cancel());
        OpenLinkCommand = ReactiveCommand.Create<string>(OpenLink);
        // These have no can-execute condition. CanUseSavedAccounts is the flag that turns off
        // during a sign-in.
        LoginWithSavedAccountCommand = ReactiveCommand.CreateFromTask<SavedAccountItem>(SignInWithSavedAccount);
        RemoveSavedAccountCommand = ReactiveCommand.CreateFromTask<SavedAccountItem>(RemoveSavedAccount);

        // The server is asked at once and then every five seconds while the page is shown.
        this.WhenActivated(disposables =>
        {
            // Deactivation disposes the subscription, which cancels a check in flight through ct.
            // A check slower than five seconds overlaps the next one, and the last answer to
            // arrive wins.
            Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(5))
                .SelectMany(_ => Observable.FromAsync(ct => _manager.IsServerAvailable(ct)))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(value => IsServerAvailable = value)
                .DisposeWith(disposables);
        });
        // Not awaited, so the list stays empty until the read finishes.
        _ = LoadSavedAccounts();
    }

    public ViewModelActivator Activator { get; } = new();

    [Reactive] public string Login { get; set; } = string.Empty;
    [Reactive] public string Password { get; set; } = string.Empty;
    [Reactive] public string TwoFactorCode { get; set; } = string.Empty;
    [Reactive] public bool IsTwoFactorRequired { get; set; }
    [Reactive] public bool IsServerAvailable { get; set; } = true;
    [Reactive] public bool IsProcessing { get; set; }
    [Reactive] public bool CanCancel { get; set; }
    [Reactive] public string ProcessingStatus { get; set; } = string.Empty;
    [Reactive] public bool CanUseSavedAccounts { get; set; } = true;

    /// <summary>
    /// Replaced as a whole on every change, so the bindings that test it for elements follow.
    /// </summary>
    [Reactive] public IReadOnlyList<SavedAccountItem> SavedAccounts { get; set; } = Array.Empty<SavedAccountItem>();

    [Reactive] public IReadOnlyList<string> Errors { get; set; } = Array.Empty<string>();

    public ICommand LoginCommand { get; }
    public ICommand ConfirmTwoFactorCommand { get; }
    public ICommand DiscordLoginCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand OpenLinkCommand { get; }
    public ICommand LoginWithSavedAccountCommand { get; }
    public ICommand RemoveSavedAccountCommand { get; }

    private Task SignIn(string? twoFactorCode)
    {
        if (string.IsNullOrWhiteSpace(Login) || string.IsNullOrWhiteSpace(Password))
        {
            Errors = new[] { "Введите логин и пароль" };
            return Task.CompletedTask;
        }

        // Blank codes are refused here, before anything is sent.
        if (twoFactorCode != null && string.IsNullOrWhiteSpace(twoFactorCode))
        {
            Errors = new[] { "Введите код" };
            return Task.CompletedTask;
        }

        // The login is trimmed, but the password is sent exactly as typed.
        return Run("Проверяем логин и пароль…", ct => _manager.Auth(Login.Trim(), Password, twoFactorCode, ct));
    }

    private Task SignInWithDiscord()
    {
        // OpenLink is passed so the browser page goes through the same origin redirect.
        return Run("Продолжите вход в открывшемся браузере…", ct => _manager.AuthWithDiscord(OpenLink, ct));
    }

    private async Task SignInWithSavedAccount(SavedAccountItem account)
    {
        await Run("Проверяем сохранённую сессию…", async ct =>
        {
            // A null user means the saved session has ended.
            var user = await _manager.CheckSession(account.User, ct);
            if (user != null)
                return new AuthResult { User = user };
            // An ended session leaves the account's name in the form for a sign-in with its password.
            Login = account.Login;
            return new AuthResult { Error = Resources.InvalidSession };
        });
    }

    /// <summary>
    /// Runs one sign-in with the busy overlay and its cancel button; a success stores the user and
    /// opens the home page, anything else leaves the form with its error.
    /// </summary>
    private async Task Run(string status, Func<CancellationToken, Task<AuthResult>> signIn)
    {
        // The finally block clears the field before the method end disposes the source. A later
        // cancel click therefore finds null, not a disposed source.
        using var processing = _processing = new CancellationTokenSource();
        Errors = Array.Empty<string>();
        ProcessingStatus = status;
        IsProcessing = CanCancel = true;
        CanUseSavedAccounts = false;
        try
        {
            var result = await signIn(processing.Token);
            if (result.User != null)
            {
                await OnAuthorized(result.User);
                return;
            }

            // When a second factor is newly required and no code is typed yet, the form only
            // switches to the code step, with no error. With a code typed, the error means the
            // code was refused.
            IsTwoFactorRequired = result.IsTwoFactorRequired;
            if (!result.IsTwoFactorRequired || !string.IsNullOrEmpty(TwoFactorCode))
                Errors = new[] { result.Error ?? Resources.InvalidAuthData };
        }
        catch (OperationCanceledException)
        {
            // A cancel only clears the form and is not an error.
            Errors = Array.Empty<string>();
        }
        catch (Exception exception)
        {
            // Other failures go to Sentry and are shown as a connection error.
            SentrySdk.CaptureException(exception);
            Errors = new[] { Resources.ConnectionErrorMessage };
        }
        finally
        {
            _processing = null;
            IsProcessing = CanCancel = false;
            CanUseSavedAccounts = true;
        }
    }

    private async Task OnAuthorized(AuthUser user)
    {
        // Stored as the current user, kept with its concrete type.
        await _storage.SetAsync<ILauncherUser>("UserInfo", user);
        var saved = await ReadSavedAccounts();
        // Keyed by name, with the newest account first. For example, [A, B] after signing in as B
        // becomes [B, A].
        saved.RemoveAll(u => u.Name == user.Name);
        saved.Insert(0, user);
        await _storage.SetAsync(SavedAccountsKey, saved);

        // Execute runs only when it is subscribed to. A navigation failure is only logged.
        _mainViewModel.Router.Navigate.Execute(new OverviewPageViewModel(_mainViewModel, user, _onClosed, _manager))
            .Subscribe(_ => { }, exception => Program.WriteStartupLog($"Navigation to overview failed: {exception}"));
    }

    private async Task<List<AuthUser>> ReadSavedAccounts()
    {
        return await _storage.GetAsync<List<AuthUser>>(SavedAccountsKey) ?? new List<AuthUser>();
    }

    private async Task LoadSavedAccounts()
    {
        var saved = await ReadSavedAccounts();
        // The name is escaped for the URL, so "a b" becomes "a%20b".
        SavedAccounts = saved
            .Select(u => new SavedAccountItem(u, $"{TordezaSite.Origin}/api/launcher/skin/{Uri.EscapeDataString(u.Name)}"))
            .ToArray();
    }

    private async Task RemoveSavedAccount(SavedAccountItem account)
    {
        var saved = await ReadSavedAccounts();
        saved.RemoveAll(u => u.Name == account.Login);
        await _storage.SetAsync(SavedAccountsKey, saved);
        // The shown list is filtered by reference, with no second read.
        SavedAccounts = SavedAccounts.Where(a => a != account).ToArray();
    }

    /// <summary>
    /// The site's pages open in the browser, at the site the launcher is pointed at.
    /// </summary>
    private static void OpenLink(string url)
    {
        if (url.StartsWith(SiteOrigin, StringComparison.OrdinalIgnoreCase))
            url = TordezaSite.Origin + url[SiteOrigin.Length..];
        try
        {
            // Shell execute opens the URL with the default browser, since .NET would otherwise try
            // to run it as a program.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception exception)
        {
            // A failure is only logged, and the page goes on.
            Program.WriteStartupLog($"Opening {url} failed: {exception.Message}");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using GamerVII.Notification.Avalonia;
using Gml.Dto.Profile;
using Gml.Launcher.Core.Services;
using ReactiveUI;
using Splat;

namespace Gml.Launcher.ViewModels.Base;

/// <summary>
/// What every page shares: routing, the localized strings, toasts, and the game profiles with the
/// selected one, which the main window keeps across pages.
/// </summary>
public abstract class PageViewModelBase : ReactiveObject, IRoutableViewModel
{
    protected PageViewModelBase(IScreen screen, ILocalizationService? localizationService = null)
    {
        HostScreen = screen;
        LocalizationService = localizationService
            ?? Locator.Current.GetService<ILocalizationService>()
            ?? new LocalizationService();
        GoBackCommand = screen.Router.NavigateBack;
        if (screen is MainWindowViewModel main)
        {
            // Page views follow the main window's profiles through these notifications.
            main.WhenAnyValue(x => x.Profiles).Subscribe(_ => this.RaisePropertyChanged(nameof(Profiles)));
            main.WhenAnyValue(x => x.SelectedMode).Subscribe(_ => this.RaisePropertyChanged(nameof(SelectedMode)));
        }
    }

    public string? UrlPathSegment => GetType().Name;
    public IScreen HostScreen { get; }
    public ILocalizationService LocalizationService { get; }
    public ICommand GoBackCommand { get; }

    public IReadOnlyList<ProfileReadDto> Profiles
    {
        get => (HostScreen as MainWindowViewModel)?.Profiles ?? Array.Empty<ProfileReadDto>();
        set
        {
            if (HostScreen is MainWindowViewModel main)
                main.Profiles = value;
        }
    }

    public ProfileReadDto? SelectedMode
    {
        get => (HostScreen as MainWindowViewModel)?.SelectedMode;
        set
        {
            if (HostScreen is MainWindowViewModel main)
                main.SelectedMode = value;
        }
    }

    /// <summary>
    /// Selects the game profile given as the parameter, then runs the home command.
    /// </summary>
    protected ICommand CreateSelectModeCommand(Func<ICommand> homeCommand)
    {
        return ReactiveCommand.Create<ProfileReadDto>(profile =>
        {
            SelectedMode = profile;
            homeCommand().Execute(null);
        });
    }

    protected void ShowError(string title, string message) => ShowMessage("#D03E3E", title, message);

    protected void ShowSuccess(string title, string message) => ShowMessage("#5FD04A", title, message);

    protected void ExecuteFromNewThread(Func<Task> action)
    {
        Task.Run(action);
    }

    private void ShowMessage(string accent, string title, string message)
    {
        // Pages report from background work too; the messages live on the UI thread.
        Dispatcher.UIThread.Post(() => (HostScreen as MainWindowViewModel)?.Manager
            .CreateMessage(true, accent, title, message)
            .Dismiss().WithDelay(TimeSpan.FromSeconds(3))
            .Queue());
    }
}

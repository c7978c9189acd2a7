/*
 * Avalonia ReactiveUI view for the screenshots page, typed to its view model; constructing it
 * loads its XAML markup.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;

namespace Gml.Launcher.Views.Pages
{
    public partial class ScreenshotsPageView : ReactiveUserControl<ScreenshotsPageViewModel>
    {
        public ScreenshotsPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty WhenActivated block still registers the view for ReactiveUI activation.
        /// </summary>
        private void InitializeComponent()
        {
            this.WhenActivated(disposables => { });
            AvaloniaXamlLoader.Load(this);
        }
    }
}

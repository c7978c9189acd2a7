/*
 * Code-behind for the login page, a ReactiveUI control typed to LoginPageViewModel that loads its
 * XAML on construction.
 */
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;

namespace Gml.Launcher.Views.Pages
{
    public partial class LoginPageView : ReactiveUserControl<LoginPageViewModel>
    {
        public LoginPageView()
        {
            // The activation handler is empty, so no subscriptions are created and nothing is
            // disposed when the view deactivates.
            this.WhenActivated(disposables => { });

            InitializeComponent();
        }
    }
}

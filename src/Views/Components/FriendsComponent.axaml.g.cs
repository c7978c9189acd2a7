using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.Views.Controls;

namespace Gml.Launcher.Views.Components
{
    public partial class FriendsComponent : UserControl
    {
        private partial class XamlClosure_7
        {
            public static object Build_4(IServiceProvider provider)
            {
                var nameScope = provider.GetService(typeof(INameScope)) as INameScope;

                var border = new Border();
                border.Classes.Add("friend");
                border.Classes.Add("request");

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(52d, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0d, GridUnitType.Auto))
                    }
                };
                border.Child = grid;

                var head = new Image
                {
                    Width = 42d,
                    Height = 42d,
                    Margin = new Avalonia.Thickness(10d, 0d, 0d, 0d),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                head.Bind(AsyncSkinHeadLoader.SourceProperty, new Binding("Requests.Login"));
                RenderOptions.SetBitmapInterpolationMode(head, BitmapInterpolationMode.None);
                grid.Children.Add(head);

                var info = new StackPanel
                {
                    Margin = new Avalonia.Thickness(12d, 0d, 8d, 0d),
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 2d
                };
                Grid.SetColumn(info, 1);
                grid.Children.Add(info);

                var name = new TextBlock();
                name.Classes.Add("name");
                name.Bind(TextBlock.TextProperty, new Binding("Requests.Login"));
                info.Children.Add(name);

                var sub = new TextBlock();
                sub.Classes.Add("sub");
                sub.Text = "Хочет в друзья";
                info.Children.Add(sub);

                var actions = new StackPanel
                {
                    Orientation = Orientation.Horizontal
                };
                Grid.SetColumn(actions, 2);
                grid.Children.Add(actions);

                var acceptButton = new Button3D();
                acceptButton.Classes.Add("act");
                acceptButton.Classes.Add("icon");
                ToolTip.SetTip(acceptButton, "Принять");
                acceptButton.Bind(Button.CommandProperty, new Binding("DataContext.AcceptCommand")
                {
                    ElementName = "Root",
                    NameScope = new WeakReference<INameScope?>(nameScope)
                });
                acceptButton.Bind(Button.CommandParameterProperty, new Binding());
                var acceptIcon = new PathIcon();
                acceptIcon.Data = (Geometry)new StaticResourceExtension("PxCheck").ProvideValue(provider);
                acceptButton.Content = acceptIcon;
                actions.Children.Add(acceptButton);

                var rejectButton = new Button3D();
                rejectButton.Classes.Add("act");
                rejectButton.Classes.Add("icon");
                rejectButton.Classes.Add("dark");
                ToolTip.SetTip(rejectButton, "Отклонить");
                rejectButton.Bind(Button.CommandProperty, new Binding("DataContext.RejectCommand")
                {
                    ElementName = "Root",
                    NameScope = new WeakReference<INameScope?>(nameScope)
                });
                rejectButton.Bind(Button.CommandParameterProperty, new Binding());
                var rejectIcon = new PathIcon();
                rejectIcon.Data = (Geometry)new StaticResourceExtension("PxClose").ProvideValue(provider);
                rejectButton.Content = rejectIcon;
                actions.Children.Add(rejectButton);

                return border;
            }
        }
    }
}

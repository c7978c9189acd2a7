using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Gml.Launcher.Views.Controls;

namespace Gml.Launcher.Views.Components
{
    public partial class FriendsComponent : UserControl
    {
        // Outgoing friend request entry with a cancel button.
        private static Border RequestItem()
        {
            // The image source comes through the AsyncSkinHeadLoader attached property, bound to
            // the item's User.PlayerUuid, so the head fills in once that loader supplies a bitmap.
            var head = new Image
            {
                Width = 42, Height = 42, Margin = new Avalonia.Thickness(10, 0, 0, 0),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                [!Gml.Launcher.Core.Converters.AsyncSkinHeadLoader.SourceProperty]
                    = new Binding("User.PlayerUuid"),
            };
            // Nearest-neighbour scaling keeps the small skin head pixel-sharp when it is stretched
            // to 42x42; the default smoothing would blur it.
            Avalonia.Media.RenderOptions.SetBitmapInterpolationMode(head, Avalonia.Media.Imaging.BitmapInterpolationMode.None);

            // Columns: a fixed 52 px slot holds the 42 px head plus its 10 px left margin, the
            // text takes the remaining width, and the Auto column is only as wide as the cancel
            // button.
            return new Border
            {
                Classes = { "friend" },
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(52, GridUnitType.Pixel),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto),
                    },
                    Children =
                    {
                        head,
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Margin = new Avalonia.Thickness(12, 0, 8, 0),
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            Spacing = 2,
                            Children =
                            {
                                new TextBlock { Classes = { "name" }, [!TextBlock.TextProperty] = new Binding("User.Login") },
                                new TextBlock { Classes = { "sub" }, Text = "Ждёт ответа" },
                            },
                        },
                        new Button3D
                        {
                            [Grid.ColumnProperty] = 2,
                            Classes = { "act", "icon", "dark" },
                            [ToolTip.TipProperty] = "Отменить заявку",
                            [!Button.CommandProperty] = new Binding("DataContext.CancelRequestCommand") { ElementName = "Root" },
                            [!Button.CommandParameterProperty] = new Binding(),
                            Content = new PathIcon { [!PathIcon.DataProperty] = new DynamicResourceExtension("PxClose") },
                        },
                    },
                },
            };
        }

        // Offline friend entry with the right-click menu.
        private static Border OfflineFriendItem()
        {
            // Kept identical to the request item's head so both kinds of entry line up in the
            // list.
            var head = new Image
            {
                Width = 42,
                Height = 42,
                Margin = new Avalonia.Thickness(10, 0, 0, 0),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                [!Gml.Launcher.Core.Converters.AsyncSkinHeadLoader.SourceProperty] = new Binding("User.PlayerUuid"),
            };
            // Same pixel-sharp scaling as the request item.
            Avalonia.Media.RenderOptions.SetBitmapInterpolationMode(head, Avalonia.Media.Imaging.BitmapInterpolationMode.None);

            // Same layout as the request item but without the button column, so the text stretches
            // to the right edge.
            return new Border
            {
                Classes = { "friend" },
                Opacity = 0.75,
                ContextMenu = new ContextMenu
                {
                    Items =
                    {
                        new MenuItem
                        {
                            // The command binds through the element named "Root", not the item's
                            // own DataContext, because the item's DataContext is the list entry;
                            // the empty Binding passes that entry as the parameter. The menu sits
                            // in its own popup, so this lookup must still reach "Root" from there.
                            Classes = { "danger" },
                            Header = "Удалить из друзей",
                            [!MenuItem.CommandProperty] = new Binding("DataContext.RemoveCommand") { ElementName = "Root" },
                            [!MenuItem.CommandParameterProperty] = new Binding(),
                            Icon = new PathIcon { [!PathIcon.DataProperty] = new DynamicResourceExtension("PxTrash") },
                        },
                    },
                },
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(52, GridUnitType.Pixel),
                        new ColumnDefinition(GridLength.Star),
                    },
                    Children =
                    {
                        head,
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Margin = new Avalonia.Thickness(12, 0, 8, 0),
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            Spacing = 2,
                            Children =
                            {
                                new TextBlock { Classes = { "name" }, [!TextBlock.TextProperty] = new Binding("User.Login") },
                                new TextBlock { Classes = { "sub" }, Text = "Не в сети" },
                            },
                        },
                    },
                },
            };
        }
    }
}

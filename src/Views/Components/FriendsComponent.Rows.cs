/*
 * Builds the rows of a friends list in code: outgoing and incoming requests, offline friends, and
 * online friends who are either in a game or only in the launcher. Row text, avatar, visibility
 * and colours bind to paths on the row's own DataContext, such as User.Username and StatusText.
 * Every action command is instead read through RootCommand, from the DataContext of the element
 * named "Root" in this control's name scope. Buttons pass the whole entry as command parameter,
 * while the shared remove menu passes its FriendshipId. Offline and online rows share
 * CreateRemoveMenu, and the online row's icon buttons are made by CreateRowButton.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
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
        // Outgoing friend request entry with a cancel button.
        private Border CreateOutgoingRequestItem()
        {
            // The image source comes through the AsyncSkinHeadLoader attached property, bound to
            // the item's User.AvatarUrl, so the head fills in once that loader supplies a bitmap.
            var head = new Image
            {
                Width = 42, Height = 42, Margin = new Avalonia.Thickness(10, 0, 0, 0),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                [!Gml.Launcher.Core.Converters.AsyncSkinHeadLoader.SourceProperty]
                    = new Binding("User.AvatarUrl"),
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
                                new TextBlock { Classes = { "name" }, [!TextBlock.TextProperty] = new Binding("User.Username") },
                                new TextBlock { Classes = { "sub" }, Text = "Ждёт ответа" },
                            },
                        },
                        new Button3D
                        {
                            [Grid.ColumnProperty] = 2,
                            Classes = { "act", "icon", "dark" },
                            [ToolTip.TipProperty] = "Отменить заявку",
                            [!Button.CommandProperty] = RootCommand("CancelOutgoingRequestCommand"),
                            [!Button.CommandParameterProperty] = new Binding(),
                            Content = new PathIcon { [!PathIcon.DataProperty] = new DynamicResourceExtension("PxClose") },
                        },
                    },
                },
            };
        }

        // Offline friend entry with the right-click menu.
        private Border CreateOfflineFriendItem()
        {
            // Kept identical to the request item's head so both kinds of entry line up in the
            // list.
            var head = new Image
            {
                Width = 42,
                Height = 42,
                Margin = new Avalonia.Thickness(10, 0, 0, 0),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                [!Gml.Launcher.Core.Converters.AsyncSkinHeadLoader.SourceProperty] = new Binding("User.AvatarUrl"),
            };
            // Same pixel-sharp scaling as the request item.
            Avalonia.Media.RenderOptions.SetBitmapInterpolationMode(head, Avalonia.Media.Imaging.BitmapInterpolationMode.None);

            // Same layout as the request item but without the button column, so the text stretches
            // to the right edge.
            return new Border
            {
                Classes = { "friend" },
                Opacity = 0.75,
                ContextMenu = CreateRemoveMenu(),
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
                                new TextBlock { Classes = { "name" }, [!TextBlock.TextProperty] = new Binding("User.Username") },
                                new TextBlock { Classes = { "sub" }, Text = "Не в сети" },
                            },
                        },
                    },
                },
            };
        }

        // Right-click menu that removes the friend of the row.
        private ContextMenu CreateRemoveMenu()
        {
            // Built anew on each call, so every offline or online row gets its own menu instance
            // instead of one menu shared between rows.
            return new ContextMenu
            {
                Items =
                {
                    new MenuItem
                    {
                        // The command binds through the element named "Root", not the item's
                        // own DataContext, because the item's DataContext is the list entry;
                        // the parameter is that entry's FriendshipId. The menu sits in its own
                        // popup, so this lookup must still reach "Root" from there.
                        Classes = { "danger" },
                        Header = "Удалить из друзей",
                        [!MenuItem.CommandProperty] = RootCommand("RemoveFriendCommand"),
                        [!MenuItem.CommandParameterProperty] = new Binding("FriendshipId"),
                        Icon = new PathIcon { [!PathIcon.DataProperty] = new DynamicResourceExtension("PxTrash") },
                    },
                },
            };
        }

        // Incoming friend request entry with accept and reject buttons.
        private Control CreateIncomingRequestItem()
        {
            // This row is built step by step rather than with an initializer, but ends up with the
            // same head, text and action layout as the other rows. The extra "request" class lets
            // styles tell incoming requests apart from other "friend" rows.
            var border = new Border();
            border.Classes.Add("friend");
            border.Classes.Add("request");

            // A 52 px head slot, a star column for the text, and an Auto column that grows to fit
            // both action buttons.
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
            // Bind here does the same job as the [!Property] indexer used in the other rows. The
            // head appears once the loader resolves User.AvatarUrl.
            head.Bind(AsyncSkinHeadLoader.SourceProperty, new Binding("User.AvatarUrl"));
            // Same nearest-neighbour scaling as the other rows, so the 42 px head stays
            // pixel-sharp.
            RenderOptions.SetBitmapInterpolationMode(head, BitmapInterpolationMode.None);
            grid.Children.Add(head);

            var info = new StackPanel
            {
                Margin = new Avalonia.Thickness(12d, 0d, 8d, 0d),
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2d
            };
            // Without the column assignment the text panel would stay in column 0 and overlap the
            // head.
            Grid.SetColumn(info, 1);
            grid.Children.Add(info);

            var name = new TextBlock();
            name.Classes.Add("name");
            name.Bind(TextBlock.TextProperty, new Binding("User.Username"));
            info.Children.Add(name);

            var sub = new TextBlock();
            sub.Classes.Add("sub");
            // A fixed caption; only the name above it comes from the entry.
            sub.Text = "Хочет в друзья";
            info.Children.Add(sub);

            // Horizontal, so accept and reject sit side by side and together set the width of the
            // Auto column.
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            // Column 2 is the Auto column, so the buttons hug the right edge while the text column
            // takes what is left.
            Grid.SetColumn(actions, 2);
            grid.Children.Add(actions);

            var acceptButton = new Button3D();
            acceptButton.Classes.Add("act");
            acceptButton.Classes.Add("icon");
            ToolTip.SetTip(acceptButton, "Принять");
            acceptButton.Bind(Button.CommandProperty, RootCommand("AcceptFriendRequestCommand"));
            // The empty Binding hands the request entry itself to AcceptFriendRequestCommand, so
            // the command knows which request to accept.
            acceptButton.Bind(Button.CommandParameterProperty, new Binding());
            var acceptIcon = new PathIcon();
            // The geometry is read once here, unlike the DynamicResourceExtension used in the
            // other rows, so later resource changes do not reach this icon. If the lookup yields
            // nothing or a non-Geometry, the "as" cast leaves Data null and the button shows no
            // icon.
            acceptIcon.Data = FindAppResource("PxCheck") as Geometry;
            acceptButton.Content = acceptIcon;
            actions.Children.Add(acceptButton);

            var rejectButton = new Button3D();
            rejectButton.Classes.Add("act");
            rejectButton.Classes.Add("icon");
            // Only reject gets "dark", so accept keeps the default look and the two actions are
            // visually distinct.
            rejectButton.Classes.Add("dark");
            ToolTip.SetTip(rejectButton, "Отклонить");
            rejectButton.Bind(Button.CommandProperty, RootCommand("RejectFriendRequestCommand"));
            rejectButton.Bind(Button.CommandParameterProperty, new Binding());
            var rejectIcon = new PathIcon();
            // Read once, like the accept icon, so the same null case applies if "PxClose" is
            // missing or not a Geometry.
            rejectIcon.Data = FindAppResource("PxClose") as Geometry;
            rejectButton.Content = rejectIcon;
            actions.Children.Add(rejectButton);

            // The Border owns the whole tree: grid, head, text panel and both buttons.
            return border;
        }

        /// <summary>
        /// Playing rows differ from launcher rows only by the extra join button added in
        /// CreateOnlineFriendItem.
        /// </summary>
        private Control CreatePlayingFriendItem() => CreateOnlineFriendItem(true);

        /// <summary>
        /// Passing false skips the join button, leaving invite and the invite-answer buttons.
        /// </summary>
        private Control CreateLauncherFriendItem() => CreateOnlineFriendItem(false);

        // Online friend entry: coloured status line, invite or invite-answer buttons, and a join
        // button for friends who are in a game.
        private Control CreateOnlineFriendItem(bool playing)
        {
            // Same 42 px head, bound to User.AvatarUrl, as in every other row, so all kinds of
            // entry line up.
            var head = new Image
            {
                Width = 42, Height = 42, Margin = new Thickness(10, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                [!AsyncSkinHeadLoader.SourceProperty] = new Binding("User.AvatarUrl"),
            };
            // Pixel-sharp scaling, as for the other heads.
            RenderOptions.SetBitmapInterpolationMode(head, BitmapInterpolationMode.None);

            // Invite and join show while there is no incoming invite; accept and decline replace them.
            var actions = new StackPanel { [Grid.ColumnProperty] = 2, Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Added first, so in a playing row join stands left of invite. It shares
            // ShowRegularActions with invite, so both hide together when an invite arrives.
            if (playing)
                actions.Children.Add(CreateRowButton("JoinFriendCommand", "ShowRegularActions", "PxPlayBold", "Присоединиться", "PrimaryJoinBackground"));
            // The invite button shows text rather than an icon. InviteButtonText goes through the
            // "Upper" converter, which is looked up once here; if that resource is missing or is
            // not an IValueConverter, the converter is null and the text shows unchanged.
            // CanInvite drives IsEnabled, and InviteBackground sets the colour.
            actions.Children.Add(new Button3D
            {
                Classes = { "act", "text" },
                [!ContentControl.ContentProperty] = new Binding("InviteButtonText") { Converter = this.FindResource("Upper") as IValueConverter },
                [!Visual.IsVisibleProperty] = new Binding("ShowRegularActions"),
                [!Button.IsEnabledProperty] = new Binding("CanInvite"),
                [!TemplatedControl.BackgroundProperty] = new Binding("InviteBackground"),
                [!Button.CommandProperty] = RootCommand("InviteFriendCommand"),
                [!Button.CommandParameterProperty] = new Binding(),
            });
            // Visible only while ShowAcceptInviteAction is true. Its background binds to the
            // entry's AcceptInviteBackground, so it gets no "dark" class.
            actions.Children.Add(CreateRowButton("AcceptInviteCommand", "ShowAcceptInviteAction", "PxCheck", "Принять приглашение", "AcceptInviteBackground"));
            // A null background makes CreateRowButton add "dark" instead of binding a brush. Its
            // visibility follows ShowDeclineInviteAction, separately from accept.
            actions.Children.Add(CreateRowButton("DeclineInviteCommand", "ShowDeclineInviteAction", "PxClose", "Отклонить приглашение", null));

            // The "52,*,Auto" string gives the same three columns as the request rows. Unlike the
            // fixed captions elsewhere, the status line takes both its text and its colour from
            // the entry (StatusText, StatusColor).
            return new Border
            {
                Classes = { "friend" },
                ContextMenu = CreateRemoveMenu(),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("52,*,Auto"),
                    Children =
                    {
                        head,
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Margin = new Thickness(12, 0, 8, 0),
                            VerticalAlignment = VerticalAlignment.Center,
                            Spacing = 2,
                            Children =
                            {
                                new TextBlock { Classes = { "name" }, [!TextBlock.TextProperty] = new Binding("User.Username") },
                                new TextBlock
                                {
                                    Classes = { "sub" },
                                    [!TextBlock.TextProperty] = new Binding("StatusText"),
                                    [!TextBlock.ForegroundProperty] = new Binding("StatusColor"),
                                },
                            },
                        },
                        actions,
                    },
                },
            };
        }

        // Square icon button of a friend row; without a background binding it takes the dark look.
        private Button3D CreateRowButton(string command, string visibleWhen, string icon, string tip, string? background)
        {
            // The visibleWhen and background arguments are property paths on the row's entry, not
            // values. The icon resolves as a dynamic resource named by icon, and the command comes
            // from the root DataContext with the entry as parameter.
            var button = new Button3D
            {
                Classes = { "act", "icon" },
                [ToolTip.TipProperty] = tip,
                [!Visual.IsVisibleProperty] = new Binding(visibleWhen),
                [!Button.CommandProperty] = RootCommand(command),
                [!Button.CommandParameterProperty] = new Binding(),
                Content = new PathIcon { [!PathIcon.DataProperty] = new DynamicResourceExtension(icon) },
            };
            // Example: decline passes null, so the button gets the "dark" class. Join passes
            // "PrimaryJoinBackground", so Background binds to that entry property and no "dark"
            // class is added.
            if (background == null)
                button.Classes.Add("dark");
            else
                button.Bind(TemplatedControl.BackgroundProperty, new Binding(background));
            // The caller adds the button to its actions panel; nothing here sets a grid column
            // because the panel already sits in column 2.
            return button;
        }

        // Reads a command from the panel's DataContext through "Root"; a binding made in code
        // needs the name scope given explicitly.
        private Binding RootCommand(string commandName) => new("DataContext." + commandName)
        {
            ElementName = "Root",
            NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this))
        };

        /// <summary>
        /// Each call creates a new UpperConverter, returned as a plain object.
        /// </summary>
        private static object CreateUpperResource() => new UpperConverter();
    }
}

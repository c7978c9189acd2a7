/*
 * Builds the friends panel in code. InitializeComponent registers the control as Root in a new
 * name scope, adds a resource and installs class-based styles. It then sets Content to the tree
 * from CreateLayout: a header with a total counter, an add-friend row, and a scrolling stack of
 * groups. Each group is a header with a count badge over an ItemsControl, and per-kind factory
 * methods build the item controls. Lists, counts, status text and group visibility are bound by
 * path to the inherited DataContext. Theme brushes, fonts and icon geometries are read from
 * application resources once, while the tree is built.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.ViewModels.Components;
using Gml.Launcher.Views.Controls;

namespace Gml.Launcher.Views.Components
{
    public partial class FriendsComponent : UserControl
    {
        /// <summary>
        /// Root is registered before the scope is attached. Complete is called last, because a
        /// completed NameScope takes no more registrations. Styles are added before Content is
        /// assigned, so they already exist when the tree is first built.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            Name = "Root";
            nameScope.Register("Root", this);

            Resources.Add("Upper", CreateUpperResource());

            AddStyles();
            Content = CreateLayout();

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Returns null when there is no current Application. The result is read once, so each
        /// setter keeps the value found at construction and does not follow later resource changes.
        /// </summary>
        private static object? FindAppResource(string key) => Application.Current?.FindResource(key);

        /// <summary>
        /// The uint is ARGB with alpha in the top byte, so 0x00FFFFFF gives a fully transparent
        /// brush and values starting 0xFF give opaque ones.
        /// </summary>
        private static IBrush Brush(uint color) => new ImmutableSolidColorBrush(color);

        private void AddStyles()
        {
            // Friend rows get a transparent background rather than none. This gives the hover
            // transition a brush to animate from and keeps the whole row hit-testable, so
            // :pointerover also fires over empty areas of the row.
            Styles.Add(new Style(x => x.OfType<Border>().Class("friend"))
            {
                Setters =
                {
                    new Setter(Layoutable.HeightProperty, 66d),
                    new Setter(Layoutable.MarginProperty, new Thickness(16, 0, 16, 0)),
                    new Setter(Border.BackgroundProperty, Brush(0x00FFFFFF)),
                    new Setter(Border.BorderBrushProperty, Brush(0xFF202026)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1))
                }
            });

            // Uses the same selector as the style above, and both apply. This one only adds a 150
            // ms background transition, so the hover colour below fades in and out.
            Styles.Add(new Style(x => x.OfType<Border>().Class("friend"))
            {
                Setters =
                {
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new BrushTransition
                        {
                            Property = Border.BackgroundProperty,
                            Duration = TimeSpan.FromMilliseconds(150)
                        }
                    })
                }
            });

            Styles.Add(new Style(x => x.OfType<Border>().Class("friend").Class(":pointerover"))
            {
                Setters = { new Setter(Border.BackgroundProperty, Brush(0xFF14141A)) }
            });

            // Added after the base friend style, so for rows with the request class this border
            // brush is the one that wins.
            Styles.Add(new Style(x => x.OfType<Border>().Class("friend").Class("request"))
            {
                Setters = { new Setter(Border.BorderBrushProperty, Brush(0xFF5A2A3A)) }
            });

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("name"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 18d),
                    new Setter(TextBlock.ForegroundProperty, FindAppResource("VxText")),
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)
                }
            });

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("sub"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 15d),
                    new Setter(TextBlock.ForegroundProperty, FindAppResource("VxMuted")),
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)
                }
            });

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("group"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 16d),
                    new Setter(TextBlock.ForegroundProperty, FindAppResource("VxMuted")),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
                }
            });

            Styles.Add(new Style(x => x.OfType<Border>().Class("count"))
            {
                Setters =
                {
                    new Setter(Layoutable.MinWidthProperty, 26d),
                    new Setter(Layoutable.HeightProperty, 24d),
                    new Setter(Border.PaddingProperty, new Thickness(6, 0, 6, 0)),
                    new Setter(Border.BackgroundProperty, FindAppResource("VxLine")),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
                }
            });

            // The descendant selector styles the TextBlock that CreateCounter puts inside the
            // badge, so that text needs no local settings.
            Styles.Add(new Style(x => x.OfType<Border>().Class("count").Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 15d),
                    new Setter(TextBlock.ForegroundProperty, FindAppResource("VxSoft")),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
                }
            });

            // The pink background and the white-text rule after it must stay after the plain count
            // styles, or the later, plainer rules would override them.
            Styles.Add(new Style(x => x.OfType<Border>().Class("count").Class("pink"))
            {
                Setters = { new Setter(Border.BackgroundProperty, FindAppResource("VxPink")) }
            });

            Styles.Add(new Style(x => x.OfType<Border>().Class("count").Class("pink").Descendant().OfType<TextBlock>())
            {
                Setters = { new Setter(TextBlock.ForegroundProperty, Brush(0xFFFFFFFF)) }
            });

            // Only height, font size and padding are shared here. The text and icon variants below
            // differ only in width: 112 against a square 56.
            Styles.Add(new Style(x => x.OfType<Button3D>().Class("act"))
            {
                Setters =
                {
                    new Setter(Layoutable.HeightProperty, 56d),
                    new Setter(TemplatedControl.FontSizeProperty, 17d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0))
                }
            });

            Styles.Add(new Style(x => x.OfType<Button3D>().Class("act").Class("text"))
            {
                Setters = { new Setter(Layoutable.WidthProperty, 112d) }
            });

            Styles.Add(new Style(x => x.OfType<Button3D>().Class("act").Class("icon"))
            {
                Setters = { new Setter(Layoutable.WidthProperty, 56d) }
            });

            Styles.Add(new Style(x => x.OfType<Button3D>().Class("act").Descendant().OfType<PathIcon>())
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 26d),
                    new Setter(Layoutable.HeightProperty, 26d)
                }
            });

            // Copies the background, border, padding and top margin of CreateGroupHeader, so the
            // offline toggle looks like one more group header. It is 4 px taller, and the hand
            // cursor marks it as clickable.
            Styles.Add(new Style(x => x.OfType<ToggleButton>().Class("collapsed"))
            {
                Setters =
                {
                    new Setter(Layoutable.HeightProperty, 44d),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 16, 0, 0)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(20, 0, 16, 3)),
                    new Setter(TemplatedControl.BackgroundProperty, Brush(0xFF14141A)),
                    new Setter(TemplatedControl.BorderBrushProperty, Brush(0xFF222228)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 2, 0, 2)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                    new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
                }
            });

            // Reaches into the template part PART_ContentPresenter, so the hover and checked
            // colours go on the presenter inside the template, not on the ToggleButton.
            // Selectors.Or lets one setter list cover both states.
            Styles.Add(new Style(x => Selectors.Or(
                x.OfType<ToggleButton>().Class("collapsed").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                x.OfType<ToggleButton>().Class("collapsed").Class(":checked").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter")))
            {
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, Brush(0xFF1B1B22)),
                    new Setter(ContentPresenter.BorderBrushProperty, Brush(0xFF222228))
                }
            });
        }

        /// <summary>
        /// The pieces are created first and then placed by attached Grid row and column values, not
        /// by their order among the children.
        /// </summary>
        private Control CreateLayout()
        {
            var title = new TextBlock
            {
                Text = "ДРУЗЬЯ",
                FontSize = 24,
                Foreground = Brush(0xFFFFFFFF),
                VerticalAlignment = VerticalAlignment.Center
            };
            // SetValue takes the untyped resource object, so no cast is needed. The same applies
            // to the other resource lookups below.
            title.SetValue(TextBlock.FontFamilyProperty, FindAppResource("TenFont"));

            var header = new Border
            {
                Background = Brush(0xFF14141A),
                BorderBrush = Brush(0xFF222228),
                BorderThickness = new Thickness(0, 0, 0, 4),
                Padding = new Thickness(18, 0, 18, 0),
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children = { title, CreateCounter("FriendsCount", false) }
                }
            };

            var nameBox = new TextBox
            {
                Height = 46,
                BorderThickness = new Thickness(1),
                Background = Brush(0xFF0C0C0F),
                Watermark = "Ник друга, чтобы добавить"
            };
            nameBox.Classes.Add("vx");
            nameBox.SetValue(TemplatedControl.BorderBrushProperty, FindAppResource("VxLineHi"));
            // The Binding has no explicit mode, so TextBox.Text falls back to its default two-way
            // binding and typing writes SearchText back to the view model.
            nameBox.Bind(TextBox.TextProperty, new Binding("SearchText"));

            var addIcon = new PathIcon { Width = 22, Height = 22 };
            addIcon.SetValue(PathIcon.DataProperty, FindAppResource("PxUserPlus"));

            var addButton = new Button3D
            {
                Width = 46,
                Height = 46,
                Padding = new Thickness(0),
                Content = addIcon
            };
            // Column 1 of the "*,Auto" grid below. The button keeps its 46 px and the name box
            // fills the rest of the width.
            Grid.SetColumn(addButton, 1);
            addButton.Bind(Button.CommandProperty, new Binding("AddFriendCommand"));
            ToolTip.SetTip(addButton, "Добавить в друзья");

            var status = new TextBlock { FontSize = 14, TextWrapping = TextWrapping.Wrap };
            status.Bind(TextBlock.TextProperty, new Binding("StatusMessage"));
            status.SetValue(TextBlock.ForegroundProperty, FindAppResource("VxPinkText"));
            // Hidden while StatusMessage is null or empty, so the wrapped line takes no height
            // until there is a message.
            status.Bind(Visual.IsVisibleProperty, new Binding("StatusMessage") { Converter = StringConverters.IsNotNullOrEmpty });

            var addPanel = new StackPanel
            {
                Margin = new Thickness(16, 14, 16, 0),
                Spacing = 8,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children = { nameBox, addButton }
                    },
                    status
                }
            };
            // Row 1 of the outer grid. Its Auto height grows when the status line appears.
            Grid.SetRow(addPanel, 1);

            // The order here is the on-screen order. The playing and launcher groups take
            // visibility from their own collection through HasElementsConverter, while the two
            // request groups bind to view-model flags. Only incoming requests get the pink badge.
            // Each typed FuncDataTemplate ignores both lambda arguments and builds a new control
            // per item. The ItemsControl gives that control the item as DataContext, so its
            // bindings resolve against the FriendDto or FriendRequestDto.
            var groups = new StackPanel
            {
                Margin = new Thickness(0, 6, 0, 16),
                Children =
                {
                    CreateGroup("Играют", "PlayingFriends", HasElements("PlayingFriends"), false,
                        new FuncDataTemplate<FriendDto>((_, _) => CreatePlayingFriendItem())),
                    CreateGroup("В лаунчере", "LauncherFriends", HasElements("LauncherFriends"), false,
                        new FuncDataTemplate<FriendDto>((_, _) => CreateLauncherFriendItem())),
                    CreateGroup("Заявки", "IncomingRequests", new Binding("HasIncomingRequests"), true,
                        new FuncDataTemplate<FriendRequestDto>((_, _) => CreateIncomingRequestItem())),
                    CreateGroup("Отправленные", "OutgoingRequests", new Binding("HasOutgoingRequests"), false,
                        new FuncDataTemplate<FriendRequestDto>((_, _) => CreateOutgoingRequestItem())),
                    CreateOfflineGroup(),
                    CreateEmptyHint()
                }
            };

            // Disabling horizontal scrolling measures the groups at the viewport width, so long
            // names are trimmed and the hint wraps instead of widening the content.
            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = groups
            };
            Grid.SetRow(scroll, 2);

            // The header row is a fixed 58 px, the add panel takes its content height, and the
            // list takes what remains. The 6 px left margin leaves room for the edge strip.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions("58,Auto,*"),
                Margin = new Thickness(6, 0, 0, 0),
                Children = { header, addPanel, scroll }
            };

            // A decorative strip laid over the grid's left margin. It is not hit-testable, so it
            // never takes pointer input.
            var edge = new Border
            {
                Width = 6,
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = Brush(0xFF2A2A31),
                BorderBrush = Brush(0xFF3C3C46),
                BorderThickness = new Thickness(2, 0, 0, 0),
                IsHitTestVisible = false
            };

            // The Panel puts grid and edge in the same area. The edge is added later, so it draws
            // on top.
            return new Border
            {
                Background = Brush(0xFF0E0E12),
                Child = new Panel { Children = { grid, edge } }
            };
        }

        /// <summary>
        /// Each call creates its own converter instance. It is used wherever visibility follows a
        /// collection rather than a flag.
        /// </summary>
        private static Binding HasElements(string path) => new Binding(path) { Converter = new HasElementsConverter() };

        /// <summary>
        /// The badge text is bound to countPath, for example "FriendsCount" or
        /// "OfflineFriends.Count". Its look comes only from the count and pink style classes.
        /// </summary>
        private static Border CreateCounter(string countPath, bool pink)
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding(countPath));

            var counter = new Border { Child = text };
            counter.Classes.Add("count");
            if (pink)
            {
                counter.Classes.Add("pink");
            }

            return counter;
        }

        /// <summary>
        /// A plain, non-clickable header. Its box matches the collapsed toggle style, so fixed
        /// groups and the offline group line up.
        /// </summary>
        private static Border CreateGroupHeader(string title, string countPath, bool pink)
        {
            var caption = new TextBlock { Text = title };
            caption.Classes.Add("group");

            return new Border
            {
                Background = Brush(0xFF14141A),
                BorderBrush = Brush(0xFF222228),
                BorderThickness = new Thickness(0, 2, 0, 2),
                Margin = new Thickness(0, 16, 0, 10),
                Padding = new Thickness(20, 0, 16, 3),
                Height = 40,
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 10,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children = { caption, CreateCounter(countPath, pink) }
                }
            };
        }

        /// <summary>
        /// For itemsPath "IncomingRequests" the badge binds "IncomingRequests.Count", so the header
        /// and the list read one source path. The visibility binding hides the whole section,
        /// header included.
        /// </summary>
        private static StackPanel CreateGroup(string title, string itemsPath, IBinding visibility, bool pink, IDataTemplate template)
        {
            var section = new StackPanel();
            section.Bind(Visual.IsVisibleProperty, visibility);
            section.Children.Add(CreateGroupHeader(title, itemsPath + ".Count", pink));

            var list = new ItemsControl();
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            list.ItemTemplate = template;
            section.Children.Add(list);

            return section;
        }

        /// <summary>
        /// Unlike the other groups, the header here is a ToggleButton. Its IsChecked and the list's
        /// IsVisible both bind IsOfflineExpanded. IsChecked binds two-way by default, so a click
        /// writes the flag and the list shows or hides from that same value. The whole section,
        /// toggle included, hides through HasElements on OfflineFriends.
        /// </summary>
        private StackPanel CreateOfflineGroup()
        {
            var caption = new TextBlock { Text = "Не в сети" };
            caption.Classes.Add("group");

            var chevron = new PathIcon { Width = 18, Height = 18 };
            // Column 1 of the toggle's "*,Auto" grid pushes the chevron to the right edge, while
            // the caption and badge stay left.
            Grid.SetColumn(chevron, 1);
            chevron.SetValue(TemplatedControl.ForegroundProperty, FindAppResource("VxMuted"));
            chevron.SetValue(PathIcon.DataProperty, FindAppResource("PxChevronDown"));

            var toggle = new ToggleButton
            {
                Content = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 10,
                            Children = { caption, CreateCounter("OfflineFriends.Count", false) }
                        },
                        chevron
                    }
                }
            };
            toggle.Classes.Add("collapsed");
            toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsOfflineExpanded"));

            var list = new ItemsControl();
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding("OfflineFriends"));
            list.Bind(Visual.IsVisibleProperty, new Binding("IsOfflineExpanded"));
            // Same per-item pattern as the other groups: a new control per FriendDto, with the
            // item as its DataContext.
            list.ItemTemplate = new FuncDataTemplate<FriendDto>((_, _) => CreateOfflineFriendItem());

            var section = new StackPanel { Children = { toggle, list } };
            section.Bind(Visual.IsVisibleProperty, HasElements("OfflineFriends"));

            return section;
        }

        private static TextBlock CreateEmptyHint()
        {
            var hint = new TextBlock
            {
                Margin = new Thickness(18, 24, 18, 0),
                FontSize = 15,
                TextWrapping = TextWrapping.Wrap,
                Text = "Друзей пока нет. Впиши ник выше, чтобы отправить заявку."
            };
            hint.SetValue(TextBlock.ForegroundProperty, FindAppResource("VxMuted"));
            // A leading "!" in an Avalonia binding path negates the value, so the hint shows only
            // while HasFriends is false.
            hint.Bind(Visual.IsVisibleProperty, new Binding("!HasFriends"));

            return hint;
        }
    }
}

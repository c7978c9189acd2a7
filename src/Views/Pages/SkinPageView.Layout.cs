/*
 * Builds the whole skin page in code: shared styles, item templates, a top bar, a sidebar, a
 * preview column, a scrollable list of saved and base skins, and a modal editor overlay. Nearly
 * every control gets its data through string-path bindings against the view's DataContext, the
 * SkinPageViewModel, so renaming a view-model property breaks the binding without a compile error.
 * InitializeLayout does all of this in one pass: it registers templates and styles first, then
 * creates the controls, places them in a root grid as Content, and finally attaches and completes
 * a name scope. Two static helpers look up application resources and build top-to-bottom gradients
 * for the styles and borders.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Components;
using Gml.Launcher.Views.Controls;

namespace Gml.Launcher.Views.Pages;

public partial class SkinPageView : ReactiveUserControl<SkinPageViewModel>
{
    /// <summary>
    /// Builds the view's content in a fixed order. Templates and styles go on the control before
    /// its children exist, the root grid becomes Content near the end, and the name scope is
    /// attached and closed last.
    /// </summary>
    private void InitializeLayout()
    {
        // The view names itself "Root" and is the only element registered in the new scope, so
        // "Root" is the one name that lookups in this scope can resolve.
        Name = "Root";
        var nameScope = new NameScope();
        nameScope.Register("Root", this);

        // Item templates are chosen by the item's runtime type. Entries in MineCards/BaseSkins that
        // are neither type get no template from here.
        DataTemplates.Add(new FuncDataTemplate<AddSkinCard>((_, _) => BuildAddSkinCard()));
        // Both lambdas ignore the item and the name-scope arguments. Every card is therefore built
        // the same way and gets its data only through the DataContext the items control gives it.
        DataTemplates.Add(new FuncDataTemplate<SkinCardItem>((_, _) => BuildSkinCard()));

        // This is the base look for every card button. The styles added after it with extra
        // classes have higher specificity and override single setters, such as the border brush,
        // while the other setters here still apply.
        Styles.Add(new Style(x => x.OfType<Button>().Class("card"))
        {
            Setters =
            {
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(4)),
                new Setter(TemplatedControl.BorderBrushProperty, Brush.Parse("#FF262229")),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.BackgroundProperty, CreateVerticalGradient("#FF211D21", "#FF101014"))
            }
        });
        // Hover targets the PART_ContentPresenter inside the button template, not the button
        // itself. That presenter is the part the button theme's own hover state sets, so the
        // accent border here lands on the part that is actually drawn.
        Styles.Add(new Style(x => x.OfType<Button>().Class("card").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BorderBrushProperty, Brush.Parse("#FFDA5076"))
            }
        });
        // A card carrying both "card" and "worn" keeps the accent border even without hover. It
        // uses the same colour as the hover border, so a worn card looks the same whether or not
        // the pointer is over it.
        Styles.Add(new Style(x => x.OfType<Button>().Class("card").Class("worn"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BorderBrushProperty, Brush.Parse("#FFDA5076"))
            }
        });
        // Cards with the "add" class get a faint, mostly transparent white border in place of the
        // dark base border.
        Styles.Add(new Style(x => x.OfType<Button>().Class("card").Class("add"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BorderBrushProperty, Brush.Parse("#29FFFFFF"))
            }
        });
        // Gear buttons are fixed 34×34 squares pinned to the top-left of their container with a
        // 6-unit margin. Their idle background is fully transparent.
        Styles.Add(new Style(x => x.OfType<Button>().Class("gear"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 34d),
                new Setter(Layoutable.HeightProperty, 34d),
                new Setter(Layoutable.MarginProperty, new Thickness(6)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#00FFFFFF")),
                new Setter(TemplatedControl.ForegroundProperty, Brush.Parse("#FFD9D9D9")),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // As with cards, the hover colours go on the template's content presenter. The gear shows
        // an accent fill with white foreground only while the pointer is over it.
        Styles.Add(new Style(x => x.OfType<Button>().Class("gear").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brush.Parse("#FFDA5076")),
                new Setter(ContentPresenter.ForegroundProperty, Brushes.White)
            }
        });
        // Group headers are full-width toggles drawn as plain text over a 2-unit bottom rule. The
        // 14-unit right and bottom margin separates a header from the grid of cards under it.
        Styles.Add(new Style(x => x.OfType<ToggleButton>().Class("group"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#00FFFFFF")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 2)),
                new Setter(TemplatedControl.BorderBrushProperty, Brush.Parse("#0FFFFFFF")),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 8, 0, 10)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 14, 14)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // A single style covers both the checked and the hover presenter states. It keeps a header
        // transparent with the same faint rule, so a group header looks identical whether it is
        // expanded, hovered or idle.
        Styles.Add(new Style(x => Selectors.Or(
            x.OfType<ToggleButton>().Class("group").Class(":checked").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
            x.OfType<ToggleButton>().Class("group").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter")))
        {
            // These values repeat the idle background and border on purpose. Without them, the
            // theme's checked and hover colours would show through on the presenter.
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brush.Parse("#00FFFFFF")),
                new Setter(ContentPresenter.BorderBrushProperty, Brush.Parse("#0FFFFFFF"))
            }
        });
        // Cape tiles are fixed 128×74 toggles with a 3-unit dark border. The muted foreground
        // comes from the VxMuted application resource, and a missing resource leaves the setter
        // value null.
        Styles.Add(new Style(x => x.OfType<ToggleButton>().Class("cape"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 128d),
                new Setter(Layoutable.HeightProperty, 74d),
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FF141217")),
                new Setter(TemplatedControl.BorderBrushProperty, Brush.Parse("#FF2C2C30")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(3)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.ForegroundProperty, FindStaticResource("VxMuted")),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // A checked cape tile gets the accent border and white text on its presenter. The
        // background repeats the idle colour so the theme's checked fill does not replace it.
        Styles.Add(new Style(x => x.OfType<ToggleButton>().Class("cape").Class(":checked").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brush.Parse("#FF141217")),
                new Setter(ContentPresenter.BorderBrushProperty, Brush.Parse("#FFDA5076")),
                new Setter(ContentPresenter.ForegroundProperty, Brushes.White)
            }
        });
        // Section captions in the editor use this class: 16-point muted text with 6 units of space
        // above.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("label"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 16d),
                new Setter(TextBlock.ForegroundProperty, FindStaticResource("VxMuted")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 6, 0, 0))
            }
        });

        // The top bar spans all three root columns in row 0. ActivePage is the fixed string
        // "skin", and the online count and navigation commands come from the view model.
        var topBar = new TopBar
        {
            [Grid.ColumnSpanProperty] = 3,
            ActivePage = "skin",
            [!TopBar.OnlineProperty] = new Binding("TotalOnline"),
            [!TopBar.HomeCommandProperty] = new Binding("HomeCommand"),
            [!TopBar.SkinCommandProperty] = new Binding("GoSkinCommand"),
            [!TopBar.ScreenshotsCommandProperty] = new Binding("GoScreenshotsCommand")
        };

        // The sidebar sits in row 1, column 0 of the root grid. LauncherUser.Name is a nested
        // path, so the user name updates only when the binding can observe that chain.
        var sidebar = new ModesSidebar
        {
            [Grid.RowProperty] = 1,
            [!ModesSidebar.ProfilesProperty] = new Binding("Profiles"),
            [!ModesSidebar.SelectedProfileProperty] = new Binding("SelectedMode"),
            [!ModesSidebar.SelectCommandProperty] = new Binding("SelectModeCommand"),
            [!ModesSidebar.UserNameProperty] = new Binding("LauncherUser.Name"),
            [!ModesSidebar.TextureUrlProperty] = new Binding("TextureUrl"),
            [!ModesSidebar.SparkBalanceProperty] = new Binding("SparkBalance"),
            [!ModesSidebar.SettingsCommandProperty] = new Binding("GoSettingsCommand"),
            [!ModesSidebar.SwitchAccountCommandProperty] = new Binding("SwitchAccountCommand"),
            [!ModesSidebar.LogoutCommandProperty] = new Binding("LogoutCommand")
        };

        // The preview frame keeps an accent-coloured background behind the web view. While
        // IsEditorOpen is true the web view is hidden and only that fill shows, which complements
        // the overlay's own IsEditorOpen visibility.
        var skinViewer = new Border
        {
            BorderBrush = Brush.Parse("#FF222222"),
            BorderThickness = new Thickness(5),
            Background = Brush.Parse("#FFDA5076"),
            Child = new MyNativeWebView
            {
                [!NativeWebView.SourceProperty] = new Binding("WebViewUrl"),
                [!Visual.IsVisibleProperty] = new Binding("!IsEditorOpen"),
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            }
        };

        // The account's model type under the preview; "dark" marks the option not chosen, as in the
        // editor's arm type.
        var classicModelButton = new Button3D
        {
            Height = 46,
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = "ОБЫЧНАЯ",
            [!Button.CommandProperty] = new Binding("SelectClassicModelCommand")
        };
        // Classic turns dark when IsSlimModel is true. For example, with IsSlimModel = true the
        // classic button is dark and the slim button, bound to the negation, is not.
        classicModelButton.BindClass("dark", new Binding("IsSlimModel"), null!);
        var slimModelButton = new Button3D
        {
            [Grid.ColumnProperty] = 2,
            Height = 46,
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = "ТОНКАЯ",
            [!Button.CommandProperty] = new Binding("SelectSlimModelCommand")
        };
        // This binding must stay the negation of the classic button's binding, so that exactly one
        // model button shows as chosen.
        slimModelButton.BindClass("dark", new Binding("!IsSlimModel"), null!);
        // The DockPanel relies on child order. The button grid is docked to the bottom, and
        // skinViewer, as the last child, fills whatever height remains above it.
        var previewColumn = new DockPanel
        {
            Children =
            {
                new Grid
                {
                    // The grid's columns "*,8,*" split the width evenly between the two model
                    // buttons around an 8-unit gap.
                    [DockPanel.DockProperty] = Dock.Bottom,
                    ColumnDefinitions = new ColumnDefinitions("*,8,*"),
                    Margin = new Thickness(0, 10, 0, 0),
                    Children = { classicModelButton, slimModelButton }
                },
                skinViewer
            }
        };

        // The list panel sits in column 2 of the content grid. Horizontal scrolling is disabled,
        // so its children are measured to the viewport width; only vertical scrolling appears, and
        // only when the content is taller than the viewport.
        var skinsList = new Border
        {
            [Grid.ColumnProperty] = 2,
            BorderBrush = Brush.Parse("#FF222222"),
            BorderThickness = new Thickness(5),
            Background = Brush.Parse("#FF0D0D10"),
            Child = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(20, 12, 6, 8),
                Content = new StackPanel
                {
                    Children =
                    {
                        new ToggleButton
                        {
                            // IsChecked uses the ToggleButton default two-way binding, so clicking
                            // the header writes IsMineOpen. The ItemsControl below reads the same
                            // property for its visibility, which makes the header expand and
                            // collapse the saved-skins grid.
                            Classes = { "group" },
                            [!ToggleButton.IsCheckedProperty] = new Binding("IsMineOpen"),
                            Content = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 10,
                                Children =
                                {
                                    new PathIcon
                                    {
                                        // The cast with as yields null if the resource is missing
                                        // or is not a Geometry, and the icon then draws nothing.
                                        // The chevron is the same resource in both states and does
                                        // not change with IsChecked.
                                        Data = FindStaticResource("PxChevronDown") as Geometry,
                                        Width = 18,
                                        Height = 18,
                                        Foreground = Brush.Parse("#B3FFFFFF")
                                    },
                                    new TextBlock
                                    {
                                        Text = "Мои скины",
                                        FontSize = 18,
                                        Foreground = Brushes.White
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("SavedCountText"),
                                        FontSize = 18,
                                        Foreground = FindStaticResource("VxMuted") as IBrush
                                    }
                                }
                            }
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("MineCards"),
                            [!Visual.IsVisibleProperty] = new Binding("IsMineOpen"),
                            ItemsPanel = SkinGridPanelTemplate
                        },
                        new ToggleButton
                        {
                            Classes = { "group" },
                            [!ToggleButton.IsCheckedProperty] = new Binding("IsBaseOpen"),
                            Margin = new Thickness(0, 6, 14, 14),
                            Content = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 10,
                                Children =
                                {
                                    new PathIcon
                                    {
                                        // The base group repeats the saved group's header, except
                                        // that it has no count text and uses an explicit top
                                        // margin of 6. It toggles IsBaseOpen, which in turn shows
                                        // or hides the BaseSkins grid below.
                                        Data = FindStaticResource("PxChevronDown") as Geometry,
                                        Width = 18,
                                        Height = 18,
                                        Foreground = Brush.Parse("#B3FFFFFF")
                                    },
                                    new TextBlock
                                    {
                                        Text = "Базовые скины",
                                        FontSize = 18,
                                        Foreground = Brushes.White
                                    }
                                }
                            }
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("BaseSkins"),
                            [!Visual.IsVisibleProperty] = new Binding("IsBaseOpen"),
                            ItemsPanel = SkinGridPanelTemplate
                        }
                    }
                }
            }
        };

        // The content grid fills row 1, column 2 of the root. Its columns give 380 units to the
        // preview, a 20-unit gap, and the rest to the skin list.
        var contentGrid = new Grid
        {
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 2,
            ColumnDefinitions = new ColumnDefinitions("380,20,*"),
            Margin = new Thickness(20),
            Background = FindStaticResource("VxBg") as IBrush,
            Children = { previewColumn, skinsList }
        };

        // The header is a two-column grid: the star column holds the stacked titles, and the Auto
        // column holds a 38×38 close button. A 4-unit bottom border separates the header from the
        // editor body.
        var editorHeader = new Border
        {
            Padding = new Thickness(22, 18, 22, 18),
            BorderBrush = Brush.Parse("#FF2C2C30"),
            BorderThickness = new Thickness(0, 0, 0, 4),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children =
                {
                    new TextBlock
                    {
                        // Both titles sit in the same grid cell, and only their visibility
                        // bindings decide which one shows. If neither EditingIsSaved nor
                        // EditingIsBase is true, the header has no title.
                        Text = "РЕДАКТИРОВАНИЕ СКИНА",
                        [!Visual.IsVisibleProperty] = new Binding("EditingIsSaved"),
                        FontFamily = FindStaticResource("TenFont") as FontFamily ?? FontFamily.Default,
                        FontSize = 24,
                        Foreground = Brushes.White,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = "БАЗОВЫЙ СКИН",
                        [!Visual.IsVisibleProperty] = new Binding("EditingIsBase"),
                        FontFamily = FindStaticResource("TenFont") as FontFamily ?? FontFamily.Default,
                        FontSize = 24,
                        Foreground = Brushes.White,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new Button
                    {
                        [Grid.ColumnProperty] = 1,
                        Width = 38,
                        Height = 38,
                        Padding = new Thickness(0),
                        Background = Brush.Parse("#FF2A2A30"),
                        CornerRadius = new CornerRadius(0),
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        [!Button.CommandProperty] = new Binding("CloseEditorCommand"),
                        [ToolTip.TipProperty] = "Закрыть",
                        Content = new PathIcon
                        {
                            Data = FindStaticResource("PxClose") as Geometry,
                            Foreground = Brushes.White
                        }
                    }
                }
            }
        };

        // The image is fed through the AsyncSkinRenderLoader attached property bound to
        // EditPreviewUrl, not through Image.Source.
        var skinPreview = new Image
        {
            [!AsyncSkinRenderLoader.SourceProperty] = new Binding("EditPreviewUrl"),
            Margin = new Thickness(20)
        };
        // Nearest-neighbour sampling keeps the rendered skin's pixels sharp when it is scaled up
        // inside the 300-unit frame, instead of blurring them.
        RenderOptions.SetBitmapInterpolationMode(skinPreview, BitmapInterpolationMode.None);

        // Unlike the arm-type buttons, this button always carries the "dark" class, with no
        // binding.
        var replaceTextureButton = new Button3D
        {
            Classes = { "dark" },
            Height = 46,
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Children =
                {
                    new PathIcon { Data = FindStaticResource("PxUpload") as Geometry },
                    new TextBlock
                    {
                        Text = "ЗАМЕНИТЬ ТЕКСТУРУ",
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            }
        };
        // This button is wired to a code-behind click handler rather than a view-model command, so
        // its behaviour lives in ReplaceTextureClick.
        replaceTextureButton.Click += ReplaceTextureClick;

        // The editor's arm type uses its own commands and EditIsSlim. It is separate from the
        // account-level IsSlimModel pair under the preview, so changing one does not visibly move
        // the other's buttons.
        var classicArmsButton = new Button3D
        {
            Height = 46,
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = "ОБЫЧНЫЕ",
            [!Button.CommandProperty] = new Binding("EditClassicCommand")
        };
        // "dark" marks the option that is not chosen. Classic arms turn dark while EditIsSlim is
        // true, so the selected arm type is the one without the class.
        classicArmsButton.BindClass("dark", new Binding("EditIsSlim"), null!);

        var slimArmsButton = new Button3D
        {
            [Grid.ColumnProperty] = 2,
            Height = 46,
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = "ТОНКИЕ",
            [!Button.CommandProperty] = new Binding("EditSlimCommand")
        };
        // The inverse of the classic button: slim arms turn dark when EditIsSlim is false. The two
        // bindings must stay negations of each other, or both or neither will look selected.
        slimArmsButton.BindClass("dark", new Binding("!EditIsSlim"), null!);

        // Unlike the other two cape tiles, this toggle's checked state has no binding and starts
        // false. Its click goes to the code-behind handler UploadCapeClick.
        var uploadCapeButton = new ToggleButton
        {
            Classes = { "cape" },
            IsChecked = false,
            [ToolTip.TipProperty] = "Загрузить плащ",
            Content = new StackPanel
            {
                Spacing = 6,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    new PathIcon
                    {
                        // A missing PxPlus resource leaves the icon without data, but the
                        // "Загрузить" caption still shows.
                        Data = FindStaticResource("PxPlus") as Geometry,
                        HorizontalAlignment = HorizontalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = "Загрузить",
                        FontSize = 15,
                        HorizontalAlignment = HorizontalAlignment.Center
                    }
                }
            }
        };
        // Like the texture button, the upload action runs in code-behind rather than through a
        // view-model command.
        uploadCapeButton.Click += UploadCapeClick;

        // The body grid gives 220 units to the preview frame, a 24-unit gap, and the rest to the
        // stacked editor controls in column 2.
        var editorBody = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("220,24,*"),
            Margin = new Thickness(22),
            Children =
            {
                new Border
                {
                    // The frame's height is fixed at 300 and its width comes from the 220-unit
                    // column. With the 20-unit margin on skinPreview, the image gets roughly
                    // 172×252 after the 4-unit border.
                    Height = 300,
                    BorderBrush = Brush.Parse("#FF222222"),
                    BorderThickness = new Thickness(4),
                    Background = CreateVerticalGradient("#FFDA5076", "#FF5E2736"),
                    Child = skinPreview
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 2,
                    Spacing = 10,
                    Children =
                    {
                        new TextBlock { Classes = { "label" }, Text = "Текстура" },
                        replaceTextureButton,
                        new TextBlock { Classes = { "label" }, Text = "Тип рук" },
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,8,*"),
                            Children = { classicArmsButton, slimArmsButton }
                        },
                        new TextBlock { Classes = { "label" }, Text = "Плащ" },
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            Children =
                            {
                                new ToggleButton
                                {
                                    // OneWay stops the toggle's own click from writing back into
                                    // EditCapeNone. The checked state changes only when the view
                                    // model raises it, after EditCapeNoneCommand runs.
                                    Classes = { "cape" },
                                    [!ToggleButton.IsCheckedProperty] = new Binding("EditCapeNone") { Mode = BindingMode.OneWay },
                                    [!Button.CommandProperty] = new Binding("EditCapeNoneCommand"),
                                    Content = new StackPanel
                                    {
                                        Spacing = 6,
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Children =
                                        {
                                            new PathIcon
                                            {
                                                // This tile and the "Мой плащ" tile bind to
                                                // EditCapeNone and its negation, so while both are
                                                // visible exactly one of them shows as checked.
                                                Data = FindStaticResource("PxClose") as Geometry,
                                                HorizontalAlignment = HorizontalAlignment.Center
                                            },
                                            new TextBlock
                                            {
                                                Text = "Нет",
                                                FontSize = 15,
                                                HorizontalAlignment = HorizontalAlignment.Center
                                            }
                                        }
                                    }
                                },
                                new ToggleButton
                                {
                                    Classes = { "cape" },
                                    [!Visual.IsVisibleProperty] = new Binding("HasCape"),
                                    [!ToggleButton.IsCheckedProperty] = new Binding("!EditCapeNone") { Mode = BindingMode.OneWay },
                                    [!Button.CommandProperty] = new Binding("EditCapeMineCommand"),
                                    [ToolTip.TipProperty] = "Мой плащ",
                                    Content = new StackPanel
                                    {
                                        Spacing = 6,
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Children =
                                        {
                                            new PathIcon
                                            {
                                                // This tile appears only while HasCape is true. When
                                                // it is hidden, the "Нет" tile and the upload tile
                                                // are the only cape choices shown.
                                                Data = FindStaticResource("PxCheck") as Geometry,
                                                HorizontalAlignment = HorizontalAlignment.Center
                                            },
                                            new TextBlock
                                            {
                                                Text = "Мой плащ",
                                                FontSize = 15,
                                                HorizontalAlignment = HorizontalAlignment.Center
                                            }
                                        }
                                    }
                                },
                                uploadCapeButton
                            }
                        }
                    }
                }
            }
        };

        // The columns "Auto,*,Auto,10,Auto" put delete at the far left, let the star column push
        // cancel and save to the right edge, and leave a 10-unit gap between those two buttons.
        var ownSkinActions = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,10,Auto"),
            Margin = new Thickness(22, 0, 22, 22),
            [!Visual.IsVisibleProperty] = new Binding("EditingIsSaved"),
            Children =
            {
                new Button3D
                {
                    // Delete and save are disabled while IsEditorSaving. Cancel stays enabled, so the
                    // editor can be closed during a pending operation.
                    Classes = { "red" },
                    Height = 52,
                    FontSize = 18,
                    [!Button.CommandProperty] = new Binding("DeleteSkinCommand"),
                    [!InputElement.IsEnabledProperty] = new Binding("!IsEditorSaving"),
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 10,
                        Children =
                        {
                            new PathIcon { Data = FindStaticResource("PxTrash") as Geometry },
                            new TextBlock
                            {
                                Text = "УДАЛИТЬ",
                                VerticalAlignment = VerticalAlignment.Center
                            }
                        }
                    }
                },
                new Button3D
                {
                    [Grid.ColumnProperty] = 2,
                    Classes = { "dark" },
                    Height = 52,
                    FontSize = 18,
                    Content = "ОТМЕНА",
                    [!Button.CommandProperty] = new Binding("CloseEditorCommand")
                },
                new Button3D
                {
                    [Grid.ColumnProperty] = 4,
                    Height = 52,
                    FontSize = 18,
                    Content = "СОХРАНИТЬ СКИН",
                    [!Button.CommandProperty] = new Binding("SaveEditCommand"),
                    [!InputElement.IsEnabledProperty] = new Binding("!IsEditorSaving")
                }
            }
        };

        // Same column layout as the own-skin actions. Here cancel takes the left slot, and "В МОИ
        // СКИНЫ" follows CanAddSkin instead of IsEditorSaving.
        var baseSkinActions = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,10,Auto"),
            Margin = new Thickness(22, 0, 22, 22),
            [!Visual.IsVisibleProperty] = new Binding("EditingIsBase"),
            Children =
            {
                new Button3D
                {
                    // Shown only while EditingIsBase, in the same place as the own-skin action
                    // row, so only one row is visible at a time.
                    Classes = { "dark" },
                    Height = 52,
                    FontSize = 18,
                    Content = "ОТМЕНА",
                    [!Button.CommandProperty] = new Binding("CloseEditorCommand")
                },
                new Button3D
                {
                    [Grid.ColumnProperty] = 2,
                    Classes = { "dark" },
                    Height = 52,
                    FontSize = 18,
                    Content = "В МОИ СКИНЫ",
                    [!Button.CommandProperty] = new Binding("AddEditedToMineCommand"),
                    [!InputElement.IsEnabledProperty] = new Binding("CanAddSkin")
                },
                new Button3D
                {
                    [Grid.ColumnProperty] = 4,
                    Height = 52,
                    FontSize = 18,
                    Content = "НАДЕТЬ",
                    [!Button.CommandProperty] = new Binding("WearEditedCommand"),
                    [!InputElement.IsEnabledProperty] = new Binding("!IsEditorSaving")
                }
            }
        };

        // The overlay spans both rows and all three columns of the root grid and is added last, so
        // it draws above everything else. Its mostly opaque dark background dims the page behind
        // the editor while IsEditorOpen is true.
        var editorOverlay = new Grid
        {
            [Grid.RowSpanProperty] = 2,
            [Grid.ColumnSpanProperty] = 3,
            Background = Brush.Parse("#D1050508"),
            [!Visual.IsVisibleProperty] = new Binding("IsEditorOpen"),
            Children =
            {
                new Border
                {
                    // The dialog has a fixed width of 640 and is centred both ways. Its height
                    // follows the stacked header, body and action rows, and only one action row is
                    // visible, chosen by EditingIsSaved or EditingIsBase.
                    Width = 640,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    BorderBrush = Brush.Parse("#FF2C2C30"),
                    BorderThickness = new Thickness(5),
                    Background = CreateVerticalGradient("#FF211D21", "#FF121016"),
                    Child = new StackPanel
                    {
                        Children = { editorHeader, editorBody, ownSkinActions, baseSkinActions }
                    }
                }
            }
        };

        // The root grid has a 60-unit top bar row and a content row, with a 300-unit sidebar
        // column, a 10-unit gap and the content column. Child order sets drawing order, which is
        // why editorOverlay comes last.
        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("60,*"),
            ColumnDefinitions = new ColumnDefinitions("300,10,*"),
            Background = FindStaticResource("VxWindow") as IBrush,
            Children = { topBar, sidebar, contentGrid, editorOverlay }
        };

        // The scope is attached only after all content exists. Calling Complete then closes it to
        // further registrations, so "Root" remains its only entry.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Returns null when there is no current Application or the key is not found. Callers that cast
    /// with as then pass null on, so a missing resource shows up as an unset brush, geometry or
    /// font rather than an exception.
    /// </summary>
    private static object? FindStaticResource(string key)
        => Application.Current?.FindResource(key);

    /// <summary>
    /// The gradient runs from the horizontal centre of the top edge (0.5, 0) to the bottom edge
    /// (0.5, 1) in relative units. For example, "#FF211D21" fills the top and blends into
    /// "#FF101014" at the bottom. Color.Parse throws on a string it cannot parse.
    /// </summary>
    private static LinearGradientBrush CreateVerticalGradient(string top, string bottom) => new()
    {
        StartPoint = new RelativePoint(0.5, 0, RelativeUnit.Relative),
        EndPoint = new RelativePoint(0.5, 1, RelativeUnit.Relative),
        GradientStops =
        {
            new GradientStop(Color.Parse(top), 0),
            new GradientStop(Color.Parse(bottom), 1)
        }
    };
}

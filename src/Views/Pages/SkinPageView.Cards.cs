/*
 * Builds the skin library's cards in code: a template for the add-skin card, a template for each
 * skin card, and a four-column grid panel to hold them. Page-level state and commands are reached
 * through this view's DataContext, while per-skin values such as Url and IsWorn bind to each
 * card's own data item. Font, gear and check resources are looked up from this view each time a
 * card is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.ViewModels.Pages;

namespace Gml.Launcher.Views.Pages;

public partial class SkinPageView : ReactiveUserControl<SkinPageViewModel>
{
    /// <summary>
    /// Each read of this property creates a new template, and the template ignores its data item,
    /// building a fresh add card every time it is used.
    /// </summary>
    internal IDataTemplate AddSkinCardTemplate => new FuncDataTemplate<object>((_, _) => BuildAddSkinCard());

    internal IDataTemplate SkinCardTemplate => new FuncDataTemplate<object>((_, _) => BuildSkinCard());

    /// <summary>
    /// Cards fill equal-width cells row by row, so nine cards take three rows, with the last row
    /// holding one card.
    /// </summary>
    internal static ITemplate<Panel?> SkinGridPanelTemplate => new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 4 });

    private Control BuildAddSkinCard()
    {
        // The height matches the skin card so grid rows stay even, and the right and bottom
        // margins space neighbouring cards apart.
        var panel = new Panel
        {
            Height = 236,
            Margin = new Thickness(0, 0, 14, 14)
        };

        var addButton = new Button();
        addButton.Classes.Add("card");
        addButton.Classes.Add("add");
        addButton.Click += AddSkinClick;
        // The card's own DataContext is not the page view model, so the binding starts from this
        // view and walks to its DataContext. Not disables the button while IsLibraryBusy is true.
        addButton.Bind(InputElement.IsEnabledProperty, new Binding("DataContext.IsLibraryBusy")
        {
            Source = this,
            Converter = BoolConverters.Not
        });

        var content = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 10
        };

        var plus = new TextBlock
        {
            Text = "+",
            FontSize = 54,
            Foreground = Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // TenFont applies only when the resource exists and is a FontFamily; otherwise the plus
        // sign keeps the default font.
        if (this.FindResource("TenFont") is FontFamily font)
            plus.FontFamily = font;
        content.Children.Add(plus);

        content.Children.Add(new TextBlock
        {
            Text = "Добавить скин",
            FontSize = 17,
            Foreground = Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Center
        });

        // White with 0x66 alpha, about 40 percent opacity, so this hint reads dimmer than the
        // title above it.
        content.Children.Add(new TextBlock
        {
            Text = "PNG 64×64",
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.FromUInt32(0x66FFFFFF)),
            HorizontalAlignment = HorizontalAlignment.Center
        });

        addButton.Content = content;
        panel.Children.Add(addButton);
        return panel;
    }

    private Control BuildSkinCard()
    {
        var panel = new Panel
        {
            Height = 236,
            Margin = new Thickness(0, 0, 14, 14)
        };

        var wearButton = new Button();
        wearButton.Classes.Add("card");
        // Adds the worn class while the item's IsWorn is true, so styles can mark the worn skin
        // differently.
        wearButton.BindClass("worn", new Binding("IsWorn"), null!);
        // The command comes from the page view model through this view, and the empty-path binding
        // on the next line passes the card's own skin item as its parameter.
        wearButton.Bind(Button.CommandProperty, new Binding("DataContext.WearSkinCommand") { Source = this });
        wearButton.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(wearButton, "Надеть этот скин");

        var preview = new Image
        {
            Margin = new Thickness(18, 28, 18, 10)
        };
        // The skin Url goes to AsyncSkinRenderLoader's attached property instead of being set as
        // Source directly.
        preview.Bind(AsyncSkinRenderLoader.SourceProperty, new Binding("Url"));
        // Nearest-neighbour scaling keeps the low-resolution skin pixels sharp rather than blurred
        // when enlarged.
        RenderOptions.SetBitmapInterpolationMode(preview, BitmapInterpolationMode.None);
        wearButton.Content = preview;
        panel.Children.Add(wearButton);

        // Shares the panel with the wear button and is added after it, so it is drawn on top and
        // takes clicks in its own area.
        var gearButton = new Button();
        gearButton.Classes.Add("gear");
        gearButton.Bind(Button.CommandProperty, new Binding("DataContext.EditSkinCommand") { Source = this });
        gearButton.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(gearButton, "Настроить");
        gearButton.Content = new PathIcon
        {
            Data = this.FindResource("PxGear") as Geometry,
            Width = 24,
            Height = 24
        };
        panel.Children.Add(gearButton);

        // Added last so it draws above both buttons; with hit testing off, clicks pass through it
        // to the wear button beneath.
        var wornMark = new Border
        {
            Width = 28,
            Height = 28,
            Margin = new Thickness(10),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Background = new SolidColorBrush(Color.FromUInt32(0xFFDA5076)),
            BorderBrush = Brushes.White,
            BorderThickness = new Thickness(2),
            IsHitTestVisible = false,
            Child = new PathIcon
            {
                Data = this.FindResource("PxCheck") as Geometry,
                Width = 18,
                Height = 18,
                Foreground = Brushes.White
            }
        };
        // Visible only for the worn skin, in step with the worn class on the wear button.
        wornMark.Bind(Visual.IsVisibleProperty, new Binding("IsWorn"));
        panel.Children.Add(wornMark);

        return panel;
    }
}

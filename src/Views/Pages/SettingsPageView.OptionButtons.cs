/*
 * Builds the settings page's language buttons and mirror option buttons in code. Each button is
 * bound to one list item, and its look follows that item's IsSelected. Clicking either kind of
 * button sends its item as the command parameter to a command on the DataContext of the element
 * named "Root", which CreateRootCommandBinding reaches through this view's name scope. Theme
 * brushes and a font are looked up as resources and applied only when they are found with the
 * expected type.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Svg.Skia;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Controls;

namespace Gml.Launcher.Views.Pages {

	public partial class SettingsPageView : ReactiveUserControl<SettingsPageViewModel> {

		private static Control CreateLanguagesPanel()
		{
			// Two columns lay the language buttons out in rows of two, so five languages take
			// three rows.
			return new UniformGrid { Columns = 2 };
		}

		private Control CreateLanguageButton()
		{
			var button = new Button3D
			{
				Height = 46,
				FontSize = 15,
				Margin = new Thickness(0, 3, 8, 3),
				HorizontalAlignment = HorizontalAlignment.Stretch
			};
			button.Bind(Button.CommandProperty, CreateRootCommandBinding("SelectLanguageCommand"));
			// A Binding with no path passes the button's own DataContext, the list item, as the
			// command parameter.
			button.Bind(Button.CommandParameterProperty, new Binding());
			// The "dark" class is on exactly when IsSelected is false, which is what dims the flag
			// and name of languages not chosen.
			button.BindClass("dark", new Binding("!IsSelected"), null);

			var content = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				Spacing = 10
			};
			button.Content = content;

			// The assembly's resource root is given as the base URI, against which the bound
			// IconPath is resolved.
			var icon = new Avalonia.Svg.Skia.Svg(new Uri($"avares://{typeof(SettingsPageView).Assembly.GetName().Name}/"));
			content.Children.Add(icon);
			icon.Bind(Avalonia.Svg.Skia.Svg.PathProperty, new Binding("Language.IconPath"));
			icon.Width = 20;
			icon.Height = 14;

			var name = new TextBlock();
			content.Children.Add(name);
			name.Bind(TextBlock.TextProperty, new Binding("Language.Name"));
			name.VerticalAlignment = VerticalAlignment.Center;
			// If the resource is missing or is not a FontFamily, the inherited font is kept.
			if (this.TryFindResource("RusFont", out var font) && font is FontFamily fontFamily)
				name.FontFamily = fontFamily;

			return button;
		}

		private Control CreateOptionButton()
		{
			var button = new Button();
			button.Bind(Button.CommandProperty, CreateRootCommandBinding("SelectMirrorCommand"));
			button.Bind(Button.CommandParameterProperty, new Binding());
			button.Classes.Add("radio");
			button.BindClass("on", new Binding("IsSelected"), null);

			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("18,12,*,Auto")
			};
			button.Content = grid;

			var indicator = new Border
			{
				Width = 18,
				Height = 18,
				BorderThickness = new Thickness(2, 2, 2, 2),
				BorderBrush = new ImmutableSolidColorBrush(0xFF6B6C7B)
			};
			grid.Children.Add(indicator);

			var marker = new Border
			{
				Margin = new Thickness(2, 2, 2, 2)
			};
			indicator.Child = marker;
			if (this.TryFindResource("VxPink", out var pink) && pink is IBrush pinkBrush)
				marker.Background = pinkBrush;
			// The marker fills the indicator inside a 2 px margin and shows only for the selected
			// item.
			marker.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));

			var title = new TextBlock();
			grid.Children.Add(title);
			Grid.SetColumn(title, 2);
			title.Bind(TextBlock.TextProperty, new Binding("Name"));
			title.FontSize = 15;
			if (this.TryFindResource("VxText", out var text) && text is IBrush textBrush)
				title.Foreground = textBrush;
			title.VerticalAlignment = VerticalAlignment.Center;
			// The Auto column is measured first, so a long title is trimmed instead of pushing the
			// ping text out.
			title.TextTrimming = TextTrimming.CharacterEllipsis;

			var subtitle = new TextBlock();
			grid.Children.Add(subtitle);
			Grid.SetColumn(subtitle, 3);
			subtitle.Bind(TextBlock.TextProperty, new Binding("PingText"));
			subtitle.FontSize = 15;
			if (this.TryFindResource("VxGreenText", out var green) && green is IBrush greenBrush)
				subtitle.Foreground = greenBrush;
			subtitle.VerticalAlignment = VerticalAlignment.Center;
			subtitle.Margin = new Thickness(10, 0, 0, 0);

			return button;
		}

		private Binding CreateRootCommandBinding(string commandName)
		{
			// The path is resolved on the element named Root, looked up in this view's name scope
			// held by a weak reference, not on the item the button is bound to.
			return new Binding("DataContext." + commandName)
			{
				ElementName = "Root",
				NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this))
			};
		}
	}
}

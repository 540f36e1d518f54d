using System.Collections.Generic;
using Xamarin.Forms;

namespace __XamlGeneratedCode__ {
	public partial class __Type51369eb1861e426d97810434ef2efc91 : global::Xamarin.Forms.ResourceDictionary {
		private sealed partial class ai
		{
			/// <summary>
			/// Builds the side-menu entry: icon and title/state text in a two-column grid, with an
			/// arrow and a separator overlaid on the same root cell.
			/// </summary>
			internal object LoadDataTemplate()
			{
				IValueConverter emptyValueToBoolConverter = (IValueConverter)FindResource("EmptyValueToBoolConverter");

				// Hiding alone leaves the row's space in the menu; the trigger below also forces
				// height to 0 so empty entries collapse.
				var root = new Grid();
				root.SetBinding(VisualElement.IsVisibleProperty, new Binding("Text", converter: emptyValueToBoolConverter));

				// Value is the string "False", so the trigger only fires if the converter's result
				// compares equal to that text.
				var collapseTrigger = new DataTrigger(typeof(Grid))
				{
					Binding = new Binding("Text", converter: emptyValueToBoolConverter),
					Value = "False"
				};
				collapseTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
				root.Triggers.Add(collapseTrigger);

				var itemGrid = new Grid
				{
					Margin = new Thickness(0d, 5d, 0d, 5d),
					Padding = new Thickness(5d)
				};
				itemGrid.BackgroundColor = (Color)FindResource("BackgroundColor");
				// Star weights 0.2 and 0.8 split the width 1:4, so on 300 units the icon gets 60
				// and the text 240.
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

				var iconImage = new Image { Margin = new Thickness(5d) };
				var icon = new FontImageSource { FontFamily = "IconFont" };
				icon.SetBinding(FontImageSource.GlyphProperty, new Binding("FlyoutIcon"));
				icon.Size = Device.GetNamedSize(NamedSize.Title, typeof(Label));
				icon.Color = (Color)FindResource("TitleColor");
				iconImage.Source = icon;
				itemGrid.Children.Add(iconImage);

				var textStack = new StackLayout { Orientation = StackOrientation.Vertical };
				Grid.SetColumn(textStack, 1);

				var titleLabel = new Label();
				titleLabel.FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
				titleLabel.SetBinding(Label.TextProperty, new Binding("Text"));
				titleLabel.VerticalTextAlignment = TextAlignment.Center;
				textStack.Children.Add(titleLabel);

				var stateLabel = new Label();
				// Binds through BindingContext, so the state comes from the item's own context,
				// not from the item itself.
				stateLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.DeviceState"));
				stateLabel.FontSize = 10d;
				stateLabel.FontAttributes = FontAttributes.Italic;
				stateLabel.VerticalTextAlignment = TextAlignment.End;
				textStack.Children.Add(stateLabel);

				itemGrid.Children.Add(textStack);
				root.Children.Add(itemGrid);

				var arrowLabel = new Label();
				// Arrow and separator follow "Title", not "Text", so they can show or hide
				// independently of the entry's visibility.
				arrowLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Title", converter: emptyValueToBoolConverter));
				arrowLabel.Margin = new Thickness(15d, 0d);
				arrowLabel.Text = ">";
				arrowLabel.TextColor = (Color)FindResource("TextColor");
				arrowLabel.VerticalOptions = LayoutOptions.Center;
				arrowLabel.HorizontalOptions = LayoutOptions.End;
				root.Children.Add(arrowLabel);

				var separator = new Frame();
				separator.SetBinding(VisualElement.IsVisibleProperty, new Binding("Title", converter: emptyValueToBoolConverter));
				separator.Margin = new Thickness(10d, 0d);
				separator.HeightRequest = 1d;
				separator.VerticalOptions = LayoutOptions.End;
				separator.BackgroundColor = (Color)FindResource("InactiveColor");
				root.Children.Add(separator);

				return root;
			}

			/// <summary>
			/// Searches parent scopes in order, nearest first, then application resources; the
			/// first match wins and an unknown key throws.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (object parent in parentValues)
				{
					ResourceDictionary resources = parent as ResourceDictionary;
					// Providers whose resources were never created are skipped rather than forcing
					// an empty dictionary into existence.
					if (resources == null && parent is IResourcesProvider provider && provider.IsResourcesCreated)
						resources = provider.Resources;
					if (resources != null && resources.TryGetValue(key, out object value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
					return appValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}

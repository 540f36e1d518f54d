namespace __XamlGeneratedCode__
{
    public partial class __Type51369eb1861e426d97810434ef2efc91 : global::Xamarin.Forms.ResourceDictionary
    {
        private sealed partial class ag
        {
            internal object LoadDataTemplate()
            {
                object FindResource(string key)
                {
                    object resource = null;
                    // Both lookups may find nothing, leaving null; the casts to Color at the call
                    // sites then throw, so every key used here must exist in the application
                    // resources.
                    global::Xamarin.Forms.Application.Current?.Resources?.TryGetValue(key, out resource);
                    return resource;
                }

                global::Xamarin.Forms.Grid itemGrid = new global::Xamarin.Forms.Grid
                {
                    Margin = new global::Xamarin.Forms.Thickness(0, 5, 0, 5),
                    Padding = new global::Xamarin.Forms.Thickness(5),
                    BackgroundColor = (global::Xamarin.Forms.Color)FindResource("BackgroundColor")
                };
                // Hides the whole coloured strip when the entry has no title; the arrow and
                // divider use the same binding so that a title-less entry leaves nothing visible.
                itemGrid.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("Title", converter: (global::Xamarin.Forms.IValueConverter)FindResource("EmptyValueToBoolConverter")));
                // Star widths are proportional: 0.2 and 0.8 give the icon a fifth of the row and
                // the title the rest, as 1 and 4 would.
                itemGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(0.2, global::Xamarin.Forms.GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(0.8, global::Xamarin.Forms.GridUnitType.Star) });

                global::Xamarin.Forms.FontImageSource icon = new global::Xamarin.Forms.FontImageSource
                {
                    FontFamily = "IconFont",
                    Size = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Title, typeof(global::Xamarin.Forms.FontImageSource)),
                    Color = (global::Xamarin.Forms.Color)FindResource("TitleColor")
                };
                // The glyph comes from the entry's FlyoutIcon and is drawn with the IconFont
                // family, so it must be a character code in that font.
                icon.SetBinding(global::Xamarin.Forms.FontImageSource.GlyphProperty, "FlyoutIcon");

                global::Xamarin.Forms.Image iconImage = new global::Xamarin.Forms.Image
                {
                    Margin = new global::Xamarin.Forms.Thickness(5),
                    Source = icon
                };
                itemGrid.Children.Add(iconImage);

                global::Xamarin.Forms.Label titleLabel = new global::Xamarin.Forms.Label
                {
                    FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Title, typeof(global::Xamarin.Forms.Label)),
                    VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center
                };
                global::Xamarin.Forms.Grid.SetColumn(titleLabel, 1);
                titleLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Title");
                itemGrid.Children.Add(titleLabel);

                // Children of this grid share one cell and stack in add order, so the arrow and
                // divider are drawn over the strip rather than beside it.
                global::Xamarin.Forms.Grid rootGrid = new global::Xamarin.Forms.Grid();
                rootGrid.Children.Add(itemGrid);

                global::Xamarin.Forms.Label arrowLabel = new global::Xamarin.Forms.Label
                {
                    // HorizontalOptions End with a 15 margin keeps the arrow 15 units inside the
                    // right edge of the row.
                    Margin = new global::Xamarin.Forms.Thickness(15, 0),
                    Text = ">",
                    TextColor = (global::Xamarin.Forms.Color)FindResource("TextColor"),
                    VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center,
                    HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End
                };
                arrowLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("Title", converter: (global::Xamarin.Forms.IValueConverter)FindResource("EmptyValueToBoolConverter")));
                rootGrid.Children.Add(arrowLabel);

                // A one-unit-high frame anchored at the bottom acts as the divider line, inset 10
                // on each side.
                global::Xamarin.Forms.Frame separator = new global::Xamarin.Forms.Frame
                {
                    Margin = new global::Xamarin.Forms.Thickness(10, 0),
                    HeightRequest = 1d,
                    VerticalOptions = global::Xamarin.Forms.LayoutOptions.End,
                    BackgroundColor = (global::Xamarin.Forms.Color)FindResource("InactiveColor")
                };
                separator.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("Title", converter: (global::Xamarin.Forms.IValueConverter)FindResource("EmptyValueToBoolConverter")));
                rootGrid.Children.Add(separator);

                return rootGrid;
            }
        }
    }
}

namespace __XamlGeneratedCode__ {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class __Type51369eb1861e426d97810434ef2efc91 : global::Xamarin.Forms.ResourceDictionary {
        private sealed class ah {
            internal object[] parentValues;
            internal __Type51369eb1861e426d97810434ef2efc91 root;

            public ah() {
            }

            internal object LoadDataTemplate() {
                var container = new Grid();
                // Each templated item gets its own name scope, so names never clash between rows.
                NameScope.SetNameScope(container, new NameScope());

                var itemGrid = new Grid {
                    Margin = new Thickness(0, 5, 0, 5),
                    Padding = new Thickness(5),
                    BackgroundColor = (Color)FindResource("BackgroundColor")
                };
                // The whole row follows the Text value through EmptyValueToBoolConverter, so an
                // entry without a caption takes no space in the menu.
                itemGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("Text", converter: (IValueConverter)FindResource("EmptyValueToBoolConverter")));
                // The star widths split the row 1:4, so the icon gets a fifth of the width.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

                var iconSource = new FontImageSource {
                    FontFamily = "IconFont",
                    Size = Device.GetNamedSize(NamedSize.Title, typeof(Label))
                };
                iconSource.SetBinding(FontImageSource.GlyphProperty, new Binding("FlyoutIcon"));
                iconSource.Color = (Color)FindResource("TitleColor");

                var icon = new Image {
                    Margin = new Thickness(5),
                    Source = iconSource
                };
                itemGrid.Children.Add(icon);

                var caption = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(caption, 1);
                caption.SetBinding(Label.TextProperty, new Binding("Text"));
                itemGrid.Children.Add(caption);

                container.Children.Add(itemGrid);

                var arrow = new Label();
                // The arrow follows Title, not Text, so an entry can show the arrow while its
                // caption row is hidden, or the reverse.
                arrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Title", converter: (IValueConverter)FindResource("EmptyValueToBoolConverter")));
                arrow.Margin = new Thickness(15, 0);
                arrow.Text = ">";
                arrow.TextColor = (Color)FindResource("TextColor");
                arrow.VerticalOptions = LayoutOptions.Center;
                arrow.HorizontalOptions = LayoutOptions.End;
                // The arrow sits in the same single cell of container as itemGrid and overlays it.
                // It is added last so it draws on top, and End keeps it at the right edge.
                container.Children.Add(arrow);

                return container;
            }

            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        // Each entry is used as a ResourceDictionary directly or, for a
                        // VisualElement, through its Resources. Other entries are skipped, and the
                        // first hit wins, so earlier entries shadow later ones.
                        var resources = parent as ResourceDictionary ?? (parent as VisualElement)?.Resources;
                        if (resources != null && resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                // Application resources are only consulted after every parent misses. A missing
                // key throws instead of returning null, so the casts at the call sites never see
                // null.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }

        private sealed partial class ai {
            internal object[] parentValues;
            internal __Type51369eb1861e426d97810434ef2efc91 root;

            public ai() {
            }
        }
    }
}

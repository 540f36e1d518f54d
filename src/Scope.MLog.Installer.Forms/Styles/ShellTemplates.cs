/*
 * Builds, in code, the view trees that three nested templates of the Shell resource dictionary
 * return for flyout entries: shell items, menu items and device menu items. Each LoadDataTemplate
 * call creates a new root Grid that holds an icon-and-text grid and a right-aligned ">" label. Two
 * of the three also add a thin separator, and all of them bind to the entry's Title or Text and
 * its FlyoutIcon. Colors and EmptyValueToBoolConverter come from resource lookups:
 * ShellItemTemplate looks only at the application's resources, while the other two search their
 * parentValues first and then the application, throwing when no source has the key.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Styles
{
    public partial class Shell : global::Xamarin.Forms.ResourceDictionary
    {
        private sealed partial class ShellItemTemplate
        {
            /// <summary>
            /// Returns a new tree on every call, so each shown item gets its own controls. Nothing
            /// is cached, and every resource lookup runs while the tree is built.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Looks only in Application.Current resources. If there is no application, no
                // dictionary or no such key, it returns null instead of throwing, unlike the
                // FindResource of the other two templates.
                object FindResource(string key)
                {
                    object resource = null;
                    global::Xamarin.Forms.Application.Current?.Resources?.TryGetValue(key, out resource);
                    return resource;
                }

                global::Xamarin.Forms.Grid itemGrid = new global::Xamarin.Forms.Grid
                {
                    Margin = new global::Xamarin.Forms.Thickness(0, 5, 0, 5),
                    Padding = new global::Xamarin.Forms.Thickness(5),
                    BackgroundColor = (global::Xamarin.Forms.Color)FindResource("BackgroundColor")
                };
                // Visibility follows the context's Title after it passes through
                // EmptyValueToBoolConverter. The arrow and the separator below use the same
                // binding, so all three show or hide together.
                itemGrid.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("Title", converter: (global::Xamarin.Forms.IValueConverter)FindResource("EmptyValueToBoolConverter")));
                // The two star columns split the width left after padding in a 0.2 to 0.8 ratio,
                // so the icon gets one fifth and the title four fifths.
                itemGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(0.2, global::Xamarin.Forms.GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(0.8, global::Xamarin.Forms.GridUnitType.Star) });

                global::Xamarin.Forms.FontImageSource icon = new global::Xamarin.Forms.FontImageSource
                {
                    FontFamily = "IconFont",
                    Size = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Title, typeof(global::Xamarin.Forms.FontImageSource)),
                    Color = (global::Xamarin.Forms.Color)FindResource("TitleColor")
                };
                // The icon font glyph comes from the item's FlyoutIcon, so the image changes
                // whenever that bound value changes.
                icon.SetBinding(global::Xamarin.Forms.FontImageSource.GlyphProperty, "FlyoutIcon");

                global::Xamarin.Forms.Image iconImage = new global::Xamarin.Forms.Image
                {
                    Margin = new global::Xamarin.Forms.Thickness(5),
                    Source = icon
                };
                // No column is set on the image, so it goes into column 0.
                itemGrid.Children.Add(iconImage);

                global::Xamarin.Forms.Label titleLabel = new global::Xamarin.Forms.Label
                {
                    FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Title, typeof(global::Xamarin.Forms.Label)),
                    VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center
                };
                global::Xamarin.Forms.Grid.SetColumn(titleLabel, 1);
                titleLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Title");
                itemGrid.Children.Add(titleLabel);

                // rootGrid has no row or column definitions, so all its children share one cell
                // and overlap. The arrow is drawn over the item grid at the right edge, and the
                // separator lies along the bottom.
                global::Xamarin.Forms.Grid rootGrid = new global::Xamarin.Forms.Grid();
                rootGrid.Children.Add(itemGrid);

                global::Xamarin.Forms.Label arrowLabel = new global::Xamarin.Forms.Label
                {
                    Margin = new global::Xamarin.Forms.Thickness(15, 0),
                    Text = ">",
                    TextColor = (global::Xamarin.Forms.Color)FindResource("TextColor"),
                    VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center,
                    HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End
                };
                arrowLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("Title", converter: (global::Xamarin.Forms.IValueConverter)FindResource("EmptyValueToBoolConverter")));
                rootGrid.Children.Add(arrowLabel);

                // A Frame one unit high, pinned to the bottom and inset 10 units on each side,
                // draws the dividing line under the entry.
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

namespace Scope.MLog.Installer.Forms.Styles {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class Shell : global::Xamarin.Forms.ResourceDictionary {
        private sealed class ShellMenuItemTemplate {
            /// <summary>
            /// Holds the containers that FindResource searches, in array order, before the
            /// application resources. It may be null, in which case only the application is
            /// searched.
            /// </summary>
            internal object[] parentValues;
            internal Shell root;

            public ShellMenuItemTemplate() {
            }

            internal object LoadDataTemplate() {
                var container = new Grid();
                // Gives the returned tree its own name scope.
                NameScope.SetNameScope(container, new NameScope());

                var itemGrid = new Grid {
                    Margin = new Thickness(0, 5, 0, 5),
                    Padding = new Thickness(5),
                    BackgroundColor = (Color)FindResource("BackgroundColor")
                };
                // This grid's visibility follows Text, while the arrow below follows Title, so the
                // two are shown or hidden independently of each other.
                itemGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("Text", converter: (IValueConverter)FindResource("EmptyValueToBoolConverter")));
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

                // Unlike the shell item template, this template adds no separator, so the tree
                // ends with the overlaid arrow.
                var arrow = new Label();
                arrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Title", converter: (IValueConverter)FindResource("EmptyValueToBoolConverter")));
                arrow.Margin = new Thickness(15, 0);
                arrow.Text = ">";
                arrow.TextColor = (Color)FindResource("TextColor");
                arrow.VerticalOptions = LayoutOptions.Center;
                arrow.HorizontalOptions = LayoutOptions.End;
                container.Children.Add(arrow);

                return container;
            }

            /// <summary>
            /// Returns the value from the first parent that holds the key. Entries that are neither
            /// a ResourceDictionary nor a VisualElement, or whose Resources is null, are skipped.
            /// It then falls back to Application.Current and throws KeyNotFoundException naming the
            /// key if no source has it, so one missing color or converter makes the whole template
            /// load fail.
            /// </summary>
            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        var resources = parent as ResourceDictionary ?? (parent as VisualElement)?.Resources;
                        if (resources != null && resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}

namespace Scope.MLog.Installer.Forms.Styles {
	public partial class Shell : global::Xamarin.Forms.ResourceDictionary {
		private sealed partial class DeviceMenuItemTemplate
		{
			/// <summary>
			/// Searched by FindResource before the application resources. It must be set to a
			/// non-null array before LoadDataTemplate runs, because FindResource loops over it
			/// without checking for null.
			/// </summary>
			internal object[] parentValues;
			internal Shell root;

			public DeviceMenuItemTemplate() {
			}

			internal object LoadDataTemplate()
			{
				// Looked up once and reused by all four Text and Title bindings below.
				IValueConverter emptyValueToBoolConverter = (IValueConverter)FindResource("EmptyValueToBoolConverter");

				var root = new Grid();
				root.SetBinding(VisualElement.IsVisibleProperty, new Binding("Text", converter: emptyValueToBoolConverter));

				// While the converted Text equals the trigger's Value "False", the trigger sets
				// HeightRequest to 0 in addition to the IsVisible binding, so the row takes no
				// height. When the condition stops holding, the setter's change is undone.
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
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

				var iconImage = new Image { Margin = new Thickness(5d) };
				var icon = new FontImageSource { FontFamily = "IconFont" };
				icon.SetBinding(FontImageSource.GlyphProperty, new Binding("FlyoutIcon"));
				icon.Size = Device.GetNamedSize(NamedSize.Title, typeof(Label));
				icon.Color = (Color)FindResource("TitleColor");
				iconImage.Source = icon;
				itemGrid.Children.Add(iconImage);

				// Stacks the title above the device state in the wider column.
				var textStack = new StackLayout { Orientation = StackOrientation.Vertical };
				Grid.SetColumn(textStack, 1);

				var titleLabel = new Label();
				titleLabel.FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
				titleLabel.SetBinding(Label.TextProperty, new Binding("Text"));
				titleLabel.VerticalTextAlignment = TextAlignment.Center;
				textStack.Children.Add(titleLabel);

				var stateLabel = new Label();
				// The path goes through the item's own BindingContext, so DeviceState is read from
				// the object bound to the menu item, not from the item itself.
				stateLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.DeviceState"));
				stateLabel.FontSize = 10d;
				stateLabel.FontAttributes = FontAttributes.Italic;
				stateLabel.VerticalTextAlignment = TextAlignment.End;
				textStack.Children.Add(stateLabel);

				itemGrid.Children.Add(textStack);
				root.Children.Add(itemGrid);

				var arrowLabel = new Label();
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
			/// Searches the same way as the menu item template's FindResource: parents in order,
			/// then the application, and otherwise it throws KeyNotFoundException.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (object parent in parentValues)
				{
					// A dictionary is used directly, a visual element through its Resources.
					ResourceDictionary resources = parent as ResourceDictionary ?? (parent as VisualElement)?.Resources;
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

/*
 * Shows a set of attachments in two bindable layouts: ImageList gets a tile per item from
 * LoadDataTemplate, and DocumentList gets a row per item from the nested AttachmentItemTemplate.
 * The visuals bind to properties of each item (Thumbnail, Icon, IconColor, Description,
 * DeleteAvailable, RetryAvailable, IsOnline). The button and tap commands bind to the control's
 * own BindingContext, so one view model handles gallery, download, edit, delete and retry, and it
 * gets the item as the parameter. The nested template reaches the control through its parentValues
 * to resolve named elements and resources, and falls back to application resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Scope.MLog.Installer.Forms.ViewModels.Interfaces;
using System;

namespace Scope.MLog.Installer.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentViewControl : ContentView
    {
        /// <summary>
        /// InitializeComponent has to run before the templates are set, because it is what assigns
        /// the ImageList and DocumentList fields used next.
        /// </summary>
        public AttachmentViewControl()
        {
            InitializeComponent();
            // The image tiles and the document rows are built in code for each item.
            BindableLayout.SetItemTemplate(ImageList, new DataTemplate(LoadDataTemplate));
            // Each document row gets a new AttachmentItemTemplate whose only parent value is this
            // control, so its name and resource lookups search the control first.
            BindableLayout.SetItemTemplate(DocumentList, new DataTemplate(() =>
                new AttachmentItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        /// <summary>
        /// Expects TappedEventArgs and a BindingContext that implements IAttachmentViewModel;
        /// either as cast yielding null makes this line throw.
        /// </summary>
        private void ImageLayoutGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var item = (e as TappedEventArgs).Parameter;
            (BindingContext as IAttachmentViewModel).OpenGalleryCommand.Execute(item);
        }

        /// <summary>
        /// Runs once per image item and returns a horizontal tile: an image on the left and a
        /// vertical column holding the delete and retry buttons. The two resources are read with
        /// the indexer from Application.Current, so they must be defined at application level.
        /// </summary>
        public object LoadDataTemplate()
        {
            var emptyValueToBoolConverter = (IValueConverter)Application.Current.Resources["EmptyValueToBoolConverter"];
            var titleColor = (Color)Application.Current.Resources["TitleColor"];
            var smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageLayoutGestureRecognizer_Tapped;
            // Binding to "." makes the item itself the CommandParameter, which the Tapped handler
            // then reads as TappedEventArgs.Parameter.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            // Glyph and colour come from the item's Icon and IconColor. This source is used only
            // when the item has no thumbnail.
            var iconSource = new FontImageSource { FontFamily = "IconFont" };
            iconSource.SetBinding(FontImageSource.ColorProperty, new Binding("IconColor"));
            iconSource.SetBinding(FontImageSource.GlyphProperty, new Binding("Icon"));

            var deleteButton = new ImageButton
            {
                StyleClass = new List<string> { "JobDateEditButton" },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = new FontImageSource { FontFamily = "IconFont", Glyph = "\uF410", Color = titleColor, Size = smallSize }
            };
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("DeleteAvailable"));
            // With source set to this, the path resolves against the control's BindingContext (the
            // view model) and not against the item, which is the tile's BindingContext.
            deleteButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ShowDeleteConfirmationCommand", source: this));
            deleteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            var retryButton = new ImageButton
            {
                StyleClass = new List<string> { "JobDateEditButton" },
                Style = new Style(typeof(ImageButton))
                {
                    Triggers =
                    {
                        new DataTrigger(typeof(ImageButton))
                        {
                            // When RetryAvailable is false the width is forced to 0, on top of the
                            // IsVisible binding below, so the hidden button takes no width.
                            Binding = new Binding("RetryAvailable"),
                            Value = false,
                            Setters =
                            {
                                new Setter { Property = VisualElement.WidthRequestProperty, Value = 0d },
                            }
                        },
                    }
                },
                Source = new FontImageSource { FontFamily = "IconFont", Glyph = "\uF0AA", Color = titleColor, Size = smallSize }
            };
            retryButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("RetryAvailable"));
            retryButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.UploadRetryCommand", source: this));
            retryButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            return new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                GestureRecognizers = { tapGestureRecognizer },
                Children =
                    {
                        new Image
                            {
                                // Both triggers test the same converted Thumbnail value. If the
                                // converter returns true, the thumbnail itself is shown at 80x80.
                                // If it returns false, the font icon is shown at 50x50. For
                                // example, an item without a thumbnail shows its Icon glyph in
                                // IconColor at 50 units.
                                Style = new Style(typeof(Image)) {
                                    Triggers = {
                                            new DataTrigger (typeof(Image)) {
                                                Binding = new Binding("Thumbnail", converter: emptyValueToBoolConverter), 
                                                Value = true,
                                                Setters = {
                                                    new Setter { Property = Image.SourceProperty, Value = new Binding("Thumbnail") },
                                                    new Setter { Property = Image.WidthRequestProperty, Value = 80d },
                                                    new Setter { Property = Image.HeightRequestProperty, Value = 80d },
                                                }
                                            },
                                            new DataTrigger (typeof(Image)) {
                                                Binding = new Binding("Thumbnail", converter: emptyValueToBoolConverter), 
                                                Value = false,
                                                Setters = {
                                                    new Setter { Property = Image.SourceProperty, Value = iconSource },
                                                    new Setter { Property = Image.WidthRequestProperty, Value = 50d },
                                                    new Setter { Property = Image.HeightRequestProperty, Value = 50d },
                                                }
                                            },
                                        }
                                }
                            },
                        new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children =
                                    {
                                        deleteButton,
                                        retryButton,
                                    }
                            },
                    }
            };
        }

		private sealed partial class AttachmentItemTemplate
		{
			/// <summary>
			/// Objects searched in order by FindByName and FindResource; the constructor fills it
			/// with the owning control.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Builds one document row as a three-column grid with star widths 1:6:3. In 300 units
			/// of width that gives roughly 30, 180 and 90 before spacing, for the icon, the
			/// description and the buttons.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// The control found here is the binding source for every command below, so each
				// command is read from the control's view model and not from the item.
				var attachmentView = FindByName("AttachmentView");

				var grid = new Grid();

				var tapGesture = new TapGestureRecognizer();
				// Tapping anywhere on the row runs DownloadAttachmentCommand with the item as its
				// parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DownloadAttachmentCommand", source: attachmentView));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				grid.GestureRecognizers.Add(tapGesture);

				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

				var image = new Image
				{
					Margin = new Thickness(3)
				};
				Grid.SetColumn(image, 0);

				var imageStyle = new Style(typeof(Image));

				// The thumbnail case and the icon case both set a 10x15 size, so the image cell
				// keeps the same size whichever source is shown.
				var thumbnailTrigger = new DataTrigger(typeof(Image))
				{
					Binding = new Binding("Thumbnail", converter: (IValueConverter)FindResource("EmptyValueToBoolConverter")),
					Value = "True"
				};
				thumbnailTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = new Binding("Thumbnail") });
				thumbnailTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 10d });
				thumbnailTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 15d });
				imageStyle.Triggers.Add(thumbnailTrigger);

				var iconTrigger = new DataTrigger(typeof(Image))
				{
					Binding = new Binding("Thumbnail", converter: (IValueConverter)FindResource("EmptyValueToBoolConverter")),
					Value = "False"
				};
				var iconSource = new FontImageSource
				{
					FontFamily = "IconFont"
				};
				iconSource.SetBinding(FontImageSource.GlyphProperty, new Binding("Icon"));
				iconSource.SetBinding(FontImageSource.ColorProperty, new Binding("IconColor"));
				iconTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = iconSource });
				iconTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 10d });
				iconTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 15d });
				imageStyle.Triggers.Add(iconTrigger);

				image.Style = imageStyle;
				grid.Children.Add(image);

				var descriptionLabel = new Label
				{
					Padding = new Thickness(10, 0, 0, 0),
					VerticalOptions = LayoutOptions.Center,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				Grid.SetColumn(descriptionLabel, 1);
				// Tail truncation keeps a long description on one line inside the six-star column.
				descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
				grid.Children.Add(descriptionLabel);

				var buttonLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetColumn(buttonLayout, 2);

				var editButton = new ImageButton
				{
					StyleClass = new List<string> { "JobDateEditButton" },
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				editButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.OpenDescriptionEditCommand", source: attachmentView));
				editButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				// The edit button is shown only while the item reports IsOnline.
				editButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOnline"));
				editButton.Source = CreateButtonIcon("\uF044");
				buttonLayout.Children.Add(editButton);

				var deleteButton = new ImageButton
				{
					StyleClass = new List<string> { "JobDateEditButton" },
					HorizontalOptions = LayoutOptions.End
				};
				deleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("DeleteAvailable"));
				deleteButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ShowDeleteConfirmationCommand", source: attachmentView));
				deleteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				var deleteStyle = new Style(typeof(ImageButton));
				// Along with the IsVisible binding, this collapses the width to 0 when the item
				// reports DeleteAvailable as false.
				var deleteTrigger = new DataTrigger(typeof(ImageButton))
				{
					Binding = new Binding("DeleteAvailable"),
					Value = "False"
				};
				deleteTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 0d });
				deleteStyle.Triggers.Add(deleteTrigger);
				deleteButton.Style = deleteStyle;
				deleteButton.Source = CreateButtonIcon("\uF410");
				buttonLayout.Children.Add(deleteButton);

				var retryButton = new ImageButton
				{
					StyleClass = new List<string> { "JobDateEditButton" },
					HorizontalOptions = LayoutOptions.End
				};
				retryButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("RetryAvailable"));
				retryButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.UploadRetryCommand", source: attachmentView));
				retryButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				retryButton.Source = CreateButtonIcon("\uF0AA");
				buttonLayout.Children.Add(retryButton);

				grid.Children.Add(buttonLayout);

				return grid;
			}

			/// <summary>
			/// Builds a button glyph in IconFont, coloured with the TitleColor resource and sized
			/// to the "Small" named size. If TitleColor can't be found, FindResource returns null
			/// and the cast to Color throws.
			/// </summary>
			private FontImageSource CreateButtonIcon(string glyph)
			{
				return new FontImageSource
				{
					FontFamily = "IconFont",
					Glyph = glyph,
					Color = (Color)FindResource("TitleColor"),
					Size = (double)new FontSizeConverter().ConvertFromInvariantString("Small")
				};
			}

			/// <summary>
			/// Returns the first non-null match from the name scopes of the bindable parent values,
			/// checked in order. Values that are not BindableObjects, or that have no name scope,
			/// are skipped. Returns null when nothing matches.
			/// </summary>
			private object FindByName(string name)
			{
				foreach (var value in parentValues)
				{
					if (value is BindableObject bindable)
					{
						var found = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (found != null)
							return found;
					}
				}
				return null;
			}

			/// <summary>
			/// Checks the Resources dictionary of each VisualElement in parentValues, in order,
			/// then the application resources, and returns null if the key is in none of them.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (var value in parentValues)
				{
					if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
						return resource;
				}
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
					return applicationResource;
				return null;
			}
		}
    }
}

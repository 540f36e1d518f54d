using System.Collections.Generic;
using Scope.MLog.Api.Models;
using Scope.MLog.Installer.Core.ViewModels;
using Scope.MLog.Installer.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Controls
{
    public partial class AttachmentViewControl : ContentView
    {
        /// <summary>
        /// Builds one attachment row per call, so every row gets its own tap recognizer, buttons
        /// and icon source. Each item's BindingContext is the attachment itself, so plain paths
        /// like "Thumbnail" resolve against the item.
        /// </summary>
        public object LoadDataTemplate()
        {
            // Hard casts: a missing or wrongly typed resource key throws here rather than failing
            // silently in a binding.
            var emptyValueToBoolConverter = (IValueConverter)Application.Current.Resources["EmptyValueToBoolConverter"];
            var titleColor = (Color)Application.Current.Resources["TitleColor"];
            var smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageLayoutGestureRecognizer_Tapped;
            // Binding "." passes the whole attachment as the command parameter, so the handler
            // receives the tapped item, not the row.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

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
            // The command lives on this control's BindingContext, not on the attachment, so the
            // binding source is the control. Only the parameter comes from the item.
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
                            // Collapses the retry button's width when retry is unavailable, in
                            // addition to hiding it, so it reserves no horizontal space.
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
            // IsVisible and the width trigger both follow RetryAvailable; change them together or
            // the button may hide but still take up room, or the reverse.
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
                                // Exactly one trigger applies at a time. If the converter returns
                                // anything other than true or false, neither setter runs and the
                                // image has no source or size.
                                Style = new Style(typeof(Image)) {
                                    Triggers = {
                                            new DataTrigger (typeof(Image)) {
                                                // When a thumbnail exists it is shown at 80x80.
                                                // Otherwise the glyph icon, bound to Icon and
                                                // IconColor, is shown at 50x50.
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
    }
}

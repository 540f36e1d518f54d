/*
 * Defines a templated Xamarin.Forms control that keeps its on/off flag, text, description, press
 * command and command parameter in bindable properties, so page bindings and styles can set them.
 * Each CLR property only wraps GetValue and SetValue on its static BindableProperty, and the
 * constructor loads the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Scope.MLog.Installer.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorLight : TemplatedView
    {
        /// <summary>
        /// Each registration uses nameof so the bindable name matches the wrapper property; IsON
        /// starts false, and the other four start null.
        /// </summary>
        public static readonly BindableProperty IsONProperty = BindableProperty.Create(nameof(IsON), typeof(bool), typeof(IndicatorLight), false);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(IndicatorLight), null);
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(IndicatorLight), null);
        public static readonly BindableProperty PressCommandProperty = BindableProperty.Create(nameof(PressCommand), typeof(System.Windows.Input.ICommand), typeof(IndicatorLight), null);
        public static readonly BindableProperty PressParameterProperty = BindableProperty.Create(nameof(PressParameter), typeof(object), typeof(IndicatorLight), null);

        public IndicatorLight()
        {
            // Loads the XAML compiled through the XamlCompilation attribute.
            InitializeComponent();
        }

        public bool IsON
        {
            // The unboxing cast holds because the property is registered as bool with a false
            // default.
            get { return (bool)GetValue(IsONProperty); }
            set { SetValue(IsONProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public System.Windows.Input.ICommand PressCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(PressCommandProperty); }
            set { SetValue(PressCommandProperty, value); }
        }

        public object PressParameter
        {
            // Typed as object, so any value can be stored here.
            get { return GetValue(PressParameterProperty); }
            set { SetValue(PressParameterProperty, value); }
        }
    }
}

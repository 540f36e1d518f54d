/*
 * Value converters for XAML bindings. All of them convert one way, and writing back throws
 * NotSupportedException. The text converters look up enum names in AppResources and fall back to
 * the name itself. The colour converters return colours from the app resources by key.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Resources;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Converters
{
    /// <summary>
    /// Converters that only turn a value into the displayed one; ConvertBack is not used.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Throws for any binding that writes back, so these converters suit only one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// True for a value that is neither null nor an empty text.
    /// </summary>
    public class EmptyValueToBoolConverter : OneWayConverter
    {
        /// <summary>
        /// Tests the result of ToString, so 0 or false count as values while "" does not.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value != null && !string.IsNullOrEmpty(value.ToString());
    }

    public class InverseEmptyValueToBoolConverter : EmptyValueToBoolConverter
    {
        /// <summary>
        /// Negates the base result: null and "" give true, and "x" gives false.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !(bool)base.Convert(value, targetType, parameter, culture);
    }

    public class IsNotNullToBoolConverter : OneWayConverter
    {
        /// <summary>
        /// Unlike EmptyValueToBoolConverter, an empty string counts as a value here.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;
    }

    public class CollectionHasElementsConverter : OneWayConverter
    {
        /// <summary>
        /// Null or non-enumerable values give false; a string is enumerable, so "ab" gives true and
        /// "" gives false.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IEnumerable items && items.Cast<object>().Any();
    }

    public class DateToLocalConverter : OneWayConverter
    {
        /// <summary>
        /// Non-DateTime values, including null, pass through as they are. A Local DateTime stays
        /// unchanged, and an Unspecified one is treated as UTC.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime date ? date.ToLocalTime() : value;
    }

    /// <summary>
    /// Parameter "u" gives upper case, "l" lower case.
    /// </summary>
    public class CaseConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            // A missing or other parameter returns the text unchanged; case changes use the
            // current culture.
            switch (parameter?.ToString())
            {
                case "u": return text?.ToUpper();
                case "l": return text?.ToLower();
                default: return text;
            }
        }
    }

    /// <summary>
    /// True when every bound value is true.
    /// </summary>
    public class TrueMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// An empty array gives true; any null, non-bool or false element gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values != null && values.All(v => v is bool b && b);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    public class JobStatusToColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cases match only a boxed JobStatus. Null, other types, Draft and Committed fall
            // through to TextColor.
            switch (value)
            {
                case JobStatus.Completed:
                case JobStatus.Verified:
                case JobStatus.Confirmed:
                    return App.Resource("SuccessColor");
                case JobStatus.Invalid:
                case JobStatus.Error:
                    return App.Resource("ErrorColor");
                case JobStatus.OnHold:
                case JobStatus.AvailableAgain:
                    return App.Resource("WarningColor");
                case JobStatus.InProgress:
                    return App.Resource("InfoColor");
                default:
                    return App.Resource("TextColor");
            }
        }
    }

    /// <summary>
    /// The text of an enum value from AppResources, looked up by its name.
    /// </summary>
    public class EnumToResourceTextConverter : OneWayConverter
    {
        /// <summary>
        /// ResourceManager returns null for a missing name, so the enum name itself is shown; the
        /// lookup uses the current UI culture.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? null : AppResources.ResourceManager.GetString(value.ToString()) ?? value.ToString();
    }

    /// <summary>
    /// These subclasses only give XAML distinct names and add no behaviour.
    /// </summary>
    public class JobStatusToTextConverter : EnumToResourceTextConverter { }

    public class JobTypeToTextConverter : EnumToResourceTextConverter { }

    public class InstallationPlaceToResourceTextConverter : EnumToResourceTextConverter { }

    public class InstallationSideToResourceTextConverter : EnumToResourceTextConverter { }

    /// <summary>
    /// A fraction from 0 to 1 as a whole percentage, e.g. 0.456 gives "45 %".
    /// </summary>
    public class DoubleToPercentageConverter : OneWayConverter
    {
        /// <summary>
        /// The cast truncates toward zero: 0.999 gives "99 %" and -0.005 gives "0 %". Values that
        /// cannot be converted to double throw.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? null : $"{(int)(System.Convert.ToDouble(value) * 100)} %";
    }
}

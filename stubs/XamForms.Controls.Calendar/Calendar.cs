// Stand-in for the XamForms.Controls.Calendar package: a month of day buttons (named yyyy-MM-dd) under a title
// with "<" and ">" arrows; special dates are drawn with their pattern, a tapped day becomes SelectedDate and
// runs DateCommand, an arrow moves the month and runs its command with the new month's first day.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class Calendar : ContentView
    {
        static BindableProperty Prop<T>(string name, T value = default, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, typeof(T), typeof(Calendar), value, mode, propertyChanged: (b, o, n) => ((Calendar)b).OnChanged(name, o, n));

        public static readonly BindableProperty SelectedDateProperty = Prop<DateTime?>(nameof(SelectedDate), null, BindingMode.TwoWay);
        public static readonly BindableProperty SpecialDatesProperty = Prop<ICollection<SpecialDate>>(nameof(SpecialDates));
        public static readonly BindableProperty DateCommandProperty = Prop<ICommand>(nameof(DateCommand));
        public static readonly BindableProperty LeftArrowCommandProperty = Prop<ICommand>(nameof(LeftArrowCommand));
        public static readonly BindableProperty RightArrowCommandProperty = Prop<ICommand>(nameof(RightArrowCommand));

        DateTime month = FirstOfMonth(DateTime.Today);

        public Calendar() => Draw();

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public ICollection<SpecialDate> SpecialDates { get => (ICollection<SpecialDate>)GetValue(SpecialDatesProperty); set => SetValue(SpecialDatesProperty, value); }
        public ICommand DateCommand { get => (ICommand)GetValue(DateCommandProperty); set => SetValue(DateCommandProperty, value); }
        public ICommand LeftArrowCommand { get => (ICommand)GetValue(LeftArrowCommandProperty); set => SetValue(LeftArrowCommandProperty, value); }
        public ICommand RightArrowCommand { get => (ICommand)GetValue(RightArrowCommandProperty); set => SetValue(RightArrowCommandProperty, value); }
        // These settings are read at each draw: when the calendar gets its binding context and when a bound value
        // (selected date, special dates) or the month changes.
        public DayOfWeek StartDay { get; set; } = DayOfWeek.Sunday;
        public bool ShowNumberOfWeek { get; set; }
        public Color DatesTextColor { get; set; } = Color.Black;
        public Color DatesBackgroundColor { get; set; } = Color.White;
        public Color DatesBackgroundColorOutsideMonth { get; set; } = Color.LightGray;
        public Color BorderColor { get; set; } = Color.LightGray;
        public Color DisabledBorderColor { get; set; } = Color.Gray;
        public Color SelectedBackgroundColor { get; set; } = Color.Default;
        public Color SelectedBorderColor { get; set; } = Color.Blue;
        public int SelectedBorderWidth { get; set; } = 3;
        public Color TitleLabelTextColor { get; set; } = Color.Black;
        public Color TitleLeftArrowTextColor { get; set; } = Color.Black;
        public Color TitleRightArrowTextColor { get; set; } = Color.Black;

        static DateTime FirstOfMonth(DateTime date) => new DateTime(date.Year, date.Month, 1);

        void OnChanged(string name, object oldValue, object newValue)
        {
            if (name.EndsWith("Command")) return;
            if (name == nameof(SpecialDates))
            {
                if (oldValue is INotifyCollectionChanged oldDates) oldDates.CollectionChanged -= OnSpecialDatesChanged;
                if (newValue is INotifyCollectionChanged newDates) newDates.CollectionChanged += OnSpecialDatesChanged;
            }
            // A date picked outside the month on show brings its month up.
            if (name == nameof(SelectedDate) && SelectedDate is DateTime date) month = FirstOfMonth(date);
            Draw();
        }

        void OnSpecialDatesChanged(object sender, NotifyCollectionChangedEventArgs e) => Draw();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Draw();
        }

        void MoveMonth(int step)
        {
            month = month.AddMonths(step);
            Draw();
            var command = step < 0 ? LeftArrowCommand : RightArrowCommand;
            if (command?.CanExecute(month) == true) command.Execute(month);
        }

        void Pick(DateTime date)
        {
            SelectedDate = date;
            if (DateCommand?.CanExecute(SelectedDate) == true) DateCommand.Execute(SelectedDate);
        }

        /// <summary>
        /// Each draw builds a single month of six weeks, whereas the package's calendar can show
        /// several months at once.
        /// </summary>
        void Draw()
        {
            var w = ShowNumberOfWeek ? 1 : 0;
            var grid = new Grid { ColumnSpacing = 2, RowSpacing = 2 };
            for (var c = 0; c < 7 + w; c++) grid.ColumnDefinitions.Add(new ColumnDefinition());
            var culture = CultureInfo.CurrentCulture;
            Label Text(string text, Color color) => new Label { Text = text, TextColor = color, HorizontalTextAlignment = TextAlignment.Center };
            Button Arrow(string text, string id, Color color, int step) =>
                new Button { Text = text, AutomationId = id, TextColor = color, BackgroundColor = Color.Transparent, Command = new Command(() => MoveMonth(step)) };

            grid.Children.Add(Arrow("<", "CalendarPreviousMonth", TitleLeftArrowTextColor, -1), 0, 0);
            grid.Children.Add(Text(month.ToString("MMMM yyyy", culture), TitleLabelTextColor), 1, 6 + w, 0, 1);
            grid.Children.Add(Arrow(">", "CalendarNextMonth", TitleRightArrowTextColor, 1), 6 + w, 0);
            for (var d = 0; d < 7; d++)
            {
                grid.Children.Add(Text(culture.DateTimeFormat.AbbreviatedDayNames[((int)StartDay + d) % 7], DatesTextColor), d + w, 1);
            }
            var first = month.AddDays(-(((int)month.DayOfWeek - (int)StartDay + 7) % 7));
            for (var week = 0; week < 6; week++)
            {
                var start = first.AddDays(week * 7);
                if (w == 1)
                {
                    var number = culture.Calendar.GetWeekOfYear(start, culture.DateTimeFormat.CalendarWeekRule, StartDay);
                    grid.Children.Add(Text(number.ToString(culture), DatesTextColor), 0, week + 2);
                }
                for (var d = 0; d < 7; d++) grid.Children.Add(Day(start.AddDays(d)), d + w, week + 2);
            }
            Content = grid;
        }

        View Day(DateTime date)
        {
            // The last entry for a day wins, so a later mark (e.g. today) draws over an earlier one.
            var special = SpecialDates?.LastOrDefault(s => s.Date.Date == date);
            var selected = SelectedDate?.Date == date;
            var enabled = special?.Selectable ?? true;
            var cell = new Grid
            {
                BackgroundColor = selected && SelectedBackgroundColor != Color.Default ? SelectedBackgroundColor
                    : date.Month != month.Month ? DatesBackgroundColorOutsideMonth : DatesBackgroundColor
            };
            var pattern = special?.BackgroundPattern;
            if (pattern?.Pattern?.Count > 0)
            {
                var blocks = new Grid { ColumnSpacing = 0, RowSpacing = 0, InputTransparent = true };
                for (var i = 0; i < pattern.Pattern.Count; i++)
                {
                    var block = pattern.Pattern[i];
                    int column = i % pattern.Columns, row = i / pattern.Columns;
                    if (row == 0) blocks.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(block.WidthPercent, GridUnitType.Star) });
                    if (column == 0) blocks.RowDefinitions.Add(new RowDefinition { Height = new GridLength(block.HightPercent, GridUnitType.Star) });
                    blocks.Children.Add(new BoxView { Color = block.Color }, column, row);
                }
                cell.Children.Add(blocks);
            }
            cell.Children.Add(new Button
            {
                Text = date.Day.ToString(CultureInfo.CurrentCulture),
                AutomationId = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                TextColor = special != null && special.TextColor != Color.Default ? special.TextColor : DatesTextColor,
                FontAttributes = special?.FontAttributes ?? FontAttributes.None,
                BackgroundColor = Color.Transparent,
                BorderColor = selected ? SelectedBorderColor : enabled ? BorderColor : DisabledBorderColor,
                BorderWidth = selected ? SelectedBorderWidth : 1,
                IsEnabled = enabled,
                Command = new Command(() => Pick(date))
            });
            return cell;
        }
    }
}

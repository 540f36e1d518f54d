// Stand-in for the XamForms.Controls.Calendar package: a marked day and the coloured pattern drawn behind it.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class SpecialDate
    {
        public SpecialDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }

        /// <summary>Color.Default keeps the calendar's text colour.</summary>
        public Color TextColor { get; set; } = Color.Default;

        public FontAttributes FontAttributes { get; set; }

        public bool Selectable { get; set; } = true;

        public BackgroundPattern BackgroundPattern { get; set; }
    }

    /// <summary>Blocks laid out row by row, Columns to a row, each sized by its share of the day's cell.</summary>
    public class BackgroundPattern
    {
        public BackgroundPattern(int columns)
        {
            Columns = Math.Max(columns, 1);
        }

        public int Columns { get; }

        public List<Pattern> Pattern { get; set; } = new List<Pattern>();
    }

    public class Pattern
    {
        public float WidthPercent { get; set; }

        public float HightPercent { get; set; }

        public Color Color { get; set; }
    }
}

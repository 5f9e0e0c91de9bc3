/*
 * Value converter that maps a history level to one of the color strings for one-way binding, with
 * the first level on its own and later levels grouped in pairs.
 */
using System;
using System.Windows.Data;

namespace SyvoRix.VELSAZA.CodeMap
{
    [ValueConversion(typeof(int), typeof(string))]
    class HistoryLevelToColorConverter : IValueConverter
    {
        const string HistoryOpacityLevel1 = "#0000FF";
        const string HistoryOpacityLevel2 = "#0000D0";
        const string HistoryOpacityLevel3 = "#0000B0";
        const string HistoryOpacityLevel4 = "#0000A0";
        const string HistoryOpacityNotInHistory = "#000000";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-int value fails the cast, leaving -1, which falls to the default
            // branch and yields the not-in-history color.
            int opacity = -1;
            try
            {
                opacity = (int)value;
            }
            catch { }

            switch (opacity)
            {
                case (int)HistoryButton.LevelOfHistoryOpacity.Level1:
                    return HistoryOpacityLevel1;
                // Level2 and Level3 share one color, as do Level4 and Level5.
                case (int)HistoryButton.LevelOfHistoryOpacity.Level2:
                case (int)HistoryButton.LevelOfHistoryOpacity.Level3:
                    return HistoryOpacityLevel2;
                case (int)HistoryButton.LevelOfHistoryOpacity.Level4:
                case (int)HistoryButton.LevelOfHistoryOpacity.Level5:
                    return HistoryOpacityLevel3;
                case (int)HistoryButton.LevelOfHistoryOpacity.NotInHistory:
                default:
                    return HistoryOpacityNotInHistory;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back yields null.
            return null;
        }


    }
}

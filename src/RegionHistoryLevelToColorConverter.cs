/*
 * Maps a history level to a color string with an alpha channel for region display, using the same
 * level grouping as HistoryLevelToColorConverter.
 */
using System;
using System.Windows.Data;

namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary> Данная функция преобразует уровень важности региона из истории к цвету </summary>
    [ValueConversion(typeof(int), typeof(string))]
    class RegionHistoryLevelToColorConverter : IValueConverter
    {
        //Уровни прозрачности
        const string HistoryOpacityLevel1 = "#FF0000FF";
        /// <summary>
        /// These eight-digit strings carry an alpha byte before the color bytes, unlike the
        /// six-digit strings in HistoryLevelToColorConverter.
        /// </summary>
        const string HistoryOpacityLevel2 = "#FF0000D0";
        const string HistoryOpacityLevel3 = "#FF0000B0";
        const string HistoryOpacityLevel4 = "#FF0000A0";
        const string HistoryOpacityNotInHistory = "#80000000";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int opacity = -1;
            try
            {
                // A null or non-int value fails the unboxing, leaving -1 and so the not-in-history
                // color.
                opacity = (int)value;
            }
            catch { }

            switch (opacity)
            {
                case (int)HistoryButton.LevelOfHistoryOpacity.Level1:
                    return HistoryOpacityLevel1;
                // Level1 alone gets its own color; Level2 and Level3 share one, as do Level4 and
                // Level5.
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
            // Conversion is one-way; ConvertBack returns null.
            return null;
        }


    }
}

/*
 * Maps a history level to an opacity between 0 and 1 for binding, using the same level groups as
 * the color converters.
 */
using System;
using System.Windows.Data;

namespace SyvoRix.VELSAZA.CodeMap
{
    [ValueConversion(typeof(int), typeof(double))]
    class HistoryLevelToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int opacity = -1;
            try
            {
                // Anything that is not a boxed int leaves -1 and ends in the default branch.
                opacity = (int)value;
            }
            catch { }

            switch (opacity)
            {
                case (int)HistoryButton.LevelOfHistoryOpacity.Level1:
                    return 1.00;
                case (int)HistoryButton.LevelOfHistoryOpacity.Level2:
                case (int)HistoryButton.LevelOfHistoryOpacity.Level3:
                    return 0.75;
                case (int)HistoryButton.LevelOfHistoryOpacity.Level4:
                case (int)HistoryButton.LevelOfHistoryOpacity.Level5:
                    return 0.60;
                case (int)HistoryButton.LevelOfHistoryOpacity.NotInHistory:
                default:
                    // Not-in-history and unrecognised levels are fully transparent.
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }


    }
}

/*
 * Converter that presents a bound list as a view sorted ascending by the property named in the
 * converter parameter, passing non-list values through unchanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Data;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary> Система сортировки для TreeView на уровне любого количества детей и родителей </summary>
    [ValueConversion(typeof(IList), typeof(IEnumerable))]
    internal class SortCodeMapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                IList list = value as IList;
                if (list == null)
                    return value;

                // A new view is built on every conversion, so sorting never reorders the
                // underlying list.
                var d = new ListCollectionView(list);
                var sd = new SortDescription(parameter.ToString(), ListSortDirection.Ascending);
                d.SortDescriptions.Add(sd);
                return d;
            }
            catch (Exception x)
            {
                // A null parameter or any other failure is logged, and the unsorted value is
                // returned instead.
                Xout.LogExc(x);
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

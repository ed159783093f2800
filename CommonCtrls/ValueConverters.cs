/*
 * WPF value converters for the comparison views, covering a collection's differences flag,
 * booleans and visibility, grid column counts, and colours to brushes. Each Convert treats a value
 * of an unexpected type as false, Collapsed or null rather than throwing. Converters whose
 * ConvertBack throws NotSupportedException can only serve one-way bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using System.Collections;
using System.Windows.Media;

namespace Autodesk.Mechatronics.CommonCtrls
{
    class CollectionExToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the closed types ObservableCollectionEx<ComponentDetail> and
            // ObservableCollectionEx<WireConnection> are recognised. Any other value, or a
            // recognised collection whose HasDifferences is false, gives Collapsed.
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            else if (value is ObservableCollectionEx<ComponentDetail>)
            {
                if (((ObservableCollectionEx<ComponentDetail>)value).HasDifferences)
                {
                    return Visibility.Visible;
                }
            }
            else if (value is ObservableCollectionEx<WireConnection>)
            {
                if (((ObservableCollectionEx<WireConnection>)value).HasDifferences)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object o, System.Type types, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a boolean, null included, counts as false and so gives
            // Collapsed.
            bool result = false;
            if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is bool?)
            {
                result = ((bool?)value).GetValueOrDefault();
            }
            if (result)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to true; Hidden and Collapsed both give false.
            bool result = (value is Visibility) && (((Visibility)value) == Visibility.Visible);
            return result;
        }
    }

    class ReverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inverse of BooleanToVisibilityConverter: a non-boolean value counts as false and so
            // shows the element.
            bool result = false;
            if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is bool?)
            {
                result = ((bool?)value).GetValueOrDefault();
            }
            if (result)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negated, so Hidden, Collapsed and any non-Visibility value all give true.
            bool result = (value is Visibility) && (((Visibility)value) == Visibility.Visible);
            return !result;
        }
    }

    class VisibilityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The same mapping as BooleanToVisibilityConverter, with the two directions swapped.
            bool result = (value is Visibility) && (((Visibility)value) == Visibility.Visible);
            return result;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;
            if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is bool?)
            {
                result = ((bool?)value).GetValueOrDefault();
            }
            if (result)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
    }

    class VisibleColumnsCountToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null collection counts as having visible columns.
            if (value == null)
                return true;
            return Util.GetVisibleColumnCount(value as System.Collections.Generic.ICollection<DataGridColumnSetting>) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class MultipleVisibleColumnsToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true when more than one column is visible, or when the column at the
            // parameter's index is not visible. It returns false when that column is the only
            // visible one, when the index is out of range, or when the value is not a column list.
            var columnCollection = value as System.Collections.Generic.IList<DataGridColumnSetting>;
            if (columnCollection == null)
                return false;

            int visibleCount = Util.GetVisibleColumnCount(columnCollection);

            if (visibleCount > 1)
                return true;

            // Convert.ToInt32 returns 0 for a null string, so a missing or non-string parameter
            // means column 0, and a non-numeric string throws FormatException. Example: with one
            // visible column at index 2, parameter "2" gives false, and parameter "0" with column
            // 0 hidden gives true.
            int index = System.Convert.ToInt32(parameter as string);

            if (index < 0 || index >= columnCollection.Count)
                return false;

            var column = columnCollection[index];
            return (column.Visibility != System.Windows.Visibility.Visible) ? true : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class ColorToSolidBrushConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-Color value, null included, returns null rather than a brush.
            if (value is Color)
            {
                Color color = (Color)value;
                return new SolidColorBrush(color);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

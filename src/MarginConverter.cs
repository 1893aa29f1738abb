/*
 * Turns integer x and y pixel positions into a top-left Thickness margin by subtracting 5 from
 * each and dividing by maxGrid / grid. Example: x 105, y 55, grid 200 and maxGrid 400 give a zoom
 * of 2 and a margin of 50, 25.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CalleVan
{
    public class MarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int x = (int)values[0];
            x -= 5; // Left Edge
            int y = (int)values[1];
            y -= 5; // Top Edge
            double grid = (double)values[2];
            int maxGrid = (int)values[3];
            float zoom = (float)maxGrid / (float)grid;
            return new Thickness(x / zoom, y / zoom, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

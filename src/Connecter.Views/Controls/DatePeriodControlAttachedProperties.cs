/*
 * Declares four attached properties that any DependencyObject can carry: Name, FromDate, ToDate
 * and IsChecked. Each has static Get and Set accessors that XAML and code use to read and write
 * it. The two dates are nullable, so an element where a date was never set reads null.
 */
using System;
using System.Windows;

namespace Connecter.Controls
{
    public static class DatePeriodControlAttachedProperties
    {
        /// <summary>
        /// No metadata is given, so an element without a Name reads null, and setting it runs no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(DatePeriodControlAttachedProperties));
        public static string GetName(DependencyObject obj)
        {
            return (string)obj.GetValue(NameProperty);
        }
        public static void SetName(DependencyObject obj, string value)
        {
            obj.SetValue(NameProperty, value);
        }

        /// <summary>
        /// FromDate and ToDate are stored independently, and nothing here checks that FromDate
        /// comes before ToDate.
        /// </summary>
        public static readonly DependencyProperty FromDateProperty = DependencyProperty.RegisterAttached("FromDate", typeof(DateTime?), typeof(DatePeriodControlAttachedProperties));
        public static DateTime? GetFromDate(DependencyObject obj)
        {
            return (DateTime?)obj.GetValue(FromDateProperty);
        }
        public static void SetFromDate(DependencyObject obj, DateTime? value)
        {
            obj.SetValue(FromDateProperty, value);
        }

        public static readonly DependencyProperty ToDateProperty = DependencyProperty.RegisterAttached("ToDate", typeof(DateTime?), typeof(DatePeriodControlAttachedProperties));
        public static DateTime? GetToDate(DependencyObject obj)
        {
            return (DateTime?)obj.GetValue(ToDateProperty);
        }
        public static void SetToDate(DependencyObject obj, DateTime? value)
        {
            obj.SetValue(ToDateProperty, value);
        }

        /// <summary>
        /// The explicit false default means an element where IsChecked was never set reads false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(DatePeriodControlAttachedProperties), new PropertyMetadata(false));
        public static bool GetIsChecked(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCheckedProperty);
        }
        public static void SetIsChecked(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }
    }
}

/*
 * Value converters that turn model values into display values for XAML bindings: whether text is
 * empty, a request's Statut compared with RequestState.Pending for color, font weight and read
 * state, a reply count as French text, a Disponibilite code as an icon file name, a boolean as
 * Oui/Non or its negation, and an optional amount in FCFA. Most Convert methods unbox their value
 * with a cast, so a null or a value of another type throws. Only NegateBooleanConverter converts
 * back; every other ConvertBack throws NotImplementedException, so the rest fit one-way bindings
 * only.
 */
using System;
using System.Globalization;
using TelraLia.Models;
using Xamarin.Forms;

namespace TelraLia.Converters
{
    /// <summary>
    /// True when the text is neither null nor empty.
    /// </summary>
    public class StringNullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives null here and so false, while a non-string such as the int 0 becomes "0"
            // and gives true.
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A request's status as a color: accent while not read, gray once read.
    /// </summary>
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Statut 0 (Pending) gets the accent color; 1 or any other value is gray.
            return (int)value == (int)RequestState.Pending ? Color.Accent : Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The number of replies as text.
    /// </summary>
    public class StatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = (int)value;
            // 0 gives "Aucune réponse", 1 gives "1 réponse", 3 gives "3 réponses".
            return count == 0 ? "Aucune réponse" : count == 1 ? "1 réponse" : count + " réponses";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// True once the request has been read.
    /// </summary>
    public class RequestReadConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than 0 counts as read, so an unknown status such as 2 also reads as
            // read.
            return (int)value != (int)RequestState.Pending;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Bold while the request has not been read.
    /// </summary>
    public class StatusToFontAttributeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value == (int)RequestState.Pending ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A reply's availability (0 none, 1 some, 2 all products) as its icon.
    /// </summary>
    public class DisponibiliteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var disponibilite = (int)value;
            // Matches ResponseOrdonnanceDto.Disponibilite: 2 is the full icon, 1 the partial one,
            // and every other value, not only 0, falls to the none icon.
            return disponibilite == 2 ? "ic_dispo_total.png" : disponibilite == 1 ? "ic_dispo_partiel.png" : "ic_dispo_aucun.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Negation undoes itself, so ConvertBack is the same operation and a two-way binding
    /// round-trips.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }

    public class NeedAllProductsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boolean as French yes/no text.
            return (bool)value ? "Oui" : "Non";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// An amount in FCFA, or "NC" (not communicated) when there is none.
    /// </summary>
    public class MontantNullNCConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The format keeps at most two decimals and drops trailing zeros: 1500 gives "1500
            // FCFA", 12.346 gives "12.35 FCFA". It uses the thread's current culture, not the
            // culture argument, for the decimal separator.
            return value == null ? "NC" : string.Format("{0:0.##} FCFA", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

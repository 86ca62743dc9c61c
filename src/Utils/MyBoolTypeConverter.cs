/*
 * Converts a bool to the word "Ano" or "Ne" and back. Every other value or target type goes to
 * BooleanConverter, which still reads "true" and "false".
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Quaretix.InShop.Utils
{
    /// <summary>
    /// Shows a bool as "Ano" or "Ne" and reads those words back.
    /// </summary>
    public class MyBoolTypeConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is bool b)
                return b ? "Ano" : "Ne";
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // Input is trimmed and matched without regard to case, so " ano " gives true. Any
                // other text, such as "true", falls through to the base converter.
                if (string.Equals(text.Trim(), "Ano", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (string.Equals(text.Trim(), "Ne", StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

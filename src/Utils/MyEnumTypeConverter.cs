/*
 * Converts an enum value to the text of its [Description] attribute and back. Members without a
 * description, and text that matches none, fall back to EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Quaretix.InShop.Utils
{
    /// <summary>
    /// Shows an enum value by the text of its [Description] and reads that text back.
    /// </summary>
    public class MyEnumTypeConverter : EnumConverter
    {
        public MyEnumTypeConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                // Enum.GetName returns null for a value with no named member, such as a combined
                // flags value. The empty name then finds no field, and the base converter formats
                // the value.
                FieldInfo field = EnumType.GetField(Enum.GetName(EnumType, value) ?? string.Empty);
                DescriptionAttribute description = field?.GetCustomAttribute<DescriptionAttribute>();
                if (description != null)
                    return description.Description;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (FieldInfo field in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    DescriptionAttribute description = field.GetCustomAttribute<DescriptionAttribute>();
                    // Matching is exact and case-sensitive. Text equal to no description is passed
                    // to EnumConverter, which parses member names.
                    if (description != null && description.Description == text)
                        return field.GetValue(null);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

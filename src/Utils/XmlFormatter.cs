/*
 * Converts between strings and typed values using XmlConvert's culture-invariant forms, so numbers
 * and dates written by Format read back with Parse whatever the current culture. Parse first
 * strips Nullable and then picks a converter from the target type. Format picks one from the
 * runtime type of the value.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Quaretix.InShop.Utils
{
    /// <summary>
    /// Turns XML text into a typed value and back, in XML's own culture-free forms.
    /// </summary>
    public static class XmlFormatter
    {
        /// <summary>
        /// Reads the text as a value of the type; throws where the text does not fit it.
        /// </summary>
        public static object Parse(string value, Type type)
        {
            // For int? the underlying int is used. An empty string is not turned into null; it
            // reaches XmlConvert and throws.
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;

            if (type == typeof(string))
                return value;
            // Enum names match regardless of case, and Enum.Parse also accepts a numeric string or
            // comma-separated flag names.
            if (type.IsEnum)
                return Enum.Parse(type, value, true);

            switch (Type.GetTypeCode(type))
            {
                // Lowercasing first lets "True" or "FALSE" pass, since XmlConvert.ToBoolean on its
                // own accepts only true, false, 1 and 0.
                case TypeCode.Boolean: return XmlConvert.ToBoolean(value.ToLowerInvariant());
                case TypeCode.Byte: return XmlConvert.ToByte(value);
                case TypeCode.SByte: return XmlConvert.ToSByte(value);
                case TypeCode.Int16: return XmlConvert.ToInt16(value);
                case TypeCode.UInt16: return XmlConvert.ToUInt16(value);
                case TypeCode.Int32: return XmlConvert.ToInt32(value);
                case TypeCode.UInt32: return XmlConvert.ToUInt32(value);
                case TypeCode.Int64: return XmlConvert.ToInt64(value);
                case TypeCode.UInt64: return XmlConvert.ToUInt64(value);
                case TypeCode.Decimal: return XmlConvert.ToDecimal(value);
                case TypeCode.Double: return XmlConvert.ToDouble(value);
                case TypeCode.Single: return XmlConvert.ToSingle(value);
                // RoundtripKind keeps the Z or the offset, so the parsed Kind matches what Format
                // wrote.
                case TypeCode.DateTime: return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            if (type == typeof(TimeSpan))
                return XmlConvert.ToTimeSpan(value);
            if (type == typeof(Guid))
                return XmlConvert.ToGuid(value);
            // Remaining types, such as char, go through IConvertible with the invariant culture.
            // Types that have no conversion from string throw.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the value as XML text; null gives an empty string.
        /// </summary>
        public static string Format(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case string s: return s;
                case Enum e: return e.ToString();
                case bool b: return XmlConvert.ToString(b);
                case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
                case TimeSpan t: return XmlConvert.ToString(t);
                case Guid g: return XmlConvert.ToString(g);
                case double d: return XmlConvert.ToString(d);
                case float f: return XmlConvert.ToString(f);
                case decimal m: return XmlConvert.ToString(m);
                // Reached only by formattable values not matched above, such as integers, which
                // print with invariant digits and no group separators.
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}

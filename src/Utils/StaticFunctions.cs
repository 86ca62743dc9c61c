/*
 * Static helpers in four groups. The first reads typed values from XML children and attributes,
 * matching names without regard to case, following slash-separated paths and treating an '@'
 * segment as an attribute. The second converts loosely typed objects and strings to CLR types,
 * with fallback defaults. The third holds small string, collection, registry and formatting
 * routines. The fourth renders exceptions as one line of text, with a stack trace shortened by a
 * hand-written tokenizer. The XML readers pass leaf text to ConvertValueFromString or
 * ConvertToSystemType; a missing value falls back to the caller's default or to the per-type
 * sentinel from GetNullValue. The exception formatter and the deep search walk the InnerException
 * chain, recurse into exceptions stored in Data, and share a visited list so that meeting an
 * exception twice raises an error. No mutable static state exists; the only fields are constants.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using System.Data.SqlTypes;
using System.Globalization;
using Microsoft.Win32;


namespace Quaretix.InShop.Utils
{
    /// <summary>
    /// Every member is static and stateless, so calls may come in any order; the nested stack trace
    /// reader is the only type that keeps state, and only for the life of one parse.
    /// </summary>
    public static class StaticFunctions
    {
        /// <summary>
        /// Sentinel that GetNullValue returns for a missing or empty int, and also, cast to double,
        /// for a missing or empty double.
        /// </summary>
        private const int INT_NULL_VALUE = int.MinValue;
        /// <summary>
        /// Sentinel for a missing or empty Int16; unlike the int sentinel it is 0, so an empty
        /// Int16 cannot be told apart from a real zero.
        /// </summary>
        private const int SMALLINT_NULL_VALUE = 0;

        /// <summary>
        /// Returns string.Empty rather than null when no attribute matches.
        /// </summary>
        public static string GetAttributeValue(
            XmlNode node,
            string name)
        {
            // The name match ignores case, so "ID" finds an attribute written id.
            return GetAttributeValue(node, name, string.Empty);
        }

        /// <summary>
        /// Because no default is given, a missing node yields string.Empty through GetNullValue,
        /// and an empty node does too; callers cannot tell the two apart.
        /// </summary>
        public static string GetNodeValue(XmlNode ParentNode, string name)
        {
            // The cast is safe because every string path returns string.Empty, the text itself, or
            // the parsed string.
            return (string)GetNodeValue(ParentNode, name, typeof(string));
        }


        /// <summary>
        /// The string form of the attribute-filtered lookup. A missing node again yields
        /// string.Empty, because the default passed on is null.
        /// </summary>
        public static string GetNodeValueWithAttr(XmlNode ParentNode, string name, string AttrName,
       string AttrValue)
        {
            return (string)GetNodeValueWithAttr(ParentNode, name, AttrName, AttrValue, typeof(string), null);

        }

        /// <summary>
        /// The default is used only when the element is absent or an '@' attribute is empty or
        /// fails to convert; an element that exists with empty text yields false from GetNullValue,
        /// not defValue.
        /// </summary>
        public static bool GetNodeValue(XmlNode ParentNode, string name, bool defValue)
        {
            return (bool)GetNodeValue(ParentNode, name, typeof(bool), defValue);
        }

        /// <summary>
        /// As with the bool form, defValue covers only a missing element. For example,
        /// &lt;Count/&gt; present but empty returns int.MinValue rather than the given default.
        /// </summary>
        public static int GetNodeValue(XmlNode ParentNode, string name, int defValue)
        {
            return (int)GetNodeValue(ParentNode, name, typeof(int), defValue);
        }

        /// <summary>
        /// Passing a null default means a missing value comes back as the type's sentinel from
        /// GetNullValue.
        /// </summary>
        public static object GetNodeValue(XmlNode ParentNode, string name, Type type)
        {
            return GetNodeValue(ParentNode, name, type, null);
        }

        /// <summary>
        /// Resolves one path segment at a time. For "Settings/Timeout" the first child named
        /// Settings is found, and the method then recurses into it with "Timeout". A segment
        /// beginning with '@' reads an attribute of the current node instead of a child element.
        /// </summary>
        public static object GetNodeValue(XmlNode ParentNode, string name, Type type,
            object defValue)
        {
            string rightname = string.Empty;
            // Only a slash after the first character splits the path; a leading slash stays part
            // of the name and is compared literally.
            int pos = name.IndexOf('/');

            // rightname is for all other dashes
            if (pos > 0)
            {
                rightname = name.Substring(pos + 1);
                name = name.Substring(0, pos);
            }

            // Anything after an '@' segment is ignored, because rightname is never consulted in
            // this branch.
            if (name.StartsWith("@"))
            {
                string AttributeName = name.Substring(1);
                string st = GetAttributeValue(ParentNode, AttributeName);
                try
                {
                    // An empty attribute returns defValue as given, even when it is null; this
                    // differs from the missing-element path, which substitutes GetNullValue.
                    if (string.IsNullOrEmpty(st))
                        return defValue;

                    // Attribute text goes through ConvertToSystemType, while element text goes
                    // through ConvertValueFromString, so the two paths accept different spellings
                    // (for example "on" counts as true only here).
                    object Obj = ConvertToSystemType(st, type);

                    return Obj;
                }
                catch
                {
                    // Any conversion failure on an attribute is swallowed and reported as the
                    // default.
                    return defValue;
                }
            }

            // Only the first child whose name matches without regard to case is used; later
            // siblings with the same name are never examined, even when the recursive lookup
            // inside the first one finds nothing.
            foreach (XmlNode Node in ParentNode.ChildNodes)
            {
                if (Node.Name.ToLower().CompareTo(name.ToLower()) == 0)
                {
                    // Leaf text conversion is not inside a try block, so a FormatException from
                    // ConvertValueFromString reaches the caller here, unlike on the attribute
                    // path.
                    if (rightname == string.Empty)
                        return ConvertValueFromString(Node.InnerText, type);
                    else
                        return GetNodeValue(Node, rightname, type, defValue);
                }
            }

            // Reached only when no child matched the current segment.
            if (defValue == null)
                return GetNullValue(type);
            else
                return defValue;
        }

        /// <summary>
        /// Works like GetNodeValue, but the attribute filter applies only to the last path segment.
        /// For "Items/Item" with attrName "lang" and attrValue "en", the first Items child is
        /// entered, and then the first Item whose lang equals "en" without regard to case is
        /// converted.
        /// </summary>
        public static object GetNodeValueWithAttr(XmlNode ParentNode, string name,
            string attrName, string attrValue, Type type, object defValue)
        {
            string rightname = string.Empty;
            int pos = name.IndexOf('/');

            // rightname is for all other dashes
            if (pos > 0)
            {
                rightname = name.Substring(pos + 1);
                name = name.Substring(0, pos);
            }

            if (name.StartsWith("@"))
            {
                string AttributeName = name.Substring(1);
                // An '@' segment returns the raw attribute string regardless of type and default;
                // a missing attribute gives string.Empty.
                return GetAttributeValue(ParentNode, AttributeName);
            }

            foreach (XmlNode Node in ParentNode.ChildNodes)
            {
                if (Node.Name.ToLower().CompareTo(name.ToLower()) == 0)
                {
                    bool found = true;
                    // Intermediate segments skip the filter and match on name alone.
                    if (string.IsNullOrEmpty(rightname))
                    {
                        string attValue = GetAttributeValue(Node, attrName);
                        // A child lacking the attribute gets string.Empty from GetAttributeValue,
                        // so it passes the filter only when attrValue is itself empty.
                        found = (string.Compare(attrValue, attValue, true) == 0);
                    }

                    // A non-matching sibling does not end the search; the loop goes on to the next
                    // child with the same name.
                    if (found)
                    {
                        if (rightname == string.Empty)
                            return ConvertValueFromString(Node.InnerText, type);
                        else
                            return GetNodeValueWithAttr(Node, rightname, attrName, attrValue, type, defValue);
                    }
                }
            }

            // Reached when no child both matched the name and passed the attribute filter.
            if (defValue == null)
                return GetNullValue(type);
            else
                return defValue;
        }

        /// <summary>
        /// Goes through the typed overload, so "1" and "0" are also accepted as true and false when
        /// XmlFormatter.Parse rejects them.
        /// </summary>
        public static bool GetAttributeValue(XmlNode node, string name, bool defValue)
        {
            return (bool)GetAttributeValue(node, name, typeof(bool), defValue);
        }

        /// <summary>
        /// The node must have an Attributes collection; in XmlNode that collection is null for
        /// non-element nodes, and enumerating null would throw.
        /// </summary>
        public static string GetAttributeValue(
            XmlNode node,
            string name,
            string DefaultValue)
        {
            // A linear scan; the first attribute whose lower-cased name equals the lower-cased
            // request wins.
            foreach (XmlAttribute at in node.Attributes)
            {
                if (at.Name.ToLower().CompareTo(name.ToLower()) == 0)
                    return at.Value;
            }

            return DefaultValue;
        }

        /// <summary>
        /// This Function gets the Encoding of the File
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static Encoding GetFileEncoding(string FileName)
        {
            // Stays null unless a byte order mark is recognised, and the fallback below relies on
            // that.
            Encoding enc = null;
            FileInfo myFileInfo = new FileInfo(FileName);
            FileStream fs = null;
            try
            {
                fs = myFileInfo.OpenRead();

                // Candidates are tried in this order by matching their preambles: UTF-16
                // big-endian, UTF-16 little-endian, then UTF-8 with its three-byte mark.
                var encodingsToTest = new[] {
                    Encoding.BigEndianUnicode, // UTF-16  BE
                    Encoding.Unicode,          // UTF-16  LE
                    Encoding.UTF8,             // UTF-8
                };
                // The loop stops at the first candidate whose whole preamble matches.
                for (int i = 0; enc == null && i < encodingsToTest.Length; ++i)
                {
                    // Each candidate compares from the start of the file, so the bytes read by the
                    // previous attempt must be rewound.
                    fs.Position = 0;  // '0' == SeekOrigin.Begin
                    var preamble = encodingsToTest[i].GetPreamble();
                    var matched = true;
                    for (int j = 0; matched && j < preamble.Length; ++j)
                    {
                        // ReadByte returns -1 at end of file, which never equals a preamble byte,
                        // so a file shorter than the mark simply fails to match.
                        matched = preamble[j] == fs.ReadByte();
                    }
                    if (matched)
                    {
                        // Matching ends at the first full preamble, so a later candidate never
                        // overrides an earlier one.
                        enc = encodingsToTest[i];
                    }
                }
            }
            catch (IOException)
            { /* something wrong with the file... no encoding to be detected! */}
            finally
            {
                if (fs != null)
                {
                    // The stream is closed on both success and IOException; since
                    // FileNotFoundException derives from IOException, a missing file also ends
                    // here.
                    fs.Close();
                }
            }

            // Files without a recognised mark, including missing or unreadable ones, report
            // Encoding.Default.
            if (enc == null)
            {
                enc = Encoding.Default;       // happens, e.g. for single byte character files

            }
            return enc;

        }

        /// <summary>
        /// Shorthand for splitting on '=' at the first occurrence.
        /// </summary>
        public static string[] SplitNameValue(string nameValue)
        {
            return SplitNameValue(nameValue, '=');
        }

        /// <summary>
        /// Funkce projede zadánou řádku a rozlišliou části
        /// rozdělené zadaným oddělovačem. Každá oddělená
        /// část je převedena na dvojici název=Hodnota.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static Dictionary<string, string> SplitLineToDictionary(string line,
            char separator)
        {
            // Keys compare without regard to case, so "Name" and "NAME" are one entry.
            Dictionary<string, string> result =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Null or empty input gives an empty dictionary, never null.
            if (string.IsNullOrEmpty(line))
                return result;

            // For example, "a=1;b=2;A=3" split on ';' gives a with "3" and b with "2". The later A
            // overwrites the earlier entry, and the key keeps its first spelling, "a".
            string[] pages = line.Split(separator);
            foreach (string str in pages)
            {
                // SplitNameValue always returns two elements, so every segment is stored; "x;"
                // therefore adds x with "" and also an empty key with "" for the trailing empty
                // segment.
                string[] parts = SplitNameValue(str);
                // This test always succeeds, because the split result is always two elements.
                if (parts.Length == 2)
                {
                    string key = parts[0];
                    string val = parts[1];

                    // The indexer assignment keeps the last value when a key repeats without
                    // regard to case.
                    if (result.ContainsKey(key))
                        result[key] = val;
                    else
                        result.Add(key, val);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits at the first separator only. For example, "a=b=c" gives "a" and "b=c"; "=v" gives
        /// "" and "v"; "abc" gives "abc" and "". A null nameValue throws.
        /// </summary>
        public static string[] SplitNameValue(string nameValue, char sep)
        {
            string[] result = new string[2];
            int pos = nameValue.IndexOf(sep);
            if (pos > -1)
            {
                if (pos > 0)
                    result[0] = nameValue.Substring(0, pos);
                else
                    result[0] = string.Empty;

                result[1] = nameValue.Substring(pos + 1);
            }
            else
            {
                result[0] = nameValue;
                result[1] = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Uses the same name test as GetAttributeValue, so an existing attribute with an empty
        /// value still counts as present.
        /// </summary>
        public static bool GetAttributeExists(XmlNode node,
            string name)
        {
            foreach (XmlAttribute at in node.Attributes)
            {
                if (at.Name.ToLower().CompareTo(name.ToLower()) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The first attribute matching without regard to case is converted through
        /// XmlFormatter.Parse. An empty value or a missing attribute returns DefaultValue.
        /// </summary>
        public static object GetAttributeValue(XmlNode node,
            string name, Type ValueType, object DefaultValue)
        {
            // The request is lowered once here rather than on every pass of the loop.
            string lowername = name.ToLower();

            foreach (XmlAttribute at in node.Attributes)
            {
                if (at.Name.ToLower().CompareTo(lowername) == 0)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(at.Value))
                        {
                            return DefaultValue;

                        }
                        return XmlFormatter.Parse(at.Value, ValueType);
                    }
                    catch
                    {
                        // A value XmlFormatter rejects for bool may still be the digit form: "1"
                        // gives true and "0" gives false; anything else falls to the default.
                        if (ValueType == typeof(bool))
                        {
                            if (at.Value == "1")
                                return true;
                            else if (at.Value == "0")
                                return false;
                        }
                        return DefaultValue;
                    }
                }
            }
            return DefaultValue;
        }

        /// <summary>
        /// Updates the first attribute whose name matches without regard to case, keeping its
        /// existing spelling; otherwise it creates one named exactly as given.
        /// </summary>
        public static void SetAttributeValue(XmlNode node, string name, object Value)
        {
            XmlAttribute a = null;
            foreach (XmlAttribute at in node.Attributes)
            {
                if (at.Name.ToLower().CompareTo(name.ToLower()) == 0)
                {
                    a = at;
                    break;
                }
            }
            if (a == null)
            {
                // Needs node.OwnerDocument to build the attribute, so the node must belong to a
                // document.
                a = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(a);
            }
            // The value is stored in XmlFormatter's textual form, the counterpart of
            // XmlFormatter.Parse used by the readers.
            a.Value = XmlFormatter.Format(Value);
        }

        /// <summary>
        /// Looks only at direct children and does not follow slash paths; it returns null when
        /// nothing matches.
        /// </summary>
        public static XmlNode GetNode(XmlNode ParentNode, string name)
        {
            foreach (XmlNode Node in ParentNode.ChildNodes)
            {
                if (Node.Name.ToLower().CompareTo(name.ToLower()) == 0)
                    return Node;
            }
            return null;
        }

        #region GetNodeEx functions

        /// <summary>
        /// vrati element podle zadani jmena, jmeno se muze skladat z ruznych
        /// uzlu, pokud ma jeden z uzlu vice alternativ tak se jednotlive alternativy
        /// oddeluji znakem |
        /// priklad: GetNodeEx(node, "root"), GetNodeEx(node, "root/subnode1|subnode2")
        /// </summary>
        /// <param name="ParentNode"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static XmlElement GetNodeEx(XmlNode ParentNode, string name)
        {
            // Path splitting follows the same rule as GetNodeValue: only a slash after the first
            // character separates segments.
            string rightname = string.Empty;
            int pos = name.IndexOf('/');
            if (pos > 0)
            {
                rightname = name.Substring(pos + 1);
                name = name.Substring(0, pos);
            }

            // Alternatives are tried in the order written. With "a|b", a child named a is returned
            // even when a b child appears earlier among the siblings.
            string[] names = name.Split('|');

            // všechny možnosti jména elementu
            foreach (string item in names)
            {
                // projdu všechny podelementy ParentNode
                foreach (XmlNode Node in ParentNode.ChildNodes)
                    if (string.Compare(Node.Name, item, true) == 0)
                    {
                        // Only the first matching child is descended into; if the rest of the path
                        // is absent beneath it, the result is null and other matching siblings are
                        // not tried.
                        if (!string.IsNullOrEmpty(rightname))
                            return GetNodeEx(Node, rightname);
                        else
                            return (XmlElement)Node;
                    }
            }
            return null;
        }

        /// <summary>
        /// vrati vsechny element podle zadani jmena, jmeno se muze skladat z ruznych
        /// uzlu, pokud ma jeden z uzlu vice alternativ tak se jednotlive alternativy
        /// oddeluji znakem |
        /// priklad: GetNodeEx(node, "root"), GetNodeEx(node, "root/subnode1|subnode2")
        /// </summary>
        /// <param name="ParentNode"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<XmlElement> GetAllNodesEx(XmlNode ParentNode, string name)
        {
            // Collects every match at every level rather than stopping at the first one, and
            // returns an empty list, never null, when nothing matches.
            List<XmlElement> result = new List<XmlElement>();

            string rightname = string.Empty;
            int pos = name.IndexOf('/');
            if (pos > 0)
            {
                rightname = name.Substring(pos + 1);
                name = name.Substring(0, pos);
            }

            string[] names = name.Split('|');

            // všechny možnosti jména elementu
            foreach (string item in names)
            {
                // projdu všechny podelementy ParentNode
                foreach (XmlNode Node in ParentNode.ChildNodes)
                    if (string.Compare(Node.Name, item, true) == 0 || name == "*")
                    {
                        if (!string.IsNullOrEmpty(rightname))
                        {
                            // Each matching child contributes its own subtree results, in document
                            // order within each alternative.
                            List<XmlElement> curRes = GetAllNodesEx(Node, rightname);
                            result.AddRange(curRes);
                        }
                        else
                            result.Add((XmlElement)Node);
                    }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Walks the BaseType chain upward, so a type counts as its own ancestor. Interfaces are
        /// never reached, because BaseType does not include them.
        /// </summary>
        public static bool IsAncestorType(Type CompareType, Type AncestorType)
        {
            if (CompareType == AncestorType)
                return true;
            if (CompareType.BaseType != null)
                return IsAncestorType(CompareType.BaseType, AncestorType);
            else
                return false;
        }

        /// <summary>
        /// Empty text maps to the type's sentinel instead of a parse error. For example, "" for int
        /// gives int.MinValue, while "12" goes to XmlFormatter.Parse.
        /// </summary>
        public static object ConvertValueFromString(string Value, Type propType)
        {
            if (Value == null || Value == string.Empty)
            {
                return (GetNullValue(propType));
            }
            else
            {
                // Guid is built directly from the text; a malformed Guid string throws
                // FormatException to the caller.
                if (propType == typeof(Guid))
                {
                    Guid g = new Guid(Value);
                    return g;
                }

                return XmlFormatter.Parse(Value, propType);
            }
        }

        /// <summary>
        /// Sentinels for absent values: int gives int.MinValue, double gives the same number as a
        /// double, float gives -2147483647, Int16 gives 0, string gives "", DateTime gives
        /// DateTime.MinValue and bool gives false. Every other type, including long and decimal,
        /// gets null.
        /// </summary>
        private static object GetNullValue(Type propType)
        {
            if (propType == typeof(int))
                return INT_NULL_VALUE;
            else if (propType == typeof(Int16))
                return (Int16)SMALLINT_NULL_VALUE;
            else if (propType == typeof(string))
                return string.Empty;
            else if (propType == typeof(DateTime))
                return DateTime.MinValue;
            else if (propType == typeof(double))
                return (double)INT_NULL_VALUE;
            else if (propType == typeof(float))
                return (float)-2147483647;
            else if (propType == typeof(bool))
                return false;
            else
                return null;
        }

        /// <summary>
        /// The cast fails when the conversion returns something that is not a T. For example,
        /// ConvertTo&lt;int&gt;(null) keeps the null result and throws on unboxing.
        /// </summary>
        public static T ConvertTo<T>(object value)
        {
            return (T)ConvertToSystemType(value, typeof(T));
        }

        /// <summary>
        /// Catches the same failures and returns defValue. For example, ConvertTo&lt;int&gt;(null,
        /// 5) returns 5, and ConvertTo&lt;int&gt;("abc", 5) returns 5 after the swallowed
        /// FormatException leaves "abc" uncastable.
        /// </summary>
        public static T ConvertTo<T>(object value, T defValue)
        {
            try
            {
                return (T)ConvertToSystemType(value, typeof(T));
            }
            catch
            {
                return defValue;
            }
        }

        /// <summary>
        /// True only for Nullable&lt;T&gt;; underlyingType receives T, or null otherwise.
        /// </summary>
        internal static bool IsNullable(Type type, out Type underlyingType)
        {
            underlyingType = System.Nullable.GetUnderlyingType(type);
            return underlyingType != null;
        }

        /// <summary>
        /// Conversion Utiliy. Converts value upon request
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        public static object ConvertToSystemType(object propertyValue, Type propertyType)
        {
            // **** Handle Null ok data
            Type baseType = null;

            // Handles ReplaceType nullables case
            if (IsNullable(propertyType, out baseType))
            {
                // A null value for a Nullable<T> target stays null; anything else is converted to
                // T and boxed, which the runtime treats as a boxed T?.
                if (propertyValue == null)
                    return null;

                return ConvertToSystemType(propertyValue, baseType);
            }
            else if (propertyType == typeof(Guid) && propertyValue is string)
            {
                // A string becomes a Guid through the constructor; a Guid target with a non-string
                // value falls through and comes back unchanged.
                Guid g = new Guid((string)propertyValue);
                return g;
            }

            // **** Raw Type Conversion

            object result = propertyValue;   // assume straight assignment

            // Enum.ToObject accepts integral values; a string makes it throw, and the fallback
            // then parses by name without regard to case or as a number, so both "red" and "2"
            // work for an enum with Red = 2.
            if (propertyType.IsEnum)
            {
                try
                {
                    result = Enum.ToObject(propertyType, propertyValue);
                }
                catch (Exception)
                {
                    // in case int was passed as string
                    if (propertyValue is string)
                        result = Enum.Parse(propertyType, propertyValue.ToString(), true);
                    else
                        throw;
                }
            }
            else
            {
                // A string already of the target type is returned as is; other values for a string
                // target fall through to the TypeCode.String case.
                if (propertyType == typeof(string))
                {
                    if (propertyValue != null && propertyValue is string)
                        return (string)propertyValue;
                }
                else if (propertyType == typeof(string[]))
                {
                    // A string is split on ';', so "a;b" gives two items. A string[] passes
                    // through, and any other value comes back unchanged, because TypeCode.Object
                    // has no case below.
                    if (propertyValue != null)
                    {
                        if (propertyValue is string[])
                            return (string[])propertyValue;
                        else if (propertyValue is string)
                        {
                            string str = (string)propertyValue;
                            return str.Split(';');
                        }
                    }
                }
                else if (propertyType == typeof(TimeSpan))
                {
                    // Null or empty gives TimeSpan.Zero, and so does unparsable text; "01:30:00"
                    // gives one and a half hours.
                    if (propertyValue == null || propertyValue.ToString() == string.Empty)
                        return TimeSpan.Zero;

                    if ((propertyValue is TimeSpan))
                        return (TimeSpan)propertyValue;

                    TimeSpan span;
                    if (TimeSpan.TryParse(propertyValue.ToString(), out span))
                        return span;
                    else
                        return TimeSpan.Zero;
                }

                // Each case catches its own conversion error and leaves result as the original
                // value, so the mismatch only surfaces when the caller casts the returned object.
                // Types with no case, such as UInt64 or Char, come back unconverted.
                switch (Type.GetTypeCode(propertyType))
                {
                    case TypeCode.Boolean:
                        #region Boolean
                        try
                        {
                            // Null, DBNull and empty give false. Otherwise the value is true only
                            // when its text is "true" in any case, or exactly "1" or "on"; "ON"
                            // and "yes" give false. A bool true prints as "True" and so lowers to
                            // "true".
                            if (propertyValue == null || propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = false;
                            else
                                // Treat string Y 1 and on as true

                                result = propertyValue.ToString().ToLower().CompareTo("true") == 0
                                        || propertyValue.ToString().CompareTo("1") == 0
                                        || propertyValue.ToString().CompareTo("on") == 0 ? true : false;
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.Byte:
                        #region Byte
                        try
                        {
                            // From here on, a null value makes ToString throw inside the try, so
                            // result stays null and the caller's cast decides what happens.
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = (byte)0;
                            else
                                result = Convert.ToByte(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.DateTime:
                        #region DateTime
                        try
                        {
                            // Convert.ToDateTime reads strings with the current culture, so the
                            // same text can parse differently on machines with different regional
                            // settings.
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = DateTime.MinValue;
                            else
                                result = Convert.ToDateTime(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.Single:
                        #region Single
                        try
                        {
                            // Strings parse with the current culture's decimal separator, so "1.5"
                            // and "1,5" are read differently depending on the machine.
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = 0F;
                            else
                                result = Convert.ToSingle(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.Double:
                        #region Double
                        try
                        {
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = (double)0F;
                            else
                                result = Convert.ToDouble(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.Decimal:
                        #region Decimal
                        try
                        {
                            // Empty or DBNull gives 0; strings again follow the current culture.
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = (decimal)0;
                            else
                                result = Convert.ToDecimal(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.Int32:
                        #region Int32
                        try
                        {
                            // Convert.ToInt32 rounds doubles to the nearest even number, so 2.5
                            // gives 2 and 3.5 gives 4, while the string "2.5" throws and leaves
                            // result as the string.
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = 0;
                            else
                                result = Convert.ToInt32(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.Int16:
                        #region Int16
                        try
                        {
                            // Values beyond the Int16 range throw OverflowException, which is
                            // caught, so result keeps the original value.
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = (Int16)0;
                            else
                                result = Convert.ToInt16(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.Int64:
                        #region Int64
                        try
                        {
                            // A boxed int is widened directly; without this, the later unboxing
                            // cast by the caller would see a long either way, but this avoids the
                            // Convert round trip.
                            if (propertyValue != null && propertyValue is int)
                                return (Int64)((int)propertyValue);
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = (Int64)0;
                            else
                                result = Convert.ToInt64(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.String:
                        #region String
                        try
                        {
                            // Convert.ToString returns "" for null, so a null value for a string
                            // target comes back as an empty string; for example, 42 gives "42".
                            if (propertyValue == DBNull.Value)
                                result = string.Empty;
                            else
                                result = Convert.ToString(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                    case TypeCode.UInt32:
                        #region UInt32
                        try
                        {
                            // Negative numbers overflow UInt32; the exception is caught and the
                            // original value is returned.
                            if (propertyValue == DBNull.Value || propertyValue.ToString() == string.Empty)
                                result = (UInt32)0;
                            else
                                result = Convert.ToUInt32(propertyValue);
                        }
                        catch
                        {
                        }
                        #endregion

                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// A null value returns defValue, but DBNull and empty text give false from the Boolean
        /// case rather than the default.
        /// </summary>
        public static bool ConvertToBool(object value, bool defValue)
        {
            if (value == null)
                return defValue;

            try
            {
                return (bool)ConvertToSystemType(value, typeof(bool));
            }
            catch
            {
                return defValue;
            }
        }


        /// <summary>
        /// For example, ConvertToInt("abc", 7): Convert.ToInt32 throws, the switch keeps "abc", and
        /// the (int) cast then throws InvalidCastException, which is caught to return 7. The text
        /// "" gives 0, not the default.
        /// </summary>
        public static int ConvertToInt(object value, int defValue)
        {
            if (value == null)
                return defValue;

            try
            {
                return (int)ConvertToSystemType(value, typeof(int));
            }
            catch
            {
                return defValue;
            }
        }

        /// <summary>
        /// An int input takes the direct widening shortcut; other inputs go through
        /// Convert.ToInt64, and failures end as defValue.
        /// </summary>
        public static long ConvertToLong(object value, long defValue)
        {
            if (value == null)
                return defValue;

            try
            {
                return (long)ConvertToSystemType(value, typeof(long));
            }
            catch
            {
                return defValue;
            }
        }

        /// <summary>
        /// Empty text gives DateTime.MinValue rather than defValue; only null or an unconvertible
        /// value yields the default.
        /// </summary>
        public static DateTime ConvertToDateTime(object value, DateTime defValue)
        {
            if (value == null)
                return defValue;

            try
            {
                return (DateTime)ConvertToSystemType(value, typeof(DateTime));
            }
            catch
            {
                return defValue;
            }
        }

        /// <summary>
        /// Accepts "on" and "checked" in any case; "true" or "1" count as unchecked.
        /// </summary>
        public static bool IsCheckBoxChecked(object value)
        {
            string[] checkBoxOn = { "on", "checked" };
            if (value != null)
                return (Array.IndexOf(checkBoxOn, value.ToString().ToLower()) > -1);
            else
                return false;
        }

        public static float ConvertToFloat(string Value)
        {
            string recVal = Value;
            try
            {
                // Tries the en-US format first, where '.' is the decimal separator and ',' groups
                // thousands, so "1,234.5" gives 1234.5.
                return System.Single.Parse(Value, new System.Globalization.CultureInfo("en-US"));
            }
            catch
            {
                float dTemp = 0.0F;
                // The fallback rewrites separators according to how 0.0F formats in the current
                // culture, then converts with the current culture; any exception from this second
                // attempt reaches the caller.
                string decSep = dTemp.ToString();
                if (decSep.IndexOf('.') > -1)
                    recVal = Value.Replace(',', '.');
                else
                    recVal = Value.Replace('.', ',');

                return Convert.ToSingle(recVal);
            }
        }

        public static double ConvertToDouble(string Value)
        {
            string recVal = Value;
            try
            {
                // As in ConvertToFloat: "1,234.5" parses as 1234.5 under en-US before any fallback
                // is tried.
                return System.Double.Parse(Value, new System.Globalization.CultureInfo("en-US"));
            }
            catch
            {
                double dTemp = 0.0;
                string decSep = dTemp.ToString();
                if (decSep.IndexOf('.') > -1)
                    recVal = Value.Replace(',', '.');
                else
                    recVal = Value.Replace('.', ',');

                return Convert.ToDouble(recVal);
            }
        }

        /// <summary>
        /// A stricter converter than ConvertToSystemType: unknown enum names and bad values throw
        /// instead of being returned unchanged.
        /// </summary>
        public static object ConvertFromXmlValueType(string Value,
            Type type)
        {
            if (type == typeof(Guid))
            {
                Guid result = new Guid(Value);
                return result;
            }

            if (type.IsEnum)
            {
                // Enum.IsDefined with a string checks names exactly, so "Red" passes here while
                // "red" goes on to the case-blind loop below.
                if (Enum.IsDefined(type, Value))
                {
                    object o = Enum.Parse(type, Value);
                    return o;
                }

                // Compares the names of the defined values without regard to case; numeric strings
                // such as "2" never match a name and end in the exception.
                foreach (object cat in Enum.GetValues(type))
                {
                    if (string.Compare(cat.ToString(), Value, true) == 0)
                        return cat;
                }
                 throw new InvalidCastException("Value " + Value + " is not valid for " + type.Name +
                  " type");

            }
            // Booleans use BoolFromString, so unrecognised text gives false rather than throwing.
            if (type == typeof(bool))
                return BoolFromString(Value);

            // Convert.ChangeType parses with the current culture and throws for types that do not
            // implement IConvertible.
            return Convert.ChangeType(Value, type);


        }


        /// <summary>
        /// Unrecognised text and null both give false.
        /// </summary>
        public static bool BoolFromString(string Value)
        {
            return BoolFromString(Value, false);
        }


        /// <summary>
        /// Vraci hodnotu bool ze zadaneho stringu
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public static bool BoolFromString(string Value, bool DefaultValue)
        {
            // Accepts "true", "1", "false" and "0" in any case; anything else, including "yes" or
            // " true" with a space, returns DefaultValue.
            if (Value != null)
            {
                string str = Value.ToLower();
                if (str.CompareTo("true") == 0 || str.CompareTo("1") == 0)
                    return true;
                else if (str.CompareTo("false") == 0 || str.CompareTo("0") == 0)
                    return false;
                else
                    return DefaultValue;
            }
            else
                return DefaultValue;
        }

        public static string DateTimeToSql(DateTime Value)
        {
            // Dates earlier than the earliest SqlDateTime are raised to that minimum, so
            // DateTime.MinValue does not produce a literal SQL Server rejects.
            if (Value < SqlDateTime.MinValue.Value)
                Value = SqlDateTime.MinValue.Value;

            // Builds an ODBC timestamp escape of the form {ts 'Y-MM-DD hh:mm:ss.fff'}; month, day
            // and time parts are zero-padded and milliseconds take three digits, while the year is
            // written unpadded.
            return "{" +
                string.Format("ts '{0}-{1}-{2} {3}:{4}:{5}.{6}'",
                Value.Year,
                Value.Month.ToString().PadLeft(2, '0'),
                Value.Day.ToString().PadLeft(2, '0'),
                Value.Hour.ToString().PadLeft(2, '0'),
                Value.Minute.ToString().PadLeft(2, '0'),
                Value.Second.ToString().PadLeft(2, '0'),
                Value.Millisecond.ToString().PadLeft(3, '0')) + "}";
        }

        /// <summary>
        /// Vrati z pole hodnot retezec, kde jsou jednotlive 
        /// hodnoty oddilene zadanym delimiterem
        /// </summary>
        /// <param name="arrObj"></param>
        /// <param name="delim"></param>
        /// <returns></returns>
        public static string ArrayToString(ArrayList arrObj, string delim)
        {
            // The delimiter goes only between items and is dropped when null or empty. For
            // example, 1, 2, 3 with ", " gives "1, 2, 3". A null item throws on ToString.
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < arrObj.Count; i++)
            {
                result.Append(arrObj[i].ToString());
                if (i < arrObj.Count - 1)
                    if (delim != null && delim != string.Empty)
                        result.Append(delim);
            }

            return result.ToString();
        }

        public static Hashtable CloneTable(Hashtable inTable)
        {
            // A shallow copy: the new table holds the same key and value references, so changing a
            // stored object is seen through both tables.
            Hashtable result = new Hashtable();
            IDictionaryEnumerator iEnum = inTable.GetEnumerator();
            while (iEnum.MoveNext())
            {
                result[iEnum.Key] = iEnum.Value;
            }
            return result;
        }

        public static string RemoveFromString(string str, string[] arrToRemove)
        {
            // Removals run one after another on the updated string. For example, "aabb" with "ab"
            // removed gives "ab", because Replace makes a single non-overlapping pass.
            string result = str;
            foreach (string item in arrToRemove)
            {
                result = result.Replace(item, string.Empty);
            }
            return result;
        }

        public static string RemoveDiacritics(string s)
        {
            // FormD splits accented letters into a base letter plus combining marks; dropping the
            // NonSpacingMark characters then turns "é" into "e". The result is left in decomposed
            // form.
            s = s.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            for (int k = 0; k < s.Length; k++)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(s[k]) != UnicodeCategory.NonSpacingMark)
                    sb.Append(s[k]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// cisti retezec s o pozadovane znaky chars
        /// </summary>
        /// <param name="s">retezec, ze ktereho se maji odstranit znaky</param>
        /// <param name="chars">pole znaku, ktere se maji ze zadaneho retezce odstranit</param>
        /// <returns></returns>
        public static string RemoveChars(string s, char[] chars)
        {
            // The string is decomposed before filtering, so accented letters are compared as base
            // letter plus mark. Removing 'e' from "é" therefore leaves the lone combining accent.
            s = s.Normalize(NormalizationForm.FormD);
            StringBuilder result = new StringBuilder();

            for (int k = 0; k < s.Length; k++)
            {
                char chr = s[k];
                if (Array.IndexOf(chars, chr) == -1)
                    result.Append(s[k]);
            }
            return result.ToString();
        }

        /// <summary>
        /// vrati z daneho souboru obsah
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetHtml(string filePath)
        {
            TextReader tr = null;
            try
            {
                // File.OpenText reads the file as UTF-8, unlike GetFileEncoding, which detects the
                // encoding from its mark.
                tr = File.OpenText(filePath);
                string html = tr.ReadToEnd();
                tr.Close();
                return html;
            }
            catch (Exception ex)
            {
                // Any failure to open or read the file goes back to the caller; nothing is
                // swallowed.
                throw ex;
            }
        }

        /// <summary>
        /// metoda vrati nazvu linku pro drobecky
        /// </summary>
        /// <param name="arrTitles"></param>
        /// <param name="arrLinks"></param>
        /// <param name="arrDescripts"></param>
        /// <param name="arrImgs"></param>
        /// <returns></returns>
        public static ArrayList CreateCrumbLinks(ArrayList arrTitles, ArrayList arrLinks,
            ArrayList arrDescripts, ArrayList arrImgs)
        {
            // Builds one ArrayList per title holding title, link and description, plus an image
            // when one is given.
            ArrayList links = new ArrayList();
            for (int i = 0; i < arrTitles.Count; i++)
            {
                ArrayList link = new ArrayList();
                link.Add(arrTitles[i]);
                // When links run short, the last link is reused. For example, three titles with
                // two links give the third entry links[1]; an empty link list throws.
                if (i > arrLinks.Count - 1)
                    link.Add(arrLinks[arrLinks.Count - 1]);
                else
                    link.Add(arrLinks[i]);
                // The same reuse applies to descriptions; an empty description list puts null in
                // that slot instead.
                if (arrDescripts.Count > 0)
                {
                    if (i > arrDescripts.Count - 1)
                        link.Add(arrDescripts[arrDescripts.Count - 1]);
                    else
                        link.Add(arrDescripts[i]);
                }
                else
                    link.Add(null);

                // The entry is added before the image is appended; it is the same ArrayList
                // reference, so the image still appears in the result.
                links.Add(link);
                string img = string.Empty;
                // An image is added only when one exists at the same index and is a non-empty
                // string; entries without one have three items instead of four.
                if (arrImgs != null && arrImgs.Count > i)
                {
                    img = arrImgs[i] as string;
                    if (!string.IsNullOrEmpty(img))
                        link.Add(img);
                }
            }
            return links;
        }

        public static string StackSnapshot(int frameLevel)
        {
            // frameLevel 0 is this method and 1 is its caller. The true argument asks for file and
            // line data, which needs debug symbols.
            StackFrame frame = new StackFrame(frameLevel, true);

            MethodBase mb = frame.GetMethod();
            string methodName = mb != null ? mb.Name : "";

            // Without symbols the file name is null and GetFileLineNumber gives 0, so the output
            // becomes " (0) - Method".
            string file = frame.GetFileName();
            if (file != null) file = Path.GetFileName(file);
            int srcLine = frame.GetFileLineNumber();

            // Arguments are reordered by the format indices, so the text reads "File.cs (42) -
            // MethodName".
            return string.Format("{1} ({2}) - {0}", methodName, Convert.ToString(file), Convert.ToString(srcLine));
        }

        #region Exceptions

        /// <summary>
        /// Follows a dotted path such as "Inner.ErrorCode" one member at a time, looking for a
        /// field first and a property second, public or not, instance or static.
        /// </summary>
        public static ResultType ReadValueByReflection<ResultType>(object O, string PropertyPath)
        {
            string[] items = PropertyPath.Split('.');
            object o = O;
            FieldInfo fi;
            for (int i = 0; i < items.Length; i++)
            {
                fi = o.GetType().GetField(items[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                // When neither a field nor a property exists, GetProperty returns null and the
                // call throws NullReferenceException; ExceptionToString relies on catching this.
                o = fi != null ? fi.GetValue(o) : o.GetType().GetProperty(items[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).GetValue(o);
            }
            // The final cast unboxes, so the member's runtime type must match ResultType exactly;
            // an Int16 read as int throws.
            return (ResultType)o;
        }

        public static string ExceptionsToString(Exception E, bool ReverseExceptionOrder, bool IncludeData, bool ShortenStackTrace)
        {
            StringBuilder Result = new StringBuilder();
            List<Exception> ProcessedExceptionsList = new List<Exception>();
            // One visited list serves the whole call, so an exception met twice while formatting
            // raises "Circular exception references.".
            ExceptionsToString(E, ReverseExceptionOrder, IncludeData, ShortenStackTrace, Result, ProcessedExceptionsList);
            return Result.ToString();
        }

        private static void ExceptionsToString(Exception E, bool ReverseExceptionOrder, bool IncludeData, bool ShortenStackTrace, StringBuilder Result, List<Exception> ProcessedExceptionsList)
        {
            List<Exception> CurrentExceptionsStack = new List<Exception>();

            //  Create proper stack of exceptions.
            for (Exception CurExcept = E;
                CurExcept != null;
                CurExcept = CurExcept.InnerException)
            {
                CurrentExceptionsStack.Add(CurExcept);
            }
            // Reversing prints the innermost cause first, and the separator labels then say OUTER
            // instead of INNER.
            if (ReverseExceptionOrder) CurrentExceptionsStack.Reverse();

            //  Iterate exceptions.
            for (int CurExceptIndex = 0;
                CurExceptIndex < CurrentExceptionsStack.Count;
                CurExceptIndex++)
            {
                //  Theare are more exceptions - innter or outer - so add some separator.
                if (CurExceptIndex > 0)
                {
                    // For an outer A with inner B, the output is A's text, a line break, then ".
                    // INNER1:" followed by B's text; the number is the position in the listed
                    // chain.
                    if (ReverseExceptionOrder)
                        Result.Append(". OUTER");
                    else
                        Result.Append(". INNER");

                    Result.Append(CurExceptIndex);
                    Result.Append(":");
                }
                //  Get text for this exception.
                ExceptionToString(CurrentExceptionsStack[CurExceptIndex], IncludeData, ShortenStackTrace, Result, ProcessedExceptionsList);

                if (CurExceptIndex < CurrentExceptionsStack.Count - 1)
                {
                    // A line break goes between entries only, so the result never ends with one.
                    Result.AppendLine();
                }
            }
        }

        /// <summary>
        /// This public form passes no visited list, so circular references are not detected and no
        /// "Circular exception references." error is raised.
        /// </summary>
        public static string ExceptionToString(Exception E, bool IncludeData, bool ShortenStackTrace)
        {
            StringBuilder Result = new StringBuilder();
            ExceptionToString(E, IncludeData, ShortenStackTrace, Result, null);
            return Result.ToString();
        }

        /// <summary>
        /// The output is "TypeName:Message", then any status or error code, an optional
        /// ",Data={...}" block, and finally the stack trace appended directly with no separator.
        /// </summary>
        private static void ExceptionToString(Exception E, bool IncludeData, bool ShortenStackTrace, StringBuilder Result, List<Exception> ProcessedExceptionsList)
        {
            if (E == null)
            {
                Result.Append("NULL");
                return;
            }


            //  Check circular references.
            if (ProcessedExceptionsList != null)
            {
                // Registering before formatting means an exception nested in its own Data or chain
                // is caught on its second appearance.
                if (ProcessedExceptionsList.Contains(E))
                    throw new Exception("Circular exception references.");

                ProcessedExceptionsList.Add(E);
            }

            //  Type of exception
            Result.Append(E.GetType().Name);
            Result.Append(":");

            //  Firmware messages appear  as:  "Exception of type ... was thrown.".
            //  No need for duplicity - chek it and don't append if it is the case.
            if (!E.Message.StartsWith("Exception of type") || !E.Message.EndsWith("was thrown."))
                Result.Append(E.Message);

            //  Show some additional parameters for particular exception types.
            if (E is System.Net.WebException)
            {
                System.Net.WebException WE = (System.Net.WebException)E;
                Result.Append(", Status:");
                Result.Append(WE.Status);
            }

            //  Specific exceptions
            if (E.GetType().Name.Contains("Win32Exception"))
            {
                try
                {
                    Result.Append(",ErrorCode:");
                    Result.Append(ReadValueByReflection<int>(E, "ErrorCode"));
                }
                catch
                {
                }
            }

            #region Include exception data
            if (IncludeData)
            {
                if (E.Data != null)
                {
                    //  Exceptions sometimes cantains unreadable data. We need to detect it and ommit it.
                    if (E.Data.Count > 0)
                    {
                        string KeyString;

                        bool IsFirstItemInData = true;
                        // Only string keys are printed; non-string keys are skipped entirely,
                        // values included.
                        foreach (object Key in E.Data.Keys)
                        {
                            KeyString = Key as string;

                            if (KeyString != null)
                            {
                                // Keys beginning with "HelpLink." are left out, and the ",Data={"
                                // opener is written only when the first printable key appears.
                                if (!KeyString.StartsWith("HelpLink."))
                                {
                                    if (IsFirstItemInData)
                                    {
                                        Result.Append(",Data={");
                                        IsFirstItemInData = false;
                                    }
                                    else
                                        Result.Append(',');

                                    Result.Append(KeyString);

                                    Result.Append('=');
                                    if (E.Data[Key] != null)
                                    {
                                        if (E.Data[Key] is Exception)    //  Winform SMTP client is sending inner exception into Data + HelpLink stuff.
                                        {
                                            //  A copy of the list: the same exception may come again as the inner exception.
                                            ExceptionToString((Exception)E.Data[Key], IncludeData, ShortenStackTrace, Result, ProcessedExceptionsList == null ? null : new List<Exception>(ProcessedExceptionsList));
                                        }
                                        else if (E.Data[Key] is object[])   //  Some files adds array of string to exception Data with key UserLine#. The problem is, no ToString() methon is defined so it returns just a type name. Will iterate elements and return them.
                                        {
                                            // Array values show their length and at most four
                                            // items, for example "(6){a,b,c,d,...}".
                                            ArrayToString((object[])E.Data[Key], 4, Result);
                                        }
                                        else
                                        {
                                            // Repeats the null test made above; other values print
                                            // through their own ToString.
                                            if (E.Data[Key] != null)
                                                Result.Append(E.Data[Key].ToString());
                                        }
                                    }
                                }
                            }

                        }

                        //  Don't end empty custom data.
                        if (!IsFirstItemInData)
                            Result.Append('}');
                    }
                }
            }
            #endregion

            #region Shorten StackTrace - remove .Net internal calls because they are not interesting at all
            // An exception that was never thrown has a null StackTrace, and appending null adds
            // nothing in either branch.
            if (ShortenStackTrace)
            {
                try
                {
                    // Parsing errors from the tokenizer land in the catch, which falls back to the
                    // full trace.
                    Result.Append(DoShortenStackTrace(E.StackTrace));
                }
                catch
                {
                    //  In case any error ocurrs while trying to Shorten StackTrace, save full StackTrace.
                    //  Stack trace must be saved anyway. This method is only to enrich exception message.
                    Result.Append(E.StackTrace);
                }
            }
            else
                Result.Append(E.StackTrace);
            #endregion
        }

        /// <summary>
        /// Collapses runs of frames whose method name starts with "System." (except
        /// System.IO.Win32) into one shown frame plus a marker. For example, U1, S1, S2, S3, U2
        /// gives "at U1() at S2() at [...omitted 2 system methods...] at U2()".
        /// </summary>
        private static string DoShortenStackTrace(string StackTrace)
        {
            StackTraceInfo Info = ParseStackTrace(StackTrace);

            StringBuilder sb = new StringBuilder();
            // A null count means no run is open; the next system frame opens one at 0, and the
            // frame whose count reaches 1 is the one printed.
            int? CountOfSystemMethods = 0;
            bool MethodIsFromSystem;
            bool FirstLine = true;

            for (int i = 0; i < Info.Count; i++)
            {
                StackTraceMethodInfo MI = Info[i];

                // Frames under System.IO.Win32 are treated as application frames and always
                // printed.
                MethodIsFromSystem = MI.Name.StartsWith("System.") && !MI.Name.StartsWith("System.IO.Win32");

                if (MethodIsFromSystem)
                {
                    if (!CountOfSystemMethods.HasValue)
                        CountOfSystemMethods = 0;
                    else
                        CountOfSystemMethods++;
                }

                // A marker is written when an application frame closes a run, or at the last frame
                // so that a trailing run of system frames is still reported.
                if (!MethodIsFromSystem || i == Info.Count - 1)
                {
                    if (CountOfSystemMethods > 0)
                    {
                        sb.Append(" at [...omitted ");
                        sb.Append(CountOfSystemMethods.Value.ToString());
                        if (CountOfSystemMethods.Value > 1)
                            sb.Append(" system methods...]");
                        else
                            sb.Append(" system method...]");
                    }
                    // Resets the run, so the next system frame starts counting again.
                    CountOfSystemMethods = null;
                }

                // Prints application frames, plus exactly one frame from each run of system
                // frames.
                if (!MethodIsFromSystem || (CountOfSystemMethods.HasValue && CountOfSystemMethods.Value == 1))
                {
                    if (FirstLine)
                        FirstLine = false;
                    else
                        sb.Append(" ");

                    // Only the short name, the last two dotted parts, is written, and only
                    // parameter names, not types.
                    sb.Append("at ");
                    sb.Append(MI.ShortName);
                    sb.Append("(");
                    bool FirstParam = true;
                    foreach (var item in MI.Params)
                    {
                        if (FirstParam)
                            FirstParam = false;
                        else
                            sb.Append(",");

                        sb.Append(item.Name);
                    }
                    sb.Append(")");

                    // The file part appears only when the parser found one; the line number is
                    // added as ":N" when present.
                    if (!string.IsNullOrEmpty(MI.SourceFileName))
                    {
                        sb.Append(" in ");
                        sb.Append(MI.ShortSourceFileName);

                        if (!string.IsNullOrEmpty(MI.SourceLineNumber))
                        {
                            sb.Append(":");
                            sb.Append(MI.SourceLineNumber);
                        }
                    }
                }

            }

            return sb.ToString();
        }

        private static StackTraceInfo ParseStackTrace(string StackTrace)
        {
            // An empty trace gives an empty list, so DoShortenStackTrace returns an empty string.
            StackTraceInfo Result = new StackTraceInfo();

            if (string.IsNullOrEmpty(StackTrace))
                return Result;

            // ReadMethod throws on anything it cannot parse, and the exception goes up to
            // ExceptionToString's catch.
            StackTraceReader Reader = new StackTraceReader(StackTrace);
            while (true)
            {
                StackTraceMethodInfo? MethodInfo = Reader.ReadMethod();
                // A null result means the reader found no more tokens.
                if (!MethodInfo.HasValue)
                    return Result;

                Result.Add(MethodInfo.Value);
            }

        }

        /// <summary>
        /// Appends the array length and at most MaxItems of its items.
        /// </summary>
        private static void ArrayToString(object[] A, int? MaxItems, StringBuilder Result)
        {
            // The limit is the smaller of the array length and MaxItems.
            int ItemsCount = MaxItems.HasValue ? MaxItems.Value : int.MaxValue;
            if (A.Length < MaxItems)
                ItemsCount = A.Length;

            // The length is always written first, so a truncated list still shows how many items
            // existed.
            Result.Append('(');
            Result.Append(A.Length);
            Result.Append(')');
            Result.Append('{');
            for (int i = 0; i < ItemsCount; i++)
            {
                if (i > 0)
                    Result.Append(',');
                // Null items print as "NULL" instead of throwing.
                Result.Append((A[i] ?? "NULL").ToString());
            }
            // The ",..." tail shows that items were dropped.
            if (A.Length > ItemsCount)
            {
                Result.Append(",...");
            }
            Result.Append('}');
        }

        /// <summary>
        /// This class serves as a structure in custom ParseStackTrace method.
        /// </summary>
        private class StackTraceInfo : List<StackTraceMethodInfo> { };

        /// <summary>
        /// This structure serves as info about specific method in custom StackTrace parser.
        /// </summary>
        private struct StackTraceMethodInfo
        {
            /// <summary>
            /// All parts are kept as raw text; the line number is never parsed into an integer.
            /// </summary>
            public string Name, SourceFileName, SourceLineNumber;
            /// <summary>
            /// Filled from the parsed parameter list; an empty array when the frame lists no
            /// parameters.
            /// </summary>
            public StackTraceMethodParamInfo[] Params;

            /// <summary>
            /// For example, "Ns.Class.Method" gives "Class.Method".
            /// </summary>
            public string ShortName
            {
                get
                {
                    return GetTextAfterSemifinalDot(Name);
                }
            }

            /// <summary>
            /// Only paths ending in ".cs" are cut to the file name; any other file text is returned
            /// whole.
            /// </summary>
            public string ShortSourceFileName
            {
                get
                {
                    if (SourceFileName != null && SourceFileName.EndsWith(".cs"))
                        return GetTextAfterFinalBackslash(SourceFileName);
                    else
                        return SourceFileName;
                }
            }


            #region Helper methods


            /// <summary>    
            /// Returns substring starting at semifinal dot. 
            /// </summary>
            private static string GetTextAfterSemifinalDot(string Text)
            {
                // For example, "A.B.C" gives "B.C". A name with a single dot, such as "B.C", is
                // returned whole, and so is one whose only dot is first.
                if (Text == null)
                    return null;

                //  Find last dot.
                int D = Text.LastIndexOf('.');
                if (D > 0)
                {
                    //  Find previous last dot.
                    D = Text.LastIndexOf('.', D - 1);

                    //  If present then return from dot.
                    if (D >= 0)
                        return Text.Substring(D + 1);
                    else
                        return Text;
                }
                else
                    return Text;

            }

            /// <summary>
            /// For example, "C:\src\File.cs" gives "File.cs". A backslash at position 0 or at the
            /// very end leaves the text unchanged.
            /// </summary>
            private static string GetTextAfterFinalBackslash(string Text)
            {
                if (Text == null)
                    return null;

                //  Find last backslash.
                int D = Text.LastIndexOf('\\');
                if (D > 0 && D < Text.Length - 1 /*Check data - so we can use D+1*/)
                    return Text.Substring(D + 1);
                else
                    return Text;
            }


            #endregion
        }


        /// <summary>
        /// Holds the two tokens of one parameter; when only one token is present it is used for
        /// both.
        /// </summary>
        private struct StackTraceMethodParamInfo
        {
            public string Type;
            public string Name;
        }

        /// <summary>
        /// This class does the real parsing result converter.
        /// </summary>
        private class StackTraceReader
        {
            /// <summary>
            /// The mode decides how ':' is tokenised: Method mode always splits there, while
            /// FileName mode allows a drive-letter colon inside a path.
            /// </summary>
            public enum ModeEnum { Method, FileName };

            private string _StackTrace;
            /// <summary>
            /// Cursor into _StackTrace; it only moves forward.
            /// </summary>
            private int _Pos = 0;

            /// <summary>
            /// A one-token lookahead buffer; null means nothing is buffered.
            /// </summary>
            private string _PeekedToken = null;
            private string _CurrentToken = null;
            /// <summary>
            /// Public so that ReadMethod can switch modes between method and file parts.
            /// </summary>
            public ModeEnum Mode = ModeEnum.Method;

            public StackTraceReader(string StackTrace)
            {
                _StackTrace = StackTrace;
            }


            public string CurrentToken
            {
                get { return _CurrentToken; }
            }


            /// <summary>
            /// Repeated peeks return the same buffered token until ReadToken consumes it. The token
            /// is cut under the Mode in force at peek time, and changing Mode later does not re-cut
            /// it.
            /// </summary>
            public string PeekToken()
            {
                if (_PeekedToken != null)    //  Token was already peeked - again.
                    return _PeekedToken;
                else
                {
                    _PeekedToken = ReadTokenInternal();
                    return _PeekedToken;
                }
            }

            /// <summary>
            /// A buffered token is consumed first, which keeps peeks and reads in the same order.
            /// </summary>
            public string ReadToken()
            {
                if (_PeekedToken != null)
                {
                    _CurrentToken = _PeekedToken;
                    _PeekedToken = null;
                }
                else
                {
                    _CurrentToken = ReadTokenInternal();
                }

                return _CurrentToken;

            }

            private string ReadTokenInternal()
            {
                // Returns null at end of input, and ReadMethod treats that as end of trace.
                if (_Pos >= _StackTrace.Length)
                    return null;

                //  Skip whites.
                while (_Pos < _StackTrace.Length &&
                        (_StackTrace[_Pos] == ' '
                        || _StackTrace[_Pos] == '\t'
                        || _StackTrace[_Pos] == '\n'
                        || _StackTrace[_Pos] == '\r'))
                {
                    _Pos++;
                }

                //  Special chars are single chars.
                if (_StackTrace[_Pos] == '('
                    || _StackTrace[_Pos] == ')'
                    || _StackTrace[_Pos] == ','
                    || _StackTrace[_Pos] == ':')   //  When parsing multiline stack trace, ':' is single char as well.
                    return _StackTrace[_Pos++].ToString();

                //  We are at non-jump character. Start of some "token".
                int StartPos = _Pos;

                //  Path like "c:\asdasd\asdasd.cs:line 54"
                int MultilineMarkerCount = 0;

                //  Othe tokens end with space or special character.
                while (_Pos < _StackTrace.Length)
                {
                    if (_StackTrace[_Pos] == ':')
                    {
                        if (Mode == ModeEnum.Method)
                            break;
                        else if (Mode == ModeEnum.FileName)    //  Filename can be followed by line markers: for example " in C:\asdasd\asdasd.cs:line 54".
                        {
                            MultilineMarkerCount++;

                            if (MultilineMarkerCount > 1)
                                break;

                            //  There is case that letter colon colon char means paths like \\?. Check that.
                            if (_Pos - StartPos == 5 &&
                                _StackTrace.Substring(StartPos, 4) != @"\\?\")
                                break;

                            //  Only a drive letter colon may be part of the file name.
                            if (_Pos - StartPos != 1)
                                break;

                        }
                    }

                    // Parentheses and commas end a running token so they can be returned as
                    // separate tokens on the next call.
                    if (_StackTrace[_Pos] == '('
                        || _StackTrace[_Pos] == ')'
                        || _StackTrace[_Pos] == ',')
                        break;


                    // Whitespace also ends a token, so names containing spaces are split into
                    // several tokens.
                    if (_StackTrace[_Pos] == ' '
                        || _StackTrace[_Pos] == '\t'
                        || _StackTrace[_Pos] == '\n'
                        || _StackTrace[_Pos] == '\r')
                        break;

                    _Pos++;
                }

                // An empty span returns null, the same value that signals end of input.
                if (StartPos == _Pos)
                    return null;
                else
                    return _StackTrace.Substring(StartPos, _Pos - StartPos);
            }

            /// <summary>
            /// Expects the shape "at Name(Type name, ...)" optionally followed by "in File:line N";
            /// the keyword "v" is accepted in place of "at" and "in".
            /// </summary>
            public StackTraceMethodInfo? ReadMethod()
            {
                // A peek, not a read, so a trace with no further tokens ends cleanly without
                // consuming anything.
                if (PeekToken() == null) return null;

                ReadToken();
                if (CurrentToken != "at" && CurrentToken != "v" && CurrentToken != "")
                    throw new Exception("StackTraceParser expected token 'at' or 'v'.");

                // Method mode is restored for every frame, because the previous frame may have
                // left the reader in FileName mode.
                Mode = ModeEnum.Method;

                StackTraceMethodInfo Result = new StackTraceMethodInfo();

                Result.Name = ReadToken();
                if (Result.Name == null)
                    throw new Exception("StackTraceParser expected MethodName, but EOF was found.");

                List<StackTraceMethodParamInfo> list = new List<StackTraceMethodParamInfo>();
                // The opening parenthesis must come directly after the method name token.
                if (ReadToken() != "(")
                    throw new Exception("StackTraceParser expected token '('.");

                // Every parameter after the first must be preceded by a comma.
                while (PeekToken() != ")" && PeekToken() != null)    //  Check PeekToken != null, only to cause standartized exception.
                {
                    if (list.Count > 0)
                    {
                        if (ReadToken() != ",")
                            throw new Exception("StackTraceParser expected token ')' or ','.");
                    }

                    StackTraceMethodParamInfo ParamInfo = new StackTraceMethodParamInfo();
                    ParamInfo.Type = ReadToken();
                    // A lone token before a comma is used as both type and name.
                    if (PeekToken() == ",")
                    {
                        ParamInfo.Name = ParamInfo.Type;
                    }
                    else
                        ParamInfo.Name = ReadToken();//  Usually we have Type as the first and Name as the second item.
                    list.Add(ParamInfo);
                }

                if (PeekToken() == null)
                {
                    if (PeekToken() == null)
                        throw new Exception("StackTraceParser expected ')' or ',', but EOF was found.");
                }

                // The closing parenthesis must be read here; anything else throws.
                if (ReadToken() != ")")
                    throw new Exception("StackTraceParser expected ')'.");

                Result.Params = list.ToArray();

                //  We can have file line info.
                if (PeekToken() == "in" || PeekToken() == "v" /*Windows*/)
                {
                    // The "in" keyword was already buffered in Method mode; switching now makes
                    // the following file token keep its drive-letter colon.
                    Mode = ModeEnum.FileName;

                    ReadToken();

                    Result.SourceFileName = ReadToken();


                    // The line part is optional; when the colon is present, the next token must be
                    // exactly "line", or the parse throws and ExceptionToString falls back to the
                    // raw trace.
                    if (PeekToken() == ":")
                    {
                        ReadToken();

                        if (ReadToken() != "line")
                            throw new Exception("StackTraceParser expected token 'line'.");

                        // Stores the number as text, for example "54".
                        Result.SourceLineNumber = ReadToken();
                    }

                }

                return Result;
            }

        }
        #endregion

        #region Deep Exception String Search

        /// <summary>
        /// A null exception gives false. An empty search string throws ArgumentException. A null
        /// MaxDepth means no limit, and a depth of 1 checks only E itself, without inner or Data
        /// exceptions.
        /// </summary>
        public static bool ExceptionDeepSearch(Exception E, string StringToSearchFor,
            bool IncludeFullName, bool IncludeMessage, bool IncludeSource, bool IncludeStackTrace, bool IncludeData, bool IgnoreCase, int? MaxDepth)
        {
            if (E == null)
                return false;

            if (string.IsNullOrEmpty(StringToSearchFor))
                throw new ArgumentException("Argument can't be empty.", "StringToSearchFor");


            // A fresh visited list per top-level search makes repeated calls independent.
            return ExceptionDeepSearch(E, StringToSearchFor, IncludeFullName,
                IncludeMessage, IncludeSource, IncludeStackTrace, IncludeData, IgnoreCase,
                MaxDepth.HasValue ? MaxDepth.Value : int.MaxValue, new List<Exception>());

        }

        private static bool ExceptionDeepSearch(Exception E, string StringToSearchFor,
            bool IncludeFullName, bool IncludeMessage, bool IncludeSource, bool IncludeStackTrace, bool IncludeData, bool IgnoreCase, int MaxDepth, List<Exception> ProcessedExceptionsList)
        {

            // Each step into an inner exception or a Data exception lowers the depth by one;
            // reaching zero stops that branch with false.
            if (MaxDepth <= 0)
                return false;

            //  Check circular references.
            if (ProcessedExceptionsList != null)
            {
                // The visited list is shared along the inner chain and through exception keys, so
                // meeting the same instance again there throws.
                if (ProcessedExceptionsList.Contains(E))
                    throw new Exception("Circular exception references.");

                ProcessedExceptionsList.Add(E);
            }

            //  Check exception properties if enabled.

            if (IncludeFullName)
            {
                // The first enabled field that contains the text ends the search with true; later
                // fields and inner exceptions are then skipped.
                if (IsSubstring(StringToSearchFor, E.GetType().FullName, IgnoreCase))
                    return true;
            }

            if (IncludeMessage)
            {
                if (IsSubstring(StringToSearchFor, E.Message, IgnoreCase))
                    return true;
            }

            if (IncludeSource)
            {
                if (IsSubstring(StringToSearchFor, E.Source, IgnoreCase))
                    return true;
            }

            if (IncludeStackTrace)
            {
                if (IsSubstring(StringToSearchFor, E.StackTrace, IgnoreCase))
                    return true;
            }

            if (IncludeData)
            {
                if (E.Data != null)
                {
                    //  Search exception data.
                    //  Exceptions sometimes cantains unreadable data. We need to detect it and ommit it.
                    //  Exceptions sometimes contains erroneous duplicit keys. Still not sure how to handle it.
                    foreach (var Key in E.Data.Keys)
                    {
                        // Keys are searched through their ToString text, and keys that are
                        // exceptions are searched recursively as well.
                        if (Key != null)
                        {
                            if (IsSubstring(StringToSearchFor, Key.ToString(), IgnoreCase))
                                return true;

                            if (Key is Exception)
                            {
                                //  There can be exceptions in the Key property.
                                if (ExceptionDeepSearch((Exception)Key, StringToSearchFor,
                                    IncludeFullName, IncludeMessage, IncludeSource, IncludeStackTrace, IncludeData, IgnoreCase,
                                    MaxDepth - 1, ProcessedExceptionsList))
                                    return true;
                            }

                        }

                        //  Do the key first (It throws exception in case of problem)
                        var Value = E.Data[Key];

                        if (Value != null)
                        {
                            // Values are matched through ToString, so a collection value matches
                            // only when its type name contains the text.
                            if (IsSubstring(StringToSearchFor, Value.ToString(), IgnoreCase))
                                return true;

                            if (Value is Exception)
                            {
                                //  There can be exceptions in the Value property
                                //  (a copy of the list: the same exception may come again as the inner exception)
                                if (ExceptionDeepSearch((Exception)Value, StringToSearchFor,
                                    IncludeFullName, IncludeMessage, IncludeSource, IncludeStackTrace, IncludeData, IgnoreCase,
                                    MaxDepth - 1, ProcessedExceptionsList == null ? null : new List<Exception>(ProcessedExceptionsList)))
                                    return true;
                            }

                        }

                    }
                }
            }

            //  Search inner exceptions recursively.
            if (E.InnerException != null)
            {
                // The inner exception gets one less level of depth and the shared visited list.
                if (ExceptionDeepSearch(E.InnerException, StringToSearchFor,
                    IncludeFullName, IncludeMessage, IncludeSource, IncludeStackTrace, IncludeData, IgnoreCase,
                    MaxDepth - 1, ProcessedExceptionsList))
                    return true;
            }


            //  Search was not successful in all exceptions.
            return false;
        }
        #endregion

        /// <summary>
        /// The comparison ignores case, and the first index found is returned; -1 means absent.
        /// </summary>
        public static int IndexInArray(string[] allItems, string item)
        {
            for (int index = 0; index < allItems.Length; index++)
            {
                if (string.Compare(allItems[index], item, true) == 0)
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// The same case-blind search over a List; an empty list gives -1.
        /// </summary>
        public static int IndexInList(List<string> allItems, string item)
        {
            for (int index = 0; index < allItems.Count; index++)
            {
                if (string.Compare(allItems[index], item, true) == 0)
                    return index;
            }
            return -1;
        }

        private static bool IsSubstring(string Substring, string WholeString, bool IgnoreCase)
        {
            // A null field, such as a missing Source or StackTrace, never matches.
            if (WholeString == null)
                return false;
            if (IgnoreCase)
            {
                // Both strings are upper-cased with the current culture before the Contains test.
                return WholeString.ToUpper().Contains(Substring.ToUpper());
            }
            else
                return WholeString.Contains(Substring);
        }

        public static bool isEmail(string inputEmail)
        {
            // Null or empty input is rejected without running the pattern.
            if (!string.IsNullOrEmpty(inputEmail))
            {
                // The pattern is anchored at both ends. It accepts a local part of letters,
                // digits, underscores, hyphens and dots, then a domain of dotted labels or a
                // bracketed numeric form, ending in two to four letters or one to three digits.
                // Longer endings fail.
                string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                      @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                      @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);
                return re.IsMatch(inputEmail);
            }
            else
                return false;
        }

        /// <summary>
        /// Joins with ';'. The separator is added only once the result is non-empty, so ["", "a"]
        /// gives "a" while ["a", "", "b"] gives "a;;b".
        /// </summary>
        public static string StringListToCommaString(List<string> Values)
        {
            string result = string.Empty;
            for (int i = 0; i < Values.Count; i++)
            {
                if (result.Length > 0)
                    result += ";";
                result += Values[i];
            }
            return result;
        }

        /// <summary>
        /// Only null is replaced; DBNull and empty strings pass through unchanged.
        /// </summary>
        public static object isNull(object value, object defValue)
        {
            if (value == null)
                return defValue;
            return value;
        }

        /// <summary>
        /// Writes key=value pairs in the dictionary's enumeration order. For example, a=1 and b=2
        /// joined with ';' give "a=1;b=2", which SplitLineToDictionary reads back.
        /// </summary>
        public static string Join(Dictionary<string, string> table, char separator)
        {
            if (table == null)
                return null;

            string Result = string.Empty;
            foreach (string key in table.Keys)
            {
                // The first pair always contains '=', so every later pair gets its separator even
                // when the first key and value are empty.
                if (!string.IsNullOrEmpty(Result))
                    Result += separator.ToString();
                Result += key + "=" + table[key];
            }

            return Result;
        }

        public static object GetRegistryValue(string section, string name)
        {
            // All reads go under a fixed subtree of HKEY_LOCAL_MACHINE, with the section appended
            // as a subkey path.
            string baseKey = @"SOFTWARE\QUARETIX\INSHOP\";

            string key = baseKey + section;
            RegistryKey rg = Registry.LocalMachine.OpenSubKey(key);
            // A missing key gives null, and so does a missing value under an existing key.
            if (rg != null)
            {
                object res = rg.GetValue(name);
                rg.Close();
                return res;
            }

            return null;
        }

        public static string GetRegistryValue(string section, string name, string defValue)
        {
            object obj = GetRegistryValue(section, name);
            if (obj == null)
                return defValue;
            // The stored value is converted with ToString, so a DWORD comes back as its decimal
            // text.
            return obj.ToString();
        }
        #region Usefull Utilities

        /// <summary>
        /// Function, which formats passed TimeSpan value into short string.
        /// Days and hours are present only if it makes sense. Otherwise only means and seconds are present.
        /// If milliseconds are pressent, they are separated with comma.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string FormatDuration(TimeSpan value)
        {
            string Result = string.Empty;
            try
            {
                // From one day upward, whole days come first and the remaining hours follow. For
                // example, 26 hours and 4 seconds gives "1 d 2:00:04".
                if (value.TotalDays >= 1)
                {
                    Result += Math.Floor(value.TotalDays).ToString() + " d";
                    Result += " ";
                    Result += value.ToString(@"h\:mm\:ss");
                }
                else
                {
                    // Below a day the format depends on size: one hour gives "1:00:00", 45 seconds
                    // gives "0:45", 5.3 seconds gives "0:05,3".
                    if (value.TotalHours >= 1)
                        Result = value.ToString(@"h\:mm\:ss");
                    else if (value.TotalSeconds > 10)
                        Result = value.ToString(@"m\:ss");
                    else if (value.TotalSeconds > 1)
                        Result = value.ToString(@"m\:ss\,f");
                    else
                    {
                        // One second or less, including negative spans, is shown in milliseconds
                        // with two decimals, for example "250.00 ms", using the current culture's
                        // decimal separator.
                        Result = value.TotalMilliseconds.ToString("f") + " ms";
                    }

                }
            }
            catch (Exception)
            {
                // If a custom format throws, the standard short "g" form is used instead.
                Result = value.ToString("g");
            }

            return Result;
        }

        /// <summary>
        /// Format count value to string regrading to plural forms in case count is integer.
        /// </summary>
        /// <param name="count">Count value.</param>
        /// <param name="formats"> 
        ///       Zero or more format strings for plurals forms.
        ///       If empty array is passed, simple number will be returned. 
        ///       If one format is passed, one string will be returned. 
        ///       Otherwise format for specified count is returned.
        /// </param>
        /// <returns></returns>
        public static string FormatCount(double count, params string[] formats)
        {
            string Result = "{0}";

            // With no formats the number is written alone through "{0}".
            if (formats == null || formats.Length == 0)
                return string.Format(Result, count);
            else if (count == Math.Floor(count))
            {
                // Whole counts choose the format at their own index, clamped to the last one. With
                // "no items", "{0} item" and "{0} items", a count of 0 gives "no items", 1 gives
                // "1 item" and 5 gives "5 items".
                int c = Convert.ToInt32(count);
                if (c >= formats.Length)
                    Result = formats[formats.Length - 1];
                else
                {
                    Result = formats[c];
                }
                return string.Format(Result, c);
            }
            else
            {
                // Fractional counts always use the last format, so 2.5 gives "2.5 items".
                Result = formats[formats.Length - 1];
                return string.Format(Result, count);
            }

        }

        #endregion

        #region URL

        public static bool IsUrl(string inputUrl)
        {
            // Null or empty input gives false without running the pattern.
            if (!string.IsNullOrEmpty(inputUrl))
            {
                System.Text.RegularExpressions.Regex valid = new System.Text.RegularExpressions.Regex(@"(((file|news|(ht|f|nn)tp(s?))://)|(www\.))+[\w()*\-!_%]+.[\w()*\-/.!_#%]+[\w()*\-/.!_#%]*((\?\w+(\=[\w()*\-/.!_#%]*)?)(((&|&(?!\w+;))(\w+(\=[\w()*\-/.!_#%]*)?))+)?)?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return valid.IsMatch(inputUrl);
            }
            else return false;
        }

        #endregion
    }
}

/*
 * Holds a JSON object as a dictionary of values plus a key list, and turns it into JSON text or
 * XML. Values arrive already typed through the constructors and the indexer, or as raw JSON text
 * through AddItem(string, string), whose CastValue hands nested objects and arrays to JSONParser.
 * Serialization recurses through ToJSONString, valueToString and the arrayToString overloads, with
 * an indent level that grows per nesting step and options that choose between one-line and
 * multi-line output. GetValue resolves dotted paths with optional array indexes by walking nested
 * JSONObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Quaretix.InShop.Utils.JSON
{
	public class JSONObject
	{
		/// <summary>
		/// Values by key. Every add path also appends the key to _keys; only the indexer setter on
		/// an existing key changes a value without touching _keys.
		/// </summary>
		Dictionary<string, object> _items;
		List<String> _keys;
		static char[] hexAlfaDigits = { 'a', 'b', 'c', 'd', 'e', 'f' };
		/// <summary>
		/// Set by the list constructors and lazily by ToString; it stays null after the
		/// parameterless and dictionary constructors.
		/// </summary>
		private JSONOptions _options;

		// indent strings
		static string _indent1 = "  ";
		/// <summary>
		/// Cached indents of two spaces per level for levels 1 to 5; getIndent builds deeper ones
		/// on demand.
		/// </summary>
		static string _indent2 = new string(' ', 4);
		static string _indent3 = new string(' ', 6);
		static string _indent4 = new string(' ', 8);
		static string _indent5 = new string(' ', 10);

		public JSONObject()
		{
			_items = new Dictionary<string, object>();
			_keys = new List<string>();
		}

		public JSONObject(List<KeyValuePair<string, object>> List)
			: this(List, new JSONOptions())
		{
		}
		/// <summary>
		/// Converts nested structures while copying. Key/value lists become child JSONObjects,
		/// arrays or sequences of lists or JSONObjects become object[] of JSONObjects, and a
		/// JSONObject[] is kept as it is. Nested lists go through the one-argument constructor, so
		/// they get default options rather than these. A duplicate key makes Dictionary.Add throw.
		/// </summary>
		public JSONObject(List<KeyValuePair<string, object>> List, JSONOptions options)
		{
			_options = options;
			_items = new Dictionary<string, object>();
			_keys = new List<string>();
			foreach (KeyValuePair<string, object> item in List)
			{
				if (item.Value is List<KeyValuePair<string, object>>)
				{
					// JSONObject only - already pre-filled and ready to use
					JSONObject jObject = new JSONObject(item.Value as List<KeyValuePair<string, object>>);
					_items.Add(item.Key, jObject);
				}
				else if (item.Value is JSONItemsList)
				{
					// JSONObject only - already pre-filled and ready to use
					JSONObject jObject = new JSONObject(item.Value as JSONItemsList);
					_items.Add(item.Key, jObject);
				}
				else if (item.Value is List<KeyValuePair<string, object>>[])
				{
					List<KeyValuePair<string, object>>[] valueList = item.Value as List<KeyValuePair<string, object>>[];
					List<object> objList = new List<object>();
					foreach (List<KeyValuePair<string, object>> values in valueList)
					{
						JSONObject jObject = new JSONObject(values);
						objList.Add(jObject);
					}
					_items.Add(item.Key, objList.ToArray());
				}
				else if (item.Value is IEnumerable<JSONItemsList>)
				{
					var OrdLst = item.Value as IEnumerable<JSONItemsList>;
					List<object> objList = new List<object>();
					foreach (JSONItemsList values in OrdLst)
					{
						JSONObject jObject = new JSONObject(values);
						objList.Add(jObject);
					}
					_items.Add(item.Key, objList.ToArray());
				}
				else if (item.Value is IEnumerable<JSONObject>)
				{
					var OrdLst = item.Value as IEnumerable<JSONObject>;
					if (OrdLst is JSONObject[])
						_items.Add(item.Key, OrdLst as JSONObject[]);
					else
					{
						// A List<JSONObject> or other sequence is copied into a new object[], the
						// shape that GetJSONObjectsArray and the XML output test for.
						List<object> objList = null;
						if (OrdLst is List<JSONObject>)
							objList = (OrdLst as List<JSONObject>).Cast<object>().ToList();
						else
						{
							objList = new List<object>();
							foreach (JSONObject jobj in OrdLst)
							{
								objList.Add(jobj);
							}
						}
						_items.Add(item.Key, objList.ToArray());
					}
				}
				else
					_items.Add(item.Key, item.Value);
				_keys.Add(item.Key);
			}
		}

		/// <summary>
		/// Values stay strings and are not parsed, so "5" is later written as a quoted string.
		/// </summary>
		public static JSONObject Create(Dictionary<string, string> parameters)
		{
			var dict = new Dictionary<string, object>();
			foreach (var key in parameters.Keys)
				dict.Add(key, parameters[key]);
			return new JSONObject(dict);
		}

		/// <summary>
		/// Nested Dictionary&lt;string, object&gt; values become JSONObjects recursively; every
		/// other value, lists included, is stored unchanged.
		/// </summary>
		public JSONObject(Dictionary<string, object> parameters)
		{
			_items = new Dictionary<string, object>();
			_keys = new List<string>();
			foreach (string key in parameters.Keys)
			{
				object value = parameters[key];
				if (value is Dictionary<string, object>)
					value = new JSONObject((Dictionary<string, Object>)value);
				_items.Add(key, value);
				_keys.Add(key);
			}
		}

		/// <summary>
		/// Parses the raw JSON text through CastValue. If the key already exists, nothing is parsed
		/// and the new value is dropped.
		/// </summary>
		internal void AddItem(string name, string value)
		{
			if (!_items.ContainsKey(name))
			{
				object val = CastValue(value);
				_items.Add(name, val);
				_keys.Add(name);
			}
		}

		/// <summary>
		/// Stores the value as given, with the same first-wins rule for existing keys.
		/// </summary>
		internal void AddItem(string name, object value)
		{
			if (!_items.ContainsKey(name))
			{
				object val = value;
				_items.Add(name, val);
				_keys.Add(name);
			}
		}

		/// <summary>
		/// Tries these in order: {…} as a nested object, […] as an array, the literals
		/// true/false/null, a quoted string (unescaped), int, long, double in invariant culture,
		/// then DateTime in the current culture. Anything else throws JSONParseException. For
		/// example "42" becomes an int, "3000000000" overflows int and becomes a long, and "1.5"
		/// becomes a double. Null input gives null. The brace test trims the text; the bracket and
		/// quote tests do not.
		/// </summary>
		public static object CastValue(string strValue)
		{
			object castValue = null;

			// nested object logic
			if (strValue != null && strValue.Trim().StartsWith("{")
				&& strValue.Trim().EndsWith("}"))
			{
				string objBody = strValue.Trim();
				JSONObject obj = JSONParser.Parse(objBody);
				castValue = obj;
			}
			// array logic
			else if (strValue != null && strValue.StartsWith("[") && strValue.EndsWith("]"))
			{
				// remove brackects
				strValue = strValue.Substring(1, strValue.Length - 2);
				// The brackets are already stripped, so ParseArray receives only the element list.
				object[] array = JSONParser.ParseArray(strValue);
				castValue = array;
			}
			else
			{
				switch (strValue)
				{
					case "true":
						castValue = true;
						break;
					case "false":
						castValue = false;
						break;
					case "null":
						castValue = null;
						break;
					default:
						if (strValue != null && strValue.StartsWith("\"") && strValue.EndsWith("\""))
						{
							strValue = strValue.Substring(1, strValue.Length - 2);
							string value = UnescapeCharacters(strValue);
							castValue = value;
						}
						else if (strValue != null)
						{
							// int
							int intValue;
							if (int.TryParse(strValue, out intValue))
								castValue = intValue;
							else
							{
								// long
								long longValue;
								if (long.TryParse(strValue, out longValue))
									castValue = longValue;
								else
								{
									// double*
									double doubleValue;
									if (double.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out doubleValue))
										castValue = doubleValue;
									else
									{
										// DateTime (*-ISO format)
										DateTime dtValue;
										if (DateTime.TryParse(strValue, out dtValue))
											castValue = dtValue;
										else
											throw new JSONParseException("Unknown data format of value: " + strValue);
									}
								} // end of long
							} // end of int
						}
						break;
				} // end of switch
			}
			return castValue;
		}

		internal static string UnescapeCharacters(string strValue)
		{
			if (string.IsNullOrEmpty(strValue))
				return strValue;
			if (strValue.IndexOf('\\') != -1)
			{
				// has entity
				StringBuilder strBuilder = new StringBuilder();
				bool entityOpened = false;
				string entity = string.Empty;
				bool unicode = false;
				int unicodeDigits = 0;

				for (int i = 0; i < strValue.Length; i++)
				{
					char c = strValue[i];
					if (entityOpened)
					{
						// check unicode
						if (unicode)
						{
							entity += c.ToString();
							unicodeDigits++;
							// The five collected characters are the u and its four hex digits;
							// entity still begins with the backslash, which translateUnicodeEntity
							// strips.
							if (unicodeDigits == 5)
							{
								unicode = false;
								entityOpened = false;

								string unicodeString = translateUnicodeEntity(entity);
								strBuilder.Append(unicodeString);
							}
						}
						else
						{
							if (c == ';')
							{
								string escapedChar = translateEntity(entity);
								// while is not found, append it
								strBuilder.Append(escapedChar);
								entityOpened = false;
							}
							else if ((c == '"') || (c == '\\') || (c == '/') || (c == 'b')
								|| (c == 'f') || (c == 'n') || (c == 'r') || (c == 't'))
							{
								string escapedChar = translateEntity(c);
								// while is not found, append it
								strBuilder.Append(escapedChar);
								entityOpened = false;
							}
							else
							{
								Debug.Assert(true, "Incomplete entity: \\" + entity + c.ToString(), @"Found character '" + c.ToString()
									+ "' which terminates entity '\\" + entity + c.ToString()
									+ "' and cannot be translated. Work will go-on anyway.");
								// keep the unknown escape as it is written and go on
								strBuilder.Append(translateEntity(c));
								entityOpened = false;
							}
						}
					}
					else
					{
						if (c == '\\')
						{
							entityOpened = true;
							entity = string.Empty;
							unicode = false;

							// check template \cefnet;
							if (i < (strValue.Length - 5))
							{
								char c2 = strValue[i + 1];
								if (c2 == 'u')
								{
									unicode = true;
									unicodeDigits = 0;
									entity = c.ToString();
								}
							}
						}
						else
							strBuilder.Append(c);
					}


				} // end of for

				return strBuilder.ToString();
			}

			return strValue;
		}

		/// <summary>
		/// Escapes the quote, backslash, form feed, newline, carriage return and tab; every other
		/// character, including backspace and '/', is copied unchanged.
		/// </summary>
		internal static string EscapeString(string strValue)
		{
			string strOut = string.Empty;
			for (int i = 0; i < strValue.Length; i++)
			{
				char c = strValue[i];
				if (c == '"')
					strOut += "\\\"";
				else if (c == '\\')
					strOut += "\\\\";
				else if (c == '\f')
					strOut += "\\f";
				else if (c == '\n')
					strOut += "\\n";
				else if (c == '\r')
					strOut += "\\r";
				else if (c == '\t')
					strOut += "\\t";
				else 
					strOut += c.ToString();
			}
			return strOut;
		}

		/// <summary>
		/// Maps the character after a backslash; an unrecognised one comes back with its backslash,
		/// so 'x' gives "\x".
		/// </summary>
		private static string translateEntity(char c)
		{
			switch (c)
			{
				case '"':
				case '/':
				case '\\':
					return string.Empty + c.ToString();
				case 'r':
					return "\r";
				case 'n':
					return "\n";
				case 't':
					return "\t";
				case 'b':
					return "\b";
				case 'f':
					return "\f";
				default:
					return "\\" + c.ToString();
			}
		}

		/// <summary>
		/// Converts only a five-character "uXXXX"; any other text is returned as it is. "u00e9"
		/// gives high byte 0x00 and low byte 0xE9, which combine into code unit 0x00E9.
		/// </summary>
		private static string translateEntity(string entity)
		{
			if (entity.StartsWith("u"))
			{
				if (entity.Length == 5)
				{
					// 2 bytes
					string unicode = entity.Substring(1, 4);
					string highByte = unicode.Substring(0, 2);
					string lowByte = unicode.Substring(2);
					// convert hex to byte
					byte bHigh = HexToByte(highByte);
					byte bLow = HexToByte(lowByte);
					// the UTF-16 unit itself, so that an escaped surrogate pair stays whole
					string str = ((char)((bHigh << 8) | bLow)).ToString();
					return str;
				}
			}
			return entity;
		}

		private static string translateUnicodeEntity(string entity)
		{
			string findTemplate = entity;

			string unicodeEntity = entity.Substring(1);
			string unicodeString = translateEntity(unicodeEntity);
			return unicodeString;
		}

		/// <summary>
		/// Reads up to two hex digits, most significant first; letters are case-insensitive and
		/// non-hex characters are skipped. For "4f", '4' gives 0*0+4 = 4 and sets digit to 16, then
		/// 'f' gives 4*16+15 = 79.
		/// </summary>
		private static byte HexToByte(string code)
		{
			if (code.Length > 2)
				throw new ArgumentException("Hex code must be max 2 chars");
			int iByte = 0;
			int digit = 0;
			for (int i = 0; i < code.Length; i++)
			{
				char c = code[i];
				if (char.IsDigit(c))
				{
					int number = int.Parse(c.ToString());
					iByte = (iByte * digit) + number;
					digit += 16;
				}
				else
				{
					int index = Array.IndexOf(hexAlfaDigits, char.ToLowerInvariant(c));
					if (index >= 0)
					{
						int number = Convert.ToInt32(index + 10);
						iByte = (iByte * digit) + number;
						digit += 16;
					}
				}
			}
			byte bRet = (byte)iByte;
			return bRet;
		}

		public bool Contains(string propName)
		{
			return _items.ContainsKey(propName);
		}

		/// <summary>
		/// Tries an exact lookup first; the case-insensitive fallback walks every key with a
		/// culture-sensitive comparison.
		/// </summary>
		public bool Contains(string propName, bool ignoreCase)
		{
			if (Contains(propName)) return true;
			if (!ignoreCase) return false;
			foreach (string s in AllProperties)
			{
				if (String.Compare(s, propName, true) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The getter throws KeyNotFoundException for a missing key. The setter replaces an
		/// existing value in place, or adds the key through AddItem(string, object), so strings
		/// assigned here are stored raw, not parsed.
		/// </summary>
		public object this[string propName]
		{
			get
			{
				return _items[propName];
			}
			set
			{
				if (Contains(propName))
				{
					_items[propName] = value;
				}
				else
					AddItem(propName, value);
			}
		}

		/// <summary>
		/// AllProperties and Keys both return the same internal list, not a copy.
		/// </summary>
		public IEnumerable<string> AllProperties { get { return _keys; } }

		public List<string> Keys { get { return _keys; } }

		/// <summary>
		/// Wraps the items in a DATA root element after a UTF-8 XML declaration.
		/// </summary>
		public XmlDocument ToXmlDocument()
		{
			XmlDocument doc = new XmlDocument();
			// XML Declaration
			//<?xml version="1.0" encoding="UTF-8"?>
			XmlNode node = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(node);

			// Top node
			node = doc.CreateElement("DATA");
			doc.AppendChild(node);

			// Populate
			AddItemToXml(doc, node);
			return doc;
		}

		/// <summary>
		/// The returned element belongs to ownerDocument but is not attached; the caller must
		/// append it.
		/// </summary>
		public XmlNode ToXmlNode(XmlDocument ownerDocument, string nodeName)
		{
			XmlDocument doc= ownerDocument;
			XmlNode node = doc.CreateElement(nodeName);
			AddItemToXml(doc, node);
			return node;
		}

		/// <summary>
		/// Creates and keeps default options on first use when none were supplied, then writes from
		/// indent level 0.
		/// </summary>
		public override string ToString()
		{
			if (_options == null)
				_options = new JSONOptions();
			return ToJSONString(0, _options);
		}

		public string ToJSONString(int indentLevel, JSONOptions options)
		{
			if (options == null)
				options = new JSONOptions();
			return ToJSONString(indentLevel, options, true);
		}

		/// <summary>
		/// An object with at most one item stays on one line even in multi-line mode. Otherwise
		/// each item starts on a new line one level deeper, and the closing brace returns to this
		/// level's indent. canIndent false drops the indent before the opening brace, so the object
		/// can follow a bracket directly. Items are written in _items enumeration order, not from
		/// _keys.
		/// </summary>
		public string ToJSONString(int indentLevel, JSONOptions options, bool canIndent)
		{
			string strItems = string.Empty;
			bool oneItem = (this._items.Count <= 1);
			string currIndent = getIndent(indentLevel);

			string[] keys = _items.Keys.ToArray();

			for (int i = 0; i < keys.Length; i++)
			{
				string itemKey = keys[i];
				bool lastItem = (i == keys.Length);
				string strItem = itemToString(itemKey, _items[itemKey], indentLevel + 1, options);
				if (!string.IsNullOrEmpty(strItems))
					strItems += ", ";
				if ((options != null) && (!options.OneLineString) && !oneItem)
					strItems += "\r\n";
				strItems += strItem;
			}
			string retValue = string.Empty;
			if (canIndent)
				retValue += currIndent;
			retValue += "{ ";
			retValue += strItems;
			if ((options != null) && (!options.OneLineString) && !oneItem)
				retValue += "\r\n" + currIndent;
			retValue+= "}";
			return retValue;
		}

		/// <summary>
		/// Two spaces per level: level 3 gives six spaces, and level 7 builds fourteen.
		/// </summary>
		private static string getIndent(int indentLevel)
		{
			switch (indentLevel)
			{
				case 0: return string.Empty;
				case 1: return _indent1;
				case 2: return _indent2;
				case 3: return _indent3;
				case 4: return _indent4;
				case 5: return _indent5;
				default:
					// build dynamically
					return new string(' ', 2 * indentLevel);
			}
		}

		/// <summary>
		/// The value is rendered one level below the key's own indent.
		/// </summary>
		private static string itemToString(string key, object itemValue, int indentLevel, JSONOptions options)
		{
			string val = valueToString(itemValue, indentLevel + 1, options, false);
			string currIndent = getIndent(indentLevel);
			return currIndent + "\"" + key + "\": " + val;
		}

		/// <summary>
		/// Dispatches on the runtime type in the order below, so earlier checks win. Arrays and
		/// other non-string sequences become JSON arrays and JSONObjects recurse. Strings and enums
		/// are escaped and quoted. Numbers use '.' as the decimal mark, with "r" so doubles
		/// round-trip. TimeSpan uses format "c" and DateTime the round-trip format "o", both
		/// quoted. Any other class goes through toJSON. Remaining value types fall back to
		/// ToString.
		/// </summary>
		internal static string valueToString(object itemValue, int indentLevel, JSONOptions options, bool firstIndentDisabled)
		{
			string strValue = string.Empty;

			// check null
			if (itemValue == null)
				strValue = "null";
			else
			{
				// check in order of occurence
				if (itemValue is object[])
				{
					strValue = arrayToString(itemValue as object[], indentLevel, options);
				}
				else if (itemValue is JSONObject[])
				{
					strValue = arrayToString(itemValue as JSONObject[], indentLevel, options);
				}
				else if (itemValue is int[])
				{
					strValue = arrayToString(itemValue as int[]);
				}
				else if (itemValue is long[])
				{
					strValue = arrayToString(itemValue as long[]);
				}
				else if (itemValue is string[])
				{
					strValue = arrayToString(itemValue as string[]);
				}
				else if ((!(itemValue is string)) && (itemValue is System.Collections.IEnumerable))
				{
					// Any other sequence, such as a List<int>, is copied into an object[] and
					// written like one.
					var lst = new List<object>();
					foreach (var itm in (System.Collections.IEnumerable)itemValue)
						lst.Add(itm);
					var arr = lst.ToArray();
					strValue = arrayToString(arr, indentLevel, options);
				}
				else if (itemValue is JSONObject)
				{
					JSONObject jsonObject = itemValue as JSONObject;
					strValue = jsonObject.ToJSONString(indentLevel, options, !firstIndentDisabled);
				}
				else if ((itemValue is string) || (itemValue is System.Enum))
				{
					string escStr = itemValue.ToString();
						escStr = EscapeString(escStr);
						strValue = "\"" + escStr + "\"";
				}
				else if (itemValue is int)
					strValue = ((int)itemValue).ToString();
				else if (itemValue is long)
					strValue = ((long)itemValue).ToString();
				else if (itemValue is double)
					strValue = ((double)itemValue).ToString("r").Replace(",", ".");
				else if (itemValue is float)
					strValue = ((float)itemValue).ToString("r").Replace(",", ".");
				else if (itemValue is decimal)
					strValue = ((decimal)itemValue).ToString().Replace(",", ".");
				else if (itemValue is bool)
				{
					bool boolValue = (bool)itemValue;
					if (boolValue) strValue = "true"; else strValue = "false";
				}
				else if (itemValue is TimeSpan)
				{
					TimeSpan tsvalue = (TimeSpan)itemValue;
					strValue = "\"" + tsvalue.ToString("c") + "\"";
				}
				else if (itemValue is DateTime)
				{
					DateTime dtvalue = (DateTime)itemValue;
					strValue = "\"" + dtvalue.ToString("o") + "\"";
				}
				else if (itemValue.GetType().IsClass)
				{
					// Serialized through toJSON, one level deeper than the current value.
					strValue = objectToString(itemValue, indentLevel + 1, options);
				}
				else
					strValue = itemValue.ToString();
			}
			return strValue;
		}

		/// <summary>
		/// Types that implement IToJSONConvertible supply their own object. Any other object is
		/// mapped by reflection from its public properties to a name/value dictionary, and
		/// class-typed property values are converted again when written.
		/// </summary>
		private static JSONObject toJSON(object item)
		{
			if (item is IToJSONConvertible)
			{
				return ((IToJSONConvertible)item).ToJSON();
			}
			else
			{
				System.Reflection.PropertyInfo[] pi = item.GetType().GetProperties();
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				foreach (System.Reflection.PropertyInfo info in pi)
				{
					parameters.Add(info.Name, info.GetValue(item));
				}
				return new JSONObject(parameters);
			}
		}

		private static string objectToString(object item, int indentLevel, JSONOptions options)
		{
			JSONObject jsonObject = toJSON(item);
			return valueToString(jsonObject, indentLevel, options, false);
		}

		/// <summary>
		/// With more than one element and multi-line options, each JSONObject element starts on a
		/// new line, and the closing bracket moves to its own line at this indent. Scalar elements
		/// stay on the current line. Only a lone element loses its leading indent, so it follows
		/// the bracket directly.
		/// </summary>
		private static string arrayToString(object[] items, int indentLevel, JSONOptions options)
		{
			string strValue= string.Empty;
			string currentIndent = getIndent(indentLevel);
			bool rightCurlyNewLine = items.Length > 1;
			bool checkWhiteSpace = false;

			bool canIndentFirst = true;
			foreach (object item in items)
			{
				string itemStr = valueToString(item, indentLevel + 1, options, canIndentFirst && ((items.Length > 1) ? false : true));
				if (!string.IsNullOrEmpty( strValue))
					strValue += ", ";
				if (rightCurlyNewLine && (options!= null) && (!options.OneLineString) && (item is JSONObject))
				{
					strValue += "\r\n";
					checkWhiteSpace = true;
				}
				strValue += itemStr;
				canIndentFirst = false;
			}
			if (rightCurlyNewLine && (options != null) && (!options.OneLineString) && checkWhiteSpace)
				strValue += "\r\n" + currentIndent;
			strValue = "[" + strValue + "]";
			return strValue;
		}

		private static string arrayToString(JSONObject[] items)
		{
			return arrayToString(items, 0, new JSONOptions());
		}

		private static string arrayToString(JSONObject[] items, int indentLevel, JSONOptions options)
		{
			string strValue = string.Empty;

			bool rightCurlyNewLine = items.Length > 1;
			if ((options != null) && (!options.OneLineString) && (items.Length > 0))
				strValue += "\r\n";

			bool canIndentFirst = true;
			foreach (JSONObject item in items)
			{
				string itemStr = valueToString(item, indentLevel + 1, options, canIndentFirst && ((items.Length > 1) ? false : true));
				if (!string.IsNullOrEmpty(strValue))
					strValue += ", ";
				if ((options != null) && (!options.OneLineString))
					strValue += "\r\n";
				strValue += itemStr;
				canIndentFirst = false;
			}
			strValue = "[" + strValue + "]";
			return strValue;
		}

		/// <summary>
		/// The int, long and string overloads write a single line with no options, whatever options
		/// the caller holds.
		/// </summary>
		private static string arrayToString(int[] items)
		{
			string strValue = string.Empty;
			foreach (int item in items)
			{
				string itemStr = valueToString(item, 0, null, false);
				if (!string.IsNullOrEmpty(strValue))
					strValue += ", ";
				strValue += itemStr;
			}
			strValue = "[" + strValue + "]";
			return strValue;
		}

		private static string arrayToString(long[] items)
		{
			string strValue = string.Empty;
			foreach (long item in items)
			{
				string itemStr = valueToString(item, 0, null, false);
				if (!string.IsNullOrEmpty(strValue))
					strValue += ", ";
				strValue += itemStr;
			}
			strValue = "[" + strValue + "]";
			return strValue;
		}


		private static string arrayToString(string[] items)
		{
			string strValue = string.Empty;
			foreach (string item in items)
			{
				string itemStr = valueToString(item, 0, null, false);
				if (!string.IsNullOrEmpty(strValue))
					strValue += ", ";
				strValue += itemStr;
			}
			strValue = "[" + strValue + "]";
			return strValue;
		}

		private void AddItemToXml(XmlDocument doc, XmlNode parentNode)
		{
			foreach (string key in _items.Keys)
			{
				AddItemToXml(doc, parentNode, key, _items[key]);
			}
		}

		/// <summary>
		/// Names pass through XmlConvert.EncodeLocalName, so keys that are not valid XML names
		/// still produce elements. An object[] becomes repeated children named key_value, and a
		/// nested array becomes key_value_value. Only an exact JSONObject type nests its items.
		/// Null gives an empty element, and anything else becomes its ToString text. An empty or
		/// null key is skipped.
		/// </summary>
		private void AddItemToXml(XmlDocument doc, XmlNode parentNode, string itemName, object itemValue)
		{
			// check if item has name
			if (!string.IsNullOrEmpty(itemName))
			{
				// create node
				XmlNode node = doc.CreateElement(XmlConvert.EncodeLocalName(itemName));
				// check nested values
				if (itemValue != null)
				{
					Type type = itemValue.GetType();
					if (itemValue is object[])
					{
						foreach (object childValue in (object[])itemValue)
						{
							// distinguish arrays
							AddItemToXml(doc, node, itemName + "_value", childValue);
						}
					}
					// nested JSON object
					else if (type == typeof(JSONObject))
					{
						((JSONObject)itemValue).AddItemToXml(doc, node);
					}
					// ordinary item
					else
					{
						node.InnerText = itemValue.ToString();
					}
				}
				// append node
				parentNode.AppendChild(node);
			}
		}

		/// <summary>
		/// Goes through GetValue, so dotted paths and indexes work. Returns the array only when
		/// every element is a JSONObject, and an empty array counts. Otherwise, or when the value
		/// is missing or not an object[], it returns null.
		/// </summary>
		public JSONObject[] GetJSONObjectsArray(string name)
		{
			object value = GetValue(name);
			if (value is object[])
			{
				object[] valueArr = value as object[];
				// check list items
				if ((valueArr.Length == 0) || Array.TrueForAll(valueArr, delegate(object item) { return (item is JSONObject); }))
				{
					return valueArr.Cast<JSONObject>().ToArray();
				}
			}
			return null;
		}


		/// <summary>
		/// Missing keys, null values, unsupported target types and any conversion failure all yield
		/// DefaultValue. Lists are read from a semicolon-separated string: "a; b;;c" becomes ["a",
		/// "b", "c"] as List&lt;string&gt;, and "1;2" becomes [1, 2] for List&lt;int&gt;. Numeric
		/// and Nullable targets go through Convert.ChangeType, so a stored int can be read as a
		/// long.
		/// </summary>
		public T GetValue2<T>(string name, T DefaultValue = default(T))
		{
			if (!Contains(name) || (null == this[name]))
				return DefaultValue;

			var value = this[name];
			var valueType = typeof(T);

			try
			{
				if (valueType == typeof(string))
				{
					return (T)(object)value.ToString();
				}
				else if (!valueType.IsGenericType || Nullable.GetUnderlyingType(valueType) != null)
				{
					// Jednoduchý typ (i Nullable) → převést přes ChangeType
					return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(valueType) ?? valueType);
				}
				else if (valueType.IsGenericType &&
						 valueType.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type elementType = valueType.GetGenericArguments()[0];

					if (elementType == typeof(string))
					{
						var str = value.ToString();
						var splitedValue = str
							.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
							.Select(s => s.Trim())
							.ToList();
						return (T)(object)splitedValue;
					}
				}

				if (valueType.IsGenericType &&
						 valueType.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type elementType = valueType.GetGenericArguments()[0];
					string str = value.ToString();

					var convertedItems = str
						.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(s => Convert.ChangeType(s.Trim(), elementType))
						.ToList();
					Type listType = typeof(List<>).MakeGenericType(elementType);
					var converted = (System.Collections.IList)Activator.CreateInstance(listType);
					foreach (var convertedItem in convertedItems)
						converted.Add(convertedItem);

					return (T)(object)converted;
				}

				return DefaultValue;
			}
			catch
			{
				return DefaultValue;
			}
		}



		public object GetValue(string name)
		{
			return GetValue(name, false);
		}

		/// <summary>
		/// Detaches a trailing [n] index, tries the whole remaining name as a key, and only then
		/// splits at the first dot, so a key that contains a dot is found directly. For
		/// "order.items[1]", order is looked up and "items[1]" is passed to it. For "lines[0].sku",
		/// nothing is detached at first: "lines[0]" selects the element and sku is read from it. An
		/// index past the end gives null, and an index on a non-array value is ignored.
		/// </summary>
		public object GetValue(string name, bool ignoreCase)
		{
			int? indexer = null;
			if ((name.Contains('[')) && name.EndsWith("]"))
			{
				int index = name.IndexOf("[");
				string idxStrRaw = name.Substring(index + 1);
				string idxStr = idxStrRaw.Substring(0, idxStrRaw.Length - 1);
				int idxVal;
				if (int.TryParse(idxStr, out idxVal))
				{
					name = name.Substring(0, index);
					indexer = idxVal;
				}
			}

			if (Contains(name, ignoreCase))
			{
				object result = null;
				if (Contains(name))
					result = this[name];
				else if (ignoreCase)
				{
					// Reached only when a case-insensitive match exists; the first matching key in
					// enumeration order wins.
					foreach (string key in _items.Keys)
					{
						if (String.Compare(key, name, true) == 0)
						{
							result = _items[key];
							break;
						}
					}
				}
				if ((result is object[]) && indexer.HasValue)
				{
					object[] resultArr = (result as object[]);
					if (resultArr.Length <= indexer.Value)
						return null;
					else
						result = resultArr[indexer.Value];
				}
				return result;
			}
			else if (name.Contains("."))
			{
				int indexOfDot = name.IndexOf('.');
				string firstPart = name.Substring(0, indexOfDot);
				string remaining = name.Substring(indexOfDot+1) + (indexer.HasValue ? "[" + indexer + "]" : "");
				object item = GetValue(firstPart, ignoreCase);
				if (item is JSONObject)
				{
					JSONObject jObject = item as JSONObject;
					return jObject.GetValue(remaining, ignoreCase);
				}
				else
					return null;
			}
			else
				return null;
		}

		public bool HasValues { get { return ((_items != null) && (_items.Count > 0)); } }

		/// <summary>
		/// Passing null options keeps the whole array, nested objects included, on one line.
		/// </summary>
		public static string ArrayToString(object[] items)
		{
			return arrayToString(items, 0, null);
		}

		/// <summary>
		/// Each element is written through its own ToString, so its stored options apply; null
		/// elements become null.
		/// </summary>
		public static string ArrayToString(IEnumerable<JSONObject> items)
		{
			string strValue = string.Empty;

			foreach (JSONObject item in items)
			{
				string itemStr = "null";
				if (item != null)
					itemStr = item.ToString();
				if (!string.IsNullOrEmpty(strValue))
					strValue += ", ";
				strValue += itemStr;
			}
			strValue = "[" + strValue + "]";
			return strValue;
		}
	}
}

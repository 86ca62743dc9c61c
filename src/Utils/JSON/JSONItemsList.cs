using System;
using System.Collections.Generic;

namespace Quaretix.InShop.Utils.JSON
{
	/// <summary>
	/// Exception thrown when JSON object fails to parse a string into a valid JSON object.
	/// </summary>
	public class JSONParseException : System.Exception
	{
		/// <summary>
		/// Constructor for a parsing exception
		/// </summary>
		/// <param name="message">String describing the error</param>
		public JSONParseException(string message) : base(message)
		{
				
		}

	}

	/// <summary>
	/// This is only for monitoring items in sorted order
	/// </summary>
	public class JSONItemsList : List<KeyValuePair<string, object>>
	{
		public void Add(string key, object value)
		{
			KeyValuePair<string, object> item = new KeyValuePair<string, object>(key, value);
			this.Add(item);
		}


		/// <summary>
		/// Create list of all atomic values (recursively)
		/// e.g.: {"a":"vau\"", b:"fakk:u", cd:[{aa:"bb"},3]} returns ['vau\"', "fakk:u", "bb", "3"] 
		/// </summary>
		/// <returns></returns>
		public List<string> GetValuesAsString( )
		{
			List<string> result = new List<string>();

			for (int i = 0; i < Count; i++)
			{
				KeyValuePair<string,object> item = this[i];
				AddValueToStringList(item.Value, result);
			}
			return result;
		}

		private void AddValueToStringList(object value, List<string> list)
		{
			if (value is JSONItemsList)
			{
				JSONItemsList items = (JSONItemsList)value;
				List<string> resultToAdd = items.GetValuesAsString();
				list.AddRange(resultToAdd);
				return;
			}

			if (value is IEnumerable<JSONItemsList>)
			{
				IEnumerable<JSONItemsList> array = value as IEnumerable<JSONItemsList>;
				foreach (var oo in array)
				{
					AddValueToStringList(oo, list);
				}
			}
			else if (value is object[])
			{
				object[] arr = value as object[];
				foreach (var oo in arr)
				{
					AddValueToStringList(oo, list);
				}
			}
			else if (value is int[])
			{
				int[] arr = value as int[];
				foreach (var oo in arr)
				{
					AddValueToStringList(oo, list);
				}
			}
			else if (value is string[])
			{
				string[] arr = value as string[];
				foreach (var oo in arr)
				{
					AddValueToStringList(oo, list);
				}
			}
			else
			{
				if (value is string)
					list.Add((string)value);
				else
				{
					string str = JSONObject.valueToString(value, 0, null, true);
					list.Add(str);
				}
			}
		}
	}
}

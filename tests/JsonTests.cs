/*
 * Exercises the JSON utilities: JSONParser reads text, files and arrays into JSONObject and object
 * arrays. JSONObject reads values by dotted path with array indexes, converts them with GetValue2,
 * writes them back as text and turns them into XML. Parse and Parse2 are two parsers expected to
 * give the same tree. Parse2 and ParseArray take an optional callback that reports finished
 * objects with their path and array index. JSONItemsList builds nested objects that JSONObject can
 * wrap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Quaretix.InShop.Utils.JSON;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class JsonTests
    {
        /// <summary>
        /// Shared sample with nesting, a boolean, a null, negative and fractional numbers and an
        /// array of objects, reused by the file tests.
        /// </summary>
        const string Order = "{ \"order\": { \"id\": 42, \"paid\": true, \"note\": null,\n \"items\": [ { \"name\": \"Tea\", \"price\": 2.5 }, { \"name\": \"Coffee\", \"price\": -3 } ] } }";

        [Fact]
        public void ParsesNestedObjectsAndArraysReportingProgress()
        {
            var paths = new List<string>();
            // The callback receives the slash-separated path of the enclosing array or object and
            // the item's index, or -1 when the object is not an array element.
            JSONObject json = JSONParser.Parse2(Order, (path, obj, index) => paths.Add(path + "#" + index));

            Assert.Equal(42, json.GetValue("order.id"));
            Assert.Equal(true, json.GetValue("order.paid"));
            Assert.Null(json.GetValue("order.note"));
            Assert.Equal("Coffee", json.GetValue("order.items[1].name"));
            Assert.Equal(2.5, json.GetValue("order.items[0].price"));
            Assert.Equal(-3, json.GetValue("order.items[1].price"));
            // Only finished objects are reported: each array element first, then "order" with -1,
            // and the outermost object is never reported.
            Assert.Equal(new[] { "/order/items#0", "/order/items#1", "/order#-1" }, paths);
        }

        [Fact]
        public void ParsesStringEscapesNumbersAndLiterals()
        {
            JSONObject json = JSONParser.Parse2("{\"s\": \"a\\\"b\\\\c\\/d\\ne\\tf\\u0041\\u010D\", \"i\": 7, \"l\": 12345678901, \"n\": -5, \"e\": 1.5e3, \"t\": true, \"f\": false, \"z\": null, \"c\": \"x\\by\\fz\", \"u\": \"\\ud83d\\ude00\"}");

            Assert.Equal("a\"b\\c/d\ne\tfAč", json["s"]);
            Assert.Equal(7, json["i"]);
            // Numbers get the smallest fitting type: 7 stays int, 12345678901 overflows int and
            // becomes long, and exponent or fraction forms become double (1.5e3 gives 1500.0).
            Assert.Equal(12345678901L, json["l"]);
            Assert.Equal(-5, json["n"]);
            Assert.Equal(1500.0, json["e"]);
            Assert.Equal(true, json["t"]);
            Assert.Equal(false, json["f"]);
            Assert.Null(json["z"]);
            Assert.Equal("x\by\fz", json["c"]);
            // The escaped high and low surrogates join into one code point outside the Basic
            // Multilingual Plane.
            Assert.Equal("\U0001F600", json["u"]);
        }

        [Fact]
        public void ParseAndParse2AgreeOnTheSameText()
        {
            string text = "{\"a\": 1, \"b\": \"x y\", \"c\": [1, 2, 3], \"d\": {\"e\": [ {\"f\": false} ]}}";
            JSONObject one = JSONParser.Parse(text);
            JSONObject two = JSONParser.Parse2(text);

            Assert.Equal(two.Keys, one.Keys);
            // Both parsers are compared by their one-line serialisation, which checks values and
            // key order together.
            Assert.Equal(two.ToJSONString(0, new JSONOptions { OneLineString = true }), one.ToJSONString(0, new JSONOptions { OneLineString = true }));
            // JSON arrays come back as object[] with boxed elements, not typed arrays.
            Assert.Equal(new object[] { 1, 2, 3 }, (object[])one["c"]);
            Assert.Equal(false, one.GetValue("d.e[0].f"));
        }

        [Fact]
        public void ParsesArraysOfValuesObjectsAndArraysOverSeveralLines()
        {
            var reported = new List<int>();
            // Mixed LF and CRLF line breaks between elements must be accepted.
            Array array = JSONParser.ParseArray("[true,\nfalse, \"x\", 3,\r\n {\"a\": 1}, [1, 2]]", (path, obj, index) => reported.Add(index));

            Assert.Equal(6, array.Length);
            Assert.Equal(true, array.GetValue(0));
            Assert.Equal(false, array.GetValue(1));
            Assert.Equal("x", array.GetValue(2));
            Assert.Equal(3, array.GetValue(3));
            Assert.Equal(1, ((JSONObject)array.GetValue(4))["a"]);
            Assert.Equal(new object[] { 1, 2 }, (object[])array.GetValue(5));
            // Only the object element, index 4, is reported; plain values and the nested array
            // trigger no callback.
            Assert.Equal(new[] { 4 }, reported);
        }

        [Fact]
        public void RejectsEmptyUnbracketedAndIncompleteText()
        {
            // Blank or whitespace-only input is an argument error, raised before any parsing
            // starts.
            Assert.Throws<ArgumentException>(() => JSONParser.Parse2("  "));
            Assert.Throws<ArgumentException>(() => JSONParser.Parse(""));
            Assert.Throws<ArgumentException>(() => JSONParser.ParseArray(" ", null));
            // Structural problems (no opening brace, unclosed outer object or array) raise
            // JSONParseException.
            Assert.Throws<JSONParseException>(() => JSONParser.Parse2("\"a\": 1}"));
            Assert.Throws<JSONParseException>(() => JSONParser.Parse("{\"a\": 1"));
            Assert.Throws<JSONParseException>(() => JSONParser.ParseArray("[1, 2", null));
            // A missing value, an unclosed nested object or an unquoted key raise FormatException
            // instead.
            Assert.Throws<FormatException>(() => JSONParser.Parse2("{\"a\": , \"b\": 1}"));
            Assert.Throws<FormatException>(() => JSONParser.Parse2("{\"a\": }"));
            Assert.Throws<FormatException>(() => JSONParser.Parse2("{\"a\": {\"b\": 1 }"));
            Assert.Throws<FormatException>(() => JSONParser.Parse2("{ a: 1 }"));
        }

        [Fact]
        public async Task ParsesFilesAndGivesNullForMissingOnes()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Order);
            try
            {
                Assert.Equal(42, JSONParser.ParseFromFile(path).GetValue("order.id"));
                Assert.Equal("Tea", (await JSONParser.ParseFromFileAsync(path)).GetValue("order.items[0].name"));
            }
            finally
            {
                File.Delete(path);
            }
            // Once the file is deleted, both file readers return null rather than throwing.
            Assert.Null(JSONParser.ParseFromFile(path));
            Assert.Null(await JSONParser.ParseFromFileAsync(path));
        }

        [Fact]
        public void ReadsValuesByPathIndexAndCase()
        {
            JSONObject json = JSONParser.Parse2("{\"Order\": {\"Id\": \"7\", \"Tags\": \"a; b;c\", \"Lines\": [{\"n\": 1}, {\"n\": 2}]}, \"Count\": 3}");

            // Lookup is case-sensitive by default; the second argument switches to
            // case-insensitive matching for every path segment.
            Assert.Null(json.GetValue("order.id"));
            Assert.Equal("7", json.GetValue("order.id", true));
            // An index past the end, or a path that goes into a number, yields null instead of an
            // exception.
            Assert.Null(json.GetValue("Order.Lines[5]"));
            Assert.Null(json.GetValue("Count.x"));
            Assert.True(json.Contains("count", true));
            Assert.False(json.Contains("count"));
            Assert.Equal(new[] { "Order", "Count" }, json.Keys);
            Assert.True(json.HasValues);
            Assert.False(new JSONObject().HasValues);

            JSONObject order = (JSONObject)json["Order"];
            // GetValue2 converts stored values: the string "7" becomes int or int?, and the int 3
            // becomes long or the string "3".
            Assert.Equal(7, order.GetValue2<int>("Id"));
            Assert.Equal(7, order.GetValue2<int?>("Id"));
            Assert.Equal(3L, json.GetValue2<long>("Count"));
            Assert.Equal("3", json.GetValue2<string>("Count"));
            Assert.Equal(-1, order.GetValue2("Missing", -1));
            // The fallback is used both for a missing key and for a value that cannot be
            // converted, such as "a; b;c" to int.
            Assert.Equal(-1, order.GetValue2("Tags", -1));
            // Conversion to a list splits a string on ';' and trims each item, and a single scalar
            // becomes a one-item list.
            Assert.Equal(new List<string> { "a", "b", "c" }, order.GetValue2<List<string>>("Tags"));
            Assert.Equal(new List<int> { 7 }, order.GetValue2<List<int>>("Id"));

            JSONObject[] lines = order.GetJSONObjectsArray("Lines");
            Assert.Equal(2, lines[1]["n"]);
            // A key whose value is not an array gives null rather than an empty array.
            Assert.Null(json.GetJSONObjectsArray("Count"));

            // Assigning an existing key keeps its place in Keys, and a new key is appended at the
            // end.
            json["Count"] = 4;
            json["New"] = "x";
            Assert.Equal(4, json["Count"]);
            Assert.Equal(new[] { "Order", "Count", "New" }, json.Keys);
        }

        /// <summary>
        /// Plain class with no JSON support, used to show that public properties are written by
        /// name, including decimal and DateTime values.
        /// </summary>
        class Product
        {
            public string Name { get; set; }
            public decimal Price { get; set; }
            public DateTime Added { get; set; }
        }

        /// <summary>
        /// Supplies its own JSON through IToJSONConvertible, which the writer uses instead of
        /// reading properties.
        /// </summary>
        class Tagged : IToJSONConvertible
        {
            public JSONObject ToJSON() => JSONObject.Create(new Dictionary<string, string> { { "tag", "t1" } });
        }

        [Fact]
        public void WritesObjectsAndReadsThemBack()
        {
            var json = new JSONObject(new Dictionary<string, object>
            {
                { "name", "a \"quoted\"\n\\ text" },
                { "count", 3 },
                { "ratio", 0.25 },
                { "big", 5000000000L },
                { "flag", false },
                { "none", null },
                { "ints", new[] { 1, 2 } },
                { "words", new[] { "x", "y" } },
                { "list", new List<object> { 1, "b" } },
                { "child", new Dictionary<string, object> { { "x", 1 } } },
                { "product", new Product { Name = "P", Price = 2.125m, Added = new DateTime(2024, 1, 2, 3, 4, 5) } },
                { "tagged", new Tagged() },
            });

            // ToString writes indented, multi-line text with CRLF breaks and escapes quotes,
            // newlines and backslashes in strings.
            string text = json.ToString();
            Assert.Contains("\r\n", text);
            Assert.Contains("\"name\": \"a \\\"quoted\\\"\\n\\\\ text\"", text);
            Assert.Contains("\"Price\": 2.125", text);
            // DateTime is written as a quoted round-trip ISO 8601 string with seven fractional
            // digits, and decimal keeps its full digits.
            Assert.Contains("\"Added\": \"2024-01-02T03:04:05.0000000\"", text);

            // Reading the written text back shows that typed arrays, lists, dictionaries, plain
            // objects and convertible objects all come back as object[] or JSONObject.
            JSONObject back = JSONParser.Parse2(text);
            Assert.Equal("a \"quoted\"\n\\ text", back["name"]);
            Assert.Equal(0.25, back["ratio"]);
            Assert.Equal(5000000000L, back["big"]);
            Assert.Equal(false, back["flag"]);
            Assert.Null(back["none"]);
            Assert.Equal(new object[] { 1, 2 }, (object[])back["ints"]);
            Assert.Equal(new object[] { "x", "y" }, (object[])back["words"]);
            Assert.Equal(new object[] { 1, "b" }, (object[])back["list"]);
            Assert.Equal(1, back.GetValue("child.x"));
            Assert.Equal("P", back.GetValue("product.Name"));
            Assert.Equal("t1", back.GetValue("tagged.tag"));
        }

        [Fact]
        public void OneLineOptionKeepsTheTextOnOneLine()
        {
            JSONObject json = JSONParser.Parse2("{\"a\": 1, \"b\": [{\"c\": 1}, {\"c\": 2}], \"d\": {\"e\": 1, \"f\": 2}}");

            // OneLineString drops every line break, and the result still parses to the same
            // values.
            string text = json.ToJSONString(0, new JSONOptions { OneLineString = true });
            Assert.DoesNotContain("\n", text);
            Assert.Equal(2, JSONParser.Parse2(text).GetValue("b[1].c"));
            Assert.Contains("\r\n", json.ToJSONString(0, new JSONOptions()));
        }

        [Fact]
        public void CreateFromDictionaryFillsKeys()
        {
            // Create copies dictionary entries into the object's keys in order.
            JSONObject json = JSONObject.Create(new Dictionary<string, string> { { "Name", "x" } });

            Assert.Equal(new[] { "Name" }, json.Keys);
            Assert.Equal("x", json.GetValue("name", true));
        }

        [Fact]
        public void WritesArrays()
        {
            // Arrays are written on one line with ", " between items, and null items become the
            // literal null.
            Assert.Equal("[1, \"a\", true, null]", JSONObject.ArrayToString(new object[] { 1, "a", true, null }));
            JSONObject one = JSONObject.Create(new Dictionary<string, string> { { "k", "v" } });
            string text = JSONObject.ArrayToString(new List<JSONObject> { one, null });
            // A JSONObject inside an array is written the same way as its own ToString.
            Assert.Equal("[" + one + ", null]", text);
        }

        [Fact]
        public void ConvertsToXml()
        {
            JSONObject json = JSONParser.Parse2("{\"name\": \"x\", \"tags\": [\"a\", \"b\"], \"child\": {\"n\": 1}}");

            // ToXmlDocument puts everything under a DATA root, and each array item becomes an
            // element named after the key with "_value" added.
            XmlDocument doc = json.ToXmlDocument();
            Assert.Equal("x", doc.SelectSingleNode("/DATA/name").InnerText);
            Assert.Equal(2, doc.SelectNodes("/DATA/tags/tags_value").Count);
            Assert.Equal("b", doc.SelectNodes("/DATA/tags/tags_value")[1].InnerText);
            Assert.Equal("1", doc.SelectSingleNode("/DATA/child/n").InnerText);

            // ToXmlNode builds the same tree under a root name chosen by the caller, inside the
            // given document.
            XmlNode node = json.ToXmlNode(doc, "ROOT");
            Assert.Equal("ROOT", node.Name);
            Assert.Equal("1", node.SelectSingleNode("child/n").InnerText);

            var list = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("rows", new[] { json, json }) };
            // JSONObject also accepts a list of key-value pairs, and each object in an array
            // becomes one "rows_value" element holding its own keys.
            XmlDocument rows = new JSONObject(list).ToXmlDocument();
            Assert.Equal(2, rows.SelectNodes("/DATA/rows/rows_value").Count);
            Assert.Equal("x", rows.SelectSingleNode("/DATA/rows/rows_value/name").InnerText);
        }

        [Fact]
        public void BuildsObjectsFromItemLists()
        {
            var inner = new JSONItemsList();
            inner.Add("aa", "bb");
            var list = new JSONItemsList();
            list.Add("a", "vau\"");
            list.Add("b", 3);
            list.Add("c", inner);
            list.Add("d", new[] { inner, inner });
            list.Add("e", new object[] { 1, "x" });
            list.Add("f", new[] { 4, 5 });

            // GetValuesAsString flattens every value to strings depth-first in insertion order,
            // expanding nested lists and arrays, so "bb" appears once from c and twice from d.
            Assert.Equal(new List<string> { "vau\"", "3", "bb", "bb", "bb", "1", "x", "4", "5" }, list.GetValuesAsString());

            // The wrapped list keeps its key order, and nested lists become nested JSONObjects.
            var json = new JSONObject(list);
            Assert.Equal(new[] { "a", "b", "c", "d", "e", "f" }, json.Keys);
            Assert.Equal("bb", json.GetValue("c.aa"));
            Assert.Equal("bb", json.GetJSONObjectsArray("d")[1]["aa"]);
        }
    }
}

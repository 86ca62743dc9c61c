/*
 * Tests a set of static XML helpers against one small document built by Root. The helpers read
 * typed values by path or attribute, pick nodes through "|"-separated alternative paths, write
 * typed attributes that read back unchanged, and fall back to defaults for absent or unparsable
 * values. Each test calls Root for a fresh document, so the first test's attribute writes never
 * reach the second.
 */
using System;
using System.Linq;
using System.Xml;
using Quaretix.InShop.Utils.Pdf;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class XmlHelperTests
    {
        /// <summary>
        /// The order attributes mix letter case (Paid, id) and include an unparsable value (bad)
        /// and an empty one, which the default test relies on.
        /// </summary>
        static XmlElement Root()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<root><order id='5' Paid='1' shown='True' kind='topright' bad='x' empty=''><total>12.5</total>"
                + "<item type='a'>A</item><item type='b'>B</item></order><alt>x</alt><visible>True</visible></root>");
            return doc.DocumentElement;
        }

        [Fact]
        public void ReadsAndWritesTypedValuesByPath()
        {
            XmlElement root = Root();
            // "ORDER" is expected to find the order element, and "paid" and "ID" later find Paid
            // and id, so these lookups ignore case.
            XmlNode order = StaticFunctions.GetNode(root, "ORDER");

            Assert.Equal(12.5, StaticFunctions.GetNodeValue(root, "order/total", typeof(double)));
            Assert.Equal(5, StaticFunctions.GetNodeValue(root, "order/@id", 0));
            Assert.True(StaticFunctions.GetAttributeValue(order, "paid", false));
            Assert.True(StaticFunctions.GetAttributeValue(order, "shown", false));
            Assert.True(StaticFunctions.GetNodeValue(root, "visible", false));
            Assert.Equal(EnumAddTextPosition.TOPRIGHT, StaticFunctions.GetAttributeValue(order, "kind", typeof(EnumAddTextPosition), EnumAddTextPosition.CENTER));
            Assert.Equal("B", StaticFunctions.GetNodeValueWithAttr(root, "order/item", "type", "B"));
            Assert.Equal("x", StaticFunctions.GetNodeValue(root, "alt"));
            // The alternatives are tried left to right: "none" and "order/missing" match nothing,
            // so "total" gives the result; on the next line "alt" matches first, so "order" is
            // never used.
            Assert.Equal("total", StaticFunctions.GetNodeEx(root, "none|order/missing|total").Name);
            Assert.Equal("alt", StaticFunctions.GetNodeEx(root, "alt|order").Name);
            Assert.Equal(new[] { "total", "item", "item" }, StaticFunctions.GetAllNodesEx(root, "order/*").Select(e => e.Name));
            Assert.Equal(new[] { "A", "B" }, StaticFunctions.GetAllNodesEx(root, "x|order/item").Select(e => e.InnerText));
            Assert.True(StaticFunctions.GetAttributeExists(order, "ID"));

            var when = new DateTime(2024, 2, 29, 13, 14, 15, DateTimeKind.Utc);
            StaticFunctions.SetAttributeValue(order, "when", when);
            StaticFunctions.SetAttributeValue(order, "ratio", 0.125);
            StaticFunctions.SetAttributeValue(order, "paid", false);
            StaticFunctions.SetAttributeValue(order, "kind", EnumAddTextPosition.BOTTOMLEFT);
            // The UTC DateTime is expected back as ISO text ending in Z, and parsing that text
            // again gives an equal value.
            Assert.Equal("2024-02-29T13:14:15Z", StaticFunctions.GetAttributeValue(order, "when"));
            Assert.Equal(when, StaticFunctions.GetAttributeValue(order, "when", typeof(DateTime), DateTime.MinValue));
            Assert.Equal(0.125, StaticFunctions.GetAttributeValue(order, "ratio", typeof(double), 0.0));
            Assert.False(StaticFunctions.GetAttributeValue(order, "paid", true));
            Assert.Equal(EnumAddTextPosition.BOTTOMLEFT, StaticFunctions.GetAttributeValue(order, "kind", typeof(EnumAddTextPosition), null));
            // Writing "paid" replaces the existing Paid attribute instead of adding a second one,
            // and false is stored as lowercase text.
            Assert.Equal("false", order.Attributes["Paid"].Value);
        }

        [Fact]
        public void GivesDefaultsForMissingAndUnreadableValues()
        {
            XmlElement root = Root();
            XmlNode order = StaticFunctions.GetNode(root, "order");

            // "x" and "" do not parse as int, so both return the supplied -1, just as a missing
            // attribute does.
            Assert.Equal(-1, StaticFunctions.GetAttributeValue(order, "bad", typeof(int), -1));
            Assert.Equal(-1, StaticFunctions.GetAttributeValue(order, "empty", typeof(int), -1));
            Assert.Equal(-1, StaticFunctions.GetAttributeValue(order, "none", typeof(int), -1));
            Assert.Equal("d", StaticFunctions.GetAttributeValue(order, "none", "d"));
            Assert.Equal(7, StaticFunctions.GetNodeValue(root, "order/missing", 7));
            // With no default given, a missing int is expected as int.MinValue but a missing short
            // as 0, so the fallback depends on the requested type.
            Assert.Equal(int.MinValue, StaticFunctions.GetNodeValue(root, "order/missing", typeof(int)));
            Assert.Equal((short)0, StaticFunctions.GetNodeValue(root, "order/missing", typeof(short)));
            Assert.Equal(string.Empty, StaticFunctions.GetNodeValue(root, "missing"));
            Assert.Equal(string.Empty, StaticFunctions.GetNodeValueWithAttr(root, "order/item", "type", "c"));
            Assert.Null(StaticFunctions.GetNodeEx(root, "order/none"));
            Assert.Empty(StaticFunctions.GetAllNodesEx(root, "none"));
            Assert.Null(StaticFunctions.GetNode(root, "none"));
            Assert.False(StaticFunctions.GetAttributeExists(order, "none"));
        }
    }
}

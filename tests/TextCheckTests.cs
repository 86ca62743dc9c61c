/*
 * Checks how free text is graded by the input checker and how unique lists drop repeated entries,
 * with and without a capacity limit.
 */
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class TextCheckTests
    {
        [Fact]
        public void RatesInputQuality()
        {
            // Null and ordinary text, even a lone SQL word, rate OK. A single pattern such as
            // "1=1" or a plain tag is SUSPICIOUS, while quotes with comments, subselects, script
            // tags, delays or percent-encoded markup are REJECTed.
            Assert.Equal(InputQuality.OK, InputQualityEvaluator.CheckInputQuality(null));
            Assert.Equal(InputQuality.OK, InputQualityEvaluator.CheckInputQuality("Modrý hrnek, 0,5 l"));
            Assert.Equal(InputQuality.OK, InputQualityEvaluator.CheckInputQuality("select from the menu"));
            Assert.Equal(InputQuality.SUSPICIOUS, InputQualityEvaluator.CheckInputQuality("x 1=1; y"));
            Assert.Equal(InputQuality.SUSPICIOUS, InputQualityEvaluator.CheckInputQuality("<b>bold</b> (1)"));
            Assert.Equal(InputQuality.REJECT, InputQualityEvaluator.CheckInputQuality("1' OR 1=1 --"));
            Assert.Equal(InputQuality.REJECT, InputQualityEvaluator.CheckInputQuality("(SELECT 7362-7362)"));
            Assert.Equal(InputQuality.REJECT, InputQualityEvaluator.CheckInputQuality("<script>alert(1)</script>"));
            Assert.Equal(InputQuality.REJECT, InputQualityEvaluator.CheckInputQuality("x'; waitfor delay '0:0:5"));
            Assert.Equal(InputQuality.REJECT, InputQualityEvaluator.CheckInputQuality("%253Csvg onload=x%253E"));
        }

        [Fact]
        public void UniqueListsKeepEachEntryOnce()
        {
            // Text entries compare ignoring case, keep the first spelling "a" and stop growing at
            // MaxCapacity, so "d" is dropped.
            var list = new UniqueList { MaxCapacity = 3 };
            list.AddRange(new[] { "a", "A", "b", "c", "d" });
            Assert.Equal(new[] { "a", "b", "c" }, list);
            Assert.True(list.Contains("B"));
            // Clear also forgets what was seen, so "A" is accepted again.
            list.Clear();
            list.Add("A");
            Assert.Equal(new[] { "A" }, list);

            // Without MaxCapacity there is no limit: 100 adds of 50 distinct values leave 50.
            var unlimited = new UniqueList();
            for (int i = 0; i < 100; i++)
                unlimited.Add((i % 50).ToString());
            Assert.Equal(50, unlimited.Count);

            var numbers = new UniqueList<int>();
            numbers.AddRange(new[] { 1, 2, 1 });
            numbers.Add(2);
            Assert.Equal(new[] { 1, 2 }, numbers);
            Assert.True(numbers.Contains(2));
            Assert.False(numbers.Contains(3));
            // The generic list forgets its values on Clear as well, so 1 is no longer contained.
            numbers.Clear();
            numbers.Add(2);
            Assert.Equal(new[] { 2 }, numbers);
            Assert.False(numbers.Contains(1));
        }
    }
}

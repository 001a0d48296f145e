/*
 * Checks that a ListParamProverka for check 5 with 2 value slots and 1 graph slot starts with
 * placeholders named from the check and slot numbers. Init(false) appends another full set and
 * keeps the points; Init(true) resets values, graphs and points.
 */
using common_sp;
using Xunit;

namespace Tests.P003
{
    public class ListParamProverkaTests
    {
        [Fact]
        public void InitClearsOrAppendsAFullPlaceholderSet()
        {
            var l = new ListParamProverka(5, 2, 1);
            Assert.Equal(new[] { "P5_1", "P5_2" }, Items(l.CollectionParam));
            l.AddGraphPoint(1, 2);

            l.Init(false);
            Assert.Equal(new[] { "P5_1", "P5_2", "P5_1", "P5_2" }, Items(l.CollectionParam));
            Assert.Single(l.CollectionPoints);

            l.Init(true);
            Assert.Equal(new[] { "P5_1", "P5_2" }, Items(l.CollectionParam));
            Assert.Equal(new[] { "G5_1" }, Items(l.CollectionGraph));
            Assert.Empty(l.CollectionPoints);
        }

        /// <summary>
        /// Copies the StringCollection into an array so Assert.Equal can compare its items in
        /// order.
        /// </summary>
        static string[] Items(System.Collections.Specialized.StringCollection c)
        {
            var a = new string[c.Count];
            c.CopyTo(a, 0);
            return a;
        }
    }
}

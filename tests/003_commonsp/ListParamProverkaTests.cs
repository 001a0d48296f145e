using common_sp;
using Xunit;

namespace Tests.P003
{
    public class ListParamProverkaTests
    {
        [Fact]
        public void PlaceholdersPadTheGivenValuesUpToTheCounts()
        {
            var l = new ListParamProverka(3, 3, 2, "1.5");
            Assert.Equal(new[] { "1.5" }, Items(l.CollectionParam));
            Assert.Empty(l.CollectionGraph);

            l.CheckColl();
            Assert.Equal(new[] { "1.5", "P3_2", "P3_3" }, Items(l.CollectionParam));
            Assert.Equal(new[] { "G3_1", "G3_2" }, Items(l.CollectionGraph));
        }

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

        [Fact]
        public void InsertAppendsWhateverTheIndex()
        {
            var l = new ListParamProverka(1, 2, 0);
            Assert.Equal(2, l.InsertParam(0, "x"));
            Assert.Equal("x", l.CollectionParam[2]);
            Assert.Equal(0, l.InsertGraph(5, "g"));
            l.InsertGraphPoint2(9, 3, 4);
            l.InsertGraphPoint3(0, 5, 6);
            Assert.Equal(new System.Windows.Point(3, 4), l.CollectionPoints2[0]);
            Assert.Equal(new System.Windows.Point(5, 6), l.CollectionPoints3[0]);
        }

        static string[] Items(System.Collections.Specialized.StringCollection c)
        {
            var a = new string[c.Count];
            c.CopyTo(a, 0);
            return a;
        }
    }
}

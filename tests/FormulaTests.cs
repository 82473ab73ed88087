namespace Tests
{
    using System.Linq;
    using FML.Scan;
    using FSTPL.Charting;
    using FSTPL.Charting.DataProvider;
    using Xunit;

    public class FormulaTests
    {
        // Runs a formula the way the example does: bars given as { open, high, low, close }.
        static double[] Scan(FormulaBase formula, params double[][] bars)
        {
            CommonDataProvider DP = new CommonDataProvider();
            string[] names = { "OPEN", "HIGH", "LOW", "CLOSE" };
            for (int i = 0; i < names.Length; i++)
                DP[names[i]] = bars.Select(bar => bar[i]).ToArray();
            return formula.Run(DP).DataArray[0].Data;
        }

        [Fact]
        public void CandleScansFlagTheBarsThatPassAndNotThoseThatJustMiss()
        {
            // A drop or rise of exactly 5% is not enough.
            Assert.Equal(new double[] { 1, 0 }, Scan(new FBC(), new double[] { 100, 100, 94, 94 }, new double[] { 100, 100, 95, 95 }));
            Assert.Equal(new double[] { 1, 0 }, Scan(new HRC(), new double[] { 100, 106, 100, 106 }, new double[] { 100, 105, 100, 105 }));
            // A small body, a doji (a body of 0 is included), and a lower shadow longer than the upper.
            Assert.Equal(new double[] { 1, 1, 0 }, Scan(new Shooting(), new double[] { 10.1, 11, 9.9, 10 }, new double[] { 10, 11, 9.9, 10 }, new double[] { 10.1, 10.2, 9, 10 }));
        }

        [Fact]
        public void MovingAverageScansUseTheirOwnAverageOverFourteenBarsAndIsLessTurnsThemOver()
        {
            // A long run at 10, a spike to 50, 12 bars at 10, then 12: above the EMA, which has
            // mostly forgotten the spike, but below the 14-bar simple average (13), which still holds it.
            double[] closes = Enumerable.Repeat(10.0, 50).Concat(new[] { 50.0 }).Concat(Enumerable.Repeat(10.0, 12)).Concat(new[] { 12.0 }).ToArray();
            double[][] bars = closes.Select(c => new[] { c, c, c, c }).ToArray();
            MAC mac = new MAC();
            EMAC emac = new EMAC();
            Assert.Equal(new double[] { 1, 0 }, new[] { Scan(mac, bars)[50], Scan(mac, bars)[63] });
            Assert.Equal(new double[] { 1, 1 }, new[] { Scan(emac, bars)[50], Scan(emac, bars)[63] });

            mac.SetParam("IsLess", "1");
            emac.SetParam("IsLess", "1");
            Assert.Equal(new double[] { 0, 1 }, new[] { Scan(mac, bars)[50], Scan(mac, bars)[63] });
            Assert.Equal(new double[] { 0, 0 }, new[] { Scan(emac, bars)[50], Scan(emac, bars)[63] });
        }
    }
}

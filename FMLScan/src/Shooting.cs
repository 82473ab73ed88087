/*
 * Flags bars that meet two tests, and returns that single series as the scan result. First, |O -
 * C| taken relative to C must lie between 0 and 0.02. Second, the span from H down to the higher
 * of O and C must exceed the span from the lower of O and C down to L.
 */
namespace FML.Scan
{
    using FSTPL.Charting;
    using FSTPL.Charting.DataProvider;

    public class Shooting : FormulaBase
    {
        public Shooting()
        {
        }

        public override FormulaPackage Run(IDataProvider DP)
        {
            base.DataProvider = DP;
            // For example, take O = 100, C = 101, H = 110 and L = 99.5. Then 1 / 101 ≈ 0.0099
            // falls inside the range, and 110 - 101 = 9 exceeds 100 - 99.5 = 0.5, so the bar
            // passes.
            FormulaData[] result = new FormulaData[] { BETWEEN(ABS(base.O - base.C) / base.C, 0.0, 0.02) & ((base.H - MAX(base.O, base.C)) > (MIN(base.C, base.O) - base.L)) };
            return new FormulaPackage(result, "");
        }

        public override string LongName
        {
            get
            {
                return "Shooting Star";
            }
        }

        public override string Description
        {
            get
            {
                return "A shooting star candlestick forms when a security advances significantly higher after the open, but gives up most or all of its intraday gain to close well off of its high. As opposed to the hanging man or the hammer, a shooting star looks like an upside down square lollipop with a long stick. Sometimes there will be a short lower shadow, but not always.\n";
            }
        }
    }
}

/*
 * Flags bars where O equals L, H equals C and (C - O) / O exceeds 0.05, and returns that single
 * series as the scan result.
 */
namespace FML.Scan
{
    using FSTPL.Charting;
    using FSTPL.Charting.DataProvider;

    public class HRC : FormulaBase
    {
        public HRC()
        {
        }

        public override FormulaPackage Run(IDataProvider DP)
        {
            base.DataProvider = DP;
            // All three tests are joined with &. With O = L = 50 and H = C = 53, (53 - 50) / 50 =
            // 0.06 passes, while H = C = 52 gives 0.04 and fails.
            FormulaData[] result = new FormulaData[] { (base.O == base.L) & ((base.H == base.C) & ((base.C - base.O) / base.O > 0.05)) };
            return new FormulaPackage(result, "");
        }

        public override string LongName
        {
            get
            {
                return "Hollow Red Candles";
            }
        }

        public override string Description
        {
            get
            {
                return "Stocks that have a red, hollow candlestick at the end of their daily chart.\n";
            }
        }
    }
}

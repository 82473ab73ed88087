/*
 * Flags bars where O equals H, L equals C and (O - C) / O exceeds 0.05, and returns that single
 * series as the scan result.
 */
namespace FML.Scan
{
    using FSTPL.Charting;
    using FSTPL.Charting.DataProvider;

    public class FBC : FormulaBase
    {
        public FBC()
        {
        }

        public override FormulaPackage Run(IDataProvider DP)
        {
            base.DataProvider = DP;
            // All three tests are joined with &. With O = H = 100 and L = C = 94, (100 - 94) / 100
            // = 0.06 passes, while C = 96 gives 0.04 and fails.
            FormulaData[] result = new FormulaData[] { (base.O == base.H) & ((base.L == base.C) & ((base.O - base.C) / base.O > 0.05)) };
            return new FormulaPackage(result, "");
        }

        public override string LongName
        {
            get
            {
                return "Filled Black Candles";
            }
        }

        public override string Description
        {
            get
            {
                return "Stocks that have a black, filled-in candlestick at the end of their daily chart.\n";
            }
        }
    }
}

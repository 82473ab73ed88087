/*
 * Builds a one-element scan result comparing C with EMA of C over N, applying the IsLess parameter
 * to that comparison through the ^ operator. Run stores the provider on the base class before the
 * formula reads base.C.
 */
namespace FML.Scan
{
    using FSTPL.Charting;
    using FSTPL.Charting.DataProvider;

    public partial class EMAC : FormulaBase
    {
        public EMAC()
        {
            // Both fields start at zero. The two AddParam calls then register N and IsLess by
            // those names as double-typed parameters.
            this.N = 0.0;
            this.ISLESS = 0.0;
            base.AddParam("N", "14", "0", "100000", "", FormulaParamType.FormulaParamType_DOUBLE);
            base.AddParam("IsLess", "0", "0", "2", "", FormulaParamType.FormulaParamType_DOUBLE);
        }

        public override FormulaPackage Run(IDataProvider DP)
        {
            base.DataProvider = DP;
            FormulaData[] result = new FormulaData[] { (base.C > EMA(base.C, this.N)) ^ this.ISLESS };
            return new FormulaPackage(result, "");
        }

        public override string LongName
        {
            get
            {
                return "EMA is greater or less than Close";
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }
    }
}

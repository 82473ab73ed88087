/*
 * Builds a one-element scan result comparing C with MA of C over N, applying the IsLess parameter
 * to that comparison through the ^ operator.
 */
namespace FML.Scan
{
    using FSTPL.Charting;
    using FSTPL.Charting.DataProvider;

    public partial class MAC : FormulaBase
    {
        public MAC()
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
            // The provider is set on the base class before this expression reads base.C. The
            // result is the comparison combined with ISLESS.
            FormulaData[] result = new FormulaData[] { (base.C > MA(base.C, this.N)) ^ this.ISLESS };
            return new FormulaPackage(result, "");
        }

        public override string LongName
        {
            get
            {
                return "Moving average is greater or less than closs";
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

// Stand-in for the charting host's formula engine (FSTPL.Charting), which can't be had:
// a series of doubles, one a bar, and the bar-by-bar operators that the scan formulas use.
namespace FSTPL.Charting
{
    using System;

    public enum FormulaParamType
    {
        FormulaParamType_DOUBLE
    }

    public class FormulaData
    {
        // One value a bar; a constant is a series of one value that stands for every bar.
        public double[] Data;

        public FormulaData(double[] Data)
        {
            this.Data = Data;
        }

        public static implicit operator FormulaData(double Value)
        {
            return new FormulaData(new double[] { Value });
        }

        public static FormulaData operator -(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => a - b); }
        public static FormulaData operator /(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => a / b); }
        public static FormulaData operator >(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => Bool(a > b)); }
        public static FormulaData operator <(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => Bool(a < b)); }
        public static FormulaData operator ==(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => Bool(a == b)); }
        public static FormulaData operator !=(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => Bool(a != b)); }
        public static FormulaData operator &(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => Bool(a != 0 && b != 0)); }
        public static FormulaData operator ^(FormulaData A, FormulaData B) { return Apply(A, B, (a, b) => Bool((a != 0) ^ (b != 0))); }

        internal static double Bool(bool Value)
        {
            return Value ? 1 : 0;
        }

        internal static FormulaData Apply(FormulaData A, FormulaData B, Func<double, double, double> Op)
        {
            double[] result = new double[Math.Max(A.Data.Length, B.Data.Length)];
            for (int i = 0; i < result.Length; i++)
            {
                double a = A.Data[A.Data.Length == 1 ? 0 : i], b = B.Data[B.Data.Length == 1 ? 0 : i];
                // A bar with no value (NaN), such as one before a moving average has N bars, stays without one.
                result[i] = double.IsNaN(a) || double.IsNaN(b) ? double.NaN : Op(a, b);
            }
            return new FormulaData(result);
        }
    }

    public class FormulaPackage
    {
        public FormulaData[] DataArray;

        public FormulaPackage(FormulaData[] DataArray, string Name)
        {
            this.DataArray = DataArray;
        }
    }
}

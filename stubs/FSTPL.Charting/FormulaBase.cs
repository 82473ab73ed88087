// Stand-in for the charting host's formula engine (FSTPL.Charting), which can't be had:
// the base of every formula, with its parameters, its bars and the functions the formulas call.
namespace FSTPL.Charting
{
    using System;
    using System.Globalization;
    using FSTPL.Charting.DataProvider;

    public abstract class FormulaBase
    {
        public IDataProvider DataProvider { get; set; }

        public FormulaData O { get { return new FormulaData(DataProvider["OPEN"]); } }
        public FormulaData H { get { return new FormulaData(DataProvider["HIGH"]); } }
        public FormulaData L { get { return new FormulaData(DataProvider["LOW"]); } }
        public FormulaData C { get { return new FormulaData(DataProvider["CLOSE"]); } }

        public abstract FormulaPackage Run(IDataProvider DP);

        public virtual string LongName { get { return GetType().Name; } }

        public virtual string Description { get { return ""; } }

        // A parameter lives in the formula's field of its upper-cased name and starts at its default.
        protected void AddParam(string Name, string DefaultValue, string MinValue, string MaxValue, string Description, FormulaParamType ParamType)
        {
            SetParam(Name, DefaultValue);
        }

        // Sets a parameter by name, as the host does; a formula without such a parameter is left as it is.
        public void SetParam(string Name, string Value)
        {
            System.Reflection.FieldInfo field = GetType().GetField(Name.ToUpperInvariant());
            if (field != null)
                field.SetValue(this, double.Parse(Value, CultureInfo.InvariantCulture));
        }

        public static FormulaData MA(FormulaData F, double N)
        {
            int n = (int)N;
            double[] result = new double[F.Data.Length];
            double sum = 0;
            for (int i = 0; i < result.Length; i++)
            {
                sum += F.Data[i];
                if (i >= n)
                    sum -= F.Data[i - n];
                result[i] = i >= n - 1 ? sum / n : double.NaN;
            }
            return new FormulaData(result);
        }

        public static FormulaData EMA(FormulaData F, double N)
        {
            double weight = 2 / (N + 1);
            double[] result = new double[F.Data.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = i == 0 ? F.Data[0] : weight * F.Data[i] + (1 - weight) * result[i - 1];
            return new FormulaData(result);
        }

        public static FormulaData ABS(FormulaData F)
        {
            return FormulaData.Apply(F, 0, (a, b) => Math.Abs(a));
        }

        public static FormulaData MAX(FormulaData A, FormulaData B)
        {
            return FormulaData.Apply(A, B, Math.Max);
        }

        public static FormulaData MIN(FormulaData A, FormulaData B)
        {
            return FormulaData.Apply(A, B, Math.Min);
        }

        public static FormulaData BETWEEN(FormulaData F, FormulaData Low, FormulaData High)
        {
            // Both ends included: not below Low and not above High.
            return ((Low > F) ^ 1) & ((F > High) ^ 1);
        }
    }
}

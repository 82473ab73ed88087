namespace FML.Scan.Example
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using FSTPL.Charting;
    using FSTPL.Charting.DataProvider;

    // Does the host's part: loads bars from a CSV (Date,Open,High,Low,Close), hands them to the
    // scan formulas, sets the parameters given as Name=Value and prints the bars each one flags.
    class Program
    {
        static void Main(string[] args)
        {
            string[][] rows = File.ReadAllLines(args[0]).Skip(1).Select(line => line.Split(',')).ToArray();
            CommonDataProvider DP = new CommonDataProvider();
            string[] names = { "OPEN", "HIGH", "LOW", "CLOSE" };
            for (int i = 0; i < names.Length; i++)
                DP[names[i]] = rows.Select(row => double.Parse(row[i + 1], CultureInfo.InvariantCulture)).ToArray();

            foreach (FormulaBase formula in new FormulaBase[] { new FBC(), new HRC(), new Shooting(), new MAC(), new EMAC() })
            {
                foreach (string param in args.Skip(1))
                    formula.SetParam(param.Split('=')[0], param.Split('=')[1]);
                double[] answer = formula.Run(DP).DataArray[0].Data;
                List<string> dates = new List<string>();
                for (int i = 0; i < answer.Length; i++)
                    if (answer[i] == 1)
                        dates.Add(rows[i][0]);
                Console.WriteLine(formula.LongName + ": " + string.Join(" ", dates));
            }
        }
    }
}

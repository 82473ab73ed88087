// Stand-in for the charting host's formula engine (FSTPL.Charting), which can't be had:
// the bars that the host hands to a formula, one series of values a name (OPEN, HIGH, LOW, CLOSE).
namespace FSTPL.Charting.DataProvider
{
    using System.Collections.Generic;

    public interface IDataProvider
    {
        double[] this[string Name] { get; }
    }

    public class CommonDataProvider : IDataProvider
    {
        private Dictionary<string, double[]> data = new Dictionary<string, double[]>();

        public double[] this[string Name]
        {
            get { return data[Name]; }
            set { data[Name] = value; }
        }
    }
}

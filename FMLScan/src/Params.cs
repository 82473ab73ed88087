namespace FML.Scan
{
    // The parameters that the constructors register with AddParam.
    public partial class MAC
    {
        public double N;
        public double ISLESS;
    }

    public partial class EMAC
    {
        public double N;
        public double ISLESS;
    }
}

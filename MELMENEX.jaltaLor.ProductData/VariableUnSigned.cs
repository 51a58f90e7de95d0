namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// Unsigned variable: its range and the factor from the shown value to the stored one.
    /// </summary>
    public abstract class VariableUnSigned : Variable
    {
        private ulong min;
        private ulong max;
        private float factor;

        protected VariableUnSigned()
        {
        }

        protected void Initialize(ulong min, ulong max, float factor)
        {
            this.min = min;
            this.max = max;
            this.factor = factor;
        }

        public ulong Min
        {
            get { return min; }
        }

        public ulong Max
        {
            get { return max; }
        }

        public float Factor
        {
            get { return factor; }
        }
    }
}

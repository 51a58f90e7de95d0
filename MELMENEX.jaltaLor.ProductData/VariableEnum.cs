namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// Enumeration variable: the options a parameter can take.
    /// </summary>
    public abstract class VariableEnum : Variable
    {
        private Options options;

        protected VariableEnum()
        {
        }

        protected void Initialize(Options options)
        {
            this.options = options;
        }

        public Options Options
        {
            get { return options; }
        }
    }
}

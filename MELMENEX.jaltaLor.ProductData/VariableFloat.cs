/*
 * Abstract float variable with lower and upper bounds. Both read 0 until a subclass calls
 * Initialize, which stores them exactly as given.
 */
namespace MELMENEX.jaltaLor.ProductData
{
    public abstract class VariableFloat : Variable
    {
        
        #region Properties

        private float max;
        private float min;
        
        #endregion

        #region Constructors

        protected VariableFloat()
        {
        }

        /// <summary>
        /// Takes min before max; the two values are not compared with each other.
        /// </summary>
        protected void Initialize(float min, float max)
        {
			this.min = min;
            this.max = max;
        }
        #endregion

        #region Methods

        public float Min
        {
            get
            {
                return min; 
            }
        }
        
        public float Max 
        {
            get 
            {
                return max; 
            }
        }
        #endregion

    }
}

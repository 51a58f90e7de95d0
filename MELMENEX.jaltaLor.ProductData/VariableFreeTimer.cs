/*
 * Abstract timer variable described by an unsigned minimum and maximum, a step and a format
 * string. A subclass sets all four together by calling the protected Initialize; until then the
 * numbers read 0 and Format reads null.
 */
using System;

namespace MELMENEX.jaltaLor.ProductData {
    public abstract class VariableFreeTimer : Variable {
        
        #region Properties

        private ulong min;
        private ulong max;
        private uint step;
        private string format;

        protected VariableFreeTimer() {
        }

        /// <summary>
        /// Stores the values unchanged; the step is not checked against the range here.
        /// </summary>
        protected void Initialize(ulong min, ulong max, uint step, string format) {
            this.min = min;
			this.max = max;
            this.step = step;
            this.format = format;
        }
        
        public ulong Min {
            get {
                return min;
            }
        }
        
        public ulong Max {
            get {
                return max;
            }
        }
        
        public uint Step {
            get {
                return step;
            }
        }

        public String Format {
            get {
                return format;
            }
        }
        #endregion

    }
}

/*
 * Abstract base for variable descriptions; it adds nothing to Element beyond a protected
 * constructor.
 */
namespace MELMENEX.jaltaLor.ProductData {
    public abstract class Variable : Element {
        
        #region Constructors

        protected Variable() {
        }
        #endregion

    }
}

/*
 * Immutable pair of two CommunicationObject instances, fixed at construction and exposed in the
 * order they were passed.
 */
namespace MELMENEX.jaltaLor.ProductData {
    public sealed class ObjectReference {
        #region Fields

        private CommunicationObject firstCommunicationObject;

        private CommunicationObject secondCommunicationObject;

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so callers must supply both objects; neither argument is checked for null, so
        /// either property can return null.
        /// </summary>
        private ObjectReference() {
        }

        public ObjectReference(CommunicationObject firstCommunicationObject, CommunicationObject secondCommunicationObject) {
            this.firstCommunicationObject = firstCommunicationObject;
            this.secondCommunicationObject = secondCommunicationObject;
        }
        #endregion

        #region Properties

        public CommunicationObject FirstCommunicationObject {
            get { 
                return this.firstCommunicationObject; 
            }
        }

        public CommunicationObject SecondCommunicationObject {
            get { 
                return this.secondCommunicationObject; 
            }
        }

        #endregion
    }
}

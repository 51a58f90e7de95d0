/*
 * Abstract base for product data items. It holds a visibility flag that starts true, a version
 * that only subclasses may set, and resource IDs for help text and name. The name is turned into
 * display text by PDBStringResources.LoadString. Equality depends only on the runtime type: two
 * instances of the same concrete class always compare equal, whatever their fields hold. The hash
 * code follows the same rule, so hash-based collections treat them as one key.
 */
using System;

namespace MELMENEX.jaltaLor.ProductData {
    /// <summary>
    /// Base type for all product data types which are available in other instances.
    /// </summary>

    public abstract class Element {
        
        #region Properties

        private bool visible = true;
        public virtual bool Visible {
            get {
                return visible;
            }
            protected set {
                visible = value;
            }
        }
        
        /// <summary>
        /// Always true at this level; subclasses may override it.
        /// </summary>
        public virtual bool Exists {
            get { 
                return true; 
            }
        }
        
        private uint version;
        public uint Version { 
            get {
                return version;
            }
            protected set { 
                version = value;
            }
        }
        
        private string helpTextResourceID;
		public string HelpTextResourceID { 
            get {
                return helpTextResourceID;
            }
            set { 
                helpTextResourceID = value;
            }
        }

        private string nameResourceID;
        protected virtual string NameResourceID { 
            get {
                return nameResourceID;
            }
            set { 
                nameResourceID = value;
            }
        }

        public virtual string Name { 
            get {
                // Resolved on every read with the possibly overridden NameResourceID; the result
                // is not cached.
                return PDBStringResources.LoadString(NameResourceID);
            }
        }

        #endregion

        #region Methods

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            return GetType().Equals(obj.GetType());
        }

        public override int GetHashCode() {
            return GetType().GetHashCode();
        }
        #endregion

    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.ProductData {
    /// <summary>
    /// Base type for all product data, which are available in other instances.
    /// </summary>
    public abstract class Product : Element {
        #region Fields

        private short maxCountOfChannels = -1;

        /// <summary>
        /// Default displaying order of this product in an collection of products.
        /// </summary>
        private uint defaultDisplayOrder;

        /// <summary>
        /// Version of mask in which the product is defined
        /// </summary>
        private ushort maskVersion;

        /// <summary>
        /// Version of mask revision in which the old product is defined.
        /// Product will not be offered in MELMENEX|tool|B in other mask revision
        /// </summary>
        private byte minMaskRevision;

        /// <summary>
        /// HTML filename of the product photo for displaying in help text.
        /// The file is allocated in program folder \HTML\Photos.
        /// </summary>
        private String productPhoto;

        /// <summary>
        /// Order number of this product.
        /// </summary>
        private String orderNo;

        /// <summary>
        /// current product in a subsystem area
        /// </summary>
        private Product[] usedProducts;

        /// <summary>
        /// Each product has one or more addresses for identification over the bus.
        /// </summary>
        private byte address;

        /// <summary>
        /// Instances of other product types in context the product.
        /// </summary>
        protected Product[] products;

        /// <summary>
        /// Sub systems in context the product.
        /// </summary>
        protected SubSystem[] subSystems;

        /// <summary>
        /// Channels in context the product.
        /// </summary>
        protected Channel[] channels;

        /// <summary>
        /// Parameters in context the product.
        /// </summary>
        protected Parameter[] parameters;

        /// <summary>
        /// List of supported EIBPlugin functions for displaying in properties tab page "PlugIn"
        /// </summary>
        protected PluginSupport[] pluginSupport;

        /// <summary>
        /// Table with additional properties
        /// </summary>
        protected Hashtable additionalProperty;

        /// <summary>
        /// Some BAU products are special, i.e. they are obsolete or will be replaced. Only special products
        /// will be shown in the display order dialog in this case (analogous to the PlugIn catalog option).
        /// </summary> 
        private bool specialProduct = false;

        /// <summary>
        /// Normally more than one disable flag is not required since changing the area won't affect a disable flag.
        /// However it may happen that an actor is not added and is waiting for drag and drop. In this case a second
        /// disabling may occur (e.g. because addition of an other product in the same area is not allowed).
        /// </summary>
        private List<bool> disable;
        #endregion

        #region Methods

        /// <summary>
        /// Accepts either an instance or a Type object, so a product can be compared against a type
        /// directly; equality is still by runtime type only.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            Type objectType;
            if (obj is Type) {
                objectType = obj as Type;
            } else {
                objectType = obj.GetType();
            }

            if (objectType.Equals(GetType())) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the given product to the current instance and returns 
        /// if the product may be added in current context
        /// </summary>
        /// <param name="product">Product for checking.</param>
        public virtual bool CanAdd(SubSystem subSystem, Product product) {
            
            // Placement rules are checked first; partner rules only apply if placement is allowed.
            if (!CanPlace(subSystem, product)) {
                return false;
            }

            if (subSystem.PartnerInAreas == null) {
                return true;
            }

            // Every partner entry whose product matches the candidate must be satisfied; one
            // failing partner rejects the addition.
            foreach (PartnerInArea partnerInArea in subSystem.PartnerInAreas) {
                if (product.Equals(partnerInArea.Product)) {
                    if (!CanAdd(partnerInArea)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Kept to pair with the Equals override; the base hash is the runtime type, matching
        /// type-based equality.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        #endregion

        #region Constructors

        protected Product() {
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="orderNo">Order number of the BCU.</param>
        /// <param name="version">Version of the product. MELMENEX|tool|B used this value for compatibility checks.</param>
        /// <param name="productPhoto">Html filename of the product photo for displaying in help text.</param>
        /// <param name="maskVersion">Version of mask in which the product is defined</param>
        /// <param name="defaultDisplayOrder">Default displaying order of this product in an collection of products.</param>
        /// <param name="nameResourceID">Name of the string resource in the ProductData string resource file.</param>
        /// <param name="helpTextResourceID">Name of the help text string resource in the ProductData string resource file.</param>
        protected void Initialize(String orderNo, uint version, String productPhoto, ushort maskVersion, byte minMaskRevision, uint defaultDisplayOrder, String nameResourceID, String helpTextResourceID) {
            this.orderNo = orderNo;
            this.Version = version;
            this.productPhoto = productPhoto;
            this.maskVersion = maskVersion;
            this.minMaskRevision = minMaskRevision;
            this.defaultDisplayOrder = defaultDisplayOrder;
            this.NameResourceID = nameResourceID;
            this.HelpTextResourceID = helpTextResourceID;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The device is an special product (i.e. obsolete or will replaced).
        /// Special flag may be changed by catalog.xml update.
        /// </summary>
        public bool SpecialProduct {
            get { return specialProduct; }
            set { specialProduct = value; }
        }

        public virtual bool IsBAU {
            get { return false; }
        }

        /// <summary>
        /// Software may limit the maximum allowed count of channels.
        /// </summary>
        public short MaxCountOfChannels {
            get { return maxCountOfChannels; }
            set { maxCountOfChannels = value; }
        }

        /// <summary>
        /// Disable flags form a stack: setting true pushes, setting false pops one entry. The
        /// product counts as disabled while the top entry is true, and false on an empty stack.
        /// Setting false on an empty stack does nothing.
        /// </summary>
        public bool Disable {
            get {
                if (disable == null || disable.Count == 0) {
                    return false;
                }
                return disable[disable.Count - 1];
            }
            set {
                if(!value) {
                    if (disable == null || disable.Count == 0) {
                        return;
                    }
                }

                if (disable == null) {
                    disable = new List<bool>();
                }
                if (value) {
                    disable.Add(value);
                } else {
                    disable.RemoveAt(disable.Count - 1);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, and null if nothing was ever disabled.
        /// </summary>
        public List<bool> GetDisableFlags() {
            return disable;
        }

        /// <summary>
        /// Pushes one true flag per entry of the given list, unless the list is empty or the
        /// current stack already has the same count. Counts only are compared; the flag values are
        /// not copied.
        /// </summary>
        public void SetDisableFlags(List<bool> disable) {
            if (disable == null || disable.Count == 0) {
                return;
            }

            if (this.disable != null && this.disable.Count == disable.Count) {
                return;
            }

            for (int i = 0; i < disable.Count; i++ ) {
                Disable = true;
            }
        }

        /// <summary>
        /// Created lazily with one slot per subsystem, so the length follows SubSystems at first
        /// access; slots stay null until a product is placed.
        /// </summary>
        public Product[] UsedProducts {
            get {
                if (usedProducts == null) {
                    usedProducts = new Product[SubSystems.Length];
                }
                return usedProducts;
            }
        }

        /// <summary>
        /// Instances of other product types in context the product.
        /// </summary>
        public virtual Product[] Products {
            get {
                if (products == null) {
                    products = new Product[0];
                }
                return products;
            }
        }

        /// <summary>
        /// Sub systems in context the product.
        /// </summary>
        public virtual SubSystem[] SubSystems {
            get {
                if (subSystems == null) {
                    subSystems = new SubSystem[0];
                }
                return subSystems;
            }
        }

        /// <summary>
        /// Channels in context the product.
        /// </summary>
        public virtual Channel[] Channels {
            get {
                if (channels == null) {
                    channels = new Channel[0];
                }
                return channels;
            }
        }

        public virtual Channel GetNewChannel() {
            return null;
        }
        
        /// <summary>
        /// Parameters in context the product.
        /// </summary>
        public virtual Parameter[] Parameters {
            get {
                if (parameters == null) {
                    parameters = new Parameter[0];
                }
                return parameters;
            }
        }

        /// <summary>
        /// List of supported EIBPlugin functions for displaying in properties tab page "PlugIn"
        /// </summary>
        public virtual PluginSupport[] PluginSupport {
            // Always null here; derived types override it to list their plugin functions.
            get {
                return null;
            }
        }

        /// <summary>
        /// Each product has one or more addresses for identification over the bus.
        /// </summary>
        public virtual byte Address {
            get {
                return address;
            }
            set {
                address = value;
            }
        }

        /// <summary>
        /// Version of mask in which the product is defined
        /// </summary>
        public ushort MaskVersion {
            get {
                return maskVersion;
            }
        }

        /// <summary>
        /// Version of mask revision in which the product is defined.
        /// Product will not be offered in MELMENEX|tool|B in older mask revisions.
        /// </summary>
        public ushort MinMaskRevision {
            get {
                return minMaskRevision;
            }
        }

        /// <summary>
        /// Order number of the product.
        /// </summary>
        public String OrderNo {
            get {
                return orderNo;
            }
        }

        /// <summary>
        /// HTML filename of the product photo for displaying in help text.
        /// The file is allocated in program folder \HTML\Photos.
        /// </summary>
        public String ProductPhoto {
            get {
                return productPhoto;
            }
        }

        /// <summary>
        /// Default displaying oder of this product in an collection of products.
        /// </summary>
        public virtual uint DefaultDisplayOrder {
            get {
                return defaultDisplayOrder;
            }
        }
        
        /// <summary>
        /// Table with additional properties
        /// </summary>
        public virtual System.Collections.Hashtable AdditionalProperty {
            get {
                return additionalProperty;
            }
        }

        #endregion

        #region private

        /// <summary>
        /// The partner's area is looked up by address. If it holds nothing or only its idle first
        /// option, the partner must be one of that area's options. Otherwise the product placed there must
        /// equal the partner.
        /// </summary>
        private bool CanAdd(PartnerInArea partnerInArea) {

            // Throws if no subsystem has the partner's address.
            ushort areaIndex = SubSystemIndex(partnerInArea.Address);
            Product product = UsedProducts[areaIndex];

            bool idel = product == null || IsInactiv(product, SubSystems[areaIndex].Products);
            if ((idel && CheckOption(SubSystems[areaIndex], partnerInArea.Partner))
                || (!idel && product.Equals(partnerInArea.Partner))) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A product counts as inactive when it is not BAU and equals the first option of the list,
        /// which acts as the idle entry. Throws if the list is empty.
        /// </summary>
        public static bool IsInactiv(Product product, Product[] products) {
            if (product.IsBAU) {
                return false;
            }
            return (products[0].Equals(product));
        }

        /// <summary>
        /// Provides the index of the topmost receiver area in the subsystem array.
        /// </summary>
        /// <returns>index</returns>
        private short TopIndex(AreaType areaType) {
	        // With fewer than three subsystems there is no top or bottom receiver area and -1 is
	        // returned.
	        if (SubSystems.Length < 3) {
                return -1;
            }
            for (short i = 0; i < SubSystems.Length; i++) {
			    if (SubSystems[i].AreaType == areaType) {
				    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Provides the index of the bottommost receiver area in the subsystem array.
        /// </summary>
        /// <returns>index</returns>
        private short BottomIndex(AreaType areaType) {
            if (SubSystems.Length < 3) {
                return -1;
            }

            // Scans from the end down to index 2; indices 0 and 1 are never returned.
            for (short i = (short)(SubSystems.Length - 1); i > 1; i--) {
                if (SubSystems[i].AreaType == areaType) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Provides the index of the actor's area in the subsystem array.
        /// </summary>
        /// <returns>index</returns>
        private short IndexOf(SubSystem subSystem) {
            // Matches by subsystem address, not by reference; -1 if absent.
            for (short i = 0; i < SubSystems.Length; i++) {
                if (SubSystems[i].Address == subSystem.Address) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Provides the index of the subsystem which contains these subsystem address.
        /// </summary>
        /// <param name="address">Address.</param>
        /// <returns>Index.</returns>
        public ushort SubSystemIndex(byte address) {
            for (ushort i = 0; i < SubSystems.Length; i++) {
                if (SubSystems[i].Address == address) {
                    return i;
                }
            }
            throw new InvalidOperationException("{ECFAA513-81AA-42aa-802D-E8873DB83494}Area of partner not found.");
        }

        /// <summary>
        /// Checks if the product is an option in the given subsystem.
        /// </summary>
        public bool CheckOption(SubSystem subSystem, Product product) {
            // Returns true on the first match; it never returns false, and an unknown partner
            // throws instead.
            foreach (Product p in subSystem.Products) {
                if (p.Equals(product)) {
                    return true;
                }
            }
            throw new InvalidOperationException("{FD230A36-08C8-43a6-93D3-ED765CB788EC}Partner not defined as option in the given sub system.");
        }

        /// <summary>
        /// Actor and applicant areas accept any product without further checks.
        /// </summary>
        private bool CanPlace(SubSystem subSystem, Product product) {
            if ((subSystem.AreaType == AreaType.Actor) || (subSystem.AreaType == AreaType.Applicant)) { 
                return true;
            }

            if (product.IsBAU) {    //only one  BAU is allowed in the whole bcu
                return CanPlaceBAU(subSystem, product);
            }
            return CanPlaceActor(subSystem, product);
        }

        /// <summary>
        /// At most one BAU across all used areas; the target area itself is skipped so a BAU may be
        /// replaced in place.
        /// </summary>
        private bool CanPlaceBAU(SubSystem subSystem, Product product) {
            short index = IndexOf(subSystem);
            // Ignore actors and applicants, check other receivers.
            for (short i = 0; i < UsedProducts.Length; i++) {
                if (i != index && UsedProducts[i] != null && UsedProducts[i].IsBAU) {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Top and bottom areas of the same type always accept a product. In between, placement
        /// needs at least one other receiver area that is empty, holds a BAU or holds its idle
        /// first option.
        /// </summary>
        private bool CanPlaceActor(SubSystem subSystem, Product product) {
            short index = IndexOf(subSystem);
            short top = TopIndex(subSystem.AreaType);
            short bottom = BottomIndex(subSystem.AreaType);

            // Check if target position is actor, applicant or plugIn device position.
            if ((index == top) || (index == bottom) || (top == -1) || (bottom == -1)) {
                return true;
            }

            ushort i;
            // Ignore actors and applicants, check other receivers.
            for (i = (ushort)(top + 1); i < bottom; i++) {
                if (SubSystems[i].AreaType == AreaType.Receiver) {
                    if (SubSystems[i].Address != subSystem.Address) {
                        if ((UsedProducts[i] == null)
                            || (UsedProducts[i].IsBAU) 
                            || UsedProducts[i].Equals(SubSystems[i].Products[0])) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion

    }
}

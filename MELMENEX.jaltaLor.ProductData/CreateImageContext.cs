/*
 * Assembles a memory image from product data: growable tables of group addresses, associations,
 * communication objects, functions and user timers, plus byte segments grouped into memory
 * resources that hold parameter data. Callers first reserve table slots or segment bytes through
 * the Alloc methods, which return the start index or offset of the reserved range, then fill that
 * range through the Create and Apply methods. Unless a segment is passed in, parameter writes go
 * to the ChannelParameter segment of the PeiCode resource, so MemResources and that segment must
 * be set up before any Apply call. Parameter values are encoded by type as integers in the chosen
 * byte order, UTF-16 strings behind a 0xFE 0xFF marker, or 4- or 2-byte floats. Segments can also
 * record relocations, which MemoryResource.ApplyReloc writes into CompiledData once segment
 * addresses are known.
 */
namespace MELMENEX.jaltaLor.ProductData {
	using System;
	using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
	using System.Text;
	using MELMENEX.jaltaLor.PDBEnums;

	// Context structure for CreateAddressTable method
	public class CreateImageContext
	{
        /// <summary>
        /// Imports the C runtime frexp and ldexp, which split a double into a fraction and a power
        /// of two and join them again; only the 2-byte float conversions use them.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "frexp", CharSet = CharSet.Auto)]
        public static extern double frexp(double x, out int expptr);
        [DllImport("msvcrt.dll", EntryPoint = "ldexp", CharSet = CharSet.Auto)]
        public static extern double ldexp(double x, int expptr);

		/// <summary>
		/// Each table array may be longer than its used part: the matching alloc counter below
		/// holds the used count, and entries past it keep default or earlier contents.
		/// </summary>
		public AddressTabEntry[]           AddressTable;
		public AssocTabEntry[]             AssocTable;
		public CommObjTabEntry[]           CommObjTable;
		public FunctionTabEntry[]          FunctionTable;
		public UserTimerTabEntry[]         UserTimerTable;
        /// <summary>
        /// Filled only through RegisterModuleFunction, which adds each function once.
        /// </summary>
        public List<CodeDb.Function>    ModuleTable;
        /// <summary>
        /// Indexed by MemoryResourceIndex value minus one because that enum starts at 1, so PeiCode
        /// (3) sits at index 2.
        /// </summary>
        public MemoryResource[]            MemResources;

        public object AdditionalData;

        // DeviceConfiguration block already reserved with parameter (Rxx/Dxx)
        private bool deviceConfigReserved = false;
        // size of DeviceConfiguration block
        private ushort deviceConfigSize = 0;

        // property values from additional data
        private Hashtable[] propertyValues;

        public bool             UseShortAssociationTableFormat = false;
        // 1. Function table is stored external (LS 2.x)
        public bool             ExternalFunctionTable      = false;
        /// true Motorola orientation, false Intel orientation
        public bool BigEndian  = true;

        /// <summary>
        /// Used entry counts of the tables above; they grow only through the Alloc methods and are
        /// also the index handed out for the next reservation.
        /// </summary>
        private ushort      allocAddrTabEntries   =  0;
        private ushort      allocAssocTabEntries  =  0;
        private ushort      allocCommObjTabEntries =  0;
        private ushort      allocFunctionTabEntries =  0;
        private ushort    allocUserTimerTabEntries = 0;
        /// <summary>
        /// allocSystemTimer is a plain counter with no backing table; AllocSystemTimer only hands
        /// out consecutive numbers.
        /// </summary>
        private ushort    allocSystemTimer   = 0;
        private CodeDb      codeDb             = null;

        // PID or IndividualAddress done in Parameter Context and Image Context
        private bool pid = false;

        /// <summary>
        /// When bConfigBlockSizeOffset is set, ApplyStdParameters stores the image value of the
        /// parameter whose Address equals ConfigBlockSizeOffset into ConfigBlockSizeOffsetValue.
        /// </summary>
        public ushort ConfigBlockSizeOffset;
        public ushort ConfigBlockSizeOffsetValue;
        public bool bConfigBlockSizeOffset;

        /// <summary>
        /// Write-only switches read by the ManufacturerExtension branch of ApplyParameter to decide
        /// whether a device config block still has to be reserved ahead of the first pooled string.
        /// </summary>
        public bool DeviceConfigReserved 
        {
            set { deviceConfigReserved = value; }
        }
        public ushort DeviceConfigSize
        {
            set { deviceConfigSize = value; }
        }

        // Sort the address table.
        // The index values are then messed up in association table
        // and are fixed afterwards using the sorted index array.

        public void SortAddressTable()
        {
            // With zero or one entry the order cannot change, so association indexes are left
            // untouched.
            if (allocAddrTabEntries > 1) {
                int[] aIndex = new int[allocAddrTabEntries];
                for (int i=0; i<allocAddrTabEntries; i++) {
                    aIndex[i] = i;
                }
                // Array.Sort with a keys and an items array moves aIndex together with the
                // entries, so afterwards aIndex[newPos] holds the old position; only the used part
                // is sorted and the spare capacity stays in place.
                Array.Sort(AddressTable, aIndex, 0, allocAddrTabEntries);
                
                for (int i=0; i<allocAssocTabEntries; i++) {
                    ushort idx = AssocTable[i].Connection;
                    // Example: old entries [internal 0x0901, 0x0A02, 0x0103] sort to [0x0103,
                    // 0x0A02, internal 0x0901], giving aIndex [2, 1, 0]; a Connection of 0 is
                    // found at position 2 and becomes 2. Each Connection must be a valid old
                    // index, since IndexOf otherwise yields -1, stored as 0xFFFF.
                    int newPos = Array.IndexOf(aIndex, (int) idx);
                    AssocTable[i].Connection = (ushort) newPos;
                }
            }
        }

        #region AdditionalData

        /// <summary>
        /// set property value from additional data
        /// </summary>
        /// <param name="objIdx">index for the object (parameter value 0, comm. objects 1-4, father objects 5)</param>
        /// <param name="propId">id of property</param>
        /// <param name="val">property value</param>
        public void SetPropertyValue(int objIdx, int propId, object val)
        {
            // A null value means remove: the property is dropped from the object's table, and
            // nothing happens if no table exists yet.
            if (val == null)
            {
                if (propertyValues != null)
                {
                    Hashtable ht = propertyValues[objIdx];
                    if (ht != null)
                    {
                        ht.Remove(propId);
                    }
                }
            }
            else
            {
                // The array is created lazily with six slots, index 0 for the parameter value, 1
                // to 4 for communication objects and 5 for the father object, so objIdx must be in
                // 0..5.
                if (propertyValues == null)
                {
                    //            param  comm-obj fatherObj
                    propertyValues = new Hashtable[1 + 4 + 1];
                }
                Hashtable ht = propertyValues[objIdx];
                if (ht == null)
                {
                    propertyValues[objIdx] = ht = new Hashtable();
                }
                // Setting the same property again replaces the earlier value.
                ht[propId] = val;
            }
        }
        /// <summary>
        /// sets values for properties of parameter and/or communication objects (and their father)
        /// </summary>
        /// <param name="additionalProperties">hashtable - first dimension index for object (parameter value 0, comm. objects 1-4, father objects 5)
        /// second dimension - hashtable with key is proerty is and value is property value</param>
        public void SetPropertyValue(Hashtable additionalProperties)
        {
            if (additionalProperties == null) return;

            if (additionalProperties.Count > 0)
            {
                IDictionaryEnumerator en = additionalProperties.GetEnumerator();
                while (en.MoveNext())
                {
                    object k1 = en.Key;
                    object v1 = en.Value;
                    // Only int outer keys whose value is a non-empty Hashtable are read; any other
                    // entry is skipped without notice.
                    if (k1 is int && v1 is Hashtable && ((Hashtable)v1).Count > 0)
                    {
                        IDictionaryEnumerator en2 = ((Hashtable)v1).GetEnumerator();
                        while (en2.MoveNext())
                        {
                            object k2 = en2.Key;
                            object v2 = en2.Value;
                            if (k2 is int &&
                                (v2 is byte || v2 is byte[])
                                )
                            {
                                // Within each inner table only int property ids with a byte or
                                // byte[] value are copied; entries of other types are dropped.
                                SetPropertyValue((int)k1, (int)k2, v2);
                            }
                        }

                    }
                }
            }

        }

        /// <summary>
        /// get property value from additional data
        /// </summary>
        /// <param name="objIdx">index for the object (parameter value 0, comm. objects 1-4, father objects 5)</param>
        /// <param name="propId">id of property</param>
        /// <returns>property value</returns>
        public object GetPropertyValue(int objIdx, int propId)
        {
            if (propertyValues == null) return null;

            Hashtable ht = propertyValues[objIdx];

            if (ht == null) return null;

            // The Hashtable indexer returns null for a property id that was never set, the same
            // result as when no table exists.
            return ht[propId];
        }

        /// <summary>
        /// get all for values of parameter and/or communication objects (and their father)
        /// </summary>
        /// <param name="objIdx">index for the object (parameter value 0, comm. objects 1-4, father objects 5)</param>
        /// <returns>Hastable where key is proerty is and value is property value</returns>
        public Hashtable GetPropertyValues(int objIdx)
        {
            if (propertyValues == null) return null;

            // Unlike GetPropertyValue, this overload checks objIdx against the array length and
            // returns null when it is beyond it.
            if (objIdx >= propertyValues.Length) return null;

            return propertyValues[objIdx];
        }

        public int GetPropertyValueObjects()
        {
            if (propertyValues == null) return 0;

            // Gives 0 before any property was set and 6 afterwards, since the array is always
            // created with six slots.
            return propertyValues.Length;
        }


        #endregion AdditionalData

        public CodeDb CodeDb
        {
            get 
            {
                return codeDb;
            }
            set { codeDb = value; }
        }

        /// <summary>
        /// Sets the same defaults as the field initializers; tables stay null until their first
        /// allocation.
        /// </summary>
        public CreateImageContext()
        {
            UseShortAssociationTableFormat  = false;
            ExternalFunctionTable           = false;

            allocAddrTabEntries          =  0;
            allocAssocTabEntries         =  0;
            allocCommObjTabEntries       =  0;
            allocFunctionTabEntries      =  0;

            allocUserTimerTabEntries     =  0;
            allocSystemTimer             =  0;
            BigEndian                    =  true;

            pid                          = false;
        }

        public bool PID
        {
            set { pid = value; }
            get { return pid; }
        }

        public ushort   AllocAddrTabEntries( ushort cnt ) 
        {
            if ( cnt > 0 ) {
                // A used count of zero always creates a fresh array, even if AddressTable already
                // holds one; otherwise the array is replaced only when the request runs past its
                // length.
                if ( allocAddrTabEntries== 0 || 
                     allocAddrTabEntries + cnt > AddressTable.Length ) 
                {

					// Example: 3 entries used in an array of length 3 and 2 more requested gives
					// max(6, 5) = 6 slots; from an empty table the new size is exactly cnt.
					uint newSize = GetNewAllocSize(allocAddrTabEntries, cnt);
                    AddressTabEntry[] newAddressTable = new AddressTabEntry[newSize];

                    if ( allocAddrTabEntries != 0 ) {
                        // CopyTo copies the whole old array, which fits because growth only
                        // happens when the old length is below the new size.
                        AddressTable.CopyTo( newAddressTable, 0 );
                    }
                    AddressTable = newAddressTable;
                }
            }

            // Returns the index of the first reserved slot, which is the old count; with cnt 0
            // nothing is reserved and the call only reports the current count.
            ushort allocated = allocAddrTabEntries;
            allocAddrTabEntries += cnt;
            return allocated;
        }

        /// <summary>
        // Shrink address table for phys address removal
        /// </summary>
        /// <param name="cnt">new number of address table entries</param>
        public void TruncateAddressTable(ushort cnt)
        {
            // Only lowers the count: the array and the entries past cnt stay, and a later
            // AllocAddrTabEntries hands those slots out again without clearing them.
            Trace.Assert(cnt <= allocAddrTabEntries);
            allocAddrTabEntries = cnt;
        }

        /// <summary>
        /// Works like AllocAddrTabEntries for the association table: bump the count, grow by
        /// doubling when needed, return the first new index.
        /// </summary>
        public ushort    AllocAssocTabEntries( ushort cnt ) 
        {
            if ( cnt > 0 ) {

                if ( allocAssocTabEntries== 0 || 
                     allocAssocTabEntries + cnt > AssocTable.Length ) 
                {

                    uint newSize = GetNewAllocSize( (uint) allocAssocTabEntries,(uint) cnt);
                    AssocTabEntry[] newAssocTable = new AssocTabEntry[newSize];

                    if ( allocAssocTabEntries != 0 ) {
                        AssocTable.CopyTo( newAssocTable, 0 );
                    }

                    AssocTable = newAssocTable;
                }
            }

            ushort allocated = allocAssocTabEntries;
            allocAssocTabEntries += cnt;
            return allocated;
        }

        /// <summary>
        /// Same reservation scheme for communication object slots; CreateStdCommunicationObjects
        /// and CreateCommunicationObject call it with 0 to learn the current count.
        /// </summary>
        public ushort    AllocCommObjTabEntries( ushort cnt ) 
        {
            if ( cnt > 0 ) {
                if ( allocCommObjTabEntries == 0 || 
                     allocCommObjTabEntries + cnt > CommObjTable.Length ) 
                {
                    uint newSize = GetNewAllocSize(allocCommObjTabEntries, cnt);
                    CommObjTabEntry[] newCommObjTable = new CommObjTabEntry[newSize];

                    if ( allocCommObjTabEntries != 0 ) {
                        CommObjTable.CopyTo( newCommObjTable, 0 );
                    }

                    CommObjTable = newCommObjTable;
                }
            }

            ushort allocated = allocCommObjTabEntries;
            allocCommObjTabEntries += cnt;
            return allocated;
        }

        public void RemoveCommObjTableEntries(ushort iFirst, ushort num)
        {
            // Shifts every array slot after the removed range down by num, across the whole array
            // length rather than just the used part; if the range reaches the end, nothing is
            // moved and only the count drops.
            if (iFirst + num < CommObjTable.Length)
            {
                Array.Copy(CommObjTable, iFirst + num, CommObjTable, iFirst, CommObjTable.Length - (iFirst + num));
            }
            // The last num slots of the array keep their old contents, now duplicated below them.
            allocCommObjTabEntries -= num;
        }

        /// <summary>
        /// Removes association entries with the same shifting as RemoveCommObjTableEntries;
        /// Connection values in the remaining entries are not renumbered.
        /// </summary>
        public void RemoveAssocTableEntries(ushort iFirst, ushort num)
        {
            if (iFirst + num < AssocTable.Length)
            {
                Array.Copy(AssocTable, iFirst + num, AssocTable, iFirst, AssocTable.Length - (iFirst + num));
            }
            allocAssocTabEntries -= num;
        }

        /// <summary>
        /// Same reservation scheme for the function table; CreateStdFunctionTabEntry reserves one
        /// entry per call.
        /// </summary>
        public ushort    AllocFunctionTabEntries( ushort cnt ) 
        {
            if ( cnt > 0 ) {

                if ( allocFunctionTabEntries == 0 || 
                     allocFunctionTabEntries + cnt > FunctionTable.Length ) 
                {
                    uint newSize = GetNewAllocSize(allocFunctionTabEntries, cnt);
                    FunctionTabEntry[] newFunctionTable = 
                        new FunctionTabEntry[newSize];

                    if ( allocFunctionTabEntries != 0 ) {
                        FunctionTable.CopyTo( newFunctionTable, 0 );
                    }

                    FunctionTable = newFunctionTable;
                }
            }

            ushort allocated = allocFunctionTabEntries;
            allocFunctionTabEntries += cnt;
            return allocated;
        }

        /// <summary>
        /// Same reservation scheme for the user timer table, used by CreateUserTimerTabEntry and
        /// CreateStdUserTimers.
        /// </summary>
        public ushort    AllocUserTimerTabEntries( ushort cnt ) 
        {
            if ( cnt > 0 ) {

                if ( allocUserTimerTabEntries == 0 || 
                     allocUserTimerTabEntries + cnt > UserTimerTable.Length ) 
                {
                    uint newSize = GetNewAllocSize(allocUserTimerTabEntries, cnt);
                    UserTimerTabEntry[] newUserTimerTable = 
                        new UserTimerTabEntry[newSize];

                    if ( allocUserTimerTabEntries != 0 ) {
                        UserTimerTable.CopyTo( newUserTimerTable, 0 );
                    }

                    UserTimerTable = newUserTimerTable;
                }
            }

            ushort allocated = allocUserTimerTabEntries;
            allocUserTimerTabEntries += cnt;
            return allocated;
        }

        /// <summary>
        /// Returns the first number of the reserved range and advances the counter by cnt.
        /// </summary>
        public ushort AllocSystemTimer(ushort cnt)
        {
            ushort allocated = allocSystemTimer;
            allocSystemTimer += cnt;
            return allocated;
        }

        // module table new version
        public void RegisterModuleFunction(CodeDb.Function function)
        {
            if (ModuleTable == null)
            {
                ModuleTable = new List<CodeDb.Function>();
            }

            // List.Contains compares with Equals, so registering the same function again leaves
            // the list unchanged.
            if ( ! ModuleTable.Contains(function) )
            {
                ModuleTable.Add(function);
            }
        }
        
        /// <summary>
        /// Doubles the capacity, or grows to exactly old + req when that is larger, so repeated
        /// single reservations take amortised constant time.
        /// </summary>
        private static uint GetNewAllocSize(uint old, uint req)
        {
            return Math.Max( 2 * old, old + req );
        }

        public uint CreateStdFunctionTabEntry( uint paramOffset, ushort FunctionCode, ChangeHint changeHint)
        {
            // When no CodeDb is set or it returns null for the code, no module is registered, but
            // the function table entry is still created.
            CodeDb.Function func = CodeDb != null ? CodeDb.GetFunction(FunctionCode) : null;

            if (func != null)
            {
                RegisterModuleFunction( func );
            }

            ushort  afte        = AllocFunctionTabEntries(1);

            FunctionTable[afte].FunctionCode = FunctionCode;

            // The parameter segment is stored as the ChannelParameter segment's position inside
            // the PeiCode resource, which is -1 cast to ushort if that segment is absent.
            MemoryResource mr = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];
            FunctionTable[afte].ParamSegment = (ushort) mr.GetSegmentIndex( SegmentId.ChannelParameter );
            FunctionTable[afte].ParamOffset  = paramOffset;

            return afte;
        }

        public uint CreateUserTimerTabEntry( byte timerBase )
        {
            ushort aut = AllocUserTimerTabEntries( 1 );
            UserTimerTable[aut].TimerBase = timerBase;
            return aut;
        }

        // Alloc initialized function parameter memory in ChannelParameter image
        public uint AllocParameters( uint cbParams, SegmentId segid )
        {
            // Reserves cbParams bytes at the end of the named segment of the PeiCode resource and
            // returns their offset inside that segment.
            uint offset = 0;
            MemoryResource peiDataResource = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];

            if ( cbParams > 0 || peiDataResource != null ) {
                Segment seg = peiDataResource.GetSegmentById( segid );

                // With cbParams 0 and an existing segment, AllocData(0) reserves nothing and
                // returns the current fill, so the result is where the next data would go; with
                // cbParams 0 and no segment the result is 0.
                if ( cbParams > 0 || seg != null ) {
                    offset = seg.AllocData( cbParams );
                }
            }

            return offset;
        }
        
        public uint AllocParameters(uint cbParams) 
        {
            return AllocParameters( cbParams, SegmentId.ChannelParameter );
        }

        public uint AllocGlobalParameters(uint cbParams) 
        {
            return AllocParameters( cbParams, SegmentId.GlobalParameter );
        }


        /// <summary>
        /// Walks the parameter tree depth-first, writing each existing parameter without an address
        /// attribute into seg at offset plus its Address, then visiting its children with the same
        /// offset and segment.
        /// </summary>
        public void ApplyStdParameters(Product product, uint offset, uint cbParams, Parameter[] parameters, Segment seg, ChangeHint changeHint )
        {
            if (parameters != null) {
                for (uint iParam = 0; iParam < parameters.Length; iParam++) {
                    Parameter param = parameters[iParam];
                    if (param.Exists) {
                        if (param.AddressAttribute == AddressAttribute.None)
                        {
                            // Captures the value of the parameter that holds the config block
                            // size; a value that Convert.ToUInt16 cannot take is only traced, and
                            // the parameter is still written.
                            if (bConfigBlockSizeOffset && param.Address == ConfigBlockSizeOffset)
                            {
                                try
                                {
                                    ConfigBlockSizeOffsetValue = Convert.ToUInt16(param.ImageValue);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.Message);
                                }
                            }
                            ApplyParameter(seg, offset, cbParams, param);
                        }

                        // Children of an existing parameter are visited whatever its address
                        // attribute is; children of a non-existing parameter are skipped together
                        // with it.
                        Parameter[] subParams = param.Parameters;

                        if (subParams != null && subParams.Length > 0) {
                            ApplyStdParameters(product, offset, cbParams, subParams, seg, changeHint );
                        }
                    }
                }
            }
        }

        public void ApplyStdParameters(Product product, uint offset, uint cbParams, Parameter[] parameters, SegmentId segid, ChangeHint changeHint)
        {
            if (parameters != null) {
                MemoryResource peiDataResource = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];
                // Resolves the segment by id inside the PeiCode resource before walking the
                // parameters.
                Segment seg = peiDataResource.GetSegmentById(segid);

                ApplyStdParameters(product, offset, cbParams, parameters, seg, changeHint );
            }
        }

        public void ApplyStdParameters(Product product, uint offset, uint cbParams, Parameter[] parameters, ChangeHint changeHint)
        {
            ApplyStdParameters(null, offset, cbParams, parameters, SegmentId.ChannelParameter, changeHint);
        }

        public void ApplyStdParameters(uint offset, uint cbParams, Parameter[] parameters, ChangeHint changeHint)
        {
            ApplyStdParameters(null, offset, cbParams, parameters, SegmentId.ChannelParameter, changeHint);
        }


        /// <summary>
        /// Reserves the block first so the segment's Data is large enough before any value is
        /// written into it, then returns the block's offset.
        /// </summary>
        public uint CreateStdParameters(Product product, uint cbParams, Parameter[] parameters, ChangeHint changeHint) 
        {
            uint offset = AllocParameters(cbParams);
            ApplyStdParameters(product, offset, cbParams, parameters, changeHint );
            return offset;
        }

        public uint CreateStdParameters(uint cbParams, Parameter[] parameters, ChangeHint changeHint)
        {
            return CreateStdParameters(null, cbParams, parameters, changeHint);
        }

        public uint CreateStdGlobalParameters(Product product, uint cbParams, Parameter[] parameters, ChangeHint changeHint) 
        {
            // Same as CreateStdParameters but both the reservation and the writes use the
            // GlobalParameter segment.
            uint offset = AllocParameters(cbParams, SegmentId.GlobalParameter);
            ApplyStdParameters(product, offset, cbParams, parameters, SegmentId.GlobalParameter, changeHint );
            return offset;
        }

        public void ApplyParameter( Segment seg, uint offset, byte[] data, byte[] mask ) 
        {
            // Keeps bits where mask is 0 and takes data bits where mask is 1; mask must be at
            // least as long as data. Example: old 0xAA, data 0x55, mask 0x0F gives 0xA0 | 0x05 =
            // 0xA5.
            for ( int i = 0; i < data.Length; i++ ) {
                seg.Data[offset+i] = 
                    Convert.ToByte( (seg.Data[offset+i] & ~mask[i]) | (data[i] & mask[i]) );
            }
        }

        public void ApplyParameter( Segment seg, uint offset, byte[] data )
        {
            // Overwrites data.Length bytes as they are, without masking.
            Buffer.BlockCopy( data, 0, seg.Data, (int)offset, data.Length );
        }

        public void ApplyParameter( uint offset, byte[] data ) 
        {
            MemoryResource peiDataResource = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];
            Segment seg = peiDataResource.GetSegmentById( SegmentId.ChannelParameter );

            Buffer.BlockCopy( data, 0, seg.Data, (int)offset, data.Length );
        }

        


        /// <summary>
        /// Writes one parameter into seg at offset + param.Address, encoding it by ParameterType;
        /// cbParams is only needed to compute relative pointers for pooled strings. One-bit
        /// parameters are left out entirely.
        /// </summary>
        public void ApplyParameter( Segment seg, uint offset, uint cbParams,
                                          Parameter param )
        {
            // ignore one-bit parameters
            if (param.AddressAttribute == AddressAttribute.OneBit) return;

            switch ( param.ParameterType )
            {
            case ParameterType.SignedDecimal:
            case ParameterType.SignedHex:
            case ParameterType.UnsignedDecimal:
            case ParameterType.UnsignedHex:
            case ParameterType.Timer:
            case ParameterType.SystemTimer:
                {
                    if ( param.Size == 1 ) {
                        // The image value is cut to its low 8 bits, so 0x1FF becomes 0xFF.
                        byte val = unchecked((byte)Convert.ToInt64( param.ImageValue ));

                        // The mask clears the target bits and the value is ORed in as is, so it
                        // must already sit at the mask's bit position. Example: old 0xFF, Mask
                        // 0x0C, value 0x08 gives (0xFF & 0xF3) | 0x08 = 0xFB.
                        seg.Data[offset+param.Address] = Convert.ToByte(
                            (seg.Data[offset+param.Address]      & ~param.Mask) | 
                             val                                );
                    }
                    else if ( param.Size >= 2 ) {
                        long val = Convert.ToInt64( param.ImageValue );
                        // Writes exactly Size bytes of the 64-bit value; Size 3 and 0x012345 give
                        // 01 23 45 in big-endian order and 45 23 01 otherwise. A Size of 0 writes
                        // nothing.
                        if (BigEndian)
                        {
                            for (int i = 0; i < param.Size; i++)
                            {
                                seg.Data[offset + param.Address + i] = (byte)((val >> (int)(8 * (param.Size - i - 1))) & 0xff);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < param.Size; i++)
                            {
                                seg.Data[offset + param.Address + i] = (byte)((val >> (int)(8 * i)) & 0xff);
                            }
                        }
                    }
                    break;
                }
            case ParameterType.String:
            case ParameterType.ManufacturerExtension:
                {
                    // A null value is written as an empty string: just the marker followed by
                    // zeros.
                    string sVal = param.ParameterValue == null ? "" : (string)param.ParameterValue;
                    byte[] utf16 = Encoding.Unicode.GetBytes(sVal);

                    int cBytes = utf16.Length;

                    // Size - 4 leaves room for the 2-byte 0xFE 0xFF marker and a 2-byte
                    // terminator; longer text is cut and the cut is traced.
                    if (cBytes > param.Size - 4)
                    {
                        cBytes = (int)param.Size - 4;
                        Trace.WriteLine(string.Format("Shortening string parameter value '{0}' to {1} byte", sVal, cBytes));
                    }

                    // Encoding.Unicode yields low byte first; on a little-endian host each code
                    // unit is swapped so it is stored high byte first.
                    if (BitConverter.IsLittleEndian == true)
                    {
                        for (int i = 0; i < cBytes / 2; i++)
                        {
                            byte swap = utf16[2 * i + 1];
                            utf16[2 * i + 1] = utf16[2 * i];
                            utf16[2 * i] = swap;
                        }
                    }

                    // Inline layout: marker, characters, then zeros up to Size. Example: Size 10
                    // and "AB" give FE FF 00 41 00 42 00 00 00 00. Writes past the segment's Data
                    // end in the catch and are only traced.
                    if (param.ParameterType == ParameterType.String) // inline
                    {
                        try
                        {
                            seg.Data[offset + param.Address] = 0xfe;
                            seg.Data[offset + param.Address + 1] = 0xff;
                            if (cBytes > 0)
                            {
                                Buffer.BlockCopy(utf16, 0, seg.Data, (int)(offset + param.Address) + 2, cBytes);
                            }
                            for (int i = cBytes + 2; i < param.Size; i++)
                            {
                                seg.Data[offset + param.Address + i] = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                        }
                    }
                    else // external parameter pool
                    {
                        // configSize is the device config block plus two bytes, and 0 when no
                        // config size was given.
                        ushort configSize = deviceConfigSize == 0 ? (ushort)0 : (ushort)(deviceConfigSize + 2);
                        uint allocedData;
                        ushort sRelPtr = 0;
                        // Only the first pooled string after DeviceConfigSize was set takes this
                        // branch: the config block is reserved first and the string right behind
                        // it, so its relative pointer stays 0; only the string's offset is kept.
                        if (deviceConfigSize != 0 && !deviceConfigReserved)
                        {
                            // allocate device config as first block
                            allocedData = AllocParameters((uint)configSize, seg.SegmentId);
                            // AllocParameters looks the segment up in the PeiCode resource by
                            // seg.SegmentId, so seg must belong to that resource; it may also
                            // replace seg.Data with a larger array, which the writes below then
                            // use.
                            allocedData = AllocParameters((uint)(cBytes + 4), seg.SegmentId);
                            deviceConfigReserved = true;
                        }
                        else
                        {
                            allocedData = AllocParameters((uint)(cBytes + 4), seg.SegmentId);
                            // The pointer counts from the byte after the parameter block and the
                            // config block. Example: offset 0x100, cbParams 0x20, deviceConfigSize
                            // 6 (configSize 8): a string placed at 0x130 gets 0x130 - 0x100 - 0x20
                            // - 8 = 8.
                            sRelPtr = (ushort)(allocedData - offset - cbParams - configSize);
                        }
                        // The parameter itself holds only this 2-byte pointer, always high byte
                        // first.
                        seg.Data[offset + param.Address] = (byte)(sRelPtr >> 8);
                        seg.Data[offset + param.Address + 1] = (byte)(sRelPtr & 0xff);

                        seg.Data[allocedData + 0] = 0xfe;
                        seg.Data[allocedData + 1] = 0xff;
                        if (cBytes > 0)
                        {
                            Buffer.BlockCopy(utf16, 0, seg.Data, (int)allocedData + 2, cBytes);
                        }
                        // string terminated by final 0x0000
                        seg.Data[allocedData + cBytes + 2] = 0;
                        seg.Data[allocedData + cBytes + 3] = 0;
                    }
                    break;
                }
            case ParameterType.Float:
                {
                    // Only 4-byte IEEE single and the 2-byte format of ConvertFloatTo2Bytes are
                    // handled; any other size is traced and asserted and nothing is written.
                    if (param.Size == 4 || param.Size == 2)
                    {
                        float sVal = Convert.ToSingle(param.ImageValue);

                        byte[] ieeeFlt = param.Size == 4 ? BitConverter.GetBytes( sVal ) : CreateImageContext.ConvertFloatTo2Bytes(sVal);
                        // BitConverter gives host order, so on a little-endian host the 4 bytes
                        // are reversed to store the float high byte first; the 2-byte form is
                        // already high byte first and is copied as is.
                        if (BitConverter.IsLittleEndian == true && param.Size == 4)
                        {
                            for (int i = 0; i < param.Size; i++)
                                seg.Data[offset + param.Address + i] = ieeeFlt[param.Size - 1 - i];
                        }
                        else
                            Buffer.BlockCopy(ieeeFlt, 0, seg.Data, (int)offset + (int)param.Address, (int)param.Size);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("{0} byte float parameters not supported", param.Size));
                        Trace.Assert(false);
                    }
                    break;
                }
            // Types without a stored value write nothing.
            case ParameterType.None:
            case ParameterType.Separator:
            case ParameterType.Label:
                {
                    break;
                }
            // An unrecognised type is only traced; the segment stays unchanged.
            default:
                {
                    Trace.WriteLine(string.Format("ApplyParameter: unknown parameter type {0}", param.ParameterType.ToString()));
                    break;
                }
            }
        }

        public void ApplyByteParameter(Segment seg, uint offset, byte val)
        {
            seg.Data[offset] = val;
        }

        public void ApplyByteParameter(uint offset, byte val) 
        {
            MemoryResource peiDataResource = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];
            Segment seg = peiDataResource.GetSegmentById( SegmentId.ChannelParameter );

            seg.Data[offset] = val;
        }

        /// <summary>
        /// Masked single-byte write: bits set in mask come from val and the others stay, so old
        /// 0xF0, val 0x0A, mask 0x0F give 0xFA.
        /// </summary>
        public void ApplyByteParameter(Segment seg, uint offset, byte val, byte mask)
        {
            seg.Data[offset] = (byte)((seg.Data[offset] & ~mask) | (val & mask));
        }

        /// <summary>
        /// Masked byte write into the ChannelParameter segment of the PeiCode resource; offset is
        /// relative to that segment.
        /// </summary>
        public void ApplyByteParameter(uint offset, byte val, byte mask) 
        {
            MemoryResource peiDataResource = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];
            Segment seg = peiDataResource.GetSegmentById( SegmentId.ChannelParameter );

            seg.Data[offset] = (byte)((seg.Data[offset] & ~mask) | (val & mask));
        }

        /// <summary>
        /// Writes a 16-bit value into the ChannelParameter segment in the order chosen by
        /// BigEndian: 0x1234 becomes 12 34 or 34 12.
        /// </summary>
        public void ApplyWordParameter( uint offset, ushort val ) 
        {
            MemoryResource peiDataResource = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];
            Segment seg = peiDataResource.GetSegmentById( SegmentId.ChannelParameter );

            if (BigEndian)
            {
                seg.Data[offset] = (byte)(val >> 8);
                seg.Data[offset + 1] = (byte)(val & 0xff);
            }
            else
            {
                seg.Data[offset] = (byte)(val & 0xff);
                seg.Data[offset + 1] = (byte)(val >> 8);
            }
        }

        /// <summary>
        /// Applies the mask per byte in the same byte order. Example: mask 0x0FF0 and val 0x1234 in
        /// big-endian order set only the low nibble of the first byte to 2 and the high nibble of
        /// the second byte to 3.
        /// </summary>
        public void ApplyWordParameter(uint offset, ushort val, ushort mask)
        {
            MemoryResource peiDataResource = this.MemResources[(int)MemoryResourceIndex.PeiCode - 1];
            Segment seg = peiDataResource.GetSegmentById(SegmentId.ChannelParameter);

            if (BigEndian)
            {
                seg.Data[offset] = (byte)((seg.Data[offset] & ~(byte)(mask >> 8)) | ((byte)(val >> 8) & (byte)(mask >> 8)));
                seg.Data[offset + 1] = (byte)((seg.Data[offset + 1] & ~(byte)(mask & 0xff)) | ((byte)(val & 0xff) & (byte)(mask & 0xff)));
            }
            else
            {
                seg.Data[offset] = (byte)((seg.Data[offset] & ~(byte)(mask & 0xff)) | ((byte)(val & 0xff) & (byte)(mask & 0xff)));
                seg.Data[offset + 1] = (byte)((seg.Data[offset + 1] & ~(byte)(mask >> 8)) | ((byte)(val >> 8) & (byte)(mask >> 8)));
            }
        }

        /// <summary>
        /// Reserves cbData bytes in the target resource's segment and records, in the
        /// ChannelParameter segment at offsParam, a relocation to that new block; returns the
        /// block's offset inside its segment.
        /// </summary>
        public uint AllocAndSavePtrInParam(MemoryResourceIndex mr, SegmentId segId, uint cbData, uint offsParam, RelocKind rk, ChangeHint hint)
        {
            MemoryResource mrTarget = this.MemResources[(int)mr - 1];
            Segment segTarget = mrTarget.GetSegmentById( segId );

            uint offsData = segTarget.AllocData(cbData);

            MemoryResource peiDataResource = this.MemResources[(int) MemoryResourceIndex.PeiCode - 1];
            Segment segSrc = peiDataResource.GetSegmentById( SegmentId.ChannelParameter );

            // The relocation stores the target resource, the segment's position inside it and the
            // offset, so ApplyReloc can later write the final address in the width and byte order
            // selected by rk.
            segSrc.AddRelocInfo(offsParam, rk, mr, (ushort) mrTarget.GetSegmentIndex(segId), offsData);

            return offsData;
        }

        /// <summary>
        /// Moves the timer base currently stored at offset into the user timer table entry, then
        /// writes the timer index with bit 7 set in its place: index 3 becomes 0x83.
        /// </summary>
        public void SwapUserTimerParam(Segment seg, uint offset, ushort iUserTimer)
        {
            UserTimerTable[iUserTimer].TimerBase = seg.Data[offset];
            ApplyByteParameter(seg, offset, (byte)((iUserTimer) | 128));            
        }

        public void SwapUserTimerParam(uint offset, ushort iUserTimer)
        {
            MemoryResource peiDataResource = this.MemResources[(int)MemoryResourceIndex.PeiCode - 1];
            Segment seg = peiDataResource.GetSegmentById(SegmentId.ChannelParameter);
            UserTimerTable[iUserTimer].TimerBase = seg.Data[offset];
            ApplyByteParameter(offset, (byte)(iUserTimer | 128));
        }

        /// <summary>
        /// Reserves one user timer entry per timer and assigns them in order to the Timer
        /// parameters.
        /// </summary>
        public void CreateStdUserTimers(ushort cUserTimers, Parameter[] parameters, ChangeHint changeHint)
        {
            ushort iFirstUserTimer = AllocUserTimerTabEntries(cUserTimers);
            ApplyStdUserTimers(iFirstUserTimer, cUserTimers, parameters, changeHint);
        }

        public void ApplyStdUserTimers(ushort iFirstUserTimer, ushort cUserTimers, Parameter[] parameters, ChangeHint changeHint)
        {
            if (parameters != null)
            {
                MemoryResource peiDataResource = this.MemResources[(int)MemoryResourceIndex.PeiCode - 1];
                Segment seg = peiDataResource.GetSegmentById(SegmentId.ChannelParameter);

                ushort iCurTimer = 0;
                // Only the top-level list is scanned, not sub-parameters, and param.Address is
                // used directly as the offset in the ChannelParameter segment.
                for (uint iParam = 0; iParam < parameters.Length; iParam++)
                {
                    Parameter param = parameters[iParam];
                    if ( param.ParameterType == ParameterType.Timer)
                    {
                        Trace.Assert(param.Size == 2);
                        // Only the first byte of each 2-byte timer parameter is rewritten; timers
                        // get consecutive table indexes starting at iFirstUserTimer.
                        SwapUserTimerParam(param.Address, (ushort) (iFirstUserTimer + iCurTimer));
                        iCurTimer++;
                    }
                }
                // More Timer parameters than reserved timers would use entries outside the
                // reserved range; the assert checks this after the loop.
                Trace.Assert(iCurTimer <= cUserTimers);
            }
        }

        /// <summary>
        /// Numbers system timers from the shared counter and writes the numbers into the
        /// SystemTimer parameters.
        /// </summary>
        public void CreateStdSystemTimers(ushort cSystemTimers, Parameter[] parameters, ChangeHint changeHint)
        {
            ushort iFirstSystemTimer = AllocSystemTimer(cSystemTimers);
            ApplyStdSystemTimers(iFirstSystemTimer, cSystemTimers, parameters, changeHint);
        }

        public void ApplyStdSystemTimers(ushort iFirstSystemTimer, ushort cSystemTimers, Parameter[] parameters, ChangeHint changeHint)
        {
            if (parameters != null)
            {
                MemoryResource peiDataResource = this.MemResources[(int)MemoryResourceIndex.PeiCode - 1];
                Segment seg = peiDataResource.GetSegmentById(SegmentId.ChannelParameter);

                ushort iCurTimer = 0;
                for (uint iParam = 0; iParam < parameters.Length; iParam++)
                {
                    Parameter param = parameters[iParam];
                    if (param.ParameterType == ParameterType.SystemTimer)
                    {
                        Trace.Assert(param.Size == 2);
                        // The timer number goes into the high nibble of the parameter's first
                        // byte, keeping the low nibble: first 2 and the second timer give (3 << 4)
                        // = 0x30. Numbers from 16 up do not fit and lose their high bits.
                        ApplyByteParameter(param.Address, (byte)((iFirstSystemTimer + iCurTimer) << 4), 0xF0);
                        iCurTimer++;
                    }
                }
                Trace.Assert(iCurTimer <= cSystemTimers);
            }
        }


        public uint CreateStdCommunicationObjects(CommunicationObject[] objs, ChangeHint changeHint) 
        {
            // Reserving 0 entries just returns the current count, which serves as the base that
            // object positions are added to.
            uint oxco = AllocCommObjTabEntries(0);

            if ( objs != null && objs.Length > 0)
            {
                for ( uint i = 0; i < objs.Length; i++ ) {
                    if (objs[i].Exists) {
                        CreateCommunicationObject(oxco, objs[i], changeHint, false);
                    }
                }
            }

            return oxco;
        }

        /// <summary>
        /// Positions are used directly as table indexes and the table is not grown here, so each
        /// slot must already be allocated.
        /// </summary>
        public void CreateAbsCommunicationObjects(CommunicationObject[] objs, ChangeHint changeHint)
        {
            if (objs != null && objs.Length > 0)
            {
                for (uint i = 0; i < objs.Length; i++)
                {
                    if (objs[i].Exists)
                    {
                        CreateCommunicationObject(0, objs[i], changeHint, true);
                    }
                }
            }
        }

        /// <summary>
        /// Places one object into the table and returns its slot index; in relative mode the slot
        /// is start + Position and the table is grown to reach it.
        /// </summary>
        public uint CreateCommunicationObject(uint start, CommunicationObject obj, ChangeHint changeHint, bool absolute) 
        {
            uint i;

            if (absolute)
            {
                i = (uint)obj.Position;
            }
            else
            {
                i = (uint)(start + obj.Position);

                // Example: count 4, start 4, Position 2 give slot 6, so 6 - 4 + 1 = 3 entries are
                // reserved and the count becomes 7; no reservation happens when the slot already
                // exists.
                int addNeeded = (int)i - AllocCommObjTabEntries(0) + 1;
                if (addNeeded > 0)
                {
                    AllocCommObjTabEntries((ushort)addNeeded);
                }
            }

            // Don's overwrite non-null reference with null reference when other 
            // channel has same object non visibility
            if (obj.Visible)
            {
                CommObjTable[i].ObjRef = obj;
                // but update always flags
                SetObjectFlags(ref CommObjTable[i], obj);
            }
            else if (CommObjTable[i].ObjRef == null)
            // but update always flags
            {
                SetObjectFlags(ref CommObjTable[i], obj);
            }

            return i;
        }

        private void SetObjectFlags(ref CommObjTabEntry co, CommunicationObject obj)
        {
            // A size of 0xffffffff gives type 0; any other size is cut to a byte.
            if ((uint)obj.Size != 0xffffffff)
            {
                co.Type = (byte)(uint)obj.Size;
            }
            else
            {
                co.Type = 0;
            }


            // Flags start as the priority and get enable bits only for visible objects. Example:
            // priority 3 with communication, read and transmit enabled gives 3 | 4 | 8 | 0x40 =
            // 0x4F.
            co.Flags = obj.Priority;
            if (obj.Visible)
            {

                if (obj.CommunicationEnable)
                {
                    co.Flags |= CreateImageContext.COMFLAG_COMMUNICATION_EN;
                }
                if (obj.ReadEnable)
                {
                    co.Flags |= CreateImageContext.COMFLAG_READ_EN;
                }

                if (obj.WriteEnable)
                {
                    co.Flags |= CreateImageContext.COMFLAG_WRITE_EN;
                }

                if (obj.TransmitEnable)
                {
                    co.Flags |= CreateImageContext.COMFLAG_TRANSMIT_EN;
                }

                if (obj.ReadOnInitEnable)
                {
                    co.Flags |= CreateImageContext.COMFLAG_READ_ON_INIT_EN;
                }

                if (obj.ResponseUpdateEnable)
                {
                    co.Flags |= CreateImageContext.COMFLAG_TRANSMIT_ON_CHANGE_EN;
                }
            }
        }

        /// <summary>
        /// Returns how many bytes an object value takes: 1 to 7 bits round up to one byte, custom
        /// gives 0, and an unknown value is traced, asserted and also gives 0.
        /// </summary>
        public static uint GetValueSize(ObjectSize size)
        {
            switch (size)
            {
                case ObjectSize.bit_1:
                case ObjectSize.bit_2:
                case ObjectSize.bit_3:
                case ObjectSize.bit_4:
                case ObjectSize.bit_5:
                case ObjectSize.bit_6:
                case ObjectSize.bit_7:
                case ObjectSize.byte_1:
                    {
                        return 1;
                    }
                case ObjectSize.byte_2:
                    {
                        return 2;
                    }
                case ObjectSize.byte_3:
                    {
                        return 3;
                    }
                case ObjectSize.byte_4:
                    {
                        return 4;
                    }
                case ObjectSize.byte_6:
                    {
                        return 6;
                    }
                case ObjectSize.byte_8:
                    {
                        return 8;
                    }
                case ObjectSize.byte_10:
                    {
                        return 10;
                    }
                case ObjectSize.byte_14:
                    {
                        return 14;
                    }
                case ObjectSize.custom:
                    {
                        return 0;
                    }
            }
            Trace.WriteLine(string.Format("GetValueSize: invalid object type {0}", (uint)size));
            Trace.Assert(false);
            return 0;
        }

        /// <summary>
        /// Writes the low 24 bits of the channel number as three bytes, high byte first and
        /// independent of BigEndian: 0x012345 becomes 01 23 45; higher bits are dropped.
        /// </summary>
        public void ApplyChannelNumber(uint offset, int channelNumber)
        {
            ApplyByteParameter(offset, (byte)((channelNumber & 0xff0000) >> 16));
            ApplyByteParameter(offset + 1, (byte)((channelNumber & 0x00ff00) >> 8));
            ApplyByteParameter(offset + 2, (byte)(channelNumber & 0x0000ff));
        }

        /// <summary>
        /// Packs a float into two bytes: sign in bit 7 of the first byte, a 4-bit exponent in bits
        /// 3 to 6, and an 11-bit two's-complement mantissa in the rest, with value = mantissa *
        /// 2^exponent / 100. Example: 30.0 gives 0x0D 0xDC and 1.0 gives 0x00 0x64.
        /// </summary>
        public static byte[] ConvertFloatTo2Bytes(float f)
        {
            byte[] result = new byte[2];
            int exp = 0;

            // frexp writes 100 * f as a fraction of magnitude 0.5 to below 1 times a power of two;
            // 3000 becomes 0.732421875 * 2^12.
            double mant = frexp(100 * f, out exp);

            if (mant == 0)
            {
                result[0] = 0;
                result[1] = 0;
            }
            else
            {
                // Scaling by 2048 and taking 11 from the exponent keeps the value: 0.732421875 *
                // 2048 = 1500 and 12 - 11 = 1, and 1500 * 2^1 = 3000.
                mant *= 2048;
                exp -= 11;
                int iMant = (int)Math.Floor(mant + 0.5);
                // Rounding can push the magnitude to 2048, for example 0.99999 * 2048 rounds to
                // 2048; halving and raising the exponent brings it back into the 11-bit range.
                if (iMant < -2048 || iMant > 2047)
                {
                    iMant /= 2;
                    exp++;
                }

                // A negative exponent is removed by shifting the mantissa right, losing low bits
                // (1600 with exponent -4 gives 100); above 15 the value saturates to the largest
                // mantissa of its sign.
                if (exp < 0)
                {
                    iMant >>= -exp;
                    exp = 0;
                }
                else if (exp > 15)
                {
                    iMant = iMant > 0 ? 0x7ff : -0x800;
                    exp = 15;
                }
                // Bit 11 of the two's-complement mantissa becomes the sign bit 0x80, the exponent
                // fills bits 3 to 6, mantissa bits 8 to 10 go to bits 0 to 2, and the low 8 bits
                // form the second byte.
                result[0] = (byte)(((iMant & 0x800) >> 4) | (exp << 3) | ((iMant & 0x700) >> 8));
                result[1] = (byte)(iMant & 0xff);
            }
            return result;
        }

        /// <summary>
        /// Reverses ConvertFloatTo2Bytes; null or an array that is not exactly 2 bytes long gives
        /// 0.
        /// </summary>
        public static float Convert2BytesToFloat(byte[] val)
        {
            double res = 0;
            if (val != null && val.Length == 2)
            {
                int sign = (val[0] & 0x80) >> 7;
                int exp = (val[0] & 0x78) >> 3;
                // The sign bit is moved to bit 11 so that mant holds the 12-bit two's-complement
                // pattern; subtracting 0x1000 below turns a set bit 11 into a negative value.
                int mant = ((val[0] & 0x80) << 4) | ((val[0] & 0x07) << 8) | val[1];

                // Exponent 15 yields the saturated mantissa 2047 or -2048 directly, without the
                // power of two and the division by 100 used in the other branches.
                if (exp == 0xf && ((mant & 0x7ff) != 0x00 || sign == 0))
                {
                    res = 0x7ff;
                }
                else if (exp == 0xf && (mant & 0x7ff) == 0 && sign == 1)
                {
                    res = -0x800;
                }
                else if (exp > 0x0 && exp < 0xf)
                {
                    if (sign == 1)
                        mant += -0x1000;
                    // Example: 0x0D 0xDC gives exponent 1 and mantissa 1500, so 1500 / 2048 * 2^12
                    // = 3000, and dividing by 100 gives 30.0.
                    res = ldexp(mant / 2048.0, exp + 11);
                    res /= 100.0;
                }
                else if (exp == 0 && mant != 0)
                {
                    if (sign == 1)
                        mant += -0x1000;
                    // With exponent 0 the result is simply mantissa / 100, so 0x00 0x64 gives 1.0.
                    res = ldexp(mant / 2048.0, 11);
                    res /= 100.0;
                }
                else if (exp == 0 && mant == 0)
                {
                    res = 0;
                }
            }
            return (float)res;
        }


        /// <summary>
        /// Drops all tables, their counts and the memory resources; the system timer counter,
        /// ModuleTable, property values, CodeDb and the device config settings are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            AddressTable      = null;
            allocAddrTabEntries     = 0;

            AssocTable        = null;
            allocAssocTabEntries    = 0;

            CommObjTable      = null;
            allocCommObjTabEntries  = 0;

            FunctionTable     = null;
            allocFunctionTabEntries = 0;

            UserTimerTable    = null;
            allocUserTimerTabEntries = 0;

            MemResources      = null;
        }

        /// <summary>
        /// Members without a value count up from the one before, so AddrTab is 0x11,
        /// ChannelParameter 0x14 and UserTimerRam 0x41; inserting a member shifts every later value
        /// of its group.
        /// </summary>
        public enum SegmentId : ushort {
            None = 0,

            SysRange = 0x0010,

            AddrTab,
            AssocTab,
            CommObjTab,
            ChannelParameter,
            UserTimerTab,
            UserMain,
            GlobalParameter,
            UserInit,
            UserSave,
            FunctionTab,
            ModuleDirectory,
            End,
            FixedCode,
            GroupRespTab,
            FilterTable,
            TelRateLimit,

            GlobalRam = 0x0040,
            UserTimerRam,
            CommObjValues,
            CommObjRamFlags,
            FixedRam,

            Custom1 = 0x0060,
            Custom2,
            Custom3,
            Custom4,
            Custom5,
            Custom6,
            Custom7,
            Custom8,
            Custom9,
            Custom10
        }

        /// <summary>
        /// Starts at 1, and MemResources is indexed by value minus one, so PeiCode is array index 2
        /// and CommsTab index 5.
        /// </summary>
        public enum MemoryResourceIndex : byte {
            None = 1,
            ApplCode,
            PeiCode,
            AddrTab,
            AssocTab,
            CommsTab
        }

        /// <summary>
        /// Values count up from 1 by position, so inserting or reordering members changes the
        /// number of every member after it.
        /// </summary>
        public enum SystemFunctionIndex : byte {
            NoLabel = 0,
            U_InstallScheduler = 1,
            U_Delay,
            EEsetChecksum,
            EEwrite,
            U_readSingleAD,
            U_transRequest,
            U_flagsSet,
            U_flagsGet,
            U_testObj,
            TM_Load,
            TM_GetFlg,
            U_deb30,
            U_deb10,
            U_debounce,
            U_GetTMx,
            U_GetTM,
            U_SetTMx,
            U_SetTM,
            U_ioAST,
            U_readAD,
            S_LAstShift,
            S_AstShift,
            U_SerialShift,
            U_GetBit,
            U_SetBit,
            U_mapUnsignedChar,
            shrA7,
            shrA6,
            shrA5,
            shrA4,
            shlA7,
            shlA6,
            shlA5,
            shlA4,
            U_GetObject,
            U_SetObject,
            rolA7,
            rolA4,
            rolA3,
            rolA2,
            rolA1,
            shlBC,
            shrBC,
            multDE_FG,
            divDE_BC,
            U_map,
            U_delMsgs,
            FreeBuf,
            AllocBuf,
            PopBuf,
            U_BWInit,
            U_BWMain,
            U_SwitchSensor,
            U_DimSensor,
            U_DriveControlSensor,
            U_EdgeSensor,
            U_TouchDimSensor,
            U_LedBlink,
            U_Memory,
            U_DriveActMain,
            U_CalcInputTimes,
            U_SaveInputStatus,
            U_LEDOutExt,
            U_BinActMain,
            U_BinActInit,
            U_BinActSave,
            U_DimActInit,
            U_DimActMain,
            U_Schwellwert,
            U_AnalogSensor,
            U_LedOut,
            U_LedOn,
            U_LedOff,
            U_Global6915,
            U_Global6917,
            U_Global6918,
            U_Global6956,
            U_Init6935,
            U_Global6935,
            U_Global6952,
            U_Global6953,
            U_Init6953,
            U_Global6993,
            U_Global6993_101,
            U_Global6957,
            OR_TAB,
            AND_TAB,
            REL_ST,
            BinInput
        }

        /// <summary>
        /// Type comes from the object's size and Flags from its priority plus COMFLAG bits, both
        /// filled by SetObjectFlags; ObjRef is kept for visible objects.
        /// </summary>
        public struct CommObjTabEntry {
            public byte       Type;
            public byte       Flags;
            public CommunicationObject    ObjRef;
        }

        public struct UserTimerTabEntry {
            public byte       TimerBase;
        }

        /// <summary>
        /// Orders entries for SortAddressTable: entries without InternalAddress come before
        /// internal ones, and within each group by ascending GroupAddress; GroupSpeaker plays no
        /// part.
        /// </summary>
        public struct AddressTabEntry : IComparable {
            public ushort     GroupAddress;
            public bool       GroupSpeaker;
            public bool       InternalAddress;

            #region IComparable Members

            public int CompareTo(object obj)
            {
	            // Unboxing makes this throw InvalidCastException when obj is not an
	            // AddressTabEntry.
	            AddressTabEntry other = (AddressTabEntry)obj;

                if (!this.InternalAddress && other.InternalAddress)
                {
                    return -1;
                }
                else if (this.InternalAddress && !other.InternalAddress)
                {
                    return 1;
                }
                else
                {
                    if (this.GroupAddress < other.GroupAddress)
                    {
                        return -1;
                    }
                    else if (this.GroupAddress > other.GroupAddress)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                    
                }
            }

            #endregion
        }

        /// <summary>
        /// Connection is an index into AddressTable, which SortAddressTable rewrites when the
        /// address table is reordered.
        /// </summary>
        public struct AssocTabEntry {
            public ushort Connection;
            public ushort CommObjectNumber;
            public bool Sending;
        }

        /// <summary>
        /// Filled by CreateStdFunctionTabEntry: ParamSegment is the segment's position inside the
        /// PeiCode resource, and ParamOffset the parameter block's offset in that segment.
        /// </summary>
        public struct FunctionTabEntry {
            public ushort       ParamSegment;
            public uint     ParamOffset;
            public ushort        FunctionCode;      
        }


        public enum RelocKind : byte {
            Abs8        = 0,
            Abs16M      = 2,
            Abs16I      = 3,
            Abs24M      = 4,
            Abs24I      = 5,
            Abs32M      = 6,
            Abs32I      = 7,
            FormatMask  = 7,

            ZeroIfTargetEmpty         = 64,
            ZeroIfTargetMissing       = 128
        }

        /// <summary>
        /// TargetSegment holds the ushort index passed to AddRelocInfo cast to short, so an index
        /// of 0xFFFF reads as -1.
        /// </summary>
        public struct RelocInfo 
        {
            public uint             DataOffset;
            public RelocKind        RelocKind;
            public MemoryResourceIndex TargetResource;
            // short -> -1 if not applicable
            public short            TargetSegment;
            public uint         TargetOffset;
        }

        public enum Affinity : byte {
            FixedAddr = 0,
            AfterPrev = 1,
            BeforeNext = 2,
            None = 3
        }

        /// <summary>
        /// A named block of bytes inside a MemoryResource; its size grows only through AllocData,
        /// and when CanHaveData is false only the size is counted and no buffer is kept.
        /// </summary>
        public class Segment 
        {
            public SegmentId        SegmentId;
            public bool             CanHaveData;

            public byte[]           Data;
            public byte[]           Mask;      // used for e.g. channel parameters which can
                                               // be loaded independently

            public Affinity Affinity;     // FixedAddr, AfterPrev, BeforeNext, None
            public byte     Alignment;    // should be power of 2
            public uint     BaseAddr;     // ignored if AfterPrev or BeforeNext
            public int      MaxSize;      // -1 : indefinitely

            /// <summary>
            /// Bytes handed out so far; Data may be longer, as spare capacity.
            /// </summary>
            private uint    allocData;
            public ArrayList    Relocs;

            public bool HasData {
                get {
                    return CanHaveData && Data != null;
                }
            }

            public uint AllocSize {
                get {
                    return allocData;
                }
            }

            public void Clear() {
                allocData   = 0;
                Data        = null;
                Mask        = null;
            }

            public uint AllocData(uint cnt) {
                // The limit is checked before anything changes, so a request that would pass
                // MaxSize throws and leaves the segment as it was; MaxSize -1 disables the check.
                if (MaxSize >= 0 && (allocData + cnt) > (uint) MaxSize) {
                    throw new IndexOutOfRangeException("SegmentOverrun");
                }

                if ( CanHaveData && cnt > 0) {

                    // Example: 10 bytes used, Data length 12 and 5 requested give a new buffer of
                    // max(20, 15) = 20 bytes; a fill of 0 always creates a fresh buffer of exactly
                    // cnt bytes.
                    if ( allocData == 0 || 
                         allocData + cnt > Data.Length ) 
                    {
                        uint newSize = GetNewAllocSize(allocData, cnt);
                        byte[] newDataTable = new byte[newSize];

                        if ( allocData != 0 ) {
                            Data.CopyTo( newDataTable, 0 );
                        }
                        Data = newDataTable;

                        // An existing mask grows together with Data, and its new bytes are 0.
                        if (Mask != null) {
                            byte[] newMaskTable = new byte[newSize];
                            if ( allocData != 0 ) {
                                Mask.CopyTo( newMaskTable, 0 );
                            }
                            Mask = newMaskTable;
                        }
                    }
                }

                // Returns the offset of the first reserved byte, which is the previous fill.
                uint allocated = allocData;
                allocData += cnt;
                return allocated;
            }

            /// <summary>
            /// Creates a mask covering exactly the bytes reserved so far, each set to init; the
            /// segment must already have data.
            /// </summary>
            public void UseMask(byte init){
                Trace.Assert(HasData);
                Mask = new byte[allocData];
                for (int i = 0; i < (int) allocData; i++){
                    Mask[i] = init;
                }
            }

            /// <summary>
            /// Records a location in this segment's data that must later receive a target address,
            /// and returns its index in Relocs.
            /// </summary>
            public int  AddRelocInfo(uint dataOffset, RelocKind relocKind, MemoryResourceIndex targetResource, ushort targetSegment, uint targetOffset) 
            {
                Trace.Assert(HasData);
                if (Relocs == null ) {
                    Relocs = new ArrayList();
                }

                RelocInfo ri;
                ri.DataOffset       = dataOffset;
                ri.RelocKind        = relocKind;
                ri.TargetResource   = targetResource;
                ri.TargetSegment    = (short) targetSegment;
                ri.TargetOffset     = targetOffset;

                return Relocs.Add(ri);
            }
        }

        /// <summary>
        /// Holds an ordered list of segments plus the compiled bytes for the whole resource;
        /// segment indexes handed out here are positions in that list and change when MoveSegment
        /// is used.
        /// </summary>
        public class MemoryResource 
        {
            private ArrayList   segments;
            public uint     BaseAddr;
            public uint     MaxSize;
            public byte[]       CompiledData;
            public byte[]       CompiledMask;

            /// <summary>
            /// Linear search by id; gives -1 when there are no segments or the id is not present.
            /// </summary>
            public int GetSegmentIndex(SegmentId id) {
                if (segments == null) {
                    return -1;
                }

                for (int i = 0; i < segments.Count; i++ ) {
                    if (((Segment) segments[i]).SegmentId == id) {
                        return i;
                    }
                }

                return -1;
            }

            public Segment GetSegmentById(SegmentId id) {
                int idx = GetSegmentIndex(id);
                if (idx < 0) return null;

                return (Segment) segments[idx];
            }

            /// <summary>
            /// No range check of its own; an index outside the list throws from ArrayList.
            /// </summary>
            public Segment GetSegment(uint i) {
                return (Segment) segments[(int)i];
            }

            public uint SegmentCount {
                get {
                    if (segments != null) {
                        return (uint) segments.Count;
                    } else {
                        return 0;
                    }
                }
            }
            /// <summary>
            /// Asserts that the id is not yet present and returns the new segment's position; the
            /// segment starts with no data and a fill of 0.
            /// </summary>
            public ushort AddSegment(SegmentId segmentId, bool CanHaveData, Affinity affinity, byte alignment, uint baseAddr, int maxSize) {
                Trace.Assert( GetSegmentIndex(segmentId) < 0 );

                if (segments == null) {
                    segments = new ArrayList();
                }
                Segment seg = new Segment();
                seg.SegmentId     = segmentId;
                seg.CanHaveData   = CanHaveData;
                seg.Affinity      = affinity;
                seg.Alignment     = alignment;
                seg.BaseAddr      = baseAddr;
                seg.MaxSize       = maxSize;

                return (ushort)segments.Add(seg);
            }

            /// <summary>
            /// Removes the segment and inserts it at iPosition, so the positions in between shift
            /// by one. Example: with 4 segments, moving 0 to 3 leaves 3 after removal, so the
            /// segment is appended and ends last.
            /// </summary>
            public void MoveSegment(uint iSegment, uint iPosition) {
                Trace.Assert(iSegment < segments.Count);
                Trace.Assert(iPosition < segments.Count);

                if (iSegment == iPosition) {
                    return;
                }
                
                Segment seg = (Segment) segments[(int) iSegment];
                segments.RemoveAt((int) iSegment);

                if (iPosition < segments.Count) {
                    segments.Insert((int) iPosition, seg);
                } else {
                    segments.Add(seg);
                }
            }

	        public void ApplyReloc( ref RelocInfo ri, uint segBase, uint referencedAddr )
	        {
                // Only the format bits select the case, so the flag bits in RelocKind do not
                // change how the address is written; an unknown format writes nothing.
                switch ( (RelocKind) ( (byte)ri.RelocKind & (byte)RelocKind.FormatMask ) ) 
                {
                case RelocKind.Abs8 :
                    // The write position is the segment's base relative to the resource base plus
                    // DataOffset. Example: BaseAddr 0x4000, segBase 0x4100, DataOffset 6 and
                    // Abs16M with 0x1234 give CompiledData[0x106] = 0x12 and [0x107] = 0x34.
                    CompiledData[(segBase-BaseAddr)+ri.DataOffset] =
                        (byte) referencedAddr;
                    break;
                case RelocKind.Abs16I:
                    CompiledData[segBase-BaseAddr+ri.DataOffset  ] = (byte)( referencedAddr         & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+1] = (byte)((referencedAddr >> 8 ) & 0xff);
                    break;
                case RelocKind.Abs16M:
                    CompiledData[segBase-BaseAddr+ri.DataOffset  ] = (byte)((referencedAddr >> 8 ) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+1] = (byte)( referencedAddr        & 0xff);
                    break;
                case RelocKind.Abs24I:
                    CompiledData[segBase-BaseAddr+ri.DataOffset  ] = (byte)( referencedAddr         & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+1] = (byte)((referencedAddr >> 8 ) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+2] = (byte)((referencedAddr >> 16) & 0xff);
                    break;
                case RelocKind.Abs24M:
                    CompiledData[segBase-BaseAddr+ri.DataOffset  ] = (byte)((referencedAddr >> 16) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+1] = (byte)((referencedAddr >> 8 ) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+2] = (byte)( referencedAddr        & 0xff);
                    break;
                case RelocKind.Abs32I:
                    CompiledData[segBase-BaseAddr+ri.DataOffset  ] = (byte)( referencedAddr         & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+1] = (byte)((referencedAddr >> 8 ) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+2] = (byte)((referencedAddr >> 16) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+3] = (byte)((referencedAddr >> 24) & 0xff);
                    break;
                case RelocKind.Abs32M:
                    CompiledData[segBase-BaseAddr+ri.DataOffset  ] = (byte)((referencedAddr >> 24) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+1] = (byte)((referencedAddr >> 16) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+2] = (byte)((referencedAddr >> 8 ) & 0xff);
                    CompiledData[segBase-BaseAddr+ri.DataOffset+3] = (byte)( referencedAddr        & 0xff);
                    break;
                default:
                    break;
                }
	        }
            
        }
		/// <summary>
		/// Bit masks ORed into CommObjTabEntry.Flags by SetObjectFlags; none of them overlaps bits
		/// 0 and 1, which hold the low bits of the priority copied first.
		/// </summary>
		public const byte COMFLAG_COMMUNICATION_EN	=	4;
		public const byte COMFLAG_READ_EN 			=	8;
		public const byte COMFLAG_WRITE_EN 			=	0x10;
		public const byte COMFLAG_READ_ON_INIT_EN	=	0x20;
		public const byte COMFLAG_TRANSMIT_EN		=	0x40; // Kommunikationsobjekt ist sendend
		public const byte COMFLAG_TRANSMIT_ON_CHANGE_EN	=	0x80; // Objekt wird bei Aenderung gesendet
	}
}

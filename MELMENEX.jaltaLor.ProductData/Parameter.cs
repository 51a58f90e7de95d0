/*
 * Defines the base parameter. It holds the memory layout (address, size, mask, shift), the type
 * and the Variable, and it can have nested child parameters. The value is created lazily: reading
 * ParameterValue while it is null calls InitValue, which derives the value from the default, so
 * assigning null makes the next read start from the default again. Owner lookups for Application,
 * Channel and Product walk up through ParentParameter before falling back to the fields of this
 * parameter. ImageValue turns the value into its image form using the same mask and shift, and
 * subclasses must call Initialize before any value is read.
 */
using System;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.ProductData
{
	/// <summary>
	/// Allgemeiner Parameter.
	/// </summary>	
	public abstract class Parameter: Element
	{
		object									defaultValue;
		protected object						parameterValue;
		AddressAttribute						addressAttribute;
		uint									address = 0;
		uint									size = 0;
		ulong									mask = 0;
		byte									shift = 0;
		ParameterType							parameterType;
		Variable								variable;
		int										displayOrder = 0;
		byte                                    applicationIndex = 0;
        Application                             application = null;
		Channel									channel = null;
		Product									product = null;
        Parameter                               parentParameter = null;
        /// <summary>
        /// Null until first read. The Parameters getter then replaces it with an empty array, so
        /// callers can iterate without a null check.
        /// </summary>
        protected Parameter[]                   parameters = null;
        ParameterTypeExtension                  parameterTypeExtension;
        /// <summary>
        /// Copies ParameterValues from TemplateParameter to Parameter.
        /// </summary>
        /// <param name="parameters">Parameters to copy the values to.</param>
        /// <param name="templateParameters">TemplateParameters to copy the values from.</param>
        public static void CopyParameterValues(Parameter[] parameters, Parameter[] templateParameters)
        {
            // Values are copied by index and recursively into children. The target array must be
            // at least as long as the template, otherwise indexing throws.
            if (templateParameters.Length == 0)
                return; // Template ist leer
            for (UInt16 iPar = 0; iPar < templateParameters.Length; iPar++)
            {
                parameters[iPar].ParameterValue = templateParameters[iPar].ParameterValue;
                CopyParameterValues(parameters[iPar].Parameters, templateParameters[iPar].Parameters);
            }
        }

        public virtual Parameter[] Parameters
        {
           get
            {
                if (parameters == null)
                {
                    parameters = new Parameter[0];
                }

                return parameters;
            }
        }

		public virtual object ParameterValue
		{
			get
			{
				// Null stands for "not set". For V_MATRIX, V_COL and V_PAGE, InitValue leaves the
				// value null, so every read runs it again and returns null.
				if (parameterValue == null)
				{
                    InitValue();
				}
				return parameterValue;
			}
			set
			{
				parameterValue = value;
			}
		}

		public object ImageValue
		{
			get
			{
				try
				{
					switch (ParameterType)
					{
						case ParameterType.V_ENUM:

							// For enums, the stored value is an index into the options. The value
							// of the selected option is shifted and masked; for example, option
							// value 3 with Shift 4 and Mask 0xF0 gives 0x30.
							long			v = Convert.ToInt64(((VariableEnum)Variable).Options[Convert.ToInt32(ParameterValue)].Value);

							return (v << Shift) & (long)Mask;
						case ParameterType.V_WORD:
							return Convert.ToInt64(ParameterValue);
						case ParameterType.V_UWORD:

							// Checks whether the scaling factor is a whole number. If it is, the
							// product is computed in double precision; otherwise it is rounded
							// through float before being truncated to uint. For example, value 7
							// with factor 2 gives 14.
							bool			b = ((float)(((VariableUnSigned)Variable).Factor - (int)((VariableUnSigned)Variable).Factor) == 0);

							if (b)
							{
								return (uint)(Convert.ToDouble(ParameterValue) * ((VariableUnSigned)Variable).Factor);
							}

							return (uint)((float)(Convert.ToDouble(ParameterValue) * ((VariableUnSigned)Variable).Factor));
						default:
							return ParameterValue;
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(String.Format("{0}{1}", "{19837EEC-7DE1-44fc-951D-749442A16CC9}", ex.Message));
					// The exception is logged with a fixed marker and rethrown with its original
					// stack trace.
					throw;
				}
			}
		}

		public object DefaultValue
		{
			get
			{
				// For string and function-link types, the stored default is a resource ID, so the
				// text loaded for it is returned instead of the ID.
				if ((ParameterType == ParameterType.V_STR) || (ParameterType == ParameterType.V_FUNCTIONLINK))
					return GetDefaultStringValue();

				return defaultValue;
			}
		}

        /// <summary>
        /// The Application this parameter belongs to.
        /// Can be Null, if ParentParameter is not Null.
        /// If ParentParamater is not Null, then Application is Parent.Application (recursively).
        /// </summary>
        public Application Application
        {
            get
            {
                // Only the root of a parent chain uses its own field, so every nested parameter
                // reports the Application of its root.
                if (this.ParentParameter == null)
                    return application;
                else
                    return ParentParameter.Application;

            }
            set { application = value; }
        }

		/// <summary>
		/// Channel dem der Parameter zugeordnet ist.
		/// Achtung es wird auch der Channel der Applikation(... ) zurückgegeben.
		/// </summary>
		public Channel Channel
		{
			get
			{
				// Order of precedence: the parent's channel, then the application's channel, and
				// only then the field set on this parameter.
				if (this.ParentParameter != null)
					return this.ParentParameter.Channel;
				if (this.Application != null)
					return this.Application.Channel;
				return channel;
			}
			set { channel = value; }
		}

		/// <summary>
		/// Produkt dem der Parameter zugeordnet ist.
		/// Achtung es wird auch das Produkt des Channels der Applikation(... ) zurückgegeben.
		/// </summary>
		public Product Product
		{
			get
            {
                if (this.ParentParameter != null)
                    return this.ParentParameter.Product;
                if (this.Application != null)
                    return this.Application.Channel.Product;
                // By this point there is neither a parent nor an application, so the Channel
                // property returns the channel field itself.
                if (this.Channel != null)
                    return this.channel.Product;

				return product;
			}
			set { product = value; }
		}

        /// <summary>
        /// The parental parameter. Can be Null if in the list of Product.(Application.)Channel.Parameters
        /// </summary>
        public Parameter ParentParameter
        {
            get
            {
                return parentParameter;
            }
            set { parentParameter = value; }
        }

		public AddressAttribute AddressAttribute
		{
			get{ return addressAttribute;}
		}

        public byte ApplicationIndex
        {
            get { return applicationIndex; }
        }

		public uint Address
		{
			get{ return address;}
		}

		public uint Size
		{
			get{ return size;}
		}

		public ulong Mask
		{
			get{ return mask;}
		}		

		public byte Shift
		{
			get{ return shift;}
		}

		public ParameterType ParameterType
		{
			get{ return parameterType;}
		}

		public ParameterTypeExtension ParameterTypeExtension
		{
			get{ return parameterTypeExtension; }
			set{ parameterTypeExtension = value; }
		}

		public Variable Variable
		{
			get{ return variable;}
		}

		public int DisplayOrder
		{
			get{ return displayOrder;}
		}

		#region ---Konstruktoren

		protected Parameter()
		{
		}

		#endregion // Konstruktoren

		#region ---Operations
	
		/// <summary>
		/// Subclasses call this to set the layout, the type and the default. Until it has run,
		/// Mask, Shift and ParameterType keep their zero values.
		/// </summary>
		protected void Initialize(
			UInt32		address,
			AddressAttribute	addressAttribute,
			UInt32		size,
			UInt64		mask,
			byte		shift,
			object		defaultValue,
			ParameterType	parameterType,
			Variable	variable,
            byte        applicationIndex,
			bool		visible,
			int			displayOrder,
			string		nameResourceID,
			string		helpTextResourcID
			)
		{
			this.address          = address;
			this.addressAttribute = addressAttribute;
			this.size             = size;
			this.mask             = mask;
			this.shift            = shift;
			this.defaultValue     = defaultValue;
			this.parameterType    = parameterType;
			this.variable         = variable;
            this.applicationIndex = applicationIndex;
			this.Visible		  = visible;
			this.displayOrder     = displayOrder;
			this.NameResourceID   = nameResourceID;
			this.HelpTextResourceID = helpTextResourcID;
		}

		/// <summary>
		/// setzt den übergebenen Wert unter Verwendung von Mask und Shift
		/// </summary>
		/// <remarks>Achtung der Parameter ParameterValue enthält danach den Wert value entsprechend mask und shift</remarks>
		/// <param name="parameter"></param>
		/// <param name="value"></param>
		public static void SetLongValue(Parameter parameter, Int64 value)
		{
			try
			{
                if (parameter.ParameterType == ParameterType.V_WORD)
				{
                    switch (parameter.Size)
                    {
                        case 1:
                            // Whatever the size, assigning through the long variable value means
                            // ParameterValue always ends up holding a boxed Int64. The shifted
                            // value is first cut to the width given by Size and then masked. For
                            // example, Size 1, Shift 2, Mask 0x3C and value 5 give 0x14.
                            parameter.ParameterValue = value = (byte)((byte)(value << parameter.Shift) & parameter.Mask);
                            break;
                        case 2:
                            parameter.ParameterValue = value = (ushort)((ushort)(value << parameter.Shift) & parameter.Mask);
                            break;
                        case 4:
                            parameter.ParameterValue = value = (uint)((uint)(value << parameter.Shift) & parameter.Mask);
                            break;
                        case 8:
                            parameter.ParameterValue = value = (Int64)((Int64)(value << parameter.Shift) & (Int64)parameter.Mask);
                            break;
                        default:
                            parameter.ParameterValue = value = (Int64)((Int64)(value << parameter.Shift) & (Int64)parameter.Mask);
                            break;
                    }
				}
				else {
					// Every type other than V_WORD, including the V_UWORD default set in
					// InitValue, is shifted and masked in 64 bits without any width cut.
					parameter.ParameterValue = ((Int64)(value << parameter.Shift) & (Int64)parameter.Mask);
				}
			}
			catch (Exception ex)
            {
				System.Diagnostics.Trace.WriteLine(ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Setzt den Wert auf den im Attribut DefaultValue gespeicherten Wert.
		/// </summary>
		protected virtual void InitValue()
		{
			switch (ParameterType)
			{
				case ParameterType.V_MATRIX:
				case ParameterType.V_COL:
				case ParameterType.V_PAGE:
					// These container types carry no value of their own, so a default given for
					// them is treated as a configuration error.
					if (DefaultValue != null)
						throw new InvalidOperationException("{13B34B85-27CC-47ec-9CC0-D41327682250}Default-Values are not supported for parameter type V_MATRIX, V_COL and V_PAGE");
					break;
				case ParameterType.V_WORD:
				case ParameterType.V_UWORD:
					SetLongValue(this, Convert.ToInt64(defaultValue));
					break;
				case ParameterType.V_ENUM:
				case ParameterType.V_BYTE:
				case ParameterType.V_PTR:
					// The default object is stored as it is, without being converted or masked.
					parameterValue = defaultValue;
					break;
				case ParameterType.V_STR:
				case ParameterType.V_FUNCTIONLINK:
					parameterValue = GetDefaultStringValue();
					break;
				case ParameterType.V_ARRAYOFDYN:
					parameterValue = defaultValue;
					break;
				case ParameterType.V_VOID:
					throw new NotImplementedException();
				default:
					throw new InvalidOperationException(String.Format("{{6794D717-F371-4e14-8515-8640A49DBD40}}Setting the default value is not supported for parameter type {0}", ParameterType));
			}
		}

		private string GetDefaultStringValue()
		{
			string			resourceID;

			if (defaultValue == null)
			{
				// Without a default, a fixed resource ID is used, so string parameters always get
				// text from the resource table.
				resourceID = "{C21EFFAB-29DE-41a8-9C47-765D07BA350F}";
			}
			else
			{
				resourceID = (string)defaultValue;
			}

			return PDBStringResources.LoadString(resourceID);
		}

	    #endregion // Operations
		
        private bool IsReferenced
        {
            get {
                if (this.Application == null)
                {
                    return false;
                }
                // The channel's own application is checked, and only a MacroApplication can report
                // internal references.
                MacroApplication m = this.Application.Channel.Application as MacroApplication;
                if (m == null)
                {
                    return false;
                }
                return m.IsReferenced(this);
            }
        }

        public void ResetParameters()
        {
            // A parameter that a macro application references internally keeps its value, and so
            // do all its children.
            if (IsReferenced)
                return;
            foreach (Parameter p in this.Parameters)
            {
                // Children that have children of their own are reset recursively, which includes
                // the referenced check. Leaf children are cleared directly.
                if (p.Parameters.Length > 0)
                {
                    p.ResetParameters();
                }
                else
                {
                    p.ParameterValue = null;
                }
            }
            // Clearing the value last means the next read of ParameterValue derives it from the
            // default again.
            this.ParameterValue = null;
        }
    }
}

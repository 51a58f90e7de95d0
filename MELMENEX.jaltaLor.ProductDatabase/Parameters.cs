using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.ProductDatabase
{
    /// <summary>
    /// A parameter of the product database, with its child parameters (matrix columns and cells).
    /// </summary>
    public class DbParameter : Parameter
    {
        public DbParameter(uint address, uint size, ulong mask, byte shift, object defaultValue, ParameterType parameterType,
            Variable variable, string nameResourceID, params Parameter[] children)
        {
            Initialize(address, AddressAttribute.None, size, mask, shift, defaultValue, parameterType, variable, 0, true, 0, nameResourceID, null);
            parameters = children;
            foreach (Parameter child in children)
            {
                child.ParentParameter = this;
            }
        }

        /// <summary>
        /// Float and timer parameters take their default as it stands; the other kinds are set up
        /// by the base.
        /// </summary>
        protected override void InitValue()
        {
            if (ParameterType == ParameterType.Float || ParameterType == ParameterType.Timer)
            {
                parameterValue = DefaultValue;
            }
            else
            {
                base.InitValue();
            }
        }
    }

    /// <summary>
    /// A free timer: a time stored as a range index (at Shift) and a factor (under Mask).
    /// </summary>
    public class DbFreeTimer : FreeTimer
    {
        public DbFreeTimer(uint address, ulong mask, byte shift, ulong defaultTime, Options ranges,
            ulong minFactor, ulong maxFactor, VariableFreeTimer variable, string nameResourceID)
        {
            Initialize(address, AddressAttribute.None, 2, mask, shift, defaultTime, ParameterType.FreeTimer, variable, 0, true, 0, nameResourceID, null);
            Range = new EnumVariable(ranges);
            Factor = new UnsignedVariable(minFactor, maxFactor, 1);
        }
    }
}

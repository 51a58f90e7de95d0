/*
 * Gives the product database four concrete variable types, one for each variable kind of the
 * product data. Each class adds no fields or members of its own: its one constructor passes its
 * arguments unchanged and in the same order to the Initialize it inherits.
 */
using MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.ProductDatabase
{
    /// <summary>
    /// The product database's variables: ranges and option lists of its parameters.
    /// </summary>
    public class UnsignedVariable : VariableUnSigned
    {
        public UnsignedVariable(ulong min, ulong max, float factor)
        {
            Initialize(min, max, factor);
        }
    }

    public class EnumVariable : VariableEnum
    {
        public EnumVariable(Options options)
        {
            Initialize(options);
        }
    }

    public class FloatVariable : VariableFloat
    {
        public FloatVariable(float min, float max)
        {
            Initialize(min, max);
        }
    }

    public class FreeTimerVariable : VariableFreeTimer
    {
        public FreeTimerVariable(ulong min, ulong max, uint step, string format)
        {
            Initialize(min, max, step, format);
        }
    }
}

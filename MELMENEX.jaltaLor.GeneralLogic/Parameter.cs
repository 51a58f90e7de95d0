/*
 * Wraps each product-database parameter of an application in a typed object and builds that tree
 * through the Create factory: each constructor wraps its children the same way, so the whole
 * subtree exists once the top parameter is made. Values are read by converting the stored raw
 * value. Values are written through SetValue, which stores the value and then calls Changed to
 * report a device change to the project, if there is one. Each subclass overrides a value setter
 * to reject out-of-range input first. The rejection is an ArgumentOutOfRangeException whose
 * message is that subclass's FormatString, so the error shows the allowed range.
 */
using System;
using System.Drawing;
using System.Globalization;
using MELMENEX.jaltaLor.PDBEnums;
using PD = MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// A parameter of a channel's application: an instance of a product database parameter, whose
    /// value it reads and writes. Every change is reported as a change of the device.
    /// </summary>
    public class Parameter : Item
    {
        /// <summary>
        /// The product-database parameter behind this object; every value getter and setter reads
        /// or writes its ParameterValue.
        /// </summary>
        protected readonly PD.Parameter pdParameter;
        private readonly Application application;
        private readonly Parameter[] parameters;

        /// <summary>
        /// Protected, so instances come only from Create or a subclass constructor; Parent is set
        /// before the children are built.
        /// </summary>
        protected Parameter(PD.Parameter pdParameter, Item parent, Application application)
        {
            this.pdParameter = pdParameter;
            this.application = application;
            Parent = parent;
            // One child for each product-database child, in the same order and built recursively
            // through Create, so Parameters[i] always wraps pdParameter.Parameters[i].
            parameters = new Parameter[pdParameter.Parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Create(pdParameter.Parameters[i], this, application);
            }
        }

        /// <summary>
        /// Makes the parameter of the kind its type names.
        /// </summary>
        internal static Parameter Create(PD.Parameter pdParameter, Item parent, Application application)
        {
            // String and Equation share StringParameter; any type not listed falls back to the
            // base class, whose setters store values without any range check.
            switch (pdParameter.ParameterType)
            {
                case ParameterType.Option: return new EnumParameter(pdParameter, parent, application);
                case ParameterType.Symbol: return new SymbolParameter(pdParameter, parent, application);
                case ParameterType.Float: return new FloatParameter(pdParameter, parent, application);
                case ParameterType.Integer: return new SignedParameter(pdParameter, parent, application);
                case ParameterType.Index: return new UnSignedParameter(pdParameter, parent, application);
                case ParameterType.String:
                case ParameterType.Equation: return new StringParameter(pdParameter, parent, application);
                case ParameterType.Timer: return new TimeParameter(pdParameter, parent, application);
                case ParameterType.FreeTimer: return new FreeTimerParameter(pdParameter, parent, application);
                default: return new Parameter(pdParameter, parent, application);
            }
        }

        public override string Name
        {
            get { return pdParameter.Name; }
        }

        public ParameterType ParameterType
        {
            get { return pdParameter.ParameterType; }
        }

        public ParameterTypeExtension ParameterTypeExtension
        {
            get { return pdParameter.ParameterTypeExtension; }
        }

        public override bool Exists
        {
            get { return pdParameter.Exists; }
        }

        public override bool Visible
        {
            get { return pdParameter.Visible; }
        }

        public Application Application
        {
            get { return application; }
        }

        /// <summary>
        /// Reached through the application's channel; Changed uses it, so a null application or
        /// channel makes every reported change throw.
        /// </summary>
        public Device Device
        {
            get { return application.Channel.Device; }
        }

        public bool IsDynamic
        {
            get { return false; }
        }

        public AppType InternalApplicationType
        {
            get { return application.AppType; }
        }

        public Parameter[] Parameters
        {
            get { return parameters; }
        }

        public override Item[] Children()
        {
            return parameters;
        }

        public virtual long Value
        {
            // Convert.ToInt64 turns a null raw value into 0 and parses a string value; a
            // non-numeric string throws.
            get { return Convert.ToInt64(pdParameter.ParameterValue); }
            set { SetValue(value); }
        }

        public virtual string StringValue
        {
            // Invariant culture keeps the decimal separator a point whatever the user's locale.
            get { return Convert.ToString(pdParameter.ParameterValue, CultureInfo.InvariantCulture); }
            set { SetValue(value); }
        }

        public virtual float FloatValue
        {
            get { return Convert.ToSingle(pdParameter.ParameterValue); }
            set { SetValue(value); }
        }

        /// <summary>
        /// What the parameter takes, shown as a hint.
        /// </summary>
        public virtual string FormatString
        {
            get { return Name; }
        }

        /// <summary>
        /// Takes the values of the template's child parameters (a scene or time switch copied onto another).
        /// </summary>
        public void CopyParameterValues(Parameter template)
        {
            // Only the child values are copied, not this parameter's own value; one change is
            // reported for the whole copy.
            PD.Parameter.CopyParameterValues(pdParameter.Parameters, template.pdParameter.Parameters);
            Changed();
        }

        /// <summary>
        /// Sets the parameter and its children back to their defaults.
        /// </summary>
        public void ResetParameters()
        {
            pdParameter.ResetParameters();
            Changed();
        }

        /// <summary>
        /// Stores the object as given (a boxed long, float or string) without conversion; subclass
        /// setters run their checks before reaching here.
        /// </summary>
        protected void SetValue(object value)
        {
            pdParameter.ParameterValue = value;
            Changed();
        }

        protected void Changed()
        {
            // Nothing is reported when the parameter is not in a project; otherwise this parameter
            // is both the event source and its LastValue.
            Project project = Project;
            if (project != null)
                project.DeviceChanged(Device, new ChangeEventDescription(this, ChangeEventSpecifier.Other) { LastValue = this });
        }

        /// <summary>
        /// The format string becomes the exception message, so a rejected value reports the valid
        /// range, for example "[0 ... 10]".
        /// </summary>
        protected static ArgumentOutOfRangeException OutOfRange(object value, string format)
        {
            return new ArgumentOutOfRangeException("value", value, format);
        }
    }

    /// <summary>
    /// A parameter whose value is the index of one of its options.
    /// </summary>
    public class EnumParameter : Parameter
    {
        internal EnumParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        public PD.Options Options
        {
            // Requires the variable to be a VariableEnum; any other variable throws
            // InvalidCastException here.
            get { return ((PD.VariableEnum)pdParameter.Variable).Options; }
        }

        public override long Value
        {
            get { return base.Value; }
            set
            {
                // Valid indexes run from 0 to Count-1: with three options, 0, 1 and 2 pass and 3
                // throws.
                if (value < 0 || value >= Options.Count)
                    throw OutOfRange(value, FormatString);
                base.Value = value;
            }
        }

        public override string StringValue
        {
            // Returns the name of the option at the stored index rather than the raw number.
            get { return Options[(int)Value].Name; }
        }

        public override string[] GetOptionList()
        {
            return Options.ToStringArray();
        }

        public override ushort OptionIndex
        {
            get { return (ushort)Value; }
        }

        public override void AttachOption(ushort index)
        {
            // Goes through the Value setter, so an index beyond the options is rejected there.
            Value = index;
        }

        public override string FormatString
        {
            // Options "Off" and "On" give "Off | On".
            get { return string.Join(" | ", GetOptionList()); }
        }
    }

    /// <summary>
    /// A parameter whose value is the index of one of its symbols.
    /// </summary>
    public class SymbolParameter : EnumParameter
    {
        /// <summary>
        /// Built once on first access and then reused, so the images keep the option names read at
        /// that time.
        /// </summary>
        private Bitmap[] symbols;

        internal SymbolParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        /// <summary>
        /// One image a symbol: a blank placeholder with the symbol's name.
        /// </summary>
        public Bitmap[] Symbols
        {
            get
            {
                if (symbols == null)
                {
                    string[] names = GetOptionList();
                    symbols = new Bitmap[names.Length];
                    for (int i = 0; i < names.Length; i++)
                    {
                        // Each image is 48 by 24 pixels, white, with the name drawn at (2, 4) in
                        // the default font; a name wider than the image is clipped; the Graphics
                        // is disposed after drawing.
                        symbols[i] = new Bitmap(48, 24);
                        using (Graphics g = Graphics.FromImage(symbols[i]))
                        {
                            g.Clear(Color.White);
                            g.DrawString(names[i], SystemFonts.DefaultFont, Brushes.Black, 2, 4);
                        }
                    }
                }
                return symbols;
            }
        }
    }

    /// <summary>
    /// A float within its variable's range.
    /// </summary>
    public class FloatParameter : Parameter
    {
        internal FloatParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        public float Min
        {
            get { return ((PD.VariableFloat)pdParameter.Variable).Min; }
        }

        public float Max
        {
            get { return ((PD.VariableFloat)pdParameter.Variable).Max; }
        }

        public override float FloatValue
        {
            get { return base.FloatValue; }
            set
            {
                // Both bounds are inclusive: with Min 0 and Max 10, both 0 and 10 are accepted.
                if (value < Min || value > Max)
                    throw OutOfRange(value, FormatString);
                base.FloatValue = value;
            }
        }

        public override string StringValue
        {
            get { return FloatValue.ToString(CultureInfo.InvariantCulture); }
        }

        public override long Value
        {
            // The cast truncates toward zero (2.7 reads as 2); the setter widens the long to float
            // and passes it through the FloatValue range check.
            get { return (long)FloatValue; }
            set { FloatValue = value; }
        }

        public override string FormatString
        {
            // Invariant culture, so a range 0.5 to 10 reads "[0.5 ... 10]".
            get { return string.Format(CultureInfo.InvariantCulture, "[{0} ... {1}]", Min, Max); }
        }
    }

    /// <summary>
    /// An integer within its variable's range.
    /// </summary>
    public abstract class NumberParameter : Parameter
    {
        internal NumberParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        public abstract long Min { get; }
        public abstract long Max { get; }

        public override long Value
        {
            get { return base.Value; }
            set
            {
                // Inclusive bounds: with Min 0 and Max 255, 255 is stored and 256 throws.
                if (value < Min || value > Max)
                    throw OutOfRange(value, FormatString);
                base.Value = value;
            }
        }

        public override string FormatString
        {
            // For example, "[0 ... 255]".
            get { return string.Format("[{0} ... {1}]", Min, Max); }
        }
    }

    /// <summary>
    /// A signed integer; its range is a float variable's.
    /// </summary>
    public class SignedParameter : NumberParameter
    {
        internal SignedParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        public override long Min
        {
            // The float bounds are truncated toward zero, so -2.5 becomes -2 and 9.9 becomes 9.
            get { return (long)((PD.VariableFloat)pdParameter.Variable).Min; }
        }

        public override long Max
        {
            get { return (long)((PD.VariableFloat)pdParameter.Variable).Max; }
        }
    }

    /// <summary>
    /// An unsigned integer.
    /// </summary>
    public class UnSignedParameter : NumberParameter
    {
        internal UnSignedParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        public override long Min
        {
            // The unsigned bounds are widened to long, so NumberParameter compares them as signed
            // values.
            get { return (long)((PD.VariableUnSigned)pdParameter.Variable).Min; }
        }

        public override long Max
        {
            get { return (long)((PD.VariableUnSigned)pdParameter.Variable).Max; }
        }
    }

    /// <summary>
    /// A text of at most the characters its image field holds.
    /// </summary>
    public class StringParameter : Parameter
    {
        internal StringParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        public string DefaultStringValue
        {
            get { return Convert.ToString(pdParameter.DefaultValue); }
        }

        /// <summary>
        /// The field holds a two-byte mark and UTF-16 characters before a two-byte end.
        /// </summary>
        public uint MaxCountOfCharacters
        {
            // Size counts bytes: 20 gives (20 - 4) / 2 = 8 characters, an odd 21 also gives 8, and
            // 4 or less gives 0.
            get { return pdParameter.Size > 4 ? (pdParameter.Size - 4) / 2 : 0; }
        }

        public override string StringValue
        {
            get { return base.StringValue; }
            set
            {
                // Null is rejected and an empty string is accepted; Length counts UTF-16 code
                // units, matching two bytes per character.
                if (value == null || value.Length > MaxCountOfCharacters)
                    throw OutOfRange(value, FormatString);
                base.StringValue = value;
            }
        }

        public override string FormatString
        {
            // With room for 8 characters this reads "[0 ... 8]".
            get { return string.Format("[0 ... {0}]", MaxCountOfCharacters); }
        }
    }
}

using System;
using System.Globalization;
using PD = MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// A timer of whole seconds, shown and entered as mm:ss.
    /// </summary>
    public class TimeParameter : Parameter
    {
        internal TimeParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        public override string StringValue
        {
            get { return string.Format("{0:00}:{1:00}", Value / 60, Value % 60); }
            set
            {
                long seconds;
                if (!TryParse(value, out seconds))
                    throw OutOfRange(value, FormatString);
                Value = seconds;
            }
        }

        public bool CheckValue(object value, bool showMessage)
        {
            long seconds;
            return TryParse(Convert.ToString(value), out seconds);
        }

        private static bool TryParse(string text, out long seconds)
        {
            seconds = 0;
            string[] parts = (text == null ? string.Empty : text).Split(':');
            int minutes, secs;
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out minutes) || !int.TryParse(parts[1].Trim(), out secs)
                || minutes < 0 || minutes > 99 || secs < 0 || secs > 59)
                return false;
            seconds = minutes * 60 + secs;
            return true;
        }

        public override string FormatString
        {
            get { return "mm:ss [00:00 ... 99:59]"; }
        }
    }

    /// <summary>
    /// A free timer: a time held as a range (a time base) and a factor of it, so that only the
    /// times the ranges can represent are kept. Shown in the format its variable names:
    /// h = hh:mm, m = mm:ss, u = mm:ss.fff, s = ss.fff, t = milliseconds.
    /// </summary>
    public class FreeTimerParameter : Parameter
    {
        internal FreeTimerParameter(PD.Parameter pdParameter, Item parent, Application application)
            : base(pdParameter, parent, application)
        {
        }

        private PD.FreeTimer Timer
        {
            get { return (PD.FreeTimer)pdParameter; }
        }

        private PD.VariableFreeTimer Variable
        {
            get { return (PD.VariableFreeTimer)pdParameter.Variable; }
        }

        public char FormatType
        {
            get { return Variable.Format[0]; }
        }

        /// <summary>
        /// The time in milliseconds: the factor times the time base of the range.
        /// </summary>
        public ulong Time
        {
            get
            {
                ulong value = (ulong)Value;
                ulong factor = value & pdParameter.Mask;
                int range = (int)(value >> pdParameter.Shift);
                return factor * (ulong)Timer.Range.Options[range].Value;
            }
        }

        public override string StringValue
        {
            get { return Format(Time); }
            set
            {
                ulong time, factor, range;
                if (!TryParse(value, out time) || time < Variable.Min || time > Variable.Max)
                    throw OutOfRange(value, FormatString);
                Timer.CalculateTime(ref time, Timer.Range.Options, Timer.Factor.Min, Timer.Factor.Max, out factor, out range);
                Value = (long)((range << pdParameter.Shift) | (factor & pdParameter.Mask));
            }
        }

        /// <summary>
        /// True when the text is a time in the variable's range that a range and factor can give;
        /// with showMessage a refused time is told with the accepted range.
        /// </summary>
        public bool CheckValue(object value, bool showMessage)
        {
            ulong time, factor, range;
            bool valid = TryParse(Convert.ToString(value), out time) && time >= Variable.Min && time <= Variable.Max;
            try
            {
                if (valid)
                    Timer.CalculateTime(ref time, Timer.Range.Options, Timer.Factor.Min, Timer.Factor.Max, out factor, out range);
            }
            catch (InvalidOperationException)
            {
                valid = false;
            }
            if (!valid && showMessage)
                System.Windows.Forms.MessageBox.Show(FormatString);
            return valid;
        }

        /// <summary>
        /// True when the time entered was rounded to the time now held, which is then shown.
        /// </summary>
        public bool CheckCalculatedValue(object value)
        {
            ulong time;
            return TryParse(Convert.ToString(value), out time) && time != Time;
        }

        private string Format(ulong ms)
        {
            switch (FormatType)
            {
                case 'h': return string.Format("{0:00}:{1:00}", ms / 3600000, ms / 60000 % 60);
                case 'm': return string.Format("{0:00}:{1:00}", ms / 60000, ms / 1000 % 60);
                case 'u': return string.Format("{0:00}:{1:00}.{2:000}", ms / 60000, ms / 1000 % 60, ms % 1000);
                case 's': return string.Format("{0:00}.{1:000}", ms / 1000, ms % 1000);
                default: return ms.ToString(CultureInfo.InvariantCulture);
            }
        }

        private bool TryParse(string text, out ulong ms)
        {
            ms = 0;
            text = text == null ? string.Empty : text.Trim();
            double first, second;
            string[] parts = text.Split(':');
            switch (FormatType)
            {
                case 'h':
                case 'm':
                case 'u':
                    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out first)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out second)
                        || first < 0 || second < 0 || second >= 60)
                        return false;
                    ms = FormatType == 'h' ? (ulong)(first * 3600000 + second * 60000) : (ulong)Math.Round(first * 60000 + second * 1000);
                    return true;
                case 's':
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out first) || first < 0)
                        return false;
                    ms = (ulong)Math.Round(first * 1000);
                    return true;
                default:
                    return ulong.TryParse(text, out ms);
            }
        }

        /// <summary>
        /// The format and the range, its lower end the first time the format shows that is accepted.
        /// </summary>
        public override string FormatString
        {
            get
            {
                ulong step = FormatType == 'h' ? 60000UL : FormatType == 'm' ? 1000UL : 1UL;
                return string.Format("{0} [{1} ... {2}]", FormatType == 'h' ? "hh:mm" : FormatType == 'm' ? "mm:ss" : FormatType == 'u' ? "mm:ss.fff" : FormatType == 's' ? "ss.fff" : "ms",
                    Format((Variable.Min + step - 1) / step * step), Format(Variable.Max));
            }
        }
    }
}

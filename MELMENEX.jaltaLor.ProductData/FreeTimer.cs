/*
 * Models a time parameter that is stored as a range index and a factor, where the time equals the
 * factor multiplied by the value of the chosen range option. InitValue encodes DefaultValue
 * through CalculateTime and packs the range above Shift and the factor under Mask. NextStep and
 * PreviousStep move a time by the step of the VariableFreeTimer and re-round it with CalculateTime
 * until the representable time actually changes. Factor and Range must be assigned before the
 * value is first read.
 */
using System;

namespace MELMENEX.jaltaLor.ProductData
{
	/// <summary>
	/// Implementierung für Zeiteinstellungen von freien Zeiten.
	/// Der Wert kann bis zur Maximum geshiftet werden. 
	/// Der Wert in der Variablen Mask wird als Faktor berechnet.
	/// </summary>
	public abstract class FreeTimer : Parameter
	{
		VariableUnSigned		factor;
		VariableEnum			range;

		public FreeTimer()
			:base()
		{
		}

		public VariableUnSigned Factor
		{
			get{ return factor;}
			set{ factor = value;}
		}

		public VariableEnum Range
		{
			get{ return range;}
			set{ range = value;}
		}

		protected override void InitValue()
		{
			UInt64		initValue;
			UInt64		tmpFactor;
			UInt64		tmpRange;

			initValue = Convert.ToUInt64(DefaultValue);

			CalculateTime(ref initValue, Range.Options, Factor.Min, Factor.Max, out tmpFactor,out tmpRange);

			// The range index goes into the bits from Shift upward and the factor into the masked
			// low bits. For example, with Shift 12, Mask 0x0FFF, range 1 and factor 100, the
			// result is 0x1064.
			ParameterValue = (ushort)(tmpRange << Shift) | (ushort)(tmpFactor & Mask);
		}

		/// <summary>
		/// Berechnet die Bits, die die Zeiten repräsentieren
		/// </summary>
		/// <param name="timeValue">Zeitwert der einzustellenden Zeit</param>
		/// <param name="options">Optionen für die mögliche Auswahl der Base</param>
		/// <param name="factor">Zurückgegebener Faktor für die Base-Option</param>
		/// <param name="range">zurückgegebene Base-Option</param>
		/// <param name="minFactor">kleinster zulässiger Factor</param>
		/// <param name="maxFactor">größter zulässiger Factor</param>
		public void CalculateTime(
			ref UInt64		timeValue,
			Options			options,
			UInt64			minFactor,
			UInt64			maxFactor,
			out UInt64		factor,
			out UInt64		range
			)
		{
			Option		bestOption;
			UInt64		loopFactor;

			if (options.Count == 0)
			{
				throw new ArgumentException("Zweite Parameter vom Typ OptionStruct: Der Parameter enthält keine Zeitoptionen.");
			}

			if (minFactor > maxFactor)
			{
				throw new ArgumentException("Inkonsistente Parameterwerte: minFactor > maxFactor.");
			}

			factor = 0;
			range  = 0;
			bestOption = null;

			// A zero time returns range 0 and factor 0 without looking at the options.
			if (timeValue == 0)
				return;

			for (int iCase = 0; iCase < options.Count; iCase++)
			{
				Option		option = options[iCase];
	
				if (option.Value != 0)
				{
					loopFactor = timeValue / (UInt64)option.Value;

					// Picks the option whose factor is the largest one that still fits between
					// minFactor and maxFactor, which means the option with the finest resolution.
					// Because the test uses >=, a later option with an equal factor wins. For
					// example, time 1000, option values 1, 10 and 100, and factor limits 0..255:
					// 1000 is too large, 100 is chosen at range 1, and 10 loses to it.
					if ((loopFactor >= factor) && (loopFactor >= minFactor) && (loopFactor <= maxFactor))
					{
						factor     = loopFactor;
						range      = (UInt64)iCase;
						bestOption = option;
					}
				}
			}

			if (bestOption == null)
			{
				throw new InvalidOperationException(String.Format(PDBStringResources.LoadString("{EA1A173C-8E61-432d-BA9B-E34FB50F503E}"), timeValue));
			}

			// Rounds the caller's time down to the nearest value the encoding can represent. In
			// the example above, 1005 would come back as 1000.
			timeValue = (ulong)(factor * (ulong)bestOption.Value);
		}

		public void NextStep(
			ref UInt64		timeValue,
			out UInt64		deltaTimeValue,
			Options			options,
			UInt64			minFactor,
			UInt64			maxFactor,
			out UInt64		factor,
			out UInt64		range
			)
		{
			// The Variable must be a VariableFreeTimer, otherwise the cast throws
			// InvalidCastException.
			UInt64 step = ((VariableFreeTimer)Variable).Step;
			UInt64 min  = ((VariableFreeTimer)Variable).Min;
			UInt64 max  = ((VariableFreeTimer)Variable).Max;
			UInt64 tmpTimeValue = 0;

			UInt64 actualTime    = timeValue;

			factor = 0;
			range  = 0;
			deltaTimeValue = 0;

			if (options.Count == 0)
			{
				throw new ArgumentException("Zweite Parameter vom Typ OptionStruct: Der Parameter enthält keine Zeitoptionen.");
			}

			if (minFactor > maxFactor)
			{
				throw new ArgumentException("Inkonsistente Parameterwerte: minFactor > maxFactor.");
			}

			do
			{
				timeValue = timeValue + step;

				// Reaching max, or staying at or below min, returns with the time already
				// increased. Factor and range then hold the values from the previous pass, or 0 on
				// the first pass.
				if (timeValue >= max)
					return;

				if (timeValue <= min)
					return;

				tmpTimeValue = timeValue;

				CalculateTime(ref timeValue, options, minFactor, maxFactor, out factor, out range);

				deltaTimeValue = timeValue - actualTime;

				// If rounding has brought the time back to where it started, the unrounded value
				// is restored, so the next pass adds another step from there instead of repeating
				// the same one.
				if (deltaTimeValue == 0)
				{
					timeValue = tmpTimeValue;
				}
			} while (deltaTimeValue <= 0);
		}

		public void PreviousStep(
			ref UInt64		timeValue,
			out UInt64		deltaTimeValue,
			Options			options,
			UInt64			minFactor,
			UInt64			maxFactor,
			out UInt64		factor,
			out UInt64		range
			)
		{
			UInt64 step = ((VariableFreeTimer)Variable).Step;
			UInt64 min  = ((VariableFreeTimer)Variable).Min;
			UInt64 max  =  ((VariableFreeTimer)Variable).Max;
			UInt64 tmpTimeValue = 0;

			UInt64 actualTime    = timeValue;

			factor = 0;
			range  = 0;
			deltaTimeValue = 0;

			if (options.Count == 0)
			{
				throw new ArgumentException("Zweite Parameter vom Typ OptionStruct: Der Parameter enthält keine Zeitoptionen.");
			}

			if (minFactor > maxFactor)
			{
				throw new ArgumentException("Inkonsistente Parameterwerte: minFactor > maxFactor.");
			}

			do
			{
				// Unsigned arithmetic: a time below one step cannot step down without wrapping
				// below zero, so it is left as it is, as at the bounds.
				if(step > timeValue)
					return;
				else
					timeValue = timeValue - step;

				// Each bound check adds the step back, so on these early exits the caller's time
				// is left unchanged.
				if (timeValue >= max)
				{
					timeValue = timeValue + step;
					return;
				}

				if (timeValue <= min)
				{
					timeValue = timeValue + step;
					return;
				}

				if (timeValue < step)
				{
					timeValue = timeValue + step;
					return;
				}

				tmpTimeValue = timeValue;

				CalculateTime(ref timeValue, options, minFactor, maxFactor, out factor, out range);

				// CalculateTime rounds down, so a rounded value below the starting time counts as
				// a real step backwards.
				deltaTimeValue = actualTime - timeValue;

				if (deltaTimeValue == 0)
				{
					// As in NextStep, a pass that rounds back to the starting time keeps the
					// unrounded value, so the next pass steps down further.
					timeValue = tmpTimeValue;
				}
			} while (deltaTimeValue <= 0);
		}
	}
}

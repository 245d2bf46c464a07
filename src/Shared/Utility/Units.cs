/*
 * Keeps lengths, areas, volumes and masses as doubles in one metric base unit each: mm, mm², mm³
 * and kg. Each constructor takes a UnitSystem and multiplies imperial input by an inch or pound
 * factor. Length also parses and formats text in millimetres or in feet and inches, and it
 * converts implicitly to and from double as millimetres. Area, Volume and Mass convert from double
 * only explicitly. Mass compares exactly on its kilograms.
 */
using System;
using System.Globalization;

namespace TALLENEX.Shared.Utility
{
    /// <summary>
    /// How lengths are shown and parsed.
    /// </summary>
    public enum UnitsOfMeasurement { Imperial, Metric, FractionalFeetInches }

    /// <summary>
    /// How masses are shown.
    /// </summary>
    public enum UnitsOfMass { Imperial, Metric }

    /// <summary>
    /// The unit system of a value passed to a quantity's constructor: millimetres and kilograms, or inches and pounds.
    /// </summary>
    public enum UnitSystem { Metric, Imperial }

    /// <summary>
    /// A length, held in millimetres. A double converts to and from it as millimetres.
    /// </summary>
    [Serializable]
    public struct Length
    {
        public const double MillimetersPerInch = 25.4;

        /// <summary>
        /// This is default(Length), zero millimetres. TryParse starts from it, so a failed imperial
        /// parse leaves the value at zero.
        /// </summary>
        public static readonly Length Zero = new Length();

        public Length(double value, UnitSystem units) : this()
        {
            // Imperial input is in inches, so 10 becomes 254 mm.
            Millimeters = units == UnitSystem.Metric ? value : value * MillimetersPerInch;
        }

        public double Millimeters { get; set; }

        public double TotalInches
        {
            get { return Millimeters / MillimetersPerInch; }
            set { Millimeters = value * MillimetersPerInch; }
        }

        public double TotalFeet
        {
            get { return TotalInches / 12.0; }
            set { TotalInches = value * 12.0; }
        }

        /// <summary>
        /// Metric text is millimetres; imperial text is feet and inches, e.g. 2'-3 1/2" or 3/8"
        /// (a bare number is inches).
        /// </summary>
        public static bool TryParse(string s, UnitsOfMeasurement units, out Length value)
        {
            // A failed metric parse also gives zero, because double.TryParse sets number to 0 when
            // it fails.
            value = Zero;
            double number;
            if (units == UnitsOfMeasurement.Metric)
            {
                bool parsed = double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                value.Millimeters = number;
                return parsed;
            }

            double inches = 0.0;
            // All trailing inch marks are removed before splitting on the foot mark. For example,
            // 2'-3 1/2" gives the parts "2" and "-3 1/2". Text with two or more foot marks is
            // rejected.
            string[] feetAndInches = s.Trim().TrimEnd('"').Split('\'');
            if (feetAndInches.Length > 2)
            {
                return false;
            }
            for (int part = 0; part < feetAndInches.Length; ++part)
            {
                // Every part except the last counts as feet (×12), and the last part counts as
                // inches. Text with no foot mark is read entirely as inches, and 2' alone gives 24
                // inches.
                double scale = part < feetAndInches.Length - 1 ? 12.0 : 1.0;
                // A hyphen separates tokens just as a space does, and the tokens in a part are
                // summed: "-3 1/2" gives 3 + 0.5.
                foreach (string token in feetAndInches[part].Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A token is a plain number or a numerator/denominator pair; a token with more
                    // than one slash fails.
                    string[] fraction = token.Split('/');
                    double denominator = 1.0;
                    if (!double.TryParse(fraction[0], NumberStyles.Float, CultureInfo.InvariantCulture, out number) ||
                        (fraction.Length == 2 && !double.TryParse(fraction[1], NumberStyles.Float, CultureInfo.InvariantCulture, out denominator)) ||
                        fraction.Length > 2)
                    {
                        return false;
                    }
                    // Trace of 2'-3 1/2": 2×12 + 3 + 1/2 = 27.5 inches, which is stored as 698.5
                    // mm.
                    inches += number / denominator * scale;
                }
            }
            value.TotalInches = inches;
            return true;
        }

        /// <summary>
        /// Metric: whole millimetres. Imperial: inches rounded to 1/denominator, e.g. 5 3/8".
        /// </summary>
        public string ToString(UnitsOfMeasurement units, int denominator)
        {
            if (units == UnitsOfMeasurement.Metric)
            {
                // The unit letter 'M' is stripped, and the format "0" rounds to whole millimetres.
                return ToString("M0", CultureInfo.InvariantCulture);
            }
            // The length is rounded to whole steps of 1/denominator. For example, 5.37 inches with
            // denominator 8 gives 42.96, which rounds to 43 parts: whole 5, rest 3, so the result
            // is 5 3/8".
            long parts = (long)Math.Round(TotalInches * denominator);
            // Integer division truncates toward zero and the rest is taken as an absolute value.
            // For example, -2.5 inches with denominator 2 gives -5 parts, so whole is -2, rest is
            // 1, and the result is -2 1/2".
            long whole = parts / denominator, rest = Math.Abs(parts % denominator);
            long common = rest;
            // Euclid's algorithm leaves common equal to gcd(rest, denominator). For rest 4 and
            // denominator 8 it yields 4, which reduces 4/8 to 1/2.
            for (long d = denominator; d != 0; )
            {
                long t = common % d;
                common = d;
                d = t;
            }
            string fraction = rest == 0 ? "" : (rest / common) + "/" + (denominator / common);
            // Below one inch, whole is 0 and so carries no sign. The minus sign is therefore taken
            // from parts instead, giving for example -3/8".
            if (whole == 0 && rest != 0)
            {
                return (parts < 0 ? "-" : "") + fraction + "\"";
            }
            // Trim removes the space left when there is no fraction, so 5 inches prints as 5" and
            // zero prints as 0".
            return (whole + " " + fraction).Trim() + "\"";
        }

        /// <summary>
        /// The format is a unit letter ('M' for millimetres) followed by a numeric format, e.g. "M#0".
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            // The first character is dropped without being checked. The format must therefore be
            // at least one character long, or Substring throws.
            return Millimeters.ToString(format.Substring(1), provider);
        }

        public override string ToString()
        {
            return ToString("M0.##", CultureInfo.InvariantCulture) + " mm";
        }

        /// <summary>
        /// Because the conversion is implicit, any double used where a Length is expected is
        /// silently read as millimetres.
        /// </summary>
        public static implicit operator Length(double d)
        {
            return new Length(d, UnitSystem.Metric);
        }

        public static implicit operator double(Length l)
        {
            return l.Millimeters;
        }
    }

    /// <summary>
    /// An area, held in square millimetres.
    /// </summary>
    [Serializable]
    public struct Area
    {
        public Area(double value, UnitSystem units) : this()
        {
            // One square inch is 25.4² = 645.16 mm².
            MillimetersSquared = units == UnitSystem.Metric ? value : value * Length.MillimetersPerInch * Length.MillimetersPerInch;
        }

        public double MillimetersSquared { get; set; }

        public double TotalInchesSquared
        {
            get { return MillimetersSquared / (Length.MillimetersPerInch * Length.MillimetersPerInch); }
            set { MillimetersSquared = value * Length.MillimetersPerInch * Length.MillimetersPerInch; }
        }

        public static explicit operator Area(double d)
        {
            return new Area(d, UnitSystem.Metric);
        }
        public override string ToString()
        {
            return MillimetersSquared.ToString("0.##", CultureInfo.InvariantCulture) + " mm²";
        }
    }

    /// <summary>
    /// A volume, held in cubic millimetres.
    /// </summary>
    [Serializable]
    public struct Volume
    {
        public Volume(double value, UnitSystem units) : this()
        {
            // One cubic inch is 25.4³ ≈ 16387.064 mm³.
            MillimetersCubed = units == UnitSystem.Metric ? value : value * Math.Pow(Length.MillimetersPerInch, 3);
        }

        public double MillimetersCubed { get; set; }

        public static explicit operator Volume(double d)
        {
            return new Volume(d, UnitSystem.Metric);
        }
        public override string ToString()
        {
            return MillimetersCubed.ToString("0.##", CultureInfo.InvariantCulture) + " mm³";
        }
    }

    /// <summary>
    /// A mass, held in kilograms. Zero means no value.
    /// </summary>
    [Serializable]
    public struct Mass
    {
        public const double KilogramsPerPound = 0.45359237;

        public Mass(double value, UnitSystem units) : this()
        {
            Kilograms = units == UnitSystem.Metric ? value : value * KilogramsPerPound;
        }

        public double Kilograms { get; set; }

        public double Pounds
        {
            get { return Kilograms / KilogramsPerPound; }
            set { Kilograms = value * KilogramsPerPound; }
        }

        /// <summary>
        /// Reads kilograms; null or empty text gives zero (no value).
        /// </summary>
        public static Mass Parse(string s)
        {
            // Non-empty text must be an invariant-culture number, or double.Parse throws a
            // FormatException.
            return string.IsNullOrEmpty(s) ? new Mass() : (Mass)double.Parse(s, CultureInfo.InvariantCulture);
        }

        public static explicit operator Mass(double d)
        {
            return new Mass(d, UnitSystem.Metric);
        }

        public override string ToString()
        {
            return Kilograms.ToString("0.##", CultureInfo.InvariantCulture) + " kg";
        }

        /// <summary>
        /// The comparison is exact, with no tolerance, unlike the == of Vector3.
        /// </summary>
        public static bool operator ==(Mass a, Mass b)
        {
            return a.Kilograms == b.Kilograms;
        }

        public static bool operator !=(Mass a, Mass b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Mass && (Mass)o == this;
        }

        public override int GetHashCode()
        {
            // The hash is taken from the same Kilograms value that == compares.
            return Kilograms.GetHashCode();
        }
    }
}

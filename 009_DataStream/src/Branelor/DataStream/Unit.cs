/*
 * A unit pairs a unit kind with a power-of-ten exponent, so a value of 5 with exponent 3 means 5
 * times 10^3 of that kind. Both parts are mutable properties. Equality, hashing and the ==
 * operator all compare exactly these two parts, so two separate instances with the same kind and
 * exponent count as the same unit.
 */
namespace Branelor.DataStream
{
    public class Unit
    {
        /// <summary>
        /// Type
        /// </summary>
        private Branelor.DataStream.enUnit type;

        /// <summary>
        /// Type and Exponent both feed GetHashCode, so changing either while the unit is a key in a
        /// hash-based collection leaves it filed under its old hash.
        /// </summary>
        public Branelor.DataStream.enUnit Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// exponent
        /// </summary>
        private int exponent;

        public int Exponent
        {
            get { return exponent; }
            set { exponent = value; }
        }

        public Unit(
            Branelor.DataStream.enUnit type,
            int exponent)
        {
            Type = type;
            Exponent = exponent;
        }

        // copy constructor

        public Unit(Unit unit)
        {
            // A null argument throws here, when its Type is read.
            Type = unit.Type;
            Exponent = unit.Exponent;
        }

        // default constructor

        public Unit()
        {
            Type = Branelor.DataStream.enUnit.NoUnit;
            Exponent = 0;
        }

        public override string ToString()
        {
            string prefix;

            // Exponents without a case, such as 2 or 9, fall to the default and get no prefix, so
            // the text alone cannot tell them from exponent 0.
            switch (Exponent)
            {
                case -12:
                    prefix = "p";
                    break;
                case -9:
                    prefix = "n";
                    break;
                case -6:
                    prefix = "";
                    break;
                case -3:
                    prefix = "u";
                    break;
                case 0:
                    prefix = "";
                    break;
                case 3:
                    prefix = "k";
                    break;
                case 6:
                    prefix = "M";
                    break;
                default:
                    prefix = "";
                    break;

            }

            // The enum value is written by its name, so kind NoUnit with exponent 3 gives
            // "kNoUnit".
            return prefix + Type;
        }

        public override bool Equals(object obj)
        {
            // Try to convert to a Unit
            Unit unit = obj as Unit;

            if (unit == null)
            {
                return false;
            }

            if (Type != unit.Type)
            {
                return false;
            }

            return Exponent == unit.Exponent;
        }

        public bool Equals(Unit unit)
        {
            if (unit == null)
            {
                return false;
            }

            if (Type != unit.Type)
            {
                return false;
            }

            return Exponent == unit.Exponent;
        }

        public override int GetHashCode()
        {
            // Equal units have equal kind and exponent, so they always get the same hash;
            // different units may still share a hash.
            return Type.GetHashCode() ^ Exponent;
        }

        /// <summary>
        /// ReferenceEquals is used for the null checks because writing unit1 == null here would
        /// call this operator again and recurse without end.
        /// </summary>
        public static bool operator ==(Unit unit1, Unit unit2)
        {
            // Check for null on left side.
            if (ReferenceEquals(unit1, null))
            {
                if (ReferenceEquals(unit2, null))
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }

            // Only the right side is null.
            if (ReferenceEquals(unit2, null))
            {
                return false;
            }

            if (unit1.Type != unit2.Type)
            {
                return false;
            }

            return unit1.Exponent == unit2.Exponent;
        }

        public static bool operator !=(Unit unit1, Unit unit2)
        {
            return !(unit1 == unit2);
        }
    }
}

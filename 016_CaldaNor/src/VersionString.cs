/*
 * Represents a four-part program version whose last part may be text, built from its parts or
 * parsed from a dotted string. TryParse reports failure through a ResultTuple instead of throwing,
 * and Parse turns that failure message into a FormatException. Ordering compares the numeric parts
 * first, then the revision, and the comparison operators delegate to CompareTo.
 */
using System;

namespace CaldaNor
{
    /// <summary>
    /// Program version "major.minor.build.revision"; the revision may be text ("1.2.3.beta").
    /// </summary>
    public class VersionString : IComparable<VersionString>
    {
        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Build { get; private set; }

        public string Revision { get; private set; }

        public VersionString(int major, int minor, int build, string revision)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
        }

        public static VersionString Parse(string text)
        {
            VersionString version;
            ResultTuple result = TryParse(text, out version);
            if (!result.IsOK())
            {
                throw new FormatException(result.Message);
            }
            return version;
        }

        /// <summary>
        /// Reads "major.minor.build[.revision]"; a missing revision is "0".
        /// </summary>
        public static ResultTuple TryParse(string text, out VersionString version)
        {
            version = null;
            // Splitting into at most four parts keeps any further dots inside the revision, so
            // "1.2.3.beta.1" gives revision "beta.1"; null input is treated as empty.
            string[] parts = (text ?? string.Empty).Trim().Split(new[] { '.' }, 4);
            int major, minor, build;
            // Fewer than three parts, or a non-integer in any of the first three, fails; "1.2" and
            // "1.x.3" both fail.
            if (parts.Length < 3 || !int.TryParse(parts[0], out major) || !int.TryParse(parts[1], out minor) || !int.TryParse(parts[2], out build))
            {
                return ResultTuple.CreateFailTuple("Cannot parse version '" + text + "': expected major.minor.build[.revision].");
            }
            version = new VersionString(major, minor, build, parts.Length == 4 ? parts[3] : "0");
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Compares major, minor and build, then the revision: as numbers when both are numbers, else as text.
        /// </summary>
        public int CompareTo(VersionString other)
        {
            // A null other sorts before this instance.
            if (ReferenceEquals(other, null))
            {
                return 1;
            }
            int result = Major.CompareTo(other.Major);
            if (result == 0)
            {
                result = Minor.CompareTo(other.Minor);
            }
            if (result == 0)
            {
                result = Build.CompareTo(other.Build);
            }
            if (result == 0)
            {
                long revision, otherRevision;
                // Numeric revisions compare by value, so "10" sorts after "9"; if either is not a
                // number, both are compared ordinally, so "10" sorts before "beta".
                result = long.TryParse(Revision, out revision) && long.TryParse(other.Revision, out otherRevision)
                    ? revision.CompareTo(otherRevision)
                    : string.CompareOrdinal(Revision, other.Revision);
            }
            return result;
        }

        public static bool operator >(VersionString left, VersionString right)
        {
            // The left operand must not be null, since CompareTo is called on it.
            return left.CompareTo(right) > 0;
        }

        public static bool operator <(VersionString left, VersionString right)
        {
            return left.CompareTo(right) < 0;
        }

        public override string ToString()
        {
            return Major + "." + Minor + "." + Build + "." + Revision;
        }
    }
}

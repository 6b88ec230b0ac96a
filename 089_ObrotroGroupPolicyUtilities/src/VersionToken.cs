/*
 * Holds four 128-bit sets (scope, version, read access and write access) and compares tokens by
 * whether their sets share a set bit. Match needs an overlap in both the version and scope sets,
 * while CanRead and CanWrite each need an overlap in their own set. Equality, hashing and the |
 * and & operators consider only the scope and version bits. Tokens built by | and & start with
 * empty read and write sets.
 */
using System.Collections;

namespace Obrotro.GroupPolicy.Utilities
{
    public class VersionToken
    {
        /// <summary>
        /// Fixed width of every bit set; the constructors and all the loops depend on it.
        /// </summary>
        public const int MaxNumberOfVersions = 128;

        internal readonly BitArray ScopeStorage;
        internal readonly BitArray VersionStorage;
        internal BitArray WriteAccessStorage;
        internal BitArray ReadAccessStorage;

        public VersionToken()
        {
            this.ReadAccessStorage = new BitArray(MaxNumberOfVersions);
            this.WriteAccessStorage = new BitArray(MaxNumberOfVersions);
            this.ScopeStorage = new BitArray(MaxNumberOfVersions);
            this.VersionStorage = new BitArray(MaxNumberOfVersions);
        }

        /// <summary>
        /// Copies the first 128 entries of each array, so both arrays need at least that many
        /// elements or an IndexOutOfRangeException is thrown. Read and write access stay all false
        /// from the chained constructor.
        /// </summary>
        public VersionToken(bool[] scope, bool[] version) : this()
        {
            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                this.ScopeStorage[i] = scope[i];
                this.VersionStorage[i] = version[i];
            }
        }

        /// <summary>
        /// True only when some index is set in both version sets and some index, possibly a
        /// different one, is set in both scope sets. For example, versions overlapping at bit 3 and
        /// scopes at bit 7 match, but a token with no scope bits never matches.
        /// </summary>
        public bool Match(VersionToken right)
        {
            bool versionMatch = false;
            bool scopeMatch = false;

            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                if (this.VersionStorage[i] && right.VersionStorage[i])
                {
                    versionMatch = true;
                    break;
                }
            }

            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                if (this.ScopeStorage[i] && right.ScopeStorage[i])
                {
                    scopeMatch = true;
                    break;
                }
            }
            
            return (versionMatch && scopeMatch);
        }

        public bool CanRead(VersionToken right)
        {
            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                if (this.ReadAccessStorage[i] && right.ReadAccessStorage[i])
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanWrite(VersionToken right)
        {
            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                if (this.WriteAccessStorage[i] && right.WriteAccessStorage[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets every scope and version bit, so Match succeeds against any token that has at least
        /// one scope bit and one version bit. The access sets are left untouched.
        /// </summary>
        public void EnableAll()
        {
            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                this.ScopeStorage[i] = true;
                this.VersionStorage[i] = true;
            }
        }

        public override bool Equals(object obj)
        {
            // A null argument or a non-VersionToken argument returns false before the operator
            // runs.
            return (obj is VersionToken) && this == (VersionToken) obj;
        }

        /// <summary>
        /// Compares the scope and version bits one by one as nullable bools. Two null tokens are
        /// equal, while a null token and a non-null token differ, because null never equals a
        /// stored true or false.
        /// </summary>
        public static bool operator ==(VersionToken left, VersionToken right)
        {
            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                if ((left?.ScopeStorage[i] != right?.ScopeStorage[i])
                    ||
                    (left?.VersionStorage[i] != right?.VersionStorage[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool operator !=(VersionToken left, VersionToken right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Hashes the scope and version bits, so tokens that compare equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                hash = unchecked(hash * 31 + (this.ScopeStorage[i] ? 1 : 0));
                hash = unchecked(hash * 31 + (this.VersionStorage[i] ? 1 : 0));
            }

            return hash;
        }

        /// <summary>
        /// Builds the union bit by bit into fresh arrays, so neither operand is changed.
        /// </summary>
        public static VersionToken operator |(VersionToken left, VersionToken right)
        {
            bool[] scope = new bool[MaxNumberOfVersions];
            bool[] version = new bool[MaxNumberOfVersions];

            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                scope[i] = left.ScopeStorage[i] | right.ScopeStorage[i];
                version[i] = left.VersionStorage[i] | right.VersionStorage[i];
            }

            return new VersionToken(scope, version);
        }

        public static VersionToken operator &(VersionToken left, VersionToken right)
        {
            bool[] scope = new bool[MaxNumberOfVersions];
            bool[] version = new bool[MaxNumberOfVersions];

            for (int i = 0; i < MaxNumberOfVersions; i++)
            {
                scope[i] = left.ScopeStorage[i] & right.ScopeStorage[i];
                version[i] = left.VersionStorage[i] & right.VersionStorage[i];
            }

            return new VersionToken(scope, version);
        }

        public VersionToken BitwiseOr(VersionToken right)
        {
            return this | right;
        }

        public VersionToken BitwiseAnd(VersionToken right)
        {
            return this & right;
        }

        public override string ToString()
        {
            return $" Version Storage: {this.VersionStorage} | Scope Storage: {this.ScopeStorage}";
        }
    }
}

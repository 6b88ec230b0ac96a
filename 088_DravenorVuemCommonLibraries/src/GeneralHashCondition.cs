/*
 * Matches a file when its hash equals any hash in the list. Two conditions count as the same when
 * they hold the same hashes in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    ///   Hash condition
    /// </summary>
    [Serializable]
    [DataContract]
    public class GeneralHashCondition : GeneralConditionBase
    {
        public GeneralHashCondition()
            : base()
        {
            // Starts with an empty list, so callers can add to Hashes straight after construction.
            this.Hashes = new List<GeneralFileHash>();
        }

        [DataMember]
        public List<GeneralFileHash> Hashes { get; set; }

        public override bool IsValid
        {
            get
            {
                return Hashes.HasItems();
            }
        }

        public override string ConditionName
        {
            get
            {
                // A name comes only from a single hash's source file; with none or several hashes
                // it is empty.
                if (Hashes.Count == 1)
                {
                    return Hashes[0].SourceFileName;
                }

                return string.Empty;
            }
        }

        public override string ConditionTypeName
        {
            get
            {
                return Constants.HashConditionTypeName;
            }
        }

        public override GeneralConditionType ConditionType
        {
            get
            {
                return GeneralConditionType.Hash;
            }
        }

        public override int CompareTo(GeneralConditionBase other)
        {
            var lcHash = other as GeneralHashCondition;
            if (lcHash == null)
            {
                return 1;
            }

            if (this == lcHash)
            {
                return 0;
            }

            if (this.Hashes.Count != lcHash.Hashes.Count)
            {
                return 1;
            }

            // The comparison only reports equal (0) or not equal (1), never a negative value.
            // Example: {A,B} against {B,A} finds each hash and returns 0. The check runs from this
            // side only, so {A,A} against {A,B} also gives 0.
            foreach (var item in Hashes)
            {
                if (!lcHash.Hashes.Any(_ => item.CompareTo(_) == 0))
                {
                    return 1;
                }
            }

            return 0;
        }

        public override int MatchFile(GeneralFileMatchInfo fi)
        {
            foreach (var hash in this.Hashes)
            {
                // A null file hash compares as 1 in GeneralFileHash.CompareTo, so it never
                // matches; an empty list returns 1.
                if (hash.CompareTo(fi.Hash) == 0)
                {
                    return 0;
                }
            }

            return 1;
        }
    }
}

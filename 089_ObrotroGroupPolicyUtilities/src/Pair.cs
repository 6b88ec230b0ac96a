/*
 * Immutable value pair whose equality compares both members with their types' default equality
 * comparers. It has matching == and != operators and a hash built from both members' hashes.
 */
using System;
using System.Collections.Generic;

namespace Obrotro.GroupPolicy.Utilities
{
    public struct Pair<TFirst,TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; }

        public TSecond Second { get; }

        public override bool Equals(object obj)
        {
            if (obj is Pair<TFirst, TSecond>)
            {
                var pair = (Pair<TFirst, TSecond>) obj;
                return this.Equals(pair);
            }

            return false;
        }

        public bool Equals(Pair<TFirst, TSecond> pair)
        {
            return EqualityComparer<TFirst>.Default.Equals(First, pair.First) && EqualityComparer<TSecond>.Default.Equals(Second, pair.Second);
        }

        public override int GetHashCode()
        {
            // XOR combines the two hashes, so a pair whose members hash alike gets 0, and with
            // equal types (a, b) and (b, a) hash the same. Equals still tells such pairs apart.
            return EqualityComparer<TFirst>.Default.GetHashCode(First) ^ EqualityComparer<TSecond>.Default.GetHashCode(Second);
        }

        public static bool operator ==(Pair<TFirst, TSecond> left, Pair<TFirst, TSecond> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Pair<TFirst, TSecond> left, Pair<TFirst, TSecond> right)
        {
            return !left.Equals(right);
        }
    }
}

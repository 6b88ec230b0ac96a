/*
 * Stores two values fixed at construction and compares instances by those values, so equal duos
 * hash alike and can key a dictionary.
 */
#pragma warning disable
using System;

internal sealed class Duo<T0, T1>
{
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T0 first;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T1 second;
  [System.Diagnostics.DebuggerHidden]
  public Duo(T0 first, T1 second)
  {
    this.first = first;
    this.second = second;
  }

  public T0 First() => this.first;

  public T1 Second() => this.second;

  [System.Diagnostics.DebuggerHidden]
  public override bool Equals(object obj)
  {
    // The class is sealed, so this cast is null for any other type, even a Pair holding the same
    // values, and such objects never compare equal.
    Duo<T0, T1> other = obj as Duo<T0, T1>;
    return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
  }

  [System.Diagnostics.DebuggerHidden]
  public override int GetHashCode() => (531256742 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);

  [System.Diagnostics.DebuggerHidden]
  public override string ToString() => string.Format((IFormatProvider) null, "('{0}', '{1}')", Convert.ToString(this.first), Convert.ToString(this.second));
}

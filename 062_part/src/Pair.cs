/*
 * Keeps a read-only pair of values with value semantics: Equals and GetHashCode both draw on the
 * two fields, so equal instances land in one hash bucket.
 */
#pragma warning disable
using System;

internal sealed class Pair<T0, T1>
{
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T0 first;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T1 second;
  [System.Diagnostics.DebuggerHidden]
  public Pair(T0 first, T1 second)
  {
    this.first = first;
    this.second = second;
  }

  public T0 First() => this.first;

  public T1 Second() => this.second;

  [System.Diagnostics.DebuggerHidden]
  public override bool Equals(object obj)
  {
    Pair<T0, T1> other = obj as Pair<T0, T1>;
    // EqualityComparer.Default handles null fields, so two pairs holding null in the same slot
    // still match.
    return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
  }

  [System.Diagnostics.DebuggerHidden]
  public override int GetHashCode() => (279887210 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);

  [System.Diagnostics.DebuggerHidden]
  public override string ToString() => string.Format((IFormatProvider) null, "('{0}', '{1}')", Convert.ToString(this.first), Convert.ToString(this.second));
}

/*
 * Carries two read-only values as one object, with value-based Equals and GetHashCode and a quoted
 * text form; both fields are set once in the constructor.
 */
#pragma warning disable
using System;

internal sealed class Twin<T0, T1>
{
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T0 first;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T1 second;
  [System.Diagnostics.DebuggerHidden]
  public Twin(T0 first, T1 second)
  {
    this.first = first;
    this.second = second;
  }

  public T0 First() => this.first;

  public T1 Second() => this.second;

  [System.Diagnostics.DebuggerHidden]
  public override bool Equals(object obj)
  {
    // The exact-type cast means a Twin matches only another Twin with the same type arguments.
    Twin<T0, T1> other = obj as Twin<T0, T1>;
    return other != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second));
  }

  [System.Diagnostics.DebuggerHidden]
  public override int GetHashCode() => (-1967837221 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);

  [System.Diagnostics.DebuggerHidden]
  public override string ToString() => string.Format((IFormatProvider) null, "('{0}', '{1}')", Convert.ToString(this.first), Convert.ToString(this.second));
}

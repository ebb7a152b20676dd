/*
 * Typed channel that joins the untyped channel with refresh and hides the object read.
 */
using System.Runtime.CompilerServices;

internal interface IValueChannel<T> : IDataChannel, IRefreshable
{
  /// <summary>
  /// Hides the object-returning GetValue so callers get a T without casting.
  /// </summary>
  [SpecialName]
  new T GetValue();
}

/// <summary>
/// Shares one zero-length array per element type T, created once for each closed generic type.
/// </summary>
internal static class EmptyArrayHolder<T>
{
    public static readonly T[] EmptyArray = new T[0];
}

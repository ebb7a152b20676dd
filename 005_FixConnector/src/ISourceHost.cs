/// <summary>
/// Redeclares GetAccessor so a host of typed values returns IValueSource&lt;T&gt; instead of the
/// untyped IValueAccessor.
/// </summary>
internal interface ISourceHost<T> : IAccessorHost
{
    new IValueSource<T> GetAccessor();
}

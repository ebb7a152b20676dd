/// <summary>
/// Exposes a single method that returns an untyped IValueAccessor; ISourceHost narrows it to a
/// typed source.
/// </summary>
internal interface IAccessorHost
{
    IValueAccessor GetAccessor();
}

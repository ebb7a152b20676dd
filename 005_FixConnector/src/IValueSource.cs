/// <summary>
/// Typed accessor that is also releasable; its GetValue returns T and hides the object-returning
/// GetValue from IValueAccessor.
/// </summary>
internal interface IValueSource<T> : IValueAccessor, IReleasable
{
    new T GetValue();
}

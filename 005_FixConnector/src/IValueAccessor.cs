/// <summary>
/// Untyped accessor contract: a presence check, a getter that returns object, and a Reset
/// operation.
/// </summary>
internal interface IValueAccessor
{
    bool HasValue();

    object GetValue();

    void Reset();
}
